using System;
using System.Xml;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.InfrastructureFacade
{
    /// <summary>
    /// Infrastructure facade: the tenant's settings (TenantSettings.xml, read through ALCommon).
    /// </summary>
    public class InfrastructureFacadeClass : BaseFacade
    {
        public InfrastructureFacadeClass(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// Gives the text of the tenant setting at SettingPath (e.g. CATALOGER/MOUNTPOINT) in
        /// SettingValue. A setting that is not there leaves SettingValue null; that is no error.
        /// </summary>
        public string GetTenantSetting(string SettingPath, ref string SettingValue)
        {
            XmlNode SettingNode = null;
            try
            {
                Welbeza.ALCommon.GetTenantSettingNode(TenantName, SettingPath, ref SettingNode);
                SettingValue = SettingNode == null ? null : SettingNode.InnerText;
            }
            catch (Exception ex)
            {
                return ALSolutionCommon.PrepareErrorXML(ex.Message);
            }
            return null;
        }
    }
}
