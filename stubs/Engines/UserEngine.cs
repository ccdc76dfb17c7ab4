// Stand-in for the user directory (UGM engine, an LDAP-like user store): users and their groups are read
// from the tenant's entity store, in the form of GroupEngine (GROUP records link their users through GROUP_MEMBERUSER).
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Welbeza.Services.Engines.UGMEngine
{
    public class UserEngine
    {
        private ulong m_UserID;
        private string m_Language;
        private string m_TenantName;

        public UserEngine(ulong UserID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_Language = Language;
            m_TenantName = TenantName;
        }

        /// <summary>
        /// The user with the fields that AttributeXML names (its root's child elements), as &lt;USER&gt;&lt;USERID/&gt;...&lt;/USER&gt;.
        /// </summary>
        public string GetUser(ulong UserID, string AttributeXML, string AssociationXML, ref string UserXML)
        {
            XmlElement user = EntityStore.FindRecord(new EntityStore(m_TenantName).Load("USER"), "USER", UserID.ToString());
            if (user == null)
            {
                return "<ERRORCOLLECTION><ERROR><ERRORCODE>UGMENGINE_USER_NOT_FOUND</ERRORCODE><MESSAGE>" + UserID + "</MESSAGE></ERROR></ERRORCOLLECTION>";
            }
            StringBuilder result = new StringBuilder("<USER><USERID>" + UserID + "</USERID>");
            XmlDocument attributes = new XmlDocument();
            attributes.LoadXml(string.IsNullOrEmpty(AttributeXML) ? "<USER/>" : AttributeXML);
            foreach (XmlNode attribute in attributes.DocumentElement.ChildNodes)
            {
                if (attribute.NodeType == XmlNodeType.Element && attribute.Name != "USERID")
                {
                    XmlNode field = user.SelectSingleNode(attribute.Name);
                    result.Append(field == null ? "<" + attribute.Name + "/>" : field.OuterXml);
                }
            }
            UserXML = result.Append("</USER>").ToString();
            return null;
        }

        /// <summary>
        /// The users of the groups in GroupListXML (&lt;GROUPLIST&gt;&lt;GROUPID/&gt;...) and, with IncludeSubGroups, of the groups
        /// below them, each once, as USERCOLLECTION/USER[USERID, FIRSTNAME, LASTNAME, EMAILID].
        /// </summary>
        public string GetAllUsersFromGroupHierarchyByGroupID(string GroupListXML, bool IncludeSubGroups, ref string UserCollectionXML)
        {
            XmlDocument groupList = new XmlDocument();
            groupList.LoadXml(GroupListXML);
            List<string> groups = new List<string>();
            foreach (XmlNode group in groupList.DocumentElement.SelectNodes("GROUPID"))
            {
                groups.Add(group.InnerText);
            }
            StringBuilder result = new StringBuilder("<USERCOLLECTION>");
            foreach (XmlElement user in new GroupEngine(m_UserID, m_Language, m_TenantName).GetMembers(groups, IncludeSubGroups))
            {
                result.Append("<USER>");
                foreach (string field in new[] { "USERID", "FIRSTNAME", "LASTNAME", "EMAILID" })
                {
                    XmlNode value = user.SelectSingleNode(field);
                    result.Append(value == null ? "<" + field + "/>" : value.OuterXml);
                }
                result.Append("</USER>");
            }
            UserCollectionXML = result.Append("</USERCOLLECTION>").ToString();
            return null;
        }
    }
}
