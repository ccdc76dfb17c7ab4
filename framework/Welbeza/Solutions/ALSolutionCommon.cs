using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Services.Engines;
using Welbeza.Solutions.Pages;

namespace Welbeza.Solutions
{
    /// <summary>
    /// Common helpers of the solutions (pages and facades): solution folders of a tenant, error XML,
    /// sorting of XML lists, URL parameter encryption and the standard page parameters.
    /// Folders under the installation:
    ///   &lt;Tenant&gt;\&lt;Solution&gt;\Configuration\XML\[&lt;Widget&gt;\]&lt;Name&gt;.xml   configuration
    ///   &lt;Tenant&gt;\XSLT\&lt;Solution&gt;\                                   XSLT
    ///   &lt;Tenant&gt;\Download\[&lt;SessionID&gt;\], &lt;Tenant&gt;\Upload\              files handed to and from users
    ///   Temp\&lt;SessionID&gt;\                                                  per-session temp files
    /// </summary>
    public partial class ALSolutionCommon
    {
        /// <summary>The request whose parameters InitALParam reads.</summary>
        public HttpContext httpContext;

        #region Paths

        public static string GetInstallationDir()
        {
            return ALCommon.GetInstallationDir();
        }

        /// <summary>The installation folder without its trailing separator (callers add one).</summary>
        public static string GetInstallationDirSharedPath()
        {
            return ALCommon.GetInstallationDir().TrimEnd('\\', '/');
        }

        /// <summary>Per-session temp folder, ending with a separator (created when missing).</summary>
        public static string GetTempPath(string SessionID)
        {
            return EnsureFolder(ALCommon.GetTempPath() + SessionID + "\\");
        }

        /// <summary>&lt;install&gt;&lt;Tenant&gt;\&lt;Solution&gt;\Configuration\XML\ (ends with a separator).</summary>
        public static string GetConfigurationPath(string TenantName, string SolutionName)
        {
            return ALCommon.GetInstallationDir() + TenantName + "\\" + SolutionName + "\\Configuration\\XML\\";
        }

        /// <summary>
        /// Path of a configuration file: &lt;configuration path&gt;[&lt;Widget&gt;\]&lt;ConfigurationName&gt;.xml
        /// (no widget folder when WidgetName is null or empty). Callers check that the file exists.
        /// </summary>
        public static string GetConfigurationXMLPath(string TenantName, string SolutionName, string WidgetName, string ConfigurationName)
        {
            string path = GetConfigurationPath(TenantName, SolutionName);
            if (!string.IsNullOrEmpty(WidgetName))
            {
                path = path + WidgetName + "\\";
            }
            return path + ConfigurationName + ".xml";
        }

        /// <summary>&lt;configuration path&gt;ActionBar\&lt;Screen&gt;\&lt;File&gt; (".xml" added when missing).</summary>
        public static string GetActionBarXMLPath(string ScreenName, string SolutionName, string TenantName, string XMLFileName)
        {
            string fileName = XMLFileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? XMLFileName : XMLFileName + ".xml";
            return GetConfigurationPath(TenantName, SolutionName) + "ActionBar\\" + ScreenName + "\\" + fileName;
        }

        /// <summary>&lt;install&gt;&lt;Tenant&gt;\XSLT\&lt;Solution&gt;\ (ends with a separator).</summary>
        public static string GetXSLTPath(string TenantName, string SolutionName)
        {
            return ALCommon.GetInstallationDir() + TenantName + "\\XSLT\\" + SolutionName + "\\";
        }

        /// <summary>The tenant's download folder, ending with a separator (created when missing).</summary>
        public static string GetDownloadFilePath(string TenantName)
        {
            return EnsureFolder(ALCommon.GetInstallationDir() + TenantName + "\\Download\\");
        }

        /// <summary>The session's download folder of the tenant, ending with a separator (created when missing).</summary>
        public static string GetDownloadFilePath(string TenantName, string SessionID)
        {
            return EnsureFolder(GetDownloadFilePath(TenantName) + SessionID + "\\");
        }

        /// <summary>Site-relative URL of the tenant's download folder (callers add "/" and the file).</summary>
        public static string GetHTTPDownloadFilePath(string TenantName)
        {
            return "/" + TenantName + "/Download";
        }

        /// <summary>The tenant's upload folder, ending with a separator (created when missing).</summary>
        public static string GetUploadFilePath(string TenantName)
        {
            return EnsureFolder(ALCommon.GetInstallationDir() + TenantName + "\\Upload\\");
        }

        private static string EnsureFolder(string FolderPath)
        {
            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }
            return FolderPath;
        }

