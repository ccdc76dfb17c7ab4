/*
 * Removes filter rows from the saved advanced search state of the list named by m_ListType and
 * writes the edited state back. DeleteFilter splits a comma-separated selection and hands off to
 * DeleteAllFilters when the entry count equals the row count. Otherwise it removes rows one at a
 * time and renumbers every later row, including the ids, names, scripts and links inside each
 * row's stored control markup. Both methods edit AdvSearchStateObject.StateXMLDoc in place and
 * call SetStateData only after a change. DeleteFilter also sets the member strDateFormat, which
 * its calendar link lookups depend on.
 */
using System;
using System.Xml;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    public partial class AdvancedSearch : DamFacadeBase
    {
        #region "Delete Filter(s) & Delete All Filters"

        /*
        * Function Name:	DeleteFilter
        * Parameter:		SelectedFilters string
        * Return:		bool
        * Description:	~Removes the selected filters stored in state file &
        *			 ~Resequences the remaining filters and renames their controls
        */
        public bool DeleteFilter(string SelectedFilters)
        {
            // This is reselected after each removal, so it always lists only the rows still in the
            // group.
            XmlNodeList objNodeList = null;
            XmlNode objNode = null;
            XmlNode objGroup = null;
            XmlNode objRow = null;
            XmlNode objTNode = null;
            int DelCountLocal = 0;			// Number of filters already removed
            int OrderLocal = 0;				// To get the present order of the record read from xml
            // This holds a row's Order value from before the renumbering, which is also the number
            // still suffixed to that row's control ids.
            int depth = 0;
            // This counts rows actually found and removed, unlike DelCountLocal, which counts
            // entries. EndRow is lowered by this value.
            int deleted = 0;
            string[] tempArray = null;
            // This stays false unless a row is removed here or DeleteAllFilters reports success.
            bool blnReturn = false;

            XmlNode objColumn = null;
            XmlNode objColDivNode = null;

            XmlNode objControlNode = null;

            //single text
            XmlNode objSingleTextReturnedNode = null;
            // This one variable is reused for the inner controls of the single text, multi text,
            // dropdown and named hierarchy blocks. Each block looks it up again before using it.
            XmlNode objSingleTextInput = null;

            // multi text
            XmlNode objMultiTextReturnedNode = null;

            //single dropdown
            XmlNode objSingleDropdownReturnedNode = null;

            //named hierarchy
            XmlNode objNHReturnedNode = null;

            //Currency control
            XmlNode CurrencyReturnedNode = null;
            // This holds the currency dropdown first and then the currency text box.
            XmlNode CurrencyChildNode = null;

            //SingleCalendar
            XmlNode objCalendarReturnedNode = null;
            // The calendar variables below are shared by the single calendar block and the range
            // calendar block, and each block reassigns them before use.
            XmlNode objCalendarLinkNode = null;
            XmlNode objCalendarTextBoxNode = null;
            XmlNode objCalHiddenInputNode = null;
            XmlNode objTenantNameInputNode = null;
            XmlNode objThemeNameInputNode = null;
            XmlNode objCalTitleNode = null;
            XmlNode objMonthNameArrayNode = null;
            XmlNode objShortMonthNameArrayNode = null;
            XmlNode objWeekDayNode = null;

            // These hold the currency text box's onkeyup script before and after its id text is
            // replaced.
            string strNewOnclick = null;
            string strOldOnclick = null;

            //Date format

            string strProductDic = null;

            // All work below edits the in-memory state document directly. If an exception is
            // thrown partway, earlier removals and renames stay in StateXMLDoc, but SetStateData
            // is not reached.
            try
            {
                // m_ListType selects which list's saved search state is edited.
                objNode = AdvSearchStateObject.StateXMLDoc.SelectSingleNode("STATE/DATA[@Name='" + m_ListType + "']");

                // When the state has no DATA entry for this list, nothing is changed and false is
                // returned.
                if (objNode != null)
                {
                    // The date format is needed only to rebuild and match the calendar link hrefs
                    // further down. If the format file does not exist, strDateFormat keeps
                    // whatever value it already had.
                    string strFormatFile = Welbeza.ALCommon.GetFormatDetails(TenantName, ref strProductDic);
                    // The path comes from GetFormatDetails for the tenant, and the file is read
                    // only if it exists on disk.
                    if (System.IO.File.Exists(strFormatFile))
                    {
                        // Only the column date format is taken from the format file; nothing else
                        // from it is used in this method.
                        var objFormat = new Welbeza.CustomControls.HelperClasses.Formats(strFormatFile);
                        strDateFormat = objFormat.ColumnDateFieldFormat;
                        // A null or empty format is left as it is, because calling ToUpper on a
                        // null would throw.
                        if (!string.IsNullOrEmpty(strDateFormat))
                        {
                            // The value is upper-cased so it matches the form the calendar hrefs
                            // were written with.
                            strDateFormat = strDateFormat.ToUpper();
                        }
                    }

                    // The filter rows are the Row children of List/Data/Group. When the group is
                    // missing, the method returns false without saving.
                    objGroup = objNode.SelectSingleNode("List/Data/Group");

                    if (objGroup != null)
                    {
                        // RemoveEmptyEntries drops zero-length pieces, so "2,,5" gives two
                        // entries. An entry of only spaces survives the split and is counted in
                        // tempArray.Length.
                        tempArray = SelectedFilters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        //If all fiters are selected then it will delete all filters							
                        if (tempArray.Length == objGroup.SelectNodes("Row").Count)
                        {
                            // Only the number of entries is compared, not their values. Any
                            // selection with as many entries as there are rows takes this path,
                            // and DeleteAllFilters then finds the state node again and saves on
                            // its own.
                            blnReturn = DeleteAllFilters();
                        }
                        else
                        {
                            // This one detached scratch element is reused for every row. Setting
                            // InnerXml replaces its previous content each time, so nothing carries
                            // over between rows.
                            objControlNode = objGroup.OwnerDocument.CreateElement("CONTROLTOUPDATE");
                            // Entries are handled in the order given. For example, with rows 1 to
                            // 6, the selection "5,2" first removes row 5. The second entry then
                            // becomes 2 - 1 = 1 and removes the row first numbered 1, not row 2.
                            for (int selinx = 0; selinx < tempArray.Length; selinx++)
                            {
                                // Blank entries, such as one left by a trailing comma, are
                                // skipped.
                                if (tempArray[selinx].Trim().Length > 0)
                                {
                                    // The selected numbers are positions in the numbering the rows
                                    // had before this call, but every earlier removal has already
                                    // shifted the later rows down by one. Subtracting the number
                                    // of entries handled so far turns the original position into
                                    // the current one. For example, with rows 1 to 6 and selection
                                    // "2,5": 2 is removed and rows 3 to 6 become 2 to 5, so 5 - 1
                                    // = 4 finds the row that was originally 5. This only holds
                                    // when the selection is listed in ascending order. A
                                    // non-number entry makes Convert.ToInt32 throw.
                                    OrderLocal = Convert.ToInt32(tempArray[selinx]) - DelCountLocal;
                                    // This counts every non-blank entry, whether or not a row with
                                    // that order is found below, because the subtraction above
                                    // treats every entry as a removal.
                                    DelCountLocal++;
                                    // The Order attribute must hold exactly the decimal text
                                    // produced from OrderLocal. For example, a stored value of
                                    // "04" would not match 4.
                                    objRow = objGroup.SelectSingleNode("Row[@Order='" + OrderLocal + @"']");
                                    // When no row has this order, nothing is removed for the
                                    // entry. DelCountLocal has already grown, so the entries after
                                    // it are still shifted.
                                    if (objRow != null)
                                    {
                                        deleted++;
                                        blnReturn = true;
                                        // Removing the row before renumbering keeps the removed
                                        // row out of the loop below.
                                        objGroup.RemoveChild(objRow);
                                        // The row list is selected again after each removal, so
                                        // the renumbering loop sees only the rows that remain.
                                        objNodeList = objGroup.SelectNodes("Row");

                                        // Every remaining row is visited after each single
                                        // removal. For example, removing row 3 of rows 1 to 5
                                        // turns rows 4 and 5 into 3 and 4, and their controls
                                        // named _4 and _5 into _3 and _4.
                                        for (int i = 0; i < objNodeList.Count; i++)
                                        {
                                            objTNode = objNodeList[i];
                                            // Each remaining row is expected to carry a numeric
                                            // Order attribute, which Convert.ToInt32 parses here.
                                            depth = Convert.ToInt32(objTNode.Attributes["Order"].Value);

                                            // Only rows after the removed one move up by one; rows
                                            // before it keep their numbers.
                                            if (depth > OrderLocal)
                                            {
                                                objTNode.Attributes["Order"].Value = Convert.ToString(depth - 1);
                                                // SelectionValue is kept equal to Order, because the
                                                // Order value is what callers pass back as a
                                                // selection.
                                                objTNode.Attributes["SelectionValue"].Value = objTNode.Attributes["Order"].Value;
                                                // The SequenceNo column text mirrors the new order
                                                // so the displayed number matches.
                                                objColumn = objTNode.SelectSingleNode("descendant::Column[@Name='SequenceNo']");
                                                // A row without a SequenceNo column is still
                                                // renumbered through its Order and SelectionValue
                                                // attributes.
                                                if (objColumn != null)
                                                {
                                                    objColumn.InnerText = objTNode.Attributes["Order"].Value;
                                                }
                                                // When a row has no AttributeValue column, its
                                                // markup is left unchanged. When the column exists,
                                                // its text must be well-formed XML, or setting
                                                // InnerXml on the scratch element throws.
                                                objColDivNode = objTNode.SelectSingleNode("descendant::Column[@Name='AttributeValue']");
                                                if (objColDivNode != null)
                                                {
                                                    // The AttributeValue column holds the filter's
                                                    // control markup as escaped text, not as child
                                                    // nodes. Loading it into the scratch element makes
                                                    // the markup queryable. Each matching block below
                                                    // writes its edited OuterXml back as text, so the
                                                    // stored column stays text.
                                                    objControlNode.InnerXml = objColDivNode.InnerText;

                                                    // The control ids still carry the row's old order
                                                    // (depth), so lookups use depth and renames use
                                                    // depth - 1. The row's Order attribute has already
                                                    // been lowered, so it cannot be used here.
                                                    objSingleTextReturnedNode = objControlNode.SelectSingleNode("descendant::div[@id='SingleTextDiv_" + depth + "']");
                                                    // Each control kind is looked up independently of
                                                    // the others. A block runs only when its wrapper div
                                                    // carries this row's old number.
                                                    if (objSingleTextReturnedNode != null)
                                                    {
                                                        ((System.Xml.XmlElement)objSingleTextReturnedNode).SetAttribute("id", "SingleTextDiv_" + Convert.ToString(depth - 1));
                                                        // Once the wrapper div is found, the inner control
                                                        // is assumed to exist; if it is missing, the cast
                                                        // result is null and SetAttribute throws.
                                                        objSingleTextInput = objSingleTextReturnedNode.SelectSingleNode("descendant::input[@id='SingleText_" + depth + "']");
                                                        ((System.Xml.XmlElement)objSingleTextInput).SetAttribute("id", "SingleText_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objSingleTextInput).SetAttribute("name", "SingleText_" + Convert.ToString(depth - 1));
                                                        // Only the matched div's OuterXml is written back,
                                                        // so the column text becomes that div alone, with
                                                        // the new ids and names.
                                                        objColDivNode.InnerText = objSingleTextReturnedNode.OuterXml;
                                                    }

                                                    // A multi text control has two value inputs, and
                                                    // both are renamed with the wrapper div.
                                                    objMultiTextReturnedNode = objControlNode.SelectSingleNode("descendant::div[@id='MultiTextDiv_" + depth + "']");
                                                    if (objMultiTextReturnedNode != null)
                                                    {
                                                        ((System.Xml.XmlElement)objMultiTextReturnedNode).SetAttribute("id", "MultiTextDiv_" + Convert.ToString(depth - 1));
                                                        objSingleTextInput = objMultiTextReturnedNode.SelectSingleNode("descendant::input[@id='MultiTextValue1_" + depth + "']");
                                                        ((System.Xml.XmlElement)objSingleTextInput).SetAttribute("id", "MultiTextValue1_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objSingleTextInput).SetAttribute("name", "MultiTextValue1_" + Convert.ToString(depth - 1));
                                                        objSingleTextInput = objMultiTextReturnedNode.SelectSingleNode("descendant::input[@id='MultiTextValue2_" + depth + "']");
                                                        ((System.Xml.XmlElement)objSingleTextInput).SetAttribute("id", "MultiTextValue2_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objSingleTextInput).SetAttribute("name", "MultiTextValue2_" + Convert.ToString(depth - 1));
                                                        objColDivNode.InnerText = objMultiTextReturnedNode.OuterXml;
                                                    }


                                                    // For a dropdown, the inner control is a select
                                                    // element, so the lookup targets select rather than
                                                    // input.
                                                    objSingleDropdownReturnedNode = objControlNode.SelectSingleNode("descendant::div[@id='SingleDropDownDiv_" + depth + "']");
                                                    if (objSingleDropdownReturnedNode != null)
                                                    {
                                                        ((System.Xml.XmlElement)objSingleDropdownReturnedNode).SetAttribute("id", "SingleDropDownDiv_" + Convert.ToString(depth - 1));
                                                        objSingleTextInput = objSingleDropdownReturnedNode.SelectSingleNode("descendant::select[@id='SingleDropDown_" + depth + "']");
                                                        ((System.Xml.XmlElement)objSingleTextInput).SetAttribute("id", "SingleDropDown_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objSingleTextInput).SetAttribute("name", "SingleDropDown_" + Convert.ToString(depth - 1));
                                                        objColDivNode.InnerText = objSingleDropdownReturnedNode.OuterXml;
                                                    }


                                                    // The named hierarchy block renames the id and name
                                                    // of its hidden input but only the id of its span.
                                                    objNHReturnedNode = objControlNode.SelectSingleNode("descendant::div[@id='NamedHierarchyDiv_" + depth + "']");
                                                    if (objNHReturnedNode != null)
                                                    {
                                                        ((System.Xml.XmlElement)objNHReturnedNode).SetAttribute("id", "NamedHierarchyDiv_" + Convert.ToString(depth - 1));
                                                        // As in the other blocks, if this hidden input is
                                                        // missing, the cast yields null and SetAttribute
                                                        // throws.
                                                        objSingleTextInput = objNHReturnedNode.SelectSingleNode("descendant::input[@id='HiddenInput_" + depth + "']");
                                                        ((System.Xml.XmlElement)objSingleTextInput).SetAttribute("id", "HiddenInput_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objSingleTextInput).SetAttribute("name", "HiddenInput_" + Convert.ToString(depth - 1));
                                                        objSingleTextInput = objNHReturnedNode.SelectSingleNode("descendant::span[@id='Hidden_NHBtn_" + depth + "']");
                                                        ((System.Xml.XmlElement)objSingleTextInput).SetAttribute("id", "Hidden_NHBtn_" + Convert.ToString(depth - 1));
                                                        objColDivNode.InnerText = objNHReturnedNode.OuterXml;
                                                    }


                                                    // Unlike the other blocks, both inner currency
                                                    // controls are checked for null. A currency div
                                                    // holding only one of them is still renamed and
                                                    // written back.
                                                    CurrencyReturnedNode = objControlNode.SelectSingleNode("descendant::div[@id='Div_Currency_" + depth + "']");

                                                    if (CurrencyReturnedNode != null)
                                                    {
                                                        ((System.Xml.XmlElement)CurrencyReturnedNode).SetAttribute("id", "Div_Currency_" + Convert.ToString(depth - 1));
                                                        CurrencyChildNode = CurrencyReturnedNode.SelectSingleNode("descendant::select[@id='DD_Currency_" + depth + "']");
                                                        if (CurrencyChildNode != null)
                                                        {
                                                            ((System.Xml.XmlElement)CurrencyChildNode).SetAttribute("id", "DD_Currency_" + Convert.ToString(depth - 1));
                                                            ((System.Xml.XmlElement)CurrencyChildNode).SetAttribute("name", "DD_Currency_" + Convert.ToString(depth - 1));
                                                        }
                                                        // This is cleared before the second lookup so the
                                                        // currency div's dropdown and text box are handled
                                                        // independently.
                                                        CurrencyChildNode = null;

                                                        CurrencyChildNode = CurrencyReturnedNode.SelectSingleNode("descendant::input[@id='EB_Currency_" + depth + "']");
                                                        if (CurrencyChildNode != null)
                                                        {
                                                            ((System.Xml.XmlElement)CurrencyChildNode).SetAttribute("id", "EB_Currency_" + Convert.ToString(depth - 1));
                                                            ((System.Xml.XmlElement)CurrencyChildNode).SetAttribute("name", "EB_Currency_" + Convert.ToString(depth - 1));
                                                            // GetAttribute returns an empty string when onkeyup
                                                            // is absent. The replacement then has nothing to
                                                            // change, and the box ends up with an empty onkeyup
                                                            // attribute.
                                                            strOldOnclick = ((System.Xml.XmlElement)CurrencyChildNode).GetAttribute("onkeyup", "");
                                                            // The keyup script refers to the box by its own id,
                                                            // so the old id text inside the script is replaced
                                                            // along with the id and name.
                                                            strNewOnclick = strOldOnclick.Replace("EB_Currency_" + Convert.ToString(depth), "EB_Currency_" + Convert.ToString(depth - 1));
                                                            ((System.Xml.XmlElement)CurrencyChildNode).SetAttribute("onkeyup", strNewOnclick);
                                                        }
                                                        // Whatever currency children were found, the renamed
                                                        // wrapper div replaces the column text.
                                                        objColDivNode.InnerText = CurrencyReturnedNode.OuterXml;
                                                    }

                                                    // A single calendar has a date box, a hidden value
                                                    // input, six helper inputs and a link. All of their
                                                    // ids end with the row number, so all of them are
                                                    // renamed together.
                                                    objCalendarReturnedNode = objControlNode.SelectSingleNode("descendant::div[@id='SingleCalendarDiv_" + depth + "']");
                                                    if (objCalendarReturnedNode != null)
                                                    {
                                                        ((System.Xml.XmlElement)objCalendarReturnedNode).SetAttribute("id", "SingleCalendarDiv_" + Convert.ToString(depth - 1));
                                                        // Each lookup below expects its input to exist once
                                                        // the calendar div is found, and a missing one makes
                                                        // the following SetAttribute throw.
                                                        objCalendarTextBoxNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='SingleCalendar_" + depth + "']");
                                                        ((System.Xml.XmlElement)objCalendarTextBoxNode).SetAttribute("id", "SingleCalendar_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objCalendarTextBoxNode).SetAttribute("name", "SingleCalendar_" + Convert.ToString(depth - 1));
                                                        objCalHiddenInputNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='SingleHiddenText_" + depth + "']");
                                                        ((System.Xml.XmlElement)objCalHiddenInputNode).SetAttribute("id", "SingleHiddenText_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objCalHiddenInputNode).SetAttribute("name", "SingleHiddenText_" + Convert.ToString(depth - 1));
                                                        // The helper inputs are named after the calendar box
                                                        // id, so the box's prefix is followed by the row
                                                        // number here.
                                                        objTenantNameInputNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TENANTNAME_SingleCalendar_" + depth + "']");
                                                        ((System.Xml.XmlElement)objTenantNameInputNode).SetAttribute("id", "__TENANTNAME_SingleCalendar_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objTenantNameInputNode).SetAttribute("name", "__TENANTNAME_SingleCalendar_" + Convert.ToString(depth - 1));
                                                        objThemeNameInputNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__THEMENAME_SingleCalendar_" + depth + "']");
                                                        ((System.Xml.XmlElement)objThemeNameInputNode).SetAttribute("id", "__THEMENAME_SingleCalendar_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objThemeNameInputNode).SetAttribute("name", "__THEMENAME_SingleCalendar_" + Convert.ToString(depth - 1));
                                                        objCalTitleNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__CalendarTitle_SingleCalendar_" + depth + "']");
                                                        ((System.Xml.XmlElement)objCalTitleNode).SetAttribute("id", "__CalendarTitle_SingleCalendar_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objCalTitleNode).SetAttribute("name", "__CalendarTitle_SingleCalendar_" + Convert.ToString(depth - 1));
                                                        objMonthNameArrayNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TMonthNameArray_SingleCalendar_" + depth + "']");
                                                        ((System.Xml.XmlElement)objMonthNameArrayNode).SetAttribute("id", "__TMonthNameArray_SingleCalendar_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objMonthNameArrayNode).SetAttribute("name", "__TMonthNameArray_SingleCalendar_" + Convert.ToString(depth - 1));
                                                        objShortMonthNameArrayNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TShortMonthNameArray_SingleCalendar_" + depth + "']");
                                                        ((System.Xml.XmlElement)objShortMonthNameArrayNode).SetAttribute("id", "__TShortMonthNameArray_SingleCalendar_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objShortMonthNameArrayNode).SetAttribute("name", "__TShortMonthNameArray_SingleCalendar_" + Convert.ToString(depth - 1));
                                                        // This is the last helper input of the single
                                                        // calendar. The link is handled after all inputs are
                                                        // renamed.
                                                        objWeekDayNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TWeekDayArray_SingleCalendar_" + depth + "']");
                                                        ((System.Xml.XmlElement)objWeekDayNode).SetAttribute("id", "__TWeekDayArray_SingleCalendar_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objWeekDayNode).SetAttribute("name", "__TWeekDayArray_SingleCalendar_" + Convert.ToString(depth - 1));

                                                        // The link is matched on its exact href, which
                                                        // embeds the date format. The format loaded and
                                                        // upper-cased at the top of the method must
                                                        // therefore equal the one used when the markup was
                                                        // built, or the link is not found and the next line
                                                        // throws.
                                                        objCalendarLinkNode = objCalendarReturnedNode.SelectSingleNode("descendant::a[@href=\"Javascript:show_calendar('SingleCalendar_" + depth + "','SingleHiddenText_" + depth + "','forms[0].SingleCalendar_" + depth + "','" + strDateFormat + "')\"]");
                                                        ((System.Xml.XmlElement)objCalendarLinkNode).SetAttribute("href", "Javascript:show_calendar('SingleCalendar_" + Convert.ToString(depth - 1) + "','SingleHiddenText_" + Convert.ToString(depth - 1) + "','forms[0].SingleCalendar_" + Convert.ToString(depth - 1) + "','" + strDateFormat + "')");
                                                        // The column text is replaced only after the link
                                                        // href is rewritten, so the stored markup has
                                                        // consistent numbers throughout.
                                                        objColDivNode.InnerText = objCalendarReturnedNode.OuterXml;
                                                    }

                                                    // The same scratch variables are reused for the
                                                    // range calendar. Only one control kind is expected
                                                    // per row, so at most one block rewrites the column.
                                                    objCalendarReturnedNode = objControlNode.SelectSingleNode("descendant::div[@id='MultiCalendarDiv_" + depth + "']");
                                                    // A range calendar is found the same way as the
                                                    // single one, by its wrapper div carrying the old
                                                    // row number.
                                                    if (objCalendarReturnedNode != null)
                                                    {
                                                        ((System.Xml.XmlElement)objCalendarReturnedNode).SetAttribute("id", "MultiCalendarDiv_" + Convert.ToString(depth - 1));
                                                        // The first date box and its helpers use the Value1
                                                        // suffix in every id.
                                                        objCalendarTextBoxNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='MultiCalendarValue1_" + depth + "']");
                                                        ((System.Xml.XmlElement)objCalendarTextBoxNode).SetAttribute("id", "MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objCalendarTextBoxNode).SetAttribute("name", "MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        objCalHiddenInputNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='MultiHiddenTextValue1_" + depth + "']");
                                                        ((System.Xml.XmlElement)objCalHiddenInputNode).SetAttribute("id", "MultiHiddenTextValue1_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objCalHiddenInputNode).SetAttribute("name", "MultiHiddenTextValue1_" + Convert.ToString(depth - 1));
                                                        objTenantNameInputNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TENANTNAME_MultiCalendarValue1_" + depth + "']");
                                                        ((System.Xml.XmlElement)objTenantNameInputNode).SetAttribute("id", "__TENANTNAME_MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objTenantNameInputNode).SetAttribute("name", "__TENANTNAME_MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        objThemeNameInputNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__THEMENAME_MultiCalendarValue1_" + depth + "']");
                                                        ((System.Xml.XmlElement)objThemeNameInputNode).SetAttribute("id", "__THEMENAME_MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objThemeNameInputNode).SetAttribute("name", "__THEMENAME_MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        objCalTitleNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__CalendarTitle_MultiCalendarValue1_" + depth + "']");
                                                        ((System.Xml.XmlElement)objCalTitleNode).SetAttribute("id", "__CalendarTitle_MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objCalTitleNode).SetAttribute("name", "__CalendarTitle_MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        objMonthNameArrayNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TMonthNameArray_MultiCalendarValue1_" + depth + "']");
                                                        ((System.Xml.XmlElement)objMonthNameArrayNode).SetAttribute("id", "__TMonthNameArray_MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objMonthNameArrayNode).SetAttribute("name", "__TMonthNameArray_MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        objShortMonthNameArrayNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TShortMonthNameArray_MultiCalendarValue1_" + depth + "']");
                                                        ((System.Xml.XmlElement)objShortMonthNameArrayNode).SetAttribute("id", "__TShortMonthNameArray_MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objShortMonthNameArrayNode).SetAttribute("name", "__TShortMonthNameArray_MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        objWeekDayNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TWeekDayArray_MultiCalendarValue1_" + depth + "']");
                                                        ((System.Xml.XmlElement)objWeekDayNode).SetAttribute("id", "__TWeekDayArray_MultiCalendarValue1_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objWeekDayNode).SetAttribute("name", "__TWeekDayArray_MultiCalendarValue1_" + Convert.ToString(depth - 1));

                                                        // A range calendar has two date boxes, each with its
                                                        // own hidden input, helper inputs and link. Value1
                                                        // and Value2 are renamed separately with the same
                                                        // pattern as the single calendar.
                                                        objCalendarLinkNode = objCalendarReturnedNode.SelectSingleNode("descendant::a[@href=\"Javascript:show_calendar('MultiCalendarValue1_" + depth + "','MultiHiddenTextValue1_" + depth + "','forms[0].MultiCalendarValue1_" + depth + "','" + strDateFormat + "')\"]");
                                                        ((System.Xml.XmlElement)objCalendarLinkNode).SetAttribute("href", "Javascript:show_calendar('MultiCalendarValue1_" + Convert.ToString(depth - 1) + "','MultiHiddenTextValue1_" + Convert.ToString(depth - 1) + "','forms[0].MultiCalendarValue1_" + Convert.ToString(depth - 1) + "','" + strDateFormat + "')");

                                                        // The second date box repeats the first box's steps
                                                        // with the Value2 suffix. Its link is matched
                                                        // separately with the same date format.
                                                        objCalendarTextBoxNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='MultiCalendarValue2_" + depth + "']");
                                                        ((System.Xml.XmlElement)objCalendarTextBoxNode).SetAttribute("id", "MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objCalendarTextBoxNode).SetAttribute("name", "MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        objCalHiddenInputNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='MultiHiddenTextValue2_" + depth + "']");
                                                        ((System.Xml.XmlElement)objCalHiddenInputNode).SetAttribute("id", "MultiHiddenTextValue2_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objCalHiddenInputNode).SetAttribute("name", "MultiHiddenTextValue2_" + Convert.ToString(depth - 1));
                                                        objTenantNameInputNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TENANTNAME_MultiCalendarValue2_" + depth + "']");
                                                        ((System.Xml.XmlElement)objTenantNameInputNode).SetAttribute("id", "__TENANTNAME_MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objTenantNameInputNode).SetAttribute("name", "__TENANTNAME_MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        objThemeNameInputNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__THEMENAME_MultiCalendarValue2_" + depth + "']");
                                                        ((System.Xml.XmlElement)objThemeNameInputNode).SetAttribute("id", "__THEMENAME_MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objThemeNameInputNode).SetAttribute("name", "__THEMENAME_MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        objCalTitleNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__CalendarTitle_MultiCalendarValue2_" + depth + "']");
                                                        ((System.Xml.XmlElement)objCalTitleNode).SetAttribute("id", "__CalendarTitle_MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objCalTitleNode).SetAttribute("name", "__CalendarTitle_MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        objMonthNameArrayNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TMonthNameArray_MultiCalendarValue2_" + depth + "']");
                                                        ((System.Xml.XmlElement)objMonthNameArrayNode).SetAttribute("id", "__TMonthNameArray_MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objMonthNameArrayNode).SetAttribute("name", "__TMonthNameArray_MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        objShortMonthNameArrayNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TShortMonthNameArray_MultiCalendarValue2_" + depth + "']");
                                                        ((System.Xml.XmlElement)objShortMonthNameArrayNode).SetAttribute("id", "__TShortMonthNameArray_MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objShortMonthNameArrayNode).SetAttribute("name", "__TShortMonthNameArray_MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        objWeekDayNode = objCalendarReturnedNode.SelectSingleNode("descendant::input[@id='__TWeekDayArray_MultiCalendarValue2_" + depth + "']");
                                                        ((System.Xml.XmlElement)objWeekDayNode).SetAttribute("id", "__TWeekDayArray_MultiCalendarValue2_" + Convert.ToString(depth - 1));
                                                        ((System.Xml.XmlElement)objWeekDayNode).SetAttribute("name", "__TWeekDayArray_MultiCalendarValue2_" + Convert.ToString(depth - 1));

                                                        // As with the Value1 link, the href must match
                                                        // exactly with the current strDateFormat, or the
                                                        // lookup returns null and the next line throws.
                                                        objCalendarLinkNode = objCalendarReturnedNode.SelectSingleNode("descendant::a[@href=\"Javascript:show_calendar('MultiCalendarValue2_" + depth + "','MultiHiddenTextValue2_" + depth + "','forms[0].MultiCalendarValue2_" + depth + "','" + strDateFormat + "')\"]");
                                                        ((System.Xml.XmlElement)objCalendarLinkNode).SetAttribute("href", "Javascript:show_calendar('MultiCalendarValue2_" + Convert.ToString(depth - 1) + "','MultiHiddenTextValue2_" + Convert.ToString(depth - 1) + "','forms[0].MultiCalendarValue2_" + Convert.ToString(depth - 1) + "','" + strDateFormat + "')");
                                                        // The range calendar div, with both date boxes
                                                        // renamed, replaces the column text.
                                                        objColDivNode.InnerText = objCalendarReturnedNode.OuterXml;
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // When no selected entry matched a row, neither EndRow nor
                            // NumberOfRows is touched, nothing is saved, and false is returned.
                            if (blnReturn)
                            {
                                // EndRow drops only by the rows actually removed, not by the
                                // number of entries requested. NumberOfRows is then set to the
                                // same value so the two counts agree.
                                objGroup.Attributes["EndRow"].Value = Convert.ToString(Convert.ToInt32(objGroup.Attributes["EndRow"].Value) - deleted);
                                // NumberOfRows sits on the List element, one level above
                                // Data/Group.
                                objNode.SelectSingleNode("List").Attributes["NumberOfRows"].Value = objGroup.Attributes["EndRow"].Value;
                                // The state is written back only when at least one row was
                                // removed.
                                AdvSearchStateObject.SetStateData(m_ListType, objNode.InnerXml);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception raised in the method, such as from a non-numeric entry,
                // malformed column markup or a missing control, reaches the caller.
                throw ex;
            }
            // This returns true only if a row was removed or the delete-all path succeeded; it
            // returns false when the state node or group is missing.
            return blnReturn;
        }

        /*
        * Function Name:	DeleteAllFilters
        * Parameter:		None
        * Return:		bool
        * Description:	~Deletes all the filters stored in state file
        */
        public bool DeleteAllFilters()
        {
            XmlNode objNode;
            XmlNode objGroup;
            XmlElement objXmlEle;
            bool blnReturn;
            // The try covers the lookup, the replacement and the save, and any exception is passed
            // to the caller.
            try
            {
                // This finds the same per-list state node that DeleteFilter uses.
                objNode = AdvSearchStateObject.StateXMLDoc.SelectSingleNode("STATE/DATA[@Name='" + m_ListType + "']");
                // This stays false when the state node or its group is missing. In that case
                // nothing is saved.
                blnReturn = false;
                if (objNode != null)
                {
                    // The same List/Data/Group path as in DeleteFilter is used, so both methods
                    // work on the same rows.
                    objGroup = objNode.SelectSingleNode("List/Data/Group");
                    if (objGroup != null)
                    {
                        // Success is reported as soon as a group exists, whatever number of rows
                        // it held, including none.
                        blnReturn = true;
                        // The whole group is replaced rather than emptied, which drops any
                        // attributes the old group carried.
                        objNode.SelectSingleNode("List/Data").RemoveChild(objGroup);
                        // The row count is reset together with the group, so the two never
                        // disagree.
                        objNode.SelectSingleNode("List").Attributes["NumberOfRows"].Value = "0";
                        // The new empty group keeps the List/Data/Group path present, so later
                        // lookups still find a group. Value "None" and EndRow 0 mark it as having
                        // no filters.
                        objXmlEle = AdvSearchStateObject.StateXMLDoc.CreateElement("Group");
                        // The element comes from StateXMLDoc itself, the document that owns
                        // objNode. AppendChild rejects a node created by a different document.
                        objXmlEle.SetAttribute("Value", "None");
                        objXmlEle.SetAttribute("EndRow", "0");
                        // The new group is appended under List/Data. It is its only Group child,
                        // because the old one was removed above.
                        objNode.SelectSingleNode("List/Data").AppendChild(objXmlEle);
                        // Saving happens only when a group existed. Otherwise this returns false
                        // and leaves the state untouched.
                        AdvSearchStateObject.SetStateData(m_ListType, objNode.InnerXml);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the lookups, the removal or SetStateData all reach the caller.
                throw ex;
            }
            // DeleteFilter returns this value as its own result when it delegates here.
            return blnReturn;
        }
        #endregion "End:Delete Filter(s) & Delete All Filters"
    }
}
