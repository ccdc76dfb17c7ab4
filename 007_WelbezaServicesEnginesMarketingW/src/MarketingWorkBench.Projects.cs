/*
 * Handles project records of the marketing workbench, which are stored as WORKFLOWPROCESS
 * entities. It deletes a project together with its relations, reads a project, its project and
 * deliverable types and its deliverable activities, and updates a project before recalculating its
 * timeline. Reads go through ProcessManagerInterfaceClass, while DeleteProject gathers data with
 * WelbezaSearch and sends queued operations through OMInterface. Public methods return a null or
 * empty string on success and error XML otherwise, and hand data back through out or ref
 * parameters. Errors are appended to the engine's shared ALEngineErrorObj, and the returned XML is
 * read back from its ErrorCollectionXML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Serialization;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Services.Engines.AuditsEngine;


namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench:ALBaseEngine
    {

        /// <summary>
        /// Deletes a project only if no timesheet item refers to it and it has at least one
        /// activity or transition; otherwise it returns a localized error XML. On success it
        /// returns the null or empty result of the last search. If audit stamping fails after the
        /// deletion has already run, it returns the audit error XML instead.
        /// </summary>
        public string DeleteProject(string ProjectID)
        {

            string strInputXML = null;
            string sActivities = null;
            string _strAccessableProjectID = null;
            string strProjectName = null;
            string _strTeamMemberIDs = null;
            StringBuilder strBuilder = null;
            string strError = null;
            bool blnRelations = false;
            Operation cmdOperation = null;
            OperationQueue cmdOperationQueue = null;
            Welbeza.Framework.OMInterface ObjOMInterface = null;
            WelbezaSearch SearchObj = null;
            XPathDocument xmlDocument = null;
            XPathNodeIterator xIterator = null;
            string projectDescription = null;
            string ProcessName = null;
            XPathDocument xpd;
            XPathNodeIterator xpn;

            try
            {
                // Get activities for this project
                SearchObj = new WelbezaSearch(UserID, Language, TenantName);

                // The stored procedure fills sActivities with the project's activity allocation
                // XML. Its return value is an error string, and a non-empty one skips everything
                // below and is returned as is.
                strProjectName = SearchObj.GetDataUsingStoredProcedure("GET_ACTIVITY_ALLOCATIONLIST", GetParameterForStoredProcedure(ProjectID, "PROJECT"), ref sActivities);

                // Get relations and attributes for this project
                if (string.IsNullOrEmpty(strProjectName))
                {
                    // The search selects the process id and name, plus the ids on three relations:
                    // activities, transitions and timesheet items. Authorization is turned off in
                    // the request, and the id is escaped because it is placed inside XML text.
                    strBuilder = new StringBuilder(500);
                    strBuilder.Append(@"<SEARCH>
                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                        <SESSIONINFO SessionID='" + SessionID.ToString() + "' Language='" + Language + "' TenantName='" + TenantName + "' UserID='" + UserID.ToString() + "'/><TARGETENTITY>\r\n                                             <SELECTLIST>\r\n\t\t                                        <EXPRESSION>\r\n\t\t\t                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n\t\t\t                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n\t\t                                        </EXPRESSION>\r\n                                                <EXPRESSION>\r\n\t\t\t                                        <FIELDNAME>PROCESSNAME</FIELDNAME>\r\n\t\t\t                                        <ALIAS>PROCESSNAME</ALIAS>\r\n\t\t                                        </EXPRESSION>\r\n                                            </SELECTLIST>\r\n                                            <FILTERLIST>\r\n                                                    <FILTER>\r\n                                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n                                                        <OPERATOR>EQUALTO</OPERATOR>\r\n                                                        <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(ProjectID) + "</EXPRESSIONVALUE>\r\n                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n                                                    </FILTER>\r\n                                            </FILTERLIST>\r\n"
                                        + "                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>\r\n                                                <SELECTLIST>\r\n\t\t                                            <EXPRESSION>\r\n\t\t\t                                            <FIELDNAME>ACTIVITYID</FIELDNAME>\r\n\t\t\t                                            <ALIAS>ACTIVITYID</ALIAS>\r\n\t\t                                            </EXPRESSION>\r\n                                                </SELECTLIST>\r\n                                            </RELATIONSHIP>\r\n"
                                        + "                                            <RELATIONSHIP NAME='PROCESS_TRANSITION'>\r\n                                                <SELECTLIST>\r\n\t\t                                            <EXPRESSION>\r\n\t\t\t                                            <FIELDNAME>TRANSITIONID</FIELDNAME>\r\n\t\t\t                                            <ALIAS>TRANSITIONID</ALIAS>\r\n\t\t                                            </EXPRESSION>\r\n                                                </SELECTLIST>\r\n                                            </RELATIONSHIP>\r\n"
                                        + "                                            <RELATIONSHIP NAME='TM_WORKFLOWPROCESS'>\r\n                                                <SELECTLIST>\r\n\t\t                                            <EXPRESSION>\r\n\t\t\t                                            <FIELDNAME>TIMESHEETITEMSID</FIELDNAME>\r\n\t\t\t                                            <ALIAS>TIMESHEETITEMSID</ALIAS>\r\n\t\t                                            </EXPRESSION>\r\n                                                </SELECTLIST>\r\n                                            </RELATIONSHIP>\r\n                                        </TARGETENTITY>\r\n                                    </SEARCH>");


                    SearchObj = new WelbezaSearch(UserID, Language, TenantName);

                    // A fresh search object runs the hierarchical query. The result XML lands in
                    // _strAccessableProjectID, and the return value is again an error string where
                    // null or empty means success.
                    strProjectName = SearchObj.GetHierarchialData(strBuilder.ToString(), ref _strAccessableProjectID);

                    if (string.IsNullOrEmpty(strProjectName))
                    {

                        xmlDocument = new XPathDocument(new StringReader(_strAccessableProjectID));
                        // If the search returns no project, SelectSingleNode yields null and
                        // reading Value throws, so the catch block reports DELETEPROJECTFAILED.
                        projectDescription = xmlDocument.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESSNAME").Value;

                        xIterator = xmlDocument.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");

                        // Any timesheet item linked to the project blocks the deletion, and
                        // nothing is queued or changed in that case.
                        if (xmlDocument.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/TM_WORKFLOWPROCESS/TIMESHEETITEMS").Count > 0)
                        {
                            strProjectName = ALEngineError.PrepareErrorXML(Localization.GetStringByPath("ALErrorResource", TenantName, Language, "ERR_MWB_PROJECT_MWBENGINE_PROJECT_DELETEPROJECTFAILED_HASTIMESHEET"));
                        }
                        else
                        {
                            // All changes are gathered in one queue and sent in a single Execute
                            // call further down, which is only reached when relations are found.
                            cmdOperationQueue = new OperationQueue(true);

                            if (!string.IsNullOrEmpty(sActivities))
                            {
                                // Each ACTIVITY element returned by the stored procedure is passed
                                // unchanged as the input of its own UPDATEDATA operation, so the
                                // values written come from the procedure's output. These
                                // operations are queued ahead of the relation removal and the
                                // delete.
                                xpd = new XPathDocument(new StringReader(sActivities));
                                xpn = xpd.CreateNavigator().Select("ACTIVITYCOLLECTION/ACTIVITY");

                                while (xpn.MoveNext())
                                {
                                    // create UpdateData command to reset activity allocations
                                    cmdOperation = new Operation("ENTITY", "UPDATEDATA");
                                    cmdOperation.AddParameter("INPUTXML", xpn.Current.OuterXml);
                                    cmdOperationQueue.AddOperation(cmdOperation);

                                }
                            }

                            // Builds one disassociation element per linked activity. strInputXML
                            // starts as null, and C# concatenation treats null as empty, so the
                            // first += yields just the element. Example: activities 5 and 9 give
                            // two PROCESS_ACTIVITY elements holding 5 and 9.
                            while (xIterator.MoveNext())
                            {
                                // Build the input xml to delete the relationship(s)
                                strInputXML += "<PROCESS_ACTIVITY TYPE='RELATION' DISASSOCIATE='TRUE'>" + xIterator.Current.SelectSingleNode("ACTIVITYID").Value + "</PROCESS_ACTIVITY>";
                                blnRelations = true;
                            }

                            // The same iterator variable is reused for transitions, and either
                            // loop sets blnRelations.
                            xIterator = xmlDocument.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION");
                            while (xIterator.MoveNext())
                            {
                                // Build the input xml to delete the relationship(s)
                                strInputXML += "<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + xIterator.Current.SelectSingleNode("TRANSITIONID").Value + "</PROCESS_TRANSITION>";
                                blnRelations = true;
                            }

                            // Without any activity or transition the project is left in place and
                            // the NOACTIVITY error is returned instead.
                            if (blnRelations == true)  // Delete relationships along with object
                            {
                                // delete resource requests
                                strError = getResourceRequests_FromProcessID(ProjectID, "PROJECT", ref _strTeamMemberIDs);
                                // Failures in the resource request lookup and in GetProject are
                                // only logged, so the deletion goes on. _strTeamMemberIDs keeps
                                // whatever the helper wrote and later decides whether
                                // notifications are sent.
                                if (!string.IsNullOrEmpty(strError))
                                {
                                    LogErrorEvent("DeleteProject", strError, ProjectID);
                                }

                                // remember this first; for sending alerts
                                strError = GetProject(ProjectID, null, null, out ProcessName);
                                // GetProject hands back the project's process XML through
                                // ProcessName, which is later passed to the notification. It is
                                // called with no attribute or association filter.
                                if (!string.IsNullOrEmpty(strError))
                                {
                                    LogErrorEvent("DeleteProject", strError, ProjectID);
                                }

                                // Delete relationship & object
                                strBuilder = new StringBuilder();
                                // The WORKFLOWPROCESS element names the project by id and carries
                                // every disassociation element built above, so one UPDATEDATA
                                // operation covers all activity and transition links.
                                strBuilder.Append("<WORKFLOWPROCESS><WORKFLOWPROCESSID>");
                                strBuilder.Append(ProjectID);
                                strBuilder.Append("</WORKFLOWPROCESSID>");
                                strBuilder.Append(strInputXML);
                                strBuilder.Append("</WORKFLOWPROCESS>");

                                // create UpdateData command for removing relations                            
                                cmdOperation = new Operation("ENTITY", "UPDATEDATA");
                                cmdOperation.AddParameter("INPUTXML", strBuilder.ToString());
                                cmdOperationQueue.AddOperation(cmdOperation);

                                // create Delete command for project
                                cmdOperation = new Operation("ENTITY", "DELETE");
                                // The DELETE operation is queued after the relation removal, which
                                // keeps the unlinking ahead of the delete in the queue.
                                cmdOperation.AddParameter("ENTITYID", ProjectID);
                                cmdOperation.AddParameter("ENTITYTYPENAME", "WORKFLOWPROCESS");
                                cmdOperationQueue.AddOperation(cmdOperation);

                                // The queue's XML replaces strInputXML and is passed by ref to
                                // Execute, which returns an error string. strInputXML is not read
                                // afterwards.
                                strInputXML = cmdOperationQueue.Xml;

                                ObjOMInterface = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                                strError = ObjOMInterface.Execute(ref strInputXML);

                                if (!string.IsNullOrEmpty(strError))
                                {
                                    // On failure the queued work is reported as
                                    // DELETEPROJECTFAILED, and no audit entry or notification is
                                    // made.
                                    ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_DELETEPROJECTFAILED", GetType().ToString(), "DeleteProject", null, strError);
                                    strProjectName = ALEngineErrorObj.ErrorCollectionXML;
                                }
                                else
                                {
                                    // audits logging
                                    strError = AddAuditLogforProjectDeletion(ProjectID, projectDescription);
                                    // The audit uses the PROCESSNAME read before the deletion. An
                                    // audit error becomes the method's result even though the
                                    // queued deletion has already executed.
                                    if (!string.IsNullOrEmpty(strError))
                                    {
                                        strProjectName = strError;
                                    }

                                    if (!string.IsNullOrEmpty(_strTeamMemberIDs))
                                    {
                                        // Notifications go out only when the resource request
                                        // lookup produced team member ids.
                                        StampResReqDeletionNotificationToCategoryHead("PROJECT", _strTeamMemberIDs, ProcessName);
                                    }
                                }

                            }
                            else
                            {
                                strProjectName = ALEngineError.PrepareErrorXML(Localization.GetStringByPath("ALErrorResource", TenantName, Language, "ERR_MWB_PROJECT_MWBENGINE_PROJECT_DELETEPROJECTFAILED_NOACTIVITY"));
                            }
                        }
                    }
                }
                return strProjectName;
            }
            catch (Exception exp)
            {
                // Any exception ends here, including failed XML parsing and missing nodes above.
                // The exception XML goes to the tenant's trace log, but the value returned is the
                // collected engine error XML.
                ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_DELETEPROJECTFAILED", this.GetType().ToString(), "DeleteProject", exp,null);
                strProjectName = ALEngineError.PrepareExceptionXML(exp);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strProjectName);

                strProjectName = ALEngineErrorObj.ErrorCollectionXML;

                return strProjectName;
            }
        }

        /// <summary>
        /// Writes a PROJECT DELETED audit entry when the tenant has audits enabled. It returns the
        /// ErrorCollectionXML of a local ALEngineError, so its errors stay out of the engine's
        /// shared error object. It has no catch block, so exceptions reach DeleteProject's handler.
        /// </summary>
        private string AddAuditLogforProjectDeletion(string ProjectID, string ProcessName)
        {

            StringBuilder strBuilder;
            string strAuditXML = null;
            ALCommon ALCommonObj;
            bool AuditsEnbaled = false;
            string strAuditsEnabledCheck = null;
            Audits AuditsObj;
            string strError;
            ALEngineError ObjError = null;

            ALCommonObj = new ALCommon(TenantName, UserID.ToString(), SessionID.ToString(), Language);
            ObjError = new ALEngineError();

            strBuilder = new StringBuilder();

            // get the flag from tenant settings
            ALCommonObj.GetTenantSetting(TenantName, "AUDITSSETTINGS/AUDITSENABLED", ref strAuditsEnabledCheck);
            // Only the exact string TRUE enables auditing. A missing setting, lowercase true or
            // any other value leaves it off, and the method then returns without stamping.
            if (!string.IsNullOrEmpty(strAuditsEnabledCheck))
            {
                if (strAuditsEnabledCheck == "TRUE")
                {
                    AuditsEnbaled = true;
                }
            }

            if (AuditsEnbaled)
            {
                if (!string.IsNullOrEmpty(ProcessName))
                {
                    // The name passes through TrimAndReplaceSpecialChars before it is placed into
                    // the text of three elements. The project id is inserted as is.
                    ProcessName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(ProcessName);
                }

                strBuilder.Append(@"<AUDITLOG>");
                // Placeholders are {0} the user id for the AUDITLOG_USER relation, {1} the session
                // id, {2} the project name (empty when none) and {3} the project id. The name is
                // used in both descriptions and in ENTITY_NAME. Example: a project named Spring
                // Launch yields Project 'Spring Launch' deleted. in the outer description.
                strBuilder.AppendFormat(@"<AUDITLOG_USER TYPE='RELATION'>{0}</AUDITLOG_USER>
                        <SESSIONID>{1}</SESSIONID>
                        <LOGDESCRIPTION>Project '{2}' deleted.</LOGDESCRIPTION>
                        <AUDITLOG_AUDITLOGWFPROCESS TYPE='RELATION'>
                        <AUDITLOG_WFPROCESS>
                        <LOGDESCRIPTION>Project '{2}' Deleted.</LOGDESCRIPTION>
                        <ENTITY_ID>{3}</ENTITY_ID>
                        <ENTITY_NAME>{2}</ENTITY_NAME>
                        </AUDITLOG_WFPROCESS>
                        </AUDITLOG_AUDITLOGWFPROCESS>
                        </AUDITLOG>", UserID, SessionID, (string.IsNullOrEmpty(ProcessName) ? string.Empty : ProcessName), ProjectID);
                strAuditXML = strBuilder.ToString();

                AuditsObj = new Audits(UserID, SessionID, Language, TenantName);
                // The audit XML is passed by ref together with module and action labels. A failed
                // stamp adds a WORKBENCHENGINE error keyed to DeleteProject.
                strError = AuditsObj.StampAudit(ref strAuditXML, true, "MARKETING WORKBENCH", "PROJECT DELETED");
                if (!string.IsNullOrEmpty(strError))
                {
                    ObjError.AppendError("WORKBENCHENGINE_DELETEPROJECT_STAMPING_AUDIT_ENTRY_FAILED", GetType().ToString(), "DeleteProject", null, strError);
                }
            }
            return ObjError.ErrorCollectionXML;
        }

        /// <summary>
        /// Loads a project through GetProcess, returning its XML in ProcessOutputXML and null on
        /// success. ProjectID must parse as an unsigned 64-bit number. Otherwise Convert throws,
        /// and the catch block reports GETPROJECTFAILED with ProcessOutputXML set to null.
        /// </summary>
        public string GetProject(string ProjectID, string AttributesXML, string AssociationXML, out string ProcessOutputXML)
        {
            string errorXML = null;
            string retCode = null;
            Welbeza.Framework.ProcessManagerInterfaceClass objPMI;

            //Added for catching DB error XML
            StringReader stringReaderObj = null;
            XPathDocument xpathDocObj = null;
            XPathNavigator xnavObj = null;
            XPathNavigator errorNode = null;

            try
            {
                // The out parameter is set first because GetProcess takes it by ref, and C# allows
                // that only for a definitely assigned variable.
                ProcessOutputXML = null;
                objPMI = new Welbeza.Framework.ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
                errorXML = objPMI.GetProcess(Convert.ToUInt64(ProjectID), AssociationXML, AttributesXML, ref ProcessOutputXML);

                if (errorXML != null)
                {
                    stringReaderObj = new StringReader(errorXML);
                    xpathDocObj = new XPathDocument(stringReaderObj);
                    xnavObj = xpathDocObj.CreateNavigator();

                    // Error XML is read as an ERROR root carrying ERRORCODE. PROCESS_NOT_FOUND,
                    // compared after upper-casing, maps to PROJECTNOTFOUND, while any other code
                    // or a missing code node maps to GETPROJECTFAILED. Error text that is not
                    // well-formed XML throws into the catch block.
                    errorNode = xnavObj.SelectSingleNode("ERROR/ERRORCODE");
                    if (errorNode != null)
                    {
                        if (errorNode.Value.ToUpper() == "PROCESS_NOT_FOUND")
                        {
                            this.ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_PROJECTNOTFOUND", this.GetType().ToString(), "GetProject", null, errorXML);
                            retCode = this.ALEngineErrorObj.ErrorCollectionXML;
                        }
                        else
                        {
                            this.ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_GETPROJECTFAILED", this.GetType().ToString(), "GetProject", null, errorXML);
                            retCode = this.ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        this.ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_GETPROJECTFAILED", this.GetType().ToString(), "GetProject", null, errorXML);
                        retCode = this.ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                return retCode;
            }
            catch (Exception exp)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_GETPROJECTFAILED", this.GetType().ToString(), "GetProject", exp, null);
                retCode = ALEngineError.PrepareExceptionXML(exp);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, retCode);

                retCode = ALEngineErrorObj.ErrorCollectionXML;

                ProcessOutputXML = null;
                return retCode;
            }
        }

        /// <summary>
        /// Reads the package definition named PROJECT PACKAGE and returns it with every
        /// WORKFLOWPROCESS whose CURRENTVERSION is No removed, so callers only see current project
        /// types.
        /// </summary>
        public string GetProjectTypes(out string ProjectTypeList)
        {
            string errorXML = null;
            string retCode = null;
            Welbeza.Framework.ProcessManagerInterfaceClass objPMI;
            string PackageDefinitionName = null;

            //Added for catching DB error XML
            StringReader stringReaderObj = null;
            XPathDocument xpathDocObj = null;
            XmlDocument xmlDocumentObj = null;
            XPathNavigator xnavObj1 = null;
            XPathNavigator xnavObj2 = null;
            XPathNodeIterator xNavIter = null;

            try
            {
                // Assigned before the call because it is passed by ref below.
                ProjectTypeList = null;

                PackageDefinitionName = "PROJECT PACKAGE";

                objPMI = new Welbeza.Framework.ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
                errorXML = objPMI.GetPackageDefinitionByName(PackageDefinitionName, ref ProjectTypeList);

                if (errorXML == null)
                {
                    // An XmlDocument is loaded here, rather than an XPathDocument, because
                    // DeleteSelf needs an editable navigator and an XPathDocument navigator is
                    // read-only.
                    xmlDocumentObj = new XmlDocument();
                    xmlDocumentObj.LoadXml(ProjectTypeList);
                    xnavObj1 = xmlDocumentObj.CreateNavigator();

                    // After each DeleteSelf the query runs again and the loop continues on the new
                    // iterator, so it never advances an iterator whose nodes were just changed.
                    // Example: with three old versions the query runs four times, deleting one
                    // node per pass, and the fourth query finds none.
                    xNavIter = xnavObj1.Select("PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS/WORKFLOWPROCESS[CURRENTVERSION='No']");
                    while (xNavIter.MoveNext())
                    {
                        xnavObj2 = xNavIter.Current;
                        xnavObj2.DeleteSelf();
                        xNavIter = xnavObj1.Select("PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS/WORKFLOWPROCESS[CURRENTVERSION='No']");
                    }

                    // The filtered document is serialized back into the out parameter.
                    ProjectTypeList = xmlDocumentObj.OuterXml;
                }
                else
                {
                    stringReaderObj = new StringReader(errorXML);
                    xpathDocObj = new XPathDocument(stringReaderObj);
                    xnavObj1 = xpathDocObj.CreateNavigator();

                    // Uses the same error mapping as GetProject, with PACKAGEDEFINITION_NOT_FOUND
                    // giving PROJECTTYPESNOTFOUND. On this path ProjectTypeList keeps whatever the
                    // call wrote.
                    xnavObj2 = xnavObj1.SelectSingleNode("ERROR/ERRORCODE");
                    if (xnavObj2 != null)
                    {
                        if (xnavObj2.Value.ToUpper() == "PACKAGEDEFINITION_NOT_FOUND")
                        {
                            this.ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_PROJECTTYPESNOTFOUND", this.GetType().ToString(), "GetProjectTypes", null, errorXML);
                            retCode = this.ALEngineErrorObj.ErrorCollectionXML;
                        }
                        else
                        {
                            this.ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_GETPROJECTTYPESFAILED", this.GetType().ToString(), "GetProjectTypes", null, errorXML);
                            retCode = this.ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        this.ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_GETPROJECTTYPESFAILED", this.GetType().ToString(), "GetProjectTypes", null, errorXML);
                        retCode = this.ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                return retCode;
            }
            catch (Exception exp)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_GETPROJECTTYPESFAILED", this.GetType().ToString(), "GetProjectTypes", exp, null);
                retCode = ALEngineError.PrepareExceptionXML(exp);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, retCode);

                retCode = ALEngineErrorObj.ErrorCollectionXML;

                ProjectTypeList = null;

                return retCode;
            }
        }

        /// <summary>
        /// Fetches one process definition of a package. PackageDefinitionID must parse as an
        /// unsigned 64-bit number, while ProcessDefinitionID is passed as text. Error XML from the
        /// call is wrapped as GETPROJECTTYPEFAILED without inspecting its code.
        /// </summary>
        public string GetProjectType(string PackageDefinitionID, string ProcessDefinitionID, out string ProjectTypeXML)
        {
            string errorXML = null;
            string retCode = null;
            Welbeza.Framework.ProcessManagerInterfaceClass objPMI;

            try
            {
                objPMI = new Welbeza.Framework.ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);

                errorXML = objPMI.GetProcessDefinitionByID(Convert.ToUInt64(PackageDefinitionID), ProcessDefinitionID, out ProjectTypeXML);

                if (errorXML != null)
                {
                    this.ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_GETPROJECTTYPEFAILED", this.GetType().ToString(), "GetProjectType", null, errorXML);
                    retCode = this.ALEngineErrorObj.ErrorCollectionXML;
                }
                return retCode;
            }
            catch (Exception exp)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_GETPROJECTTYPEFAILED", this.GetType().ToString(), "GetProjectType", exp, null);
                retCode = ALEngineError.PrepareExceptionXML(exp);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, retCode);

                retCode = ALEngineErrorObj.ErrorCollectionXML;

                // Assigned here because a throw from the conversion leaves the out parameter
                // unassigned, and C# requires it to be set before returning.
                ProjectTypeXML = null;
                return retCode;
            }
        }




        /// <summary>
        /// Returns the DELIVERABLE PACKAGE definition as received. Unlike GetProjectTypes, it keeps
        /// non-current WORKFLOWPROCESS versions and does not look at the error code.
        /// </summary>
        public string GetDeliverableTypes(out string DeliverableTypeList)
        {
            string errorXML = null;
            string retCode = null;
            Welbeza.Framework.ProcessManagerInterfaceClass objPMI;
            string PackageDefinitionName = null;

            try
            {
                DeliverableTypeList = null;
                PackageDefinitionName = "DELIVERABLE PACKAGE";
                objPMI = new Welbeza.Framework.ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
                errorXML = objPMI.GetPackageDefinitionByName(PackageDefinitionName, ref DeliverableTypeList);

                if (errorXML != null)
                {
                    this.ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETDELIVERABLETYPESFAILED", this.GetType().ToString(), "GetDeliverableTypes", null, errorXML);
                    retCode = this.ALEngineErrorObj.ErrorCollectionXML;
                }
                return retCode;
            }
            catch (Exception exp)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETDELIVERABLETYPESFAILED", this.GetType().ToString(), "GetDeliverableTypes", exp, null);
                retCode = ALEngineError.PrepareExceptionXML(exp);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, retCode);

                retCode = ALEngineErrorObj.ErrorCollectionXML;

                DeliverableTypeList = null;
                return retCode;
            }
        }

        /// <summary>
        /// Reads activity data for DeliverableID through GetActivity, with attribute and
        /// association filters passed through as in GetProject. DeliverableID must parse as an
        /// unsigned 64-bit number, or the catch block returns DELIVERABLEACTIVITIESFAILED with
        /// OutputXML null.
        /// </summary>
        public string GetDeliverableActivities(string DeliverableID, string AttributesXML, string AssociationXML, out string OutputXML)
        {
            string errorXML = null;
            string retCode = null;
            Welbeza.Framework.ProcessManagerInterfaceClass objPMI;

            try
            {
                OutputXML = null;

                objPMI = new Welbeza.Framework.ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);

                errorXML = objPMI.GetActivity(Convert.ToUInt64(DeliverableID), AssociationXML, AttributesXML, out OutputXML);

                if (errorXML != null)
                {
                    this.ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETDELIVERABLEACTIVITIESFAILED", this.GetType().ToString(), "GetDeliverableActivities", null, errorXML);
                    retCode = this.ALEngineErrorObj.ErrorCollectionXML;
                }
                return retCode;
            }
            catch (Exception exp)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETDELIVERABLEACTIVITIESFAILED", this.GetType().ToString(), "GetDeliverableActivities", exp, null);
                retCode = ALEngineError.PrepareExceptionXML(exp);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, retCode);

                retCode = ALEngineErrorObj.ErrorCollectionXML;

                OutputXML = null;
                return retCode;
            }
        }

        /// <summary>
        /// Saves a changed project from InputXML through UpdateProcess. When CalculateTimeLineFlag
        /// is set, it then recalculates the timeline in the way chosen by TimeLineEvent. For
        /// predecessor events, the activities that become first to start are looked up from the
        /// transitions being disassociated before the update runs. An UpdateProcess failure is
        /// recorded, but the method still reads the project id and runs the timeline. InputXML is
        /// passed by ref, so any rewrite by the calls reaches the caller.
        /// </summary>
        public string UpdateProject(bool CalculateTimeLineFlag,MWB_TimeLineEvents TimeLineEvent, ref string InputXML)
        {
            string strReturnCode = null;
            Welbeza.Framework.ProcessManagerInterfaceClass objPMI;
            Welbeza.ActivityInfo objActInfo = null;
            List<Welbeza.ActivityInfo> objActInfoList = null;
            XPathDocument xpathDocument = null;
            XPathNavigator xPathNavigator;
            XPathNavigator xPathNavigator1;
            StringReader stringReaderObj = null;

            string _strProjectID = null;
            string _strLastModifiedDateTime = null;
            DateTime _dtFromDate, _dtToDate;

            StringBuilder strBuilder = null;
            string sOutputXML = null;
            string strOutputXML = null;

            Welbeza.Framework.OMInterface objOM = null;
            StringReader stringActivityReaderObj2 = null;
            XPathDocument xpathActivityDocumentObj2 = null;
            XPathNavigator xpathActivityNavigatorObj2 = null;
            XPathNodeIterator xpath1;
            XPathNavigator xpath2;
            XPathNodeIterator xIterator;
            DateTime _activityDueDate = new DateTime();

            int _iFrom_Day = 1, _iFrom_Month = 1, _iFrom_Year = 1;
            int _iHour = 0, _iMinutes = 0, _iSeconds = 0;
            DateTime _dtPred;
            DateTime _dtProc;
            string _strActivityIDs;
            StringBuilder stringBuilder = null;


            try
            {
                objPMI = new Welbeza.Framework.ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
                objActInfoList = new List<ActivityInfo>();


                _dtFromDate = DateTime.Now;
                _dtToDate = DateTime.Now;

                stringBuilder = new StringBuilder(50);

                #region Process DisassociatedTransitions
                objOM = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                stringReaderObj = new StringReader(InputXML);
                xpathDocument = new XPathDocument(stringReaderObj);
                xPathNavigator1 = xpathDocument.CreateNavigator();
                // Collects the text of every PROCESS_TRANSITION marked DISASSOCIATE='TRUE'
                // anywhere in the input. These are the ids of the transitions being unlinked,
                // built into a comma-separated list.
                xpath1 = xPathNavigator1.Select("descendant::PROCESS_TRANSITION[@DISASSOCIATE = 'TRUE']");

                // Query Transitions which are going to be deleted
                foreach (XPathNavigator DisAssTransitionID in xpath1)
                {
                    stringBuilder.Append(DisAssTransitionID.Value + ",");
                }

                // Drops the trailing comma. Example: transitions 11 and 12 give '11,12,', which
                // becomes '11,12'. With no such transition the builder stays empty.
                if (stringBuilder.Length > 1)
                {
                    stringBuilder = stringBuilder.Remove(stringBuilder.Length - 1, 1);
                }

                // The first STARTDATE in the input sets the timeline start. It must hold DAY,
                // MONTH, YEAR, HOUR, MINUTE and SECOND, and a missing child or an invalid date
                // throws into the catch block. Without STARTDATE the current time is used.
                xpath2 = xPathNavigator1.SelectSingleNode("descendant::STARTDATE");
                if (xpath2 != null)
                {
                    _iFrom_Day = Convert.ToInt32(xpath2.SelectSingleNode("DAY").Value);
                    _iFrom_Year = Convert.ToInt32(xpath2.SelectSingleNode("YEAR").Value);
                    _iFrom_Month = Convert.ToInt32(xpath2.SelectSingleNode("MONTH").Value);

                    _iHour = Convert.ToInt32(xpath2.SelectSingleNode("HOUR").Value);
                    _iMinutes = Convert.ToInt32(xpath2.SelectSingleNode("MINUTE").Value);
                    _iSeconds = Convert.ToInt32(xpath2.SelectSingleNode("SECOND").Value);

                    _dtFromDate = new DateTime(_iFrom_Year, _iFrom_Month, _iFrom_Day, _iHour, _iMinutes, _iSeconds);
                }
                else
                {
                    _dtFromDate = DateTime.Now;
                }

                strBuilder = new StringBuilder(50);  // This should contain all the activity ids for which INITIALSETCOMPLETE is to be executed.

                // Check for TimeLineEvent: If TimelineEvent is AddPredecessor or PredecessorRemoved then copy to strBuffer Activity Id's which become first ones i.e. which become avaliable.

                if (TimeLineEvent == MWB_TimeLineEvents.AddPredecessor || TimeLineEvent == MWB_TimeLineEvents.PredecessorRemoved)
                {
                    // Prepare Search XML to View Transitions
                    strOutputXML = GetSearchXMLForDeletedTransition(stringBuilder.ToString());     // GetActivitysFromDisassociatedTransition

                    // This search runs before UpdateProcess, while the transitions marked for
                    // disassociation are still in place, so their target activities can still be
                    // found.
                    if (!string.IsNullOrEmpty(strOutputXML))
                    {
                        // search for transitions
                        strOutputXML = objOM.GetHierarchialData(strOutputXML, ref sOutputXML);
                        // Only a null or empty return counts as success. On a search error
                        // strBuilder stays empty, and xpath2 still points at the input STARTDATE.
                        if (string.IsNullOrEmpty(strOutputXML))
                        {
                            stringActivityReaderObj2 = new StringReader(sOutputXML);
                            xpathActivityDocumentObj2 = new XPathDocument(stringActivityReaderObj2);
                            xpathActivityNavigatorObj2 = xpathActivityDocumentObj2.CreateNavigator();

                            // Target activity ids of the disassociated transitions are added to
                            // strBuilder. For AddPredecessor the loop stops after the first id,
                            // while PredecessorRemoved keeps all of them.
                            xIterator = xpathActivityNavigatorObj2.Select("TRANSITIONCOLLECTION/TRANSITION/TOACTIVITY/ACTIVITY/ACTIVITYID");
                            foreach (XPathNavigator activityIdNode in xIterator)
                            {
                                strBuilder.Append(activityIdNode.Value + ",");
                                if (TimeLineEvent == MWB_TimeLineEvents.AddPredecessor) // Only the first one is required
                                {
                                    break;
                                }
                            }
                            if (strBuilder.Length > 1)
                            {
                                strBuilder = strBuilder.Remove(strBuilder.Length - 1, 1);
                            }

                            // xpath2 = getting transition startate
                            xpath2 = xpathActivityNavigatorObj2.SelectSingleNode("descendant::WORKFLOWPROCESS/STARTDATE");
                        }
                    }
                }


                #endregion  // "Process DisassociatedTransitions"


                // Update Transaction
                strOutputXML = objPMI.UpdateProcess(false, true, ref InputXML);
                // An update error is recorded but does not end the method; it still reads the
                // project id and may run the timeline.
                if (!string.IsNullOrEmpty(strOutputXML))
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_UPDATEPROJECTFAILED", this.GetType().ToString(), "UpdateProject", null, strOutputXML);
                    strReturnCode = ALEngineErrorObj.ErrorCollectionXML;
                }


                // get the id
                stringReaderObj = new StringReader(InputXML);
                xpathDocument = new XPathDocument(stringReaderObj);
                xPathNavigator = xpathDocument.CreateNavigator();
                // InputXML is parsed again because UpdateProcess takes it by ref and may have
                // rewritten it. The root must be WORKFLOWPROCESS with a WORKFLOWPROCESSID child,
                // or the null navigator throws into the catch block.
                xPathNavigator1 = xPathNavigator.SelectSingleNode("WORKFLOWPROCESS");


                _strProjectID = xPathNavigator1.SelectSingleNode("WORKFLOWPROCESSID").Value;

                // Calculate TimeLine if CalculateTimeLine flag is true
                if (CalculateTimeLineFlag == true)
                {
                    // strOutputXML is shared. The check after the switch sees its last value: the
                    // timeline result when a case called one, and otherwise the UpdateProcess
                    // result. Events without a case here leave the timeline as it is.
                    switch (TimeLineEvent)
                    {
                        // Add 1st Transiton or Add Sequential Transition
                        case MWB_TimeLineEvents.AddFirstAfterTransition:

                            // Only the first TOACTIVITY of the updated input is used as the
                            // activity to start. The year-1 date equals DateTime.MinValue.
                            xPathNavigator = xPathNavigator1.SelectSingleNode("PROCESS_TRANSITION/TRANSITION/TOACTIVITY");
                            if (xPathNavigator != null)
                            {
                                objActInfo = new ActivityInfo(xPathNavigator.Value, "1");  //INITIALSETCOMPLETE
                                objActInfoList.Add(objActInfo);
                            }
                            _dtFromDate = new DateTime(1, 1, 1);

                            strOutputXML = objPMI.CalculateTimeLine_Ex(_strProjectID, _dtFromDate, objActInfoList, ref InputXML, ref _strLastModifiedDateTime, ref _activityDueDate);
                            break;

                        case MWB_TimeLineEvents.AddPredecessor:

                            if (xpath2 != null && xpath2.HasChildren)
                            {
                                _dtPred = new DateTime(Convert.ToInt32(xpath2.SelectSingleNode("YEAR").Value), Convert.ToInt32(xpath2.SelectSingleNode("MONTH").Value), Convert.ToInt32(xpath2.SelectSingleNode("DAY").Value));
                            }
                            else
                            {
                                _dtPred = new DateTime(1, 1, 1);
                            }


                            _dtProc = DateTime.Today;


                            _strActivityIDs = strBuilder.ToString();

                            // When the lookup found no activity id, this case does nothing, and
                            // strOutputXML keeps the UpdateProcess result.
                            if (!string.IsNullOrEmpty(_strActivityIDs))
                            {
                                // Prepare Search Predecessor Transition
                                strOutputXML = GetSearchXMLForTransitionsOfProcess(_strProjectID);

                                if (!string.IsNullOrEmpty(strOutputXML))
                                {
                                    // search for transitions
                                    strOutputXML = objOM.GetHierarchialData(strOutputXML, ref sOutputXML);
                                    // Here only null counts as success. Any other result is
                                    // returned at once as the raw search output, without being
                                    // added to ALEngineErrorObj.
                                    if (strOutputXML == null)
                                    {
                                        // GetMaxDueFromPredecessors takes the process's
                                        // transitions and the chosen activity id and returns the
                                        // date compared below. It also sets _dtToDate, which
                                        // becomes the start when that date lies after today.
                                        _dtProc = GetMaxDueFromPredecessors(sOutputXML, _strActivityIDs, out _dtToDate);
                                    }
                                    else
                                    {
                                        return strOutputXML;
                                    }
                                }

                                // Start rule: a date before today starts now, a date after today
                                // starts at _dtToDate, and exactly today keeps the year-1 value.
                                // Example: two days ago gives now, and next week gives _dtToDate.
                                // When the search XML is empty, _dtProc stays today, so the year-1
                                // value is used.
                                _dtFromDate = new DateTime(1, 1, 1);
                                if (_dtProc < DateTime.Today)
                                {
                                    _dtFromDate = DateTime.Now;
                                }
                                else if (_dtProc > DateTime.Today)
                                {
                                    _dtFromDate = _dtToDate;
                                }


                                // The ActivityInfo carries the chosen start date, and the same
                                // date is passed as the timeline start.
                                objActInfo = new ActivityInfo(_strActivityIDs, "1", _dtFromDate);  //INITIALSETCOMPLETE
                                objActInfoList.Add(objActInfo);

                                strOutputXML = objPMI.CalculateTimeLine_Ex(_strProjectID, _dtFromDate, objActInfoList, ref InputXML, ref _strLastModifiedDateTime, ref _activityDueDate);
                            }
                            break;
                        case MWB_TimeLineEvents.AddParallelTransition:

                            // Every TOACTIVITY in the updated input is added as an activity to
                            // start, not only the first as in AddFirstAfterTransition.
                            xIterator = xPathNavigator1.Select("PROCESS_TRANSITION/TRANSITION/TOACTIVITY");
                            while (xIterator.MoveNext())
                            {
                                xPathNavigator = xIterator.Current;
                                objActInfo = new ActivityInfo(xPathNavigator.Value, "1");  //INITIALSETCOMPLETE

                                objActInfoList.Add(objActInfo);
                            }
                            _dtFromDate = new DateTime(1, 1, 1);

                            strOutputXML = objPMI.CalculateTimeLine_Ex(_strProjectID, _dtFromDate, objActInfoList, ref InputXML, ref _strLastModifiedDateTime, ref _activityDueDate);
                            break;
                        case MWB_TimeLineEvents.Reschedule:

                            // Uses the input STARTDATE, or now when none was given, with
                            // NewCalculateTimeLine, which takes neither InputXML nor an activity
                            // list.
                            strOutputXML = objPMI.NewCalculateTimeLine(_strProjectID, _dtFromDate, out _strLastModifiedDateTime, out _activityDueDate);

                            break;

                        case MWB_TimeLineEvents.PredecessorRemoved:
                            // deleted transitions: get first commencable activities

                            _strActivityIDs = strBuilder.ToString();
                            // Each id in strBuilder becomes an ActivityInfo carrying the input
                            // start date, while the timeline call itself gets the year-1 value.
                            // With no ids, Split returns one empty string, so a single
                            // ActivityInfo with an empty id is added.
                            foreach (string iter in _strActivityIDs.Split(','))
                            {
                                objActInfo = new ActivityInfo(iter, "1", _dtFromDate); //  INITIALSETCOMPLETE, StartDate
                                objActInfoList.Add(objActInfo);
                            }

                            _dtFromDate = new DateTime(1, 1, 1);

                            strOutputXML = objPMI.CalculateTimeLine_Ex(_strProjectID, _dtFromDate, objActInfoList, ref InputXML, ref _strLastModifiedDateTime, ref _activityDueDate);
                            break;

                    }

                }
                // A non-null timeline or update result is appended as UPDATEPROJECTFAILED, and the
                // collected error XML is returned. A null result means no error was reported.
                if (strOutputXML != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_UPDATEPROJECTFAILED", this.GetType().ToString(), "UpdateProject", null, strOutputXML);
                    strReturnCode = ALEngineErrorObj.ErrorCollectionXML;
                }
                return strReturnCode;
            }
            catch (Exception exp)
            {
                // Exceptions from parsing, date building or id conversion end here. The exception
                // XML goes to the trace log, and the collected engine error XML is returned.
                ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_UPDATEPROJECTFAILED", this.GetType().ToString(), "UpdateProject", exp, null);
                strReturnCode = ALEngineError.PrepareExceptionXML(exp);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strReturnCode);

                strReturnCode = ALEngineErrorObj.ErrorCollectionXML;
                return strReturnCode;
            }

        }
    }
}
