// Stand-in for the digital asset management server: sections are folders under the tenant's DAM folder
// (<installation>\<Tenant>\DAM\<section path>) with a SECTION record each in the entity store, in the form that the
// DAM service stand-in (stubs/Services/ALDAMWS.cs) keeps, written by Section.AddSection for both; digital assets are
// DIGITALASSET records written through the object manager (their files kept in the tenant's file store, their content
// revision their current one) and linked to their section as the DAM service links them.
using System.Collections.Generic;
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
                    path = PathOf(parent, name);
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
            Directory.CreateDirectory(ALCommon.GetInstallationDir() + m_TenantName + "\\DAM\\" + path);
            SectionID = parent == null ? 0 : ulong.Parse(parent.SelectSingleNode("SECTIONID").InnerText);
            return null;
        }

        /// <summary>
        /// Copies into the section SectionID the assets that the workbench's request AssetsXML names, as the DAM server does
        /// (INPUTXML/DIGITALASSETCOLLECTION: EXCLUDERELATION, ISCOPYCOMMENT and DIGITALASSET entries, each with a comma-separated
        /// DIGITALASSETID and the relation elements that its copies get). Each copy is a new DIGITALASSET (CreateDigitalAsset)
        /// with the source's fields and links but those of EXCLUDERELATION, its own copy of the source's current revision
        /// with its renditions and their files, and the entry's relation elements. The sources stay as they are.
        /// </summary>
        public string Copy(ulong SectionID, string SourceSectionID, string AssetsXML)
        {
            XmlDocument request = new XmlDocument(), created = new XmlDocument();
            request.LoadXml(AssetsXML);
            XmlNode excluded = request.SelectSingleNode("//DIGITALASSETCOLLECTION/EXCLUDERELATION");
            EntityStore store = new EntityStore(m_TenantName);
            XmlDocument sources = store.Load("DIGITALASSET"), revisions = store.Load("CONTENTREVISION"), renditions = store.Load("ASSETRENDITION");
            List<string> copies = new List<string>();
            foreach (XmlElement entry in request.SelectNodes("//DIGITALASSETCOLLECTION/DIGITALASSET"))
            {
                foreach (string id in entry.SelectSingleNode("DIGITALASSETID").InnerText.Split(','))
                {
                    XmlElement source = EntityStore.FindRecord(sources, "DIGITALASSET", id.Trim());
                    if (source == null)
                    {
                        return "<ERROR><ERRORCODE>DAM_DIGITALASSET_NOTFOUND</ERRORCODE><MESSAGE>Digital asset " + SecurityElement.Escape(id.Trim()) + " does not exist.</MESSAGE></ERROR>";
                    }
                    XmlElement copy = NewRecord(request, source, "self::SECTION_DIGITALASSET or self::DIGITALASSET_CONTENTREVISION or self::DIGITALASSET_CURRENTREVISION"
                                                                 + (excluded == null ? "" : " or self::" + excluded.InnerText.Trim()));
                    XmlNode current = source.SelectSingleNode("DIGITALASSET_CURRENTREVISION");
                    XmlElement revision = current == null ? null : EntityStore.FindRecord(revisions, "CONTENTREVISION", current.InnerText.Trim());
                    if (revision != null)
                    {
                        XmlElement revisionCopy = NewRecord(request, revision, "@TYPE='RELATION'");
                        foreach (XmlNode rendition in revision.SelectNodes("CONTENTREVISION_RENDITION"))
                        {
                            Link(revisionCopy, "CONTENTREVISION_RENDITION", "ASSETRENDITION", "").AppendChild(NewRecord(request, EntityStore.FindRecord(renditions, "ASSETRENDITION", rendition.InnerText.Trim()), "@TYPE='RELATION'"));
                        }
                        Link(copy, "DIGITALASSET_CONTENTREVISION", "CONTENTREVISION", "").AppendChild(revisionCopy);
                    }
                    foreach (XmlNode relation in entry.SelectNodes("*[not(self::DIGITALASSETID)]"))
                    {
                        copy.AppendChild(relation.CloneNode(true));
                    }
                    string assetXML = copy.OuterXml;
                    string error = new DigitalAsset(m_UserID, m_Language, m_TenantName).CreateDigitalAsset(false, ref assetXML);
                    if (error != null)
                    {
                        return error;
                    }
                    created.LoadXml(assetXML);
                    copies.Add(created.SelectSingleNode("DIGITALASSET/DIGITALASSETID").InnerText.Trim());
                }
            }
            lock (EntityStore.Lock)
            {
                XmlDocument sections = store.Load("SECTION"), digitalAssets = store.Load("DIGITALASSET");
                foreach (string id in copies)
                {
                    AddAsset(EntityStore.FindRecord(sections, "SECTION", SectionID.ToString()), id, EntityStore.FindRecord(digitalAssets, "DIGITALASSET", id));
                }
                store.Save("SECTION", sections);
                store.Save("DIGITALASSET", digitalAssets);
            }
            return null;
        }

        // The stored Record as a new record of a create request in Request: without its key and the children that Skipped
        // (an XPath predicate) selects.
        private static XmlElement NewRecord(XmlDocument Request, XmlElement Record, string Skipped)
        {
            XmlElement copy = (XmlElement)Request.ImportNode(Record, true);
            foreach (XmlNode child in copy.SelectNodes(Record.Name + "ID | *[" + Skipped + "]"))
            {
                copy.RemoveChild(child);
            }
            return copy;
        }

        /// <summary>
        /// Adds a SECTION record to Sections as the DAM service keeps it: SECTIONID, the fields of Request, SORTORDER after
        /// its siblings and OWNERID where Request gives none, PATH (PathOf) and ISDELETED 0. A root
        /// (Parent null) has no PARENTSECTIONID; a subsection is linked from its parent through SECTION_SUBSECTION.
        /// </summary>
        public static XmlElement AddSection(EntityStore Store, XmlDocument Sections, XmlElement Request, XmlElement Parent, string OwnerID)
        {
            string parentID = Parent == null ? "" : Parent.SelectSingleNode("SECTIONID").InnerText.Trim();
            string id = Store.NewID("SECTION", Sections);
            int sortOrder = Sections.DocumentElement.SelectNodes("SECTION[normalize-space(PARENTSECTIONID)='" + parentID + "']").Count + 1;
            string path = PathOf(Parent, Request.SelectSingleNode("NAME").InnerText.Trim());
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

        /// <summary>The PATH of a section named Name under Parent (null for a root): the names from the root down, joined by '\'.</summary>
        public static string PathOf(XmlElement Parent, string Name)
        {
            XmlNode parentPath = Parent == null ? null : Parent.SelectSingleNode("PATH");
            return parentPath == null ? Name : parentPath.InnerText.Trim() + "\\" + Name;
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

        public static XmlElement Link(XmlElement Record, string Relationship, string RelatedType, string ID)
        {
            XmlElement link = (XmlElement)Record.AppendChild(Record.OwnerDocument.CreateElement(Relationship));
            link.SetAttribute("TYPE", "RELATION");
            link.SetAttribute("OBJECT", RelatedType);
            link.InnerText = ID;
            return link;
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

        /// <summary>
        /// Creates the DIGITALASSET of AssetXML as the DAM server does: it keeps its own copy of each file that the request
        /// names (FILESYSTEM/FILE with a PATH), an asset that the request gives no EXPIRYDATE has an empty one (it does not
        /// expire), and the content revision that the request creates is the asset's current revision
        /// (DIGITALASSET_CURRENTREVISION, linked from both sides). AssetXML comes back with its DIGITALASSETID.
        /// </summary>
        public string CreateDigitalAsset(bool CheckDuplicate, ref string AssetXML)
        {
            XmlDocument queue = new XmlDocument();
            queue.LoadXml("<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'>" + AssetXML
                          + "</PARAM></OPERATION><TRANSACTION>TRUE</TRANSACTION></INPUTXML>");
            XmlNode asset = queue.SelectSingleNode("INPUTXML/OPERATION/PARAM/DIGITALASSET");
            if (asset.SelectSingleNode("EXPIRYDATE") == null)
            {
                asset.AppendChild(queue.CreateElement("EXPIRYDATE"));
            }
            foreach (XmlElement file in queue.SelectNodes("//FILESYSTEM/FILE[normalize-space(PATH)!='']"))
            {
                file.SetAttribute("Operation", "CREATE");
            }
            string queueXML = queue.OuterXml;
            string error = new OMInterface(m_UserID, m_Language, m_TenantName).Execute(ref queueXML);
            if (error == null)
            {
                queue.LoadXml(queueXML);
                AssetXML = queue.SelectSingleNode("INPUTXML/OPERATION/PARAM").InnerXml;
                XmlNode revisionID = queue.SelectSingleNode("INPUTXML/OPERATION/PARAM/DIGITALASSET/DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISIONID");
                if (revisionID != null)
                {
                    string assetID = queue.SelectSingleNode("INPUTXML/OPERATION/PARAM/DIGITALASSET/DIGITALASSETID").InnerText.Trim();
                    EntityStore store = new EntityStore(m_TenantName);
                    lock (EntityStore.Lock)
                    {
                        XmlDocument assets = store.Load("DIGITALASSET"), revisions = store.Load("CONTENTREVISION");
                        Section.Link(EntityStore.FindRecord(assets, "DIGITALASSET", assetID), "DIGITALASSET_CURRENTREVISION", "CONTENTREVISION", revisionID.InnerText.Trim());
                        Section.Link(EntityStore.FindRecord(revisions, "CONTENTREVISION", revisionID.InnerText.Trim()), "DIGITALASSET_CURRENTREVISION", "DIGITALASSET", assetID);
                        store.Save("DIGITALASSET", assets);
                        store.Save("CONTENTREVISION", revisions);
                    }
                }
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
