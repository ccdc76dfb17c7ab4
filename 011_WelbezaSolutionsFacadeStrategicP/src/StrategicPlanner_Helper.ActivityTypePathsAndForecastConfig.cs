/*
 * Reads and reshapes XML for the strategic planner. It copies chosen plan fields into a
 * notification fragment, pulls facet, form, brief and project type data for an activity type from
 * the ICM configuration file, converts between activity-type IDs, names and paths, filters a saved
 * user selection against an invitee list, and queries forecast configuration by fiscal year. The
 * activity-type lookups share cache files in the session temp folder: a lookup builds its file
 * through NHFacade when the file is missing, then reads it with XPath. The forecast methods report
 * failure as a non-empty return string and deliver data through out and ref parameters, while
 * facades, temp paths and search requests are built from the inherited session, user, tenant and
 * language values.
 */
namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    using System;
    using System.IO;
    using System.Linq; 
    using System.Text;

    using System.Xml;
    using System.Xml.XPath;

    using Welbeza.Solutions.Facade.CommonFacade;
    using Welbeza.Solutions.Facade.CurrencyConversionFacade;
    using Welbeza.Solutions.Facade.NotificationFacade;
    using Welbeza.Solutions.Facade.TMSFacade;
    using Welbeza.Solutions.Facade.UGMFacade;


    public partial class StrategicPlanner_Helper : BaseFacade
    {
        /// <summary>
        /// Builds an XML fragment from up to seven children of the first PLAN element: PLANID,
        /// TITLE, DESCRIPTION, FISCALYEAR, FROMDATE, TODATE and BUSINESSUNIT_FOR_PLAN, appended in
        /// that fixed order whatever their order in the input. Children that are absent are
        /// skipped, so the result may be empty.
        /// </summary>
        private string PlanNotificationAdditionalInfo(string str_PlanDetailsXML)
        {
            XPathDocument xpDoc = null;
            XPathNavigator xpNavigator = null;
            XPathNavigator xpnodePlan = null;
            XPathNavigator xpnode_Base = null;

            StringBuilder sbAdditionalInfo = null;

            xpDoc = new XPathDocument(new StringReader(str_PlanDetailsXML));
            xpNavigator = xpDoc.CreateNavigator();

            sbAdditionalInfo = new StringBuilder(100);

            // Accepts either a PLANCOLLECTION wrapper or a bare PLAN root. With a collection, only
            // the first PLAN is used, and later plans in the input are ignored.
            xpnodePlan = xpNavigator.SelectSingleNode("PLANCOLLECTION/PLAN");
            if (xpnodePlan == null)
            {
                xpnodePlan = xpNavigator.SelectSingleNode("PLAN");
            }
            xpnode_Base = xpnodePlan.SelectSingleNode("PLANID");
            if (xpnode_Base != null)
            {
                // OuterXml keeps the element's own tags, so a PLANID of 7 contributes
                // "<PLANID>7</PLANID>" rather than just "7".
                sbAdditionalInfo.Append(xpnode_Base.OuterXml);
            }

            xpnode_Base = xpnodePlan.SelectSingleNode("TITLE");
            if (xpnode_Base != null)
            {
                sbAdditionalInfo.Append(xpnode_Base.OuterXml);
            }

            xpnode_Base = xpnodePlan.SelectSingleNode("DESCRIPTION");
            if (xpnode_Base != null)
            {
                sbAdditionalInfo.Append(xpnode_Base.OuterXml);
            }

            xpnode_Base = xpnodePlan.SelectSingleNode("FISCALYEAR");
            if (xpnode_Base != null)
            {
                sbAdditionalInfo.Append(xpnode_Base.OuterXml);
            }

            xpnode_Base = xpnodePlan.SelectSingleNode("FROMDATE");
            if (xpnode_Base != null)
            {
                sbAdditionalInfo.Append(xpnode_Base.OuterXml);
            }

            xpnode_Base = xpnodePlan.SelectSingleNode("TODATE");
            if (xpnode_Base != null)
            {
                sbAdditionalInfo.Append(xpnode_Base.OuterXml);
            }

            xpnode_Base = xpnodePlan.SelectSingleNode("BUSINESSUNIT_FOR_PLAN");
            if (xpnode_Base != null)
            {
                sbAdditionalInfo.Append(xpnode_Base.OuterXml);
            }

            // The fragment has no single root. A plan with only PLANID 7 and TITLE Q1 yields
            // "<PLANID>7</PLANID><TITLE>Q1</TITLE>", so a caller must wrap it before parsing it as
            // a document.
            return sbAdditionalInfo.ToString();
        }

        /// <summary>
        /// Looks up the ICM configuration block for an activity type and writes one kind of data
        /// from it into str_ReturnData. str_FetchValueFor selects the kind. The result is null when
        /// the configuration path is empty or no block matches. An unrecognised str_FetchValueFor,
        /// or an empty brief, project or form result, leaves the caller's value in str_ReturnData
        /// untouched.
        /// </summary>
        public void FetchDataFromICMConfig(string str_ICMConfigName, string str_ActivityTypeName, string str_FetchValueFor, ref string str_ReturnData)
        {
            string strfilepath = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpnav = null;
            XPathNodeIterator xPathIter = null;

            try
            {
                // The file path is resolved per tenant. An empty path ends the call with a null
                // result before any file is opened.
                strfilepath = ALSolutionCommon.GetConfigurationXMLPath(this.TenantName, "StrategicPlanner", "", "ICMConfiguration");

                if (!string.IsNullOrEmpty(strfilepath))
                {
                    xpDoc = new XPathDocument(strfilepath);

                    // The name is passed through ALXmlUtil.GetXpathValueString before it goes into
                    // the predicate. In XPath, comparing a node-set with "=" is true when any
                    // NHVALUE matches, so a CONFIGURATION listing several activity types matches
                    // on any one of them. Only the first matching CONFIGURATION is used.
                    xpnav = xpDoc.CreateNavigator().SelectSingleNode("ICMCONFIGURATION/CONFIGURATION[ACTIVITYTYPES/ACTIVITYTYPE/NHVALUE=" + Welbeza.ALXmlUtil.GetXpathValueString(str_ActivityTypeName) + "]");
                }
                else
                {
                    str_ReturnData = null;
                    return;
                }

                if (xpnav != null)
                {
                    switch (str_FetchValueFor)
                    {
                        case "FACETTYPES":
                            // The descendant axis finds FACETTYPE elements at any depth under the
                            // chosen block. Unlike the brief and project cases, this case writes a
                            // result even when nothing matches: the empty wrapper
                            // "<RELATIONSHIPCOLLECTION></RELATIONSHIPCOLLECTION>".
                            xPathIter = xpnav.Select("descendant::FACETTYPE");

                            StringBuilder StrFacetTypes = new StringBuilder(100);
                            StrFacetTypes.Append("<RELATIONSHIPCOLLECTION>");
                            while (xPathIter.MoveNext())
                            {
                                StrFacetTypes.Append("<RELATIONSHIPS>");
                                StrFacetTypes.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", ALSolutionCommon.TrimAndReplaceSpecialChars(xPathIter.Current.Value));
                                StrFacetTypes.Append("</RELATIONSHIPS>");
                            }
                            StrFacetTypes.Append("</RELATIONSHIPCOLLECTION>");
                            str_ReturnData = StrFacetTypes.ToString();
                            break;
                        case "FORMS":
                            XPathNavigator xPathICMFormName = null;

                            // Only the first FORMS/FORM/FORMNAME is returned, as plain text rather
                            // than XML. With several forms configured, the rest are not reported.
                            xPathICMFormName = xpnav.SelectSingleNode("FORMS/FORM/FORMNAME");
                            if (xPathICMFormName != null && xPathICMFormName.Value != null)
                            {
                                str_ReturnData = xPathICMFormName.Value;
                            }

                            break;
                        case "BRIEFTYPES":
                            xPathIter = xpnav.Select("descendant::BRIEFTYPE");

                            StringBuilder StrICMBriefs = new StringBuilder(100);
                            // Count works on a clone of the iterator, so reading it does not
                            // advance the iterator, and the MoveNext loop below still starts at
                            // the first BRIEFTYPE. With zero matches, nothing is written to
                            // str_ReturnData.
                            if (xPathIter.Count > 0)
                            {
                                StrICMBriefs.Append("<BRIEFCOLLECTION>");
                                while (xPathIter.MoveNext())
                                {
                                    StrICMBriefs.Append("<BRIEFTYPE>");
                                    // The display name goes through
                                    // ALSolutionCommon.TrimAndReplaceSpecialChars, but the ID
                                    // beside it is copied as read. The same split applies to
                                    // project types below.
                                    StrICMBriefs.AppendFormat("<BRIEFTYPENAME>{0}</BRIEFTYPENAME>", ALSolutionCommon.TrimAndReplaceSpecialChars(xPathIter.Current.SelectSingleNode("BRIEFTYPENAME").Value));
                                    StrICMBriefs.AppendFormat("<BRIEFTYPEID>{0}</BRIEFTYPEID>", xPathIter.Current.SelectSingleNode("BRIEFTYPEID").Value);
                                    StrICMBriefs.Append("</BRIEFTYPE>");
                                }
                                StrICMBriefs.Append("</BRIEFCOLLECTION>");
                                str_ReturnData = StrICMBriefs.ToString();
                            }
                            break;
                        case "PROJECTTYPES":
                            xPathIter = xpnav.Select("descendant::PROJECTTYPE");

                            StringBuilder StrICMProjects = new StringBuilder(100);
                            if (xPathIter.Count > 0)
                            {
                                StrICMProjects.Append("<PROJECTTYPECOLLECTION>");
                                while (xPathIter.MoveNext())
                                {
                                    StrICMProjects.Append("<PROJECTTYPE>");
                                    // The output uses different tag names from the configuration:
                                    // PROJECTTYPENAME becomes PROCESSNAME and PROJECTTYPEID
                                    // becomes WORKFLOWPROCESSID. Consumers of this result read the
                                    // new names.
                                    StrICMProjects.AppendFormat("<PROCESSNAME>{0}</PROCESSNAME>", ALSolutionCommon.TrimAndReplaceSpecialChars(xPathIter.Current.SelectSingleNode("PROJECTTYPENAME").Value));
                                    StrICMProjects.AppendFormat("<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>", xPathIter.Current.SelectSingleNode("PROJECTTYPEID").Value);
                                    StrICMProjects.Append("</PROJECTTYPE>");
                                }
                                StrICMProjects.Append("</PROJECTTYPECOLLECTION>");
                                str_ReturnData = StrICMProjects.ToString();
                            }
                            break;
                    }
                }
                else
                {
                    // No CONFIGURATION matched the activity type, so the caller receives null
                    // whatever value it passed in.
                    str_ReturnData = null;
                    return;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Asks NHFacade for the flattened path values of one named hierarchy and caches them in
        /// the session temp folder as "&lt;id&gt;_MarketingActivityTypeFlattenedValues.XML". Both
        /// getPathForSelectedActivityType overloads read that file. The temp path and the file name
        /// are joined with no separator added here.
        /// </summary>
        public void getFlatNamedHierarchyValue(string str_namedHierarchyID)
        {           
            
            StringBuilder InputXml = null;
            string strReturnObject = null;
            string str_NamedHierarchyCollectonXML = null;
            NHFacade objNHFacade = null;

            StringBuilder sbFlattenedNamedHierarchyValues = null;

            InputXml = new StringBuilder(100);
            sbFlattenedNamedHierarchyValues = new StringBuilder(100);

            objNHFacade = new NHFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

            InputXml.Append("<NAMEDHIERARCHYCOLLECTION>");
            InputXml.Append("<NAMEDHIERARCHY>");
            InputXml.AppendFormat("<ID>{0}</ID>", str_namedHierarchyID);
            InputXml.Append("<VALUETYPE>PATH</VALUETYPE>");
            
            // The FetchObsoleteValues member decides whether obsolete hierarchy values go into the
            // request, and so into the cached file.
            if (FetchObsoleteValues)
            {
                InputXml.Append("<FETCHOBSOLETEVALUES>TRUE</FETCHOBSOLETEVALUES>");
            }
            else
            {
                InputXml.Append("<FETCHOBSOLETEVALUES>FALSE</FETCHOBSOLETEVALUES>");
            }

            InputXml.Append("</NAMEDHIERARCHY>");
            InputXml.Append("</NAMEDHIERARCHYCOLLECTION>");

            str_NamedHierarchyCollectonXML = objNHFacade.GetFlattenedNamedHierarchyValues(InputXml.ToString(), ref strReturnObject);

            // The file is written only when the call returns an empty string, and its content is
            // the ref output strReturnObject. For any other return value, no file is created and
            // callers that expect the file will not find it.
            if (string.IsNullOrEmpty(str_NamedHierarchyCollectonXML))
            {
                sbFlattenedNamedHierarchyValues.AppendFormat("{0}{1}", ALSolutionCommon.GetTempPath(this.SessionID), str_namedHierarchyID + "_MarketingActivityTypeFlattenedValues.XML");
                File.WriteAllText(sbFlattenedNamedHierarchyValues.ToString(), strReturnObject);
            }
        }

        /// <summary>
        /// Does the same as getFlatNamedHierarchyValue, but calls GetFlattenedNHValues with false
        /// as the third argument. It caches under the
        /// "_MarketingActivityTypeFlattenedActualValues.XML" name, which only
        /// getActivityPathForActivityType reads.
        /// </summary>
        private void getFlatNHValues(string str_namedHierarchyID)
        {            
            StringBuilder InputXml = null;
            string strReturnObject = null;
            string str_NamedHierarchyCollectonXML = null;
            NHFacade objNHFacade = null;
            
            StringBuilder sbFlattenedNamedHierarchyValues = null;

            InputXml = new StringBuilder(100);
            sbFlattenedNamedHierarchyValues = new StringBuilder(100);

            objNHFacade = new NHFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

            InputXml.Append("<NAMEDHIERARCHYCOLLECTION>");
            InputXml.Append("<NAMEDHIERARCHY>");
            InputXml.AppendFormat("<ID>{0}</ID>", str_namedHierarchyID);
            InputXml.Append("<VALUETYPE>PATH</VALUETYPE>");

            if (FetchObsoleteValues)
            {
                InputXml.Append("<FETCHOBSOLETEVALUES>TRUE</FETCHOBSOLETEVALUES>");
            }
            else
            {
                InputXml.Append("<FETCHOBSOLETEVALUES>FALSE</FETCHOBSOLETEVALUES>");
            }
            
            InputXml.Append("</NAMEDHIERARCHY>");
            InputXml.Append("</NAMEDHIERARCHYCOLLECTION>");

            str_NamedHierarchyCollectonXML = objNHFacade.GetFlattenedNHValues(InputXml.ToString(), ref strReturnObject, false);

            if (string.IsNullOrEmpty(str_NamedHierarchyCollectonXML))
            {
                sbFlattenedNamedHierarchyValues.AppendFormat("{0}{1}", ALSolutionCommon.GetTempPath(this.SessionID), str_namedHierarchyID + "_MarketingActivityTypeFlattenedActualValues.XML");
                File.WriteAllText(sbFlattenedNamedHierarchyValues.ToString(), strReturnObject);
            }
        }

        /// <summary>
        /// Maps an activity-type path to its display value and ID, using the cached flattened file
        /// for the hierarchy ID held in strNHPath. Both ref outputs keep their incoming values when
        /// the path is empty or no VALUE matches.
        /// </summary>
        public void getPathForSelectedActivityType(string str_ActivityTypePath, ref string str_ActivityTypeID, ref string str_ActivityTypeName)
        {
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            XPathNavigator xPathNavigatorNH = null;
            string strNHPath = null;
            StringBuilder sbFlattenedNamedHierarchyValues = null;
            
            try
            {
                strNHPath = "857819057";
                //// (The Marketing activity type values will be stored in this NH)
                
                sbFlattenedNamedHierarchyValues = new StringBuilder(100);
                sbFlattenedNamedHierarchyValues.AppendFormat("{0}{1}", ALSolutionCommon.GetTempPath(this.SessionID), strNHPath + "_MarketingActivityTypeFlattenedValues.XML");

                // The cache file is reused as long as it exists for the session. Nothing in this
                // method refreshes it, so hierarchy changes made after it was written are not seen
                // here.
                if (!File.Exists(sbFlattenedNamedHierarchyValues.ToString()))
                {
                    getFlatNamedHierarchyValue(strNHPath);
                }

                // The file must exist at this point. Loading it does not depend on whether
                // getFlatNamedHierarchyValue wrote anything.
                xpDoc = new XPathDocument(sbFlattenedNamedHierarchyValues.ToString());
                if (xpDoc != null)
                {
                    xpNav = xpDoc.CreateNavigator();
                }

                if (!string.IsNullOrEmpty(str_ActivityTypePath))
                {
                    // Callers pass paths with "$ALP$" in place of backslashes, while the cached
                    // file stores real backslashes in @Path. For example, "Events$ALP$Webinar"
                    // becomes "Events\Webinar" before the match.
                    str_ActivityTypePath = str_ActivityTypePath.Replace("$ALP$", "\\");

                    xPathNavigatorNH = xpNav.SelectSingleNode("NAMEDHIERARCHYCOLLECTION//VALUELIST//VALUE[@Path=" + Welbeza.ALXmlUtil.GetXpathValueString(str_ActivityTypePath) + "]");
                    if (xPathNavigatorNH != null)
                    {
                        // The element's string value becomes the name, and its ID attribute
                        // becomes the ID. An empty string is returned for an ID attribute that is
                        // absent.
                        str_ActivityTypeName = xPathNavigatorNH.Value;
                        str_ActivityTypeID = xPathNavigatorNH.GetAttribute("ID", "");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// The reverse lookup: it produces an activity-type path from an ID or, failing that, from
        /// a name given in path form. It reads the same cache file as the overload above.
        /// </summary>
        public void getPathForSelectedActivityType(string str_ActivityTypeID, string str_ActivityTypeName, ref string str_ActivityTypePath)
        {
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            XPathNavigator xPathNavigatorNH = null;
            XPathNavigator xpNavSolutionConfig = null;
            string strNHPath = null;
            StringBuilder sbFlattenedNamedHierarchyValues = null;

            string strSeperator = null;
            MarketingActivityFacade objMAFacade = null;

            try
            {
                strNHPath = "857819057";
                //// (The Marketing activity type values will be stored in this NH)

                sbFlattenedNamedHierarchyValues = new StringBuilder(100);
                sbFlattenedNamedHierarchyValues.AppendFormat("{0}{1}", ALSolutionCommon.GetTempPath(this.SessionID), strNHPath + "_MarketingActivityTypeFlattenedValues.XML");

                if (!File.Exists(sbFlattenedNamedHierarchyValues.ToString()))
                {
                    getFlatNamedHierarchyValue(strNHPath);
                }

                xpDoc = new XPathDocument(sbFlattenedNamedHierarchyValues.ToString());                
                if (xpDoc != null)
                {
                    xpNav = xpDoc.CreateNavigator();
                }

                // The separator comes from the solution configuration through
                // MarketingActivityFacade. It is used only when matching by name.
                xpNavSolutionConfig = GetSolutionConfigNav();
                objMAFacade = new MarketingActivityFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                objMAFacade.GetActivityTypeSeparator(xpNavSolutionConfig, out strSeperator);

                // A non-empty ID takes precedence, and the name is then ignored. Matching by ID
                // sets only the path, not any other output.
                if (!string.IsNullOrEmpty(str_ActivityTypeID))
                {
                    xPathNavigatorNH = xpNav.SelectSingleNode("NAMEDHIERARCHYCOLLECTION//VALUELIST//VALUE[@ID=" + Welbeza.ALXmlUtil.GetXpathValueString(str_ActivityTypeID) + "]");
                    if (xPathNavigatorNH != null)
                    {
                        str_ActivityTypePath = xPathNavigatorNH.GetAttribute("Path", "");
                        // The stored backslashes are turned back into the "$ALP$" token, so
                        // "Events\Webinar" is returned as "Events$ALP$Webinar". This is the form
                        // the first overload accepts.
                        str_ActivityTypePath = str_ActivityTypePath.Replace("\\", "$ALP$");
                    }
                }
                else if (!string.IsNullOrEmpty(str_ActivityTypeName))
                {
                    // Here "$ALP$" becomes the configured separator rather than a backslash, and
                    // the result is compared with @Path. With a separator of "\",
                    // "Events$ALP$Webinar" matches a stored path of "Events\Webinar". A different
                    // separator only matches paths stored with that separator. On a match, the ID
                    // is also returned.
                    str_ActivityTypeName = str_ActivityTypeName.Replace("$ALP$", strSeperator);
                    xPathNavigatorNH = xpNav.SelectSingleNode("NAMEDHIERARCHYCOLLECTION//VALUELIST//VALUE[@Path=" + Welbeza.ALXmlUtil.GetXpathValueString(str_ActivityTypeName) + "]");
                    if (xPathNavigatorNH != null)
                    {
                        str_ActivityTypePath = xPathNavigatorNH.GetAttribute("Path", "");
                        str_ActivityTypePath = str_ActivityTypePath.Replace("\\", "$ALP$");
                        str_ActivityTypeID = xPathNavigatorNH.GetAttribute("ID", "");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same ID-first, then name, logic as the second getPathForSelectedActivityType
        /// overload. The difference is that it reads the "ActualValues" cache file, built by
        /// getFlatNHValues, so results can differ where the two NHFacade calls return different
        /// value sets.
        /// </summary>
        public void getActivityPathForActivityType(string str_ActivityTypeID, string str_ActivityTypeName, ref string str_ActivityTypePath)
        {
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            XPathNavigator xPathNavigatorNH = null;
            XPathNavigator xpNavSolutionConfig = null;
            string strNHPath = null;
            StringBuilder sbFlattenedNamedHierarchyValues = null;

            string strSeperator = null;
            MarketingActivityFacade objMAFacade = null;

            try
            {
                strNHPath = "857819057";
                //// (The Marketing activity type values will be stored in this NH)

                sbFlattenedNamedHierarchyValues = new StringBuilder(100);
                sbFlattenedNamedHierarchyValues.AppendFormat("{0}{1}", ALSolutionCommon.GetTempPath(this.SessionID), strNHPath + "_MarketingActivityTypeFlattenedActualValues.XML");

                if (!File.Exists(sbFlattenedNamedHierarchyValues.ToString()))
                {
                    getFlatNHValues(strNHPath);
                }

                xpDoc = new XPathDocument(sbFlattenedNamedHierarchyValues.ToString());
                
                if (xpDoc != null)
                {
                    xpNav = xpDoc.CreateNavigator();
                }

                xpNavSolutionConfig = GetSolutionConfigNav();
                objMAFacade = new MarketingActivityFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                objMAFacade.GetActivityTypeSeparator(xpNavSolutionConfig, out strSeperator);

                if (!string.IsNullOrEmpty(str_ActivityTypeID))
                {
                    xPathNavigatorNH = xpNav.SelectSingleNode("NAMEDHIERARCHYCOLLECTION//VALUELIST//VALUE[@ID=" + Welbeza.ALXmlUtil.GetXpathValueString(str_ActivityTypeID) + "]");
                    if (xPathNavigatorNH != null)
                    {
                        str_ActivityTypePath = xPathNavigatorNH.GetAttribute("Path", "");
                        str_ActivityTypePath = str_ActivityTypePath.Replace("\\", "$ALP$");
                    }
                }
                else if (!string.IsNullOrEmpty(str_ActivityTypeName))
                {
                    str_ActivityTypeName = str_ActivityTypeName.Replace("$ALP$", strSeperator);
                    xPathNavigatorNH = xpNav.SelectSingleNode("NAMEDHIERARCHYCOLLECTION//VALUELIST//VALUE[@Path=" + Welbeza.ALXmlUtil.GetXpathValueString(str_ActivityTypeName) + "]");
                    if (xPathNavigatorNH != null)
                    {
                        str_ActivityTypePath = xPathNavigatorNH.GetAttribute("Path", "");
                        str_ActivityTypePath = str_ActivityTypePath.Replace("\\", "$ALP$");
                        str_ActivityTypeID = xPathNavigatorNH.GetAttribute("ID", "");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites a saved user-selection file in the session temp folder. The caller's XML is the
        /// template, and its SelectedUsersList is refilled with only those USER entries from the
        /// existing file whose USERID appears in the current user's topic-widget invitee file. The
        /// filtered document then overwrites the file.
        /// </summary>
        public void SetSelectedUsersXML(string str_PermittedGroupsAndUsersXML, string str_PermittedGroupsAndUsersFile, string str_InviteeUsersFile)
        {
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            StringBuilder sbPath = null;

            XmlDocument xmldoc = null;
            XmlElement xmlNode = null;
            StringBuilder sbTopicWidgetInviteeUsersPath = null;
            string strFileContent = null;
            XPathNodeIterator xpUserIter = null;
            
            sbPath = new StringBuilder(50);

            sbTopicWidgetInviteeUsersPath = new StringBuilder(50);
            // The invitee file sits in a per-user subfolder of the session temp folder. When it is
            // absent, strFileContent stays null, no user passes the filter below, and the saved
            // list ends up empty.
            sbTopicWidgetInviteeUsersPath.AppendFormat("{0}\\{1}\\MessageBoard_TopicWidget_InviteeGroupsUsers.xml", ALSolutionCommon.GetTempPath(this.SessionID), this.UserID);

            if (File.Exists(sbTopicWidgetInviteeUsersPath.ToString()))
            {
                strFileContent = File.ReadAllText(sbTopicWidgetInviteeUsersPath.ToString());    
            }

            string strTempPath = ALSolutionCommon.GetTempPath(this.SessionID);
            sbPath.AppendFormat("{0}\\{1}.xml", strTempPath, str_PermittedGroupsAndUsersFile);

            // This rejects a str_PermittedGroupsAndUsersFile that resolves outside the session
            // temp folder, such as one containing "..\", before any file is read or written.
            if (!IsPathInsideFolder(strTempPath, sbPath.ToString()))
            {
                throw new ArgumentException("The file name does not refer to a file in the temporary folder.", "str_PermittedGroupsAndUsersFile");
            }

            // The USER entries are taken from the file already on disk, not from
            // str_PermittedGroupsAndUsersXML. The XPathDocument holds the whole file in memory, so
            // saving over the same path later does not disturb the copy being read.
            xpDoc = new XPathDocument(sbPath.ToString());
            xpNav = xpDoc.CreateNavigator();
            xmldoc = new XmlDocument();
            xmldoc.LoadXml(str_PermittedGroupsAndUsersXML);

            xmlNode = (XmlElement)xmldoc.SelectSingleNode("UserSelectionXML/SelectedUsersList");
            if (xmlNode != null)
            {
                // Existing children of the template's list are discarded, so only filtered users
                // from the file remain. If the template has no UserSelectionXML/SelectedUsersList,
                // this block is skipped and the template is saved as given.
                xmlNode.InnerXml = "";
                xpUserIter = xpNav.Select("UserSelectionXML/SelectedUsersList/USER");
                foreach (XPathNavigator xpNavigattor in xpUserIter)
                {
                    // The user ID must equal a whole element or attribute value in the invitee
                    // file. A USER with no USERID child throws.
                    if (strFileContent != null && IsUserIDInFile(strFileContent, xpNavigattor.SelectSingleNode("USERID").Value))
                    {
                        // Appending to InnerXml re-parses the whole list on each match, so the
                        // cost grows with the number of users kept.
                        xmlNode.InnerXml += xpNavigattor.OuterXml;    
                    }
                }
            }

            // This overwrites the file that was read above with the template document as modified.
            xmldoc.Save(sbPath.ToString());
        }

        /// <summary>
        /// Resolves both paths to absolute form, so "." and ".." segments are applied before
        /// comparing. The trailing backslash stops a sibling folder with a longer name from
        /// passing: for folder "C:\Temp", the file "C:\Temp2\a.xml" fails because it does not start
        /// with "C:\Temp\". The comparison ignores case.
        /// </summary>
        private static bool IsPathInsideFolder(string str_FolderPath, string str_FilePath)
        {
            string strFolder = Path.GetFullPath((str_FolderPath ?? string.Empty) + "\\");
            string strFile = Path.GetFullPath(str_FilePath);
            return strFile.StartsWith(strFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Parses the invitee content again on every call. The union query checks only leaf
        /// elements and every attribute, with whitespace normalised on both sides. So a USERID of "
        /// 42 " matches "&lt;ID&gt;42&lt;/ID&gt;" but not "&lt;ID&gt;142&lt;/ID&gt;", and a parent
        /// element whose text merely contains the ID does not match.
        /// </summary>
        private static bool IsUserIDInFile(string str_FileContent, string str_UserID)
        {
            XPathNavigator xpNavFile = new XPathDocument(new StringReader(str_FileContent)).CreateNavigator();
            string strLiteral = "normalize-space(" + Welbeza.ALXmlUtil.GetXpathValueString(str_UserID) + ")";
            return xpNavFile.SelectSingleNode("//*[not(*)][normalize-space(.)=" + strLiteral + "] | //@*[normalize-space(.)=" + strLiteral + "]") != null;
        }

        /// <summary>
        /// Fetches the forecast configuration for one fiscal year, including its forecast periods
        /// sorted by PERIODNUMBER in ascending order. The search output goes into
        /// str_ForecastConfiguration, and the return value is whatever GetHierarchialData returns,
        /// or an error XML when the year is empty.
        /// </summary>
        public string GetForecastConfiguration(string str_FiscalYear, out string str_ForecastConfiguration)
        {
            string strReturnData = null;
            string strOutputXML = null;
            StringBuilder sbInputXML = null;
            SearchConfiguration objSearchConfiguration = null;
            try
            {
                // With an empty fiscal year, no search runs, strOutputXML stays null, and the out
                // parameter is set to null alongside the error XML.
                if (!string.IsNullOrEmpty(str_FiscalYear))
                {
                    sbInputXML = new StringBuilder(1024);
                    // The fiscal year is escaped before insertion. The session values are inserted
                    // with no escaping, so one holding "<" or "&" produces malformed search XML.
                    sbInputXML.AppendFormat(@"<SEARCH>
                            <TARGETOBJECT>FORECASTCONFIGURATION</TARGETOBJECT>
                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                            <TARGETENTITY>
                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                <SELECTLIST>
                                    <EXPRESSION>
                                        <FIELDNAME>FISCALYEAR</FIELDNAME>
                                        <ALIAS>FISCALYEAR</ALIAS>
                                    </EXPRESSION>
                                    <EXPRESSION>
                                        <FIELDNAME>DURATIONTYPE</FIELDNAME>
                                        <ALIAS>DURATIONTYPE</ALIAS>
                                    </EXPRESSION>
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
                                <RELATIONSHIP NAME='FORECASTCONFIGURATION_FORECASTPERIODS'>
                                    <SELECTLIST>
                                        <EXPRESSION>
                                            <FIELDNAME>PERIODNUMBER</FIELDNAME>
                                            <ALIAS>PERIODNUMBER</ALIAS>
                                        </EXPRESSION>
                                        <EXPRESSION>
                                            <FIELDNAME>PERIODABBREVIATION</FIELDNAME>
                                            <ALIAS>PERIODABBREVIATION</ALIAS>
                                        </EXPRESSION>
                                         <EXPRESSION>
                                            <FIELDNAME>PERIODNAME</FIELDNAME>
                                            <ALIAS>PERIODNAME</ALIAS>
                                        </EXPRESSION>
                                         <EXPRESSION>
                                            <FIELDNAME>STARTDATE</FIELDNAME>
                                            <ALIAS>STARTDATE</ALIAS>
                                        </EXPRESSION>
                                        <EXPRESSION>
                                            <FIELDNAME>ENDDATE</FIELDNAME>
                                            <ALIAS>ENDDATE</ALIAS>
                                        </EXPRESSION>
                                        <EXPRESSION>
                                            <FIELDNAME>QUARTER</FIELDNAME>
                                            <ALIAS>QUARTER</ALIAS>
                                        </EXPRESSION>
                                    </SELECTLIST>
                                    <SORTLIST>
                                        <SORTEXPRESSION>
                                            <SORTSEQUENCE>1</SORTSEQUENCE>
                                            <SORTORDER>ASC</SORTORDER>
                                            <COLUMNNAME>PERIODNUMBER</COLUMNNAME>
                                        </SORTEXPRESSION>
                                    </SORTLIST>
                                </RELATIONSHIP>
                            </TARGETENTITY>
                        </SEARCH>", this.CurrentLanguage, this.TenantName, this.UserID, this.SessionID, System.Security.SecurityElement.Escape(str_FiscalYear));
                    objSearchConfiguration = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                    // The hierarchical result comes back through the ref strOutputXML, and the
                    // return value is passed straight to the caller. Callers in this file treat a
                    // non-empty return as an error.
                    strReturnData = objSearchConfiguration.GetHierarchialData(sbInputXML.ToString(), ref strOutputXML);
                }
                else
                {
                    strReturnData = ALSolutionCommon.PrepareErrorXML("ERR_SP_FiscalYearCannotbeNull", Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_FiscalYearCannotbeNull"));
                }
                str_ForecastConfiguration = strOutputXML;
                return strReturnData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the plan, level-1 and level-2 forecast durations for a fiscal year through
        /// getForecastDetails. A non-empty result from that call, or empty details, is returned at
        /// once, and the ref durations keep their incoming values. On success the method returns
        /// that call's empty or null result.
        /// </summary>
        public string GetForecastDurations(string FiscalYear, ref string PlanDuration, ref string ActivityLevel1Duration, ref string ActivityLevel2Duration)
        {
            string strForecastConfigDetails = null;            
            string strReturnData = null;

            try
            {
                strReturnData = this.getForecastDetails(FiscalYear, out strForecastConfigDetails);
                if (!string.IsNullOrEmpty(strReturnData))
                {
                    return strReturnData;
                }

                // getForecastDetails succeeded but found no configuration text, which is reported
                // as a distinct error instead of returning empty durations.
                if (string.IsNullOrEmpty(strForecastConfigDetails))
                {
                    strReturnData = ALSolutionCommon.PrepareErrorXML("ERR_SP_Forecast_NoForecastConfigExists", Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_Forecast_NoForecastConfigExists"));
                    return strReturnData;
                }

                // GetInnerValue cuts the text between the literal opening and closing tags. This
                // depends on the tags appearing exactly in this form, with no attributes, in the
                // details string.
                PlanDuration = ALCommon.GetInnerValue(ref strForecastConfigDetails, "<PLANFORECASTDURATION>", "</PLANFORECASTDURATION>");
                ActivityLevel1Duration = ALCommon.GetInnerValue(ref strForecastConfigDetails, "<MALEVEL1FORECASTDURATION>", "</MALEVEL1FORECASTDURATION>");
                ActivityLevel2Duration = ALCommon.GetInnerValue(ref strForecastConfigDetails, "<MALEVEL2FORECASTDURATION>", "</MALEVEL2FORECASTDURATION>");
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return strReturnData;
        }

        /// <summary>
        /// Works like GetForecastDurations and also reads VERTICALCAPSALLOWED. On the success path
        /// that value is normalised to "TRUE" or "FALSE", so callers never see the raw stored
        /// value.
        /// </summary>
        public string GetForecastConfigDetails(string FiscalYear, ref string PlanDuration, ref string ActivityLevel1Duration, ref string ActivityLevel2Duration, ref string VerticalCapsAllowed)
        {
            string strForecastConfigDetails = null;
            string strReturnData = null;

            try
            {
                strReturnData = this.getForecastDetails(FiscalYear, out strForecastConfigDetails);
                if (!string.IsNullOrEmpty(strReturnData))
                {
                    return strReturnData;
                }

                if (string.IsNullOrEmpty(strForecastConfigDetails))
                {
                    strReturnData = ALSolutionCommon.PrepareErrorXML("ERR_SP_Forecast_NoForecastConfigExists", Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_Forecast_NoForecastConfigExists"));
                    return strReturnData;
                }

                PlanDuration = ALCommon.GetInnerValue(ref strForecastConfigDetails, "<PLANFORECASTDURATION>", "</PLANFORECASTDURATION>");
                ActivityLevel1Duration = ALCommon.GetInnerValue(ref strForecastConfigDetails, "<MALEVEL1FORECASTDURATION>", "</MALEVEL1FORECASTDURATION>");
                ActivityLevel2Duration = ALCommon.GetInnerValue(ref strForecastConfigDetails, "<MALEVEL2FORECASTDURATION>", "</MALEVEL2FORECASTDURATION>");
                VerticalCapsAllowed = ALCommon.GetInnerValue(ref strForecastConfigDetails, "<VERTICALCAPSALLOWED>", "</VERTICALCAPSALLOWED>");
                // Only the exact string "1" maps to "TRUE". Any other content, such as "0", "true"
                // or " 1", and an empty or missing value all map to "FALSE".
                if (!string.IsNullOrEmpty(VerticalCapsAllowed))
                {
                    if (VerticalCapsAllowed.Equals("1"))
                    {
                        VerticalCapsAllowed = "TRUE";
                    }
                    else
                    {
                        VerticalCapsAllowed = "FALSE";
                    }
                }
                else
                {
                    VerticalCapsAllowed = "FALSE";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return strReturnData;
        }

        /// <summary>
        /// Counts the forecast periods configured for a fiscal year. It runs a search that selects
        /// only FISCALYEAR and the related PERIODNUMBER values, then counts the returned
        /// PERIODNUMBER nodes. The return value is the search's error string or the empty-year
        /// error XML, and the count comes back through the out parameter.
        /// </summary>
        public string GetForecastPeriodCount(string str_FiscalYear, out int int_PeriodCount)
        {
            string strOutputXML = null;
            string strReturnData = null;
            StringBuilder sbInputXML = null;
            SearchConfiguration objSearchConfiguration = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            XPathNodeIterator xpNodeIter = null;
            // The count starts at 0, so it stays 0 when the year is empty, when the search returns
            // an error, or when no periods exist.
            int_PeriodCount = 0;

            try
            {
                if (!string.IsNullOrEmpty(str_FiscalYear))
                {
                    sbInputXML = new StringBuilder(1024);
                    sbInputXML.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>FORECASTCONFIGURATION</TARGETOBJECT>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>FISCALYEAR</FIELDNAME>
	                                                    <ALIAS>FISCALYEAR</ALIAS>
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
                                                <RELATIONSHIP NAME='FORECASTCONFIGURATION_FORECASTPERIODS'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>PERIODNUMBER</FIELDNAME>
	                                                        <ALIAS>PERIODNUMBER</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                        </SEARCH>", this.CurrentLanguage, this.TenantName, this.UserID, this.SessionID, System.Security.SecurityElement.Escape(str_FiscalYear));
                    objSearchConfiguration = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                    strReturnData = objSearchConfiguration.GetHierarchialData(sbInputXML.ToString(), ref strOutputXML);
                    // The output is parsed only when the search reports no error, since an error
                    // result would leave strOutputXML without period data.
                    if (string.IsNullOrEmpty(strReturnData))
                    {
                        xpDoc = new XPathDocument(new StringReader(strOutputXML));
                        xpNav = xpDoc.CreateNavigator();
                        // Counting uses this exact nesting of collection, configuration,
                        // relationship and period elements. If more than one FORECASTCONFIGURATION
                        // matched the year, the periods of all of them are added together; for
                        // example, one configuration with 12 periods gives 12.
                        xpNodeIter = xpNav.Select("FORECASTCONFIGURATIONCOLLECTION/FORECASTCONFIGURATION/FORECASTCONFIGURATION_FORECASTPERIODS/FORECASTPERIODS/PERIODNUMBER");
                        if (xpNodeIter != null)
                        {
                            int_PeriodCount = xpNodeIter.Count;
                        }
                    }
                }
                else
                {
                    strReturnData = ALSolutionCommon.PrepareErrorXML("ERR_SP_FiscalYearCannotbeNull", Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_FiscalYearCannotbeNull"));
                }

                return strReturnData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
