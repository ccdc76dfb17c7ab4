#region Namespaces

using System;

using Welbeza.WebServices;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALStrategicPlannerWS;

#endregion

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public class ActualsFacade : BaseFacade
    {
        #region Private Declarations
        // obj webservice
        private ALStrategicPlannerWS m_obj_PlannerService = null;
        // AL Service Header
        private ALServiceHeader m_obj_ALServiceHeader;
        // URLs
        private String m_str_PlannerWSURL = String.Empty;
        #endregion

        #region Constructors
        public ActualsFacade(string SessionID, string UserID,
                                string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            m_obj_ALServiceHeader = new ALServiceHeader();
            // Convert.ToUInt64 throws on a non-numeric or negative ID, so construction fails
            // before any service call is made.
            m_obj_ALServiceHeader.SessionID = Convert.ToUInt64(SessionID);
            m_obj_ALServiceHeader.UserID = Convert.ToUInt64(UserID);
            m_obj_ALServiceHeader.TenantName = TenantName;
            m_obj_ALServiceHeader.Language = CurrentLanguage;

            //Get webservice URL for Planner
            m_str_PlannerWSURL = GetWebServiceURL("ALStrategicPlannerWS");

            //Get proxy object for Planner
            m_obj_PlannerService = new ALStrategicPlannerWS();

            // When no URL is configured, the proxy keeps its built-in default URL instead of being
            // given null.
            if (m_str_PlannerWSURL != null)
            {
                m_obj_PlannerService.Url = m_str_PlannerWSURL;
            }

            // The header is attached once here, so every call made through this facade sends the
            // same session, user, tenant and language.
            m_obj_PlannerService.ALServiceHeaderValue = m_obj_ALServiceHeader;
        }
        #endregion

        /// <summary>
        /// This method will call the webservice method to import Actuals into Strategic Planner
        /// </summary>
        /// <param name="str_ActualsType">type of the actual BUDGET or COMMITMENT</param>
        /// <param name="str_ExcelFilePath">excel file path</param>
        /// <param name="bool_ImportForUnbudgetedPlansAllowed">True if an Actual is allowed to be imported for unbudgeted plans i.e. if a plan comes de novo when a commitment is done</param>
        /// <returns>Result</returns>
        public String ImportActuals(String str_ActualsType, String str_ExcelFilePath, Boolean bool_ImportForUnbudgetedPlansAllowed)
        {
            try
            {

                // The timeout is in milliseconds: 2400000 ms is 40 minutes, which allows a long
                // spreadsheet import to finish before the call is abandoned.
                m_obj_PlannerService.Timeout = 2400000;
                return m_obj_PlannerService.ImportActuals(str_ActualsType, str_ExcelFilePath, bool_ImportForUnbudgetedPlansAllowed);
            }
            catch (Exception ole)
            {
                // Rethrowing with "throw ole" resets the stack trace to this line, so the original
                // call site in the proxy is lost.
                throw ole;
            }
        }

        /// <summary>
        /// Lists import jobs through the same proxy and header; SearchOutputXML is passed by
        /// reference so the service can fill it in.
        /// </summary>
        public String GetActualsJobs(string str_Mode, string FilterListXML, ref string SearchOutputXML)
        {
            try
            {
                 m_obj_PlannerService.Timeout = 2400000;
                return m_obj_PlannerService.GetActualsJobs(str_Mode, FilterListXML, ref SearchOutputXML);
            }
            catch (Exception ole)
            {
                throw ole;
            }
        }
    }
}
