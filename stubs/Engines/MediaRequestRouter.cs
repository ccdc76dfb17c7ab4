// Stand-in for the media request router (the queue to the media processor): records each request as a
// MEDIAREQUEST record of the tenant's entity store.
using System.Security;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza
{
    public class MediaRequestRouter
    {
        private string m_TenantName;
        private string m_SolutionName;

        public MediaRequestRouter(string TenantName, string UserID, string SessionID, string Language, string SolutionName)
        {
            m_TenantName = TenantName;
            m_SolutionName = SolutionName;
        }

        public string SendRequestToMediaProcessor(string RequestXML, string RequestType, string Priority, string ExtraInformation)
        {
            EntityStore store = new EntityStore(m_TenantName);
            lock (EntityStore.Lock)
            {
                XmlDocument records = store.Load("MEDIAREQUEST");
                XmlElement record = records.CreateElement("MEDIAREQUEST");
                record.InnerXml = "<MEDIAREQUESTID>" + store.NewID("MEDIAREQUEST", records) + "</MEDIAREQUESTID><SOLUTION>" + SecurityElement.Escape(m_SolutionName)
                                  + "</SOLUTION><REQUESTTYPE>" + SecurityElement.Escape(RequestType) + "</REQUESTTYPE><REQUEST>" + SecurityElement.Escape(RequestXML)
                                  + "</REQUEST><EXTRAINFORMATION>" + SecurityElement.Escape(ExtraInformation ?? "") + "</EXTRAINFORMATION>";
                records.DocumentElement.AppendChild(record);
                store.Save("MEDIAREQUEST", records);
            }
            return null;
        }
    }
}
