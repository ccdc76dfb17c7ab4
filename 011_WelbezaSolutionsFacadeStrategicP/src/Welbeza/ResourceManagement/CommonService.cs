/*
 * Builds the calendar markup for a date range in two passes. The first keeps only the tenant's
 * stored holidays that fall inside the range. The second walks the range day by day to list
 * Saturdays and Sundays. The two lists are built in separate buffers and joined at the end,
 * holidays first. Both ends of the range are inclusive, and a range whose end comes before its
 * start yields two empty lists.
 */
using System;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade.ResourceManagement
{
    /// <summary>
    /// Calendar data of the resource charts: the standard holidays (HOLIDAY records of the tenant's
    /// entity store, each with NAME and HOLIDAYDATE as DAY/MONTH/YEAR) and the weekends of a range.
    /// </summary>
    public class CommonService
    {
        private Session m_Session;

        public CommonService(Session session)
        {
            m_Session = session;
        }

        /// <summary>
        /// &lt;HOLIDAYLIST&gt;&lt;HOLIDAY DATE='yyyy/MM/dd' NAME='...'/&gt;&lt;/HOLIDAYLIST&gt;&lt;WEEKENDLIST&gt;&lt;WEEKEND DATE='yyyy/MM/dd'/&gt;&lt;/WEEKENDLIST&gt;
        /// for the days from StartDate to EndDate (both yyyy/MM/dd).
        /// </summary>
        public string GetSTDHolidaysAndWeekends(string StartDate, string EndDate)
        {
            // ParseExact with the invariant culture accepts only the exact yyyy/MM/dd form and
            // throws on anything else, before the store is read.
            DateTime start = DateTime.ParseExact(StartDate, "yyyy/MM/dd", CultureInfo.InvariantCulture);
            DateTime end = DateTime.ParseExact(EndDate, "yyyy/MM/dd", CultureInfo.InvariantCulture);
            StringBuilder holidays = new StringBuilder("<HOLIDAYLIST>");
            StringBuilder weekends = new StringBuilder("<WEEKENDLIST>");
            XmlDocument records = new EntityStore(m_Session.Tenant).Load("HOLIDAY");
            // The predicate skips HOLIDAY records that have no HOLIDAYDATE/YEAR, so only dated
            // records are turned into DateTime values.
            foreach (XmlElement holiday in records.DocumentElement.SelectNodes("HOLIDAY[HOLIDAYDATE/YEAR]"))
            {
                DateTime day = new DateTime(int.Parse(holiday.SelectSingleNode("HOLIDAYDATE/YEAR").InnerText),
                                            int.Parse(holiday.SelectSingleNode("HOLIDAYDATE/MONTH").InnerText),
                                            int.Parse(holiday.SelectSingleNode("HOLIDAYDATE/DAY").InnerText));
                if (day >= start && day <= end)
                {
                    XmlNode name = holiday.SelectSingleNode("NAME");
                    holidays.AppendFormat("<HOLIDAY DATE='{0}' NAME='{1}'/>", day.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture),
                                          SecurityElement.Escape(name == null ? "" : name.InnerText));
                }
            }
            // Every day is tested on its own, so any seven consecutive days always yield exactly
            // two WEEKEND entries, one Saturday and one Sunday.
            for (DateTime day = start; day <= end; day = day.AddDays(1))
            {
                if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
                {
                    weekends.AppendFormat("<WEEKEND DATE='{0}'/>", day.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
                }
            }
            return holidays.Append("</HOLIDAYLIST>").ToString() + weekends.Append("</WEEKENDLIST>").ToString();
        }
    }
}
