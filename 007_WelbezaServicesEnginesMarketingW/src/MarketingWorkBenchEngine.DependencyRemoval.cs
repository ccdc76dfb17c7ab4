/*
 * Handles two kinds of follow-up work on workflow processes: notifying people about cancelled
 * activities, and rewiring a process when dependent transitions are removed.
 * StampNotificationToCategoryHeadForTask reads cancelled activity IDs from extra-info XML and runs
 * one hierarchical search for the process, those activities, and the parent task and deliverable
 * names. It then stamps one e-mail notification per activity the search found.
 * GetDependentTransitions runs the query built by GetSearchXMLForDependentTransitions and returns
 * a transition ID list plus a parent-process navigator, the two inputs
 * UpdateProcessforDependencies takes. UpdateProcessforDependencies disassociates those
 * transitions, asks the two CheckForAtleastOne helpers for replacement links from the start
 * activity or to the end activity, and saves the result through UpdateProject or
 * UpdateDeliverable.
 */
#region Using Directvies

using System;
using System.Text;
using Welbeza;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using Welbeza.Framework;
using System.IO;
using System.Data;
using System.Linq;

#endregion
namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    #region Class Declarations
    public partial class MarketingWorkBench:ALBaseEngine 
    {
        #region Methods Implementation
        /// <summary>
        /// Errors come back in the return value rather than as a throw. The method returns null
        /// when the extra info lists no cancelled activities, and the search's error output when
        /// the search fails. On success it returns the search's own empty output. Any exception is
        /// logged and replaced by the engine's error-collection XML. str_ExtraInfo must be
        /// well-formed XML with EXTRAINFORMATION/CANCELLEDACTIVITIES/ACTIVITY elements, each
        /// carrying an ID attribute and, as its text, the notification recipient.
        /// </summary>
        public string StampNotificationToCategoryHeadForTask(string str_WorkflowProcessID, string str_ExtraInfo)
        {
            StringBuilder strSearchXML = null;
            string str_OutXML = null;
            string str_Response = null;
            string str_ShortCode = null;
            StringBuilder sbMessageContent = null;
            StringBuilder sbMessageContentElements = null;
            StringBuilder sbMessageNode = null;
            EmailChannel emailChannel = null;
            XmlDocument resultXMLDoc = null;
            XPathNodeIterator deleteNodes = null;
            XPathNavigator deleteNode = null;
            XPathNavigator wfNav = null;
            XPathNavigator wfNavforActivityName = null;
            XPathNavigator tempNav = null;
            XPathDocument extraInfoDoc = null;
            string str_CancelledActivitiesIDs = null;
            string str_ActivityID = null;            
            string str_ActivityName = null;
            string str_ProcessName = null;
            string str_Deliverable = null;
            string str_Task = null;
            string str_LoggedInUserName = null;
            try
            {
                //Assign the short code for Notification action.
                str_ShortCode = "5059"; //5059 -> Stamp Notification To Category Head For A Task on Cancellation For Task and Activities.
                
                strSearchXML = new StringBuilder(100);
                // The extra info is parsed before any search, so malformed input throws straight
                // into the catch block and is reported as a failed notification.
                extraInfoDoc = new XPathDocument(new StringReader(str_ExtraInfo));
                tempNav = extraInfoDoc.CreateNavigator();

                // Builds a comma list of escaped IDs. For IDs 12 and 15 the loop produces
                // "12,15,", which the trim and wrap below turn into "(12,15)".
                foreach (XPathNavigator activityIDs in tempNav.Select("EXTRAINFORMATION/CANCELLEDACTIVITIES/ACTIVITY"))
                {
                    str_CancelledActivitiesIDs = str_CancelledActivitiesIDs + (System.Security.SecurityElement.Escape(activityIDs.GetAttribute("ID", "")) + ",");
                }

                // With no ACTIVITY elements the list stays null, so nothing is searched or sent
                // and the method returns null.
                if (!string.IsNullOrEmpty(str_CancelledActivitiesIDs))
                {
                    //Cuts of last comma
                    str_CancelledActivitiesIDs = str_CancelledActivitiesIDs.Remove(str_CancelledActivitiesIDs.Length - 1, 1);
                    // The parenthesised list becomes the single EXPRESSIONVALUE of the IN filter
                    // on ACTIVITYID. The same search also pulls the task and deliverable process
                    // names through the bottom-up DELIVERABLE_TASK and PROJECT_DELIVERABLE
                    // relationships.
                    str_CancelledActivitiesIDs = "(" + str_CancelledActivitiesIDs + ")";


                    //Fetch the WorkFlowProject and Deliverable details before deleting. Start////////
                    strSearchXML.Append(
                    @"<SEARCH>
                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                        <SESSIONINFO SessionID='" + SessionID.ToString() + "' Language='" + Language + "' TenantName='" + TenantName + "' UserID='" + UserID.ToString() + @"' /><TARGETENTITY>                                            
                        <FILTERLIST>
                            <FILTER>
                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                <OPERATOR>EQUALTO</OPERATOR>
                                <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_WorkflowProcessID) + @"</EXPRESSIONVALUE>
                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                            
                            </FILTER>
                        </FILTERLIST>
                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                            <SELECTLIST>                                                    
                                <EXPRESSION>
                                    <FIELDNAME>ACTIVITYNAME</FIELDNAME>
                                    <ALIAS>ACTIVITYNAME</ALIAS>
                                </EXPRESSION>                                                    
                            </SELECTLIST>
                            <FILTERLIST>
                                <FILTER>
                                    <EXPRESSION>ACTIVITYID</EXPRESSION>
                                    <OPERATOR>IN</OPERATOR>
                                    <EXPRESSIONVALUE>" + str_CancelledActivitiesIDs + @"</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                            
                                </FILTER>
                            </FILTERLIST>                                                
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
                                </SELECTLIST>
                            </RELATIONSHIP>
                        </RELATIONSHIP> 
                    </TARGETENTITY>
                </SEARCH>"
                    );

                    // GetHierarchialData returns an empty string on success and places the result
                    // XML in the ref argument. A non-empty return is error output: all
                    // notifications are skipped and that output is returned as is.
                    OMInterface _objAlOmInterface = new OMInterface(UserID, Language, TenantName);
                    str_OutXML = _objAlOmInterface.GetHierarchialData(strSearchXML.ToString(), ref str_Response);


                    if (string.IsNullOrEmpty(str_OutXML))
                    {
                        resultXMLDoc = new XmlDocument();
                        resultXMLDoc.LoadXml(str_Response);

                        wfNav = resultXMLDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                        // FILESYSTEM subtrees are stripped before the names are read. If the
                        // process has no task or deliverable in the result, the .Value reads below
                        // hit null, throw, and the call returns error XML without sending
                        // anything.
                        deleteNodes = wfNav.Select("descendant::FILESYSTEM");

                        // DeleteSelf changes the tree the iterator walks, so each pass re-selects
                        // FILESYSTEM nodes from the whole document. The loop ends only when none
                        // remain anywhere in it.
                        while (deleteNodes.MoveNext())
                        {
                            deleteNode = deleteNodes.Current;
                            deleteNode.DeleteSelf();

                            deleteNodes = resultXMLDoc.CreateNavigator().Select("descendant::FILESYSTEM");
                        }

                        //Process Name
                        str_ProcessName = wfNav.SelectSingleNode("PROCESSNAME").Value;
                        //Task Name
                        str_Task = wfNav.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROCESSNAME").Value;
                        //Deliverable Name
                        str_Deliverable = wfNav.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROCESSNAME").Value;
                        //Logged In User
                        str_LoggedInUserName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(getLogedInUserName());

                        //Fetch the WorkFlowProject and Deliverable details before deleting. End////////

                        foreach (XPathNavigator activityIDs in tempNav.Select("EXTRAINFORMATION/CANCELLEDACTIVITIES/ACTIVITY"))
                        {
                            // The ID is inserted unquoted, so the XPath compares ACTIVITYID
                            // numerically. A cancelled ID with no matching activity in the search
                            // result is skipped and gets no notification.
                            str_ActivityID = activityIDs.GetAttribute("ID", "");
                            wfNavforActivityName = wfNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID = " + str_ActivityID + "]");

                            if (wfNavforActivityName != null)
                            {
                                str_ActivityName = wfNavforActivityName.SelectSingleNode("ACTIVITYNAME").Value;

                                //Stamp notification to category head for each activity.

                                sbMessageContent = new StringBuilder(100);
                                sbMessageNode = new StringBuilder(100);
                                sbMessageContentElements = new StringBuilder(200);
                                // Fresh builders per activity keep one message from carrying the
                                // previous activity's markup. The sender is the sanitised
                                // logged-in user name and the receiver is the literal ALL.
                                sbMessageContentElements.AppendFormat("<MESSAGE Sender='{0}' Reciever='{1}'>", str_LoggedInUserName, "ALL");
                            
                                // Values fill {0} to {4} purely by argument position. TASKNAME
                                // receives str_ProcessName, DELIVERABLENAME receives str_Task,
                                // PROJECTNAME receives str_Deliverable, and RESOURCEMANAGEMENTURL
                                // receives the resource-management screen URL.
                                sbMessageNode.AppendFormat(@"<MESSAGENODE><ACTIVITYNAME>{0}</ACTIVITYNAME>
                                                            <TASKNAME>{1}</TASKNAME>
                                                            <DELIVERABLENAME>{2}</DELIVERABLENAME>
                                                            <PROJECTNAME>{3}</PROJECTNAME>
                                                            <RESOURCEMANAGEMENTURL>{4}</RESOURCEMANAGEMENTURL></MESSAGENODE>",
                                                //Removes any special chracters
                                                            ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_ActivityName), ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_ProcessName), ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_Task), ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_Deliverable), GetEmailScreenURLResourceManagement());

                                sbMessageContentElements.Append(sbMessageNode.ToString() + "</MESSAGE>");
                                // The subject wraps the same MESSAGENODE markup that forms the
                                // message body.
                                sbMessageContent.Append("<SUBJECT>" + sbMessageNode.ToString() + "</SUBJECT>");
                                emailChannel = new EmailChannel(PriorityType.FollowPriority, false);
                                // The TO recipient is the text content of the extra-info ACTIVITY
                                // element, not its ID attribute, so each cancelled activity can
                                // name its own recipient.
                                emailChannel.AddRecipient("TO", activityIDs.Value, false);
                                // One StampNotification call per matched activity, carrying the
                                // short code assigned above, the subject and body built here, and
                                // the single-recipient e-mail channel.
                                StampNotification("102", str_ShortCode, sbMessageContent.ToString(), sbMessageContentElements.ToString(), "", "", emailChannel, "");
                                //Stamp notification to category head for each activity.
                            }
                        }
                    }
                }
                // Reached on every non-throwing path. It is null when nothing was cancelled, and
                // otherwise whatever GetHierarchialData returned.
                return str_OutXML;
            }
            catch (Exception ex)
            {
                // The error is recorded on ALEngineErrorObj and the exception XML is logged for
                // the tenant. The caller receives the accumulated error collection, not the single
                // exception XML.
                ALEngineErrorObj.AppendError("MWBENGINE_PROCESS_SENDNOTIFICATIONFAILED", this.GetType().ToString(), "StampNotificationToCategoryHeadForTask", ex, null);
                str_Response = ALEngineError.PrepareExceptionXML(ex);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, str_Response);
                str_Response = ALEngineErrorObj.ErrorCollectionXML;
                return str_Response;
            }
        }


         
         #endregion


       


        #region Private Helper Methods


        /// <summary>
        /// Builds one WORKFLOWPROCESS update from a comma list of transition IDs and a navigator
        /// over the owning process. That navigator needs WORKFLOWPROCESSID, PROCESS_ACTIVITY and
        /// PROCESS_TRANSITION children. Returns the save result from UpdateProject or
        /// UpdateDeliverable, or null when UpdateLevel is neither PROJECT nor DELIVERABLE, in which
        /// case nothing is saved. Exceptions propagate to the caller.
        /// </summary>
        private string UpdateProcessforDependencies(string DependentTransitionIDs, XPathNavigator WFProcessNavigator, string UpdateLevel, bool bool_CalculateTimeLine)
        {
            string[] strTransitionIDs = null;
            string[] fromActivityArray = null;
            int intCount = 0;
            StringBuilder sbWFProcessXMLToUpdate = null;
            StringBuilder sbTransitionXML = null;
            XPathNavigator ActivityNavigator = null;
            XPathNavigator TransitionNavigator = null;
            XPathNavigator updateNode = null;
            string updateXMLFromManager = null;
            string actIDFortoRelation = null;
            string fromActivityID = null;
            string startXmlforPredeccessor = null;
            string endXmlForSuccessor = null;
            string xmlResult = null;
            try
            {
                // Split always yields at least one element, even for an empty string, so the
                // branch below always runs. An empty entry matches only a transition whose
                // TRANSITIONID is empty, and a null list throws here.
                strTransitionIDs = DependentTransitionIDs.Split(',');
                intCount = strTransitionIDs.Length;

                if (intCount > 0)
                {
                    sbTransitionXML = new StringBuilder(500);
                    sbWFProcessXMLToUpdate = new StringBuilder(1000);

                    // The update is keyed by the owning process's ID. Disassociations and any
                    // replacement transitions are appended as its children.
                    sbWFProcessXMLToUpdate.AppendFormat(@"<WORKFLOWPROCESS>
                                                            <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>", WFProcessNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value);
                    ActivityNavigator = WFProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY");
                    TransitionNavigator = WFProcessNavigator.SelectSingleNode("PROCESS_TRANSITION");
                    for (int i = 0; i < intCount; i++)
                    {
                        // IDs not present in the process are ignored. For each match, the
                        // from-activity ID is collected and the transition is queued with
                        // DISASSOCIATE='TRUE'. actIDFortoRelation is overwritten on every match,
                        // so only the last matched transition's target reaches the predecessor
                        // check.
                        updateNode = TransitionNavigator.SelectSingleNode("TRANSITION[TRANSITIONID= '" + strTransitionIDs[i] + "']");
                        if (updateNode != null)
                        {
                            actIDFortoRelation = updateNode.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value;
                            // For transitions T1 (A to X) and T2 (B to X), fromActivityID ends as
                            // "A,B," and actIDFortoRelation as X.
                            fromActivityID += updateNode.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").Value + ",";
                            sbWFProcessXMLToUpdate.AppendFormat("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</PROCESS_TRANSITION>", updateNode.SelectSingleNode("TRANSITIONID").Value);
                        }
                    }


                    // The navigator is unchanged at this point, so it still contains the
                    // transitions being disassociated. The check may return a start-to-activity
                    // link, an activity-to-end link, or both, and each non-empty result is
                    // appended.
                    CheckForAtleastOnePredecessor(TransitionNavigator, ActivityNavigator, actIDFortoRelation, out startXmlforPredeccessor, out endXmlForSuccessor);
                    if (!string.IsNullOrEmpty(startXmlforPredeccessor))
                    {
                        sbTransitionXML.Append(startXmlforPredeccessor);
                    }

                    if (!string.IsNullOrEmpty(endXmlForSuccessor))
                    {
                        sbTransitionXML.Append(endXmlForSuccessor);
                    }

                    if (!string.IsNullOrEmpty(fromActivityID))
                    {
                        // Dropping the trailing comma keeps the split free of an empty entry:
                        // "A,B," becomes "A,B" and then the array A, B.
                        fromActivityID = fromActivityID.Substring(0, fromActivityID.LastIndexOf(","));

                        fromActivityArray = fromActivityID.Split(',');
                        for (int j = 0; j < fromActivityArray.Length; j++)
                        {
                            // Each former predecessor is checked on its own. endXmlForSuccessor is
                            // reused as the out slot; its earlier value was already appended
                            // above.
                            CheckForAtleastOneSucessor(TransitionNavigator, ActivityNavigator, fromActivityArray[j], out endXmlForSuccessor);
                            if (!string.IsNullOrEmpty(endXmlForSuccessor))
                            {
                                sbTransitionXML.Append(endXmlForSuccessor);
                            }
                        }
                    }



                    // New transitions go under one PROCESS_TRANSITION relation without
                    // DISASSOCIATE. The single update therefore removes the old links and adds
                    // their replacements together.
                    if (sbTransitionXML.Length > 0)
                    {
                        sbWFProcessXMLToUpdate.Append("<PROCESS_TRANSITION TYPE='RELATION'>");
                        sbWFProcessXMLToUpdate.Append(sbTransitionXML.ToString());
                        sbWFProcessXMLToUpdate.Append("</PROCESS_TRANSITION>");
                    }

                    sbWFProcessXMLToUpdate.Append("</WORKFLOWPROCESS>");
                
                    updateXMLFromManager = sbWFProcessXMLToUpdate.ToString();

                // UpdateLevel is matched case-insensitively through ToUpper.
                // bool_CalculateTimeLine chooses between a Modified timeline event with
                // recalculation and NoTimeline without it.
                if (UpdateLevel.ToUpper() == "PROJECT")
                    {
                        if (bool_CalculateTimeLine)
                        {
                            xmlResult = this.UpdateProject(true, MWB_TimeLineEvents.Modified, ref updateXMLFromManager);
                        }
                        else
                        {
                            xmlResult = this.UpdateProject(false, MWB_TimeLineEvents.NoTimeline, ref updateXMLFromManager);
                        }
                    }
                    else if (UpdateLevel.ToUpper() == "DELIVERABLE")
                    {
                        if (bool_CalculateTimeLine)
                        {
                            xmlResult = this.UpdateDeliverable(true, MWB_TimeLineEvents.Modified, ref updateXMLFromManager);
                        }
                        else
                        {
                            xmlResult = this.UpdateDeliverable(false, MWB_TimeLineEvents.NoTimeline, ref updateXMLFromManager);
                        }
                    }
                }
                return xmlResult;
            }
            catch (Exception f)
            {
                // The exception reaches the caller with its original type, but its stack trace
                // restarts at this line.
                throw f;
            }
        }

        /// <summary>
        /// Sets str_EndXML to a new TRANSITION from the given activity to the process's end
        /// activity, or leaves it null. The navigator still holds the transitions being
        /// disassociated, so a count of exactly one means that transition is the activity's only
        /// outgoing link. Removing it would leave the activity with no successor.
        /// </summary>
        private void CheckForAtleastOneSucessor(XPathNavigator Process_TransitionNav, XPathNavigator Process_ActivityNav, string str_FromActivityID, out string str_EndXML)
        {
            string fromActivityName = null;
            string toActivityID = null;
            string toActivityName = null;
            StringBuilder sbTransitionXML = null;
            StringBuilder sbTransitionName = null;
            XPathNavigator fromNav = null;
            XPathNavigator toNav = null;
            XPathNodeIterator transitionIterator = null;


            XmlDocument toTransitionInfoDoc = null;
            XmlNode tempFromActivityNode = null;
            XmlNode tempToActivityNode = null;
            try
            {
                str_EndXML = null;
                sbTransitionXML = new StringBuilder(100);
                sbTransitionName = new StringBuilder(100);
                toTransitionInfoDoc = new XmlDocument();
                // Empty ACTIVITY elements in a scratch XmlDocument receive the activities' inner
                // XML below. GRAPHICSINFO can then be read with a relative path through
                // XmlNode.SelectSingleNode.
                tempFromActivityNode = toTransitionInfoDoc.CreateElement("ACTIVITY");
                tempToActivityNode = toTransitionInfoDoc.CreateElement("ACTIVITY");

          
                // The ID is inserted unquoted, so XPath compares ACTIVITYID numerically against
                // it.
                transitionIterator = Process_TransitionNav.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID = " + str_FromActivityID + "]");
                if (transitionIterator.Count == 1)
                {
                    // Without an activity flagged ENDACTIVITY = 'True', nothing is generated and
                    // str_EndXML stays null.
                    toNav = Process_ActivityNav.SelectSingleNode("ACTIVITY[ENDACTIVITY = 'True']");
                    if (toNav != null)
                    {
                        toActivityID = toNav.SelectSingleNode("ACTIVITYID").Value;
                        toActivityName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(toNav.SelectSingleNode("ACTIVITYNAME").Value);
                        fromNav = Process_ActivityNav.SelectSingleNode("ACTIVITY[ACTIVITYID = " + str_FromActivityID + "]");
                        if (fromNav != null)
                        {
                            fromActivityName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(fromNav.SelectSingleNode("ACTIVITYNAME").Value);
                        }

                        
                         // A fixed transition name is used whenever either sanitised activity name
                         // comes back empty.
                         if (!string.IsNullOrEmpty(toActivityName) && !string.IsNullOrEmpty(fromActivityName))
                        {
                            sbTransitionName.AppendFormat("From Activity {0} To Acivity {1}", fromActivityName, toActivityName);
                        }
                        else
                        {
                            sbTransitionName.Append("From Activity To End Activity");
                        }

                        tempFromActivityNode.InnerXml = fromNav.InnerXml;
                        tempToActivityNode.InnerXml = toNav.InnerXml;
                        // FROMACTIVITY and TOACTIVITY carry bare IDs with TYPE='RELATION'.
                        // GRAPHICSINFO is computed from the source and destination activities' own
                        // GRAPHICSINFO nodes.
                        sbTransitionXML.Append("<TRANSITION>\r\n\t\t                                                       <TRANSITIONNAME>" + sbTransitionName.ToString() + "</TRANSITIONNAME><FROMACTIVITY TYPE='RELATION'>" + str_FromActivityID + "</FROMACTIVITY><TOACTIVITY TYPE='RELATION'>" + toActivityID + "</TOACTIVITY><GRAPHICSINFO>" + GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(tempFromActivityNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO"), tempToActivityNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO")) + "</GRAPHICSINFO></TRANSITION>");



                        str_EndXML = sbTransitionXML.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        

        /// <summary>
        /// Produces up to two replacement transitions for the activity that lost incoming links.
        /// StartXML links the start activity to it when no direct start-to-activity transition
        /// exists. EndXML links it to the end activity when it has no outgoing transition at all.
        /// Either out stays null when not needed. IDs are quoted in these XPath filters, so
        /// matching is by string.
        /// </summary>
        private void CheckForAtleastOnePredecessor(XPathNavigator Process_TransitionNav, XPathNavigator Process_ActivityNav, string str_ToActivityID, out string StartXML, out string EndXML)
        {
            string str_FromActivityName = null;
            string str_FromActivityID = null;
            string str_ToActivityName = null;
            StringBuilder sbTransitionXML = null;
            StringBuilder sbTransitionName = null;
            XPathNavigator fromNav = null;
            XPathNavigator IntermediateNav = null;
            XPathNavigator toNav = null;
            XPathNavigator tempXpathNav = null;

            XmlDocument toTransitionInfoDoc = null;
            XmlNode tempFromActivityNode = null;
            XmlNode tempToActivityNode = null;
            try
            {
                StartXML = null;
                EndXML = null;
                sbTransitionXML = new StringBuilder(100);
                sbTransitionName = new StringBuilder(100);
                toTransitionInfoDoc = new XmlDocument();
                tempFromActivityNode = toTransitionInfoDoc.CreateElement("ACTIVITY");
                tempToActivityNode = toTransitionInfoDoc.CreateElement("ACTIVITY");


                // A missing activity leaves its name null, which selects the fallback transition
                // name further down.
                toNav = Process_ActivityNav.SelectSingleNode("ACTIVITY[ACTIVITYID = " + str_ToActivityID + "]");
                if (toNav != null)
                {
                    str_ToActivityName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(toNav.SelectSingleNode("ACTIVITYNAME").Value);
                }
                fromNav = Process_ActivityNav.SelectSingleNode("ACTIVITY[STARTACTIVITY = 'True']");

                if (fromNav != null)
                {
                    str_FromActivityID = fromNav.SelectSingleNode("ACTIVITYID").Value;
                    // Only a direct transition from the start activity counts here. Other incoming
                    // transitions do not suppress the new start link.
                    IntermediateNav = Process_TransitionNav.SelectSingleNode("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID = '" + str_FromActivityID + "' and TOACTIVITY/ACTIVITY/ACTIVITYID = '" + str_ToActivityID + "']");

                    //This means that the to activity has 1 transition with  start activity as from activity
                    if (IntermediateNav == null)
                    {
                        str_FromActivityName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(fromNav.SelectSingleNode("ACTIVITYNAME").Value);
                        if (!string.IsNullOrEmpty(str_FromActivityName) && !string.IsNullOrEmpty(str_ToActivityName))
                        {
                            sbTransitionName.AppendFormat("From Activity {0} To Acivity {1}", str_FromActivityName, str_ToActivityName);
                        }
                        else
                        {
                            sbTransitionName.Append("From Start Activity To Activity");
                        }
                        tempFromActivityNode.InnerXml = fromNav.InnerXml;
                        tempToActivityNode.InnerXml = toNav.InnerXml;
                        sbTransitionXML.Append("<TRANSITION>\r\n                                                       <TRANSITIONNAME>" + sbTransitionName.ToString() + "</TRANSITIONNAME><FROMACTIVITY TYPE='RELATION'>" + str_FromActivityID + "</FROMACTIVITY><TOACTIVITY TYPE='RELATION'>" + str_ToActivityID + "</TOACTIVITY><GRAPHICSINFO>" + GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(tempFromActivityNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO"), tempToActivityNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO")) + "</GRAPHICSINFO></TRANSITION>");
                        StartXML = sbTransitionXML.ToString();

                    }
                }


                // Looks for any transition leaving the activity. With none, the activity would
                // have no successor, so a link to the end activity is built.
                IntermediateNav = Process_TransitionNav.SelectSingleNode("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID = '" + str_ToActivityID + "']");
                if (IntermediateNav == null)
                {
                    tempXpathNav = Process_ActivityNav.SelectSingleNode("ACTIVITY[ENDACTIVITY = 'True']");
                   
                    if (tempXpathNav != null)
                    {
                        // The builders may still hold the start link, which is already copied into
                        // StartXML, so they are cleared before reuse.
                        sbTransitionXML.Remove(0, sbTransitionXML.Length);
                        sbTransitionName.Remove(0, sbTransitionName.Length);
                        // str_FromActivityID now holds the end activity's ID, which becomes
                        // TOACTIVITY. The names are passed activity-first, so the text reads from
                        // the activity to the end activity.
                        str_FromActivityID = tempXpathNav.SelectSingleNode("ACTIVITYID").Value;
                        str_FromActivityName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(tempXpathNav.SelectSingleNode("ACTIVITYNAME").Value);
                        if (!string.IsNullOrEmpty(str_FromActivityName) && !string.IsNullOrEmpty(str_ToActivityName))
                        {
                            sbTransitionName.AppendFormat("From Activity {0} To Acivity {1}", str_ToActivityName, str_FromActivityName);
                        }
                        else
                        {
                            sbTransitionName.Append("From Activity To End Activity");
                        }
                        // The activity is the source and the end activity the target for the
                        // graphics calculation, matching the FROMACTIVITY and TOACTIVITY emitted
                        // below.
                        tempFromActivityNode.InnerXml = toNav.InnerXml;
                        tempToActivityNode.InnerXml = tempXpathNav.InnerXml;
                        sbTransitionXML.Append("<TRANSITION>\r\n                                                       <TRANSITIONNAME>" + sbTransitionName.ToString() + "</TRANSITIONNAME><FROMACTIVITY TYPE='RELATION'>" + str_ToActivityID + "</FROMACTIVITY><TOACTIVITY TYPE='RELATION'>" + str_FromActivityID + "</TOACTIVITY><GRAPHICSINFO>" + GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(tempFromActivityNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO"), tempToActivityNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO")) + "</GRAPHICSINFO></TRANSITION>");
                        EndXML = sbTransitionXML.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Returns the IDs of transitions entering the activity reached through SUBFLOWACTIVITY,
        /// collected from that activity's parent process, and sets ParentProcessNav to that parent
        /// process. A transition is kept only if its source activity is neither start nor end and
        /// is not completed or cancelled. The list has no trailing comma and is empty when nothing
        /// qualifies. ParentProcessNav is left untouched if the search fails or returns no subflow
        /// activity.
        /// </summary>
        private string GetDependentTransitions(string WFProcessID, ref XPathNavigator ParentProcessNav)
        {
            string AllTransitionIDs = null;
            string strSearchXML = null;
            string strOutXML = null;
            string strResponse = null;
            string activityID = null;
            string fromActivityID = null;
            string startActivity = null;
            string endActivity = null;
            string activityStatus = null;
            StringBuilder sbTransitionIDs = null;
            System.IO.StringReader sr = null;
            XPathDocument doc = null;
            XPathNavigator tempNav = null;
            XPathNavigator transitionNav = null;
            XPathNavigator tempActivityNavigator = null;
            XPathNavigator dependentWFProcessNav = null;
            XPathNodeIterator myNI = null;
            string projectParentXML = null;
            WelbezaSearch _welbezaSearch = null;


            try
            {
                sbTransitionIDs = new StringBuilder(25);

                strSearchXML = GetSearchXMLForDependentTransitions(WFProcessID);


                if (!string.IsNullOrEmpty(strSearchXML))
                {
                    _welbezaSearch = new WelbezaSearch(UserID, Language, TenantName);
                    projectParentXML = _welbezaSearch.GetHierarchialData(strSearchXML, ref strResponse);
                    // An empty return means success with the result in strResponse. Any other
                    // return skips the parsing and yields an empty list without reporting the
                    // error.
                    if (string.IsNullOrEmpty(projectParentXML))
                    {
                        sr = new System.IO.StringReader(strResponse);
                        doc = new System.Xml.XPath.XPathDocument(sr);

                        tempNav = doc.CreateNavigator();
                        dependentWFProcessNav = tempNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                        // HasChildren guards against an empty relationship element. Without a
                        // usable activity, no transitions are collected.
                        transitionNav = dependentWFProcessNav.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY");

                        if (transitionNav != null && transitionNav.HasChildren)
                        {
                            fromActivityID = transitionNav.SelectSingleNode("ACTIVITYID").Value;
                            //To get the parent process information from deliverable navigator
                            ParentProcessNav = transitionNav.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");

                            if (ParentProcessNav != null && ParentProcessNav.HasChildren)
                            {
                                // Selects every transition whose target is that activity, that is,
                                // all of its predecessors in the parent process.
                                myNI = ParentProcessNav.Select("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID = '" + fromActivityID + "']");

                                while (myNI.MoveNext())
                                {
                                    tempNav = myNI.Current;
                                    activityID = tempNav.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").Value;
                                    tempActivityNavigator = ParentProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID = '" + activityID + "']");
                                    if (tempActivityNavigator != null)
                                    {
                                        // These .Value reads rely on STARTACTIVITY, ENDACTIVITY
                                        // and STATUS being present for each activity. The search
                                        // built below selects all three.
                                        startActivity = tempActivityNavigator.SelectSingleNode("STARTACTIVITY").Value;
                                        endActivity = tempActivityNavigator.SelectSingleNode("ENDACTIVITY").Value;
                                        activityStatus = tempActivityNavigator.SelectSingleNode("STATUS").Value;

                                        //Predecessor and sucessors are never appended for start and end activities.
                                        if (startActivity.ToUpper() != "TRUE" && endActivity.ToUpper() != "TRUE")
                                        {
                                            //Predecessor and sucessors are never appended for completed and cancelled activities.
                                            if (activityStatus.ToUpper() != "COMPLETED" && activityStatus.ToUpper() != "CANCELLED")
                                            {
                                                // A comma goes before every ID but the first, so T1
                                                // then T2 gives "T1,T2", the form
                                                // UpdateProcessforDependencies splits.
                                                if (sbTransitionIDs.Length > 0)
                                                {
                                                    sbTransitionIDs.AppendFormat(",{0}", tempNav.SelectSingleNode("TRANSITIONID").Value);
                                                }
                                                else
                                                {
                                                    sbTransitionIDs.Append(tempNav.SelectSingleNode("TRANSITIONID").Value);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }



                // With no match, or after a failed search, this is the empty string.
                AllTransitionIDs = sbTransitionIDs.ToString();
                return AllTransitionIDs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the hierarchical search that GetDependentTransitions runs. The template goes
        /// through AppendFormat, so any literal brace added to it must be doubled or formatting
        /// throws. {0} to {3} take the session values and {4} the escaped process ID. The nested
        /// relationships return the parent process's activities (with start, end, status and
        /// GRAPHICSINFO fields) and its transitions (with from and to activity IDs).
        /// </summary>
        private string GetSearchXMLForDependentTransitions(string WFProcessID)
        {
            StringBuilder sb = null;

            try
            {
                sb = new StringBuilder(1000);
                //Fetches all the dependent subsequent WF processes
                sb.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
		                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>STATUS</FIELDNAME>
						                                            <ALIAS>STATUS</ALIAS>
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
							                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
							                                            <ALIAS>STARTACTIVITY</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
							                                            <ALIAS>ENDACTIVITY</ALIAS>
						                                            </EXPRESSION>
					                                            </SELECTLIST>
                                                                <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                                                    <SELECTLIST>
                                                                        <EXPRESSION>
							                                                <FIELDNAME>GRAPHICSINFO</FIELDNAME>
							                                                <ALIAS>GRAPHICSINFO</ALIAS>
						                                                </EXPRESSION>
                                                                    </SELECTLIST>
					                                            </RELATIONSHIP>
                                                            </RELATIONSHIP>
				                                            <RELATIONSHIP NAME='PROCESS_TRANSITION'>
					                                            <SELECTLIST>
						                                            <EXPRESSION>
							                                            <FIELDNAME>TRANSITIONID</FIELDNAME>
							                                            <ALIAS>TRANSITIONID</ALIAS>
						                                            </EXPRESSION>
					                                            </SELECTLIST>
					                                            <RELATIONSHIP NAME='FROMACTIVITY'>
						                                            <SELECTLIST>
							                                            <EXPRESSION>
								                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
								                                            <ALIAS>ACTIVITYID</ALIAS>
							                                            </EXPRESSION>
						                                            </SELECTLIST>
                                                                </RELATIONSHIP>
					                                            <RELATIONSHIP NAME='TOACTIVITY'>
						                                            <SELECTLIST>
							                                            <EXPRESSION>
								                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
								                                            <ALIAS>ACTIVITYID</ALIAS>
							                                            </EXPRESSION>							                                            
						                                            </SELECTLIST>
                                                                </RELATIONSHIP>
				                                            </RELATIONSHIP>
			                                            </RELATIONSHIP>
		                                            </RELATIONSHIP>
		                                            <FILTERLIST>
			                                            <FILTER>
				                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            <FILTERID>1</FILTERID>
			                                            </FILTER>
		                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>",TenantName ,Language, UserID, SessionID, System.Security.SecurityElement.Escape(WFProcessID));
                // Returns the filled template. A formatting failure is rethrown to
                // GetDependentTransitions, which rethrows it in turn.
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion


    }
    #endregion
}
