/*
 * Sends e-mail notifications when a marketing deliverable or project changes status, and creates
 * projects whose completion access can trigger a notification event. For a deliverable, the new
 * status picks a notification type, and a hierarchical search fetches the deliverable and its
 * parent project. The result is cleaned of FILESYSTEM nodes, manager names are added as
 * attributes, and the XML becomes the subject and message of one e-mail stamped through the
 * notification engine. For a project, the linked briefs are updated first; the project is searched
 * once, and each brief initiator then gets a separate e-mail built from a fresh parse of that
 * project XML. CreateProject creates the process, stores the entity data, and raises a
 * SENDNOTIFICATION event when completion access is granted. All paths use the session, user,
 * language and tenant held by the base engine, and CreateProject reports failures through the
 * error collector set up in the constructor.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.XPath;
using System.Data.OleDb;
using System.Data;

using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.TMSEngine;


namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
       #region "Methods"

        /// <summary>
        /// E-mails the deliverable manager, copying the project manager and acting project manager,
        /// when a deliverable moves to a cancelled, completed or on-hold status; the project data
        /// found by the search becomes both subject and message.
        /// </summary>
        private void StampNotificatonforDM(string NewStatus, string str_WorkflowProcessID, string str_PackageDefID, string str_ProcessDefID)
        {
            // Every local starts as null and is set only on the path that needs it, so nothing
            // carries over between calls.
            StringBuilder objSearch = null;
            StringBuilder sb_Message = null;
            StringBuilder sb_Subject = null;
            string sReturnDocument = null;
            string strErrorXML=null;
            string str_NotificationXML = null;
            XmlDocument xDoc=null;
            XPathNavigator objXPathNavigator=null;
            XPathNavigator objXPathResultNav=null;
            XPathNodeIterator objXPathResults=null;
            NotificationHelper NH = null;
            EmailChannel objEmailChannel = null;
            string strEmailLink = null;
            string str_PMID = null;
            string str_PMName = null;
            string str_APMID = null;
            string str_APMName = null;
            Welbeza.Services.Engines.NotificationEngine.NotificationEngine objNotificationEngine = null;
            XmlNode xn_projectManager = null;
            XmlNode xn_actingProjectManager = null;
            string str_NotificationDetails = null;
            string str_notificationTyp = null;
            WelbezaSearch objWelbezaSearch=null;
            // str_Userid starts empty, but the success branch always replaces it with a user ID or
            // "0" before it is used.
            string str_Userid="";

            objSearch = new StringBuilder();            
            // The search object gets the user, language and tenant here; the session ID travels
            // inside the SESSIONINFO element of the request instead.
            objWelbezaSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);

            // Any status other than CANCELLED, COMPLETED or ONHOLD leaves the notification type
            // null, and that null is passed on to the facet lookup and NH.Init.
            if (NewStatus.ToUpper() == "CANCELLED")
                str_notificationTyp = "5026";
            else if (NewStatus.ToUpper() == "COMPLETED")
                str_notificationTyp = "5027";
            else if (NewStatus.ToUpper() == "ONHOLD")
                str_notificationTyp = "5028";
            // The lookup has to run before the search text is closed, because its out fragment is
            // appended inside TARGETENTITY; the base solution name and process definition ID go
            // with the type code.
            GetAssociatedFacetListForNotifications(str_notificationTyp, str_ProcessDefID, base.SolutionName, out str_NotificationDetails);
            // Values are concatenated straight into the XML, so a process ID containing markup
            // characters would change the search document.
            objSearch.AppendFormat(@"<SEARCH>
    	                                            <SESSIONINFO SessionID='" + base.SessionID + "' UserID='" + base.UserID + "' TenantName='" + base.TenantName + "' Language='" + base.Language + @"' />
	                                                <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
	                                                <TARGETENTITY>
		                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <FILTERLIST>
		                                                    <FILTER>
			                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
			                                                    <OPERATOR>EQUALTO</OPERATOR>
			                                                    <EXPRESSIONVALUE>" + str_WorkflowProcessID + @"</EXPRESSIONVALUE>
			                                                    <FILTERID>1</FILTERID>
			                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                    </FILTER>
		                                                </FILTERLIST>
                                                        <RELATIONSHIP NAME='DELIVERABLEMANAGER'></RELATIONSHIP>
                                                        <RELATIONSHIP NAME='PROJECT_DELIVERABLE' HIERARCHY='BOTTOMUP'>
                                                            <SELECTLIST>
			                                                <EXPRESSION>
					                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>PROCESSNAME</FIELDNAME>
					                                                <ALIAS>PROCESSNAME</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>WORKFLOWPROCESSUNIQUEID</FIELDNAME>
					                                                <ALIAS>PROJECTID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                            <RELATIONSHIP NAME='PROJECTMANAGER'>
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
					                                                    <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
					                                                    <ALIAS>MIDDLEINITIAL</ALIAS>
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
			                                                    </SELECTLIST>
                                                            </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='ACTINGPROJECTMANAGER'>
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
					                                                    <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
					                                                    <ALIAS>MIDDLEINITIAL</ALIAS>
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
			                                                    </SELECTLIST>
                                                            </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='PROCESSCOMPLETEACCESS_USER'>
                                                                <SELECTLIST>
			                                                    <EXPRESSION>
					                                                    <FIELDNAME>USERID</FIELDNAME>
					                                                    <ALIAS>USERID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
                                                                <FILTERLIST>
		                                                            <FILTER>
			                                                            <EXPRESSION>STATUS</EXPRESSION>
			                                                            <OPERATOR>EQUALTO</OPERATOR>
			                                                            <EXPRESSIONVALUE>Active</EXPRESSIONVALUE>
			                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                            </FILTER>
		                                                        </FILTERLIST>
                                                            </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='PROCESSCOMPLETEACCESS_GROUP'>
                                                                <SELECTLIST>
			                                                    <EXPRESSION>
					                                                    <FIELDNAME>GROUPID</FIELDNAME>
					                                                    <ALIAS>GROUPID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
                                                                <FILTERLIST>
		                                                            <FILTER>
			                                                            <EXPRESSION>ISDELETED</EXPRESSION>
			                                                            <OPERATOR>EQUALTO</OPERATOR>
			                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
			                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                            </FILTER>
		                                                        </FILTERLIST>
                                                            </RELATIONSHIP>
                                                        </RELATIONSHIP>");

            // Extra facet XML for this notification type is spliced in before TARGETENTITY closes;
            // it must be well formed search XML or the whole request breaks.
            if (!string.IsNullOrEmpty(str_NotificationDetails))
            {
                // Null or empty facet output is skipped, so the search then holds only the fixed
                // relationships.
                objSearch.Append(str_NotificationDetails);
            }

            // Both closing tags come last so that the fixed relationships and any facet fragment
            // all sit inside TARGETENTITY.
            objSearch.Append(@"</TARGETENTITY></SEARCH>");

            // The request asks for the deliverable's manager and, walking PROJECT_DELIVERABLE
            // bottom-up, its parent project with manager, acting manager, active completion-access
            // users and non-deleted completion-access groups.
            sReturnDocument = objWelbezaSearch.GetHierarchialData(objSearch.ToString(), ref strErrorXML);

            //If no errors occures
            if (string.IsNullOrEmpty(sReturnDocument))
            {
                // The search hands its result back through the ref error argument, so a null or
                // empty return means success and strErrorXML holds the data; stripping the
                // collection wrapper leaves one WORKFLOWPROCESS root so the absolute paths below
                // resolve.
                strErrorXML = strErrorXML.Replace("<WORKFLOWPROCESSCOLLECTION>", string.Empty);
                strErrorXML = strErrorXML.Replace("</WORKFLOWPROCESSCOLLECTION>", string.Empty);
                // The text is parsed into an editable XmlDocument rather than an XPathDocument,
                // because nodes are later deleted and attributes added.
                xDoc = new XmlDocument();
                xDoc.LoadXml(strErrorXML);
                // The navigator is live over xDoc, so the deletions and attributes made below also
                // appear in its InnerXml when the subject and message are built.
                objXPathNavigator = xDoc.CreateNavigator();

                // The path starts at the root WORKFLOWPROCESS, which is the deliverable itself; if
                // there are several matches, only the first USER is used.
                XmlNode xn_PCOwner = xDoc.SelectSingleNode("WORKFLOWPROCESS/DELIVERABLEMANAGER/USER");

                if (xn_PCOwner != null)
                {
                    // A USER node without a USERID child would make InnerText fail on null, so the
                    // search output is expected to always include USERID.
                    str_Userid = (xn_PCOwner.SelectSingleNode("USERID")).InnerText;
                }
                else
                {
                    // With no deliverable manager the TO recipient becomes user "0" rather than
                    // being left out.
                    str_Userid = "0";
                }

                // FILESYSTEM elements anywhere in the result are removed before the document is
                // copied into the subject and message, so they never reach the notification.
                objXPathResults = objXPathNavigator.Select("//FILESYSTEM");

                // DeleteSelf invalidates the running iterator, so the selection is rerun after
                // every removal; the loop ends when no FILESYSTEM node is left anywhere in the
                // document.
                while (objXPathResults.MoveNext())
                {
                    objXPathResultNav = objXPathResults.Current;
                    objXPathResultNav.DeleteSelf();
                    objXPathResults = objXPathNavigator.Select("//FILESYSTEM");
                }

                // The path reaches the parent project through PROJECT_DELIVERABLE; the project
                // manager is read there, not on the deliverable.
                xn_projectManager = xDoc.SelectSingleNode("WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                if (xn_projectManager != null)
                {
                    // When PROJECTMANAGER is present, a USER/USERID child is assumed; without it
                    // the InnerText read fails.
                    str_PMID = (xn_projectManager.SelectSingleNode("USER/USERID")).InnerText;
                    // GetUserName gets a navigator positioned on the USER element and returns the
                    // display name that is later written as an attribute.
                    str_PMName = GetUserName(xn_projectManager.SelectSingleNode("USER").CreateNavigator());
                }

                xn_actingProjectManager = xDoc.SelectSingleNode("WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                if (xn_actingProjectManager != null)
                {
                    str_APMID = (xn_actingProjectManager.SelectSingleNode("USER/USERID")).InnerText;
                    // The acting manager's name is stored as an attribute on its own element, so
                    // the notification XML carries it next to the user fields; unlike the brief
                    // path, it is not passed through TrimAndReplaceSpecialChars.
                    str_APMName = GetUserName(xn_actingProjectManager.SelectSingleNode("USER").CreateNavigator());
                    ((XmlElement)xn_actingProjectManager).SetAttribute("ActingProjectManager", str_APMName);
                }

                // The manager node is looked up again here so the ProjectManager attribute is set
                // after the acting manager has been handled; the ID and name were already read
                // above.
                xn_projectManager = xDoc.SelectSingleNode("WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                if (xn_projectManager != null)
                {                    
                    ((XmlElement)xn_projectManager).SetAttribute("ProjectManager", str_PMName);
                }

                // The helper is built from the engine's own user and session; the numeric
                // conversions just carry the same values into its ulong parameters.
                NH = new NotificationHelper(Convert.ToUInt64(this.UserID), Convert.ToUInt64(this.SessionID), this.Language, this.TenantName);
                // Init gets only the type code chosen at the top and the current user, with no
                // process definition ID, unlike the brief path.
                NH.Init(str_notificationTyp, this.UserID.ToString());

                // A single e-mail channel holds every recipient; each AddRecipient call passes
                // false as its third argument.
                objEmailChannel = new EmailChannel(PriorityType.NORMAL, false);
                // The TO recipient is the deliverable manager read above, or "0" when the search
                // found none.
                objEmailChannel.AddRecipient("TO", str_Userid, false);

                // CC rules: the TO user is never copied twice; when manager and acting manager
                // differ, whichever of them is not the TO user is copied, and when they are the
                // same person they are copied once unless they are already the TO user.
                if (str_PMID != str_APMID)
                {
                    // Example: PM 12, acting PM 34 and TO 12 gives CC 34; TO 56 gives CC 12 and
                    // 34; PM and acting PM both 12 with TO 12 gives no CC.
                    if (str_Userid == str_PMID)
                    {
                        objEmailChannel.AddRecipient("CC", str_APMID, false);
                    }
                    else if (str_Userid == str_APMID)
                    {
                        objEmailChannel.AddRecipient("CC", str_PMID, false);
                    }
                    else
                    {
                        objEmailChannel.AddRecipient("CC", str_PMID, false);
                        objEmailChannel.AddRecipient("CC", str_APMID, false);
                    }
                }
                else
                {
                    // Both IDs equal also covers the case where neither manager node was found and
                    // both are null; the null ID is then passed as a CC recipient unless
                    // str_Userid is null too.
                    if (str_Userid != str_PMID)
                    {
                        objEmailChannel.AddRecipient("CC", str_PMID, false);
                    }
                }

                // The channel is attached before the subject, message and link are added; all of
                // them go into the same notification.
                NH.AddChannel(objEmailChannel);
                sb_Message = new StringBuilder();
                // Subject and message carry the same project XML, each under its own root element,
                // so the notification template can pick fields for either part.
                sb_Message.AppendFormat("<{0}>", "MESSAGE");
                // InnerXml of the document navigator is the single WORKFLOWPROCESS element,
                // already without FILESYSTEM nodes and with the manager name attributes.
                sb_Message.Append(objXPathNavigator.InnerXml);
                sb_Message.AppendFormat("</{0}>", "MESSAGE");
                sb_Subject = new StringBuilder();
                sb_Subject.AppendFormat("<{0}>", "SUBJECT");
                sb_Subject.Append(objXPathNavigator.InnerXml);
                sb_Subject.AppendFormat("</{0}>", "SUBJECT");
                // The deliverable's workflow process ID is passed both as the target and as the
                // third argument, together with the DELIVERABLE screen type.
                strEmailLink = GetEmailScreenURL(str_WorkflowProcessID, "DELIVERABLE", str_WorkflowProcessID);
                sReturnDocument = NH.AddSubject(sb_Subject.ToString());
                sReturnDocument = NH.AddMessage(sb_Message.ToString());
                // The link is registered under DeliverableScreenURL; the brief path uses
                // ProjectScreenURL for its project link.
                sReturnDocument = NH.AddLink("DeliverableScreenURL", strEmailLink);
                // Each Add call overwrites sReturnDocument, so only the result of
                // GetNotificationXML decides whether the notification is stamped.
                sReturnDocument = NH.GetNotificationXML(ref str_NotificationXML);

                // If GetNotificationXML reports an error or produces no XML, nothing is stamped,
                // and since the method returns nothing the caller is not told.
                if (sReturnDocument == null && str_NotificationXML != null)
                {
                    // A new notification engine is created for each stamp, using the current
                    // session, user, language and tenant.
                    objNotificationEngine = new Welbeza.Services.Engines.NotificationEngine.NotificationEngine(this.SessionID, this.UserID, this.Language, this.TenantName);
                    //Calls the Notification engine to update the notification table
                    sReturnDocument = objNotificationEngine.StampNotification(str_NotificationXML);
                }
            }
        }

        /// <summary>
        /// Updates the linked briefs to the project's new status and e-mails each brief initiator;
        /// returns the search error if the project search fails, otherwise null.
        /// </summary>
        private string StampNotificationForBriefForProject(string ProjectID, string str_ProcessDefinitionId, string str_NewProjectStatus)
        {
            StringBuilder objSearch = null;
            string sReturnDocument = null;
            string strErrorXML = null;
            string strMessage;
            string strStatusName = null;
            string strProjAfterStatuses;
            // This array is never filled, so the brief update always receives null for its field
            // values.
            string[][] strAryPropResFieldValues = null;
            string strErrorReturn = null;
            XPathDocument objXPathDocument;
            XPathNodeIterator objBriefProjectNodeIter;
            string strBriefID;
            XPathNavigator objBriefIniator;
            string strNotificationType = null;
            WelbezaSearch welbezaSearch;

            // Only COMPLETED and CANCELLED are mapped; any other status leaves the notification
            // type and status name null.
            if (str_NewProjectStatus.ToUpper() == "COMPLETED")
            {
                // The type code is used both for the facet lookup and for each brief's Init; the
                // status name is what the brief update writes.
                strNotificationType = "5015";
                strStatusName = "Project Completed";
            }
            else if (str_NewProjectStatus.ToUpper() == "CANCELLED")
            {
                strNotificationType = "5016";                
                strStatusName = "Project Cancelled";
            }
            // The update runs before any search, with an empty first argument and the UPDATESTATUS
            // action; for an unmapped status, the status name passed is null. The out XML lists
            // the briefs to notify.
            strErrorReturn = UpdateBriefDeliverablesAndStatus("", ProjectID, strStatusName, "UPDATESTATUS", strAryPropResFieldValues, out strProjAfterStatuses);

            // Notifications are sent only when the brief update succeeded and returned the brief
            // XML used below.
            if ((string.IsNullOrEmpty(strErrorReturn) && (!string.IsNullOrEmpty(strProjAfterStatuses))))
            {
                // 50 is only the starting capacity; the builder grows as the search text is
                // appended.
                objSearch = new StringBuilder(50);


                // The facet fragment is appended below without a null check; StringBuilder.Append
                // adds nothing for a null string, so an empty lookup leaves the search unchanged.
                GetAssociatedFacetListForNotifications(strNotificationType, str_ProcessDefinitionId, base.SolutionName, out strMessage);

                // Building search XML
                objSearch.AppendFormat(@"<SEARCH>
						                        <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
						                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
						                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                                <SEARCHALLFACETS>False</SEARCHALLFACETS>
						                        <TARGETENTITY>
						                        <PRIVILEGENAME>READ</PRIVILEGENAME>", SessionID,
                                                                               UserID, TenantName, Language);

                // The facet XML goes before FILTERLIST so it sits inside TARGETENTITY with the
                // filter and relationships that follow.
                objSearch.Append(strMessage);
                // Unlike the deliverable search, this one uses a format placeholder for the
                // project ID and asks for no USERID on either manager, because only their names
                // are used later.
                objSearch.AppendFormat(@"<FILTERLIST>
							                        <FILTER>
								                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
								                        <OPERATOR>EQUALTO</OPERATOR>
								                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
								                        <FILTERID>1</FILTERID>
								                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
							                        </FILTER>
						                        </FILTERLIST>
                                                                <RELATIONSHIP NAME='PROJECTMANAGER'>
							                        <SELECTLIST>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>LOGINNAME</FIELDNAME>
                                                                            <ALIAS>LOGINNAME</ALIAS>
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
                                                                            <FIELDNAME>EMAILID</FIELDNAME>
                                                                            <ALIAS>EMAILID</ALIAS>
                                                                        </EXPRESSION>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>STATUS</FIELDNAME>
                                                                            <ALIAS>STATUS</ALIAS>
                                                                        </EXPRESSION>
							                        </SELECTLIST>
						                        </RELATIONSHIP>
                                                                <RELATIONSHIP NAME='ACTINGPROJECTMANAGER'>
							                        <SELECTLIST>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>LOGINNAME</FIELDNAME>
                                                                            <ALIAS>LOGINNAME</ALIAS>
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
                                                                            <FIELDNAME>EMAILID</FIELDNAME>
                                                                            <ALIAS>EMAILID</ALIAS>
                                                                        </EXPRESSION>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>STATUS</FIELDNAME>
                                                                            <ALIAS>STATUS</ALIAS>
                                                                        </EXPRESSION>
							                        </SELECTLIST>
						                        </RELATIONSHIP></TARGETENTITY></SEARCH>", ProjectID);

                // Search Engine API returns the search result
                welbezaSearch = new WelbezaSearch(UserID, Language, TenantName);
                // As in the deliverable path, the data comes back in strErrorXML and a non-null
                // return is an error.
                strErrorReturn = welbezaSearch.GetHierarchialData(objSearch.ToString(), ref strErrorXML);

                //If no errors occurs
                if (strErrorReturn != null)
                {
                    // By this point the briefs have already been updated, so a search error stops
                    // only the notifications.
                    return strErrorReturn;
                }
                // Removing the wrapper leaves the project as the root WORKFLOWPROCESS, which is
                // the root StampNotificationForBrief expects for its absolute paths.
                strErrorXML = strErrorXML.Replace("<WORKFLOWPROCESSCOLLECTION>", string.Empty);
                strErrorXML = strErrorXML.Replace("</WORKFLOWPROCESSCOLLECTION>", string.Empty);

                //Instantiate XPathDocument with the updated brief details
                objXPathDocument = new XPathDocument(new StringReader(strProjAfterStatuses));

                // The briefs come from the update output, not from the search, and that XML keeps
                // its collection wrapper, so the path starts at WORKFLOWPROCESSCOLLECTION.
                objBriefProjectNodeIter = objXPathDocument.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/BRIEF_PROJECT/BRIEF");

                // Each brief gets its own notification; only the result for the last brief is kept
                // in strErrorReturn and it is not returned.
                while (objBriefProjectNodeIter.MoveNext())
                {
                    // Each BRIEF is expected to have a BRIEFID; reading Value from a missing node
                    // would fail.
                    strBriefID = objBriefProjectNodeIter.Current.SelectSingleNode("BRIEFID").Value;
                    // BRIEFINITIATOR may be missing, giving null, and the called method then sends
                    // nothing for that brief.
                    objBriefIniator = objBriefProjectNodeIter.Current.SelectSingleNode("BRIEFINITIATOR");

                    // Every brief receives the same project XML string, notification type and
                    // process definition ID; only the brief ID and initiator change.
                    strErrorReturn = StampNotificationForBrief(strBriefID, ProjectID, strNotificationType, strErrorXML, objBriefIniator, str_ProcessDefinitionId);
                }
            }
            // sReturnDocument is never assigned in this method, so every path except the
            // search-error return yields null, including one where the brief update returned an
            // error.
            return sReturnDocument;
        }
        /// <summary>
        /// Sends one e-mail to a brief initiator about the project; with no initiator node nothing
        /// is sent and null is returned.
        /// </summary>
        private string StampNotificationForBrief(string BriefID, string InputProjectID, string NotificationTypeId, string ReturnProjectXML, XPathNavigator nav_BriefInitiator, string ProcessDefinitionID)
        {
            //Declaring variables & objects
            string sReturnDocument = null;
            // All locals start as null; with no initiator none of them is used and null is
            // returned.
            string strInitiatorID = null;
            string strEmailLink = null;
            string strNotificationdetails = null;
            StringBuilder sbMessage = null;
            StringBuilder sbSubject = null;
            XmlDocument xDoc = null;
            XPathNavigator nav_Data = null;
            XPathNavigator objXPathResultNav = null;
            XPathNodeIterator objXPathResults = null;
            EmailChannel oEmailChannel = null;
            Welbeza.Services.Engines.NotificationEngine.NotificationEngine objNotificationEngine = null;
            NotificationHelper oNH = null;
            XmlNode xmlNode_ProjectManager = null;
            XmlNode xmlNode_ActingProjectManager = null;

            if (nav_BriefInitiator != null)
            {
                // Get the brief initiator's user ID
                strInitiatorID = nav_BriefInitiator.SelectSingleNode("USER/USERID").Value;
                // A new channel and helper are created for each brief, so recipients and content
                // never mix between briefs.
                oEmailChannel = new EmailChannel(PriorityType.NORMAL, false);
                // The helper uses the base engine's user and session, converted to ulong as in the
                // deliverable path.
                oNH = new NotificationHelper(Convert.ToUInt64(base.UserID), Convert.ToUInt64(base.SessionID), base.Language, base.TenantName);

                //Initialize Notification
                oNH.Init(NotificationTypeId, base.UserID.ToString(), ProcessDefinitionID);

                // Only the brief initiator is addressed; unlike the deliverable path, no managers
                // are copied.
                oEmailChannel.AddRecipient("TO", strInitiatorID, false);
                oNH.AddChannel(oEmailChannel);

                xDoc = new XmlDocument();
                // The project XML is reparsed for every brief, so removing FILESYSTEM nodes and
                // adding attributes never changes the shared string the caller passes to later
                // briefs.
                xDoc.LoadXml(ReturnProjectXML);
                // The navigator is live over this per-brief document, so the edits below are
                // included in its InnerXml.
                nav_Data = xDoc.CreateNavigator();

                // As in the deliverable path, FILESYSTEM nodes are removed by reselecting after
                // each DeleteSelf until none are left.
                objXPathResults = nav_Data.Select("//FILESYSTEM");

                while (objXPathResults.MoveNext())
                {
                    objXPathResultNav = objXPathResults.Current;
                    objXPathResultNav.DeleteSelf();
                    objXPathResults = nav_Data.Select("//FILESYSTEM");
                }

                // The project is the root here because the caller removed the collection wrapper,
                // so PROJECTMANAGER sits directly under WORKFLOWPROCESS.
                xmlNode_ProjectManager = xDoc.SelectSingleNode("WORKFLOWPROCESS/PROJECTMANAGER");
                if (xmlNode_ProjectManager != null)
                {
                    ((XmlElement)xmlNode_ProjectManager).SetAttribute("ProjectManager", ALCommon.TrimAndReplaceSpecialChars(GetUserName(xmlNode_ProjectManager.SelectSingleNode("USER").CreateNavigator())));
                }

                xmlNode_ActingProjectManager = xDoc.SelectSingleNode("WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                if (xmlNode_ActingProjectManager != null)
                {
                    ((XmlElement)xmlNode_ActingProjectManager).SetAttribute("ActingProjectManager", ALCommon.TrimAndReplaceSpecialChars(GetUserName(xmlNode_ActingProjectManager.SelectSingleNode("USER").CreateNavigator())));
                }

                sbMessage = new StringBuilder();
                sbMessage.Append("<MESSAGE>");
                // Subject and message each wrap the whole edited project element under their own
                // root.
                sbMessage.Append(nav_Data.InnerXml);
                sbMessage.Append("</MESSAGE>");

                sbSubject = new StringBuilder();
                sbSubject.Append("<SUBJECT>");
                sbSubject.Append(nav_Data.InnerXml);
                sbSubject.Append("</SUBJECT>");

                // The project ID is passed twice with the PROJECT screen type, mirroring the
                // deliverable link call.
                strEmailLink = GetEmailScreenURL(InputProjectID, "PROJECT", InputProjectID);
                sReturnDocument = oNH.AddSubject(sbSubject.ToString());
                sReturnDocument = oNH.AddMessage(sbMessage.ToString());
                sReturnDocument = oNH.AddLink("ProjectScreenURL", strEmailLink);
                // Only the result of GetNotificationXML is kept; errors from the three Add calls
                // above are overwritten.
                sReturnDocument = oNH.GetNotificationXML(ref strNotificationdetails);

                // Stamping happens only when no error was reported and notification XML was
                // produced.
                if (sReturnDocument == null && strNotificationdetails != null)
                {
                    objNotificationEngine = new Welbeza.Services.Engines.NotificationEngine.NotificationEngine(base.SessionID, base.UserID, base.Language,
                                                                    base.TenantName);
                    //Calls the Notification engine to update the notification table
                    sReturnDocument = objNotificationEngine.StampNotification(strNotificationdetails);
                }
            }
            // Returns null when there is no initiator, the GetNotificationXML error when one is
            // reported, or otherwise the StampNotification result.
            return sReturnDocument;
        }

        #endregion

        #region "Constructor"

        /// <summary>
        /// The base constructor stores the session, user, language and tenant that every method
        /// here reads back through base or this.
        /// </summary>
        public MarketingWorkBench(ulong SessionID, ulong UserID, string CurrentLanguage, string TenantName) : base(SessionID, UserID, CurrentLanguage, TenantName)
        {
            // Each engine instance gets its own error collector, which CreateProject fills and
            // returns as XML.
            ALEngineErrorObj = new ALEngineError();
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Creates the process through the process manager, then stores the returned InputXML as
        /// entity data; when completion access is granted to a group or user, raises a
        /// SENDNOTIFICATION event instead of returning the store result.
        /// </summary>
        public string CreateProject(string PackageDefinitionID, string ProcessDefinitionID, bool ChildInstantiation, ref string InputXML)
        {
            string sReturnDocument = null;
            string retXML = null;
            Welbeza.Framework.ProcessManagerInterfaceClass objPMI = null;
            Welbeza.Framework.OMInterface objOMInt = null;
            OperationQueue objOQ = null;
            Operation objOP = null;
            string input = null;
            StringBuilder sbEventData;
            EventMessageEngine objEventMessageEngine;
            XPathDocument ln_doc;
            XPathNodeIterator nodesCompleteGroup;
            XPathNodeIterator nodesCompleteUser;
            string returnDoc = null;

            try
            {
                // The process manager is the only component here that receives the session ID; the
                // OM interface below gets only user, language and tenant.
                objPMI = new Welbeza.Framework.ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
                // CreateProcess updates InputXML through ref, and that updated XML is what gets
                // stored and checked for completion-access nodes.
                sReturnDocument = objPMI.CreateProcess(PackageDefinitionID, ProcessDefinitionID, ChildInstantiation, false, "Marketing Workbench", ref InputXML);
                // A non-null result from CreateProcess is an error; it is wrapped in the
                // MWBENGINE_PROJECT_CREATEPROJECTFAILED entry, and nothing is stored.
                if (sReturnDocument != null)
                {
                    // If error has occurred
                    ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_CREATEPROJECTFAILED", this.GetType().ToString(), "CreateProject", null, sReturnDocument);
                    // The caller receives the collector's XML, not the raw process manager error.
                    retXML = ALEngineErrorObj.ErrorCollectionXML;
                }
                else
                {
                    objOMInt = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                    // A single ENTITY CREATEDATA operation carries the InputXML updated by
                    // CreateProcess as its INPUTXML parameter.
                    objOP = new Operation("ENTITY", "CREATEDATA");
                    objOP.AddParameter("INPUTXML", InputXML);
                    objOQ = new OperationQueue(true);
                    objOQ.AddOperation(objOP);
                    // The queue XML is copied into input because Execute takes it by ref; that
                    // rewritten text is later searched for the workflow process ID.
                    input = objOQ.Xml;
                    retXML = objOMInt.Execute(ref input);

                    // An empty result from Execute means the store succeeded; any error text is
                    // returned unchanged.
                    if (string.IsNullOrEmpty(retXML))
                    {
                        //Create xpath document
                        ln_doc = new XPathDocument(new StringReader(InputXML));

                        // Both paths are absolute from the root WORKFLOWPROCESS of InputXML, so
                        // completion-access nodes nested deeper are not counted.
                        nodesCompleteGroup = ln_doc.CreateNavigator().Select("WORKFLOWPROCESS/PROCESSCOMPLETEACCESS_GROUP");

                        nodesCompleteUser = ln_doc.CreateNavigator().Select("WORKFLOWPROCESS/PROCESSCOMPLETEACCESS_USER");

                        // One completion-access group or one user is enough to raise the event;
                        // with neither, the empty store result is returned.
                        if (nodesCompleteGroup.Count > 0 || nodesCompleteUser.Count > 0)
                        {
                            // trigger event 
                            sbEventData = new StringBuilder(500);
                            // The event type and its PCAUG action are fixed text; no values from
                            // the project are inserted into this part.
                            sbEventData.Append(@"<EVENT TYPE='SENDNOTIFICATION'>
                                                                                    <ACTION>PCAUG</ACTION>
                                                                                  </EVENT>");

                            string strLcWorkflowid = input;
                            // The event payload is cut from the operation queue XML, which Execute
                            // rewrites through ref, running from the first WORKFLOWPROCESSID start
                            // tag to the last end tag; if the tag is missing IndexOf returns -1
                            // and Substring throws, which the catch below reports.
                            int intLcPos = strLcWorkflowid.IndexOf("<WORKFLOWPROCESSID>");
                            // Example: for "<Q><WORKFLOWPROCESSID>77</WORKFLOWPROCESSID></Q>",
                            // intLcPos is 3 and intLcLast is 24 + 20 = 44, so Substring(3, 41)
                            // yields "<WORKFLOWPROCESSID>77</WORKFLOWPROCESSID>"; with several
                            // IDs, everything between the first start tag and the last end tag is
                            // taken.
                            int intLcLast = strLcWorkflowid.LastIndexOf("</WORKFLOWPROCESSID>") + ("</WORKFLOWPROCESSID>").Length;
                            strLcWorkflowid = strLcWorkflowid.Substring(intLcPos, (intLcLast - intLcPos));

                            // Process and package definition IDs are appended so the event handler
                            // can find the process definition without another lookup.
                            strLcWorkflowid = strLcWorkflowid + "<PROCESSDEFID>" + ProcessDefinitionID + "</PROCESSDEFID>";
                            // With the example above, the data becomes the ID element followed by
                            // PROCESSDEFID and PACKAGEDEFID elements holding the two definition
                            // IDs passed in.
                            strLcWorkflowid = strLcWorkflowid + "<PACKAGEDEFID>" + PackageDefinitionID + "</PACKAGEDEFID>";

                            objEventMessageEngine = new EventMessageEngine(SessionID, UserID, Language, TenantName);
                            // The event is stamped with MarketingWorkbench as its source;
                            // returnDoc is filled by reference but not read afterwards.
                            sReturnDocument = objEventMessageEngine.StampEvent("MarketingWorkbench", "SENDNOTIFICATION", sbEventData.ToString(), strLcWorkflowid, ref returnDoc);

                            // Returns the StampEvent result; the store result is empty on this
                            // path anyway.
                            return sReturnDocument;
                        }
                    }

                }
                // Returns the collector XML after a create failure, the Execute error text after a
                // store failure, or the empty store result when no completion access was found.
                return retXML;
            }
            catch (Exception e)
            {
                // The exception object itself goes into the collector, with no error text, under
                // the same code used for a create failure.
                ALEngineErrorObj.AppendError("MWBENGINE_PROJECT_CREATEPROJECTFAILED", this.GetType().ToString(), "CreateProject", e, null);
                // The exception XML is written to the log only, and the caller receives the
                // accumulated error collection.
                retXML = ALEngineError.PrepareExceptionXML(e);

                // Write the Exception in to error log
                ExceptionTracing.LogError(this.TenantName, retXML);
                //assigning the Errors xml 
                retXML = ALEngineErrorObj.ErrorCollectionXML;
                // Every exception, whether from creation, storing, XML parsing or payload slicing,
                // is returned as the collector's XML.
                return retXML;
            }
        }

        #endregion
    }
}
