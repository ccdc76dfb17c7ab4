/*
 * Reactivates one workflow process, chosen by id, and the activities that should run next in it.
 * ReInitiateTask sends one hierarchical search for the process, its activities with their
 * definition data, its process-definition ids, its route method and two levels of subflow
 * activities and processes above it. The task type then decides which activities are queued. When
 * the first manual step is still New and the stored start date is not today, it also rewrites the
 * process and subflow start dates to now and recalculates the outer process timeline. It then sets
 * the queued activities Active. Each call reports failure as returned text, and failures after the
 * search go to HandleError, which notifies and logs them for workflow processes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Xml.XPath;
using Welbeza.Framework;
using System.IO;
using System.Security;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        /// <summary>
        /// Returns null or empty on success, otherwise the error text from the first call that
        /// failed. TaskType is matched in any casing. ASSIGNMENT walks the manual steps by sequence
        /// number. GATHERINFORMATION, TRACKING and DISCUSSION start every New manual step at once.
        /// ROUTE and MULTI-FILEROUTE do one or the other depending on the route method. Any other
        /// type queues only the start activity, and only when it is New or Draft.
        /// </summary>
        public string ReInitiateTask(string TaskID, string TaskType)
        { 
           // Set to year 1, January 1 below; this is the date passed to CalculateTimeLine_Ex.
           DateTime mdt_imsDateCreated=new DateTime(); 
           StringBuilder strSearchBldr = null;
           OMInterface omNavigator = null;
           string strResult = null;
           XPathDocument xpd_searchResult = null;
           XPathNavigator xp_WorkflowProcessCollection = null;
           XPathNavigator xp_ProcessActivity = null;
           XPathNavigator xp_ActivityInfo = null;
           XPathNavigator xp_ActivityInfoID = null;
           XPathNavigator xp_StartDate = null;
           XPathNavigator xp_PrevStart = null;
           XPathNavigator xp_Activity = null;
           XPathNodeIterator xni_Activitylist = null;           
           string strActivityID = null;
           string strStatus = null;
           string strPrevStatus = null;
           string strRouteMethod = null;
           // Maps activity id to ACTIVITY node for every activity to be set Active in one
           // UpdateActivityStatus call. Hashtable.Add throws on a key already present, so each id
           // can be added only once.
           Hashtable hshActivitytoBeStarted = null;
           // Holds the outcome of each call in turn; null or empty means success. Later calls run
           // only while it stays that way, so it ends up holding either nothing or the first
           // error.
           string strTimeLineRes = null;
           string strInstance = null;
           string strMarketingActivityID = null;
           string strParentID = null;
           string strPackageDefID = null;
           string strProcessDefID = null;
           string strActivityDefID = null;
           string strCategDefID = string.Empty;
           DateTime dtStartTime = new DateTime();
           DateTime dtTaskStartDate = new DateTime();
           // Set when the first step to start is still New and the stored process start date is
           // not today; it triggers the date rewrite and timeline recalculation after the switch.
           bool flag = false;
           // Set only in the rewrite case when the start activity has already left New or Draft.
           // That activity then also gets its dates written in the update.
           bool isAuto = false;
           // Sequence number examined by the sequential walks. They begin at 2 and end at count+1,
           // so sequence 1 is never visited by them.
           int listarrindex = 0;

            mdt_imsDateCreated = new DateTime(1, 1, 1);
            // Built from the engine's session values; used later for the timeline recalculation
            // and the status update.
            ProcessManagerInterfaceClass processMgr = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);

            // Create the search XML          
            strSearchBldr = new StringBuilder(100);
            // TaskID goes through SecurityElement.Escape, so characters such as < or & in it are
            // written as XML entities. The session values are inserted as they are. The nested
            // SUBFLOWACTIVITY and PROCESS_ACTIVITY relationships reach two levels of activities
            // and processes above this one.
            strSearchBldr.Append(@"<SEARCH>
                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                    <SESSIONINFO SessionID='" + SessionID.ToString() + "' Language='" + Language + "' TenantName='" + TenantName + "' UserID='" + UserID.ToString() + @"' /><TARGETENTITY>
                                    <SELECTLIST>
                                        <EXPRESSION>
                                            <FIELDNAME>STARTDATE</FIELDNAME>
                                            <ALIAS>STARTDATE</ALIAS>
                                        </EXPRESSION>
                                        <EXPRESSION>
                                            <FIELDNAME>DUEDATE</FIELDNAME>
                                            <ALIAS>DUEDATE</ALIAS>
                                        </EXPRESSION>
                                        <EXPRESSION>
                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                        </EXPRESSION>
                                    </SELECTLIST>
                                    <FILTERLIST>
                                        <FILTER>
                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>" + SecurityElement.Escape(TaskID) + @"</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>                                            
                                        </FILTER>
                                    </FILTERLIST>
                                    <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                <ALIAS>ACTIVITYID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>STATUS</FIELDNAME>
                                                <ALIAS>STATUS</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>STARTDATE</FIELDNAME>
                                                <ALIAS>STARTDATE</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>TASKTYPE</FIELDNAME>
                                                <ALIAS>TASKTYPE</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
                                                <ALIAS>SEQUENCENUMBER</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>STARTACTIVITY</FIELDNAME>
                                                <ALIAS>STARTACTIVITY</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>ENDACTIVITY</FIELDNAME>
                                                <ALIAS>ENDACTIVITY</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                        <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
                                                    <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>DURATION</FIELDNAME>
                                                    <ALIAS>DURATION</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>STARTMODE</FIELDNAME>
                                                    <ALIAS>STARTMODE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
                                                    <ALIAS>PACKAGEDEFINITIONID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
                                                    <ALIAS>PROCESSDEFINITIONID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>ACTIVITYDEFINITIONID</FIELDNAME>
                                                    <ALIAS>ACTIVITYDEFINITIONID</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                        </RELATIONSHIP>
                                    </RELATIONSHIP>
                                    <RELATIONSHIP NAME='PROCESS_INFORMATION'>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
                                                <ALIAS>PROCESSDEFINITIONID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
                                                <ALIAS>PACKAGEDEFINITIONID</ALIAS>
                                            </EXPRESSION>                                         
                                        </SELECTLIST>
                                    </RELATIONSHIP>
                                    <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>ROUTEMETHOD</FIELDNAME>
                                                <ALIAS>ROUTEMETHOD</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                    </RELATIONSHIP>
                                    <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                <ALIAS>ACTIVITYID</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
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
                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                        </RELATIONSHIP>
                                    </RELATIONSHIP>
                                </TARGETENTITY>
                            </SEARCH>");
            // GetHierarchialData returns error text on failure and fills strResult with the result
            // XML through the ref parameter. Parsing starts only on a null or empty return.
            // Otherwise that text is returned unchanged and HandleError is not called.
            omNavigator = new OMInterface(UserID, Language, TenantName);
            strTimeLineRes = omNavigator.GetHierarchialData(strSearchBldr.ToString(), ref strResult);            
            if (string.IsNullOrEmpty(strTimeLineRes))
            {
                // strResult holds the search result here and is reused below as the update input.
                xpd_searchResult = new XPathDocument(new StringReader(strResult));
                hshActivitytoBeStarted = new Hashtable();
                // The search filters on a single process id, so the first WORKFLOWPROCESS under
                // the collection root is the task's process.
                xp_WorkflowProcessCollection = xpd_searchResult.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                // The package and process definition ids read here are used only in the
                // HandleError call at the end.
                xp_ActivityInfo = xp_WorkflowProcessCollection.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                if (xp_ActivityInfo != null)
                {
                    strPackageDefID = xp_ActivityInfo.SelectSingleNode("PACKAGEDEFINITIONID").Value;
                    strProcessDefID = xp_ActivityInfo.SelectSingleNode("PROCESSDEFINITIONID").Value;
                }
                // XPath compares 'True' exactly, so only that casing marks the start activity. The
                // node stays in xp_Activity for the isAuto check later.
                xp_Activity = xp_WorkflowProcessCollection.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY='True']");
                if (xp_Activity != null)
                {
                    strActivityID = xp_Activity.SelectSingleNode("ACTIVITYID").Value;
                    strStatus = xp_Activity.SelectSingleNode("STATUS").Value;
                    // ToUpper makes this status check case-insensitive, unlike the STATUS='New'
                    // filters in the XPath queries below.
                    if (strStatus.ToUpper() == "NEW" || strStatus.ToUpper() == "DRAFT")
                    {
                        hshActivitytoBeStarted.Add(strActivityID, xp_Activity);
                    }
                }
                xp_StartDate = xp_WorkflowProcessCollection.SelectSingleNode("STARTDATE");
                // Only YEAR, MONTH and DAY are read, so dtTaskStartDate is a midnight value that
                // compares directly with DateTime.Today. A stored start of yesterday differs from
                // today and can set the flag below.
                dtTaskStartDate = new DateTime(Convert.ToInt32(xp_StartDate.SelectSingleNode("YEAR").Value), Convert.ToInt32(xp_StartDate.SelectSingleNode("MONTH").Value), Convert.ToInt32(xp_StartDate.SelectSingleNode("DAY").Value));

                // Types not listed fall through with nothing added, and the flag stays false.
                switch (TaskType.ToUpper())
                {
                    case "ASSIGNMENT":
                        // Only the count of manual activities is used here; it sets the upper
                        // bound of the sequence walk.
                        xni_Activitylist = xp_WorkflowProcessCollection.Select("PROCESS_ACTIVITY/ACTIVITY[TASKTYPE='TaskManual']");
                        listarrindex = 2;
                        // With three manual activities, the walk checks sequences 2, 3 and 4. If 2
                        // is Completed and 3 is New, 3 is queued because its predecessor is
                        // Completed, and the loop stops. If 2 were Active instead, neither 3 nor 4
                        // qualifies and nothing from this list is queued.
                        while (listarrindex <= xni_Activitylist.Count + 1)
                        {
                            // Every sequence number in the range must have an activity, because
                            // the node is read without a null check.
                            xp_ProcessActivity = xp_WorkflowProcessCollection.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='" + listarrindex + "']");
                            strActivityID = xp_ProcessActivity.SelectSingleNode("ACTIVITYID").Value;
                            strStatus = xp_ProcessActivity.SelectSingleNode("STATUS").Value;
                            if (strStatus.ToUpper() == "NEW")
                            {
                                // A New step at sequence 2 is queued with no predecessor check.
                                // The flag then records that the chain has not begun and that the
                                // stored start date is not today.
                                if (listarrindex == 2)
                                {
                                    hshActivitytoBeStarted.Add(strActivityID, xp_ProcessActivity);
                                    if (dtTaskStartDate != DateTime.Today)
                                    {
                                        flag = true;
                                    }
                                    // This break leaves the while loop, not the switch, so at most
                                    // one step is queued by the walk.
                                    break;
                                }
                                else
                                {
                                    // A later New step starts only when the step with the previous
                                    // sequence number is Completed or Cancelled (any casing).
                                    // Otherwise the walk moves on to the next number.
                                    xp_PrevStart = xp_WorkflowProcessCollection.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='" + (listarrindex - 1) + "']");
                                    if (xp_PrevStart != null)
                                    {
                                        strPrevStatus = xp_PrevStart.SelectSingleNode("STATUS").Value;
                                        if (strPrevStatus.ToUpper() == "COMPLETED" || strPrevStatus.ToUpper() == "CANCELLED")
                                        {
                                            hshActivitytoBeStarted.Add(strActivityID, xp_ProcessActivity);
                                            break;
                                        }
                                    }
                                }
                            }
                            // Steps that are not New are skipped without stopping the walk.
                            listarrindex += 1;
                        }
                        // Ends the ASSIGNMENT case; the flag stays false unless sequence 2 was the
                        // step queued.
                        break;
                    case "GATHERINFORMATION":
                    case "TRACKING":
                    case "DISCUSSION":
                        // Every manual step still New is started at once. XPath matches 'New'
                        // exactly here, unlike the ToUpper checks.
                        xni_Activitylist = xp_WorkflowProcessCollection.Select("PROCESS_ACTIVITY/ACTIVITY[TASKTYPE='TaskManual' and STATUS='New']");
                        // Number of New manual steps. It is compared below with the total count to
                        // tell whether none of them has moved on.
                        int int_sameStatusCount = xni_Activitylist.Count;
                        while (xni_Activitylist.MoveNext())
                        {
                            xp_ActivityInfo = xni_Activitylist.Current;
                            strActivityID = xp_ActivityInfo.SelectSingleNode("ACTIVITYID").Value;
                            // The node is looked up again by ACTIVITYID from the process node. The
                            // table stores the first ACTIVITY carrying that id.
                            xp_ProcessActivity = xp_WorkflowProcessCollection.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + strActivityID + "']");
                            if (xp_ProcessActivity != null)
                            {
                                hshActivitytoBeStarted.Add(strActivityID, xp_ProcessActivity);
                            }
                        }
                        xni_Activitylist = xp_WorkflowProcessCollection.Select("PROCESS_ACTIVITY/ACTIVITY[TASKTYPE='TaskManual']");
                        // With 3 manual steps all New, 3 equals 3, and the flag is set when the
                        // start date is not today. With 2 New and 1 Completed, 3 differs from 2
                        // and the dates are left alone.
                        if (xni_Activitylist.Count == int_sameStatusCount && dtTaskStartDate != DateTime.Today)
                        {
                            flag = true;
                        }
                        break;
                    case "ROUTE":
                    case "MULTI-FILEROUTE":                                                  
                        // The route method decides the rule. SIMULTANEOUS, in any casing, starts
                        // all New manual steps together. Any other value uses the sequential walk
                        // of the ASSIGNMENT case.
                        strRouteMethod = xp_WorkflowProcessCollection.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD").Value;
                        if (strRouteMethod.ToUpper() == "SIMULTANEOUS")
                        {
                            xni_Activitylist = xp_WorkflowProcessCollection.Select("PROCESS_ACTIVITY/ACTIVITY[TASKTYPE='TaskManual' and STATUS='New']");
                            // int_sameStatusCount was declared in the GATHERINFORMATION section.
                            // Switch sections share one scope, so it is reassigned here before
                            // use.
                            int_sameStatusCount = xni_Activitylist.Count;
                            while (xni_Activitylist.MoveNext())
                            {
                                xp_ActivityInfo = xni_Activitylist.Current;
                                strActivityID = xp_ActivityInfo.SelectSingleNode("ACTIVITYID").Value;
                                xp_ProcessActivity = xp_WorkflowProcessCollection.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + strActivityID + "']");
                                if (xp_ProcessActivity != null)
                                {
                                    hshActivitytoBeStarted.Add(strActivityID, xp_ProcessActivity);
                                }
                            }
                            xni_Activitylist = xp_WorkflowProcessCollection.Select("PROCESS_ACTIVITY/ACTIVITY[TASKTYPE='TaskManual']");
                            // Same rule as the parallel case above: the dates are rewritten only
                            // when no manual step has left New.
                            if (xni_Activitylist.Count == int_sameStatusCount && dtTaskStartDate != DateTime.Today)
                            {
                                flag = true;
                            }
                        }
                        else
                        {
                            // Sequential walk identical to the ASSIGNMENT case, with the same
                            // bounds, the same predecessor rule and the same flag condition.
                            xni_Activitylist = xp_WorkflowProcessCollection.Select("PROCESS_ACTIVITY/ACTIVITY[TASKTYPE='TaskManual']");
                            listarrindex = 2;
                            while (listarrindex <= xni_Activitylist.Count + 1)
                            {
                                xp_ProcessActivity = xp_WorkflowProcessCollection.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='" + listarrindex + "']");
                                // As in the ASSIGNMENT walk, each sequence number in range must
                                // resolve to an activity node.
                                strActivityID = xp_ProcessActivity.SelectSingleNode("ACTIVITYID").Value;
                                strStatus = xp_ProcessActivity.SelectSingleNode("STATUS").Value;
                                if (strStatus.ToUpper() == "NEW")
                                {
                                    if (listarrindex == 2)
                                    {
                                        hshActivitytoBeStarted.Add(strActivityID, xp_ProcessActivity);
                                        if (dtTaskStartDate != DateTime.Today)
                                        {
                                            flag = true;
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        xp_PrevStart = xp_WorkflowProcessCollection.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='" + (listarrindex - 1) + "']");
                                        if (xp_PrevStart != null)
                                        {
                                            strPrevStatus = xp_PrevStart.SelectSingleNode("STATUS").Value;
                                            if (strPrevStatus.ToUpper() == "COMPLETED" || strPrevStatus.ToUpper() == "CANCELLED")
                                            {
                                                hshActivitytoBeStarted.Add(strActivityID, xp_ProcessActivity);
                                                break;
                                            }
                                        }
                                    }                                    
                                }
                                listarrindex += 1;
                            }
                        }
                        break;                    
                }
                // The rewrite runs only in the flag case: the first manual step is untouched, and
                // the stored start date is not today.
                if (flag)
                {                    
                    if (xp_Activity != null)
                    {
                        // A start activity that has already moved past New or Draft is written
                        // with dates in the update below.
                        strStatus = xp_Activity.SelectSingleNode("STATUS").Value;
                        if (strStatus.ToUpper() != "NEW" && strStatus.ToUpper() != "DRAFT")
                        {
                            isAuto = true;
                        }
                    }                                        
                    // Climbs the subflow chain. The first SUBFLOWACTIVITY activity gives
                    // strInstance. That activity's process leads to the next SUBFLOWACTIVITY
                    // activity, which gives strMarketingActivityID. That activity's process gives
                    // strParentID.
                    xp_ActivityInfo = xp_WorkflowProcessCollection.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY");
                    if (xp_ActivityInfo != null)
                    {
                        strInstance = xp_ActivityInfo.SelectSingleNode("ACTIVITYID").Value;
                        // xp_ActivityInfoID ends up non-null only when both levels are found, and
                        // it then points at the outermost process. The check after Execute relies
                        // on this.
                        xp_ActivityInfoID = xp_ActivityInfo.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY");
                        if (xp_ActivityInfoID != null)
                        {
                            strMarketingActivityID = xp_ActivityInfoID.SelectSingleNode("ACTIVITYID").Value;
                            xp_ActivityInfoID = xp_ActivityInfoID.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
                            if (xp_ActivityInfoID != null)
                            {
                                strParentID = xp_ActivityInfoID.SelectSingleNode("WORKFLOWPROCESSID").Value;
                             }
                        }
                    }
                   
                    // strResult is reused as the update input for Execute. The process STARTDATE
                    // becomes today and ACTUALSTARTDATE the current time. Subflow activity
                    // strInstance gets the same start values. Everything is sent in one operation.
                    strResult = @"<INPUTXML>
                                                <OPERATION>
                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
                                                    <METHOD>UPDATEDATA</METHOD>
                                                    <PARAM Name='INPUTXML'>
                                                        <WORKFLOWPROCESS MODIFIED='TRUE'>
                                                          <WORKFLOWPROCESSID>" + SecurityElement.Escape(TaskID) + @"</WORKFLOWPROCESSID>
                                                           <STARTDATE>
                                                                <DAY>" + DateTime.Today.Day.ToString() + @"</DAY>
                                                                <MONTH>" + DateTime.Today.Month.ToString() + @"</MONTH>
                                                                <YEAR>" + DateTime.Today.Year.ToString() + @"</YEAR>
                                                           </STARTDATE>
                                                           <ACTUALSTARTDATE>
                                                                <DAY>" + DateTime.Now.Day.ToString() + @"</DAY>
                                                                <MONTH>" + DateTime.Now.Month.ToString() + @"</MONTH>
                                                                <YEAR>" + DateTime.Now.Year.ToString() + @"</YEAR>
                                                                <HOUR>" + DateTime.Now.Hour.ToString() + @"</HOUR>
                                                                <MINUTE>" + DateTime.Now.Minute.ToString() + @"</MINUTE>
                                                                <SECOND>" + DateTime.Now.Second.ToString() + @"</SECOND>
                                                           </ACTUALSTARTDATE>
                                                            <SUBFLOWACTIVITY TYPE='RELATION'>
                                                                <ACTIVITY MODIFIED='TRUE'>
                                                                    <ACTIVITYID>" + strInstance + @"</ACTIVITYID>
                                                                    <STARTDATE>
                                                                    <DAY>" + DateTime.Now.Day.ToString() + @"</DAY>
                                                                    <MONTH>" + DateTime.Now.Month.ToString() + @"</MONTH>
                                                                    <YEAR>" + DateTime.Now.Year.ToString() + @"</YEAR>
                                                               </STARTDATE>
                                                               <ACTUALSTARTDATE>
                                                                    <DAY>" + DateTime.Now.Day.ToString() + @"</DAY>
                                                                    <MONTH>" + DateTime.Now.Month.ToString() + @"</MONTH>
                                                                    <YEAR>" + DateTime.Now.Year.ToString() + @"</YEAR>
                                                                    <HOUR>" + DateTime.Now.Hour.ToString() + @"</HOUR>
                                                                    <MINUTE>" + DateTime.Now.Minute.ToString() + @"</MINUTE>
                                                                    <SECOND>" + DateTime.Now.Second.ToString() + @"</SECOND>
                                                               </ACTUALSTARTDATE>
                                                                </ACTIVITY>
                                                            </SUBFLOWACTIVITY>";
                                                        
                    // The start activity's start, due, actual start and actual end dates are all
                    // set to the current time, so its recorded span falls on the restart moment.
                    if (isAuto && xp_Activity != null)
                    {
                        strResult = strResult + @"<PROCESS_ACTIVITY TYPE='RELATION'>
                                                <ACTIVITY MODIFIED='TRUE'>
                                                 <ACTIVITYID>" + xp_Activity.SelectSingleNode("ACTIVITYID").Value + @"</ACTIVITYID>
                                                    <STARTDATE>
                                                        <DAY>" + DateTime.Now.Day.ToString() + @"</DAY>
                                                        <MONTH>" + DateTime.Now.Month.ToString() + @"</MONTH>
                                                        <YEAR>" + DateTime.Now.Year.ToString() + @"</YEAR>
                                                   </STARTDATE>
                                                    <DUEDATE>
                                                        <DAY>" + DateTime.Now.Day.ToString() + @"</DAY>
                                                        <MONTH>" + DateTime.Now.Month.ToString() + @"</MONTH>
                                                        <YEAR>" + DateTime.Now.Year.ToString() + @"</YEAR>
                                                   </DUEDATE>
                                                   <ACTUALSTARTDATE>
                                                        <DAY>" + DateTime.Now.Day.ToString() + @"</DAY>
                                                        <MONTH>" + DateTime.Now.Month.ToString() + @"</MONTH>
                                                        <YEAR>" + DateTime.Now.Year.ToString() + @"</YEAR>
                                                        <HOUR>" + DateTime.Now.Hour.ToString() + @"</HOUR>
                                                        <MINUTE>" + DateTime.Now.Minute.ToString() + @"</MINUTE>
                                                        <SECOND>" + DateTime.Now.Second.ToString() + @"</SECOND>
                                                   </ACTUALSTARTDATE>
                                                   <ACTUALENDDATE>
                                                        <DAY>" + DateTime.Now.Day.ToString() + @"</DAY>
                                                        <MONTH>" + DateTime.Now.Month.ToString() + @"</MONTH>
                                                        <YEAR>" + DateTime.Now.Year.ToString() + @"</YEAR>
                                                        <HOUR>" + DateTime.Now.Hour.ToString() + @"</HOUR>
                                                        <MINUTE>" + DateTime.Now.Minute.ToString() + @"</MINUTE>
                                                        <SECOND>" + DateTime.Now.Second.ToString() + @"</SECOND>
                                                   </ACTUALENDDATE>
                                                </ACTIVITY>
                                           </PROCESS_ACTIVITY>";                                                    
                    }     
                        // Closes the process element and the operation. TRANSACTION TRUE asks for
                        // the update to be applied as one transaction.
                        strResult = strResult + @"</WORKFLOWPROCESS>
                                                        </PARAM>
                                                    </OPERATION>
                                                <TRANSACTION>TRUE</TRANSACTION>
                                              </INPUTXML>";

                        // Execute returns null on success. The outer process timeline is
                        // recalculated only then, and only when the full subflow chain was found.
                        strTimeLineRes = omNavigator.Execute(ref strResult);
                        if (strTimeLineRes == null && xp_ActivityInfoID != null)
                        {
                            List<ActivityInfo> objActList = new List<ActivityInfo>();                          
                            strParentID = xp_ActivityInfoID.SelectSingleNode("WORKFLOWPROCESSID").Value;   
                            // The two subflow activities are passed with the labels "1" and "2":
                            // the outer one, then the inner one. They go to CalculateTimeLine_Ex
                            // together with the outer process id and the year-1 date.
                            ActivityInfo objActwindow=new ActivityInfo(strMarketingActivityID, "1");
                            objActList.Add(objActwindow);
                            objActwindow = new ActivityInfo(strInstance, "2");
                            objActList.Add(objActwindow);
                            strTimeLineRes = processMgr.CalculateTimeLine_Ex(strParentID, mdt_imsDateCreated, objActList, ref strActivityDefID, ref strCategDefID, ref dtStartTime);
                        }
                }
                // Queued activities are set Active only if no earlier call failed. Here an empty
                // result counts as success, and so does a false flag with a successful search.
                if (hshActivitytoBeStarted.Count > 0 && string.IsNullOrEmpty(strTimeLineRes))
                {                                            
                    // One call changes every queued activity to Active and passes the workbench
                    // label and the task id.
                    strTimeLineRes = processMgr.UpdateActivityStatus(hshActivitytoBeStarted, "Active", "MARKETING WORKBENCH", TaskID);
                }
                // Any non-null result triggers HandleError, including a failure of the status
                // update. An empty string does not.
                if (strTimeLineRes != null)
                {
                    // The instance is reported as type WORKFLOWPROCESS with the transition New to
                    // Active, plus the definition ids read from PROCESS_INFORMATION.
                    HandleError(TaskID, "WORKFLOWPROCESS", "New", "Active", strPackageDefID, strProcessDefID, "");
                }
            }
                     
            // Null or empty tells the caller the reactivation succeeded; any other value is the
            // first error message met.
            return strTimeLineRes;
        }        
         
        /// <summary>
        /// Sets the culture from Language and TenantName. For instance type WORKFLOWPROCESS, in any
        /// casing, it calls NotifyOnError with the instance id and logs any message that comes
        /// back. Other instance types get no further action.
        /// </summary>
        public void HandleError(string InstanceID, string InstanceType, string PrevStatus, string NewStatus, string str_PackageDefID, string str_ProcessDefID, string str_ActivityDefID)
        {
            try
            {
                string strErrMsg = null;

                // Runs before the switch, so the culture is set for every instance type, not only
                // WORKFLOWPROCESS.
                Localization.SetCultureForPage(Language, TenantName);

                switch (InstanceType.ToUpper())
                {
                    case "WORKFLOWPROCESS":
                        strErrMsg = NotifyOnError(InstanceID);
                        if (!string.IsNullOrEmpty(strErrMsg))
                        {
                            // Only a non-empty message from NotifyOnError is logged, under the
                            // source name HandleError.
                            LogErrorEvent("HandleError", strErrMsg, "");
                        }
                        break;
                }             

            }
            catch (Exception exc)
            {
                // Exceptions from the culture setup, the notification or the logging reach the
                // caller of HandleError, and through it ReInitiateTask.
                throw exc;
            }
        }
    }
}
