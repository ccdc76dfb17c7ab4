using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Welbeza
{
    /// <summary>
    /// The e-mail channel of a notice: its priority, whether an acknowledgement is asked for, and
    /// the recipients (user IDs, each TO, CC or BCC).
    /// </summary>
    public partial class EmailChannel
    {
        private PriorityType m_Priority;
        private bool m_AcknowledgementRequired;
        private List<string> m_Recipients = new List<string>();

        public EmailChannel(PriorityType Priority, bool AcknowledgementRequired)
        {
            m_Priority = Priority;
            m_AcknowledgementRequired = AcknowledgementRequired;
        }

        /// <summary>
        /// Adds a recipient. RecipientType is TO, CC or BCC; IsGroup tells that RecipientID is a group.
        /// </summary>
        public void AddRecipient(string RecipientType, string RecipientID, bool IsGroup)
        {
            m_Recipients.Add(string.Format("<RECIPIENT TYPE='{0}' ISGROUP='{1}'>{2}</RECIPIENT>",
                                           SecurityElement.Escape(RecipientType), IsGroup ? "TRUE" : "FALSE", SecurityElement.Escape(RecipientID)));
        }

        internal int RecipientCount
        {
            get { return m_Recipients.Count; }
        }

        internal string GetChannelXML()
        {
            StringBuilder channel = new StringBuilder();
            channel.AppendFormat("<EMAIL PRIORITY='{0}' ACKNOWLEDGE='{1}'>", m_Priority, m_AcknowledgementRequired ? "TRUE" : "FALSE");
            foreach (string recipient in m_Recipients)
            {
                channel.Append(recipient);
            }
            channel.Append("</EMAIL>");
            return channel.ToString();
        }
    }
}
