/*
 * Builds the XML and HTML fragments behind the Strategic Planner forecast grid and the read-only
 * ATS breakup popup. The two GetNameHierarchyStatusKey overloads fill the shared dicStatusKey
 * dictionary, mapping named hierarchy value names to display text ids, and GetActivityStatusValues
 * reads that dictionary right after filling it. PrepareSearchXML groups forecast rows by named
 * hierarchy value into one element per period, using GetColumnName for the column names.
 * UpdateForecastGridInputXML transforms the dataset file into a session temp file named after the
 * sandbox, and UpdateForecastGridInputForCSS must run after it because it reloads and rewrites
 * that same file. GetReadonlyATSInfo runs an activity search and passes the result to
 * PrepareATSDisplayPopup, which renders the table.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Threading;
using System.Globalization;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.CustomControls.HelperClasses;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// Helper for Strategic Planner
    /// </summary>
    public partial class StrategicPlanner_Helper : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        /// <summary>
        /// GetNameHierarchyStatusKey
        /// </summary>
        /// <param name="xdoc_FormXML"></param>
        /// <returns></returns>
        private bool GetNameHierarchyStatusKey(XmlDocument xdoc_FormXML)
        {
            // Becomes true once any value with a non-empty DISPLAYTEXTID is seen, even when its
            // NAME was already in dicStatusKey. It stays false for a null document or when no
            // value qualifies.
            bool bReturn = false;
            if (xdoc_FormXML != null)
            {
                // Each NAMEDHIERARCHYVALUE is expected to carry both a DISPLAYTEXTID and a NAME
                // child, because their InnerXml is read straight off SelectSingleNode.
                XmlNodeList xnlst_NHRLst = xdoc_FormXML.SelectNodes("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");
                foreach (XmlNode xn_NHValue in xnlst_NHRLst)
                {
                    if (!string.IsNullOrEmpty(xn_NHValue.SelectSingleNode("DISPLAYTEXTID").InnerXml))
                    {
                        // The first NAME seen keeps its display text id and later duplicates are
                        // ignored. dicStatusKey is a field, so entries build up across calls and
                        // across both overloads.
                        if (!dicStatusKey.ContainsKey(xn_NHValue.SelectSingleNode("NAME").InnerXml))
                        {
                            dicStatusKey.Add(xn_NHValue.SelectSingleNode("NAME").InnerXml, xn_NHValue.SelectSingleNode("DISPLAYTEXTID").InnerXml);
                        }
                        bReturn = true;
                    }
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Fetches the values of one named hierarchy through NHFacade and applies the same rules as
        /// the XmlDocument overload, reading through an XPathNavigator instead. A null or empty id
        /// returns false without calling the facade.
        /// </summary>
        private bool GetNameHierarchyStatusKey(string NamedHierarchyID)
        {
            string strXMLResult = null;
            bool bReturn = false;

            strXMLResult = "";

            if (!string.IsNullOrEmpty(NamedHierarchyID))
            {
                NHFacade objNHFacade = new NHFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                // The facade returns its XML through the ref string, which was set to empty just
                // before the call.
                objNHFacade.GetNamedHierarchyValues(NamedHierarchyID, true, ref strXMLResult);

                if (strXMLResult != null)
                {
                    XPathDocument xpDoc = new XPathDocument(new StringReader(strXMLResult));
                    XPathNavigator xp_Nav = xpDoc.CreateNavigator();

                    XPathNodeIterator xpNI_NHValues = null;
                    xpNI_NHValues = xp_Nav.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");
                    while (xpNI_NHValues.MoveNext())
                    {
                        // Values with an empty DISPLAYTEXTID are skipped and add nothing to
                        // dicStatusKey.
                        if (!string.IsNullOrEmpty(xpNI_NHValues.Current.SelectSingleNode("DISPLAYTEXTID").Value))
                        {
                            // As in the other overload, the first NAME wins, so a name loaded by
                            // an earlier call keeps its earlier display text id.
                            if (!dicStatusKey.ContainsKey(xpNI_NHValues.Current.SelectSingleNode("NAME").Value))
                            {
                                dicStatusKey.Add(xpNI_NHValues.Current.SelectSingleNode("NAME").Value, xpNI_NHValues.Current.SelectSingleNode("DISPLAYTEXTID").Value);
                            }
                            bReturn = true;
                        }
                    }
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Builds the link placed in a notification mail. It is a default.aspx entry URL whose
        /// query names the planner page to open, and it carries the activity id and level in the
        /// Param value produced by ALCommon.Encrypt.
        /// </summary>
        private string GetEmailROPageUrl(string NotificationType, string str_ActivityId, string str_ActivityLevel)
        {
            StringBuilder sbrQueryStringValue = null;
            StringBuilder sbrMailQueryStringValue = null;
            StringBuilder sbrUrl = null;
            StringBuilder sbrEmailUrl = null;
            string Mode = "EMAIL";
            string Charset = null;
            string InternetAddress = null;
            // This page is used for any notification type other than the four listed below, and
            // those four all switch to the read-only activity details page. NotificationType must
            // not be null because ToUpper is called on it. The upper-casing makes the match
            // case-insensitive.
            string SolutionPageName = "Planner_BudgetDetails.aspx";
            Charset = ALCommon.GetCommunicationProtocol();
            InternetAddress = ALCommon.GetInternetAddress();

            switch (NotificationType.ToUpper())
            {
                case "ACTIVITYCOORDINATOR":
                    SolutionPageName = "Planner_ROActivityDetails.aspx";
                    break;
                case "BUDGETMANAGER":
                    SolutionPageName = "Planner_ROActivityDetails.aspx";
                    break;
                case "ACTIVITYOWNER":
                    SolutionPageName = "Planner_ROActivityDetails.aspx";
                    break;
                case "READERS":
                    SolutionPageName = "Planner_ROActivityDetails.aspx";
                    break;
            }

            sbrUrl = new StringBuilder(200);

            // The page URL takes the shape
            // {protocol}{address}/{tenant}/StrategicPlanner/ASPX/{page}. The protocol and address
            // come from ALCommon.
            sbrUrl.AppendFormat("{0}{1}/{2}/{3}/ASPX/{4}", Charset, InternetAddress, TenantName, "StrategicPlanner", SolutionPageName);

            sbrQueryStringValue = new StringBuilder(200);

            // The activity id and level are joined into one query string, and the whole string is
            // passed through ALCommon.Encrypt below. They therefore reach the outer URL only in
            // that processed form.
            sbrQueryStringValue.AppendFormat("ACTIVITYID={0}&ACTIVITYLEVEL={1}&Mode=EMAIL", str_ActivityId, str_ActivityLevel);

            sbrMailQueryStringValue = new StringBuilder(200);
            // SolutionPage embeds the full page URL built above as is. Param carries the processed
            // activity query string.
            sbrMailQueryStringValue.AppendFormat("Language={0}&Mode={1}&SolutionPage={2}&Param={3}", CurrentLanguage, Mode, sbrUrl, ALCommon.Encrypt(sbrQueryStringValue.ToString()));

            sbrEmailUrl = new StringBuilder(200);
            sbrEmailUrl.AppendFormat("{0}{1}/{2}/default.aspx?{3}", Charset, InternetAddress, TenantName, sbrMailQueryStringValue.ToString());
            // Every ampersand in the finished URL becomes %26, including the separators of the
            // outer query and any ampersand inside the Param value. For example,
            // "Language=en&Mode=EMAIL" becomes "Language=en%26Mode=EMAIL".
            sbrEmailUrl = sbrEmailUrl.Replace("&", "%26");

            return sbrEmailUrl.ToString();
        }

        /// <summary>
        /// Method that prepare the searching xml related to Forecast data
        /// </summary>
        /// <param name="PlanNav">Plan information in XML format</param>
        /// <param name="ForecastSearchXML">Returns the xml which contains the Forecast search information</param>
        /// <param name="ForecastFor">For which the forecast will be done</param>
        public void PrepareSearchXML(System.Xml.XPath.XPathNavigator PlanNav, ref string ForecastSearchXML, string ForecastFor)
        {
            // The output takes the shape SEARCHOUTPUTXML/FORECASTCOLLECTION/FORECAST. Each
            // FORECAST holds a FORECASTVALUE, one element per period such as QUARTER1 or MONTH3,
            // an optional TOTAL and a FORECASTID.
            StringBuilder sbrPlan_ForecastXML = null;
            StringBuilder sbrPlan_ForecastColumnLstdForGrp = null;
            StringBuilder tempFCSb = null;
            XPathNavigator PlanForecastNav = null;
            XPathNodeIterator PlanForecastNI = null;
            XPathNodeIterator FNI = null;
            XPathNavigator FN = null;
            XPathNavigator FTNav = null;
            string ColKey = null;
            string ForecastPath = null;
            string AmountForecastTotalPath = null;
            string NHFilter = null;
            string NHValueEncoded = null;

            // Sequential, 1-based id given to each distinct forecast value in the order it is
            // first met.
            int fc = 0;

            // Any exception in this block is discarded by the empty catch. The assignment at the
            // end is then skipped, so ForecastSearchXML keeps the value the caller passed in.
            try
            {
                tempFCSb = new StringBuilder();
                sbrPlan_ForecastXML = new StringBuilder();
                sbrPlan_ForecastColumnLstdForGrp = new StringBuilder();
                sbrPlan_ForecastXML.Append("<SEARCHOUTPUTXML><FORECASTCOLLECTION>");

                // PLAN reads the plan forecast nodes, while CAMPAIGN and ACTIVITY share the
                // marketing activity paths. Any other value leaves both paths null.
                switch (ForecastFor)
                {
                    case "PLAN":
                        ForecastPath = "//PLANCOLLECTION/PLAN/PLAN_FORECAST";
                        AmountForecastTotalPath = "//PLANCOLLECTION/PLAN/PLAN_FORECASTTOTAL/FORECASTTOTALINFO";
                        break;
                    case "CAMPAIGN":
                    case "ACTIVITY":
                        ForecastPath = "//MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/MARKETINGACTIVITY_FORECAST";
                        AmountForecastTotalPath = "//MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/MARKETINGACTIVITY_FORECASTTOTAL/FORECASTTOTALINFO";
                        break;
                }

                //Get the Plan_Forecast node for the loop
                PlanForecastNav = PlanNav.SelectSingleNode(ForecastPath);
                // Because of the leading // only the first matching forecast node in the document
                // is used. When none is found, the result is just the empty wrapper elements.
                if (PlanForecastNav != null)
                {
                    //Iterate through the Forecast information
                    PlanForecastNI = PlanForecastNav.Select("FORECASTINFORMATION/NHVALUE");
                    // There is one NHVALUE per FORECASTINFORMATION row, that is, per period, so
                    // the same value repeats. The check below handles each value only on its first
                    // occurrence.
                    while (PlanForecastNI.MoveNext())
                    {
                        // NHFilter is the value turned into an XPath literal by ALXmlUtil so it
                        // can go inside the predicates below. NHValueEncoded is the form written
                        // to the output and used as the duplicate key.
                        NHFilter = ALXmlUtil.GetXpathValueString(PlanForecastNI.Current.Value);
                        NHValueEncoded = ALSpecialCharHandling.TrimAndReplaceSpecialChars(PlanForecastNI.Current.Value);
                        //Perform this forecast value is not already added
                        if (!sbrPlan_ForecastColumnLstdForGrp.ToString().Contains("$AL$" + NHValueEncoded + "$AL$"))
                        {
                            fc++;
                            // The list of period columns already written is reset for each
                            // forecast value, so duplicate checks on periods stay within one
                            // group.
                            tempFCSb.Remove(0, tempFCSb.Length);

                            sbrPlan_ForecastXML.Append("<FORECAST>");
                            // Get all information for this forecast
                            FNI = PlanForecastNav.Select("FORECASTINFORMATION[NHVALUE=" + NHFilter + "]");
                            sbrPlan_ForecastXML.AppendFormat("<FORECASTVALUE>{0}</FORECASTVALUE>", NHValueEncoded);
                            while (FNI.MoveNext())
                            {
                                // GetColumnName maps Q1 to QUARTER1 and M3 to MONTH3. Any other
                                // period text passes through and is used directly as the element
                                // name.
                                ColKey = GetColumnName(FNI.Current.SelectSingleNode("PERIOD").InnerXml);
                                //Perform this for forecast for each period is not already added
                                if (!tempFCSb.ToString().Contains("$" + ColKey + "$") && !string.IsNullOrEmpty(ColKey))
                                {
                                    FN = FNI.Current.SelectSingleNode("AMOUNT/AMOUNT");
                                    if (FN != null)
                                    {
                                        sbrPlan_ForecastXML.AppendFormat("<{0}>{1}</{0}>", ColKey, FN.InnerXml);
                                    }
                                    //Add this field to sb string to check repetation
                                    tempFCSb.AppendFormat("${0}$", ColKey);
                                }
                            }

                            // At last the value for the total for the forecast
                            FTNav = PlanNav.SelectSingleNode(AmountForecastTotalPath + "[NHVALUE=" + NHFilter + "]");
                            if (FTNav != null)
                            {
                                FN = FTNav.SelectSingleNode("TOTALFORECASTED/AMOUNT");
                                if (FN != null)
                                {
                                    sbrPlan_ForecastXML.AppendFormat("<TOTAL>{0}</TOTAL>", FN.InnerXml);
                                }
                            }
                            // For values met in the order A, B, A, C, the groups get ids 1 for A,
                            // 2 for B and 3 for C. The second A is skipped because it was already
                            // listed.
                            sbrPlan_ForecastXML.AppendFormat("<FORECASTID>{0}</FORECASTID>", fc.ToString());

                            sbrPlan_ForecastXML.Append("</FORECAST>");
                            //Add the Forecast NV Value to avoid duplication
                            sbrPlan_ForecastColumnLstdForGrp.AppendFormat("$AL${0}$AL$", NHValueEncoded);
                            
                        }
                    }
                }

                sbrPlan_ForecastXML.Append("</FORECASTCOLLECTION></SEARCHOUTPUTXML>");
                ForecastSearchXML = sbrPlan_ForecastXML.ToString();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Method that parse the passed string to return the hard-coded column name  
        /// </summary>
        /// <param name="ForecastPeriod"></param>
        /// <returns></returns>
        public string GetColumnName(string ForecastPeriod)
        {
            // The match is exact and case-sensitive, so "q1" comes back as "q1". A null period
            // falls through to the default and returns null.
            switch (ForecastPeriod)
            {
                case "Q1":
                    return "QUARTER1";
                case "Q2":
                    return "QUARTER2";
                case "Q3":
                    return "QUARTER3";
                case "Q4":
                    return "QUARTER4";
                case "M1":
                    return "MONTH1";
                case "M2":
                    return "MONTH2";
                case "M3":
                    return "MONTH3";
                case "M4":
                    return "MONTH4";
                case "M5":
                    return "MONTH5";
                case "M6":
                    return "MONTH6";
                case "M7":
                    return "MONTH7";
                case "M8":
                    return "MONTH8";
                case "M9":
                    return "MONTH9";
                case "M10":
                    return "MONTH10";
                case "M11":
                    return "MONTH11";
                case "M12":
                    return "MONTH12";
                default:
                    return ForecastPeriod;
            }
        }

        /// <summary>
        /// Method that return teh localized short month string for 
        /// the passed month's nu,ber  
        /// </summary>
        /// <param name="Month">Month</param>
        /// <returns></returns>
        public string GetLocalizedShortMonth(int Month)
        {
            // Months 1 to 12 each pass a resource key and a three-letter English abbreviation to
            // Localization.GetString. Any other number returns an empty string. The keys are used
            // exactly as written, so changing one breaks that month's lookup.
            switch (Month)
            {
                case 1:
                    return Localization.GetString("ALResource", TenantName, "January_Short_Shared", "Jan");
                case 2:
                    return Localization.GetString("ALResource", TenantName, "Febuary_Short_Shared", "Feb");
                case 3:
                    return Localization.GetString("ALResource", TenantName, "March_Short_Shared", "Mar");
                case 4:
                    return Localization.GetString("ALResource", TenantName, "April_Short_Shared", "Apr");
                case 5:
                    return Localization.GetString("ALResource", TenantName, "May_Short_Shared", "May");
                case 6:
                    return Localization.GetString("ALResource", TenantName, "June_Short_Shared", "Jun");
                case 7:
                    return Localization.GetString("ALResource", TenantName, "July_Short_Shared", "Jul");
                case 8:
                    return Localization.GetString("ALResource", TenantName, "August_Short_Shared", "Aug");
                case 9:
                    return Localization.GetString("ALResource", TenantName, "September_Short_Shared", "Sep");
                case 10:
                    return Localization.GetString("ALResource", TenantName, "October_Short_Shared", "Oct");
                case 11:
                    return Localization.GetString("ALResource", TenantName, "November_Short_Shared", "Nov");
                case 12:
                    return Localization.GetString("ALResource", TenantName, "December_Short_Shared", "Dec");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Method that parse the passed string to return the month text  
        /// </summary>
        /// <param name="iMonth">number of the month</param>
        /// <returns></returns>
        public string GetLocalizedMonthSTR(int iMonth, bool GetFullName)
        {
            string strMonth = null;
            System.Globalization.DateTimeFormatInfo dtfi;

            // The culture comes from ALCommon.GetCurrentCulture, not from the thread culture, so
            // the month names follow that setting.
            dtfi = System.Globalization.DateTimeFormatInfo.GetInstance(CultureInfo.GetCultureInfo(ALCommon.GetCurrentCulture()));

            try
            {
                // DateTimeFormatInfo accepts months 1 to 13. Any other number throws, and the
                // catch rethrows the exception. Month 13 gives the empty thirteenth name in
                // twelve-month calendars.
                if (GetFullName)
                {
                    strMonth = dtfi.GetMonthName(iMonth);
                }
                else
                {
                    strMonth = dtfi.GetAbbreviatedMonthName(iMonth);
                }
                // Upper-casing uses the current thread culture. For example, 3 under en-US gives
                // "MARCH" for the full name and "MAR" for the short name.
                return strMonth.ToUpper();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Method that parse the passed string to return the month text  
        /// </summary>
        /// <param name="iMonth">number of the month</param>
        /// <returns></returns>
        public string GetMonthSTR(int iMonth,bool GetFullName)
        {
            string strMonth = null;

            try
            {
                // Uses fixed English names whatever the culture. The short form is the first three
                // letters, so 9 gives "SEP".
                switch (iMonth)
                {
                    case 1:
                        strMonth = "JANUARY";
                        break;
                    case 2:
                        strMonth = "FEBRUARY";
                        break;
                    case 3:
                        strMonth = "MARCH";
                        break;
                    case 4:
                        strMonth = "APRIL";
                        break;
                    case 5:
                        strMonth = "MAY";
                        break;
                    case 6:
                        strMonth = "JUNE";
                        break;
                    case 7:
                        strMonth = "JULY";
                        break;
                    case 8:
                        strMonth = "AUGUST";
                        break;
                    case 9:
                        strMonth = "SEPTEMBER";
                        break;
                    case 10:
                        strMonth = "OCTOBER";
                        break;
                    case 11:
                        strMonth = "NOVEMBER";
                        break;
                    case 12:
                        strMonth = "DECEMBER";
                        break;
                }
                // For a month outside 1 to 12, strMonth stays null. The full-name request then
                // returns null, and the short request throws on Substring, which the catch
                // rethrows.
                if (GetFullName)
                    return strMonth;
                else
                    return strMonth.Substring(0, 3);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the forecast title and the forecast durations from the solution configuration
        /// </summary>
        /// <param name="str_TenantName">Tenant name</param>
        /// <param name="str_SolutionName">Solution name</param>
        /// <param name="str_Fiscal_Year">Fiscal year of the plan</param>
        /// <param name="xslArgumentListObj">Returns the XSLT arguments holding the forecast durations</param>
        /// <param name="str_ForecastTitle">Returns the forecast title</param>
        public void GetForecastConfiguration(string str_TenantName, string str_SolutionName, string str_Fiscal_Year, ref System.Xml.Xsl.XsltArgumentList xslArgumentListObj, ref string str_ForecastTitle)
        {
            // Reads the FORECASTINFO section of this tenant's SolutionConfiguration file. When
            // that section is missing, neither ref output is touched.
            try
            {
                string str_ForecastConfig_Plan = null;
                string str_ForecastConfig_Level1 = null;
                string str_ForecastConfig_Level2 = null;
    
                //Get the forecast information from the solution configuration
                string strConfigFilePath = ALSolutionCommon.GetConfigurationXMLPath(str_TenantName, str_SolutionName, "", "SolutionConfiguration");
                XPathDocument configPathDoc = new XPathDocument(strConfigFilePath);
                XPathNavigator navConfigPath = configPathDoc.CreateNavigator();

                navConfigPath = navConfigPath.SelectSingleNode("SolutionConfiguration/FORECASTINFO");
                if (navConfigPath != null)
                {
                    XPathNavigator xpReturn = navConfigPath.SelectSingleNode("FORECASTTITLE");
                    if (xpReturn != null)
                    {
                        // The title is decoded only when it is non-empty. If FORECASTTITLE is
                        // missing, the caller's value is kept.
                        str_ForecastTitle = xpReturn.Value;

                        if (!string.IsNullOrEmpty(str_ForecastTitle))
                        {
                            ALSolutionCommon.DecodeSpecialCharacters(ref str_ForecastTitle);
                        }
                    }

                    // Fills the plan, level-1 and level-2 duration strings for the given fiscal
                    // year.
                    this.GetForecastDurations(str_Fiscal_Year, ref str_ForecastConfig_Plan, ref str_ForecastConfig_Level1, ref str_ForecastConfig_Level2);

                    // The argument list is only replaced when all three durations are non-empty.
                    // Otherwise xslArgumentListObj keeps whatever the caller passed, which may be
                    // null.
                    if (!string.IsNullOrEmpty(str_ForecastConfig_Plan) && !string.IsNullOrEmpty(str_ForecastConfig_Level1) && !string.IsNullOrEmpty(str_ForecastConfig_Level2))
                    {
                        // A new list replaces any list passed in, so callers add their own
                        // parameters only after this call, as UpdateForecastGridInputXML does.
                        xslArgumentListObj = new XsltArgumentList();
                        xslArgumentListObj.AddParam("str_forecastConfig_PLAN", "", str_ForecastConfig_Plan);
                        xslArgumentListObj.AddParam("str_forecastConfig_ACTIVITYLEVEL1", "", str_ForecastConfig_Level1);
                        xslArgumentListObj.AddParam("str_forecastConfig_ACTIVITYLEVEL2", "", str_ForecastConfig_Level2);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Produces the forecast reallocation grid input. It takes the fiscal year from the dataset
        /// input file, gathers the forecast configuration, bulk-update settings, labels and
        /// extension objects into XSLT arguments, and transforms the dataset file into
        /// {temp}{sandbox}_ForecastReallocation_GridInput.xml, replacing any earlier file of that
        /// name.
        /// </summary>
        public void UpdateForecastGridInputXML(string str_TenantName, string str_SolutionName, string str_SessionID, string str_SandBoxID, string str_UserID,
                                                string str_Language, string str_DataSetInputXMLPath)
        {
            // These start as true and can be overwritten by GetPlanBulkUpdatesSettings. Only
            // bAddAttributeAtPlanLevel reaches the stylesheet.
            bool bRepeatTodaysValue = true;
            bool bAddAttributeAtPlanLevel = true;
            bool bToupperCheck = true;
            string str_FormatsXMLPath = null;
            string xsltFilePath = null;
            string outputFilePath = null;
            string str_ViewMore = null;
            string str_Campaign_Forecast_Label = null;
            string str_FiscalYear = null;
            System.Xml.Xsl.XsltArgumentList xslArgumentListObj = null;
            XslCompiledTransform xsltTransform = null;
            ExtentionClassXSLTFacade objXSLTFacade = null;
            Formats fmts = null;
            CultureInfo cInfo = null;
            ALSolutionCommon objALSolutionCommon = null;
            int PeriodCount = 0;
            XmlTextWriter xmlWriter = null;

            try
            {
                str_FormatsXMLPath = ALSolutionCommon.GetConfigurationXMLPath(str_TenantName, "","", "Formats");
                fmts = new Formats(str_FormatsXMLPath);
                // The UI culture is copied by name. It is used only to format the zero default
                // amount.
                cInfo = new CultureInfo(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString());
                objALSolutionCommon = new ALSolutionCommon();

                objXSLTFacade = new ExtentionClassXSLTFacade(str_SessionID, str_UserID, str_TenantName, str_Language, str_SolutionName);
                getFiscalYear(str_DataSetInputXMLPath, ref str_FiscalYear);
                // The AddParam calls below need this call to have created the argument list and
                // set the label. That requires FORECASTINFO with a FORECASTTITLE and all three
                // durations to be present for the fiscal year.
                GetForecastConfiguration(str_TenantName, str_SolutionName, str_FiscalYear, ref xslArgumentListObj, ref str_Campaign_Forecast_Label);

                GetPlanBulkUpdatesSettings(str_TenantName, str_SolutionName, ref bRepeatTodaysValue, ref bAddAttributeAtPlanLevel, ref bToupperCheck);

                //Get forecast count by period
                GetForecastPeriodCount(str_FiscalYear, out PeriodCount);

                // Every pair starts with an ampersand, as in
                // "&SessionID=s&UserID=u&TenantName=t&Language=l&SandBoxID=b".
                str_ViewMore = "&SessionID=" + str_SessionID + "&UserID=" + str_UserID + "&TenantName=" + str_TenantName
                                    + "&Language=" + str_Language + "&SandBoxID=" + str_SandBoxID;

                xslArgumentListObj.AddParam("str_ViewMore", "", str_ViewMore);
                xslArgumentListObj.AddParam("str_TenantName", "", str_TenantName);
                // Spaces become the literal "%20%" before special-character replacement, so
                // "Campaign Forecast" is passed as "Campaign%20%Forecast".
                str_Campaign_Forecast_Label = str_Campaign_Forecast_Label.Replace(" ", "%20%");
                xslArgumentListObj.AddParam("str_ForecastLabel", "", ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_Campaign_Forecast_Label));
                xslArgumentListObj.AddParam("b_IsAddForecastAttributesAtPlanLevel", "", bAddAttributeAtPlanLevel);
                // The stylesheet receives zero already formatted as currency in the UI culture.
                xslArgumentListObj.AddParam("DefaultInitialAmount", "", fmts.FormatCurrencyField("0", cInfo));
                xslArgumentListObj.AddParam("ViewAll_Label", "", Localization.GetString("ALResource", str_TenantName, "SP_ViewAll_Shared"));
                xslArgumentListObj.AddParam("Total_Label", "", Localization.GetString("ALResource", str_TenantName, "SP_Total_Label_Shared"));
                xslArgumentListObj.AddParam("Remove_Label", "", Localization.GetString("ALResource", str_TenantName, "Remove_Shared"));
                xslArgumentListObj.AddParam("Add_Label", "", Localization.GetString("ALResource", str_TenantName, "Add_Shared"));
                xslArgumentListObj.AddParam("PeriodCount", "", PeriodCount.ToString());
                // The stylesheet reaches these objects through the two URNs, so its namespace
                // declarations must match them exactly.
                xslArgumentListObj.AddExtensionObject("urn:Welbeza-SolutionCommon", objALSolutionCommon);
                xslArgumentListObj.AddExtensionObject("urn:Welbeza-PlannerFacade", objXSLTFacade);

                xsltFilePath = ALSolutionCommon.GetXSLTPath(str_TenantName, str_SolutionName) + "ForecastReallocation_UI.xslt";
                xsltTransform = ALCommon.GetXslCompiledTransformObject(xsltFilePath);
                outputFilePath = ALSolutionCommon.GetTempPath(str_SessionID) + str_SandBoxID + "_ForecastReallocation_GridInput.xml";
                // A null encoding makes XmlTextWriter write UTF-8.
                xmlWriter = new XmlTextWriter(outputFilePath, null);
                xsltTransform.Transform(str_DataSetInputXMLPath, xslArgumentListObj, xmlWriter);
                xmlWriter.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Applies CSS classes to cells of the grid input file written by
        /// UpdateForecastGridInputXML. It uses the session's
        /// {sandbox}_SelectedCellIDList_Forecast.xml list and does nothing when that list file does
        /// not exist. When the list exists, the grid file must exist as well.
        /// </summary>
        public void UpdateForecastGridInputForCSS(string str_SessionID, string str_SandBoxID)
        {
            string strOutputXMLFilePath = null;
            string strSelectedCellIDListPath = null;
            string strValueNodeText = null;
            string strOutputCSS = null;
            string strColor = null;
            XmlDocument xmldocOutputXML = null;
            XmlDocument xmldocSelectedCellIDListDoc = new XmlDocument();

            XPathNavigator xpValueNode = null;
            XPathNavigator xpOutputXML = null;
            XPathNavigator xpSelectedCellIDList = null;
            XPathNavigator xpSelectValue = null;
            XPathNodeIterator xpSelectValueList = null;

            strSelectedCellIDListPath = ALSolutionCommon.GetTempPath(str_SessionID) + str_SandBoxID + "_SelectedCellIDList_Forecast.xml";
            strOutputXMLFilePath = ALSolutionCommon.GetTempPath(str_SessionID) + str_SandBoxID + "_ForecastReallocation_GridInput.xml";

            if (File.Exists(strSelectedCellIDListPath))
            {
                xmldocOutputXML = new XmlDocument();
                xmldocOutputXML.Load(strOutputXMLFilePath);
                xpOutputXML = xmldocOutputXML.CreateNavigator();

                xmldocSelectedCellIDListDoc.Load(strSelectedCellIDListPath);
                xpSelectedCellIDList = xmldocSelectedCellIDListDoc.CreateNavigator();
                xpSelectValueList = xpSelectedCellIDList.Select("SelectedCellIDList/SelectedCellID");

                // Each SelectedCellID holds the id of a value element in the grid. It may be
                // prefixed with ERROR$ and may carry a Color attribute.
                if (xpSelectValueList.Count > 0)
                {
                    while (xpSelectValueList.MoveNext())
                    {
                        xpSelectValue = xpSelectValueList.Current;
                        strValueNodeText = xpSelectValue.Value;

                        // For error entries the prefix is removed, so "ERROR$C12" looks up value
                        // id C12. The color is cleared, which sends every error entry to the else
                        // branch at the bottom.
                        if (strValueNodeText.ToUpper().Contains("ERROR"))
                        {
                            xpValueNode = xpOutputXML.SelectSingleNode("//value[@id='" + xpSelectValue.Value.Replace("ERROR$", "") + "']");
                            strOutputCSS = "AgTextHighlight_RO";
                            strColor = null;
                        }
                        else
                        {
                            // GetAttribute returns an empty string when Color is absent. Such
                            // non-error entries change nothing.
                            xpValueNode = xpOutputXML.SelectSingleNode("//value[@id='" + xpSelectValue.Value + "']");
                            strColor = xpSelectValue.GetAttribute("Color", "");
                            strOutputCSS = "AgTextBlue";
                        }

                        // Only colored, non-error entries get here, so strOutputCSS is AgTextBlue
                        // in this branch.
                        if (!string.IsNullOrEmpty(strColor))
                        {
                            if (xpValueNode != null)
                            {
                                // MoveToAttribute puts the navigator on the textcss attribute, so
                                // SetValue rewrites the attribute value. An existing class
                                // containing "Red" is left alone.
                                if (xpValueNode.MoveToAttribute("textcss", ""))
                                {
                                    if (!xpValueNode.Value.Contains("Red"))
                                    {
                                        // FORECASTTOTAL is tested before TOTAL because any id
                                        // containing the first also contains the second. For
                                        // example, X_FORECASTTOTAL and X_TOTAL get AgTextBlue,
                                        // while X_M1 gets AgTextLinkBlue.
                                        if (strValueNodeText.ToUpper().Contains("FORECASTTOTAL"))
                                        {
                                            xpValueNode.SetValue(strOutputCSS);
                                        }
                                        else if (strValueNodeText.ToUpper().Contains("TOTAL"))
                                        {
                                            xpValueNode.SetValue("AgTextBlue");
                                        }
                                        else
                                        {
                                            xpValueNode.SetValue("AgTextLinkBlue");
                                        }
                                    }
                                }
                                else
                                {
                                    // When the attribute is missing, the navigator stays on the
                                    // value element and the attribute is created there. The Red
                                    // check does not apply in this case.
                                    if (strValueNodeText.ToUpper().Contains("TOTAL"))
                                    {
                                        xpValueNode.CreateAttribute("", "textcss", "", "AgTextBlue");
                                    }
                                    else
                                    {
                                        xpValueNode.CreateAttribute("", "textcss", "", "AgTextLinkBlue");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Error entries set or overwrite textcss to AgTextHighlight_RO, even
                            // when the current class contains "Red".
                            if (strValueNodeText.ToUpper().Contains("ERROR"))
                            {
                                if (xpValueNode != null)
                                {
                                    if (xpValueNode.MoveToAttribute("textcss", ""))
                                    {
                                        xpValueNode.SetValue(strOutputCSS);
                                    }
                                    else
                                    {
                                        xpValueNode.CreateAttribute("", "textcss", "", strOutputCSS);
                                    }
                                }
                            }
                        }
                    }
                }

                // The grid file is overwritten in place, and only when the selected-cell list
                // existed.
                xmldocOutputXML.Save(strOutputXMLFilePath);
            }
        }

        /// <summary>
        /// Builds a FilterValueList for the activity status search from the VALUE children of
        /// ACTIVITYSTATUS_FORSEARCH. It loads this tenant's SolutionConfiguration when no root is
        /// passed. It returns null when the section is missing or has no VALUE children.
        /// </summary>
        public string GetActivityStatusValues(System.Xml.XPath.XPathNavigator xpNav_SolutionConfigRoot)
        { 
            StringBuilder sbrFilterValueList = null;
            string strStatusKey = null;
            string strStatusValueNew = null;
            XPathDocument doc = null;
            XPathNavigator xpNav = null;
            XPathNavigator xpNav_ActivStatus = null;
            XPathNodeIterator xpNI_Status = null;

            try
            {
                if (xpNav_SolutionConfigRoot == null)
                {
                    strStatusKey = ALSolutionCommon.GetConfigurationXMLPath(this.TenantName, this.SolutionName, "", "SolutionConfiguration");
                    doc = new XPathDocument(strStatusKey);
                    xpNav = doc.CreateNavigator();
                    xpNav_SolutionConfigRoot = xpNav.SelectSingleNode("SolutionConfiguration");
                }

                xpNav_ActivStatus = xpNav_SolutionConfigRoot.SelectSingleNode("ACTIVITYSTATUS_FORSEARCH");

                if (xpNav_ActivStatus == null)
                {
                    return null;
                }

                string NHID = xpNav_ActivStatus.GetAttribute("NAMEDHIERARCHYID", "");
                // Fills dicStatusKey from the named hierarchy given in the attribute before the
                // loop reads it, and ignores the result. When the attribute is missing,
                // GetAttribute returns an empty string, nothing is loaded, and an entry only gets
                // a DisplayTextID if the dictionary already held its name.
                GetNameHierarchyStatusKey(NHID);

                xpNI_Status = xpNav_ActivStatus.Select("VALUE");

                if (xpNI_Status.Count == 0)
                {
                    return null;
                }

                sbrFilterValueList = new StringBuilder(800);
                sbrFilterValueList.Append("<FilterValueList>");

                while (xpNI_Status.MoveNext())
                {
                    // The normalized value is used as the dictionary key, the Value text and the
                    // DisplayValue text. It must match a NAME stored earlier to pick up a display
                    // text id.
                    strStatusValueNew = ALSolutionCommon.TrimAndReplaceSpecialChars(xpNI_Status.Current.InnerXml);

                    if (dicStatusKey.ContainsKey(strStatusValueNew))
                    {
                        // For example, if status Open mapped to id X, the entry is FilterValue
                        // DisplayTextID='X' with Value and DisplayValue both Open.
                        sbrFilterValueList.Append("<FilterValue DisplayTextID='" + dicStatusKey[strStatusValueNew] + "'><Value>");
                    }
                    else
                    {
                        sbrFilterValueList.Append("<FilterValue><Value>");
                    }

                    sbrFilterValueList.Append(strStatusValueNew);
                    sbrFilterValueList.Append("</Value><DisplayValue>");
                    sbrFilterValueList.Append(strStatusValueNew);
                    sbrFilterValueList.Append("</DisplayValue></FilterValue>");
                    strStatusValueNew = null;
                }
                // The fixed None entry is added last and is the only entry marked
                // IsSelected='TRUE'.
                sbrFilterValueList.Append("<FilterValue IsSelected='TRUE' DisplayTextID='NH_82301443563766_95085821348211'><Value>None</Value><DisplayValue>None</DisplayValue></FilterValue>");
                sbrFilterValueList.Append("</FilterValueList>");

                if (sbrFilterValueList != null)
                {
                    return sbrFilterValueList.ToString();
                }

                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region ATS Methods
        /// <summary>
        /// Searches one marketing activity by id and asks for its ATSBREAKUPID and ATSAMOUNT
        /// through the MARKETINGACTIVITY_ATSBREAKUP relationship. It returns the facade's error
        /// description. Only a null error fills the two ref outputs, the second with HTML from
        /// PrepareATSDisplayPopup.
        /// </summary>
        public string GetReadonlyATSInfo(string strMartketingActivityID, Formats FormatsObj, CultureInfo CultureInfoObj, ref string strActivityXML, ref string strATSBreakup)
        {
            StringBuilder strbReadonlyATS = null;
            MarketingActivityFacade objMarketActivFacade = null;
            string ActivityErrorDescription = null;
            string strReturnActivityXML = null;
            
            try
            {
                objMarketActivFacade = new MarketingActivityFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                strbReadonlyATS = new StringBuilder(1000);
                
                // SecurityElement.Escape turns characters such as < and & in the activity id into
                // entities inside EXPRESSIONVALUE. The session values go into the attributes as
                // they are.
                strbReadonlyATS.Append(@"<SEARCH>
                                                <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <SESSIONINFO Language='" + this.CurrentLanguage + "' TenantName='" + this.TenantName 
                                                    + "' UserID='" + this.UserID + "' SessionID='" + this.SessionID + @"'/>
                                                <TARGETENTITY>
                                                   <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                     <FILTERLIST>			                                            
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            <EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(strMartketingActivityID) + @"</EXPRESSIONVALUE>
                                                            </FILTER>
                                                        </FILTERLIST> 
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>
                                                                <ALIAS>MARKETINGACTIVITYID</ALIAS>
                                                            </EXPRESSION>	
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='MARKETINGACTIVITY_ATSBREAKUP'>
                                                              <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>ATSBREAKUPID</FIELDNAME>
                                                                        <ALIAS>ATSBREAKUPID</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>ATSAMOUNT</FIELDNAME>
                                                                        <ALIAS>ATSAMOUNT</ALIAS>
                                                                    </EXPRESSION>	
                                                               </SELECTLIST>
                                                        </RELATIONSHIP>
                                                    </TARGETENTITY>
                                                 </SEARCH>");
                                                 
                // A null description means the search succeeded and strReturnActivityXML holds the
                // activity XML.
                ActivityErrorDescription = objMarketActivFacade.GetMarketingActivity_ATSBreakup(strbReadonlyATS.ToString(), ref strReturnActivityXML);
                
                if (ActivityErrorDescription == null)
                {
                    PrepareATSDisplayPopup(strReturnActivityXML, FormatsObj, CultureInfoObj, ref strATSBreakup);
                    strActivityXML = strReturnActivityXML;
                }
                return ActivityErrorDescription;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Renders the activity's ATS breakup as an HTML table: a title row, a cost center and
        /// amount header row, and then one row per ATSBREAKUP with alternating row classes.
        /// </summary>
        public void PrepareATSDisplayPopup(string strReturnActivityXML, Formats FormatsObj, CultureInfo CultureInfoObj, ref string DisplayHTML)
        {
            XPathNavigator xpNav_PlanATS = null;
            System.Xml.XPath.XPathNodeIterator xpNodeIter = null;
            XPathNavigator xpNav_ATSCostCenter = null;
            StringBuilder strbATSHTML = null;
            XPathNavigator xpNav_ATSItemNode = null;
            XPathExpression xpExp = null;
            string strRowClass = null;
            bool bNodeAvail = false;
            XPathDocument xpDoc = null;

            try
            {
                strRowClass = "AlternateFirstRowBar";

                xpDoc = new XPathDocument(new StringReader(strReturnActivityXML));
                xpNav_PlanATS = xpDoc.CreateNavigator();
                strbATSHTML = new StringBuilder(1000);

                xpNav_ATSCostCenter = xpNav_PlanATS.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/MARKETINGACTIVITY_ATSBREAKUP");

                if (xpNav_ATSCostCenter != null)
                {
                    xpExp = XPathExpression.Compile("ATSBREAKUP");
                    // Rows are sorted ascending as text on the cost center name, compared in the
                    // current UI culture.
                    xpExp.AddSort("COSTCENTER_ATSBREAKUP/COSTCENTERS/NAME", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Text);

                    xpNodeIter = xpNav_ATSCostCenter.Select(xpExp);

                    strbATSHTML.Append("<table class=\"BorderSecond\" Cellspacing='1'><tr class=\"MainTitleBar\"><td colspan=\"2\"><span class=\"SectionHeaderLevel1TitleText\">" + 
                        Localization.GetString("ALResource", this.TenantName, "SP_ReadonlyATSTitle_Shared") + "</span></td></tr>");
                    strbATSHTML.Append("<tr class=\"SectionHeaderLevel1Bar\"><td><span class=\"SectionHeaderLevel1TitleText\">" + 
                        Localization.GetString("ALResource", this.TenantName, "SP_ReadonlyATS_CostCenterColumn_Title_Shared") + "</span></td><td><span class=\"SectionHeaderLevel1TitleText\">" + 
                        Localization.GetString("ALResource", this.TenantName, "SP_Amount_Shared") + "</span></td></tr>");

                    while (xpNodeIter.MoveNext())
                    {
                        // Set on the first row, so an empty breakup keeps it false.
                        bNodeAvail = true;

                        xpNav_ATSItemNode = xpNodeIter.Current.SelectSingleNode("COSTCENTERS_ATSBREAKUP/COSTCENTERS/NAME");

                        strbATSHTML.Append("<tr class=\"" + strRowClass + "\">");
                        // Each ATSBREAKUP must have the cost center name and ATSAMOUNT/AMOUNT
                        // nodes, because Value is read from them directly. A missing node throws,
                        // and the catch rethrows it.
                        strbATSHTML.Append("<td><span>" + ALCommon.TrimAndReplaceSpecialChars(xpNav_ATSItemNode.Value) + "</span></td>");
                        
                        xpNav_ATSItemNode = xpNodeIter.Current.SelectSingleNode("ATSAMOUNT/AMOUNT");

                        strbATSHTML.Append("<td><span>" + FormatsObj.FormatCurrencyField(xpNav_ATSItemNode.Value, CultureInfoObj) + "</span></td>");
                        strbATSHTML.Append("</tr>");

                        // The classes alternate: rows 1, 3, 5 get AlternateFirstRowBar and rows 2,
                        // 4 get AlternateSecondRowBar.
                        if (strRowClass.Equals("AlternateFirstRowBar"))
                        {
                            strRowClass = "AlternateSecondRowBar";
                        }
                        else
                        {
                            strRowClass = "AlternateFirstRowBar";
                        }
                    }
                }

                // With no breakup node or no rows, the headers already built are discarded and
                // replaced by a one-cell table holding the not-found message.
                if (!bNodeAvail)
                {
                    strbATSHTML.Remove(0, strbATSHTML.Length);
                    strbATSHTML.Append("<table class=\"BorderSecond\" Cellspacing='1'><tr class=\"MainTitleBar\"><td><span class=\"SectionHeaderLevel1TitleText\">" + 
                        Localization.GetString("ALResource", this.TenantName, "SP_ReadOnyATS_NotFoundMessage_Shared") + "</span></td></tr></table>");
                }
                else
                {
                    strbATSHTML.Append("</table>");
                }

                DisplayHTML = strbATSHTML.ToString();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Turns the ALLOCATEDTOSPEND amount in the list XML into a link showing the formatted
        /// amount. Hovering over it calls SP_ShowATSTooltip with the client id, and leaving calls
        /// SP_HideATSTooltip.
        /// </summary>
        public void ProcessActualsList(string strClientID, Formats FormatsObj, CultureInfo CultureInfoObj, ref string strListXML)
        {
            XmlDocument doc =null;
            System.Xml.XPath.XPathNavigator xpNav_AmountNode = null;
            System.Xml.XPath.XPathNavigator xpNav_ListDataNode = null;
            string strOutputValue = null;

            doc = new XmlDocument();
            doc.LoadXml(strListXML);
            xpNav_ListDataNode = doc.CreateNavigator();

            // Only the first matching Row is changed. When none matches, no tooltip link is added.
            xpNav_AmountNode = xpNav_ListDataNode.SelectSingleNode("List/Data/Group/Row/Column[@Name='ALLOCATEDTOSPEND']/AMOUNT");
            if (xpNav_AmountNode != null)
            {
                //Populate the Tooltip information only if there is atleast one costcenter record
                //This will avoid the tooltip appearance for zero records
                strOutputValue = "<a href=\"#\" onmouseover='javascript:SP_ShowATSTooltip(event,\"" + strClientID + "\",10,600);' onmouseout='javascript:SP_HideATSTooltip(\"" + strClientID + "\");'>" + FormatsObj.FormatCurrencyField(xpNav_AmountNode.Value, CultureInfoObj) + "</a>";

                // Moving to the parent Column makes InnerXml replace the whole AMOUNT child with
                // the anchor. InnerXml parses the text as XML, so the client id and formatted
                // amount must keep the markup well formed.
                xpNav_AmountNode.MoveToParent();
                xpNav_AmountNode.InnerXml = strOutputValue;
            }
            
            // The document is serialized back into the ref string. When nothing matched, it comes
            // back re-serialized but with no other change.
            strListXML = doc.OuterXml;
        }
        #endregion
    }
}
