using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace Welbeza
{
    /// <summary>
    /// ALCommon: registry, web-service addresses, unique ids, logs and small XML helpers.
    /// Registry values (HKLM\SOFTWARE\Welbeza) read here besides "Installed Path":
    ///   "Communication Protocol" (default http://), "Server Address" (host of the web server and of
    ///   the web services, ALServices), "Port Number" (added to the host unless 80 or 443).
    /// </summary>
    public partial class ALCommon
    {
        private static readonly object UniqueIDLock = new object();
        private static ulong m_LastUniqueID;
        private static readonly object LogLock = new object();

        private string m_TenantName;
        private string m_UserID;
        private string m_SessionID;
        private string m_Language;

        public ALCommon()
        {
        }

        public ALCommon(string TenantName, string UserID, string SessionID, string Language)
        {
            m_TenantName = TenantName;
            m_UserID = UserID;
            m_SessionID = SessionID;
            m_Language = Language;
        }

        #region Registry and web addresses

        /// <summary>
        /// A value of a key under HKEY_LOCAL_MACHINE (e.g. "SOFTWARE\\WELBEZA"), as text; null when
        /// the key or the value is missing.
        /// </summary>
        public static string ReadRegistryValue(string Key, string ValueName)
        {
            if (Key == null || ValueName == null)
            {
                return null;
            }
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(Key.TrimEnd('\\')))
            {
                if (registryKey == null)
                {
                    return null;
                }
                object value = registryKey.GetValue(ValueName);
                return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>"http://" or "https://": registry "Communication Protocol" (http:// when not set).</summary>
        public static string GetCommunicationProtocol()
        {
            string protocol = ReadRegistryValue("SOFTWARE\\Welbeza", "Communication Protocol");
            if (string.IsNullOrEmpty(protocol))
            {
                return "http://";
            }
            protocol = protocol.Trim();
            return protocol.EndsWith("://") ? protocol : protocol.TrimEnd(':', '/') + "://";
        }

        /// <summary>host[:port] of the web server: registry "Server Address" and "Port Number"; null when no address is set.</summary>
        public static string GetInternetAddress()
        {
            string address = ReadRegistryValue("SOFTWARE\\Welbeza", "Server Address");
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }
            string port = ReadRegistryValue("SOFTWARE\\Welbeza", "Port Number");
            if (!string.IsNullOrWhiteSpace(port) && port != "80" && port != "443" && !address.Contains(":"))
            {
                address = address + ":" + port.Trim();
            }
            return address;
        }

        /// <summary>
        /// The URL with the registry "Port Number" added to its host (not for 80 and 443, nor when the
        /// URL already names that port).
        /// </summary>
        public static string GetURLWithPortNumber(string URL)
        {
            string port = ReadRegistryValue("SOFTWARE\\Welbeza", "Port Number");
            if (string.IsNullOrWhiteSpace(port) || port == "80" || port == "443" || URL.Contains(":" + port))
            {
                return URL;
            }
            UriBuilder builder = new UriBuilder(URL);
            builder.Port = Convert.ToInt32(port, CultureInfo.InvariantCulture);
            return builder.Uri.AbsoluteUri;
        }

        /// <summary>
        /// URL of a web service of the installation: &lt;protocol&gt;&lt;address&gt;/ALServices/&lt;ServiceName&gt;.asmx;
        /// null when no server address is set.
        /// </summary>
        public static string GetWebServiceURL(string ServiceName)
        {
            string address = GetInternetAddress();
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }
            return GetCommunicationProtocol() + address + "/ALServices/" + ServiceName + ".asmx";
        }

        /// <summary>
        /// Whether a service of the installation runs. Services are reported through the registry,
        /// key SOFTWARE\Welbeza\Services, value &lt;ServiceName&gt; = "Running".
        /// </summary>
        public static bool IsServiceRunning(string ServiceName)
        {
            string state = ReadRegistryValue("SOFTWARE\\Welbeza\\Services", ServiceName);
            return string.Equals(state, "Running", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Tenant media settings

        /// <summary>
        /// Whether the file is a media file of the tenant, and its annotation method: tenant setting
        /// APPROVALSETTINGS/MEDIAFILES/FILE with attributes Extension (e.g. "PDF") and AnnotationMethod.
        /// AnnotationMethod is left as it is when the file is no media file or the entry names no method.
        /// </summary>
        public static void IsMediaFile(string TenantName, string FileName, string DefaultAnnotationMethod, ref string AnnotationMethod, ref bool IsMedia)
        {
            IsMedia = false;
            if (string.IsNullOrEmpty(FileName))
            {
                return;
            }
            string extension = Path.GetExtension(FileName).TrimStart('.');
            if (extension.Length == 0)
            {
                return;
            }
            XmlNode mediaFiles = SelectTenantSetting(TenantName, "APPROVALSETTINGS/MEDIAFILES");
            if (mediaFiles == null)
            {
                return;
            }
            foreach (XmlElement fileNode in mediaFiles.SelectNodes("FILE"))
            {
                if (string.Equals(fileNode.GetAttribute("Extension").TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase))
                {
                    IsMedia = true;
                    string method = fileNode.GetAttribute("AnnotationMethod");
                    if (method.Length > 0)
                    {
                        AnnotationMethod = method;
                    }
                    return;
                }
            }
        }

        /// <summary>Whether the tenant uses a media server: tenant setting MEDIASERVER/ACTIVATED = TRUE.</summary>
        public static bool IsMediaServerActivated(string TenantName)
        {
            XmlNode activated = SelectTenantSetting(TenantName, "MEDIASERVER/ACTIVATED");
            return activated != null && string.Equals(activated.InnerText.Trim(), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Unique ids, logs

        /// <summary>
        /// A new id, unique in the installation's run and greater than every id given before
        /// (taken from the clock, so ids stay apart from the small per-type record numbers): the
        /// microseconds since 1970, which stay below 2^53 (a double, and so XPath, holds them exactly).
        /// </summary>
        public static void GenerateUniqueID(ref ulong UniqueID)
        {
            lock (UniqueIDLock)
            {
                ulong candidate = (ulong)((DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10);
                if (candidate <= m_LastUniqueID)
                {
                    candidate = m_LastUniqueID + 1;
                }
                m_LastUniqueID = candidate;
                UniqueID = candidate;
            }
        }

        /// <summary>
        /// Appends a trace line to &lt;install&gt;Logs\&lt;Tenant&gt;\&lt;Solution&gt;.log.
        /// </summary>
        public static void WriteLog(string TenantName, string SolutionName, string Source, string SessionID, string Message)
        {
            string folder = GetInstallationDir() + "Logs\\" + (string.IsNullOrEmpty(TenantName) ? "Common" : TenantName) + "\\";
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}{4}",
                                        DateTime.Now, SessionID, Source, Message, Environment.NewLine);
            lock (LogLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(folder + (string.IsNullOrEmpty(SolutionName) ? "Common" : SolutionName) + ".log", line, Encoding.UTF8);
            }
        }

        #endregion

        #region XML helpers

        /// <summary>
        /// Source with Fragment put before the first occurrence of Marker (at the end when the
        /// marker is missing).
        /// </summary>
        public static string InsertBefore(ref string Source, string Marker, ref string Fragment)
        {
            int position = Source.IndexOf(Marker, StringComparison.Ordinal);
            Source = position < 0 ? Source + Fragment : Source.Insert(position, Fragment);
            return Source;
        }

        /// <summary>A date node with DAY, MONTH, YEAR and optional HOUR, MINUTE, SECOND children as DateTime.</summary>
        public static DateTime XmlToDateTime(XmlNode DateNode)
        {
            return new DateTime(ReadDatePart(DateNode, "YEAR"), ReadDatePart(DateNode, "MONTH"), ReadDatePart(DateNode, "DAY"),
                                ReadDatePart(DateNode, "HOUR"), ReadDatePart(DateNode, "MINUTE"), ReadDatePart(DateNode, "SECOND"));
        }

        private static int ReadDatePart(XmlNode DateNode, string PartName)
        {
            XmlNode part = DateNode.SelectSingleNode(PartName);
            if (part == null || part.InnerText.Trim().Length == 0)
            {
                return 0;
            }
            return Convert.ToInt32(part.InnerText.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The values as an IN list for a search filter: ('A','B'), quotes in a value doubled and
        /// XML special characters escaped.
        /// </summary>
        public static string PrepareFilterValueForINClause(string[] Values)
        {
            return "(" + string.Join(",", Values.Where(value => value != null)
                                                .Select(value => "'" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(value.Replace("'", "''")) + "'")) + ")";
        }

        #endregion
    }
}
