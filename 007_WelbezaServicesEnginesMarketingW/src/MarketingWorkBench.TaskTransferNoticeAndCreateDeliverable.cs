/*
 * Handles task-transfer notices and deliverable creation for the MarketingWorkBench engine,
 * reporting failure as an error-collection XML string and success as null.
 * StampNotificationsForTask runs one hierarchical search for a workflow process and one of its
 * activities. It then edits the returned XML in place, adding readable names for the managers and
 * the task initiator plus the activity name and instructions. It stamps a notification to the new
 * assignee and, when the previous assignee is not the logged-in user, a second notice to that
 * user. CreateDeliverable runs a fixed chain (create the process, update its tasks, save the
 * entity data, recalculate the parent project's timeline, then its percent done) and stops at the
 * first step that returns an error string. GetDeliverableType reads one process definition, and
 * every method uses the inherited session values (UserID, SessionID, Language, TenantName) and
 * appends failures to the shared ALEngineErrorObj.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Text;
using Welbeza;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.NotificationEngine;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    /*
    * This class implements all the engine methods for Marketing WorkBench module
    */
    public partial class MarketingWorkBench : ALBaseEngine
    {
        /// <summary>
        /// To transferring stamp notification for cordinator
        /// </summary>
        /// <param name="InputActivityID">Pass ActivityID as string</param>
        /// <param name="WFProcessID">Pass Workflow process ID as string</param>
        /// <param name="UserToBeReplaced">Pass user to be replaced as string</param>
        /// <param name="str_OldUserID">Pass Old user id as string</param>
        /// <param name="str_LoggedInUserID">Pass loginName</param>
        private string StampNotificationsForTask(string InputActivityID, string WFProcessID, string UserToBeReplaced, string str_OldUserID, string str_LoggedInUserID)
        {
            // Every local starts null; the builder sizes below are only starting capacities, and
            // SubjectXml and MessageXml are replaced with new builders for each process record
            // before they are used.
            StringBuilder stringSearch = null;
            StringBuilder SubjectXml = null;
            StringBuilder MessageXml = null;
            WelbezaSearch welbezaSearchObj = null;
            String returnXML = null;
            string EntityXMLDataElement = null;
            XmlDocument xmldoc = null;
            XPathNodeIterator xpnav = null;
            XPathNavigator tmpWFP = null;
            XPathNavigator tmpContributor = null;
            XPathNavigator contributor = null;
            XPathNodeIterator xpFileItr = null;
            XPathNavigator tmpWFPFile = null;
            string strOldContributor = null;
            string WFPID = null;
            EmailChannel TransferUserEmailChannelObj = null;
            string stampNotifyType = null;
            string strRespURL = null;
            string strActivityID = null;
            // Notification type code for the stamp sent to the replacement user; the notice to the
            // previous user uses its own code, "5007", given to the NotificationHelper further
            // down.
            stampNotifyType = "5003";
            // The search runs under the engine's current user, language and tenant; the session ID
            // is written into the request XML itself instead of being passed to this constructor.
            welbezaSearchObj = new WelbezaSearch(UserID, Language, TenantName);
            stringSearch = new StringBuilder(500);
            MessageXml = new StringBuilder(50);
            SubjectXml = new StringBuilder(50);
            #region XML String Formation
            // The request asks for the WORKFLOWPROCESS with the given ID. As nested relationships
            // it also asks for the activity matching InputActivityID with its contributor, the
            // workflow subcategory and the task initiator. Walking bottom-up, it adds the parent
            // deliverable (name and deliverable manager) and that deliverable's project (name,
            // unique ID aliased PROJECTID, project manager and acting project manager). Both ID
            // filters are case-insensitive, and both IDs go through EncodeSpecialChars because
            // they are written as element text.
            stringSearch.Append(
                            @"<SEARCH>
                                            <SESSIONINFO SessionID='" + SessionID + @"' UserID='" + UserID + @"' TenantName='" + TenantName + @"' Language='" + Language + @"'/>
                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                    <TARGETENTITY>
	                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
	                                                    <FILTERLIST>
		                                                    <FILTER>
			                                                    <FILTERID>1</FILTERID>
			                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
			                                                    <OPERATOR>EQUALTO</OPERATOR>
			                                                    <EXPRESSIONVALUE>" + EncodeSpecialChars(WFProcessID) + @"</EXPRESSIONVALUE>
			                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                    </FILTER>
	                                                    </FILTERLIST>
                                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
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
			                                                        <FILTERID>2</FILTERID>
			                                                        <EXPRESSION>ACTIVITYID</EXPRESSION>
			                                                        <OPERATOR>EQUALTO</OPERATOR>
			                                                        <EXPRESSIONVALUE>" + EncodeSpecialChars(InputActivityID) + @"</EXPRESSIONVALUE>
			                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                        </FILTER>
	                                                        </FILTERLIST>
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
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                                            <SELECTLIST>
		                                                        <EXPRESSION>
			                                                        <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
			                                                        <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
		                                                        </EXPRESSION>
	                                                        </SELECTLIST>
                                                        </RELATIONSHIP>                                                            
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
                                                        </RELATIONSHIP>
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
                                            </TARGETENTITY>
                                        </SEARCH>");
            #endregion
            // GetHierarchialData returns an error string on failure and hands the result XML back
            // through the ref parameter, so a null or empty return is the success signal tested
            // next.
            returnXML = welbezaSearchObj.GetHierarchialData(stringSearch.ToString(), ref EntityXMLDataElement);

            // When the search reports an error, nothing else runs and that error string is
            // returned to the caller as it is.
            if (String.IsNullOrEmpty(returnXML))
            {
                // A successful search that found nothing leaves EntityXMLDataElement empty; no
                // notification is sent and the empty search result is returned.
                if (!String.IsNullOrEmpty(EntityXMLDataElement))
                {
                    // XmlDocument is used here rather than XPathDocument because its navigators
                    // are editable, which the DeleteSelf, CreateAttribute, SetValue and InnerXml
                    // calls below depend on.
                    xmldoc = new XmlDocument();
                    xmldoc.LoadXml(EntityXMLDataElement);
                    // Each WORKFLOWPROCESS record under the collection root is annotated and
                    // notified on its own, in document order.
                    xpnav = xmldoc.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    while (xpnav.MoveNext())
                    {
                        tmpWFP = xpnav.Current;
                        // The activity relationship was filtered to InputActivityID, so the first
                        // ACTIVITYID under PROCESS_ACTIVITY is that activity; the same value later
                        // selects the activity node and builds the response URL.
                        strActivityID = tmpWFP.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY/ACTIVITYID").Value;
                        WFPID = tmpWFP.SelectSingleNode("WORKFLOWPROCESSID").Value;
                        // A path that begins with // is evaluated from the document root, so this
                        // matches FILESYSTEM elements anywhere in the loaded document, not only
                        // under this process. All of them are removed before the XML is copied
                        // into the notification.
                        xpFileItr = tmpWFP.Select("//FILESYSTEM");
                        while (xpFileItr.MoveNext())
                        {
                            tmpWFPFile = xpFileItr.Current;
                            tmpWFPFile.DeleteSelf();
                            // The node set is selected again after each DeleteSelf, so every pass
                            // starts from a fresh iterator over the nodes still present; once none
                            // remain, MoveNext returns false and the loop ends.
                            xpFileItr = tmpWFP.Select("//FILESYSTEM");
                        }
                        // Selects the activity node whose ID text equals the value read above; if
                        // none matches, this record gets no annotations and no notification.
                        tmpContributor = tmpWFP.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID/text() = '" + strActivityID + "']");
                        if (tmpContributor != null)
                        {
                            // The project manager sits two workflow levels up: task, then
                            // deliverable, then project.
                            contributor = tmpWFP.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                            // GetAttribute returns an empty string when the attribute is absent,
                            // so each name attribute is added at most once even if the node is
                            // visited again.
                            if (contributor != null && String.IsNullOrEmpty(contributor.GetAttribute("ProjectManager", "")))
                            {
                                // The attribute value is the display name that GetUserName builds
                                // from the USER child of the manager node.
                                contributor.CreateAttribute("", "ProjectManager", "", GetUserName(contributor.SelectSingleNode("USER").CreateNavigator()));
                            }
                            contributor = null;
                            // The deliverable manager hangs off the deliverable itself, one level
                            // up, not off the project.
                            contributor = tmpWFP.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                            if (contributor != null && String.IsNullOrEmpty(contributor.GetAttribute("DeliverableManager", "")))
                            {
                                contributor.CreateAttribute("", "DeliverableManager", "", GetUserName(contributor.SelectSingleNode("USER").CreateNavigator()));
                            }
                            contributor = null;
                            // The acting project manager is read from the project node, the same
                            // node as the project manager.
                            contributor = tmpWFP.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                            if (contributor != null && String.IsNullOrEmpty(contributor.GetAttribute("ActingProjectManager", "")))
                            {
                                contributor.CreateAttribute("", "ActingProjectManager", "", GetUserName(contributor.SelectSingleNode("USER").CreateNavigator()));
                            }
                            contributor = null;
                            // The task initiator is a direct child of the process, so no parent
                            // walk is needed.
                            contributor = tmpWFP.SelectSingleNode("TASKINITIATOR");
                            if (contributor != null && String.IsNullOrEmpty(contributor.GetAttribute("TaskInitiator", "")))
                            {
                                contributor.CreateAttribute("", "TaskInitiator", "", GetUserName(contributor.SelectSingleNode("USER").CreateNavigator()));
                            }
                            // NAME INSERT
                            if (tmpWFP.SelectSingleNode("CHANGEDCONTRIBUTORACTIVITYNAME") != null)
                            {
                                // SetValue stores the text as a text node, so the raw activity
                                // name needs no escaping on this branch.
                                tmpWFP.SelectSingleNode("CHANGEDCONTRIBUTORACTIVITYNAME").SetValue(tmpContributor.SelectSingleNode("ACTIVITYNAME").Value);
                            }
                            else
                            {
                                // Appending through InnerXml makes the string be parsed as markup,
                                // so the activity name is first passed through
                                // TrimAndReplaceSpecialChars; this assignment re-parses the whole
                                // content of the process node.
                                tmpWFP.InnerXml = tmpWFP.InnerXml + "<CHANGEDCONTRIBUTORACTIVITYNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(tmpContributor.SelectSingleNode("ACTIVITYNAME").Value) + "</CHANGEDCONTRIBUTORACTIVITYNAME>";
                            }
                            if (tmpWFP.SelectSingleNode("INSTRUCTIONS") != null)
                            {
                                // Instructions follow the same overwrite-or-append rule as the
                                // activity name, so the notification content has both fields
                                // directly under the process element.
                                tmpWFP.SelectSingleNode("INSTRUCTIONS").SetValue(tmpContributor.SelectSingleNode("INSTRUCTIONS").Value);
                            }
                            else
                            {
                                tmpWFP.InnerXml = tmpWFP.InnerXml + "<INSTRUCTIONS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(tmpContributor.SelectSingleNode("INSTRUCTIONS").Value) + "</INSTRUCTIONS>";
                            }
                            // Fresh builders for each record; the whole enriched process element,
                            // with the added attributes and child nodes, becomes both the subject
                            // and the message content.
                            SubjectXml = new StringBuilder(100);
                            MessageXml = new StringBuilder(100);
                            MessageXml.Append("<MESSAGE>" + tmpWFP.OuterXml + "</MESSAGE>");
                            SubjectXml.Append("<SUBJECT>" + tmpWFP.OuterXml + "</SUBJECT>");
                            // Builds the link to the MarketingWorkBench response screen for this
                            // process and activity; it is passed to the stamp under the
                            // "TaskScreenURL" key.
                            strRespURL = GetEmailScreenURL("MarketingWorkBench", WFPID, "RESPONSE", strActivityID);
                            TransferUserEmailChannelObj = new EmailChannel((PriorityType)(0), false);
                            // The user passed as UserToBeReplaced is the single recipient added to
                            // this new channel.
                            TransferUserEmailChannelObj.AddRecipient("TO", UserToBeReplaced, false);
                            // Stamps notice type 5003; the result is kept in returnXML, which
                            // later calls in this method overwrite.
                            returnXML = StampNotification(UserID.ToString(), stampNotifyType, SubjectXml.ToString(), MessageXml.ToString(), "TaskScreenURL", strRespURL, TransferUserEmailChannelObj, "");
                            // The previous assignee is told of the transfer only when that user is
                            // not the one logged in, so a user who transfers their own task gets
                            // no second notice.
                            if (str_OldUserID != str_LoggedInUserID)
                            {
                                NotificationHelper objNotificationHelper = new NotificationHelper(UserID, SessionID, Language, TenantName);
                                // Init is given the 5007 notice type and the current user before
                                // the channel, subject and message are attached;
                                // GetNotificationXML later combines them.
                                objNotificationHelper.Init("5007", UserID.ToString());
                                EmailChannel EmailChannelObj = new EmailChannel((PriorityType)0, false);
                                EmailChannelObj.AddRecipient("TO", str_OldUserID, false);
                                // The name is taken from the activity's contributor user node and
                                // escaped because it is placed into an XML attribute below.
                                string str_Contributor = ALSpecialCharHandling.TrimAndReplaceSpecialChars(GetUserName(tmpContributor.SelectSingleNode("ACTIVITY_CONTRIBUTOR/USER")));
                                objNotificationHelper.AddChannel(EmailChannelObj);
                                MessageXml = new StringBuilder(100);
                                SubjectXml = new StringBuilder(100);
                                // The activity-name node is set again here so the process XML
                                // copied into this second message carries the current activity
                                // name.
                                if (tmpWFP.SelectSingleNode("CHANGEDCONTRIBUTORACTIVITYNAME") != null)
                                {
                                    tmpWFP.SelectSingleNode("CHANGEDCONTRIBUTORACTIVITYNAME").SetValue(tmpContributor.SelectSingleNode("ACTIVITYNAME").Value);
                                }
                                else
                                {
                                    tmpWFP.InnerXml = tmpWFP.InnerXml + "<CHANGEDCONTRIBUTORACTIVITYNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(tmpContributor.SelectSingleNode("ACTIVITYNAME").Value) + "</CHANGEDCONTRIBUTORACTIVITYNAME>";
                                }
                                // NewContributor carries the new assignee's escaped name as an
                                // attribute of the message, while the body is the same process XML
                                // used for the first notice.
                                MessageXml.AppendFormat("<MESSAGE NewContributor='{0}'>{1}</MESSAGE>", str_Contributor, tmpWFP.OuterXml);
                                str_Contributor = null;
                                SubjectXml.AppendFormat("<SUBJECT>{0}</SUBJECT>", tmpWFP.OuterXml);
                                // The AddSubject and AddMessage results stay in returnXML only
                                // until the next assignment; the test below uses the result of
                                // GetNotificationXML.
                                returnXML = objNotificationHelper.AddSubject(SubjectXml.ToString());
                                returnXML = objNotificationHelper.AddMessage(MessageXml.ToString());
                                // The notification XML for the old assignee is written into
                                // strOldContributor through the ref parameter.
                                returnXML = objNotificationHelper.GetNotificationXML(ref strOldContributor);
                                // The notice is stamped only when the helper reported no error and
                                // actually produced notification XML.
                                if (returnXML == null && strOldContributor != null)
                                {
                                    NotificationEngine.NotificationEngine objNotificationEngine = null;
                                    // The finished XML is stamped directly through the
                                    // NotificationEngine, created with the engine's user, language
                                    // and tenant.
                                    objNotificationEngine = new NotificationEngine.NotificationEngine(UserID, Language, TenantName);
                                    returnXML = objNotificationEngine.StampNotification(strOldContributor);
                                }
                            }
                        }
                    }
                }
            }
            // Because every call reassigns returnXML, this is the search error, or null or empty
            // when nothing was found, or else the result of the last notification call made in the
            // loop.
            return returnXML;
        }

        /// <summary>
        /// Creates a deliverable process under ParentProjectID and ties it into the project. Each
        /// step runs only after the previous one returned null or empty: CreateProcess,
        /// UpdateTasksForDeliverable, a CREATEDATA save, reading the concurrent deliverables, the
        /// timeline calculation and the percent-done update. On success it returns null and sets
        /// OutPutXML to the input XML as rewritten by CreateProcess; otherwise it returns the error
        /// collection and leaves OutPutXML as the caller passed it.
        /// </summary>
        public string CreateDeliverable(string InputXML, string PackageDefID, string ProcessDefID, string ParentProjectID, string ListOfPredecessors, string[][] strA_SolutionConfig, ref string OutPutXML)
        {
            ProcessManagerInterfaceClass ProcessManagerInterfaceObj = null;
            string str_Out = null;
            string ErrorXml = null;
            OMInterface OMInterfaceObj = null;
            OperationQueue OperationQueueObj = null;
            DateTime dt_TL = new DateTime();
            List<ActivityInfo> neededActivityList = null;
            string str_Condition = null;
            string str_ConcurrentDeliverables = null;
            Operation OperationObj = null;
            string InputXML_CDTL = null;
            string strOut_CDTL = null;
            System.IO.StringReader str_Reader = null;
            XPathDocument XdocHier = null;
            XPathNavigator XnavForCreateDegliverable = null;
            bool b_SetBase = false;
            String strMostDependentActivityId = null;
            String strDeliverableId = null;
            DateTime dtForecastEnd = new DateTime();
            // Starts at 0 and is filled by UpdateTasksForDeliverable; its text form later keys the
            // concurrent-deliverable query.
            ulong ul_lastModifiedContext = 0;
            try
            {
                XmlDocument XDocOut_ind = new XmlDocument();
                XmlDocument XDocOut = new XmlDocument();
                XmlDocument XDocOut1 = new XmlDocument();
                XmlDocument XDocOUT2 = new XmlDocument();
                OMInterfaceObj = new OMInterface(UserID, Language, TenantName);
                OperationQueueObj = new OperationQueue(false);
                ProcessManagerInterfaceObj = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
                StringBuilder strB_XMLForApp = new StringBuilder();
                StringBuilder strB_DefineProcess = new StringBuilder();
                StringBuilder strB_ActivateProcess = new StringBuilder();

                // InputXML is passed by ref, so the process XML that the later steps save and
                // return is whatever CreateProcess leaves in it.
                str_Out = ProcessManagerInterfaceObj.CreateProcess(PackageDefID, ProcessDefID, true, false, "Marketing Workbench", ref InputXML);

                #region Exception Handling

                // Unlike the later checks, which use IsNullOrEmpty, this one treats any non-null
                // result, even an empty string, as a failure and returns at once.
                if (str_Out != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATEDELIVERABLEFAILED", this.GetType().ToString(),
                    "CreateDeliverable", null, str_Out);
                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXml;
                }
                #endregion
                else
                {
                    // Besides its error string, this yields extra XML to save with the process
                    // (InputXML_CDTL), the activity list and date given to the timeline step, a
                    // last-modified context for the concurrent-deliverable query, and the set-base
                    // flag.
                    str_Out = UpdateTasksForDeliverable(InputXML, ParentProjectID, ListOfPredecessors, true, strA_SolutionConfig, ref InputXML_CDTL, out neededActivityList, out dt_TL, out  ul_lastModifiedContext, out b_SetBase);
                    if (string.IsNullOrEmpty(str_Out))
                    {
                        // The process data is saved as a single ENTITY/CREATEDATA operation in its
                        // own queue, executed by one Execute call below.
                        OperationObj = new Operation("ENTITY", "CREATEDATA");
                        OperationObj.AddParameter("INPUTXML", InputXML);
                        OMInterfaceObj = new OMInterface(UserID, Language, TenantName);
                        // A new OMInterface and a queue constructed with true replace the objects
                        // created at the top of the method for this save.
                        OperationQueueObj = new OperationQueue(true);
                        OperationQueueObj.AddOperation(OperationObj);
                        str_Condition = OperationQueueObj.Xml;
                        // String.Replace inserts InputXML_CDTL just before every closing INPUTXML
                        // tag of the serialized queue, so the task XML travels inside the same
                        // parameter; for example, "<INPUTXML>P</INPUTXML>" with extra "T" becomes
                        // "<INPUTXML>PT</INPUTXML>".
                        str_Condition = str_Condition.Replace("</INPUTXML>", InputXML_CDTL + "</INPUTXML>");
                       // Execute takes the request by ref and returns an error string; null or
                       // empty means the data was created.
                       str_Out = OMInterfaceObj.Execute(ref str_Condition);

                       if (string.IsNullOrEmpty(str_Out))
                        {
                            // Builds the query for deliverables that run alongside the new one in
                            // the parent project, keyed by the last-modified context returned from
                            // the task update.
                            str_ConcurrentDeliverables = PrepareInputXMLForCalculateTimeLine_ForCreateDeliverable(ParentProjectID, ul_lastModifiedContext.ToString());
                            OMInterfaceObj = new OMInterface(UserID, Language, TenantName);
                            str_Out = OMInterfaceObj.GetHierarchialData(str_ConcurrentDeliverables, ref strOut_CDTL);
                            if (string.IsNullOrEmpty(str_Out))
                            {
                                // A read-only XPathDocument is enough here because the navigator
                                // is only handed to the timeline step as input data.
                                str_Reader = new System.IO.StringReader(strOut_CDTL);
                                XdocHier = new XPathDocument(str_Reader);
                                XnavForCreateDegliverable = XdocHier.CreateNavigator();
                                // The set-base flag from the task update is handed over as a
                                // property, so it has to be set before the timeline call below.
                                ProcessManagerInterfaceObj.SetBaseForCreateDeliverable = b_SetBase;
                                // Recalculates the parent project's timeline from dt_TL, the
                                // needed activities and the concurrent-deliverable data; the most
                                // dependent activity, deliverable ID and forecast end come back
                                // through ref parameters.
                                str_Out = ProcessManagerInterfaceObj.CalculateTimeLine_Ex_ForCreateDeliverable(ParentProjectID, dt_TL, neededActivityList, XnavForCreateDegliverable, ref strMostDependentActivityId, ref strDeliverableId, ref dtForecastEnd);
                                if (string.IsNullOrEmpty(str_Out))
                                {
                                    // added for the Calculate Percent Done
                                    str_Out = ProcessManagerInterfaceObj.CalculatePercentDoneForParent(ParentProjectID, false);
                                    // OutPutXML is filled only after percent done succeeds, so
                                    // every earlier failure leaves the caller's value untouched.
                                    if (string.IsNullOrEmpty(str_Out))
                                    {
                                        OutPutXML = InputXML;
                                    }
                                    else
                                    {
                                        // Failures of the task update, the concurrent-deliverable
                                        // read, the timeline and percent done all use the
                                        // DELIVERABLEASSOCIATIONFAILED code, while failures of the
                                        // create and save steps use CREATEDELIVERABLEFAILED.
                                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_DELIVERABLEASSOCIATIONFAILED", this.GetType().ToString(), "CreateDeliverable", null, str_Out);
                                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                                    }
                                }
                                else
                                {
                                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_DELIVERABLEASSOCIATIONFAILED", this.GetType().ToString(),
                                    "CreateDeliverable", null, str_Out);
                                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                                }
                            }
                            else
                            {
                                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_DELIVERABLEASSOCIATIONFAILED", this.GetType().ToString(),
                                "CreateDeliverable", null, str_Out);
                                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                            }

                        }
                        else
                        {
                            // A failed save returns immediately, while the association-type
                            // failures fall through to the shared return below.
                            ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATEDELIVERABLEFAILED", this.GetType().ToString(),
                            "CreateDeliverable", null, str_Out);
                            ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorXml;
                        }

                    }
                    else
                    {
                        // Reached when UpdateTasksForDeliverable reports an error, so no entity
                        // data is saved and no timeline work runs.
                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_DELIVERABLEASSOCIATIONFAILED", this.GetType().ToString(),
                    "CreateDeliverable", null, str_Out);
                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                    }
                }

                // Null when every step succeeded, otherwise the error collection XML built in one
                // of the branches above.
                return ErrorXml;
            }

            #region Exception Handling

            catch (Exception exc)
            {
                // Any exception thrown by the steps above is recorded under the create-failed
                // code, whichever step threw it.
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATEDELIVERABLEFAILED", this.GetType().ToString(),
                "CreateDeliverable", exc, null);
                // The exception XML is built only for the tenant trace log; the caller then
                // receives the error collection instead.
                ErrorXml = ALEngineError.PrepareExceptionXML(exc);
                ExceptionTracing.LogError(TenantName, ErrorXml);
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXml;
            }

            #endregion
        }

        /// <summary>
        /// Loads one process definition by package and process ID and returns it through
        /// DeliverableTypeXML; the return value is null on success and the error collection XML on
        /// failure.
        /// </summary>
        public string GetDeliverableType(string PackageDefinitionID, string ProcessDefinitionID, out string DeliverableTypeXML)
        {
            string str_Out = null;
            string ErrorXml = null;
            ProcessManagerInterfaceClass ProcessManagerInterfaceObj = null; try {
                ProcessManagerInterfaceObj = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
                // Convert.ToUInt64 turns a null ID into 0 and throws FormatException or
                // OverflowException for text that is not a non-negative integer in range, for
                // example "-1"; the catch below reports either.
                str_Out = ProcessManagerInterfaceObj.GetProcessDefinitionByID(Convert.ToUInt64(PackageDefinitionID), ProcessDefinitionID, out DeliverableTypeXML);
                // Any non-null result, even an empty string, counts as a failure here, and
                // DeliverableTypeXML keeps whatever the call wrote to it.
                if (str_Out != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETDELIVERABLETYPEFAILED", this.GetType().ToString(),
                    "GetDeliverableType", null, str_Out);
                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                }
                return ErrorXml;
            }
            #region Exception Handling

            catch (Exception exc)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETDELIVERABLETYPEFAILED", this.GetType().ToString(),
                "GetDeliverableType", exc, null);
                ErrorXml = ALEngineError.PrepareExceptionXML(exc);
                ExceptionTracing.LogError(TenantName, ErrorXml);
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                // An out parameter must be assigned on every path, and the exception may be thrown
                // before the call above sets it, so it is cleared here.
                DeliverableTypeXML = null;
                return ErrorXml;
            }

            #endregion
        }
    }

}
