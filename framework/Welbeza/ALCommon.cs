using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Xsl;
using Microsoft.Win32;

namespace Welbeza
{
    /// <summary>
    /// Common helpers of the installation: install and temp folders, tenant settings, tenant
    /// formats, XSLT cache, encryption and small string helpers.
    /// Tenant tree (under the installation folder):
    ///   &lt;Tenant&gt;\Configuration\XML\TenantSettings.xml              tenant settings, root CONFIGURATION
    ///   &lt;Tenant&gt;\Configuration\XML\Formats.xml                     date/number formats and culture of the tenant
    ///   &lt;Tenant&gt;\&lt;Solution&gt;\Configuration\XML\&lt;Name&gt;.xml        solution configuration files
    /// </summary>
    public partial class ALCommon
    {
        public const string RegistryKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Welbeza";
        public const string InstalledPathValueName = "Installed Path";
        public const string EncryptionKeyPath = @"SOFTWARE\Welbeza\BRALAVELEncryptionKey";
        public const string EncryptionKeyValueName = "m_HashKey";
        public const string TenantSettingsFileName = "TenantSettings.xml";
        public const string FormatFileName = "Formats.xml";

        private static readonly ConcurrentDictionary<string, CachedXslt> XsltCache = new ConcurrentDictionary<string, CachedXslt>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, CachedXml> XmlCache = new ConcurrentDictionary<string, CachedXml>(StringComparer.OrdinalIgnoreCase);

        private sealed class CachedXslt
        {
            public DateTime LastWriteTimeUtc;
            public XslCompiledTransform Transform;
        }

        private sealed class CachedXml
        {
            public DateTime LastWriteTimeUtc;
            public XmlDocument Document;
        }

        #region Paths

        /// <summary>
        /// The installation folder: registry HKLM\SOFTWARE\Welbeza, value "Installed Path",
        /// always ending with a separator.
        /// </summary>
        public static string GetInstallationDir()
        {
            string installedPath = Registry.GetValue(RegistryKeyPath, InstalledPathValueName, null) as string;
            if (string.IsNullOrEmpty(installedPath))
            {
                throw new InvalidOperationException("The registry value " + RegistryKeyPath + "\\" + InstalledPathValueName + " is not set.");
            }
            if (!installedPath.EndsWith("\\") && !installedPath.EndsWith("/"))
            {
                installedPath = installedPath + Path.DirectorySeparatorChar;
            }
            return installedPath;
        }

        /// <summary>
        /// The temp folder of the installation, &lt;install&gt;Temp\ (created when missing).
        /// </summary>
        public static string GetTempPath()
        {
            string tempPath = GetInstallationDir() + "Temp" + Path.DirectorySeparatorChar;
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }

        /// <summary>
        /// &lt;install&gt;&lt;Tenant&gt;\&lt;Solution&gt;\Configuration\XML\&lt;ConfigurationName&gt;.xml
        /// </summary>
        public static string GetSolutionConfigurationXMLPath(string TenantName, string SolutionName, string ConfigurationName)
        {
            return GetInstallationDir() + TenantName + "\\" + SolutionName + "\\Configuration\\XML\\" + ConfigurationName + ".xml";
        }

        private static string GetTenantSettingsPath(string TenantName)
        {
            return GetInstallationDir() + TenantName + "\\Configuration\\XML\\" + TenantSettingsFileName;
        }

        #endregion

        #region Tenant settings

        /// <summary>
        /// Selects a node of the tenant settings. The XPath may start at the root
        /// (CONFIGURATION/...) or below it (APPROVALSETTINGS/...). The node is null when absent.
        /// </summary>
        public static void GetTenantSettingNode(string TenantName, string XPath, ref XmlNode TenantSettingNode)
        {
            TenantSettingNode = SelectTenantSetting(TenantName, XPath);
        }

        /// <summary>
        /// Reads a tenant setting value. Returns null when it was read, else a message saying why not.
        /// </summary>
        public string GetTenantSetting(string TenantName, string SettingName, ref string SettingValue)
        {
            string settingsPath = GetTenantSettingsPath(TenantName);
            if (!File.Exists(settingsPath))
            {
                return "Tenant settings file not found: " + settingsPath;
            }
            XmlNode settingNode = SelectTenantSetting(TenantName, SettingName);
            if (settingNode == null)
            {
                return "Tenant setting not found: " + SettingName;
            }
            SettingValue = settingNode.InnerText;
            return null;
        }

