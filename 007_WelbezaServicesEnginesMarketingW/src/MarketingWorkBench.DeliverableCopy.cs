/*
 * Copies a deliverable, which is a workflow process with embedded task processes, into a project.
 * The class also handles reverse timelines, generic events and reopening a process.
 * CopyDeliverable reads the deliverable hierarchy through the OM interface and grafts the subflow
 * task definitions into that document as RELATION references. It then gives the copy and each task
 * new IDs, new series numbers, a new name and reset statuses. Next it associates the copy with the
 * target project, creates it with one CREATEDATA operation, and recalculates the project timeline
 * and percent done. Each public method catches its exceptions and returns error-collection XML
 * built through the shared ALEngineErrorObj instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using Welbeza.Services.Engines.InfrastructureEngine;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region Public Methods

        /// <summary>
        /// Copies the specified deliverable with its tasks into the given project.
        /// </summary>
        public string CopyDeliverable(String DeliverableID, String ProjectID, bool SetBaselineForDeliverable, out String NewDeliverableID, out String PackageDefID, out String ProcessDefID)
        {
            string strDeliverableSearchXML = null;
            string strDeliverableOut = null;
            string strResult = null;
            string strActivityIDList = null;
            string strDeliverableTaskIDList = null;
            // Activity facet XML returned by getSubflowActivities. It is parsed later as
            // ACTIVITYCOLLECTION/ACTIVITY entries that each carry an ACTIVITYID and a
            // SUBFLOWACTIVITY.
            string strActivityFacetXML = null;
            // Task facet XML returned by getDeliverableTasks. It is parsed as
            // WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS entries looked up by WORKFLOWPROCESSID.
            string strDeliverableTaskFacetXML = null;
            string strProcessDefinitionID = null;
            string strActivityTransitionID = null;
            string strRelTransitionID = null;
            string strProcessID = null;
            string strRegisteredWSDLID = null;
            string strSetComponentInput = null;
            string strHierarchyPath = null;

            XmlDocument objDomDocument = null;
            XPathDocument objCopyDeliverableXPathDoc = null;
            XPathDocument objActivityXPathDoc = null;

            XmlNode objWorkFlowProcessCollection = null;
            XmlNode objWorkFlowProcess = null;
            XmlNode objTask = null;
            XmlNode objParentInPutXML = null;
            XmlNode objSubflowActRelTxnXML = null;
            XmlNode objSubflowTxnRelTxnXML = null;
            XmlNode objWorkFlowProcessIDNode = null;
            XmlNode objDeliverableManagerNode = null;
            XmlNode objWorkFlowProcessUniqueIDNode = null;
            XmlNode objStartDate = null;
            XmlNode objTempNode = null;

            XmlNodeList nlDeliverableStatus = null;
            XmlNodeList nlSubflowActWSDLs = null;
            XmlNodeList nlEmbdedPvgPrcWrkflwPrc = null;
            XmlNodeList nlDenyAccessUser = null;
            XmlNodeList nlDenyAccessGroup = null;

            strProcessDefinitionID = null;
            PackageDefID = null;
            ProcessDefID = null;
            // Receives the new numeric ID of the copied deliverable from UniqueID.Read; its string
            // form becomes NewDeliverableID.
            ulong objUniqueID = 0;

            OperationQueue objOpQueue = null;
            Operation objOpTemplate = null;
            String strInputXML = null;
            Welbeza.Framework.OMInterface oOMInt = null;
            InfrastructureEngineClass objInfrastructureEngineClass = null;
            string strUniqueID = null;
            // Filled by UpdateActivitiesAndTransitions and consumed by
            // ReplaceActivityIDWithDefinitionID. It is refilled for the deliverable and again for
            // each task, so each replacement uses the map of the process just updated.
            Hashtable htTxnIDTxnDefID = null;

            // Carries the ObjectName placeholder value for the localized "copy of" name.
            StringDictionary objStringDictionary = new StringDictionary();
            string strDeliverableSuccessors = null;
            Welbeza.Framework.ProcessManagerInterfaceClass objPMIC = null;
            ulong assoActProjID = 0;
            string strTimeLineSetComponentInput = null;
            string strAwardContractSetInput = null;
            DateTime dtEndDate = default(DateTime);
            List<Welbeza.ActivityInfo> oActivityList = null;
            DateTime objDate;

            try
            {
                // Assigns every out parameter at the start of the try, so each early return has
                // them set. Returns after the new ID is generated still leave NewDeliverableID
                // filled.
                NewDeliverableID = null;
                PackageDefID = null;
                ProcessDefID = null;
                // Builds the search request that expands the source deliverable with its
                // hierarchy.
                strDeliverableSearchXML = getSearchXMLForCopyDeliverable(DeliverableID);

                //Get instance of OMInterafce
                oOMInt = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);

                //Get the instance of the Infrastructure Engine
                //Infrastructure engine is used to generate the unique IDs for the deliverable and its tasks
                objInfrastructureEngineClass = new InfrastructureEngineClass(base.SessionID,
                    base.UserID, base.Language, base.TenantName);


                //Expand the specified Deliverable
                strDeliverableOut = oOMInt.GetHierarchialData(strDeliverableSearchXML, ref strResult);
                // GetHierarchialData returns error text and passes its data back through strResult
                // by ref. Any non-null return is treated as a read failure.
                if (strDeliverableOut != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_READ_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);

                    strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                    return strDeliverableOut;
                }
                //Create a xml document of deliverable XML
                objDomDocument = new XmlDocument();
                // strResult holds the expanded hierarchy. Only the first WORKFLOWPROCESS under
                // WORKFLOWPROCESSCOLLECTION is used as the deliverable.
                objDomDocument.LoadXml(strResult);

                //Get Deliverable node
                objWorkFlowProcessCollection = objDomDocument.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                //get the facet configured for process
                strDeliverableOut = GetProcessAdditionalFacets(DeliverableID, ref objWorkFlowProcessCollection);
                // GetProcessAdditionalFacets takes the deliverable node by ref and extends it in
                // place with the configured facets, so the DOM already holds those facets before
                // the activity IDs are gathered.
                if (!string.IsNullOrEmpty(strDeliverableOut))
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_READ_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);
                    strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                    return strDeliverableOut;
                }

                //Get activity IDs in xml for searhcing
                strActivityIDList = getActivityIDList(objWorkFlowProcessCollection);

                //fetch subflowactivities
                if (!string.IsNullOrEmpty(strActivityIDList))
                {
                    // One call yields three values: the activity facet XML, the list of task
                    // (embedded process) IDs, and the process definition ID used when the tasks
                    // are fetched.
                    strDeliverableOut = getSubflowActivities(strActivityIDList, out strActivityFacetXML, out strDeliverableTaskIDList, out strProcessDefinitionID);
                    if (strDeliverableOut != null)
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_READ_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);

                        strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                        return strDeliverableOut;
                    }
                }

                //get details of embedded processes
                if (!string.IsNullOrEmpty(strDeliverableTaskIDList))
                {
                    // Fetches the full definitions of the embedded task processes. They are merged
                    // into the deliverable below, so no further search is needed.
                    strDeliverableOut = getDeliverableTasks(strDeliverableTaskIDList, strProcessDefinitionID, out strDeliverableTaskFacetXML);
                    if (strDeliverableOut != null)
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_READ_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);

                        strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                        return strDeliverableOut;
                    }
                }

                //Fetch embedded processes and modify XML
                if (!string.IsNullOrEmpty(strDeliverableTaskFacetXML))
                {
                    #region Combined the activity Info and activity nodes into single document(Copy Deliverable)
                    //This is for combining the Activity information and activity as a single document
                    // It is a simpler approach instead of making another search.
                    objCopyDeliverableXPathDoc = new XPathDocument(new StringReader(strDeliverableTaskFacetXML));
                    // The navigator is moved to the collection root so that the per-task lookups
                    // by WORKFLOWPROCESSID further down are relative to it.
                    XPathNavigator objCopyDeliverableXPathNav = objCopyDeliverableXPathDoc.CreateNavigator();
                    objCopyDeliverableXPathNav = objCopyDeliverableXPathNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION");

                    objActivityXPathDoc = new XPathDocument(new StringReader(strActivityFacetXML));
                    // strActivityFacetXML is always set here, because this block runs only when
                    // task facets exist. Task facets need task IDs, and those come only from the
                    // getSubflowActivities call that also fills the activity facets.
                    XPathNodeIterator objXPathNodeItActivity = objActivityXPathDoc.CreateNavigator().Select("ACTIVITYCOLLECTION/ACTIVITY");
                    while (objXPathNodeItActivity.MoveNext())
                    {
                        // An ACTIVITY entry without ACTIVITYID makes Value throw on a null
                        // navigator, and the outer catch then returns the failure.
                        strActivityTransitionID = objXPathNodeItActivity.Current.SelectSingleNode("ACTIVITYID").Value;
                        XPathNavigator objXPathActivity = objXPathNodeItActivity.Current.SelectSingleNode("SUBFLOWACTIVITY");
                        // Runs on every iteration but only sets the same attribute again.
                        // PROCESS_ACTIVITY becomes a RELATION so that deleting the copied parent
                        // later updates the links rather than deleting the shared activities.
                        if (objWorkFlowProcessCollection.SelectSingleNode("PROCESS_ACTIVITY") != null)
                        {
                            //Added to make the subflow activities as referenced in cope deliverable case instead
                            //of reaching the user task notes and instance assignments saying that they're the part
                            //of parent which are copied, when the parent is deleted (in this case).
                            //If this is made as RELATION itself then It will not issue a delete statement in Delete we will get it as UPDATE
                            ((XmlElement)objWorkFlowProcessCollection.SelectSingleNode("PROCESS_ACTIVITY")).SetAttribute("TYPE", "RELATION");
                        }
                        // Matches the facet activity to the deliverable's own ACTIVITY by ID.
                        // Facet entries with no match, or without a SUBFLOWACTIVITY, are skipped.
                        XmlNode objXMLActivityNode = objWorkFlowProcessCollection.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + strActivityTransitionID + "']");
                        if (objXMLActivityNode != null && objXPathActivity != null)
                        {
                            // The subflow is attached as a RELATION child of the matched activity,
                            // and its content is copied as markup from the facet navigator into
                            // this DOM.
                            objSubflowActRelTxnXML = objDomDocument.CreateElement("SUBFLOWACTIVITY");
                            ((XmlElement)objSubflowActRelTxnXML).SetAttribute("TYPE", "RELATION");
                            objSubflowActRelTxnXML.InnerXml = objXPathActivity.InnerXml;
                            objXMLActivityNode.AppendChild(objSubflowActRelTxnXML);

                            XmlNode objSubflowWorkflowProcess = objSubflowActRelTxnXML.SelectSingleNode("WORKFLOWPROCESS");
                            if (objSubflowWorkflowProcess != null)
                            {
                                // The task's WORKFLOWPROCESSID keys the lookup of its full
                                // definition in the task facet XML. A subflow process without this
                                // node throws, and the outer catch handles it.
                                strRelTransitionID = objSubflowWorkflowProcess.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
                                XPathNavigator objXpathSubflowWorkflowProcess = objCopyDeliverableXPathNav.SelectSingleNode("WORKFLOWPROCESS[WORKFLOWPROCESSID='" + strRelTransitionID + "']");

                                if (objXpathSubflowWorkflowProcess != null)
                                {
                                    // The task's activities and transitions are copied whole into
                                    // new RELATION containers, so they keep their nested
                                    // structure.
                                    if (objXpathSubflowWorkflowProcess.SelectSingleNode("PROCESS_ACTIVITY") != null)
                                    {
                                        XmlNode objslAct = objDomDocument.CreateElement("PROCESS_ACTIVITY");
                                        ((XmlElement)objslAct).SetAttribute("TYPE", "RELATION");
                                        objslAct.InnerXml = objXpathSubflowWorkflowProcess.SelectSingleNode("PROCESS_ACTIVITY").InnerXml;
                                        objSubflowWorkflowProcess.AppendChild(objslAct);
                                    }

                                    if (objXpathSubflowWorkflowProcess.SelectSingleNode("PROCESS_TRANSITION") != null)
                                    {
                                        XmlNode objTxn = objDomDocument.CreateElement("PROCESS_TRANSITION");
                                        ((XmlElement)objTxn).SetAttribute("TYPE", "RELATION");
                                        objTxn.InnerXml = objXpathSubflowWorkflowProcess.SelectSingleNode("PROCESS_TRANSITION").InnerXml;
                                        objSubflowWorkflowProcess.AppendChild(objTxn);
                                    }

                                    // Each nested reader USER becomes its own flat READERS element
                                    // of TYPE RELATION holding only the user ID. For example, two
                                    // users 11 and 12 produce two READERS elements with texts 11
                                    // and 12.
                                    XPathNodeIterator xnItNodes = objXpathSubflowWorkflowProcess.Select("READERS/USER");
                                    while (xnItNodes.MoveNext())
                                    {
                                        objSubflowTxnRelTxnXML = objDomDocument.CreateElement("READERS");
                                        ((XmlElement)objSubflowTxnRelTxnXML).SetAttribute("TYPE", "RELATION");
                                        objSubflowTxnRelTxnXML.InnerText = xnItNodes.Current.SelectSingleNode("USERID").Value;
                                        objSubflowWorkflowProcess.AppendChild(objSubflowTxnRelTxnXML);
                                    }

                                    // Reader groups are flattened the same way, with one
                                    // PROCESSREADER_GROUPS element per GROUPID.
                                    xnItNodes = objXpathSubflowWorkflowProcess.Select("PROCESSREADER_GROUPS/GROUP");
                                    while (xnItNodes.MoveNext())
                                    {
                                        objSubflowTxnRelTxnXML = objDomDocument.CreateElement("PROCESSREADER_GROUPS");
                                        ((XmlElement)objSubflowTxnRelTxnXML).SetAttribute("TYPE", "RELATION");
                                        objSubflowTxnRelTxnXML.InnerText = xnItNodes.Current.SelectSingleNode("GROUPID").Value;
                                        objSubflowWorkflowProcess.AppendChild(objSubflowTxnRelTxnXML);
                                    }
                                    // Completion groups become one PROCESSCOMPLETION_GROUP
                                    // reference per GROUPID.
                                    xnItNodes = objXpathSubflowWorkflowProcess.Select("PROCESSCOMPLETION_GROUP/GROUP");
                                    while (xnItNodes.MoveNext())
                                    {
                                        objSubflowTxnRelTxnXML = objDomDocument.CreateElement("PROCESSCOMPLETION_GROUP");
                                        ((XmlElement)objSubflowTxnRelTxnXML).SetAttribute("TYPE", "RELATION");
                                        objSubflowTxnRelTxnXML.InnerText = xnItNodes.Current.SelectSingleNode("GROUPID").Value;
                                        objSubflowWorkflowProcess.AppendChild(objSubflowTxnRelTxnXML);
                                    }
                                    // Completion users become one PROCESSCOMPLETION_USER reference
                                    // per USERID.
                                    xnItNodes = objXpathSubflowWorkflowProcess.Select("PROCESSCOMPLETION_USER/USER");
                                    while (xnItNodes.MoveNext())
                                    {
                                        objSubflowTxnRelTxnXML = objDomDocument.CreateElement("PROCESSCOMPLETION_USER");
                                        ((XmlElement)objSubflowTxnRelTxnXML).SetAttribute("TYPE", "RELATION");
                                        objSubflowTxnRelTxnXML.InnerText = xnItNodes.Current.SelectSingleNode("USERID").Value;
                                        objSubflowWorkflowProcess.AppendChild(objSubflowTxnRelTxnXML);
                                    }
                                    // Digital asset links become one PROCESS_ASSETREFERENCES
                                    // reference per DIGITALASSETID, so the copy points at the same
                                    // assets instead of duplicating them.
                                    xnItNodes = objXpathSubflowWorkflowProcess.Select("PROCESS_ASSETREFERENCES/DIGITALASSET");
                                    while (xnItNodes.MoveNext())
                                    {
                                        objSubflowTxnRelTxnXML = objDomDocument.CreateElement("PROCESS_ASSETREFERENCES");
                                        ((XmlElement)objSubflowTxnRelTxnXML).SetAttribute("TYPE", "RELATION");
                                        objSubflowTxnRelTxnXML.InnerText = xnItNodes.Current.SelectSingleNode("DIGITALASSETID").Value;
                                        objSubflowWorkflowProcess.AppendChild(objSubflowTxnRelTxnXML);

                                    }

                                    //Checklist claims are copied as relations
                                    xnItNodes = objXpathSubflowWorkflowProcess.Select("WORKFLOWPROCESS_CLAIMS/CLAIM");
                                    // One WORKFLOWPROCESS_CLAIMS reference is added per CLAIMID.
                                    while (xnItNodes.MoveNext())
                                    {
                                        objSubflowTxnRelTxnXML = objDomDocument.CreateElement("WORKFLOWPROCESS_CLAIMS");
                                        ((XmlElement)objSubflowTxnRelTxnXML).SetAttribute("TYPE", "RELATION");
                                        objSubflowTxnRelTxnXML.InnerText = xnItNodes.Current.SelectSingleNode("CLAIMID").Value;
                                        objSubflowWorkflowProcess.AppendChild(objSubflowTxnRelTxnXML);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }

                // Serializes the merged document and drops the DOM. UpdatePrimaryKeyFromTypeXML
                // works on the string by ref, so the DOM is rebuilt from its output afterwards.
                strResult = objDomDocument.OuterXml;
                objDomDocument = null;
                #region Update TYPE based upon the TYPE file depending on the facet(Copy Deliverable)
                //##########################################################################
                //Get the different type xmls and update the TYPE for the deliverable here
                //##########################################################################
                XPathDocument objPrimaryKeyXML = new XPathDocument(new StringReader(ProcessFacetXML));
                XPathNavigator objNavPrimaryKeyXML = objPrimaryKeyXML.CreateNavigator();
                // The process type XML has a TYPE root. Its navigator drives which primary keys
                // UpdatePrimaryKeyFromTypeXML rewrites in strResult.
                objNavPrimaryKeyXML = objNavPrimaryKeyXML.SelectSingleNode("TYPE");

                UpdatePrimaryKeyFromTypeXML(objNavPrimaryKeyXML, ref strResult);


                // Activity type XML is optional. When it is empty, only the process type rules are
                // applied.
                if (!String.IsNullOrEmpty(ActivityFacetXML))
                {
                    XPathDocument objPrimaryKeyXML1 = new XPathDocument(new StringReader(ActivityFacetXML));
                    XPathNavigator objNavPrimaryKeyXML1 = objPrimaryKeyXML1.CreateNavigator();
                    objNavPrimaryKeyXML1 = objNavPrimaryKeyXML1.SelectSingleNode("TYPE");
                    UpdatePrimaryKeyFromTypeXML(objNavPrimaryKeyXML1, ref strResult);
                }
                #endregion Generate Process ID's based upon TYPE XML(Copy Deliverable)

                #region Node Rename and Unique Index Updates(Copy Deliverable)
                //Load the result into DOM Document again
                objDomDocument = new XmlDocument();
                // The reload picks up the keys rewritten in the string. Edits made to the old DOM
                // before serialization are kept because they were part of the string.
                objDomDocument.LoadXml(strResult);

                //Get Deliverable node
                objWorkFlowProcess = objDomDocument.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                //Replace the existing name with Copy Of
                String OriginalDeliverableName = objWorkFlowProcess.SelectSingleNode("PROCESSNAME").InnerText;
                // The original name is passed under the ObjectName key. The localized
                // CopyOf_Object resource builds the new name from it, and that name replaces
                // PROCESSNAME.
                objStringDictionary.Add("ObjectName", OriginalDeliverableName);
                OriginalDeliverableName = Welbeza.Localization.GetStringByPath("ALResource", base.TenantName, base.Language, "CopyOf_Object", objStringDictionary);
                objWorkFlowProcess.SelectSingleNode("PROCESSNAME").InnerText = OriginalDeliverableName;

                objStartDate = objWorkFlowProcess.SelectSingleNode("STARTDATE");
                // An existing, non-empty start date is reset to today's day, month and year,
                // written without zero padding (the fifth day becomes 5). A missing or empty
                // STARTDATE is left as it is.
                if (objStartDate!=null && !String.IsNullOrEmpty(objStartDate.InnerXml))
                {
                    objStartDate.SelectSingleNode("DAY").InnerText = DateTime.Now.Day.ToString();
                    objStartDate.SelectSingleNode("MONTH").InnerText = DateTime.Now.Month.ToString();
                    objStartDate.SelectSingleNode("YEAR").InnerText = DateTime.Now.Year.ToString();
                }


                //Replace deliverable ID with new GUID for the Client's reference
                objWorkFlowProcessIDNode = objWorkFlowProcess.SelectSingleNode("WORKFLOWPROCESSID");
                if (objWorkFlowProcessIDNode != null)
                {
                    // The new numeric ID replaces WORKFLOWPROCESSID. The same value later links
                    // each task through DELIVERABLE_TASK and is passed to the project association.
                    UniqueID.Read(ref objUniqueID);
                    NewDeliverableID = objUniqueID.ToString();
                    objWorkFlowProcessIDNode.InnerText = NewDeliverableID;
                }
                // A source deliverable without DELIVERABLEMANAGER/USER/USERID makes this lookup
                // throw, and the outer catch returns the failure.
                string strDeliverableMangerID = objWorkFlowProcess.SelectSingleNode("DELIVERABLEMANAGER/USER/USERID").InnerText;
                objDeliverableManagerNode = objWorkFlowProcess.SelectSingleNode("DELIVERABLEMANAGER");
                ((XmlElement)objDeliverableManagerNode).SetAttribute("TYPE", "RELATION");
                // The manager becomes a RELATION whose text is the calling user's ID, so the copy
                // is managed by whoever copies it.
                objDeliverableManagerNode.InnerXml = base.UserID.ToString();
                nlDenyAccessUser = objWorkFlowProcess.SelectNodes("PROCESSDENYACCESS_USER/USER");
                // Each denied user becomes a flat PROCESSDENYACCESS_USER RELATION holding the user
                // ID. The new elements are appended next to the nested originals.
                foreach (XmlNode xnUserID in nlDenyAccessUser)
                {
                    objTempNode = objDomDocument.CreateElement("PROCESSDENYACCESS_USER");
                    ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                    objTempNode.InnerText = xnUserID.SelectSingleNode("USERID").InnerText;
                    objWorkFlowProcess.AppendChild(objTempNode);
                }
                nlDenyAccessGroup = objWorkFlowProcess.SelectNodes("PROCESSDENYACCESS_GROUP/GROUP");
                // Denied groups are flattened the same way, with one PROCESSDENYACCESS_GROUP
                // reference per GROUPID.
                foreach (XmlNode xnGroupID in nlDenyAccessGroup)
                {
                    objTempNode = objDomDocument.CreateElement("PROCESSDENYACCESS_GROUP");
                    ((XmlElement)objTempNode).SetAttribute("TYPE", "RELATION");
                    objTempNode.InnerText = xnGroupID.SelectSingleNode("GROUPID").InnerText;
                    objWorkFlowProcess.AppendChild(objTempNode);
                }


                //Get new deliverbale unique ID
                strDeliverableOut = objInfrastructureEngineClass.GetNextIDInSeries("DeliverableUniqueID_Series", ref strUniqueID);
                // Treated as failure when the series call returns error text or hands back no ID.
                if (!string.IsNullOrEmpty(strDeliverableOut) || string.IsNullOrEmpty(strUniqueID))
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATE_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);
                    strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                    return strDeliverableOut;
                }
                //Add new deliverable unique ID
                objWorkFlowProcessUniqueIDNode = objDomDocument.CreateElement("WORKFLOWPROCESSUNIQUEID");
                objWorkFlowProcessUniqueIDNode.InnerText = strUniqueID;
                objWorkFlowProcess.AppendChild(objWorkFlowProcessUniqueIDNode);


                //Get process definition ID for the task in the deliverable task ids now
                if (objWorkFlowProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID") != null)
                {
                    //Replace the process def ID with the new Term definition meaning that the process type XMLs
                    //which are copied fromt he source project with respect to that term will be copied to the destination
                    //project. Replacing with the new GUID.

                    ProcessDefID = objWorkFlowProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;
                    ReplaceProcessIDwithProcessDefinitionID(ref objWorkFlowProcess,
                        DeliverableID, ProcessDefID);
                }



                //Loop thorugh the activits and replace the ID and Activity Definition Node
                UpdateActivitiesAndTransitions(ref objWorkFlowProcess, out htTxnIDTxnDefID);

                //Replace actvityID with the activity definition id for the deliverable
                ReplaceActivityIDWithDefinitionID(ref objWorkFlowProcess, htTxnIDTxnDefID);

                //Add deliverable task node with proper ID and Relation between delivrable and its
                //tasks
                nlEmbdedPvgPrcWrkflwPrc = objWorkFlowProcess.SelectNodes("PROCESS_ACTIVITY/ACTIVITY/" +
                    "SUBFLOWACTIVITY/WORKFLOWPROCESS");
                foreach (XmlNode embdedPvgPrcWrkflwPrc in nlEmbdedPvgPrcWrkflwPrc)
                {
                    // The edits are made on a deep clone, and the clone replaces the original only
                    // at the end of the iteration.
                    objParentInPutXML = embdedPvgPrcWrkflwPrc.CloneNode(true);

                    UpdateActivitiesAndTransitions(ref objParentInPutXML, out htTxnIDTxnDefID);
                    objWorkFlowProcessIDNode = objParentInPutXML.SelectSingleNode("WORKFLOWPROCESSID");

                    //Replace deliverable ID (This is deliverable task ID) with new GUID for the Client's reference
                    if (objWorkFlowProcessIDNode != null)
                    {
                        // The old task ID is captured before the node text is overwritten, because
                        // ReplaceProcessIDwithProcessDefinitionID needs the source ID.
                        strProcessID = objWorkFlowProcessIDNode.InnerText;
                        //To get the subflow ProcessDefId
                        ProcessDefID = objParentInPutXML.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;
                        ReplaceProcessIDwithProcessDefinitionID(ref objParentInPutXML, strProcessID, ProcessDefID);
                        ulong ulTaskID = 0;
                        // Tasks get their new numeric ID from ALCommon.GenerateUniqueID, while the
                        // deliverable's ID comes from UniqueID.Read.
                        Welbeza.ALCommon.GenerateUniqueID(ref ulTaskID);
                        objWorkFlowProcessIDNode.InnerText = ulTaskID.ToString();
                    }

                    //Replace actvityID with the activity definition id for the deliverable
                    ReplaceActivityIDWithDefinitionID(ref objParentInPutXML, htTxnIDTxnDefID);

                    // Links the task to the copied deliverable through a RELATION element marked
                    // PARENTID, whose text is NewDeliverableID.
                    objTask = objDomDocument.CreateElement("DELIVERABLE_TASK");
                    ((XmlElement)objTask).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)objTask).SetAttribute("PARENTID", "TRUE");
                    objTask.InnerText = NewDeliverableID;
                    objParentInPutXML.AppendChild(objTask);

                    //Get new task unique ID
                    strDeliverableOut = objInfrastructureEngineClass.GetNextIDInSeries("TaskUniqueID_Series", ref strUniqueID);
                    if (!string.IsNullOrEmpty(strDeliverableOut) || string.IsNullOrEmpty(strUniqueID))
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATE_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);
                        strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                        return strDeliverableOut;
                    }
                    //Add new deliverable unique ID
                    objWorkFlowProcessUniqueIDNode = objDomDocument.CreateElement("WORKFLOWPROCESSUNIQUEID");
                    objWorkFlowProcessUniqueIDNode.InnerText = strUniqueID;
                    objParentInPutXML.AppendChild(objWorkFlowProcessUniqueIDNode);

                    // Swaps the edited clone in for the original task node under its
                    // SUBFLOWACTIVITY.
                    embdedPvgPrcWrkflwPrc.ParentNode.ReplaceChild(objParentInPutXML, embdedPvgPrcWrkflwPrc);
                }
                //Update the status for embeded process transitions and activities
                nlDeliverableStatus = objWorkFlowProcess.SelectNodes("descendant::STATUS");
                foreach (XmlNode status in nlDeliverableStatus)
                {
                    if ((status.ParentNode.Name == "ACTIVITY") || (status.ParentNode.Name == "WORKFLOWPROCESS"))
                    {
                        status.InnerText = "New";
                    }
                }

                //Explicitly clearing subflow activity WSDL's.
                nlSubflowActWSDLs = objWorkFlowProcess.SelectNodes("descendant::ACTIVITY_WSDL");
                foreach (XmlNode xnSubflowActWSDL in nlSubflowActWSDLs)
                {
                    strRegisteredWSDLID = xnSubflowActWSDL.SelectSingleNode("REGISTEREDWSDL/REGISTEREDWSDLID").InnerText;
                    xnSubflowActWSDL.RemoveAll();
                    ((XmlElement)xnSubflowActWSDL).SetAttribute("TYPE", "RELATION");
                    xnSubflowActWSDL.InnerText = strRegisteredWSDLID;
                }
                #endregion

                #region Update Common Fields (Copy Deliverable)
                // Applied to the deliverable node after all ID and status rewrites, so it works on
                // the final structure.
                UpdateCommonFields(ref objWorkFlowProcess);

                #endregion Update Common Fields (Copy Deliverable)
                #region Process DeliverableComponent
                UpdateDeliverableComponentFields(ref objWorkFlowProcess);
                #endregion

                //Get the update XML here
                strResult = objWorkFlowProcess.OuterXml;
                strSetComponentInput = null;
                #region updateRelevantDataFields(Copy Deliverable)
                // Builds the relevant-data SetComponent input for the deliverable and its tasks.
                // That input is spliced into the create request later.
                strDeliverableOut = UpdateRelevantDataFieldsForDeliverableAndTasks(objWorkFlowProcess, out strSetComponentInput);
                //strSetComponentInput will hold the input xml for the SetComponent call
                #endregion updateRelevantDataFields(Copy Deliverable)

                if (string.IsNullOrEmpty(strDeliverableOut))
                {
                    // Both definition IDs are read from the final deliverable node. A missing
                    // PACKAGEDEFINITIONID throws, and the outer catch handles it.
                    PackageDefID = objWorkFlowProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID").InnerText;
                    ProcessDefID = objWorkFlowProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/" +
                        "PROCESSDEFINITIONID").InnerText;

                    String strInputXMLForCopyDeliverable = objWorkFlowProcess.OuterXml;

                    #region Association a Deliverable to Project while Copying a Deliverable
                    // Associates the copy with the target project. Its outputs strHierarchyPath,
                    // oActivityList, objDate and assoActProjID are used by the create call and the
                    // timeline steps below.
                    strDeliverableOut = AssoDeliverableWithProject(ref strInputXMLForCopyDeliverable, ProjectID, NewDeliverableID, null, true,
                                   out strHierarchyPath, out oActivityList, out objDate, out assoActProjID);
                    #endregion



                    if (string.IsNullOrEmpty(strDeliverableOut))
                    {

                        //Create the deliverable using the OM
                        objOpQueue = new OperationQueue(true);
                        objOpTemplate = new Operation("ENTITY", "CREATEDATA");

                        objOpTemplate.AddParameter("INPUTXML", strResult);
                        objOpQueue.AddOperation(objOpTemplate);
                        strInputXML = objOpQueue.Xml;
                        //Insert the RDFXML into the inputxml
                        strInputXML = strInputXML.Replace("</INPUTXML>", strSetComponentInput + strHierarchyPath + "</INPUTXML>");
                        strDeliverableOut = oOMInt.Execute(ref strInputXML);
                        if (string.IsNullOrEmpty(strDeliverableOut))
                        {
                            //Fetch new timeline data before calling CalculateTimeLine method
                            string strProjTimeLineInputXML = PrepareInputXMLForCalculateTimeLine_ForCreateDeliverable(ProjectID, assoActProjID.ToString());

                            // A new OM interface instance with the same user, language and tenant
                            // runs the read that follows the create.
                            oOMInt = new Welbeza.Framework.OMInterface(UserID, this.Language, this.TenantName);
                            strDeliverableOut = oOMInt.GetHierarchialData(strProjTimeLineInputXML, ref strDeliverableSuccessors);
                            if (string.IsNullOrEmpty(strDeliverableOut))
                            {
                                //Recalculate the task timeline for the newly created project. The deliverable timeline will be cascaded.
                                StringReader objStrReader = new StringReader(strDeliverableSuccessors);
                                XPathDocument objTaskInfo = new XPathDocument(objStrReader);
                                XPathNavigator objXPathNav = objTaskInfo.CreateNavigator();
                                objPMIC = new Welbeza.Framework.ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
                                // The baseline flag must be set before the calculation so the
                                // timeline run can use it.
                                objPMIC.SetBaseForCreateDeliverable = SetBaselineForDeliverable;
                                // Recalculates the project timeline using the start date and
                                // activity list from the association and the successor data just
                                // read. Results come back through the ref parameters.
                                strDeliverableOut = objPMIC.CalculateTimeLine_Ex_ForCreateDeliverable(ProjectID, objDate, oActivityList, objXPathNav,
                                                                                ref strTimeLineSetComponentInput, ref strAwardContractSetInput, ref dtEndDate);
                                if (string.IsNullOrEmpty(strDeliverableOut))
                                {
                                    // Percent done is recalculated only after the timeline
                                    // succeeds. Its empty result becomes the method's success
                                    // return value.
                                    strDeliverableOut = objPMIC.CalculatePercentDoneForParent(ProjectID, false);

                                    if (!string.IsNullOrEmpty(strDeliverableOut))
                                    {
                                        // Each failing step from here on is reported under the
                                        // CREATE error code with its own error text appended.
                                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATE_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);
                                        strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                                        return strDeliverableOut;
                                    }
                                }
                                else
                                {
                                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATE_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);
                                    strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                                    return strDeliverableOut;
                                }
                            }
                            else
                            {
                                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATE_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);
                                strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                                return strDeliverableOut;
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATE_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);
                            strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                            return strDeliverableOut;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATE_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);
                        strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                        return strDeliverableOut;
                    }

                }
                else
                {
                    // A failure to build the relevant-data input is reported under its own
                    // UPDATERDF code, and no create is attempted.
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATERDF_COPYDELIVERABLE", this.GetType().ToString(), "CopyDeliverable", null, strDeliverableOut);
                    strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                    return strDeliverableOut;
                }
            }
            catch (System.Exception err)
            {
                // On an exception the out values are set to empty strings rather than null, and
                // the error XML carries the exception together with the last step result.
                NewDeliverableID = string.Empty;
                PackageDefID = string.Empty;
                ProcessDefID = string.Empty;
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_COPYDELIVERABLE_FAILED", this.GetType().ToString(), "CopyDeliverable", err, strDeliverableOut);
                strDeliverableOut = ALEngineErrorObj.ErrorCollectionXML;
                return strDeliverableOut;
            }

            // Reached only after every step succeeds, so this returns the empty percent-done
            // result.
            return strDeliverableOut;
            
        }

        

        /// <summary>
        /// Raising an Event
        /// </summary>
        /// <param name="Event"></param>
        /// <param name="Action"></param>
        /// <param name="ExtraInformation"></param>
        /// <returns></returns>
        public string RaiseEvent(string Event, string Action, string ExtraInformation)
        {
            StringBuilder genericEventXMLBuilder = null;
            String strOut = null;


            try
            {
                genericEventXMLBuilder = new StringBuilder(16);
                // Builds the event payload from the event type and action. For example, Event
                // "Deliverable" and Action "Copy" give <EVENT
                // TYPE='Deliverable'><ACTION>Copy</ACTION></EVENT>.
                genericEventXMLBuilder.AppendFormat("<EVENT TYPE='{0}'><ACTION>{1}</ACTION></EVENT>", Event, Action);

                // The router carries the engine's tenant, user, session and language, and names
                // MarketingWorkBench as the sender.
                Welbeza.MediaRequestRouter omediaReqRtr = new Welbeza.MediaRequestRouter(this.TenantName, this.UserID.ToString(), this.SessionID.ToString(), this.Language, "MarketingWorkBench");
                // Sends the payload as a GenericEvent along with the caller's extra information. A
                // non-null reply is treated as error text.
                strOut = omediaReqRtr.SendRequestToMediaProcessor(genericEventXMLBuilder.ToString(), "GenericEvent", null, ExtraInformation);

                // Error text from the router is wrapped into the error collection. A null reply is
                // returned unchanged to signal success.
                if (strOut != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_COPYDELIVERABLE_RAISE_EVENT",
                        this.GetType().ToString(), "RaiseEvent", null, strOut);
                    strOut = ALEngineErrorObj.ErrorCollectionXML;
                }
                return strOut;

            }
            catch (System.Exception exp)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_COPYDELIVERABLE_RAISE_EVENT",
                    this.GetType().ToString(), "RaiseEvent", exp, strOut);
                strOut = ALEngineErrorObj.ErrorCollectionXML;
                return strOut;
            }
        }

        /// <summary>
        /// Updates the reverse timeline for attempt 1.
        /// </summary>
        /// <param name="SubflowActivityID">The Subflow ActivityID.</param>
        /// <param name="SubflowActInfoID">The Subflow ActInfoID.</param>
        /// <param name="StartDate">start date of the activity.</param>
        /// <param name="DueDate">end date of the activity.</param>
        /// <param name="Duration">duration of the activity.</param>
        /// <param name="InputXML">The input XML.</param>
        /// <returns></returns>
        public string UpdateReverseTimeLine(string SubflowActivityID, string SubflowActInfoID, DateTime StartDate, DateTime DueDate, string Duration, string InputXML)
        {
            string strResult = null;
            XmlDocument objInputXml = null;
            XmlNode objBusinessProcessNode = null;
            XmlNode objActivityInfoNode = null;
            StringBuilder strBuildActXML = null;
            string strProcessOMInput = null;

            OperationQueue opOperationQueue = null;
            Operation opOperation = null;
            Welbeza.Framework.OMInterface oOMInt = null;

            string strDeliverableID = null;
            List<Welbeza.ActivityInfo> oActivityList = null;
            string strSetComponentInput = null;
            string strAwardContractSetInput = null;
            DateTime dtEndDate = default(DateTime);

            try
            {
                //obtain the xml document from the input xml.
                objInputXml = new XmlDocument();
                // InputXML must have a WORKFLOWPROCESS root with
                // PROCESS_INFORMATION/WORKFLOWPROCESSINFO. Otherwise the node lookups below throw,
                // and the catch handles it.
                objInputXml.LoadXml(InputXML);
                //Get instance of OMInterafce
                oOMInt = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);

                //Get an instance of Process Manager Interface
                Welbeza.Framework.ProcessManagerInterfaceClass objPMIC =
                    new Welbeza.Framework.ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);

                strBuildActXML = new StringBuilder(100);
                objBusinessProcessNode = objInputXml.SelectSingleNode("WORKFLOWPROCESS");

                objActivityInfoNode = objBusinessProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                // Marks the process's start date as locked by appending STARTDATELOCKED with value
                // 1 to its process information.
                XmlNode objStartDateLockNode = objInputXml.CreateElement("STARTDATELOCKED");
                objStartDateLockNode.InnerText = "1";
                objActivityInfoNode.AppendChild(objStartDateLockNode);

                // The activity update is sent as a RELATION SUBFLOWACTIVITY inside the process, so
                // a single UPDATEDATA call changes both the process and the activity.
                XmlNode xnSubflowActivity = objInputXml.CreateElement("SUBFLOWACTIVITY");
                ((XmlElement)xnSubflowActivity).SetAttribute("TYPE", "RELATION");
                // Marks both the activity and its information as modified. Start and due dates are
                // split into unpadded DAY, MONTH and YEAR. The duration and a locked start date go
                // on the activity information.
                strBuildActXML.Append(@"<ACTIVITY MODIFIED='TRUE'>
                                            <ACTIVITYID>" + SubflowActivityID + "</ACTIVITYID>" +
                                            "<STARTDATE>" +
                                                "<DAY>" + StartDate.Day.ToString() + "</DAY>" +
                                                "<MONTH>" + StartDate.Month.ToString() + "</MONTH>" +
                                                "<YEAR>" + StartDate.Year.ToString() + "</YEAR>" + //Added date tags
                            "</STARTDATE>" +
                             "<DUEDATE>" +
                                                "<DAY>" + DueDate.Day.ToString() + "</DAY>" +
                                                "<MONTH>" + DueDate.Month.ToString() + "</MONTH>" +
                                                "<YEAR>" + DueDate.Year.ToString() + "</YEAR>" + //dueDate Tags
                         "</DUEDATE>" +

                                        "<ACTIVITY_INFORMATION TYPE='RELATION'>" +
                                            "<ACTIVITYINFORMATION MODIFIED='TRUE'>" +
                                                "<ACTIVITYINFORMATIONID>" + SubflowActInfoID + "</ACTIVITYINFORMATIONID>" +
                                                "<DURATION>" + Duration + "</DURATION>" +
                                                "<STARTDATELOCKED>1</STARTDATELOCKED>" +
                                            "</ACTIVITYINFORMATION>" +
                                        "</ACTIVITY_INFORMATION>" +
                                    "</ACTIVITY>");


                xnSubflowActivity.InnerXml = strBuildActXML.ToString();
                string strDelvID = objBusinessProcessNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
                // The subflow element is attached only after its markup is set, so the whole
                // fragment is in the document before it is serialized.
                objBusinessProcessNode.AppendChild(xnSubflowActivity);


                //Update the deliverable using the OM
                opOperationQueue = new OperationQueue(true);
                // A single ENTITY UPDATEDATA operation saves the locked process and the updated
                // activity together.
                opOperation = new Operation("ENTITY", "UPDATEDATA");
                opOperationQueue.AddOperation(opOperation);
                opOperation.AddParameter("INPUTXML", objInputXml.OuterXml);
                strProcessOMInput = opOperationQueue.Xml;

                // A null result means the update succeeded. Only then are successors looked up and
                // the timeline recalculated.
                strResult = oOMInt.Execute(ref strProcessOMInput);
                if (strResult == null)
                {
                    // Returns the deliverable that holds the subflow activity and the activity
                    // list used to recalculate the timeline.
                    strResult = getDeliverableSuccessors(SubflowActivityID, out strDeliverableID, out oActivityList);

                    //Recalculate the task timeline for the newly created project. The deliverable timeline will be cascaded.
                    if (strResult == null)
                    {
                        // The timeline is recalculated from the given start date only when there
                        // are successor activities. With an empty list, the null success result is
                        // returned unchanged.
                        if (oActivityList.Count > 0)
                        {
                            strResult = objPMIC.CalculateTimeLine_Ex(strDeliverableID, StartDate, oActivityList,
                                                                     ref strSetComponentInput, ref strAwardContractSetInput, ref dtEndDate);
                        }
                    }
                }

                return strResult;
            }
            catch (System.Exception excep)
            {
                // The shared error object is replaced with a new ALEngineError before the failure
                // is appended.
                ALEngineErrorObj = new ALEngineError();
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATE_REVERSETIMELINE_FAILED",
                    this.GetType().ToString(), "UpdateReverseTimeLine()", excep, strResult);

                strResult = ALEngineErrorObj.ErrorCollectionXML;
                return strResult;
            }
        }

        /// <summary>
        /// Passes the deliverable XML, mode and due date to the process manager, which computes the
        /// reverse timeline. The duration, start date and updated date XML come back as out values,
        /// and DeliverableXML may be changed in place.
        /// </summary>
        public string CalculateReverseTimeLine(ref string DeliverableXML, string Mode, DateTime ProcessDueDate,
            out double ProcessDuration, out DateTime ProcessStartdate, out string UpdatedDateXML)
        {
            string strResult = null;
            Welbeza.Framework.ProcessManagerInterfaceClass objPMIC;
            // The out values are set before the try so they are defined even if creating the
            // process manager throws.
            ProcessDuration = 0;
            ProcessStartdate = default(DateTime);
            UpdatedDateXML = null;
            try
            {
                objPMIC = new Welbeza.Framework.ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                // The process manager's return value is passed straight back, and its ref outputs
                // fill the out parameters.
                strResult = objPMIC.CalculateReverseTimeLine(ref DeliverableXML, Mode, ProcessDueDate,
                                                                ref ProcessDuration, ref ProcessStartdate, ref UpdatedDateXML);
                return strResult;
            }
            catch (Exception ex)
            {
                // On failure the out values are reset to zero, null and the minimum date, and
                // error XML is returned.
                ProcessDuration = 0;
                UpdatedDateXML = null;
                ProcessDueDate = new DateTime(1, 1, 1);
                ProcessStartdate = new DateTime(1, 1, 1);
                ALEngineErrorObj = new ALEngineError();
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CALCULATEREVERSETIMELINE_FAILED",
                    this.GetType().ToString(), "CalculateReverseTimeLine()", ex, strResult);

                strResult = ALEngineErrorObj.ErrorCollectionXML;
                return strResult;
            }
        }

        /// <summary>
        /// Reopens a process by first removing the dependencies on its successors and then updating
        /// the status of its preceding activities. Returns null or empty on success and error XML
        /// otherwise.
        /// </summary>
        public string ReopenProcess(string ProcessID)
        {
            string strResult = null;
            XPathNavigator precursorActivities = null;
            XPathNavigator precursorTransitions = null;
            string strRelTxnsFlter = null;
            try
            {
                // Returns a filter of related transition IDs and fills navigators over the
                // preceding activities and transitions.
                strRelTxnsFlter = getSuccessorTransitionsIDs(ProcessID, ref precursorActivities, ref precursorTransitions);
                // Successor dependencies are removed only when both a filter and the transitions
                // are present. Otherwise the process goes straight to the status update.
                if (!string.IsNullOrEmpty(strRelTxnsFlter) && precursorTransitions != null)
                {
                    strResult = removeSuccessorsForDeliverable(strRelTxnsFlter, precursorTransitions);
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        ALEngineErrorObj.AppendError("ERR_MWB_REOPENPROCESS_REMOVEDEPENDENCYFAILED",
                            this.GetType().ToString(), "RaiseEvent", null, strResult);
                        strResult = ALEngineErrorObj.ErrorCollectionXML;
                        return strResult;
                    }
                }
                // Without preceding activities there is nothing to update, and the reopen is
                // reported as failed.
                if (precursorActivities != null)
                {
                    strResult = updateProcessActivityStatus(ProcessID, precursorActivities);
                }
                else
                {
                    ALEngineErrorObj.AppendError("ERR_MWB_REOPENPROCESS_UPDATEPROCESSFAILED",
                                                this.GetType().ToString(), "RaiseEvent", null, null);
                    strResult = ALEngineErrorObj.ErrorCollectionXML;
                }
                // Any non-empty result from the status update, or from the branch above, is
                // reported as an update failure.
                if (!string.IsNullOrEmpty(strResult))
                {
                    ALEngineErrorObj.AppendError("ERR_MWB_REOPENPROCESS_UPDATEPROCESSFAILED",
                                                  this.GetType().ToString(), "RaiseEvent", null, null);
                    strResult = ALEngineErrorObj.ErrorCollectionXML;
                }

                return strResult;
            }
            catch (Exception exp)
            {
                ALEngineErrorObj.AppendError("ERR_MWB_REOPENPROCESS_FAILED",
                    this.GetType().ToString(), "ReopenProcess", exp, null);

                // The exception is turned into XML and logged through exception tracing for the
                // tenant before the error collection is returned.
                strResult = ALEngineError.PrepareExceptionXML(exp);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strResult);

                strResult = ALEngineErrorObj.ErrorCollectionXML;
                return strResult;
            }

        }
        #endregion

    }
}
