/*
 * Holds two methods of the marketing engine that rewrite workflow process XML held as strings. The
 * first edits a process operation string in place: for each selected performer type it strips
 * obsolete resource categories and deleted groups, then drops the resource requests or
 * contributors tied to them. The second builds deliverable XML by merging task type definitions
 * into the input process (activities, subflows, durations, transitions, process info). It then
 * runs CalculateReverseTimeLine in CREATE mode against the due date, strips the timeline-only
 * elements, locks or flags the start date against the project start, and calls CreateDeliverable.
 * Helper calls report failure by returning a non-empty string, which the method wraps into the
 * engine error collection and returns; exceptions are logged and reported the same way.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Text;
using System.Xml.Linq;
using System.Xml.Xsl;

using Welbeza;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.ProcessManager;



namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region function updateProcessOperationXMLforDeletedGrpAndObsoleteCat
        /// <summary>
        /// Rewrites the process operation XML passed by reference. Only activities that are neither
        /// start nor end activities are visited. Inside each, only performer types whose ISSELECTED
        /// is "1" are changed. An obsolete resource category or a deleted group either turns the
        /// performer type into a "User" type (when ALLOWEDTYPE is "ALL") or marks it as not
        /// selected. In both cases the dependent resource request or contributor nodes are removed.
        /// </summary>
        public void updateProcessOperationXMLforDeletedGrpAndObsoleteCat(ref string ProcessOperationXML)
        {
            XmlDocument processXMLDocument = null;
            XmlNodeList processActivities = null;
            bool IsSelected = false;
            XmlNodeList performerTypes = null;
            XmlNode selectedResCat = null;
            XmlNode allowedResCat = null;
            XmlNode resReqNode = null;
            XmlNode selectedGroup = null;
            XmlNode allowedGroup=null;
            XmlNode contrib = null;
            XmlNode primaryContrib = null;

            processXMLDocument = new XmlDocument();
            processXMLDocument.LoadXml(ProcessOperationXML);
            // An activity missing STARTACTIVITY or ENDACTIVITY text is excluded, because comparing
            // an empty node set with != yields false in XPath. The match on 'True' is
            // case-sensitive, so an activity marked "true" is still processed.
            processActivities = processXMLDocument.SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True' ]");
            // When no activity matches, the reference string is left exactly as passed and is not
            // re-serialized.
            if (processActivities.Count>0)
            {
                foreach (XmlNode processAct in processActivities)
                {
                    // Performer types are read only when an ACTIVITY_PERFORMERTYPE wrapper exists;
                    // otherwise the activity is skipped.
                    if (processAct.SelectSingleNode("ACTIVITY_PERFORMERTYPE") != null)
                    { 
                        performerTypes = processAct.SelectNodes("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE");
                        foreach (XmlNode performerTyp in performerTypes)
                        {
                            // The node variables are declared outside the loop, so they are
                            // cleared here. Otherwise a node found for an earlier performer type
                            // could be removed from the wrong parent.
                            selectedResCat = null;
                            allowedResCat = null;
                            resReqNode = null;
                            selectedGroup = null;
                            allowedGroup = null;
                            IsSelected = false;
                            if (performerTyp.SelectSingleNode("ISSELECTED") != null)
                            {
                                // IsSelected is reset for each performer type and is only assigned
                                // when ISSELECTED exists. A performer type without that element is
                                // treated as not selected.
                                IsSelected = (performerTyp.SelectSingleNode("ISSELECTED").InnerText == "1")?true:false ;
                            }
                            if (IsSelected)
                            {
                                // Elements with no TYPE attribute also pass the not(@TYPE =
                                // 'RELATION') filter; only elements explicitly typed RELATION are
                                // excluded from this first match.
                                selectedResCat = performerTyp.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT[not(@TYPE = 'RELATION')]");
                                // The category counts as obsolete only when RESOURCECAT/ISOBSOLETE
                                // exists and its text is exactly "1".
                                if (selectedResCat != null && selectedResCat.SelectSingleNode("RESOURCECAT/ISOBSOLETE") != null &&
                                    selectedResCat.SelectSingleNode("RESOURCECAT/ISOBSOLETE").InnerText == "1")
                                {
                                    if (performerTyp.SelectSingleNode("ALLOWEDTYPE")!= null &&
                                        performerTyp.SelectSingleNode("ALLOWEDTYPE").InnerText == "ALL")
                                    {
                                        // The non-relation selection is removed first. The
                                        // re-query then finds the next
                                        // PERFORMERTYPE_SELECTEDRESCAT of any type, so one more
                                        // selected category is removed, not every remaining one.
                                        performerTyp.RemoveChild(selectedResCat);
                                        selectedResCat = performerTyp.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT");
                                        if (selectedResCat != null)
                                        {
                                            performerTyp.RemoveChild(selectedResCat);
                                        }
                                        // With ALLOWEDTYPE "ALL", the list of allowed categories
                                        // is dropped too, so the performer type no longer refers
                                        // to categories at all.
                                        allowedResCat = performerTyp.SelectSingleNode("PERFORMERTYPE_RESCAT");
                                        if (allowedResCat != null)
                                        {
                                            performerTyp.RemoveChild(allowedResCat);
                                        }
                                        // The TYPE element must exist here; a missing one gives a
                                        // null result and the call throws, which ends the whole
                                        // method.
                                        performerTyp.SelectSingleNode("TYPE").InnerText = "User";
                                    }
                                    else
                                    {
                                        // Only the XML flag is set to "0". The local IsSelected
                                        // stays true, so the deleted-group check below still runs
                                        // for this performer type.
                                        performerTyp.SelectSingleNode("ISSELECTED").InnerText = "0";
                                        performerTyp.RemoveChild(selectedResCat);
                                        selectedResCat = performerTyp.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT");
                                        if (selectedResCat != null)
                                        {
                                            performerTyp.RemoveChild(selectedResCat);
                                        }
                                        
                                    }
                                    // Once the category is gone, the first resource request on the
                                    // activity and on the performer type is removed, since it was
                                    // raised against that category.
                                    resReqNode = processAct.SelectSingleNode("ACTIVITY_RESOURCEREQUEST");
                                    if (resReqNode != null)
                                    {
                                        processAct.RemoveChild(resReqNode);
                                    }
                                    resReqNode = performerTyp.SelectSingleNode("PERFORMERTYPE_RESREQUEST");
                                    if (resReqNode != null)
                                    {
                                        performerTyp.RemoveChild(resReqNode);
                                    }
                                    
                                }

                                // Same rule as for categories, applied to groups: an ISDELETED
                                // text of "1" under the first non-relation selected group triggers
                                // the cleanup.
                                selectedGroup = performerTyp.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP[not(@TYPE = 'RELATION')]");
                                if (selectedGroup != null && selectedGroup.SelectSingleNode("GROUP/ISDELETED") != null &&
                                    selectedGroup.SelectSingleNode("GROUP/ISDELETED").InnerText == "1")
                                {
                                    if (performerTyp.SelectSingleNode("ALLOWEDTYPE") != null &&
                                        performerTyp.SelectSingleNode("ALLOWEDTYPE").InnerText == "ALL")
                                    {
                                        performerTyp.RemoveChild(selectedGroup);
                                        selectedGroup = performerTyp.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP");
                                        if (selectedGroup != null)
                                        {
                                            performerTyp.RemoveChild(selectedGroup);
                                        }
                                        allowedGroup = performerTyp.SelectSingleNode("PERFORMERTYPE_GROUP");
                                        if (allowedGroup != null)
                                        {
                                            performerTyp.RemoveChild(allowedGroup);
                                        }
                                        // Same TYPE precondition as in the category branch: the
                                        // element must exist or the call throws.
                                        performerTyp.SelectSingleNode("TYPE").InnerText = "User";
                                    }
                                    else
                                    {
                                        performerTyp.RemoveChild(selectedGroup);
                                        selectedGroup = performerTyp.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP");
                                        if (selectedGroup != null)
                                        {
                                            performerTyp.RemoveChild(selectedGroup);
                                        }
                                        performerTyp.SelectSingleNode("ISSELECTED").InnerText = "0";
                                    }

                                    // After a deleted group is removed, the first
                                    // ACTIVITY_CONTRIBUTOR and ACTIVITY_PRIMARYCONTRIBUTOR of the
                                    // activity are dropped as well.
                                    contrib = processAct.SelectSingleNode("ACTIVITY_CONTRIBUTOR");
                                    primaryContrib = processAct.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR");
                                    if (contrib != null)
                                    {
                                        processAct.RemoveChild(contrib);
                                    }
                                    if (primaryContrib != null)
                                    {
                                        processAct.RemoveChild(primaryContrib);
                                    }
                                    
                                }

                            }
                        }

                    }
                }
                // The document is serialized back into the reference argument only after every
                // matched activity has been processed.
                ProcessOperationXML = processXMLDocument.OuterXml;
            }
        }
        #endregion function updateProcessOperationXMLforDeletedGrpAndObsoleteCat

        /// <summary>
        /// Returns null or an empty string on success, and error collection XML otherwise.
        /// OutPutXML is filled only through CreateDeliverable. IsStartDateBeyondProject is only
        /// ever set to true, never reset, so the caller's initial value matters. When
        /// GetDeliverableType returns empty and no deliverable task types come back, nothing is
        /// merged, no timeline is calculated, CreateDeliverable is not called, and the empty result
        /// is returned.
        /// </summary>
        public string CalculateReverseTLAndCareateDeliverable(string InputXML, DateTime dt_ProcessDueDate, DateTime dt_ProjectStartDate,
            string PackageDefID,string ProcessDefID,string ParentProjectID, string ListOfPredecessors, string[][] strA_SolutionConfig, ref string OutPutXML, ref bool IsStartDateBeyondProject)
        {
            const string METHOD_NAME = "CalculateReverseTLAndCareateDeliverable";
            string sErrorXML = null;
            
            string sDeliverTasktypes = null;
            string sProcessOperationsXML = null;
            string sTaskTypesXML = null;
            string InputXMLTemp = null;
            string sTimeLineXML = null;
            #region for creating xml document
            XmlDocument xDoc = null;
            XmlNode selNode = null;
            XmlNode processActivityNode = null;
            XmlNode actNode = null;
            XmlNode subprocessActNode = null;
            XmlNode actInfoNode = null;
            
            #endregion

            #region for processing xml document
            XmlNodeList xNodeList = null;
            XPathDocument XMLpathdoc = null;
            XPathNavigator oNavigator = null;
            XPathNavigator selNodeList = null;
            XPathNodeIterator activities = null;
            XPathDocument XMLpathdocTasktypes = null;
            XPathNavigator onavigatorTasktype = null;
            XPathNavigator subprocessNavigator = null;
            XPathNodeIterator subActivities = null;

            #endregion

            #region for generating output xml document
            StringBuilder outPutXMLdoc = null;
            #endregion
            double dTeamLevelDuration = 0;
            DateTime dtActivityStartDate = DateTime.MinValue;
            ProcessManagerInterfaceClass objProcess;
            XPathNavigator resultNode = null;
            string sProcessSubCategory = null;
            string sProcessOffset = null;

            try
            {
                // A single scratch buffer is used for every generated fragment. It is emptied
                // after each flush into the document, so text from one activity never leaks into
                // the next.
                outPutXMLdoc = new StringBuilder(150);
                // Used here only for ConvertDaysToMinutes, which turns the default durations of
                // one and two days into the minute values stored in DURATION.
                objProcess = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
                // A non-empty return means failure; it skips the merge and is reported at the end
                // as the error detail. The out parameter carries the deliverable's task type XML
                // that drives the merge.
                sProcessOperationsXML = GetDeliverableType(PackageDefID, ProcessDefID, out sDeliverTasktypes);
                if (string.IsNullOrEmpty(sProcessOperationsXML) && !string.IsNullOrEmpty(sDeliverTasktypes))
                {
                    // Same convention: an empty return means success. The out value carries the
                    // subprocess definitions keyed by activity ID, if any.
                    sProcessOperationsXML = GetTaskTypesForDeliverable(PackageDefID, ProcessDefID, out sTaskTypesXML);
                    if (string.IsNullOrEmpty(sProcessOperationsXML))
                    {
                        #region to processxml output based on task type setup at deliverable level

                        xDoc = new XmlDocument();
                        // InputXML must have a WORKFLOWPROCESS root; otherwise selNode is null and
                        // the next use throws into the catch block.
                        xDoc.LoadXml(InputXML);
                        selNode = xDoc.SelectSingleNode("WORKFLOWPROCESS");

                        // The deliverable task types are read-only input, so an XPathDocument
                        // navigator is used instead of an editable XmlDocument.
                        XMLpathdoc = new XPathDocument(new StringReader(sDeliverTasktypes));
                        oNavigator = XMLpathdoc.CreateNavigator();

                        // Subprocess definitions are optional. Without them the task type
                        // navigator stays null, and every new activity gets a zero duration with
                        // no subflow.
                        if (!string.IsNullOrEmpty(sTaskTypesXML))
                        {
                            XMLpathdocTasktypes = new XPathDocument(new StringReader(sTaskTypesXML));
                            onavigatorTasktype = XMLpathdocTasktypes.CreateNavigator();
                        }

                        if (oNavigator.SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION") != null)
                        {
                            // Appending to InnerXml re-parses the whole root content, so the
                            // copied transition becomes real child nodes of the input process.
                            selNode.InnerXml += oNavigator.SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION").OuterXml;
                        }

                        processActivityNode = selNode.SelectSingleNode("PROCESS_ACTIVITY");
                        // The input may lack a PROCESS_ACTIVITY container. One is created and
                        // typed RELATION so that new activities have a parent to join.
                        if(processActivityNode == null)
                        {
                            processActivityNode = xDoc.CreateElement("PROCESS_ACTIVITY");
                            ((XmlElement)processActivityNode).SetAttribute("TYPE", "RELATION");
                            selNode.AppendChild(processActivityNode);
                        }

                        // Each activity of the deliverable task type is either merged into a
                        // matching input activity or built from scratch.
                        activities = oNavigator.Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");
                        while (activities.MoveNext())
                        {
                            selNodeList = activities.Current;
                            if (onavigatorTasktype != null)
                            {
                                // Reassigned on every activity, so it becomes null when the
                                // activity has no SUBFLOWACTIVITY definition in the task types
                                // XML.
                                subprocessNavigator = onavigatorTasktype.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY[ACTIVITYID='" + selNodeList.SelectSingleNode("ACTIVITYID").Value + "']/SUBFLOWACTIVITY/WORKFLOWPROCESS");
                            }
                            
                                // The input activity is matched by its ActivityDefinitionID
                                // attribute against the task type's ACTIVITYID.
                                actNode = processActivityNode.SelectSingleNode("ACTIVITY[@ActivityDefinitionID='" + selNodeList.SelectSingleNode("ACTIVITYID").Value + "']");
                                if (actNode != null)
                                {
                                // For a matched activity, only the start and end flags from the
                                // task type are added; other existing content of the activity is
                                // kept.
                                actNode.InnerXml += "<STARTACTIVITY>" + selNodeList.SelectSingleNode("STARTACTIVITY").Value + "</STARTACTIVITY>\r\n" +
                                                    "<ENDACTIVITY>" + selNodeList.SelectSingleNode("ENDACTIVITY").Value + "</ENDACTIVITY>";

                                if (subprocessNavigator != null)
                                {
                                    // sProcessSubCategory and sProcessOffset are not reset between
                                    // activities. When a subprocess lacks these attributes, the
                                    // values from an earlier activity are used.
                                    resultNode = subprocessNavigator.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME = 'ProcessType']");
                                    if (resultNode != null)
                                    {
                                        sProcessSubCategory = resultNode.SelectSingleNode("VALUE").Value;
                                    }
                                    resultNode = subprocessNavigator.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME = 'Offset']");
                                    if (resultNode != null)
                                    {
                                        sProcessOffset = resultNode.SelectSingleNode("VALUE").Value;
                                    }
                                    subActivities = subprocessNavigator.Select("PROCESS_ACTIVITY/ACTIVITY");
                                    while (subActivities.MoveNext())
                                    {
                                        // Each subprocess activity is looked up in the existing
                                        // subflow and created when absent. The parent
                                        // SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY path
                                        // must already exist under actNode, or the append throws.
                                        subprocessActNode = actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[@ActivityDefinitionID='" + subActivities.Current.SelectSingleNode("ACTIVITYID").Value + "']");
                                        if (subprocessActNode == null)
                                        {
                                            subprocessActNode = xDoc.CreateElement("ACTIVITY");
                                            ((XmlElement)subprocessActNode).SetAttribute("ActivityDefinitionID", subActivities.Current.SelectSingleNode("ACTIVITYID").Value);
                                            actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY").AppendChild(subprocessActNode);
                                        }
                                        outPutXMLdoc.Append("<STARTACTIVITY>" + subActivities.Current.SelectSingleNode("STARTACTIVITY").Value + "</STARTACTIVITY>\r\n" +
                                                            "<ENDACTIVITY>" + subActivities.Current.SelectSingleNode("ENDACTIVITY").Value + "</ENDACTIVITY>");
                                        actInfoNode = subprocessActNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                                        // Activity information is generated only when none exists,
                                        // so durations already set in the input are preserved.
                                        if (actInfoNode == null)
                                        {
                                            outPutXMLdoc.Append("<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n\t\t\t\t\t                                                    <ACTIVITYINFORMATION>");
                                            // Duration rules, in order: start or end activity gets
                                            // 0; a WEBPROCESS subcategory gets one day; a
                                            // simulation duration of "0" gets two days; otherwise
                                            // the simulation duration is copied. For example, a
                                            // middle activity of a non-web process with DURATION 0
                                            // gets ConvertDaysToMinutes(2).
                                            if (subActivities.Current.SelectSingleNode("STARTACTIVITY").Value.ToUpper() == "TRUE" || subActivities.Current.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "TRUE")
                                            {
                                                outPutXMLdoc.Append("<DURATION>0</DURATION>");
                                            }
                                            else if (!string.IsNullOrEmpty(sProcessSubCategory) && sProcessSubCategory.ToUpper() == "WEBPROCESS")
                                            {
                                                outPutXMLdoc.Append("<DURATION>"+objProcess.ConvertDaysToMinutes(1) +"</DURATION>");
                                            }
                                            else if (subActivities.Current.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION").Value == "0")
                                            {
                                                outPutXMLdoc.Append("<DURATION>" + objProcess.ConvertDaysToMinutes(2) + "</DURATION>");
                                            }
                                            else
                                            {
                                                outPutXMLdoc.Append("<DURATION>" + subActivities.Current.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION").Value + "</DURATION>");
                                            }

                                            outPutXMLdoc.Append(            "</ACTIVITYINFORMATION>\r\n\t\t\t\t                                                        </ACTIVITY_INFORMATION>");
                                        }
                                        // The buffered start, end and information text is parsed
                                        // into the subflow activity in one step.
                                        subprocessActNode.InnerXml += outPutXMLdoc.ToString();
                                        outPutXMLdoc.Remove(0, outPutXMLdoc.Length);
                                    }

                                    // Process information is filled in at the first level found
                                    // missing: the whole PROCESS_INFORMATION, then
                                    // WORKFLOWPROCESSINFO, then DURATION with OFFSET. When a
                                    // DURATION already exists, nothing is added.
                                    if (subprocessNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION") != null)
                                    {
                                        StringBuilder also = new StringBuilder(50);
                                        if (actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION") == null)
                                        {
                                            also.Append(                "<PROCESS_INFORMATION TYPE='RELATION'>\r\n" +
                                                                        "<WORKFLOWPROCESSINFO>\r\n" +
                                                                            "<DURATION>" + subprocessNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value + "</DURATION>\r\n" +
                                                                            "<OFFSET>" + sProcessOffset + "</OFFSET>\r\n" +
                                                                            "<STARTDATELOCKED>0</STARTDATELOCKED>\r\n" +
                                                                        "</WORKFLOWPROCESSINFO>\r\n" +
                                                                    "</PROCESS_INFORMATION>");
                                            // Each of these fragments is appended to the subflow
                                            // WORKFLOWPROCESS element itself. STARTDATELOCKED
                                            // starts at 0 so the timeline calculation may move the
                                            // subprocess.
                                            actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS").InnerXml += also.ToString();
                                        }
                                        else if (actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO") == null)
                                        {
                                            also.Append( "<WORKFLOWPROCESSINFO>\r\n" +
                                                                                "<DURATION>" + subprocessNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value + "</DURATION>\r\n" +
                                                                                "<OFFSET>" + sProcessOffset + "</OFFSET>\r\n" +
                                                                                "<STARTDATELOCKED>0</STARTDATELOCKED>\r\n" +
                                                                            "</WORKFLOWPROCESSINFO>");
                                            actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS").InnerXml += also.ToString();
                                        }
                                        else if (actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION") == null)
                                        {
                                            also.Append(      "<DURATION>" + subprocessNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value + "</DURATION>\r\n" +
                                                                                "<OFFSET>" + sProcessOffset + "</OFFSET>\r\n" +
                                                                                "<STARTDATELOCKED>0</STARTDATELOCKED>");
                                            actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS").InnerXml += also.ToString();
                                        }
                                    }
                                    // The subprocess transition is copied only when the subflow
                                    // has none. The task type subprocess must contain
                                    // PROCESS_TRANSITION, or the OuterXml call throws.
                                    if (actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_TRANSITION") == null)
                                    {
                                        actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS").InnerXml += subprocessNavigator.SelectSingleNode("PROCESS_TRANSITION").OuterXml;
                                    }
                                    // The subcategory text is built in outPutXMLdoc here.
                                    // It is then flushed into the subflow of actNode and the
                                    // builder is cleared before the next activity.
                                    outPutXMLdoc.Append("<WORKFLOWPROCESS_WORKFLOWINFORMATION>\r\n" +
                                                                    "<WORKFLOWINFORMATION>\r\n" +
                                                                        "<WORKFLOWSUBCATEGORY>");
                                    // A null subcategory appends nothing, leaving an empty
                                    // WORKFLOWSUBCATEGORY element.
                                    outPutXMLdoc.Append(sProcessSubCategory);
                                    outPutXMLdoc.Append(            "</WORKFLOWSUBCATEGORY>\r\n" +
                                                                    "</WORKFLOWINFORMATION>\r\n" +
                                                                "</WORKFLOWPROCESS_WORKFLOWINFORMATION>");
                                    // This element is appended without a TYPE attribute. It is
                                    // therefore removed again after the timeline calculation,
                                    // together with the OFFSET values.
                                    actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS").InnerXml += outPutXMLdoc.ToString();
                                    outPutXMLdoc.Remove(0, outPutXMLdoc.Length);
                                }
                            }
                            else
                            {
                                // For an activity absent from the input, the whole ACTIVITY
                                // element, including any subflow, is built as text and parsed once
                                // at the end.
                                outPutXMLdoc.Append("<ACTIVITY ActivityDefinitionID='" + selNodeList.SelectSingleNode("ACTIVITYID").Value + "'>" +
                                                                "<STARTACTIVITY>" + selNodeList.SelectSingleNode("STARTACTIVITY").Value + "</STARTACTIVITY>" +
                                                                "<ENDACTIVITY>" + selNodeList.SelectSingleNode("ENDACTIVITY").Value + "</ENDACTIVITY>");

                                if (subprocessNavigator != null)
                                {
                                    resultNode = subprocessNavigator.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME = 'ProcessType']");
                                    if (resultNode != null)
                                    {
                                        sProcessSubCategory = resultNode.SelectSingleNode("VALUE").Value;
                                    }
                                    resultNode = subprocessNavigator.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME = 'Offset']");
                                    if (resultNode != null)
                                    {
                                        sProcessOffset = resultNode.SelectSingleNode("VALUE").Value;
                                    }
                                    // The subflow is keyed by the subprocess WORKFLOWPROCESSID,
                                    // and its activities container is typed RELATION like the
                                    // generated top-level one.
                                    outPutXMLdoc.Append("<SUBFLOWACTIVITY TYPE='RELATION'>" + "\r\n" +
													"<WORKFLOWPROCESS ProcessDefinitionID='" + subprocessNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value + "'>" +
													"<PROCESS_ACTIVITY TYPE='RELATION'>");
                                    subActivities = subprocessNavigator.Select("PROCESS_ACTIVITY/ACTIVITY");
                                    while(subActivities.MoveNext())
                                    {
                                        outPutXMLdoc.Append("<ACTIVITY ActivityDefinitionID='" + subActivities.Current.SelectSingleNode("ACTIVITYID").Value + "'>\r\n" +
                                                                        "<STARTACTIVITY>" + subActivities.Current.SelectSingleNode("STARTACTIVITY").Value + "</STARTACTIVITY>\r\n" +
                                                                        "<ENDACTIVITY>" + subActivities.Current.SelectSingleNode("ENDACTIVITY").Value + "</ENDACTIVITY>\r\n" +
                                                                        "<ACTIVITY_INFORMATION TYPE='RELATION'>" + "\r\n" +
														                "<ACTIVITYINFORMATION>");

                                        // The same duration rules as in the merge branch apply,
                                        // but here every subprocess activity gets them, because
                                        // the whole subflow is new.
                                        if (subActivities.Current.SelectSingleNode("STARTACTIVITY").Value.ToUpper() == "TRUE" || subActivities.Current.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "TRUE")
                                        {
                                            outPutXMLdoc.Append("<DURATION>0</DURATION>");
                                        }
                                        else if (!string.IsNullOrEmpty(sProcessSubCategory) && sProcessSubCategory.ToUpper() == "WEBPROCESS")
                                        {
                                            outPutXMLdoc.Append("<DURATION>" + objProcess.ConvertDaysToMinutes(1) + "</DURATION>");
                                        }
                                        else if (subActivities.Current.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION").Value == "0")
                                        {
                                            outPutXMLdoc.Append("<DURATION>" + objProcess.ConvertDaysToMinutes(2) + "</DURATION>");
                                        }
                                        else
                                        {
                                            outPutXMLdoc.Append("<DURATION>" + subActivities.Current.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION").Value + "</DURATION>");
                                        }
                                        outPutXMLdoc.Append(            "</ACTIVITYINFORMATION>" + "\r\n" +
														                "</ACTIVITY_INFORMATION>\r\n" +
                                                                    "</ACTIVITY>");
                                    }
                                    // PROCESS_TRANSITION must exist in the subprocess definition;
                                    // a null result throws here.
                                    outPutXMLdoc.Append("</PROCESS_ACTIVITY>" + subprocessNavigator.SelectSingleNode("PROCESS_TRANSITION").OuterXml);

                                    if (subprocessNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION") != null)
                                    {
                                            outPutXMLdoc.Append("<PROCESS_INFORMATION TYPE='RELATION'>\r\n" +
                                                                        "<WORKFLOWPROCESSINFO>\r\n" +
                                                                            "<DURATION>" + subprocessNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value + "</DURATION>\r\n" +
                                                                            "<OFFSET>" + sProcessOffset + "</OFFSET>\r\n" +
                                                                            "<STARTDATELOCKED>0</STARTDATELOCKED>\r\n" +
                                                                        "</WORKFLOWPROCESSINFO>\r\n" +
                                                                    "</PROCESS_INFORMATION>");  
                                    }
                                    outPutXMLdoc.Append("<WORKFLOWPROCESS_WORKFLOWINFORMATION>\r\n" +
                                                                    "<WORKFLOWINFORMATION>\r\n" +
                                                                        "<WORKFLOWSUBCATEGORY>");
                                    outPutXMLdoc.Append(                sProcessSubCategory);
                                    outPutXMLdoc.Append(            "</WORKFLOWSUBCATEGORY>\r\n" +
                                                                "</WORKFLOWINFORMATION>\r\n" +
                                                            "</WORKFLOWPROCESS_WORKFLOWINFORMATION>");
                                    outPutXMLdoc.Append("</WORKFLOWPROCESS>\r\n                                                            </SUBFLOWACTIVITY>");
                                }
                                else
                                {
                                        // An activity without a subprocess gets a zero duration.
                                        outPutXMLdoc.Append("<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n" +
                                                                                "<ACTIVITYINFORMATION>\r\n" +
                                                                                    "<DURATION>0</DURATION>\r\n" +
                                                                                "</ACTIVITYINFORMATION>\r\n" +
														                    "</ACTIVITY_INFORMATION>");
                                }
                                outPutXMLdoc.Append(            "</ACTIVITY>");

                                
                                // The concatenated fragment is parsed here, so every inserted
                                // value must already be valid XML text or parsing throws into the
                                // catch block.
                                processActivityNode.InnerXml += outPutXMLdoc.ToString();
                                outPutXMLdoc.Remove(0, outPutXMLdoc.Length);
                            }
                        }
                        #endregion
                    }
                }
                // The timeline runs only when the merge produced a document; otherwise any earlier
                // error string passes straight to the error check below.
                if (string.IsNullOrEmpty(sProcessOperationsXML) && xDoc != null)
                {
                    InputXMLTemp = xDoc.OuterXml;
                    // In CREATE mode the merged XML is passed by reference and comes back holding
                    // the calculated timeline. The computed activity start date is used below for
                    // the comparison with the project start.
                    sProcessOperationsXML= CalculateReverseTimeLine(ref InputXMLTemp, "CREATE", dt_ProcessDueDate,
                                                out dTeamLevelDuration, out dtActivityStartDate, out sTimeLineXML);

                    // An empty return means the calculation succeeded. The updated XML must also
                    // be non-empty before it is reloaded.
                    if (string.IsNullOrEmpty(sProcessOperationsXML) && !string.IsNullOrEmpty(InputXMLTemp))
                    {
                        xDoc = new XmlDocument();
                        xDoc.LoadXml(InputXMLTemp);
                        // Transitions copied without a RELATION type, every OFFSET and the untyped
                        // subcategory blocks served only the timeline calculation, so they are
                        // stripped before the deliverable is created.
                        xNodeList = xDoc.SelectNodes("descendant::PROCESS_TRANSITION[not(@TYPE='RELATION')]");
                        foreach (XmlNode nodeSrc in xNodeList)
                        {
                            nodeSrc.ParentNode.RemoveChild(nodeSrc);
                        }
                        xNodeList = xDoc.SelectNodes("descendant::OFFSET");
                        foreach (XmlNode nodeSrc in xNodeList)
                        {
                            nodeSrc.ParentNode.RemoveChild(nodeSrc);
                        }
                        xNodeList = xDoc.SelectNodes("descendant::WORKFLOWPROCESS_WORKFLOWINFORMATION[not(@TYPE='RELATION')]");
                        foreach (XmlNode nodeSrc in xNodeList)
                        {
                            nodeSrc.ParentNode.RemoveChild(nodeSrc);
                        }

                        //FIND WHETHER DATE SHIFTED TO FUTURE DATE
                        if (dtActivityStartDate < dt_ProjectStartDate)
                        {
                            // A calculated start before the project start is reported to the
                            // caller, and the timeline XML is not used; CreateDeliverable then
                            // receives the original InputXML.
                            IsStartDateBeyondProject = true;
                        }
                        else if(dtActivityStartDate > dt_ProjectStartDate)
                        {
                            // A calculated start after the project start locks the process start
                            // date by setting STARTDATELOCKED to "1", when that element exists.
                            // When both dates are equal, neither branch runs.
                            XmlNode startDateLock = xDoc.SelectSingleNode("WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED");
                            if (startDateLock != null)
                            {
                                startDateLock.InnerText = "1";
                            }
                        }
                        if(!IsStartDateBeyondProject)
                        {
                            // The recalculated timeline replaces the input only when the start
                            // date was not flagged, including by a true value passed in by the
                            // caller.
                            InputXML = xDoc.OuterXml;
                        }
                        // CreateDeliverable runs whichever XML was chosen above and fills
                        // OutPutXML. Its return follows the same convention, with an empty string
                        // meaning success.
                        sProcessOperationsXML = CreateDeliverable(InputXML, PackageDefID, ProcessDefID, ParentProjectID, ListOfPredecessors, strA_SolutionConfig, ref OutPutXML);
                    }
                }
                if (!string.IsNullOrEmpty(sProcessOperationsXML))
                {
                    // Any non-empty result from a helper is treated as failure and attached as the
                    // error detail. The collected error XML is returned instead of the helper's
                    // string.
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATEDELIVERABLEFAILED", this.GetType().ToString(), METHOD_NAME, null, sProcessOperationsXML);
                    sErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return sErrorXML;
                }

                // Reached only with a null or empty value, which signals success to the caller.
                return sProcessOperationsXML;

            }
            catch (Exception ex)
            {
                // The exception is recorded in the engine error collection. Its own XML form is
                // written to the tenant log, while the caller receives the collection XML instead.
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATEDELIVERABLEFAILED", this.GetType().ToString(),
                    METHOD_NAME, ex, null);
                sErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, sErrorXML);
                sErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return sErrorXML;
            }
        }
    }
}
