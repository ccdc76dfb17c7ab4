/*
 * Decides what access a user has to a marketing activity, and builds XML fragments for user
 * searches and budget total rows in the Strategic Planner. Access checks first read a cached
 * activity record stored under "ActivityRO_" plus the activity ID. Only when that copy grants no
 * owner, creator or coordinator role do they run a configured hierarchical search, overwrite the
 * cache with the result and recompute the roles. The RESTful check then falls back to the
 * activity's plan and then to workflow relationships, where deny relationships can cancel a grant.
 * The budget methods read BUDGETED and UNALLOCATED values from an entity's financial summary and
 * wrap them in total-row nodes, which DisableTotalRow can later mark in list XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Text.RegularExpressions;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        /// <summary>
        /// Builds the SOAP header and service proxy for this session. SessionID and UserID arrive
        /// as strings but the header stores them as unsigned 64-bit numbers, so Convert.ToUInt64
        /// throws when either is not a non-negative integer that fits, for example "-1" or "abc".
        /// </summary>
        public StrategicPlanner_Helper(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            SolutionName = "StrategicPlanner";
            // Create web service header to setup session information
            RequestHeader = new Welbeza.WebServices.ALStrategicPlannerWS.ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;

            // Create ALStrategicPlannerWS service instance
            PlannerWSURL = GetWebServiceURL("ALStrategicPlannerWS");

            PlannerServiceObj = new Welbeza.WebServices.ALStrategicPlannerWS.ALStrategicPlannerWS();
            // When the URL lookup returns null the proxy keeps its built-in Url rather than having
            // it cleared.
            if (PlannerWSURL != null)
            {
                PlannerServiceObj.Url = PlannerWSURL;
            }
            // Attaching the header once here means every call made through PlannerServiceObj
            // carries this session, user, tenant and language.
            PlannerServiceObj.ALServiceHeaderValue = RequestHeader;
        }

        /// <summary>
        /// Fills AccessRoles with the roles UserID holds on the activity, and returns either an
        /// error string from the search layer or null. The roles are the real result, and callers
        /// read them from the ref list. UserRelationshipList goes to GetUserAccessRoles in the
        /// position where the RESTful check passes its list of role column names, so it decides
        /// which relationships are examined. A cached record settles the check only when it already
        /// grants owner, creator or coordinator; otherwise the activity is fetched again through
        /// the search layer.
        /// </summary>
        public string CheckAcessForActivity(string ActivityID, string UserID, string[] UserRelationshipList, ref List<string> AccessRoles)
        {

            string strResponse = null;
            XPathNavigator SPResultXPathNav = null;
            XPathDocument SPResultXPathDoc = null;
            bool bGetFromDatabase = false;
            string strConfigPath = null;
            XPathNavigator SearchConfigNode = null;
            XPathDocument doc = null;
            string strSearchInput = null;
            string strSearchOutputXML = null;
            SearchConfiguration objSearchConfig = null;
            XPathNodeIterator TempNodeIter = null;
            StringBuilder sb_GroupIDList = null;
            string strError = null;
            // A missing or empty cached record (strResponse null or empty) sends the check
            // straight to the search layer.
            SyncCache("ActivityRO_" + ActivityID, "", SPCacheOperations.Get, ref strResponse);

            if (!String.IsNullOrEmpty(strResponse))
            {
                SPResultXPathDoc = new XPathDocument(new StringReader(strResponse));
                SPResultXPathNav = SPResultXPathDoc.CreateNavigator();
                // Roles are read from the first MARKETINGACTIVITY under the collection root; the
                // freshly searched record below is read from the same path.
                SPResultXPathNav = SPResultXPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");
                GetUserAccessRoles(UserID, SPResultXPathNav, UserRelationshipList, ref AccessRoles);
                // Only these three roles let the cached copy decide alone. A user holding, say,
                // only a reader role is checked again against the searched record.
                if (!AccessRoles.Contains("MARKETING_ACTIVITY_OWNER") && !AccessRoles.Contains("MARKETING_ACTIVITY_CREATOR") &&
                    !AccessRoles.Contains("MARKETING_ACTIVITY_COORDINATOR"))
                {
                    bGetFromDatabase = true;
                }
            }
            else
            {
                bGetFromDatabase = true;
            }

            if (bGetFromDatabase)
            {
                strConfigPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "NSearchConfiguration");
                doc = new XPathDocument(strConfigPath);
                SearchConfigNode = doc.CreateNavigator();
                // The ACTIVITYACCESS template is optional. When the node is missing nothing is
                // searched, and any roles from the cache stand with a null return.
                SearchConfigNode = SearchConfigNode.SelectSingleNode("SEARCHCOLLECTION/CONFIGURATION[@Name='ACTIVITYACCESS']");
                if (SearchConfigNode != null)
                {
                    // Placeholders are replaced by plain text substitution, and the values go in
                    // unescaped. The UserID parameter shadows the base property here, so $USERID$
                    // receives the user being checked.
                    strSearchInput = SearchConfigNode.InnerXml.Replace("$SESSIONID$", SessionID);

                    strSearchInput = strSearchInput.Replace("$USERID$", UserID);
                    strSearchInput = strSearchInput.Replace("$TENANTNAME$", TenantName);
                    strSearchInput = strSearchInput.Replace("$LANGUAGE$", CurrentLanguage);

                    strSearchInput = strSearchInput.Replace("$MARKETINGACTIVITYID$", ActivityID);


                    objSearchConfig = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                    // GetHierarchialData returns a non-null string on failure and writes the
                    // result XML into strSearchOutputXML. The error is passed straight back
                    // without any further change to AccessRoles.
                    strError = objSearchConfig.GetHierarchialData(strSearchInput, ref strSearchOutputXML);

                    if (strError != null)
                    {
                        return strError;
                    }

                    SPResultXPathDoc = new XPathDocument(new StringReader(strSearchOutputXML));
                    SPResultXPathNav = SPResultXPathDoc.CreateNavigator();
                    SPResultXPathNav = SPResultXPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");
                    // No activity node means the search found nothing. strError is null at this
                    // point, so the caller gets null plus whatever roles the cached pass left in
                    // AccessRoles.
                    if (SPResultXPathNav == null)
                    {
                        return strError;
                    }
                    // Only the inner markup of the activity node is kept for the cache write
                    // below, together with the path it belongs under.
                    strSearchOutputXML = SPResultXPathNav.InnerXml;
                    // Overwrite replaces the cached record, so later checks for this activity can
                    // be answered from the cache.
                    SyncCache("ActivityRO_" + ActivityID, "MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY", SPCacheOperations.OverWrite, ref strSearchOutputXML);
                    GetUserAccessRoles(UserID, SPResultXPathNav, UserRelationshipList, ref AccessRoles);


                    // This test covers only owner and creator, so a coordinator still goes through
                    // the complete-access group check, unlike the cache test above.
                    if (!AccessRoles.Contains("MARKETING_ACTIVITY_OWNER") && !AccessRoles.Contains("MARKETING_ACTIVITY_CREATOR"))
                    {

                        strConfigPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "SolutionConfiguration");
                        doc = new XPathDocument(strConfigPath);
                        SearchConfigNode = doc.CreateNavigator();
                        SearchConfigNode = SearchConfigNode.SelectSingleNode("SolutionConfiguration");
                        XPathNavigator xpnavEnableCompleteAccessGroup = SearchConfigNode.SelectSingleNode("GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSREQUIRED");
                        // The switch is compared after ToUpper, so "true", "True" and "TRUE" all
                        // enable it; a missing node or any other value skips the group check.
                        if (xpnavEnableCompleteAccessGroup != null && xpnavEnableCompleteAccessGroup.Value.ToUpper().Equals("TRUE"))
                        {
                            // The GROUPID nodes under RestrictedGroupList name the complete-access
                            // groups.
                            TempNodeIter = SearchConfigNode.Select("GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSGROUPLIST/FilterCollection/RestrictedGroupList/GROUPID");

                            sb_GroupIDList = new StringBuilder(500);
                            // GetCompleteAccessGropuList writes the group IDs into sb_GroupIDList,
                            // which CheckForCompleteAccessGroup then receives along with UserID
                            // and the roles list by reference.
                            GetCompleteAccessGropuList(TempNodeIter, sb_GroupIDList);
                            CheckForCompleteAccessGroup(sb_GroupIDList, UserID, ref AccessRoles);
                        }
                    }
                }
            }

            // Reached both on success and when the template is missing; in both cases strError is
            // null.
            return strError;
        }

        /// <summary>
        /// Returns the access level SuppliedUserId has on a marketing activity by trying three
        /// sources in order: roles on the activity itself, roles on its plan, then workflow
        /// relationships. Each later source is consulted only while the level is still NO_ACCESS.
        /// Searches run under the session's own UserID, TenantName and SessionID, while roles are
        /// evaluated for SuppliedUserId. Search failures are thrown as exceptions instead of being
        /// returned as strings.
        /// </summary>
        public StrategicPlanner_Helper.USERACCESS ValidateAcessForMarketingActivity_RestfulAPI(string MarketingActivityID, string SuppliedUserId)
        {
            SearchConfiguration objSearchConfig = null;
            StrategicPlanner_Helper.USERACCESS iUserAccessType = StrategicPlanner_Helper.USERACCESS.NO_ACCESS;
            XPathDocument xmldoc = null;
            XPathDocument doc = null;
            XPathDocument SolutionConfigDoc = null;
            XPathDocument WFResultXPathDoc = null;
            XPathNavigator SearchConfigNode = null;
            XPathNavigator WFResultXPathNav = null;
            XPathNavigator SPResultXPathNav = null;
            XPathNavigator TempXPathNav = null;

            XPathNodeIterator TempNodeIter = null;
            string strResponse = null;
            string strSolutionAccessXMLPath = null;
            string strSearchInput = null;
            StringBuilder sb_GroupIDList = null;
            List<string> AccessRoles = null;
            List<string> PlanAccessRoles = null;
            List<string> WorkflowAccessRoles = null;
            bool bGetFromDatabase = false;

            // Role columns checked on the activity record. GetUserAccessRoles matches
            // SuppliedUserId against these names, and
            // getUserAccessTypeBasedOnRolesForMarketingActivity maps the resulting list to a
            // level.
            string[] ROActivityColumnsList = { "MARKETING_ACTIVITY_CREATOR"  //for MarketingActivity
                                            , "MARKETING_ACTIVITY_MODIFIER"
                                            , "MARKETING_ACTIVITY_OWNER"
                                            , "MARKETING_ACTIVITY_COORDINATOR"
                                            , "BUDGETMANAGER"
                                            , "MARKETING_ACTIVITY_READERS"
                                            , "MARKETINGACTIVITY_REVIEWER"};

            // Role columns checked on the plan record when the activity itself grants nothing.
            string[] ROPlanColumnsList = {"PLAN_CREATOR"
                                        , "PLAN_MODIFIER"
                                        , "PLAN_AUTHORS" //PLAN_AUTHOR_GROUP selecetd as usergroup relationship.
                                        , "PLAN_BUDGETMANAGER"
                                        , "PLAN_PLANUNIVERSE_USER" //PLAN_PLANUNIVERSE_GROUP selecetd as usergroup relationship.
                                        , "PLAN_READERS" //PLAN_READER_GROUP selecetd as usergroup relationship.
                                        , "PLAN_REVIEWER"}; //for plans

            // Group relationships for plans; each pairs with the user column marked beside it
            // above.
            string[] USerGroupRelationshipsForPlan = { "PLAN_AUTHOR_GROUP", "PLAN_PLANUNIVERSE_GROUP", "PLAN_READER_GROUP" };


            // Role columns checked on the workflow search result.
            string[] RWWorkFlowsColumnsList = { "PROJECTMANAGER"    //for WorkFlows
                                            , "ACTINGPROJECTMANAGER"
                                            , "PROCESSCOMPLETEACCESS_USER" 
                                            , "READERS" //PROCESS_READER_GROUPS	selecetd as usergroup relationship.
                                            , "DELIVERABLEMANAGER"
                                            , "BRIEF_READERS" //Brief_Reader_groups selecetd as usergroup relationship.
                                            ,"BRIEFINITIATOR"};

            string[] USerGroupRelationshipsForWorkFlows = { "BRIEF_READER_GROUPS" };
            // A match through either of these user or group deny relationships removes the access
            // a workflow role would otherwise grant.
            string[] USerDenyAccessRelationships = {"PROCESSDENYACCESS_USER" };
            string[] UserGroupDenyAccessRelationships = {"PROCESSDENYACCESS_GROUP"};

            string strConfigPath = null;
            string strSearchOutputXML = null;

            try
            {
                AccessRoles = new List<string>();
                PlanAccessRoles = new List<string>();
                WorkflowAccessRoles = new List<string>();

                // Same cache key as CheckAcessForActivity, so both methods share one cached
                // activity record.
                SyncCache("ActivityRO_" + MarketingActivityID, "", SPCacheOperations.Get, ref strResponse);

                if (!String.IsNullOrEmpty(strResponse))
                {
                    xmldoc = new XPathDocument(new StringReader(strResponse));
                    SPResultXPathNav = xmldoc.CreateNavigator();
                    SPResultXPathNav = SPResultXPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");

                    GetUserAccessRoles(SuppliedUserId, SPResultXPathNav, ROActivityColumnsList, ref AccessRoles);

                    // As in CheckAcessForActivity, the cached copy decides alone only when it
                    // grants owner, creator or coordinator; lesser roles fall through to a fresh
                    // search.
                    if (!AccessRoles.Contains("MARKETING_ACTIVITY_OWNER") && !AccessRoles.Contains("MARKETING_ACTIVITY_CREATOR") &&
                       !AccessRoles.Contains("MARKETING_ACTIVITY_COORDINATOR"))
                    {
                        bGetFromDatabase = true;
                    }
                }
                else
                {
                    bGetFromDatabase = true;
                }

                if (bGetFromDatabase == false)
                {
                    // The cached record was conclusive, so no configuration file is read.
                    return getUserAccessTypeBasedOnRolesForMarketingActivity(AccessRoles);
                }

                strConfigPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "NSearchConfiguration");
                doc = new XPathDocument(strConfigPath);
                SearchConfigNode = doc.CreateNavigator();
                SearchConfigNode = SearchConfigNode.SelectSingleNode("SEARCHCOLLECTION/CONFIGURATION[@Name='MARKETINGACTIVITYACCESS_RESTFULAPI']");

                // Without the RESTful template, the level comes from whatever the cache pass
                // found. With no cached record, that is whatever the mapping gives for an empty
                // role list.
                if (SearchConfigNode == null)
                {
                    return getUserAccessTypeBasedOnRolesForMarketingActivity(AccessRoles);
                }

                // UserID here is the session's base property, because this method's user parameter
                // is SuppliedUserId.
                strSearchInput = SearchConfigNode.InnerXml.Replace("$SESSIONID$", SessionID);

                strSearchInput = strSearchInput.Replace("$USERID$", UserID);
                strSearchInput = strSearchInput.Replace("$TENANTNAME$", TenantName);
                strSearchInput = strSearchInput.Replace("$LANGUAGE$", CurrentLanguage);

                strSearchInput = strSearchInput.Replace("$MARKETINGACTIVITYID$", MarketingActivityID);

                objSearchConfig = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                strResponse = objSearchConfig.GetHierarchialData(strSearchInput, ref strSearchOutputXML);
                // Any non-empty return is treated as an error message and thrown, and the catch
                // below passes it on to the caller.
                if (!String.IsNullOrEmpty(strResponse))
                {
                    throw new Exception(strResponse);
                }

                xmldoc = new XPathDocument(new StringReader(strSearchOutputXML));
                SPResultXPathNav = xmldoc.CreateNavigator();
                SPResultXPathNav = SPResultXPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");

                if (SPResultXPathNav == null)
                {
                    // No activity in the search result gives NO_ACCESS without trying the plan or
                    // workflow sources.
                    return iUserAccessType;
                }

                strSearchOutputXML = SPResultXPathNav.InnerXml;
                // Refreshes the shared cache entry so the next check for this activity can be
                // settled from it.
                SyncCache("ActivityRO_" + MarketingActivityID, "MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY", SPCacheOperations.OverWrite, ref strSearchOutputXML);
                GetUserAccessRoles(SuppliedUserId, SPResultXPathNav, ROActivityColumnsList, ref AccessRoles);

                // Complete-access groups are consulted only when the fresh record still lacks all
                // three strong roles.
                if (!AccessRoles.Contains("MARKETING_ACTIVITY_OWNER") && !AccessRoles.Contains("MARKETING_ACTIVITY_CREATOR") && !AccessRoles.Contains("MARKETING_ACTIVITY_COORDINATOR"))
                {

                    // check for group access for rolelevel and product level function

                    strSolutionAccessXMLPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "SolutionConfiguration");
                    SolutionConfigDoc = new XPathDocument(strSolutionAccessXMLPath);
                    SearchConfigNode = SolutionConfigDoc.CreateNavigator();
                    SearchConfigNode = SearchConfigNode.SelectSingleNode("SolutionConfiguration");
                    XPathNavigator xpnavEnableCompleteAccessGroup = SearchConfigNode.SelectSingleNode("GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSREQUIRED");

                    // Same case-insensitive switch as in CheckAcessForActivity; a missing node or
                    // any value other than true skips the group check.
                    if (xpnavEnableCompleteAccessGroup != null && xpnavEnableCompleteAccessGroup.Value.ToUpper().Equals("TRUE"))
                    {

                        TempNodeIter = SearchConfigNode.Select("GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSGROUPLIST/FilterCollection/RestrictedGroupList/GROUPID");

                        sb_GroupIDList = new StringBuilder(500);

                        GetCompleteAccessGropuList(TempNodeIter, sb_GroupIDList);

                        // Both the session user and SuppliedUserId are handed to the RESTful group
                        // check, which adds to AccessRoles by reference.
                        checkForCompleteAccessGroupRestful(sb_GroupIDList, base.UserID, ref AccessRoles, SuppliedUserId);
                    }
                }

                // This first level combines the activity roles with anything the complete-access
                // group check added.
                iUserAccessType = getUserAccessTypeBasedOnRolesForMarketingActivity(AccessRoles);
                if(iUserAccessType== StrategicPlanner_Helper.USERACCESS.NO_ACCESS)
                {
                    // The plan ID is looked for under two relationship paths, and the first one
                    // found is used. Plan roles are collected in their own list, so activity roles
                    // do not mix in.
                    TempXPathNav = SPResultXPathNav.SelectSingleNode("PLAN_MARKETINGACTIVITIES/PLAN/PLANID");
                    if (TempXPathNav == null)
                    {
                        TempXPathNav = SPResultXPathNav.SelectSingleNode("MARKETING_ACTIVITIES_FOR_PLAN/PLAN/PLANID");
                    }
                    if (TempXPathNav != null)
                    {
                        // CheckAcessForPlan fills PlanAccessRoles for the plan named by the PLANID
                        // node's content; its return value is not used here.
                        CheckAcessForPlan(TempXPathNav.InnerXml, SuppliedUserId, ROPlanColumnsList, USerGroupRelationshipsForPlan, ref PlanAccessRoles);

                        // Plan roles are mapped through the same function used for activity roles.
                        iUserAccessType = getUserAccessTypeBasedOnRolesForMarketingActivity(PlanAccessRoles);
                    }
                }
                if(iUserAccessType== StrategicPlanner_Helper.USERACCESS.NO_ACCESS) //No access as marketing activity. Check if the role user has relationship in WorkFlow 
                {
                    // The workflow template is read from the NSearchConfiguration document already
                    // loaded above, so the file is not opened again.
                    SearchConfigNode = doc.CreateNavigator().SelectSingleNode("SEARCHCOLLECTION/CONFIGURATION[@Name='MARKETINGACTIVITYACCESS_FORWORKFLOWS_RESTFULAPI']");
                    if (SearchConfigNode != null)
                    {
                        // Cleared so the workflow search starts from an empty output instead of
                        // the activity result.
                        strSearchOutputXML = null;
                        strSearchInput = SearchConfigNode.InnerXml.Replace("$SESSIONID$", SessionID);

                        strSearchInput = strSearchInput.Replace("$USERID$", UserID);
                        strSearchInput = strSearchInput.Replace("$TENANTNAME$", TenantName);
                        strSearchInput = strSearchInput.Replace("$LANGUAGE$", CurrentLanguage);

                        strSearchInput = strSearchInput.Replace("$MARKETINGACTIVITYID$", MarketingActivityID);

                        objSearchConfig = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                        strResponse = objSearchConfig.GetHierarchialData(strSearchInput, ref strSearchOutputXML);
                        if (!String.IsNullOrEmpty(strResponse))
                        {
                            throw new Exception(strResponse);
                        }

                        WFResultXPathDoc = new XPathDocument(new StringReader(strSearchOutputXML));
                        WFResultXPathNav = WFResultXPathDoc.CreateNavigator();
                        WFResultXPathNav = WFResultXPathNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");

                        // If the workflow result has no activity node, the level stays NO_ACCESS.
                        if (WFResultXPathNav != null)
                        {
                            getUserAccessRolesForWorkflows(SuppliedUserId, WFResultXPathNav, RWWorkFlowsColumnsList, USerGroupRelationshipsForWorkFlows, ref WorkflowAccessRoles);
                            iUserAccessType = getUserAccessTypeBasedOnRolesForMarketingActivity(WorkflowAccessRoles);
                            // Deny relationships are checked only when a workflow role granted
                            // something. Any single deny match, for the user or for one of their
                            // groups, sets the result back to NO_ACCESS. For example, a
                            // PROJECTMANAGER also listed under PROCESSDENYACCESS_USER ends with
                            // NO_ACCESS.
                            if(iUserAccessType!= StrategicPlanner_Helper.USERACCESS.NO_ACCESS)
                            {                             
                                List<string> DenyAccessRoles = new List<string>();

                                getDenyUserAccessRolesForWorkflows(SuppliedUserId, WFResultXPathNav, USerDenyAccessRelationships, UserGroupDenyAccessRelationships, ref DenyAccessRoles);
                                if (DenyAccessRoles.Count > 0)
                                {
                                    iUserAccessType = USERACCESS.NO_ACCESS;
                                }
                            }
                        }
                     
                    }
                }
            
            }
            catch (Exception exp)
            {
                throw exp;
            }
            // Holds the level from the last source that was evaluated: the activity, the plan or
            // the workflows.
            return iUserAccessType;
        }

        /// <summary>
        /// Builds a NOTIN filter on USERID that excludes the users listed under
        /// UserSelectionXML/SelectedUsersList in the search output, with strFilterID as its
        /// FILTERID. For selected IDs 5 and 9 the expression value is "(5,9)". When no users are
        /// selected, strFilterUserID is left unchanged, which is how the caller knows to add no
        /// filter.
        /// </summary>
        private void FilterSelectedUsers(XPathNavigator SearchOutPutNavigator, string strFilterID, ref string strFilterUserID)
        {
            XPathNodeIterator SelectedUserIDNodeIter = null;
            StringBuilder sb_FilterXML = null;
            SelectedUserIDNodeIter = SearchOutPutNavigator.Select("UserSelectionXML/SelectedUsersList/USER/USERID");
            if (SelectedUserIDNodeIter.Count > 0)
            {
                sb_FilterXML = new StringBuilder(1000);
                // The first ID opens the value list without a comma, and each later ID is appended
                // with a leading comma.
                if (SelectedUserIDNodeIter.MoveNext())
                {
                    sb_FilterXML.Append("<FILTER>\r\n                                            <FILTERID>" + strFilterID + "</FILTERID>\r\n                                            <EXPRESSION>USERID</EXPRESSION>\r\n                                            <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>\r\n                                            <OPERATOR>NOTIN</OPERATOR>\r\n                                            <EXPRESSIONVALUE>(" + SelectedUserIDNodeIter.Current.Value);
                    while (SelectedUserIDNodeIter.MoveNext())
                    {
                        sb_FilterXML.Append("," + SelectedUserIDNodeIter.Current.Value);
                    }

                    sb_FilterXML.Append(")</EXPRESSIONVALUE>\r\n                                </FILTER>");
                }
                strFilterUserID = sb_FilterXML.ToString();
            }
        }

        /// <summary>
        /// Fills the GETUSERSFORUSEROLES search template with session values and a FILTERLIST,
        /// returning the result in SearchInput. Filter 1 limits STATUS to the comma-separated
        /// Status values. SearchFor adds a USERID filter ("USERS"), a GROUPID filter through
        /// GROUP_MEMBERUSER ("GROUPS") or both ("BOTH"), and bFilterSelectedUser adds an exclusion
        /// of already selected users. SearchInputFilterID numbers the filters in the order they are
        /// added. Example: "BOTH" with both lists filled plus selected users gives filters 1 to 4,
        /// combined as "((1)AND((2)OR(3))AND(4))".
        /// </summary>
        public void GetSearchInputXML(XPathNavigator SearchOutPutNavigator, StringBuilder sb_UserIDList, StringBuilder sb_GroupIDList, string SearchFor, bool bFilterSelectedUser, string Status, ref string SearchInput)
        {
            StringBuilder sbSearchInputXML = null;
            int SearchInputFilterID = 1;
            string strFilterUserID = null;
            string strCompleteFilterExpression = null;
            string strSearchConfigPath = null;
            XPathDocument SearchConfigDoc = null;
            XPathNavigator SearchConfigNode = null;
            StringBuilder sb_AccessFilterList = null;

            strSearchConfigPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "NSearchConfiguration");
            SearchConfigDoc = new XPathDocument(strSearchConfigPath);
            SearchConfigNode = SearchConfigDoc.CreateNavigator();
            // The template node must exist, because its InnerXml is read below without a null
            // check.
            SearchConfigNode = SearchConfigNode.SelectSingleNode("SEARCHCOLLECTION/CONFIGURATION[@Name='GETUSERSFORUSEROLES']");

            sbSearchInputXML = new StringBuilder(1000);
            sbSearchInputXML.Append(SearchConfigNode.InnerXml);
            sbSearchInputXML.Replace("$USERID$", UserID);
            sbSearchInputXML.Replace("$LANGUAGE$", CurrentLanguage);
            sbSearchInputXML.Replace("$TENANTNAME$", TenantName);
            sbSearchInputXML.Replace("$SESSIONID$", SessionID);

            sb_AccessFilterList = new StringBuilder(500);
            // Each comma in Status becomes a quote-comma-quote sequence written with the &#39;
            // character reference. For example, "Active,Draft" becomes the list ('Active','Draft')
            // once the XML is parsed. Status must not be null.
            sb_AccessFilterList.Append("<FILTERLIST>\r\n                                    <FILTER>\r\n                                        <FILTERID>1</FILTERID>\r\n                                        <EXPRESSION>STATUS</EXPRESSION>\r\n                                        <OPERATOR>IN</OPERATOR>\r\n                                        <EXPRESSIONVALUE>(&#39;" + Status.Replace(",", "&#39;,&#39;") + "&#39;)</EXPRESSIONVALUE>\r\n                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n                                    </FILTER>");
            // The combination is left open here, and its outer parenthesis is closed only at the
            // end, after any selected-user filter is added.
            strCompleteFilterExpression = "<FILTERCOMBINATION>";

            switch (SearchFor)
            {
                case "USERS":

                    if (sb_UserIDList != null && !String.IsNullOrEmpty(sb_UserIDList.ToString()))
                    {
                        SearchInputFilterID++;
                        sb_AccessFilterList.AppendFormat(@"<FILTER>
		                                            <FILTERID>{0}</FILTERID>
		                                            <EXPRESSION>USERID</EXPRESSION>
		                                            <OPERATOR>IN</OPERATOR>
		                                            <EXPRESSIONVALUE>({1})</EXPRESSIONVALUE>
		                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>    	                                       
	                                            </FILTER>", SearchInputFilterID.ToString(), sb_UserIDList.ToString());
                        // Gives "((1)AND(2)", so a user must pass both the status filter and the
                        // user filter.
                        strCompleteFilterExpression += "((1)AND" + "(" + SearchInputFilterID.ToString() + ")";
                    }
                    break;

                case "GROUPS":

                    if (sb_GroupIDList != null && !String.IsNullOrEmpty(sb_GroupIDList.ToString()))
                    {
                        SearchInputFilterID++;
                        sb_AccessFilterList.AppendFormat(@"<FILTER>
		                                            <FILTERID>{0}</FILTERID>
		                                            <EXPRESSION>GROUPID</EXPRESSION>
		                                            <OPERATOR>IN</OPERATOR>
		                                            <EXPRESSIONVALUE>({1})</EXPRESSIONVALUE>
		                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                            <RELATIONSHIPNAME>GROUP_MEMBERUSER</RELATIONSHIPNAME>
	                                            </FILTER>", SearchInputFilterID.ToString(), sb_GroupIDList.ToString());
                        strCompleteFilterExpression += "((1)AND" + "(" + SearchInputFilterID.ToString() + ")";
                    }
                    break;

                case "BOTH":

                    if (sb_UserIDList != null && !String.IsNullOrEmpty(sb_UserIDList.ToString()))
                    {
                        SearchInputFilterID++;
                        sb_AccessFilterList.AppendFormat(@"<FILTER>
		                                            <FILTERID>{0}</FILTERID>
		                                            <EXPRESSION>USERID</EXPRESSION>
		                                            <OPERATOR>IN</OPERATOR>
		                                            <EXPRESSIONVALUE>({1})</EXPRESSIONVALUE>
		                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>    		                                        
	                                            </FILTER>", SearchInputFilterID.ToString(), sb_UserIDList.ToString());
                    }
                    if (sb_GroupIDList != null && !String.IsNullOrEmpty(sb_GroupIDList.ToString()))
                    {
                        SearchInputFilterID++;
                        sb_AccessFilterList.AppendFormat(@"<FILTER>
    		                                            <FILTERID>{0}</FILTERID>
    		                                            <EXPRESSION>GROUPID</EXPRESSION>
    		                                            <OPERATOR>IN</OPERATOR>
    		                                            <EXPRESSIONVALUE>({1})</EXPRESSIONVALUE>
    		                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
    		                                            <RELATIONSHIPNAME>GROUP_MEMBERUSER</RELATIONSHIPNAME>
    	                                            </FILTER>", SearchInputFilterID.ToString(), sb_GroupIDList.ToString());
                    }
                    if (sb_GroupIDList != null && !String.IsNullOrEmpty(sb_GroupIDList.ToString()) && sb_UserIDList != null && !String.IsNullOrEmpty(sb_UserIDList.ToString()))
                    {
                        // When both lists added filters they hold the last two IDs, for example 2
                        // and 3, and either may match: "((1)AND((2)OR(3))".
                        strCompleteFilterExpression += "((1)AND" + "((" + (SearchInputFilterID - 1).ToString() + ")OR(" + SearchInputFilterID.ToString() + "))";
                    }
                    else
                    {
                        // When only one list was present, its filter has the last ID and is joined
                        // to the status filter with AND.
                        strCompleteFilterExpression += "((1)AND" + "(" + SearchInputFilterID.ToString() + ")";
                    }
                    break;

                default:

                    break;
            }

            if (bFilterSelectedUser && SearchOutPutNavigator != null)
            {
                SearchInputFilterID++;
                FilterSelectedUsers(SearchOutPutNavigator, SearchInputFilterID.ToString(), ref strFilterUserID);
                if (!String.IsNullOrEmpty(strFilterUserID))
                {
                    sb_AccessFilterList.Append(strFilterUserID);
                    // If no earlier filter started the combination, "((1)" is supplied here, so a
                    // selected-user filter alone still ends as "((1)AND(2))".
                    strCompleteFilterExpression = (strCompleteFilterExpression == "<FILTERCOMBINATION>" ? "<FILTERCOMBINATION>((1)" : strCompleteFilterExpression) + "AND(" + SearchInputFilterID.ToString() + ")";
                }
            }

            // FILTERCOMBINATION is written only when the counter has risen above 1. With only the
            // status filter, the list holds that single filter and no combination.
            if (SearchInputFilterID > 1)
            {
                strCompleteFilterExpression += ")</FILTERCOMBINATION>";
                sb_AccessFilterList.Append(strCompleteFilterExpression);
            }

            sb_AccessFilterList.Append("</FILTERLIST>");
            // $FILTERLIST$ marks where the finished list goes; the other placeholders were
            // replaced earlier.
            sbSearchInputXML.Replace("$FILTERLIST$", sb_AccessFilterList.ToString());
            SearchInput = sbSearchInputXML.ToString();
        }

        /// <summary> Get User Id list in string builder </summary>
        /// <param name="sb_UserIds"></param>
        /// <param name="SearchOutPutNavigator"></param>
        public static void GetUserIDList(StringBuilder sb_UserIds, XPathNavigator SearchOutPutNavigator)
        {
            // Appends to sb_UserIds, as a comma-separated list such as "101,102,107", the USERID
            // values found anywhere in the document under PermittedUsers/Users. No separator is
            // written before the first value, so any text already in the builder runs straight
            // into it. With no matches the builder is unchanged.
            XPathNodeIterator UserIDNodeIter = null;
            UserIDNodeIter = SearchOutPutNavigator.Select("//PermittedUsers/Users/USERID");
            if (UserIDNodeIter.Count > 0)
            {
                if (UserIDNodeIter.MoveNext())
                {
                    sb_UserIds.Append(UserIDNodeIter.Current.Value);
                }
                while (UserIDNodeIter.MoveNext())
                {
                    sb_UserIds.AppendFormat(",{0}", UserIDNodeIter.Current.Value);
                }
            }
        }

        /// <summary> Get Group Id list in string builder </summary>
        /// <param name="SearchOutPutNavigator"></param>
        /// <param name="sb_GroupIDs"></param>
        public static void GetGroupIDList(XPathNavigator SearchOutPutNavigator, StringBuilder sb_GroupIDs)
        {
            // Appends the GROUPID values under any RestrictedGroupList to sb_GroupIDs as a
            // comma-separated list such as "7,12". CurrentPosition is 1 only for the first match,
            // which is written without a leading comma.
            XPathNodeIterator GroupIDNodeIter = null;
            GroupIDNodeIter = SearchOutPutNavigator.Select("//RestrictedGroupList/GROUPID");
            if (GroupIDNodeIter.Count > 0)
            {
                while (GroupIDNodeIter.MoveNext())
                {
                    if (GroupIDNodeIter.CurrentPosition == 1)
                    {
                        sb_GroupIDs.Append(GroupIDNodeIter.Current.Value);
                    }
                    else
                    {
                        sb_GroupIDs.AppendFormat(",{0}", GroupIDNodeIter.Current.Value);
                    }
                }
            }
        }

        #region Fix for AL-5857

        /// <summary>
        /// This function Gets Budgeted and Unallocated amount for Marketing Activity
        /// </summary>
        /// <param name="ROActivityXML"></param>        
        /// <param name="strBudgeted">this is ref value</param>
        /// <param name="strUnalloacted">this is ref value</param>
        public void GetBudgeted_And_Unallocated_WithCurrency_Activity(string ROActivityXML, ref string strBudgeted, ref string strUnalloacted)
        {
            // ROActivityXML goes to the XPathDocument constructor that takes a URI, so it must be
            // the path or URI of the document, not XML text; GetTotalRow passes its strPath here.
            // The first MARKETINGACTIVITY is then handed to the navigator overload.
            XPathDocument xmldoc = null;
            XPathNavigator xmlNavigator = null;

            xmldoc = new XPathDocument(ROActivityXML);

            xmlNavigator = xmldoc.CreateNavigator();

            xmlNavigator = xmlNavigator.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");
            GetBudgeted_And_Unallocated_WithCurrency_Activity(xmlNavigator, ref strBudgeted, ref strUnalloacted);
        }

        /// <summary>
        /// Moves from the activity node to MARKETINGACTIVITY_FINANCIALSUMMARY and passes it to the
        /// shared reader. If that node is missing, the navigator is null and the read there throws.
        /// </summary>
        public void GetBudgeted_And_Unallocated_WithCurrency_Activity(XPathNavigator xpNav_RoActivity, ref string strBudgeted, ref string strUnalloacted)
        {
            xpNav_RoActivity = xpNav_RoActivity.SelectSingleNode("MARKETINGACTIVITY_FINANCIALSUMMARY");
            GetBudgeted_And_Unallocated_WithCurrency(xpNav_RoActivity, ref strBudgeted, ref strUnalloacted);
        }

        /// <summary>
        /// This function Gets Budgeted and Unallocated amount for Plan
        /// </summary>
        /// <param name="ROPlanXML"></param>        
        /// <param name="strBudgeted">this is ref value</param>
        /// <param name="strUnalloacted">this is ref value</param>
        public void GetBudgeted_And_Unallocated_WithCurrency_Plan(string ROPlanXML, ref string strBudgeted, ref string strUnalloacted)
        {
            // Plan counterpart of the activity loader. The string is likewise opened as a path or
            // URI, and the first PLANCOLLECTION/PLAN node is used.
            XPathDocument xmldoc = null;
            XPathNavigator xmlNavigator = null;

            xmldoc = new XPathDocument(ROPlanXML);

            xmlNavigator = xmldoc.CreateNavigator();
            xmlNavigator = xmlNavigator.SelectSingleNode("PLANCOLLECTION/PLAN");
            GetBudgeted_And_Unallocated_WithCurrency_Plan(xmlNavigator, ref strBudgeted, ref strUnalloacted);
        }
        /// <summary>
        /// This function Gets Budgeted and Unallocated amount for Plan
        /// </summary>
        /// <param name="xpNav_RoPlan"></param>
        /// <param name="strBudgeted">this is ref value</param>
        /// <param name="strUnalloacted">this is ref value</param>
        public void GetBudgeted_And_Unallocated_WithCurrency_Plan(XPathNavigator xpNav_RoPlan, ref string strBudgeted, ref string strUnalloacted)
        {
            // The plan summary sits under PLAN_FINANCIALSUMMARY. Below that point its layout
            // matches the activity's, so one reader serves both.
            xpNav_RoPlan = xpNav_RoPlan.SelectSingleNode("PLAN_FINANCIALSUMMARY");
            GetBudgeted_And_Unallocated_WithCurrency(xpNav_RoPlan, ref strBudgeted, ref strUnalloacted);
        }

        /// <summary>
        /// Builds the total BUDGETALLOCATION node for the plan or activity document at strPath. For
        /// any strBudgetallocationFor other than "PLAN" or "MARKETINGACTIVITY", both amounts stay
        /// null. The node then has empty ALLOCATEDAMOUNT and UNUTILISEDAMOUNT, because
        /// concatenating null adds nothing.
        /// </summary>
        public void GetTotalRow(string strPath, string strBudgetallocationFor, ref string strBudgetallocation)
        {
            string strBudgeted = null;
            string strUnallocated = null;
            switch (strBudgetallocationFor)
            {
                case "PLAN":
                    GetBudgeted_And_Unallocated_WithCurrency_Plan(strPath, ref strBudgeted, ref strUnallocated);
                    break;
                case "MARKETINGACTIVITY":
                    GetBudgeted_And_Unallocated_WithCurrency_Activity(strPath, ref strBudgeted, ref strUnallocated);
                    break;
            }
            FormBudgetAllocationNode(strBudgeted, strUnallocated, ref strBudgetallocation);
        }

        /// <summary>
        /// Produces one BUDGETALLOCATION with the fixed ID CostCenterTotalRow and the localized
        /// total label as its cost-center name. BUDGETED goes into ALLOCATEDAMOUNT and UNALLOCATED
        /// into UNUTILISEDAMOUNT. The amounts are inserted as given, so any markup they carry from
        /// InnerXml becomes part of the node.
        /// </summary>
        private void FormBudgetAllocationNode(string strBudgeted, string strUnallocated, ref string strBudgetallocation)
        {
            strBudgetallocation = "<BUDGETALLOCATION>\r\n                                        <BUDGETALLOCATIONID>CostCenterTotalRow</BUDGETALLOCATIONID>\r\n                                        <COSTCENTERNAME>" + Welbeza.Localization.GetString("ALResource", TenantName, "SP_Total_Label_Shared") + "</COSTCENTERNAME>\r\n                                        <ALLOCATEDAMOUNT>" + strBudgeted + "</ALLOCATEDAMOUNT>\r\n                                        <UNUTILISEDAMOUNT>" + strUnallocated + "</UNUTILISEDAMOUNT>\r\n                                     </BUDGETALLOCATION>";
        }


        /// <summary>
        /// Works like the path overload, but xpNav_Entity must already be positioned on the PLAN or
        /// MARKETINGACTIVITY node.
        /// </summary>
        public void GetTotalRow(XPathNavigator xpNav_Entity, string strBudgetallocationFor, ref string strBudgetallocation)
        {
            string strBudgeted = null;
            string strUnallocated = null;
            switch (strBudgetallocationFor)
            {
                case "PLAN":
                    GetBudgeted_And_Unallocated_WithCurrency_Plan(xpNav_Entity, ref strBudgeted, ref strUnallocated);
                    break;
                case "MARKETINGACTIVITY":
                    GetBudgeted_And_Unallocated_WithCurrency_Activity(xpNav_Entity, ref strBudgeted, ref strUnallocated);
                    break;
            }
            FormBudgetAllocationNode(strBudgeted, strUnallocated, ref strBudgetallocation);
        }

        /// <summary>
        /// Reads FINANCIALSUMMARY/BUDGETED and FINANCIALSUMMARY/UNALLOCATED below the given summary
        /// node. InnerXml keeps any child markup of those nodes, not only their text. Both nodes
        /// must exist, or a null navigator is read and the call throws.
        /// </summary>
        private void GetBudgeted_And_Unallocated_WithCurrency(XPathNavigator xpNav_FS, ref string strBudgeted, ref string strUnalloacted)
        {
            XPathNavigator tempXpNav = null;

            xpNav_FS = xpNav_FS.SelectSingleNode("FINANCIALSUMMARY");
            tempXpNav = xpNav_FS.SelectSingleNode("BUDGETED");
            strBudgeted = tempXpNav.InnerXml;
            tempXpNav = xpNav_FS.SelectSingleNode("UNALLOCATED");
            strUnalloacted = tempXpNav.InnerXml;
        }

        /// <summary>
        /// Same total cost-center node, built without a parent available amount.
        /// </summary>
        public void GetTotalCostCenter(ref string strCostCenter)
        {
            GetTotalCostCenter(null, ref strCostCenter);
        }

        /// <summary>
        /// Appends to strCostCenter a COSTCENTERS node with the ID TotalEditableCostCenter,
        /// AMOUNTBUDGETED 0.00, empty dates and amounts, and the localized total label. The text is
        /// added to whatever the string already holds, with null counting as empty, so it can
        /// follow real cost centers. PARENTAVAILABLEAMOUNT is written only for a non-empty value.
        /// </summary>
        public void GetTotalCostCenter(string strParentAvailableAmount, ref string strCostCenter)
        {
            strCostCenter += "<COSTCENTERS>\r\n                                    <COSTCENTERSID>TotalEditableCostCenter</COSTCENTERSID>\r\n                                    <FROMDATE/>\r\n                                    <TODATE/>\r\n                                    <AMOUNTBUDGETED>0.00</AMOUNTBUDGETED>\r\n                                    <AMOUNTALLOCATED/>\r\n                                    <AMOUNTUNUTILIZED/>\r\n                                    <ISOBSOLETE>0</ISOBSOLETE>\r\n                                    <NAME>" + Welbeza.Localization.GetString("ALResource", TenantName, "SP_Total_Label_Shared") + "</NAME>";

            if (!String.IsNullOrEmpty(strParentAvailableAmount))
            {
                strCostCenter += "<PARENTAVAILABLEAMOUNT>" + strParentAvailableAmount + "</PARENTAVAILABLEAMOUNT>";
            }

            strCostCenter += "</COSTCENTERS>";
        }

        /// <summary>
        /// Marks as disabled the Row whose BUDGETALLOCATIONID column equals ColumnValue, for
        /// example "CostCenterTotalRow" from FormBudgetAllocationNode. It then styles that row's
        /// columns TextBoldBlack and writes the edited XML back into strListXML. XmlDocument is
        /// used because its navigator, unlike an XPathDocument's, can be edited. ColumnValue goes
        /// into an XPath string literal as is, so it must not contain a single quote, and a
        /// matching row must exist.
        /// </summary>
        public void DisableTotalRow(ref string strListXML, string ColumnValue)
        {
            XmlDocument xmlListDoc = null;
            XPathNavigator xpathNavigator = null;
            XPathNavigator xpathNavigatorNode = null;

            xmlListDoc = new XmlDocument();
            xmlListDoc.LoadXml(strListXML);

            xpathNavigator = xmlListDoc.CreateNavigator();

            xpathNavigator = xpathNavigator.SelectSingleNode("List/Data/Group/Row[Column[@Name='BUDGETALLOCATIONID' and text()='" + ColumnValue + "']]");

            // If the attribute exists, the navigator moves onto it and is sent back to the Row for
            // the column search. CreateAttribute does not move the navigator, so in that branch it
            // stays on the Row.
            if (xpathNavigator.MoveToAttribute("IsDisabled", ""))
            {
                xpathNavigator.SetValue("True");
                xpathNavigator.MoveToParent();
            }
            else
            {
                xpathNavigator.CreateAttribute("", "IsDisabled", "", "True");
            }

            // Selects the first Column of the Row that still matches the filter for needing the
            // TextBoldBlack style.
            xpathNavigatorNode = xpathNavigator.SelectSingleNode("Column[not(@cssColumnData) or cssColumnData != 'TextBoldBlack']");

            // Each pass selects again, from the Row, the first Column that still matches. The loop
            // relies on the update making that column stop matching, so the next pass finds
            // another column or null.
            while (xpathNavigatorNode != null)
            {
                // MoveToAttribute moves only this column navigator, leaving xpathNavigator on the
                // Row for the next selection.
                if (xpathNavigatorNode.MoveToAttribute("cssColumnData", ""))
                {
                    xpathNavigatorNode.SetValue("TextBoldBlack");
                }
                else
                {
                    xpathNavigatorNode.CreateAttribute("", "cssColumnData", "", "TextBoldBlack");
                }
                xpathNavigatorNode = xpathNavigator.SelectSingleNode("Column[not(@cssColumnData) or cssColumnData != 'TextBoldBlack']");
            }

            // Serializing the whole document carries the new attributes back to the caller's
            // string.
            strListXML = xmlListDoc.InnerXml;
        }

        #endregion Fix for AL-5857

        /// <summary>
        /// The dictionary is public, so callers can fill and read it; it starts empty for each
        /// helper instance.
        /// </summary>
        public Dictionary<string, string> dicStatusKey = new Dictionary<string, string>();
    }
}
