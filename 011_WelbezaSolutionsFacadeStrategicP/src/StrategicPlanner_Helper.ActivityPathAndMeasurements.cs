/*
 * Builds XML fragments and search requests for the strategic planner from named hierarchy values,
 * a business-unit value-list file, the solution's search, version and ICM configuration files, and
 * hierarchical searches run through SearchConfiguration. The session fields SessionID, UserID,
 * TenantName and CurrentLanguage go into every facade it creates and every search request it
 * writes, and TenantName with SolutionName locates the configuration files. Two public methods
 * copy MARKETUNIT child values in opposite directions between a personalized configuration string
 * and the business-unit file. GetMeasurements fills a stored search template with the filter lists
 * that the two private ActivityList builders produce from the ICM configuration.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Xml.XPath;
using System.IO;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using System.Xml.Linq;
using System.Linq;
using Welbeza.Solutions.Facade.UGMFacade;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// Helper class to get the values from Database.
    /// </summary>
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        /// <summary>
        /// This is private generic method to return Named hierarchy values. This will be consumed by other methods of this class.
        /// </summary>
        private string getNamedHierarchyValueHelper(string NamedHierarchyName, string ControlType, bool IsObsoleteRequired, bool IsOnlyFirstLevel)
        {
            // Fetches the values of one named hierarchy through NHFacade and turns each
            // NAMEDHIERARCHYVALUE node into one XML element, whose shape is picked by ControlType.
            XmlDocument xmlDoc = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            XPathNodeIterator xpNodeIterateObj = null;
            NHFacade nhFacadeObj = null;
            StringBuilder stbDisplayValueList = null;
            string Strvalue = null;
            string strSearchResult = null;

            nhFacadeObj = new NHFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
            strSearchResult = nhFacadeObj.GetNamedHierarchyValues(NamedHierarchyName, IsObsoleteRequired, IsOnlyFirstLevel, ref Strvalue);
            // A non-empty status string from the facade counts as failure, and so does an empty
            // value XML; both give null. That differs from an empty string, which means the call
            // worked but produced no elements.
            if (!string.IsNullOrEmpty(strSearchResult) || string.IsNullOrEmpty(Strvalue)) { return null; }


            xpDoc = new XPathDocument(new StringReader(Strvalue));
            xpNav = xpDoc.CreateNavigator();

            //Get the Searchconfiguration. Based on this, identify whether it is Status Field or not
            xmlDoc = new XmlDocument();
            // The same XML is parsed a second time as an XmlDocument only so
            // GetNameHierarchyStatusKey can read it. Its result is stored in IsStatusField as a
            // side effect, before any element is built.
            xmlDoc.Load(new StringReader(Strvalue));
            IsStatusField = GetNameHierarchyStatusKey(xmlDoc);
            xpNodeIterateObj = xpNav.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");
            stbDisplayValueList = new StringBuilder();

            while (xpNodeIterateObj.MoveNext())
            {
                // ControlType is compared in upper case, so "form" and "Form" both match, and it
                // must not be null. An unrecognised type appends nothing, so the method then
                // returns an empty string.
                switch (ControlType.ToUpper())
                {
                    case "FORM":
                        // FORM output is an Item with child elements, e.g.
                        // <Item><DisplayValue>North</DisplayValue><Value>42</Value></Item>, built
                        // from the trimmed and escaped NAME and NAMEDHIERARCHYID.
                        stbDisplayValueList.Append(string.Concat("<Item><DisplayValue>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpNodeIterateObj.Current.SelectSingleNode("NAME").Value), "</DisplayValue><Value>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpNodeIterateObj.Current.SelectSingleNode("NAMEDHIERARCHYID").Value), "</Value></Item>"));
                        break;
                    case "LIST":
                        // LIST output carries the same two values as the Text and Value attributes
                        // of one self-closing Item element.
                        stbDisplayValueList.Append(string.Concat("<Item Text=\"", ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpNodeIterateObj.Current.SelectSingleNode("NAME").Value), "\" Value=\"", ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpNodeIterateObj.Current.SelectSingleNode("NAMEDHIERARCHYID").Value), "\"/>"));
                        break;
                    case "PREDEFINEDSEARCH":
                        // The dicStatusKey lookup uses the raw NAME, while the XML written out
                        // uses the trimmed and escaped NAME. A name with surrounding spaces
                        // therefore has to appear in the dictionary with those spaces.
                        if (dicStatusKey.ContainsKey(xpNodeIterateObj.Current.SelectSingleNode("NAME").Value))
                        {
                            // Status filter values carry the resource label key so that their display text can be replaced
                            stbDisplayValueList.AppendFormat("<FilterValue DisplayTextID='{1}'><Value>{0}</Value><DisplayValue>{0}</DisplayValue></FilterValue>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpNodeIterateObj.Current.SelectSingleNode("NAME").Value), dicStatusKey[xpNodeIterateObj.Current.SelectSingleNode("NAME").Value]);
                            // Inside the switch, continue moves on to the next hierarchy value,
                            // which skips the plain FilterValue below, just as break would.
                            continue;
                        }
                        stbDisplayValueList.AppendFormat("<FilterValue><Value>{0}</Value><DisplayValue>{0}</DisplayValue></FilterValue>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpNodeIterateObj.Current.SelectSingleNode("NAME").Value));
                        break;
                    default:
                        break;
                }
            }

            // The result is a list of sibling elements with no root element, so the caller has to
            // wrap it before parsing it.
            return stbDisplayValueList.ToString();
        }

        /// <summary>
        /// Copies each non-empty Value from the business-unit file into the MARKETUNIT filter of
        /// the personalized configuration, as a ChildValues element under the FilterValue with the
        /// same ID. It returns the input unchanged when the file does not exist.
        /// </summary>
        public string UpdatePersonalizedXMLFromBusinessUnitValueList(string str_PersonalizedXML, string str_BUFilePath)
        {
            XmlDocument xmlPersDoc = null;
            XPathDocument xPathDocObj = null;
            XPathNavigator navObj = null;
            XmlElement unitElement = null;
            XmlElement unitDetailElement = null;
            XPathNodeIterator nodIterCurrentChildItem = null;

            if (File.Exists(str_BUFilePath))
            {
                xmlPersDoc = new XmlDocument();
                xmlPersDoc.LoadXml(str_PersonalizedXML);

                xPathDocObj = new XPathDocument(str_BUFilePath);
                navObj = xPathDocObj.CreateNavigator();

                // Only the first PredefinedFilter that has a MARKETUNIT filter is updated; without
                // one, the XML is re-serialised with no changes.
                unitElement = (XmlElement)xmlPersDoc.SelectSingleNode("CONFIGURATION/PredefinedSearch/PredefinedFilters/PredefinedFilter/Filter[@Name='MARKETUNIT']/FilterValueList");
                if (unitElement != null)
                {
                    nodIterCurrentChildItem = navObj.Select("ValueList/Value");
                    foreach (XPathNavigator childItem in nodIterCurrentChildItem)
                    {
                        // Values with no content are skipped, so FilterValues without children get
                        // no empty ChildValues element.
                        if (!String.IsNullOrEmpty(childItem.InnerXml))
                        {
                            // The ID is placed inside the XPath predicate as it is, so it is
                            // matched literally against FilterValue/@ID.
                            unitDetailElement = (XmlElement)unitElement.SelectSingleNode("FilterValue[@ID='" + childItem.GetAttribute("ID", "") + "']");
                            if (unitDetailElement != null)
                            {
                                // Existing content is kept and a new ChildValues element is
                                // appended. The method does not look for an earlier ChildValues
                                // element, so running it twice on the same XML leaves two.
                                unitDetailElement.InnerXml = unitDetailElement.InnerXml + "<ChildValues>" + childItem.InnerXml + "</ChildValues>";
                            }
                        }
                    }
                }

                return xmlPersDoc.InnerXml;
            }
            else
            {
                return str_PersonalizedXML;
            }
        }

        /// <summary>
        /// The reverse of UpdatePersonalizedXMLFromBusinessUnitValueList: the content of each
        /// ChildValues element in the personalized MARKETUNIT filter is written back into the
        /// file's Value with the same ID.
        /// </summary>
        public void UpdateBusinessUnitValueListFromPersonalizedXML(string str_PersonalizedXML, string str_BUFilePath)
        {
            XmlDocument xmlDoc = null;
            XPathDocument xPathDocObj = null;
            XPathNavigator navObj = null;
            XPathNodeIterator nodIterChildValue = null;
            XmlElement unitDetailElement = null;
            XmlElement unitElement = null;

            if (File.Exists(str_BUFilePath))
            {
                xmlDoc = new XmlDocument();
                xmlDoc.Load(str_BUFilePath);

                xPathDocObj = new XPathDocument(new StringReader(str_PersonalizedXML));
                navObj = xPathDocObj.CreateNavigator();

                unitElement = (XmlElement)xmlDoc.SelectSingleNode("ValueList");
                if (unitElement != null)
                {
                    // The [ChildValues] predicate limits the loop to FilterValues that have a
                    // ChildValues child, so Values with no edited children keep their content in
                    // the file.
                    nodIterChildValue = navObj.Select("CONFIGURATION/PredefinedSearch/PredefinedFilters/PredefinedFilter/Filter[@Name='MARKETUNIT']/FilterValueList/FilterValue[ChildValues]");
                    foreach (XPathNavigator childItem in nodIterChildValue)
                    {
                        unitDetailElement = (XmlElement)unitElement.SelectSingleNode("Value[@ID='" + childItem.GetAttribute("ID", "") + "']");
                        if (unitDetailElement != null)
                        {
                            // The file Value's content is replaced, not appended. This keeps the
                            // file in the flat form that the other method wraps in ChildValues.
                            unitDetailElement.InnerXml = childItem.SelectSingleNode("ChildValues").InnerXml;
                        }
                    }
                }
                // The file is rewritten whenever it exists, even when nothing matched.
                xmlDoc.Save(str_BUFilePath);
            }
        }

        /// <summary>
        /// Sets ActivityPath to a plan's title when PlanID is given. Otherwise it sets ActivityPath
        /// to a "$ALP$"-separated path from the plan through each ancestor activity down to the
        /// activity itself, found with one nested hierarchical search. On search failure
        /// ActivityPath is left as passed in.
        /// </summary>
        public void AddMarketingActivityPath(ref string ActivityPath, string PlanID, string MarketingActivityID, ulong ActivityLevel)
        {
            SearchConfiguration searchConfig_Obj = null;
            StringBuilder stbSearchXML = null, stbPlanRelation = null;
            string strSearchResult = null, strResult = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null, xpNode = null;
            StringBuilder strTempResult = null, stbHieRelation = null;
            string[] strParent = null;
            XPathNavigator xpActName = null;
            XPathNodeIterator xpNavIter = null;
            XPathNavigator xpNavPlanName = null;
            int Pos = 0;
            StringBuilder strReplaceHierachyStub = null;
            searchConfig_Obj = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
            stbPlanRelation = new StringBuilder();
            stbSearchXML = new StringBuilder();
            stbHieRelation = new StringBuilder();
            strTempResult = new StringBuilder();
            strReplaceHierachyStub = new StringBuilder();
            if (!string.IsNullOrEmpty(PlanID))
            {
                stbSearchXML.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>PLAN</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{4}'/>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <FILTERLIST>			                                            
	                                                <FILTER>
		                                                <FILTERID>1</FILTERID>
		                                                <EXPRESSION>PLANID</EXPRESSION>
		                                                <OPERATOR>EQUALTO</OPERATOR>
		                                                <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
		                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                </FILTER>
                                                </FILTERLIST> 
                                                <SELECTLIST>
	                                                <EXPRESSION>
		                                                <FIELDNAME>TITLE</FIELDNAME>
		                                                <ALIAS>TITLE</ALIAS>
	                                                </EXPRESSION>			                                                                                                    
                                                </SELECTLIST>      
                                            </TARGETENTITY>
                                            </SEARCH>", CurrentLanguage, TenantName, UserID, PlanID,SessionID);
                strSearchResult = searchConfig_Obj.GetHierarchialData(stbSearchXML.ToString(), ref strResult);
                if (strSearchResult == null)
                {
                    xpDoc = new XPathDocument(new StringReader(strResult));
                    xpNav = xpDoc.CreateNavigator();
                    // The first TITLE anywhere in the result is used. When there is none, or the
                    // search returns a status, the method falls out with ActivityPath unchanged.
                    xpNode = xpNav.SelectSingleNode("//TITLE");
                    if (xpNode != null)
                    {
                        ActivityPath = xpNode.Value;
                        return;
                    }
                }
            }
            else
            {
                // ActivityLevel counts the activity itself, so a level-3 activity has two ancestor
                // activities and needs two name slots.
                strParent = new string[ActivityLevel - 1];
                stbPlanRelation.AppendFormat(@"<RELATIONSHIP NAME='MARKETING_ACTIVITIES_FOR_PLAN'>
                                            <SELECTLIST>
	                                            <EXPRESSION>
		                                            <FIELDNAME>PLANID</FIELDNAME>
		                                            <ALIAS>PLANID</ALIAS>
	                                            </EXPRESSION>			                                            
                                                <EXPRESSION>
		                                            <FIELDNAME>TITLE</FIELDNAME>
		                                            <ALIAS>TITLE</ALIAS>
	                                            </EXPRESSION>
                                            </SELECTLIST>   
                                            </RELATIONSHIP>",UserID);

                // $AL$ is where the next level up is nested. Each copy of this relationship holds
                // its own $AL$, so repeated substitution builds a chain of parent lookups.
                stbHieRelation.AppendFormat(@"<RELATIONSHIP NAME='MARKETINGACTIVITY_HIERARCHY' HIERARCHY='BOTTOMUP'>
                                                <SELECTLIST>
	                                                <EXPRESSION>
		                                                <FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>
		                                                <ALIAS>MARKETINGACTIVITYID</ALIAS>
	                                                </EXPRESSION>			                                            
                                                    <EXPRESSION>
		                                                <FIELDNAME>NAME</FIELDNAME>
		                                                <ALIAS>NAME</ALIAS>
	                                                </EXPRESSION>
                                                    <EXPRESSION>
		                                                <FIELDNAME>ACTIVITYLEVEL</FIELDNAME>
		                                                <ALIAS>ACTIVITYLEVEL</ALIAS>
	                                                </EXPRESSION>
                                                </SELECTLIST>   
                                                $AL$
                                            </RELATIONSHIP>",UserID);

                stbSearchXML.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{4}'/>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <FILTERLIST>			                                            
	                                                <FILTER>
		                                                <FILTERID>1</FILTERID>
		                                                <EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
		                                                <OPERATOR>EQUALTO</OPERATOR>
		                                                <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
		                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                </FILTER>
                                                </FILTERLIST> 
                                                <SELECTLIST>
	                                                <EXPRESSION>
		                                                <FIELDNAME>NAME</FIELDNAME>
		                                                <ALIAS>NAME</ALIAS>
	                                                </EXPRESSION>			                                                                                                    
                                                </SELECTLIST>   
                                                    $ALACTIVITYRELATIONAL$
                                                    $ALPLANRELATIONAL$
                                            </TARGETENTITY>
                                            </SEARCH>", CurrentLanguage, TenantName, UserID, MarketingActivityID, SessionID);

                // A level-1 activity has no parent activity, so the plan relationship is attached
                // directly to it and the hierarchy slot is blanked.
                if (ActivityLevel == 1)
                {
                    stbSearchXML = stbSearchXML.Replace("$ALACTIVITYRELATIONAL$", " ");
                    stbSearchXML = stbSearchXML.Replace("$ALPLANRELATIONAL$", stbPlanRelation.ToString());
                }
                else
                {
                    // Example for ActivityLevel 3: count 1 writes H($AL$), and count 2 replaces
                    // $AL$ with another H, giving H(H($AL$)). The line after the loop then puts
                    // the plan relationship in the last $AL$, giving H(H(P)).
                    for (ulong count = 1; count < ActivityLevel; count++)
                    {
                        if (count == 1)
                        {
                            strReplaceHierachyStub.Append(stbHieRelation.ToString());
                        }
                        else
                        {
                            strReplaceHierachyStub = strReplaceHierachyStub.Replace("$AL$", stbHieRelation.ToString());

                        }
                    }
                    // The plan relationship closes the chain at the top-most activity, so the plan
                    // title is read from the outermost ancestor.
                    strReplaceHierachyStub = strReplaceHierachyStub.Replace("$AL$", stbPlanRelation.ToString());
                    stbSearchXML = stbSearchXML.Replace("$ALACTIVITYRELATIONAL$", strReplaceHierachyStub.ToString());
                    stbSearchXML = stbSearchXML.Replace("$ALPLANRELATIONAL$", " ");
                }
                strSearchResult = searchConfig_Obj.GetHierarchialData(stbSearchXML.ToString(), ref strResult);
                if (strSearchResult == null)
                {
                    xpDoc = new XPathDocument(new StringReader(strResult));
                    xpNav = xpDoc.CreateNavigator();
                    // The plan title comes first in the path, followed by the separator.
                    xpActName = xpNav.SelectSingleNode("//MARKETING_ACTIVITIES_FOR_PLAN/PLAN/TITLE");
                    if (xpActName != null)
                    {
                        strTempResult.Append(xpActName.Value);
                        strTempResult.Append("$ALP$");
                    }
                    xpNavIter = xpNav.Select("//MARKETINGACTIVITY_HIERARCHY/MARKETINGACTIVITY/NAME");
                    if (xpNavIter != null && xpNavIter.Count > 0)
                    {
                        while (xpNavIter.MoveNext())
                        {

                            // Names are collected in document order, nearest parent first, because
                            // each ancestor is nested inside the one below it. A result with more
                            // names than ActivityLevel - 1 would overrun the array.
                            strParent[Pos++] = xpNavIter.Current.Value;

                        }
                    }
                    if (xpNavIter.Count > 0)
                    {
                        // Reading the array backwards puts the top-most ancestor first. If fewer
                        // names came back, the unset null slots add only a separator.
                        for (int count = strParent.Length - 1; count >= 0; count--)
                        {
                            strTempResult.Append(strParent[count] + "$ALP$");
                        }
                    }
                    // This path is relative to the root, so it matches only the target activity's
                    // own NAME and not the nested ancestor names.
                    xpNavPlanName = xpNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY/NAME");
                    if (xpNavPlanName != null)
                    {
                        strTempResult.Append(xpNavPlanName.Value);
                    }
                    // Example: plan "FY Plan", grandparent "Launch", parent "Email", activity
                    // "Wave 1" give "FY Plan$ALP$Launch$ALP$Email$ALP$Wave 1".
                    ActivityPath = strTempResult.ToString();
                }
            }
        }

        /// <summary>
        /// Appends ",&lt;content&gt;" to str_FilterXml when the value list has a Value with the
        /// given ID and non-empty content. Otherwise the builder is left as it was.
        /// </summary>
        private void AddChildFilterValues(string str_ID, XPathNavigator xpNav_NamedHierarchyValueList, ref StringBuilder str_FilterXml)
        {
            XPathNavigator childValueList = null;

            childValueList = xpNav_NamedHierarchyValueList.SelectSingleNode("ValueList/Value[@ID='" + str_ID + "']");

            if (childValueList != null && !String.IsNullOrEmpty(childValueList.InnerXml))
            {
                str_FilterXml.AppendFormat(",{0}", childValueList.InnerXml);
            }

        }

        /// <summary>
        /// Passes the entity collection XML to PlannerServiceObj.UpdateEntities. Any change that
        /// call makes to the XML reaches the caller through the ref parameter, and its status
        /// string is returned.
        /// </summary>
        public string UpdateEntities(ref string EntityCollectionXML)
        {
            string strSearchResult = null;
            strSearchResult = PlannerServiceObj.UpdateEntities(ref EntityCollectionXML);
            return strSearchResult;
        }

        /// <summary>
        /// For each top-level FACETTYPE in the ICM configuration whose RELATIONSHIPNAME is not yet
        /// in the MARKETINGACTIVITY relationship list of the version configuration file, adds a
        /// RELATIONSHIP element, then saves the file.
        /// </summary>
        public void UpdateSolutionConfiguration(XPathNavigator xpNav_ICMConfig)
        {
            XPathNodeIterator nodeIter = null, nodeIter1 = null;
            XPathNodeIterator nodeIter2 = null;
            string strXmlPath = null;
            XmlDocument solConfigxmlDoc = null;
            XPathNavigator xpNavSolConfigXmlDoc = null;
            XPathNavigator xPathNav_MarkActRelationList = null;
            StringBuilder sbRelationships = null;

            nodeIter2 = xpNav_ICMConfig.Select("ACTIVITYTYPES/ACTIVITYTYPE/NHVALUE");
            sbRelationships = new StringBuilder(100);
            if (nodeIter2.Count > 0)
            {
                sbRelationships.Remove(0, sbRelationships.Length);
            }
            else
            {
                sbRelationships.Remove(0, sbRelationships.Length);
            }
            strXmlPath = ALSolutionCommon.GetConfigurationXMLPath(this.TenantName, this.SolutionName, "", "VersionConfiguration");
            solConfigxmlDoc = new XmlDocument();
            solConfigxmlDoc.Load(strXmlPath);
            xpNavSolConfigXmlDoc = solConfigxmlDoc.CreateNavigator();
            nodeIter1 = xpNav_ICMConfig.Select("FACETTYPES/FACETTYPE");
            // The version configuration must contain this node; the loop and the AppendChild call
            // below use it without a null check.
            xpNavSolConfigXmlDoc = xpNavSolConfigXmlDoc.SelectSingleNode("VERSIONCONFIGURATION/ENTITYNAME[@name='MARKETINGACTIVITY']/RELATIONSHIPLIST");
            while (nodeIter1.MoveNext())
            {
                // The name goes through ALXmlUtil.GetXpathValueString, not plain quotes, to
                // produce the XPath literal; relationships that already exist are skipped, so a
                // repeat run does not add duplicates.
                xPathNav_MarkActRelationList = xpNavSolConfigXmlDoc.SelectSingleNode("RELATIONSHIP[@NAME = " + ALXmlUtil.GetXpathValueString(nodeIter1.Current.SelectSingleNode("RELATIONSHIPNAME").Value) + "]");
                if (xPathNav_MarkActRelationList == null)
                {
                    // Only one nesting level is written: each direct child FACETTYPE becomes a
                    // self-closing RELATIONSHIP, and deeper facet types are not read.
                    sbRelationships.Append("<RELATIONSHIP NAME='" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(nodeIter1.Current.SelectSingleNode("RELATIONSHIPNAME").Value) + "'>");
                    nodeIter = nodeIter1.Current.Select("FACETTYPES/FACETTYPE");
                    foreach (XPathNavigator nav in nodeIter)
                    {
                        sbRelationships.Append("<RELATIONSHIP NAME='" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(nav.SelectSingleNode("RELATIONSHIPNAME").Value) + "'/>");
                    }
                    sbRelationships.Append("</RELATIONSHIP>");
                }
            }
            // All new relationships are gathered as one XML fragment and appended in a single
            // call. The navigator comes from an XmlDocument, so the edit changes solConfigxmlDoc,
            // which is then saved over the same path.
            xpNavSolConfigXmlDoc.AppendChild(sbRelationships.ToString());
            solConfigxmlDoc.Save(strXmlPath);
        }

        /// <summary>
        /// Runs the measurement search stored in the solution's search configuration after filling
        /// its session and filter placeholders. The search status is returned and the data comes
        /// back through strSearchResult.
        /// </summary>
        public string GetMeasurements(string strGetfor, string ICMConfigID, ref string strSearchResult)
        {
            string SearchResult = null;
            string strXmlPath = null;
            XPathDocument xPathDoc = null;
            XPathNavigator xPathNav = null, xPathNav1 = null;
            string SxmlForFactTypes = null;
            SearchConfiguration solSearchObj = null;
            string strFilterList = null, StrRelFilterList = null;

            // Uses the solution-only search configuration file
            strXmlPath = ALSolutionCommon.GetConfigurationXMLPath(this.TenantName, this.SolutionName, "", "NSearchConfiguration");
            xPathDoc = new XPathDocument(strXmlPath);
            xPathNav = xPathDoc.CreateNavigator();
            // The configuration name is matched exactly as written. If it is missing the method
            // returns null and leaves strSearchResult untouched.
            xPathNav1 = xPathNav.SelectSingleNode("SEARCHCOLLECTION/CONFIGURATION[@Name='ICM_SearcnMeasurementConfig']");
            if (xPathNav1 != null)
            {
                SxmlForFactTypes = xPathNav1.InnerXml;
                SxmlForFactTypes = SxmlForFactTypes.Replace("$USERID$", UserID);
                SxmlForFactTypes = SxmlForFactTypes.Replace("$SESSIONID$", this.SessionID);
                SxmlForFactTypes = SxmlForFactTypes.Replace("$LANGUAGE$", CurrentLanguage);
                SxmlForFactTypes = SxmlForFactTypes.Replace("$TENANTNAME$", TenantName);
                // strGetfor must not be null. CONFIGURED filters on the configured activity types
                // both directly and through the relationship, ADDNEW only through the
                // relationship, and any other value uses only the deleted and obsolete filters.
                if (strGetfor.ToUpper().Equals("CONFIGURED"))
                {
                    strFilterList = GetConfiguredActivityList(strGetfor, ICMConfigID);
                    // Activity types inside the direct filter list are joined with OR. A
                    // configuration with no activity types yields null here, and the placeholder
                    // is then just removed.
                    SxmlForFactTypes = SxmlForFactTypes.Replace("$FILTERLIST$", strFilterList == null ? "" : strFilterList.Replace("$RELNAME$", "").Replace("$FILTEROP$", "OR"));
                    StrRelFilterList = GetConfiguredActivityList_Relations(strGetfor, ICMConfigID);
                    // Activity types in the relationship filter list are joined with AND, so the
                    // combination requires every configured activity type.
                    SxmlForFactTypes = SxmlForFactTypes.Replace("$FILTERLISTREL$", StrRelFilterList.Replace("$FILTEROP$", "AND"));

                }
                else
                    if (strGetfor.ToUpper().Equals("ADDNEW"))
                    {
                        SxmlForFactTypes = SxmlForFactTypes.Replace("$FILTERLIST$", "");                        
                        StrRelFilterList = GetConfiguredActivityList_Relations(strGetfor, ICMConfigID);
                        SxmlForFactTypes = SxmlForFactTypes.Replace("$FILTERLISTREL$", StrRelFilterList.Replace("$FILTEROP$", "AND"));

                    }
                    else
                    {
                        // The relationship list for other modes has no activity-type filters and
                        // so no $FILTEROP$ token, which is why no replacement is needed.
                        SxmlForFactTypes = SxmlForFactTypes.Replace("$FILTERLIST$", "");
                        StrRelFilterList = GetConfiguredActivityList_Relations(strGetfor, ICMConfigID);
                        SxmlForFactTypes = SxmlForFactTypes.Replace("$FILTERLISTREL$", StrRelFilterList);
                    }



                solSearchObj = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                SearchResult = solSearchObj.GetHierarchialData(SxmlForFactTypes, ref strSearchResult);
            }

            // The search helper's null status means success elsewhere in this class, so a null
            // return here can mean either success or a missing configuration node.
            return SearchResult;
        }

        /// <summary>
        /// To construct search XML Based on configured Activity List
        /// </summary>
        private string GetConfiguredActivityList(string strGetfor, string ICMConfigID)
        {
            // Builds a FILTERLIST with a CATEGORYTYPE = ACTIVITYTYPE filter plus one CATEGORYVALUE
            // filter per NHVALUE of the chosen ICM configuration. The operator between values is
            // left as the $FILTEROP$ token for the caller to fill in.
            StringBuilder sbFilterList = null;
            StringBuilder sbFilterListFinal = null;
            string strXmlPath = null;
            XPathDocument xPathDoc = null;
            XPathNavigator xPathNav = null;
            XPathNodeIterator xPathNode = null;
            int iJoinCount = 1;
            string strCondition = null;
            string strConjunction = null;
            strCondition = "EQUALTO"; strConjunction = "$FILTEROP$";
            strXmlPath = ALSolutionCommon.GetConfigurationXMLPath(this.TenantName, this.SolutionName, "", "ICMConfiguration");
            xPathDoc = new XPathDocument(strXmlPath);
            xPathNav = xPathDoc.CreateNavigator();
            // A configuration with the given ID must exist; if it does not, the next Select is
            // called on null.
            xPathNav = xPathNav.SelectSingleNode("ICMCONFIGURATION/CONFIGURATION[CONFIGURATIONID='" + ICMConfigID + "']");
            xPathNode = xPathNav.Select("ACTIVITYTYPES/ACTIVITYTYPE/NHVALUE");
            // With no activity types there is nothing to filter on, so null is returned rather
            // than an empty list.
            if (xPathNode.Count > 0)
            {
                sbFilterListFinal = new StringBuilder(100);
                sbFilterList = new StringBuilder(1000);
                sbFilterList.Append(@"<FILTERLIST>                                       
                                        <FILTER>
                                            <EXPRESSION>CATEGORYTYPE</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>ACTIVITYTYPE</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            <FILTERID>1</FILTERID>                                           
                                        </FILTER>");
                sbFilterListFinal.Append("<FILTERCOMBINATION>((1)AND(");
                while (xPathNode.MoveNext())
                {
                    // Filter IDs start at 2 because ID 1 is the category-type filter; the
                    // pre-increment gives the first value ID 2, the next ID 3, and so on.
                    sbFilterList.AppendFormat(@"
                                            <FILTER>
                                                <FILTERID>{0}</FILTERID>
                                                <OPERATOR>{1}</OPERATOR>
                                                <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                                <EXPRESSION>CATEGORYVALUE</EXPRESSION>", (iJoinCount = iJoinCount + 1), strCondition);
                    sbFilterList.Append("<EXPRESSIONVALUE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xPathNode.Current.Value) + "</EXPRESSIONVALUE>");
                    sbFilterList.Append("</FILTER>");
                    // Example combinations: two values give ((1)AND((2)$FILTEROP$ (3))), and a
                    // single value gives ((1)AND(2)).
                    if (xPathNode.CurrentPosition > 1)
                    {
                        sbFilterListFinal.AppendFormat("{0} ({1})", strConjunction, iJoinCount);
                    }
                    else if (xPathNode.Count != 1)
                    {
                        sbFilterListFinal.AppendFormat("({0})", iJoinCount);
                    }
                    else
                    {
                        sbFilterListFinal.AppendFormat("{0}", iJoinCount);
                    }
                }
                sbFilterListFinal.Append("))</FILTERCOMBINATION>");
                sbFilterList.Append(sbFilterListFinal.ToString());
                sbFilterList.Append("</FILTERLIST>");
                return sbFilterList.ToString();
            }
            return null;
        }

        /// <summary>
        /// Always returns a FILTERLIST that excludes deleted and obsolete records. For CONFIGURED
        /// or ADDNEW with configured activity types, it also adds the activity-type filters applied
        /// through MEASUREMENTTYPE_CATEGORIES. The ICM configuration is read in every mode, so it
        /// must exist even when its values are not used.
        /// </summary>
        private string GetConfiguredActivityList_Relations(string strGetfor, string ICMConfigID)
        {
            StringBuilder sbFilterList = null;
            StringBuilder sbFilterListFinal = null;
            string strXmlPath = null;
            XPathDocument xPathDoc = null;
            XPathNavigator xPathNav = null;
            XPathNodeIterator xPathNode = null;
            int iJoinCount = 3;
            string strCondition = null;
            string strConjunction = null;
            strCondition = "EQUALTO"; strConjunction = "$FILTEROP$";
            strXmlPath = ALSolutionCommon.GetConfigurationXMLPath(this.TenantName, this.SolutionName, "", "ICMConfiguration");
            xPathDoc = new XPathDocument(strXmlPath);
            xPathNav = xPathDoc.CreateNavigator();
            xPathNav = xPathNav.SelectSingleNode("ICMCONFIGURATION/CONFIGURATION[CONFIGURATIONID='" + ICMConfigID + "']");
            xPathNode = xPathNav.Select("ACTIVITYTYPES/ACTIVITYTYPE/NHVALUE");
            
            sbFilterListFinal = new StringBuilder(100);
            sbFilterList = new StringBuilder(1000);
            sbFilterList.Append(@"<FILTERLIST>                                       
                                     <FILTER>
                                        <EXPRESSION>MARKEDDELETED</EXPRESSION>
                                        <OPERATOR>NOTEQUALTO</OPERATOR>
                                        <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        <FILTERID>1</FILTERID>                                          
                                    </FILTER>
                                     <FILTER>
                                        <EXPRESSION>ISOBSOLETE</EXPRESSION>
                                        <OPERATOR>NOTEQUALTO</OPERATOR>
                                        <EXPRESSIONVALUE>Yes</EXPRESSIONVALUE>
                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        <FILTERID>2</FILTERID>                                            
                                    </FILTER>");
            // The combination is left open here, and the closing parenthesis is added after the
            // optional activity-type part.
            sbFilterListFinal.Append("<FILTERCOMBINATION>((1)AND(2)");
            if (strGetfor.ToUpper().Equals("CONFIGURED") || strGetfor.ToUpper().Equals("ADDNEW"))
            {
                if (xPathNode.Count > 0)
                {
                    sbFilterList.Append(@"<FILTER>
                                            <EXPRESSION>CATEGORYTYPE</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>ACTIVITYTYPE</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            <FILTERID>3</FILTERID>
                                            <RELATIONSHIPNAME>MEASUREMENTTYPE_CATEGORIES</RELATIONSHIPNAME>
                                        </FILTER>");
                    // Filter 3 restricts related categories to ACTIVITYTYPE, and the value filters
                    // start at ID 4 because iJoinCount begins at 3.
                    sbFilterListFinal.Append("AND(3)AND(");
                    while (xPathNode.MoveNext())
                    {
                        sbFilterList.AppendFormat(@"
                                                <FILTER>
                                                    <FILTERID>{0}</FILTERID>
                                                    <OPERATOR>{1}</OPERATOR>
                                                    <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                                    <EXPRESSION>CATEGORYVALUE</EXPRESSION>
                                                    <RELATIONSHIPNAME>MEASUREMENTTYPE_CATEGORIES</RELATIONSHIPNAME>", (iJoinCount = iJoinCount + 1), strCondition);
                        sbFilterList.Append("<EXPRESSIONVALUE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xPathNode.Current.Value) + "</EXPRESSIONVALUE>");
                        sbFilterList.Append("</FILTER>");
                        if (xPathNode.CurrentPosition > 1)
                        {
                            sbFilterListFinal.AppendFormat("{0} ({1})", strConjunction, iJoinCount);
                        }
                        else if (xPathNode.Count != 1)
                        {
                            sbFilterListFinal.AppendFormat("({0})", iJoinCount);
                        }
                        else
                        {
                            sbFilterListFinal.AppendFormat("{0}", iJoinCount);
                        }
                    }
                    sbFilterListFinal.Append(")");
                }
            }                         
            // Example: two values give ((1)AND(2)AND(3)AND((4)$FILTEROP$ (5))), and no values or
            // another mode give ((1)AND(2)).
            sbFilterListFinal.Append(")</FILTERCOMBINATION>");
            sbFilterList.Append(sbFilterListFinal.ToString());
            sbFilterList.Append("</FILTERLIST>");
            return sbFilterList.ToString();
        }
        
        /// <summary>
        /// Method to split a filter on ACTIVITYNUMBER holding several comma separated numbers into one filter per number
        /// </summary>
        private string UpdateFilterXML_AddActivityNoFilters(string FilterXML)
        {
            // Only the first FILTER whose EXPRESSION is ACTIVITYNUMBER is handled; the rest of the
            // filter XML is left in place but is returned re-serialised by XElement.
            XElement XmlDoc = null;
            XElement XmlDocFilter = null;
            XElement XmlDocExpression = null;
            string SearchKeywords = null;
            string ActivityNumbers = null;
            string[] activitynumberarray = null;
            XElement XmlDocFilterReplica = null;
            bool IsToBeRemoved = true;
            int FilterID = 0;
            XElement XmlDocFilterID = null;            
            XmlDoc = XElement.Load(System.Xml.XmlReader.Create(new StringReader(FilterXML)));
            if (XmlDoc != null)
            {
                XmlDocExpression = XmlDoc.XPathSelectElement("FILTER/EXPRESSION[text()='ACTIVITYNUMBER']");
                if (XmlDocExpression != null)
                {
                    XmlDocFilter = XmlDocExpression.Parent;
                    // The "replica" is the same element as the original filter, not a copy; copies
                    // come only from the Add call below.
                    XmlDocFilterReplica = XmlDocFilter;
                    XmlDocFilterID = XmlDocFilter.Element("FILTERID");
                    if (XmlDocFilterID != null)
                    {
                        // New IDs start two above the original filter's ID. For example, FILTERID
                        // 1 with "10,20" gives filters with ID 3 for 10 and ID 4 for 20.
                        FilterID = Convert.ToInt32(XmlDocFilterID.Value) + 2;
                    }

                    XmlDocExpression = XmlDocFilter.Element("EXPRESSIONVALUE");
                    if (XmlDocExpression != null)
                    {
                        ActivityNumbers = XmlDocExpression.Value;                        
                        SearchKeywords = ActivityNumbers;

                        SearchKeywords = SearchKeywords.Trim();

                        // This check uses the trimmed value without empty entries, so a value of
                        // only spaces or commas keeps the original filter as it is.
                        activitynumberarray = SearchKeywords.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if(activitynumberarray.Length > 0)
                        {                            
                            // The value is split again, untrimmed and keeping empty entries, so
                            // "10" alone keeps the original filter while "10," still splits.
                            // Pieces keep their spaces, so "10, 20" yields " 20".
                            activitynumberarray = ActivityNumbers.Split(',');
                            if (activitynumberarray.Length == 1)
                            {
                                IsToBeRemoved = false;
                            }
                            if (IsToBeRemoved)
                            {
                                foreach (string strActivityNumber in activitynumberarray)
                                {
                                    if (!string.IsNullOrEmpty(strActivityNumber))
                                    {
                                        XmlDocFilterReplica.Element("EXPRESSIONVALUE").Value = strActivityNumber;
                                        XmlDocFilterReplica.Element("FILTERID").Value = FilterID.ToString();
                                        // Because the element already has a parent, XContainer.Add
                                        // appends a clone holding the values just set. The loop
                                        // therefore adds one independent filter per number at the
                                        // end of the root.
                                        XmlDoc.Add(XmlDocFilterReplica);
                                        FilterID++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            IsToBeRemoved = false;
                        }
                    }
                    if (IsToBeRemoved)
                    {
                        // The original filter is dropped after splitting. It is also dropped when
                        // it has no EXPRESSIONVALUE, since IsToBeRemoved is still true in that
                        // case.
                        XmlDocFilter.Remove();
                    }
                }
                FilterXML = XmlDoc.ToString();
            }

            return FilterXML;
        }
    }
}
