/*
 * Builds the server update request for a deliverable whose tasks were edited, and links the
 * deliverable to its parent project. UpdateTasksForDeliverable reads the fixed task package
 * definition and then walks each task subprocess in the input XML. The package process type of
 * each task decides which XML is added to that task's WORKFLOWPROCESS update: route settings, or a
 * generated activity and transitions from PrepareActivityXMLForTI. A positive offset on a task
 * that directly follows the deliverable's start activity becomes a locked start date. Each task
 * update goes through an OperationQueue, and the OPERATION elements are joined to the
 * disassociation XML returned by AssoDeliverableWithProject. ToXPathLiteral quotes every value
 * placed into an XPath predicate here.
 */
#region USING_DIRECTIVES

using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Services.Engines.InfrastructureEngine;

#endregion

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {

        #region UpdateTasksForDeliverable
        /// <summary> 
        /// This method is Update() call performer for Deliverable object.
        /// This method used when tasks are added to Deliverable and stored on Server.
        /// This method Store tasks on Server. Also , set associateion of deliverable with project,
        /// and association between deliverable and tasks.
        /// </summary>
        /// <param name="InputXML">InputXML (Update XML)</param>
        /// <param name="ParentProjectID">ProjectID</param>
        /// <param name="ListOfPredecessors">List Of Predecessors</param>
        /// <param name="CalculateTimeLine">Calculate TimeLine</param>
        /// <param name="strA_SolutionConfig">Solution Config Data</param>
        /// <param name="OutPutXML">OutPutXML</param>
        /// <returns>Error string , if any error else null</returns>
        private string UpdateTasksForDeliverable(
            string InputXML,
            string ParentProjectID,
            string ListOfPredecessors,
            bool CalculateTimeLine,
            string[][] strA_SolutionConfig,
            ref string OutPutXML,
            out List<ActivityInfo> ActivityInfoList,
            out DateTime ProcessStartDate,
            out ulong ActivityID,
            out bool SetBaselineForDel)
        {

            DateTime oDateTime;
            ProcessManagerInterfaceClass oProcessManagerInterfaceClass = null;
            string strError = null;
            string strReturnValue = null;
            XmlDocument oXmlDocGetPackageDef = null;
            XmlDocument oXmlDocFinal = null;
            XmlDocument oXmlDocPkgDef = null;
            XmlNodeList oNdLstActivities = null;
            XmlNode oNdPkgProcess = null;
            XmlNode oNdProcess = null;
            XmlNode oNdDMANAGER = null;
            XmlNodeList originalDefinationNodeList = null;
            System.Text.StringBuilder buf = null;
            string strXMLToAppend = null;
            OperationQueue oOpQ = null;
            Operation oOp = null;
            StringBuilder strBuf = null;
            string strOutputXMLPkgDef = null;
            string strOutputXMLPkgDef_holder = null;
            // Every task process definition is looked up inside this one package, by process
            // definition ID.
            string strPackagename = "TASK PACKAGE";
            string strExpression = null;
            string strProcessType = null;
            string strLog_StartDate_Value = null;
            string strLog_EndDate_Value = null;
            string strDMUserLoginName = null;
            string strDMANAGER = null;
            string strResponseBreadCrumbs = null;
            // Defaults to "0" and is written into each task's CLAIMSREQ element. Only the route
            // branch can set it to a package value, and the other branches set it back to "0".
            string strRespBreadCrumbs = "0";
            InfrastructureEngineClass objInfrastructureEngineClass = null;
            string sProcessDefUniqueId = null;
            bool bSetOffsetFlag = false;
            XmlNode oNdOffset = null;
            bool bSingleOffset = false;
            long lngOffset = 0;
            bool bSetStartDateForProcess = false;
            XmlNode oNdSrcProcess = null;
            XmlNode oNdtransitions = null;
            string strSrcActivityID = null;
            XmlNode oNdActivityDetails = null;
            string strSrcActivityID_StartingActivity = null;
            XmlNode oNdStartDate = null;
            DateTime tkTaskDueDate = new DateTime();
            string strTempDate = null;
            XmlNode oNdStartActivityInfo = null;
            // Holds the ANNOTATIONMETHOD fragment inserted into WORKFLOWINFORMATION. Only the
            // route branch assigns it.
            string strAnnotationXML = "";
            string strDeliverableID = string.Empty;
            // All out parameters are assigned before the try block, as the language requires, so
            // every early return of error XML is legal.
            SetBaselineForDel = false;

            //Config Data --
            Hashtable htable_sol_config = null;

            ActivityInfoList = null;
            ProcessStartDate = new DateTime();
            ActivityID = 0;

            try
            {
                objInfrastructureEngineClass = new InfrastructureEngineClass(SessionID, UserID, Language, TenantName);
                oProcessManagerInterfaceClass = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);

                OMInterface objOMInterface_OTHER = new OMInterface(UserID, Language, TenantName);

                oXmlDocPkgDef = new XmlDocument();

                oXmlDocGetPackageDef = new XmlDocument();
                oXmlDocFinal = new XmlDocument();

                originalDefinationNodeList = null;
                strBuf = new StringBuilder();

                // Turns the solution config pairs into a lookup for GetRouteActivityInputXML. Each
                // inner array supplies the key at index 0 and the value at index 1. A repeated key
                // makes Hashtable.Add throw, and the catch below rethrows that exception.
                htable_sol_config = new Hashtable();
                if (strA_SolutionConfig.Length > 0)
                {
                    for (int i = 0; i < strA_SolutionConfig.Length; i++)
                    {
                        htable_sol_config.Add(strA_SolutionConfig[i][0], strA_SolutionConfig[i][1]);
                    }
                }

                // The call returns an error string and delivers the package definition XML through
                // the ref argument. A non-null result therefore means the lookup failed, so the
                // error is recorded and the collected error XML is returned before any task is
                // processed.
                strOutputXMLPkgDef = oProcessManagerInterfaceClass.GetPackageDefinitionByName(strPackagename, ref strOutputXMLPkgDef_holder);
                if (strOutputXMLPkgDef != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_TASKPACKGEDEFINITIONNOTFOUND", base.GetType().ToString(),
                        "CreateDeliverable", null, strOutputXMLPkgDef);

                    strReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                    return strReturnValue;
                }

                oXmlDocPkgDef.LoadXml(strOutputXMLPkgDef_holder);
                // PACKAGE_PROCESS holds one WORKFLOWPROCESS per task process definition. Each task
                // below is matched against it by ID.
                oNdPkgProcess = oXmlDocPkgDef.SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS");





                oXmlDocFinal.LoadXml(InputXML);
                // The root WORKFLOWPROCESSID is the deliverable's ID. It becomes the content of
                // each task's DELIVERABLE_TASK relation and is also passed to the project
                // association.
                strDeliverableID = oXmlDocFinal.DocumentElement.SelectSingleNode("WORKFLOWPROCESSID").InnerText;

                // The deliverable manager is optional. It is used only as the contributor for
                // tracking tasks generated by PrepareActivityXMLForTI.
                oNdDMANAGER = oXmlDocFinal.DocumentElement.SelectSingleNode("DELIVERABLEMANAGER");
                if (oNdDMANAGER != null)
                {
                    strDMANAGER = oNdDMANAGER.InnerText;
                }

                // Each task is a workflow process nested under a subflow activity of the
                // deliverable. When there are none, no operations are built, but the project
                // association still runs.
                oNdLstActivities = oXmlDocFinal.DocumentElement.SelectNodes("PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS");
                foreach (XmlNode oNdActivity in oNdLstActivities)
                {
                    // The flags, the start date fragment and the operation are reset for each
                    // task, so that every task yields its own OPERATION element.
                    bSetOffsetFlag = false;
                    bSingleOffset = false;
                    strLog_StartDate_Value = null;
                    oOp = null;
                    oOpQ = null;
                    oOp = new Operation("ENTITY", "UPDATEDATA");
                    oOpQ = new OperationQueue(true);

                    buf = null;
                    buf = new StringBuilder(500);
                    strExpression = oNdActivity.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;
                    // The task's process definition ID selects its definition from the package.
                    // ToXPathLiteral keeps quotes in the ID from breaking the predicate.
                    oNdProcess = oNdPkgProcess.SelectSingleNode("WORKFLOWPROCESS[WORKFLOWPROCESSID=" + ToXPathLiteral(strExpression) + "]");

                    // A new value from the TaskUniqueID series is drawn for every task, whatever
                    // its process type. A failure stops the whole update and returns error XML.
                    strError = objInfrastructureEngineClass.GetNextIDInSeries("TaskUniqueID_Series", ref sProcessDefUniqueId);
                    if (!string.IsNullOrEmpty(strError))
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETTASKUNIQUEIDSEIRESFAILED",
                        base.GetType().ToString(), "CreateDeliverable", null, strError);
                        strReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                        return strReturnValue;
                    }

                    if (oNdProcess != null)
                    {
                        // A task whose definition is not in the package gets type "NONE" and takes
                        // the default branch. A matched definition must carry the ProcessType
                        // attribute with a VALUE child.
                        strProcessType = oNdProcess.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ProcessType']").SelectSingleNode("VALUE").InnerText;
                    }
                    else
                    {
                        strProcessType = "NONE";
                    }

                    switch (strProcessType.ToUpper())
                    {
                        case "ROUTE":
                        case "MULTI-FILEROUTE":
                            {
                                // GetRouteMethod returns the route method login name and reports
                                // through the ref flag whether a start date must be set. That
                                // start date XML is built only when the solution config has at
                                // least one entry.
                                strDMUserLoginName = GetRouteMethod(oNdProcess.CreateNavigator(), ref bSetStartDateForProcess);
                                if (bSetStartDateForProcess && strA_SolutionConfig.Length > 0 && strA_SolutionConfig[0].Length > 0)
                                {
                                    strLog_StartDate_Value = GetRouteActivityInputXML(oNdActivity, htable_sol_config);
                                }

                                strAnnotationXML = "<ANNOTATIONMETHOD>" + this.GetAnnotationSettings() + "</ANNOTATIONMETHOD>";
                                // ClaimsReq is optional. When it is absent, strRespBreadCrumbs
                                // keeps whatever value it already holds.
                                if (oNdProcess.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ClaimsReq']") != null)
                                    strRespBreadCrumbs = oNdProcess.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ClaimsReq']").SelectSingleNode("VALUE").InnerText;

                            }
                            break;

                        case "TRACKING":
                            // For tracking tasks, ResponseBreadCrumbs defaults to "0" when the
                            // package does not define it. The true argument makes
                            // PrepareActivityXMLForTI add the deliverable manager as contributor.
                            if (oNdProcess.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ResponseBreadCrumbs']") != null)
                            {
                                strResponseBreadCrumbs = oNdProcess.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ResponseBreadCrumbs']").SelectSingleNode("VALUE").InnerText;
                            }
                            else
                            {
                                strResponseBreadCrumbs = "0";
                            }
                            // The two out values are the new activity XML and the transition XML.
                            // They are appended after the WORKFLOWPROCESS header further below.
                            PrepareActivityXMLForTI(oNdActivity, true, strDMANAGER, strResponseBreadCrumbs, out strLog_StartDate_Value, out strLog_EndDate_Value);
                            strRespBreadCrumbs = "0";
                            break;

                        case "DISCUSSION":
                            // Discussion tasks follow the tracking path, but pass false, so no
                            // contributor relations are generated.
                            if (oNdProcess.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ResponseBreadCrumbs']") != null)
                            {
                                strResponseBreadCrumbs = oNdProcess.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ResponseBreadCrumbs']").SelectSingleNode("VALUE").InnerText;
                            }
                            else
                            {
                                strResponseBreadCrumbs = "0";
                            }
                            PrepareActivityXMLForTI(oNdActivity, false, strDMANAGER, strResponseBreadCrumbs, out strLog_StartDate_Value, out strLog_EndDate_Value);
                            strRespBreadCrumbs = "0";
                            break;

                        default:
                            // Types with no special handling get route method "NONE" and no claims
                            // requirement.
                            strDMUserLoginName = "NONE";
                            strRespBreadCrumbs = "0";
                            break;
                    }

                    // Reads the optional Offset attribute in days. Only a positive value counts,
                    // and it is increased by one: an Offset of 3 becomes 4 before conversion. A
                    // value that is not numeric makes Convert.ToInt64 throw.
                    oNdOffset = oNdProcess != null ? oNdProcess.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='Offset']") : null;
                    if (oNdOffset != null)
                    {
                        oNdOffset = oNdOffset.SelectSingleNode("VALUE");
                        if (oNdOffset != null)
                        {
                            if (!string.IsNullOrEmpty(oNdOffset.InnerText))
                            {
                                lngOffset = System.Convert.ToInt64(oNdOffset.InnerText);
                                if (lngOffset > 0)
                                {
                                    bSingleOffset = true;
                                    lngOffset = lngOffset + 1;
                                }
                            }
                        }
                    }

                    if (bSingleOffset)
                    {
                        // The task WORKFLOWPROCESS sits under SUBFLOWACTIVITY, which sits under
                        // ACTIVITY. Two ParentNode steps therefore reach the deliverable activity
                        // that contains this task, and its ID is read here.
                        oNdSrcProcess = oNdActivity.ParentNode.ParentNode.SelectSingleNode("ACTIVITYID");
                        if (oNdSrcProcess != null)
                        {
                            strSrcActivityID = oNdSrcProcess.InnerText;

                            //strSrcActivityID --> this activity is origin of process --> get its transition
                            // Get Details of Activity for process starting from...
                            oNdActivityDetails = oXmlDocFinal.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY='True']/ACTIVITYID");
                            if (oNdActivityDetails != null)
                            {
                                strSrcActivityID_StartingActivity = oNdActivityDetails.InnerText;
                            }

                            // if not like this ... as it will be first task ...
                            // then dont have offset ... as it has start date ...
                            oNdtransitions = oXmlDocFinal.SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION[TOACTIVITY=" + ToXPathLiteral(strSrcActivityID) + " and FROMACTIVITY !=" + ToXPathLiteral(strSrcActivityID_StartingActivity) + "]");

                            if (oNdtransitions == null)
                            {
                                // Change Offset to startdate
                                bSetOffsetFlag = true;
                            }
                        }

                        if (bSetOffsetFlag)
                        {
                            // Deliverable Start Date
                            oNdStartDate = oXmlDocFinal.SelectSingleNode("WORKFLOWPROCESS/STARTDATE");
                            if (oNdStartDate != null)
                            {
                                // The deliverable start date is kept as separate YEAR, MONTH and
                                // DAY elements. The offset in days is converted to minutes, and
                                // GetDueDate adds it to that date to produce the task start date
                                // fragment.
                                oDateTime = new DateTime(System.Convert.ToInt32(oNdStartDate.SelectSingleNode("YEAR").InnerText),
                                    System.Convert.ToInt32(oNdStartDate.SelectSingleNode("MONTH").InnerText),
                                    System.Convert.ToInt32(oNdStartDate.SelectSingleNode("DAY").InnerText));

                                lngOffset = oProcessManagerInterfaceClass.ConvertDaysToMinutes(lngOffset);

                                // Add Offset to it...
                                oProcessManagerInterfaceClass.GetDueDate(oDateTime, lngOffset.ToString(), ref tkTaskDueDate);
                                strTempDate = "<STARTDATE>" +
                                                "<YEAR>" + tkTaskDueDate.Year + "</YEAR>" +
                                                "<MONTH>" + tkTaskDueDate.Month + "</MONTH>" +
                                                "<DAY>" + tkTaskDueDate.Day + "</DAY>" +
                                              "</STARTDATE>";
                            }
                        }
                    }


                    // The template fills {0} with the escaped task ID, {1} with the type, {2} with
                    // the route method, {3} with the escaped deliverable ID, {4} with the new
                    // unique ID, {5} with the annotation XML and {6} with the claims value. The
                    // $AL$STARTDATE$AL$ marker is later replaced with the computed date or
                    // removed.
                    buf.AppendFormat("<WORKFLOWPROCESS MODIFIED='TRUE'>" +
                                                        "<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>" +
                                                        "<WORKFLOWPROCESSUNIQUEID>{4}</WORKFLOWPROCESSUNIQUEID>" +
                                                        "$AL$STARTDATE$AL$" +
                                                        "<WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'>" +
                                                            "<WORKFLOWINFORMATION>" +
                                                                "<WORKFLOWCATEGORY>TASK</WORKFLOWCATEGORY>" +
                                                                "<WORKFLOWSUBCATEGORY>{1}</WORKFLOWSUBCATEGORY>" +
                                                                "<ROUTEMETHOD>{2}</ROUTEMETHOD>" +
                                                                "<CLAIMSREQ>{6}</CLAIMSREQ>" +
                                                                "{5}" +
                                                            "</WORKFLOWINFORMATION>" +
                                                        "</WORKFLOWPROCESS_WORKFLOWINFORMATION>" +
                                                        "<DELIVERABLE_TASK TYPE='RELATION' PARENTID='TRUE'>{3}</DELIVERABLE_TASK>",
                                                        System.Security.SecurityElement.Escape(oNdActivity.SelectSingleNode("WORKFLOWPROCESSID").InnerText), strProcessType, strDMUserLoginName,
                                                        System.Security.SecurityElement.Escape(strDeliverableID), sProcessDefUniqueId, strAnnotationXML, strRespBreadCrumbs);

                    if (strProcessType.ToUpper() == "TRACKING" ||
                        strProcessType.ToUpper() == "DISCUSSION")
                    {
                        // Tracking and discussion XML is added only when PrepareActivityXMLForTI
                        // produced both parts. The new activity and the modified end activity go
                        // inside one PROCESS_ACTIVITY relation, and the transitions follow it.
                        if (strLog_StartDate_Value != null && strLog_EndDate_Value != null)
                        {
                            buf.Append("<PROCESS_ACTIVITY TYPE='RELATION'>" + strLog_StartDate_Value + "</PROCESS_ACTIVITY>");
                            buf.Append(strLog_EndDate_Value);
                            // NO NEED TO DO DATE COMPUTATION - AS WORKFLOWPROCESS --> CONTAINS PROCESS_INFO -- > THERE ALREADY EXISTS CALCULATED START DATE
                            strLog_StartDate_Value = null;
                            strLog_EndDate_Value = null;
                        }
                    }
                    else if (strProcessType.ToUpper() == "ROUTE" ||
                        strProcessType.ToUpper() == "MULTI-FILEROUTE")
                    {
                        // For route tasks, any start date XML from GetRouteActivityInputXML is
                        // appended unchanged.
                        if (!string.IsNullOrEmpty(strLog_StartDate_Value))
                        {
                            buf.Append(strLog_StartDate_Value);
                        }
                    }

                    if (strProcessType.ToUpper() == "ROUTE" ||
                        strProcessType.ToUpper() == "MULTI-FILEROUTE")
                    {
                        // Route tasks always update their process info, when it exists, to notify
                        // on response. The start date is locked there as well when the offset
                        // became a fixed date.
                        oNdStartActivityInfo = oNdActivity.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID");
                        if (oNdStartActivityInfo != null)
                        {
                            buf.Append(
                                "<PROCESS_INFORMATION TYPE='RELATION'>" +
                                                          "<WORKFLOWPROCESSINFO MODIFIED='TRUE'>" +
			                                                    "<WORKFLOWPROCESSINFOID>" + System.Security.SecurityElement.Escape(oNdStartActivityInfo.InnerText) + "</WORKFLOWPROCESSINFOID>    " +
			                                                    "<NOTIFYONRESPONSE>1</NOTIFYONRESPONSE>");
                            if (bSetOffsetFlag)
                            {
                                buf.Append("<STARTDATELOCKED>1</STARTDATELOCKED>");
                            }
                            buf.Append("</WORKFLOWPROCESSINFO>" +
                                                       "</PROCESS_INFORMATION>");
                        }
                    }
                    else
                    {
                        // Non-route tasks update their process info only to lock the start date,
                        // and only when the offset became a fixed date.
                        if (bSetOffsetFlag)
                        {
                            oNdStartActivityInfo = oNdActivity.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID");
                            if (oNdStartActivityInfo != null)
                            {
                                buf.Append(
                                    "<PROCESS_INFORMATION TYPE='RELATION'>" +
                                                              "<WORKFLOWPROCESSINFO MODIFIED='TRUE'>" +
			                                                "<WORKFLOWPROCESSINFOID>" + System.Security.SecurityElement.Escape(oNdStartActivityInfo.InnerText) + "</WORKFLOWPROCESSINFOID>    " +
                                                            "<STARTDATELOCKED>1</STARTDATELOCKED>" +
                                                            "</WORKFLOWPROCESSINFO>" +
                                                       "</PROCESS_INFORMATION>");
                            }
                        }
                    }

                    if (bSetOffsetFlag)
                    {
                        // This ID belongs to the containing deliverable activity, not to the task.
                        // It is used in the SUBFLOWACTIVITY update below.
                        oNdStartActivityInfo = oNdActivity.ParentNode.ParentNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID");

                        //insert new StartDate node
                        buf = buf.Replace("$AL$STARTDATE$AL$", strTempDate);

                        // The same computed start date is also written to the containing
                        // deliverable activity, and its start date is locked there too. This keeps
                        // the activity and its task subprocess consistent.
                        buf.Append("<SUBFLOWACTIVITY TYPE='RELATION'>" +
                                                      "<ACTIVITY MODIFIED='TRUE'>" +
                                                        "<ACTIVITYID>" + System.Security.SecurityElement.Escape(strSrcActivityID) + "</ACTIVITYID>    " +
                                                        strTempDate +
                                                            "<ACTIVITY_INFORMATION TYPE='RELATION'>" +
                                                              "<ACTIVITYINFORMATION MODIFIED='TRUE'>" +
			                                                        "<ACTIVITYINFORMATIONID>" + System.Security.SecurityElement.Escape(oNdStartActivityInfo.InnerText) + "</ACTIVITYINFORMATIONID>    " +
                                                                    "<STARTDATELOCKED>1</STARTDATELOCKED>" +
                                                              "</ACTIVITYINFORMATION>" +
                                                           "</ACTIVITY_INFORMATION>" +
                                                      "</ACTIVITY>                                                        " +
                                                   "</SUBFLOWACTIVITY>");
                    }
                    else
                    {
                        // Without a fixed start date, the marker is removed so that the
                        // WORKFLOWPROCESS element carries no STARTDATE.
                        buf = buf.Replace("$AL$STARTDATE$AL$", "");
                    }

                    buf.Append("</WORKFLOWPROCESS>");

                    strXMLToAppend = buf.ToString();
                    oOp.AddParameter("INPUTXML", strXMLToAppend);
                    oOpQ.AddOperation(oOp);

                    // The queue is serialized to get the OPERATION element in the framework's
                    // format. Only the OPERATION children under INPUTXML are collected, so the
                    // final output is a plain run of OPERATION elements, one per task.
                    strOutputXMLPkgDef = oOpQ.Xml;
                    oXmlDocGetPackageDef.LoadXml(strOutputXMLPkgDef);
                    originalDefinationNodeList = oXmlDocGetPackageDef.SelectNodes("INPUTXML/OPERATION");

                    foreach (XmlNode oNd in originalDefinationNodeList)
                    {
                        strBuf.Append(oNd.OuterXml);
                    }
                }

                strOutputXMLPkgDef = strBuf.ToString();


                //Config data needed by AssoDeliverableWithProject
                for (int i = 0; i <= strA_SolutionConfig.GetUpperBound(0); i++)
                {
                    if (strA_SolutionConfig[i][0].ToUpper() == "CALCULATEANDSHOWBASELINE" && strA_SolutionConfig[i][1].ToUpper() == "YES")
                    {
                        SetBaselineForDel = true;
                        break;
                    }

                }




                //Call AssoDeliverableWithProject method to get Process from project.
                string strNDisAssociate = null;

                // AssoDeliverableWithProject receives InputXML by reference and fills the
                // remaining out parameters. Its disassociation XML is appended after the task
                // operations only when it reports no error.
                strError = AssoDeliverableWithProject(
                                    ref InputXML,
                                    ParentProjectID,
                                    strDeliverableID,
                                    ListOfPredecessors,
                                    CalculateTimeLine,
                                    out strNDisAssociate,
                                    out ActivityInfoList,
                                    out ProcessStartDate,
                                    out ActivityID);

                if (string.IsNullOrEmpty(strError))
                {
                    OutPutXML = strOutputXMLPkgDef + strNDisAssociate;
                }
                else
                {
                    // On association failure the task operations are discarded, and the error
                    // collection XML becomes the return value.
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_ASSOCIATION_FAILED", base.GetType().ToString(),
                        "UpdateTasksForDeliverable", null, strError);

                    strReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                }

                return strReturnValue;
            }
            catch (Exception exc)
            {
                // Unexpected exceptions are not turned into error XML. They are passed on to the
                // caller.
                throw exc;
            }
        }

        /// <summary>
        /// Builds the XML that inserts one new manual task activity between a tracking or
        /// discussion process's start and end activities. str_Activity holds the new activity and
        /// an update moving the end activity one sequence position later. str_Transition removes
        /// any direct start-to-end transition and adds start-to-new and new-to-end transitions. The
        /// process must contain exactly addressable start and end activities and a
        /// PROCESS_TRANSITION node.
        /// </summary>
        private void PrepareActivityXMLForTI(XmlNode ProcessNode, bool bool_AddActCont_rel, string str_DMID, string str_RespBreadCrumbs, out string str_Activity, out string str_Transition)
        {
            StringBuilder buf = null;
            StringBuilder sb_Transition = null;
            StringBuilder strBuf_Trans = null;
            XmlNode oNd_Start_Act = null;
            XmlNode oNdLstTransitions = null;
            XmlNode oNd_End_Act = null;
            XmlNode oNdLstTrans = null;
            string strSequenceNumber = null;
            int iActivitySequenceNumber = 0;
            string strActiveDestActivityID = null;
            string strProcessName = null;
            string strDuration = null;
            ulong lngActivityID = 0;
            ProcessManagerInterfaceClass oPMInf = null;
            // Both definition IDs default to "0" when the process info does not supply them.
            string strPackageDefinitionID = "0";
            string strProcessDefinitionID = "0";
            XmlNode oXmlNd_ActInfo = null;
            XmlNode oXmlNd_ActInfo1 = null;
            XmlNode oGraphicsNode = null;


            try
            {
                // The new activity's ID is taken from the shared unique ID source. The same value
                // is used as the activity ID and as the endpoint of both new transitions.
                Welbeza.UniqueID.Read(ref lngActivityID);

                buf = new StringBuilder(250);
                strBuf_Trans = new StringBuilder(250);
                str_Transition = null;
                oPMInf = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);


                if (ProcessNode != null)
                {
                    if (ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID") != null)
                        strProcessDefinitionID = ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;

                    if (ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID") != null)
                        strPackageDefinitionID = ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID").InnerText;
                }
                //EXTRACT END-ACTIVITY SEQUENCE NUMBER...
                oNdLstTransitions = ProcessNode.SelectSingleNode("PROCESS_TRANSITION");
                // The new activity takes the end activity's current sequence number, and the end
                // activity moves up by one. With an end sequence of 3, the new activity gets 3 and
                // the end activity is updated to 4.
                oNd_End_Act = ProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='True']");
                if (oNd_End_Act != null)
                {
                    strSequenceNumber = oNd_End_Act.SelectSingleNode("SEQUENCENUMBER").InnerText;
                    if (strSequenceNumber != null)
                    {
                        iActivitySequenceNumber = System.Convert.ToInt32(strSequenceNumber);
                    }
                    iActivitySequenceNumber++;
                    strActiveDestActivityID = oNd_End_Act.SelectSingleNode("ACTIVITYID").InnerText;
                }

                strProcessName = ProcessNode.SelectSingleNode("PROCESSNAME").InnerText;

                // The new activity's duration is the largest DURATION among the middle activities,
                // those neither start nor end. Durations 2, 5 and 3 give 5. An activity lacking
                // either flag's text is not matched, because comparing an empty node-set is false.
                XmlNodeList acts = ProcessNode.SelectNodes("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()!='True' and STARTACTIVITY/text()!='True']");
                if (acts.Count > 0)
                {
                    long duration;
                    long maxDuration = 0;
                    foreach (XmlNode activity in acts)
                    {
                        duration = System.Convert.ToInt64(activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").InnerText);
                        maxDuration = Math.Max(duration, maxDuration);
                    }
                    strDuration = System.Convert.ToString(maxDuration);
                }
                else
                {
                    // With no middle activities, the process-level DURATION is used instead.
                    strDuration = ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").InnerText;
                }

                // A detached ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION tree is built in
                // the process's document. It is never inserted, but it lets the new activity's
                // GRAPHICSINFO be found by the same relative path used for the start and end
                // activities when transition graphics are computed.
                oXmlNd_ActInfo = ProcessNode.OwnerDocument.CreateElement("ACTIVITY");
                oXmlNd_ActInfo1 = ProcessNode.OwnerDocument.CreateElement("ACTIVITY_INFORMATION");
                oGraphicsNode = ProcessNode.OwnerDocument.CreateElement("ACTIVITYINFORMATION");

                oGraphicsNode.InnerXml = oPMInf.GetActivityGraphicInformationNode(null, false, false);

                oXmlNd_ActInfo1.AppendChild(oGraphicsNode);
                oXmlNd_ActInfo.AppendChild(oXmlNd_ActInfo1);

                buf.Append("<ACTIVITY>" +
                                            "<ACTIVITYID>" + lngActivityID + "</ACTIVITYID>");
                buf.Append("<ACTIVITYTYPE>Implementation</ACTIVITYTYPE>" +
                                            "<IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE>" +
                                            "<STATUS>New</STATUS>");
                // The activity is named after the process, with the name trimmed and special
                // characters replaced by the shared helper.
                buf.Append("<ACTIVITYNAME>" + ALCommon.TrimAndReplaceSpecialChars(strProcessName) + "</ACTIVITYNAME>" +
                                            "<ENDACTIVITY>False</ENDACTIVITY>" +
                                            "<STARTACTIVITY>False</STARTACTIVITY>" +
                                            "<TASKTYPE>TaskManual</TASKTYPE>" +
                                            "<SEQUENCENUMBER>" + System.Security.SecurityElement.Escape(strSequenceNumber) + "</SEQUENCENUMBER>");

                buf.Append("<ACTIVITY_INFORMATION TYPE='RELATION'>" +
                                            "<ACTIVITYINFORMATION>" +
                                            "<STARTMODE>Automatic</STARTMODE>" +
                                            "<FINISHMODE>Manual</FINISHMODE>" +
                                            "<STARTDATELOCKED>0</STARTDATELOCKED>" +
                                            "<PERCENTDONE>0</PERCENTDONE>" +
                                            "<DURATION>" + System.Security.SecurityElement.Escape(strDuration) + "</DURATION>" +
                                            "<RESPONSEBREADCRUMBS>" + str_RespBreadCrumbs + "</RESPONSEBREADCRUMBS>" +
                                            "<PACKAGEDEFINITIONID>" + System.Security.SecurityElement.Escape(strPackageDefinitionID) + "</PACKAGEDEFINITIONID>" +
                                            "<PROCESSDEFINITIONID>" + System.Security.SecurityElement.Escape(strProcessDefinitionID) + "</PROCESSDEFINITIONID>" +
                                            "<ACTIVITYDEFINITIONID>0</ACTIVITYDEFINITIONID>" +
                                            oGraphicsNode.SelectSingleNode("GRAPHICSINFO").OuterXml);

                buf.Append("</ACTIVITYINFORMATION></ACTIVITY_INFORMATION>");

                // Only tracking tasks receive the deliverable manager as both contributor and
                // primary contributor.
                if (bool_AddActCont_rel)
                {
                    buf.AppendFormat("<ACTIVITY_CONTRIBUTOR TYPE='RELATION'>{0}</ACTIVITY_CONTRIBUTOR>",
                     System.Security.SecurityElement.Escape(str_DMID));
                    buf.AppendFormat("<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>{0}</ACTIVITY_PRIMARYCONTRIBUTOR>",
                    System.Security.SecurityElement.Escape(str_DMID));
                }

                // Every generated activity gets the same default performer type of eight hours,
                // marked as selected.
                buf.Append(
                    @"<ACTIVITY_PERFORMERTYPE TYPE='RELATION'>
		                                <PERFORMERTYPE>
			                            <TYPE>DEFAULT</TYPE>
			                            <COMMENTS></COMMENTS>
			                            <HOURS>8</HOURS>
			                            <ISSELECTED>1</ISSELECTED>
		                            </PERFORMERTYPE>
	                            </ACTIVITY_PERFORMERTYPE>");


                buf.Append("</ACTIVITY>");

                // A separate ACTIVITY element marked MODIFIED updates the existing end activity's
                // sequence number to the incremented value.
                buf.AppendFormat(@"<ACTIVITY MODIFIED='TRUE'>
                                            <ACTIVITYID>{0}</ACTIVITYID>
                                            <SEQUENCENUMBER>{1}</SEQUENCENUMBER>
                                           </ACTIVITY>",
                                            System.Security.SecurityElement.Escape(strActiveDestActivityID), iActivitySequenceNumber.ToString());


                str_Activity = buf.ToString();


                // EXTRACT START.SOURCE.TRANSITION ...
                oNd_Start_Act = ProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text()='True']");
                string strActiveSrcActivityID = oNd_Start_Act.SelectSingleNode("ACTIVITYID").InnerText;

                //Process --> Start TO END ---> DisAssociate
                sb_Transition = new StringBuilder(100);
                //Activity --> IN Between ACTIVITY ---> Add Activity AND two transition
                sb_Transition.AppendFormat("TRANSITION[FROMACTIVITY/text()={0} and TOACTIVITY/text()={1}]", ToXPathLiteral(strActiveSrcActivityID), ToXPathLiteral(strActiveDestActivityID));
                // If the process already links start straight to end, that transition is
                // disassociated by its TRANSITIONID, so the new activity is not bypassed.
                oNdLstTrans = oNdLstTransitions.SelectSingleNode(sb_Transition.ToString());
                if (oNdLstTrans != null)
                {
                    strBuf_Trans.AppendFormat("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" +
                                                "{0}</PROCESS_TRANSITION>",
                                                System.Security.SecurityElement.Escape(oNdLstTrans.SelectSingleNode("TRANSITIONID").InnerText));
                }


                // The PROCESS_TRANSITION relation opened here is closed after the second
                // transition below. Both new transitions therefore go in one relation, each with
                // graphics computed from its two endpoint activities.
                strBuf_Trans.AppendFormat("<PROCESS_TRANSITION TYPE='RELATION'><TRANSITION>" +
                                                    "<FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>" +
                                                    "<TOACTIVITY TYPE='RELATION'>{1}</TOACTIVITY>" +
                                                    "<GRAPHICSINFO>{2}</GRAPHICSINFO>" +
                                                "</TRANSITION>",
                                                System.Security.SecurityElement.Escape(strActiveSrcActivityID), lngActivityID,
                                                GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(
                                                                        oNd_Start_Act.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO"),
                                                                        oXmlNd_ActInfo.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO")));

                strBuf_Trans.AppendFormat("<TRANSITION>" +
                                                    "<FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>" +
                                                    "<TOACTIVITY TYPE='RELATION'>{1}</TOACTIVITY>" +
                                                    "<GRAPHICSINFO>{2}</GRAPHICSINFO>" +
                                                "</TRANSITION></PROCESS_TRANSITION>",
                                                lngActivityID, System.Security.SecurityElement.Escape(strActiveDestActivityID),
                                                GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(
                                                                        oXmlNd_ActInfo.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO"),
                                                                        oNd_End_Act.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO")));
                str_Transition = strBuf_Trans.ToString();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        /// <summary>
        /// Turns any string into an XPath 1.0 literal. Null gives an empty literal. A value without
        /// a single quote is wrapped in single quotes, and one without a double quote in double
        /// quotes. A value with both is split at each single quote into concat parts: a'b"c becomes
        /// concat('a',"'",'b"c').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null)
            {
                return "''";
            }
            if (value.IndexOf('\'') < 0)
            {
                return "'" + value + "'";
            }
            if (value.IndexOf('"') < 0)
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Builds a search request on WORKFLOWPROCESS filtered by a case-insensitive match on the
        /// escaped project ID. It reads the related BRIEFID through BRIEF_PROJECT, and the
        /// initiator's ID, names, login, email and status through the nested BRIEFINITIATOR
        /// relation. The session language, tenant and user are inserted into the SESSIONINFO
        /// attributes as they are.
        /// </summary>
        private string GetProjectBriefsSearchXML(string str_ProjectID)
        {
            StringBuilder buf = null;
            string strReturnValue;

            try
            {
                buf = new StringBuilder(1000);
                buf.Append(
                    "<SEARCH>" +
                    "<TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>" +
                    "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                    "<AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>" +
                    "<SESSIONINFO Language='" + Language + "' TenantName='" + TenantName + "' UserID='" + UserID + "'/>" +
                    "<TARGETENTITY>" +
                    "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                    "<FILTERLIST><FILTER><FILTERID>1</FILTERID>" +
                    "<EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>" +
                    "<OPERATOR>EQUALTO</OPERATOR>" +
                    "<EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_ProjectID) + "</EXPRESSIONVALUE>" +
                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                    "</FILTER></FILTERLIST>" +
                    @"<RELATIONSHIP NAME='BRIEF_PROJECT'><SELECTLIST>" +
                    "<EXPRESSION><FIELDNAME>BRIEFID</FIELDNAME>" +
                    "<ALIAS>BRIEFID</ALIAS></EXPRESSION>" +
                    "</SELECTLIST>" +
                    @"<RELATIONSHIP NAME='BRIEFINITIATOR'>" +
                    "<SELECTLIST>" +
                    "<EXPRESSION><FIELDNAME>USERID</FIELDNAME><ALIAS>USERID</ALIAS></EXPRESSION>" +
                    "<EXPRESSION><FIELDNAME>FIRSTNAME</FIELDNAME><ALIAS>FIRSTNAME</ALIAS></EXPRESSION>" +
                    "<EXPRESSION><FIELDNAME>MIDDLEINITIAL</FIELDNAME><ALIAS>MIDDLEINITIAL</ALIAS></EXPRESSION>" +
                    "<EXPRESSION><FIELDNAME>LASTNAME</FIELDNAME><ALIAS>LASTNAME</ALIAS></EXPRESSION>" +
                    "<EXPRESSION><FIELDNAME>LOGINNAME</FIELDNAME><ALIAS>LOGINNAME</ALIAS></EXPRESSION>" +
                    "<EXPRESSION><FIELDNAME>EMAILID</FIELDNAME><ALIAS>EMAILID</ALIAS></EXPRESSION>" +
		                        "<EXPRESSION><FIELDNAME>STATUS</FIELDNAME><ALIAS>STATUS</ALIAS></EXPRESSION>" +
                    "</SELECTLIST>" +
                    "</RELATIONSHIP>" +
                    "</RELATIONSHIP>" +
                    "</TARGETENTITY></SEARCH>");
                strReturnValue = buf.ToString();
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return strReturnValue;
        }




        #endregion UpdateTasksForDeliverable


    }
}
