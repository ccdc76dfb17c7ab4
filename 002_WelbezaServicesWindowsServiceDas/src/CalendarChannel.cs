/*
 * Builds the HTML of a calendar channel. It runs the channel's configured search as the requesting
 * user and works out the date range to show. It then builds the search filters that limit
 * holidays, events and allocations to that range, and hands all of this to CalendarRendition,
 * which writes into the caller's StringBuilder. The configuration node is only read: the search is
 * copied before session details are written into it.
 */
using System;
using System.Text;
using System.Xml;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;

namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    /// <summary>
    /// The calendar channel: runs the channel's configured search, limits the holiday, event and
    /// allocation look-ups to the requested date range, and has CalendarRendition render the result.
    /// </summary>
    public class CalendarChannel : ChannelBase
    {
        /// <summary>
        /// Any failure throws: a missing SEARCH node, an error message from the search engine, or
        /// search output that isn't XML. No HTML is appended in those cases.
        /// </summary>
        protected override void GenerateChannel(ref StringBuilder HTML)
        {
            StandardParameters Standardparameters = MyContextData.InputData.Standardparameters;
            XmlDocument SearchOutputDoc = new XmlDocument();
            XmlElement SearchNode;
            XmlElement SessionInfoNode;
            string SearchOutput = null;
            string Message = null;
            DateTime StartDate;
            DateTime EndDate;
            CalendarRendition Rendition;

            SearchNode = (XmlElement)ConfigurationNode.SelectSingleNode("CONFIGURATION/SEARCHINPUT/INPUTXML/SEARCHCOLLECTION/SEARCH");
            if (SearchNode == null)
                throw new Exception("The channel configuration has no CONFIGURATION/SEARCHINPUT/INPUTXML/SEARCHCOLLECTION/SEARCH.");

            // The search runs for the requesting session.
            SearchNode = (XmlElement)SearchNode.CloneNode(true);
            // Because the node is a deep copy, the session attributes never reach the shared
            // ConfigurationNode. A missing SESSIONINFO is created and placed after TARGETOBJECT.
            // When there is no TARGETOBJECT, InsertAfter gets a null reference and puts it first.
            SessionInfoNode = (XmlElement)SearchNode.SelectSingleNode("SESSIONINFO");
            if (SessionInfoNode == null)
            {
                SessionInfoNode = SearchNode.OwnerDocument.CreateElement("SESSIONINFO");
                SearchNode.InsertAfter(SessionInfoNode, SearchNode.SelectSingleNode("TARGETOBJECT"));
            }
            SessionInfoNode.SetAttribute("Language", Standardparameters.Language);
            SessionInfoNode.SetAttribute("TenantName", Standardparameters.TenantName);
            SessionInfoNode.SetAttribute("UserID", Standardparameters.UserID);
            SessionInfoNode.SetAttribute("SessionID", Standardparameters.SessionID);

            // A non-empty message means the search failed, and SearchOutput is not used.
            Message = new Welbeza.Services.Engines.WelbezaSearch().GetHierarchialData(SearchNode.OuterXml, ref SearchOutput);
            if (!String.IsNullOrEmpty(Message))
                throw new Exception(Message);
            SearchOutputDoc.LoadXml(SearchOutput);

            GetRequestedRange(out StartDate, out EndDate);

            Rendition = new CalendarRendition(this);
            // Month and year come only from StartDate, as two-digit and four-digit text, so a
            // range that spans several months displays its first month.
            Rendition.displayMonth = StartDate.ToString("MM");
            Rendition.displayYear = StartDate.ToString("yyyy");
            // Holiday and event filters are numbered 2 to 5, which leaves ID 1 unused here, and no
            // FILTERCOMBINATION is added for them. Only the allocation list is wrapped and
            // combined.
            Rendition.HolidayFilterList = PrepareOverlapFilters(2, "FROMDATE", "TODATE", StartDate, EndDate);
            Rendition.EventFilterList = PrepareOverlapFilters(2, "EVENTSTARTDATE", "EVENTENDDATE", StartDate, EndDate);
            // The combination reads the allocation filters 1 to 4 as: start in range, or end in
            // range, or (start on or before StartDate and end on or after EndDate).
            Rendition.AllocationFilterList = "<FILTERLIST>" + PrepareOverlapFilters(1, "FROMDATE", "TODATE", StartDate, EndDate) + "<FILTERCOMBINATION>((1) OR (2) OR ((3) AND (4)))</FILTERCOMBINATION></FILTERLIST>";

            Rendition.RenderFlexCalendar(ConfigurationNode, SearchOutputDoc, ref HTML);
        }

        /// <summary>
        /// The range asked for in Params/STARTDATE and Params/ENDDATE, else the current month.
        /// </summary>
        private void GetRequestedRange(out DateTime StartDate, out DateTime EndDate)
        {
            XmlNode StartNode = null;
            XmlNode EndNode = null;

            // Without AdditionalInfoNode, both nodes stay null and the current month is used.
            if (AdditionalInfoNode != null)
            {
                StartNode = AdditionalInfoNode.SelectSingleNode("Params/STARTDATE");
                EndNode = AdditionalInfoNode.SelectSingleNode("Params/ENDDATE");
            }
            // Both dates must be present and parse with the current culture. If either one fails,
            // both are replaced, even a start date that did parse.
            if (StartNode != null && EndNode != null && DateTime.TryParse(StartNode.InnerText, out StartDate) && DateTime.TryParse(EndNode.InnerText, out EndDate))
                return;

            StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // The first of next month minus one day is the last day of this month; for February in
            // a leap year, that gives the 29th.
            EndDate = StartDate.AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// Four filters, numbered from FirstFilterID, that together find the records whose
        /// StartField..EndField period overlaps the range: a start inside it, an end inside it, or a
        /// period that spans it.
        /// </summary>
        private static string PrepareOverlapFilters(int FirstFilterID, string StartField, string EndField, DateTime StartDate, DateTime EndDate)
        {
            // The four filters appear in a fixed order, start-in, end-in, start-before and
            // end-after. FirstFilterID 1 gives IDs 1 to 4, which matches the allocation
            // FILTERCOMBINATION.
            StringBuilder Filters = new StringBuilder();
            Filters.Append(PrepareFilter(FirstFilterID, StartField, "INRANGE", "<VALUE Order='1'>" + PrepareDate(StartDate) + "</VALUE><VALUE Order='2'>" + PrepareDate(EndDate) + "</VALUE>"));
            Filters.Append(PrepareFilter(FirstFilterID + 1, EndField, "INRANGE", "<VALUE Order='1'>" + PrepareDate(StartDate) + "</VALUE><VALUE Order='2'>" + PrepareDate(EndDate) + "</VALUE>"));
            Filters.Append(PrepareFilter(FirstFilterID + 2, StartField, "LESSTHANEQUALTO", "<VALUE>" + PrepareDate(StartDate) + "</VALUE>"));
            Filters.Append(PrepareFilter(FirstFilterID + 3, EndField, "GREATERTHANEQUALTO", "<VALUE>" + PrepareDate(EndDate) + "</VALUE>"));
            return Filters.ToString();
        }

        private static string PrepareFilter(int FilterID, string Expression, string Operator, string Value)
        {
            // Every part is concatenated into the XML unescaped. The callers pass fixed field
            // names, operators and markup built by PrepareDate.
            return "<FILTER><FILTERID>" + FilterID + "</FILTERID><EXPRESSION>" + Expression + "</EXPRESSION><OPERATOR>" + Operator
                + "</OPERATOR><EXPRESSIONVALUE>" + Value + "</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE></FILTER>";
        }

        private static string PrepareDate(DateTime Date)
        {
            // Day and month are written unpadded, so the 5th gives <DAY>5</DAY>. The time of day
            // is dropped.
            return "<DAY>" + Date.Day + "</DAY><MONTH>" + Date.Month + "</MONTH><YEAR>" + Date.Year + "</YEAR>";
        }
    }
}
