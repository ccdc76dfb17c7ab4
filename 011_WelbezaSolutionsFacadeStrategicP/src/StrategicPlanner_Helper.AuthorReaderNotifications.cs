/*
 * Works out who should hear about changes to a plan's authors and readers, and sends those
 * notifications. NotifyAddAuthorReader and NotifyRemoveAuthorReader each read the plan XML twice:
 * once as a read-only XPathDocument used to test entries and to fill the subject and message, and
 * once as an XmlDocument they prune down to the affected recipients before passing it to
 * SendNotification. Only the add path builds a read-only page link, through GetEmailROPageUrl.
 * NotifiableUsers merges user ids and group-member ids from the search service into one set, and
 * writes only ids first seen as new into the plan XML it hands back by reference. BUGroupsForPlan
 * queries one business unit's groups and users and rewrites them as GROUPLIST and FilterCollection
 * XML, and every facade call carries the session, user, tenant and language values from the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Web.Services;
using System.IO;

using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.NotificationFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.MessageBoardFacade;
using Welbeza.Solutions.Facade.CurrencyConversionFacade;
using FluorineFx;


namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {

         /// <summary>
         /// Purpose : To get Permitted Users in the BU and corresponding BU Group XML
         /// </summary>
         private string BUGroupsForPlan(string str_BusinessUnitID, bool b_BUUniverseRequired, ref string str_BUGroupXML, ref string str_BUUserList)
         {

             string str_BusinessUnitInfoXML = null;
             StringBuilder sb = null;
             SearchConfiguration objSearch = null;
             StringBuilder sb_BUUserAndGroupList = null;
             XPathDocument xpNav_BUDetail = null;
             XPathNavigator xpNav = null;
             XPathNodeIterator xItr_UserList = null;
             XPathNodeIterator xItr_GroupList = null;
             String str_ReturnMessage = null;

                 // The request filters BUSINESSUNIT on BUSINESSUNITID EQUALTO the given id ({4}),
                 // with {0}–{3} filled from the base session values, and asks for two
                 // relationships: the unit's group ids and its users' id, name parts, login, email
                 // and status.
                 sb_BUUserAndGroupList = new StringBuilder(200);
                 sb_BUUserAndGroupList.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>BUSINESSUNIT</TARGETOBJECT>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETENTITY>
                                               <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                 <FILTERLIST>			                                            
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <EXPRESSION>BUSINESSUNITID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>BUSINESSUNITID</FIELDNAME>
                                                         <ALIAS>BUSINESSUNITID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='BUUNIVERSE_GROUP'>
                                                      <SELECTLIST>
                                                        <EXPRESSION>
                                                          <FIELDNAME>GROUPID</FIELDNAME>
                                                          <ALIAS>GROUPID</ALIAS>
                                                        </EXPRESSION>
                                                      </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='BUUNIVERSE_USER'>
                                                      <SELECTLIST>
	                                				    <EXPRESSION>
			                                                <FIELDNAME>USERID</FIELDNAME>
			                                                <ALIAS>USERID</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>FIRSTNAME</FIELDNAME>
			                                                <ALIAS>FIRSTNAME</ALIAS>
		                                                </EXPRESSION>
                                                        <EXPRESSION>
															<FIELDNAME>MIDDLEINITIAL</FIELDNAME>
															<ALIAS>MIDDLEINITIAL</ALIAS>
														</EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>LASTNAME</FIELDNAME>
			                                                <ALIAS>LASTNAME</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>LOGINNAME</FIELDNAME>
			                                                <ALIAS>LOGINNAME</ALIAS>
		                                                </EXPRESSION>
                                                        <EXPRESSION>
															<FIELDNAME>EMAILID</FIELDNAME>
															<ALIAS>EMAILID</ALIAS>
														</EXPRESSION>
                                                        <EXPRESSION>
															<FIELDNAME>STATUS</FIELDNAME>
															<ALIAS>STATUS</ALIAS>
														</EXPRESSION>
                                                      </SELECTLIST>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                           </SEARCH>", base.CurrentLanguage, base.TenantName, base.UserID, base.SessionID, str_BusinessUnitID);

                 objSearch = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                 // GetHierarchialData fills str_BusinessUnitInfoXML by reference; a null or empty
                 // return message means success, and any other message is returned as is, with
                 // both ref outputs left untouched.
                 str_ReturnMessage = objSearch.GetHierarchialData(sb_BUUserAndGroupList.ToString(), ref str_BusinessUnitInfoXML);
                 if (String.IsNullOrEmpty(str_ReturnMessage))
                 {
                     xpNav_BUDetail = new XPathDocument(new StringReader(str_BusinessUnitInfoXML));
                     xpNav = xpNav_BUDetail.CreateNavigator();

                     // Only the inner XML of each GROUP is appended, so its children sit directly
                     // under GROUPLIST without a GROUP wrapper; for example groups 7 and 9 give
                     // <GROUPLIST><GROUPID>7</GROUPID><GROUPID>9</GROUPID></GROUPLIST>, and a unit
                     // with no groups gives <GROUPLIST></GROUPLIST>.
                     str_BUGroupXML = "<GROUPLIST>";
                     xItr_GroupList = xpNav.Select("BUSINESSUNITCOLLECTION/BUSINESSUNIT/BUUNIVERSE_GROUP/GROUP");
                     while (xItr_GroupList.MoveNext())
                     {
                         str_BUGroupXML += xItr_GroupList.Current.InnerXml;
                     }
                     str_BUGroupXML += "</GROUPLIST>";

                     sb = new StringBuilder(200);
                     sb.Append("<FilterCollection><PermittedUsers>");

                     // Each USER's child fields are wrapped in a Users element instead, e.g.
                     // <Users><USERID>12</USERID><FIRSTNAME>..</FIRSTNAME>...</Users>, all inside
                     // PermittedUsers; with no users the result is the bare FilterCollection
                     // shell.
                     xItr_UserList = xpNav.Select("BUSINESSUNITCOLLECTION/BUSINESSUNIT/BUUNIVERSE_USER/USER");
                     while (xItr_UserList.MoveNext())
                     {
                         sb.Append("<Users>" + xItr_UserList.Current.InnerXml + "</Users>");
                     }

                     sb.Append("</PermittedUsers></FilterCollection>");
                     str_BUUserList = sb.ToString();



                 }
             
             return str_ReturnMessage;
         }


        /// <summary>
        /// Trigger notification to Added Author/Reader
        /// </summary>
         public string NotifyAddAuthorReader(string PlanDetailsXML, string NotificationType)
        {
            NotificationFacadeClass NotifyObj = null;
            string PageUrl = null;
            StringBuilder MessageBuilder = null;
            StringBuilder SubjectBuilder = null;
            string UserDetailsXML = null;
            string UserDetailsString = null;
            StringReader PlanInfoReader = null;
            XPathDocument PlanDoc = null;
            XPathNavigator PlanNav = null;
            XPathNavigator TitleNav = null;
            XPathNodeIterator ReaderItr = null;
            XPathNodeIterator AuthorItr = null;
            string Notification_ReturnMessage = null;
            string NotificationCode = null;
            XmlDocument PlanXmlDoc = null;
            XmlElement xmlElement = null;
            XmlNode xmlNode = null;
            int IsReader = 0;
            int IsAuthor = 0;
            string PlanID = null;
            string TaskControlLibrary = "StrategicPlanner";
            XPathNavigator CreatorID = null;
            string Assignedby = null;

            try
            {
                // The plan must have PLAN/TITLE and PLAN/PLANID, because SelectSingleNode returns
                // null for a missing node and reading Value on it throws, which the catch then
                // rethrows.
                PlanInfoReader = new StringReader(PlanDetailsXML);
                PlanDoc = new XPathDocument(PlanInfoReader);
                PlanNav = PlanDoc.CreateNavigator();
                TitleNav = PlanNav.SelectSingleNode("PLAN/TITLE");
                string PlanTitle = TitleNav.Value;
                PlanID = PlanNav.SelectSingleNode("PLAN/PLANID").Value;





                
                // A second, editable copy is loaded because XPathDocument is read-only; this copy
                // is pruned to the recipients and sent, while PlanNav keeps the full original for
                // the subject and message bodies.
                PlanXmlDoc = new XmlDocument();
                PlanXmlDoc.LoadXml(PlanDetailsXML);
                // NotificationType is matched case-sensitively against "Authors" and "Readers";
                // any other value leaves NotificationCode null and both flags at 0, so the method
                // returns null without sending anything.
                if (NotificationType == "Authors")
                {
                    NotificationCode = "ADD_PLAN_AUTHOR";
                    // Author entries without a DISASSOCIATE attribute are the ones being added;
                    // only if at least one exists is the flag set and every entry with
                    // DISASSOCIATE exactly 'TRUE' stripped, so entries carrying any other
                    // DISASSOCIATE value stay in the recipient XML.
                    AuthorItr = PlanNav.Select("PLAN/PLAN_AUTHORS[not(attribute::DISASSOCIATE)]");
                    if (AuthorItr.Count != 0)
                    {
                        IsAuthor = 1;
                        xmlElement = (XmlElement)PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN/PLAN_AUTHORS[@DISASSOCIATE='TRUE']");

                        // The query is re-run after each removal rather than iterating a node
                        // list, so removing nodes never disturbs an open iteration, and the loop
                        // ends once no matching entry is left.
                        while (xmlElement != null)
                        {
                            xmlNode = PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN");
                            xmlNode.RemoveChild(xmlElement);
                            xmlElement = (XmlElement)PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN/PLAN_AUTHORS[@DISASSOCIATE='TRUE']");

                        }
                    }
                }
                if (NotificationType == "Readers")
                {
                    NotificationCode = "ADD_PLAN_READER";
                    // Same pattern as the author branch, for PLAN_READERS entries and the
                    // ADD_PLAN_READER code.
                    ReaderItr = PlanNav.Select("PLAN/PLAN_READERS[not(attribute::DISASSOCIATE)]");
                    if (ReaderItr.Count != 0)
                    {
                        IsReader = 1;
                        xmlElement = (XmlElement)PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN/PLAN_READERS[@DISASSOCIATE='TRUE']");

                        while (xmlElement != null)
                        {
                            xmlNode = PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN");
                            xmlNode.RemoveChild(xmlElement);
                            xmlElement = (XmlElement)PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN/PLAN_READERS[@DISASSOCIATE='TRUE']");

                        }
                    }
                }


                // PLANCREATOR is optional here; when it is missing Assignedby stays null and still
                // goes into the Creator attribute of the message.
                CreatorID = PlanNav.SelectSingleNode("PLAN/PLANCREATOR");
                if (CreatorID != null)
                {
                    Assignedby = CreatorID.Value;
                }




                if ((IsReader == 1) || (IsAuthor == 1))
                {
                    // The link is built only when at least one added entry was found; PlanID is
                    // passed by reference, and GetEmailROPageUrl only reads it.
                    PageUrl = GetEmailROPageUrl(ref PlanID);
                    
                    // The sender details come from the current session user (base.UserID);
                    // Convert.ToUInt64 throws if that value cannot be turned into an unsigned
                    // 64-bit number.
                    UserFacade CUser = new UserFacade(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                    CUser.GetUser(Convert.ToUInt64(base.UserID), "", "", ref UserDetailsXML);

                    UserDetailsString = GetUserDetails(UserDetailsXML);

                    MessageBuilder = new StringBuilder();
                    SubjectBuilder = new StringBuilder();

                    // Placeholders are used out of order: Sender is {0}, Creator is {4}, the body
                    // {1} is the whole original PLAN element (including any disassociated
                    // entries), and the link pairs the fixed NAME element {2} with the URL {3}.
                    MessageBuilder.AppendFormat(@"<MESSAGE Sender='{0}' Creator='{4}'>{1}<LINKCOLLECTION><LINK>{2}<URL>{3}</URL></LINK></LINKCOLLECTION></MESSAGE>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(UserDetailsString), PlanNav.InnerXml, "<NAME>Planner_ROPlanDetails</NAME>", ALCommon.TrimAndReplaceSpecialChars(PageUrl), ALCommon.TrimAndReplaceSpecialChars(Assignedby));
                    // The subject carries the same full plan XML as the message body, not just the
                    // title.
                    SubjectBuilder.AppendFormat(@"<SUBJECT>{0}</SUBJECT>", PlanNav.InnerXml);
                    if (NotificationCode != null)
                    {
                        NotifyObj = new NotificationFacadeClass(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage, TaskControlLibrary);

                        // The pruned plan XML is what lists the recipients, together with the
                        // notification code chosen above; whatever SendNotification returns, null
                        // or a message, is returned to the caller unchanged.
                        Notification_ReturnMessage = NotifyObj.SendNotification(PlanXmlDoc.InnerXml, SubjectBuilder.ToString(), MessageBuilder.ToString(), NotificationCode);
                        if (Notification_ReturnMessage != null)
                        {
                            return Notification_ReturnMessage;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }

                // Reached when no added entries matched the requested type, or when the type was
                // not recognised.
                return null;

            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
            }
        }



        /// <summary>
        /// Trigger Notification to removed Author/Reader
        /// </summary>
        public string NotifyRemoveAuthorReader(string PlanDetailsXML, string NotificationType)
        {
            NotificationFacadeClass NotifyObj = null;
            StringBuilder MessageBuilder = null;
            StringBuilder SubjectBuilder = null;
            string RemovedUserDetailsXML = null;
            string RemovedUserDetailsString = null;
            XPathNavigator TitleNav = null;
            StringReader PlanInfoReader = null;
            XPathDocument PlanDoc = null;
            XPathNavigator PlanNav = null;
            XPathNodeIterator ReaderItr = null;
            XPathNodeIterator AuthorItr = null;
            string Notification_ReturnMessage = null;
            string NotificationCode = null;
            int IsReader = 0;
            int IsAuthor = 0;
            XmlDocument PlanXmlDoc = null;
            XmlElement xmlElement = null;
            XmlNode xmlNode = null;
            string TaskControlLibrary = "StrategicPlanner";
            try
            {
                // Parsing works as in the add path, and a plan without PLAN/TITLE throws here too.
                PlanInfoReader = new StringReader(PlanDetailsXML);
                PlanDoc = new XPathDocument(PlanInfoReader);
                PlanNav = PlanDoc.CreateNavigator();
                TitleNav = PlanNav.SelectSingleNode("PLAN/TITLE");
                string PlanTitle = TitleNav.Value;

                PlanXmlDoc = new XmlDocument();
                PlanXmlDoc.LoadXml(PlanDetailsXML);
                // This mirrors the add path in reverse: entries with a DISASSOCIATE attribute of
                // any value count as removed, and every entry lacking the attribute is pruned, so
                // the sent XML lists only removed authors or readers.
                if (NotificationType == "Authors")
                {
                    NotificationCode = "REMOVE_PLAN_AUTHOR";
                    AuthorItr = PlanNav.Select("PLAN/PLAN_AUTHORS[(attribute::DISASSOCIATE)]");
                   
                    if (AuthorItr.Count != 0)
                    {
                        IsAuthor = 1;
                        xmlElement = (XmlElement)PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN/PLAN_AUTHORS[not(attribute::DISASSOCIATE)]");

                        while (xmlElement != null)
                        {
                            xmlNode = PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN");
                            xmlNode.RemoveChild(xmlElement);
                            xmlElement = (XmlElement)PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN/PLAN_AUTHORS[not(attribute::DISASSOCIATE)]");

                        }
                    }


                   

                }
                if (NotificationType == "Readers")
                {
                    NotificationCode = "REMOVE_PLAN_READER";
                   
                    // Reader branch with the same inverse selection and the REMOVE_PLAN_READER
                    // code.
                    ReaderItr = PlanNav.Select("PLAN/PLAN_READERS[(attribute::DISASSOCIATE)]");
                    if (ReaderItr.Count != 0)
                    {
                        IsReader = 1;
                        xmlElement = (XmlElement)PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN/PLAN_READERS[not(attribute::DISASSOCIATE)]");

                        while (xmlElement != null)
                        {
                            xmlNode = PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN");
                            xmlNode.RemoveChild(xmlElement);
                            xmlElement = (XmlElement)PlanXmlDoc.DocumentElement.SelectSingleNode("/PLAN/PLAN_READERS[not(attribute::DISASSOCIATE)]");

                        }
                    }


      
                }
                if ((IsReader == 1) || (IsAuthor == 1))
                {
              

                    // Despite the variable names, these details belong to the current session
                    // user, not to a removed user, and fill the Sender attribute.
                    UserFacade CUser = new UserFacade(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                    CUser.GetUser(Convert.ToUInt64(base.UserID), "", "", ref RemovedUserDetailsXML);

                    RemovedUserDetailsString = GetUserDetails(RemovedUserDetailsXML);

                    MessageBuilder = new StringBuilder();
                    SubjectBuilder = new StringBuilder();

                    // Unlike the add message, this one has no Creator attribute and no link
                    // collection, so no page URL is built on this path.
                    MessageBuilder.AppendFormat(@"<MESSAGE Sender='{0}'>{1}</MESSAGE>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(RemovedUserDetailsString), PlanNav.InnerXml);
                    SubjectBuilder.AppendFormat(@"<SUBJECT>{0}</SUBJECT>", PlanNav.InnerXml);

                    if (NotificationCode != null)
                    {
                        NotifyObj = new NotificationFacadeClass(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage, TaskControlLibrary);
                        

                        // Recipients come from the pruned XML, and the facade's return value is
                        // passed straight back, as in the add path.
                        Notification_ReturnMessage = NotifyObj.SendNotification(PlanXmlDoc.InnerXml, SubjectBuilder.ToString(), MessageBuilder.ToString(), NotificationCode);
                        if (Notification_ReturnMessage != null)
                        {
                            return Notification_ReturnMessage;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                return null;

            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
            }
        }


        /// <summary>
        /// Get Plan Reader/Author page url
        /// </summary>
        private string GetEmailROPageUrl(ref string PlanID)
        {
            StringBuilder ReferenceBuilder = null;
            StringBuilder SolutionPageBuilder = null;
            StringBuilder ParameterListBuilder = null;
            StringBuilder QueryStringBuilder = null;
            // Mode EMAIL is sent as a query parameter of the default page, next to the encrypted
            // plan reference.
            string Mode = "EMAIL";
            string internetProtocol = null;
            string internetAddress = null;
            string PlanROPageRelativeName = "Planner_ROPlanDetails.aspx";
            // Protocol and address are joined with nothing in between, so any separator such as
            // "://" must already be part of one of the two values.
            internetProtocol = ALCommon.GetCommunicationProtocol();
            internetAddress = ALCommon.GetInternetAddress();
            ReferenceBuilder = new StringBuilder();
            ReferenceBuilder.AppendFormat("{0}{1}/{2}/{3}/ASPX/{4}", internetProtocol, internetAddress, base.TenantName, "StrategicPlanner", PlanROPageRelativeName);
            SolutionPageBuilder = new StringBuilder();
            // The plan id travels only in encrypted form: "PLANID=<id>" goes through
            // ALCommon.Encrypt and becomes the Param value.
            SolutionPageBuilder.AppendFormat("PLANID={0}", PlanID);
            ParameterListBuilder = new StringBuilder();
            // SolutionPage receives the page address from ReferenceBuilder unencoded, while
            // Language and Mode come first in the list.
            ParameterListBuilder.AppendFormat("Language={0}&Mode={1}&SolutionPage={2}&Param={3}", base.CurrentLanguage, Mode, ReferenceBuilder, ALCommon.Encrypt(SolutionPageBuilder.ToString()));
            QueryStringBuilder = new StringBuilder();
            // The final link points at the tenant's default.aspx, with the parameter list as its
            // query string.
            QueryStringBuilder.AppendFormat("{0}{1}/{2}/default.aspx?{3}", internetProtocol, internetAddress, base.TenantName, ParameterListBuilder.ToString());
            // Every '&' in the whole URL is replaced, the parameter separators and any inside the
            // encrypted value alike, so the result reads like
            // default.aspx?Language=en%26Mode=EMAIL%26SolutionPage=...%26Param=...
            QueryStringBuilder = QueryStringBuilder.Replace("&", "%26");
            return QueryStringBuilder.ToString();
        }


        /// <summary>
        /// Get Notifiable Users
        /// </summary>
        public void NotifiableUsers(string ListofUsers, string ListofGroups, string Role, ref string NotifyAddUser)
        {
            string OutputXML = null;
            SearchConfiguration SearchObj = null;
            StringBuilder SearchXML = null;
            string GroupId = null;
            XPathDocument UserInputXML = null;
            XPathDocument GroupInputXML = null;
            XPathDocument OutputXPathDoc = null;
            XPathNavigator UserInputNav = null;
            XPathNavigator GroupInputNav = null;
            XPathNavigator OutputXPathNav = null;
            XPathNodeIterator UserXItrn_New = null;
            XPathNodeIterator UserXItrn_Old = null;
            XPathNodeIterator UserXItrn_Disassociated = null;
            XPathNodeIterator GroupXItrn_New = null;
            XPathNodeIterator GroupXItrn_Old = null;
            XPathNodeIterator GroupXItrn_Disassociated = null;
            XPathNodeIterator GroupMemberUserXItrn = null;

            // Serves as a set of user ids already handled, and its values are always 0. The order
            // of the stages below matters: ids taken in first from old or disassociated users and
            // groups are never written out, and only ids first added in the new-group and new-user
            // stages reach the output.
            Dictionary<string, int> NotifyGroupAndUsers = new Dictionary<string, int>();
            StringBuilder UserBuilder = null;
            string ParentNode = null;

            try
            {

                // NotifyAddUser is both input and output: its incoming value goes through
                // PlanNotificationAdditionalInfo to fill the start of PLAN, and it is then
                // overwritten with the finished XML.
                UserBuilder = new StringBuilder();
                UserBuilder.Append("<PLAN>");
                UserBuilder.Append(PlanNotificationAdditionalInfo(NotifyAddUser));
                // Role is compared after ToUpper, so "readers" or "Authors" also match; the chosen
                // name is used for every user element written.
                if (Role.ToUpper().Equals("READERS"))
                {
                    ParentNode = "PLAN_READERS";
                }
                else if (Role.ToUpper().Equals("AUTHORS"))
                {
                    ParentNode = "PLAN_AUTHORS";
                }

                UserInputXML = new XPathDocument(new StringReader(ListofUsers));
                UserInputNav = UserInputXML.CreateNavigator();
                // The '//' paths find USER and GROUP elements at any depth; an element flagged
                // both NEW and DISASSOCIATE appears in two iterators, and the earlier stage wins.
                UserXItrn_Old = UserInputNav.Select("//USER[@NEW='FALSE']/USERID");
                UserXItrn_New = UserInputNav.Select("//USER[@NEW='TRUE']/USERID");
                UserXItrn_Disassociated = UserInputNav.Select("//USER[@DISASSOCIATE='TRUE']/USERID");

                GroupInputXML = new XPathDocument(new StringReader(ListofGroups));
                GroupInputNav = GroupInputXML.CreateNavigator();
                GroupXItrn_Old = GroupInputNav.Select("//GROUP[@NEW='FALSE']/GROUPID");
                GroupXItrn_New = GroupInputNav.Select("//GROUP[@NEW='TRUE']/GROUPID");
                GroupXItrn_Disassociated = GroupInputNav.Select("//GROUP[@DISASSOCIATE='TRUE']/GROUPID");


                /// <summary>
                /// Key/value container to pass users to be notified
                /// </summary>
                if (UserXItrn_Old.Count > 0)
                {
                    // Users already on the plan are recorded first only so that they are skipped
                    // when new ids are written later.
                    while (UserXItrn_Old.MoveNext())
                    {
                        if (!NotifyGroupAndUsers.ContainsKey(UserXItrn_Old.Current.InnerXml))
                        {
                            NotifyGroupAndUsers.Add(UserXItrn_Old.Current.InnerXml, 0);
                        }
                    }
                }

                /// <summary>
                /// Get users for group id which are having old flag
                /// </summary>

                if (GroupXItrn_Old.Count > 0)
                {

                    // A single search is sent with one GROUPID filter per old group, and it asks
                    // for the GROUP.GROUP_MEMBERUSER related fields so that member user ids come
                    // back.
                    SearchXML = new StringBuilder();
                    SearchXML.Append("<INPUTXML>");
                    SearchXML.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", base.TenantName, base.CurrentLanguage, base.UserID, base.SessionID);
                    SearchXML.Append("<SEARCHCOLLECTION>");
                    SearchXML.Append("<SEARCH>");
                    SearchXML.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    SearchXML.Append("<FILTERLIST>");

                    while (GroupXItrn_Old.MoveNext())
                    {
                        GroupId = GroupXItrn_Old.Current.InnerXml;
                        SearchXML.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>", GroupId);
                    }
                    SearchXML.Append("</FILTERLIST>");
                    SearchXML.Append("<FIELDCOLLECTION>");
                    SearchXML.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    SearchXML.Append("</FIELDCOLLECTION>");
                    SearchXML.Append("</SEARCH>");
                    SearchXML.Append("</SEARCHCOLLECTION>");
                    SearchXML.Append("</INPUTXML>");
                    SearchObj = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                    // DoSearch fills OutputXML by reference; the same variable is reused by each
                    // later group search.
                    SearchObj.DoSearch(SearchXML.ToString(), ref OutputXML);
                    OutputXPathDoc = new XPathDocument(new StringReader(OutputXML));
                    OutputXPathNav = OutputXPathDoc.CreateNavigator();
                    // Members of old groups join the set, so a member who is also listed as a new
                    // user, or who sits in a new group, is not written again.
                    GroupMemberUserXItrn = OutputXPathNav.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");
                    if (GroupMemberUserXItrn.Count > 0)
                    {
                        while (GroupMemberUserXItrn.MoveNext())
                        {
                            if (!NotifyGroupAndUsers.ContainsKey(GroupMemberUserXItrn.Current.InnerXml))
                            {
                                NotifyGroupAndUsers.Add(GroupMemberUserXItrn.Current.InnerXml, 0);
                            }

                        }
                    }
                }
                /// <summary>
                /// Get users for group id which are having disassociate flag
                /// </summary>

                if (GroupXItrn_Disassociated.Count > 0)
                {
                    // Members of disassociated groups are collected the same way, which keeps them
                    // out of the output even if they also appear in a new group.
                    SearchXML = new StringBuilder();
                    SearchXML.Append("<INPUTXML>");
                    SearchXML.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", base.TenantName, base.CurrentLanguage, base.UserID, base.SessionID);
                    SearchXML.Append("<SEARCHCOLLECTION>");
                    SearchXML.Append("<SEARCH>");
                    SearchXML.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    SearchXML.Append("<FILTERLIST>");

                    while (GroupXItrn_Disassociated.MoveNext())
                    {
                        GroupId = GroupXItrn_Disassociated.Current.InnerXml;
                        SearchXML.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>", GroupId);
                    }
                    SearchXML.Append("</FILTERLIST>");
                    SearchXML.Append("<FIELDCOLLECTION>");
                    SearchXML.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    SearchXML.Append("</FIELDCOLLECTION>");
                    SearchXML.Append("</SEARCH>");
                    SearchXML.Append("</SEARCHCOLLECTION>");
                    SearchXML.Append("</INPUTXML>");
                    SearchObj = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                    SearchObj.DoSearch(SearchXML.ToString(), ref OutputXML);
                    OutputXPathDoc = new XPathDocument(new StringReader(OutputXML));
                    OutputXPathNav = OutputXPathDoc.CreateNavigator();
                    GroupMemberUserXItrn = OutputXPathNav.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");
                    if (GroupMemberUserXItrn.Count > 0)
                    {
                        while (GroupMemberUserXItrn.MoveNext())
                        {
                            if (!NotifyGroupAndUsers.ContainsKey(GroupMemberUserXItrn.Current.InnerXml))
                            {
                                NotifyGroupAndUsers.Add(GroupMemberUserXItrn.Current.InnerXml, 0);
                            }

                        }
                    }
                }


                /// <summary>
                /// Add users for which disassociate flag is present
                /// </summary>
                if (UserXItrn_Disassociated.Count > 0)
                {
                    // Disassociated users are marked as seen, so a user both removed directly and
                    // added through a new group is not written.
                    while (UserXItrn_Disassociated.MoveNext())
                    {
                        if (!NotifyGroupAndUsers.ContainsKey(UserXItrn_Disassociated.Current.InnerXml))
                        {
                            NotifyGroupAndUsers.Add(UserXItrn_Disassociated.Current.InnerXml, 0);
                        }
                    }
                }

                /// <summary>
                /// Get users for group id which are having new flag
                /// </summary>
                if (GroupXItrn_New.Count > 0)
                {

                    // Only members of new groups who are not already in the set are written, each
                    // as a ParentNode element with TYPE='RELATION'; for example with old user 5
                    // and a new group holding users 5 and 8, only <PLAN_READERS
                    // TYPE='RELATION'>8</PLAN_READERS> is added.
                    SearchXML = new StringBuilder();
                    SearchXML.Append("<INPUTXML>");
                    SearchXML.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", base.TenantName, base.CurrentLanguage, base.UserID, base.SessionID);
                    SearchXML.Append("<SEARCHCOLLECTION>");
                    SearchXML.Append("<SEARCH>");
                    SearchXML.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    SearchXML.Append("<FILTERLIST>");

                    while (GroupXItrn_New.MoveNext())
                    {
                        GroupId = GroupXItrn_New.Current.InnerXml;
                        SearchXML.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>", GroupId);
                    }
                    SearchXML.Append("</FILTERLIST>");
                    SearchXML.Append("<FIELDCOLLECTION>");
                    SearchXML.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    SearchXML.Append("</FIELDCOLLECTION>");
                    SearchXML.Append("</SEARCH>");
                    SearchXML.Append("</SEARCHCOLLECTION>");
                    SearchXML.Append("</INPUTXML>");
                    SearchObj = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                    SearchObj.DoSearch(SearchXML.ToString(), ref OutputXML);
                    OutputXPathDoc = new XPathDocument(new StringReader(OutputXML));
                    OutputXPathNav = OutputXPathDoc.CreateNavigator();
                    GroupMemberUserXItrn = OutputXPathNav.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");
                    if (GroupMemberUserXItrn.Count > 0)
                    {
                        while (GroupMemberUserXItrn.MoveNext())
                        {
                            if (!NotifyGroupAndUsers.ContainsKey(GroupMemberUserXItrn.Current.InnerXml))
                            {
                                NotifyGroupAndUsers.Add(GroupMemberUserXItrn.Current.InnerXml, 0);
                                UserBuilder.AppendFormat("<{0} TYPE='RELATION'>{1}</{2}>", ParentNode, GroupMemberUserXItrn.Current.InnerXml, ParentNode);
                            }


                        }
                    }
                }

                // New users are handled last, so a new user who already came in through a new
                // group is written only once, by the group stage.
                if (UserXItrn_New.Count > 0)
                {
                    while (UserXItrn_New.MoveNext())
                    {
                        if (!NotifyGroupAndUsers.ContainsKey(UserXItrn_New.Current.InnerXml))
                        {
                            NotifyGroupAndUsers.Add(UserXItrn_New.Current.InnerXml, 0);
                            UserBuilder.AppendFormat("<{0} TYPE='RELATION'>{1}</{2}>", ParentNode, UserXItrn_New.Current.InnerXml, ParentNode);
                        }
                    }
                }

                // Closes the PLAN element opened at the start; when nothing new was found the
                // result holds only the additional info.
                UserBuilder.AppendFormat("</PLAN>");

                NotifyAddUser = UserBuilder.ToString();
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
            }
        }
    }
}
