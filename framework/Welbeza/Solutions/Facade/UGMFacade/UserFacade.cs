/*
 * Applies one change document to a stored USER record and to the records linked to it. UpdateUser
 * parses the input and finds the user. Holding EntityStore.Lock, it walks the root's children:
 * plain fields go through SetField, while detach entries remove matching link elements and,
 * through DeleteOwnedRecord, delete facet records. Other relation entries go through
 * SaveRelatedRecord, which creates or updates a record of the related type, links it to the user
 * and writes its key back into the input document. Each related type is saved as it is processed,
 * and the USER records are saved once at the end. On success the caller's XML is replaced with the
 * input document carrying the new keys.
 */
using System;
using System.Xml;
using Welbeza.Services.Engines;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.UGMFacade
{
    /// <summary>
    /// User management: reads and changes USER records of the tenant's entity store.
    /// </summary>
    public partial class UserFacade : BaseFacade
    {
        public UserFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// Applies a USER change: &lt;USER&gt;&lt;USERID/&gt;…&lt;/USER&gt;. A plain child sets that field of the user.
        /// A child with TYPE="RELATION" names a relationship: with DISASSOCIATE="TRUE" its text is the
        /// ID of the related record to detach; otherwise each element inside it is a related record
        /// to create (and associate), or with MODIFIED="TRUE" and its key to update. New keys are
        /// written back into UserXML. Returns null on success, else error XML.
        /// </summary>
        public string UpdateUser(ref string UserXML)
        {
            XmlDocument InputDoc = new XmlDocument();
            EntityStore Store = new EntityStore(TenantName);
            XmlNode UserIDNode = null;
            XmlElement UserRecord = null;
            XmlDocument Users = null;

            try
            {
                InputDoc.LoadXml(UserXML);
                UserIDNode = InputDoc.DocumentElement.SelectSingleNode("USERID");
                // The root must be USER and USERID must be non-blank; otherwise an error is
                // returned without touching the store.
                if (InputDoc.DocumentElement.Name != "USER" || UserIDNode == null || UserIDNode.InnerText.Trim().Length == 0)
                {
                    return ALSolutionCommon.PrepareErrorXML("USERID is missing.");
                }
                // The lock spans loading, changing and saving, so other code locking the same
                // object cannot interleave between the read and the write of USER records.
                lock (EntityStore.Lock)
                {
                    Users = Store.Load("USER");
                    UserRecord = EntityStore.FindRecord(Users, "USER", UserIDNode.InnerText.Trim());
                    if (UserRecord == null)
                    {
                        return ALSolutionCommon.PrepareErrorXML("User " + UserIDNode.InnerText.Trim() + " not found.");
                    }
                    foreach (XmlNode Change in InputDoc.DocumentElement.ChildNodes)
                    {
                        XmlElement ChangeElement = Change as XmlElement;
                        // Text and comment nodes are skipped, and USERID is only the lookup key,
                        // so it is never written as a change.
                        if (ChangeElement == null || ChangeElement.Name == "USERID")
                        {
                            continue;
                        }
                        if (ChangeElement.GetAttribute("TYPE") != "RELATION")
                        {
                            // InnerXml is copied, so markup inside a value is kept; an existing
                            // field is replaced and a missing one is appended.
                            SetField(UserRecord, ChangeElement.Name, ChangeElement.InnerXml);
                        }
                        else if (ChangeElement.GetAttribute("DISASSOCIATE").ToUpper() == "TRUE")
                        {
                            // DISASSOCIATE is matched case-insensitively, but the ID comparison is
                            // exact after trimming; every link element with the relationship name
                            // and that text is removed.
                            foreach (XmlElement Related in UserRecord.SelectNodes(ChangeElement.Name))
                            {
                                if (Related.InnerText.Trim() == ChangeElement.InnerText.Trim())
                                {
                                    UserRecord.RemoveChild(Related);
                                    // The link's OBJECT attribute gives the related type, so only
                                    // links created by SaveRelatedRecord carry it.
                                    DeleteOwnedRecord(Store, Related.GetAttribute("OBJECT"), Related.InnerText.Trim());
                                }
                            }
                        }
                        else
                        {
                            // Each element child is one related record, and its element name is
                            // the record's type.
                            foreach (XmlNode RelatedNode in ChangeElement.ChildNodes)
                            {
                                if (RelatedNode is XmlElement)
                                {
                                    SaveRelatedRecord(Store, UserRecord, ChangeElement.Name, (XmlElement)RelatedNode);
                                }
                            }
                        }
                    }
                    // USER records are written once, after all changes; related records were
                    // already saved inside SaveRelatedRecord and DeleteOwnedRecord.
                    Store.Save("USER", Users);
                }
                // The caller's XML is replaced only on success, because SaveRelatedRecord inserted
                // the new keys into InputDoc.
                UserXML = InputDoc.OuterXml;
            }
            catch (Exception ex)
            {
                // Any exception becomes error XML, and UserXML is left as it was passed in.
                return ALSolutionCommon.PrepareErrorXML(ex.Message);
            }
            return null;
        }

        // Creates or updates the related record and links it to the user; its key goes back into Related.
        private void SaveRelatedRecord(EntityStore Store, XmlElement UserRecord, string RelationshipName, XmlElement Related)
        {
            string TypeName = Related.Name;
            string KeyName = Store.GetKeyName(TypeName);
            XmlDocument Records = Store.Load(TypeName);
            XmlNode KeyNode = Related.SelectSingleNode(KeyName);
            XmlElement Record = null;
            string ID = null;

            // A record is updated only when MODIFIED is true, a key element is present and a
            // record with that key exists; otherwise a new record is created.
            if (Related.GetAttribute("MODIFIED").ToUpper() == "TRUE" && KeyNode != null)
            {
                Record = EntityStore.FindRecord(Records, TypeName, KeyNode.InnerText.Trim());
            }
            if (Record == null)
            {
                // A new record gets a TypeName+"ID" field, and the user gets a link element with
                // TYPE RELATION and OBJECT set, which is the shape the detach branch matches.
                ID = Store.NewID(TypeName, Records);
                Record = Records.CreateElement(TypeName);
                SetField(Record, TypeName + "ID", ID);
                Records.DocumentElement.AppendChild(Record);
                XmlElement Link = UserRecord.OwnerDocument.CreateElement(RelationshipName);
                Link.SetAttribute("TYPE", "RELATION");
                Link.SetAttribute("OBJECT", TypeName);
                Link.InnerText = ID;
                UserRecord.AppendChild(Link);
            }
            else
            {
                ID = Record.SelectSingleNode(TypeName + "ID").InnerText.Trim();
            }
            foreach (XmlNode Field in Related.ChildNodes)
            {
                // Key and ID fields from the input are skipped, so input cannot overwrite a
                // record's identity.
                if (Field is XmlElement && Field.Name != KeyName && Field.Name != TypeName + "ID")
                {
                    SetField(Record, Field.Name, Field.InnerXml);
                }
            }
            // For type ADDRESS with key ADDRESSID and new ID 7, both the stored record and the
            // input element end up with ADDRESSID 7.
            SetField(Record, KeyName, ID);
            if (KeyNode == null)
            {
                KeyNode = Related.OwnerDocument.CreateElement(KeyName);
                // A missing key element is inserted as the first child of the input element.
                Related.InsertBefore(KeyNode, Related.FirstChild);
            }
            KeyNode.InnerText = ID;
            Store.Save(TypeName, Records);
        }

        // A detached facet record (its TYPE record has OBJECTTYPE FACET) belongs to the user alone and goes too.
        private static void DeleteOwnedRecord(EntityStore Store, string TypeName, string ID)
        {
            XmlNode TypeNode = Store.FindType(TypeName);
            XmlNode ObjectTypeNode = TypeNode == null ? null : TypeNode.SelectSingleNode("OBJECTTYPE");
            // The OBJECTTYPE text must be exactly FACET; for any other type, or an unknown type,
            // only the link is removed and the record stays.
            if (ObjectTypeNode == null || ObjectTypeNode.InnerText != "FACET")
            {
                return;
            }
            XmlDocument Records = Store.Load(TypeName);
            XmlElement Record = EntityStore.FindRecord(Records, TypeName, ID);
            // A record that is already gone is ignored, and the store is saved only when something
            // was removed.
            if (Record != null)
            {
                Records.DocumentElement.RemoveChild(Record);
                Store.Save(TypeName, Records);
            }
        }

        private static void SetField(XmlElement Record, string FieldName, string InnerXml)
        {
            // Only the first child with this name is changed; a new field is appended at the end
            // of the record.
            XmlNode Field = Record.SelectSingleNode(FieldName);
            if (Field == null)
            {
                Field = Record.OwnerDocument.CreateElement(FieldName);
                Record.AppendChild(Field);
            }
            Field.InnerXml = InnerXml;
        }
    }
}
