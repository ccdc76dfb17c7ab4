/*
 * Trims one activity's resource bookings back to the activity's actual end date, then notifies the
 * resource category head about the hours removed. DeAllocateResource runs one hierarchical search
 * that returns the activity, its bookings with per-day hours and resource names, its resource
 * request chain, and the people on its task, deliverable and project. It then walks each booking
 * whose TODATE falls after the end date, zeroes the trailing daily entries and lowers the booking
 * total by the same amount. Two XML texts grow side by side: an INPUTXML batch of FACET UPDATE
 * operations, sent in one OMInterface.Execute call, and a NOTIFICATIONDETAILS document listing
 * each removed day. A notification is stamped only when the update returns empty, at least one
 * removed day had positive hours, and both the category head and the task initiator have user IDs.
 */
using System;
using System.Text;
using System.Xml;
using Welbeza;
using Welbeza.Framework;
using System.Xml.XPath;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    /// <summary>
    /// Class for doing Exceeded Resource Allocation Calculations and emails
    /// </summary>
    public partial class MarketingWorkBench : ALBaseEngine
    {        
        //Deallocates the resource hours booked after the activity's actual end date
        void DeAllocateResource(string str_ActivityID, string Status)
        {
            // Locals are declared up front because the save-and-notify block sits outside the
            // search-success branch, and it must be able to test dealLocateCommands for null and
            // read stbSubject and xmlDoc.
            StringBuilder createStringTaskComplete = null;
            WelbezaSearch objSearchcomp = null;
            string OPRsp_Comp_ReqDep = null;
            string strSearchError = null;
            OMInterface objOM;
            string Ipxml;
            string strOutPut;
            string RScreenURL = null;
            string ResourceManagerID_Comp;
            string DNotificationEvent_Comp;
            StringBuilder stbSubject = null;
            StringBuilder stbMessage = null;
            StringBuilder stbMailSubject = null;
            StringBuilder dealLocateCommands = null;
            string strWorkflowProcessID = null;
            string strTaskInitiatorID = null;
            DateTime ActualEndDate = DateTime.Today;
            // These three start at the current time, but each is overwritten before it is read:
            // wdToDate and wdFromDate from each booking's dates, and taskEndTime from wdFromDate.
            DateTime wdToDate = DateTime.Now;
            DateTime wdFromDate = DateTime.Now;
            DateTime taskEndTime = DateTime.Now;
            int DeltaDays;
            double DeltaHours;
            XmlDocument xmlDoc = null;
            // commands has two roles. Inside the booking loop it collects the rewritten
            // HOURSPERDAY list for the current booking. After a successful save it is reset and
            // reused to hold the acting resource category head's user ID.
            string commands = "";

            try
            {
                // The document is created before the search so the notification step can still
                // query the loaded response for the head, the task initiator and the workflow
                // process.
                xmlDoc = new XmlDocument();
                createStringTaskComplete = new StringBuilder();
                // The query reads one activity by ACTIVITYID, with case-insensitive matching and
                // AUTHORIZATIONREQUIRED set to FALSE. It returns the actual end date, each
                // allocation's dates, total and per-day hours with the resource name, the
                // request's category with its head and acting head, and the task, deliverable and
                // project chain with managers and initiator. Only the activity ID goes through
                // SecurityElement.Escape, so XML-special characters in it are written as entities;
                // the session values are inserted as they are.
                createStringTaskComplete.AppendFormat(@"<SEARCH>
	                                        <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
	                                        <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <TARGETENTITY>
		                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                        <FILTERLIST>
			                                        <FILTER>
				                                        <FILTERID>1</FILTERID>
				                                        <EXPRESSION>ACTIVITYID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
				                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>
		                                        <SELECTLIST>
			                                        <EXPRESSION>
				                                        <FIELDNAME>ACTIVITYID</FIELDNAME>
				                                        <ALIAS>ACTIVITYID</ALIAS>
			                                        </EXPRESSION>
                                                    <EXPRESSION>
				                                        <FIELDNAME>ACTIVITYNAME</FIELDNAME>
				                                        <ALIAS>ACTIVITYNAME</ALIAS>
			                                        </EXPRESSION>
			                                        <EXPRESSION>
				                                        <FIELDNAME>ACTUALENDDATE</FIELDNAME>
				                                        <ALIAS>ACTUALENDDATE</ALIAS>
			                                        </EXPRESSION>
		                                        </SELECTLIST>
		                                       	<RELATIONSHIP NAME='ACTIVITY_ALLOCATION'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>FROMDATE</FIELDNAME>
					                                        <ALIAS>FROMDATE</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>TODATE</FIELDNAME>
					                                        <ALIAS>TODATE</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>ALLOCATION</FIELDNAME>
					                                        <ALIAS>ALLOCATION</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>HOURSPERDAY</FIELDNAME>
					                                        <ALIAS>HOURSPERDAY</ALIAS>
				                                        </EXPRESSION>
			                                        </SELECTLIST>
			                                        <RELATIONSHIP NAME='RESOURCEDEFALLOCATION' HIERARCHY='BOTTOMUP'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>RESOURCEDEFID</FIELDNAME>
						                                        <ALIAS>RESOURCEDEFID</ALIAS>
					                                        </EXPRESSION>
					                                        <EXPRESSION>
						                                        <FIELDNAME>RESDEFNAME</FIELDNAME>
						                                        <ALIAS>RESDEFNAME</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
			                                        </RELATIONSHIP>
		                                        </RELATIONSHIP>
		                                        <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>RESOURCEREQUESTID</FIELDNAME>
					                                        <ALIAS>RESOURCEREQUESTID</ALIAS>
				                                        </EXPRESSION>
			                                        </SELECTLIST>
			                                        <RELATIONSHIP NAME='RESCAT_RESREQUEST' HIERARCHY='BOTTOMUP'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>RESOURCECATID</FIELDNAME>
						                                        <ALIAS>RESOURCECATID</ALIAS>
					                                        </EXPRESSION>
					                                        <EXPRESSION>
						                                        <FIELDNAME>RESOURCECATNAME</FIELDNAME>
						                                        <ALIAS>RESOURCECATNAME</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <RELATIONSHIP NAME='RESOURCECATHEAD' HIERARCHY='BOTTOMUP'>
					                                        <SELECTLIST>
						                                        <EXPRESSION>
							                                        <FIELDNAME>LOGINNAME</FIELDNAME>
							                                        <ALIAS>LOGINNAME</ALIAS>
						                                        </EXPRESSION>
						                                        <EXPRESSION>
							                                        <FIELDNAME>EMAILID</FIELDNAME>
							                                        <ALIAS>EMAILID</ALIAS>
						                                        </EXPRESSION>
						                                        <EXPRESSION>
							                                        <FIELDNAME>FIRSTNAME</FIELDNAME>
							                                        <ALIAS>FIRSTNAME</ALIAS>
						                                        </EXPRESSION>
						                                        <EXPRESSION>
							                                        <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
							                                        <ALIAS>MIDDLEINITIAL</ALIAS>
						                                        </EXPRESSION>
						                                        <EXPRESSION>
							                                        <FIELDNAME>LASTNAME</FIELDNAME>
							                                        <ALIAS>LASTNAME</ALIAS>
						                                        </EXPRESSION>
					                                        </SELECTLIST>
				                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='ACTINGRESOURCECATHEAD' HIERARCHY='BOTTOMUP'>
					                                        <SELECTLIST>
						                                        <EXPRESSION>
							                                        <FIELDNAME>LOGINNAME</FIELDNAME>
							                                        <ALIAS>LOGINNAME</ALIAS>
						                                        </EXPRESSION>
						                                        <EXPRESSION>
							                                        <FIELDNAME>EMAILID</FIELDNAME>
							                                        <ALIAS>EMAILID</ALIAS>
						                                        </EXPRESSION>
						                                        <EXPRESSION>
							                                        <FIELDNAME>FIRSTNAME</FIELDNAME>
							                                        <ALIAS>FIRSTNAME</ALIAS>
						                                        </EXPRESSION>
						                                        <EXPRESSION>
							                                        <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
							                                        <ALIAS>MIDDLEINITIAL</ALIAS>
						                                        </EXPRESSION>
						                                        <EXPRESSION>
							                                        <FIELDNAME>LASTNAME</FIELDNAME>
							                                        <ALIAS>LASTNAME</ALIAS>
						                                        </EXPRESSION>
					                                        </SELECTLIST>
				                                        </RELATIONSHIP>
			                                        </RELATIONSHIP>
		                                        </RELATIONSHIP>
		                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
					                                        <ALIAS>PROCESSNAME</ALIAS>
				                                        </EXPRESSION>
			                                        </SELECTLIST>
			                                        <RELATIONSHIP NAME='DELIVERABLE_TASK' HIERARCHY='BOTTOMUP'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
						                                        <ALIAS>PROCESSNAME</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <RELATIONSHIP NAME='PROJECT_DELIVERABLE' HIERARCHY='BOTTOMUP'>
					                                        <SELECTLIST>
						                                        <EXPRESSION>
							                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
							                                        <ALIAS>PROCESSNAME</ALIAS>
						                                        </EXPRESSION>
					                                        </SELECTLIST>
					                                        <RELATIONSHIP NAME='PROJECTMANAGER'>
						                                        <SELECTLIST>
	                                                                <EXPRESSION>
		                                                                <FIELDNAME>LOGINNAME</FIELDNAME>
		                                                                <ALIAS>LOGINNAME</ALIAS>
	                                                                </EXPRESSION>  
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>FIRSTNAME</FIELDNAME>
		                                                                <ALIAS>FIRSTNAME</ALIAS>
	                                                                </EXPRESSION>     
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
		                                                                <ALIAS>MIDDLEINITIAL</ALIAS>
	                                                                </EXPRESSION>  
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>LASTNAME</FIELDNAME>
		                                                                <ALIAS>LASTNAME</ALIAS>
	                                                                </EXPRESSION> 
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>EMAILID</FIELDNAME>
		                                                                <ALIAS>EMAILID</ALIAS>
	                                                                </EXPRESSION>   
																	<EXPRESSION>
		                                                                <FIELDNAME>STATUS</FIELDNAME>
		                                                                <ALIAS>STATUS</ALIAS>
	                                                                </EXPRESSION>                                                     
                                                                </SELECTLIST>
					                                        </RELATIONSHIP>
					                                        <RELATIONSHIP NAME='ACTINGPROJECTMANAGER'>
						                                        <SELECTLIST>
	                                                                <EXPRESSION>
		                                                                <FIELDNAME>LOGINNAME</FIELDNAME>
		                                                                <ALIAS>LOGINNAME</ALIAS>
	                                                                </EXPRESSION>  
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>FIRSTNAME</FIELDNAME>
		                                                                <ALIAS>FIRSTNAME</ALIAS>
	                                                                </EXPRESSION>     
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
		                                                                <ALIAS>MIDDLEINITIAL</ALIAS>
	                                                                </EXPRESSION>  
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>LASTNAME</FIELDNAME>
		                                                                <ALIAS>LASTNAME</ALIAS>
	                                                                </EXPRESSION> 
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>EMAILID</FIELDNAME>
		                                                                <ALIAS>EMAILID</ALIAS>
	                                                                </EXPRESSION> 
																	<EXPRESSION>
		                                                                <FIELDNAME>STATUS</FIELDNAME>
		                                                                <ALIAS>STATUS</ALIAS>
	                                                                </EXPRESSION>                                                       
                                                                </SELECTLIST>
					                                        </RELATIONSHIP>
				                                        </RELATIONSHIP>
				                                        <RELATIONSHIP NAME='DELIVERABLEMANAGER'>
					                                        <SELECTLIST>
	                                                                <EXPRESSION>
		                                                                <FIELDNAME>LOGINNAME</FIELDNAME>
		                                                                <ALIAS>LOGINNAME</ALIAS>
	                                                                </EXPRESSION>  
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>FIRSTNAME</FIELDNAME>
		                                                                <ALIAS>FIRSTNAME</ALIAS>
	                                                                </EXPRESSION>     
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
		                                                                <ALIAS>MIDDLEINITIAL</ALIAS>
	                                                                </EXPRESSION>  
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>LASTNAME</FIELDNAME>
		                                                                <ALIAS>LASTNAME</ALIAS>
	                                                                </EXPRESSION> 
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>EMAILID</FIELDNAME>
		                                                                <ALIAS>EMAILID</ALIAS>
	                                                                </EXPRESSION>   
																	<EXPRESSION>
		                                                                <FIELDNAME>STATUS</FIELDNAME>
		                                                                <ALIAS>STATUS</ALIAS>
	                                                                </EXPRESSION>                                                     
                                                                </SELECTLIST>
				                                        </RELATIONSHIP>
			                                        </RELATIONSHIP>
			                                        <RELATIONSHIP NAME='TASKINITIATOR'>
				                                        <SELECTLIST>
	                                                        <EXPRESSION>
		                                                        <FIELDNAME>USERID</FIELDNAME>
		                                                        <ALIAS>USERID</ALIAS>
	                                                        </EXPRESSION>
	                                                        <EXPRESSION>
		                                                        <FIELDNAME>LOGINNAME</FIELDNAME>
		                                                        <ALIAS>LOGINNAME</ALIAS>
	                                                        </EXPRESSION>
                                                            <EXPRESSION>
		                                                        <FIELDNAME>FIRSTNAME</FIELDNAME>
		                                                        <ALIAS>FIRSTNAME</ALIAS>
	                                                        </EXPRESSION>     
                                                            <EXPRESSION>
		                                                        <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
		                                                        <ALIAS>MIDDLEINITIAL</ALIAS>
	                                                        </EXPRESSION>  
                                                            <EXPRESSION>
		                                                        <FIELDNAME>LASTNAME</FIELDNAME>
		                                                        <ALIAS>LASTNAME</ALIAS>
	                                                        </EXPRESSION> 
                                                            <EXPRESSION>
		                                                        <FIELDNAME>EMAILID</FIELDNAME>
		                                                        <ALIAS>EMAILID</ALIAS>
	                                                        </EXPRESSION>   
															<EXPRESSION>
		                                                        <FIELDNAME>STATUS</FIELDNAME>
		                                                        <ALIAS>STATUS</ALIAS>
	                                                        </EXPRESSION>                                                     
                                                        </SELECTLIST>
			                                        </RELATIONSHIP>
		                                        </RELATIONSHIP>
	                                        </TARGETENTITY>
                                        </SEARCH>",base.UserID,base.TenantName,base.Language, System.Security.SecurityElement.Escape(str_ActivityID));

                // The search object uses the same user, language and tenant as the engine.
                objSearchcomp = new WelbezaSearch(base.UserID, base.Language, base.TenantName);
                // The code treats a null return as success; the response XML comes back through
                // the ref argument.
                strSearchError = objSearchcomp.GetHierarchialData(createStringTaskComplete.ToString(), ref OPRsp_Comp_ReqDep);

                // A non-null error text is neither logged nor thrown here; the method simply falls
                // through to the end.
                if (strSearchError == null)
                {
                    // Every path below is rooted at ACTIVITYCOLLECTION/ACTIVITY, and
                    // SelectSingleNode takes the first match if several ACTIVITY nodes come back.
                    xmlDoc.LoadXml(OPRsp_Comp_ReqDep);

                    // When the activity has no actual end date, ActualEndDate keeps its start
                    // value of DateTime.Today, which is today's date at midnight. The day
                    // counts below are then measured from today.
                    if (xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTUALENDDATE") != null)
                    {
                        // The date arrives split into YEAR, MONTH and DAY elements, which are
                        // joined as "Y-M-D 00:00:00" and parsed. Forcing midnight matters: the day
                        // difference computed later relies on both dates having no time part.
                        ActualEndDate = DateTime.Parse(xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTUALENDDATE/YEAR").InnerXml + "-" + xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTUALENDDATE/MONTH").InnerXml + "-" + xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTUALENDDATE/DAY").InnerXml + " 00:00:00");
                    }

                    // stbSubject collects the notification details and dealLocateCommands the
                    // update batch. Both are filled in the same loop, so each removed day in the
                    // email matches a zeroed entry in the saved hours.
                    stbSubject = new StringBuilder(100);
                    dealLocateCommands = new StringBuilder(100);
                    // Each ALLOCATION node is one resource booking with FROMDATE, TODATE, a total
                    // ALLOCATION and a comma-separated HOURSPERDAY list. An activity with no
                    // bookings leaves the batch as the bare wrapper.
                    XmlNodeList xmlMangResAlloc = xmlDoc.SelectNodes("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_ALLOCATION/ALLOCATION");
                    stbSubject.Append("<NOTIFICATIONDETAILS>");
                    // The activity, project, deliverable and task names are read without null
                    // checks, so a response missing any of them throws NullReferenceException,
                    // which the catch passes on. Each value goes through
                    // ALSpecialCharHandling.TrimAndReplaceSpecialChars before it is placed in its
                    // element.
                    stbSubject.Append("<ACTIVITYNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITYNAME").InnerText) + "</ACTIVITYNAME>");
                    // The project name sits three WORKFLOWPROCESS levels up: from the task through
                    // DELIVERABLE_TASK to the deliverable, then through PROJECT_DELIVERABLE to the
                    // project. The next two lines read the deliverable level and the task itself.
                    stbSubject.Append("<PROJECTNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROCESSNAME").InnerText) + "</PROJECTNAME>");
                    stbSubject.Append("<DELIVERABLENAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROCESSNAME").InnerText) + "</DELIVERABLENAME>");
                    stbSubject.Append("<TASKNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESSNAME").InnerText) + "</TASKNAME>");
                    // Each person element is optional and is added only when its USER node exists.
                    // FormatUserName receives the whole USER element as OuterXml together with
                    // tenant and language, and its result gets the same special-character
                    // handling.
                    if (xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER/USER") != null)
                    {
                        stbSubject.AppendFormat("<PROJECTMANAGER>{0}</PROJECTMANAGER>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(ALCommon.FormatUserName(xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER/USER").OuterXml, base.TenantName, base.Language)));
                    }
                    // The deliverable manager is found one level up from the task, on the
                    // deliverable's WORKFLOWPROCESS, unlike the project managers, which sit two
                    // levels up.
                    if (xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER/USER") != null)
                    {
                        stbSubject.AppendFormat("<DELIVERABLEMANAGER>{0}</DELIVERABLEMANAGER>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(ALCommon.FormatUserName(xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER/USER").OuterXml, base.TenantName, base.Language)));
                    }
                    // The acting project manager is listed separately, so the details can carry
                    // both the project manager and the acting one.
                    if (xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER/USER") != null)
                    {
                        stbSubject.AppendFormat("<ACTINGPROJECTMANAGER>{0}</ACTINGPROJECTMANAGER>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(ALCommon.FormatUserName(xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER/USER").OuterXml, base.TenantName, base.Language)));
                    }
                    // The initiator's USER node is also what the notification step later checks
                    // for a USERID before anything is sent.
                    if (xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/TASKINITIATOR/USER") != null)
                    {
                        stbSubject.AppendFormat("<TASKINITIATOR>{0}</TASKINITIATOR>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(ALCommon.FormatUserName(xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/TASKINITIATOR/USER").OuterXml, base.TenantName, base.Language)));
                    }
                    // Status is the caller's value and is written exactly as passed.
                    stbSubject.Append("<STATUS>" + Status + "</STATUS>");
                    // The category name is added only when the resource request chain leads to a
                    // category.
                    if (xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATNAME") != null)
                    {
                        stbSubject.Append("<RESOURCECATNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATNAME").InnerText) + "</RESOURCECATNAME>");
                    }
                    // RESOURCEDEALLOCATION is opened even when no booking qualifies, so the
                    // details stay well formed and can be loaded into an XmlDocument later.
                    stbSubject.Append("<RESOURCEDEALLOCATION>");
                    // The batch starts as exactly <INPUTXML> with no whitespace, which the
                    // empty-batch test after the loop compares against.
                    dealLocateCommands.Append("<INPUTXML>");
                    foreach (XmlNode xnMgrResAlloc in xmlMangResAlloc)
                    {
                        // Both ends of the booking are rebuilt at midnight from their YEAR, MONTH
                        // and DAY parts, the same way as the actual end date.
                        wdToDate = DateTime.Parse(xnMgrResAlloc.SelectSingleNode("TODATE/YEAR").InnerXml + "-" + xnMgrResAlloc.SelectSingleNode("TODATE/MONTH").InnerXml + "-" + xnMgrResAlloc.SelectSingleNode("TODATE/DAY").InnerXml + " 00:00:00");
                        wdFromDate = DateTime.Parse(xnMgrResAlloc.SelectSingleNode("FROMDATE/YEAR").InnerXml + "-" + xnMgrResAlloc.SelectSingleNode("FROMDATE/MONTH").InnerXml + "-" + xnMgrResAlloc.SelectSingleNode("FROMDATE/DAY").InnerXml + " 00:00:00");

                        // Both dates are at midnight, so TotalDays is a whole number and its text
                        // form parses as an int. Example: TODATE on the 5th and an actual end on
                        // the 3rd of the same month give 2. A TODATE equal to the end date gives
                        // 0, and an earlier one gives a negative count.
                        DeltaDays = Int32.Parse((wdToDate - ActualEndDate).TotalDays.ToString());
                        // Only bookings that run past the actual end date are changed. All others
                        // add no OPERATION and no RESOURCE element.
                        if (DeltaDays > 0)
                        {
                            //Calculating the resource allocation details to be deallocated.
                            stbSubject.Append("<RESOURCE ResourceName='" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xnMgrResAlloc.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/RESDEFNAME").InnerText) + "'>");
                            // sa holds one hour figure per day, taken in order from FROMDATE; the
                            // date shown for each removed day is derived from this order.
                            string[] sa = xnMgrResAlloc.SelectSingleNode("HOURSPERDAY").InnerXml.Split(',');
                            // DeltaHours starts as the booking's total and drops by each zeroed
                            // entry. What is left becomes the new total written in the update.
                            DeltaHours = Double.Parse(xnMgrResAlloc.SelectSingleNode("ALLOCATION").InnerXml);
                            // taskEndTime walks forward from FROMDATE, one day per entry, and
                            // supplies the date printed for each removed day.
                            taskEndTime = wdFromDate;
                            for (int iLoop = 0; iLoop < sa.Length; iLoop++)
                            {
                                // The last DeltaDays entries are the days after the actual end
                                // date. With 5 entries and DeltaDays 2 the boundary is 3, so
                                // indices 0 to 2 keep their hours and indices 3 and 4 are zeroed.
                                // If DeltaDays equals or exceeds the entry count, the boundary is
                                // zero or negative and every entry is zeroed.
                                if (iLoop < (sa.Length - DeltaDays))
                                {
                                    // Index 0 always runs, because Split returns at least one
                                    // element. Its assignment, here or in the zeroing branch,
                                    // therefore replaces whatever commands held from the previous
                                    // booking.
                                    if (iLoop == 0)
                                    {
                                        commands = sa[iLoop];
                                    }
                                    else
                                    {
                                        // Kept entries are copied as their original text rather
                                        // than reparsed, so their formatting in HOURSPERDAY is
                                        // unchanged.
                                        commands = commands + "," + sa[iLoop];
                                    }
                                }
                                else
                                {
                                    // A zeroed first entry restarts commands too, in this case
                                    // with "0".
                                    if (iLoop == 0)
                                    {
                                        commands = "0";
                                    }
                                    else
                                    {
                                        commands = commands + ",0";
                                    }
                                    // Each entry must parse as a double, or a FormatException ends
                                    // the method. Continuing the example: a total of 40 with
                                    // entries 8,8,8,8,8 loses 8 at index 3 and 8 at index 4. That
                                    // leaves 24, and HOURSPERDAY becomes 8,8,8,0,0.
                                    DeltaHours = DeltaHours - Double.Parse(sa[iLoop].ToString());
                                    // An entry that already held 0 is still written as 0 in the
                                    // list but produces no DEALLOCATION line. A booking can
                                    // therefore be updated without any of its days appearing in
                                    // the email.
                                    if (Double.Parse(sa[iLoop].ToString()) > 0)
                                    {
                                        // Each DEALLOCATION records the calendar date of that
                                        // entry and the hours removed. In the example these are
                                        // the 4th and the 5th, each with Hours 8.
                                        stbSubject.Append("<DEALLOCATION Day='" + taskEndTime.Day + "' Month='" + taskEndTime.Month + "' Year='" + taskEndTime.Year + "' Hours='" + Double.Parse(sa[iLoop].ToString()) + "'/>");
                                    }
                                }
                                // The date advances for every entry, kept or zeroed, so it stays
                                // in step with the index.
                                taskEndTime = taskEndTime.AddDays(1);
                            }

                            //Framing the input xml for de-allocating the resource.
                            dealLocateCommands.Append(@"<OPERATION>
                                                                        <OBJECTNAME>FACET</OBJECTNAME>
                                                                        <METHOD>UPDATE</METHOD>
                                                                        <PARAM Name='INPUTXML'>
                                                                            <ALLOCATION MODIFIED='TRUE'>
                                                                                <ALLOCATIONID>" + xnMgrResAlloc.SelectSingleNode("ALLOCATIONID").InnerXml + "</ALLOCATIONID><ALLOCATION>" + DeltaHours + "</ALLOCATION><HOURSPERDAY>" + commands + "</HOURSPERDAY>" +
                                                                            @"</ALLOCATION>
                                                                        </PARAM>
                                                                    </OPERATION>");
                            // Each qualifying booking has now added exactly one OPERATION and one
                            // RESOURCE element. The OPERATION is a FACET UPDATE carrying its
                            // ALLOCATIONID, the reduced total and the rewritten HOURSPERDAY. The
                            // RESOURCE element can end up with no DEALLOCATION children when every
                            // trailing day held 0 hours.
                            stbSubject.Append("</RESOURCE>");
                        }
                    }

                    // Closing the wrapper here means the batch equals the bare
                    // "<INPUTXML></INPUTXML>" exactly when no booking qualified.
                    dealLocateCommands.Append("</INPUTXML>");

                    // After both wrappers close, stbSubject is one well-formed NOTIFICATIONDETAILS
                    // element. It is later parsed as a document and also embedded as text in both
                    // the mail subject and the message.
                    stbSubject.Append("</RESOURCEDEALLOCATION>");
                    stbSubject.Append("</NOTIFICATIONDETAILS>");
                }


                // When no allocation ran past the actual end date, the batch holds only the empty
                // wrapper. In that case nothing is saved and no email goes out. The batch is never
                // built when the search returned an error, and then nothing is saved either.
                if (dealLocateCommands != null && dealLocateCommands.ToString() != "<INPUTXML></INPUTXML>")
                {
                    // Every qualifying booking's update goes to OMInterface together, in a single
                    // Execute call.
                    objOM = new OMInterface(base.UserID, base.Language, base.TenantName);
                    Ipxml = dealLocateCommands.ToString();
                    strOutPut = objOM.Execute(ref Ipxml);
                    // An empty or null result is the only case treated as success. Any other
                    // output skips the email without raising an error.
                    if (String.IsNullOrEmpty(strOutPut))
                    {
                        // commands is cleared here so that, if no acting head is found, the
                        // recipient check below sees null rather than the last booking's hour
                        // list.
                        commands = null;
                        XmlDocument emailXmlDoc = new XmlDocument();
                        // The details are parsed again only to count DEALLOCATION elements. This
                        // is where a malformed details text would throw.
                        emailXmlDoc.LoadXml(stbSubject.ToString());
                        // Sends the Emails
                        if ((emailXmlDoc.SelectNodes("//DEALLOCATION").Count > 0) && (xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATHEAD/USER/USERID") != null) && (xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/TASKINITIATOR/USER/USERID") != null))
                        {
                            // The URL is fetched only once a mail is certain to be stamped. It is
                            // used both in the message body and as the screen URL argument.
                            RScreenURL = GetEmailScreenURLResourceManagement();

                            strTaskInitiatorID = xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/TASKINITIATOR/USER/USERID").InnerText;
                            DNotificationEvent_Comp = "5057";
                            // The category head's user ID is the main recipient; the condition
                            // above already confirmed that it exists.
                            ResourceManagerID_Comp = xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATHEAD/USER/USERID").InnerText;
                            // The acting head is used only when both its element and its USERID
                            // are present.
                            if (xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/ACTINGRESOURCECATHEAD") != null && xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/ACTINGRESOURCECATHEAD/USER/USERID") != null)
                            {
                                commands = xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/ACTINGRESOURCECATHEAD/USER/USERID").InnerText;
                            }

                            stbMailSubject = new StringBuilder(100);
                            // The subject and the message both carry the full NOTIFICATIONDETAILS
                            // XML; the message adds the resource management URL after it.
                            stbMailSubject.Append("<SUBJECT>" + stbSubject + "</SUBJECT>");
                            
                            stbMessage = new StringBuilder(100);
                            stbMessage.Append("<MESSAGE>" + stbSubject);
                            stbMessage.Append("<RESOURCEMANAGEMENTURL>" + RScreenURL + "</RESOURCEMANAGEMENTURL></MESSAGE>");

                            // The task's WORKFLOWPROCESSID is read without a null check and is
                            // passed with the notification.
                            strWorkflowProcessID = xmlDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerXml;

                            //Storing Notification details.
                            EmailChannel objNotificationChannel = new EmailChannel(0, false);
                            // The head is added as a TO recipient by user ID.
                            objNotificationChannel.AddRecipient("TO",ResourceManagerID_Comp , false);

                            // A second TO recipient is added only when an acting head ID was
                            // found.
                            if (!String.IsNullOrEmpty(commands))
                            {
                                objNotificationChannel.AddRecipient("TO", commands, false); 
                            }

                            // The task initiator's user ID goes first, followed by the event code,
                            // the subject and message XML, and the literal key TaskScreenURL
                            // paired with the resource management URL. The recipient channel and
                            // the workflow process ID complete the call.
                            StampNotification(strTaskInitiatorID, DNotificationEvent_Comp, stbMailSubject.ToString(), stbMessage.ToString(), "TaskScreenURL", RScreenURL, objNotificationChannel, strWorkflowProcessID);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Every exception is passed to the caller, whether from parsing, XPath reads, the
                // update call or the notification. Nothing here undoes an update that Execute has
                // already made if the notification step fails afterwards.
                throw (e);
            }
        }
    }
}
