using System.Text;
using System.Xml;
using Welbeza.Services.Engines.MarketingWorkBenchEngine;

namespace Welbeza.Services.Engines.InfrastructureEngine
{
    /// <summary>
    /// The event system of the workbench, run synchronously: StampEvent records the event as an EVENTMESSAGE
    /// record of the tenant's entity store and hands it to the engine's own ProcessEvent, turning the sender's
    /// &lt;EVENT TYPE='T'&gt;&lt;ACTION&gt;A&lt;/ACTION&gt;...&lt;/EVENT&gt; into ProcessEvent(T, &lt;ACTIONLIST&gt;&lt;ACTION&gt;A&lt;/ACTION&gt;...&lt;/ACTIONLIST&gt;,
    /// &lt;EXTRAINFORMATION&gt;details&lt;/EXTRAINFORMATION&gt;): the handlers read the sender's details under EXTRAINFORMATION.
    /// </summary>
    public class EventMessageEngine
    {
        private ulong m_SessionID;
        private ulong m_UserID;
        private string m_Language;
        private string m_TenantName;

        public EventMessageEngine(ulong SessionID, ulong UserID, string Language, string TenantName)
        {
            m_SessionID = SessionID;
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        /// <summary>Returns null when the event was handled, else the error XML of ProcessEvent; EventMessageID names the record.</summary>
        public string StampEvent(string SolutionName, string EventName, string EventXML, string EventDetailsXML, ref string EventMessageID)
        {
            XmlDocument eventDocument = new XmlDocument();
            eventDocument.LoadXml(EventXML);
            StringBuilder actionList = new StringBuilder("<ACTIONLIST>");
            foreach (XmlNode action in eventDocument.DocumentElement.SelectNodes("ACTION"))
            {
                actionList.Append("<ACTION>" + System.Security.SecurityElement.Escape(action.InnerText.Trim()) + "</ACTION>");
            }
            actionList.Append("</ACTIONLIST>");

            EntityStore store = new EntityStore(m_TenantName);
            lock (EntityStore.Lock)
            {
                XmlDocument records = store.Load("EVENTMESSAGE");
                XmlElement record = records.CreateElement("EVENTMESSAGE");
                EventMessageID = store.NewID("EVENTMESSAGE", records);
                record.InnerXml = "<EVENTMESSAGEID>" + EventMessageID + "</EVENTMESSAGEID><SOLUTION>" + System.Security.SecurityElement.Escape(SolutionName)
                                  + "</SOLUTION><NAME>" + System.Security.SecurityElement.Escape(EventName) + "</NAME><EVENTTYPE>"
                                  + System.Security.SecurityElement.Escape(eventDocument.DocumentElement.GetAttribute("TYPE")) + "</EVENTTYPE>" + actionList;
                records.DocumentElement.AppendChild(record);
                store.Save("EVENTMESSAGE", records);
            }
            return new MarketingWorkBench(m_SessionID, m_UserID, m_Language, m_TenantName)
                .ProcessEvent(eventDocument.DocumentElement.GetAttribute("TYPE"), actionList.ToString(), "<EXTRAINFORMATION>" + EventDetailsXML + "</EXTRAINFORMATION>");
        }
    }
}
