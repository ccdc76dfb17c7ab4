/*
 * Gathers the parts of one notification across separate calls and turns them into one XML string
 * only when GetNotificationXML is called. The constructor fixes user, session, language and
 * tenant. The setter methods only store or append to instance fields and always return null, so
 * they may come in any order before the final call. Template, sender, subject and message keep the
 * last value given, while channels and links accumulate.
 */
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Welbeza
{
    /// <summary>
    /// Builds the XML of one notice: template, sender, channels with recipients, subject, message
    /// and links. Subject and message are taken as XML when they start with '&lt;', else as text.
    /// Methods return null on success, error XML otherwise.
    /// </summary>
    public partial class NotificationHelper
    {
        private ulong m_UserID;
        private ulong m_SessionID;
        private string m_Language;
        private string m_TenantName;
        private string m_TemplateID;
        private string m_SenderID;
        private string m_Subject;
        private string m_Message;
        /// <summary>
        /// Channels keep the order in which they were added, and that is the order of their XML
        /// under CHANNELS.
        /// </summary>
        private List<EmailChannel> m_Channels = new List<EmailChannel>();
        /// <summary>
        /// Each link is escaped and formatted when it is added, then inserted verbatim at the end,
        /// so link order is call order.
        /// </summary>
        private StringBuilder m_Links = new StringBuilder();

        public NotificationHelper(ulong UserID, ulong SessionID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_SessionID = SessionID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        public string Init(string TemplateID, string SenderID)
        {
            m_TemplateID = TemplateID;
            m_SenderID = SenderID;
            return null;
        }

        public string AddChannel(EmailChannel Channel)
        {
            m_Channels.Add(Channel);
            return null;
        }

        public string AddSubject(string Subject)
        {
            m_Subject = Subject;
            return null;
        }

        public string AddMessage(string Message)
        {
            m_Message = Message;
            return null;
        }

        public string AddLink(string LinkName, string URL)
        {
            // Escape also turns a single quote into &apos;, which keeps a quote in the name from
            // ending the single-quoted NAME attribute.
            m_Links.AppendFormat("<LINK NAME='{0}'>{1}</LINK>", SecurityElement.Escape(LinkName), SecurityElement.Escape(URL));
            return null;
        }

        /// <summary>
        /// Hands back the notice XML; an error when no recipient was added.
        /// </summary>
        public string GetNotificationXML(ref string NotificationXML)
        {
            // Recipients are summed over all channels, so channels with no recipients pass as long
            // as another channel has one.
            int recipients = 0;
            StringBuilder notification = new StringBuilder();
            foreach (EmailChannel channel in m_Channels)
            {
                recipients += channel.RecipientCount;
            }
            if (recipients == 0)
            {
                // On this path NotificationXML keeps whatever value the caller passed in.
                return "<ERRORCOLLECTION><ERROR><CODE>ERR_NOTIFICATION_NO_RECIPIENT</CODE><SOURCE>Welbeza.NotificationHelper</SOURCE><METHOD>GetNotificationXML</METHOD></ERROR></ERRORCOLLECTION>";
            }
            // A null template, sender, language or tenant becomes an empty attribute; the numeric
            // IDs are digits and need no escaping.
            notification.AppendFormat("<NOTIFICATION TEMPLATEID='{0}' SENDER='{1}' USERID='{2}' SESSIONID='{3}' LANGUAGE='{4}' TENANTNAME='{5}'>",
                                      SecurityElement.Escape(m_TemplateID ?? ""), SecurityElement.Escape(m_SenderID ?? ""), m_UserID, m_SessionID,
                                      SecurityElement.Escape(m_Language ?? ""), SecurityElement.Escape(m_TenantName ?? ""));
            notification.Append("<CHANNELS>");
            foreach (EmailChannel channel in m_Channels)
            {
                notification.Append(channel.GetChannelXML());
            }
            notification.Append("</CHANNELS>");
            notification.AppendFormat("<SUBJECT>{0}</SUBJECT>", AsXml(m_Subject));
            notification.AppendFormat("<MESSAGE>{0}</MESSAGE>", AsXml(m_Message));
            // The StringBuilder is formatted through its text, the joined LINK elements; with no
            // links the LINKCOLLECTION is empty.
            notification.AppendFormat("<LINKCOLLECTION>{0}</LINKCOLLECTION>", m_Links);
            notification.Append("</NOTIFICATION>");
            NotificationXML = notification.ToString();
            return null;
        }

        private static string AsXml(string Value)
        {
            // Null and empty both give an empty SUBJECT or MESSAGE element.
            if (string.IsNullOrEmpty(Value))
            {
                return "";
            }
            // Leading whitespace is ignored for the check: '  <B>x</B>' goes in unchanged as XML,
            // 'Tom & Jerry' becomes 'Tom &amp; Jerry', and 'a < b' is escaped because its '<' is
            // not first.
            return Value.TrimStart().StartsWith("<") ? Value : SecurityElement.Escape(Value);
        }
    }
}
