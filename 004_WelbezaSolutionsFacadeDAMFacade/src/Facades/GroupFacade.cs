using System;
using Welbeza.Services.Engines.UGMEngine;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// User groups, from the tenant's entity store as the group engine keeps them (a GROUP record links its users
    /// through GROUP_MEMBERUSER and names its parent group in PARENTGROUPID).
    /// </summary>
    public class GroupFacade : BaseFacade
    {
        public GroupFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// The groups of the user and all their parent groups as GROUPCOLLECTION/GROUP/GROUPID.
        /// </summary>
        public string GetHierarchyForUser(string ForUserID, ref string HierarchyXml)
        {
            string Groups;
            string ErrorXml = new GroupEngine(Convert.ToUInt64(UserID), CurrentLanguage, TenantName).GetHierarchyForUser(ForUserID, out Groups);
            if (ErrorXml == null)
            {
                HierarchyXml = Groups ?? "<GROUPCOLLECTION></GROUPCOLLECTION>";
            }
            return ErrorXml;
        }
    }
}
