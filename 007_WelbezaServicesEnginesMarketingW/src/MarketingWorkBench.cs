/*
 * Works out allowed start dates for deliverables and tasks, and pushes duration edits from a list
 * into stored activities and workflow processes before recalculating a deliverable's timeline. The
 * public methods return null on success and otherwise return the error collection XML held by the
 * shared ALEngineErrorObj field. The two start-date methods turn exceptions into that XML. The
 * timeline method rethrows them instead. ModifyTimeLineForTheDeliverable reads three XML inputs
 * and writes durations through UpdateStep or an OMInterface entity update. It records each touched
 * task process with its parent activity, and only if something changed does it search for the
 * deliverable's subflow activity and call CalculateTimeLine_Ex and CalculatePercentDoneForParent.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Services;
using Welbeza.Services.Engines;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {

        #region Variable Declaration
        /// <summary>
        /// Error collector shared by every method on this instance; each failure path appends to it
        /// and returns its ErrorCollectionXML rather than building a per-call error document.
        /// </summary>
        ALEngineError ALEngineErrorObj;
        string ProcessFacetXML;
        string ActivityFacetXML; 
        #endregion

        #region Method : GetAllowedStartDateForDeliverable - This API will be used to get the allowed start date for the selected deliverable
        /// <summary>
        /// Thin wrapper over GetAllowedStartDateForProcess with the deliverable as the item and the
        /// project as its container. The date comes back through the out parameter, and the string
        /// result is null when the helper reports no error.
        /// </summary>
        public string GetAllowedStartDateForDeliverable(string DeliverableID, string ProjectID, out DateTime StartDateForDeliverable)
        {
            string _Error = null; 
            string _ReturnXML = null;

            try
            {
                // Gives the out parameter a value before the call; the helper's own out assignment
                // then replaces it.
                StartDateForDeliverable = DateTime.Today;

                _Error = GetAllowedStartDateForProcess(DeliverableID,ProjectID, out StartDateForDeliverable);
                // A non-null helper result is treated as failure; its text becomes the detail of a
                // new entry, and the caller gets the whole collection.
                if(_Error != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETALLOWEDSTARTDATEFORDELIVERABLEFAILED", this.GetType().ToString(), "GetAllowedStartDateForDeliverable", null, _Error);
                    _ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                return _ReturnXML;
            }
            catch (Exception exp)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETALLOWEDSTARTDATEFORDELIVERABLEFAILED", this.GetType().ToString(), "GetAllowedStartDateForDeliverable", exp, null);
                // The exception XML goes only to the tenant's trace log; the caller receives the
                // error collection built by AppendError on the line before.
                _ReturnXML = ALEngineError.PrepareExceptionXML(exp);
                ExceptionTracing.LogError(this.TenantName, _ReturnXML);
                _ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                // The out parameter must be assigned on this path too, because the exception may
                // have come before the helper set it; callers get DateTime(1,1,1) with the error
                // XML.
                StartDateForDeliverable = new DateTime(0001, 1, 1);
                return _ReturnXML;
            }
        }
        #endregion

        #region Method : GetAllowedStartDateForTask - This API will be used to get the allowed start date for the selected task
        /// <summary>
        /// Same pattern as the deliverable method: the task is passed as the item and its
        /// deliverable as the container to GetAllowedStartDateForProcess, so a task's earliest
        /// start is judged against its deliverable.
        /// </summary>
        public string GetAllowedStartDateForTask(string TaskID, string DeliverableID, out DateTime StartDateForTask)
        {
            string _Error = null;
            string _ReturnXML = null; 

            try
            {
                StartDateForTask = DateTime.Today;

                _Error = GetAllowedStartDateForProcess(TaskID, DeliverableID, out StartDateForTask);
                if(_Error != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETALLOWEDSTARTDATEFORTASKFAILED", this.GetType().ToString(), "GetAllowedStartDateForTask", null, _Error);
                    _ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                return _ReturnXML;
            }
            catch (Exception exp)
            {
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETALLOWEDSTARTDATEFORTASKFAILED", this.GetType().ToString(), "GetAllowedStartDateForTask", exp, null);
                _ReturnXML = ALEngineError.PrepareExceptionXML(exp);
                ExceptionTracing.LogError(this.TenantName, _ReturnXML);
                _ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                // As in the deliverable method, a failed call yields DateTime(1,1,1) alongside the
                // error collection.
                StartDateForTask = new DateTime(0001, 1, 1);
                return _ReturnXML;
            }
        }
        #endregion

        #region Method : ModifyTimeLineForTheDeliverable - This API will be used to modify the timeline of the deliverable if required
        /// <summary>
        /// Runs in three stages. First, each discussion task process gets the largest list duration
        /// of its discussion rows. Second, every activity whose stored duration differs from its
        /// list row is updated. Third, if anything was written, the timeline is recalculated and
        /// percent-done is refreshed for each touched parent. ActivityCollectionXML is search
        /// output, DeliverableTempXML is the deliverable's workflow template, and ListXML holds
        /// List/Data/Group/Row elements whose values sit in named Column children.
        /// </summary>
        public string ModifyTimeLineForTheDeliverable(string ProjectID, string DeliverableID, string DeliverableTempXML, string ActivityCollectionXML, string ListXML)
        {
            DateTime _StartDate = DateTime.MinValue;
            string _Error = null;
            string _ReturnXML = null;
            string _ParentWorkXML = null;
            string _ActivityID = null;
            string _ActivityInformationID = null;
            string _ModifiedDuration = null;
            string _Duration = null;
            string _ListDuration = null;
            string _XML = null;
            string _TaskWorkFlowCategory = null;
            string _TaskParentID = null;
            string _TaskProcessInfoID = null;
            string _TaskProcessID = null;
            string _ActivityXML = null;
            string _SearchOutputXML = null;
            StringBuilder _InputXML = null;
            StringBuilder _Output_Xml = null;
            StringReader _StringReader = null;
            StringReader _StringReader1 = null;
            StringReader _StringReader2 = null;
            XPathDocument _XPathDocument = null;
            XPathDocument _XPathDocument1 = null;
            XPathDocument _XPathDocument2 = null;
            XPathNavigator _XPathNavigator = null;
            XPathNavigator _XPathNavigator1 = null;
            XPathNavigator _XPathNavigator2 = null;
            XPathNavigator _XPathNavigator3 = null;
            XPathNavigator _XPathNavigator4 = null;
            XPathNavigator _XPathNavigator5 = null;
            XPathNavigator _XPathNavigator6 = null;
            XPathNodeIterator _XPathNodeIterator = null;
            XPathNodeIterator _XPathNodeIterator1 = null;
            long _MaxDuration = 0;

            OMInterface _OMInterface = null;
            ActivityInfo _ActInfoObj = null;
            List<ActivityInfo> _ActivityInfoList = null;
            bool _DataUpdated = false;
            DateTime tStartDate;
            // Maps a task process ID to its parent activity ID for every process whose duration
            // was written; it drives both the timeline input and the percent-done pass.
            Hashtable _ParentTaskProcess = null;
            IDictionaryEnumerator _DictionaryEnum = null;
            WelbezaSearch _WelbezaSearchObj = null;
            ProcessManagerInterfaceClass _ProcessManager = null;
            OperationQueue _OperationQueue = null;
            Operation _Operation = null;
            string[] _TaskDiscussionProcessIDsArray;

            try
            {
                _ProcessManager = new ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);
                _ActivityInfoList = new List<ActivityInfo>();
                tStartDate = new DateTime(0001, 1, 1);
                _ParentTaskProcess = new Hashtable();
                // One builder is reused for every update document; each use clears it first so
                // earlier content never leaks into the next request.
                _InputXML = new StringBuilder(100);
                _OMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

                // Initialize all the documents and navigators required

                _StringReader = new StringReader(ActivityCollectionXML);
                _XPathDocument1 = new XPathDocument(_StringReader);
                _XPathNavigator1 = _XPathDocument1.CreateNavigator();

                _StringReader1 = new StringReader(DeliverableTempXML);
                _XPathDocument = new XPathDocument(_StringReader1);
                _XPathNavigator = _XPathDocument.CreateNavigator();

                // The same iterator is used later for the per-activity pass; reading Count here
                // does not advance it, so that pass still starts at the first ACTIVITY.
                _XPathNodeIterator = _XPathNavigator1.Select("SEARCHOUTPUTXML/ACTIVITYCOLLECTION/ACTIVITY");

                // With no ACTIVITY nodes the list is never parsed, nothing is updated,
                // _DataUpdated stays false and the method returns null without recalculating
                // anything.
                if (_XPathNodeIterator.Count > 0)
                {
                    _StringReader2 = new StringReader(ListXML);
                    _XPathDocument2 = new XPathDocument(_StringReader2);
                    _XPathNavigator2 = _XPathDocument2.CreateNavigator();

                    var XMLActivityCollection = XDocument.Parse(ActivityCollectionXML);
                    // Collects each discussion task process once, comparing the subcategory
                    // case-insensitively through ToUpper. Every ACTIVITY must carry
                    // WORKFLOWSUBCATEGORY and TASKPROCESSID children, or Value is read on null and
                    // the exception reaches the rethrowing catch.
                    _TaskDiscussionProcessIDsArray = (from Activities in XMLActivityCollection.XPathSelectElements("SEARCHOUTPUTXML/ACTIVITYCOLLECTION/ACTIVITY")
                                                     where Activities.Element("WORKFLOWSUBCATEGORY").Value.ToUpper() == "DISCUSSION"
                                                     select Activities.Element("TASKPROCESSID").Value).Distinct().ToArray();
                   
                    if ((_TaskDiscussionProcessIDsArray.Count()) > 0)
                    {
                        foreach (string _TaskDiscussionProcessID in _TaskDiscussionProcessIDsArray)
                        {
                            // Selects the list rows of this process that are real discussion
                            // activities: a nonzero ACTIVITYID and the exact subcategory text
                            // 'Discussion'.
                            _ParentWorkXML = "List/Data/Group/Row[Column[@Name='TASKPROCESSID'] = '" + _TaskDiscussionProcessID + "' and Column[@Name='ACTIVITYID']!= 0 and Column[@Name='WORKFLOWSUBCATEGORY']  = 'Discussion']";
                            _XPathNodeIterator1 = _XPathNavigator2.Select(_ParentWorkXML);

                            if (_XPathNodeIterator1.Count > 0)
                            {
                                // Durations are whole numbers in the list; for rows of 3, 5 and 2
                                // the loop leaves 5, and a blank or non-integer DURATION makes
                                // Convert.ToInt64 throw.
                                _MaxDuration = 0;
                                while (_XPathNodeIterator1.MoveNext())
                                {
                                    _MaxDuration = Math.Max(Convert.ToInt64(_XPathNodeIterator1.Current.SelectSingleNode("Column[@Name='DURATION']").Value), _MaxDuration);
                                }//End of while


                                // The subflow process can sit under a WORKFLOWPROCESS root or an
                                // ACTIVITYCOLLECTION root in the template, so both shapes are
                                // tried; if neither matches, this process is skipped with no
                                // update and no error.
                                _XPathNavigator4 = _XPathNavigator.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + _TaskDiscussionProcessID + "']");
                                if (_XPathNavigator4 == null)
                                {
                                    _XPathNavigator4 = _XPathNavigator.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + _TaskDiscussionProcessID + "']");
                                }

                                if (_XPathNavigator4 != null)
                                {
                                    // The duration is written to the subflow's activity whose
                                    // performer type is DEFAULT, not to the list rows themselves.
                                    _XPathNavigator6 = _XPathNavigator4.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/TYPE/text()='DEFAULT']");

                                    // The parent activity ID is read from the iterator's current
                                    // row once the duration loop is over; all rows of one process
                                    // are assumed to share it.
                                    _TaskParentID = _XPathNodeIterator1.Current.SelectSingleNode("Column[@Name='TASKPROCESSPARENTACTIVITYID']").Value;
                                    _ActivityID = _XPathNavigator6.SelectSingleNode("ACTIVITYID").Value;
                                    _ActivityInformationID = _XPathNavigator6.SelectSingleNode("descendant::ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;

                                    _InputXML.Remove(0, _InputXML.Length);
                                    // Builds a one-activity change document marking its
                                    // ACTIVITYINFORMATION as modified; the duration is stored in
                                    // minutes, so the day count from the list goes through
                                    // ConvertDaysToMinutes first.
                                    _InputXML.AppendFormat(@"<ACTIVITY>
																<ACTIVITYID>{0}</ACTIVITYID>
																<ACTIVITY_INFORMATION TYPE='RELATION'>
																	<ACTIVITYINFORMATION MODIFIED='TRUE'>
																		<ACTIVITYINFORMATIONID>{1}</ACTIVITYINFORMATIONID>
																		<DURATION>{2}</DURATION>
																	</ACTIVITYINFORMATION>
																</ACTIVITY_INFORMATION>
												 </ACTIVITY>", _ActivityID, _ActivityInformationID, _ProcessManager.ConvertDaysToMinutes(_MaxDuration));

                                    _ActivityXML = _InputXML.ToString();
                                    // UpdateStep signals success with a null or empty string; any
                                    // other text is an error message.
                                    _Error = UpdateStep(false, false, false, ref _ActivityXML);
                                    if (string.IsNullOrEmpty(_Error))
                                    {
                                        // Only the first successful write for a process records
                                        // its parent, so later writes for the same process never
                                        // replace that entry.
                                        if (!_ParentTaskProcess.Contains(_TaskDiscussionProcessID))
                                        {
                                            _ParentTaskProcess.Add(_TaskDiscussionProcessID, _TaskParentID);
                                        }

                                        _DataUpdated = true;
                                    }
                                    else
                                    {
                                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_MODIFYTIMELINEFAILED", this.GetType().ToString(), "ModifyTimeLineForTheDeliverable", null, _Error);
                                        _ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                                        // Any failed write ends the call at once; writes already
                                        // made in this call stay in place and no timeline
                                        // recalculation runs.
                                        return _ReturnXML;
                                    }

                                    _MaxDuration = 0;
                                }//If(_XPathNavigator4 ! = null)

                            }//end of if count > 0
                        }//End of foreach
                    }
                 

                    // Second pass over every activity in the collection; it runs after the
                    // discussion pass, so for the same subflow a write here lands after the
                    // maximum written there.
                    while (_XPathNodeIterator.MoveNext())
                    {
                        _XPathNavigator3 = _XPathNodeIterator.Current;
                        _ActivityID = _XPathNavigator3.SelectSingleNode("ACTIVITYID").Value;
                        _ActivityInformationID = _XPathNavigator3.SelectSingleNode("descendant::ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                        _Duration = _XPathNavigator3.SelectSingleNode("descendant::ACTIVITYINFORMATION/DURATION").Value;
                        _TaskParentID = _XPathNavigator3.SelectSingleNode("TASKPROCESSPARENTACTIVITYID").Value;
                        _TaskProcessID = _XPathNavigator3.SelectSingleNode("TASKPROCESSID").Value;

                        // Activity ID "0" can appear on rows of many processes, so the task
                        // process ID is added to pick the right row; a real activity ID is matched
                        // on its own.
                        if (_ActivityID == "0")
                        {
                            _ParentWorkXML = "List/Data/Group/Row[Column[@Name='ACTIVITYID'] = '" + _ActivityID + "' and Column[@Name='TASKPROCESSID'] = '" + _TaskProcessID + "']";
                            _XPathNavigator5 = _XPathNavigator2.SelectSingleNode(_ParentWorkXML);
                        }
                        else
                        {
                            _ParentWorkXML = "List/Data/Group/Row[Column[@Name='ACTIVITYID'] = '" + _ActivityID + "']";
                            _XPathNavigator5 = _XPathNavigator2.SelectSingleNode(_ParentWorkXML);
                        }

                        // Activities with no matching list row are left untouched.
                        if (_XPathNavigator5 != null)
                        {
                            _ListDuration = _XPathNavigator5.SelectSingleNode("Column[@Name='DURATION']").Value;

                            // The comparison is on raw text, so only an exact string match counts
                            // as unchanged; "5" and "05" would still trigger a write.
                            if (_ListDuration != _Duration)
                            {
                                // The list value is in days and is converted to minutes once here,
                                // then used by whichever of the three write branches applies.
                                _ModifiedDuration = _ProcessManager.ConvertDaysToMinutes(Convert.ToInt64(_ListDuration)).ToString();

                                // The category comes from the list row, not from the activity, and
                                // decides which write branch is taken for activity ID "0".
                                _TaskWorkFlowCategory = _XPathNavigator5.SelectSingleNode("Column[@Name='WORKFLOWSUBCATEGORY']").Value;
                                // A real activity gets its own duration written through
                                // UpdateStep, in the same document shape as the discussion pass.
                                if (_ActivityID != "0")
                                {
                                    _InputXML.Remove(0, _InputXML.Length);
                                    _InputXML.AppendFormat(@"<ACTIVITY>
                                                                    <ACTIVITYID>{0}</ACTIVITYID>
                                                                    <ACTIVITY_INFORMATION TYPE='RELATION'>
				                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>
					                                                        <ACTIVITYINFORMATIONID>{1}</ACTIVITYINFORMATIONID>
					                                                        <DURATION>{2}</DURATION>
				                                                        </ACTIVITYINFORMATION>
			                                                        </ACTIVITY_INFORMATION>
                                                                 </ACTIVITY>", _ActivityID, _ActivityInformationID, _ModifiedDuration);

                                    _ActivityXML = _InputXML.ToString();
                                    _Error = UpdateStep(false, false, false, ref _ActivityXML);
                                    if (string.IsNullOrEmpty(_Error))
                                    {
                                        if (!_ParentTaskProcess.Contains(_TaskProcessID))
                                        {
                                            _ParentTaskProcess.Add(_TaskProcessID, _TaskParentID);
                                        }
                                        _DataUpdated = true;
                                    }
                                    else
                                    {
                                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_MODIFYTIMELINEFAILED", this.GetType().ToString(), "ModifyTimeLineForTheDeliverable", null, _Error);
                                        _ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                                        return _ReturnXML;
                                    }
                                }
                                else if (_ActivityID == "0" && _TaskWorkFlowCategory.ToUpper() != "DISCUSSION")
                                {
                                    // TASKPROCESSINFOID is needed only on this branch, so it is
                                    // read here rather than with the other fields.
                                    _TaskProcessInfoID = _XPathNavigator3.SelectSingleNode("TASKPROCESSINFOID").Value;
                                    _InputXML.Remove(0, _InputXML.Length);
                                    _InputXML.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                                                    <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                    <PROCESS_INFORMATION TYPE='RELATION'>
				                                                        <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
					                                                        <WORKFLOWPROCESSINFOID>{1}</WORKFLOWPROCESSINFOID>
					                                                        <DURATION>{2}</DURATION>
				                                                        </WORKFLOWPROCESSINFO>
			                                                        </PROCESS_INFORMATION>
                                                                 </WORKFLOWPROCESS>", _TaskProcessID, _TaskProcessInfoID, _ModifiedDuration);

                                    _Operation = null;
                                    _OperationQueue = null;

                                    // Wraps the process change in a single ENTITY/UPDATEDATA
                                    // operation; the queue's XML is passed by reference to
                                    // Execute, and a non-empty return string means failure.
                                    _Operation = new Operation("ENTITY", "UPDATEDATA");
                                    _OperationQueue = new OperationQueue(false);
                                    _Operation.AddParameter("INPUTXML", _InputXML.ToString());
                                    _OperationQueue.AddOperation(_Operation);
                                    _ActivityXML = _OperationQueue.Xml;
                                    _Error = _OMInterface.Execute(ref _ActivityXML);

                                    if (String.IsNullOrEmpty(_Error))
                                    {
                                        if (!_ParentTaskProcess.Contains(_TaskProcessID))
                                        {
                                            _ParentTaskProcess.Add(_TaskProcessID, _TaskParentID);
                                        }
                                        _DataUpdated = true;
                                    }
                                    else
                                    {
                                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_MODIFYTIMELINEFAILED", this.GetType().ToString(), "ModifyTimeLineForTheDeliverable", null, _Error);
                                        _ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                                        return _ReturnXML;
                                    }
                                }
                                else
                                {
                                    // Remaining case is activity ID "0" on a discussion row: the
                                    // template is searched the same two ways for the subflow
                                    // process and its DEFAULT activity gets the list duration. If
                                    // no subflow is found, nothing is written.
                                    _XPathNavigator4 = _XPathNavigator.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + _TaskProcessID + "']");
                                    if (_XPathNavigator4 == null)
                                    {
                                        _XPathNavigator4 = _XPathNavigator.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + _TaskProcessID + "']");
                                    }

                                    if (_XPathNavigator4 != null)
                                    {
                                        _XPathNavigator6 = _XPathNavigator4.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/TYPE/text()='DEFAULT']");

                                        _ActivityID = _XPathNavigator6.SelectSingleNode("ACTIVITYID").Value;
                                        _ActivityInformationID = _XPathNavigator6.SelectSingleNode("descendant::ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                                        _InputXML.Remove(0, _InputXML.Length);
                                        _InputXML.AppendFormat(@"<ACTIVITY>
																<ACTIVITYID>{0}</ACTIVITYID>
																<ACTIVITY_INFORMATION TYPE='RELATION'>
																	<ACTIVITYINFORMATION MODIFIED='TRUE'>
																		<ACTIVITYINFORMATIONID>{1}</ACTIVITYINFORMATIONID>
																		<DURATION>{2}</DURATION>
																	</ACTIVITYINFORMATION>
																</ACTIVITY_INFORMATION>
												 </ACTIVITY>", _ActivityID, _ActivityInformationID, _ModifiedDuration);

                                        _ActivityXML = _InputXML.ToString();
                                        _Error = UpdateStep(false, false, false, ref _ActivityXML);
                                        if (string.IsNullOrEmpty(_Error))
                                        {
                                            if (!_ParentTaskProcess.Contains(_TaskProcessID))
                                            {
                                                _ParentTaskProcess.Add(_TaskProcessID, _TaskParentID);
                                            }
                                            _DataUpdated = true;
                                        }
                                        else
                                        {
                                            ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_MODIFYTIMELINEFAILED", this.GetType().ToString(), "ModifyTimeLineForTheDeliverable", null, _Error);
                                            _ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                                            return _ReturnXML;
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

                // Recalculation runs only if at least one write succeeded; otherwise _ReturnXML is
                // still null and the method reports success.
                if (_DataUpdated)
                {
                    // Search to get delivrable workprocessid
                    _Output_Xml = new StringBuilder();
                    // Looks up the workflow process whose ID equals DeliverableID, with
                    // authorization off, and asks for the activity IDs of its SUBFLOWACTIVITY
                    // relationship. The deliverable ID is therefore used directly as a workflow
                    // process ID.
                    _Output_Xml.AppendFormat(@"<SEARCH>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
                                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETENTITY>
	                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
	                                                    <FILTERLIST>
		                                                    <FILTER>
			                                                    <FILTERID>1</FILTERID>
			                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
			                                                    <OPERATOR>EQUALTO</OPERATOR>
			                                                    <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
			                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                    </FILTER>
	                                                    </FILTERLIST>
	                                                    <SELECTLIST>
		                                                    <EXPRESSION>
			                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                                    </EXPRESSION>		                                                    
	                                                    </SELECTLIST>
	                                                    <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
		                                                    <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
				                                                    <ALIAS>ACTIVITYID</ALIAS>
			                                                    </EXPRESSION>
		                                                    </SELECTLIST>
	                                                    </RELATIONSHIP>	                                                   
                                                    </TARGETENTITY>
                                                </SEARCH>", this.UserID, this.TenantName, this.Language, DeliverableID);
                    _WelbezaSearchObj = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
                    _Error = _WelbezaSearchObj.GetHierarchialData(_Output_Xml.ToString(), ref _SearchOutputXML);
                    // A search error or an empty result appends an error and skips recalculation;
                    // the function then falls through to return the error collection rather than
                    // returning here.
                    if (string.IsNullOrEmpty(_Error) && !string.IsNullOrEmpty(_SearchOutputXML))
                    {
                        _StringReader1 = new StringReader(_SearchOutputXML);
                        _XPathDocument = new XPathDocument(_StringReader1);
                        _XPathNavigator = _XPathDocument.CreateNavigator();
                        // Takes the first subflow ACTIVITYID in document order as the
                        // deliverable's activity; if the result has none, Value is read on null
                        // and the exception reaches the catch.
                        _XML = _XPathNavigator.SelectSingleNode("descendant::WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;
                        
                        // For the delivrable id
                        _ActInfoObj = new ActivityInfo(_XML, "1");
                        // The deliverable's activity goes in first, tagged "1"; each recorded
                        // parent activity follows tagged "2".
                        _ActivityInfoList.Add(_ActInfoObj);

                        // For the parent task id's
                        _DictionaryEnum = _ParentTaskProcess.GetEnumerator();
                        // Hashtable enumeration order is unspecified, so parent entries are not
                        // added in the order their processes were written.
                        while (_DictionaryEnum.MoveNext())
                        {
                            _ActInfoObj = new ActivityInfo(_DictionaryEnum.Value.ToString(), "2");
                            _ActivityInfoList.Add(_ActInfoObj);
                        }

                        // tStartDate is DateTime(1,1,1) here. The ref values reuse local variables
                        // and are not read afterwards.
                        _Error = _ProcessManager.CalculateTimeLine_Ex(ProjectID, tStartDate, _ActivityInfoList, ref _TaskProcessInfoID, ref _TaskParentID, ref _StartDate);
                        // Percent-done is refreshed only after a successful timeline calculation;
                        // a timeline failure returns immediately.
                        if (string.IsNullOrEmpty(_Error))
                        {
                            _DictionaryEnum = null;
                            _DictionaryEnum = _ParentTaskProcess.GetEnumerator();
                            // Walks the keys this time, the task process IDs, rather than the
                            // parent activity IDs used for the timeline.
                            while (_DictionaryEnum.MoveNext())
                            {
                                _TaskProcessID = _DictionaryEnum.Key.ToString();

                                _Error = _ProcessManager.CalculatePercentDoneForParent(_TaskProcessID, true);
                                // A percent-done failure appends an error but the loop goes on, so
                                // every process is tried and the caller still gets a non-null
                                // error collection.
                                if (!string.IsNullOrEmpty(_Error))
                                {
                                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_MODIFYTIMELINEFAILED", this.GetType().ToString(), "ModifyTimeLineForTheDeliverable", null, _Error);
                                    _ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                                }
                            }

                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_MODIFYTIMELINEFAILED", this.GetType().ToString(), "ModifyTimeLineForTheDeliverable", null, _Error);
                            _ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                            return _ReturnXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_MODIFYTIMELINEFAILED", this.GetType().ToString(), "ModifyTimeLineForTheDeliverable", null, _Error);
                        _ReturnXML = ALEngineErrorObj.ErrorCollectionXML;
                    }
                }

                return _ReturnXML;
            }
            catch (Exception exp)
            {
                // Unlike the start-date methods, no error XML is built here; exceptions from
                // parsing, missing nodes or number conversion propagate to the caller.
                throw exp;
            }
        }
        #endregion

    }
}
