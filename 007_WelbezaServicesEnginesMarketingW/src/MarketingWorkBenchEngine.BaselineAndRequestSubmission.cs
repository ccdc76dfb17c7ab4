namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    #region

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.XPath;
    using System.Xml.Xsl;

    using Welbeza;
    using Welbeza.Diagnostic;
    using Welbeza.Framework;
    using Welbeza.Services.Engines.AuditsEngine;
    using Welbeza.Services.Engines.TMSEngine;

    #endregion

    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region Public Methods

        #region Deliverable

        /// <summary>
        /// Gets and converts delivrable XML from the database. Then calls the AMS SetBaseline service to set the baseline version
        /// This is used in Sales handoff process to create a task where in baseline version need to be created between the creation of task and assets
        /// </summary>
        /// <param name="DeliverableID"></param>
        public string SetBaseline(string DeliverableID)
        {
            string ReturnXML = null;
            string strDeliverableXML = null;
            string StyleSheetPath = null;
            XPathDocument xPathDoc = null;
            XslCompiledTransform objXslCompiledTransform = null;
            string InputXML;
            Stream streamDeliverableXML = null;
            try
            {
                // Get the deliverable
                ReturnXML = GetDeliverableForBaseline(DeliverableID, out strDeliverableXML);
                // A null result from GetDeliverableForBaseline means success. Only then is
                // strDeliverableXML filled and safe to parse.
                if (ReturnXML == null)
                {
                    xPathDoc = new XPathDocument(new StringReader(strDeliverableXML));

                    // Convert the input difinition xml into input xml using xslt
                    StyleSheetPath = Welbeza.ALCommon.GetInstallationDir() + "XSLT\\MarketingWorkbench\\ConvertXMLToSetBaselineInputXML.xslt";
                    objXslCompiledTransform = Welbeza.ALCommon.GetXslCompiledTransformObject(StyleSheetPath);

                    streamDeliverableXML = new MemoryStream();
                    objXslCompiledTransform.Transform(xPathDoc.CreateNavigator(), null, streamDeliverableXML);
                    // The stream has to be rewound after Transform has written to it, or ReadToEnd
                    // would return an empty string.
                    streamDeliverableXML.Position = 0;
                    StreamReader reader = new StreamReader(streamDeliverableXML);
                    InputXML = reader.ReadToEnd();
                    // The exact UTF-8 XML declaration the transform emits is removed before
                    // UpdateBaseline is called. Any other spelling, for example with single quotes
                    // or a different encoding, would be left in place.
                    InputXML = InputXML.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");
                    ReturnXML = UpdateBaseline(InputXML);
                    if (ReturnXML != null)
                    {
                        // The raw failure XML from UpdateBaseline is wrapped into the engine's
                        // error collection, and that collection replaces it as the return value.
                        this.ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATEBASELINE_FAILED", this.GetType().ToString(), "SetBaseline", null, ReturnXML);
                        ReturnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETDELIVERABLE_BASELINE_FAILED", this.GetType().ToString(), "SetBaseline", null, ReturnXML);
                    ReturnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                }
                return ReturnXML;
            }
            catch (Exception ex)
            {
                // ReturnXML is passed as extra context and may still hold an earlier error result,
                // or null, when the exception occurs.
                this.ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_SETBASELINE_FAILED", this.GetType().ToString(), "SetBaseline", ex, ReturnXML);
                ReturnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                return ReturnXML;
            }
        } //End: SetBaseline

        #endregion
        #region CreationOfTask

        /// <summary>
        /// Creates a task for a given deliverable
        /// </summary>
        /// <param name="InputXML">This is an input parameter and will have the JSON xml to create task. From this method we will
        /// get the Package definition id against which this task is being created and call the UI services to create task</param>
        /// <param name="PackageDefID">Package definition reference context ID</param>
        /// <param name="ProcessDefID">Process definition ID of the task</param>
        /// <param name="ParentDeliverableID">deliverable id for which the task is being created (work order)</param>
        /// <param name="ListOfPredecessors">a comma seperated full path of all the predecessor activity taskid if any specified in the task</param>
        /// <param name="AdditionalInfo">any additional information in XML format if required to be sent to create task</param>
        /// <param name="OutPutXML">returned task</param>
        /// <returns>Error collection xml is returned if the engine fails to create the task</returns>
        public string CreateTask(string InputXML, string PackageDefID, string ProcessDefID, string ParentDeliverableID, string ListOfPredecessors, string AdditionalInfo, ref string OutPutXML)
        {
            string ReturnXML = null;
            string ErrorXML = null;
            try
            {
                // The internal overload receives InputXML by ref and rewrites it with the created
                // task. That updated text becomes OutPutXML only on success, and null is returned.
                ReturnXML = this.CreateTask(PackageDefID, ProcessDefID, ParentDeliverableID, ListOfPredecessors, AdditionalInfo, true, ref InputXML);
                if (ReturnXML != null)
                {
                    this.ALEngineErrorObj.AppendError("MWBENGINE_TASK_CREATETASKFAILED", this.GetType().ToString(), "CreateTask", null, ReturnXML);
                    ErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }
                else
                {
                    // ReturnXML is always null in this branch, so the association-failure branch
                    // below never runs.
                    if (ReturnXML == null)
                    {
                        OutPutXML = InputXML;
                    }
                    else
                    {
                        this.ALEngineErrorObj.AppendError("MWBENGINE_TASK_TASKASSOCIATIONFAILED", this.GetType().ToString(), "CreateTask", null, ReturnXML);
                        ErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }
                }
                return ReturnXML;
            }
            catch (Exception ex)
            {
                this.ALEngineErrorObj.AppendError("MWBENGINE_TASK_CREATETASKFAILED", this.GetType().ToString(), "CreateTask", ex, null);
                // The exception detail goes to the tenant trace log, while the caller gets the
                // engine's error collection XML.
                ErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ErrorXML);
                ErrorXML = this.ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXML;
            }
        } //End: CreateTask
        #endregion

        #region CalculateTimeLine
        /// <summary>
        /// updates the deliverable xml where in visual workflow updates it's output parameter and then calls this function to calcualte the timeline
        /// </summary>
        /// <param name="DeliverableID">id to the deliverable</param>
        /// <param name="DelSubflowActivityID">id to subflow activity which is the parent of this deliverable id</param>
        /// <param name="CalculateTimeline">boolean to tell whether to calculate time line or not</param>
        /// <param name="DeliverableInputXML">updated input xml for deliverbale which will be used to update the data</param>
        /// <returns>returns empty string in case of success else error xml</returns>
        public string UpdateDeliverableForVisualWorkflow(string DeliverableID, string DelSubflowActivityID, bool CalculateTimeline, ref string DeliverableInputXML)
        {
            string ReturnXML = null;
            string ErrorXML = null;
            // The operation queue is built with true here, unlike the false used in
            // SubmitRequestsForActivities.
            OperationQueue opq = new OperationQueue(true);
            Operation op = new Operation("ENTITY", "UPDATEDATA");
            OMInterface objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
            string WorkFlowDefID;
            List<ActivityInfo> ActivityInfoRefCollection;
            string InputXMLfTimelineEngine = null;
            ProcessManagerInterfaceClass objProcessManagerInterfaceClass = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
            string VisualWFNSXML = null;
            DateTime DateTimeDBRef = default(DateTime);
            op.AddParameter("INPUTXML", DeliverableInputXML);
            opq.AddOperation(op);
            ErrorXML = opq.Xml;
            // The deliverable update must succeed before the timeline is touched; on failure its
            // error XML is returned as is, with no entry appended to the engine error collection.
            // This method has no catch, so exceptions reach the caller.
            ReturnXML = objOMInterface.Execute(ref ErrorXML);
            if (ReturnXML == null)
            {
                if (CalculateTimeline)
                {
                    //Get the successor list
                    ReturnXML = this.getDeliverableSuccessors(DelSubflowActivityID, out WorkFlowDefID, out ActivityInfoRefCollection);
                    // The timeline is recalculated only when the successor lookup succeeded and
                    // found at least one activity. With no successors, null (success) is returned
                    // without recalculating.
                    if (ReturnXML == null && ActivityInfoRefCollection.Count > 0)
                    {
                        //Call CalculateTimeline
                        ReturnXML = objProcessManagerInterfaceClass.CalculateTimeLine_Ex(WorkFlowDefID, new DateTime(), ActivityInfoRefCollection, ref InputXMLfTimelineEngine, ref VisualWFNSXML, ref DateTimeDBRef);
                    }
                }
            }
            return ReturnXML;
        }
        #endregion

        #region SubmitRequestsForActivities
        /// <summary>
        /// This handler method is used to submit a request on a activity
        /// </summary>
        /// <param name="DeliverableIDList">comma sepearted values list of deliverable id's</param>
        /// <param name="TaskIDList">comma sepearted values list of task id's</param>
        /// <param name="ActivityIDList">comma sepearted values list of activity id's</param>
        /// <param name="RequestIDList">comma sepearted values list of resource request id's</param>
        /// <param name="UpdatedActivityIdList">comma separated updated activity id's list</param>
        /// <returns>respective error xml if error else success message</returns>
        public string SubmitRequestsForActivities(string DeliverableIDList, string TaskIDList, string ActivityIDList, string RequestIDList, out string UpdatedActivityIdList, out string ObsoleteResCatSelectedActIdList)
        {
            string ReturnXML = null;
            string ErrorCollXML = null;
            string SearchXML = null;
            string SearchOutPutXML = null;
            UpdatedActivityIdList = null;
            ObsoleteResCatSelectedActIdList = null;

            OMInterface objOMInterface;
            OperationQueue objOperationQueue;
            Operation objOperation;
            XPathDocument actColXPathDoc;
            XPathNodeIterator actIterator;
            XPathNodeIterator actPerfIterator;
            bool IsObsolete = false;


            // The three lists are handled independently and in order: deliverables, then tasks,
            // then activities. A null or empty list skips its block, and the same activity can be
            // submitted twice if it is reached through more than one list.
            try
            {
                // submit requests for all the task in a given deliverable
                if (!string.IsNullOrEmpty(DeliverableIDList))
                {
                    SearchXML = GetSearchXMLForDeliverable(DeliverableIDList);
                    objOMInterface = new OMInterface(UserID, Language, TenantName);
                    // An empty or null return means success; any other value is error XML, and
                    // that block is skipped silently.
                    ReturnXML = objOMInterface.GetHierarchialData(SearchXML, ref SearchOutPutXML);
                    if (string.IsNullOrEmpty(ReturnXML))
                    {
                        SearchXML = null;
                        // prepare XPathNodeIterator or each activity
                        actColXPathDoc = new XPathDocument(new StringReader(SearchOutPutXML));
                        actIterator = actColXPathDoc.CreateNavigator().Select("ACTIVITYCOLLECTION/ACTIVITY");
                        objOperationQueue = new OperationQueue(false);
                        // iterate each activity and collect its request id and build input for opertion queue
                        while (actIterator.MoveNext())
                        {
                            SearchXML = null;
                            // In the deliverable path, activities are nested one level deeper than
                            // in the task path, under DELIVERABLE_TASK/WORKFLOWPROCESS. Each
                            // top-level ACTIVITY here is a subflow activity whose deliverable
                            // holds the tasks.
                            actPerfIterator = actIterator.Current.Select("SUBFLOWACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");
                            while (actPerfIterator.MoveNext())
                            {
                                if (actPerfIterator.Current.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESOURCEREQUESTID") != null)
                                {
                                    // IsObsolete is declared once for the whole method, so it must
                                    // be reset for each activity. Otherwise an obsolete flag from
                                    // the previous activity would wrongly skip this one.
                                    IsObsolete = false;
                                    // When no performer type is selected, the activity is treated
                                    // as not obsolete and its request is still submitted.
                                    if (actPerfIterator.Current.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text() = '1']") != null)
                                    {
                                        var Node = actPerfIterator.Current.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text() = '1']");

                                            // Obsolete Check
                                            if (Node != null && Node.SelectSingleNode("TYPE").Value.ToUpper() == "RESOURCECATEGORY")
                                            {
                                                // Only the exact text "1" marks a category obsolete;
                                                // any other value, such as "true", is treated as not
                                                // obsolete.
                                                IsObsolete = Node.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT/RESOURCECAT/ISOBSOLETE").Value == "1" ? true : false;
                                                                          
                                            }
                                    }
                                    
                                    if (!IsObsolete) // Obsolete Check
                                    {
                                        SearchXML = null;
                                        UpdatedActivityIdList = UpdatedActivityIdList + actPerfIterator.Current.SelectSingleNode("ACTIVITYID").Value + ",";
                                        string RequestID = actPerfIterator.Current.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESOURCEREQUESTID").Value;
                                        // The request id is concatenated into the XML unescaped,
                                        // so it must not contain markup characters. Each
                                        // UPDATEDATA operation sets one request to REQUESTED.
                                        SearchXML = SearchXML + "<RESOURCEREQUEST>";
                                        SearchXML = SearchXML + "<RESOURCEREQUESTID>" + RequestID + "</RESOURCEREQUESTID>";
                                        SearchXML = SearchXML + "<STATUS>REQUESTED</STATUS>";
                                        SearchXML = SearchXML + "</RESOURCEREQUEST>";
                                        objOperation = new Operation("ENTITY", "UPDATEDATA");
                                        objOperation.AddParameter("INPUTXML", SearchXML);
                                        objOperationQueue.AddOperation(objOperation);
                                    }
                                    else // Obsolete Check
                                    {
                                        ObsoleteResCatSelectedActIdList = ObsoleteResCatSelectedActIdList + actPerfIterator.Current.SelectSingleNode("ACTIVITYID").Value + ",";
                                    }
                                  
                                }
                            }
                        }
                        SearchXML = objOperationQueue.Xml;
                        // The whole batch is built first and sent in one Execute call. When no
                        // activity qualified, the queue is sent with no operations.
                        ReturnXML = objOMInterface.Execute(ref SearchXML);
                        if (!string.IsNullOrEmpty(ReturnXML) && ErrorCollXML == null)
                        {
                            ErrorCollXML = ReturnXML;
                        }
                    }
                }

                // submit requests for all the activity in the given task
                if (!string.IsNullOrEmpty(TaskIDList))
                {
                    SearchXML = GetSearchXMLForTask(TaskIDList);
                    objOMInterface = new OMInterface(UserID, Language, TenantName);
                    ReturnXML = objOMInterface.GetHierarchialData(SearchXML, ref SearchOutPutXML);
                    if (string.IsNullOrEmpty(ReturnXML))
                    {
                        SearchXML = null;
                        // prepare XPathNodeIterator or each activity
                        actColXPathDoc = new XPathDocument(new StringReader(SearchOutPutXML));
                        actIterator = actColXPathDoc.CreateNavigator().Select("ACTIVITYCOLLECTION/ACTIVITY");
                        objOperationQueue = new OperationQueue(false);
                        // iterate each activity and collect its request id and build input for opertion queue
                        while (actIterator.MoveNext())
                        {
                            SearchXML = null;
                            // In the task path, each top-level ACTIVITY is the task's subflow
                            // activity, and its process activities sit directly under
                            // WORKFLOWPROCESS.
                            actPerfIterator = actIterator.Current.Select("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");
                            while (actPerfIterator.MoveNext())
                            {
                                if (actPerfIterator.Current.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESOURCEREQUESTID") != null)
                                {
                                    IsObsolete = false;
                                    if (actPerfIterator.Current.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text() = '1']") != null)
                                    {
                                        var Node = actPerfIterator.Current.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text() = '1']");

                                        // Obsolete Check
                                        if (Node != null && Node.SelectSingleNode("TYPE").Value.ToUpper() == "RESOURCECATEGORY")
                                        {
                                            IsObsolete = Node.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT/RESOURCECAT/ISOBSOLETE").Value == "1" ? true : false;

                                        }
                                    }

                                    if (!IsObsolete) // Obsolete Check
                                    {
                                        SearchXML = null;
                                        UpdatedActivityIdList = UpdatedActivityIdList + actPerfIterator.Current.SelectSingleNode("ACTIVITYID").Value + ",";
                                        string RequestID = actPerfIterator.Current.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESOURCEREQUESTID").Value;
                                        SearchXML = SearchXML + "<RESOURCEREQUEST>";
                                        SearchXML = SearchXML + "<RESOURCEREQUESTID>" + RequestID + "</RESOURCEREQUESTID>";
                                        SearchXML = SearchXML + "<STATUS>REQUESTED</STATUS>";
                                        SearchXML = SearchXML + "</RESOURCEREQUEST>";
                                        objOperation = new Operation("ENTITY", "UPDATEDATA");
                                        objOperation.AddParameter("INPUTXML", SearchXML);
                                        objOperationQueue.AddOperation(objOperation);
                                    }
                                    else // Obsolete Check
                                    {
                                        ObsoleteResCatSelectedActIdList = ObsoleteResCatSelectedActIdList + actPerfIterator.Current.SelectSingleNode("ACTIVITYID").Value + ",";
                                    }
                                }
                            }
                        }
                        SearchXML = objOperationQueue.Xml;
                        ReturnXML = objOMInterface.Execute(ref SearchXML);
                        if (!string.IsNullOrEmpty(ReturnXML) && ErrorCollXML == null)
                        {
                            ErrorCollXML = ReturnXML;
                        }
                    }
                }

                // submit requests for the given set of activity id's
                if (!string.IsNullOrEmpty(ActivityIDList))
                {
                    SearchXML = GetSearchXMLForActivity(ActivityIDList);
                    objOMInterface = new OMInterface(UserID, Language, TenantName);
                    ReturnXML = objOMInterface.GetHierarchialData(SearchXML, ref SearchOutPutXML);
                    if (string.IsNullOrEmpty(ReturnXML))
                    {
                        SearchXML = null;
                        // prepare XPathNodeIterator or each activity
                        actColXPathDoc = new XPathDocument(new StringReader(SearchOutPutXML));
                        actIterator = actColXPathDoc.CreateNavigator().Select("ACTIVITYCOLLECTION/ACTIVITY");
                        objOperationQueue = new OperationQueue(false);
                        // iterate each activity and collect its request id and build input for opertion queue
                        while (actIterator.MoveNext())
                        {
                            SearchXML = null;
                            // The activity id is added to UpdatedActivityIdList before the request
                            // id is checked, so an activity with no resource request is still
                            // reported as updated. In the two loops above, only activities with a
                            // request id are added.
                            UpdatedActivityIdList = UpdatedActivityIdList + actIterator.Current.SelectSingleNode("ACTIVITYID").Value + ",";
                            if (actIterator.Current.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESOURCEREQUESTID") != null)
                            {
                                string RequestID = actIterator.Current.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESOURCEREQUESTID").Value;
                                SearchXML = SearchXML + "<RESOURCEREQUEST>";
                                SearchXML = SearchXML + "<RESOURCEREQUESTID>" + RequestID + "</RESOURCEREQUESTID>";
                                SearchXML = SearchXML + "<STATUS>REQUESTED</STATUS>";
                                SearchXML = SearchXML + "</RESOURCEREQUEST>";
                                objOperation = new Operation("ENTITY", "UPDATEDATA");
                                objOperation.AddParameter("INPUTXML", SearchXML);
                                objOperationQueue.AddOperation(objOperation);
                            }
                        }
                        SearchXML = objOperationQueue.Xml;
                        ReturnXML = objOMInterface.Execute(ref SearchXML);
                    }
                }

                // remove the trailing comma from the updated activity list
                if (!string.IsNullOrEmpty(UpdatedActivityIdList))
                {
                    // Only UpdatedActivityIdList loses its trailing comma;
                    // ObsoleteResCatSelectedActIdList is returned with it, e.g. "A1,A2,". An id
                    // that itself contains a comma would be cut at its last comma.
                    UpdatedActivityIdList = UpdatedActivityIdList.Substring(0, UpdatedActivityIdList.LastIndexOf(","));
                }

                // An Execute error from the deliverable or task pass is kept and returned even when
                // a later pass succeeds. The output lists still keep the ids gathered by all passes.
                return ErrorCollXML ?? ReturnXML;
            }
            catch (Exception ex)
            {
                // Add error to the Error xml.
                this.ALEngineErrorObj.AppendError("MWBENGINE_TASK_SUBMITRESOURCEREQUESTFAILED", GetType().ToString(), "SubmitRequestsForActivities", ex, null);
                ErrorCollXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, ErrorCollXML);
                ErrorCollXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorCollXML;
            } //End: SubmitRequestsForActivities
        }
        #endregion
        #endregion
    }
}
