/*
 * Loads a format XML file once, at construction, and answers each format property by looking up
 * the same-named child of the root element on every read. A missing setting comes back as null
 * rather than throwing. A missing or malformed file throws from the constructor.
 */
using System;
using System.Xml;

namespace Welbeza.CustomControls.HelperClasses
{
    /// <summary>
    /// The tenant's display formats, read from the format XML whose path ALCommon.GetFormatDetails
    /// gives (root element with DATEFIELDFORMAT, FLOATDECIMALSEPARATOR, FLOATGROUPSEPARATOR,
    /// FLOATDECIMALDIGITS, NUMBERGROUPSEPARATOR, ...).
    /// </summary>
    public partial class Formats
    {
        private XmlDocument m_FormatDocument;

        public Formats(string FormatXMLPath)
        {
            m_FormatDocument = new XmlDocument();
            m_FormatDocument.Load(FormatXMLPath);
        }

        private string GetSetting(string SettingName)
        {
            // SettingName is used as an XPath relative to the root, so only a direct child element
            // matches; when there are several, the first wins.
            XmlNode SettingNode = m_FormatDocument.DocumentElement.SelectSingleNode(SettingName);
            return SettingNode == null ? null : SettingNode.InnerText;
        }

        public string ColumnDateFieldFormat
        {
            get { return GetSetting("DATEFIELDFORMAT"); }
        }

        public string ColumnFloatDecimalSeparator
        {
            get { return GetSetting("FLOATDECIMALSEPARATOR"); }
        }

        public string ColumnFloatGroupSeparator
        {
            get { return GetSetting("FLOATGROUPSEPARATOR"); }
        }

        public string ColumnFloatDecimalDigits
        {
            get { return GetSetting("FLOATDECIMALDIGITS"); }
        }

        public string ColumnNumberGroupSeparator
        {
            get { return GetSetting("NUMBERGROUPSEPARATOR"); }
        }
    }
}
