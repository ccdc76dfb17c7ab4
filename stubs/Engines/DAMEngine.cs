// Stand-in for the digital asset management server: sections are folders under the tenant's DAM folder
// (<installation>\<Tenant>\DAM\<section path>) with a SECTION record each in the entity store; digital
// assets are DIGITALASSET records written through the object manager.
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.DAMEngine
{
    public class Section
    {
        private ulong m_UserID;
        private string m_Language;
        private string m_TenantName;

        public Section(ulong UserID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        /// <summary>
        /// Creates the sections of the backslash-separated path that do not exist yet; SectionID is the last one's.
        /// </summary>
        public string CreateSectionsOnPath(string SectionPath, ref ulong SectionID)
        {
            EntityStore store = new EntityStore(m_TenantName);
            string parentID = "0";
            string path = "";
            lock (EntityStore.Lock)
            {
                XmlDocument records = store.Load("SECTION");
                foreach (string name in SectionPath.Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    path = path.Length == 0 ? name : path + "\\" + name;
                    XmlNode existing = records.DocumentElement.SelectSingleNode("SECTION[PATH=" + ALXmlUtil.GetXpathValueString(path) + "]/SECTIONID");
                    if (existing != null)
                    {
                        parentID = existing.InnerText.Trim();
                        continue;
                    }
                    XmlElement record = records.CreateElement("SECTION");
                    string id = store.NewID("SECTION", records);
                    record.InnerXml = "<SECTIONID>" + id + "</SECTIONID><NAME>" + SecurityElement.Escape(name) + "</NAME><PATH>" + SecurityElement.Escape(path)
                                      + "</PATH><PARENTSECTIONID>" + parentID + "</PARENTSECTIONID>";
                    records.DocumentElement.AppendChild(record);
                    parentID = id;
                }
                store.Save("SECTION", records);
            }
            Directory.CreateDirectory(ALCommon.GetInstallationDir() + m_TenantName + "\\DAM\\" + path);
            SectionID = ulong.Parse(parentID);
            return null;
        }

        /// <summary>
        /// Creates each record of AssetsXML (a collection element) in the section SectionID through the object manager.
        /// </summary>
        public string Copy(ulong SectionID, string SourceSectionID, string AssetsXML)
        {
            XmlDocument assets = new XmlDocument();
            assets.LoadXml(AssetsXML);
            StringBuilder queue = new StringBuilder("<INPUTXML>");
            foreach (XmlNode asset in assets.DocumentElement.ChildNodes)
            {
                if (asset.NodeType == XmlNodeType.Element)
                {
                    XmlElement section = assets.CreateElement("SECTION");
                    section.SetAttribute("TYPE", "RELATION");
                    section.SetAttribute("OBJECT", "SECTION");
                    section.InnerText = SectionID.ToString();
                    asset.AppendChild(section);
                    queue.Append("<OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'>" + asset.OuterXml + "</PARAM></OPERATION>");
                }
            }
            string queueXML = queue.Append("<TRANSACTION>TRUE</TRANSACTION></INPUTXML>").ToString();
            return new OMInterface(m_UserID, m_Language, m_TenantName).Execute(ref queueXML);
        }
    }

    public class DigitalAsset
    {
        private ulong m_UserID;
        private string m_Language;
        private string m_TenantName;

        public DigitalAsset(ulong UserID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        /// <summary>Creates the DIGITALASSET of AssetXML; AssetXML comes back with its DIGITALASSETID.</summary>
        public string CreateDigitalAsset(bool CheckDuplicate, ref string AssetXML)
        {
            string queueXML = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'>" + AssetXML
                              + "</PARAM></OPERATION><TRANSACTION>TRUE</TRANSACTION></INPUTXML>";
            string error = new OMInterface(m_UserID, m_Language, m_TenantName).Execute(ref queueXML);
            if (error == null)
            {
                XmlDocument queue = new XmlDocument();
                queue.LoadXml(queueXML);
                AssetXML = queue.SelectSingleNode("INPUTXML/OPERATION/PARAM").InnerXml;
            }
            return error;
        }

        /// <summary>Deletes the DIGITALASSET records that the FILTERLIST in FilterXML selects.</summary>
        public string DeleteAssetsRelatedToFacetSeries(string FilterXML)
        {
            string result = null;
            string search = "<SEARCH><TARGETOBJECT>DIGITALASSET</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><TARGETENTITY><SELECTLIST><EXPRESSION><FIELDNAME>DIGITALASSETID</FIELDNAME><ALIAS>DIGITALASSETID</ALIAS></EXPRESSION></SELECTLIST>"
                            + FilterXML + "</TARGETENTITY></SEARCH>";
            OMInterface objectManager = new OMInterface(m_UserID, m_Language, m_TenantName);
            string error = objectManager.GetHierarchialData(search, ref result);
            if (error != null)
            {
                return error;
            }
            XmlDocument found = new XmlDocument();
            found.LoadXml(result);
            StringBuilder queue = new StringBuilder("<INPUTXML>");
            foreach (XmlNode id in found.SelectNodes("//DIGITALASSETID"))
            {
                queue.Append("<OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>DELETE</METHOD><PARAM Name='ENTITYTYPENAME'>DIGITALASSET</PARAM><PARAM Name='ENTITYID'>"
                             + id.InnerText.Trim() + "</PARAM></OPERATION>");
            }
            string queueXML = queue.Append("<TRANSACTION>TRUE</TRANSACTION></INPUTXML>").ToString();
            return objectManager.Execute(ref queueXML);
        }
    }
}
