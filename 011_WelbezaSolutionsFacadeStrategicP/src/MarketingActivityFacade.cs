/*
 * Wraps the marketing activity operations of the strategic planner web service behind one proxy
 * per instance. The constructor turns the session and user IDs into numbers and builds a service
 * header from them, the tenant and the language. It points the proxy at the configured URL when
 * one is found and attaches the header, so every later call on the instance runs under that
 * identity. Most methods pass their arguments straight to the proxy and return its string result.
 * XML passed by ref or out holds what the service sent back. ValidatePlanStatusForRelatedMA uses
 * GetMarketingActivity to read the activity level and the linked plan's status, and treats a
 * non-empty result as an error.
 */
using System;
using System.Linq;

using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;

using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALStrategicPlannerWS;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// Each instance owns its own proxy and header, and none of the members shown is static, so
    /// facades built for different sessions keep separate state.
    /// </summary>
    public class MarketingActivityFacade : BaseFacade
    {
        /// <summary>
        /// One proxy is used by every method of this instance. The timeouts set in ReleaseMoneyEx
        /// and UpdateBudgetForecastForMarketingActivity stay on it for the calls that follow.
        /// </summary>
        private ALStrategicPlannerWS PlannerServiceObj;
        /// <summary>
        /// Filled once in the constructor and never changed afterwards; it is sent with every proxy
        /// call.
        /// </summary>
        private ALServiceHeader RequestHeader;
        /// <summary>
        /// Result of the lookup by service name. Null means the proxy's Url is left as it was when
        /// the proxy was created.
        /// </summary>
        private string PlannerWSURL;

        public MarketingActivityFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {            
            //Create Header Collection
            RequestHeader                   = new ALServiceHeader();
            // Convert.ToUInt64 turns a null ID into 0 and throws for text that is not a
            // non-negative whole number, so a malformed session or user ID fails here, before any
            // service call.
            RequestHeader.SessionID         = Convert.ToUInt64(SessionID);
            RequestHeader.UserID            = Convert.ToUInt64(UserID);
            RequestHeader.TenantName        = TenantName;
            RequestHeader.Language          = CurrentLanguage;

            //Find the web service Url
            PlannerWSURL                    = GetWebServiceURL("ALStrategicPlannerWS");

            PlannerServiceObj               = new ALStrategicPlannerWS();
            // The proxy's address is overridden only when the lookup returned a URL.
            if (PlannerWSURL != null)
            {
                PlannerServiceObj.Url       = PlannerWSURL;
            }
            // From here on, every call made through this proxy carries the session, user, tenant
            // and language held in the header.
            PlannerServiceObj.ALServiceHeaderValue = RequestHeader;
        }

        #region Functions

        /// <summary>
        /// Method to get list of marketing activity
        /// </summary>
        /// <param name="InputFilterXML"></param>
        /// <param name="ActivityAttributesXML"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="RetMarketingActivityXML"></param>
        /// <returns></returns>
        public string GetMarketingActivityList(string InputFilterXML, string ActivityAttributesXML, string AssociationXML, out string RetMarketingActivityXML)
        {
            // Kept null until the service answers. If the proxy throws, nothing is returned and
            // the exception goes to the caller instead.
            string err                                      = null;

            try
            {
                // Filter, attribute and association XML are passed through untouched. The activity
                // list comes back in the out parameter and the returned string is the service's
                // own result.
                err                                         = PlannerServiceObj.GetMarketingActivityList(InputFilterXML, ActivityAttributesXML, AssociationXML, out RetMarketingActivityXML);
                return err;
            }
            catch (Exception exp)
            {
                // Exceptions raised by the proxy reach the caller. Only problems the service
                // itself reports come back as the returned string.
                throw exp;
            }
        }

        /// <summary>
        /// Reads one activity by ID. The attribute XML lists the fields to return and the
        /// association XML lists the related records; ValidatePlanStatusForRelatedMA shows both
        /// templates in use.
        /// </summary>
        public string GetMarketingActivity(ulong MarketingActivityID, string ActivityAttributesXML, string AssociationXML, out string ReturnActivityDetailsXML)
        {
            string err = null;

            try
            {
                // The details arrive only through the out parameter. A non-empty returned string
                // is what ValidatePlanStatusForRelatedMA treats as failure.
                err = PlannerServiceObj.GetMarketingActivity(MarketingActivityID, ActivityAttributesXML, AssociationXML, out ReturnActivityDetailsXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to delete a marketing activity
        /// </summary>
        /// <param name="MarketingActivityID"></param>
        public string DeleteMarketingActivity(ulong MarketingActivityID)
        {
            string err                                      = null;

            try
            {
                // Only the ID is sent. No XML comes back, so the returned string is the whole
                // answer.
                err                                         = PlannerServiceObj.DeleteMarketingActivity(MarketingActivityID);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// To create a marketing activity
        /// </summary>
        /// <param name="MarketingActivityXML"></param>
        /// <returns></returns>
        public string CreateMarketingActivity(ref string MarketingActivityXML)
        {
            string err                                      = null;

            try
            {
                // The XML is passed by ref, so after the call the caller's variable holds whatever
                // the service wrote into it. Read it again rather than reusing the input.
                err                                         = PlannerServiceObj.CreateMarketingActivity(ref MarketingActivityXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// To update a marketing activity
        /// </summary>
        /// <param name="MarketingActivityXML"></param>
        /// <returns></returns>
        public string UpdateMarketingActivity(ref string MarketingActivityXML)
        {
            string err                                      = null;

            try
            {
                // Uses the same ref convention as CreateMarketingActivity: the variable can hold
                // different XML after the call.
                err                                         = PlannerServiceObj.UpdateMarketingActivity(ref MarketingActivityXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Forwards the activity XML by ref. Unlike ReleaseMoneyEx it does not raise the timeout
        /// itself, although a timeout raised earlier on this instance still applies.
        /// </summary>
        public string ReleaseUnusedMoney(ref string MarketingActivityXML)
        {
            string err = null;

            try
            {
                // The service's answer replaces MarketingActivityXML through the ref parameter.
                err = PlannerServiceObj.ReleaseUnusedMoney(ref MarketingActivityXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to get details of activity parent
        /// </summary>
        /// <param name="ChildEntityID"></param>
        /// <param name="ActivityAttributesXML"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="ReturnParentActDetailsXML"></param>
        /// <returns></returns>
        public string GetParentMarketingActivity(ulong ChildEntityID, string ActivityAttributesXML, string AssociationXML, out string ReturnParentActDetailsXML)
        {
            string err                                      = null;

            try
            {
                // The ID identifies the child entity. The parent's details, shaped by the
                // attribute and association XML, come back in the out parameter.
                err                                         = PlannerServiceObj.GetParentMarketingActivity(ChildEntityID, ActivityAttributesXML, AssociationXML, out ReturnParentActDetailsXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to get Path for given NH
        /// </summary>
        /// <param name="NHName"></param>
        /// <param name="NHValue"></param>
        /// <param name="NHPath"></param>
        /// <returns></returns>
        public string GetNHPath(string NHName, string NHValue, ref string NHPath)
        {
            string err                                      = null;

            try
            {
                // NHPath is ref rather than out, so the caller must assign it before the call. The
                // service's value replaces it afterwards.
                err                                         = PlannerServiceObj.GetNHPath(NHName, NHValue, ref NHPath);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// To update a marketing activity
        /// </summary>
        /// <param name="MarketingActivityXML"></param>
        /// <returns></returns>
        public string UpdateMarketingActivityEx(ref string MarketingActivityXML)
        {
            string err                                      = null;

            try
            {
                // Calls the service's separate UpdateMarketingActivityEx operation, not
                // UpdateMarketingActivity. Both take the XML by ref.
                err                                         = PlannerServiceObj.UpdateMarketingActivityEx(ref MarketingActivityXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string MoveActivity(string ActivityID, string DestParentID, string ActivityLevel, string MoveInfoXML)
        {
            string err                                      = null;

            try
            {
                // All four inputs go out as strings, the IDs and the level included, with no
                // conversion or checks here. Only the result string comes back.
                err                                         = PlannerServiceObj.MoveActivity(ActivityID, DestParentID, ActivityLevel, MoveInfoXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to get ATS breakup data of marketing activity
        /// </summary>
        /// <param name="SearchXML"></param>
        /// <param name="ReturnActivityXML"></param>
        /// <returns></returns>
        public string GetMarketingActivity_ATSBreakup(string SearchXML, ref string ReturnActivityXML)
        {
            string err                                      = null;

            try
            {
                // ReturnActivityXML is ref, so it must be assigned before the call. The breakup
                // data replaces it afterwards.
                err                                         = PlannerServiceObj.GetMarketingActivity_ATSBreakup(SearchXML, ref ReturnActivityXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to update marketing activity ATS breakup data
        /// </summary>
        /// <param name="UpdateActivityXML"></param>
        /// <returns></returns>
        public string UpdateMarketingActivity_ATS(ref string UpdateActivityXML)
        {
            string err                                      = null;

            try
            {
                // The changes go out in the ref XML, and the service's reply overwrites the
                // caller's variable.
                err                                         = PlannerServiceObj.UpdateMarketingActivity_ATS(ref UpdateActivityXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string ReleaseMoneyEx(int ParentLevel, ref string XML)
        {
            string err = null;

            try
            {
                // Raises the proxy timeout to 1200000 before this call. In the millisecond unit
                // used by standard web service proxies that is 20 minutes. The value is never
                // reset, so later calls on this instance keep it.
                PlannerServiceObj.Timeout = 1200000;
                err = PlannerServiceObj.ReleaseMoneyEx(ParentLevel, ref XML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string BatchUpdateMarketingActivityField(string str_MActivityIds, string str_FieldName, string str_ValueToUpdate)
        {
            string err = null;

            try
            {
                // The ID list, the field name and the value are sent as plain strings; nothing is
                // split or validated here.
                err = PlannerServiceObj.BatchUpdateMarketingActivityField(str_MActivityIds, str_FieldName, str_ValueToUpdate);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string UpdateBudgetForecastForMarketingActivity(ref string BudgetForecastingXML)
        {
            try
            {
                // Sets the timeout to 2400000, which is 40 minutes in milliseconds, and leaves it
                // in place. The service result is returned directly rather than through a local
                // variable.
                PlannerServiceObj.Timeout = 2400000;
                return PlannerServiceObj.UpdateBudgetForecastForMarketingActivity(ref BudgetForecastingXML);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }


        /// <summary>
        /// Method validates the status of plan linked to marketing activity
        /// If upload is in progress marking upload in progreess flag as true
        /// If plan is locked marking planlocked flag as true
        /// </summary>
        /// <param name="PassedMarketingActivityID">passed id can be last child marketing activity or root marketing activity</param>
        /// <param name="PlanLockedFlag"></param>
        /// <param name="PlanImportInProgressFlag"></param>
        /// <param name="PlanMAActivityLevel">activity level of passed activity. returned as out parameter. if user has KPI/Measurement then based on level of activity KPI/Measurment window will open</param>
        public void ValidatePlanStatusForRelatedMA(string PassedMarketingActivityID, out bool PlanLockedFlag, out bool PlanImportInProgressFlag, out string PlanMAActivityLevel)
        {
            string strStatus                = null;
            string outputString             = null;
            string strErr                   = null;

            // These defaults are what the caller gets for an empty ID: level "0" and both flags
            // false, with no service call made.
            PlanMAActivityLevel             = "0";
            PlanLockedFlag                  = false;
            PlanImportInProgressFlag        = false;

            try
            {
                // A null or empty ID skips the lookup entirely. A non-numeric ID makes
                // Convert.ToUInt64 throw.
                if (!string.IsNullOrEmpty(PassedMarketingActivityID))
                {
                    // Asks only for the activity's ID and level plus two plan relations, each with
                    // PLANID and STATUS, so the response holds just what the checks below read.
                    strErr                      = GetMarketingActivity(Convert.ToUInt64(PassedMarketingActivityID), "<MARKETINGACTIVITY><MARKETINGACTIVITYID /><ACTIVITYLEVEL /></MARKETINGACTIVITY>", "<ASSOCIATION><MARKETING_ACTIVITIES_FOR_PLAN Type='RELATION'><PLANID /><STATUS /></MARKETING_ACTIVITIES_FOR_PLAN><PLAN_MARKETINGACTIVITIES Type='RELATION'><PLANID /><STATUS /></PLAN_MARKETINGACTIVITIES></ASSOCIATION>", out outputString);
                    if (!string.IsNullOrEmpty(strErr))
                    {
                        // A non-empty service result becomes an exception, so callers of this
                        // method never receive an error string.
                        throw new Exception(strErr);
                    }

                    // The level is read from the full response before outputString is narrowed to
                    // the plan block on the next step.
                    PlanMAActivityLevel             = ALCommon.GetInnerValue(ref outputString, "<ACTIVITYLEVEL>", "</ACTIVITYLEVEL>");

                    //to get status of plan
                    outputString                    = ALCommon.GetInnerValue(ref outputString, "<PLAN>", "</PLAN>");
                    // If there is no plan block, neither flag is set, but the level read above is
                    // still returned.
                    if (!string.IsNullOrEmpty(outputString))
                    {
                        // STATUS is searched only inside the plan block, so the activity's own
                        // fields cannot be taken for the plan's status.
                        strStatus                   = ALCommon.GetInnerValue(ref outputString, "<STATUS>", "</STATUS>");
                        if (!string.IsNullOrEmpty(strStatus))
                        {
                            // The comparison ignores case under the current culture, so "LOCKED"
                            // and "locked" both set PlanLockedFlag. Because of the else-if, at
                            // most one flag is set, and any other status leaves both false.
                            if (strStatus.Equals("Locked", StringComparison.CurrentCultureIgnoreCase))
                            {
                                PlanLockedFlag      = true;
                            }
                            else if (strStatus.Equals("ImportInProgress", StringComparison.CurrentCultureIgnoreCase))
                            {
                                PlanImportInProgressFlag = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to get activity type separator
        /// </summary>
        /// <param name="xpNav_SolutionConfig"></param>
        /// <param name="ActivityTypeSeparator"></param>
        public void GetActivityTypeSeparator(XPathNavigator xpNav_SolutionConfig, out string ActivityTypeSeparator)
        {
            XPathNavigator xpNav_ActivityTypeSeparator          = null;

            try
            {
                // ">>" is the fallback when no navigator is given or when the node is missing. A
                // node that exists but is empty yields an empty separator, not the fallback.
                ActivityTypeSeparator                           = ">>";
                if (xpNav_SolutionConfig != null)
                {
                    // getting activity type seperator from solutionconfiguration.xml
                    xpNav_ActivityTypeSeparator                 = xpNav_SolutionConfig.SelectSingleNode("SolutionConfiguration/ACTIVITYTYPESEPARATOR");
                    if (xpNav_ActivityTypeSeparator != null)
                    {
                        // Value is the text content of the ACTIVITYTYPESEPARATOR element.
                        ActivityTypeSeparator                   = xpNav_ActivityTypeSeparator.Value;
                    }
                    else
                    {
                        ActivityTypeSeparator                   = ">>";
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion
    }
}
