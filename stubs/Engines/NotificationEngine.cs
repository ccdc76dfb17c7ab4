// Stand-in for the notification (mail) engine: instead of sending mail it records each notification
// it is given as a NOTIFICATION record of the tenant's entity store (NOTIFICATION.xml), the notification
// XML kept whole under <NOTIFICATIONXML>.
using System.Xml;

namespace Welbeza.Services.Engines.NotificationEngine
{
    public class NotificationEngine
    {
        private string m_TenantName;

        public NotificationEngine(ulong UserID, string Language, string TenantName)
        {
            m_TenantName = TenantName;
        }

        public NotificationEngine(ulong SessionID, ulong UserID, string Language, string TenantName)
            : this(UserID, Language, TenantName)
        {
        }

        public string StampNotification(string NotificationXML)
        {
            XmlDocument notification = new XmlDocument();
            try
            {
                notification.LoadXml(NotificationXML);
            }
            catch (XmlException exception)
            {
                return "<ERRORCOLLECTION><ERROR><ERRORCODE>NOTIFICATIONENGINE_INVALID_XML</ERRORCODE><MESSAGE>"
                       + System.Security.SecurityElement.Escape(exception.Message) + "</MESSAGE></ERROR></ERRORCOLLECTION>";
            }
            EntityStore store = new EntityStore(m_TenantName);
            lock (EntityStore.Lock)
            {
                XmlDocument records = store.Load("NOTIFICATION");
                XmlElement record = records.CreateElement("NOTIFICATION");
                XmlElement id = records.CreateElement("NOTIFICATIONID");
                id.InnerText = store.NewID("NOTIFICATION", records);
                XmlElement content = records.CreateElement("NOTIFICATIONXML");
                content.AppendChild(records.ImportNode(notification.DocumentElement, true));
                record.AppendChild(id);
                record.AppendChild(content);
                records.DocumentElement.AppendChild(record);
                store.Save("NOTIFICATION", records);
            }
            return null;
        }
    }
}
