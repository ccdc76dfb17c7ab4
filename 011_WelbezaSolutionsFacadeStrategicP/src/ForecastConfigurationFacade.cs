/*
 * Wraps the strategic planner web service for forecast configuration records and builds the
 * per-fiscal-year grid configuration XML files that depend on them. The constructors create one
 * service proxy that carries the session header, and the create, update and delete calls reuse it
 * with a long timeout. Validation checks a configuration's periods for names, dates, contiguity,
 * quarter order and quarter coverage, and collects localized errors into an ERRORCOLLECTION
 * string. CreateUpdateConfigurationXMLs first rewrites the reallocation grid file level by level
 * from a template, then builds the activity and plan period-wise grid files when any level is
 * PERIODWISE. Copy and delete helpers move these files between years after checking the year for
 * invalid file-name characters, and lookups derive quarter definitions and period, month or
 * quarter labels from the stored configuration XML.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Xml.XPath;
using Welbeza;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALStrategicPlannerWS;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// Builds on BaseFacade, which supplies SessionID, UserID, TenantName, CurrentLanguage,
    /// SolutionName and GetWebServiceURL. Every file path built below combines TenantName and
    /// SolutionName, so the constructor chosen decides which solution folder the grid files live
    /// in.
    /// </summary>
    public class ForecastConfigurationFacade : BaseFacade
    {
        /// <summary>
        /// One proxy per facade instance, created in the constructor with the header already
        /// attached. The service calls below set its Timeout before each request, and the value
        /// stays in force for any later call on the same instance.
        /// </summary>
        private ALStrategicPlannerWS PlannerServiceObj;
        /// <summary>
        /// Session header sent with every proxy call. SessionID and UserID are held as unsigned
        /// 64-bit numbers, so the strings passed to the constructor must parse as such.
        /// </summary>
        private ALServiceHeader RequestHeader;
        
        /// <summary>
        /// Endpoint looked up by the service key. When the lookup gives null, the proxy keeps the
        /// address it was created with.
        /// </summary>
        private string PlannerWSURL;

        /// <summary>
        /// Fixes SolutionName to StrategicPlanner after the base is built, so configuration paths
        /// resolve under that solution. Convert.ToUInt64 returns 0 for a null id, throws
        /// FormatException for text such as 'abc' and throws OverflowException for '-1', so a bad
        /// id fails construction rather than a later call.
        /// </summary>
        public ForecastConfigurationFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage) : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            SolutionName = "StrategicPlanner";
            
            RequestHeader = new ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;

            PlannerWSURL = GetWebServiceURL("ALStrategicPlannerWS");

            PlannerServiceObj = new ALStrategicPlannerWS();
            if (PlannerWSURL != null)
            {
                this.PlannerServiceObj.Url = PlannerWSURL;
            }
            // The header is attached after the address is settled, so every later web method call
            // on this proxy sends this same header object.
            PlannerServiceObj.ALServiceHeaderValue = RequestHeader;
        }

        /// <summary>
        /// Same wiring as the four-argument constructor, but the caller's SolutionName goes to the
        /// base instead of the fixed StrategicPlanner value. The configuration file paths built in
        /// this class then use that solution's folder.
        /// </summary>
        public ForecastConfigurationFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage,string SolutionName)
            : base(SessionID, UserID, TenantName, CurrentLanguage,SolutionName)
        {

            RequestHeader = new ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;

            PlannerWSURL = GetWebServiceURL("ALStrategicPlannerWS");

            PlannerServiceObj = new ALStrategicPlannerWS();
            if (PlannerWSURL != null)
            {
                this.PlannerServiceObj.Url = PlannerWSURL;
            }
            PlannerServiceObj.ALServiceHeaderValue = RequestHeader;
        }


        #region Public Methods

        /// <summary>
        /// This method will create new Forecast Configuration
        /// </summary>
        /// <param name="ForecastConfigurationXML">ForecastConfiguration XML param is passed by reference and new ForecastConfiguration Object is created</param>
        /// <returns>Errors if any get returned.</returns>
        public string CreateForecastConfiguration(ref string ForecastConfigurationXML)
        {
            try
            {
                // 2400000 ms is 40 minutes. Because the ref string is passed through, the service
                // can hand a changed configuration XML back to the caller, and the service's reply
                // string is returned unchanged.
                this.PlannerServiceObj.Timeout = 2400000;
                return PlannerServiceObj.CreateForecastConfiguration(ref ForecastConfigurationXML);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        ///  This method will update existing Forecast Configuration
        /// </summary>
        /// <param name="ForecastConfigurationXML">ForecastConfiguration XML with which the existing ForecastConfiguration Object is updated</param>
        /// <returns>Errors if any get returned.</returns>
        public string UpdateForecastConfiguration(string ForecastConfigurationXML)
        {
            try
            {
                // Same 40-minute timeout as creation. The configuration XML goes by value, so
                // nothing the service does to it reaches the caller.
                this.PlannerServiceObj.Timeout = 2400000;
                return PlannerServiceObj.UpdateForecastConfiguration(ForecastConfigurationXML);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///  This method will delete existing Forecast Configuration
        /// </summary>
        /// <param name="ForecastConfigID">Required param.</param>
        /// <returns>Errors if any get returned.</returns>
        public string DeleteForecastConfiguration(string ForecastConfigID)
        {
            try
            {
                // The id is passed on as text with no checks here, and the service's reply string
                // is the method's result.
                this.PlannerServiceObj.Timeout = 2400000;
                return PlannerServiceObj.DeleteForecastConfiguration(ForecastConfigID);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checking plan existance for a particular fiscal year
        /// </summary>
        /// <param name="FiscalYear">Required param</param>
        /// <param name="bool_IsPlanExists">ref bool param</param>
        /// <returns>Returns error xml if any exception occurs</returns>
        public string IsPlanExistForFiscalYear(string FiscalYear, ref bool bool_IsPlanExists)
        {
            // Runs a one-row search for a PLAN whose FISCALYEAR equals the given year and reports
            // through the ref flag whether a PLANID came back. The return value is the search's
            // own empty result when the search worked, and error XML otherwise. The flag is true
            // only when the search worked and its reply held a non-empty PLANID.
            string SearchResultData = null;
            string ReturnedXML = null;
            string str_PlanID = null;
            StringBuilder SearchXML = null;
            SearchConfiguration SearchObj = null;

            // Reset before any check, so every error path, including an empty year, leaves the
            // flag false.
            bool_IsPlanExists = false;

            try
            {
                if (!string.IsNullOrEmpty(FiscalYear))
                {
                    // The session values fill the SESSIONINFO attributes as they are. Only the
                    // fiscal year goes through SecurityElement.Escape, which turns <, >, &, quote
                    // and apostrophe into entities, so a year such as A&B stays one well-formed
                    // text value. MAXRESULTSIZE 1 is enough because only existence matters.
                    SearchXML = new StringBuilder(500);
                    SearchXML.AppendFormat(@"<SEARCH>
                            <TARGETOBJECT>PLAN</TARGETOBJECT>
                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                            <MAXRESULTSIZE>1</MAXRESULTSIZE>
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
                                        <EXPRESSION>FISCALYEAR</EXPRESSION>
                                        <OPERATOR>EQUALTO</OPERATOR>
                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                    </FILTER>
                                </FILTERLIST>
                            </TARGETENTITY>
                        </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, System.Security.SecurityElement.Escape(FiscalYear));

                         SearchObj = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                         // GetHierarchialData returns error text and writes the found rows into
                         // ReturnedXML through ref. An empty or null return is treated as success.
                         SearchResultData = SearchObj.GetHierarchialData(SearchXML.ToString(), ref ReturnedXML);
                        if (string.IsNullOrEmpty(SearchResultData))
                        {
                            // The PLANID text is cut from the reply between its tags. An empty or
                            // missing value leaves the flag false even though the search itself
                            // succeeded.
                            str_PlanID = ALCommon.GetInnerValue(ref ReturnedXML, "<PLANID>", "</PLANID>");
                            if (!string.IsNullOrEmpty(str_PlanID))
                            {
                                bool_IsPlanExists = true;
                            }// end str_PlanID !=  null
                        }// end search blank
                        else
                        {
                            // Any error text from the search is replaced by a fixed message with
                            // an empty code, so the caller never sees the search's own detail.
                            SearchResultData = ALSolutionCommon.PrepareErrorXML("", "Error while checking plan existance.");
                        }
                    
                }
                else
                {
                    // An empty or null year is refused before any search, with a message localized
                    // for the tenant.
                    SearchResultData = ALSolutionCommon.PrepareErrorXML("ERR_SP_FiscalYearCannotbeNull", Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_FiscalYearCannotbeNull"));
                }// end ! null FiscalYear
            }
            catch (Exception ex)
            {
                throw ex;
            }//end try - catch
            // On success this is the search's empty result, so callers test this value, not the
            // flag, to learn whether the check itself worked.
            return SearchResultData;
        }//end func

        /// <summary>
        /// Validates the configured periods of the DataXML; errors found are collected into ErrorMessageXML
        /// if the return value is fasle then skip the create/update attempt
        /// </summary>
        /// <param name="DataXML"> Data XML representing md Object of FORECASTCONFIGURATION Object</param>
        /// <returns> true if validation is ok, else return false</returns>
        public bool ValidateConfiguredPeriods(string DataXML, ref string ErrorMessageXML)
        {

            // Starts true and only ever turns false, so every failed rule is collected rather than
            // stopping at the first. The checks for each period, in order, are: repeated name,
            // start not before end, start not the day after the previous period's end, and quarter
            // going backwards. After the loop, each quarter Q1 to Q4 must own at least one period.
            // When DataXML is null or empty, nothing is checked, ErrorMessageXML is left as the
            // caller passed it, and true is returned.
            bool blnReturnValue = true;
            // Set after the first quarter order error, so that message appears once however many
            // later periods are also out of order.
            bool flag = false;
            XPathDocument xpadocSource = null;
            XPathNavigator docSourceNav = null;
            XPathNavigator SP_P1StartDatedN = null;
            XPathNavigator SP_P1EndDatedN = null;
            XPathNavigator SP_P1QuarterdN = null;
            XPathNavigator QuarterdN = null;
            XPathNavigator PeriodN = null;
            XPathNodeIterator SP_P1ConfigIterator = null;
            XmlDocument xdoc = null;
            XmlNode xnode = null;
            StringBuilder ErrMsg = null;
            string PeriodNumber = null;
            string str_QuarterdN = null;
            // The four quarter codes every configuration must cover; each one with no period is
            // named in the final coverage error.
            string[] QuartersArr = new string[] { "Q1", "Q2", "Q3", "Q4" };
            // Running ERRORID for the collected errors, so ids come out 1, 2, 3 in the order the
            // problems are found.
            int counter = 0;
            int priority1 = 0;
            int priority2 = 0;
            // Holds the placeholder values for each message. It is cleared before each use so
            // values from an earlier error don't leak into the next.
            StringDictionary ErrorObj = null;
            DateTime curPDStartDate, curPDEndDate, prevPDStartDate, prevPDEndDate;
            List<string> PeriodList = null;
            string str_CurrentPeriod = null;
            

            if (!string.IsNullOrEmpty(DataXML))
            {
                ErrMsg = new StringBuilder(1024);
                // Used only to create loose STARTDATE and ENDDATE elements that are handed to
                // ALCommon.XmlToDateTime; it is never filled or saved.
                xdoc = new XmlDocument();
                xpadocSource = new XPathDocument(new StringReader(DataXML));
                docSourceNav = xpadocSource.CreateNavigator();
                // Sorts the periods by PERIODNUMBER as numbers, so 10 comes after 9 rather than
                // after 1, and writes the sorted XML back into DataXML through ref. The navigator
                // passed in is over the unsorted text parsed just above, which serves only this
                // sort.
                ALSolutionCommon.SortHierarchicalXml(xpadocSource.CreateNavigator(), "FORECASTCONFIGURATION/FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS", "PERIODNUMBER", "NUMBER", "ASCENDING", ref DataXML);
                // Every SORTCOLLECTION in the sorted text is renamed to
                // FORECASTCONFIGURATION_FORECASTPERIODS before the text is parsed again. Replace
                // changes every occurrence of that text, including any inside values.
                DataXML = DataXML.Replace("SORTCOLLECTION", "FORECASTCONFIGURATION_FORECASTPERIODS");
                xpadocSource = new XPathDocument(new StringReader(DataXML));
                docSourceNav = xpadocSource.CreateNavigator();
                ErrorObj = new StringDictionary();
                PeriodList = new List<string>();

                // The path is relative to the document root, so it matches only when the outermost
                // element of the rewritten DataXML is FORECASTCONFIGURATION_FORECASTPERIODS. If it
                // is not, no period is visited, and the quarter coverage check below then reports
                // all four quarters as missing.
                SP_P1ConfigIterator = docSourceNav.Select("FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS");
                // The wrapper opens before any check, so a configuration with no errors still
                // yields an empty <ERRORCOLLECTION></ERRORCOLLECTION>.
                ErrMsg.Append("<ERRORCOLLECTION>");
                while (SP_P1ConfigIterator.MoveNext())
                {
                    // Each date's inner markup is copied into a new element of the same name
                    // before conversion. If a period lacks STARTDATE, ENDDATE, QUARTER,
                    // PERIODNUMBER or PERIODNAME, SelectSingleNode returns null and the method
                    // throws, since nothing here catches.
                    SP_P1StartDatedN = SP_P1ConfigIterator.Current.SelectSingleNode("STARTDATE");
                    xnode = xdoc.CreateElement("STARTDATE");
                    xnode.InnerXml = SP_P1StartDatedN.InnerXml;
                    curPDStartDate = ALCommon.XmlToDateTime(xnode);

                    SP_P1EndDatedN = SP_P1ConfigIterator.Current.SelectSingleNode("ENDDATE");
                    xnode = xdoc.CreateElement("ENDDATE");
                    xnode.InnerXml = SP_P1EndDatedN.InnerXml;
                    curPDEndDate = ALCommon.XmlToDateTime(xnode);

                    SP_P1QuarterdN = SP_P1ConfigIterator.Current.SelectSingleNode("QUARTER");
                    str_QuarterdN = SP_P1QuarterdN.InnerXml;

                    // PERIODNUMBER stays text. It is compared with "1" as a string and converted
                    // to int only for the previous-period lookup.
                    PeriodNumber = SP_P1ConfigIterator.Current.SelectSingleNode("PERIODNUMBER").InnerXml;
                   
                    str_CurrentPeriod = SP_P1ConfigIterator.Current.SelectSingleNode("PERIODNAME").InnerXml;

                    // Names are compared after ToUpper, so 'Jan' and 'JAN' count as the same. The
                    // first one keeps its place, and each later repeat adds its own error carrying
                    // the repeated name as typed.
                    if (!PeriodList.Contains(str_CurrentPeriod.ToUpper()))
                    {
                        PeriodList.Add(str_CurrentPeriod.ToUpper());
                    }
                    else
                    {
                        ErrorObj.Clear();
                        ErrorObj.Add("PERIOD", str_CurrentPeriod);
                        counter += 1;
                        ErrMsg.AppendFormat(@"<ERROR>
                                                    <ERRORID>{0}</ERRORID>
                                                    <ERRORMESSAGE>{1}</ERRORMESSAGE>
                                                   </ERROR>", counter, Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_AdminEditForecastConfig_Periods_SamePeriodTitle", ErrorObj));
                        blnReturnValue = false;
                    }

                    // A period whose start equals its end fails too, so every period must end
                    // strictly after it starts.
                    if (curPDStartDate >= curPDEndDate)
                    {
                        ErrorObj.Clear();
                        ErrorObj.Add("PERIODNUMBER", PeriodNumber);
                        counter += 1;
                        ErrMsg.AppendFormat(@"<ERROR>
                                                    <ERRORID>{0}</ERRORID>
                                                    <ERRORMESSAGE>{1}</ERRORMESSAGE>
                                                   </ERROR>", counter, Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_AdminEditForecastConfig_StartDateGreaterthanEndDateForPeriod", ErrorObj));
                        blnReturnValue = false;

                    }   // end if (date start >= date end)
                    // Moves from the period up to its collection element, so the next selection
                    // searches the sibling periods by number.
                    SP_P1ConfigIterator.Current.MoveToParent();

                    // Period "1" has no predecessor. For any other number, e.g. "4", the period
                    // with PERIODNUMBER '3' is looked up, and if none exists, both the date and
                    // the quarter comparisons are skipped for this period. A non-numeric number
                    // makes Convert.ToInt32 throw.
                    if (PeriodNumber != "1")
                    {
                        PeriodN = SP_P1ConfigIterator.Current.SelectSingleNode("FORECASTPERIODS[PERIODNUMBER='" + (Convert.ToInt32(PeriodNumber) - 1) + "']");
                        if (PeriodN != null)
                        {
                            SP_P1StartDatedN = PeriodN.SelectSingleNode("STARTDATE");
                            xnode = xdoc.CreateElement("STARTDATE");
                            xnode.InnerXml = SP_P1StartDatedN.InnerXml;
                            prevPDStartDate = ALCommon.XmlToDateTime(xnode);

                            SP_P1EndDatedN = PeriodN.SelectSingleNode("ENDDATE");
                            xnode = xdoc.CreateElement("ENDDATE");
                            xnode.InnerXml = SP_P1EndDatedN.InnerXml;
                            prevPDEndDate = ALCommon.XmlToDateTime(xnode);

                            // Periods must follow each other with no gap or overlap. If period 2
                            // ends on the last day of a month, period 3 must start on the first
                            // day of the next one; a start two days later, or on the same day,
                            // lands here. DateTime equality also compares the time of day, so a
                            // start whose time differs from the previous end's also fails.
                            if (curPDStartDate != prevPDEndDate.AddDays(1))
                            {
                                ErrorObj.Clear();
                                ErrorObj.Add("PERIOD2", PeriodNumber);
                                ErrorObj.Add("PERIOD1", (Convert.ToInt32(PeriodNumber) - 1).ToString());
                                counter += 1;
                                ErrMsg.AppendFormat(@"<ERROR>
                                                            <ERRORID>{0}</ERRORID>
                                                            <ERRORMESSAGE>{1}</ERRORMESSAGE>
                                                           </ERROR>", counter, Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_AdminEditForecastConfig_StartDateMustbeNextDateOfPrevEndDate", ErrorObj));
                                blnReturnValue = false;
                            }
                            else if (curPDStartDate <= prevPDStartDate)
                            {
                                if (curPDStartDate <= prevPDEndDate)
                                {
                                    ErrorObj.Clear();
                                    ErrorObj.Add("PERIOD2", PeriodNumber);
                                    ErrorObj.Add("PERIOD1", (Convert.ToInt32(PeriodNumber) - 1).ToString());
                                    counter += 1;
                                    ErrMsg.AppendFormat(@"<ERROR>
                                                            <ERRORID>{0}</ERRORID>
                                                            <ERRORMESSAGE>{1}</ERRORMESSAGE>
                                                           </ERROR>", counter, Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_AdminEditForecastConfig_StartDatemustbeGreaterThanStartAndEndOFPrevPeriod", ErrorObj));
                                    blnReturnValue = false;
                                }
                                else
                                {
                                    ErrorObj.Clear();
                                    ErrorObj.Add("PERIOD2", PeriodNumber);
                                    ErrorObj.Add("PERIOD1", (Convert.ToInt32(PeriodNumber) - 1).ToString());
                                    counter += 1;
                                    ErrMsg.AppendFormat(@"<ERROR>
                                                            <ERRORID>{0}</ERRORID>
                                                            <ERRORMESSAGE>{1}</ERRORMESSAGE>
                                                           </ERROR>", counter, Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_AdminEditForecastConfig_StartDatemustbeGreaterThanStartOfPrevPeriod", ErrorObj));
                                    blnReturnValue = false;
                                }
                            }
                            else if (curPDStartDate <= prevPDEndDate)
                            {
                                ErrorObj.Clear();
                                ErrorObj.Add("PERIOD2", PeriodNumber);
                                ErrorObj.Add("PERIOD1", (Convert.ToInt32(PeriodNumber) - 1).ToString());
                                counter += 1;
                                ErrMsg.AppendFormat(@"<ERROR>
                                                            <ERRORID>{0}</ERRORID>
                                                            <ERRORMESSAGE>{1}</ERRORMESSAGE>
                                                           </ERROR>", counter, Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_AdminEditForecastConfig_StartDatemustbeGreaterThanEndOfPrevPeriod", ErrorObj));
                                blnReturnValue = false;
                            }

                               
                        }

                       

                        // PeriodN is the previous period or null, so the quarter check runs only
                        // where a predecessor was found.
                        QuarterdN = (PeriodN != null) ? PeriodN.SelectSingleNode("QUARTER") : null;
                        if (QuarterdN != null)
                        {
                            if (!flag)
                            {
                                // The previous period's quarter rank must not exceed the current
                                // one's. Q1, Q1, Q2 passes, while Q3 followed by Q2 gives 3 > 2
                                // and an error. Unknown or empty quarters rank 0, so Q2 followed
                                // by an unknown quarter fails, but an unknown quarter followed by
                                // Q2 passes.
                                priority1 = getPriorityOfQuarter(QuarterdN.InnerXml);
                                priority2 = getPriorityOfQuarter(str_QuarterdN);
                                if (priority1 > priority2)
                                {
                                    counter += 1;
                                    ErrMsg.AppendFormat(@"<ERROR>
                                                            <ERRORID>{0}</ERRORID>
                                                            <ERRORMESSAGE>{1}</ERRORMESSAGE>
                                                           </ERROR>", counter, Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_AdminEditForecastConfig_QuarterSeqIsIncorrect"));                                  
                                    flag = true;
                                    blnReturnValue = false;
                                }
                            }
                        }


                    }// end if
                }
                string periodListNamesString = null;

                // Coverage check over the whole collection. Each quarter with no period at all
                // adds its localized name and a comma, and any gap makes the result false.
                foreach (string str in QuartersArr)
                {
                    PeriodN = docSourceNav.SelectSingleNode("FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS[QUARTER='" + str + "']");

                    if (PeriodN == null)
                    {
                        // The label key is the quarter code plus _Shared, e.g. Q3 becomes
                        // Q3_Shared, looked up in ALResource for the tenant.
                        periodListNamesString = periodListNamesString + Localization.GetString("ALResource",this.TenantName,str+"_Shared") + ",";
                        blnReturnValue = false;
                    }// end if SPI is null on Quarter

                }// end foreach

                if (!string.IsNullOrEmpty(periodListNamesString))
                {
                    // Drops only the trailing comma: with Q2 and Q4 missing, the list goes from
                    // 'name2,name4,' to 'name2,name4'. All missing quarters share this one error
                    // entry.
                    periodListNamesString = periodListNamesString.Remove(periodListNamesString.LastIndexOf(","), 1);
                    ErrorObj.Clear();
                    ErrorObj.Add("QUARTER", periodListNamesString);
                    counter += 1;
                    ErrMsg.AppendFormat(@"<ERROR>
                                                    <ERRORID>{0}</ERRORID>
                                                    <ERRORMESSAGE>{1}</ERRORMESSAGE>
                                                   </ERROR>", counter, Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_AdminEditForecastConfig_PeriodsForQuarterNotDefined", ErrorObj));
                }// end if periodListNamesString present



                ErrMsg.Append("</ERRORCOLLECTION>");


                // ErrorMessageXML is written only on this path, after the collection is closed.
                ErrorMessageXML = ErrMsg.ToString();
            }
            return blnReturnValue;
        }
        
        #endregion

        /// <summary>
        /// Pulls the three durations from ConfigDetails by their tag text and builds the main
        /// reallocation grid file first. Only when that returns no error and at least one duration
        /// is PERIODWISE are the period-wise grids built too; for example, plan YEARLY, level 1
        /// MONTHLY and level 2 PERIODWISE runs both builders. The result is null on success or the
        /// first builder's error XML, and the PERIODWISE comparison is case-sensitive.
        /// </summary>
        public string CreateUpdateConfigurationXMLs(string ConfigDetails)
        {
            string str_Error = null;
            string PlanForecastDuration = null;
            string Level1ForecastDuration = null;
            string Level2ForecastDuration = null;
            PlanForecastDuration = ALCommon.GetInnerValue(ref ConfigDetails, "<PLANFORECASTDURATION>", "</PLANFORECASTDURATION>");

            Level1ForecastDuration = ALCommon.GetInnerValue(ref ConfigDetails, "<MALEVEL1FORECASTDURATION>", "</MALEVEL1FORECASTDURATION>");

            Level2ForecastDuration = ALCommon.GetInnerValue(ref ConfigDetails, "<MALEVEL2FORECASTDURATION>", "</MALEVEL2FORECASTDURATION>");
            
            // The level-1 and level-2 durations go into the campaign and activity argument
            // positions of both builders.
            str_Error = createUpdateForecastReallocationGridConfigXML(PlanForecastDuration, Level1ForecastDuration, Level2ForecastDuration, ConfigDetails);

            if (string.IsNullOrEmpty(str_Error))
            {
                if (PlanForecastDuration == "PERIODWISE" || Level1ForecastDuration == "PERIODWISE" || Level2ForecastDuration == "PERIODWISE")
                {
                    str_Error = createUpdateRCForecastReallocationGridConfigXML(PlanForecastDuration, Level1ForecastDuration, Level2ForecastDuration, ConfigDetails);
                }
            }
           
            return str_Error;
        }

         /// <summary>
         /// Copies the year's reallocation grid file to the destination year, replacing an existing
         /// one, and on request also copies the three period-wise grid files. Both year values are
         /// checked for invalid file-name characters before any path is built. Every exception,
         /// including a rejected year or a failed copy, becomes error XML built from its message,
         /// and null means success. The main file is copied first, so it stays copied if a later
         /// period-wise copy fails.
         /// </summary>
         public string CopyForecastConfigxmls(string str_SourceYear, string str_DestinationYear,bool bool_IsPeriodConfig)
        {
            string errorSTR = null;
            string existingXMLPath = null;
            string newXMLPath = null;

            try
            {
                checkFileNamePart(str_SourceYear);
                checkFileNamePart(str_DestinationYear);
                existingXMLPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "ForecastReallocation_GridConfiguration_" + str_SourceYear);
                if (File.Exists(existingXMLPath))
                {
                    // The destination path is the configuration folder path with the file name and
                    // .xml appended. When the source file is missing, the copy is skipped without
                    // any error.
                    newXMLPath = ALSolutionCommon.GetConfigurationPath(TenantName, SolutionName) + "ForecastReallocation_GridConfiguration_" + str_DestinationYear + ".xml";
                    File.Copy(existingXMLPath, newXMLPath, true);
                }

                // if Duration is "PeriodWise", copying RCForecastPeriodwiseGridConfig Files also.
                if (bool_IsPeriodConfig)
                {
                    // Period-wise copies use File.Copy without overwrite. A destination year that
                    // already has one of those files raises an IOException, which ends up as the
                    // returned error XML.
                    CopyRCForecastPeriodWiseGridConfigFiles(str_SourceYear, str_DestinationYear);
                }
            }
            catch (Exception ex)
            {
                errorSTR = ALSolutionCommon.PrepareErrorXML(ex.Message);
            }

            return errorSTR;
        }

        /// <summary>
        /// Deletes the activity edit, activity read-only and plan period-wise grid files of one
        /// fiscal year, each only if it exists, so a year with no files is left as it is. Nothing
        /// is caught: a year with invalid file-name characters throws ArgumentException before any
        /// delete, and a failing File.Delete stops the remaining deletes.
        /// </summary>
        public void DeleteRCForecastPeriodWiseGridConfigFiles(string str_FiscalYear)
        {
            string str_RCForecastPeriodWiseGridConfigEditPath = null;

            checkFileNamePart(str_FiscalYear);
            str_RCForecastPeriodWiseGridConfigEditPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, null, "RCForecastPeriodwiseGridConfig_Activity_Edit_" + str_FiscalYear);
            
            if(File.Exists(str_RCForecastPeriodWiseGridConfigEditPath)) 
            {
                    File.Delete(str_RCForecastPeriodWiseGridConfigEditPath);
            }            

            str_RCForecastPeriodWiseGridConfigEditPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, null, "RCForecastPeriodwiseGridConfig_Activity_RO_" + str_FiscalYear);
            if(File.Exists(str_RCForecastPeriodWiseGridConfigEditPath)) 
            {
                    File.Delete(str_RCForecastPeriodWiseGridConfigEditPath);
            }  
            
            str_RCForecastPeriodWiseGridConfigEditPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, null, "RCForecastPeriodwiseGridConfig_Plan_" + str_FiscalYear);
            if(File.Exists(str_RCForecastPeriodWiseGridConfigEditPath)) 
            {
                    File.Delete(str_RCForecastPeriodWiseGridConfigEditPath);
            }
         }

         /// <summary>
         /// Copies each of the three period-wise grid files that exists for the source year to the
         /// same name with the destination year. Missing source files are skipped. An existing
         /// destination file throws IOException, and copies made before that remain.
         /// CopyForecastConfigxmls wraps these exceptions into error XML; direct callers receive
         /// them as thrown.
         /// </summary>
         public void CopyRCForecastPeriodWiseGridConfigFiles(string str_SrcFiscalYear, string str_DestFiscalYear)
         {
             string str_RCForecastPeriodWiseGridConfigEditPath = null;
             string str_RCForecastPeriodWiseGridConfigDestPath = null;

             checkFileNamePart(str_SrcFiscalYear);
             checkFileNamePart(str_DestFiscalYear);
             str_RCForecastPeriodWiseGridConfigEditPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, null, "RCForecastPeriodwiseGridConfig_Activity_Edit_" + str_SrcFiscalYear);
             
             if(File.Exists(str_RCForecastPeriodWiseGridConfigEditPath)) 
             {
                 str_RCForecastPeriodWiseGridConfigDestPath = ALSolutionCommon.GetConfigurationPath(TenantName, SolutionName) + "RCForecastPeriodwiseGridConfig_Activity_Edit_" + str_DestFiscalYear + ".xml";
                 File.Copy(str_RCForecastPeriodWiseGridConfigEditPath, str_RCForecastPeriodWiseGridConfigDestPath);
             }

             str_RCForecastPeriodWiseGridConfigEditPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, null, "RCForecastPeriodwiseGridConfig_Activity_RO_" + str_SrcFiscalYear);
             
             if(File.Exists(str_RCForecastPeriodWiseGridConfigEditPath)) 
             {
                 str_RCForecastPeriodWiseGridConfigDestPath = ALSolutionCommon.GetConfigurationPath(TenantName, SolutionName) + "RCForecastPeriodwiseGridConfig_Activity_RO_" + str_DestFiscalYear + ".xml";
                 File.Copy(str_RCForecastPeriodWiseGridConfigEditPath, str_RCForecastPeriodWiseGridConfigDestPath);
             }

             str_RCForecastPeriodWiseGridConfigEditPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, null, "RCForecastPeriodwiseGridConfig_Plan_" + str_SrcFiscalYear);

             if (File.Exists(str_RCForecastPeriodWiseGridConfigEditPath)) 
             {
                 str_RCForecastPeriodWiseGridConfigDestPath = ALSolutionCommon.GetConfigurationPath(TenantName, SolutionName) + "RCForecastPeriodwiseGridConfig_Plan_" + str_DestFiscalYear + ".xml";
                 File.Copy(str_RCForecastPeriodWiseGridConfigEditPath, str_RCForecastPeriodWiseGridConfigDestPath);
             }
         }

         /// <summary>
         /// Builds the period-wise grid files for one fiscal year from
         /// RCForecastPeriodwiseGridConfig_Template: the activity edit and read-only grids when
         /// level 1 or level 2 is PERIODWISE, and the plan grid when the plan is. Each grid gets
         /// one column per period, named HOURSP1, HOURSP2 and so on, placed between its fixed
         /// leading columns and TOTAL. Returns null on success or when period names can't be
         /// collected, and otherwise error XML built from the exception message.
         /// </summary>
         public string createUpdateRCForecastReallocationGridConfigXML(string str_PlanForecastDuration, string str_CampaignForecastDuration, string str_ActivityForecastDuration, string ConfigDetails)
         {
             string ReturnbleXML = null;
             string str_FiscalYear = null;
             string RCForecastingReallocationGridConfigTemplatePath = null;
             string RCForecastingReallocationGridConfigPath = null;
             XmlDocument ResultantTemplateXmldoc = null;
             XPathNavigator RCProductGridTemplateXPN = null;
             XPathNavigator headercolumnN = null;
             XPathNavigator tempHeadercolumnN = null;
             XPathNavigator leveldatacolumnN = null;
             XPathNavigator InsertEmptyRowN = null;
             Hashtable periodnames = null;
             int icolumnID = 1;
             
             try
             {
                 // The fiscal year is the text between the first FISCALYEAR tags and goes straight
                 // into the output file names, hence the file-name check before anything is
                 // written.
                 str_FiscalYear = ALCommon.GetInnerValue(ref ConfigDetails, "<FISCALYEAR>", "</FISCALYEAR>");

                 checkFileNamePart(str_FiscalYear);
                 // Null when the periods' abbreviations are not exactly P1..Pn. In that case no
                 // grid file is written and the method still returns null, as if it had succeeded.
                 periodnames = populatePeriodnames(ConfigDetails);

                 if (periodnames != null)
                 {
                     RCForecastingReallocationGridConfigTemplatePath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "RCForecastPeriodwiseGridConfig_Template");
                     ResultantTemplateXmldoc = new XmlDocument();
                     // All three sections come from one loaded template document. Each section is
                     // rewritten in place and written out before the next, and the template file
                     // on disk is never saved.
                     ResultantTemplateXmldoc.Load(RCForecastingReallocationGridConfigTemplatePath);
                     RCProductGridTemplateXPN = ResultantTemplateXmldoc.CreateNavigator();
                     // Both activity grids hang on one condition, so the edit and read-only files
                     // for a year are written together.
                     if (str_CampaignForecastDuration == "PERIODWISE" || str_ActivityForecastDuration == "PERIODWISE")
                    {
                        string str_HeaderColumn = null;
                        string str_LevelDataColumn = null;
                        string str_InsertEmptyRow = null;
                        string str_HeaderColumnTemp = null;
                        string str_LevelDataColumnTemp = null;
                        string str_InsertEmptyRowTemp = null;
                        // Period headers in the edit grid are numbered from 3: with four periods
                        // they get orders 3, 4, 5 and 6, and TOTAL gets 7. The read-only and plan
                        // grids start at 2 because they have one fixed column fewer before the
                        // periods.
                        int iHeaderOrder = 3;
                        icolumnID = 1;
                        // The HOURSP prototypes for header, data and empty row are captured as
                        // text first, because the loop below writes over document nodes and each
                        // period needs an unedited copy.
                        headercolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/header/headercolumn [@name='HOURSP']");
                        str_HeaderColumnTemp = headercolumnN.OuterXml;

                        leveldatacolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/levels/level/datafield [@name='HOURSP']");
                        str_LevelDataColumnTemp = leveldatacolumnN.OuterXml;

                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/insert_empty_row/griddata/gridnode/data/datafield [@name='HOURSP']");
                        str_InsertEmptyRowTemp = InsertEmptyRowN.OuterXml;

                        // The fixed leading columns go into the output strings before the periods,
                        // which puts them first in the rebuilt sections. The navigators end on the
                        // RESOURCECATID nodes, whose markup is already captured, and the loop uses
                        // those nodes as scratch.
                        headercolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/header/headercolumn [@name='RESCATFORECASTID']");
                        str_HeaderColumn = str_HeaderColumn + headercolumnN.OuterXml;
                        headercolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/header/headercolumn [@name='RESOURCECATID']");
                        str_HeaderColumn = str_HeaderColumn + headercolumnN.OuterXml;
                        leveldatacolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/levels/level/datafield [@name='RESCATFORECASTID']");
                        str_LevelDataColumn = str_LevelDataColumn + leveldatacolumnN.OuterXml;
                        leveldatacolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/levels/level/datafield [@name='RESOURCECATID']");
                        str_LevelDataColumn = str_LevelDataColumn + leveldatacolumnN.OuterXml;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/insert_empty_row/griddata/gridnode/data/datafield [@name='RESCATFORECASTID']");
                        str_InsertEmptyRow = str_InsertEmptyRow + InsertEmptyRowN.OuterXml;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/insert_empty_row/griddata/gridnode/data/datafield [@name='RESOURCECATID']");
                        str_InsertEmptyRow = str_InsertEmptyRow + InsertEmptyRowN.OuterXml;
                        // Keys P1..Pn match the table filled by populatePeriodnames, so every
                        // lookup finds a name. icolumnID also forms the column names and
                        // placeholder values.
                        while (icolumnID <= periodnames.Count)
                        {
                            string str_HourSP = null;
                            string str_PeriodName = null;
                            str_HourSP = "HOURSP" + icolumnID;
                            str_PeriodName = (string)periodnames["P" + icolumnID];
                            str_PeriodName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_PeriodName); // this line to replace period name to be valid for xml
                            // Setting OuterXml replaces the node under the navigator with a fresh
                            // copy of the header prototype and leaves the navigator on that copy,
                            // so each period starts from the template values. The replaced node is
                            // only scratch, since the header section's contents are overwritten
                            // from the accumulated string after the loop.
                            headercolumnN.OuterXml = str_HeaderColumnTemp;
                            // Each MoveToAttribute is paired with MoveToParent, so the navigator
                            // returns to the element before the next attribute. If an attribute is
                            // missing, MoveToAttribute returns false without moving, and that
                            // value stays as in the template. For period 2 the column becomes name
                            // HOURSP2, with the period's cleaned name as displaytextid.
                            if (headercolumnN.MoveToAttribute("order", ""))
                            {
                                headercolumnN.SetValue(iHeaderOrder.ToString());
                                iHeaderOrder += 1;
                                headercolumnN.MoveToParent();
                            }// end if move to order
                            if (headercolumnN.MoveToAttribute("name", ""))
                            {
                                headercolumnN.SetValue(str_HourSP);
                                headercolumnN.MoveToParent();
                            }// end if move to name
                            if (headercolumnN.MoveToAttribute("displaytextid", ""))
                            {
                                headercolumnN.SetValue(str_PeriodName);
                                headercolumnN.MoveToParent();
                            }// end if move to displaytextid
                            str_HeaderColumn = str_HeaderColumn + headercolumnN.OuterXml;
                            tempHeadercolumnN = null;
                            leveldatacolumnN.OuterXml = str_LevelDataColumnTemp;
                            // The column number is put into both placeholder values of the data
                            // field: for period 2, $HOURSPC becomes $HOURSP2C and $HOURSPR becomes
                            // $HOURSP2R. If the prototype lacks either leveldatacolumn,
                            // SelectSingleNode returns null, the call on it throws, and the whole
                            // method ends in error XML.
                            tempHeadercolumnN = leveldatacolumnN.SelectSingleNode("data/leveldatacolumn [@value='$HOURSPC']");
                            if (tempHeadercolumnN.MoveToAttribute("value", ""))
                            {
                                tempHeadercolumnN.SetValue("$HOURSP" + icolumnID + "C");
                                tempHeadercolumnN.MoveToParent();
                            }// end id move to attribute "value"
                            tempHeadercolumnN = leveldatacolumnN.SelectSingleNode("data/leveldatacolumn [@value='$HOURSPR']");
                            if (tempHeadercolumnN.MoveToAttribute("value", ""))
                            {
                                tempHeadercolumnN.SetValue("$HOURSP" + icolumnID + "R");
                                tempHeadercolumnN.MoveToParent();
                            }// end id move to attribute "value"
                            if (leveldatacolumnN.MoveToAttribute("name", ""))
                            {
                                leveldatacolumnN.SetValue("HOURSP" + icolumnID);
                                leveldatacolumnN.MoveToParent();
                            }// end if move to name
                            str_LevelDataColumn = str_LevelDataColumn + leveldatacolumnN.OuterXml;
                            tempHeadercolumnN = null;
                            InsertEmptyRowN.OuterXml = str_InsertEmptyRowTemp;
                            // The empty-row field is numbered the same way through the text
                            // attributes of its name elements, so the header, data and empty-row
                            // entries of one period all carry the same HOURSPn.
                            tempHeadercolumnN = InsertEmptyRowN.SelectSingleNode("name [@text='$HOURSPC']");
                            if (tempHeadercolumnN.MoveToAttribute("text", ""))
                            {
                                tempHeadercolumnN.SetValue("$HOURSP" + icolumnID + "C");
                                tempHeadercolumnN.MoveToParent();
                            }// end id move to attribute "text"
                            tempHeadercolumnN = InsertEmptyRowN.SelectSingleNode("name [@text='$HOURSPR']");
                            if (tempHeadercolumnN.MoveToAttribute("text", ""))
                            {
                                tempHeadercolumnN.SetValue("$HOURSP" + icolumnID + "R");
                                tempHeadercolumnN.MoveToParent();
                            }// end id move to attribute "text"
                            if (InsertEmptyRowN.MoveToAttribute("name", ""))
                            {
                                InsertEmptyRowN.SetValue("HOURSP" + icolumnID);
                                InsertEmptyRowN.MoveToParent();
                            }// end if move to name
                            str_InsertEmptyRow = str_InsertEmptyRow + InsertEmptyRowN.OuterXml;
                            tempHeadercolumnN = null;
                            icolumnID += 1;
                        }
                        // TOTAL follows the last period with the next order number. Its data and
                        // empty-row fields are appended as they stand in the template.
                        headercolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/header/headercolumn [@name='TOTAL']");
                        if (headercolumnN.MoveToAttribute("order", ""))
                        {
                            headercolumnN.SetValue(iHeaderOrder.ToString());
                            iHeaderOrder += 1;
                            headercolumnN.MoveToParent();
                        }// end if move to order
                        str_HeaderColumn = str_HeaderColumn + headercolumnN.OuterXml;
                        leveldatacolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/levels/level/datafield [@name='TOTAL']");
                        str_LevelDataColumn = str_LevelDataColumn + leveldatacolumnN.OuterXml;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/insert_empty_row/griddata/gridnode/data/datafield [@name='TOTAL']");
                        str_InsertEmptyRow = str_InsertEmptyRow + InsertEmptyRowN.OuterXml;
                        // The three section contents are replaced wholesale by the accumulated
                        // strings. This drops every node the loop used as scratch and leaves fixed
                        // columns, periods and TOTAL, in that order.
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/header");
                        InsertEmptyRowN.InnerXml = str_HeaderColumn;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/levels/level");
                        InsertEmptyRowN.InnerXml = str_LevelDataColumn;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT/gridconfiguration/insert_empty_row/griddata/gridnode/data");
                        InsertEmptyRowN.InnerXml = str_InsertEmptyRow;
                        // The output goes under the shared installation directory, in the tenant's
                        // and solution's Configuration/XML folder, joined with double slashes, and
                        // File.WriteAllText overwrites any existing file for the year. Only the
                        // inner XML of ACTIVITYEDIT is written, so the file holds the section's
                        // children without that wrapper element.
                        RCForecastingReallocationGridConfigPath = ALSolutionCommon.GetInstallationDirSharedPath() + "//" + TenantName + "//" + SolutionName + "//Configuration//XML//" + "RCForecastPeriodwiseGridConfig_Activity_Edit_" + str_FiscalYear + ".xml";
                        File.WriteAllText(RCForecastingReallocationGridConfigPath, RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYEDIT").InnerXml);

                        // Reset for the read-only grid, which has no RESCATFORECASTID column. Only
                        // RESOURCECATID precedes the periods, so ordering starts at 2.
                        str_HeaderColumn = null;
                        str_LevelDataColumn = null;
                        str_InsertEmptyRow = null;
                        iHeaderOrder = 2;
                        icolumnID = 1;
                        headercolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/header/headercolumn [@name='HOURSP']");
                        str_HeaderColumnTemp = headercolumnN.OuterXml;

                        leveldatacolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/levels/level/datafield [@name='HOURSP']");
                        str_LevelDataColumnTemp = leveldatacolumnN.OuterXml;

                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/insert_empty_row/griddata/gridnode/data/datafield [@name='HOURSP']");
                        str_InsertEmptyRowTemp = InsertEmptyRowN.OuterXml;
                        headercolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/header/headercolumn [@name='RESOURCECATID']");
                        str_HeaderColumn = str_HeaderColumn + headercolumnN.OuterXml;
                        leveldatacolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/levels/level/datafield [@name='RESOURCECATID']");
                        str_LevelDataColumn = str_LevelDataColumn + leveldatacolumnN.OuterXml;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/insert_empty_row/griddata/gridnode/data/datafield [@name='RESOURCECATID']");
                        str_InsertEmptyRow = str_InsertEmptyRow + InsertEmptyRowN.OuterXml;
                        while (icolumnID <= periodnames.Count)
                        {
                            string str_HourSP = null;
                            string str_PeriodName = null;
                            str_HourSP = "HOURSP" + icolumnID;
                            str_PeriodName = (string)periodnames["P" + icolumnID];
                            str_PeriodName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_PeriodName); // this line to replace period name to be valid for xml
                            headercolumnN.OuterXml = str_HeaderColumnTemp;
                            if (headercolumnN.MoveToAttribute("order", ""))
                            {
                                headercolumnN.SetValue(iHeaderOrder.ToString());
                                iHeaderOrder += 1;
                                headercolumnN.MoveToParent();
                            }// end if move to order
                            if (headercolumnN.MoveToAttribute("name", ""))
                            {
                                headercolumnN.SetValue(str_HourSP);
                                headercolumnN.MoveToParent();
                            }// end if move to name
                            if (headercolumnN.MoveToAttribute("displaytextid", ""))
                            {
                                headercolumnN.SetValue(str_PeriodName);
                                headercolumnN.MoveToParent();
                            }// end if move to displaytextid
                            str_HeaderColumn = str_HeaderColumn + headercolumnN.OuterXml;
                            tempHeadercolumnN = null;
                            leveldatacolumnN.OuterXml = str_LevelDataColumnTemp;
                            tempHeadercolumnN = leveldatacolumnN.SelectSingleNode("data/leveldatacolumn [@value='$HOURSPC']");
                            if (tempHeadercolumnN.MoveToAttribute("value", ""))
                            {
                                tempHeadercolumnN.SetValue("$HOURSP" + icolumnID + "C");
                                tempHeadercolumnN.MoveToParent();
                            }// end id move to attribute "value"
                            tempHeadercolumnN = leveldatacolumnN.SelectSingleNode("data/leveldatacolumn [@value='$HOURSPR']");
                            if (tempHeadercolumnN.MoveToAttribute("value", ""))
                            {
                                tempHeadercolumnN.SetValue("$HOURSP" + icolumnID + "R");
                                tempHeadercolumnN.MoveToParent();
                            }// end id move to attribute "value"
                            if (leveldatacolumnN.MoveToAttribute("name", ""))
                            {
                                leveldatacolumnN.SetValue("HOURSP" + icolumnID);
                                leveldatacolumnN.MoveToParent();
                            }// end if move to name
                            str_LevelDataColumn = str_LevelDataColumn + leveldatacolumnN.OuterXml;
                            tempHeadercolumnN = null;
                            InsertEmptyRowN.OuterXml = str_InsertEmptyRowTemp;
                            tempHeadercolumnN = InsertEmptyRowN.SelectSingleNode("name [@text='$HOURSPC']");
                            if (tempHeadercolumnN.MoveToAttribute("text", ""))
                            {
                                tempHeadercolumnN.SetValue("$HOURSP" + icolumnID + "C");
                                tempHeadercolumnN.MoveToParent();
                            }// end id move to attribute "text"
                            tempHeadercolumnN = InsertEmptyRowN.SelectSingleNode("name [@text='$HOURSPR']");
                            if (tempHeadercolumnN.MoveToAttribute("text", ""))
                            {
                                tempHeadercolumnN.SetValue("$HOURSP" + icolumnID + "R");
                                tempHeadercolumnN.MoveToParent();
                            }// end id move to attribute "text"
                            if (InsertEmptyRowN.MoveToAttribute("name", ""))
                            {
                                InsertEmptyRowN.SetValue("HOURSP" + icolumnID);
                                InsertEmptyRowN.MoveToParent();
                            }// end if move to name
                            str_InsertEmptyRow = str_InsertEmptyRow + InsertEmptyRowN.OuterXml;
                            tempHeadercolumnN = null;
                            icolumnID += 1;
                        }
                        headercolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/header/headercolumn [@name='TOTAL']");
                        if (headercolumnN.MoveToAttribute("order", ""))
                        {
                            headercolumnN.SetValue(iHeaderOrder.ToString());
                            iHeaderOrder += 1;
                            headercolumnN.MoveToParent();
                        }// end if move to order
                        str_HeaderColumn = str_HeaderColumn + headercolumnN.OuterXml;
                        leveldatacolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/levels/level/datafield [@name='TOTAL']");
                        str_LevelDataColumn = str_LevelDataColumn + leveldatacolumnN.OuterXml;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/insert_empty_row/griddata/gridnode/data/datafield [@name='TOTAL']");
                        str_InsertEmptyRow = str_InsertEmptyRow + InsertEmptyRowN.OuterXml;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/header");
                        InsertEmptyRowN.InnerXml = str_HeaderColumn;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/levels/level");
                        InsertEmptyRowN.InnerXml = str_LevelDataColumn;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO/gridconfiguration/insert_empty_row/griddata/gridnode/data");
                        InsertEmptyRowN.InnerXml = str_InsertEmptyRow;
                        RCForecastingReallocationGridConfigPath = ALSolutionCommon.GetInstallationDirSharedPath() + "//" + TenantName + "//" + SolutionName + "//Configuration//XML//" + "RCForecastPeriodwiseGridConfig_Activity_RO_" + str_FiscalYear + ".xml";
                        File.WriteAllText(RCForecastingReallocationGridConfigPath, RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/ACTIVITYRO").InnerXml);
                    }

                    // The plan grid is built independently of the activity grids, so a
                    // configuration where only the plan is PERIODWISE writes just this file.
                    if (str_PlanForecastDuration == "PERIODWISE")
                    {
                        string str_HeaderColumn = null;
                        string str_LevelDataColumn = null;
                        string str_InsertEmptyRow = null;
                        string str_HeaderColumnTemp = null;
                        string str_LevelDataColumnTemp = null;
                        string str_InsertEmptyRowTemp = null;
                        int iHeaderOrder = 2;

                        icolumnID = 1;
                        headercolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/header/headercolumn [@name='HOURSP']");
                        str_HeaderColumnTemp = headercolumnN.OuterXml;

                        leveldatacolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/levels/level/datafield [@name='HOURSP']");
                        str_LevelDataColumnTemp = leveldatacolumnN.OuterXml;

                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/insert_empty_row/griddata/gridnode/data/datafield [@name='HOURSP']");
                        str_InsertEmptyRowTemp = InsertEmptyRowN.OuterXml;
                        headercolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/header/headercolumn [@name='RESOURCECATID']");
                        str_HeaderColumn = str_HeaderColumn + headercolumnN.OuterXml;
                        leveldatacolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/levels/level/datafield [@name='RESOURCECATID']");
                        str_LevelDataColumn = str_LevelDataColumn + leveldatacolumnN.OuterXml;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/insert_empty_row/griddata/gridnode/data/datafield [@name='RESOURCECATID']");
                        str_InsertEmptyRow = str_InsertEmptyRow + InsertEmptyRowN.OuterXml;
                        while (icolumnID <= periodnames.Count)
                        {
                            string str_HourSP = null;
                            string str_PeriodName = null;
                            str_HourSP = "HOURSP" + icolumnID;
                            str_PeriodName = (string)periodnames["P" + icolumnID];
                            str_PeriodName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_PeriodName); // this line to replace period name to be valid for xml
                            headercolumnN.OuterXml = str_HeaderColumnTemp;
                            if (headercolumnN.MoveToAttribute("order", ""))
                            {
                                headercolumnN.SetValue(iHeaderOrder.ToString());
                                iHeaderOrder += 1;
                                headercolumnN.MoveToParent();
                            }// end if move to order
                            if (headercolumnN.MoveToAttribute("name", ""))
                            {
                                headercolumnN.SetValue(str_HourSP);
                                headercolumnN.MoveToParent();
                            }// end if move to name
                            if (headercolumnN.MoveToAttribute("displaytextid", ""))
                            {
                                headercolumnN.SetValue(str_PeriodName);
                                headercolumnN.MoveToParent();
                            }// end if move to displaytextid
                            str_HeaderColumn = str_HeaderColumn + headercolumnN.OuterXml;
                            tempHeadercolumnN = null;
                            leveldatacolumnN.OuterXml = str_LevelDataColumnTemp;

                            // Only the $HOURSPR placeholder is numbered in the plan grid; a
                            // $HOURSPC in its template would be left as it is.
                            tempHeadercolumnN = leveldatacolumnN.SelectSingleNode("data/leveldatacolumn [@value='$HOURSPR']");
                            if (tempHeadercolumnN.MoveToAttribute("value", ""))
                            {
                                tempHeadercolumnN.SetValue("$HOURSP" + icolumnID + "R");
                                tempHeadercolumnN.MoveToParent();
                            }// end id move to attribute "value"
                            if (leveldatacolumnN.MoveToAttribute("name", ""))
                            {
                                leveldatacolumnN.SetValue("HOURSP" + icolumnID);
                                leveldatacolumnN.MoveToParent();
                            }// end if move to name
                            str_LevelDataColumn = str_LevelDataColumn + leveldatacolumnN.OuterXml;
                            tempHeadercolumnN = null;

                            InsertEmptyRowN.OuterXml = str_InsertEmptyRowTemp;

                            tempHeadercolumnN = InsertEmptyRowN.SelectSingleNode("name [@text='$HOURSPR']");
                            if (tempHeadercolumnN.MoveToAttribute("text", ""))
                            {
                                tempHeadercolumnN.SetValue("$HOURSP" + icolumnID + "R");
                                tempHeadercolumnN.MoveToParent();
                            }// end id move to attribute "text"
                            if (InsertEmptyRowN.MoveToAttribute("name", ""))
                            {
                                InsertEmptyRowN.SetValue("HOURSP" + icolumnID);
                                InsertEmptyRowN.MoveToParent();
                            }// end if move to name
                            str_InsertEmptyRow = str_InsertEmptyRow + InsertEmptyRowN.OuterXml;
                            tempHeadercolumnN = null;
                            icolumnID += 1;
                        }

                        headercolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/header/headercolumn [@name='TOTAL']");
                        if (headercolumnN.MoveToAttribute("order", ""))
                        {
                            headercolumnN.SetValue(iHeaderOrder.ToString());
                            iHeaderOrder += 1;
                            headercolumnN.MoveToParent();
                        }// end if move to order
                        str_HeaderColumn = str_HeaderColumn + headercolumnN.OuterXml;
                        leveldatacolumnN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/levels/level/datafield [@name='TOTAL']");
                        str_LevelDataColumn = str_LevelDataColumn + leveldatacolumnN.OuterXml;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/insert_empty_row/griddata/gridnode/data/datafield [@name='TOTAL']");
                        str_InsertEmptyRow = str_InsertEmptyRow + InsertEmptyRowN.OuterXml;

                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/header");
                        InsertEmptyRowN.InnerXml = str_HeaderColumn;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/levels/level");
                        InsertEmptyRowN.InnerXml = str_LevelDataColumn;
                        InsertEmptyRowN = RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN/gridconfiguration/insert_empty_row/griddata/gridnode/data");
                        InsertEmptyRowN.InnerXml = str_InsertEmptyRow;
                        RCForecastingReallocationGridConfigPath = ALSolutionCommon.GetInstallationDirSharedPath() + "//" + TenantName + "//" + SolutionName + "//Configuration//XML//" + "RCForecastPeriodwiseGridConfig_Plan_" + str_FiscalYear + ".xml";
                        // Written like the activity files, but from the PLAN section and to the
                        // RCForecastPeriodwiseGridConfig_Plan name for the year.
                        File.WriteAllText(RCForecastingReallocationGridConfigPath, RCProductGridTemplateXPN.SelectSingleNode("TemplateGridConfiguration/PLAN").InnerXml);
                    }          
                 }              
             }
             catch (Exception ex)
             {
                 // Any exception, such as a missing template node or an unwritable folder, becomes
                 // error XML from its message. Files already written for earlier sections stay on
                 // disk.
                 ReturnbleXML = ALSolutionCommon.PrepareErrorXML(ex.Message);
             }

             return ReturnbleXML;
         }

         /// <summary>
         /// Gets the stored configuration for the year through StrategicPlanner_Helper. It
         /// describes which periods or months belong to each quarter as FORECASTQUARTERS XML in the
         /// first out parameter and passes the configuration XML out through the second. The result
         /// is null on success and error XML otherwise; on early errors the quarter XML stays null.
         /// </summary>
         public string GetForecastQuarterDefinitions(string FiscalYear, out string ForecastQuarterDefinitionXML, out string ForecastConfigurationXML)
         {
             StrategicPlanner_Helper obj_SPHelper = null;
             XPathDocument xdocPeriodXML = null;
             XPathNodeIterator xpathIterator_Periods = null;

             string str_Quarter = null;
             string str_Q1Durations = null;
             string str_Q2Durations = null;
             string str_Q3Durations = null;
             string str_Q4Durations = null;
             string str_Error = null;
             
             // Both outs are cleared first so every return path, the catch included, leaves them
             // assigned. The configuration out keeps whatever the helper returned, even when a
             // later step fails.
             ForecastQuarterDefinitionXML = null;
             ForecastConfigurationXML = null;
             try
             {
                obj_SPHelper = new StrategicPlanner_Helper(SessionID, UserID, TenantName, CurrentLanguage);
                
                // Helper errors are returned as they are.
                str_Error = obj_SPHelper.GetForecastConfiguration(FiscalYear, out ForecastConfigurationXML);

                if (!string.IsNullOrEmpty(str_Error))
                {
                    return str_Error;
                }

                else
                {
                    if (string.IsNullOrEmpty(ForecastConfigurationXML))
                    {
                        str_Error = ALSolutionCommon.PrepareErrorXML("ERR_SP_Forecast_NoForecastConfigExists", Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_Forecast_NoForecastConfigExists"));
                        return str_Error;
                    }
                    else
                    {
                        // DURATIONTYPE is read as the text between its tags. A missing or empty
                        // value counts as CALENDAR, and the value is upper-cased before matching,
                        // so 'period' also selects the period case.
                        str_Quarter = ALCommon.GetInnerValue(ref ForecastConfigurationXML, "<DURATIONTYPE>", "</DURATIONTYPE>");
                        if (string.IsNullOrEmpty(str_Quarter))
                        {
                            str_Quarter = "CALENDAR";
                        }// end if durationType is blank

                        switch (str_Quarter.ToUpper())
                        {
                            case "PERIOD":
                                {
                                    xdocPeriodXML = new XPathDocument(new StringReader(ForecastConfigurationXML));
                                    // The path starts at FORECASTCONFIGURATIONCOLLECTION, so the
                                    // helper's XML must wrap the configuration in that element. If
                                    // it does not, Count is 0 and the no-period error is returned.
                                    xpathIterator_Periods = xdocPeriodXML.CreateNavigator().Select("FORECASTCONFIGURATIONCOLLECTION/FORECASTCONFIGURATION/FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS");

                                    if (xpathIterator_Periods.Count == 0)
                                    {
                                        str_Error = ALSolutionCommon.PrepareErrorXML("ERR_SP_PERIODDOESNOTEXIST", Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_PERIODDOESNOTEXIST"));
                                        return str_Error;
                                    }// end if no period in forecast configuration

                                    // Abbreviations are appended per quarter in document order
                                    // with $AL$ after each, so Q1 holding P1 and P2 gives
                                    // 'P1$AL$P2$AL$' with a trailing separator. Quarter codes are
                                    // matched case-sensitively, and a period with any other
                                    // quarter value is left out. A quarter with no periods yields
                                    // an empty QUARTERDURATIONS element.
                                    foreach (XPathNavigator forecastQuartersNavigator in xpathIterator_Periods)
                                    {
                                        switch (forecastQuartersNavigator.SelectSingleNode("QUARTER").InnerXml)
                                        {
                                            case "Q1":
                                                str_Q1Durations = str_Q1Durations + forecastQuartersNavigator.SelectSingleNode("PERIODABBREVIATION").InnerXml + "$AL$";
                                                break;
                                            case "Q2":
                                                str_Q2Durations = str_Q2Durations + forecastQuartersNavigator.SelectSingleNode("PERIODABBREVIATION").InnerXml + "$AL$";
                                                break;
                                            case "Q3":
                                                str_Q3Durations = str_Q3Durations + forecastQuartersNavigator.SelectSingleNode("PERIODABBREVIATION").InnerXml + "$AL$";
                                                break;
                                            case "Q4":
                                                str_Q4Durations = str_Q4Durations + forecastQuartersNavigator.SelectSingleNode("PERIODABBREVIATION").InnerXml + "$AL$";
                                                break;
                                        }// end switch string quarter
                                    }// end foreach

                                    ForecastQuarterDefinitionXML = "<FORECASTQUARTERS>"
                                                                 + "<QUARTER><QUARTERNAME>Q1</QUARTERNAME><QUARTERDURATIONS>" + str_Q1Durations + "</QUARTERDURATIONS></QUARTER>"
                                                                 + "<QUARTER><QUARTERNAME>Q2</QUARTERNAME><QUARTERDURATIONS>" + str_Q2Durations + "</QUARTERDURATIONS></QUARTER>"
                                                                 + "<QUARTER><QUARTERNAME>Q3</QUARTERNAME><QUARTERDURATIONS>" + str_Q3Durations + "</QUARTERDURATIONS></QUARTER>"
                                                                 + "<QUARTER><QUARTERNAME>Q4</QUARTERNAME><QUARTERDURATIONS>" + str_Q4Durations + "</QUARTERDURATIONS></QUARTER>"
                                                                 + "</FORECASTQUARTERS>";
                                    return str_Error;
                                }// end case period

                            // if DurationType is calendar, then, starting (or fiscal) month wise month will be main quarter
                            default:
                                // Every other duration type, CALENDAR included, gets fixed slots
                                // M1 to M12, three per quarter, written here without a trailing
                                // separator.
                                ForecastQuarterDefinitionXML = "<FORECASTQUARTERS><QUARTER><QUARTERNAME>Q1</QUARTERNAME><QUARTERDURATIONS>M1$AL$M2$AL$M3</QUARTERDURATIONS></QUARTER><QUARTER><QUARTERNAME>Q2</QUARTERNAME><QUARTERDURATIONS>M4$AL$M5$AL$M6</QUARTERDURATIONS></QUARTER><QUARTER><QUARTERNAME>Q3</QUARTERNAME><QUARTERDURATIONS>M7$AL$M8$AL$M9</QUARTERDURATIONS></QUARTER><QUARTER><QUARTERNAME>Q4</QUARTERNAME><QUARTERDURATIONS>M10$AL$M11$AL$M12</QUARTERDURATIONS></QUARTER></FORECASTQUARTERS>";
                                return str_Error;

                                // end default
                        }// end switch
                    }// end if else config nulll
                }// end if else error!= null
             }// end outer try
             catch (Exception ex)
             {
                 // Any exception is wrapped under the code
                 // ERR_SP_Forecast_GetForecastQuarterDefinitionsFails, with the exception message
                 // as text.
                 str_Error = ALSolutionCommon.PrepareErrorXML("ERR_SP_Forecast_GetForecastQuarterDefinitionsFails", ex.Message);
                 return str_Error;
             }
        }// GetForecastQuarterDefinitions

         /// <summary>
         /// Gets Forecast Period Name or Month Name depending upon the parameters
         /// </summary>
         /// <param name="ActivityLevel">Required param</param>
         /// <param name="PlanDuration">Required param</param>
         /// <param name="MALevel1Duration">Required param</param>
         /// <param name="MALevel2Duration">Required param</param>
         /// <param name="PeriodOrMonthAbbreviation">Required param</param>
         /// <param name="ForecastConfigurationXML">Required param</param>
         /// <returns>Forecast Period Name or Month Name as string</returns>
         public string GetForecastPeriodNameOrMonthName(ulong ActivityLevel,string PlanDuration,string MALevel1Duration,string MALevel2Duration,string PeriodOrMonthAbbreviation,string ForecastConfigurationXML)
        {
            // Picks the duration for the level: 0 uses PlanDuration, 1 uses MALevel1Duration and
            // any other value uses MALevel2Duration; an empty duration gives an empty result. It
            // then returns a localized year label for YEARLY, a quarter label for QUARTERLY, a
            // month name for MONTHLY, or the configured PERIODNAME for PERIODWISE. Durations and
            // abbreviations are matched case-sensitively.
            XPathDocument doc2 = null;
            XPathNavigator doc2_NAV = null;            
            string str_Duration = null;
            string str_MonthNum = null;
            string str_Return = null;
            try
            {
                str_Return = "";
                switch(ActivityLevel)
                {
                    case 0:
                        {
                            if (!string.IsNullOrEmpty(PlanDuration))
                            {
                                str_Duration = PlanDuration;
                            }
                            break;
                        }
                    case 1:
                        {
                            if (!string.IsNullOrEmpty(MALevel1Duration))
                            {
                                str_Duration = MALevel1Duration;
                            }
                            break;
                        }
                    default:
                        {
                            if (!string.IsNullOrEmpty(MALevel2Duration))
                            {
                                str_Duration = MALevel2Duration;
                            }
                            break;
                        }
                } // end switch

                if (!string.IsNullOrEmpty(str_Duration))
                {                   
                    switch (str_Duration)
                    {
                        case "YEARLY":
                            {
                                str_Return = global::Welbeza.Localization.GetString("ALResource", TenantName, "SP_Year_Shared");
                                break;
                            }
                        case "QUARTERLY":
                            {
                                // Only Q1 to Q4 map to labels; any other abbreviation under
                                // QUARTERLY returns an empty string.
                                if (!string.IsNullOrEmpty(PeriodOrMonthAbbreviation))
                                {
                                    switch (PeriodOrMonthAbbreviation)
                                    {
                                        case "Q1":
                                            {
                                                str_Return = global::Welbeza.Localization.GetString("ALResource", TenantName, "SP_Q1_Shared");
                                                break;
                                            }
                                        case "Q2":
                                            {
                                                str_Return = global::Welbeza.Localization.GetString("ALResource", TenantName, "SP_Q2_Shared");
                                                break;
                                            }
                                        case "Q3":
                                            {
                                                str_Return = global::Welbeza.Localization.GetString("ALResource", TenantName, "SP_Q3_Shared");
                                                break;
                                            }
                                        case "Q4":
                                            {
                                                str_Return = global::Welbeza.Localization.GetString("ALResource", TenantName, "SP_Q4_Shared");
                                                break;
                                            }
                                    }
                                    // end switch
                                }
                                break;
                            }
                        case "MONTHLY":
                            {
                                if (!string.IsNullOrEmpty(PeriodOrMonthAbbreviation))
                                {
                                    // Every M is removed and the rest is parsed as the month
                                    // number, so 'M7' gives 7 and 'M12' gives 12. Text that is not
                                    // a number after removal makes Convert.ToInt32 throw
                                    // FormatException, which reaches the caller.
                                    str_MonthNum = PeriodOrMonthAbbreviation.Replace("M", "");
                                    if (!string.IsNullOrEmpty(str_MonthNum))
                                    {
                                        str_Return = ALSolutionCommon.GetMonthNameUsingMonthNumber(TenantName, Convert.ToInt32(str_MonthNum), false);
                                        if (string.IsNullOrEmpty(str_MonthNum))
                                        {
                                            str_Return = "";
                                        }
                                    }
                                }
                                break;
                            }
                        case "PERIODWISE":
                            {
                                if (!string.IsNullOrEmpty(PeriodOrMonthAbbreviation) && !string.IsNullOrEmpty(ForecastConfigurationXML))
                                {
                                    doc2 = new XPathDocument(new StringReader(ForecastConfigurationXML));
                                    if (doc2 != null)
                                    {
                                        // Finds the first FORECASTPERIODS anywhere in the document
                                        // whose PERIODABBREVIATION text equals the abbreviation
                                        // and returns its PERIODNAME markup; no match leaves the
                                        // empty result. The abbreviation sits inside single quotes
                                        // in the expression, so one containing an apostrophe makes
                                        // the expression invalid, and the XPathException reaches
                                        // the caller.
                                        doc2_NAV = doc2.CreateNavigator().SelectSingleNode("//FORECASTPERIODS[PERIODABBREVIATION/text()='"+PeriodOrMonthAbbreviation+"']/PERIODNAME");
                                        if (doc2_NAV != null)
                                        {
                                            str_Return = doc2_NAV.InnerXml;
                                        }
                                    }
                                }
                                break;
                            }
                    }// end switch
                }//end if blank
                // str_Return starts as an empty string, so every unmatched duration or
                // abbreviation returns "" rather than null.
                return str_Return;
            }//end try
            catch(Exception ex)
            {
                throw ex;
            }//end try-catch
        }//end function GetForecastPeriodNameOrMonthName

        #region Private Methods

        /// <summary>
        /// Ranks quarter codes Q1..Q4 as 1..4, ignoring case. Null, empty or any other text ranks
        /// 0, which lets ValidateConfiguredPeriods compare neighbouring periods' quarters as
        /// numbers.
        /// </summary>
        private int getPriorityOfQuarter(string str_Quarter)
        {
            int Priority = 0;
            if (!string.IsNullOrEmpty(str_Quarter))
            {
                switch (str_Quarter.ToUpper())
                {
                    case "Q1":
                        Priority = 1;
                        break;
                    case "Q2":
                        Priority = 2;
                        break;
                    case "Q3":
                        Priority = 3;
                        break;
                    case "Q4":
                        Priority = 4;
                        break;
                }
            }
            return Priority;
        }

        /// <summary>
        /// Guards values that are joined into file names. Null and empty pass, while any character
        /// from Path.GetInvalidFileNameChars throws ArgumentException naming the value. That set
        /// includes '/' on every platform and also '\' and ':' on Windows, so 'FY/2' is rejected
        /// and 'FY2' passes.
        /// </summary>
        private static void checkFileNamePart(string value)
        {
            if (!string.IsNullOrEmpty(value) && value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Invalid fiscal year: " + value);
            }
        }

        /// <summary>
        /// Writes the per-year ForecastReallocation_GridConfiguration file. It starts from that
        /// year's existing file when one exists, otherwise from the shared template, then fills
        /// each level's PERIOD column with data and header markup for that level's duration. Level
        /// depth 0 takes the plan duration, 1 the campaign duration and deeper levels the activity
        /// duration. Returns null on success, the first level's error XML, or error XML from any
        /// exception.
        /// </summary>
        private string createUpdateForecastReallocationGridConfigXML(string str_PlanForecastDuration, string str_CampaignForecastDuration, string str_ActivityForecastDuration, string ConfigDetails)
         {
             int numberOfPeriods = 0;
             bool flag = false;
             string ReturnbleXML = null;
             string str_FiscalYear = null;
             string ForecastingReallocationGridConfigTemplatePath = null;
             string ForecastingReallocationGridConfigPath = null;
             string ForecastDurationType = null;
             string SolutionPath = null;
             string FiscalMonth = null;
             string ForecastTitle = null;
             string DataInnerXML = null;
             string HeaderInnerXML = null;
             XmlDocument ResultantTemplateXmldoc = null;
             XPathNavigator ProductGridTemplateXPN = null;
             XPathNavigator headercolumnN = null;
             XPathNodeIterator levelIT = null;
             XPathNavigator levelerrorN = null;
             XPathNavigator levelheadercolumnN = null;
             XPathNavigator infoN = null;
             XPathNavigator solConfigProductGridTemplateXPN = null;
             StrategicPlanner_Helper obj_SPHelper = null;

             try
             {
                 str_FiscalYear = ALCommon.GetInnerValue(ref ConfigDetails, "<FISCALYEAR>", "</FISCALYEAR>");

                 checkFileNamePart(str_FiscalYear);
                 obj_SPHelper = new StrategicPlanner_Helper(SessionID, UserID, TenantName, CurrentLanguage);
                 SolutionPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "SolutionConfiguration");
                 ForecastingReallocationGridConfigTemplatePath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "ForecastReallocation_GridConfiguration");
                 // GetConfigurationXMLPath is asked for the year's file. When it gives null or
                 // empty, the path is formed under the shared installation folder so a new file
                 // can be created there.
                 ForecastingReallocationGridConfigPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "ForecastReallocation_GridConfiguration_" + str_FiscalYear);
                 if (string.IsNullOrEmpty(ForecastingReallocationGridConfigPath))
                 {
                     ForecastingReallocationGridConfigPath = ALSolutionCommon.GetInstallationDirSharedPath() + "//" + TenantName + "//" + SolutionName + "//Configuration//XML//" + "ForecastReallocation_GridConfiguration_" + str_FiscalYear + ".xml";
                 }

                 solConfigProductGridTemplateXPN = obj_SPHelper.GetSolutionConfigNav();
                 obj_SPHelper = new StrategicPlanner_Helper(SessionID, UserID, TenantName, CurrentLanguage);

                 // Title and fiscal month come from the solution configuration. If either node is
                 // missing, .Value on null throws and the method returns error XML before any file
                 // is touched.
                 ForecastTitle = solConfigProductGridTemplateXPN.SelectSingleNode("SolutionConfiguration/FORECASTINFO/FORECASTTITLE").Value;
                 FiscalMonth = solConfigProductGridTemplateXPN.SelectSingleNode("SolutionConfiguration/FISCALMONTH").Value;

                 // An existing year file is reloaded and edited, keeping everything in it outside
                 // the PERIOD columns; only a new file gets the title set below.
                 if (File.Exists(ForecastingReallocationGridConfigPath))
                 {
                     ForecastingReallocationGridConfigTemplatePath = ForecastingReallocationGridConfigPath;
                 }
                 else
                 {
                     flag = true;
                 }

                 ResultantTemplateXmldoc = new XmlDocument();
                 ResultantTemplateXmldoc.Load(ForecastingReallocationGridConfigTemplatePath);
                 ProductGridTemplateXPN = ResultantTemplateXmldoc.CreateNavigator();

                 if(flag)
                 {
                     infoN = ProductGridTemplateXPN.SelectSingleNode("/gridconfiguration/header/headercolumn[@name = 'NHVALUE']");
                     if (infoN != null && infoN.MoveToAttribute("displaytextid", ""))
                     {
                         // Single quotes in the title are doubled, so A'B becomes A''B. The new
                         // file is saved at once with the title, so it exists even if a later
                         // level fails. When the NHVALUE column or its displaytextid is missing,
                         // nothing is saved here and the file is first written at the end.
                         infoN.SetValue(ForecastTitle.Replace("'","''"));
                         ResultantTemplateXmldoc.Save(ForecastingReallocationGridConfigPath);
                     }
                 }

                 // Paths start at /gridconfiguration, so both the template and the saved year
                 // files must have that root element. With no levels nothing changes, and the
                 // document is saved as loaded.
                 levelIT = ProductGridTemplateXPN.Select("/gridconfiguration/levels/level");
                 if (levelIT.Count > 0)
                 {
                     while (levelIT.MoveNext())
                     {
                         levelerrorN = levelIT.Current;
                         headercolumnN = levelerrorN.SelectSingleNode("datafield[@name='PERIOD']/data");
                         levelheadercolumnN = levelerrorN.SelectSingleNode("datafield[@name='PERIOD']/header");
                         // depth must be an integer attribute. A missing one reads as empty text,
                         // which Convert.ToInt16 rejects with FormatException, ending in error
                         // XML.
                         numberOfPeriods = Convert.ToInt16(levelerrorN.GetAttribute("depth", "")) ;
                         switch (numberOfPeriods)
                         {
                             case 0:
                                 ForecastDurationType = str_PlanForecastDuration;
                                 break;
                             case 1:
                                 ForecastDurationType = str_CampaignForecastDuration;
                                break;
                             default:
                                 ForecastDurationType = str_ActivityForecastDuration;
                                break;
                         }
                         // An error from this call is returned at once, so this level is not
                         // written and the grid file is not saved.
                         ReturnbleXML = getLevelDataAndHeaderInnerXMLs(FiscalMonth, ForecastDurationType, numberOfPeriods, ref DataInnerXML, ref HeaderInnerXML, ConfigDetails);
                         if (!string.IsNullOrEmpty(ReturnbleXML))
                         {
                             return ReturnbleXML;
                         }
                         // DataInnerXML and HeaderInnerXML are carried across iterations through
                         // ref, so a duration that getLevelDataAndHeaderInnerXMLs doesn't
                         // recognise leaves them as the previous level set them. A level without a
                         // PERIOD datafield makes these assignments throw on a null navigator.
                         headercolumnN.InnerXml = DataInnerXML;
                         levelheadercolumnN.InnerXml = HeaderInnerXML;
                     }// end while
                 }// end if
                 // Saved once after all levels. A level error returned above therefore leaves the
                 // file as it was before this call, or holding only the title if it was new.
                 ResultantTemplateXmldoc.Save(ForecastingReallocationGridConfigPath);
             }
             catch (Exception ex)
             {
                 ReturnbleXML = ALSolutionCommon.PrepareErrorXML(ex.Message);
             }

             return ReturnbleXML;
         }

         /// <summary>
         /// Produces the inner markup of the PERIOD data and header for one level and duration from
         /// the Administration_ForecastReallocationGrid_Configuration XML, returning both through
         /// the ref strings. Placeholders are rewritten per level: level 0 turns ENTITY$LEVEL$ into
         /// PLAN, and other levels turn ENTITY into ACTIVITY and $LEVEL$ into the number. For
         /// example, ENTITY$LEVEL$X becomes PLANX at level 0 and ACTIVITY2X at level 2. Returns
         /// null on success or error XML; an unknown duration sets nothing.
         /// </summary>
         private string getLevelDataAndHeaderInnerXMLs(string str_FiscalMonth, string str_ForecastConfig,int i_Level,ref string str_DataInnerXML,ref string str_DataHeaderInnerXML,string ConfigDetails)
         {
             int iFiscalMonth = 0;
             int iNewValue = 0;
             int iActualValue = 0;
             StringBuilder appendStringBuilder = null;
             string searchString = null;
             string LevelValueStr = null;
             string str_PeriodConfig = null;
             string str_PeriodHeader = null;
             string strXSLTFiles = null;
             string str_Error = null;
             XPathDocument xPathDocSource = null;
             XPathNodeIterator xpath_PeriodNode = null;
             XPathNavigator clonedXPN = null;
             XPathNavigator selectNodes = null;
             StringBuilder HeaderStrBuilder = null;
             XmlDocument doc = null;
             XPathNavigator docSourceNav = null;
             XPathNavigator xpath_DataColNav = null;
             XPathNavigator xpath_HeadColNav = null;
             XPathNavigator tempXPN = null;
             XPathNodeIterator xpath_NonPeriodIT = null;
             XPathNodeIterator xpath_LevelHeadIT = null;
             StrategicPlanner_Helper obj_SPHelper = null;
             
             try
             {
                obj_SPHelper = new StrategicPlanner_Helper(SessionID, UserID, TenantName, CurrentLanguage);
                 // Loaded on every call, so once per level. The loaded copy is changed through the
                 // navigators below but never saved.
                 strXSLTFiles = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "Administration_ForecastReallocationGrid_Configuration");
                 doc = new XmlDocument();
                 doc.Load(strXSLTFiles);
                 docSourceNav = doc.CreateNavigator();  
                 // The duration is upper-cased, so monthly and MONTHLY match alike. A null
                 // duration throws and comes back as error XML.
                 switch (str_ForecastConfig.ToUpper())
                 {
                     case "YEARLY":
                         xpath_HeadColNav = docSourceNav.SelectSingleNode("/CONFIGURATION/YEARLY/HEADERCOLUMN").Clone();
                         xpath_NonPeriodIT = docSourceNav.Select("/CONFIGURATION/YEARLY/DATACOLUMN/leveldatacolumn");
                         if (xpath_NonPeriodIT.Count > 0)
                         {
                            appendStringBuilder = new StringBuilder(150);
                            // Only the first YEARLY data column is used. If there is none, the
                            // data ref keeps its earlier value while the header is still replaced.
                            if (xpath_NonPeriodIT.MoveNext())
                            {
                                tempXPN = xpath_NonPeriodIT.Current;
                                LevelValueStr = tempXPN.GetAttribute("value","");
                                if(i_Level == 0)
                                {
                                    LevelValueStr = LevelValueStr.Replace("ENTITY$LEVEL$", "PLAN");
                                }// end if == 0
                                else
                                {
                                    LevelValueStr = LevelValueStr.Replace("ENTITY", "ACTIVITY");
                                    LevelValueStr = LevelValueStr.Replace("$LEVEL$", i_Level.ToString());
                                }
                                // Clone copies only the position, not the node, so after SetValue
                                // through tempXPN the clone's OuterXml already shows the rewritten
                                // value. The clone is used for output because tempXPN has moved
                                // onto the attribute.
                                clonedXPN = tempXPN.Clone();
                                if (tempXPN.MoveToAttribute("value",""))
                                {
                                    tempXPN.SetValue(LevelValueStr);
                                }
                                appendStringBuilder.Append(clonedXPN.OuterXml);
                            }// end if move next
                            str_DataInnerXML = appendStringBuilder.ToString();
                         }// end if > 0
                         str_DataHeaderInnerXML = xpath_HeadColNav.InnerXml;
                         break;
                     case "QUARTERLY":
                         xpath_HeadColNav = docSourceNav.SelectSingleNode("/CONFIGURATION/QUARTERLY/HEADERCOLUMN").Clone();
                         xpath_NonPeriodIT = docSourceNav.Select("/CONFIGURATION/QUARTERLY/DATACOLUMN/leveldatacolumn");
                         if (xpath_NonPeriodIT.Count > 0)
                         {
                             appendStringBuilder = new StringBuilder(500);
                             // Unlike YEARLY, every QUARTERLY and MONTHLY data column is rewritten
                             // and appended in document order.
                             while (xpath_NonPeriodIT.MoveNext())
                             {
                                 tempXPN = xpath_NonPeriodIT.Current;
                                 LevelValueStr = tempXPN.GetAttribute("value", "");
                                 if (i_Level == 0)
                                 {
                                     LevelValueStr = LevelValueStr.Replace("ENTITY$LEVEL$", "PLAN");
                                 }// end if == 0
                                 else
                                 {
                                     LevelValueStr = LevelValueStr.Replace("ENTITY", "ACTIVITY");
                                     LevelValueStr = LevelValueStr.Replace("$LEVEL$", i_Level.ToString());
                                 }
                                 clonedXPN = tempXPN.Clone();

                                 if (tempXPN.MoveToAttribute("value", ""))
                                 {
                                     tempXPN.SetValue(LevelValueStr);
                                 }
                                 appendStringBuilder.Append(clonedXPN.OuterXml);
                             }// end while
                         }// end if  > 0
                         str_DataInnerXML = appendStringBuilder.ToString();
                         str_DataHeaderInnerXML = xpath_HeadColNav.InnerXml;
                         break;
                     case "MONTHLY":
                         appendStringBuilder = new StringBuilder(1500);
                         xpath_HeadColNav = docSourceNav.SelectSingleNode("/CONFIGURATION/MONTHLY/HEADERCOLUMN").Clone();
                         xpath_NonPeriodIT = docSourceNav.Select("/CONFIGURATION/MONTHLY/DATACOLUMN/leveldatacolumn");
                         if (xpath_NonPeriodIT.Count > 0)
                         {
                             while (xpath_NonPeriodIT.MoveNext())
                             {
                                 tempXPN = xpath_NonPeriodIT.Current;
                                 LevelValueStr = tempXPN.GetAttribute("value", "");
                                 if (i_Level == 0)
                                 {
                                     LevelValueStr = LevelValueStr.Replace("ENTITY$LEVEL$", "PLAN");
                                 }// end if == 0
                                 else
                                 {
                                     LevelValueStr = LevelValueStr.Replace("ENTITY", "ACTIVITY");
                                     LevelValueStr = LevelValueStr.Replace("$LEVEL$", i_Level.ToString());
                                 }
                                 clonedXPN = tempXPN.Clone();

                                 if (tempXPN.MoveToAttribute("value", ""))
                                 {
                                     tempXPN.SetValue(LevelValueStr);
                                 }
                                 appendStringBuilder.Append(clonedXPN.OuterXml);
                             }// end while
                         }// end if  > 0
                         str_DataInnerXML = appendStringBuilder.ToString();
                        // The builder is emptied and reused for the month headers once the data
                        // markup has been taken from it.
                        appendStringBuilder.Remove(0, appendStringBuilder.ToString().Length);
                        xpath_LevelHeadIT = xpath_HeadColNav.Select("levelheadercolumn");
                        if (xpath_LevelHeadIT.Count > 0)
                        {
                            // Month headers are rotated to the fiscal year: offset n shows month
                            // fiscalMonth + n - 1, wrapped past 12. With a fiscal month of 4,
                            // offset 1 shows month 4, and offset 10 gives 13, shown as month 1.
                            iFiscalMonth = obj_SPHelper.GetMonthNumeric(str_FiscalMonth);

                            while (xpath_LevelHeadIT.MoveNext())
                            {
                                tempXPN = xpath_LevelHeadIT.Current;
                                LevelValueStr = tempXPN.GetAttribute("value", "");
                                clonedXPN = tempXPN.Clone();
                                if (tempXPN.MoveToAttribute("value", ""))
                                {
                                    // The value loses its first two characters and any $ before
                                    // parsing, so what remains must be the numeric offset. Other
                                    // text makes Convert.ToInt16 throw, and the method returns
                                    // error XML.
                                    searchString = LevelValueStr.Substring(2);
                                    if (searchString.Contains("$"))
                                    {
                                        searchString = searchString.Replace("$", "");
                                    }
                                    iActualValue = Convert.ToInt16(searchString);
                                    iNewValue = iFiscalMonth + (iActualValue - 1);
                                    if (iNewValue > 12)
                                    {
                                        iNewValue = iNewValue - 12;
                                    }
                                    searchString = obj_SPHelper.GetLocalizedMonthSTR(iNewValue,false);
                                    // The whole header value is swapped for the localized month
                                    // name.
                                    tempXPN.SetValue(LevelValueStr.Replace(LevelValueStr, searchString));
                                }// end if head 
                                appendStringBuilder.Append(clonedXPN.OuterXml);
                            }// end while head
                        }// end if head column
                         str_DataHeaderInnerXML = appendStringBuilder.ToString();
                         break;
                     case "PERIODWISE":
                             // PERIODWISE treats the section's HEADERCOLUMN and DATACOLUMN inner
                             // markup as text templates and repeats them once per period instead
                             // of editing nodes.
                             xpath_HeadColNav = docSourceNav.SelectSingleNode("/CONFIGURATION/PERIODWISE/HEADERCOLUMN");
                             xpath_DataColNav = docSourceNav.SelectSingleNode("/CONFIGURATION/PERIODWISE/DATACOLUMN");

                            xPathDocSource = new XPathDocument(new StringReader(ConfigDetails));
                            selectNodes = xPathDocSource.CreateNavigator();
                            // Periods are taken in ConfigDetails document order, and the path
                            // expects FORECASTCONFIGURATION as the root element. With no periods,
                            // both results are empty strings.
                            xpath_PeriodNode = selectNodes.Select("FORECASTCONFIGURATION/FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS");

                            appendStringBuilder = new StringBuilder(500);
                            HeaderStrBuilder = new StringBuilder(100);
                            while (xpath_PeriodNode.MoveNext())
                            {
                                if (i_Level == 0)
                                {
                                    str_PeriodConfig = xpath_DataColNav.InnerXml.Replace("ENTITY$LEVEL$", "PLAN");
                                }// end if == 0
                                else
                                {
                                    str_PeriodConfig = xpath_DataColNav.InnerXml.Replace("ENTITY", "ACTIVITY");
                                    str_PeriodConfig = str_PeriodConfig.Replace("$LEVEL$", i_Level.ToString());
                                }
                                // $PERIODNUMBER$ receives the period's number, and $PERIOD$ in the
                                // header receives its name after TrimAndReplaceSpecialChars.
                                // Period 3 therefore gives a data block carrying 3 and a header
                                // carrying that period's cleaned name.
                                str_PeriodConfig = str_PeriodConfig.Replace("$PERIODNUMBER$", xpath_PeriodNode.Current.SelectSingleNode("PERIODNUMBER").InnerXml);
                                str_PeriodHeader = xpath_HeadColNav.InnerXml.Replace("$PERIOD$",ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpath_PeriodNode.Current.SelectSingleNode("PERIODNAME").InnerXml));
                                appendStringBuilder.Append(str_PeriodConfig);
                                HeaderStrBuilder.Append(str_PeriodHeader);
                    }// end while for
                            str_DataInnerXML = appendStringBuilder.ToString();
                            str_DataHeaderInnerXML = HeaderStrBuilder.ToString();
                        break;
                }// end switch
             }
             catch (Exception ex)
             {
                 // Exceptions become error XML from their message, and the ref strings keep
                 // whatever was assigned before the failure.
                 str_Error = ALSolutionCommon.PrepareErrorXML(ex.Message);
             }
             return str_Error;
         }

          /// <summary>
          /// Maps P1, P2, … to PERIODNAME by looking up each abbreviation in turn, up to the number
          /// of FORECASTPERIODS present. Returns null when any abbreviation in that range is
          /// missing, e.g. three periods abbreviated P1, P2 and P4 stop at P3, and also when there
          /// are no periods. Invalid XML or a period without PERIODNAME throws to the caller.
          /// </summary>
          private Hashtable populatePeriodnames(string ConfigDetails)
         {
             int index = 1;
             Hashtable periodHashTable = null;
             XmlDocument xdocPeriod = null;
             XPathNavigator xpathNav_Period = null;
             XPathNavigator xpathNavnew_Period = null;
             XPathNodeIterator xpathIterator_Periods = null;

             xdocPeriod = new XmlDocument();
             xdocPeriod.LoadXml(ConfigDetails);
             xpathNav_Period = xdocPeriod.CreateNavigator();
             xpathIterator_Periods = xpathNav_Period.Select("FORECASTCONFIGURATION/FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS");
             periodHashTable = new Hashtable();

             // Count equals the number of periods, so the table gets exactly one entry per period
             // only when the abbreviations are P1..Pn. Two periods sharing P1 leave P2 unfound and
             // give null.
             while (index <= xpathIterator_Periods.Count)
             {
                 // The lookup takes the first period with that abbreviation, so a later period
                 // with the same abbreviation is not read.
                 xpathNavnew_Period =  xpathNav_Period.SelectSingleNode("FORECASTCONFIGURATION/FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS [PERIODABBREVIATION='P" + index + "']");
                 if (xpathNavnew_Period != null)
                 {
                     periodHashTable.Add("P" + index, xpathNavnew_Period.SelectSingleNode("PERIODNAME").Value);
                     index = index + 1;
                 }// end if check with count
                 else
                 {
                     return null;
                 }// index
             }// end while

             if (periodHashTable.Count > 0)
             {
                 return periodHashTable;
             }
             return null;
         }
        #endregion
    }// end class
}// end namespace
