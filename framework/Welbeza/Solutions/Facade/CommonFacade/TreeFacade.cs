using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Reads tree configurations and turns search output into TreeNode XML. Its public methods are
    /// also called from tree XSLT through the extension namespace urn:Welbeza-CommonFacade.
    /// </summary>
    public partial class TreeFacade : BaseFacade
    {
        public TreeFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// Gives the tree configuration TreeName of the solution (and widget) in TreeInformation.
        /// Returns error XML when the configuration file is missing.
        /// </summary>
        public string GetTree(string SolutionName, string WidgetName, string TreeName, ref string TreeInformation)
        {
            string ConfigurationPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, WidgetName, TreeName);
            if (string.IsNullOrEmpty(ConfigurationPath) || !File.Exists(ConfigurationPath))
            {
                return ALSolutionCommon.PrepareErrorXML("Tree configuration " + TreeName + " not found.");
            }
            XmlDocument ConfigurationDoc = new XmlDocument();
            ConfigurationDoc.Load(ConfigurationPath);
            TreeInformation = ConfigurationDoc.DocumentElement.OuterXml;
            return null;
        }

        /// <summary>
        /// Turns the records under the root of InputXml (e.g. SECTIONCOLLECTION/SECTION) into
        /// &lt;TREE&gt;&lt;TreeNodes&gt;&lt;TreeNode .../&gt;&lt;/TreeNodes&gt;&lt;/TREE&gt;. Text and ToolTip come from the
        /// configured TextDataColumn and ToolTipDataColumn, NodeData from the record's &lt;TYPE&gt;ID and
        /// SORTORDER is copied when the record has one. Records of the same type nested in a
        /// relationship element become child TreeNodes.
        /// </summary>
        public string PrepareTreeXml(string ConfigXML, string InputXml, ref string OutputXml)
        {
            XmlDocument ConfigDoc = new XmlDocument();
            XmlDocument InputDoc = new XmlDocument();
            XmlDocument OutputDoc = new XmlDocument();
            XmlNode TextColumnNode = null;
            XmlNode ToolTipColumnNode = null;
            XmlElement TreeNodes = null;

            ConfigDoc.LoadXml(ConfigXML);
            InputDoc.LoadXml(InputXml);
            TextColumnNode = ConfigDoc.SelectSingleNode("//DisplayLayout/Tree/DisplayNodes/TreeNode/TextDataColumn");
            ToolTipColumnNode = ConfigDoc.SelectSingleNode("//DisplayLayout/Tree/DisplayNodes/TreeNode/ToolTipDataColumn");

            OutputDoc.AppendChild(OutputDoc.CreateElement("TREE"));
            TreeNodes = OutputDoc.CreateElement("TreeNodes");
            OutputDoc.DocumentElement.AppendChild(TreeNodes);
            foreach (XmlNode Record in InputDoc.DocumentElement.ChildNodes)
            {
                if (Record.NodeType == XmlNodeType.Element)
                {
                    AppendTreeNode(TreeNodes, (XmlElement)Record,
                        TextColumnNode == null ? "NAME" : TextColumnNode.InnerText,
                        ToolTipColumnNode == null ? null : ToolTipColumnNode.InnerText,
                        ConfigDoc.SelectSingleNode("//DisplayLayout/Tree/AdditionalFieldInformation"));
                }
            }
            OutputXml = OutputDoc.OuterXml;
            return null;
        }

        private void AppendTreeNode(XmlElement Parent, XmlElement Record, string TextColumn, string ToolTipColumn, XmlNode AdditionalFieldInfoCollection)
        {
            XmlElement TreeNode = Parent.OwnerDocument.CreateElement("TreeNode");
            string Text = GetFormattedDataColumnValue(TextColumn, AdditionalFieldInfoCollection, Record);
            string ToolTip = string.IsNullOrEmpty(ToolTipColumn) ? null : GetFormattedDataColumnValue(ToolTipColumn, AdditionalFieldInfoCollection, Record);
            XmlNode KeyNode = Record.SelectSingleNode(Record.Name + "ID");
            XmlNode SortOrderNode = Record.SelectSingleNode("SORTORDER");

            TreeNode.SetAttribute("Text", Text ?? "");
            TreeNode.SetAttribute("ToolTip", string.IsNullOrEmpty(ToolTip) ? (Text ?? "") : ToolTip);
            if (KeyNode != null)
            {
                TreeNode.SetAttribute("NodeData", KeyNode.InnerText);
            }
            if (SortOrderNode != null)
            {
                TreeNode.SetAttribute("SORTORDER", SortOrderNode.InnerText);
            }
            Parent.AppendChild(TreeNode);

            foreach (XmlNode Relationship in Record.ChildNodes)
            {
                foreach (XmlNode Child in Relationship.ChildNodes)
                {
                    if (Child.NodeType == XmlNodeType.Element && Child.Name == Record.Name)
                    {
                        AppendTreeNode(TreeNode, (XmlElement)Child, TextColumn, ToolTipColumn, AdditionalFieldInfoCollection);
                    }
                }
            }
        }

        /// <summary>
        /// The display value of DataColumn (a field name or relative path) in SearchResultNode. A date
        /// field (DAY/MONTH/YEAR) is formatted with the tenant's date format.
        /// </summary>
        public string GetFormattedDataColumnValue(string DataColumn, XmlNode AdditionalFieldInfoCollection, XmlNode SearchResultNode)
        {
            XmlNode ValueNode = null;
            string FormatPath = null;
            string Culture = null;

            if (string.IsNullOrEmpty(DataColumn) || SearchResultNode == null)
            {
                return null;
            }
            ValueNode = SearchResultNode.SelectSingleNode(DataColumn);
            if (ValueNode == null)
            {
                return null;
            }
            if (ValueNode.SelectSingleNode("YEAR") != null && ValueNode.SelectSingleNode("MONTH") != null && ValueNode.SelectSingleNode("DAY") != null)
            {
                FormatPath = ALCommon.GetFormatDetails(TenantName, ref Culture);
                return ALCommon.FormatDateField(FormatPath, ValueNode.SelectSingleNode("DAY").InnerText, ValueNode.SelectSingleNode("MONTH").InnerText,
                    ValueNode.SelectSingleNode("YEAR").InnerText, new CultureInfo(string.IsNullOrEmpty(Culture) ? "en-US" : Culture));
            }
            return ValueNode.InnerText;
        }
    }
}
