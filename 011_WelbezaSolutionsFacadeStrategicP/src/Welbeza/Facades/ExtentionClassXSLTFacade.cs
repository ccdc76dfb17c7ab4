namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// Extension object urn:Welbeza-PlannerFacade of the forecast reallocation stylesheet
    /// (ForecastReallocation_UI.xslt): gives it the tenant's localized texts.
    /// </summary>
    public class ExtentionClassXSLTFacade
    {
        private string m_TenantName;

        public ExtentionClassXSLTFacade(string SessionID, string UserID, string TenantName, string Language, string SolutionName)
        {
            m_TenantName = TenantName;
        }

        /// <summary>
        /// The tenant's text for ResourceKey (resource file ALResource).
        /// </summary>
        public string GetLocalizedString(string ResourceKey)
        {
            return Localization.GetString("ALResource", m_TenantName, ResourceKey);
        }
    }
}
