/*
 * Helpers for strategic planning that work mostly on XML: they resolve a fiscal year to its
 * named-hierarchy ID, stamp Path attributes onto TreeNode trees, trim an activity-type tree around
 * one chosen type, create a discussion topic for an activity, check that forecast grid
 * configuration files exist, read forecast configuration for a fiscal year, and renumber invitee
 * rows by login name. Every facade object created here (Configuration, Topic, SearchConfiguration)
 * gets the same SessionID, UserID, TenantName and CurrentLanguage from this instance. Most
 * failures come back as strings, an error code or error XML, where null or empty means success.
 * The methods share no other state, so they can be called in any order.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Security;
using System.Text.RegularExpressions;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.MessageBoardFacade;
namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade 
    {
        /// <summary>
        /// To get the named hierarchy id of the passed fiscal year
        /// </summary>
        /// <param name="currentYear"></param>
        /// <returns></returns>
        public string GetYearIDFromNamedHierarchy(string currentYear, ref string YearID)
        {
            Configuration configDetails = null;
            string returnXml = null;
            XmlDocument doc = null;
            XmlNode currentYearNode = null;

            // Loads the whole FISCALYEAR named hierarchy as XML, then picks the matching value
            // locally instead of asking for one year.
            configDetails = new Configuration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage); 
            configDetails.GetNamedHierarchyByName("FISCALYEAR", ref returnXml);
            doc = new XmlDocument();          
            doc.LoadXml(returnXml);
            // XPath compares NAME as a number, so NAME "2024" matches currentYear "2024"; a
            // non-numeric currentYear becomes NaN, which never matches, and the method falls to
            // the "0" branch.
            currentYearNode = doc.SelectSingleNode(@"ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE[NAME/text()=number(" + ALXmlUtil.GetXpathValueString(currentYear) + ")]");
            if (currentYearNode != null)
            {
                // Expects every matching value to have a NAMEDHIERARCHYID child; without one,
                // SelectSingleNode returns null and this line throws.
                YearID = currentYearNode.SelectSingleNode("NAMEDHIERARCHYID").InnerText;
            }
            else
            {
                // "0" is the not-found result, and callers can't tell it apart from a real ID of
                // 0.
                YearID = "0";
            }
            // Returns the input year unchanged; the looked-up ID reaches the caller only through
            // YearID.
            return currentYear;
        }

        /// <summary>
        /// To set the path attribute of the passed treenode
        /// </summary>
        /// <param name="TreeDoc"></param>
        public void SetPath(ref XmlDocument TreeDoc)
        {
            // Builds each TreeNode's Path by walking up its ancestors and prepending ancestor
            // NodeData with "$ALPATHSEP$" between them. For A(NodeData "1") > B("2") > C("3"), C
            // gets "1$ALPATHSEP$2$ALPATHSEP$3".
            StringBuilder sbTreePath = null;
            XPathDocument xPDoc = null;
            XPathNavigator xPNav = null;
            XPathNavigator navParentNode = null;

            XmlNodeList listTreeNodes = null;
            
            // loop through the child nodes
            sbTreePath = new StringBuilder();
            StringBuilder sbWriteNodePath = new StringBuilder();

            //DOM - Node.InnerXml - Failing for Windows - Non Unicode characters missing after first call
            xPDoc = new XPathDocument(new StringReader(TreeDoc.InnerXml));
           
            // The read-only XPathDocument copy is used only to navigate ancestors; all writes go
            // to TreeDoc's DOM elements.
            xPNav = xPDoc.CreateNavigator();
            // Expects the root element to be TreeNodes; otherwise xPNav becomes null and the
            // lookup in the loop throws.
            xPNav = xPNav.SelectSingleNode("TreeNodes");
             
            listTreeNodes = TreeDoc.DocumentElement.SelectNodes("//*/TreeNode");
            foreach (XmlElement currentElmTreeNode in listTreeNodes)
            {
                string NodePath = null;
                // The builder is reused for every node, so it is cleared first and restarted from
                // the node's own NodeData.
                sbTreePath.Remove(0, sbTreePath.Length);
                sbTreePath.Append(currentElmTreeNode.GetAttribute("NodeData"));

                // Finds the copy of the current node by ID. With duplicate IDs, the first match in
                // document order gives the ancestry for all of them.
                navParentNode = xPNav.SelectSingleNode("//*/TreeNode[@ID=\"" + currentElmTreeNode.GetAttribute("ID") + "\"]");

                // If no copy is found, Path ends up as the node's own NodeData alone.
                if (navParentNode != null)
                {
                    //move to the parent
                    while (navParentNode.MoveToParent())
                    {
                        // Takes a snapshot of the path so far before the builder is cleared and
                        // rebuilt with the ancestor in front.
                        NodePath = sbTreePath.ToString();
                        // An ancestor is left out of the path if it has no NodeData, if its Text
                        // is "ActivityTypes", or if its Selectionmode is "None". Skipped ancestors
                        // don't stop the climb.
                        if (!string.IsNullOrEmpty(navParentNode.GetAttribute("NodeData", "")) && !(navParentNode.GetAttribute("Text", "").Equals("ActivityTypes")) && !navParentNode.GetAttribute("Selectionmode", "").Equals("None"))
                        {
                            sbTreePath.Remove(0, sbTreePath.Length);
                            sbTreePath.AppendFormat("{0}$ALPATHSEP${1}", navParentNode.GetAttribute("NodeData", ""), NodePath);
                        }
                    }
                }
                // The Path is set on the DOM element, and the navigation copy never sees it, so
                // later lookups don't depend on Paths already written.
                currentElmTreeNode.SetAttribute("Path", sbTreePath.ToString());
            }
        }


        /// <summary>
        /// To Set the Path of Attribute Element
        /// </summary>
        /// <param name="AttributeElement"></param>
        /// <param name="Path"></param>
        /// <param name="FirstTime"></param>
        public void GenerateAttributePath(XmlElement AttributeElement, string Path, bool FirstTime)
        {
            // Recursively sets a Path on TreeNode descendants by joining Text values with "$AL$".
            // When FirstTime is true, the direct children get no Path and the Path argument is
            // ignored.
            XmlNodeList listtreenode = null;
            StringBuilder sbpath = null;

            sbpath = new StringBuilder();

            // Only direct TreeNode children are taken at each level; deeper ones are reached
            // through the recursive call.
            listtreenode = AttributeElement.SelectNodes("TreeNode");

            foreach (XmlElement currenttreenodeelement in listtreenode)
            {
                // On the first level sbpath stays empty, so each grandchild path starts from its
                // own Text. Children X("Region") > Y("North") > Z("East") give Y "North" and Z
                // "North$AL$East", and X is left out.
                if (!FirstTime)
                {
                    sbpath.Remove(0, sbpath.Length);
                    if (Path.Length == 0)
                    {
                        sbpath.AppendFormat("{0}", currenttreenodeelement.GetAttribute("Text"));
                    }
                    else
                    {
                        sbpath.AppendFormat("{0}$AL${1}", Path, currenttreenodeelement.GetAttribute("Text"));
                    }
                    currenttreenodeelement.SetAttribute("Path", sbpath.ToString());

                }

                // Passes the path just built, or an empty one on the first level, down to the
                // children with FirstTime false.
                GenerateAttributePath(currenttreenodeelement, sbpath.ToString(), false);
            }
        }

        /// <summary>
        /// To restrict the selection of activity types
        /// </summary>
        /// <param name="treedoc"></param>
        public void RestrictActivityTypeSelection(ref XmlDocument treedoc, string str_ParentActivityType, Boolean bool_ConsiderICSpecial)
        {
            // Narrows the activity-type tree to the last type in the "$ALP$"-separated parent
            // chain. For "A$ALP$B" the target is NodeData "B".
            XmlNode node = null;
            string[] result = null;
            XmlNode xmlnode = null;
            string[] strParentActivityType_Split = { "$ALP$" };
            string strLastParentActivityType = null;

            result = str_ParentActivityType.Split(strParentActivityType_Split, StringSplitOptions.RemoveEmptyEntries);

            // If the input is empty or holds only separators, result is empty and this index
            // throws.
            strLastParentActivityType = result[result.Length - 1];

            // The first TreeNode under TreeNodes is the wrapper whose contents get replaced below.
            xmlnode = treedoc.SelectSingleNode("TreeNodes/TreeNode");
            // The path starts with "//", so it searches the whole document, not just under
            // xmlnode, and takes the first TreeNode with that NodeData.
            node = xmlnode.SelectSingleNode("//TreeNode[@NodeData=" + ALXmlUtil.GetXpathValueString(strLastParentActivityType) + "]");

            // Without the special flag, a target that has children becomes the only content of the
            // wrapper and is marked not selectable. A target with no children leaves the tree
            // unchanged.
            if (node != null && node.HasChildNodes && !bool_ConsiderICSpecial)
            {
                ((XmlElement)node).SetAttribute("Selectionmode", "None");
                // RemoveAll also strips the wrapper's attributes. A detached target keeps its own
                // subtree, so the OuterXml read on the next line still holds it.
                xmlnode.RemoveAll();
                xmlnode.InnerXml = node.OuterXml;
                return;
            }
            else if (node != null)
            {
                // With the special flag, the target becomes a non-selectable parent of the whole
                // original tree. Its own children are replaced by a copy of the wrapper's content.
                if (bool_ConsiderICSpecial)
                {
                    ((XmlElement)node).SetAttribute("Selectionmode", "None");
                    node.InnerXml = xmlnode.InnerXml;
                    xmlnode.RemoveAll();
                    // The wrapper now holds only this new target copy, which contains the full
                    // original tree.
                    xmlnode.InnerXml = node.OuterXml;

                    // After the rewrite, this path points at the target copy just inserted.
                    xmlnode = treedoc.SelectSingleNode("TreeNodes/TreeNode/TreeNode");
                    // Looks among that copy's direct children for the original target entry so it
                    // can be removed and doesn't appear twice.
                    node = xmlnode.SelectSingleNode("TreeNode[@NodeData=" + ALXmlUtil.GetXpathValueString(strLastParentActivityType) + "]");
                    if (node != null)
                    {
                        xmlnode.RemoveChild(node);
                     }
                }
            }
        }
        /// <summary>
        /// To Create Topic For Activity
        /// </summary>
        /// <param name="suppliedUserID"></param>
        /// <returns></returns>
        public string CreateTopicForActivity(string ActivityID, string SuppliedUserID)
        {
            // Creates a discussion topic tied to an activity and returns whatever
            // Topic.CreateTopic returns. ActivityID "125" gives the title "125_ActivityBudget"
            // under forum relation 4001.
            StringBuilder sb_TopicInput=null;
            string str_InputXMLTopic = null;
            string str_Response = null;
            Topic TopicFacade = null;
            
            try
            { 
                // prepare topic xml
                sb_TopicInput = new StringBuilder();
                // ActivityID fills both the title and the MARKETINGACTIVITY_TOPIC relation, and
                // SuppliedUserID becomes the topic owner.
                sb_TopicInput.AppendFormat ("<TOPIC><TOPICTITLE>{0}_ActivityBudget</TOPICTITLE>\r\n" + 
                                        "                                        <FORUMTOPIC TYPE='Relation'>4001</FORUMTOPIC>\r\n" + 
                                        "                                        <TOPICOWNER TYPE='Relation'>{1}</TOPICOWNER>\r\n" +
                                        "                                        <MARKETINGACTIVITY_TOPIC TYPE='Relation'>{0}</MARKETINGACTIVITY_TOPIC></TOPIC>",ActivityID, SuppliedUserID);

                str_InputXMLTopic = sb_TopicInput.ToString();
                TopicFacade = new Topic(SessionID, UserID, TenantName, CurrentLanguage);
                // The input XML is passed by ref, so CreateTopic may change str_InputXMLTopic.
                str_Response = TopicFacade.CreateTopic(ref str_InputXMLTopic);

                return str_Response;
            }
            catch (Exception exp)
            {
                // Rethrows the same exception object to the caller; nothing is logged or wrapped
                // here.
                throw exp;
            }
        }

        /// <summary>
        /// To get the Fiscal Year.
        /// </summary>
        /// <param name="DataXMLPath"></param>
        /// <param name="str_FiscalYear"></param>
        private void getFiscalYear(string DataXMLPath, ref string str_FiscalYear)
        {
            // Reads the text between the first FISCALYEAR tags of an XML file. If the file doesn't
            // exist, str_FiscalYear keeps the value the caller passed in.
            string xmlcontent = null;

            if (File.Exists(DataXMLPath))
            {
                xmlcontent = File.ReadAllText (DataXMLPath);
              
                str_FiscalYear = ALCommon.GetInnerValue(ref xmlcontent, "<FISCALYEAR>", "</FISCALYEAR>");
            }
        }


        /// <summary>
        /// To Check Forecast Config Files Exist
        /// </summary>
        /// <param name="PassedFiscalYear"></param>
        private string isForecastConfigFilesExist(string PassedFiscalYear, string ForecastDurationType, string PlanForecastDuration, string MALevel1ForecastDuration, string MALevel2ForecastDuration)
        {
            // Returns the error code for the first missing forecast grid configuration file, or
            // null when every needed file is present.
            string configpath = null;
            string ForecastConfigPath = null;
            string ForecastPrefixFile=null;

            ForecastPrefixFile = "ForecastReallocation_GridConfiguration_";

            // File names are appended directly to this path, so it must already end with a
            // directory separator for them to resolve inside that folder.
            configpath = ALSolutionCommon.GetConfigurationPath(this.TenantName, this.SolutionName);

            // "CALENDAR" is matched exactly, case included, and needs only the reallocation grid
            // file. The PERIODWISE checks below ignore case.
            if (ForecastDurationType != null && ForecastDurationType.Equals("CALENDAR"))
            {
                ForecastConfigPath = configpath + ForecastPrefixFile + PassedFiscalYear + ".xml";

                if (!File.Exists(ForecastConfigPath))
                    return "ERR_SP_Forecast_BudgetConfigFilesNotExist"; 
            }
            else
            {
                // Any other duration type, null included, needs the reallocation file first. In
                // this branch the three duration arguments must not be null.
                ForecastConfigPath = configpath + ForecastPrefixFile + PassedFiscalYear + ".xml";

                if (!File.Exists(ForecastConfigPath))
                    return "ERR_SP_Forecast_BudgetConfigFilesNotExist";

                // For year "2024" with Plan set to "periodwise",
                // RCForecastPeriodwiseGridConfig_Plan_2024.xml must exist too.
                if(PlanForecastDuration.Equals("PERIODWISE", StringComparison.CurrentCultureIgnoreCase))
                {
                    ForecastConfigPath = configpath + "RCForecastPeriodwiseGridConfig_Plan_" + PassedFiscalYear + ".xml";

                    if (!File.Exists(ForecastConfigPath))
                        return "ERR_SP_Forecast_ResourceConfigFilesNotExist";
                }

                // If either activity level is period-wise, both the read-only and the edit
                // activity grid files are needed.
                if (MALevel1ForecastDuration.Equals("PERIODWISE", StringComparison.CurrentCultureIgnoreCase) || MALevel2ForecastDuration.Equals("PERIODWISE", StringComparison.CurrentCultureIgnoreCase))
                {
                    ForecastConfigPath = configpath + "RCForecastPeriodwiseGridConfig_Activity_RO_" + PassedFiscalYear  + ".xml";

                    if (!File.Exists(ForecastConfigPath))
                        return "ERR_SP_Forecast_ResourceConfigFilesNotExist";

                    ForecastConfigPath = configpath + "RCForecastPeriodwiseGridConfig_Activity_Edit_" + PassedFiscalYear  + ".xml";

                    if (!File.Exists(ForecastConfigPath))
                        return "ERR_SP_Forecast_ResourceConfigFilesNotExist";
                }
            }

            return null;
        }

        /// <summary>
        /// To Get Foreacst Details
        /// </summary>
        /// <param name="PassedFiscalYear"></param>
        /// <param name="ForecastConfigurationXML"></param>
        /// <returns></returns>
        private string getForecastDetails(string PassedFiscalYear, out string ForecastConfigurationXML)
        {
            // Looks up the four forecast duration and cap fields for a fiscal year. The result XML
            // comes back through ForecastConfigurationXML, and the search's error string is the
            // return value.
            SearchConfiguration objsearchconfig = null;
            StringBuilder sbdetails = null;
            string errorxml = null;
            ForecastConfigurationXML = null;

            if (!string.IsNullOrEmpty(PassedFiscalYear))
            {
                sbdetails = new StringBuilder(1024);
                // Placeholders {0} to {3} carry the session values, and {4} is the fiscal year
                // after XML escaping.
                sbdetails.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>FORECASTCONFIGURATION</TARGETOBJECT>
                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                        <TARGETENTITY>
                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>PLANFORECASTDURATION</FIELDNAME>
                                    <ALIAS>PLANFORECASTDURATION</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>MALEVEL1FORECASTDURATION</FIELDNAME>
                                    <ALIAS>MALEVEL1FORECASTDURATION</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>MALEVEL2FORECASTDURATION</FIELDNAME>
                                    <ALIAS>MALEVEL2FORECASTDURATION</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>VERTICALCAPSALLOWED</FIELDNAME>
                                    <ALIAS>VERTICALCAPSALLOWED</ALIAS>
                                </EXPRESSION>
                            </SELECTLIST>
                            <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>FISCALYEAR</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>
                            </FILTERLIST>
                        </TARGETENTITY>
                    </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, SecurityElement.Escape(PassedFiscalYear));

                objsearchconfig = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                errorxml = objsearchconfig.GetHierarchialData(sbdetails.ToString(), ref ForecastConfigurationXML);
            }
            else
            {
                // An empty fiscal year skips the search, leaves ForecastConfigurationXML null and
                // returns localized error XML.
                errorxml = ALSolutionCommon.PrepareErrorXML("ERR_SP_FiscalYearCannotbeNull", Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_FiscalYearCannotbeNull"));
            }

            return errorxml;
        }

        /// <summary>
        /// To Get Over Forecast Details
        /// </summary>
        /// <param name="FiscalYear"></param>
        /// <param name="IsOverForecastAllowed"></param>
        /// <param name="ShowWarnings"></param>
        /// <param name="ThresholdValue"></param>
        /// <returns></returns>
        public string getOverForecastDetails(string FiscalYear,
                                                out bool IsOverForecastAllowed,
                                                out bool ShowWarnings,
                                                out double ThresholdValue)
        {
            // Reads the over-forecast settings for a fiscal year. The outputs start as false,
            // false and 0, so they keep those values on the empty-year path and on a search error.
            SearchConfiguration objsearchconfig = null;
            StringBuilder sbdetails = null;
            string errorxml = null;
            string ForecastConfigurationXML = null;
            string strOverForecastAllowed = null;
            string strShowWarnings = null;
            string strThresholdValue = null;

            IsOverForecastAllowed = false;
            ShowWarnings = false;
            ThresholdValue = 0;

            if (!string.IsNullOrEmpty(FiscalYear))
            {
                sbdetails = new StringBuilder(1024);
                sbdetails.AppendFormat(@"<SEARCH>
                        <TARGETOBJECT>FORECASTCONFIGURATION</TARGETOBJECT>
                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                        <TARGETENTITY>
                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>OVERFORECASTALLOWED</FIELDNAME>
                                    <ALIAS>OVERFORECASTALLOWED</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>SHOWWARNINGS</FIELDNAME>
                                    <ALIAS>SHOWWARNINGS</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>THRESHOLDVALUE</FIELDNAME>
                                    <ALIAS>THRESHOLDVALUE</ALIAS>
                                </EXPRESSION>                                
                            </SELECTLIST>
                            <FILTERLIST>
                                <FILTER>
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>FISCALYEAR</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>
                            </FILTERLIST>
                        </TARGETENTITY>
                    </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID, SecurityElement.Escape(FiscalYear));

                objsearchconfig = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                errorxml = objsearchconfig.GetHierarchialData(sbdetails.ToString(), ref ForecastConfigurationXML);

                // A search error is returned as is, and the outputs keep their defaults.
                if (!string.IsNullOrEmpty(errorxml))
                {
                    return errorxml;
                }

                // No configuration record means over-forecast is not allowed and warnings are
                // shown, and an error is still returned.
                if (string.IsNullOrEmpty(ForecastConfigurationXML))
                {
                    IsOverForecastAllowed = false;
                    ShowWarnings = true;
                    ThresholdValue = 0;
                    errorxml = ALSolutionCommon.PrepareErrorXML("ERR_SP_Forecast_NoForecastConfigExists", Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_Forecast_NoForecastConfigExists"));
                    return errorxml;
                }

                // Each value is cut out by tag text from the raw result XML rather than parsed as
                // XML.
                strOverForecastAllowed = ALCommon.GetInnerValue(ref ForecastConfigurationXML, "<OVERFORECASTALLOWED>", "</OVERFORECASTALLOWED>");
                strShowWarnings = ALCommon.GetInnerValue(ref ForecastConfigurationXML, "<SHOWWARNINGS>", "</SHOWWARNINGS>");
                strThresholdValue = ALCommon.GetInnerValue(ref ForecastConfigurationXML, "<THRESHOLDVALUE>", "</THRESHOLDVALUE>");

                // Only the exact string "1" counts as true; "true" or "Y" give false.
                if (strOverForecastAllowed == "1")
                {
                    IsOverForecastAllowed = true;
                }
                else
                {
                    IsOverForecastAllowed = false;
                }

                if (strShowWarnings == "1")
                {
                    ShowWarnings = true;
                }
                else
                {
                    ShowWarnings = false;
                }

                if (string.IsNullOrEmpty(strThresholdValue))
                {
                    ThresholdValue = 0;
                }
                else
                {
                    ThresholdValue = Convert.ToDouble(strThresholdValue);
                }
            }
            else
            {
                errorxml = ALSolutionCommon.PrepareErrorXML("ERR_SP_FiscalYearCannotbeNull", Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_FiscalYearCannotbeNull"));
            }

            // On success this is the null or empty value the search returned.
            return errorxml;
        }

        /// <summary>
        /// Loads the invitee list file, sorts its rows by the LOGINNAME column, numbers their Order
        /// attributes 1, 2, 3… in that order and saves over the same file.
        /// </summary>
        public void GetSortedDocument(String InviteeListXMLPath)
        {
            XmlDocument objInviteeList = null;
            XPathNavigator navInviteeList = null;
            XPathExpression objCompileExpression = null;
            XPathNodeIterator navNodesIterator = null;
            XPathNavigator currentNode = null;

            int Order = 1;
 
            objInviteeList = new XmlDocument();
            objInviteeList.Load(InviteeListXMLPath);

            navInviteeList = objInviteeList.CreateNavigator();
            // Rows from every Group are sorted together, so the numbering runs across groups
            // instead of restarting in each one.
            objCompileExpression = navInviteeList.Compile("List/Data/Group/Row");
            // Text sort with upper case first, so for the same letters "Smith" comes before
            // "smith".
            objCompileExpression.AddSort("Column [@Name='LOGINNAME']", XmlSortOrder.Ascending, XmlCaseOrder.UpperFirst, null, XmlDataType.Text);

            navNodesIterator = navInviteeList.Select(objCompileExpression);

            while (navNodesIterator.MoveNext())
            {
                currentNode = navNodesIterator.Current;
                // Rows without an Order attribute are skipped and don't use up a number.
                if (currentNode.MoveToAttribute("Order", ""))
                {
                    currentNode.SetValue(Order.ToString());
                    Order++;
                    // Moves back from the attribute to the row element after writing the number.
                    currentNode.MoveToParent();
                }
            }

            objInviteeList.Save(InviteeListXMLPath);
        }

        /// <summary>
        /// Enum for access level
        /// </summary>
        public enum USERACCESS
        {
            /// <summary>
            /// Underlying values are 0, 1 and 2, so default(USERACCESS) is READ_ACCESS.
            /// </summary>
            READ_ACCESS,
            WRITE_ACCESS,
            NO_ACCESS
        }
    }
}
