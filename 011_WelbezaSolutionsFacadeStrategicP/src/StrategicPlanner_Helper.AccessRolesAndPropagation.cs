/*
 * Works out which roles a user holds on plans and marketing activities, and gathers plan or
 * activity role holders as relation elements to pass on. Membership checks either run a GROUP
 * search through SearchConfiguration.GetHierarchialData or test XPath against a document the
 * caller already fetched, and they append matching relationship names to a caller-owned list.
 * getUserAccessTypeBasedOnRolesForMarketingActivity turns such a list into one USERACCESS level.
 * The Fetch…RolesToPropogate methods search a plan or activity and pass each user ID through
 * AddUserRelations, which skips IDs already recorded in a $-delimited StringBuilder. Every search
 * takes TenantName, SessionID and CurrentLanguage from the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.XPath;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        #region Private Methods

        /// <summary>
        /// Check whether the user is a member of CompleteAccess group
        /// </summary>
        /// <param name="sb_CompleteAccessGroupList"></param>
        /// <param name="SuppliedUserID"></param>
        /// <param name="AccessRoles"></param>
        private void CheckForCompleteAccessGroup(StringBuilder sb_CompleteAccessGroupList, string SuppliedUserID, ref List<string> AccessRoles)
        {
            StringBuilder sb_Args = null;
            SearchConfiguration sc = null;
            string Status = null;
            string OutPayload = null;
            string strGroupID = null;

            #region Create Search Criteria
            // The request searches GROUP entities with authorization turned off and selects only
            // GROUPID. It keeps groups whose GROUPID is in the supplied list and which have the
            // supplied user as a GROUP_MEMBERUSER member. Placeholders 0 to 3 carry the caller's
            // session. Placeholder 4 is the group list text as given, so it must already be in IN
            // form, such as (g1,g2) as built by GetCompleteAccessGropuList. Placeholder 5 is the
            // escaped user ID, so a&b is sent as a&amp;b.
            sb_Args = new StringBuilder(500);
            sb_Args.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>GROUP</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETENTITY>
                                                   <PRIVILEGENAME>READ</PRIVILEGENAME>                                                                                                            
                                                    <FILTERLIST>			                                            
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>GROUPID</EXPRESSION>
                                                            <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                            
                                                        </FILTER>
                                                        <FILTER>
                                                            <FILTERID>2</FILTERID>
                                                            <EXPRESSION>USERID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>    
                                                            <RELATIONSHIPNAME>GROUP_MEMBERUSER</RELATIONSHIPNAME>                                                        
                                                        </FILTER>
                                                    </FILTERLIST>  
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>GROUPID</FIELDNAME>
                                                            <ALIAS>GROUPID</ALIAS>
                                                        </EXPRESSION>	                                                        		                                            
                                                    </SELECTLIST>                                                                                                                                                                    
                                               </TARGETENTITY>
                                             </SEARCH>"
                                , CurrentLanguage, TenantName, UserID, SessionID, sb_CompleteAccessGroupList.ToString(), SecurityElement.Escape(SuppliedUserID));
            #endregion

            #region Action

            // The search runs under the instance's own UserID and session. The user being checked
            // is only the filter value SuppliedUserID, so it can differ from the caller.
            sc = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            Status = sc.GetHierarchialData(sb_Args.ToString(), ref OutPayload);
            // Only a null status counts as success here. Any returned status leaves AccessRoles
            // unchanged, and so does a payload without a GROUPID value.
            if (Status == null)
            {
                // One non-empty GROUPID from the payload is enough. For example, a result holding
                // group g7 adds COMPLETEACCESS once, however many groups matched.
                strGroupID = ALCommon.GetInnerValue(ref OutPayload, "<GROUPID>", "</GROUPID>");
                if (!string.IsNullOrEmpty(strGroupID))
                {
                    AccessRoles.Add("COMPLETEACCESS");
                }
            }
            #endregion
        }

        /// <summary>
        /// Check whether the user is a member of CompleteAccess group
        /// </summary>
        /// <param name="sb_CompleteAccessGroupList"></param>
        /// <param name="UserID"></param>
        /// <param name="AccessRoles"></param>
        /// <param name="SuppliedUserId"></param>
        private void checkForCompleteAccessGroupRestful(StringBuilder sb_CompleteAccessGroupList, string UserID, ref List<string> AccessRoles, string SuppliedUserId)
        {
            StringBuilder sb_Args = null;
            SearchConfiguration sc = null;
            string Status = null;
            string OutPayload = null;
            string strGroupID = null;

            #region Create Search Criteria
            // The search is the same as in CheckForCompleteAccessGroup, but here the UserID
            // parameter hides the class member of that name. The session attributes below
            // therefore carry the UserID passed in, while SuppliedUserId goes escaped into the
            // membership filter.
            sb_Args = new StringBuilder(500);
            sb_Args.AppendFormat(@"<SEARCH>
                <TARGETOBJECT>GROUP</TARGETOBJECT>
                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}' />
                <TARGETENTITY>
                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                    <FILTERLIST>
                        <FILTER>
                            <FILTERID>1</FILTERID>
                            <EXPRESSION>GROUPID</EXPRESSION>
                            <OPERATOR>IN</OPERATOR>
                            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                        </FILTER>
                        <FILTER>
                            <FILTERID>2</FILTERID>
                            <EXPRESSION>USERID</EXPRESSION>
                            <OPERATOR>EQUALTO</OPERATOR>
                            <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                            <RELATIONSHIPNAME>GROUP_MEMBERUSER</RELATIONSHIPNAME>
                        </FILTER>
                    </FILTERLIST>
                    <SELECTLIST>
                        <EXPRESSION>
                            <FIELDNAME>GROUPID</FIELDNAME>
                            <ALIAS>GROUPID</ALIAS>
                        </EXPRESSION>
                    </SELECTLIST>
                </TARGETENTITY>
                </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, sb_CompleteAccessGroupList.ToString(), SecurityElement.Escape(SuppliedUserId));
            #endregion

            #region Action

            // This is built with the UserID parameter, not the instance member, so the search runs
            // in the passed user's name.
            sc = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            Status = sc.GetHierarchialData(sb_Args.ToString(), ref OutPayload);
            // Unlike the other variant, an empty status string is also treated as success, so both
            // null and "" let the GROUPID check run.
            if (string.IsNullOrEmpty(Status))
            {
                strGroupID = ALCommon.GetInnerValue(ref OutPayload, "<GROUPID>", "</GROUPID>");
                // A non-empty GROUPID adds COMPLETEACCESS. A second call on the same list adds it
                // again, because there is no duplicate check.
                if (!string.IsNullOrEmpty(strGroupID))
                {
                    AccessRoles.Add("COMPLETEACCESS");
                }
            }
            #endregion
        }

        /// <summary>
        /// Gets the User Relationship filters. 
        /// </summary>
        /// <param name="UserID">The user ID.</param>
        /// <param name="UserRelationshipList">The user relationship list.</param>
        /// <param name="sb_UserRelations">The sb_ user relations.</param>
        private static void GetUserFilters(string UserID, string[] UserRelationshipList, StringBuilder sb_UserRelations)
        {
            // Appends one RELATIONSHIP fragment per name into the caller's builder, each selecting
            // USERID from that relationship without any filter, so every related user is returned.
            // An empty array appends nothing, and a null array throws in the foreach. The selected
            // shape, relationship then USER then USERID, matches the path that GetUserAccessRoles
            // tests.
            foreach (string strFilter in UserRelationshipList)
            {
                sb_UserRelations.AppendFormat(@"<RELATIONSHIP NAME='{0}'>                                                       
                                                         <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>USERID</FIELDNAME>
                                                                <ALIAS>USERID</ALIAS>
                                                            </EXPRESSION>	                                                        		                                            
                                                        </SELECTLIST>
                                                     </RELATIONSHIP>", strFilter, UserID);
            }
        }

        /// <summary>
        /// Gets the User Relationship filters. 
        /// </summary>
        /// <param name="UserID">The user ID.</param>
        /// <param name="GroupRelationshipList">List of Group Relationships.</param>
        /// <param name="sb_GroupRelations">The group relations - Group Relationship XML Stringbuilder.</param>
        private static void GetGroupFilters(string UserID, string[] GroupRelationshipList, StringBuilder sb_GroupRelations)
        {
            // For each group relationship, appends a fragment that selects GROUPID and, nested
            // inside it, GROUP_MEMBERUSER selecting USERID. The result then lists every group
            // together with its member users, which is the GROUP/GROUP_MEMBERUSER/USER/USERID path
            // that GetGroupAccessRoles matches. No STATUS filter is added, unlike the group
            // fragments in FetchPlanRolesToPropogate.
            foreach (string strFilter in GroupRelationshipList)
            {
                sb_GroupRelations.AppendFormat(@"<RELATIONSHIP NAME='{0}'>                                                        
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>GROUPID</FIELDNAME>
                                                                <ALIAS>GROUPID</ALIAS>
                                                            </EXPRESSION>	                                                        		                                            
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='GROUP_MEMBERUSER'>                                                        
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>USERID</FIELDNAME>
                                                                    <ALIAS>USERID</ALIAS>
                                                                </EXPRESSION>	                                                        		                                            
                                                            </SELECTLIST>
                                                         </RELATIONSHIP>
                                                     </RELATIONSHIP>", strFilter, UserID);
            }
        }

        /// <summary>
        ///  Converts XPathNodeIterator into Group list
        /// </summary>
        /// <param name="xpItr_GroupList"></param>
        /// <param name="sb_CompleteAccessGroupList"></param>
        private void GetCompleteAccessGropuList(XPathNodeIterator xpItr_GroupList, StringBuilder sb_CompleteAccessGroupList)
        {
            bool Flag = false;
            // Count works on a clone of the iterator, so the first MoveNext below still lands on
            // the first node. The output is a parenthesised comma list for an IN filter: nodes g1,
            // g2 and g3 give (g1,g2,g3), a single node gives (g1), and an empty iterator leaves
            // the builder untouched. Values are written unquoted.
            if (xpItr_GroupList.Count > 0)
            {
                Flag = xpItr_GroupList.MoveNext();
                sb_CompleteAccessGroupList.AppendFormat("({0}", xpItr_GroupList.Current.Value);
                // The assignment sits inside the condition, so the loop stops right after the last
                // node has been appended.
                while (Flag = xpItr_GroupList.MoveNext())
                {
                    sb_CompleteAccessGroupList.AppendFormat(",{0}", xpItr_GroupList.Current.Value);
                }
                // The closing parenthesis is written only on the non-empty path, so the builder
                // never holds a half-open list.
                sb_CompleteAccessGroupList.AppendFormat(")");
            }

        }

        /// <summary>
        /// Gets the group access roles.
        /// </summary>
        /// <param name="UserID">The user ID.</param>
        /// <param name="xpNav_Plan">The xp nav_ plan.</param>
        /// <param name="GroupRelationshipList">The group relationship list.</param>
        /// <param name="AccessRoles">The access roles.</param>
        private void GetGroupAccessRoles(string UserID, XPathNavigator xpNav_Plan, string[] GroupRelationshipList, ref List<string> AccessRoles)
        {
            // The navigator must point at the plan node, because each path below is evaluated
            // relative to it, not from the document root.
            XPathNavigator TempNavigator = null;

            #region User in Group

            foreach (string GroupRelationship in GroupRelationshipList)
            {
                // For relationship PLAN_AUTHOR_GROUP and user u1 the path is
                // PLAN_AUTHOR_GROUP/GROUP[GROUP_MEMBERUSER/USER/USERID = 'u1']. It matches if any
                // group under that relationship has u1 as a member. The relationship name, not the
                // group ID, is added to AccessRoles.
                TempNavigator = xpNav_Plan.SelectSingleNode(GroupRelationship + "/GROUP[GROUP_MEMBERUSER/USER/USERID = '" + UserID + "']");
                if (TempNavigator != null)
                {
                    AccessRoles.Add(GroupRelationship);
                }
            }

            #endregion User in Group
        }

        /// <summary>
        /// Gets the user access roles.
        /// </summary>
        /// <param name="UserID">The user ID.</param>
        /// <param name="xpNav_Plan">The xp nav_ plan.</param>
        /// <param name="UserRelationshipList">The user relationship list.</param>
        /// <param name="AccessRoles">The access roles.</param>
        private void GetUserAccessRoles(string UserID, XPathNavigator xpNav_Plan, string[] UserRelationshipList, ref List<string> AccessRoles)
        {
            // Like GetGroupAccessRoles, this works relative to the plan node and appends to the
            // caller's list without clearing it first.
            XPathNavigator TempNavigator = null;

            #region User

            foreach (string UserRelationship in UserRelationshipList)
            {
                // The predicate sits on the relationship node itself: PLAN_READERS[USER/USERID =
                // 'u1'] selects the plan's PLAN_READERS child when any USER under it has that ID.
                // A name repeated in UserRelationshipList is appended once per repetition.
                TempNavigator = xpNav_Plan.SelectSingleNode(UserRelationship + "[USER/USERID = '" + UserID + "']");
                if (TempNavigator != null)
                {
                    AccessRoles.Add(UserRelationship);
                }
            }

            #endregion
        }

        /// <summary>
        /// Check whether the user is a member of CompleteAccess group
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="EntityXpathNavigator"></param>
        /// <param name="UserRelationshipList"></param>
        /// <param name="GroupRelationshipList"></param>
        /// <param name="AccessRoles"></param>
        private void getUserAccessRolesForWorkflows(string UserID, XPathNavigator EntityXpathNavigator, string[] UserRelationshipList, string[] GroupRelationshipList, ref List<string> AccessRoles)
        {
            // Both arrays must be non-null, since foreach over null throws; an empty array simply
            // adds nothing. User relationships are checked before group relationships, so matches
            // appear in AccessRoles in that order.
            XPathNavigator xpNav_TempNavigator = null;

            #region User

            foreach (string strUserRelationship in UserRelationshipList)
            {
                // The leading // makes the path start at the document root, so the relationship is
                // found at any depth and not only under the navigator's current node. For
                // relationship R and user u1 the query is //R/USER[USERID='u1'], and a match in
                // any nested entity counts.
                xpNav_TempNavigator = EntityXpathNavigator.SelectSingleNode("//" + strUserRelationship + @"/USER[USERID='" + UserID + "']");
                if (xpNav_TempNavigator != null)
                {
                    AccessRoles.Add(strUserRelationship);
                }
            }

            #endregion

            #region User in Group

            // Group memberships use the same document-wide search through GROUP and
            // GROUP_MEMBERUSER down to the user. A user in several groups of one relationship
            // still adds that relationship name only once per list entry.
            foreach (string strGroupRelationship in GroupRelationshipList)
            {
                xpNav_TempNavigator = EntityXpathNavigator.SelectSingleNode("//" + strGroupRelationship + @"/GROUP/GROUP_MEMBERUSER/USER[USERID='" + UserID + "']");
                if (xpNav_TempNavigator != null)
                {
                    AccessRoles.Add(strGroupRelationship);
                }
            }

            #endregion
        }

        /// <summary>
        /// Gets the DenyUser access roles.
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="EntityXpathNavigator"></param>
        /// <param name="DenyUserRelationshipList"></param>
        /// <param name="DenyGroupRelationshipList"></param>
        /// <param name="DenyAccessRoles"></param>
        private void getDenyUserAccessRolesForWorkflows(string UserID, XPathNavigator EntityXpathNavigator, string[] DenyUserRelationshipList, string[] DenyGroupRelationshipList, ref List<string> DenyAccessRoles)
        {
            // The lookups match getUserAccessRolesForWorkflows, but results go to DenyAccessRoles.
            // Nothing here removes entries from an allow list, so combining the two lists is left
            // to the caller.
            XPathNavigator xpNav_TempNavigator = null;

            #region User

            foreach (string strUserRelationship in DenyUserRelationshipList)
            {
                xpNav_TempNavigator = EntityXpathNavigator.SelectSingleNode("//" + strUserRelationship + @"/USER[USERID='" + UserID + "']");
                if (xpNav_TempNavigator != null)
                {
                    DenyAccessRoles.Add(strUserRelationship);
                }
            }

            #endregion

            #region User in Group

            // Deny group memberships are checked after deny users, with the same document-wide
            // path through GROUP_MEMBERUSER.
            foreach (string strGroupRelationship in DenyGroupRelationshipList)
            {
                xpNav_TempNavigator = EntityXpathNavigator.SelectSingleNode("//" + strGroupRelationship + @"/GROUP/GROUP_MEMBERUSER/USER[USERID='" + UserID + "']");
                if (xpNav_TempNavigator != null)
                {
                    DenyAccessRoles.Add(strGroupRelationship);
                }
            }

            #endregion
        }

        /// <summary>
        /// Gets the user access type based on roles.
        /// </summary>    
        /// <param name="AccessRolesList">The access roles list.</param>
        /// <returns></returns>
        private USERACCESS getUserAccessTypeBasedOnRolesForMarketingActivity(List<string> AccessRolesList)
        {
            // A null or empty list skips every check and ends at NO_ACCESS.
            if (AccessRolesList != null && AccessRolesList.Count > 0)
            {
                // Write roles are tested first, so a list holding both a write role and a read
                // role, such as PLAN_READERS together with COMPLETEACCESS, yields WRITE_ACCESS.
                // List.Contains compares exactly and case-sensitively, so completeaccess would not
                // match.
                if (AccessRolesList.Contains("MARKETING_ACTIVITY_CREATOR") || AccessRolesList.Contains("MARKETING_ACTIVITY_MODIFIER")
                    || AccessRolesList.Contains("MARKETING_ACTIVITY_OWNER") || AccessRolesList.Contains("MARKETING_ACTIVITY_COORDINATOR") || AccessRolesList.Contains("COMPLETEACCESS"))
                {
                    return USERACCESS.WRITE_ACCESS;
                }
                else if (AccessRolesList.Contains("MARKETING_ACTIVITY_READERS") || AccessRolesList.Contains("MARKETINGACTIVITY_REVIEWER"))
                {
                    return USERACCESS.READ_ACCESS;
                }
                else if (AccessRolesList.Contains("PLAN_CREATOR") || AccessRolesList.Contains("PLAN_MODIFIER")
                    || AccessRolesList.Contains("PLAN_AUTHORS") || AccessRolesList.Contains("PLAN_BUDGETMANAGER") || AccessRolesList.Contains("PLAN_PLANUNIVERSE_USER")
                    || AccessRolesList.Contains("PLAN_AUTHOR_GROUP") || AccessRolesList.Contains("PLAN_PLANUNIVERSE_GROUP") || AccessRolesList.Contains("BUDGETMANAGER"))
                {
                    return USERACCESS.READ_ACCESS;
                }
                else if (AccessRolesList.Contains("PLAN_REVIEWER") || AccessRolesList.Contains("PLAN_READER_GROUP") || AccessRolesList.Contains("PLAN_READERS"))
                {
                    return USERACCESS.READ_ACCESS;
                }
                else if (AccessRolesList.Contains("PROJECTMANAGER") || AccessRolesList.Contains("ACTINGPROJECTMANAGER") || AccessRolesList.Contains("READERS")
                    || AccessRolesList.Contains("PROCESSCOMPLETEACCESS_USER") || AccessRolesList.Contains("DELIVERABLEMANAGER") || AccessRolesList.Contains("BRIEFINITIATOR")
                    || AccessRolesList.Contains("BRIEF_READERS") || AccessRolesList.Contains("BRIEF_READER_GROUPS"))
                {
                    return USERACCESS.READ_ACCESS;
                }
            }
            // This is reached for null or empty lists and for lists whose entries match none of
            // the names above.
            return USERACCESS.NO_ACCESS;
        }
        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Gets the Plan Universe
        /// </summary>
        /// <param name="PlanID"></param>
        /// <param name="PlanData"></param>
        /// <returns></returns>
        public string GetPlanUniverse(string PlanID, ref string PlanData)
        {
            string strArgsTemplate = null;
            string Status = null;
            XPathDocument xpDoc_SearchConfiguration = null;
            XPathNavigator xpNav_SearchConfigurationCollection = null;
            XPathNavigator xpNav_SearchConfiguration = null;
            string SearchXMLPath = null;
            SearchConfiguration sc = null;

            // The cache is read under the key PlanRO_ plus the plan ID. On a hit PlanData is
            // filled and no search runs, so Status stays null and the caller sees success.
            SyncCache("PlanRO_" + PlanID, "", SPCacheOperations.Get, ref PlanData);

            if (string.IsNullOrEmpty(PlanData))
            {
                // On a miss, the tenant's NSearchConfiguration file must contain a CONFIGURATION
                // named PLANUNIV, because its InnerXml is used as the search template.
                SearchXMLPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "NSearchConfiguration");
                xpDoc_SearchConfiguration = new XPathDocument(SearchXMLPath);
                xpNav_SearchConfigurationCollection = xpDoc_SearchConfiguration.CreateNavigator();
                xpNav_SearchConfiguration = xpNav_SearchConfigurationCollection.SelectSingleNode("SEARCHCOLLECTION/CONFIGURATION[@Name='PLANUNIV']");
                // These are plain text substitutions of $…$ markers. Only PlanID is XML-escaped,
                // so P&1 becomes P&amp;1.
                strArgsTemplate = xpNav_SearchConfiguration.InnerXml.Replace("$USERID$", UserID);
                strArgsTemplate = strArgsTemplate.Replace("$SESSIONID$", SessionID);
                strArgsTemplate = strArgsTemplate.Replace("$TENANTNAME$", TenantName);
                strArgsTemplate = strArgsTemplate.Replace("$LANGUAGE$", CurrentLanguage);
                strArgsTemplate = strArgsTemplate.Replace("$PLANID$", SecurityElement.Escape(PlanID));
                //Calling Searchfacade
                sc = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                // The search result is written straight into PlanData, and its status is returned
                // as is.
                Status = sc.GetHierarchialData(strArgsTemplate, ref PlanData);
            }

            return Status;
        }

        /// <summary>
        /// Builds a parenthesised, comma-separated list of the plan-universe user IDs under the
        /// given plan node, in the same form as GetCompleteAccessGropuList. For example, users u1
        /// and u2 give (u1,u2). With no such users the builder is left unchanged.
        /// </summary>
        private void GetUniverseUserFilter(XPathNavigator xpNav_Plan, StringBuilder sb_UserIds)
        {
            bool Flag = false;
            XPathNodeIterator xpItr_UserIds = null;
            xpItr_UserIds = xpNav_Plan.Select("PLAN_PLANUNIVERSE_USER/USER/USERID");
            if (xpItr_UserIds.Count > 0)
            {
                Flag = xpItr_UserIds.MoveNext();
                sb_UserIds.AppendFormat("({0}", xpItr_UserIds.Current.Value);
                while (Flag = xpItr_UserIds.MoveNext())
                {
                    sb_UserIds.AppendFormat(",{0}", xpItr_UserIds.Current.Value);
                }
                sb_UserIds.Append(")");
            }
        }

        /// <summary>
        /// Reads the plan's budget managers, readers and authors, each only when its flag is set,
        /// and appends one relation element per user to sb_ActivityRoles. Authors become
        /// MARKETING_ACTIVITY_COORDINATOR, readers MARKETING_ACTIVITY_READERS and budget managers
        /// BUDGETMANAGER. Returns the search status when it is non-null, and null otherwise,
        /// including when no flag is set and no search runs.
        /// </summary>
        public string FetchPlanRolesToPropogate(string PlanID, bool Flag_Athr_PropagationReq, bool Flag_Rdr_PropagationReq, bool Flag_BM_PropagationReq, StringBuilder sb_ActivityRoles)
        {
            string InPayload = null;
            StringBuilder sb_Args = null;
            XPathDocument xpDoc_PLANCOLLECTION = null;
            XPathNavigator xpNav_PLAN = null;
            XPathNavigator xpNav_Temp = null;
            XPathNodeIterator xpNodeItr_Location = null;
            SearchConfiguration sc = null;
            bool RoleAssignmentReq = false;
            string Status = null;
            StringBuilder MDList = null;
            StringBuilder BMList = null;

            // MDList removes duplicates across coordinators and readers together. BMList is
            // separate, so one user can be written both as a coordinator or reader and as a budget
            // manager.
            MDList = new StringBuilder(200);
            BMList = new StringBuilder(200);

            sb_Args = new StringBuilder(2000);
            // TARGETENTITY is left open here. Relationship fragments are appended below, and the
            // closing tags are added only once at least one flag has asked for a relationship.
            sb_Args.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>PLAN</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETENTITY>
                                               <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>PLANID</FIELDNAME>
                                                        <ALIAS>PLANID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>PLANID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>"
                                , CurrentLanguage, TenantName, UserID, SessionID, SecurityElement.Escape(PlanID));

            #region Set Request
            // Each fragment keeps related users whose STATUS is not DELETED, PENDING or REJECTED.
            // In the group fragments that filter sits on GROUP_MEMBERUSER, so every group comes
            // back but only the members that pass the filter.
            if (Flag_BM_PropagationReq)
            {
                RoleAssignmentReq = true;
                sb_Args.Append(@"<RELATIONSHIP NAME='PLAN_BUDGETMANAGER'>
                                            <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>USERID</FIELDNAME>
                                                <ALIAS>USERID</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                        <FILTERLIST>
                                            <FILTER>
                                                <EXPRESSION>STATUS</EXPRESSION>
                                                <OPERATOR>NOTIN</OPERATOR>
                                                <EXPRESSIONVALUE>('DELETED', 'PENDING', 'REJECTED')</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        </RELATIONSHIP>");
            }
            // The reader and author requests each add a direct-user relationship and a group
            // relationship. The nested GROUP_MEMBERUSER in the group relationship returns member
            // USERIDs under the GROUP/GROUP_MEMBERUSER/USER/USERID path read later.
            if (Flag_Rdr_PropagationReq)
            {
                RoleAssignmentReq = true;
                sb_Args.Append(@"<RELATIONSHIP NAME='PLAN_READERS'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>USERID</FIELDNAME>
                                                    <ALIAS>USERID</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>STATUS</EXPRESSION>
                                                    <OPERATOR>NOTIN</OPERATOR>
                                                    <EXPRESSIONVALUE>('DELETED', 'PENDING', 'REJECTED')</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                        </RELATIONSHIP>
                                        <RELATIONSHIP NAME='PLAN_READER_GROUP'>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>GROUPID</FIELDNAME>
                                                <ALIAS>GROUPID</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                        <RELATIONSHIP NAME='GROUP_MEMBERUSER'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>USERID</FIELDNAME>
                                                    <ALIAS>USERID</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>STATUS</EXPRESSION>
                                                    <OPERATOR>NOTIN</OPERATOR>
                                                    <EXPRESSIONVALUE>('DELETED', 'PENDING', 'REJECTED')</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                        </RELATIONSHIP>
                                    </RELATIONSHIP>");
            }
            if (Flag_Athr_PropagationReq)
            {
                RoleAssignmentReq = true;
                sb_Args.Append(@"<RELATIONSHIP NAME='PLAN_AUTHORS'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>USERID</FIELDNAME>
                                                    <ALIAS>USERID</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>STATUS</EXPRESSION>
                                                    <OPERATOR>NOTIN</OPERATOR>
                                                    <EXPRESSIONVALUE>('DELETED', 'PENDING', 'REJECTED')</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                        </RELATIONSHIP>
                                        <RELATIONSHIP NAME='PLAN_AUTHOR_GROUP'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>GROUPID</FIELDNAME>
                                                    <ALIAS>GROUPID</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='GROUP_MEMBERUSER'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>USERID</FIELDNAME>
                                                        <ALIAS>USERID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>STATUS</EXPRESSION>
                                                        <OPERATOR>NOTIN</OPERATOR>
                                                        <EXPRESSIONVALUE>('DELETED', 'PENDING', 'REJECTED')</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                            </RELATIONSHIP>
                                        </RELATIONSHIP>");
            }
            #endregion

            // When every flag is false, sb_Args is never closed or sent, and the method returns
            // null with sb_ActivityRoles unchanged.
            if (RoleAssignmentReq)
            {
                // Closing tags are appended only now, after all requested relationship fragments.
                sb_Args.Append(@"</TARGETENTITY></SEARCH>");
                sc = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                Status = sc.GetHierarchialData(sb_Args.ToString(), ref InPayload);
                // Any non-null status is returned at once, before anything is appended to
                // sb_ActivityRoles.
                if (Status != null)
                {
                    return Status;
                }

                // The payload is parsed from memory, and role relationships are read under the
                // single PLAN node of the PLANCOLLECTION result.
                xpDoc_PLANCOLLECTION = new XPathDocument(new System.IO.StringReader(InPayload));
                xpNav_PLAN = xpDoc_PLANCOLLECTION.CreateNavigator();
                xpNav_PLAN = xpNav_PLAN.SelectSingleNode("PLANCOLLECTION/PLAN");
                // Processing runs authors, then readers, then budget managers, whatever order the
                // fragments had in the request. This processing order decides which role a shared
                // user receives.
                if (Flag_Athr_PropagationReq)
                {
                    xpNav_Temp = xpNav_PLAN.SelectSingleNode("PLAN_AUTHORS");
                    if (xpNav_Temp != null)
                    {
                        xpNodeItr_Location = xpNav_Temp.Select("USER/USERID");
                        // The author users and author group members share MDList with the reader
                        // branch below. A user found in several of these relationships is
                        // therefore emitted only once, under the first role that matches.
                        AddUserRelations("MARKETING_ACTIVITY_COORDINATOR", sb_ActivityRoles, xpNodeItr_Location, MDList);
                    }
                    xpNav_Temp = xpNav_PLAN.SelectSingleNode("PLAN_AUTHOR_GROUP");
                    if (xpNav_Temp != null)
                    {
                        // Members are collected across every group in the relationship. Groups G1
                        // with u1 and u2 and G2 with u2 and u3 give u1, u2, u2, u3, and
                        // AddUserRelations writes u2 only once.
                        xpNodeItr_Location = xpNav_Temp.Select("GROUP/GROUP_MEMBERUSER/USER/USERID");
                        AddUserRelations("MARKETING_ACTIVITY_COORDINATOR", sb_ActivityRoles, xpNodeItr_Location, MDList);
                    }
                }
                if (Flag_Rdr_PropagationReq)
                {
                    xpNav_Temp = xpNav_PLAN.SelectSingleNode("PLAN_READERS");
                    if (xpNav_Temp != null)
                    {
                        xpNodeItr_Location = xpNav_Temp.Select("USER/USERID");
                        // Readers are emitted as MARKETING_ACTIVITY_READERS here. They
                        // share MDList with the authors, so a reader who is already an author is
                        // not added again.
                        AddUserRelations("MARKETING_ACTIVITY_READERS", sb_ActivityRoles, xpNodeItr_Location, MDList);
                    }
                    xpNav_Temp = xpNav_PLAN.SelectSingleNode("PLAN_READER_GROUP");
                    if (xpNav_Temp != null)
                    {
                        // Reader-group members pass through the same shared MDList, so any member
                        // already written as a coordinator or a direct reader is skipped.
                        xpNodeItr_Location = xpNav_Temp.Select("GROUP/GROUP_MEMBERUSER/USER/USERID");
                        AddUserRelations("MARKETING_ACTIVITY_READERS", sb_ActivityRoles, xpNodeItr_Location, MDList);
                    }
                }
                if (Flag_BM_PropagationReq)
                {
                    // Budget managers have no group relationship in this request, so only direct
                    // users are read.
                    xpNav_Temp = xpNav_PLAN.SelectSingleNode("PLAN_BUDGETMANAGER");
                    if (xpNav_Temp != null)
                    {
                        xpNodeItr_Location = xpNav_Temp.Select("USER/USERID");
                        AddUserRelations("BUDGETMANAGER", sb_ActivityRoles, xpNodeItr_Location, BMList);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ActivityID"></param>
        /// <param name="Flag_Coordinator_PropagationReq"></param>
        /// <param name="Flag_BM_PropagationReq"></param>
        /// <param name="sb_ActivityRoles"></param>
        /// <returns></returns>
        public string FetchActivityRolesToPropogate(string ActivityID, bool Flag_Coordinator_PropagationReq, bool Flag_BM_PropagationReq, bool Flag_Rdr_PropagationReq, StringBuilder sb_ActivityRoles)
        {
            string xmpPath = null;
            XPathDocument xpDoc_Config = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav_RootConfig = null;
            XPathNavigator xpNav_QueryConfig = null;
            XPathNavigator xpNav_Output = null;
            XPathNavigator xpNav_Temp = null;
            SearchConfiguration sc = null;
            string strSearchString = null;
            string Status = null;
            string OutPayload = null;
            XPathNodeIterator xpNodeItr_Location = null;
            StringBuilder MDList = null;

            // Nothing runs unless at least one flag is set. Otherwise Status stays null and is
            // returned as success with sb_ActivityRoles unchanged.
            if (Flag_Coordinator_PropagationReq || Flag_BM_PropagationReq || Flag_Rdr_PropagationReq)
            {
                MDList = new StringBuilder(100);
                // The tenant's NSearchConfiguration file must contain a CONFIGURATION named
                // ACTIVITYUSERROLES_PROPOGATION, whose inner XML is the search template. Only the
                // activity ID is XML-escaped before it is substituted.
                xmpPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "NSearchConfiguration");
                xpDoc_Config = new XPathDocument(xmpPath);
                xpNav_RootConfig = xpDoc_Config.CreateNavigator();
                xpNav_QueryConfig = xpNav_RootConfig.SelectSingleNode("SEARCHCOLLECTION/CONFIGURATION[@Name='ACTIVITYUSERROLES_PROPOGATION']");
                strSearchString = xpNav_QueryConfig.InnerXml.Replace("$USERID$", UserID);
                strSearchString = strSearchString.Replace("$SESSIONID$", SessionID);
                strSearchString = strSearchString.Replace("$TENANTNAME$", TenantName);
                strSearchString = strSearchString.Replace("$LANGUAGE$", CurrentLanguage);
                strSearchString = strSearchString.Replace("$MARKETINGACTIVITYID$", SecurityElement.Escape(ActivityID));


                sc = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                Status = sc.GetHierarchialData(strSearchString, ref OutPayload);
                // Both null and empty status count as success. Any other status leaves
                // sb_ActivityRoles as it was and is returned.
                if (string.IsNullOrEmpty(Status))
                {
                    xpDoc = new XPathDocument(new System.IO.StringReader(OutPayload));
                    xpNav_Output = xpDoc.CreateNavigator();
                    xpNav_Output = xpNav_Output.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");
                    // A result without a MARKETINGACTIVITY node appends nothing and still returns
                    // the success status.
                    if (xpNav_Output != null)
                    {
                        if (Flag_Coordinator_PropagationReq)
                        {
                            // Coordinators are read from the activity's own
                            // MARKETING_ACTIVITY_COORDINATOR relationship. Only direct users are
                            // taken, and no group paths are read here.
                            xpNav_Temp = xpNav_Output.SelectSingleNode("MARKETING_ACTIVITY_COORDINATOR");
                            if (xpNav_Temp != null)
                            {
                                xpNodeItr_Location = xpNav_Temp.Select("USER/USERID");
                                AddUserRelations("MARKETING_ACTIVITY_COORDINATOR", sb_ActivityRoles, xpNodeItr_Location, MDList);
                            }
                        }
                        if (Flag_BM_PropagationReq)
                        {
                            // Clearing MDList before each later role limits duplicate removal to a
                            // single role. A user who is both coordinator and budget manager is
                            // therefore written under both, unlike in FetchPlanRolesToPropogate,
                            // where coordinators and readers share one list. Remove(0, Length)
                            // empties the builder in place.
                            MDList.Remove(0, MDList.Length);
                            xpNav_Temp = xpNav_Output.SelectSingleNode("BUDGETMANAGER");
                            if (xpNav_Temp != null)
                            {
                                xpNodeItr_Location = xpNav_Temp.Select("USER/USERID");
                                AddUserRelations("BUDGETMANAGER", sb_ActivityRoles, xpNodeItr_Location, MDList);
                            }
                        }
                        if (Flag_Rdr_PropagationReq)
                        {
                            // The same reset lets a reader who is also a coordinator or budget
                            // manager still be written as a reader.
                            MDList.Remove(0, MDList.Length);
                            xpNav_Temp = xpNav_Output.SelectSingleNode("MARKETING_ACTIVITY_READERS");
                            if (xpNav_Temp != null)
                            {
                                xpNodeItr_Location = xpNav_Temp.Select("USER/USERID");
                                AddUserRelations("MARKETING_ACTIVITY_READERS", sb_ActivityRoles, xpNodeItr_Location, MDList);
                            }
                        }
                    }
                }

            }
            return Status;
        }
        #endregion Public Methods

        /// <summary>
        /// Writes one element per user ID not yet recorded in strUserIDList, and records each
        /// written ID wrapped in $ signs. The delimiters stop one ID from matching inside another:
        /// with $u12$ recorded, checking u1 looks for $u1$ and finds nothing. The iterator is used
        /// up, and the caller's list keeps its contents between calls, which is how roles that
        /// share a list suppress repeats.
        /// </summary>
        private static void AddUserRelations(string UserRole, StringBuilder sb_ActivityRoles, XPathNodeIterator xpItr_UserID, StringBuilder strUserIDList)
        {
            while (xpItr_UserID.MoveNext())
            {
                // The builder is turned into a string for each node, and Contains compares
                // ordinally. IDs that differ only in case are therefore treated as different
                // users.
                if (!strUserIDList.ToString().Contains("$" + xpItr_UserID.Current.Value + "$"))
                {
                    // Argument 1 is the role, used as the element name, and argument 0 is the user
                    // ID. Role BUDGETMANAGER and user u5 give <BUDGETMANAGER TYPE =
                    // 'RELATION'>u5</BUDGETMANAGER>, with the ID inserted as it stands.
                    sb_ActivityRoles.AppendFormat("<{1} TYPE = 'RELATION'>{0}</{1}>", xpItr_UserID.Current.Value, UserRole);
                    strUserIDList.AppendFormat("${0}$", xpItr_UserID.Current.Value);
                }
            }
        }
    }
}
