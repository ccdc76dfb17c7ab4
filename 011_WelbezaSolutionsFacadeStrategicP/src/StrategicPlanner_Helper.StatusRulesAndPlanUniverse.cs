/*
 * Reworks Strategic Planner form and list XML and works out permission and lock state for plans
 * and marketing activities. DisplayDependentStatusInfo rebuilds the status choices of a plan or
 * activity form from the STATUSDEPENDENCYCONFIGURATION section of the solution configuration.
 * GetAllPermittedUserAndGroupXML picks one source of permitted users and groups. For plan and
 * business unit universes, that source is a search result cached as a file in the session temp
 * folder, which PrepareReturnXml then turns into a FilterCollection. ValidatePlanForLocked
 * combines the passed status, facade lookups and bulk-update settings to set lock flags and a
 * localized message. The remaining methods read single configuration values or substitute
 * separators into activity lists.
 */
namespace Welbeza.Solutions.Facade.StrategicPlannerFacade {
    #region NameSpaces Declaration
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    using Welbeza.Solutions.Facade.CommonFacade;

    #endregion NameSpaces Declaration

    #region Class Definition

    /// <summary>
    /// This class provides a list of function which are used across the Strategic planner solution .
    /// </summary>
    public partial class StrategicPlanner_Helper : BaseFacade {

