/*
 * Turns a channel's search output into a calendar data XML document and the markup that shows it.
 * RenderFlexCalendar stores the configuration node and search output in fields.
 * PrepareFlexCalendarData then runs the configured XSLT into a per-session temp file, reloads it,
 * and adds date range, links, colour legends, hierarchy, extra event sources and personalization.
 * RenderContent saves the result to the outbox and emits an embedded chart object or a DATAXMLPATH
 * element. Most helpers build XML search requests, run them through the search engine, transform
 * the answers with tenant stylesheets and append the events to Calendar/Events. Fields set by
 * early steps are read by later ones, so that call order must hold.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Collections;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCacheManager;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    /// <summary>
    /// One instance serves one calendar channel. It keeps the session identity copied from the
    /// invoking channel, plus the filter fragments and access flag that a caller may set before
    /// RenderFlexCalendar. It also keeps the intermediate results (data document, Excel file name,
    /// quarter XML, resolved country) that pass from the preparation step to the rendering step.
    /// </summary>
    public class CalendarRendition
    {
        /// <summary>
        /// The channel that created this renderer. It supplies context data (standard parameters
        /// and cache manager), the optional AdditionalInfoNode carrying request parameters, the
        /// dashboard, page and channel IDs built into temp file names and JavaScript calls, and
        /// PrepareError, which receives every exception caught here.
        /// </summary>
        private ChannelBase InvokerChannel;
        /// <summary>
        /// The search output handed to RenderFlexCalendar. AddObjectLink and
        /// setLowerLevelLinkDetails create Link and LowerLevelLink elements with it as owner
        /// document. Those elements are appended to nodes of the same document, because
        /// RenderFlexCalendar passes this field on as the search output. RenderContent also gives
        /// it to the Helper message and file-input routines.
        /// </summary>
        private XmlDocument iSearchOutputDoc;
        /// <summary>
        /// The calendar data document. RenderFlexCalendar passes this field as the out argument of
        /// PrepareFlexCalendarData, so every assignment to that parameter, and every ref
        /// replacement made by SortOnColorConfig, lands here at once. That is why AddObjectLink and
        /// setLoggedInUsersName can use the field while preparation is still running.
        /// </summary>
        private XmlDocument m_GraphDataXMLDoc;
        /// <summary>
        /// The channel configuration. Its CONFIGURATION/DisplayLayout, SearchTarget and SEARCHINPUT
        /// children choose the stylesheet, parameters, legends and optional steps.
        /// RenderFlexCalendar sets it before any helper runs; setDisplayAttributes returns without
        /// work if it is still null.
        /// </summary>
        private XmlNode iConfigurationNode;
        /// <summary>
        /// The session identity, copied once in the constructor. m_SessionID names the folder under
        /// the temp path where every intermediate XML file of this class is written. m_UserID is
        /// converted with Convert.ToUInt64 wherever an engine object is constructed, so it must be
        /// a non-negative integer string.
        /// </summary>
        private string m_TenantName;
        private string m_Language;
        private string m_SessionID;
        private string m_UserID;
        /// <summary>
        /// These fields belong to each instance, so every calendar keeps its own displayed month and
        /// year, and the property setters write them for that instance only.
        /// </summary>
        public string m_displayMonth = null;
        public string m_displayYear = null;

        /// <summary>
        /// Read only when PrepareFlexCalendarData appends the DisplayMonth element under Calendar;
        /// nothing in this class assigns it.
        /// </summary>
        public string displayMonth
        {
            get { return this.m_displayMonth; }
            set { this.m_displayMonth = value; }
        }

        /// <summary>
        /// Read only when PrepareFlexCalendarData appends the DisplayYear element under Calendar;
        /// nothing in this class assigns it.
        /// </summary>
        public string displayYear
        {
            get { return this.m_displayYear; }
            set { this.m_displayYear = value; }
        }

        /// <summary>
        /// An XML fragment inserted verbatim as placeholder {5} into the STDHOLIDAYS search, after
        /// filter 1. The fixed FILTERCOMBINATION there refers to filters 1 to 5, so any fragment
        /// placed here must define filters 2 to 5 with those IDs. It is read through
        /// HolidayFilterList.
        /// </summary>
        public string HolidayFilter = null;
        /// <summary>
        /// An XML fragment that forms the whole FILTERLIST content ({4}) of the MARKETINGEVENT
        /// search in AddStandardEvents. The FILTERCOMBINATION appended after it refers to filters 2
        /// to 5, so the fragment must supply them. It is read through EventFilterList.
        /// </summary>
        public string EventFilter = null;
        /// <summary>
        /// An XML fragment inserted verbatim as {5} inside the RESOURCEDEFALLOCATION relationship
        /// of the allocation search, between its SELECTLIST and the nested activity relationship. A
        /// null value inserts nothing, because string formatting writes a null argument as an empty
        /// string.
        /// </summary>
        private string AllocationFilter = null;
        /// <summary>
        /// Holds the last country resolved by the lookup helpers. GetCountryForLoggedInUser,
        /// GetCountryForResource, AddUnAvailabilityEvents and AddWeekEndEvents write it.
        /// AddHolidayEvents tests it, and AddWeekEndEvents sends it as the COUNTRY filter of the
        /// weekend search.
        /// </summary>
        public string UserCountry = null;
        /// <summary>
        /// When true, allowAddActivityButtonOnCalendar returns true at once, skipping both of its
        /// ownership searches.
        /// </summary>
        public bool CompleteAccessUser = false;

        /// <summary>
        /// These properties are second names for the public filter and access fields. The search
        /// builders read HolidayFilterList and EventFilterList but AllocationFilter directly, so
        /// either name reaches the same storage.
        /// </summary>
        public string HolidayFilterList { get { return HolidayFilter; } set { HolidayFilter = value; } }
        public string AllocationFilterList { get { return AllocationFilter; } set { AllocationFilter = value; } }
        public string EventFilterList { get { return EventFilter; } set { EventFilter = value; } }
        public bool CompleteAccessUserValue { get { return CompleteAccessUser; } set { CompleteAccessUser = value; } }
        /// <summary>
        /// Path separator for activity paths, filled the first time createHierarchy finds it empty,
        /// from the PathSeparator attribute of CONFIGURATION/SearchTarget, and reused for every
        /// later activity of the same render.
        /// </summary>
        private string ActivityPathSep = null;
        /// <summary>
        /// Quarter definitions for the displayed date range, returned by
        /// Helper.GetPeriodwiseQuarterDefinitions inside AddDateRangeToEventXML. RenderFlexChart
        /// appends them as raw markup to the Calendar root before saving, when the string is
        /// non-empty.
        /// </summary>
        private string PeriodwiseQuartersXML = null;
        /// <summary>
        /// File name returned by the Excel report generator when GENERATEEXCELREPORT is requested.
        /// RenderFlexChart builds an ExcelReportFilePath download link from it, and RenderContent
        /// lists it as a FILE entry in ChannelFiles.
        /// </summary>
        private string str_ExcelReportFileName;
        /// <summary>
        /// Out value of the same Excel generation call, sent as DownloadFileName inside the
        /// encrypted download query that RenderFlexChart builds.
        /// </summary>
        private string str_DownloadFileName;
    
        /// <summary>
        /// Copies the four session values from the channel's standard parameters. The channel and
        /// its MyContextData.InputData.Standardparameters chain must already be populated when the
        /// renderer is created.
        /// </summary>
        public CalendarRendition(ChannelBase ChannelInstance)
        {
            InvokerChannel = ChannelInstance;
            m_TenantName = InvokerChannel.MyContextData.InputData.Standardparameters.TenantName;
            m_Language = InvokerChannel.MyContextData.InputData.Standardparameters.Language;
            m_SessionID = InvokerChannel.MyContextData.InputData.Standardparameters.SessionID;
            m_UserID = InvokerChannel.MyContextData.InputData.Standardparameters.UserID;
        }

        /// <summary>
        /// Entry point for one render. The fields must be set first, because the preparation
        /// helpers read iConfigurationNode and iSearchOutputDoc. RenderContent then uses the
        /// document and the Excel file name that preparation leaves behind. HTML is appended to,
        /// never cleared.
        /// </summary>
        public void RenderFlexCalendar(XmlNode PassedConfigurationNode, XmlDocument PassedSearchOutputDoc, ref StringBuilder HTML)
        {
            // An exception from either step is reported through the channel's PrepareError with
            // this method's name instead of propagating. If RenderContent fails part way, HTML can
            // already hold part of its markup.
            try
            {
                iConfigurationNode = PassedConfigurationNode;
                iSearchOutputDoc = PassedSearchOutputDoc;
                // PrepareFlexCalendarData catches its own exceptions. After a failed preparation
                // RenderContent still runs, using whatever the data document held at that point.
                PrepareFlexCalendarData(iSearchOutputDoc, out m_GraphDataXMLDoc);
                RenderContent(ref m_GraphDataXMLDoc, ref HTML);
            }
            catch (Exception ex)
            {
                InvokerChannel.PrepareError(ex, null, "RenderFlexCalendar");
            }            
        }

        //Retrieve 2 dates FiscalStart and End Dates
        public void RetrieveFiscalStartEndDates(string PassedTenantName, ref string StartDateValue, ref string EndDateValue, ref string MonthAttribValue, ref string YearAttribValue)
        {
            // Looks up the current month in the tenant's fiscal data file. It writes start, end,
            // month and year only when the file exists and has a matching Month node; otherwise
            // every ref keeps the value the caller passed in. The month is written without
            // padding, for example 3, while the year is the four-digit current year.
            string FiscalMonthDefinitionXMLPath = null;
            XPathDocument FiscalMonthDefinitionDoc = null;
            XPathNavigator FiscalMonthDefinitionNavigator = null;
            XPathNavigator FinYearQuaterNavigator = null;

            string strMonthName = null;

            string CurrentYear = null;

            // The same solution configuration path is used by getMonthYearVaue and
            // RenderFlexChart, so all three read one fiscal file per tenant.
            FiscalMonthDefinitionXMLPath = Welbeza.ALCommon.GetSolutionConfigurationXMLPath(PassedTenantName, "Dashboard", "DashBoardFiscalData");

            if (File.Exists(FiscalMonthDefinitionXMLPath))
            {
                CurrentYear = DateTime.Now.Year.ToString();
                if (CurrentYear.Length == 2)
                    CurrentYear = "20" + CurrentYear;

                // English month names are written out explicitly so that the lookup key matches
                // the literal text of the name attribute in the fiscal file, whatever culture the
                // service runs under.
                switch (DateTime.Now.Month)
                {
                    case 1:
                        strMonthName = "January";
                        break;
                    case 2:
                        strMonthName = "February";
                        break;
                    case 3:
                        strMonthName = "March";
                        break;
                    case 4:
                        strMonthName = "April";
                        break;
                    case 5:
                        strMonthName = "May";
                        break;
                    case 6:
                        strMonthName = "June";
                        break;
                    case 7:
                        strMonthName = "July";
                        break;
                    case 8:
                        strMonthName = "August";
                        break;
                    case 9:
                        strMonthName = "September";
                        break;
                    case 10:
                        strMonthName = "October";
                        break;
                    case 11:
                        strMonthName = "November";
                        break;
                    case 12:
                        strMonthName = "December";
                        break;
                    default:
                        strMonthName = "";
                        break;
                }

                FiscalMonthDefinitionDoc = new XPathDocument(FiscalMonthDefinitionXMLPath);
                FiscalMonthDefinitionNavigator = FiscalMonthDefinitionDoc.CreateNavigator();
                // The key is the month name, a space and the year, placed in the XPath predicate.
                // October, for example, gives name='October ' followed by the year. Only the first
                // Month node with that exact name is used.
                FinYearQuaterNavigator = FiscalMonthDefinitionNavigator.SelectSingleNode("FiscalMonthData/Month[@name='" + strMonthName + " " + CurrentYear + "']");


                // A file without a node for the current month leaves all four refs unchanged; the
                // caller's later fallback then picks the calendar month.
                if (FinYearQuaterNavigator != null)
                {
                    StartDateValue = FinYearQuaterNavigator.GetAttribute("start", "");
                    EndDateValue = FinYearQuaterNavigator.GetAttribute("end", "");
                    // The month comes from DateTime.Now, not from the file, so it is the plain
                    // number 1 to 12 rather than the two-digit form used by the fallback in
                    // AddDateRangeToEventXML.
                    MonthAttribValue = DateTime.Now.Month.ToString();
                    YearAttribValue = CurrentYear;
                }
            }
        }

        /// <summary>
        /// Finds the non-deleted groups whose GROUP_MEMBERUSER relationship contains
        /// PassedSearchUserID. It returns their IDs as a parenthesised, comma-separated list, for
        /// example "(12,40,7)", ready for an IN filter. It returns null when the search reports a
        /// message or finds no group. Authorization is switched off in the request.
        /// </summary>
        public string GetAssociatedGroupsForUser(string PassedSearchUserID, string PassedSessionLanguage, string PassesSessionTenantName, string PassedSessionID, string PassedSessionUserID)
        {
            Engines.WelbezaSearch objSearch = null;
            XPathDocument xmldoc_GroupsAssociated = null;
            XPathNodeIterator xmldoc_GroupsAssociatedNodeIter = null;
            short RowId = 0;
            string str_SearchOutput = null;
            string str_Message = null;
            StringBuilder XML = null;
            StringBuilder str_GroupsAssociated = null;

            XML = new StringBuilder(100);

            // Placeholders map by position: {0} language, {1} tenant, {2} session user, {3}
            // session ID and {4} the user being searched for. The session user and the searched
            // user can therefore differ.
            XML.AppendFormat(@"<SEARCH>
                   <TARGETOBJECT>GROUP</TARGETOBJECT>
                   <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                   <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                   <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID ='{3}'/>
                   <TARGETENTITY>
                        <SELECTLIST>
                            <EXPRESSION>
                                <FIELDNAME>GROUPID</FIELDNAME>
                                <ALIAS>GROUPID</ALIAS>
                            </EXPRESSION>
                        </SELECTLIST>
                        <FILTERLIST>
                            <FILTER>
                                <FILTERID>1</FILTERID>
                                <EXPRESSION>USERID</EXPRESSION>
                                <OPERATOR>EQUALTO</OPERATOR>
                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                <RELATIONSHIPNAME>GROUP_MEMBERUSER</RELATIONSHIPNAME>
                            </FILTER>
                            <FILTER>
                                <FILTERID>2</FILTERID>
                                <EXPRESSION>ISDELETED</EXPRESSION>
                                <OPERATOR>EQUALTO</OPERATOR>
                                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                            </FILTER>
                        </FILTERLIST>
                  </TARGETENTITY>
              </SEARCH>", PassedSessionLanguage, PassesSessionTenantName, PassedSessionUserID, PassedSessionID, PassedSearchUserID);

            objSearch = new Welbeza.Services.Engines.WelbezaSearch();
            // GetHierarchialData returns a message string that is empty on success; the XML answer
            // comes back through the ref parameter.
            str_Message = objSearch.GetHierarchialData(XML.ToString(), ref str_SearchOutput);

            if (String.IsNullOrEmpty(str_Message))
            {
                // The answer is parsed with a read-only XPathDocument because it is only read
                // here, never edited.
                xmldoc_GroupsAssociated = new XPathDocument(new StringReader(str_SearchOutput));
                xmldoc_GroupsAssociatedNodeIter = xmldoc_GroupsAssociated.CreateNavigator().Select("GROUPCOLLECTION/GROUP/GROUPID");

                // An empty group list falls through to the null return, so callers test for null
                // or empty rather than "()".
                if (xmldoc_GroupsAssociatedNodeIter.Count > 0)
                {
                    str_GroupsAssociated = new StringBuilder(100);
                    str_GroupsAssociated.Append("(");
                    while (xmldoc_GroupsAssociatedNodeIter.MoveNext())
                    {
                        // RowId counts the IDs written so far. A comma is added after each ID
                        // except the one whose position equals Count, so three IDs a, b and c give
                        // "(a,b,c)" with no trailing comma.
                        RowId++;
                        str_GroupsAssociated.Append(xmldoc_GroupsAssociatedNodeIter.Current.Value);
                        if (RowId != xmldoc_GroupsAssociatedNodeIter.Count)
                            str_GroupsAssociated.Append(",");

                    }
                    str_GroupsAssociated.Append(")");
                    return str_GroupsAssociated.ToString();
                }
            }
            // Reached both on a search message and on zero groups; the caller cannot tell the two
            // apart.
            return null;


        }

        /// <summary>
        /// Builds the calendar data document step by step, in a fixed order. It reads request flags
        /// from AdditionalInfo Params and patches the DisplayLayout legend configuration in place.
        /// It adds Link and LowerLevelLink elements to the search output, then transforms that
        /// output with the configured stylesheet into a temp file and loads it. Separators, date
        /// range, calendar-specific hierarchy and create URL, standard child elements, colour
        /// legend, sorting, extra event sources, personalization and optional Excel output follow.
        /// An exception stops the remaining steps and goes to PrepareError.
        /// </summary>
        private void PrepareFlexCalendarData(XmlDocument SearchOutPutXmlDoc, out XmlDocument GraphDataXmlDoc)
        {
            Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon.StandardParameters ApplicationURLQueryStringParams;

            XslCompiledTransform Transformer;
            XmlTextWriter xmltextwriter;
            XPathNavigator SeperatorNavigator;
            XPathNavigator MultiSeperatorNode;
            XmlNode ApplicationURL;
            XmlNode SeriesCollectionNode = null;
            XmlNode ParamTargetObjectName;
            XmlElement StandardParamsElement;
            XsltArgumentList ParametersList;

            XmlAttribute AttribTargetObjectName;
            XmlAttribute AttribObjectTypeForColor;
            XmlAttribute AttribObjectPrimaryKey;

            Stream EventsXMLDataOutputFile;

            string XSLPath = null;
            string QueryString = null;
            string RedirectURL = null;
            string m_EventsXMLDataOutputFile = null;
            string XSLTFileName = null;
            string SeperatorValue = null;
            string ReplaceWithValue = null;
            string str_AttribStartDateFieldName = null;
            string str_AttribEndDateFieldName = null;
            string FlagColourConfigName = null;
            string ObjectTypeForColor = null;
            // Written as the ShowSlider attribute of ChartSetting; only the
            // PLANNERACTIVITYTYPECALENDAR branch changes it to "False".
            string FlagSliderRequired = "True";
            // Default colour order handed to SortOnColorConfig. AddColourConfig resets it to "2"
            // and then replaces it with the order of the DEFAULTCOLOR configuration row when one
            // exists.
            string XSLTColorAttributesOrder = "2";

            // Maps colour configuration names, plus the key "DefaultOrder", to their order
            // strings. It is filled only for the marketing calendar and feeds SortOrderValue in
            // the activity hierarchy.
            Hashtable PlannerActivityTypeSeparatorHash = null;
            string StrColorConfig = null;
            // CalendarID from DisplayLayout in upper case. It chooses the stylesheet parameter
            // branch, the post-processing branch, and the sorting and chart settings further on.
            string FlagCalendarID = null;
            string LegendDisplayTextID = null;
            XmlNode QueryParamsNode = null;
            XmlNode displayLayoutNode = null;
            // The PDF flag changes only colour order numbers (each raised by one) and turns off
            // the merge of duplicate holidays.
            bool FlagGeneratePDFReport = false;
            bool FlagGenerateExcelReport = false;
            bool ShowConsolidatedListForExcel = false;
            // Starts true and is cleared when the search target is STDHOLIDAYS or a LegendResource
            // already defines a Holiday attribute. While it stays true, a Holiday colour entry and
            // an EventAttributeName default are added to the configured Colors.
            bool UseFirstConfigItemAsPrimaryForProjectCalendar = true;
            XmlNode iConfigurationNodeDetail = null;
            XmlNode xmlN_SelectedDateSet = null;
            XmlNode xmlN_StartDateConfigNode = null;
            XmlNode xmlN_EndDateConfigNode = null;
            string RelationName = null;
            string TargetObjectName = null;
            string SelectedDateSetId = null;
            string strCalendarView = null;
            string str_ChannelPersalisationDetails = null;
            string str_Popupurl = null;
            string ViewPersonalizationHandlerJavascript = null;

            // GraphDataXmlDoc is the caller's field passed by reference, so this new document is
            // already visible as m_GraphDataXMLDoc when AddObjectLink creates its scratch element,
            // before the transform output is loaded into it.
            GraphDataXmlDoc = new XmlDocument();
          
            try
            {
            // An empty string rather than null, so the Equals("GANTT") tests in AddHolidayEvents
            // and AddStandardEvents can run when no CALENDARVIEW parameter is sent.
            strCalendarView = "";
            // AdditionalInfo is optional. Without it no report is generated, no date set is
            // preselected and the calendar view stays empty.
            if (InvokerChannel.AdditionalInfoNode != null)
            {
                QueryParamsNode = InvokerChannel.AdditionalInfoNode.SelectSingleNode("Params/GENERATEPDFREPORT/GENERATEREPORT");
                if (QueryParamsNode != null)
                {
                    // The text is compared after ToUpper, so "true", "True" and "TRUE" all set the
                    // flag; any other text leaves it false.
                    if (QueryParamsNode.InnerText.ToUpper() == "TRUE")
                    {
                        FlagGeneratePDFReport = true;
                    }
                }

                QueryParamsNode = InvokerChannel.AdditionalInfoNode.SelectSingleNode("Params/GENERATEEXCELREPORT/GENERATEREPORT");
                if (QueryParamsNode != null)
                {
                    if (QueryParamsNode.InnerText.ToUpper() == "TRUE")
                    {
                        FlagGenerateExcelReport = true;
                        // SHOWCONSOLIDATEDLISTFOREXCEL is read only after Excel generation itself
                        // has been enabled; on its own it has no effect.
                        QueryParamsNode = InvokerChannel.AdditionalInfoNode.SelectSingleNode("Params/GENERATEEXCELREPORT/SHOWCONSOLIDATEDLISTFOREXCEL");
                        if (QueryParamsNode != null)
                        {
                            if (QueryParamsNode.InnerText.ToUpper() == "TRUE")
                            {
                                ShowConsolidatedListForExcel = true;
                            }
                        }
                    }
                }
                
                // The selected date set decides which CalendarDatesConfig entry supplies the start
                // and end date fields. The same ID is later used to mark that entry IsSelected in
                // the output.
                QueryParamsNode = InvokerChannel.AdditionalInfoNode.SelectSingleNode("Params/SELECTEDDATESETID");
                if (QueryParamsNode != null)
                {
                    SelectedDateSetId = QueryParamsNode.InnerText;
                }

                // CALENDARVIEW reaches the holiday and standard-event steps, where "GANTT" in any
                // case changes their sort values and turns off holiday merging.
                QueryParamsNode = InvokerChannel.AdditionalInfoNode.SelectSingleNode("Params/CALENDARVIEW");
                if (QueryParamsNode != null)
                {
                    strCalendarView = QueryParamsNode.InnerText;
                }
            }

            // From here on a DisplayLayout node is effectively required. The statements after the
            // null-checked block select and read from it directly, and an exception there ends
            // preparation through the catch at the bottom.
            displayLayoutNode = iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout");

            if (displayLayoutNode != null)
            {
                //Translating the legend values based on the language
                foreach (XmlNode SeriesNode in displayLayoutNode.SelectNodes("SeriesCollection/Series/*/Attribute"))
                {
                    // Only legend attributes carrying a non-empty DisplayTextID are localised.
                    // Entries named Holiday or UnAvailable receive the text as DisplayName; every
                    // other entry receives it as DisplayText.
                    if (SeriesNode != null && SeriesNode.Attributes.GetNamedItem("DisplayTextID") != null)
                    {
                        LegendDisplayTextID = SeriesNode.Attributes.GetNamedItem("DisplayTextID").Value;
                        if (!String.IsNullOrEmpty(LegendDisplayTextID))
                        {
                            // An attribute that carries DisplayTextID is also expected to carry
                            // Name, because its value is read here without a check.
                            if (SeriesNode.Attributes.GetNamedItem("Name").Value == "Holiday" || SeriesNode.Attributes.GetNamedItem("Name").Value == "UnAvailable")
                                ((XmlElement)SeriesNode).SetAttribute("DisplayName", Welbeza.Localization.GetStringByPath("ALResource", m_TenantName, m_Language, LegendDisplayTextID));
                            else
                                ((XmlElement)SeriesNode).SetAttribute("DisplayText", Welbeza.Localization.GetStringByPath("ALResource", m_TenantName, m_Language, LegendDisplayTextID));
                        }
                    }
                }
                // When the configured search target is STDHOLIDAYS, the flag is cleared so that no
                // extra Holiday entry is appended to Colors.
                if (iConfigurationNode.SelectSingleNode("CONFIGURATION/SEARCHINPUT/INPUTXML/SEARCHCOLLECTION/SEARCH/TARGETOBJECT") != null && iConfigurationNode.SelectSingleNode("CONFIGURATION/SEARCHINPUT/INPUTXML/SEARCHCOLLECTION/SEARCH/TARGETOBJECT").InnerText.ToUpper() == "STDHOLIDAYS")
                {
                    UseFirstConfigItemAsPrimaryForProjectCalendar = false;
                }
                // The same happens when a LegendResource series already has a Holiday attribute,
                // so the legend does not get a second Holiday row.
                if (displayLayoutNode.SelectSingleNode("SeriesCollection/Series/LegendResource") != null && displayLayoutNode.SelectSingleNode("SeriesCollection/Series/LegendResource/Attribute[@Name='Holiday']") != null)
                {
                    UseFirstConfigItemAsPrimaryForProjectCalendar = false;
                }
                // The injection below changes the configuration node itself, so the added entries
                // appear in the SeriesCollection that is later copied into the output.
                if (UseFirstConfigItemAsPrimaryForProjectCalendar)
                {
                    iConfigurationNodeDetail = displayLayoutNode.SelectSingleNode("SeriesCollection/Series/Colors");
                    if (iConfigurationNodeDetail != null)
                    {
                        if (iConfigurationNodeDetail.SelectSingleNode("Attribute[@Name='Holiday']") == null)
                        {
                            // Appending through InnerXml re-parses the whole Colors content. The
                            // added attribute uses DisplayTextID Holiday_Shared and a fixed colour
                            // value, and is added only when Colors has no Holiday attribute yet.
                            iConfigurationNodeDetail.InnerXml = iConfigurationNodeDetail.InnerXml + "<Attribute Name='Holiday' DisplayTextID='Holiday_Shared'>0xf6f6f6</Attribute>";
                        }
                        // EventAttributeName defaults to "objecttype", the same attribute name
                        // that the holiday merge step filters on.
                        if (iConfigurationNodeDetail.Attributes.GetNamedItem("EventAttributeName") == null)
                        {
                            ((XmlElement)iConfigurationNodeDetail).SetAttribute("EventAttributeName", "objecttype");
                        }
                    }
                }
                // Cleared so the variable can be reused for the Holiday lookup below without
                // carrying the Colors node over.
                iConfigurationNodeDetail = null;
            }
            // The `*` step matches Colors, LegendResource or any other Series child. The first
            // Holiday attribute found, configured or just injected, gets its DisplayName set to
            // the localised Holiday_Shared text.
            iConfigurationNodeDetail = displayLayoutNode.SelectSingleNode("SeriesCollection/Series/*/Attribute[@Name='Holiday']");
            if (iConfigurationNodeDetail != null)
                ((XmlElement)iConfigurationNodeDetail).SetAttribute("DisplayName", Welbeza.Localization.GetStringByPath("ALResource", m_TenantName, m_Language, "Holiday_Shared"));

            //Add ObjecLink node for the target object
            if (iConfigurationNode.SelectSingleNode("CONFIGURATION/SearchTarget/SearchFilters/TargetObject/HANDLERURL") != null)
            {
                // A HANDLERURL child under SearchFilters/TargetObject makes that element the link
                // definition. Otherwise the List/DisplayColumns TargetObject is used.
                // AddObjectLink returns at once if the chosen node is absent.
                AddObjectLink(ref SearchOutPutXmlDoc, (XmlElement)iConfigurationNode.SelectSingleNode("CONFIGURATION/SearchTarget/SearchFilters/TargetObject"));
            }
            else
            {
                // The cast of a missing node yields null, which AddObjectLink treats as "no links
                // to add".
                AddObjectLink(ref SearchOutPutXmlDoc, (XmlElement)displayLayoutNode.SelectSingleNode("List/DisplayColumns/TargetObject"));
            }

            //Add ObjecLink node for the related objects
            foreach (XmlNode displayRelatedEntityNode in displayLayoutNode.SelectNodes("List/DisplayColumns/RelatedEntities/RelatedEntity"))
            {
                // Related entities listed directly under DisplayColumns. AddObjectLink also
                // descends into RelatedEntities nested inside each processed element, so deeper
                // definitions are reached through their parents.
                AddObjectLink(ref SearchOutPutXmlDoc, (XmlElement)displayRelatedEntityNode);
            }

            //Add ObjecLink node for the RelatedfacetNodes
            foreach (XmlNode displayRelatedFacetNode in displayLayoutNode.SelectNodes("List/DisplayColumns/RelatedFacets/RelatedFacet"))
            {
                // Related facets are handled in the same way as related entities, after them, so
                // their Link elements follow in the record.
                AddObjectLink(ref SearchOutPutXmlDoc, (XmlElement)displayRelatedFacetNode);
            }

            // XSLTFileName is required. Its exact value also selects the parameter-building branch
            // below, so a renamed stylesheet falls into the generic branch.
            XSLTFileName = displayLayoutNode.Attributes["XSLTFileName"].Value;

            //Loading the Style sheet used for XSLT transformation
            XSLPath = Welbeza.ALCommon.GetInstallationDir() + m_TenantName + "\\XSLT\\Dashboard\\" + XSLTFileName;
            // Checking first gives a localised "file not found" message with the full path,
            // instead of a load error from the transform object.
            if (!File.Exists(XSLPath))
            {
                throw new Exception(Welbeza.Localization.GetStringByPath("ALErrorResource", m_TenantName, m_Language, "ERR_DB_FileNotFound_Shared") + XSLPath);
            }
            Transformer = Welbeza.ALCommon.GetXslCompiledTransformObject(XSLPath);
            // Intermediate output goes into a folder named after the session under the temp path,
            // created on demand. The later helpers write into the same folder.
            m_EventsXMLDataOutputFile = Welbeza.ALCommon.GetTempPath() + m_SessionID;

            if (!Directory.Exists(m_EventsXMLDataOutputFile))
                Directory.CreateDirectory(m_EventsXMLDataOutputFile);

            // The file name includes the channel ID, so channels of one session write separate
            // files. A repeat render of the same channel reuses the name, and File.Create
            // truncates the old file.
            m_EventsXMLDataOutputFile = m_EventsXMLDataOutputFile + "\\CalendarEventsOutput_" + InvokerChannel.ChannelID + ".xml";
            // The XmlTextWriter owns this stream. Every branch below closes the writer before
            // GraphDataXmlDoc.Load reads the file back, so the data is flushed and the file
            // unlocked.
            EventsXMLDataOutputFile = File.Create(m_EventsXMLDataOutputFile);

            // The writer uses UTF-8, matching what XmlDocument.Load expects when it reads the file
            // without a declared encoding.
            xmltextwriter = new XmlTextWriter(EventsXMLDataOutputFile, Encoding.UTF8);

            // The attribute variable is reused for the CalendarID attribute here.
            AttribTargetObjectName = displayLayoutNode.Attributes["CalendarID"];
            if (AttribTargetObjectName != null)
            {
                FlagCalendarID = AttribTargetObjectName.Value;
                // Upper-casing makes every later comparison of calendar IDs case-insensitive with
                // respect to the configuration.
                FlagCalendarID = FlagCalendarID.ToUpper();
            }

            // Without a CalendarID the stylesheet runs with no parameters, and the
            // calendar-specific post-processing is skipped.
            if (!String.IsNullOrEmpty(FlagCalendarID))
            {
                #region "CalendarItemsToEventsConversion.xslt"
                // Date-driven branch. It works out which fields hold the start and end dates and
                // which key identifies an item, passes them as XSLT parameters, and then
                // setDisplayAttributes post-processes the written file.
                if (XSLTFileName.Equals("CalendarItemsToEventsConversion.xslt"))
                {
                    // Without a SearchTarget node this branch transforms with no parameters and
                    // skips the display-attribute pass.
                    ParamTargetObjectName = iConfigurationNode.SelectSingleNode("CONFIGURATION/SearchTarget");

                    if (ParamTargetObjectName != null)
                    {
                        ParametersList = new XsltArgumentList();
                        // A requested date set is tried first. GetXpathValueString turns the ID
                        // into a quoted XPath literal. If no ID was sent or it matches nothing,
                        // the date set marked IsPrimary='True' is used.
                        if (!String.IsNullOrEmpty(SelectedDateSetId))
                        {
                            xmlN_SelectedDateSet = iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout/SeriesCollection/CalendarDatesConfig/CONFIGCOLUMNSCOLLECTION[@DateSetId=" + Welbeza.ALXmlUtil.GetXpathValueString(SelectedDateSetId) + "]");
                        }
                        // If neither lookup finds a date set, the three date parameters below
                        // receive null values.
                        if (xmlN_SelectedDateSet == null)
                        {
                            xmlN_SelectedDateSet = iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout/SeriesCollection/CalendarDatesConfig/CONFIGCOLUMNSCOLLECTION[@IsPrimary='True']");
                        }
                        if (xmlN_SelectedDateSet != null)
                        {
                            // Start and end columns are recognised by the literal CONFIGUREDATE
                            // text 'Start Date' and 'End Date'. FIELDNAME, RELATIONSHIPNAME and
                            // OBJECTNAME must exist in each matched column.
                            xmlN_StartDateConfigNode = xmlN_SelectedDateSet.SelectSingleNode("CONFIGCOLUMNS[CONFIGUREDATE[text()='Start Date']]");
                            if (xmlN_StartDateConfigNode != null)
                            {
                                str_AttribStartDateFieldName = xmlN_StartDateConfigNode.SelectSingleNode("FIELDNAME").InnerText;
                                RelationName = xmlN_StartDateConfigNode.SelectSingleNode("RELATIONSHIPNAME").InnerText;
                                if (!String.IsNullOrEmpty(RelationName))
                                {
                                    // With a relationship the field is addressed as relationship,
                                    // dot, field: relationship R with field F gives "R.F". Without
                                    // one the field name is used alone.
                                    str_AttribStartDateFieldName = RelationName + "." + str_AttribStartDateFieldName;
                                }
                                TargetObjectName = xmlN_StartDateConfigNode.SelectSingleNode("OBJECTNAME").InnerText;
                                // When the configured OBJECTNAME differs from the relationship
                                // name, the SearchTarget ObjectName attribute takes its place. An
                                // empty relationship with a non-empty object name therefore also
                                // switches to ObjectName.
                                if (!TargetObjectName.Equals(RelationName))
                                {
                                    TargetObjectName = ParamTargetObjectName.Attributes["ObjectName"].Value;
                                }
                            }
                            // The end date resolves only its field name; the target object name
                            // keeps the value chosen for the start date.
                            xmlN_EndDateConfigNode = xmlN_SelectedDateSet.SelectSingleNode("CONFIGCOLUMNS[CONFIGUREDATE[text()='End Date']]");
                            if (xmlN_EndDateConfigNode != null)
                            {
                                str_AttribEndDateFieldName = xmlN_EndDateConfigNode.SelectSingleNode("FIELDNAME").InnerText;
                                RelationName = xmlN_EndDateConfigNode.SelectSingleNode("RELATIONSHIPNAME").InnerText;
                                if (!String.IsNullOrEmpty(RelationName))
                                {
                                    str_AttribEndDateFieldName = RelationName + "." + str_AttribEndDateFieldName;
                                }
                            }
                        }
                        // These three parameters are added in every case, with null values when no
                        // date set or matching column was found.
                        ParametersList.AddParam("ParamTargetObjectName", "", TargetObjectName);
                        ParametersList.AddParam("ParamStartDateField", "", str_AttribStartDateFieldName);
                        ParametersList.AddParam("ParamEndDateField", "", str_AttribEndDateFieldName);
                        // ObjectTypeForColor is also kept for the group-by step, which sets
                        // objecttype on grouping nodes built from that same column.
                        AttribObjectTypeForColor = displayLayoutNode.Attributes["ObjectTypeForColor"];
                        if (AttribObjectTypeForColor != null)
                        {
                            ParametersList.AddParam("Paramobjecttype", "", AttribObjectTypeForColor.Value);
                            ObjectTypeForColor = AttribObjectTypeForColor.Value;
                        }
                        // DateObjectPrimaryKey on SearchTarget means the dates come from a related
                        // object. DateObjectRelationshipName and DateObjectName are then required.
                        // Without it the dates belong to the target itself, and its
                        // ObjectPrimaryKey attribute is required.
                        AttribObjectPrimaryKey = ParamTargetObjectName.Attributes["DateObjectPrimaryKey"];
                        if (AttribObjectPrimaryKey != null)
                        {
                            ParametersList.AddParam("ParamDateObjectType", "", "RELATEDOBJECT");
                            ParametersList.AddParam("ParamIDAttribField", "", AttribObjectPrimaryKey.Value);
                            ParametersList.AddParam("ParamDateObjectRelationshipName", "", ParamTargetObjectName.Attributes["DateObjectRelationshipName"].Value);
                            ParametersList.AddParam("ParamDateObjectName", "", ParamTargetObjectName.Attributes["DateObjectName"].Value);
                        }
                        else
                        {
                            ParametersList.AddParam("ParamDateObjectType", "", "TARGETOBJECT");
                            ParametersList.AddParam("ParamIDAttribField", "", ParamTargetObjectName.Attributes["ObjectPrimaryKey"].Value);
                        }

                        // The writer is closed before setDisplayAttributes reopens the same file,
                        // which it reads, changes and saves in place.
                        Transformer.Transform(SearchOutPutXmlDoc, ParametersList, xmltextwriter);
                        xmltextwriter.Close();
                        // Only this branch runs the display-attribute pass; the other stylesheets
                        // must produce any display text themselves.
                        setDisplayAttributes(m_EventsXMLDataOutputFile, FlagCalendarID);
                    }
                    else
                    {
                        // No SearchTarget: plain transform, no parameters, no display-attribute
                        // pass.
                        Transformer.Transform(SearchOutPutXmlDoc, xmltextwriter);
                        xmltextwriter.Close();
                    }
                }
                #endregion
                #region "ProjectCalendar.xslt"
                else if (XSLTFileName.Equals("ProjectCalendar.xslt"))
                {
                    // Project calendar: the stylesheet receives tenant and language and can call
                    // Helper methods through the extension object registered below.
                    Helper objHelper = new Helper();
                    ParametersList = new XsltArgumentList();
                    ParametersList.AddParam("TenantName", "", m_TenantName);
                    ParametersList.AddParam("Language", "", m_Language);

                    // The URI must match the namespace the stylesheet declares for extension
                    // calls, or XslCompiledTransform cannot resolve those calls.
                    ParametersList.AddExtensionObject("urn:Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators.Helper", objHelper);

                    Transformer.Transform(SearchOutPutXmlDoc, ParametersList, xmltextwriter);
                    xmltextwriter.Close();
                }
                #endregion
                #region "TaskCalendar.xslt and TaskResourceCalendar.xslt"
                else if (XSLTFileName.Equals("TaskMonthlyCalendar.xslt") || XSLTFileName.Equals("TaskResourceMonthlyCalendar.xslt"))
                {
                    // Task calendars get the same Helper extension object but only the tenant
                    // parameter, plus PathSeparator when SearchTarget defines it.
                    Helper objHelper = new Helper();
                    ParametersList = new XsltArgumentList();
                    ParametersList.AddParam("TenantName", "", m_TenantName);

                    // SearchTarget is required in this branch because its Attributes collection is
                    // read without a null check.
                    ParamTargetObjectName = iConfigurationNode.SelectSingleNode("CONFIGURATION/SearchTarget");

                    AttribTargetObjectName = ParamTargetObjectName.Attributes["PathSeparator"];
                    if (AttribTargetObjectName != null)
                    {
                        ParametersList.AddParam("PathSeparator", "", AttribTargetObjectName.Value);
                    }

                    ParametersList.AddExtensionObject("urn:Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators.Helper", objHelper);

                    Transformer.Transform(SearchOutPutXmlDoc, ParametersList, xmltextwriter);
                    xmltextwriter.Close();
                }
                #endregion
                else
                {
                    // Any other stylesheet that has a CalendarID gets only an optional
                    // PathSeparator parameter. SearchTarget is required here as well.
                    ParamTargetObjectName = iConfigurationNode.SelectSingleNode("CONFIGURATION/SearchTarget");

                    AttribTargetObjectName = ParamTargetObjectName.Attributes["PathSeparator"];
                    if (AttribTargetObjectName != null)
                    {
                        ParametersList = new XsltArgumentList();
                        ParametersList.AddParam("PathSeparator", "", AttribTargetObjectName.Value);
                        Transformer.Transform(SearchOutPutXmlDoc, ParametersList, xmltextwriter);
                    }
                    else
                    {
                        Transformer.Transform(SearchOutPutXmlDoc, xmltextwriter);
                    }
                    xmltextwriter.Close();
                }
            }
            else
            {
                // Without a CalendarID the search output is transformed as it stands, with no
                // parameters.
                Transformer.Transform(SearchOutPutXmlDoc, xmltextwriter);
                xmltextwriter.Close();
            }
            // The stylesheet output must have a Calendar root with an Events child; later steps
            // select "Calendar" and "Calendar/Events" by those names.
            GraphDataXmlDoc.Load(m_EventsXMLDataOutputFile);

            XmlNode SeperatorNode = null;
            // The tenant setting decides whether multi-select separators in the data are rewritten
            // before display.
            Welbeza.ALCommon.GetTenantSettingNode(m_TenantName, "CONFIGURATION/SEPARATOR/MULTISELECTSEPARATOR", ref SeperatorNode);

            //Checking for the user defined separator for Multi-Select Options
            if (SeperatorNode != null)
            {
                SeperatorNavigator = SeperatorNode.CreateNavigator();
                if (SeperatorNavigator != null)
                {
                    // SEPARATORVALUE and REPLACEWITH are both read as InnerXml, so text stored
                    // there with entity escapes is matched and inserted in its escaped form.
                    MultiSeperatorNode = SeperatorNavigator.SelectSingleNode("SEPARATORVALUE");
                    if (MultiSeperatorNode != null)
                    {
                        SeperatorValue = MultiSeperatorNode.InnerXml;
                        if (!String.IsNullOrEmpty(SeperatorValue))
                        {
                            MultiSeperatorNode = SeperatorNavigator.SelectSingleNode("REPLACEWITH");
                            if (MultiSeperatorNode != null)
                            {
                                ReplaceWithValue = MultiSeperatorNode.InnerXml;
                                // The replacement runs on the serialised inner XML of the whole
                                // root and is re-parsed, so it reaches attribute values and text
                                // alike, and every node reference taken earlier from the document
                                // is replaced.
                                GraphDataXmlDoc.DocumentElement.InnerXml = GraphDataXmlDoc.DocumentElement.InnerXml.Replace(SeperatorValue, ReplaceWithValue);
                            }
                        }
                    }
                }
            }
             
            //Add Date Rangeto Event XML
            AddDateRangeToEventXML(displayLayoutNode, ref GraphDataXmlDoc);

            // Adds the AddDataCall attribute. Both this step and the date range step only touch
            // attributes of Calendar/Events, and do nothing if that element is absent.
            AddGetDataBasedOnDate(ref GraphDataXmlDoc);

            if (!String.IsNullOrEmpty(FlagCalendarID))
            {
                // Marketing calendar: builds the colour legend and sort mapping first, because the
                // activity hierarchy needs the mapping to assign SortOrderValue.
                if (FlagCalendarID == "PLANNERMARKETINGCALENDAR")
                {
                    // The node kept is the deep ImportNode copy of the configured
                    // SeriesCollection, owned by GraphDataXmlDoc so it can be appended later. Its
                    // Colors receives the fetched entries further down.
                    SeriesCollectionNode = GraphDataXmlDoc.CreateElement("SeriesCollection");                
                    SeriesCollectionNode = GraphDataXmlDoc.ImportNode((XmlElement)displayLayoutNode.SelectSingleNode("SeriesCollection"), true);

                    if (displayLayoutNode.Attributes.GetNamedItem("ColourConfigCategory") != null)
                    {
                        // The table is created only when a ColourConfigCategory attribute exists;
                        // otherwise null reaches generateHierarchyForActivity, which then sets no
                        // SortOrderValue.
                        PlannerActivityTypeSeparatorHash = new Hashtable(100);
                        FlagColourConfigName = displayLayoutNode.Attributes.GetNamedItem("ColourConfigCategory").Value;
                        if (!String.IsNullOrEmpty(FlagColourConfigName))
                        {
                            // GetColourConfig returns Attribute markup instead of inserting it;
                            // the string is prepended to Series/Colors of the copied
                            // SeriesCollection after the standard children are added.
                            StrColorConfig = GetColourConfig(FlagColourConfigName, FlagGeneratePDFReport, ref SeriesCollectionNode, ref PlannerActivityTypeSeparatorHash);
                        }
                    }

                    // Rebuilds Calendar so that events nest under plan and ancestor activity
                    // nodes, using the untransformed search output to walk each activity's
                    // hierarchy.
                    generateHierarchyForActivity("MARKETINGACTIVITY", ref GraphDataXmlDoc, SearchOutPutXmlDoc, ref PlannerActivityTypeSeparatorHash);

                    // The create button needs both a CreateObject attribute and a pass from
                    // allowAddActivityButtonOnCalendar. The && short-circuit skips that method's
                    // searches when the attribute is absent.
                    if (displayLayoutNode.SelectSingleNode("List/DisplayColumns/TargetObject").Attributes["CreateObject"] != null && allowAddActivityButtonOnCalendar())
                    {
                        AddCreateObjectUrl(ref GraphDataXmlDoc);
                    }
                }
                else if (FlagCalendarID == "WORKBENCHPROJECTSCALENDAR")
                {
                    // Grouping runs only when a GroupBy Gantt column collection is configured.
                    if (displayLayoutNode.SelectSingleNode("SeriesCollection/DisplayColumnsConfig/GroupByGanttView/CONFIGCOLUMNSCOLLECTION") != null)
                    {
                        createEventsHierarchyForGroupBy(FlagCalendarID, ObjectTypeForColor, ref GraphDataXmlDoc);
                    }

                    // createEventsHierarchyForGroupBy sets EventCount only on its working copy, so
                    // the count of Event elements at every depth, grouping nodes included, is
                    // written here on the real Calendar element.
                    XmlNode EventsNode = GraphDataXmlDoc.SelectSingleNode("Calendar");
                    XmlNodeList EventNodes = GraphDataXmlDoc.SelectNodes("//Event");
                    ((XmlElement)EventsNode).SetAttribute("EventCount", EventNodes.Count.ToString());

                    // The workbench projects calendar always attempts the create URL;
                    // AddCreateObjectUrl itself returns when CreateObject or
                    // CreateObjectParameters is absent.
                    AddCreateObjectUrl(ref GraphDataXmlDoc);
                }
                else if (FlagCalendarID == "PLANNERACTIVITYTYPECALENDAR")
                {
                    // The activity-type calendar is the only one that hides the slider.
                    FlagSliderRequired = "False";
                    if (displayLayoutNode.SelectSingleNode("List/DisplayColumns/TargetObject").Attributes["CreateObject"] != null && allowAddActivityButtonOnCalendar())
                    {
                        AddCreateObjectUrl(ref GraphDataXmlDoc);
                    }

                    if (displayLayoutNode.SelectSingleNode("SeriesCollection/DisplayColumnsConfig/GroupByGanttView/CONFIGCOLUMNSCOLLECTION") != null)
                    {
                        createEventsHierarchyForGroupBy(FlagCalendarID, ObjectTypeForColor, ref GraphDataXmlDoc);
                    }
                }
                else
                {
                    // Every other calendar ID gets the optional grouping and a create URL attempt,
                    // with no permission check.
                    if (displayLayoutNode.SelectSingleNode("SeriesCollection/DisplayColumnsConfig/GroupByGanttView/CONFIGCOLUMNSCOLLECTION") != null)
                    {
                        createEventsHierarchyForGroupBy(FlagCalendarID, ObjectTypeForColor, ref GraphDataXmlDoc);
                    }

                    // No event count is written on this path; only the workbench projects branch
                    // sets EventCount here.
                    AddCreateObjectUrl(ref GraphDataXmlDoc);
                }
            }

            // An ApplicationURL element under DisplayLayout/AddtionalInfo is required, because its
            // InnerText is read without a check.
            ApplicationURL = displayLayoutNode.SelectSingleNode("AddtionalInfo/ApplicationURL");

            ApplicationURLQueryStringParams = new Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon.StandardParameters(m_SessionID, m_UserID, m_TenantName, m_Language);
            // TimeStamp joins DateTime.Now.ToString() with the time of day, so the URL differs on
            // every render. The text follows the service's current culture.
            QueryString = "&DashboardID=" + InvokerChannel.DashboardID + "&PageID=" + InvokerChannel.PageID + "&ChannelID=" + InvokerChannel.ChannelID + "&TimeStamp=" + System.DateTime.Now.ToString() + System.DateTime.Now.TimeOfDay.ToString();

            // PrepareRedirectURL combines the configured application URL, this query string and
            // the standard parameters into RedirectURL.
            InvokerChannel.MyContextData.Cachemanger.PrepareRedirectURL(ApplicationURL.InnerText, QueryString, ref RedirectURL, ref ApplicationURLQueryStringParams);
             
            // The standard children are appended to Calendar in this order: URLHANDLER,
            // TenantName, ChartSetting, DisplayMonth, DisplayYear, CurrencySetting, DateSetting,
            // and then SeriesCollection.
            StandardParamsElement = GraphDataXmlDoc.CreateElement("URLHANDLER");
            StandardParamsElement.InnerText = RedirectURL;
            GraphDataXmlDoc.SelectSingleNode("Calendar").AppendChild(StandardParamsElement);

            StandardParamsElement = GraphDataXmlDoc.CreateElement("TenantName");
            StandardParamsElement.InnerText = m_TenantName;
            GraphDataXmlDoc.SelectSingleNode("Calendar").AppendChild(StandardParamsElement);

            StandardParamsElement = GraphDataXmlDoc.CreateElement("ChartSetting");
            StandardParamsElement.SetAttribute("TenantName", m_TenantName);
            StandardParamsElement.SetAttribute("ShowSlider", FlagSliderRequired);
            // DisplayHierarchyExpandedTillLevel is copied only for the workbench projects
            // calendar, and only when it is present and non-empty.
            if (FlagCalendarID == "WORKBENCHPROJECTSCALENDAR" && displayLayoutNode != null && displayLayoutNode.Attributes["DisplayHierarchyExpandedTillLevel"] != null && !String.IsNullOrEmpty(displayLayoutNode.Attributes["DisplayHierarchyExpandedTillLevel"].Value))
            {
                StandardParamsElement.SetAttribute("DisplayHierarchyExpandedTillLevel", displayLayoutNode.Attributes["DisplayHierarchyExpandedTillLevel"].Value);
            }
            GraphDataXmlDoc.SelectSingleNode("Calendar").AppendChild(StandardParamsElement);

            StandardParamsElement = GraphDataXmlDoc.CreateElement("DisplayMonth");
            StandardParamsElement.InnerText = displayMonth;
            GraphDataXmlDoc.SelectSingleNode("Calendar").AppendChild(StandardParamsElement);

            StandardParamsElement = GraphDataXmlDoc.CreateElement("DisplayYear");
            StandardParamsElement.InnerText = displayYear;
            GraphDataXmlDoc.SelectSingleNode("Calendar").AppendChild(StandardParamsElement);

            StandardParamsElement = GraphDataXmlDoc.CreateElement("CurrencySetting");
            // Helper fills the element from the channel's context before it is appended, so the
            // data carries the currency format settings.
            Helper.PrepareCurrencySetting(InvokerChannel, StandardParamsElement);
            GraphDataXmlDoc.SelectSingleNode("Calendar").AppendChild(StandardParamsElement);

            StandardParamsElement = GraphDataXmlDoc.CreateElement("DateSetting");
            // The date format settings are filled the same way and placed after currency.
            Helper.PrepareDateSetting(InvokerChannel, StandardParamsElement);
            GraphDataXmlDoc.SelectSingleNode("Calendar").AppendChild(StandardParamsElement);

            // The colour legend branch depends only on the ColourConfigCategory attribute; with an
            // empty category no entries are fetched, but SortOrderMonthCalendar is still ensured
            // for non-marketing calendars.
            if (displayLayoutNode.Attributes.GetNamedItem("ColourConfigCategory") != null)
            {
                if (FlagCalendarID == "PLANNERMARKETINGCALENDAR")
                {
                    // For the marketing calendar the string fetched earlier is prepended, so
                    // fetched entries come before configured ones, the injected Holiday entry
                    // included. A null string adds nothing to the concatenation.
                    SeriesCollectionNode.SelectSingleNode("Series/Colors").InnerXml = StrColorConfig + SeriesCollectionNode.SelectSingleNode("Series/Colors").InnerXml;
                }
                else
                {
                    // Other calendars copy the SeriesCollection now and let AddColourConfig
                    // prepend entries and update the default colour order.
                    SeriesCollectionNode = GraphDataXmlDoc.CreateElement("SeriesCollection");
                    SeriesCollectionNode = GraphDataXmlDoc.ImportNode((XmlElement)displayLayoutNode.SelectSingleNode("SeriesCollection"), true);

                    FlagColourConfigName = displayLayoutNode.Attributes.GetNamedItem("ColourConfigCategory").Value;
                    if (!string.IsNullOrEmpty(FlagColourConfigName))
                    {
                        AddColourConfig(FlagColourConfigName, FlagGeneratePDFReport, ref XSLTColorAttributesOrder, ref SeriesCollectionNode);
                    }
                    // A SortOrderMonthCalendar block naming SortOrderValue as an int field is
                    // added when the configuration has none, the same field name RenderFlexChart
                    // later sends as SortFieldName.
                    if (SeriesCollectionNode.SelectSingleNode("SortOrderMonthCalendar") == null)
                    {
                        SeriesCollectionNode.InnerXml += "<SortOrderMonthCalendar><FieldName>SortOrderValue</FieldName><DataType>int</DataType></SortOrderMonthCalendar>";
                    }
                }

            }
            else
            {
                SeriesCollectionNode = GraphDataXmlDoc.CreateElement("SeriesCollection");
                SeriesCollectionNode = GraphDataXmlDoc.ImportNode((XmlElement)displayLayoutNode.SelectSingleNode("SeriesCollection"), true);

                if (SeriesCollectionNode.SelectSingleNode("SortOrderMonthCalendar") == null)
                {
                    SeriesCollectionNode.InnerXml += "<SortOrderMonthCalendar><FieldName>SortOrderValue</FieldName><DataType>int</DataType></SortOrderMonthCalendar>";
                }
            }

            // SeriesCollection is appended once, after the standard children, whichever branch
            // produced it.
            GraphDataXmlDoc.SelectSingleNode("Calendar").AppendChild(SeriesCollectionNode);

            // With SortOnColorConfig configured, non-marketing calendars first get SortOrderValue
            // from AddSortOrderToEvents.xslt and are then sorted. The marketing calendar already
            // received SortOrderValue in the hierarchy step, so only the sort pass runs.
            if (displayLayoutNode.Attributes.GetNamedItem("SortOnColorConfig") != null)
            {
                if (FlagCalendarID != "PLANNERMARKETINGCALENDAR")
                {
                    SortOnColorConfig(FlagCalendarID, XSLTColorAttributesOrder, true, ref GraphDataXmlDoc);
                }
                else
                {
                    SortOnColorConfig(FlagCalendarID, XSLTColorAttributesOrder, false, ref GraphDataXmlDoc);
                }

            }
            else if (FlagCalendarID == "EVENTCALENDAR" || FlagCalendarID == "OFFERCALENDAR")
            {
                // Event and offer calendars are sorted with the order-assigning pass even without
                // the SortOnColorConfig attribute.
                SortOnColorConfig(FlagCalendarID, XSLTColorAttributesOrder, true, ref GraphDataXmlDoc);
            }

            // Extra sources are merged after sorting, so their events follow the sorted ones in
            // document order. Each carries its own SortOrderValue parameter from its stylesheet
            // call.
            if (displayLayoutNode.Attributes.GetNamedItem("AddEvents") != null && displayLayoutNode.Attributes.GetNamedItem("AddEvents").Value == "Yes")
            {
                AddStandardEvents(strCalendarView, FlagGeneratePDFReport, ref GraphDataXmlDoc);
            }
            if (displayLayoutNode.Attributes.GetNamedItem("AddHolidays") != null && displayLayoutNode.Attributes.GetNamedItem("AddHolidays").Value == "Yes")
            {
                AddHolidayEvents(FlagCalendarID, strCalendarView, FlagGeneratePDFReport, ref GraphDataXmlDoc);
            }
            if (displayLayoutNode.Attributes.GetNamedItem("AddUnAvailability") != null && displayLayoutNode.Attributes.GetNamedItem("AddUnAvailability").Value == "Yes")
            {
                AddUnAvailabilityEvents(ref GraphDataXmlDoc);
            }
            if (displayLayoutNode.Attributes.GetNamedItem("AddWeekEnds") != null && displayLayoutNode.Attributes.GetNamedItem("AddWeekEnds").Value == "Yes")
            {
                AddWeekEndEvents(ref GraphDataXmlDoc);
            }
            if (displayLayoutNode.Attributes.GetNamedItem("AddAllocations") != null && displayLayoutNode.Attributes.GetNamedItem("AddAllocations").Value == "Yes")
            {
                AddAllocationsEvents(ref GraphDataXmlDoc);
            }

            // RedirectMode, DateRangeOption and TextWrapOption are copied onto Calendar/Events;
            // the calendar name goes on Calendar itself.
            if (displayLayoutNode.Attributes.GetNamedItem("RedirectMode") != null)
            {
                StandardParamsElement = (XmlElement)GraphDataXmlDoc.SelectSingleNode("Calendar/Events");
                StandardParamsElement.SetAttribute("RedirectMode", displayLayoutNode.Attributes.GetNamedItem("RedirectMode").Value);
            }

            // PrintCalendarName becomes the CalendarName attribute of the root element.
            if (displayLayoutNode.Attributes.GetNamedItem("PrintCalendarName") != null)
            {
                StandardParamsElement = (XmlElement)GraphDataXmlDoc.SelectSingleNode("Calendar");
                StandardParamsElement.SetAttribute("CalendarName", displayLayoutNode.Attributes.GetNamedItem("PrintCalendarName").Value);
            }
            
            if (displayLayoutNode.Attributes.GetNamedItem("DateRangeOption") != null)
            {
                StandardParamsElement = (XmlElement)GraphDataXmlDoc.SelectSingleNode("Calendar/Events");
                StandardParamsElement.SetAttribute("DateRangeOption", displayLayoutNode.Attributes.GetNamedItem("DateRangeOption").Value);
            }

            // The attribute variables are reused: DisplayAllItems=Yes is the condition for copying
            // TextWrapOption onto Events.
            AttribObjectTypeForColor = displayLayoutNode.Attributes["DisplayAllItems"];
            if (AttribObjectTypeForColor != null && AttribObjectTypeForColor.Value == "Yes")
            {
                AttribObjectPrimaryKey = displayLayoutNode.Attributes["TextWrapOption"];
                if (AttribObjectPrimaryKey != null)
                {
                    StandardParamsElement = (XmlElement)GraphDataXmlDoc.SelectSingleNode("Calendar/Events");
                    StandardParamsElement.SetAttribute("TextWrapOption", AttribObjectPrimaryKey.Value);
                }
            }

            // Monthly calendars show the user's name. setLoggedInUsersName writes through
            // m_GraphDataXMLDoc, which is this same document because of the out and ref chain.
            if (displayLayoutNode.Attributes["ChartType"] != null && displayLayoutNode.Attributes["ChartType"].Value == "MonthlyCalendar")
            {
                setLoggedInUsersName(m_UserID);
            }

            // NoCache is copied only when its value is exactly "true", case-sensitive.
            if (displayLayoutNode.Attributes["NoCache"] != null && displayLayoutNode.Attributes["NoCache"].Value == "true")
            {
                StandardParamsElement = (XmlElement)GraphDataXmlDoc.SelectSingleNode("Calendar");
                StandardParamsElement.SetAttribute("NoCache", "true");
            }

            // Marks the chosen date set in the output copy of SeriesCollection, using the same
            // predicate that selected it from the configuration.
            if (!String.IsNullOrEmpty(SelectedDateSetId))
            {
                xmlN_SelectedDateSet = null;
                xmlN_SelectedDateSet = GraphDataXmlDoc.SelectSingleNode("Calendar/SeriesCollection/CalendarDatesConfig/CONFIGCOLUMNSCOLLECTION[@DateSetId=" + Welbeza.ALXmlUtil.GetXpathValueString(SelectedDateSetId) + "]");
                if (xmlN_SelectedDateSet != null)
                {
                    ((XmlElement)xmlN_SelectedDateSet).SetAttribute("IsSelected", "True");
                }
            }

            Engines.DashboardEngine.Channel objChannelEngine;

            // The channel engine is built from the numeric user ID, and it looks up that user's
            // saved personalization for this channel.
            objChannelEngine = new Engines.DashboardEngine.Channel(Convert.ToUInt64(m_UserID), m_Language, m_TenantName);
            str_ChannelPersalisationDetails = objChannelEngine.RetrieveChannelUserPersonalizationDetails(InvokerChannel.ChannelID);
            if (!String.IsNullOrEmpty(str_ChannelPersalisationDetails))
            {
                // Personalization markup is appended through InnerXml, which replaces and
                // re-parses every existing child of Calendar.
                GraphDataXmlDoc.SelectSingleNode("Calendar").InnerXml = GraphDataXmlDoc.SelectSingleNode("Calendar").InnerXml + str_ChannelPersalisationDetails;
            }

            // An empty OBJECTPERSONALIZATIONCOLLECTION is added when personalization did not
            // supply one, so the SetAttribute two statements below always has an element to cast.
            if (GraphDataXmlDoc.SelectSingleNode("Calendar/OBJECTPERSONALIZATIONCOLLECTION") == null)
            {
                XmlElement ele_temp = GraphDataXmlDoc.CreateElement("OBJECTPERSONALIZATIONCOLLECTION");
                GraphDataXmlDoc.SelectSingleNode("Calendar").AppendChild(ele_temp);
            }

            // Builds the popup URL for editing this channel's personalization and wraps it in a
            // ChannelEdit call aimed at the div keyed by the channel UniqueID.
            InvokerChannel.MyContextData.Cachemanger.PrepareRedirectURL("/Dashboard/ASPX/CalendarChannelPersonalization.aspx", "ChannelID=" + InvokerChannel.ChannelID + "&ChannelType=" + InvokerChannel.ChannelType + "&ChannelPersonalizationUniqueID=" + InvokerChannel.UniqueID, ref str_Popupurl, ref InvokerChannel.MyContextData.InputData.Standardparameters);
            ViewPersonalizationHandlerJavascript = "Javascript:ChannelEdit('Div_Channel_Edit_" + InvokerChannel.UniqueID + "','" + str_Popupurl + "','" + InvokerChannel.ChannelType + "');";
            ((XmlElement)GraphDataXmlDoc.SelectSingleNode("Calendar/OBJECTPERSONALIZATIONCOLLECTION")).SetAttribute("ViewPersonalizationJavaScript", ViewPersonalizationHandlerJavascript);
            ((XmlElement)GraphDataXmlDoc.SelectSingleNode("Calendar")).SetAttribute("UniqueID", InvokerChannel.UniqueID);
            // Excel generation runs last so it sees the finished document; it receives the
            // document by reference.
            if(FlagGenerateExcelReport)
            {
                GenerateCalendarExcelReport ObjGenerateCalendarExcelReport = new GenerateCalendarExcelReport(InvokerChannel);
                ObjGenerateCalendarExcelReport.ShowConsolidatedListForExcel = ShowConsolidatedListForExcel;
                ObjGenerateCalendarExcelReport.ConfigurationNode = iConfigurationNode;
                // The returned file name and download name are kept in fields for RenderContent
                // and RenderFlexChart.
                str_ExcelReportFileName = ObjGenerateCalendarExcelReport.GenerateExcelReport(ref GraphDataXmlDoc, out str_DownloadFileName);
            }
            }
            catch (Exception ex)
            {
                // Errors are reported but not rethrown. RenderFlexCalendar then renders the
                // document as far as it was built.
                InvokerChannel.PrepareError(ex, null, "PrepareFlexCalendarData");
            }
        }

        /// <summary>
        /// Reopens the transform output and gives Calendar/Events four view attributes whose values
        /// are their own names. It computes per-event display strings for the monthly, weekly,
        /// Gantt and Gantt title views from the configured column lists, and saves the file in
        /// place so the later Load picks them up. It returns silently if the file or configuration
        /// is absent. Without an Events node the file is not saved.
        /// </summary>
        private void setDisplayAttributes(string CalendarEventsFilePath, string PassedCalendarID)
        {
            CultureInfo formatCultureInfo;
            XmlDocument CalendarDoc;
            XmlNodeList nl_EventNode = null;
            XmlNode xmlCalendarEvents = null;
            string FormatXMLPath = null;
            string CultureString = null;
            bool FlagIgnoreMonthFlexibilityValue = false;

            // Both guards return before any change, so the file on disk stays exactly as the
            // stylesheet wrote it.
            if (!File.Exists(CalendarEventsFilePath))
                return;
            if (iConfigurationNode == null)
                return;

            CalendarDoc = new XmlDocument();
            CalendarDoc.Load(CalendarEventsFilePath);
            xmlCalendarEvents = CalendarDoc.SelectSingleNode("Calendar/Events");

            // The view attributes are set before the event count is checked, so they are saved
            // even when there are no events.
            if (xmlCalendarEvents != null)
            {

                ((XmlElement)xmlCalendarEvents).SetAttribute("MonthDisplayName", "MonthDisplayName");
                ((XmlElement)xmlCalendarEvents).SetAttribute("WeekDisplayName", "WeekDisplayName");
                ((XmlElement)xmlCalendarEvents).SetAttribute("GanttDisplayName", "GanttDisplayName");
                ((XmlElement)xmlCalendarEvents).SetAttribute("GanttDisplayTitle", "GanttDisplayTitle");

                // Only direct Event children of Events are formatted; nested events are not
                // visited.
                nl_EventNode = xmlCalendarEvents.SelectNodes("Event");

                // With no events, the culture lookup and the four formatting passes are skipped.
                if (nl_EventNode.Count > 0)
                {
                    // The tenant format file and culture string are fetched once here and shared
                    // by all four passes.
                    FormatXMLPath = Welbeza.ALCommon.GetFormatDetails(m_TenantName, ref CultureString);
                    formatCultureInfo = new CultureInfo(CultureString);
                    // The first three passes always run with the ignore flag false, because it is
                    // set only after them.
                    setDisplayColumnsArray("MonthlyView", "MonthDisplayName", nl_EventNode, FlagIgnoreMonthFlexibilityValue, FormatXMLPath, formatCultureInfo);
                    setDisplayColumnsArray("WeeklyView", "WeekDisplayName", nl_EventNode, FlagIgnoreMonthFlexibilityValue, FormatXMLPath, formatCultureInfo);
                    setDisplayColumnsArray("GanttView", "GanttDisplayName", nl_EventNode, FlagIgnoreMonthFlexibilityValue, FormatXMLPath, formatCultureInfo);

                    // Only PLANNERACTIVITYTYPECALENDAR sets the flag, which makes every event's
                    // GanttDisplayTitle a single space instead of formatted text.
                    if (PassedCalendarID != null)
                    {
                        switch (PassedCalendarID.ToUpper())
                        {
                            case "PLANNERACTIVITYTYPECALENDAR":
                                FlagIgnoreMonthFlexibilityValue = true;
                                break;

                            default:
                                FlagIgnoreMonthFlexibilityValue = false;
                                break;
                        }
                    }
                    // The title pass runs last, after the flag has been decided.
                    setDisplayColumnsArray("GanttViewTitle", "GanttDisplayTitle", nl_EventNode, FlagIgnoreMonthFlexibilityValue, FormatXMLPath, formatCultureInfo);
                }

                // Saving overwrites the stylesheet output, which PrepareFlexCalendarData loads
                // right after.
                CalendarDoc.Save(CalendarEventsFilePath);
            }
        }

        /// <summary>
        /// Reads one view's CONFIGCOLUMNS into a rows-by-3 string array holding column name,
        /// separator and data type, indexed by ROWID minus one, and hands it to
        /// generateDisplayValue. For example, three columns with ROWIDs 1, 2 and 3 fill rows 0, 1
        /// and 2. With no columns configured for the view, the events keep their attribute
        /// unchanged.
        /// </summary>
        private void setDisplayColumnsArray(string CalendarViewType, string EventAttributeName, XmlNodeList EventNodeList, bool FlagIgnoreValue, string FormatXMLPath, CultureInfo CustomCultureObject)
        {
            XmlNodeList ConfiColumnsNodeList;
            Array ArrayDisplayColumns = null;
            int RowID = 0;
            string strXPath = null;
            string ColumnName = null;

            // The view name is inserted into the path, so "MonthlyView" reads
            // .../DisplayColumnsConfig/MonthlyView/CONFIGCOLUMNSCOLLECTION/CONFIGCOLUMNS.
            strXPath = "CONFIGURATION/DisplayLayout/SeriesCollection/DisplayColumnsConfig/" + CalendarViewType + "/CONFIGCOLUMNSCOLLECTION/CONFIGCOLUMNS";
            ConfiColumnsNodeList = iConfigurationNode.SelectNodes(strXPath);
            if (ConfiColumnsNodeList.Count > 0)
            {
                // Array.CreateInstance builds a two-dimensional string array whose row count
                // equals the number of configured columns.
                ArrayDisplayColumns = Array.CreateInstance(typeof(string), ConfiColumnsNodeList.Count, 3);
                foreach (XmlNode nd_DisplayColumn in ConfiColumnsNodeList)
                {
                    // ROWID must be 1-based and lie within 1 to the column count. A value outside
                    // that range throws when SetValue is called. A repeated ROWID overwrites the
                    // earlier row and leaves another row empty.
                    RowID = Convert.ToInt32(nd_DisplayColumn.SelectSingleNode("ROWID").InnerText) - 1;
                    // The key is RELATIONSHIPNAME, a dot and FIELDNAME, and must equal an
                    // attribute name on the Event elements written by the stylesheet.
                    ColumnName = nd_DisplayColumn.SelectSingleNode("RELATIONSHIPNAME").InnerText + "." + nd_DisplayColumn.SelectSingleNode("FIELDNAME").InnerText;
                    ArrayDisplayColumns.SetValue(ColumnName, RowID, 0);
                    ArrayDisplayColumns.SetValue(nd_DisplayColumn.SelectSingleNode("DISPLAYSEPARATOR").InnerText, RowID, 1);
                    ArrayDisplayColumns.SetValue(nd_DisplayColumn.SelectSingleNode("FIELDDATATYPE").InnerText, RowID, 2);
                }
                // Length counts every cell, rows times three, so it is above zero whenever at
                // least one column was read.
                if(ArrayDisplayColumns.Length>0)
                generateDisplayValue(EventAttributeName, EventNodeList, ArrayDisplayColumns, FormatXMLPath, CustomCultureObject, FlagIgnoreValue);
            }
        }

        /// <summary>
        /// For each event, joins each configured column's formatted value followed by its
        /// separator, in row order, and stores the result in the named attribute. A column whose
        /// attribute is absent contributes nothing, not even its separator. For example, attribute
        /// A="X" with separator ", " and attribute B absent give "X, ". With the ignore flag every
        /// event gets a single space.
        /// </summary>
        private void generateDisplayValue(string AttributeName, XmlNodeList EventNodes, Array ArrayDisplayColumns, string FormatXMLPath, CultureInfo CustomCultureObject, bool FlagIgnoreValue)
        {
            XmlAttribute AttributeNode;

            int noOfColumns = 0;
            string DisplayValue = null;
            string CurrentValue = null;
            int ColIndex = 0;
            string[] DateField;
            string[] CurrencyValue;
            string Seperator = " ";
            string DateTimeChange = null;


            // An empty event list writes nothing.
            if (EventNodes.Count > 0)
            {
                // Dividing the cell count by three recovers the number of rows.
                noOfColumns = ArrayDisplayColumns.Length / 3;

                foreach (XmlNode EventNode in EventNodes)
                {
                    // The ignore flag skips formatting entirely and writes " " to each event.
                    if (!FlagIgnoreValue)
                    {
                        for (ColIndex = 0; ColIndex < noOfColumns; ColIndex++)
                        {
                            AttributeNode = ((XmlElement)EventNode).Attributes[ArrayDisplayColumns.GetValue(ColIndex, 0).ToString()];
                            if (AttributeNode != null)
                            {
                                // Formatting errors are swallowed. CurrentValue was reset to ""
                                // first, so a column that fails contributes only its separator.
                                try
                                {
                                    CurrentValue = "";
                                    switch (ArrayDisplayColumns.GetValue(ColIndex, 2).ToString())
                                    {
                                        case "DATETIME":
                                            if (!String.IsNullOrEmpty(AttributeNode.Value))
                                            {
                                                // The value is split on '/' and the parts are passed
                                                // to FormatDateField in reverse order, index 2, then
                                                // 1, then 0. A value with fewer than three parts
                                                // throws and ends in the empty catch.
                                                DateField = AttributeNode.Value.Split('/');
                                                CurrentValue = Welbeza.ALCommon.FormatDateField(FormatXMLPath, DateField[2], DateField[1], DateField[0], CustomCultureObject);
                                            }
                                            break;
                                        case "FLOAT":
                                            // FLOAT values go through the tenant number format in
                                            // the given culture; an empty value is still passed
                                            // on.
                                            CurrentValue = Welbeza.ALCommon.FormatFloatField(FormatXMLPath, AttributeNode.Value, CustomCultureObject);
                                            break;
                                        case "CURRENCY":

                                            if (!String.IsNullOrEmpty(AttributeNode.Value))
                                            {
                                                // A currency value of the form prefix, space, amount
                                                // keeps the prefix and formats only the amount: "EUR
                                                // 1200" becomes "EUR " followed by the formatted
                                                // 1200. A value with no space, or more than one, is
                                                // formatted whole.
                                                CurrencyValue = AttributeNode.Value.Split(new string[] { Seperator }, StringSplitOptions.None);
                                                if (CurrencyValue.Length == 2)
                                                {
                                                    CurrentValue = CurrencyValue[0] + " " + Welbeza.ALCommon.FormatCurrencyField(FormatXMLPath, CurrencyValue[1], CustomCultureObject);
                                                }
                                                else
                                                {
                                                    CurrentValue = Welbeza.ALCommon.FormatCurrencyField(FormatXMLPath, AttributeNode.Value, CustomCultureObject);
                                                }
                                            }
                                            break;
                                        default:
                                            // Any other type is used as stored, except that a
                                            // "$AL$" marker at the very start or end is removed.
                                            CurrentValue = AttributeNode.Value;
                                            if (CurrentValue.Contains("$AL$"))
                                            {
                                                // A leading marker is stripped first. For example,
                                                // "$AL$Name$AL$" becomes "Name$AL$", and the
                                                // trailing check then leaves "Name". Markers in the
                                                // middle stay.
                                                DateTimeChange = CurrentValue.Substring(0, 4);
                                                if (DateTimeChange == "$AL$")
                                                {
                                                    CurrentValue = CurrentValue.Remove(0, 4);
                                                    DateTimeChange = null;
                                                }

                                                // The trailing check runs on the already shortened
                                                // value, so a value that was only the marker becomes
                                                // empty and the Substring call throws into the empty
                                                // catch, leaving "".
                                                DateTimeChange = CurrentValue.Substring(CurrentValue.Length - 4, 4);
                                                if (DateTimeChange == "$AL$")
                                                {
                                                    CurrentValue = CurrentValue.Remove(CurrentValue.Length - 4, 4);
                                                    DateTimeChange = null;
                                                }

                                            }
                                            break;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                // The separator follows every present column, including the last,
                                // so the result ends with the last column's separator unless that
                                // separator is empty.
                                DisplayValue = DisplayValue + CurrentValue + ArrayDisplayColumns.GetValue(ColIndex, 1).ToString();
                            }
                        }
                        // An event with no matching attributes receives an empty attribute rather
                        // than none, so every event carries the view attribute.
                        if (!String.IsNullOrEmpty(DisplayValue))
                        {
                            ((XmlElement)EventNode).SetAttribute(AttributeName, DisplayValue);
                            // Cleared after each event so the next event starts its own string.
                            DisplayValue = null;
                        }
                        else
                        {
                            ((XmlElement)EventNode).SetAttribute(AttributeName, "");
                        }
                    }
                    else
                    {
                        ((XmlElement)EventNode).SetAttribute(AttributeName, " ");
                    }
                }
            }
        }

        /// <summary>
        /// For each search record reached through the element's NavigationPath, builds click
        /// handlers from HANDLERURL children, or from Column children sorted by Order, using
        /// Helper.PrepareNavigationDetails. The resulting onclick or href text is appended to the
        /// record as a Link child. LowerLevelLink children are added where configured, and nested
        /// RelatedEntity and RelatedFacet definitions are handled recursively. The search output is
        /// changed in place, so the stylesheet later sees these elements.
        /// </summary>
        private void AddObjectLink(ref XmlDocument SearchOutPutXml, XmlElement ObjectInstanceElement)
        {
            string str_HTML = null;

            string str_Status = "NOTNEW";

            XmlNode nd_NewSearchRecord = null;
            XmlNode nd_currentSearchRecord = null;
            XmlNodeList nodelist_HandlerUrl = null;

            XmlElement ele_handlerurl = null;
            XmlElement ele_measure = null;
            XmlElement ele_TempHandlerJavaScript = null;

            XmlAttribute AttributeNode = null;
            string str_NavigationPath = null;
            XmlNodeList FilteredLevelSearchRecord = null;
            string str_ObjectName = null;
            string XPathString = null;

            bool FlagStatusCheck = false;
            XmlNode nd_CurrentNode = null;
            XmlNode nd_CurrentColumnNode = null;
            string str_CalendarId = null;

            if (ObjectInstanceElement == null)
            {
                return;
            }

            // CheckForStatus=TRUE limits links to records whose STATUS is neither NEW nor DRAFT,
            // except on the three workbench calendars.
            AttributeNode = iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout").Attributes["CheckForStatus"];
            if (AttributeNode != null && AttributeNode.Value.ToUpper() == "TRUE")
            {
                FlagStatusCheck = true;
            }

            // The calendar ID is upper-cased so it can be compared with the workbench IDs below.
            if (iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout") != null
                && iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout").Attributes["CalendarID"] != null
                && !String.IsNullOrEmpty(iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout").Attributes["CalendarID"].Value))
            {
                str_CalendarId = iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout").Attributes["CalendarID"].Value.ToUpper();
            }

            nd_currentSearchRecord = ObjectInstanceElement;

            // NavigationPath "A.B" with ObjectName "C" becomes the XPath "A/B/C", relative to the
            // document element. A path without a dot is used unchanged, and ObjectName is ignored.
            str_NavigationPath = ObjectInstanceElement.GetAttribute("NavigationPath");
            str_ObjectName = ObjectInstanceElement.GetAttribute("ObjectName");

            // HANDLERURL children take precedence. Only when there are none are the Column
            // children used, sorted by their Order attribute.
            nodelist_HandlerUrl = nd_currentSearchRecord.SelectNodes("HANDLERURL");
            if (nodelist_HandlerUrl.Count == 0)
            {
                nodelist_HandlerUrl = nd_currentSearchRecord.SelectNodes("Column");
                nodelist_HandlerUrl = Helper.GetSortedNodeListByAttribute(nodelist_HandlerUrl, "Order");
            }

            if (str_NavigationPath.Contains("."))
            {
                XPathString = str_NavigationPath.Replace(".", "/") + "/" + str_ObjectName;
            }
            else
            {
                XPathString = str_NavigationPath;
            }

            // A scratch element, used only to parse the attribute text returned by
            // PrepareNavigationDetails. It is created on m_GraphDataXMLDoc, which already holds
            // the new document assigned in PrepareFlexCalendarData.
            ele_TempHandlerJavaScript = m_GraphDataXMLDoc.CreateElement("TempHandlerJavaScript");

            // Records are selected from the document root, not relative to any parent record, in
            // every recursive call.
            FilteredLevelSearchRecord = SearchOutPutXml.DocumentElement.SelectNodes(XPathString);

            for (int count = 0; count < FilteredLevelSearchRecord.Count; count++)
            {
                nd_CurrentNode = FilteredLevelSearchRecord[count];                
                // When the record's markup does not contain the text TempSearchRecord, a detached
                // copy is built: an element named like the record, holding one same-named child
                // with the record's content. PrepareNavigationDetails reads values from that copy.
                if (nd_CurrentNode.OuterXml.IndexOf("TempSearchRecord") < 0)
                {
                    nd_NewSearchRecord = nd_CurrentNode.OwnerDocument.CreateElement(nd_CurrentNode.Name);
                    nd_NewSearchRecord.InnerXml = "<" + nd_CurrentNode.Name + ">" + nd_CurrentNode.InnerXml + "</" + nd_CurrentNode.Name + ">";                   
                }

                // STATUS is read when present; the initial value NOTNEW passes the status check.
                if (nd_CurrentNode.SelectSingleNode("STATUS") != null)
                {
                    str_Status = nd_CurrentNode.SelectSingleNode("STATUS").InnerText;
                }

                // Links are added when status checking is off, when the status is neither NEW nor
                // DRAFT (case-insensitive), or when the calendar is one of the three workbench
                // calendars.
                if (!FlagStatusCheck || (FlagStatusCheck && !(String.Equals(str_Status.ToUpper(), "NEW") || String.Equals(str_Status.ToUpper(), "DRAFT"))||
                        (str_CalendarId == "WORKBENCHPROJECTSCALENDAR" || str_CalendarId == "WORKBENCHTASKSCALENDAR" || str_CalendarId == "WORKBENCHTASKSRESOURCECALENDAR")))
                {
                    for (int colCount = 0; colCount < nodelist_HandlerUrl.Count; colCount++)
                    {

                        nd_CurrentColumnNode = nodelist_HandlerUrl[colCount];
                        ele_handlerurl = (XmlElement)nd_CurrentColumnNode;
                        // Only HANDLERURL or Column entries that carry a Url attribute produce a
                        // Link; LowerLevelLink is checked on the same entry independently.
                        if (ele_handlerurl.HasAttribute("Url"))
                        {
                            str_HTML = Helper.PrepareNavigationDetails(ele_handlerurl, nd_NewSearchRecord,ref InvokerChannel).ToString();
                            if (str_HTML != null)
                            {
                                // The returned text is treated as attribute markup: wrapping it in
                                // an Action element lets onclick or href be read back. When both
                                // exist, href wins because it is read second. When neither exists,
                                // the raw attribute text is kept.
                                ele_TempHandlerJavaScript.InnerXml = "<Action " + str_HTML + " ></Action>";

                                // The onclick value, when present, replaces the raw attribute text
                                // as the link content.
                                if (ele_TempHandlerJavaScript.SelectSingleNode("Action").Attributes["onclick"] != null)
                                {
                                    str_HTML = ele_TempHandlerJavaScript.SelectSingleNode("Action").Attributes["onclick"].Value;
                                }

                                // When both attributes exist this second read overwrites the
                                // onclick value, so the Link holds the href.
                                if (ele_TempHandlerJavaScript.SelectSingleNode("Action").Attributes["href"] != null)
                                {
                                    str_HTML = ele_TempHandlerJavaScript.SelectSingleNode("Action").Attributes["href"].Value;
                                }

                                // Link is created on iSearchOutputDoc and appended to a record of
                                // SearchOutPutXml. RenderFlexCalendar makes both the same
                                // document, which AppendChild requires.
                                ele_measure = iSearchOutputDoc.CreateElement("Link");
                                ele_measure.InnerText = str_HTML;
                                nd_CurrentNode.AppendChild(ele_measure);
                            }
                        }
                        // A LowerLevelLink attribute on the column entry adds a drill-down call
                        // built from that entry's QueryParameters.
                        if (ele_handlerurl.HasAttribute("LowerLevelLink"))
                        {
                            setLowerLevelLinkDetails(ele_handlerurl, nd_CurrentNode);
                        }
                    }
                }

                // The element itself can also request a drill-down link, added once per record
                // after the per-column links.
                if (ObjectInstanceElement.HasAttribute("LowerLevelLink"))
                {
                    setLowerLevelLinkDetails(ObjectInstanceElement, nd_CurrentNode);
                }

                // The recursion sits inside the per-record loop, so nested definitions are
                // processed once for each matched parent record. When no record matches, nested
                // definitions are not processed at all.
                foreach (XmlNode nd_RelatedEntity in ObjectInstanceElement.SelectNodes("RelatedEntities/RelatedEntity"))
                {
                    AddObjectLink(ref SearchOutPutXml, (XmlElement)nd_RelatedEntity);
                }

                foreach (XmlNode nd_RelatedFacet in ObjectInstanceElement.SelectNodes("RelatedFacets/RelatedFacet"))
                {
                    AddObjectLink(ref SearchOutPutXml, (XmlElement)nd_RelatedFacet);
                }
            }
        }

        /// <summary>
        /// Builds an AddDataToChannel call whose third argument is an encrypted AdditionalInfo
        /// document, and appends it to the record as a LowerLevelLink element. QueryParameters is a
        /// comma list of the record's child element names. For example, "PLANID,NAME" with both
        /// present yields Params holding a PLANID and a NAME element, each carrying the escaped
        /// text.
        /// </summary>
        private void setLowerLevelLinkDetails(XmlElement ObjectInstanceElement, XmlNode SearchRecord)
        {
            XmlElement ele_lowerlevellink = null;
            string strQueryParams = "";
            string LowerLevelParams = null;
            string ChannelID = null;
            string[] charsToTrim = { "," };
            string[] QueryParams = null;

            // Without QueryParameters the Params element is sent empty.
            if (ObjectInstanceElement.HasAttribute("QueryParameters"))
            {
                QueryParams = ObjectInstanceElement.GetAttribute("QueryParameters").Split(charsToTrim, StringSplitOptions.RemoveEmptyEntries);

                foreach (string QueryParam in QueryParams)
                {
                    if (SearchRecord.SelectSingleNode(QueryParam) != null)
                    {
                        // SecurityElement.Escape escapes the text so it can sit inside the
                        // generated element. Names absent from the record are skipped, and empty
                        // list entries were already dropped by the split option.
                        strQueryParams += "<" + QueryParam + ">" + System.Security.SecurityElement.Escape(SearchRecord.SelectSingleNode(QueryParam).InnerText) + "</" + QueryParam + ">";
                    }
                }
            }
            // Rendition XMLDATA matches the payload used by AddGetDataBasedOnDate, so both calls
            // ask the channel for data rather than full markup.
            LowerLevelParams = Helper.Encrypt("<AdditionalInfo><Rendition>XMLDATA</Rendition><Params>" + strQueryParams + "</Params></AdditionalInfo>");
            // The identifier format is DID:dashboard, _PID:page, _CID:channel, the same one
            // AddGetDataBasedOnDate builds, so both calls address the same refresh div.
            ChannelID = "DID:" + InvokerChannel.DashboardID + "_PID:" + InvokerChannel.PageID + "_CID:" + InvokerChannel.ChannelID;
            ele_lowerlevellink = iSearchOutputDoc.CreateElement("LowerLevelLink");
            // The call is stored as element text; the stylesheet decides where it is used.
            ele_lowerlevellink.InnerText = "AddDataToChannel('Div_Channel_Refresh_" + ChannelID + "','" + ChannelID + "','" + LowerLevelParams + "')";
            SearchRecord.AppendChild(ele_lowerlevellink);
        }

        /// <summary>
        /// Chooses the displayed range and writes it to Calendar/Events as Start, End, ActiveStart
        /// and ActiveEnd, plus Month and Year. The STARTDATE and ENDDATE request parameters win;
        /// otherwise the fiscal entry for the current month, when there is no AdditionalInfo at
        /// all; otherwise the current calendar month. Dates are written as yyyy/MM/dd.
        /// </summary>
        private void AddDateRangeToEventXML(XmlNode DisplayLayoutNode, ref XmlDocument GraphDataXmlDoc)
        {
            XmlElement StandardParamsElement = null;
            string StartDateValue = null;
            string EndDateValue = null;
            string MonthAttribValue = null;
            string YearAttribValue = null;

            // AdditionalInfo being present, even without Params, excludes the fiscal current-month
            // lookup below.
            if (InvokerChannel.AdditionalInfoNode != null)
            {
                if (InvokerChannel.AdditionalInfoNode.SelectSingleNode("Params") != null)
                {
                    // When Params is present, STARTDATE and ENDDATE are read if they exist.
                    if (InvokerChannel.AdditionalInfoNode.SelectSingleNode("Params/STARTDATE") != null)
                        StartDateValue = InvokerChannel.AdditionalInfoNode.SelectSingleNode("Params/STARTDATE").InnerText;
                    // Either date may be absent; the check after these branches decides whether
                    // the pair is usable.
                    if (InvokerChannel.AdditionalInfoNode.SelectSingleNode("Params/ENDDATE") != null)
                        EndDateValue = InvokerChannel.AdditionalInfoNode.SelectSingleNode("Params/ENDDATE").InnerText;
                }

                //Retrieving the Fiscal Month XML Path and Year XML path
                if (DisplayLayoutNode != null && ((XmlElement)DisplayLayoutNode).HasAttribute("FiscalMonthXMLPath"))
                {
                    // getMonthYearVaue matches the raw STARTDATE text against the fiscal file's
                    // start attribute before normalisation, so the parameter must match that
                    // format exactly to yield the fiscal month and year.
                    getMonthYearVaue(true, InvokerChannel.MyContextData.InputData.Standardparameters.TenantName, StartDateValue, EndDateValue, ref MonthAttribValue, ref YearAttribValue);
                }               
            }
            else if (DisplayLayoutNode != null && ((XmlElement)DisplayLayoutNode).HasAttribute("FiscalMonthXMLPath"))
            {
                    // Fiscal current-month dates are used only when the channel has no
                    // AdditionalInfo node at all.
                    RetrieveFiscalStartEndDates(InvokerChannel.MyContextData.InputData.Standardparameters.TenantName, ref StartDateValue, ref EndDateValue, ref MonthAttribValue, ref YearAttribValue);                
            }
            
            // If either date is empty, both are replaced by the current month. In a 30-day month
            // Start is yyyy/MM/01 and End yyyy/MM/30, and Month is the two-digit MM.
            if (String.IsNullOrEmpty(StartDateValue) || String.IsNullOrEmpty(EndDateValue))
            {
                StartDateValue = DateTime.Now.ToString("yyyy") + "/" + DateTime.Now.ToString("MM") + "/01";
                EndDateValue = DateTime.Now.ToString("yyyy") + "/" + DateTime.Now.ToString("MM") + "/" + DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month).ToString();
                MonthAttribValue = DateTime.Now.ToString("MM");
                YearAttribValue = DateTime.Now.ToString("yyyy");
            }
            else
            {
                // Each date is parsed with Convert.ToDateTime under the current culture and
                // rewritten as yyyy/MM/dd, so differently formatted inputs end up alike.
                StartDateValue = Convert.ToDateTime(StartDateValue).ToString("yyyy") + "/" + Convert.ToDateTime(StartDateValue).ToString("MM") + "/" + Convert.ToDateTime(StartDateValue).ToString("dd");
                if (!String.IsNullOrEmpty(EndDateValue))
                {
                    EndDateValue = Convert.ToDateTime(EndDateValue).ToString("yyyy") + "/" + Convert.ToDateTime(EndDateValue).ToString("MM") + "/" + Convert.ToDateTime(EndDateValue).ToString("dd");
                }
                else
                {
                    EndDateValue=StartDateValue;
                }
                // Month and year fall back to the start date only when the fiscal lookup left them
                // empty.
                if (String.IsNullOrEmpty(MonthAttribValue))
                {
                    MonthAttribValue = Convert.ToDateTime(StartDateValue).ToString("MM");
                }
                if (String.IsNullOrEmpty(YearAttribValue))
                {
                    YearAttribValue = Convert.ToDateTime(StartDateValue).ToString("yyyy");
                }
            }

            // Quarter definitions are computed from the normalised range before the
            // project-calendar end-date change below.
            PeriodwiseQuartersXML = Helper.GetPeriodwiseQuarterDefinitions(StartDateValue, EndDateValue, m_Language, m_TenantName, m_SessionID, m_UserID);
            
            // For the workbench projects calendar the end date comes from
            // Helper.GetEndDateForProjectCalendar instead. If the start fails to parse, TryParse
            // hands DateTime.MinValue to that helper.
            if (DisplayLayoutNode.Attributes["CalendarID"] != null && !String.IsNullOrEmpty(DisplayLayoutNode.Attributes["CalendarID"].Value) && DisplayLayoutNode.Attributes["CalendarID"].Value.ToUpper() == "WORKBENCHPROJECTSCALENDAR")
            {
                DateTime StartTime;
                DateTime.TryParse(StartDateValue, out StartTime);
                DateTime FinalDate = Helper.GetEndDateForProjectCalendar(DisplayLayoutNode,StartTime);
                EndDateValue = FinalDate.ToString("yyyy/MM/dd");
            }

            // Nothing is written when the stylesheet produced no Events element.
            if (GraphDataXmlDoc.SelectSingleNode("Calendar/Events") != null)
            {
                StandardParamsElement = (XmlElement)GraphDataXmlDoc.SelectSingleNode("Calendar/Events");
                StandardParamsElement.SetAttribute("Start", StartDateValue);
                StandardParamsElement.SetAttribute("End", EndDateValue);
                StandardParamsElement.SetAttribute("ActiveStart", StartDateValue);
                StandardParamsElement.SetAttribute("ActiveEnd", EndDateValue);
                StandardParamsElement.SetAttribute("Month", MonthAttribValue);
                StandardParamsElement.SetAttribute("Year", YearAttribValue);
                // RestrictToDateRangeInGanttView is copied as configured, when non-empty.
                if (DisplayLayoutNode.Attributes["RestrictToDateRangeInGanttView"] != null && !String.IsNullOrEmpty(DisplayLayoutNode.Attributes["RestrictToDateRangeInGanttView"].Value))
                {
                    StandardParamsElement.SetAttribute("RestrictToDateRangeInGanttView", DisplayLayoutNode.Attributes["RestrictToDateRangeInGanttView"].Value);
                }
                // RefreshEventsOnDateChange is written only when it is "true" in any case, and
                // always as lower-case "true".
                if (DisplayLayoutNode.Attributes["RefreshEventsOnDateChange"] != null && !String.IsNullOrEmpty(DisplayLayoutNode.Attributes["RefreshEventsOnDateChange"].Value) && DisplayLayoutNode.Attributes["RefreshEventsOnDateChange"].Value.ToUpper() == "TRUE")
                {
                    StandardParamsElement.SetAttribute("RefreshEventsOnDateChange", "true");
                }
            }
        }

        /// <summary>
        /// Finds the fiscal Month whose start attribute equals StartDateValue and splits its name
        /// into the month word and the year. "March" followed by a year, for example, gives month
        /// "3" and that year. The refs are untouched when the flag is false, the file is absent, no
        /// Month matches, or the name is not exactly two words. An unrecognised month word sets
        /// only the year.
        /// </summary>
        private void getMonthYearVaue(bool FlagFiscalMonthAvailable, string PassedTenantName, string StartDateValue, string EndDateValue, ref string MonthAttribValue, ref string YearAttribValue)
        {
            string FiscalMonthDefinitionXMLPath = null;
            XPathDocument FiscalMonthDefinitionDoc = null;
            XPathNavigator FiscalMonthDefinitionNavigator = null;
            XPathNavigator FinYearQuaterNavigator = null;
            String[] FinMonth = null;
            if (FlagFiscalMonthAvailable)
            {
                FiscalMonthDefinitionXMLPath = Welbeza.ALCommon.GetSolutionConfigurationXMLPath(PassedTenantName, "Dashboard", "DashBoardFiscalData");

                if (File.Exists(FiscalMonthDefinitionXMLPath))
                {
                    FiscalMonthDefinitionDoc = new XPathDocument(FiscalMonthDefinitionXMLPath);
                    FiscalMonthDefinitionNavigator = FiscalMonthDefinitionDoc.CreateNavigator();
                    // GetXpathValueString quotes the start date for the predicate; the comparison
                    // is exact text equality.
                    FinYearQuaterNavigator = FiscalMonthDefinitionNavigator.SelectSingleNode("FiscalMonthData/Month[@start=" + Welbeza.ALXmlUtil.GetXpathValueString(StartDateValue) + "]");

                    if (FinYearQuaterNavigator != null)
                    {
                        // The name must be the month word and the year separated by a single
                        // space.
                        FinMonth = FinYearQuaterNavigator.GetAttribute("name", "").Split(' ');
                        if (FinMonth.Length == 2)
                        {
                            YearAttribValue = FinMonth[1];
                            switch (FinMonth[0])
                            {
                                case "January":
                                    MonthAttribValue = "1";
                                    break;
                                case "February":
                                    MonthAttribValue = "2";
                                    break;
                                case "March":
                                    MonthAttribValue = "3";
                                    break;
                                case "April":
                                    MonthAttribValue = "4";
                                    break;
                                case "May":
                                    MonthAttribValue = "5";
                                    break;
                                case "June":
                                    MonthAttribValue = "6";
                                    break;
                                case "July":
                                    MonthAttribValue = "7";
                                    break;
                                case "August":
                                    MonthAttribValue = "8";
                                    break;
                                case "September":
                                    MonthAttribValue = "9";
                                    break;
                                case "October":
                                    MonthAttribValue = "10";
                                    break;
                                case "November":
                                    MonthAttribValue = "11";
                                    break;
                                case "December":
                                    MonthAttribValue = "12";
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Adds an AddDataCall attribute holding an AddDataToChannel call with an encrypted, empty
        /// Params block, so the client can request fresh data for this channel.
        /// </summary>
        private void AddGetDataBasedOnDate(ref XmlDocument GraphDataXmlDoc)
        {
            string QueryParamsXML = null;
            string ChannelID = null;
            string AddDataCallJavaScript = null;

            XmlElement StandardParamsElement = null;

            // Params is empty here, unlike the drill-down payload, so the request carries only the
            // rendition.
            QueryParamsXML = "<AdditionalInfo><Rendition>XMLDATA</Rendition><Params></Params></AdditionalInfo>";

            QueryParamsXML = Helper.Encrypt(QueryParamsXML);
            ChannelID = "DID:" + InvokerChannel.DashboardID + "_PID:" + InvokerChannel.PageID + "_CID:" + InvokerChannel.ChannelID;
            // The same div and channel identifier format as setLowerLevelLinkDetails.
            AddDataCallJavaScript = "AddDataToChannel('Div_Channel_Refresh_" + ChannelID + "','" + ChannelID + "','" + QueryParamsXML + "')";

            if (GraphDataXmlDoc.SelectSingleNode("Calendar/Events") != null)
            {
                StandardParamsElement = (XmlElement)GraphDataXmlDoc.SelectSingleNode("Calendar/Events");
                StandardParamsElement.SetAttribute("AddDataCall", AddDataCallJavaScript);
            }
        }

        /// <summary>
        /// Fetches the CONFIGURATION rows of one category, ordered by CONFIGURATIONORDER then
        /// CONFIGNAME, and prepends an Attribute entry for each to the copied Series/Colors. Each
        /// entry carries the name, the colour value as text, Order and, when a DISPLAYTEXTID
        /// exists, localised DisplayText. The DEFAULTCOLOR row becomes or updates the "Default
        /// Color" entry and sets the default order returned to the caller. Series/Colors must exist
        /// in the copy.
        /// </summary>
        private void AddColourConfig(string ConfigCategory, bool FlagGeneratePDFReport, ref string DefaultColorConfigOrder, ref XmlNode SeriesCollectionNode)
        {
            Engines.WelbezaSearch objSearch = null;
            XmlDocument CurrencyDoc;
            XmlNodeList ConfigurationNodes;
            XmlNode objConfigNameNode;
            XmlNode objConfigValueNode;
            StringBuilder XML;
            StringBuilder ColorConfigsb;
            string SearchOutput = null;
            string ConfigurationName = null;
            string ConfigurationValue = null;
            string ConfigurationOrder = null;
            string JVar_DisplayTextID = null;
            string HexaCode;
            string str_message;
            XmlNode objDisplayTextNode;
            XmlNode node_LegendName;
            Dictionary<string, string> ALENTCONFIG_Dependency=new Dictionary<string,string>();
            // Separator used in place of $ALP$. It defaults to "-". For
            // STRATEGICPLANNERACTIVITYTYPECOLOR it becomes the ACTIVITYTYPESEPARATOR setting, or
            // ">>" when that setting exists but is empty.
            string DisplayValueSeparator = "-";
            if (ConfigCategory.ToUpper() == "STRATEGICPLANNERACTIVITYTYPECOLOR")
            {
                Helper.GetALENTCONFIGInformation("ACTIVITYTYPESEPARATOR", InvokerChannel.MyContextData.InputData.Standardparameters.Language, InvokerChannel.MyContextData.InputData.Standardparameters.TenantName, InvokerChannel.MyContextData.InputData.Standardparameters.SessionID, InvokerChannel.MyContextData.InputData.Standardparameters.UserID, ref ALENTCONFIG_Dependency);
                if (ALENTCONFIG_Dependency.ContainsKey("ACTIVITYTYPESEPARATOR"))
                {
                    ALENTCONFIG_Dependency.TryGetValue("ACTIVITYTYPESEPARATOR", out DisplayValueSeparator);
                    if (string.IsNullOrEmpty(DisplayValueSeparator))
                    {
                        DisplayValueSeparator = ">>";
                    }
                }
            }
            // Reset to "2" before the search, so a failed search or an empty category gives the
            // caller "2".
            DefaultColorConfigOrder = "2";            
            XML = new StringBuilder();
            XML.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>CONFIGURATION</TARGETOBJECT>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                        <TARGETENTITY>
                             <PRIVILEGENAME>READ</PRIVILEGENAME>
                             <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>CONFIGCATEGORY</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>	                                                    	                                    
                                </FILTER>
                            </FILTERLIST>
                            <SELECTLIST>
                                <EXPRESSION>
				                    <FIELDNAME>CONFIGNAME</FIELDNAME>
				                    <ALIAS>CONFIGNAME</ALIAS>
			                    </EXPRESSION>
			                    <EXPRESSION>
				                    <FIELDNAME>CONFIGVALUE</FIELDNAME>
				                    <ALIAS>CONFIGVALUE</ALIAS>
			                    </EXPRESSION>
                                <EXPRESSION>
				                    <FIELDNAME>CONFIGURATIONORDER</FIELDNAME>
				                    <ALIAS>CONFIGURATIONORDER</ALIAS>
			                    </EXPRESSION>
                                <EXPRESSION>
				                    <FIELDNAME>DISPLAYTEXTID</FIELDNAME>
				                    <ALIAS>DISPLAYTEXTID</ALIAS>
			                    </EXPRESSION>
                            </SELECTLIST>
                            <SORTLIST>
			                    <SORTEXPRESSION>
				                    <SORTORDER>ASC</SORTORDER>
				                    <COLUMNNAME>CONFIGURATIONORDER</COLUMNNAME>
			                    </SORTEXPRESSION>
			                    <SORTEXPRESSION>
				                    <SORTORDER>ASC</SORTORDER>
				                    <COLUMNNAME>CONFIGNAME</COLUMNNAME>
			                    </SORTEXPRESSION>
		                    </SORTLIST>
                        </TARGETENTITY>
                  </SEARCH>", m_Language, m_TenantName, m_UserID, m_SessionID, ConfigCategory);

            objSearch = new Welbeza.Services.Engines.WelbezaSearch();

            str_message = objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);

            if (String.IsNullOrEmpty(str_message))
            {
                CurrencyDoc = new XmlDocument();
                CurrencyDoc.LoadXml(SearchOutput);
                ConfigurationNodes = CurrencyDoc.SelectNodes("CONFIGURATIONCOLLECTION/CONFIGURATION");
                if (ConfigurationNodes.Count > 0)
                {
                    ColorConfigsb = new StringBuilder();
                    foreach (XmlNode node_CurrencyFormat in ConfigurationNodes)
                    {
                        objConfigNameNode = node_CurrencyFormat.SelectSingleNode("CONFIGNAME");
                        // CONFIGNAME is trimmed and special characters replaced before it is
                        // compared with DEFAULTCOLOR or used as an attribute name.
                        ConfigurationName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(objConfigNameNode.InnerText);
                        objConfigValueNode = node_CurrencyFormat.SelectSingleNode("CONFIGVALUE");
                        // In CONFIGVALUE, $ALP$ becomes the separator and $AL$ is removed before
                        // trimming.
                        ConfigurationValue = Welbeza.ALCommon.TrimAndReplaceSpecialChars(objConfigValueNode.InnerText.Replace("$ALP$", DisplayValueSeparator).Replace("$AL$", ""));
                        objDisplayTextNode = node_CurrencyFormat.SelectSingleNode("DISPLAYTEXTID");
                        if (objDisplayTextNode != null)
                        {
                            JVar_DisplayTextID = objDisplayTextNode.InnerText;
                        }
                        // CONFIGURATIONORDER must be present in every row; only its text may be
                        // empty.
                        ConfigurationOrder = node_CurrencyFormat.SelectSingleNode("CONFIGURATIONORDER").InnerText;
                        // An empty order takes the row count; with five rows it becomes "5",
                        // placing the entry with the last rows.
                        if (String.IsNullOrEmpty(ConfigurationOrder))
                        {
                            ConfigurationOrder = ConfigurationNodes.Count.ToString();
                        }
                        // For PDF output every order is raised by one, so 3 becomes 4. The order
                        // text must then be an integer, or Convert.ToInt32 throws.
                        if(FlagGeneratePDFReport)
                        {
                        ConfigurationOrder = (Convert.ToInt32(ConfigurationOrder) + 1).ToString();
                        }
                        // The comparison is exact and case-sensitive on the cleaned name.
                        if (ConfigurationName.Equals("DEFAULTCOLOR"))
                        {
                            // When the configuration already has a "Default Color" entry, only its
                            // colour text is replaced, and only with a non-empty value. Otherwise
                            // a new entry with localised display text is built.
                            node_LegendName = SeriesCollectionNode.SelectSingleNode("Series/Colors/Attribute[@Name='Default Color']");
                            if (node_LegendName == null)
                            {
                                if (!String.IsNullOrEmpty(JVar_DisplayTextID))
                                {
                                    HexaCode = Welbeza.Localization.GetStringByPath("ALResource", m_TenantName, m_Language, JVar_DisplayTextID);
                                    HexaCode = Welbeza.ALCommon.TrimAndReplaceSpecialChars(HexaCode);
                                }
                                else
                                {
                                    HexaCode = Welbeza.Localization.GetStringByPath("ALResource", m_TenantName, m_Language, "DB_ColorConfigDefault_Shared");
                                    HexaCode = Welbeza.ALCommon.TrimAndReplaceSpecialChars(HexaCode);
                                }
                                // Placeholder {0} (the config name) becomes DisplayName, {1} the
                                // colour value the element text, {2} the order and {3} the
                                // localised label.
                                ColorConfigsb.AppendFormat("<Attribute Name=\"Default Color\" DisplayName=\"{0}\" Order=\"{2}\" DisplayText=\"{3}\">{1}</Attribute>", ConfigurationName, ConfigurationValue, ConfigurationOrder,HexaCode);
                            }
                            else if (!String.IsNullOrEmpty(ConfigurationValue))
                            {                                
                                // The existing entry keeps its configured Order and display
                                // attributes; only its colour changes.
                                node_LegendName.InnerText = ConfigurationValue;
                            }
                            // The DEFAULTCOLOR order goes back to the caller whichever branch ran,
                            // and SortOnColorConfig passes it to its stylesheet.
                            DefaultColorConfigOrder = ConfigurationOrder;
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(JVar_DisplayTextID))
                            {
                                // With a DISPLAYTEXTID the label is assembled by GetDisplayText
                                // from localised and literal segments; the name itself gets the
                                // separator substituted.
                                HexaCode = GetDisplayText(JVar_DisplayTextID, ConfigurationName, ConfigCategory, DisplayValueSeparator);
                                ConfigurationName = ConfigurationName.Replace("$ALP$", DisplayValueSeparator).Replace("$AL$", "");
                                ColorConfigsb.AppendFormat("<Attribute Name=\"{0}\" DisplayName=\"{0}\" DisplayText=\"{3}\" Order=\"{2}\">{1}</Attribute>", ConfigurationName, ConfigurationValue, ConfigurationOrder,HexaCode);
                            }
                            else
                            {
                                ConfigurationName = ConfigurationName.Replace("$ALP$", DisplayValueSeparator).Replace("$AL$", "");
                                // Without a DISPLAYTEXTID the entry has no DisplayText; Name and
                                // DisplayName are both the cleaned name.
                                ColorConfigsb.AppendFormat("<Attribute Name=\"{0}\" DisplayName=\"{0}\" Order=\"{2}\">{1}</Attribute>", ConfigurationName, ConfigurationValue, ConfigurationOrder);
                            }
                        }
                    }                    
                    // Prepending puts the fetched entries ahead of the configured ones in Colors.
                    SeriesCollectionNode.SelectSingleNode("Series/Colors").InnerXml = ColorConfigsb.ToString() + SeriesCollectionNode.SelectSingleNode("Series/Colors").InnerXml;
                }
            }               
        }

        /// <summary>
        /// Builds a display label from a DisplayTextID that may hold several "$AL$"-separated
        /// resource IDs. Each non-empty segment is localised. Each empty segment takes the segment
        /// at the same position in the config name. The pieces are joined with Separator. For
        /// example, "T1$AL$$AL$T3" with name "A$ALP$B$ALP$C" in a strategic planner category gives
        /// localised T1, separator, B, separator, localised T3. A single segment is localised
        /// whole. A null or empty ID returns null.
        /// </summary>
        public string GetDisplayText(string DisplayTextID,string str_ConfigName, string ConfigCategory, string Separator)
        {
            string strDisplayString = null;
            string[] DisplayTextIDSplitArray = null;
            string SplitSeparator = null;
            string[] strConfigNameSplitArray = null;
            string ConfigName = null;
            if (DisplayTextID != null && DisplayTextID != "")
            {
                // Splitting with StringSplitOptions.None keeps empty segments, so positions stay
                // aligned with the name segments.
                DisplayTextIDSplitArray = DisplayTextID.Split(new string[] { "$AL$" }, StringSplitOptions.None);
                        // Marketing event type names are split on the backslash character; both
                        // characters of the verbatim two-character string are backslashes.
                        if (ConfigCategory.ToUpper() == "MARKETINGEVENTTYPECOLOR")
                        {
                                SplitSeparator = @"\\";                            
                            strConfigNameSplitArray = str_ConfigName.Split(SplitSeparator.ToCharArray());
                        }
                        else if (ConfigCategory.ToUpper() == "STRATEGICPLANNERACTIVITYTYPECOLOR" || ConfigCategory.ToUpper() == "STRATEGICPLANNEROFFERTYPECOLOR")
                        {
                            // Strategic planner activity and offer type names are split on the
                            // $ALP$ token, the same token replaced by the separator elsewhere.
                            strConfigNameSplitArray = str_ConfigName.Split(new string[] { "$ALP$" }, StringSplitOptions.None);                            
                        }

                // More than one segment means a composite label; each position is filled from a
                // resource or from the name.
                if (DisplayTextIDSplitArray.Length > 1)
                {
                    for (int i = 0; i < DisplayTextIDSplitArray.Length; i++)
                    {
                        if (i == 0)
                        {
                            // Position 0 starts the string; later positions are prefixed with
                            // Separator.
                            if (DisplayTextIDSplitArray[i] != null && DisplayTextIDSplitArray[i] != "")
                            {
                                strDisplayString = Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(Welbeza.Localization.GetStringByPath("ALResource", m_TenantName, m_Language, DisplayTextIDSplitArray[i]));
                            }
                            else
                            {
                                // An empty ID segment needs a name segment at the same index, so
                                // the name must have been split for this category and hold at
                                // least as many parts.
                                ConfigName = strConfigNameSplitArray[i];
                                Welbeza.ALSpecialCharHandling.DecodeSpecialCharacters(ConfigName);
                                strDisplayString = ConfigName;
                            }
                        }
                        else
                        {
                            if (DisplayTextIDSplitArray[i] != null && DisplayTextIDSplitArray[i] != "")
                            {
                                strDisplayString = strDisplayString + Separator + Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(Welbeza.Localization.GetStringByPath("ALResource", m_TenantName, m_Language, DisplayTextIDSplitArray[i]));
                            }
                            else
                            {
                                ConfigName = strConfigNameSplitArray[i];
                                Welbeza.ALSpecialCharHandling.DecodeSpecialCharacters(ConfigName);
                                strDisplayString = strDisplayString + Separator + ConfigName;
                            }
                        }
                    }
                }
                else
                {
                    // A plain ID is looked up directly and cleaned of special characters.
                    strDisplayString = Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(Welbeza.Localization.GetStringByPath("ALResource", m_TenantName, m_Language, DisplayTextID));
                }
            }
            // Null is returned when no DisplayTextID was given.
            return strDisplayString;   
        }

        /// <summary>
        /// Runs the same category query as AddColourConfig but returns the Attribute markup and
        /// fills the order mapping. Each non-default name, after separator substitution and
        /// decoding, maps to its order, and "DefaultOrder" maps to the DEFAULTCOLOR order. Returns
        /// null when the search reports a message or finds no rows. Hashtable.Add throws on a
        /// repeated key, so two rows that decode to the same name, or two DEFAULTCOLOR rows, raise
        /// an exception.
        /// </summary>
        private string GetColourConfig(string ConfigCategory, bool FlagGeneratePDFReport, ref XmlNode SeriesCollectionNode, ref Hashtable Objecttype_SortorderMapping)
        {
            Engines.WelbezaSearch objSearch = null;
            XmlDocument CurrencyDoc;
            XmlNodeList ConfigurationNodes;
            XmlNode objConfigNameNode;
            XmlNode objConfigValueNode;
            StringBuilder XML;
            StringBuilder ColorConfigsb;
            string SearchOutput = null;
            string ConfigurationName = null;
            string ConfigurationValue = null;
            string ConfigurationOrder = null;
            string JVar_DisplayTextID = null;
            string HexaCode;
            string str_message;
            XmlNode objDisplayTextNode;
            XmlNode node_LegendName;
            Dictionary<string, string> ALENTCONFIG_Dependency=new Dictionary<string,string>();
            string DisplayValueSeparator = "-";
            // The separator rule is the same as in AddColourConfig: "-" by default, the tenant
            // setting or ">>" for strategic planner activity types.
            if (ConfigCategory.ToUpper() == "STRATEGICPLANNERACTIVITYTYPECOLOR")
            {
                Helper.GetALENTCONFIGInformation("ACTIVITYTYPESEPARATOR", InvokerChannel.MyContextData.InputData.Standardparameters.Language, InvokerChannel.MyContextData.InputData.Standardparameters.TenantName, InvokerChannel.MyContextData.InputData.Standardparameters.SessionID, InvokerChannel.MyContextData.InputData.Standardparameters.UserID, ref ALENTCONFIG_Dependency);
                if (ALENTCONFIG_Dependency.ContainsKey("ACTIVITYTYPESEPARATOR"))
                {
                    ALENTCONFIG_Dependency.TryGetValue("ACTIVITYTYPESEPARATOR", out DisplayValueSeparator);
                    if (string.IsNullOrEmpty(DisplayValueSeparator))
                    {
                        DisplayValueSeparator = ">>";
                    }
                }
            }
           
            XML = new StringBuilder();
            XML.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>CONFIGURATION</TARGETOBJECT>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                        <TARGETENTITY>
                             <PRIVILEGENAME>READ</PRIVILEGENAME>
                             <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>CONFIGCATEGORY</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>
                            </FILTERLIST>
                            <SELECTLIST>
                                <EXPRESSION>
				                    <FIELDNAME>CONFIGNAME</FIELDNAME>
				                    <ALIAS>CONFIGNAME</ALIAS>
			                    </EXPRESSION>
			                    <EXPRESSION>
				                    <FIELDNAME>CONFIGVALUE</FIELDNAME>
				                    <ALIAS>CONFIGVALUE</ALIAS>
			                    </EXPRESSION>
                                <EXPRESSION>
				                    <FIELDNAME>DISPLAYTEXTID</FIELDNAME>
				                    <ALIAS>DISPLAYTEXTID</ALIAS>
			                    </EXPRESSION>
                                <EXPRESSION>
				                    <FIELDNAME>CONFIGURATIONORDER</FIELDNAME>
				                    <ALIAS>CONFIGURATIONORDER</ALIAS>
			                    </EXPRESSION>
                            </SELECTLIST>
                            <SORTLIST>
			                    <SORTEXPRESSION>
				                    <SORTORDER>ASC</SORTORDER>
				                    <COLUMNNAME>CONFIGURATIONORDER</COLUMNNAME>
			                    </SORTEXPRESSION>
			                    <SORTEXPRESSION>
				                    <SORTORDER>ASC</SORTORDER>
				                    <COLUMNNAME>CONFIGNAME</COLUMNNAME>
			                    </SORTEXPRESSION>
		                    </SORTLIST>
                        </TARGETENTITY>
                  </SEARCH>", m_Language, m_TenantName, m_UserID, m_SessionID, ConfigCategory);

            objSearch = new Welbeza.Services.Engines.WelbezaSearch();

            str_message = objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);

            if (String.IsNullOrEmpty(str_message))
            {
                CurrencyDoc = new XmlDocument();
                CurrencyDoc.LoadXml(SearchOutput);
                // Only CONFIGURATIONCOLLECTION/CONFIGURATION rows are read; other content in the
                // answer is ignored.
                ConfigurationNodes = CurrencyDoc.SelectNodes("CONFIGURATIONCOLLECTION/CONFIGURATION");
                if (ConfigurationNodes.Count > 0)
                {
                    ColorConfigsb = new StringBuilder();
                    foreach (XmlNode node_CurrencyFormat in ConfigurationNodes)
                    {
                        objConfigNameNode = node_CurrencyFormat.SelectSingleNode("CONFIGNAME");
                        ConfigurationName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(objConfigNameNode.InnerText);
                        objConfigValueNode = node_CurrencyFormat.SelectSingleNode("CONFIGVALUE");
                        ConfigurationValue = Welbeza.ALCommon.TrimAndReplaceSpecialChars(objConfigValueNode.InnerText.Replace("$ALP$", DisplayValueSeparator).Replace("$AL$", ""));
                        objDisplayTextNode=node_CurrencyFormat.SelectSingleNode("DISPLAYTEXTID");
                        if (objDisplayTextNode != null)
                        {
                            JVar_DisplayTextID = objDisplayTextNode.InnerText;
                        }
                        ConfigurationOrder = node_CurrencyFormat.SelectSingleNode("CONFIGURATIONORDER").InnerText;
                        if (String.IsNullOrEmpty(ConfigurationOrder))
                        {
                            ConfigurationOrder = ConfigurationNodes.Count.ToString();
                        }
                        // PDF output raises each order by one, as in AddColourConfig, so mapping
                        // values and legend Order agree.
                        if (FlagGeneratePDFReport)
                        {
                            ConfigurationOrder = (Convert.ToInt32(ConfigurationOrder) + 1).ToString();
                        }
                        // Unlike AddColourConfig, an existing "Default Color" entry is left as it
                        // is, though its order is still recorded.
                        if (ConfigurationName.Equals("DEFAULTCOLOR"))
                        {
                            node_LegendName = SeriesCollectionNode.SelectSingleNode("Series/Colors/Attribute[@Name='Default Color']");
                            if (node_LegendName == null)
                            {
                                if (!String.IsNullOrEmpty(JVar_DisplayTextID))
                                {
                                    HexaCode = Welbeza.Localization.GetStringByPath("ALResource", m_TenantName, m_Language, JVar_DisplayTextID);
                                    HexaCode = Welbeza.ALCommon.TrimAndReplaceSpecialChars(HexaCode);
                                }
                                else
                                {
                                    HexaCode = Welbeza.Localization.GetStringByPath("ALResource", m_TenantName, m_Language, "DB_ColorConfigDefault_Shared");
                                    HexaCode = Welbeza.ALCommon.TrimAndReplaceSpecialChars(HexaCode);
                                }
                                ColorConfigsb.AppendFormat("<Attribute Name=\"Default Color\" DisplayName=\"{0}\" Order=\"{2}\" DisplayText=\"{3}\">{1}</Attribute>", ConfigurationName, ConfigurationValue, ConfigurationOrder,HexaCode);
                            }                            
                            // The hierarchy code reads the "DefaultOrder" key for every event
                            // without a matching type, so the category needs a DEFAULTCOLOR row.
                            Objecttype_SortorderMapping.Add("DefaultOrder", ConfigurationOrder);
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(JVar_DisplayTextID))
                            {
                                HexaCode = GetDisplayText(JVar_DisplayTextID, ConfigurationName, ConfigCategory, DisplayValueSeparator);
                                ConfigurationName = ConfigurationName.Replace("$ALP$", DisplayValueSeparator).Replace("$AL$", "");
                                ColorConfigsb.AppendFormat("<Attribute Name=\"{0}\" DisplayName=\"{0}\" DisplayText=\"{3}\" Order=\"{2}\">{1}</Attribute>", ConfigurationName, ConfigurationValue, ConfigurationOrder,HexaCode);
                            }
                            else
                            {
                                ConfigurationName = ConfigurationName.Replace("$ALP$", DisplayValueSeparator).Replace("$AL$", "");
                                ColorConfigsb.AppendFormat("<Attribute Name=\"{0}\" DisplayName=\"{0}\" Order=\"{2}\">{1}</Attribute>", ConfigurationName, ConfigurationValue,ConfigurationOrder);
                            }
                            // The key is decoded after the markup is written, so the mapping uses
                            // the plain name that event objecttype attributes are compared with,
                            // while the legend keeps the encoded form.
                            Welbeza.ALSpecialCharHandling.DecodeSpecialCharacters(ref ConfigurationName);
                            // Each key maps to the order string; createHierarchy and
                            // generateHierarchyForActivity copy it into SortOrderValue.
                            Objecttype_SortorderMapping.Add(ConfigurationName, ConfigurationOrder);
                        }
                    }
                    // The markup is prepended to Series/Colors by the caller after the standard
                    // children are in place.
                    return ColorConfigsb.ToString();
                }
            }

            // Null signals a search message or an empty category; concatenating null later adds
            // nothing.
            return null;
        }
        
        /// <summary>
        /// Resolves a resource: the ResourceID in AdditionalInfo, otherwise the logged-in user's
        /// linked resource. Without one nothing is added. It searches that resource's allocations
        /// with their marketing activities and keeps only allocations linked to an activity. It
        /// replaces $ALP$ in activity paths with the PathSeparator, transforms with
        /// AllocationCalendar.xslt into a temp file, and appends the resulting events to
        /// Calendar/Events.
        /// </summary>
        private void AddAllocationsEvents(ref XmlDocument GraphDataXmlDoc)
        {   
            Engines.WelbezaSearch objSearch = null;            
            StringBuilder XML;           
            string SearchOutput = null;
            string XSLPath = null;
            string QueryString = null;
            string str_ProcessInstanceName = null;
            string str_ResourceDefId = null;
            XmlDocument SearchOutputDoc = null;
            XmlNode resourceNode;
            XslCompiledTransform Transformer;
            Stream ALCalendarOutputFile;
            XmlTextWriter xmltextwriter;
            XmlDocument xmldoc_AllocationCalendarInput;
            XmlNode xmln_extendedobject;
            XmlAttribute xmlA_informationtobedisplayedinchart;
            XmlNodeList xmlNL_Activity;
      
            // An explicit ResourceID lets the calendar show another resource's allocations;
            // otherwise the current user's own resource is used.
            str_ResourceDefId = GetResourceIDFromAdditionalInfoNode();
            if (String.IsNullOrEmpty(str_ResourceDefId))
            {
                 str_ResourceDefId =   GetResourceIdForLoggedInUser();
            }
           
            // No resource ID means no search and no allocation events.
            if(!String.IsNullOrEmpty(str_ResourceDefId))
            {
            XML = new StringBuilder();
            // Placeholder {5} is AllocationFilter, dropped verbatim into the allocation
            // relationship; {4} is the resource ID.
            XML.AppendFormat(@"<SEARCH>
                    <TARGETOBJECT>RESOURCEDEF</TARGETOBJECT>
                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                    <TARGETENTITY>
                       <PRIVILEGENAME>READ</PRIVILEGENAME>
                        <FILTERLIST>
                            <FILTER>
                                <FILTERID>1</FILTERID>
                                <EXPRESSION>RESOURCEDEFID</EXPRESSION>
                                <OPERATOR>EQUALTO</OPERATOR>
                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                
                            </FILTER>
                        </FILTERLIST>
                        <RELATIONSHIP NAME='RESOURCEDEFALLOCATION'>
                            <SELECTLIST>
                                <EXPRESSION>
				                    <FIELDNAME>FROMDATE</FIELDNAME>
				                    <ALIAS>FROMDATE</ALIAS>
			                    </EXPRESSION>
                                <EXPRESSION>
				                    <FIELDNAME>TODATE</FIELDNAME>
				                    <ALIAS>TODATE</ALIAS>
			                    </EXPRESSION>
                                <EXPRESSION>
				                    <FIELDNAME>PERCENTAGEALLOCATION</FIELDNAME>
				                    <ALIAS>PERCENTAGEALLOCATION</ALIAS>
			                    </EXPRESSION>                                
                            </SELECTLIST>
                            {5}
                            <RELATIONSHIP NAME='MARKETINGACTIVITY_ALLOCATION'>
                                <SELECTLIST>
                                <EXPRESSION>
				                    <FIELDNAME>NAME</FIELDNAME>
				                    <ALIAS>NAME</ALIAS>
			                    </EXPRESSION>
                                <EXPRESSION>
				                    <FIELDNAME>ACTIVITYPATH</FIELDNAME>
				                    <ALIAS>ACTIVITYPATH</ALIAS>
			                    </EXPRESSION>
                                <EXPRESSION>
				                    <FIELDNAME>STATUS</FIELDNAME>
				                    <ALIAS>STATUS</ALIAS>
			                    </EXPRESSION>                             
                                <EXPRESSION>
				                    <FIELDNAME>ACTIVITYTYPE</FIELDNAME>
				                    <ALIAS>ACTIVITYTYPE</ALIAS>
			                    </EXPRESSION>
                            </SELECTLIST>
                            </RELATIONSHIP>
                        </RELATIONSHIP>
                        <SORTLIST>
		                    <SORTEXPRESSION>
			                    <SORTORDER>ASC</SORTORDER>
			                    <COLUMNNAME>FROMDATE</COLUMNNAME>
		                    </SORTEXPRESSION>					                    
	                    </SORTLIST>                                                                                                                                                                                                                                                                                 
                   </TARGETENTITY>
                 </SEARCH>", m_Language, m_TenantName, m_UserID, m_SessionID, str_ResourceDefId, AllocationFilter);
            

            SearchOutput = "";
            objSearch = new Welbeza.Services.Engines.WelbezaSearch();
            QueryString = objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);

            if (String.IsNullOrEmpty(QueryString))
            {
                SearchOutputDoc = new XmlDocument();
                SearchOutputDoc.LoadXml(SearchOutput);

                #region "Removing the allocations that are not of MarketingActivity Type"

                // Allocations without a linked MARKETINGACTIVITY are removed. If any were kept,
                // the container is then rebuilt from the kept allocations' markup, so only
                // activity-linked allocations reach the stylesheet.
                XmlNodeList nl_ResourceDefAllocation = SearchOutputDoc.SelectNodes("RESOURCEDEFCOLLECTION/RESOURCEDEF/RESOURCEDEFALLOCATION/ALLOCATION");
                string innerxmlString = null;
                bool ImplicitBoolean = false;
                // The kept markup is collected as text so the container's children can be replaced
                // in one InnerXml assignment.
                foreach (XmlNode node_ResourceDefAllocation in nl_ResourceDefAllocation)
                {
                    if (node_ResourceDefAllocation.SelectSingleNode("MARKETINGACTIVITY_ALLOCATION/MARKETINGACTIVITY") != null)
                    {
                        innerxmlString = innerxmlString + node_ResourceDefAllocation.OuterXml;
                        ImplicitBoolean = true;
                    }
                    else
                    {
                        SearchOutputDoc.SelectSingleNode("RESOURCEDEFCOLLECTION/RESOURCEDEF/RESOURCEDEFALLOCATION").RemoveChild(node_ResourceDefAllocation);
                    }
                }
                // When no allocation is kept the container is left with whatever the removals
                // produced.
                if (ImplicitBoolean)
                {
                    SearchOutputDoc.SelectSingleNode("RESOURCEDEFCOLLECTION/RESOURCEDEF/RESOURCEDEFALLOCATION").InnerXml = innerxmlString;
                }
                #endregion

                #region "Activity path separator change"
                // Paths are rewritten only when at least one activity path exists and SearchTarget
                // defines PathSeparator.
                xmlNL_Activity = SearchOutputDoc.SelectNodes("RESOURCEDEFCOLLECTION/RESOURCEDEF/RESOURCEDEFALLOCATION/ALLOCATION/MARKETINGACTIVITY_ALLOCATION/MARKETINGACTIVITY/ACTIVITYPATH");
                if (xmlNL_Activity.Count > 0)
                {
                    xmln_extendedobject = iConfigurationNode.SelectSingleNode("CONFIGURATION/SearchTarget");
                    xmlA_informationtobedisplayedinchart = xmln_extendedobject.Attributes["PathSeparator"];
                    // SearchTarget is required here; its PathSeparator attribute is optional.
                    if (xmlA_informationtobedisplayedinchart != null)
                    {
                        str_ProcessInstanceName = xmlA_informationtobedisplayedinchart.Value;
                        foreach (XmlNode node_Activity in xmlNL_Activity)
                        {
                            node_Activity.InnerText = node_Activity.InnerText.Replace("$ALP$", str_ProcessInstanceName);
                        }

                        // Serialising and reloading the document hands the transform a freshly
                        // parsed tree.
                        SearchOutput = SearchOutputDoc.OuterXml;
                        SearchOutputDoc.LoadXml(SearchOutput);
                    }

                }
                #endregion

                // The stylesheet is the tenant's AllocationCalendar.xslt; its absence raises the
                // localised file-not-found error.
                XSLPath = Welbeza.ALCommon.GetInstallationDir() + m_TenantName + "\\XSLT\\Dashboard\\AllocationCalendar.xslt";
                if (!File.Exists(XSLPath))
                {
                    throw new Exception(Welbeza.Localization.GetStringByPath("ALErrorResource", m_TenantName, m_Language, "ERR_DB_FileNotFound_Shared") + XSLPath);
                }
                Transformer = Welbeza.ALCommon.GetXslCompiledTransformObject(XSLPath);
                // The session folder is created if absent before the output file is created in it.
                if (!Directory.Exists(Welbeza.ALCommon.GetTempPath() + m_SessionID))
                    Directory.CreateDirectory(Welbeza.ALCommon.GetTempPath() + m_SessionID);
                // The output name includes the channel ID, so each channel has its own allocation
                // file per session.
                ALCalendarOutputFile = File.Create(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\AllocationCalendarOutput_" + InvokerChannel.ChannelID + ".xml");
                xmltextwriter = new XmlTextWriter(ALCalendarOutputFile, Encoding.UTF8);

                Transformer.Transform(SearchOutputDoc, xmltextwriter);
                xmltextwriter.Close();

                //Load the generated XML into a XML DOM document object
                xmldoc_AllocationCalendarInput = new XmlDocument();
                xmldoc_AllocationCalendarInput.Load(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\AllocationCalendarOutput_" + InvokerChannel.ChannelID + ".xml");

                // Only the events of the stylesheet output are used; its other Calendar children
                // are ignored.
                resourceNode = xmldoc_AllocationCalendarInput.SelectSingleNode("Calendar/Events");
                if (resourceNode != null)
                {                        
                    // Events are appended through InnerXml text concatenation, which re-parses
                    // every event already present.
                    GraphDataXmlDoc.SelectSingleNode("Calendar/Events").InnerXml = GraphDataXmlDoc.SelectSingleNode("Calendar/Events").InnerXml + resourceNode.InnerXml;
                }
            }
            }
        }

        /// <summary>
        /// Resolves a country, searches STDHOLIDAYS for it with HolidayFilterList, and transforms
        /// the result with HolidayCalendar.xslt. Outside Gantt view and PDF output, holidays that
        /// share start date, end date and country are merged into one event with comma-joined
        /// names. The events are then appended to Calendar/Events. Without a country nothing is
        /// added.
        /// </summary>
        private void AddHolidayEvents(string ParamCalendarID, string ParamCalendarView, bool FlagGeneratePDFReport, ref XmlDocument GraphDataXmlDoc)
        {
            Engines.WelbezaSearch objSearch = null;
            StringBuilder XML;            
            string SearchOutput = null;
            string XSLPath = null;
            string QueryString = null;
            XmlDocument SearchOutputDoc = null;
            XmlNode resourceNode;
            XslCompiledTransform Transformer;
            Stream ALCalendarOutputFile;
            XmlTextWriter xmltextwriter;
            string fltr_ResourceDefID = null;
            string str_UserCountry = null;
            XPathNodeIterator xmln_holidays;
            XPathNodeIterator xmln_futureholidays;
            XmlNodeList holidays;
            string StrStartdate = null;
            string StrEnddate = null;
            string StrCountry = null;
            string StrReason = null;
            string strReasonCheck = null;
            XsltArgumentList ParametersList = null;

            // An explicit ResourceID decides the country through that resource; otherwise the
            // logged-in user's own country is tried first.
            fltr_ResourceDefID = GetResourceIDFromAdditionalInfoNode();
            if (String.IsNullOrEmpty(fltr_ResourceDefID))
            {
                str_UserCountry = GetCountryForLoggedInUser();
                // GetCountryForLoggedInUser also stores its result in UserCountry, which is what
                // this tests. When that is empty, the country of the user's linked resource is
                // tried.
                if (String.IsNullOrEmpty(UserCountry))
                {
                    fltr_ResourceDefID = GetResourceIdForLoggedInUser();
                    if (!String.IsNullOrEmpty(fltr_ResourceDefID))
                    {
                        str_UserCountry = GetCountryForResource(fltr_ResourceDefID);
                    }
                }
            }
            else
            {
                // The resource's country is used even when the user's own country would differ.
                str_UserCountry = GetCountryForResource(fltr_ResourceDefID);
            }

            // An empty country means no holiday search at all.
            if (!String.IsNullOrEmpty(str_UserCountry))
            {
                XML = new StringBuilder();
                // Placeholder {4} is the country and {5} the HolidayFilterList fragment, which
                // must supply filters 2 to 5 for the fixed combination.
                XML.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>STDHOLIDAYS</TARGETOBJECT>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                        <TARGETENTITY>
                           <PRIVILEGENAME>READ</PRIVILEGENAME>
                            <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>COUNTRY</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>
                                {5}
                                <FILTERCOMBINATION>((1) AND ((2) OR (3) OR ((4) AND (5)))</FILTERCOMBINATION>
                            </FILTERLIST>
                            <SELECTLIST>
                                <EXPRESSION>
                                        <FIELDNAME>STDHOLIDAYSID</FIELDNAME>
                                        <ALIAS>STDHOLIDAYSID</ALIAS>
                                </EXPRESSION>
                                 <EXPRESSION>
                                        <FIELDNAME>COUNTRY</FIELDNAME>
                                        <ALIAS>COUNTRY</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                        <FIELDNAME>FROMDATE</FIELDNAME>
                                        <ALIAS>FROMDATE</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                        <FIELDNAME>REASON</FIELDNAME>
                                        <ALIAS>REASON</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                        <FIELDNAME>TODATE</FIELDNAME>
                                        <ALIAS>TODATE</ALIAS>
                                </EXPRESSION>
                            </SELECTLIST>
                            <SORTLIST>
			                    <SORTEXPRESSION>
				                    <SORTORDER>ASC</SORTORDER>
				                    <COLUMNNAME>FROMDATE</COLUMNNAME>
			                    </SORTEXPRESSION>
			                    <SORTEXPRESSION>
				                    <SORTORDER>ASC</SORTORDER>
				                    <COLUMNNAME>REASON</COLUMNNAME>
			                    </SORTEXPRESSION>
		                    </SORTLIST>
                       </TARGETENTITY>
                     </SEARCH>", m_Language, m_TenantName, m_UserID, m_SessionID, str_UserCountry, HolidayFilterList);

                SearchOutput = "";
                objSearch = new Welbeza.Services.Engines.WelbezaSearch();
                // A non-empty return value is an error message; the holiday step then adds
                // nothing.
                QueryString = objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);

                if (String.IsNullOrEmpty(QueryString))
                {
                    SearchOutputDoc = new XmlDocument();
                    SearchOutputDoc.LoadXml(SearchOutput);
                    // HolidayCalendar.xslt must exist under the tenant's Dashboard XSLT folder.
                    XSLPath = Welbeza.ALCommon.GetInstallationDir() + m_TenantName + "\\XSLT\\Dashboard\\HolidayCalendar.xslt";
                    if (!File.Exists(XSLPath))
                    {
                        throw new Exception(Welbeza.Localization.GetStringByPath("ALErrorResource", m_TenantName, m_Language, "ERR_DB_FileNotFound_Shared") + XSLPath);
                    }
                    Transformer = Welbeza.ALCommon.GetXslCompiledTransformObject(XSLPath);

                    // The session folder is created if absent, before the holiday output file is
                    // created in it.
                    if (!Directory.Exists(Welbeza.ALCommon.GetTempPath() + m_SessionID))
                        Directory.CreateDirectory(Welbeza.ALCommon.GetTempPath() + m_SessionID);

                    ALCalendarOutputFile = File.Create(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\HolidayCalendarOutput_" + InvokerChannel.ChannelID + ".xml");
                    xmltextwriter = new XmlTextWriter(ALCalendarOutputFile, Encoding.UTF8);

                    ParametersList = new XsltArgumentList();
                    // The calendar view decides the sort value handed to the stylesheet.
                    if (ParamCalendarView.Equals("GANTT", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Gantt gets int.MaxValue, one above the int.MaxValue - 1 used for
                        // standard events, so holidays carry the largest sort value.
                        ParametersList.AddParam("ParamSortOrderValue", "", int.MaxValue);
                    }
                    else
                    {
                        // Other views use "1", one above the "0" given to standard events.
                        ParametersList.AddParam("ParamSortOrderValue", "", "1");
                    }
                    Transformer.Transform(SearchOutputDoc, ParametersList, xmltextwriter);
                    xmltextwriter.Close();

                    //Load the generated XML into a XML DOM document object
                    if (!Directory.Exists(Welbeza.ALCommon.GetTempPath() + m_SessionID))
                        Directory.CreateDirectory(Welbeza.ALCommon.GetTempPath() + m_SessionID);

                    SearchOutputDoc = new XmlDocument();
                    SearchOutputDoc.Load(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\HolidayCalendarOutput_" + InvokerChannel.ChannelID + ".xml");

                    // Merging runs only for screen rendering outside Gantt. For example, two
                    // Holiday events with equal dates and country named A and B leave the first
                    // named "A,B", while the second is flagged DeleteNode=Yes and removed below.
                    if (!FlagGeneratePDFReport && !ParamCalendarView.Equals("GANTT", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Only events with objecttype Holiday take part; other event types in the
                        // output pass through untouched.
                        xmln_holidays = SearchOutputDoc.CreateNavigator().Select("Calendar/Events/Event [@objecttype='Holiday']");
                        while (xmln_holidays.MoveNext())
                        {
                            // Events already flagged are skipped. MoveToAttribute moved the
                            // navigator onto the attribute, so MoveToParent brings it back before
                            // the loop continues.
                            if (xmln_holidays.Current.MoveToAttribute("DeleteNode",""))
                            {
                                xmln_holidays.Current.MoveToParent();
                                continue;
                            }
                            StrStartdate = xmln_holidays.Current.GetAttribute("startdate", "");
                            StrEnddate = xmln_holidays.Current.GetAttribute("enddate", "");
                            StrCountry = xmln_holidays.Current.GetAttribute("country", "");
                            strReasonCheck = xmln_holidays.Current.GetAttribute("name", "");
                            // The inner query also matches the current event itself; its equal
                            // name means it is neither flagged nor appended.
                            xmln_futureholidays = SearchOutputDoc.CreateNavigator().Select("Calendar/Events/Event [@objecttype='Holiday' and @startdate=" + Welbeza.ALXmlUtil.GetXpathValueString(StrStartdate) + " and @enddate=" + Welbeza.ALXmlUtil.GetXpathValueString(StrEnddate) + " and @country=" + Welbeza.ALXmlUtil.GetXpathValueString(StrCountry) + "]");
                            while (xmln_futureholidays.MoveNext())
                            {
                                StrReason = xmln_futureholidays.Current.GetAttribute("name", "");
                                // Each name is compared with the growing joined string, not with
                                // the first event's name alone.
                                if (!String.Equals(strReasonCheck, StrReason, StringComparison.CurrentCulture))
                                {
                                    strReasonCheck = strReasonCheck + "," + StrReason;
                                    if (xmln_futureholidays.Current.MoveToAttribute("DeleteNode", ""))
                                    {
                                        xmln_futureholidays.Current.SetValue("Yes");
                                    }
                                    else
                                    {
                                        // The navigator comes from an XmlDocument, so it is
                                        // editable and CreateAttribute adds DeleteNode to the
                                        // element it is positioned on.
                                        xmln_futureholidays.Current.CreateAttribute("", "DeleteNode","","Yes");
                                        
                                    }
                                }
                            }
                            // The first event's name becomes the joined list, and the navigator
                            // returns to the element for the next MoveNext.
                            if (xmln_holidays.Current.MoveToAttribute("name", ""))
                            {
                                xmln_holidays.Current.SetValue(strReasonCheck);
                                xmln_holidays.Current.MoveToParent();
                            }
                        }
                        // Flagged duplicates are removed only after both iterations finish, so no
                        // node is deleted while navigators are walking over it.
                        holidays = SearchOutputDoc.DocumentElement.SelectNodes("Events/Event [@objecttype='Holiday' and @DeleteNode='Yes']");
                        resourceNode = SearchOutputDoc.SelectSingleNode("Calendar/Events");
                        foreach(XmlNode nd_Holiday in holidays)
                        {
                            resourceNode.RemoveChild(nd_Holiday);
                        }
                        // The merged result is also written back to the temp file.
                        SearchOutputDoc.Save(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\HolidayCalendarOutput_" + InvokerChannel.ChannelID + ".xml");
                    }

                    // Only the Events children of the holiday output are appended; that output's
                    // other content is not used.
                    resourceNode = SearchOutputDoc.SelectSingleNode("Calendar/Events");
                    if (resourceNode != null)
                    {
                        GraphDataXmlDoc.SelectSingleNode("Calendar/Events").InnerXml = GraphDataXmlDoc.SelectSingleNode("Calendar/Events").InnerXml + resourceNode.InnerXml;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the COUNTRY of the current user and stores it in UserCountry, null when the
        /// record has no COUNTRY. When the search reports a message it returns null and leaves
        /// UserCountry as it was.
        /// </summary>
        private string GetCountryForLoggedInUser()
        {
            StringBuilder XML;
            Engines.WelbezaSearch objSearch = null; 
            string SearchOutput = null;
            string QueryString = null;
            XmlDocument CurrencyDoc;
            string strCountry = null;
            
            XML = new StringBuilder();
            XML.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>USER</TARGETOBJECT>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                        <TARGETENTITY>
                             <PRIVILEGENAME>READ</PRIVILEGENAME>
                             <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>USERID</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>
                            </FILTERLIST>
                            <SELECTLIST>
                                <EXPRESSION>
					                <FIELDNAME>COUNTRY</FIELDNAME>
					                <ALIAS>COUNTRY</ALIAS>
				                </EXPRESSION>
                            </SELECTLIST>
                        </TARGETENTITY>
                  </SEARCH>", m_Language, m_TenantName, m_UserID, m_SessionID);

            objSearch = new Welbeza.Services.Engines.WelbezaSearch();

            QueryString = objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);

            if (String.IsNullOrEmpty(QueryString))
            {
                CurrencyDoc = new XmlDocument();
                CurrencyDoc.LoadXml(SearchOutput);
                // A user without a country yields null, which is still written to UserCountry.
                if (CurrencyDoc.SelectSingleNode("USERCOLLECTION/USER/COUNTRY") != null)
                {
                    strCountry = CurrencyDoc.SelectSingleNode("USERCOLLECTION/USER/COUNTRY").InnerText;
                }
                // The cached country is reused by the weekend and holiday steps of the same
                // render.
                UserCountry = strCountry;
                return strCountry;
            }
            // Null here also means UserCountry kept its previous value.
            return null;
        }

        /// <summary>
        /// Returns the COUNTRY of the given resource, requested with authorization enabled, and
        /// stores it in UserCountry. On success the answer must contain a COUNTRY node, since its
        /// InnerText is read without a check. On a search message it returns null without changing
        /// UserCountry.
        /// </summary>
        private string GetCountryForResource(string ResourceDefID)
        {
            StringBuilder XML;
            Engines.WelbezaSearch objSearch = null; 
            string SearchOutput = null;
            string QueryString = null;
            XmlDocument CurrencyDoc;
            string strCountry = null;

            XML = new StringBuilder();
            // The SESSIONINFO attributes are ordered differently from the other requests, so
            // placeholder {0} is the session ID here and {4} the resource ID.
            XML.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>RESOURCEDEF</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                        <AUTHORIZATIONREQUIRED>True</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                        <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <SELECTLIST>
                                            <EXPRESSION>
					                            <FIELDNAME>COUNTRY</FIELDNAME>
					                            <ALIAS>COUNTRY</ALIAS>
				                            </EXPRESSION>
                                        </SELECTLIST>
                                         <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>RESOURCEDEFID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        </TARGETENTITY>
                                        </SEARCH>", m_SessionID, m_UserID, m_TenantName, m_Language, ResourceDefID);

            objSearch = new Welbeza.Services.Engines.WelbezaSearch();

            QueryString = objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);

            if (String.IsNullOrEmpty(QueryString))
            {
                CurrencyDoc = new XmlDocument();
                CurrencyDoc.LoadXml(SearchOutput);
                // An answer without a COUNTRY node throws when InnerText is read.
                strCountry = CurrencyDoc.SelectSingleNode("RESOURCEDEFCOLLECTION/RESOURCEDEF/COUNTRY").InnerText;
                UserCountry = strCountry;
                return strCountry;
            }
            return null;
        }

        /// <summary>
        /// Returns the RESOURCEDEFID linked to the current user through RESOURCEDEF_USER. It
        /// returns null when the search reports a message or the user has no linked resource.
        /// </summary>
        private string GetResourceIdForLoggedInUser()
        {
             StringBuilder XML;
             Engines.WelbezaSearch objSearch = null; 
             string SearchOutput = null;
             string QueryString = null;
             XmlDocument CurrencyDoc;
             string strResourceDefId = null;
            
             XML = new StringBuilder();
             XML.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>USER</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                        <TARGETENTITY>
                                             <PRIVILEGENAME>READ</PRIVILEGENAME>
                                             <FILTERLIST>
                                                <FILTER>
                                                    <FILTERID>1</FILTERID>
                                                    <EXPRESSION>USERID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                            <SELECTLIST />
                                            <RELATIONSHIP NAME='RESOURCEDEF_USER'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>RESOURCEDEFID</FIELDNAME>
                                                        <ALIAS>RESOURCEDEFID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                            </RELATIONSHIP>
                                        </TARGETENTITY>
                                  </SEARCH>", m_Language, m_TenantName, m_UserID, m_SessionID);

            objSearch = new Welbeza.Services.Engines.WelbezaSearch();

            QueryString = objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);

            if (String.IsNullOrEmpty(QueryString))
            {
                CurrencyDoc = new XmlDocument();
                CurrencyDoc.LoadXml(SearchOutput);
                // The user record itself selects no fields; only the related resource ID is read.
                if (CurrencyDoc.SelectSingleNode("USERCOLLECTION/USER/RESOURCEDEF_USER/RESOURCEDEF/RESOURCEDEFID") != null)
                {
                    strResourceDefId = CurrencyDoc.SelectSingleNode("USERCOLLECTION/USER/RESOURCEDEF_USER/RESOURCEDEF/RESOURCEDEFID").InnerText;
                }                
            }
            return strResourceDefId;
        }

        /// <summary>
        /// Returns the text of a ResourceID child placed directly under AdditionalInfo, not under
        /// Params, or null when either is absent.
        /// </summary>
        private string GetResourceIDFromAdditionalInfoNode()
        {
            if (InvokerChannel.AdditionalInfoNode != null)
            {
                if (InvokerChannel.AdditionalInfoNode.SelectSingleNode("ResourceID") != null)
                {
                    return InvokerChannel.AdditionalInfoNode.SelectSingleNode("ResourceID").InnerText;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a resource: the ResourceID in AdditionalInfo, otherwise the user's linked
        /// resource, found by one USER search that also stores the user's country. Without a
        /// resource it returns. Otherwise it searches that resource's unavailability records inside
        /// the displayed range, but only for a known resource (ISUNKNOWNRESOURCE 0), transforms
        /// them with UnAvailabilityCalendar.xslt and appends the events. Calendar/Events must
        /// already carry Start and End in yyyy/MM/dd.
        /// </summary>
        private void AddUnAvailabilityEvents(ref XmlDocument GraphDataXmlDoc)
        {
            Engines.WelbezaSearch objSearch = null;
            StringBuilder XML;
            string SearchOutput = null;
            string XSLPath = null;
            string QueryString = null;
            XmlDocument SearchOutputDoc = null;
            XmlNode resourceNode;
            XslCompiledTransform Transformer;
            Stream ALCalendarOutputFile;
            XmlTextWriter xmltextwriter;
            string StrStartdate = null;
            string StrEnddate = null;
            string[] arr_dtmfromdate = null;
            string fltr_ResourceDefID = null;
            
            // With an explicit resource the country comes from that resource instead of the user.
            fltr_ResourceDefID = GetResourceIDFromAdditionalInfoNode();
            if (String.IsNullOrEmpty(fltr_ResourceDefID))
            {                
                        XML = new StringBuilder();
                        // One request fetches both the user's COUNTRY and the linked
                        // RESOURCEDEFID.
                        XML.AppendFormat(@"<SEARCH>
                    <TARGETOBJECT>USER</TARGETOBJECT>
                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                    <TARGETENTITY>
                         <PRIVILEGENAME>READ</PRIVILEGENAME>
                         <FILTERLIST>
                            <FILTER>
                                <FILTERID>1</FILTERID>
                                <EXPRESSION>USERID</EXPRESSION>
                                <OPERATOR>EQUALTO</OPERATOR>
                                <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                            </FILTER>
                        </FILTERLIST>
                        <SELECTLIST>
                            <EXPRESSION>
				                <FIELDNAME>COUNTRY</FIELDNAME>
				                <ALIAS>COUNTRY</ALIAS>
			                </EXPRESSION>
                        </SELECTLIST>
                        <RELATIONSHIP NAME='RESOURCEDEF_USER'>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>RESOURCEDEFID</FIELDNAME>
                                    <ALIAS>RESOURCEDEFID</ALIAS>
                                </EXPRESSION>
                            </SELECTLIST>
                        </RELATIONSHIP>
                    </TARGETENTITY>
              </SEARCH>", m_Language, m_TenantName, m_UserID, m_SessionID);

                        SearchOutput = "";
                        objSearch = new Welbeza.Services.Engines.WelbezaSearch();
                        QueryString = objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);

                        if (String.IsNullOrEmpty(QueryString))
                        {
                            SearchOutputDoc = new XmlDocument();
                            SearchOutputDoc.LoadXml(SearchOutput);
                            // The country is cached in UserCountry only when the user record has
                            // one.
                            if (SearchOutputDoc.SelectSingleNode("USERCOLLECTION/USER/COUNTRY") != null)
                            {
                                UserCountry = SearchOutputDoc.SelectSingleNode("USERCOLLECTION/USER/COUNTRY").InnerText;
                            }
                            // A user with no linked resource leaves the ID empty, and the method
                            // returns below.
                            if (SearchOutputDoc.SelectSingleNode("USERCOLLECTION/USER/RESOURCEDEF_USER/RESOURCEDEF/RESOURCEDEFID") != null)
                            {
                                fltr_ResourceDefID = SearchOutputDoc.SelectSingleNode("USERCOLLECTION/USER/RESOURCEDEF_USER/RESOURCEDEF/RESOURCEDEFID").InnerText;
                            }
                        }
            }
            else
            {
                // GetCountryForResource also writes UserCountry itself; the assignment here stores
                // the same value.
                UserCountry = GetCountryForResource(fltr_ResourceDefID);
            }

            // Without a resource there is nothing to look up.
            if (String.IsNullOrEmpty(fltr_ResourceDefID))
                    return;

            // The Start attribute is split on "/" into year, month and day, matching the
            // yyyy/MM/dd that AddDateRangeToEventXML writes.
            arr_dtmfromdate = GraphDataXmlDoc.SelectSingleNode("Calendar/Events").Attributes["Start"].Value.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            DateTime dtm_Selectedstartdate = new DateTime(Convert.ToInt32(arr_dtmfromdate[0]), Convert.ToInt32(arr_dtmfromdate[1]), Convert.ToInt32(arr_dtmfromdate[2]));
            // The lower bound always uses day 1 of the start month, so for a start of yyyy/07/15
            // unavailability is searched from the first of July. The end keeps its own day.
            StrStartdate = "<DAY>1</DAY>\r\n                                <MONTH>" + dtm_Selectedstartdate.Month + "</MONTH>\r\n                                <YEAR>" + dtm_Selectedstartdate.Year + "</YEAR>";
            
            arr_dtmfromdate = GraphDataXmlDoc.SelectSingleNode("Calendar/Events").Attributes["End"].Value.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            dtm_Selectedstartdate = new DateTime(Convert.ToInt32(arr_dtmfromdate[0]), Convert.ToInt32(arr_dtmfromdate[1]), Convert.ToInt32(arr_dtmfromdate[2]));
            // The upper bound is the exact End date as DAY, MONTH and YEAR elements.
            StrEnddate = "<DAY>" + dtm_Selectedstartdate.Day + "</DAY>\r\n                            <MONTH>" + dtm_Selectedstartdate.Month + "</MONTH>\r\n                            <YEAR>" + dtm_Selectedstartdate.Year + "</YEAR>";

            XML = new StringBuilder();
            // The date fragments are placed inside VALUE elements of the FROMDATE greater-or-equal
            // and TODATE less-or-equal filters; only records lying wholly inside the range match.
            XML.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>RESOURCEDEF</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                        <AUTHORIZATIONREQUIRED>True</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                        <TARGETENTITY>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>RESOURCEDEFID</FIELDNAME>
                                                <ALIAS>RESOURCEDEFID</ALIAS>
                                            </EXPRESSION>	                                                      	                                                                                                                                                                                   	             
                                        </SELECTLIST>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>RESOURCEDEFID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                            <FILTER>
                                                <FILTERID>2</FILTERID>
                                                <EXPRESSION>ISUNKNOWNRESOURCE</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                            <FILTERCOMBINATION>((1)AND(2))</FILTERCOMBINATION>
                                        </FILTERLIST>
                                        <RELATIONSHIP NAME='RESOURCEDEF_UNAVAILABILITY'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>UNAVAILABILITYID</FIELDNAME>
                                                        <ALIAS>UNAVAILABILITYID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>FROMDATE</FIELDNAME>
                                                        <ALIAS>FROMDATE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>TODATE</FIELDNAME>
                                                        <ALIAS>TODATE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>REASON</FIELDNAME>
                                                        <ALIAS>REASON</ALIAS>
                                                    </EXPRESSION>                                                                        			                                           			                                           			                                           			                                           
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>FROMDATE</EXPRESSION>
                                                        <OPERATOR>GREATERTHANEQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>
                                                            <VALUE>
                                                                {5}
                                                            </VALUE>
                                                        </EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                    </FILTER>
                                                    <FILTER>
                                                        <FILTERID>2</FILTERID>
                                                        <EXPRESSION>TODATE</EXPRESSION>
                                                        <OPERATOR>LESSTHANEQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>
                                                            <VALUE>
                                                                {6}
                                                            </VALUE>
                                                        </EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                    </FILTER>   
                                                    <FILTERCOMBINATION>((1)AND(2))</FILTERCOMBINATION>
                                                </FILTERLIST>
                                            </RELATIONSHIP>
                                   </TARGETENTITY>
                     </SEARCH>", m_SessionID, m_UserID, m_TenantName, m_Language, fltr_ResourceDefID, StrStartdate, StrEnddate);
                    SearchOutput = "";
                    objSearch = new Welbeza.Services.Engines.WelbezaSearch();

                    QueryString = objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);

                    // A search message skips the transform, and no events are added.
                    if (String.IsNullOrEmpty(QueryString))
                    {
                        SearchOutputDoc = new XmlDocument();
                        SearchOutputDoc.LoadXml(SearchOutput);

                        // UnAvailabilityCalendar.xslt must exist under the tenant's Dashboard XSLT
                        // folder.
                        XSLPath = Welbeza.ALCommon.GetInstallationDir() + m_TenantName + "\\XSLT\\Dashboard\\UnAvailabilityCalendar.xslt";
                        if (!File.Exists(XSLPath))
                        {
                            throw new Exception(Welbeza.Localization.GetStringByPath("ALErrorResource", m_TenantName, m_Language, "ERR_DB_FileNotFound_Shared") + XSLPath);
                        }
                        Transformer = Welbeza.ALCommon.GetXslCompiledTransformObject(XSLPath);
                        if (!Directory.Exists(Welbeza.ALCommon.GetTempPath() + m_SessionID))
                            Directory.CreateDirectory(Welbeza.ALCommon.GetTempPath() + m_SessionID);
                        ALCalendarOutputFile = File.Create(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\UnAvailabilityCalendarOutput_" + InvokerChannel.ChannelID + ".xml");
                        xmltextwriter = new XmlTextWriter(ALCalendarOutputFile, Encoding.UTF8);

                        Transformer.Transform(SearchOutputDoc, xmltextwriter);
                        xmltextwriter.Close();

                        //Load the generated XML into a XML DOM document object
                        SearchOutputDoc = new XmlDocument();
                        SearchOutputDoc.Load(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\UnAvailabilityCalendarOutput_" + InvokerChannel.ChannelID + ".xml");
                        resourceNode = SearchOutputDoc.SelectSingleNode("Calendar/Events");
                        if (resourceNode != null)
                        {
                            // The events are appended through InnerXml, after any holiday and
                            // standard events added earlier.
                            GraphDataXmlDoc.SelectSingleNode("Calendar/Events").InnerXml = GraphDataXmlDoc.SelectSingleNode("Calendar/Events").InnerXml + resourceNode.InnerXml;
                        }
                    }
        }

        /// <summary>
        /// Resolves the country the same way as the holiday step and searches WEEKENDS for it. It
        /// then appends a WEEKENDLIST of WeekEnd elements (id, country, weekendday) directly under
        /// Calendar, not under Events. When the search succeeds with no rows, an empty WEEKENDLIST
        /// is still added.
        /// </summary>
        private void AddWeekEndEvents(ref XmlDocument GraphDataXmlDoc)
        {
            Engines.WelbezaSearch objSearch = null;
            StringBuilder XML;
            string SearchOutput = null;
            string QueryString = null;
            XmlDocument SearchOutputDoc = null;
            string ElementValue = null;
            string fltr_ResourceDefID = null;

            // An explicit ResourceID chooses the resource's country instead of the user's.
            fltr_ResourceDefID = GetResourceIDFromAdditionalInfoNode();

            if (String.IsNullOrEmpty(fltr_ResourceDefID))
            {
                // The field is assigned from the return value, so a failed lookup leaves
                // UserCountry null and the search runs with an empty country.
                UserCountry = GetCountryForLoggedInUser();

                // Only when the user has no country is the linked resource consulted.
                if (String.IsNullOrEmpty(UserCountry))
                {
                    fltr_ResourceDefID = GetResourceIdForLoggedInUser();
                    if (!String.IsNullOrEmpty(fltr_ResourceDefID))
                    {
                        UserCountry = GetCountryForResource(fltr_ResourceDefID);
                    }
                }
            }
            else
            {
                UserCountry = GetCountryForResource(fltr_ResourceDefID);
            }

            XML = new StringBuilder();
            // Placeholder {4} is UserCountry; authorization is switched off for this lookup.
            XML.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>WEEKENDS</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>                                                
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                        <TARGETENTITY>
                                           <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                        <FIELDNAME>WEEKENDSID</FIELDNAME>
                                                        <ALIAS>WEEKENDSID</ALIAS>
                                                </EXPRESSION>
                                                 <EXPRESSION>
                                                        <FIELDNAME>COUNTRY</FIELDNAME>
                                                        <ALIAS>COUNTRY</ALIAS>
                                                </EXPRESSION>                                                           
                                                <EXPRESSION>	                            
                                                        <FIELDNAME>WEEKENDDAY</FIELDNAME>
                                                        <ALIAS>WEEKENDDAY</ALIAS>
                                                </EXPRESSION>                                                                                                                                                                    	             
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <FILTERID>1</FILTERID>
                                                    <EXPRESSION>COUNTRY</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>                                                                                                                                                                                                                                                                                                                         
                                       </TARGETENTITY>
                                     </SEARCH>", m_Language, m_TenantName, m_UserID, m_SessionID, UserCountry);
                        SearchOutput = "";
                        objSearch = new Welbeza.Services.Engines.WelbezaSearch();

                        QueryString = objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);

                        // A search message adds nothing.
                        if (String.IsNullOrEmpty(QueryString))
                        {
                            SearchOutputDoc = new XmlDocument();
                            SearchOutputDoc.LoadXml(SearchOutput);
                            XPathNodeIterator WeekEnds = SearchOutputDoc.CreateNavigator().Select("WEEKENDSCOLLECTION/WEEKENDS");
                            while (WeekEnds.MoveNext())
                            {
                                // Each value passes through SecurityElement.Escape because the
                                // WeekEnd element is assembled as text.
                                ElementValue = ElementValue + "<WeekEnd id='" + System.Security.SecurityElement.Escape(WeekEnds.Current.SelectSingleNode("WEEKENDSID").Value) + "' country='" + System.Security.SecurityElement.Escape(WeekEnds.Current.SelectSingleNode("COUNTRY").Value) + "' weekendday='" + System.Security.SecurityElement.Escape(WeekEnds.Current.SelectSingleNode("WEEKENDDAY").Value) + "' />";
                            }
                            // A null accumulator concatenates as empty, which yields an empty
                            // WEEKENDLIST when no weekend rows exist.
                            ElementValue = "<WEEKENDLIST>" + ElementValue + "</WEEKENDLIST>";
                            // Appending through InnerXml re-parses every existing child of
                            // Calendar.
                            GraphDataXmlDoc.SelectSingleNode("Calendar").InnerXml = GraphDataXmlDoc.SelectSingleNode("Calendar").InnerXml + ElementValue;
                        }
        }

        /// <summary>
        /// Searches MARKETINGEVENT with EventFilterList, strips every "$AL$" from the answer text,
        /// transforms it with StandardEventCalendar.xslt with a sort value of "0", or int.MaxValue
        /// - 1 in Gantt view, and appends the events. It runs only when the search succeeds and
        /// returns non-empty output. It does not create the session folder itself, so it relies on
        /// earlier steps in the same render having done so.
        /// </summary>
        private void AddStandardEvents(string ParamCalendarView, bool FlagGeneratePDFReport, ref XmlDocument GraphDataXmlDoc)
        {
            string XSLPath = null;

            Engines.WelbezaSearch objSearch = null;
            StringBuilder XML;
            string SearchOutput = null;
            string QueryString = null;

            XmlDocument SearchOutputDoc = null;
            XmlNode resourceNode;
            XslCompiledTransform Transformer;
            Stream ALCalendarOutputFile;
            XmlTextWriter xmltextwriter;  
            XsltArgumentList ParametersList;

            XML = new StringBuilder();
            XML.AppendFormat(@"<SEARCH>
                    <TARGETOBJECT>MARKETINGEVENT</TARGETOBJECT>
                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                    <TARGETENTITY>
                       <PRIVILEGENAME>READ</PRIVILEGENAME>
                        <FILTERLIST>{4}<FILTERCOMBINATION>((2) OR (3) OR ((4) AND (5))</FILTERCOMBINATION></FILTERLIST>
                        <SELECTLIST>
			                <EXPRESSION>
				                <FIELDNAME>MARKETINGEVENTID</FIELDNAME>
				                <ALIAS>MARKETINGEVENTID</ALIAS>
			                </EXPRESSION>
			                <EXPRESSION>
				                <FIELDNAME>EVENTNAME</FIELDNAME>
				                <ALIAS>EVENTNAME</ALIAS>
			                </EXPRESSION>
			                <EXPRESSION>
				                <FIELDNAME>EVENTSTARTDATE</FIELDNAME>
				                <ALIAS>EVENTSTARTDATE</ALIAS>
			                </EXPRESSION>
			                <EXPRESSION>
				                <FIELDNAME>EVENTDESCRIPTION</FIELDNAME>
				                <ALIAS>EVENTDESCRIPTION</ALIAS>
			                </EXPRESSION>
			                <EXPRESSION>
				                <FIELDNAME>EVENTENDDATE</FIELDNAME>
				                <ALIAS>EVENTENDDATE</ALIAS>
			                </EXPRESSION>
			                <EXPRESSION>
				                <FIELDNAME>EVENTTYPE</FIELDNAME>
				                <ALIAS>EVENTTYPE</ALIAS>
			                </EXPRESSION>
			                <EXPRESSION>
				                <FIELDNAME>EVENTMODE</FIELDNAME>
				                <ALIAS>EVENTMODE</ALIAS>
			                </EXPRESSION>
			                <EXPRESSION>
				                <FIELDNAME>PUBLISHMODE</FIELDNAME>
				                <ALIAS>PUBLISHMODE</ALIAS>
			                </EXPRESSION>
		                </SELECTLIST>
                        <SORTLIST>
		                    <SORTEXPRESSION>
			                    <SORTORDER>ASC</SORTORDER>
			                    <COLUMNNAME>EVENTSTARTDATE</COLUMNNAME>
		                    </SORTEXPRESSION>
                            <SORTEXPRESSION>
			                    <SORTORDER>ASC</SORTORDER>
			                    <COLUMNNAME>EVENTNAME</COLUMNNAME>
		                    </SORTEXPRESSION>
		                 </SORTLIST>
                   </TARGETENTITY>
                 </SEARCH>", m_Language, m_TenantName, m_UserID, m_SessionID, EventFilterList);

            objSearch = new Welbeza.Services.Engines.WelbezaSearch();
          
            QueryString = objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);
            // Both an error message and an empty answer skip the step.
            if (String.IsNullOrEmpty(QueryString) && !String.IsNullOrEmpty(SearchOutput))
            {
                // Removal works on raw text, so the marker disappears from every value and name in
                // the answer before parsing.
                SearchOutput = SearchOutput.Replace("$AL$","");
                SearchOutputDoc = new XmlDocument();
                SearchOutputDoc.LoadXml(SearchOutput);
                XSLPath = Welbeza.ALCommon.GetInstallationDir() + m_TenantName + "\\XSLT\\Dashboard\\StandardEventCalendar.xslt";
                if (!File.Exists(XSLPath))
                {
                    throw new Exception(Welbeza.Localization.GetStringByPath("ALErrorResource", m_TenantName, m_Language, "ERR_DB_FileNotFound_Shared") + XSLPath);
                }
                Transformer = Welbeza.ALCommon.GetXslCompiledTransformObject(XSLPath);
                // The output file lands in the session folder under the same channel-specific
                // naming scheme as the other sources.
                ALCalendarOutputFile = File.Create(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\EventCalendarOutput_" + InvokerChannel.ChannelID + ".xml");
                xmltextwriter = new XmlTextWriter(ALCalendarOutputFile, Encoding.UTF8);

                ParametersList = new XsltArgumentList();
                // Gantt view sorts standard events just below holidays; other views place them
                // first with "0".
                if (ParamCalendarView.Equals("GANTT", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    ParametersList.AddParam("ParamSortOrderValue", "", (int.MaxValue - 1).ToString());
                }
                else
                {
                    ParametersList.AddParam("ParamSortOrderValue", "", "0");
                }
                Transformer.Transform(SearchOutputDoc, ParametersList, xmltextwriter);
                xmltextwriter.Close();

                //Load the generated XML into a XML DOM document object
                SearchOutputDoc = new XmlDocument();
                SearchOutputDoc.Load(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\EventCalendarOutput_" + InvokerChannel.ChannelID + ".xml");
                resourceNode = SearchOutputDoc.SelectSingleNode("Calendar/Events");

                if (resourceNode != null)
                {
                    // The events are appended after those already in Calendar/Events.
                    GraphDataXmlDoc.SelectSingleNode("Calendar/Events").InnerXml = GraphDataXmlDoc.SelectSingleNode("Calendar/Events").InnerXml + resourceNode.InnerXml;
                }
            }
        }

        /// <summary>
        /// Optionally runs AddSortOrderToEvents.xslt with the default colour order to give each
        /// event SortOrderValue, then always runs SortActivityEvents.xslt. The caller's document is
        /// replaced by the reloaded sorted result. Through the ref chain m_GraphDataXMLDoc follows
        /// it, but node references taken from the old document no longer point into the new one. A
        /// null calendar ID does nothing.
        /// </summary>
        private void SortOnColorConfig(string PassedCalendarID, string DefaultColorConfigOrder, bool FlagSetSortOrderValue, ref XmlDocument GraphDataXmlDoc)
        {
            XslCompiledTransform Transformer;
            XsltArgumentList ParametersList;
            XmlTextWriter xmltextwriter;
            XmlDocument GraphDataXmlDocSorted;
            Stream SortedGraphDataXMLDataOutputFile;
            string XSLPath = null;
            
            // Every sort path needs a calendar ID, even though the ID is used only as this guard.
            if (PassedCalendarID != null)
            {
                if (!Directory.Exists(Welbeza.ALCommon.GetTempPath() + m_SessionID))
                    Directory.CreateDirectory(Welbeza.ALCommon.GetTempPath() + m_SessionID);

                // The flag is false only for the marketing calendar, whose events already carry
                // SortOrderValue from the hierarchy step.
                if (FlagSetSortOrderValue)
                {
                    XSLPath = Welbeza.ALCommon.GetInstallationDir() + m_TenantName + "\\XSLT\\Dashboard\\AddSortOrderToEvents.xslt";
                    if (!File.Exists(XSLPath))
                    {
                        throw new Exception(Welbeza.Localization.GetStringByPath("ALErrorResource", m_TenantName, m_Language, "ERR_DB_FileNotFound_Shared") + XSLPath);
                    }
                    Transformer = Welbeza.ALCommon.GetXslCompiledTransformObject(XSLPath);

                    SortedGraphDataXMLDataOutputFile = File.Create(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\EventXmlWithSortOrder_" + InvokerChannel.ChannelID + ".xml");
                    ParametersList = new XsltArgumentList();
                    // DefaultColorConfigOrder lets the stylesheet give events without a matching
                    // colour entry the default order.
                    ParametersList.AddParam("DefaultColorConfigOrder", "", DefaultColorConfigOrder);
                    xmltextwriter = new XmlTextWriter(SortedGraphDataXMLDataOutputFile, Encoding.UTF8);

                    Transformer.Transform(GraphDataXmlDoc, ParametersList, xmltextwriter);
                    xmltextwriter.Close();

                    //Load the generated XML into a XML DOM document object
                    GraphDataXmlDocSorted = new XmlDocument();
                    GraphDataXmlDocSorted.Load(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\EventXmlWithSortOrder_" + InvokerChannel.ChannelID + ".xml");
                }
                else
                {
                    // Without the first pass the current document is sorted directly.
                    GraphDataXmlDocSorted = GraphDataXmlDoc;
                }

                XSLPath = Welbeza.ALCommon.GetInstallationDir() + m_TenantName + "\\XSLT\\Dashboard\\SortActivityEvents.xslt";
                if (!File.Exists(XSLPath))
                {
                    throw new Exception(Welbeza.Localization.GetStringByPath("ALErrorResource", m_TenantName, m_Language, "ERR_DB_FileNotFound_Shared") + XSLPath);
                }

                Transformer = Welbeza.ALCommon.GetXslCompiledTransformObject(XSLPath);

                SortedGraphDataXMLDataOutputFile = File.Create(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\SortedEventXml_" + InvokerChannel.ChannelID + ".xml");
                xmltextwriter = new XmlTextWriter(SortedGraphDataXMLDataOutputFile, Encoding.UTF8);
                
                // The sort stylesheet's output becomes the whole document, so it must reproduce
                // Calendar with all of its children.
                Transformer.Transform(GraphDataXmlDocSorted, xmltextwriter);
                xmltextwriter.Close();

                // A fresh document is assigned to the ref parameter, which updates the caller's
                // variable and the field behind it.
                GraphDataXmlDoc = new XmlDocument();
                GraphDataXmlDoc.Load(Welbeza.ALCommon.GetTempPath() + m_SessionID + "\\SortedEventXml_" + InvokerChannel.ChannelID + ".xml");
            }
        }

        /// <summary>
        /// Reads CreateObject, CreateObjectParameters and CreateObjectLabel from the configured
        /// TargetObject. It turns the first two into a URL with PrepareRedirectURL and writes the
        /// URL and label as CreateEvent and CreateEventLabel on Calendar/Events. It returns without
        /// change when either of the first two is absent or empty, or when no URL results.
        /// </summary>
        private void AddCreateObjectUrl(ref XmlDocument GraphDataXmlDoc)
        {
            XmlNode node_TargetObject;
            XmlElement StandardParamsElement;
            XmlAttribute xmlA_CreateObject;
            string StrCreateObject = null;
            string strCreateObjectParameters = null;
            string strCreateEventURL = null;
            string strCreateEventLabel = null;
            
            // The configured TargetObject is read again here rather than passed in, so every
            // caller uses the same element.
            node_TargetObject = iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout/List/DisplayColumns/TargetObject");
            if (node_TargetObject != null)
            {
                xmlA_CreateObject = node_TargetObject.Attributes["CreateObject"];
                if (xmlA_CreateObject != null)
                {
                    StrCreateObject = xmlA_CreateObject.Value;
                }

                xmlA_CreateObject = node_TargetObject.Attributes["CreateObjectParameters"];
                if (xmlA_CreateObject != null)
                {
                    strCreateObjectParameters = xmlA_CreateObject.Value;
                }

                // Both values are required; a label alone does nothing.
                if (String.IsNullOrEmpty(StrCreateObject) || String.IsNullOrEmpty(strCreateObjectParameters))
                {
                    return;
                }

                // The standard parameters are passed by reference, so the URL carries the session
                // identity.
                InvokerChannel.MyContextData.Cachemanger.PrepareRedirectURL(StrCreateObject, strCreateObjectParameters, ref strCreateEventURL, ref InvokerChannel.MyContextData.InputData.Standardparameters);
                               
                if (!String.IsNullOrEmpty(strCreateEventURL))
                {
                    xmlA_CreateObject = node_TargetObject.Attributes["CreateObjectLabel"];
                    if (xmlA_CreateObject != null)
                    {
                        strCreateEventLabel = xmlA_CreateObject.Value;
                    }

                    //Add a elelemt to handle new event adding and bound to Calendar tag

                    if (GraphDataXmlDoc.SelectSingleNode("Calendar/Events") != null)
                    {
                        // The label may be absent, in which case CreateEventLabel is written from
                        // a null value.
                        StandardParamsElement = (XmlElement)GraphDataXmlDoc.SelectSingleNode("Calendar/Events");
                        StandardParamsElement.SetAttribute("CreateEvent", strCreateEventURL);
                        StandardParamsElement.SetAttribute("CreateEventLabel", strCreateEventLabel);
                    }
                }
            }
        }

        /// <summary>
        /// Searches the current user's name fields, formats them with ALCommon.FormatUserName, and
        /// writes the result as UserName on Calendar/Events of m_GraphDataXMLDoc. It proceeds on
        /// any non-empty answer, whatever message the search returned.
        /// </summary>
        private void setLoggedInUsersName(string UserID)
        {
            Engines.WelbezaSearch objSearch = null;
            XmlDocument xmldoc_SearchOutput;
            StringBuilder XML;
            string SearchOutput = null;
            
            XmlNode xmln_SearchRecord;
            XmlElement ele_temp;
            string userName=null;
            
            XML = new StringBuilder();
            XML.AppendFormat(@"<SEARCH>
                       <TARGETOBJECT>USER</TARGETOBJECT>
                       <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                       <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                       <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID ='{3}'/>
                       <TARGETENTITY>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>USERID</FIELDNAME>
                                    <ALIAS>USERID</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>FIRSTNAME</FIELDNAME>
                                    <ALIAS>FIRSTNAME</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
                                    <ALIAS>MIDDLEINITIAL</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>LASTNAME</FIELDNAME>
                                    <ALIAS>LASTNAME</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>LOGINNAME</FIELDNAME>
                                    <ALIAS>LOGINNAME</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>EMAILID</FIELDNAME>
                                    <ALIAS>EMAILID</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>STATUS</FIELDNAME>
                                    <ALIAS>STATUS</ALIAS>
                                </EXPRESSION>
                            </SELECTLIST>
                            <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>USERID</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                            
                                </FILTER>                                                        
                            </FILTERLIST>
                      </TARGETENTITY>
                  </SEARCH>", m_Language, m_TenantName, m_UserID, m_SessionID, m_UserID);

            objSearch = new Welbeza.Services.Engines.WelbezaSearch();

            // The returned message is not inspected; only the presence of output matters.
            objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);

            // The answer must contain a USERCOLLECTION/USER record, because its navigator is taken
            // without a check.
            if (!string.IsNullOrEmpty(SearchOutput))
            {
                xmldoc_SearchOutput = new XmlDocument();
                xmldoc_SearchOutput.LoadXml(SearchOutput);                

                xmln_SearchRecord = xmldoc_SearchOutput.SelectSingleNode("USERCOLLECTION/USER");
                // FormatUserName receives the whole user record and applies the tenant's and
                // language's name format.
                userName = Welbeza.ALCommon.FormatUserName(xmln_SearchRecord.CreateNavigator().OuterXml, m_TenantName, m_Language);
                if (!String.IsNullOrEmpty(userName))
                {
                    // Writes through the field rather than a parameter; during preparation the
                    // field is the document being built.
                    ele_temp = (XmlElement)m_GraphDataXMLDoc.SelectSingleNode("Calendar/Events");
                    ele_temp.SetAttribute("UserName", userName);
                }
            }
        }

        // This function is created for the grouping of events to be displayed on monthly or weekly calendar in the form os subevents
        private void createEventsHierarchyForGroupBy(string PassedItemEventType, string PassedParamObjectType,ref XmlDocument GraphDataXmlDoc)
        {
            CultureInfo customCultureInfo;
            XmlDocument NewEventsDocument;
            XmlNodeList Eventnodelist;
            XmlNodeList AnotherEventnodelist;
            XmlNodeList EventnodeList;
            XmlNode ParentNode;
            XmlElement Ele_NewEvents;
            XmlAttribute AttributeID;
            XmlAttribute AttributeParentID;

            string Startdate = null;
            string Enddate = null;
            int intStartdate = 0;
            int intEnddate = 0;
            
            string FormatXMLPath = null;
            string CultureString = null;

            // The tenant format file and culture are fetched once and shared by every group-by
            // pass.
            FormatXMLPath = Welbeza.ALCommon.GetFormatDetails(m_TenantName, ref CultureString);
            customCultureInfo = new CultureInfo(CultureString);

            // Works on a copy of the whole document: each GroupBy column wraps the current Event
            // list in grouping Event nodes. Grouping nodes without a startdate then receive the
            // earliest start and latest end of their descendants. Only the Events inner XML is
            // copied back, so the EventCount set on the copy is not carried over.
            NewEventsDocument = new XmlDocument();
            NewEventsDocument.LoadXml(GraphDataXmlDoc.OuterXml);

            // The Calendar element of the copy receives EventCount below.
            XmlNode TempNode = NewEventsDocument.SelectSingleNode("Calendar");
            ParentNode = NewEventsDocument.SelectSingleNode("Calendar/Events");
            // Columns apply in document order; each later column groups within the groups formed
            // by earlier ones, through the recursion in createGroupByHierarchy.
            Eventnodelist = iConfigurationNode.SelectNodes("CONFIGURATION/DisplayLayout/SeriesCollection/DisplayColumnsConfig/GroupByGanttView/CONFIGCOLUMNSCOLLECTION/CONFIGCOLUMNS");

            // The same Events node of the copy is rebuilt by each pass.
            foreach (XmlNode nd_GroupBy in Eventnodelist)
            {
                createGroupByHierarchy(nd_GroupBy, ParentNode, PassedItemEventType, PassedParamObjectType, FormatXMLPath, customCultureInfo, ref NewEventsDocument);             
            }
            // Counts every Event at any depth of the copy, grouping nodes included.
            EventnodeList = NewEventsDocument.SelectNodes("//Event");
            ((XmlElement)TempNode).SetAttribute("EventCount", EventnodeList.Count.ToString());
            foreach (XmlNode nd_CurrentGroupingInstance in EventnodeList)
            {
                Ele_NewEvents = (XmlElement)nd_CurrentGroupingInstance;
                // Only grouping nodes without their own startdate get a computed range; events
                // that already carry dates keep them.
                if (nd_CurrentGroupingInstance.HasChildNodes && nd_CurrentGroupingInstance.Attributes["startdate"]==null)
                {
                    AnotherEventnodelist = nd_CurrentGroupingInstance.SelectNodes("descendant::Event");
                    // Dates are compared as yyyyMMdd integers. The start minimum begins at
                    // 99999999, larger than any such value, and the end maximum begins at 0, so
                    // the first dated descendant sets both.
                    intStartdate = 99999999;
                    intEnddate = 0;
                    foreach (XmlNode nd_CollectiveGrouping in AnotherEventnodelist)
                    {
                        AttributeID = nd_CollectiveGrouping.Attributes["startdate"];
                        AttributeParentID = nd_CollectiveGrouping.Attributes["enddate"];
                        if(AttributeID!=null && AttributeParentID!=null)
                        {
                            Startdate = AttributeID.Value.Replace("/", "");
                            Enddate = AttributeParentID.Value.Replace("/", "");
                            if (intStartdate > Convert.ToInt32(Startdate))
                            {
                                intStartdate = Convert.ToInt32(Startdate);
                            }
                            if (intEnddate < Convert.ToInt32(Enddate))
                            {
                                intEnddate = Convert.ToInt32(Enddate);
                            }
                        }
                    }
                    // Slashes are inserted at positions 4 and 7, turning the eight digits yyyyMMdd
                    // back into yyyy/MM/dd.
                    Startdate = intStartdate.ToString().Insert(4, "/").Insert(7, "/");
                    Enddate = intEnddate.ToString().Insert(4, "/").Insert(7, "/");

                    Ele_NewEvents.SetAttribute("startdate", Startdate);
                    Ele_NewEvents.SetAttribute("enddate", Enddate);
                }
            }
            // Only the Events content is copied back; other changes made to the copy are
            // discarded.
            GraphDataXmlDoc.SelectSingleNode("Calendar/Events").InnerXml = NewEventsDocument.SelectSingleNode("Calendar/Events").InnerXml;
        }

        /// <summary>
        /// For one group-by column, rebuilds ParentNode's Event children: an event that already has
        /// child Events is grouped recursively first, then each event is placed under a grouping
        /// Event named by its value in that column, the attribute named relationship-dot-field. The
        /// grouping Event is created with a SHA-1 id, a formatted objectname and displaybar false
        /// when the value is first seen. Events with an empty value go back directly under
        /// ParentNode.
        /// </summary>
        private void createGroupByHierarchy(XmlNode xmlnode_GroupBy, XmlNode ParentNode, string PassedItemEventType, string PassedParamObjectType, string FormatXMLPath, CultureInfo CustomCultureObject, ref XmlDocument FinalDataXML)
        {
            XmlNodeList IDnode;
            XmlNode tempIDNode;
            XmlNode IDparentNode;
            XmlNode checkIDNode;
            XmlElement Ele_NewEvents;
            string objectrelationName = null;
            string eventHashid = null;
            string hashvalueofparent = null;
            string typeoftoken;
            string[] displaytoken = null;
            string[] DisplayTokenCurrency;
            string[] charsToTrim = { " " };

            // The event attribute holding the group value is named relationship, dot, field, the
            // same form the stylesheet uses for event attributes.
            objectrelationName = xmlnode_GroupBy.SelectSingleNode("RELATIONSHIPNAME").InnerXml + "." + xmlnode_GroupBy.SelectSingleNode("FIELDNAME").InnerXml;
            // The data type selects how the group value is formatted for display in objectname.
            typeoftoken = xmlnode_GroupBy.SelectSingleNode("FIELDDATATYPE").InnerXml;
            // A detached clone keeps the original events both as the loop source and for lookup by
            // id, while ParentNode is emptied and rebuilt.
            tempIDNode = ParentNode.Clone();
            IDnode = tempIDNode.SelectNodes("Event");

            // Clearing ParentNode first means that every event ends up either inside a new or
            // existing group, or back directly under ParentNode.
            ParentNode.InnerXml = "";
            foreach (XmlNode nd_CurrentGroupingInstance in IDnode)
            {
                // Recursion groups the children of an existing group before the group itself is
                // placed, so each new column is applied at the deepest level.
                if (nd_CurrentGroupingInstance.SelectSingleNode("Event") != null)
                {
                    createGroupByHierarchy(xmlnode_GroupBy, nd_CurrentGroupingInstance, PassedItemEventType, PassedParamObjectType, FormatXMLPath, CustomCultureObject, ref FinalDataXML);
                }
                // The group value comes from the event's relationship-dot-field attribute, and the
                // event's id is kept to find its original in the clone.
                eventHashid = ((XmlElement)nd_CurrentGroupingInstance).GetAttribute(objectrelationName);
                hashvalueofparent = ((XmlElement)nd_CurrentGroupingInstance).GetAttribute("id");
                if (nd_CurrentGroupingInstance.Attributes["name"] == null || (nd_CurrentGroupingInstance.Attributes["name"] != null && !nd_CurrentGroupingInstance.Attributes["name"].Equals(eventHashid)))
                {
                    // An existing grouping Event with the same name under ParentNode is reused;
                    // GetXpathValueString quotes the value for the predicate.
                    IDparentNode = ParentNode.SelectSingleNode("Event[@name=" + Welbeza.ALXmlUtil.GetXpathValueString(eventHashid) + "]");
                    if (IDparentNode == null)
                    {
                        if (!String.IsNullOrEmpty(eventHashid))
                        {
                            Ele_NewEvents = FinalDataXML.CreateElement("Event");
                            string strStringForHashCode = eventHashid;
                            // The id hashes the group value together with the parent's
                            // StringForHashCode chain, so the same value under different parents
                            // gets different ids. For example, value X under a parent whose chain
                            // is P hashes "XP".
                            string sAttr = getHashCodeForEvent(ref strStringForHashCode, ParentNode);
                            Ele_NewEvents.SetAttribute("id", sAttr);
                            Ele_NewEvents.SetAttribute("parentid", "");
                            Ele_NewEvents.SetAttribute("StringForHashCode", strStringForHashCode);
                            Ele_NewEvents.SetAttribute("name", eventHashid);
                            Ele_NewEvents.SetAttribute("displaybar", "false");
                            // The type attribute is the calendar ID passed in, the same for every
                            // grouping node of one render.
                            Ele_NewEvents.SetAttribute("type", PassedItemEventType);

                            // objecttype is set only when the grouping column is also the colour
                            // column, so group rows take the colour of their value.
                            if (PassedParamObjectType == objectrelationName)
                            {
                                Ele_NewEvents.SetAttribute("objecttype", eventHashid);
                            }
                            ((XmlElement)nd_CurrentGroupingInstance).SetAttribute("parentid", sAttr);
                            // Formatting mirrors generateDisplayValue: dates reversed into
                            // FormatDateField, floats and currency through the tenant format.
                            // Failures leave the raw value.
                            string StrormatedValue = eventHashid;                            
                            if (!String.IsNullOrEmpty(eventHashid) && typeoftoken != null)
                            {
                                try
                                {
                                    switch (typeoftoken)
                                    {
                                        case "DATETIME":
                                            // A date value is split on '/' and its three parts
                                            // passed in reverse order, as in generateDisplayValue.
                                            displaytoken = eventHashid.Split('/');
                                            StrormatedValue = Welbeza.ALCommon.FormatDateField(FormatXMLPath, displaytoken[2], displaytoken[1], displaytoken[0], CustomCultureObject);
                                            break;
                                        case "FLOAT":
                                            StrormatedValue = Welbeza.ALCommon.FormatFloatField(FormatXMLPath, eventHashid, CustomCultureObject);
                                            break;
                                        case "CURRENCY":
                                            // A currency value of the form prefix, space, amount
                                            // keeps the prefix and formats only the amount; any
                                            // other shape is formatted whole.
                                            DisplayTokenCurrency = eventHashid.Split(charsToTrim, StringSplitOptions.None);
                                            if (DisplayTokenCurrency.Length == 2)
                                            {
                                                StrormatedValue = DisplayTokenCurrency[0] + " " + Welbeza.ALCommon.FormatCurrencyField(FormatXMLPath, DisplayTokenCurrency[1], CustomCultureObject);
                                            }
                                            else
                                            {
                                                StrormatedValue = Welbeza.ALCommon.FormatCurrencyField(FormatXMLPath, eventHashid, CustomCultureObject);
                                            }
                                            break;
                                        default:
                                            StrormatedValue = eventHashid;
                                            break;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            Ele_NewEvents.SetAttribute("objectname", StrormatedValue);
                            
                            // The child is copied into the group as markup rather than moved. Its
                            // parentid was set just before, so the copy carries the group's id.
                            Ele_NewEvents.InnerXml = nd_CurrentGroupingInstance.OuterXml;
                            ParentNode.AppendChild(Ele_NewEvents);
                        }
                        else
                        {
                            // With an empty value the original event is taken from the clone by id
                            // and moved back under ParentNode, with parentid set to ParentNode's
                            // id, which is empty for the top Events node.
                            IDparentNode = tempIDNode.SelectSingleNode("//Event[@id=" + Welbeza.ALXmlUtil.GetXpathValueString(hashvalueofparent) + "]");
                            ((XmlElement)IDparentNode).SetAttribute("parentid", ((XmlElement)ParentNode).GetAttribute("id"));
                            ParentNode.AppendChild(IDparentNode);
                        }
                    }
                    else
                    {
                        // For an existing group the original event is taken from the clone by id
                        // and appended under that group, with parentid set to the group's id.
                        checkIDNode = tempIDNode.SelectSingleNode("//Event[@id=" + Welbeza.ALXmlUtil.GetXpathValueString(hashvalueofparent) + "]");
                        ((XmlElement)checkIDNode).SetAttribute("parentid", ((XmlElement)IDparentNode).GetAttribute("id"));
                        IDparentNode.AppendChild(checkIDNode);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the chart in a one-row table, calling RenderFlexChart when GetOutBoxPath returns
        /// an empty string. It then builds a ChannelFiles element listing the Excel report, if any,
        /// and hands it with the saved data path to Helper.PrepareFileinputXml.
        /// </summary>
        private void RenderContent(ref XmlDocument GraphDataXmlDoc, ref StringBuilder HTML)
        {
            string FileNtfsPath = null;
            string FileHttpPath = null;
            string FileVirtualPath = null;
            string DataXmlNtfsPath = null;
            string msg = null;
            
            StringBuilder PresentationColumn = new StringBuilder(512);
            StringBuilder ActionColumn = new StringBuilder(512);
            List<string> SourceFileNtfsPathList = new List<string>();
            XmlNode msgElement;

            // The channel message is prepared from the search output before any markup is written.
            Helper.PreapareChannelMessage(InvokerChannel, iSearchOutputDoc);

            HTML.Append("<div>");
            HTML.Append("<table cellpadding=\"0\" cellspacing=\"3\" style=\"width: 100%\" >");
            HTML.Append("<tr>");
                 PresentationColumn.Append("<td>");

                    // The folder path comes back through the ref argument and is used below as the
                    // folder where RenderFlexChart saves the data XML.
                    FileNtfsPath = InvokerChannel.MyContextData.Cachemanger.GetOutBoxPath(ref InvokerChannel.MyContextData.InputData.Standardparameters, ref FileVirtualPath);

                    // The chart is rendered only when the returned path is empty. Otherwise the
                    // cell stays empty and DataXmlNtfsPath remains null for the file-input step.
                    if (String.IsNullOrEmpty(FileNtfsPath))
                    {
                        FileHttpPath = InvokerChannel.MyContextData.Cachemanger.DestinationImagePath + "/";
                        // Arguments are positional: FileVirtualPath fills RenderFlexChart's
                        // save-folder parameter, and DestinationImagePath plus "/" fills its
                        // URL-prefix parameter.
                        RenderFlexChart(FileVirtualPath, FileHttpPath, ref GraphDataXmlDoc, ref PresentationColumn, ref SourceFileNtfsPathList, out DataXmlNtfsPath);

                    }
                PresentationColumn.Append("</td>");
            HTML.Append(PresentationColumn.ToString() + ActionColumn);
                HTML.Append("</tr>");
            HTML.Append("</table>");
            HTML.Append("</div>");

            // The element is created even without a report, so PrepareFileinputXml always receives
            // a ChannelFiles node.
            msgElement = GraphDataXmlDoc.CreateElement("ChannelFiles");
            // The report entry is assembled as text; name, path and display name all use the
            // generated file name.
            if (!String.IsNullOrEmpty(str_ExcelReportFileName))
            {
                msg = "<FILESYSTEM>" +
                                            @"
                                            <FILE>
												<NAME>" + str_ExcelReportFileName + @"</NAME>
												<PATH>" + FileVirtualPath + @"\" + str_ExcelReportFileName + @"</PATH>
												<DISPLAYNAME>" + str_ExcelReportFileName + @"</DISPLAYNAME>
											</FILE>
                                        </FILESYSTEM>";
                msgElement.InnerXml = msg;
            }

            // The saved data path and the file list are handed to the channel's file-input
            // handling.
            Helper.PrepareFileinputXml(InvokerChannel, DataXmlNtfsPath, msgElement, iSearchOutputDoc);
        }

        /// <summary>
        /// Saves GraphDataXmlDoc under a new GUID file name in FileNtfsPath and builds a query
        /// string that points the chart at FileVirtualPath plus that name. It adds fiscal data,
        /// sort settings, the Excel download link and quarter data to the document before saving.
        /// It then emits either an embedded SWF object or a DATAXMLPATH element for XML rendition,
        /// and records the data path in ChannelOutputParams.
        /// </summary>
        private void RenderFlexChart(string FileNtfsPath, string FileVirtualPath, ref XmlDocument GraphDataXmlDoc, ref StringBuilder HTML, ref List<string> SourceXmlPathList, out string DataXmlNtfsPath)
        {
            Engines.ALConfiguration objConfigurationEngine;
            Welbeza.ALCommon objCommon = null;

            XmlNode node_XmlNode;
            XmlNode xmlN_DashboardData;
            XmlNode xmlN_DisplayLayout;
            XmlElement ele_DisplayLayout;
            XmlAttribute DisplayLayout_Attrib;

            // Default chart size in pixels. Width and Height attributes override it and are parsed
            // with Convert.ToInt16, so they must fit a 16-bit integer.
            int ChartWidth = 322;
            int ChartHeight = 263;

            // A new GUID per render gives each render its own data file name and chart element ID.
            string UniqueID = Guid.NewGuid().ToString();
            // The URL the chart loads is the URL prefix joined with the GUID file name.
            string DataXmlVirtualPath = FileVirtualPath + UniqueID + ".xml";
            string QueryString = null;
            string ChartType = null;
            string ChartFileName = null;
            string CalendarID = "";
            string FiscalMonthDefinitionXMLPath = null;
            string StringStartFiscalMonth = "FISCALMONTH";
            string StringFiscalMonthConfigName = "STRATEGICPLANNERFISCALMONTH";
            string StrValue = null;
            string StartOfWeek = "Monday";
            string TenantSettingMessage = null;
            bool NewEventsIDsForData = false;
            bool BolMultiEvent = false;
            Welbeza.Localization ObjLocalization;

            objCommon = new Welbeza.ALCommon();

            node_XmlNode = iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout");
            ele_DisplayLayout = (XmlElement)node_XmlNode;
            // The DisplayLayout attributes read below shape both the saved data and the chart
            // query string.
            if (ele_DisplayLayout.HasAttribute("Width"))
            {
                ChartWidth = Convert.ToInt16(ele_DisplayLayout.GetAttribute("Width"));
            }

            if (ele_DisplayLayout.HasAttribute("Height"))
            {
                ChartHeight = Convert.ToInt16(ele_DisplayLayout.GetAttribute("Height"));
            }

            if (ele_DisplayLayout.HasAttribute("ChartType"))
            {
                ChartType = ele_DisplayLayout.GetAttribute("ChartType");
            }

            // ChartFileName overrides the default movie file name in the tenant's Common/Swf
            // folder.
            ChartFileName = "ALCalendar.swf";
            if (ele_DisplayLayout.HasAttribute("ChartFileName"))
            {
                ChartFileName = ele_DisplayLayout.GetAttribute("ChartFileName");
            }
            if (ele_DisplayLayout.HasAttribute("CalendarID"))
            {
                CalendarID = ele_DisplayLayout.GetAttribute("CalendarID");
            }
            // With FiscalMonthXMLPath, the whole fiscal file text is appended to the Calendar root
            // as markup, so it must parse as element content.
            if (ele_DisplayLayout.HasAttribute("FiscalMonthXMLPath"))
            {
                FiscalMonthDefinitionXMLPath = Welbeza.ALCommon.GetSolutionConfigurationXMLPath(InvokerChannel.MyContextData.InputData.Standardparameters.TenantName, "Dashboard", "DashBoardFiscalData");

                if (File.Exists(FiscalMonthDefinitionXMLPath))
                {
                    // Appending through InnerXml re-parses all existing Calendar children along
                    // with the fiscal content.
                    GraphDataXmlDoc.DocumentElement.InnerXml = GraphDataXmlDoc.DocumentElement.InnerXml + File.ReadAllText(FiscalMonthDefinitionXMLPath);
                }
            }

            objConfigurationEngine = new Engines.ALConfiguration(Convert.ToUInt64(m_UserID), m_Language, m_TenantName);

            // The tenant configuration supplies the fiscal start month. The names are passed by
            // reference because the engine call takes them that way.
            objConfigurationEngine.ReadConfiguration(ref StringStartFiscalMonth, ref StringFiscalMonthConfigName, false, ref StrValue);

            // An empty fiscal start month defaults to "1".
            if (string.IsNullOrEmpty(StrValue))
            {
                StrValue = "1";
            }

            // Settings go on Events only when the data has an Events element.
            xmlN_DashboardData = GraphDataXmlDoc.DocumentElement.SelectSingleNode("Events");
            if (xmlN_DashboardData != null)
            {
                ((XmlElement)xmlN_DashboardData).SetAttribute("StartFiscalMonth", StrValue);

                xmlN_DisplayLayout = iConfigurationNode.SelectSingleNode("CONFIGURATION/DisplayLayout");
                if (xmlN_DisplayLayout != null)
                {
                    DisplayLayout_Attrib = xmlN_DisplayLayout.Attributes["CalendarID"];

                    if (DisplayLayout_Attrib != null)
                    {
                        // The activity-type calendar gets custom sorting on the integer
                        // SortOrderValue and shows several events on one line. The task resource
                        // calendar asks the chart for new event IDs.
                        switch (DisplayLayout_Attrib.Value.ToUpper())
                        {
                            case "PLANNERACTIVITYTYPECALENDAR":
                                ((XmlElement)xmlN_DashboardData).SetAttribute("ApplyCustomSortEx", "True");
                                ((XmlElement)xmlN_DashboardData).SetAttribute("SortFieldName", "SortOrderValue");
                                ((XmlElement)xmlN_DashboardData).SetAttribute("SortDataType", "int");
                                ((XmlElement)xmlN_DashboardData).SetAttribute("ShowMultiEventsOnOneLine", "True");
                                BolMultiEvent = true;
                                break;
                            // This flag only changes the NewEventIDsForData value in the query
                            // string.
                            case "WORKBENCHTASKSRESOURCECALENDAR":
                                NewEventsIDsForData = true;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            string HTTPsExcelReportPath = null;
            // The download link is built only when an Excel report was generated in this render.
            if (!String.IsNullOrEmpty(str_ExcelReportFileName))
            {
                XmlNode nd_ChartData = GraphDataXmlDoc.SelectSingleNode("Calendar");
                if (nd_ChartData != null)
                {
                    string FileHttpPath = null;
                    // The outbox lookup is repeated to get the path under which the report file is
                    // reachable.
                    HTTPsExcelReportPath = InvokerChannel.MyContextData.Cachemanger.GetOutBoxPath(ref InvokerChannel.MyContextData.InputData.Standardparameters, ref FileHttpPath);
                    if (!String.IsNullOrEmpty(FileHttpPath))
                    {
                        HTTPsExcelReportPath = FileHttpPath + @"\" + str_ExcelReportFileName;
                        StringBuilder elementValue = new StringBuilder(100);
                        // The download parameters include the session identity and the report
                        // path; the whole string is encrypted with EncryptURL before it goes into
                        // the JavaScript call.
                        elementValue.AppendFormat("SessionID={0}&UserID={1}&TenantName={2}&Language={3}&HTTPPath={4}&DownloadFileName={5}&FilePresent=YES&FromScreen=Dashboard", m_SessionID, m_UserID, m_TenantName, m_Language, HTTPsExcelReportPath, str_DownloadFileName);
            
                        StringBuilder strTemp = new StringBuilder(100);
                        // The link opens the common file download page in a new window with the
                        // encrypted parameter.
                        strTemp.AppendFormat("javascript:OpenNewWindow('../../Common/ASPX/FileDownload.aspx?Param={0}','','')",objCommon.EncryptURL(elementValue.ToString()));
                        ((XmlElement)nd_ChartData).SetAttribute("ExcelReportFilePath", strTemp.ToString());
                    }
                }
            }
            // Quarter definitions from AddDateRangeToEventXML are appended as raw markup just
            // before saving.
            if (!String.IsNullOrEmpty(PeriodwiseQuartersXML))
            {
                GraphDataXmlDoc.DocumentElement.InnerXml += PeriodwiseQuartersXML;
            }

            // The document is saved after every addition above, so the file the chart loads holds
            // the complete data.
            DataXmlNtfsPath = FileNtfsPath + "\\" + UniqueID + ".xml";
            GraphDataXmlDoc.Save(DataXmlNtfsPath);

            // The chart finds its data through the virtual path of the file just saved.
            QueryString = "SourceXmlPath=" + DataXmlVirtualPath;
            
            // ShowMultiEventsOnOneLine is sent explicitly as True or False, mirroring the
            // attribute set for the activity-type calendar.
            if (BolMultiEvent)
            {
                QueryString = QueryString + "&ShowMultiEventsOnOneLine=True";
            }
            else
            {
                QueryString = QueryString + "&ShowMultiEventsOnOneLine=False";
            }
            
            for (int intSourceCount = 0; intSourceCount < SourceXmlPathList.Count; intSourceCount++)
            {
                QueryString = QueryString + "&SourceXmlPath" + intSourceCount + "=" + SourceXmlPathList[intSourceCount];
            }

            // ShowCalendarOnly takes precedence over ShowGanttChartOnly; with neither set, both
            // views are shown.
            if (ele_DisplayLayout.HasAttribute("ShowCalendarOnly") && ele_DisplayLayout.Attributes["ShowCalendarOnly"].Value.ToUpper() == "TRUE")
            {
                QueryString = QueryString + "&ShowCalendar=true&ShowGanttChart=false";
            }
            else 
            if (ele_DisplayLayout.HasAttribute("ShowGanttChartOnly") && ele_DisplayLayout.Attributes["ShowGanttChartOnly"].Value.ToUpper() == "TRUE")
            {
                QueryString = QueryString + "&ShowCalendar=false&ShowGanttChart=true";
            }
            else
            {
                QueryString = QueryString + "&ShowCalendar=true&ShowGanttChart=true";
            }

            // The date set option is disabled only when the attribute is "true" in any case.
            if (ele_DisplayLayout.HasAttribute("DisableDateSetOption") && ele_DisplayLayout.Attributes["DisableDateSetOption"].Value.ToUpper() == "TRUE")
            {
                QueryString = QueryString + "&DisableDateSetOption=true";
            }

            // NewEventIDsForData is always sent, true only for the task resource calendar.
            if (NewEventsIDsForData)
            {
                QueryString = QueryString + "&NewEventIDsForData=true";
            }
            else
            {
                QueryString = QueryString + "&NewEventIDsForData=false";
            }
            // DisplayAllItems is passed through exactly as configured.
            if (ele_DisplayLayout.HasAttribute("DisplayAllItems"))
            {
                QueryString = QueryString + "&DisplayAllItems=" + ele_DisplayLayout.Attributes["DisplayAllItems"].Value;
            }
            string defaultView = null;
                // CALENDARVIEW is honoured only when AdditionalInfo has a Rendition child.
                if (InvokerChannel.AdditionalInfoNode != null && InvokerChannel.AdditionalInfoNode.SelectSingleNode("Rendition") != null)
                {
                    node_XmlNode = InvokerChannel.AdditionalInfoNode.SelectSingleNode("Params/CALENDARVIEW");
                    if (node_XmlNode != null)
                    {
                        defaultView = node_XmlNode.InnerText;
                        // MONTH, WEEK and GANTT become the view names the chart uses; any other
                        // text is passed on unchanged. Without a request value the DefaultView
                        // attribute applies, and otherwise "Month View".
                        switch (defaultView)
                        {
                        case "MONTH":
                            defaultView = "Month View";
                            break;
                        case "WEEK":
                            defaultView = "Week View";
                            break;
                        case "GANTT":
                            defaultView = "Gantt View";
                            break;
                        default:
                            break;
                  }
                    }
                }
                // The configured default view applies only when the request did not choose one.
                if (string.IsNullOrEmpty(defaultView) && ele_DisplayLayout.HasAttribute("DefaultView"))
                {
                            defaultView = ele_DisplayLayout.Attributes["DefaultView"].Value;
                }
                // "Month View" is the last fallback, so DefaultView is always present in the
                // query.
                if (string.IsNullOrEmpty(defaultView))
                {
                    defaultView = "Month View";
                }
                if (!string.IsNullOrEmpty(defaultView))
                {
                    QueryString = QueryString + "&DefaultView=" + defaultView;
                }

            // For monthly calendars the tenant's STARTDAYOFWEEK replaces "Monday", and the value
            // is sent only when the setting lookup returns no message.
            if (ele_DisplayLayout.HasAttribute("ChartType") && ele_DisplayLayout.Attributes.GetNamedItem("ChartType").Value == "MonthlyCalendar")
            {
                TenantSettingMessage = objCommon.GetTenantSetting(m_TenantName, "STARTDAYOFWEEK", ref StartOfWeek);
                if (string.IsNullOrEmpty(TenantSettingMessage))
                {
                    QueryString = QueryString + "&StartOfWeek=" + StartOfWeek;
                }
            }

            // The localisation object supplies the formatting types XML and the current culture
            // string sent to the chart.
            ObjLocalization = new Welbeza.Localization(m_TenantName);
            QueryString = QueryString + "&ChannelCanPersonalize=" + InvokerChannel.ChannelCanPersonalize + "&TenantName=" + m_TenantName;

            // The chart ID matches the id of the div wrapping the object below.
            QueryString = QueryString + "&ChartID=Chart_" + UniqueID;
            QueryString = QueryString + "&ChartFormattingTypesXML=" + ObjLocalization.FormattingTypesXML;
            QueryString = QueryString + "&CurrentCulture=" + ObjLocalization.str_CurrentCulture;
            // The calendar ID is sent in upper case.
            if (!String.IsNullOrEmpty(CalendarID))
            {
                QueryString = QueryString + "&CalendarID=" + CalendarID.ToUpper();
            }

            // Any rendition other than XML gets HTML markup. The XML rendition gets only a
            // DATAXMLPATH element pointing at the data file.
            if (InvokerChannel.ChannelRendition != ChannelBase.ChannelRenditionMode.XML)
            {
                HTML.Append("<div id=\"Chart_" + UniqueID + "\" style=\"width: 100%;height:" + ChartHeight + "px\" >");
                // The object height uses ChartHeight; its width is fixed at 100%.
                HTML.Append("<object type='application/x-shockwave-flash' width= '100%' height='" + ChartHeight + "px' id='" + UniqueID + "' IsCalendarControl='true' ");
                HTML.Append("data='/" + m_TenantName + "/Common/Swf/" + ChartFileName + "' >");
                HTML.Append("<param name=\"bgcolor\" value=\"#FFFFFF\" />");
                HTML.Append("<param name=\"allowScriptAccess\" value=\"samedomain\" />");
                HTML.Append("<param name=\"movie\" value='/" + m_TenantName + "/Common/Swf/" + ChartFileName + "'/>");
                HTML.Append("<param name=\"flashvars\" value=\"" + QueryString + "\" />");
                HTML.Append("<param name=\"allowFullScreen\" value=\"true\" />");
                HTML.Append("<param name=\"wmode\" value=\"opaque\" />");
                HTML.Append("</object>");
                HTML.Append("</div>");
            }
            else
            {
                // Backslashes in the path become forward slashes, and the calendar ID follows the
                // "$AL$IDSEPARATOR$AL$" token so a reader can split the two.
                HTML.Append("<DATAXMLPATH>" + DataXmlVirtualPath.Replace("\\", "/") + "$AL$IDSEPARATOR$AL$" + CalendarID + "</DATAXMLPATH>");
            }
            // The data path is recorded for the channel in both renditions.
            InvokerChannel.ChannelOutputParams.Append(DataXmlVirtualPath);
        }

        /// <summary>
        /// Decides whether the add-activity button may be shown. Complete-access users pass at
        /// once. Otherwise the user passes when they coordinate, created or own at least one
        /// marketing activity. Failing that, a PLAN search covers creator, author and author-group
        /// membership. The method returns false only when that plan search returns non-empty output
        /// without a PLANID.
        /// </summary>
        private bool allowAddActivityButtonOnCalendar()
        {
            Engines.WelbezaSearch objSearch = null;
            StringBuilder XML;
            string SearchOutput = null;
            string groupsAssociated = null;
            // The flag short-circuits both searches.
            if (CompleteAccessUserValue)
                {
                    return true;
                }
                XML = new StringBuilder();
                // MAXRESULTSIZE 1 suffices because only the existence of one matching activity
                // matters; placeholder {2} is the user ID for all three relationship filters.
                XML.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                    <MAXRESULTSIZE>1</MAXRESULTSIZE>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                        <TARGETENTITY>
                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>
                                    <ALIAS>MARKETINGACTIVITYID</ALIAS>
                                </EXPRESSION>
                            </SELECTLIST>
                            <FILTERLIST>
                                <FILTER>
			                    <FILTERID>1</FILTERID>
			                    <EXPRESSION>USERID</EXPRESSION>
			                    <OPERATOR>EQUALTO</OPERATOR>
			                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
			                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                    <RELATIONSHIPNAME>MARKETING_ACTIVITY_COORDINATOR</RELATIONSHIPNAME>
		                    </FILTER>
		                    <FILTER>
			                    <FILTERID>2</FILTERID>
			                    <EXPRESSION>USERID</EXPRESSION>
			                    <OPERATOR>EQUALTO</OPERATOR>
			                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
			                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                    <RELATIONSHIPNAME>MARKETING_ACTIVITY_CREATOR</RELATIONSHIPNAME>
		                    </FILTER>
		                    <FILTER>
			                    <FILTERID>3</FILTERID>
			                    <EXPRESSION>USERID</EXPRESSION>
			                    <OPERATOR>EQUALTO</OPERATOR>
			                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
			                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                    <RELATIONSHIPNAME>MARKETING_ACTIVITY_OWNER</RELATIONSHIPNAME>
		                    </FILTER>
                                <FILTERCOMBINATION>((1)OR(2)OR(3))</FILTERCOMBINATION>
                            </FILTERLIST>
                        </TARGETENTITY>
                  </SEARCH>", m_Language, m_TenantName, m_UserID, m_SessionID);

                objSearch = new Welbeza.Services.Engines.WelbezaSearch();

                objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);
                // The answer is checked as text for a MARKETINGACTIVITYID element; the returned
                // message is not examined.
                if (!string.IsNullOrEmpty(SearchOutput) && SearchOutput.Contains("<MARKETINGACTIVITYID>"))
                {
                    return true;
                }
                else
                {
                    // The plan request is assembled in pieces: header and two filters first, then
                    // the optional group filter with its combination, then the closing tags.
                    XML = new StringBuilder();
                    XML.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>PLAN</TARGETOBJECT>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
		                <MAXRESULTSIZE>1</MAXRESULTSIZE>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                        <TARGETENTITY>
                             <PRIVILEGENAME>READ</PRIVILEGENAME>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>PLANID</FIELDNAME>
                                    <ALIAS>PLANID</ALIAS>
                                </EXPRESSION>
                            </SELECTLIST>
                             <FILTERLIST>
                                <FILTER>
						            <FILTERID>1</FILTERID>
						            <EXPRESSION>USERID</EXPRESSION>
						            <OPERATOR>EQUALTO</OPERATOR>
						            <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
						            <ISCASESENSITIVE>False</ISCASESENSITIVE>
						            <RELATIONSHIPNAME>PLAN_CREATOR</RELATIONSHIPNAME>
					                </FILTER>  
					                <FILTER>
						            <FILTERID>2</FILTERID>
						            <EXPRESSION>USERID</EXPRESSION>
						            <OPERATOR>EQUALTO</OPERATOR>
						            <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
						            <ISCASESENSITIVE>False</ISCASESENSITIVE>
						            <RELATIONSHIPNAME>PLAN_AUTHORS</RELATIONSHIPNAME>
					            </FILTER>", m_Language, m_TenantName, m_UserID, m_SessionID);
                    // The group list comes back as "(id,id,...)" ready for the IN operator, or
                    // null when the user belongs to no group.
                    groupsAssociated = GetAssociatedGroupsForUser(m_UserID, m_Language, m_TenantName, m_SessionID, m_UserID);
                    if (!String.IsNullOrEmpty(groupsAssociated))
                    {
                        // With groups, the third filter on PLAN_AUTHOR_GROUP joins the combination
                        // (1) OR (2) OR (3).
                        XML.AppendFormat(@"<FILTER>
                                            <FILTERID>3</FILTERID>
                                            <EXPRESSION>GROUPID</EXPRESSION>
                                            <OPERATOR>IN</OPERATOR>
                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            <RELATIONSHIPNAME>PLAN_AUTHOR_GROUP</RELATIONSHIPNAME>
				                        </FILTER>
                                        <FILTERCOMBINATION>((1)OR(2)OR(3))</FILTERCOMBINATION>", groupsAssociated);
                    }
                    else
                    {
                        // The literal has no placeholders, so the empty argument array leaves it
                        // unchanged.
                        XML.AppendFormat(@"<FILTERCOMBINATION>((1)OR(2))</FILTERCOMBINATION>", new object[0]);
                    }
                    // The closing tags complete the request started in the header piece.
                    XML.AppendFormat(@"</FILTERLIST></TARGETENTITY></SEARCH>", new object[0]);

                    SearchOutput = null;
                    // The same search object is reused for the second request; SearchOutput is
                    // cleared first so the text check sees only the plan answer.
                    objSearch.GetHierarchialData(XML.ToString(), ref SearchOutput);
                    // Only a non-empty answer that lacks PLANID denies the button.
                    if(!string.IsNullOrEmpty(SearchOutput) && !(SearchOutput.Contains("<PLANID>")))
                    {
                        return false;
                    }
                    return true;
                }
        }

        /// <summary>
        /// Builds an EventsHeirarchy/Events tree in an XDocument copy. Each source Event not yet
        /// placed, whose id is a MARKETINGACTIVITYID in the search output, is placed by
        /// createHierarchy under its plan and ancestor activities. An event already present as a
        /// placeholder gets its attributes merged in and becomes visible. Grouping nodes then get
        /// date ranges. Finally Calendar's inner XML is replaced by the new Events element, so any
        /// other Calendar child produced by the stylesheet is dropped, while attributes of Calendar
        /// remain.
        /// </summary>
        private void generateHierarchyForActivity(string PassedItemEventType, ref XmlDocument GraphDataXmlDoc, XmlDocument xmldoc_SearchOutPut, ref Hashtable ObjectType_OrderMapping)
        {
            // The XDocument is built from a reader over the current document and is edited
            // independently of it.
            XDocument newEventsDocument = XDocument.Load(new XmlNodeReader(GraphDataXmlDoc));
            XElement XEle_NewEvents = newEventsDocument.Element("Calendar");
            XmlNode xmlnode_CalendarTag = GraphDataXmlDoc.DocumentElement;
            XElement XEle_NewEventsNode = XEle_NewEvents.Element("Events");
            XmlNode xmlnode_SearchOutPutNode;
            string str_CurrentEventID = null;
            IEnumerable<XElement> descendant;
            IEnumerable<XElement> descendantParent;
            XElement tempEvent;
            XmlReader hierarchyReader;
            // The wrapper element exists only so its inner XML, the new Events element, can be
            // read out at the end.
            XElement XEle_NewEvent_Hierarchy = new XElement("EventsHeirarchy");
            XElement XEle_FinalEvents = new XElement("Events");
            // The new Events copies the original's attributes, such as Start, End and AddDataCall,
            // so the range settings survive the rebuild.
            XEle_FinalEvents.ReplaceAttributes(XEle_NewEventsNode.Attributes());
            XEle_NewEvent_Hierarchy.Add(XEle_FinalEvents);
            XEle_NewEvents.Add(XEle_NewEvent_Hierarchy);
            // Source events are processed in document order; placeholders made for ancestors are
            // completed when those ancestors' own events arrive later.
            foreach (XElement XEle_SourceEventNode in XEle_NewEventsNode.Elements("Event"))
            {
                str_CurrentEventID = XEle_SourceEventNode.Attribute("id").Value;
                // The event id is inserted unquoted, so it is compared as an XPath number and must
                // be numeric.
                xmlnode_SearchOutPutNode = xmldoc_SearchOutPut.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY[MARKETINGACTIVITYID/text()=" + str_CurrentEventID + "]");
                descendant = XEle_FinalEvents.Descendants("Event");
                // The query is deferred; each Count() call re-evaluates it against the tree as it
                // stands at that moment.
                descendantParent = from Event in descendant
                                   where (string)Event.Attribute("id") == str_CurrentEventID
                                   select Event;
                // Events without a matching activity in the search output, and not already placed,
                // are left out of the new tree.
                if (descendantParent.Count() == 0 && (xmlnode_SearchOutPutNode != null))
                {
                    createHierarchy(PassedItemEventType, XEle_FinalEvents, xmlnode_SearchOutPutNode, XEle_SourceEventNode, ref ObjectType_OrderMapping);
                }
                else if (descendantParent.Count() > 0)
                {
                    // The first matching node is taken; ids are expected to be unique in the tree.
                    tempEvent = descendantParent.ElementAt(0);
                    if (tempEvent.Attribute("displaybar") != null && tempEvent.Attribute("displaybar").Value.Equals("False", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Placeholder attributes are first copied onto the source, overwriting
                        // same-named ones, and the placeholder then takes every source attribute
                        // while keeping its children. A placeholder objectname "Leaf" therefore
                        // wins over a source objectname "Raw".
                        foreach (XAttribute xattr_Attribute in tempEvent.Attributes())
                        {
                            XEle_SourceEventNode.SetAttributeValue(xattr_Attribute.Name, xattr_Attribute.Value);
                        }
                        // After the swap the placeholder node carries the source's data and stays
                        // in its place in the tree.
                        tempEvent.ReplaceAttributes(XEle_SourceEventNode.Attributes());
                        XAttribute xattr_ObjectType = XEle_SourceEventNode.Attribute("objecttype");
                        // With no mapping, no SortOrderValue is set; otherwise an unknown
                        // objecttype falls back to "DefaultOrder".
                        if (ObjectType_OrderMapping != null)
                        {
                            if ((xattr_ObjectType != null) && ObjectType_OrderMapping.ContainsKey(xattr_ObjectType.Value))
                            {
                                tempEvent.SetAttributeValue("SortOrderValue", ObjectType_OrderMapping[xattr_ObjectType.Value].ToString());
                            }
                            else
                            {
                                tempEvent.SetAttributeValue("SortOrderValue", ObjectType_OrderMapping["DefaultOrder"].ToString());
                            }
                        }
                        // Marking the placeholder visible stops it from being merged a second
                        // time.
                        tempEvent.SetAttributeValue("displaybar", "true");
                    }
                }
            }

            // EventCount counts every Event in the new tree, plan and placeholder nodes included.
            descendant = XEle_FinalEvents.Descendants("Event");
            ((XmlElement)xmlnode_CalendarTag).SetAttribute("EventCount", descendant.Count().ToString());

            foreach (XElement XEle_Event in descendant)
            {
                // Only nodes with children and no startdate of their own receive a computed range.
                if (XEle_Event.HasElements && XEle_Event.Attribute("startdate")==null)
                {
                    descendantParent = XEle_Event.Descendants("Event");
                    // The same yyyyMMdd integer comparison as in the group-by step, starting from
                    // 99999999 and 0.
                    int intStartdate = 99999999;
                    int intEnddate = 0;
                    string Startdate;
                    string Enddate;
                    foreach (XElement XEle_ChildDesendant in descendantParent)
                    {
                        XAttribute _Startdate = XEle_ChildDesendant.Attribute("startdate");
                        XAttribute _Enddate = XEle_ChildDesendant.Attribute("enddate");
                        if (_Startdate != null && _Enddate != null)
                        {
                            Startdate = _Startdate.Value.Replace("/", "");
                            Enddate = _Enddate.Value.Replace("/", "");
                            if (intStartdate > Convert.ToInt32(Startdate))
                            {
                                intStartdate = Convert.ToInt32(Startdate);
                            }
                            if (intEnddate < Convert.ToInt32(Enddate))
                            {
                                intEnddate = Convert.ToInt32(Enddate);
                            }
                        }
                    }
                    // Slashes at positions 4 and 7 restore yyyy/MM/dd.
                    Startdate = intStartdate.ToString().Insert(4, "/").Insert(7, "/");
                    Enddate = intEnddate.ToString().Insert(4, "/").Insert(7, "/");
                    XEle_Event.SetAttributeValue("startdate", Startdate);
                    XEle_Event.SetAttributeValue("enddate", Enddate);
                }
            }
            // A reader positioned on the wrapper yields the Events element markup through
            // ReadInnerXml.
            hierarchyReader = XEle_NewEvent_Hierarchy.CreateReader();
            hierarchyReader.MoveToContent();

            // Replacing the inner XML of Calendar leaves the new Events as its only child.
            GraphDataXmlDoc.SelectSingleNode("Calendar").InnerXml = hierarchyReader.ReadInnerXml();
        }

        /// <summary>
        /// Places one activity event in the tree. It joins ACTIVITYPATH, the path separator and
        /// NAME, and splits the result into segments, segment 0 being the plan level. It finds or
        /// creates a plan Event (id PLANID, displaybar false) under Events. If the activity is not
        /// yet in the tree, a level-1 activity goes straight under the plan. Deeper activities walk
        /// their MARKETINGACTIVITY_HIERARCHY ancestors from the top down, reusing or creating
        /// Events by id, and the source event is attached where the level count reaches 0.
        /// </summary>
        private void createHierarchy(string PassedItemEventType, XElement XEle_NewEventsNode, XmlNode xmlnode_SearchOutPutNode, XElement XEle_SourceEventNode, ref Hashtable ObjectType_OrderMapping)
        {
            XElement XEle_MA;
            XElement XEle_CurrentNode = null;
            XPathNavigator parentXPathNav;
            XPathNavigator navXPath;
            string sourceActivityName;
            int intChildLevel;
            string[] arr_CurrentActivityPath;
            int ChildParentLevel = 1, IndexofPathcount = 0;
            string tempPath = null, strpath = null, FragXml = null, str_MAID;
            XmlNode xmlnode_SearchOutPutParentNode;
            int I, intChildPath = 0;
            IEnumerable<XElement> descendant;
            bool eventFlag;
            XAttribute xAttribute_objecttype;

            // The separator is read once from SearchTarget and cached for later activities.
            if (String.IsNullOrEmpty(ActivityPathSep))
            {
                ActivityPathSep = iConfigurationNode.SelectSingleNode("CONFIGURATION/SearchTarget").Attributes["PathSeparator"].Value;
            }

            // For example, path "P>>A", name "B" and separator ">>" give "P>>A>>B", segments P, A
            // and B, with ACTIVITYLEVEL 2.
            sourceActivityName = XEle_SourceEventNode.Attribute("MARKETINGACTIVITY.ACTIVITYPATH").Value + ActivityPathSep +
                                        XEle_SourceEventNode.Attribute("MARKETINGACTIVITY.NAME").Value;          
            // ACTIVITYLEVEL must be an integer; it sets how many ancestor steps are walked.
            intChildLevel = Convert.ToInt32(XEle_SourceEventNode.Attribute("MARKETINGACTIVITY.ACTIVITYLEVEL").Value);
            // Empty segments are dropped, so a leading or doubled separator does not shift segment
            // positions.
            arr_CurrentActivityPath = sourceActivityName.Split(new string[] { ActivityPathSep }, StringSplitOptions.RemoveEmptyEntries);

            navXPath = xmlnode_SearchOutPutNode.CreateNavigator();
            
            // The plan is found through either of two relationship names, PLAN_MARKETINGACTIVITIES
            // first.
            parentXPathNav = navXPath.SelectSingleNode("PLAN_MARKETINGACTIVITIES/PLAN/PLANID");
            if (parentXPathNav == null)
            {
                parentXPathNav = navXPath.SelectSingleNode("MARKETING_ACTIVITIES_FOR_PLAN/PLAN/PLANID");
            }
            // When neither relationship leads to a plan, no plan node is made and the activity has
            // no starting node to attach to.
            if (parentXPathNav != null)
            {
                string str_PlanID = parentXPathNav.Value;
                
                IEnumerable<XElement> xels_planEvent = from Event in XEle_NewEventsNode.Elements("Event")
                             where (string)Event.Attribute("id") == str_PlanID
                             select Event;
                // Plans are matched by id among direct children of Events only.
                if (xels_planEvent.Count() == 0)
                {
                    XElement XEle_PlanNode = new XElement("Event", new XAttribute("id", str_PlanID), new XAttribute("name", arr_CurrentActivityPath[0]), new XAttribute("objectname", arr_CurrentActivityPath[0]), new XAttribute("displaybar", "false"), new XAttribute("type", PassedItemEventType));
                    if (ObjectType_OrderMapping != null)
                    {
                        // Plan nodes sort at the default order.
                        XEle_PlanNode.SetAttributeValue("SortOrderValue", ObjectType_OrderMapping["DefaultOrder"].ToString());
                    }
                    XEle_NewEventsNode.Add(XEle_PlanNode);
                    XEle_CurrentNode = XEle_PlanNode;
                }
                else
                {
                    // An existing plan node is reused, so activities of one plan share one parent.
                    XEle_CurrentNode = xels_planEvent.ElementAt(0);
                }
            }

            // The search position starts at the first separator, and the objectname index starts
            // at 1, so the plan segment is not reused as an activity name.
            intChildPath = sourceActivityName.IndexOf(ActivityPathSep, intChildPath);
            IndexofPathcount = IndexofPathcount + 1;
           
             // An activity already in the tree, matched by MARKETINGACTIVITYID at any depth, is
             // not placed again.
             descendant = from xelEvents in XEle_NewEventsNode.Descendants("Event")
                         where (string)xelEvents.Attribute("MARKETINGACTIVITY.MARKETINGACTIVITYID") == XEle_SourceEventNode.Attribute("MARKETINGACTIVITY.MARKETINGACTIVITYID").Value
                         select xelEvents;
            // Only a missing activity is inserted; an existing one keeps its place.
            if (descendant.Count() == 0)
            {

                // Level 1 activities attach straight under the plan in the else branch; deeper
                // ones walk their ancestors first.
                if (intChildLevel > 1)
                {
                    // Each pass adds one MARKETINGACTIVITY_HIERARCHY/MARKETINGACTIVITY step. Level
                    // 3 builds two steps joined by "/", which reach the top-level ancestor in the
                    // search output.
                    for (I = 0; I < intChildLevel - 1; I++)
                    {
                        strpath = strpath + tempPath + "MARKETINGACTIVITY_HIERARCHY/MARKETINGACTIVITY";
                        if (String.IsNullOrEmpty(tempPath))
                            tempPath = "/";
                        ChildParentLevel = ChildParentLevel + 1;

                    }
                    // Starting from the most distant ancestor, the walk moves two nodes up per
                    // step toward the activity itself, and stops at the first node not named
                    // MARKETINGACTIVITY.
                    xmlnode_SearchOutPutParentNode = xmlnode_SearchOutPutNode.SelectSingleNode(strpath);
                    // In the example at level 2, the first step handles ancestor A and the second
                    // the activity B, where the level count reaches 0.
                    for (; xmlnode_SearchOutPutParentNode.Name == "MARKETINGACTIVITY"; xmlnode_SearchOutPutParentNode = xmlnode_SearchOutPutParentNode.ParentNode.ParentNode)
                    {
                        intChildLevel = intChildLevel - 1;

                        // Each step advances to the next separator. In the example, "P>>A" names
                        // the ancestor node and the full "P>>A>>B" names the activity.
                        intChildPath = sourceActivityName.IndexOf(ActivityPathSep, intChildPath + 1);
                        if (intChildPath == -1)
                        {
                            FragXml = sourceActivityName;
                        }
                        else
                        {
                            FragXml = sourceActivityName.Substring(0, intChildPath);
                        }

                        eventFlag = false;
                        // The ancestor's MARKETINGACTIVITYID becomes the id used to find or create
                        // its node.
                        str_MAID = xmlnode_SearchOutPutParentNode.SelectSingleNode("MARKETINGACTIVITYID").InnerText;
                        descendant = XEle_NewEventsNode.Descendants("Event");
                        descendant = from Event in descendant
                                     where (string)Event.Attribute("id") == str_MAID
                                     select Event;
                        // A new node is added only when no Event with that id exists anywhere in
                        // the tree.
                        if (descendant.Count() == 0)
                        {
                            // A level count of 0 means this step is the activity itself, so the
                            // source event is attached and its sort order set.
                            if (intChildLevel == 0)
                            {
                                XEle_MA = XEle_SourceEventNode;
                                eventFlag = true;
                                xAttribute_objecttype = XEle_MA.Attribute("objecttype");
                                if (ObjectType_OrderMapping != null)
                                {
                                    if (xAttribute_objecttype != null && ObjectType_OrderMapping.ContainsKey(xAttribute_objecttype.Value))
                                    {
                                        XEle_MA.SetAttributeValue("SortOrderValue", ObjectType_OrderMapping[xAttribute_objecttype.Value].ToString());
                                    }
                                    else
                                    {
                                        XEle_MA.SetAttributeValue("SortOrderValue", ObjectType_OrderMapping["DefaultOrder"].ToString());
                                    }
                                }
                            }
                            else
                            {
                                // An intermediate ancestor gets a placeholder Event with only id
                                // and default sort order. generateHierarchyForActivity completes
                                // it if the ancestor's own event appears later.
                                XEle_MA = new XElement("Event");
                                XEle_MA.SetAttributeValue("id", str_MAID);
                                if (ObjectType_OrderMapping != null)
                                {
                                    XEle_MA.SetAttributeValue("SortOrderValue", ObjectType_OrderMapping["DefaultOrder"].ToString());
                                }
                            }
                            if (eventFlag)
                            {
                                XEle_MA.SetAttributeValue("displaybar", "true");
                            }
                            else
                            {
                                XEle_MA.SetAttributeValue("displaybar", "false");
                            }
                            // The source is marked visible even when only a placeholder is added
                            // at this step.
                            XEle_SourceEventNode.SetAttributeValue("displaybar", "true");
                            XEle_MA.SetAttributeValue("type", PassedItemEventType);
                            XEle_MA.SetAttributeValue("name", FragXml);
                            // objectname is the path segment for this depth: A for the ancestor
                            // and B for the activity in the example.
                            XEle_MA.SetAttributeValue("objectname", arr_CurrentActivityPath[IndexofPathcount]);
                            XEle_CurrentNode.Add(XEle_MA);
                            XEle_CurrentNode = XEle_MA;
                        }
                        else
                        {
                            // An existing node is reused and its objectname refreshed from this
                            // path.
                            XEle_CurrentNode = descendant.ElementAt(0);
                            XEle_CurrentNode.SetAttributeValue("objectname", arr_CurrentActivityPath[IndexofPathcount]);
                        }
                       
                        // Both counters advance so the next step reads the next segment.
                        ChildParentLevel = ChildParentLevel - 1;
                        IndexofPathcount = IndexofPathcount + 1;
                    }

                }
                else
                {

                    // A level-1 activity is attached as is under the plan node.
                    XEle_MA = XEle_SourceEventNode;
                    eventFlag = true;
                    xAttribute_objecttype = XEle_MA.Attribute("objecttype");
                    if (ObjectType_OrderMapping != null)
                    {
                        if (xAttribute_objecttype != null && ObjectType_OrderMapping.ContainsKey(xAttribute_objecttype.Value))
                        {
                            XEle_MA.SetAttributeValue("SortOrderValue", ObjectType_OrderMapping[xAttribute_objecttype.Value].ToString());
                        }
                        else
                        {
                            XEle_MA.SetAttributeValue("SortOrderValue", ObjectType_OrderMapping["DefaultOrder"].ToString());
                        }
                    }

                    if (eventFlag)
                    {
                        XEle_MA.SetAttributeValue("displaybar", "true");
                    }
                    else
                    {
                        XEle_MA.SetAttributeValue("displaybar", "false");
                    }
                    XEle_MA.SetAttributeValue("type", PassedItemEventType);
                    // A level-1 event is named by segment 0, the plan segment, while objectname
                    // takes segment 1.
                    XEle_MA.SetAttributeValue("name", arr_CurrentActivityPath[0]);
                    XEle_MA.SetAttributeValue("objectname", arr_CurrentActivityPath[IndexofPathcount]);
                    XEle_CurrentNode.Add(XEle_MA);
                    XEle_CurrentNode = XEle_MA;
                }
            }
        }       

        /// <summary>
        /// Builds a grouping node's id. The parent's StringForHashCode, if any, is appended to the
        /// ref string, which the caller stores on the new node. SHA-1 is computed over the ASCII
        /// bytes of that string and the 20-byte digest is returned as 28 Base64 characters. Equal
        /// strings under equal parents therefore always yield equal ids.
        /// </summary>
        private string getHashCodeForEvent(ref string str_StringForHashCode, XmlNode xmlnode_ParentNode)
        {
            string str_Hash = null;
            SHA1 crypt = null;
            ASCIIEncoding objASCii = null;
            byte[] dataToHash = null;

            // The top Events node has no StringForHashCode, so first-level groups hash their value
            // alone.
            if (xmlnode_ParentNode.Attributes != null && xmlnode_ParentNode.Attributes["StringForHashCode"] != null)
            {
                str_StringForHashCode = str_StringForHashCode + xmlnode_ParentNode.Attributes["StringForHashCode"].Value;
            }

            // A new SHA1 instance is created for each call, so no hashing state is shared between
            // calls.
            crypt = SHA1.Create();
            objASCii = new ASCIIEncoding();
            // Characters outside ASCII are replaced by the encoder before hashing.
            dataToHash = objASCii.GetBytes(str_StringForHashCode);

            crypt.ComputeHash(dataToHash);
            // The digest is read from crypt.Hash, which ComputeHash fills, and turned into the
            // Base64 text used as the id.
            str_Hash = Convert.ToBase64String(crypt.Hash);
            return str_Hash;
        }
    }
}
