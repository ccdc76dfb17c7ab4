using System.Xml;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.StrategicPlannerFacade;

namespace Welbeza.Solutions.Facade.MessageBoardFacade
{
    /// <summary>
    /// Message board topics, kept as TOPIC records in the tenant's entity store.
    /// </summary>
    public class Topic : BaseFacade
    {
        public Topic(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// Creates the topic described by TopicXML (&lt;TOPIC&gt;...&lt;/TOPIC&gt;). Returns null and hands the
        /// topic back with its new TOPICID and TOPICSTATUS OPEN; returns error XML when TopicXML is no topic.
        /// </summary>
        public string CreateTopic(ref string TopicXML)
        {
            XmlDocument topicDocument = new XmlDocument();
            topicDocument.LoadXml(TopicXML);
            XmlElement topic = topicDocument.DocumentElement;
            if (topic.LocalName != "TOPIC" || topic.SelectSingleNode("TOPICTITLE") == null)
            {
                ALErrorCommon error = new ALErrorCommon();
                error.AppendError("ERR_TOPIC_TITLE_MISSING", GetType().ToString(), "CreateTopic");
                return error.ErrorCollectionXML;
            }
            if (topic.SelectSingleNode("TOPICSTATUS") == null)
            {
                topic.AppendChild(topicDocument.CreateElement("TOPICSTATUS")).InnerText = "OPEN";
            }
            string topicID = StoreRecords.Create(TenantName, topic);
            XmlElement key = topicDocument.CreateElement("TOPICID");
            key.InnerText = topicID;
            topic.PrependChild(key);
            TopicXML = topicDocument.OuterXml;
            return null;
        }
    }
}
