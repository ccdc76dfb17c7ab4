using System;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Xml;

namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    /// <summary>
    /// The base of every dashboard channel. The service fills the identity fields, the context and the
    /// request, then runs Execute on a worker thread and waits on the context.
    /// </summary>
    public abstract class ChannelBase
    {
        public enum ChannelRenditionMode
        {
            HTML,
            XML
        }

        public ChannelContextData MyContextData;
        public XmlNode ConfigurationNode;
        public XmlNode AdditionalInfoNode;
        public string ChannelID;
        public string DashboardID;
        public string PageID;
        public string UniqueID;
        public string ChannelType;
        public bool ChannelCanPersonalize;
        public ChannelRenditionMode ChannelRendition = ChannelRenditionMode.HTML;
        public StringBuilder ChannelOutputParams = new StringBuilder();
        private StringBuilder m_ErrorHTML = new StringBuilder();

        public string ChannelMessage { get; set; }

        /// <summary>
        /// Writes the channel's content into HTML.
        /// </summary>
        protected abstract void GenerateChannel(ref StringBuilder HTML);

        /// <summary>
        /// The run of one channel: pre hook, generation, post hook. The outputs go into the context's
        /// OutputData, and WaitForMe is set in every case, so the waiting service never hangs.
        /// </summary>
        public void Execute(object State)
        {
            StringBuilder HTML = new StringBuilder();
            try
            {
                if (MyContextData.PreExecutefunction != null)
                    MyContextData.PreExecutefunction(MyContextData);

                GenerateChannel(ref HTML);

                if (MyContextData.PostExecutefunction != null)
                    MyContextData.PostExecutefunction(MyContextData);
            }
            catch (Exception ex)
            {
                PrepareError(ex, null, "Execute");
            }
            finally
            {
                try
                {
                    lock (MyContextData.OutputData)
                    {
                        if (m_ErrorHTML.Length > 0)
                        {
                            MyContextData.OutputData["HTML"] = m_ErrorHTML.ToString();
                            MyContextData.OutputData["Error"] = m_ErrorHTML.ToString();
                        }
                        else
                        {
                            MyContextData.OutputData["HTML"] = HTML.ToString();
                        }
                        MyContextData.OutputData["ChannelMessage"] = ChannelMessage;
                        MyContextData.OutputData["ChannelOutputParams"] = ChannelOutputParams.ToString();
                    }
                }
                finally
                {
                    MyContextData.WaitForMe.Set();
                }
            }
        }

        /// <summary>
        /// Records an error of the channel: a trace entry and the error block that the channel shows in
        /// place of its content. It never rethrows.
        /// </summary>
        public void PrepareError(Exception ex, XmlNode ErrorDetailNode, string MethodName)
        {
            string Message = ex == null ? "" : ex.Message;

            Trace.TraceError("Channel " + ChannelID + " (" + ChannelType + "), " + MethodName + ": " + (ex == null ? "" : ex.ToString()));

            lock (m_ErrorHTML)
            {
                m_ErrorHTML.Append("<div class=\"ChannelError\" ChannelID=\"" + HttpUtility.HtmlAttributeEncode(ChannelID) + "\" Method=\"" + HttpUtility.HtmlAttributeEncode(MethodName) + "\">");
                m_ErrorHTML.Append(HttpUtility.HtmlEncode(Message));
                if (ErrorDetailNode != null)
                    m_ErrorHTML.Append(HttpUtility.HtmlEncode(ErrorDetailNode.InnerText));
                m_ErrorHTML.Append("</div>");
            }
        }
    }
}
