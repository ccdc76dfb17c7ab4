// Stand-in for the digital asset management server: sections are folders under the tenant's DAM folder
// (<installation>\<Tenant>\DAM\<section path>) with a SECTION record each in the entity store, in the form that the
// DAM service stand-in (stubs/Services/ALDAMWS.cs) keeps, written by Section.AddSection for both; digital assets are
// DIGITALASSET records written through the object manager and linked to their section as the DAM service links them.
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
            XmlElement parent = null;
            string path = "";
            lock (EntityStore.Lock)
            {
                XmlDocument records = store.Load("SECTION");
                foreach (string name in SectionPath.Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    path = path + "/" + name;
                    XmlElement section = (XmlElement)records.DocumentElement.SelectSingleNode("SECTION[PATH=" + ALXmlUtil.GetXpathValueString(path) + "]");
                    if (section == null)
                    {
                        XmlElement request = records.CreateElement("SECTION");
                        request.AppendChild(records.CreateElement("NAME")).InnerText = name;
                        section = AddSection(store, records, request, parent, m_UserID.ToString());
                    }
                    parent = section;
                }
                store.Save("SECTION", records);
            }
            Directory.CreateDirectory(ALCommon.GetInstallationDir() + m_TenantName + "\\DAM" + path.Replace('/', '\\'));
            SectionID = parent == null ? 0 : ulong.Parse(parent.SelectSingleNode("SECTIONID").InnerText);
            return null;
        }

        /// <summary>
        /// Creates each record of AssetsXML (a collection element) through the object manager and puts it in the section SectionID.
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
                    queue.Append("<OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'>" + asset.OuterXml + "</PARAM></OPERATION>");
                }
            }
            string queueXML = queue.Append("<TRANSACTION>TRUE</TRANSACTION></INPUTXML>").ToString();
            string error = new OMInterface(m_UserID, m_Language, m_TenantName).Execute(ref queueXML);
            if (error != null)
            {
                return error;
            }
            assets.LoadXml(queueXML);
            EntityStore store = new EntityStore(m_TenantName);
            lock (EntityStore.Lock)
            {
                XmlDocument sections = store.Load("SECTION"), digitalAssets = store.Load("DIGITALASSET");
                foreach (XmlNode id in assets.SelectNodes("INPUTXML/OPERATION/PARAM/DIGITALASSET/DIGITALASSETID"))
                {
                    AddAsset(EntityStore.FindRecord(sections, "SECTION", SectionID.ToString()), id.InnerText.Trim(), EntityStore.FindRecord(digitalAssets, "DIGITALASSET", id.InnerText.Trim()));
                }
                store.Save("SECTION", sections);
                store.Save("DIGITALASSET", digitalAssets);
            }
            return null;
        }

        /// <summary>
        /// Adds a SECTION record to Sections as the DAM service keeps it: SECTIONID, the fields of Request, SORTORDER after
        /// its siblings and OWNERID where Request gives none, PATH "/" + NAME under the parent's PATH and ISDELETED 0. A root
        /// (Parent null) has no PARENTSECTIONID; a subsection is linked from its parent through SECTION_SUBSECTION.
        /// </summary>
        public static XmlElement AddSection(EntityStore Store, XmlDocument Sections, XmlElement Request, XmlElement Parent, string OwnerID)
        {
            string parentID = Parent == null ? "" : Parent.SelectSingleNode("SECTIONID").InnerText.Trim();
            XmlNode parentPath = Parent == null ? null : Parent.SelectSingleNode("PATH");
            string id = Store.NewID("SECTION", Sections);
            int sortOrder = Sections.DocumentElement.SelectNodes("SECTION[normalize-space(PARENTSECTIONID)='" + parentID + "']").Count + 1;
            string path = (parentPath == null ? "" : parentPath.InnerText.Trim()) + "/" + Request.SelectSingleNode("NAME").InnerText.Trim();
            XmlElement section = Sections.CreateElement("SECTION");
            section.InnerXml = "<SECTIONID>" + id + "</SECTIONID>" + (Parent == null ? "" : "<PARENTSECTIONID>" + parentID + "</PARENTSECTIONID>") + "<SORTORDER>" + sortOrder
                               + "</SORTORDER><OWNERID>" + SecurityElement.Escape(OwnerID) + "</OWNERID><PATH>" + SecurityElement.Escape(path) + "</PATH><ISDELETED>0</ISDELETED>";
            foreach (XmlNode field in Request.SelectNodes("*[not(self::SECTIONID or self::PATH or self::ISDELETED)]"))
            {
                if (field.InnerText.Trim().Length == 0 && (field.Name == "SORTORDER" || field.Name == "OWNERID"))
                {
                    continue;
                }
                XmlNode given = section.SelectSingleNode(field.Name);
                if (given != null)
                {
                    section.RemoveChild(given);
                }
                section.AppendChild(Sections.ImportNode(field, true));
            }
            Sections.DocumentElement.AppendChild(section);
            if (Parent != null)
            {
                Link(Parent, "SECTION_SUBSECTION", "SECTION", id);
            }
            return section;
        }

        /// <summary>Puts the asset AssetID (its record Asset, when the store holds it) in the section, linked from both sides.</summary>
        public static void AddAsset(XmlElement Section, string AssetID, XmlElement Asset)
        {
            string sectionID = Section.SelectSingleNode("SECTIONID").InnerText.Trim();
            if (Section.SelectSingleNode("SECTION_DIGITALASSET[normalize-space(.)='" + AssetID + "']") == null)
            {
                Link(Section, "SECTION_DIGITALASSET", "DIGITALASSET", AssetID);
            }
            if (Asset != null && Asset.SelectSingleNode("SECTION_DIGITALASSET[normalize-space(.)='" + sectionID + "']") == null)
            {
                Link(Asset, "SECTION_DIGITALASSET", "SECTION", sectionID);
            }
        }

        public static void Link(XmlElement Record, string Relationship, string RelatedType, string ID)
        {
            XmlElement link = (XmlElement)Record.AppendChild(Record.OwnerDocument.CreateElement(Relationship));
            link.SetAttribute("TYPE", "RELATION");
            link.SetAttribute("OBJECT", RelatedType);
            link.InnerText = ID;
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
