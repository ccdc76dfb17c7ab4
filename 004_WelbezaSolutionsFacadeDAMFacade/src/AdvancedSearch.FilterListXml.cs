/*
 * Builds and maintains the XML that describes the advanced-search filter grid, and turns that grid
 * back into filter clauses. GenerateListXMLWithoutData writes an empty grid of eleven columns, and
 * AddNewRow appends numbered blank rows. GenerateListXMLWithData refills rows from a saved FILTER
 * query, and GetDataFromListXML reads the posted grid back into FILTER elements. Each method that
 * changes the grid stores the finished XML with AdvSearchStateObject.SetStateData under the key
 * m_ListType. AddNewRow and GenerateListXMLWithData start from GetListXML(), so each step builds
 * on the grid stored before it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.UGMFacade;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    public partial class AdvancedSearch : DamFacadeBase
    {
        #region -- Local Variables --


        #endregion

        #region -- Public Methods --

        /// <summary>
        /// To provided empty XML. Generate list XML without any records.
        /// </summary>
        /// <returns>List Xml.</returns>
        public string GenerateListXMLWithoutData(bool AddDefaultEmptyRows)
        {
            StringBuilder ListXml = null;
            string strXml = null;
            string noneText = null;

            try
            {
                // Localized caption used in the Operator column's placeholder item.
                noneText = Welbeza.Localization.GetString("ALResource", TenantName, "Select_Shared");

                ListXml = new StringBuilder();
                // A blank or whitespace-only heading falls back to m_ListType as the List Name, so
                // the Name attribute is never empty.
                if (m_ListHeading == null || m_ListHeading.Trim() == "")
                    ListXml.AppendFormat("<List Name=\"{0}\" NumberOfRows=\"0\" ErrorMessageID=\"ERR_DAM_AdvancedSearch_NoFiltersPresent\" GridLines=\"Yes\" EnableDragDrop=\"False\" EnableColumnDragDrop=\"False\" EnableIterators=\"False\">", m_ListType);
                else
                    ListXml.AppendFormat("<List Name=\"{0}\" NumberOfRows=\"0\" ErrorMessageID=\"ERR_DAM_AdvancedSearch_NoFiltersPresent\" GridLines=\"Yes\" EnableDragDrop=\"False\" EnableColumnDragDrop=\"False\" EnableIterators=\"False\">", m_ListHeading);

                // The checkbox selection name is "CB_" followed by m_ListType, so it stays the
                // same whichever text the List Name takes.
                ListXml.AppendFormat("<Header SelectionType=\"CheckBox\" SelectAll=\"Yes\" SelectionName=\"CB_{0}\">", m_ListType);

                //Column 1
                ListXml.Append("<Column DisplayState=\"No\" DisplayValue=\"\" Align=\"left\" Valign=\"Middle\" RowAlign=\"left\" RowValign=\"middle\" Order=\"1\" Name=\"SequenceNo\" Width=\"1%\" ApplySort=\"False\" UIType=\"TEXT\" />");

                //Column 2
                ListXml.AppendFormat("<Column DisplayState=\"Yes\" DisplayValue=\"Source\" DisplayTextID=\"DAM_AdvancedSearch_Source\" Align=\"left\" Valign=\"Middle\" RowAlign=\"left\" RowValign=\"middle\" Order=\"2\" Name=\"Source\" Width=\"20%\" ApplySort=\"False\" UIType=\"DROPDOWNLIST\" COLUMNCONTENTTYPE=\"UserDefined\" EventType=\"onchange\" EventHandler=\"javascript:SetAttributesBasedOnSource(this);\">");

                //Type Data items
                ListXml.Append(getTypeAttributeName());

                // The Source column is the only one whose options are filled here, from
                // getTypeAttributeName; Attribute and Operator options depend on what the user
                // picks in the column before them.
                ListXml.Append("</Column>");

                //Column 3
                ListXml.AppendFormat("<Column DisplayState=\"Yes\" DisplayValue=\"Attribute\" DisplayTextID=\"DAM_AdvancedSearch_Attribute\" Align=\"left\" Valign=\"Middle\" RowAlign=\"left\" RowValign=\"middle\" Order=\"3\" Name=\"Attribute\" Width=\"20%\" ApplySort=\"False\" UIType=\"DROPDOWNLIST\" COLUMNCONTENTTYPE=\"UserDefined\" EventType=\"onchange\" EventHandler=\"javascript:SetOperatorsBasedOnAttribute(this);\">");
                ListXml.Append("</Column>");

                //Column 4
                ListXml.AppendFormat("<Column DisplayState=\"Yes\" DisplayValue=\"Operator\" DisplayTextID=\"DAM_AdvancedSearch_Operator\" Align=\"left\" Valign=\"Middle\" RowAlign=\"left\" RowValign=\"middle\" Order=\"4\" Name=\"Operator\" Width=\"20%\" ControlWidth=\"22\" ApplySort=\"False\" UIType=\"DROPDOWNLIST\" COLUMNCONTENTTYPE=\"UserDefined\" EventType=\"onchange\" EventHandler=\"javascript:SetValueControlsBasedOnOperator(this);\">");

                // The Operator column starts with a single placeholder item, shown as "---" + the
                // localized text + "---", with an empty value.
                ListXml.AppendFormat("<Item Text=\"---{0}---\" Value=\"\" />", noneText);

                ListXml.Append("</Column>");

                //Column 5
                ListXml.AppendFormat("<Column DisplayState=\"Yes\" DisplayValue=\"AttributeValue\" DisplayTextID=\"DAM_AdvancedSearch_AttributeValue\" Align=\"left\" Valign=\"Middle\" RowAlign=\"left\" RowValign=\"middle\" Order=\"5\" Name=\"AttributeValue\" Width=\"40%\" ControlWidth=\"24\" ApplySort=\"False\" UIType=\"HTML\" COLUMNCONTENTTYPE=\"UserDefined\" HTMLDecoding=\"True\"/>");

                //Column 6
                ListXml.Append("<Column  DisplayState=\"No\" DisplayValue=\"Field Data Type\" Align=\"middle\" Valign=\"top\" RowAlign=\"left\" RowValign=\"top\" Order=\"6\" Name=\"AttributeDataType\" Width=\"1%\" ApplySort=\"False\" UIType=\"TEXT\"/>");

                //Column 7
                ListXml.Append("<Column  DisplayState=\"No\" DisplayValue=\"Object Type\" Align=\"middle\" Valign=\"top\" RowAlign=\"left\" RowValign=\"top\" Order=\"7\" Name=\"ObjectType\" Width=\"1%\" ApplySort=\"False\" UIType=\"TEXT\"/>");

                //Column 8
                ListXml.Append("<Column  DisplayState=\"No\" DisplayValue=\"Primary Key\" Align=\"middle\" Valign=\"top\" RowAlign=\"left\" RowValign=\"top\" Order=\"8\" Name=\"PrimaryKey\" Width=\"1%\" ApplySort=\"False\" UIType=\"TEXT\"/>");

                //Column 9
                ListXml.Append("<Column  DisplayState=\"No\" DisplayValue=\"Object Name\" Align=\"middle\" Valign=\"top\" RowAlign=\"left\" RowValign=\"top\" Order=\"9\" Name=\"ObjectName\" Width=\"1%\" ApplySort=\"False\" UIType=\"TEXT\"/>");

                //Column 10
                ListXml.Append("<Column  DisplayState=\"No\" DisplayValue=\"Parent Object Name\" Align=\"middle\" Valign=\"top\" RowAlign=\"left\" RowValign=\"top\" Order=\"10\" Name=\"ParentEntityTypeName\" Width=\"1%\" ApplySort=\"False\" UIType=\"TEXT\"/>");

                //Column 11
                ListXml.Append("<Column  DisplayState=\"No\" DisplayValue=\"Field UI Type\" Align=\"middle\" Valign=\"top\" RowAlign=\"left\" RowValign=\"top\" Order=\"11\" Name=\"FieldUIType\" Width=\"1%\" ApplySort=\"False\" UIType=\"TEXT\"/>");

                // Columns 6 to 11 are hidden (DisplayState="No") and carry per-row metadata that
                // GenerateListXMLWithData and GetDataFromListXML read back through each column's
                // SelectedValue.
                ListXml.Append("</Header>");

                // Data
                ListXml.Append("<Data GroupLevel=\"1\">");
                // One group with EndRow 0 matches NumberOfRows 0 on the List element; AddNewRow
                // later raises both to the new row count.
                ListXml.Append("<Group Value=\"None\" EndRow=\"0\">");
                ListXml.Append("</Group>");
                ListXml.Append("</Data>");
                ListXml.Append("</List>");

                // The empty grid is stored before AddNewRow runs, because AddNewRow loads its
                // starting document from GetListXML() and writes its result back under the same
                // key.
                AdvSearchStateObject.SetStateData(m_ListType, ListXml.ToString());

                if (AddDefaultEmptyRows == true)
                {
                    // With the flag set, three blank rows are appended, giving rows with Order 1,
                    // 2 and 3.
                    AddNewRow(3);
                }

                // The returned XML is read back through GetListXML() so that it includes any rows
                // AddNewRow just added.
                strXml = GetListXML();
            }
            catch (Exception Ex) { throw Ex; }

            return strXml;
        }

        /// <summary>
        /// To generate list xml with data.
        /// </summary>
        /// <param name="ListQueryNode">List Query Node</param>
        /// <param name="StateFlag">State Flag</param>
        public void GenerateListXMLWithData(XmlNode ListQueryNode, bool StateFlag)
        {
            XmlDocument ListDoc = null;
            XmlElement NewNode = null;
            string ReceivedOrderNo = null;
            string AttributeInternalReference = null;
            string AttributeOperator = null;
            string ObjectName = null;
            string strSource = null;
            string ObjectType = null;
            XmlNode RowOrderElement = null;
            XmlNode ColumnElement = null;
            XmlNode RowMatchingOrder = null;
            XmlNode ChangedNodeList = null;
            int RowAvaliable;
            string AttributeDataType = null;
            string FieldUIType = null;
            string AttributeValue = null;
            string AttributeDisplayValue = null;

            string oFilePath = null;
            string strFileName = null;
            Welbeza.CustomControls.HelperClasses.Formats objInfo = null;

            try
            {
                // The format file gives the column date format. If the file is missing,
                // strDateFormat keeps whatever value it already had.
                oFilePath = Welbeza.ALCommon.GetFormatDetails(TenantName, ref strFileName);

                if (System.IO.File.Exists(oFilePath))
                {
                    objInfo = new Welbeza.CustomControls.HelperClasses.Formats(oFilePath);
                    strDateFormat = objInfo.ColumnDateFieldFormat;
                    if (!string.IsNullOrEmpty(strDateFormat))
                    {
                        // The date format is kept in upper case in the shared strDateFormat field.
                        strDateFormat = strDateFormat.ToUpper();
                    }
                }


                ListDoc = new XmlDocument();

                // With StateFlag false the currently stored grid is reused. With it true, a fresh
                // grid with three blank rows replaces it.
                if (!StateFlag)
                {
                    ListDoc.LoadXml(GetListXML());
                }
                else
                {
                    ListDoc.LoadXml(GenerateListXMLWithoutData(true));
                }

                // When ListQueryNode is null no rows are changed, and the starting document is
                // stored unchanged at the end.
                if (ListQueryNode != null)
                {

                    StringBuilder CriteriaString = new StringBuilder();

                    NewNode = (XmlElement)ListDoc.SelectSingleNode("//List");

                    if (NewNode != null)
                    {
                        ////Newly Added for appending rows
                        RowAvaliable = (ListQueryNode.SelectNodes("//FILTER").Count
                                         - Convert.ToInt32(NewNode.Attributes["NumberOfRows"].Value));
                        // The query's "//FILTER" expression searches the whole document that
                        // ListQueryNode belongs to. Example: 5 FILTER nodes against NumberOfRows 3
                        // gives 2, so two rows are added. A zero or negative difference adds none.
                        if (RowAvaliable > 0)
                        {
                            AddNewRow(RowAvaliable);
                            // AddNewRow stores its result in state, so ListDoc is reloaded to pick
                            // up the new rows before they are matched.
                            ListDoc.LoadXml(GetListXML());
                        }

                        foreach (XmlNode CurNode in ListQueryNode.SelectNodes("//FILTER"))
                        {
                            AttributeDisplayValue = null;
                            // Each FILTER must have an ORDER child; its text chooses which grid
                            // row the filter refills.
                            ReceivedOrderNo = CurNode.SelectSingleNode("ORDER").InnerText;
                            RowMatchingOrder = ListDoc.SelectSingleNode("//List/Data/Group");
                            // The "//" expression searches the whole ListDoc for the row whose
                            // Order attribute equals the filter's ORDER text.
                            ChangedNodeList = RowMatchingOrder.SelectSingleNode("//Row[@Order='" + ReceivedOrderNo + "']");

                            RowOrderElement = ListDoc.CreateElement("Row");

                            // A filter whose ORDER matches no row is skipped without any error.
                            if (ChangedNodeList != null)
                            {
                                // The replacement row copies the existing row's column markup and
                                // sets Order and SelectionValue to the received order number.
                                RowOrderElement.InnerXml = ChangedNodeList.InnerXml;
                                ((XmlElement)RowOrderElement).SetAttribute("Order", ReceivedOrderNo);
                                ((XmlElement)RowOrderElement).SetAttribute("SelectionValue", ReceivedOrderNo);

                                ColumnElement = ChangedNodeList.SelectSingleNode("Column[@Name='Source']");
                                string strValue = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;
                                string strText = ColumnElement.Attributes.GetNamedItem("SelectedText").Value;
                                // The Source column's display text, not its value, is what
                                // setAttributeValues receives as the source.
                                strSource = strText;

                                ColumnElement = ChangedNodeList.SelectSingleNode("Column[@Name='Attribute']");
                                // The Attribute column's SelectedValue serves as the attribute's
                                // internal reference.
                                AttributeInternalReference = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;
                                strText = ColumnElement.Attributes.GetNamedItem("SelectedText").Value;

                                ColumnElement = ChangedNodeList.SelectSingleNode("Column[@Name='Operator']");
                                // Only the Operator column's SelectedValue reaches
                                // setAttributeValues; the SelectedText read below is not passed
                                // on.
                                AttributeOperator = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;
                                strText = ColumnElement.Attributes.GetNamedItem("SelectedText").Value;

                                // The hidden columns give the data type, UI type, object type and
                                // object name, which setAttributeValues needs to build the value
                                // control.
                                ColumnElement = ChangedNodeList.SelectSingleNode("Column[@Name='AttributeDataType']");
                                AttributeDataType = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;

                                ColumnElement = ChangedNodeList.SelectSingleNode("Column[@Name='FieldUIType']");
                                FieldUIType = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;

                                ColumnElement = ChangedNodeList.SelectSingleNode("Column[@Name='ObjectType']");
                                ObjectType = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;

                                ColumnElement = ChangedNodeList.SelectSingleNode("Column[@Name='PrimaryKey']");
                                strValue = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;

                                ColumnElement = ChangedNodeList.SelectSingleNode("Column[@Name='ObjectName']");
                                ObjectName = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;

                                ColumnElement = ChangedNodeList.SelectSingleNode("Column[@Name='ParentEntityTypeName']");
                                strValue = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;

                                // Each FILTER must have an ATTRIBUTEVALUE child.
                                // ATTRIBUTEDISPLAYVALUE is optional and stays null when absent,
                                // because it is reset at the top of each pass.
                                AttributeValue = CurNode.SelectSingleNode("ATTRIBUTEVALUE").InnerText;
                                if (CurNode.SelectSingleNode("ATTRIBUTEDISPLAYVALUE") != null)
                                {
                                    AttributeDisplayValue = CurNode.SelectSingleNode("ATTRIBUTEDISPLAYVALUE").InnerText;
                                }

                                ColumnElement = RowOrderElement.SelectSingleNode("//Column[@Name='AttributeValue']");
                                // setAttributeValues receives the value column's current markup
                                // together with the row's metadata, and its result becomes the
                                // text content of that column.
                                ColumnElement.InnerText = setAttributeValues(ColumnElement.OuterXml, AttributeValue, AttributeOperator, ReceivedOrderNo, ObjectType, ObjectName, strSource, AttributeInternalReference, AttributeDataType, FieldUIType, AttributeDisplayValue);
                                // The rebuilt row takes the matched row's place in its parent
                                // group, so row order and row count stay the same.
                                ChangedNodeList.ParentNode.ReplaceChild(RowOrderElement, ChangedNodeList);
                            }

                        }
                    }

                }
                // The document is stored after every call, even when no FILTER matched a row.
                AdvSearchStateObject.SetStateData(m_ListType, ListDoc.OuterXml);
            }
            catch (Exception Ex) { throw Ex; }
        }

        /// <summary>
        /// To get data from list XML.
        /// </summary>
        /// <param name="ListXml">List XML</param>
        /// <param name="FieldValueXml">Field Value XML</param>
        /// <param name="ClauseDoc">Clause doc.</param>
        /// <param name="ErrorMessage">Error Message.</param>
        /// <returns>Processing status (True for success, False for failure).</returns>
        public bool GetDataFromListXML(string ListXml, string FieldValueXml, ref XmlDocument ClauseDoc, ref string ErrorMessage)
        {
            XmlNode AdvSearchStateNode = null;
            XmlNodeList RowList = null;
            XmlElement FilterElement = null;
            XmlElement OrderElement = null;
            XmlElement MatchValue = null;
            XmlNode ColumnElement = null;
            string selectedDataSource = null;
            string AttributeName = null;
            string AttributeOperator = null;
            string AttributeValue = null;
            string AttributeDataType = null;
            string SelectOrder = null;
            XmlNode ClauseRootNode = null;
            string attributeTitle = null;
            string searchDisplayValue = null;
            bool IsHierarchyField = false;
            try
            {
                // ErrorMessage is cleared on entry and never set again here.
                ErrorMessage = null;

                // The posted grid XML replaces the stored state first, so the lookup below reads
                // exactly what the caller passed in.
                AdvSearchStateObject.SetStateData(m_ListType, ListXml);

                // The grid is found in the state document under STATE/DATA, in the entry whose
                // Name attribute equals m_ListType.
                AdvSearchStateNode = AdvSearchStateObject.StateXMLDoc.SelectSingleNode("STATE/DATA[@Name='" + m_ListType + "']");

                if (AdvSearchStateNode != null)
                {
                    RowList = AdvSearchStateNode.SelectNodes("List/Data/Group/Row");

                    if (RowList.Count > 0)
                    {
                        // ClauseDoc must already have a root element; one child element named
                        // after m_ListType is added under it to hold every FILTER.
                        ClauseRootNode = ClauseDoc.DocumentElement;

                        MatchValue = ClauseDoc.CreateElement(m_ListType);

                        ClauseRootNode.AppendChild(MatchValue);

                        // index counts every row, including rows skipped for having no source, and
                        // is passed to getAttributeValue as the row's position.
                        int index = 0;

                        foreach (XmlNode RowNode in RowList)
                        {
                            index++;
                            ColumnElement = RowNode.SelectSingleNode("Column[@Name='Source']");
                            selectedDataSource = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;
                            searchDisplayValue = null;
                            // Rows with an empty Source selection produce no FILTER, so blank
                            // default rows are ignored.
                            if (!string.IsNullOrEmpty(selectedDataSource))
                            {
                                FilterElement = ClauseDoc.CreateElement("FILTER");

                                OrderElement = ClauseDoc.CreateElement("ORDER");
                                // ORDER takes the row's Order attribute, which is what
                                // GenerateListXMLWithData later matches against when it restores
                                // the grid.
                                OrderElement.InnerText = RowNode.Attributes["Order"].Value;
                                FilterElement.AppendChild(OrderElement);

                                // The source's display text is taken before ColumnElement moves on
                                // to the other columns, and is used to decide whether the field is
                                // a named hierarchy field.
                                attributeTitle = ColumnElement.Attributes.GetNamedItem("SelectedText").Value;
                                ColumnElement = RowNode.SelectSingleNode("Column[@Name='Attribute']");
                                AttributeName = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;
                                ColumnElement = RowNode.SelectSingleNode("Column[@Name='Operator']");
                                AttributeOperator = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;
                                ColumnElement = RowNode.SelectSingleNode("Column[@Name='AttributeDataType']");
                                AttributeDataType = ColumnElement.Attributes.GetNamedItem("SelectedValue").Value;

                                ColumnElement = RowNode.SelectSingleNode("Column[@Name='AttributeValue']");
                                if (ColumnElement != null)
                                {
                                    IsHierarchyField = isNamedHierarchyField(attributeTitle, AttributeName);
                                    // getAttributeValue reads the entered value from FieldValueXml
                                    // for this row. It may also change selectedDataSource,
                                    // SelectOrder and searchDisplayValue through its ref
                                    // parameters.
                                    AttributeValue = getAttributeValue(AttributeName, AttributeDataType, FieldValueXml, index, AttributeOperator, ref selectedDataSource, ref SelectOrder, IsHierarchyField, ref searchDisplayValue);
                                }

                                OrderElement = ClauseDoc.CreateElement("ATTRIBUTEVALUE");
                                OrderElement.InnerText = AttributeValue;
                                FilterElement.AppendChild(OrderElement);

                                // ATTRIBUTEDISPLAYVALUE is always written, and is empty when
                                // getAttributeValue sets no display value.
                                OrderElement = ClauseDoc.CreateElement("ATTRIBUTEDISPLAYVALUE");
                                OrderElement.InnerText = searchDisplayValue;
                                FilterElement.AppendChild(OrderElement);

                                MatchValue.AppendChild(FilterElement);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex) { throw Ex; }

            // Every path that reaches the end returns true; failures surface as exceptions thrown
            // from the try block.
            return true;
        }


        /// <summary>
        /// To add new row to list control.
        /// </summary>
        /// <param name="RowCount">Row Count</param>
        public void AddNewRow(int RowCount)
        {
            XmlDocument FieldListDoc = null;
            XmlNode FieldListGroup = null;
            XmlNode FieldListRoot = null;
            XmlNodeList FieldListRows = null;
            XmlElement NewNode = null;

            try
            {
                FieldListDoc = new XmlDocument();
                // Rows are appended to whatever grid GetListXML() currently returns.
                FieldListDoc.LoadXml(GetListXML());

                FieldListRoot = FieldListDoc.SelectSingleNode("//List");

                if (FieldListRoot != null)
                {
                    // The "//Group" expression takes the first Group element in the document, and
                    // rows are counted among its descendants.
                    FieldListGroup = FieldListRoot.SelectSingleNode("//Group");
                    FieldListRows = FieldListGroup.SelectNodes("descendant::Row");

                    // RowCount becomes the new total. Example: 2 existing rows with RowCount 3
                    // gives 5, which is written to both NumberOfRows and EndRow.
                    RowCount = FieldListRows.Count + RowCount;
                    ((XmlElement)FieldListRoot).SetAttribute("NumberOfRows", RowCount.ToString());
                    ((XmlElement)FieldListGroup).SetAttribute("EndRow", RowCount.ToString());

                    // New rows are numbered from the existing count plus one; in the example above
                    // they get Order 3, 4 and 5. A RowCount of zero or less adds no rows.
                    for (int cnt = FieldListRows.Count + 1; cnt <= RowCount; cnt++)
                    {
                        NewNode = FieldListDoc.CreateElement("Row");
                        NewNode.SetAttribute("Order", cnt.ToString());
                        NewNode.SetAttribute("SelectionValue", cnt.ToString());
                        // addRow builds the column markup for the row with this order number.
                        NewNode.InnerXml = addRow(cnt);
                        FieldListGroup.AppendChild(NewNode);
                    }
                }
                // The updated grid replaces the stored state, even when no List element was found
                // and the document is unchanged.
                AdvSearchStateObject.SetStateData(m_ListType, FieldListDoc.OuterXml);
            }
            catch (Exception Ex) { throw Ex; }
        }
        #endregion
    }

}