        #endregion

        #region Errors

        /// <summary>
        /// &lt;ERRORCOLLECTION&gt;&lt;ERROR&gt;&lt;ERRORCODE/&gt;&lt;ERRORMESSAGE&gt;message&lt;/ERRORMESSAGE&gt;&lt;/ERROR&gt;&lt;/ERRORCOLLECTION&gt;
        /// </summary>
        public static string PrepareErrorXML(string ErrorMessage)
        {
            return PrepareErrorXML(string.Empty, ErrorMessage);
        }

        /// <summary>
        /// &lt;ERRORCOLLECTION&gt;&lt;ERROR&gt;&lt;ERRORCODE&gt;code&lt;/ERRORCODE&gt;&lt;ERRORMESSAGE&gt;message&lt;/ERRORMESSAGE&gt;&lt;/ERROR&gt;&lt;/ERRORCOLLECTION&gt;
        /// </summary>
        public static string PrepareErrorXML(string ErrorCode, string ErrorMessage)
        {
            return "<ERRORCOLLECTION><ERROR><ERRORCODE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ErrorCode ?? string.Empty)
                   + "</ERRORCODE><ERRORMESSAGE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ErrorMessage ?? string.Empty)
                   + "</ERRORMESSAGE></ERROR></ERRORCOLLECTION>";
        }

        /// <summary>Resource key of an error code: ERR_&lt;Solution&gt;_&lt;Module&gt;_&lt;Code&gt;.</summary>
        public string GenerateResourceIDFromErrorCode(string SolutionName, string ModuleName, string ErrorCode)
        {
            return "ERR_" + SolutionName + "_" + ModuleName + "_" + ErrorCode;
        }

