using System.Collections.Generic;
using System.Xml;

namespace Welbeza.Services.Engines.UGMEngine
{
    /// <summary>
    /// Groups and their users, from the tenant's entity store. A user belongs to a group when the USER record links
    /// it through USER_GROUP, or the GROUP record links the user through GROUP_MEMBERUSER (relationship elements
    /// holding the related record's ID).
    /// </summary>
    public partial class GroupEngine
    {
        private ulong m_UserID;
        private string m_Language;
        private string m_TenantName;

        public GroupEngine(ulong UserID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        /// <summary>
        /// True when exactly one user belongs to the group; UserID and UserName then name that user.
        /// </summary>
        public bool checkIfSingleUserExistsforGroup(string GroupID, ref string UserID, ref string UserName)
        {
            EntityStore store = new EntityStore(m_TenantName);
            XmlDocument users = store.Load("USER");
            XmlElement group = EntityStore.FindRecord(store.Load("GROUP"), "GROUP", GroupID.Trim());
            List<string> memberIDs = new List<string>();
            XmlElement member;

            foreach (XmlElement user in users.DocumentElement.SelectNodes("USER"))
            {
                foreach (XmlNode link in user.SelectNodes("USER_GROUP"))
                {
                    XmlNode key = user.SelectSingleNode("USERID");
                    if (link.InnerText.Trim() == GroupID.Trim() && key != null && !memberIDs.Contains(key.InnerText.Trim()))
                    {
                        memberIDs.Add(key.InnerText.Trim());
                    }
                }
            }
            if (group != null)
            {
                foreach (XmlNode link in group.SelectNodes("GROUP_MEMBERUSER"))
                {
                    if (link.InnerText.Trim().Length > 0 && !memberIDs.Contains(link.InnerText.Trim()))
                    {
                        memberIDs.Add(link.InnerText.Trim());
                    }
                }
            }
            if (memberIDs.Count != 1)
            {
                return false;
            }
            member = EntityStore.FindRecord(users, "USER", memberIDs[0]);
            UserID = memberIDs[0];
            UserName = member == null ? string.Empty : ALCommon.FormatUserName(member.OuterXml, m_TenantName, m_Language);
            return true;
        }
    }
}
