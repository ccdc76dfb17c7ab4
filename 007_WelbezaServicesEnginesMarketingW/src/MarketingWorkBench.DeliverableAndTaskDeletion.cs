#region Using Directives
using System;
using System.Data;
using Welbeza.Framework;
using System.Collections;
using System.Resources;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using Welbeza.Diagnostic;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Text;
#endregion

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    /// <summary>
    /// Class to handle Marketing WorkBench Operations.
    /// </summary>
    public partial class MarketingWorkBench : ALBaseEngine
    {
        /// <summary>
        /// Function to Delete one or more Deliverables.
        /// </summary>
        /// <param name="ProjectID">Parent Project's ProcessID.</param>
        /// <param name="DeliverableIDs">Deliverable IDs to be deleted.</param>
        /// <returns>XML string either with WorkFlowProcessCollection node or with UpdateError.</returns>
        public string DeleteDeliverable(string ProjectID, string DeliverableIDs,out bool IsBriefUpdateRequired)
        {
            // DeleteDeliverable returns either ErrorCollectionXML or the result of
            // CheckIfLastDeliverableDeletedFromProject. oEndtime and the two timeline id strings
            // below only receive ref results from CalculateTimeLine_Ex, and nothing later in the
            // method reads them.
            DateTime oEndtime = new DateTime();
            DateTime oStarttime;
            ProcessManagerInterfaceClass objProcessManager = null;
            string[] arrDeliverableIds = null;
            string[] arrAttrib = null;
            string strProcExcIds, strRecIds, strProcExcIds1, strTaskAllIds;
            // The chained assignment starts all four id strings at null. strProcExcIds1 is filled
            // only by GetFinalActivityListForDelete and is later passed to
            // AddDeliverableParentActivities.
            strProcExcIds = strRecIds = strProcExcIds1 = strTaskAllIds = null;
            string strTimeLineProcIds = null, strTimeLineRecIds = null;
            string strErrorMsgKey = null;
            System.Text.StringBuilder sbSearchDeliverablesIds;
            Hashtable htTaskActivityIds;
            IDictionaryEnumerator ieTaskActEnumerator;
            List<ActivityInfo> oActivities = null;
            string searchstrXML = null;
            WelbezaSearch objSearch;
            string selectiontime = null;
            string strRequestXML = null;
            string strActivityInfoXML = null;
            System.Text.StringBuilder sbRequestXML = null;
            string oRequestsForNotification = null;
            string actIds = null;
            string rreqTaskActAllIds = null;
            XmlDocument reqDoc;
            XPathNodeIterator xpathIterator;
             // An out parameter must be assigned before any return, including the early returns
             // and the catch block. Only CheckIfLastDeliverableDeletedFromProject changes it, so
             // it is false on every early return and on the exception path.
             IsBriefUpdateRequired = false;
            try
            {

                // Later lines reassign this key, including from the returns of
                // getResourceRequests_FromProcessID and GetDeliverable. Each AppendError therefore
                // reports whatever value the key holds at that moment.
                strErrorMsgKey = "MWBENGINE_DELIVERABLE_DELETEDELIVERABLEFAILED";               
                // One ProcessManagerInterfaceClass instance serves every delete and the timeline
                // calculation in this call.
                objProcessManager = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);

                // This branch handles a plain list of deliverable ids. A "PA" anywhere in the
                // string, even in one entry, sends the call to the else branch, and so does a null
                // or empty string.
                if (!String.IsNullOrEmpty(DeliverableIDs) && !DeliverableIDs.Contains("PA"))
                {
                    objSearch = new WelbezaSearch(UserID, Language, TenantName);
                    // Any non-empty result is treated as a failure and used as the error detail,
                    // while an empty one lets deletion go ahead. selectiontime is filled here by
                    // ref and later passed on to DeleteActivitiesFromProcess.
                    searchstrXML = objSearch.GetDataUsingStoredProcedure("GET_ACTIVITY_ALLOCATIONLIST", GetParameterForStoredProcedure(DeliverableIDs, "DELIVERABLE"), ref selectiontime);
                    if (!String.IsNullOrEmpty(searchstrXML))
                    {
                        // On this error path the method returns the error XML at once, skipping
                        // the rolled-up status update and the last-deliverable check below.
                        ALEngineErrorObj.AppendError(strErrorMsgKey, this.GetType().ToString(), "DeleteDeliverable", null, searchstrXML);
                        searchstrXML = ALEngineErrorObj.ErrorCollectionXML;
                        return searchstrXML;
                    }
                    else
                    {

                        // Collect resource requests to notify category heads about the deletion
                        strErrorMsgKey = getResourceRequests_FromProcessID(DeliverableIDs, "DELIVERABLE", ref strRequestXML);
                        // When strRequestXML comes back empty, no collection is built and the
                        // notification after the delete is skipped.
                        if (!String.IsNullOrEmpty(strRequestXML))
                        {
                            reqDoc = new XmlDocument();
                            reqDoc.LoadXml(strRequestXML);
                            // This runs before DeleteActivitiesFromProcess, so the details of the
                            // deliverables are read while they still exist, and the notification
                            // can carry them.
                            sbRequestXML = new System.Text.StringBuilder(500);
                            sbRequestXML.Append("<WORKFLOWPROCESSCOLLECTION>");
                            // descendant:: finds DELIVERABLE elements at any depth, and several
                            // requests can name the same deliverable.
                            xpathIterator = reqDoc.CreateNavigator().Select("descendant::DELIVERABLE");
                            while (xpathIterator.MoveNext())
                            {
                                // actIds collects the ids already fetched as a comma list, and a
                                // later id is fetched only when Contains does not find it there.
                                // Example: DEL_WORKFLOWID values 10, 10, 25 give actIds "10,25"
                                // and two GetDeliverable calls.
                                if (string.IsNullOrEmpty(actIds))
                                {
                                    actIds = xpathIterator.Current.GetAttribute("DEL_WORKFLOWID", "");
                                    strProcExcIds = xpathIterator.Current.GetAttribute("DEL_WORKFLOWID", "");
                                    // The return of GetDeliverable replaces strErrorMsgKey, and
                                    // only its out XML goes into the collection.
                                    strErrorMsgKey = GetDeliverable(strProcExcIds, null, null, out strActivityInfoXML);
                                    sbRequestXML.Append(strActivityInfoXML);
                                }
                                else if (!actIds.Contains(xpathIterator.Current.GetAttribute("DEL_WORKFLOWID", "")))
                                {
                                    actIds += "," + xpathIterator.Current.GetAttribute("DEL_WORKFLOWID", "");
                                    strProcExcIds = xpathIterator.Current.GetAttribute("DEL_WORKFLOWID", "");
                                    strErrorMsgKey = GetDeliverable(strProcExcIds, null, null, out strActivityInfoXML);
                                    sbRequestXML.Append(strActivityInfoXML);
                                }
                            }
                            sbRequestXML.Append("</WORKFLOWPROCESSCOLLECTION>");
                        }

                        // true is passed here and in DeleteTask, where no timeline calculation
                        // follows. The else branch passes false and calls CalculateTimeLine_Ex
                        // itself afterwards.
                        searchstrXML = objProcessManager.DeleteActivitiesFromProcess(ProjectID, DeliverableIDs, true, selectiontime);
                        if (!String.IsNullOrEmpty(searchstrXML))
                        {
                            ALEngineErrorObj.AppendError(strErrorMsgKey, this.GetType().ToString(), "DeleteDeliverable", null, searchstrXML);
                            searchstrXML = ALEngineErrorObj.ErrorCollectionXML;
                        }
                        else
                        {
                                if (!String.IsNullOrEmpty(strRequestXML))
                                {
                                    // The notice goes out only after a successful delete, using
                                    // the request XML and the activity collection gathered before
                                    // it.
                                    StampResReqDeletionNotificationToCategoryHead("DELIVERABLE", strRequestXML, sbRequestXML.ToString());
                                }
                        }
                    }   
                }
                else
                {
                    // Each comma-separated entry is either a deliverable id or a task written as
                    // parent process id, "PA", task id.
                    arrDeliverableIds = DeliverableIDs.Split(',');
                    sbSearchDeliverablesIds = new StringBuilder(50);
                    htTaskActivityIds = new Hashtable();

                    // Splitting on the string "PA" with RemoveEmptyEntries turns "12PA34" into
                    // ["12", "34"].
                    arrAttrib = new string[] { "PA" };
                    oActivities = new List<ActivityInfo>();
                    // foreach keeps enumerating the original array even though arrDeliverableIds
                    // is reassigned inside the loop, because the array reference is taken once
                    // when the loop starts.
                    foreach (string strDel in arrDeliverableIds)
                    {
                        if (!strDel.Contains("PA"))
                        {
                            // Deliverable ids are wrapped in commas, so "5,6" builds ",5,,6,". The
                            // wrapping is trimmed only after GetSuccessorsForActivities.
                            sbSearchDeliverablesIds.Append("," + strDel + ",");
                        }
                        else
                        {
                            // An entry with nothing after "PA" leaves a single element, so the
                            // index [1] throws and the catch block returns the error XML.
                            arrDeliverableIds = strDel.Split(arrAttrib, StringSplitOptions.RemoveEmptyEntries);

                            // Tasks are grouped by parent: "12PA34,12PA35,20PA36" yields 12 ->
                            // "34,35" and 20 -> "36". An existing entry is removed and added again
                            // with the longer list.
                            if (htTaskActivityIds.Contains(arrDeliverableIds[0]))
                            {
                                strRecIds = htTaskActivityIds[arrDeliverableIds[0]].ToString();
                                strRecIds = strRecIds + "," + arrDeliverableIds[1];
                                htTaskActivityIds.Remove(arrDeliverableIds[0]);
                                htTaskActivityIds.Add(arrDeliverableIds[0], strRecIds);
                            }
                            else
                            {
                                htTaskActivityIds.Add(arrDeliverableIds[0], arrDeliverableIds[1]);
                            }
                        }
                    }
                    // strTaskAllIds is empty when only task entries were given, and then the
                    // deliverable block below is skipped.
                    strTaskAllIds = sbSearchDeliverablesIds.ToString();
                    // The table is passed by ref, so GetFinalActivityListForDelete can change or
                    // replace it, and the counts tested next are read after this call.
                    // strProcExcIds1 comes back as an out value.
                    searchstrXML = GetFinalActivityListForDelete(strTaskAllIds, ref htTaskActivityIds,out strProcExcIds1);

                    // Select ErrorMessageKeys based on activities Selected for deletion
                    if (htTaskActivityIds.Count > 0 && strTaskAllIds.Length > 0)
                    {
                        strErrorMsgKey = "MWBENGINE_DELIVERABLE_DELETEDELIVERABLEANDTASKFAILED";
                    }
                    else if (htTaskActivityIds.Count == 0 && strTaskAllIds.Length > 0)
                    {
                        strErrorMsgKey = "MWBENGINE_DELIVERABLE_DELETEDELIVERABLEFAILED";
                    }
                    else if (htTaskActivityIds.Count > 0)
                    {
                        // When the table is empty and no deliverable ids were given, no branch
                        // matches, and the deliverable-failed key set at the top stays in force.
                        strErrorMsgKey = "MWBENGINE_TASK_DELETETASKFAILED";
                    }

                    // A non-empty result here aborts the call before anything in this branch has
                    // been deleted.
                    if (!String.IsNullOrEmpty(searchstrXML))
                    {
                        ALEngineErrorObj.AppendError(strErrorMsgKey, this.GetType().ToString(), "DeleteDeliverable", null, searchstrXML);
                        searchstrXML = ALEngineErrorObj.ErrorCollectionXML;
                        return searchstrXML;
                    }
                    if (!String.IsNullOrEmpty(strTaskAllIds))
                    {
                        //Get All Successors of the Deliverables being Deleted
                        searchstrXML = GetSuccessorsForActivities(ProjectID, strTaskAllIds, ref oActivities);
                        // oActivities is filled by ref here and later handed to
                        // CalculateTimeLine_Ex. The id list still carries its outer commas at this
                        // point.
                        if (String.IsNullOrEmpty(searchstrXML))
                        {
                            #region Delete Deliverables
                            //Remove first and last Extra commas from the deliverablesIds
                            strTaskAllIds = strTaskAllIds.Remove(0, 1);
                            // Example: ",5,,6," becomes "5,,6". Only the first and last characters
                            // are removed, so the inner pair of commas stays.
                            strTaskAllIds = strTaskAllIds.Remove(strTaskAllIds.Length - 1, 1);

                            //Get All the Activities which are being referred by Contracts as Deliverables
                            objSearch = new WelbezaSearch(UserID, Language, TenantName);
                            // This is the same allocation check as the plain-list path, now run on
                            // the trimmed list. A non-empty result returns before any deliverable
                            // is deleted.
                            searchstrXML = objSearch.GetDataUsingStoredProcedure("GET_ACTIVITY_ALLOCATIONLIST", GetParameterForStoredProcedure(strTaskAllIds, "DELIVERABLE"), ref selectiontime);
                            if (!String.IsNullOrEmpty(searchstrXML))
                            {
                                ALEngineErrorObj.AppendError(strErrorMsgKey, this.GetType().ToString(), "DeleteDeliverable", null, searchstrXML);
                                searchstrXML = ALEngineErrorObj.ErrorCollectionXML;
                                return searchstrXML;
                            }

                            // Collect resource requests to notify category heads about the deletion
                            strErrorMsgKey = getResourceRequests_FromProcessID(strTaskAllIds, "DELIVERABLE", ref strRequestXML);
                            // This builds the same collection as the plain-list path. actIds is
                            // still null here because only one branch runs per call.
                            if (!String.IsNullOrEmpty(strRequestXML))
                            {
                                reqDoc = new XmlDocument();
                                reqDoc.LoadXml(strRequestXML);
                                sbRequestXML = new System.Text.StringBuilder(500);
                                sbRequestXML.Append("<WORKFLOWPROCESSCOLLECTION>");
                                xpathIterator = reqDoc.CreateNavigator().Select("descendant::DELIVERABLE");
                                while (xpathIterator.MoveNext())
                                {
                                    if (string.IsNullOrEmpty(actIds))
                                    {
                                        actIds = xpathIterator.Current.GetAttribute("DEL_WORKFLOWID", "");
                                        strProcExcIds = xpathIterator.Current.GetAttribute("DEL_WORKFLOWID", "");
                                        strErrorMsgKey = GetDeliverable(strProcExcIds, null, null, out strActivityInfoXML);
                                        sbRequestXML.Append(strActivityInfoXML);
                                    }
                                    else if (!actIds.Contains(xpathIterator.Current.GetAttribute("DEL_WORKFLOWID", "")))
                                    {
                                        actIds += "," + xpathIterator.Current.GetAttribute("DEL_WORKFLOWID", "");
                                        strProcExcIds = xpathIterator.Current.GetAttribute("DEL_WORKFLOWID", "");
                                        strErrorMsgKey = GetDeliverable(strProcExcIds, null, null, out strActivityInfoXML);
                                        sbRequestXML.Append(strActivityInfoXML);
                                    }
                                }
                                sbRequestXML.Append("</WORKFLOWPROCESSCOLLECTION>");
                            }

                            // Delete the Deliverables and calculate the timeline object using Process Work Engine
                            searchstrXML = objProcessManager.DeleteActivitiesFromProcess(ProjectID, strTaskAllIds, false, selectiontime);
                            // Returning here stops before any task group is deleted and before the
                            // timeline is recalculated.
                            if (!String.IsNullOrEmpty(searchstrXML))
                            {
                                ALEngineErrorObj.AppendError(strErrorMsgKey, this.GetType().ToString(), "DeleteDeliverable", null, searchstrXML);
                                searchstrXML = ALEngineErrorObj.ErrorCollectionXML;
                                return searchstrXML;
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(strRequestXML))
                                {
                                    StampResReqDeletionNotificationToCategoryHead("DELIVERABLE", strRequestXML, sbRequestXML.ToString());
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError(strErrorMsgKey, this.GetType().ToString(), "DeleteDeliverable", null, searchstrXML);
                            searchstrXML = ALEngineErrorObj.ErrorCollectionXML;
                            return searchstrXML;
                        }
                    }

                    // If task exists delete them
                    if (htTaskActivityIds.Count > 0)
                    {
                        // Each table entry is one parent with its comma list of task ids. Key is
                        // passed as the parent process id and Value as the ids to delete.
                        // Hashtable enumeration order is not defined, so the parents are handled
                        // in no fixed order.
                        ieTaskActEnumerator = htTaskActivityIds.GetEnumerator();

                        while (ieTaskActEnumerator.MoveNext())
                        {
                            // Get All the Activities which are being referred by Contracts as Task
                            objSearch = new WelbezaSearch(UserID, Language, TenantName);
                            // Each parent's tasks get their own allocation check. A failure
                            // returns at once, and the groups deleted in earlier passes stay
                            // deleted.
                            searchstrXML = objSearch.GetDataUsingStoredProcedure("GET_ACTIVITY_ALLOCATIONLIST", GetParameterForStoredProcedure(ieTaskActEnumerator.Value.ToString(), "TASK"), ref selectiontime);
                            if (!String.IsNullOrEmpty(searchstrXML))
                            {
                                ALEngineErrorObj.AppendError(strErrorMsgKey, this.GetType().ToString(), "DeleteDeliverable", null, searchstrXML);
                                searchstrXML = ALEngineErrorObj.ErrorCollectionXML;
                                return searchstrXML;
                            }

                            // Collect resource requests to notify category heads about the deletion
                            searchstrXML = getResourceRequests_FromProcessID(ieTaskActEnumerator.Value.ToString(), "TASK", ref strRequestXML);
                            // strRequestXML is declared once for the whole method, so this test
                            // sees the value the latest getResourceRequests_FromProcessID call
                            // left in it.
                            if (!String.IsNullOrEmpty(strRequestXML))
                            {
                                reqDoc = new XmlDocument();
                                reqDoc.LoadXml(strRequestXML);
                                sbRequestXML = new System.Text.StringBuilder(500);
                                sbRequestXML.Append("<WORKFLOWPROCESSCOLLECTION>");
                                xpathIterator = reqDoc.CreateNavigator().Select("descendant::TASK");
                                while (xpathIterator.MoveNext())
                                {
                                    // oRequestsForNotification is not reset between parents. A
                                    // task id already fetched for an earlier parent is therefore
                                    // not fetched or appended again for a later one.
                                    if (string.IsNullOrEmpty(oRequestsForNotification))
                                    {
                                        rreqTaskActAllIds = xpathIterator.Current.GetAttribute("TASK_WORKFLOWID", "");
                                        oRequestsForNotification = rreqTaskActAllIds;
                                        // The return of GetTask goes into searchstrXML, but the
                                        // delete below overwrites it before it is tested.
                                        searchstrXML = GetTask(rreqTaskActAllIds, null, null, out strActivityInfoXML);
                                        sbRequestXML.Append(strActivityInfoXML);
                                    }
                                    else if (!oRequestsForNotification.Contains(xpathIterator.Current.GetAttribute("TASK_WORKFLOWID", "")))
                                    {
                                        oRequestsForNotification += "," + xpathIterator.Current.GetAttribute("TASK_WORKFLOWID", "");
                                        rreqTaskActAllIds = xpathIterator.Current.GetAttribute("TASK_WORKFLOWID", "");
                                        searchstrXML = GetTask(rreqTaskActAllIds, null, null, out strActivityInfoXML);
                                        sbRequestXML.Append(strActivityInfoXML);
                                    }
                                }
                                sbRequestXML.Append("</WORKFLOWPROCESSCOLLECTION>");
                            }


                            //Delete the Tasks and calculate the timeline object using Process Work Engine
                            searchstrXML = objProcessManager.DeleteActivitiesFromProcess(ieTaskActEnumerator.Key.ToString(), ieTaskActEnumerator.Value.ToString(), false, selectiontime);
                            if (!String.IsNullOrEmpty(searchstrXML))
                            {
                                ALEngineErrorObj.AppendError(strErrorMsgKey, this.GetType().ToString(), "DeleteDeliverable", null, searchstrXML);
                                searchstrXML = ALEngineErrorObj.ErrorCollectionXML;
                                return searchstrXML;
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(strRequestXML))
                                {
                                    // The notice for this parent's tasks goes out only when its
                                    // delete returned empty.
                                    StampResReqDeletionNotificationToCategoryHead("TASK", strRequestXML, sbRequestXML.ToString());
                                }
                            }
                        }
                        // Get all parent-child relation and timeline object of deliverable and calculate them.
                        if (String.IsNullOrEmpty(searchstrXML))
                        {
                            // Reaching this point means every delete in the loop returned empty,
                            // so this call runs whenever the table had entries.
                            AddDeliverableParentActivities(htTaskActivityIds, strProcExcIds1, ref oActivities);
                        }
                    }
                    // new DateTime(1, 1, 1) equals DateTime.MinValue, and it is passed as the
                    // start time. The timeline is calculated for every call that reaches this
                    // branch's end, including deliverable-only and task-only deletions.
                    oStarttime = new DateTime(1, 01, 01);
                    searchstrXML = objProcessManager.CalculateTimeLine_Ex(ProjectID, oStarttime, oActivities, ref strTimeLineProcIds, ref strTimeLineRecIds, ref oEndtime);
                    if (!String.IsNullOrEmpty(searchstrXML))
                    {
                        ALEngineErrorObj.AppendError(strErrorMsgKey, this.GetType().ToString(), "DeleteDeliverable", null, searchstrXML);
                        searchstrXML = ALEngineErrorObj.ErrorCollectionXML;
                        return searchstrXML;
                    }                    
                }
                // The return value is not kept. This runs for both branches once no early return
                // has happened.
                UpdateRolledupRequestStatus_Project(ProjectID, "PROJECT");

                // Its result becomes the method's result, and it is the only call that sets
                // IsBriefUpdateRequired.
                searchstrXML = CheckIfLastDeliverableDeletedFromProject(ProjectID, DeliverableIDs, out IsBriefUpdateRequired);
                return searchstrXML;
            }
            catch (Exception eGeneral)
            {
                // The output of PrepareExceptionXML is only logged. The caller receives
                // ErrorCollectionXML, which carries the entry appended here.
                ALEngineErrorObj.AppendError(strErrorMsgKey, this.GetType().ToString(), "DeleteDeliverable", eGeneral, null);
                searchstrXML = ALEngineError.PrepareExceptionXML(eGeneral);
                ExceptionTracing.LogError(TenantName, searchstrXML);
                searchstrXML = ALEngineErrorObj.ErrorCollectionXML;
                return searchstrXML;
            }
        }

        /// <summary>
        /// Function to Delete one or more tasks.
        /// </summary>
        /// <param name="DeliverableID">Parent Deliverable's ProcessID.</param>
        /// <param name="TaskIDs">Task IDs to be deleted.</param>
        /// <returns>XML string either with WorkFlowProcessCollection node or with UpdateError.</returns>
        public string DeleteTask(string DeliverableID, string TaskIDs)
        {
            // DeleteTask removes the tasks of one deliverable in a single
            // DeleteActivitiesFromProcess call, and it makes no timeline calculation of its own.
            ProcessManagerInterfaceClass objProcessManager = null;
            string strXML;
            WelbezaSearch objSearch;
            string SelectionTime = null;

            string actIds = null, rreqTaskActAllIds = null;
            string strRequestXML = null;
            string strActivityInfoXML = null;
            System.Text.StringBuilder sbRequestXML = null;
            XmlDocument reqDoc;
            XPathNodeIterator xpathIterator;

            try
            {
                objSearch = new WelbezaSearch(UserID, Language, TenantName);
                // A non-empty allocation result stops the delete. Unlike DeleteDeliverable, the
                // method does not return here: it still updates the rolled-up status below and
                // then returns the error XML.
                strXML = objSearch.GetDataUsingStoredProcedure("GET_ACTIVITY_ALLOCATIONLIST", GetParameterForStoredProcedure(TaskIDs, "TASK"), ref SelectionTime);
                if (!String.IsNullOrEmpty(strXML))
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_TASK_DELETETASKFAILED", this.GetType().ToString(), "DeleteTask", null, strXML);
                    strXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                else
                {
                    // The process manager is created only when the allocation check passes.
                    objProcessManager = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);

                    // Collect resource requests to notify category heads about the deletion
                    strXML = getResourceRequests_FromProcessID(TaskIDs, "TASK", ref strRequestXML);
                    if (!String.IsNullOrEmpty(strRequestXML))
                    {
                        reqDoc = new XmlDocument();
                        reqDoc.LoadXml(strRequestXML);
                        sbRequestXML = new System.Text.StringBuilder(500);
                        sbRequestXML.Append("<WORKFLOWPROCESSCOLLECTION>");
                        xpathIterator = reqDoc.CreateNavigator().Select("descendant::TASK");
                        while (xpathIterator.MoveNext())
                        {
                            // The same dedupe pattern applies here: TASK_WORKFLOWID values 7, 9, 7
                            // give actIds "7,9" and two GetTask calls.
                            if (string.IsNullOrEmpty(actIds))
                            {
                                rreqTaskActAllIds = xpathIterator.Current.GetAttribute("TASK_WORKFLOWID", "");
                                actIds = rreqTaskActAllIds;
                                strXML = GetTask(rreqTaskActAllIds, null, null, out strActivityInfoXML);
                                sbRequestXML.Append(strActivityInfoXML);
                            }
                            else if (!actIds.Contains(xpathIterator.Current.GetAttribute("TASK_WORKFLOWID", "")))
                            {
                                actIds += "," + xpathIterator.Current.GetAttribute("TASK_WORKFLOWID", "");
                                rreqTaskActAllIds = xpathIterator.Current.GetAttribute("TASK_WORKFLOWID", "");
                                strXML = GetTask(rreqTaskActAllIds, null, null, out strActivityInfoXML);
                                sbRequestXML.Append(strActivityInfoXML);
                            }
                        }
                        sbRequestXML.Append("</WORKFLOWPROCESSCOLLECTION>");
                    }

                    // DeliverableID is the parent process the tasks are removed from. The task
                    // details were collected above, before this call removes the tasks.
                    strXML = objProcessManager.DeleteActivitiesFromProcess(DeliverableID, TaskIDs, true, SelectionTime);

                    if (!String.IsNullOrEmpty(strXML))
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_TASK_DELETETASKFAILED", this.GetType().ToString(), "DeleteTask", null, strXML);
                        strXML = ALEngineErrorObj.ErrorCollectionXML;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(strRequestXML))
                        {
                            // The notice and the completion check run only when the delete
                            // returned empty.
                            StampResReqDeletionNotificationToCategoryHead("TASK", strRequestXML, sbRequestXML.ToString());
                        }

                        // The method returns what the completion check gives: empty when nothing
                        // needed marking or marking succeeded, or the error collection.
                        strXML = CheckIfLastTaskDeletedFromDeliverable(DeliverableID, TaskIDs);
                    }
                }
                // This runs on both the success and the failure path, though not after an
                // exception, and it refreshes the rolled-up status at the DELIVERABLE level.
                UpdateRolledupRequestStatus_Project(DeliverableID, "DELIVERABLE");
                return strXML;
            }
            catch (Exception eGeneral)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_DELETETASKFAILED", this.GetType().ToString(), "DeleteTask", eGeneral, null);
                strXML = ALEngineError.PrepareExceptionXML(eGeneral);
                ExceptionTracing.LogError(TenantName, strXML);
                strXML = ALEngineErrorObj.ErrorCollectionXML;
                return strXML;
            }
        }


        /// <summary>
        /// To Check if the Deleted Task is the last Task Under Deliverable.If so Deliverable is marked.
        /// </summary>
        /// <returns></returns>
        private string CheckIfLastTaskDeletedFromDeliverable(string DeliverableID, string TaskIDs)
        {
            // This marks the deliverable Completed when its status is past NEW and DRAFT, its
            // finish mode is automatic, and all its tasks are Completed or Cancelled.
            String strReturn = null;
            OMInterface objOM = null;
            String strSearchXML = null;
            String strTaskStatus = null;
            XElement xmlElem = null;
            System.Text.StringBuilder sbActivityXML = null;
            string actxml = null;
            Boolean FirstEntryIsCorrect = false; // Tracks whether all tasks are closed
            try
            {
                objOM = new OMInterface(UserID, Language, TenantName);
                strSearchXML = getSearchXMLForActivitiesForDeliverable(DeliverableID);
                // GetHierarchialData returns error text, or an empty string with the result XML in
                // strTaskStatus. A non-empty return goes to the else branch as the error detail.
                strReturn = objOM.GetHierarchialData(strSearchXML, ref strTaskStatus);
                if (string.IsNullOrEmpty(strReturn))
                {
                    // XPathSelectElement returns null for a missing element. A result lacking
                    // STATUS, FINISHMODE or WORKFLOWPROCESSID therefore throws on .Value and ends
                    // in the catch block.
                    xmlElem = XElement.Parse(strTaskStatus);
                   
                    // Status is compared after upper-casing, so "Draft" and "draft" both block the
                    // marking. A FINISHMODE of AUTOMATIC in any letter case lets the check go on.
                    if ( xmlElem.XPathSelectElement("WORKFLOWPROCESS/STATUS").Value.ToUpper() != "NEW" 
                        && xmlElem.XPathSelectElement("WORKFLOWPROCESS/STATUS").Value.ToUpper() != "DRAFT"
                        && xmlElem.XPathSelectElement("WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE").Value.ToUpper() == "AUTOMATIC")
                    {
                        // When the result has no DELIVERABLE_TASK element, the deliverable is
                        // treated as having no open tasks.
                        if (xmlElem.XPathSelectElement("WORKFLOWPROCESS/DELIVERABLE_TASK") != null)
                        {
                            // Descendants counts WORKFLOWPROCESS elements at any depth under
                            // DELIVERABLE_TASK. The status test here is exact and case-sensitive,
                            // and a task without a STATUS element casts to null and counts as
                            // open.
                            var Alltasks = from x in xmlElem.XPathSelectElement("WORKFLOWPROCESS/DELIVERABLE_TASK").Descendants("WORKFLOWPROCESS") select x;
                            var Completedtask = from x in xmlElem.XPathSelectElement("WORKFLOWPROCESS/DELIVERABLE_TASK").Descendants("WORKFLOWPROCESS") where (string)x.Element("STATUS") == "Completed" || (string)x.Element("STATUS") == "Cancelled" select x;

                            // Example: 3 tasks with 2 Completed and 1 Cancelled give 3 == 3, and
                            // the deliverable is marked. 3 tasks with one "In Progress" give 2 !=
                            // 3, and it is left as is. Zero tasks also match.
                            if (Alltasks.Count() == Completedtask.Count())
                            {
                                FirstEntryIsCorrect = true;
                            }
                            else
                            {
                                FirstEntryIsCorrect = false;
                            }

                        }
                        else
                        {
                            FirstEntryIsCorrect = true;
                        }

                        if (FirstEntryIsCorrect)
                        {
                            sbActivityXML = new System.Text.StringBuilder();
                            // This builds a minimal update that carries only the deliverable's id,
                            // taken from the search result, and the status Completed.
                            sbActivityXML.AppendFormat(@"<WORKFLOWPROCESS>
                                                            <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID><STATUS>{1}</STATUS></WORKFLOWPROCESS>",
                                                            xmlElem.XPathSelectElement("WORKFLOWPROCESS/WORKFLOWPROCESSID").Value, "Completed");
                            actxml = sbActivityXML.ToString();
                            // A non-empty return from UpdateDeliverable is treated as failure and
                            // wrapped under the auto-complete error key.
                            strReturn = UpdateDeliverable(true, MWB_TimeLineEvents.CompletionMarkedAutomatically, ref (actxml));

                            if (!string.IsNullOrEmpty(strReturn))
                            {
                                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_AUTOCOMPLETEMARKFAILED", this.GetType().ToString(), "CheckIfLastTaskDeletedFromDeliverable", null, strReturn);
                                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                                
                            }
                        }
                    }
                }
                else
                {
                    // strReturn here is the GetHierarchialData error text, used as the detail.
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_AUTOCOMPLETEMARKFAILED", this.GetType().ToString(), "CheckIfLastTaskDeletedFromDeliverable", null, strReturn);
                    strReturn = ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception eGeneral)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_AUTOCOMPLETEMARKFAILED", this.GetType().ToString(), "CheckIfLastTaskDeletedFromDeliverable", eGeneral, null);
                strReturn = ALEngineError.PrepareExceptionXML(eGeneral);
                ExceptionTracing.LogError(TenantName, strReturn);
                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                return strReturn;
            }
            // When the deliverable is NEW or DRAFT, does not finish automatically, or has open
            // tasks, strReturn is still the empty GetHierarchialData result and nothing is
            // updated.
            return strReturn;
        }

        /// <summary>
        /// Builds the search XML that fetches a Deliverable with its finish mode and the statuses of its Tasks.
        /// </summary>
        /// <returns></returns>
        private string getSearchXMLForActivitiesForDeliverable(string DeliverableID)
        {
            // The request selects the deliverable's WORKFLOWPROCESSID and STATUS, its FINISHMODE
            // through PROCESS_INFORMATION and each task's STATUS through DELIVERABLE_TASK,
            // filtered to one WORKFLOWPROCESSID. CheckIfLastTaskDeletedFromDeliverable reads these
            // same names, so they must change together.
            System.Text.StringBuilder sbSearchXML = new System.Text.StringBuilder();

            // SecurityElement.Escape replaces XML special characters such as <, & and quotes in
            // DeliverableID, so the id goes into EXPRESSIONVALUE as text. The filter is marked
            // case-insensitive, and AUTHORIZATIONREQUIRED is FALSE.
            sbSearchXML.Append(@"<SEARCH>
	                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                        <SESSIONINFO SessionID='" + SessionID.ToString() + @"' Language='" + Language + @"' TenantName='" + TenantName + @"' UserID='" + UserID.ToString() + @"'/><TARGETENTITY>
                                               <SELECTLIST>
		                                    <EXPRESSION>
			                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                    </EXPRESSION>
                                                <EXPRESSION>
			                                    <FIELDNAME>STATUS</FIELDNAME>
			                                    <ALIAS>STATUS</ALIAS>
		                                    </EXPRESSION>                                                
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
                                                <SELECTLIST>		                                            
                                                    <EXPRESSION>
			                                    <FIELDNAME>FINISHMODE</FIELDNAME>
			                                    <ALIAS>FINISHMODE</ALIAS>
		                                    </EXPRESSION>
                                                </SELECTLIST>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='DELIVERABLE_TASK'>
                                             <SELECTLIST>			                                                                                 
                                                <EXPRESSION>
			                                    <FIELDNAME>STATUS</FIELDNAME>
			                                    <ALIAS>STATUS</ALIAS>
		                                    </EXPRESSION>
                                            </SELECTLIST>                                               
                                            </RELATIONSHIP>
                                               <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(DeliverableID) + @"</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                    
                                                </FILTER>
                                                </FILTERLIST>                                            
                                            </TARGETENTITY></SEARCH>");

            return sbSearchXML.ToString();
        }


        /// <summary>
        /// To Check if the Deleted Deliverable is the last Deliverable Under Project.If so Project is marked.
        /// </summary>
        /// <returns></returns>
        private string CheckIfLastDeliverableDeletedFromProject(string ProjectID, string DeliverableIDs, out bool IsBriefUpdateRequired)
        {
            // This applies the task check one level up: the project is marked Completed when it is
            // past NEW and DRAFT, finishes automatically and all deliverables under
            // PROJECT_DELIVERABLE are Completed or Cancelled. In that case, a BRIEF_PROJECT
            // element also sets IsBriefUpdateRequired.
            String strReturn = null;
            OMInterface objOM = null;
            String strSearchXML = null;
            String strProjectStatus = null;
            XElement xmlElem = null;
            System.Text.StringBuilder sbActivityXML = null;
            string actxml = null;
            Boolean FirstEntryIsCorrect = false; // Tracks whether all deliverables are closed

            // It is assigned first so the out parameter has a value on every path, the catch block
            // included.
            IsBriefUpdateRequired = false;
            try
            {
                objOM = new OMInterface(UserID, Language, TenantName);
                // This method reads PROJECT_DELIVERABLE, BRIEF_PROJECT, STATUS, FINISHMODE and
                // WORKFLOWPROCESSID from the result of this query.
                strSearchXML = getSearchXMLForActivitiesForProject(ProjectID);
                strReturn = objOM.GetHierarchialData(strSearchXML, ref strProjectStatus);
                if (string.IsNullOrEmpty(strReturn))
                {
                    xmlElem = XElement.Parse(strProjectStatus);

                    // This is the same gate as for deliverables, and a missing element throws on
                    // .Value and is handled by the catch block.
                    if (xmlElem.XPathSelectElement("WORKFLOWPROCESS/STATUS").Value.ToUpper() != "NEW"
                        && xmlElem.XPathSelectElement("WORKFLOWPROCESS/STATUS").Value.ToUpper() != "DRAFT"
                        && xmlElem.XPathSelectElement("WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE").Value.ToUpper() == "AUTOMATIC")
                    {
                        if (xmlElem.XPathSelectElement("WORKFLOWPROCESS/PROJECT_DELIVERABLE") != null)
                        {
                            // Example: deliverables Completed, Cancelled, Completed give 3 == 3,
                            // and the project is marked. Any other status, or one differing in
                            // letter case, keeps the two counts apart.
                            var AllDeliverable = from x in xmlElem.XPathSelectElement("WORKFLOWPROCESS/PROJECT_DELIVERABLE").Descendants("WORKFLOWPROCESS") select x;
                            var CompletedDeliverable = from x in xmlElem.XPathSelectElement("WORKFLOWPROCESS/PROJECT_DELIVERABLE").Descendants("WORKFLOWPROCESS") where (string)x.Element("STATUS") == "Completed" || (string)x.Element("STATUS") == "Cancelled" select x;

                            if (AllDeliverable.Count() == CompletedDeliverable.Count())
                            {
                                FirstEntryIsCorrect = true;
                            }
                            else
                            {
                                FirstEntryIsCorrect = false;
                            }
                            // IsBriefUpdateRequired is set before UpdateProject runs, so it stays
                            // true even if that update then fails.
                            if (FirstEntryIsCorrect && xmlElem.XPathSelectElement("WORKFLOWPROCESS/BRIEF_PROJECT") != null)
                            {
                                IsBriefUpdateRequired = true;
                            }
                        }
                        else
                        {
                            // Without a PROJECT_DELIVERABLE element, the project is treated as
                            // having no open deliverables, so it qualifies and the brief check
                            // still applies.
                            FirstEntryIsCorrect = true;
                            if (FirstEntryIsCorrect && xmlElem.XPathSelectElement("WORKFLOWPROCESS/BRIEF_PROJECT") != null)
                            {
                                IsBriefUpdateRequired = true;
                            }
                        }

                        if (FirstEntryIsCorrect ) 
                        {
                            sbActivityXML = new System.Text.StringBuilder();
                            sbActivityXML.AppendFormat(@"<WORKFLOWPROCESS>
                                                            <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID><STATUS>{1}</STATUS></WORKFLOWPROCESS>",
                                                            xmlElem.XPathSelectElement("WORKFLOWPROCESS/WORKFLOWPROCESSID").Value, "Completed");
                            actxml = sbActivityXML.ToString();
                            // A non-empty return from UpdateProject is wrapped under the project
                            // auto-complete error key.
                            strReturn = UpdateProject(true, MWB_TimeLineEvents.CompletionMarkedAutomatically, ref (actxml));

                            if (!string.IsNullOrEmpty(strReturn))
                            {
                                ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_AUTOCOMPLETEMARKFAILED", this.GetType().ToString(), "CheckIfLastDeliverableDeletedFromProject", null, strReturn);
                                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                                
                            }
                        }
                    }
                }
                else
                {
                    // The GetHierarchialData error text becomes the error detail, and
                    // IsBriefUpdateRequired stays false.
                    ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_AUTOCOMPLETEMARKFAILED", this.GetType().ToString(), "CheckIfLastDeliverableDeletedFromProject", null, strReturn);
                    strReturn = ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception eGeneral)
            {
                // A true IsBriefUpdateRequired set before the exception is kept, since only the
                // start of the method resets it.
                ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_AUTOCOMPLETEMARKFAILED", this.GetType().ToString(), "CheckIfLastDeliverableDeletedFromProject", eGeneral, null);
                strReturn = ALEngineError.PrepareExceptionXML(eGeneral);
                ExceptionTracing.LogError(TenantName, strReturn);
                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                return strReturn;
            }
            // The return is empty when nothing needed marking or the update succeeded, and
            // otherwise it is the error collection.
            return strReturn;
        }
    }
}
