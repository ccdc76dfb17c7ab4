/*
 * Reacts to status changes of workflow processes and activities by running follow-up work for each
 * transition. ProcessStatusModified loads one process and its related data in a single GetProcess
 * call. It then branches on category, previous status and new status to transfer assets,
 * recalculate percent done, start media jobs, stamp notifications and rewrite review details or
 * the end activity's start mode. ActivityStatusModified does the same kind of branching for
 * activity instances and ends with one notification. The helpers build FACET UPDATE requests for
 * OMInterface.Execute, format user names, build email link URLs and wrap NotificationHelper and
 * NotificationEngine. Error XML returned by a call is logged through LogErrorEvent, while
 * exceptions propagate to the caller.
 */
using System;
using System.Text;

using System.Xml;
using System.Xml.XPath;

using Welbeza;







namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : Welbeza.ALBaseEngine
    {



        /// <summary>
        /// Handles a process status change. All status and category comparisons are upper-cased, so
        /// they ignore case. A category, previous status or new status that matches no case does
        /// nothing. str_ExtraInfo carries the user for category-head notifications and is ignored
        /// when empty. str_WorkflowProcessID must parse as an unsigned 64-bit number, or
        /// Convert.ToUInt64 throws before any work is done.
        /// </summary>
        private void ProcessStatusModified(string str_WorkflowProcessID, string str_PrevStatus, string str_NewStatus, string str_PackageDefID, string str_ProcessDefID, string str_ExtraInfo)
        {
            System.Text.StringBuilder strBld_InputXml = null;

            string str_ErrorXML = null;
            
            System.Xml.XPath.XPathDocument xpDoc = null;
            System.Xml.XPath.XPathNavigator ProcessNav = null;


            System.Xml.XPath.XPathNavigator xpNav_Activity = null;
            System.Xml.XPath.XPathNavigator xpNav_Initiator = null;

            string WorkflowCategory = null;
            string WorkflowSubCategory = null;
            string strCemmonActivityID = null;

            string strAction = null;

            string strSendNotificationErr = null;

            string strInputXML = null;
            string strOutputXML = null;
            // One ProcessManagerInterfaceClass instance serves every process-manager call in this
            // method: GetProcess, asset transfer, percent done, media jobs and FLV generation.
            Framework.ProcessManagerInterfaceClass obj_PM = null;

            string strProcessInputXml = null;

            try
            {
                strBld_InputXml = new System.Text.StringBuilder();

                obj_PM = new Framework.ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);



                // Requests only the process ID field of the process itself. The association XML
                // built next adds the related records.
                strInputXML = "<WORKFLOWPROCESS><WORKFLOWPROCESSID/></WORKFLOWPROCESS>";

                #region Preparing Input XML

                // Each relation named here is read later from the same output. The category and
                // subcategory drive the switches. SUBFLOWACTIVITY and TASKINITIATOR gate the asset
                // transfer. FINISHMODE is read by UpdateEndActivityStartMode. The review details
                // are walked by UpdateProcessReviewDetails.
                strBld_InputXml.Append("<ASSOCIATION>                                                        \r\n                                                <WORKFLOWPROCESS_WORKFLOWINFORMATION Type='RELATION'>\r\n                                                    <WORKFLOWCATEGORY/>\r\n                                                    <WORKFLOWSUBCATEGORY/>\t\r\n                                                    <SELECTEDCOMPONENTS/>\r\n                                                </WORKFLOWPROCESS_WORKFLOWINFORMATION>\r\n                                                <SUBFLOWACTIVITY Type='RELATION'>\r\n                                                    <SUBFLOWACTIVITYID/>                                                    \r\n                                                </SUBFLOWACTIVITY>\r\n                                                <PROCESS_INFORMATION Type='RELATION'>\r\n                                                    <FINISHMODE />\r\n                                                </PROCESS_INFORMATION>\r\n                                                <WORKFLOWPROCESS_PROCESSREVIEWDETAILS Type='RELATION'>\r\n                                                    <REVIEWFILEID/>\r\n                                                    <REVIEWSTATUS />\r\n                                                    <STATUS />\r\n                                                </WORKFLOWPROCESS_PROCESSREVIEWDETAILS>\r\n                                                <TASKINITIATOR Type='RELATION'>\r\n                                                    <USERID/>\r\n                                                </TASKINITIATOR>\r\n                                            </ASSOCIATION>");



                // select the additional elements to be populated in the instance of workflowprocess object
                // The additional elements are selected to prevent the extra trips to the database.

                obj_PM.GetProcess(Convert.ToUInt64(str_WorkflowProcessID), strBld_InputXml.ToString(), strInputXML, ref strOutputXML);



                #endregion


                #region Getting Values from the Output XML

                // str_ErrorXML has not been assigned before this point, so this block runs after
                // every GetProcess call.
                if (str_ErrorXML == null)
                {

                    // The output XML is parsed once, and the same navigator is handed to the
                    // helper methods so they need no second fetch.
                    xpDoc = new XPathDocument(new System.IO.StringReader(strOutputXML));
                    ProcessNav = xpDoc.CreateNavigator();

                    // The output must contain WORKFLOWINFORMATION with both category fields. If
                    // either node is absent, SelectSingleNode returns null and reading .Value
                    // throws NullReferenceException.
                    WorkflowCategory = ProcessNav.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWCATEGORY").Value;
                    WorkflowSubCategory = ProcessNav.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").Value;

                    // Both navigators may be null when the process has no subflow activity or no
                    // initiator. They are checked before use.
                    xpNav_Activity = ProcessNav.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY");
                    xpNav_Initiator = ProcessNav.SelectSingleNode("WORKFLOWPROCESS/TASKINITIATOR/USER");


                    switch (WorkflowCategory.ToUpper())
                    {

                        case "TASK":



                            // For tasks, only transitions out of NEW, DRAFT, SUBMISSION IN
                            // PROGRESS and ACTIVE have side effects.
                            switch (str_PrevStatus.ToUpper())
                            {

                                case "NEW":
                                case "DRAFT":
                                case "SUBMISSION IN PROGRESS":


                                    switch (str_NewStatus.ToUpper())
                                    {

                                        // Every activation from these states sets SUBMIT_TASK,
                                        // which is stamped after the switch. Only the ASSIGNMENT
                                        // subcategory also transfers assets.
                                        case "ACTIVE":

                                            strAction = "SUBMIT_TASK";



                                            if (WorkflowSubCategory.ToUpper() == "ASSIGNMENT" && xpNav_Activity != null)
                                            {
                                                strCemmonActivityID = xpNav_Activity.SelectSingleNode("ACTIVITYID").Value;



                                                // The asset transfer needs a non-empty activity ID
                                                // and an initiator with a non-empty USERID.
                                                // Otherwise it is skipped and str_ErrorXML stays
                                                // null, so nothing is logged.
                                                if (!string.IsNullOrEmpty(strCemmonActivityID) && xpNav_Initiator != null && !string.IsNullOrEmpty(xpNav_Initiator.SelectSingleNode("USERID").Value))
                                                {
                                                    str_ErrorXML = obj_PM.TransferAssetsOnInitialisation(strCemmonActivityID, str_NewStatus);
                                                }

                                                // A non-empty return from
                                                // TransferAssetsOnInitialisation is treated as error
                                                // XML.
                                                if (!string.IsNullOrEmpty(str_ErrorXML))
                                                {
                                                    // This XML only describes the failing transition for
                                                    // the log entry written at the end of the method.
                                                    strProcessInputXml = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + str_WorkflowProcessID + "</WORKFLOWPROCESSID>\r\n                                                                                         <PREVSTATUS>" + str_PrevStatus + "</PREVSTATUS><NEWSTATUS>" + str_NewStatus + "</NEWSTATUS><SUBFLOWACTIVITYID>" + strCemmonActivityID + "</SUBFLOWACTIVITYID></WORKFLOWPROCESS>";
                                                }
                                            }

                                            break;

                                        case "CANCELLED":


                                            // A task cancelled before activation still changes its
                                            // parent's progress. The parent's percent done is
                                            // recalculated for ROUTE and MULTI-FILEROUTE tasks.
                                            if (WorkflowSubCategory.ToUpper() == "ROUTE" || WorkflowSubCategory.ToUpper() == "MULTI-FILEROUTE")
                                            {
                                                obj_PM.CalculatePercentDoneForParent(str_WorkflowProcessID, true);
                                            }

                                            break;

                                        case "SUBMISSION IN PROGRESS":

                                            // This guard lets only NEW or DRAFT → SUBMISSION IN
                                            // PROGRESS start a job. A repeated SUBMISSION IN
                                            // PROGRESS → SUBMISSION IN PROGRESS is ignored.
                                            if (str_PrevStatus.ToUpper() != "SUBMISSION IN PROGRESS")
                                            {
                                                if (WorkflowSubCategory.ToUpper() == "ROUTE")
                                                {
                                                    // ROUTE tasks get a media processor job, and
                                                    // MULTI-FILEROUTE tasks get FLV generation instead.
                                                    // Other subcategories get neither.
                                                    obj_PM.CreateMediaProcessorJob(str_WorkflowProcessID);
                                                }
                                                else if (WorkflowSubCategory.ToUpper() == "MULTI-FILEROUTE")
                                                {
                                                    obj_PM.GenerateFLVs(str_WorkflowProcessID, null);
                                                }
                                            }

                                            break;


                                    }

                                    break;


                                // For active tasks, COMPLETED sets TASK_COMPLETED. CANCELLED sends
                                // a cancel notification and a category-head notification. No
                                // action is stamped for CANCELLED.
                                case "ACTIVE":


                                    switch (str_NewStatus.ToUpper())
                                    {
                                        case "COMPLETED":

                                            strAction = "TASK_COMPLETED";

                                            break;

                                        case "CANCELLED":


                                            if (WorkflowSubCategory.ToUpper() == "ROUTE" || WorkflowSubCategory.ToUpper() == "MULTI-FILEROUTE")
                                            {
                                                // The returned string is kept and later parsed by
                                                // UpdateEndActivityStartMode as a
                                                // WORKFLOWPROCESSCOLLECTION document, not just
                                                // checked for errors.
                                                strSendNotificationErr = SendCancelNotificationForTask(str_WorkflowProcessID, str_PackageDefID, str_ProcessDefID);
                                            }

                                            // while dropping back tasks, a notification is stamped to the user
                                            // who dropped them back. This user is passed in the extraInfo parameter.

                                            if (!string.IsNullOrEmpty(str_ExtraInfo))
                                            {
                                                StampNotificationToCategoryHeadForTask(str_WorkflowProcessID, str_ExtraInfo);
                                            }

                                            break;


                                    }



                                    // This runs after the inner switch for both ACTIVE → COMPLETED
                                    // and ACTIVE → CANCELLED, whatever the subcategory.
                                    if (str_NewStatus.ToUpper() == "COMPLETED" || str_NewStatus.ToUpper() == "CANCELLED")
                                    {
                                        // Updateing selectedcomponents xml for Create Content and  Broadcast Route Audit Steps.
                                        UpdateSelectedComponentsXML(str_WorkflowProcessID, str_PackageDefID, str_ProcessDefID, ProcessNav);


                                        // Review details are touched only for MULTI-FILEROUTE.
                                        // Inside, only the CANCELLED status changes any rows.
                                        if (WorkflowSubCategory.ToUpper() == "MULTI-FILEROUTE")
                                        {
                                            UpdateProcessReviewDetails(str_WorkflowProcessID, ProcessNav, str_NewStatus);
                                        }
                                    }


                                    // The string is non-empty only after the ROUTE or
                                    // MULTI-FILEROUTE cancel notification above. For any other
                                    // path it is still null.
                                    if (!string.IsNullOrEmpty(strSendNotificationErr))
                                    {
                                        UpdateEndActivityStartMode(strSendNotificationErr, ProcessNav);
                                    }




                                    break;

                            }




                            // strAction is set only on activation (SUBMIT_TASK) or ACTIVE →
                            // COMPLETED (TASK_COMPLETED). For example, DRAFT → ACTIVE on a ROUTE
                            // task stamps SUBMIT_TASK with subcategory ROUTE.
                            if (!string.IsNullOrEmpty(strAction))
                            {
                                StampNotificationForTask(WorkflowSubCategory, str_WorkflowProcessID, str_PackageDefID, str_ProcessDefID, strAction);
                            }


                            break;

                        // Deliverables never set strAction. Their notifications are stamped
                        // directly inside each case.
                        case "DELIVERABLE":

                            switch (str_PrevStatus.ToUpper())
                            {

                                case "NEW":
                                case "DRAFT":


                                    switch (str_NewStatus.ToUpper())
                                    {
                                        // Closing a deliverable that never became active notifies
                                        // the category head only when a user was passed in
                                        // str_ExtraInfo.
                                        case "COMPLETED":
                                        case "CANCELLED":

                                            //Notification to be stamped when the save workflows is completed.

                                            if (!string.IsNullOrEmpty(str_ExtraInfo))
                                            {
                                                StampNotificationToCategoryHead("DELIVERABLE", str_WorkflowProcessID, str_ExtraInfo);
                                            }

                                            break;
                                    }


                                    break;


                                case "ACTIVE":

                                    switch (str_NewStatus.ToUpper())
                                    {

                                        // From ACTIVE, ONHOLD, COMPLETED and CANCELLED all notify
                                        // the category head when a user is given.
                                        case "ONHOLD":
                                        case "COMPLETED":
                                        case "CANCELLED":

                                            if (!string.IsNullOrEmpty(str_ExtraInfo))
                                            {
                                                StampNotificationToCategoryHead("DELIVERABLE", str_WorkflowProcessID, str_ExtraInfo);
                                            }

                                            // This notification is stamped for these three
                                            // statuses even when str_ExtraInfo is empty, and it
                                            // receives the upper-cased new status.
                                            StampNotificatonforDM(str_NewStatus.ToUpper(), str_WorkflowProcessID, str_PackageDefID, str_ProcessDefID);

                                            break;
                                    }

                                    break;


                            }

                            break;


                        // For projects, NEW → CANCELLED and ACTIVE → COMPLETED or CANCELLED stamp
                        // the brief notification. ACTIVE → ONHOLD notifies only the category head,
                        // and only when a user is given.
                        case "PROJECT":

                            switch (str_PrevStatus.ToUpper())
                            {
                                case "NEW":

                                    switch (str_NewStatus.ToUpper())
                                    {
                                        case "CANCELLED":

                                            StampNotificationForBriefForProject(str_WorkflowProcessID, str_ProcessDefID, str_NewStatus);

                                            break;

                                    }

                                    break;

                                case "ACTIVE":

                                    switch (str_NewStatus.ToUpper())
                                    {
                                        case "ONHOLD":

                                            if (!string.IsNullOrEmpty(str_ExtraInfo))
                                            {
                                                StampNotificationToCategoryHead("PROJECT", str_WorkflowProcessID, str_ExtraInfo);
                                            }

                                            break;

                                        case "COMPLETED":
                                        case "CANCELLED":

                                            StampNotificationForBriefForProject(str_WorkflowProcessID, str_ProcessDefID, str_NewStatus);

                                            break;

                                    }



                                    break;

                            }



                            break;


                    }

                }

                #endregion


                // Only the asset-transfer path can fill str_ErrorXML. strProcessInputXml is set in
                // the same branch, so the log always has its context.
                if (!string.IsNullOrEmpty(str_ErrorXML))
                {
                    LogErrorEvent("ProcessStatusModified", str_ErrorXML, strProcessInputXml);
                }






            }

            catch (Exception exp)
            {
                // Exceptions from parsing, XPath or any called service are passed on to the caller
                // unchanged in type.
                throw exp;
            }
        }

        /// <summary>
        /// Aligns the end activity's start mode with the process finish mode, but only when
        /// ProcessXML reports REVIEWSTATUS REJECTED. ProcessXML supplies the review status and the
        /// end activity. xpNav_Process supplies FINISHMODE from the ProcessStatusModified fetch.
        /// ProcessXML must be well-formed XML, or the XPathDocument constructor throws.
        /// </summary>
        private void UpdateEndActivityStartMode(string ProcessXML, System.Xml.XPath.XPathNavigator xpNav_Process)
        {
            System.Xml.XPath.XPathDocument xpDoc_Process = null;
            System.Xml.XPath.XPathNavigator xpNav_Process2 = null;
            System.Xml.XPath.XPathNavigator xpNav_EndActivity = null;

            string str_ReviewStatus = null;
            string str_FinishMode = null;
            string str_ActivityStartMode = null;

            System.Text.StringBuilder strBld_InputXml = null;
            Framework.OMInterface om = null;
            string strInputXML = null;

            xpDoc_Process = new XPathDocument(new System.IO.StringReader(ProcessXML));
            xpNav_Process2 = xpDoc_Process.CreateNavigator();

            // A missing REVIEWSTATUS leaves str_ReviewStatus null, and the method then does
            // nothing.
            if (xpNav_Process2.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/REVIEWSTATUS") != null)
            {

                str_ReviewStatus = xpNav_Process2.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/REVIEWSTATUS").Value;
            }

            if (!string.IsNullOrEmpty(str_ReviewStatus) && str_ReviewStatus.ToUpper() == "REJECTED")
            {

                // FINISHMODE comes from the PROCESS_INFORMATION relation requested by
                // ProcessStatusModified's association XML.
                if (xpNav_Process.SelectSingleNode("WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE") != null)
                {
                    str_FinishMode = xpNav_Process.SelectSingleNode("WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE").Value;

                }

                // The end activity is the ACTIVITY whose ENDACTIVITY text is exactly 'True'. This
                // XPath comparison is case-sensitive, unlike the ToUpper comparisons elsewhere.
                xpNav_EndActivity = xpNav_Process2.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY = 'True']/ACTIVITY_INFORMATION/ACTIVITYINFORMATION");

                if (xpNav_EndActivity != null)
                {

                    if (xpNav_EndActivity.SelectSingleNode("STARTMODE") != null)
                        str_ActivityStartMode = xpNav_EndActivity.SelectSingleNode("STARTMODE").Value;
                }

                //Here is the Change in Activity becomes completed, we will check the Process 
                // finishmode, if it differs then update the end Activity Startmode to the finishmode
                if (!string.IsNullOrEmpty(str_FinishMode) && !string.IsNullOrEmpty(str_ActivityStartMode) && (str_FinishMode.ToUpper() != str_ActivityStartMode.ToUpper()))
                {

                    // The capacity of 50 is only an initial size. The builder grows to fit the
                    // request.
                    strBld_InputXml = new System.Text.StringBuilder(50);

                    om = new Framework.OMInterface(UserID, Language, TenantName);


                    // A single FACET UPDATE operation on ACTIVITYINFORMATION inside a transaction.
                    // Both values pass through SecurityElement.Escape so characters such as < or &
                    // cannot break the XML. ACTIVITYINFORMATIONID must exist under the end
                    // activity node.
                    strBld_InputXml.Append("<INPUTXML>" + "\r\n" + "                                                <OPERATION>" + "\r\n" + "                                                    <OBJECTNAME>FACET</OBJECTNAME>" + "\r\n" + "                                                    <METHOD>UPDATE</METHOD>" + "\r\n" + "                                                    <PARAM Name='INPUTXML'>" + "\r\n" + "                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>" + "\r\n" + "                                                            <ACTIVITYINFORMATIONID>" + System.Security.SecurityElement.Escape(xpNav_EndActivity.SelectSingleNode("ACTIVITYINFORMATIONID").Value) + "</ACTIVITYINFORMATIONID>" + "\r\n" + "                                                            <STARTMODE>" + System.Security.SecurityElement.Escape(str_FinishMode) + "</STARTMODE>" + "\r\n" + "                                                        </ACTIVITYINFORMATION>" + "\r\n" + "                                                    </PARAM>" + "\r\n" + "                                                </OPERATION>" + "\r\n" + "                                                <TRANSACTION>TRUE</TRANSACTION>" + "\r\n" + "                                              </INPUTXML>");

                    strInputXML = strBld_InputXml.ToString();
                    // Execute takes the request by ref, and its returned content is not inspected
                    // here.
                    om.Execute(ref strInputXML);

                }

            }
        }

        /// <summary>
        /// Walks every PROCESSREVIEWDETAILS row of the already-fetched process. Rows are updated
        /// only when the new status is CANCELLED, so a COMPLETED process leaves review rows
        /// untouched.
        /// </summary>
        private void UpdateProcessReviewDetails(string str_WorkflowProcessID, System.Xml.XPath.XPathNavigator xpNav_Process, string str_NewStatus)
        {
            System.Xml.XPath.XPathNodeIterator xpNI_ProcessReviewDetails = null;

            xpNI_ProcessReviewDetails = xpNav_Process.Select("WORKFLOWPROCESS/WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS");

            while (xpNI_ProcessReviewDetails.MoveNext())
            {

                // The status test does not depend on the row, so for any status other than
                // CANCELLED the loop visits every row without effect.
                if (!string.IsNullOrEmpty(str_NewStatus) && str_NewStatus.ToUpper() == "CANCELLED")
                {
                    UpdateProcessReview(xpNI_ProcessReviewDetails.Current, str_NewStatus);
                }
            }

        }

        /// <summary>
        /// Writes the new status to one review row unless that row is already final. Each row gets
        /// its own OMInterface request and transaction.
        /// </summary>
        private void UpdateProcessReview(System.Xml.XPath.XPathNavigator xpNav_ProcessReviewDetails, string str_NewStatus)
        {
            Framework.OMInterface om = null;
            System.Text.StringBuilder strBld_ProcessReviewDetailsInputXml = null;
            string strProcessReviewDetailsInputXML = null;

            om = new Framework.OMInterface(UserID, Language, TenantName);
            strBld_ProcessReviewDetailsInputXml = new System.Text.StringBuilder(50);

            // Each review row must have a STATUS child. An empty STATUS is allowed and counts as
            // not final.
            string str_Status = xpNav_ProcessReviewDetails.SelectSingleNode("STATUS").Value;

            bool boolBuild = false;

            // Example: STATUS "" or "In Review" → updated to CANCELLED. STATUS "completed" or
            // "Cancelled" → skipped, because the comparison ignores case.
            if (string.IsNullOrEmpty(str_Status))
            {
                boolBuild = true;
            }
            else if (!string.IsNullOrEmpty(str_Status) && str_Status.ToUpper() != "COMPLETED" && str_Status.ToUpper() != "CANCELLED")
            {
                boolBuild = true;
            }

            if (boolBuild)
            {
                // The row is keyed by REVIEWFILEID, which must be present. Both values are escaped
                // before they go into the FACET UPDATE XML.
                strBld_ProcessReviewDetailsInputXml.Append("<INPUTXML>" + "\r\n" + "                                        <OPERATION>" + "\r\n" + "                                            <OBJECTNAME>FACET</OBJECTNAME>" + "\r\n" + "                                            <METHOD>UPDATE</METHOD>" + "\r\n" + "                                            <PARAM Name='INPUTXML'>" + "\r\n" + "                                                <PROCESSREVIEWDETAILS MODIFIED='TRUE'>" + "\r\n" + "                                                    <REVIEWFILEID>" + System.Security.SecurityElement.Escape(xpNav_ProcessReviewDetails.SelectSingleNode("REVIEWFILEID").Value) + "</REVIEWFILEID>" + "\r\n" + "                                                    <STATUS>" + System.Security.SecurityElement.Escape(str_NewStatus) + "</STATUS>" + "\r\n" + "                                                </PROCESSREVIEWDETAILS>" + "\r\n" + "                                            </PARAM>" + "\r\n" + "                                        </OPERATION>" + "\r\n" + "                                        <TRANSACTION>TRUE</TRANSACTION>" + "\r\n" + "                                      </INPUTXML>");


                strProcessReviewDetailsInputXML = strBld_ProcessReviewDetailsInputXml.ToString();
                om.Execute(ref strProcessReviewDetailsInputXML);
            }
        }


        /// <summary>
        /// Returns a display name built by ALCommon.FormatUserName from a USER element. The element
        /// can be a USER child of ParentNav or ParentNav itself.
        /// </summary>
        private string GetUserName(System.Xml.XPath.XPathNavigator ParentNav)
        {
            string str_OuterXML = null;
            string str_name = null;
            System.Xml.XPath.XPathNavigator NextNav = null;

            try
            {

                // A ParentNav that wraps a USER element yields that child. Otherwise ParentNav is
                // assumed to be the user node already.
                NextNav = ParentNav.SelectSingleNode("USER");
                if (NextNav != null)
                {
                    str_OuterXML = NextNav.OuterXml;
                }
                else
                {
                    str_OuterXML = ParentNav.OuterXml;
                }

                str_name = ALCommon.FormatUserName(str_OuterXML, TenantName, Language);

            }
            catch (Exception exe)
            {
                throw exe;
            }


            return str_name;
        }



        /// <summary>
        /// Reads the current user's profile file and formats the user's name from its whole XML.
        /// Returns null when the file does not exist.
        /// </summary>
        private string getLogedInUserName()
        {
            System.Text.StringBuilder strBld_FilePath = null;

            System.Xml.XPath.XPathDocument xpDoc = null;
            System.Xml.XPath.XPathNavigator objNav = null;

            string sLogedInUser = null;
            try
            {
                strBld_FilePath = new System.Text.StringBuilder();

                // Example: with TenantName "T1" and UserID 42, the path is <installation
                // dir>T1\Data\42\42.xml. No separator is added after the installation directory,
                // so its value must already end with one.
                strBld_FilePath.AppendFormat(@"{0}{1}\Data\{2}\{2}.xml", ALCommon.GetInstallationDir(), TenantName, UserID.ToString());
                if (System.IO.File.Exists(strBld_FilePath.ToString()))
                {

                    xpDoc = new XPathDocument(strBld_FilePath.ToString());
                    //To Get Navigation Object of Document
                    objNav = xpDoc.CreateNavigator();

                    //Get Login User Name
                    sLogedInUser = ALCommon.FormatUserName(objNav.OuterXml, TenantName, Language);
                }
            }

            catch (Exception e)
            {

                throw e;

            }


            return sLogedInUser;


        }

        //To Get Email Screen Url 
        private string GetEmailScreenURL(string SolutionName, string TaskID, string ScreenName, string ActivityID)
        {
            // Builds an email link to a task screen. The inner handler URL and its encrypted
            // parameters are carried inside the query string of the tenant's default.aspx.
            // ScreenName must be RESPONSE, READONLY or MANAGE_READONLY in any case. Any other
            // value, or null, leaves strSolutionParam null and throws NullReferenceException at
            // the Encrypt call.
            string strMode = null;
            string strProtocol = null;
            string strWebServer = null;
            System.Text.StringBuilder strSolutionURL = null;
            System.Text.StringBuilder strSolutionParam = null;
            System.Text.StringBuilder strURlQuerString = null;
            System.Text.StringBuilder strURL = null;

            try
            {
                strMode = "EMAIL";

                strProtocol = ALCommon.GetCommunicationProtocol();

                strWebServer = ALCommon.GetInternetAddress();



                strSolutionURL = new System.Text.StringBuilder();
                // This target page is passed unencrypted as SolutionPage. Only the parameters are
                // encrypted.
                strSolutionURL.AppendFormat("{0}{1}/{2}/{3}/ASPX/WorkBenchLinkHandler.ashx", strProtocol, strWebServer, TenantName, SolutionName);
                // RESPONSE opens the task in perform mode at step ActivityID. READONLY opens
                // manage mode with TaskReader=YES. MANAGE_READONLY opens plain manage mode.
                // ActivityID is used only for RESPONSE.
                if (ScreenName.ToUpper() == "RESPONSE")
                {

                    strSolutionParam = new System.Text.StringBuilder();
                    strSolutionParam.AppendFormat("Mode=PERFORM&SourceID={0}&SourceType=TASK&StepID={1}&PrevScreen=PERFORMLIST&FromEmail=Yes", TaskID, ActivityID);

                }

                else if (ScreenName.ToUpper() == "READONLY")
                {

                    strSolutionParam = new System.Text.StringBuilder();
                    strSolutionParam.AppendFormat("Mode=MANAGE&SourceID={0}&SourceType=TASK&TaskReader=YES&FromEmail=Yes", TaskID);
                }
                else if (ScreenName.ToUpper() == "MANAGE_READONLY")
                {

                    strSolutionParam = new System.Text.StringBuilder();
                    strSolutionParam.AppendFormat("Mode=MANAGE&SourceID={0}&SourceType=TASK&FromEmail=Yes", TaskID);
                }

                strURlQuerString = new System.Text.StringBuilder();

                // Encryption hides the inner parameter list, and its ampersands do not split the
                // outer query.
                strURlQuerString.AppendFormat("Language={0}&Mode={1}&SolutionPage={2}&Param={3}", Language, strMode, strSolutionURL, ALCommon.Encrypt(strSolutionParam.ToString()));


                strURL = new System.Text.StringBuilder();
                // The Replace that follows turns every & in the full URL into %26, including the
                // separators of the outer query. For example, Language=en&Mode=EMAIL becomes
                // Language=en%26Mode=EMAIL.
                strURL.AppendFormat("{0}{1}/{2}/default.aspx?{3}", strProtocol, strWebServer, TenantName, strURlQuerString.ToString());
                //To Replace Ampercentage characters with special characters(%26)
                strURL = strURL.Replace("&", "%26");





                return strURL.ToString();

            }

            catch (Exception e)
            {
                throw e;


            }



        }

        /// <summary>
        /// Created to StampNotification
        /// </summary>
        private string StampNotification(string str_UserID, string str_XSLTID, string str_SubjectXML, string str_MessageXML, string str_LinkName, string str_LinkUrl, Welbeza.EmailChannel obj_EmailChannel, string str_Descriminant)
        {
            // Builds a notification with NotificationHelper and stamps it through
            // NotificationEngine. The steps run in a fixed order: Init, subject, message, optional
            // link, email channel, XML generation, stamping. str_ErrorXml is overwritten at each
            // step, so only the result of the final StampNotification call is returned.
            Welbeza.NotificationHelper _obj_NotificationHelper = null;


            string str_NotificationXml = null;
            string str_ErrorXml = null;

            Welbeza.Services.Engines.NotificationEngine.NotificationEngine _NtfEngine = null;

            try
            {
                _obj_NotificationHelper = new Welbeza.NotificationHelper(UserID, SessionID, Language, TenantName);
                _obj_NotificationHelper.Init(str_XSLTID, str_UserID, str_Descriminant);
                str_ErrorXml = _obj_NotificationHelper.AddSubject(str_SubjectXML.ToString());
                str_ErrorXml = _obj_NotificationHelper.AddMessage(str_MessageXML.ToString());

                // The link is added only when both its name and URL are non-empty. Otherwise the
                // notification has no link.
                if (!string.IsNullOrEmpty(str_LinkName) && !string.IsNullOrEmpty(str_LinkUrl))
                {
                    str_ErrorXml = _obj_NotificationHelper.AddLink(str_LinkName, str_LinkUrl);
                }


                _obj_NotificationHelper.AddChannel(obj_EmailChannel);

                // The finished notification XML comes back through the ref parameter, and
                // str_NotificationXml is null until this call.
                str_ErrorXml = _obj_NotificationHelper.GetNotificationXML(ref str_NotificationXml);

                _NtfEngine = new Welbeza.Services.Engines.NotificationEngine.NotificationEngine(UserID, Language, TenantName);
                // The engine is created with this engine's UserID, Language and TenantName, not
                // with str_UserID.
                str_ErrorXml = _NtfEngine.StampNotification(str_NotificationXml);






                return str_ErrorXml;
            }
            catch (Exception exe)
            {
                throw exe;
            }

        }




        /// <summary>
        /// Created to trigger email on Activity status change
        /// </summary>
        /// <param name="str_InstanceID"></param>
        /// <param name="str_PrevStatus"></param>
        /// <param name="str_NewStatus"></param>
        /// <param name="str_PackageDefID"></param>
        /// <param name="str_ProcessDefID"></param>
        /// <param name="str_ActivityDefID"></param>

        private void ActivityStatusModified(string str_InstanceID, string str_PrevStatus, string str_NewStatus, string str_PackageDefID, string str_ProcessDefID, string str_ActivityDefID)
        {

            // Handles an activity instance status change. Progress, allocations and resources are
            // updated first, then at most one notification is sent for the chosen action. Status
            // comparisons ignore case. Transitions not listed do nothing and send nothing.
            string strAction = null;
            bool isChildProcessCompleted = false;
            string str_NotificationOutput = null;
            string str_ErrorXML = null;

            try
            {
                #region "common activities"

                switch (str_PrevStatus.ToUpper())
                    {
                    case "NEW":
                    case "DRAFT":

                        switch (str_NewStatus.ToUpper())
                        {
                            // Activation from NEW or DRAFT only chooses SUBMIT_ACTIVITY. No
                            // progress or resource work is done.
                            case "ACTIVE":

                                strAction = "SUBMIT_ACTIVITY";

                                break;
                            case "CANCELLED":

                                // Now we need to recalculate the Percentage Done for the parent process too, otherwise
                                // 100% parent processes will never get transitioned. The method CalculatePercentDoneForProcess
                                // calculates Percentage Done for the parent process.
                                CalculatePercentDoneForProcess(str_InstanceID, str_PrevStatus, ref isChildProcessCompleted);

                                // Allocations are deleted after the percent-done recalculation, so
                                // that recalculation runs first.
                                DeleteAllocations(str_InstanceID);
                                break;
                            case "AUTO_ACTIVE":

                                // The AUTO_ACTIVE path runs only the initiation check and sends no
                                // notification.
                                IsActivityInitiationValid(str_InstanceID);
                                break;

                        }
                        break;

                    case "ACTIVE":

                        switch (str_NewStatus.ToUpper())
                        {
                            case "COMPLETED":
                                // The recalculation sets isChildProcessCompleted through the ref
                                // parameter, and this flag decides whether a notification follows.
                                CalculatePercentDoneForProcess(str_InstanceID, str_PrevStatus, ref isChildProcessCompleted);
                                DeAllocateResource(str_InstanceID, "COMPLETED");

                                if (isChildProcessCompleted)
                                {
                                    //Notification APPROVAL_STEP_COMPLETED to be stamped only if the 
                                    //Workflow step is being skipped manually
                                    strAction = "APPROVAL_STEP_COMPLETED";
                                }

                                break;
                            case "CANCELLED":

                                // STEP_CANCELLED is always sent for ACTIVE → CANCELLED. The
                                // recalculation's flag is not read on this path.
                                strAction = "STEP_CANCELLED";

                                CalculatePercentDoneForProcess(str_InstanceID, str_PrevStatus, ref isChildProcessCompleted);

                                DeAllocateResource(str_InstanceID, "CANCELLED");

                                break;

                        }

                        break;
                    default:
                        break;

                }

                #endregion


                #region "send notification"

                // The notification output returned through the out parameter is not used further.
                // Only the returned error XML matters.
                if (!string.IsNullOrEmpty(strAction))
                {
                    str_ErrorXML = SendNotificationforActivity(str_InstanceID, str_PackageDefID, str_ProcessDefID, str_ActivityDefID, strAction, out str_NotificationOutput);
                }




                // Only a notification failure is logged here, with the activity instance ID as
                // context.
                if (!string.IsNullOrEmpty(str_ErrorXML))
                {
                    LogErrorEvent("ActivityStatusModified", str_ErrorXML, "Error Occured while sending Notification for ACTIVITY: " + str_InstanceID);
                }

                #endregion






            }
            catch (Exception exe)
            {
                throw exe;
            }

        }


    }
}
