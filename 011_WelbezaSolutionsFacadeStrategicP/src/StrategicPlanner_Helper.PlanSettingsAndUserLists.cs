/*
 * Supplies the Strategic Planner facade with configuration flags, navigation URLs, sorted list
 * XML, topic status checks and user-selection XML. Settings come from the tenant's
 * SolutionConfiguration XML, located through ALSolutionCommon.GetConfigurationXMLPath and read
 * with XPath. Search requests are built as XML strings and passed to SearchConfiguration or the
 * UGM UserFacade. GetUserList is the longest path: it picks one user source by a fixed flag
 * priority, gathers group IDs, expands them into users, merges in the users listed directly
 * through MergeGroups and MergeUsers, and finally shapes the result into a UserSelectionXML filter
 * with CreateSelectedUsers_GroupsXML. The methods read the session values SessionID, UserID,
 * TenantName and CurrentLanguage held by the class and write no fields, so calls need no
 * particular order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;

using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// 
    ///                     CLASS Information
    /// 
    /// This class Contains helper methods for solution plan workflow 
    /// 
    /// List of classes:        NA  
    /// 
    /// List of Methods:        GetBackURLForPlanner, SortXML, GetActivityNomenclature, GetPlanBulkUpdatesSettings, 
    ///                         IsTopicStatusClosed.
    /// 
    /// </summary>
    
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        /// <summary>
        /// Builds a relative URL back to one of four planner list pages, carrying the current
        /// session values as query parameters. For example, FromScreen "planlist" with tenant T1
        /// gives
        /// "/T1/StrategicPlanner/ASPX/Planner_Planlist.aspx?SessionID=...&amp;TenantName=T1&amp;UserID=...&amp;Language=...&amp;SolutionName=StrategicPlanner".
        /// </summary>
        public string GetBackURLForPlanner(string FromScreen)
        {
            StringBuilder sb_FullURL = null;
            StringBuilder sb_ApplicationURL = null;
            StringBuilder sb_SessionInfo = null;

            sb_ApplicationURL = new StringBuilder(25);
            sb_SessionInfo = new StringBuilder(25);
            sb_FullURL = new StringBuilder(25);

            // A null or empty FromScreen skips the switch, so the method returns an empty string
            // rather than null.
            if (!string.IsNullOrEmpty(FromScreen))
            {
                // Matching is case-insensitive because the input is upper-cased first. A value
                // outside the four cases also leaves sb_FullURL empty and returns "".
                switch (FromScreen.ToUpper())
                {
                    case "PLANLIST":
                        sb_ApplicationURL.AppendFormat("/{0}/StrategicPlanner/ASPX/Planner_Planlist.aspx?", TenantName);
                        sb_SessionInfo.AppendFormat("SessionID={0}&TenantName={1}&UserID={2}&Language={3}&SolutionName=StrategicPlanner", SessionID, TenantName, UserID, CurrentLanguage);
                        // The application path is built separately from the session query string
                        // and the two are then concatenated. Every case uses the same session
                        // part, so a new screen needs only a new page name.
                        sb_FullURL.AppendFormat("{0}{1}", sb_ApplicationURL.ToString(), sb_SessionInfo.ToString());
                        break;
                    case "ACTIVITYLIST":
                        sb_ApplicationURL.AppendFormat("/{0}/StrategicPlanner/ASPX/Planner_Activitylist.aspx?", TenantName);
                        sb_SessionInfo.AppendFormat("SessionID={0}&TenantName={1}&UserID={2}&Language={3}&SolutionName=StrategicPlanner", SessionID, TenantName, UserID, CurrentLanguage);
                        sb_FullURL.AppendFormat("{0}{1}", sb_ApplicationURL.ToString(), sb_SessionInfo.ToString());
                        break;
                    case "REVIEWLIST":
                        sb_ApplicationURL.AppendFormat("/{0}/StrategicPlanner/ASPX/Planner_Reviewlist.aspx?", TenantName);
                        sb_SessionInfo.AppendFormat("SessionID={0}&TenantName={1}&UserID={2}&Language={3}&SolutionName=StrategicPlanner", SessionID, TenantName, UserID, CurrentLanguage);
                        sb_FullURL.AppendFormat("{0}{1}", sb_ApplicationURL.ToString(), sb_SessionInfo.ToString());
                        break;
                    case "BUDGETLIST":
                        sb_ApplicationURL.AppendFormat("/{0}/StrategicPlanner/ASPX/Planner_Budgetlist.aspx?", TenantName);
                        sb_SessionInfo.AppendFormat("SessionID={0}&TenantName={1}&UserID={2}&Language={3}&SolutionName=StrategicPlanner", SessionID, TenantName, UserID, CurrentLanguage);
                        sb_FullURL.AppendFormat("{0}{1}", sb_ApplicationURL.ToString(), sb_SessionInfo.ToString());
                        break;
                }
            }
            return sb_FullURL.ToString();
        }

        /// <summary>
        /// Re-orders a list XML string in place by running it through the XSLT at XsltPath. The
        /// sort column, order and data type are handed to the stylesheet as an extension object
        /// rather than as parameters. The caller's string is replaced only when the whole transform
        /// succeeds, because the assignment back to str_ListXml is the final step.
        /// </summary>
        public void SortXML(ref string str_ListXml, string str_SortColumn, string str_SortOrder, string str_SortDataType, string XsltPath)
        {
            SortInfo obj_SortInfo = null;
            XsltArgumentList objXsltArgumentList = null;
            XPathDocument objXPathDocument = null;
            XPathNavigator objXPathNavigator = null;
            XslCompiledTransform objXslCompiledTransform = null;
            StreamReader objStreamReader = null;
            Stream objStream = null;

            try
            {
                obj_SortInfo = new SortInfo();
                obj_SortInfo.SortColumn = str_SortColumn;
                obj_SortInfo.SortOrder = str_SortOrder;
                obj_SortInfo.SortDataType = str_SortDataType;
                objXsltArgumentList = new XsltArgumentList();
                // The stylesheet reaches this SortInfo instance by binding a prefix to the
                // urn:ListControl namespace. A stylesheet that uses a different URI will not find
                // it.
                objXsltArgumentList.AddExtensionObject("urn:ListControl", obj_SortInfo);
                // Passed as a top-level parameter named Language in the empty namespace. The
                // stylesheet must declare a matching xsl:param for the value to reach it.
                objXsltArgumentList.AddParam("Language", "", ALCommon.GetCurrentCulture());

                // The compiled transform comes from ALCommon.GetXslCompiledTransformObject rather
                // than from a direct load of XsltPath.
                objXslCompiledTransform = ALCommon.GetXslCompiledTransformObject(XsltPath);
                objXPathDocument = new XPathDocument(new StringReader(str_ListXml));

                objXPathNavigator = objXPathDocument.CreateNavigator();
                objStream = new MemoryStream();

                // The output goes to an in-memory stream so it can be read back as a string. Its
                // exact text, including any XML declaration, depends on the stylesheet's output
                // settings.
                objXslCompiledTransform.Transform(objXPathNavigator, objXsltArgumentList, objStream);
                // Rewinding is required because the transform leaves the position at the end of
                // the stream. Without it ReadToEnd would return an empty string and wipe the list.
                objStream.Position = 0;

                objStreamReader = new StreamReader(objStream);
                // This overwrites the caller's XML with the sorted result.
                str_ListXml = objStreamReader.ReadToEnd();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Fills a dictionary that maps "ACTIVITYLEVEL_n" keys to the singular display name of each
        /// activity level in SolutionConfiguration, and reports the last level number read. For
        /// example, levels 1, 2 and 3 in the configuration give keys ACTIVITYLEVEL_0 to
        /// ACTIVITYLEVEL_3, and str_LastLevel is "3".
        /// </summary>
        public void GetActivityNomenclature(string str_TenantName, string str_SolutionName, ref string str_LastLevel, ref Dictionary<string, string> dict_ActivityNomenclatureObj)
        {
            try
            {
                XPathNavigator objXPathNavigator = null;
                XPathNavigator objXPathNavigator1 = null;
                // Starts at "0" so that a configuration with no ACTIVITYLEVEL nodes reports the
                // last level as "0" and leaves the dictionary untouched.
                String strTempLevelNo = "0";
                string str_SolutionConfiguraionPath = ALSolutionCommon.GetConfigurationXMLPath(str_TenantName, str_SolutionName, "", "SolutionConfiguration");
                XPathDocument objXPathDoc_Solution = new XPathDocument(str_SolutionConfiguraionPath);
                XPathNavigator objSolutionNavigator = objXPathDoc_Solution.CreateNavigator();

                // A null dictionary is replaced by a new one, which the caller receives through
                // the ref parameter. A non-null dictionary is added to, not cleared.
                if (dict_ActivityNomenclatureObj == null)
                {
                    dict_ActivityNomenclatureObj = new Dictionary<string, string>();
                }

                XPathNodeIterator objXPathDNodeIterator_AddNomenclature = objSolutionNavigator.Select("SolutionConfiguration/ACTIVITYLEVEL_NOMENCLATURE/ACTIVITYLEVEL");
                // Level 0 is added only when at least one configured level exists. Dictionary.Add
                // throws ArgumentException if the caller's dictionary already holds this key or
                // any key added below.
                if (objXPathDNodeIterator_AddNomenclature.Count > 0)
                {
                    // Level 0 has no configuration entry. Its name comes from the localized
                    // resource SP_Plan_Shared for the current tenant.
                    dict_ActivityNomenclatureObj.Add("ACTIVITYLEVEL_0", Localization.GetString("ALResource", base.TenantName, @"SP_Plan_Shared"));

                    while (objXPathDNodeIterator_AddNomenclature.MoveNext())
                    {
                        objXPathNavigator = objXPathDNodeIterator_AddNomenclature.Current;
                        // GetAttribute returns an empty string when Level is absent, which would
                        // produce the key "ACTIVITYLEVEL_". Two nodes with the same Level make the
                        // second Add throw.
                        strTempLevelNo = objXPathNavigator.GetAttribute("Level", "");
                        objXPathNavigator1 = objXPathNavigator.SelectSingleNode("SINGULARNAME");
                        // A level without a SINGULARNAME child makes objXPathNavigator1 null, so
                        // reading Value throws and the exception propagates to the caller.
                        dict_ActivityNomenclatureObj.Add("ACTIVITYLEVEL_" + strTempLevelNo, objXPathNavigator1.Value);
                    }
                }
                // This is the Level of the last node in document order, not the highest number. If
                // levels appear as 3 then 1, the result is "1".
                str_LastLevel = strTempLevelNo;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Reads three bulk-update switches from SolutionConfiguration/BULKUPDATES into ref flags.
        /// A flag whose element is missing keeps the value the caller passed in, so callers set the
        /// defaults.
        /// </summary>
        public void GetPlanBulkUpdatesSettings(string str_TenantName, string str_SolutionName, ref bool b_IsBFReallocationRequired, ref bool b_IsAddForecastAttributes, ref bool b_IsMultiYearMA)
        {
            try
            {
                string str_SolutionConfiguraionPath = ALSolutionCommon.GetConfigurationXMLPath(str_TenantName, str_SolutionName, "", "SolutionConfiguration");
                XPathDocument objXPathDoc_Solution = new XPathDocument(str_SolutionConfiguraionPath);
                XPathNavigator objSolutionNavigator = objXPathDoc_Solution.CreateNavigator();

                // SelectSingleNode returns null when the element is absent, which is what the null
                // checks rely on.
                XPathNavigator objXPathNavigator = objSolutionNavigator.SelectSingleNode("SolutionConfiguration/BULKUPDATES/BUDGETANDFORECASTREALLOCATION");
                if (objXPathNavigator != null)
                {
                    // Convert.ToBoolean on a string accepts only "true" or "false" in any case,
                    // with surrounding whitespace ignored. A value such as "1" or "yes" throws
                    // FormatException, and that reaches the caller through the catch block.
                    b_IsBFReallocationRequired = Convert.ToBoolean(objXPathNavigator.Value);
                }

                objXPathNavigator = objSolutionNavigator.SelectSingleNode("SolutionConfiguration/BULKUPDATES/ADDNEWFORECASTATTRIBUTEATPLANLEVEL");
                if (objXPathNavigator != null)
                {
                    b_IsAddForecastAttributes = Convert.ToBoolean(objXPathNavigator.Value);
                }

                objXPathNavigator = objSolutionNavigator.SelectSingleNode("SolutionConfiguration/BULKUPDATES/MULTIYEARMA");
                if (objXPathNavigator != null)
                {
                    b_IsMultiYearMA = Convert.ToBoolean(objXPathNavigator.Value);
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Returns true only when a search for the topic succeeds and its TOPICSTATUS equals
        /// "INACTIVE", ignoring case. Any other status, a missing tag or a non-null return status
        /// gives false.
        /// </summary>
        public bool IsTopicStatusClosed(string str_TopicID)
        {
            string str_InputXML = null;
            string str_OutputXML = null;
            string str_ReturnStatus = null;
            string str_Status = null;
            SearchConfiguration objSearchConfiguration = null;

            // The request XML carries the topic ID as an equality filter and asks for the
            // TOPICSTATUS field only.
            str_InputXML = GenerateXMLForTopicStatus(str_TopicID);
            objSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            // GetHierarchialData fills str_OutputXML through the ref parameter. Its returned
            // string is treated here as an error indicator, with null meaning success.
            str_ReturnStatus = objSearchConfiguration.GetHierarchialData(str_InputXML, ref str_OutputXML);

            // On failure the output XML is not read at all, so the method reports "not closed"
            // instead of throwing.
            if(str_ReturnStatus == null)
            {
                str_Status = ALCommon.GetInnerValue(ref str_OutputXML, "<TOPICSTATUS>", "</TOPICSTATUS>");

                // The null check covers output that lacks a TOPICSTATUS element.
                if (str_Status != null && str_Status.ToUpper().Equals("INACTIVE"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the SEARCH request used by IsTopicStatusClosed. It targets the TOPIC entity with
        /// authorization checks disabled and a case-insensitive TOPICID equality filter.
        /// </summary>
        private string GenerateXMLForTopicStatus(string str_TopicID)
        {
            StringBuilder sb_InputXML = null;
            sb_InputXML = new StringBuilder();

            // The placeholder order is {0} language, {1} tenant, {2} user, {3} topic ID and {4}
            // session ID, which is why SessionID is the last argument. Only the topic ID passes
            // through SecurityElement.Escape, which turns <, >, &, quotes and apostrophes into
            // entities so the value cannot break the element. Any literal brace added to this
            // template has to be doubled, because it is a format string.
            sb_InputXML.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>TOPIC</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{4}'/>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>TOPICSTATUS</FIELDNAME>
                                                    <ALIAS>TOPICSTATUS</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>			                                            
                                                <FILTER>
                                                    <FILTERID>1</FILTERID>
                                                    <EXPRESSION>TOPICID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>  
                                        </TARGETENTITY>
                                    </SEARCH>", CurrentLanguage, TenantName, UserID, System.Security.SecurityElement.Escape(str_TopicID), SessionID);

            return sb_InputXML.ToString();
        }

        /// <summary>
        /// Returns a fixed XML fragment describing relationships to fetch with a plan:
        /// MARKETING_ACTIVITIES_FOR_PLAN and PLAN_MARKETINGACTIVITIES carry identical children.
        /// Each one reads BULKUPDATESFLAG, nests PLAN_SANDBOX (restricted to STATUS Draft,
        /// case-insensitive) with its SANDBOX_DELEGATE user fields, and nests PLAN_CREATOR with the
        /// same user fields.
        /// </summary>
        public string RelationshipNode_PlanAndSandboxDetails()
        {
            StringBuilder sb_Relationship = null;
            sb_Relationship = new StringBuilder(50);

            // The fragment has two top-level RELATIONSHIP elements and no single root, so it can
            // only be parsed after the caller places it inside an enclosing element. Append is
            // used rather than AppendFormat, so braces here need no escaping.
            sb_Relationship.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITIES_FOR_PLAN'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>BULKUPDATESFLAG</FIELDNAME>
	                                                            <ALIAS>BULKUPDATESFLAG</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='PLAN_SANDBOX'>
					                                        <SELECTLIST>
						                                        <EXPRESSION>
							                                        <FIELDNAME>SANDBOXTYPE</FIELDNAME>
							                                        <ALIAS>SANDBOXTYPE</ALIAS>
						                                        </EXPRESSION>
						                                        <EXPRESSION>
							                                        <FIELDNAME>CREATIONTIME</FIELDNAME>
							                                        <ALIAS>CREATIONTIME</ALIAS>
						                                        </EXPRESSION>
					                                        </SELECTLIST>
                                                            <RELATIONSHIP NAME='SANDBOX_DELEGATE'>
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
                                                            <FILTERLIST>			                                            
                                                                <FILTER>
	                                                                <FILTERID>1</FILTERID>
	                                                                <EXPRESSION>STATUS</EXPRESSION>
	                                                                <OPERATOR>EQUALTO</OPERATOR>
	                                                                <EXPRESSIONVALUE>Draft</EXPRESSIONVALUE>
	                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                </FILTER>
                                                            </FILTERLIST>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='PLAN_CREATOR'>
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
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='PLAN_MARKETINGACTIVITIES'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>BULKUPDATESFLAG</FIELDNAME>
	                                                            <ALIAS>BULKUPDATESFLAG</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='PLAN_SANDBOX'>
					                                        <SELECTLIST>
						                                        <EXPRESSION>
							                                        <FIELDNAME>SANDBOXTYPE</FIELDNAME>
							                                        <ALIAS>SANDBOXTYPE</ALIAS>
						                                        </EXPRESSION>
						                                        <EXPRESSION>
							                                        <FIELDNAME>CREATIONTIME</FIELDNAME>
							                                        <ALIAS>CREATIONTIME</ALIAS>
						                                        </EXPRESSION>
					                                        </SELECTLIST>
                                                            <RELATIONSHIP NAME='SANDBOX_DELEGATE'>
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
                                                            <FILTERLIST>			                                            
                                                                <FILTER>
	                                                                <FILTERID>1</FILTERID>
	                                                                <EXPRESSION>STATUS</EXPRESSION>
	                                                                <OPERATOR>EQUALTO</OPERATOR>
	                                                                <EXPRESSIONVALUE>Draft</EXPRESSIONVALUE>
	                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                </FILTER>
                                                            </FILTERLIST>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='PLAN_CREATOR'>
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
                                                    </RELATIONSHIP>");

            // The capacity of 50 is only an initial size; the builder grows to hold the whole
            // fragment.
            return sb_Relationship.ToString();
        }

        /// <summary>
        /// Get User List from Plan Creator/Plan Editor or Budget Manager conditionally 
        /// 
        /// Set Output parameter b_AllSystemUsers = true/false based on parameter values passed.
        ///       b_PlanUniverseRequired  b_PermittedGroupRequired    b_BUUniverseRequried    Search in all user
        /// 1.            false                   false                       false               true
        /// 2.            false/true              true                        false/true          false
        /// 3.            true/false              false/true                  true                false
        /// 4.            false                   true/false                  false               false
        /// </summary>
        /// <param name="b_PlanUniverseRequired">true: Get user list on the basis of Plan Universe groups</param>
        /// <param name="b_PermittedGroupRequired">true: Get user/groups on the basis of Permitted group XML</param>
        /// <param name="b_BUUniverseRequried">true: Get user list on the basis of Business Unit Universe groups</param>
        /// <param name="str_SelectedUser_GroupXML">This XML contains the filter group which has to passed to userselection object</param>
        /// <param name="b_AllSystemUsers">true: User not in userlist</param>
        public string GetUserList(bool b_PlanUniverseRequired, bool b_PermittedGroupRequired, bool b_BUUniverseRequried, bool b_BudgetManagerGroupSelection, string str_PlanUniverseXML, string str_PermittedGroupXML, string str_BudgetManagerGroupXML, string str_BusinessUnitID, ref string str_UserListXML, ref string str_SelectedUser_GroupXML, ref bool b_AllSystemUsers)
        {
            string str_MergeInputXML_ForGroup = null;
            string str_GroupListXML1 = null;
            string str_ReturnStatus = null;
            string str_InputXML = null;
            string str_UserListXML_BU = null;
            Welbeza.Solutions.Facade.UGMFacade.UserFacade objUserFacade = null;

            // Only one user source is used, checked in this order: plan universe, then
            // business-unit universe, then permitted groups, and otherwise all system users. A
            // true b_PlanUniverseRequired therefore overrides the other two flags. The returned
            // status is whatever the last facade call in the chosen branch returned, and it stays
            // null when a group branch skips that call.
            objUserFacade = new Welbeza.Solutions.Facade.UGMFacade.UserFacade(SessionID, UserID, TenantName, CurrentLanguage);

            // The plan-universe XML supplies both groups, which GenerateGroupList extracts, and
            // individually permitted users, which MergeUsers adds at the end of this branch.
            if (b_PlanUniverseRequired)
            {
                str_MergeInputXML_ForGroup = GenerateGroupList(str_PlanUniverseXML);

                if (b_BudgetManagerGroupSelection)
                {
                    str_GroupListXML1 = GenerateGroupList(str_BudgetManagerGroupXML);
                    // Budget manager groups are merged into the same GROUPLIST, so one hierarchy
                    // lookup below covers both sets.
                    str_MergeInputXML_ForGroup = MergeGroups(str_MergeInputXML_ForGroup, str_GroupListXML1);
                }

                // The lookup is skipped when the group list holds no GROUPID element.
                // str_UserListXML then keeps whatever the caller passed in.
                if(str_MergeInputXML_ForGroup.Contains("GROUPID"))
                    str_ReturnStatus = objUserFacade.GetAllUsersFromGroupHierarchyByGroupID(str_MergeInputXML_ForGroup, false, ref str_UserListXML);

                // An empty result is replaced with an empty collection so that MergeUsers can load
                // it and find its USERCOLLECTION root.
                if (string.IsNullOrEmpty(str_UserListXML))
                {
                    str_UserListXML = "<USERCOLLECTION />";
                }

                // Users listed by USERID under the plan universe's FilterCollection/PermittedUsers
                // are appended when the collection does not already hold them.
                str_UserListXML = MergeUsers(str_PlanUniverseXML, str_UserListXML);
            }
            else if (b_BUUniverseRequried)
            {
                // BUGroupsForPlan fills both the business unit's group list and its directly
                // listed users through ref parameters. Its status is replaced if the hierarchy
                // lookup below runs.
                str_ReturnStatus = BUGroupsForPlan(str_BusinessUnitID, b_BUUniverseRequried, ref str_MergeInputXML_ForGroup, ref str_UserListXML_BU);

                if (b_BudgetManagerGroupSelection)
                {
                    str_GroupListXML1 = GenerateGroupList(str_BudgetManagerGroupXML);
                    str_MergeInputXML_ForGroup = MergeGroups(str_MergeInputXML_ForGroup, str_GroupListXML1);
                }

                if (str_MergeInputXML_ForGroup.Contains("GROUPID"))
                    str_ReturnStatus = objUserFacade.GetAllUsersFromGroupHierarchyByGroupID(str_MergeInputXML_ForGroup, false, ref str_UserListXML);

                if (string.IsNullOrEmpty(str_UserListXML))
                {
                    str_UserListXML = "<USERCOLLECTION />";
                }

                // The business unit's user list takes the place the plan-universe XML has in the
                // first branch, so it must also be rooted at FilterCollection.
                str_UserListXML = MergeUsers(str_UserListXML_BU, str_UserListXML);
            }
            else if (b_PermittedGroupRequired)
            {
                // Unlike the two universe branches, this branch expands groups only. No directly
                // listed users are merged in.
                str_MergeInputXML_ForGroup = GenerateGroupList(str_PermittedGroupXML);

                if (b_BudgetManagerGroupSelection)
                {
                    str_GroupListXML1 = GenerateGroupList(str_BudgetManagerGroupXML);
                    str_MergeInputXML_ForGroup = MergeGroups(str_MergeInputXML_ForGroup, str_GroupListXML1);
                }

                if (str_MergeInputXML_ForGroup.Contains("GROUPID"))
                    str_ReturnStatus = objUserFacade.GetAllUsersFromGroupHierarchyByGroupID(str_MergeInputXML_ForGroup, false, ref str_UserListXML);

                // Without this, CreateSelectedUsers_GroupsXML would be given an empty string to
                // parse.
                if (string.IsNullOrEmpty(str_UserListXML))
                {
                    str_UserListXML = "<USERCOLLECTION />";
                }
            }
            /// If not in any of three- GetUserList
            else
            {
                // The search request comes from a per-tenant GetUserList_SearchConfiguration
                // template in place of built-in XML. Its $AL$...$AL$ tokens are replaced with the
                // session values next.
                str_InputXML = File.ReadAllText(ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "GetUserList_SearchConfiguration"));
                str_InputXML = str_InputXML.Replace("$AL$LANGUAGE$AL$", CurrentLanguage);
                str_InputXML = str_InputXML.Replace("$AL$TENANTNAME$AL$", TenantName);
                str_InputXML = str_InputXML.Replace("$AL$USERID$AL$", UserID);
                str_InputXML = str_InputXML.Replace("$AL$SESSIONID$AL$", SessionID);

                // The result arrives wrapped in a SEARCHOUTPUTXML element, which the next step
                // strips so the caller receives the inner user list.
                str_ReturnStatus = objUserFacade.GetUserList(str_InputXML, ref str_UserListXML);
                
                /// Remove extra tag - "<SEARCHOUTPUTXML>"
                str_UserListXML = ALCommon.GetInnerValue(ref str_UserListXML, "<SEARCHOUTPUTXML>", "</SEARCHOUTPUTXML>");

                // This is the only place the flag is set, and it is only ever set to true. In the
                // group branches it keeps the caller's value, and that value decides whether
                // CreateSelectedUsers_GroupsXML lists any users or groups.
                b_AllSystemUsers = true;
            }

            // In the all-users branch the group XML is still null. That works only because the
            // builder never parses its inputs when b_AllSystemUsers is true.
            str_SelectedUser_GroupXML = CreateSelectedUsers_GroupsXML(str_UserListXML, str_MergeInputXML_ForGroup, b_AllSystemUsers);
            
            return str_ReturnStatus;
        }

        /// <summary>
        /// This xml is used to if user has groups than xml will have filter group otherwise filter users. This xml will be used in userselection.xml to search user and groups 
        /// </summary>
        private string CreateSelectedUsers_GroupsXML(string str_UserListXML, string str_GroupListXML, bool b_AllSystemUsers)
        {
            XPathDocument objXPathDoc_UserList = null;
            XPathNavigator objXPathNav_UserList = null;
            XPathNodeIterator objXPathNodeIterator = null;
            XPathDocument objXPathDoc_GroupList = null;
            XPathNavigator objXPathNav_GroupList = null;
            XPathNodeIterator objItr_Groups = null;
            StringBuilder sb_FinalSelectedUserXML = null;

            // Both inputs are parsed only when specific users and groups are to be listed. An
            // unparsable user or group string throws here.
            if (!b_AllSystemUsers)
            {
                objXPathDoc_UserList = new XPathDocument(new StringReader(str_UserListXML));
                objXPathNav_UserList = objXPathDoc_UserList.CreateNavigator();

                objXPathDoc_GroupList = new XPathDocument(new StringReader(str_GroupListXML));
                objXPathNav_GroupList = objXPathDoc_GroupList.CreateNavigator();
            }

            // The builder always emits the full UserSelectionXML/FilterCollection skeleton. For
            // example, users U1 and U2 with group G1 give PermittedUsers holding two Users/USERID
            // entries and a RestrictedGroupList holding one GROUPID. When all system users are
            // allowed, both containers are emitted empty.
            sb_FinalSelectedUserXML = new StringBuilder(300);

            sb_FinalSelectedUserXML.Append(@"<UserSelectionXML>
                                       <FilterCollection>");

            sb_FinalSelectedUserXML.Append(@"<PermittedUsers>");
            if (!b_AllSystemUsers)
            {
                // Each USERID under USERCOLLECTION/USER becomes its own Users element. Users
                // without a USERID are skipped.
                objXPathNodeIterator = objXPathNav_UserList.Select("USERCOLLECTION/USER/USERID");
                foreach (XPathNavigator obj_CurrentNavigatorTemp in objXPathNodeIterator)
                {
                    sb_FinalSelectedUserXML.AppendFormat(@"<Users><USERID>{0}</USERID></Users>", obj_CurrentNavigatorTemp.Value);
                }
            }
            sb_FinalSelectedUserXML.Append(@"</PermittedUsers>");
            // The restricted group list is always marked IncludeSubGroups='FALSE'. Sub-groups were
            // already expanded into users by the hierarchy lookup in GetUserList.
            sb_FinalSelectedUserXML.Append("<RestrictedGroupList IncludeSubGroups='FALSE'>");
            if (!b_AllSystemUsers)
            {
                // Reads GROUPLIST/GROUPID, the same shape MergeGroups produces, so a group source
                // with a different root yields no groups.
                objItr_Groups = objXPathNav_GroupList.Select("GROUPLIST/GROUPID");
                foreach (XPathNavigator obj_CurrentGroupNavigator in objItr_Groups)
                {
                    sb_FinalSelectedUserXML.AppendFormat("<GROUPID>{0}</GROUPID>", obj_CurrentGroupNavigator.Value);
                }
            }
            sb_FinalSelectedUserXML.Append("</RestrictedGroupList>");
            sb_FinalSelectedUserXML.Append(@"</FilterCollection>
                                        </UserSelectionXML>");

            return sb_FinalSelectedUserXML.ToString();
        }

        /// <summary>
        /// Appends to the first GROUPLIST each GROUPID from the second list whose value is not
        /// found in the first list's text, and returns the combined XML. For example, a first list
        /// with 12 and a second with 12 and 34 gives a list with 12 and 34.
        /// </summary>
        private string MergeGroups(string str_GroupList, string str_GroupList1)
        {
            XmlDocument objXmlDocument = null;
            XPathDocument objXPathDocument = null;
            XPathNavigator objXPathNavigator = null;
            XPathNodeIterator objXPathNodeIterator = null;

            objXmlDocument = new XmlDocument();
            // Only the first list is loaded as an editable document. The second is read-only, so
            // an XPathDocument is enough.
            objXmlDocument.LoadXml(str_GroupList);

            objXPathDocument = new XPathDocument(new StringReader(str_GroupList1));
            objXPathNavigator = objXPathDocument.CreateNavigator();

            objXPathNodeIterator = objXPathNavigator.Select("GROUPLIST/GROUPID");
            foreach (XPathNavigator objXPathNavigatorTemp_Local in objXPathNodeIterator)
            {
                // The check is a text search of the original first-list string, not of the growing
                // document. An ID repeated within the second list is therefore appended each time
                // it appears.
                if (!str_GroupList.Contains(objXPathNavigatorTemp_Local.InnerXml))
                {
                    // OuterXml carries the whole GROUPID element, including its tags. Setting
                    // InnerXml re-parses the group list on every append.
                    objXmlDocument.SelectSingleNode("GROUPLIST").InnerXml += objXPathNavigatorTemp_Local.OuterXml;
                }
            }

            // Returning the document's InnerXml yields the merged GROUPLIST markup as a string for
            // the next lookup and for CreateSelectedUsers_GroupsXML.
            return objXmlDocument.InnerXml;
        }

        /// <summary>
        /// Copies the users listed in a FilterCollection document into a USERCOLLECTION document,
        /// skipping users already present. The user list must have USERCOLLECTION as its root,
        /// which is why GetUserList substitutes an empty collection beforehand.
        /// </summary>
        private string MergeUsers(string str_PlanUniverseXML, string str_UserListXML)
        {
            XPathDocument objXpathDocument = null;
            XPathNavigator objXpathNavigator = null;
            XPathNavigator objXpathNavigatorTemp = null;
            XPathNodeIterator objXpathNodeIterator = null;
            XmlDocument objXmlDocument = null;
            bool bFlag = false;

            objXpathDocument = new XPathDocument(new StringReader(str_PlanUniverseXML));
            objXpathNavigator = objXpathDocument.CreateNavigator();

            objXmlDocument = new XmlDocument();
            objXmlDocument.LoadXml(str_UserListXML);

            // Entries are read from FilterCollection/PermittedUsers/Users, the same layout that
            // CreateSelectedUsers_GroupsXML writes.
            objXpathNodeIterator = objXpathNavigator.Select("FilterCollection/PermittedUsers/Users");
            foreach (XPathNavigator objXpathNavigatorTemp_Local in objXpathNodeIterator)
            {
                objXpathNavigatorTemp = objXpathNavigatorTemp_Local.SelectSingleNode("USERID");
                if (objXpathNavigatorTemp != null)
                {
                    // Presence is judged by searching the original user-list string for the USERID
                    // text, so users added during this loop are not seen by later checks.
                    bFlag = str_UserListXML.Contains(objXpathNavigatorTemp.Value);
                    if (!bFlag)
                    {
                        // The Users element's children become the children of a new USER element.
                        // For example, a Users entry with USERID 7 added to "<USERCOLLECTION />"
                        // gives a collection with one USER holding USERID 7.
                        XmlNode node = objXmlDocument.SelectSingleNode("USERCOLLECTION");
                        node.InnerXml = node.InnerXml + "<USER>" + objXpathNavigatorTemp_Local.InnerXml + "</USER>";
                    }
                }
            }
            // Returns the merged USERCOLLECTION markup, which replaces the caller's user list in
            // GetUserList.
            return objXmlDocument.InnerXml;
        }
    }
}