        #region DisplayDependentStatusInfo
        /// <summary>
        /// This function is to filter status combo based on other value
        /// </summary>
        /// <param name="FormDetails"></param>
        /// <param name="Entity"></param>
        /// <param name="Mode"></param>       
        /// <param name="BudgetApproved"></param>
        public void DisplayDependentStatusInfo(ref string FormDetails, string Entity, string Mode, string BudgetApproved) {
            // Rewrites FormDetails in place. It removes the existing Item children of the status
            // field and replaces them with the DISPLAYVALUE entries configured for the entity, the
            // mode and the current status. The configuration is navigated before the form is
            // parsed, so a missing configuration file or SolutionConfiguration node throws before
            // any form work is done.
            XmlElement xmlMode = null;
            XmlNode xmlModeSub = null;
            XmlElement xmlTempNode = null;
            XmlElement xmlStatusNode = null;
            XmlDocument xDoc = null;
            string MarketingActivityStatus = null;
            //This node has Status of the Entity .It is used only to compare with xml configuration .
            XmlElement xmlTempStatus = null;
            string ConfigPath = null;
            XPathDocument xmlPathDoc = null;
            XPathNavigator xmlNavSolutionConfig, xmlNavRoot;
            XPathNavigator xmlStatusDepConfigNav;
            XPathNavigator xmlEditStatusNav;
            XPathNodeIterator xmlEditStatusItr;
            string strEditStatus = null;
            //It is used to store the Display Text Ids corresponding to the display values
            Dictionary<string, string> dictDisplayValueToDisplayID = new Dictionary<string, string>();

            try {
                // The configuration always comes from the StrategicPlanner solution, whatever
                // Entity is passed.
                ConfigPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "SolutionConfiguration");
                xmlPathDoc = new XPathDocument(ConfigPath);
                xmlNavRoot = xmlPathDoc.CreateNavigator();
                xmlNavSolutionConfig = xmlNavRoot.SelectSingleNode("SolutionConfiguration");
                // Only this STATUSDEPENDENCYCONFIGURATION navigator is used later. Its children
                // are looked up with the Entity string exactly as passed. For example, Entity
                // "Plan" selects "Plan/EDIT/VALUE", so the configuration element names must match
                // the caller's casing, even though the branches below compare case-insensitively.
                xmlStatusDepConfigNav = xmlNavSolutionConfig.SelectSingleNode("STATUSDEPENDENCYCONFIGURATION");

                xDoc = new XmlDocument();
                // FormDetails must be well-formed XML whose root element holds Field children.
                // Otherwise LoadXml throws and the caller's string stays unchanged.
                xDoc.LoadXml(FormDetails);

                //According to entity Name removing all combo values which are added from business rules
                if (Entity.ToUpper().Equals("ACTIVITY")) {
                    // For activities the Items are removed one at a time, re-querying the first
                    // remaining Item after each removal. No display IDs are recorded here, so
                    // dictDisplayValueToDisplayID stays empty and the Items added later for
                    // activities never get a DisplayTextID.
                    xmlTempNode = (XmlElement)xDoc.DocumentElement.SelectSingleNode("Field[@Name='MARKETINGACTIVITY_STATUS']");
                    if (xmlTempNode != null) {
                        xmlMode = (XmlElement)xDoc.DocumentElement.SelectSingleNode("Field[@Name='MARKETINGACTIVITY_STATUS']/Item");
                        while (xmlMode != null) {
                            xmlModeSub = xDoc.DocumentElement.SelectSingleNode("Field[@Name='MARKETINGACTIVITY_STATUS']");
                            // The Field is re-selected on each pass but is the same node every
                            // time. Only Item children are removed, so the Field's own Value
                            // element survives and is read afterwards as the current status.
                            xmlModeSub.RemoveChild(xmlMode);
                            xmlMode = (XmlElement)xDoc.DocumentElement.SelectSingleNode("Field[@Name='MARKETINGACTIVITY_STATUS']/Item");
                        }
                    }
                }
                else if (Entity.ToUpper().Equals("PLAN")) {
                    // For plans, each existing Item's Value text is mapped to its DisplayTextID
                    // attribute before the Items are discarded, so the rebuilt Items can carry the
                    // same IDs. An Item without the attribute maps to an empty string. Two Items
                    // with the same Value make Dictionary.Add throw ArgumentException.
                    xmlTempNode = (XmlElement)xDoc.DocumentElement.SelectSingleNode("Field[@Name='PLAN_STATUS']");
                    if (xmlTempNode != null) {
                        xmlMode = (XmlElement)xDoc.DocumentElement.SelectSingleNode("Field[@Name='PLAN_STATUS']/Item");
                        xmlModeSub = xDoc.DocumentElement.SelectSingleNode("Field[@Name='PLAN_STATUS']");
                        XmlNodeList xmlStatusList = xmlModeSub.SelectNodes("Item");
                        foreach (XmlNode xmlStatusItem in xmlStatusList) {
                            dictDisplayValueToDisplayID.Add(xmlStatusItem.CreateNavigator().SelectSingleNode("Value").Value, xmlStatusItem.CreateNavigator().GetAttribute("DisplayTextID", ""));
                        }
                        // xmlMode was captured as the first Item before the dictionary loop. Each
                        // pass removes it and fetches the new first Item until none remain.
                        while (xmlMode != null) {
                            xmlModeSub.RemoveChild(xmlMode);
                            xmlMode = (XmlElement)xDoc.DocumentElement.SelectSingleNode("Field[@Name='PLAN_STATUS']/Item");
                        }
                    }
                }

                // xmlTempNode is the status Field from whichever branch ran. For any other Entity
                // it stays null, so no status is read, every later step that needs the field is
                // skipped, and the form is only re-serialized.
                xmlTempStatus = xmlTempNode != null ? (XmlElement)xmlTempNode.SelectSingleNode("Value") : null;
                if (xmlTempStatus != null) {
                    MarketingActivityStatus = xmlTempStatus.InnerText;
                }

                // Mode is compared case-insensitively. A mode other than EDIT or CREATE leaves the
                // status field with all its Items removed and nothing added back.
                if (Mode.ToUpper().Equals("EDIT")) {
                    if (xmlTempNode != null) {
                        // Only a CLOSED status also matches on BUDGETAPPROVED, which is the raw
                        // BudgetApproved text inside single quotes. For example, a closed status
                        // with BudgetApproved "TRUE" needs a VALUE that matches the status and has
                        // BUDGETAPPROVED='TRUE'. Any other status matches on STATUS alone, and
                        // only the first matching VALUE is used.
                        if (MarketingActivityStatus != null && MarketingActivityStatus.ToUpper().Equals(("CLOSED"))) {
                            xmlEditStatusNav = xmlStatusDepConfigNav.SelectSingleNode(Entity + "/EDIT/VALUE[@STATUS=" + ALXmlUtil.GetXpathValueString(MarketingActivityStatus) + "][@BUDGETAPPROVED='" + BudgetApproved + "']");
                        }
                        else {
                            xmlEditStatusNav = xmlStatusDepConfigNav.SelectSingleNode(Entity + "/EDIT/VALUE[@STATUS=" + ALXmlUtil.GetXpathValueString(MarketingActivityStatus) + "]");
                        }
                        // With no matching VALUE, the field gets no Items from the configuration;
                        // the block after this one then adds back only the current status.
                        if (xmlEditStatusNav != null) {
                            xmlEditStatusItr = xmlEditStatusNav.Select("DISPLAYVALUE");
                            while (xmlEditStatusItr.MoveNext()) {
                                strEditStatus = xmlEditStatusItr.Current.Value;
                                // Each DISPLAYVALUE becomes an Item whose Value and DisplayValue
                                // hold the same text after TrimAndReplaceSpecialChars. That text
                                // is assigned as InnerXml, so it must parse as XML content or the
                                // setter throws. Items are appended in configuration order.
                                xmlMode = xDoc.CreateElement("Item");
                                xmlModeSub = xDoc.CreateElement("Value");
                                xmlStatusNode = xDoc.CreateElement("DisplayValue");
                                xmlModeSub.InnerXml = ALCommon.TrimAndReplaceSpecialChars(strEditStatus);
                                xmlStatusNode.InnerXml = ALCommon.TrimAndReplaceSpecialChars(strEditStatus);
                                xmlTempNode.AppendChild(xmlMode);
                                xmlMode.AppendChild(xmlModeSub);

                                //As Configuration file does not have DisplayID as an attribute. This has to be set
                                if (dictDisplayValueToDisplayID.ContainsKey(strEditStatus)) {
                                    // The lookup key is the raw configuration text, not the
                                    // processed string written to the Item. An ID is copied only
                                    // when the old form's Value equals the DISPLAYVALUE text
                                    // exactly.
                                    xmlMode.SetAttribute("DisplayTextID", dictDisplayValueToDisplayID[strEditStatus]);
                                }
                                xmlMode.AppendChild(xmlStatusNode);
                            }
                        }
                    }
                    // After the configured options are added, the current status, if the field has
                    // one, is guaranteed to be selectable. If the configuration did not list it as a
                    // target of itself, an Item holding the current value is appended so the form
                    // can still show it.
                    xmlMode = xmlTempNode != null ? (XmlElement)xmlTempNode.SelectSingleNode("Item[Value=" + ALXmlUtil.GetXpathValueString(MarketingActivityStatus) + "]") : null;
                    // xmlTempStatus is non-null only when xmlTempNode is, so this append always
                    // has a field to attach to. The current Value's InnerXml is copied without
                    // TrimAndReplaceSpecialChars, and this Item gets no DisplayTextID.
                    if (xmlTempStatus != null && xmlMode == null) {
                        xmlMode = xDoc.CreateElement("Item");
                        xmlModeSub = xDoc.CreateElement("Value");
                        xmlStatusNode = xDoc.CreateElement("DisplayValue");
                        xmlModeSub.InnerXml = xmlTempStatus.InnerXml;
                        xmlStatusNode.InnerXml = xmlTempStatus.InnerXml;
                        xmlTempNode.AppendChild(xmlMode);
                        xmlMode.AppendChild(xmlModeSub);
                        xmlMode.AppendChild(xmlStatusNode);
                    }
                }
                else if (Mode.ToUpper().Equals("CREATE")) {
                    if (xmlTempNode != null) {
                        // Create mode ignores the current status and BudgetApproved; the single
                        // Entity/CREATE element supplies the whole list. Unlike edit mode, nothing
                        // is added back when that element is missing, so the field is left without
                        // Items.
                        xmlEditStatusNav = xmlStatusDepConfigNav.SelectSingleNode(Entity + "/CREATE");
                        if (xmlEditStatusNav != null) {
                            xmlEditStatusItr = xmlEditStatusNav.Select("DISPLAYVALUE");
                            // Items are built the same way as in edit mode, including the
                            // DisplayTextID copy. That copy can only find a match for plans,
                            // because the plan branch is the only one that fills the dictionary.
                            while (xmlEditStatusItr.MoveNext()) {
                                strEditStatus = xmlEditStatusItr.Current.Value;
                                xmlMode = xDoc.CreateElement("Item");
                                xmlModeSub = xDoc.CreateElement("Value");
                                xmlStatusNode = xDoc.CreateElement("DisplayValue");
                                xmlModeSub.InnerXml = ALCommon.TrimAndReplaceSpecialChars(strEditStatus);
                                xmlStatusNode.InnerXml = ALCommon.TrimAndReplaceSpecialChars(strEditStatus);
                                xmlTempNode.AppendChild(xmlMode);
                                xmlMode.AppendChild(xmlModeSub);

                                //As Configuration file does not have DisplayID as an attribute. This has to be set
                                if (dictDisplayValueToDisplayID.ContainsKey(strEditStatus)) {
                                    xmlMode.SetAttribute("DisplayTextID", dictDisplayValueToDisplayID[strEditStatus]);
                                }
                                xmlMode.AppendChild(xmlStatusNode);
                            }
                        }
                    }
                }
                // The reworked document replaces FormDetails only here, after every earlier step
                // has succeeded. An exception anywhere above leaves the caller's string untouched.
                FormDetails = xDoc.OuterXml;
            }
            catch (Exception Err) {
                throw Err;
            }
        }
        #endregion DisplayDependentStatusInfo

