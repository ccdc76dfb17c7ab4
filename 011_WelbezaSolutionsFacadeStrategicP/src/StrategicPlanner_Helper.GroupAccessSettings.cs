/*
 * Reads access and display settings from a solution configuration XML, held as an XPathNavigator,
 * and checks a user's group membership against group lists in that configuration. The
 * GetGroupAcessSettings overloads turn three access sections (complete access, permitted groups,
 * budget manager) into ref flags and list strings, and the longer overload also reads two universe
 * flags. The CheckFor methods read one required flag first. Only when it is set do they run a user
 * search through SearchConfiguration, using the instance members SessionID, TenantName and
 * CurrentLanguage, and look up each returned GROUPID in the configured RestrictedGroupList. The
 * overloads that take a path load the file and pass its navigator to the matching navigator
 * overload.
 */
#region USING DIRECTIVES

using System;
using System.Text;

using System.Resources;

using Welbeza.Solutions.Facade.CommonFacade;

using ALCommonFramework = Welbeza.Solutions.Facade.CommonFacade;
using ALUGMFramework = Welbeza.Solutions.Facade.UGMFacade;
using System.Xml.XPath;

#endregion

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        /// <summary>
        /// Fills all six ref parameters on every path, so whatever the caller passed in is always
        /// overwritten. A section counts as required only if its REQUIRED node reads TRUE in any
        /// letter case and its list node exists; otherwise the flag is false and the list is empty.
        /// Each list is the InnerXml of the list node, which is the markup of its children and not
        /// only their text. For example, PERMITTEDGROUPSREQUIRED "true" with no PERMITTEDGROUPLIST
        /// node gives PermittedGroupsRequired false and PermittedGroupsList "".
        /// </summary>
        public static void GetGroupAcessSettings(
            XPathNavigator SolutionConfigNav,
            ref bool CompleteAccessRequired,
            ref bool PermittedGroupsRequired,
            ref bool BudgetManagerGroupRequired,
            ref string CompleteAccessGroupList,
            ref string PermittedGroupsList,
            ref string BudgetManagerGroupList)
        {
            XPathNavigator Accessnavigator = null;

            // Holds the PERMITTEDGROUPSREQUIRED node; the PG navigator below is set only once that
            // flag is TRUE, and the budget manager fallback depends on this.
            XPathNavigator settingsnaviagtor = null;

            XPathNavigator BMsettingsnaviagtor = null;

            XPathNavigator CAGsettingsnaviagtor = null;

            XPathNavigator PGsettingsnaviagtor = null;

            XPathNavigator BMGsettingsnaviagtor = null;


            // The leading "//" matches the path anywhere in the document, and SelectSingleNode
            // returns the first match in document order, or null when there is none.
            Accessnavigator = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSREQUIRED");

            settingsnaviagtor = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/PERMITTEDGROUPS/PERMITTEDGROUPSREQUIRED");

            BMsettingsnaviagtor = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/BUDGETMANAGER/BUDGETMANAGERGROUPREQUIRED");


            // Upper-casing makes "True", "true" and "TRUE" all match, but the text must be exactly
            // that word, so surrounding spaces or line breaks in the node make the flag false.
            if ((Accessnavigator != null) && (Accessnavigator.InnerXml.ToUpper().Equals("TRUE")))
            {
                CompleteAccessRequired = true;
                // The list node is read only after the flag is confirmed, so a list left in the
                // configuration while the flag is off is ignored.
                CAGsettingsnaviagtor = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSGROUPLIST");
                if (CAGsettingsnaviagtor != null)
                {
                    CompleteAccessGroupList = CAGsettingsnaviagtor.InnerXml;
                }
                else
                {
                    // A required flag with no list is treated as not required, so callers never
                    // see true paired with an empty list from this branch.
                    CompleteAccessRequired = false;
                    CompleteAccessGroupList = string.Empty;
                }
            }
            else
            {
                CompleteAccessRequired = false;
                CompleteAccessGroupList = string.Empty;
            }

            if ((settingsnaviagtor != null) && (settingsnaviagtor.InnerXml.ToUpper().Equals("TRUE")))
            {
                PermittedGroupsRequired = true;
                // This assignment is also what makes the budget manager fallback possible; it
                // stays null whenever permitted groups are not required.
                PGsettingsnaviagtor = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/PERMITTEDGROUPS/PERMITTEDGROUPLIST");
                if (PGsettingsnaviagtor != null)
                {
                    PermittedGroupsList = PGsettingsnaviagtor.InnerXml;
                }
                else
                {
                    PermittedGroupsRequired = false;
                    PermittedGroupsList = string.Empty;
                }
            }
            else
            {
                PermittedGroupsRequired = false;
                PermittedGroupsList = string.Empty;
            }

            if ((BMsettingsnaviagtor != null) && (BMsettingsnaviagtor.InnerXml.ToUpper().Equals("TRUE")))
            {
                // The flag is set optimistically here and is reset below only when neither list
                // source exists.
                BudgetManagerGroupRequired = true;
                BMGsettingsnaviagtor = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/BUDGETMANAGER/BUDGETMANAGERGROUPLIST");
                if (BMGsettingsnaviagtor != null)
                {
                    BudgetManagerGroupList = BMGsettingsnaviagtor.InnerXml;
                }
                else if (PGsettingsnaviagtor != null)
                {
                    // Falls back to the permitted groups list when no budget manager list exists.
                    // This only works when permitted groups were required and their list was
                    // found. Example: BUDGETMANAGERGROUPREQUIRED TRUE, no BUDGETMANAGERGROUPLIST,
                    // PERMITTEDGROUPSREQUIRED TRUE with a list gives both lists the same markup.
                    BudgetManagerGroupList = PGsettingsnaviagtor.InnerXml;
                }
                else
                {
                    // Reached when neither list exists or permitted groups were not required, so
                    // budget manager access then reads as off.
                    BudgetManagerGroupRequired = false;
                    BudgetManagerGroupList = string.Empty;
                }
            }
            else
            {
                BudgetManagerGroupRequired = false;
                BudgetManagerGroupList = string.Empty;
            }

        }

        /// <summary>
        /// Works like the six-parameter overload for the three group sections and also reads two
        /// independent universe flags. Both are out parameters, so each branch below assigns them
        /// before the group sections run. The universe paths are not under GROUPACCESS and are
        /// looked up on their own.
        /// </summary>
        public static void GetGroupAcessSettings(
          XPathNavigator SolutionConfigNav,
          ref bool CompleteAccessRequired,
          ref bool PermittedGroupsRequired,
          ref bool BudgetManagerGroupRequired,
          ref string CompleteAccessGroupList,
          ref string PermittedGroupsList,
          ref string BudgetManagerGroupList,
          out bool PlanUniverseRequired,
          out bool BUUniverseRequired
          )
        {
            XPathNavigator Accessnavigator = null;

            XPathNavigator settingsnaviagtor = null;

            XPathNavigator BMsettingsnaviagtor = null;

            XPathNavigator PlanUniversenavigator = null;
            XPathNavigator BUnavigator = null;

            XPathNavigator CAGsettingsnaviagtor = null;

            XPathNavigator PGsettingsnaviagtor = null;

            XPathNavigator BMGsettingsnaviagtor = null;


            Accessnavigator = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSREQUIRED");

            settingsnaviagtor = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/PERMITTEDGROUPS/PERMITTEDGROUPSREQUIRED");

            BMsettingsnaviagtor = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/BUDGETMANAGER/BUDGETMANAGERGROUPREQUIRED");

            // These two nodes are read with Value, the concatenated text of the node, rather than
            // InnerXml, so markup inside them does not affect the comparison.
            PlanUniversenavigator = SolutionConfigNav.SelectSingleNode("//PLANUNIVERSE/PLANUNIVERSEREQUIRED");
            BUnavigator = SolutionConfigNav.SelectSingleNode("//BUSINESSUNITUNIVERSE/BUSINESSUNITUNIVERSEREQUIRED");

            if (PlanUniversenavigator != null)
            {
                // An empty node counts as false; only text equal to TRUE in any case sets the
                // flag, so "yes" or "1" leave it false.
                if (!string.IsNullOrEmpty(PlanUniversenavigator.Value) && PlanUniversenavigator.Value.ToUpper() == "TRUE")
                {
                    PlanUniverseRequired = true;
                }
                else
                {
                    PlanUniverseRequired = false;
                }
            }
            else
            {
                PlanUniverseRequired = false;
            }


            if (BUnavigator != null)
            {
                // Same rule as the plan universe flag: missing node, empty text or anything other
                // than TRUE gives false.
                if (!string.IsNullOrEmpty(BUnavigator.Value) && BUnavigator.Value.ToUpper() == "TRUE")
                {
                    BUUniverseRequired = true;
                }
                else
                {
                    BUUniverseRequired = false;
                }
            }
            else
            {
                BUUniverseRequired = false;
            }


            // From here the logic matches the six-parameter overload, including resetting a
            // required flag to false when its list node is missing.
            if ((Accessnavigator != null) && (Accessnavigator.InnerXml.ToUpper().Equals("TRUE")))
            {
                CompleteAccessRequired = true;
                CAGsettingsnaviagtor = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/COMPLELETEACCESS/COMPLELETEACCESSGROUPLIST");
                if (CAGsettingsnaviagtor != null)
                {
                    CompleteAccessGroupList = CAGsettingsnaviagtor.InnerXml;
                }
                else
                {
                    CompleteAccessRequired = false;
                    CompleteAccessGroupList = string.Empty;
                }
            }
            else
            {
                CompleteAccessRequired = false;
                CompleteAccessGroupList = string.Empty;
            }

            if ((settingsnaviagtor != null) && (settingsnaviagtor.InnerXml.ToUpper().Equals("TRUE")))
            {
                PermittedGroupsRequired = true;
                PGsettingsnaviagtor = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/PERMITTEDGROUPS/PERMITTEDGROUPLIST");
                if (PGsettingsnaviagtor != null)
                {
                    PermittedGroupsList = PGsettingsnaviagtor.InnerXml;
                }
                else
                {
                    PermittedGroupsRequired = false;
                    PermittedGroupsList = string.Empty;
                }
            }
            else
            {
                PermittedGroupsRequired = false;
                PermittedGroupsList = string.Empty;
            }

            if ((BMsettingsnaviagtor != null) && (BMsettingsnaviagtor.InnerXml.ToUpper().Equals("TRUE")))
            {
                BudgetManagerGroupRequired = true;
                BMGsettingsnaviagtor = SolutionConfigNav.SelectSingleNode("//GROUPACCESS/BUDGETMANAGER/BUDGETMANAGERGROUPLIST");
                if (BMGsettingsnaviagtor != null)
                {
                    BudgetManagerGroupList = BMGsettingsnaviagtor.InnerXml;
                }
                else if (PGsettingsnaviagtor != null)
                {
                    // Same fallback as in the shorter overload: only available when the permitted
                    // groups section was required and had a list.
                    BudgetManagerGroupList = PGsettingsnaviagtor.InnerXml;
                }
                else
                {
                    BudgetManagerGroupRequired = false;
                    BudgetManagerGroupList = string.Empty;
                }
            }
            else
            {
                BudgetManagerGroupRequired = false;
                BudgetManagerGroupList = string.Empty;
            }

        }

        /// <summary>
        /// The XPathDocument constructor reads and parses the whole file on every call, so a
        /// missing file or malformed XML raises an exception that propagates out of this method.
        /// The navigator overload does the actual check.
        /// </summary>
        public string CheckForCompleteAccess(string SolutionConfigPath, string UserID, ref bool CompleteAccessRequired, ref bool CommpleteAccessFlag)
        {
            XPathDocument SolutionConfigDoc = null;
            XPathNavigator SolutionConfigNav = null;
            try
            {
                SolutionConfigDoc = new XPathDocument(SolutionConfigPath);
                SolutionConfigNav = SolutionConfigDoc.CreateNavigator();
                return CheckForCompleteAccess(SolutionConfigNav, UserID, ref CompleteAccessRequired, ref CommpleteAccessFlag);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Sets both ref flags to false first, so incoming values never carry over. The required
        /// path here starts at COMPLELETEACCESS without the GROUPACCESS parent, so it matches that
        /// element wherever it sits. The return value is the string from GetHierarchialData. It is
        /// null when complete access is not required, and it is also null when the search result
        /// allowed the group check to run; callers must read the flags rather than the return value
        /// to learn about access.
        /// </summary>
        public string CheckForCompleteAccess(XPathNavigator SolutionConfigNav, string UserID, ref bool CompleteAccessRequired, ref bool CommpleteAccessFlag)
        {
            ALCommonFramework.SearchConfiguration SearchConfig = null;
            StringBuilder SearchXML = null;
            string GroupSearchXML = null;
            string GroupReturnDetailsXML = null;
            XPathDocument tmpDocument = null;
            XPathNavigator tmpNavigator = null;
            XPathNodeIterator groupnodeiterator = null;
            XPathNavigator groupnodenavigator = null;
            XPathNavigator nodenavigator = null;
            try
            {
                CompleteAccessRequired = false;
                CommpleteAccessFlag = false;
                nodenavigator = SolutionConfigNav.SelectSingleNode("//COMPLELETEACCESS/COMPLELETEACCESSREQUIRED");
                if ((nodenavigator != null) && (nodenavigator.InnerXml.ToUpper().Equals("TRUE")))
                    CompleteAccessRequired = true;

                // Without the flag no search is issued, so the remote lookup costs nothing when
                // the feature is off.
                if (CompleteAccessRequired)
                {
                    // The search object takes the same session values that are written into
                    // SESSIONINFO below, so both carry one identity.
                    SearchConfig = new ALCommonFramework.SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                    SearchXML = new StringBuilder();
                    // Placeholders: {0} language, {1} tenant name, {2} user ID, {3} session ID.
                    // {2} appears twice, in SESSIONINFO and as the USERID filter value. The search
                    // selects the user's own row, matched case-insensitively, and through the
                    // GROUP_MEMBERUSER relationship the GROUPID of each group that user belongs
                    // to. Authorization is requested as FALSE.
                    SearchXML.AppendFormat(@"<SEARCH>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETOBJECT>USER</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
				                                            <FILTERID>1</FILTERID>
				                                            <EXPRESSION>USERID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>				                                        
			                                            </FILTER>
                                                    </FILTERLIST> 
                                                    <SELECTLIST>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>USERID</FIELDNAME>
	                                                        <ALIAS>USERID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='GROUP_MEMBERUSER'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>GROUPID</FIELDNAME>
	                                                            <ALIAS>GROUPID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>	  
                                                </TARGETENTITY>                                                    
                                              </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID);

                    // GroupReturnDetailsXML is filled through the ref argument. Its content is
                    // parsed only when the returned string is null, which is the branch this code
                    // treats as having group data to read.
                    GroupSearchXML = SearchConfig.GetHierarchialData(SearchXML.ToString(), ref GroupReturnDetailsXML);

                    if (GroupSearchXML == null)
                    {
                        // Any GROUPID element at any depth in the returned details counts, so the
                        // check does not depend on how deep the relationship rows are nested.
                        tmpDocument = new XPathDocument(new System.IO.StringReader(GroupReturnDetailsXML));
                        tmpNavigator = tmpDocument.CreateNavigator();
                        groupnodeiterator = tmpNavigator.Select("//GROUPID");
                        while (groupnodeiterator.MoveNext())
                        {
                            // The user's group ID is placed between double quotes in the
                            // predicate, and a configured entry matches when its GROUPID child has
                            // the same string value. Example: the user is in G1 and G2 and the
                            // configuration lists only G2; G1 finds no node, G2 finds one, the
                            // flag becomes true and the loop stops.
                            groupnodenavigator = SolutionConfigNav.SelectSingleNode("//COMPLELETEACCESS/COMPLELETEACCESSGROUPLIST/FilterCollection/RestrictedGroupList[GROUPID=\"" + groupnodeiterator.Current.InnerXml + "\"]");
                            if (groupnodenavigator != null)
                            {
                                CommpleteAccessFlag = true;
                                // The first matching group is enough, so the remaining group IDs
                                // are not checked.
                                break;
                            }
                        }
                    }
                }
                else
                    CommpleteAccessFlag = false;
                // Also reached with the flag still false when the search returned no matching
                // group, so a null return alone does not mean access was granted.
                return GroupSearchXML;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Loads the configuration file on each call and passes it to the navigator overload
        /// without the show-all output. Load or parse errors propagate to the caller.
        /// </summary>
        public string CheckForBudgetManagerAccess(string SolutionConfigPath, string UserID, ref bool BudgetMangerGroupAccessRequired, ref bool BudgetMangerFlag)
        {
            XPathDocument SolutionConfigDoc = null;
            XPathNavigator SolutionConfigNav = null;
            try
            {
                SolutionConfigDoc = new XPathDocument(SolutionConfigPath);
                SolutionConfigNav = SolutionConfigDoc.CreateNavigator();
                return CheckForBudgetManagerAccess(SolutionConfigNav, UserID, ref BudgetMangerGroupAccessRequired, ref BudgetMangerFlag);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Same loading step as the other path overload, but forwards ShowallBudgets so the caller
        /// also learns whether all budgets may be shown.
        /// </summary>
        public string CheckForBudgetManagerAccess(string SolutionConfigPath, string UserID, ref bool BudgetMangerGroupAccessRequired, ref bool BudgetMangerFlag, ref bool ShowallBudgets)
        {
            XPathDocument SolutionConfigDoc = null;
            XPathNavigator SolutionConfigNav = null;
            try
            {
                SolutionConfigDoc = new XPathDocument(SolutionConfigPath);
                SolutionConfigNav = SolutionConfigDoc.CreateNavigator();
                return CheckForBudgetManagerAccess(SolutionConfigNav, UserID, ref BudgetMangerGroupAccessRequired, ref BudgetMangerFlag, ref ShowallBudgets);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Same flow as CheckForCompleteAccess, but driven by the BUDGETMANAGER section and its
        /// group list. Both ref flags are reset to false at the start, and there is no else branch
        /// because the flag is already false when the section is not required.
        /// </summary>
        public string CheckForBudgetManagerAccess(XPathNavigator SolutionConfigNav, string UserID, ref bool BudgetMangerGroupAccessRequired, ref bool BudgetMangerFlag)
        {
            ALCommonFramework.SearchConfiguration SearchConfig = null;
            StringBuilder SearchXML = null;
            string GroupSearchXML = null;
            string GroupReturnDetailsXML = null;
            XPathDocument tmpDocument = null;
            XPathNavigator tmpNavigator = null;
            XPathNodeIterator groupnodeiterator = null;
            XPathNavigator groupnodenavigator = null;
            XPathNavigator nodenavigator = null;
            try
            {
                BudgetMangerGroupAccessRequired = false;
                BudgetMangerFlag = false;
                // Matched anywhere in the document, not only under GROUPACCESS, so this can find a
                // different node than GetGroupAcessSettings does if the configuration has more
                // than one BUDGETMANAGER element.
                nodenavigator = SolutionConfigNav.SelectSingleNode("//BUDGETMANAGER/BUDGETMANAGERGROUPREQUIRED");
                if ((nodenavigator != null) && (nodenavigator.InnerXml.ToUpper().Equals("TRUE")))
                    BudgetMangerGroupAccessRequired = true;

                if (BudgetMangerGroupAccessRequired)
                {
                    SearchConfig = new ALCommonFramework.SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                    SearchXML = new StringBuilder();
                    SearchXML.AppendFormat(@"<SEARCH>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETOBJECT>USER</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}' />
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
				                                            <FILTERID>1</FILTERID>
				                                            <EXPRESSION>USERID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>				                                        
			                                            </FILTER>
                                                    </FILTERLIST> 
                                                    <SELECTLIST>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>USERID</FIELDNAME>
	                                                        <ALIAS>USERID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='GROUP_MEMBERUSER'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>GROUPID</FIELDNAME>
	                                                            <ALIAS>GROUPID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>	  
                                                </TARGETENTITY>                                                    
                                              </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID);

                    // As in the complete-access check, the details string is used only when this
                    // call returns null.
                    GroupSearchXML = SearchConfig.GetHierarchialData(SearchXML.ToString(), ref GroupReturnDetailsXML);

                    if (GroupSearchXML == null)
                    {
                        tmpDocument = new XPathDocument(new System.IO.StringReader(GroupReturnDetailsXML));
                        tmpNavigator = tmpDocument.CreateNavigator();
                        groupnodeiterator = tmpNavigator.Select("//GROUPID");
                        while (groupnodeiterator.MoveNext())
                        {
                            // Compares each of the user's group IDs with the GROUPID children of
                            // RestrictedGroupList entries under the budget manager list; the first
                            // match sets the flag and ends the loop.
                            groupnodenavigator = SolutionConfigNav.SelectSingleNode("//BUDGETMANAGER/BUDGETMANAGERGROUPLIST/FilterCollection/RestrictedGroupList[GROUPID=\"" + groupnodeiterator.Current.InnerXml + "\"]");
                            if (groupnodenavigator != null)
                            {
                                BudgetMangerFlag = true;
                                break;
                            }
                        }
                    }
                }
                // Null both when the section is not required and when the group check ran, so the
                // flag is the only signal of membership.
                return GroupSearchXML;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Adds ShowallBudgets to the budget manager check. It is reset to false at the start and
        /// becomes true only when the user is in a listed group and SHOWALLBUDGETS reads TRUE. A
        /// user outside the listed groups never gets true here, whatever SHOWALLBUDGETS says.
        /// </summary>
        public string CheckForBudgetManagerAccess(XPathNavigator SolutionConfigNav, string UserID, ref bool BudgetMangerGroupAccessRequired, ref bool BudgetMangerFlag, ref bool ShowallBudgets)
        {
            ALCommonFramework.SearchConfiguration SearchConfig = null;
            StringBuilder SearchXML = null;
            string GroupSearchXML = null;
            string GroupReturnDetailsXML = null;
            XPathDocument tmpDocument = null;
            XPathNavigator tmpNavigator = null;
            XPathNodeIterator groupnodeiterator = null;
            XPathNavigator groupnodenavigator = null;
            XPathNavigator nodenavigator = null;
            XPathNavigator showallnavigator = null;
            try
            {
                BudgetMangerGroupAccessRequired = false;
                BudgetMangerFlag = false;
                ShowallBudgets = false;
                nodenavigator = SolutionConfigNav.SelectSingleNode("//BUDGETMANAGER/BUDGETMANAGERGROUPREQUIRED");
                if ((nodenavigator != null) && (nodenavigator.InnerXml.ToUpper().Equals("TRUE")))
                    BudgetMangerGroupAccessRequired = true;

                if (BudgetMangerGroupAccessRequired)
                {
                    SearchConfig = new ALCommonFramework.SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                    SearchXML = new StringBuilder();
                    SearchXML.AppendFormat(@"<SEARCH>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETOBJECT>USER</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
				                                            <FILTERID>1</FILTERID>
				                                            <EXPRESSION>USERID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>				                                        
			                                            </FILTER>
                                                    </FILTERLIST> 
                                                    <SELECTLIST>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>USERID</FIELDNAME>
	                                                        <ALIAS>USERID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='GROUP_MEMBERUSER'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>GROUPID</FIELDNAME>
	                                                            <ALIAS>GROUPID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>	  
                                                </TARGETENTITY>                                                    
                                              </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID);

                    // Same search as the other budget manager overload; the group loop below runs
                    // only when this returns null.
                    GroupSearchXML = SearchConfig.GetHierarchialData(SearchXML.ToString(), ref GroupReturnDetailsXML);

                    if (GroupSearchXML == null)
                    {
                        tmpDocument = new XPathDocument(new System.IO.StringReader(GroupReturnDetailsXML));
                        tmpNavigator = tmpDocument.CreateNavigator();
                        groupnodeiterator = tmpNavigator.Select("//GROUPID");
                        while (groupnodeiterator.MoveNext())
                        {
                            groupnodenavigator = SolutionConfigNav.SelectSingleNode("//BUDGETMANAGER/BUDGETMANAGERGROUPLIST/FilterCollection/RestrictedGroupList[GROUPID=\"" + groupnodeiterator.Current.InnerXml + "\"]");
                            if (groupnodenavigator != null)
                            {
                                BudgetMangerFlag = true;
                                // The show-all node is read only after a group matches. Both
                                // outcomes leave the loop, so at most one match is processed.
                                // Example: match found and SHOWALLBUDGETS "True" gives both flags
                                // true; match found and the node missing gives BudgetMangerFlag
                                // true and ShowallBudgets false.
                                showallnavigator = SolutionConfigNav.SelectSingleNode("//BUDGETMANAGER/SHOWALLBUDGETS");
                                if ((showallnavigator != null) && (showallnavigator.InnerXml.ToUpper().Equals("TRUE")))
                                    ShowallBudgets = true;
                                else
                                    break;
                                break;
                            }
                        }
                    }
                }
                // The flags carry the result; the return value is the raw search string or null,
                // as in the other overload.
                return GroupSearchXML;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }



        /// <summary>
        /// Starts with the field shown and editable, then narrows it. It is hidden only when
        /// ActivityLevel is "1" and CAMPAIGNLEVELTYPESELECTION is FALSE. Otherwise it becomes
        /// read-only when TYPESELECTIONAFTERAPPROVAL is FALSE and ActivityApprovalStatus is "1".
        /// Example: level "2", after-approval FALSE, status "1" gives HideField false and EditField
        /// false; level "1" with campaign selection FALSE gives HideField true and EditField stays
        /// true.
        /// </summary>
        public void HideActivityTypeSelection(XPathNavigator SolutionConfigNav, string ActivityLevel, string ActivityApprovalStatus, ref bool HideField, ref bool EditField)
        {
            XPathNavigator nodenavigator = null;
            XPathNavigator nodenavigatorapproval = null;
            HideField = false;
            EditField = true;


            // An exact string comparison, so " 1" or "01" do not count as level one and the
            // campaign setting is never consulted for them.
            if (ActivityLevel == "1")
            {
                nodenavigator = SolutionConfigNav.SelectSingleNode("//CAMPAIGNLEVELTYPESELECTION");
                // Only an explicit FALSE hides the field; a missing node or any other text keeps
                // it visible.
                if ((nodenavigator != null) && (nodenavigator.InnerXml.ToUpper().Equals("FALSE")))
                {
                    HideField = true;
                }
            }

            // A hidden field skips the approval check, so EditField is left at its default of true
            // whenever HideField is true.
            if (HideField == false)
            {
                nodenavigatorapproval = SolutionConfigNav.SelectSingleNode("//TYPESELECTIONAFTERAPPROVAL");
                if ((nodenavigatorapproval != null) && (nodenavigatorapproval.InnerXml.ToUpper().Equals("FALSE")) && (ActivityApprovalStatus == "1"))
                {
                    EditField = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when an AUTOGENERATEACTIVITYNUMBER node exists anywhere in the
        /// configuration and its InnerXml equals TRUE in any case; a missing node, empty text or
        /// other values give false.
        /// </summary>
        public bool ActivityNumberAutoGenerated(XPathNavigator SolutionConfigNav)
        {
            XPathNavigator nodenavigator = null;
            nodenavigator = SolutionConfigNav.SelectSingleNode("//AUTOGENERATEACTIVITYNUMBER");
            if ((nodenavigator != null) && (nodenavigator.InnerXml.ToUpper().Equals("TRUE")))
            {
                return ((true));
            }
            return ((false));
        }
    }
}
