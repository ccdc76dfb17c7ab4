/*
 * Builds the XML requests used when users are cloned into, replaced in or removed from a strategic
 * plan, passes them to the planner web service, and reads the XML that comes back. Search requests
 * are made either inline with StringBuilder formatting or by loading a configuration template
 * resolved from TenantName and SolutionName and replacing its $AL$...$AL$ tokens with user
 * filters, the plan ID and the session values CurrentLanguage, TenantName, UserID and SessionID.
 * FetchUserRolesOfUserOnPlan, CloneUser and ReplaceUser each forward a search XML string to the
 * planner service proxy after setting its timeout, and return its result string.
 * CheckUserRolesDefinedForPlanHierachy tests a role XML for any plan or marketing activity role
 * element, and ApplyXSLT turns XML into other markup through a compiled stylesheet.
 */
using Welbeza.Solutions.Facade.CommonFacade;
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Xml;
using Welbeza.WebServices;
using System.Text;
using System.Linq;
using System.IO;
using System.Xml.XPath;
using System.Xml.Xsl;
using Welbeza.Solutions.Facade.StrategicPlannerFacade;
using Welbeza.WebServices.ALStrategicPlannerWS;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        #region GenerateSearchXMLForUser
        /// <summary>
        /// Returns a fixed USER entity search whose only variable parts are the four session
        /// attributes. It carries two STATUS filters, ACTIVE as filter 1 and LOCKED as filter 2,
        /// and asks for first name, last name, login name, middle initial, e-mail and status.
        /// Nothing is read from the caller, so each call with the same session gives the same text.
        /// </summary>
        private string GenerateSearchXMLForUser()
        {
            StringBuilder objBuilder = null;

            objBuilder = new StringBuilder(100);
            // AppendFormat fills the {0}-{3} slots with the properties' text as is; a null
            // property yields an empty attribute value. The verbatim literal keeps its line breaks
            // and tabs, so the returned string is multi-line with the source indentation inside
            // it.
            objBuilder.AppendFormat(@"<INPUTXML>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                            <SEARCHCOLLECTION>
                                                <SEARCH>
                                                    <TARGETOBJECT>USER</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <SEARCHSTRING/>
		                                            <SEARCHALLFACETS>false</SEARCHALLFACETS>
                                                    <FILTERLIST>			                                            
                                                        <FILTER>
	                                                        <FILTERID>1</FILTERID>
	                                                        <FIELDNAME>STATUS</FIELDNAME>
	                                                        <OPERATOR>EQUALTO</OPERATOR>
	                                                        <FIELDVALUE>ACTIVE</FIELDVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                        <FILTER>
	                                                        <FILTERID>2</FILTERID>
	                                                        <FIELDNAME>STATUS</FIELDNAME>
	                                                        <OPERATOR>EQUALTO</OPERATOR>
	                                                        <FIELDVALUE>LOCKED</FIELDVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <FIELDCOLLECTION>
                                                        <TARGETENTITYFIELDS>
                                                            <FIELD>FIRSTNAME</FIELD>
                                                            <FIELD>LASTNAME</FIELD>
                                                            <FIELD>LOGINNAME</FIELD>
                                                            <FIELD>MIDDLEINITIAL</FIELD>
                                                            <FIELD>EMAILID</FIELD>
                                                            <FIELD>STATUS</FIELD>
                                                        </TARGETENTITYFIELDS>
                                                    </FIELDCOLLECTION>
                                                </SEARCH>
                                            </SEARCHCOLLECTION>
                                        </INPUTXML>", CurrentLanguage, TenantName, UserID, SessionID);

            // The result is the whole INPUTXML document as one string, ready to be sent as a
            // search request.
            return objBuilder.ToString();
        }
        #endregion
        #region Generate Group List Node

        /// <summary>
        /// This method used to Generate Group List Node from Search criteria.
        /// </summary>
        private string GenerateGroupList(string str_XML)
        {
            StringBuilder objBuilder = null;
            XPathDocument objDoc = null;
            XPathNavigator objNavigator = null;
            XPathNodeIterator objIterator = null;

            objBuilder = new StringBuilder(100);
            // The input must be well-formed XML or XPathDocument throws. The select path below
            // starts at the document root, so the root element has to be FilterCollection and only
            // GROUPID elements directly under its RestrictedGroupList are picked up.
            objDoc = new XPathDocument(new StringReader(str_XML));
            objNavigator = objDoc.CreateNavigator();

            // The wrapper is opened before the lookup and closed after it, so the result is always
            // a GROUPLIST element even when nothing matches: an input with no GROUPID gives
            // <GROUPLIST></GROUPLIST>.
            objBuilder.Append("<GROUPLIST>");
            if (objNavigator != null)
            {
                objIterator = objNavigator.Select("FilterCollection/RestrictedGroupList/GROUPID");
                foreach (XPathNavigator objXPathNavigator in objIterator)
                {
                    // InnerXml copies each GROUPID's content with any markup or entities kept. For
                    // example, GROUPID values 10 and 20 give
                    // <GROUPLIST><GROUPID>10</GROUPID><GROUPID>20</GROUPID></GROUPLIST>, in
                    // document order.
                    objBuilder.AppendFormat("<GROUPID>{0}</GROUPID>", objXPathNavigator.InnerXml);
                }
            }

            objBuilder.Append("</GROUPLIST>");

            return objBuilder.ToString();
        }

        #endregion

        #region GetSearchXMLForCloneReplaceUser
        /// <summary>
        /// This methos is used to prepare search criteria.
        /// </summary>
        public string GetSearchXMLForCloneReplaceUser(string str_OldUserID, string str_NewUserID, string str_PlanID, string str_BMSelectionType, string str_OperationType)
        {
            StringBuilder objBuilderUserFilters = null;
            string str_SearchXML = null;
            // iC numbers the filters so IDs stay consecutive from 1: with both IDs given the old
            // user gets filter 1 and the new user filter 2; with only the new user ID given it
            // gets filter 1.
            int iC = 1;

            objBuilderUserFilters = new StringBuilder(50);

            // A null or empty user ID adds no FILTER, so with both missing the list is just an
            // empty <FILTERLIST></FILTERLIST> pair.
            objBuilderUserFilters.Append("<FILTERLIST>");
            if (!string.IsNullOrEmpty(str_OldUserID))
            {
                // Both filters compare the same USERID expression with EQUALTO, one per supplied
                // ID, and the ID text is placed into EXPRESSIONVALUE as it stands.
                objBuilderUserFilters.AppendFormat(@"<FILTER>
				                            <FILTERID>{0}</FILTERID>
				                            <EXPRESSION>USERID</EXPRESSION>
				                            <OPERATOR>EQUALTO</OPERATOR>
				                            <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
				                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                            </FILTER>", iC, str_OldUserID);
                iC++;
            }

            if (!string.IsNullOrEmpty(str_NewUserID))
            {
                objBuilderUserFilters.AppendFormat(@"<FILTER>
				                            <FILTERID>{0}</FILTERID>
				                            <EXPRESSION>USERID</EXPRESSION>
				                            <OPERATOR>EQUALTO</OPERATOR>
				                            <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
				                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                            </FILTER>", iC, str_NewUserID);
            }

            objBuilderUserFilters.Append("</FILTERLIST>");

            // The operation type picks the configuration template. Equals is called on the
            // argument itself and compares ordinally and case-sensitively, so the value must be
            // non-null and exactly REPLACEUSER or CLONEUSER; any other value leaves str_SearchXML
            // null and null is returned.
            if (str_OperationType.Equals("REPLACEUSER"))
            {
                // GetConfigurationXMLPath resolves the template file from tenant, solution and a
                // configuration key; File.ReadAllText throws if that file cannot be read.
                str_SearchXML = File.ReadAllText(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, string.Empty, "GetUserRolesOfUserForPlan_ReplaceUser_SearchConfiguration"));
            }
            else if (str_OperationType.Equals("CLONEUSER"))
            {
                // For cloning, the budget manager selection type chooses between two templates:
                // exactly SINGLESELECT picks the single-select one, while null, empty or any other
                // value falls back to the multi-select one.
                if (!string.IsNullOrEmpty(str_BMSelectionType) && str_BMSelectionType.Equals("SINGLESELECT"))
                {
                    str_SearchXML = File.ReadAllText(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, string.Empty, "GetUserRolesOfUserForPlan_SingleSelectBudgetManager_SearchConfiguration"));
                }
                else
                {
                    str_SearchXML = File.ReadAllText(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, string.Empty, "GetUserRolesOfUserForPlan_MultiSelectBudgetManager_SearchConfiguration"));
                }
            }


            // An empty template file reads as an empty string, skips all substitution and is
            // returned as empty.
            if (!string.IsNullOrEmpty(str_SearchXML))
            {
                // Each Replace changes every occurrence of its token. The filter list built above
                // goes in first, then the plan ID and session values; String.Replace with a null
                // replacement removes the token, so a null plan ID leaves an empty spot instead of
                // throwing.
                str_SearchXML = str_SearchXML.Replace("$AL$USERFILTERLIST$AL$", objBuilderUserFilters.ToString());
                str_SearchXML = str_SearchXML.Replace("$AL$PLANID$AL$", str_PlanID);
                str_SearchXML = str_SearchXML.Replace("$AL$Language$AL$", CurrentLanguage);
                str_SearchXML = str_SearchXML.Replace("$AL$TenantName$AL$", TenantName);
                str_SearchXML = str_SearchXML.Replace("$AL$UserID$AL$", UserID);

                str_SearchXML = str_SearchXML.Replace("$AL$SessionID$AL$", SessionID);
            }

            return str_SearchXML;
        }
        #endregion


        #region FetchUserRolesOfUserOnPlan

        public string FetchUserRolesOfUserOnPlan(string str_SearchXML, ref string str_OutputXML)
        {
            string str_WSException = null;
            try
            {
                // The timeout is assigned on the shared proxy right before each call, in
                // milliseconds, so this call runs with it whatever value another method set
                // earlier.
                PlannerServiceObj.Timeout = 900000; // 15 mins
                // The service's return string is handed back unchanged; the role XML itself
                // arrives through the ref parameter, which the caller reads after the call
                // returns.
                str_WSException = PlannerServiceObj.FetchUserRolesOfUserOnPlan(str_SearchXML, ref str_OutputXML);
                return str_WSException;
            }
            catch (Exception excep)
            {
                // Exceptions from the proxy, such as a timeout or a SOAP fault, reach the caller;
                // nothing is logged or converted here.
                throw excep;
            }
        }

        #endregion


        #region Check User roles defined for PlanHierarchy

        /// <summary>
        /// To Check the User roles defined for PlanHierarchy
        /// </summary>
        public bool CheckUserRolesDefinedForPlanHierachy(string str_UserRolesXML)
        {
            XPathDocument objDoc = null;
            XPathNavigator objNavigator = null;
            XPathNavigator objSubNavigator = null;
            XPathNodeIterator objNodeIterator = null;
            XPathNavigator objMAnavigator = null;



            // The role XML is parsed once; a null string makes StringReader throw and an empty or
            // malformed one makes XPathDocument throw XmlException before any check runs.
            objDoc = new XPathDocument(new StringReader(str_UserRolesXML));
            objNavigator = objDoc.CreateNavigator();
            // Plan-level checks run in the order authors, readers, budget manager and stop at the
            // first element found. Only existence matters, so even an empty PLAN_AUTHORS element
            // is enough for true. The path is rooted at PLANCOLLECTION and follows only its PLAN
            // children.
            objSubNavigator = objNavigator.SelectSingleNode("PLANCOLLECTION/PLAN/PLAN_AUTHORS");
            if (objSubNavigator != null)
            {
                return true;
            }
            objSubNavigator = objNavigator.SelectSingleNode("PLANCOLLECTION/PLAN/PLAN_READERS");
            if (objSubNavigator != null)
            {
                return true;
            }
            objSubNavigator = objNavigator.SelectSingleNode("PLANCOLLECTION/PLAN/PLAN_BUDGETMANAGER");
            if (objSubNavigator != null)
            {
                return true;
            }

            // The activity search uses the descendant axis, so MARKETINGACTIVITY elements are
            // found at any depth, including under PLAN. Each is tested for a coordinator, readers,
            // budget manager and owner child, and the first activity with any of them returns
            // true.
            objNodeIterator = objNavigator.Select("//MARKETINGACTIVITY");
            foreach (XPathNavigator objXPathNavigator in objNodeIterator)
            {
                objMAnavigator = objXPathNavigator.SelectSingleNode("MARKETING_ACTIVITY_COORDINATOR");
                if (objMAnavigator != null)
                {
                    return true;
                }
                objMAnavigator = objXPathNavigator.SelectSingleNode("MARKETING_ACTIVITY_READERS");
                if (objMAnavigator != null)
                {
                    return true;
                }
                objMAnavigator = objXPathNavigator.SelectSingleNode("BUDGETMANAGER");
                if (objMAnavigator != null)
                {
                    return true;
                }
                objMAnavigator = objXPathNavigator.SelectSingleNode("MARKETING_ACTIVITY_OWNER");
                if (objMAnavigator != null)
                {
                    return true;
                }
            }


            // False means neither the plan nor any activity carried one of the seven role
            // elements; a collection with no PLAN and no MARKETINGACTIVITY also ends here.
            return false;

        }
        #endregion

        #region CloneUser
        /// <summary>
        /// This methos is used to Call Web Service method with required input parameters.
        /// </summary>
        public string CloneUser(string str_OldUserID, string str_NewUserID, string str_SearchXML, ref string str_AuditInfoCloneUser)
        {
            string str_WSException = null;
            try
            {
                // The same proxy timeout as the role lookup is set before cloning, so this call is
                // not bound by a shorter value left on the proxy.
                PlannerServiceObj.Timeout = 900000; // 15 mins
                // Old and new user IDs and the search XML are forwarded unchanged; the service
                // writes its audit text into str_AuditInfoCloneUser and its return string is
                // passed back as is.
                str_WSException = PlannerServiceObj.CloneUser(str_OldUserID, str_NewUserID, str_SearchXML, ref str_AuditInfoCloneUser);
                return str_WSException;
            }
            catch (Exception excep)
            {
                // Failures from the service call propagate to the caller without handling.
                throw excep;
            }
        }
        #endregion

        #region ReplaceUser
        /// <summary>
        /// This methos is used to Call Web Service method with required input parameters.
        /// </summary>
        public string ReplaceUser(string str_OldUserID, string str_NewUserID, string str_SearchXML, ref string str_AuditInfoReplaceUser)
        {
            string str_WSException = null;
            try
            {
                // The timeout is set again here because each service method on this helper assigns
                // it independently before its own call.
                PlannerServiceObj.Timeout = 900000; // 15 mins
                // Same contract as CloneUser: the IDs and search XML go through unchanged, audit
                // text comes back through str_AuditInfoReplaceUser, and the return string is the
                // service's.
                str_WSException = PlannerServiceObj.ReplaceUser(str_OldUserID, str_NewUserID, str_SearchXML, ref str_AuditInfoReplaceUser);
                return str_WSException;
            }
            catch (Exception excep)
            {
                // Failures from the service call propagate to the caller without handling.
                throw excep;
            }
        }
        #endregion

        #region ApplyXSLT

        /// <summary>
        /// This method is used to apply XSLT no XML.
        /// </summary>
        public string ApplyXSLT(string str_XML, string str_XSLTPath)
        {
            StringBuilder objBuilder = null;
            XslCompiledTransform objCompiledTransform = null;
            XPathDocument objDoc = null;
            XPathNavigator objNavigator = null;
            XmlWriter objWriter = null;

            // ALCommon supplies the compiled transform for the stylesheet path. str_XML must be
            // well-formed or XPathDocument throws before the transform runs.
            objCompiledTransform = ALCommon.GetXslCompiledTransformObject(str_XSLTPath);
            objDoc = new XPathDocument(new StringReader(str_XML));
            objNavigator = objDoc.CreateNavigator();
            //fetch xhtml document as per stylesheet object sent
            objBuilder = new StringBuilder(100);
            // The writer appends straight into objBuilder, so after Transform the builder's text
            // is the transformed output that is returned.
            objWriter = XmlWriter.Create(objBuilder);
            //transformed here
            objCompiledTransform.Transform(objNavigator, objWriter);
            return objBuilder.ToString();
        }
        /// <summary>
        /// Follows the same steps as the overload above, but passes the XsltArgumentList into the
        /// transform so the stylesheet receives its parameters and extension objects.
        /// </summary>
        public string ApplyXSLT(string str_XML, string str_XSLTPath, XsltArgumentList XsltArgumentListObj)
        {
            StringBuilder objBuilder = null;
            XslCompiledTransform objCompiledTransform = null;
            XPathDocument objDoc = null;
            XPathNavigator objNavigator = null;
            XmlWriter objWriter = null;


            objCompiledTransform = ALCommon.GetXslCompiledTransformObject(str_XSLTPath);
            objDoc = new XPathDocument(new StringReader(str_XML));
            objNavigator = objDoc.CreateNavigator();
            //fetch xhtml document as per stylesheet object sent
            objBuilder = new StringBuilder(100);
            objWriter = XmlWriter.Create(objBuilder);
            //transformed here
            objCompiledTransform.Transform(objNavigator, XsltArgumentListObj, objWriter);
            return objBuilder.ToString();
        }
        #endregion

        #region  CreateSearchXMLForDeleteUsers_ForPlan

        /// <summary>
        /// Builds the user-removal search for one plan from the
        /// GetUser_ForDelete_ForPlan_SearchConfiguration template. The operation name decides which
        /// relationships are queried: each case wraps the same USERID filters into plan-side
        /// RELATIONSHIP blocks for $AL$PLANRELATIONS$AL$ and activity-side blocks for
        /// $AL$MARELATIONS$AL$, and afterwards the plan ID and session tokens are filled in
        /// whatever the operation.
        /// </summary>
        public string CreateSearchXMLForDeleteUsers_ForPlan(string str_UserList, string str_OperationName, string str_PlanID)
        {
            string str_GetUser_ForDelete_ForAM_SearchXMLPath = null;
            string str_UserID = null;
            StringBuilder objBuilderPlanRelation = null;
            StringBuilder objBuilderMARelation = null;
            StringBuilder objBuilderMAFilters = null;
            StringBuilder objBuilderAMMDFilters = null;
            StringBuilder objBuilderFilters = null;
            StringBuilder objBuilderMAAuthorsFilters = null;
            StringBuilder objBuilderMAReadersFilters = null;
            StringBuilder objBuilderMAMDFilters = null;
            StringBuilder objBuilderMAOwnerFilters = null;
            // i numbers the FILTER elements across users. Only one switch case runs per call, so
            // numbering starts at 1, and every relationship in that case reuses the same 1..n
            // sequence.
            int i = 1;
            string str_SearchXML = null;

            XPathDocument objDoc = null;
            XPathNavigator objNavigator = null;
            XPathNodeIterator objNodeIterator = null;

            // The user list is read as a USER root with USERID children; for example
            // <USER><USERID>5</USERID><USERID>9</USERID></USER> gives two filters with IDs 1 and 2
            // and values 5 and 9. The iterator is created only here, and the switch runs under the
            // same non-empty condition, so it is set whenever a case reads it.
            if (!string.IsNullOrEmpty(str_UserList))
            {
                objDoc = new XPathDocument(new StringReader(str_UserList));
                objNavigator = objDoc.CreateNavigator();
                objNodeIterator = objNavigator.Select("USER/USERID");
            }
            str_GetUser_ForDelete_ForAM_SearchXMLPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, string.Empty, "GetUser_ForDelete_ForPlan_SearchConfiguration");
            if (File.Exists(str_GetUser_ForDelete_ForAM_SearchXMLPath))
            {
                str_SearchXML = File.ReadAllText(str_GetUser_ForDelete_ForAM_SearchXMLPath);
            }

            // Relationship tokens are replaced only when a template, an operation and a user list
            // are all present. Otherwise, and for an unknown operation through the default branch,
            // $AL$PLANRELATIONS$AL$ and $AL$MARELATIONS$AL$ stay in the text and only the common
            // tokens below change.
            if (!string.IsNullOrEmpty(str_SearchXML) && !string.IsNullOrEmpty(str_OperationName) && !string.IsNullOrEmpty(str_UserList))
            {
                switch (str_OperationName)
                {

                    case "DELETE_PLAN_AUTHOR":
                        // Each block is opened with its SELECTLIST and an open FILTERLIST, later
                        // filled with the shared filters and then closed, so every opening append
                        // must stay paired with its closing append.
                        objBuilderPlanRelation = new StringBuilder();
                        objBuilderPlanRelation.Append(@"<RELATIONSHIP NAME='PLAN_AUTHORS'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
			                                                <FILTERLIST>");

                        objBuilderMARelation = new StringBuilder();
                        // DELETE_PLAN_AUTHOR pairs the plan relationship with MARKETING_ACTIVITY_COORDINATOR
                        // on the activity side, DELETE_PLAN_READER with MARKETING_ACTIVITY_READERS.
                        objBuilderMARelation.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_COORDINATOR'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");
                        objBuilderFilters = new StringBuilder(100);
                        // The iterator is enumerated once per call; each USERID's inner text
                        // becomes one FILTER with the next number from i.
                        foreach (XPathNavigator objXPathNavigator in objNodeIterator)
                        {
                            str_UserID = objXPathNavigator.InnerXml;
                            objBuilderFilters.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i, str_UserID);
                            i++;
                        }


                        // The same filter text goes into both blocks, so the plan and activity
                        // relationships match exactly the same set of user IDs.
                        objBuilderPlanRelation.Append(objBuilderFilters.ToString());
                        objBuilderMARelation.Append(objBuilderFilters.ToString());

                        objBuilderPlanRelation.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        objBuilderMARelation.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");

                        str_SearchXML = str_SearchXML.Replace("$AL$PLANRELATIONS$AL$", objBuilderPlanRelation.ToString());
                        str_SearchXML = str_SearchXML.Replace("$AL$MARELATIONS$AL$", objBuilderMARelation.ToString());
                        break;

                    case "DELETE_PLAN_READER":
                        objBuilderPlanRelation = new StringBuilder(100);
                        // Built the same way as the author case, with PLAN_READERS on the plan
                        // side; only the relationship names differ.
                        objBuilderPlanRelation.Append(@"<RELATIONSHIP NAME='PLAN_READERS'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
			                                                <FILTERLIST>");

                        objBuilderMARelation = new StringBuilder(100);
                        objBuilderMARelation.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_READERS'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");
                        objBuilderFilters = new StringBuilder(100);
                        foreach (XPathNavigator objXPathNavigator in objNodeIterator)
                        {
                            str_UserID = objXPathNavigator.InnerXml;
                            objBuilderFilters.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i, str_UserID);
                            i++;
                        }

                        objBuilderPlanRelation.Append(objBuilderFilters.ToString());
                        objBuilderMARelation.Append(objBuilderFilters.ToString());

                        objBuilderPlanRelation.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        objBuilderMARelation.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");

                        str_SearchXML = str_SearchXML.Replace("$AL$PLANRELATIONS$AL$", objBuilderPlanRelation.ToString());
                        str_SearchXML = str_SearchXML.Replace("$AL$MARELATIONS$AL$", objBuilderMARelation.ToString());

                        break;

                    case "DELETE_PLAN_BUDGETMANAGER":

                        objBuilderPlanRelation = new StringBuilder();
                        // Budget manager removal pairs PLAN_BUDGETMANAGER on the plan side with
                        // BUDGETMANAGER on the activity side; objBuilderMAMDFilters holds the
                        // activity-side block in this case.
                        objBuilderPlanRelation.Append(@"<RELATIONSHIP NAME='PLAN_BUDGETMANAGER'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
			                                                <FILTERLIST>");
                        objBuilderMAMDFilters = new StringBuilder();
                        objBuilderMAMDFilters.Append(@"<RELATIONSHIP NAME='BUDGETMANAGER'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");
                        objBuilderFilters = new StringBuilder(100);
                        foreach (XPathNavigator objXPathNavigator in objNodeIterator)
                        {
                            str_UserID = objXPathNavigator.InnerXml;
                            objBuilderFilters.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i, str_UserID);
                            i++;
                        }
                        objBuilderPlanRelation.Append(objBuilderFilters.ToString());
                        objBuilderMAMDFilters.Append(objBuilderFilters.ToString());

                        objBuilderPlanRelation.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        objBuilderMAMDFilters.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");

                        str_SearchXML = str_SearchXML.Replace("$AL$PLANRELATIONS$AL$", objBuilderPlanRelation.ToString());
                        str_SearchXML = str_SearchXML.Replace("$AL$MARELATIONS$AL$", objBuilderMAMDFilters.ToString());
                        break;

                    case "DELETE_PLAN_UNIVERSEUSER":
                        objBuilderPlanRelation = new StringBuilder();
                        // Universe user removal covers every relationship: four plan-side blocks
                        // for universe user, authors, readers and budget manager, and four
                        // activity-side blocks for readers, coordinator, owner and budget manager,
                        // all sharing one filter list.
                        objBuilderPlanRelation.Append(@"<RELATIONSHIP NAME='PLAN_PLANUNIVERSE_USER'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
			                                                <FILTERLIST>");

                        objBuilderMAAuthorsFilters = new StringBuilder(100);
                        objBuilderMAAuthorsFilters.Append(@"<RELATIONSHIP NAME='PLAN_AUTHORS'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");

                        objBuilderMAReadersFilters = new StringBuilder(100);
                        objBuilderMAReadersFilters.Append(@"<RELATIONSHIP NAME='PLAN_READERS'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");

                        objBuilderMAMDFilters = new StringBuilder(100);
                        objBuilderMAMDFilters.Append(@"<RELATIONSHIP NAME='PLAN_BUDGETMANAGER'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");

                        objBuilderMARelation = new StringBuilder(100);
                        objBuilderMARelation.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_COORDINATOR'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");

                        objBuilderMAOwnerFilters = new StringBuilder(100);
                        objBuilderMAOwnerFilters.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_OWNER'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");

                        objBuilderMAFilters = new StringBuilder(100);
                        objBuilderMAFilters.Append(@"<RELATIONSHIP NAME='MARKETING_ACTIVITY_READERS'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");

                        objBuilderAMMDFilters = new StringBuilder();
                        objBuilderAMMDFilters.Append(@"<RELATIONSHIP NAME='BUDGETMANAGER'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <FILTERLIST>");

                        objBuilderFilters = new StringBuilder(100);
                        foreach (XPathNavigator objXPathNavigator in objNodeIterator)
                        {
                            str_UserID = objXPathNavigator.InnerXml;
                            objBuilderFilters.AppendFormat(@"<FILTER>
			                                                <FILTERID>{0}</FILTERID>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>", i, str_UserID);
                            i++;
                        }

                        // All eight blocks are filled and closed before any are joined, because
                        // each must be a complete RELATIONSHIP element before its text is appended
                        // to another builder.
                        objBuilderPlanRelation.Append(objBuilderFilters.ToString());
                        objBuilderMAAuthorsFilters.Append(objBuilderFilters.ToString());
                        objBuilderMAReadersFilters.Append(objBuilderFilters.ToString());
                        objBuilderMAMDFilters.Append(objBuilderFilters.ToString());
                        objBuilderMAFilters.Append(objBuilderFilters.ToString());
                        objBuilderMARelation.Append(objBuilderFilters.ToString());
                        objBuilderMAOwnerFilters.Append(objBuilderFilters.ToString());
                        objBuilderAMMDFilters.Append(objBuilderFilters.ToString());

                        objBuilderPlanRelation.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        objBuilderMAAuthorsFilters.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        objBuilderMAReadersFilters.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        objBuilderMAMDFilters.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        objBuilderMAFilters.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        objBuilderMARelation.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        objBuilderMAOwnerFilters.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");
                        objBuilderAMMDFilters.Append(@"</FILTERLIST>
		                                                </RELATIONSHIP>");

                        // The plan-side token receives the universe user block followed by
                        // authors, readers and budget manager. objBuilderMAFilters already holds
                        // the closed MARKETING_ACTIVITY_READERS block and then gains coordinator,
                        // owner and budget manager after it. With users 5 and 9, each of the eight
                        // blocks carries filters 1 and 2.
                        objBuilderPlanRelation.Append(objBuilderMAAuthorsFilters.ToString());
                        objBuilderPlanRelation.Append(objBuilderMAReadersFilters.ToString());
                        objBuilderPlanRelation.Append(objBuilderMAMDFilters.ToString());
                        objBuilderMAFilters.Append(objBuilderMARelation.ToString());
                        objBuilderMAFilters.Append(objBuilderMAOwnerFilters.ToString());
                        objBuilderMAFilters.Append(objBuilderAMMDFilters.ToString());

                        str_SearchXML = str_SearchXML.Replace("$AL$PLANRELATIONS$AL$", objBuilderPlanRelation.ToString());

                        str_SearchXML = str_SearchXML.Replace("$AL$MARELATIONS$AL$", objBuilderMAFilters.ToString());
                        break;
                    default:
                        break;
                }
            }

            // The common tokens are replaced after the relationship blocks on every path,
            // including the default branch; String.Replace treats a null replacement as empty, so
            // a null plan ID removes its token.
            str_SearchXML = str_SearchXML.Replace("$AL$PLANID$AL$", str_PlanID);
            str_SearchXML = str_SearchXML.Replace("$AL$Language$AL$", CurrentLanguage);
            str_SearchXML = str_SearchXML.Replace("$AL$TenantName$AL$", TenantName);
            str_SearchXML = str_SearchXML.Replace("$AL$UserID$AL$", UserID);

            str_SearchXML = str_SearchXML.Replace("$AL$SessionID$AL$", SessionID);
            return str_SearchXML;
        }

        #endregion

    }
}
