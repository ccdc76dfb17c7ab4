/*
 * Builds and submits the XML requests behind the Marketing WorkBench engine's brief, deliverable
 * and gather-info task operations, using the framework's process manager and object-manager
 * interfaces. Each public method creates a fresh OMInterface or ProcessManagerInterfaceClass from
 * the engine's session, user, language and tenant values. It then sends hand-concatenated XML
 * searches or UPDATEDATA batches and inspects the error string that comes back. All methods follow
 * one convention: a null or empty return means success, data comes back through out or ref
 * parameters, and a failure is appended to ALEngineErrorObj, whose ErrorCollectionXML becomes the
 * return value. Multi-step operations run in a fixed order and stop at the first failure, and the
 * code shown here does not undo steps that already succeeded.
 */
#region USING DIRECTIVES
using System;
using System.IO;
using System.Text;   // for the StringBuilder class
using System.Xml;
using Welbeza.Framework;

using Welbeza.Diagnostic;
using System.Xml.XPath;
using Welbeza.Services.Engines;

#endregion

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    /// <summary>
    /// This class provides an interface to Marketing WorkBench. 
    /// This class has all the methods performing different operations such as Searching, Loading Creative Brief(s), Create/Update methods.
    /// </summary>
    public partial class MarketingWorkBench: ALBaseEngine
    {
        #region PRIVATE METHODS
        /// <summary>
        /// Method to get the Search XML to get all activities related to SEP Project
        /// </summary>
        /// <param name="ProjectID"></param>
        /// <returns></returns>
        private string getSearchXMLForActivitiesForProject(string ProjectID)
        {
            // Builds a WORKFLOWPROCESS entity search with AUTHORIZATIONREQUIRED set to FALSE. It
            // selects the process ID and status, FINISHMODE from PROCESS_INFORMATION, the
            // deliverable STATUS from PROJECT_DELIVERABLE and BRIEFID from BRIEF_PROJECT, filtered
            // to the single process whose WORKFLOWPROCESSID equals ProjectID.
            StringBuilder strBldr = new StringBuilder();

            #region Search XML for SEP Project Activities
            // Session values and ProjectID are concatenated verbatim into the markup, so they must
            // already be valid XML text; for example, ProjectID 1001 produces
            // <EXPRESSIONVALUE>1001</EXPRESSIONVALUE> under an EQUALTO, case-insensitive filter.
            strBldr.Append("<SEARCH>\r\n\t                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>\r\n\t                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n\t                                        <SESSIONINFO SessionID='" + SessionID.ToString() + "' Language='" + Language + "' TenantName='" + TenantName + "' UserID='" + UserID.ToString() + "'/><TARGETENTITY>\r\n                                               <SELECTLIST>\r\n\t\t\t                                    <EXPRESSION>\r\n\t\t\t\t                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n\t\t\t\t                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n\t\t\t                                    </EXPRESSION>\r\n                                                <EXPRESSION>\r\n\t\t\t\t                                    <FIELDNAME>STATUS</FIELDNAME>\r\n\t\t\t\t                                    <ALIAS>STATUS</ALIAS>\r\n\t\t\t                                    </EXPRESSION>                                                \r\n                                            </SELECTLIST>\r\n                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>\r\n                                                <SELECTLIST>\t\t                                            \r\n                                                    <EXPRESSION>\r\n\t\t\t\t                                    <FIELDNAME>FINISHMODE</FIELDNAME>\r\n\t\t\t\t                                    <ALIAS>FINISHMODE</ALIAS>\r\n\t\t\t                                    </EXPRESSION>\r\n                                                </SELECTLIST>\r\n                                            </RELATIONSHIP>\r\n                                            <RELATIONSHIP NAME='PROJECT_DELIVERABLE'>\r\n                                             <SELECTLIST>\t\t\t                                                                                 \r\n                                                <EXPRESSION>\r\n\t\t\t\t                                    <FIELDNAME>STATUS</FIELDNAME>\r\n\t\t\t\t                                    <ALIAS>STATUS</ALIAS>\r\n\t\t\t                                    </EXPRESSION>\r\n                                            </SELECTLIST>                                               \r\n                                            </RELATIONSHIP>\r\n                                            <RELATIONSHIP NAME='BRIEF_PROJECT'>\r\n                                             <SELECTLIST>\t\t\t                                                                                 \r\n                                                <EXPRESSION>\r\n\t\t\t\t                                    <FIELDNAME>BRIEFID</FIELDNAME>\r\n\t\t\t\t                                    <ALIAS>BRIEFID</ALIAS>\r\n\t\t\t                                    </EXPRESSION>\r\n                                            </SELECTLIST>                                               \r\n                                            </RELATIONSHIP>\r\n                                               <FILTERLIST>\r\n                                                <FILTER>\r\n                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n                                                    <OPERATOR>EQUALTO</OPERATOR>\r\n                                                    <EXPRESSIONVALUE>" + ProjectID + "</EXPRESSIONVALUE>\r\n                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                    \r\n                                                </FILTER>\r\n                                                </FILTERLIST>                                            \r\n                                            </TARGETENTITY></SEARCH>");
            #endregion

            // Only the search text is returned; running it is left to the caller.
            return strBldr.ToString();
        }
        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// This method gets the DeliverableTypes for project
        /// </summary>
        /// <param name="PackageDefID">Must be null if the Operation is for a single Project Type, not a collection of Project Types</param>
        /// <param name="ProcessdefID"></param>
        /// <param name="DeliverableTypeList">Collection of Project Types and Activities</param>
        /// <returns></returns>
        public string GetDeliverableTypesForProject(string PackageDefID, string ProcessdefID, out string DeliverableTypeList)
        {
            #region Local Variable Declation
            // Stays null on success; on any failure it becomes the error collection XML that the
            // method returns.
            string XmlResult = null;
            string Error = null;
            Framework.ProcessManagerInterfaceClass objProcessManagerInterface = null;
            string DeliverablePackageName = null;
            string DeliverablePackageDefinition = null;
            string ProjectProcessDefinitionXML = null;
            StringBuilder bldrActivityCollection = null;
            XPathDocument ProjectProcessDefinition = null;
            XPathDocument DeliverablePackageDefinitionDoc = null;
            XPathNavigator DeliverablePackageProcess = null;
            XPathNavigator XPath_Delpackageprojectmapping = null;
            #endregion

            try
            {
                // The out parameter has to be assigned on every path, so it starts null and is
                // replaced only when the activity collection has content.
                DeliverableTypeList = null;

                // Collects the ACTIVITYCOLLECTION result; it stays empty, and the out parameter
                // null, when a lookup fails or the project has no subflow activities.
                bldrActivityCollection = new System.Text.StringBuilder(1000);

                // The deliverable package definition is always looked up by this fixed name,
                // whatever project is passed in.
                DeliverablePackageName = "DELIVERABLE PACKAGE";

                // In the call below, Convert.ToUInt64 turns a null PackageDefID into 0, which is
                // the single-project-type case the parameter description asks for; a non-numeric
                // value throws FormatException and ends in the catch block.
                objProcessManagerInterface = new Framework.ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);

                //Get the project process definition by project process definition id
                Error = objProcessManagerInterface.GetProcessDefinitionByID(Convert.ToUInt64(PackageDefID), ProcessdefID, out ProjectProcessDefinitionXML);

                //Confirm if there were no errors while getting the project process definition
                if (Error == null)
                {
                    //Get the Deliverable package definition XML by definition name
                    Error = objProcessManagerInterface.GetPackageDefinitionByName(DeliverablePackageName, ref DeliverablePackageDefinition);

                    // At this check an empty error string also counts as success, while the
                    // previous check accepts only null.
                    if (String.IsNullOrEmpty(Error))
                    {
                        // Both XML strings are loaded into read-only XPathDocuments; malformed XML
                        // throws, and the catch block turns that into an error result.
                        ProjectProcessDefinition = new XPathDocument(new StringReader(ProjectProcessDefinitionXML));
                        DeliverablePackageDefinitionDoc = new XPathDocument(new StringReader(DeliverablePackageDefinition));
                        // Selects only the project's top-level activities that have a
                        // SUBFLOWINFORMATION element under ACTIVITY_SUBFLOWINFORMATION; all other
                        // activities are ignored.
                        XPathNodeIterator XPath_ActiveSubFlowActivity = ProjectProcessDefinition.CreateNavigator().Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION]");

                        // With no subflow activities nothing is appended, so the method returns
                        // null and DeliverableTypeList stays null.
                        if (XPath_ActiveSubFlowActivity.Count > 0)
                        {
                            // The package's process list is selected once here and then searched
                            // once per subflow activity inside the loop.
                            DeliverablePackageProcess = DeliverablePackageDefinitionDoc.CreateNavigator().SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS");
                            // Opens the result root and records the package definition ID. If that
                            // node is missing, SelectSingleNode returns null and reading Value
                            // throws NullReferenceException, which the catch turns into an error
                            // result.
                            bldrActivityCollection.Append(@"<ACTIVITYCOLLECTION>
                                                    <PACKAGEDEFINITIONID>" + DeliverablePackageDefinitionDoc.CreateNavigator().SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGEDEFINITIONID").Value + "</PACKAGEDEFINITIONID>"); // root element of the return xml
                            while (XPath_ActiveSubFlowActivity.MoveNext())
                            {
                                #region For each subflow activity in the project process definition

                                // Finds the package process whose WORKFLOWPROCESSID equals the
                                // subflow's PROCESSREFID and whose CURRENTVERSION is 'Yes'. For
                                // example, PROCESSREFID 77 selects
                                // WORKFLOWPROCESS[WORKFLOWPROCESSID='77' and
                                // CURRENTVERSION='Yes'], so non-current versions of that process
                                // never match.
                                XPath_Delpackageprojectmapping = DeliverablePackageProcess.SelectSingleNode("WORKFLOWPROCESS[WORKFLOWPROCESSID='" + XPath_ActiveSubFlowActivity.Current.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PROCESSREFID").Value + "' and CURRENTVERSION='Yes']");
                                #region If we get a match in the process definition
                                // A subflow activity with no current matching package process is
                                // skipped silently, so the collection may end up holding only
                                // PACKAGEDEFINITIONID.
                                if (XPath_Delpackageprojectmapping != null)
                                {
                                    // Each match emits the project activity's ID, its name after
                                    // TrimAndReplaceSpecialChars, and the whole matched
                                    // WORKFLOWPROCESS node, as OuterXml, inside SUBFLOWACTIVITY.
                                    bldrActivityCollection.Append(@"<ACTIVITY>
                                                            <ACTIVITYID>" + XPath_ActiveSubFlowActivity.Current.SelectSingleNode("ACTIVITYID").Value + @"</ACTIVITYID><ACTIVITYNAME>"+ ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPath_ActiveSubFlowActivity.Current.SelectSingleNode("ACTIVITYNAME").Value) + @"</ACTIVITYNAME><SUBFLOWACTIVITY>" + XPath_Delpackageprojectmapping.OuterXml + "</SUBFLOWACTIVITY></ACTIVITY>");
                                }
                                #endregion
                                #endregion For each subflow activity in the project process definition

                            }
                            // The root is closed only inside this branch, so when there are no
                            // subflow activities the builder stays empty rather than holding an
                            // unclosed root.
                            bldrActivityCollection.Append(@"</ACTIVITYCOLLECTION>");
                        }
                    }
                    else
                    {
                        //If error in getting delverable package definition
                        ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_GETDELIVERABLEPACKAGEFAILED", this.GetType().ToString(), "GetDeliverableTypesForProject",
                            null, Error);
                        // The package lookup error becomes the return value; the builder is still
                        // empty here, so DeliverableTypeList remains null.
                        XmlResult = ALEngineErrorObj.ErrorCollectionXML;
                    } //Check for the error in getting delverable package definition ending
                }
                else
                {
                    //If error in getting project process definitions
                    ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_GETPROJECTPROCESSFAILED", this.GetType().ToString(), "GetDeliverableTypesForProject",
                            null, Error);
                    // The process definition lookup error becomes the return value; the package
                    // lookup and parsing steps never run.
                    XmlResult = ALEngineErrorObj.ErrorCollectionXML;
                } //Check for the error in getting project process definition ending

                // An empty builder means either a failed lookup or a project without subflow
                // activities; in both cases DeliverableTypeList stays null.
                if (bldrActivityCollection.Length > 0)
                {
                    DeliverableTypeList = bldrActivityCollection.ToString();
                }
                return XmlResult;
            }
            catch (Exception exe)
            {
                // Any exception, including parse errors and missing nodes, is recorded with the
                // exception object instead of an error string.
                ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_GETDELIVERABLETYPESFAILED", this.GetType().ToString(), "GetDeliverableTypesForProject",
                            exe, null);

                // The exception XML is built only to be written to the tenant's exception trace;
                // the value actually returned is the error collection assigned just after.
                XmlResult = ALEngineError.PrepareExceptionXML(exe);
                Diagnostic.ExceptionTracing.LogError(TenantName, XmlResult);
                XmlResult = ALEngineErrorObj.ErrorCollectionXML;
                // Discards any partial result, so an exception never returns a list together with
                // the error.
                DeliverableTypeList = null;
                return XmlResult;
            }
        }

        /// <summary>
        /// This method gets the BriefTypes
        /// </summary>
        /// <returns></returns>
        public string GetBriefTypes(out string ReturnBriefTypeXML)
        {
            #region Local Variable Declation
            string strInputXML = null;
            string strErrorXML = null;
            OMInterface objOMInterface = null;
            #endregion
            try
            {
                // Assigned first so that the out parameter is set even when the search fails.
                ReturnBriefTypeXML = null;

                // This interface is created from user, language and tenant only; no session ID is
                // passed.
                objOMInterface = new OMInterface(UserID, Language, TenantName);
                strInputXML = GetSearchXMLForBriefTypes();
                // GetHierarchialData runs the search and fills ReturnBriefTypeXML by ref; its
                // return value is the error string.
                strErrorXML = objOMInterface.GetHierarchialData(strInputXML, ref ReturnBriefTypeXML);
                // Only a null error counts as success here, so an empty string is still wrapped
                // and returned as an error.
                if ((strErrorXML != null))
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEFTYPE_GETBRIEFTYPEFAILED", this.GetType().ToString(), "GetBriefTypes",
                              null, strErrorXML);
                    strErrorXML = ALEngineErrorObj.ErrorCollectionXML;

                }
                // Returns null on success and the error collection otherwise; ReturnBriefTypeXML
                // may still hold whatever the search wrote into it.
                return strErrorXML;
            }
            catch (Exception exp)
            {
                // Exceptions are not turned into error XML in this method; they reach the caller.
                throw exp;
            }
        }

        /// <summary>
        /// This method submit a Gather Info Task for the MWB Project
        /// </summary>
        /// <param name="TaskID">Gather Info Task Activity ID</param>
        /// <param name="CalculateTimeLineFlag">Boolean whether or not to calculate the TimeLineBar information</param>
        /// <param name="TimeLineEvent"></param>
        /// <param name="Activity_ActivityInfoID_Table">A character delemitted string in the format (Activity_ID + _ActivityInfo_ID) for Project Deliverable Activities to be updated</param>
        /// <param name="InputXML">Update Task PM Input XML</param>
        /// <returns>Returns an Error if any Else NULL</returns>
        public string SubmitGatherInfoTask(string TaskID, bool CalculateTimeLineFlag, MWB_TimeLineEvents TimeLineEvent,
            string Activity_ActivityInfoID_Table, ref string InputXML)
        {
            #region Local Variable Declaration
            // Holds each step's error string; any non-empty value ends the method with the error
            // collection.
            string XmlResult = null;
            string DeliverableActivityID = null;
            string ActivityInfoID = null;
            string EuphoriaTime = null;
            string currentActivityProcessSet = null;
            string[] actProdActInfoSet = null;
            string[] actProdActInfoKeys = null;
            StringBuilder strBldr = null;
            int lenDocumentProductionActInfoSet = 0;
            ProcessManagerInterfaceClass objProcessManagerInterface = null;
            OMInterface objOMInterface = null;
            #endregion

            try
            {
                // The task is updated first, and the deliverable activities are touched only if
                // this returns null or empty. InputXML is passed by ref and is replaced further
                // down by the generated batch, so when the table is non-empty the caller gets back
                // that batch rather than the task XML.
                XmlResult = UpdateTask(TaskID, CalculateTimeLineFlag, TimeLineEvent, false, ref InputXML);

                if (string.IsNullOrEmpty(XmlResult))
                {
                    // With no Activity_ActivityInfoID_Table the method ends after the task update
                    // and returns its null or empty result.
                    if (!string.IsNullOrEmpty(Activity_ActivityInfoID_Table))
                    {
                        // Entries are comma-separated, and each entry has underscore-separated
                        // parts; for example, '101_501_8,102_502_4' yields two entries and so two
                        // operations.
                        actProdActInfoSet = Activity_ActivityInfoID_Table.Split(',');
                        lenDocumentProductionActInfoSet = actProdActInfoSet.Length;

                        strBldr = new StringBuilder();
                        objProcessManagerInterface = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);

                        strBldr.Append("<INPUTXML>");

                        // Adds one UPDATEDATA operation per entry, and all of them are sent
                        // together in a single Execute call.
                        for (int Counter = 0; Counter < lenDocumentProductionActInfoSet; Counter++)
                        {
                            currentActivityProcessSet = actProdActInfoSet[Counter];
                            // '101_501_8' splits into activity ID 101, activity information ID 501
                            // and time 8, and any parts after the third are ignored. An entry with
                            // fewer than three parts throws IndexOutOfRangeException before
                            // anything is sent, and the catch rethrows it.
                            actProdActInfoKeys = currentActivityProcessSet.Split('_');
                            DeliverableActivityID = actProdActInfoKeys[0];
                            ActivityInfoID = actProdActInfoKeys[1];
                            EuphoriaTime = actProdActInfoKeys[2];

                            // Each operation targets the ENTITY object with the UPDATEDATA method
                            // and carries the activity markup as its INPUTXML parameter.
                            strBldr.Append("<OPERATION>");
                            strBldr.Append("<OBJECTNAME>ENTITY</OBJECTNAME>");
                            strBldr.Append("<METHOD>UPDATEDATA</METHOD>");
                            strBldr.Append("<PARAM Name='INPUTXML'>");
                            strBldr.Append("<ACTIVITY MODIFIED='TRUE'>");
                            strBldr.AppendFormat("<ACTIVITYID>{0}</ACTIVITYID>", DeliverableActivityID);

                            //Team member activities are cancelled after updating the contributor
                            strBldr.Append("<STATUS>Cancelled</STATUS>");

                            // The actual end date comes from DateTime.Today and is written as
                            // separate DAY, MONTH, YEAR, HOUR, MINUTE and SECOND elements.
                            strBldr.AppendFormat("<ACTUALENDDATE>", new object[0]);
                            strBldr.AppendFormat("<DAY>{0}</DAY>", DateTime.Today.Day.ToString());
                            strBldr.AppendFormat("<MONTH>{0}</MONTH>", DateTime.Today.Month.ToString());
                            strBldr.AppendFormat("<YEAR>{0}</YEAR>", DateTime.Today.Year.ToString());
                            strBldr.AppendFormat("<HOUR>{0}</HOUR>", DateTime.Today.Hour.ToString());
                            strBldr.AppendFormat("<MINUTE>{0}</MINUTE>", DateTime.Today.Minute.ToString());
                            strBldr.AppendFormat("<SECOND>{0}</SECOND>", DateTime.Today.Second.ToString());
                            strBldr.AppendFormat("</ACTUALENDDATE>", new object[0]);

                            // The related activity information gets both DURATION and
                            // COMPLETEDDURATION set to the entry's third part, and PERCENTDONE is
                            // fixed at 100.
                            strBldr.Append("<ACTIVITY_INFORMATION TYPE='RELATION'>");
                            strBldr.Append("<ACTIVITYINFORMATION MODIFIED='TRUE'>");
                            strBldr.AppendFormat("<ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>", ActivityInfoID);
                            strBldr.AppendFormat("<DURATION>{0}</DURATION>", EuphoriaTime);
                            strBldr.AppendFormat("<COMPLETEDDURATION>{0}</COMPLETEDDURATION>", EuphoriaTime);
                            strBldr.Append("<PERCENTDONE>100</PERCENTDONE>");
                            strBldr.Append("</ACTIVITYINFORMATION>");
                            strBldr.Append("</ACTIVITY_INFORMATION>");
                            strBldr.Append("</ACTIVITY>");
                            strBldr.Append("</PARAM>");
                            strBldr.Append("</OPERATION>");
                        }

                        // The TRANSACTION TRUE flag is added once for the whole batch, after all
                        // operations and before the root is closed.
                        strBldr.Append("<TRANSACTION>TRUE</TRANSACTION>");
                        strBldr.Append("</INPUTXML>");
                        // Overwrites the caller's InputXML with the batch, because Execute takes
                        // its input through this same ref variable.
                        InputXML = strBldr.ToString();

                        objOMInterface = new OMInterface(UserID, Language, TenantName);
                        // Execute takes the batch by ref and returns an error string, which is
                        // null or empty on success.
                        XmlResult = objOMInterface.Execute(ref InputXML);

                        if (!string.IsNullOrEmpty(XmlResult))
                        {
                            // A failed batch returns at this point, so the parent's percent done
                            // is not recalculated.
                            ALEngineErrorObj.AppendError("MWBENGINE_STEP_STATUSCHANGEFAILED", this.GetType().ToString(), "SubmitGatherInfoTask",
                                null, XmlResult);
                            XmlResult = ALEngineErrorObj.ErrorCollectionXML;
                            return XmlResult;
                        }
                        if (string.IsNullOrEmpty(XmlResult))
                        {
                            objProcessManagerInterface = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);

                            // After the activities are cancelled, percent done is recalculated for
                            // the parent of TaskID, with true passed as the second argument.
                            XmlResult = objProcessManagerInterface.CalculatePercentDoneForParent(TaskID, true);

                            if (!string.IsNullOrEmpty(XmlResult))
                            {
                                ALEngineErrorObj.AppendError("MWBENGINE_TASK_CALCULATEPERCENTDONEFAILED", this.GetType().ToString(), "SubmitGatherInfoTask",
                                    null, XmlResult);
                                XmlResult = ALEngineErrorObj.ErrorCollectionXML;
                                return XmlResult;
                            }
                        }
                    }
                }
                else
                {
                    // Reached only when UpdateTask failed; its error is wrapped, and no activities
                    // are updated.
                    ALEngineErrorObj.AppendError("MWBENGINE_TASK_SUBMITGATHERINFOTASKFAILED", this.GetType().ToString(), "SubmitGatherInfoTask",
                                null, XmlResult);
                    XmlResult = ALEngineErrorObj.ErrorCollectionXML;
                    return XmlResult;
                }
                // A null or empty value here means every step that ran succeeded.
                return XmlResult;
            }
            catch (Exception exp)
            {
                // Exceptions, including those from malformed entries, reach the caller instead of
                // becoming error XML.
                throw exp;
            }
        }

        /// <summary>
        /// This method updates the Roles for tasks
        /// </summary>
        /// <param name="DeliverableXML"></param>
        /// <returns></returns>
        public string UpdateRolesForTasks(string DeliverableXML)
        {
            #region Local Variable Declation
            // Stays null unless the batch fails or an exception is caught.
            string xmlResult = null;
            string strErrorXML = null;
            string strXML = null;
            System.IO.StringReader stringReader = null;
            System.Xml.XPath.XPathDocument xpathdoc = null;
            System.Xml.XPath.XPathNavigator xpathnav_Root = null;
            XPathNavigator xpathnav_Deliverable = null;
            System.Xml.XPath.XPathNodeIterator XPathiter_Activity = null;
            Operation Operation = null;
            OperationQueue QueueOperation = null;
            Framework.OMInterface ObjOMInterface = null;
            string Input = null;
            #endregion

            try
            {
                stringReader = new System.IO.StringReader(DeliverableXML);
                xpathdoc = new System.Xml.XPath.XPathDocument(stringReader);
                xpathnav_Root = xpathdoc.CreateNavigator();
                // Every ACTIVITY child of the ROOT element becomes one update; other elements are
                // ignored.
                XPathiter_Activity = xpathnav_Root.Select("ROOT/ACTIVITY");

                // When there are no ACTIVITY elements, nothing is sent and the method returns
                // null.
                if (XPathiter_Activity.Count > 0)
                {
                    // The queue, constructed with true, collects all updates so they reach the
                    // object manager in one Execute call.
                    QueueOperation = new OperationQueue(true);

                    while (XPathiter_Activity.MoveNext())
                    {
                        xpathnav_Deliverable = XPathiter_Activity.Current;
                        // The whole ACTIVITY element, including its own tag, is passed through
                        // unchanged as INPUTXML, so the caller's XML decides which fields are
                        // updated.
                        strXML = xpathnav_Deliverable.OuterXml;

                        Operation = new Operation("ENTITY", "UPDATEDATA");
                        Operation.AddParameter("INPUTXML", strXML);
                        QueueOperation.AddOperation(Operation);
                    }

                    // Serializes the queued operations into the single input string that Execute
                    // takes by ref.
                    Input = QueueOperation.Xml;
                    ObjOMInterface = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                    strErrorXML = ObjOMInterface.Execute(ref Input);
                    // A non-empty error string from Execute is wrapped into the error collection
                    // and returned.
                    if (!string.IsNullOrEmpty(strErrorXML))
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATEROLESFAILED", this.GetType().ToString(), "UpdateRolesForTasks",
                                     null, strErrorXML);
                        xmlResult = ALEngineErrorObj.ErrorCollectionXML;
                        return xmlResult;
                    }
                }

                return xmlResult;
            }

            ////Handle General Exceptions here
            catch (Exception exe)
            {
                // Exceptions such as malformed DeliverableXML are logged to the tenant trace and
                // converted to the error collection; they are not rethrown.
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_UPDATEROLESFAILED", this.GetType().ToString(), "UpdateRolesForTasks",
                                      exe, null);

                xmlResult = ALEngineError.PrepareExceptionXML(exe);
                Diagnostic.ExceptionTracing.LogError(TenantName, xmlResult);
                xmlResult = ALEngineErrorObj.ErrorCollectionXML;
                return xmlResult;
            }
        }

        /// <summary>
        /// This method will update brief deliverables and its staus
        /// </summary>
        /// <param name="str_BriefID">Required only when the event is CreateDeliverables. Order ID to be updated and whose Order Details are to be created as Deliverables</param>
        /// <param name="str_ProjectID">Project ID</param>
        /// <param name="str_BriefStatus">Status to be set for the Orders</param>
        /// <param name="str_Event">Event to process: CreateDeliverables or UpdateStatus</param>
        /// <param name="strA_SolutionConfig">Array of single Deliverable with every element in the format [DeliverablePackageDefID|ProcessDefID]. 
        /// Used only when the Event is CreateDeliverables</param>
        /// <param name="str_ReturnXML">The Project Order XML is returned in this parameter</param>
        /// <returns>Returns an Error if any Else NULL</returns>
        public string UpdateBriefDeliverablesAndStatus(string str_BriefID, string str_ProjectID, string str_BriefStatus, string str_Event, string[][] strA_SolutionConfig, out string str_ReturnXML)
        {
            #region Local Variable Declaration
            // Null on success; once it is set, it is either wrapped and returned or, in the create
            // path, checked before the brief update.
            string str_ErrorXML = null;
            string str_InputXML = null;
            string str_SearchXML = null;
            string str_OrderDeliverableXML = null;
            StringBuilder bldr_BriefXML = null;
            StringBuilder bldrUpadateBrief = null;
            XPathDocument xpathDoc_ProjectBriefsReturnXML = null;
            XPathNavigator xpathNav_Ord = null;
            XPathNodeIterator xpathnav_Orders_1 = null;
            XPathNodeIterator xpathnav_Orders = null;
            Framework.OMInterface objOMInterface = null;
            string str_WFUnqiueID = null;
            string str_PrimaryKeyTag = null;
            InfrastructureEngine.InfrastructureEngineClass objInfrastructureEngineClass = null;
            XmlDocument xmlDocument_briefReturnXML = null;
            string str_componentFacetAssociatedAssets = null;
            string str_BriefDeliverableFacets = null;
            string str_CreatedDeliverable = null;
            string deliverableProductionSpecification = null;
            #endregion

            try
            {
                objOMInterface = new OMInterface(UserID, Language, TenantName);
                // The infrastructure engine is used only to generate deliverable unique IDs in the
                // create path.
                objInfrastructureEngineClass = new InfrastructureEngine.InfrastructureEngineClass(SessionID, UserID, Language, TenantName);
                // Starts null, so an unrecognized, null or empty str_Event does no work and
                // returns null with no return XML.
                str_ReturnXML = null;

                #region Check for New Order
                // Event names are compared through ToUpper, so 'CreateDeliverables' and
                // 'CREATEDELIVERABLES' both take this branch.
                if (!string.IsNullOrEmpty(str_Event) && str_Event.ToUpper() == "CREATEDELIVERABLES")
                {
                    //Step 1: Retrieve Brief and Brief related details and Brief Deliverable
                    str_SearchXML = GetCopyBriefSearchXML(str_BriefID, false);

                    // Fetches the brief with its deliverables using the copy-brief search; the
                    // result is the working XML for the rest of this branch.
                    str_ErrorXML = objOMInterface.GetHierarchialData(str_SearchXML, ref str_OrderDeliverableXML);
                    if (!string.IsNullOrEmpty(str_ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETBRIEFFAILED", this.GetType().ToString(), "UpdateBriefDeliverablesAndStatus",
                                      null, str_ErrorXML);
                        str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;

                    }
                    else
                    {
                        // The caller receives the brief XML as fetched, before facets are added
                        // and RemovePrimaryKeys runs below.
                        str_ReturnXML = str_OrderDeliverableXML;

                        // Adds facet data into the working XML by ref and returns, through out
                        // parameters, the component facet asset list and the deliverable facets;
                        // only the asset list is used later.
                        str_ErrorXML = AddBriefDeliverableRelatedFacets(str_BriefID, null, false, ref str_OrderDeliverableXML, out str_componentFacetAssociatedAssets, out str_BriefDeliverableFacets);
                        if (!string.IsNullOrEmpty(str_ErrorXML))
                        {
                            ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETBRIEFFAILED", this.GetType().ToString(), "UpdateBriefDeliverablesAndStatus",
                                      null, str_ErrorXML);
                            str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        }
                        else
                        {
                            // RemovePrimaryKeys is applied to the working XML by ref before the
                            // XML is loaded, so the deliverable markup copied below comes from its
                            // output.
                            RemovePrimaryKeys(ref str_OrderDeliverableXML);

                            // The XML is loaded into an XmlDocument so the loop iterates that
                            // document, not the string variable, which each iteration overwrites.
                            xmlDocument_briefReturnXML = new XmlDocument();
                            xmlDocument_briefReturnXML.LoadXml(str_OrderDeliverableXML);
                            // Each WORKFLOWPROCESS under BRIEF_DELIVERABLE is one brief
                            // deliverable that is turned into a new deliverable.
                            xpathnav_Orders_1 = xmlDocument_briefReturnXML.CreateNavigator().Select("BRIEF/BRIEF_DELIVERABLE/WORKFLOWPROCESS");
                            //Step 2: Loop through each deliverable and create deliverables
                            while (xpathnav_Orders_1.MoveNext())
                            {
                                // Per-iteration values are reset, so a deliverable never inherits
                                // the previous one's asset specification or unique ID tag.
                                deliverableProductionSpecification = null;
                                str_PrimaryKeyTag = null;
                                xpathNav_Ord = xpathnav_Orders_1.Current;
                                // Both definition IDs are required; a missing PACKAGEDEFINITIONID
                                // or PROCESSDEFINITIONID node throws NullReferenceException and
                                // ends in the catch block.
                                string str_DelPackageDefID = xpathNav_Ord.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID").Value;
                                string str_ProcessDefID = xpathNav_Ord.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").Value;
                                XPathNavigator nav_WFUnqiueID = xpathNav_Ord.SelectSingleNode("WORKFLOWPROCESSUNIQUEID");
                                //Generate workflow unique id for the deliverable only if it does not have one
                                if (nav_WFUnqiueID == null || string.IsNullOrEmpty(nav_WFUnqiueID.Value))
                                {
                                    // Takes the next value of the DeliverableUniqueID_Series
                                    // sequence. An error or an empty ID aborts the whole
                                    // operation, leaving deliverables created in earlier
                                    // iterations in place and the brief status unchanged.
                                    str_ErrorXML = objInfrastructureEngineClass.GetNextIDInSeries("DeliverableUniqueID_Series", ref str_WFUnqiueID);
                                    if (string.IsNullOrEmpty(str_ErrorXML) && !string.IsNullOrEmpty(str_WFUnqiueID))
                                    {
                                        // This tag is appended after the copied inner XML when the
                                        // wrapper is built below; deliverables that already have
                                        // an ID get no tag.
                                        str_PrimaryKeyTag = "<WORKFLOWPROCESSUNIQUEID>" + str_WFUnqiueID + "</WORKFLOWPROCESSUNIQUEID>";
                                    }
                                    else
                                    {
                                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATEDELIVERABLEFAILED", this.GetType().ToString(), "UpdateBriefDeliverablesAndStatus",
                                                  null, str_ErrorXML);
                                        return ALEngineErrorObj.ErrorCollectionXML;
                                    }
                                }
                                //copy component facet digital assets only if any are selected
                                if (!string.IsNullOrEmpty(str_componentFacetAssociatedAssets) && str_componentFacetAssociatedAssets.Contains("COMPONENTFACET_" + str_ProcessDefID))
                                {
                                    // Asset copying is prepared only when the asset list mentions
                                    // this process definition; for example, process definition 42
                                    // needs the text COMPONENTFACET_42 in the list. The resulting
                                    // specification is used once the deliverable exists.
                                    PrepareCopyAssetsXml(str_ProcessDefID, str_componentFacetAssociatedAssets, xpathNav_Ord, out deliverableProductionSpecification);
                                }
                                bldrUpadateBrief = new StringBuilder(500);
                                // Wraps the deliverable's inner XML in a new WORKFLOWPROCESS that
                                // carries the ProcessDefinitionID attribute, the optional unique
                                // ID tag and a DELIVERABLEMANAGER relation set to the current
                                // user.
                                bldrUpadateBrief.Append("<WORKFLOWPROCESS ProcessDefinitionID='" + str_ProcessDefID + "'>" + xpathNav_Ord.InnerXml + str_PrimaryKeyTag + "<DELIVERABLEMANAGER TYPE='RELATION'>" + UserID.ToString() + "</DELIVERABLEMANAGER>" + "</WORKFLOWPROCESS>");
                                str_OrderDeliverableXML = bldrUpadateBrief.ToString();
                                // CreateDeliverable receives the wrapper, both definition IDs, the
                                // project ID and strA_SolutionConfig, and returns the created
                                // deliverable by ref for the asset copy below.
                                str_ErrorXML = CreateDeliverable(str_OrderDeliverableXML, str_DelPackageDefID, str_ProcessDefID, str_ProjectID, null, strA_SolutionConfig, ref str_CreatedDeliverable);

                                if (!string.IsNullOrEmpty(str_ErrorXML))
                                {

                                    // The first failing deliverable ends the method; earlier
                                    // deliverables stay created, and the brief status is not
                                    // updated.
                                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_CREATEDELIVERABLEFAILED", this.GetType().ToString(), "UpdateBriefDeliverablesAndStatus",
                                              null, str_ErrorXML);
                                    str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                                    return str_ErrorXML;
                                }
                                else if (!string.IsNullOrEmpty(deliverableProductionSpecification))
                                {
                                    // Assets are copied only after creation succeeds, because the
                                    // copy is given str_CreatedDeliverable as its target.
                                    str_ErrorXML = CopyComponentFacetDigitalAssets(deliverableProductionSpecification, str_CreatedDeliverable, str_componentFacetAssociatedAssets, str_ProcessDefID);
                                    if (!string.IsNullOrEmpty(str_ErrorXML))
                                    {
                                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_COPYCOMPONENTFACETDIGITALASSETS", this.GetType().ToString(), "UpdateBriefDeliverablesAndStatus",
                                              null, str_ErrorXML);
                                        str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                                        return str_ErrorXML;
                                    }
                                }
                            }
                            //Step 3: Update Brief status
                            if (string.IsNullOrEmpty(str_ErrorXML))
                            {
                                // Runs only after every deliverable was created; it sets the brief
                                // status and relates the brief to str_ProjectID through
                                // BRIEF_PROJECT.
                                bldr_BriefXML = new StringBuilder(100);
                                bldr_BriefXML.Append(@"<BRIEF>
						                                <BRIEFID>" + str_BriefID + "</BRIEFID><STATUS>" + str_BriefStatus + "</STATUS><BRIEF_PROJECT TYPE='RELATION'>" + str_ProjectID + @"</BRIEF_PROJECT></BRIEF>");
                                str_InputXML = bldr_BriefXML.ToString();
                                // UpdateBrief takes the brief XML by ref and returns an error
                                // string.
                                str_ErrorXML = UpdateBrief(ref str_InputXML);

                                if (!string.IsNullOrEmpty(str_ErrorXML))
                                {
                                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_UPDATEBRIEFFAILED", this.GetType().ToString(), "UpdateBriefDeliverablesAndStatus",
                                              null, str_ErrorXML);
                                    str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;

                                }
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(str_Event) && str_Event.ToUpper() == "UPDATESTATUS")
                {
                    //Step 1: Get the Project Brief based on the brief ID
                    str_SearchXML = GetProjectBriefsSearchXML(str_ProjectID);
                    // The project briefs search is built from str_ProjectID alone; str_BriefID and
                    // strA_SolutionConfig are not used in this branch.
                    str_ErrorXML = objOMInterface.GetHierarchialData(str_SearchXML, ref str_OrderDeliverableXML);
                    if (!string.IsNullOrEmpty(str_ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETBRIEFFAILED", this.GetType().ToString(), "UpdateBriefDeliverablesAndStatus",
                                      null, str_ErrorXML);
                        str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    }
                    else
                    {
                        // Parsed into a read-only XPathDocument, because this branch only reads
                        // the search result.
                        xpathDoc_ProjectBriefsReturnXML = new XPathDocument(new System.IO.StringReader(str_OrderDeliverableXML));
                        // Every BRIEF related to the project's WORKFLOWPROCESS receives the same
                        // new status.
                        xpathnav_Orders = xpathDoc_ProjectBriefsReturnXML.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/BRIEF_PROJECT/BRIEF");

                        //Step 2: Loop through each brief and update its status
                        while (xpathnav_Orders.MoveNext())
                        {
                            bldr_BriefXML = new StringBuilder(75);
                            bldr_BriefXML.Append(@"<BRIEF>
                                                        <BRIEFID>" + xpathnav_Orders.Current.SelectSingleNode("BRIEFID").Value + "</BRIEFID><STATUS>" + str_BriefStatus + "</STATUS></BRIEF>");
                            str_InputXML = bldr_BriefXML.ToString();
                            // Each brief is updated in its own call, so a failure midway leaves
                            // the earlier briefs already updated.
                            str_ErrorXML = UpdateBrief(ref str_InputXML);

                            if (string.IsNullOrEmpty(str_ErrorXML))
                            {
                                // str_ReturnXML is set to the search result only after a
                                // successful update, so a project with no briefs returns null
                                // here.
                                str_ReturnXML = str_OrderDeliverableXML;
                            }
                            else
                            {
                                ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_UPDATEBRIEFFAILED", this.GetType().ToString(), "UpdateBriefDeliverablesAndStatus",
                                          null, str_ErrorXML);
                                str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                                // The first failing brief stops the loop and returns the error
                                // collection.
                                return str_ErrorXML;
                            }
                        }
                    }
                }
                #endregion

                // Null or empty when the chosen event completed or no event matched; otherwise the
                // wrapped error collection.
                return str_ErrorXML;
            }

            ////Handle General Exceptions here
            catch (Exception exe)
            {
                // Exceptions, including missing nodes and malformed XML, are logged to the tenant
                // trace and returned as the error collection.
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_UPDATEBRIEFDELIVERABLEANDSTATUSFAILED", this.GetType().ToString(), "UpdateBriefDeliverablesAndStatus",
                                      exe, null);

                str_ErrorXML = ALEngineError.PrepareExceptionXML(exe);
                Diagnostic.ExceptionTracing.LogError(TenantName, str_ErrorXML);
                str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                // Clears any XML assigned before the exception, so no partial result is returned
                // together with the error.
                str_ReturnXML = null;

                return str_ErrorXML;
            }
        }

        /// <summary>
        /// This method gets the brief details the print brief feature
        /// </summary>
        /// <param name="str_BriefID">Brief ID whose details are to be retrieved</param>
        /// <param name="str_BriefTypeID">Brief Type ID</param>
        /// <param name="str_ReturnXML">The Brief XML is returned in this parameter</param>
        /// <returns>Returns an Error if any Else NULL</returns>
        public string GetBriefDetailsForPrintBrief(string str_BriefID, string str_BriefTypeID, out string str_ReturnXML)
        {
            #region Local Variable Declaration
            string str_ErrorXML = null;
            string str_SearchXML = null;
            string str_BriefXML = null;
            Framework.OMInterface objOMInterface = null;
            #endregion

            try
            {
                str_ReturnXML = null;

                objOMInterface = new Framework.OMInterface(UserID, Language, TenantName);
                // The print-brief search is built from the brief ID alone; str_BriefTypeID is used
                // only for the facet step.
                str_SearchXML = GetPrintBriefSearchXML(str_BriefID);

                //Step 1: Get Brief for a particular BriefID
                str_ErrorXML = objOMInterface.GetHierarchialData(str_SearchXML, ref str_BriefXML);

                // Facets are added only when the search succeeded and returned data; an empty
                // result with no error string is still reported as GETBRIEFFAILED.
                if (string.IsNullOrEmpty(str_ErrorXML) && !string.IsNullOrEmpty(str_BriefXML))
                {
                    // Brief and deliverable facets for the given brief type are merged into
                    // str_BriefXML by ref.
                    str_ErrorXML = GetBriefAndDeliverableFacetsForPrintBrief(str_BriefID, str_BriefTypeID, ref str_BriefXML);

                    if (!string.IsNullOrEmpty(str_ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETBRIEFFAILED", this.GetType().ToString(), "GetBriefDetailsForPrintBrief",
                                  null, str_ErrorXML);
                        str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETBRIEFFAILED", this.GetType().ToString(), "GetBriefDetailsForPrintBrief",
                                  null, str_ErrorXML);
                    str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                }

                // The brief XML is handed back on every path that doesn't throw, including
                // failures, so it may hold partial or no data when an error is returned.
                str_ReturnXML = str_BriefXML;

                return str_ErrorXML;
            }

            ////Handle General Exceptions here
            catch (Exception exe)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_BRIEF_GETBRIEFDETAILSFORPRINTBRIEFFAILED", this.GetType().ToString(), "GetBriefDetailsForPrintBrief",
                                      exe, null);

                // The exception XML only feeds the tenant trace here; the value returned is the
                // error collection.
                str_ErrorXML = ALEngineError.PrepareExceptionXML(exe);
                Diagnostic.ExceptionTracing.LogError(TenantName, str_ErrorXML);
                str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                // Cleared so that an exception never returns brief XML together with the error.
                str_ReturnXML = null;

                return str_ErrorXML;
            }
        }
        #endregion
    }
}
