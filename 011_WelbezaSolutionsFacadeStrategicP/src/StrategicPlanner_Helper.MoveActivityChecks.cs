/*
 * Decides whether a marketing activity can be moved from one parent to another, and checks whether
 * the current user may move it. CheckForMoveActivity loads the source parent, the activity and the
 * destination parent in one search. It then compares budget, cost centers and, when the tenant's
 * SolutionConfiguration turns forecasting on, forecast totals and vertical caps. It returns the
 * result as a MovePossible flag plus an info XML. CheckForMoveActivity_AccessRights runs a second
 * search that only finds the activity if the user holds one of the roles enabled in the
 * configuration. PrepareFilterCombination adds a FILTERCOMBINATION element to a filter list:
 * ordinary filters are ANDed together and user or group filters are ORed as one group.
 */
namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    using Welbeza.Solutions.Facade.CommonFacade;
    using System;
    using System.IO;
    using System.Security;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;

    public partial class StrategicPlanner_Helper : BaseFacade
    {
        #region Public Methods

        /// <summary>
        /// This method checks if the activity could be moved from source to destination parent activity
        /// </summary>
        /// <returns></returns>
        public string CheckForMoveActivity(string SourceParentID, string ActivityID, string DestinationParentID, ref bool MovePossible, out string InfoXML)
        {
            string XMLResult = null;
            StringBuilder SearchXMLInput = null;
            string SelectListINLineXML = null;
            StringBuilder ActivityIDInList = null;
            SearchConfiguration SearchConfigurationObj = null;
            string strOutput = null;
            XmlDocument XMLDocObject = null;
            XPathNavigator ResponseXMLNav = null;
            XPathNavigator SourceParentActivityNav = null;
            XPathNavigator ActivityNav = null;
            XPathNavigator DestParentActivityNav = null;
            XPathNavigator ActivityBudgetFinSummaryNav = null;
            double ActivitySelfBudget = 0;
            XPathNavigator DestParentBudgetFinSummaryNav = null;
            double DestParentSelfUnAllocated = 0;
            XPathNodeIterator ActivityBudgetAlocCenterItr = null;
            XPathNavigator ActivityCostCenterNameNav = null;
            XPathNavigator DestActivityBudgetAlocCenterNav = null;
            XPathNavigator AllocatedAmountNav = null;
            XPathNavigator UnutilisedAmountNav = null;
            double AllocatedAmountVal = 0;
            double UnutilisedAmountVal = 0;
            XPathNodeIterator ActivityForecastInfoItr = null;
            XPathNavigator DestForecastInfoNav = null;
            XPathNavigator ActivityForecastNHValueNav = null;
            XPathNavigator ActivityForecastedValueNav = null;
            XPathNavigator DestForecastRemainingValueNav = null;
            double ActivityForecastValue = 0;
            double DestForecastRemainingValue = 0;
            Exception OException = null;
            StringBuilder mrStringInfo = null;
            StringBuilder CostCenterAmounts = null;
            StringBuilder CostCentersNotPresent = null;
            StringBuilder ForecastAttributeNotPresent = null;
            StringBuilder ForecastAmountNotEnough = null;
            XPathDocument XMLSolConfigDocObject = null;
            XPathNavigator SolConfiguation = null;
            // Starts as "NO" so that the forecast and vertical-cap sections are skipped when the
            // configuration has no SolutionConfiguration element.
            string IsForecastingRequired = "NO";
            string PlanFiscalYear = null;
            string ForecastYearOut = null;
            string PlanDurationOut = null;
            string MALevel1DurationOut = null;
            string MALevel2DurationOut = null;
            string IsVerticalCheckAllowedOut = null;
            // Starts empty, so the ADDITIONALINFO block is added to InfoXML only when the
            // vertical-cap branch fills this string.
            string FunctionCheckString = "";
            ForecastConfigurationFacade ForecastConfigurationFacadeObj = null;

            try
            {
                // All three activities are read through this search object in one call, not one
                // search per activity.
                SearchConfigurationObj = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

                #region SearchCallForClosesetParents
                SearchXMLInput = new StringBuilder();
                ActivityIDInList = new StringBuilder();
                // Builds the "(a,b,c)" list for the IN filter. Each ID is escaped because it is
                // placed inside the XML search request.
                ActivityIDInList.AppendFormat("({0},{1},{2})", SecurityElement.Escape(SourceParentID), SecurityElement.Escape(ActivityID), SecurityElement.Escape(DestinationParentID));
                // Asks for the activity's own fields plus its budget allocations, financial
                // summary, forecast totals and plan relationships. The later checks read amounts
                // and FISCALYEAR from these parts of the response.
                SelectListINLineXML = @"
                    <SELECTLIST>
                        <EXPRESSION>
                            <FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>
                            <ALIAS>MARKETINGACTIVITYID</ALIAS>
                        </EXPRESSION>
                        <EXPRESSION>
                            <FIELDNAME>NAME</FIELDNAME>
                            <ALIAS>NAME</ALIAS>
                        </EXPRESSION>
                        <EXPRESSION>
                            <FIELDNAME>ACTIVITYTYPE</FIELDNAME>
                            <ALIAS>ACTIVITYTYPE</ALIAS>
                        </EXPRESSION>
                        <EXPRESSION>
                            <FIELDNAME>ACTIVITYPATH</FIELDNAME>
                            <ALIAS>ACTIVITYPATH</ALIAS>
                        </EXPRESSION>
                        <EXPRESSION>
                            <FIELDNAME>ACTIVITYLEVEL</FIELDNAME>
                            <ALIAS>ACTIVITYLEVEL</ALIAS>
                        </EXPRESSION>
                        <EXPRESSION>
                            <FIELDNAME>CURRENCYTYPE</FIELDNAME>
                            <ALIAS>CURRENCYTYPE</ALIAS>
                        </EXPRESSION>
                    </SELECTLIST>
                    <RELATIONSHIP NAME='MARKETINGACTIVITY_BUDGETALLOCATION'>
                        <SELECTLIST>
                            <EXPRESSION>
                                <FIELDNAME>BUDGETALLOCATIONID</FIELDNAME>
                                <ALIAS>BUDGETALLOCATIONID</ALIAS>
                            </EXPRESSION>
                             <EXPRESSION>
                                <FIELDNAME>COSTCENTERNAME</FIELDNAME>
                                <ALIAS>COSTCENTERNAME</ALIAS>
                            </EXPRESSION>
                              <EXPRESSION>
                                <FIELDNAME>ALLOCATEDAMOUNT</FIELDNAME>
                                <ALIAS>ALLOCATEDAMOUNT</ALIAS>
                            </EXPRESSION>
                              <EXPRESSION>
                                <FIELDNAME>UNUTILISEDAMOUNT</FIELDNAME>
                                <ALIAS>UNUTILISEDAMOUNT</ALIAS>
                            </EXPRESSION>
                        </SELECTLIST>
                    </RELATIONSHIP>
                    <RELATIONSHIP NAME='MARKETINGACTIVITY_FINANCIALSUMMARY'>
                        <SELECTLIST>
                             <EXPRESSION>
                                <FIELDNAME>BUDGETED</FIELDNAME>
                                <ALIAS>BUDGETED</ALIAS>
                            </EXPRESSION>
                              <EXPRESSION>
                                <FIELDNAME>PLANNED</FIELDNAME>
                                <ALIAS>PLANNED</ALIAS>
                            </EXPRESSION>
                              <EXPRESSION>
                                <FIELDNAME>COMMITTED</FIELDNAME>
                                <ALIAS>COMMITTED</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>SPENT</FIELDNAME>
                                <ALIAS>SPENT</ALIAS>
                            </EXPRESSION>
                              <EXPRESSION>
                                <FIELDNAME>AVAILABLE</FIELDNAME>
                                <ALIAS>AVAILABLE</ALIAS>
                            </EXPRESSION>
                              <EXPRESSION>
                                <FIELDNAME>UNALLOCATED</FIELDNAME>
                                <ALIAS>UNALLOCATED</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>ALLOCATEDTOSPEND</FIELDNAME>
                                <ALIAS>ALLOCATEDTOSPEND</ALIAS>
                            </EXPRESSION>
                              <EXPRESSION>
                                <FIELDNAME>ACTUALS</FIELDNAME>
                                <ALIAS>ACTUALS</ALIAS>
                            </EXPRESSION>
                              <EXPRESSION>
                                <FIELDNAME>ALLOCATEDTOSPENDROLLUP</FIELDNAME>
                                <ALIAS>ALLOCATEDTOSPENDROLLUP</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>COMMITTEDROLLUP</FIELDNAME>
                                <ALIAS>COMMITTEDROLLUP</ALIAS>
                            </EXPRESSION>
                              <EXPRESSION>
                                <FIELDNAME>SPENTROLLUP</FIELDNAME>
                                <ALIAS>SPENTROLLUP</ALIAS>
                            </EXPRESSION>
                             <EXPRESSION>
                                <FIELDNAME>ACTUALSROLLUP</FIELDNAME>
                                <ALIAS>ACTUALSROLLUP</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>AVAILABLEROLLUP</FIELDNAME>
                                <ALIAS>AVAILABLEROLLUP</ALIAS>
                            </EXPRESSION>
                        </SELECTLIST>
                    </RELATIONSHIP>
                    <RELATIONSHIP NAME='MARKETINGACTIVITY_FORECASTTOTAL'>
                        <SELECTLIST>
                             <EXPRESSION>
                                <FIELDNAME>FORECASTTOTALINFOID</FIELDNAME>
                                <ALIAS>FORECASTTOTALINFOID</ALIAS>
                            </EXPRESSION>
                              <EXPRESSION>
                                <FIELDNAME>TOTALREMAINING</FIELDNAME>
                                <ALIAS>TOTALREMAINING</ALIAS>
                            </EXPRESSION>
                             <EXPRESSION>
                                <FIELDNAME>TOTALFORECASTED</FIELDNAME>
                                <ALIAS>TOTALFORECASTED</ALIAS>
                            </EXPRESSION>
                             <EXPRESSION>
                                <FIELDNAME>NHVALUE</FIELDNAME>
                                <ALIAS>NHVALUE</ALIAS>
                            </EXPRESSION>
                        </SELECTLIST>
                    </RELATIONSHIP>
                    <RELATIONSHIP NAME='ACTIVITY_RESCAT_FORECAST'>
                            <SELECTLIST>
                             <EXPRESSION>
                                <FIELDNAME>RESCATFORECASTID</FIELDNAME>
                                <ALIAS>RESCATFORECASTID</ALIAS>
                            </EXPRESSION>
                        </SELECTLIST>
                    </RELATIONSHIP>
                    <RELATIONSHIP NAME='MARKETING_ACTIVITIES_FOR_PLAN'>
                        <SELECTLIST>
                            <EXPRESSION>
                                <FIELDNAME>PLANID</FIELDNAME>
                                <ALIAS>PLANID</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>FISCALYEAR</FIELDNAME>
                                <ALIAS>FISCALYEAR</ALIAS>
                            </EXPRESSION>
                        </SELECTLIST>
                    </RELATIONSHIP>
                    <RELATIONSHIP NAME='PLAN_MARKETINGACTIVITIES'>
                        <SELECTLIST>
                            <EXPRESSION>
                                <FIELDNAME>PLANID</FIELDNAME>
                                <ALIAS>PLANID</ALIAS>
                            </EXPRESSION>
                            <EXPRESSION>
                                <FIELDNAME>FISCALYEAR</FIELDNAME>
                                <ALIAS>FISCALYEAR</ALIAS>
                            </EXPRESSION>
                        </SELECTLIST>
                    </RELATIONSHIP>";
                // Placeholders {0}–{2} and {5} fill the session attributes, {3} the escaped ID
                // list and {4} the select list above. SessionID comes last in the argument list,
                // which is why it is {5}.
                SearchXMLInput.AppendFormat(@"
                    <SEARCH>                            
                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                        <SESSIONINFO Language='{0}' UserID='{1}' TenantName='{2}' SessionID='{5}'/>
                        <TARGETENTITY>
                            <PRIVILEGENAME>READ></PRIVILEGENAME>
                            <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
                                    <OPERATOR>IN</OPERATOR>
                                    <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                </FILTER>
                            </FILTERLIST>
                            {4}
                        </TARGETENTITY>
                    </SEARCH>", this.CurrentLanguage, this.UserID, this.TenantName, ActivityIDInList.ToString(), SelectListINLineXML.ToString(), this.SessionID);
        
                // A non-null return value means the search failed, and the response XML is then
                // written to strOutput through the ref parameter.
                XMLResult = SearchConfigurationObj.GetHierarchialData(SearchXMLInput.ToString(), ref strOutput);

                #endregion SearchCallForClosesetParents

                // On a failed search the error string goes back to the caller unchanged, with
                // InfoXML null and MovePossible left as the caller passed it. A null return always
                // means InfoXML was built.
                if (XMLResult != null)
                {
                    InfoXML = null;
                    return XMLResult;
                }

                mrStringInfo = new StringBuilder();
                XMLDocObject = new XmlDocument();
                // The whole response holds one MARKETINGACTIVITY element per requested ID. The
                // three lookups below find each one by its ID.
                XMLDocObject.LoadXml(strOutput);
                ResponseXMLNav = XMLDocObject.CreateNavigator();
                // The source parent is not used in any check. Its XML is only copied into the
                // SOURCEPARENT part of InfoXML.
                SourceParentActivityNav = ResponseXMLNav.SelectSingleNode("//MARKETINGACTIVITY[MARKETINGACTIVITYID=" + ALXmlUtil.GetXpathValueString(SourceParentID) + "]");
                ActivityNav = ResponseXMLNav.SelectSingleNode("//MARKETINGACTIVITY[MARKETINGACTIVITYID=" + ALXmlUtil.GetXpathValueString(ActivityID) + "]");
                DestParentActivityNav = ResponseXMLNav.SelectSingleNode("//MARKETINGACTIVITY[MARKETINGACTIVITYID=" + ALXmlUtil.GetXpathValueString(DestinationParentID) + "]");

                // The move starts out allowed. Any failed check below sets it to false, and no
                // check sets it back to true.
                MovePossible = true;

                // Every check adds its failure elements inside this wrapper. The wrapper is copied
                // into InfoXML only if MovePossible ends up false.
                mrStringInfo.Append("<REASONSFORFAILURE>");

                #region UnallocatedBudgetCheck

                // The activity's own BUDGETED amount. If the node is missing the value stays 0.
                // Unlike the later checks, a non-numeric value here makes double.Parse throw.
                ActivityBudgetFinSummaryNav = ActivityNav.SelectSingleNode("MARKETINGACTIVITY_FINANCIALSUMMARY/FINANCIALSUMMARY/BUDGETED/AMOUNT");
                if (ActivityBudgetFinSummaryNav != null)
                {
                    ActivitySelfBudget = double.Parse(ActivityBudgetFinSummaryNav.InnerXml);
                }

                // The destination's UNALLOCATED amount stays 0 when the node is missing. In that
                // case any activity with a positive budget fails the check below.
                DestParentBudgetFinSummaryNav = DestParentActivityNav.SelectSingleNode("MARKETINGACTIVITY_FINANCIALSUMMARY/FINANCIALSUMMARY/UNALLOCATED/AMOUNT");
                if (DestParentBudgetFinSummaryNav != null)
                {
                    DestParentSelfUnAllocated = double.Parse(DestParentBudgetFinSummaryNav.InnerXml);
                }

                // The destination must have at least as much unallocated budget as the activity's
                // budget. For example, a budget of 500 against 300 unallocated fails, while 300
                // against 300 passes.
                if (DestParentSelfUnAllocated < ActivitySelfBudget)
                {
                    MovePossible = false;
                    mrStringInfo.Append("<UNALLOCATEDAMOUNT>TRUE</UNALLOCATEDAMOUNT>");
                }
                #endregion UnallocatedBudgetCheck

                #region CostCenterAmountCheck

                // Each cost center the moving activity has an allocation in must also exist under
                // the destination parent, and must have enough unused money there.
                ActivityBudgetAlocCenterItr = ActivityNav.Select("MARKETINGACTIVITY_BUDGETALLOCATION/BUDGETALLOCATION");
                //Iterating through the self Activity's Cost Centers
                while (ActivityBudgetAlocCenterItr.MoveNext())
                {
                    ActivityCostCenterNameNav = ActivityBudgetAlocCenterItr.Current.SelectSingleNode("COSTCENTERNAME");
                    // Matches the destination allocation by the same COSTCENTERNAME text, quoted
                    // for XPath.
                    DestActivityBudgetAlocCenterNav = DestParentActivityNav.SelectSingleNode("MARKETINGACTIVITY_BUDGETALLOCATION/BUDGETALLOCATION[COSTCENTERNAME=" + ALXmlUtil.GetXpathValueString(ActivityCostCenterNameNav.Value) + "]");
                    if (DestActivityBudgetAlocCenterNav == null)
                    {
                        MovePossible = false;
                        // The wrapper element is created only when the first missing cost center
                        // is found, so COSTCENTERSNOTPRESENT appears only when it has at least one
                        // entry.
                        if (CostCentersNotPresent == null)
                        {
                            CostCentersNotPresent = new StringBuilder("<COSTCENTERSNOTPRESENT>");
                        }
                        CostCentersNotPresent.Append("<COSTCENTERNAME>");
                        CostCentersNotPresent.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(ActivityCostCenterNameNav.Value));
                        CostCentersNotPresent.Append("</COSTCENTERNAME>");
                    }//End of if cost center not present
                    else
                    {
                        // Compares the moving activity's ALLOCATEDAMOUNT in this cost center with
                        // the destination's UNUTILISEDAMOUNT in the same cost center.
                        AllocatedAmountNav = ActivityBudgetAlocCenterItr.Current.SelectSingleNode("ALLOCATEDAMOUNT/AMOUNT");
                        UnutilisedAmountNav = DestActivityBudgetAlocCenterNav.SelectSingleNode("UNUTILISEDAMOUNT/AMOUNT");

                        // An amount that cannot be parsed becomes double.MaxValue on the activity
                        // side and double.MinValue on the destination side. Either way the
                        // comparison below treats the cost center as short of money.
                        if (!double.TryParse(AllocatedAmountNav.InnerXml, out AllocatedAmountVal))
                        {
                            AllocatedAmountVal = double.MaxValue;
                        }
                        if (!double.TryParse(UnutilisedAmountNav.InnerXml, out UnutilisedAmountVal))
                        {
                            UnutilisedAmountVal = double.MinValue;
                        }

                        // For example, 200 allocated against 150 unused fails and lists the cost
                        // center. 150 against 150 passes.
                        if (AllocatedAmountVal > UnutilisedAmountVal)
                        {
                            MovePossible = false;
                            if (CostCenterAmounts == null)
                            {
                                CostCenterAmounts = new StringBuilder("<COSTCENTERAMOUNTS>");
                            }
                            CostCenterAmounts.Append("<COSTCENTERNAME>");
                            CostCenterAmounts.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(ActivityCostCenterNameNav.Value));
                            CostCenterAmounts.Append("</COSTCENTERNAME>");
                        }
                    }//End of the else
                }//End of the activity Cost Center iteration

                // Each wrapper is closed and copied into the reasons only if it was opened during
                // the loop.
                if (CostCentersNotPresent != null)
                {
                    CostCentersNotPresent.Append("</COSTCENTERSNOTPRESENT>");
                    mrStringInfo.Append(CostCentersNotPresent);
                }
                if (CostCenterAmounts != null)
                {
                    CostCenterAmounts.Append("</COSTCENTERAMOUNTS>");
                    mrStringInfo.Append(CostCenterAmounts);                
                }
                #endregion CostCenterAmountCheck

                #region ForecastAttributesCheck

                // The tenant's StrategicPlanner SolutionConfiguration file decides whether the
                // forecast checks run.
                XMLSolConfigDocObject = new XPathDocument(ALSolutionCommon.GetConfigurationXMLPath(this.TenantName, "StrategicPlanner", "", "SolutionConfiguration"));
                SolConfiguation = XMLSolConfigDocObject.CreateNavigator().SelectSingleNode("SolutionConfiguration");
                if (SolConfiguation != null)
                {
                    try
                    {
                        // GetAttribute gives an empty string when the attribute is missing, so a
                        // missing FORECASTINGREQUIRED turns the forecast sections off just as "NO"
                        // does.
                        IsForecastingRequired = SolConfiguation.GetAttribute("FORECASTINGREQUIRED", "");
                    }
                    catch
                    {
                        IsForecastingRequired = "NO";
                    }
                }
                // Case-insensitive, so "yes" or "Yes" also turn on the forecast checks.
                if (!string.IsNullOrEmpty(IsForecastingRequired) && IsForecastingRequired.ToUpper() == "YES")
                {
                    // Each forecast total of the moving activity is keyed by its NHVALUE. The
                    // destination must have a total with the same NHVALUE.
                    ActivityForecastInfoItr = ActivityNav.Select("MARKETINGACTIVITY_FORECASTTOTAL/FORECASTTOTALINFO");
                    // Iterating through the self Activity's Forecast Attribute
                    while (ActivityForecastInfoItr.MoveNext())
                    {
                        ActivityForecastNHValueNav = ActivityForecastInfoItr.Current.SelectSingleNode("NHVALUE");
                        // Looks up the destination's forecast total whose NHVALUE text equals this
                        // one.
                        DestForecastInfoNav = DestParentActivityNav.SelectSingleNode("MARKETINGACTIVITY_FORECASTTOTAL/FORECASTTOTALINFO[NHVALUE=" + ALXmlUtil.GetXpathValueString(ActivityForecastNHValueNav.Value) + "]");

                        if (DestForecastInfoNav == null)
                        {
                            MovePossible = false;

                            if (ForecastAttributeNotPresent == null)
                            {
                                ForecastAttributeNotPresent = new StringBuilder("<FORECASTATTRIBUTESNOTPRESENT>");
                            }
                            ForecastAttributeNotPresent.Append("<ATTRIBUTE>");
                            ForecastAttributeNotPresent.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(ActivityForecastNHValueNav.Value));
                            ForecastAttributeNotPresent.Append("</ATTRIBUTE>");

                        }//End of if forecast attribute not present in destination parent
                        else
                        {
                            // Compares the activity's TOTALFORECASTED with the destination's
                            // TOTALREMAINING. As in the cost-center check, parse failures become
                            // MaxValue and MinValue so that they fail.
                            ActivityForecastedValueNav = ActivityForecastInfoItr.Current.SelectSingleNode("TOTALFORECASTED/AMOUNT");
                            DestForecastRemainingValueNav = DestForecastInfoNav.SelectSingleNode("TOTALREMAINING/AMOUNT");
                            if (!double.TryParse(ActivityForecastedValueNav.InnerXml, out ActivityForecastValue))
                            {
                                ActivityForecastValue = double.MaxValue;
                            }
                            if (!double.TryParse(DestForecastRemainingValueNav.InnerXml, out DestForecastRemainingValue))
                            {
                                DestForecastRemainingValue = double.MinValue;
                            }
                            // For example, 1000 forecast against 800 remaining fails and lists the
                            // NHVALUE under FORECASTTOTAL.
                            if (DestForecastRemainingValue < ActivityForecastValue)
                            {
                                MovePossible = false;
                                if (ForecastAmountNotEnough == null)
                                {
                                    ForecastAmountNotEnough = new StringBuilder("<FORECASTTOTAL>");
                                }
                                ForecastAmountNotEnough.Append("<ATTRIBUTE>");
                                ForecastAmountNotEnough.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(ActivityForecastNHValueNav.Value));
                                ForecastAmountNotEnough.Append("</ATTRIBUTE>");
                            }
                        }//End of else
                    }//End of Activity forecast attribute iteration
                    
                    // Closed and added only when at least one attribute was recorded, in the same
                    // way as the cost-center wrappers.
                    if (ForecastAttributeNotPresent != null)
                    {
                        ForecastAttributeNotPresent.Append("</FORECASTATTRIBUTESNOTPRESENT>");
                        mrStringInfo.Append(ForecastAttributeNotPresent);
                    }
                    if (ForecastAmountNotEnough != null)
                    {
                        ForecastAmountNotEnough.Append("</FORECASTTOTAL>");
                        mrStringInfo.Append(ForecastAmountNotEnough);                   
                    }
                }
                #endregion ForecastAttributesCheck

                #region FC_WhiteBox_VerticalCapCheck

                if (!string.IsNullOrEmpty(IsForecastingRequired) && IsForecastingRequired.ToUpper() == "YES")
                {
                    // Takes the fiscal year from the raw search output, using the FISCALYEAR tags
                    // as delimiters. Without one, the vertical-cap check is skipped.
                    PlanFiscalYear = ALCommon.GetInnerValue(ref strOutput, "<FISCALYEAR>", "</FISCALYEAR>");
                    if (!string.IsNullOrEmpty(PlanFiscalYear))
                    {
                        // A non-empty return means the configuration lookup failed. That is raised
                        // as an exception, not reported as a reason for failure.
                        XMLResult = GetForecastConfigDetails(PlanFiscalYear, ref PlanDurationOut, ref MALevel1DurationOut, ref MALevel2DurationOut, ref IsVerticalCheckAllowedOut);
                        if (!string.IsNullOrEmpty(XMLResult))
                        {
                            OException = new Exception("ERR_SP_Forecast_GetForecastDurationsFails");
                            throw OException;
                        }

                        // The plan duration and both activity-level durations must be configured
                        // before the vertical check can run. Otherwise the whole call throws.
                        if (string.IsNullOrEmpty(PlanDurationOut) || string.IsNullOrEmpty(MALevel1DurationOut) || string.IsNullOrEmpty(MALevel2DurationOut))
                        {
                            OException = new Exception("ERR_SP_Forecast_DurationsNotConfig");
                            throw OException;
                        }

                        // The vertical-cap check runs only when the configuration value equals
                        // "True", ignoring case.
                        if (!string.IsNullOrEmpty(IsVerticalCheckAllowedOut) && IsVerticalCheckAllowedOut.Equals("True", StringComparison.CurrentCultureIgnoreCase))
                        {
                            //We get fiscal year calendar dates
                            ForecastConfigurationFacadeObj = new ForecastConfigurationFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                            // Fills FunctionCheckString with quarter definitions and
                            // ForecastYearOut with year data. A non-empty return is turned into an
                            // exception carrying its ERRORCODE.
                            XMLResult = ForecastConfigurationFacadeObj.GetForecastQuarterDefinitions(PlanFiscalYear, out FunctionCheckString, out ForecastYearOut);
                            if (!string.IsNullOrEmpty(XMLResult))
                            {
                                OException = new Exception(ALCommon.GetInnerValue(ref XMLResult, "<ERRORCODE>", "</ERRORCODE>"));
                                throw OException;
                            }

                            // Wraps the configuration values and the quarter definitions into
                            // ADDITIONALINFO. This is both the input to the service call below and
                            // the block later added to InfoXML.
                            FunctionCheckString = "<ADDITIONALINFO>" +
                                                  "<CONFIGFISCALYEAR>" + PlanFiscalYear + "</CONFIGFISCALYEAR>" +
                                                  "<PLANDURATION>" + PlanDurationOut + "</PLANDURATION>" +
                                                  "<MALEVEL1DURATION>" + MALevel1DurationOut + "</MALEVEL1DURATION>" +
                                                  "<MALEVEL2DURATION>" + MALevel2DurationOut + "</MALEVEL2DURATION>" +
                                                  "<VERTICALCAPSALLOWED>" + IsVerticalCheckAllowedOut + "</VERTICALCAPSALLOWED>" +
                                                  FunctionCheckString + "</ADDITIONALINFO>";

                            //Call the webmethod to perform the actual Forecast Durations vertical caps parent mitmatch check 
                            PlannerServiceObj.Timeout = 2400000;
                            // The service compares vertical forecast caps of the activity against
                            // both parents. An empty result means no mismatch.
                            XMLResult = PlannerServiceObj.ValidateVerticalForecastsForMoveActivity(ActivityID, SourceParentID, DestinationParentID, FunctionCheckString);
                            if (!string.IsNullOrEmpty(XMLResult))
                            {
                                // Only the parent-mismatch error code counts as a reason for
                                // failure. Its text is wrapped in VERTICALCHECKERRORS and the move
                                // is blocked.
                                if (XMLResult.Contains("ERR_SP_BUDGETFORECASTVERTICALCAPSPARENTMISMATCH"))
                                {
                                    XMLResult = "<VERTICALCHECKERRORS>" + XMLResult + "</VERTICALCHECKERRORS>";
                                    mrStringInfo.Append(XMLResult);
                                    MovePossible = false;
                                    // On a mismatch, the forecast-year data is put just before the
                                    // closing ADDITIONALINFO tag so that the returned InfoXML
                                    // carries it.
                                    FunctionCheckString = FunctionCheckString.Replace("</ADDITIONALINFO>", ForecastYearOut + "</ADDITIONALINFO>");
                                }
                                else
                                {
                                    // Any other non-empty service result aborts the check with the
                                    // ERRORCODE from that result.
                                    OException = new Exception(ALCommon.GetInnerValue(ref XMLResult, "<ERRORCODE>", "</ERRORCODE>"));
                                    throw OException;
                                }
                            }

                        }//End of if IsVerticalSchedulingAllowed
                    }//End of if(!string.IsNullOrEmpty(PlanFiscalYear)
                }//End of if Forecasting is enabled

                #endregion FC_WhiteBox_VerticalCapCheck

                // Closed here, after all sections, so the wrapper stays well formed even when no
                // reason was added.
                mrStringInfo.Append("</REASONSFORFAILURE>");

                #region GetInfoXMLReadyToReturn
                // InfoXML always holds the three activity elements as they came from the search,
                // in the order source parent, activity, destination parent.
                StringBuilder sbInfoXML = new StringBuilder();
                sbInfoXML.Append("<MOVEACTIVITYINFO>");
                sbInfoXML.Append("<SOURCEPARENT>");
                sbInfoXML.Append(SourceParentActivityNav.OuterXml);
                sbInfoXML.Append("</SOURCEPARENT>");
                sbInfoXML.Append("<ACTIVITY>");
                sbInfoXML.Append(ActivityNav.OuterXml);
                sbInfoXML.Append("</ACTIVITY>");
                sbInfoXML.Append("<DESTPARENT>");
                sbInfoXML.Append(DestParentActivityNav.OuterXml);
                sbInfoXML.Append("</DESTPARENT>");
                // The reasons are included only for a blocked move. When the move is allowed, the
                // collected wrapper is discarded.
                if (!MovePossible)
                    sbInfoXML.Append(mrStringInfo.ToString());

                // ADDITIONALINFO is present only when the vertical-cap branch ran.
                if (!string.IsNullOrEmpty(FunctionCheckString))
                {
                    sbInfoXML.Append(FunctionCheckString);
                }
                sbInfoXML.Append("</MOVEACTIVITYINFO>");
                InfoXML = sbInfoXML.ToString();
                #endregion GetInfoXMLReadyToReturn

                // A null return together with a filled InfoXML is the success signal. The actual
                // verdict is in MovePossible.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This method checks if the user has the sufficient rights to move an activity.
        /// It returns if the user has the access rights for editing an activity.
        /// </summary>
        /// <param name="ActivityID">ActivityID under consideration</param>
        /// <param name="SolutionConfigNav">SolutionConfiguration.xml navigator positioned at the root node</param>
        /// <returns></returns>
        public bool CheckForMoveActivity_AccessRights(string ActivityID, XPathNavigator SolutionConfigNav)
        {
            XPathNavigator MoveConfigNav = null;
            XPathNavigator ResFilterNav = null;
            StringBuilder TempFilters = null;
            string XMLResult = null;
            StringBuilder AccessRightsSearchInput = null;
            string strOutput = null;
            SearchConfiguration SearchConfigurationObj = null;
            XPathDocument ResponseXMLDoc = null;
            XPathNavigator ResponseXMLNav = null;
            XPathNavigator FinalActivityNav = null;

            try
            {
                // TempFilters collects the IDs of the role filters that were added, joined with
                // OR, for the combination built later.
                TempFilters = new StringBuilder();
                AccessRightsSearchInput = new StringBuilder();
                SearchConfigurationObj = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

                // Filter 1 limits the search to the one activity. The FILTERLIST is left open here
                // so that role filters can be appended before it is closed further down.
                AccessRightsSearchInput.AppendFormat(@"<SEARCH>                            
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                                <SESSIONINFO Language='{0}' UserID='{1}' TenantName='{2}' SessionID='{4}'/>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ></PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                                        </FILTER>",
                                            this.CurrentLanguage, this.UserID, this.TenantName, SecurityElement.Escape(ActivityID), this.SessionID);

                //User can be Activity Creator / Activity Coordinator / Activity Owner
                MoveConfigNav = SolutionConfigNav.SelectSingleNode("//MOVEACTIVITYACCESS");

                //Checking if Activity Creator
                ResFilterNav = MoveConfigNav.SelectSingleNode("ACTIVITYCREATOR");
                // MOVEACTIVITYACCESS and each role child element read here and below must exist,
                // because their InnerXml is read without a null check. "TRUE" is matched ignoring
                // case.
                if (ResFilterNav.InnerXml.ToUpper().Equals("TRUE"))
                {
                    AccessRightsSearchInput.AppendFormat(@"<FILTER>
                                                        <FILTERID>2</FILTERID>
                                                        <EXPRESSION>USERID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>MARKETING_ACTIVITY_CREATOR</RELATIONSHIPNAME>
                                                    </FILTER>", this.UserID);
                    // With only the creator role enabled, the combination becomes ((1)AND((2))).
                    TempFilters.AppendFormat("(2)");
                }

                //Checking if Marketing Coordinator
                ResFilterNav = MoveConfigNav.SelectSingleNode("ACTIVITYCOORDINATOR");
                if (ResFilterNav.InnerXml.ToUpper().Equals("TRUE"))
                {
                    AccessRightsSearchInput.AppendFormat(@"<FILTER>
                                                        <FILTERID>3</FILTERID>
                                                        <EXPRESSION>USERID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>MARKETING_ACTIVITY_COORDINATOR</RELATIONSHIPNAME>
                                                    </FILTER>", this.UserID);

                    // OR is put only between IDs. With the creator and owner roles enabled the
                    // text becomes (2)OR(4).
                    if (TempFilters.Length > 0)
                    {
                        TempFilters.AppendFormat("OR(3)");
                    }
                    else
                    {
                        TempFilters.AppendFormat("(3)");
                    }
                }

                //Checking if Marketing Owner
                ResFilterNav = MoveConfigNav.SelectSingleNode("MARKETINGoWNER");
                if (ResFilterNav.InnerXml.ToUpper().Equals("TRUE"))
                {
                    AccessRightsSearchInput.AppendFormat(@"<FILTER>
                                                        <FILTERID>4</FILTERID>
                                                        <EXPRESSION>USERID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>MARKETING_ACTIVITY_OWNER</RELATIONSHIPNAME>
                                                    </FILTER>", this.UserID);
                    if (TempFilters.Length > 0)
                    {
                        TempFilters.AppendFormat("OR(4)");
                    }
                    else
                    {
                        TempFilters.AppendFormat("(4)");
                    }
                }

                // For example, ((1)AND((2)OR(3)OR(4))) requires the activity to match and the user
                // to hold at least one enabled role. With no role enabled, no combination is
                // written and filter 1 is the only filter.
                if (TempFilters.Length > 0)
                {
                    AccessRightsSearchInput.AppendFormat("<FILTERCOMBINATION>((1)AND({0}))</FILTERCOMBINATION>", TempFilters.ToString());
                }
                // Closes the FILTERLIST, TARGETENTITY and SEARCH elements opened by the first
                // format string.
                AccessRightsSearchInput.Append(@"         </FILTERLIST>
                                            </TARGETENTITY>
                                        </SEARCH>");

                // A failed search is reported as "no access" instead of as an error.
                XMLResult = SearchConfigurationObj.GetHierarchialData(AccessRightsSearchInput.ToString(), ref strOutput);
                if (XMLResult != null)
                {                    
                    return false;
                }

                // The response is read only for the presence of a MARKETINGACTIVITY element.
                ResponseXMLDoc = new XPathDocument(new StringReader(strOutput));
                ResponseXMLNav = ResponseXMLDoc.CreateNavigator();
                // A matching activity means the filter combination held for this user, so the user
                // may move it.
                FinalActivityNav = ResponseXMLNav.SelectSingleNode("//MARKETINGACTIVITY");

                if (FinalActivityNav != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This method parses the Ps_InputXML, and forms the FILTERCOMBINATION node and appends to the XML object (Ps_InputXML).
        /// </summary>
        /// <param name="Ps_InputXML"></param>
        public void PrepareFilterCombination(ref string Ps_InputXML)
        {
            XmlDocument InputXmlDoc = null;
            XmlNode DocRootNode = null;
            XmlNode FilterCombiNode = null;
            XmlNodeList FilterNodes = null;
            StringBuilder FinalFilterCombination = null;
            StringBuilder OrdFilterCombination = null;

            try
            {
                FinalFilterCombination = new StringBuilder();
                OrdFilterCombination = new StringBuilder();

                InputXmlDoc = new XmlDocument();
                // Ps_InputXML must be a well-formed document whose root element holds FILTER
                // children. Each FILTER needs EXPRESSION and FILTERID elements.
                InputXmlDoc.LoadXml(Ps_InputXML);
                DocRootNode = InputXmlDoc.DocumentElement;
                // Only direct FILTER children of the root are considered, in document order.
                FilterNodes = DocRootNode.SelectNodes("FILTER");

                // With zero or one filter no combination is written. The string is still replaced
                // by the re-serialized document at the end.
                if (FilterNodes.Count > 1)
                {
                    foreach (XmlNode Filter in FilterNodes)
                    {
                        // USERID and GROUPID filters, matched ignoring case, go to the OR group.
                        // Every other filter is ANDed.
                        if (Filter.SelectSingleNode("EXPRESSION").InnerText.ToUpper() != "USERID" && Filter.SelectSingleNode("EXPRESSION").InnerText.ToUpper() != "GROUPID")
                        {
                            if (FinalFilterCombination.Length > 0)
                            {
                                FinalFilterCombination.AppendFormat("AND({0})", Filter.SelectSingleNode("FILTERID").InnerText);
                            }
                            else
                            {
                                // The first ANDed filter opens an outer parenthesis. It is closed
                                // only after the OR group has been added.
                                FinalFilterCombination.AppendFormat("(({0})", Filter.SelectSingleNode("FILTERID").InnerText);
                            }
                        }
                        else
                        {
                            if (OrdFilterCombination.Length > 0)
                            {
                                OrdFilterCombination.AppendFormat("OR({0})", Filter.SelectSingleNode("FILTERID").InnerText);
                            }
                            else
                            {
                                OrdFilterCombination.AppendFormat("(({0})", Filter.SelectSingleNode("FILTERID").InnerText);
                            }

                        }
                    }
                    // For example, filters 1 NAME, 2 USERID, 3 GROUPID and 4 STATUS give the OR
                    // group "((2)OR(3))".
                    if (OrdFilterCombination.Length > 0)
                    {
                        OrdFilterCombination.Append(")");
                    }
                    // Continuing the example, "((1)AND(4)" plus "AND((2)OR(3))" plus ")" gives
                    // "((1)AND(4)AND((2)OR(3)))".
                    if (FinalFilterCombination.Length > 0)
                    {
                        if (OrdFilterCombination.Length > 0)
                        {
                            FinalFilterCombination.AppendFormat("AND{0}", OrdFilterCombination.ToString());
                        }
                        FinalFilterCombination.Append(")");
                        FilterCombiNode = InputXmlDoc.CreateElement("FILTERCOMBINATION");
                        FilterCombiNode.InnerText = FinalFilterCombination.ToString();
                        DocRootNode.AppendChild(FilterCombiNode);
                    }
                    else if (OrdFilterCombination.Length > 0)
                    {
                        // When only user and group filters exist, the combination is just the OR
                        // group, for example "((2)OR(3))".
                        FinalFilterCombination.AppendFormat("{0}", OrdFilterCombination.ToString());
                        FilterCombiNode = InputXmlDoc.CreateElement("FILTERCOMBINATION");
                        FilterCombiNode.InnerText = FinalFilterCombination.ToString();
                        DocRootNode.AppendChild(FilterCombiNode);
                    }
                }

                // Writes the changed document back into the caller's string through the ref
                // parameter.
                Ps_InputXML = InputXmlDoc.OuterXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion Public Methods

    }
}
