/*
 * Wraps the plan operations of the strategic planner web service and, through a TreeFacade, the
 * region tree. The constructor fixes SolutionName to "StrategicPlanner" and builds the session
 * header. It then points the proxy at the configured URL when one exists and creates a TreeFacade
 * for the same session, user, tenant and language. The plan methods forward to the proxy and
 * return its string result. ValidatePlanStatus combines GetPlan with a status check: it turns
 * service errors into exceptions and reports locked or importing plans through out flags.
 */
using System;

using System.Xml.Xsl;
using System.Xml.XPath;
using System.Runtime.InteropServices;

using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALStrategicPlannerWS;

using FluorineFx;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public class PlanFacade : BaseFacade
    {
        /// <summary>
        /// The proxy is shared by all plan methods. Timeouts raised by DeletePlan or
        /// UpdateBudgetForecastForPlan stay on it.
        /// </summary>
        private ALStrategicPlannerWS PlannerServiceObj;
        private ALServiceHeader RequestHeader;
        /// <summary>
        /// A second facade created with the same identity and used only by GetRegionHierarchy.
        /// </summary>
        private TreeFacade TreeFacadeObj;
        private string PlannerWSURL;

        public PlanFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {            
            // Assigned after the base constructor has run, so this value replaces whatever the
            // base set.
            SolutionName = "StrategicPlanner";
            //Create Header Collection
            RequestHeader                   = new ALServiceHeader();
            // A null ID becomes 0, and non-numeric or negative text throws here, before the proxy
            // or the tree facade is created.
            RequestHeader.SessionID         = Convert.ToUInt64(SessionID);
            RequestHeader.UserID            = Convert.ToUInt64(UserID);
            RequestHeader.TenantName        = TenantName;
            RequestHeader.Language          = CurrentLanguage;

            //Find the web service Url
            PlannerWSURL                    = GetWebServiceURL("ALStrategicPlannerWS");

            PlannerServiceObj               = new ALStrategicPlannerWS();
            // The address is overridden only when a URL was found.
            if (PlannerWSURL != null)
            {
                PlannerServiceObj.Url       = PlannerWSURL;
            }
            // Every plan call made through this proxy sends this header.
            PlannerServiceObj.ALServiceHeaderValue = RequestHeader;

            //Create TreeFacade object
            TreeFacadeObj                   = new TreeFacade(SessionID, UserID, TenantName, CurrentLanguage);
        }

        /// <summary>
        /// To get list of plans
        /// </summary>
        /// <param name="InputFilterXML"></param>
        /// <param name="PlanAttributesXML"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="RetPlanXML"></param>
        /// <returns></returns>
        public string GetPlanList(string InputFilterXML, string PlanAttributesXML, string AssociationXML, out string RetPlanXML)
        {
            string err                                      = null;

            try
            {
                // Takes the same filter, attribute and association triple as the other list calls.
                // The plans come back in RetPlanXML.
                err                                         = PlannerServiceObj.GetPlanList(InputFilterXML, PlanAttributesXML, AssociationXML, out RetPlanXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string GetPlan(ulong PlanID, string PlanAttributesXML, string AssociationXML, out string RetPlanXML)
        {
            string err                                      = null;

            try
            {
                // ValidatePlanStatus passes null as AssociationXML here when it needs only the
                // plan's own fields.
                err                                         = PlannerServiceObj.GetPlan(PlanID, PlanAttributesXML, AssociationXML, out RetPlanXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// To delete the plan
        /// </summary>
        /// <param name="PlanID"></param>
        /// <returns></returns>
        public string DeletePlan(ulong PlanID)
        {
            string err                                      = null;

            try
            {
                // Sets the timeout to 3600000, one hour in milliseconds and the longest in these
                // facades. It stays on this instance's proxy afterwards.
                PlannerServiceObj.Timeout                   = 3600000;
                err                                         = PlannerServiceObj.DeletePlan(PlanID);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// To create the plan
        /// </summary>
        /// <param name="PlanXML"></param>
        /// <returns></returns>
        public string CreatePlan(ref string PlanXML)
        {
            string err                                      = null;

            try
            {
                // PlanXML is ref, so after the call it holds whatever the service wrote back.
                err                                         = PlannerServiceObj.CreatePlan(ref PlanXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// To update the plan
        /// </summary>
        /// <param name="PlanXML"></param>
        /// <returns></returns>
        public string UpdatePlan(ref string PlanXML)
        {
            string err                                      = null;

            try
            {
                err                                         = PlannerServiceObj.UpdatePlan(ref PlanXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// To copy the plan
        /// </summary>
        /// <param name="PlanID"></param>
        /// <param name="PlanInputXML"></param>
        /// <param name="strElementsToCopy"></param>
        /// <returns></returns>
        public string CopyPlan(ulong PlanID, ref string PlanInputXML, string strElementsToCopy)
        {
            string err                                      = null;

            try
            {
                // PlanID names the source plan and strElementsToCopy is passed unchanged.
                // PlanInputXML is ref, so its content after the call comes from the service.
                err                                         = PlannerServiceObj.CopyPlan(PlanID, ref PlanInputXML, strElementsToCopy);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// The SolutionName parameter hides the inherited SolutionName, so the caller's value, not
        /// "StrategicPlanner", goes to the tree lookup.
        /// </summary>
        public string GetRegionHierarchy(string SolutionName, string WidgetName, out string RegionHierarchyXML)
        {
            string err                                      = null;
            // Must be assigned because an out parameter has to be set before it can be passed by
            // ref to GetTree.
            RegionHierarchyXML                              = null;

            try
            {
                // The fixed name "GetRegionsTree" picks the tree; the result arrives through the
                // ref variable.
                err                                         = TreeFacadeObj.GetTree(SolutionName, WidgetName, "GetRegionsTree", ref RegionHierarchyXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to update plan
        /// </summary>
        /// <param name="PlanXML"></param>
        /// <returns></returns>
        public string UpdatePlanEx(ref string PlanXML)
        {
            string err                                      = null;

            try
            {
                // Calls the service's UpdatePlanEx operation, which is separate from UpdatePlan;
                // the XML is also passed by ref.
                err                                         = PlannerServiceObj.UpdatePlanEx(ref PlanXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to Update Budget Forecast For a plan
        /// </summary>
        /// <param name="BudgetForecastingXML">Updated Budgeting Data In Old Format</param>
        /// <returns></returns>
        public string UpdateBudgetForecastForPlan(ref string BudgetForecastingXML)
        {
            try
            {
                // Sets the timeout to 2400000, 40 minutes in milliseconds, as the marketing
                // activity forecast update does, and does not reset it.
                PlannerServiceObj.Timeout = 2400000;
                return PlannerServiceObj.UpdateBudgetForecastForPlan(ref BudgetForecastingXML);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Method to validate status of plan and set out parameters
        /// </summary>
        /// <param name="PassedPlanID"></param>
        /// <param name="PlanLockedFlag"></param>
        /// <param name="PlanImportInProgressFlag"></param>
        public void ValidatePlanStatus(string PassedPlanID, out bool PlanLockedFlag, out bool PlanImportInProgressFlag)
        {
            string strStatus        = null;
            string outputString     = null;
            string strErr           = null;

            // Both flags start false, so an empty ID, or any status other than the two handled,
            // reports a plan that is neither locked nor importing.
            PlanLockedFlag          = false;
            PlanImportInProgressFlag = false;

            try
            {
                if (!string.IsNullOrEmpty(PassedPlanID))
                {
                    // Requests only PLANID and STATUS with no association, so the STATUS read
                    // below belongs to the plan itself.
                    strErr          = GetPlan(Convert.ToUInt64(PassedPlanID), "<PLAN><PLANID /><STATUS /></PLAN>", null, out outputString);
                    if (!string.IsNullOrEmpty(strErr))
                    {
                        // A non-empty result from GetPlan becomes an exception, so this method
                        // never returns an error string.
                        throw new Exception(strErr);
                    }

                    strStatus       = ALCommon.GetInnerValue(ref outputString, "<STATUS>", "</STATUS>");
                    if (!string.IsNullOrEmpty(strStatus))
                    {
                        // Case is ignored under the current culture, so "locked" and "LOCKED" both
                        // set PlanLockedFlag. Because of the else-if, only one flag can be set.
                        if (strStatus.Equals("Locked", StringComparison.CurrentCultureIgnoreCase))
                        {
                            PlanLockedFlag = true;
                        }
                        else if (strStatus.Equals("ImportInProgress", StringComparison.CurrentCultureIgnoreCase))
                        {
                            PlanImportInProgressFlag = true;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
    }
}
