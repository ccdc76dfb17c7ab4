/*
 * Reassigns topic ownership and authorship from one user to another within a project. It then
 * builds and stamps notifications about that reassignment. UpdateTopicsInitiator searches the
 * project's topics where the old user or the old PM/APM user is owner or author, builds one
 * UPDATEDATA operation per changed topic, and runs them all in a single transaction through
 * OMInterface. It then stamps up to two REASSIGNROLESNOTIFICATIONS events whose TOPICCOLLECTION
 * payload carries the fields SendReassignRolesNotificationsForTopic reads back under
 * EXTRAINFORMATION. That method fetches process details through GetProcessDetails and hands them
 * to StampNotificationsForTopicAuthor, which builds an email notification with one link per
 * granted topic. GetForumID is a separate lookup of the Projects_Forum id and status; all calls
 * draw on the engine's UserID, Language, TenantName and SessionID.
 */
using System;
using System.Text;
using System.Xml.XPath;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.NotificationEngine;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        /// <summary>
        /// Returns null or empty on success, otherwise the message returned by the search, the
        /// transaction Execute or the last StampEvent call. If the search returns a message, the
        /// topic loop, the transaction and both notifications are all skipped, and that message is
        /// returned as is.
        /// </summary>
        private string UpdateTopicsInitiator(string str_OldUserID, string str_NewUserID, string str_ProjectID, string str_ProcessDefID, string str_Old_PM_APM_UserID, string str_RoleType)
        {
            #region Variables
            // Holds the topic search query; its {0}-{4} placeholders are filled by AppendFormat,
            // while $TOPICUSER$ is left for a later string Replace.
            StringBuilder strTopicSearch = null;
            StringBuilder strTopicUpdate = null;
            // Accumulates one OPERATION element per changed topic across the whole loop, so every
            // change ends up in one transaction.
            StringBuilder strTransaction = null;
            string strExecute = null;

            string strMessage = null;
            string strTopicID = null;
            string strInput = null;
            // Comma-separated ids of topics granted to the new user, each followed by a comma, so
            // topics 11 and 12 give "11,12,"; it starts null, and string += on null yields "11,".
            string strGrantedIds = null;
            // Concatenated OuterXml of every topic reported to the new user in the second
            // notification event.
            string strAffectedTopicXML = "";
            // Concatenated OuterXml of topics from which the old user was removed as author,
            // reported in the first notification event.
            string strAffectedTopicsByOldUserID = "";
            XPathNodeIterator AffectedTopicCollectionNavigator = null;
            OMInterface objOM = null;
            // Per-topic flags set only to true inside the loop and reset at the end of each
            // iteration.
            bool blnIsTopicOwner = false;
            bool blnIsTopicAuthor = false;
            string strTopicCollectionXML = null;
            string strEventMessageID = null;
            string strOutputMessage = null;
            StringBuilder strEventDetails = null;
            #endregion Variables
            strTopicSearch = new StringBuilder(100);
            strTopicUpdate = new StringBuilder(100);
            strTransaction = new StringBuilder(100);
            strEventDetails = new StringBuilder(100);

            strTransaction = new StringBuilder(100);

            #region Fetching Topics

            // Finds TOPIC entities linked through PROJECT_TOPIC to the workflow process equal to
            // str_ProjectID and having a TOPICOWNER or TOPIC_AUTHORS user in the $TOPICUSER$ list,
            // per ((1)AND((2)OR(3))). The TOPICOWNER and TOPIC_AUTHORS relationship blocks apply
            // the same user filter, so the nested USER rows hold only matching users, which the
            // per-topic XPath checks rely on.
            strTopicSearch.AppendFormat(@"<SEARCH>
			                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
			                                    <TARGETOBJECT>TOPIC</TARGETOBJECT>
			                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
			                                    <SESSIONINFO UserID='{0}' Language='{1}' TenantName='{2}' SessionID='{3}'/>
			                                    <TARGETENTITY>
			                                    <SORTLIST>
                                                    <SORTEXPRESSION>
                                                        <SORTORDER>ASC</SORTORDER>
                                                        <COLUMNNAME>TOPICTITLE</COLUMNNAME>
                                                    </SORTEXPRESSION>
						                        </SORTLIST>
                                                <SELECTLIST>
                                                <EXPRESSION>
				                                <FIELDNAME>TOPICID</FIELDNAME>
				                                <ALIAS>TOPICID</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                <FIELDNAME>TOPICTITLE</FIELDNAME>
				                                <ALIAS>TOPICTITLE</ALIAS>
			                                    </EXPRESSION>
			                                    </SELECTLIST>
			                                    <FILTERLIST>
	                                                <FILTER>
			                                        <FILTERID>1</FILTERID>
		                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
		                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                    <RELATIONSHIPNAME>PROJECT_TOPIC</RELATIONSHIPNAME>
	                                                </FILTER>
			                                        <FILTER>
					                                <FILTERID>2</FILTERID>
					                                <EXPRESSION>USERID</EXPRESSION>
					                                <EXPRESSIONVALUE>$TOPICUSER$</EXPRESSIONVALUE>
					                                <OPERATOR>IN</OPERATOR>
					                                <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
					                                <RELATIONSHIPNAME>TOPICOWNER</RELATIONSHIPNAME>
				                                    </FILTER>
				                                    <FILTER>
					                                <FILTERID>3</FILTERID>
					                                <EXPRESSION>USERID</EXPRESSION>
					                                <EXPRESSIONVALUE>$TOPICUSER$</EXPRESSIONVALUE>
					                                <OPERATOR>IN</OPERATOR>
					                                <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
					                                <RELATIONSHIPNAME>TOPIC_AUTHORS</RELATIONSHIPNAME>
				                                    </FILTER>
					                                <FILTERCOMBINATION>((1)AND((2)OR(3)))</FILTERCOMBINATION>
				                                    </FILTERLIST>
                                                    <RELATIONSHIP NAME='TOPICOWNER'>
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
                                                                <OPERATOR>IN</OPERATOR>
                                                                <EXPRESSIONVALUE>$TOPICUSER$</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='TOPIC_AUTHORS'>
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
                                                                <OPERATOR>IN</OPERATOR>
                                                                <EXPRESSIONVALUE>$TOPICUSER$</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='TOPICOWNER_FORPROJECT'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>USERID</FIELDNAME>
                                                                <ALIAS>USERID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>LOGINNAME</FIELDNAME>
                                                                <ALIAS>LOGINNAME</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>FIRSTNAME</FIELDNAME>
                                                                <ALIAS>FIRSTNAME</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>LASTNAME</FIELDNAME>
                                                                <ALIAS>LASTNAME</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>EMAILID</FIELDNAME>
                                                                <ALIAS>EMAILID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>STATUS</FIELDNAME>
                                                                <ALIAS>STATUS</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
                                                                <ALIAS>MIDDLEINITIAL</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
			                                    </TARGETENTITY>
		                                    </SEARCH>", this.UserID, this.Language, this.TenantName, this.SessionID, str_ProjectID);
            strInput = strTopicSearch.ToString();
            // Turns the placeholder into an IN list of both ids, so old user 101 and PM/APM user
            // 205 give "(101,205)" in all four IN filters; equal ids give "(101,101)".
            strInput = strInput.Replace("$TOPICUSER$", "(" + str_OldUserID + "," + str_Old_PM_APM_UserID + ")");
            objOM = new OMInterface(this.UserID, this.Language, this.TenantName);
            // GetHierarchialData returns an error message and fills strOutputMessage by ref; the
            // result is parsed only when the message is empty and output exists.
            strMessage = objOM.GetHierarchialData(strInput, ref strOutputMessage);
            if (String.IsNullOrEmpty(strMessage) && !String.IsNullOrEmpty(strOutputMessage))
            {
                
                XPathDocument xdocAffectedTopics = new XPathDocument(new System.IO.StringReader(strOutputMessage));
                XPathNavigator Rootnav = xdocAffectedTopics.CreateNavigator();
                // Each TOPIC under the TOPICCOLLECTION root is one candidate topic; a topic
                // matched through the PM/APM id alone gets neither flag and so produces no
                // operation.
                AffectedTopicCollectionNavigator = Rootnav.Select("TOPICCOLLECTION/TOPIC");
                foreach (XPathNavigator ITopic in AffectedTopicCollectionNavigator)
                {
                    strTopicID = ITopic.SelectSingleNode("TOPICID").InnerXml;
                    // A fresh builder per topic keeps each topic's UPDATEDATA input limited to its
                    // own relation changes.
                    strTopicUpdate = new StringBuilder(100);
                    strTopicUpdate.AppendFormat("<TOPIC><TOPICID>{0}</TOPICID>", strTopicID);


                    // Ownership is tested against str_OldUserID only, not the PM/APM id, using the
                    // filtered TOPICOWNER/USER rows.
                    if (ITopic.SelectSingleNode("TOPICOWNER/USER[USERID='" + str_OldUserID + "']") != null)
                    {
                        blnIsTopicOwner = true;

                    }
                    if (ITopic.SelectSingleNode("TOPIC_AUTHORS/USER[USERID='" + str_OldUserID + "']") != null)
                    {
                        blnIsTopicAuthor = true;
                    }
                    // Owner-only topics get the owner swapped to the new user under either role
                    // type, and are added to neither notification list nor strGrantedIds.
                    if (blnIsTopicOwner == true && blnIsTopicAuthor == false)
                    {
                        // ToUpper makes the "BOTH" comparison case-insensitive; any other value
                        // counts as a single-role reassignment.
                        if (str_RoleType.ToUpper() != "BOTH")
                        {

                            //old owner is the owner of topic
                            strTopicUpdate.AppendFormat("<TOPICOWNER TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</TOPICOWNER>", str_OldUserID);
                            strTopicUpdate.AppendFormat("<TOPICOWNER TYPE='RELATION'>{0}</TOPICOWNER>", str_NewUserID);

                        }
                        else
                        {

                            strTopicUpdate.AppendFormat("<TOPICOWNER TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</TOPICOWNER>", str_OldUserID);
                            strTopicUpdate.AppendFormat("<TOPICOWNER TYPE='RELATION'>{0}</TOPICOWNER>", str_NewUserID);

                        }
                    }
                    else if (blnIsTopicAuthor == true && blnIsTopicOwner == false)
                    {
                        // Author-only topics: with a single role type the outcome depends on
                        // whether the old user is also the PM/APM user being replaced.
                        if (str_RoleType.ToUpper() != "BOTH")
                        {
                            //old author is the author of topic
                            if (str_OldUserID == str_Old_PM_APM_UserID)
                            {
                                // When the old user and the PM/APM user are the same id, the new
                                // user is added as an author without removing the old one, and
                                // only the new user is notified.
                                strTopicUpdate.AppendFormat("<TOPIC_AUTHORS TYPE='RELATION'>{0}</TOPIC_AUTHORS>", str_NewUserID);
                                strAffectedTopicXML += ITopic.OuterXml;
                                strGrantedIds += strTopicID + ",";
                            }
                            else
                            {
                                // Otherwise the old author is disassociated before the new one is
                                // added, and the topic goes to both notification lists.
                                strTopicUpdate.AppendFormat("<TOPIC_AUTHORS TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</TOPIC_AUTHORS>", str_OldUserID);
                                strTopicUpdate.AppendFormat("<TOPIC_AUTHORS TYPE='RELATION'>{0}</TOPIC_AUTHORS>", str_NewUserID);
                                strAffectedTopicsByOldUserID += ITopic.OuterXml;
                                strAffectedTopicXML += ITopic.OuterXml;
                                strGrantedIds += strTopicID + ",";
                            }
                        }
                        else
                        {
                            // With role type BOTH, an author-only topic always gets the full
                            // author swap and goes to both lists.
                            strTopicUpdate.AppendFormat("<TOPIC_AUTHORS TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</TOPIC_AUTHORS>", str_OldUserID);
                            strTopicUpdate.AppendFormat("<TOPIC_AUTHORS TYPE='RELATION'>{0}</TOPIC_AUTHORS>", str_NewUserID);
                            strAffectedTopicsByOldUserID += ITopic.OuterXml;
                            strAffectedTopicXML += ITopic.OuterXml;
                            strGrantedIds += strTopicID + ",";
                        }

                    }
                    else
                    {
                        // Reached when the flags are both true or both false; the inner checks act
                        // only when the old user is both owner and author.
                        if (blnIsTopicOwner)
                        {
                            if (blnIsTopicAuthor)
                            {
                                if (str_RoleType.ToUpper() != "BOTH")
                                {
                                    // With a single role type, a topic the old user both owns and
                                    // authors changes only authorship; ownership stays with the
                                    // old user.
                                    strTopicUpdate.AppendFormat("<TOPIC_AUTHORS TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</TOPIC_AUTHORS>", str_OldUserID);
                                    strTopicUpdate.AppendFormat("<TOPIC_AUTHORS TYPE='RELATION'>{0}</TOPIC_AUTHORS>", str_NewUserID);
                                }
                                else
                                {
                                    // With BOTH, ownership and authorship are both moved from the
                                    // old user to the new one.
                                    strTopicUpdate.AppendFormat("<TOPICOWNER TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</TOPICOWNER>", str_OldUserID);
                                    strTopicUpdate.AppendFormat("<TOPICOWNER TYPE='RELATION'>{0}</TOPICOWNER>", str_NewUserID);

                                    strTopicUpdate.AppendFormat("<TOPIC_AUTHORS TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</TOPIC_AUTHORS>", str_OldUserID);
                                    strTopicUpdate.AppendFormat("<TOPIC_AUTHORS TYPE='RELATION'>{0}</TOPIC_AUTHORS>", str_NewUserID);
                                }

                                // Topics both owned and authored are reported to both users
                                // whichever role type applied.
                                strAffectedTopicsByOldUserID += ITopic.OuterXml;
                                strAffectedTopicXML += ITopic.OuterXml;
                                strGrantedIds += strTopicID + ",";
                            }
                        }
                    }
                    // The current local time is written only when the search result carries no
                    // TOPICLASTUPDATEDON; each part is an unpadded integer string, so minute 7 is
                    // written as 7.
                    if (ITopic.SelectSingleNode("TOPICLASTUPDATEDON") == null)
                    {
                        strTopicUpdate.AppendFormat(@"<TOPICLASTUPDATEDON>
                                                                    <DAY>{0}</DAY>
                                                                    <MONTH>{1}</MONTH>
                                                                    <YEAR>{2}</YEAR>
                                                                    <HOUR>{3}</HOUR>
                                                                    <MINUTE>{4}</MINUTE>
                                                                    <SECOND>{5}</SECOND>
                                                             </TOPICLASTUPDATEDON>", DateTime.Now.Day.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), DateTime.Now.Hour.ToString(), DateTime.Now.Minute.ToString(), DateTime.Now.Second.ToString());
                    }

                    strTopicUpdate.Append("</TOPIC>");
                    strTopicCollectionXML = strTopicUpdate.ToString();
                    // Only topics whose update gained a TOPICOWNER or TOPIC_AUTHORS element become
                    // operations. A bare TOPICID plus TOPICLASTUPDATEDON matches neither
                    // substring, so such topics are skipped.
                    if (strTopicCollectionXML.Contains("TOPICOWNER") || strTopicCollectionXML.Contains("TOPIC_AUTHORS"))
                    {
                        if (strTopicUpdate.Length > 0)
                        {
                            // Wraps the topic XML as the INPUTXML parameter of an ENTITY
                            // UPDATEDATA call and appends it to the shared transaction body.
                            strTransaction.AppendFormat(@"<OPERATION>
                                                                 <OBJECTNAME>ENTITY</OBJECTNAME>
                                                                       <METHOD>UPDATEDATA</METHOD>
                                                                           <PARAM Name='INPUTXML'>{0}</PARAM></OPERATION>",
                                                                          strTopicUpdate.ToString());
                        }
                    }
                    // The flags are only ever set to true, so without this reset one topic's
                    // ownership or authorship would carry over to the next.
                    blnIsTopicOwner = false;
                    blnIsTopicAuthor = false;

                }

            }
            #endregion Fetching Topics

            // When no topic changed, Execute is skipped and strMessage keeps the empty search
            // result, so the notification block still runs.
            if (strTransaction.Length > 0)
            {
                // TRANSACTION True groups every per-topic operation into one Execute call, so the
                // updates are submitted together.
                strExecute = "<INPUTXML><TRANSACTION>True</TRANSACTION>" + strTransaction.ToString() + "</INPUTXML>";
                if (!String.IsNullOrEmpty(strExecute))
                {
                    objOM = new OMInterface(this.UserID, this.Language, this.TenantName);
                    // Execute returns an error message, empty on success; a message here skips
                    // both notification events.
                    strMessage = objOM.Execute(ref strExecute);
                }
            }

            #region Sending Notifications for effected Topic Owner
            // Notifications are stamped only when the search and any transaction returned no
            // message.
            if (String.IsNullOrEmpty(strMessage))
            {
                // First event: the old user is sent the topics they lost, with an empty
                // GRANTEDTOPICIDS so no topic links are built downstream.
                if (!String.IsNullOrEmpty(strAffectedTopicsByOldUserID))
                {
                    StringBuilder strTopicsForTopicStampEvent = new StringBuilder(50);
                    strTopicsForTopicStampEvent.AppendFormat(@"<NOTIFICATIONID>{0}</NOTIFICATIONID>
                                                            <OLDUSERID>{1}</OLDUSERID>
                                                            <PROJECTID>{2}</PROJECTID>
                                                            <PROCESSDEFID>{3}</PROCESSDEFID>
                                                            <GRANTEDTOPICIDS>{4}</GRANTEDTOPICIDS>", "5045", str_OldUserID, str_ProjectID, str_ProcessDefID, "");
                    // The fields and the TOPICOBJECT wrapper sit under TOPICCOLLECTION, the
                    // element SendReassignRolesNotificationsForTopic selects beneath
                    // EXTRAINFORMATION.
                    strInput = "<TOPICCOLLECTION>" + strTopicsForTopicStampEvent.ToString() + "<TOPICOBJECT>" + strAffectedTopicsByOldUserID + "</TOPICOBJECT></TOPICCOLLECTION>";

                    InfrastructureEngine.EventMessageEngine objNotificationEngine = null;
                    strEventDetails = new StringBuilder(50);
                    strEventDetails.Append(@"<EVENT TYPE='REASSIGNROLESNOTIFICATIONS'>
                                        <ACTION>NOTIFICATIONSFORTOPIC</ACTION>
                                    </EVENT>");
                    objNotificationEngine = new InfrastructureEngine.EventMessageEngine(this.SessionID, this.UserID, this.Language, this.TenantName);
                    // Queues the payload as a REASSIGNROLESNOTIFICATIONS event with action
                    // NOTIFICATIONSFORTOPIC; its result becomes strMessage.
                    strMessage = objNotificationEngine.StampEvent("MarketingWorkBench", "STAMPNOTIFICATIONFORTOPIC", strEventDetails.ToString(), strInput, ref strEventMessageID);
                }
                // The second event is stamped even when the first StampEvent returned a message,
                // and its result replaces the first.
                if (!String.IsNullOrEmpty(strAffectedTopicXML))
                {
                    StringBuilder strTopicsForTopicStampEvent = new StringBuilder(50);
                    // The OLDUSERID element carries str_NewUserID here, because the consumer uses
                    // OLDUSERID as the recipient list; GRANTEDTOPICIDS lists the topics that get
                    // links.
                    strTopicsForTopicStampEvent.AppendFormat(@"<NOTIFICATIONID>{0}</NOTIFICATIONID>
                                                            <OLDUSERID>{1}</OLDUSERID>
                                                            <PROJECTID>{2}</PROJECTID>
                                                            <PROCESSDEFID>{3}</PROCESSDEFID>
                                                            <GRANTEDTOPICIDS>{4}</GRANTEDTOPICIDS>", "5044", str_NewUserID, str_ProjectID, str_ProcessDefID, strGrantedIds);
                    strInput = "<TOPICCOLLECTION>" + strTopicsForTopicStampEvent.ToString() + "<TOPICOBJECT>" + strAffectedTopicXML + "</TOPICOBJECT></TOPICCOLLECTION>";

                    InfrastructureEngine.EventMessageEngine objNotificationEngine = null;
                    strEventDetails = new StringBuilder(50);
                    strEventDetails.Append(@"<EVENT TYPE='REASSIGNROLESNOTIFICATIONS'>
                                        <ACTION>NOTIFICATIONSFORTOPIC</ACTION>
                                    </EVENT>");
                    objNotificationEngine = new InfrastructureEngine.EventMessageEngine(this.SessionID, this.UserID, this.Language, this.TenantName);
                    strMessage = objNotificationEngine.StampEvent("MarketingWorkBench", "STAMPNOTIFICATIONFORTOPIC", strEventDetails.ToString(), strInput, ref strEventMessageID);
                }
            }
            #endregion Sending Notifications for effected Topic Owner

            // Returns the message from the last step that ran, whether search, Execute or
            // StampEvent.
            return strMessage;
        }

        /// <summary>
        /// Handles the stamped event detail XML: each TOPICCOLLECTION is turned into one email
        /// notification, and failures are logged rather than returned.
        /// </summary>
        private void SendReassignRolesNotificationsForTopic(string EventDetailsXML)
        {
            XPathDocument xdocEmailPostings = null;
            XPathNodeIterator xdocEmailPostingsIterator = null;
            string strNotificationID = null;
            string strOldUserID = null;
            string strProjectID = null;
            string strGrantedIDs = null;
            string strProcessDefID = null;
            string strMessage = null;
            string strProcessXML = null;
            string strTopicXML = null;
            xdocEmailPostings = new XPathDocument(new System.IO.StringReader(EventDetailsXML));
            // The path is relative to the document root, so the details must have EXTRAINFORMATION
            // as their root element.
            xdocEmailPostingsIterator = xdocEmailPostings.CreateNavigator().Select("EXTRAINFORMATION/TOPICCOLLECTION");
            foreach (XPathNavigator nav in xdocEmailPostingsIterator)
            {
                if (nav.SelectSingleNode("NOTIFICATIONID") != null)
                {
                    // Value gives the element's text content, which suits the scalar fields.
                    strNotificationID = nav.SelectSingleNode("NOTIFICATIONID").Value;
                }
                if (nav.SelectSingleNode("OLDUSERID") != null)
                {
                    strOldUserID = nav.SelectSingleNode("OLDUSERID").Value;
                }
                if (nav.SelectSingleNode("PROJECTID") != null)
                {
                    strProjectID = nav.SelectSingleNode("PROJECTID").Value;
                }
                if (nav.SelectSingleNode("GRANTEDTOPICIDS") != null)
                {
                    strGrantedIDs = nav.SelectSingleNode("GRANTEDTOPICIDS").Value;
                }
                if (nav.SelectSingleNode("PROCESSDEFID") != null)
                {
                    strProcessDefID = nav.SelectSingleNode("PROCESSDEFID").Value;
                }
                if (nav.SelectSingleNode("TOPICOBJECT") != null)
                {
                    // InnerXml keeps the markup of the concatenated TOPIC elements so they can be
                    // appended to the notification message as XML.
                    strTopicXML = nav.SelectSingleNode("TOPICOBJECT").InnerXml;
                }

                // Notification id, recipient and project are required; process definition id and
                // granted ids may be empty.
                if (!String.IsNullOrEmpty(strNotificationID) && !String.IsNullOrEmpty(strOldUserID) && !String.IsNullOrEmpty(strProjectID))
                {
                    //Project Details
                    strMessage = GetProcessDetails(strNotificationID, strProjectID, strProcessDefID, out strProcessXML);
                    // Stamping goes ahead only when the process search succeeded and returned
                    // data, so the message carries the process fields.
                    if (String.IsNullOrEmpty(strMessage) && !String.IsNullOrEmpty(strProcessXML))
                    {
                        // The message XML is the process search output followed by the topic XML,
                        // and OLDUSERID supplies the recipients.
                        strMessage = StampNotificationsForTopicAuthor(strProcessXML + strTopicXML, strNotificationID, strOldUserID, strGrantedIDs, strProjectID);
                        if (!String.IsNullOrEmpty(strMessage))
                        {
                            // Builds an error entry naming this method, converts the message into
                            // error XML and writes it to the tenant log; nothing is returned to
                            // the caller.
                            ALEngineErrorObj.AppendError("ERR_WHILESTAMPINGNOTIFICATIONFORTOPIC", this.GetType().ToString(), "SendReassignRolesNotificationsForTopic", null, strMessage);
                            strMessage = ALEngineError.PrepareErrorXML(strMessage);
                            ExceptionTracing.LogError(this.TenantName, strMessage);
                        }
                    }
                }

            }

        }
        /// <summary>
        /// Searches the WORKFLOWPROCESS whose id equals ProjectID and returns its PROCESSNAME and
        /// WORKFLOWPROCESSUNIQUEID through ProcessXML. The return value is the OM message, empty on
        /// success. ProcessDefinitionID is used only to fetch the facet list.
        /// </summary>
        private string GetProcessDetails(string NotificationTypeID, string ProjectID, string ProcessDefinitionID, out string ProcessXML)
        {
            string strSolution = null;

            OMInterface objOM = null;
            StringBuilder sbProjectInput = null;
            // An out parameter must be assigned before return; starting empty lets the caller's
            // IsNullOrEmpty check reject a search that produced no output.
            ProcessXML = string.Empty;
            // Gets a facet fragment from GetAssociatedFacetListForNotifications for the
            // notification type, process definition and solution.
            this.GetAssociatedFacetListForNotifications(NotificationTypeID, ProcessDefinitionID, this.SolutionName, out strSolution);
            sbProjectInput = new StringBuilder(100);
            objOM = new OMInterface(this.UserID, this.Language, this.TenantName);

            sbProjectInput.AppendFormat(@"<SEARCH>
						                        <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
						                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
						                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>False</SEARCHALLFACETS>
						                        <TARGETENTITY>
						                        <PRIVILEGENAME>READ</PRIVILEGENAME>", this.SessionID, this.UserID, this.TenantName, this.Language);

            // The facet fragment, when present, is placed inside TARGETENTITY after PRIVILEGENAME
            // and before the filter list.
            if (!string.IsNullOrEmpty(strSolution))
            {
                sbProjectInput.Append(strSolution);
            }

            sbProjectInput.AppendFormat(@"<FILTERLIST>
						                        <FILTER>
							                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
							                        <OPERATOR>EQUALTO</OPERATOR>
							                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
							                        <FILTERID>1</FILTERID>
							                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
						                        </FILTER>
					                        </FILTERLIST>
                                            <SELECTLIST>
                                                <EXPRESSION>
	                                                <FIELDNAME>PROCESSNAME</FIELDNAME>
	                                                <ALIAS>PROCESSNAME</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
												    <FIELDNAME>WORKFLOWPROCESSUNIQUEID</FIELDNAME>
												    <ALIAS>WORKFLOWPROCESSUNIQUEID</ALIAS>
											    </EXPRESSION>
                                            </SELECTLIST></TARGETENTITY></SEARCH>", ProjectID);
            // ProcessXML is passed by ref, so the search output lands in the out parameter.
            return objOM.GetHierarchialData(sbProjectInput.ToString(), ref ProcessXML);
        }

        /// <summary>
        /// Builds one email notification: every comma-separated id in str_NotifyUserIDs becomes a
        /// TO recipient, and every id in str_TopicIDs becomes a topic link. The caller treats any
        /// non-empty return as an error.
        /// </summary>
        private string StampNotificationsForTopicAuthor(string str_XML, string XSLTTypeID, string str_NotifyUserIDs, string str_TopicIDs, string ProjectID)
        {
            StringBuilder message = null;
            StringBuilder subject = null;
            NotificationHelper objNotificationHelper = null;
            EmailChannel objEmailChannel = null;
            string strXSLTFilePath = null;
            string strXML = null;
            NotificationEngine.NotificationEngine objNotificationEngine = null;
            string[] astr_NotifyUserIDs = null;
            string[] astr_TopicIDs = null;

            objEmailChannel = new EmailChannel();
            objNotificationHelper = new NotificationHelper(this.UserID, this.SessionID, this.Language, this.TenantName);
            // XSLTTypeID is the notification id from the event and is passed to Init together with
            // the current user id.
            objNotificationHelper.Init(XSLTTypeID, this.UserID.ToString());
            // A single id such as "101" gives one recipient; "101,205" gives two.
            astr_NotifyUserIDs = str_NotifyUserIDs.Split(',');
            foreach (string strEmailUserID in astr_NotifyUserIDs)
            {
                objEmailChannel.AddRecipient("TO", strEmailUserID, false);
            }
            message = new StringBuilder();
            // AppendFormat without placeholders behaves like Append here.
            message.AppendFormat("<MESSAGE>");
            message.Append(str_XML);
            message.AppendFormat("</MESSAGE>");


            subject = new StringBuilder();
            // The subject is built from the same XML as the message body.
            subject.AppendFormat("<SUBJECT>");
            subject.Append(str_XML);
            subject.AppendFormat("</SUBJECT>");
            // The old-user event sends an empty id list, so its notification gets no topic links.
            if (!String.IsNullOrEmpty(str_TopicIDs))
            {
                astr_TopicIDs = str_TopicIDs.Split(',');
                foreach (string strTopicId in astr_TopicIDs)
                {
                    // Each link maps a topic id to the screen URL from GetEmailScreenURL for a
                    // TOPIC in this project.
                    objNotificationHelper.AddLink(strTopicId, GetEmailScreenURL(strTopicId, "TOPIC", ProjectID));
                }
            }
            objNotificationHelper.AddChannel(objEmailChannel);
            objNotificationHelper.AddMessage(message.ToString());
            objNotificationHelper.AddSubject(subject.ToString());


            // GetNotificationXML fills strXSLTFilePath by ref; the notification engine is used
            // only when no XML came back but a path did.
            strXML = objNotificationHelper.GetNotificationXML(ref strXSLTFilePath);
            if (strXML == null && strXSLTFilePath != null)
            {
                objNotificationEngine = new NotificationEngine.NotificationEngine(this.UserID, this.Language, this.TenantName);
                // StampNotification receives only the file path, and its result becomes the return
                // value.
                strXML = objNotificationEngine.StampNotification(strXSLTFilePath);
            }
            return strXML;
        }

        /// <summary>
        /// Looks up the forum titled Projects_Forum (case-insensitive) and returns its FORUMID,
        /// reporting FORUMSTATUS through the out parameter; both are null when the search returns a
        /// message.
        /// </summary>
        private string GetForumID(out string str_ForumStatus)
        {
            string strMessage = null;
            OMInterface objOM = null;
            string strOutput = null;
            string strForumID = null;
            string strInputXML = null;
            // Set up front so the out parameter is assigned on every path, and stays null if the
            // search fails.
            str_ForumStatus = null;
            // Despite its name, strMessage holds the search query here, built by concatenation
            // with the session values.
            strMessage = @"<SEARCH>
		                        <TARGETOBJECT>FORUM</TARGETOBJECT>
		                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
		                        <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                <SESSIONINFO SessionID='" + this.SessionID + "' UserID='" + this.UserID + "' TenantName='" + this.TenantName + "' Language='" + this.Language + @"'/>
		                        <TARGETENTITY>
			                        <PRIVILEGENAME>READ</PRIVILEGENAME>
			                        <SELECTLIST>
				                        <EXPRESSION>
					                        <FIELDNAME>FORUMID</FIELDNAME>
					                        <ALIAS>FORUMID</ALIAS>
				                        </EXPRESSION>
				                        <EXPRESSION>
					                        <FIELDNAME>FORUMSTATUS</FIELDNAME>
					                        <ALIAS>FORUMSTATUS</ALIAS>
				                        </EXPRESSION>
			                        </SELECTLIST>
			                        <FILTERLIST>
				                        <FILTER>
						                    <FILTERID>1</FILTERID>
						                    <EXPRESSION>FORUMTITLE</EXPRESSION>
						                    <EXPRESSIONVALUE>Projects_Forum</EXPRESSIONVALUE>
                                            <OPERATOR>EQUALTO</OPERATOR>
					                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                        </FILTER>
			                        </FILTERLIST>
		                        </TARGETENTITY>
	                        </SEARCH>";
            objOM = new OMInterface(this.UserID, this.Language, this.TenantName);
            // strInputXML receives the search's error message while strOutput receives the result
            // XML.
            strInputXML = objOM.GetHierarchialData(strMessage, ref strOutput);
            // An empty message means success; only then are the two values taken from the output.
            if (String.IsNullOrEmpty(strInputXML))
            {
                // GetInnerValue is called with the opening and closing tag strings to pull each
                // field's value out of the output.
                strForumID = ALCommon.GetInnerValue(ref strOutput, "<FORUMID>", "</FORUMID>");
                str_ForumStatus = ALCommon.GetInnerValue(ref strOutput, "<FORUMSTATUS>", "</FORUMSTATUS>");
            }
            return strForumID;
        }
    }

}