        /// <summary>
        /// Writes the exception of a page request to the error log (ExceptionTracing) and returns the
        /// error id under which it was written.
        /// </summary>
        public static ulong DumpExceptionInfo(Page CurrentPage, string FilePath, string MethodName, Exception Exception, string AdditionalData, string ErrorMessage)
        {
            ulong errorID = 0;
            ALCommon.GenerateUniqueID(ref errorID);
            string tenantName = null;
            if (CurrentPage != null && CurrentPage.Request != null)
            {
                tenantName = CurrentPage.Request.QueryString["TenantName"];
            }
            StringBuilder errorXml = new StringBuilder();
            errorXml.Append("<ERROR>");
            errorXml.AppendFormat("<ERRORID>{0}</ERRORID>", errorID);
            errorXml.AppendFormat("<FILEPATH>{0}</FILEPATH>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilePath ?? string.Empty));
            errorXml.AppendFormat("<METHOD>{0}</METHOD>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(MethodName ?? string.Empty));
            errorXml.AppendFormat("<ERRORMESSAGE>{0}</ERRORMESSAGE>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(ErrorMessage ?? string.Empty));
            errorXml.AppendFormat("<ADDITIONALDATA>{0}</ADDITIONALDATA>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(AdditionalData ?? string.Empty));
            errorXml.AppendFormat("<EXCEPTION>{0}</EXCEPTION>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(Exception == null ? string.Empty : Exception.ToString()));
            errorXml.Append("</ERROR>");
            Welbeza.Diagnostic.ExceptionTracing.LogError(tenantName, errorXml.ToString());
            return errorID;
        }

        #endregion

        #region Text and XML

        public static void EncodeSpecialCharacters(ref string Value)
        {
            ALSpecialCharHandling.EncodeSpecialCharacters(ref Value);
        }

        public static void DecodeSpecialCharacters(ref string Value)
        {
            ALSpecialCharHandling.DecodeSpecialCharacters(ref Value);
        }

        public static string TrimAndReplaceSpecialChars(string Value)
        {
            return ALSpecialCharHandling.TrimAndReplaceSpecialChars(Value);
        }

        /// <summary>Removes every FILESYSTEM element from the XML text.</summary>
        public static void DeleteFileSystemNodes(ref string XMLString)
        {
            if (string.IsNullOrEmpty(XMLString))
            {
                return;
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(XMLString);
            DeleteFileSystemNodes(ref document);
            XMLString = document.OuterXml;
        }

        /// <summary>Removes every FILESYSTEM element from the document.</summary>
        public static void DeleteFileSystemNodes(ref XmlDocument XMLDocument)
        {
            if (XMLDocument == null)
            {
                return;
            }
            foreach (XmlNode fileSystemNode in XMLDocument.SelectNodes("//FILESYSTEM").Cast<XmlNode>().ToList())
            {
                fileSystemNode.ParentNode.RemoveChild(fileSystemNode);
            }
        }

        /// <summary>
        /// Sorts the children of the root element of InputXML by their SortField child ("NUMBER" or
        /// "TEXT", "ASCENDING" or "DESCENDING"); the root is kept. Equal keys keep their order.
        /// </summary>
        public static void GetSortedXML(string InputXML, string SortField, string DataType, string SortOrder, string TenantName, ref string OutputXML)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(InputXML);
            XmlElement root = document.DocumentElement;
            List<XmlNode> children = root.ChildNodes.OfType<XmlElement>().Cast<XmlNode>().ToList();
            List<XmlNode> sorted = SortNodes(children, node => node.SelectSingleNode(SortField), DataType, SortOrder);
            foreach (XmlNode child in children)
            {
                root.RemoveChild(child);
            }
            foreach (XmlNode child in sorted)
            {
                root.AppendChild(child);
            }
            OutputXML = root.OuterXml;
        }

        /// <summary>
        /// Selects NodeXPath from the navigator, sorts the nodes by the SortKey (relative XPath;
        /// "TEXT" or "NUMBER", "ASCENDING" or "DESCENDING") and returns them as
        /// &lt;SORTCOLLECTION&gt;…&lt;/SORTCOLLECTION&gt;. Equal keys keep their order.
        /// </summary>
        public static void SortHierarchicalXml(XPathNavigator Navigator, string NodeXPath, string SortKey, string DataType, string SortOrder, ref string OutputXML)
        {
            List<XPathNavigator> nodes = new List<XPathNavigator>();
            XPathNodeIterator iterator = Navigator.Select(NodeXPath);
            while (iterator.MoveNext())
            {
                nodes.Add(iterator.Current.Clone());
            }
            Func<XPathNavigator, string> keyOf = node =>
            {
                XPathNavigator keyNode = node.SelectSingleNode(SortKey);
                return keyNode == null ? string.Empty : keyNode.Value;
            };
            IEnumerable<XPathNavigator> ordered = OrderBy(nodes, keyOf, DataType, SortOrder);
            StringBuilder output = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false, ConformanceLevel = ConformanceLevel.Fragment };
            using (XmlWriter writer = XmlWriter.Create(output, settings))
            {
                writer.WriteStartElement("SORTCOLLECTION");
                foreach (XPathNavigator node in ordered)
                {
                    node.WriteSubtree(writer);
                }
                writer.WriteEndElement();
            }
            OutputXML = output.ToString();
        }

        private static List<XmlNode> SortNodes(List<XmlNode> Nodes, Func<XmlNode, XmlNode> KeyNode, string DataType, string SortOrder)
        {
            return OrderBy(Nodes, node => { XmlNode key = KeyNode(node); return key == null ? string.Empty : key.InnerText; }, DataType, SortOrder).ToList();
        }

        private static IEnumerable<T> OrderBy<T>(IEnumerable<T> Items, Func<T, string> KeyOf, string DataType, string SortOrder)
        {
            bool descending = string.Equals(SortOrder, "DESCENDING", StringComparison.OrdinalIgnoreCase);
            if (string.Equals(DataType, "NUMBER", StringComparison.OrdinalIgnoreCase))
            {
                // Values that are not numbers sort after the numbers.
                Func<T, double> numberOf = item =>
                {
                    double number;
                    return double.TryParse(KeyOf(item), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : double.MaxValue;
                };
                return descending ? Items.OrderByDescending(numberOf) : Items.OrderBy(numberOf);
            }
            return descending ? Items.OrderByDescending(KeyOf, StringComparer.CurrentCultureIgnoreCase) : Items.OrderBy(KeyOf, StringComparer.CurrentCultureIgnoreCase);
        }

        #endregion

        #region Users, months and formats

        /// <summary>Display name of a user from user XML (see ALCommon.FormatUserName).</summary>
        public static string GetUserDetails(string UserXML, string TenantName, string Language)
        {
            return ALCommon.FormatUserName(UserXML, TenantName, Language);
        }

        /// <summary>Display name of the user with the given id, looked up with a USER search.</summary>
        public static string GetFormattedUserName(string UserID, string TenantName, string Language)
        {
            string searchXml = "<SEARCH><TARGETOBJECT>USER</TARGETOBJECT><MAXRESULTSIZE>1</MAXRESULTSIZE><TARGETENTITY><FILTERLIST><FILTER>"
                               + "<FILTERID>1</FILTERID><EXPRESSION>USERID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>"
                               + ALSpecialCharHandling.TrimAndReplaceSpecialChars(UserID) + "</EXPRESSIONVALUE></FILTER></FILTERLIST></TARGETENTITY></SEARCH>";
            string userXml = null;
            string errorMessage = new WelbezaSearch(0, Language, TenantName).GetHierarchialData(searchXml, ref userXml);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new InvalidOperationException(errorMessage);
            }
            return ALCommon.FormatUserName(userXml, TenantName, Language);
        }

        private static readonly string[] MonthResourceNames =
        {
            "January", "Febuary", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December"
        };

        /// <summary>
        /// Month number (1-12) of an English month name, full or abbreviated ("April", "Apr" give 4);
        /// 0 when the name is no month.
        /// </summary>
        public static int GetMonthNumeric(string MonthName)
        {
            if (string.IsNullOrEmpty(MonthName))
            {
                return 0;
            }
            string name = MonthName.Trim();
            DateTimeFormatInfo english = CultureInfo.InvariantCulture.DateTimeFormat;
            for (int month = 1; month <= 12; month++)
            {
                if (string.Equals(english.GetMonthName(month), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(english.GetAbbreviatedMonthName(month), name, StringComparison.OrdinalIgnoreCase))
                {
                    return month;
                }
            }
            return 0;
        }

        /// <summary>
        /// The localized name of a month (resource &lt;Month&gt;_Shared or &lt;Month&gt;_Short_Shared of
        /// ALResource, else the tenant culture's name).
        /// </summary>
        public static string GetMonthNameUsingMonthNumber(string TenantName, int MonthNumber, bool Abbreviated)
        {
            string cultureName = null;
            ALCommon.GetFormatDetails(TenantName, ref cultureName);
            DateTimeFormatInfo dateFormat = new CultureInfo(cultureName).DateTimeFormat;
            string defaultName = Abbreviated ? dateFormat.GetAbbreviatedMonthName(MonthNumber) : dateFormat.GetMonthName(MonthNumber);
            string key = MonthResourceNames[MonthNumber - 1] + (Abbreviated ? "_Short_Shared" : "_Shared");
            return Localization.GetString("ALResource", TenantName, key, defaultName);
        }

        /// <summary>
        /// The tenant's year-month display text with its $MONTH$ and $YEAR$ tokens (YEARMONTHFORMAT of the
        /// format XML, else "$MONTH$ $YEAR$").
        /// </summary>
        public static string GetYearMonthFormat(string TenantName)
        {
            string cultureName = null;
            string formatPath = ALCommon.GetFormatDetails(TenantName, ref cultureName);
            if (File.Exists(formatPath))
            {
                XmlDocument formats = new XmlDocument();
                formats.Load(formatPath);
                XmlNode yearMonthNode = formats.DocumentElement.SelectSingleNode("YEARMONTHFORMAT");
                if (yearMonthNode != null && yearMonthNode.InnerText.Length > 0)
                {
                    return yearMonthNode.InnerText;
                }
            }
            return "$MONTH$ $YEAR$";
        }

        #endregion

        #region URL parameters and page parameters

        /// <summary>URL-safe encryption of a query string (see ALCommon.EncryptURL).</summary>
        public string EncryptURL(string QueryString)
        {
            return new ALCommon().EncryptURL(QueryString);
        }

        /// <summary>Reverses EncryptURL.</summary>
        public string DecryptURL(string EncryptedQueryString)
        {
            return ALCommon.Decrypt(EncryptedQueryString);
        }

        /// <summary>
        /// Fills SessionID, UserID, TenantName and Language from the request of httpContext: the
        /// encrypted "Param" query value when present, else the plain query values, else the session.
        /// </summary>
        public void InitALParam(ref ALParam Parameters)
        {
            if (Parameters == null)
            {
                Parameters = new ALParam();
            }
            if (httpContext == null)
            {
                return;
            }
            HttpRequest request = httpContext.Request;
            System.Collections.Specialized.NameValueCollection values = request.QueryString;
            string encrypted = request.QueryString["Param"];
            if (!string.IsNullOrEmpty(encrypted))
            {
                values = HttpUtility.ParseQueryString(DecryptURL(encrypted));
            }
            Parameters.SessionID = ReadParameter(values, "SessionID");
            Parameters.UserID = ReadParameter(values, "UserID");
            Parameters.TenantName = ReadParameter(values, "TenantName");
            Parameters.Language = ReadParameter(values, "Language");
        }

        private string ReadParameter(System.Collections.Specialized.NameValueCollection Values, string Name)
        {
            string value = Values[Name];
            if (string.IsNullOrEmpty(value) && httpContext.Session != null && httpContext.Session[Name] != null)
            {
                value = httpContext.Session[Name].ToString();
            }
            return value;
        }

        #endregion
    }
}
