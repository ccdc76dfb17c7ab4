/*
 * Writes a minimal .xlsx package without an Office library. Each sheet's XML is streamed into its
 * own in-memory buffer through an XmlWriter, under a key such as sheet1. The calls for a sheet
 * must come in order: AddSheet, then StartWritingColumns with CreateColumnWidth and
 * EndWritingColumns, then StartWritingSheetData with AddDataRow and EndWritingSheetData, because
 * the worksheet schema places cols before sheetData. CloseSpreadsheet then zips the buffers
 * together with the workbook, relationships, content types and a fixed three-entry style sheet.
 * Style indices 1 (bold) and 2 (right-aligned) are shared between the rows written here and
 * styles.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    /// <summary>
    /// Writes an .xlsx workbook row by row: CreateSpreadsheet, AddSheet, the column widths, the sheet
    /// data rows, then CloseSpreadsheet, which packs the parts into the file. Cell values arrive already
    /// formatted and are written as inline strings; header rows are bold, and cells of a DATETIME,
    /// FLOAT, NUMBER or CURRENCY column are right-aligned.
    /// </summary>
    public class SpreadSheetBaseClass
    {
        private const string MainNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string RelationshipNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        private string m_FilePath;
        private List<string> m_SheetNames = new List<string>();
        /// <summary>
        /// Both dictionaries are keyed by sheet key. The buffers hold each sheet's XML until
        /// CloseSpreadsheet copies it into the package.
        /// </summary>
        private Dictionary<string, MemoryStream> m_SheetStreams = new Dictionary<string, MemoryStream>();
        private Dictionary<string, XmlWriter> m_SheetWriters = new Dictionary<string, XmlWriter>();
        /// <summary>
        /// The last row number written per sheet, so that row references run 1, 2, 3 and so on
        /// without the caller counting.
        /// </summary>
        private Dictionary<string, int> m_RowCounts = new Dictionary<string, int>();

        public bool CreateSpreadsheet(string FilePath)
        {
            // The empty file made here is replaced by CloseSpreadsheet, which opens the path with
            // FileMode.Create. The method returns true or throws.
            m_FilePath = FilePath;
            // The file is created here, so a folder that can't be written fails now.
            using (FileStream stream = File.Create(FilePath))
            {
            }
            return true;
        }

        /// <summary>
        /// Adds a worksheet and returns the key that the later calls take.
        /// </summary>
        public string AddSheet(string SheetName)
        {
            // The key is derived from the sheet count, so the first sheet is sheet1 and the second
            // sheet2. CloseSpreadsheet rebuilds the keys the same way from the index, and sheets
            // are never removed, so the two always match. Sheet names may repeat, because the keys
            // stay unique.
            string SheetKey = "sheet" + (m_SheetNames.Count + 1);
            MemoryStream stream = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            // UTF-8 without a byte order mark. WriteStartDocument(true) adds standalone="yes".
            settings.Encoding = new UTF8Encoding(false);
            XmlWriter writer = XmlWriter.Create(stream, settings);

            writer.WriteStartDocument(true);
            // The worksheet root stays open until EndWritingSheetData closes it.
            writer.WriteStartElement("worksheet", MainNamespace);

            m_SheetNames.Add(SheetName);
            m_SheetStreams.Add(SheetKey, stream);
            m_SheetWriters.Add(SheetKey, writer);
            m_RowCounts.Add(SheetKey, 0);
            return SheetKey;
        }

        public void StartWritingColumns(string SheetKey)
        {
            m_SheetWriters[SheetKey].WriteStartElement("cols", MainNamespace);
        }

        /// <summary>
        /// Sets the width of the columns Min..Max (0-based); an empty width gives the default of 20.
        /// </summary>
        public void CreateColumnWidth(string SheetKey, string DataType, uint Min, uint Max, string Width)
        {
            XmlWriter writer = m_SheetWriters[SheetKey];
            writer.WriteStartElement("col", MainNamespace);
            // Callers pass 0-based columns and the file wants 1-based ones: Min 0 and Max 2 become
            // min="1" max="3", which is columns A to C.
            writer.WriteAttributeString("min", (Min + 1).ToString());
            writer.WriteAttributeString("max", (Max + 1).ToString());
            // A non-empty width is written exactly as given, so it must already be a number the
            // format accepts.
            writer.WriteAttributeString("width", String.IsNullOrEmpty(Width) ? "20" : Width);
            writer.WriteAttributeString("customWidth", "1");
            // Style 2 is the right-aligned cell format in styles.xml. It gives the whole column's
            // empty cells the same alignment as its filled ones.
            if (IsRightAligned(DataType))
                writer.WriteAttributeString("style", "2");
            writer.WriteEndElement();
        }

        public void EndWritingColumns(string SheetKey)
        {
            m_SheetWriters[SheetKey].WriteEndElement();
        }

        public void StartWritingSheetData(string SheetKey)
        {
            m_SheetWriters[SheetKey].WriteStartElement("sheetData", MainNamespace);
        }

        public void EndWritingSheetData(string SheetKey)
        {
            // Closes sheetData and then worksheet. Flush pushes the buffered XML into the memory
            // stream, and no further rows can be added to this sheet.
            XmlWriter writer = m_SheetWriters[SheetKey];
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
        }

        /// <summary>
        /// Writes one row; an empty list writes a blank row.
        /// </summary>
        public void AddDataRow(string SheetKey, List<string> Cells, bool IsHeader)
        {
            AddDataRow(SheetKey, Cells, IsHeader, null);
        }

        /// <summary>
        /// Writes one row; ColumnDatatypes gives the data type of a cell by its column index.
        /// </summary>
        public void AddDataRow(string SheetKey, List<string> Cells, bool IsHeader, Dictionary<int, string> ColumnDatatypes)
        {
            XmlWriter writer = m_SheetWriters[SheetKey];
            // Every call uses a new row number, even for an empty list, which is how a blank row
            // is written.
            int RowNumber = m_RowCounts[SheetKey] + 1;
            string DataType;
            m_RowCounts[SheetKey] = RowNumber;

            writer.WriteStartElement("row", MainNamespace);
            writer.WriteAttributeString("r", RowNumber.ToString());
            for (int index = 0; index < Cells.Count; index++)
            {
                DataType = null;
                if (ColumnDatatypes != null)
                    ColumnDatatypes.TryGetValue(index, out DataType);

                writer.WriteStartElement("c", MainNamespace);
                // The cell reference combines letters and row number: index 27 on row 3 gives AB3.
                writer.WriteAttributeString("r", GetColumnName(index) + RowNumber);
                // Every value, numbers and dates included, is stored as inline text. This is why
                // values must arrive already formatted.
                writer.WriteAttributeString("t", "inlineStr");
                // Header cells always get the bold style 1, even in a right-aligned column.
                if (IsHeader)
                    writer.WriteAttributeString("s", "1");
                else if (IsRightAligned(DataType))
                    writer.WriteAttributeString("s", "2");
                writer.WriteStartElement("is", MainNamespace);
                writer.WriteStartElement("t", MainNamespace);
                // xml:space="preserve" keeps leading and trailing spaces of the value.
                writer.WriteAttributeString("xml", "space", null, "preserve");
                // WriteString escapes characters such as ampersands and angle brackets, and a null
                // cell becomes empty.
                writer.WriteString(Cells[index] ?? "");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Packs the workbook, its sheets, styles and relationships into the file.
        /// </summary>
        public void CloseSpreadsheet()
        {
            // Every part of the package is written into this one archive. The worksheets go first,
            // while the content types and relationships that list them are still being built.
            using (FileStream file = new FileStream(m_FilePath, FileMode.Create, FileAccess.Write))
            using (ZipArchive archive = new ZipArchive(file, ZipArchiveMode.Create))
            {
                StringBuilder ContentTypes = new StringBuilder();
                StringBuilder WorkbookRels = new StringBuilder();
                StringBuilder Sheets = new StringBuilder();

                ContentTypes.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">");
                ContentTypes.Append("<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>");
                ContentTypes.Append("<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>");
                ContentTypes.Append("<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/>");

                WorkbookRels.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");

                for (int index = 0; index < m_SheetNames.Count; index++)
                {
                    string SheetKey = "sheet" + (index + 1);
                    XmlWriter writer = m_SheetWriters[SheetKey];
                    // Closing writes out anything still buffered. MemoryStream.ToArray returns the
                    // bytes even when the stream itself is closed.
                    if (writer.WriteState != WriteState.Closed)
                        writer.Close();

                    WriteEntry(archive, "xl/worksheets/" + SheetKey + ".xml", m_SheetStreams[SheetKey].ToArray());
                    ContentTypes.Append("<Override PartName=\"/xl/worksheets/" + SheetKey + ".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>");
                    // Sheets take the relationship IDs rId1 to rIdN, and styles take the next one.
                    // With two sheets, the styles relationship is rId3.
                    WorkbookRels.Append("<Relationship Id=\"rId" + (index + 1) + "\" Type=\"" + RelationshipNamespace + "/worksheet\" Target=\"worksheets/" + SheetKey + ".xml\"/>");
                    // Sheet names go into an attribute, so they are escaped. sheetId and r:id
                    // follow the index, which keeps the workbook order the same as the AddSheet
                    // order.
                    Sheets.Append("<sheet name=\"" + EscapeAttribute(m_SheetNames[index]) + "\" sheetId=\"" + (index + 1) + "\" r:id=\"rId" + (index + 1) + "\"/>");
                }
                WorkbookRels.Append("<Relationship Id=\"rId" + (m_SheetNames.Count + 1) + "\" Type=\"" + RelationshipNamespace + "/styles\" Target=\"styles.xml\"/>");
                WorkbookRels.Append("</Relationships>");
                ContentTypes.Append("</Types>");

                WriteEntry(archive, "[Content_Types].xml", Encoding.UTF8.GetBytes(ContentTypes.ToString()));
                WriteEntry(archive, "_rels/.rels", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"" + RelationshipNamespace + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>"));
                WriteEntry(archive, "xl/workbook.xml", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><workbook xmlns=\"" + MainNamespace + "\" xmlns:r=\"" + RelationshipNamespace + "\"><sheets>" + Sheets + "</sheets></workbook>"));
                WriteEntry(archive, "xl/_rels/workbook.xml.rels", Encoding.UTF8.GetBytes(WorkbookRels.ToString()));
                // The cellXfs order fixes the style indices used by the cells: 0 is plain, 1 is
                // the bold font and 2 is right-aligned.
                WriteEntry(archive, "xl/styles.xml", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><styleSheet xmlns=\"" + MainNamespace + "\">"
                    + "<fonts count=\"2\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font><font><b/><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts>"
                    + "<fills count=\"2\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills>"
                    + "<borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders>"
                    + "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>"
                    + "<cellXfs count=\"3\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/><xf numFmtId=\"0\" fontId=\"1\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyFont=\"1\"/>"
                    + "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyAlignment=\"1\"><alignment horizontal=\"right\"/></xf></cellXfs>"
                    + "</styleSheet>"));
            }
        }

        private static void WriteEntry(ZipArchive Archive, string EntryName, byte[] Content)
        {
            // Each call creates a new entry. Writing the same entry name twice would leave two
            // entries in the archive.
            ZipArchiveEntry entry = Archive.CreateEntry(EntryName);
            using (Stream stream = entry.Open())
            {
                stream.Write(Content, 0, Content.Length);
            }
        }

        private static bool IsRightAligned(string DataType)
        {
            if (String.IsNullOrEmpty(DataType))
                return false;
            // The data type match ignores case, so "Number" and "NUMBER" are both right-aligned.
            switch (DataType.ToUpper())
            {
                case "DATETIME":
                case "FLOAT":
                case "NUMBER":
                case "CURRENCY":
                    return true;
                default:
                    return false;
            }
        }

        // 0 -> A, 25 -> Z, 26 -> AA
        private static string GetColumnName(int Index)
        {
            // A 0-based index is turned into letters with no zero digit, so every letter stands
            // for 1 to 26. For index 27: Index becomes 28, the remainder 27 % 26 = 1 gives B,
            // Index becomes 27 / 26 = 1, the remainder 0 gives A, and the result is AB.
            string Name = "";
            Index++;
            while (Index > 0)
            {
                int Remainder = (Index - 1) % 26;
                Name = (char)('A' + Remainder) + Name;
                Index = (Index - 1) / 26;
            }
            return Name;
        }

        private static string EscapeAttribute(string Value)
        {
            // The ampersand is replaced first, so the entities added by the later replacements are
            // not escaped a second time.
            return Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }
}
