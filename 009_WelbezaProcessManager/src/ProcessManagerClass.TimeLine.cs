using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Scheduling over the working calendar (Monday to Friday, 09:00 to 17:00: a working day is 480 minutes) and
    /// the roll-up of percent done. Durations are working minutes (GetDuration).
    /// </summary>
    public partial class ProcessManagerClass
    {
        private const int WorkingDayStartHour = 9;
        private const int WorkingDayEndHour = 17;
        private const long WorkingMinutesPerDay = (WorkingDayEndHour - WorkingDayStartHour) * 60;

        private bool m_SetBaseForCreateDeliverable;

        /// <summary>
        /// When set, CalculateTimeLine_Ex_ForCreateDeliverable also keeps the dates it gives as the baseline
        /// (BASELINESTARTDATE, BASELINEDUEDATE) of the activities.
        /// </summary>
        public bool SetBaseForCreateDeliverable
        {
            set { m_SetBaseForCreateDeliverable = value; }
        }

        #region Calendar

        public long ConvertDaysToMinutes(long Days)
        {
            return Days * WorkingMinutesPerDay;
        }

        // The first working instant at or after Value.
        private static DateTime ToWorkingTime(DateTime Value)
        {
            DateTime dayStart = Value.Date.AddHours(WorkingDayStartHour);
            if (Value >= Value.Date.AddHours(WorkingDayEndHour))
            {
                Value = Value.Date.AddDays(1).AddHours(WorkingDayStartHour);
            }
            else if (Value < dayStart)
            {
                Value = dayStart;
            }
            while (Value.DayOfWeek == DayOfWeek.Saturday || Value.DayOfWeek == DayOfWeek.Sunday)
            {
                Value = Value.Date.AddDays(1).AddHours(WorkingDayStartHour);
            }
            return Value;
        }

        private static DateTime AddWorkingMinutes(DateTime StartDate, long Minutes)
        {
            DateTime current = ToWorkingTime(StartDate);
            while (true)
            {
                long available = (long)(current.Date.AddHours(WorkingDayEndHour) - current).TotalMinutes;
                if (Minutes <= available)
                {
                    return current.AddMinutes(Minutes);
                }
                Minutes -= available;
                current = ToWorkingTime(current.Date.AddDays(1));
            }
        }

        private static DateTime SubtractWorkingMinutes(DateTime DueDate, long Minutes)
        {
            DateTime current = DueDate;
            // The last working instant at or before DueDate.
            while (true)
            {
                if (current.DayOfWeek == DayOfWeek.Saturday || current.DayOfWeek == DayOfWeek.Sunday || current <= current.Date.AddHours(WorkingDayStartHour))
                {
                    current = current.Date.AddDays(-1).AddHours(WorkingDayEndHour);
                }
                else if (current > current.Date.AddHours(WorkingDayEndHour))
                {
                    current = current.Date.AddHours(WorkingDayEndHour);
                }
                else
                {
                    break;
                }
            }
            while (true)
            {
                long available = (long)(current - current.Date.AddHours(WorkingDayStartHour)).TotalMinutes;
                if (Minutes <= available)
                {
                    return current.AddMinutes(-Minutes);
                }
                Minutes -= available;
                current = current.Date.AddDays(-1).AddHours(WorkingDayEndHour);
                while (current.DayOfWeek == DayOfWeek.Saturday || current.DayOfWeek == DayOfWeek.Sunday)
                {
                    current = current.AddDays(-1);
                }
            }
        }

        private static long WorkingMinutesBetween(DateTime StartDate, DateTime DueDate)
        {
            long minutes = 0;
            DateTime current = ToWorkingTime(StartDate);
            while (current < DueDate)
            {
                DateTime dayEnd = current.Date.AddHours(WorkingDayEndHour);
                DateTime end = DueDate < dayEnd ? DueDate : dayEnd;
                minutes += (long)(end - current).TotalMinutes;
                current = ToWorkingTime(dayEnd);
            }
            return minutes;
        }

        /// <summary>
        /// The instant DurationInMinutes working minutes after StartDate.
        /// </summary>
        public string GetDueDate(DateTime StartDate, string DurationInMinutes, ref DateTime DueDate)
        {
            long minutes;
            if (!long.TryParse((DurationInMinutes ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out minutes) || minutes < 0)
            {
                return PrepareErrorXML("PROCESSMANAGER_DURATION_INVALID", "The duration " + DurationInMinutes + " is not a number of minutes.");
            }
            DueDate = AddWorkingMinutes(StartDate, minutes);
            return null;
        }

        // The working minutes of an activity: ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION (given within the
        // activity, or its linked record), where the workbench keeps them, else the activity's own DURATION.
        private long GetDuration(XmlElement Activity)
        {
            string duration = GetText(Activity, "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
            long minutes;
            if (string.IsNullOrEmpty(duration))
            {
                duration = GetText(FindStoredRecord("ACTIVITYINFORMATION", GetLinks(Activity, "ACTIVITY_INFORMATION").FirstOrDefault()), "DURATION");
            }
            if (string.IsNullOrEmpty(duration))
            {
                duration = GetText(Activity, "DURATION");
            }
            long.TryParse(duration ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out minutes);
            return minutes;
        }

        #endregion

        #region Forward timeline

        /// <summary>
        /// Schedules the activities of the process forward: an activity starts when its last predecessor is due (a
        /// start activity when the process starts) and is due its DURATION later. The process keeps its start (FromDate
        /// gives it when it has none); FromDate (when after year 1) is the day that re-timing starts from: no activity
        /// scheduled again starts before it. Activities null or empty: every activity is scheduled; else the activities
        /// it names and everything after them, from the date given or later when a predecessor is due later; a named
        /// activity of a sub-process (at any depth) is scheduled there, with the sub-flow activity of this process above
        /// it. An activity whose information has STARTDATELOCKED 1 keeps its stored start unless a predecessor is due later.
        /// Completed activities keep theirs. TimeLineXML is the caller's and is left as it is; TotalDuration gives
        /// the working minutes of the process and ProcessDueDate its due date. A process that is the sub-flow of an
        /// activity moves that activity, and the parent process is scheduled on from it; a scheduled activity's own
        /// sub-flow process is scheduled from the activity's start, and the activity is due when that process is.
        /// </summary>
        public string CalculateTimeLine_Ex(string ProcessID, DateTime FromDate, List<ActivityInfo> Activities, ref string TimeLineXML, ref string TotalDuration, ref DateTime ProcessDueDate)
        {
            return CalculateTimeLine(ProcessID, default(DateTime), FromDate, Activities, null, ref TotalDuration, ref ProcessDueDate);
        }

        /// <summary>
        /// CalculateTimeLine_Ex after a deliverable was added to a project: the activities found in
        /// ConcurrentActivities (descendant ACTIVITY/ACTIVITYID, the project's timeline data read by the caller) are
        /// scheduled too, and with SetBaseForCreateDeliverable the new dates of the activities that Activities names (the
        /// new deliverable) and of their sub-flows are kept as their baseline.
        /// </summary>
        public string CalculateTimeLine_Ex_ForCreateDeliverable(string ProcessID, DateTime FromDate, List<ActivityInfo> Activities, XPathNavigator ConcurrentActivities,
            ref string TimeLineXML, ref string TotalDuration, ref DateTime ProcessDueDate)
        {
            try
            {
                List<ActivityInfo> activities = Activities == null ? new List<ActivityInfo>() : new List<ActivityInfo>(Activities);
                if (ConcurrentActivities != null)
                {
                    foreach (XPathNavigator activityID in ConcurrentActivities.Select("descendant::ACTIVITY/ACTIVITYID"))
                    {
                        ActivityInfo info = new ActivityInfo(activityID.Value.Trim(), "2");
                        if (!activities.Contains(info))
                        {
                            activities.Add(info);
                        }
                    }
                }
                return CalculateTimeLine(ProcessID, default(DateTime), FromDate, activities,
                    m_SetBaseForCreateDeliverable && Activities != null ? Activities.Select(a => a.ActivityID).ToList() : null, ref TotalDuration, ref ProcessDueDate);
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_CALCULATETIMELINE_FAILED", ex.Message);
            }
        }

        /// <summary>
        /// Schedules every activity of the process from StartDate, its new start (year 1: its own start); gives the
        /// process's working minutes and due date.
        /// </summary>
        public string NewCalculateTimeLine(string ProcessID, DateTime StartDate, out string TotalProcessDuration, out DateTime ProcessDueDate)
        {
            TotalProcessDuration = null;
            ProcessDueDate = default(DateTime);
            return CalculateTimeLine(ProcessID, StartDate, default(DateTime), null, null, ref TotalProcessDuration, ref ProcessDueDate);
        }

        private string CalculateTimeLine(string ProcessID, DateTime StartDate, DateTime FromDate, List<ActivityInfo> Activities, List<string> Baseline,
            ref string TotalDuration, ref DateTime ProcessDueDate)
        {
            try
            {
                m_ReadCache = null;
                return ScheduleProcess(ProcessID, StartDate, FromDate, Activities, Baseline, ref TotalDuration, ref ProcessDueDate);
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_CALCULATETIMELINE_FAILED", ex.Message);
            }
        }

        /// <summary>
        /// Schedules the process again after the start of the activities named by the keys of Activities was moved
        /// (UpdateActivityStartDates): WorkflowProcess holds the WORKFLOWPROCESSID.
        /// </summary>
        public string CalculateTimeLineForAutomaticActivity(Hashtable Activities, XPathNavigator WorkflowProcess)
        {
            try
            {
                XPathNavigator processID = WorkflowProcess == null ? null : WorkflowProcess.SelectSingleNode("descendant-or-self::WORKFLOWPROCESSID");
                List<ActivityInfo> activities = new List<ActivityInfo>();
                string totalDuration = null;
                DateTime dueDate = default(DateTime);

                if (processID == null)
                {
                    return PrepareErrorXML("PROCESS_NOT_FOUND", "No WORKFLOWPROCESSID is given.");
                }
                m_ReadCache = null;
                foreach (object activityID in Activities.Keys)
                {
                    DateTime startDate;
                    XmlElement activity = FindStoredRecord(Constants.ACTIVITY, activityID.ToString());
                    if (activity != null && TryReadDate(activity.SelectSingleNode(Constants.STARTDATE), out startDate))
                    {
                        activities.Add(new ActivityInfo(activityID.ToString(), "1", startDate));
                    }
                    else
                    {
                        activities.Add(new ActivityInfo(activityID.ToString(), "2"));
                    }
                }
                return ScheduleProcess(processID.Value.Trim(), default(DateTime), default(DateTime), activities, null, ref totalDuration, ref dueDate);
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_CALCULATETIMELINE_FAILED", ex.Message);
            }
        }

        // StartDate (when after year 1) is the new start of the process; the activities of Baseline get their new dates as
        // their baseline. An activity named with set "0" keeps its dates and what follows it is scheduled again.
        private string ScheduleProcess(string ProcessID, DateTime StartDate, DateTime FromDate, List<ActivityInfo> Activities, List<string> Baseline,
            ref string TotalDuration, ref DateTime ProcessDueDate, bool ScheduleParent = true)
        {
            XmlElement process = FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID);
            List<string> activityIDs;
            List<string[]> transitions;
            Dictionary<string, DateTime> starts = new Dictionary<string, DateTime>();
            Dictionary<string, DateTime> dues = new Dictionary<string, DateTime>();
            Dictionary<string, ActivityInfo> listed = new Dictionary<string, ActivityInfo>();
            HashSet<string> affected = new HashSet<string>();
            List<string> order = new List<string>();
            StringBuilder update = new StringBuilder();
            DateTime processStart;
            DateTime processDue;
            string error;

            if (process == null)
            {
                return PrepareErrorXML("PROCESS_NOT_FOUND", "Process " + ProcessID + " is not there.");
            }
            activityIDs = GetLinks(process, "PROCESS_ACTIVITY");
            transitions = GetTransitions(ProcessID);
            // A start activity starts when the process does: a transition into it is no predecessor (a sub-flow activity spliced
            // after the only activity of a process, its start and its end, leads back into it).
            transitions.RemoveAll(t => GetText(FindStoredRecord(Constants.ACTIVITY, t[1]), "STARTACTIVITY") == "True");
            if (StartDate.Year > 1)
            {
                processStart = ToWorkingTime(StartDate);
            }
            else if (!TryReadDate(process.SelectSingleNode(Constants.STARTDATE), out processStart))
            {
                processStart = ToWorkingTime(FromDate.Year > 1 ? FromDate : DateTime.Now);
            }

            // The activities to schedule.
            if (Activities == null || Activities.Count == 0)
            {
                affected.UnionWith(activityIDs);
            }
            else
            {
                Queue<string> pending = new Queue<string>();
                foreach (ActivityInfo info in Activities)
                {
                    foreach (string id in (info.ActivityID ?? "").Split(',').Select(i => i.Trim()))
                    {
                        if (!activityIDs.Contains(id))
                        {
                            // An activity of a sub-process: the sub-flow activity of this process above it is scheduled, and with it the sub-process.
                            string subFlowActivityID = GetSubFlowActivityAbove(id, ProcessID);
                            if (subFlowActivityID != null && affected.Add(subFlowActivityID))
                            {
                                pending.Enqueue(subFlowActivityID);
                            }
                            continue;
                        }
                        listed[id] = info;
                        if (info.SetCode != "0")
                        {
                            affected.Add(id);
                        }
                        pending.Enqueue(id);
                    }
                }
                while (pending.Count > 0)
                {
                    string id = pending.Dequeue();
                    foreach (string successor in transitions.Where(t => t[0] == id).Select(t => t[1]))
                    {
                        if (affected.Add(successor))
                        {
                            pending.Enqueue(successor);
                        }
                    }
                }
            }

            // Predecessors first.
            List<string> remaining = new List<string>(activityIDs);
            while (remaining.Count > 0)
            {
                string next = remaining.FirstOrDefault(id => transitions.Where(t => t[1] == id).All(t => !remaining.Contains(t[0]) || t[0] == id));
                if (next == null)
                {
                    return PrepareErrorXML("PROCESS_TRANSITIONS_CYCLIC", "The transitions of process " + ProcessID + " form a cycle.");
                }
                order.Add(next);
                remaining.Remove(next);
            }

            foreach (string id in order)
            {
                XmlElement activity = FindStoredRecord(Constants.ACTIVITY, id);
                DateTime start, due;
                ActivityInfo info;
                bool hasStart = TryReadDate(activity.SelectSingleNode(Constants.STARTDATE), out start);
                bool hasDue = TryReadDate(activity.SelectSingleNode("DUEDATE"), out due);

                if (!affected.Contains(id) || IsStatus(GetText(activity, "STATUS"), STATUS_COMPLETED))
                {
                    if (!hasStart)
                    {
                        start = processStart;
                    }
                    starts[id] = start;
                    dues[id] = hasDue ? due : AddWorkingMinutes(start, GetDuration(activity));
                    continue;
                }
                List<string> predecessors = transitions.Where(t => t[1] == id).Select(t => t[0]).ToList();
                DateTime stored = start;
                start = predecessors.Count == 0 ? processStart : predecessors.Select(p => dues[p]).Max();
                // A given start date holds unless a predecessor is due later.
                if (listed.TryGetValue(id, out info) && info.HasStartDate && (predecessors.Count == 0 || ToWorkingTime(info.StartDate) > start))
                {
                    start = ToWorkingTime(info.StartDate);
                }
                // So does the stored start of an activity whose information locks it (STARTDATELOCKED 1).
                if (hasStart && GetText(FindStoredRecord("ACTIVITYINFORMATION", GetLinks(activity, "ACTIVITY_INFORMATION").FirstOrDefault()), "STARTDATELOCKED") == "1"
                    && (predecessors.Count == 0 || ToWorkingTime(stored) > start))
                {
                    start = ToWorkingTime(stored);
                }
                if (FromDate > start)
                {
                    start = ToWorkingTime(FromDate);
                }
                due = AddWorkingMinutes(start, GetDuration(activity));
                // The sub-flow process of the activity runs from the activity's start; the activity is due when it is.
                bool baseline = Baseline != null && Baseline.Contains(id);
                foreach (string subFlowID in GetLinks(activity, "SUBFLOWACTIVITY").Where(p => FindStoredRecord(Constants.WORKFLOWPROCESS, p) != null))
                {
                    string subFlowDuration = null;
                    error = ScheduleProcess(subFlowID, start, default(DateTime), null, baseline ? GetLinks(FindStoredRecord(Constants.WORKFLOWPROCESS, subFlowID), "PROCESS_ACTIVITY") : null,
                        ref subFlowDuration, ref due, false);
                    if (error != null)
                    {
                        return error;
                    }
                }
                starts[id] = start;
                dues[id] = due;
                update.Append("<ACTIVITY><ACTIVITYID>" + id + "</ACTIVITYID><STARTDATE>" + DateToXml(start) + "</STARTDATE><DUEDATE>" + DateToXml(due) + "</DUEDATE>"
                    + (baseline ? "<BASELINESTARTDATE>" + DateToXml(start) + "</BASELINESTARTDATE><BASELINEDUEDATE>" + DateToXml(due) + "</BASELINEDUEDATE>" : "")
                    + "</ACTIVITY>");
            }

            processDue = dues.Count == 0 ? processStart : dues.Values.Max();
            update.Append("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID><STARTDATE>" + DateToXml(processStart) + "</STARTDATE><DUEDATE>"
                + DateToXml(processDue) + "</DUEDATE><DURATION>" + WorkingMinutesBetween(processStart, processDue) + "</DURATION></WORKFLOWPROCESS>");
            string updateXML = update.ToString();
            error = ExecuteEntityOperation("UPDATEDATA", ref updateXML);
            if (error != null)
            {
                return error;
            }
            TotalDuration = WorkingMinutesBetween(processStart, processDue).ToString(CultureInfo.InvariantCulture);
            ProcessDueDate = processDue;

            // The activity whose sub-flow this process is follows it, and its process is scheduled on from there.
            string parentActivityID = GetParentActivityID(ProcessID);
            if (parentActivityID != null && ScheduleParent)
            {
                string parentProcessID = GetProcessIDOfActivity(parentActivityID);
                string informationID = GetLinks(FindStoredRecord(Constants.ACTIVITY, parentActivityID), "ACTIVITY_INFORMATION").FirstOrDefault();
                string xml = "<ACTIVITY><ACTIVITYID>" + parentActivityID + "</ACTIVITYID><STARTDATE>" + DateToXml(processStart) + "</STARTDATE><DUEDATE>"
                    + DateToXml(processDue) + "</DUEDATE><DURATION>" + TotalDuration + "</DURATION></ACTIVITY>"
                    + (FindStoredRecord("ACTIVITYINFORMATION", informationID) == null ? "" : "<ACTIVITYINFORMATION><ACTIVITYINFORMATIONID>" + informationID
                        + "</ACTIVITYINFORMATIONID><DURATION>" + TotalDuration + "</DURATION></ACTIVITYINFORMATION>");
                error = ExecuteEntityOperation("UPDATEDATA", ref xml);
                if (error == null && parentProcessID != null)
                {
                    string parentDuration = null;
                    DateTime parentDue = default(DateTime);
                    error = ScheduleProcess(parentProcessID, default(DateTime), default(DateTime), new List<ActivityInfo> { new ActivityInfo(parentActivityID, "0") }, null,
                        ref parentDuration, ref parentDue);
                }
            }
            return error;
        }

        // The activity of process ProcessID whose sub-flow holds the activity ActivityID (through sub-flows at any depth), or null.
        private string GetSubFlowActivityAbove(string ActivityID, string ProcessID)
        {
            string processID = GetProcessIDOfActivity(ActivityID);
            while (processID != null && processID != ProcessID)
            {
                ActivityID = GetParentActivityID(processID);
                processID = ActivityID == null ? null : GetProcessIDOfActivity(ActivityID);
            }
            return processID == null ? null : ActivityID;
        }

        #endregion

        #region Reverse timeline

        /// <summary>
        /// Schedules the activities of DeliverableXML backwards from ProcessDueDate: an activity is due when its first
        /// successor starts (an end activity when the process is due). DeliverableXML is a WORKFLOWPROCESS with
        /// PROCESS_ACTIVITY/ACTIVITY (named by the workbench's ActivityDefinitionID attribute, else by ACTIVITYID; its
        /// time is GetDuration's) and PROCESS_TRANSITION/TRANSITION[FROMACTIVITY, TOACTIVITY] between those names. An
        /// activity that holds its task (SUBFLOWACTIVITY/WORKFLOWPROCESS, in the same form) runs from the first start to
        /// the last due of the task's activities, scheduled back from the activity's due date. The dates are written into
        /// DeliverableXML and given in UpdatedDateXML; ProcessStartdate is the earliest start and ProcessDuration the
        /// working time between start and due, in days when Mode is DAYS, else in minutes.
        /// </summary>
        public string CalculateReverseTimeLine(ref string DeliverableXML, string Mode, DateTime ProcessDueDate, ref double ProcessDuration,
            ref DateTime ProcessStartdate, ref string UpdatedDateXML)
        {
            try
            {
                XmlElement process = LoadXmlElement(DeliverableXML);
                StringBuilder updated = new StringBuilder("<ACTIVITYCOLLECTION>");
                string error = ScheduleBackwards(process, ProcessDueDate, updated, out ProcessStartdate);
                long minutes;

                if (error != null)
                {
                    return error;
                }
                minutes = WorkingMinutesBetween(ProcessStartdate, ProcessDueDate);
                ProcessDuration = string.Equals(Mode, "DAYS", StringComparison.OrdinalIgnoreCase) ? (double)minutes / WorkingMinutesPerDay : minutes;
                DeliverableXML = process.OuterXml;
                UpdatedDateXML = updated.Append("</ACTIVITYCOLLECTION>").ToString();
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_CALCULATEREVERSETIMELINE_FAILED", ex.Message);
            }
        }

        // CalculateReverseTimeLine's scheduling of one process element (the deliverable, or the task of one of its activities).
        private string ScheduleBackwards(XmlElement Process, DateTime DueDate, StringBuilder Updated, out DateTime StartDate)
        {
            List<XmlElement> activities = Process.SelectNodes("PROCESS_ACTIVITY/ACTIVITY").OfType<XmlElement>().ToList();
            List<string[]> transitions = Process.SelectNodes("PROCESS_TRANSITION/TRANSITION").OfType<XmlElement>()
                .Select(t => new[] { GetText(t, "FROMACTIVITY"), GetText(t, "TOACTIVITY") }).ToList();
            Dictionary<string, DateTime> starts = new Dictionary<string, DateTime>();
            Func<XmlElement, string> name = a => GetText(a, "@ActivityDefinitionID | " + Constants.ACTIVITYID);

            StartDate = DueDate;
            while (starts.Count < activities.Count)
            {
                XmlElement next = activities.FirstOrDefault(a => !starts.ContainsKey(name(a)) && transitions.Where(t => t[0] == name(a)).All(t => starts.ContainsKey(t[1])));
                if (next == null)
                {
                    return PrepareErrorXML("PROCESS_TRANSITIONS_CYCLIC", "The transitions of the process form a cycle.");
                }
                string id = name(next);
                List<DateTime> successorStarts = transitions.Where(t => t[0] == id).Select(t => starts[t[1]]).ToList();
                DateTime activityDue = successorStarts.Count == 0 ? DueDate : successorStarts.Min();
                DateTime activityStart = SubtractWorkingMinutes(activityDue, GetDuration(next));
                XmlElement task = next.SelectSingleNode("SUBFLOWACTIVITY/" + Constants.WORKFLOWPROCESS) as XmlElement;
                string error = task == null ? null : ScheduleBackwards(task, activityDue, Updated, out activityStart);
                if (error != null)
                {
                    return error;
                }
                starts[id] = activityStart;
                SetText(next, Constants.STARTDATE, "").InnerXml = DateToXml(activityStart);
                SetText(next, "DUEDATE", "").InnerXml = DateToXml(activityDue);
                Updated.Append("<ACTIVITY><ACTIVITYID>" + id + "</ACTIVITYID><STARTDATE>" + DateToXml(activityStart) + "</STARTDATE><DUEDATE>" + DateToXml(activityDue) + "</DUEDATE></ACTIVITY>");
            }
            StartDate = starts.Count == 0 ? DueDate : starts.Values.Min();
            SetText(Process, Constants.STARTDATE, "").InnerXml = DateToXml(StartDate);
            SetText(Process, "DUEDATE", "").InnerXml = DateToXml(DueDate);
            return null;
        }

        #endregion

        #region Percent done

        /// <summary>
        /// Sets the process's PERCENTDONE, kept on its WORKFLOWPROCESSINFO, from its activities' (kept on their
        /// ACTIVITYINFORMATION; each weighted by its DURATION, a done one, Completed or Cancelled, counting 100). The
        /// activity whose sub-flow the process is takes the same percent; with RollUp its process is worked out again,
        /// and so on up.
        /// </summary>
        public string CalculatePercentDoneForParent(string ProcessID, bool RollUp)
        {
            try
            {
                m_ReadCache = null;
                XmlElement process = FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID);
                double weighted = 0, total = 0, sum = 0;
                int count = 0;
                int percent;
                string xml;
                string error;

                if (process == null)
                {
                    return PrepareErrorXML("PROCESS_NOT_FOUND", "Process " + ProcessID + " is not there.");
                }
                foreach (string activityID in GetLinks(process, "PROCESS_ACTIVITY"))
                {
                    XmlElement activity = FindStoredRecord(Constants.ACTIVITY, activityID);
                    double activityPercent;
                    if (activity == null)
                    {
                        continue;
                    }
                    if (IsDone(GetText(activity, "STATUS")))
                    {
                        activityPercent = 100;
                    }
                    else
                    {
                        double.TryParse(GetText(FindStoredRecord("ACTIVITYINFORMATION", GetLinks(activity, "ACTIVITY_INFORMATION").FirstOrDefault()), "PERCENTDONE") ?? "0",
                            NumberStyles.Float, CultureInfo.InvariantCulture, out activityPercent);
                    }
                    weighted += activityPercent * GetDuration(activity);
                    total += GetDuration(activity);
                    sum += activityPercent;
                    count++;
                }
                percent = (int)Math.Round(total > 0 ? weighted / total : (count > 0 ? sum / count : 0));
                xml = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID>" + PercentDoneXML(process, "PROCESS_INFORMATION", "WORKFLOWPROCESSINFO", percent) + "</WORKFLOWPROCESS>";
                string parentActivityID = GetParentActivityID(ProcessID);
                if (parentActivityID != null)
                {
                    xml += "<ACTIVITY><ACTIVITYID>" + parentActivityID + "</ACTIVITYID>"
                        + PercentDoneXML(FindStoredRecord(Constants.ACTIVITY, parentActivityID), "ACTIVITY_INFORMATION", "ACTIVITYINFORMATION", percent) + "</ACTIVITY>";
                }
                error = ExecuteEntityOperation("UPDATEDATA", ref xml);
                if (error != null || !RollUp || parentActivityID == null)
                {
                    return error;
                }
                string parentProcessID = GetProcessIDOfActivity(parentActivityID);
                return parentProcessID == null ? null : CalculatePercentDoneForParent(parentProcessID, true);
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_CALCULATEPERCENTDONE_FAILED", ex.Message);
            }
        }

        // The relation Relation of Record with its information record (the linked one, else a new one) holding Percent.
        private static string PercentDoneXML(XmlElement Record, string Relation, string InformationType, int Percent)
        {
            string informationID = GetLinks(Record, Relation).FirstOrDefault();
            return "<" + Relation + " TYPE='RELATION'><" + InformationType + ">" + (informationID == null ? "" : "<" + InformationType + "ID>" + informationID + "</" + InformationType + "ID>")
                + "<PERCENTDONE>" + Percent + "</PERCENTDONE></" + InformationType + "></" + Relation + ">";
        }

        #endregion
    }
}
