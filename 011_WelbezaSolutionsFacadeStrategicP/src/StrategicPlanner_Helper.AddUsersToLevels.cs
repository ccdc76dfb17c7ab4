/*
 * Builds per-user search XML for adding users to planner levels, sends batch role updates to the
 * planner web service proxy, and fills notification search templates with the relationship and
 * filters for newly added users. The first method walks a hashtable that maps each user id to a
 * "$AL$"-separated list of marketing activity ids. For each user it finds the USER element through
 * FindUserElement and appends a SEARCHXML child holding a MARKETINGACTIVITY search, with a
 * RELATIONSHIP block chosen by operation name. The two notification builders read a template from
 * the tenant's configuration path and replace a relations placeholder with a RELATIONSHIP block
 * that filters on the USERID nodes of the supplied user list. They then substitute the plan or
 * activity id and the session values held by the base facade. UserRolesBatchUpdates sets a timeout
 * and forwards the plan, level, operation, search and audit arguments to the service.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.XPath;

using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALStrategicPlannerWS;


namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        #region "Non BaseFacade Methods"

        /// <summary>
        /// This method modifies an xml document with userids and marketing activity ids.  Each user will be associated to all the marketing activity id's,
        /// this will allow the search model operate a "update many to update many" search
        /// An example of the incoming xml struture:
        /// <USERCOLLECTION><USER><USERID>...</USERID></USER><USER><USERID>...</USERID></USER></USERCOLLECTION>
        /// </summary>
        /// <param name="ht_UserID_MAIDs"></param>
        /// <param name="str_User_Choice_XML"></param>
        /// <param name="str_OperationName"></param>
        /// <returns></returns>
        public string CreateUserID_MAIDs_SearchXMLForAddUsers_SelectedLevels(Hashtable ht_UserID_MAIDs, string str_User_Choice_XML, string str_OperationName, string str_BMSelectionType)
        {
            #region "Variables"
            // Holds the RELATIONSHIP block for the chosen operation. It is declared outside the
            // user loop, so it is rebuilt for each user when the operation name is recognized. For
            // any other name it stays null, and no RELATIONSHIP is written.
            StringBuilder sb_SearchPlanLevelsXML = null;
            // sb_SearchXML collects one user's complete SEARCH document and sb_FilterList holds
            // that user's activity filters. Both are recreated for every matched user, so no
            // markup carries over from one user to the next.
            StringBuilder sb_SearchXML = null,
                            sb_FilterList = null;
            // Separator array for string.Split; the token "$AL$" delimits marketing activity ids
            // inside each hashtable value.
            string[] str_MAID = {"$AL$"};
            string str_MAIDs = null;
            string[] ar_MAIDs = null;
            // Parsed from str_User_Choice_XML, edited in place by appending SEARCHXML children to
            // matched USER elements, and serialized back as the return value.
            XmlDocument xdoc_User_Choice = null;
            XmlElement xel_User = null;
            #endregion Variables - End

            xdoc_User_Choice = new XmlDocument();
            // Malformed input makes LoadXml throw before any user is processed, so the method
            // returns nothing partial.
            xdoc_User_Choice.LoadXml(str_User_Choice_XML);

            // Each key is a user id; the foreach casts every key to string, so a non-string key
            // throws InvalidCastException. Users that appear in the XML but not in the hashtable
            // are left untouched.
            foreach (string str_User in ht_UserID_MAIDs.Keys)
            {
                str_MAID = new string[] { "$AL$" };
                // The value is the "$AL$"-joined list of marketing activity ids for this user; a
                // null value throws when ToString is called on it.
                str_MAIDs = ht_UserID_MAIDs[str_User].ToString();
                // RemoveEmptyEntries drops leading, trailing and doubled separators. For example,
                // "MA1$AL$MA2$AL$" gives ["MA1", "MA2"], while "$AL$" alone gives an empty array
                // and therefore an empty FILTERLIST below.
                ar_MAIDs = str_MAIDs.Split(str_MAID, StringSplitOptions.RemoveEmptyEntries);
                // Looks up the USER element whose USERID text equals the key exactly. A key with
                // no matching element is skipped and adds nothing to the document.
                xel_User = FindUserElement(xdoc_User_Choice, str_User);

                // Only matched users get a SEARCHXML, exactly one per user per call.
                if (xel_User != null)
                {
                    #region "Build SEARCH xml"
                    // Opens the SEARCH document. TARGETENTITY is left open here and closed only
                    // after the RELATIONSHIP and FILTERLIST parts are appended, so the three
                    // appends further down must keep their order.
                    sb_SearchXML = new StringBuilder(200);
                    // Session attributes come from the facade's CurrentLanguage, TenantName,
                    // UserID and SessionID. The select list asks for each activity's id and name
                    // with the READ privilege and with AUTHORIZATIONREQUIRED set to FALSE.
                    sb_SearchXML.AppendFormat(@"<SEARCH>
	                                <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
	                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
	                                <TARGETENTITY>
		                                <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                <SELECTLIST>
			                                <EXPRESSION>
				                                <FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>
				                                <ALIAS>MARKETINGACTIVITYID</ALIAS>
			                                </EXPRESSION>
			                                <EXPRESSION>
				                                <FIELDNAME>NAME</FIELDNAME>
				                                <ALIAS>NAME</ALIAS>
			                                </EXPRESSION>
		                                </SELECTLIST>", CurrentLanguage, TenantName, UserID, SessionID);
					#endregion "Build SEARCH xml - End"

                    #region "Build FILTERLIST xml"
                    sb_FilterList = new StringBuilder(100);
                    sb_FilterList.Append("<FILTERLIST>");

                    // FILTERID is 1-based. For ids ["MA1", "MA2"] the loop writes filters 1 and 2,
                    // each an EQUALTO, case-insensitive match on MARKETINGACTIVITYID.
                    for (int i_Cnt=0; i_Cnt < ar_MAIDs.Length; i_Cnt++)
                    {
                        // SecurityElement.Escape turns characters such as < and & into entities,
                        // so an activity id cannot break the markup that InnerXml reparses later.
                        sb_FilterList.AppendFormat(@"<FILTER>
				                                <FILTERID>{0}</FILTERID>
				                                <EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
				                                <OPERATOR>EQUALTO</OPERATOR>
				                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
				                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                </FILTER>", (i_Cnt+1), SecurityElement.Escape(ar_MAIDs[i_Cnt]));
                    }

                    // The closing tag is always written, so the list is well-formed even when
                    // there are zero ids.
                    sb_FilterList.Append("</FILTERLIST>");
                    #endregion "Build FILTERLIST xml"

                    #region "Set RELATIONSHIP xml depending on operation name"
                    // With a null or empty operation name no RELATIONSHIP is built, and the search
                    // then restricts only by the activity ids.
                    if (!string.IsNullOrEmpty(str_OperationName))
                    {
                        // Names are matched exactly and case-sensitively. There is no default
                        // branch, so an unrecognized name leaves sb_SearchPlanLevelsXML null.
                        switch (str_OperationName)
                        {
                            // ADD_PLAN_AUTHOR and ADD_MA_COORDINATOR emit the same
                            // MARKETING_ACTIVITY_COORDINATOR relationship, ADD_PLAN_READER and
                            // ADD_MA_READER the same MARKETING_ACTIVITY_READERS one.
                            case "ADD_PLAN_AUTHOR":
                                sb_SearchPlanLevelsXML = new StringBuilder();
                                // The $AL$USERID$AL$ token is written literally and is not
                                // replaced anywhere in this method; it travels unchanged into the
                                // returned document.
                                sb_SearchPlanLevelsXML.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_COORDINATOR'>
			                                        <SELECTLIST>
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
                                break;
                            case "ADD_PLAN_READER":
                                sb_SearchPlanLevelsXML = new StringBuilder(100);
                                sb_SearchPlanLevelsXML.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_READERS'>
			                                        <SELECTLIST>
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
                                break;
                            case "ADD_PLAN_BUDGETMANAGER":
                                sb_SearchPlanLevelsXML = new StringBuilder(100);
                                // The selection type is upper-cased before the comparison, so
                                // "SingleSelect" or "singleselect" both pick the unfiltered form.
                                // A null, empty or any other value picks the form filtered on
                                // $AL$USERID$AL$.
                                if (!string.IsNullOrEmpty(str_BMSelectionType) && str_BMSelectionType.ToUpper().Equals("SINGLESELECT"))
                                {
                                    // Single-select form: a BUDGETMANAGER relationship that
                                    // selects USERID with no FILTERLIST, so budget managers are
                                    // not narrowed to a particular user.
                                    sb_SearchPlanLevelsXML.Append(@"<RELATIONSHIP NAME='BUDGETMANAGER'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>USERID</FIELDNAME>
						                                            <ALIAS>USERID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
		                                                </RELATIONSHIP>");
                                }
                                else
                                {
                                    // Default form: adds a USERID filter carrying the same literal
                                    // placeholder as the coordinator and reader relationships.
                                    sb_SearchPlanLevelsXML.Append(@"<RELATIONSHIP NAME='BUDGETMANAGER'>
				                                            <SELECTLIST>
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
                                break;
                            case "ADD_MA_COORDINATOR":
                                sb_SearchPlanLevelsXML = new StringBuilder();
                                sb_SearchPlanLevelsXML.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_COORDINATOR'>
			                                            <SELECTLIST>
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
                                break;
                            case "ADD_MA_READER":
                                sb_SearchPlanLevelsXML = new StringBuilder(100);
                                sb_SearchPlanLevelsXML.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_READERS'>
			                                            <SELECTLIST>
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
                                break;
                            case "ADD_MA_BUDGETMANAGER":
                                sb_SearchPlanLevelsXML = new StringBuilder(100);
                                // Same two-way choice as ADD_PLAN_BUDGETMANAGER, and it produces
                                // identical BUDGETMANAGER markup for each selection type.
                                if (!string.IsNullOrEmpty(str_BMSelectionType) && str_BMSelectionType.ToUpper().Equals("SINGLESELECT"))
                                {
                                    sb_SearchPlanLevelsXML.Append(@"<RELATIONSHIP NAME='BUDGETMANAGER'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>USERID</FIELDNAME>
						                                            <ALIAS>USERID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
		                                                </RELATIONSHIP>");
                                }
                                else
                                {
                                    sb_SearchPlanLevelsXML.Append(@"<RELATIONSHIP NAME='BUDGETMANAGER'>
				                                            <SELECTLIST>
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
                                break;
                            case "ADD_MA_MARKETINGOWNER":
                                sb_SearchPlanLevelsXML = new StringBuilder();
                                // Unlike the other operations in this switch, the owner
                                // relationship has no FILTERLIST: it selects USERID without
                                // restricting it to a user.
                                sb_SearchPlanLevelsXML.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_OWNER'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>USERID</FIELDNAME>
					                                            <ALIAS>USERID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
	                                                </RELATIONSHIP>");
                                break;
                        }
                    }
                    #endregion "Set RELATIONSHIP xml depending on Level - End"

                    #region "Append RELATIONSHIP xml; FILTERLIST xml to the SEARCH xml"
                    // RELATIONSHIP goes before FILTERLIST inside TARGETENTITY. A null builder,
                    // left by an empty or unrecognized operation, contributes an empty string.
                    sb_SearchXML.Append(sb_SearchPlanLevelsXML == null ? string.Empty : sb_SearchPlanLevelsXML.ToString());
                    sb_SearchXML.Append(sb_FilterList.ToString());
                    // Closes the TARGETENTITY and SEARCH elements opened by the first format
                    // string.
                    sb_SearchXML.Append(@"</TARGETENTITY>
                                </SEARCH>");
                    #endregion "Append RELATIONSHIP xml; FILTERLIST xml to the SEARCH xml - End"

                    #region "create USER node and append it to USERCOLLECTION node"
                    if (sb_SearchXML != null)
                    {
                        StringBuilder sb_NewUserNode = new StringBuilder(200);

                        // Wraps the search in a SEARCHXML element. A matched user then looks like
                        // <USER><USERID>u1</USERID><SEARCHXML><SEARCH>...</SEARCH></SEARCHXML></USER>.
                        sb_NewUserNode.AppendFormat("<SEARCHXML>{0}</SEARCHXML>", sb_SearchXML.ToString());
                        // Appending to InnerXml reads the element's current markup, concatenates
                        // the new text and reparses the whole. The combined text must be
                        // well-formed or XmlException is thrown, and the existing children are
                        // replaced by their reparsed copies.
                        xel_User.InnerXml += sb_NewUserNode.ToString();
                    }
                    #endregion "create USER node and append it to USERCOLLECTION node - End"
                }
            }

            // Returns the whole edited document as a string, including users that received no
            // SEARCHXML.
            return xdoc_User_Choice.InnerXml;
        }

        /// <summary>
        /// This method calls Strategic_Web_Service method and updates plans.
        /// </summary>
        /// <param name="str_UserID_Choice_MAIDs"></param>
        /// <param name="i_EntityLevel"></param>
        /// <param name="str_OperationName"></param>
        /// <param name="str_SearchXML"></param>
        /// <param name="str_AuditInfo"></param>
        /// <returns></returns>
        public string UserRolesBatchUpdates(string str_UserID_Choice_MAIDs, string str_EntityID, int i_EntityLevel, string str_OperationName, string str_SearchXML, string str_BMSelectionType, ref string str_AuditInfo, String str_GroupInfo)
        {
            string str_Results = null;

            try
            {
                // Sets the proxy's Timeout to 900000 before the batch call. If the proxy reads
                // this in milliseconds, as standard web service proxies do, that is fifteen
                // minutes.
                PlannerServiceObj.Timeout = 900000;

                // str_AuditInfo is passed by ref, so whatever the service writes into it becomes
                // visible to this method's caller. The service's string result is returned
                // unchanged.
                str_Results = PlannerServiceObj.UserRolesBatchUpdates(str_UserID_Choice_MAIDs, str_EntityID, i_EntityLevel, str_OperationName, str_SearchXML, str_BMSelectionType, ref str_AuditInfo);
                return str_Results;
            }
            catch (Exception ex)
            {
                // Any exception from the service call reaches the caller; nothing is absorbed
                // here.
                throw ex;
            }
        }

        /// <summary>
        /// This method prepares the search xml that will be used to send notification to the new users assigned to a particular plan.
        /// </summary>
        /// <returns></returns>
        public string CreateSearchXMLForAddUsers_ForSendNotification_Plan(string str_UserList, string str_OperationName, string str_PlanID)
        {
            string str_StrategicPlannerConfigFileName = null;
            string str_Value = null;
            StringBuilder sb = null;
            StringBuilder sb_Filter = null;
            // Running FILTERID counter starting at 1. Only one switch branch runs per call, so n
            // USERID nodes get the ids 1 to n.
            int i_Count = 1;
            // Template text. It stays null when the configuration file does not exist, and the
            // Replace calls further down need it to be non-null.
            string str_StrategicPlannerConfigFileContents = null;
            XPathNodeIterator xpn_ValueNodes = null;
            XPathDocument xmlPathDoc = null;
            XPathNavigator myDocNav = null;

            // With a null or empty user list no iterator is created. Neither branch below then
            // runs, and $AL$PLANRELATIONS$AL$ is left in the returned text.
            if (!string.IsNullOrEmpty(str_UserList))
            {
                // The user list is parsed into a read-only XPathDocument; malformed XML throws at
                // this point.
                xmlPathDoc = new XPathDocument(new StringReader(str_UserList));
                myDocNav = xmlPathDoc.CreateNavigator();
                // The path is relative to the document root, so the list must be rooted at UserXML
                // with USER entries under NewUsersList. USERID elements anywhere else are ignored.
                xpn_ValueNodes = myDocNav.Select("UserXML/NewUsersList/USER/USERID");
            }

            // Resolves the template file for the current tenant and solution under the name
            // GetUserDetails_ForSendNotification_Plan; the empty third argument is passed as it
            // stands.
            str_StrategicPlannerConfigFileName = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "",
                                                "GetUserDetails_ForSendNotification_Plan");
            if (File.Exists(str_StrategicPlannerConfigFileName))
            {
                str_StrategicPlannerConfigFileContents = System.IO.File.ReadAllText(str_StrategicPlannerConfigFileName);
            }

            // A parsed list with no USERID nodes removes the relations placeholder, so the
            // template is returned with no relationship block.
            if (xpn_ValueNodes != null && xpn_ValueNodes.Count == 0)
            {
                // This Replace assumes the template file was found: with no file the contents are
                // null and the call throws NullReferenceException.
                str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$PLANRELATIONS$AL$", "");
            }
            else if (!string.IsNullOrEmpty(str_StrategicPlannerConfigFileContents) && !string.IsNullOrEmpty(str_OperationName) && !string.IsNullOrEmpty(str_UserList))
            {
                // Each case wraps one FILTER per USERID node in a relationship named for the plan
                // role. An unrecognized name leaves $AL$PLANRELATIONS$AL$ in place.
                switch (str_OperationName)
                {
                    case "PLAN_AUTHOR":
                        // Relationship header with an opening FILTERLIST; the filters and closing
                        // tags are appended after the loop.
                        sb = new StringBuilder();
                        sb.Append(@"<RELATIONSHIP NAME='PLAN_AUTHORS'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
			                                                <FILTERLIST>");
                        // Filters are gathered in their own builder and joined to the header once
                        // the loop ends.
                        sb_Filter = new StringBuilder(100);
                        foreach (XPathNavigator nav in xpn_ValueNodes)
                        {
                            // InnerXml returns the content still XML-encoded. An ID stored as
                            // a&amp;b therefore goes into EXPRESSIONVALUE as a&amp;b, and the
                            // resulting markup stays valid without further escaping.
                            str_Value = nav.InnerXml;
                            // Nodes are visited in document order. For USERIDs u1 and u2 this
                            // writes FILTERID 1 with value u1 and FILTERID 2 with value u2, each
                            // an EQUALTO match on USERID.
                            sb_Filter.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i_Count, str_Value);
                            i_Count++;
                        }
                        // The filters go inside the FILTERLIST opened in the header, after which
                        // FILTERLIST and RELATIONSHIP are closed.
                        sb.Append(sb_Filter.ToString());
                        sb.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        // string.Replace swaps every occurrence of the placeholder for the
                        // finished block, so the template may use it more than once.
                        str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$PLANRELATIONS$AL$", sb.ToString());
                        break;
                    // Differs from PLAN_AUTHOR only in the relationship name, PLAN_READERS.
                    case "PLAN_READER":
                        sb = new StringBuilder(100);
                        sb.Append(@"<RELATIONSHIP NAME='PLAN_READERS'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
			                                                <FILTERLIST>");
                        sb_Filter = new StringBuilder(100);
                        foreach (XPathNavigator nav in xpn_ValueNodes)
                        {
                            str_Value = nav.InnerXml;
                            sb_Filter.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i_Count, str_Value);
                            i_Count++;
                        }
                        sb.Append(sb_Filter.ToString());
                        sb.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$PLANRELATIONS$AL$", sb.ToString());
                        break;
                    // Uses the PLAN_BUDGETMANAGER relationship with the same per-user filters;
                    // there is no single-select variant here, unlike in the add-users builder.
                    case "PLAN_BUDGETMANAGER":
                        sb = new StringBuilder();
                        sb.Append(@"<RELATIONSHIP NAME='PLAN_BUDGETMANAGER'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
			                                                <FILTERLIST>");
                        sb_Filter = new StringBuilder(100);
                        foreach (XPathNavigator nav in xpn_ValueNodes)
                        {
                            str_Value = nav.InnerXml;
                            sb_Filter.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i_Count, str_Value);
                            i_Count++;
                        }
                        sb.Append(sb_Filter.ToString());
                        sb.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$PLANRELATIONS$AL$", sb.ToString());
                        break;
                }
            }

            // Only the plan id is escaped with SecurityElement.Escape; the session values below
            // are inserted as they are. string.Replace is ordinal, so each token must match the
            // template's spelling and case exactly: $AL$UserID$AL$ does not match $AL$USERID$AL$.
            str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$PLANID$AL$", SecurityElement.Escape(str_PlanID));
            str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$Language$AL$", CurrentLanguage);
            str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$TenantName$AL$", TenantName);
            str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$UserID$AL$", UserID);
            str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$SessionID$AL$", SessionID);
            // Returns the filled template. Any other placeholder in the template, and the
            // relations token when it was not replaced above, stays in the text.
            return str_StrategicPlannerConfigFileContents;
        }

        /// <summary>
        /// This method prepares the search xml that will be used to send notification to the new users assigned to a particular activity.
        /// </summary>
        /// <returns></returns>
        public string CreateSearchXMLForAddUsers_ForSendNotification_Activity(string str_UserList, string str_OperationName, string str_MarketingActivityID)
        {
            string str_StrategicPlannerConfigFileName = null;
            string str_Value = null;
            StringBuilder sb = null;
            StringBuilder sb_Filter = null;
            int i_Count = 1;
            string str_StrategicPlannerConfigFileContents = null;
            XPathNodeIterator xpn_ValueNodes = null;
            XPathDocument xmlPathDoc = null;
            XPathNavigator myDocNav = null;

            // Same flow as the plan builder but with $AL$MARELATIONS$AL$ as the relations
            // placeholder. An empty user list leaves that placeholder in the output.
            if (!string.IsNullOrEmpty(str_UserList))
            {
                xmlPathDoc = new XPathDocument(new StringReader(str_UserList));
                myDocNav = xmlPathDoc.CreateNavigator();
                xpn_ValueNodes = myDocNav.Select("UserXML/NewUsersList/USER/USERID");
            }
            
            // The template is looked up for the current tenant and solution under
            // GetUserDetails_MarketingActivity_ForSendNotification_Activity.
            str_StrategicPlannerConfigFileName = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "",
                                                "GetUserDetails_MarketingActivity_ForSendNotification_Activity");
            if (File.Exists(str_StrategicPlannerConfigFileName))
            {
                str_StrategicPlannerConfigFileContents = System.IO.File.ReadAllText(str_StrategicPlannerConfigFileName);
            }

            // As in the plan builder, a parsed list with no USERID nodes clears the relations
            // placeholder. This Replace, and the ones at the end, need the template file to have
            // been read.
            if (xpn_ValueNodes != null && xpn_ValueNodes.Count == 0)
            {
                str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$MARELATIONS$AL$", "");
            }
            else if (!string.IsNullOrEmpty(str_StrategicPlannerConfigFileContents) && !string.IsNullOrEmpty(str_OperationName) && !string.IsNullOrEmpty(str_UserList))
            {
                // Activity role names map to relationships as follows: MA_COORDINATOR to
                // MARKETING_ACTIVITY_COORDINATOR, MA_READER to MARKETING_ACTIVITY_READERS,
                // MA_BUDGETMANAGER to BUDGETMANAGER, and MA_MARKETINGOWNER to
                // MARKETING_ACTIVITY_OWNER.
                switch (str_OperationName)
                {
                    case "MA_COORDINATOR":
                        sb = new StringBuilder();
                        sb.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_COORDINATOR'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");
                        sb_Filter = new StringBuilder(100);
                        foreach (XPathNavigator nav in xpn_ValueNodes)
                        {
                            str_Value = nav.InnerXml;
                            sb_Filter.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i_Count, str_Value);
                            // FILTERID keeps counting across nodes, so three user ids yield
                            // filters 1, 2 and 3.
                            i_Count++;
                        }
                        sb.Append(sb_Filter.ToString());
                        sb.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$MARELATIONS$AL$", sb.ToString());
                        break;
                    case "MA_READER":
                        sb = new StringBuilder(100);
                        sb.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_READERS'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");
                        sb_Filter = new StringBuilder(100);
                        foreach (XPathNavigator nav in xpn_ValueNodes)
                        {
                            str_Value = nav.InnerXml;
                            sb_Filter.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i_Count, str_Value);
                            i_Count++;
                        }
                        sb.Append(sb_Filter.ToString());
                        sb.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$MARELATIONS$AL$", sb.ToString());
                        break;
                    // No selection-type switch here: the budget manager relationship always
                    // carries the USERID filters.
                    case "MA_BUDGETMANAGER":
                        sb = new StringBuilder();
                        sb.Append(@"<RELATIONSHIP NAME='BUDGETMANAGER'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");
                        sb_Filter = new StringBuilder(100);
                        foreach (XPathNavigator nav in xpn_ValueNodes)
                        {
                            str_Value = nav.InnerXml;
                            sb_Filter.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i_Count, str_Value);
                            i_Count++;
                        }
                        sb.Append(sb_Filter.ToString());
                        sb.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$MARELATIONS$AL$", sb.ToString());
                        break;
                    case "MA_MARKETINGOWNER":
                        sb = new StringBuilder();
                        // Here the owner relationship carries a USERID FILTERLIST.
                        // ADD_MA_MARKETINGOWNER in the add-users builder instead selects owners
                        // without any filter.
                        sb.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_OWNER'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");
                        sb_Filter = new StringBuilder(100);
                        foreach (XPathNavigator nav in xpn_ValueNodes)
                        {
                            str_Value = nav.InnerXml;
                            sb_Filter.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i_Count, str_Value);
                            i_Count++;
                        }
                        sb.Append(sb_Filter.ToString());
                        sb.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$MARELATIONS$AL$", sb.ToString());
                        break;
                }
            }

            // The activity id is escaped before insertion; the session substitutions that follow
            // are the same as in the plan builder.
            str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$MARKETINGACTIVITYID$AL$", SecurityElement.Escape(str_MarketingActivityID));
            str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$Language$AL$", CurrentLanguage);
            str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$TenantName$AL$", TenantName);
            str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$UserID$AL$", UserID);
            str_StrategicPlannerConfigFileContents = str_StrategicPlannerConfigFileContents.Replace("$AL$SessionID$AL$", SessionID);
            // Returns the filled activity template, with the same rule for placeholders left
            // unreplaced as the plan builder.
            return str_StrategicPlannerConfigFileContents;
        }

        private static XmlElement FindUserElement(XmlDocument xdoc_User_Choice, string str_User)
        {
            // The path is relative to the document node, so only USER elements directly under a
            // root USERCOLLECTION element are searched.
            foreach (XmlNode xn_User in xdoc_User_Choice.SelectNodes("USERCOLLECTION/USER"))
            {
                // A USER element may hold several USERID children; a match on any one of them
                // selects that USER.
                foreach (XmlNode xn_UserID in xn_User.SelectNodes("USERID"))
                {
                    // InnerText is compared exactly and case-sensitively, with any surrounding
                    // whitespace counted.
                    if (xn_UserID.InnerText == str_User)
                    {
                        // Returns the first match in document order, so when two USER elements
                        // share an id only the first receives the SEARCHXML.
                        return xn_User as XmlElement;
                    }
                }
            }
            // Null tells the caller to skip this user.
            return null;
        }
        #endregion
    }
}
