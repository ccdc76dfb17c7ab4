using Welbeza.Solutions.Facade.TMSFacade;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Tenant configuration lookups used by the planner.
    /// </summary>
    public class Configuration : BaseFacade
    {
        public Configuration(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// All values of the named hierarchy NamedHierarchyName, obsolete ones included, as
        /// ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE/{NAMEDHIERARCHYID,NAME,DISPLAYTEXTID,PARENTID}.
        /// </summary>
        public string GetNamedHierarchyByName(string NamedHierarchyName, ref string NamedHierarchyXML)
        {
            NHFacade namedHierarchyFacade = new NHFacade(SessionID, UserID, TenantName, CurrentLanguage);
            return namedHierarchyFacade.GetNamedHierarchyValues(NamedHierarchyName, true, false, ref NamedHierarchyXML);
        }
    }
}
