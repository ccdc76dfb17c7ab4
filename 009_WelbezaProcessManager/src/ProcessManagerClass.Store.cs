/*
 * Reads and writes entity records as XML: writes go through the object manager, and reads come
 * from a per-type cache of entity store documents. Every write or delete clears the cache, so any
 * later read reloads from the store. ReadEntity and AppendRelated call each other, so one read
 * builds a nested tree with one element per relation link. The write helpers return the object
 * manager's error string, or null on success. Dates move between DateTime and YEAR…SECOND child
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Xml;
using Welbeza.Framework;
using Welbeza.Services.Engines;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Reading and writing process records. Writes go to the object manager (ENTITY CREATEDATA / UPDATEDATA /
    /// DELETE), reads come from the entity store. A read is led by a template: its plain children name the
    /// fields, its children with Type='RELATION' the relations, read the same way. The related record's type
    /// is the link's OBJECT, else the store's RELATIONSHIPS.xml, else the template's &lt;TYPE&gt;ID child, else
    /// the part of the relation name after its last '_'. A relation that the record does not hold is looked
    /// up backwards (the records that hold it to this record: of the relationship's declared FROM type, else of the
    /// related type; a record of the declared FROM type holds its own). Without a template every
    /// field is read, the relations in OwnedRelations in full and the others as their IDs.
    /// </summary>
    public partial class ProcessManagerClass
    {
        /// <summary>
        /// Used only by a read without a template. A relation named here is read in full, and its
        /// record is also read with no template, so its own owned relations are expanded too. Any
        /// other relation is copied as its bare link element. Names are matched exactly,
        /// case-sensitively.
        /// </summary>
        private static readonly string[] OwnedRelations = { "PROCESS_ACTIVITY", "PROCESS_TRANSITION", "PROCESS_INFORMATION",
            "WORKFLOWPROCESS_WORKFLOWINFORMATION", "ACTIVITY_INFORMATION", "ACTIVITY_PERFORMERTYPE", "TRANSITIONRESTRICTIONSFORACTIVITY", "ACTIVITY_RESOURCEREQUEST", "SUBFLOWACTIVITY" };

        /// <summary>
        /// Holds one loaded document per entity type. It is null until the first read and is set
        /// back to null by every write and delete.
        /// </summary>
        private Dictionary<string, XmlDocument> m_ReadCache;

        private static string PrepareErrorXML(string ErrorCode, string Message)
        {
            // SecurityElement.Escape turns markup characters in the code and message into
            // entities, so any text keeps the ERROR XML well formed.
            return "<ERROR><ERRORCODE>" + SecurityElement.Escape(ErrorCode) + "</ERRORCODE><MESSAGE>" + SecurityElement.Escape(Message) + "</MESSAGE></ERROR>";
        }

        private OMInterface GetObjectManager()
        {
            // A new interface is built for every call, so no object manager state carries over
            // between calls.
            return new OMInterface(Convert.ToUInt64(this.UserID), this.CurrentLanguage, this.TenantName);
        }

        /// <summary>
        /// Sends entity XML to the object manager; on success EntityXML comes back with the new IDs.
        /// </summary>
        private string ExecuteEntityOperation(string Method, ref string EntityXML)
        {
            Operation operation = new Operation("ENTITY", Method);
            OperationQueue queue = new OperationQueue(true);
            string queueXML;
            string error;
            XmlDocument reply;

            operation.AddParameter("INPUTXML", EntityXML);
            queue.AddOperation(operation);
            queueXML = queue.Xml;
            error = GetObjectManager().Execute(ref queueXML);
            // The cache is cleared whether or not the call failed, so no read after a write
            // attempt uses records loaded before it.
            m_ReadCache = null;
            if (error != null)
            {
                return error;
            }
            reply = new XmlDocument();
            reply.LoadXml(queueXML);
            // Execute rewrites queueXML with the reply. The operation's INPUTXML parameter holds
            // the entity XML as returned. InnerXml is taken so the caller gets the entity elements
            // without the PARAM wrapper.
            EntityXML = reply.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']").InnerXml;
            return null;
        }

        private string DeleteEntity(string EntityType, string EntityID)
        {
            Operation operation = new Operation("ENTITY", "DELETE");
            OperationQueue queue = new OperationQueue(true);
            string queueXML;

            operation.AddParameter("ENTITYTYPENAME", EntityType);
            operation.AddParameter("ENTITYID", EntityID);
            queue.AddOperation(operation);
            queueXML = queue.Xml;
            // The cache is cleared before the delete runs, as for the other writes.
            m_ReadCache = null;
            return GetObjectManager().Execute(ref queueXML);
        }

        private XmlDocument LoadRecords(string EntityType)
        {
            XmlDocument records;
            if (m_ReadCache == null)
            {
                m_ReadCache = new Dictionary<string, XmlDocument>();
            }
            // Each type is loaded from the store at most once between writes, however many records
            // of it are read.
            if (!m_ReadCache.TryGetValue(EntityType, out records))
            {
                records = new EntityStore(this.TenantName).Load(EntityType);
                m_ReadCache[EntityType] = records;
            }
            return records;
        }

        private XmlElement FindStoredRecord(string EntityType, string ID)
        {
            // A null ID gives null without loading anything. The ID is trimmed, so " 12" and "12"
            // find the same record.
            return ID == null ? null : EntityStore.FindRecord(LoadRecords(EntityType), EntityType, ID.Trim());
        }

        private static bool IsRelation(XmlNode Node)
        {
            XmlElement element = Node as XmlElement;
            if (element == null)
            {
                return false;
            }
            // Both the attribute name and its value are compared ignoring case, so Type='Relation'
            // counts. Text and comment nodes are never relations.
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (string.Equals(attribute.Name, "TYPE", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(attribute.Value, "RELATION", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static string GetText(XmlNode Parent, string XPath)
        {
            XmlNode node = Parent == null ? null : Parent.SelectSingleNode(XPath);
            // Gives null when the parent or the node is missing. Otherwise the text is trimmed.
            return node == null ? null : node.InnerText.Trim();
        }

        // Sets (or adds) the plain child Name of Parent to Text.
        private static XmlElement SetText(XmlElement Parent, string Name, string Text)
        {
            // Name is used as an XPath, so only the first child with that name is set. The child
            // is returned so a caller can replace its contents, for example with date elements.
            XmlElement child = Parent.SelectSingleNode(Name) as XmlElement;
            if (child == null)
            {
                child = Parent.OwnerDocument.CreateElement(Name);
                Parent.AppendChild(child);
            }
            child.InnerText = Text ?? "";
            return child;
        }

        // The IDs that the record links through the relation RelationName.
        private static List<string> GetLinks(XmlElement Record, string RelationName)
        {
            List<string> ids = new List<string>();
            // Each child element named RelationName is one link. Blank links are dropped and
            // duplicates are kept.
            foreach (XmlNode link in Record.SelectNodes(RelationName))
            {
                if (link.InnerText.Trim().Length > 0)
                {
                    ids.Add(link.InnerText.Trim());
                }
            }
            return ids;
        }

        private string GuessRelatedType(XmlElement Link, string RelationName, XmlElement Template)
        {
            string type = Link == null ? "" : Link.GetAttribute("OBJECT");
            if (type.Length > 0)
            {
                return type;
            }
            type = new EntityStore(this.TenantName).GetRelatedType(RelationName, false);
            if (type != null)
            {
                return type;
            }
            if (Template != null)
            {
                // Uses the template's first plain child whose name ends in ID and is longer than
                // "ID". For example, ACTIVITYID gives ACTIVITY.
                foreach (XmlNode child in Template.ChildNodes)
                {
                    if (child is XmlElement && !IsRelation(child) && child.Name.EndsWith("ID") && child.Name.Length > 2)
                    {
                        return child.Name.Substring(0, child.Name.Length - 2);
                    }
                }
            }
            // For example, PROCESS_ACTIVITY gives ACTIVITY. A name with no '_' gives LastIndexOf
            // −1, plus 1 makes 0, so the whole name is returned.
            return RelationName.Substring(RelationName.LastIndexOf('_') + 1);
        }

        /// <summary>
        /// The record EntityType/ID as XML in Output's document, led by Template (null: every field). Null when
        /// the record is not in the store.
        /// </summary>
        private XmlElement ReadEntity(XmlDocument Output, string EntityType, string ID, XmlElement Template)
        {
            XmlElement record = FindStoredRecord(EntityType, ID);
            XmlElement result;
            bool allFields;

            if (record == null)
            {
                return null;
            }
            result = Output.CreateElement(EntityType);
            // Every field is copied when the template is null or has only relation children. So a
            // template holding just PROCESS_ACTIVITY still gets all plain fields, plus that
            // relation expanded.
            allFields = Template == null || !Template.ChildNodes.OfType<XmlElement>().Any(c => !IsRelation(c));
            // The ID element always comes first and is written from the trimmed argument. The
            // stored ID field is skipped below so it does not appear twice.
            SetText(result, EntityType + "ID", ID.Trim());
            foreach (XmlElement field in record.ChildNodes.OfType<XmlElement>())
            {
                if (field.Name == EntityType + "ID")
                {
                    continue;
                }
                // With a template, stored relations are skipped here and handled by the template
                // loop below. That way only the template's relations appear, in the template's
                // order.
                if (IsRelation(field))
                {
                    if (Template == null)
                    {
                        if (OwnedRelations.Contains(field.Name))
                        {
                            AppendRelated(result, field.Name, GuessRelatedType(field, field.Name, null), field.InnerText.Trim(), null);
                        }
                        else
                        {
                            result.AppendChild(Output.ImportNode(field, true));
                        }
                    }
                    continue;
                }
                // A plain field is kept when a template child has the same name.
                if (allFields || Template.SelectSingleNode(field.Name) != null)
                {
                    result.AppendChild(Output.ImportNode(field, true));
                }
            }
            if (Template != null)
            {
                foreach (XmlElement relation in Template.ChildNodes.OfType<XmlElement>().Where(c => IsRelation(c)))
                {
                    // Each stored link under the relation's name becomes one related element, read
                    // with the template's relation element as its template.
                    List<XmlElement> links = record.SelectNodes(relation.Name).OfType<XmlElement>().ToList();
                    if (links.Count > 0)
                    {
                        foreach (XmlElement link in links)
                        {
                            AppendRelated(result, relation.Name, GuessRelatedType(link, relation.Name, relation), link.InnerText.Trim(), relation);
                        }
                    }
                    else
                    {
                        // The holders are of the relationship's declared FROM type; a record of that type holds its own links.
                        string relatedType = new EntityStore(this.TenantName).GetRelatedType(relation.Name, true);
                        // The record itself is of the holder type, and it has no links of its own
                        // for this relation, so nothing is added.
                        if (relatedType == EntityType)
                        {
                            continue;
                        }
                        relatedType = relatedType ?? GuessRelatedType(null, relation.Name, relation);
                        // Scans every record of the holder type. Each one that links this record's
                        // trimmed ID is appended by its own ID. The holder type is cached, so
                        // repeated lookups load it only once.
                        foreach (XmlElement holder in LoadRecords(relatedType).DocumentElement.SelectNodes(relatedType).OfType<XmlElement>().ToList())
                        {
                            if (GetLinks(holder, relation.Name).Contains(ID.Trim()))
                            {
                                AppendRelated(result, relation.Name, relatedType, GetText(holder, relatedType + "ID"), relation);
                            }
                        }
                    }
                }
            }
            return result;
        }

        private void AppendRelated(XmlElement Holder, string RelationName, string RelatedType, string RelatedID, XmlElement Template)
        {
            XmlElement relation = Holder.OwnerDocument.CreateElement(RelationName);
            XmlElement related = ReadEntity(Holder.OwnerDocument, RelatedType, RelatedID, Template);

            // The TYPE attribute is set so the output can be read back by IsRelation like stored
            // data.
            relation.SetAttribute("TYPE", "RELATION");
            if (related != null)
            {
                relation.AppendChild(related);
            }
            else
            {
                // When the related record is not in the store, its bare ID is kept so the link is
                // not lost.
                relation.InnerText = RelatedID;
            }
            Holder.AppendChild(relation);
        }

        #region Dates

        private static string DateToXml(DateTime Value)
        {
            // InvariantCulture is used with no zero padding, so month 3 is written as 3, not 03.
            // Fractions of a second are dropped.
            return string.Format(CultureInfo.InvariantCulture,
                "<YEAR>{0}</YEAR><MONTH>{1}</MONTH><DAY>{2}</DAY><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND>",
                Value.Year, Value.Month, Value.Day, Value.Hour, Value.Minute, Value.Second);
        }

        private static bool TryReadDate(XmlNode DateNode, out DateTime Value)
        {
            Value = default(DateTime);
            // Returns false with default(DateTime), year 1, when there is no node, no YEAR, or a
            // blank YEAR. Callers test Year > 1 to mean "no date".
            if (DateNode == null || DateNode.SelectSingleNode("YEAR") == null || GetText(DateNode, "YEAR").Length == 0)
            {
                return false;
            }
            Value = ALCommon.XmlToDateTime(DateNode);
            return true;
        }

        #endregion
    }
}
