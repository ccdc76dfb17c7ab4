// Stand-in for the plug-in host: it runs the plug-ins it knows in process. Known plug-in: MergePlugin.dll,
// which merges the PDF files of INPUTXML/SOURCEFILECOLLECTION/SOURCEFILE/PATH, in order, into
// INPUTXML/DESTINATIONFILEPATH (PDFsharp). Any other plug-in name is an error.
using System;
using System.IO;
using System.Security;
using System.Xml;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Welbeza.Services.Plugins.PluginManger
{
    public class MangerPlugns
    {
        public MangerPlugns(ulong UserID, ulong SessionID, string Language, string TenantName, bool UseMediaServer)
        {
        }

        public string InvokePlugin(string PluginName, string WorkingFolder, ref string InputXML, out string OutputXML, bool Synchronous, out string PluginMessage)
        {
            OutputXML = null;
            PluginMessage = null;
            if (!string.Equals(PluginName, "MergePlugin.dll", StringComparison.OrdinalIgnoreCase))
            {
                return PrepareError("PLUGINMANAGER_PLUGIN_NOT_FOUND", PluginName);
            }
            try
            {
                XmlDocument input = new XmlDocument();
                input.LoadXml(InputXML);
                string destination = input.SelectSingleNode("INPUTXML/DESTINATIONFILEPATH").InnerText.Trim();
                using (PdfDocument merged = new PdfDocument())
                {
                    foreach (XmlNode source in input.SelectNodes("INPUTXML/SOURCEFILECOLLECTION/SOURCEFILE/PATH"))
                    {
                        using (PdfDocument document = PdfReader.Open(source.InnerText.Trim(), PdfDocumentOpenMode.Import))
                        {
                            foreach (PdfPage page in document.Pages)
                            {
                                merged.AddPage(page);
                            }
                        }
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    merged.Save(destination);
                }
                OutputXML = "<OUTPUTXML><DESTINATIONFILEPATH>" + SecurityElement.Escape(destination) + "</DESTINATIONFILEPATH></OUTPUTXML>";
                return null;
            }
            catch (Exception exception)
            {
                return PrepareError("PLUGINMANAGER_MERGEPLUGIN_FAILED", exception.Message);
            }
        }

        private static string PrepareError(string ErrorCode, string Message)
        {
            return "<ERRORCOLLECTION><ERROR><ERRORCODE>" + ErrorCode + "</ERRORCODE><MESSAGE>" + SecurityElement.Escape(Message) + "</MESSAGE></ERROR></ERRORCOLLECTION>";
        }
    }
}
