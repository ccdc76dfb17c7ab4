// Stand-in for the named hierarchy engine (taxonomy management): the values of a named hierarchy are the
// NAMEDHIERARCHY records of the tenant's entity store, read as NHFacade reads them.
using Welbeza.Solutions.Facade.TMSFacade;

namespace Welbeza.Services.Engines.TMSEngine
{
    public class NHEngine
    {
        private ulong m_UserID;
        private string m_Language;
        private string m_TenantName;

        public NHEngine(ulong UserID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        /// <summary>
        /// The values as ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE[NAMEDHIERARCHYID, NAME, DISPLAYTEXTID, PARENTID]:
        /// obsolete ones only with IncludeInactive, those below the first level only with IncludeChildren.
        /// </summary>
        public string GetNamedHierarchyValues(string HierarchyName, bool IncludeInactive, bool IncludeChildren, ref string NamedHierarchyXML)
        {
            return new NHFacade("0", m_UserID.ToString(), m_TenantName, m_Language).GetNamedHierarchyValues(HierarchyName, IncludeInactive, !IncludeChildren, ref NamedHierarchyXML);
        }
    }
}
