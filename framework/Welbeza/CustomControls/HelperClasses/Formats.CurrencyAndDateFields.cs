using System;
using System.Globalization;
using System.Xml;

namespace Welbeza.CustomControls.HelperClasses
{
    // Part 011's members of Formats: values formatted with the tenant format XML this object was built from.
    public partial class Formats
    {
        private string FormatXMLPath
        {
            get { return new Uri(m_FormatDocument.BaseURI).LocalPath; }
        }

        /// <summary>
        /// A stored amount ('.' decimal separator) with the tenant's CURRENCY digits and separators.
        /// </summary>
        public string FormatCurrencyField(string Value, CultureInfo Culture)
        {
            return ALCommon.FormatCurrencyField(FormatXMLPath, Value, Culture);
        }

        /// <summary>
        /// A stored date and time, as DAY/MONTH/YEAR[/HOUR/MINUTE/SECOND] XML or as invariant date text,
        /// with the tenant's DATETIMEFIELDFORMAT.
        /// </summary>
        public string FormatDateTimeField(string Value, CultureInfo Culture)
        {
            if (string.IsNullOrEmpty(Value))
            {
                return Value;
            }
            if (Value.IndexOf("<YEAR>", StringComparison.Ordinal) >= 0)
            {
                XmlDocument date = new XmlDocument();
                date.LoadXml("<DATE>" + Value + "</DATE>");
                return ALCommon.FormatDateTimeField(FormatXMLPath, Part(date, "DAY"), Part(date, "MONTH"), Part(date, "YEAR"),
                                                    Part(date, "HOUR"), Part(date, "MINUTE"), Part(date, "SECOND"), Culture, null);
            }
            DateTime value = DateTime.Parse(Value, CultureInfo.InvariantCulture);
            return ALCommon.FormatDateTimeField(FormatXMLPath, value.Day.ToString(), value.Month.ToString(), value.Year.ToString(),
                                                value.Hour.ToString(), value.Minute.ToString(), value.Second.ToString(), Culture, null);
        }

        private static string Part(XmlDocument Date, string Name)
        {
            XmlNode node = Date.DocumentElement.SelectSingleNode("//" + Name);
            return node == null ? null : node.InnerText.Trim();
        }
    }
}
