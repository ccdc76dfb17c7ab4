/*
 * Decides whether one marketing activity may be deleted, and sends role-based notices when an
 * activity is deleted or users are added to it, working throughout on XML activity records.
 * CheckForActivityDeleteAccess finds the activity in caller-supplied XML. It refuses plan-locked,
 * pending or under-review activities, then fetches related records and user roles through a
 * hierarchical search and maps them to an ActivityDeleteConditions value, handing the fetched
 * activity back through NotificationsNav. SendDeleteActivityNotification copies an activity node,
 * appends a cleaned path element, and passes it to SendNotificationToUsers when any budget
 * manager, coordinator, owner or reader is listed. SendAddUsersNotification takes activity XML for
 * one role type, drops that role's disassociated entries from an editable copy, fills path
 * separators from solution configuration, and sends a notice naming the current user as sender.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Resources;
using System.IO;
using System.Web;

using Welbeza.Solutions.Facade;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.NotificationFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.TMSFacade;



namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
	public partial class StrategicPlanner_Helper : BaseFacade
	{
		/// <summary>
		/// Returns the first matching condition in a fixed order: plan bulk-update lock, pending or
		/// under-review status, then sub-activities, estimates, commitments and invoices, and
		/// finally access. NotificationsNav is assigned only after the search result has been
		/// parsed, so on any earlier return it keeps the value the caller passed in.
		/// </summary>
		public ActivityDeleteConditions CheckForActivityDeleteAccess(string strActivityIDs, XPathNavigator xp_ActivityNav, ref XPathNavigator NotificationsNav, bool CompleteAccessReq, bool CompleteAccess)
		{
			try
			{
				XPathNavigator CoordinatorNav = null;
				XPathNavigator CreatorNav = null;
				XPathNavigator ownerNav = null;
				XPathNavigator ModifierNav = null;
				XPathNavigator ActivityNav = null;
				XPathNavigator StatusNav = null;
				XPathDocument xpDoc = null;
				XPathNavigator xpNav = null;
				XPathNavigator HierarchyNav = null;
				int rowExists = 0;
				ulong ActivityID = 0;
				StringBuilder searchXMLTemplate;
				string HierarchyData = null;
                string ErrorMsg = null;
                string strBulkupdate = null;
                SearchConfiguration searchconfiguration=null;
                XPathNavigator BulkupdateFlagNav = null;
                
				// Convert.ToUInt64 turns a null string into zero but throws for empty or
				// non-numeric text, so a comma-separated list such as '12,13' ends in an
				// exception; only a single ID is handled.
				ActivityID = Convert.ToUInt64(strActivityIDs);

				// An ID of zero skips every check and falls through to UNKNOWNERROR at the end of
				// the method.
				if (ActivityID != 0)
				{
					StringBuilder strActivityXPath = new StringBuilder();
					// The ID is matched as text inside the XPath predicate, so it must equal the
					// MARKETINGACTIVITYID content exactly; for example, '0042' would not match a
					// node holding '42', even though both parse to 42.
					strActivityXPath.AppendFormat("//MARKETINGACTIVITY[MARKETINGACTIVITYID='{0}']", strActivityIDs);
					ActivityNav = xp_ActivityNav.SelectSingleNode(strActivityXPath.ToString());

                    if (ActivityNav != null)
                    {
                        // The bulk-update flag is looked up under MARKETING_ACTIVITIES_FOR_PLAN
                        // first, and under PLAN_MARKETINGACTIVITIES only when the first path has
                        // no such node.
                        BulkupdateFlagNav = ActivityNav.SelectSingleNode("MARKETING_ACTIVITIES_FOR_PLAN/PLAN/BULKUPDATESFLAG");
                        if (BulkupdateFlagNav == null)
                        {
                            BulkupdateFlagNav = ActivityNav.SelectSingleNode("PLAN_MARKETINGACTIVITIES/PLAN/BULKUPDATESFLAG");
                        }
                        if (BulkupdateFlagNav != null)
                        {
                            BulkUpdatesFacade objBulkUpdates = new BulkUpdatesFacade(SessionID, UserID, TenantName,CurrentLanguage);
                            strBulkupdate = BulkupdateFlagNav.Value;
                        }
                    }

                    // Only the exact value '1' locks the plan; any other value, or no flag at all,
                    // lets the checks continue. This test runs before the status test, so a locked
                    // plan reports PLANLOCKED even for a pending activity.
                    if (!string.IsNullOrEmpty(strBulkupdate) && strBulkupdate.Equals("1"))
                    {
                        return ActivityDeleteConditions.PLANLOCKED;
                    }
                    // When the activity is not found, StatusNav stays null, none of the status
                    // branches match and the method returns UNKNOWNERROR.
                    if (ActivityNav != null)
						StatusNav = ActivityNav.SelectSingleNode("STATUS");
					// Status is compared upper-cased, so 'Pending' and 'PENDING' are treated
					// alike; any other status value, including an empty one, goes on to the full
					// search.
					if ((StatusNav != null) && !StatusNav.InnerXml.ToUpper().Equals("PENDING") && !StatusNav.InnerXml.ToUpper().Equals("UNDER REVIEW"))
					{
						searchXMLTemplate = new StringBuilder();
						// The search asks for the activity's basic fields plus its creator,
						// coordinator, readers, modifier, owner, budget manager, child activities,
						// invoices, commitments and estimates, filtered by the parsed ID.
						// Placeholders are positional: {3} is the numeric ActivityID and {4} the
						// session, so reordering the trailing arguments would put values into the
						// wrong elements and attributes.
						searchXMLTemplate.AppendFormat
                                                (@"<SEARCH>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{4}'/>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>
                                                            <ALIAS>MARKETINGACTIVITYID</ALIAS>
                                                        </EXPRESSION>
                                                         <EXPRESSION>
                                                            <FIELDNAME>DESCRIPTION</FIELDNAME>
                                                            <ALIAS>DESCRIPTION</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>STATUS</FIELDNAME>
                                                            <ALIAS>STATUS</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ACTIVITYLEVEL</FIELDNAME>
                                                            <ALIAS>ACTIVITYLEVEL</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>NAME</FIELDNAME>
                                                            <ALIAS>NAME</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ACTIVITYPATH</FIELDNAME>
                                                            <ALIAS>ACTIVITYPATH</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>MARKETINGACTIVITYID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <RELATIONSHIP NAME='MARKETING_ACTIVITY_CREATOR'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>USERID</FIELDNAME>
	                                                            <ALIAS>USERID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='MARKETING_ACTIVITY_COORDINATOR'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>USERID</FIELDNAME>
	                                                            <ALIAS>USERID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='MARKETING_ACTIVITY_READERS'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>USERID</FIELDNAME>
	                                                            <ALIAS>USERID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='MARKETING_ACTIVITY_MODIFIER'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>USERID</FIELDNAME>
	                                                            <ALIAS>USERID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='MARKETING_ACTIVITY_OWNER'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>USERID</FIELDNAME>
	                                                            <ALIAS>USERID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP> 
                                                    <RELATIONSHIP NAME='BUDGETMANAGER'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>USERID</FIELDNAME>
	                                                            <ALIAS>USERID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='MARKETINGACTIVITY_HIERARCHY'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>MARKETINGACTIVITYID</FIELDNAME>
	                                                            <ALIAS>MARKETINGACTIVITYID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                     <RELATIONSHIP NAME='INVOICE_LIST'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>INVOICEID</FIELDNAME>
	                                                            <ALIAS>INVOICEID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP> 
                                                     <RELATIONSHIP NAME='COMMITMENT_LIST'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>COMMITMENTID</FIELDNAME>
	                                                            <ALIAS>COMMITMENTID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>  
                                                    <RELATIONSHIP NAME='MARKETINGACTIVITY_ESTIMATE'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>ESTIMATEID</FIELDNAME>
	                                                            <ALIAS>ESTIMATEID</ALIAS>
                                                            </EXPRESSION>			                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>                                              
                                                </TARGETENTITY>
                                             </SEARCH>", CurrentLanguage, TenantName, UserID, ActivityID, SessionID);

						// GetHierarchialData takes ErrorMsg by reference. The code below treats a
						// null return as success and parses ErrorMsg as the activity collection
						// XML, while any non-null return ends in UNKNOWNERROR.
						searchconfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
						HierarchyData = searchconfiguration.GetHierarchialData(searchXMLTemplate.ToString(), ref ErrorMsg);

						if (HierarchyData == null)
						{
							xpDoc = new XPathDocument(new StringReader(ErrorMsg));
							xpNav = xpDoc.CreateNavigator();
							// Only the first MARKETINGACTIVITY under the collection is read; the
							// search filter restricts the result to the requested ID.
							ActivityNav = xpNav.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");

                            // The parsed activity, with all its role and relationship lists, is
                            // handed back through the ref parameter, so the caller receives the
                            // same data the checks below use.
                            NotificationsNav = ActivityNav;

							// Checking whether sub activities exist
							HierarchyNav = ActivityNav.SelectSingleNode("MARKETINGACTIVITY_HIERARCHY/MARKETINGACTIVITY/MARKETINGACTIVITYID");
							// The first related record found decides the result; an activity that
							// has both an estimate and an invoice, for example, reports
							// ESTIMATESPRESENT because estimates are checked before invoices.
							if (HierarchyNav != null)
							{
								return ActivityDeleteConditions.SUBACTIVITIESPRESENT;
							}

							// Checking whether estimates exist
							HierarchyNav = ActivityNav.SelectSingleNode("MARKETINGACTIVITY_ESTIMATE/ESTIMATE/ESTIMATEID");
							if (HierarchyNav != null)
							{
								return ActivityDeleteConditions.ESTIMATESPRESENT;
							}

							// Checking whether commitments exist
							HierarchyNav = ActivityNav.SelectSingleNode("COMMITMENT_LIST/COMMITMENT/COMMITMENTID");
							if (HierarchyNav != null)
							{
								return ActivityDeleteConditions.COMMITMENTSPRESENT;
							}

							// Checking whether invoices exist
							HierarchyNav = ActivityNav.SelectSingleNode("INVOICE_LIST/INVOICE/INVOICEID");
							// Invoices are the last blocking relation; past this point only access
							// decides the outcome.
							if (HierarchyNav != null)
							{
								return ActivityDeleteConditions.INVOICESPRESENT;
							}

							// if complete access required and person has complete access
							if (CompleteAccessReq == true)
							{
								// Complete access short-circuits only when it is both required and
								// held. If it is required but not held, the role checks below
								// still run and can still return DELETEOK.
								if (CompleteAccess == true)
									return ActivityDeleteConditions.DELETEOK;
							}

							//check if user is the activity's owner
							ownerNav = ActivityNav.SelectSingleNode("MARKETING_ACTIVITY_OWNER/USER[USERID='" + UserID + "']");
							if (ownerNav != null)
							{
								// rowExists acts as a found flag: once it is 1 the later lookups
								// are skipped, so roles are tried in the order owner, creator,
								// coordinator, modifier and the first match wins. Reader and
								// budget-manager entries returned by the search are not consulted,
								// so holding only those roles gives ACCESSDENIED.
								rowExists = 1;
							}

							//if not owner then check if creator
							if (rowExists == 0)
							{
								CreatorNav = ActivityNav.SelectSingleNode("MARKETING_ACTIVITY_CREATOR/USER[USERID='" + UserID + "']");
								if (CreatorNav != null)
								{
									rowExists = 1;
								}
							}

							//if not creator then check if its a coordinator
							if (rowExists == 0)
							{
								CoordinatorNav = ActivityNav.SelectSingleNode("MARKETING_ACTIVITY_COORDINATOR/USER[USERID='" + UserID + "']");
								if (CoordinatorNav != null)
								{
									rowExists = 1;
								}
							}

							//if not a coordinator then check if is a modifier
							if (rowExists == 0)
							{
								ModifierNav = ActivityNav.SelectSingleNode("MARKETING_ACTIVITY_MODIFIER/USER[USERID='" + UserID + "']");
								if (ModifierNav != null)
								{
									rowExists = 1;
								}
							}

							// ACCESSDENIED results when none of the four checked roles lists the
							// current UserID.
							if (rowExists == 0)
							{
								return ActivityDeleteConditions.ACCESSDENIED;
							}
							else
							{
								return ActivityDeleteConditions.DELETEOK;
							}
						}
						else
						{
							// A non-null return from GetHierarchialData is reported as
							// UNKNOWNERROR, without looking at ErrorMsg.
							return ActivityDeleteConditions.UNKNOWNERROR;
						}
					}
					else if (StatusNav != null && StatusNav.InnerXml.ToUpper().Equals("PENDING"))
					{
						// Pending status maps to MARKETINGACTIVITY_SUBMITTEDFORAPPROVAL, and under
						// review to MARKETINGACTIVITY_UNDERREVIEW, before any search is made.
						return ActivityDeleteConditions.MARKETINGACTIVITY_SUBMITTEDFORAPPROVAL;
					}
					else if (StatusNav != null && StatusNav.InnerXml.ToUpper().Equals("UNDER REVIEW"))
					{
						return ActivityDeleteConditions.MARKETINGACTIVITY_UNDERREVIEW;
					}
				}
				// Reached when the ID is zero, or when no STATUS element was found, which includes
				// the case where the activity itself is missing.
				return ActivityDeleteConditions.UNKNOWNERROR;
			}
			catch (Exception ex)
			{
				// Any exception, including one from ID parsing or XML loading, goes to the caller;
				// no condition value is returned in that case.
				throw ex;
			}
		}

        /// <summary>
        /// Sends a DELETE_ACTIVITY notice for one activity and returns what SendNotificationToUsers
        /// returns. It returns null when the ID is zero, the activity is not in xp_ActivityNav, no
        /// role lists a user, or the send itself returns null. xpNav_ActivityLevelConfig must be
        /// positioned so that ACTIVITYLEVEL elements with a Level attribute are its direct
        /// children.
        /// </summary>
        public string SendDeleteActivityNotification(string strActivityIDs, XPathNavigator xp_ActivityNav, XPathNavigator xpNav_ActivityLevelConfig)
        {
            string ActivityDetailsXML = null;
            ulong ActivityID = 0;
            XPathNodeIterator XPIter_Budgetmanagers = null;
            XPathNodeIterator XPIter_coordinator = null;
            XPathNavigator ActivityNav = null;
            XPathNodeIterator XPIter_owner = null;
            XPathNodeIterator XPIter_readers = null;
            string strUnformattedActivity = null;
            XPathNavigator xpNav_ActivityLevel = null;
            XPathNavigator xpNav_SingularTitle = null;
            string strLevelTitle = null;
            string strLevelTitle_Singular = null;
            int iBudgetCount = 0;
            int iCoordinatorCount = 0; 
            int iOwnerCount = 0; 
            int iReadersCount = 0; 
            string NotificationType = null;
            string Activitypath = null;
            XmlDocument AddUsersActivityDOM = null;
            XPathNavigator xpNav_ActivityPath = null;
            
            try
            {

                // A null string converts to zero, which leads to a null return; non-numeric text
                // throws.
                ActivityID = Convert.ToUInt64(strActivityIDs);

                if (ActivityID != 0)
                {
                    StringBuilder strActivityXPath = new StringBuilder();
                    // This search matches the ID text node at any depth under any
                    // MARKETINGACTIVITY and takes the first match in document order. MoveToParent
                    // then climbs from that node to the element that directly holds the ID.
                    strActivityXPath.AppendFormat("//MARKETINGACTIVITY//MARKETINGACTIVITYID[text()='{0}']", strActivityIDs);
                    ActivityNav = xp_ActivityNav.SelectSingleNode(strActivityXPath.ToString());
                    if (ActivityNav != null)
                    {
                        ActivityNav.MoveToParent();
                    }
                    else
                    {
                        return null;
                    }
                    // The activity XML is captured here from the unedited source node; the values
                    // read next come from the same node.
                    ActivityDetailsXML = ActivityNav.OuterXml;
                    xpNav_ActivityLevel = ActivityNav.SelectSingleNode("ACTIVITYLEVEL");
                    if (xpNav_ActivityLevel != null)
                    {

                        strLevelTitle = xpNav_ActivityLevel.Value;
                        // The activity's level value picks the configuration entry by its Level
                        // attribute; for example, a level of '2' reads
                        // ACTIVITYLEVEL[@Level='2']/SINGULARNAME. If the activity has no
                        // ACTIVITYLEVEL element, the singular title stays null and is passed on as
                        // null.
                        xpNav_SingularTitle = xpNav_ActivityLevelConfig.SelectSingleNode("ACTIVITYLEVEL[@Level='" + strLevelTitle + "']/SINGULARNAME");
                        strLevelTitle_Singular = xpNav_SingularTitle.Value;
                    }

                    // MARKETINGACTIVITYPATH is optional; when it is absent, Activitypath stays
                    // null.
                    xpNav_ActivityPath = ActivityNav.SelectSingleNode("MARKETINGACTIVITYPATH");
                    if (xpNav_ActivityPath != null)
                        Activitypath = xpNav_ActivityPath.Value;

                    // The activity XML is reloaded into a separate XmlDocument, so the appended
                    // path and the edits by DeleteFileSystemNodes apply to this copy and not to
                    // xp_ActivityNav.
                    AddUsersActivityDOM = new XmlDocument();
                    AddUsersActivityDOM.LoadXml(ActivityDetailsXML);
                    XmlElement Activityforpath = AddUsersActivityDOM.DocumentElement;
                    // Assigning InnerXml re-parses the whole content with the new element added,
                    // so the appended text must be well-formed; the path value is passed through
                    // TrimAndReplaceSpecialChars before it is wrapped. An existing
                    // MARKETINGACTIVITYPATH child is kept, so the root then holds two such
                    // elements.
                    Activityforpath.InnerXml = Activityforpath.InnerXml + "<MARKETINGACTIVITYPATH>" + Welbeza.ALCommon.TrimAndReplaceSpecialChars(Activitypath) + "</MARKETINGACTIVITYPATH>";
                    DeleteFileSystemNodes(ref AddUsersActivityDOM);
                    // The edited copy, not the source node, is what goes into the notice.
                    ActivityDetailsXML = AddUsersActivityDOM.InnerXml;
                    // Role lists are read from the unedited source node. Count gives the total
                    // number of matches regardless of the MoveNext call, so each flag becomes 1
                    // when at least one USER exists under that role.
                    XPIter_Budgetmanagers = ActivityNav.Select("BUDGETMANAGER/USER");
                    if (XPIter_Budgetmanagers != null)
                    {
                        XPIter_Budgetmanagers.MoveNext();
                        if (XPIter_Budgetmanagers.Count > 0)
                        {
                            iBudgetCount = 1;
                        }
                    }
                    XPIter_coordinator = ActivityNav.Select("MARKETING_ACTIVITY_COORDINATOR/USER");
                    if (XPIter_coordinator != null)
                    {
                        XPIter_coordinator.MoveNext();
                        if (XPIter_coordinator.Count > 0)
                        {
                            iCoordinatorCount = 1;
                        }
                    }
                    XPIter_owner = ActivityNav.Select("MARKETING_ACTIVITY_OWNER/USER");
                    if (XPIter_owner != null)
                    {
                        XPIter_owner.MoveNext();
                        if (XPIter_owner.Count > 0)
                        {
                            iOwnerCount = 1;
                        }
                    }
                    // Readers count here as recipients, unlike in the delete-access check, where
                    // the reader role grants nothing.
                    XPIter_readers = ActivityNav.Select("MARKETING_ACTIVITY_READERS/USER");
                    if (XPIter_readers != null)
                    {
                        XPIter_readers.MoveNext();
                        if (XPIter_readers.Count > 0)
                        {
                            iReadersCount = 1;
                        }
                    }
                    // One populated role among the four is enough to send; with none, no notice is
                    // sent and null is returned.
                    if (iBudgetCount == 1 || iCoordinatorCount == 1 || iOwnerCount == 1 || iReadersCount == 1)
                    {
                        NotificationType = "DELETE_ACTIVITY"; 
                        // SendNotificationToUsers receives the edited activity XML, the fixed
                        // DELETE_ACTIVITY type and the singular level title, which may be null.
                        strUnformattedActivity = SendNotificationToUsers(ActivityDetailsXML, NotificationType, strLevelTitle_Singular);
                        if (strUnformattedActivity != null)
                            return strUnformattedActivity;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Sends an add-user notice for one role chosen by NotificationType: 'ActivityCoordinator',
        /// 'BudgetManager' and 'Readers' must match exactly, while 'ActivityOwner' matches in any
        /// case. Any other value leaves sNotificationName null and returns null without sending; a
        /// null type throws at the Readers check. ActivityDetailsXML must hold a MARKETINGACTIVITY
        /// with NAME, MARKETINGACTIVITYID and ACTIVITYLEVEL, either as the root or under a
        /// MARKETINGACTIVITYCOLLECTION root, or the reads throw.
        /// </summary>
        public string SendAddUsersNotification(string ActivityDetailsXML, string NotificationType, string LevelTitle_Singular)
        {
            
            NotificationFacadeClass notificationfacadeclass = null;
            string strTargetPage = null;
            StringBuilder strSubject = null;
            string res = null;
            string strActivityID = null;
            string ActivityName = null;
            string strActivityLevel = null;
            string strUserName = null;
            StringReader strrXML = null;
            XPathDocument docUserDetails = null;
            XPathNavigator XPNav_RootNode = null;
            XPathNodeIterator XPIter_Budgetmanagers = null;
            XPathNodeIterator XPIter_coordinator = null;
            XPathNodeIterator XPIter_owner = null;
            XPathNavigator XPNav_Name = null;
            XPathNavigator XPNav_MessageRoot = null;
            string strEventName = null;
            int iBudgetCount = 0;
            int iCoordinatorCount = 0; 
            int iReadersCount = 0; 
            int iOwnerCount = 0;
            XmlDocument ActivityDetailsDOM = null;
            XmlElement Message = null;
            XmlElement nodeName = null;
            string sNotificationName=null;
            XmlElement currAppartusDOM = null;
            XmlNode parentNode = null;
            XmlElement AppartusDOM = null;
            XPathDocument XPDocSolutionConfig = null;
            XPathNavigator XPNavSolutionConfig = null;
            XPathNavigator XPNavSeparator = null;
            string strSeparator = null;
            string strActivityTypeSeparator = null;
            string strSolutionConfigXMLPath = null;
            MarketingActivityFacade marketingactivityfacade=null;
            XPathNodeIterator XPIter_Readers = null;
            
            try
            {

                Welbeza.NotificationHelper alnotificationhelper = new Welbeza.NotificationHelper(Convert.ToUInt64(UserID), Convert.ToUInt64(SessionID), CurrentLanguage, TenantName);



                // The path separator comes from the tenant's SolutionConfiguration file. If the
                // file or its SEPARATOR node is missing, strSeparator stays null, and
                // XPNavSolutionConfig is still null when passed to GetActivityTypeSeparator.
                strSolutionConfigXMLPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "SolutionConfiguration");

                if (File.Exists(strSolutionConfigXMLPath))
                {
                    XPDocSolutionConfig = new XPathDocument(strSolutionConfigXMLPath);
                    XPNavSolutionConfig = XPDocSolutionConfig.CreateNavigator();
                    XPNavSeparator = XPNavSolutionConfig.SelectSingleNode("SolutionConfiguration/ACTIVITYPATHCONFIGURATION/SEPARATOR");
                    if (XPNavSeparator != null)
                    {
                        strSeparator = XPNavSeparator.Value;
                    }
                }
                marketingactivityfacade = new MarketingActivityFacade(SessionID, UserID, TenantName, CurrentLanguage);
                // The activity-type separator arrives through the out parameter and is used for
                // the ACTIVITYTYPE replacement below.
                marketingactivityfacade.GetActivityTypeSeparator(XPNavSolutionConfig, out strActivityTypeSeparator);

                // The XML is loaded twice. The XmlDocument is the copy that gets edited and sent,
                // while the XPathDocument is a read-only view used for field reads and role
                // counts, so the removals below never change those counts.
                ActivityDetailsDOM = new XmlDocument();
                ActivityDetailsDOM.LoadXml(ActivityDetailsXML);

                strrXML = new StringReader(ActivityDetailsXML);
                docUserDetails = new XPathDocument(strrXML);
                XPNav_RootNode = docUserDetails.CreateNavigator();
                XPNav_MessageRoot = XPNav_RootNode.SelectSingleNode("MARKETINGACTIVITYCOLLECTION");
                // Both root shapes are accepted: with a MARKETINGACTIVITYCOLLECTION root the
                // relative reads start from it, otherwise from the document node.
                if (XPNav_MessageRoot != null)
                {
                    XPNav_RootNode = XPNav_MessageRoot;
                }
                XPNav_Name = XPNav_RootNode.SelectSingleNode("MARKETINGACTIVITY/NAME");
                ActivityName = XPNav_Name.Value;
                strActivityID = XPNav_RootNode.SelectSingleNode("MARKETINGACTIVITY/MARKETINGACTIVITYID").Value;
                strActivityLevel = XPNav_RootNode.SelectSingleNode("MARKETINGACTIVITY/ACTIVITYLEVEL").Value;

                if (NotificationType == "ActivityCoordinator")
                {
                    sNotificationName = "ADD_ACTIVITY_COORDINATOR";
                    // Only coordinator elements with no DISASSOCIATE attribute count as current.
                    // If at least one exists, the editable copy drops every coordinator marked
                    // DISASSOCIATE='TRUE', removing one node per pass and querying again after
                    // each removal. An element with DISASSOCIATE='FALSE' is neither counted nor
                    // removed.
                    XPIter_coordinator = XPNav_RootNode.Select("MARKETINGACTIVITY/MARKETING_ACTIVITY_COORDINATOR[not(attribute::DISASSOCIATE)]");
                    if (XPIter_coordinator.Count != 0)
                    {
                        iCoordinatorCount = 1;

                        // The removal query is absolute from /MARKETINGACTIVITY, so it finds nodes
                        // only when MARKETINGACTIVITY is the document root; under a collection
                        // root nothing is removed.
                        currAppartusDOM = (XmlElement)ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_COORDINATOR[@DISASSOCIATE='TRUE']");
                        while (currAppartusDOM != null)
                        {
                            parentNode = ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY");
                            parentNode.RemoveChild(currAppartusDOM);
                            currAppartusDOM = (XmlElement)ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_COORDINATOR[@DISASSOCIATE='TRUE']");
                        }

                    }
                }

                if (NotificationType == "BudgetManager")
                {
                    sNotificationName = "ADD_ACTIVITY_BUDGETMANAGER";
                    // Same pattern for budget managers: count the entries without a DISASSOCIATE
                    // attribute in the read-only view, then strip those marked 'TRUE' from the
                    // editable copy.
                    XPIter_Budgetmanagers = XPNav_RootNode.Select("MARKETINGACTIVITY/BUDGETMANAGER[not(attribute::DISASSOCIATE)]");
                    if (XPIter_Budgetmanagers.Count != 0)
                    {
                        iBudgetCount = 1;
                        currAppartusDOM = (XmlElement)ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/BUDGETMANAGER[@DISASSOCIATE='TRUE']");
                        while (currAppartusDOM != null)
                        {
                            parentNode = ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY");
                            parentNode.RemoveChild(currAppartusDOM);
                            currAppartusDOM = (XmlElement)ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/BUDGETMANAGER[@DISASSOCIATE='TRUE']");
                        }
                    }
                }

               
                if (NotificationType.Equals("Readers"))
                {
                    sNotificationName = "ADD_ACTIVITY_READER";
                    // Same pattern for readers. 'Readers' is compared with Equals and the two
                    // branches above with ==, so all three are exact, case-sensitive matches.
                    XPIter_Readers = XPNav_RootNode.Select("MARKETINGACTIVITY/MARKETING_ACTIVITY_READERS[not(attribute::DISASSOCIATE)]");
                    if (XPIter_Readers.Count != 0)
                    {
                        iReadersCount = 1;
                        currAppartusDOM = (XmlElement)ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_READERS[@DISASSOCIATE='TRUE']");
                        while (currAppartusDOM != null)
                        {
                            parentNode = ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY");
                            parentNode.RemoveChild(currAppartusDOM);
                            currAppartusDOM = (XmlElement)ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_READERS[@DISASSOCIATE='TRUE']");
                        }
                    }
                }
                // ToUpper makes this branch case-insensitive, so 'ActivityOwner' and
                // 'activityowner' both match, unlike the exact comparisons above.
                if (NotificationType.ToUpper().Equals("ACTIVITYOWNER"))
                {
                    sNotificationName = "ADD_MARKETINGOWNER";
                    XPIter_owner = XPNav_RootNode.Select("MARKETINGACTIVITY/MARKETING_ACTIVITY_OWNER[not(attribute::DISASSOCIATE)]");
                    if (XPIter_owner.Count != 0)
                    {
                        iOwnerCount = 1;
                        currAppartusDOM = (XmlElement)ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_OWNER[@DISASSOCIATE='TRUE']");
                        while (currAppartusDOM != null)
                        {
                            parentNode = ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY");
                            parentNode.RemoveChild(currAppartusDOM);
                            currAppartusDOM = (XmlElement)ActivityDetailsDOM.DocumentElement.SelectSingleNode("/MARKETINGACTIVITY/MARKETING_ACTIVITY_OWNER[@DISASSOCIATE='TRUE']");
                        }
                    }
                }

                // Only the branch that matched NotificationType can set a flag, so a recognised
                // type with no current user in that role sends nothing and returns null.
                if (iBudgetCount == 1 || iCoordinatorCount == 1 || iOwnerCount == 1 || iReadersCount == 1)
                {
                    if (sNotificationName != null)
                    {
                        strEventName = sNotificationName;

                        // GetEmailROPageUrl receives the type together with the activity ID and
                        // level read from the unedited XML.
                        strTargetPage = GetEmailROPageUrl(NotificationType, strActivityID, strActivityLevel);

                        strUserName = GetUserName_FromUserID(UserID);
                        StringBuilder strMessageBody = new StringBuilder(200);
  

                        // A NOMENCLATURE element holding the singular level title is appended to
                        // the first MARKETINGACTIVITY in the editable copy, so it appears in both
                        // the subject and the body built below.
                        nodeName = ActivityDetailsDOM.CreateElement("NOMENCLATURE");
                        nodeName.InnerText = LevelTitle_Singular;

                        Message = (XmlElement)ActivityDetailsDOM.SelectSingleNode("//MARKETINGACTIVITY");
                        if (Message != null)
                            Message.AppendChild(nodeName);

                        XmlElement ActivityOriginalDOM = null;
                        // ActivityOriginalDOM is looked up under either root shape, so the
                        // separator replacements work for both. It must be found, because the
                        // lookups that follow use it directly.
                        ActivityOriginalDOM = (XmlElement)ActivityDetailsDOM.SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");
                        if (ActivityOriginalDOM == null)
                        {
                            ActivityOriginalDOM = (XmlElement)ActivityDetailsDOM.SelectSingleNode("MARKETINGACTIVITY");
                        }

                        AppartusDOM = (XmlElement)ActivityOriginalDOM.SelectSingleNode("ACTIVITYPATH");
                        if (AppartusDOM != null)
                        {
                            // The $ALP$ placeholder in ACTIVITYPATH becomes the configured
                            // separator padded with spaces: with separator '>', the text
                            // 'Plan$ALP$Q1' becomes 'Plan > Q1'. A null separator concatenates as
                            // empty, giving 'Plan  Q1'. Because InnerXml is replaced, the result
                            // is parsed as markup.
                            AppartusDOM.InnerXml = AppartusDOM.InnerXml.Replace("$ALP$", " " + strSeparator + " ");
                        }

                        AppartusDOM = (XmlElement)ActivityOriginalDOM.SelectSingleNode("ACTIVITYTYPE");
                        if (AppartusDOM != null)
                        {
                            // ACTIVITYTYPE uses the activity-type separator directly, with no
                            // added spaces.
                            AppartusDOM.InnerXml = AppartusDOM.InnerXml.Replace("$ALP$", strActivityTypeSeparator);
                        }

                        strSubject = new StringBuilder(200);
                        // The body wraps the whole edited document, including NOMENCLATURE and the
                        // replaced separators, and uses the current user's name as both Sender and
                        // Creator, with one link named Planner_ROActivityDetails pointing at the
                        // target page. OuterXml is taken at this point, so every edit must come
                        // before this line.
                        strMessageBody.AppendFormat("<MESSAGE Sender='{0}' Creator='{0}'>{1}<LINKCOLLECTION><LINK>{2}<URL>{3}</URL></LINK></LINKCOLLECTION></MESSAGE>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strUserName), ActivityDetailsDOM.OuterXml, "<NAME>Planner_ROActivityDetails</NAME>", strTargetPage);

                        // The subject carries the activity element's XML, with its NOMENCLATURE
                        // child, rather than plain text.
                        strSubject.AppendFormat("<SUBJECT>{0}</SUBJECT>", Message.OuterXml);

                        // The notification facade is created for "StrategicPlanner" and then
                        // receives the activity XML, the subject, the body and the role-specific
                        // event name, such as ADD_ACTIVITY_READER.
                        notificationfacadeclass = new NotificationFacadeClass(SessionID, UserID, TenantName, CurrentLanguage, "StrategicPlanner");

                        // A non-null result from SendNotification is returned to the caller;
                        // otherwise the method falls through and returns null.
                        res = notificationfacadeclass.SendNotification(Message.OuterXml, strSubject.ToString(), strMessageBody.ToString(), strEventName);
                        if (res != null)
                            return res;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
		
	}
}
