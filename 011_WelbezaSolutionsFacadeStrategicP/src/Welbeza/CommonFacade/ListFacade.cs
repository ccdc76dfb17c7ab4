namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Facade of the list screens. Part 011 only builds it with the session values.
    /// </summary>
    public class ListFacade : BaseFacade
    {
        public ListFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }
    }
}