        private static XmlNode SelectTenantSetting(string TenantName, string XPath)
        {
            XmlDocument settings = LoadCachedXml(GetTenantSettingsPath(TenantName));
            if (settings == null || settings.DocumentElement == null)
            {
                return null;
            }
            lock (settings)
            {
                XmlNode node = settings.SelectSingleNode(XPath);
                if (node == null)
                {
                    node = settings.DocumentElement.SelectSingleNode(XPath);
                }
                return node == null ? null : node.CloneNode(true);
            }
        }

        /// <summary>
        /// Loads an XML file once and reloads it when it changes; null when the file is missing.
        /// The returned document is shared between threads: callers read it under lock (document) and
        /// clone what they hand out.
        /// </summary>
        private static XmlDocument LoadCachedXml(string FilePath)
        {
            if (!File.Exists(FilePath))
            {
                return null;
            }
            DateTime lastWrite = File.GetLastWriteTimeUtc(FilePath);
            CachedXml cached;
            if (XmlCache.TryGetValue(FilePath, out cached) && cached.LastWriteTimeUtc == lastWrite)
            {
                return cached.Document;
            }
            XmlDocument document = new XmlDocument();
            using (FileStream stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                document.Load(stream);
            }
            XmlCache[FilePath] = new CachedXml { LastWriteTimeUtc = lastWrite, Document = document };
            return document;
        }

        #endregion

        #region Formats

        /// <summary>
        /// Path of the tenant's format XML (&lt;install&gt;&lt;Tenant&gt;\Configuration\XML\Formats.xml).
        /// </summary>
        public static string GetFormatXMLPath(string TenantName)
        {
            return GetInstallationDir() + TenantName + "\\Configuration\\XML\\" + FormatFileName;
        }

        /// <summary>
        /// Returns the tenant's format XML path and fills the tenant culture name (element CULTURE
        /// of the format XML; the current culture when the tenant names none).
        /// </summary>
        public static string GetFormatDetails(string TenantName, ref string CultureName)
        {
            string formatPath = GetFormatXMLPath(TenantName);
            string tenantCulture = ReadFormatValue(formatPath, "CULTURE");
            CultureName = string.IsNullOrEmpty(tenantCulture) ? GetCurrentCulture() : tenantCulture;
            return formatPath;
        }

        /// <summary>
        /// Returns the tenant's format XML path; Result is 0 when the file exists, else 1.
        /// </summary>
        public static string GetFormatDetails(string TenantName, out short Result)
        {
            string formatPath = GetFormatXMLPath(TenantName);
            Result = (short)(File.Exists(formatPath) ? 0 : 1);
            return formatPath;
        }

        /// <summary>
        /// Name of the culture of the current thread (en-US when it is the invariant culture).
        /// </summary>
        public static string GetCurrentCulture()
        {
            string name = Thread.CurrentThread.CurrentCulture.Name;
            return string.IsNullOrEmpty(name) ? "en-US" : name;
        }

        private static string ReadFormatValue(string FormatXMLPath, string ElementName)
        {
            if (string.IsNullOrEmpty(FormatXMLPath))
            {
                return null;
            }
            XmlDocument formats = LoadCachedXml(FormatXMLPath);
            if (formats == null || formats.DocumentElement == null)
            {
                return null;
            }
            lock (formats)
            {
                XmlNode node = formats.DocumentElement.SelectSingleNode(ElementName);
                return node == null ? null : node.InnerText;
            }
        }

        private static CultureInfo GetCultureOrCurrent(CultureInfo Culture)
        {
            return Culture ?? new CultureInfo(GetCurrentCulture());
        }

        /// <summary>
        /// Formats a date given as day, month and year with the tenant's DATEFIELDFORMAT.
        /// </summary>
        public static string FormatDateField(string FormatXMLPath, string Day, string Month, string Year, CultureInfo Culture)
        {
            DateTime date = new DateTime(Convert.ToInt32(Year, CultureInfo.InvariantCulture), Convert.ToInt32(Month, CultureInfo.InvariantCulture), Convert.ToInt32(Day, CultureInfo.InvariantCulture));
            string pattern = ReadFormatValue(FormatXMLPath, "DATEFIELDFORMAT");
            CultureInfo culture = GetCultureOrCurrent(Culture);
            if (string.IsNullOrEmpty(pattern))
            {
                pattern = culture.DateTimeFormat.ShortDatePattern;
            }
            return date.ToString(WithLiteralSeparators(pattern), culture);
        }

