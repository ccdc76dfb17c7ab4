/*
 * Turns a search configuration node into a search request written into SearchInputDoc.
 * PrepareSearchInputXml writes the INPUTXML root with the session attributes, then a single SEARCH
 * holding the target, an optional sort, a FILTERLIST and a FIELDCOLLECTION. Filters from the
 * configuration and from the optional per-call FilterNode are both flattened by AppendFilters.
 * GetNavigationPath turns each TargetObject into a path, and AppendElement creates every child in
 * its parent's document. SearchInputDoc must have no root element on entry, because INPUTXML is
 * appended as the document element and a second root makes AppendChild throw.
 */
using System;
using System.Xml;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    // PrepareSearchInputXml, called by part 004 (DAM sections and advanced search).
    public partial class SearchConfiguration
    {
        /// <summary>
        /// Builds the navigation-path search (see WelbezaSearch.DoSearch) of a search configuration into
        /// SearchInputDoc: &lt;INPUTXML&gt;&lt;SESSIONINFO/&gt;&lt;SEARCHCOLLECTION&gt;&lt;SEARCH&gt;...&lt;/SEARCH&gt;&lt;/SEARCHCOLLECTION&gt;&lt;/INPUTXML&gt;.
        /// The configuration holds
        ///   SearchTarget[@ObjectName, @SortColumn, @SortOrder]/SearchFilters/TargetObject[@ObjectName, @RelationshipName]
        ///     /Filter[@Name, @Operator]/FilterValueList/FilterValue   (one FILTER per value; the path is
        ///     ObjectName[.RelationshipName]; without @Operator a value with commas is an IN list, else EQUALTO)
        ///   SearchFields/TargetObject[@ObjectName, @RelationshipName]/Column[@Name]   (the fields to return)
        /// FilterNode, when given, holds more TargetObject/Filter entries of the same shape for this call.
        /// </summary>
        public void PrepareSearchInputXml(XmlNode ConfigurationNode, XmlNode FilterNode, XmlDocument SearchInputDoc)
        {
            XmlElement SearchTarget = (XmlElement)ConfigurationNode.SelectSingleNode("SearchTarget");
            // A configuration without SearchTarget is rejected before anything is written, so
            // SearchInputDoc stays empty.
            if (SearchTarget == null)
            {
                throw new ArgumentException("The search configuration has no SearchTarget.");
            }
            // A missing ObjectName gives an empty string, which then becomes both the TARGETOBJECT
            // text and the base of every navigation path.
            string TargetName = SearchTarget.GetAttribute("ObjectName");

            XmlElement Input = SearchInputDoc.CreateElement("INPUTXML");
            SearchInputDoc.AppendChild(Input);
            XmlElement SessionInfo = SearchInputDoc.CreateElement("SESSIONINFO");
            SessionInfo.SetAttribute("TenantName", TenantName);
            SessionInfo.SetAttribute("Language", CurrentLanguage);
            SessionInfo.SetAttribute("UserID", UserID);
            SessionInfo.SetAttribute("SessionID", SessionID);
            Input.AppendChild(SessionInfo);
            XmlElement Search = AppendElement(AppendElement(Input, "SEARCHCOLLECTION", null), "SEARCH", null);
            AppendElement(Search, "TARGETOBJECT", TargetName);
            AppendElement(Search, "TARGETOBJECTTYPE", "ENTITY");
            // Sorting is emitted only when SortColumn is non-empty, and SortOrder then defaults to
            // ASC; a SortOrder without a SortColumn is ignored.
            if (SearchTarget.GetAttribute("SortColumn").Length > 0)
            {
                AppendElement(Search, "SORTCOLUMN", SearchTarget.GetAttribute("SortColumn"));
                AppendElement(Search, "SORTORDER", SearchTarget.GetAttribute("SortOrder").Length > 0 ? SearchTarget.GetAttribute("SortOrder") : "ASC");
            }

            XmlElement FilterList = AppendElement(Search, "FILTERLIST", null);
            // Configured filters are written before the per-call ones, so FILTER elements follow
            // that order.
            AppendFilters(FilterList, TargetName, SearchTarget.SelectNodes("SearchFilters/TargetObject"));
            if (FilterNode != null)
            {
                // descendant-or-self lets FilterNode be a TargetObject itself or any element
                // containing TargetObjects at any depth.
                AppendFilters(FilterList, TargetName, FilterNode.SelectNodes("descendant-or-self::TargetObject"));
            }

            XmlElement FieldCollection = AppendElement(Search, "FIELDCOLLECTION", null);
            foreach (XmlElement FieldObject in ConfigurationNode.SelectNodes("SearchFields/TargetObject"))
            {
                string Path = GetNavigationPath(TargetName, FieldObject);
                // Each TargetObject gets its own element even when two share a path; for example,
                // target USER with RelationshipName Roles yields RELATEDENTITYFIELDS with
                // NavigationPath "USER.Roles", while no RelationshipName yields
                // TARGETENTITYFIELDS.
                XmlElement Fields = Path == TargetName ? AppendElement(FieldCollection, "TARGETENTITYFIELDS", null) : AppendElement(FieldCollection, "RELATEDENTITYFIELDS", null);
                if (Path != TargetName)
                {
                    Fields.SetAttribute("NavigationPath", Path);
                }
                foreach (XmlElement Column in FieldObject.SelectNodes("Column"))
                {
                    // A Column without a Name attribute still adds a FIELD, with empty text.
                    AppendElement(Fields, "FIELD", Column.GetAttribute("Name"));
                }
            }
        }

        /// <summary>
        /// Emits one FILTER per FilterValue, so a Filter with no values adds nothing and a Filter
        /// with three values adds three.
        /// </summary>
        private static void AppendFilters(XmlElement FilterList, string TargetName, XmlNodeList FilterObjects)
        {
            foreach (XmlElement FilterObject in FilterObjects)
            {
                string Path = GetNavigationPath(TargetName, FilterObject);
                foreach (XmlElement Filter in FilterObject.SelectNodes("Filter"))
                {
                    foreach (XmlNode Value in Filter.SelectNodes("FilterValueList/FilterValue"))
                    {
                        string Operator = Filter.GetAttribute("Operator");
                        // An explicit Operator is used as-is for every value; otherwise "A,B"
                        // becomes IN and "A" becomes EQUALTO, and the value text is passed on
                        // unchanged in both cases.
                        if (Operator.Length == 0)
                        {
                            Operator = Value.InnerText.IndexOf(',') >= 0 ? "IN" : "EQUALTO";
                        }
                        XmlElement Item = AppendElement(FilterList, "FILTER", null);
                        AppendElement(Item, "FIELDNAME", Filter.GetAttribute("Name"));
                        AppendElement(Item, "OPERATOR", Operator);
                        AppendElement(Item, "FIELDVALUE", Value.InnerText);
                        // Every filter is sent as case-insensitive; the configuration has no way
                        // to change this.
                        AppendElement(Item, "ISCASESENSITIVE", "false");
                        AppendElement(Item, "NAVIGATIONPATH", Path);
                    }
                }
            }
        }

        private static string GetNavigationPath(string TargetName, XmlElement TargetObject)
        {
            string Relationship = TargetObject.GetAttribute("RelationshipName");
            // For example, TargetName USER and RelationshipName Roles give "USER.Roles", and an
            // empty RelationshipName gives just "USER".
            return Relationship.Length == 0 ? TargetName : TargetName + "." + Relationship;
        }

        private static XmlElement AppendElement(XmlElement Parent, string Name, string Text)
        {
            // Creating the element through Parent.OwnerDocument keeps every node in the document
            // it is appended to. A null Text leaves the element without content.
            XmlElement Element = Parent.OwnerDocument.CreateElement(Name);
            if (Text != null)
            {
                Element.InnerText = Text;
            }
            Parent.AppendChild(Element);
            return Element;
        }
    }
}
