/*
 * Builds the XML fragments that link a new activity into an existing workflow process graph, along
 * with the request documents sent alongside them. Linking a deliverable to a project, or a task to
 * a deliverable, goes through AssociateProcess, and any problem it reports becomes error
 * collection XML. AppendActivityToPredecessors decides which TRANSITION elements to create. It
 * uses CheckForEndActivity to spot the process end activity, AppendActivityBetweenStartandEnd for
 * the start-to-new-to-end pair, and GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity for
 * connector coordinates. Each catch records a coded error in the shared ALEngineErrorObj and logs
 * the exception XML under the tenant name.
 */
#region "Using..."
using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Collections.Generic;
using Welbeza.Diagnostic;
#endregion

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region GetNextSequenceNumber
        /// <summary>
        /// Reads the end activity's current sequence number, rewrites the node so it holds only
        /// ACTIVITYID and the incremented SEQUENCENUMBER, and returns the number as it was before
        /// the increment. For example, a node with SEQUENCENUMBER 4 returns "4" and is left holding
        /// 5, so repeated calls hand out 4, 5, 6. The node is changed in place. If anything fails,
        /// such as a missing child or a non-integer number, the return value is the error
        /// collection XML instead of a number.
        /// </summary>
        private string GetNextSequenceNumber(ref XmlNode EndActivityNode)
        {
            int iSeqNumber = 0;
            string sSeqNumber = null;
            StringBuilder XMLBuffer = null;
            string XMLResult = null;
            try
            {
                XMLBuffer = new StringBuilder();
                // If the node has no SEQUENCENUMBER child, reading InnerText throws and control
                // passes to the catch below.
                sSeqNumber = EndActivityNode.SelectSingleNode("SEQUENCENUMBER").InnerText;
                // Convert.ToInt32 throws FormatException on text that is not an integer and
                // OverflowException beyond the int range; both end in the catch.
                iSeqNumber = Convert.ToInt32(sSeqNumber) + 1;
                // ACTIVITYID is read here as a format argument, before RemoveAll below clears the
                // node; reversing the two steps would lose the ID.
                XMLBuffer.AppendFormat
                    (@"<ACTIVITYID>{0}</ACTIVITYID>
                                              <SEQUENCENUMBER>{1}</SEQUENCENUMBER>"
                        , EndActivityNode.SelectSingleNode("ACTIVITYID").InnerText
                        , iSeqNumber.ToString());

                // RemoveAll drops every child and attribute, so any other element the node carried
                // is discarded and only the two rebuilt children remain.
                EndActivityNode.RemoveAll();
                EndActivityNode.InnerXml = XMLBuffer.ToString();

                // Returns the original text, not the incremented value, so the caller gets the
                // number that was current on entry.
                return sSeqNumber;
            }
            catch (Exception e)
            {
                // The same error sequence appears in each catch in this file: append a coded error
                // with the method name, log the exception XML against the tenant, then read the
                // accumulated error collection.
                ALEngineErrorObj.AppendError("MWBENGINE_SEQUENCENUMBER_GETNEXTSEQUENCENUMBERFAILED",
                                                this.GetType().ToString(),
                                            "GetNextSequenceNumber", e, null);
                XMLResult = (ALEngineError.PrepareExceptionXML(e));
                ExceptionTracing.LogError(base.TenantName, XMLResult);
                XMLResult = ALEngineErrorObj.ErrorCollectionXML;
                return XMLResult;
            }
        }
        #endregion
        #region AssoDeliverableWithProject
        /// <summary>
        /// Links a deliverable under a parent project by calling AssociateProcess with the
        /// "Deliverable" kind and an empty additional-info string. All out values come straight
        /// from AssociateProcess, except the project ID it reports, which is kept locally and not
        /// passed back. Returns null on success, and error collection XML when AssociateProcess
        /// reports a problem or throws.
        /// </summary>
        private string AssoDeliverableWithProject(ref string InputXML, string ParentProjectID,
                string DeliverableID, string ListOfPredecessors, bool CalculateTimeLine,
            out string DefaultActivityOperationXML, out List<ActivityInfo> ActivityInfoList, out DateTime ProcessStartDate, out ulong ActivityID)
        {

            string XMLResult = null;
            string strError = null;

            // The out parameters are assigned before the try so they hold defined values on every
            // path, including the catch.
            DefaultActivityOperationXML = null;
            ActivityInfoList = null;
            ProcessStartDate = new DateTime();
            ActivityID = 0;
            string strProjectID = "";

            try
            {
                // A non-null result from AssociateProcess is treated as its error text and is
                // attached to the error appended below.
                XMLResult = AssociateProcess(ref InputXML, ParentProjectID, DeliverableID, ListOfPredecessors, "Deliverable", CalculateTimeLine, "", out DefaultActivityOperationXML, out ActivityInfoList,
                                    out ProcessStartDate, out ActivityID, out strProjectID);

                // Only a null result counts as success; an empty string would still record an
                // error.
                if (XMLResult != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_DELIVERABLEASSOCIATIONFAILED",
                                                this.GetType().ToString(),
                                                "AssoDeliverableWithProject", null, XMLResult);
                    strError = ALEngineErrorObj.ErrorCollectionXML;
                }
                // strError stays null when the association returned nothing, which is the success
                // value for callers.
                return strError;
            }
            catch (Exception eXc)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_DELIVERABLEASSOCIATIONFAILED",
                                                this.GetType().ToString(),
                                            "AssoDeliverableWithProject", eXc, null);
                strError = (ALEngineError.PrepareExceptionXML(eXc));
                ExceptionTracing.LogError(base.TenantName, strError);
                strError = ALEngineErrorObj.ErrorCollectionXML;
                return strError;
            }
        }
        #endregion
        #region AssoTaskWithDeliverable
        /// <summary>
        /// Follows the same pattern as AssoDeliverableWithProject, but for a task under a parent
        /// deliverable. It passes the "Task" kind, forwards AdditionalInfo, and also returns the
        /// project ID that AssociateProcess reports. A null return means success; otherwise the
        /// error collection XML is returned.
        /// </summary>
        private string AssoTaskWithDeliverable(ref string InputXML, string ParentDeliverableID,
            string TaskID, string ListOfPredecessors, string AdditionalInfo, bool CalculateTimeLine,
            out string DefaultActivityOperationXML, out List<ActivityInfo> ActivityInfoList, out DateTime ProcessStartDate, out ulong ActivityID, out string ProjectID)
        {
            string XMLResult = null;
            string strError = null;

            DefaultActivityOperationXML = null;
            ActivityInfoList = null;
            ProcessStartDate = new DateTime();
            ActivityID = 0;
            ProjectID = null;

            try
            {

                // The out values are overwritten by AssociateProcess; if it throws first, they
                // keep the defaults set above.
                XMLResult = AssociateProcess(ref InputXML, ParentDeliverableID, TaskID, ListOfPredecessors, "Task",
                                        CalculateTimeLine, AdditionalInfo, out DefaultActivityOperationXML,
                    out ActivityInfoList, out ProcessStartDate, out ActivityID, out ProjectID);

                if (XMLResult != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_TASK_TASKASSOCIATIONFAILED",
                                                this.GetType().ToString(),
                                                "AssoTaskWithDeliverable", null, XMLResult);
                    strError = ALEngineErrorObj.ErrorCollectionXML;
                }
                return strError;
            }
            catch (Exception eXc)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_TASKASSOCIATIONFAILED",
                                                this.GetType().ToString(),
                                            "AssoTaskWithDeliverable", eXc, null);
                strError = (ALEngineError.PrepareExceptionXML(eXc));
                ExceptionTracing.LogError(base.TenantName, strError);
                strError = ALEngineErrorObj.ErrorCollectionXML;
                return strError;
            }
        }
        #endregion

        #region RemoveTransitionFromStartAndEnd
        //	RemoveTransitionFromStartAndEnd    ----Start----
        private void RemoveTransitionFromStartAndEnd(XmlNode Asso_WFProcessNode, out string ReturnXML)
        {
            // Produces a disassociation request for each transition that runs directly from the
            // process start activity to its end activity. The result has the form
            // <Root><PROCESS_TRANSITION TYPE="RELATION"
            // DISASSOCIATE="TRUE">transitionId</PROCESS_TRANSITION>...</Root>, with one child per
            // matching transition. On failure the error is recorded and ReturnXML is set to null.
            XmlDocument doc = null;
            XmlNode EndActivityRESTNode = null;
            XmlNode StartActivityRESTNode = null;
            XmlNode RelationNode = null;
            XmlNode RootNode = null;
            XmlNode TransitionNode = null;
            XmlNodeList XmlNodeListRESTTransitions;
            string sEndActivityRESTID = null;
            string sStartActivityRESTID = null;
            string strError = null;

            try
            {
                //Initilize
                ReturnXML = null;
                doc = new XmlDocument();
                RootNode = doc.CreateElement("Root");

                doc.AppendChild(RootNode);

                // Start and end activities are found by the literal text 'True' in STARTACTIVITY
                // and ENDACTIVITY; the XPath comparison is case-sensitive, so 'true' does not
                // match.
                StartActivityRESTNode = Asso_WFProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() = 'True']");
                //Get some nodes

                if (StartActivityRESTNode != null)
                {
                    // A start activity without an ACTIVITYID child throws here, and the catch sets
                    // ReturnXML to null.
                    sStartActivityRESTID = StartActivityRESTNode.SelectSingleNode("ACTIVITYID").InnerText;
                }
                EndActivityRESTNode = Asso_WFProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text() = 'True']");

                if (EndActivityRESTNode != null)
                {
                    sEndActivityRESTID = EndActivityRESTNode.SelectSingleNode("ACTIVITYID").InnerText;
                }

                //Select the transitions which links  start and End Activity Of Rest template 
                //Structure Used : <PROCESS_TRANSITION><TRANSITION><TOACTIVITY><ACTIVITY>

                XmlNodeListRESTTransitions = Asso_WFProcessNode.SelectNodes("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID/text()='" + sEndActivityRESTID + "' and FROMACTIVITY/ACTIVITY/ACTIVITYID/text()='" + sStartActivityRESTID + "']");

                // The query above keeps only transitions whose FROMACTIVITY is the start and whose
                // TOACTIVITY is the end. If either activity was not found, its ID is null, which
                // concatenates into the XPath as an empty string.
                if (XmlNodeListRESTTransitions.Count > 0)
                {
                    foreach (XmlNode XMLRESTTransitionNode in XmlNodeListRESTTransitions)
                    {
                        // A new element is created for each match; the TYPE and DISASSOCIATE
                        // attributes mark it as a relation flagged for disassociation.
                        TransitionNode = doc.CreateElement("PROCESS_TRANSITION");
                        ((XmlElement)TransitionNode).SetAttribute("TYPE", "RELATION");
                        ((XmlElement)TransitionNode).SetAttribute("DISASSOCIATE", "TRUE");

                        // Only the TRANSITIONID text is carried over, so each result element is a
                        // bare ID.
                        TransitionNode.InnerText = XMLRESTTransitionNode.SelectSingleNode("TRANSITIONID").InnerText;

                        RootNode.AppendChild(TransitionNode);
                    }

                }

                // With no matches, this is just the empty Root element.
                ReturnXML = doc.OuterXml;
            }
            catch (Exception eXc)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_TRANSITION_REMOVETRANSITIONFROMSTARTANDENDFAILED",
                                                this.GetType().ToString(),
                                                "RemoveTransitionFromStartAndEnd", eXc, null);
                strError = (ALEngineError.PrepareExceptionXML(eXc));
                ExceptionTracing.LogError(base.TenantName, strError);
                strError = ALEngineErrorObj.ErrorCollectionXML;
                ReturnXML = null;
            }
            return;

        }
        #endregion
        #region AppendActivityToPredecessors
        //    AppendActivityToPredecessors    ----Start----
        private void AppendActivityToPredecessors(String ListOfPredecessors, XmlNode Asso_WFProcessNode, ulong ActivityID, string ActivityName
            , XmlNode ActivityGraphicsInfoNode, ref String OutPutXML)
        {

            // Builds the TRANSITION elements that connect a newly created activity into the
            // process graph. They are returned through OutPutXML as a run of TRANSITION elements
            // with no wrapper. Each predecessor that is an ordinary activity gets a transition
            // into the new activity, and one transition from the new activity to the process end
            // activity is added last. For example, predecessors 11 and 12 give 11→new, 12→new and
            // new→end. An empty predecessor list, or a single predecessor that is the end activity
            // itself, gives start→new and new→end through AppendActivityBetweenStartandEnd.
            XmlDocument XPredOfCurActivityDoc = null;
            XmlDocument XmlTransitionDoc = null;
            XmlDocument XPredOfCurActivityTransDoc = null;
            XmlNodeList XListPredOfCurActivity = null;
            XmlNodeList XTransOfEachPredActivity = null;
            XmlNode XProcesTransitionNode = null;
            XmlNode XTransition = null;
            XmlNode XTransitionName = null;
            XmlNode XFromActivity = null;
            XmlNode XToActivity = null;
            XmlNode PROCESSTRANSITIONCollectionNode = null;
            XmlNode EndNode = null;
            XmlNode StartNode = null;
            StringBuilder sTransName = null;
            bool bEndActivity = false;
            string sError = null;
            XmlNode PredActivityGraphicsInfoNode = null;
            XmlNode TransitionGraphicsInfo = null;

            try
            {
                XPredOfCurActivityDoc = new XmlDocument();
                XmlTransitionDoc = new XmlDocument();
                XPredOfCurActivityTransDoc = new XmlDocument();


                // LoadXml throws on malformed or empty input; the catch then records the error,
                // and OutPutXML keeps whatever value the caller passed in.
                XPredOfCurActivityDoc.LoadXml(ListOfPredecessors);
                // The path is relative to the document, so the root must be named PREDECESSORLIST;
                // any other root gives an empty list and takes the no-predecessor branch.
                XListPredOfCurActivity = XPredOfCurActivityDoc.SelectNodes("PREDECESSORLIST/ACTIVITY");
                //Add PROCESS_TRANSITION and all transitions to XPredOfCurActivityTransDoc
                if (XListPredOfCurActivity.Count > 0)
                {
                    // Transitions are collected under this root so that its InnerXml can be handed
                    // back as the output at the end.
                    XProcesTransitionNode = XPredOfCurActivityTransDoc.CreateElement("PROCESS_TRANSITION");
                    //This node is the root node of the XPredOfCurActivityTransDoc Document.
                    XPredOfCurActivityTransDoc.AppendChild(XProcesTransitionNode);

                    foreach (XmlNode XPredActivityNode in XListPredOfCurActivity)
                    {
                        // A predecessor that is the process end activity never gets a transition
                        // into the new activity; it only changes which links are built.
                        bEndActivity = CheckForEndActivity(XPredActivityNode.InnerText, Asso_WFProcessNode);
                        //Append the transition between start and end in RestTemplate OR Tamplate inserted while creating project
                        if (bEndActivity)
                        {
                            // With several predecessors, an end-activity entry is skipped
                            // entirely, and the other predecessors still get their transitions.
                            if (XListPredOfCurActivity.Count == 1) //Only one predecessor
                            {
                                //Transition between TamplateStart and TemplateEnd Activity
                                AppendActivityBetweenStartandEnd(Asso_WFProcessNode, ActivityID, ActivityName
                                            , ActivityGraphicsInfoNode, ref OutPutXML);
                                ///Appending TRANSITION in XPredOfCurActivityDoc
                                EndNode = XmlTransitionDoc.CreateElement("ROOT");
                                // AppendActivityBetweenStartandEnd returns sibling TRANSITION
                                // elements with no single root, so they are wrapped in a ROOT
                                // element before being selected and copied across.
                                XmlTransitionDoc.AppendChild(EndNode);
                                EndNode.InnerXml = OutPutXML;

                                // This yields at most two transitions, start→new and new→end,
                                // depending on which of those activities exist.
                                XTransOfEachPredActivity = EndNode.SelectNodes("TRANSITION");
                                //Add Loaded node to XPredOfCurActivityNode
                                foreach (XmlNode XTransitionNode in XTransOfEachPredActivity)
                                {
                                    // ImportNode with a deep copy is needed because the nodes
                                    // belong to XmlTransitionDoc, and a node from another document
                                    // cannot be appended directly.
                                    XProcesTransitionNode.AppendChild(XPredOfCurActivityTransDoc.ImportNode(XTransitionNode, true));
                                }
                            }

                        }
                        else
                        {
                            // Predecessor IDs with no matching ACTIVITY in the process produce no
                            // transition, because of the check below.
                            XmlNode XPredActivityFLACanvasNode;

                            //To find PROCESS_ACTIVITY node 
                            XPredActivityFLACanvasNode = Asso_WFProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY" +
                                                       "[ACTIVITYID/text() = '" + XPredActivityNode.InnerText + "']");
                            // Only a matching activity with children gets a transition; a missing
                            // ACTIVITYNAME or ACTIVITYID child below would throw and end the whole
                            // method in the catch.
                            if ((XPredActivityFLACanvasNode != null)
                                        && (XPredActivityFLACanvasNode.HasChildNodes))
                            {
                                //<TRANSITION>
                                XTransition = XPredOfCurActivityTransDoc.CreateElement("TRANSITION");
                                XProcesTransitionNode.AppendChild(XTransition);

                                sTransName = new StringBuilder();
                                // The name reads like "From Draft To Approve", with the
                                // predecessor's name first and the new activity's name second.
                                sTransName.AppendFormat("From {0} To {1}", XPredActivityFLACanvasNode.SelectSingleNode("ACTIVITYNAME").InnerXml, ActivityName);

                                XTransitionName = XPredOfCurActivityTransDoc.CreateElement("TRANSITIONNAME");
                                XTransitionName.InnerText = sTransName.ToString();

                                XTransition.AppendChild(XTransitionName);
                                sTransName = null;
                                XFromActivity = XPredOfCurActivityTransDoc.CreateElement("FROMACTIVITY");
                                ((XmlElement)XFromActivity).SetAttribute("TYPE", "RELATION");
                                // FROMACTIVITY and TOACTIVITY each carry TYPE="RELATION" and just
                                // the activity ID as text.
                                XFromActivity.InnerText = XPredActivityFLACanvasNode.SelectSingleNode("ACTIVITYID").InnerText;
                                XTransition.AppendChild(XFromActivity);

                                XToActivity = XPredOfCurActivityTransDoc.CreateElement("TOACTIVITY");
                                ((XmlElement)XToActivity).SetAttribute("TYPE", "RELATION");
                                // The new activity's numeric ID is written in its decimal string
                                // form.
                                XToActivity.InnerText = ActivityID.ToString();
                                XTransition.AppendChild(XToActivity);

                                PredActivityGraphicsInfoNode = XPredActivityFLACanvasNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");
                                TransitionGraphicsInfo = XPredOfCurActivityTransDoc.CreateElement("GRAPHICSINFO");
                                // The predecessor is the connector source and the new activity the
                                // destination; if either GRAPHICSINFO is missing, this element is
                                // left empty.
                                TransitionGraphicsInfo.InnerXml = GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(PredActivityGraphicsInfoNode, ActivityGraphicsInfoNode);
                                XTransition.AppendChild(TransitionGraphicsInfo);

                            }
                        }
                    }

                    //To find PROCESS_ACTIVITY node for REST Template End activity

                    EndNode = Asso_WFProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY" +
                                                       "[ENDACTIVITY/text() = 'True']");
                    // bEndActivity holds the result for the last predecessor examined. Together
                    // with a count of one, it is true only in the single-end case, where the
                    // new→end transition was already produced, so this check stops it being added
                    // twice. The end activity is looked up again because EndNode was reused above
                    // as a wrapper.
                    if (EndNode != null && !(bEndActivity && XListPredOfCurActivity.Count == 1))
                    {
                        string sEndActivityRESTID = EndNode.SelectSingleNode("ACTIVITYID").InnerText;
                        //<TRANSITION>
                        XTransition = XPredOfCurActivityTransDoc.CreateElement("TRANSITION");
                        XProcesTransitionNode.AppendChild(XTransition);

                        sTransName = new StringBuilder();
                        sTransName.AppendFormat("From {0} To {1}", ActivityName, EndNode.SelectSingleNode("ACTIVITYNAME").InnerXml);

                        XTransitionName = XPredOfCurActivityTransDoc.CreateElement("TRANSITIONNAME");
                        XTransitionName.InnerText = sTransName.ToString();

                        XTransition.AppendChild(XTransitionName);
                        sTransName = null;
                        XFromActivity = XPredOfCurActivityTransDoc.CreateElement("FROMACTIVITY");
                        ((XmlElement)XFromActivity).SetAttribute("TYPE", "RELATION");
                        XFromActivity.InnerText = ActivityID.ToString();
                        XTransition.AppendChild(XFromActivity);

                        XToActivity = XPredOfCurActivityTransDoc.CreateElement("TOACTIVITY");
                        ((XmlElement)XToActivity).SetAttribute("TYPE", "RELATION");
                        XToActivity.InnerText = EndNode.SelectSingleNode("ACTIVITYID").InnerText;
                        XTransition.AppendChild(XToActivity);

                        PredActivityGraphicsInfoNode = EndNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");
                        TransitionGraphicsInfo = XPredOfCurActivityTransDoc.CreateElement("GRAPHICSINFO");
                        // The direction is reversed compared with predecessor transitions: the new
                        // activity is the connector source and the end activity the destination.
                        TransitionGraphicsInfo.InnerXml = GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(ActivityGraphicsInfoNode, PredActivityGraphicsInfoNode);
                        XTransition.AppendChild(TransitionGraphicsInfo);
                    }
                    //Assign outputparameter
                    OutPutXML = XProcesTransitionNode.InnerXml;

                }
                //If no predecessor selected
                else
                {
                    // When no predecessor is selected, the new activity is placed between start
                    // and end, and OutPutXML comes straight from this call.
                    AppendActivityBetweenStartandEnd(Asso_WFProcessNode, ActivityID, ActivityName
                                            , ActivityGraphicsInfoNode, ref OutPutXML);
                }
            }
            catch (Exception eXc)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_ACTIVITY_APPENDACTIVITYTOPREDECESSORSFAILED",
                                                this.GetType().ToString(),
                                                "AppendActivityToPredecessors", eXc, null);
                sError = (ALEngineError.PrepareExceptionXML(eXc));
                ExceptionTracing.LogError(base.TenantName, sError);
                sError = ALEngineErrorObj.ErrorCollectionXML;
            }
        }
        //    AppendActivityToPredecessors    ----End----
        #endregion
        #region CheckForEndActivity
        //    CheckForEndActivity    ----Start----
        private bool CheckForEndActivity(string ActivityID, XmlNode Asso_WFProcessNode)
        {
            // Returns true only when Asso_WFProcessNode holds an ACTIVITY with the given ID whose
            // ENDACTIVITY text is exactly 'True'. The HasChildNodes test passes for any match,
            // since a match has an ACTIVITYID child. Any exception returns false after the error
            // is recorded, so a failure here makes the caller treat the predecessor as an ordinary
            // activity.
            XmlNode RESTEndActivityNode = null;
            string sError = null;
            try
            {
                RESTEndActivityNode = Asso_WFProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY" +
                                                      "[ACTIVITYID/text() = '" + ActivityID +
                                                      "' and  ENDACTIVITY/text() = 'True']");

                if ((RESTEndActivityNode != null) && (RESTEndActivityNode.HasChildNodes))
                    return true;
                else
                    return false;
            }
            catch (Exception eXc)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_ACTIVITY_CHECKFORENDACTIVITYFAILED",
                                                this.GetType().ToString(),
                                                "CheckForEndActivity", eXc, null);
                sError = (ALEngineError.PrepareExceptionXML(eXc));
                ExceptionTracing.LogError(base.TenantName, sError);
                sError = ALEngineErrorObj.ErrorCollectionXML;
                return false;
            }
        }
        //    CheckForEndActivity    ----End----
        #endregion
        #region AppendActivityBetweenStartandEnd
        private void AppendActivityBetweenStartandEnd(XmlNode Asso_WFProcessNode, ulong ActivityID, string ActivityName
            , XmlNode ActivityGraphicsInfoNode, ref string OutPutXML)
        {
            // Builds up to two transitions, process start activity → new activity and new activity
            // → process end activity, and writes them to OutPutXML as bare TRANSITION elements.
            // Each half is added only if its anchor activity is found. A process with only an end
            // activity yields one transition, and one with neither yields an empty string. On
            // failure the error is recorded and OutPutXML is left as it was.
            XmlDocument transitionXmlDoc = null;

            XmlNode REndActivityNode = null;
            XmlNode rStartActivityNode = null;
            XmlNode TransitionNode = null;
            XmlNode TransitionNameNode = null;
            XmlNode FromActivity = null;
            XmlNode ToActivity = null;
            XmlNode TransitionGraphicsInfo = null;
            XmlNode PROCESSTRANSITIONCollectionNode = null;
            XmlNode StartActivityNode = null;
            StringBuilder sTransitionName = null;
            string sError = null;
            XmlNode AssoToActivityGraphicsInfo = null;
            XmlNode AssoFromActivityGraphicsInfo = null;

            try
            {
                transitionXmlDoc = new XmlDocument();
                PROCESSTRANSITIONCollectionNode = transitionXmlDoc.CreateElement("PROCESS_TRANSITION");
                transitionXmlDoc.AppendChild(PROCESSTRANSITIONCollectionNode);

                StartActivityNode = Asso_WFProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() = 'True']");
                // Without a start activity, no incoming transition is built and only the outgoing
                // one below can appear.
                if (StartActivityNode != null)
                {
                    TransitionNode = transitionXmlDoc.CreateElement("TRANSITION");
                    PROCESSTRANSITIONCollectionNode.AppendChild(TransitionNode);
                    string sFromActivityOfCurActivity = StartActivityNode.SelectSingleNode("ACTIVITYNAME").InnerXml;

                    sTransitionName = new StringBuilder();
                    sTransitionName.AppendFormat("From {0} To {1}", sFromActivityOfCurActivity, ActivityName);

                    TransitionNameNode = transitionXmlDoc.CreateElement("TRANSITIONNAME");
                    TransitionNameNode.InnerText = sTransitionName.ToString();

                    TransitionNode.AppendChild(TransitionNameNode);
                    sTransitionName = null;
                    FromActivity = transitionXmlDoc.CreateElement("FROMACTIVITY");
                    ((XmlElement)FromActivity).SetAttribute("TYPE", "RELATION");
                    FromActivity.InnerText = StartActivityNode.SelectSingleNode("ACTIVITYID").InnerText;
                    TransitionNode.AppendChild(FromActivity);

                    ToActivity = transitionXmlDoc.CreateElement("TOACTIVITY");
                    ((XmlElement)ToActivity).SetAttribute("TYPE", "RELATION");
                    ToActivity.InnerText = ActivityID.ToString();
                    TransitionNode.AppendChild(ToActivity);
                    // The start activity's graphics are the source and the new activity's the
                    // destination, so the connector runs from the start shape's right edge to the
                    // new shape's left edge.
                    AssoFromActivityGraphicsInfo = StartActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");
                    TransitionGraphicsInfo = transitionXmlDoc.CreateElement("GRAPHICSINFO");
                    TransitionGraphicsInfo.InnerXml = GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(AssoFromActivityGraphicsInfo, ActivityGraphicsInfoNode);
                    TransitionNode.AppendChild(TransitionGraphicsInfo);
                }

                //To find PROCESS_ACTIVITY node for REST Template End activity
                REndActivityNode = Asso_WFProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY" +
                                                    "[ENDACTIVITY/text() = 'True']");
                // The end activity is found by the same 'True' text test used in
                // CheckForEndActivity.
                if (REndActivityNode != null)
                {
                    string sEndActivityIDOfCurActivity = REndActivityNode.SelectSingleNode("ACTIVITYID").InnerText;

                    //<TRANSITION>
                    TransitionNode = transitionXmlDoc.CreateElement("TRANSITION");
                    PROCESSTRANSITIONCollectionNode.AppendChild(TransitionNode);
                    sTransitionName = null;
                    string sCurActivityName, sEndActName;
                    sCurActivityName = ActivityName;
                    sEndActName = REndActivityNode.SelectSingleNode("ACTIVITYNAME").InnerXml;

                    sTransitionName = new StringBuilder();
                    sTransitionName.AppendFormat("From {0} To {1}", sCurActivityName, sEndActName);

                    TransitionNameNode = transitionXmlDoc.CreateElement("TRANSITIONNAME");
                    TransitionNameNode.InnerText = sTransitionName.ToString();

                    TransitionNode.AppendChild(TransitionNameNode);
                    sTransitionName = null;
                    FromActivity = transitionXmlDoc.CreateElement("FROMACTIVITY");
                    ((XmlElement)FromActivity).SetAttribute("TYPE", "RELATION");
                    FromActivity.InnerText = ActivityID.ToString();
                    TransitionNode.AppendChild(FromActivity);

                    ToActivity = transitionXmlDoc.CreateElement("TOACTIVITY");
                    ((XmlElement)ToActivity).SetAttribute("TYPE", "RELATION");
                    ToActivity.InnerText = REndActivityNode.SelectSingleNode("ACTIVITYID").InnerText;
                    TransitionNode.AppendChild(ToActivity);

                    AssoToActivityGraphicsInfo = REndActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");
                    TransitionGraphicsInfo = transitionXmlDoc.CreateElement("GRAPHICSINFO");
                    // Arguments are reversed from the first transition: the new activity is the
                    // source and the end activity the destination.
                    TransitionGraphicsInfo.InnerXml = GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(ActivityGraphicsInfoNode, AssoToActivityGraphicsInfo);
                    TransitionNode.AppendChild(TransitionGraphicsInfo);
                }

                // OutPutXML is assigned only here, so an exception earlier leaves the caller's
                // value untouched.
                OutPutXML = PROCESSTRANSITIONCollectionNode.InnerXml;
            }
            catch (Exception eXc)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_ACTIVITY_APPENDACTIVITYBETWEENSTARTANDENDFAILED",
                                                this.GetType().ToString(),
                                                "AppendActivityBetweenStartandEnd", eXc, null);
                sError = (ALEngineError.PrepareExceptionXML(eXc));
                ExceptionTracing.LogError(base.TenantName, sError);
                sError = ALEngineErrorObj.ErrorCollectionXML;
            }
        }
        #endregion
        #region GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity
        /// <summary>
        /// Computes connector endpoints between two activity shapes and returns them as a
        /// ConnectorGraphicsInfos fragment. The start point is the source's right edge at
        /// mid-height, and the end point is the destination's left edge at mid-height. For example,
        /// a source at (100, 50) sized 120×40 and a destination at (300, 60) with height 30 give
        /// points (220, 70) and (300, 75). The result is an empty string when either node is null
        /// or childless. Missing Coordinates, NodeGraphicsInfo or attributes throw, and with no
        /// catch here the exception reaches the caller.
        /// </summary>
        private string GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(XmlNode SourceActivityGraphicsInfoNode, XmlNode DestActivityGraphicsInfoNode)
        {
            StringBuilder Buffer_ConnectorGraphicsInfo = null;

            XmlNode XmlCoordinatesNodeOfActivity1 = null;
            XmlNode XmlCoordinatesNodeOfActivity2 = null;
            double dXCoordOfActivityBeingCreated;
            double dYCoordOfActivityBeingCreated;
            double dXCoordOfActivityOfRESTTemplate;
            double dYCoordOfActivityOfRESTTemplate;
            XmlNode XwidthHeightNodeOfCurrentActivity = null;
            XmlNode XwidthHeightNodeOfDestActivity = null;
            double dWidthOfCurActivity;
            double dHeightOfCurActivity;
            double dHeightOfDestActivity;

            Buffer_ConnectorGraphicsInfo = new StringBuilder(50);
            //Get Co-ordinates Node from Both Activities
            if (SourceActivityGraphicsInfoNode != null && DestActivityGraphicsInfoNode != null)
            {
                if (SourceActivityGraphicsInfoNode.HasChildNodes && DestActivityGraphicsInfoNode.HasChildNodes)
                {
                    XwidthHeightNodeOfCurrentActivity = SourceActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo");
                    XmlCoordinatesNodeOfActivity1 = SourceActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo/Coordinates");
                    XmlCoordinatesNodeOfActivity2 = DestActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo/Coordinates");
                    XwidthHeightNodeOfDestActivity = DestActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo");

                    dXCoordOfActivityBeingCreated = Convert.ToDouble(XmlCoordinatesNodeOfActivity1.Attributes.GetNamedItem("XCoordinate").InnerText);
                    dYCoordOfActivityBeingCreated = Convert.ToDouble(XmlCoordinatesNodeOfActivity1.Attributes.GetNamedItem("YCoordinate").InnerText);
                    dWidthOfCurActivity = Convert.ToDouble(XwidthHeightNodeOfCurrentActivity.Attributes.GetNamedItem("Width").InnerText);
                    dHeightOfCurActivity = Convert.ToDouble(XwidthHeightNodeOfCurrentActivity.Attributes.GetNamedItem("Height").InnerText);

                    dXCoordOfActivityOfRESTTemplate = Convert.ToDouble(XmlCoordinatesNodeOfActivity2.Attributes.GetNamedItem("XCoordinate").InnerText);
                    dYCoordOfActivityOfRESTTemplate = Convert.ToDouble(XmlCoordinatesNodeOfActivity2.Attributes.GetNamedItem("YCoordinate").InnerText);
                    double dWidthOfDestActivity = Convert.ToDouble(XwidthHeightNodeOfDestActivity.Attributes.GetNamedItem("Width").InnerText);
                    dHeightOfDestActivity = Convert.ToDouble(XwidthHeightNodeOfDestActivity.Attributes.GetNamedItem("Height").InnerText);
                    //Since coordinates are from top left
                    dXCoordOfActivityBeingCreated = dXCoordOfActivityBeingCreated + dWidthOfCurActivity;
                    // Coordinates are the top-left corner, so adding the width moves to the right
                    // edge and adding half the height moves to the vertical middle.
                    dYCoordOfActivityBeingCreated = dYCoordOfActivityBeingCreated + (dHeightOfCurActivity / 2);
                    dYCoordOfActivityOfRESTTemplate = dYCoordOfActivityOfRESTTemplate + (dHeightOfDestActivity / 2);

                    //Append Transition
                    Buffer_ConnectorGraphicsInfo.AppendFormat(
                                   @"<ConnectorGraphicsInfos>
		                                            <ConnectorGraphicsInfo>
			                                            <Coordinates XCoordinate='{0}' YCoordinate='{1}'/>
			                                            <Coordinates XCoordinate='{2}' YCoordinate='{3}'/>
		                                            </ConnectorGraphicsInfo>
	                                            </ConnectorGraphicsInfos>
                                        ", dXCoordOfActivityBeingCreated, dYCoordOfActivityBeingCreated
                        , dXCoordOfActivityOfRESTTemplate, dYCoordOfActivityOfRESTTemplate);
                }
            }
            return Buffer_ConnectorGraphicsInfo.ToString();
        }

        #endregion

        #region GetAssociationXMLForTask
        //Defines the shape of OutputParameter of Source Activity (Taks/Deliverable) that is passed to the FL Object
        private string GetAssociationXMLForTask()
        {
            // Returns a fixed ASSOCIATION template of empty elements: a SUBFLOWACTIVITY with its
            // ACTIVITY_INFORMATION and PROCESS_ACTIVITY, nested once more inside that
            // PROCESS_ACTIVITY, with the inner level ending in PROCESS_INFORMATION. The text is
            // constant, so each call returns the same string, and the catch returns null rather
            // than error XML.
            StringBuilder Buffer = null;
            string strError = null;

            try
            {
                Buffer = new StringBuilder();

                Buffer.Append(@"<ASSOCIATION>                                            
	                                        <SUBFLOWACTIVITY Type='RELATION'>
		                                        <ACTIVITYID/>
                                                <ACTIVITY_INFORMATION Type='RELATION'>
                                                    <STARTMODE/>
                                                    <STARTDATELOCKED/>
                                                </ACTIVITY_INFORMATION>
		                                        <PROCESS_ACTIVITY Type='RELATION'>
			                                        <WORKFLOWPROCESSID/>
			                                        <STATUS/>
			                                        <STARTDATE/>
			                                        <SUBFLOWACTIVITY Type='RELATION'>
				                                        <ACTIVITYID/>
                                                        <ACTIVITY_INFORMATION Type='RELATION'>
                                                            <STARTMODE/>
                                                            <STARTDATELOCKED/>
                                                        </ACTIVITY_INFORMATION>
				                                        <PROCESS_ACTIVITY Type='RELATION'>
					                                        <WORKFLOWPROCESSID/>
					                                        <STATUS/>
					                                        <STARTDATE/>
					                                        <PROCESS_INFORMATION Type='RELATION'>
																<WORKFLOWPROCESSINFOID/>
					                                        </PROCESS_INFORMATION>
				                                        </PROCESS_ACTIVITY>
			                                        </SUBFLOWACTIVITY>
		                                        </PROCESS_ACTIVITY>
	                                        </SUBFLOWACTIVITY>
                                        </ASSOCIATION>");



                return Buffer.ToString();

            }
            catch (Exception eXc)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_ASSOCIATIONXML_GETASSOCIATIONXMLFORTASKFAILED",
                                                this.GetType().ToString(),
                                            "GetAssociationXMLForTask", eXc, null);
                strError = (ALEngineError.PrepareExceptionXML(eXc));
                ExceptionTracing.LogError(base.TenantName, strError);
                strError = ALEngineErrorObj.ErrorCollectionXML;
                return null;
            }
        }
        #endregion

        #region GetSearchXMLForBriefTypes

        /// <summary>
        /// Builds a SEARCH request for the BRIEFTYPE entity that selects BRIEFTYPEID, BRIEFTYPENAME
        /// and STATUS, sorted by BRIEFTYPENAME ascending, with AUTHORIZATIONREQUIRED set to FALSE.
        /// The session language, tenant name and user ID come from the base engine and fill the
        /// SESSIONINFO attributes. Unlike the other methods here, exceptions are rethrown to the
        /// caller rather than recorded in ALEngineErrorObj.
        /// </summary>
        private string GetSearchXMLForBriefTypes()
        {
            StringBuilder SearchXMLBuffer = null;
            try
            {
                SearchXMLBuffer = new StringBuilder();
                // The template contains no other braces, so {0}, {1} and {2} are the only
                // placeholders AppendFormat replaces.
                SearchXMLBuffer.AppendFormat
                                (@"<SEARCH>
                                                   <TARGETOBJECT>BRIEFTYPE</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}'></SESSIONINFO>
                                                        <TARGETENTITY>
                                                           <SELECTLIST>
                                                                <EXPRESSION>
                                                                <FIELDNAME>BRIEFTYPEID</FIELDNAME>
                                                                <ALIAS>BRIEFTYPEID</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                <FIELDNAME>BRIEFTYPENAME</FIELDNAME>
                                                                <ALIAS>BRIEFTYPENAME</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                <FIELDNAME>STATUS</FIELDNAME>
                                                                <ALIAS>STATUS</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                            <SORTLIST>
			                                                    <SORTEXPRESSION>
				                                                    <SORTORDER>ASC</SORTORDER>
				                                                    <COLUMNNAME>BRIEFTYPENAME</COLUMNNAME>
			                                                    </SORTEXPRESSION>
		                                                    </SORTLIST>
                                                        </TARGETENTITY>
                                                    </SEARCH>"
                                , base.Language, base.TenantName, base.UserID);
                // The result is the request text only; it is returned to the caller and not run by
                // this method.
                return SearchXMLBuffer.ToString();

            }
            catch (Exception eXc)
            {
                throw eXc;
            }


        }
        #endregion

    }

}
