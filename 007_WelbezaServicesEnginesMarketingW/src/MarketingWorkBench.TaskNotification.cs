/*
 * Holds the private helpers that the marketing workbench engine uses to decide who is notified
 * about a task, when notifications go out, and when parent completion percentages are
 * recalculated. The sender and receiver lookups walk a comma-separated level list against task XML
 * in two possible shapes and return the first user with an ID. The event switch and the cancel
 * check decide whether SendNotificationForProcess is called, and with what payload and
 * subcategory. Two methods run hierarchical searches through WelbezaSearch, read the resulting
 * XML, and then act through a ProcessManagerInterfaceClass. Every helper builds its own interface
 * or search object from the engine's SessionID, UserID, Language and TenantName, so no state is
 * shared between calls beyond those base values.
 */
using System;
using System.Xml.XPath;
using System.Text;

using System.Linq;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
          #region Private Methods
        /// <summary>
        /// Resolves the notification receiver from a comma-separated list of levels (TaskInitiator,
        /// DeliverableManager, ProjectManager), tried in list order. The first level that yields a
        /// non-empty user ID wins. Level names match case-insensitively, but entries are not
        /// trimmed, so in "TaskInitiator, ProjectManager" the second entry starts with a space and
        /// matches no level. Unknown level names are skipped.
        /// </summary>
        private void GetNotificationReciever(XPathNavigator xpath_Receiver, XPathNavigator xpNav_Task, out string str_ReceiverName, out string str_UserID)
        {
            // One navigator is reused by all three level branches. Each branch assigns it from
            // SelectSingleNode before reading it, so a node found for an earlier level is never
            // mistaken for a later level's node.
            XPathNavigator xpNav_User = null;
            try
            {

                // Both outputs start as null, so an empty receiver list, or a list where no level
                // resolves, returns null name and null ID.
                str_ReceiverName = null;
                str_UserID = null;

                // xpath_Receiver itself must not be null, because Value is read from it directly.
                // For an element, Value is the concatenated text of its descendants, so a receiver
                // element whose text is empty skips the whole lookup.
                if (!string.IsNullOrEmpty(xpath_Receiver.Value))
                {
                    string str_AllReceivers = xpath_Receiver.Value;
                    // Split keeps empty entries. "TaskInitiator,,ProjectManager" gives three
                    // entries, and the empty middle one matches no level and is passed over
                    // without effect.
                    string[] arr_Receiver = str_AllReceivers.Split(',');

                    // A level that appears twice is evaluated twice against the same XML and gives
                    // the same result, so duplicates change nothing but the work done.
                    foreach (string str_Receiver in arr_Receiver)
                    {
                        // Compare with ignoreCase set to true uses the current culture, so
                        // "taskinitiator" and "TASKINITIATOR" both select this branch.
                        if (string.Compare(str_Receiver, "TaskInitiator", true) == 0)
                        {
                            // The task XML comes in two shapes: one wrapped in a WORKFLOWPROCESS
                            // element and one rooted at the task itself. The wrapped path is tried
                            // first and the bare path only when it finds nothing.
                            xpNav_User = xpNav_Task.SelectSingleNode("WORKFLOWPROCESS/TASKINITIATOR");
                            if (xpNav_User == null)//if nav is null then sender will have different xml structure
                            {
                                // In the bare shape xpNav_Task is positioned on the task element
                                // itself, so TASKINITIATOR is looked up as a direct child rather
                                // than under a WORKFLOWPROCESS wrapper.
                                xpNav_User = xpNav_Task.SelectSingleNode("TASKINITIATOR");
                            }
                            if (xpNav_User != null)
                            {
                                // The display name comes from GetUserName on the level node and is
                                // then passed through ALCommon.TrimAndReplaceSpecialChars. The ID
                                // is read separately from USER/USERID under the same node, so name
                                // and ID always belong to the same level.
                                str_ReceiverName = ALCommon.TrimAndReplaceSpecialChars(GetUserName(xpNav_User));
                                // Once the level node exists, USER/USERID must exist under it, or
                                // reading Value on the missing node throws.
                                str_UserID = xpNav_User.SelectSingleNode("USER/USERID").Value;
                            }
                        }
                        else if (string.Compare(str_Receiver, "DeliverableManager", true) == 0)
                        {
                            // The deliverable manager is one step up the hierarchy: the task's
                            // DELIVERABLE_TASK relationship leads to the deliverable's
                            // WORKFLOWPROCESS, which carries DELIVERABLEMANAGER.
                            xpNav_User = xpNav_Task.SelectSingleNode("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                            if (xpNav_User == null)//if nav is null then sender will have different xml structure
                            {
                                // This is the bare-shape fallback: the same path without the
                                // leading WORKFLOWPROCESS step.
                                xpNav_User = xpNav_Task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                            }
                            if (xpNav_User != null)
                            {
                                str_ReceiverName = ALCommon.TrimAndReplaceSpecialChars(GetUserName(xpNav_User));
                                // As with the initiator, USER/USERID must be present under
                                // DELIVERABLEMANAGER once that node exists, or reading Value
                                // throws.
                                str_UserID = xpNav_User.SelectSingleNode("USER/USERID").Value;
                            }
                        }
                        else if (string.Compare(str_Receiver, "ProjectManager", true) == 0)
                        {
                            // The project manager is two steps up: from the task to its
                            // deliverable through DELIVERABLE_TASK, then from the deliverable to
                            // its project through PROJECT_DELIVERABLE.
                            xpNav_User = xpNav_Task.SelectSingleNode("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                            if (xpNav_User == null)//if nav is null then sender will have different xml structure
                            {
                                // The bare-shape fallback drops only the first WORKFLOWPROCESS
                                // step. The inner WORKFLOWPROCESS steps of the deliverable and the
                                // project stay in the path.
                                xpNav_User = xpNav_Task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                            }
                            if (xpNav_User != null)
                            {
                                str_ReceiverName = ALCommon.TrimAndReplaceSpecialChars(GetUserName(xpNav_User));
                                str_UserID = xpNav_User.SelectSingleNode("USER/USERID").Value;
                            }
                        }

                        // The loop stops only on a non-empty ID. A level whose node exists but
                        // whose ID is empty falls through to the next level. If no later level
                        // matches, the name from that earlier level stays in the output while the
                        // ID remains empty.
                        if (!string.IsNullOrEmpty(str_UserID))
                        {
                            // Breaking leaves the remaining levels unevaluated, so their nodes
                            // need not exist. A missing USER/USERID on a later level cannot throw
                            // once an earlier level has produced an ID.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends the notification of the task for the given event and workflow subcategory.
        /// In case of Discussion and Tracking on completion, the parent's PercentDone is calculated first.
        /// </summary>
        private void StampNotificationForTask(string str_WorkflowSubCategory, string str_WorkflowProcessID, string str_PackageDefID, string str_ProcessDefID, string str_Event)
        {
            // The interface object is created on entry for every call, but only the Discussion and
            // Tracking completion path actually uses it.
            ProcessManagerInterfaceClass objPMInterface = null;
            try
            {

                // str_Event must not be null, because the switch below calls ToUpper on it.
                // str_WorkflowSubCategory is upper-cased only inside the two handled events, so a
                // null subcategory throws only for SUBMIT_TASK and TASK_COMPLETED.
                objPMInterface = new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
                // The event and subcategory are compared in upper case. Events other than
                // SUBMIT_TASK and TASK_COMPLETED, and subcategories not listed, send nothing,
                // although the interface object is still constructed.
                switch (str_Event.ToUpper())
                {
                    // On submission every listed subcategory sends the same call, with null as the
                    // fourth and the sixth argument. A submitted task therefore never passes its
                    // subcategory to SendNotificationForProcess.
                    case "SUBMIT_TASK":
                        switch (str_WorkflowSubCategory.ToUpper())
                        {

                            // Labels must match exactly after upper-casing, hyphen included.
                            // "Multi-FileRoute" matches MULTI-FILEROUTE, but "MultiFile Route" or
                            // "MultiFileRoute" falls through and sends nothing.
                            case "ASSIGNMENT":
                            case "GATHERINFORMATION":
                            case "DISCUSSION":
                            case "ROUTE":
                            case "MULTI-FILEROUTE":
                            case "TRACKING":
                            case "WEBPROCESS":
                                //Send Notification
                                SendNotificationForProcess(str_WorkflowProcessID, str_PackageDefID, str_ProcessDefID, null, str_Event, null);
                                break;
                        }
                        break;
                    // Completion handles subcategories three ways: a plain send for Assignment,
                    // GatherInformation, WebProcess and Multi-FileRoute; a percent-done
                    // recalculation followed by a send that names the subcategory for Discussion
                    // and Tracking; and a send that names the subcategory without recalculation
                    // for Route.
                    case "TASK_COMPLETED":
                        {
                            switch (str_WorkflowSubCategory.ToUpper())
                            {
                                //Send Notification
                                case "ASSIGNMENT":
                                // These four subcategories pass null as the final argument, the
                                // same call that is made on submission.
                                case "GATHERINFORMATION":
                                case "WEBPROCESS":
                                case "MULTI-FILEROUTE":
                                    SendNotificationForProcess(str_WorkflowProcessID, str_PackageDefID, str_ProcessDefID, null, str_Event, null);
                                    break;
                                case "DISCUSSION":
                                case "TRACKING":
                                    // For Discussion and Tracking, the parent's percent done is
                                    // recalculated before the notification is sent.
                                    objPMInterface.CalculatePercentDoneForParent(str_WorkflowProcessID, true);
                                    // Discussion, Tracking and Route pass the upper-cased
                                    // subcategory as the final argument; every other subcategory
                                    // passes null.
                                    SendNotificationForProcess(str_WorkflowProcessID, str_PackageDefID, str_ProcessDefID, null, str_Event, str_WorkflowSubCategory.ToUpper());
                                    break;
                                // Route passes the upper-cased subcategory like Discussion and
                                // Tracking, but it does not recalculate the parent's percent done.
                                case "ROUTE":
                                    SendNotificationForProcess(str_WorkflowProcessID, str_PackageDefID, str_ProcessDefID, null, str_Event, str_WorkflowSubCategory.ToUpper());
                                    break;
                            }
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Calls CalculatePercentDoneForParent for the workflow process that holds the given activity.
        /// </summary>
        private void CalculatePercentDoneForProcess(string str_ActivityID, string str_PrevStatus, ref bool bool_NotifyInitiator)
        {
            StringBuilder sbSearchXml = null;
            string str_ResponseXMl = null, str_SearchError = null;
            XPathDocument dom_Res = null;
            XPathNavigator xpathNav_WFProcess = null;
            XPathNavigator xpathNav_NotifyOnResponse = null;
            string str_WfCategory = null, str_WfSubCategory = null, str_WFProcessID = null;
            WelbezaSearch objWelbezaSearch = null;
            ProcessManagerInterfaceClass objPMEngine = null;
            // Starts false, so a failed search, an empty result or a missing process leaves
            // CalculatePercentDoneForParent uncalled.
            bool bool_CalculatePercentDone = false;
            
            try
            {
                // A capacity of 100 is only a starting size. The template is much longer, and the
                // builder grows as needed.
                sbSearchXml = new StringBuilder(100);
                // This interface object is used only at the end, for the recalculation, and only
                // when bool_CalculatePercentDone has been set.
                objPMEngine = new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
                // The search object is built from the user, language and tenant, without the
                // session ID that the process manager interface receives.
                objWelbezaSearch = new WelbezaSearch(base.UserID, base.Language, base.TenantName);
                // Positional format arguments: {0} user, {1} tenant, {2} language, {3} activity
                // ID. Only the activity ID is XML-escaped. Any literal brace added to this
                // template has to be doubled, or AppendFormat throws.
                sbSearchXml.AppendFormat(@"<SEARCH>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
                                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETENTITY>
	                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>	                                                    
	                                                    <SELECTLIST>
		                                                    <EXPRESSION>
			                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                                    </EXPRESSION>		                                                    
	                                                    </SELECTLIST>		                                                    		                                                    
                                                        <FILTERLIST>
	                                                        <FILTER>
		                                                        <FILTERID>1</FILTERID>
		                                                        <EXPRESSION>ACTIVITYID</EXPRESSION>
		                                                        <OPERATOR>EQUALTO</OPERATOR>
		                                                        <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                <RELATIONSHIPNAME>PROCESS_ACTIVITY</RELATIONSHIPNAME>
	                                                        </FILTER>
                                                        </FILTERLIST>
                                                        <RELATIONSHIP NAME='PROCESS_INFORMATION'>  
                                                            <SELECTLIST>
                                                                <EXPRESSION>
			                                                    <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
			                                                    <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
		                                                        </EXPRESSION>
                                                                <EXPRESSION>
			                                                    <FIELDNAME>NOTIFYONRESPONSE</FIELDNAME>
			                                                    <ALIAS>NOTIFYONRESPONSE</ALIAS>
		                                                        </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>    
                                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                                            <SELECTLIST>
			                                                <EXPRESSION>
			                                                    <FIELDNAME>WORKFLOWCATEGORY</FIELDNAME>
			                                                    <ALIAS>WORKFLOWCATEGORY</ALIAS>
		                                                        </EXPRESSION>
                                                                <EXPRESSION>
			                                                    <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
			                                                    <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
		                                                        </EXPRESSION>
		                                                    </SELECTLIST>
                                                        </RELATIONSHIP>
                                                    </TARGETENTITY>
                                                </SEARCH>", base.UserID.ToString(), base.TenantName,
                                                    base.Language, System.Security.SecurityElement.Escape(str_ActivityID));
                // Success is signalled by a null error string; any non-null value, even an empty
                // one, skips all processing here.
                str_SearchError = objWelbezaSearch.GetHierarchialData(sbSearchXml.ToString(), ref str_ResponseXMl);

                // The search fills str_ResponseXMl through the ref argument, and the parsing below
                // reads that text only when the error string is null.
                if (str_SearchError == null)
                {
                    // A null response makes StringReader throw ArgumentNullException, and
                    // malformed XML makes the XPathDocument constructor throw. Both exceptions
                    // reach the caller.
                    dom_Res = new XPathDocument(new System.IO.StringReader(str_ResponseXMl));
                    xpathNav_WFProcess = dom_Res.CreateNavigator();
                    // Only the first WORKFLOWPROCESS in the result is used.
                    xpathNav_WFProcess = xpathNav_WFProcess.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    // When the activity belongs to no process in the result, nothing is
                    // recalculated and bool_NotifyInitiator keeps the value the caller passed.
                    if (xpathNav_WFProcess != null)
                    {
                        //Check Wf.Category and workflow.subcategory
                        str_WFProcessID = xpathNav_WFProcess.SelectSingleNode("WORKFLOWPROCESSID").Value;
                        // The WORKFLOWINFORMATION category and subcategory nodes must both be
                        // present. A missing node throws when its Value is read.
                        str_WfCategory = xpathNav_WFProcess.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWCATEGORY").Value;
                        // Category and subcategory are upper-cased with the current culture before
                        // every comparison, so "Task" and "task" are treated the same.
                        str_WfSubCategory = xpathNav_WFProcess.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").Value;
                        // Example: a TASK with subcategory Tracking and previous status Draft
                        // recalculates, while the same task with previous status Active does not.
                        // str_PrevStatus must not be null on this path, because ToUpper is called
                        // on it.
                        if (str_WfCategory.ToUpper() == "TASK" && (str_WfSubCategory.ToUpper() == "TRACKING" || str_WfSubCategory.ToUpper() == "DISCUSSION"))
                        {
                            //Calculate ParentPercentDone only if prevWFStatus is either NEW/Draft.
                            if (str_PrevStatus.ToUpper() != "NEW" && str_PrevStatus.ToUpper() != "DRAFT")
                            {
                                bool_CalculatePercentDone = false;
                            }
                            else
                            {
                                bool_CalculatePercentDone = true;
                            }
                        }
                         else{  
                            // Any process that is not a Tracking or Discussion TASK recalculates
                            // unconditionally, whatever its previous status.
                            bool_CalculatePercentDone = true ;
                        }


                        // This check is independent of the percent-done decision above. A Route
                        // task recalculates unconditionally, because it is not Tracking or
                        // Discussion, and it may also raise the initiator flag here.
                        if (str_WfCategory.ToUpper() == "TASK")
                        {
                            // Example: a Multi-FileRoute task whose previous status is Active and
                            // whose NOTIFYONRESPONSE is 1 raises the flag. The same task with
                            // previous status Completed leaves the flag untouched. A null
                            // str_PrevStatus throws here for Route tasks.
                            if (str_WfSubCategory.ToUpper() == "ROUTE" || str_WfSubCategory.ToUpper() == "MULTI-FILEROUTE")
                            {
                                // The initiator is flagged only when a Route or Multi-FileRoute
                                // task leaves the ACTIVE state with NOTIFYONRESPONSE exactly "1".
                                // A missing node or any other value leaves the flag as the caller
                                // passed it.
                                if (str_PrevStatus.ToUpper() == "ACTIVE")
                                {
                                    //Get NotifyOnResponse

                                    xpathNav_NotifyOnResponse = xpathNav_WFProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/NOTIFYONRESPONSE");

                                    if (xpathNav_NotifyOnResponse != null)
                                    {
                                        // This is an exact ordinal string comparison: "1" matches,
                                        // but " 1", "01" or "true" do not.
                                        if (xpathNav_NotifyOnResponse.Value == "1")
                                        {
                                            // The flag is only ever raised here, never cleared, so
                                            // a caller that passes true always gets true back.
                                            bool_NotifyInitiator = true;
                                        }
                                    }
                                }
                            }
                        }


                        // The flag has already been written through the ref parameter before this
                        // call. If CalculatePercentDoneForParent throws, the caller's variable
                        // still holds the updated flag.
                        if (bool_CalculatePercentDone)
                        {
                            // The recalculation targets the owning process ID read from the search
                            // result, not the activity ID that was passed in.
                            objPMEngine.CalculatePercentDoneForParent(str_WFProcessID, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Moves the activity to the "Cancelled" state. The ID must parse as an unsigned 64-bit
        /// number. Convert.ToUInt64 throws FormatException for non-numeric text and
        /// OverflowException for negative or too-large values, and turns a null string into 0.
        /// </summary>
        private void UpdateGatherInfoStep(string str_ActivityID)
        {
            ProcessManagerInterfaceClass objPMEngine = null;

            try
            {
                objPMEngine = new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
                // Convert.ToUInt64 runs before ChangeActivityState, so a non-numeric or
                // out-of-range ID throws before any state change is requested.
                objPMEngine.ChangeActivityState(Convert.ToUInt64(str_ActivityID), "Cancelled", false, false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends APPROVALTASK_CANCELLED when the task's review status is Rejected and one of its
        /// activities is Completed, Rejected and flagged CANCELAPPROVALIFREJECTED = '1'. Only the
        /// first such activity and its first contributor are used. The return value is the raw
        /// search response text, whatever branch was taken.
        /// </summary>
        private string SendCancelNotificationForTask(string str_ProcessID, string str_PackageDefID, string str_ProcessDefID)
        {
            // This is the value returned to the caller. It is assigned the raw search response at
            // the end, so it is null only when the search left the response null.
            string str_ErroMessage = null;
            StringBuilder sbSearchXml = null;
            string str_ResponseXml = null, str_SearchError = null;
            WelbezaSearch objWelbezaSearch = null;
            XPathDocument xpDoc_Resp = null;
            XPathNavigator xpNav_Task = null;
            string str_ReviewStatus = null;
            XPathNavigator xpNav_Activity = null;
            string str_InitiatorUserID = null, str_ContributerUserID = null, str_ContributorName = null, str_Event = null;
            XPathNavigator xpNav_Contributor = null;
            // This builder holds the notification payload. It is created for each call and filled
            // at most once, so the payload holds a single PROCESS_ACTIVITY.
            StringBuilder sbProcessXml = null;
            string str_Response = null;
            try
            {
                sbSearchXml = new StringBuilder(100);
                // A capacity of 50 is only a starting size, and the appended fragment grows it as
                // needed.
                sbProcessXml = new StringBuilder(50);
                objWelbezaSearch = new WelbezaSearch(base.UserID, base.Language, base.TenantName);
                // Only the process ID is XML-escaped; the session values are concatenated as they
                // are.
                sbSearchXml.Append(@"<SEARCH>
                                              <SESSIONINFO UserID='" + base.UserID.ToString() + "' TenantName='" + base.TenantName + "' Language='" + base.Language + @"'/><SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                    <TARGETENTITY>
		                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                                    <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>STATUS</FIELDNAME>
				                                                    <ALIAS>STATUS</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>REVIEWSTATUS</FIELDNAME>
				                                                    <ALIAS>REVIEWSTATUS</ALIAS>
			                                                    </EXPRESSION>
		                                                    </SELECTLIST>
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
					                                                    <FIELDNAME>STATUS</FIELDNAME>
					                                                    <ALIAS>STATUS</ALIAS>
				                                                    </EXPRESSION>
                                                                    <EXPRESSION>
					                                                    <FIELDNAME>REVIEWSTATUS</FIELDNAME>
					                                                    <ALIAS>REVIEWSTATUS</ALIAS>
				                                                    </EXPRESSION>
                                                                    <EXPRESSION>
					                                                    <FIELDNAME>ENDACTIVITY</FIELDNAME>
					                                                    <ALIAS>ENDACTIVITY</ALIAS>
				                                                    </EXPRESSION>
                                                                </SELECTLIST>
										                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
											                            <SELECTLIST>
												                            <EXPRESSION>
													                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
													                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
												                            </EXPRESSION>
                                                                            <EXPRESSION>
														                        <FIELDNAME>CANCELAPPROVALIFREJECTED</FIELDNAME>
														                        <ALIAS>CANCELAPPROVALIFREJECTED</ALIAS>
													                        </EXPRESSION>
                                                                            <EXPRESSION>
                                                                                <FIELDNAME>STARTMODE</FIELDNAME>
												                        <ALIAS>STARTMODE</ALIAS>
											                        </EXPRESSION>
										                        </SELECTLIST>
							                                    </RELATIONSHIP>
                                                                <RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'>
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
                                                                <RELATIONSHIP NAME='ACTIVITY_RESPONSE'>
                                                                    <SELECTLIST>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>RESPONSETEXT</FIELDNAME>
			                                                                <ALIAS>RESPONSETEXT</ALIAS>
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
                                                                </RELATIONSHIP>
                                                            </RELATIONSHIP>
                                                            <FILTERLIST>
			                                                    <FILTER>
				                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                                    <OPERATOR>EQUALTO</OPERATOR>
				                                                    <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_ProcessID) +
                                                                    @"</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                    <FILTERID>1</FILTERID>
			                                                    </FILTER>
		                                                    </FILTERLIST>
	                                                    </TARGETENTITY>
                                                    </SEARCH>");
                // The search writes the result into str_ResponseXml through the ref argument. That
                // text is returned at the end even when the error string is non-empty and nothing
                // was parsed or sent.
                str_SearchError = objWelbezaSearch.GetHierarchialData(sbSearchXml.ToString(), ref str_ResponseXml);
                // Here an empty error string also counts as success, unlike the null-only check in
                // CalculatePercentDoneForProcess.
                if (string.IsNullOrEmpty(str_SearchError))
                {
                    // A null or malformed response throws here, in the same way as in the
                    // percent-done lookup, and the exception reaches the caller.
                    xpDoc_Resp = new XPathDocument(new System.IO.StringReader(str_ResponseXml));
                    xpNav_Task = xpDoc_Resp.CreateNavigator();
                    // Only the first returned WORKFLOWPROCESS is examined. Any further matches in
                    // the collection are ignored.
                    xpNav_Task = xpNav_Task.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    if (xpNav_Task != null)
                    {

                        // The task-level REVIEWSTATUS node must exist. The check below is
                        // case-insensitive, but the activity filter compares 'Completed',
                        // 'Rejected' and '1' with case-sensitive XPath string equality.
                        str_ReviewStatus = xpNav_Task.SelectSingleNode("REVIEWSTATUS").Value;
                        // Example: a task-level REVIEWSTATUS of "rejected" passes this check, but
                        // an activity whose REVIEWSTATUS is "rejected" in lower case fails the
                        // XPath filter below, so no notification is sent.
                        if (!string.IsNullOrEmpty(str_ReviewStatus) && str_ReviewStatus.ToUpper() == "REJECTED")
                        {
                            // All three conditions must hold on the same ACTIVITY. The nested
                            // predicate is true when any ACTIVITYINFORMATION under it has
                            // CANCELAPPROVALIFREJECTED equal to '1'. SelectSingleNode returns the
                            // first such activity in document order.
                            xpNav_Activity = xpNav_Task.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STATUS ='Completed' and REVIEWSTATUS= 'Rejected' and ACTIVITY_INFORMATION/ACTIVITYINFORMATION[CANCELAPPROVALIFREJECTED ='1']]");
                            if (xpNav_Activity != null)
                            {
                                // The task must carry TASKINITIATOR/USER/USERID, and the matched
                                // activity must carry ACTIVITY_CONTRIBUTOR/USER with a USERID. A
                                // missing node throws when its Value is read.
                                str_InitiatorUserID = xpNav_Task.SelectSingleNode("TASKINITIATOR/USER/USERID").Value;

                                // Only the first contributor USER under the matched activity is
                                // read, and any other contributors on it are ignored. A null
                                // result makes the USERID read below throw.
                                xpNav_Contributor = xpNav_Activity.SelectSingleNode("ACTIVITY_CONTRIBUTOR/USER");

                                // The IDs are compared as strings, so "42" and "042" count as
                                // different users and the notification would still be sent.
                                str_ContributerUserID = xpNav_Contributor.SelectSingleNode("USERID").Value;
                                //Initiator should not get cancel notification
                                if (str_ContributerUserID != str_InitiatorUserID)
                                {
                                    //Append ContributorName and Activityid+ Response to Process XML
                                    str_ContributorName = GetUserName(xpNav_Contributor);
                                    // The fragment sent with the notification holds the activity
                                    // ID, the contributor name (escaped for use as an attribute
                                    // value) and the ACTIVITY_RESPONSE element copied verbatim
                                    // through OuterXml. That element must exist in the result.
                                    sbProcessXml.Append("<PROCESS_ACTIVITY>" +
                                                        " <ACTIVITY> " +
                                                        "   <ACTIVITYID>" + xpNav_Activity.SelectSingleNode("ACTIVITYID").Value + "</ACTIVITYID><ACTIVITY_CONTRIBUTOR Contributor = '" + System.Security.SecurityElement.Escape(str_ContributorName) + "'/>" + xpNav_Activity.SelectSingleNode("ACTIVITY_RESPONSE").OuterXml + "</ACTIVITY>" +
                                                        "</PROCESS_ACTIVITY>");
                                    // The fragment is taken as a string and passed as the fourth
                                    // argument, the slot that the other calls in this file fill
                                    // with null.
                                    str_Response = sbProcessXml.ToString();

                                    // The event name is fixed here rather than taken from a
                                    // parameter, and the final argument is null, so no subcategory
                                    // goes with this notification.
                                    str_Event = @"APPROVALTASK_CANCELLED";
                                    //Send Notification  for APPROVALTASK_CANCELLED 
                                    SendNotificationForProcess(str_ProcessID, str_PackageDefID, str_ProcessDefID, str_Response, str_Event, null);
                                }
                            }
                        }
                    }
                }
                // Reached on every path that does not throw, including failed searches and
                // branches that sent nothing, so the caller always receives whatever response text
                // the search produced.
                str_ErroMessage = str_ResponseXml;
            }
            catch (Exception e)
            {
                throw e;
            }
            return str_ErroMessage;
        }
        /// <summary>
        /// Sender counterpart of the receiver lookup, with the same level order, the same two XML
        /// shapes and the same untrimmed, case-insensitive matching. In addition, str_Sender is
        /// rewritten to the winning level in upper case. For example,
        /// "DeliverableManager,TaskInitiator" becomes "DELIVERABLEMANAGER" when a deliverable
        /// manager with an ID is found. When no level resolves, str_Sender keeps its input value.
        /// </summary>
        private void GetNotificationSender(ref string str_Sender, XPathNavigator xpNav_Task, out string str_SenderName, out string str_UserID)
        {
            XPathNavigator xpNav_User = null;
            try
            {
                str_SenderName = null;
                str_UserID = null;
                // Unlike the receiver lookup, the level list is read from the ref string itself. A
                // null or empty list leaves both outputs null and str_Sender unchanged.
                if (!string.IsNullOrEmpty(str_Sender))
                {
                    string str_AllSenders = str_Sender;
                    // The array is fixed when the string is split, so reassigning str_Sender
                    // inside the loop does not change which levels are visited.
                    string[] arr_Sender = str_AllSenders.Split(',');

                    foreach (string str_SenderLevel in arr_Sender)
                    {
                        // An entry with a leading or trailing space, or an empty entry from a
                        // doubled comma, matches none of the three branches and simply leads to
                        // the stop check.
                        if (string.Compare(str_SenderLevel, "TaskInitiator", true) == 0)
                        {
                            xpNav_User = xpNav_Task.SelectSingleNode("WORKFLOWPROCESS/TASKINITIATOR");
                            if (xpNav_User == null)//if nav is null then sender will have different xml structure
                            {
                                xpNav_User = xpNav_Task.SelectSingleNode("TASKINITIATOR");
                            }
                            if (xpNav_User != null)
                            {
                                // If this level's node exists but its USERID is empty, the name
                                // set here is kept only until a later level that resolves
                                // overwrites it. If no later level resolves, the name remains
                                // while str_Sender stays unchanged.
                                str_SenderName = ALCommon.TrimAndReplaceSpecialChars(GetUserName(xpNav_User));
                                str_UserID = xpNav_User.SelectSingleNode("USER/USERID").Value;
                            }
                        }
                        else if (string.Compare(str_SenderLevel, "DeliverableManager", true) == 0)
                        {
                            xpNav_User = xpNav_Task.SelectSingleNode("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                            if (xpNav_User == null)//if nav is null then sender will have different xml structure
                            {
                                xpNav_User = xpNav_Task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                            }
                            if (xpNav_User != null)
                            {
                                str_SenderName = ALCommon.TrimAndReplaceSpecialChars(GetUserName(xpNav_User));
                                str_UserID = xpNav_User.SelectSingleNode("USER/USERID").Value;
                            }
                        }
                        else if (string.Compare(str_SenderLevel, "ProjectManager", true) == 0)
                        {
                            xpNav_User = xpNav_Task.SelectSingleNode("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                            if (xpNav_User == null)//if nav is null then sender will have different xml structure
                            {
                                xpNav_User = xpNav_Task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                            }
                            if (xpNav_User != null)
                            {
                                str_SenderName = ALCommon.TrimAndReplaceSpecialChars(GetUserName(xpNav_User));
                                str_UserID = xpNav_User.SelectSingleNode("USER/USERID").Value;
                            }
                        }

                        // Same stop rule as the receiver lookup: a level counts only when it gives
                        // a non-empty user ID.
                        if (!string.IsNullOrEmpty(str_UserID))
                        {
                            // Callers read the resolved level back through the ref parameter, so
                            // this assignment runs only for the level that actually produced the
                            // ID.
                            str_Sender = str_SenderLevel.ToUpper();
                            // Example: with "ProjectManager,DeliverableManager", where the project
                            // manager's USERID is empty but the deliverable manager's is set, the
                            // result is str_Sender "DELIVERABLEMANAGER" with the deliverable
                            // manager's name and ID.
                            break;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }
         /// <summary>
         /// Builds the search XML that reads the FINISHMODE of a single activity, filtered by its
         /// XML-escaped ID. Session values are inserted unescaped. The capacity of 1000 is only an
         /// initial size and does not cap the output.
         /// </summary>
         private string GetSearchXMLForCompleteActivity(string str_ActivityID)
        {
            StringBuilder sbSearchXml = null;
            string str_RetSearchXml;

            try
            {
                sbSearchXml = new StringBuilder(1000);

                // The template is one concatenated string with no whitespace between elements.
                // Unlike the other two searches here, it has no PRIVILEGENAME, places SESSIONINFO
                // after the target fields, and gives its filter no FILTERID.
                sbSearchXml.Append("<SEARCH>" +
                                            "<TARGETOBJECT>ACTIVITY</TARGETOBJECT>" +
                                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
			                                "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                                            "<SESSIONINFO Language='" + base.Language + "' TenantName='" + base.TenantName + "' UserID='" + base.UserID.ToString() + "' />" +
                                            "<TARGETENTITY>" +
                                                "<SELECTLIST>" +
                                                    "<EXPRESSION>" +
                                                        "<FIELDNAME>ACTIVITYID</FIELDNAME>" +
                                                        "<ALIAS>ACTIVITYID</ALIAS>" +
                                                    "</EXPRESSION>" +
                                                "</SELECTLIST>" +
                                            "<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>" +
                                                "<SELECTLIST>" +
                                                    "<EXPRESSION>" +
                                                        "<FIELDNAME>FINISHMODE</FIELDNAME>" +
                                                        "<ALIAS>FINISHMODE</ALIAS>" +
                                                    "</EXPRESSION>" +
                                                "</SELECTLIST>" +
                                            "</RELATIONSHIP>" +
                                            "<FILTERLIST>" +
                                                "<FILTER>" +
                                                    "<EXPRESSION>ACTIVITYID</EXPRESSION>" +
                                                    "<OPERATOR>EQUALTO</OPERATOR>" +
                                                    "<EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_ActivityID) + "</EXPRESSIONVALUE>" +
                                                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                                "</FILTER>" +
                                            "</FILTERLIST>" +
                                        "</TARGETENTITY>" +
                                    "</SEARCH>");

                // The builder receives a single Append, so the returned string is exactly the
                // concatenated template with the escaped activity ID in its filter value.
                str_RetSearchXml = sbSearchXml.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
            return str_RetSearchXml;
        }
        #endregion
    }
}
