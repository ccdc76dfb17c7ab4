using System;
using System.Collections.Generic;
using System.Xml;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>
    /// Helpers over DAM search results.
    /// </summary>
    public class DAMHelper : BaseFacade
    {
        public DAMHelper(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// Reads a search result (file SearchResultXMLPath, or the XML SearchResultXML when given)
        /// and gives the IDs of its sections, collections and digital assets as comma lists
        /// (SEARCHOUTPUTXML/SECTIONCOLLECTION/SECTION/SECTIONID, COLLECTIONCOLLECTION/COLLECTION/COLLECTIONID,
        /// DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID).
        /// </summary>
        public void GetCommaSeperatedIDList(string SearchResultXMLPath, string SearchResultXML, ref string NodeIDs, ref string CollectionIDs, ref string DigitalAssetIDs)
        {
            XmlDocument SearchResult = new XmlDocument();
            if (!string.IsNullOrEmpty(SearchResultXML))
            {
                SearchResult.LoadXml(SearchResultXML);
            }
            else
            {
                SearchResult.Load(SearchResultXMLPath);
            }
            NodeIDs = JoinIDs(SearchResult, "SEARCHOUTPUTXML/SECTIONCOLLECTION/SECTION/SECTIONID");
            CollectionIDs = JoinIDs(SearchResult, "SEARCHOUTPUTXML/COLLECTIONCOLLECTION/COLLECTION/COLLECTIONID");
            DigitalAssetIDs = JoinIDs(SearchResult, "SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
        }

        private static string JoinIDs(XmlDocument SearchResult, string XPath)
        {
            List<string> IDs = new List<string>();
            foreach (XmlNode IDNode in SearchResult.SelectNodes(XPath))
            {
                IDs.Add(IDNode.InnerText.Trim());
            }
            return string.Join(",", IDs.ToArray());
        }
    }
}
