using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Xml;

namespace Welbeza
{
    /// <summary>
    /// The errors of an engine call, gathered as
    /// &lt;ERRORCOLLECTION&gt;&lt;ERROR&gt;&lt;ERRORCODE/&gt;&lt;SOURCE/&gt;&lt;METHOD/&gt;&lt;MESSAGE/&gt;[&lt;PARAMETERS&gt;&lt;PARAMETER Name=""&gt;value&lt;/PARAMETER&gt;&lt;/PARAMETERS&gt;][&lt;INNERERROR&gt;error xml of the called engine&lt;/INNERERROR&gt;]&lt;/ERROR&gt;…&lt;/ERRORCOLLECTION&gt;.
    /// </summary>
    public partial class ALEngineError
    {
        private readonly StringBuilder m_Errors = new StringBuilder();

        /// <summary>Every error appended so far, as one ERRORCOLLECTION; null when none was appended.</summary>
        public string ErrorCollectionXML
        {
            get { return m_Errors.Length == 0 ? null : "<ERRORCOLLECTION>" + m_Errors + "</ERRORCOLLECTION>"; }
        }

        public void AppendError(string ErrorCode, string Source, string MethodName, Exception Exception)
        {
            AppendError(ErrorCode, Source, MethodName, Exception, null, null, null);
        }

        public void AppendError(string ErrorCode, string Source, string MethodName, Exception Exception, string InnerErrorXML)
        {
            AppendError(ErrorCode, Source, MethodName, Exception, null, null, InnerErrorXML);
        }

        /// <summary>
        /// Appends an error: its code, where it happened, the exception message (if any), the
        /// parameters of the message and the error XML that a called engine returned (kept as XML
        /// when it is well-formed, else as text).
        /// </summary>
        public void AppendError(string ErrorCode, string Source, string MethodName, Exception Exception, StringDictionary Parameters, string AdditionalInformation, string InnerErrorXML)
        {
            m_Errors.Append("<ERROR>");
            m_Errors.Append(Element("ERRORCODE", ErrorCode));
            m_Errors.Append(Element("SOURCE", Source));
            m_Errors.Append(Element("METHOD", MethodName));
            m_Errors.Append(Element("MESSAGE", Exception == null ? AdditionalInformation : Exception.Message));
            if (Parameters != null && Parameters.Count > 0)
            {
                m_Errors.Append("<PARAMETERS>");
                foreach (DictionaryEntry parameter in Parameters)
                {
                    m_Errors.AppendFormat("<PARAMETER Name=\"{0}\">{1}</PARAMETER>", ALSpecialCharHandling.TrimAndReplaceSpecialChars((string)parameter.Key),
                                          ALSpecialCharHandling.TrimAndReplaceSpecialChars((string)parameter.Value));
                }
                m_Errors.Append("</PARAMETERS>");
            }
            if (!string.IsNullOrEmpty(InnerErrorXML))
            {
                m_Errors.Append("<INNERERROR>").Append(IsWellFormed(InnerErrorXML) ? InnerErrorXML : ALSpecialCharHandling.TrimAndReplaceSpecialChars(InnerErrorXML)).Append("</INNERERROR>");
            }
            m_Errors.Append("</ERROR>");
        }

        /// <summary>An ERRORCOLLECTION holding one error with the message text.</summary>
        public static string PrepareErrorXML(string ErrorMessage)
        {
            return "<ERRORCOLLECTION><ERROR>" + Element("ERRORCODE", null) + Element("MESSAGE", ErrorMessage) + "</ERROR></ERRORCOLLECTION>";
        }

        /// <summary>An ERRORCOLLECTION holding the exception: code EXCEPTION, its type, message and stack.</summary>
        public static string PrepareExceptionXML(Exception Exception)
        {
            if (Exception == null)
            {
                return PrepareErrorXML(null);
            }
            return "<ERRORCOLLECTION><ERROR>" + Element("ERRORCODE", "EXCEPTION") + Element("SOURCE", Exception.GetType().FullName)
                   + Element("METHOD", Exception.TargetSite == null ? null : Exception.TargetSite.Name) + Element("MESSAGE", Exception.Message)
                   + Element("STACKTRACE", Exception.StackTrace) + "</ERROR></ERRORCOLLECTION>";
        }

        private static string Element(string Name, string Value)
        {
            return "<" + Name + ">" + (Value == null ? string.Empty : ALSpecialCharHandling.TrimAndReplaceSpecialChars(Value)) + "</" + Name + ">";
        }

        private static bool IsWellFormed(string Xml)
        {
            try
            {
                new XmlDocument().LoadXml(Xml);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
