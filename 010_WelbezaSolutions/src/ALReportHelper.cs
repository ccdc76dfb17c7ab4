using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using CrystalDecisions.CrystalReports.Engine;

namespace Welbeza
{
    /// <summary>
    /// Tenant styling and texts of the reports.
    /// The report CSS colour map of a tenant: &lt;install&gt;&lt;Tenant&gt;\Reports\Configuration\XML\ReportCSSColorMap.xml,
    /// REPORT_CSS_COLOR_MAP/CSSCLASS[@Name]/@Red,@Green,@Blue (FONT/FONTCOLOR for the text colour).
    /// The footer text: key ReportFooter of the tenant's Reports resource, with $UserName$ and $Date$.
    /// </summary>
    public static class ALReportHelper
    {
        public static string GetReportFooter(string TenantName, string Language, string UserName)
        {
            StringDictionary Tokens = new StringDictionary();
            Tokens.Add("UserName", UserName);
            Tokens.Add("Date", DateTime.Now.ToString(CultureInfo.GetCultureInfo(Localization.GetCultureName(Language, TenantName))));
            return Localization.GetStringByPath("Reports", TenantName, Language, "ReportFooter", Tokens);
        }

        /// <summary>
        /// Colours the report's sections from the tenant's CSS colour map by their CSS class; a printed report
        /// (PrintFlag "TRUE") gets white sections.
        /// </summary>
        public static void ApplyObjectProperties(ReportDocument obj_RptDocument, string TenantName, string PrintFlag)
        {
            XmlDocument MapXmlDoc = new XmlDocument();
            string MapPath = ALCommon.GetSolutionConfigurationXMLPath(TenantName, "Reports", "ReportCSSColorMap");
            bool Print = string.Equals(PrintFlag, "TRUE", StringComparison.OrdinalIgnoreCase);
            XmlElement CssNode;

            if (!File.Exists(MapPath))
            {
                throw new FileNotFoundException("The report CSS colour map of the tenant is missing.", MapPath);
            }
            MapXmlDoc.Load(MapPath);

            foreach (Section SectionObj in obj_RptDocument.ReportDefinition.Sections)
            {
                if (Print)
                {
                    SectionObj.SectionFormat.BackgroundColor = Color.White;
                    continue;
                }
                CssNode = (XmlElement)MapXmlDoc.SelectSingleNode("REPORT_CSS_COLOR_MAP/CSSCLASS[@Name='" + SectionObj.SectionFormat.CssClass + "']");
                if (CssNode != null)
                {
                    SectionObj.SectionFormat.BackgroundColor = Color.FromArgb(Convert.ToInt16(CssNode.GetAttribute("Red")), Convert.ToInt16(CssNode.GetAttribute("Green")), Convert.ToInt16(CssNode.GetAttribute("Blue")));
                }
            }
        }
    }
}
