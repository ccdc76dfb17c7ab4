using System.Globalization;
using System.Security;
using Welbeza.CustomControls.HelperClasses;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade.ResourceManagement
{
    /// <summary>
    /// Format settings handed to the Flex resource chart.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// &lt;DateFormatting DateFormat='...' Culture='...'/&gt;: the tenant's date format (format XML),
        /// or the short date pattern of CultureName when the tenant sets none.
        /// </summary>
        public static string GetDateFormatSeetings(string TenantName, string CultureName)
        {
            string dateFormat = new Formats(ALCommon.GetFormatXMLPath(TenantName)).ColumnDateFieldFormat;
            if (string.IsNullOrEmpty(dateFormat))
            {
                dateFormat = new CultureInfo(CultureName).DateTimeFormat.ShortDatePattern;
            }
            return "<DateFormatting DateFormat='" + SecurityElement.Escape(dateFormat) + "' Culture='" + SecurityElement.Escape(CultureName) + "'/>";
        }
    }
}
