// Stands in for the Crystal Reports runtime (CrystalDecisions.CrystalReports.Engine), which can't be had here.
// A ReportDocument keeps its parameter definitions (made on first use by name, as no .rpt file is loaded) with
// their current values, and its sections with their format. ExportToDisk writes the report's parameters and
// values to the file: a one-page PDF for PortableDocFormat, tab-separated text for the Excel formats, RTF for
// WordForWindows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        private readonly DataDefinition dataDefinition = new DataDefinition();
        private readonly ReportDefinition reportDefinition = new ReportDefinition();

        public DataDefinition DataDefinition
        {
            get { return dataDefinition; }
        }

        public ReportDefinition ReportDefinition
        {
            get { return reportDefinition; }
        }

        public void SetParameterValue(string name, object val)
        {
            ParameterValues values = new ParameterValues();
            values.Add(new ParameterDiscreteValue { Value = val });
            dataDefinition.ParameterFields[name].ApplyCurrentValues(values);
        }

        public void ExportToDisk(ExportFormatType formatType, string fileName)
        {
            List<string> lines = new List<string>();
            foreach (ParameterFieldDefinition field in dataDefinition.ParameterFields)
            {
                List<string> values = new List<string>();
                foreach (ParameterValue value in field.CurrentValues)
                {
                    ParameterDiscreteValue discrete = value as ParameterDiscreteValue;
                    values.Add(discrete == null || discrete.Value == null ? "" : discrete.Value.ToString());
                }
                lines.Add(field.Name + "\t" + string.Join(", ", values));
            }

            switch (formatType)
            {
                case ExportFormatType.PortableDocFormat:
                    File.WriteAllBytes(fileName, WritePdf(lines));
                    break;
                case ExportFormatType.WordForWindows:
                    StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi ");
                    foreach (string line in lines)
                        rtf.Append(line.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}").Replace("\t", @"\tab ")).Append(@"\par ");
                    File.WriteAllText(fileName, rtf.Append("}").ToString());
                    break;
                // Every format not matched above falls through to plain tab-separated lines, not
                // only the Excel ones, whereas Crystal Reports writes the format asked for.
                default:
                    File.WriteAllLines(fileName, lines.ToArray());
                    break;
            }
        }

        // A one-page PDF holding the lines as text.
        private static byte[] WritePdf(List<string> lines)
        {
            // All lines go on one page. With 12 points of leading starting at y = 800, about 66
            // lines fit and later lines land below the bottom edge, where Crystal Reports would
            // start a new page.
            StringBuilder content = new StringBuilder("BT /F1 10 Tf 40 800 Td 12 TL\n");
            foreach (string line in lines)
                content.Append("(").Append(line.Replace(@"\", @"\\").Replace("(", @"\(").Replace(")", @"\)").Replace("\t", "  ")).Append(") '\n");
            content.Append("ET");

            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + Encoding.ASCII.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("0000000000")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }

    public class DataDefinition
    {
        private readonly ParameterFieldDefinitions parameterFields = new ParameterFieldDefinitions();

        public ParameterFieldDefinitions ParameterFields
        {
            get { return parameterFields; }
        }
    }

    public class ParameterFieldDefinitions : IEnumerable<ParameterFieldDefinition>
    {
        private readonly List<ParameterFieldDefinition> fields = new List<ParameterFieldDefinition>();

        public ParameterFieldDefinition this[string name]
        {
            get
            {
                ParameterFieldDefinition field = fields.Find(f => f.Name == name);
                // A name that isn't defined yet is added here instead of being rejected, so a
                // misspelt name just adds an extra export line. Crystal Reports throws for an
                // unknown parameter name.
                if (field == null)
                {
                    field = new ParameterFieldDefinition(name);
                    fields.Add(field);
                }
                return field;
            }
        }

        public IEnumerator<ParameterFieldDefinition> GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return fields.GetEnumerator();
        }
    }

    public class ParameterFieldDefinition
    {
        private ParameterValues currentValues = new ParameterValues();

        public ParameterFieldDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public ParameterValues CurrentValues
        {
            get { return currentValues; }
        }

        public void ApplyCurrentValues(ParameterValues currentValues)
        {
            this.currentValues = new ParameterValues();
            this.currentValues.AddRange(currentValues);
        }
    }

    public class ReportDefinition
    {
        /// <summary>
        /// This starts empty and nothing in this stub fills it, whereas Crystal Reports fills it
        /// from the loaded report's layout.
        /// </summary>
        private readonly Sections sections = new Sections();

        public Sections Sections
        {
            get { return sections; }
        }
    }

    public class Sections : List<Section>
    {
    }

    public class Section
    {
        private readonly SectionFormat sectionFormat = new SectionFormat();

        public SectionFormat SectionFormat
        {
            get { return sectionFormat; }
        }
    }

    public class SectionFormat
    {
        public string CssClass { get; set; }
        public Color BackgroundColor { get; set; }
    }
}
