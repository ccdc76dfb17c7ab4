/*
 * Builds forecast period information for a plan's resource category forecast screens. One method
 * rewrites the column captions in a caller-supplied grid configuration XML. It uses either twelve
 * month/year labels starting at the fiscal month or the period names read from the fiscal year's
 * forecast configuration. Two methods read that configuration: one for its duration type, one for
 * four quarter summaries with each quarter's first start date, last end date and bracketed period
 * names. A fourth derives four calendar quarters from a fiscal start month and year alone, and a
 * separate method runs a hierarchical search for a marketing activity and reports its plan's lock
 * flag.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Data;
using System.Text;

using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        /// <summary>
        /// ProcessGridConfigXMLForResCatForecast Method processes the grid configuration xml.
        /// Here it gets the months and fiscal year based on periodicity
        /// </summary>
        public void ProcessGridConfigXMLForResCatForecast (string ResCatForecastDuration, string FiscalYear, string FiscalMonthValue, ref XmlDocument GridConfigurationXMLDoc )
        {
            //variable declarations
            int intFiscalMonth = 0;       
            // strHeaderText holds the localized short month name of the current column; it
            // replaces the $MONTH$ token in the tenant's year-month format below.
            string strHeaderText = null;   
            string iStrFiscalYear = FiscalYear; // fiscal year has to be incremented by one when fiscal month goes to next year
            // These three strings are reused across loop iterations in both branches and are
            // overwritten before each use.
            string Fiscalmonth="",EndFiscalperiod="",startFiscalperiod="";
            XPathNavigator mNavigator = null;

            // Only the exact, case-sensitive values MONTHLY and PERIODWISE are handled; any other
            // duration leaves GridConfigurationXMLDoc unchanged. The navigators edit the
            // XmlDocument in place, so the ref document is the method's only output.
            if (ResCatForecastDuration == "MONTHLY")
            {
                // A zero result skips the whole monthly block and leaves every HOURSM column
                // caption as it was.
                intFiscalMonth = GetMonthNumeric(FiscalMonthValue);
                if(intFiscalMonth != 0)
                {
                    // Columns HOURSM1 to HOURSM12 get consecutive months starting at the fiscal
                    // month. Example: fiscal month 10 and fiscal year Y give HOURSM1 to HOURSM3
                    // months 10 to 12 of Y, then the wrap below gives HOURSM4 to HOURSM12 months 1
                    // to 9 of Y+1.
                    for(int i = 1;i <= 12; i++)
                    {
                        strHeaderText = GetLocalizedShortMonth(intFiscalMonth);
                        // Column names are matched exactly, so a grid without a given HOURSMn
                        // column just skips that caption while the month and year still advance
                        // for the next column.
                        mNavigator = GridConfigurationXMLDoc.CreateNavigator().SelectSingleNode("gridconfiguration/header/headercolumn [@name='HOURSM"+i+"']");
                        if(mNavigator != null)
                        {
                            // The format is fetched again for every column and its $MONTH$ and
                            // $YEAR$ tokens are replaced; a format lacking a token keeps its
                            // literal text for that part.
                            Fiscalmonth = ALSolutionCommon.GetYearMonthFormat(TenantName);
                            Fiscalmonth = Fiscalmonth.Replace("$MONTH$",strHeaderText);
                            Fiscalmonth = Fiscalmonth.Replace("$YEAR$",iStrFiscalYear);

                            // MoveToAttribute moves the navigator onto an existing displaytextid
                            // attribute so SetValue overwrites it, and MoveToParent returns it to
                            // the headercolumn element. When the attribute is absent the navigator
                            // stays on the element, which is where CreateAttribute must be called
                            // to add it.
                            if(mNavigator.MoveToAttribute("displaytextid",""))
                            {
                                mNavigator.SetValue(Fiscalmonth);
                                mNavigator.MoveToParent();
                            }
                            else
                            {
                                mNavigator.CreateAttribute("","displaytextid","",Fiscalmonth);                                                                
                            }
                        }
                        // Fiscal month ends with 12 next iteration it has to be 1 so fiscal year is incremented by one
                        intFiscalMonth = intFiscalMonth + 1;
                        if(intFiscalMonth > 12)
                        {
                            intFiscalMonth = intFiscalMonth-12;
                            if(Convert.ToDouble(FiscalYear) == Convert.ToDouble(iStrFiscalYear))
                            {
                                iStrFiscalYear = (Convert.ToDouble(iStrFiscalYear) + 1).ToString();
                            }
                        }                        
                    }
                }
            }
            else if(ResCatForecastDuration == "PERIODWISE")
            {
                // These locals are scoped to the period-wise branch; the configuration XML comes
                // back through strInputXml.
                string strInputXml=null,strForecastData=null;
                XmlDocument xmlDoc=null;
                XPathNodeIterator xNodeToDefArr=null;

                // GetForecastConfiguration returns a status string and hands back the
                // configuration XML through the out parameter; only an empty status lets the
                // periods be applied, otherwise the grid is left untouched.
                strForecastData = GetForecastConfiguration(FiscalYear,out strInputXml);
                if (string.IsNullOrEmpty(strForecastData))
                {
                    xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(strInputXml);
                    // Each FORECASTPERIODS node maps one period onto one grid column, in document
                    // order; a later period with the same abbreviation overwrites an earlier
                    // caption.
                    xNodeToDefArr = xmlDoc.CreateNavigator().Select("FORECASTCONFIGURATIONCOLLECTION/FORECASTCONFIGURATION/FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS");
                    while (xNodeToDefArr.MoveNext())
                    {
                        //Getting Required field values from stream xml
                        startFiscalperiod = null;   EndFiscalperiod = null;
                        // PERIODABBREVIATION and PERIODNAME must both exist on every period, since
                        // SelectSingleNode returns null for a missing child and reading Value from
                        // it throws NullReferenceException. The abbreviation picks the column, the
                        // name becomes its caption.
                        startFiscalperiod = xNodeToDefArr.Current.SelectSingleNode("PERIODABBREVIATION").Value;
                        EndFiscalperiod = xNodeToDefArr.Current.SelectSingleNode("PERIODNAME").Value;

                        // The period name goes through the special character trimming and
                        // replacement before it is written as display text.
                        EndFiscalperiod = ALSpecialCharHandling.TrimAndReplaceSpecialChars(EndFiscalperiod);
                        
                        // Unlike the monthly branch the column key has no M, so a period with
                        // abbreviation X targets headercolumn HOURSX; periods whose column is
                        // absent are skipped.
                        mNavigator = GridConfigurationXMLDoc.CreateNavigator().SelectSingleNode("gridconfiguration/header/headercolumn [@name='HOURS"+startFiscalperiod+"']");
                        if (mNavigator != null)
                        {
                            if (mNavigator.MoveToAttribute("displaytextid", ""))
                            {
                                mNavigator.SetValue(EndFiscalperiod);
                                mNavigator.MoveToParent();
                            }
                            else
                            {
                                mNavigator.CreateAttribute("", "displaytextid", "", EndFiscalperiod);
                            }
                        }
                    }                    
                }
            }


        }

        /// <summary>
        /// IsPlanLockedForRCFEditing Method returns the search result with MarketingActivityRCForecastLocked flag
        /// </summary>
        /// <returns>IsPlanLocked</returns>
        public string IsPlanLockedForRCFEditing(string ActivityID, out string IsPlanLocked, out System.Xml.XPath.XPathNavigator Plannavigator)
        {
            #region Variable Declarations
            // Every local starts null so the out values are defined on all paths, including a
            // failed search.
            System.Text.StringBuilder sbSearchXML = null;
            string strSearchResult = null;
            string strOutputXML = null;
            SearchConfiguration objSearchConfig = null;
            XPathDocument xpdocument = null;
            XPathNavigator xpnMAStatusNavigator = null;

            // Both out values stay null unless the search succeeds and a PLAN node is found, so
            // callers must check them for null.
            IsPlanLocked = null;
            Plannavigator = null;
            #endregion

            #region Search Xml
            sbSearchXML = new System.Text.StringBuilder(500);
            // The search targets the marketing activity whose MARKETINGACTIVITYID equals
            // ActivityID. Through both plan relationships it pulls the plan's fiscal year,
            // forecast lock flag, lock time and lock session, and through RESCAT_FORECAST_LOCKEDBY
            // the locking user's id, names, login, email and status. ActivityID goes through
            // SecurityElement.Escape, which turns XML special characters into entities, so they
            // are sent as text rather than markup.
            sbSearchXML.AppendFormat(@"<SEARCH>
                                          <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                          <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                          <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                          <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                          <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
                                              <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                              </FILTER>
                                            </FILTERLIST>
                                            <SELECTLIST>
                                              <EXPRESSION>
                                                <FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>
                                                <ALIAS>MARKETINGACTIVITYID</ALIAS>
                                              </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='PLAN_MARKETINGACTIVITIES'>
                                                <SELECTLIST>
                                                 <EXPRESSION>
                                                    <FIELDNAME>FISCALYEAR</FIELDNAME>
                                                    <ALIAS>FISCALYEAR</ALIAS>
                                                  </EXPRESSION>
                                                  <EXPRESSION>
                                                    <FIELDNAME>ISRCFORECASTLOCKED</FIELDNAME>
                                                    <ALIAS>ISRCFORECASTLOCKED</ALIAS>
                                                  </EXPRESSION>
                                                  <EXPRESSION>
                                                    <FIELDNAME>RCFORECASTLOCKEDON</FIELDNAME>
                                                    <ALIAS>RCFORECASTLOCKEDON</ALIAS>
                                                  </EXPRESSION>
                                                  <EXPRESSION>
                                                    <FIELDNAME>RCFORECASTLOCKEDSESSION</FIELDNAME>
                                                    <ALIAS>RCFORECASTLOCKEDSESSION</ALIAS>
                                                  </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='RESCAT_FORECAST_LOCKEDBY'>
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
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='MARKETING_ACTIVITIES_FOR_PLAN'>
                                                <SELECTLIST>
                                                 <EXPRESSION>
                                                    <FIELDNAME>FISCALYEAR</FIELDNAME>
                                                    <ALIAS>FISCALYEAR</ALIAS>
                                                  </EXPRESSION> 
                                                 <EXPRESSION>
                                                    <FIELDNAME>ISRCFORECASTLOCKED</FIELDNAME>
                                                    <ALIAS>ISRCFORECASTLOCKED</ALIAS>
                                                  </EXPRESSION>
                                                  <EXPRESSION>
                                                    <FIELDNAME>RCFORECASTLOCKEDON</FIELDNAME>
                                                    <ALIAS>RCFORECASTLOCKEDON</ALIAS>
                                                  </EXPRESSION>
                                                  <EXPRESSION>
                                                    <FIELDNAME>RCFORECASTLOCKEDSESSION</FIELDNAME>
                                                    <ALIAS>RCFORECASTLOCKEDSESSION</ALIAS>
                                                  </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='RESCAT_FORECAST_LOCKEDBY'>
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
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                           </TARGETENTITY>
                                        </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, System.Security.SecurityElement.Escape(ActivityID));

            #endregion Search Xml

            // The search object is built from the same session, user, tenant and language values
            // written into SESSIONINFO.
            objSearchConfig = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            // GetHierarchialData returns a status string and writes the result XML into
            // strOutputXML; that status is passed straight back to the caller, and the output is
            // read only when it is empty.
            strSearchResult = objSearchConfig.GetHierarchialData(sbSearchXML.ToString(), ref strOutputXML);


            if (string.IsNullOrEmpty(strSearchResult))
            {
                // A read-only XPathDocument is enough here because the result is only queried,
                // never edited.
                xpdocument = new XPathDocument(new System.IO.StringReader(strOutputXML));
                // The plan may hang off either relationship: PLAN_MARKETINGACTIVITIES is checked
                // first and wins when both hold a plan, otherwise MARKETING_ACTIVITIES_FOR_PLAN is
                // used. If neither has a PLAN node, both out values stay null while the empty
                // status is still returned.
                if (xpdocument.CreateNavigator().SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/PLAN_MARKETINGACTIVITIES/PLAN") != null)
                {
                    xpnMAStatusNavigator = xpdocument.CreateNavigator().SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/PLAN_MARKETINGACTIVITIES/PLAN");
                }
                else if (xpdocument.CreateNavigator().SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/MARKETING_ACTIVITIES_FOR_PLAN/PLAN") != null)
                {
                    xpnMAStatusNavigator = xpdocument.CreateNavigator().SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/MARKETING_ACTIVITIES_FOR_PLAN/PLAN");
                }

                if (xpnMAStatusNavigator != null)
                {
                    // ISRCFORECASTLOCKED is returned as its raw string; a PLAN node without that
                    // child throws NullReferenceException. Plannavigator keeps the PLAN node so
                    // callers can read the other selected fields, such as the lock session or the
                    // locking user, without a second search.
                    IsPlanLocked = xpnMAStatusNavigator.SelectSingleNode("ISRCFORECASTLOCKED").Value;
                    Plannavigator = xpnMAStatusNavigator;
                }
            }
            return strSearchResult;
        }
        /// <summary>
        /// Get Forecast Duration for the Selected Fiscalyear
        /// </summary>
        public string GetForeCastDurationType (string Fiscalyear)
        {
           string strInputXml=null;
           XPathDocument xpdocument = null;
           XPathNavigator navigator =null,durationnav=null;
           string strDurationType = null;
           try
           {
               // The status from GetForecastConfiguration is ignored here and only strInputXml is
               // parsed. A null strInputXml makes the StringReader constructor throw
               // ArgumentNullException, which the catch below rethrows.
               GetForecastConfiguration(Fiscalyear, out strInputXml);
               xpdocument = new XPathDocument(new System.IO.StringReader(strInputXml));
               navigator = xpdocument.CreateNavigator();
               // Only the first FORECASTCONFIGURATION element is consulted when the collection
               // holds several.
               durationnav = navigator.SelectSingleNode("FORECASTCONFIGURATIONCOLLECTION/FORECASTCONFIGURATION/DURATIONTYPE");
               if (durationnav != null)
               {
                   // InnerXml returns the element's content as markup, which for plain text is the
                   // duration value itself; a configuration without DURATIONTYPE returns null.
                   strDurationType = durationnav.InnerXml;
                   return strDurationType;
               }
               else
                   return null;
           }
           catch (Exception ex)
           {
               throw ex;
           }
          
        }

        /// <summary>
        /// Get Fiscal Year Forecast Periods for the Selected Fiscalyear
        /// </summary>
        public List<DurationsHelper> GetFiscalYearForcastPeriodDurations(string Fiscalyear,string DurationType)
        {
            string strInputXml = null;
            XPathDocument xpdocument = null;
            List<DurationsHelper> lst_Helper = null;
            DurationsHelper obj_Help = null;
            StringBuilder builder = null,builder2=null;
            XmlDocument xmlDoc = null;
            XmlNodeList xmlNodelist = null;
            string strYear = null, strmonth = null, strDay = null,strQ1="Q1", strQ2 = "Q2",strQ3 = "Q3",strQ4 = "Q4";
            string strPeriodNames = null, strPeriodNames2 = null, strPeriodNames3 = null, strPeriodNames4 = null, strEndYear = null, strEndMonth = null, strEndDay = null,strQ1StartDate=null,strQ1EndDate=null,strQ2StartDate=null,strQ2EndDate=null, strQ3StartDate = null, strQ3EndDate = null, strQ4StartDate = null, strQ4EndDate = null;
           
            List<DurationsHelper> lst_Res = null;
           

            try
            {
                // Unlike the grid method the status is not checked; only a null strInputXml stops
                // processing, and then the method returns null.
                GetForecastConfiguration(Fiscalyear, out strInputXml);
                if (strInputXml != null)
                {
                    xpdocument = new XPathDocument(new System.IO.StringReader(strInputXml));
                    lst_Helper = new List<DurationsHelper>();
                    xmlDoc = new XmlDocument();
                    // The XmlDocument is loaded from the same string and supplies the period
                    // nodes; its default settings drop whitespace-only text, so ENDDATE's
                    // positional children below are elements.
                    xmlDoc.Load(new System.IO.StringReader(strInputXml));
                    xmlNodelist =  xmlDoc.SelectNodes("FORECASTCONFIGURATIONCOLLECTION/FORECASTCONFIGURATION/FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS");
                   
                    // Each period becomes a DurationsHelper whose dates are rebuilt as day, month
                    // and year joined by hyphens, using the stored text as is, so no zero padding
                    // is added.
                    foreach (XmlNode xnode in xmlNodelist)
                    {
                        strYear = null; strmonth = null; strDay = null; strEndYear = null; strEndMonth = null; strEndDay = null;
                        builder = new StringBuilder();
                        builder2 = new StringBuilder();
                        obj_Help = new DurationsHelper();
                        
                        // PERIODNAME and QUARTER are required children; a missing one makes the
                        // indexer return null and InnerText throw NullReferenceException.
                        obj_Help.Period = xnode["PERIODNAME"].InnerText;
                        obj_Help.Quarter = xnode["QUARTER"].InnerText;
                        // STARTDATE children are looked up by name as YEAR, MONTH and DAY.
                        strYear=xnode["STARTDATE"].SelectSingleNode("YEAR").InnerText;
                        strmonth = xnode["STARTDATE"].SelectSingleNode("MONTH").InnerText;
                        strDay = xnode["STARTDATE"].SelectSingleNode("DAY").InnerText;
                        builder.Append(strDay);
                        builder.Append("-");
                        builder.Append(strmonth);
                        builder.Append("-");
                        builder.Append(strYear);
                        obj_Help.StartDate = builder.ToString();
                        // ENDDATE children are read by position instead, so they must appear as
                        // year, month, day; another order swaps the parts of EndDate, and fewer
                        // than three children makes the read throw.
                        strEndYear= xnode["ENDDATE"].ChildNodes[0].InnerText;
                        strEndMonth= xnode["ENDDATE"].ChildNodes[1].InnerText;
                        strEndDay= xnode["ENDDATE"].ChildNodes[2].InnerText;
                        builder2.Append(strEndDay);
                        builder2.Append("-");
                        builder2.Append(strEndMonth);
                        builder2.Append("-");
                        builder2.Append(strEndYear);
                        obj_Help.EndDate = builder2.ToString();
                        // lst_Helper keeps periods in document order, which the First and Last
                        // queries below rely on.
                        lst_Helper.Add(obj_Help);
                    }

                    // For each quarter code Q1 to Q4 the start date comes from the first matching
                    // period and the end date from the last, so periods must be listed
                    // chronologically within a quarter. First and Last throw
                    // InvalidOperationException when no period carries a code, so all four codes
                    // must be present and spelled exactly Q1 to Q4.
                    strQ1StartDate = (from objDuration in lst_Helper
                                      where objDuration.Quarter == strQ1
                                      select objDuration.StartDate).First();
                    strQ1EndDate = (from objDuration in lst_Helper
                                    where objDuration.Quarter == strQ1
                                    select objDuration.EndDate).Last();
                    strQ2StartDate = (from objDuration in lst_Helper
                                      where objDuration.Quarter == strQ2
                                      select objDuration.StartDate).First();
                    strQ2EndDate = (from objDuration in lst_Helper
                                    where objDuration.Quarter == strQ2
                                    select objDuration.EndDate).Last();
                    strQ3StartDate = (from objDuration in lst_Helper
                                      where objDuration.Quarter == strQ3
                                      select objDuration.StartDate).First();
                    strQ3EndDate = (from objDuration in lst_Helper
                                    where objDuration.Quarter == strQ3
                                    select objDuration.EndDate).Last();
                    strQ4StartDate = (from objDuration in lst_Helper
                                      where objDuration.Quarter == strQ4
                                      select objDuration.StartDate).First();
                    strQ4EndDate = (from objDuration in lst_Helper
                                    where objDuration.Quarter == strQ4
                                    select objDuration.EndDate).Last();

                   
                    // These queries are deferred and only run when the loops below enumerate them.
                    var strPeriodNameList1 = from objDuration in lst_Helper
                                             where objDuration.Quarter == strQ1
                                             select objDuration;
                    var strPeriodNameList2 = from objDuration in lst_Helper
                                             where objDuration.Quarter == strQ2
                                             select objDuration;
                    var strPeriodNameList3 = from objDuration in lst_Helper
                                             where objDuration.Quarter == strQ3
                                             select objDuration;
                    var strPeriodNameList4 = from objDuration in lst_Helper
                                             where objDuration.Quarter == strQ4
                                             select objDuration;

                    // Each period name is appended with a trailing comma; example: periods P1, P2
                    // and P3 in Q1 build "P1,P2,P3,".
                    foreach (DurationsHelper obj in   strPeriodNameList1 )
                    {
                        strPeriodNames += obj.Period.ToString() + ",";
                    }

                    foreach (DurationsHelper obj in strPeriodNameList2)
                    {
                        strPeriodNames2 += obj.Period.ToString() + ",";
                    }
                    foreach (DurationsHelper obj in strPeriodNameList3)
                    {
                        strPeriodNames3 += obj.Period.ToString() + ",";
                    }
                    foreach (DurationsHelper obj in strPeriodNameList4)
                    {
                        strPeriodNames4 += obj.Period.ToString() + ",";
                    }

                    // Removing the last character drops the trailing comma before bracketing,
                    // giving "(P1,P2,P3)". Each quarter string is non-null here because the First
                    // calls above would already have thrown for an empty quarter.
                    strPeriodNames = strPeriodNames.Remove(strPeriodNames.Length - 1);
                    strPeriodNames = "(" + strPeriodNames + ")";
                    strPeriodNames2 = strPeriodNames2.Remove(strPeriodNames2.Length - 1);
                    strPeriodNames2 = "(" + strPeriodNames2 + ")";
                    strPeriodNames3 = strPeriodNames3.Remove(strPeriodNames3.Length - 1);
                    strPeriodNames3 = "(" + strPeriodNames3 + ")";
                    strPeriodNames4 = strPeriodNames4.Remove(strPeriodNames4.Length - 1);
                    strPeriodNames4 = "(" + strPeriodNames4 + ")";
                   
                                        
                    // When built, the result holds four entries in Q1 to Q4 order, with Quarter
                    // replaced by the localized label from SP_Q1_Shared to SP_Q4_Shared; the
                    // per-period list is discarded.
                    lst_Res = new List<DurationsHelper> ();
                   
                    obj_Help = new DurationsHelper();
                    obj_Help.Quarter = Localization.GetString("ALResource", TenantName, "SP_Q1_Shared");
                    obj_Help.Period = strPeriodNames;
                    obj_Help.StartDate = strQ1StartDate;
                    obj_Help.EndDate = strQ1EndDate;
                    lst_Res.Add(obj_Help);
                        obj_Help = new DurationsHelper();
                        obj_Help.Quarter = Localization.GetString("ALResource", TenantName, "SP_Q2_Shared");
                        obj_Help.Period = strPeriodNames2;
                        obj_Help.StartDate = strQ2StartDate;
                        obj_Help.EndDate = strQ2EndDate;
                    lst_Res.Add(obj_Help);
                        obj_Help = new DurationsHelper();
                        obj_Help.Quarter = Localization.GetString("ALResource", TenantName, "SP_Q3_Shared");
                        obj_Help.Period = strPeriodNames3;
                        obj_Help.StartDate = strQ3StartDate;
                        obj_Help.EndDate = strQ3EndDate;
                    lst_Res.Add(obj_Help);
                        obj_Help = new DurationsHelper();
                        obj_Help.Quarter = Localization.GetString("ALResource", TenantName, "SP_Q4_Shared");
                        obj_Help.Period = strPeriodNames4;
                        obj_Help.StartDate = strQ4StartDate;
                        obj_Help.EndDate = strQ4EndDate;
                    lst_Res.Add(obj_Help);
                }
                // Returns null only when no configuration XML came back.
                return (lst_Res != null) ? lst_Res : null;
                }
            
            catch (Exception ex)
            {
                throw ex;
            }            
        }

        /// <summary>
        /// Get Fiscal Year Forecast Calenders for the Selected Fiscalyear
        /// </summary>
        public List<DurationsHelper> GetFiscalYearForcastCalanderDurations(string FiscalMonth, string DurationType,string FiscalYear)
        {
            List<DurationsHelper> lst_Helper = null;
            DurationsHelper obj_Help = null;
            int iFiscalMonth = 0, iQuarter = 0,iFiscalyear=0;
            int iMonth1=0,iMonth2=0,iTempMonth=0;
            DateTime dteStartDate = DateTime.Now;
            DateTime dteEndDate = DateTime.Now;
            string strFormattedStDate = null, strFormattedEndDate = null;
            string stempFYear=null,stempFYear2=null;
            string strMonthName=null,strMonthName2=null,strMonthName3=null;
            XPathNavigator ObjNav = null;
            XPathNavigator NavPrevFM = null;
            // Month abbreviations come from the current culture so Period labels follow the user's
            // language, while dates are parsed and printed with the fixed dd-MM-yyyy pattern.
            DateTimeFormatInfo dtFormatInfo = DateTimeFormatInfo.GetInstance(System.Globalization.CultureInfo.GetCultureInfo(ALCommon.GetCurrentCulture()));


            // All three inputs must be non-empty, otherwise lst_Helper stays null and the method
            // returns null; DurationType is checked only here and does not change the result.
            if (!string.IsNullOrEmpty(DurationType.ToString()) && !string.IsNullOrEmpty(FiscalYear.ToString()) && !string.IsNullOrEmpty(FiscalMonth.ToString()))
            {

                ObjNav = GetSolutionConfigNav();
                NavPrevFM = ObjNav.SelectSingleNode("SolutionConfiguration/FISCALMONTHFORPREVIOUSYEAR");
                // When the solution configuration flag FISCALMONTHFORPREVIOUSYEAR is Yes, compared
                // ignoring case, the fiscal year is lowered by one before any date is built.
                if (NavPrevFM != null && !string.IsNullOrEmpty(NavPrevFM.Value) && NavPrevFM.Value.Equals("Yes", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    // since dates are calculated wrt current FY +1 then we have subtracted previous yr from the current fy if the flag is true
                    FiscalYear = (int.Parse(FiscalYear) - 1).ToString();
                }

                try
                {
                    lst_Helper = new List<DurationsHelper>();
                    // The month must map to 1 to 12; zero would build month 00, which ParseExact
                    // rejects with FormatException.
                    iFiscalMonth = GetMonthNumeric(FiscalMonth);
                  
                    // Each quarter starts three months after the previous one. Example: fiscal
                    // month 10 and year Y give quarter starts at months 10, 1, 4 and 7, the last
                    // three in Y+1.
                    for (int i = 0; i < 4; i++)
                    {
                        iQuarter = iFiscalMonth + 3 * i;
                        // Starts past December wrap with modulo 12 into FiscalYear+1; the largest
                        // value is 12 + 9 = 21, so the result stays in 1 to 9 and never 0.
                        if (iQuarter > 12)
                        {
                            iQuarter = iQuarter % 12;
                            iFiscalyear = int.Parse(FiscalYear);
                            stempFYear = (iFiscalyear + 1).ToString();
                        }
                        else
                            stempFYear = FiscalYear;
                        strFormattedStDate = "01-" + iQuarter.ToString("00") + "-" + stempFYear;
                        dteStartDate = DateTime.ParseExact(strFormattedStDate, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
                       
                        // The first day of the month after the quarter is parsed and one day is
                        // subtracted, which yields the quarter's last day whatever the month
                        // length, including leap-year February.
                        iTempMonth = iQuarter + 3;
                        if (iTempMonth > 12)
                        {
                            // Wrapping the end month also sets its year to FiscalYear+1. Without a
                            // wrap the end keeps the start's year, so a quarter starting in Y+1
                            // also ends in Y+1. Example: a start at month 10 of Y gives month 13,
                            // which wraps to month 1 of Y+1, and the quarter ends on the 31st of
                            // month 12 of Y.
                            iTempMonth = iTempMonth % 12;
                            iFiscalyear = int.Parse(FiscalYear);
                            stempFYear2 = (iFiscalyear + 1).ToString();
                        }
                        else
                            stempFYear2 = stempFYear;
                        strFormattedEndDate = "01-" + iTempMonth.ToString("00") + "-" + stempFYear2;
                        dteEndDate = DateTime.ParseExact(strFormattedEndDate, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        dteEndDate = dteEndDate.AddDays(-1);

                        obj_Help = new DurationsHelper();
                        // Both dates are written zero-padded as dd-MM-yyyy, unlike the
                        // period-based method, which keeps the configuration's text.
                        obj_Help.StartDate = dteStartDate.ToString("dd-MM-yyyy");
                        obj_Help.EndDate = dteEndDate.ToString("dd-MM-yyyy");
                        // Quarter labels come from resource keys SP_Q1_Shared to SP_Q4_Shared
                        // built from the loop index.
                        obj_Help.Quarter = Localization.GetString("ALResource",TenantName, "SP_Q" + (i + 1).ToString() + "_Shared");
                        
                        // The three month names wrap the same way, so a quarter starting at month
                        // 11 lists months 11, 12 and 1, giving "(Nov,Dec,Jan)" in an English
                        // culture.
                        strMonthName = dtFormatInfo.GetAbbreviatedMonthName(iQuarter);
                        iMonth1 = iQuarter +1;

                        if (iMonth1 > 12)
                        {
                            iMonth1 = iMonth1 % 12;
                        }
                        strMonthName2 = dtFormatInfo.GetAbbreviatedMonthName(iMonth1);
                        iMonth2 = iQuarter + 2;
                        if (iMonth2 > 12)
                        {
                            iMonth2 = iMonth2 % 12;
                        }
                        
                        strMonthName3 = dtFormatInfo.GetAbbreviatedMonthName(iMonth2); 
                       
                        obj_Help.Period = "(" + strMonthName+ ","+ strMonthName2+","+ strMonthName3+ ")";
                        lst_Helper.Add(obj_Help);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            // lst_Helper is null only when the input check failed; an error inside the loop is
            // rethrown rather than returning a partial list.
            if (lst_Helper != null)
            {
                return lst_Helper;
            }
            else
                return null;
               
        }
    }
}
