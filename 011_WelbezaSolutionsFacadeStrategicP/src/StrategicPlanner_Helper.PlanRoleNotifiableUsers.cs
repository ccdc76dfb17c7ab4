/*
 * Builds plan notification XML that lists which users to tell about a change to a plan's readers
 * or authors role. Each public method parses a users XML and a groups XML with XPath. It turns
 * selected groups into member user ids through a group search run by SearchConfiguration.DoSearch,
 * and keeps a Dictionary of ids already seen. Ids from the earlier blocks go into that dictionary
 * without output, and only ids from the final blocks that are not yet in it are written as
 * PLAN_READERS or PLAN_AUTHORS elements, so the order of the blocks decides who is listed. The ref
 * string goes in as input to PlanNotificationAdditionalInfo and comes back replaced by the
 * finished PLAN document.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.IO;
using System.Data;
using System.Collections.Generic;
using Welbeza.Solutions.Facade.CommonFacade;
namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        #region Methods
        #region Notifications
        /// <summary>
        /// Lists users to notify that they lose the role. Existing users (NEW='FALSE'), members of
        /// existing groups, members of new groups and new users are recorded first with no output.
        /// Then members of groups marked DISASSOCIATE='TRUE', followed by users marked
        /// DISASSOCIATE='TRUE', are written if not already seen. Example: user U1 is disassociated
        /// directly but is still in existing group G1, so the G1 search records U1 first and
        /// nothing is written for U1.
        /// </summary>
        public void NotifiableUsersRemove(string ListofUsers, string ListofGroups, string Role, ref string NotifyRemoveUser)
        {
            string searchOutputXml = null;
            SearchConfiguration ssMgr = null;
            StringBuilder sbSearchXml = null;
            string Groupid = null;
            XPathDocument doc = null;
            XPathDocument groupdoc = null;
            XPathDocument searchdoc = null;
            XPathNavigator newNav = null;
            XPathNavigator newNavGroup = null;
            XPathNavigator newNavSearch = null;
            XPathNodeIterator newIter = null;
            XPathNodeIterator newIterNew = null;
            XPathNodeIterator newIterDel = null;
            XPathNodeIterator newIterGroup = null;
            XPathNodeIterator newIterNewGroup = null;
            XPathNodeIterator newIterDelGroup = null;
            XPathNodeIterator newIterUser = null;
            // Used only as a set of user ids, and the int value is never read. Keys use the
            // default case-sensitive string comparer, so 'u1' and 'U1' count as two users.
            Dictionary<string, int> dicUsers = new Dictionary<string, int>();
            StringBuilder searchOutputXmlSb = null;
            string strRole = null;
            try
            {
                searchOutputXmlSb = new StringBuilder();
                searchOutputXmlSb.Append("<PLAN>");
                // The incoming value of the ref parameter goes to PlanNotificationAdditionalInfo,
                // and that result sits right after the opening tag. The same parameter is
                // overwritten with the whole document at the end.
                searchOutputXmlSb.Append(PlanNotificationAdditionalInfo(NotifyRemoveUser));

                // ToUpper makes the match case-insensitive, so 'readers' and 'Readers' both give
                // PLAN_READERS. A null Role throws here. Any other text leaves strRole null, and
                // strRole names every element written below.
                if (Role.ToUpper().Equals("READERS"))
                {
                    strRole = "PLAN_READERS";
                }
                else if (Role.ToUpper().Equals("AUTHORS"))
                {
                    strRole = "PLAN_AUTHORS";
                }

                //Users
                doc = new XPathDocument(new StringReader(ListofUsers));
                newNav = doc.CreateNavigator();
                newIter = newNav.Select("//USER[@NEW='FALSE']/USERID");
                newIterNew = newNav.Select("//USER[@NEW='TRUE']/USERID");
                // All three sets come from the same parsed document at any depth. A USER carrying
                // both NEW='FALSE' and DISASSOCIATE='TRUE' is in the first and third sets. Because
                // the first set is recorded before the third is read, such a user is never written
                // out.
                newIterDel = newNav.Select("//USER[@DISASSOCIATE='TRUE']/USERID");
                //Groups
                groupdoc = new XPathDocument(new StringReader(ListofGroups));
                newNavGroup = groupdoc.CreateNavigator();
                // A GROUP with neither a NEW nor a DISASSOCIATE attribute matches none of these
                // sets and is ignored.
                newIterGroup = newNavGroup.Select("//GROUP[@NEW='FALSE']/GROUPID");
                newIterNewGroup = newNavGroup.Select("//GROUP[@NEW='TRUE']/GROUPID");
                newIterDelGroup = newNavGroup.Select("//GROUP[@DISASSOCIATE='TRUE']/GROUPID");
                //Adding Users
                if (newIter.Count > 0)
                {
                    // Count does not move the iterator, so this loop still starts before the first
                    // node. Existing users are only recorded here and never written out.
                    while (newIter.MoveNext())
                    {
                        if (!dicUsers.ContainsKey(newIter.Current.InnerXml))
                        {
                            dicUsers.Add(newIter.Current.InnerXml, 0);
                        }
                    }
                }
                //Adding Group Users
                if (newIterGroup.Count > 0)
                {
                    // The request is built only when at least one existing group id was found, so
                    // DoSearch is never called with an empty filter list. Session details come
                    // from this instance's TenantName, CurrentLanguage, UserID and SessionID.
                    sbSearchXml = new StringBuilder();
                    sbSearchXml.Append("<INPUTXML>");
                    sbSearchXml.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, CurrentLanguage, UserID, SessionID);
                    sbSearchXml.Append("<SEARCHCOLLECTION>");
                    sbSearchXml.Append("<SEARCH>");
                    sbSearchXml.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    sbSearchXml.Append("<FILTERLIST>");
                    while (newIterGroup.MoveNext())
                    {
                        Groupid = newIterGroup.Current.InnerXml;
                        // One EQUALTO filter is added per group id, with ISCASESENSITIVE False.
                        // The id is the InnerXml of the GROUPID element, copied in as it stands.
                        sbSearchXml.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>", Groupid);

                    }
                    sbSearchXml.Append("</FILTERLIST>");
                    sbSearchXml.Append("<FIELDCOLLECTION>");
                    // Requests the related GROUP_MEMBERUSER entities, which is what puts the
                    // member USERID elements into the result read below.
                    sbSearchXml.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    sbSearchXml.Append("</FIELDCOLLECTION>");
                    sbSearchXml.Append("</SEARCH>");
                    sbSearchXml.Append("</SEARCHCOLLECTION>");
                    sbSearchXml.Append("</INPUTXML>");

                    ssMgr = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    // DoSearch fills searchOutputXml through its ref parameter. Each block in this
                    // method reuses that variable, so each block parses only the output of its own
                    // call.
                    ssMgr.DoSearch(sbSearchXml.ToString(), ref searchOutputXml);
                    searchdoc = new XPathDocument(new StringReader(searchOutputXml));
                    newNavSearch = searchdoc.CreateNavigator();

                    // The path is taken from the document root, so only USERID nodes under
                    // SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER are read. A user
                    // who belongs to several of the groups is recorded once.
                    newIterUser = newNavSearch.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");

                    if (newIterUser.Count > 0)
                    {
                        while (newIterUser.MoveNext())
                        {
                            if (!dicUsers.ContainsKey(newIterUser.Current.InnerXml))
                            {
                                dicUsers.Add(newIterUser.Current.InnerXml, 0);
                            }
                        }
                    }
                }

                //Adding Group Users
                if (newIterNewGroup.Count > 0)
                {
                    // Members of new groups are recorded with no output. A disassociated user who
                    // is also in a newly added group therefore gets no removal entry.
                    sbSearchXml = new StringBuilder();
                    sbSearchXml.Append("<INPUTXML>");
                    sbSearchXml.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, CurrentLanguage, UserID, SessionID);
                    sbSearchXml.Append("<SEARCHCOLLECTION>");
                    sbSearchXml.Append("<SEARCH>");
                    sbSearchXml.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    sbSearchXml.Append("<FILTERLIST>");
                    while (newIterNewGroup.MoveNext())
                    {
                        Groupid = newIterNewGroup.Current.InnerXml;
                        sbSearchXml.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>", Groupid);
                    }
                    sbSearchXml.Append("</FILTERLIST>");
                    sbSearchXml.Append("<FIELDCOLLECTION>");
                    sbSearchXml.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    sbSearchXml.Append("</FIELDCOLLECTION>");
                    sbSearchXml.Append("</SEARCH>");
                    sbSearchXml.Append("</SEARCHCOLLECTION>");
                    sbSearchXml.Append("</INPUTXML>");

                    // A new SearchConfiguration is made for each search block with the same
                    // session values as the earlier one.
                    ssMgr = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    ssMgr.DoSearch(sbSearchXml.ToString(), ref searchOutputXml);
                    searchdoc = new XPathDocument(new StringReader(searchOutputXml));
                    newNavSearch = searchdoc.CreateNavigator();

                    newIterUser = newNavSearch.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");
                    if (newIterUser.Count > 0)
                    {
                        while (newIterUser.MoveNext())
                        {
                            if (!dicUsers.ContainsKey(newIterUser.Current.InnerXml))
                            {
                                dicUsers.Add(newIterUser.Current.InnerXml, 0);
                            }
                        }
                    }
                }
                //Adding Users
                if (newIterNew.Count > 0)
                {
                    // New users are also recorded silently, and this happens before either
                    // disassociate block runs.
                    while (newIterNew.MoveNext())
                    {
                        if (!dicUsers.ContainsKey(newIterNew.Current.InnerXml))
                        {
                            dicUsers.Add(newIterNew.Current.InnerXml, 0);
                        }
                    }
                }
                //Adding Group Users
                if (newIterDelGroup.Count > 0)
                {
                    // This block and the direct-user block after it are the only ones here that
                    // write output, and only for ids no earlier block has recorded.
                    sbSearchXml = new StringBuilder();
                    sbSearchXml.Append("<INPUTXML>");
                    sbSearchXml.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, CurrentLanguage, UserID, SessionID);
                    sbSearchXml.Append("<SEARCHCOLLECTION>");
                    sbSearchXml.Append("<SEARCH>");
                    sbSearchXml.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    sbSearchXml.Append("<FILTERLIST>");
                    while (newIterDelGroup.MoveNext())
                    {
                        Groupid = newIterDelGroup.Current.InnerXml;
                        sbSearchXml.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>", Groupid);
                    }
                    sbSearchXml.Append("</FILTERLIST>");
                    sbSearchXml.Append("<FIELDCOLLECTION>");
                    sbSearchXml.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    sbSearchXml.Append("</FIELDCOLLECTION>");
                    sbSearchXml.Append("</SEARCH>");
                    sbSearchXml.Append("</SEARCHCOLLECTION>");
                    sbSearchXml.Append("</INPUTXML>");

                    ssMgr = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    ssMgr.DoSearch(sbSearchXml.ToString(), ref searchOutputXml);
                    // Parses the output of the disassociated-groups search only, because
                    // searchOutputXml was just overwritten by this call.
                    searchdoc = new XPathDocument(new StringReader(searchOutputXml));
                    newNavSearch = searchdoc.CreateNavigator();

                    newIterUser = newNavSearch.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");

                    if (newIterUser.Count > 0)
                    {
                        while (newIterUser.MoveNext())
                        {
                            if (!dicUsers.ContainsKey(newIterUser.Current.InnerXml))
                            {
                                dicUsers.Add(newIterUser.Current.InnerXml, 0);
                                // Example: with strRole PLAN_AUTHORS and member id 42, this writes
                                // <PLAN_AUTHORS TYPE='RELATION'
                                // DISASSOCIATE='TRUE'>42</PLAN_AUTHORS>. Recording 42 also stops
                                // the direct-user block below from writing it a second time.
                                searchOutputXmlSb.AppendFormat("<{0} TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</{2}>", strRole, newIterUser.Current.InnerXml, strRole);
                            }
                        }
                    }
                }
                //Adding Users
                if (newIterDel.Count > 0)
                {
                    // Directly disassociated users come last. A user who is also a member of a
                    // disassociated group was already written above and is skipped here.
                    while (newIterDel.MoveNext())
                    {
                        if (!dicUsers.ContainsKey(newIterDel.Current.InnerXml))
                        {
                            dicUsers.Add(newIterDel.Current.InnerXml, 0);
                            searchOutputXmlSb.AppendFormat("<{0} TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</{2}>", strRole, newIterDel.Current.InnerXml, strRole);
                        }
                    }
                }
                // Called with no format arguments, this simply appends the closing tag.
                searchOutputXmlSb.AppendFormat("</PLAN>");
                // The ref parameter is assigned only after every step succeeds. If anything above
                // throws, the caller keeps the value it passed in.
                NotifyRemoveUser = searchOutputXmlSb.ToString();
            }
            catch (System.Exception ex)
            {
                // Rethrows whatever was caught, including XML parse errors from the inputs or from
                // the search output. Nothing is logged or undone here.
                throw ex;
            }
        }
        /// <summary>
        /// Lists users to notify that they gain the role. Members of existing groups (NEW='FALSE')
        /// are recorded first with no output. Then every USERID under any USER in ListofUsers,
        /// whatever its attributes, is written as a plain RELATION element unless already seen. So
        /// a user already in an existing group is left out, and a user listed twice is written
        /// once.
        /// </summary>
        public void NotifiableUsersAddROPlanDetailsUser(string ListofUsers, string ListofGroups, string Role, ref string NotifyAddUser)
        {
            string searchOutputXml = null;
            SearchConfiguration ssMgr = null;
            StringBuilder sbSearchXml = null;
            string Groupid = null;
            XPathDocument groupdoc = null;
            XPathDocument doc = null;
            XPathDocument searchdoc = null;
            XPathNavigator newNavGroup = null;
            XPathNavigator newNav = null;
            XPathNavigator newNavSearch = null;
            XPathNodeIterator newIterGroup = null;
            XPathNodeIterator newIterUser = null;
            XPathNodeIterator newIterNew = null;
            Dictionary<string, int> dicUsers = new Dictionary<string, int>();
            StringBuilder searchOutputXmlSb = null;
            string strRole = null;
            try
            {
                searchOutputXmlSb = new StringBuilder();
                searchOutputXmlSb.Append("<PLAN>");
                // As in the removal method, the ref value is read here as input and replaced by
                // the finished document at the end.
                searchOutputXmlSb.Append(PlanNotificationAdditionalInfo(NotifyAddUser));
                // Only READERS and AUTHORS, in any letter case, set strRole. For any other Role it
                // stays null.
                if (Role.ToUpper().Equals("READERS"))
                {
                    strRole = "PLAN_READERS";
                }
                else if (Role.ToUpper().Equals("AUTHORS"))
                {
                    strRole = "PLAN_AUTHORS";
                }
                //Groups
                groupdoc = new XPathDocument(new StringReader(ListofGroups));
                newNavGroup = groupdoc.CreateNavigator();
                // Only existing groups are read from ListofGroups. Groups marked new or
                // disassociated play no part in this method.
                newIterGroup = newNavGroup.Select("//GROUP[@NEW='FALSE']/GROUPID");
                //Users
                doc = new XPathDocument(new StringReader(ListofUsers));
                newNav = doc.CreateNavigator();
                // No NEW or DISASSOCIATE filter is applied, so every listed user is a candidate
                // for the add entry.
                newIterUser = newNav.Select("//USER/USERID");

                if (newIterGroup.Count > 0)
                {
                    // Skipped when there are no existing groups. In that case every distinct
                    // listed user is written.
                    sbSearchXml = new StringBuilder();
                    sbSearchXml.Append("<INPUTXML>");
                    sbSearchXml.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, CurrentLanguage, UserID, SessionID);
                    sbSearchXml.Append("<SEARCHCOLLECTION>");
                    sbSearchXml.Append("<SEARCH>");
                    sbSearchXml.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    sbSearchXml.Append("<FILTERLIST>");
                    while (newIterGroup.MoveNext())
                    {
                        Groupid = newIterGroup.Current.InnerXml;
                        sbSearchXml.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>", Groupid);
                    }
                    sbSearchXml.Append("</FILTERLIST>");
                    sbSearchXml.Append("<FIELDCOLLECTION>");
                    sbSearchXml.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    sbSearchXml.Append("</FIELDCOLLECTION>");
                    sbSearchXml.Append("</SEARCH>");
                    sbSearchXml.Append("</SEARCHCOLLECTION>");
                    sbSearchXml.Append("</INPUTXML>");

                    ssMgr = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    // The search output arrives through the ref argument and is parsed right
                    // after.
                    ssMgr.DoSearch(sbSearchXml.ToString(), ref searchOutputXml);
                    searchdoc = new XPathDocument(new StringReader(searchOutputXml));
                    newNavSearch = searchdoc.CreateNavigator();

                    // Member ids of existing groups only go into dicUsers. These are the users the
                    // output leaves out.
                    newIterNew = newNavSearch.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");

                    if (newIterNew.Count > 0)
                    {
                        while (newIterNew.MoveNext())
                        {
                            if (!dicUsers.ContainsKey(newIterNew.Current.InnerXml))
                            {
                                dicUsers.Add(newIterNew.Current.InnerXml, 0);
                            }
                        }
                    }
                }
                if (newIterUser.Count > 0)
                {
                    // Runs after the group search so that those exclusions are already in place.
                    // Running it first would write users that an existing group already covers.
                    while (newIterUser.MoveNext())
                    {
                        if (!dicUsers.ContainsKey(newIterUser.Current.InnerXml))
                        {
                            dicUsers.Add(newIterUser.Current.InnerXml, 0);
                            // Example: with Role 'readers' and user 7 not in any existing group,
                            // this writes <PLAN_READERS TYPE='RELATION'>7</PLAN_READERS>. Unlike
                            // the removal methods, there is no DISASSOCIATE attribute.
                            searchOutputXmlSb.AppendFormat("<{0} TYPE='RELATION'>{1}</{2}>", strRole, newIterUser.Current.InnerXml, strRole);
                        }
                    }
                }
                searchOutputXmlSb.AppendFormat("</PLAN>");
                // Assigned only on success, as in the other methods.
                NotifyAddUser = searchOutputXmlSb.ToString();
            }
            catch (System.Exception ex)
            {
                // Any failure reaches the caller, and NotifyAddUser keeps its incoming value.
                throw ex;
            }
        }
        /// <summary>
        /// Lists members of newly added groups (NEW='TRUE') to notify of the role. Listed users,
        /// members of existing groups and members of disassociated groups are recorded first with
        /// no output, in that order. Then members of new groups not yet seen are written as plain
        /// RELATION elements. Example: if user 5 is in ListofUsers and in new group G2, 5 is
        /// already recorded and nothing is written for it.
        /// </summary>
        public void NotifiableUsersAddROPlanDetailsGroup(string ListofUsers, string ListofGroups, string Role, ref string NotifyAddUser)
        {
            string searchOutputXml = null;
            SearchConfiguration ssMgr = null;
            StringBuilder sbSearchXml = null;
            string Groupid = null;
            XPathDocument groupdoc = null;
            XPathDocument doc = null;
            XPathDocument searchdoc = null;
            XPathNavigator newNavGroup = null;
            XPathNavigator newNav = null;
            XPathNavigator newNavSearch = null;
            XPathNodeIterator newIterGroup = null;
            XPathNodeIterator newIterUser = null;
            XPathNodeIterator newIterNew = null;
            XPathNodeIterator newIterNewGroup = null;
            XPathNodeIterator newIterDelGroup = null;
            Dictionary<string, int> dicUsers = new Dictionary<string, int>();
            StringBuilder searchOutputXmlSb = null;
            string strRole = null;
            try
            {
                searchOutputXmlSb = new StringBuilder();
                searchOutputXmlSb.Append("<PLAN>");
                // The ref value supplies the additional-info input, and the finished document
                // replaces it at the end.
                searchOutputXmlSb.Append(PlanNotificationAdditionalInfo(NotifyAddUser));
                if (Role.ToUpper().Equals("READERS"))
                {
                    strRole = "PLAN_READERS";
                }
                else if (Role.ToUpper().Equals("AUTHORS"))
                {
                    strRole = "PLAN_AUTHORS";
                }
                //Groups
                groupdoc = new XPathDocument(new StringReader(ListofGroups));
                newNavGroup = groupdoc.CreateNavigator();
                newIterGroup = newNavGroup.Select("//GROUP[@NEW='FALSE']/GROUPID");
                newIterNewGroup = newNavGroup.Select("//GROUP[@NEW='TRUE']/GROUPID");
                // A group marked both NEW='TRUE' and DISASSOCIATE='TRUE' falls into both sets. The
                // disassociate search runs first, so its members are never written.
                newIterDelGroup = newNavGroup.Select("//GROUP[@DISASSOCIATE='TRUE']/GROUPID");
                //Users
                doc = new XPathDocument(new StringReader(ListofUsers));
                newNav = doc.CreateNavigator();
                // Every listed user, whatever its attributes, is recorded silently. This method
                // therefore never writes an id that appears in ListofUsers.
                newIterUser = newNav.Select("//USER/USERID");
                if (newIterUser.Count > 0)
                {
                    while (newIterUser.MoveNext())
                    {
                        if (!dicUsers.ContainsKey(newIterUser.Current.InnerXml))
                        {
                            dicUsers.Add(newIterUser.Current.InnerXml, 0);
                        }
                    }
                }

                // Existing-group members are left out of the output, and the search runs only when
                // such groups are listed.
                if (newIterGroup.Count > 0)
                {
                    sbSearchXml = new StringBuilder();
                    sbSearchXml.Append("<INPUTXML>");
                    sbSearchXml.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, CurrentLanguage, UserID, SessionID);
                    sbSearchXml.Append("<SEARCHCOLLECTION>");
                    sbSearchXml.Append("<SEARCH>");
                    sbSearchXml.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    sbSearchXml.Append("<FILTERLIST>");
                    while (newIterGroup.MoveNext())
                    {
                        Groupid = newIterGroup.Current.InnerXml;
                        sbSearchXml.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>", Groupid);
                    }
                    sbSearchXml.Append("</FILTERLIST>");
                    sbSearchXml.Append("<FIELDCOLLECTION>");
                    sbSearchXml.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    sbSearchXml.Append("</FIELDCOLLECTION>");
                    sbSearchXml.Append("</SEARCH>");
                    sbSearchXml.Append("</SEARCHCOLLECTION>");
                    sbSearchXml.Append("</INPUTXML>");

                    ssMgr = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    ssMgr.DoSearch(sbSearchXml.ToString(), ref searchOutputXml);
                    searchdoc = new XPathDocument(new StringReader(searchOutputXml));
                    newNavSearch = searchdoc.CreateNavigator();

                    newIterNew = newNavSearch.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");

                    if (newIterNew.Count > 0)
                    {
                        while (newIterNew.MoveNext())
                        {
                            if (!dicUsers.ContainsKey(newIterNew.Current.InnerXml))
                            {
                                dicUsers.Add(newIterNew.Current.InnerXml, 0);
                            }
                        }
                    }
                }

                // Members of groups being disassociated are left out as well. This search must run
                // before the new-group search for that exclusion to take effect.
                if (newIterDelGroup.Count > 0)
                {
                    sbSearchXml = new StringBuilder();
                    sbSearchXml.Append("<INPUTXML>");
                    sbSearchXml.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, CurrentLanguage, UserID, SessionID);
                    sbSearchXml.Append("<SEARCHCOLLECTION>");
                    sbSearchXml.Append("<SEARCH>");
                    sbSearchXml.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    sbSearchXml.Append("<FILTERLIST>");
                    while (newIterDelGroup.MoveNext())
                    {
                        Groupid = newIterDelGroup.Current.InnerXml;
                        sbSearchXml.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>", Groupid);
                    }
                    sbSearchXml.Append("</FILTERLIST>");
                    sbSearchXml.Append("<FIELDCOLLECTION>");
                    sbSearchXml.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    sbSearchXml.Append("</FIELDCOLLECTION>");
                    sbSearchXml.Append("</SEARCH>");
                    sbSearchXml.Append("</SEARCHCOLLECTION>");
                    sbSearchXml.Append("</INPUTXML>");

                    ssMgr = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    ssMgr.DoSearch(sbSearchXml.ToString(), ref searchOutputXml);
                    // searchOutputXml now holds only this call's output, since DoSearch overwrote
                    // the previous value.
                    searchdoc = new XPathDocument(new StringReader(searchOutputXml));
                    newNavSearch = searchdoc.CreateNavigator();

                    newIterNew = newNavSearch.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");

                    if (newIterNew.Count > 0)
                    {
                        while (newIterNew.MoveNext())
                        {
                            if (!dicUsers.ContainsKey(newIterNew.Current.InnerXml))
                            {
                                dicUsers.Add(newIterNew.Current.InnerXml, 0);
                            }
                        }
                    }
                }
                // Only this last search writes output. A member of several new groups is written
                // once, because the first match records the id in dicUsers.
                if (newIterNewGroup.Count > 0)
                {
                    sbSearchXml = new StringBuilder();
                    sbSearchXml.Append("<INPUTXML>");
                    sbSearchXml.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, CurrentLanguage, UserID, SessionID);
                    sbSearchXml.Append("<SEARCHCOLLECTION>");
                    sbSearchXml.Append("<SEARCH>");
                    sbSearchXml.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    sbSearchXml.Append("<FILTERLIST>");
                    while (newIterNewGroup.MoveNext())
                    {
                        Groupid = newIterNewGroup.Current.InnerXml;
                        sbSearchXml.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>", Groupid);

                    }
                    sbSearchXml.Append("</FILTERLIST>");
                    sbSearchXml.Append("<FIELDCOLLECTION>");
                    sbSearchXml.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    sbSearchXml.Append("</FIELDCOLLECTION>");
                    sbSearchXml.Append("</SEARCH>");
                    sbSearchXml.Append("</SEARCHCOLLECTION>");
                    sbSearchXml.Append("</INPUTXML>");

                    ssMgr = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    ssMgr.DoSearch(sbSearchXml.ToString(), ref searchOutputXml);
                    searchdoc = new XPathDocument(new StringReader(searchOutputXml));
                    newNavSearch = searchdoc.CreateNavigator();

                    newIterNew = newNavSearch.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");

                    if (newIterNew.Count > 0)
                    {
                        while (newIterNew.MoveNext())
                        {
                            if (!dicUsers.ContainsKey(newIterNew.Current.InnerXml))
                            {
                                dicUsers.Add(newIterNew.Current.InnerXml, 0);
                                // Example: with Role 'AUTHORS' and new-group member 12 not seen
                                // before, this writes <PLAN_AUTHORS
                                // TYPE='RELATION'>12</PLAN_AUTHORS>.
                                searchOutputXmlSb.AppendFormat("<{0} TYPE='RELATION'>{1}</{2}>", strRole, newIterNew.Current.InnerXml, strRole);

                            }
                        }
                    }
                }
                searchOutputXmlSb.AppendFormat("</PLAN>");
                // The finished document replaces the caller's input only if every search and parse
                // above succeeded.
                NotifyAddUser = searchOutputXmlSb.ToString();
            }
            catch (System.Exception ex)
            {
                // Rethrows to the caller with no handling or cleanup.
                throw ex;
            }
        }
        /// <summary>
        /// Lists users to notify of a role removal, using a role-specific users document. Members
        /// of existing groups are recorded first with no output. Then each element in ListofUsers
        /// named by strRole is written with DISASSOCIATE='TRUE' unless its id was already seen.
        /// </summary>
        public void NotifiableUsersRemoveROPlanDetailsUser(string ListofUsers, string ListofGroups, string Role, ref string NotifyRemoveUser)
        {
            string searchOutputXml = null;
            SearchConfiguration ssMgr = null;
            StringBuilder sbSearchXml = null;
            string Groupid = null;
            XPathDocument doc = null;
            XPathDocument groupdoc = null;
            XPathDocument searchdoc = null;
            XPathNavigator newNav = null;
            XPathNavigator newNavGroup = null;
            XPathNavigator newNavSearch = null;
            XPathNodeIterator newIter = null;
            XPathNodeIterator newIterGroup = null;
            XPathNodeIterator newIterGroupUser = null;
            Dictionary<string, int> dicUsers = new Dictionary<string, int>();
            StringBuilder searchOutputXmlSb = null;
            string strRole = null;
            try
            {
                searchOutputXmlSb = new StringBuilder();
                searchOutputXmlSb.Append("<PLAN>");
                searchOutputXmlSb.Append(PlanNotificationAdditionalInfo(NotifyRemoveUser));

                // Here strRole also builds the XPath below. A Role other than READERS or AUTHORS
                // leaves the expression as just '//', and Select throws.
                if (Role.ToUpper().Equals("READERS"))
                {
                    strRole = "PLAN_READERS";

                }
                else if (Role.ToUpper().Equals("AUTHORS"))
                {
                    strRole = "PLAN_AUTHORS";
                }

                //Groups
                groupdoc = new XPathDocument(new StringReader(ListofGroups));
                newNavGroup = groupdoc.CreateNavigator();
                // Only existing groups are read, and new or disassociated groups play no part
                // here.
                newIterGroup = newNavGroup.Select("//GROUP[@NEW='FALSE']/GROUPID");
                //Users
                doc = new XPathDocument(new StringReader(ListofUsers));
                newNav = doc.CreateNavigator();
                // Selects every PLAN_READERS or PLAN_AUTHORS element at any depth, matching Role,
                // rather than USER/USERID, and uses its InnerXml as the user id. An element that
                // holds child markup would give that markup as its id.
                newIter = newNav.Select("//" + strRole);
                //Adding Group Users

                if (newIterGroup.Count > 0)
                {
                    // Runs only when existing groups are listed. Otherwise every distinct role
                    // element is written.
                    sbSearchXml = new StringBuilder();
                    sbSearchXml.Append("<INPUTXML>");
                    sbSearchXml.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, CurrentLanguage, UserID, SessionID);
                    sbSearchXml.Append("<SEARCHCOLLECTION>");
                    sbSearchXml.Append("<SEARCH>");
                    sbSearchXml.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    sbSearchXml.Append("<FILTERLIST>");
                    while (newIterGroup.MoveNext())
                    {
                        Groupid = newIterGroup.Current.InnerXml;
                        sbSearchXml.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>", Groupid);
                    }
                    sbSearchXml.Append("</FILTERLIST>");
                    sbSearchXml.Append("<FIELDCOLLECTION>");
                    sbSearchXml.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    sbSearchXml.Append("</FIELDCOLLECTION>");
                    sbSearchXml.Append("</SEARCH>");
                    sbSearchXml.Append("</SEARCHCOLLECTION>");
                    sbSearchXml.Append("</INPUTXML>");

                    ssMgr = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    ssMgr.DoSearch(sbSearchXml.ToString(), ref searchOutputXml);
                    searchdoc = new XPathDocument(new StringReader(searchOutputXml));
                    newNavSearch = searchdoc.CreateNavigator();

                    // These member ids are recorded only so the role holders below can be left
                    // out.
                    newIterGroupUser = newNavSearch.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");

                    if (newIterGroupUser.Count > 0)
                    {
                        while (newIterGroupUser.MoveNext())
                        {
                            if (!dicUsers.ContainsKey(newIterGroupUser.Current.InnerXml))
                            {
                                dicUsers.Add(newIterGroupUser.Current.InnerXml, 0);
                            }
                        }
                    }
                }

                if (newIter.Count > 0)
                {
                    // Runs after the group search, so a role holder who still belongs to an
                    // existing group is not listed for removal. A repeated id is written once.
                    while (newIter.MoveNext())
                    {
                        if (!dicUsers.ContainsKey(newIter.Current.InnerXml))
                        {
                            dicUsers.Add(newIter.Current.InnerXml, 0);
                            // Example: with Role 'AUTHORS' and <PLAN_AUTHORS>9</PLAN_AUTHORS> in
                            // ListofUsers, where 9 is in no existing group, this writes
                            // <PLAN_AUTHORS TYPE='RELATION' DISASSOCIATE='TRUE'>9</PLAN_AUTHORS>.
                            searchOutputXmlSb.AppendFormat("<{0} TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</{2}>", strRole, newIter.Current.InnerXml, strRole);
                        }
                    }
                }
                searchOutputXmlSb.AppendFormat("</PLAN>");
                // Assigned only after all steps succeed, so a thrown error leaves the caller's
                // input value in place.
                NotifyRemoveUser = searchOutputXmlSb.ToString();
            }
            catch (System.Exception ex)
            {
                // Rethrows whatever was caught, including the XPath error from an unrecognised
                // Role.
                throw ex;
            }
        }
        #endregion
        #endregion
    }
}
