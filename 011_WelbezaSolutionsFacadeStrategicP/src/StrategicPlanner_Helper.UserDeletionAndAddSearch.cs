/*
 * Builds search-configuration XML strings for deleting or adding users, and wraps two remote
 * user-deletion calls. The builders load a template file chosen by tenant and solution and then
 * fill in $AL$...$AL$ tokens by plain string replacement. Each builder chooses a relationship
 * block by operation name and puts it in place of $AL$MARELATIONS$AL$. It then fills in the entity
 * ID and the session values (language, tenant, user, session). The two delete wrappers call the
 * planner service with a long timeout. When the call returns an empty result and reports changed
 * activities, they evict those activities' cached entries through the private helper.
 */
using System;
using System.Text;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALStrategicPlannerWS;
using System.IO;
using System.Data;
using System.Xml.XPath;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        /// <summary>
        /// Returns the delete-user search XML, built from the template file and one equality filter
        /// per user ID in str_UserList. The relationship block is built only when the template, the
        /// operation name and the user list are all non-empty. In every other case only the
        /// trailing common tokens are filled in. For example,
        /// "&lt;USER&gt;&lt;USERID&gt;u1&lt;/USERID&gt;&lt;USERID&gt;u2&lt;/USERID&gt;&lt;/USER&gt;"
        /// with DELETE_MA_READER gives a MARKETING_ACTIVITY_READERS block holding two FILTER
        /// elements, numbered 1 and 2.
        /// </summary>
        public string CreateSearchXMLForDeleteUsers_ForMarketingActivity(string str_UserList, string str_OperationName, string str_MarketingActivityID)
        {
            string strConfigXMLPath = null;
            string str_UserID = null;
            StringBuilder str_Relations_author = null;
            StringBuilder str_Relations_reader = null;
            StringBuilder str_Relations_budgetmanager = null;
            StringBuilder str_Relations_marketingowner = null;
            StringBuilder str_filter = null;
            // Filter numbering starts at 1 and goes up once per user ID. Only one switch case runs
            // per call, so IDs are always 1..n within one result.
            int i_FilterID = 1;
            string str_ConfigPath = null;
            XPathDocument xp_doc = null;
            XPathNavigator xp_nav = null;
            XPathNodeIterator xp_nodeItr = null;

            // The iterator is created only for a non-empty list. The same non-empty check on
            // str_UserList in the guard below is what keeps the foreach loops from running on a
            // null iterator.
            if (!String.IsNullOrEmpty(str_UserList))
            {
                // str_UserList must be well-formed XML. A parse failure here throws before the
                // template file is even looked up.
                xp_doc = new XPathDocument(new StringReader(str_UserList));
                xp_nav = xp_doc.CreateNavigator();
                // The relative path "USER/USERID" matches USERID elements directly under a root
                // USER element. IDs nested anywhere else are not picked up.
                xp_nodeItr = xp_nav.Select("USER/USERID");
            }
            // The template name is fixed for every delete operation. Only the relationship block
            // inserted below differs between operations.
            strConfigXMLPath = ALSolutionCommon.GetConfigurationXMLPath(base.TenantName, base.SolutionName, "", "GetUser_ForDelete_ForMarketingActivity_SearchConfiguration");
            // If the file is absent, str_ConfigPath stays null and the relationship step below is
            // skipped.
            if (File.Exists(strConfigXMLPath))
            {
                str_ConfigPath = File.ReadAllText(strConfigXMLPath);
            }

            // All three inputs are required because the relationship block is made from the user
            // list. An empty list therefore leaves $AL$MARELATIONS$AL$ unreplaced rather than
            // inserting an empty filter block.
            if (!String.IsNullOrEmpty(str_ConfigPath) && !String.IsNullOrEmpty(str_OperationName) && !String.IsNullOrEmpty(str_UserList))
            {
                // The four cases differ only in the RELATIONSHIP NAME attribute. The select list
                // and per-user filter layout are the same in each. Any other operation name
                // matches no case and leaves $AL$MARELATIONS$AL$ in the template.
                switch (str_OperationName)
                {
                    case "DELETE_MA_COORDINATOR":
                        str_Relations_author = new StringBuilder();
                        str_Relations_author.Append("<RELATIONSHIP NAME='MARKETING_ACTIVITY_COORDINATOR'>" +
                                                    @"<SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");
                        str_filter = new StringBuilder(100);
                        // The iterator is enumerated exactly once per call, because only one case
                        // executes. Each matched node adds one FILTER with an EQUALTO,
                        // case-insensitive test on USERID.
                        foreach (XPathNavigator xpn_navigator in xp_nodeItr)
                        {
                            // InnerXml returns the node's content as markup, so a character
                            // escaped in the input (such as &amp;) stays escaped when spliced into
                            // the new XML.
                            str_UserID = xpn_navigator.InnerXml;
                            str_filter.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i_FilterID, str_UserID);
                            i_FilterID++;
                        }

                        // The filters go after the opening FILTERLIST tag and before the closing
                        // tags. With zero matching USERID nodes the result is an empty FILTERLIST.
                        str_Relations_author.Append(str_filter.ToString());
                        str_Relations_author.Append("</FILTERLIST>" + "</RELATIONSHIP>");
                        // String.Replace substitutes every occurrence of the token, so a template
                        // that names $AL$MARELATIONS$AL$ twice gets the block twice.
                        str_ConfigPath = str_ConfigPath.Replace("$AL$MARELATIONS$AL$", str_Relations_author.ToString());

                        break;
                    // Same construction as above, but with the MARKETING_ACTIVITY_READERS
                    // relationship.
                    case "DELETE_MA_READER":
                        str_Relations_reader = new StringBuilder(100);
                        str_Relations_reader.Append("<RELATIONSHIP NAME='MARKETING_ACTIVITY_READERS'>" +
                                                    @"<SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");
                        str_filter = new StringBuilder(100);
                        foreach (XPathNavigator xpn_navigator in xp_nodeItr)
                        {
                            str_UserID = xpn_navigator.InnerXml;
                            str_filter.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i_FilterID, str_UserID);
                            i_FilterID++;
                        }
                        str_Relations_reader.Append(str_filter.ToString());
                        str_Relations_reader.Append("</FILTERLIST>" + "</RELATIONSHIP>");
                        str_ConfigPath = str_ConfigPath.Replace("$AL$MARELATIONS$AL$", str_Relations_reader.ToString());
                        break;
                    // Same construction with the BUDGETMANAGER relationship name.
                    case "DELETE_MA_BUDGETMANAGER":
                        str_Relations_budgetmanager = new StringBuilder();
                        str_Relations_budgetmanager.Append("<RELATIONSHIP NAME='BUDGETMANAGER'>" +
                                                    @"<SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");
                        str_filter = new StringBuilder(100);
                        foreach (XPathNavigator xpn_navigator in xp_nodeItr)
                        {
                            str_UserID = xpn_navigator.InnerXml;
                            str_filter.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i_FilterID, str_UserID);
                            i_FilterID++;
                        }
                        str_Relations_budgetmanager.Append(str_filter.ToString());
                        str_Relations_budgetmanager.Append("</FILTERLIST>" + "</RELATIONSHIP>");
                        str_ConfigPath = str_ConfigPath.Replace("$AL$MARELATIONS$AL$", str_Relations_budgetmanager.ToString());
                        break;
                    // Same construction with the MARKETING_ACTIVITY_OWNER relationship name.
                    case "DELETE_MA_MARKETINGOWNER":
                        str_Relations_marketingowner = new StringBuilder();
                        str_Relations_marketingowner.Append("<RELATIONSHIP NAME='MARKETING_ACTIVITY_OWNER'>" +
                                                    @"<SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");
                        str_filter = new StringBuilder(100);
                        foreach (XPathNavigator xpn_navigator in xp_nodeItr)
                        {
                            str_UserID = xpn_navigator.InnerXml;
                            str_filter.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i_FilterID, str_UserID);
                            i_FilterID++;
                        }
                        str_Relations_marketingowner.Append(str_filter.ToString());
                        str_Relations_marketingowner.Append("</FILTERLIST>" + "</RELATIONSHIP>");
                        str_ConfigPath = str_ConfigPath.Replace("$AL$MARELATIONS$AL$", str_Relations_marketingowner.ToString());
                        break;
                }
            }

            // These replacements run whatever the switch did. They come after the relationship
            // insertion, so any token of these names inside an inserted block would also be
            // filled.
            str_ConfigPath = str_ConfigPath.Replace("$AL$MARKETINGACTIVITYID$AL$", str_MarketingActivityID);
            str_ConfigPath = str_ConfigPath.Replace("$AL$Language$AL$", base.CurrentLanguage);
            str_ConfigPath = str_ConfigPath.Replace("$AL$TenantName$AL$", base.TenantName);
            str_ConfigPath = str_ConfigPath.Replace("$AL$UserID$AL$", base.UserID);
            str_ConfigPath = str_ConfigPath.Replace("$AL$SessionID$AL$", base.SessionID);
            return str_ConfigPath;

        }

        /// <summary>
        /// Evicts the cached entry of each given activity, keyed by tenant, current session and
        /// "ActivityRO_" plus the ID. For example, ID "A7" removes "ActivityRO_A7". An empty array
        /// does nothing.
        /// </summary>
        private void deleteActivityXMLFromCache(string[] arr_ActivityID)
        {
            foreach (string str_ActivityID in arr_ActivityID)
            {
                Welbeza.ALPersistentCache.Remove(base.TenantName, base.SessionID.ToString(), "ActivityRO_" + str_ActivityID);
            }
        }
        /// <summary>
        /// Forwards a plan-level user deletion to the planner service, passing the caller's ref
        /// strings as the service's out arguments so that they receive the non-deleted users and
        /// audit text. The cache is evicted only when the returned string is null or empty and at
        /// least one modified activity ID came back. Any other return value is handed to the caller
        /// with the cache left as is.
        /// </summary>
        public string DeleteUserAtLowerLevel_ForPlan(string str_UserList, string str_OperationName, string str_SearchXML,bool b_DeleteAccessPlan, string DefaultAuthorList,string DefaultReaderList,ref string str_NonDeletedUsers, ref string str_AuditInfo)
        {
            string str_Return = null;
            string[] arr_ModifiedActivities = new string[0];

            try
            {
                PlannerServiceObj.Timeout = 1500000; //25 minutes timeout
                str_Return = PlannerServiceObj.DeleteUserAtLowerLevel_ForPlan(str_UserList, str_OperationName, str_SearchXML, b_DeleteAccessPlan,DefaultAuthorList,DefaultReaderList, out str_NonDeletedUsers, out str_AuditInfo, out arr_ModifiedActivities);
                // The eviction comes after the service call so that cached activity data changed
                // by the call is dropped. The next read then has no cached entry for those IDs.
                if (string.IsNullOrEmpty(str_Return) && arr_ModifiedActivities.Length > 0)
                {
                    deleteActivityXMLFromCache(arr_ModifiedActivities);
                }
                return str_Return;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same pattern as the plan-level wrapper, for the marketing-activity level, with a shorter
        /// timeout. It has no default author or reader lists and no non-deleted-user output.
        /// </summary>
        public string DeleteUserAtLowerLevel_ForMarketingActivity(string str_UserList, string str_OperationName, string str_SearchXML, ref string str_AuditInfo)
        {
            string str_Return = null;
            string[] arr_ModifiedActivities = new string[0];
            try
            {
                PlannerServiceObj.Timeout = 900000; //15 minutes timeout
                str_Return = PlannerServiceObj.DeleteUserAtLowerLevel_ForMarketingActivity(str_UserList, str_OperationName, str_SearchXML, out str_AuditInfo, out arr_ModifiedActivities);
                // The same rule applies as at plan level: evict only on an empty result with a
                // non-empty list of modified activities.
                if (String.IsNullOrEmpty(str_Return) && arr_ModifiedActivities.Length > 0)
                {
                    deleteActivityXMLFromCache(arr_ModifiedActivities);
                }
                return str_Return;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns the add-user search XML. i_EntityLevel 0 selects the plan template, the
        /// ADD_PLAN_* operation names and $AL$PLANID$AL$. Any other level selects the
        /// marketing-activity template, the ADD_MA_* names and $AL$MARKETINGACTIVITYID$AL$. Unlike
        /// the delete builder, no user list is read. Where a filter is used, it holds the literal
        /// $AL$USERID$AL$ placeholder, which this method does not fill in.
        /// </summary>
        public string CreateSearchXMLForAddUsers_ForAllLevels(string str_EntityID, int i_EntityLevel, string str_OperationName, string str_BMSelectionType)
        {
            string strConfigXMLPath = null;
            StringBuilder str_Relations_author = null;
            StringBuilder str_Relations_reader = null;
            StringBuilder str_Relations_budgetmanager = null;
            StringBuilder str_Relations_marketingowner = null;
            string str_ConfigPath = null;

            // Only exactly 0 counts as plan level. Every other value, negative numbers included,
            // goes to the marketing-activity template.
            if (i_EntityLevel == 0)
            {
                strConfigXMLPath = ALSolutionCommon.GetConfigurationXMLPath(base.TenantName, base.SolutionName, "", "GetUser_ForAddUser_ForPlan_SearchConfiguration");
            }
            else
            {
                strConfigXMLPath = ALSolutionCommon.GetConfigurationXMLPath(base.TenantName, base.SolutionName, "", "GetUser_ForAddUser_ForMarketingActivity_SearchConfiguration");
            }

            if (File.Exists(strConfigXMLPath))
            {
                str_ConfigPath = File.ReadAllText(strConfigXMLPath);
            }

            // Only the template and operation name are required here. With either missing, the
            // entity-ID token is not replaced either, because that replacement sits inside this
            // block.
            if (!String.IsNullOrEmpty(str_ConfigPath) && !String.IsNullOrEmpty(str_OperationName))
            {
                if (i_EntityLevel == 0)
                {
                    switch (str_OperationName)
                    {
                        // As written, the plan author case uses the MARKETING_ACTIVITY_COORDINATOR
                        // relationship name, the same block as ADD_MA_COORDINATOR below.
                        case "ADD_PLAN_AUTHOR":
                        str_Relations_author = new StringBuilder();                       
                        str_Relations_author.Append("<RELATIONSHIP NAME='MARKETING_ACTIVITY_COORDINATOR'>" +
                                                    @"<SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>
                                                            <FILTER>
			                                                    <FILTERID>1</FILTERID>
			                                                    <EXPRESSION>USERID</EXPRESSION>
			                                                    <OPERATOR>EQUALTO</OPERATOR>
			                                                    <EXPRESSIONVALUE>$AL$USERID$AL$</EXPRESSIONVALUE>
			                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                    </FILTER>
                                                        </FILTERLIST>
		                                            </RELATIONSHIP>");
                        str_ConfigPath = str_ConfigPath.Replace("$AL$MARELATIONS$AL$", str_Relations_author.ToString());
                        break;
                        // The reader block for plans is the same as the ADD_MA_READER block, with
                        // one filter on the $AL$USERID$AL$ placeholder.
                        case "ADD_PLAN_READER":
                        str_Relations_reader = new StringBuilder(100);                        
                        str_Relations_reader.Append("<RELATIONSHIP NAME='MARKETING_ACTIVITY_READERS'>" +
                                                    @"<SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>
                                                            <FILTER>
			                                                    <FILTERID>1</FILTERID>
			                                                    <EXPRESSION>USERID</EXPRESSION>
			                                                    <OPERATOR>EQUALTO</OPERATOR>
			                                                    <EXPRESSIONVALUE>$AL$USERID$AL$</EXPRESSIONVALUE>
			                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                    </FILTER>
                                                        </FILTERLIST>
		                                            </RELATIONSHIP>");
                        str_ConfigPath = str_ConfigPath.Replace("$AL$MARELATIONS$AL$", str_Relations_reader.ToString());
                        break;
                        case "ADD_PLAN_BUDGETMANAGER":
                        str_Relations_budgetmanager = new StringBuilder();
                        // The comparison upper-cases the value first, so "SingleSelect" or
                        // "singleselect" matches. A null or empty value, or any other text, takes
                        // the else branch, which adds the one-user filter. In single-select mode
                        // the relationship has only a select list and no FILTERLIST.
                        if (!string.IsNullOrEmpty(str_BMSelectionType) && str_BMSelectionType.ToUpper().Equals("SINGLESELECT"))
                        {
                            str_Relations_budgetmanager.Append("<RELATIONSHIP NAME='BUDGETMANAGER'>" +
                                                        @"<SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
		                                            </RELATIONSHIP>");
                        }
                        else
                        {
                            str_Relations_budgetmanager.Append("<RELATIONSHIP NAME='BUDGETMANAGER'>" +
                                                    @"<SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>
                                                            <FILTER>
			                                                    <FILTERID>1</FILTERID>
			                                                    <EXPRESSION>USERID</EXPRESSION>
			                                                    <OPERATOR>EQUALTO</OPERATOR>
			                                                    <EXPRESSIONVALUE>$AL$USERID$AL$</EXPRESSIONVALUE>
			                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                    </FILTER>
                                                        </FILTERLIST>
		                                            </RELATIONSHIP>");
                        }
                        // The budget manager block is put in place with or without a filter,
                        // depending on the selection type chosen above.
                        str_ConfigPath = str_ConfigPath.Replace("$AL$MARELATIONS$AL$", str_Relations_budgetmanager.ToString());
                        break;
                    }
                    // The plan ID is filled in even when the operation name matched no case. In
                    // that case $AL$MARELATIONS$AL$ stays in the output.
                    str_ConfigPath = str_ConfigPath.Replace("$AL$PLANID$AL$", str_EntityID);
                }
                else
                {
                    // The marketing-activity branch accepts four operation names, one more than
                    // the plan branch, which has no owner case.
                    switch (str_OperationName)
                    {
                        case "ADD_MA_COORDINATOR":
                        str_Relations_author = new StringBuilder();                       
                        str_Relations_author.Append("<RELATIONSHIP NAME='MARKETING_ACTIVITY_COORDINATOR'>" +
                                                    @"<SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>USERID</FIELDNAME>
						                                            <ALIAS>USERID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
				                                            <FILTERLIST>
                                                                <FILTER>
			                                                        <FILTERID>1</FILTERID>
			                                                        <EXPRESSION>USERID</EXPRESSION>
			                                                        <OPERATOR>EQUALTO</OPERATOR>
			                                                        <EXPRESSIONVALUE>$AL$USERID$AL$</EXPRESSIONVALUE>
			                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                        </FILTER>
                                                            </FILTERLIST>
		                                                </RELATIONSHIP>");
                        str_ConfigPath = str_ConfigPath.Replace("$AL$MARELATIONS$AL$", str_Relations_author.ToString());
                        break;
                        case "ADD_MA_READER":
                        str_Relations_reader = new StringBuilder(100);                        
                        str_Relations_reader.Append("<RELATIONSHIP NAME='MARKETING_ACTIVITY_READERS'>" +
                                                    @"<SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>USERID</FIELDNAME>
						                                            <ALIAS>USERID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
				                                            <FILTERLIST>
                                                                <FILTER>
			                                                        <FILTERID>1</FILTERID>
			                                                        <EXPRESSION>USERID</EXPRESSION>
			                                                        <OPERATOR>EQUALTO</OPERATOR>
			                                                        <EXPRESSIONVALUE>$AL$USERID$AL$</EXPRESSIONVALUE>
			                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                        </FILTER>
                                                            </FILTERLIST>
		                                                </RELATIONSHIP>");
                        str_ConfigPath = str_ConfigPath.Replace("$AL$MARELATIONS$AL$", str_Relations_reader.ToString());
                        break;
                        // The selection-type rule is the same as in the plan budget manager case:
                        // SINGLESELECT in any letter case drops the filter list.
                        case "ADD_MA_BUDGETMANAGER":
                        str_Relations_budgetmanager = new StringBuilder();
                        if (!string.IsNullOrEmpty(str_BMSelectionType) && str_BMSelectionType.ToUpper().Equals("SINGLESELECT"))
                        {
                            str_Relations_budgetmanager.Append("<RELATIONSHIP NAME='BUDGETMANAGER'>" +
                                                        @"<SELECTLIST>
					                                                <EXPRESSION>
						                                                <FIELDNAME>USERID</FIELDNAME>
						                                                <ALIAS>USERID</ALIAS>
					                                                </EXPRESSION>
				                                                </SELECTLIST>
		                                                </RELATIONSHIP>");
                        }
                        else
                        {
                            str_Relations_budgetmanager.Append("<RELATIONSHIP NAME='BUDGETMANAGER'>" +
                                                    @"<SELECTLIST>
					                                                <EXPRESSION>
						                                                <FIELDNAME>USERID</FIELDNAME>
						                                                <ALIAS>USERID</ALIAS>
					                                                </EXPRESSION>
				                                                </SELECTLIST>
				                                                <FILTERLIST>
                                                                    <FILTER>
			                                                            <FILTERID>1</FILTERID>
			                                                            <EXPRESSION>USERID</EXPRESSION>
			                                                            <OPERATOR>EQUALTO</OPERATOR>
			                                                            <EXPRESSIONVALUE>$AL$USERID$AL$</EXPRESSIONVALUE>
			                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                            </FILTER>
                                                                </FILTERLIST>
		                                                </RELATIONSHIP>");
                        }

                        str_ConfigPath = str_ConfigPath.Replace("$AL$MARELATIONS$AL$", str_Relations_budgetmanager.ToString());
                        break;
                        // The owner relationship never gets a filter list here, whatever
                        // str_BMSelectionType is. In the delete builder, by contrast, the owner
                        // block filters by user IDs.
                        case "ADD_MA_MARKETINGOWNER":
                        str_Relations_marketingowner = new StringBuilder();                      
                        str_Relations_marketingowner.Append("<RELATIONSHIP NAME='MARKETING_ACTIVITY_OWNER'>" +
                                                    @"<SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
		                                            </RELATIONSHIP>");
                        str_ConfigPath = str_ConfigPath.Replace("$AL$MARELATIONS$AL$", str_Relations_marketingowner.ToString());
                        break;
                    }
                    // The activity ID is filled in only on this branch. A $AL$PLANID$AL$ token in
                    // this template would stay unreplaced.
                    str_ConfigPath = str_ConfigPath.Replace("$AL$MARKETINGACTIVITYID$AL$", str_EntityID);
                }               
            }
            // These run for every outcome. String.Replace is ordinal and case-sensitive, so
            // replacing $AL$UserID$AL$ with the session user does not touch the $AL$USERID$AL$
            // placeholder in the filters, which stays in the returned XML.
            str_ConfigPath = str_ConfigPath.Replace("$AL$Language$AL$", base.CurrentLanguage);
            str_ConfigPath = str_ConfigPath.Replace("$AL$TenantName$AL$", base.TenantName);
            str_ConfigPath = str_ConfigPath.Replace("$AL$UserID$AL$", base.UserID);
            str_ConfigPath = str_ConfigPath.Replace("$AL$SessionID$AL$", base.SessionID);
            return str_ConfigPath;
        }
    }
}
