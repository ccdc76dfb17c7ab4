using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Xml;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Widgets.WidgetCommon;

namespace Welbeza.Widgets.WidgetCommon
{
    /// <summary>
    /// The screen an asset list is shown on; the Outbox adds download size and time.
    /// </summary>
    public enum AssetList_ScreenMode
    {
        None,
        Outbox
    }
}

namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>
    /// The state and helpers that DamCommon.cs uses: screen mode, lock flag, thumbnail download
    /// options and the image domains (tenant setting CONFIGURATION/DAMSETTINGS/IMAGEDOMAINS/DOMAIN)
    /// that thumbnail URLs are spread over.
    /// </summary>
    public partial class DamCommon
    {
        public AssetList_ScreenMode _ScreenMode;
        public bool IsAssetLocked;
        public string LocalisedVal_AppDownLoadTime;
        public bool GetThumbnailsOnDemand;
        protected int maxDomainCount;
        protected int nextNumber = 1;
        private List<string> ImageDomains;

        public DamCommon(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            LoadImageDomains();
        }

        public DamCommon(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName, string ThemeName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName, ThemeName)
        {
            LoadImageDomains();
        }

        private void LoadImageDomains()
        {
            XmlNode DomainsNode = null;
            ImageDomains = new List<string>();
            Welbeza.ALCommon.GetTenantSettingNode(TenantName, "CONFIGURATION/DAMSETTINGS/IMAGEDOMAINS", ref DomainsNode);
            if (DomainsNode != null)
            {
                foreach (XmlNode Domain in DomainsNode.SelectNodes("DOMAIN"))
                {
                    if (Domain.InnerText.Trim().Length > 0)
                    {
                        ImageDomains.Add(Domain.InnerText.Trim());
                    }
                }
            }
            maxDomainCount = ImageDomains.Count;
        }

        /// <summary>
        /// The text after the last '.' of FileName ("" when it has none).
        /// </summary>
        public static string GetFileExtension(string FileName)
        {
            int Index = string.IsNullOrEmpty(FileName) ? -1 : FileName.LastIndexOf('.');
            return Index < 0 ? "" : FileName.Substring(Index + 1);
        }

        /// <summary>
        /// A byte count as display text: "512 Bytes", "1.50 KB", "2.25 MB", "1.00 GB".
        /// </summary>
        protected string GetFileSize(string Bytes)
        {
            double Size;
            if (!double.TryParse(Bytes, NumberStyles.Float, CultureInfo.InvariantCulture, out Size))
            {
                return Bytes;
            }
            string[] Units = { "Bytes", "KB", "MB", "GB" };
            int Unit = 0;
            while (Size >= 1024 && Unit < Units.Length - 1)
            {
                Size /= 1024;
                Unit++;
            }
            return Unit == 0 ? Size.ToString("0", CultureInfo.CurrentCulture) + " " + Units[0]
                             : Size.ToString("0.00", CultureInfo.CurrentCulture) + " " + Units[Unit];
        }

        /// <summary>
        /// A download time in minutes as "h hr m min" (or "m min" under an hour).
        /// </summary>
        protected string GetFormattedDownloadedTime(long Minutes)
        {
            if (Minutes < 60)
            {
                return Minutes + " min";
            }
            return (Minutes / 60) + " hr " + (Minutes % 60) + " min";
        }

        private string GetFormatPath(out CultureInfo Culture)
        {
            string CultureName = null;
            string FormatPath = ALCommon.GetFormatDetails(TenantName, ref CultureName);
            Culture = new CultureInfo(string.IsNullOrEmpty(CultureName) ? "en-US" : CultureName);
            return FormatPath;
        }

        /// <summary>
        /// A stored currency value ("USD 1234.5" or "1234.5") in the tenant's currency format.
        /// </summary>
        protected void GetFormattedCurrency(ref string Value, XmlNode FieldNode)
        {
            CultureInfo Culture;
            string FormatPath = GetFormatPath(out Culture);
            if (string.IsNullOrEmpty(Value))
            {
                return;
            }
            string[] Parts = Value.Trim().Split(' ');
            Value = Parts.Length == 2 ? Parts[0] + " " + ALCommon.FormatCurrencyField(FormatPath, Parts[1], Culture)
                                      : ALCommon.FormatCurrencyField(FormatPath, Value, Culture);
        }

        /// <summary>
        /// A stored float in the tenant's float format.
        /// </summary>
        protected void GetFormattedFloat(ref string Value, XmlNode FieldNode)
        {
            CultureInfo Culture;
            string FormatPath = GetFormatPath(out Culture);
            Value = ALCommon.FormatFloatField(FormatPath, Value, Culture);
        }

        /// <summary>
        /// A stored whole number with the tenant's number group separator.
        /// </summary>
        protected void GetFormattedNumeric(ref string Value, XmlNode FieldNode)
        {
            CultureInfo Culture;
            long Number;
            string FormatPath = GetFormatPath(out Culture);
            if (!long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out Number))
            {
                return;
            }
            NumberFormatInfo NumberFormat = (NumberFormatInfo)Culture.NumberFormat.Clone();
            string GroupSeparator = File.Exists(FormatPath) ? new Welbeza.CustomControls.HelperClasses.Formats(FormatPath).ColumnNumberGroupSeparator : null;
            if (GroupSeparator != null)
            {
                NumberFormat.NumberGroupSeparator = GroupSeparator;
            }
            Value = Number.ToString("N0", NumberFormat);
        }

        /// <summary>
        /// Downloads the file of FileSystemNode (FILESYSTEM/*/{OBJECTID,NAME}) into the tenant's
        /// download folder under FileTransfer.DownloadFileName and returns its URL ("" on failure).
        /// </summary>
        protected string GetThumbnailFile(XmlNode FileSystemNode, ref FileTransfer FileTransferObject, ref FileFacade FileFacadeObject)
        {
            string FileXml = FileSystemNode.OuterXml;
            string Error = FileFacadeObject.GetFile(ref FileXml);
            if (!string.IsNullOrEmpty(Error))
            {
                return "";
            }
            Error = FileTransferObject.GetFile(ref FileXml);
            if (Error != null)
            {
                return "";
            }
            return ALSolutionCommon.GetHTTPDownloadFilePath(TenantName) + "/" + HttpUtility.UrlEncode(FileTransferObject.DownloadFileName).Replace("+", " ");
        }

        /// <summary>
        /// Downloads, ahead of the list, every file under CollectionNode (descendant FILESYSTEM)
        /// that is not yet in the tenant's download folder as OBJECTID.extension.
        /// </summary>
        protected void GetThumbnailFileTillOutBox(XmlNode CollectionNode)
        {
            string DownloadPath = ALSolutionCommon.GetDownloadFilePath(TenantName);
            FileTransfer FileTransferObject = new FileTransfer(SessionID, UserID, TenantName, CurrentLanguage);
            FileFacade FileFacadeObject = new FileFacade(SessionID, UserID, TenantName, CurrentLanguage);
            FileTransferObject.GetFilePath = DownloadPath;
            foreach (XmlNode FileSystemNode in CollectionNode.SelectNodes("descendant::FILESYSTEM"))
            {
                XmlNode FileNode = FileSystemNode.FirstChild;
                if (FileNode == null || FileNode.SelectSingleNode("OBJECTID") == null || FileNode.SelectSingleNode("NAME") == null)
                {
                    continue;
                }
                string DownloadFile = (FileNode.SelectSingleNode("OBJECTID").InnerText + "." + GetFileExtension(FileNode.SelectSingleNode("NAME").InnerText)).Replace("+", " ");
                if (!File.Exists(DownloadPath + "/" + DownloadFile))
                {
                    FileTransferObject.DownloadFileName = DownloadFile;
                    GetThumbnailFile(FileSystemNode, ref FileTransferObject, ref FileFacadeObject);
                }
            }
        }

        /// <summary>
        /// The theme's icon for a file format, the default asset thumbnail for others.
        /// </summary>
        protected string GetDefaultThumbnailAccordingToFileFormat(string FileFormat)
        {
            string BaseImage = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/";
            switch ((FileFormat ?? "").ToUpper())
            {
                case "DOC": return BaseImage + "WinWord.gif";
                case "EPS": return BaseImage + "PShopEPS.gif";
                case "XLS": return BaseImage + "XLS.gif";
                case "MPG": case "AVI": return BaseImage + "Mplayer.gif";
                case "PDF": return BaseImage + "AcroExch.gif";
                case "TIFF": return BaseImage + "PShopTIFF.gif";
                case "JPEG": case "JPG": return BaseImage + "PShopJPG.gif";
                case "TXT": case "TEXT": return BaseImage + "NotePad.gif";
                case "PPT": return BaseImage + "ppt.gif";
                case "HTM": case "HTML": return BaseImage + "Iexplore.gif";
                case "BMP": return BaseImage + "Pbrush.gif";
                case "GIF": return BaseImage + "PShopGIF.gif";
                case "PSD": return BaseImage + "PShopPHOTO.gif";
                case "PICT": return BaseImage + "PShopPICT.gif";
                case "MP3": return BaseImage + "mp3.png";
                case "WMA": return BaseImage + "wma.gif";
                default: return BaseImage + "Default_AssetThumbnail.gif";
            }
        }

        /// <summary>
        /// Puts a site-relative URL on the DomainNumber-th image domain (1-based) when the tenant
        /// has image domains; otherwise the URL stays as it is.
        /// </summary>
        protected string checkForMultipleDomain(string Url, int DomainNumber)
        {
            if (maxDomainCount == 0 || string.IsNullOrEmpty(Url) || !Url.StartsWith("/") || DomainNumber < 1 || DomainNumber > maxDomainCount)
            {
                return Url;
            }
            return "http://" + ImageDomains[DomainNumber - 1] + Url;
        }
    }
}
