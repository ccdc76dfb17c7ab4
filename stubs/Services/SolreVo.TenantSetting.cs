// Stands in for the GetTenantSetting method of the product's infrastructure web service (ALServices/SolreVo.asmx):
// it answers from the tenant settings of the installation tree, <install><Tenant>\Configuration\XML\TenantSettings.xml
// (root CONFIGURATION; the XPath may start at the root or below it), the same file ALCommon.GetTenantSettingNode
// reads. Value gets the setting's text; the return is null when it was read, else the error text.
using System.IO;
using System.Web.Services;
using System.Xml;

namespace Welbeza.StandInServices
{
    public partial class InfrastructureService
    {
        [WebMethod]
        public string GetTenantSetting(string TenantName, string XPath, out string Value)
        {
            Value = null;
            string settingsPath = Path.Combine(GetInstallationDir(), TenantName, "Configuration", "XML", "TenantSettings.xml");
            if (!File.Exists(settingsPath))
                return "The tenant settings of \"" + TenantName + "\" do not exist.";
            XmlDocument settings = new XmlDocument();
            settings.Load(settingsPath);
            XmlNode setting = settings.SelectSingleNode(XPath) ?? settings.DocumentElement.SelectSingleNode(XPath);
            if (setting == null)
                return "Tenant setting not found: " + XPath;
            Value = setting.InnerText;
            return null;
        }
    }
}
