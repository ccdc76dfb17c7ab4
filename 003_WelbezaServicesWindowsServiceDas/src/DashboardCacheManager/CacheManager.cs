/*
 * Holds the per-tenant settings that dashboard channels ask for repeatedly, and loads each one
 * only once. The dashboard settings are read in the constructor and stay fixed. The format XML and
 * the fiscal month are loaded on first request under one lock and then kept for all callers. Most
 * methods return an error message, or null on success, rather than throwing. The format getters
 * return null values when something is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;

namespace Welbeza.Services.WindowsService.DashboardGenerator.DashboardCacheManager
{
    /// <summary>
    /// The settings that all channels of a tenant share, read once and kept: the tenant's formats
    /// (&lt;install&gt;&lt;Tenant&gt;\Formats.xml: DATEFIELDFORMAT, DATETIMEFIELDFORMAT, SHOWCURRENCY,
    /// CURRENCY*, FLOAT* and NUMBER* DECIMALDIGITS/DECIMALSEPARATOR/GROUPSEPARATOR), the fiscal year
    /// start (configuration FISCALMONTH / STRATEGICPLANNERFISCALMONTH) and the dashboard settings of the
    /// tenant settings (CONFIGURATION/DASHBOARD: MAXRESULTALLOWED, INSTALLATIONMODE, APPTHEMENAME).
    /// The outbox is &lt;install&gt;&lt;Tenant&gt;\Outbox, served as /&lt;Tenant&gt;/Outbox.
    /// One instance serves every channel thread.
    /// </summary>
    public class CacheManager
    {
        /// <summary>
        /// The lock guards both lazily loaded fields and every read of the shared format document.
        /// </summary>
        private readonly object m_Lock = new object();
        private readonly string m_TenantName;
        private XmlDocument m_FormatDocument;
        /// <summary>
        /// Filled only after a successful configuration read, so a failed read is tried again on
        /// the next call.
        /// </summary>
        private string m_FiscalYearStartMonth;

        public readonly int MaxResultAllowed;
        public readonly string InstallationMode;
        public readonly string AppThemeNameConstant;
        public readonly string DestinationImagePath;

        public CacheManager(string TenantName)
        {
            XmlNode DashboardSettings = null;

            m_TenantName = TenantName;
            DestinationImagePath = "/" + TenantName + "/Outbox";

            // A tenant without a DASHBOARD node can't get a CacheManager at all; the constructor
            // throws.
            Welbeza.ALCommon.GetTenantSettingNode(TenantName, "CONFIGURATION/DASHBOARD", ref DashboardSettings);
            if (DashboardSettings == null)
                throw new Exception("The tenant settings of " + TenantName + " have no CONFIGURATION/DASHBOARD.");
            // MAXRESULTALLOWED is parsed with the invariant culture, so the tenant's own number
            // format has no effect on it.
            MaxResultAllowed = Convert.ToInt32(DashboardSettings.SelectSingleNode("MAXRESULTALLOWED").InnerText, CultureInfo.InvariantCulture);
            InstallationMode = DashboardSettings.SelectSingleNode("INSTALLATIONMODE").InnerText;
            AppThemeNameConstant = DashboardSettings.SelectSingleNode("APPTHEMENAME").InnerText;
        }

        public string GetDateFormatting(ref StandardParameters Standardparameters, out string DateFormat, out string DateTimeFormat)
        {
            string Message = null;
            // Each format setting is looked up on its own. When both are missing, Message holds
            // only the last error, for DATETIMEFIELDFORMAT.
            DateFormat = GetFormatSetting("DATEFIELDFORMAT", ref Message);
            DateTimeFormat = GetFormatSetting("DATETIMEFIELDFORMAT", ref Message);
            return Message;
        }

        public string GetCurrencyFormatting(ref StandardParameters Standardparameters, out bool ShowCurrency, out string DecimalDigits, out string DecimalSeparator, out string GroupSeparator)
        {
            string Message = null;
            // SHOWCURRENCY is true only when the value equals TRUE, in any letter case; a missing
            // setting gives false.
            ShowCurrency = String.Equals(GetFormatSetting("SHOWCURRENCY", ref Message), "TRUE", StringComparison.OrdinalIgnoreCase);
            // An error from the number settings takes priority over one from SHOWCURRENCY.
            return GetNumberFormatting("CURRENCY", out DecimalDigits, out DecimalSeparator, out GroupSeparator) ?? Message;
        }

        public string GetFloatFormatting(ref StandardParameters Standardparameters, out string DecimalDigits, out string DecimalSeparator, out string GroupSeparator)
        {
            return GetNumberFormatting("FLOAT", out DecimalDigits, out DecimalSeparator, out GroupSeparator);
        }

        public string GetNumericFormatting(ref StandardParameters Standardparameters, out string DecimalDigits, out string DecimalSeparator, out string GroupSeparator)
        {
            return GetNumberFormatting("NUMBER", out DecimalDigits, out DecimalSeparator, out GroupSeparator);
        }

        /// <summary>
        /// The month the fiscal year starts in ("1" when none is configured).
        /// </summary>
        public string GetFiscalYearSetting(ref StandardParameters Standardparameters, out string FiscalYearStartMonth)
        {
            // Held in locals because ReadConfiguration takes category and name by ref.
            string Category = "FISCALMONTH";
            string Name = "STRATEGICPLANNERFISCALMONTH";
            string Value = null;
            string Message = null;

            lock (m_Lock)
            {
                if (m_FiscalYearStartMonth == null)
                {
                    // The configuration is read with the caller's user and language but the cached
                    // tenant. The result is then shared with every later caller.
                    Message = new Welbeza.Services.Engines.ALConfiguration(Convert.ToUInt64(Standardparameters.UserID), Standardparameters.Language, m_TenantName).ReadConfiguration(ref Category, ref Name, false, ref Value);
                    if (String.IsNullOrEmpty(Message))
                        m_FiscalYearStartMonth = String.IsNullOrEmpty(Value) ? "1" : Value;
                }
                // After a failed read, the caller still gets "1" together with the error message.
                FiscalYearStartMonth = m_FiscalYearStartMonth ?? "1";
            }
            return Message;
        }

        /// <summary>
        /// AspxPath?Param=&lt;the encrypted standard parameters followed by QueryString&gt;.
        /// </summary>
        public void PrepareRedirectURL(string AspxPath, string QueryString, ref string RedirectURL, ref StandardParameters Standardparameters)
        {
            // The four session values are joined in a fixed order before the whole string is
            // encrypted into the one Param value.
            string Parameters = "UserID=" + Standardparameters.UserID + "&SessionID=" + Standardparameters.SessionID + "&TenantName=" + Standardparameters.TenantName + "&Language=" + Standardparameters.Language;

            if (!String.IsNullOrEmpty(QueryString))
                Parameters = Parameters + (QueryString.StartsWith("&") ? "" : "&") + QueryString;

            RedirectURL = AspxPath + "?Param=" + new Welbeza.ALCommon().EncryptURL(Parameters);
        }

        /// <summary>
        /// Fills OutBoxNtfsPath with the tenant's outbox folder, creating it. Returns an error message,
        /// null when the folder is there.
        /// </summary>
        public string GetOutBoxPath(ref StandardParameters Standardparameters, ref string OutBoxNtfsPath)
        {
            string OutBoxPath = Welbeza.ALCommon.GetInstallationDir() + Standardparameters.TenantName + "\\Outbox";
            try
            {
                // CreateDirectory is only called when the folder is missing. Any exception comes
                // back as its message, and OutBoxNtfsPath is left unchanged.
                if (!Directory.Exists(OutBoxPath))
                    Directory.CreateDirectory(OutBoxPath);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            OutBoxNtfsPath = OutBoxPath;
            return null;
        }

        private string GetNumberFormatting(string Kind, out string DecimalDigits, out string DecimalSeparator, out string GroupSeparator)
        {
            string Message = null;
            // The kind prefixes the setting name, so FLOAT reads FLOATDECIMALDIGITS,
            // FLOATDECIMALSEPARATOR and FLOATGROUPSEPARATOR. Message ends with the last missing
            // one.
            DecimalDigits = GetFormatSetting(Kind + "DECIMALDIGITS", ref Message);
            DecimalSeparator = GetFormatSetting(Kind + "DECIMALSEPARATOR", ref Message);
            GroupSeparator = GetFormatSetting(Kind + "GROUPSEPARATOR", ref Message);
            return Message;
        }

        /// <summary>
        /// A setting of the tenant's format XML; when it is missing, Message tells so and the value is
        /// null.
        /// </summary>
        private string GetFormatSetting(string SettingName, ref string Message)
        {
            XmlNode SettingNode;
            string CultureName = null;
            string FormatXMLPath;

            lock (m_Lock)
            {
                // The document is cached only once it has loaded. While the file is missing, every
                // call checks again and reports the missing file.
                if (m_FormatDocument == null)
                {
                    FormatXMLPath = Welbeza.ALCommon.GetFormatDetails(m_TenantName, ref CultureName);
                    if (!File.Exists(FormatXMLPath))
                    {
                        Message = "The format settings file " + FormatXMLPath + " is missing.";
                        return null;
                    }
                    m_FormatDocument = new XmlDocument();
                    // FileShare.ReadWrite lets the file load even while another process has it
                    // open for writing.
                    using (FileStream FormatStream = new FileStream(FormatXMLPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        m_FormatDocument.Load(FormatStream);
                    }
                }
                // Only a direct child of the root element with this name is found. The lookup
                // stays inside the lock because the cached XmlDocument is shared between threads.
                SettingNode = m_FormatDocument.DocumentElement.SelectSingleNode(SettingName);
            }
            if (SettingNode == null)
            {
                Message = "The format setting " + SettingName + " of tenant " + m_TenantName + " is missing.";
                return null;
            }
            // An empty element gives an empty string, not null, and no error message.
            return SettingNode.InnerText;
        }
    }
}
