using System.Collections.Generic;
using System.Xml;

namespace Welbeza.Services.Engines.UGMEngine
{
    /// <summary>
    /// Groups and their users, from the tenant's entity store: a USER record links each of its groups
    /// through a USER_GROUP relationship element holding the group's ID.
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
            List<XmlElement> members = new List<XmlElement>();
            EntityStore store = new EntityStore(m_TenantName);

            foreach (XmlElement user in store.Load("USER").DocumentElement.SelectNodes("USER"))
            {
                foreach (XmlNode link in user.SelectNodes("USER_GROUP"))
                {
                    if (link.InnerText.Trim() == GroupID.Trim())
                    {
                        members.Add(user);
                        break;
                    }
                }
            }
            if (members.Count != 1)
            {
                return false;
            }
            UserID = members[0].SelectSingleNode("USERID").InnerText.Trim();
            UserName = ALCommon.FormatUserName(members[0].OuterXml, m_TenantName, m_Language);
            return true;
        }
    }
}