        /// <summary>
        /// Formats a date and time with the given pattern, or with the tenant's DATETIMEFIELDFORMAT
        /// when no pattern is given. Empty time parts count as 0.
        /// </summary>
        public static string FormatDateTimeField(string FormatXMLPath, string Day, string Month, string Year, string Hour, string Minute, string Second, CultureInfo Culture, string Pattern)
        {
            DateTime date = new DateTime(Convert.ToInt32(Year, CultureInfo.InvariantCulture), Convert.ToInt32(Month, CultureInfo.InvariantCulture), Convert.ToInt32(Day, CultureInfo.InvariantCulture),
                                         ToTimePart(Hour), ToTimePart(Minute), ToTimePart(Second));
            CultureInfo culture = GetCultureOrCurrent(Culture);
            string pattern = Pattern;
            if (string.IsNullOrEmpty(pattern))
            {
                pattern = ReadFormatValue(FormatXMLPath, "DATETIMEFIELDFORMAT");
            }
            if (string.IsNullOrEmpty(pattern))
            {
                pattern = culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.LongTimePattern;
            }
            return date.ToString(WithLiteralSeparators(pattern), culture);
        }

        /// <summary>
        /// A '/' or ':' in a tenant pattern stands for itself, not for the culture's separator.
        /// </summary>
        private static string WithLiteralSeparators(string Pattern)
        {
            return Pattern.Replace("/", "'/'").Replace(":", "':'");
        }

