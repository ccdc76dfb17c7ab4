using System;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// The user's sort choice for a list: the column to sort on and ASC or DESC. Both stay null
    /// until a page sets them; the facades then use their own defaults.
    /// </summary>
    public class SortArgumentList : BaseFacade
    {
        public string SortColumn;
        public string SortOrder;

        public SortArgumentList(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }
    }
}
