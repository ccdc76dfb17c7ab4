using System;
using System.IO;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// The tenant's file store: a local folder, &lt;installation&gt;&lt;Tenant&gt;\FileStore\. A stored file
    /// is a FILE record of the entity store (FILEID = the OBJECTID callers send, NAME, PATH relative
    /// to the file store folder).
    /// </summary>
    public class FileFacade : BaseFacade
    {
        public FileFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        public static string GetFileStorePath(string TenantName)
        {
            return ALSolutionCommon.GetInstallationDir() + TenantName + "\\FileStore\\";
        }

        /// <summary>
        /// FileXml is a FILESYSTEM whose child elements name stored files by OBJECTID. Each child's
        /// PATH is set to the full path of the stored file. Returns "" when every file was found,
        /// else error XML.
        /// </summary>
        public string GetFile(ref string FileXml)
        {
            XmlDocument FileDoc = new XmlDocument();
            XmlDocument Files = null;
            try
            {
                FileDoc.LoadXml(FileXml);
                Files = new EntityStore(TenantName).Load("FILE");
                foreach (XmlNode ObjectIDNode in FileDoc.SelectNodes("//FILESYSTEM/*/OBJECTID"))
                {
                    XmlElement Record = EntityStore.FindRecord(Files, "FILE", ObjectIDNode.InnerText.Trim());
                    XmlNode StoredPath = Record == null ? null : Record.SelectSingleNode("PATH");
                    if (StoredPath == null || !File.Exists(GetFileStorePath(TenantName) + StoredPath.InnerText))
                    {
                        return ALSolutionCommon.PrepareErrorXML("File " + ObjectIDNode.InnerText.Trim() + " not found.");
                    }
                    XmlNode PathNode = ObjectIDNode.ParentNode.SelectSingleNode("PATH");
                    if (PathNode == null)
                    {
                        PathNode = FileDoc.CreateElement("PATH");
                        ObjectIDNode.ParentNode.AppendChild(PathNode);
                    }
                    PathNode.InnerText = GetFileStorePath(TenantName) + StoredPath.InnerText;
                }
                FileXml = FileDoc.OuterXml;
            }
            catch (Exception ex)
            {
                return ALSolutionCommon.PrepareErrorXML(ex.Message);
            }
            return "";
        }
    }
}
