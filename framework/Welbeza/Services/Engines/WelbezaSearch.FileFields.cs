// File fields in search results (part 004's catalog job selects the ACTUALFILE field of an asset rendition and
// reads the rendition's FILESYSTEM/FILE back). The object manager keeps a record's file fields the way the program
// sends them, in the record's FILESYSTEM element: FILESYSTEM/FILE or FILESYSTEM/BINDER, each naming its field in
// FIELDNAME. A file field named in a SELECTLIST comes back the same way, in a FILESYSTEM element of the result record.
// Named with FileRequired='YES', the caller asks for the file itself: its FILE (or each FILE of its BINDER) comes back as
// a file to write (Operation='CREATE' on the stored PATH), so that a record written with it gets a copy of its own.
using System.Xml;

namespace Welbeza.Services.Engines
{
    public partial class WelbezaSearch
    {
        private static void AppendFileFields(XmlElement Output, XmlElement Record, XmlNodeList Expressions)
        {
            XmlElement fileSystem = (XmlElement)Output.SelectSingleNode("FILESYSTEM");
            if (fileSystem != null)
            {
                // The whole FILESYSTEM was selected already.
                return;
            }
            foreach (XmlElement expression in Expressions)
            {
                string fieldName = GetText(expression, "FIELDNAME");
                foreach (XmlElement file in Record.SelectNodes("FILESYSTEM/*"))
                {
                    if (string.IsNullOrEmpty(fieldName) || GetText(file, "FIELDNAME") != fieldName)
                    {
                        continue;
                    }
                    if (fileSystem == null)
                    {
                        fileSystem = Output.OwnerDocument.CreateElement("FILESYSTEM");
                        Output.AppendChild(fileSystem);
                    }
                    XmlElement answered = (XmlElement)fileSystem.AppendChild(Output.OwnerDocument.ImportNode(file, true));
                    if (string.Equals(((XmlElement)expression.SelectSingleNode("FIELDNAME")).GetAttribute("FileRequired"), "YES", System.StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (XmlElement required in answered.SelectNodes("self::FILE | FILE"))
                        {
                            required.SetAttribute("Operation", "CREATE");
                        }
                    }
                }
            }
        }
    }
}
