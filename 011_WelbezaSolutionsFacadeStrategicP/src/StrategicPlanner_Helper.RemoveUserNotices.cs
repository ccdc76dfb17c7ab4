/*
 * Builds notification requests and filter XML for strategic-planner activities. The two send
 * methods strip file-system nodes from the activity XML, append a NOMENCLATURE element holding the
 * caller's level title, wrap the whole document into MESSAGE and SUBJECT strings and pass them
 * with the activity element to NotificationFacadeClass.SendNotification, returning its result or
 * null. SendRemoveUsersNotification first trims one role's list down to the entries marked
 * DISASSOCIATE and sends only when such entries exist. The remaining methods are independent
 * helpers for delete-error text, in-place currency conversion, plan-universe filters, last-level
 * detection and date-range filters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.NotificationFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.CurrencyConversionFacade;
using Welbeza.Solutions.Facade.StrategicPlannerFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using System.Data;
using System.Diagnostics;


namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    public partial class StrategicPlanner_Helper : BaseFacade
    {
        /// <summary>
        /// Sends one removal notice for the role named by NotificationType. The first three role
        /// names must match exactly, while ActivityOwner is matched case-insensitively through
        /// ToUpper, so a null NotificationType passes the first three checks and then throws there.
        /// An unknown role, or a role with no DISASSOCIATE-marked entries, sends nothing and
        /// returns null.
        /// </summary>
        public string SendRemoveUsersNotification(string ActivityDetailsXML, string NotificationType, string LevelTitle_Singular)
        {
            NotificationFacadeClass objNotificationFacadeClass = null;
            StringBuilder objMessageStrBuilder = null, objSubjectStrBuilder = null;
            string strSenderFullName = null;
            StringReader objStringReader = null;
            XPathDocument objActivityDetailsXPathDoc = null;
            XPathNavigator objActivityDetailsNavigator = null;
            XPathNodeIterator objMktActivityReaderNodeIterator = null, objMktActivityCoordinatorNodeIterator = null, objBudgetManagerNodeIterator = null, objMktActOwner = null;
            XPathNavigator objActivityNameNav = null;
            string sResultantReturnXml = null;
            int ReadersFlag = 0, CoordinatorsFlag = 0, BudgetManagerFlag = 0, ActivityOwnerFlag = 0;
            XmlDocument objActivityCustomXmlDocument = null;
            XmlElement objActivityCustomXmlNode = null;
            string strNotificationEvent = null;
            XmlElement objXmlNode = null, RemovedActivityUserNODE = null;
            XmlNode objCustomXMLNode = null;

            XPathDocument solconfigurationdoc = null;
            // The separator is used only to replace $ALP$ markers in ACTIVITYPATH further down;
            // when the configuration file or its SEPARATOR node is missing it stays null.
            string path = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "SolutionConfiguration");
            string Separator = null;

            if (File.Exists(path))
            {
                solconfigurationdoc = new XPathDocument(path);
                XPathNavigator solconfigurationdocnav = solconfigurationdoc.CreateNavigator();
                XPathNavigator nav = solconfigurationdocnav.SelectSingleNode("SolutionConfiguration/ACTIVITYPATHCONFIGURATION/SEPARATOR");
                if (nav != null)
                {
                    Separator = nav.Value;
                }
                
            }

            try
            {
                //Delete the FILESYTEM NODES if available
                DeleteFileSystemNodes(ref ActivityDetailsXML);
                //Get the XMLDocument from the ActivityDetailsXML
                objActivityCustomXmlDocument = new XmlDocument();
                // Two views of the same XML are kept: this XmlDocument is edited and later
                // serialised into the notification, while the XPathDocument below is read-only and
                // is used to test for DISASSOCIATE entries without being affected by the removals.
                objActivityCustomXmlDocument.LoadXml(ActivityDetailsXML);

                objStringReader = new StringReader(ActivityDetailsXML);
                objActivityDetailsXPathDoc = new XPathDocument(objStringReader);
                objActivityDetailsNavigator = objActivityDetailsXPathDoc.CreateNavigator();

                objActivityNameNav = objActivityDetailsNavigator.SelectSingleNode("MARKETINGACTIVITY/NAME");
                // The root must be MARKETINGACTIVITY with a NAME child; otherwise SelectSingleNode
                // returns null and reading Value throws, and the catch rethrows it.
                string mktActivityCode = objActivityNameNav.Value;

                //If the Notification Recipient is Readers
                if (NotificationType == "Readers")
                {
                    strNotificationEvent = "REMOVE_ACTIVITY_READER";

                    // Whether any reader carries a DISASSOCIATE attribute decides if a notice is
                    // sent at all; only the attribute's presence is tested, not its value.
                    objMktActivityReaderNodeIterator = objActivityDetailsNavigator.Select("MARKETINGACTIVITY/MARKETING_ACTIVITY_READERS[(attribute::DISASSOCIATE)]");
                    if (objMktActivityReaderNodeIterator.Count != 0)
                    {
                        ReadersFlag = 1;
                        // Every reader without DISASSOCIATE is removed from the editable document
                        // so that only the removed users stay listed. The query is repeated after
                        // each removal because the previous match is gone: for readers A
                        // (DISASSOCIATE), B and C, B is removed, then C, then the query returns
                        // null and the loop ends with only A left. Only direct children of the
                        // root MARKETINGACTIVITY are affected.
                        RemovedActivityUserNODE = (XmlElement)objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_READERS[not(attribute::DISASSOCIATE)]");
                        while (true)
                        {
                            if (RemovedActivityUserNODE == null)
                                break;
                            else
                            {
                                objCustomXMLNode = objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY");
                                objCustomXMLNode.RemoveChild(RemovedActivityUserNODE);
                                RemovedActivityUserNODE = (XmlElement)objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_READERS[not(attribute::DISASSOCIATE)]");
                            }
                        }
                    }
                }
                //If the Notification recipient is Activity Coordinator for the AT
                if (NotificationType == "ActivityCoordinator")
                {
                    strNotificationEvent = "REMOVE_ACTIVITY_COORDINATOR";

                    // Same filtering as for readers, applied to MARKETING_ACTIVITY_COORDINATOR
                    // entries.
                    objMktActivityCoordinatorNodeIterator = objActivityDetailsNavigator.Select("MARKETINGACTIVITY/MARKETING_ACTIVITY_COORDINATOR[(attribute::DISASSOCIATE)]");
                    if (objMktActivityCoordinatorNodeIterator.Count != 0)
                    {
                        CoordinatorsFlag = 1;
                        RemovedActivityUserNODE = (XmlElement)objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_COORDINATOR[not(attribute::DISASSOCIATE)]");
                        while (true)
                        {
                            if (RemovedActivityUserNODE == null)
                                break;
                            else
                            {
                                objCustomXMLNode = objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY");
                                objCustomXMLNode.RemoveChild(RemovedActivityUserNODE);
                                RemovedActivityUserNODE = (XmlElement)objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_COORDINATOR[not(attribute::DISASSOCIATE)]");
                            }
                        }
                    }
                }
                //If the Notification recipient is Budget Manager for the AT
                if (NotificationType == "BudgetManager")
                {
                    strNotificationEvent = "REMOVE_BUDGETMANAGER";
                    // Same filtering as for readers, applied to BUDGETMANAGER entries.
                    objBudgetManagerNodeIterator = objActivityDetailsNavigator.Select("MARKETINGACTIVITY/BUDGETMANAGER[(attribute::DISASSOCIATE)]");
                    if (objBudgetManagerNodeIterator.Count != 0)
                    {
                        BudgetManagerFlag = 1;
                        RemovedActivityUserNODE = (XmlElement)objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/BUDGETMANAGER[not(attribute::DISASSOCIATE)]");
                        while (true)
                        {
                            if (RemovedActivityUserNODE == null)
                                break;
                            else
                            {
                                objCustomXMLNode = objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY");
                                objCustomXMLNode.RemoveChild(RemovedActivityUserNODE);
                                RemovedActivityUserNODE = (XmlElement)objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/BUDGETMANAGER[not(attribute::DISASSOCIATE)]");
                            }
                        }
                    }
                }

                //If the Notification recipient is Activity Owner for the AT
                if (NotificationType.ToUpper().Equals("ACTIVITYOWNER"))
                {
                    strNotificationEvent = "REMOVE_MARKETINGOWNER";
                    // Same filtering as for readers, applied to MARKETING_ACTIVITY_OWNER entries;
                    // this is the only role check that ignores case.
                    objMktActOwner = objActivityDetailsNavigator.Select("MARKETINGACTIVITY/MARKETING_ACTIVITY_OWNER[(attribute::DISASSOCIATE)]");
                    if (objMktActOwner.Count != 0)
                    {
                        //The notification is sent to the following user who has been removed from the ActivityOwner List.
                        ActivityOwnerFlag = 1;
                        RemovedActivityUserNODE = (XmlElement)objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_OWNER[not(attribute::DISASSOCIATE)]");
                        while (true)
                        {
                            if (RemovedActivityUserNODE == null)
                                break;
                            else
                            {
                                objCustomXMLNode = objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY");
                                objCustomXMLNode.RemoveChild(RemovedActivityUserNODE);
                                RemovedActivityUserNODE = (XmlElement)objActivityCustomXmlDocument.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_OWNER[not(attribute::DISASSOCIATE)]");
                            }
                        }
                    }
                }
                // The role checks are mutually exclusive for any one NotificationType, so at most
                // one flag is set, and the event name chosen in that branch is the one sent.
                if (ReadersFlag == 1 || CoordinatorsFlag == 1 || BudgetManagerFlag == 1 || ActivityOwnerFlag == 1)
                {
                    if (strNotificationEvent != null)
                    {
                        // The sender's display name is looked up from the current user's ID and
                        // ends up in the Sender attribute of the MESSAGE element.
                        strSenderFullName = GetUserName_FromUserID(this.UserID);
                        StringBuilder objIndexXmlStrBuilder = null;
                        objIndexXmlStrBuilder = new StringBuilder();

                        // NOMENCLATURE is appended before any OuterXml is taken, so it appears in
                        // the message, in the subject and in the activity element passed as the
                        // first argument to SendNotification.
                        objActivityCustomXmlNode = objActivityCustomXmlDocument.CreateElement("NOMENCLATURE");
                        objActivityCustomXmlNode.InnerText = LevelTitle_Singular;

                        objXmlNode = (XmlElement)objActivityCustomXmlDocument.SelectSingleNode("//MARKETINGACTIVITY");
                        if (objXmlNode != null)
                        {
                            objXmlNode.AppendChild(objActivityCustomXmlNode);
                        }

                        XmlElement Node = null;
                        // The activity element is looked up under a MARKETINGACTIVITYCOLLECTION
                        // root first and then as the root itself; if neither exists Node is null
                        // and the next line throws.
                        Node = (XmlElement)objActivityCustomXmlDocument.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");

                        if (Node == null)
                            Node = (XmlElement)objActivityCustomXmlDocument.SelectSingleNode("MARKETINGACTIVITY");

                        XmlElement actpath = (XmlElement)Node.SelectSingleNode("ACTIVITYPATH");
                        if (actpath != null)
                        {
                            // Each $ALP$ marker becomes the separator padded with spaces: with
                            // Separator '>', 'Plan$ALP$Region' becomes 'Plan > Region'. With no
                            // separator configured, the null concatenates as empty text, giving
                            // 'Plan  Region' with two spaces. The edit is made in place, so it
                            // also shows in objXmlNode when that is the same element.
                            actpath.InnerXml = actpath.InnerXml.Replace("$ALP$", " " + Separator + " ");
                        }

                        XmlElement ActDescription = (XmlElement)Node.SelectSingleNode("DESCRIPTION");
                        objMessageStrBuilder = new StringBuilder(200);
                        objSubjectStrBuilder = new StringBuilder(200);

                        // The message body is the whole edited document, not just the activity
                        // element, and the subject below wraps the same XML; the sender name is
                        // passed through TrimAndReplaceSpecialChars before being placed inside the
                        // single-quoted attribute.
                        objMessageStrBuilder.AppendFormat("<MESSAGE Sender='{0}'>{1}</MESSAGE>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(strSenderFullName), objActivityCustomXmlDocument.OuterXml);
                        objSubjectStrBuilder.AppendFormat("<SUBJECT>{0}</SUBJECT>", objActivityCustomXmlDocument.OuterXml);

                        objNotificationFacadeClass = new NotificationFacadeClass(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage, this.SolutionName);
                        // The first argument is the first MARKETINGACTIVITY found by the
                        // descendant search, carrying the appended NOMENCLATURE and the already
                        // replaced path.
                        sResultantReturnXml = objNotificationFacadeClass.SendNotification(objXmlNode.OuterXml, objSubjectStrBuilder.ToString(), objMessageStrBuilder.ToString(), strNotificationEvent);

                        if (sResultantReturnXml != null)
                        {
                            // A null result from SendNotification falls through to the same null
                            // return as the case where nobody was removed, so callers cannot tell
                            // the two apart.
                            return sResultantReturnXml;
                        }
                    }
                }
                return null;
            }
            catch (Exception objExp)
            {
                throw objExp;
            }
        }
        /// <summary>
        /// Sends the activity XML under an event name chosen by the caller, with no recipient
        /// filtering and no ACTIVITYPATH separator replacement. A null or empty
        /// NotificationEventType skips all work and returns null.
        /// </summary>
        public string SendNotificationToUsers(string ActivityDetailsXML, string NotificationEventType, string LevelTitle_Singular)
        {
            NotificationFacadeClass objNotificationFacadeClass = null;
            StringBuilder objMessageStrBuilder = null, objSubjectStrBuilder = null;
            string strSenderFullName = null;
            string sResultantReturnXml = null;
            string sUserXml = null;
            XmlDocument objActivityCustomXmlDocument = null;
            XmlElement objActivityCustomXmlNode = null, objXmlNode = null;

            try
            {
                //Delete the FILESYTEM NODES if available
                DeleteFileSystemNodes(ref ActivityDetailsXML);
                if ((NotificationEventType != null) && (NotificationEventType != ""))
                {
                    UserFacade UserFacadeManager = new UserFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                    // The current user's record is fetched as XML and reduced to a display name by
                    // GetUserDetails; base.UserID must convert to an unsigned 64-bit value, or
                    // Convert.ToUInt64 throws.
                    UserFacadeManager.GetUser(Convert.ToUInt64(base.UserID), "", "", ref sUserXml);

                    strSenderFullName = GetUserDetails(sUserXml);
                    objActivityCustomXmlDocument = new XmlDocument();
                    StringBuilder objIndexXmlStrBuilder = new StringBuilder();
                    objActivityCustomXmlDocument.LoadXml(ActivityDetailsXML);

                    objActivityCustomXmlNode = objActivityCustomXmlDocument.CreateElement("NOMENCLATURE");
                    objActivityCustomXmlNode.InnerText = LevelTitle_Singular;

                    // As in SendRemoveUsersNotification, NOMENCLATURE goes under the first
                    // MARKETINGACTIVITY found anywhere in the document, before the XML is
                    // serialised into message and subject.
                    objXmlNode = (XmlElement)objActivityCustomXmlDocument.SelectSingleNode("//MARKETINGACTIVITY");
                    if (objXmlNode != null)
                    {
                        objXmlNode.AppendChild(objActivityCustomXmlNode);
                    }
                    objMessageStrBuilder = new StringBuilder(200);
                    objSubjectStrBuilder = new StringBuilder(200);

                    objMessageStrBuilder.AppendFormat("<MESSAGE Sender='{0}'>{1}</MESSAGE>", ALSpecialCharHandling.TrimAndReplaceSpecialChars(strSenderFullName), objActivityCustomXmlDocument.OuterXml);
                    objSubjectStrBuilder.AppendFormat("<SUBJECT>{0}</SUBJECT>", objActivityCustomXmlDocument.OuterXml);

                    objNotificationFacadeClass = new NotificationFacadeClass(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage,this.SolutionName);
                    // If the document has no MARKETINGACTIVITY element, objXmlNode is null and
                    // reading OuterXml throws.
                    sResultantReturnXml = objNotificationFacadeClass.SendNotification(objXmlNode.OuterXml, objSubjectStrBuilder.ToString(), objMessageStrBuilder.ToString(), NotificationEventType);

                    if (sResultantReturnXml != null)
                    {
                        return sResultantReturnXml;
                    }
                }
                return null;
            }
            catch (Exception objExp)
            {
                throw objExp;
            }
        }

        /// <summary>
        /// Gets user full name by passing the user xml
        /// </summary>
        /// <param name="UserXML"></param>
        /// <returns></returns>
        public string GetUserDetails(string UserXML)
        {
            return ALSolutionCommon.GetUserDetails(UserXML, this.TenantName, this.CurrentLanguage);
        }
        /// <summary>
        /// This method is to Get the error message for activity delete.
        /// </summary>
        /// <param name="m_ActivitydeleteCondition">ActivityDeleteConditions</param>
        /// <returns>For valid condition : Error message 
        /// Otherwise : Activity cannot be deleted string</returns>
        public string GetActivityDeleteErrorMessage(ActivityDeleteConditions m_ActivitydeleteCondition, string ActivityLevelNomenclature,string SubActivityNomenclature)
        {
            string strMessage = null;
            StringBuilder objErrorMessageBuilder = null;
            XPathDocument objXPathDoc = null;
            XPathNavigator objNav = null;
            XPathNavigator objErrorNav = null;
            string strErrorCode = null;

            try
            {
                // This default is returned unchanged when no matching error entry is found.
                strMessage = "Activity cannot be deleted";

                if (string.IsNullOrEmpty(ActivityLevelNomenclature))
                {
                    ActivityLevelNomenclature = "Activity";
                }
                if (string.IsNullOrEmpty(SubActivityNomenclature))
                {
                    SubActivityNomenclature = "Sub-Activities";
                }

                // Estimates are handled apart from the other conditions: the text comes from the
                // localized ALErrorResource and only $ACTIVITYNOMENCLATURE$ is replaced, whereas
                // every other condition reads the tenant's message XML below.
                if (m_ActivitydeleteCondition.Equals(ActivityDeleteConditions.ESTIMATESPRESENT))
                {
                    strMessage = Localization.GetString("ALErrorResource", this.TenantName, "ERR_SP_ACTIVITYDELETE_ESTIMATEPRESENT");
                    strMessage = strMessage.Replace("$ACTIVITYNOMENCLATURE$", ActivityLevelNomenclature);
                    return strMessage;
                }

                objErrorMessageBuilder = new StringBuilder();
                // The installation directory is joined to the tenant name with no separator, so it
                // must end with a backslash: C:\App\ and tenant T1 give
                // C:\App\T1\Repository\Message\StrategicPlanner_ErrorMessage.xml. A missing file
                // makes the XPathDocument constructor throw.
                objErrorMessageBuilder.AppendFormat("{0}{1}\\Repository\\Message\\StrategicPlanner_ErrorMessage.xml", ALSolutionCommon.GetInstallationDir(), this.TenantName);

                objXPathDoc = new XPathDocument(objErrorMessageBuilder.ToString());
                objNav = objXPathDoc.CreateNavigator();

                // Each enum value maps to an error code of the same name. Any value not listed
                // leaves strErrorCode null, which concatenates as an empty string, so the query
                // looks for ERRORCODE='' and the default text is returned unless such an entry
                // exists.
                switch (m_ActivitydeleteCondition)
                {
                    case ActivityDeleteConditions.MARKETINGACTIVITY_UNDERREVIEW:
                        strErrorCode = "MARKETINGACTIVITY_UNDERREVIEW";
                        break;
                    case ActivityDeleteConditions.MARKETINGACTIVITY_SUBMITTEDFORAPPROVAL:
                        strErrorCode = "MARKETINGACTIVITY_SUBMITTEDFORAPPROVAL";
                        break;
                    case ActivityDeleteConditions.SUBACTIVITIESPRESENT:
                        strErrorCode = "SUBACTIVITIESPRESENT";
                        break;
                    case ActivityDeleteConditions.COMMITMENTSPRESENT:
                        strErrorCode = "COMMITMENTSPRESENT";
                        break;
                    case ActivityDeleteConditions.INVOICESPRESENT:
                        strErrorCode = "INVOICESPRESENT";
                        break;
                    case ActivityDeleteConditions.ACCESSDENIED:
                        strErrorCode = "ACCESSDENIED";
                        break;
                    case ActivityDeleteConditions.UNKNOWNERROR:
                        strErrorCode = "UNKNOWNERROR";
                        break;

                }
                // Only entries under the MARKETINGACTIVITY business object with TYPE='ERROR' are
                // considered.
                objErrorNav = objNav.SelectSingleNode("//BUSINESSOBJECT[@Name='MARKETINGACTIVITY']/ERROR[@ERRORCODE='" + strErrorCode + "' and @TYPE='ERROR']");
                if (objErrorNav != null)
                {
                    // InnerXml keeps any markup or escaped characters of the entry as written. No
                    // placeholder is a substring of another, so the order of replacement does not
                    // matter; with 'Campaign' as level title, $ACTIVITYNOMENCLATURE$ becomes
                    // 'Campaign' and $ACTIVITYNOMENCLATURELOWERCASE$ becomes 'campaign'.
                    strMessage = objErrorNav.InnerXml.Trim();
                    strMessage = strMessage.Replace("$ACTIVITYNOMENCLATURE$", ActivityLevelNomenclature);
                    strMessage = strMessage.Replace("$SUBACTIVITYNOMENCLATURE$", SubActivityNomenclature);
                    strMessage = strMessage.Replace("$SUBACTIVITYNOMENCLATURELOWERCASE$", SubActivityNomenclature.ToLower());
                    strMessage = strMessage.Replace("$ACTIVITYNOMENCLATURELOWERCASE$", ActivityLevelNomenclature.ToLower());
                    return strMessage;
                }

                return strMessage;

            }
            catch (Exception objExp)
            {
                throw objExp;
            }

        }


        /// <summary>
        /// Replaces Amount with its converted value only when both currency codes are non-empty,
        /// the converter returns null and the returned XML holds a parsable AMOUNTTOCHECK/AMOUNT;
        /// otherwise Amount is left as passed in.
        /// </summary>
        public void CalculateOverspentAmount(string ParentCurrncyType, string CurrencyType, ref double Amount)
        {
            StringBuilder sbCurrConvXml = null;
            string sConvertedXML = null;
            string sConvertedAmountXml = null;
            XPathDocument xpdDocument = null;
            XPathNavigator xpdParentAmountNvgtr = null;
            XPathNavigator xpdAmountToCheckNvgtr = null;
            double dblConvertedAmt = 0.0;
            CurrencyConversionClass objCurrencyconversion = null;
            try
            {
                //Convert the amount entered by the user to the parent currency type
                if ((!string.IsNullOrEmpty(ParentCurrncyType)) && (!string.IsNullOrEmpty(CurrencyType)))
                {
                    sbCurrConvXml = new StringBuilder();
                    // The amount is tagged with ParentCurrncyType, and CurrencyType is passed
                    // separately with DateTime.Now as the date argument. Amount is formatted with
                    // the current culture, and the result below is parsed with the current culture
                    // too.
                    sbCurrConvXml.AppendFormat(@"<CURRENCYCONVERSION>
                                                                <AMOUNTTOCHECK>
                                                                    <CURRENCY>{0}</CURRENCY>
                                                                    <AMOUNT>{1}</AMOUNT>
                                                                </AMOUNTTOCHECK>
                                                            </CURRENCYCONVERSION>", ParentCurrncyType, Amount);
                    objCurrencyconversion = new CurrencyConversionClass(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                    sConvertedXML = objCurrencyconversion.ConvertToCurrencyType(
                                                            sbCurrConvXml.ToString(),
                                                            CurrencyType,
                                                            DateTime.Now,
                                                            out sConvertedAmountXml);
                    // A null return is treated as success, and the converted figure is then read
                    // from the out XML.
                    if (sConvertedXML == null)
                    {
                        xpdDocument = new XPathDocument(new StringReader(sConvertedAmountXml));
                        xpdParentAmountNvgtr = xpdDocument.CreateNavigator();
                        xpdAmountToCheckNvgtr = xpdParentAmountNvgtr.SelectSingleNode("//AMOUNTTOCHECK/AMOUNT");
                        if (xpdAmountToCheckNvgtr != null)
                        {
                            // A non-numeric AMOUNT leaves Amount unchanged instead of throwing.
                            if (double.TryParse(xpdAmountToCheckNvgtr.InnerXml, out dblConvertedAmt))
                            {
                                Amount = dblConvertedAmt;
                            }
                        }
                    }
                }
            }
            catch (Exception objExp)
            {
                throw objExp;
            }
        }

        /// <summary>
        /// Turns the plan-universe groups and users under the given activity navigator into
        /// FilterCollection XML. IsPlanUniverseSet becomes true when either list has children. A
        /// null navigator yields an empty string, while a navigator with no universe nodes yields
        /// an empty FilterCollection element.
        /// </summary>
        public string GetPermittedUserAndGroupXML(XPathNavigator MktActivityForPlanNav, out bool IsPlanUniverseSet)
        {
            XPathNavigator singleNode = null;
            XPathNodeIterator iterator = null;
            StringBuilder builder = null;
            try
            {
                builder = new StringBuilder();
                // Assigned before anything else so that the out parameter is set on every return
                // path.
                IsPlanUniverseSet = false;
                if (MktActivityForPlanNav != null)
                {
                    singleNode = MktActivityForPlanNav.SelectSingleNode("PLAN_PLANUNIVERSE_GROUP");
                    builder.Append("<FilterCollection>");
                    if ((singleNode != null) && singleNode.HasChildren)
                    {
                        IsPlanUniverseSet = true;
                        builder.Append("<RestrictedGroupList IncludeSubGroups = 'TRUE'>");
                        // The group's inner XML is appended in the loop's increment step, which
                        // runs after each successful MoveNext, so the contents of every GROUP are
                        // concatenated inside one RestrictedGroupList with no wrapper per group.
                        for (iterator = singleNode.Select("GROUP"); iterator.MoveNext(); builder.Append(iterator.Current.InnerXml))
                        {
                        }
                        builder.Append("</RestrictedGroupList>");
                    }
                    singleNode = MktActivityForPlanNav.SelectSingleNode("PLAN_PLANUNIVERSE_USER");
                    if ((singleNode != null) && singleNode.HasChildren)
                    {
                        IsPlanUniverseSet = true;
                        builder.Append("<PermittedUsers>");
                        // Here the body opens Users and the increment closes it, so two USER nodes
                        // with inner XML '1' and '2' produce
                        // <PermittedUsers><Users>1</Users><Users>2</Users></PermittedUsers>.
                        for (iterator = singleNode.Select("USER"); iterator.MoveNext(); builder.Append("</Users>"))
                        {
                            builder.Append("<Users>");
                            builder.Append(iterator.Current.InnerXml);
                        }
                        builder.Append("</PermittedUsers>");
                    }
                    builder.Append("</FilterCollection>");
                }
                return builder.ToString();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Returns true when no ACTIVITYLEVEL in the configuration has a Level above ActivityLevel.
        /// XPath 1.0 compares relational operands as numbers, so the quoted literal is still
        /// compared numerically: with levels 1, 2 and 3, level 3 gives true and level 2 gives
        /// false. A configuration with no levels makes every level the last; SolutionConfigNav must
        /// not be null.
        /// </summary>
        public bool IsLastLevelActivity(ulong ActivityLevel, XPathNavigator SolutionConfigNav)
        {
            if (SolutionConfigNav.SelectSingleNode("//SolutionConfiguration/ACTIVITYLEVEL_NOMENCLATURE/ACTIVITYLEVEL[@Level>'" + ActivityLevel + "']") == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds two sibling date elements with no enclosing root, so the caller must wrap them:
        /// the reference date comes first and the shifted date second. A true SetRefDateasStartDate
        /// writes the reference as StartDate and the shifted date as EndDate; false swaps the two
        /// tags.
        /// </summary>
        public string AddDateRangeValPSFilter(int iDays, int iMonth, int iYear, DateTime StartDate, bool SetRefDateasStartDate)
        {
            StringBuilder sbFilter = null;
            string strDateType = null;
            string sFilter = null;
            try
            {
                sbFilter = new StringBuilder();
                if (SetRefDateasStartDate)
                    strDateType = "StartDate";
                else
                    strDateType = "EndDate";
                // The verbatim string keeps its line breaks and indentation inside the output.
                sbFilter.AppendFormat(@"<{3}>
                                                    <Day>{0}</Day>
                                                    <Month>{1}</Month>
                                                    <Year>{2}</Year>
                                                </{3}>", StartDate.Day, StartDate.Month, StartDate.Year, strDateType);
                // Offsets are applied as days, then months, then years, and may be negative.
                // AddMonths clamps to the month's last day, so day 31 plus one month into a 30-day
                // month yields day 30. Reassigning the parameter does not change the caller's
                // value.
                StartDate = StartDate.AddDays(iDays).AddMonths(iMonth).AddYears(iYear);
                if (SetRefDateasStartDate)
                    strDateType = "EndDate";
                else
                    strDateType = "StartDate";
                sbFilter.AppendFormat(@"<{3}>
                                                    <Day>{0}</Day>
                                                    <Month>{1}</Month>
                                                    <Year>{2}</Year>
                                                </{3}>", StartDate.Day, StartDate.Month, StartDate.Year, strDateType);
                sFilter = sbFilter.ToString();
                return sFilter;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

    }

}