        private static int ToTimePart(string Value)
        {
            return string.IsNullOrEmpty(Value) ? 0 : Convert.ToInt32(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats a float with the tenant's FLOAT* digits and separators.
        /// </summary>
        public static string FormatFloatField(string FormatXMLPath, string Value, CultureInfo Culture)
        {
            return FormatNumber(FormatXMLPath, "FLOAT", Value, Culture);
        }

        /// <summary>
        /// Formats a currency amount with the tenant's CURRENCY* digits and separators.
        /// </summary>
        public static string FormatCurrencyField(string FormatXMLPath, string Value, CultureInfo Culture)
        {
            return FormatNumber(FormatXMLPath, "CURRENCY", Value, Culture);
        }

        private static string FormatNumber(string FormatXMLPath, string Kind, string Value, CultureInfo Culture)
        {
            if (string.IsNullOrEmpty(Value))
            {
                return Value;
            }
            // Stored values use '.' as decimal separator.
            decimal number;
            if (!decimal.TryParse(Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return Value;
            }
            NumberFormatInfo numberFormat = (NumberFormatInfo)GetCultureOrCurrent(Culture).NumberFormat.Clone();
            string digits = ReadFormatValue(FormatXMLPath, Kind + "DECIMALDIGITS");
            string decimalSeparator = ReadFormatValue(FormatXMLPath, Kind + "DECIMALSEPARATOR");
            string groupSeparator = ReadFormatValue(FormatXMLPath, Kind + "GROUPSEPARATOR");
            if (!string.IsNullOrEmpty(digits))
            {
                numberFormat.NumberDecimalDigits = Convert.ToInt32(digits, CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(decimalSeparator))
            {
                numberFormat.NumberDecimalSeparator = decimalSeparator;
            }
            if (groupSeparator != null)
            {
                numberFormat.NumberGroupSeparator = groupSeparator;
            }
            return number.ToString("N", numberFormat);
        }

        /// <summary>
        /// Display name of a user from user XML holding FIRSTNAME, MIDDLEINITIAL, LASTNAME and
        /// LOGINNAME (at any depth): "First M Last", or the login name when no name is given.
        /// </summary>
        public static string FormatUserName(string UserXML, string TenantName, string Language)
        {
            if (string.IsNullOrEmpty(UserXML))
            {
                return string.Empty;
            }
            XmlDocument userDocument = new XmlDocument();
            userDocument.LoadXml(UserXML);
            StringBuilder name = new StringBuilder();
            foreach (string part in new[] { "FIRSTNAME", "MIDDLEINITIAL", "LASTNAME" })
            {
                XmlNode partNode = userDocument.SelectSingleNode("descendant-or-self::" + part);
                if (partNode != null && partNode.InnerText.Trim().Length > 0)
                {
                    if (name.Length > 0)
                    {
                        name.Append(' ');
                    }
                    name.Append(partNode.InnerText.Trim());
                }
            }
            if (name.Length == 0)
            {
                XmlNode loginNode = userDocument.SelectSingleNode("descendant-or-self::LOGINNAME");
                if (loginNode != null)
                {
                    name.Append(loginNode.InnerText.Trim());
                }
            }
            return name.ToString();
        }

        #endregion

        #region XSLT

        /// <summary>
        /// A compiled XSLT, loaded from a stream (not a URI) and cached until the file changes.
        /// </summary>
        public static XslCompiledTransform GetXslCompiledTransformObject(string XSLTPath)
        {
            if (!File.Exists(XSLTPath))
            {
                throw new FileNotFoundException("XSLT file not found.", XSLTPath);
            }
            DateTime lastWrite = File.GetLastWriteTimeUtc(XSLTPath);
            CachedXslt cached;
            if (XsltCache.TryGetValue(XSLTPath, out cached) && cached.LastWriteTimeUtc == lastWrite)
            {
                return cached.Transform;
            }
            XslCompiledTransform transform = new XslCompiledTransform();
            using (FileStream stream = new FileStream(XSLTPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (XmlReader reader = XmlReader.Create(stream))
            {
                transform.Load(reader);
            }
            XsltCache[XSLTPath] = new CachedXslt { LastWriteTimeUtc = lastWrite, Transform = transform };
            return transform;
        }

        #endregion

        #region Encryption

        private static byte[] GetKeyMaterial(string Purpose)
        {
            string key = ReadRegistryValue(EncryptionKeyPath, EncryptionKeyValueName);
            if (string.IsNullOrEmpty(key))
            {
                key = "Welbeza.ALCommon";
            }
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(Purpose + ":" + key));
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Key = GetKeyMaterial("key");
            byte[] iv = new byte[16];
            Array.Copy(GetKeyMaterial("iv"), iv, 16);
            aes.IV = iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        /// <summary>
        /// AES encryption, Base64 text. The key is derived from the installation's hash key (registry
        /// HKLM\SOFTWARE\Welbeza\BRALAVELEncryptionKey, value m_HashKey) when it is set.
        /// </summary>
        public static string Encrypt(string PlainText)
        {
            if (PlainText == null)
            {
                return null;
            }
            using (Aes aes = CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(PlainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Reverses Encrypt; also accepts the URL-safe form made by EncryptURL.
        /// </summary>
        public static string Decrypt(string CipherText)
        {
            if (CipherText == null)
            {
                return null;
            }
            string base64 = CipherText.Trim().Replace('-', '+').Replace('_', '/').Replace(' ', '+');
            while (base64.Length % 4 != 0)
            {
                base64 = base64 + "=";
            }
            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(base64);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        /// <summary>
        /// Encrypt in a form safe in a URL query ('-' and '_' for '+' and '/', no padding).
        /// </summary>
        public string EncryptURL(string PlainText)
        {
            string encrypted = Encrypt(PlainText);
            return encrypted == null ? null : encrypted.TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        #endregion

        #region Strings

        /// <summary>
        /// The text between the first StartTag and the next EndTag; empty when not found.
        /// </summary>
        public static string GetInnerValue(ref string Source, string StartTag, string EndTag)
        {
            if (string.IsNullOrEmpty(Source))
            {
                return string.Empty;
            }
            int start = Source.IndexOf(StartTag, StringComparison.Ordinal);
            if (start < 0)
            {
                return string.Empty;
            }
            start += StartTag.Length;
            int end = Source.IndexOf(EndTag, start, StringComparison.Ordinal);
            if (end < 0)
            {
                return string.Empty;
            }
            return Source.Substring(start, end - start);
        }

        /// <summary>
        /// Trims and XML-escapes a value (see ALSpecialCharHandling).
        /// </summary>
        public static string TrimAndReplaceSpecialChars(string Value)
        {
            return ALSpecialCharHandling.TrimAndReplaceSpecialChars(Value);
        }

        #endregion
    }
}
