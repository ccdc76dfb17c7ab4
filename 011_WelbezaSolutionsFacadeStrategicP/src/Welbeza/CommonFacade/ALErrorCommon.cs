/*
 * Accumulates error entries in one buffer and hands them back wrapped in a single ERRORCOLLECTION
 * element. Callers append errors as they occur and read ErrorCollectionXML once at the end. Every
 * value is XML-escaped before it is written, so a code or message holding < or & still leaves
 * well-formed markup.
 */
using System.Security;
using System.Text;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Collects errors and hands them back as the error collection XML that the facades return:
    /// &lt;ERRORCOLLECTION&gt;&lt;ERROR&gt;&lt;CODE/&gt;&lt;SOURCE/&gt;&lt;METHOD/&gt;...&lt;/ERROR&gt;&lt;/ERRORCOLLECTION&gt;.
    /// </summary>
    public class ALErrorCommon
    {
        /// <summary>
        /// Holds only the ERROR elements. The ERRORCOLLECTION wrapper is added on each read, and
        /// nothing ever clears the buffer.
        /// </summary>
        private StringBuilder m_Errors = new StringBuilder();

        public ALErrorCommon()
        {
        }

        public void AppendError(string ErrorCode, string Source, string MethodName)
        {
            AppendError(ErrorCode, Source, MethodName, null, null);
        }

        public void AppendError(string ErrorCode, string Source, string MethodName, string Description, string Details)
        {
            m_Errors.Append("<ERROR>");
            m_Errors.AppendFormat("<CODE>{0}</CODE>", SecurityElement.Escape(ErrorCode));
            m_Errors.AppendFormat("<SOURCE>{0}</SOURCE>", SecurityElement.Escape(Source));
            m_Errors.AppendFormat("<METHOD>{0}</METHOD>", SecurityElement.Escape(MethodName));
            // DESCRIPTION and DETAILS are left out only for null; an empty string still writes an
            // empty element.
            if (Description != null)
            {
                m_Errors.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", SecurityElement.Escape(Description));
            }
            if (Details != null)
            {
                m_Errors.AppendFormat("<DETAILS>{0}</DETAILS>", SecurityElement.Escape(Details));
            }
            m_Errors.Append("</ERROR>");
        }

        /// <summary>
        /// The errors appended so far, or null when there are none.
        /// </summary>
        public string ErrorCollectionXML
        {
            get
            {
                return m_Errors.Length == 0 ? null : "<ERRORCOLLECTION>" + m_Errors.ToString() + "</ERRORCOLLECTION>";
            }
        }
    }
}