        #region GetAllPermittedUserAndGroupXML
        /// <summary>
        /// This method will return a xml string containing the group and users based on the passed bool parameters
        /// </summary>
        /// <param name="str_PlanID">Plan Universe</param>
        /// <param name="str_BuID">Business Unit Universe</param>
        /// <param name="str_ConfigPermittedGrpList">Permitted group list</param>
        /// <param name="b_PlanUniverseReq">boolean value found by configuration</param>
        /// <param name="b_BuUniverseReq">boolean value found by configuration</param>
        /// <param name="b_PermittedGrpReq">boolean value found by configuration</param>
        /// <param name="IsPlanUniverseSet">boolean value found by configuration</param>
        /// <param name="IsBUUniverseSet">boolean value found by configuration</param>
        /// <param name="b_BMSelection">Is BudgetManager Selection</param>
        /// <param name="str_BudgetManagerGrpList">Budget Manager Groups</param>
        /// <param name="b_BudgetManagerGrpReq">Is Budget Manager Group Required</param>
        /// <param name="b_IsUpdate"></param>
        /// <returns></returns>
        public string GetAllPermittedUserAndGroupXML(string str_PlanID, string str_BuID, string str_ConfigPermittedGrpList, bool b_PlanUniverseReq,
                                                            bool b_BuUniverseReq, bool b_PermittedGrpReq, out bool IsPlanUniverseSet, out bool IsBUUniverseSet,
                                                            bool b_BMSelection, string str_BudgetManagerGrpList, bool b_BudgetManagerGrpReq, bool b_IsUpdate) {
            // Picks exactly one source, checked in this order: budget manager groups, plan
            // universe, business unit universe, configured permitted groups. The chain is
            // exclusive. For example, when b_PlanUniverseReq is true but the plan ID is empty or
            // the universe comes back empty, the business unit and permitted-group sources are not
            // tried and null is returned.
            string str_Values = null;
            string str_BUUniverse = null;
            string str_PlanUniverse = null;
            try {
                // Both out flags are cleared first, so every return path, including the early
                // budget manager return, leaves them false unless PrepareReturnXml sets one.
                IsBUUniverseSet = false;
                IsPlanUniverseSet = false;
                // The budget manager list is returned as passed only when both flags are true.
                // With b_BMSelection true and b_BudgetManagerGrpReq false, the universe checks
                // below still run.
                if (b_BMSelection) {
                    if (b_BudgetManagerGrpReq) {
                        return str_BudgetManagerGrpList;
                    }
                }
                if (b_PlanUniverseReq) {
                    if (!string.IsNullOrEmpty(str_PlanID)) {
                        //Fetch plan universe from search or temp folder.
                        str_PlanUniverse = FetchPlanUniverseForPlan(str_PlanID, b_IsUpdate);
                        if (!string.IsNullOrEmpty(str_PlanUniverse)) {
                            // The relation prefix must match the relationship names in the plan
                            // search query, PLAN_PLANUNIVERSE_USER and PLAN_PLANUNIVERSE_GROUP,
                            // for any users or groups to be found.
                            str_Values = PrepareReturnXml(str_PlanUniverse, out IsPlanUniverseSet, "PLAN_PLANUNIVERSE");
                        }
                    }
                }
                else if (b_BuUniverseReq) {
                    if (!string.IsNullOrEmpty(str_BuID)) {
                        //Fetch business unit universe from search or temp folder.
                        str_BUUniverse = FetchBusinessUnitUniverseForPlan(str_BuID, str_PlanID);
                        if (!string.IsNullOrEmpty(str_BUUniverse)) {
                            // BUUNIVERSE pairs with the BUUNIVERSE_USER and BUUNIVERSE_GROUP
                            // relationships of the business unit query.
                            str_Values = PrepareReturnXml(str_BUUniverse, out IsBUUniverseSet, "BUUNIVERSE");
                        }
                    }
                }
                else if (b_PermittedGrpReq) {
                    // The configured permitted group list is returned unchanged, and neither out
                    // flag is set on this path.
                    str_Values = str_ConfigPermittedGrpList;
                }
                // Null here means either that no source applied or that the chosen universe gave
                // nothing. Callers can recognise a universe result by the out flags.
                return str_Values;
            }
            catch (Exception Err) {
                throw Err;
            }
        }
        #endregion GetAllPermittedUserAndGroupXML

