// The search engine over the entity store (EntityStore.cs describes the files). It evaluates the program's
// SEARCH XML:
//   <SEARCH><TARGETOBJECT>T</TARGETOBJECT><MAXRESULTSIZE>n</MAXRESULTSIZE><SESSIONINFO TenantName=.../>
//     <TARGETENTITY>
//       <SELECTLIST><EXPRESSION><FIELDNAME/><ALIAS/></EXPRESSION>...</SELECTLIST>   (none: every field)
//       <FILTERLIST><FILTER><FILTERID/><EXPRESSION/><OPERATOR/><EXPRESSIONVALUE/><ISCASESENSITIVE/>
//                   [<RELATIONSHIPNAME/>]</FILTER>... [<FILTERCOMBINATION>((1)AND((2)OR(3)))</FILTERCOMBINATION>]</FILTERLIST>
//       <SORTLIST><SORTEXPRESSION><SORTSEQUENCE/><SORTORDER>ASC|DESC</SORTORDER><COLUMNNAME/></SORTEXPRESSION></SORTLIST>
//       <RELATIONSHIP NAME='R' [HIERARCHY='BOTTOMUP']> (SELECTLIST, FILTERLIST, SORTLIST, RELATIONSHIP again) </RELATIONSHIP>
//     </TARGETENTITY></SEARCH>
// and answers <TCOLLECTION><T><ALIAS>value</ALIAS>...<R><RELATEDTYPE>...</RELATEDTYPE></R></T></TCOLLECTION>.
// Rules: a FILTER with RELATIONSHIPNAME holds when some related record satisfies it; a FILTER without OPERATOR,
// or a FILTERID that the combination names but the list lacks, sets no condition; without FILTERCOMBINATION all
// filters must hold. A missing field compares as empty text. Values compare as dates when both sides carry
// DAY/MONTH/YEAR, as numbers when both are numbers, else as text (case-blind unless ISCASESENSITIVE is True).
// A RELATIONSHIP's own FILTERLIST picks which related records are shown; the parent stays. HIERARCHY='BOTTOMUP'
// follows the relationship backwards (to the records that hold it, and to those that the record's own PARENTID='TRUE'
// links name), and so does a relationship that RELATIONSHIPS.xml declares with the record's type as OBJECT.
// Fields that are not there are left out; a record always brings its key <TYPE>ID.
// A selected file field comes back in the FILESYSTEM of the result record (WelbezaSearch.FileFields.cs).
// A SEARCH with CARTID='c' (DamFacadeBase.SetCartIDAttribute) leaves out the records that cart c links.
// AUTHORIZATIONREQUIRED and PRIVILEGENAME are not checked: the store holds no access rights.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace Welbeza.Services.Engines
{
    public partial class WelbezaSearch
    {
        private ulong m_UserID;
        private string m_Language;
        /// <summary>
        /// When the constructor sets this, it takes precedence over any TenantName in the input's
        /// SESSIONINFO.
        /// </summary>
        private string m_TenantName;
        /// <summary>
        /// Replaced at the start of each Search or FindRecords call, so every search reads the
        /// tenant named for that call.
        /// </summary>
        private EntityStore m_Store;
        /// <summary>
        /// Caches store files by entity type for one search, so each type's file is read once and
        /// all lookups in that search share the same XmlDocument. In FindRecords this is the
        /// caller's dictionary.
        /// </summary>
        private Dictionary<string, XmlDocument> m_LoadedTypes;

        /// <summary>
        /// No tenant is preset here, so every input must carry a SESSIONINFO with a TenantName, or
        /// the search fails.
        /// </summary>
        public WelbezaSearch()
        {
        }

        public WelbezaSearch(ulong UserID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        // Returns null on success with the result in OutputXML, else the error XML.
        public string GetHierarchialData(string InputXML, ref string OutputXML)
        {
            XmlDocument inputDoc;
            try
            {
                inputDoc = new XmlDocument();
                inputDoc.LoadXml(InputXML);
                // Takes either a bare SEARCH root or any wrapper. With a wrapper, only the first
                // SEARCH in document order is run.
                XmlElement search = inputDoc.DocumentElement.Name == "SEARCH"
                    ? inputDoc.DocumentElement : (XmlElement)inputDoc.DocumentElement.SelectSingleNode("descendant::SEARCH");
                if (search == null)
                {
                    return PrepareErrorXML("SEARCH_INPUTINVALID", "The input holds no SEARCH.");
                }
                // Tenant resolution can throw, and so can store or operator errors. The catch
                // below turns each of them into SEARCH_FAILED and leaves OutputXML as the caller
                // passed it.
                OutputXML = Search(search, GetTenantName(inputDoc)).OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("SEARCH_FAILED", ex.Message);
            }
        }

        // Runs every SEARCH of a SEARCHCOLLECTION; OutputXML gets <SEARCHOUTPUTXML> holding each result collection.
        public string GetHierarchialDataEx(string InputXML, ref string OutputXML)
        {
            return SearchEach(InputXML, false, ref OutputXML);
        }

        // The navigation-path search form: <INPUTXML><SESSIONINFO/><SEARCHCOLLECTION><SEARCH><TARGETOBJECT/>
        // [<SORTCOLUMN/><SORTORDER/>]<FILTERLIST><FILTER><FIELDNAME/><OPERATOR/><FIELDVALUE/><ISCASESENSITIVE/>
        // <NAVIGATIONPATH>T[.RELATIONSHIP...]</NAVIGATIONPATH></FILTER>...</FILTERLIST><FIELDCOLLECTION>
        // <TARGETENTITYFIELDS><FIELD/>...</TARGETENTITYFIELDS><RELATEDENTITYFIELDS NavigationPath='T.R[.R2]'>
        // <FIELD/>...</RELATEDENTITYFIELDS></FIELDCOLLECTION></SEARCH></SEARCHCOLLECTION></INPUTXML>.
        // Filters on the same field and path hold when any of them holds; different ones must all hold.
        // OutputXML gets <SEARCHOUTPUTXML> holding each result collection.
        public string DoSearch(string InputXML, ref string OutputXML)
        {
            return SearchEach(InputXML, true, ref OutputXML);
        }

        /// <summary>
        /// Both multi-search entry points share this loop. NavigationForm chooses whether each
        /// SEARCH is first rewritten from the navigation-path form into the form that Search reads.
        /// </summary>
        private string SearchEach(string InputXML, bool NavigationForm, ref string OutputXML)
        {
            XmlDocument inputDoc;
            StringBuilder output = new StringBuilder("<SEARCHOUTPUTXML>");
            try
            {
                inputDoc = new XmlDocument();
                inputDoc.LoadXml(InputXML);
                // The tenant is resolved once from the whole input and used for every SEARCH in
                // it.
                string tenantName = GetTenantName(inputDoc);
                // descendant-or-self finds SEARCH elements at any depth, including a root SEARCH,
                // and results are appended in document order. One failing search aborts the whole
                // call, so OutputXML is either complete or left untouched.
                foreach (XmlElement search in inputDoc.SelectNodes("descendant-or-self::SEARCH"))
                {
                    output.Append(Search(NavigationForm ? TranslateNavigationSearch(search) : search, tenantName).OuterXml);
                }
                OutputXML = output.Append("</SEARCHOUTPUTXML>").ToString();
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("SEARCH_FAILED", ex.Message);
            }
        }

        private string GetTenantName(XmlDocument InputDoc)
        {
            if (!string.IsNullOrEmpty(m_TenantName))
            {
                return m_TenantName;
            }
            // The first SESSIONINFO in the document with a TenantName attribute is used; an empty
            // attribute counts as no tenant.
            XmlElement sessionInfo = (XmlElement)InputDoc.SelectSingleNode("//SESSIONINFO[@TenantName]");
            if (sessionInfo == null || sessionInfo.GetAttribute("TenantName").Length == 0)
            {
                throw new ArgumentException("The search names no tenant.");
            }
            return sessionInfo.GetAttribute("TenantName");
        }

        private XmlElement TranslateNavigationSearch(XmlElement NavigationSearch)
        {
            // The translated SEARCH is built in a new document, and its root element is returned,
            // so the input document is never changed.
            XmlDocument doc = new XmlDocument();
            XmlElement search = doc.CreateElement("SEARCH");
            XmlElement targetEntity = doc.CreateElement("TARGETENTITY");
            XmlElement selectList = doc.CreateElement("SELECTLIST");
            XmlElement filterList = doc.CreateElement("FILTERLIST");
            // Filters are grouped by navigation path plus field name, in first-seen order. Each
            // group becomes an OR of its filters, and the groups are joined by AND.
            Dictionary<string, List<int>> filterGroups = new Dictionary<string, List<int>>();
            List<string> groupOrder = new List<string>();
            int filterID = 0;

            doc.AppendChild(search);
            AppendTextElement(search, "TARGETOBJECT", GetText(NavigationSearch, "TARGETOBJECT"));
            search.AppendChild(targetEntity);
            targetEntity.AppendChild(selectList);
            targetEntity.AppendChild(filterList);

            // With no TARGETENTITYFIELDS the SELECTLIST stays empty, and AppendRecord reads an
            // empty list as every field.
            foreach (XmlNode field in NavigationSearch.SelectNodes("FIELDCOLLECTION/TARGETENTITYFIELDS/FIELD"))
            {
                XmlElement expression = doc.CreateElement("EXPRESSION");
                AppendTextElement(expression, "FIELDNAME", field.InnerText.Trim());
                selectList.AppendChild(expression);
            }
            foreach (XmlElement filter in NavigationSearch.SelectNodes("FILTERLIST/FILTER"))
            {
                string path = GetText(filter, "NAVIGATIONPATH") ?? "";
                string fieldName = GetText(filter, "FIELDNAME");
                XmlElement translated = doc.CreateElement("FILTER");
                XmlElement value = doc.CreateElement("EXPRESSIONVALUE");
                XmlNode fieldValue = filter.SelectSingleNode("FIELDVALUE");
                // Filters are numbered 1, 2, 3 in input order so that the generated
                // FILTERCOMBINATION can name them.
                filterID++;
                AppendTextElement(translated, "FILTERID", filterID.ToString());
                AppendTextElement(translated, "EXPRESSION", fieldName);
                AppendTextElement(translated, "OPERATOR", GetText(filter, "OPERATOR"));
                // FIELDVALUE's inner XML is copied whole, so VALUE lists or YEAR/MONTH/DAY parts
                // reach Compare unchanged.
                value.InnerXml = fieldValue == null ? "" : fieldValue.InnerXml;
                translated.AppendChild(value);
                AppendTextElement(translated, "ISCASESENSITIVE", GetText(filter, "ISCASESENSITIVE") ?? "False");
                // The part before the first dot names the target object and is dropped:
                // 'T.ADDRESS.CITY' gives RELATIONSHIPNAME 'ADDRESS.CITY', which MatchesFilter
                // walks step by step. A path with no dot filters the target record itself.
                if (path.IndexOf('.') > 0)
                {
                    AppendTextElement(translated, "RELATIONSHIPNAME", path.Substring(path.IndexOf('.') + 1));
                }
                filterList.AppendChild(translated);
                // Example: filters 1 and 2 on NAME with path T, and filter 3 on CITY with path
                // T.ADDRESS, form the groups 'T|NAME' = [1, 2] and 'T.ADDRESS|CITY' = [3].
                string groupKey = path + "|" + fieldName;
                if (!filterGroups.ContainsKey(groupKey))
                {
                    filterGroups[groupKey] = new List<int>();
                    groupOrder.Add(groupKey);
                }
                filterGroups[groupKey].Add(filterID);
            }
            if (filterID > 0)
            {
                // For that example the combination reads (((1) OR (2)) AND ((3))).
                AppendTextElement(filterList, "FILTERCOMBINATION", "(" + string.Join(" AND ",
                    groupOrder.Select(g => "(" + string.Join(" OR ", filterGroups[g].Select(id => "(" + id + ")")) + ")")) + ")");
            }
            // This form carries one sort column. It becomes a single SORTEXPRESSION with no
            // SORTSEQUENCE, ascending unless SORTORDER is given.
            if (!string.IsNullOrEmpty(GetText(NavigationSearch, "SORTCOLUMN")))
            {
                XmlElement sortList = doc.CreateElement("SORTLIST");
                XmlElement sortExpression = doc.CreateElement("SORTEXPRESSION");
                AppendTextElement(sortExpression, "SORTORDER", GetText(NavigationSearch, "SORTORDER") ?? "ASC");
                AppendTextElement(sortExpression, "COLUMNNAME", GetText(NavigationSearch, "SORTCOLUMN"));
                sortList.AppendChild(sortExpression);
                targetEntity.AppendChild(sortList);
            }
            foreach (XmlElement related in NavigationSearch.SelectNodes("FIELDCOLLECTION/RELATEDENTITYFIELDS"))
            {
                // The first segment names the target itself, so nesting starts at index 1:
                // 'T.R.R2' yields RELATIONSHIP R holding RELATIONSHIP R2.
                string[] path = related.GetAttribute("NavigationPath").Split('.');
                XmlElement parent = targetEntity;
                for (int i = 1; i < path.Length; i++)
                {
                    XmlElement relationship = null;
                    // An existing RELATIONSHIP with the same NAME under this parent is reused.
                    // Paths that share a prefix, such as T.R and T.R.R2, therefore nest under one
                    // element instead of becoming siblings.
                    foreach (XmlElement existing in parent.SelectNodes("RELATIONSHIP"))
                    {
                        if (existing.GetAttribute("NAME") == path[i])
                        {
                            relationship = existing;
                        }
                    }
                    if (relationship == null)
                    {
                        relationship = doc.CreateElement("RELATIONSHIP");
                        relationship.SetAttribute("NAME", path[i]);
                        parent.AppendChild(relationship);
                    }
                    parent = relationship;
                }
                foreach (XmlNode field in related.SelectNodes("FIELD"))
                {
                    XmlElement expression = doc.CreateElement("EXPRESSION");
                    AppendTextElement(expression, "FIELDNAME", field.InnerText.Trim());
                    // Fields go into the SELECTLIST of the innermost relationship on the path,
                    // which is created on first use.
                    XmlElement relatedSelectList = (XmlElement)parent.SelectSingleNode("SELECTLIST");
                    if (relatedSelectList == null)
                    {
                        relatedSelectList = doc.CreateElement("SELECTLIST");
                        parent.AppendChild(relatedSelectList);
                    }
                    relatedSelectList.AppendChild(expression);
                }
            }
            return search;
        }

        private static void AppendTextElement(XmlElement Parent, string Name, string Text)
        {
            XmlElement element = Parent.OwnerDocument.CreateElement(Name);
            // Null text gives an empty element, so an absent source value still produces the
            // element.
            element.InnerText = Text ?? "";
            Parent.AppendChild(element);
        }

        // Evaluates one SEARCH over the tenant's store and gives the <TARGETOBJECTCOLLECTION> document.
        private XmlDocument Search(XmlElement Search, string TenantName)
        {
            XmlElement targetEntity;
            XmlDocument outputDoc;
            XmlElement collection;
            string targetObject;
            int maxResultSize = 0;
            List<XmlElement> records;

            targetObject = GetText(Search, "TARGETOBJECT");
            if (string.IsNullOrEmpty(targetObject))
            {
                throw new ArgumentException("The search names no TARGETOBJECT.");
            }
            // Each search gets a fresh store and cache, so files loaded by an earlier search are
            // never reused.
            m_Store = new EntityStore(TenantName);
            m_LoadedTypes = new Dictionary<string, XmlDocument>();

            // Without TARGETENTITY, the SEARCH element itself is read as the specification.
            targetEntity = (XmlElement)Search.SelectSingleNode("TARGETENTITY") ?? Search;
            // MAXRESULTSIZE on SEARCH takes precedence over one on TARGETENTITY.
            string maxText = GetText(Search, "MAXRESULTSIZE") ?? GetText(targetEntity, "MAXRESULTSIZE");
            if (!string.IsNullOrEmpty(maxText))
            {
                // Text that does not parse leaves maxResultSize at 0, and 0 means no limit.
                int.TryParse(maxText, out maxResultSize);
            }

            // <SEARCH CARTID='c'> leaves out the records that cart c holds (its CART_<TARGETOBJECT> links).
            HashSet<string> inCart = new HashSet<string>();
            // An empty CARTID, or one that names no stored cart, excludes nothing.
            XmlElement cart = Search.GetAttribute("CARTID").Trim().Length == 0 ? null
                : EntityStore.FindRecord(LoadType("CART"), "CART", Search.GetAttribute("CARTID").Trim());
            foreach (XmlNode link in cart == null ? Enumerable.Empty<XmlNode>() : cart.SelectNodes("CART_" + targetObject).Cast<XmlNode>())
            {
                inCart.Add(link.InnerText.Trim());
            }

            records = new List<XmlElement>();
            foreach (XmlElement record in LoadType(targetObject).DocumentElement.SelectNodes(targetObject))
            {
                // Filtering comes before sorting and the limit, so MAXRESULTSIZE counts only
                // records that match and are outside the cart.
                if (MatchesFilterList(record, targetObject, (XmlElement)targetEntity.SelectSingleNode("FILTERLIST"))
                    && !inCart.Contains(GetText(record, targetObject + "ID") ?? ""))
                {
                    records.Add(record);
                }
            }
            records = Sort(records, targetEntity);
            // The limit applies after sorting: with 10 matches and MAXRESULTSIZE 3, the first
            // three in sort order are kept.
            if (maxResultSize > 0 && records.Count > maxResultSize)
            {
                records = records.GetRange(0, maxResultSize);
            }

            outputDoc = new XmlDocument();
            // The root is named after the type, so PERSON gives PERSONCOLLECTION; an empty result
            // is just the empty root.
            collection = outputDoc.CreateElement(targetObject + "COLLECTION");
            outputDoc.AppendChild(collection);
            foreach (XmlElement record in records)
            {
                AppendRecord(collection, record, targetObject, targetEntity);
            }
            return outputDoc;
        }

        // The records of one type that a FILTERLIST selects, read from LoadedTypes (the caller's loaded and
        // changed store files; the types it lacks are loaded into it).
        internal List<XmlElement> FindRecords(string TenantName, string EntityType, Dictionary<string, XmlDocument> LoadedTypes, XmlElement FilterList)
        {
            // Because m_LoadedTypes is the caller's dictionary, types loaded here are added to it,
            // and types already in it are read as the caller holds them, unsaved changes included.
            m_Store = new EntityStore(TenantName);
            m_LoadedTypes = LoadedTypes;
            return LoadType(EntityType).DocumentElement.SelectNodes(EntityType).Cast<XmlElement>()
                .Where(r => MatchesFilterList(r, EntityType, FilterList)).ToList();
        }

        private static string PrepareErrorXML(string ErrorCode, string Message)
        {
            // Both parts are escaped, so an exception message containing '<' or '&' still yields
            // well-formed error XML.
            return "<ERROR><ERRORCODE>" + System.Security.SecurityElement.Escape(ErrorCode) + "</ERRORCODE><MESSAGE>"
                + System.Security.SecurityElement.Escape(Message) + "</MESSAGE></ERROR>";
        }

        private static string GetText(XmlNode Parent, string Name)
        {
            XmlNode node = Parent.SelectSingleNode(Name);
            // Returns null for a missing child and trimmed inner text otherwise. Callers rely on
            // null to tell an absent element from an empty one.
            return node == null ? null : node.InnerText.Trim();
        }

        private XmlDocument LoadType(string EntityType)
        {
            XmlDocument doc;
            if (!m_LoadedTypes.TryGetValue(EntityType, out doc))
            {
                doc = m_Store.Load(EntityType);
                m_LoadedTypes[EntityType] = doc;
            }
            return doc;
        }

        private static bool IsRelation(XmlElement Field)
        {
            // A field whose TYPE attribute is RELATION, in any case, is a link. It is left out of
            // the all-fields copy and reached only through a RELATIONSHIP.
            return string.Equals(Field.GetAttribute("TYPE"), "RELATION", StringComparison.OrdinalIgnoreCase);
        }

        // Writes one record with the selected fields and its nested relationships under Parent.
        private void AppendRecord(XmlElement Parent, XmlElement Record, string EntityType, XmlElement Specification)
        {
            XmlDocument doc = Parent.OwnerDocument;
            XmlElement output = doc.CreateElement(EntityType);
            XmlNodeList expressions = Specification.SelectNodes("SELECTLIST/EXPRESSION");

            if (expressions.Count > 0)
            {
                // A record always comes with its key, named in its SELECTLIST or not.
                if (Record.SelectSingleNode(EntityType + "ID") != null
                    && !expressions.Cast<XmlElement>().Any(e => GetText(e, "FIELDNAME") == EntityType + "ID"))
                {
                    // When the key is not also selected, it goes first in the output record.
                    output.AppendChild(doc.CreateElement(EntityType + "ID")).InnerText = GetText(Record, EntityType + "ID");
                }
                foreach (XmlElement expression in expressions)
                {
                    // Expressions without a FIELDNAME are skipped, and a missing ALIAS falls back
                    // to the field name.
                    string fieldName = GetText(expression, "FIELDNAME");
                    string alias = GetText(expression, "ALIAS");
                    if (string.IsNullOrEmpty(fieldName))
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(alias))
                    {
                        alias = fieldName;
                    }
                    // FIELDNAME is used as an XPath relative to the record. Every match is copied
                    // under the alias, so a repeated field gives repeated elements. Only inner XML
                    // is copied, not the field's attributes.
                    foreach (XmlElement field in Record.SelectNodes(fieldName))
                    {
                        XmlElement value = doc.CreateElement(alias);
                        value.InnerXml = field.InnerXml;
                        output.AppendChild(value);
                    }
                }
                // Selected file fields are added after the plain fields.
                AppendFileFields(output, Record, expressions);
            }
            else
            {
                foreach (XmlNode field in Record.ChildNodes)
                {
                    if (field is XmlElement && !IsRelation((XmlElement)field))
                    {
                        // ImportNode copies the field and its attributes into the output document
                        // and leaves the store document untouched.
                        output.AppendChild(doc.ImportNode(field, true));
                    }
                }
            }

            foreach (XmlElement relationship in Specification.SelectNodes("RELATIONSHIP"))
            {
                string relationshipName = relationship.GetAttribute("NAME").Trim();
                XmlElement relationshipOutput = null;
                // BOTTOMUP is matched without regard to case. Each related record comes back
                // paired with its type name.
                List<KeyValuePair<string, XmlElement>> related = GetRelatedRecords(Record, EntityType, relationshipName, relationship,
                    string.Equals(relationship.GetAttribute("HIERARCHY"), "BOTTOMUP", StringComparison.OrdinalIgnoreCase));
                XmlElement filterList = (XmlElement)relationship.SelectSingleNode("FILTERLIST");
                // The relationship's FILTERLIST is checked against each related record under that
                // record's own type.
                related = related.Where(r => MatchesFilterList(r.Value, r.Key, filterList)).ToList();
                List<XmlElement> sorted = Sort(related.Select(r => r.Value).ToList(), relationship);
                foreach (XmlElement relatedRecord in sorted)
                {
                    // The relationship element is created only for the first related record that
                    // survives, so a relationship with no matches leaves no empty element.
                    if (relationshipOutput == null)
                    {
                        relationshipOutput = doc.CreateElement(relationshipName);
                        output.AppendChild(relationshipOutput);
                    }
                    // The RELATIONSHIP element is passed as the specification, so its SELECTLIST
                    // and nested RELATIONSHIPs shape the related record. The related record's
                    // element name serves as its type.
                    AppendRecord(relationshipOutput, relatedRecord, relatedRecord.Name, relationship);
                }
            }
            Parent.AppendChild(output);
        }

        // The records that Record reaches through the relationship (type name, record).
        private List<KeyValuePair<string, XmlElement>> GetRelatedRecords(XmlElement Record, string EntityType, string RelationshipName,
            XmlElement Specification, bool BottomUp)
        {
            List<KeyValuePair<string, XmlElement>> related = new List<KeyValuePair<string, XmlElement>>();
            if (string.IsNullOrEmpty(RelationshipName))
            {
                return related;
            }
            string declaredFrom = m_Store.GetRelatedType(RelationshipName, true);
            // A declared relationship met from its OBJECT side is followed backwards, as BOTTOMUP.
            if (BottomUp || (declaredFrom != EntityType && m_Store.GetRelatedType(RelationshipName, false) == EntityType))
            {
                // Without a declared holder type, the holders are looked for among records of the
                // record's own type, as in a one-type hierarchy.
                string holderType = declaredFrom ?? EntityType;
                string ownID = GetText(Record, EntityType + "ID");
                // Every record of the holder type is scanned. The break adds a holder only once,
                // even when several of its links name this record.
                foreach (XmlElement holder in LoadType(holderType).DocumentElement.SelectNodes(holderType))
                {
                    foreach (XmlElement link in holder.SelectNodes(RelationshipName + "[not(@PARENTID='TRUE')]"))
                    {
                        if (link.InnerText.Trim() == ownID)
                        {
                            related.Add(new KeyValuePair<string, XmlElement>(holderType, holder));
                            break;
                        }
                    }
                }
                // A link that the record holds itself with PARENTID='TRUE' names its holder.
                string parentType = declaredFrom ?? GuessRelatedType(Specification);
                foreach (XmlElement link in Record.SelectNodes(RelationshipName + "[@PARENTID='TRUE']"))
                {
                    // With no known parent type the link is ignored. A holder already found by the
                    // scan above is not added a second time.
                    XmlElement parent = string.IsNullOrEmpty(parentType) ? null : EntityStore.FindRecord(LoadType(parentType), parentType, link.InnerText.Trim());
                    if (parent != null && !related.Any(r => r.Value == parent))
                    {
                        related.Add(new KeyValuePair<string, XmlElement>(parentType, parent));
                    }
                }
                return related;
            }
            // In the forward direction, each plain link on the record names one related record.
            // Links marked PARENTID='TRUE' are left to the child-side scan below.
            foreach (XmlElement link in Record.SelectNodes(RelationshipName + "[not(@PARENTID='TRUE')]"))
            {
                string relatedID = link.InnerText.Trim();
                // The type comes from the link's OBJECT attribute first, then from the store's
                // declaration, and then is guessed from the specification. A link with no type or
                // an empty ID is skipped.
                string relatedType = link.GetAttribute("OBJECT");
                if (string.IsNullOrEmpty(relatedType))
                {
                    relatedType = m_Store.GetRelatedType(RelationshipName, false) ?? GuessRelatedType(Specification);
                }
                if (string.IsNullOrEmpty(relatedType) || relatedID.Length == 0)
                {
                    continue;
                }
                XmlElement relatedRecord = EntityStore.FindRecord(LoadType(relatedType), relatedType, relatedID);
                if (relatedRecord == null)
                {
                    // The relation names a record that the store does not hold: only its key is known.
                    relatedRecord = LoadType(relatedType).CreateElement(relatedType);
                    // The stub is created by the loaded document but never appended to it, so the
                    // store data stays unchanged.
                    XmlElement key = LoadType(relatedType).CreateElement(relatedType + "ID");
                    key.InnerText = relatedID;
                    relatedRecord.AppendChild(key);
                }
                related.Add(new KeyValuePair<string, XmlElement>(relatedType, relatedRecord));
            }
            {
                // Links written from the child's side (PARENTID='TRUE') are held by the related records.
                string childType = m_Store.GetRelatedType(RelationshipName, false) ?? GuessRelatedType(Specification);
                string ownID = GetText(Record, EntityType + "ID");
                // Child-side links can be matched only when both a child type and the record's own
                // key are known. A record already added through its own link is not repeated.
                if (!string.IsNullOrEmpty(childType) && !string.IsNullOrEmpty(ownID))
                {
                    foreach (XmlElement child in LoadType(childType).DocumentElement.SelectNodes(childType))
                    {
                        foreach (XmlElement link in child.SelectNodes(RelationshipName + "[@PARENTID='TRUE']"))
                        {
                            if (link.InnerText.Trim() == ownID && !related.Any(r => r.Value == child))
                            {
                                related.Add(new KeyValuePair<string, XmlElement>(childType, child));
                                break;
                            }
                        }
                    }
                }
            }
            return related;
        }

        // The type whose key <TYPE>ID the relationship's select, filter or sort names.
        private string GuessRelatedType(XmlElement Specification)
        {
            List<string> names = new List<string>();
            // self::FILTER/EXPRESSION covers MatchesFilter, which passes the FILTER itself as the
            // specification. The union returns nodes in document order.
            foreach (XmlNode node in Specification.SelectNodes("SELECTLIST/EXPRESSION/FIELDNAME | FILTERLIST/FILTER/EXPRESSION | SORTLIST/SORTEXPRESSION/COLUMNNAME | self::FILTER/EXPRESSION"))
            {
                names.Add(node.InnerText.Trim());
            }
            // Example: FIELDNAME PERSONID gives the candidate PERSON, while names of two
            // characters or fewer, such as ID, give none. The first candidate that the store holds
            // wins; with none, the result is null.
            List<string> candidates = names.Where(n => n.Length > 2 && n.EndsWith("ID", StringComparison.Ordinal))
                .Select(n => n.Substring(0, n.Length - 2)).ToList();
            // Only the key of a type that the store holds names one: EMAILID names no EMAIL type.
            return candidates.FirstOrDefault(c => m_Store.Exists(c));
        }

        private List<XmlElement> Sort(List<XmlElement> Records, XmlElement Specification)
        {
            // Expressions are ordered by SORTSEQUENCE. Missing or unparseable sequences sort last,
            // and ties keep document order.
            List<XmlElement> sortExpressions = Specification.SelectNodes("SORTLIST/SORTEXPRESSION").Cast<XmlElement>()
                .Select((e, i) => new { Element = e, Index = i })
                .OrderBy(e => { int sequence; return int.TryParse(GetText(e.Element, "SORTSEQUENCE"), out sequence) ? sequence : int.MaxValue; })
                .ThenBy(e => e.Index)
                .Select(e => e.Element).ToList();
            if (sortExpressions.Count == 0)
            {
                return Records;
            }
            IOrderedEnumerable<XmlElement> ordered = null;
            foreach (XmlElement sortExpression in sortExpressions)
            {
                // COLUMNNAME may be an alias and is mapped back to its field here.
                string fieldName = GetFieldNameForColumn(Specification, GetText(sortExpression, "COLUMNNAME"));
                bool descending = string.Equals(GetText(sortExpression, "SORTORDER"), "DESC", StringComparison.OrdinalIgnoreCase);
                // Values compare without regard to case, as dates, numbers or text. A record
                // lacking the field gives a null key, which compares as empty text.
                Comparer<XmlElement> comparer = Comparer<XmlElement>.Create((a, b) => CompareValues(a, b, false));
                // fieldName is declared inside the loop, so each key lambda keeps its own field
                // even though ordering runs only at ToList.
                Func<XmlElement, XmlElement> key = r => (XmlElement)r.SelectSingleNode(fieldName);
                if (ordered == null)
                {
                    // The first expression starts the ordering and later ones only break ties.
                    // LINQ ordering is stable, so fully tied records keep store order.
                    ordered = descending ? Records.OrderByDescending(key, comparer) : Records.OrderBy(key, comparer);
                }
                else
                {
                    ordered = descending ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer);
                }
            }
            return ordered.ToList();
        }

        // A sort column may name the ALIAS of a selected field.
        private static string GetFieldNameForColumn(XmlElement Specification, string ColumnName)
        {
            // The first expression whose ALIAS equals the column and that has a FIELDNAME wins.
            // Otherwise the column itself is taken as the field name.
            foreach (XmlElement expression in Specification.SelectNodes("SELECTLIST/EXPRESSION"))
            {
                if (GetText(expression, "ALIAS") == ColumnName && !string.IsNullOrEmpty(GetText(expression, "FIELDNAME")))
                {
                    return GetText(expression, "FIELDNAME");
                }
            }
            return ColumnName;
        }

        private bool MatchesFilterList(XmlElement Record, string EntityType, XmlElement FilterList)
        {
            if (FilterList == null)
            {
                return true;
            }
            // Filters are keyed by FILTERID, or by their 1-based position when FILTERID is empty.
            // If an ID repeats, the later filter replaces the earlier one.
            Dictionary<string, XmlElement> filters = new Dictionary<string, XmlElement>();
            int index = 0;
            foreach (XmlElement filter in FilterList.SelectNodes("FILTER"))
            {
                index++;
                string filterID = GetText(filter, "FILTERID");
                filters[string.IsNullOrEmpty(filterID) ? index.ToString() : filterID] = filter;
            }
            Func<string, bool> evaluate = id =>
            {
                XmlElement filter;
                // An ID that the list lacks evaluates to true, so it sets no condition.
                return !filters.TryGetValue(id, out filter) || MatchesFilter(Record, EntityType, filter);
            };
            string combination = GetText(FilterList, "FILTERCOMBINATION");
            if (string.IsNullOrEmpty(combination))
            {
                // With no combination, every filter must hold; an empty FILTERLIST matches every
                // record.
                return filters.Keys.All(id => evaluate(id));
            }
            return new FilterCombination(combination, evaluate).Evaluate();
        }

        private bool MatchesFilter(XmlElement Record, string EntityType, XmlElement Filter)
        {
            string fieldName = GetText(Filter, "EXPRESSION");
            string filterOperator = GetText(Filter, "OPERATOR");
            string relationshipName = GetText(Filter, "RELATIONSHIPNAME");
            // Only the text TRUE, in any case, turns on case sensitivity.
            bool caseSensitive = string.Equals(GetText(Filter, "ISCASESENSITIVE"), "TRUE", StringComparison.OrdinalIgnoreCase);
            XmlElement expressionValue = (XmlElement)Filter.SelectSingleNode("EXPRESSIONVALUE");

            // A filter without a field name sets no condition either.
            if (string.IsNullOrEmpty(filterOperator) || string.IsNullOrEmpty(fieldName))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(relationshipName))
            {
                List<KeyValuePair<string, XmlElement>> reached = new List<KeyValuePair<string, XmlElement>>();
                reached.Add(new KeyValuePair<string, XmlElement>(EntityType, Record));
                // RELATIONSHIPNAME may be a path R1.R2 through several relationships.
                foreach (string step in relationshipName.Split('.'))
                {
                    // Each step replaces the reached set with everything related to it, so 'R1.R2'
                    // reaches the R2 records of the record's R1 records. The FILTER is passed as
                    // the specification so that its EXPRESSION can name the related type's key.
                    reached = reached.SelectMany(r => GetRelatedRecords(r.Value, r.Key, step.Trim(), Filter, false)).ToList();
                }
                // One reached record that passes the field test is enough; if nothing is reached,
                // the filter fails.
                foreach (KeyValuePair<string, XmlElement> related in reached)
                {
                    if (MatchesField(related.Value, fieldName, filterOperator.ToUpperInvariant(), expressionValue, caseSensitive))
                    {
                        return true;
                    }
                }
                return false;
            }
            return MatchesField(Record, fieldName, filterOperator.ToUpperInvariant(), expressionValue, caseSensitive);
        }

        private bool MatchesField(XmlElement Record, string FieldName, string FilterOperator, XmlElement ExpressionValue, bool CaseSensitive)
        {
            // A record without the field is tested as if it had one empty field, so EQUALTO with
            // an empty value matches it.
            List<XmlElement> fields = Record.SelectNodes(FieldName).Cast<XmlElement>().ToList();
            if (fields.Count == 0)
            {
                fields.Add(null);
            }
            switch (FilterOperator)
            {
                // The NOT operators negate the whole set: NOTEQUALTO 'A' fails if any occurrence
                // of the field equals A. The plain operators need only one matching occurrence.
                case "NOTEQUALTO":
                    return !fields.Any(f => Compare(f, ExpressionValue, "EQUALTO", CaseSensitive));
                case "NOTIN":
                    return !fields.Any(f => Compare(f, ExpressionValue, "IN", CaseSensitive));
                case "NOTLIKE":
                    return !fields.Any(f => Compare(f, ExpressionValue, "LIKE", CaseSensitive));
                default:
                    return fields.Any(f => Compare(f, ExpressionValue, FilterOperator, CaseSensitive));
            }
        }

        private bool Compare(XmlElement Field, XmlElement ExpressionValue, string FilterOperator, bool CaseSensitive)
        {
            XmlNode value = ExpressionValue;
            // With VALUE children, the first one is the compared value; otherwise
            // EXPRESSIONVALUE's own text or date parts are used.
            XmlNodeList values = ExpressionValue == null ? null : ExpressionValue.SelectNodes("VALUE");
            if (values != null && values.Count > 0)
            {
                value = values[0];
            }
            string fieldText = Field == null ? "" : Field.InnerText.Trim();
            string valueText = value == null ? "" : value.InnerText.Trim();
            StringComparison comparison = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

            switch (FilterOperator)
            {
                case "EQUALTO":
                    return CompareValues(Field, value, CaseSensitive) == 0;
                case "GREATERTHAN":
                    return CompareValues(Field, value, CaseSensitive) > 0;
                case "LESSTHAN":
                    return CompareValues(Field, value, CaseSensitive) < 0;
                case "GREATERTHANEQUALTO":
                    return CompareValues(Field, value, CaseSensitive) >= 0;
                case "LESSTHANEQUALTO":
                    return CompareValues(Field, value, CaseSensitive) <= 0;
                case "INRANGE":
                    {
                        XmlNode low = value;
                        // The upper bound is the VALUE with Order='2', else the second VALUE; when
                        // that is the lower-bound node itself, the range is open above. Example:
                        // VALUEs 3 and 7 against field 5 give 5 >= 3 and 5 <= 7, so true. A single
                        // VALUE 3 gives only 5 >= 3.
                        XmlNode high = ExpressionValue == null ? null : ExpressionValue.SelectSingleNode("VALUE[@Order='2']");
                        if (high == null && values != null && values.Count > 1)
                        {
                            high = values[1];
                        }
                        if (high == low)
                        {
                            high = null;
                        }
                        return CompareValues(Field, low, CaseSensitive) >= 0 && (high == null || CompareValues(Field, high, CaseSensitive) <= 0);
                    }
                case "IN":
                    // IN splits the value text into items and holds when the field equals one of
                    // them, numerically when both sides parse: field 4.0 matches '(4,7)'.
                    return SplitList(valueText).Any(item => CompareText(fieldText, item, CaseSensitive) == 0);
                case "LIKE":
                    // LIKE, CONTAINS, STARTSWITH and ENDSWITH work on trimmed text only, never on
                    // numbers or dates.
                    return Like(fieldText, valueText, CaseSensitive);
                case "CONTAINS":
                    return fieldText.IndexOf(valueText, comparison) >= 0;
                case "STARTSWITH":
                    return fieldText.StartsWith(valueText, comparison);
                case "ENDSWITH":
                    return fieldText.EndsWith(valueText, comparison);
                default:
                    // An unknown operator throws, and the public entry points report that as
                    // SEARCH_FAILED.
                    throw new ArgumentException("Unknown search operator " + FilterOperator + ".");
            }
        }

        // '(4,7)', "('A', 'B')" or '4,7' become the items 4 7 / A B; in a quoted item '' is one '.
        private static List<string> SplitList(string List)
        {
            List<string> items = new List<string>();
            string text = List.Trim();
            // Only one outer pair of brackets is removed.
            if (text.StartsWith("(") && text.EndsWith(")"))
            {
                text = text.Substring(1, text.Length - 2);
            }
            StringBuilder item = new StringBuilder();
            bool quoted = false;
            bool wasQuoted = false;
            for (int index = 0; index < text.Length; index++)
            {
                char c = text[index];
                // Inside quotes, a doubled quote is one literal quote: 'O''Neil' gives O'Neil.
                if (c == '\'' && quoted && index + 1 < text.Length && text[index + 1] == '\'')
                {
                    item.Append(c);
                    index++;
                }
                else if (c == '\'')
                {
                    quoted = !quoted;
                    wasQuoted = true;
                }
                else if (c == ',' && !quoted)
                {
                    // Quoted items keep their spaces and unquoted ones are trimmed: '(4, 7)' gives
                    // 4 and 7, and "(' A', 'B')" gives ' A' and B.
                    items.Add(wasQuoted ? item.ToString() : item.ToString().Trim());
                    item.Clear();
                    wasQuoted = false;
                }
                else if (quoted || !char.IsWhiteSpace(c) || item.Length > 0)
                {
                    item.Append(c);
                }
            }
            // A trailing quoted empty item, as in 'A','', is still kept, but an empty unquoted
            // tail is not.
            if (item.Length > 0 || wasQuoted)
            {
                items.Add(wasQuoted ? item.ToString() : item.ToString().Trim());
            }
            return items;
        }

        // SQL LIKE: % any run, _ one character.
        private static bool Like(string Text, string Pattern, bool CaseSensitive)
        {
            // Regex.Escape leaves % and _ as they are, so only they act as wildcards, and the
            // anchors require the whole text to match: 'A%_' becomes ^A.*.$. Singleline lets %
            // cross line breaks.
            string regex = "^" + System.Text.RegularExpressions.Regex.Escape(Pattern).Replace("%", ".*").Replace("_", ".") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(Text, regex,
                (CaseSensitive ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                | System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        private static int CompareValues(XmlNode A, XmlNode B, bool CaseSensitive)
        {
            DateTime dateA, dateB;
            // Both sides must read as dates for a date comparison; a date compared with plain text
            // falls back to text.
            if (TryGetDate(A, out dateA) && TryGetDate(B, out dateB))
            {
                return dateA.CompareTo(dateB);
            }
            return CompareText(A == null ? "" : A.InnerText.Trim(), B == null ? "" : B.InnerText.Trim(), CaseSensitive);
        }

        private static int CompareText(string A, string B, bool CaseSensitive)
        {
            decimal numberA, numberB;
            // Example: '10' against '9' compares as numbers and is greater, though as ordinal text
            // it would sort first.
            if (decimal.TryParse(A, NumberStyles.Float, CultureInfo.InvariantCulture, out numberA)
                && decimal.TryParse(B, NumberStyles.Float, CultureInfo.InvariantCulture, out numberB))
            {
                return numberA.CompareTo(numberB);
            }
            return string.Compare(A, B, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        // A date is a node with YEAR/MONTH/DAY[/HOUR/MINUTE/SECOND] children, or the text yyyy/MM/dd[ HH:mm:ss].
        private static bool TryGetDate(XmlNode Node, out DateTime Date)
        {
            Date = DateTime.MinValue;
            if (Node == null)
            {
                return false;
            }
            XmlNode year = Node.SelectSingleNode("YEAR");
            if (year != null)
            {
                // With a YEAR child, missing or unparseable parts default to 1 for month and day
                // and to 0 for the time parts.
                try
                {
                    Date = new DateTime(int.Parse(year.InnerText.Trim(), CultureInfo.InvariantCulture),
                        GetDatePart(Node, "MONTH", 1), GetDatePart(Node, "DAY", 1),
                        GetDatePart(Node, "HOUR", 0), GetDatePart(Node, "MINUTE", 0), GetDatePart(Node, "SECOND", 0));
                    return true;
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            // Only a leaf node's text is parsed, in the listed formats; an element with child
            // elements other than YEAR is not a date.
            return Node.SelectSingleNode("*") == null
                && DateTime.TryParseExact(Node.InnerText.Trim(), new string[] { "yyyy/M/d", "yyyy/M/d H:m:s", "yyyy-M-d", "yyyy-M-dTH:m:s" },
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out Date);
        }

        private static int GetDatePart(XmlNode Node, string Name, int Default)
        {
            XmlNode part = Node.SelectSingleNode(Name);
            int value;
            return part != null && int.TryParse(part.InnerText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : Default;
        }

        // FILTERCOMBINATION: filter numbers joined by AND / OR / NOT with brackets; AND binds before OR.
        private partial class FilterCombination
        {
            private readonly List<string> m_Tokens = new List<string>();
            private readonly Func<string, bool> m_Evaluate;
            /// <summary>
            /// The read position into m_Tokens. Each Evaluate resets it, so one instance can be
            /// evaluated again.
            /// </summary>
            private int m_Position;

            public FilterCombination(string Expression, Func<string, bool> Evaluate)
            {
                m_Evaluate = Evaluate;
                int i = 0;
                // Tokens are brackets and runs of letters or digits, upper-cased. Every other
                // character, spaces included, only separates tokens, so 'and' and 'AND' are the
                // same keyword.
                while (i < Expression.Length)
                {
                    char c = Expression[i];
                    if (c == '(' || c == ')')
                    {
                        m_Tokens.Add(c.ToString());
                        i++;
                    }
                    else if (char.IsLetterOrDigit(c))
                    {
                        int start = i;
                        while (i < Expression.Length && char.IsLetterOrDigit(Expression[i]))
                        {
                            i++;
                        }
                        m_Tokens.Add(Expression.Substring(start, i - start).ToUpperInvariant());
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            public bool Evaluate()
            {
                m_Position = 0;
                return ParseOr();
            }

            private string Peek()
            {
                return m_Position < m_Tokens.Count ? m_Tokens[m_Position] : null;
            }

            private bool ParseOr()
            {
                // ParseOr builds on ParseAnd, so '1 OR 2 AND 3' reads as 1 OR (2 AND 3).
                bool result = ParseAnd();
                while (Peek() == "OR")
                {
                    m_Position++;
                    // Both operands are evaluated before they are combined, so the position always
                    // moves past the right operand's tokens.
                    bool right = ParseAnd();
                    result = result || right;
                }
                return result;
            }

            private bool ParseAnd()
            {
                bool result = ParseFactor();
                while (Peek() == "AND")
                {
                    m_Position++;
                    bool right = ParseFactor();
                    result = result && right;
                }
                return result;
            }

            private bool ParseFactor()
            {
                string token = Peek();
                if (token == null)
                {
                    throw new ArgumentException("The FILTERCOMBINATION ends too early.");
                }
                m_Position++;
                if (token == "NOT")
                {
                    // NOT applies only to the next factor: 'NOT 1 AND 2' is (NOT 1) AND 2.
                    return !ParseFactor();
                }
                if (token == "(")
                {
                    bool result = ParseOr();
                    // A bracket left open at the end closes there.
                    if (Peek() == ")")
                    {
                        m_Position++;
                    }
                    return result;
                }
                if (token == ")" || token == "AND" || token == "OR")
                {
                    throw new ArgumentException("Unexpected " + token + " in the FILTERCOMBINATION.");
                }
                // Any other token is a filter ID handed to the evaluator, where an ID the list
                // lacks counts as true.
                return m_Evaluate(token);
            }
        }
    }
}
