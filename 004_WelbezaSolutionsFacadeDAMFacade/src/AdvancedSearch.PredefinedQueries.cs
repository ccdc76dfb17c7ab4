/*
 * Keeps a user's saved advanced-search queries. It saves and deletes them by sending USER update
 * XML through UserFacade.UpdateUser, and it caches the user's query list both in
 * PredefinedQueryListDoc and in the file at PredefinedQueryListFilePath. It turns that cache into
 * grid list XML, name-to-ID dictionaries or a joined name string. Save and delete reload the cache
 * with a forced fetch through the private GetPredefinedSearchQueryListXML, which also sets
 * PredefinedSearchQueryNodes; the dictionary and name-string methods enumerate that node list, so
 * a load has to run before them. AppendPredefinedQueryToEmptyList puts one saved query's Data back
 * into the advanced-search state of m_ListType, fetching and caching its body on first use and
 * rewriting tree and dropdown value links for the current session. The shared XPath builder and
 * the ErrorXML field are reused across calls, and most methods report failure by returning an
 * exception message, with null meaning success.
 */
using System;
using System.IO;
using System.Xml;
using System.Configuration;
using System.Text;
using System.Collections.Specialized;
using System.Collections.Generic;

using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.UGMFacade;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    public partial class AdvancedSearch : DamFacadeBase
    {
        #region --- Save/Delete Predefined Search Querys functions ---
        /// <summary>
        /// Creates the save predefined search xml.
        /// </summary>
        /// <param name="QueryID">The query ID.</param>
        /// <param name="QueryName">Name of the query.</param>
        /// <param name="QueryDesc">The query desc.</param>
        /// <param name="FacetName">Name of the facet.</param>
        /// <param name="FacetRelationShipName">Name of the facet relation ship.</param>
        /// <returns></returns>
        public string SaveAdvancedSearchQuery(ref string QueryID, string QueryName, string QueryDesc, string FacetName, string FacetRelationShipName)
        {
            // The request has this shape: <USER><USERID>u</USERID><RelName
            // TYPE="RELATION"><FacetName
            // MODIFIED="TRUE"><QUERYID>7</QUERYID><NAME/><DESCRIPTION/><QUERY>…</QUERY></FacetName></RelName></USER>.
            // QUERYID and the MODIFIED attribute appear only when an ID is passed in. Either way,
            // the stored ID is read back into QueryID afterwards.
            XmlDocument SavePQDoc = null;
            XmlElement UserNode = null;
            XmlElement UserIdNode = null;
            string UpdateUserParamXML = null;
            XmlNode QueryResultNode = null;

            XmlElement RelationshipNode = null;
            XmlElement FacetNode = null;

            // ErrorXML is a shared field. Clearing it first makes a null return mean success, and
            // null is also what comes back when either name is empty and nothing is sent.
            ErrorXML = null;
            try
            {
                // Both names become XML element names below, so they must be valid names.
                // CreateElement throws for an invalid one, and the catch turns that into the
                // returned message.
                if (!string.IsNullOrEmpty(FacetName) && !string.IsNullOrEmpty(FacetRelationShipName))
                {
                    /**
                    * Prepare Import User XML retrieve Query ID
                    */
                    SavePQDoc = new XmlDocument();
                    UserNode = SavePQDoc.CreateElement("USER");
                    SavePQDoc.AppendChild(UserNode);

                    // UserIdNode is reused for every child element that follows (USERID, QUERYID,
                    // NAME, DESCRIPTION, QUERY). Each block creates a fresh element before
                    // appending it, so the reuse does not move earlier nodes.
                    UserIdNode = SavePQDoc.CreateElement("USERID");
                    UserIdNode.InnerText = UserID;
                    UserNode.AppendChild(UserIdNode);

                    RelationshipNode = SavePQDoc.CreateElement(FacetRelationShipName);
                    RelationshipNode.SetAttribute("TYPE", "RELATION");
                    UserNode.AppendChild(RelationshipNode);


                    FacetNode = SavePQDoc.CreateElement(FacetName);
                    RelationshipNode.AppendChild(FacetNode);


                    // A non-empty QueryID marks an edit of an existing saved query. A null or
                    // empty one leaves the facet element with neither QUERYID nor MODIFIED.
                    if (!string.IsNullOrEmpty(QueryID))
                    {
                        UserIdNode = SavePQDoc.CreateElement("QUERYID");
                        UserIdNode.InnerText = QueryID;
                        FacetNode.AppendChild(UserIdNode);

                        FacetNode.SetAttribute("MODIFIED", "TRUE");
                    }

                    UserIdNode = SavePQDoc.CreateElement("NAME");
                    UserIdNode.InnerText = QueryName;
                    FacetNode.AppendChild(UserIdNode);

                    UserIdNode = SavePQDoc.CreateElement("DESCRIPTION");
                    UserIdNode.InnerText = QueryDesc;
                    FacetNode.AppendChild(UserIdNode);

                    UserIdNode = SavePQDoc.CreateElement("QUERY");

                    // The query body is the current List Data of the advanced-search state for
                    // m_ListType. It is copied deep with ImportNode because a node owned by the
                    // state document can't be appended into SavePQDoc directly.
                    XPath.Remove(0, XPath.Length);
                    XPath.AppendFormat("STATE/DATA[@Name='{0}']/List/Data", m_ListType);
                    QueryResultNode = AdvSearchStateObject.StateXMLDoc.SelectSingleNode(XPath.ToString());
                    UserIdNode.AppendChild(SavePQDoc.ImportNode(QueryResultNode, true));

                    FacetNode.AppendChild(UserIdNode);

                    // Only the USER element's markup is sent. UpdateUser takes it by ref, and the
                    // string it leaves behind is parsed afterwards to find the stored ID.
                    UpdateUserParamXML = UserNode.OuterXml;

                    ObjUserFacade = new UserFacade(SessionID, UserID, TenantName, CurrentLanguage);
                    ErrorXML = ObjUserFacade.UpdateUser(ref UpdateUserParamXML);
                    // On success the returned XML is loaded into SavePQDoc, replacing the request.
                    // The QUERYID under RelName/FacetName is then copied to the caller's ref
                    // QueryID, whether it is new or unchanged.
                    if (ErrorXML == null)
                    {
                        SavePQDoc.LoadXml(UpdateUserParamXML);
                        XPath.Remove(0, XPath.Length);
                        XPath.AppendFormat("//{0}/{1}/QUERYID", FacetRelationShipName, FacetName);
                        QueryResultNode = SavePQDoc.SelectSingleNode(XPath.ToString());
                        QueryID = QueryResultNode.InnerText;
                        // The forced reload brings the new or renamed query into the cached list.
                        // This reload assigns the shared ErrorXML itself, so an error from
                        // reloading becomes this method's return value even after a successful
                        // save.
                        GetPredefinedSearchQueryListXML(FacetRelationShipName, false);
                    }
                }
            }
            catch (Exception ExcepObj)
            {
                ErrorXML = ExcepObj.Message;
            }
            return ErrorXML;
        }

        /// <summary>
        /// Deletes the predefined search Querys.
        /// </summary>
        /// <param name="QueryIDs">The query Ds.</param>
        /// <param name="FacetRelationShipName">Name of the facet relation ship.</param>
        /// <returns></returns>
        public string DeletePredefinedSearchQuerys(string QueryIDs, string FacetRelationShipName)
        {
            string UpdateUserParamXML = null;
            string[] QueryIDArray = null;

            XmlNode RootNode = null;

            XmlDocument ParamDoc = null;
            XmlNode UserIdNode = null;
            XmlNode RelationShipNode = null;

            ErrorXML = null;

            try
            {
                // For QueryIDs "12,15" the request is <USER MODIFIED="TRUE"><USERID>u</USERID><Rel
                // TYPE="RELATION" DISASSOCIATE="TRUE">12</Rel><Rel TYPE="RELATION"
                // DISASSOCIATE="TRUE">15</Rel></USER>. It has one relationship element per ID.
                ParamDoc = new XmlDocument();
                RootNode = ParamDoc.CreateElement("USER");
                ((XmlElement)RootNode).SetAttribute("MODIFIED", "TRUE");
                UserIdNode = ParamDoc.CreateElement("USERID");
                UserIdNode.InnerText = UserID;
                RootNode.AppendChild(UserIdNode);
                // Without a relationship name nothing is sent, and null is returned because
                // ErrorXML was cleared above.
                if (!string.IsNullOrEmpty(FacetRelationShipName))
                {
                    // The split pieces become element text as they are, with no trimming. For
                    // example, "12, 15" sends " 15" as the second ID.
                    QueryIDArray = QueryIDs.Split(',');
                    for (int Index = 0; Index < QueryIDArray.Length; Index++)
                    {
                        RelationShipNode = ParamDoc.CreateElement(FacetRelationShipName);
                        ((XmlElement)RelationShipNode).SetAttribute("TYPE", "RELATION");
                        ((XmlElement)RelationShipNode).SetAttribute("DISASSOCIATE", "TRUE");
                        RelationShipNode.InnerText = QueryIDArray[Index];
                        RootNode.AppendChild(RelationShipNode);
                    }

                    UpdateUserParamXML = RootNode.OuterXml;
                    ObjUserFacade = new UserFacade(SessionID, UserID, TenantName, CurrentLanguage);
                    ErrorXML = ObjUserFacade.UpdateUser(ref UpdateUserParamXML);
                    // The update result is kept aside because the reload below overwrites the
                    // shared ErrorXML. An update error is put back afterwards and wins; after a
                    // successful update, the reload's own result is returned instead.
                    string UpdateErrorXML = ErrorXML;
                    // The cache is reloaded with force whether or not the update failed.
                    GetPredefinedSearchQueryListXML(FacetRelationShipName, false);
                    if (null != UpdateErrorXML)
                    {
                        ErrorXML = UpdateErrorXML;
                    }
                }
            }
            catch (Exception ExcepObj)
            {
                ErrorXML = ExcepObj.Message;
            }
            return ErrorXML;
        }
        #endregion

        #region --- Display Saved PredefinedQuery List functions ---
        /// <summary>
        /// Generates the predefined query list XML.
        /// </summary>
        /// <returns></returns>
        public string GeneratePredefinedQueryListXML()
        {
            // Builds the grid XML for the saved-query list from PredefinedQueryListDoc. A fixed
            // skeleton is written as a string and parsed, then one Row per DAM_ADVANCEDSEARCHQUERY
            // element is added under Data/Group. On any exception the message is returned in place
            // of the list, so callers get either kind of text from the same return value.
            XmlDocument ListXMLDoc = null;
            StringBuilder strBuilder = null;
            XmlNodeList QueryNodeList = null;
            ulong Counter = 0;
            XmlNode GroupNode = null;
            XmlNode RowNode = null;
            XmlNode ColumnNode = null;
            string QueryID = null;
            try
            {
                ListXMLDoc = new XmlDocument();
                strBuilder = new StringBuilder();

                // The // path matches DAM_ADVANCEDSEARCHQUERY at any depth, unlike the fixed
                // USERCOLLECTION path used for PredefinedSearchQueryNodes. Its count is written
                // both as NumberOfRows and as the group's EndRow.
                QueryNodeList = PredefinedQueryListDoc.SelectNodes("//DAM_ADVANCEDSEARCHQUERY");
                // A null or whitespace-only heading falls back to m_ListType as the List Name; the
                // two branches are otherwise identical. The values are inserted unescaped, so a
                // quote or angle bracket in them makes LoadXml throw, and the message is returned.
                if (null == m_ListHeading || m_ListHeading.Trim() == "")
                {
                    strBuilder.AppendFormat("<List Name=\"{0}\" NumberOfRows=\"{1}\" ErrorMessageID=\"ERR_DAM_AdvancedSearch_NoQueryExists\" GridLines=\"Yes\" EnableDragDrop=\"False\" EnableColumnDragDrop=\"False\" PageSize=\"5\" EnableIterators=\"true\">", m_ListType, QueryNodeList.Count);
                }
                else
                {
                    strBuilder.AppendFormat("<List Name=\"{0}\" NumberOfRows=\"{1}\" ErrorMessageID=\"ERR_DAM_AdvancedSearch_NoQueryExists\" GridLines=\"Yes\" EnableDragDrop=\"False\" EnableColumnDragDrop=\"False\" PageSize=\"5\" EnableIterators=\"true\">", m_ListHeading, QueryNodeList.Count);
                }
                // Selection is by checkbox keyed on the QUERYID column, and each checkbox is named
                // CB_ plus the list type. QUERYID is declared as the first, hidden column so each
                // row carries its ID without showing it.
                strBuilder.AppendFormat("<Header SelectionType=\"CheckBox\" SelectAll=\"Yes\" SelectionColumnName=\"QUERYID\" SelectionValue=\"QUERYID\" SelectionName=\"CB_{0}\" DateTime=\"{1}\" >", m_ListType, System.DateTime.Now.ToString());
                strBuilder.Append("<Column DisplayState=\"No\" DisplayValue=\"QUERYID\" Align=\"left\" Valign=\"Middle\" RowAlign=\"left\" RowValign=\"middle\" Order=\"1\" Name=\"QUERYID\" Width=\"1%\" ApplySort=\"False\" UIType=\"TEXT\" />");
                strBuilder.AppendFormat("<Column  DisplayState=\"Yes\" DisplayValue=\"Name\" DisplayTextID=\"Name_Shared\" Align=\"left\" Valign=\"middle\" RowAlign=\"left\" RowValign=\"middle\" Order=\"2\" Name=\"NAME\" Width=\"40%\" ApplySort=\"True\" SortDataType=\"Text\" UIType=\"TEXT\"/>");
                strBuilder.AppendFormat("<Column  DisplayState=\"Yes\" DisplayValue=\"Description\" DisplayTextID=\"Description_Shared\" Align=\"left\" Valign=\"middle\" RowAlign=\"left\" RowValign=\"middle\" Order=\"3\" Name=\"DESCRIPTION\" Width=\"60%\" ApplySort=\"False\" UIType=\"TEXT\"/>");

                strBuilder.Append("</Header>");

                strBuilder.Append("<Data GroupLevel=\"1\">");
                strBuilder.AppendFormat("<Group Value=\"None\" EndRow=\"{0}\">", QueryNodeList.Count);
                strBuilder.Append("</Group>");
                strBuilder.Append("</Data>");
                strBuilder.Append("</List>");

                ListXMLDoc.LoadXml(strBuilder.ToString());

                XPath.Remove(0, XPath.Length);
                XPath.AppendFormat("Data/Group");
                // The rows go under the single Group built in the skeleton. This path is resolved
                // relative to the List root element.
                GroupNode = ListXMLDoc.DocumentElement.SelectSingleNode(XPath.ToString());
                foreach (XmlNode SavedQueryNode in QueryNodeList)
                {
                    // Counter starts at 0 and is incremented first, so Order runs 1, 2, 3… in
                    // document order. Each saved query needs QUERYID, NAME and DESCRIPTION
                    // children; a missing one throws here and ends the whole build with the
                    // exception message.
                    Counter++;
                    QueryID = SavedQueryNode.SelectSingleNode("QUERYID").InnerText;
                    // For a query with ID 7 named "Logos", the first row is <Row Order="1"
                    // SelectionValue="7"> with QUERYID, NAME and DESCRIPTION columns. Setting
                    // InnerText escapes any markup in the stored values.
                    RowNode = ListXMLDoc.CreateElement("Row");
                    ((XmlElement)RowNode).SetAttribute("Order", Counter.ToString());
                    ((XmlElement)RowNode).SetAttribute("SelectionValue", QueryID);

                    ColumnNode = ListXMLDoc.CreateElement("Column");
                    ((XmlElement)ColumnNode).SetAttribute("Name", "QUERYID");
                    ColumnNode.InnerText = QueryID;
                    RowNode.AppendChild(ColumnNode);

                    ColumnNode = ListXMLDoc.CreateElement("Column");
                    ((XmlElement)ColumnNode).SetAttribute("Name", "NAME");
                    ColumnNode.InnerText = SavedQueryNode.SelectSingleNode("NAME").InnerText;
                    RowNode.AppendChild(ColumnNode);

                    ColumnNode = ListXMLDoc.CreateElement("Column");
                    ((XmlElement)ColumnNode).SetAttribute("Name", "DESCRIPTION");
                    ColumnNode.InnerText = SavedQueryNode.SelectSingleNode("DESCRIPTION").InnerText;
                    RowNode.AppendChild(ColumnNode);
                    GroupNode.AppendChild(RowNode);
                }

            }
            catch (Exception ExcepObj)
            {
                return ExcepObj.Message;
            }
            // The List element's markup is returned without an XML declaration, since none is part
            // of the parsed string.
            return ListXMLDoc.InnerXml;
        }

        /// <summary>
        /// This public form passes true, so an existing cache file is reused and user data is
        /// fetched only when no file exists. Any exception is swallowed and gives null, the same
        /// value as success.
        /// </summary>
        public string GetPredefinedSearchQueryListXML(string FacetRelationShipName)
        {
            string ReturnValue = null;
            try
            {
                ReturnValue = GetPredefinedSearchQueryListXML(FacetRelationShipName, true);
            }
            catch (Exception)
            {
            }
            return ReturnValue;
        }
        /// <summary>
        /// Gets the predefined search query list XML.
        /// </summary>
        /// <param name="FacetRelationShipName">Name of the facet relation ship.</param>
        /// <param name="GetOnlyIfNotAlreadyPresent">if set to <c>true</c> [get only if not already present].</param>
        /// <returns></returns>
        private string GetPredefinedSearchQueryListXML(string FacetRelationShipName, bool GetOnlyIfNotAlreadyPresent)
        {
            string QueryListXML = null;
            string ProvideNamedHeirarchyDataXML = null;

            // Data is fetched when there is no cache file or when the caller forces it with false;
            // otherwise the saved file is loaded. For example, save and delete pass false and
            // always refetch, while the public overload passes true and reads the file if one
            // exists.
            if (!File.Exists(PredefinedQueryListFilePath.ToString()) || !GetOnlyIfNotAlreadyPresent)
            {
                // With an empty relationship name the fetch branch does nothing, leaving the
                // document, the node list and ErrorXML as they were.
                if (!string.IsNullOrEmpty(FacetRelationShipName))
                {
                    ErrorXML = null;
                    // GetUserPesonalizationAndPredefineQrys fills QueryListXML by ref; the
                    // named-hierarchy XML it also fills is not used here. Its return value becomes
                    // ErrorXML and this method's result.
                    ErrorXML = GetUserPesonalizationAndPredefineQrys(ref ProvideNamedHeirarchyDataXML, ref QueryListXML);
                    // The in-memory document, the cache file and PredefinedSearchQueryNodes are
                    // replaced together only when XML came back. An empty reply keeps the previous
                    // cache.
                    if (!string.IsNullOrEmpty(QueryListXML))
                    {
                        PredefinedQueryListDoc.LoadXml(QueryListXML);
                        PredefinedQueryListDoc.Save(PredefinedQueryListFilePath.ToString());
                        PredefinedSearchQueryNodes = PredefinedQueryListDoc.SelectNodes("USERCOLLECTION/USER/USER_DAM_ADVANCEDSEARCHQUERY/DAM_ADVANCEDSEARCHQUERY");
                    }
                }
            }
            else
            {
                // Loading the file replaces the document's content, so the node list is selected
                // again right after to point at the new nodes.
                PredefinedQueryListDoc.Load(PredefinedQueryListFilePath.ToString());
                PredefinedSearchQueryNodes = PredefinedQueryListDoc.SelectNodes("USERCOLLECTION/USER/USER_DAM_ADVANCEDSEARCHQUERY/DAM_ADVANCEDSEARCHQUERY");
            }
            // On the file branch ErrorXML is not touched, so the return value carries whatever the
            // shared field already held.
            return ErrorXML; 
        }



        #region Get List of Predefined search queries

        /// <summary>
        /// Gets the predefined search queries.
        /// </summary>
        /// <param name="PredefinedSearchQueries">The predefined search queries.</param>
        /// <returns></returns>
        public string GetPredefinedSearchQueries(out SortedDictionary<string, string> PredefinedSearchQueries)
        {
            string FacetValue = null;
            string QueryIDValue = null;
            PredefinedSearchQueries = null;
            try
            {
                // The dictionary is created before the loop. On an exception, for example when
                // PredefinedSearchQueryNodes was never filled and is null, the caller gets the
                // message and an empty dictionary rather than null.
                PredefinedSearchQueries = new SortedDictionary<string, string>();
                // Keys are query names and values are their IDs, kept in name order by the default
                // string comparer. When two queries share a name, the first in document order
                // keeps its ID and the later one is dropped.
                foreach (XmlNode FacetNode in PredefinedSearchQueryNodes)
                {
                    FacetValue = FacetNode.SelectSingleNode("NAME").InnerText;
                    QueryIDValue = FacetNode.SelectSingleNode("QUERYID").InnerText;
                    if (!PredefinedSearchQueries.ContainsKey(FacetValue))
                    {
                        PredefinedSearchQueries.Add(FacetValue, QueryIDValue);
                    }
                }
            }
            catch (Exception ExcepObj)
            {
                return ExcepObj.Message;

            }
            return null;
        }

        /// <summary>
        /// Gets the predefined search queries.
        /// </summary>
        /// <param name="PredefinedQueriesList">The predefined queries list.</param>
        /// <returns></returns>
        public string GetPredefinedSearchQueries(ref string PredefinedQueriesList)
        {
            StringBuilder Result = null;
            // AL_Limiter starts null, so the first name gets no prefix, and it becomes "$AL$"
            // after that. For names A, B and C the result is "A$AL$B$AL$C"; with no queries it is
            // an empty string.
            string AL_Limiter = null;
            try
            {
                Result = new StringBuilder();
                foreach (XmlNode FacetNode in PredefinedSearchQueryNodes)
                {
                    Result.AppendFormat("{0}{1}", AL_Limiter, FacetNode.SelectSingleNode("NAME").InnerText);
                    if (null == AL_Limiter)
                    {
                        AL_Limiter = "$AL$";
                    }
                }
                // The caller's string is assigned only after the loop succeeds, so on an exception
                // it keeps its incoming value.
                PredefinedQueriesList = Result.ToString();
            }
            catch (Exception ExcepObj)
            {
                return ExcepObj.Message;

            }
            return null;
        }

        #endregion
        #endregion

        #region --- Load Predefined Query ---
        /// <summary>
        /// Appends the predefined query to empty list.
        /// </summary>
        /// <param name="PredefinedQueryID">The predefined query ID.</param>
        /// <param name="IsPreDefinedQueryUpdated">if set to <c>true</c> [is pre defined query updated].</param>
        /// <returns></returns>
        public string AppendPredefinedQueryToEmptyList(string PredefinedQueryID, ref bool IsPreDefinedQueryUpdated)
        {
            // Loads one saved query into the list state of m_ListType, replacing the Data already
            // there. It first clears rows whose field is excluded for their relationship in the
            // tenant's AdvancedSearchConfiguration.xml. It then rebuilds tree and dropdown value
            // links and writes their selected values to per-session files. All exceptions are
            // swallowed and null is always returned; IsPreDefinedQueryUpdated only tells whether
            // excluded rows were replaced.
            XmlNode QueryResultNode = null;
            XmlNode StateNode = null;
            XmlNode ListNode = null;
            XmlNode DataNode = null;

            ulong UpdatedRowsCount = 0;
            XmlNodeList AttributeSourceNodes = null;

            string RelationShipName = null;

            XmlNodeList NamedHeirarchyNodes = null;
            XmlDocument NamedHeirarchyDoc = null;
            XmlNode DataUrlNode = null;
            XmlNode NrURLNode = null;
            string DataURL = null;
            StringBuilder ChangesURL = null;
            StringCollection URLParamsCollection = null;
            string CurrURLParam = null;
            StringBuilder NrURLParamString = null;
            StringBuilder NewURLParams = null;
            string[] SplitParams = null;
            string NHValueListFilePath = null;
            XmlDocument NHValueDataDoc = null;
            XmlNode NHValueDataRoot = null;
            XmlNode NHValueNode = null;
            string NHIDValuesString = null;
            string[] CurrentNHRelItems = null;
            string[] CurrentNHValueSeprator = null;
            string[] CurrentNHIDValueSeprator = null;
            string PredefinedQueryXML = null;
            string LinkURLParams = null;
            XmlNode NrProcXML = null;
            string Operator = null;
            System.Xml.XPath.XPathDocument NewPathDoc = null;
            System.Xml.XPath.XPathNavigator NewNavDoc = null;
            try
            {
                NamedHeirarchyDoc = new XmlDocument();

                XPath.Remove(0, XPath.Length);
                // The ID is inserted unquoted, so XPath compares QUERYID text as a number. For ID
                // 42 the test is text()=42, which also matches "042" or " 42 ". A non-numeric ID
                // matches nothing or makes the expression invalid.
                XPath.AppendFormat("USERCOLLECTION/USER/USER_DAM_ADVANCEDSEARCHQUERY/DAM_ADVANCEDSEARCHQUERY/QUERYID[text()={0}]", PredefinedQueryID);
                NrProcXML = PredefinedQueryListDoc.SelectSingleNode(XPath.ToString());

                if (NrProcXML != null)
                {
                    // The match is the QUERYID element, so its parent is the saved-query record
                    // holding NAME, DESCRIPTION and an optional QUERY body.
                    NrProcXML = NrProcXML.ParentNode;
                    QueryResultNode = NrProcXML.SelectSingleNode("QUERY");

                    // A record without a QUERY body gets it fetched on first use. The body is
                    // wrapped in a QUERY element, and the whole list is written back to the cache
                    // file so later loads find it locally.
                    if (null == QueryResultNode)
                    {
                        //Fetch all Data for Query and save in local Query List XML file.
                        PredefinedQueryXML = GetPredefineQuery(PredefinedQueryID);
                        if (!string.IsNullOrEmpty(PredefinedQueryXML))
                        {
                            QueryResultNode = PredefinedQueryListDoc.CreateElement("QUERY");
                            QueryResultNode.InnerXml = PredefinedQueryXML;
                            NrProcXML.AppendChild(QueryResultNode);
                            File.WriteAllText(PredefinedQueryListFilePath.ToString(), PredefinedQueryListDoc.OuterXml);
                        }
                    }
                }

                // If the query isn't in the list or its body couldn't be fetched, nothing changes
                // and IsPreDefinedQueryUpdated keeps the caller's value.
                if (null != QueryResultNode)
                {
                    // The flag is reset to false here and turns true only when at least one row is
                    // replaced because its field is excluded.
                    IsPreDefinedQueryUpdated = false;
                    //Get StateNodes from 
                    AdvSearchStateObject.GetStateData(m_ListType, out StateNode);
                    // A missing state node or a missing List under it ends the load without any
                    // change.
                    if (null != StateNode)
                    {

                        ListNode = StateNode.SelectSingleNode("List");
                        if (null != ListNode)
                        {
                            DataNode = ListNode.SelectSingleNode("Data");
                            if (null != DataNode)
                            {
                                // The current Data is removed so that the saved query replaces the
                                // rows on screen instead of being added to them. The new Data is
                                // imported later into the document that owns the list.
                                ListNode.RemoveChild(DataNode);
                            }

                            // PQDataNode belongs to PredefinedQueryListDoc, so the row edits below
                            // also change the in-memory query list. After this point, this method
                            // does not write them to the cache file.
                            XmlNode PQDataNode = QueryResultNode.SelectSingleNode("Data");
                            AttributeSourceNodes = PQDataNode.SelectNodes("Group/Row/Column[@Name='Source']");

                            // The tenant's advanced-search configuration is optional. Without the
                            // file, NewNavDoc stays null and the exclusion check is skipped.
                            if (File.Exists(ALSolutionCommon.GetInstallationDir() + TenantName + "\\DAM\\Configuration\\XML\\AdvancedSearchConfiguration.xml"))
                            {
                                NewPathDoc = new System.Xml.XPath.XPathDocument(ALSolutionCommon.GetInstallationDir() + TenantName + "\\DAM\\Configuration\\XML\\AdvancedSearchConfiguration.xml");
                                NewNavDoc = NewPathDoc.CreateNavigator();
                            }

                            foreach (XmlNode AttributeSourceNode in AttributeSourceNodes)
                            {
                                // Each Source column holds the row's relationship name in
                                // SelectedValue and a second value in SelectedText.
                                // GetObjectAttributes is called with both only when neither is
                                // empty.
                                RelationShipName = AttributeSourceNode.Attributes.GetNamedItem("SelectedValue").Value;
                                Operator = AttributeSourceNode.Attributes.GetNamedItem("SelectedText").Value;

                                if (!string.IsNullOrEmpty(RelationShipName) && (!string.IsNullOrEmpty(Operator)))
                                {
                                    GetObjectAttributes(RelationShipName, Operator);
                                }

                                // The row's SelectionValue is read as an integer and used to find
                                // the same row again by XPath. A non-numeric value throws
                                // FormatException and silently ends the load.
                                int index = Convert.ToInt32(AttributeSourceNode.ParentNode.Attributes.GetNamedItem("SelectionValue").Value);

                                // Each RELATEDFACET whose RELATIONSHIPNAME equals this row's
                                // relationship is checked against the row's Attribute
                                // SelectedValue. If its EXCLUDEDFIELDCOLLECTION lists that field,
                                // the row's children are cleared and replaced with what
                                // addRow(index) returns, and the flag is set. For example, the row
                                // with SelectionValue 3 gets the addRow(3) content.
                                if (NewNavDoc != null && NewNavDoc.Select("TARGETENTITYCOLLECTION/TARGETENTITY/RELATEDFACETS/RELATEDFACET[@RELATIONSHIPNAME='" + RelationShipName + "']") != null)
                                {

                                    System.Xml.XPath.XPathNodeIterator iter = NewNavDoc.Select("TARGETENTITYCOLLECTION/TARGETENTITY/RELATEDFACETS/RELATEDFACET[@RELATIONSHIPNAME='" + RelationShipName + "']");
                                    while (iter.MoveNext())
                                    {
                                        string field = ((XmlElement)PQDataNode.SelectSingleNode("Group/Row[@SelectionValue='" + index + "']/Column[@Name='Attribute']")).GetAttribute("SelectedValue");
                                        if (iter.Current.SelectSingleNode("EXCLUDEDFIELDCOLLECTION/FIELD[text()='" + field + "']") != null)
                                        {

                                            PQDataNode.SelectSingleNode("Group/Row[@SelectionValue='" + index + "']").InnerXml = "";
                                            PQDataNode.SelectSingleNode("Group/Row[@SelectionValue='" + index + "']").CreateNavigator().AppendChild(addRow(index));
                                            IsPreDefinedQueryUpdated = true;

                                        }

                                    }
                                }
                            }

                            // Rows whose FieldUIType column is TREEVIEW or DROPDOWNLIST keep their
                            // value picker as markup inside the AttributeValue column's text.
                            // Those pickers are rebuilt below.
                            NamedHeirarchyNodes = PQDataNode.SelectNodes("Group/Row[Column[@Name='FieldUIType' and (@SelectedValue='TREEVIEW' or @SelectedValue='DROPDOWNLIST')]]");

                            if (NamedHeirarchyNodes.Count > 0)
                            {

                                DataURL = null;
                                ChangesURL = new StringBuilder();
                                NrURLParamString = new StringBuilder();
                                NewURLParams = new StringBuilder();
                                URLParamsCollection = new StringCollection();

                                // One ValueList document is reused for every such row. Its root is
                                // emptied before each row's values are added, so each saved file
                                // holds only that row's values.
                                NHValueDataDoc = new XmlDocument();
                                NHValueDataRoot = NHValueDataDoc.CreateElement("ValueList");
                                NHValueDataDoc.AppendChild(NHValueDataRoot);
                                foreach (XmlNode NamedHeirarchyNode in NamedHeirarchyNodes)
                                {
                                    // Operator, the URL builders and the parameter collection are
                                    // reset for each row. NHValueListFilePath is not reset, so it
                                    // keeps the path from an earlier row until a new
                                    // SelectedValueListXML parameter is seen.
                                    Operator = null;
                                    ChangesURL.Remove(0, ChangesURL.Length);
                                    NewURLParams.Remove(0, NewURLParams.Length);
                                    URLParamsCollection.Clear();
                                    DataUrlNode = NamedHeirarchyNode.SelectSingleNode("Column[@Name='AttributeValue']");
                                    DataURL = DataUrlNode.InnerText;
                                    // Renaming href on __doPostBack links means those postback
                                    // targets no longer appear as href in the restored markup. The
                                    // stored text must be well-formed XML for LoadXml to accept
                                    // it.
                                    DataURL = DataURL.Replace("href=\"javascript:__doPostBack(", "href_NotRequired=\"javascript:__doPostBack(");
                                    NamedHeirarchyDoc.LoadXml(DataURL);

                                    NrURLNode = NamedHeirarchyNode.SelectSingleNode("Column[@Name='Operator']");
                                    if (NrURLNode != null)
                                    {
                                        Operator = ((XmlElement)NrURLNode).GetAttribute("SelectedValue");
                                    }

                                    // Only rows with a non-empty operator other than LIKE,
                                    // compared ignoring case, get their link and value file
                                    // rewritten. With LIKE or no operator, only the href rename
                                    // above applies.
                                    if (!string.IsNullOrEmpty(Operator) && string.Compare(Operator, "LIKE", true) != 0)
                                    {
                                        // The first <a> in the markup holds the popup link.
                                        // GetURLParams reduces its href to a parameter string,
                                        // which is split on '&' into name=value pairs.
                                        NrURLNode = NamedHeirarchyDoc.SelectSingleNode("descendant::a");

                                        LinkURLParams = NrURLNode.Attributes.GetNamedItem("href").Value;
                                        LinkURLParams = GetURLParams(LinkURLParams);
                                        URLParamsCollection.AddRange(LinkURLParams.Split('&'));
                                        for (int i = 0; i < URLParamsCollection.Count; i++)
                                        {
                                            NrURLParamString.Remove(0, NrURLParamString.Length);
                                            CurrURLParam = URLParamsCollection[i];
                                            // TokenID and TimeStamp pairs are dropped. SessionID
                                            // and Language get this session's values, and any
                                            // other pair is kept as it was.
                                            if (!CurrURLParam.StartsWith("TokenID=") && !CurrURLParam.StartsWith("TimeStamp="))
                                            {
                                                if (CurrURLParam.StartsWith("SessionID="))
                                                {
                                                    NrURLParamString.AppendFormat("SessionID={0}", SessionID);
                                                    CurrURLParam = NrURLParamString.ToString();
                                                }
                                                else if (CurrURLParam.StartsWith("Language="))
                                                {
                                                    NrURLParamString.AppendFormat("Language={0}", CurrentLanguage);
                                                    CurrURLParam = NrURLParamString.ToString();
                                                }
                                                else if (CurrURLParam.StartsWith("SelectedValueListXML="))
                                                {
                                                    NrURLParamString.Remove(0, NrURLParamString.Length);
                                                    // The value-list file moves under this session's
                                                    // temp area:
                                                    // GetTempPath(SessionID)\UserID\NamedHeirarchyData\
                                                    // plus only the file name of the old path. For
                                                    // example, "SelectedValueListXML=C:\x\NH_5.xml"
                                                    // becomes …\NamedHeirarchyData\NH_5.xml. Only the
                                                    // text between the first and second '=' is used as
                                                    // the old path.
                                                    SplitParams = CurrURLParam.Split('=');
                                                    NrURLParamString.AppendFormat("{0}\\{1}\\NamedHeirarchyData\\{2}", ALSolutionCommon.GetTempPath(SessionID), UserID, Path.GetFileName(SplitParams[1]));
                                                    NHValueListFilePath = NrURLParamString.ToString();
                                                    CurrURLParam = "SelectedValueListXML=" + NrURLParamString.ToString();


                                                }
                                                // Whether '&' is prefixed depends on the pair's
                                                // position in the original list, not on how many
                                                // pairs were kept so far.
                                                if (0 == i)
                                                {
                                                    NewURLParams.Append(CurrURLParam);
                                                }
                                                else
                                                {
                                                    NewURLParams.AppendFormat("&{0}", CurrURLParam);
                                                }

                                            }
                                        }
                                        // The kept parameters are encrypted with EncryptURL and
                                        // passed to a ShowNamedPopup call for the tenant's common
                                        // Tree.aspx page. That call becomes the link's new href.
                                        ChangesURL.AppendFormat("Javascript:ShowNamedPopup('/{0}/common/ASPX/Tree.aspx?Param={1}');", TenantName, ALSolutionCommonObj.EncryptURL(NewURLParams.ToString()));
                                        ((XmlElement)NrURLNode).SetAttribute("href", ChangesURL.ToString());
                                        // The hidden input's value holds the row's selected
                                        // entries as ID/text pairs. Those pairs are written to the
                                        // file path taken from SelectedValueListXML.
                                        NrURLNode = NamedHeirarchyDoc.SelectSingleNode("descendant::input[@type='hidden']");
                                        NHIDValuesString = NrURLNode.Attributes.GetNamedItem("value").Value;
                                        if (!string.IsNullOrEmpty(NHIDValuesString))
                                        {
                                            NHValueDataRoot.RemoveAll();
                                            // The separator pair is chosen by whether the string
                                            // contains the first entry of NHIDValueSeprator; if it
                                            // doesn't, the old pair is used. Empty pieces are
                                            // removed at both split levels.
                                            if (NHIDValuesString.Contains(NHIDValueSeprator[0]))
                                            {
                                                CurrentNHValueSeprator = NHValueSeprator;
                                                CurrentNHIDValueSeprator = NHIDValueSeprator;
                                            }
                                            else
                                            {
                                                CurrentNHValueSeprator = OldNHValueSeprator;
                                                CurrentNHIDValueSeprator = OldNHIDValueSeprator;
                                            }

                                            foreach (string NamedHeirarchyValue in NHIDValuesString.Split(CurrentNHValueSeprator, System.StringSplitOptions.RemoveEmptyEntries))
                                            {
                                                // Each piece must yield at least two parts, or the
                                                // indexing throws and the whole load stops silently.
                                                // Part 0 becomes the ID attribute, part 1 the Text
                                                // attribute, and any further parts are ignored.
                                                CurrentNHRelItems = NamedHeirarchyValue.Split(CurrentNHIDValueSeprator, System.StringSplitOptions.RemoveEmptyEntries);

                                                NHValueNode = NHValueDataDoc.CreateElement("Value");
                                                ((XmlElement)NHValueNode).SetAttribute("ID", CurrentNHRelItems[0]);
                                                ((XmlElement)NHValueNode).SetAttribute("Text", CurrentNHRelItems[1]);
                                                NHValueDataRoot.AppendChild(NHValueNode);
                                            }
                                            // Nothing is saved when the hidden value is empty, so
                                            // any earlier file at that path stays as it was.
                                            NHValueDataDoc.Save(NHValueListFilePath);
                                        }
                                    }
                                    // The rebuilt markup goes back as text, the same way it was
                                    // read from the column.
                                    DataUrlNode.InnerText = NamedHeirarchyDoc.InnerXml;
                                }
                            }
                            // The Data is imported into the state document that owns the list
                            // node, so this also works when the list had no Data before.
                            ListNode.AppendChild(ListNode.OwnerDocument.ImportNode(PQDataNode, true));

                            // NumberOfRows is set from the Row count of the saved Data; for three
                            // saved rows it becomes "3".
                            UpdatedRowsCount = Convert.ToUInt64(PQDataNode.SelectNodes("Group/Row").Count);
                            ((XmlElement)ListNode).SetAttribute("NumberOfRows", UpdatedRowsCount.ToString());

                            // The updated state is stored by passing the state node's inner markup
                            // back through SetStateData for the same list type.
                            AdvSearchStateObject.SetStateData(m_ListType, StateNode.InnerXml);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Gets the name of the predefined query name and description.
        /// </summary>
        /// <param name="PredefinedQueryID">The predefined query ID.</param>
        /// <param name="QueryName">Name of the query.</param>
        /// <param name="QueryDescription">The query description.</param>
        /// <returns></returns>
        public string GetPredefinedQueryNameAndDesc(string PredefinedQueryID, ref string QueryName, ref string QueryDescription)
        {
            XmlNode PredefinedQueryNode = null;


            try
            {

                XPath.Remove(0, XPath.Length);
                // This uses the same unquoted numeric match as AppendPredefinedQueryToEmptyList,
                // but searched at any depth. When no record matches, QueryName and
                // QueryDescription keep their incoming values and null is returned.
                XPath.AppendFormat("//DAM_ADVANCEDSEARCHQUERY/QUERYID[text()={0}]", PredefinedQueryID);
                PredefinedQueryNode = PredefinedQueryListDoc.SelectSingleNode(XPath.ToString());

                if (null != PredefinedQueryNode)
                {
                    // The matched node is QUERYID, so NAME and DESCRIPTION are read from its
                    // parent. A record missing DESCRIPTION throws after QueryName has already been
                    // set, and the message is returned.
                    QueryName = PredefinedQueryNode.ParentNode.SelectSingleNode("NAME").InnerText;
                    QueryDescription = PredefinedQueryNode.ParentNode.SelectSingleNode("DESCRIPTION").InnerText;
                }

            }
            catch (Exception ExcepObj)
            {
                return ExcepObj.Message;
            }
            return null;
        }

        /// <summary>
        /// Gets the advanced search input XML for last search result.
        /// </summary>
        /// <param name="SearchConfigXMLPath">The search config XML path.</param>
        /// <param name="LastSearchResultXMLPath">The last search result XML path.</param>
        /// <param name="SearchInputXML">The search input XML.</param>
        /// <returns></returns>
        public string GetAdvancedSearchInputXMLforLastSearchResult(string SearchConfigXMLPath, string LastSearchResultXMLPath, ref string SearchInputXML)
        {
            // Builds a search request covering the items of the last search result. The result
            // file's IDs are split into digital asset and collection lists, and each non-empty
            // list is written as a filter value into its search configuration. The SEARCH element
            // that PrepareSearchInputXml produces is then appended. The result is
            // <INPUTXML>{session info}<SEARCHCOLLECTION>…</SEARCHCOLLECTION></INPUTXML>, with an
            // empty collection when neither list has IDs.
            string DigitalAssetIDs = null;
            string CollectionIDs = null;
            string NodeIDs = null;

            XmlNode SourceNode = null;
            XmlNode DigitalAssetNode = null;
            XmlNode FilterValueListNode = null;

            XmlNode FilterObjectNode = null;
            XmlNode SearchFieldsTargetNode = null;
            XmlNode ColumnNode = null;

            XmlDocument SourceDoc = null;
            XmlDocument SearchDoc = null;

            StringBuilder ReturnXML = null;
            // This local builder shadows the shared XPath field, so the field is left untouched.
            StringBuilder XPath = null;

            DAMHelper ObjDAMHelper = null;

           

            SearchConfiguration ObjSearchConfiguration = null;

            string SortOrder = null;
            string SortColumn = null;
            string ReturnValue = null;
            try
            {
                SourceDoc = new XmlDocument();
                XPath = new StringBuilder();
                ReturnXML = new StringBuilder();
                ObjDAMHelper = new DAMHelper(SessionID, UserID, TenantName, CurrentLanguage);
                ObjSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                SearchDoc = new XmlDocument();
                // The loaded configuration is edited in memory only; the file at
                // SearchConfigXMLPath is not saved back.
                SourceDoc.Load(SearchConfigXMLPath);
                ReturnXML.AppendFormat("<INPUTXML>{0}<SEARCHCOLLECTION>", GetSessionInfoNode());

                //if Sorting applied
                if (!string.IsNullOrEmpty(SortArguments.SortColumn))
                {
                    // The column and the order fall back separately. With no sort set, the asset
                    // search is sorted by NAME ascending; with only a column set, that column is
                    // sorted ascending.
                    SortColumn = SortArguments.SortColumn;
                }
                else
                {
                    SortColumn = "NAME";
                }

                if (!string.IsNullOrEmpty(SortArguments.SortOrder))
                {
                    SortOrder = SortArguments.SortOrder;
                }
                else
                {
                    SortOrder = "ASC";
                }

                // GetCommaSeperatedIDList fills node, collection and asset ID lists from the
                // result file; the node IDs are not used here.
                ObjDAMHelper.GetCommaSeperatedIDList(LastSearchResultXMLPath, null, ref NodeIDs, ref CollectionIDs, ref DigitalAssetIDs);
                if (!string.IsNullOrEmpty(DigitalAssetIDs))
                {
                    // The asset IDs replace the FilterValue text of the DIGITALASSETID filter, and
                    // the sort column and order are set as attributes on the DIGITALASSET search
                    // target.
                    SourceNode = SourceDoc.SelectSingleNode("//Configuration[@ID='Get_DigitalAssets_BySimpleSearch']");
                    if (null != SourceNode)
                    {
                        DigitalAssetNode = SourceNode.SelectSingleNode("SearchTarget[@ObjectName='DIGITALASSET']");
                        if (null != DigitalAssetNode)
                        {
                            ((XmlElement)DigitalAssetNode).SetAttribute("SortColumn", SortColumn);
                            ((XmlElement)DigitalAssetNode).SetAttribute("SortOrder", SortOrder);
                            XPath.Remove(0, XPath.Length);
                            XPath.Append("SearchFilters/TargetObject[@ObjectName='DIGITALASSET']/Filter[@Name='DIGITALASSETID']/FilterValueList/FilterValue");
                            FilterValueListNode = DigitalAssetNode.SelectSingleNode(XPath.ToString());
                            if (null != FilterValueListNode && !string.IsNullOrEmpty(DigitalAssetIDs))
                            {
                                FilterValueListNode.InnerText = DigitalAssetIDs;
                            }

                            // If the sort column is not among the requested DIGITALASSET fields, a
                            // Column element with that name is added, so the sort field is always
                            // requested.
                            FilterObjectNode = SourceNode.SelectSingleNode("SearchFields/TargetObject[@ObjectName='DIGITALASSET']");
                            if (FilterObjectNode != null)
                            {
                                XPath.Remove(0, XPath.Length);
                                XPath.AppendFormat("Column[@Name='{0}']", SortColumn);
                                ColumnNode = FilterObjectNode.SelectSingleNode(XPath.ToString());
                                if (ColumnNode == null)
                                {
                                    ColumnNode = SourceDoc.CreateElement("Column");
                                    ((XmlElement)ColumnNode).SetAttribute("Name", SortColumn);
                                    FilterObjectNode.AppendChild(ColumnNode);
                                }
                            }

                        }

                        // PrepareSearchInputXml writes into SearchDoc, and the first SEARCH under
                        // SEARCHCOLLECTION is copied out. This runs even when the DIGITALASSET
                        // target is absent; if no SEARCH comes out, the null access throws and the
                        // message is returned.
                        ObjSearchConfiguration.PrepareSearchInputXml(SourceNode, null, SearchDoc);
                        ReturnXML.Append(SearchDoc.SelectSingleNode("//SEARCHCOLLECTION/SEARCH").OuterXml);
                    }
                }

                // Modifiy SearchFilters for Collections
                if (!string.IsNullOrEmpty(CollectionIDs))
                {
                    // A fresh document keeps the asset search from the first call out of the
                    // collection lookup below.
                    SearchDoc = new XmlDocument();
                    SourceNode = SourceDoc.SelectSingleNode("//Configuration[@ID='Get_Collection_BySimpeSearch']");
                    if (null != SourceNode)
                    {
                        // Unlike the asset branch, no sort settings or extra columns are applied
                        // here; only the COLLECTIONID filter value is replaced.
                        DigitalAssetNode = SourceNode.SelectSingleNode("SearchTarget[@ObjectName='COLLECTION']");
                        if (null != DigitalAssetNode)
                        {
                            XPath.Remove(0, XPath.Length);
                            XPath.Append("SearchFilters/TargetObject[@ObjectName='COLLECTION']/Filter[@Name='COLLECTIONID']/FilterValueList/FilterValue");
                            FilterValueListNode = DigitalAssetNode.SelectSingleNode(XPath.ToString());
                            if (null != FilterValueListNode && !string.IsNullOrEmpty(CollectionIDs))
                            {
                                FilterValueListNode.InnerText = CollectionIDs;
                            }
                        }
                        ObjSearchConfiguration.PrepareSearchInputXml(SourceNode, null, SearchDoc);
                        ReturnXML.Append(SearchDoc.SelectSingleNode("//SEARCHCOLLECTION/SEARCH").OuterXml);
                    }
                }
                ReturnXML.Append("</SEARCHCOLLECTION></INPUTXML>");

                // SearchInputXML is assigned only after the whole request is built, so on an
                // exception it keeps its incoming value.
                SearchInputXML = ReturnXML.ToString();
            }
            catch (Exception ExcepObj)
            {
                ReturnValue = ExcepObj.Message;
            }
            return ReturnValue;
        }

        /// <summary>
        /// Gets the predefined search queries from XML.
        /// </summary>
        /// <param name="PredefinedSearchQueries">The predefined search queries.</param>
        /// <returns></returns>
        public string GetPredefinedSearchQueriesFromXml(out SortedDictionary<string, string> PredefinedSearchQueries)
        {
            string FacetValue = null;
            string QueryIDValue = null;
            PredefinedSearchQueries = null;
            try
            {
                // Unlike GetPredefinedSearchQueries, this replaces PredefinedQueryListDoc with a
                // new document loaded from the cache file and refreshes PredefinedSearchQueryNodes
                // first. If the file is missing or malformed, the load throws before the
                // dictionary exists, so the caller gets the message and a null dictionary.
                PredefinedQueryListDoc = new XmlDocument();
                PredefinedQueryListDoc.Load(PredefinedQueryListFilePath.ToString());
                PredefinedSearchQueryNodes = PredefinedQueryListDoc.SelectNodes("USERCOLLECTION/USER/USER_DAM_ADVANCEDSEARCHQUERY/DAM_ADVANCEDSEARCHQUERY");

                PredefinedSearchQueries = new SortedDictionary<string, string>();
                foreach (XmlNode FacetNode in PredefinedSearchQueryNodes)
                {
                    FacetValue = FacetNode.SelectSingleNode("NAME").InnerText;
                    QueryIDValue = FacetNode.SelectSingleNode("QUERYID").InnerText;
                    // As in GetPredefinedSearchQueries, a repeated name keeps the first ID in
                    // document order.
                    if (!PredefinedSearchQueries.ContainsKey(FacetValue))
                    {
                        PredefinedSearchQueries.Add(FacetValue, QueryIDValue);
                    }
                }
            }
            catch (Exception ExcepObj)
            {
                return ExcepObj.Message;

            }
            return null;
        }

        /// <summary>
        /// Gets the predefine query.
        /// </summary>
        /// <param name="PredefinedQueryID">The predefined query ID.</param>
        /// <param name="PredefinedQueryXml">The predefined query XML.</param>
        /// <returns></returns>
        public string GetPredefineQuery(string PredefinedQueryID, ref string PredefinedQueryXml)
        {
            // Both the ref parameter and the return value receive the fetched query XML, so here
            // the return value is data rather than an error message.
            PredefinedQueryXml = GetPredefineQuery(PredefinedQueryID);
            return PredefinedQueryXml;
        }
        #endregion

        /// <summary>
        /// Gets the field attributes.
        /// </summary>
        /// <param name="TypeName">Name of the type.</param>
        /// <param name="ObjectType">Type of the object.</param>
        /// <param name="FieldName">Name of the field.</param>
        /// <param name="RelationshipName">Name of the relationship.</param>
        /// <param name="DisplayName">The display name.</param>
        private void GetFieldAttributes(string TypeName, string ObjectType, string FieldName, string RelationshipName, out string DisplayName)
        {
            // Finds a field's display name in the configuration under SourceConfigRootNode.
            // DisplayName stays null when that root is null, when no lookup applies or finds the
            // field, or when the field has no DISPLAYNAME.
            XmlNode TargetNode = null;
            XmlNode DisplayNode = null;
            DisplayName = null;

            if (null != SourceConfigRootNode)
            {
                // if Relationship Name is same as the Facet Name i.e the Field is belonging to Facet
                if (TypeName.Equals(RelationshipName))
                {
                    // On this branch the field is searched among target entity fields anywhere
                    // below the root. Otherwise, only for the ENTITY object type, the
                    // RELATEDENTITY named TypeName is found first and the field is searched in its
                    // own FIELDCOLLECTION; any other object type leaves TargetNode null.
                    TargetNode = SourceConfigRootNode.SelectSingleNode("//TARGETENTITY/FIELDCOLLECTION/FIELD/NAME[text()='" + FieldName + "']");
                }
                else if (ObjectType.Equals("ENTITY"))
                {
                    TargetNode = SourceConfigRootNode.SelectSingleNode("//RELATEDENTITY/NAME[text()='" + TypeName + "']");
                    TargetNode = TargetNode.ParentNode.SelectSingleNode("FIELDCOLLECTION/FIELD/NAME[text()='" + FieldName + "']");
                }
                if (null != TargetNode)
                {
                    // The match is the NAME element, so DISPLAYNAME is looked for beside it in the
                    // same field record.
                    DisplayNode = TargetNode.ParentNode.SelectSingleNode("DISPLAYNAME");
                    if (null != DisplayNode)
                    {
                        // With a DisplayTextID attribute, the name comes from the ALResource
                        // localization for this tenant; without one, the element's text is used as
                        // it stands.
                        if (null != DisplayNode.Attributes["DisplayTextID"])
                        {
                            DisplayName = Welbeza.Localization.GetString("ALResource", TenantName, DisplayNode.Attributes["DisplayTextID"].Value);
                        }
                        else
                        {
                            DisplayName = DisplayNode.InnerText;
                        }
                    }
                }
            }
        }
    }
}