        #region ValidatePlanForLocked
        /// <summary>
        /// Checks the plan status of the plan to which the activity is associated.
        /// </summary>
        /// <param name="PlanStatus">Plan Status</param>
        /// <param name="PlanID">Plan Unique Identifier</param>
        /// <param name="MarketingActivityID">Marketing Activity Unique Identifier</param>
        /// <param name="FlagForGenerateError">Flag for Error creation'</param>
        /// <param name="PlanLockedFlag">Flag for Plan Locked - True/False</param>
        /// <param name="PlanImportInProgressFlag">Flag for Plan ImportInProgress - True/False</param>
        /// <param name="ErrorMessage">Error Message</param>
        public void ValidatePlanForLocked(string PlanStatus, string PlanID, string MarketingActivityID, bool FlagForGenerateError, out bool PlanLockedFlag, out bool PlanImportInProgressFlag, ref string ErrorMessage) {
            // Works out the lock state in three stages. First the passed PlanStatus text, then a
            // facade lookup by PlanID or, failing that, by MarketingActivityID, and finally the
            // bulk-update lock check when neither flag is set yet. strPlanLevel records which
            // level the lock belongs to; "0" means the plan itself and selects the plan-specific
            // message below.
            BulkUpdatesFacade planForLockedMethod = null;
            PlanFacade objPlanFacade = null;
            MarketingActivityFacade objMAFacade = null;
            Dictionary<string, string> dictActivityLevelNomenclature = null;
            string strPlanLevel = null;
            string strPlanNomenClature = null;
            string strMANomenClature = null;
            // Both flags start false, so an empty or unrecognized PlanStatus falls through to the
            // lookups below.
            PlanLockedFlag = false;
            PlanImportInProgressFlag = false;
            try {
                if (!string.IsNullOrEmpty(PlanStatus)) {
                    // The comparison ignores case under the current culture, so "locked" and
                    // "LOCKED" both count. ImportInProgress is checked first, and the status text
                    // sets at most one of the two flags.
                    if (PlanStatus.Equals("ImportInProgress", StringComparison.CurrentCultureIgnoreCase)) {
                        strPlanLevel = "0";
                        PlanImportInProgressFlag = true;
                    }
                    else if (PlanStatus.Equals("Locked", StringComparison.CurrentCultureIgnoreCase)) {
                        strPlanLevel = "0";
                        PlanLockedFlag = true;
                    }
                }
                if (!PlanImportInProgressFlag && !PlanLockedFlag) {
                    // PlanID takes precedence over MarketingActivityID. A plan lookup always means
                    // the plan level, so strPlanLevel is set to "0" after it. The activity lookup
                    // reports its own level through the out parameter. With both IDs empty, no
                    // lookup runs, strPlanLevel stays null and both flags stay false.
                    if (!string.IsNullOrEmpty(PlanID)) {
                        objPlanFacade = new PlanFacade(SessionID, UserID, TenantName, CurrentLanguage);
                        objPlanFacade.ValidatePlanStatus(PlanID, out PlanLockedFlag, out PlanImportInProgressFlag);
                        strPlanLevel = "0";
                    }
                    else if (!string.IsNullOrEmpty(MarketingActivityID)) {
                        objMAFacade = new MarketingActivityFacade(SessionID, UserID, TenantName, CurrentLanguage);
                        objMAFacade.ValidatePlanStatusForRelatedMA(MarketingActivityID, out PlanLockedFlag, out PlanImportInProgressFlag, out strPlanLevel);
                    }
                }
                // Locked wins over import in progress when a lookup reports both. With
                // FlagForGenerateError false the flags are still set, but ErrorMessage keeps its
                // passed value.
                if (PlanLockedFlag) {
                    if (FlagForGenerateError) {
                        // dictActivityLevelNomenclature starts null, and the ContainsKey call
                        // depends on GetActivityNomenclature assigning it through ref. The key is
                        // built from the level, so level "0" gives "ACTIVITYLEVEL_0". A missing
                        // key replaces the placeholder with an empty string.
                        GetActivityNomenclature(TenantName, SolutionName, ref strMANomenClature, ref dictActivityLevelNomenclature);
                        if (dictActivityLevelNomenclature.ContainsKey("ACTIVITYLEVEL_" + strPlanLevel)) {
                            strPlanNomenClature = dictActivityLevelNomenclature["ACTIVITYLEVEL_" + strPlanLevel];
                        }
                        else {
                            strPlanNomenClature = "";
                        }
                        // Level "0" uses the plan message with only $AL$SPNOMENCLATURE$AL$
                        // substituted. Any other level uses the activity message, whose extra
                        // $AL$SPPLANNOMENCLATURE$AL$ placeholder receives the shared plan label
                        // from ALResource.
                        if (strPlanLevel == "0") { //for plan
                            ErrorMessage = Localization.GetString("ALErrorResource", TenantName, "ERR_SP_PLANNER_PLANISLOCKED");
                        }
                        else { //for MA
                            ErrorMessage = Localization.GetString("ALErrorResource", TenantName, "ERR_SP_PLANNER_PLANISLOCKEDFORMA");
                            ErrorMessage = ErrorMessage.Replace("$AL$SPPLANNOMENCLATURE$AL$", Localization.GetString("ALResource", TenantName, "SP_Plan_Shared"));
                        }
                        ErrorMessage = ErrorMessage.Replace("$AL$SPNOMENCLATURE$AL$", strPlanNomenClature);
                    }
                }
                else if (PlanImportInProgressFlag) {
                    if (FlagForGenerateError) {
                        GetActivityNomenclature(TenantName, SolutionName, ref strMANomenClature, ref dictActivityLevelNomenclature);
                        if (dictActivityLevelNomenclature.ContainsKey("ACTIVITYLEVEL_" + strPlanLevel)) {
                            strPlanNomenClature = dictActivityLevelNomenclature["ACTIVITYLEVEL_" + strPlanLevel];
                        }
                        else {
                            strPlanNomenClature = "";
                        }
                        // Import in progress uses one message for every level; only the level
                        // nomenclature is substituted into it.
                        ErrorMessage = Localization.GetString("ALErrorResource", TenantName, "ERR_SP_PLANNERENGINE_IMPORTINPROGRESS");
                        ErrorMessage = ErrorMessage.Replace("$AL$SPNOMENCLATURE$AL$", strPlanNomenClature);
                    }
                }
                else {
                    // Reached only when nothing above found a lock or an import. The extra check
                    // runs only if budget and forecast reallocation or multi-year is configured,
                    // and IsPlanLocked may write ErrorMessage through ref.
                    // PlanImportInProgressFlag stays false on this path.
                    planForLockedMethod = new BulkUpdatesFacade(SessionID, UserID, TenantName, CurrentLanguage);
                    if (planForLockedMethod.IsBudgetAndForecastReallocationConfigured() || planForLockedMethod.IsMultiYearConfigured()) {
                        // Same precedence as before: PlanID is checked as a PLAN, otherwise the
                        // activity ID as an ACTIVITY. With neither ID, PlanLockedFlag stays false.
                        if (!string.IsNullOrEmpty(PlanID)) {
                            PlanLockedFlag = planForLockedMethod.IsPlanLocked(PlanID, "PLAN", FlagForGenerateError, ref ErrorMessage);
                        }
                        else if (!string.IsNullOrEmpty(MarketingActivityID)) {
                            PlanLockedFlag = planForLockedMethod.IsPlanLocked(MarketingActivityID, "ACTIVITY", FlagForGenerateError, ref ErrorMessage);
                        }
                    }
                }
            }
            catch (Exception Err) {
                throw Err;
            }
        }
        #endregion ValidatePlanForLocked

