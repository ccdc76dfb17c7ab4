/*
 * Builds and stamps email notifications for the marketing workbench in two cases: when a project
 * goes to a Project Manager or Acting Project Manager, and when a deliverable's Deliverable
 * Manager is reassigned. Each stamping method first picks a privilege code and asks
 * GetAssociatedFacetListForNotifications for an XML fragment keyed by that code. It then runs a
 * hierarchical WORKFLOWPROCESS search through OMInterface, strips the collection wrapper and every
 * FILESYSTEM element from the result, and sets manager-name attributes from GetUserName. The
 * cleaned XML is used as both subject and message in a NotificationHelper, which gets an
 * EmailChannel naming the recipients, and the helper's notification XML is passed to
 * NotificationEngine.StampNotification. A null result string is treated as success at each step,
 * and the engines are all built from the instance's UserID, Language and TenantName.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region Notification

        /// <summary>
        /// Method to Stamp notification to associated PM/APM 
        /// </summary>
        /// <param name="ProjectID">ProjectID</param>
        /// <param name="str_ProcessDefID">ProcessDefID</param>
        /// <param name="RecieverID">If PM then PM_ID &amp; if APM then APM_ID</param>
        /// <param name="PM_APM">If PM then "PM" &amp; if APM then "APM"</param>
        /// <returns>Return notification XML</returns>
        private string StampNotificationForProject_PM_APM(string ProjectID, string str_ProcessDefID, string RecieverID, string PM_APM)
        {
            // Variable declaration
            StringBuilder strMessage = null;
            StringBuilder strSubject = null;
            StringBuilder strBuilder = null;
            // Filled by GetHierarchialData through its ref parameter, and read only after that
            // call has returned null.
            string strXMLProjectList = null;
            XmlDocument xmlDoc = null;
            XmlNode xmlNode = null;
            XPathNavigator xmlNavigator = null;
            XPathNavigator xmlNavigatorFS = null;
            XPathNodeIterator xmlNodeIteratorFS = null;
            NotificationHelper notificationHelper = null;
            EmailChannel emailService = null;
            string strProjectScreenURL = null;
            string strResultXml = null;
            string strNotificationXML = null;
            // Receives the XML fragment from GetAssociatedFacetListForNotifications, which is
            // spliced into the search between PRIVILEGENAME and FILTERLIST.
            string str_NotificationID = null;
            string strPriviledgeName = null;
            OMInterface objOMInterface = null;
            Welbeza.Services.Engines.NotificationEngine.NotificationEngine objnotifyEngine = null;
            // OMInterface is built from the same UserID, Language and TenantName that are written
            // into the SESSIONINFO element of the search below.
            strBuilder = new StringBuilder();
            objOMInterface = new OMInterface(UserID, Language, TenantName);

            // If receiver is Project Manager, show notification as "Project created" else
            // if receiver is Acting Project Manager, show it as "Project assigned"
            if (PM_APM.ToUpper() == "PM")
            {
                // Project created
                strPriviledgeName = "5023";
            }
            else if (PM_APM.ToUpper() == "APM")
            {
                // Project assigned
                strPriviledgeName = "5001";
            }

            // PM_APM must be non-null, since ToUpper is called on it above. When it is neither PM
            // nor APM in any letter case, strPriviledgeName is still null here and that null is
            // what gets passed on. The fragment is looked up for the fixed solution name
            // MarketingWorkBench, whereas the deliverable method passes the SolutionName member
            // instead.
            GetAssociatedFacetListForNotifications(strPriviledgeName, str_ProcessDefID, "MarketingWorkBench", out str_NotificationID);


            // Appending string builder with Process details and PM details.
            strBuilder.AppendFormat(@"<SEARCH>
						                        <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
						                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
						                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>False</SEARCHALLFACETS>
						                        <TARGETENTITY>
						                        <PRIVILEGENAME>READ</PRIVILEGENAME>", this.SessionID, this.UserID, this.TenantName, this.Language);

            // StringBuilder.Append ignores a null string, so when no fragment came back the search
            // is still built without a facet list.
            strBuilder.Append(str_NotificationID);
            // ProjectID fills the only {0} slot, as the WORKFLOWPROCESSID filter value. The
            // PROJECTMANAGER relationship asks for the manager's login, name parts, email and
            // status.
            strBuilder.AppendFormat(@"<FILTERLIST>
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
                                        </TARGETENTITY></SEARCH>", ProjectID);


            // GetHierarchialData returns null on success and writes the matching data into
            // strXMLProjectList. Any non-null value skips all notification work and is returned
            // unchanged as this method's result.
            strResultXml = objOMInterface.GetHierarchialData(strBuilder.ToString(), ref strXMLProjectList);
            if (strResultXml == null)
            {
                // Processing the received XML ...

                strXMLProjectList = strXMLProjectList.Replace("<WORKFLOWPROCESSCOLLECTION>", string.Empty);
                // Dropping the collection wrapper makes WORKFLOWPROCESS the document root, and the
                // path WORKFLOWPROCESS/PROJECTMANAGER below depends on that. LoadXml needs a
                // single root, so this works only when the search returns exactly one
                // WORKFLOWPROCESS.
                strXMLProjectList = strXMLProjectList.Replace("</WORKFLOWPROCESSCOLLECTION>", string.Empty);

                // Creating xml document object from the string result
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strXMLProjectList);

                // The navigator sits on the document root, so its InnerXml later yields the whole
                // cleaned document for both the subject and the message.
                xmlNavigator = xmlDoc.CreateNavigator();

                // FILESYSTEM elements are removed here so that none of them end up in the subject
                // or message built from this document.
                xmlNodeIteratorFS = xmlNavigator.Select("descendant::FILESYSTEM");
                while (xmlNodeIteratorFS.MoveNext())
                {
                    xmlNavigatorFS = xmlNodeIteratorFS.Current;
                    // DeleteSelf removes the element from xmlDoc itself, because a navigator
                    // created from an XmlDocument is editable.
                    xmlNavigatorFS.DeleteSelf();

                    // The iterator is selected afresh after every deletion instead of being
                    // advanced, because the node it stood on is gone. Each pass restarts from the
                    // root, so the loop ends only once no FILESYSTEM element is left. With three
                    // such elements, the select runs four times, counting the first one above the
                    // loop.
                    xmlNodeIteratorFS = xmlNavigator.Select("descendant::FILESYSTEM");
                }

                // The project manager element gets a ProjectManager attribute holding the name
                // that GetUserName builds from its USER child. The element must have a USER child,
                // because otherwise SelectSingleNode returns null and CreateNavigator is then
                // called on null.
                xmlNode = xmlDoc.SelectSingleNode("WORKFLOWPROCESS/PROJECTMANAGER");
                if (xmlNode != null)
                {
                    ((XmlElement)xmlNode).SetAttribute("ProjectManager", GetUserName(xmlNode.SelectSingleNode("USER").CreateNavigator()));
                }

                // Init below reuses the privilege code chosen for the facet lookup, with the
                // logged-in UserID and the process definition ID. When PM_APM matches neither
                // value, Init is not called for this helper.
                notificationHelper = new NotificationHelper(this.UserID, this.SessionID, this.Language, this.TenantName);

                // If receiver is Project Manager, show notification as "Project created" else
                // if receiver is Acting Project Manager, show it as "Project assigned"
                if (PM_APM.ToUpper() == "PM")
                {
                    // Project created
                    notificationHelper.Init("5023", UserID.ToString(), str_ProcessDefID);
                }
                else if (PM_APM.ToUpper() == "APM")
                {
                    // Project assigned
                    notificationHelper.Init("5001", UserID.ToString(), str_ProcessDefID);
                }

                // A single high-priority email channel sends only to RecieverID, in the TO slot.
                emailService = new EmailChannel(PriorityType.HIGH, false);
                emailService.AddRecipient("TO", RecieverID, false);
                notificationHelper.AddChannel(emailService);

                // Email Subject & Email content details
                strMessage = new StringBuilder();
                strMessage.AppendFormat("<MESSAGE>");
                // The subject and the message both carry the full cleaned document, each wrapped
                // in its own element.
                strMessage.Append(xmlNavigator.InnerXml);
                strMessage.AppendFormat("</MESSAGE>");

                strSubject = new StringBuilder();
                strSubject.AppendFormat("<SUBJECT>");
                strSubject.Append(xmlNavigator.InnerXml);
                strSubject.AppendFormat("</SUBJECT>");

                // Project screen URL required for email 
                strProjectScreenURL = GetEmailScreenURL(ProjectID, "PROJECT", null);

                // Adding Subject, Message and callerURL
                strResultXml = notificationHelper.AddSubject(strSubject.ToString());
                // The results of AddSubject, AddMessage and AddLink are each overwritten by the
                // next call, so only the GetNotificationXML result decides whether stamping goes
                // ahead.
                strResultXml = notificationHelper.AddMessage(strMessage.ToString());
                strResultXml = notificationHelper.AddLink("RO_ProjectScreenURL", strProjectScreenURL);
                // GetNotificationXML fills strNotificationXML through its ref parameter. Stamping
                // happens only when the call returns null and XML was actually produced.
                strResultXml = notificationHelper.GetNotificationXML(ref strNotificationXML);
                if (strResultXml == null && strNotificationXML != null)
                {
                    objnotifyEngine = new Welbeza.Services.Engines.NotificationEngine.NotificationEngine(UserID, Language, TenantName);
                    // The value returned by StampNotification becomes this method's result.
                    strResultXml = objnotifyEngine.StampNotification(strNotificationXML);
                }
            }
            // Returns the search error when the search failed. Otherwise returns the last helper
            // or stamp result, which is null without any stamp when GetNotificationXML succeeded
            // but produced no XML.
            return strResultXml;
        }

        /// <summary>
        /// Method to Stamp notification to affected DM 
        /// </summary>
        /// <param name="DeliverableID">Deliverable ID</param>
        /// <param name="str_ProcessDefID">Process Def ID</param>
        /// <param name="PMID">Associated Project Manager ID</param>
        /// <param name="APMID">Associated Acting Project Manager ID</param>
        /// <param name="DMUserID">Associated Deliverable Manager ID</param>
        /// <param name="OldDM_ID">Old Deliverable Manager ID</param>
        /// <returns>Return Result XML String</returns>
        private string StampNotificationForDeliverable_DM(string DeliverableID, string str_ProcessDefID,
                                                           string PMID, string APMID, string DMUserID, string OldDM_ID)
        {
            // Variable declaration
            StringBuilder strMessage = null;
            StringBuilder strSubject = null;
            StringBuilder strBuilder = null;
            string str_ResultXML = null;
            string str_XMLDeliverableList = null;
            string strDeliverableScreenURL = null;
            string strNotificationXML = null;
            XmlDocument xmlDoc = null;
            XPathNavigator xmlNavigator = null;
            XPathNavigator xmlNavigatorFS = null;
            XPathNodeIterator xmlNodeIteratorFS = null;
            NotificationHelper notificationHelper = null;
            NotificationHelper notificationHelperNew = null;
            EmailChannel emailService = null;
            EmailChannel emailServiceNew = null;
            // These two flags record which of the two possible notices was prepared during the
            // branching, so that the subject, message and stamp steps afterwards run only for
            // helpers that were set up.
            bool blnIsPMorAPMStamped = false;
            bool blnIsOldDMStamped = false;
            string strPriviledgeName = null;
            XmlNode xmlNode = null;
            string strAssociatediPlaceSolution = null;
            XmlNode xmlNodeAcitve = null;
            string UserRole = null;
            OMInterface objOMInterface = null;
            Welbeza.Services.Engines.NotificationEngine.NotificationEngine objnotifyEngine = null;
            string strCheckedInSessionID = null;
            ulong checkedOutSessionID;
            checkedOutSessionID = UserID;
            // The logged-in UserID, turned into a string, is compared by plain string equality
            // with PMID, APMID, DMUserID and OldDM_ID. All IDs must therefore be in the same
            // textual form; for example, "7" does not match "07".
            strCheckedInSessionID = checkedOutSessionID.ToString();

            strBuilder = new StringBuilder(500);
            objOMInterface = new OMInterface(UserID, Language, TenantName);


            // This privilege choice has the same branch shape as the recipient branching further
            // down, apart from the complete-access check. Example: PMID 10, APMID 20, DMUserID 30,
            // and a logged-in user 40 who is not OldDM_ID; the new DM is neither manager, the user
            // is neither manager nor old DM, so the code is 5025.
            if (DMUserID != PMID && DMUserID != APMID) // New Deliverable Manager IS NOT Project Manager or IS NOT Acting Project Manager
            {
                // In the Init calls below, 5024 is used for notices sent to the new manager or to
                // the PM/APM, and 5025 for notices sent to the old Deliverable Manager.
                if (strCheckedInSessionID == PMID || strCheckedInSessionID == APMID) // The Logged-in user is one of the Project Manager or Acting Project Manager
                {
                    strPriviledgeName = "5024";
                }
                else if (strCheckedInSessionID == OldDM_ID) // The Logged-in user is the old Deliverable Manager
                {
                    strPriviledgeName = "5024";
                }
                else // The Logged-in user is the user other than Project Manager, Acting Project Manager, OLD Deliverable Manager
                {
                    strPriviledgeName = "5025";
                }
            }
            else // New Deliverable Manager IS Project Manager or IS Acting Project Manager
            {
                // When the new DM is the PM or APM and the logged-in user is one of them, the code
                // is 5024 only if PM and APM differ. Example: PMID 10, APMID 10, DMUserID 10 and
                // logged-in user 10 give 5025; with APMID 20 the same case gives 5024.
                if (strCheckedInSessionID == PMID || strCheckedInSessionID == APMID) // The Logged-in user is one of the Project Manager or Acting Project Manager
                {
                    // Both PM and APM ARE NOT Same
                    if (PMID != APMID)
                    {
                        strPriviledgeName = "5024";
                    }
                    else
                    {
                        // Both PM and APM ARE Same
                        strPriviledgeName = "5025";
                    }
                }
                else // The Logged-in user is the user other than Project Manager or Acting Project Manager
                {
                    strPriviledgeName = "5025";
                }
            }

            // The fragment returned for this privilege is appended after all the relationships but
            // still inside TARGETENTITY. SolutionName is passed here rather than a fixed name.
            GetAssociatedFacetListForNotifications(strPriviledgeName, str_ProcessDefID, SolutionName, out strAssociatediPlaceSolution);

            // The search reads the deliverable with its Deliverable Manager, then walks BOTTOMUP
            // through PROJECT_DELIVERABLE to the parent project. Under that project it fetches the
            // PM and APM user fields, the active complete-access users and the non-deleted
            // complete-access groups. Those last two relationships put into the result the data
            // that is later passed to isUserFromProjectCompleteAccessUserGroup. The project's
            // WORKFLOWPROCESSUNIQUEID comes back aliased as PROJECTID.
            strBuilder.Append(@"<SEARCH>
    	                                        <SESSIONINFO SessionID='" + this.SessionID + @"' UserID='" + this.UserID + @"' TenantName='" + this.TenantName + @"' Language='" + this.Language + @"' />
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
			                                                <EXPRESSIONVALUE>" + DeliverableID + @"</EXPRESSIONVALUE>
			                                                <FILTERID>1</FILTERID>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>
		                                            </FILTERLIST>
                                                    <RELATIONSHIP NAME='DELIVERABLEMANAGER'>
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

            // Unlike the project method, a null or empty fragment is skipped explicitly before the
            // closing tags are added.
            if (!string.IsNullOrEmpty(strAssociatediPlaceSolution))
            {
                strBuilder.Append(strAssociatediPlaceSolution);
            }

            strBuilder.Append(@"</TARGETENTITY></SEARCH>");

            str_ResultXML = objOMInterface.GetHierarchialData(strBuilder.ToString(), ref str_XMLDeliverableList);
            // The same null-means-success rule applies as in the project search, but here an empty
            // result string also counts as success.
            if (string.IsNullOrEmpty(str_ResultXML))
            {
                // Despite its name, UserRole holds the new Deliverable Manager's formatted name,
                // and it is null when that user lookup fails. It is fetched before any recipient
                // branch because both the new-DM path and the old-DM message use it.
                UserRole = GetFormatedUserName(DMUserID);
                // Processing the received XML ...

                str_XMLDeliverableList = str_XMLDeliverableList.Replace("<WORKFLOWPROCESSCOLLECTION>", string.Empty);
                // Unwrapping the result makes the deliverable's WORKFLOWPROCESS the root, so the
                // parent project sits at WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS for
                // the paths below.
                str_XMLDeliverableList = str_XMLDeliverableList.Replace("</WORKFLOWPROCESSCOLLECTION>", string.Empty);

                // Creating xml document object from the string result
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(str_XMLDeliverableList);

                xmlNavigator = xmlDoc.CreateNavigator();

                // Starting from the root, //FILESYSTEM matches the same nodes as
                // descendant::FILESYSTEM, including any under the nested project. The select is
                // repeated after each deletion for the same reason as in the project method.
                xmlNodeIteratorFS = xmlNavigator.Select(@"//FILESYSTEM");
                while (xmlNodeIteratorFS.MoveNext())
                {
                    xmlNavigatorFS = xmlNodeIteratorFS.Current;
                    xmlNavigatorFS.DeleteSelf();

                    xmlNodeIteratorFS = xmlNavigator.Select(@"//FILESYSTEM");
                }

                // The parent project's PM and APM elements both get name attributes. Each element,
                // when present, needs a USER child, because SelectSingleNode returns null
                // otherwise.
                xmlNode = xmlDoc.SelectSingleNode("WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                if (xmlNode != null)
                {
                    ((XmlElement)xmlNode).SetAttribute("ProjectManager", GetUserName(xmlNode.SelectSingleNode("USER").CreateNavigator()));
                }

                xmlNodeAcitve = xmlDoc.SelectSingleNode("WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                if (xmlNodeAcitve != null)
                {
                    ((XmlElement)xmlNodeAcitve).SetAttribute("ActingProjectManager", GetUserName(xmlNodeAcitve.SelectSingleNode("USER").CreateNavigator()));
                }

                // If NEW Deliverable Manager is NOT Project Manager or Acting Project Manager and Deliverable is already associated
                // with a Deliverable Manager
                if (DMUserID != PMID && DMUserID != APMID)
                {
                    // Branch order matters here. A logged-in user who is PM or APM and also the
                    // old DM lands in this first branch, and the check further down then skips the
                    // old-DM notice for them.
                    if (strCheckedInSessionID == PMID || strCheckedInSessionID == APMID)
                    {
                        // Null is passed for PMID and APMID here, whereas the complete-access
                        // branches pass the real IDs. The return value is not kept, so it has no
                        // effect on this method's result.
                        StampNotificationForNewDM(DeliverableID, null, null, DMUserID, UserRole, xmlNavigator);

                        // No old-DM notice is prepared when OldDM_ID is null or empty, or when the
                        // old DM is the logged-in user.
                        if (!string.IsNullOrEmpty(OldDM_ID) && strCheckedInSessionID != OldDM_ID) // Old Deliverable Manager is present 
                        {
                            // Post a Notification to OLD Deliverable Manager whose Deliverable Manager is getting changed and 
                            // OLD Deliverable Manager is NOT equal to the Logged-in user

                            notificationHelperNew = new NotificationHelper(this.UserID, this.SessionID, this.Language, this.TenantName);

                            // This Init overload takes no process definition ID, unlike the one in
                            // the project method. The logged-in user's ID string is passed as its
                            // second argument.
                            notificationHelperNew.Init("5025", strCheckedInSessionID);
                            emailServiceNew = new EmailChannel(PriorityType.HIGH, false);
                            emailServiceNew.AddRecipient("TO", OldDM_ID, false);
                            notificationHelperNew.AddChannel(emailServiceNew);

                            // Marks notificationHelperNew as ready for the subject, message and
                            // stamp steps after the branching.
                            blnIsOldDMStamped = true;
                        }
                    }
                    else if (strCheckedInSessionID == OldDM_ID) // Logged-in user is Old Deliverable Manager
                    {
                        // Notify the new Deliverable Manager, for Deliverable Manager re-assignment
                        notificationHelper = new NotificationHelper(this.UserID, this.SessionID, this.Language, this.TenantName);

                        // The new DM gets the notice directly, with the project managers copied.
                        // For example, PMID 10 and APMID 20 give CC 10 and CC 20, while PMID and
                        // APMID both 10 give a single CC of 10.
                        notificationHelper.Init("5024", strCheckedInSessionID);
                        emailService = new EmailChannel(PriorityType.HIGH, false);
                        emailService.AddRecipient("TO", DMUserID, false);
                        if (PMID != APMID)
                        {
                            emailService.AddRecipient("CC", PMID, false);
                            emailService.AddRecipient("CC", APMID, false);
                        }
                        else
                        {
                            emailService.AddRecipient("CC", PMID, false);
                        }

                        notificationHelper.AddChannel(emailService);

                        // Only notificationHelper is prepared in this branch; the old DM is the
                        // logged-in user and gets no notice of their own.
                        blnIsPMorAPMStamped = true;
                    }
                    else if (isUserFromProjectCompleteAccessUserGroup(strCheckedInSessionID, xmlNavigator.OuterXml))
                    {
                        // Reached when the logged-in user is none of PM, APM or old DM but matches
                        // the complete-access user or group data in the fetched XML. A user who
                        // matches no branch causes no notice at all, and the search result is
                        // returned.
                        StampNotificationForNewDM(DeliverableID, PMID, APMID, DMUserID, UserRole, xmlNavigator);

                        // The old DM is notified whenever one is set. No comparison with the
                        // logged-in user is needed, since the earlier else-if already took the
                        // case where they are the same.
                        if (!string.IsNullOrEmpty(OldDM_ID)) // Old Deliverable Manager is present 
                        {
                            // Post a Notification to OLD Deliverable Manager whose Deliverable Manager is getting changed

                            notificationHelperNew = new NotificationHelper(this.UserID, this.SessionID, this.Language, this.TenantName);

                            notificationHelperNew.Init("5025", strCheckedInSessionID);
                            emailServiceNew = new EmailChannel(PriorityType.HIGH, false);
                            emailServiceNew.AddRecipient("TO", OldDM_ID, false);
                            notificationHelperNew.AddChannel(emailServiceNew);

                            blnIsOldDMStamped = true;
                        }
                    }
                }
                else
                {
                    // If NEW Deliverable Manager is Project Manager or Acting Project Manager and the Deliverable is associated
                    // with a Deliverable Manager

                    // Logged-in user is Project Manager or Acting Project Manager
                    if (strCheckedInSessionID == PMID || strCheckedInSessionID == APMID)
                    {
                        // Post a Notification to OLD Deliverable Manager whose Deliverable Manager is getting changed and 
                        // OLD Deliverable Manager is NOT equal to the Logged-in user
                        if (!string.IsNullOrEmpty(OldDM_ID) && strCheckedInSessionID != OldDM_ID)
                        {
                            // This old-DM notice does not depend on the PM/APM notice that may
                            // follow, so both helpers can end up prepared and stamped.
                            notificationHelperNew = new NotificationHelper(this.UserID, this.SessionID, this.Language, this.TenantName);

                            notificationHelperNew.Init("5025", strCheckedInSessionID);
                            emailServiceNew = new EmailChannel(PriorityType.HIGH, false);
                            emailServiceNew.AddRecipient("TO", OldDM_ID, false);
                            notificationHelperNew.AddChannel(emailServiceNew);

                            blnIsOldDMStamped = true;
                        }

                        // If Project Manager != Acting Project Manager then send mail notification to the other user, about the Deliverable Manager change, 
                        // except the Logged-in user
                        if (PMID != APMID)
                        {
                            // If the Logged-in user is Project Manager and the new Deliverable Manager selected is Acting Project Manager then post notification to Acting Project Manager
                            if (strCheckedInSessionID == PMID && DMUserID == APMID)
                            {
                                // Only a cross assignment between the two managers triggers a
                                // PM/APM notice. PM 10 assigning APM 20 notifies 20, and APM 20
                                // assigning PM 10 notifies 10. A manager who names themselves as
                                // new DM notifies neither, and nothing is sent when PMID equals
                                // APMID.
                                notificationHelper = new NotificationHelper(this.UserID, this.SessionID, this.Language, this.TenantName);

                                notificationHelper.Init("5024", strCheckedInSessionID);
                                emailService = new EmailChannel(PriorityType.HIGH, false);
                                emailService.AddRecipient("TO", APMID, false);
                                notificationHelper.AddChannel(emailService);

                                blnIsPMorAPMStamped = true;
                            }
                            else if (strCheckedInSessionID == APMID && DMUserID == PMID)  // If the Logged-in user is Acting Project Manager and the new Deliverable Manager selected is Project Manager then post notification to Project Manager
                            {
                                notificationHelper = new NotificationHelper(this.UserID, this.SessionID, this.Language, this.TenantName);

                                notificationHelper.Init("5024", strCheckedInSessionID);
                                emailService = new EmailChannel(PriorityType.HIGH, false);
                                emailService.AddRecipient("TO", PMID, false);
                                notificationHelper.AddChannel(emailService);

                                blnIsPMorAPMStamped = true;
                            }
                        }
                    }
                    else if (strCheckedInSessionID == OldDM_ID) // Logged-in user is Old Deliverable Manager
                    {
                        // Post a Notification to the new Deliverable Manager, copying the other of Project Manager OR Acting Project Manager
                        notificationHelper = new NotificationHelper(this.UserID, this.SessionID, this.Language, this.TenantName);

                        // The new DM, who here is the PM or APM, is mailed directly and the other
                        // manager is copied. When PMID equals APMID there is no CC at all.
                        // Example: PMID 10, APMID 20 and DMUserID 20 give TO 20 and CC 10.
                        notificationHelper.Init("5024", strCheckedInSessionID);
                        emailService = new EmailChannel(PriorityType.HIGH, false);
                        emailService.AddRecipient("TO", DMUserID, false);

                        if (PMID != APMID)
                        {
                            if (DMUserID == APMID) // New Deliverable Manager is Acting Project Manager then send notification to Project Manager
                            {
                                emailService.AddRecipient("CC", PMID, false);
                            }
                            else if (DMUserID == PMID) // New Deliverable Manager is Project Manager then send notification to Acting Project Manager
                            {
                                emailService.AddRecipient("CC", APMID, false);
                            }
                        }

                        notificationHelper.AddChannel(emailService);

                        blnIsPMorAPMStamped = true;
                    }
                    else if (isUserFromProjectCompleteAccessUserGroup(strCheckedInSessionID, xmlNavigator.OuterXml))
                    {
                        // Post a Notification to the new Deliverable Manager and the OLD Deliverable Manager
                        StampNotificationForNewDM(DeliverableID, PMID, APMID, DMUserID, UserRole, xmlNavigator);

                        // This is the same handling as the earlier complete-access branch: the new
                        // DM goes through StampNotificationForNewDM, and the old DM is notified
                        // whenever OldDM_ID is set.
                        if (!string.IsNullOrEmpty(OldDM_ID))
                        {
                            notificationHelperNew = new NotificationHelper(this.UserID, this.SessionID, this.Language, this.TenantName);

                            notificationHelperNew.Init("5025", strCheckedInSessionID);
                            emailServiceNew = new EmailChannel(PriorityType.HIGH, false);
                            emailServiceNew.AddRecipient("TO", OldDM_ID, false);
                            notificationHelperNew.AddChannel(emailServiceNew);

                            blnIsOldDMStamped = true;
                        }
                    }
                }

                // The PM/APM notice is built and stamped before the old-DM notice. If both were
                // prepared, only the old-DM stamp's result survives as the return value.
                if (blnIsPMorAPMStamped)
                {
                    // Email Subject & Email content details
                    strMessage = new StringBuilder(50);
                    strMessage.AppendFormat("<MESSAGE>");
                    strMessage.Append(xmlNavigator.InnerXml);
                    strMessage.AppendFormat("</MESSAGE>");

                    strSubject = new StringBuilder(50);
                    strSubject.AppendFormat("<SUBJECT>");
                    strSubject.Append(xmlNavigator.InnerXml);
                    strSubject.AppendFormat("</SUBJECT>");

                    // Multipurpose Individual deliverable URL required for email 
                    strDeliverableScreenURL = GetEmailScreenURL(DeliverableID, "DELIVERABLE", null);

                    // Adding Subject, Message and callerURL
                    str_ResultXML = notificationHelper.AddSubject(strSubject.ToString());
                    // As in the project method, only the GetNotificationXML result decides whether
                    // stamping happens. The link is named DeliverableScreenURL and holds the value
                    // GetEmailScreenURL returned for the DELIVERABLE type.
                    str_ResultXML = notificationHelper.AddMessage(strMessage.ToString());
                    str_ResultXML = notificationHelper.AddLink("DeliverableScreenURL", strDeliverableScreenURL);
                    str_ResultXML = notificationHelper.GetNotificationXML(ref strNotificationXML);
                    if (str_ResultXML == null && strNotificationXML != null)
                    {
                        objnotifyEngine = new Welbeza.Services.Engines.NotificationEngine.NotificationEngine(UserID, Language, TenantName);
                        str_ResultXML = objnotifyEngine.StampNotification(strNotificationXML);
                    }
                }

                if (blnIsOldDMStamped)
                {
                    // Cleared so that XML left over from the PM/APM notice cannot pass the null
                    // check below if GetNotificationXML writes nothing to its ref argument.
                    strNotificationXML = null;
                    // Email Subject & Email content details
                    strMessage = new StringBuilder(50);
                    // The new DM's formatted name is run through
                    // ALCommon.TrimAndReplaceSpecialChars and placed in a single-quoted
                    // NewDeliverableMgr attribute. Unlike the PM/APM notice, this one gets no
                    // link.
                    strMessage.Append("<MESSAGE NewDeliverableMgr='" + ALCommon.TrimAndReplaceSpecialChars(UserRole));
                    strMessage.AppendFormat("' >");
                    strMessage.Append(xmlNavigator.InnerXml);
                    strMessage.AppendFormat("</MESSAGE>");

                    strSubject = new StringBuilder(50);
                    strSubject.AppendFormat("<SUBJECT>");
                    strSubject.Append(xmlNavigator.InnerXml);
                    strSubject.AppendFormat("</SUBJECT>");

                    // Adding Subject and Message
                    str_ResultXML = notificationHelperNew.AddSubject(strSubject.ToString());
                    str_ResultXML = notificationHelperNew.AddMessage(strMessage.ToString());
                    // Success is again judged only by the GetNotificationXML result, since the
                    // AddSubject and AddMessage results are overwritten.
                    str_ResultXML = notificationHelperNew.GetNotificationXML(ref strNotificationXML);
                    if (str_ResultXML == null && strNotificationXML != null)
                    {
                        objnotifyEngine = new Welbeza.Services.Engines.NotificationEngine.NotificationEngine(UserID, Language, TenantName);
                        str_ResultXML = objnotifyEngine.StampNotification(strNotificationXML);
                    }
                }
            }

            // When the search failed, its error string is returned. Otherwise the result of the
            // last step run is returned; it stays at the search's null or empty value when no
            // branch prepared a notice.
            return str_ResultXML;
        }

        /// <summary>
        /// Fetches one user through UserEngine.GetUser, with a template listing the fields to
        /// return, and turns the returned user XML into a display name with
        /// ALCommon.FormatUserName. Returns null when GetUser reports an error or yields no XML.
        /// </summary>
        private string GetFormatedUserName(string str_UserID)
        {
            string strFormatedName = null;
            string str_UserXML = null;
            string strXMLResut = null;
            StringBuilder strBuilder = null;
            UserEngine objUserEngine = null;
            // The UserEngine is built from the same UserID, Language and TenantName context as the
            // other engines in this class.
            objUserEngine = new UserEngine(UserID, Language, TenantName);

            strBuilder = new StringBuilder(50);
            strBuilder.Append(@"<USER>
                                            <FIRSTNAME />
                                            <LASTNAME />
                                            <LOGINNAME />
                                            <MIDDLEINITIAL />
                                            <EMAILID />
                                            <STATUS />
                                        </USER>");
            // Convert.ToUInt64 turns a null ID into 0, throws FormatException for a non-numeric
            // ID, and throws OverflowException for a negative or too-large one. str_UserID should
            // therefore be a plain unsigned number.
            strXMLResut = objUserEngine.GetUser(Convert.ToUInt64(str_UserID), strBuilder.ToString(), null, ref str_UserXML);
            if (string.IsNullOrEmpty(strXMLResut) && !string.IsNullOrEmpty(str_UserXML))
            {
                strFormatedName = ALCommon.FormatUserName(str_UserXML, TenantName, Language);
            }

            return strFormatedName;
        }
        #endregion
    }
}
