// Stands in for the media processor (the server that makes renditions and FLV video previews of media files),
// a device that is not here. It takes a job request as the process manager hands it over and records it: each
// request is written, as it came, to a file of its own in the queue folder (<sequence>.xml). No media is made.
using System;
using System.IO;
using System.Xml;

namespace Welbeza.Services.MediaProcessor
{
    public class MediaProcessorQueue
    {
        private static readonly object QueueLock = new object();
        private string m_QueueFolder;

        // QueueFolder ends with a separator.
        public MediaProcessorQueue(string QueueFolder)
        {
            m_QueueFolder = QueueFolder;
        }

        /// <summary>
        /// Records the job request; returns null, or error XML when the request is not XML.
        /// </summary>
        public string SubmitJob(string JobXML)
        {
            XmlDocument job = new XmlDocument();
            try
            {
                job.LoadXml(JobXML);
            }
            catch (XmlException ex)
            {
                return "<ERROR><ERRORCODE>MEDIAPROCESSOR_JOBINVALID</ERRORCODE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></ERROR>";
            }
            lock (QueueLock)
            {
                Directory.CreateDirectory(m_QueueFolder);
                int sequence = Directory.GetFiles(m_QueueFolder, "*.xml").Length + 1;
                job.Save(m_QueueFolder + sequence.ToString("D6") + ".xml");
            }
            return null;
        }
    }
}
