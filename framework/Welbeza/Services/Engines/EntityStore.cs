// The entity store: the plain replacement of the product's SQL Server database. WelbezaSearch reads it,
// OMInterface writes it.
//
// ON-DISK FORMAT (seed it in tests through these files, or through OMInterface.Execute):
//
//   Folder  <ALCommon.GetInstallationDir()><TenantName>\Data\          (one folder per tenant)
//   File    <TYPE>.xml                                                (one file per entity type, e.g. USER.xml)
//
//   <USERCOLLECTION NEXTID="3">                        root = type name + "COLLECTION"; NEXTID = next free ID
//     <USER>                                           one element per record, named after the type
//       <USERID>1</USERID>                             the primary key field is always <TYPE>ID (a type whose
//                                                      record in TYPE.xml names another PRIMARYKEY carries that
//                                                      field too, with the same value)
//       <FIRSTNAME>Ann</FIRSTNAME>                     one child element per field, its text is the value
//       <STARTDATE><DAY>5</DAY><MONTH>3</MONTH><YEAR>2024</YEAR></STARTDATE>
//                                                      a date field holds DAY/MONTH/YEAR[/HOUR/MINUTE/SECOND]
//       <RESOURCECATHEAD TYPE="RELATION" OBJECT="RESOURCECAT">7</RESOURCECATHEAD>
//                                                      a relationship: one element per related record,
//                                                      named after the relationship, TYPE="RELATION",
//                                                      OBJECT = the related type, text = the related ID
//     </USER>
//   </USERCOLLECTION>
//
//   <DELIVERABLE_TASK TYPE="RELATION" PARENTID="TRUE">5</DELIVERABLE_TASK>
//                                                      a link kept on the child: record 5 of the parent type
//                                                      holds this record through DELIVERABLE_TASK
//   A relationship element without OBJECT takes its related type from RELATIONSHIPS.xml in the same folder,
//   <RELATIONSHIPCOLLECTION><RELATIONSHIP NAME="BRIEFINITIATOR" FROM="BRIEF" OBJECT="USER"/>
//     <RELATIONSHIP NAME="ACTIVITY_INFORMATION" FROM="ACTIVITY" OBJECT="ACTIVITYINFORMATION" OBJECTTYPE="FACET"/>
//   </RELATIONSHIPCOLLECTION> (FROM, the holder's type, and OBJECTTYPE="FACET" serve OMInterface.GetTypeData),
//   else from the search: the type, held in the store, whose key <TYPE>ID is selected, filtered or sorted in the nested
//   RELATIONSHIP.
//   A missing file is an empty type. IDs are allocated per entity type (NEXTID, or the highest ID + 1).
//   Records are read and written whole; a write replaces the type's file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Welbeza.Services.Engines
{
    public partial class EntityStore
    {
        private static readonly object StoreLock = new object();
        private string m_TenantName;

        public EntityStore(string TenantName)
        {
            m_TenantName = TenantName;
        }

        public string DataFolder
        {
            get { return Welbeza.ALCommon.GetInstallationDir() + m_TenantName + "\\Data\\"; }
        }

        public static object Lock
        {
            get { return StoreLock; }
        }

        private string GetFilePath(string EntityType)
        {
            return DataFolder + EntityType + ".xml";
        }

        // Loads the records of one entity type (an empty collection when the type has no file yet).
        public XmlDocument Load(string EntityType)
        {
            XmlDocument doc = new XmlDocument();
            string path = GetFilePath(EntityType);
            lock (StoreLock)
            {
                if (File.Exists(path))
                {
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        doc.Load(stream);
                    }
                }
                else
                {
                    doc.AppendChild(doc.CreateElement(EntityType + "COLLECTION"));
                }
            }
            return doc;
        }

        public bool Exists(string EntityType)
        {
            return File.Exists(GetFilePath(EntityType));
        }

        public void Save(string EntityType, XmlDocument Records)
        {
            lock (StoreLock)
            {
                Directory.CreateDirectory(DataFolder);
                using (FileStream stream = new FileStream(GetFilePath(EntityType), FileMode.Create, FileAccess.Write))
                {
                    Records.Save(stream);
                }
            }
        }

        // Allocates the next ID of the type whose records are in Records and moves NEXTID on.
        public string NewID(string EntityType, XmlDocument Records)
        {
            XmlElement root = Records.DocumentElement;
            long next = 0;
            long.TryParse(root.GetAttribute("NEXTID"), out next);
            foreach (XmlNode id in root.SelectNodes(EntityType + "/" + EntityType + "ID"))
            {
                long value;
                if (long.TryParse(id.InnerText.Trim(), out value) && value >= next)
                {
                    next = value + 1;
                }
            }
            if (next < 1)
            {
                next = 1;
            }
            root.SetAttribute("NEXTID", (next + 1).ToString());
            return next.ToString();
        }

        public static XmlElement FindRecord(XmlDocument Records, string EntityType, string ID)
        {
            foreach (XmlNode record in Records.DocumentElement.SelectNodes(EntityType))
            {
                XmlNode key = record.SelectSingleNode(EntityType + "ID");
                if (key != null && key.InnerText.Trim() == ID)
                {
                    return (XmlElement)record;
                }
            }
            return null;
        }

        // The TYPE record of the type (TYPE.xml: TYPENAME, PRIMARYKEY, OBJECTTYPE, FIELDCOLLECTION), or null.
        public XmlElement FindType(string TypeName)
        {
            foreach (XmlElement type in Load("TYPE").DocumentElement.SelectNodes("TYPE"))
            {
                XmlNode name = type.SelectSingleNode("TYPENAME");
                if (name != null && name.InnerText.Trim() == TypeName)
                {
                    return type;
                }
            }
            return null;
        }

        // The key field of a type: the PRIMARYKEY of its TYPE record, else <TYPE>ID.
        public string GetKeyName(string TypeName)
        {
            XmlElement type = FindType(TypeName);
            XmlNode key = type == null ? null : type.SelectSingleNode("PRIMARYKEY");
            return key != null && key.InnerText.Trim().Length > 0 ? key.InnerText.Trim() : TypeName + "ID";
        }

        // The related type of a relationship named RelationshipName (RELATIONSHIPS.xml), or null.
        public string GetRelatedType(string RelationshipName, bool Parent)
        {
            XmlDocument directory = Load("RELATIONSHIPS");
            foreach (XmlElement relationship in directory.DocumentElement.SelectNodes("RELATIONSHIP"))
            {
                if (relationship.GetAttribute("NAME") == RelationshipName)
                {
                    string value = relationship.GetAttribute(Parent ? "FROM" : "OBJECT");
                    return value.Length == 0 ? null : value;
                }
            }
            return null;
        }
    }
}
