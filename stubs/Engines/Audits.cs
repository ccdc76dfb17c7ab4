// Stand-in for the audits engine: records each audit entry as an AUDIT record of the tenant's entity
// store (AUDIT.xml) with its category, event and the audit XML.
using System.Security;
using System.Xml;

namespace Welbeza.Services.Engines.AuditsEngine
{
    public class Audits
    {
        private ulong m_UserID;
        private string m_TenantName;

        public Audits(ulong UserID, ulong SessionID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_TenantName = TenantName;
        }

        public string StampAudit(ref string AuditXML, bool IsXML, string Category, string EventName)
        {
            EntityStore store = new EntityStore(m_TenantName);
            lock (EntityStore.Lock)
            {
                XmlDocument records = store.Load("AUDIT");
                XmlElement record = records.CreateElement("AUDIT");
                string id = store.NewID("AUDIT", records);
                record.InnerXml = "<AUDITID>" + id + "</AUDITID><USERID>" + m_UserID + "</USERID><CATEGORY>" + SecurityElement.Escape(Category)
                                  + "</CATEGORY><EVENT>" + SecurityElement.Escape(EventName) + "</EVENT><DETAILS>"
                                  + (IsXML ? AuditXML : SecurityElement.Escape(AuditXML)) + "</DETAILS>";
                records.DocumentElement.AppendChild(record);
                store.Save("AUDIT", records);
            }
            return null;
        }
    }
}
