/*
 * Builds the HTML for the value input of one advanced-search row, choosing the control by data
 * type, by operator and by whether the field is a named hierarchy. Currency returns a rendered
 * currency list with an amount box. A named-hierarchy field under EQUALTO or NOTEQUALTO returns a
 * checkbox list with popup and remove buttons, and writes its selection to an XML file. All other
 * cases fall through to boolean or date-macro selects, single text or calendar inputs, or two
 * inputs for INRANGE. Stored values are split on " AND ", "$AL$" or the NH separators, and the
 * element ids set here end in RowNo.
 */
#region namespace
using System;

using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

using System.Globalization;

using System.Text;


using System.Security.Permissions;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Net.Mail;

#endregion

namespace Welbeza.Solutions.Facade.DAMFacade
{
    public partial class AdvancedSearch : DamFacadeBase
    {
        /// <summary>
        ///  This method builds the HTML which will be displayed in search panel for advanced search.
        /// </summary>
        private string setAttributeValues(string AttributeNodeXml, string AttributeActualValue, string OperatorValue, string RowNo, string ObjectType, string TypeName, string TypeDisplayName, string AttributeName, string AttributeDataType, 
                                        string FieldUIType, string AttributeDispValue)
        {
            // " AND " separates the two ends of a stored range, so "10 AND 20" splits into "10"
            // and "20"; single-value branches read only the first piece, and RemoveEmptyEntries
            // drops empty pieces.
            string[] SplitCharSeparator = new string[] { " AND " };

            string[] splitString = null;
            StringBuilder strBuild = null;
            StringBuilder strParam = null;

            StringBuilder selectText = null;

            // Set only in the named-hierarchy branch, where it is sent to the tree popup and
            // decides whether a Remove All button is added.
            string SelectionMode = null;

            // Collects the comma-joined display texts of the stored hierarchy items, which later
            // replace AttributeActualValue.
            StringBuilder _namedhierarchyValueText = null;
            // Starts as null so the first text has nothing before it, since AppendFormat writes a
            // null argument as an empty string; it becomes ", " after the first item.
            string _spearator = null;

            // Splits a stored currency value into its currency text and amount; for example
            // "EUR$AL$12.5" gives "EUR" and "12.5".
            string[] ValueSeprator = new string[] { "$AL$" };

            string[] splitIndentString = null;
            // Defaults to the current item and ID separators; both are swapped together for the
            // Old ones when the stored value does not use the current ID separator.
            string[] nhValueSeparator = NHValueSeprator;
            string[] nhIdValueSeparator = NHIDValueSeprator;
            ListItem[] nameHierarchyItems = null;

            DropDownList objCurrencyDropDown = null;

            System.IO.StringWriter obSW = null;
            string modelXMLFormat = null;
            string cultureInfo = null;
            Welbeza.CustomControls.HelperClasses.Formats objFormat = null;
            System.Xml.XmlDocument ValueListXmlDocument = null;
            System.Xml.XmlNode parentNode = null;
            System.Xml.XmlNode attribValueNode = null;
            int i;

            // Fetches the tenant's format XML and, through the ref argument, its culture name; the
            // CultureInfo constructor throws if that name is null or not a known culture.
            modelXMLFormat = Welbeza.ALCommon.GetFormatDetails(TenantName, ref cultureInfo);
            System.Globalization.CultureInfo cinfo = new System.Globalization.CultureInfo(cultureInfo);

            // objFormat stays null when no format XML comes back; the currency, float and integer
            // branches read separators and decimal digits from it, so they need a non-empty format
            // here.
            if (modelXMLFormat != "")
            {
                objFormat = new Welbeza.CustomControls.HelperClasses.Formats(modelXMLFormat);
            }

            selectText = new StringBuilder();
            // Placeholder text for the blank first option of the boolean and date-macro selects:
            // the localized Select_Shared text with three dashes on each side, so a text X becomes
            // ---X---.
            selectText.AppendFormat("---{0}---", Welbeza.Localization.GetString("ALResource", this.TenantName, "Select_Shared"));

            strBuild = new StringBuilder();
            StringBuilder builder = new StringBuilder();

            Localization oResource = new Localization(this.TenantName);
            oResource = new Welbeza.Localization(this.TenantName);

            // The group separators are blanked on this instance before
            // ConvertStdNumberToDisplayFormat rewrites stored currency and float amounts for the
            // edit boxes, so those conversions run with empty group separators.
            oResource.ColumnNumberGroupSeparator = "";
            oResource.ColumnFloatGroupSeparator = "";
            oResource.ColumnCurrencyGroupSeparator = "";

            //For Threshold SP4
            if (string.IsNullOrEmpty(AttributeDispValue))
                AttributeDispValue = AttributeActualValue;

            // Currency is tested first, with a culture-aware case-insensitive match, so a currency
            // field never reaches the named-hierarchy or generic branches.
            if (String.Equals(AttributeDataType, "CURRENCY", StringComparison.CurrentCultureIgnoreCase))
            {
                objCurrencyDropDown = new DropDownList();
                obSW = new System.IO.StringWriter();

                // DD_Currency_ and EB_Currency_ plus the row number name the currency list and the
                // amount box; Validate_Currency is given the amount box id.
                objCurrencyDropDown.ID = "DD_Currency_" + RowNo;

                objCurrencyDropDown.CssClass = "FormInputArea";

                // The list items come from the "Currency Types" named hierarchy.
                objCurrencyDropDown.Items.AddRange(GetNamedHierarchyValues("Currency Types"));

                strBuild.AppendFormat("<div id=\"Div_Currency_{0}\" style=\"display: block;\">", RowNo);
                // With a stored value, the first "$AL$" piece is the currency and the second, if
                // present, the amount; with none, the empty layout in the else branch is written.
                if (!string.IsNullOrEmpty(AttributeActualValue))
                {
                    splitString = AttributeActualValue.Split(ValueSeprator, StringSplitOptions.RemoveEmptyEntries);
                    if (splitString.Length > 0)
                    {
                        //Setting the selected item
                        objCurrencyDropDown.SelectedItem.Text = splitString[0].ToString();

                        // Rendering into a StringWriter turns the server control into markup text,
                        // which is embedded in the first table cell.
                        objCurrencyDropDown.RenderControl(new HtmlTextWriter(obSW));

                        strBuild.AppendFormat("<table><tr><td>{1}</td><td>",
                                            RowNo,
                                            obSW.ToString());

                        // The amount exists only when the split gives two pieces; "EUR$AL$" yields
                        // just "EUR" because empty entries are removed, so the box is written
                        // empty.
                        if (splitString.Length > 1)
                        {
                            string numericValue = splitString[1];
                            // The stored amount is in standard form; it is converted by ref to
                            // display form before being escaped into the Value attribute.
                            oResource.ConvertStdNumberToDisplayFormat(ref numericValue);
                            // On blur, Validate_Currency gets this box id plus the decimal
                            // separator, group separator and decimal digit count from the tenant
                            // format.
                            strBuild.AppendFormat("<input name=\"EB_Currency_{0}\" type=\"text\" size=\"20\" id=\"EB_Currency_{0}\" class=\"FormInputArea\" Value=\"{1}\" onblur=\"Validate_Currency('EB_Currency_{0}', '', '{2}', '{3}', '{4}', null, true)\"/>",
                                            RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(numericValue),
                                            objFormat.ColumnFloatDecimalSeparator, objFormat.ColumnFloatGroupSeparator,
                                            objFormat.ColumnFloatDecimalDigits);
                        }
                        else
                        {
                            strBuild.AppendFormat("<input name=\"EB_Currency_{0}\" type=\"text\" size=\"20\" id=\"EB_Currency_{0}\" class=\"FormInputArea\"  Value=\"\" onblur=\"Validate_Currency('EB_Currency_{0}', '', '{1}', '{2}', '{3}', null, true)\"/>",
                                            RowNo, objFormat.ColumnFloatDecimalSeparator,
                                            objFormat.ColumnFloatGroupSeparator, objFormat.ColumnFloatDecimalDigits);
                        }

                        strBuild.AppendFormat("</td></tr></table>", obSW.ToString());
                    }
                }
                else
                {
                    // With no stored value, the list is rendered as built and an empty amount box
                    // follows.
                    objCurrencyDropDown.RenderControl(new HtmlTextWriter(obSW));

                    strBuild.AppendFormat("<table><tr><td>{1}</td><td>",
                                        RowNo,
                                        obSW.ToString());

                    strBuild.AppendFormat("<input name=\"EB_Currency_{0}\" type=\"text\" size=\"20\" id=\"EB_Currency_{0}\" class=\"FormInputArea\"  Value=\"\" onblur=\"Validate_Currency('EB_Currency_{0}', '', '{1}', '{2}', '{3}', null, true)\"/>",
                                        RowNo, objFormat.ColumnFloatDecimalSeparator,
                                        objFormat.ColumnFloatGroupSeparator, objFormat.ColumnFloatDecimalDigits);

                    strBuild.AppendFormat("</td></tr></table>", obSW.ToString());
                }
                // Closes the currency wrapper and returns at once, skipping every branch below.
                strBuild.Append("</div>");
                return strBuild.ToString();
            }
            else if (isNamedHierarchyField(TypeDisplayName, AttributeName))
            {
                // Only the equality operators get the hierarchy picker; for any other operator
                // this block writes nothing, and control falls through to the boolean, date-macro
                // and text branches below.
                if (OperatorValue.ToUpper() == "EQUALTO" || OperatorValue.ToUpper() == "NOTEQUALTO")
                {
                    // A DROPDOWNLIST field allows one value and any other UI type allows several;
                    // multi-select also adds the Remove All button below.
                    if (FieldUIType.ToUpper() == "DROPDOWNLIST")
                        SelectionMode = "SINGLESELECT";
                    else
                        SelectionMode = "MULTISELECT";

                    strParam = new StringBuilder();
                    // The selection file path is the session's temp path, then the user id,
                    // NamedHeirarchyData and AdvSrch_{AttributeName}_{RowNo}.xml. Attribute Color
                    // on row 3 gives ...\NamedHeirarchyData\AdvSrch_Color_3.xml. The same path is
                    // passed to the popup as SelectedValueListXML.
                    strParam.AppendFormat("{0}\\{1}\\NamedHeirarchyData", ALSolutionCommon.GetTempPath(this.SessionID), this.UserID);
                    strParam.AppendFormat("\\AdvSrch_{0}_{1}.xml", AttributeName, RowNo);

                    // A file left by an earlier render of this attribute and row is removed; this
                    // branch always saves a new one, even when nothing is selected.
                    if (System.IO.File.Exists(strParam.ToString()))
                        System.IO.File.Delete(strParam.ToString());
                    // builder is reused here for the popup query string, so it is emptied first.
                    builder.Remove(0, builder.Length);
                    strBuild.AppendFormat("<div id=\"NamedHierarchyDiv_{0}\" style=\"display: block;\">", RowNo);
                    // The hidden input keeps the stored value in its ID-bearing form. It is
                    // written before AttributeActualValue is overwritten with display text, and
                    // its id is passed to the popup as Hiddenip.
                    strBuild.AppendFormat("<input type=\"hidden\" name=\"HiddenInput_{0}\" id=\"HiddenInput_{0}\" value=\"{1}\" />", RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(AttributeActualValue));
                    strBuild.Append("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\" width=\"100%\">");
                    strBuild.Append("<tr>");

                    // The XML has a ValueList root with one Value element per stored item, each
                    // carrying Text and ID attributes; with no stored value it is saved with an
                    // empty root.
                    ValueListXmlDocument = new System.Xml.XmlDocument();
                    //Creation of XMLDocument
                    parentNode = ValueListXmlDocument.CreateElement("ValueList");
                    ValueListXmlDocument.AppendChild(parentNode);

                    if (!string.IsNullOrEmpty(AttributeActualValue))
                    {
                        _namedhierarchyValueText = new StringBuilder();
                        // If the stored value lacks the current ID separator, it is read with the
                        // Old item and ID separators, swapped together so that items and IDs are
                        // split by one scheme.
                        if (!AttributeActualValue.Contains(NHIDValueSeprator[0]))
                        {
                            nhValueSeparator = OldNHValueSeprator;
                            nhIdValueSeparator = OldNHIDValueSeprator;
                        }
                        // Each item is an ID, then the ID separator, then its text, so piece 0 is
                        // the ID and piece 1 the text; an item that does not split into two pieces
                        // throws IndexOutOfRangeException on the text lookup.
                        splitIndentString = AttributeActualValue.Split(nhValueSeparator, StringSplitOptions.RemoveEmptyEntries);
                        nameHierarchyItems = new ListItem[splitIndentString.Length];
                        for (i = 0; i < splitIndentString.Length; i++)
                        {
                            // Builds the display text: items with texts Red and Blue give "Red,
                            // Blue", because the separator is still null for the first item.
                            _namedhierarchyValueText.AppendFormat("{0}{1}", _spearator, splitIndentString[i].Split(nhIdValueSeparator, StringSplitOptions.RemoveEmptyEntries)[1]);
                            if(_spearator == null)
                                _spearator = ", ";

                            // The checkbox item shows the escaped text and carries the ID as its
                            // value.
                            nameHierarchyItems[i] = new ListItem(
                                Welbeza.ALCommon.TrimAndReplaceSpecialChars(splitIndentString[i].Split(nhIdValueSeparator, StringSplitOptions.RemoveEmptyEntries)[1]),
                                 splitIndentString[i].Split(nhIdValueSeparator, StringSplitOptions.RemoveEmptyEntries)[0]);

                            // The XML element stores the text unescaped, with the ID beside it,
                            // for the popup to read through the file path.
                            attribValueNode = ValueListXmlDocument.CreateElement("Value");
                            ((System.Xml.XmlElement)attribValueNode).SetAttribute("Text", splitIndentString[i].Split(nhIdValueSeparator, StringSplitOptions.RemoveEmptyEntries)[1]);
                            ((System.Xml.XmlElement)attribValueNode).SetAttribute("ID", splitIndentString[i].Split(nhIdValueSeparator, StringSplitOptions.RemoveEmptyEntries)[0]);
                            parentNode.AppendChild(attribValueNode);
                        }
                        // From here on, the value holds the comma-joined display text instead of
                        // the IDs.
                        AttributeActualValue = _namedhierarchyValueText.ToString();
                    }

                    // Save the document to a file.
                    ValueListXmlDocument.Save(strParam.ToString());
                    // The right-hand cell holds a nested table: the selected values on its first
                    // row and the action buttons on its second.
                    strBuild.Append("<td><table cellspacing=\"0\" cellpadding=\"0\" border=\"0\" width=\"100%\"><tr>");
                    strBuild.Append("<td align=\"left\" colspan=\"2\">");

                    // The span Hidden_NHBtn_{RowNo} wraps the checkbox list
                    // CheckBoxList_FieldName_{RowNo}; the span id goes to the popup as
                    // HTMLContainer and the list id as CheckBoxListID. nameHierarchyItems is still
                    // null here when nothing was stored.
                    strBuild.AppendFormat("<span id=\"Hidden_NHBtn_{0}\" class=\"Text\">{1}</span>", RowNo, MultiSelectCommon.PrepareCheckBoxListHTML(nameHierarchyItems, "CheckBoxList_FieldName_" + RowNo, "", true));
                    strBuild.Append("</td></tr><tr><td><table cellspacing=\"0\" cellpadding=\"0\" border=\"0\" width=\"100%\"><tr><td>");
                    // Query string for Tree.aspx: user, session, language, tenant, solution and
                    // theme; the span and hidden input to update; object type, type name and
                    // field; the selection file path; and the selection mode.
                    builder.AppendFormat("UserID={0}&SessionID={1}&Language={2}&TenantName={3}&SolutionName={4}&HTMLContainer=Hidden_NHBtn_{5}&Hiddenip=HiddenInput_{5}&ObjectType={6}&ObjectName={7}&FieldName={8}&SelectedValueListXML={9}&SelectionMode={10}&ThemeName={11}"
                        , this.UserID
                        , this.SessionID
                        , this.CurrentLanguage
                        , this.TenantName
                        , this.SolutionName
                        , RowNo
                        , ObjectType
                        , TypeName
                        , AttributeName
                        , strParam.ToString()
                        , SelectionMode
                        , this.ThemeName);
                    // Also names the remove panel and the checkbox list, and asks for a border.
                    builder.AppendFormat("&RemovePanelID=Div_MSRemove_Panel_{0}&DisplayBorder=TRUE&CheckBoxListID=CheckBoxList_FieldName_{0}", RowNo);

                    // The popup button is a small SectionButton with localized text and tooltip,
                    // rendered to a string the same way as the currency list.
                    Welbeza.CustomControls.ALButton MSListButton = new Welbeza.CustomControls.ALButton();
                    System.IO.StringWriter oSW = new System.IO.StringWriter();
                    MSListButton.Text = Localization.GetString("ALResource", TenantName, "MultiSelectValues_Shared");
                    MSListButton.UIType = Welbeza.CustomControls.ALButton.ALButtonType.SmallButton;
                    MSListButton.ID = "Search_MS_Button_" +RowNo;
                    MSListButton.ButtonToolTip = Localization.GetString("ALResource", TenantName, "CC_FormControl_ClickToSelValues");
                    MSListButton.SmallButtonBackgroundCss = "SectionButton";
                    // The href opens Tree.aspx under the tenant's root through ShowNamedPopup,
                    // with the whole query string encrypted by EncryptURL into the single Param
                    // argument.
                    MSListButton.Attributes.Add("href","Javascript:ShowNamedPopup('/" + this.TenantName + "/common/ASPX/Tree.aspx?Param=" + ALSolutionCommonObj.EncryptURL(builder.ToString()) + "');");
                    MSListButton.RenderControl(new HtmlTextWriter(oSW));
                    // If the rendered markup has an href calling __doPostBack, it is renamed to
                    // href_NotRequired, which the browser ignores, so the link does not post the
                    // page back; each button below gets the same edit.
                    strBuild.Append(oSW.ToString().Replace("href=\"javascript:__doPostBack(", "href_NotRequired=\"javascript:__doPostBack("));
                    strBuild.Append("</td><td style=\"width:1%;\"></td><td>");
                    // The remove panel is shown only when stored items exist; otherwise it starts
                    // hidden.
                    if (nameHierarchyItems != null && nameHierarchyItems.Length > 0)
                        strBuild.Append("<div id=\"Div_MSRemove_Panel_" + RowNo + "\">");
                    else
                        strBuild.Append("<div id=\"Div_MSRemove_Panel_" + RowNo + "\" style=\"display:none;\">");

                    strBuild.Append("<table> <tr> <td>");

                    Welbeza.CustomControls.ALButton MSDeleteButton = new Welbeza.CustomControls.ALButton();
                    MSDeleteButton.ID = "Search_MSDelete_Button_" + RowNo;
                    MSDeleteButton.ButtonToolTip = Localization.GetString("ALResource", TenantName, "ClickToRemoveSelValues_Shared");
                    MSDeleteButton.Text = Localization.GetString("ALResource", TenantName, "RemoveMultiSelectValues_Shared");
                    MSDeleteButton.UIType = Welbeza.CustomControls.ALButton.ALButtonType.SmallButton;
                    MSDeleteButton.SmallButtonBackgroundCss = "SectionButton";
                    // The remove-selected link passes the checkbox list as a bare script
                    // identifier named by its id, then the button's UniqueID, the attribute name
                    // and the row number, each quoted.
                    MSDeleteButton.Attributes.Add("href", "javascript:RemoveSelectedMultiSelectValues_AdvancedSerach(CheckBoxList_FieldName_" + RowNo + ",'" + MSDeleteButton.UniqueID + "','" + AttributeName + "','" + RowNo + "');");
                    oSW = new System.IO.StringWriter();
                    MSDeleteButton.RenderControl(new HtmlTextWriter(oSW));
                    strBuild.Append(oSW.ToString().Replace("href=\"javascript:__doPostBack(", "href_NotRequired=\"javascript:__doPostBack("));

                    // Only multi-select fields get the Remove All button, in a second cell of the
                    // same small table.
                    if (SelectionMode.ToUpper().Equals("MULTISELECT"))
                    {
                        strBuild.Append("</td> <td>");

                        Welbeza.CustomControls.ALButton MSDeleteAllButton = new Welbeza.CustomControls.ALButton();
                        MSDeleteAllButton.ID = "Search_MSDeleteAll_Button_" + RowNo;
                        MSDeleteAllButton.Text = Localization.GetString("ALResource", TenantName, "RemoveAllMultiSelectValues_Shared");
                        MSDeleteAllButton.UIType = Welbeza.CustomControls.ALButton.ALButtonType.SmallButton;
                        MSDeleteAllButton.SmallButtonBackgroundCss = "SectionButton";
                        MSDeleteAllButton.ButtonToolTip = Localization.GetString("ALResource", TenantName, "ClickToRemoveAllValues_Shared");

                        // Calls RemoveAllMultiSelectValues_AdvancedSearch with the same four
                        // arguments as the remove-selected link.
                        MSDeleteAllButton.Attributes.Add("href", "javascript:RemoveAllMultiSelectValues_AdvancedSearch(CheckBoxList_FieldName_" + RowNo + ",'" + MSDeleteButton.UniqueID + "','" + AttributeName + "','" + RowNo + "');");
                        oSW = new System.IO.StringWriter();
                        MSDeleteAllButton.RenderControl(new HtmlTextWriter(oSW));
                        strBuild.Append(oSW.ToString().Replace("href=\"javascript:__doPostBack(", "href_NotRequired=\"javascript:__doPostBack("));
                    }

                    strBuild.Append("</td> </tr> </table>");
                    // Closes the remove panel, the nested tables and the outer cell opened before
                    // the popup button.
                    strBuild.Append("</div></td><td style=\"width:99%;\"></td></tr></table></td></tr></table></td>");
                    strBuild.Append("</tr>");
                    strBuild.Append("</table>");
                    strBuild.Append("</div>");
                    // Returns the picker markup without reaching the generic branches.
                    return strBuild.ToString();

                }
            }
            // If the data type is boolean, Write the Drop Down lists for Boolean fields.
            if (String.Equals(AttributeDataType, "BOOLEAN", StringComparison.CurrentCultureIgnoreCase))
            {
                // A boolean field gets one select, SingleDropDown_{RowNo}, inside
                // SingleDropDownDiv_{RowNo}; its blank first option carries the placeholder text.
                strBuild.AppendFormat("<div id=\"SingleDropDownDiv_{0}\" style=\"display: block;\">", RowNo);
                if (!string.IsNullOrEmpty(AttributeActualValue))
                {
                    // Only the first " AND " piece is used; getBooleanOptions receives it, or null
                    // when nothing is stored, and builds the remaining options.
                    splitString = AttributeActualValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);

                    if (splitString.Length > 0)
                    {
                        if (splitString[0] != null)
                        {
                            strBuild.AppendFormat("<select name=\"SingleDropDown_{0}\"  id=\"SingleDropDown_{0}\" class=\"FormInputArea\">",
                            RowNo);

                            strBuild.AppendFormat("<option value=\"\">{0}</option>",
                                                    selectText.ToString());
                            strBuild.Append(getBooleanOptions(splitString[0]));
                        }
                        else
                        {
                            strBuild.AppendFormat("<select name=\"SingleDropDown_{0}\"   id=\"SingleDropDown_{0}\" class=\"FormInputArea\">",
                            RowNo);

                            strBuild.AppendFormat("<option value=\"\">{0}</option>",
                                        selectText.ToString());
                            strBuild.Append(getBooleanOptions(null));
                        }

                    }
                }
                else
                {
                    strBuild.AppendFormat("<select name=\"SingleDropDown_{0}\"   id=\"SingleDropDown_{0}\" class=\"FormInputArea\">",
                        RowNo);

                    strBuild.AppendFormat("<option value=\"\">{0}</option>",
                                selectText.ToString());
                    strBuild.Append(getBooleanOptions(null));
                }
                strBuild.Append("</select>");
                strBuild.Append("</div>");

            }
            else if (OperatorValue == "DATEMACRO")
            {
                // DATEMACRO is compared case-sensitively, unlike the equality tests for hierarchy
                // fields, and is reached only for non-boolean fields; it writes the same select
                // layout with options from getDateMacros.
                strBuild.AppendFormat("<div id=\"SingleDropDownDiv_{0}\" style=\"display: block;\">", RowNo);
                if (!string.IsNullOrEmpty(AttributeActualValue))
                {
                    splitString = AttributeActualValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);
                    if (splitString.Length > 0)
                    {
                        if (splitString[0] != null)
                        {
                            strBuild.AppendFormat("<select name=\"SingleDropDown_{0}\"  id=\"SingleDropDown_{0}\" class=\"FormInputArea\">",
                                        RowNo);

                            strBuild.AppendFormat("<option value=\"\">{0}</option>",
                                        selectText.ToString());
                            // getDateMacros gets the first stored piece, or null when nothing is
                            // stored.
                            strBuild.Append(getDateMacros(splitString[0]));
                        }
                        else
                        {
                            strBuild.AppendFormat("<select name=\"SingleDropDown_{0}\"   id=\"SingleDropDown_{0}\" class=\"FormInputArea\">",
                        RowNo);

                            strBuild.AppendFormat("<option value=\"\">{0}</option>",
                                        selectText.ToString());
                            strBuild.Append(getDateMacros(null));
                        }
                    }
                }
                else
                {
                    strBuild.AppendFormat("<select name=\"SingleDropDown_{0}\"   id=\"SingleDropDown_{0}\" class=\"FormInputArea\">",
                        RowNo);

                    strBuild.AppendFormat("<option value=\"\">{0}</option>",
                                selectText.ToString());
                    strBuild.Append(getDateMacros(null));
                }
                strBuild.Append("</select>");
                strBuild.Append("</div>");
            }
            else if (!(OperatorValue == "INRANGE"))
            {
                //DateTime Data type
                if (String.Equals(AttributeDataType, "DATETIME", StringComparison.CurrentCultureIgnoreCase))
                {
                    // A single-value date gets a read-only text box SingleCalendar_{RowNo} showing
                    // the display value, while the hidden SingleHiddenText_{RowNo} holds the
                    // stored value; the calendar link is given both ids.
                    strBuild.AppendFormat("<div id=\"SingleCalendarDiv_{0}\" style=\"display: block;\">", RowNo);
                    strBuild.Append("<table cellspacing=\"0\" cellpadding=\"0\" >");
                    strBuild.Append("<tr>");
                    strBuild.Append("<td align=\"left\">");

                    //Make the calendar readonly
                    if (!string.IsNullOrEmpty(AttributeDispValue))
                    {
                        // AttributeDispValue was set to the stored value when it came in empty, so
                        // without separate display text the visible box shows the stored form.
                        splitString = AttributeDispValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);
                        if (splitString.Length > 0)
                        {
                            if (splitString[0] != null)
                            {
                                strBuild.AppendFormat("<input name=\"SingleCalendar_{0}\" type=\"text\" readonly=\"readonly\" id=\"SingleCalendar_{0}\" class=\"FormInputArea\" Value=\"{1}\"/>",
                       RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(splitString[0]));
                            }
                            else
                            {
                                strBuild.AppendFormat("<input name=\"SingleCalendar_{0}\" type=\"text\" readonly=\"readonly\" id=\"SingleCalendar_{0}\" class=\"FormInputArea\" Value=\"\"/>",
                       RowNo);
                            }
                        }
                    }
                    else
                    {
                        strBuild.AppendFormat("<input name=\"SingleCalendar_{0}\" type=\"text\" readonly=\"readonly\" id=\"SingleCalendar_{0}\" class=\"FormInputArea\" Value=\"\"/>",
                            RowNo);
                    }
                    // The stored first piece goes into the hidden input, escaped; with none, the
                    // hidden input is written without a value.
                    if (!string.IsNullOrEmpty(AttributeActualValue))
                    {
                        splitString = AttributeActualValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);
                        if (splitString.Length > 0 && splitString[0] != null)
                        {
                        strBuild.AppendFormat("<input type=\"hidden\" name=\"SingleHiddenText_{0}\" id=\"SingleHiddenText_{0}\" Value=\"{1}\"/>",
                                RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(splitString[0]));
                        }
                        else
                        {
                            strBuild.AppendFormat("<input type=\"hidden\" name=\"SingleHiddenText_{0}\" id=\"SingleHiddenText_{0}\" />",
                                    RowNo);
                        }
                    }
                    else
                    {
                        strBuild.AppendFormat("<input type=\"hidden\" name=\"SingleHiddenText_{0}\" id=\"SingleHiddenText_{0}\" />",
                                RowNo);
                    }

