/*
 * Writes a calendar's events into a new .xlsx file in the tenant's outbox and returns the
 * generated file name. GenerateExcelReport reads the view, display ranges and options from the
 * invoking channel's additional-info node, and reads the series definitions and Event elements
 * from the graph data document. For each display range it gets a start and end date, either
 * through GetMonthRange (fiscal configuration or plain calendar month) or, in week view, from
 * STARTDATE/ENDDATE. It then selects the overlapping events with an XPath query built through
 * ToXPathLiteral and formats each cell with GetFormatedValue. ShowConsolidatedListForExcel has to
 * be set before GenerateExcelReport runs for the single-list layout to take effect.
 */
using System;
using System.Xml; 
using System.Globalization;
using System.Xml.XPath;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Welbeza.Services.WindowsService.DashboardGenerator;


namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    /// <summary>
    /// Contains the funtionalit to generate the Calendar Channel excel. 
    /// </summary>
    internal class  GenerateCalendarExcelReport
    {        
        /// <summary>
        /// Channel whose context supplies the standard parameters, the cache manager and the
        /// additional-info node; the constructor and GenerateExcelReport both read from it.
        /// </summary>
        private ChannelBase InvokerChannel; 
        private XmlNode iConfigurationNode = null;        
   
        /// <summary>
        /// Copied once from the channel's standard parameters in the constructor; tenant and
        /// language select every localization and format lookup below.
        /// </summary>
        string m_TenantName = null;
        string m_Language = null;
        string m_SessionID = null;
        string m_UserID = null;
        /// <summary>
        /// Both are filled at the start of GenerateExcelReport and read by GetFormatedValue, so
        /// formatting only works after a report run has set them.
        /// </summary>
        string m_FormatXMLPath = null;
        CultureInfo m_CustomCultureObject = null;

        /// <summary>
        /// For spreadsheet integration to dump all the events of Calendar Channel in one consolidated list
        /// </summary>
        bool m_ShowConsolidatedListForExcel = false;
        /// <summary>
        /// Write-only switch; when true and the view is not WEEK, each series lists its events once
        /// across all ranges under a single range title instead of being repeated for every range.
        /// </summary>
        public bool ShowConsolidatedListForExcel
        {
            set
            {
                this.m_ShowConsolidatedListForExcel = value;
            }
        }

        public XmlNode ConfigurationNode
        {
            set
            {
                iConfigurationNode = value;
            }
        }

        /// <summary>
        /// Reads tenant, language, session and user from the channel right away, so the channel's
        /// context and input data must already be populated when this generator is created.
        /// </summary>
        public GenerateCalendarExcelReport(ChannelBase ChannelInstance)
        {
            InvokerChannel = ChannelInstance;
            m_TenantName = InvokerChannel.MyContextData.InputData.Standardparameters.TenantName;
            m_Language = InvokerChannel.MyContextData.InputData.Standardparameters.Language;
            m_SessionID = InvokerChannel.MyContextData.InputData.Standardparameters.SessionID;
            m_UserID = InvokerChannel.MyContextData.InputData.Standardparameters.UserID;
        }

        /// <summary>
        /// Generate Excel reort for Calendar Channel
        /// </summary>
        /// <param name="GraphDataXmlDoc">Xml Document containing gennerated Graph Data</param>
        /// <param name="str_ReportFileName">File Name of the report</param>
        /// <returns>Returns the name of the generated file in the outbox</returns>
        public string GenerateExcelReport(ref XmlDocument GraphDataXmlDoc, out string str_ReportFileName)
        {            
            string ExportExcelFileLocation = null;
            string str_ExportExcelFilePath = null;
            string str_GUID = null;
            string str_DisplayRange = null;
            string str_Header = null;
            string str_Type = null;
            string str_Label = null;
            string str_AttributeDataType = null;
            string str_AttributeName = null;
            string str_ExcelDataString = null;
            string str_StartDate = null;
            string str_EndDate = null;
            string str_CalendarView = null;
            string str_EventGuid = null;
            string str_FormatLanguage = null;
            XmlNodeList oSeriesNodeList = null;
            XmlNodeList oSeriesAttributeList = null;
            XmlNodeList xnl_EventNodes = null;
            XmlNodeList xnl_DisplayRangeNodes = null;
            XmlNode xn_Params = null;
            XmlNode xn_EventCalendarView = null;
            XmlNode xn_CalendarTitle = null;            
            List<string> monthRows = null;
            List<string> eventData = null;
            bool IsEventRodHasDataOnlyInHeaders = true;
            int columncount = 0;
            Dictionary<int, string> keepTrackOfDatatypes = null;
            int coloumnIndexCounter = 0;

            try
            {
                // Cleared first so that a missing outbox path or a failed CreateSpreadsheet leaves
                // the display name null.
                str_ReportFileName = null;
                InvokerChannel.MyContextData.Cachemanger.GetOutBoxPath(ref InvokerChannel.MyContextData.InputData.Standardparameters, ref ExportExcelFileLocation);

                if (!string.IsNullOrEmpty(ExportExcelFileLocation))
                {
                    // The file on disk is named with a new GUID plus .xlsx and joined to the
                    // outbox folder with a backslash; the readable name goes out separately
                    // through str_ReportFileName.
                    str_GUID = Guid.NewGuid().ToString() + ".xlsx";
                    str_ExportExcelFilePath = ExportExcelFileLocation + @"\" + str_GUID;
                    SpreadSheetBaseClass spreadsheet = null;
                    spreadsheet = new SpreadSheetBaseClass();
                    if (spreadsheet.CreateSpreadsheet(str_ExportExcelFilePath))
                    {
                        // Holds the Params element with the CALENDARVIEW and
                        // GENERATEEXCELREPORT/DISPLAYRANGE settings read below.
                        xn_Params = InvokerChannel.AdditionalInfoNode;

                        // Set the customised culture for format
                        this.m_FormatXMLPath = ALCommon.GetFormatDetails(this.m_TenantName, ref str_FormatLanguage);
                        // The CultureInfo constructor throws on a null or unknown culture name,
                        // which ends the whole report.
                        this.m_CustomCultureObject = new CultureInfo(str_FormatLanguage);                        

                        // Fetch Calendar View
                        xn_EventCalendarView = xn_Params.SelectSingleNode("Params/CALENDARVIEW");
                        // A missing or empty view falls back to MONTH; the view is compared
                        // upper-cased everywhere, so 'week' and 'WEEK' behave alike.
                        if (xn_EventCalendarView != null && !string.IsNullOrEmpty(xn_EventCalendarView.InnerText))
                        {
                            str_CalendarView = xn_EventCalendarView.InnerText;
                        }
                        else
                        {
                            str_CalendarView = "MONTH";
                        }

                        // Fetch calendar title
                        xn_CalendarTitle = GraphDataXmlDoc.SelectSingleNode("Calendar");
                        if (xn_CalendarTitle != null)
                        {
                            str_Header = ((XmlElement)xn_CalendarTitle).GetAttribute("CalendarName");
                            if (!string.IsNullOrEmpty(str_Header))
                            {
                                // Appends the localized view name; for example, 'Sales' in MONTH
                                // view becomes 'Sales-' followed by the CC_Month_View text. Any
                                // other view keeps the bare calendar name.
                                switch (str_CalendarView.ToUpper())
                                {
                                    case "MONTH":
                                        str_Header = str_Header + "-" + Localization.GetStringByPath("ALResource", m_TenantName, m_Language, "CC_Month_View");
                                        break;
                                    case "WEEK":
                                        str_Header = str_Header + "-" + Localization.GetStringByPath("ALResource", m_TenantName, m_Language, "CC_Week_View");
                                        break;
                                    case "GANTT":
                                        str_Header = str_Header + "-" + Localization.GetStringByPath("ALResource", m_TenantName, m_Language, "CC_Gantt_View");
                                        break;
                                }
                            }
                            else
                            {
                                // Without a calendar name the header is only the localized
                                // month-view text, whatever the view is.
                                str_Header = Localization.GetStringByPath("ALResource", m_TenantName, m_Language, "CC_Month_View");
                            }
                        }
                        else
                        {
                            str_Header = Localization.GetStringByPath("ALResource", m_TenantName, m_Language, "CC_Month_View");
                        }
                        // Taken before truncation, so the report name keeps the full header and
                        // only the sheet name is shortened.
                        str_ReportFileName = str_Header + ".xlsx";

                        // Excel does now allow to have more than 31 character in a sheet name thats why need to truncate the Header if its length is more tha 31 chanracters
                        if (str_Header.Length > 31)
                        {
                            // Keeps the first 28 characters and adds three dots, so a 40-character
                            // header becomes exactly 31 characters.
                            str_Header = str_Header.Remove(28);
                            str_Header = str_Header + "...";
                        }

                        // Each ExcelConfigure element is one series: a type attribute matched
                        // against Event types, an optional DisplayHeader, and Attribute children
                        // giving the column label, event attribute name and data type. With no
                        // series no sheet is added, but the spreadsheet is still closed.
                        oSeriesNodeList = GraphDataXmlDoc.SelectNodes("Calendar/SeriesCollection/ExcelConfigure");
                        if (oSeriesNodeList != null && oSeriesNodeList.Count > 0)
                        {
                            string worksheetName = spreadsheet.AddSheet(str_Header);

                            // Select maxcoloumn count to write the sheet
                            foreach (XmlNode oSeriesNode in oSeriesNodeList)
                            {
                                // Columns are declared for the widest series; for example, series
                                // with 3 and 5 attributes give 5 columns.
                                oSeriesAttributeList = oSeriesNode.SelectNodes("Attribute");
                                if (oSeriesAttributeList.Count > columncount)
                                {
                                    columncount = oSeriesAttributeList.Count;
                                }
                            }

                            // Column definitions are written and closed before sheet data starts;
                            // every column is declared STRING here, and per-cell types are passed
                            // later with each event row.
                            spreadsheet.StartWritingColumns(worksheetName);
                            for (uint columnIndex = 0; columnIndex < columncount; columnIndex++)
                            {
                                spreadsheet.CreateColumnWidth(worksheetName, "STRING", columnIndex, columnIndex, "");
                            }
                            spreadsheet.EndWritingColumns(worksheetName);
                            spreadsheet.StartWritingSheetData(worksheetName);

                            // Consolidated layout: one range title, then each series once with its
                            // events from all ranges. WEEK view always takes the per-range layout
                            // below.
                            if (m_ShowConsolidatedListForExcel && str_CalendarView.ToUpper() != "WEEK")
                            {
                                // Incase of Confirgured months add the selected range.
                                xnl_DisplayRangeNodes = xn_Params.SelectNodes("Params/GENERATEEXCELREPORT/DISPLAYRANGE/RANGE");
                                if (xnl_DisplayRangeNodes.Count > 0)
                                {
                                    // The title runs from the first to the last RANGE entry in
                                    // document order; for example, 'January 2013' and 'March 2013'
                                    // give the localized 'January 2013 - March 2013'.
                                    string str_MonthRange = GetLocalizedMonthName(xnl_DisplayRangeNodes.Item(0).InnerText) + " - " + GetLocalizedMonthName(xnl_DisplayRangeNodes.Item(xnl_DisplayRangeNodes.Count - 1).InnerText);  
                                    if (!string.IsNullOrEmpty(str_MonthRange))
                                    {
                                        monthRows = new List<string>();
                                        monthRows.Add(str_MonthRange);
                                        spreadsheet.AddDataRow(worksheetName, monthRows, true);
                                    }

                                    // draw empty line
                                    monthRows = new List<string>();
                                    spreadsheet.AddDataRow(worksheetName, monthRows, true);
                                }

                                foreach (XmlNode oSeriesNode in oSeriesNodeList)
                                {
                                    monthRows = new List<string>();
                                    str_Type = ((XmlElement)oSeriesNode).GetAttribute("type");
                                    str_ExcelDataString = ((XmlElement)oSeriesNode).GetAttribute("DisplayHeader");
                                    if (!string.IsNullOrEmpty(str_ExcelDataString))
                                    {
                                        monthRows.Add(str_ExcelDataString);
                                        spreadsheet.AddDataRow(worksheetName, monthRows, true);
                                    }

                                    monthRows = new List<string>();
                                    
                                    oSeriesAttributeList = oSeriesNode.SelectNodes("Attribute");                                    

                                    foreach (XmlNode xn_SeriesAttribute in oSeriesAttributeList)
                                    {
                                        str_Label = ((XmlElement)xn_SeriesAttribute).GetAttribute("Label");
                                        if (!string.IsNullOrEmpty(str_Label))
                                        {
                                            monthRows.Add(str_Label);
                                        }
                                    }
                                    spreadsheet.AddDataRow(worksheetName, monthRows, true);
                                    
                                    xnl_DisplayRangeNodes = xn_Params.SelectNodes("Params/GENERATEEXCELREPORT/DISPLAYRANGE/RANGE");
                                    // Event ids already written for this series, so an event that
                                    // overlaps several months is listed once. The table is new for
                                    // each series, so the same event can appear again under
                                    // another series with the same type.
                                    Hashtable iHashCollectEvents = new Hashtable();
                                    foreach (XmlNode oDisplayRangeData in xnl_DisplayRangeNodes)
                                    {
                                        // Resolves each RANGE text to dates; when no dates come
                                        // back, for example because the fiscal configuration file
                                        // does not exist, that range adds no events.
                                        GetMonthRange(oDisplayRangeData.InnerText, GraphDataXmlDoc, out str_StartDate, out str_EndDate);
                                        if (!string.IsNullOrEmpty(str_Type) && !string.IsNullOrEmpty(str_StartDate) && !string.IsNullOrEmpty(str_EndDate))
                                        {
                                            // Selects events of this series type, compared
                                            // case-insensitively for ASCII letters, that overlap
                                            // the range. Slashes are stripped so XPath compares
                                            // the dates as numbers: an event 2013/01/25-2013/02/03
                                            // matches 2013/02/01-2013/02/28 because 20130203 >=
                                            // 20130201 and 20130125 <= 20130228. The ordering
                                            // holds only when both sides are zero-padded year,
                                            // month, day.
                                            xnl_EventNodes = GraphDataXmlDoc.SelectNodes("//Event[(translate(@type,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')= " + ToXPathLiteral(str_Type.ToUpper()) + ") and (translate(@enddate,'/','') >= translate(" + ToXPathLiteral(str_StartDate) + ",'/','')) and (translate(@startdate,'/','') <= translate(" + ToXPathLiteral(str_EndDate) + ",'/',''))]");
                                            foreach (XmlNode oEventNode in xnl_EventNodes)
                                            {
                                                str_EventGuid = ((XmlElement)oEventNode).GetAttribute("id");
                                                if (!iHashCollectEvents.Contains(str_EventGuid))
                                                {
                                                    iHashCollectEvents.Add(str_EventGuid, "Added");
                                                    eventData = new List<string>();
                                                    keepTrackOfDatatypes = new Dictionary<int, string>(); // So that we will reset header based on these valules
                                                    IsEventRodHasDataOnlyInHeaders = true; // reset to true for every row
                                                    coloumnIndexCounter = 0;
                                                    // Cells follow the series attribute order. A missing
                                                    // event attribute becomes a single space so the
                                                    // later cells keep their columns, and its datatype
                                                    // is still recorded under the column index.
                                                    foreach (XmlNode xn_SeriesAttribute in oSeriesAttributeList)
                                                    {
                                                        str_AttributeDataType = ((XmlElement)xn_SeriesAttribute).GetAttribute("Datatype");
                                                        str_AttributeName = ((XmlElement)xn_SeriesAttribute).GetAttribute("Name");
                                                        str_ExcelDataString = ((XmlElement)oEventNode).GetAttribute(str_AttributeName);
                                                        if (!string.IsNullOrEmpty(str_ExcelDataString))
                                                        {
                                                            str_ExcelDataString = GetFormatedValue(str_AttributeDataType, str_ExcelDataString);
                                                            if (!string.IsNullOrEmpty(str_ExcelDataString))
                                                            {
                                                                keepTrackOfDatatypes.Add(coloumnIndexCounter, str_AttributeDataType);
                                                                eventData.Add(str_ExcelDataString);
                                                                IsEventRodHasDataOnlyInHeaders = false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            eventData.Add(" ");
                                                            keepTrackOfDatatypes.Add(coloumnIndexCounter, str_AttributeDataType);
                                                        }
                                                        str_AttributeDataType = null;
                                                        str_AttributeName = null;
                                                        coloumnIndexCounter++;
                                                    }
                                                    // Rows made only of space placeholders are dropped,
                                                    // so an event that has none of the configured
                                                    // attributes adds no row.
                                                    if (eventData.Count > 0 && IsEventRodHasDataOnlyInHeaders == false)
                                                    {
                                                        spreadsheet.AddDataRow(worksheetName, eventData, false, keepTrackOfDatatypes);
                                                    }
                                                }
                                                str_EventGuid = null;
                                            }                                            
                                        }
                                    }
                                    // A blank row separates this series block from the next.
                                    monthRows = new List<string>();
                                    spreadsheet.AddDataRow(worksheetName, monthRows, true);
                                }
                            }
                            else
                            {
                                // Per-range layout: each RANGE gets a title row and a blank row,
                                // then each series with its own events. Event ids are not tracked
                                // here, so an event spanning two ranges is listed under both.
                                xnl_DisplayRangeNodes = xn_Params.SelectNodes("Params/GENERATEEXCELREPORT/DISPLAYRANGE/RANGE");
                                foreach (XmlNode oDisplayRangeData in xnl_DisplayRangeNodes)
                                {
                                    str_DisplayRange = oDisplayRangeData.InnerText;
                                    if (str_CalendarView.ToUpper() != "WEEK")
                                    {
                                        // Non-week ranges are 'Month Year' text and are shown
                                        // localized; week ranges are shown as written.
                                        str_DisplayRange = GetLocalizedMonthName(str_DisplayRange);
                                    }

                                    if (!string.IsNullOrEmpty(str_DisplayRange))
                                    {
                                        monthRows = new List<string>();
                                        monthRows.Add(str_DisplayRange);
                                        spreadsheet.AddDataRow(worksheetName, monthRows, true);

                                        if (str_CalendarView.ToUpper() != "WEEK")
                                        {
                                            // Dates are resolved only when the range title is not
                                            // empty; otherwise the dates from the previous range
                                            // stay in place.
                                            GetMonthRange(oDisplayRangeData.InnerText, GraphDataXmlDoc, out str_StartDate, out str_EndDate);
                                        }
                                        else
                                        {
                                            // Week ranges take their dates from the STARTDATE and
                                            // ENDDATE siblings of the RANGE element; if either one
                                            // is absent, the value from the previous range is
                                            // kept.
                                            if(oDisplayRangeData.ParentNode.SelectSingleNode("STARTDATE") != null)
                                                str_StartDate = oDisplayRangeData.ParentNode.SelectSingleNode("STARTDATE").InnerText;
                                            if(oDisplayRangeData.ParentNode.SelectSingleNode("ENDDATE") !=null)
                                                str_EndDate = oDisplayRangeData.ParentNode.SelectSingleNode("ENDDATE").InnerText;
                                        }
                                    }

                                    // draw an empty coloumn
                                    monthRows = new List<string>();
                                    spreadsheet.AddDataRow(worksheetName, monthRows, true);

                                    foreach (XmlNode oSeriesNode in oSeriesNodeList)
                                    {
                                        monthRows = new List<string>();                                        
                                        
                                        str_Type = ((XmlElement)oSeriesNode).GetAttribute("type");
                                        // str_Header is reused for the series heading; the sheet
                                        // name and report name were fixed earlier, so overwriting
                                        // it does not change them.
                                        str_Header = ((XmlElement)oSeriesNode).GetAttribute("DisplayHeader");
                                        if (!string.IsNullOrEmpty(str_Header))
                                        {
                                            monthRows.Add(str_Header);
                                            spreadsheet.AddDataRow(worksheetName, monthRows, true);
                                        }

                                        monthRows = new List<string>();                                        

                                        oSeriesAttributeList = oSeriesNode.SelectNodes("Attribute");
                                        // A series without Attribute children writes neither a
                                        // label row nor any event rows.
                                        if (oSeriesAttributeList.Count > 0)
                                        {
                                            foreach (XmlNode xn_SeriesAttribute in oSeriesAttributeList)
                                            {
                                                str_Label = ((XmlElement)xn_SeriesAttribute).GetAttribute("Label");
                                                if (!string.IsNullOrEmpty(str_Label))
                                                {
                                                    monthRows.Add(str_Label);
                                                }
                                            }                                            
                                            spreadsheet.AddDataRow(worksheetName, monthRows, true);

                                            if (!string.IsNullOrEmpty(str_Type) && !string.IsNullOrEmpty(str_StartDate) && !string.IsNullOrEmpty(str_EndDate))
                                            {
                                                // Same overlap query as in the consolidated layout,
                                                // run once per range and series.
                                                xnl_EventNodes = GraphDataXmlDoc.SelectNodes("//Event[(translate(@type,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')= " + ToXPathLiteral(str_Type.ToUpper()) + ") and (translate(@enddate,'/','') >= translate(" + ToXPathLiteral(str_StartDate) + ",'/','')) and (translate(@startdate,'/','') <= translate(" + ToXPathLiteral(str_EndDate) + ",'/',''))]");

                                                foreach (XmlNode oEventNode in xnl_EventNodes)                                                
                                                {
                                                    eventData = new List<string>();
                                                    IsEventRodHasDataOnlyInHeaders = true; // reset to true for every row
                                                    keepTrackOfDatatypes = new Dictionary<int, string>(); // So that we will reset header based on these valules
                                                    coloumnIndexCounter = 0;
                                                    foreach (XmlNode xn_SeriesAttribute in oSeriesAttributeList)
                                                    {
                                                        str_AttributeDataType = ((XmlElement)xn_SeriesAttribute).GetAttribute("Datatype");
                                                        str_AttributeName = ((XmlElement)xn_SeriesAttribute).GetAttribute("Name");
                                                        str_ExcelDataString = ((XmlElement)oEventNode).GetAttribute(str_AttributeName);
                                                        if (!string.IsNullOrEmpty(str_ExcelDataString))
                                                        {
                                                            str_ExcelDataString = GetFormatedValue(str_AttributeDataType, str_ExcelDataString);
                                                            if (!string.IsNullOrEmpty(str_ExcelDataString))
                                                            {
                                                                eventData.Add(str_ExcelDataString);
                                                                keepTrackOfDatatypes.Add(coloumnIndexCounter, str_AttributeDataType);
                                                                IsEventRodHasDataOnlyInHeaders = false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            eventData.Add(" ");
                                                            keepTrackOfDatatypes.Add(coloumnIndexCounter, str_AttributeDataType);
                                                        }
                                                        str_AttributeDataType = null;
                                                        str_AttributeName = null;
                                                        coloumnIndexCounter++;
                                                    }
                                                    // As in the consolidated layout, rows made only of
                                                    // placeholders are skipped.
                                                    if (eventData.Count > 0 && IsEventRodHasDataOnlyInHeaders == false)
                                                    {
                                                        spreadsheet.AddDataRow(worksheetName, eventData, false, keepTrackOfDatatypes);
                                                    }
                                                }
                                            }
                                     }
                                        // One blank row after each series and another after each
                                        // range, so consecutive ranges are separated by two blank
                                        // rows.
                                        monthRows = new List<string>();
                                        spreadsheet.AddDataRow(worksheetName, monthRows, true);
                                    }
                                    monthRows = new List<string>();
                                    spreadsheet.AddDataRow(worksheetName, monthRows, true);
                                }
                            }
                            // Sheet data is closed only when a sheet was added, while
                            // CloseSpreadsheet runs whenever the file was created.
                            spreadsheet.EndWritingSheetData(worksheetName);
                        }
                        spreadsheet.CloseSpreadsheet();
                    }
                }

                // The GUID file name when an outbox path was found, otherwise null; the full path
                // is never returned.
                return str_GUID; 
            }
            catch (Exception propertyEx)
            {
                throw propertyEx;
            }                       
        }

        /// <summary>
        /// Get formated value by Datatype. Its searches the Tenant specific Format settings, if not found iot will use general format settings of ALCommon setttings.
        /// </summary>
        /// <param name="str_AttributeDataType"></param>
        /// <param name="str_EventData"></param>
        /// <returns></returns>
        private string GetFormatedValue(string str_AttributeDataType, string str_EventData)
        {
            // Dispatches on the upper-cased Datatype; an Attribute without Datatype gives an empty
            // string and falls through to the default case.
            string str_FormatedValue = null;
            string str_prefix = null;
            string[] dateField = null;
            switch (str_AttributeDataType.ToUpper())
            {
                case "DATETIME":
                    // Splits on '/' and passes the parts to FormatDateField in reverse order, so
                    // '02/15/2013' gives '2013', '15', '02'. A value with fewer than three parts
                    // throws IndexOutOfRangeException.
                    dateField = str_EventData.Split('/'); // date fild comes our in MM/DD/YYYY format use AL.common to find the date formatfrom Tenant to Spreadsheet
                    str_FormatedValue = ALCommon.FormatDateField(this.m_FormatXMLPath, dateField[2], dateField[1], dateField[0], this.m_CustomCultureObject);
                    break;
                case "FLOAT":
                    // The float text is formatted against the tenant's format settings and the
                    // custom culture.
                    str_FormatedValue = ALCommon.FormatFloatField(this.m_FormatXMLPath, str_EventData, this.m_CustomCultureObject);
                    break;
                default:
                    str_FormatedValue = str_EventData;

                    // If Attribute is of type achor tag then we will get this
                    if (str_FormatedValue.Contains("$AL$"))
                    {
                        // Strips one leading and one trailing '$AL$' marker, so '$AL$Report$AL$'
                        // becomes 'Report'; markers elsewhere in the text stay in place.
                        str_prefix = str_FormatedValue.Substring(0, 4);
                        if (str_prefix == "$AL$")
                        {
                            str_FormatedValue = str_FormatedValue.Remove(0, 4);
                            str_prefix = null;
                        }

                        // Check for postfix - $AL$
                        str_prefix = str_FormatedValue.Substring(str_FormatedValue.Length - 4, 4);
                        // Tested after the prefix has been removed, so this checks the last four
                        // characters of the already shortened string.
                        if (str_prefix == "$AL$")
                        {
                            str_FormatedValue = str_FormatedValue.Remove((str_FormatedValue.Length - 4), 4);
                            str_prefix = null;
                        }
                    }
                    break;
            }
            return str_FormatedValue;
        }

        /// <summary>
        /// Resolve display range to string like Feb 2013, March 2013 etc
        /// </summary>
        /// <param name="str_DisplayRange">Format is "Month Year"</param>
        /// <returns></returns>
        private string GetLocalizedMonthName(string str_DisplayRange)
        {
            string returnstr_Display = null;
            string[] resolvedStrings = null;
            // Resource keys indexed 0 to 11 by month; the spellings are the stored resource keys
            // and must match them exactly.
            string[] localizationDictionaryKeys = 
                        { 
                        "January_Shared",
                        "Febuary_Shared",
                        "March_Shared",
                        "April_Shared",
                        "May_Shared",
                        "June_Shared",
                        "July_Shared",
                        "August_Shared",
                        "September_Shared",
                        "October_Shared",
                        "November_Shared",
                        "December_Shared"
                        };
            try
            {
                resolvedStrings = str_DisplayRange.Split(' '); // month will be the first item and year will be sec                 
                // 'February 2013' maps to index '02', so key 1, and the result is the localized
                // name plus ' 2013'. An unknown month name gives an empty index, and
                // Convert.ToInt32 then throws FormatException. Text without a space throws
                // IndexOutOfRangeException. Either exception leaves the method after the finally
                // block.
                returnstr_Display = Localization.GetStringByPath("ALResource", m_TenantName, m_Language, localizationDictionaryKeys[Convert.ToInt32(getMonthIndex(resolvedStrings[0])) - 1]) + " " + resolvedStrings[1];
            }
            finally
            {
                resolvedStrings = null;
                localizationDictionaryKeys = null;
            }

            return returnstr_Display; 
        }

        
        /// <summary>
        /// Get Month Start and end date from the fiscal month configuration file
        /// </summary>
        /// <param name="str_MonthKey">Key that is present in the configuration setting File</param>
        /// <param name="GraphDataXmlDoc"></param>
        /// <param name="str_StartDate"></param>
        /// <param name="str_EndDate"></param>
        private void GetMonthRange(string str_MonthKey, XmlDocument GraphDataXmlDoc, out string str_StartDate , out string str_EndDate)
        {
            XPathDocument oxmlDocBaseFormat = null;
            XPathNavigator oConfigurationFile = null;
            DateTime oTempDatetime;
            DateTime oTempDatetime2; 
            String iConfiguartionFilePath = null;
            // Both outputs start null and stay null when the fiscal configuration file does not
            // exist, which makes the callers skip event selection for that range.
            str_StartDate = null;
            str_EndDate = null;
            iConfiguartionFilePath = ALCommon.GetSolutionConfigurationXMLPath(m_TenantName, "Dashboard", "DashBoardFiscalData");
            if (File.Exists(iConfiguartionFilePath))
            {
                // The configuration file is read again on every call, which means once per range
                // and series in the consolidated layout.
                oxmlDocBaseFormat = new XPathDocument(iConfiguartionFilePath);
                // A Month element whose name equals the RANGE text exactly supplies the fiscal
                // start and end, used as written in the file.
                oConfigurationFile = oxmlDocBaseFormat.CreateNavigator().SelectSingleNode("FiscalMonthData/Month[@name =" + ToXPathLiteral(str_MonthKey) + "]");

                if (oConfigurationFile != null)
                {
                    str_StartDate = oConfigurationFile.GetAttribute("start", "");
                    str_EndDate = oConfigurationFile.GetAttribute("end", "");
                }
                else
                {
                    // Month is not configured, calculate the calendar start and end date of the month
                    string[] dateData = str_MonthKey.Split(' '); // month will be the first item and year will be sec 
                    // Falls back to the calendar month: 'February 2013' gives '2013/02/01', and
                    // one month later minus one day gives 2013/02/28 (2012 gives 2012/02/29). An
                    // unknown month name leaves '2013//01', and Convert.ToDateTime throws on it.
                    str_StartDate = dateData[1] + "/" + getMonthIndex(dateData[0]) + "/01";
                    oTempDatetime = Convert.ToDateTime(str_StartDate);
                    oTempDatetime2 = oTempDatetime.AddMonths(1);
                    oTempDatetime2 = oTempDatetime2.AddDays(-1);
                    // The quoted slashes keep '/' whatever the current culture's date separator
                    // is, which matches the slash stripping in the event query.
                    str_EndDate = oTempDatetime2.ToString("yyyy'/'MM'/'dd");
                }
            }
        }

        /// <summary>
        /// Builds an XPath string literal that represents the given value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ToXPathLiteral(string value)
        {
            // Text without a single quote is wrapped in single quotes, so FEB becomes 'FEB'.
            if (value.IndexOf('\'') < 0)
            {
                return "'" + value + "'";
            }
            // Text with a single quote but no double quote is wrapped in double quotes.
            if (value.IndexOf('"') < 0)
            {
                return "\"" + value + "\"";
            }
            // With both kinds of quote, the text is split at each single quote and rebuilt with
            // concat, so a'b"c becomes concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Get the month in 2 digit format 
        /// </summary>
        /// <param name="str_MonthName"></param>
        /// <returns></returns>
        private string getMonthIndex(string str_MonthName)
        {
            string indexofMonth = "";
            // Accepts only full English month names in any letter case. Abbreviations and
            // localized names return an empty string, which makes Convert.ToInt32 in
            // GetLocalizedMonthName and the date parse in GetMonthRange throw.
            switch (str_MonthName.ToUpper())
            {
                case "JANUARY":
                    indexofMonth = "01";
                    break;
                case "FEBRUARY":
                    indexofMonth = "02";
                    break;
                case "MARCH":
                    indexofMonth = "03";
                    break;
                case "APRIL":
                    indexofMonth = "04";
                    break;
                case "MAY":
                    indexofMonth = "05";
                    break;
                case "JUNE":
                    indexofMonth = "06";
                    break;
                case "JULY":
                    indexofMonth = "07";
                    break;
                case "AUGUST":
                    indexofMonth = "08";
                    break;
                case "SEPTEMBER":
                    indexofMonth = "09";
                    break;
                case "OCTOBER":
                    indexofMonth = "10";
                    break;
                case "NOVEMBER":
                    indexofMonth = "11";
                    break;
                case "DECEMBER":
                    indexofMonth = "12";
                    break;

            }
            return indexofMonth;
        }       
    }
}
