using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Welbeza.Services.Engines.UGMEngine
{
    /// <summary>
    /// Groups and their users, from the tenant's entity store. A GROUP record links each of its member users through
    /// GROUP_MEMBERUSER (relationship elements holding the user's ID) and names the group it sits under in PARENTGROUPID.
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
            List<XmlElement> members = GetMembers(new[] { GroupID }, false);
            if (members.Count != 1)
            {
                return false;
            }
            UserID = members[0].SelectSingleNode("USERID").InnerText.Trim();
            UserName = ALCommon.FormatUserName(members[0].OuterXml, m_TenantName, m_Language);
            return true;
        }

        /// <summary>
        /// The USER records of the members of the groups and, with IncludeSubGroups, of every group below them; each once.
        /// </summary>
        public List<XmlElement> GetMembers(IEnumerable<string> GroupIDs, bool IncludeSubGroups)
        {
            EntityStore store = new EntityStore(m_TenantName);
            List<XmlElement> groups = store.Load("GROUP").DocumentElement.SelectNodes("GROUP").Cast<XmlElement>().ToList();
            XmlDocument users = store.Load("USER");
            List<string> groupIDs = GroupIDs.Select(id => id.Trim()).Distinct().ToList();
            List<XmlElement> members = new List<XmlElement>();
            for (int index = 0; IncludeSubGroups && index < groupIDs.Count; index++)
            {
                foreach (XmlElement subGroup in groups.Where(g => Text(g, "PARENTGROUPID") == groupIDs[index]))
                {
                    if (!groupIDs.Contains(Text(subGroup, "GROUPID")))
                    {
                        groupIDs.Add(Text(subGroup, "GROUPID"));
                    }
                }
            }
            foreach (XmlElement group in groups.Where(g => groupIDs.Contains(Text(g, "GROUPID"))))
            {
                foreach (XmlNode link in group.SelectNodes("GROUP_MEMBERUSER"))
                {
                    XmlElement user = EntityStore.FindRecord(users, "USER", link.InnerText.Trim());
                    if (user != null && !members.Contains(user))
                    {
                        members.Add(user);
                    }
                }
            }
            return members;
        }

        private static string Text(XmlNode Record, string FieldName)
        {
            XmlNode field = Record.SelectSingleNode(FieldName);
            return field == null ? "" : field.InnerText.Trim();
        }
    }
}