                    // The tenant, theme and localized calendar title are written as hidden inputs
                    // whose names prefix the calendar box id, which keeps each row's calendar
                    // settings apart.
                    strBuild.AppendFormat("<input type=\"hidden\" name=\"__TENANTNAME_SingleCalendar_{0}\" id=\"__TENANTNAME_SingleCalendar_{0}\" value=\"{1}\" />", RowNo, TenantName);
                    strBuild.AppendFormat("<input type=\"hidden\" name =\"__THEMENAME_SingleCalendar_{0}\" id=\"__THEMENAME_SingleCalendar_{0}\" value=\"{1}\" />", RowNo, ThemeName);
                    strBuild.AppendFormat("<input type=\"hidden\" name=\"__CalendarTitle_SingleCalendar_{0}\" id=\"__CalendarTitle_SingleCalendar_{0}\" value=\"{1}\" />", RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(Localization.GetString("ALResource", TenantName, "CC_ALCalendar_Shared")));
                    // strBuild is passed by ref; the helper appends further markup keyed on the
                    // same box id and row number.
                    AddLocalizedValueForCalendar(ref strBuild, "SingleCalendar", RowNo);
                    strBuild.Append("</td>");
                    strBuild.Append("<td>");
                    // A spacer image, 2 pixels wide and taken from the tenant's theme, separates
                    // the box from the calendar icon.
                    strBuild.AppendFormat("<img height=\"1\" alt=\"\" width=\"2\" src=\"/{0}/App_Themes/{1}/images/spacer.gif\"/>", TenantName, ThemeName);
                    strBuild.Append("</td>");
                    strBuild.Append("<td>");
                    // show_calendar receives the visible box id, the hidden input id, a form path
                    // to the visible box, and strDateFormat.
                    strBuild.AppendFormat("<a href=\"Javascript:show_calendar('SingleCalendar_{0}','SingleHiddenText_{0}','forms[0].SingleCalendar_{0}','{1}')\">", RowNo, strDateFormat);
                    strBuild.AppendFormat("<img style=\"border:0;\" alt=\"\" class=\"btn\" src=\"/{0}/App_Themes/{1}/images/cal.gif\"/>", TenantName, ThemeName);
                    strBuild.Append("</a>");
                    strBuild.Append("</td>");
                    strBuild.Append("</tr>");
                    strBuild.Append("</table>");
                    strBuild.Append("</div>");
                }
                else if (String.Equals(AttributeDataType, "FLOAT", StringComparison.CurrentCultureIgnoreCase))
                {
                    // A float field gets SingleText_{RowNo}; the stored value is converted to
                    // display form, and Validate_Float runs on blur with the tenant's decimal
                    // separator, group separator and decimal digits.
                    strBuild.AppendFormat("<div id=\"SingleTextDiv_{0}\" style=\"display: block;\">", RowNo);
                    if (!string.IsNullOrEmpty(AttributeActualValue))
                    {
                        splitString = AttributeActualValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);
                        if (splitString.Length > 0)
                        {
                            if (splitString[0] != null)
                            {
                                string numericValue = splitString[0];
                                oResource.ConvertStdNumberToDisplayFormat(ref numericValue);

                                strBuild.AppendFormat("<input name=\"SingleText_{0}\" type=\"text\" size=\"20\" id=\"SingleText_{0}\" class=\"FormInputArea\" Value=\"{1}\" onblur=\"Validate_Float('SingleText_{0}', '', '{2}', '{3}', '{4}', null, true)\"/>",
                                                     RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(numericValue),
                                                     objFormat.ColumnFloatDecimalSeparator, objFormat.ColumnFloatGroupSeparator,
                                                     objFormat.ColumnFloatDecimalDigits);
                            }
                            else
                            {

                                strBuild.AppendFormat("<input name=\"SingleText_{0}\" type=\"text\" size=\"20\" id=\"SingleText_{0}\" class=\"FormInputArea\"  Value=\"\" onblur=\"Validate_Float('SingleText_{0}', '', '{1}', '{2}', '{3}', null, true)\"/>",
                                                     RowNo, objFormat.ColumnFloatDecimalSeparator,
                                                     objFormat.ColumnFloatGroupSeparator, objFormat.ColumnFloatDecimalDigits);
                            }
                        }

                    }
                    else
                    {
                        strBuild.AppendFormat("<input name=\"SingleText_{0}\" type=\"text\" size=\"20\" id=\"SingleText_{0}\" class=\"FormInputArea\"  Value=\"\" onblur=\"Validate_Float('SingleText_{0}', '', '{1}', '{2}', '{3}', null, true)\"/>",
                                            RowNo, objFormat.ColumnFloatDecimalSeparator,
                                            objFormat.ColumnFloatGroupSeparator, objFormat.ColumnFloatDecimalDigits);
                    }
                    strBuild.Append("</div>");
                }
                else if (String.Equals(AttributeDataType, "INTEGER", StringComparison.CurrentCultureIgnoreCase))
                {
                    // An integer field inserts the stored first piece without
                    // ConvertStdNumberToDisplayFormat, and Validate_Numeric receives only the
                    // number group separator.
                    strBuild.AppendFormat("<div id=\"SingleTextDiv_{0}\" style=\"display: block;\">", RowNo);
                    if (!string.IsNullOrEmpty(AttributeActualValue))
                    {
                        splitString = AttributeActualValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);
                        if (splitString.Length > 0)
                        {
                            if (splitString[0] != null)
                            {
                                string numericValue = splitString[0];
                                strBuild.AppendFormat("<input name=\"SingleText_{0}\" type=\"text\" size=\"20\" id=\"SingleText_{0}\" class=\"FormInputArea\" Value=\"{1}\" onblur=\"Validate_Numeric('SingleText_{0}', '', '{2}', null, true)\"/>",
                                                         RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(numericValue),
                                                         objFormat.ColumnNumberGroupSeparator);
                            }
                            else
                            {
                                strBuild.AppendFormat("<input name=\"SingleText_{0}\" type=\"text\" size=\"20\" id=\"SingleText_{0}\" class=\"FormInputArea\"  Value=\"\" onblur=\"Validate_Numeric('SingleText_{0}', '', '{1}', null, true)\"/>",
                                                        RowNo, objFormat.ColumnNumberGroupSeparator);
                            }
                        }
                    }
                    else
                    {
                        strBuild.AppendFormat("<input name=\"SingleText_{0}\" type=\"text\" size=\"20\" id=\"SingleText_{0}\" class=\"FormInputArea\"  Value=\"\" onblur=\"Validate_Numeric('SingleText_{0}', '', '{1}', null, true)\"/>",
                                                RowNo, objFormat.ColumnNumberGroupSeparator);
                    }
                    strBuild.Append("</div>");
                }
                else
                {

                    // Any other data type gets a plain SingleText_{RowNo} box with no blur
                    // validation.
                    strBuild.AppendFormat("<div id=\"SingleTextDiv_{0}\" style=\"display: block;\">", RowNo);
                    if (!string.IsNullOrEmpty(AttributeActualValue))
                    {
                        splitString = AttributeActualValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);
                        if (splitString.Length > 0)
                        {
                            if (splitString[0] != null)
                            {
                                strBuild.AppendFormat("<input name=\"SingleText_{0}\" type=\"text\" size=\"20\" id=\"SingleText_{0}\" class=\"FormInputArea\" Value=\"{1}\"/>",
                                                        RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(splitString[0]));
                            }
                            else
                            {
                                strBuild.AppendFormat("<input name=\"SingleText_{0}\" type=\"text\" size=\"20\" id=\"SingleText_{0}\" class=\"FormInputArea\"  Value=\"\"/>",
                                                        RowNo);
                            }
                        }
                    }
                    else
                    {
                        strBuild.AppendFormat("<input name=\"SingleText_{0}\" type=\"text\" size=\"20\" id=\"SingleText_{0}\" class=\"FormInputArea\"  Value=\"\"/>",
                                                RowNo);
                    }
                    strBuild.Append("</div>");
                }
            }
            else
            {
                // For the INRANGE operator display two inputs, calendars for date fields.
                if (String.Equals(AttributeDataType, "DATETIME", StringComparison.CurrentCultureIgnoreCase))
                {
                    // INRANGE on a date writes two calendar pairs: MultiCalendarValue1 with
                    // MultiHiddenTextValue1 from the first " AND " piece, and MultiCalendarValue2
                    // with MultiHiddenTextValue2 from the second, with an AND label between them.
                    strBuild.AppendFormat("<div id=\"MultiCalendarDiv_{0}\" style=\"display: block;\">", RowNo);
                    strBuild.Append("<table cellspacing=\"0\" cellpadding=\"0\" >");
                    strBuild.Append("<tr>");
                    strBuild.Append("<td>");
                    //Make the calendar readonly
                    if (!string.IsNullOrEmpty(AttributeDispValue))
                    {
                        splitString = AttributeDispValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);
                        if (splitString.Length > 0)
                        {
                            if (splitString[0] != null)
                            {
                                strBuild.AppendFormat("<input name=\"MultiCalendarValue1_{0}\" type=\"text\" readonly=\"readonly\" id=\"MultiCalendarValue1_{0}\" class=\"FormInputArea\" Value=\"{1}\"/>",
                                    RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(splitString[0]));
                            }
                            else
                            {
                                strBuild.AppendFormat("<input name=\"MultiCalendarValue1_{0}\" type=\"text\" readonly=\"readonly\" id=\"MultiCalendarValue1_{0}\" class=\"FormInputArea\" Value=\"\"/>",
                                    RowNo);
                            }
                        }
                        else
                        {
                            strBuild.AppendFormat("<input name=\"MultiCalendarValue1_{0}\" type=\"text\" readonly=\"readonly\" id=\"MultiCalendarValue1_{0}\" class=\"FormInputArea\" Value=\"\"/>",
                                RowNo);
                        }
                    }
                    else
                    {
                        strBuild.AppendFormat("<input name=\"MultiCalendarValue1_{0}\" type=\"text\" readonly=\"readonly\" id=\"MultiCalendarValue1_{0}\" class=\"FormInputArea\" Value=\"\"/>",
                            RowNo);
                    }
                    // The first hidden input takes the first stored piece, escaped; when the value
                    // is missing or yields no pieces, it is written without a value.
                    if (!string.IsNullOrEmpty(AttributeActualValue))
                    {
                        splitString = AttributeActualValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);
                        if (splitString.Length > 0)
                        {
                            if (splitString[0] != null)
                            {
                                strBuild.AppendFormat("<input type=\"hidden\" name=\"MultiHiddenTextValue1_{0}\" id=\"MultiHiddenTextValue1_{0}\" Value=\"{1}\"/>",
                                        RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(splitString[0]));
                            }
                            else
                            {
                                strBuild.AppendFormat("<input type=\"hidden\" name=\"MultiHiddenTextValue1_{0}\" id=\"MultiHiddenTextValue1_{0}\"/>",
                                        RowNo);
                            }
                        }
                        else
                        {
                            strBuild.AppendFormat("<input type=\"hidden\" name=\"MultiHiddenTextValue1_{0}\" id=\"MultiHiddenTextValue1_{0}\"/>",
                                RowNo);
                        }
                    }
                    else
                    {
                        strBuild.AppendFormat("<input type=\"hidden\" name=\"MultiHiddenTextValue1_{0}\" id=\"MultiHiddenTextValue1_{0}\"/>",
                                RowNo);
                    }



                    strBuild.AppendFormat("<input type=\"hidden\" name=\"__TENANTNAME_MultiCalendarValue1_{0}\" id=\"__TENANTNAME_MultiCalendarValue1_{0}\" value=\"{1}\" />", RowNo, TenantName);
                    strBuild.AppendFormat("<input type=\"hidden\" name =\"__THEMENAME_MultiCalendarValue1_{0}\" id=\"__THEMENAME_MultiCalendarValue1_{0}\" value=\"{1}\" />", RowNo, ThemeName);
                    // Each calendar in the range gets its own tenant, theme and title inputs,
                    // keyed on its own box id.
                    strBuild.AppendFormat("<input type=\"hidden\" name=\"__CalendarTitle_MultiCalendarValue1_{0}\" id=\"__CalendarTitle_MultiCalendarValue1_{0}\" value=\"{1}\" />", RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(Localization.GetString("ALResource", TenantName, "CC_ALCalendar_Shared")));
                    AddLocalizedValueForCalendar(ref strBuild, "MultiCalendarValue1", RowNo);

                    strBuild.Append("</td>");
                    strBuild.Append("<td>");
                    strBuild.AppendFormat("<img height=\"1\" alt=\"\" width=\"2\" src=\"/{0}/App_Themes/{1}/images/spacer.gif\"/>", TenantName, ThemeName);
                    strBuild.Append("</td>");
                    strBuild.Append("<td>");
                    strBuild.AppendFormat("<a href=\"Javascript:show_calendar('MultiCalendarValue1_{0}','MultiHiddenTextValue1_{0}','forms[0].MultiCalendarValue1_{0}','{1}')\">", RowNo, strDateFormat);
                    strBuild.AppendFormat("<img style=\"border:0;\" alt=\"\" class=\"btn\" src=\"/{0}/App_Themes/{1}/images/cal.gif\"/>", TenantName, ThemeName);
                    strBuild.Append("</a>");
                    strBuild.Append("</td>");
                    strBuild.Append("<td style=\"width: 5px;\" />");
                    strBuild.Append("<td>");
                    // The label between the dates uses the localized ANDOperator_Shared text,
                    // escaped.
                    strBuild.AppendFormat("<span class=\"LabelText\">{0}</span>",
                        ALSolutionCommon.TrimAndReplaceSpecialChars(Localization.GetString("ALResource", TenantName, "ANDOperator_Shared")));
                    strBuild.Append("</td>");
                    strBuild.Append("<td>");
                    //Make the calendar readonly
                    if (!string.IsNullOrEmpty(AttributeDispValue))
                    {
                        splitString = AttributeDispValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);
                        // The second date needs two pieces: a display value "a" alone leaves the
                        // second box empty, while "a AND b" fills it with "b".
                        if (splitString.Length > 1)
                        {
                            if (splitString[1] != null)
                            {
                                strBuild.AppendFormat("<input name=\"MultiCalendarValue2_{0}\" type=\"text\" readonly=\"readonly\" id=\"MultiCalendarValue2_{0}\" class=\"FormInputArea\" Value=\"{1}\"/>",
                                        RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(splitString[1]));
                            }
                            else
                            {
                                strBuild.AppendFormat("<input name=\"MultiCalendarValue2_{0}\" type=\"text\" readonly=\"readonly\" id=\"MultiCalendarValue2_{0}\" class=\"FormInputArea\" Value=\"\"/>",
                                        RowNo);
                            }
                        }
                        else
                        {
                            strBuild.AppendFormat("<input name=\"MultiCalendarValue2_{0}\" type=\"text\" readonly=\"readonly\" id=\"MultiCalendarValue2_{0}\" class=\"FormInputArea\" Value=\"\"/>",
                                        RowNo);
                        }
                    }
                    else
                    {
                        strBuild.AppendFormat("<input name=\"MultiCalendarValue2_{0}\" type=\"text\" readonly=\"readonly\" id=\"MultiCalendarValue2_{0}\" class=\"FormInputArea\" Value=\"\"/>",
                                    RowNo);
                    }
                    if (!string.IsNullOrEmpty(AttributeActualValue))
                    {
                        splitString = AttributeActualValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);
                        // The second hidden input follows the same rule, taking the second stored
                        // piece only when there is one.
                        if (splitString.Length > 1 && splitString[1] != null)
                        {
                            strBuild.AppendFormat("<input type=\"hidden\" name=\"MultiHiddenTextValue2_{0}\" id=\"MultiHiddenTextValue2_{0}\" Value=\"{1}\"/>",
                                RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(splitString[1]));
                        }
                        else
                        {
                            strBuild.AppendFormat("<input type=\"hidden\" name=\"MultiHiddenTextValue2_{0}\" id=\"MultiHiddenTextValue2_{0}\" />",
                                RowNo);
                        }
                    }
                    else
                    {
                        strBuild.AppendFormat("<input type=\"hidden\" name=\"MultiHiddenTextValue2_{0}\" id=\"MultiHiddenTextValue2_{0}\" />",
                                RowNo);
                    }

                    strBuild.AppendFormat("<input type=\"hidden\" name=\"__TENANTNAME_MultiCalendarValue2_{0}\" id=\"__TENANTNAME_MultiCalendarValue2_{0}\" value=\"{1}\" />", RowNo, TenantName);
                    strBuild.AppendFormat("<input type=\"hidden\" name =\"__THEMENAME_MultiCalendarValue2_{0}\" id=\"__THEMENAME_MultiCalendarValue2_{0}\" value=\"{1}\" />", RowNo, ThemeName);
                    strBuild.AppendFormat("<input type=\"hidden\" name=\"__CalendarTitle_MultiCalendarValue2_{0}\" id=\"__CalendarTitle_MultiCalendarValue2_{0}\" value=\"{1}\" />", RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(Localization.GetString("ALResource", TenantName, "CC_ALCalendar_Shared")));
                    AddLocalizedValueForCalendar(ref strBuild, "MultiCalendarValue2", RowNo);

                    strBuild.Append("</td>");
                    strBuild.Append("<td>");
                    strBuild.AppendFormat("<img height=\"1\" alt=\"\" width=\"2\" src=\"/{0}/App_Themes/{1}/images/spacer.gif\"/>", TenantName, ThemeName);
                    strBuild.Append("</td>");
                    strBuild.Append("<td>");
                    strBuild.AppendFormat("<a href=\"Javascript:show_calendar('MultiCalendarValue2_{0}','MultiHiddenTextValue2_{0}','forms[0].MultiCalendarValue2_{0}','{1}')\">", RowNo, strDateFormat);
                    strBuild.AppendFormat("<img style=\"border:0;\" alt=\"\" class=\"btn\" src=\"/{0}/App_Themes/{1}/images/cal.gif\"/>", TenantName, ThemeName);
                    strBuild.Append("</a>");
                    strBuild.Append("</td>");
                    strBuild.Append("</tr>");
                    strBuild.Append("</table>");
                    strBuild.Append("</div>");
                }
                else
                {
                    // Non-date ranges use two text boxes with ids MultiTextValue1_{RowNo} and
                    // MultiTextValue2_{RowNo}, while their form names are plain Value1 and Value2
                    // without the row number.
                    strBuild.AppendFormat("<div id=\"MultiTextDiv_{0}\" style=\"display: block;\">", RowNo);
                    strBuild.Append("<table cellspacing=\"0\" cellpadding=\"0\" >");
                    strBuild.Append("<tr>");
                    strBuild.Append("<td>");
                    if (!string.IsNullOrEmpty(AttributeActualValue))
                    {
                        // For "10 AND 20", the first box gets "10" and the second gets "20".
                        splitString = AttributeActualValue.Split(SplitCharSeparator, StringSplitOptions.RemoveEmptyEntries);
                        if (splitString.Length > 0)
                        {
                            if (splitString[0] != null)
                            {
                                strBuild.AppendFormat("<input name=\"Value1\" type=\"text\" size=\"15\" id=\"MultiTextValue1_{0}\" class=\"FormInputArea\"  Value=\"{1}\"/>",
                                    RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(splitString[0]));
                            }
                            else
                            {
                                strBuild.AppendFormat("<input name=\"Value1\" type=\"text\" size=\"15\" id=\"MultiTextValue1_{0}\" class=\"FormInputArea\" Value=\"\"/>",
                                                            RowNo);
                            }
                        }
                    }
                    else
                    {
                        strBuild.AppendFormat("<input name=\"Value1\" type=\"text\" size=\"15\" id=\"MultiTextValue1_{0}\" class=\"FormInputArea\"  Value=\"\"/>",
                                                                        RowNo);
                    }
                    strBuild.Append("</td>");
                    strBuild.Append("<td style=\"width: 5px;\" />");
                    strBuild.Append("<td>");
                    // Unlike in the date range, this AND label is literal text.
                    strBuild.Append("<span class=\"LabelText\">AND</span>");
                    strBuild.Append("</td>");

                    strBuild.Append("<td>");
                    // The second box reuses splitString from the first box's split, which ran
                    // under the same non-empty test and so still holds this value's pieces.
                    if (!string.IsNullOrEmpty(AttributeActualValue))
                    {
                        if (splitString.Length > 0)
                        {
                            // With only one piece, the second box is written empty.
                            if (splitString.Length > 1 && splitString[1] != null)
                            {
                                strBuild.AppendFormat("<input name=\"Value2\" type=\"text\" size=\"15\" id=\"MultiTextValue2_{0}\" class=\"FormInputArea\"  Value=\"{1}\"/>",
                                RowNo, ALSolutionCommon.TrimAndReplaceSpecialChars(splitString[1]));
                            }
                            else
                            {
                                strBuild.AppendFormat("<input name=\"Value2\" type=\"text\" size=\"15\" id=\"MultiTextValue2_{0}\" class=\"FormInputArea\"  Value=\"\"/>",
                                                            RowNo);
                            }
                        }

                    }
                    else
                    {
                        strBuild.AppendFormat("<input name=\"Value2\" type=\"text\" size=\"15\" id=\"MultiTextValue2_{0}\" class=\"FormInputArea\"  Value=\"\"/>",
                            RowNo);
                    }
                    strBuild.Append("</td>");
                    strBuild.Append("</tr>");
                    strBuild.Append("</table>");
                    strBuild.Append("</div>");
                }
            }

            // Reached by the boolean, date-macro, single-value and range branches, and by
            // named-hierarchy fields whose operator is not an equality.
            return strBuild.ToString();
        }
    }
}
