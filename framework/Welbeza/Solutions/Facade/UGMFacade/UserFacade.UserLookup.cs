using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza.Services.Engines;
using Welbeza.Services.Engines.UGMEngine;

namespace Welbeza.Solutions.Facade.UGMFacade
{
    // Part 011's members of UserFacade. Group membership in the store is GroupEngine's: a GROUP record holds
    // <GROUP_MEMBERUSER TYPE="RELATION" OBJECT="USER">user ID</GROUP_MEMBERUSER> and names the group it sits under
    // in PARENTGROUPID.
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
        /// The users a SEARCH XML finds, as SEARCHOUTPUTXML/USERCOLLECTION/USER. Returns null, or the search error.
        /// </summary>
        public string GetUserList(string SearchXML, ref string UserListXML)
        {
            string Error = new WelbezaSearch(System.Convert.ToUInt64(this.UserID), CurrentLanguage, TenantName).GetHierarchialDataEx(SearchXML, ref UserListXML);
            return string.IsNullOrEmpty(Error) ? null : Error;
        }

        /// <summary>
        /// The members (USERCOLLECTION/USER) of the groups whose GROUPIDs GroupListXML holds and, unless
        /// DirectMembersOnly, of every group under them.
        /// </summary>
        public string GetAllUsersFromGroupHierarchyByGroupID(string GroupListXML, bool DirectMembersOnly, ref string UserListXML)
        {
            XmlDocument Input = new XmlDocument();
            List<string> GroupIDs = new List<string>();
            StringBuilder Users = new StringBuilder("<USERCOLLECTION>");

            Input.LoadXml(GroupListXML);
            foreach (XmlNode GroupID in Input.SelectNodes("//GROUPID"))
            {
                GroupIDs.Add(GroupID.InnerText);
            }
            foreach (XmlElement User in new GroupEngine(System.Convert.ToUInt64(this.UserID), CurrentLanguage, TenantName).GetMembers(GroupIDs, !DirectMembersOnly))
            {
                Users.Append(User.OuterXml);
            }
            UserListXML = Users.Append("</USERCOLLECTION>").ToString();
            return null;
        }
    }
}
