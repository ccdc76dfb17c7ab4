/*
 * Holds two independent operations of the marketing workbench engine, each built from XML strings
 * sent to platform services and XML replies read back with XPath. StampNotificationToCategoryHead
 * reads the login IDs of one or more resource category heads. It fetches a project or deliverable
 * and sends each head one e-mail built from that process's status and XML. DeleteAllocations runs
 * a hierarchical search for a single activity and, for a selected ResourceCategory performer type,
 * builds one UPDATEDATA request. That request detaches the activity's allocations and contributors
 * and sets its resource request back to DRAFT. Both methods use the inherited UserID, Language and
 * TenantName as session context, and neither calls the other.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Welbeza;
using Welbeza.Framework;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.DAMEngine;



namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {

        #region Private Methods

        /// <summary>
        /// Mails every resource category head listed in ResourceCatHeads about the given project or
        /// deliverable; sends nothing when no head ID is found or the process fetch reports an
        /// error.
        /// </summary>
        private void StampNotificationToCategoryHead(string WorkflowProcessType, string WorkflowProcessID, string ResourceCatHeads)
        {
            #region variable declaration

            // Request skeleton naming the parent-project fields wanted, used only for the
            // deliverable fetch.
            StringBuilder sb_NTHInput = null;            
            string response_wf = null;    
            // Error text from GetProject or GetDeliverable; empty or null means the fetch
            // succeeded and response_wf holds the process XML.
            string nTAggregateWFProcess = null;
            string nTemplateId = null;
            StringBuilder sb_Subject = null;
            string to = null;
            StringBuilder Body = null;  
            EmailChannel mailChannel = null;
            
            // Distinct recipient login IDs, one e-mail per entry.
            string[] str_currentTo = null;
            XmlDocument xmlDoc = null;
            XPathNodeIterator iterator = null;
            XPathNavigator nav = null;
            XPathDocument xmlResWF = null;

            // Raw comma-separated head list read from the EXTRAINFORMATION input; stays null when
            // the node is absent.
            string resCatHeadLoginID = null;

            // Process status copied into both the subject and the body of every mail.
            string statusOfProcess = null;

            #endregion variable declaration

            sb_NTHInput = new StringBuilder(100);

            // ResourceCatHeads must be well-formed XML with an EXTRAINFORMATION root; anything
            // else throws here, before any mail is sent.
            xmlResWF = new XPathDocument(new StringReader(ResourceCatHeads));
            nav = xmlResWF.CreateNavigator();
            // The node is looked up twice: once to test that it exists, then again to read its
            // text.
            if (nav.SelectSingleNode("EXTRAINFORMATION/RESOURCECATEGORYHEAD") != null)
            {
                resCatHeadLoginID = nav.SelectSingleNode("EXTRAINFORMATION/RESOURCECATEGORYHEAD").Value;
       }
            // A missing or empty head list ends the method with no fetch and no mail.
            if(!string.IsNullOrEmpty(resCatHeadLoginID))
            {
                // A single ID without commas becomes a one-element array, so the send loop below
                // handles both cases the same way.
                if(resCatHeadLoginID.Contains(","))
                {
                    // Duplicates are dropped so nobody gets the same mail twice, for example
                    // "u1,u2,u1" gives ["u1","u2"]; the parts are not trimmed, so "u1, u2" yields
                    // "u1" and " u2" as separate recipients.
                    str_currentTo = resCatHeadLoginID.Split(new char[] { ',' }).Distinct().ToArray();
                }
                else
                {
                    str_currentTo = new string[] { resCatHeadLoginID };
                }

                // Asks for the bottom-up PROJECT_DELIVERABLE relation with its ID, name, start and
                // due dates, so a deliverable's reply carries its owning project.
                sb_NTHInput.Append(@"<ASSOCIATION>
                                    <PROJECT_DELIVERABLE Type='RELATION' HIERARCHY='BOTTOMUP'>
                                        <WORKFLOWPROCESSUNIQUEID/>
                                        <PROCESSNAME/>
					                    <STARTDATE/> 
                                        <DUEDATE/>
                                    </PROJECT_DELIVERABLE>
                                </ASSOCIATION>");

                // Template ID passed unchanged to StampNotification for every recipient.
                nTemplateId = "5061";

                response_wf = null;
                // The type is matched case-insensitively via ToUpper, so "Project", "project" and
                // "PROJECT" all take this branch; the original spelling still goes into the mail's
                // TYPE element.
                if (WorkflowProcessType.ToUpper().Equals("PROJECT"))
                {
                    // The out parameter receives the process XML; the return value carries any
                    // error text.
                    nTAggregateWFProcess = GetProject(WorkflowProcessID, null, null, out response_wf);
                }
                else if (WorkflowProcessType.ToUpper().Equals("DELIVERABLE"))
                {
                    // Only the deliverable fetch gets the association skeleton built above.
                    nTAggregateWFProcess = GetDeliverable(WorkflowProcessID, null, sb_NTHInput.ToString(), out response_wf);
                }
                
                // Mail goes out only when the fetch returned no error text; otherwise the method
                // ends quietly without logging.
                if (string.IsNullOrEmpty(nTAggregateWFProcess))
                {
                    // Loaded into an editable XmlDocument, since XPathDocument is read-only and
                    // the FILESYSTEM nodes must be removed.
                    xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(response_wf);
                    // Every FILESYSTEM element at any depth is stripped so that file-system
                    // details are left out of the mail body.
                    iterator = xmlDoc.CreateNavigator().Select("descendant::FILESYSTEM");
                    // After each DeleteSelf the selection is rebuilt from the root, so the loop
                    // never steps through a node set that has just been changed; it stops once no
                    // FILESYSTEM element is left.
                    while(iterator.MoveNext())
                    {
                        nav = iterator.Current;
                        nav.DeleteSelf();
                        iterator = xmlDoc.CreateNavigator().Select("descendant::FILESYSTEM");
                    }
                    // The pruned document is serialized back to a string, which the later string
                    // operations work on.
                    response_wf = xmlDoc.OuterXml;

                    // Status is read while the collection wrapper is still in place; the same
                    // value is reused for every recipient.
                    statusOfProcess = ALCommon.GetInnerValue(ref response_wf, "<STATUS>", "</STATUS>");
                    // Stripping the collection tags leaves the process element or elements to sit
                    // directly inside the MESSAGE wrapper built below.
                    response_wf = response_wf.Replace("<WORKFLOWPROCESSCOLLECTION>", "");
                    response_wf = response_wf.Replace("</WORKFLOWPROCESSCOLLECTION>", "");

                    // One notification per distinct head; an exception from StampNotification
                    // stops the loop and later heads get nothing.
                    foreach (string currentTo in str_currentTo)
                    {

                        to = currentTo;

                        // Subject and body are rebuilt on each pass, though their content is the
                        // same for every recipient.
                        sb_Subject = new StringBuilder(500);
                        // For type "Deliverable" and status "Active" the subject is
                        // <SUBJECT><TYPE>Deliverable</TYPE><STATUS>Active</STATUS></SUBJECT>.
                        sb_Subject.Append("<SUBJECT><TYPE>" + WorkflowProcessType + "</TYPE><STATUS>" + statusOfProcess + "</STATUS></SUBJECT>");

                        Body = new StringBuilder(500);
                        // The body repeats TYPE and STATUS, then carries the pruned process XML
                        // before MESSAGE is closed.
                        Body.Append("<MESSAGE><TYPE>" + WorkflowProcessType + "</TYPE><STATUS>" + statusOfProcess + "</STATUS>");
                        Body.Append(response_wf);
                        Body.Append("</MESSAGE>");

                        // A new channel per recipient keeps each mail addressed to a single TO
                        // entry.
                        mailChannel = new EmailChannel(PriorityType.Normal, false);
                        mailChannel.AddRecipient("TO", to, false);

                        // The empty-string arguments are passed as shown for every mail; only the
                        // subject, body and channel differ between recipients.
                        StampNotification("102", nTemplateId, sb_Subject.ToString(), Body.ToString(), "", "", mailChannel, "");

                    }

                }

            }

        }



        /// <summary>
        /// Looks up one activity and, when its selected performer type is ResourceCategory,
        /// detaches its allocations and contributors in one update and sets its resource request
        /// back to DRAFT. Search and update failures are logged, not thrown.
        /// </summary>
        public void DeleteAllocations(string str_ActivityID)
        {
            #region variable declaration

            StringBuilder sb_QBEInput = null;
            WelbezaSearch al_Search = null;
            // Filled through ref by the search with the ACTIVITYCOLLECTION XML; response_GetData
            // carries only error text.
            string activityCollExist = null;
            XPathDocument xd_ActResponse = null;

            OMInterface om_Object = null;
            string response_GetData = null;


            XPathNavigator xn_ACTIVITY = null;
            XPathNavigator xn_PERFORMERTYPE = null;

            // Accumulates one ACTIVITY update document; every fragment appended to it becomes part
            // of the single UPDATEDATA call.
            StringBuilder sb_UpdateInputXML = null;

            // Resource request status; only PARTIALLY ALLOCATED or ALLOCATED leads to allocations
            // and contributors being detached.
            string str_ACTIVITYSTATUS = null;
            string str_PERFORMERTYPE = null;
            string str_RESOURCECATHEADID = null;
            string str_ResReqID = null;
            // USERID of the primary contributor, detached later when present.
            string str_PInstID = null;
            string str_ServiceID = null;


            #endregion variable declaration

            try
            {
                sb_QBEInput = new StringBuilder();
                // Unauthorized READ search on ACTIVITY by exact ACTIVITYID. It pulls contributors,
                // performer types, allocations with resource definitions, the resource request
                // with category and head, and the process chain up to its managers. The activity
                // ID is XML-escaped, so characters such as < or & in it cannot break the request
                // structure.
                sb_QBEInput.AppendFormat(@"<SEARCH>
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
                                                <RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
			                                                <FIELDNAME>USERID</FIELDNAME>
                                                            <ALIAS>USERID</ALIAS>
		                                                </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='ACTIVITY_PRIMARYCONTRIBUTOR'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>USERID</FIELDNAME>
                                                            <ALIAS>USERID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>	
                                                <RELATIONSHIP NAME='ACTIVITY_PERFORMERTYPE'>                                                                
                                                    <SELECTLIST>
						                                <EXPRESSION>
							                                <FIELDNAME>PERFORMERTYPEID</FIELDNAME>
							                                <ALIAS>PERFORMERTYPEID</ALIAS>
						                                </EXPRESSION>
						                                <EXPRESSION>
							                                <FIELDNAME>TYPE</FIELDNAME>
							                                <ALIAS>TYPE</ALIAS>
						                                </EXPRESSION>
                                                        <EXPRESSION>
							                                <FIELDNAME>ISSELECTED</FIELDNAME>
							                                <ALIAS>ISSELECTED</ALIAS>
						                                </EXPRESSION>
					                                </SELECTLIST>														                                            			                                            
                                                </RELATIONSHIP>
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
				                                        <EXPRESSION>
					                                        <FIELDNAME>STATUS</FIELDNAME>
					                                        <ALIAS>STATUS</ALIAS>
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
                                        </SEARCH>", UserID, TenantName, Language, System.Security.SecurityElement.Escape(str_ActivityID));
                // Search runs with the same session values that were written into SESSIONINFO.
                al_Search = new WelbezaSearch(UserID, Language, TenantName);
                response_GetData = al_Search.GetHierarchialData(sb_QBEInput.ToString(), ref activityCollExist);



                // Processing continues only when the search returned no error and a collection
                // came back; an empty collection with no error also falls into the else branch and
                // is logged.
                if (string.IsNullOrEmpty(response_GetData) && !string.IsNullOrEmpty(activityCollExist))
                {

                    xd_ActResponse = new XPathDocument(new StringReader(activityCollExist));
                    // Only the first ACTIVITY is used; with an exact ID filter at most one is
                    // expected.
                    xn_ACTIVITY = xd_ActResponse.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
                    // No matching activity means nothing to update and nothing to log.
                    if (xn_ACTIVITY == null)
                        return;

                    // Only the performer type marked ISSELECTED = 1 counts; when none is selected
                    // the method sends no update at all.
                    if (xn_ACTIVITY.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text()='1']") != null)
                    {
                        xn_PERFORMERTYPE = xn_ACTIVITY.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text()='1']");
                        // The comparison is case-sensitive, so only the exact text
                        // "ResourceCategory" goes on; any other selected type ends the method
                        // silently.
                        if (!xn_PERFORMERTYPE.SelectSingleNode("TYPE").Value.Equals("ResourceCategory"))
                            return;

                        sb_UpdateInputXML = new StringBuilder(500);

                        // Opens the update for this activity; the ACTIVITYID comes from the search
                        // reply, not from the caller's argument.
                        sb_UpdateInputXML.AppendFormat("<ACTIVITY MODIFIED='TRUE'><ACTIVITYID>{0}</ACTIVITYID>", xn_ACTIVITY.SelectSingleNode("ACTIVITYID").Value);
                        // Null when the activity has no resource request, which later suppresses
                        // the DRAFT reset.
                        str_ResReqID = xn_ACTIVITY.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESOURCEREQUESTID") != null ? xn_ACTIVITY.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESOURCEREQUESTID").Value : null;
                        str_RESOURCECATHEADID = xn_ACTIVITY.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATHEAD/USER/USERID") != null ? xn_ACTIVITY.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATHEAD/USER/USERID").Value : null;
                        // Without a resource request status, only the DRAFT reset below can apply,
                        // and it needs a request ID anyway.
                        if (xn_ACTIVITY.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS") != null)
                        {
                            str_ACTIVITYSTATUS = xn_ACTIVITY.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS").Value;
                            // Status is compared upper-cased, so "Partially Allocated" and
                            // "allocated" both qualify; any other status, such as DRAFT, leaves
                            // allocations and contributors untouched.
                            if (str_ACTIVITYSTATUS.ToUpper().Equals("PARTIALLY ALLOCATED") || str_ACTIVITYSTATUS.ToUpper().Equals("ALLOCATED"))
                            {
                                // The primary contributor is optional; null here skips its
                                // disassociation.
                                str_PInstID = xn_ACTIVITY.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR/USER/USERID") != null ? xn_ACTIVITY.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR/USER/USERID").Value : null;
                                str_ServiceID = xn_ACTIVITY.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATHEAD/USER/USERID").Value;
                                xn_PERFORMERTYPE = xn_ACTIVITY.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text()='1']");
                                str_PERFORMERTYPE = xn_PERFORMERTYPE.SelectSingleNode("PERFORMERTYPEID").Value;

                                XPathNodeIterator iter_Child = null;
                                string str_DissassociateAllocation = null;
                                string str_DeleteAllocation = null;

                                // Each allocation adds two fragments: one in the wrapper that
                                // detaches its resource definition, and one standalone element
                                // that disassociates the allocation from the activity.
                                iter_Child = xn_ACTIVITY.Select("ACTIVITY_ALLOCATION/ALLOCATION");
                                // Wrapper for the per-allocation modifications; it is opened even
                                // when there are no allocations.
                                str_DissassociateAllocation = "<ACTIVITY_ALLOCATION TYPE='RELATION'>";
                                foreach (XPathNavigator dataNode_Child in iter_Child)
                                {
                                    // str_DeleteAllocation starts as null, and C# concatenation
                                    // treats null as empty, so the first pass yields just the
                                    // fragment, for example <ACTIVITY_ALLOCATION TYPE='RELATION'
                                    // DISASSOCIATE='True'>A1</ACTIVITY_ALLOCATION>.
                                    str_DeleteAllocation += string.Format(@"<ACTIVITY_ALLOCATION TYPE='RELATION' DISASSOCIATE='True'>{0}</ACTIVITY_ALLOCATION>", dataNode_Child.SelectSingleNode("ALLOCATIONID").Value);
                                    // For allocation A1 using resource definition R1 this adds
                                    // <ALLOCATION
                                    // MODIFIED='True'><ALLOCATIONID>A1</ALLOCATIONID><RESOURCEDEFALLOCATION
                                    // TYPE='RELATION' DISASSOCIATE='True'
                                    // PARENTID='True'>R1</RESOURCEDEFALLOCATION></ALLOCATION>.
                                    str_DissassociateAllocation += String.Format(@"<ALLOCATION MODIFIED='True'><ALLOCATIONID>{0}</ALLOCATIONID><RESOURCEDEFALLOCATION TYPE='RELATION' DISASSOCIATE='True' PARENTID='True'>{1}</RESOURCEDEFALLOCATION></ALLOCATION>",
                                                                                 dataNode_Child.SelectSingleNode("ALLOCATIONID").Value,
                                                                                 dataNode_Child.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/RESOURCEDEFID").Value);
                                }
                                // With zero allocations the wrapper closes empty, as
                                // <ACTIVITY_ALLOCATION TYPE='RELATION'></ACTIVITY_ALLOCATION>,
                                // while str_DeleteAllocation stays null.
                                str_DissassociateAllocation += "</ACTIVITY_ALLOCATION>";
                                // The modification wrapper is appended before the standalone
                                // disassociations, so each allocation's resource definition is
                                // detached ahead of the allocation itself in the update document.
                                if (!string.IsNullOrEmpty(str_DissassociateAllocation))
                                {
                                    sb_UpdateInputXML.Append(str_DissassociateAllocation);
                                }
                                // Skipped when the activity had no allocations, since the string
                                // was never assigned.
                                if (!string.IsNullOrEmpty(str_DeleteAllocation))
                                {
                                    sb_UpdateInputXML.Append(str_DeleteAllocation);
                                }

                                // Every contributor user is disassociated, one relation element
                                // per USERID.
                                iter_Child = xn_ACTIVITY.Select("ACTIVITY_CONTRIBUTOR/USER");
                                foreach (XPathNavigator dataNode_Child in iter_Child)
                                {
                                    sb_UpdateInputXML.AppendFormat(@"<ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE' >{0}</ACTIVITY_CONTRIBUTOR>", dataNode_Child.SelectSingleNode("USERID").Value);
                                }

                                // Primary contributor removal comes after the ordinary
                                // contributors in the update document.
                                if (!string.IsNullOrEmpty(str_PInstID))
                                {
                                    sb_UpdateInputXML.AppendFormat(@"<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='True'>{0}</ACTIVITY_PRIMARYCONTRIBUTOR>", str_PInstID);
                                }
                            }
                        }

                        // The resource request is reset to DRAFT whenever one exists, whatever its
                        // status; this is the only change sent when the status was not an
                        // allocated one.
                        if (!string.IsNullOrEmpty(str_ResReqID))
                        {
                            sb_UpdateInputXML.AppendFormat(@"<ACTIVITY_RESOURCEREQUEST TYPE='RELATION'>
                                                                                <RESOURCEREQUEST MODIFIED='TRUE'>
                                                                                     <RESOURCEREQUESTID>{0}</RESOURCEREQUESTID>
                                                                                    <STATUS>DRAFT</STATUS>
                                                                                </RESOURCEREQUEST>
                                                                            </ACTIVITY_RESOURCEREQUEST>", str_ResReqID);
                        }
                        // The update document is closed here; it may hold only the ACTIVITYID when
                        // nothing qualified for change.
                        sb_UpdateInputXML.Append("</ACTIVITY>");
                        // The update runs under the same user, language and tenant as the search.
                        om_Object = new OMInterface(UserID, Language, TenantName);
                        OperationQueue opQueue_Update = new OperationQueue(true);
                        // A single ENTITY/UPDATEDATA operation carries all the changes, so they go
                        // to the service in one request rather than one call per relation.
                        Operation objOperationSet = new Operation("ENTITY", "UPDATEDATA");
                        objOperationSet.AddParameter("INPUTXML", sb_UpdateInputXML.ToString());
                        opQueue_Update.AddOperation(objOperationSet);
                        objOperationSet = null;
                        // The queue XML is copied into a local because Execute takes its argument
                        // by ref and a property cannot be passed that way.
                        string s = opQueue_Update.Xml;
                        response_GetData = om_Object.Execute(ref s);
                        // A non-empty reply is treated as an error and logged with the exact
                        // request that was sent; nothing is thrown to the caller.
                        if (!string.IsNullOrEmpty(response_GetData))
                        {
                            LogErrorEvent("DeleteAllocations", response_GetData, "<ADDITIONALINFORMATION>" + s + "</ADDITIONALINFORMATION>");
                        }
                    }

                }
                else
                {
                    // Search failures, and empty results, are logged together with the search
                    // request text.
                    LogErrorEvent("DeleteAllocations", response_GetData, "<ADDITIONALINFORMATION>" + sb_QBEInput + "</ADDITIONALINFORMATION>");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from XML parsing, the search or the update reach the caller and are
                // not logged here.
                throw ex;
            }

        }
        #endregion Private Methods





    }
}
