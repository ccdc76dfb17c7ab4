/*
 * Reads and updates deliverables, task activities and task types in the workbench by calling
 * ProcessManagerInterfaceClass with the engine's session, user, language and tenant. Every public
 * method returns null on success or the error collection XML from ALEngineErrorObj on failure, and
 * hands its data back through an out or ref string. Exceptions are caught in each method, logged
 * for the tenant and turned into the same error XML. UpdateDeliverable drives the others: it calls
 * GetDeliverable to read the linked task, moves the task status along with the deliverable status,
 * deletes facet-series assets, saves the deliverable, recalculates the timeline for the given
 * event and finally refreshes the rolled-up request status.
 */
#region NameSpaces

using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines.DAMEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
#endregion

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region MWB_DELIVERABLE

        /// <summary>
        /// Get the deliverable.
        /// </summary>
        /// <param name="DeliverableID"></param>
        /// <param name="AttributesXML"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="OutputXML"></param>
        /// <returns>string</returns>
        public string GetDeliverable(string DeliverableID, string AttributesXML, string AssociationXML, out string OutputXML)
        {
            // Define and declare required variables
            string ErrorReturn = null;
            // ErrorXml stays null unless a failure is recorded, so a null return is the success
            // signal callers test for.
            string ErrorXml = null;
            ProcessManagerInterfaceClass objPM = null;
            StringReader oSR = null;
			XPathDocument doc = null;
			XPathNavigator nav = null;
			XPathNavigator errorNodeNav = null;

            try
            {
                // OutputXML is passed by ref to GetProcess, so it has to be definitely assigned
                // before the call; null is what the caller gets if nothing is written back.
                OutputXML = null;
                // Each call builds its own process manager from the engine's current session
                // fields, so no process manager instance is shared between methods.
                objPM = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                // A non-numeric DeliverableID makes Convert.ToUInt64 throw, which lands in the
                // catch block and is reported as GETDELIVERABLEFAILED.
                ErrorReturn = objPM.GetProcess(System.Convert.ToUInt64(DeliverableID), AssociationXML, AttributesXML, 
                    ref OutputXML);

                // Any non-null ErrorReturn is a failure; its text is parsed as XML to tell a
                // missing deliverable apart from other failures.
                if (ErrorReturn != null)
                {
                    oSR = new StringReader(ErrorReturn);
                    // If ErrorReturn is not well-formed XML, building the XPathDocument throws and
                    // the catch block reports a general failure instead of the not-found code.
                    doc = new XPathDocument(oSR);
                    nav = doc.CreateNavigator();
					// The error code is read from the ERRORCODE child of a root ERROR element; any
					// other shape leaves errorNodeNav null.
					errorNodeNav = nav.SelectSingleNode("ERROR/ERRORCODE");

					if (errorNodeNav != null)
					{
						// The comparison is upper-cased, so an error code such as
						// process_not_found in any letter case is still mapped to the not-found
						// entry.
						if(errorNodeNav.Value.ToUpper() == "PROCESS_NOT_FOUND")
						{
							// The not-found entry keeps the raw ErrorReturn attached so the
							// underlying message travels with the engine error code.
							ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_DELIVERABLENOTFOUND", this.GetType().ToString(), "GetDeliverable", null, ErrorReturn);
							ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
						}
						else
						{
							ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETDELIVERABLEFAILED", this.GetType().ToString(), "GetDeliverable", null, ErrorReturn);
							ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
						}
					}
					else
					{
						// An ERROR document without an ERRORCODE node is treated like any other
						// failure, not as not-found.
						ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETDELIVERABLEFAILED", this.GetType().ToString(), "GetDeliverable", null, ErrorReturn);
						ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
					}
                }
                // On success this is null and OutputXML holds whatever GetProcess wrote into it.
                return ErrorXml;
            }
            catch (Exception ex)
            {
                // The exception is added to the error object first, so ErrorCollectionXML below
                // includes it.
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETDELIVERABLEFAILED", this.GetType().ToString(), "GetDeliverable", ex, null);
                // The exception XML built here is only written to the tenant's trace log; it is
                // replaced before returning.
                ErrorXml = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ErrorXml);

                //Return error XML
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                // OutputXML is cleared so a caller never sees partial data alongside an error
                // return.
                OutputXML = null;
                return ErrorXml;
            }
            finally
            {
            }

        }
        #endregion
        #region MWB_TASK
        /// <summary>
        /// This method gets all the activities for a specified task
        /// </summary>
        /// <param name="TaskID"></param>
        /// <param name="AttributesXML"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="OutputXML"></param>
        /// <returns></returns>
        public string GetTaskActivities(string TaskID, string AttributesXML, string AssociationXML, out string OutputXML)
        {
            // Define and declare required variables
            string ErrorReturn = null;
            string ErrorXml = null;
            ProcessManagerInterfaceClass objPM = null;

            try
            {
                // GetActivity assigns OutputXML through its own out parameter; setting it here
                // keeps a defined null if the ID conversion throws first.
                OutputXML = null;
                objPM = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                // A non-numeric TaskID throws inside Convert.ToUInt64 and is reported through the
                // catch block.
                ErrorReturn = objPM.GetActivity(System.Convert.ToUInt64(TaskID), AssociationXML, AttributesXML, out OutputXML);

                // Unlike GetDeliverable, the returned error text is not inspected; every non-null
                // value is recorded under the same engine code.
                if (ErrorReturn != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETTASKACTIVITIESFAILED", this.GetType().ToString(), "GetTaskActivities", null, ErrorReturn);

                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                }
                return ErrorXml;
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETTASKACTIVITIESFAILED", this.GetType().ToString(), "GetTaskActivities", ex, null);
                ErrorXml = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ErrorXml);

                //Return error XML
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                // The out value is reset to null so error returns never carry activity XML.
                OutputXML = null;
                return ErrorXml;
            }
            finally
            {
            }
        }
        #endregion
        #region MWB_TASKTYPE
        /// <summary>
        /// This method gets the task package definition
        /// </summary>
        /// <param name="TaskTypeList"></param>
        /// <returns></returns>
        public string GetAllTaskTypes(out string TaskTypeList)
        {
            // Define and declare required variables
            string ErrorReturn = null;
            string ErrorXml = null;
            ProcessManagerInterfaceClass objPM = null;
            string packageName = null;

            try
            {
                // TaskTypeList is passed by ref below and must be assigned before the call.
                TaskTypeList = null;
                // Task types are read from the package definition stored under this fixed name;
                // GetTaskTypesForDeliverable uses the same name.
                packageName = @"TASK PACKAGE";
                objPM = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                // On success the whole package definition XML for the named package is returned in
                // TaskTypeList.
                ErrorReturn = objPM.GetPackageDefinitionByName(packageName, ref TaskTypeList);

                if (ErrorReturn != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETALLTASKTYPESFAILED", this.GetType().ToString(), "GetAllTaskTypes", null, ErrorReturn);
                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                }
                return ErrorXml;
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETALLTASKTYPESFAILED", this.GetType().ToString(), "GetAllTaskTypes", ex, null);
                ErrorXml = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ErrorXml);

                //Return error XML
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                // Cleared so an error return never carries package XML.
                TaskTypeList = null;
                return ErrorXml;
            }
            finally
            {
            }

        }
        /// <summary>
        /// This method gets the task types linked to the sub-flow activities of a deliverable
        /// </summary>
        /// <param name="TaskTypeList"></param>
        /// <returns></returns>
        public string GetTaskTypesForDeliverable(string PackageDefID, string ProcessdefID, out string TaskTypeList)
        {
            // Define and declare required variables
            string ErrorReturn = null;
            // Returns the error collection XML on failure, and null both when the collection is
            // built and when the process has no sub-flow activities.
            string ErrorXml = null;
            ProcessManagerInterfaceClass objPM = null;
            string packageName = null;
            string CurrentProcDefXml = null;
            string TaskPackageXml = null;
            // The builder is the only source of the out value; if nothing is appended it stays
            // empty and TaskTypeList stays null.
            StringBuilder outputBuilder = null;
            XPathDocument objCurrentProcDefXml = null;
            XPathDocument objTaskPackageXml = null;
            XPathNavigator objCurrentlyLinkedProc = null;
            XPathNavigator objCurrentActivity = null;
            XPathNodeIterator nodeSubFlowActivities = null;

            try
            {
                // Set first so that TaskTypeList is null on every path where the builder stays
                // empty.
                TaskTypeList = null;
                outputBuilder = new StringBuilder(1000);
                packageName = @"TASK PACKAGE";
                objPM = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                // Fetches the deliverable's process definition XML; a non-numeric PackageDefID
                // throws and is caught below.
                ErrorReturn = objPM.GetProcessDefinitionByID(System.Convert.ToUInt64(PackageDefID), ProcessdefID, out CurrentProcDefXml);

                // Here an empty error string also counts as success, while the other methods treat
                // only null as success.
                if (string.IsNullOrEmpty(ErrorReturn))
                {
                    //get the task package
                    ErrorReturn = objPM.GetPackageDefinitionByName(packageName, ref TaskPackageXml);

                    if (string.IsNullOrEmpty(ErrorReturn))
                    {
                        // Both documents are loaded from strings and read only through XPath
                        // navigators, never changed.
                        objCurrentProcDefXml = new XPathDocument(new StringReader(CurrentProcDefXml));
                        objTaskPackageXml = new XPathDocument(new StringReader(TaskPackageXml));

                        //get all the activities ions sub flow
                        nodeSubFlowActivities = objCurrentProcDefXml.CreateNavigator().Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION]");

                        //check if there exists any activity with sub-flow
                        if (nodeSubFlowActivities.Count > 0)
                        {
                            //get the process node to check whether the processdef currently subflow are linked as current version or not
                            objCurrentlyLinkedProc = objTaskPackageXml.CreateNavigator().SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS");

                            // The collection opens with the task package's definition ID; a
                            // missing PACKAGEDEFINITIONID node makes Value throw and is reported
                            // through the catch block.
                            outputBuilder.Append(@"<ACTIVITYCOLLECTION>
                                                    <PACKAGEDEFINITIONID>" + objTaskPackageXml.CreateNavigator().SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGEDEFINITIONID").Value + "</PACKAGEDEFINITIONID>");

                            // Each sub-flow activity is checked on its own and only matches are
                            // appended, so the collection can hold fewer activities than were
                            // selected.
                            while (nodeSubFlowActivities.MoveNext())
                            {
                                //get the node in the package definition pointing to the processdef assigned to the sub-flow
                                objCurrentActivity = objCurrentlyLinkedProc.SelectSingleNode(@"WORKFLOWPROCESS[WORKFLOWPROCESSID='" + nodeSubFlowActivities.Current.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PROCESSREFID").Value + @"' and CURRENTVERSION='Yes']");

                                // Sub-flows pointing at a process that is not the current version,
                                // or not in the task package at all, are skipped silently.
                                if (objCurrentActivity != null)
                                {
                                    // Activity ID and the matched process's outer XML are copied
                                    // as they are, while the activity name is first passed through
                                    // TrimAndReplaceSpecialChars before being placed into the XML
                                    // text.
                                    outputBuilder.Append(@"<ACTIVITY>
                                                            <ACTIVITYID>" + nodeSubFlowActivities.Current.SelectSingleNode("ACTIVITYID").Value + "</ACTIVITYID>" +
                                                        "<ACTIVITYNAME>" + Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(nodeSubFlowActivities.Current.SelectSingleNode("ACTIVITYNAME").Value) + "</ACTIVITYNAME>" +
                                                        "<SUBFLOWACTIVITY>" + objCurrentActivity.OuterXml +
                                                            "</SUBFLOWACTIVITY></ACTIVITY>");
                                }
                            }
                            // The closing tag is appended only inside this branch, so the output
                            // is either empty or a complete ACTIVITYCOLLECTION.
                            outputBuilder.Append("</ACTIVITYCOLLECTION>");
                        }
                    }
                    else
                    {
                        // The package read failed after the process read succeeded, so a distinct
                        // engine code tells the two failures apart.
                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETTASKPACKAGEFAILED", this.GetType().ToString(), "GetTaskTypesForDeliverable", null, ErrorReturn);
                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETDELIVERABLEPROCESSFAILED", this.GetType().ToString(), "GetTaskTypesForDeliverable", null, ErrorReturn);
                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                }

                // Only a non-empty builder is copied out; on the error branches above it is still
                // empty, so TaskTypeList stays null.
                if (outputBuilder.Length > 0)
                {
                    TaskTypeList = outputBuilder.ToString();
                }

                return ErrorXml;
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETTASKTYPESFAILED", this.GetType().ToString(), "GetTaskTypesForDeliverable", ex, null);
                ErrorXml = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ErrorXml);

                //Return error XML
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                // Reset so no partial collection leaks out with an error.
                TaskTypeList = null;
                return ErrorXml;
            }
            finally
            {
            }
        }
        /// <summary>
        /// This method gets taskpackages data
        /// </summary>
        /// <param name="TaskTypeXML"></param>
        /// <returns></returns>
        public string GetTaskType(string PackageDefinitionID, string ProcessDefinitionID, out string TaskTypeXML)
        {
            // Define and declare required variables
            string ErrorReturn = null;
            string ErrorXml = null;
            ProcessManagerInterfaceClass objPM = null;

            try
            {
                // Returns the full process definition XML for the given package and process IDs as
                // the task type.
                objPM = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                // TaskTypeXML is assigned by this out call; if Convert.ToUInt64 throws first, the
                // catch block assigns null instead.
                ErrorReturn = objPM.GetProcessDefinitionByID(System.Convert.ToUInt64(PackageDefinitionID), ProcessDefinitionID, out TaskTypeXML);

                // Every non-null error text is recorded under the single GETTASKTYPEFAILED code.
                if (ErrorReturn != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETTASKTYPEFAILED", this.GetType().ToString(), "GetTaskType", null, ErrorReturn);
                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                }
                return ErrorXml;
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETTASKTYPEFAILED", this.GetType().ToString(), "GetTaskType", ex, null);
                ErrorXml = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ErrorXml);

                //Return error XML
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                // Needed because the exception can occur before TaskTypeXML was assigned, and out
                // parameters must be set on every return.
                TaskTypeXML = null;
                return ErrorXml;
            }
            finally
            {
            }

        }
        #endregion
        #region MWB_DELIVERABLE
        /// <summary>
        /// Update the deliverable status.
        /// </summary>
        /// <param name="CalculateTimeLineFlag"></param>
        /// <param name="TimeLineEvent"></param>
        /// <param name="InputXML"></param>
        /// <returns>string</returns>
        public string UpdateDeliverable(bool CalculateTimeLineFlag, MWB_TimeLineEvents TimeLineEvent, ref string InputXML)
        {
            #region Declaration

            // Start date passed to the timeline calculation; each timeline branch sets it before
            // use.
            DateTime tlmStartDate;
            string ErrorReturn = null;
            string ErrorXml = null;
            ProcessManagerInterfaceClass objPM;

            XPathDocument doc;
            XPathDocument doc1;
            StringReader objStringReader;
            XPathNavigator nav;
            XPathNavigator nav1;
            // Null when InputXML has no WORKFLOWPROCESS/STATUS, which skips the whole task-status
            // step.
            XPathNavigator deliverableStatusNav = null;

            string _deliverableStatus;
            string _deliverableID;
            // Holds the deliverable XML from GetDeliverable; later timeline branches reuse it
            // instead of reading the deliverable again when it is already filled.
            string _tempXML = null;
            string _modifiedDeliverableStatus = null;
            string _activityID = null;
            // ID of the deliverable's sub-flow activity, the first entry of every activity list
            // passed to the timeline calculation.
            string _curActivityID = null;
            string _curActivityStatus;

            StringBuilder _tempBuilder;
            StringBuilder _sb;
            string _processdefcurActivityXml;
            // True only when the status table below decides the task process must change status.
            bool _status = false;
            XPathNavigator startDateNav;

            // Set when the task already has a start date that is not today, so moving it to Active
            // also writes today's date as its start.
            bool deliverableStartDateFlag = false;
            DigitalAsset objDigitalAsset = null;
            XPathNodeIterator linkNodes = null;
            int startIndex;
            int endIndex;
            string subStr;
            StringReader strinNode = null;
            StringReader strOutputNode = null;
            XPathDocument xDocument = null;
            XPathDocument xOutputDocument = null;
            XPathNavigator xNode = null;
            XPathNavigator xNodeRoot = null;
            XPathNavigator xNodeFromActivity = null;
            XPathNavigator xNodeToActivity = null;
            string disAssociateTransitionID = null;
            string deletedSuccessorActivityId = null;
            string searchTransitionXML = null;
            string searchOutputTransitionXML = null;

            // Activities sent to CalculateTimeLine_Ex; the current activity is tagged 1 and
            // successors are tagged 2.
            List<ActivityInfo> activityList = null;
            string ERROR = null;
            string timeLineXml = null;
            // Receives the end date from the timeline calculation; it is not read afterwards in
            // this method.
            DateTime timeLineEndDate = default(DateTime);

            #endregion

            try
            {
                // The process manager, digital asset helper and the parsed InputXML are all
                // created up front and shared by every step below.
                objPM = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                objDigitalAsset = new DigitalAsset(this.UserID, this.Language, this.TenantName);
                objStringReader = new StringReader(InputXML);
                // Default start value; overwritten from a stored start date where one is found.
                DateTime sysTime = DateTime.Now;

                // nav reads the original InputXML for the whole method, so later edits to the
                // InputXML string do not change what nav sees.
                doc = new XPathDocument(objStringReader);
                nav = doc.CreateNavigator();

                #region Get ModifiedWorkflowProcess Status

                // Association template asking GetDeliverable for the sub-flow activity ID and,
                // through PROCESS_ACTIVITY, the task process's ID, status and start date; these
                // are exactly the nodes read below.
                _sb = new StringBuilder();
                _sb.Append("<ASSOCIATION>");
                _sb.Append("<SUBFLOWACTIVITY Type='RELATION'>");
                _sb.Append("<ACTIVITYID/>");
                _sb.Append("<PROCESS_ACTIVITY Type='RELATION'>");
                _sb.Append("<WORKFLOWPROCESSID/>");
                _sb.Append("<STATUS/>");
                _sb.Append("<STARTDATE/>");
                _sb.Append("</PROCESS_ACTIVITY>");
                _sb.Append("</SUBFLOWACTIVITY>");
                _sb.Append("</ASSOCIATION>");

                // The status is optional; the deliverable ID is required, and a missing
                // WORKFLOWPROCESSID makes Value throw and ends in the catch block.
                deliverableStatusNav = nav.SelectSingleNode("WORKFLOWPROCESS/STATUS");
                _deliverableID = nav.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").Value;
         
                // Check whether the deliverable status is given
                if (deliverableStatusNav != null)
                {
                    // Status requested for the deliverable; it drives the task-status table below.
                    _deliverableStatus = deliverableStatusNav.Value;

                    // Get the entire Deliverable Xml
                    ErrorXml = GetDeliverable(_deliverableID,null, _sb.ToString(), out _tempXML);

                    // If success, get the necessary nodes from the entire Deliverable Xml
                    if (ErrorXml == null)
                    {
                        // Parsed into a second document so the deliverable XML and the input XML
                        // can be read side by side.
                        objStringReader = new StringReader(_tempXML);
                        doc1 = new XPathDocument(objStringReader);
                        nav1 = doc1.CreateNavigator();

                        // This is the Task Id whose is under consideration
                        XPathNavigator curActivityIdNav = nav1.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID");
                        // A deliverable without a sub-flow activity leaves _curActivityID null.
                        if (curActivityIdNav != null)
                            _curActivityID = curActivityIdNav.Value;

                        // This navigator has all necessary informations about the Task Process
                        nav1 = nav1.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");

                        // If the deliverable has no linked task process, the status step is
                        // skipped and the method goes on to the facet and update steps.
                        if (nav1 != null)
                        {
                            // Task Status
                            _curActivityStatus = nav1.SelectSingleNode("STATUS").Value;

                            // The Task has WorkflowProcessID, not the ActivityID
                            _activityID = nav1.SelectSingleNode("WORKFLOWPROCESSID").Value;

                            startDateNav = nav1.SelectSingleNode("STARTDATE");
                        
                            // A start date counts only when STARTDATE has child elements; an empty
                            // element leaves sysTime as the current time.
                            if (startDateNav != null && startDateNav.HasChildren)
                            {
                                // Built from YEAR, MONTH and DAY children; non-numeric or
                                // out-of-range parts throw and end in the catch block.
                                sysTime = new DateTime(Convert.ToInt32(startDateNav.SelectSingleNode("YEAR").Value),
                                    Convert.ToInt32(startDateNav.SelectSingleNode("MONTH").Value),
                                    Convert.ToInt32(startDateNav.SelectSingleNode("DAY").Value));

                                // sysTime has no time part here, so the flag is set exactly when
                                // the stored start date falls on a day other than today.
                                if (sysTime != DateTime.Today)
                                {
                                    deliverableStartDateFlag = true;
                                }
                            }

                            #region Get Modified Task Status

                            // Maps deliverable status and current task status to a new task
                            // status; both are compared upper-cased, and an unknown deliverable
                            // status leaves _status false so the task is not touched.
                            switch (_deliverableStatus.ToUpper())
                            {
                                case "DRAFT":
                                    {
                                        // A Draft deliverable only moves a New task to Draft; a
                                        // task already Draft, Active or in any other state is left
                                        // as it is.
                                        switch (_curActivityStatus.ToUpper())
                                        {
                                            case "NEW":
                                                {
                                                    _modifiedDeliverableStatus = "Draft";
                                                    _status = true;
                                                    break;
                                                }
                                            case "DRAFT":
                                                {
                                                    _status = false;
                                                    break;
                                                }
                                            case "ACTIVE":
                                                {
                                                    _status = false;
                                                    break;
                                                }
                                            default:
                                                _status = false;
                                                break;
                                        }

                                        break;
                                    }
                                case "ACTIVE":
                                    {
                                        // For Active, Completed, Cancelled and OnHold deliverables
                                        // the rule is the same: a New or Draft task becomes
                                        // Active, and an Active or other task is left alone. For
                                        // example a Completed deliverable with a Draft task sets
                                        // the task to Active.
                                        switch (_curActivityStatus.ToUpper())
                                        {
                                            case "NEW":
                                                {
                                                    _modifiedDeliverableStatus = "Active";
                                                    _status = true;
                                                    break;
                                                }
                                            case "DRAFT":
                                                {
                                                    _modifiedDeliverableStatus = "Active";
                                                    _status = true;
                                                    break;
                                                }
                                            case "ACTIVE":
                                                {
                                                    _status = false;
                                                    break;
                                                }
                                            default:
                                                _status = false;
                                                break;
                                        }

                                        break;
                                    }
                                case "COMPLETED":
                                    {
                                        switch (_curActivityStatus.ToUpper())
                                        {
                                            case "NEW":
                                                {
                                                    _modifiedDeliverableStatus = "Active";
                                                    _status = true;
                                                    break;
                                                }
                                            case "DRAFT":
                                                {
                                                    _modifiedDeliverableStatus = "Active";
                                                    _status = true;
                                                    break;
                                                }
                                            case "ACTIVE":
                                                {
                                                    _status = false;
                                                    break;
                                                }
                                            default:
                                                _status = false;
                                                break;
                                        }

                                        break;
                                    }

                                case "CANCELLED":
                                    {
                                        switch (_curActivityStatus.ToUpper())
                                        {
                                            case "NEW":
                                                {
                                                    _modifiedDeliverableStatus = "Active";
                                                    _status = true;
                                                    break;
                                                }
                                            case "DRAFT":
                                                {
                                                    _modifiedDeliverableStatus = "Active";
                                                    _status = true;
                                                    break;
                                                }
                                            case "ACTIVE":
                                                {
                                                    _status = false;
                                                    break;
                                                }
                                            default:
                                                _status = false;
                                                break;
                                        }

                                        break;
                                    }
                                case "ONHOLD":
                                    {
                                        switch (_curActivityStatus.ToUpper())
                                        {
                                            case "NEW":
                                                {
                                                    _modifiedDeliverableStatus = "Active";
                                                    _status = true;
                                                    break;
                                                }
                                            case "DRAFT":
                                                {
                                                    _modifiedDeliverableStatus = "Active";
                                                    _status = true;
                                                    break;
                                                }
                                            case "ACTIVE":
                                                {
                                                    _status = false;
                                                    break;
                                                }
                                            default:
                                                _status = false;
                                                break;
                                        }

                                        break;
                                    }
                                default:
                                    break;
                            }
                            #endregion

                            // Update the Workflow process status
                            if (_status)
                            {
                               // Builds a minimal process XML with only the task process ID and
                               // the new status, so UpdateProcess changes just those fields and
                               // the optional start date.
                               _tempBuilder = new StringBuilder();
                               _tempBuilder.AppendFormat("<WORKFLOWPROCESS><WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID><STATUS>{1}</STATUS>"
                                   , nav1.SelectSingleNode("WORKFLOWPROCESSID").Value, _modifiedDeliverableStatus);
                               if (deliverableStartDateFlag)
                               {
                                   // Only a move to Active rewrites the start date; a move to
                                   // Draft never does, even when the flag is set.
                                   if (_modifiedDeliverableStatus.ToUpper() == "ACTIVE")
                                   {
                                       _tempBuilder.AppendFormat("<STARTDATE>");
                                       // Day, month and year are written as plain numbers without
                                       // leading zeros, matching the separate DAY, MONTH and YEAR
                                       // elements read above.
                                       _tempBuilder.AppendFormat("<DAY>{0}</DAY>", DateTime.Today.Day.ToString());
                                       _tempBuilder.AppendFormat("<MONTH>{0}</MONTH>", DateTime.Today.Month.ToString());
                                       _tempBuilder.AppendFormat("<YEAR>{0}</YEAR>", DateTime.Today.Year.ToString());
                                       _tempBuilder.AppendFormat("</STARTDATE>");
                                   }
                               }
                               _tempBuilder.AppendFormat("</WORKFLOWPROCESS>");

                               _processdefcurActivityXml = _tempBuilder.ToString();
                               // The task process is saved before the deliverable itself, using
                               // the same two flags as the deliverable update further down.
                               ErrorReturn = objPM.UpdateProcess(false, true, ref _processdefcurActivityXml);

                                // Check whether updation successfull.
                                if (ErrorReturn != null)
                                {
                                    // A failed task update ends the method at once, so no assets
                                    // are deleted, the deliverable is not saved and the rolled-up
                                    // status is not refreshed.
                                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATEPROJECTFORSTATUSFAILED", 
                                        this.GetType().ToString(), "UpdateDeliverable", null, ErrorReturn);
                                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;

                                    // Err!! Out of "UpdateDeliverable" method
                                    return ErrorXml;
                                }
                            }
                        }
                    }

                    else
                    {
                        // Err!! Out of "UpdateDeliverable" method
                        return ErrorXml;
                    }
                }

                #endregion

                // Only TASK_START looks for a transition marked for disassociation, to find the
                // successor activity that loses its link.
                if (TimeLineEvent == MWB_TimeLineEvents.TASK_START)
                {
                    OMInterface objOM = new OMInterface(UserID, Language, TenantName);
                    // InputXML is parsed again here; it has not been edited yet, so this reads the
                    // same content as nav.
                    strinNode = new StringReader(InputXML);
                    xDocument = new XPathDocument(strinNode);
                    xNode = xDocument.CreateNavigator();
                    // Finds the first PROCESS_TRANSITION anywhere in the input that carries
                    // DISASSOCIATE equal to TRUE, matched case-sensitively.
                    xNodeRoot = xNode.SelectSingleNode("descendant::PROCESS_TRANSITION[@DISASSOCIATE = 'TRUE']");
                    if (xNodeRoot != null)
                    {
                        // Value is the text content of that node and is used as the transition ID
                        // for the search.
                        disAssociateTransitionID = xNodeRoot.Value;
                    }
                    // If no marked transition is found, null is passed here; an empty result skips
                    // the lookup and leaves deletedSuccessorActivityId null.
                    searchTransitionXML = GetSearchXMLForDeletedTransition(disAssociateTransitionID);
                    if (!string.IsNullOrEmpty(searchTransitionXML))
                    {
                        // Runs the search through OMInterface; a failure leaves text in
                        // ErrorReturn, which makes the next check skip asset deletion and the
                        // deliverable save.
                        ErrorReturn = objOM.GetHierarchialData(searchTransitionXML, ref  searchOutputTransitionXML);
                        if (string.IsNullOrEmpty(ErrorReturn))
                        {
                            strOutputNode = new StringReader(searchOutputTransitionXML);
                            xOutputDocument = new XPathDocument(strOutputNode);
                            xNodeToActivity = xOutputDocument.CreateNavigator();
                            // xNodeFromActivity holds the TOACTIVITY node of the found transition,
                            // whose ACTIVITYID identifies the successor being detached.
                            xNodeFromActivity = xNodeToActivity.SelectSingleNode("descendant::TRANSITION/TOACTIVITY");
                            if (xNodeFromActivity != null)
                            {
                                deletedSuccessorActivityId = xNodeFromActivity.SelectSingleNode("descendant::ACTIVITYID").Value;
                            }
                        }
                     }
                }

                //Check whether any Digital Assets need to be deleted, based on a FacetSerie update.
                if (string.IsNullOrEmpty(ErrorReturn))
                {
                    // Facet series filters are taken from nav, the original input, so removing
                    // them from InputXML below does not disturb this iteration.
                    linkNodes = nav.Select("WORKFLOWPROCESS/FACETSERIESFILTERXML");

                    //In the above select, we will have only one element. Still we run the While loop.

                    while (linkNodes.MoveNext())
                    {
                        // Assets tied to the filter are deleted before the deliverable is saved;
                        // the filter's inner XML is what identifies them.
                        ErrorReturn = objDigitalAsset.DeleteAssetsRelatedToFacetSeries(linkNodes.Current.InnerXml);

                        if (string.IsNullOrEmpty(ErrorReturn))
                        {
                            // Cuts from the first opening FACETSERIESFILTERXML tag to the end of
                            // the first closing tag; the closing tag is 23 characters, so a
                            // closing tag starting at index 70 gives an end index of 93.
                            startIndex = InputXML.IndexOf("<FACETSERIESFILTERXML");
                            endIndex = InputXML.IndexOf("</FACETSERIESFILTERXML>") + "</FACETSERIESFILTERXML>".Length;

                            // The element is stripped only when both positions are positive, so
                            // the process update never receives the filter block.
                            if (startIndex > 0 && endIndex > 0)
                            {
                                subStr = InputXML.Substring(startIndex, endIndex - startIndex);
                                // Replace removes every occurrence of the exact cut text, not only
                                // the first.
                                InputXML = InputXML.Replace(subStr, "");
                            }

                        }
                        else
                        {
                            // A failed deletion leaves ErrorReturn set, so the deliverable save
                            // and timeline steps below are skipped.
                            ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_DIGITALASSETSDELETIONFAILED", 
                                this.GetType().ToString(), "UpdateDeliverable", null, ErrorReturn);
                            ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                }

                else
                {
                    // Reached only when the transition search for TASK_START failed.
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATEDELIVERABLEFAILED", 
                        this.GetType().ToString(), "UpdateDeliverable", null, ErrorReturn);
                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                }

                // Update the Deliverable
                if (string.IsNullOrEmpty(ErrorReturn))
                {
                    // InputXML is passed by ref, so the caller gets back the string without the
                    // facet filter and with whatever UpdateProcess leaves in it.
                    ErrorReturn = objPM.UpdateProcess(false, true, ref InputXML);
                    if (ErrorReturn != null)
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATEDELIVERABLEFAILED", 
                            this.GetType().ToString(), "UpdateDeliverable", null, ErrorReturn);
                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                    }
                    else if (CalculateTimeLineFlag)
                    {
                        // Recalculates the timeline only after a successful save, and only when
                        // the caller asks; any event not listed here does nothing.
                        switch (TimeLineEvent)
                        {
                            case MWB_TimeLineEvents.ACTUAL_END:
                                #region ACTUAL_END
                                // _tempXML is filled only if the status step ran, so it is fetched
                                // here when the input carried no status.
                                if (string.IsNullOrEmpty(_tempXML))
                                {
                                    ErrorXml = GetDeliverable(_deliverableID, null, _sb.ToString(), out _tempXML);
                                    if (string.IsNullOrEmpty(ErrorXml))
                                    {
                                        objStringReader = new StringReader(_tempXML);
                                        doc1 = new XPathDocument(objStringReader);
                                        nav1 = doc1.CreateNavigator();
                                        // Here a missing ACTIVITYID node makes Value throw, unlike
                                        // the status step, which tolerates it.
                                        _curActivityID = nav1.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;
                                        nav1 = nav1.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");
                                        if (nav1 != null)
                                            _activityID = nav1.SelectSingleNode("WORKFLOWPROCESSID").Value;
                                    }
                                }
                                // An empty error string counts as success, matching the
                                // GetDeliverable call just above.
                                if (string.IsNullOrEmpty(ErrorXml))
                                {
                                    activityList = new List<ActivityInfo>();

                                    XPathNavigator oNav = nav.SelectSingleNode("WORKFLOWPROCESS");
                                    // Only the first TOACTIVITY of the input's transitions is
                                    // added as a successor, so ACTUAL_END passes at most two
                                    // activities.
                                    XPathNavigator loopNav = oNav.SelectSingleNode("PROCESS_TRANSITION/TRANSITION/TOACTIVITY");
                                    activityList.Add(new ActivityInfo(_curActivityID, "1"));
                                    if (loopNav != null)
                                    {
                                        activityList.Add(new ActivityInfo(loopNav.Value, "2"));
                                    }

                                    // Year 1, January 1 is the same value as DateTime.MinValue and
                                    // is what this branch passes as the start date.
                                    tlmStartDate = new System.DateTime(1, 1, 1);
                                    // The timeline is calculated for the task process ID read from
                                    // the deliverable, with the activity list built above.
                                    ErrorReturn = objPM.CalculateTimeLine_Ex(_activityID, tlmStartDate, activityList, ref ERROR, ref timeLineXml, ref timeLineEndDate);
                                    if (!string.IsNullOrEmpty(ErrorReturn))
                                    {
                                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATEDELIVERABLEFAILED",
                                            this.GetType().ToString(), "UpdateDeliverable", null, ErrorReturn);
                                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                                    }
                                }
                                #endregion
                                break;
                            case MWB_TimeLineEvents.TASK_START_END:
                            case MWB_TimeLineEvents.TASK_START:
                                #region TASK_START_END
                                // When _tempXML was already read in the status step, it is read
                                // again for TASK_START so that the transition association below
                                // is requested. TASK_START_END reuses the earlier read.
                                if (_tempXML == null || TimeLineEvent == MWB_TimeLineEvents.TASK_START)
                                {
                                    // TASK_START_END keeps the earlier template; TASK_START asks
                                    // for transitions with their from and to activities, due
                                    // dates, start flags, status and actual end date as well.
                                    if (TimeLineEvent == MWB_TimeLineEvents.TASK_START)
                                    {
                                        _sb = new StringBuilder();

                                        _sb.Append("<ASSOCIATION>");
                                        _sb.Append("<SUBFLOWACTIVITY Type='RELATION'>");
                                        _sb.Append("<ACTIVITYID/>");
                                        _sb.Append("<PROCESS_ACTIVITY Type='RELATION'>");
                                        _sb.Append("<WORKFLOWPROCESSID/>");
                                        _sb.Append("<STATUS/>");
                                        _sb.Append("<STARTDATE/>");
                                        _sb.Append("</PROCESS_ACTIVITY>");
                                        _sb.Append("</SUBFLOWACTIVITY>");
                                        _sb.Append("<PROCESS_TRANSITION Type='RELATION'>");
                                        _sb.Append("<TRANSITIONID/>");
                                        _sb.Append("<FROMACTIVITY Type='RELATION'>");
                                        _sb.Append("<ACTIVITYID/>");
                                        _sb.Append("<DUEDATE/>");
                                        _sb.Append("<STARTACTIVITY/>");
                                        _sb.Append("<STATUS/>");
                                        _sb.Append("<ACTUALENDDATE/>");
                                        _sb.Append("</FROMACTIVITY>");
                                        _sb.Append("<TOACTIVITY Type='RELATION'>");
                                        _sb.Append("<ACTIVITYID/>");
                                        _sb.Append("<DUEDATE/>");
                                        _sb.Append("<STARTACTIVITY/>");
                                        _sb.Append("</TOACTIVITY>");
                                        _sb.Append("</PROCESS_TRANSITION>");
                                        _sb.Append("</ASSOCIATION>");
                                    }

                                    // Get the entire Deliverable Xml
                                    ErrorXml = GetDeliverable(_deliverableID, null, _sb.ToString(), out _tempXML);

                                    // If success, get the necessary nodes from the entire Deliverable Xml
                                    if (string.IsNullOrEmpty(ErrorXml))
                                    {
                                        objStringReader = new StringReader(_tempXML);
                                        doc1 = new XPathDocument(objStringReader);
                                        nav1 = doc1.CreateNavigator();

                                        // This is the Task Id whose is under consideration
                                        _curActivityID = nav1.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;

                                        // This start date comes from the deliverable's own
                                        // WORKFLOWPROCESS node, not from the task process read in
                                        // the status step.
                                        startDateNav = nav1.SelectSingleNode("WORKFLOWPROCESS/STARTDATE");

                                        if (startDateNav != null && startDateNav.HasChildren)
                                        {
                                            sysTime = new DateTime(Convert.ToInt32(startDateNav.SelectSingleNode("YEAR").Value),
                                                Convert.ToInt32(startDateNav.SelectSingleNode("MONTH").Value),
                                                Convert.ToInt32(startDateNav.SelectSingleNode("DAY").Value));

                                        }
                                        else
                                        {
                                            //If Start date is null system date will be considered
                                            sysTime = DateTime.Today;
                                        }

                                        // This node holds the Task details
                                        nav1 = nav1.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");
                                        if (nav1 != null)
                                            _activityID = nav1.SelectSingleNode("WORKFLOWPROCESSID").Value;
                                    }
                                }
                                // Only a null ErrorXml continues; with TASK_START_END and an
                                // earlier read, ErrorXml is still the null left from the status
                                // step.
                                if (ErrorXml == null)
                                {
                                    activityList = new List<ActivityInfo>();
                                    // The current sub-flow activity is always the first entry,
                                    // tagged 1.
                                    activityList.Add(new ActivityInfo(_curActivityID, "1"));

                                    DateTime custom_date = DateTime.Today;
                                    // Stays year 1, January 1 when the predecessors' maximum due
                                    // date falls on today.
                                    tlmStartDate = new System.DateTime(1, 1, 1);
                                    if (TimeLineEvent.Equals(MWB_TimeLineEvents.TASK_START))
                                    {
                                        // Returns the latest due date among predecessors, ignoring
                                        // the detached successor, and also sets sysTime through
                                        // its out parameter.
                                        custom_date = GetMaxDueFromPredecessors(_tempXML, deletedSuccessorActivityId, out sysTime);
                                        // A maximum due date before today starts the timeline now;
                                        // one after today starts it at the returned sysTime; today
                                        // itself keeps year 1. For example a maximum due date of
                                        // yesterday gives the current date and time.
                                        if (custom_date < System.DateTime.Today) 
                                        {
                                            tlmStartDate = System.DateTime.Now;
                                        }
                                        else if (custom_date > System.DateTime.Today) 
                                        {
                                            tlmStartDate = sysTime;
                                        }
                                        
                                        if (!string.IsNullOrEmpty(deletedSuccessorActivityId))
                                        {
                                            // The detached successor is added with the same start
                                            // date as the timeline, so it is scheduled from that
                                            // point.
                                            activityList.Add(new ActivityInfo(deletedSuccessorActivityId, "2", tlmStartDate));
                                        }
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(deletedSuccessorActivityId))
                                        {
                                            // TASK_START_END adds the successor without an
                                            // explicit start date, and only when the transition
                                            // search ran and found one.
                                            activityList.Add(new ActivityInfo(deletedSuccessorActivityId, "2"));
                                        }
                                    }
                                    ErrorReturn = objPM.CalculateTimeLine_Ex(_activityID, tlmStartDate, activityList, ref ERROR, ref timeLineXml, ref timeLineEndDate);
                                    if (!string.IsNullOrEmpty(ErrorReturn))
                                    {
                                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATEDELIVERABLEFAILED",
                                            this.GetType().ToString(), "UpdateDeliverable", null, ErrorReturn);
                                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                                    }
                                }
                                #endregion
                                break;
                            case MWB_TimeLineEvents.ACTUAL_START:
                                #region ACTUAL_START
                                // Fetches the deliverable only when neither the status step nor
                                // another branch already filled _tempXML.
                                if (string.IsNullOrEmpty(_tempXML))
                                {
                                    // Get the entire Deliverable Xml
                                    ErrorXml = GetDeliverable(_deliverableID, null, _sb.ToString(), out _tempXML);

                                    // If success, get the necessary nodes from the entire Deliverable Xml
                                    if (string.IsNullOrEmpty(ErrorXml))
                                    {
                                        objStringReader = new StringReader(_tempXML);
                                        doc1 = new XPathDocument(objStringReader);
                                        nav1 = doc1.CreateNavigator();

                                        // This is the Task Id whose is under consideration
                                        _curActivityID = nav1.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;

                                        // This node holds the Task details
                                        nav1 = nav1.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");
                                        if (nav1 != null)
                                            _activityID = nav1.SelectSingleNode("WORKFLOWPROCESSID").Value;
                                    }
                                }
                                if (string.IsNullOrEmpty(ErrorXml))
                                {
                                    activityList = new List<ActivityInfo>();

                                    XPathNavigator processNav = nav.SelectSingleNode("WORKFLOWPROCESS");
                                    // Unlike ACTUAL_END, every TOACTIVITY in the input's
                                    // transitions is added; two outgoing transitions give a list
                                    // of three activities.
                                    XPathNodeIterator oNodeIterator = processNav.Select("PROCESS_TRANSITION/TRANSITION/TOACTIVITY");
                                    activityList.Add(new ActivityInfo(_curActivityID, "1"));
                                    while (oNodeIterator.MoveNext())
                                    {
                                        XPathNavigator oNestedNav = oNodeIterator.Current;
                                        if (oNestedNav != null)
                                        {
                                            activityList.Add(new ActivityInfo(oNestedNav.Value, "2"));
                                        }
                                    }
                                    // Same year 1 start date as ACTUAL_END.
                                    tlmStartDate = new System.DateTime(1, 1, 1);
                                    ErrorReturn = objPM.CalculateTimeLine_Ex(_activityID, tlmStartDate, activityList, ref ERROR, ref timeLineXml, ref timeLineEndDate);
                                    if (!string.IsNullOrEmpty(ErrorReturn))
                                    {
                                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATEDELIVERABLEFAILED",
                                            this.GetType().ToString(), "UpdateDeliverable", null, ErrorReturn);
                                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                                    }
                                }
                                #endregion
                                break;
                        }
                    }
                }

                //update rolled status
                if (!string.IsNullOrEmpty(_activityID))
                {
                    // _activityID is set only when the status step or a timeline branch found the
                    // linked task process.
                    UpdateRolledupRequestStatus_Project(_activityID, "PROJECT");
                }
                else if (!string.IsNullOrEmpty(_deliverableID))
                {
                    UpdateRolledupRequestStatus_Project(_deliverableID, "DELIVERABLE");
                }

                // Null when every step succeeded; otherwise the error collection from the last
                // step that failed.
                return ErrorXml;
            }
            catch (Exception ex)
            {
                // Any exception, including missing nodes and bad dates above, is recorded under
                // the general update failure code.
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATEDELIVERABLEFAILED", this.GetType().ToString(), "UpdateDeliverable", ex, null);
                // The exception XML goes only to the tenant log; the caller receives the error
                // collection instead.
                ErrorXml = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, ErrorXml);

                //Return error XML
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;

                return ErrorXml;
            }
            finally
            {
            }
        }
        #endregion
    }
}
