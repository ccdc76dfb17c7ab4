using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace Welbeza
{
    /// <summary>
    /// Resource strings and culture of a tenant.
    /// Resource files: &lt;install&gt;&lt;Tenant&gt;\Resources\&lt;ResourceName&gt;.xml (a language may have its own
    /// &lt;ResourceName&gt;.&lt;Language&gt;.xml beside it), shaped
    /// &lt;root&gt;&lt;data name="Key"&gt;&lt;value&gt;Text&lt;/value&gt;&lt;/data&gt;&lt;/root&gt;.
    /// A text may hold $Name$ tokens, filled from the StringDictionary the caller passes.
    /// The instance members give the tenant's number formats (ALCommon's Formats.xml).
    /// </summary>
    public partial class Localization
    {
        private sealed class ResourceFile
        {
            public DateTime LastWriteTimeUtc;
            public ConcurrentDictionary<string, string> Strings;
        }

        private static readonly ConcurrentDictionary<string, ResourceFile> ResourceCache = new ConcurrentDictionary<string, ResourceFile>(StringComparer.OrdinalIgnoreCase);
        private static readonly Regex TokenPattern = new Regex(@"\$(\w+)\$");

        private readonly string m_TenantName;
        private readonly string m_FormatXMLPath;

        public string str_CurrentCulture;

        public Localization(string TenantName)
        {
            m_TenantName = TenantName;
            string cultureName = null;
            m_FormatXMLPath = ALCommon.GetFormatDetails(TenantName, ref cultureName);
            str_CurrentCulture = cultureName;
            XmlDocument formats = new XmlDocument();
            if (File.Exists(m_FormatXMLPath))
            {
                using (FileStream stream = new FileStream(m_FormatXMLPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    formats.Load(stream);
                }
            }
            FormattingTypesXML = formats.DocumentElement == null ? string.Empty : formats.DocumentElement.OuterXml;
            ColumnFloatDecimalSeparator = ReadFormat(formats, "FLOATDECIMALSEPARATOR", ".");
            ColumnFloatGroupSeparator = ReadFormat(formats, "FLOATGROUPSEPARATOR", ",");
            ColumnCurrencyGroupSeparator = ReadFormat(formats, "CURRENCYGROUPSEPARATOR", ",");
            ColumnNumberGroupSeparator = ReadFormat(formats, "NUMBERGROUPSEPARATOR", ",");
        }

        /// <summary>The tenant's format XML, as text (sent to the client charts).</summary>
        public string FormattingTypesXML { get; private set; }

        /// <summary>Name of the tenant culture.</summary>
        public string CurrentUICulture
        {
            get { return str_CurrentCulture; }
        }

        public string ColumnFloatDecimalSeparator { get; set; }
        public string ColumnFloatGroupSeparator { get; set; }
        public string ColumnCurrencyGroupSeparator { get; set; }
        public string ColumnNumberGroupSeparator { get; set; }

        private static string ReadFormat(XmlDocument Formats, string ElementName, string DefaultValue)
        {
            XmlNode node = Formats.DocumentElement == null ? null : Formats.DocumentElement.SelectSingleNode(ElementName);
            return node == null ? DefaultValue : node.InnerText;
        }

        /// <summary>
        /// A number as stored ("1234567.5") in the tenant's display form ("1,234,567.5"); the
        /// digits after the decimal point are kept as they are.
        /// </summary>
        public void ConvertStdNumberToDisplayFormat(ref string Value)
        {
            if (string.IsNullOrEmpty(Value))
            {
                return;
            }
            string number = Value.Trim();
            string sign = string.Empty;
            if (number.StartsWith("-"))
            {
                sign = "-";
                number = number.Substring(1);
            }
            int point = number.IndexOf('.');
            string integerPart = point < 0 ? number : number.Substring(0, point);
            string fractionPart = point < 0 ? null : number.Substring(point + 1);
            StringBuilder grouped = new StringBuilder();
            for (int i = 0; i < integerPart.Length; i++)
            {
                if (i > 0 && (integerPart.Length - i) % 3 == 0)
                {
                    grouped.Append(ColumnFloatGroupSeparator);
                }
                grouped.Append(integerPart[i]);
            }
            if (fractionPart != null)
            {
                grouped.Append(ColumnFloatDecimalSeparator).Append(fractionPart);
            }
            Value = sign + grouped.ToString();
        }

        /// <summary>
        /// A number in the tenant's display form back to the stored form (no group separator,
        /// '.' as decimal separator).
        /// </summary>
        public void ConvertDisplayNumberToStdFormat(ref string Value)
        {
            if (string.IsNullOrEmpty(Value))
            {
                return;
            }
            string number = Value.Trim();
            if (!string.IsNullOrEmpty(ColumnFloatGroupSeparator))
            {
                number = number.Replace(ColumnFloatGroupSeparator, string.Empty);
            }
            if (!string.IsNullOrEmpty(ColumnFloatDecimalSeparator) && ColumnFloatDecimalSeparator != ".")
            {
                number = number.Replace(ColumnFloatDecimalSeparator, ".");
            }
            Value = number;
        }

        /// <summary>
        /// A date-time text read in the given culture, written with the tenant's DATETIMEFIELDFORMAT.
        /// </summary>
        public string FormatDateTimeField(string Value, CultureInfo Culture)
        {
            if (string.IsNullOrEmpty(Value))
            {
                return Value;
            }
            DateTime date;
            if (!DateTime.TryParse(Value, Culture, DateTimeStyles.None, out date) && !DateTime.TryParse(Value, out date))
            {
                return Value;
            }
            return ALCommon.FormatDateTimeField(m_FormatXMLPath, date.Day.ToString(), date.Month.ToString(), date.Year.ToString(),
                                                date.Hour.ToString(), date.Minute.ToString(), date.Second.ToString(), Culture, null);
        }

        #region Culture

        /// <summary>
        /// The culture name for a language of a tenant: the language when it names a culture,
        /// else the tenant's culture.
        /// </summary>
        public static string GetCultureName(string Language, string TenantName)
        {
            if (!string.IsNullOrEmpty(Language))
            {
                try
                {
                    return CultureInfo.GetCultureInfo(Language).Name;
                }
                catch (CultureNotFoundException)
                {
                }
            }
            string cultureName = null;
            ALCommon.GetFormatDetails(TenantName, ref cultureName);
            return cultureName;
        }

        /// <summary>
        /// Sets the culture and UI culture of the current thread for the language of the tenant;
        /// GetString without a language reads the UI culture.
        /// </summary>
        public static void SetCultureForPage(string Language, string TenantName)
        {
            CultureInfo culture = CultureInfo.GetCultureInfo(GetCultureName(Language, TenantName));
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        #endregion

        #region Resource strings

        public static string GetString(string ResourceName, string TenantName, string Key)
        {
            return GetStringByPath(ResourceName, TenantName, Thread.CurrentThread.CurrentUICulture.Name, Key);
        }

        /// <summary>
        /// The resource text, or DefaultValue when the key is missing.
        /// </summary>
        public static string GetString(string ResourceName, string TenantName, string Key, string DefaultValue)
        {
            string text = Lookup(ResourceName, TenantName, Thread.CurrentThread.CurrentUICulture.Name, Key);
            return text ?? DefaultValue;
        }

        public static string GetString(string ResourceName, string TenantName, string Key, StringDictionary Tokens)
        {
            return GetStringByPath(ResourceName, TenantName, Thread.CurrentThread.CurrentUICulture.Name, Key, Tokens);
        }

        /// <summary>
        /// The resource text in the language; the key itself when the key is missing.
        /// </summary>
        public static string GetStringByPath(string ResourceName, string TenantName, string Language, string Key)
        {
            string text = Lookup(ResourceName, TenantName, Language, Key);
            return text ?? Key;
        }

        /// <summary>
        /// The resource text with its $Name$ tokens filled from Tokens (names match in any case).
        /// </summary>
        public static string GetStringByPath(string ResourceName, string TenantName, string Language, string Key, StringDictionary Tokens)
        {
            string text = GetStringByPath(ResourceName, TenantName, Language, Key);
            if (Tokens == null || text == null)
            {
                return text;
            }
            return TokenPattern.Replace(text, match => Tokens.ContainsKey(match.Groups[1].Value) ? Tokens[match.Groups[1].Value] : match.Value);
        }

        private static string Lookup(string ResourceName, string TenantName, string Language, string Key)
        {
            if (Key == null)
            {
                return null;
            }
            string resourceFolder = ALCommon.GetInstallationDir() + TenantName + "\\Resources\\";
            string text = null;
            if (!string.IsNullOrEmpty(Language))
            {
                text = LookupInFile(resourceFolder + ResourceName + "." + Language + ".xml", Key);
            }
            return text ?? LookupInFile(resourceFolder + ResourceName + ".xml", Key);
        }

        private static string LookupInFile(string FilePath, string Key)
        {
            if (!File.Exists(FilePath))
            {
                return null;
            }
            DateTime lastWrite = File.GetLastWriteTimeUtc(FilePath);
            ResourceFile resource;
            if (!ResourceCache.TryGetValue(FilePath, out resource) || resource.LastWriteTimeUtc != lastWrite)
            {
                XmlDocument document = new XmlDocument();
                using (FileStream stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    document.Load(stream);
                }
                resource = new ResourceFile { LastWriteTimeUtc = lastWrite, Strings = new ConcurrentDictionary<string, string>(StringComparer.Ordinal) };
                foreach (XmlElement data in document.SelectNodes("/root/data[@name]"))
                {
                    XmlNode valueNode = data.SelectSingleNode("value");
                    resource.Strings[data.GetAttribute("name")] = valueNode == null ? data.InnerText : valueNode.InnerText;
                }
                ResourceCache[FilePath] = resource;
            }
            string text;
            return resource.Strings.TryGetValue(Key, out text) ? text : null;
        }

        #endregion
    }
}
