using System;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// Writes entity XML of the code's own form (&lt;TOPIC&gt;&lt;FIELD&gt;value&lt;/FIELD&gt;&lt;REL TYPE='Relation'&gt;id&lt;/REL&gt;&lt;/TOPIC&gt;)
    /// into the tenant's entity store as a new record, for the facades that keep records themselves.
    /// </summary>
    internal static class StoreRecords
    {
        /// <summary>
        /// Adds EntityXML as a new record of its root element's type and returns the new ID.
        /// </summary>
        public static string Create(string TenantName, XmlElement Entity)
        {
            string entityType = Entity.LocalName;
            EntityStore store = new EntityStore(TenantName);
            lock (EntityStore.Lock)
            {
                XmlDocument records = store.Load(entityType);
                string newID = store.NewID(entityType, records);
                XmlElement record = records.CreateElement(entityType);
                XmlElement key = records.CreateElement(entityType + "ID");
                key.InnerText = newID;
                record.AppendChild(key);
                foreach (XmlNode field in Entity.ChildNodes)
                {
                    if (field.NodeType != XmlNodeType.Element || field.LocalName == entityType + "ID")
                    {
                        continue;
                    }
                    XmlElement copy = (XmlElement)records.ImportNode(field, true);
                    if (string.Equals(copy.GetAttribute("TYPE"), "Relation", StringComparison.OrdinalIgnoreCase))
                    {
                        copy.SetAttribute("TYPE", "RELATION");
                    }
                    record.AppendChild(copy);
                }
                records.DocumentElement.AppendChild(record);
                store.Save(entityType, records);
                return newID;
            }
        }

        /// <summary>
        /// Adds a record of EntityType with the given field values (name, value, name, value ...); a value that is
        /// XML is kept as XML, any other as text.
        /// </summary>
        public static string Create(string TenantName, string EntityType, params string[] FieldsAndValues)
        {
            XmlDocument entityDocument = new XmlDocument();
            XmlElement entity = entityDocument.CreateElement(EntityType);
            for (int index = 0; index + 1 < FieldsAndValues.Length; index += 2)
            {
                XmlElement field = entityDocument.CreateElement(FieldsAndValues[index]);
                try
                {
                    field.InnerXml = FieldsAndValues[index + 1] ?? "";
                }
                catch (XmlException)
                {
                    field.InnerText = FieldsAndValues[index + 1];
                }
                entity.AppendChild(field);
            }
            return Create(TenantName, entity);
        }
    }
}
