/*
 * Walks the group store upward from one user. It first collects every group whose GROUP_MEMBERUSER
 * link names the user, then follows each group's PARENTGROUPID breadth-first until no new ID
 * appears. The found list doubles as the visited set, so each group is listed once. Groups come
 * out in the order first reached: the user's direct groups in store order, then their ancestors
 * level by level.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Welbeza.Services.Engines.UGMEngine
{
    public partial class GroupEngine
    {
        /// <summary>
        /// The groups that hold the user and, upwards, the groups that hold them (a GROUP record names its parent in
        /// PARENTGROUPID), as GROUPCOLLECTION/GROUP/GROUPID; null when the user has no group.
        /// </summary>
        public string GetHierarchyForUser(string UserID, out string GroupCollectionXML)
        {
            // Set first so that it stays null both on the error path and when the user belongs to
            // no group.
            GroupCollectionXML = null;
            EntityStore store = new EntityStore(m_TenantName);
            XmlElement user = EntityStore.FindRecord(store.Load("USER"), "USER", (UserID ?? "").Trim());
            if (user == null)
            {
                return "<ERROR><ERRORCODE>UGM_USER_NOT_FOUND</ERRORCODE><MESSAGE>" + System.Security.SecurityElement.Escape(UserID) + "</MESSAGE></ERROR>";
            }
            XmlDocument groups = store.Load("GROUP");
            List<string> found = new List<string>();
            Queue<string> pending = new Queue<string>();
            foreach (XmlNode group in groups.DocumentElement.SelectNodes("GROUP"))
            {
                foreach (XmlNode link in group.SelectNodes("GROUP_MEMBERUSER"))
                {
                    // The trimmed texts must match exactly, so case matters.
                    if (link.InnerText.Trim() == UserID.Trim())
                    {
                        pending.Enqueue(Text(group, "GROUPID"));
                    }
                }
            }
            while (pending.Count > 0)
            {
                string groupID = pending.Dequeue();
                // An empty ID ends that branch. An ID already found is skipped, which stops a
                // loop: G1 with parent G2 and G2 with parent G1 yields [G1, G2] and then stops.
                if (groupID.Length == 0 || found.Contains(groupID))
                {
                    continue;
                }
                found.Add(groupID);
                // A parent ID that names no stored group is still listed, but it is not followed
                // further.
                XmlElement group = EntityStore.FindRecord(groups, "GROUP", groupID);
                if (group != null)
                {
                    pending.Enqueue(Text(group, "PARENTGROUPID"));
                }
            }
            if (found.Count > 0)
            {
                StringBuilder result = new StringBuilder("<GROUPCOLLECTION>");
                foreach (string groupID in found)
                {
                    result.Append("<GROUP><GROUPID>" + System.Security.SecurityElement.Escape(groupID) + "</GROUPID></GROUP>");
                }
                GroupCollectionXML = result.Append("</GROUPCOLLECTION>").ToString();
            }
            return null;
        }
    }
}
