using System;
using System.Xml;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.StrategicPlannerFacade;

namespace Welbeza.Solutions.Facade.NotificationFacade
{
    /// <summary>
    /// Hands notices to the notification queue: each notice becomes a NOTIFICATION record in the
    /// tenant's entity store (event, sender, solution, recipients XML, subject, message, time), from
    /// which the mail sender delivers it. No mail server is reached from here.
    /// </summary>
    public class NotificationFacadeClass : BaseFacade
    {
        public NotificationFacadeClass(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        SolutionName = "StrategicPlanner";
        }

        public NotificationFacadeClass(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName)
        {
        }

        /// <summary>
        /// Queues the notice of EventName for the recipients in RecipientsXML. Returns null when queued.
        /// </summary>
        public string SendNotification(string RecipientsXML, string SubjectXML, string MessageXML, string EventName)
        {
            if (string.IsNullOrEmpty(EventName))
            {
                ALErrorCommon error = new ALErrorCommon();
                error.AppendError("ERR_NOTIFICATION_EVENT_MISSING", GetType().ToString(), "SendNotification");
                return error.ErrorCollectionXML;
            }
            StoreRecords.Create(TenantName, "NOTIFICATION",
                                "EVENT", EventName,
                                "SENDER", UserID,
                                "SOLUTIONNAME", SolutionName,
                                "RECIPIENTS", RecipientsXML,
                                "SUBJECT", SubjectXML,
                                "MESSAGE", MessageXML,
                                "CREATEDON", DateTime.Now.ToString("s"));
            return null;
        }

        /// <summary>
        /// Queues a notice built by NotificationHelper (&lt;NOTIFICATION&gt; XML). Returns null when queued.
        /// </summary>
        public string StampNotification(string NotificationXML)
        {
            XmlDocument notification = new XmlDocument();
            notification.LoadXml(NotificationXML);
            XmlNode subject = notification.DocumentElement.SelectSingleNode("SUBJECT");
            XmlNode message = notification.DocumentElement.SelectSingleNode("MESSAGE");
            XmlNode recipients = notification.DocumentElement.SelectSingleNode("CHANNELS");
            StoreRecords.Create(TenantName, "NOTIFICATION",
                                "EVENT", notification.DocumentElement.GetAttribute("TEMPLATEID"),
                                "SENDER", UserID,
                                "SOLUTIONNAME", SolutionName,
                                "RECIPIENTS", recipients == null ? "" : recipients.OuterXml,
                                "SUBJECT", subject == null ? "" : subject.InnerXml,
                                "MESSAGE", message == null ? "" : message.InnerXml,
                                "CREATEDON", DateTime.Now.ToString("s"));
            return null;
        }
    }
}
