using Welbeza.Solutions;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    // Part 011's member of BaseFacade.
    public partial class BaseFacade
    {
        /// <summary>
        /// Path of the configuration XML ConfigurationName of the session's tenant (ALSolutionCommon layout).
        /// </summary>
        public string GetConfigurationXMLPath(string SolutionName, string WidgetName, string ConfigurationName)
        {
            return ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, WidgetName, ConfigurationName);
        }
    }
}
