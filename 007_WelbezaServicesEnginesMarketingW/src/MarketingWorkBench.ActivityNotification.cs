/*
 * Builds and sends email notifications for one workflow activity event. It reads the tenant's
 * notification configuration and finds the EVENT entry for the given type. It then builds one
 * hierarchical search request that fetches the activity, its workflow process, the contributors,
 * the task initiator, and the deliverable, project and manager chain. The search result is edited
 * in place: it gains the activity name and instructions, review summaries and file names for
 * approval completions, and manager display names. It is then serialized as both subject and
 * message. A category gate, event remapping for cancellations and a Gather Information completion
 * check run before each USER_ROLE entry stamps notifications, per user or on one shared channel.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.IO;
using Welbeza;
using Welbeza.Framework;
using System.Data.Common;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.DAMEngine;
using System.Data;
using Welbeza.Services.Engines.TMSEngine;
using System.Security.Cryptography;
using System.Diagnostics;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        //Notification support for Project Records for the 'Gather Information' step
        // METHOD      : SendNotificationforActivity
        // PARAMETER   : (1) INSTANCE ID OF THE ACTIVITY
        //               (2) PACKAGE DEFINITION ID
        //               (3) PROCESS DEFINITION ID
        //               (4) ACTIVITY DEFINITION ID
        //               (5) NOTIFICATION EVENT
        //               (6) OUT: WORKFLOW PROCESS ID
        // DESCRIPTION : THIS METHOD RETRIEVES DETAILS OF THE ACTIVITY AND BASED ON THAT DETAILS GENERATES NOTIFICATION EVENT AND RAISES THE EVENT.
        private string SendNotificationforActivity(string str_InstanceID, string str_PackageDefID, string str_ProcessDefID, string str_ActivityDefID, string str_Event, out string str_WorkflowProcessID)
        {
            // Holds the whole SEARCH request, built in a fixed order: the activity part,
            // contributor relationships from the role tokens, the process relationship, the
            // approval-only block, the hierarchy block, then the closing tags. That order decides
            // where each relationship nests in the result.
            StringBuilder sbSearch = null;
            // A new message builder is made for each stamp; the subject builder is filled once and
            // shared by every stamp.
            StringBuilder sbMessage = null, sbSubject = null;
            // Receives a text fragment from the facets call that is spliced, as it stands, into
            // the search request inside the process relationship.
            string strTargetObjectID = null;
            // Receives the search result XML through the ref argument of GetHierarchialData; it is
            // parsed only when that call returns null.
            string strActivityData = null;
            // strOutputData is also the method's result. The facets call, the search call and then
            // each StampNotification overwrite it, and whatever it holds last is returned.
            string strOutputData = null, strConfigFileName = null, strIndividualUserEmailID = null;
            string strUserLoginName = null, strUserFirstName = null, strSender = null, strTaskScreenURL = null;
            // The search result is loaded into an XmlDocument so that nodes can be added,
            // rewritten and deleted before it is serialized.
            XmlDocument xmlActivityCollectionDoc = null;
            // Reused as the read-only parsed form of the notification configuration file.
            XPathDocument xpathDocActivityCollectionDoc = null;
            XPathNavigator xpathActivityCollectionNavigator = null;
            // Points at the activity's WORKFLOWPROCESS element; its OuterXml becomes the subject
            // and every message body.
            XPathNavigator xpathActivityNavigator = null;
            // Kept for the life of the call so that the EVENT entry can be looked up again when a
            // cancellation is remapped.
            XPathNavigator xpNavNotificationConfiguration = null;
            XPathNavigator xpathEventNavigator = null;
            XPathNavigator xpathSenderNavigator = null;
            XPathNavigator xpathSenderNameNavigator = null;
            XPathNavigator xNavUser = null;
            XmlNode nodeUser = null;
            XPathNodeIterator iterUsers = null;
            XPathNodeIterator iterUserData = null;
            XPathNodeIterator ituserRole = null;
            String strUserID = null, strUserEmailID = null;
            String strXslt = null;
            string strEvent = "", strStatus = "";
            string strSummaryValue = "";
            // Starts false, so no notification is stamped unless the Task category gate sets it to
            // true.
            bool isCreateNotification = false;
            Welbeza.EmailChannel objEmailChannel = null;

            WelbezaSearch objSearch = null;

            string strWorkflowCategory = null;
            string strWorkflowSubCategory = null;
            // Not reset between USER_ROLE entries, so once an approver USERID is found it stays
            // set for later entries.
            string strApproverUserID = null;
            string strSendTo = null;

            XmlNodeList nodeActivityList;

            string summaryvalue = null;

            string path = null;
            XPathNavigator xpNavTaskInitiator = null;
            NHEngine objNHEngine = null;
            // strNPNamedHierarchyData is the status of the named-hierarchy lookup and
            // strNamedHierarchyData is its XML; a null status means the XML can be read.
            string strNamedHierarchyData = null, strNPNamedHierarchyData = null;
            XmlNode objResponseDetails;
            XPathDocument xpathdocNPXml = null;
            // After a successful lookup, positioned on ROOT/NAMEDHIERARCHYVALUECOLLECTION and used
            // to turn stored summary values into display text.
            XPathNavigator xpNavNPXml = null;
            // Holds a role token rather than a login. It is set to the matching
            // ACTIVITY_CONTRIBUTOR token and later only compared with that value to allow
            // stamping. It is never cleared between USER_ROLE entries.
            string strdeliverablemanagerLogin = null;

            // All work runs inside one try, so a missing node, an XML parse failure or an
            // exception from a called engine ends in the catch and reaches the caller.
            // Notifications already stamped before the failure are not undone here.
            try
            {
                ///Initialize WorkflowProcess ID
                str_WorkflowProcessID = String.Empty;

                ///Get the activity details from process.
                sbSearch = new StringBuilder(100);

                // The configuration path is resolved per tenant. When that file does not exist,
                // the whole body is skipped and the method returns null with the out parameter
                // left empty.
                strConfigFileName = ALCommon.GetSolutionConfigurationXMLPath(base.TenantName, "MarketingWorkBench", "NotificationConfiguration");

                // Both engines use the caller's user, language and tenant from the base engine.
                // objSearch runs the activity query, and objNHEngine supplies summary value names
                // for approval completions.
                objSearch = new WelbezaSearch(base.UserID, base.Language, base.TenantName);
                objNHEngine = new NHEngine(base.UserID, base.Language, base.TenantName);

                // The facets call runs before the event lookup. Its returned text is what the
                // method returns only when the event has no configuration entry. Its
                // strTargetObjectID output is inserted into the search request.
                if (File.Exists(strConfigFileName))
                {
                    ///Initialize the variables with hierarchical data
                    strOutputData = this.GetAssociatedAdditionalFacets_Ex(str_PackageDefID, str_ProcessDefID, str_ActivityDefID, false, out strTargetObjectID, out strIndividualUserEmailID);

                    ///Creating XML Data Input for fetching Activity and associate mentioned child relationships
                    sbSearch.AppendFormat(@"<SEARCH>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
                                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETENTITY>
	                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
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
			                                                    <FIELDNAME>INSTRUCTIONS</FIELDNAME>
			                                                    <ALIAS>INSTRUCTIONS</ALIAS>
		                                                    </EXPRESSION>
                                                        </SELECTLIST>
                                                        <FILTERLIST>
                                                            <FILTER>                                     
                                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                        </FILTER>
                                                        </FILTERLIST>", 
                                                    base.UserID.ToString(), base.TenantName, base.Language, str_InstanceID);

                    // The configuration is parsed once; later event lookups reuse the navigator
                    // created from it.
                    xpathDocActivityCollectionDoc = new XPathDocument(strConfigFileName);
                    xpNavNotificationConfiguration = xpathDocActivityCollectionDoc.CreateNavigator();

                    // The event is matched on the TYPE attribute exactly as passed, because XPath
                    // string comparison is case-sensitive. When no EVENT matches, no search runs
                    // and the facets result is returned.
                    xpathEventNavigator = xpNavNotificationConfiguration.SelectSingleNode("NOTIFICATIONCONFIGURATION/EVENT[@TYPE='" + str_Event + "']");

                    if (xpathEventNavigator != null)
                    {
                        // This first pass over the USER_ROLE entries only decides which role
                        // relationships the search must fetch. A second pass over the same
                        // entries, after the search, picks the recipients.
                        ituserRole = xpathEventNavigator.Select("USER_ROLE");
                        while (ituserRole.MoveNext())
                        {
                            xpathSenderNavigator = ituserRole.Current;
                            // Each USER_ROLE element's text is a comma-separated list of role
                            // names. It is split without trimming, so a token such as "
                            // ACTIVITY_CONTRIBUTOR" with a leading space does not match below.
                            string[] tokenArray = xpathSenderNavigator.Value.Split(new char[] { ',' });
                            foreach (string strUserRoles in tokenArray)
                            {
                                // Only ACTIVITY_CONTRIBUTOR adds a relationship here. It sits
                                // directly under the activity and gives
                                // ACTIVITY/ACTIVITY_CONTRIBUTOR/USER in the result. Every
                                // occurrence of the token across the event's USER_ROLE entries
                                // appends another copy.
                                if (strUserRoles.ToUpper() == "ACTIVITY_CONTRIBUTOR")
                                {
                                    // The relationship name is written as the token appears, so a
                                    // token like "activity_contributor" passes the upper-case
                                    // comparison but reaches the request in lower case.
                                    sbSearch.Append("<RELATIONSHIP NAME='" + strUserRoles + "'>");
                                    // Contributor rows bring login, name parts, EMAILID and
                                    // STATUS; the later recipient code reads USERID from each USER
                                    // node.
                                    sbSearch.Append(@"<SELECTLIST>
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
                                                    </RELATIONSHIP>");
                                }
                            }
                        }

                        ///Appending this XML with relationship to which other information is to be picked up to display in email
                        sbSearch.AppendFormat(@"<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                                                <EXPRESSION>
			                                                        <FIELDNAME>RESPONSEBREADCRUMBS</FIELDNAME>
			                                                        <ALIAS>RESPONSEBREADCRUMBS</ALIAS>
		                                                        </EXPRESSION>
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
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>DESCRIPTION</FIELDNAME>
			                                                            <ALIAS>DESCRIPTION</ALIAS>
		                                                            </EXPRESSION>
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>STARTDATE</FIELDNAME>
			                                                            <ALIAS>STARTDATE</ALIAS>
		                                                            </EXPRESSION>
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>DUEDATE</FIELDNAME>
			                                                            <ALIAS>DUEDATE</ALIAS>
		                                                            </EXPRESSION>
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>STATUS</FIELDNAME>
			                                                            <ALIAS>STATUS</ALIAS>
		                                                            </EXPRESSION>
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
			                                                            <ALIAS>ACTUALSTARTDATE</ALIAS>
		                                                            </EXPRESSION>
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>ACTUALENDDATE</FIELDNAME>
			                                                            <ALIAS>ACTUALENDDATE</ALIAS>
		                                                            </EXPRESSION>
                                                                    <EXPRESSION>
		                                                                <FIELDNAME>REVIEWSTATUS</FIELDNAME>
		                                                                <ALIAS>REVIEWSTATUS</ALIAS>
	                                                                </EXPRESSION>
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>PROCESSFILE</FIELDNAME>
			                                                            <ALIAS>PROCESSFILE</ALIAS>
		                                                            </EXPRESSION>
                                                                </SELECTLIST>   
                                                            <RELATIONSHIP NAME='TASKINITIATOR'>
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
	                                                        </RELATIONSHIP>{0}", strTargetObjectID);

                        ///If event raised is review, pick up the instance id of comp the activity record
                        if (str_Event.ToUpper() == "APPROVAL_STEP_COMPLETED")
                        {
                            // The preceding append leaves the PROCESS_ACTIVITY relationship open
                            // until the closing tags at the end of the hierarchy block, so this
                            // block nests inside it. It walks back from the process to the
                            // activity with this instance id. Its responses, review details and
                            // contributor therefore appear under
                            // ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY.
                            // Appending it after the hierarchy block would put it outside the
                            // request.
                            sbSearch.Append(@"<RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                                    <ALIAS>ACTIVITYID</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                            <FILTERLIST>
                                                                <FILTER>                                     
                                                                    <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                                    <EXPRESSIONVALUE>" + str_InstanceID + @"</EXPRESSIONVALUE>
                                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                            </FILTER>
                                                            </FILTERLIST>
                                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                                                <SELECTLIST>
                                                                    <EXPRESSION>
	                                                                    <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
	                                                                    <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
	                                                                    <FIELDNAME>SUMMARYVALUE</FIELDNAME>
	                                                                    <ALIAS>SUMMARYVALUE</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='ACTIVITY_RESPONSE'>
                                                                <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>RESPONSEPOSTEDON</FIELDNAME>
                                                                        <ALIAS>RESPONSEPOSTEDON</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>RESPONSETEXT</FIELDNAME>
                                                                        <ALIAS>RESPONSETEXT</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                                <RELATIONSHIP NAME='RESPONSE_ACTIVITYREVIEWDETAILS'>
                                                                <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>SUMMARYVALUE</FIELDNAME>
                                                                        <ALIAS>SUMMARYVALUE</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                                </RELATIONSHIP>
                                                                <RELATIONSHIP NAME='RESPONSE_PROCESSREVIEWDETAILS'>
                                                                    <SELECTLIST>
				                                                        <EXPRESSION>
					                                                        <FIELDNAME>FILEFORAPPROVAL</FIELDNAME>
					                                                        <ALIAS>FILEFORAPPROVAL</ALIAS>
				                                                        </EXPRESSION>
                                                                        <EXPRESSION>
			                                                                <FIELDNAME>REVIEWSTATUS</FIELDNAME>
			                                                                <ALIAS>REVIEWSTATUS</ALIAS>
		                                                                </EXPRESSION>
			                                                        </SELECTLIST>
                                                                </RELATIONSHIP>
                                                            </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'>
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
                                                        </RELATIONSHIP>");
                        }

                        ///Appending XML to display the line hierarchy information of the activity i.e. Task - Project - Program 
                        sbSearch.Append(@"<RELATIONSHIP NAME='DELIVERABLE_TASK' HIERARCHY='BOTTOMUP'>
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
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>WORKFLOWPROCESSUNIQUEID</FIELDNAME>
			                                                            <ALIAS>PROJECTID</ALIAS>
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
                                                        </RELATIONSHIP></TARGETENTITY></SEARCH>");
                        new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
                        ///Invoking search method of process to fetch Activity Details
                        strOutputData = objSearch.GetHierarchialData(sbSearch.ToString(), ref strActivityData);

                        // A null return from the search means success, with the data in
                        // strActivityData. Any other value skips all notification work and is
                        // returned to the caller as it is.
                        if (strOutputData == null)
                        {
                            xmlActivityCollectionDoc = new XmlDocument();
                            // Navigators made from this document reflect later edits, so the
                            // OuterXml taken for subject and message includes every node and
                            // attribute added below.
                            xmlActivityCollectionDoc.LoadXml(strActivityData);

                            // The first navigator is replaced at once by the ACTIVITY element, the
                            // root for all role paths used later.
                            xpathActivityCollectionNavigator = xmlActivityCollectionDoc.CreateNavigator();
                            // Every role path later, including ACTIVITY_CONTRIBUTOR/USER and the
                            // built union, is evaluated relative to this ACTIVITY element. If the
                            // result has no ACTIVITY, the next line throws and the catch rethrows.
                            xpathActivityCollectionNavigator = xpathActivityCollectionNavigator.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");

                            // All enrichment below targets this workflow process element or its
                            // descendants, because it is the node that gets serialized.
                            xpathActivityNavigator = xpathActivityCollectionNavigator.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
                            // This is the only assignment that gives the out parameter a non-empty
                            // value; every earlier exit leaves the caller with an empty string.
                            str_WorkflowProcessID = xpathActivityNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value;

                            // The process STATUS is used only to decide whether a cancellation is
                            // remapped for route and discussion steps.
                            strStatus = xpathActivityNavigator.SelectSingleNode("STATUS").Value;
                            // Category and subcategory come from the process's
                            // WORKFLOWINFORMATION. They drive every branch below: summary
                            // handling, the send gate, event remapping and Gather Information
                            // completion.
                            strWorkflowCategory = xpathActivityNavigator.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWCATEGORY").Value;
                            strWorkflowSubCategory = xpathActivityNavigator.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").Value;
                            // The task initiator navigator is only tested for null, in the
                            // Tracking branch of the send gate.
                            xpNavTaskInitiator = xpathActivityNavigator.SelectSingleNode("TASKINITIATOR");

                            // ACTIVITYNAME sits on the activity, but the email is built from the
                            // workflow process, so a copy is added to WORKFLOWPROCESS as a new
                            // child element.
                            string strActivityName = xmlActivityCollectionDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITYNAME").InnerXml;
                            XmlNode nodeActivityName = xmlActivityCollectionDoc.CreateNode(XmlNodeType.Element, "ACTIVITYNAME",null);
                            nodeActivityName.InnerText = strActivityName;

                            // INSTRUCTIONS is copied the same way. Both lookups assume the search
                            // returned these fields, because the node is used without a null
                            // check.
                            string strInstructions = xmlActivityCollectionDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/INSTRUCTIONS").InnerXml;
                            XmlNode nodeInstructions = xmlActivityCollectionDoc.CreateNode(XmlNodeType.Element, "INSTRUCTIONS",null);
                            nodeInstructions.InnerText = strInstructions;

                            // This selects the same element that xpathActivityNavigator points at,
                            // so children appended through the DOM appear in that navigator's
                            // OuterXml.
                            XmlNode xmlProcessDeliverable = xmlActivityCollectionDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");
                            xmlProcessDeliverable.AppendChild(nodeActivityName);
                            xmlProcessDeliverable.AppendChild(nodeInstructions);
                            // CHANGEDCONTRIBUTORACTIVITYNAME is updated when the process already
                            // has one; otherwise it is appended by rewriting InnerXml, which
                            // re-parses all of the process's children. The name goes through
                            // TrimAndReplaceSpecialChars in both branches. The element itself
                            // survives the rewrite, so xpathActivityNavigator still points at it.
                            if (xmlProcessDeliverable.SelectSingleNode("CHANGEDCONTRIBUTORACTIVITYNAME")!=null)
                                xmlProcessDeliverable.SelectSingleNode("CHANGEDCONTRIBUTORACTIVITYNAME").InnerText = ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName);
                            else
                            xmlProcessDeliverable.InnerXml = xmlProcessDeliverable.InnerXml + "<CHANGEDCONTRIBUTORACTIVITYNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName) + "</CHANGEDCONTRIBUTORACTIVITYNAME>";

                            // Only approval completions fetch the nested response data requested
                            // by the approval-only block, so summary and file name enrichment is
                            // limited to that event.
                            if (str_Event.ToUpper() == "APPROVAL_STEP_COMPLETED")
                            {
                                // The named hierarchy "WORKBENCH SUMMARY VALUE" maps stored
                                // summary values to entries with a NAME and an optional
                                // DISPLAYTEXTID. Both subcategory branches below read xpNavNPXml,
                                // so they depend on this lookup returning null.
                                strNPNamedHierarchyData = objNHEngine.GetNamedHierarchyValues("WORKBENCH SUMMARY VALUE", false, false, ref strNamedHierarchyData);
                                if (strNPNamedHierarchyData == null)
                                {
                                    xpathdocNPXml = new XPathDocument(new StringReader(strNamedHierarchyData));
                                    xpNavNPXml = xpathdocNPXml.CreateNavigator();  
                                    xpNavNPXml = xpNavNPXml.SelectSingleNode("ROOT/NAMEDHIERARCHYVALUECOLLECTION");
                                }


                                // The two route kinds store the summary in different places. A
                                // multi-file route keeps one summary per response under its review
                                // details and matches it on NAMEDHIERARCHYID. A plain route keeps
                                // one on the activity information and matches it on NAME.
                                if (strWorkflowSubCategory.ToUpper() == "MULTI-FILEROUTE")
                                {

                                    nodeActivityList = xmlActivityCollectionDoc.SelectNodes("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_RESPONSE/RESPONSE");
                                    // Each RESPONSE of the reviewed activity gets its own
                                    // SUMMARYVALUE and FILEFORAPPROVAL children. strSummaryValue
                                    // is not reset per response, so when neither lookup matches, a
                                    // response keeps the previous response's text, or the empty
                                    // string on the first.
                                    foreach (XmlNode nodeActivity in nodeActivityList)
                                    {
                                        // The stored value is an identifier of a named hierarchy
                                        // entry, compared as text with NAMEDHIERARCHYID.
                                        summaryvalue = nodeActivity.SelectSingleNode("RESPONSE_ACTIVITYREVIEWDETAILS/ACTIVITYREVIEWDETAILS/SUMMARYVALUE").InnerText;
                                        // A non-empty DISPLAYTEXTID is resolved through the
                                        // ALResource localization for the tenant and language;
                                        // otherwise the entry's NAME is used as it stands. For
                                        // example, an entry with an empty DISPLAYTEXTID and NAME
                                        // "Approved" yields "Approved".
                                        if (xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE[NAMEDHIERARCHYID/text()='" + summaryvalue + "']/DISPLAYTEXTID") != null && !string.IsNullOrEmpty(xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE[NAMEDHIERARCHYID/text()='" + summaryvalue + "']/DISPLAYTEXTID").InnerXml))
                                            strSummaryValue = Localization.GetStringByPath("ALResource", base.TenantName, base.Language, xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE[NAMEDHIERARCHYID/text()='" + summaryvalue + "']/DISPLAYTEXTID").InnerXml);
                                        else if (xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE[NAMEDHIERARCHYID/text()='" + summaryvalue + "']/NAME") != null && !string.IsNullOrEmpty(xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE[NAMEDHIERARCHYID/text()='" + summaryvalue + "']/NAME").InnerXml))
                                            strSummaryValue = xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE[NAMEDHIERARCHYID/text()='" + summaryvalue + "']/NAME").InnerXml;

                                        // The file name is read here, before the FILESYSTEM nodes
                                        // are deleted further down; each response is expected to
                                        // carry one, because the lookup is used unchecked.
                                        path = nodeActivity.SelectSingleNode("RESPONSE_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS/FILESYSTEM/FILE/DISPLAYNAME").InnerText;
                                        // The two elements are appended as text through InnerXml.
                                        // The file name passes through TrimAndReplaceSpecialChars,
                                        // while the summary text goes in exactly as it was
                                        // resolved.
                                        nodeActivity.InnerXml = nodeActivity.InnerXml + "<SUMMARYVALUE>" + strSummaryValue + "</SUMMARYVALUE>" + "<FILEFORAPPROVAL>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(path) + "</FILEFORAPPROVAL>";
                                    }
                                }
                                else if (strWorkflowSubCategory.ToUpper() == "ROUTE")
                                {
                                    // In a plain route only the first RESPONSE found is enriched.
                                    objResponseDetails = xmlActivityCollectionDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_RESPONSE/RESPONSE");
                                    // The summary comes from the top-level activity information,
                                    // not from the response itself.
                                    summaryvalue = xmlActivityCollectionDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/SUMMARYVALUE").InnerText;
                                    // Here the match is on NAME. A non-empty DISPLAYTEXTID is
                                    // localized as in the multi-file case; otherwise the matched
                                    // NAME element's own text is used.
                                    if (xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE[NAME/text()='" + summaryvalue + "']/DISPLAYTEXTID") != null && !string.IsNullOrEmpty(xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE[NAME/text()='" + summaryvalue + "']/DISPLAYTEXTID").InnerXml))
                                        strSummaryValue = Localization.GetStringByPath("ALResource", base.TenantName, base.Language, xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE[NAME/text()='" + summaryvalue + "']/DISPLAYTEXTID").InnerXml);
                                    else if (xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE/NAME[text()='" + summaryvalue + "']") != null && !string.IsNullOrEmpty(xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE/NAME[text()='" + summaryvalue + "']").InnerXml))
                                        strSummaryValue = xpNavNPXml.SelectSingleNode("NAMEDHIERARCHYVALUE/NAME[text()='" + summaryvalue + "']").InnerXml;

                                    // The file comes from the workflow process's own FILESYSTEM
                                    // rather than from the response, and is read before that
                                    // subtree is removed.
                                    path = xmlActivityCollectionDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/FILESYSTEM/FILE/DISPLAYNAME").InnerText;
                                    objResponseDetails.InnerXml = objResponseDetails.InnerXml + "<SUMMARYVALUE>" + strSummaryValue + "</SUMMARYVALUE>" + "<FILEFORAPPROVAL>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(path) + "</FILEFORAPPROVAL>";
                                }
                            }

                            #region FRS 469 Request Submission
                            ///Do not send Notification for initiator and contributor for Task/Activity Service
                            if (strWorkflowCategory.ToUpper() == "TASK" && strWorkflowSubCategory.ToUpper() != "TASKSERVICE")
                            {
                                // The gate opens only for the Task category outside TaskService.
                                // Within it, Tracking suppresses cancellations and any process
                                // that has a task initiator. For example, Task/Tracking with a
                                // non-cancel event and no TASKINITIATOR gives true, Task/Route
                                // gives true for any event, and every other category leaves the
                                // flag false.
                                if (str_Event.ToUpper() == "STEP_CANCELLED" && strWorkflowSubCategory.ToUpper() == "TRACKING")
                                {
                                    isCreateNotification = false;
                                }
                                else if (strWorkflowSubCategory.ToUpper() == "TRACKING" && xpNavTaskInitiator != null)
                                {
                                    isCreateNotification = false;
                                }
                                else
                                {
                                    // The remapping and Gather Information steps below run
                                    // whatever this flag holds; only the stamping block depends on
                                    // it.
                                    isCreateNotification = true;
                                }

                            }
                            #endregion

                            ///Setting new Route/Approval Notification events as per the current activity status
                            if (strWorkflowSubCategory.ToUpper() == "ROUTE" || strWorkflowSubCategory.ToUpper() == "MULTI-FILEROUTE")
                            {
                                // A cancellation of a route step that is still ACTIVE becomes
                                // APPROVAL_STEP_CANCELLED, so recipients and templates come from
                                // that entry. str_Event is a by-value parameter, so the change
                                // stays local.
                                if (strStatus.ToUpper() == "ACTIVE" && str_Event.ToUpper() == "STEP_CANCELLED")
                                {
                                    str_Event = "APPROVAL_STEP_CANCELLED";
                                    // The configuration must define the remapped event; a missing
                                    // entry leaves xpathEventNavigator null for the recipient
                                    // loop. The contributor relationship in the search was still
                                    // chosen from the original event's roles.
                                    xpathEventNavigator = xpNavNotificationConfiguration.SelectSingleNode("NOTIFICATIONCONFIGURATION/EVENT[@TYPE='" + str_Event + "']");
                                }
                            }
                            ///Setting new Discussion Notification events as per the current activity status
                            if (strWorkflowSubCategory.ToUpper() == "DISCUSSION")
                            {
                                // Discussion steps follow the same rule as routes: an ACTIVE step
                                // that is cancelled switches to the DISCUSSION_STEP_CANCELLED
                                // entry.
                                if (strStatus.ToUpper() == "ACTIVE" && str_Event.ToUpper() == "STEP_CANCELLED")
                                {
                                    str_Event = "DISCUSSION_STEP_CANCELLED";
                                    xpathEventNavigator = xpNavNotificationConfiguration.SelectSingleNode("NOTIFICATIONCONFIGURATION/EVENT[@TYPE='" + str_Event + "']");
                                }
                            }
                            #region FRS 338 - Submit
                            ///Completing the Gather Information step when it has no contributor
                            if (strWorkflowSubCategory.ToUpper() == "GATHERINFORMATION" && str_Event == "SUBMIT_ACTIVITY")
                            {
                                // SUBMIT_ACTIVITY is compared case-sensitively here, unlike the
                                // other event checks. The contributor relationship is requested
                                // only when the original event's USER_ROLE text contains
                                // ACTIVITY_CONTRIBUTOR; without it no USER is found and the step
                                // is completed.
                                xNavUser = xpathActivityCollectionNavigator.SelectSingleNode("ACTIVITY_CONTRIBUTOR/USER");
                                // UpdateGatherInfoStep receives the activity instance id and runs
                                // before any notification is stamped.
                                if (xNavUser == null)
                                    UpdateGatherInfoStep(str_InstanceID);
                            }
                            #endregion
                            if (isCreateNotification)
                            {
                                // All FILESYSTEM subtrees under the workflow process are removed
                                // so that file details are not serialized into the email. The file
                                // names needed were already copied into FILEFORAPPROVAL, so this
                                // step must stay after that enrichment.
                                iterUserData = xpathActivityNavigator.Select("descendant::FILESYSTEM");
                                while (iterUserData.MoveNext())
                                {
                                    XPathNavigator xpn = iterUserData.Current;
                                    // DeleteSelf works because the navigator comes from an
                                    // XmlDocument, which is editable; the loop ends when a fresh
                                    // selection finds no FILESYSTEM left.
                                    xpn.DeleteSelf();
                                    iterUserData = xpathActivityNavigator.Select("descendant::FILESYSTEM");//since the current position of the node-set doesn't exist anymore after removing, getting the altered nodeset again
                                }

                                //Append project manager name
                                nodeUser = xmlActivityCollectionDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                                // Each role node found gets an attribute holding GetUserName of
                                // its first USER, giving the template a ready-made display name.
                                // Role nodes absent from the result are skipped, but a present
                                // node must contain a USER child.
                                if (nodeUser != null)
                                {
                                    ((XmlElement)nodeUser).SetAttribute("ProjectManager", GetUserName(nodeUser.SelectSingleNode("USER").CreateNavigator()));
                                }

                                nodeUser = null;
                                nodeUser = xmlActivityCollectionDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                                // The acting project manager sits beside the project manager under
                                // the same project deliverable.
                                if (nodeUser != null)
                                {
                                    ((XmlElement)nodeUser).SetAttribute("ActingProjectManager", GetUserName(nodeUser.SelectSingleNode("USER").CreateNavigator()));
                                }

                                nodeUser = null;
                                nodeUser = xmlActivityCollectionDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/TASKINITIATOR");
                                // The task initiator is read from directly under the workflow
                                // process, where the search placed that relationship.
                                if (nodeUser != null)
                                {
                                    ((XmlElement)nodeUser).SetAttribute("TaskInitiator", GetUserName(nodeUser.SelectSingleNode("USER").CreateNavigator()));
                                }

                                nodeUser = null;
                                nodeUser = xmlActivityCollectionDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                                // The deliverable manager hangs off the deliverable task, one
                                // level above the project deliverable.
                                if (nodeUser != null)
                                {
                                    ((XmlElement)nodeUser).SetAttribute("DeliverableManager", GetUserName(nodeUser.SelectSingleNode("USER").CreateNavigator()));
                                }

                                //Appending Approver name for Review Email notification
                                nodeUser = null;
                                // The approver is the contributor of the reviewed activity,
                                // fetched only by the approval-only block, so for other events
                                // this node is absent and no Approver attribute is added.
                                nodeUser = xmlActivityCollectionDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_CONTRIBUTOR");
                                if (nodeUser != null)
                                {
                                    ((XmlElement)nodeUser).SetAttribute("Approver", GetUserName(nodeUser.SelectSingleNode("USER").CreateNavigator()));
                                }

                                sbSubject = new StringBuilder(100);
                                // The subject is built once, after every edit, from the same
                                // process XML as each message, and is reused for every role and
                                // recipient.
                                sbSubject.AppendFormat("{0}{1}{2}", "<SUBJECT>", xpathActivityNavigator.OuterXml, "</SUBJECT>");

                                // This second pass runs over the event's USER_ROLE entries, now
                                // from the possibly remapped event, and stamps notifications.
                                iterUsers = xpathEventNavigator.Select("USER_ROLE");
                                while (iterUsers.MoveNext())
                                {
                                    ///Inside this loop we will create individual email notification records for the role users and send notification to the user.
                                    sbMessage = new StringBuilder(100);
                                    xpathSenderNavigator = iterUsers.Current;
                                    // Each entry carries its own XSLT id, recipient TYPE, SENDER
                                    // and SENDINGOPTION; an absent attribute reads as an empty
                                    // string.
                                    strXslt = xpathSenderNavigator.GetAttribute("XSLTID", "");
                                    strEvent = xpathSenderNavigator.GetAttribute("TYPE", "");
                                    strSender = xpathSenderNavigator.GetAttribute("SENDER", "");
                                    string strSendingOption = xpathSenderNavigator.GetAttribute("SENDINGOPTION", "");

                                    // Each token selects ROLE/USER under the activity, and the
                                    // scan stops at the first ACTIVITY_CONTRIBUTOR token that has
                                    // users. Otherwise iterUserData keeps the last token's
                                    // selection. For example, "TASKINITIATOR,ACTIVITY_CONTRIBUTOR"
                                    // with two contributors stops on the second token with both
                                    // selected. TASKINITIATOR sits under the workflow process, so
                                    // at activity level it selects nothing.
                                    string[] tokenArray = xpathSenderNavigator.Value.Split(new char[] { ',' });
                                    foreach (string strUserRoles in tokenArray)
                                    {
                                            iterUserData = xpathActivityCollectionNavigator.Select(strUserRoles + "/" + "USER");
                                            // Count on an XPathNodeIterator works on a clone, so
                                            // testing it here leaves the iterator at its start for
                                            // the MoveNext loops below.
                                            if (strUserRoles.ToUpper() == "ACTIVITY_CONTRIBUTOR" && iterUserData.Count > 0)
                                            {
                                                // Sets the flag that later allows stamping. Because
                                                // it is never reset per entry, a match in one
                                                // USER_ROLE also allows stamping for later entries.
                                                strdeliverablemanagerLogin = strUserRoles;
                                                break;
                                            }
                                    }

                                    // INDIVIDUAL gives each selected user a separate channel and
                                    // stamp, while ALL collects everyone on one channel. Any other
                                    // SENDINGOPTION value, including an empty one, stamps nothing
                                    // for this entry.
                                    if (strSendingOption.ToUpper() == "INDIVIDUAL")
                                    {
                                        while (iterUserData.MoveNext())
                                        {
                                            xpathSenderNameNavigator = iterUserData.Current;

                                            // A fresh channel for each user keeps each email
                                            // addressed to one recipient, added by USERID under
                                            // the entry's TYPE.
                                            objEmailChannel = new EmailChannel(PriorityType.Medium, false);
                                            strUserID = xpathSenderNameNavigator.SelectSingleNode("USERID").Value;
                                            objEmailChannel.AddRecipient(strEvent, strUserID, false);

                                            // Stamping needs the contributor flag and a sender
                                            // login from GetNotificationSender; without both, the
                                            // channel is built and dropped. GetNotificationSender
                                            // takes strSender by ref, so the value tested after
                                            // this loop may differ from the SENDER attribute.
                                            if (strdeliverablemanagerLogin != null && strdeliverablemanagerLogin.ToUpper() == "ACTIVITY_CONTRIBUTOR")
                                            {
                                                GetNotificationSender(ref strSender, xpathActivityNavigator, out strUserLoginName, out strUserFirstName);
                                                if (!string.IsNullOrEmpty(strUserLoginName))
                                                {
                                                    // Tracking tasks link to the read-only manage
                                                    // screen; other subcategories link to the response
                                                    // screen. Both links are for this process and
                                                    // activity instance.
                                                    if (strWorkflowSubCategory.ToUpper() == "TRACKING")
                                                    {
                                                        strTaskScreenURL = GetEmailScreenURL("MarketingWorkBench", str_WorkflowProcessID, "MANAGE_READONLY", str_InstanceID);
                                                    }
                                                    else
                                                    {
                                                        strTaskScreenURL = GetEmailScreenURL("MarketingWorkBench", str_WorkflowProcessID, "RESPONSE", str_InstanceID);
                                                    }
                                                    sbMessage = new StringBuilder(100);
                                                    // The message body is the same process XML as the
                                                    // subject, wrapped in MESSAGE instead of SUBJECT.
                                                    sbMessage.AppendFormat("{0}{1}{2}", "<MESSAGE>", xpathActivityNavigator.OuterXml, "</MESSAGE>");
                                                    // strOutputData takes each stamp's result, so only
                                                    // the last one is returned. The first argument here
                                                    // is the sender's first name from
                                                    // GetNotificationSender.
                                                    strOutputData = StampNotification(strUserFirstName, strXslt, sbSubject.ToString(), sbMessage.ToString(), "TaskScreenURL", strTaskScreenURL, objEmailChannel, str_ProcessDefID);

                                                }
                                            }
                                        }

                                        // For approval completions whose sender is the
                                        // contributor, an extra email can go to the person
                                        // GetNotificationReciever picks from this entry and the
                                        // process.
                                        if (strSender.ToUpper() == "ACTIVITY_CONTRIBUTOR" && str_Event.ToUpper() == "APPROVAL_STEP_COMPLETED")
                                        {
                                            GetNotificationReciever(xpathSenderNavigator, xpathActivityNavigator, out strSendTo, out strUserEmailID);

                                            // Nothing is sent when GetNotificationReciever returns
                                            // an empty strSendTo.
                                            if (!string.IsNullOrEmpty(strSendTo))
                                            {
                                                // The approver is the contributor of the reviewed
                                                // activity. When this node is missing,
                                                // strApproverUserID keeps any earlier value.
                                                XPathNavigator xpnLoginName = xpathActivityNavigator.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_CONTRIBUTOR/USER/USERID");
                                                if (xpnLoginName != null)
                                                {
                                                    strApproverUserID = xpnLoginName.Value;
                                                }
                                                // No email goes out when the value returned by
                                                // GetNotificationReciever equals the approver's
                                                // USERID.
                                                if (strApproverUserID != strUserEmailID)
                                                {
                                                    objEmailChannel = new EmailChannel(PriorityType.Medium, false);
                                                    objEmailChannel.AddRecipient(strEvent, strUserEmailID, false);
                                                    // This email always links to the read-only manage
                                                    // screen.
                                                    strTaskScreenURL = GetEmailScreenURL("MarketingWorkBench", str_WorkflowProcessID, "MANAGE_READONLY", str_InstanceID);

                                                    sbMessage = new StringBuilder(100);
                                                    sbMessage.Append("<MESSAGE>" + xpathActivityNavigator.OuterXml + "</MESSAGE>");
                                                    // The first argument here is the approver's USERID,
                                                    // where the other stamps pass a first name.
                                                    strOutputData = StampNotification(strApproverUserID, strXslt, sbSubject.ToString(), sbMessage.ToString(),
                                                        "TaskScreenURL", strTaskScreenURL, objEmailChannel, str_ProcessDefID);
                                                }
                                            }
                                        }
                                    }
                                    else if (strSendingOption.ToUpper() == "ALL")
                                    {
                                        ///To all the users of the corresponding user role.

                                        objEmailChannel = new EmailChannel(PriorityType.Medium, false);

                                        // When exactly one user was selected, that user is read
                                        // into xpathSenderNameNavigator; the recipient loop below
                                        // reassigns the variable for each recipient.
                                        if (iterUserData.Count == 1)
                                        {
                                            iterUserData.MoveNext();
                                            xpathSenderNameNavigator = iterUserData.Current;
                                        }

                                        // Only ACTIVITY_CONTRIBUTOR tokens reselect here. Any
                                        // token ends the loop once the current selection is
                                        // non-empty, which may still be the selection left by the
                                        // first scan. The union built next replaces the result
                                        // either way.
                                        string[] tokenArray1 = xpathSenderNavigator.Value.Split(new char[] { ',' });
                                        foreach (string strUserRoles in tokenArray1)
                                        {
                                            if (strUserRoles.ToUpper() == "ACTIVITY_CONTRIBUTOR")
                                            {
                                                iterUserData = xpathActivityCollectionNavigator.Select(strUserRoles + "/" + "USER");
                                            }
                                            if (iterUserData.Count > 0)
                                            {
                                                break;
                                            }
                                        }
                                        
                                        // The recipient set is rebuilt from every role in the
                                        // USER_ROLE text, joined as one path. This replaces whatever the loop
                                        // above selected, and every USER under it is added to one
                                        // shared channel.
                                        iterUserData = xpathActivityCollectionNavigator.Select(xpathSenderNavigator.Value.Replace(",", "/USER|") + "/" + "USER");

                                        // For example, USER_ROLE text
                                        // "ACTIVITY_CONTRIBUTOR,TASKINITIATOR" becomes
                                        // "ACTIVITY_CONTRIBUTOR/USER|TASKINITIATOR/USER",
                                        // evaluated under the ACTIVITY element. A single token
                                        // "ACTIVITY_CONTRIBUTOR" has no comma and becomes
                                        // "ACTIVITY_CONTRIBUTOR/USER".
                                        while (iterUserData.MoveNext())
                                        {
                                            xpathSenderNameNavigator = iterUserData.Current;
                                            strUserID = xpathSenderNameNavigator.SelectSingleNode("USERID").Value;
                                            // A person listed under two roles is two separate
                                            // nodes, so AddRecipient is called once for each node.
                                            objEmailChannel.AddRecipient(strEvent, strUserID, false);
                                        }
                                        // One stamp goes out for the whole channel under the same
                                        // flag and sender conditions as INDIVIDUAL; when they
                                        // fail, the collected recipients receive nothing.
                                        if (strdeliverablemanagerLogin != null && strdeliverablemanagerLogin.ToUpper() == "ACTIVITY_CONTRIBUTOR")
                                        {
                                            GetNotificationSender(ref strSender, xpathActivityNavigator, out strUserLoginName, out strUserFirstName);
                                            if (!string.IsNullOrEmpty(strUserLoginName))
                                            {
                                                // The link choice matches the INDIVIDUAL branch:
                                                // read-only manage screen for Tracking, response
                                                // screen otherwise.
                                                if (strWorkflowSubCategory.ToUpper() == "TRACKING")
                                                {
                                                    strTaskScreenURL = GetEmailScreenURL("MarketingWorkBench", str_WorkflowProcessID, "MANAGE_READONLY", str_InstanceID);
                                                }
                                                else
                                                {
                                                    strTaskScreenURL = GetEmailScreenURL("MarketingWorkBench", str_WorkflowProcessID, "RESPONSE", str_InstanceID);
                                                }
                                                sbMessage = new StringBuilder(100);
                                                sbMessage.AppendFormat("{0}{1}{2}", "<MESSAGE>", xpathActivityNavigator.OuterXml, "</MESSAGE>");
                                                // This single stamp carries every recipient gathered
                                                // on the shared channel, and its result becomes the
                                                // method's return value unless a later entry
                                                // overwrites it.
                                                strOutputData = StampNotification(strUserFirstName, strXslt, sbSubject.ToString(), sbMessage.ToString(), "TaskScreenURL", strTaskScreenURL, objEmailChannel, str_ProcessDefID);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The result is null when the configuration file is missing and the facets result
                // when the event is not configured. A failed search returns its error text;
                // otherwise the result is the last StampNotification result, or null when nothing
                // was stamped.
                return strOutputData;


            }
            catch (Exception objException)
            {
                // The caught exception is thrown again to the caller, with no handling or cleanup
                // here.
                throw objException;
            }
        }
    }
}
