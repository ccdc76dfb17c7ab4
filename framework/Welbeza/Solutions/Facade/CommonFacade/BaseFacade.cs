using System;
using System.Configuration;
using System.Xml;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Base of every facade: keeps the caller's session values (session, user, tenant, language,
    /// solution, theme) and finds the web services that the facades call.
    /// </summary>
    public partial class BaseFacade
    {
        public string SessionID { get; protected set; }
        public string UserID { get; protected set; }
        public string TenantName { get; protected set; }
        public string CurrentLanguage { get; protected set; }
        public string SolutionName { get; set; }
        public string ThemeName { get; set; }

        public BaseFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.TenantName = TenantName;
            this.CurrentLanguage = CurrentLanguage;
        }

        public BaseFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName)
            : this(SessionID, UserID, TenantName, CurrentLanguage)
        {
            this.SolutionName = SolutionName;
        }

        public BaseFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName, string ThemeName)
            : this(SessionID, UserID, TenantName, CurrentLanguage, SolutionName)
        {
            this.ThemeName = ThemeName;
        }

        /// <summary>
        /// Url of the named web service (e.g. "ALDAMWS"), built by ALCommon from the installation's settings.
        /// </summary>
        public string GetWebServiceURL(string ServiceName)
        {
            return Welbeza.ALCommon.GetWebServiceURL(ServiceName);
        }

        /// <summary>
        /// Time-out in milliseconds for a web service call: appSettings "WebServiceTimeout" when set,
        /// otherwise the proxies' own default of 100 seconds.
        /// </summary>
        public int GetWebServiceTimeout()
        {
            int Timeout;
            string ConfiguredTimeout = ConfigurationManager.AppSettings["WebServiceTimeout"];
            if (!string.IsNullOrEmpty(ConfiguredTimeout) && int.TryParse(ConfiguredTimeout, out Timeout) && Timeout > 0)
            {
                return Timeout;
            }
            return 100000;
        }

        /// <summary>
        /// Turns a value whose parts are joined by the display Separator into the tenant's stored
        /// multi-select form (tenant setting CONFIGURATION/SEPARATOR/MULTISELECTSEPARATOR/SEPARATORVALUE).
        /// Parts receives the split parts. Without that setting the value stays as it is.
        /// </summary>
        protected void ConvertSeparatorToDelimiterSeparator(string Value, string Separator, ref string Result, ref string[] Parts, bool RemoveEmptyParts)
        {
            XmlNode SeparatorNode = null;
            XmlNode SeparatorValueNode = null;

            if (Value == null)
            {
                Result = null;
                Parts = new string[0];
                return;
            }
            Parts = string.IsNullOrEmpty(Separator)
                ? new string[] { Value }
                : Value.Split(new string[] { Separator }, RemoveEmptyParts ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);

            Welbeza.ALCommon.GetTenantSettingNode(TenantName, "CONFIGURATION/SEPARATOR/MULTISELECTSEPARATOR", ref SeparatorNode);
            if (SeparatorNode != null)
            {
                SeparatorValueNode = SeparatorNode.SelectSingleNode("SEPARATORVALUE");
            }
            if (SeparatorValueNode != null && !string.IsNullOrEmpty(SeparatorValueNode.InnerText))
            {
                Result = string.Join(SeparatorValueNode.InnerText, Parts);
            }
            else
            {
                Result = Value;
            }
        }
    }
}
