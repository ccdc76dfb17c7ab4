using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza.Services.Engines;

namespace Welbeza.Solutions.Facade.UGMFacade
{
    // Part 011's members of UserFacade. Group membership in the store: a USER record holds
    // <GROUP_MEMBERUSER TYPE="RELATION" OBJECT="GROUP">group ID</GROUP_MEMBERUSER>; a GROUP record names
    // the group it sits under in PARENTGROUPID.
    public partial class UserFacade
    {
        /// <summary>
        /// The user's record as USERCOLLECTION/USER. Returns null, or error XML when there is no such user.
        /// </summary>
        public string GetUser(ulong UserID, string UserAttributesXML, string AssociationXML, ref string UserXML)
        {
            XmlElement User = EntityStore.FindRecord(new EntityStore(TenantName).Load("USER"), "USER", UserID.ToString());
            if (User == null)
            {
                return ALSolutionCommon.PrepareErrorXML("User " + UserID + " not found.");
            }
            UserXML = "<USERCOLLECTION>" + User.OuterXml + "</USERCOLLECTION>";
            return null;
        }

        /// <summary>
        /// The users a SEARCH XML finds (search engine answer). Returns null, or the search error.
        /// </summary>
        public string GetUserList(string SearchXML, ref string UserListXML)
        {
            string Error = new WelbezaSearch(System.Convert.ToUInt64(this.UserID), CurrentLanguage, TenantName).GetHierarchialData(SearchXML, ref UserListXML);
            return string.IsNullOrEmpty(Error) ? null : Error;
        }

        /// <summary>
        /// The members (USERCOLLECTION/USER) of the groups whose GROUPIDs GroupListXML holds and, unless
        /// DirectMembersOnly, of every group under them.
        /// </summary>
        public string GetAllUsersFromGroupHierarchyByGroupID(string GroupListXML, bool DirectMembersOnly, ref string UserListXML)
        {
            EntityStore Store = new EntityStore(TenantName);
            XmlDocument Input = new XmlDocument();
            XmlDocument Groups = Store.Load("GROUP");
            List<string> GroupIDs = new List<string>();
            StringBuilder Users = new StringBuilder("<USERCOLLECTION>");

            Input.LoadXml(GroupListXML);
            foreach (XmlNode GroupID in Input.SelectNodes("//GROUPID"))
            {
                if (!GroupIDs.Contains(GroupID.InnerText.Trim()))
                {
                    GroupIDs.Add(GroupID.InnerText.Trim());
                }
            }
            for (int Index = 0; !DirectMembersOnly && Index < GroupIDs.Count; Index++)
            {
                foreach (XmlNode SubGroup in Groups.DocumentElement.SelectNodes("GROUP[PARENTGROUPID='" + GroupIDs[Index] + "']/GROUPID"))
                {
                    if (!GroupIDs.Contains(SubGroup.InnerText.Trim()))
                    {
                        GroupIDs.Add(SubGroup.InnerText.Trim());
                    }
                }
            }
            foreach (XmlNode User in Store.Load("USER").DocumentElement.SelectNodes("USER"))
            {
                foreach (XmlNode Membership in User.SelectNodes("GROUP_MEMBERUSER"))
                {
                    if (GroupIDs.Contains(Membership.InnerText.Trim()))
                    {
                        Users.Append(User.OuterXml);
                        break;
                    }
                }
            }
            UserListXML = Users.Append("</USERCOLLECTION>").ToString();
            return null;
        }
    }
}
