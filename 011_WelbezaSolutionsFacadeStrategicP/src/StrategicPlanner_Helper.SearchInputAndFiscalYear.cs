/*
 * Turns a predefined-search configuration into a search filter list, copies search results back
 * into that configuration, and works out fiscal years and fiscal-year date ranges.
 * GetNSearchFilterXML_InputXML reads the XML held by a PredefinedSearch control and walks the
 * Filter nodes of one PredefinedFilter. It emits one FILTER element per usable filter inside a
 * FILTERLIST string, then hands that string to UpdateFilterXML_AddActivityNoFilters.
 * UpdatePSInputXML merges a second XML string into an input XML by matching Filter Name
 * attributes. For fiscal dates, CalculateFisalYear_Dates calls GetFiscalYesrSettings and
 * CalculateFisalYear_Year; CalculateFisalYear_Year first queries forecast periods and falls back
 * to the same settings, and both use GetMonthNumeric. Every facade and search object is built from
 * the inherited SessionID, UserID, TenantName and CurrentLanguage values.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using Welbeza;
using Welbeza.CustomControls;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper :BaseFacade
    {
        /// <summary>
        /// This function will generate the filter xml from the UI and Predefined search information
        /// </summary>
        /// <param name="SearchControlObj"></param>
        /// <param name="PredefinedFilterID"></param>
        /// <param name="FilterXML"></param>
        /// <returns></returns>
        public string GetNSearchFilterXML_InputXML(PredefinedSearch SearchControlObj, string PredefinedFilterID, ref string FilterXML)
        {
            // Iterates the Filter nodes of the chosen PredefinedFilter; its Current node is the
            // filter whose FILTER element is being built.
            XPathNodeIterator Filters__Iter = null;
            // Holds the FilterValue nodes of the current filter. It is selected once per filter
            // and consumed by exactly one of the IN loop, DATERANGE, DATE or default branches.
            XPathNodeIterator FilterValues_Iter = null;
            XPathNavigator FilterValue_Nav = null;
            XPathDocument PSInputXML_XPathDocument = null;
            XPathNavigator PSInputXML_Nav = null;
            // The PredefinedFilter element whose ID equals PredefinedFilterID, or null when none
            // matches. In that case no EXPRESSION, RELATIONSHIPNAME or ISCASESENSITIVE elements
            // are written.
            XPathNavigator PredefinedFilters_Nav = null;
            XPathNavigator PredefinedFilter__Nav = null;
            // UIType, FilterOperator, FilterFieldType and FilterSearchValueType are read from the
            // matched predefined Filter node and pick the branch used for the values. They are
            // assigned only when that node is found, not at the start of each pass.
            string UIType = null;
            StringBuilder filterExpression = null;
            StringBuilder FilterListExpression = null;
            string FilterOperator = null;
            string FilterFieldType = null;
            string FilterSearchValueType = null;
            // Set to false when a list-box filter's selected value is NONE, so that filter's
            // FILTER element is left out of the list.
            bool Result = true;
            MarketingActivityFacade MarketingActivityFacadeObj = null;

            // Used only for filters named ACTIVITYTYPE, where GetNHPath looks up a replacement
            // value for each selected entry.
            MarketingActivityFacadeObj = new MarketingActivityFacade(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);


            // Holds the path of a temporary named-hierarchy file, not a filter list.
            StringBuilder GenratedFilterListExpression = null;
            // Loaded only for NAMEDHIERARCHY filters whose temp file exists; NHNavigator is then
            // passed to AddChildFilterValues to add child IDs.
            XPathDocument NHDocument = null;
            XPathNavigator NHNavigator = null;

            XPathNavigator ChildVals_Nav ;
            string Message;

            XPathNavigator StartDate_Nav;
            XPathNavigator EndDate_Nav;

            XPathNavigator Date_Nav;

            string FilterValue;
            string ActivityTypeNHPath;
            string ActivityTypeID;
            XPathNavigator ChildValues_Nav;
            
            try
            {
                // filterExpression is rebuilt for each filter and FilterListExpression gathers the
                // finished FILTER elements.
                filterExpression = new StringBuilder(100);
                FilterListExpression = new StringBuilder(100);
                try
                {
                    // XMLDataSource is parsed first as XML text.
                    PSInputXML_XPathDocument = new XPathDocument(new StringReader(SearchControlObj.XMLDataSource));
                }
                catch
                {
                    // When parsing the text fails, the same string is handed to XPathDocument as a
                    // file path or URI instead.
                    PSInputXML_XPathDocument = new XPathDocument(SearchControlObj.XMLDataSource);
                }
                PSInputXML_Nav = PSInputXML_XPathDocument.CreateNavigator();

                // The filter ID is placed between double quotes in the XPath predicate. Both this
                // lookup and the iterator below select the same PredefinedFilter element.
                PredefinedFilters_Nav = PSInputXML_Nav.SelectSingleNode("//PredefinedSearch/PredefinedFilters/PredefinedFilter[@ID=\"" + PredefinedFilterID + "\"]");
                Filters__Iter = PSInputXML_Nav.Select("//PredefinedSearch/PredefinedFilters/PredefinedFilter[@ID=\"" + PredefinedFilterID + "\"]/Filter");
                // The list is opened even when no Filter matches, so a PredefinedFilterID with no
                // filters still yields an empty FILTERLIST pair.
                FilterListExpression.Append("<FILTERLIST>");
                while (Filters__Iter.MoveNext())
                {
                    // Each filter starts out included, with an empty buffer and no hierarchy
                    // document from an earlier pass.
                    Result = true;
                    filterExpression.Remove(0, filterExpression.Length);
                    FilterValue_Nav = null;
                    NHNavigator = null;

                    // List boxes contribute only FilterValue entries whose IsSelected is TRUE in
                    // any letter case, since translate upper-cases the attribute. Every other UI
                    // type uses all FilterValue entries.
                    if (Filters__Iter.Current.GetAttribute("UIType", "").ToUpper().Equals("LISTBOX"))
                    {
                        FilterValues_Iter = Filters__Iter.Current.Select("FilterValueList/FilterValue[translate(@IsSelected,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE']");
                    }
                    else
                    {
                        FilterValues_Iter = Filters__Iter.Current.Select("FilterValueList/FilterValue");
                    }
                    if (Filters__Iter.Current.GetAttribute("UIType", "").ToUpper().Equals("LISTBOX"))
                    {
                        // Takes the first child element of the first relevant FilterValue. It only
                        // decides whether the filter has a value at all; the values written later
                        // are read again from FilterValues_Iter.
                        FilterValue_Nav = Filters__Iter.Current.SelectSingleNode("FilterValueList/FilterValue[translate(@IsSelected,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE']/*");
                    }
                    else
                    {
                        FilterValue_Nav = Filters__Iter.Current.SelectSingleNode("FilterValueList/FilterValue/*");
                    }

                    //Enhanced textbox should not send null values as filer value
                    if (FilterValue_Nav == null)
                    {
                        // For values held as plain text rather than child elements, the
                        // FilterValue element itself is used. It is discarded when its inner XML
                        // is empty, so an empty text box adds no FILTER element.
                        FilterValue_Nav = Filters__Iter.Current.SelectSingleNode(Filters__Iter.Current.GetAttribute("UIType", "").ToUpper().Equals("LISTBOX") ? "FilterValueList/FilterValue[translate(@IsSelected,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE']" : "FilterValueList/FilterValue");
                        if (FilterValue_Nav != null && string.IsNullOrEmpty(FilterValue_Nav.InnerXml))
                        {
                            FilterValue_Nav = null;
                        }
                    }
                    if (FilterValue_Nav != null)
                    {
                        // The FILTERID comes from the input Filter's FilterID attribute, not from
                        // the predefined node.
                        filterExpression.Append("<FILTER>");
                        filterExpression.AppendFormat("<FILTERID>{0}</FILTERID>", Filters__Iter.Current.GetAttribute("FilterID", ""));
                        #region Remove Unused FilterValues
                        if (PredefinedFilters_Nav != null)
                        {
                            // Finds the first Filter with the same Name inside the selected
                            // PredefinedFilter. The column, relationship, case and typing settings
                            // below come from that node.
                            PredefinedFilter__Nav = PredefinedFilters_Nav.SelectSingleNode("Filter[@Name=\"" + Filters__Iter.Current.GetAttribute("Name", "") + "\"]");
                            if (PredefinedFilter__Nav != null)
                            {
                                // Each of FIELDNAME, RELATIONSHIPNAME and ISCASESENSITIVE is
                                // written only when the attribute is non-empty, so missing
                                // settings produce no empty elements.
                                if (!string.IsNullOrEmpty(PredefinedFilter__Nav.GetAttribute("FIELDNAME", "")))
                                {
                                    filterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", PredefinedFilter__Nav.GetAttribute("FIELDNAME", ""));
                                }
                                if (!string.IsNullOrEmpty(PredefinedFilter__Nav.GetAttribute("RELATIONSHIPNAME", "")))
                                {
                                    filterExpression.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", PredefinedFilter__Nav.GetAttribute("RELATIONSHIPNAME", ""));
                                }

                                if (!string.IsNullOrEmpty(PredefinedFilter__Nav.GetAttribute("ISCASESENSITIVE", "")))
                                {
                                    filterExpression.AppendFormat("<ISCASESENSITIVE>{0}</ISCASESENSITIVE>", PredefinedFilter__Nav.GetAttribute("ISCASESENSITIVE", ""));
                                }

                                #region Get HObj Element

                                // These four attributes drive the choice of value format below.
                                // Operator here is used for DATE filters and for deciding whether
                                // the filter is an IN list.
                                UIType = PredefinedFilter__Nav.GetAttribute("UIType", "");
                                FilterOperator = PredefinedFilter__Nav.GetAttribute("Operator", "");
                                FilterFieldType = PredefinedFilter__Nav.GetAttribute("FieldType", "");
                                FilterSearchValueType = PredefinedFilter__Nav.GetAttribute("SEARCHVALUE", "");

                                #region Skip Filter HOnly value
                                // A predefined list box whose selected Value is NONE in any letter
                                // case is treated as no filter. The FILTER element is still built
                                // into the buffer, but Result keeps it out of the list.
                                if (!string.IsNullOrEmpty(UIType) && UIType.ToUpper().Equals("LISTBOX"))
                                {
                                    if (Filters__Iter.Current.GetAttribute("UIType", "").ToUpper().Equals("LISTBOX"))
                                    {
                                        FilterValue_Nav = Filters__Iter.Current.SelectSingleNode("FilterValueList/FilterValue[translate(@IsSelected,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE']/Value");
                                    }
                                    else
                                    {
                                        FilterValue_Nav = Filters__Iter.Current.SelectSingleNode("FilterValueList/FilterValue/Value");
                                    }

                                    // Example: a selected Value of none or None sets Result to
                                    // false, while an empty Value or no selected entry leaves
                                    // Result true.
                                    if (FilterValue_Nav != null && FilterValue_Nav.InnerXml.ToUpper().Equals("NONE"))
                                    {
                                        Result = false;
                                    }
                                }

                                // For a named hierarchy, the file name is the session temp folder
                                // plus ObjectName, Name and NamedHierarchyID joined by underscores
                                // with an .xml extension. For ObjectName O, Name N and ID 7 the
                                // file is O_N_7.xml in that folder.
                                if(!string.IsNullOrEmpty(UIType) && UIType.ToUpper().Equals("NAMEDHIERARCHY"))
                                {
                                    GenratedFilterListExpression = new StringBuilder(50);
                                    GenratedFilterListExpression.AppendFormat("{0}\\{1}_{2}_{3}.xml",ALSolutionCommon.GetTempPath(this.SessionID),
                                        PredefinedFilter__Nav.GetAttribute("ObjectName", ""),
                                        PredefinedFilter__Nav.GetAttribute("Name",""),
                                        PredefinedFilter__Nav.GetAttribute("NamedHierarchyID", ""));

                                    // When the file is absent, NHNavigator stays null and only
                                    // ChildValues already in the input add child IDs.
                                    if (System.IO.File.Exists(GenratedFilterListExpression.ToString()))
                                    {
                                        NHDocument = new XPathDocument(GenratedFilterListExpression.ToString());
                                        NHNavigator = NHDocument.CreateNavigator();
                                    }
                                }
                                #endregion Skip Filter HOnly value
                                #endregion Get HObj Element
                            }
                        }
                        #endregion Remove Unused FilterValues

                        // The IN test uses the predefined Operator attribute, but the OPERATOR
                        // element written is the input Filter's own Operator attribute.
                        if (!string.IsNullOrEmpty(FilterOperator) && FilterOperator.ToUpper().Equals("IN"))
                        {
                            filterExpression.AppendFormat("<OPERATOR>{0}</OPERATOR>", Filters__Iter.Current.GetAttribute("Operator", ""));
                            // The values are written as a comma-separated list in parentheses
                            // inside EXPRESSIONVALUE.
                            filterExpression.Append("<EXPRESSIONVALUE>(");
                            while (FilterValues_Iter.MoveNext())
                            {
                                // Entries without a Value child are skipped entirely and add
                                // nothing to the list.
                                FilterValue_Nav = FilterValues_Iter.Current.SelectSingleNode("Value");

                                 if(FilterValue_Nav!= null)
                                 {
                                    FilterValue = FilterValue_Nav.Value;
                                    // The value is decoded in place before any quoting or lookup,
                                    // so the later steps work on the decoded text.
                                    Welbeza.ALSpecialCharHandling.DecodeSpecialCharacters(ref FilterValue);

                                    // CurrentPosition is 1-based, so the first entry returned by
                                    // the iterator gets no leading comma. Every later entry is
                                    // prefixed with a comma.
                                    if (FilterValues_Iter.CurrentPosition != 1)
                                    {
                                        // STRING fields are quoted: each single quote is doubled
                                        // and the result wrapped in single quotes. For entries a'b
                                        // and c the list reads ('a''b','c'), before any change
                                        // made by TrimAndReplaceSpecialChars.
                                        if (!string.IsNullOrEmpty(FilterFieldType) && FilterFieldType.ToUpper().Equals("STRING"))
                                        {
                                            // For ACTIVITYTYPE the value is looked up as a
                                            // MARKETINGACTIVITYTYPE named-hierarchy path. The path
                                            // is written when one is returned; otherwise the value
                                            // itself is written.
                                            if (Filters__Iter.Current.GetAttribute("Name", "").ToUpper().Equals("ACTIVITYTYPE"))
                                            {
                                                ActivityTypeNHPath = null;
                                                MarketingActivityFacadeObj.GetNHPath("MARKETINGACTIVITYTYPE",Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue), ref ActivityTypeNHPath);
                                                if (!string.IsNullOrEmpty(ActivityTypeNHPath))
                                                {
                                                    filterExpression.AppendFormat(",'{0}'", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(ActivityTypeNHPath.Replace("'", "''")));
                                                }
                                                else
                                                {
                                                    filterExpression.AppendFormat(",'{0}'", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue.Replace("'", "''")));
                                                }
                                            }
                                            else
                                            {
                                                filterExpression.AppendFormat(",'{0}'", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue.Replace("'", "''")));
                                            }
                                        }
                                        else if (!string.IsNullOrEmpty(FilterSearchValueType) && FilterSearchValueType.ToUpper().Equals("TRUE"))
                                        {
                                            if (Filters__Iter.Current.GetAttribute("Name", "").ToUpper().Equals("ACTIVITYTYPE"))
                                            {
                                                ActivityTypeID = null;
                                                MarketingActivityFacadeObj.GetNHPath("MARKETINGACTIVITYTYPE", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue), ref ActivityTypeID);
                                                if (!string.IsNullOrEmpty(ActivityTypeID))
                                                {
                                                    filterExpression.AppendFormat(",{0}", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(ActivityTypeID.Replace("'", "''")));
                                                }
                                                else
                                                {
                                                    filterExpression.AppendFormat(",{0}", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue.Replace("'", "''")));
                                                }
                                            }
                                            else
                                            {
                                                filterExpression.AppendFormat(",{0}", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue.Replace("'", "''")));
                                            }
                                        }
                                        else
                                        {
                                            // Otherwise the FilterValue's ID attribute is written,
                                            // not its Value. Child IDs follow: the ChildValues
                                            // text as it stands when present, or IDs added by
                                            // AddChildFilterValues from the hierarchy file.
                                            filterExpression.AppendFormat(",{0}", FilterValues_Iter.Current.GetAttribute("ID", ""));
                                            ChildVals_Nav = FilterValues_Iter.Current.SelectSingleNode("ChildValues");
                                            if (ChildVals_Nav != null && !string.IsNullOrEmpty(ChildVals_Nav.InnerXml))
                                            {
                                                filterExpression.AppendFormat(",{0}", ChildVals_Nav.InnerXml);
                                            }
                                            else if(NHNavigator!=null)
                                            {
                                                AddChildFilterValues(FilterValues_Iter.Current.GetAttribute("ID", ""), NHNavigator, ref filterExpression);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Mirrors the branch above for the first entry, writing
                                        // the same value formats without the leading comma.
                                        if (!string.IsNullOrEmpty(FilterFieldType) && FilterFieldType.ToUpper().Equals("STRING"))
                                        {
                                            if (Filters__Iter.Current.GetAttribute("Name", "").ToUpper().Equals("ACTIVITYTYPE"))
                                            {
                                                ActivityTypeNHPath = null;
                                                MarketingActivityFacadeObj.GetNHPath("MARKETINGACTIVITYTYPE", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue), ref ActivityTypeNHPath);
                                                if (!string.IsNullOrEmpty(ActivityTypeNHPath))
                                                {
                                                    filterExpression.AppendFormat("'{0}'", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(ActivityTypeNHPath.Replace("'", "''")));
                                                }
                                                else
                                                {
                                                    filterExpression.AppendFormat("'{0}'", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue.Replace("'", "''")));
                                                }
                                            }
                                            else
                                            {
                                                filterExpression.AppendFormat("'{0}'", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue.Replace("'", "''")));
                                            }
                                        }
                                        else if(!string.IsNullOrEmpty(FilterSearchValueType) && FilterSearchValueType.ToUpper().Equals("TRUE"))
                                        {
                                            if (Filters__Iter.Current.GetAttribute("Name", "").ToUpper().Equals("ACTIVITYTYPE"))
                                            {
                                                ActivityTypeID = null;
                                                MarketingActivityFacadeObj.GetNHPath("MARKETINGACTIVITYTYPE", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue), ref ActivityTypeID);
                                                if (!string.IsNullOrEmpty(ActivityTypeID))
                                                {
                                                    filterExpression.AppendFormat("{0}", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(ActivityTypeID.Replace("'", "''")));
                                                }
                                                else
                                                {
                                                    filterExpression.AppendFormat("{0}", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue.Replace("'", "''")));
                                                }
                                            }
                                            else
                                            {
                                                filterExpression.AppendFormat("{0}", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue.Replace("'", "''")));
                                            }
                                        }
                                        else
                                        {
                                            // The first entry writes its ID bare; its children are
                                            // still joined with a leading comma so they follow it
                                            // in the list.
                                            filterExpression.AppendFormat("{0}", FilterValues_Iter.Current.GetAttribute("ID", ""));
                                            ChildValues_Nav = FilterValues_Iter.Current.SelectSingleNode("ChildValues");
                                            if (ChildValues_Nav != null && !string.IsNullOrEmpty(ChildValues_Nav.InnerXml))
                                            {
                                                filterExpression.AppendFormat(",{0}", ChildValues_Nav.InnerXml);
                                            }
                                            else if (NHNavigator != null)
                                            {
                                                AddChildFilterValues(FilterValues_Iter.Current.GetAttribute("ID", ""), NHNavigator, ref filterExpression);
                                            }
                                        }
                                    }
                                 }
                            }

                            // Closes the list even when no entry had a Value child, which leaves
                            // an empty pair of parentheses.
                            filterExpression.Append(")</EXPRESSIONVALUE>");
                        }
                        else
                        {
                            // An empty UIType, including a filter with no matching predefined
                            // node, falls to the default branch.
                            if (string.IsNullOrEmpty(UIType))
                            {
                                UIType = "default";
                            }

                             switch (UIType.ToUpper())
                             {
                                 // A date range reads only the first FilterValue. Its StartDate
                                 // and EndDate children each supply Day, Month and Year text,
                                 // copied as found.
                                 case "DATERANGE":
                                     //StartDate
                                     if (FilterValues_Iter.MoveNext())
                                     {
                                        FilterValue_Nav = FilterValues_Iter.Current;
                                        if (FilterValue_Nav != null)
                                        {
                                            StartDate_Nav = FilterValue_Nav.SelectSingleNode("StartDate");
                                            EndDate_Nav = FilterValue_Nav.SelectSingleNode("EndDate");
                                            // With both bounds the filter becomes INRANGE with two
                                            // VALUE elements. The end date carries Order='2' so
                                            // the two can be told apart.
                                            if (StartDate_Nav != null && EndDate_Nav != null)
                                            {
                                                filterExpression.AppendFormat("<OPERATOR>{0}</OPERATOR>", "INRANGE");
                                                
                                                filterExpression.Append("<EXPRESSIONVALUE>");
                                                filterExpression.AppendFormat("<VALUE>\r\n" +
                                                                                        "<DAY>{0}</DAY>\r\n" +
                                                                                        "<MONTH>{1}</MONTH>\r\n" +
                                                                                        "<YEAR>{2}</YEAR>\r\n" +
                                                                                    "</VALUE>", StartDate_Nav.SelectSingleNode("Day").InnerXml,
                                                    StartDate_Nav.SelectSingleNode("Month").InnerXml, StartDate_Nav.SelectSingleNode("Year").InnerXml);

                                                // A StartDate or EndDate element lacking Day, Month
                                                // or Year makes SelectSingleNode return null, and
                                                // reading InnerXml then throws.
                                                filterExpression.AppendFormat("<VALUE Order='2'>\r\n" +
                                                                                        "<DAY>{0}</DAY>\r\n" +
                                                                                        "<MONTH>{1}</MONTH>\r\n" +
                                                                                        "<YEAR>{2}</YEAR>\r\n" +
                                                                                    "</VALUE>", EndDate_Nav.SelectSingleNode("Day").InnerXml,
                                                    EndDate_Nav.SelectSingleNode("Month").InnerXml, EndDate_Nav.SelectSingleNode("Year").InnerXml);

                                                filterExpression.Append("</EXPRESSIONVALUE>");
                                            }
                                            else if (EndDate_Nav != null)
                                            {
                                                // With only an end date the filter becomes
                                                // LESSTHANEQUALTO on that date. If neither date
                                                // element exists the FILTER holds no OPERATOR or
                                                // EXPRESSIONVALUE.
                                                filterExpression.AppendFormat("<OPERATOR>{0}</OPERATOR>", "LESSTHANEQUALTO");
                                                filterExpression.Append("<EXPRESSIONVALUE>");
                                                filterExpression.AppendFormat("<VALUE>\r\n" +
                                                                                        "<DAY>{0}</DAY>\r\n" +
                                                                                        "<MONTH>{1}</MONTH>\r\n" +
                                                                                        "<YEAR>{2}</YEAR>\r\n" +
                                                                                    "</VALUE>", EndDate_Nav.SelectSingleNode("Day").InnerXml,
                                                    EndDate_Nav.SelectSingleNode("Month").InnerXml, EndDate_Nav.SelectSingleNode("Year").InnerXml);
                                                filterExpression.Append("</EXPRESSIONVALUE>");
                                            }
                                            else if (StartDate_Nav != null)
                                            {
                                                // With only a start date the filter becomes
                                                // GREATERTHANEQUALTO on that date.
                                                filterExpression.AppendFormat("<OPERATOR>{0}</OPERATOR>", "GREATERTHANEQUALTO");
                                                filterExpression.Append("<EXPRESSIONVALUE>");
                                                filterExpression.AppendFormat("<VALUE>\r\n" +
                                                                                        "<DAY>{0}</DAY>\r\n" +
                                                                                        "<MONTH>{1}</MONTH>\r\n" +
                                                                                        "<YEAR>{2}</YEAR>\r\n" +
                                                                                    "</VALUE>", StartDate_Nav.SelectSingleNode("Day").InnerXml,
                                                    StartDate_Nav.SelectSingleNode("Month").InnerXml, StartDate_Nav.SelectSingleNode("Year").InnerXml);
                                                filterExpression.Append("</EXPRESSIONVALUE>");
                                            }
                                        }
                                     }
                                     break;
                                 case "DATE":
                                     //StartDate
                                     if (FilterValues_Iter.MoveNext())
                                     {
                                         // A single date uses the Date child of the first
                                         // FilterValue and the operator from the predefined node
                                         // rather than a fixed one.
                                         Date_Nav = FilterValues_Iter.Current.SelectSingleNode("Date");
                                         filterExpression.AppendFormat("<OPERATOR>{0}</OPERATOR>", FilterOperator);
                                         filterExpression.Append("<EXPRESSIONVALUE>");
                                         filterExpression.AppendFormat("<VALUE>\r\n" +
                                                                                        "<DAY>{0}</DAY>\r\n" +
                                                                                        "<MONTH>{1}</MONTH>\r\n" +
                                                                                        "<YEAR>{2}</YEAR>\r\n" +
                                                                                     "</VALUE>", Date_Nav.SelectSingleNode("Day").InnerXml,
                                             Date_Nav.SelectSingleNode("Month").InnerXml, Date_Nav.SelectSingleNode("Year").InnerXml);
                                         filterExpression.Append("</EXPRESSIONVALUE>");
                                     }
                                     break;
                                 default:
                                     #region Default UIType
                                     // The default branch writes the input Filter's Operator
                                     // before checking for a value, so the operator appears even
                                     // without a FilterValue.
                                     filterExpression.AppendFormat("<OPERATOR>{0}</OPERATOR>", Filters__Iter.Current.GetAttribute("Operator", ""));
                                     if (FilterValues_Iter.MoveNext())
                                     {
                                        FilterValue_Nav = FilterValues_Iter.Current.SelectSingleNode("Value");
                                        if (FilterValue_Nav != null)
                                        {
                                            // The Value child's text is used when present;
                                            // otherwise the whole FilterValue text is used. Either
                                            // way it passes through TrimAndReplaceSpecialChars,
                                            // without quoting.
                                            filterExpression.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValue_Nav.Value));
                                        }
                                        else
                                        {
                                            filterExpression.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(FilterValues_Iter.Current.Value));
                                        }
                                     }
                                     #endregion Default UIType
                                     break;
                             }
                        }
                        // Closes the FILTER element opened above; a filter without a value leaves
                        // the buffer empty, so appending it adds nothing.
                        filterExpression.Append("</FILTER>");
                    }
                    
                    // Only filters still marked as included reach the output list.
                    if (Result)
                    {
                        FilterListExpression.Append(filterExpression.ToString());
                    }
                }
        
                FilterListExpression.Append("</FILTERLIST>");
            
                FilterXML = FilterListExpression.ToString();
                // The finished list is passed through UpdateFilterXML_AddActivityNoFilters, and
                // its return value becomes the result in FilterXML.
                FilterXML = UpdateFilterXML_AddActivityNoFilters(FilterXML);
                // The filter XML is returned only through the ref parameter; the return value is
                // always null here.
                return Message = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region Update Functions
        /// <summary>
        /// Copies filter selections and values from OutputXML into an editable copy of InputXML and
        /// returns the updated input as a string. Filters are paired by their Name attribute. List
        /// boxes have their selection moved, and every other filter has its content replaced. Input
        /// filters with no same-named Filter in OutputXML are left unchanged.
        /// </summary>
        public string UpdatePSInputXML(string InputXML, string OutputXML)
        {
            XmlDocument returnXML = null;
            XPathNavigator returnXML_Nav = null;
            XPathNodeIterator FilterNode_Iter = null;
            XPathNavigator PSInputXML_FilterNode_Nav = null;
            XPathDocument PSOutputXML_XPathDocument = null;
            XPathNavigator PSOutputXML_Nav = null;
            XPathNavigator PSOutputXML_FilterNode_Nav = null;

            XPathNodeIterator InputXmlTableHeader_Iter = null;

            XPathNavigator returnXmlTableHeaderText_Nav = null;
            XPathNavigator returnXmlTableHeaderValue_Nav = null;

            

            try
            {
                // InputXML is loaded into an XmlDocument because its navigator can be edited.
                // OutputXML is only read, so a read-only XPathDocument is enough for it.
                returnXML = new XmlDocument();
                returnXML.LoadXml(InputXML);
                returnXML_Nav = returnXML.CreateNavigator();

                // All Filter elements at any depth in the input are processed, not only those of
                // one PredefinedFilter.
                FilterNode_Iter = returnXML_Nav.Select("//Filter");

                PSOutputXML_XPathDocument = new XPathDocument(new StringReader(OutputXML));
                PSOutputXML_Nav = PSOutputXML_XPathDocument.CreateNavigator();

                while (FilterNode_Iter.MoveNext())
                {
                    // The first output Filter with the same Name is taken; the name sits inside
                    // double quotes in the XPath predicate.
                    PSOutputXML_FilterNode_Nav = PSOutputXML_Nav.SelectSingleNode("//Filter[@Name=\"" + FilterNode_Iter.Current.GetAttribute("Name", "") + "\"]");
                    if (PSOutputXML_FilterNode_Nav != null)
                    {
                        // The UIType test here is case-sensitive, so only the exact text LISTBOX
                        // counts as a list box.
                        if (FilterNode_Iter.Current.GetAttribute("UIType", "").Equals("LISTBOX"))
                        {
                            // The first Value in the output filter is treated as the selection to
                            // carry over.
                            PSInputXML_FilterNode_Nav = PSOutputXML_FilterNode_Nav.SelectSingleNode("FilterValueList/FilterValue/Value");
                            if (PSInputXML_FilterNode_Nav != null)
                            {
                                // Finds the input entry currently marked IsSelected='TRUE',
                                // matched case-sensitively here. When no entry is selected, the
                                // navigator is null and the selection is left as it is.
                                returnXML_Nav = FilterNode_Iter.Current.SelectSingleNode("FilterValueList/FilterValue[@IsSelected='TRUE']/Value");
                                // The selection moves only when the output value differs from the
                                // one already selected; equal values leave the input untouched.
                                if (returnXML_Nav != null && !returnXML_Nav.Value.Equals(PSInputXML_FilterNode_Nav.Value))
                                {
                                    returnXML_Nav.MoveToParent();
                                    if (returnXML_Nav != null)
                                    {
                                        // The attribute exists because the entry was found by it,
                                        // so the move succeeds and the old entry is cleared to
                                        // FALSE.
                                        returnXML_Nav.MoveToAttribute("IsSelected", "");
                                        returnXML_Nav.SetValue("FALSE");
                                        returnXML_Nav.MoveToParent();
                                    }
                                    
                                    // The output value, passed through
                                    // ALXmlUtil.GetXpathValueString, goes into a predicate that
                                    // compares it with each entry's Value child. When no entry
                                    // matches, the old selection stays cleared and nothing new is
                                    // selected.
                                    returnXML_Nav = FilterNode_Iter.Current.SelectSingleNode("FilterValueList/FilterValue[Value=" + Welbeza.ALXmlUtil.GetXpathValueString(PSInputXML_FilterNode_Nav.Value) + "]");
                                    if (returnXML_Nav != null)
                                    {
                                        // An entry without an IsSelected attribute gets one
                                        // created with TRUE; an existing attribute is overwritten
                                        // with TRUE.
                                        if (!returnXML_Nav.MoveToAttribute("IsSelected", ""))
                                        {
                                            returnXML_Nav.CreateAttribute("", "IsSelected", "", "TRUE");
                                        }
                                        else
                                        {
                                            returnXML_Nav.SetValue("TRUE");
                                            returnXML_Nav.MoveToParent();
                                        }

                                    }
                                }
                            }
                        }
                        else
                        {
                            // For any other UI type the input filter's inner XML is replaced
                            // wholesale by the output filter's inner XML, so values, selections
                            // and child elements all come from the output.
                            FilterNode_Iter.Current.InnerXml = PSOutputXML_FilterNode_Nav.InnerXml;
                        }
                    }
                }

                // A fresh navigator from the document root is needed because returnXML_Nav was
                // moved around inside the filters above.
                returnXML_Nav = returnXML.CreateNavigator();

                #region Sync Header Text With Value
                // This path expects the document root to be CONFIGURATION. Only the ACTIVITYTYPE
                // filter of the first matching PredefinedFilter is adjusted.
                PSInputXML_FilterNode_Nav = returnXML_Nav.SelectSingleNode("CONFIGURATION/PredefinedSearch/PredefinedFilters/PredefinedFilter/Filter[@Name='ACTIVITYTYPE']");

                if (PSInputXML_FilterNode_Nav != null)
                {
                    // Each ACTIVITYTYPE entry's DisplayValue is overwritten with its Value text.
                    // An entry with DisplayValue but no Value child throws a
                    // NullReferenceException when its InnerXml is read.
                    InputXmlTableHeader_Iter = PSInputXML_FilterNode_Nav.Select("FilterValueList/FilterValue");

                    while (InputXmlTableHeader_Iter.MoveNext())
                    {
                        returnXmlTableHeaderText_Nav = InputXmlTableHeader_Iter.Current.SelectSingleNode("DisplayValue");
                        returnXmlTableHeaderValue_Nav = InputXmlTableHeader_Iter.Current.SelectSingleNode("Value");

                        if (returnXmlTableHeaderText_Nav != null)
                        {
                            returnXmlTableHeaderText_Nav.InnerXml = returnXmlTableHeaderValue_Nav.InnerXml;
                        
                        }
                    }
                }
                #endregion Sync Header Text With Value

                // The whole edited input document is returned as a string, including any filters
                // left unchanged.
                return returnXML.OuterXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion Update Functions

        
        #region Calculate Dates Functions

        /// <summary>
        /// This function will returned the Fiscal Year on the basis of the Date for that forecast is defined for this year
        /// </summary>
        /// <param name="SolutionConfigNav"></param>
        /// <param name="DateObj"></param>
        /// <returns></returns>
        public string CalculateFisalYear_Year(XPathNavigator SolutionConfigNav, DateTime DateObj)
        {
            string XMLResult = null;
            string XMLResultCopy = null;
            string FiscalYear = null;
            StringBuilder SearchXML = null;
            // SearchConfiguration runs the forecast-period query built below, using the same
            // session identity as this helper.
            SearchConfiguration SearchConfiguration_Obj = null;
            bool PreviousYear = false;
            bool FiscalYearReq = false;

            int CurrentYear = 0;
            try
            {

                // Starts from the calendar year of DateObj; this is returned unchanged when the
                // search reports an error or no setting shifts it.
                CurrentYear = DateObj.Year;

                SearchXML = new StringBuilder(1024);
                // Asks FORECASTCONFIGURATION for FISCALYEAR where a related forecast period with
                // DURATIONTYPE equal to PERIOD starts on or before the date and ends on or after
                // it. The date's day, month and year fill both bounds, with the time set to
                // midnight.
                SearchXML.AppendFormat("<SEARCH>\r\n" +
                                            "<TARGETOBJECT>FORECASTCONFIGURATION</TARGETOBJECT>\r\n" +
                                            "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n" +
                                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
                                            "<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>\r\n" +
                                            "<TARGETENTITY>\r\n" +
                                                "<PRIVILEGENAME>READ</PRIVILEGENAME>\r\n" +
                                                "<SELECTLIST>\r\n" +
                                                    "<EXPRESSION>\r\n"+
	                                                    "<FIELDNAME>FISCALYEAR</FIELDNAME>\r\n"+
	                                                    "<ALIAS>FISCALYEAR</ALIAS>\r\n"+
                                                    "</EXPRESSION>\r\n" +
                                                "</SELECTLIST>\r\n" +
                                                "<FILTERLIST>\r\n" +
                                                    "<FILTER>\r\n" +
                                                        "<FILTERID>1</FILTERID>\r\n" +
                                                        "<EXPRESSION>STARTDATE</EXPRESSION>\r\n" +
                                                        "<OPERATOR>LESSTHANEQUALTO</OPERATOR>\r\n" +
                                                        "<EXPRESSIONVALUE>\r\n" +
                                                            "<VALUE>\r\n"+
						                                        "<DAY>{4}</DAY>\r\n"+
						                                        "<MONTH>{5}</MONTH>\r\n"+
						                                        "<YEAR>{6}</YEAR>\r\n"+
                                                                "<HOUR>0</HOUR>\r\n"+
                                                                "<MINUTE>0</MINUTE>\r\n"+
                                                                "<SECOND>0</SECOND>\r\n"+
					                                        "</VALUE>\r\n" +
                                                        "</EXPRESSIONVALUE>\r\n" +
                                                        "<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                                        "<RELATIONSHIPNAME>FORECASTCONFIGURATION_FORECASTPERIODS</RELATIONSHIPNAME>\r\n" +
                                                    "</FILTER>\r\n" +
                                                    "<FILTER>\r\n" +
                                                        "<FILTERID>2</FILTERID>\r\n" +
                                                        "<EXPRESSION>ENDDATE</EXPRESSION>\r\n" +
                                                        "<OPERATOR>GREATERTHANEQUALTO</OPERATOR>\r\n" +
                                                        "<EXPRESSIONVALUE Order='2'>\r\n" +
					                                        "<VALUE>\r\n"+
						                                        "<DAY>{4}</DAY>\r\n"+
						                                        "<MONTH>{5}</MONTH>\r\n"+
						                                        "<YEAR>{6}</YEAR>\r\n"+
                                                                "<HOUR>0</HOUR>\r\n" +
                                                                "<MINUTE>0</MINUTE>\r\n" +
                                                                "<SECOND>0</SECOND>\r\n" +
					                                        "</VALUE>\r\n" +
                                                        "</EXPRESSIONVALUE>\r\n" +
                                                        "<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                                        "<RELATIONSHIPNAME>FORECASTCONFIGURATION_FORECASTPERIODS</RELATIONSHIPNAME>\r\n" +
                                                    "</FILTER>\r\n" +
                                                    "<FILTER>\r\n" +
                                                        "<FILTERID>3</FILTERID>\r\n" +
                                                        "<EXPRESSION>DURATIONTYPE</EXPRESSION>\r\n" +
                                                        "<OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                                        "<EXPRESSIONVALUE>PERIOD</EXPRESSIONVALUE>\r\n" +
                                                        "<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                                    "</FILTER>\r\n" +
                                                "</FILTERLIST>\r\n" +
                                            "</TARGETENTITY>\r\n" +
                                        "</SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, DateObj.Day, DateObj.Month, DateObj.Year);


                SearchConfiguration_Obj = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                // A non-empty return value is treated as an error, and the data itself arrives
                // through XMLResultCopy.
                XMLResult = SearchConfiguration_Obj.GetHierarchialData(SearchXML.ToString(), ref XMLResultCopy);

                // When the search reports an error, the calendar year of DateObj is returned
                // without any fiscal adjustment.
                if (string.IsNullOrEmpty(XMLResult))
                {
                    // Only the first FISCALYEAR value in the result is used when several periods
                    // cover the date.
                    FiscalYear = ALCommon.GetInnerValue(ref XMLResultCopy, "<FISCALYEAR>", "</FISCALYEAR>");

                    if (string.IsNullOrEmpty(FiscalYear))
                    {
                        // XMLResult is reused here to carry the configured fiscal month name. The
                        // year is only derived from settings when no forecast period covers the
                        // date. An empty month, or JANUARY without PreviousYear, leaves the calendar year.
                        GetFiscalYesrSettings(SolutionConfigNav,ref XMLResult, ref PreviousYear, ref FiscalYearReq);
                        int monthValue;
                        // The fiscal month is compared with DateObj's month number as returned by
                        // GetMonthNumeric.
                        if (!string.IsNullOrEmpty(XMLResult) && (!XMLResult.ToUpper().Equals("JANUARY") || PreviousYear))
                        {
                            monthValue = GetMonthNumeric(XMLResult);
                            if (PreviousYear)
                            {
                                // With the previous-year setting, dates in or after the fiscal
                                // month count toward the next year. With fiscal month 4 and
                                // calendar year Y, month 5 gives Y+1 and month 3 stays Y.
                                if (DateObj.Month >= monthValue)
                                {
                                    CurrentYear = CurrentYear + 1;
                                }
                            }
                            else
                            {
                                // Without it, dates before the fiscal month belong to the prior
                                // year. With fiscal month 4 and calendar year Y, month 2 gives Y-1
                                // and month 4 stays Y.
                                if (DateObj.Month < monthValue)
                                {
                                    CurrentYear = CurrentYear - 1;
                                }
                            }
                        }
                    }
                    else
                    {
                       // A fiscal year found on a covering forecast period wins over the settings.
                       // Text that is not an integer makes Convert.ToInt32 throw.
                       CurrentYear = Convert.ToInt32(FiscalYear);
                    }
                }
                // Always returns the year as plain decimal text, which CalculateFisalYear_Dates
                // then parses back into an integer.
                return XMLResult = string.Format("{0}", CurrentYear);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This function will returned the Fiscal Year Start and End Date for the Date for that forecast is defined for this year
        /// </summary>
        /// <param name="SolutionConfigNav"></param>
        /// <param name="DateObj"></param>
        /// <returns></returns>
        public string CalculateFisalYear_Dates(XPathNavigator SolutionConfigNav,DateTime DateObj)
        {
            // The initial values are only placeholders; the ref overload below overwrites both.
            DateTime StartDate = DateTime.Now;
            DateTime EndDate = DateTime.Now;
            StringBuilder  XMLResult = null;
            try
            {
                XMLResult = new StringBuilder();
                CalculateFisalYear_Dates(SolutionConfigNav,DateObj, ref StartDate, ref EndDate);
                // Produces two sibling elements, StartDate and EndDate, each with Day, Month and
                // Year, and no enclosing root element. Month and day are written without leading
                // zeros.
                XMLResult.AppendFormat("<StartDate>\r\n" +
                                            "<Day>{0}</Day>\r\n" +
                                            "<Month>{1}</Month>\r\n" +
                                            "<Year>{2}</Year>\r\n" +
                                         "</StartDate>\r\n" +
                                         "<EndDate>\r\n" +
                                            "<Day>{3}</Day>\r\n" +
                                            "<Month>{4}</Month>\r\n" +
                                            "<Year>{5}</Year>\r\n" +
                                         "</EndDate>", StartDate.Day, StartDate.Month, StartDate.Year,
                                                     EndDate.Day, EndDate.Month, EndDate.Year);
                return XMLResult.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This function will returned the Fiscal Year Start and End Date for the Date for that forecast is defined for this year
        /// </summary>
        /// <param name="SolutionConfigNav"></param>
        /// <param name="DateObj"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        public void CalculateFisalYear_Dates(XPathNavigator SolutionConfigNav, DateTime DateObj, ref DateTime StartDate, ref DateTime EndDate)
        {
            // FiscalMonth and PreviousYear come from the settings, while the year comes from
            // CalculateFisalYear_Year, which reads the same settings again when it falls back.
            string FiscalMonth = null;
            bool PreviousYear = false;
            bool FiscalYearReq = false;

            string FiscalYear = null;
            int FiscalYearValue = 0;
            int FiscalMonthValue = 0;

            try
            {
                //Get Fiscal Month from Solution configuration
                GetFiscalYesrSettings(SolutionConfigNav,ref FiscalMonth, ref PreviousYear, ref FiscalYearReq);

                //Get Fiscal Year From Forecast Season Configuration for todays date
                FiscalYear = CalculateFisalYear_Year(SolutionConfigNav, DateObj);
                // int.Parse is safe here only because CalculateFisalYear_Year always returns an
                // integer formatted as text.
                FiscalYearValue = int.Parse(FiscalYear);

                //Get Fiscal Month from string
                FiscalMonthValue = GetMonthNumeric(FiscalMonth);

                // With the previous-year setting the fiscal year is named after the year in which
                // it ends, so the start moves back one year. The check against 1 keeps the year
                // within the smallest value DateTime accepts.
                if (PreviousYear)
                {
                    if (FiscalYearValue != 1)
                    {
                        FiscalYearValue--;
                    }

                    // For fiscal month 4, previous-year setting and fiscal year Y, the range runs
                    // from the first of month 4 in Y-1 to the last day of month 3 in Y.
                    StartDate = new DateTime(FiscalYearValue, FiscalMonthValue, 1);
                    EndDate = StartDate.AddYears(1).AddDays(-1);
                }
                else
                {
                    // Without the setting, fiscal month 4 and fiscal year Y give the first of
                    // month 4 in Y through the last day of month 3 in Y+1. The end is one year
                    // after the start, less one day.
                    StartDate = new DateTime(FiscalYearValue, FiscalMonthValue, 1);
                    EndDate = StartDate.AddYears(1).AddDays(-1);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion Calculate Dates Functions

        /// <summary>
        /// This function will retrun the fiscal year setting
        /// </summary>
        /// <param name="SolutionConfigNav"></param>
        /// <param name="FiscalMonth"></param>
        /// <param name="PreviousYear"></param>
        /// <param name="FiscalYearReq"></param>
        public void GetFiscalYesrSettings(XPathNavigator SolutionConfigNav, ref string FiscalMonth, ref bool PreviousYear, ref bool FiscalYearReq)
        {
            XPathNavigator FiscalSetting_Nav = null;

            try
            {
                // Each setting is looked up anywhere in the configuration with //, so the first
                // element of that name in document order wins.
                FiscalSetting_Nav = SolutionConfigNav.SelectSingleNode("//FISCALMONTH");
                if (FiscalSetting_Nav != null)
                {
                    FiscalMonth = FiscalSetting_Nav.InnerXml;
                }
                else
                {
                    FiscalMonth = null;
                }

                FiscalSetting_Nav = SolutionConfigNav.SelectSingleNode("//FISCALMONTHFORPREVIOUSYEAR");
                // The previous-year flag is on whenever the element exists and its text is
                // anything but NO in any letter case, including empty text. It is off only when
                // the element is absent or says NO.
                if (FiscalSetting_Nav != null && !FiscalSetting_Nav.InnerXml.ToUpper().Equals("NO"))
                {
                    PreviousYear = true;
                }
                else
                {
                    PreviousYear = false;
                }

                FiscalSetting_Nav = SolutionConfigNav.SelectSingleNode("//FISCALYEARREQUIRED");
                // The fiscal-year-required flag is on only for YES in any letter case. A missing
                // element or any other text turns it off.
                if (FiscalSetting_Nav != null && FiscalSetting_Nav.InnerXml.ToUpper().Equals("YES"))
                {
                    FiscalYearReq = true;
                }
                else
                {
                    FiscalYearReq = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This funtion will convert the string passes to numeric value
        /// </summary>
        /// <param name="Month"></param>
        /// <returns></returns>
        public int GetMonthNumeric(string Month)
        {
            try
            {
                // Delegates the month-name conversion to ALSolutionCommon; any exception it raises
                // is passed on to the caller.
                return ALSolutionCommon.GetMonthNumeric(Month);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