        #region AllowExpensesInCaseOfBudgetRejection
        /// <summary>
        /// This function reads the configuration file and informs that the xml has the value for 'Allow Expenses In Case Of Budget Rejection'
        /// </summary>
        /// <returns>TRUE/FALSE value to indicate if it is configured to allow expenses</returns>
        public bool AllowExpensesInCaseOfBudgetRejection() {
            // Locates the configuration file with SolutionName, unlike the other reads here, which
            // pass "StrategicPlanner". Returns true only when BUDGETREJECTIONCASES/ALLOWEXPENSES
            // holds YES in any letter case. For example, "yes" gives true, while "Y", surrounding
            // spaces, an empty value or a missing node give false. A missing file throws rather
            // than returning false.
            XPathDocument xmlPathDoc = null;
            XPathNavigator xmlNav = null;
            string AllowExpenses = null;

            try {
                xmlPathDoc = new XPathDocument(ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "SolutionConfiguration"));
                xmlNav = xmlPathDoc.CreateNavigator().SelectSingleNode("SolutionConfiguration/BUDGETREJECTIONCASES/ALLOWEXPENSES");
                if (xmlNav != null) {
                    AllowExpenses = xmlNav.Value;
                    if (!string.IsNullOrEmpty(AllowExpenses)) {
                        if (AllowExpenses.Equals("YES", StringComparison.CurrentCultureIgnoreCase)) {
                            return true;
                        }
                    }
                }
            }
            catch (Exception Err) {
                throw Err;
            }
            return false;
        }

        #endregion AllowExpensesInCaseOfBudgetRejection

        #region ApplySeparatorOnActivities
        /// <summary>
        /// To apply separator on Marketing Activities
        /// </summary>
        /// <param name="ReturnActivityListXML">ReturnActivityListXML</param>
        public void ApplySeparatorOnActivities(ref string ReturnActivityListXML) {
            // Replaces the $ALP$ placeholder in the activity paths and activity types of an
            // activity list. Paths get the configured SEPARATOR with one space on each side, so
            // "A$ALP$B" with separator ">" becomes "A > B". Types get strActivityTypeOverride with
            // no padding, so "A$ALP$B" with an override of "-" becomes "A-B".
            XmlDocument loadDoc = null;
            XmlNodeList xmlNodeList;
            XmlNodeList SubActivityTypexmlNodeList;
            string strNodeValue = "";
            string strSeparator = "";
            string str_configFilePath = null;
            XPathDocument pathDoc = null;
            XPathNavigator xmlNavSolutionConfig = null;
            MarketingActivityFacade objMarketingActivityFacade = null;
            string strActivityTypeOverride = "";
            try {
                str_configFilePath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "SolutionConfiguration");
                // When the configuration file does not exist, the separator stays empty and
                // xmlNavSolutionConfig stays null. That null navigator is still handed to
                // GetActivityTypeSeparator below.
                if (File.Exists(str_configFilePath)) {
                    pathDoc = new XPathDocument(str_configFilePath);
                    xmlNavSolutionConfig = pathDoc.CreateNavigator();
                    // XPath for Separator in the solution configuration
                    XPathNavigator xmlNode_Separator = xmlNavSolutionConfig.SelectSingleNode("SolutionConfiguration/ACTIVITYPATHCONFIGURATION/SEPARATOR");
                    if (xmlNode_Separator != null) {
                        strSeparator = xmlNode_Separator.Value;
                    }
                }
                // GetActivityTypeSeparator supplies the activity type replacement through its out
                // parameter. It runs even when ReturnActivityListXML is null.
                objMarketingActivityFacade = new MarketingActivityFacade(SessionID, UserID, TenantName, CurrentLanguage);
                objMarketingActivityFacade.GetActivityTypeSeparator(xmlNavSolutionConfig, out strActivityTypeOverride);
                loadDoc = new XmlDocument();
                // A null input skips parsing, so the empty XmlDocument serializes to an empty
                // string and the caller receives "" instead of null.
                if (ReturnActivityListXML != null) {
                    loadDoc.LoadXml(ReturnActivityListXML);
                    // The // prefix finds MARKETINGACTIVITY elements at any depth. Every
                    // ACTIVITYPATH child is rewritten, and all occurrences of the placeholder in a
                    // value are replaced.
                    xmlNodeList = loadDoc.SelectNodes("//MARKETINGACTIVITY/ACTIVITYPATH");
                    if (xmlNodeList != null && xmlNodeList.Count > 0) {
                        foreach (XmlElement node in xmlNodeList) {
                            strNodeValue = node.InnerText;
                            strNodeValue = strNodeValue.Replace("$ALP$", " " + strSeparator + " ");
                            node.InnerText = strNodeValue;
                        }
                    }
                    SubActivityTypexmlNodeList = loadDoc.SelectNodes("//MARKETINGACTIVITY/ACTIVITYTYPE");
                    if (SubActivityTypexmlNodeList != null && SubActivityTypexmlNodeList.Count > 0) {
                        foreach (XmlElement node in SubActivityTypexmlNodeList) {
                            strNodeValue = node.InnerText;
                            strNodeValue = strNodeValue.Replace("$ALP$", strActivityTypeOverride);
                            node.InnerText = strNodeValue;
                        }
                    }
                }
                // Any exception, including malformed input XML, ends the method without throwing.
                // Because this assignment is the last step, the caller's string is then left as
                // passed.
                ReturnActivityListXML = loadDoc.OuterXml;
            }
            catch {
            }
        }
        #endregion ApplySeparatorOnActivities

        #region Private Methods
        /// <summary>
        /// This method returns a xml string that has to be returned to calling function.
        /// The xml string will have only those attributes based on the input given
        /// </summary>
        /// <param name="str_UserGroupDetails">xml string for group and user of plan universe or business unit universe</param>
        /// <param name="IsSet">indicates whether i've found any permitted users or groups</param>
        /// <param name="str_RelationName">name of the relation</param>
        /// <returns>xml string to return</returns>
        private string PrepareReturnXml(string str_UserGroupDetails, out bool IsSet, string str_RelationName) {
            // Turns a search result into a FilterCollection. The relation name gets _GROUP and
            // _USER appended, and for each the first matching element anywhere in the document is
            // used. For example, "BUUNIVERSE" looks for BUUNIVERSE_GROUP and BUUNIVERSE_USER. With
            // neither present, or both without children, the result is
            // "<FilterCollection></FilterCollection>" and IsSet is false.
            XPathDocument xDoc = null;
            XPathNavigator xNav = null, xParentNode = null;
            XPathNodeIterator itr = null, itrUser = null;
            StringBuilder str_ReturnXml = null;
            try {
                str_ReturnXml = new StringBuilder(100);
                IsSet = false;
                xDoc = new XPathDocument(new StringReader(str_UserGroupDetails));
                xNav = xDoc.CreateNavigator();
                if (xNav != null) {
                    xParentNode = xNav.SelectSingleNode("//" + str_RelationName + "_GROUP");
                    str_ReturnXml.Append("<FilterCollection>");
                    // HasChildren counts any child node, including text, so a parent holding only
                    // text still sets IsSet and writes an empty RestrictedGroupList. Each GROUP's
                    // inner XML is copied without the GROUP wrapper, so the groups' child elements
                    // sit side by side in the list.
                    if (xParentNode != null && xParentNode.HasChildren) {
                        IsSet = true;
                        str_ReturnXml.Append("<RestrictedGroupList IncludeSubGroups = 'TRUE'>");
                        itr = xParentNode.Select("GROUP");
                        while (itr.MoveNext()) {
                            str_ReturnXml.Append(itr.Current.InnerXml);
                        }
                        str_ReturnXml.Append("</RestrictedGroupList>");
                    }
                    xParentNode = xNav.SelectSingleNode("//" + str_RelationName + "_USER");
                    if (xParentNode != null && xParentNode.HasChildren) {
                        IsSet = true;
                        // Unlike groups, each USER's inner XML is wrapped in its own Users
                        // element. Either section alone is enough to make IsSet true.
                        str_ReturnXml.Append("<PermittedUsers>");
                        itrUser = xParentNode.Select("USER");
                        while (itrUser.MoveNext()) {
                            str_ReturnXml.Append("<Users>");
                            str_ReturnXml.Append(itrUser.Current.InnerXml);
                            str_ReturnXml.Append("</Users>");
                        }
                        str_ReturnXml.Append("</PermittedUsers>");
                    }
                    str_ReturnXml.Append("</FilterCollection>");
                }
                return str_ReturnXml.ToString();
            }
            catch (Exception Err) {
                throw Err;
            }
        }

        /// <summary>
        /// This function returns the XML of Facets & Columns in one Facet Instance (Or to say, a Service Using a Tree on UI)
        /// </summary>
        /// <param name="sbAssociationXML">XML to which the Relationship is to be appended</param>
        /// <param name="RelatedFacetEntityList">Name of the Relationship</param>
        private void FormRelationshipNodes(StringBuilder sbAssociationXML, XPathNodeIterator RelatedFacetEntityList) {
            // Writes one RELATIONSHIP element per FACET, named from its RELATIONSHIPNAME
            // attribute, into the same builder. It recurses into RELATEDFACETS/FACET, so nested
            // facets produce nested RELATIONSHIP elements. Select returns an empty iterator rather
            // than null when nothing matches, so the recursion stops at facets that have no
            // related facets.
            XPathNodeIterator itrNestedFacets = null;
            if (RelatedFacetEntityList != null) {
                while (RelatedFacetEntityList.MoveNext()) {
                    sbAssociationXML.AppendFormat("<RELATIONSHIP NAME=\"{0}\">", RelatedFacetEntityList.Current.GetAttribute("RELATIONSHIPNAME", ""));
                    //Fetch the Facet & Column XML for each Relationship
                    itrNestedFacets = RelatedFacetEntityList.Current.Select("RELATEDFACETS/FACET");
                    if (itrNestedFacets != null) {
                        FormRelationshipNodes(sbAssociationXML, itrNestedFacets);
                    }
                    sbAssociationXML.Append("</RELATIONSHIP>");
                }
            }
        }

        /// <summary>
        /// This function checks if plan universe is available/created for the passed planID
        /// </summary>
        /// <param name="str_PlanID">planID</param>
        /// <param name="b_IsUpdate"></param>
        /// <returns>list of user and group as considered for plan universe</returns>
        public string FetchPlanUniverseForPlan(string str_PlanID, bool b_IsUpdate) {
            // Returns the plan's universe users and groups, cached per session and plan in the
            // temp folder; plan ID "42" maps to PlanUniverse_UserGroup_42.xml. The cached text is
            // returned unless b_IsUpdate is true. Otherwise a search runs and its result replaces
            // the cache, and null is returned when the search reports a status.
            SearchConfiguration p_objSearchConfigFacade = null;
            string str_PlanWithAssociation = null;
            StringBuilder sbQuery = null;
            string returnStatus = null;
            string str_PlanUniversePath = null;
            try {
                // Runs before the ID becomes part of the path, so an ID containing a character
                // such as a path separator throws ArgumentException. A null ID passes this check
                // and yields the name PlanUniverse_UserGroup_.xml.
                EnsureValidFileNamePart(str_PlanID, "str_PlanID");
                str_PlanUniversePath = ALSolutionCommon.GetTempPath(SessionID) + "PlanUniverse_UserGroup_" + str_PlanID + ".xml";
                if (File.Exists(str_PlanUniversePath) && !b_IsUpdate) {
                    return str_PlanWithAssociation = File.ReadAllText(str_PlanUniversePath);
                }
                else {
                    sbQuery = new StringBuilder(50);
                    // The query has AUTHORIZATIONREQUIRED set to FALSE and asks for the plan
                    // matched by ID, plus its PLAN_PLANUNIVERSE_USER and PLAN_PLANUNIVERSE_GROUP
                    // relationships. Placeholders 0 to 3 take the session details. Placeholder 4
                    // takes the plan ID passed through SecurityElement.Escape, so XML special
                    // characters in it stay text.
                    p_objSearchConfigFacade = new SearchConfiguration(this.SessionID, this.UserID, TenantName, this.CurrentLanguage);
                    //Prepare SearchQuery
                    sbQuery.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>PLAN</TARGETOBJECT>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
			                                                    <FIELDNAME>PLANID</FIELDNAME>
			                                                    <ALIAS>PLANID</ALIAS>
		                                                    </EXPRESSION>
                                                            </SELECTLIST>
                                                            <FILTERLIST>
                                                                <FILTER>
                                                                    <FILTERID>1</FILTERID>
                                                                    <EXPRESSION>PLANID</EXPRESSION>
                                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                </FILTER>
                                                            </FILTERLIST>
                                                            <RELATIONSHIP NAME='PLAN_PLANUNIVERSE_USER'>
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
                                                            <RELATIONSHIP NAME='PLAN_PLANUNIVERSE_GROUP'>
                                                                     <SELECTLIST>
                                                                        <EXPRESSION>
	                                                                        <FIELDNAME>GROUPID</FIELDNAME>
	                                                                        <ALIAS>GROUPID</ALIAS>
                                                                        </EXPRESSION>	       
                                                                         <EXPRESSION>
	                                                                        <FIELDNAME>GROUPNAME</FIELDNAME>
	                                                                        <ALIAS>GROUPNAME</ALIAS>
                                                                        </EXPRESSION>                                                         	                                               		                                            
                                                                    </SELECTLIST> 
                                                            </RELATIONSHIP>
                                                      </TARGETENTITY>
                                            </SEARCH>", this.CurrentLanguage,this.TenantName,this.UserID,this.SessionID, System.Security.SecurityElement.Escape(str_PlanID));
                    // GetHierarchialData fills str_PlanWithAssociation through ref and returns a
                    // status; a null or empty status counts as success. Only then is any old cache
                    // file removed, the new result written and the result returned.
                    returnStatus = p_objSearchConfigFacade.GetHierarchialData(sbQuery.ToString(), ref str_PlanWithAssociation);
                    if (string.IsNullOrEmpty(returnStatus)) {
                        if (File.Exists(str_PlanUniversePath)) {
                            File.Delete(str_PlanUniversePath);
                        }
                        File.WriteAllText(str_PlanUniversePath, str_PlanWithAssociation);
                        return str_PlanWithAssociation;
                    }
                    else {
                        // When a status is reported, nothing is written. An existing cache file
                        // stays in place for a later call made without b_IsUpdate.
                        return null;
                    }
                }
            }
            catch (Exception Err) {
                throw Err;
            }
        }

        /// <summary>
        /// This function checks if Business Unit universe is available/created for the passed BuID
        /// </summary>
        /// <param name="str_BuID">BuID</param>
        /// <param name="str_PlanID"></param>
        /// <returns>list of user and group as considered for BusUnit Universe</returns>
        private string FetchBusinessUnitUniverseForPlan(string str_BuID, string str_PlanID) {
            // Follows the same cache-or-search pattern as the plan universe, with a file keyed by
            // both IDs; business unit "7" and plan "42" give PlanBusinessUnitUniverse_7_42.xml.
            // There is no refresh parameter, so an existing file is always returned as is.
            SearchConfiguration p_objSearchConfigFacade = null;
            string str_PlanWithAssociation = null;
            StringBuilder sbQuery = null;
            string returnStatus = null;
            string str_BUUniversePath = null;
            try {
                // Both IDs are checked because both end up in the file name. An empty plan ID
                // still passes and gives a name such as PlanBusinessUnitUniverse_7_.xml.
                EnsureValidFileNamePart(str_BuID, "str_BuID");
                EnsureValidFileNamePart(str_PlanID, "str_PlanID");
                str_BUUniversePath = ALSolutionCommon.GetTempPath(SessionID) + "PlanBusinessUnitUniverse_" + str_BuID +"_" + str_PlanID + ".xml";
                if (File.Exists(str_BUUniversePath)) {
                    return str_PlanWithAssociation = File.ReadAllText(str_BUUniversePath);
                }
                else {
                    sbQuery = new StringBuilder(50);
                    // The query filters only on BUSINESSUNITID, with the escaped business unit ID
                    // as placeholder 4, and asks for the BUUNIVERSE_USER and BUUNIVERSE_GROUP
                    // relationships. The group relationship selects only GROUPID.
                    p_objSearchConfigFacade = new SearchConfiguration(this.SessionID, this.UserID, TenantName, this.CurrentLanguage);
                    //Prepare SearchQuery
                    sbQuery.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>BUSINESSUNIT</TARGETOBJECT>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
			                                                    <FIELDNAME>BUSINESSUNITID</FIELDNAME>
			                                                    <ALIAS>BUSINESSUNITID</ALIAS>
		                                                    </EXPRESSION>
                                                            </SELECTLIST>
                                                            <FILTERLIST>
                                                                <FILTER>
                                                                    <FILTERID>1</FILTERID>
                                                                    <EXPRESSION>BUSINESSUNITID</EXPRESSION>
                                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                </FILTER>
                                                            </FILTERLIST>
                                                            <RELATIONSHIP NAME='BUUNIVERSE_USER'>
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
                                                            <RELATIONSHIP NAME='BUUNIVERSE_GROUP'>
                                                                <SELECTLIST>
                                                                    <EXPRESSION>
		                                                            <FIELDNAME>GROUPID</FIELDNAME>
		                                                            <ALIAS>GROUPID</ALIAS>
	                                                            </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>
                                                        </TARGETENTITY>
                                            </SEARCH>", this.CurrentLanguage, this.TenantName, this.UserID, this.SessionID, System.Security.SecurityElement.Escape(str_BuID));
                    // A null or empty status means success, and the result is written straight to
                    // the cache file. A reported status returns null and writes nothing.
                    returnStatus = p_objSearchConfigFacade.GetHierarchialData(sbQuery.ToString(), ref str_PlanWithAssociation);
                    if (string.IsNullOrEmpty(returnStatus)) {
                        File.WriteAllText(str_BUUniversePath, str_PlanWithAssociation);
                        return str_PlanWithAssociation;
                    }
                    else {
                        return null;
                    }
                }
            }
            catch (Exception Err) {
                throw Err;
            }
        }

        /// <summary>
        /// Ensures that a value used as part of a temp file name contains no path or invalid file name characters.
        /// </summary>
        /// <param name="value">value to be used in the file name</param>
        /// <param name="paramName">name of the parameter holding the value</param>
        private static void EnsureValidFileNamePart(string value, string paramName) {
            // Rejects a value containing any character from Path.GetInvalidFileNameChars and names
            // paramName in the ArgumentException. Null and empty values pass, and handling them is
            // left to the callers.
            if (value != null && value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
                throw new ArgumentException("The identifier contains characters that are not allowed in a file name.", paramName);
            }
        }
        #endregion Private Methods
    }
    #endregion Class Definition
}
