/*
 * Builds and reads XML for strategic planner tasks. These are a notification fragment for users
 * losing plan access through disassociated groups, tenant-locale date formatting, a yes/no
 * estimate setting, a user lookup by id, renumbering of sorted list rows, and merging
 * search-output values into an XML file on disk. Most methods build request XML with the session
 * values TenantName, CurrentLanguage, UserID and SessionID, pass it to SearchConfiguration and
 * read the reply with XPath. UpdateNodes_OfTempXML_Using_OutputXml calls the private UpdateNodes
 * for fields present in the output but missing from the file.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text.RegularExpressions;
using FluorineFx;
using System.Collections.Generic;

using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.CustomControls.HelperClasses;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {

        /// <summary>
        /// NotifyRemoveUser is both input and output: its incoming value is passed to
        /// PlanNotificationAdditionalInfo, then replaced by a PLAN fragment. Users kept through the
        /// direct USER list, an existing group or a new group fill dictUsers before disassociated
        /// groups are read, so only members reached solely through disassociated groups are
        /// reported. For example, a user listed directly and also in a disassociated group produces
        /// no element, while one found only in a disassociated group produces exactly one.
        /// </summary>
        public void NotifiableUsersRemoveROPlanDetailsGroup(string ListofUsers, string ListofGroups, string Role, ref string NotifyRemoveUser)
        {
            string resultXML = null;
            SearchConfiguration cSearchConfiguration = null;
            StringBuilder sbInputXML = null;
            string strGroupId = null;
            XPathDocument xPathDoc_Users = null;
            XPathDocument xPathDoc_Groups = null;
            XPathDocument xPathDoc_Temp = null;
            XPathNavigator xPathNav_Users = null;
            XPathNavigator xPathNav_Groups = null;
            XPathNavigator xPathNav_Temp = null;
            XPathNodeIterator xPathNodes_Users = null;
            XPathNodeIterator xPathNodes_NewGroups = null;
            XPathNodeIterator xPathNodes_ExistsGroups = null;
            XPathNodeIterator xPathNodes_DisassociateGroups = null;
            XPathNodeIterator xPathNodes_GroupMemberUser = null;
            // Used as a set of user ids; the int values are always 0 and never read.
            Dictionary<string, int> dictUsers = new Dictionary<string, int>();
            StringBuilder sbNotify = null;
            string strNotify = null;

            try
            {
                sbNotify = new StringBuilder();
                sbNotify.Append("<PLAN>");

                // Extra plan information goes first, ahead of any role elements appended below.
                sbNotify.Append(PlanNotificationAdditionalInfo(NotifyRemoveUser));

                // ToUpper makes the role match case-insensitive, so "readers" maps to
                // PLAN_READERS; any other role leaves strNotify null.
                if (Role.ToUpper().Equals("READERS"))
                { strNotify = "PLAN_READERS"; }
                else if (Role.ToUpper().Equals("AUTHORS"))
                { strNotify = "PLAN_AUTHORS"; }

                // Attribute values are matched exactly as 'TRUE' and 'FALSE', so lower-case values
                // fall into none of the three sets. A group with NEW='TRUE' and
                // DISASSOCIATE='TRUE' is selected by both queries.
                xPathDoc_Groups = new XPathDocument(new System.IO.StringReader(ListofGroups));
                xPathNav_Groups = xPathDoc_Groups.CreateNavigator();
                xPathNodes_ExistsGroups = xPathNav_Groups.Select("//GROUP[@NEW='FALSE']/GROUPID");
                xPathNodes_NewGroups = xPathNav_Groups.Select("//GROUP[@NEW='TRUE']/GROUPID");
                xPathNodes_DisassociateGroups = xPathNav_Groups.Select("//GROUP[@DISASSOCIATE='TRUE']/GROUPID");

                xPathDoc_Users = new XPathDocument(new System.IO.StringReader(ListofUsers));
                xPathNav_Users = xPathDoc_Users.CreateNavigator();
                xPathNodes_Users = xPathNav_Users.Select("//USER/USERID");

                if (xPathNodes_Users.Count > 0)
                {
                    while (xPathNodes_Users.MoveNext())
                    {
                        // InnerXml of USERID is the raw id text; repeated ids are added only once.
                        if (!dictUsers.ContainsKey(xPathNodes_Users.Current.InnerXml))
                        { dictUsers.Add(xPathNodes_Users.Current.InnerXml, 0); }
                    }
                }

                // Each existing group id becomes one FILTER on GROUPID, and the
                // RELATEDENTITYFIELDS path asks for each group's GROUP_MEMBERUSER users in the
                // result.
                if (xPathNodes_ExistsGroups.Count > 0)
                {
                    sbInputXML = new StringBuilder();

                    sbInputXML.Append("<INPUTXML>");
                    sbInputXML.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, CurrentLanguage, UserID, SessionID);
                    sbInputXML.Append("<SEARCHCOLLECTION>");
                    sbInputXML.Append("<SEARCH>");
                    sbInputXML.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    sbInputXML.Append("<FILTERLIST>");

                    while (xPathNodes_ExistsGroups.MoveNext())
                    {
                        strGroupId = xPathNodes_ExistsGroups.Current.InnerXml;
                        sbInputXML.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>"
                            , strGroupId);
                    }
                    sbInputXML.Append("</FILTERLIST>");

                    sbInputXML.Append("<FIELDCOLLECTION>");
                    sbInputXML.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    sbInputXML.Append("</FIELDCOLLECTION>");

                    sbInputXML.Append("</SEARCH>");
                    sbInputXML.Append("</SEARCHCOLLECTION>");
                    sbInputXML.Append("</INPUTXML>");

                    cSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    // DoSearch fills resultXML through the ref argument, which is then parsed
                    // below.
                    cSearchConfiguration.DoSearch(sbInputXML.ToString(), ref resultXML);

                    xPathDoc_Temp = new XPathDocument(new System.IO.StringReader(resultXML));
                    xPathNav_Temp = xPathDoc_Temp.CreateNavigator();
                    // The path is relative to the document root, so the reply's root element must
                    // be SEARCHOUTPUTXML.
                    xPathNodes_GroupMemberUser = xPathNav_Temp.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");

                    if (xPathNodes_GroupMemberUser.Count > 0)
                    {
                        while (xPathNodes_GroupMemberUser.MoveNext())
                        {
                            if (!dictUsers.ContainsKey(xPathNodes_GroupMemberUser.Current.InnerXml))
                            {
                                dictUsers.Add(xPathNodes_GroupMemberUser.Current.InnerXml, 0);
                            }
                        }
                    }
                }

                // New groups are searched the same way. Their members are only marked as retained
                // and never produce a notification element.
                if (xPathNodes_NewGroups.Count > 0)
                {
                    sbInputXML = new StringBuilder();

                    sbInputXML.Append("<INPUTXML>");
                    sbInputXML.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, CurrentLanguage, UserID, SessionID);
                    sbInputXML.Append("<SEARCHCOLLECTION>");
                    sbInputXML.Append("<SEARCH>");
                    sbInputXML.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    sbInputXML.Append("<FILTERLIST>");

                    while (xPathNodes_NewGroups.MoveNext())
                    {
                        strGroupId = xPathNodes_NewGroups.Current.InnerXml;
                        sbInputXML.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>"
                            , strGroupId);
                    }
                    sbInputXML.Append("</FILTERLIST>");

                    sbInputXML.Append("<FIELDCOLLECTION>");
                    sbInputXML.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    sbInputXML.Append("</FIELDCOLLECTION>");

                    sbInputXML.Append("</SEARCH>");
                    sbInputXML.Append("</SEARCHCOLLECTION>");
                    sbInputXML.Append("</INPUTXML>");

                    cSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    cSearchConfiguration.DoSearch(sbInputXML.ToString(), ref resultXML);

                    xPathDoc_Temp = new XPathDocument(new System.IO.StringReader(resultXML));
                    xPathNav_Temp = xPathDoc_Temp.CreateNavigator();
                    xPathNodes_GroupMemberUser = xPathNav_Temp.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");

                    if (xPathNodes_GroupMemberUser.Count > 0)
                    {
                        while (xPathNodes_GroupMemberUser.MoveNext())
                        {
                            if (!dictUsers.ContainsKey(xPathNodes_GroupMemberUser.Current.InnerXml))
                            {
                                dictUsers.Add(xPathNodes_GroupMemberUser.Current.InnerXml, 0);
                            }
                        }
                    }
                }

                // This search must run after the two above, because the set built from them
                // decides which members still count as removed.
                if (xPathNodes_DisassociateGroups.Count > 0)
                {
                    sbInputXML = new StringBuilder();

                    sbInputXML.Append("<INPUTXML>");
                    sbInputXML.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, CurrentLanguage, UserID, SessionID);
                    sbInputXML.Append("<SEARCHCOLLECTION>");
                    sbInputXML.Append("<SEARCH>");
                    sbInputXML.Append("<TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                    sbInputXML.Append("<FILTERLIST>");

                    while (xPathNodes_DisassociateGroups.MoveNext())
                    {
                        strGroupId = xPathNodes_DisassociateGroups.Current.InnerXml;
                        sbInputXML.AppendFormat("<FILTER><FIELDNAME>GROUPID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{0}</FIELDVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>GROUP</NAVIGATIONPATH></FILTER>"
                            , strGroupId);
                    }
                    sbInputXML.Append("</FILTERLIST>");

                    sbInputXML.Append("<FIELDCOLLECTION>");
                    sbInputXML.Append("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'/>");
                    sbInputXML.Append("</FIELDCOLLECTION>");

                    sbInputXML.Append("</SEARCH>");
                    sbInputXML.Append("</SEARCHCOLLECTION>");
                    sbInputXML.Append("</INPUTXML>");

                    cSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    cSearchConfiguration.DoSearch(sbInputXML.ToString(), ref resultXML);

                    xPathDoc_Temp = new XPathDocument(new System.IO.StringReader(resultXML));
                    xPathNav_Temp = xPathDoc_Temp.CreateNavigator();
                    xPathNodes_GroupMemberUser = xPathNav_Temp.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER/USERID");

                    if (xPathNodes_GroupMemberUser.Count > 0)
                    {
                        while (xPathNodes_GroupMemberUser.MoveNext())
                        {
                            if (!dictUsers.ContainsKey(xPathNodes_GroupMemberUser.Current.InnerXml))
                            {
                                dictUsers.Add(xPathNodes_GroupMemberUser.Current.InnerXml, 0);
                                // With role READERS and user id 42 this appends <PLAN_READERS
                                // TYPE='RELATION' DISASSOCIATE='TRUE'>42</PLAN_READERS>. Adding
                                // the id to the set first keeps a user who sits in two
                                // disassociated groups from being listed twice.
                                sbNotify.AppendFormat("<{0} TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</{2}>", strNotify, xPathNodes_GroupMemberUser.Current.InnerXml, strNotify);
                            }
                        }
                    }
                }

                sbNotify.AppendFormat("</PLAN>");
                // Assigned only after every step succeeds, so on an exception the caller's value
                // is left as passed in.
                NotifyRemoveUser = sbNotify.ToString();
            }
            catch (Exception e)
            {
                // Any failure from parsing or searching propagates to the caller.
                throw e;
            }
        }

        /// <summary>
        /// GetFormatDetails returns the tenant's format details and fills str_locale through the
        /// ref argument. That locale name builds the CultureInfo passed to
        /// Formats.FormatDateTimeField. There is no catch, so an unknown locale name or a
        /// formatting error reaches the caller.
        /// </summary>
        public string CallMethod_FormatDateTimeField(string str_Value)
        {
            Formats obFormatUIValue = null;
            CultureInfo cultureInfo = null;
            string str_locale = null;
            string str_Result = null;

            obFormatUIValue = new Welbeza.CustomControls.HelperClasses.Formats(ALCommon.GetFormatDetails(TenantName, ref str_locale));
            // str_locale must hold a culture name such as "en-US" after the call above; a null
            // value here makes the constructor throw.
            cultureInfo = new CultureInfo(str_locale);
            str_Result = obFormatUIValue.FormatDateTimeField(str_Value, cultureInfo);

            return str_Result;
        }

        /// <summary>
        /// Returns null on success and error XML from PrepareErrorXML on any failure. The flag is
        /// written only on success, so after an error it keeps the caller's value.
        /// </summary>
        public string GetActualsSettings(ref bool bool_AllowImportActualsForUnbudgetedPlans)
        {
            string str_GetActualsSettings = null;
            string str_ConfigFileName = null;
            XPathDocument XPathDoc = null;
            string resultant_XML = null;

            try
            {
                str_ConfigFileName = ALCommon.GetSolutionConfigurationXMLPath(TenantName, "StrategicPlanner", "SolutionConfiguration");
                XPathDoc = new XPathDocument(str_ConfigFileName);
                // If the ALLOWIMPORTACTUALSFORUNBUDGETEDPLANS node is missing, SelectSingleNode
                // returns null and reading Value throws, which the catch below turns into error
                // XML.
                str_GetActualsSettings = XPathDoc.CreateNavigator().SelectSingleNode("SolutionConfiguration/ESTIMATECONFIGURATION/ALLOWIMPORTACTUALSFORUNBUDGETEDPLANS").Value;
                // The comparison ignores case, so "Yes", "yes" and "YES" set true; any other text,
                // including an empty value, sets false.
                if (string.Compare(str_GetActualsSettings, "Yes", true) == 0)
                {
                    bool_AllowImportActualsForUnbudgetedPlans = true;
                }
                else
                {
                    bool_AllowImportActualsForUnbudgetedPlans = false;
                }
            }
            catch (Exception excep)
            {
                resultant_XML = ALSolutionCommon.PrepareErrorXML(excep.Message);
            }

            return resultant_XML;
        }

        /// <summary>
        /// Builds a USER entity search filtered on USERID, selecting name, login, email and status
        /// fields. It returns whatever GetUserDetails derives from the reply, or null when
        /// GetHierarchialData returns a non-null value.
        /// </summary>
        public string GetUserName_FromUserID(string str_UserID)
        {

            StringBuilder sbInput = null;
            SearchConfiguration cSearchConfiguration = null;
            string strOutputXml = null;
            string strUserDetails = null;
            string strCheck = null;

            // 100 is only the initial capacity; the builder grows to hold the whole request.
            sbInput = new StringBuilder(100);
            // Only str_UserID is passed through SecurityElement.Escape, so characters such as < or
            // & in the id cannot break the request XML; the session values are inserted as they
            // are.
            sbInput.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>USER</TARGETOBJECT>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETENTITY>
                                               <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                 <FILTERLIST>			                                            
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <EXPRESSION>USERID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                    </FILTER>
                                                </FILTERLIST> 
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
                                            </TARGETENTITY>
                                        </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, System.Security.SecurityElement.Escape(str_UserID));

            cSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            // A null return from GetHierarchialData is treated as success; strOutputXml is filled
            // through the ref argument.
            strCheck = cSearchConfiguration.GetHierarchialData( sbInput.ToString(), ref strOutputXml);

            if (strCheck == null)
            {
                strUserDetails = GetUserDetails( strOutputXml);
            }

            return strUserDetails;        
        }

        /// <summary>
        /// Sorts the Row elements under List/Data/Group by the text of the Column whose Name equals
        /// ColumnNameToSort, ascending. It numbers them in an Order attribute and writes the result
        /// back into ResultXML. When no rows exist or any exception occurs, ResultXML is left
        /// unchanged because the catch is empty.
        /// </summary>
        public void List_Sort(ref string ResultXML, string ColumnNameToSort)
        {
            XmlDocument xDoc = null;
            XmlDocument xmlSortedData = null;
            XmlNodeList groupData;
            StringBuilder sbNewData = null;
            string strSortedData = null;
            int i = 0;

            try
            {
                xDoc = new XmlDocument();
                xDoc.LoadXml(ResultXML);

                if (xDoc.SelectNodes("List/Data/Group/Row").Count > 0)
                {
                    // The column name is placed inside double quotes in the XPath, so a name
                    // containing a double quote makes the expression invalid and the catch leaves
                    // the input as it was.
                    ALSolutionCommon.SortHierarchicalXml(xDoc.CreateNavigator(), "List/Data/Group/Row",
                   "Column[@Name=\"" + ColumnNameToSort + "\"]", "TEXT", "ASCENDING", ref strSortedData);

                    xmlSortedData = new XmlDocument();
                    xmlSortedData.LoadXml(strSortedData);
                    // SortHierarchicalXml returns the rows wrapped in a SORTCOLLECTION root, in
                    // sorted order.
                    groupData = xmlSortedData.SelectNodes("SORTCOLLECTION/Row");
                    sbNewData = new StringBuilder(2000);

                    foreach (XmlNode rowNode in groupData)
                    {
                        // i runs 1..n in sorted order, so three sorted rows get Order="1", "2" and
                        // "3". SetAttribute overwrites any Order value a row already had.
                        i += 1;
                        ((XmlElement)rowNode).SetAttribute("Order", i.ToString());
                        sbNewData.Append(rowNode.OuterXml);
                    }

                    // Setting InnerXml replaces every child of the first List/Data/Group,
                    // including any non-Row children, with the renumbered rows.
                    xDoc.SelectSingleNode("List/Data/Group").InnerXml = sbNewData.ToString();
                    ResultXML = xDoc.OuterXml;
                }
            }
            catch { }
        }

        /// <summary>
        /// Each XPath is evaluated against both the output XML and the file. If both match, the
        /// file node takes the output's inner XML. If only the file matches, the node is removed.
        /// If only the output matches, UpdateNodes inserts it. If neither matches, nothing happens.
        /// When the file is absent or the array is null, the method does nothing and reports
        /// nothing.
        /// </summary>
        public void UpdateNodes_OfTempXML_Using_OutputXml(string str_OutputXML, string[] str_FieldsXpath, string str_NTFSFilePath, string str_EntityName)
        {
            XPathDocument xPathDoc = null;
            XPathNavigator xPathNav = null;
            XPathNavigator xpNavigator = null;
            XmlDocument xmlDoc = null;
            XmlNode XmlNode_temp = null;
            XmlNode parentNode_Entity = null;

            if (File.Exists(str_NTFSFilePath) && str_FieldsXpath != null)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.Load(str_NTFSFilePath);

                xPathDoc = new XPathDocument(new System.IO.StringReader(str_OutputXML));
                xPathNav = xPathDoc.CreateNavigator();

                foreach (string str_FieldXpath in str_FieldsXpath)
                {
                    // Null or empty paths are skipped; every other path must be valid XPath for
                    // both documents, or the select throws.
                    if (!string.IsNullOrEmpty(str_FieldXpath))
                    {
                        xpNavigator = xPathNav.SelectSingleNode(str_FieldXpath);
                        XmlNode_temp = xmlDoc.SelectSingleNode(str_FieldXpath);

                        if (xpNavigator != null && XmlNode_temp != null)
                        {
                            XmlNode_temp.InnerXml = xpNavigator.InnerXml;
                        }
                        else if (xpNavigator == null && XmlNode_temp != null)
                        {
                            // Removing through the parent is needed because XmlNode has no
                            // self-removal method.
                            parentNode_Entity = XmlNode_temp.ParentNode;
                            parentNode_Entity.RemoveChild(XmlNode_temp);
                        }
                        else if (xpNavigator != null && XmlNode_temp == null)
                        {
                            UpdateNodes(str_FieldXpath, xmlDoc, xPathNav, str_EntityName);
                        }
                    }
                }

                // The file is rewritten even when no path changed anything.
                xmlDoc.Save(str_NTFSFilePath);
            }
        }

        /// <summary>
        /// Walks up the path one step at a time until it reaches an ancestor that exists in the
        /// file, then appends the output node at the level just below that ancestor. For the path
        /// "A/ENTITY/B/C" with entity "ENTITY", if A/ENTITY/B exists in the file, the output's C is
        /// appended to B. If B is missing, the next pass appends the output's whole B subtree to
        /// A/ENTITY. If that is missing too, the last step equals the entity name and the method
        /// returns without change.
        /// </summary>
        private void UpdateNodes(string str_XpathNTFS, XmlDocument xmlDoc_Entity, XPathNavigator xpNav_Entity, string str_EntityName)
        {
            XPathNavigator XpNavNTFS = null;
            XmlNode XmlNodeEntity = null;
            string str_tempXpath = null;

            do
            {
                str_tempXpath = str_XpathNTFS;
                // Stops once the step about to be removed is the entity element itself, so nothing
                // is ever inserted above the entity.
                if (str_XpathNTFS.Substring(str_XpathNTFS.LastIndexOf("/") + 1).Equals(str_EntityName))
                    return;
                // A path without "/" that does not equal the entity name makes LastIndexOf return
                // -1, and this Substring call then throws.
                str_XpathNTFS = str_XpathNTFS.Substring(0, str_XpathNTFS.LastIndexOf("/"));
                XmlNodeEntity = xmlDoc_Entity.SelectSingleNode(str_XpathNTFS);
                // The output node is selected with the path from before trimming, so it is always
                // the child of XmlNodeEntity on the same path.
                XpNavNTFS = xpNav_Entity.SelectSingleNode(str_tempXpath);
            }
            while (XmlNodeEntity == null || XpNavNTFS == null);
            // InnerXml += reparses the existing children plus the new markup, placing the copied
            // node after them.
            XmlNodeEntity.InnerXml += XpNavNTFS.OuterXml;
        }
    }
}
