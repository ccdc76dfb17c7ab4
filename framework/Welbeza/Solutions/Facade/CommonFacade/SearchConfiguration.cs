using System;
using Welbeza.Services.Engines;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// The facades' search: hands each search on to the search engine (WelbezaSearch) of the caller's tenant.
    /// </summary>
    public partial class SearchConfiguration : BaseFacade
    {
        public SearchConfiguration(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        private WelbezaSearch GetSearchEngine()
        {
            ulong userID = 0;
            ulong.TryParse(UserID, out userID);
            return new WelbezaSearch(userID, CurrentLanguage, TenantName);
        }

        /// <summary>
        /// Runs a SEARCH; returns null on success with the result collection in OutputXML, else the error XML.
        /// </summary>
        public string GetHierarchialData(string InputXML, ref string OutputXML)
        {
            return GetSearchEngine().GetHierarchialData(InputXML, ref OutputXML);
        }

        /// <summary>
        /// Runs a navigation-path search collection; OutputXML gets SEARCHOUTPUTXML with each result.
        /// </summary>
        public string DoSearch(string InputXML, ref string OutputXML)
        {
            return GetSearchEngine().DoSearch(InputXML, ref OutputXML);
        }
    }
}
