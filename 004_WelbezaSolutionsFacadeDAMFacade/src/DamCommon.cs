/*
 * Turns XML field descriptions into small HTML tables of label and value rows, and adds thumbnail
 * paths to search-result XML. PrepareHTMLFieldTemplate flattens a field configuration into a list
 * of field elements, each carrying an XPath and sorted by its numeric Order attribute. Once
 * wrapped in a root element, that list can be passed with a data node to the two-argument
 * PrepareHTMLStructure, which looks each path up in the data and renders only fields that have a
 * value. The one-argument PrepareHTMLStructure instead renders values already held inside the
 * structure; both use GetValue for dates and, in Outbox mode, add a download-time row and a lock
 * error row. GetThumbnailAndUpdateSearchResults appends THUMBNAILFILE elements to sections,
 * collections and assets, cycling the shared nextNumber counter across domains.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Widgets.WidgetCommon;
using System.Threading;
using System.Web;

#endregion Using

namespace Welbeza.Solutions.Facade.DAMFacade
{
    public partial class DamCommon : DamFacadeBase
    {
        #region Public Methods

        /// <summary>
        /// This method prepares the actual HTML output structure with proper spans.
        /// </summary>
        /// <param name="HTMLStructure">HTML structure XML</param>
        /// <returns>Assembled Table structure</returns>
        public string PrepareHTMLStructure(System.Text.StringBuilder HTMLStructure)
        {
            #region To avoid order attribute of TV Advanced Search
            XmlDocument xmlDoc = null;
            StringBuilder strBuilder = null;
            string DisplayText = "";
            bool IsBold = false, IsItalic = false;
            string Color = "";
            string FieldValue;
            string FieldUIType;
            string[] splitString;
            string delimitedValue;

            // objSolutionCommon is used only to build the resource id of the locked-asset error
            // text.
            ALSolutionCommon objSolutionCommon = new ALSolutionCommon();

            // One FormFacade is built per call and reused in the loop to convert TREEVIEW and
            // CHECKBOX values.
            CommonFacade.FormFacade _FormFacade = new CommonFacade.FormFacade(SessionID, UserID, TenantName, CurrentLanguage);
            StringBuilder objHTMLStructureUpd = new StringBuilder();

            // The incoming XML is parsed read-only and its ITEMDESCRIPTION children are re-emitted
            // in sorted order, so every later step sees fields in display order rather than
            // document order.
            XPathDocument _xDoc = new XPathDocument(new StringReader(HTMLStructure.ToString()));
            XPathNavigator _xNav = _xDoc.CreateNavigator();
            XPathExpression _xpHTMLConfigExpr = _xNav.Compile("ITEMDESCRIPTION/*");
            // Sorting is numeric, so Order values 2, 10, 9 come out as 2, 9, 10, where a text sort
            // would give 10, 2, 9. Only direct children of an ITEMDESCRIPTION root are selected,
            // so input with another root yields no rows.
            _xpHTMLConfigExpr.AddSort("@Order", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
            XPathNodeIterator _xpHTMLConfigIterator = _xNav.Select(_xpHTMLConfigExpr);
            // The sorted elements are concatenated inside a fresh ITEMDESCRIPTION root so the text
            // stays a single-rooted document that LoadXml below can parse.
            objHTMLStructureUpd.Append("<ITEMDESCRIPTION>");
            foreach (XPathNavigator _htmlNodeConfig in _xpHTMLConfigIterator)
            {
                objHTMLStructureUpd.Append(_htmlNodeConfig.OuterXml);
            }
            objHTMLStructureUpd.Append("</ITEMDESCRIPTION>");
            // Reassigning the parameter only swaps the local reference; the caller's StringBuilder
            // keeps its unsorted content.
            HTMLStructure = objHTMLStructureUpd;
            #endregion To avoid order attribute of TV Advanced Search

            // An editable XmlDocument is needed from here on because Outbox mode appends new
            // elements to the root.
            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(HTMLStructure.ToString());

            //Get file size and Display on the outbox screen
            if (xmlDoc != null && _ScreenMode == AssetList_ScreenMode.Outbox)
            {
                string strDownloadFileSize = null;
                strDownloadFileSize = null;
                // The extra rows are added only in Outbox mode and only when a FILESIZE element
                // with non-empty text exists anywhere in the structure; otherwise no download-time
                // or lock row appears.
                XmlNode nodeDownloadFileSize = xmlDoc.SelectSingleNode("//FILESIZE");
                if (nodeDownloadFileSize != null)
                {
                    strDownloadFileSize = nodeDownloadFileSize.InnerText;
                    if (!string.IsNullOrEmpty(strDownloadFileSize))
                    {
                        // Convert.ToInt64 followed by integer division truncates before the double
                        // is stored, so 2,500 bytes gives 2 rather than about 2.44. Non-numeric
                        // text throws a FormatException.
                        double numDownloadFileSizeKB = Convert.ToInt64(strDownloadFileSize) / 1024;
                        strDownloadFileSize = GetFileSize(strDownloadFileSize);
                        // The new element carries the same attributes as a configured field
                        // (DisplayText, IsBold, IsItalic, Color), so the rendering loop below
                        // treats it like any other row. It is appended after the sorted fields, so
                        // it always renders last or just before the lock row.
                        XmlElement objElement = xmlDoc.CreateElement("DownLoadTime");
                        XmlAttribute objAttribute = xmlDoc.CreateAttribute("DisplayText");
                        //add the new style from the resource FILES
                        if (string.IsNullOrEmpty(LocalisedVal_AppDownLoadTime))
                        {
                            // The localized label is cached in a field, so later calls on the same
                            // instance skip the resource lookup.
                            LocalisedVal_AppDownLoadTime = Localization.GetString("ALResource", TenantName, "DAM_DownloadZipFiles_ApproximateDownloadTime");
                        }
                        objAttribute.Value = LocalisedVal_AppDownLoadTime;
                        objElement.Attributes.Append(objAttribute);
                        objAttribute = xmlDoc.CreateAttribute("IsBold");
                        objAttribute.Value = "No";
                        objElement.Attributes.Append(objAttribute);
                        objAttribute = xmlDoc.CreateAttribute("IsItalic");
                        objAttribute.Value = "No";
                        objElement.Attributes.Append(objAttribute);
                        objAttribute = xmlDoc.CreateAttribute("Color");
                        objAttribute.Value = "Black";
                        objElement.Attributes.Append(objAttribute);
                        // The size in kilobytes is divided by 7 and rounded up before formatting:
                        // 6 KB gives ceil(0.857) = 1, 14 KB gives 2 and 0 KB gives 0.
                        double numminute = Math.Ceiling(numDownloadFileSizeKB / 7);
                        objElement.InnerText = GetFormattedDownloadedTime((long)numminute);
                        xmlDoc.DocumentElement.AppendChild(objElement);

                        // The lock row is only added together with the download-time row, inside
                        // the FILESIZE check, so a locked asset with no file size shows no error
                        // here.
                        if (IsAssetLocked)
                        {
                            objElement = xmlDoc.CreateElement("Error");
                            objAttribute = xmlDoc.CreateAttribute("DisplayText");
                            objAttribute.Value = Localization.GetString("ALResource", TenantName, "Error_Shared");
                            objElement.Attributes.Append(objAttribute);
                            objAttribute = xmlDoc.CreateAttribute("IsBold");
                            objAttribute.Value = "No";
                            objElement.Attributes.Append(objAttribute);
                            objAttribute = xmlDoc.CreateAttribute("IsItalic");
                            objAttribute.Value = "No";
                            objElement.Attributes.Append(objAttribute);
                            objAttribute = xmlDoc.CreateAttribute("Color");
                            objAttribute.Value = "#ff0000";
                            objElement.Attributes.Append(objAttribute);
                            // The error text comes from the ALErrorResource set using an id
                            // derived from module, solution and error code, while its label comes
                            // from ALResource.
                            string errorcode = objSolutionCommon.GenerateResourceIDFromErrorCode("DAM", "DAMSOLUTION", "DIGITALASSETLOCKED");
                            objElement.InnerText = Localization.GetString("ALErrorResource", TenantName, errorcode);

                            xmlDoc.DocumentElement.AppendChild(objElement);
                        }
                    }
                }
            }

            strBuilder = new StringBuilder();
            // The table has no spacing or border; each root child becomes one row with a single
            // cell holding both label and value.
            strBuilder.Append("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\"  >");

            // Every root child becomes a row, including ones with empty values; the cast to
            // XmlElement holds because the rebuild above kept only elements.
            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                //114826 widget administration-customize display- widget is not updated with bold/italic values
                IsBold = false;
                IsItalic = false;
                // GetAttribute returns an empty string when Color is absent, which gives an empty
                // color style in this overload, unlike the two-argument overload that falls back
                // to black.
                Color = ((XmlElement)node).GetAttribute("Color");
                // The label falls back to the element's local name when no DisplayText attribute
                // is set.
                if (node.Attributes.GetNamedItem("DisplayText") != null)
                {
                    DisplayText = node.Attributes.GetNamedItem("DisplayText").Value;
                }
                else
                {
                    DisplayText = node.LocalName;
                }

                strBuilder.Append("<tr valign='top'>");
                // Both branches open the same cell and span; the Outbox branch differs only by a
                // trailing space inside the span tag.
                if (_ScreenMode == AssetList_ScreenMode.Outbox)
                {
                    strBuilder.AppendFormat("<td class=\"Text\" style=\"vertical-align:top;\">{0}: ", DisplayText);
                    strBuilder.AppendFormat("<span style=\"color:{0};vertical-align:top\" class=\"Text\" >", Color);
                }
                else
                {
                    strBuilder.AppendFormat("<td class=\"Text\" style=\"vertical-align:top;\">{0}: ", DisplayText);
                    strBuilder.AppendFormat("<span style=\"color:{0};vertical-align:top\" class=\"Text\">", Color);
                }
                //114826 widget administration-customize display- widget is not updated with bold/italic values
                if (node.Attributes.GetNamedItem("IsBold") != null && node.Attributes.GetNamedItem("IsBold").Value.ToUpper().Equals("YES"))
                {
                    IsBold = true;
                }
                if (node.Attributes.GetNamedItem("IsItalic") != null && node.Attributes.GetNamedItem("IsItalic").Value.ToUpper().Equals("YES"))
                {
                    IsItalic = true;
                }

                // Opening tags are written bold then italic and closed italic then bold, so
                // nesting stays valid when both are set. Only a value equal to YES, ignoring case,
                // turns a style on; any other value or no attribute leaves it off.
                if (IsBold)
                {
                    strBuilder.Append("<b>");
                }
                if (IsItalic)
                {
                    strBuilder.Append("<i>");
                }

                // In this overload the value is the element's own inner XML, so child markup is
                // kept unless a branch below replaces it.
                FieldValue = node.InnerXml;
                // FILESIZE is matched after trimming and upper-casing the name, while ISLOCKED and
                // ISFROZEN must match exactly.
                if (node.Name.Trim().ToUpper() == "FILESIZE")
                {
                    FieldValue = GetFileSize(FieldValue);
                }
                else if (node.Name.Equals("ISLOCKED") || node.Name.Equals("ISFROZEN"))
                {
                    // Only the exact texts 1 and 0 are translated to the localized Yes and No; any
                    // other text is shown as is.
                    if (node.InnerText == "1")
                    {
                        FieldValue = Localization.GetString("ALResource", TenantName, "Yes_Shared");
                    }
                    else if (node.InnerText == "0")
                    {
                        FieldValue = Localization.GetString("ALResource", TenantName, "No_Shared");
                    }
                }//For Proper Date.
                else if (node.SelectSingleNode("YEAR") != null)
                {
                    // An element with a YEAR child is treated as a date; GetValue rewrites the
                    // value only when DAY, MONTH and YEAR all have text, otherwise the inner XML
                    // stays.
                    GetValue(ref FieldValue, node);
                }

                FieldUIType = ((XmlElement)node).GetAttribute("FieldUIType");
                if (!string.IsNullOrEmpty(FieldUIType))
                {
                    // TREEVIEW and CHECKBOX values pass through
                    // ConvertDelimiterSeparatorToSeparator with a comma; the converted text
                    // replaces the value only when it is non-empty.
                    if (FieldUIType.ToUpper().CompareTo("TREEVIEW") == 0 || FieldUIType.ToUpper().CompareTo("CHECKBOX") == 0)
                    {
                        _FormFacade.ConvertDelimiterSeparatorToSeparator(FieldValue, ",", out delimitedValue, out splitString, false);
                        if (!string.IsNullOrEmpty(delimitedValue))
                        {
                            FieldValue = delimitedValue;
                        }
                    }
                }

                //Post 5.2
                //114542- Widget Administration - Drag and Copy does not copy the entire data
                ALSolutionCommon.EncodeSpecialCharacters(ref FieldValue);
                // Newlines become <br/> after EncodeSpecialCharacters has run, so the inserted
                // tags are not passed through it.
                FieldValue = FieldValue.Replace("\n", "<br/>");
                strBuilder.Append(FieldValue);

                if (IsItalic)
                {
                    strBuilder.Append("</i>");
                }
                if (IsBold)
                {
                    strBuilder.Append("</b>");
                }

                strBuilder.Append("</span>");
                strBuilder.Append("</td>");

                strBuilder.Append("</tr>");
            }

            // With an empty root the result is just an empty table element.
            strBuilder.Append("</table>");
            return strBuilder.ToString();
        }

        /// <summary>
        /// This method prepares the actual HTML structure of field templates with proper attributes
        /// </summary>
        /// <param name="xp_ConfigNode">Config node</param>
        /// <returns>Assembled Table structure</returns>
        public string PrepareHTMLFieldTemplate(XPathNavigator xp_ConfigNode)
        {
            #region declaring variables

            XmlNode Relationship = null;
            XmlNode DataEntity = null;
            StringBuilder HTMLStructure = null;
            string Source = null;
            string RelationshipGroup = null;
            string RelationshipXPath = null;
            XmlNode HtmlTemplateConfigNode = null;
            XmlDocument doc = null;
            XmlNode HtmlTemplateConfigNodes = null;
            XmlNode Directrelation;
            XmlNode RelatedFacet = null;
            StringBuilder strBuilder = null;
            XPathDocument _xDoc = null;
            XPathNavigator _xNav = null;
            XPathExpression _xpHTMLConfigExpr = null;
            XPathNodeIterator _xpHTMLConfigIterator = null;
            StringBuilder objHTMLStructureUpd = null;

            #endregion declaring variables

            // The configuration is copied into a new document by reparsing its OuterXml, so the
            // XPath and GetFieldValueFromParent attributes set below never touch the navigator's
            // source.
            doc = new XmlDocument();
            doc.LoadXml(xp_ConfigNode.OuterXml);
            HtmlTemplateConfigNode = doc.DocumentElement;
            HTMLStructure = new StringBuilder();

            // Each root child is one of three kinds: a plain field with a DisplayText attribute, a
            // RELATEDENTITIES block or a RELATEDFACETS block; any other child is skipped.
            foreach (XmlNode Config in HtmlTemplateConfigNode.ChildNodes)
            {
                // A plain field's XPath is just its local name, which the two-argument
                // PrepareHTMLStructure resolves as a child of its data node.
                if (Config.Attributes.GetNamedItem("DisplayText") != null)
                {
                    ((XmlElement)Config).SetAttribute("XPath", Config.LocalName);
                    HTMLStructure.Append(Config.OuterXml);
                }

                else
                {
                    if (Config.LocalName.Equals("RELATEDENTITIES"))
                    {
                        foreach (XmlNode relationshipConfigs in Config.ChildNodes)
                        {
                            // The expected shape is DIRECTRELATION/source/relationship/property;
                            // for source A, relationship B and property C the XPath becomes A/B/C.
                            if (relationshipConfigs.LocalName.Equals("DIRECTRELATION"))
                            {
                                foreach (XmlNode Relation in relationshipConfigs.ChildNodes)
                                {
                                    Source = Relation.LocalName;
                                    // Only the first child of each source element is read as the
                                    // relationship; its later siblings are ignored.
                                    Relationship = Relation.FirstChild;

                                    foreach (XmlNode Properties in Relationship.ChildNodes)
                                    {
                                        RelationshipXPath = Source + "/" + Relationship.LocalName + "/" + Properties.LocalName;
                                        ((XmlElement)Properties).SetAttribute("XPath", RelationshipXPath);
                                        HTMLStructure.Append(Properties.OuterXml);
                                    }
                                }
                            }
                            else if (relationshipConfigs.LocalName.Equals("INDIRECTRELATION"))
                            {
                                // RelationshipGroup is first set to the group's local name and
                                // then overwritten by its RelationWithSourceEntity attribute, so
                                // the element name appears in the path only as the third segment.
                                RelationshipGroup = null;
                                string TargetEntity = null;
                                foreach (XmlNode RelationGroup in relationshipConfigs.ChildNodes)
                                {
                                    RelationshipGroup = RelationGroup.LocalName;
                                    // Only the first child of each group is used as the data
                                    // entity whose children are the displayed properties.
                                    DataEntity = RelationGroup.FirstChild;
                                    Directrelation = DataEntity;
                                    //For Grouping Display
                                    RelationshipGroup = ((XmlElement)RelationGroup).GetAttribute("RelationWithSourceEntity");
                                    TargetEntity = ((XmlElement)RelationGroup).GetAttribute("TargetEntity");

                                    foreach (XmlNode Properties in Directrelation.ChildNodes)
                                    {
                                        //FILESIZE from Original Rendition.
                                        if (Properties.LocalName == "FILESIZE")
                                        {
                                            // For FILESIZE the path selects the RENDITIONTYPE node
                                            // whose text is Original, and the
                                            // GetFieldValueFromParent flag tells the two-argument
                                            // PrepareHTMLStructure to step to its parent and read
                                            // the FILESIZE sibling, so the size shown is that of
                                            // the original rendition.
                                            RelationshipXPath = RelationshipGroup + "/" + TargetEntity + "/" + RelationGroup.LocalName + "/" + Directrelation.LocalName + "/RENDITIONTYPE[text()='Original']";
                                            ((XmlElement)Properties).SetAttribute("XPath", RelationshipXPath);
                                            ((XmlElement)Properties).SetAttribute("GetFieldValueFromParent", "true");
                                        }
                                        else
                                        {
                                            // Other properties get R/T/G/E/P, with R the
                                            // RelationWithSourceEntity attribute, T the
                                            // TargetEntity attribute, G the group name, E the
                                            // entity name and P the property name; a missing
                                            // attribute yields an empty segment.
                                            RelationshipXPath = RelationshipGroup + "/" + TargetEntity + "/" + RelationGroup.LocalName + "/" + Directrelation.LocalName + "/" + Properties.LocalName;
                                            ((XmlElement)Properties).SetAttribute("XPath", RelationshipXPath);
                                        }
                                        HTMLStructure.Append(Properties.OuterXml);
                                    }
                                }
                            }
                        }
                    }

                    else if (Config.LocalName.Equals("RELATEDFACETS"))
                    {
                        // Facets follow RELATEDFACETS/source/facet/property and get
                        // source/facet/property as their XPath, reading only the first child of
                        // each source as in the direct case.
                        foreach (XmlNode Relation in Config.ChildNodes)
                        {
                            Source = Relation.LocalName;
                            HtmlTemplateConfigNodes = Relation.FirstChild;
                            RelatedFacet = HtmlTemplateConfigNodes;

                            foreach (XmlNode Properties in RelatedFacet.ChildNodes)
                            {
                                RelationshipXPath = Source + "/" + RelatedFacet.LocalName + "/" + Properties.LocalName;
                                ((XmlElement)Properties).SetAttribute("XPath", RelationshipXPath);
                                HTMLStructure.Append(Properties.OuterXml);
                            }
                        }
                    }
                }
            }

            strBuilder = new StringBuilder();
            StringBuilder strBuilder1 = new StringBuilder();
            // The elements are wrapped in a temporary ITEMDESCRIPTION root only so XPathDocument
            // can parse them and sort them by numeric Order, as in the one-argument
            // PrepareHTMLStructure.
            strBuilder1.AppendFormat("<ITEMDESCRIPTION>{0}</ITEMDESCRIPTION>", HTMLStructure.ToString());
            _xDoc = new XPathDocument(new StringReader(strBuilder1.ToString()));
            _xNav = _xDoc.CreateNavigator();
            _xpHTMLConfigExpr = _xNav.Compile("ITEMDESCRIPTION/*");
            _xpHTMLConfigExpr.AddSort("@Order", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);

            _xpHTMLConfigIterator = _xNav.Select(_xpHTMLConfigExpr);
            // Only the sorted elements are kept; the temporary wrapper root is dropped.
            foreach (XPathNavigator _htmlNodeConfig in _xpHTMLConfigIterator)
            {
                strBuilder.Append(_htmlNodeConfig.OuterXml);
            }

            // The builder is cleared and refilled so the same instance returns the sorted text.
            // The result is a fragment with no single root, so it must be wrapped before LoadXml
            // in PrepareHTMLStructure can parse it.
            HTMLStructure.Remove(0, HTMLStructure.Length);
            HTMLStructure.Append(strBuilder.ToString());

            return HTMLStructure.ToString();
        }

        /// <summary>
        /// This method prepares the actual HTML output (with from which file xml to get value for filed attribute)..
        /// </summary>
        /// <param name="HTMLStructure">HTML Structure to be populated with values</param>
        /// <param name="DataEntityNode">datafields xml</param>
        /// <returns>Populated table structure.</returns>
        public string PrepareHTMLStructure(System.Text.StringBuilder HTMLStructure, XmlNode DataEntityNode)
        {
            XmlDocument xmlDoc = null;
            StringBuilder strBuilder = null;
            string DisplayText = "";
            bool IsBold = false, IsItalic = false;
            string Color = "";
            string FieldValue;
            string FieldUIType;
            string[] splitString;
            string delimitedValue;
            string xPath = null;
            string GetFieldValueFromParent;
            string DataType;
            XmlNode Node = null;

            // numDownloadFileSizeKB lives outside the loop: the last FILESIZE field sets it and
            // the Outbox row after the loop reads it, leaving 0 when no FILESIZE field exists.
            double numDownloadFileSizeKB = 0;

            ALSolutionCommon objSolutionCommon = new ALSolutionCommon();

            CommonFacade.FormFacade _FormFacade = new CommonFacade.FormFacade(SessionID, UserID, TenantName, CurrentLanguage);

            StringBuilder _StrBuilder = new StringBuilder();

            // The structure must have a single root whose children are the field elements, such as
            // the output of PrepareHTMLFieldTemplate wrapped in a root element.
            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(HTMLStructure.ToString());
            strBuilder = new StringBuilder();
            strBuilder.Append("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\"  >");

            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                IsBold = false;
                IsItalic = false;
                // Defaults are reset per field; FieldValue starts null, so a field with no data
                // stays empty and is skipped at the render check.
                Color = "black";
                FieldValue = null;
                xPath = ((XmlElement)node).GetAttribute("XPath");
                GetFieldValueFromParent = ((XmlElement)node).GetAttribute("GetFieldValueFromParent");
                DataType = ((XmlElement)node).GetAttribute("DataType");

                // The three branches cover every combination of XPath and GetFieldValueFromParent,
                // so Node is reassigned for each field and never keeps a previous field's match.
                // Paths are evaluated relative to DataEntityNode.
                if (!string.IsNullOrEmpty(xPath) && string.IsNullOrEmpty(GetFieldValueFromParent))
                {
                    Node = DataEntityNode.SelectSingleNode(xPath);
                }
                else if (!string.IsNullOrEmpty(xPath) && !string.IsNullOrEmpty(GetFieldValueFromParent))
                {
                    // With the parent flag set, the path finds an anchor node, then the child of
                    // its parent named like the field is read, such as the FILESIZE sibling of the
                    // matched Original rendition type.
                    Node = DataEntityNode.SelectSingleNode(xPath);
                    if (Node != null)
                    {
                        Node = Node.ParentNode;
                        Node = Node.SelectSingleNode(node.LocalName);
                    }
                }
                else if (string.IsNullOrEmpty(xPath))
                {
                    // Without an XPath the field name itself is looked up as a direct child of the
                    // data node.
                    Node = DataEntityNode.SelectSingleNode(node.LocalName);

                }

                if (Node != null)
                {
                    // A node with a YEAR child is formatted as a date; if DAY, MONTH or YEAR is
                    // missing or empty, GetValue leaves FieldValue null and the row is dropped.
                    if (Node.SelectSingleNode("YEAR") != null)
                    {
                        GetValue(ref FieldValue, Node);
                    }
                    else
                    {
                        FieldValue = Node.InnerText;
                    }
                }


                if (node.Name.Trim().ToUpper() == "FILESIZE")
                {
                    // A null FieldValue converts to 0 through Convert.ToInt64, so an absent size
                    // gives 0 KB, while non-numeric text throws a FormatException. The integer
                    // division truncates, so 3,000 bytes gives 2.
                    numDownloadFileSizeKB = Convert.ToInt64(FieldValue) / 1024;
                    FieldValue = GetFileSize(FieldValue);
                }
                else if ((node.Name.Equals("ISLOCKED") || node.Name.Equals("ISFROZEN")) && Node != null)
                {
                    // Yes and No replace only the exact texts 1 and 0; any other text keeps the
                    // raw InnerText read above.
                    if (Node.InnerText == "1")
                    {
                        FieldValue = Localization.GetString("ALResource", TenantName, "Yes_Shared");
                    }
                    else if (Node.InnerText == "0")
                    {
                        FieldValue = Localization.GetString("ALResource", TenantName, "No_Shared");
                    }
                }
                else if (node.Name.Equals("LOGINNAME", StringComparison.CurrentCultureIgnoreCase)
                   && Node != null)
                {
                    // LOGINNAME matches ignoring case, and FormatUserName receives the parent
                    // element's outer XML rather than only the login text.
                    FieldValue = ALCommon.FormatUserName(Node.ParentNode.OuterXml, base.TenantName, base.CurrentLanguage);
                }


                else if (!string.IsNullOrEmpty(DataType) && Node != null)
                {
                    // DataType formatting runs only when no earlier name-based branch matched and
                    // data was found; each formatter receives the value by ref together with the
                    // data node.
                    if (DataType.ToUpper() == "CURRENCY") { GetFormattedCurrency(ref FieldValue, Node); }
                    if (DataType.ToUpper() == "FLOAT") { GetFormattedFloat(ref FieldValue, Node); }
                    if (DataType.ToUpper() == "NUMBER") { GetFormattedNumeric(ref FieldValue, Node); }
                }

                FieldUIType = ((XmlElement)node).GetAttribute("FieldUIType");
                if (!string.IsNullOrEmpty(FieldUIType))
                {
                    if (FieldUIType.ToUpper().CompareTo("TREEVIEW") == 0 || FieldUIType.ToUpper().CompareTo("CHECKBOX") == 0)
                    {
                        // As in the one-argument overload, the converted string replaces the value
                        // only when it is non-empty.
                        _FormFacade.ConvertDelimiterSeparatorToSeparator(FieldValue, ",", out delimitedValue, out splitString, false);
                        if (!string.IsNullOrEmpty(delimitedValue))
                        {
                            FieldValue = delimitedValue;
                        }
                    }
                }


                // Fields with no value produce no row at all, unlike the one-argument overload,
                // which renders every element.
                if (!string.IsNullOrEmpty(FieldValue))
                {                   
                    ALSolutionCommon.EncodeSpecialCharacters(ref FieldValue); 
                    FieldValue = FieldValue.Replace("\n", "<br/>");
                    // Color falls back to black when the attribute is absent or empty.
                    Color = ((XmlElement)node).GetAttribute("Color");
                    if (string.IsNullOrEmpty(Color))
                    {
                        Color = "black";
                    }
                    // Label precedence: a non-empty DisplayTextID is resolved from ALResource,
                    // then the DisplayText attribute, then the element's local name. The chosen
                    // text is then passed through TrimAndReplaceSpecialChars.
                    if (node.Attributes.GetNamedItem("DisplayTextID") == null || string.IsNullOrEmpty(node.Attributes.GetNamedItem("DisplayTextID").Value))
                    {
                        if (node.Attributes.GetNamedItem("DisplayText") != null)
                        {
                            DisplayText = node.Attributes.GetNamedItem("DisplayText").Value;
                        }
                        else
                        {
                            DisplayText = node.LocalName;
                        }
                    }
                    else
                    {
                        DisplayText = Localization.GetString("ALResource", TenantName, node.Attributes.GetNamedItem("DisplayTextID").Value);
                    }
                    DisplayText = ALSolutionCommon.TrimAndReplaceSpecialChars(DisplayText);
                    strBuilder.Append("<tr valign='top'>");

                    strBuilder.AppendFormat("<td class=\"Text\" style=\"vertical-align:top;\">{0}: ", DisplayText);
                    strBuilder.AppendFormat("<span style=\"color:{0};vertical-align:top;\" class=\"Text\">", Color);

                    if (node.Attributes.GetNamedItem("IsBold") != null && node.Attributes.GetNamedItem("IsBold").Value.ToUpper().Equals("YES"))
                    {
                        IsBold = true;
                    }
                    if (node.Attributes.GetNamedItem("IsItalic") != null && node.Attributes.GetNamedItem("IsItalic").Value.ToUpper().Equals("YES"))
                    {
                        IsItalic = true;
                    }

                    // Bold wraps italic and the tags close in reverse order, keeping the markup
                    // nested.
                    if (IsBold)
                    {
                        strBuilder.Append("<b>");
                    }

                    if (IsItalic)
                    {
                        strBuilder.Append("<i>");
                    }

                    strBuilder.Append(FieldValue);

                    if (IsItalic)
                    {
                        strBuilder.Append("</i>");
                    }

                    if (IsBold)
                    {
                        strBuilder.Append("</b>");
                    }

                    strBuilder.Append("</span>");
                    strBuilder.Append("</td>");

                    strBuilder.Append("</tr>");
                }
            }


            // In Outbox mode the download-time row is always appended after the fields, even with
            // no FILESIZE field, in which case the count formatted is 0.
            if (_ScreenMode == AssetList_ScreenMode.Outbox)
            {
                // Uses the same rounding as the other overload, so 20 KB gives ceil(2.857) = 3.
                double numminute = Math.Ceiling(numDownloadFileSizeKB / 7);
                strBuilder.Append("<tr valign='top'>");
                strBuilder.Append("<td class=\"Text\" style=\"vertical-align:top;\">");
                if (string.IsNullOrEmpty(LocalisedVal_AppDownLoadTime))
                {
                    LocalisedVal_AppDownLoadTime = Localization.GetString("ALResource", TenantName, "DAM_DownloadZipFiles_ApproximateDownloadTime");
                }
                strBuilder.AppendFormat("{0}: ", LocalisedVal_AppDownLoadTime);
                strBuilder.Append("<span style=\"color:black;vertical-align:top;\" class=\"Text\" >");
                strBuilder.AppendFormat(GetFormattedDownloadedTime((long)numminute));
                strBuilder.Append("</span>");
                strBuilder.Append("</td>");
                strBuilder.Append("</tr>");
                // The lock row uses the localized Error label and red text, built from the same
                // error resource id as in the other overload.
                if (IsAssetLocked)
                {
                    string errorcode = objSolutionCommon.GenerateResourceIDFromErrorCode("DAM", "DAMSOLUTION", "DIGITALASSETLOCKED");
                    strBuilder.Append("<tr valign='top'>");
                    strBuilder.AppendFormat("<td class=\"Text\" style=\"vertical-align:top;\">{0}: ", Localization.GetString("ALResource", TenantName, "Error_Shared"));
                    strBuilder.Append("<span style=\"color:#ff0000;vertical-align:top;\" class=\"Text\" >");
                    strBuilder.Append(Localization.GetString("ALErrorResource", TenantName, errorcode));
                    strBuilder.Append("</span>");
                    strBuilder.Append("</td>");
                    strBuilder.Append("</tr>");

                }
            }

            strBuilder.Append("</table>");
            return strBuilder.ToString();
        }

        /// <summary>
        /// Formats the dates
        /// </summary>
        /// <param name="Value">Date value Ref param</param>
        /// <param name="FieldNode">Date XML</param>
        private void GetValue(ref string Value, XmlNode FieldNode)
        {
            System.Globalization.CultureInfo objDateCultureInfo = null;
            XmlNode _Node = null;
            string _strDateDay = "";
            string _strDateMonth = "";
            string _strDateYear = "";
            string sDateFormat = null;
            string sCulture = null;

            // DAY is read first and the other parts only when it exists. Value changes only if all
            // three parts have text, so callers keep their prior value otherwise.
            _Node = FieldNode.SelectSingleNode("DAY");
            if (_Node != null)
            {
                _strDateDay = _Node.InnerText;
                _Node = FieldNode.SelectSingleNode("MONTH");
                if (_Node != null)
                {
                    _strDateMonth = _Node.InnerText;
                }

                _Node = FieldNode.SelectSingleNode("YEAR");
                if (_Node != null)
                {
                    _strDateYear = _Node.InnerText;
                }

                if (!string.IsNullOrEmpty(_strDateDay) && !string.IsNullOrEmpty(_strDateMonth) && !string.IsNullOrEmpty(_strDateYear))
                {
                    // GetFormatDetails returns the tenant's date format and fills sCulture by ref;
                    // that culture name builds the CultureInfo passed to FormatDateField with the
                    // three parts.
                    sDateFormat = ALCommon.GetFormatDetails(TenantName, ref sCulture);
                    objDateCultureInfo = new System.Globalization.CultureInfo(sCulture);
                    Value = ALCommon.FormatDateField(sDateFormat, _strDateDay, _strDateMonth, _strDateYear, objDateCultureInfo);
                }
            }
        }

        /// <summary>
        /// This method is used to get thumbnails of Collections/Assets/Sections & Update result document with these values
        /// </summary>
        /// <param name="Document">Document to be updated</param>
        public void GetThumbnailAndUpdateSearchResults(ref XmlDocument Document)
        {
            #region Variables
            XmlNode objNode = null;
            XmlNodeList objNodes = null;
            XmlNode tmpFileNode = null;
            string strFilePath = "";
            string filePath = "";
            string downloadFile = "";
            XmlNode objThumbnailFileNode = null;

            XmlNode tmpNode = null;
            string strFileFormatNode = null;
            string strDownloadFilePath = null;

            // modifiedOnDate is only read after XmlToDateTime assigns it, so its DateTime.Now
            // start value never reaches a file name.
            DateTime modifiedOnDate = DateTime.Now;
            XmlNode modifiedDateNode = null;
            string downloadedFilename = null;
            #endregion Variables
            // The download folder path, the file transfer helper and the ObjFileFacade field are
            // set up once and shared by every GetThumbnailFile call below; the transfer's
            // DownloadFileName is set before each download.
            strDownloadFilePath = ALSolutionCommon.GetDownloadFilePath(TenantName);
            Welbeza.Solutions.Facade.CommonFacade.FileTransfer _FileTransfer = null;
            _FileTransfer = new Welbeza.Solutions.Facade.CommonFacade.FileTransfer(SessionID, UserID, TenantName, CurrentLanguage);
            _FileTransfer.GetFilePath = strDownloadFilePath;
            ObjFileFacade = new CommonFacade.FileFacade(SessionID, UserID, TenantName, CurrentLanguage);

            #region SectionThumbnail
            // Sections never look up files: each SECTION receives the theme's default section
            // image path built from TenantName and ThemeName.
            objNode = Document.SelectSingleNode("SEARCHOUTPUTXML/SECTIONCOLLECTION");
            if (objNode != null)
            {
                objNodes = objNode.SelectNodes("SECTION");
                foreach (XmlNode childNode in objNodes)
                {
                    filePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/Default_SectionThumbnail.gif";
                    objThumbnailFileNode = Document.CreateNode(XmlNodeType.Element, "THUMBNAILFILE", "");
                    objThumbnailFileNode.InnerText = filePath;
                    childNode.AppendChild(objThumbnailFileNode);
                }
            }
            #endregion

            #region CollectionThumbnail
            objNode = Document.SelectSingleNode("SEARCHOUTPUTXML/COLLECTIONCOLLECTION");
            if (objNode != null)
            {
                // GetThumbnailFileTillOutBox runs on the whole collection list before the
                // per-collection loop.
                GetThumbnailFileTillOutBox(objNode);
                objNodes = objNode.SelectNodes("COLLECTION");
                // nextNumber is a field shared by the collection and asset passes; it restarts at
                // 1 for each list and cycles from 1 to maxDomainCount, so with maxDomainCount 3
                // the real thumbnails get 1, 2, 3, 1, 2 and so on. Default images do not advance
                // it.
                nextNumber = 1;
                foreach (XmlNode childNode in objNodes)
                {
                    filePath = "";
                    // The first FILESYSTEM descendant anywhere below the collection supplies the
                    // thumbnail; its first child must have OBJECTID and NAME children, since their
                    // InnerText is read without null checks.
                    tmpFileNode = childNode.SelectSingleNode("descendant::FILESYSTEM");
                    if (tmpFileNode != null)
                    {
                        if (!string.IsNullOrEmpty(tmpFileNode.InnerXml))
                        {
                            //170934 - Current branch focus implementation 
                            downloadedFilename = null;

                            // downloadedFilename is cleared per collection so a timestamp never
                            // carries over; when MODIFIEDON has a YEAR part, its date becomes a
                            // 14-digit yyyyMMddHHmmss suffix.
                            modifiedDateNode = tmpFileNode.FirstChild.SelectSingleNode("MODIFIEDON");
                            if (modifiedDateNode != null && modifiedDateNode.SelectSingleNode("YEAR") != null)
                            {
                                modifiedOnDate = ALCommon.XmlToDateTime(modifiedDateNode);
                                downloadedFilename = modifiedOnDate.ToString("yyyyMMddHHmmss");
                            }


                            if (string.IsNullOrEmpty(downloadedFilename))
                            {
                                downloadFile = tmpFileNode.FirstChild.SelectSingleNode("OBJECTID").InnerText + "." + GetFileExtension(tmpFileNode.FirstChild.SelectSingleNode("NAME").InnerText);
                            }
                            else
                            {
                                // With a timestamp the name is OBJECTID_stamp.extension, for
                                // example 42_ followed by 14 digits and the extension from
                                // GetFileExtension; without one it is OBJECTID.extension.
                                downloadFile = tmpFileNode.FirstChild.SelectSingleNode("OBJECTID").InnerText + "_" + downloadedFilename + "." + GetFileExtension(tmpFileNode.FirstChild.SelectSingleNode("NAME").InnerText);
                            }

                            // Plus signs are turned into spaces before the name is used for the
                            // local existence check and for the download.
                            downloadFile = downloadFile.Replace("+", " ");
                            strFilePath = ALSolutionCommon.GetDownloadFilePath(TenantName) + "/" + downloadFile;
                            // A missing local file is fetched through GetThumbnailFile with
                            // DownloadFileName set; an existing one is linked through the HTTP
                            // download path instead.
                            if (!File.Exists(strFilePath))
                            {
                                _FileTransfer.DownloadFileName = downloadFile;
                                filePath = GetThumbnailFile(tmpFileNode, ref _FileTransfer, ref ObjFileFacade);
                            }
                            else
                            {
                                // UrlEncode writes spaces as plus signs, which are then turned
                                // back into spaces: "a b.jpg" encodes to "a+b.jpg" and ends as "a
                                // b.jpg", while other reserved characters stay percent-encoded.
                                downloadFile = HttpUtility.UrlEncode(downloadFile);
                                downloadFile = downloadFile.Replace("+", " ");
                                filePath = ALSolutionCommon.GetHTTPDownloadFilePath(TenantName) + "/" + downloadFile;
                            }
                        }
                    }
                    // An empty path, from missing FILESYSTEM data or an empty GetThumbnailFile
                    // result, falls back to the theme's default collection image.
                    if (string.IsNullOrEmpty(filePath))
                    {
                        filePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/Default_CollectionThumbnail.gif";
                    }
                    else
                    {
                        // checkForMultipleDomain receives the counter value before it is advanced.
                        filePath = checkForMultipleDomain(filePath, nextNumber);
                        if (nextNumber >= maxDomainCount)
                        {
                            nextNumber = 1;
                        }
                        else
                        {
                            nextNumber++;
                        }
                    }

                    // Every COLLECTION gets exactly one THUMBNAILFILE element, either the default
                    // or a real path.
                    objThumbnailFileNode = Document.CreateNode(XmlNodeType.Element, "THUMBNAILFILE", "");
                    objThumbnailFileNode.InnerText = filePath;
                    childNode.AppendChild(objThumbnailFileNode);
                }
            }
            #endregion

            #region AssetThumbnail
            objNode = Document.SelectSingleNode("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION");
            if (objNode != null)
            {
                //Added: 08-May-2013 to get all the asset thumbnails to outbox directory
                if (!GetThumbnailsOnDemand)
                {
                    GetThumbnailFileTillOutBox(objNode);
                }
                // When GetThumbnailsOnDemand is set, the bulk fetch is skipped and assets that
                // have a current thumbnail rendition get no THUMBNAILFILE element here.
                objNodes = objNode.SelectNodes("DIGITALASSET");
                nextNumber = 1;
                foreach (XmlNode childNode in objNodes)
                {
                    filePath = "";
                    // The thumbnail comes from the current thumbnail rendition; its file name is
                    // OBJECTID.extension with no timestamp suffix, unlike collections.
                    tmpFileNode = childNode.SelectSingleNode("DIGITALASSET_CURRENTTHUMBNAILRENDITION/ASSETRENDITION/FILESYSTEM");
                    if (!GetThumbnailsOnDemand && tmpFileNode != null)
                    {
                        downloadFile = tmpFileNode.FirstChild.SelectSingleNode("OBJECTID").InnerText + "." + GetFileExtension(tmpFileNode.FirstChild.SelectSingleNode("NAME").InnerText);
                        downloadFile = downloadFile.Replace("+", " ");
                        strFilePath = ALSolutionCommon.GetDownloadFilePath(TenantName) + "/" + downloadFile;
                        if (!File.Exists(strFilePath))
                        {
                            _FileTransfer.DownloadFileName = downloadFile;
                            filePath = GetThumbnailFile(tmpFileNode, ref _FileTransfer, ref ObjFileFacade);
                        }
                        else
                        {
                            downloadFile = HttpUtility.UrlEncode(downloadFile);
                            downloadFile = downloadFile.Replace("+", " ");
                            filePath = ALSolutionCommon.GetHTTPDownloadFilePath(TenantName) + "/" + downloadFile;
                        }
                    }
                    // With no thumbnail rendition, a default image matching the file format is
                    // chosen: first from the Original rendition of the current revision, else from
                    // the current original rendition's FILEFORMAT.
                    if (tmpFileNode == null)
                    {
                        //Check for original file format
                        tmpNode = childNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION/RENDITIONTYPE[text()='Original']");
                        if (tmpNode == null)
                        {
                            //Assign from original rendition file format
                            tmpNode = childNode.SelectSingleNode("DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/FILEFORMAT");
                        }
                        if (tmpNode != null)
                        {
                            // Both lookups end by reading FILEFORMAT from the rendition: the first
                            // climbs from RENDITIONTYPE to its parent, the second climbs from
                            // FILEFORMAT and selects it again.
                            tmpNode = tmpNode.ParentNode;
                            tmpNode = tmpNode.SelectSingleNode("FILEFORMAT");
                            if (tmpNode != null)
                            {
                                strFileFormatNode = tmpNode.InnerText;
                                filePath = GetDefaultThumbnailAccordingToFileFormat(strFileFormatNode);
                            }
                        }

                        // Only a format-specific image advances the domain counter; the theme's
                        // default asset image does not.
                        if (string.IsNullOrEmpty(filePath))//bug fix 116326
                        {
                            filePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/Default_AssetThumbnail.gif";
                        }
                        else
                        {
                            filePath = checkForMultipleDomain(filePath, nextNumber);
                            if (nextNumber >= maxDomainCount)
                            {
                                nextNumber = 1;
                            }
                            else
                            {
                                nextNumber++;
                            }
                        }
                        // Assets without a thumbnail rendition always get one THUMBNAILFILE
                        // element, whatever the on-demand setting.
                        objThumbnailFileNode = Document.CreateNode(XmlNodeType.Element, "THUMBNAILFILE", "");
                        objThumbnailFileNode.InnerText = filePath;
                        childNode.AppendChild(objThumbnailFileNode);
                    }

                    else if (!GetThumbnailsOnDemand && !string.IsNullOrEmpty(filePath))
                    {
                        // A real thumbnail path is cycled across domains the same way; if
                        // GetThumbnailFile returned an empty path, no element is appended.
                        filePath = checkForMultipleDomain(filePath, nextNumber);
                        if (nextNumber >= maxDomainCount)
                        {
                            nextNumber = 1;
                        }
                        else
                        {
                            nextNumber++;
                        }
                        objThumbnailFileNode = Document.CreateNode(XmlNodeType.Element, "THUMBNAILFILE", "");
                        objThumbnailFileNode.InnerText = filePath;
                        childNode.AppendChild(objThumbnailFileNode);
                    }


                    //Check for Linked assets
                    XmlNodeList nodelist = childNode.SelectNodes("DIGITALASSET_LINKASSET/DIGITALASSET/SECTION_DIGITALASSET/SECTION");
                    // Every asset gets a LINKEDASSETCOUNT element holding the number of SECTION
                    // nodes reached through its linked assets, 0 when there are none.
                    objThumbnailFileNode = Document.CreateNode(XmlNodeType.Element, "LINKEDASSETCOUNT", "");
                    objThumbnailFileNode.InnerText = nodelist.Count.ToString();
                    childNode.AppendChild(objThumbnailFileNode);
                }
            }
            #endregion
        }

        #endregion Public Methods
    }
}
