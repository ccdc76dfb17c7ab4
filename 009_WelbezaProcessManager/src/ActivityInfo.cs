using System;

namespace Welbeza
{
    /// <summary>
    /// One activity handed to the timeline calculation: its id, its set ("1" an activity of the initial set, "2" a
    /// successor; both are scheduled again) and, when given, the start date to use.
    /// Two ActivityInfo are equal when they name the same activity.
    /// </summary>
    public class ActivityInfo
    {
        private string m_ActivityID;
        private string m_SetCode;
        private DateTime m_StartDate;
        private bool m_HasStartDate;

        public ActivityInfo(string ActivityID, string SetCode)
        {
            m_ActivityID = ActivityID;
            m_SetCode = SetCode;
        }

        public ActivityInfo(string ActivityID, string SetCode, DateTime StartDate)
            : this(ActivityID, SetCode)
        {
            m_StartDate = StartDate;
            m_HasStartDate = StartDate.Year > 1;
        }

        public string ActivityID
        {
            get { return m_ActivityID; }
        }

        public string SetCode
        {
            get { return m_SetCode; }
        }

        public DateTime StartDate
        {
            get { return m_StartDate; }
        }

        public bool HasStartDate
        {
            get { return m_HasStartDate; }
        }

        public override bool Equals(object obj)
        {
            ActivityInfo other = obj as ActivityInfo;
            return other != null && string.Equals(other.m_ActivityID, m_ActivityID);
        }

        public override int GetHashCode()
        {
            return m_ActivityID == null ? 0 : m_ActivityID.GetHashCode();
        }
    }
}
