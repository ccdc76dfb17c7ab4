/*
 * Checks forecast configuration records for fiscal years by building XML search requests, running
 * them through SearchConfiguration.GetHierarchialData and reading the returned XML with XPath. One
 * check only reports whether a configuration row exists for a year. The other two return localized
 * error XML built by ALSolutionCommon.PrepareErrorXML, or null on success, and also report the
 * outcome through a bool flag and an error code. The two-year check compares source and
 * destination settings field by field, while the one-year check only requires each field to be
 * present. Both end by asking isForecastConfigFilesExist about the chosen year's durations, and
 * both quote XPath values through ToXPathLiteral.
 */
#region "Using Namespaces"

using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.CurrencyConversionFacade;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Xml.XPath;

#endregion "Using Namespaces"

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {

        #region StrategicPlanner_Helper Methods

        #region Forecast Config

        /// <summary>
        /// Returns true only when the search gives back an empty result string and the FISCALYEAR
        /// element read from the ref output has text. Every other outcome gives false, including a
        /// null or empty year. Callers get only the bool; no error detail leaves this method.
        /// </summary>
        public bool IsForecastConfiguarationExists(string str_FiscalYear)
        {
            bool bool_FiscalYear = false;
            StringBuilder objSearchXML = null;
            string strReturnXML = null;
            string strErrorXML = null;
            string strValue = null;
            SearchConfiguration objSearchConfig = null;

            try
            {
                // An empty year skips the search entirely, and the method returns false.
                if (!String.IsNullOrEmpty(str_FiscalYear))
                {
                    objSearchXML = new StringBuilder(1024);
                    // The year is escaped with SecurityElement.Escape, so characters such as & or
                    // < in it cannot break the request document.
                    objSearchXML.AppendFormat(@"<SEARCH>
                            <TARGETOBJECT>FORECASTCONFIGURATION</TARGETOBJECT>
                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                            <TARGETENTITY>
                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                <SELECTLIST>
                                    <EXPRESSION>
                                        <FIELDNAME>FISCALYEAR</FIELDNAME>
                                        <ALIAS>FISCALYEAR</ALIAS>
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
                        </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, SecurityElement.Escape(str_FiscalYear));

                    // The SearchConfiguration is built from the facade's own session fields, the
                    // same four values written into SESSIONINFO.
                    objSearchConfig = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

                    // GetHierarchialData takes the request XML and a ref string. Here its return
                    // value lands in strReturnXML and the ref output in strErrorXML.
                    strReturnXML = objSearchConfig.GetHierarchialData(objSearchXML.ToString(), ref strErrorXML);

                    if (string.IsNullOrEmpty(strReturnXML))
                    {
                        // Only the text between the first <FISCALYEAR> and </FISCALYEAR> tags of
                        // the ref output is read. A non-empty value such as 2024 makes the result
                        // true.
                        strValue = ALCommon.GetInnerValue(ref strErrorXML, "<FISCALYEAR>", "</FISCALYEAR>");
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            bool_FiscalYear = true;
                        }
                    }
                    else
                    {
                        strReturnXML = ALSolutionCommon.PrepareErrorXML("ERR_SP_ErrorWhileFetchingForecastConfig", Localization.GetString("ALErrorResource", TenantName, "ERR_SP_ErrorWhileFetchingForecastConfig"));
                    }
                }
                else
                {
                    strReturnXML = ALSolutionCommon.PrepareErrorXML("ERR_SP_FiscalYearCannotbeNull", Localization.GetString("ALErrorResource", TenantName, "ERR_SP_FiscalYearCannotbeNull"));
                }

                // Reached on every path that does not throw, so false also covers a search that
                // failed.
                return bool_FiscalYear;
            }
            catch (Exception ex)
            {
                // Any exception from the search or from the error builders is passed on to the
                // caller.
                throw ex;
            }
        }

        /// <summary>
        /// Compares the forecast configuration of a source plan's fiscal year with that of a
        /// destination year. On success it returns null and sets ForecastConfigFlag to true. On
        /// failure it returns error XML, and ForecastErrorCode names the rule that failed; an error
        /// returned by GetHierarchialData is passed back as is. A FromPage of copyplan, in any
        /// letter case, skips the over-forecast rule. FromPage must not be null, because it is
        /// lower-cased.
        /// </summary>
        public string IsForecastConfigurationsMatching(string SourcePlanIDToCheckForecastRecord, string SourcePlanFiscalYear,
            string DestinationPlanFiscalYear, out bool ForecastConfigFlag, out string ForecastErrorCode,
            String FromPage)
        {
            SearchConfiguration objSearchConfig = null;
            XPathDocument docConfig = null;
            XPathNavigator configNode = null;
            XPathNavigator sourceConfigNode = null;
            XPathNavigator destinationConfigNode = null;
            XPathNavigator navigatorNode = null;
            // forecastCount and PlanForecastCount hold the source and destination period counts.
            // They are only filled for PERIOD durations.
            int forecastCount = 0;
            int PlanForecastCount = 0;
            string strDurationType = null;
            StringBuilder sbXml = null;
            // Starts true and turns false only when the plan lookup finds neither kind of forecast
            // record.
            bool bool_RecordExists = true;
            string strReturnXml = null;
            string strReturnError = null;

            // Both out parameters are set first, so every return path, including the early ones,
            // leaves them defined. They stay false and null until the end succeeds.
            ForecastConfigFlag = false;
            ForecastErrorCode = null;

            try
            {
                // Both years are required; either one null or empty returns the fiscal-year error
                // before any search runs. The source plan ID is not checked here.
                if (String.IsNullOrEmpty(SourcePlanFiscalYear) || String.IsNullOrEmpty(DestinationPlanFiscalYear))
                {
                    ForecastErrorCode = "ERR_SP_FiscalYearCannotbeNull";
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                sbXml = new StringBuilder();
                // First search: the source plan's ID and fiscal year, plus the IDs reached through
                // its PLAN_FORECASTFACET and PLAN_RESCAT_FORECAST relationships. These IDs tell
                // whether the plan already holds forecast records.
                sbXml.AppendFormat(@"<SEARCH>
                            <TARGETOBJECT>PLAN</TARGETOBJECT>
                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                            <TARGETENTITY>
                                <PRIVILEGENAME>READ</PRIVILEGENAME>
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
                                <FILTERLIST>
                                    <FILTER>
                                        <FILTERID>1</FILTERID>
                                        <EXPRESSION>PLANID</EXPRESSION>
                                        <OPERATOR>EQUALTO</OPERATOR>
                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                    </FILTER>
                                </FILTERLIST>
                                <RELATIONSHIP NAME='PLAN_FORECASTFACET'>
                                    <SELECTLIST>
                                        <EXPRESSION>
                                            <FIELDNAME>ID</FIELDNAME>
                                            <ALIAS>ID</ALIAS>
                                        </EXPRESSION>
                                    </SELECTLIST>
                                </RELATIONSHIP>
                                <RELATIONSHIP NAME='PLAN_RESCAT_FORECAST'>
                                    <SELECTLIST>
                                        <EXPRESSION>
                                            <FIELDNAME>RESCATFORECASTID</FIELDNAME>
                                            <ALIAS>RESCATFORECASTID</ALIAS>
                                        </EXPRESSION>
                                    </SELECTLIST>
                                </RELATIONSHIP>
                            </TARGETENTITY>
                        </SEARCH>", CurrentLanguage, TenantName,
                        UserID, SessionID, SecurityElement.Escape(SourcePlanIDToCheckForecastRecord));

                objSearchConfig = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

                // Here the call's return value is treated as error text and the ref argument as
                // the result XML. Any error text is returned unchanged, with the plan-forecast
                // fetch code.
                strReturnError = objSearchConfig.GetHierarchialData(sbXml.ToString(), ref strReturnXml);
                if (!string.IsNullOrEmpty(strReturnError))
                {
                    ForecastErrorCode = "ERR_SP_ErrorWhileFetchingPlanForecast";
                    return strReturnError;
                }

                // An empty result also counts as a fetch failure, and error XML is built from the
                // same code.
                if (String.IsNullOrEmpty(strReturnXml))
                {
                    ForecastErrorCode = "ERR_SP_ErrorWhileFetchingPlanForecast";
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // Parsed into a read-only XPathDocument; malformed result XML raises an exception
                // that reaches the catch.
                docConfig = new XPathDocument(new StringReader(strReturnXml));
                // If the PLANCOLLECTION root is missing, bool_RecordExists stays true. The plan is
                // then treated as already holding forecast records, and the full comparison runs.
                configNode = docConfig.CreateNavigator().SelectSingleNode("PLANCOLLECTION");

                if (configNode != null)
                {
                    // A forecast facet ID is looked for first, then a resource-category forecast
                    // ID. Only when neither is found is the plan treated as having no forecast
                    // records.
                    sourceConfigNode = configNode.SelectSingleNode("PLAN/PLAN_FORECASTFACET/FORECASTFACET/ID");
                    if (sourceConfigNode == null)
                    {
                        sourceConfigNode = configNode.SelectSingleNode("PLAN/PLAN_RESCAT_FORECAST/RESCATFORECAST/RESCATFORECASTID");

                        if (sourceConfigNode == null)
                            bool_RecordExists = false;
                    }
                }

                // The builder is cleared so it can be reused for the second request.
                sbXml.Remove(0, sbXml.Length);
                // Second search: the configuration rows for both years in one IN filter, with
                // every field that the comparison and the file check need.
                sbXml.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>FORECASTCONFIGURATION</TARGETOBJECT>
                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                        <TARGETENTITY>
                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>FISCALYEAR</FIELDNAME>
                                    <ALIAS>FISCALYEAR</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>DURATIONTYPE</FIELDNAME>
                                    <ALIAS>DURATIONTYPE</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>PLANFORECASTDURATION</FIELDNAME>
                                    <ALIAS>PLANFORECASTDURATION</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>MALEVEL1FORECASTDURATION</FIELDNAME>
                                    <ALIAS>MALEVEL1FORECASTDURATION</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>MALEVEL2FORECASTDURATION</FIELDNAME>
                                    <ALIAS>MALEVEL2FORECASTDURATION</ALIAS>
                                </EXPRESSION>
                                 <EXPRESSION>
                                    <FIELDNAME>VERTICALCAPSALLOWED</FIELDNAME>
                                    <ALIAS>VERTICALCAPSALLOWED</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>OVERFORECASTALLOWED</FIELDNAME>
                                    <ALIAS>OVERFORECASTALLOWED</ALIAS>
                                </EXPRESSION>
                            </SELECTLIST>
                            <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>FISCALYEAR</EXPRESSION>
                                    <OPERATOR>IN</OPERATOR>
                                    <EXPRESSIONVALUE>({4}, {5})</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>
                            </FILTERLIST>
                        </TARGETENTITY>
                    </SEARCH>", CurrentLanguage, TenantName,
                    UserID, SessionID, SecurityElement.Escape(SourcePlanFiscalYear), SecurityElement.Escape(DestinationPlanFiscalYear));

                objSearchConfig = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

                // Same error handling as the first search, but with the configuration fetch code.
                // An empty result here means no configuration rows came back at all.
                strReturnError = objSearchConfig.GetHierarchialData(sbXml.ToString(), ref strReturnXml);
                if (!string.IsNullOrEmpty(strReturnError))
                {
                    ForecastErrorCode = "ERR_SP_ErrorWhileFetchingForecastConfig";
                    return strReturnError;
                }

                if (String.IsNullOrEmpty(strReturnXml))
                {
                    ForecastErrorCode = "ERR_SP_NoRecordForForecastConfig";
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // Replaces the plan document. Of the plan navigators, only configNode is used
                // again, and only as a scratch variable for destination fields.
                docConfig = new XPathDocument(new StringReader(strReturnXml));

                // Each year's row is picked by an exact text match on its FISCALYEAR element, and
                // ToXPathLiteral quotes the year so a quote inside it cannot end the XPath string.
                // When both years are equal, both navigators point at the same row.
                sourceConfigNode = docConfig.CreateNavigator().SelectSingleNode("FORECASTCONFIGURATIONCOLLECTION/FORECASTCONFIGURATION[FISCALYEAR[text()=" + ToXPathLiteral(SourcePlanFiscalYear) + "]]");
                destinationConfigNode = docConfig.CreateNavigator().SelectSingleNode("FORECASTCONFIGURATIONCOLLECTION/FORECASTCONFIGURATION[FISCALYEAR[text()=" + ToXPathLiteral(DestinationPlanFiscalYear) + "]]");


                // A missing row for either year sets the code but does not return yet. What
                // happens next depends on whether the plan has forecast records.
                if (sourceConfigNode == null || destinationConfigNode == null)
                {
                    ForecastErrorCode = "ERR_SP_Forecast_CongifNotExists";
                }

                // When the plan has forecast records, a missing configuration row fails at once.
                if (bool_RecordExists == true && !string.IsNullOrEmpty(ForecastErrorCode))
                {
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // Without forecast records, the source settings need not match. The destination
                // year's configuration only has to exist and its files have to be present; then
                // the check succeeds and returns null.
                if (bool_RecordExists == false)
                {
                    // A missing row still fails here, before any destination field is read.
                    if (!string.IsNullOrEmpty(ForecastErrorCode))
                    {
                        strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                        return strReturnError;
                    }

                    // Validate files exixts in respective paths
                    ForecastErrorCode = isForecastConfigFilesExist(DestinationPlanFiscalYear,
                        destinationConfigNode.SelectSingleNode("DURATIONTYPE").InnerXml.ToUpper(),
                        destinationConfigNode.SelectSingleNode("PLANFORECASTDURATION").InnerXml.ToUpper(),
                        destinationConfigNode.SelectSingleNode("MALEVEL1FORECASTDURATION").InnerXml.ToUpper(),
                        destinationConfigNode.SelectSingleNode("MALEVEL2FORECASTDURATION").InnerXml.ToUpper());

                    // isForecastConfigFilesExist reports problems as an error code. A null or
                    // empty code means the files for the destination durations were found.
                    if (!string.IsNullOrEmpty(ForecastErrorCode))
                    {
                        strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                        return strReturnError;
                    }

                    // Success for a plan without forecast records; the field-by-field comparison
                    // below is skipped.
                    ForecastConfigFlag = true;
                    return null;
                }

                // From here on both rows exist. Each field is compared in turn by an exact,
                // case-sensitive match on its inner XML, and the first field that is absent or
                // different returns its error. For example, MONTH against Month counts as a
                // mismatch.
                navigatorNode = sourceConfigNode.SelectSingleNode("DURATIONTYPE");
                configNode = destinationConfigNode.SelectSingleNode("DURATIONTYPE");
                if (navigatorNode == null || configNode == null)
                {
                    ForecastErrorCode = "ERR_SP_Forecast_CongifNotExists";
                }
                else if (!navigatorNode.InnerXml.Equals(configNode.InnerXml))
                {
                    ForecastErrorCode = "ERR_SP_Forecast_ConfigMismatch";
                }

                if (!string.IsNullOrEmpty(ForecastErrorCode))
                {
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // Upper-cased only for the PERIOD test below, so a stored value of Period still
                // selects the period-count comparison.
                strDurationType = navigatorNode.InnerXml.ToUpper();

                // The plan-level forecast duration must be identical in both years.
                navigatorNode = sourceConfigNode.SelectSingleNode("PLANFORECASTDURATION");
                configNode = destinationConfigNode.SelectSingleNode("PLANFORECASTDURATION");
                if (navigatorNode == null || configNode == null)
                {
                    ForecastErrorCode = "ERR_SP_Forecast_CongifNotExists";
                }
                else if (!navigatorNode.InnerXml.Equals(configNode.InnerXml))
                {
                    ForecastErrorCode = "ERR_SP_Forecast_ConfigMismatch";
                }

                if (!string.IsNullOrEmpty(ForecastErrorCode))
                {
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // Same rule for MALEVEL1FORECASTDURATION.
                navigatorNode = sourceConfigNode.SelectSingleNode("MALEVEL1FORECASTDURATION");
                configNode = destinationConfigNode.SelectSingleNode("MALEVEL1FORECASTDURATION");
                if (navigatorNode == null || configNode == null)
                {
                    ForecastErrorCode = "ERR_SP_Forecast_CongifNotExists";
                }
                else if (!navigatorNode.InnerXml.Equals(configNode.InnerXml))
                {
                    ForecastErrorCode = "ERR_SP_Forecast_ConfigMismatch";
                }

                if (!string.IsNullOrEmpty(ForecastErrorCode))
                {
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // Same rule for MALEVEL2FORECASTDURATION. After this, all four fields passed to
                // the file check are known to exist in the destination row.
                navigatorNode = sourceConfigNode.SelectSingleNode("MALEVEL2FORECASTDURATION");
                configNode = destinationConfigNode.SelectSingleNode("MALEVEL2FORECASTDURATION");
                if (navigatorNode == null || configNode == null)
                {
                    ForecastErrorCode = "ERR_SP_Forecast_CongifNotExists";
                }
                else if (!navigatorNode.InnerXml.Equals(configNode.InnerXml))
                {
                    ForecastErrorCode = "ERR_SP_Forecast_ConfigMismatch";
                }

                if (!string.IsNullOrEmpty(ForecastErrorCode))
                {
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // VERTICALCAPSALLOWED has its own pair of error codes, so callers can tell this
                // failure apart from a duration mismatch.
                navigatorNode = sourceConfigNode.SelectSingleNode("VERTICALCAPSALLOWED");
                configNode = destinationConfigNode.SelectSingleNode("VERTICALCAPSALLOWED");
                if (navigatorNode == null || configNode == null)
                {
                    ForecastErrorCode = "ERR_SP_Forecast_VerticalCheckNotExists";
                }
                else if (!navigatorNode.InnerXml.Equals(configNode.InnerXml))
                {
                    ForecastErrorCode = "ERR_SP_Forecast_VerticalCheckMismatch";
                }

                if (!string.IsNullOrEmpty(ForecastErrorCode))
                {
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // Skipped when FromPage is copyplan in any letter case.
                if (FromPage.ToLower() != "copyplan")
                {
                    // Over-forecast fails only when a row lacks the field, or when the values
                    // differ and the destination holds 0. Source 1 with destination 0 fails;
                    // source 0 with destination 1 passes. Any difference where the destination is
                    // not 0 passes.
                    navigatorNode = sourceConfigNode.SelectSingleNode("OVERFORECASTALLOWED");
                    configNode = destinationConfigNode.SelectSingleNode("OVERFORECASTALLOWED");
                    if (navigatorNode == null || configNode == null)
                    {
                        ForecastErrorCode = "ERR_SP_Forecast_OverforecastNotExists";
                    }
                    else if (!navigatorNode.InnerXml.Equals(configNode.InnerXml)
                        && configNode.InnerXml.Equals("0"))
                    {
                        ForecastErrorCode = "ERR_SP_Forecast_OverforecastMismatch";
                    }

                    if (!string.IsNullOrEmpty(ForecastErrorCode))
                    {
                        strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                        return strReturnError;
                    }
                }
                // For PERIOD durations the two years must also have the same number of forecast
                // periods. GetForecastPeriodCount returns error text and gives the count through
                // its out parameter.
                if (strDurationType.Equals("PERIOD"))
                {
                    // A failure from either count call is returned as is, with the period-count
                    // code.
                    strReturnError = GetForecastPeriodCount(SourcePlanFiscalYear, out forecastCount);
                    if (!string.IsNullOrEmpty(strReturnError))
                    {
                        ForecastErrorCode = "ERR_SP_Forecast_PeriodCount";
                        return strReturnError;
                    }

                    strReturnError = GetForecastPeriodCount(DestinationPlanFiscalYear, out PlanForecastCount);
                    if (!string.IsNullOrEmpty(strReturnError))
                    {
                        ForecastErrorCode = "ERR_SP_Forecast_PeriodCount";
                        return strReturnError;
                    }

                    // Even with equal settings, 12 periods in the source year and 13 in the
                    // destination still fail as a configuration mismatch.
                    if (forecastCount != PlanForecastCount)
                    {
                        ForecastErrorCode = "ERR_SP_Forecast_ConfigMismatch";
                        strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                        return strReturnError;
                    }
                }

                // Validate files exixts in respective paths
                ForecastErrorCode = isForecastConfigFilesExist(DestinationPlanFiscalYear,
                    destinationConfigNode.SelectSingleNode("DURATIONTYPE").InnerXml.ToUpper(),
                    destinationConfigNode.SelectSingleNode("PLANFORECASTDURATION").InnerXml.ToUpper(),
                    destinationConfigNode.SelectSingleNode("MALEVEL1FORECASTDURATION").InnerXml.ToUpper(),
                    destinationConfigNode.SelectSingleNode("MALEVEL2FORECASTDURATION").InnerXml.ToUpper());

                // The file check runs against the destination year only, using its upper-cased
                // duration values.
                if (!string.IsNullOrEmpty(ForecastErrorCode))
                {
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // All rules passed. strReturnError is null or empty here, since each earlier value
                // of it was either returned or came back empty from a call.
                ForecastConfigFlag = true;
            }
            catch (Exception ex)
            {
                // Exceptions, including those from parsing malformed result XML, are passed on to
                // the caller.
                throw ex;
            }

            // Builds error XML when a code is set but no error XML has been built yet.
            if (!string.IsNullOrEmpty(ForecastErrorCode) && string.IsNullOrEmpty(strReturnError))
            {
                strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
            }
            // Null or empty on success.
            return strReturnError;
        }

        /// <summary>
        /// Validates a single fiscal year's forecast configuration on its own, with no source plan
        /// to compare against. It returns null and sets ForecastConfigFlag to true when all of
        /// these hold: the row exists, all four duration fields are non-empty, a PERIOD type has at
        /// least one forecast period, and the configuration files are found. Otherwise it returns
        /// error XML and sets ForecastErrorCode.
        /// </summary>
        public string IsForecastConfigurationsMatching(string PlanFiscalYear, out bool ForecastConfigFlag, out string ForecastErrorCode)
        {
            SearchConfiguration objSearchConfig = null;
            XPathDocument docConfig = null;
            XPathNavigator configNode = null;
            XPathNavigator durationType = null;
            int forecastCount = 0;
            string strDurationType = null;
            StringBuilder sbXml = null;
            string strReturnXml = null;
            string strReturnError = null;
            ForecastConfigFlag = false;
            ForecastErrorCode = null;

            try
            {
                // A null or empty year fails before any search runs.
                if (String.IsNullOrEmpty(PlanFiscalYear))
                {
                    ForecastErrorCode = "ERR_SP_FiscalYearCannotbeNull";
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                sbXml = new StringBuilder();
                // Requests only the year's type and duration fields. The vertical-caps and
                // over-forecast fields are left out because nothing is compared.
                sbXml.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>FORECASTCONFIGURATION</TARGETOBJECT>
                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                        <TARGETENTITY>
                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>FISCALYEAR</FIELDNAME>
                                    <ALIAS>FISCALYEAR</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>DURATIONTYPE</FIELDNAME>
                                    <ALIAS>DURATIONTYPE</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>PLANFORECASTDURATION</FIELDNAME>
                                    <ALIAS>PLANFORECASTDURATION</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>MALEVEL1FORECASTDURATION</FIELDNAME>
                                    <ALIAS>MALEVEL1FORECASTDURATION</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>MALEVEL2FORECASTDURATION</FIELDNAME>
                                    <ALIAS>MALEVEL2FORECASTDURATION</ALIAS>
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
                    </SEARCH>", CurrentLanguage, TenantName,
                    UserID, SessionID, SecurityElement.Escape(PlanFiscalYear));

                objSearchConfig = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

                // As in the two-year check, the return value is the error text and the ref
                // argument is the result.
                strReturnError = objSearchConfig.GetHierarchialData(sbXml.ToString(), ref strReturnXml);
                if (!string.IsNullOrEmpty(strReturnError))
                {
                    ForecastErrorCode = "ERR_SP_ErrorWhileFetchingForecastConfig";
                    return strReturnError;
                }

                if (String.IsNullOrEmpty(strReturnXml))
                {
                    ForecastErrorCode = "ERR_SP_NoRecordForForecastConfig";
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                docConfig = new XPathDocument(new StringReader(strReturnXml));
                // The year's row is matched by exact FISCALYEAR text, quoted by ToXPathLiteral.
                configNode = docConfig.CreateNavigator().SelectSingleNode("FORECASTCONFIGURATIONCOLLECTION/FORECASTCONFIGURATION[FISCALYEAR[text()=" + ToXPathLiteral(PlanFiscalYear) + "]]");

                if (configNode == null)
                {
                    ForecastErrorCode = "ERR_SP_Forecast_CongifNotExists";
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // Unlike the two-year check, an element that is present but empty also counts as
                // missing configuration.
                durationType = configNode.SelectSingleNode("DURATIONTYPE");
                if (durationType == null || string.IsNullOrEmpty(durationType.InnerXml))
                {
                    ForecastErrorCode = "ERR_SP_Forecast_CongifNotExists";
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // Upper-cased so that PERIOD matches whatever letter case is stored.
                strDurationType = durationType.InnerXml.ToUpper();

                // The remaining three fields are checked the same way and all return the same
                // not-exists code, so the error does not say which field was empty.
                durationType = configNode.SelectSingleNode("PLANFORECASTDURATION");
                if (durationType == null || string.IsNullOrEmpty(durationType.InnerXml))
                {
                    ForecastErrorCode = "ERR_SP_Forecast_CongifNotExists";
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                durationType = configNode.SelectSingleNode("MALEVEL1FORECASTDURATION");
                if (durationType == null || string.IsNullOrEmpty(durationType.InnerXml))
                {
                    ForecastErrorCode = "ERR_SP_Forecast_CongifNotExists";
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                durationType = configNode.SelectSingleNode("MALEVEL2FORECASTDURATION");
                if (durationType == null || string.IsNullOrEmpty(durationType.InnerXml))
                {
                    ForecastErrorCode = "ERR_SP_Forecast_CongifNotExists";
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // A PERIOD year must have at least one forecast period. A count of 0, or a
                // negative count, fails with its own code.
                if (strDurationType.Equals("PERIOD"))
                {
                    strReturnError = GetForecastPeriodCount(PlanFiscalYear, out forecastCount);
                    if (!string.IsNullOrEmpty(strReturnError))
                    {
                        ForecastErrorCode = "ERR_SP_Forecast_PeriodCount";
                        return strReturnError;
                    }
                    if (forecastCount <= 0)
                    {
                        ForecastErrorCode = "ERR_SP_Forecast_PeriodCountZero";
                        strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                        return strReturnError;
                    }
                }

                // Validate files exixts in respective paths
                ForecastErrorCode = isForecastConfigFilesExist(PlanFiscalYear,
                    configNode.SelectSingleNode("DURATIONTYPE").InnerXml.ToUpper(),
                    configNode.SelectSingleNode("PLANFORECASTDURATION").InnerXml.ToUpper(),
                    configNode.SelectSingleNode("MALEVEL1FORECASTDURATION").InnerXml.ToUpper(),
                    configNode.SelectSingleNode("MALEVEL2FORECASTDURATION").InnerXml.ToUpper());

                // Same file check as in the two-year method, on this year's values. The four nodes
                // read for it were already shown to exist and be non-empty.
                if (!string.IsNullOrEmpty(ForecastErrorCode))
                {
                    strReturnError = ALSolutionCommon.PrepareErrorXML(ForecastErrorCode, Localization.GetString("ALErrorResource", TenantName, ForecastErrorCode));
                    return strReturnError;
                }

                // Reached only after every check has passed.
                ForecastConfigFlag = true;
            }
            catch (Exception ex)
            {
                // Exceptions, including those from parsing malformed result XML, are passed on to
                // the caller.
                throw ex;
            }

            // Null or empty on success.
            return strReturnError;
        }

        /// <summary>
        /// Turns a string into an XPath 1.0 string literal, which has no escape syntax. A value
        /// without a single quote is wrapped in single quotes, so 2024 becomes '2024'. A value with
        /// single quotes but no double quotes is wrapped in double quotes. A value with both is
        /// split at each single quote and rejoined with concat. A null value throws, because
        /// Contains is called on it.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            // Each ' becomes ',"'",' which closes the current part, inserts a double-quoted
            // apostrophe and opens a new single-quoted part. For example, a'b"c becomes
            // concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        #endregion Forecast Config
        #endregion StrategicPlanner_Helper Methods
    }
}
