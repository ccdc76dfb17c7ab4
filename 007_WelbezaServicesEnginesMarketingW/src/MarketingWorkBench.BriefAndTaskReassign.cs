/*
 * Reassigns marketing briefs and workflow tasks from one user to another and raises the
 * notifications that follow. ReassignRolesForBriefsPM and ReassignRolesForTasks read an
 * OBJECTCOLLECTION of OBJECT rows and skip rows whose new user is empty, "0" or equal to the old
 * user. For each remaining row they batch one UPDATEDATA operation into a single transactional
 * OMInterface call and stamp a REASSIGNROLESNOTIFICATIONS event whose payload lists the affected
 * briefs or activities. The two SendReassignRolesNotifications methods read that payload shape
 * under EXTRAINFORMATION and stamp one notification per entry, logging failures instead of
 * returning them. StampNotificationForNewDM sends a deliverable e-mail directly, and
 * GetAssociatedFacetListForNotifications assembles related-facet and fixed relationship select
 * lists from the tenant's notification configuration.
 */
#region NameSpaces

using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Data;
using System.Linq;


using System.Collections.Generic;

/*Engine References*/
using Welbeza;
using Welbeza.Diagnostic;
/*Engines*/
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.InfrastructureEngine;

#endregion

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
	{
        /// <summary>
        /// Sends one e-mail notification about a deliverable to the user in DMUserID, copying the
        /// PM and APM when they are distinct people. The method returns nothing, so errors from the
        /// helper or the notification engine never reach the caller.
        /// </summary>
        private void StampNotificationForNewDM(string DeliverableID, string PMID, string APMID, string DMUserID, string NewDMName, XPathNavigator RootNode)
        {
            StringBuilder sbDetailedMessage = null;
            StringBuilder sbSubject = null;
            string strOutput = null;
            string strNotificationXML = null;
            NotificationHelper notificationHelper = null;
            EmailChannel emailChannel = null;
            string strScreenURL;
            NotificationEngine.NotificationEngine objNotificationEngine = null;

            notificationHelper = new NotificationHelper(UserID, SessionID, Language, TenantName);
            notificationHelper.Init("5024", UserID.ToString());
            emailChannel = new EmailChannel(PriorityType.NORMAL, false);

            // The DM is always the TO recipient, even when the same user is also the PM or APM.
            emailChannel.AddRecipient("TO", DMUserID, false);

            // The PM is copied only when set and not the DM, compared case-insensitively, so these
            // checks never give one user both a TO and a CC.
            if (!string.IsNullOrEmpty(PMID) && string.Compare(DMUserID, PMID, true) != 0)
            {
                emailChannel.AddRecipient("CC", PMID, false);
            }

            // The APM is copied only when set and different from both the DM and the PM. Example:
            // DM 12, PM 12, APM 30 gives TO 12 and CC 30; DM 12, PM 30, APM 30 gives TO 12 and a
            // single CC 30.
            if (!string.IsNullOrEmpty(APMID) && string.Compare(APMID, DMUserID, true) != 0 && string.Compare(PMID, APMID, true) != 0)
            {
                emailChannel.AddRecipient("CC", APMID, false);
            }

            notificationHelper.AddChannel(emailChannel);

            // Body and subject wrap the same RootNode.InnerXml, one in MESSAGE and one in SUBJECT,
            // so the root's child markup is copied verbatim into both and the helper receives XML
            // rather than plain text.
            sbDetailedMessage = new StringBuilder();
            sbDetailedMessage.AppendFormat("<MESSAGE>");
            sbDetailedMessage.Append(RootNode.InnerXml);
            sbDetailedMessage.AppendFormat("</MESSAGE>");

            sbSubject = new StringBuilder();
            sbSubject.AppendFormat("<SUBJECT>");
            sbSubject.Append(RootNode.InnerXml);
            sbSubject.AppendFormat("</SUBJECT>");

            // The deliverable screen link is added to the notification under the name
            // DeliverableScreenURL.
            strScreenURL = this.GetEmailScreenURL(DeliverableID, "DELIVERABLE", null);

            // Each helper call returns an error string, but only the result of GetNotificationXML
            // is tested below.
            strOutput = notificationHelper.AddSubject(sbSubject.ToString());
            strOutput = notificationHelper.AddMessage(sbDetailedMessage.ToString());
            strOutput = notificationHelper.AddLink("DeliverableScreenURL", strScreenURL);
            strOutput = notificationHelper.GetNotificationXML(ref strNotificationXML);
            // The notification is stamped only when the helper reported no error (null) and
            // produced XML; otherwise nothing is sent and the method returns silently.
            if (strOutput == null && strNotificationXML != null)
            {
                objNotificationEngine = new NotificationEngine.NotificationEngine(UserID, Language, TenantName);
                strOutput = objNotificationEngine.StampNotification(strNotificationXML);
            }            
        }

        /// <summary>
        /// Builds an XML fragment, returned through AssociatedFacetList, made of the RELATEDFACETS
        /// children configured for each notification type and workflow type, followed by two fixed
        /// relationship select lists. The fragment has several top-level elements and no wrapper,
        /// so it has to be placed inside an enclosing element before it can be parsed as a
        /// document.
        /// </summary>
        private void GetAssociatedFacetListForNotifications(string NotificationTypeIDs, string WorkflowTypeID, string SolutionName, out string AssociatedFacetList)
        {
            string FilePath = null;
            AssociatedFacetList = string.Empty;
            // The configuration path is resolved from the tenant and solution. If that file does
            // not exist, every ID is skipped and only the fixed fragment is returned.
            FilePath = ALCommon.GetSolutionConfigurationXMLPath(TenantName, SolutionName, "NotificationConfiguration");
            // NotificationTypeIDs is split on commas with no trimming, so "A, B" looks up the
            // second ID as " B" with its leading space. A null NotificationTypeIDs makes Split
            // throw.
            foreach (var iNotificationTypeID in NotificationTypeIDs.Split(','))
            {
                if (File.Exists(FilePath))
                {
                    XDocument ConfigurationXML = XDocument.Load(FilePath);
                    // Both IDs are inserted into the XPath predicate as they are, so only exact,
                    // case-sensitive attribute values match, and a WFType counts only when it sits
                    // under the matching NotificationType.
                    XElement ConfigurationNode = ConfigurationXML.XPathSelectElement("NOTIFICATIONCONFIGURATION/NotificationType[@NotificationTypeID='" + iNotificationTypeID + "']/WFType[@WFTypeID='" + WorkflowTypeID + "']");
                    // An ID with no matching node contributes nothing. A matching node must have a
                    // RELATEDFACETS child, because Element returns null for a missing child and
                    // calling Elements on that null throws.
                    if (ConfigurationNode != null)
                    {
                        IEnumerable<XElement> FacetNodes = ConfigurationNode.Element("RELATEDFACETS").Elements();
                        foreach (XElement FacetNode in FacetNodes)
                        {
                            // Duplicates are removed by text: a facet's serialized XML is appended
                            // only if that exact string does not already occur anywhere in the
                            // accumulated list. Example: if IDs A and B both list the same facet
                            // element, it appears once; a facet whose markup is a substring of one
                            // already added is also skipped.
                            if (!AssociatedFacetList.Contains(FacetNode.ToString()))
                                AssociatedFacetList += FacetNode.ToString();
                        }
                    }
                }
            }

            // These two relationship blocks are appended on every call, whatever the configuration
            // holds, so the result is never empty even when no ID matches. They select process
            // fields through PROCESS_INFORMATION and workflow fields through
            // WORKFLOWPROCESS_WORKFLOWINFORMATION.
            AssociatedFacetList += @"<RELATIONSHIP NAME='PROCESS_INFORMATION'>
                                        <SELECTLIST>
							                <EXPRESSION>
								                <FIELDNAME>PERCENTDONE</FIELDNAME>
								                <ALIAS>PERCENTDONE</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>FINISHMODE</FIELDNAME>
								                <ALIAS>FINISHMODE</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>NOTIFYCONTRIBUTORSONRESPONSE</FIELDNAME>
								                <ALIAS>NOTIFYCONTRIBUTORSONRESPONSE</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>LASTREMINDERSENT</FIELDNAME>
								                <ALIAS>LASTREMINDERSENT</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>DURATIONUNIT</FIELDNAME>
								                <ALIAS>DURATIONUNIT</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
								                <ALIAS>PROCESSDEFINITIONID</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>NOTIFYONRESPONSE</FIELDNAME>
								                <ALIAS>NOTIFYONRESPONSE</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>PROCESSCOST</FIELDNAME>
								                <ALIAS>PROCESSCOST</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
								                <ALIAS>PACKAGEDEFINITIONID</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>DURATION</FIELDNAME>
								                <ALIAS>DURATION</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
								                <ALIAS>COMPLETEDDURATION</ALIAS>
							                </EXPRESSION>
                                        </SELECTLIST>
                                    </RELATIONSHIP>
                                    <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                        <SELECTLIST>
							                <EXPRESSION>
								                <FIELDNAME>ROUTEMETHOD</FIELDNAME>
								                <ALIAS>ROUTEMETHOD</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
								                <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>REVISIONNUMBER</FIELDNAME>
								                <ALIAS>REVISIONNUMBER</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>REMINDERFREQUENCY</FIELDNAME>
								                <ALIAS>REMINDERFREQUENCY</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>NOTIFYINADVANCE</FIELDNAME>
								                <ALIAS>NOTIFYINADVANCE</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>NOTIFYNOOFDAYS</FIELDNAME>
								                <ALIAS>NOTIFYNOOFDAYS</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>APPROVALSJOBID</FIELDNAME>
								                <ALIAS>APPROVALSJOBID</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>NOTIFYIFJOBDELAYED</FIELDNAME>
								                <ALIAS>NOTIFYIFJOBDELAYED</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>WORKFLOWCATEGORY</FIELDNAME>
								                <ALIAS>WORKFLOWCATEGORY</ALIAS>
							                </EXPRESSION>
                                        </SELECTLIST>
                                    </RELATIONSHIP>";
        }

        #region ReassignRoles For Briefs PM

        /// <summary>
        /// Performs the Reassign of user for all the objects with the given role.
        /// </summary>
        /// <param name="str_ObjectSourceXML">Includes ObjetIDs and also their respective newuser ids (i.e. object already present, but the corresponding user to allocated is different)</param>
        /// <param name="str_RoleType">Role type based on Role Element Type</param>
        /// <param name="str_OldUserID">Old userID (i.e. the user to be replaced)</param>
        /// <returns>Error (or) blank in case of the success</returns>
        private string ReassignRolesForBriefsPM(string str_ObjectSourceXML, string str_RoleType, string str_OldUserID)
        {
            string strOutput = null;
            XPathDocument xPathDoc = null;
            XPathNodeIterator iterObjectCollection = null;
            string strNewUserID = null;
            string strBriefID = null;
            string strBriefTypeID = null;
            string strBriefCollectionForNotificationsXML = null;
            string strJSMessage = null;
            string strOperationCollectionXML = null;
            string strEventNodeXML = null;
            StringBuilder sbOperationCollection;
            StringBuilder sbBriefsIDsList = null;
            Welbeza.Framework.OMInterface objDataLayer = null;

            sbOperationCollection = new StringBuilder(100);

            sbBriefsIDsList = new StringBuilder(100);

            // The source XML must have an OBJECTCOLLECTION root with OBJECT children; each OBJECT
            // is read for NEWUSERID, OBJECTID and BRIEFTYPEID.
            xPathDoc = new XPathDocument(new System.IO.StringReader(str_ObjectSourceXML));

            iterObjectCollection = xPathDoc.CreateNavigator().Select("OBJECTCOLLECTION/OBJECT");

            foreach (XPathNavigator navigator in iterObjectCollection)
            {
                // Every OBJECT must carry NEWUSERID: SelectSingleNode returns null for a missing
                // child, and the Value access then throws. OBJECTID and BRIEFTYPEID are read only
                // for rows that pass the check below.
                strNewUserID = navigator.SelectSingleNode("NEWUSERID").Value;

                // A row is skipped when the new user is empty, the literal "0", or the same as the
                // old user by exact, case-sensitive string comparison. Example: old "45" and new
                // "45" is skipped, as is new "0"; new "46" produces one BRIEF entry and one
                // OPERATION.
                if (!string.IsNullOrEmpty(strNewUserID) && strNewUserID != "0" && str_OldUserID != strNewUserID)
                {
                    strBriefID = navigator.SelectSingleNode("OBJECTID").Value;
                    strBriefTypeID = navigator.SelectSingleNode("BRIEFTYPEID").Value;
                    // Each accepted brief adds an entry to the notification payload; its BRIEFID
                    // and NEWUSERID children are the ones
                    // SendReassignRolesNotificationsForBriefsPM reads.
                    sbBriefsIDsList.AppendFormat(@"<BRIEF>
                                                                    <BRIEFID>{0}</BRIEFID>
                                                                    <NEWUSERID>{1}</NEWUSERID>
                                                                    <BRIEFTYPEID>{2}</BRIEFTYPEID></BRIEF>", strBriefID, strNewUserID, strBriefTypeID);
                    // The update removes the old user from the brief's BRIEF_ASSIGNEDTO_INDIVIDUAL
                    // relation and adds the new one. The DISASSOCIATE element comes first inside
                    // the same BRIEF node.
                    sbOperationCollection.AppendFormat(@"<OPERATION>
		                                                <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                <METHOD>UPDATEDATA</METHOD>
		                                                <PARAM Name='INPUTXML'>
                                                            <BRIEF MODIFIED='TRUE'>
                                                                <BRIEFID>{0}</BRIEFID>
                                                                <BRIEF_ASSIGNEDTO_INDIVIDUAL TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</BRIEF_ASSIGNEDTO_INDIVIDUAL>
                                                                <BRIEF_ASSIGNEDTO_INDIVIDUAL TYPE='RELATION'>{2}</BRIEF_ASSIGNEDTO_INDIVIDUAL>
                                                            </BRIEF>
                                                        </PARAM>
	                                                    </OPERATION>", strBriefID, str_OldUserID, strNewUserID);
                }
            }

            // An event is raised only when at least one brief was accepted. With no accepted rows,
            // strOutput stays null, nothing is stamped and no update batch is built.
            if ((sbBriefsIDsList.Length > 0) || !string.IsNullOrEmpty(strBriefCollectionForNotificationsXML))
            {
                if (!string.IsNullOrEmpty(strBriefCollectionForNotificationsXML))
                {
                    sbBriefsIDsList.Append(strBriefCollectionForNotificationsXML);
                }
                // SendReassignRolesNotificationsForBriefsPM reads entries at
                // EXTRAINFORMATION/BRIEFCOLLECTION/BRIEF, so this collection is expected to reach
                // it inside the event details.
                strJSMessage = "<BRIEFCOLLECTION>" + sbBriefsIDsList.ToString() + "</BRIEFCOLLECTION>";
                StringBuilder sbEventNode;
                //Stamp Events to generate notifications
                Welbeza.Services.Engines.InfrastructureEngine.EventMessageEngine objEventMessageEngine = null;
                sbEventNode = new StringBuilder(50);
                // The event node and the STAMPNOTIFICATIONFORBRIEFPM name passed to StampEvent are
                // fixed strings; the per-brief data travels only in strJSMessage.
                sbEventNode.Append(@"<EVENT TYPE='REASSIGNROLESNOTIFICATIONS'>
                                            <ACTION>NOTIFICATIONSFORBRIEFSPM</ACTION>
                                        </EVENT>");

                objEventMessageEngine = new Welbeza.Services.Engines.InfrastructureEngine.EventMessageEngine(SessionID, UserID, Language, TenantName);
                strOutput = objEventMessageEngine.StampEvent("MarketingWorkBench", "STAMPNOTIFICATIONFORBRIEFPM", sbEventNode.ToString(), strJSMessage, ref strEventNodeXML);
            }

            // The event is stamped before any data change, and the updates run only when stamping
            // returned an empty result. A stamping error is returned as is and no brief is
            // changed. ReassignRolesForTasks uses the opposite order: it updates first and raises
            // the event afterwards.
            if (string.IsNullOrEmpty(strOutput))
            {
                if (sbOperationCollection.Length > 0)
                {
                    // All operations go into one INPUTXML with TRANSACTION set to True, so the
                    // brief updates are submitted as a single transactional batch rather than one
                    // call per brief.
                    strOperationCollectionXML = "<INPUTXML><TRANSACTION>True</TRANSACTION>" + sbOperationCollection.ToString() + "</INPUTXML>";
                }

                if (!string.IsNullOrEmpty(strOperationCollectionXML))
                {
                    objDataLayer = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);

                    // Execute takes the XML by reference. Its return value becomes the method's
                    // result: blank on success and an error otherwise.
                    strOutput = objDataLayer.Execute(ref strOperationCollectionXML);
                }
            }

            return strOutput;
        }

        /// <summary>
        /// Stamps notifications for the briefs reassigned to new users.
        /// </summary>
        /// <param name="EventDetailsXML">Has the Details of User and Brief detail for which notification is to be sent out.</param>
        private void SendReassignRolesNotificationsForBriefsPM(string EventDetailsXML)
        {
            XPathDocument objProcessActivityXPathDoc = null;
            XPathNodeIterator objProcessActivityXNI = null;
            string strBriefID = null;
            string strNewUserID = null;
            string strOutput = null;

            objProcessActivityXPathDoc = new XPathDocument(new System.IO.StringReader(EventDetailsXML));
            // Only BRIEF elements under EXTRAINFORMATION/BRIEFCOLLECTION are processed; any other
            // shape yields no iterations and no notifications.
            objProcessActivityXNI = objProcessActivityXPathDoc.CreateNavigator().Select("EXTRAINFORMATION/BRIEFCOLLECTION/BRIEF");
            foreach (XPathNavigator navigator in objProcessActivityXNI)
            {
                // strBriefID and strNewUserID are declared outside the loop, so a BRIEF missing
                // one of these children reuses the value from the previous BRIEF.
                if (navigator.SelectSingleNode("BRIEFID") != null)
                {
                    strBriefID = navigator.SelectSingleNode("BRIEFID").Value;
                }

                if (navigator.SelectSingleNode("NEWUSERID") != null)
                {
                    strNewUserID = navigator.SelectSingleNode("NEWUSERID").Value;
                }

                if (!string.IsNullOrEmpty(strBriefID) && !string.IsNullOrEmpty(strNewUserID))
                {
                    // Each brief gets its own notification for its new user, passing
                    // StampNotificationsForBrief a fixed type code.
                    strOutput = StampNotificationsForBrief(strBriefID, strNewUserID, "5011");

                    // A failure is recorded on the engine's error object, converted to error XML
                    // and logged for the tenant. The loop then moves to the next brief, so one
                    // failure does not stop the rest, and no error reaches the caller.
                    if (!string.IsNullOrEmpty(strOutput))
                    {
                        ALEngineErrorObj.AppendError("ERR_WHILESTAMPINGNOTIFICATIONFORBRIEFS", base.GetType().ToString(), "SendReassignRolesNotificationsForBriefs", null, strOutput);
                        strOutput = ALEngineError.PrepareErrorXML(strOutput);
                        Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strOutput);
                    }
                }
            }
        }

        #endregion

        #region ReassignRoles For Tasks

        /// <summary>
        /// Performs the Reassign of user for all the objects with the given role.
        /// </summary>
        /// <param name="str_ObjectSourceXML">Includes ObjetIDs and also their respective newuser ids (i.e. object already present, but the corresponding user to allocated is different)</param>
        /// <param name="str_RoleType">Role type based on Role Element Type</param>
        /// <param name="str_OldUserID">Old userID (i.e. the user to be replaced)</param>
        /// <returns>Error (or) blank in case of the success</returns>
        private string ReassignRolesForTasks(string str_ObjectSourceXML, string str_RoleType, string str_OldUserID)
        {
            string strOutput = null;
            XPathDocument xPathDoc = null;
            XPathNodeIterator iterObjectCollection = null;
            string strNewUserID = null;
            string strWorkflowSubCategory = null;
            string strWorkflowProcessID = null;
            string strObjectStatus = null;
            string strJSMessage = null;
            string strOperationCollectionXML = null;
            string strEventNodeXML = null;
            string ActivityName = null;
            bool boolContributorExists = false;
            string strActivityCollectionForNotificationsXML = null;
            StringBuilder sbOperationCollection, sbActivities;
            Welbeza.Framework.OMInterface objDataLayer = null;

            sbOperationCollection = new StringBuilder(100);
            sbActivities = new StringBuilder(100);
            
            xPathDoc = new XPathDocument(new System.IO.StringReader(str_ObjectSourceXML));

            iterObjectCollection = xPathDoc.CreateNavigator().Select("OBJECTCOLLECTION/OBJECT");

            foreach (XPathNavigator navigator in iterObjectCollection)
            {
                // The flag is reset for every row because only DISCUSSION rows recompute it;
                // without the reset, a non-discussion row would inherit the previous row's result.
                boolContributorExists = false;
                // NEWUSERID must exist on every OBJECT. Accepted rows also need
                // WORKFLOWSUBCATEGORY, WORKFLOWPROCESSID, OBJECTSTATUS, OBJECTNAME, OBJECTID and
                // ACTIVITYPRIMARYCONTRIBUTOR, since each is read through
                // SelectSingleNode(...).Value without a null check.
                strNewUserID = navigator.SelectSingleNode("NEWUSERID").Value;
                // This is the same filter as for briefs: a new user that is empty, "0" or
                // unchanged leaves the task untouched.
                if (!string.IsNullOrEmpty(strNewUserID) && strNewUserID != "0" && str_OldUserID != strNewUserID)
                {
                    strWorkflowSubCategory = navigator.SelectSingleNode("WORKFLOWSUBCATEGORY").Value;
                    strWorkflowProcessID = navigator.SelectSingleNode("WORKFLOWPROCESSID").Value;
                    strObjectStatus = navigator.SelectSingleNode("OBJECTSTATUS").Value;
                    ActivityName = navigator.SelectSingleNode("OBJECTNAME").Value;
                    // The name is recomputed for the new user. GetActivityName returns null when
                    // the subcategory or the current name does not fit its templates, and then no
                    // ACTIVITYNAME element is written below.
                    ActivityName = GetActivityName(ActivityName, strWorkflowSubCategory, strNewUserID);
                    // A discussion task is dropped entirely when CheckIfContributorExists reports
                    // true, which also happens when that search fails or returns nothing.
                    if (strWorkflowSubCategory.ToUpper() == "DISCUSSION")
                        boolContributorExists = CheckIfContributorExists(strWorkflowProcessID, navigator.SelectSingleNode("OBJECTID").Value, strNewUserID);

                    if (!boolContributorExists)
                    {
                        // Only ACTIVE tasks are queued for notification, but inactive ones are
                        // still updated below. Each entry records the new, old and logged-in users
                        // plus the process ID, which are the fields
                        // SendReassignRolesNotificationsForTask reads.
                        if (!string.IsNullOrEmpty(strObjectStatus) && strObjectStatus.ToUpper() == "ACTIVE")
                        {
                            sbActivities.AppendFormat(@"<ACTIVITY>
                                                                        <ACTIVITYID>{0}</ACTIVITYID>
                                                                        <NEWUSERID>{1}</NEWUSERID>
                                                                        <OLDUSERID>{2}</OLDUSERID>
                                                                        <LOGGEDINUSERID>{3}</LOGGEDINUSERID>
                                                                        <WORKFLOWPROCESSID>{4}</WORKFLOWPROCESSID>
                                                                    </ACTIVITY>", navigator.SelectSingleNode("OBJECTID").Value, strNewUserID, str_OldUserID, UserID, strWorkflowProcessID);
                        }

                        // The operation XML is built in three appends because ACTIVITYNAME is
                        // optional; the ACTIVITY element opened here is closed by the third
                        // append.
                        sbOperationCollection.AppendFormat(@"<OPERATION>
		                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                    <METHOD>UPDATEDATA</METHOD>
		                                                    <PARAM Name='INPUTXML'>
                                                                <ACTIVITY MODIFIED='TRUE'>
                                                                    <ACTIVITYID>{0}</ACTIVITYID>", navigator.SelectSingleNode("OBJECTID").Value);

                        if (!string.IsNullOrEmpty(ActivityName))
                        {
                            // The name goes through TrimAndReplaceSpecialChars before it is
                            // embedded in the XML.
                            sbOperationCollection.Append("<ACTIVITYNAME>" + Welbeza.ALCommon.TrimAndReplaceSpecialChars(ActivityName) + "</ACTIVITYNAME>");
                        }

                        // Slot {1} is used twice: the new user replaces the old one as contributor
                        // and also replaces the current primary contributor read from
                        // ACTIVITYPRIMARYCONTRIBUTOR. Example: old 45, new 46 and primary 50
                        // disassociates 45 and 50 and associates 46 in both relations.
                        sbOperationCollection.AppendFormat(@"<ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</ACTIVITY_CONTRIBUTOR>
									                                    <ACTIVITY_CONTRIBUTOR TYPE='RELATION'>{1}</ACTIVITY_CONTRIBUTOR>
									                                    <ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>{2}</ACTIVITY_PRIMARYCONTRIBUTOR>
									                                    <ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>{1}</ACTIVITY_PRIMARYCONTRIBUTOR>
                                                                </ACTIVITY>
                                                            </PARAM>
	                                                    </OPERATION>", str_OldUserID, strNewUserID, navigator.SelectSingleNode("ACTIVITYPRIMARYCONTRIBUTOR").Value);
                    }
                }
            }

            // Here the transactional update runs before any event is stamped, and only when at
            // least one operation was built.
            if (string.IsNullOrEmpty(strOutput) && sbOperationCollection.Length > 0)
            {
                strOperationCollectionXML = "<INPUTXML><TRANSACTION>True</TRANSACTION>" + sbOperationCollection.ToString() + "</INPUTXML>";

                objDataLayer = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);

                strOutput = objDataLayer.Execute(ref strOperationCollectionXML);
            }

            // The notification event is raised only after the update returned an empty result, so
            // a failed update sends no notifications and its error is returned.
            if (string.IsNullOrEmpty(strOutput))
            {
                if ((sbActivities.Length > 0) || !string.IsNullOrEmpty(strActivityCollectionForNotificationsXML))
                {
                    if (!string.IsNullOrEmpty(strActivityCollectionForNotificationsXML))
                    {
                        sbActivities.Append(strActivityCollectionForNotificationsXML);
                    }
                    // This ACTIVITYCOLLECTION is the event message;
                    // SendReassignRolesNotificationsForTask reads its entries at
                    // EXTRAINFORMATION/ACTIVITYCOLLECTION/ACTIVITY.
                    strJSMessage = "<ACTIVITYCOLLECTION>" + sbActivities.ToString() + "</ACTIVITYCOLLECTION>";
                    StringBuilder sbEventNode;
                    //Stamp Events to generate notifications
                    Welbeza.Services.Engines.InfrastructureEngine.EventMessageEngine objEventMessageEngine = null;
                    sbEventNode = new StringBuilder(50);
                    sbEventNode.Append(@"<EVENT TYPE='REASSIGNROLESNOTIFICATIONS'>
                                            <ACTION>NOTIFICATIONSFORTASK</ACTION>
                                        </EVENT>");

                    objEventMessageEngine = new Welbeza.Services.Engines.InfrastructureEngine.EventMessageEngine(SessionID, UserID, Language, TenantName);
                    // A stamping error becomes the return value even though the task updates have
                    // already been submitted.
                    strOutput = objEventMessageEngine.StampEvent("MarketingWorkBench", "STAMPNOTIFICATIONFORTASK", sbEventNode.ToString(), strJSMessage, ref strEventNodeXML);
                }
            }

            return strOutput;
        }

        /// <summary>
        /// Produces a new display name for a ROUTE, MULTI-FILEROUTE or DISCUSSION task by putting
        /// the new user's formatted name into a localized template. It returns null when no new
        /// name applies. Subcategory matching ignores case through ToUpper, and a null subcategory
        /// throws.
        /// </summary>
        private string GetActivityName(string str_ActivityName, string str_WorkflowSubCat, string str_NewUserID)
        {
            string strFormatedActivityName = null;
            string localizedStepName = null;

            string strNewUserName = null;
            // Templates mark the user slot with $AL$ delimiters: $AL$APPROVALBY$AL$ for routes and
            // $AL$CONTRIBUTOR$AL$ for discussions.
            string[] separators = { "$AL$" };
            string[] tempStepName = null;
            string curReplaceUserName = null;

            if (str_WorkflowSubCat.ToUpper() == "ROUTE" || str_WorkflowSubCat.ToUpper() == "MULTI-FILEROUTE")
            {
                localizedStepName = Localization.GetStringByPath("ALResource", TenantName, Language, "ApprovalByApproval_Shared");
                strNewUserName = this.GetFormatedUserName(str_NewUserID);
                curReplaceUserName = "$AL$APPROVALBY$AL$";
            }
            else if (str_WorkflowSubCat.ToUpper() == "DISCUSSION")
            {
                localizedStepName = Localization.GetStringByPath("ALResource", TenantName, Language, "MWB_DiscussionTask_DiscussionWithContributor_Shared");
                strNewUserName = this.GetFormatedUserName(str_NewUserID);
                curReplaceUserName = "$AL$CONTRIBUTOR$AL$";
            }
            else
            {
                localizedStepName = null;
            }

            if (!string.IsNullOrEmpty(localizedStepName))
            {
                // Splitting on $AL$ with empty entries removed makes the fixed text before the
                // slot the first piece. Example: a template "Approval by $AL$APPROVALBY$AL$"
                // splits into "Approval by " and "APPROVALBY", so the prefix checked is "Approval
                // by".
                tempStepName = localizedStepName.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                // A task with no current name always gets the template name, provided the new
                // user's name could be formatted.
                if (string.IsNullOrEmpty(str_ActivityName))
                {
                    if (!string.IsNullOrEmpty(strNewUserName))
                    {
                        strFormatedActivityName = localizedStepName.Replace(curReplaceUserName, strNewUserName);
                    }
                }
                else
                {
                    // A named task is renamed only if its current name contains the template's
                    // leading text. Example: "Approval by X" contains "Approval by" and becomes
                    // the template filled with the new user's name; "Final check" does not, so
                    // null is returned.
                    if (str_ActivityName.Contains(tempStepName[0].Trim()) && !string.IsNullOrEmpty(strNewUserName))
                    {
                        strFormatedActivityName = localizedStepName.Replace(curReplaceUserName, strNewUserName);
                    }
                }
            }
            return strFormatedActivityName;
        }

        /// <summary>
        /// Reports whether the workflow process already has a non-start, non-end activity whose
        /// primary contributor is NewUserID. The result starts as true and becomes false only when
        /// the search succeeds, returns XML, and that XML has no PROCESS_ACTIVITY node. A search
        /// error or empty output therefore counts as an existing contributor.
        /// </summary>
        private bool CheckIfContributorExists(string WorkflowProcessID, string ActivityID, string NewUserID)
        {
            string strOutput = null;
            StringBuilder sbInputXml;
            WelbezaSearch objWelbezaSearch;
            string strOutputXML = null;
            XPathDocument objXPathDoc;
            XPathNavigator objXNavigator;
            bool ContributorExists = true;
            sbInputXml = new StringBuilder(100);
            objWelbezaSearch = new WelbezaSearch(UserID, Language, TenantName);
            
            // The search reads WORKFLOWPROCESS by ID with authorization turned off. It pulls
            // related PROCESS_ACTIVITY rows through filters 2 to 4: not the start activity, not
            // the end activity, and primary contributor equal to the new user.
            sbInputXml.AppendFormat(@"<SEARCH>
	                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                    <SESSIONINFO SessionID='{0}' Language='{1}' TenantName='{2}' UserID='{3}'/>
	                                    <TARGETENTITY>
		                                    <SELECTLIST>
			                                    <EXPRESSION>
				                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                    </EXPRESSION>
		                                    </SELECTLIST>
		                                    <FILTERLIST>
			                                    <FILTER>
				                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                    <OPERATOR>EQUALTO</OPERATOR>
				                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <FILTERID>1</FILTERID>
			                                    </FILTER>
		                                    </FILTERLIST>
		                                    <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                    <SELECTLIST>
				                                    <EXPRESSION>
					                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                    <ALIAS>ACTIVITYID</ALIAS>
				                                    </EXPRESSION>
			                                    </SELECTLIST>
                                                <FILTERLIST>
	                                                        <FILTER>
		                                                        <FILTERID>2</FILTERID>
		                                                        <EXPRESSION>STARTACTIVITY</EXPRESSION>
		                                                        <OPERATOR>EQUALTO</OPERATOR>
		                                                        <EXPRESSIONVALUE>False</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                        </FILTER>
                                                            <FILTER>
		                                                        <FILTERID>3</FILTERID>
		                                                        <EXPRESSION>ENDACTIVITY</EXPRESSION>
		                                                        <OPERATOR>EQUALTO</OPERATOR>
		                                                        <EXPRESSIONVALUE>False</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                        </FILTER>
                                                            <FILTER>
		                                                        <FILTERID>4</FILTERID>
		                                                        <EXPRESSION>USERID</EXPRESSION>
		                                                        <OPERATOR>EQUALTO</OPERATOR>
		                                                        <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                <RELATIONSHIPNAME>ACTIVITY_PRIMARYCONTRIBUTOR</RELATIONSHIPNAME>
	                                                        </FILTER>
                                                        </FILTERLIST>
		                                    </RELATIONSHIP>
	                                    </TARGETENTITY>
                                    </SEARCH>", SessionID, Language, TenantName, UserID, WorkflowProcessID, NewUserID);
                                    
                                    // GetHierarchialData returns an error string and fills
                                    // strOutputXML by reference.
                                    strOutput = objWelbezaSearch.GetHierarchialData(sbInputXml.ToString(), ref strOutputXML);

                                    if (string.IsNullOrEmpty(strOutput) && !string.IsNullOrEmpty(strOutputXML))
                                    {
                                        objXPathDoc = new XPathDocument(new System.IO.StringReader(strOutputXML));
                                        // Any matching activity produces a PROCESS_ACTIVITY
                                        // element under the process, so the presence of that
                                        // element alone decides the answer; the activity IDs
                                        // themselves are not inspected.
                                        objXNavigator = objXPathDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_ACTIVITY");
                                        if (objXNavigator == null)
                                        {
                                            ContributorExists = false;
                                        }     
                                    }
            return ContributorExists;
        }

        /// <summary>
        /// Stamps notifications for the tasks reassigned to new users.
        /// </summary>
        /// <param name="EventDetailsXML">Has the Details of User and Task detail for which notification is to be sent out.</param>
        private void SendReassignRolesNotificationsForTask(string EventDetailsXML)
        {
            XPathDocument objProcessActivityXPathDoc = null;
            XPathNodeIterator objProcessActivityXNI = null;
            string strActivityID = null;
            string strNewUserID = null;
            string strOutput = null;
            string strOldUserID = null;
            string strLoggedInUserID = null;
            string strWorkflowProcessID = null;

            objProcessActivityXPathDoc = new XPathDocument(new System.IO.StringReader(EventDetailsXML));
            // Only ACTIVITY elements under EXTRAINFORMATION/ACTIVITYCOLLECTION are processed; any
            // other payload shape sends nothing.
            objProcessActivityXNI = objProcessActivityXPathDoc.CreateNavigator().Select("EXTRAINFORMATION/ACTIVITYCOLLECTION/ACTIVITY");
            foreach (XPathNavigator navigator in objProcessActivityXNI)
            {
                // All five values are declared outside the loop, so an ACTIVITY missing one of
                // these children reuses the previous ACTIVITY's value for it.
                if (navigator.SelectSingleNode("ACTIVITYID") != null)
                {
                    strActivityID = navigator.SelectSingleNode("ACTIVITYID").Value;
                }

                if (navigator.SelectSingleNode("NEWUSERID") != null)
                {
                    strNewUserID = navigator.SelectSingleNode("NEWUSERID").Value;
                }

                if (navigator.SelectSingleNode("OLDUSERID") != null)
                {
                    strOldUserID = navigator.SelectSingleNode("OLDUSERID").Value;
                }

                if (navigator.SelectSingleNode("LOGGEDINUSERID") != null)
                {
                    strLoggedInUserID = navigator.SelectSingleNode("LOGGEDINUSERID").Value;
                }

                if (navigator.SelectSingleNode("WORKFLOWPROCESSID") != null)
                {
                    strWorkflowProcessID = navigator.SelectSingleNode("WORKFLOWPROCESSID").Value;
                }

                // Activity, new user and process ID must all be non-empty. OLDUSERID and
                // LOGGEDINUSERID are passed along as they are, even when empty or null.
                if (!string.IsNullOrEmpty(strActivityID) && !string.IsNullOrEmpty(strNewUserID) && !string.IsNullOrEmpty(strWorkflowProcessID))
                {
                    // Each activity gets its own notification, built from the task, its process
                    // and the old, new and logged-in users.
                    strOutput = StampNotificationsForTask(strActivityID, strWorkflowProcessID, strNewUserID, strOldUserID, strLoggedInUserID);

                    // An error is recorded, converted to error XML and logged for the tenant, and
                    // the loop continues with the next activity; nothing is returned to the
                    // caller.
                    if (!string.IsNullOrEmpty(strOutput))
                    {
                        ALEngineErrorObj.AppendError("ERR_WHILESTAMPINGNOTIFICATIONFORTASK", base.GetType().ToString(), "SendReassignRolesNotificationsForTask", null, strOutput);
                        strOutput = ALEngineError.PrepareErrorXML(strOutput);
                        Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strOutput);
                    }
                }
            }
        }

        #endregion
    }
}
