using System;
using System.Text;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// User groups, from the tenant's entity store: a USER record links its groups through
    /// USER_GROUP relationship elements, a GROUP record its parent group through PARENTGROUPID.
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
            EntityStore Store = new EntityStore(TenantName);
            XmlElement User = EntityStore.FindRecord(Store.Load("USER"), "USER", ForUserID);
            XmlDocument Groups = Store.Load("GROUP");
            StringBuilder Output = new StringBuilder("<GROUPCOLLECTION>");
            System.Collections.Generic.List<string> Seen = new System.Collections.Generic.List<string>();

            if (User == null)
            {
                return ALSolutionCommon.PrepareErrorXML("User " + ForUserID + " not found.");
            }
            foreach (XmlNode Link in User.SelectNodes("USER_GROUP"))
            {
                string GroupID = Link.InnerText.Trim();
                while (!string.IsNullOrEmpty(GroupID) && !Seen.Contains(GroupID))
                {
                    Seen.Add(GroupID);
                    Output.AppendFormat("<GROUP><GROUPID>{0}</GROUPID></GROUP>", System.Security.SecurityElement.Escape(GroupID));
                    XmlElement Group = EntityStore.FindRecord(Groups, "GROUP", GroupID);
                    XmlNode Parent = Group == null ? null : Group.SelectSingleNode("PARENTGROUPID");
                    GroupID = Parent == null ? null : Parent.InnerText.Trim();
                }
            }
            HierarchyXml = Output.Append("</GROUPCOLLECTION>").ToString();
            return null;
        }
    }
}
