/*
 * Turns the rows of a saved advanced-search list into an INPUTXML search request, and returns the
 * list XML those rows come from. GetListXML reads the list stored under ListType from
 * AdvSearchStateObject, or generates an empty list when nothing is stored.
 * GetAdvancedSearchInputXML reads the same state as a node and builds one SEARCH element for each
 * target entity in SourceConfigRootNode that has usable rows. Each row becomes one or more
 * numbered FILTER elements, joined by a FILTERCOMBINATION expression; date rows pass through
 * getValueNodesForDateAndTimeBasedOnOperator, which widens whole-day dates into boundary
 * timestamps. The shared XPath builder, SourceConfigRootNode and AdvSearchStateObject are used
 * without null checks, so they must be set before any search method runs.
 */
#region Namespace imports
using System;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;

using Welbeza.Solutions.Facade;
using Welbeza.Solutions.Facade.UGMFacade;
#endregion

namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>
    /// API to search for content based on attributes in the repository
    /// </summary>
    /// <remarks>
    /// <para>
    /// This API is used to search for content that matches the search criterion that user has specified.
    /// </para>
    /// </remarks>
    public partial class AdvancedSearch : DamFacadeBase
    {
        #region Class constant data
        /// <summary>
        /// Constant for the system level type configuration
        /// </summary>
        private const string m_TypeConfigurationName = "TYPECONFIGURATION";
        #endregion

        #region Class private data
        /// <summary>
        /// TM Facade object is used to retreive the technicalmetadata
        /// </summary>
        private Solutions.Facade.TMSFacade.TMFacade TMSFacadeObject;
        /// <summary>
        /// StateManagement object to control state persistence of Asset Gallery and Detail List View
        /// </summary>
        private AdvancedSearchStateManagement AdvSearchStateObject;
        private Solutions.Facade.UGMFacade.UserFacade ObjUserFacade;
        /// <summary>
        /// Instance data holding the List type
        /// </summary>
        private string m_ListType;
        /// <summary>
        /// Instance data holding the list heading ie Search Results
        /// </summary>
        private string m_ListHeading;

        /// <summary>
        /// Instance data holding search state document full path
        /// </summary>
        private string m_StateDocFilePath;
        /// <summary>
        /// Shared builder for every XPath expression this class composes. Each use clears it with
        /// Remove(0, Length) first, so a leftover expression from an earlier query can never leak
        /// into the next one.
        /// </summary>
        private StringBuilder XPath;
        private XmlDocument ADSConfigDoc;
        private XmlDocument OperatorsXMLDoc;
        XmlNode OperatorsXMLRootNode;
        /// <summary>
        /// Configuration root read by GetAdvancedSearchInputXML.
        /// TARGETENTITYCOLLECTION/TARGETENTITY/NAME gives the entities to search. A
        /// RELATIONSHIPNAME element's parent may carry DEFAULTFILTERLIST/FILTER entries, which are
        /// copied into every search that uses that relationship.
        /// </summary>
        XmlNode SourceConfigRootNode;
        private StringBuilder PredefinedQueryListFilePath;
        private XmlDocument PredefinedQueryListDoc;
        XmlNodeList PredefinedSearchQueryNodes;
        ALSolutionCommon ALSolutionCommonObj;
        private bool IsPreDefinedQueryUpdated;
        public bool IsDeleteExistingNHFile;
        private string strDateFormat = "DD MMMM YYYY";
        /// <summary>
        /// Separators for named-hierarchy values. A value that contains the "$COLON$" marker is
        /// split into multiple selections on "$AL$". Any other value is split on the older ","
        /// separator.
        /// </summary>
        private string[] NHValueSeprator = new string[] { "$AL$" };
        private string[] NHIDValueSeprator = new string[] { "$COLON$" };
        /// <summary>
        /// Older-format separators, used when a named-hierarchy value has no "$COLON$" marker.
        /// </summary>
        private string[] OldNHValueSeprator = new string[] { "," };
        private string[] OldNHIDValueSeprator = new string[] { ":" };
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the state document path
        /// </summary>
        ///	<remarks>
        /// <para>Gets the state document full path of the asset gallery</para>
        /// <para>Can be used to clear the state of the asset gallery</para>
        /// </remarks>
        public string StateDocFilePath
        {
            get { return m_StateDocFilePath; }
        }

        /// <summary>
        /// Key under which AdvSearchStateObject stores and returns the list. GetListXML and
        /// GetAdvancedSearchInputXML both read state through it, so it must be set before either
        /// runs.
        /// </summary>
        public string ListType
        {
            get { return m_ListType; }
            set { m_ListType = value; }
        }

        public string ListHeading
        {
            get { return m_ListHeading; }
            set { m_ListHeading = value; }
        }

        /// <summary>
        /// Gets the system level type configuration name
        /// </summary>
        public string TypeConfigurationName
        {
            // Returns the fixed "TYPECONFIGURATION" name, whatever the instance state.
            get { return m_TypeConfigurationName; }
        }
        #endregion

        #region Class constructors

        /// <summary>
        /// Constructs the AdvancedSearch object with the specified Session ID, User Id, Tenant Id and Current Language. 
        /// </summary>
        /// <param name="SessionID">Session ID corresponding to the user</param>
        /// <param name="UserID">User ID of the logged in user</param>
        /// <param name="TenantName">Tenant name corresponding to the user</param>
        /// <param name="CurrentLanguage">Current language corresponding to the user</param>
        /// <param name="SolutionName">Current solution - Common, DAM, etc.</param>
        /// <param name="StateFileName">State File Name</param>
        public AdvancedSearch(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName, string StateFileName)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            try
            {
                // Both constructors pass the same arguments here, so instance setup is the same
                // whether or not a theme is given.
                AdvancedSearchInit(SessionID, UserID, TenantName, CurrentLanguage, SolutionName, StateFileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Constructs the AdvancedSearch object with the specified Session ID, User Id, Tenant Id, Current Language and
        /// Theme Name. 
        /// </summary>
        /// <param name="SessionID">Session ID corresponding to the user</param>
        /// <param name="UserID">User ID of the logged in user</param>
        /// <param name="TenantName">Tenant name corresponding to the user</param>
        /// <param name="CurrentLanguage">Current language corresponding to the user</param>
        /// <param name="SolutionName">Current solution - Common, DAM, etc.</param>
        /// <param name="StateFileName">State File Name</param>
        /// <param name="ThemeName">Theme name corresponding to the user</param>
        public AdvancedSearch(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName, string StateFileName, string ThemeName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName, ThemeName)
        {
            try
            {
                AdvancedSearchInit(SessionID, UserID, TenantName, CurrentLanguage, SolutionName, StateFileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Function returns the Advanced SearchInputXML
        /// </summary>
        /// <param name="FieldValueXML">Xml holding the values entered for the search fields.</param>
        /// <param name="PerferncesXpathRootNav">Preference object from which to get the sort order.</param>        
        /// <param name="SearchInputXMLDoc">Document in which the search input xml is built.</param>
        /// <returns>The search input xml, or the error message when building it fails.</returns>
        public string GetAdvancedSearchInputXML(string FieldValueXML, XPathNavigator PerferncesXpathRootNav, ref XmlDocument SearchInputXMLDoc)
        {
            // Every working node and string is declared once here and reassigned per entity or per
            // row. A value read inside the row loop therefore carries the last assignment made on
            // the current path.
            XmlNode rootNode = null;
            XmlNode genNode = null;
            XmlNode searchNode = null;
            XmlNode searchInputNode = null;
            XmlNode filterListNode = null;
            XmlNode filterNode = null;
            StringBuilder NavigationPath = null;
            XmlNode ListNode = null;
            XmlNode rootListNode = null;
            XmlNodeList filterListNodes = null;
            XmlNode columnNode = null;
            string OperatorValue = null;
            string Attribute = null;
            XmlNode fieldNode = null;
            string Value = null;
            string Value2 = null;
            int iselectionValue = 0;
            string Source = null;
            string SourceNode = null;
            bool IsDateType = false;
            string Relationship = null;
            StringCollection SourceCollection = null;
            XmlNodeList defaultFilterNodes = null;
            StringCollection TargetCollection = null;
            XmlNode fieldCollectionNode = null;
            XmlNode entityFieldsNode = null;
            XmlNode relationalFieldsNode = null;
            string SortColumn = null;
            int NoOfDefaultFilters = 0;
            XPathNavigator tempNav = null;
            XmlNode operatorNode = null;
            string[] strVals = null;
            string[] strRelationalVals = null;
            XmlNode nameHierarchyNode = null;
            XmlNode nameHierarchyFieldNode = null;
            string UIType = null;
            XmlNodeList SourceNodes = null;
            string[] strSeparators = null;
            bool IsNH = false;
            XPathDocument xpDoc = null;
            XPathNavigator PreferencesNav = null;
            StringBuilder SearchFiltersFielPath = null;
            string NHKey = null;
            XmlNode filterIDNode = null;
            XmlNode nameHierarchyFilterIDNode = null;
            XmlNode filterCombinationnode = null;
            StringBuilder FilterCombination = null;
            StringBuilder DefaultFilterCombination = null;
            // Sequential FILTERID counter for one target entity. It is reset to 0 for each entity,
            // so IDs restart at 1 in every SEARCH element.
            int filterIndex;
            //To store per target object.
            Hashtable htFilterGroupPerEntity = new Hashtable();
            // Holds the OR-joined expression built when two rows share the same
            // relationship-and-field key.
            string FilterGroupPerEntity = null;
            string filterGroupKey = null;
            XmlNode defaultFilterIDNode;
            // AND-joined text of all per-key groups for the current entity, which goes into
            // FILTERCOMBINATION.
            string strFilterGroupPerEntity = "";
            string userRatingEnabled;
            try
            {
                // These builders are created once and emptied for each entity or row, rather than
                // re-created.
                NavigationPath = new StringBuilder();
                SourceCollection = new StringCollection();
                TargetCollection = new StringCollection();

                SearchFiltersFielPath = new StringBuilder(20);
                FilterCombination = new StringBuilder(20);
                DefaultFilterCombination = new StringBuilder(20);
                // Optional file of extra filters, resolved for this tenant and solution. Its
                // FILTERLIST content is appended to each entity's filter list near the end of the
                // loop.
                SearchFiltersFielPath.Append(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "Application_SearchFilters"));
                // When the file is absent, PreferencesNav stays null, and the extra-filter step is
                // skipped for every entity.
                if (System.IO.File.Exists(SearchFiltersFielPath.ToString()))
                {
                    xpDoc = new XPathDocument(SearchFiltersFielPath.ToString());
                    PreferencesNav = xpDoc.CreateNavigator();
                }

                // The order of TARGETENTITY entries here sets the order of SEARCH elements in the
                // output.
                SourceNodes = SourceConfigRootNode.SelectNodes("TARGETENTITYCOLLECTION/TARGETENTITY");
                foreach (XmlNode node in SourceNodes)
                {
                    TargetCollection.Add(node.SelectSingleNode("NAME").InnerText);
                }

                // An XmlDocument accepts only one document element. The caller's document must
                // therefore be empty; otherwise AppendChild throws, and the catch block returns
                // that exception's message instead of XML.
                rootNode = SearchInputXMLDoc.CreateElement("INPUTXML");
                SearchInputXMLDoc.AppendChild(rootNode);

                // Session identity is copied into the request as attributes, once, ahead of all
                // searches.
                genNode = SearchInputXMLDoc.CreateElement("SESSIONINFO");
                ((XmlElement)genNode).SetAttribute("TenantName", TenantName);
                ((XmlElement)genNode).SetAttribute("Language", CurrentLanguage);
                ((XmlElement)genNode).SetAttribute("UserID", UserID);
                ((XmlElement)genNode).SetAttribute("SessionID", SessionID);
                rootNode.AppendChild(genNode);

                // Created now, but attached to the root only when list state exists. Without
                // state, the result is INPUTXML holding SESSIONINFO alone.
                searchNode = SearchInputXMLDoc.CreateElement("SEARCHCOLLECTION");

                //Getting the listnode from list state
                AdvSearchStateObject.GetStateData(m_ListType, out ListNode);

                // A missing list node skips the whole search build; this is not treated as an
                // error.
                if (ListNode != null)
                {
                    rootListNode = ListNode.SelectSingleNode("List");
                    for (int i = 0; i < TargetCollection.Count; i++)
                    {
                        // Per-entity state is reset here: default-filter count, relationships
                        // already handled, numbering, and every combination builder. Without this,
                        // one entity's filter IDs or groups would carry into the next.
                        NoOfDefaultFilters = 0;
                        SourceCollection.Clear();
                        filterIndex = 0;
                        strFilterGroupPerEntity = "";
                        DefaultFilterCombination.Length = 0;
                        FilterCombination.Length = 0;
                        htFilterGroupPerEntity.Clear();
                        XPath.Remove(0, XPath.Length);
                        // For target DIGITALASSET this selects the rows whose ParentEntityTypeName
                        // column has SelectedValue 'DIGITALASSET'. Rows for other entities are
                        // handled on their own iteration.
                        XPath.AppendFormat("Data/Group/Row[Column[@Name='ParentEntityTypeName' and @SelectedValue='{0}']]", TargetCollection[i]);
                        filterListNodes = rootListNode.SelectNodes(XPath.ToString());
                        // An entity with no rows gets no SEARCH element.
                        if (filterListNodes.Count > 0)
                        {
                            searchInputNode = SearchInputXMLDoc.CreateElement("SEARCH");
                            fieldNode = SearchInputXMLDoc.CreateElement("TARGETOBJECT");
                            fieldNode.InnerText = TargetCollection[i];
                            searchInputNode.AppendChild(fieldNode);

                            fieldNode = SearchInputXMLDoc.CreateElement("TARGETOBJECTTYPE");
                            fieldNode.InnerText = "ENTITY";
                            searchInputNode.AppendChild(fieldNode);

                            fieldNode = SearchInputXMLDoc.CreateElement("SORTCOLUMN");
                            // Only DIGITALASSET takes its sort column from preferences; other
                            // entities always sort on NAME. When user rating is off ("NO",
                            // compared case-insensitively), the rating columns AVERAGERATING and
                            // NOOFUSERRATEDTHISASSET also fall back to NAME.
                            if (TargetCollection[i] == "DIGITALASSET")
                            {
                                tempNav = PerferncesXpathRootNav.SelectSingleNode("//SORTCONFIGURATION/SORTON");
                                if (tempNav != null && !string.IsNullOrEmpty(tempNav.Value))
                                {
                                    userRatingEnabled = DamFacadeBase.IsUserRatingEnabled(SessionID, UserID, TenantName, CurrentLanguage);
                                    if (string.Compare(userRatingEnabled, "NO", true) == 0 && (string.Compare(tempNav.Value, "AVERAGERATING", true) == 0 || string.Compare(tempNav.Value, "NOOFUSERRATEDTHISASSET", true) == 0))
                                    {
                                        fieldNode.InnerText = "NAME";
                                    }
                                    else
                                    {
                                        fieldNode.InnerText = tempNav.Value;
                                    }
                                }
                                else
                                {
                                    fieldNode.InnerText = "NAME";
                                }
                            }
                            else
                            {
                                fieldNode.InnerText = "NAME";
                            }
                            // Kept so the same column can be requested again in TARGETENTITYFIELDS
                            // further down.
                            SortColumn = fieldNode.InnerText;
                            searchInputNode.AppendChild(fieldNode);

                            // Sort order comes from preferences for every entity and defaults to
                            // ASC when missing or empty.
                            fieldNode = SearchInputXMLDoc.CreateElement("SORTORDER");
                            tempNav = PerferncesXpathRootNav.SelectSingleNode("//SORTCONFIGURATION/SORTORDER");
                            if (tempNav != null && !string.IsNullOrEmpty(tempNav.Value))
                            {
                                fieldNode.InnerText = tempNav.Value;
                            }
                            else
                            {
                                fieldNode.InnerText = "ASC";
                            }
                            searchInputNode.AppendChild(fieldNode);

                            fieldNode = SearchInputXMLDoc.CreateElement("ISCASESENSITIVE");
                            fieldNode.InnerText = "false";
                            searchInputNode.AppendChild(fieldNode);

                            // Left empty on purpose: these searches rely only on FILTERLIST, not
                            // on free text.
                            fieldNode = SearchInputXMLDoc.CreateElement("SEARCHSTRING");
                            searchInputNode.AppendChild(fieldNode);

                            fieldNode = SearchInputXMLDoc.CreateElement("SEARCHALLFACETS");
                            fieldNode.InnerText = "true";
                            searchInputNode.AppendChild(fieldNode);

                            filterListNode = SearchInputXMLDoc.CreateElement("FILTERLIST");

                            // Each state row can produce one FILTER, several FILTERs (currency or
                            // multi-value named hierarchy), or none at all when a check fails and
                            // the loop continues.
                            foreach (XmlNode node in filterListNodes)
                            {
                                // The index is raised before the row's checks, and every skip
                                // lowers it again, so skipped rows leave no gap. With a valid row,
                                // a row missing its Attribute, then a valid row, the IDs are 1 and
                                // 2.
                                filterIndex++;
                                // SelectionValue must be present and parse as an integer. A
                                // missing attribute or bad text throws, and the whole method then
                                // returns the exception message.
                                iselectionValue = Convert.ToInt32(node.Attributes.GetNamedItem("SelectionValue").Value);
                                filterNode = SearchInputXMLDoc.CreateElement("FILTER");
                                filterIDNode = SearchInputXMLDoc.CreateElement("FILTERID");
                                filterIDNode.InnerText = filterIndex.ToString();
                                filterNode.AppendChild(filterIDNode);
                                fieldNode = SearchInputXMLDoc.CreateElement("FIELDNAME");

                                // Attribute is reused for three columns in turn: field name, then
                                // operator, then data type. After the data-type read it holds the
                                // data type for the rest of the row.
                                columnNode = node.SelectSingleNode("Column[@Name='Attribute']");
                                Attribute = columnNode.Attributes.GetNamedItem("SelectedValue").Value;
                                if (!string.IsNullOrEmpty(Attribute))
                                {
                                    fieldNode.InnerText = Attribute;
                                    SourceNode = Attribute;
                                    filterNode.AppendChild(fieldNode);
                                }
                                else
                                {
                                    // A row without a field name is ignored.
                                    filterIndex--;
                                    continue;
                                }

                                // The OPERATOR element is filled only after the value handling.
                                // Later steps may rewrite OperatorValue: date EQUALTO becomes
                                // INRANGE, and tree-view or checkbox EQUALTO becomes LIKE.
                                operatorNode = SearchInputXMLDoc.CreateElement("OPERATOR");
                                columnNode = node.SelectSingleNode("Column[@Name='Operator']");
                                Attribute = columnNode.Attributes.GetNamedItem("SelectedValue").Value;
                                if (!string.IsNullOrEmpty(Attribute))
                                {
                                    OperatorValue = Attribute;
                                }
                                else
                                {
                                    filterIndex--;
                                    continue;
                                }

                                fieldNode = SearchInputXMLDoc.CreateElement("FIELDVALUE");

                                // From here on, Attribute holds the field data type; it decides
                                // the date, currency and named-hierarchy paths.
                                columnNode = node.SelectSingleNode("Column[@Name='AttributeDataType']");
                                Attribute = columnNode.Attributes.GetNamedItem("SelectedValue").Value;
                                if (string.IsNullOrEmpty(Attribute))
                                {
                                    filterIndex--;
                                    continue;
                                }

                                if (string.Equals(Attribute, "DATETIME", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    IsDateType = true;
                                }
                                else
                                {
                                    IsDateType = false;
                                }

                                // The Source column supplies two values. SelectedText is the
                                // source name passed to isNamedHierarchyField. SelectedValue is
                                // the relationship used for the navigation path, the
                                // default-filter lookup and the grouping key.
                                columnNode = node.SelectSingleNode("Column[@Name='Source']");
                                Source = columnNode.Attributes.GetNamedItem("SelectedText").Value;
                                Relationship = columnNode.Attributes.GetNamedItem("SelectedValue").Value;
                                columnNode = node.SelectSingleNode("Column[@Name='FieldUIType']");
                                UIType = columnNode.Attributes.GetNamedItem("SelectedValue").Value;

                                // With target DIGITALASSET, a relationship of "digitalasset"
                                // matches after ToUpper and yields "DIGITALASSET". A relationship
                                // "Rel" yields "DIGITALASSET.Rel", keeping the relationship's own
                                // casing.
                                NavigationPath.Remove(0, NavigationPath.Length);
                                if (Relationship.ToUpper() == TargetCollection[i])
                                {
                                    NavigationPath.Append(TargetCollection[i]);
                                }
                                else
                                {
                                    NavigationPath.AppendFormat("{0}.{1}", TargetCollection[i], Relationship);
                                }

                                // Currency fields are never treated as named hierarchy, whatever
                                // their source.
                                IsNH = false;
                                if (!string.Equals(Attribute, "CURRENCY", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    IsNH = isNamedHierarchyField(Source, SourceNode);
                                }
                                // Value and Value2 go in by reference and are read below as the
                                // row's first and second entered values; NHKey is also passed by
                                // reference.
                                getAttributeValue(SourceNode, Attribute, FieldValueXML, iselectionValue, OperatorValue, ref Value, ref Value2, IsNH, ref NHKey);

                                // This row's first ID opens its expression with a double
                                // parenthesis, for example "((3)"; the matching ")" is added after
                                // the value handling. A currency row counts only once its amount
                                // (Value2) is present.
                                if (!string.IsNullOrEmpty(Value) || !string.IsNullOrEmpty(Value2))
                                {
                                    if (string.Compare(Attribute, "CURRENCY", true) != 0 || !string.IsNullOrEmpty(Value2))
                                    {
                                        // When the builder is empty, this row starts the
                                        // expression; otherwise its ID is ANDed onto what is
                                        // already there.
                                        if (FilterCombination.ToString() == "")
                                        {
                                            FilterCombination.AppendFormat("(({0})", filterIndex.ToString());
                                        }
                                        else
                                        {
                                            FilterCombination.AppendFormat(" AND ({0})", filterIndex.ToString());
                                        }
                                    }
                                }

                                // INRANGE takes the second value as an upper bound; dates and
                                // other types are handled separately.
                                if (OperatorValue == "INRANGE")
                                {
                                    if (IsDateType)
                                    {
                                        if (!string.IsNullOrEmpty(Value) && !string.IsNullOrEmpty(Value2))
                                        {
                                            // Both dates given: a two-bound range from the helper,
                                            // which keeps OperatorValue as INRANGE.
                                            fieldNode.InnerXml += getValueNodesForDateAndTimeBasedOnOperator(OperatorValue, Value, Value2, ref OperatorValue);
                                        }
                                        else if (!string.IsNullOrEmpty(Value) && string.IsNullOrEmpty(Value2))
                                        {
                                            // Only a start date: the range becomes an open-ended
                                            // lower bound. The helper also sets OperatorValue to
                                            // GREATERTHANEQUALTO, so the emitted OPERATOR changes
                                            // too.
                                            fieldNode.InnerXml += getValueNodesForDateAndTimeBasedOnOperator("GREATERTHANEQUALTO", Value, "", ref OperatorValue);
                                        }
                                        else if (string.IsNullOrEmpty(Value) && !string.IsNullOrEmpty(Value2))
                                        {
                                            // Only an end date: Value2 is passed as the helper's
                                            // first date, and the operator becomes
                                            // LESSTHANEQUALTO.
                                            fieldNode.InnerXml += getValueNodesForDateAndTimeBasedOnOperator("LESSTHANEQUALTO", Value2, "", ref OperatorValue);
                                        }
                                        else
                                        {
                                            // A date range with neither bound is dropped.
                                            filterIndex--;
                                            continue;
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(Value) && !string.IsNullOrEmpty(Value2))
                                    {
                                        // A non-date range is written as two VALUE children. The
                                        // second is tagged Order="2" to mark it as the upper
                                        // bound.
                                        columnNode = SearchInputXMLDoc.CreateElement("VALUE");
                                        columnNode.InnerText = Value;
                                        fieldNode.AppendChild(columnNode);
                                        columnNode = SearchInputXMLDoc.CreateElement("VALUE");
                                        ((XmlElement)columnNode).SetAttribute("Order", "2");
                                        columnNode.InnerText = Value2;
                                        fieldNode.AppendChild(columnNode);
                                    }
                                    else
                                    {
                                        // A non-date range needs both bounds; a half-filled one is
                                        // dropped.
                                        filterIndex--;
                                        continue;
                                    }
                                }
                                else if (IsDateType && OperatorValue != "DATEMACRO")
                                {
                                    if (!string.IsNullOrEmpty(Value))
                                    {
                                        // A null second date makes the helper use Value for both
                                        // ends, so single-date operators read only Value.
                                        fieldNode.InnerXml += getValueNodesForDateAndTimeBasedOnOperator(OperatorValue, Value, null, ref OperatorValue);
                                    }
                                    else
                                    {
                                        filterIndex--;
                                        continue;
                                    }
                                }
                                else
                                {
                                    // A currency row can produce two filters. Value becomes an
                                    // extra EQUALTO filter on the same field with FIELDTYPE
                                    // CURRENCY. Value2 becomes this row's value, with FIELDTYPE
                                    // CURRENCY_AMOUNT.
                                    if (string.Equals(Attribute, "CURRENCY", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        if (!string.IsNullOrEmpty(Value2))
                                        {
                                            // At filterIndex 3, with both values present, the
                                            // extra filter gets ID 4. The expression becomes "((3)
                                            // AND (4)" and closes to "((3) AND (4))". The extra
                                            // FILTER is appended to the list before this row's own
                                            // FILTER.
                                            filterIndex++;
                                            XmlNode currencyFilterNode = SearchInputXMLDoc.CreateElement("FILTER");
                                            XmlNode currencyChildNode = SearchInputXMLDoc.CreateElement("FILTERID");
                                            currencyChildNode.InnerText = filterIndex.ToString();
                                            currencyFilterNode.AppendChild(currencyChildNode);
                                            currencyChildNode = SearchInputXMLDoc.CreateElement("FIELDNAME");
                                            currencyChildNode.InnerText = SourceNode;
                                            currencyFilterNode.AppendChild(currencyChildNode);
                                            currencyChildNode = SearchInputXMLDoc.CreateElement("OPERATOR");
                                            currencyChildNode.InnerText = "EQUALTO";
                                            currencyFilterNode.AppendChild(currencyChildNode);
                                            currencyChildNode = SearchInputXMLDoc.CreateElement("FIELDVALUE");
                                            currencyChildNode.InnerText = Value;
                                            currencyFilterNode.AppendChild(currencyChildNode);
                                            currencyChildNode = SearchInputXMLDoc.CreateElement("FIELDTYPE");
                                            currencyChildNode.InnerText = "CURRENCY";
                                            currencyFilterNode.AppendChild(currencyChildNode);
                                            currencyChildNode = SearchInputXMLDoc.CreateElement("ISCASESENSITIVE");
                                            currencyChildNode.InnerText = "false";
                                            currencyFilterNode.AppendChild(currencyChildNode);
                                            currencyChildNode = SearchInputXMLDoc.CreateElement("NAVIGATIONPATH");
                                            currencyChildNode.InnerText = NavigationPath.ToString();
                                            currencyFilterNode.AppendChild(currencyChildNode);
                                            filterListNode.AppendChild(currencyFilterNode);
                                            FilterCombination.AppendFormat(" AND ({0})", filterIndex.ToString());
                                        }
                                        // Appending through InnerXml re-parses the filter's
                                        // existing children together with the new FIELDTYPE
                                        // element.
                                        filterNode.InnerXml = string.Concat(filterNode.InnerXml, " <FIELDTYPE>CURRENCY_AMOUNT</FIELDTYPE>");
                                        // From here, Value is the amount. If no amount was
                                        // entered, Value is empty and the row is dropped by the
                                        // empty check below, and no extra currency filter was
                                        // added either.
                                        Value = fieldNode.InnerText = Value2;
                                    }

                                    // An empty value drops the row, whatever the operator.
                                    if (!string.IsNullOrEmpty(Value))
                                    {
                                        if (!IsNH)
                                        {
                                            fieldNode.InnerText = Value;
                                        }
                                        else
                                        {
                                            // The "$COLON$" marker identifies the newer format and
                                            // chooses the matching split separator.
                                            if (Value.Contains(NHIDValueSeprator[0]))
                                            {
                                                strSeparators = NHValueSeprator;
                                            }
                                            else
                                            {
                                                strSeparators = OldNHValueSeprator;
                                            }

                                            bool IsMultiValueHandled = false;
                                            // Only EQUALTO or NOTEQUALTO on a tree view, radio
                                            // button or checkbox is split into several filters.
                                            // Every other case uses the single-value path below.
                                            if ((OperatorValue == "EQUALTO") || (OperatorValue == "NOTEQUALTO"))
                                            {
                                                if ((UIType.ToUpper() == "TREEVIEW") || (UIType.ToUpper() == "RADIOBUTTON") || (UIType.ToUpper() == "CHECKBOX"))
                                                {
                                                    //Changed the operator to be used in conditional case,
                                                    // so that the whole code block does not have to be changed.
                                                    if (UIType.ToUpper() != "RADIOBUTTON")
                                                    {
                                                        if (OperatorValue == "EQUALTO")
                                                        {
                                                            OperatorValue = "LIKE";
                                                        }
                                                        else if (OperatorValue == "NOTEQUALTO")
                                                        {
                                                            OperatorValue = "NOTLIKE";
                                                        }
                                                    }

                                                    // RemoveEmptyEntries drops blank pieces, so
                                                    // "A$AL$$AL$B" yields two values, not three.
                                                    strVals = Value.Split(strSeparators, StringSplitOptions.RemoveEmptyEntries);
                                                    if (strVals.Length >= 1)
                                                    {
                                                        // The first piece stays in this row's FIELDVALUE.
                                                        // GetNamedHierarchyFieldValue rewrites it in place.
                                                        Value = strVals[0];
                                                        GetNamedHierarchyFieldValue(ref Value);
                                                        if (UIType.ToUpper() != "RADIOBUTTON")
                                                        {
                                                            // Radio buttons skip this second rewrite; tree views
                                                            // and checkboxes pass the value through it as well.
                                                            ConvertSeparatorToDelimiterSeparator(Value, strSeparators[0], ref Value, ref strRelationalVals, false);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // With no pieces left after the split, the row keeps
                                                        // an empty FIELDVALUE but is still emitted.
                                                        Value = "";
                                                    }

                                                    fieldNode.InnerText = Value;
                                                    // Each further piece becomes its own FILTER with the
                                                    // next ID. Positive operators join with OR and
                                                    // negative ones with AND. For checkbox EQUALTO with
                                                    // "A$AL$B$AL$C" at index 2, the result is LIKE
                                                    // filters 2, 3 and 4, combined as "((2) OR (3) OR
                                                    // (4))".
                                                    for (int j = 1; j < strVals.Length; j++)
                                                    {
                                                        Value = strVals[j];
                                                        filterIndex++;
                                                        if (OperatorValue == "NOTLIKE" || OperatorValue == "NOTEQUALTO")
                                                        {
                                                            FilterCombination.AppendFormat(" AND ({0})", filterIndex.ToString());
                                                        }
                                                        else
                                                        {
                                                            FilterCombination.AppendFormat(" OR ({0})", filterIndex.ToString());
                                                        }
                                                        GetNamedHierarchyFieldValue(ref Value);
                                                        if (UIType.ToUpper() != "RADIOBUTTON")
                                                        {
                                                            ConvertSeparatorToDelimiterSeparator(Value, strSeparators[0], ref Value, ref strRelationalVals, false);
                                                        }
                                                        // Each extra FILTER is a copy of this row's field,
                                                        // operator and navigation path with only the value
                                                        // changed. It is appended ahead of the row's own
                                                        // FILTER.
                                                        nameHierarchyNode = SearchInputXMLDoc.CreateElement("FILTER");
                                                        nameHierarchyFilterIDNode = SearchInputXMLDoc.CreateElement("FILTERID");
                                                        nameHierarchyFilterIDNode.InnerText = filterIndex.ToString();
                                                        nameHierarchyNode.AppendChild(nameHierarchyFilterIDNode);
                                                        nameHierarchyFieldNode = SearchInputXMLDoc.CreateElement("FIELDNAME");
                                                        nameHierarchyFieldNode.InnerText = SourceNode;
                                                        nameHierarchyNode.AppendChild(nameHierarchyFieldNode);
                                                        nameHierarchyFieldNode = SearchInputXMLDoc.CreateElement("OPERATOR");
                                                        nameHierarchyFieldNode.InnerText = OperatorValue;
                                                        nameHierarchyNode.AppendChild(nameHierarchyFieldNode);
                                                        nameHierarchyFieldNode = SearchInputXMLDoc.CreateElement("FIELDVALUE");
                                                        nameHierarchyFieldNode.InnerText = Value;
                                                        nameHierarchyNode.AppendChild(nameHierarchyFieldNode);
                                                        nameHierarchyFieldNode = SearchInputXMLDoc.CreateElement("ISCASESENSITIVE");
                                                        nameHierarchyFieldNode.InnerText = "false";
                                                        nameHierarchyNode.AppendChild(nameHierarchyFieldNode);
                                                        nameHierarchyFieldNode = SearchInputXMLDoc.CreateElement("NAVIGATIONPATH");
                                                        nameHierarchyFieldNode.InnerText = NavigationPath.ToString();
                                                        nameHierarchyNode.AppendChild(nameHierarchyFieldNode);
                                                        filterListNode.AppendChild(nameHierarchyNode);
                                                    }
                                                    IsMultiValueHandled = true;
                                                }
                                            }
                                            // The single-value path. Named-hierarchy values are
                                            // rewritten only for EQUALTO and NOTEQUALTO; other
                                            // operators send the raw value.
                                            if (!IsMultiValueHandled)
                                            {
                                                if ((OperatorValue == "EQUALTO") || (OperatorValue == "NOTEQUALTO"))
                                                {
                                                    GetNamedHierarchyFieldValue(ref Value);
                                                }
                                                fieldNode.InnerText = Value;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Nothing entered for this row, so it produces no filter.
                                        filterIndex--;
                                        continue;
                                    }
                                }

                                // Closes the "((" opened when this row's first ID was recorded.
                                // "((2) OR (3)" becomes "((2) OR (3))".
                                if (FilterCombination.Length != 0)
                                {
                                    FilterCombination.Append(")");
                                }
                                // Written only now, so any rewrite made above (INRANGE,
                                // GREATERTHANEQUALTO, LIKE, NOTLIKE) is what gets sent.
                                operatorNode.InnerText = OperatorValue;
                                filterNode.AppendChild(operatorNode);
                                filterNode.AppendChild(fieldNode);
                                fieldNode = SearchInputXMLDoc.CreateElement("ISCASESENSITIVE");
                                fieldNode.InnerText = "false";
                                filterNode.AppendChild(fieldNode);
                                fieldNode = SearchInputXMLDoc.CreateElement("NAVIGATIONPATH");
                                fieldNode.InnerText = NavigationPath.ToString();
                                filterNode.AppendChild(fieldNode);
                                // The row's FILTER is appended after any extra currency or
                                // named-hierarchy filters it produced.
                                filterListNode.AppendChild(filterNode);

                                // A relationship's default filters are added once per entity, the
                                // first time a row uses it; SourceCollection records the
                                // relationships already handled.
                                if (!SourceCollection.Contains(Relationship))
                                {
                                    SourceCollection.Add(Relationship);
                                    XPath.Remove(0, XPath.Length);
                                    // For relationship "Rel" this finds the element whose text is
                                    // exactly 'Rel'. The default filter list sits on that
                                    // element's parent.
                                    XPath.AppendFormat("//RELATIONSHIPNAME[text()='{0}']", Relationship);
                                    columnNode = SourceConfigRootNode.SelectSingleNode(XPath.ToString());
                                    if (columnNode != null)
                                    {
                                        columnNode = columnNode.ParentNode;
                                        defaultFilterNodes = columnNode.SelectNodes("DEFAULTFILTERLIST/FILTER");
                                        foreach (XmlNode defaultFilterNode in defaultFilterNodes)
                                        {
                                            NoOfDefaultFilters++;
                                            filterIndex++;
                                            defaultFilterIDNode = defaultFilterNode.SelectSingleNode("FILTERID");
                                            if (defaultFilterIDNode != null)
                                            {
                                                // The new number is written into the FILTERID inside
                                                // SourceConfigRootNode itself. The OuterXml copy
                                                // below then carries the renumbered ID, and the
                                                // shared configuration node keeps it until the next
                                                // renumbering.
                                                defaultFilterIDNode.InnerXml = filterIndex.ToString();
                                            }
                                            // Default filters are always ANDed, through their own
                                            // builder, and are never placed inside a row's OR
                                            // group.
                                            DefaultFilterCombination.AppendFormat(" AND ({0})", filterIndex.ToString());
                                            // Appending through InnerXml re-parses the whole
                                            // filter list each time a default filter is copied in.
                                            filterListNode.InnerXml += defaultFilterNode.OuterXml;
                                        }
                                    }
                                }

                                // Rows are grouped by source relationship and field, for example
                                // "Rel_NAME". Rows with the same key are ORed together. Two such
                                // rows with "((1))" and "((2))" become "((((1))) OR (((2))))".
                                filterGroupKey = string.Concat(node.SelectSingleNode("Column[@Name='Source']").Attributes.GetNamedItem("SelectedValue").Value, "_", node.SelectSingleNode("Column[@Name='Attribute']").Attributes.GetNamedItem("SelectedValue").Value);
                                if (htFilterGroupPerEntity.ContainsKey(filterGroupKey))
                                {
                                    FilterGroupPerEntity = string.Concat("((", htFilterGroupPerEntity[filterGroupKey], ") OR (", FilterCombination.ToString(), "))");
                                    htFilterGroupPerEntity[filterGroupKey] = FilterGroupPerEntity;
                                }
                                else
                                {
                                    htFilterGroupPerEntity.Add(filterGroupKey, FilterCombination.ToString());
                                }
                                // Cleared so the next row builds its own expression rather than
                                // extending this one.
                                FilterCombination.Length = 0;
                            }
                            // The entity's own default filters are added after all rows, unless a
                            // row already used the entity name as its relationship.
                            if (!SourceCollection.Contains(TargetCollection[i]))
                            {
                                SourceCollection.Add(TargetCollection[i]);
                                XPath.Remove(0, XPath.Length);
                                XPath.AppendFormat("//RELATIONSHIPNAME[text()='{0}']", TargetCollection[i]);
                                columnNode = SourceConfigRootNode.SelectSingleNode(XPath.ToString());
                                if (columnNode != null)
                                {
                                    columnNode = columnNode.ParentNode;
                                    defaultFilterNodes = columnNode.SelectNodes("DEFAULTFILTERLIST/FILTER");
                                    foreach (XmlNode node in defaultFilterNodes)
                                    {
                                        NoOfDefaultFilters++;
                                        filterIndex++;
                                        defaultFilterIDNode = node.SelectSingleNode("FILTERID");
                                        if (defaultFilterIDNode != null)
                                        {
                                            defaultFilterIDNode.InnerXml = filterIndex.ToString();
                                        }
                                        DefaultFilterCombination.AppendFormat(" AND ({0})", filterIndex.ToString());
                                        filterListNode.InnerXml += node.OuterXml;
                                    }
                                }
                            }
                            // The SEARCH element is emitted only when at least one user filter
                            // survived. A list holding only default filters is left out.
                            if (filterListNode.SelectNodes("FILTER").Count > NoOfDefaultFilters)
                            {
                                // Hashtable enumeration does not follow insertion order, so groups
                                // can appear in any order. Because they are joined with AND, the
                                // order does not change the meaning.
                                foreach (DictionaryEntry filterGroup in htFilterGroupPerEntity)
                                {
                                    if (strFilterGroupPerEntity != "")
                                    {
                                        strFilterGroupPerEntity = string.Concat(strFilterGroupPerEntity, " AND ", filterGroup.Value);
                                    }
                                    else
                                    {
                                        strFilterGroupPerEntity = string.Concat(strFilterGroupPerEntity, filterGroup.Value);
                                    }
                                }
                                filterCombinationnode = SearchInputXMLDoc.CreateElement("FILTERCOMBINATION");
                                // Groups "((1))" and "((2))", with default filter 3, give "((1))
                                // AND ((2)) AND (3)". The default builder already begins with "
                                // AND ", so nothing more is needed between the two parts.
                                filterCombinationnode.InnerXml = string.Concat(strFilterGroupPerEntity, DefaultFilterCombination.ToString());
                                filterListNode.AppendChild(filterCombinationnode);

                                searchInputNode.AppendChild(filterListNode);
                                // The fields requested for each match are an ID (DIGITALASSETID
                                // for DIGITALASSET, COLLECTIONID for any other target) and the
                                // sort column chosen earlier.
                                fieldCollectionNode = SearchInputXMLDoc.CreateElement("FIELDCOLLECTION");
                                entityFieldsNode = SearchInputXMLDoc.CreateElement("TARGETENTITYFIELDS");
                                fieldNode = SearchInputXMLDoc.CreateElement("FIELD");
                                if (TargetCollection[i] == "DIGITALASSET")
                                {
                                    fieldNode.InnerText = "DIGITALASSETID";
                                }
                                else
                                {
                                    fieldNode.InnerText = "COLLECTIONID";
                                }
                                entityFieldsNode.AppendChild(fieldNode);
                                fieldNode = SearchInputXMLDoc.CreateElement("FIELD");
                                fieldNode.InnerText = SortColumn;
                                entityFieldsNode.AppendChild(fieldNode);

                                fieldCollectionNode.AppendChild(entityFieldsNode);
                                relationalFieldsNode = SearchInputXMLDoc.CreateElement("RELATEDENTITYFIELDS");
                                // Related SECTIONID values are requested through the entity's
                                // section relationship, with ApplyFilter set to Yes.
                                if (TargetCollection[i] == "DIGITALASSET")
                                {
                                    ((XmlElement)relationalFieldsNode).SetAttribute("NavigationPath", "DIGITALASSET.SECTION_DIGITALASSET");
                                }
                                else
                                {
                                    ((XmlElement)relationalFieldsNode).SetAttribute("NavigationPath", "COLLECTION.SECTION_COLLECTION");
                                }
                                ((XmlElement)relationalFieldsNode).SetAttribute("ApplyFilter", "Yes");
                                fieldNode = SearchInputXMLDoc.CreateElement("FIELD");
                                fieldNode.InnerText = "SECTIONID";
                                relationalFieldsNode.AppendChild(fieldNode);
                                fieldCollectionNode.AppendChild(relationalFieldsNode);
                                searchInputNode.AppendChild(fieldCollectionNode);
                                // FILTERLIST was appended just above, so this check passes, and
                                // the SEARCH element is added to the collection.
                                if (searchInputNode.SelectSingleNode("FILTERLIST") != null)
                                {
                                    // Filters from the search-filters file for the GetData query
                                    // on this entity are appended to FILTERLIST after the
                                    // FILTERCOMBINATION element. FILTERCOMBINATION is not rebuilt
                                    // to include them.
                                    if ((PreferencesNav != null) && PreferencesNav.SelectSingleNode(string.Concat("/DEFAULTFILTERS/QUERYTYPE[@Name='GetData']/TARGETENTITY[@Name='", TargetCollection[i], "']/FILTERLIST")) != null)
                                    {
                                        searchInputNode.SelectSingleNode("FILTERLIST").InnerXml = string.Concat(searchInputNode.SelectSingleNode("FILTERLIST").InnerXml, PreferencesNav.SelectSingleNode(string.Concat("/DEFAULTFILTERS/QUERYTYPE[@Name='GetData']/TARGETENTITY[@Name='", TargetCollection[i], "']/FILTERLIST")).InnerXml);
                                    }
                                    searchNode.AppendChild(searchInputNode);
                                }
                            }
                        }
                    }
                    // Attached whenever list state exists, even if every entity was skipped and
                    // the collection is empty.
                    rootNode.AppendChild(searchNode);
                }

                // The same tree also stays in the caller's document, which was passed by
                // reference.
                return rootNode.OuterXml;
            }

            catch (Exception ex)
            {
                // On any failure the caller gets the exception message in place of XML, so the
                // return value must be checked before it is parsed.
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds the VALUE nodes for a date search field depending on the operator.
        /// </summary>
        /// <param name="Operator">Operator selected for the field</param>
        /// <param name="Date1">First date</param>
        /// <param name="Date2">Second date, used for a range</param>
        /// <param name="OutOperator">Operator to be used in the search</param>
        /// <returns>The VALUE nodes as xml string</returns>
        private string getValueNodesForDateAndTimeBasedOnOperator(string Operator, string Date1, string Date2, ref string OutOperator)
        {
            // The returned VALUE fragments are appended by the caller to FIELDVALUE through
            // InnerXml. Whole-day dates are turned into boundary timestamps, and the effective
            // operator is reported back through OutOperator.
            DateTime FromDate;
            DateTime ToDate;
            DateTime PreviousDay;
            StringBuilder ValueNodes = null;
            // One day is subtracted to turn an inclusive lower bound on day D into "after D-1
            // 23:59:59".
            TimeSpan OneDay = new TimeSpan(1, 0, 0, 0, 0);
            try
            {
                ValueNodes = new StringBuilder();
                // The callers here always pass a non-empty first date. An empty one would leave
                // FromDate at its default and make the later conversion throw into the catch
                // block.
                FromDate = default(DateTime);
                if (!string.IsNullOrEmpty(Date1))
                {
                    FromDate = Convert.ToDateTime(Date1);
                }
                // With no second date, both ends equal the first date, so single-date operators
                // still pass the midnight check.
                if (string.IsNullOrEmpty(Date2))
                {
                    ToDate = Convert.ToDateTime(Date1);
                }
                else
                {
                    ToDate = Convert.ToDateTime(Date2);
                }
                // Set before the switch, so every operator except EQUALTO comes back unchanged.
                OutOperator = Operator;
                // Midnight on both dates means whole days. Any time part sends the exact
                // timestamps instead, and the operator stays as given.
                if (FromDate.Hour == 0 && FromDate.Minute == 0 && FromDate.Second == 0 && ToDate.Hour == 0 && ToDate.Minute == 0 && ToDate.Second == 0)
                {
                    switch (Operator.ToUpper())
                    {
                        case "EQUALTO":
                            // EQUALTO on day D becomes INRANGE from D-1 23:59:59 to D 23:59:59,
                            // which covers the whole of day D.
                            PreviousDay = FromDate - OneDay;
                            ValueNodes.AppendFormat("<VALUE><DAY>{0}</DAY><MONTH>{1}</MONTH>\r\n                                                <YEAR>{2}</YEAR><HOUR>23</HOUR><MINUTE>59</MINUTE><SECOND>59</SECOND></VALUE>", PreviousDay.Day, PreviousDay.Month, PreviousDay.Year);
                            ValueNodes.AppendFormat("<VALUE Order=\"2\"><DAY>{0}</DAY><MONTH>{1}</MONTH> <YEAR>{2}</YEAR><HOUR>23</HOUR><MINUTE>59</MINUTE><SECOND>59</SECOND></VALUE>", FromDate.Day, FromDate.Month, FromDate.Year);
                            OutOperator = "INRANGE";
                            break;
                        case "LESSTHANEQUALTO":
                            // LESSTHANEQUALTO on day D compares against D 23:59:59, so day D
                            // itself is included.
                            ValueNodes.AppendFormat("<VALUE><DAY>{0}</DAY><MONTH>{1}</MONTH>\r\n                                                <YEAR>{2}</YEAR><HOUR>23</HOUR><MINUTE>59</MINUTE><SECOND>59</SECOND></VALUE>", FromDate.Day, FromDate.Month, FromDate.Year);
                            break;
                        case "LESSTHAN":
                            // LESSTHAN on day D compares against D 00:00:00, so day D is excluded.
                            ValueNodes.AppendFormat("<VALUE><DAY>{0}</DAY><MONTH>{1}</MONTH>\r\n                                                <YEAR>{2}</YEAR><HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND></VALUE>", FromDate.Day, FromDate.Month, FromDate.Year);
                            break;
                        case "GREATERTHANEQUALTO":
                            // GREATERTHANEQUALTO on day D compares against D-1 23:59:59, so day D
                            // is included.
                            PreviousDay = FromDate - OneDay;
                            ValueNodes.AppendFormat("<VALUE><DAY>{0}</DAY><MONTH>{1}</MONTH>\r\n                                                <YEAR>{2}</YEAR><HOUR>23</HOUR><MINUTE>59</MINUTE><SECOND>59</SECOND></VALUE>", PreviousDay.Day, PreviousDay.Month, PreviousDay.Year);
                            break;
                        case "GREATERTHAN":
                            // GREATERTHAN on day D compares against D 23:59:59, so day D is
                            // excluded.
                            ValueNodes.AppendFormat("<VALUE><DAY>{0}</DAY><MONTH>{1}</MONTH>\r\n                                                <YEAR>{2}</YEAR><HOUR>23</HOUR><MINUTE>59</MINUTE><SECOND>59</SECOND></VALUE>", FromDate.Day, FromDate.Month, FromDate.Year);
                            break;
                        case "INRANGE":
                            // INRANGE from D1 to D2 runs from D1-1 23:59:59 to D2 23:59:59, so
                            // both end days are included.
                            PreviousDay = FromDate - OneDay;
                            ValueNodes.AppendFormat("<VALUE><DAY>{0}</DAY><MONTH>{1}</MONTH>\r\n                                                            <YEAR>{2}</YEAR><HOUR>23</HOUR><MINUTE>59</MINUTE><SECOND>59</SECOND></VALUE>", PreviousDay.Day, PreviousDay.Month, PreviousDay.Year);
                            ValueNodes.AppendFormat("<VALUE Order=\"2\"><DAY>{0}</DAY><MONTH>{1}</MONTH> <YEAR>{2}</YEAR><HOUR>23</HOUR><MINUTE>59</MINUTE><SECOND>59</SECOND></VALUE>", ToDate.Day, ToDate.Month, ToDate.Year);
                            break;
                    }
                }
                else
                {
                    // Exact timestamps are sent one VALUE per supplied date, and the operator is
                    // not changed. For example, EQUALTO stays EQUALTO with a single value.
                    if (!string.IsNullOrEmpty(Date1))
                    {
                        FromDate = Convert.ToDateTime(Date1);
                        ValueNodes.AppendFormat("<VALUE><DAY>{0}</DAY><MONTH>{1}</MONTH>\r\n                                                <YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></VALUE>",
                            FromDate.Day, FromDate.Month, FromDate.Year, FromDate.Hour, FromDate.Minute, FromDate.Second);
                    }
                    if (!string.IsNullOrEmpty(Date2))
                    {
                        ToDate = Convert.ToDateTime(Date2);
                        ValueNodes.AppendFormat("<VALUE><DAY>{0}</DAY><MONTH>{1}</MONTH>\r\n                                                <YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></VALUE>",
                            ToDate.Day, ToDate.Month, ToDate.Year, ToDate.Hour, ToDate.Minute, ToDate.Second);
                    }
                }
            }
            catch (Exception)
            {
            }
            // If a date fails to parse, whatever was built before the failure is returned, usually
            // an empty string, so the caller appends no VALUE nodes.
            return ValueNodes.ToString();
        }

        /// <summary>
        /// Method returns the List Xml. Retrieves the list from the state object; when there is no state, the list xml is generated without data. 
        /// </summary>
        /// <returns>string</returns>
        public string GetListXML()
        {
            string listXML = null;

            try
            {
                // Reads the stored list as a string under the current ListType key.
                AdvSearchStateObject.GetStateData(m_ListType, out listXML);
                // Null, empty or whitespace-only state is treated as no state at all.
                if (listXML == null || listXML.Trim().Length == 0)
                {
                    // The generated list is returned directly; this method does not store it back
                    // into state.
                    listXML = GenerateListXMLWithoutData(true);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return listXML;
        }
    }
}
