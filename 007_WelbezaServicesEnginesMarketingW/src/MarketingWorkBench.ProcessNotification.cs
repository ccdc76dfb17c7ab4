/*
 * Sends the notifications configured for one workflow event. It reads the tenant's notification
 * settings, queries the workflow process and the people linked to it, and hands each message to
 * StampNotification. The EVENT entry for the event type is walked twice. First its USER_ROLE lists
 * decide which relationships the hierarchical search asks for. Then the result is loaded into an
 * editable XmlDocument and reshaped, and the same lists decide recipients, link mode and sender.
 * The subject is built once, while messages are built per user (INDIVIDUAL) or once for all
 * recipients (ALL), and failures come back as the returned string rather than as an exception.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Data.SqlClient;
using System.Data;
using System.Transactions;
using System.IO;
using Welbeza;
using System.Xml.Serialization;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.DAMEngine;
namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region Public Methods
        /// <summary>
        /// To Send Notification for Workflow  
        /// </summary>
        /// <param name="str_WorkflowProcessID">Gets or Sets the Workflow ProcessID</param>
        /// <param name="str_PackageDefID">Gets or Sets the PackageDefID</param>
        /// <param name="str_ProcessDefID">Gets or Sets the ProcessDefID</param>
        public string SendNotificationForProcess(string str_WorkflowProcessID, string str_PackageDefID, string str_ProcessDefID, string str_AdditionalXML, string str_Event, string str_WorkflowSubCategory)
        {
            // All working variables are declared before the try block and reused across both
            // passes over the settings. In particular, objUserIterator, objGroupIterator and
            // objUserRoleNavigator carry the recipients chosen for a USER_ROLE entry from the role
            // loop into the sending code after it. Their values at any point therefore depend on
            // the last role examined.
            WelbezaSearch objSearch = null;
            StringBuilder strFacetsApplicable = null;
            StringBuilder strNotification = new StringBuilder(100);
            StringBuilder strMessageNotification = new StringBuilder(100);
            // Filled through the out parameter of GetAssociatedAdditionalFacets_Ex and inserted
            // verbatim after the process filter of the search query; an empty value adds nothing
            // to the query.
            string strAssociatedAdditionalFacets = string.Empty;
            string strLoginName = string.Empty;
            string strUserId = string.Empty;
            string strSender = string.Empty;
            string strSendingOption = string.Empty;
            string strPageURL = string.Empty;
            string strXsltID = string.Empty;
            string strNotificationSenderId = string.Empty;
            XmlDocument objWorkflowDocumnet = null;
            XPathDocument objProcessSettingsDocument = null;
            XPathDocument objAdminTenantDocumnet = null;
            XPathNodeIterator objUserListIterator = null;
            XPathNodeIterator objUserIterator = null;
            XPathNodeIterator objUserRoleIterator = null;
            XPathNodeIterator objGroupIterator = null;
            XPathNavigator objUserContractURLNavigator = null;
            XPathNavigator objUserRoleNavigator = null;
            XPathNavigator objNavigator = null;
            XPathNavigator objWFNavigator = null;
            XPathNavigator objWorkflowProcessNavigator = null;
            XPathNavigator objTargetFileNavigator = null;
            XPathNavigator objUserNode = null;
            XPathNavigator objTaskUserNode = null;
            XPathNavigator objDelvInitiatorNode = null;
            XPathNavigator objEmailsetting = null;
            // Receives the tenant configuration XML by reference from GetTenantXml on the ADMIN
            // sender path, and is parsed only when that call returns null.
            String strTenantDocument = null;
            String strNotificationSender = null;
            EmailChannel objEmailChannel = null;
            // Starts null. It is either filled by the group expansion call or, when that gives
            // nothing, built from the completion users. In both cases it ends up as USERCOLLECTION
            // XML holding USER elements, the single list that the completion roles send to.
            String strGroupList = null;
            String strResult = null;
            XPathNavigator objProcessSettingNavigator = null;
            XPathNodeIterator objGroupIDNavigator = null;
            Engines.UGMEngine.UserEngine objUserEng = null;
            XmlDocument xmldoc = null;
            XmlNode objUserCollectionNode = null;
            XPathNavigator objUserNavigator = null;
            XPathNodeIterator objUserNodesNavigator = null;
            // Receives the hierarchical search result by reference. It is loaded as XML only when
            // the search returns null, so after a failed search its content is never read.
            string strTempXML = string.Empty;
            string strReceiverId = string.Empty;
            // Stays null except for the three multi-file events. Being non-null is what later
            // tells the code to append the rebuilt review block to WORKFLOWPROCESS.
            StringBuilder strReviewDetailsXml = null;
            // Empty until a file name is read. For the single-file events an empty value after the
            // query means no PROCESSFILE was found, and the ADMIN message then falls back to the
            // plain workflow XML.
            string strReviewFileName = string.Empty;
            string strReviewFileDescription = string.Empty;

            // Declared outside all loops and never reset, so it spans every USER_ROLE entry and
            // both recipient resolutions made for an entry within this call.
            bool isProcessCompletionStampedToUser = false;
            try
            {
                Framework.ProcessManagerInterfaceClass objProcessManager = new Framework.ProcessManagerInterfaceClass(this.SessionID, this.UserID, this.Language, this.TenantName);

                // The additional facets returned here are spliced into the search XML right after
                // the FILTERLIST at 170. They must therefore be well-formed RELATIONSHIP or
                // similar fragments that are valid inside TARGETENTITY.
                strResult = GetAssociatedAdditionalFacets_Ex(str_PackageDefID, str_ProcessDefID, string.Empty, false, out strAssociatedAdditionalFacets, out strLoginName);

                // The search object is bound to the caller's user, language and tenant. It is used
                // for just one call, the hierarchical query built below.
                objSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
                // The settings file is looked up per tenant. If it does not exist, nothing is sent
                // and the method returns whatever the facets call at 104 left in strResult.
                string strContractSettingsPath = ALCommon.GetSolutionConfigurationXMLPath(this.TenantName, "MarketingWorkBench", "NotificationConfiguration");
                // File.Exists also returns false for an empty path or one that cannot be checked,
                // and in each of these cases no notification is sent.
                if (File.Exists(strContractSettingsPath))
                {
                    // XPathDocument gives a read-only navigator, which is enough here because the
                    // settings are only read. The EVENT navigator found next is kept for the
                    // second walk over USER_ROLE when sending.
                    objProcessSettingsDocument = new XPathDocument(strContractSettingsPath);
                    objNavigator = objProcessSettingsDocument.CreateNavigator();
                    // The event name is placed inside a single-quoted XPath literal, so it must
                    // not contain an apostrophe. Only the first EVENT with a matching TYPE is
                    // used, and an unknown event sends nothing.
                    objProcessSettingNavigator = objNavigator.SelectSingleNode("NOTIFICATIONCONFIGURATION/EVENT[@TYPE='" + str_Event + "']");
                    // With no matching EVENT the method goes straight to the return, so the caller
                    // sees the result of the additional-facets call made above.
                    if (objProcessSettingNavigator != null)
                    {
                        objUserRoleNavigator = null;
                        // Each USER_ROLE element holds a comma-separated list of roles. Its
                        // XSLTID, SENDER and SENDINGOPTION attributes apply to every role in that
                        // list.
                        objUserRoleIterator = objProcessSettingNavigator.Select("USER_ROLE");
                        // The query text is assembled in a fixed order: the opening tags and
                        // select list, the optional PROCESSFILE column, the closing of the select
                        // list with the process filter and extra facets, then the relationships
                        // for review rows, responses, configured roles, the initiator and the
                        // manager chain, and finally the closing tags. Each piece relies on the
                        // tags left open by the one before it.
                        strFacetsApplicable = new StringBuilder(100);
                        // SESSIONINFO carries the caller's ids in single-quoted attributes. The
                        // SELECTLIST is left open at the end of this block so that the
                        // event-specific PROCESSFILE column can still be added to it.
                        strFacetsApplicable.Append(@"<SEARCH>
                                                    <SESSIONINFO UserID='" + this.UserID + "' TenantName='" + this.TenantName + "' Language='" + this.Language + @"'/>
                                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETENTITY>
	                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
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
		                                                    <FIELDNAME>DESCRIPTION</FIELDNAME>
		                                                    <ALIAS>DESCRIPTION</ALIAS>
	                                                        </EXPRESSION>
                                                            <EXPRESSION>
		                                                    <FIELDNAME>STARTDATE</FIELDNAME>
		                                                    <ALIAS>STARTDATE</ALIAS>
	                                                        </EXPRESSION>
                                                            <EXPRESSION>
		                                                    <FIELDNAME>DUEDATE</FIELDNAME>
		                                                    <ALIAS>DUEDATE</ALIAS>
	                                                        </EXPRESSION>
                                                            <EXPRESSION>
		                                                    <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
		                                                    <ALIAS>ACTUALSTARTDATE</ALIAS>
	                                                        </EXPRESSION>
                                                            <EXPRESSION>
		                                                    <FIELDNAME>ACTUALENDDATE</FIELDNAME>
		                                                    <ALIAS>ACTUALENDDATE</ALIAS>
	                                                        </EXPRESSION>
                                                             <EXPRESSION>
							                                    <FIELDNAME>STATUS</FIELDNAME>
							                                    <ALIAS>STATUS</ALIAS>
						                                    </EXPRESSION>
                                                             <EXPRESSION>
							                                    <FIELDNAME>REVIEWSTATUS</FIELDNAME>
							                                    <ALIAS>REVIEWSTATUS</ALIAS>
						                                    </EXPRESSION>");

                        // PROCESSFILE is selected only for these two single-file events. Its
                        // DISPLAYNAME and DESCRIPTION are read back at 434, so the event names
                        // here and there must stay in step.
                        if (str_Event.ToUpper() == "APPROVALTASK_CANCELLED_FILECONVERSIONFAILED" || str_Event.ToUpper() == "APPROVALTASK_ANNOTATIONMETHODCHANGED")
                        {
                            // Appended while SELECTLIST is still open, so PROCESSFILE becomes one
                            // more column of the workflow process itself rather than a
                            // relationship.
                            strFacetsApplicable.Append(@"<EXPRESSION>
	                                                    <FIELDNAME>PROCESSFILE</FIELDNAME>
	                                                    <ALIAS>PROCESSFILE</ALIAS>
                                                    </EXPRESSION>");
                        }
                        // Closes the select list and restricts the search to rows whose
                        // WORKFLOWPROCESSID equals the given id, ignoring case. The id and the
                        // extra facets are passed as format arguments, so braces inside them do
                        // not disturb AppendFormat. Only the literal format text must stay free of
                        // stray braces.
                        strFacetsApplicable.AppendFormat(@"</SELECTLIST>
                                                        <FILTERLIST>
                                                            <FILTER>                                     
                                                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                        </FILTER>
                                                        </FILTERLIST>{1}", str_WorkflowProcessID, strAssociatedAdditionalFacets);
                        // Events on several files fetch one PROCESSREVIEWDETAILS row per file.
                        // These rows are rebuilt into strReviewDetailsXml at 444 and then removed
                        // from the tree.
                        if (str_Event.ToUpper() == "MF_APPROVALTASK_FILEAPPROVALCANCELLED"
                            || str_Event.ToUpper() == "MF_APPROVALTASK_ANNOTATIONMETHODCHANGED" || str_Event.ToUpper() == "MF_APPROVALTASK_CANCELLED_ALLFILECONVERSIONFAILED")
                        {
                            // The rebuild step after the query expects each returned row to hold
                            // STATUS and ANNOTATIONMETHOD, and the approved file under
                            // FILESYSTEM/FILE with FIELDNAME FILEFORAPPROVAL, which is where names
                            // and descriptions are read from.
                            strFacetsApplicable.Append(@"<RELATIONSHIP NAME='WORKFLOWPROCESS_PROCESSREVIEWDETAILS'>
	                                                    <SELECTLIST>
								                            <EXPRESSION>
		                                                    <FIELDNAME>FILEFORAPPROVAL</FIELDNAME>
		                                                    <ALIAS>FILEFORAPPROVAL</ALIAS>
	                                                        </EXPRESSION>	
								                            <EXPRESSION>
		                                                    <FIELDNAME>STATUS</FIELDNAME>
		                                                    <ALIAS>STATUS</ALIAS>
	                                                        </EXPRESSION>
                                                            <EXPRESSION>
		                                                    <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
		                                                    <ALIAS>ANNOTATIONMETHOD</ALIAS>
	                                                        </EXPRESSION>
	                                                    </SELECTLIST>
		                                            </RELATIONSHIP>");
                        }

                        // The response text is fetched only for TASK_COMPLETED and reaches the
                        // template through the copied WORKFLOWPROCESS XML.
                        if (str_Event.ToUpper() == "TASK_COMPLETED")
                        {
                            strFacetsApplicable.Append(@"<RELATIONSHIP NAME='PROCESS_RESPONSE'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>RESPONSETEXT</FIELDNAME>
					                                            <ALIAS>RESPONSETEXT</ALIAS>
				                                            </EXPRESSION>
                                                        </SELECTLIST>
		                                          </RELATIONSHIP> ");
                        }
                        
                        // First pass over the roles: this loop only adds query relationships and
                        // sends nothing. Role names outside the recognised set, such as
                        // DELIVERABLEMANAGER or PROJECTMANAGER, add no relationship here. Their
                        // data comes from the manager chain appended after the loop.
                        while (objUserRoleIterator.MoveNext())
                        {
                            // Value is the text content of the USER_ROLE element, that is, the
                            // comma-separated role list. The element's attributes are not read in
                            // this pass.
                            objUserRoleNavigator = objUserRoleIterator.Current;
                            string strUserRole = objUserRoleNavigator.Value;
                            // Roles are split on commas without trimming, so a space after a comma
                            // makes that role match none of the comparisons. Readers and
                            // TaskInitiator are compared case-insensitively. The completion and
                            // group roles are upper-cased, so they match in any case as well.
                            foreach (string userRole in strUserRole.Split(','))
                            {
                                // The relationship name is taken as written in the settings, and
                                // the result tree later uses it as an element name. The upper-case
                                // XPath paths at 611 and 614 only find it when the settings spell
                                // the role in upper case.
                                if (string.Compare(userRole, "Readers", true) == 0 || string.Compare(userRole, "TaskInitiator", true) == 0 || userRole.ToUpper().Equals("PROCESSCOMPLETION_USER"))
                                {
                                    // The STATUS filter keeps only ACTIVE users. A reader,
                                    // initiator or completion user who is not active is therefore
                                    // absent from the result and receives no mail through that
                                    // role.
                                    strFacetsApplicable.Append(@"<RELATIONSHIP NAME='" + userRole + @"'>");
                                    strFacetsApplicable.Append(@"<SELECTLIST>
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
	                                                        </SELECTLIST>
                                                            <FILTERLIST>
                                                                <FILTER>                                     
                                                                    <EXPRESSION>STATUS</EXPRESSION>
                                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                                    <EXPRESSIONVALUE>ACTIVE</EXPRESSIONVALUE>
                                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                            </FILTER>
                                                            </FILTERLIST>
                                                    </RELATIONSHIP>");
                                }
                                else if (userRole.ToUpper().Equals("PROCESSCOMPLETION_GROUP") || userRole.ToUpper().Equals("PROCESSREADER_GROUPS"))
                                {
                                    // For group roles only the GROUPID is fetched. Members of
                                    // completion groups are expanded at 482, while reader groups
                                    // are addressed as groups at 811.
                                    strFacetsApplicable.Append(@"<RELATIONSHIP NAME='" + userRole + @"'>");
                                    // The ISDELETED filter keeps only groups whose ISDELETED value
                                    // is 0, so deleted groups are neither expanded into members
                                    // nor addressed as groups.
                                    strFacetsApplicable.Append(@"<SELECTLIST>
															<EXPRESSION>
																<FIELDNAME>GROUPID</FIELDNAME>
																<ALIAS>GROUPID</ALIAS>
															</EXPRESSION>
	                                                            </SELECTLIST>
                                                                <FILTERLIST>
                                                                    <FILTER>   
                                                                        <FILTERID>101</FILTERID>                                   
                                                                        <EXPRESSION>ISDELETED</EXPRESSION>
                                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                                        <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                                </FILTER>
                                                                </FILTERLIST>                                      
                                                            </RELATIONSHIP>");
                                }
                            }
                            // The task initiator is always fetched, whether or not it is
                            // configured as a recipient, because 517 needs its USERID to drop it
                            // from the completion recipients. The Contains check on the whole
                            // query keeps the relationship from being added once per USER_ROLE.
                            if ((objUserRoleNavigator.Value != "TASKINITIATOR") && !strFacetsApplicable.ToString().Contains("TASKINITIATOR"))
                            {
                                // Unlike the role relationships, this one has no STATUS filter and
                                // selects STATUS as a column, so the initiator is returned
                                // whatever its status.
                                strFacetsApplicable.Append(@"<RELATIONSHIP NAME='TASKINITIATOR'>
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
                                                        </RELATIONSHIP>");
                            }
                        }
                        // The deliverable and project managers are always fetched, walking
                        // bottom-up from the task to the deliverable and then to the project. They
                        // supply the DELIVERABLEMANAGER and PROJECTMANAGER recipients and the
                        // manager name attributes set at 547 to 569.
                        strFacetsApplicable.Append(@"<RELATIONSHIP NAME='DELIVERABLE_TASK' HIERARCHY='BOTTOMUP'>
                                                            <SELECTLIST>
		                                                        <EXPRESSION>
			                                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
			                                                        <ALIAS>PROCESSNAME</ALIAS>
		                                                        </EXPRESSION>
	                                                        </SELECTLIST>
                                                            <RELATIONSHIP NAME='PROJECT_DELIVERABLE' HIERARCHY='BOTTOMUP'>
                                                                <SELECTLIST>
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>WORKFLOWPROCESSUNIQUEID</FIELDNAME>
			                                                            <ALIAS>PROJECTID</ALIAS>
		                                                            </EXPRESSION>
		                                                            <EXPRESSION>
			                                                            <FIELDNAME>PROCESSNAME</FIELDNAME>
			                                                            <ALIAS>PROCESSNAME</ALIAS>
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
                                                        </RELATIONSHIP>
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
                                                    </RELATIONSHIP>
                                                 </TARGETENTITY></SEARCH>");

                        // A null result means success, and only then is strTempXML parsed. On
                        // failure the error text stays in strResult and is returned unchanged.
                        strResult = objSearch.GetHierarchialData(strFacetsApplicable.ToString(), ref strTempXML);

                        if (strResult == null)
                        {
                            // XmlDocument is used rather than XPathDocument because its navigators
                            // are editable. The DeleteSelf, InnerXml and AppendChild calls below
                            // change this tree in place, and every later subject and message is
                            // read back from it.
                            objWorkflowDocumnet = new XmlDocument();
                            objWorkflowDocumnet.LoadXml(strTempXML);
                            objWFNavigator = objWorkflowDocumnet.CreateNavigator();
                            // All later paths are relative to WORKFLOWPROCESSCOLLECTION, and the
                            // whole collection's inner XML becomes the subject and message body.
                            objWFNavigator = objWFNavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION");
                            // The single-file events read the PROCESSFILE column selected for them
                            // in the query. If the process has no such file, both names stay empty
                            // and no PROCESSFILE element is added to the ADMIN message later.
                            if (str_Event.ToUpper() == "APPROVALTASK_CANCELLED_FILECONVERSIONFAILED" || str_Event.ToUpper() == "APPROVALTASK_ANNOTATIONMETHODCHANGED")
                            {
                                // The file column comes back under FILESYSTEM/FILE, keyed by its
                                // FIELDNAME. When the file exists, its DISPLAYNAME and DESCRIPTION
                                // children must both be present, since Value is read from each
                                // without a null check. A missing one throws and ends in the catch
                                // block.
                                XPathNavigator FileNav = objWFNavigator.SelectSingleNode("WORKFLOWPROCESS/FILESYSTEM/FILE[FIELDNAME='PROCESSFILE']");
                                if (FileNav != null)
                                {
                                    // File names and descriptions are inserted into hand-built
                                    // XML, so special characters are handled first.
                                    strReviewFileName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(FileNav.SelectSingleNode("DISPLAYNAME").Value);
                                    strReviewFileDescription = ALSpecialCharHandling.TrimAndReplaceSpecialChars(FileNav.SelectSingleNode("DESCRIPTION").Value);
                                }
                            }
                            else if (str_Event.ToUpper() == "MF_APPROVALTASK_FILEAPPROVALCANCELLED"
                            || str_Event.ToUpper() == "MF_APPROVALTASK_ANNOTATIONMETHODCHANGED" || str_Event.ToUpper() == "MF_APPROVALTASK_CANCELLED_ALLFILECONVERSIONFAILED")
                            {
                                // This builder's content replaces the raw review rows and keeps
                                // the same WORKFLOWPROCESS_PROCESSREVIEWDETAILS wrapper name under
                                // WORKFLOWPROCESS. Example: two review rows produce a wrapper with
                                // two PROCESSREVIEWDETAILS children, each holding STATUS,
                                // ANNOTATIONMETHOD and a PROCESSFILE with NAME and DESCRIPTION.
                                strReviewDetailsXml = new StringBuilder(100);
                                strReviewDetailsXml.Append("<WORKFLOWPROCESS_PROCESSREVIEWDETAILS>");
                                // Each review row adds one PROCESSREVIEWDETAILS entry.
                                // strReviewFileName ends up holding only the last file's name,
                                // while the full list lives in strReviewDetailsXml.
                                foreach (XPathNavigator NNode in objWFNavigator.Select("WORKFLOWPROCESS/WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS"))
                                {
                                    // Every row must carry STATUS, ANNOTATIONMETHOD and a
                                    // FILEFORAPPROVAL file with DISPLAYNAME and DESCRIPTION. Each
                                    // is read through Value without a null check, so a missing one
                                    // throws and the method returns the error collection XML from
                                    // the catch block.
                                    strReviewFileName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(NNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']/DISPLAYNAME").Value);
                                    strReviewFileDescription = ALSpecialCharHandling.TrimAndReplaceSpecialChars(NNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']/DESCRIPTION").Value);
                                    // The row's STATUS and ANNOTATIONMETHOD text is copied beside
                                    // the file name and description, giving the template one flat
                                    // record per file.
                                    strReviewDetailsXml.Append(@"<PROCESSREVIEWDETAILS>
                                                                            <STATUS>" + NNode.SelectSingleNode("STATUS").Value + @"</STATUS> 
                                                                            <ANNOTATIONMETHOD>" + NNode.SelectSingleNode("ANNOTATIONMETHOD").Value + @"</ANNOTATIONMETHOD> 
                                                                            <PROCESSFILE>
                                                                                <NAME>" + strReviewFileName + @"</NAME>
                                                                                <DESCRIPTION>" + strReviewFileDescription + @"</DESCRIPTION>
                                                                            </PROCESSFILE>        
                                                                         </PROCESSREVIEWDETAILS>");
                                }
                                strReviewDetailsXml.Append("</WORKFLOWPROCESS_PROCESSREVIEWDETAILS>");
                                // The raw review rows are removed after being copied so they do
                                // not reach the message twice. The rebuilt block is appended to
                                // WORKFLOWPROCESS once the subject is built.
                                objTargetFileNavigator = objWFNavigator.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESS_PROCESSREVIEWDETAILS");
                                // The wrapper element is deleted as a whole, which also removes
                                // the FILESYSTEM elements inside its rows before the general sweep
                                // below. If the relationship element is absent, SelectSingleNode
                                // returns null and DeleteSelf throws into the catch block.
                                objTargetFileNavigator.DeleteSelf();
                            }
                            // Deleting a node leaves the iterator unusable, so the selection is
                            // run again after every DeleteSelf. The loop ends when no FILESYSTEM
                            // element is left anywhere in the tree, which keeps the file metadata
                            // out of the subject and message.
                            objUserListIterator = objWFNavigator.Select("descendant::FILESYSTEM");
                            while (objUserListIterator.MoveNext())
                            {
                                objTargetFileNavigator = objUserListIterator.Current;
                                objTargetFileNavigator.DeleteSelf();
                                // Example: with three FILESYSTEM elements, the loop deletes one
                                // per pass. The fourth selection is empty, so MoveNext returns
                                // false and the loop ends.
                                objUserListIterator = objWFNavigator.Select("descendant::FILESYSTEM");
                            }

                            // Built only when at least one completion GROUPID exists; otherwise
                            // this builder stays empty and is never passed on.
                            StringBuilder strGrpListNodesXML = new StringBuilder(100);
                            // Only completion groups are expanded into users. If no such group
                            // exists, strGroupList stays null and the completion users alone are
                            // used at 486.
                            objGroupIDNavigator = objWFNavigator.Select("WORKFLOWPROCESS/PROCESSCOMPLETION_GROUP/GROUP/GROUPID");
                            // Count gives the number of GROUPID nodes without consuming the
                            // iterator, so the foreach below still sees each of them.
                            if (objGroupIDNavigator.Count > 0)
                            {
                                strGrpListNodesXML.Append("<GROUPLIST>");
                                foreach (XPathNavigator groupNode in objGroupIDNavigator)
                                {
                                    // Example: two completion groups with ids 7 and 9 give
                                    // <GROUPLIST><GROUPID>7</GROUPID><GROUPID>9</GROUPID></GROUPLIST>.
                                    // The ids are inserted as their text values.
                                    strGrpListNodesXML.Append("<GROUPID>" + groupNode.Value + "</GROUPID>");
                                }
                                strGrpListNodesXML.Append(@"</GROUPLIST>");
                                objUserEng = new Engines.UGMEngine.UserEngine(this.UserID, this.Language, this.TenantName);
                                // strResult is overwritten by this call and is not checked, so the
                                // expansion is judged only by whether strGroupList ends up
                                // non-empty. The returned XML must have USERCOLLECTION/USER
                                // elements with USERID children for the merge and the completion
                                // sends to find anyone. If nothing is sent later, this value is
                                // what the method returns.
                                strResult = objUserEng.GetAllUsersFromGroupHierarchyByGroupID(strGrpListNodesXML.ToString(), true, ref strGroupList);
                            }
                            // An empty expansion result is treated like having no groups, and a
                            // missing completion-user node gives an empty USERCOLLECTION. Either
                            // way, later selections find no users instead of failing.
                            if (string.IsNullOrEmpty(strGroupList))
                            {
                                // Example: a completion node holding two USER elements becomes
                                // <USERCOLLECTION><USER>...</USER><USER>...</USER></USERCOLLECTION>.
                                // This is the same shape the group expansion yields, so the code
                                // after this point does not depend on which branch built the list.
                                objUserNavigator = objWFNavigator.SelectSingleNode("WORKFLOWPROCESS/PROCESSCOMPLETION_USER");
                                if (objUserNavigator != null)
                                {
                                    strGroupList = "<USERCOLLECTION>" + objUserNavigator.InnerXml + "</USERCOLLECTION>";
                                }
                                else
                                {
                                    strGroupList = "<USERCOLLECTION/>";
                                }

                                // Both branches load xmldoc and create objUserContractURLNavigator
                                // from it. After this if/else the merged list therefore always
                                // exists, and the initiator removal below can search it.
                                xmldoc = new XmlDocument();
                                xmldoc.LoadXml(strGroupList);
                                objUserContractURLNavigator = xmldoc.CreateNavigator();
                            }
                            else
                            {
                                // When group members are present, the expansion result is the base
                                // list, and completion users are merged into it below.
                                xmldoc = new XmlDocument();
                                xmldoc.LoadXml(strGroupList);
                                objUserContractURLNavigator = xmldoc.CreateNavigator();
                                // Completion users are merged into the group members. A user is
                                // skipped when a USER with the same USERID is already present, so
                                // nobody is listed twice.
                                objUserCollectionNode = xmldoc.SelectSingleNode("USERCOLLECTION");
                                // The merge works on USERID values. Example: group members 3 and 4
                                // plus completion users 4 and 6 give a collection of 3, 4 and 6,
                                // with user 4 kept as it came from the group result.
                                objUserNodesNavigator = objWFNavigator.Select("WORKFLOWPROCESS/PROCESSCOMPLETION_USER/USER/USERID");
                                foreach (XPathNavigator user in objUserNodesNavigator)
                                {
                                    XmlNode userCollectionNode = objUserCollectionNode.SelectSingleNode("USER[USERID/text()='" + user.Value + "']");
                                    if (userCollectionNode == null)
                                    {
                                        // The navigator is moved from USERID up to its USER
                                        // element so the whole user record is copied.
                                        user.MoveToParent();
                                        // Setting InnerXml parses the old content plus the new
                                        // USER and replaces the collection's children.
                                        // objUserContractURLNavigator was created over the same
                                        // XmlDocument, so its later USERCOLLECTION/USER selections
                                        // include the added users.
                                        objUserCollectionNode.InnerXml += user.OuterXml;
                                    }
                                }
                            }
                            // The task initiator is always removed from the completion recipients,
                            // so the initiator never gets the completion mail as a completion
                            // user.
                            objDelvInitiatorNode = objWFNavigator.SelectSingleNode("WORKFLOWPROCESS/TASKINITIATOR");
                            // The deliverable manager comes from the manager chain that the query
                            // always requests. It is read here only to decide whether to drop that
                            // manager from the completion list.
                            XPathNavigator newDelivManagerNode = objWFNavigator.SelectSingleNode("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                            if (objDelvInitiatorNode != null)
                            {
                                objTaskUserNode = objDelvInitiatorNode.SelectSingleNode("USER/USERID");
                                if (objTaskUserNode != null && !string.IsNullOrEmpty(objTaskUserNode.Value))
                                {
                                    // The initiator's id is kept in strUserId because the
                                    // deliverable-manager rule below depends on whether an
                                    // initiator id was found.
                                    strUserId = objTaskUserNode.Value;
                                    // The search runs on xmldoc, the document behind
                                    // objUserContractURLNavigator. Removing the node here
                                    // therefore takes the initiator out of every completion send
                                    // later in this call.
                                    objUserCollectionNode = xmldoc.SelectSingleNode("USERCOLLECTION/USER[USERID/text()='" + objTaskUserNode.Value + "']");
                                    if (objUserCollectionNode != null)
                                    {
                                        objUserCollectionNode.ParentNode.RemoveChild(objUserCollectionNode);
                                    }
                                }
                            }
                            if (newDelivManagerNode != null)
                            {
                                objTaskUserNode = newDelivManagerNode.SelectSingleNode("USER/USERID");
                                if (objTaskUserNode != null && !string.IsNullOrEmpty(objTaskUserNode.Value))
                                {
                                    // The deliverable manager is removed only when there is no
                                    // initiator id or when the manager is the initiator. Otherwise
                                    // a deliverable manager who is also a completion user stays in
                                    // the list.
                                    if (string.IsNullOrEmpty(strUserId) || (!string.IsNullOrEmpty(strUserId) && strUserId.Equals(objTaskUserNode.Value)))
                                    {
                                        // Example: with initiator 5 and deliverable manager 5, the
                                        // manager was already removed together with the initiator
                                        // and nothing more changes. With no initiator and manager
                                        // 8, user 8 is removed. With initiator 5 and manager 8,
                                        // user 8 stays in the completion list.
                                        objUserCollectionNode = xmldoc.SelectSingleNode("USERCOLLECTION/USER[USERID/text()='" + objTaskUserNode.Value + "']");
                                        if (objUserCollectionNode != null)
                                        {
                                            objUserCollectionNode.ParentNode.RemoveChild(objUserCollectionNode);
                                        }
                                    }
                                }
                            }
                            // These attributes give the template display names for each manager
                            // and the initiator. The navigator comes from this same XmlDocument,
                            // so the changes appear in the subject and message XML built later.
                            XmlNode objManagerNode = objWorkflowDocumnet.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                            // Each SetAttribute requires the manager element to contain a USER
                            // child. If it is missing, SelectSingleNode returns null and
                            // CreateNavigator throws into the catch block. The display text itself
                            // comes from GetUserName.
                            if (objManagerNode != null)
                            {
                                ((XmlElement)objManagerNode).SetAttribute("ProjectManager", GetUserName(objManagerNode.SelectSingleNode("USER").CreateNavigator()));
                            }
                            objManagerNode = null;
                            objManagerNode = objWorkflowDocumnet.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                            if (objManagerNode != null)
                            {
                                ((XmlElement)objManagerNode).SetAttribute("ActingProjectManager", GetUserName(objManagerNode.SelectSingleNode("USER").CreateNavigator()));
                            }
                            objManagerNode = null;
                            objManagerNode = objWorkflowDocumnet.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/TASKINITIATOR");
                            if (objManagerNode != null)
                            {
                                ((XmlElement)objManagerNode).SetAttribute("TaskInitiator", GetUserName(objManagerNode.SelectSingleNode("USER").CreateNavigator()));
                            }
                            objManagerNode = null;
                            objManagerNode = objWorkflowDocumnet.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                            if (objManagerNode != null)
                            {
                                ((XmlElement)objManagerNode).SetAttribute("DeliverableManager", GetUserName(objManagerNode.SelectSingleNode("USER").CreateNavigator()));
                            }

                            // The caller's extra XML is appended inside WORKFLOWPROCESS before the
                            // subject is built, so both the subject and every message carry it. It
                            // must be a well-formed fragment.
                            if (!string.IsNullOrEmpty(str_AdditionalXML))
                            {
                                // Reading and then setting InnerXml rebuilds the children of
                                // WORKFLOWPROCESS from text, with the extra fragment at the end.
                                // Only the first WORKFLOWPROCESS under the collection receives it.
                                // A fragment that does not parse throws into the catch block, and
                                // no notification is sent.
                                objWorkflowProcessNavigator = objWFNavigator.SelectSingleNode("WORKFLOWPROCESS");
                                objWorkflowProcessNavigator.InnerXml = objWorkflowProcessNavigator.InnerXml + str_AdditionalXML;
                            }

                            // The subject is fixed here, after the manager attributes and extra
                            // XML are in place but before the rebuilt review block is added. For
                            // the multi-file events the review list therefore appears in the
                            // messages but not in the subject.
                            strNotification = new StringBuilder();
                            // The subject carries the full workflow data. The XSLT chosen per role
                            // decides what is actually shown.
                            strNotification.AppendFormat("<SUBJECT>{0}</SUBJECT>", objWFNavigator.InnerXml);
                            // Every message then carries the file details, whatever its sender
                            // and sending option.
                            if (strReviewDetailsXml != null)
                            {
                                // XPathNavigator.AppendChild with a string parses it and adds the
                                // result as the last child of WORKFLOWPROCESS, after any extra XML
                                // supplied by the caller.
                                objWFNavigator.SelectSingleNode("WORKFLOWPROCESS").AppendChild(strReviewDetailsXml.ToString());
                            }
                            // This is a second pass over the same USER_ROLE settings, this time to
                            // send. Each USER_ROLE element produces at most one notification run.
                            objUserRoleIterator = objProcessSettingNavigator.Select("USER_ROLE");
                            // Second pass over the same USER_ROLE elements, now reading their
                            // attributes as well. Each entry picks its recipients, link mode and
                            // sender on its own, and each send it makes overwrites strResult.
                            while (objUserRoleIterator.MoveNext())
                            {
                                objUserRoleNavigator = objUserRoleIterator.Current;
                                // GetAttribute returns an empty string when an attribute is
                                // missing. An entry without SENDINGOPTION therefore matches
                                // neither INDIVIDUAL nor ALL and sends nothing, and a missing
                                // XSLTID or SENDER is passed on as empty.
                                strXsltID = objUserRoleNavigator.GetAttribute("XSLTID", "");
                                objUserRoleNavigator.GetAttribute("TYPE", "");
                                strSender = objUserRoleNavigator.GetAttribute("SENDER", "");
                                strSendingOption = objUserRoleNavigator.GetAttribute("SENDINGOPTION", "");
                                // The role list is split exactly as in the query pass, without
                                // trimming, so the names tested here match the relationship names
                                // requested there.
                                foreach (string userRole in objUserRoleNavigator.Value.Split(','))
                                {
                                    // Both iterators are cleared before each role. A role that
                                    // does not match, or whose completion list was already used,
                                    // therefore cannot leave behind an iterator from the role
                                    // before it. After the loop they hold the matched role's
                                    // nodes, or an empty or null iterator.
                                    objUserIterator = null;
                                    objGroupIterator = null;
                                    // For DISCUSSION and TRACKING sub-categories, only completion
                                    // users and groups can receive mail. Every other role in the
                                    // list is ignored.
                                    if (!string.IsNullOrEmpty(str_WorkflowSubCategory) &&
                                        (str_WorkflowSubCategory == "DISCUSSION" || str_WorkflowSubCategory == "TRACKING"))
                                    {
                                        // In these sub-categories every role other than the two
                                        // completion roles falls through the switch, so
                                        // objUserIterator stays null and that role is skipped.
                                        switch (userRole.ToUpper())
                                        {
                                            case "PROCESSCOMPLETION_GROUP":
                                            case "PROCESSCOMPLETION_USER":
                                                // The merged completion list is sent only once per
                                                // call, even when both completion roles appear in
                                                // one or more USER_ROLE entries. Later matches leave
                                                // the iterator null.
                                                if (!isProcessCompletionStampedToUser)
                                                {
                                                    // The list comes from xmldoc, which by now has the
                                                    // initiator, and in some cases the deliverable
                                                    // manager, removed.
                                                    objUserIterator = objUserContractURLNavigator.Select("USERCOLLECTION/USER");
                                                    isProcessCompletionStampedToUser = true;
                                                }
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        switch (userRole.ToUpper())
                                        {
                                            case "TASKINITIATOR":
                                                // The role text as written, in whatever case it
                                                // matched, is used as the element name. It is the
                                                // same text used as the RELATIONSHIP name in the
                                                // query, so both refer to the same result element.
                                                objUserIterator = objWFNavigator.Select("WORKFLOWPROCESS/" + userRole + "/USER");
                                                break;
                                            case "READERS":
                                                objUserIterator = objWFNavigator.Select("WORKFLOWPROCESS/" + userRole + "/USER");
                                                break;
                                            case "PROCESSREADER_GROUPS":
                                                // Reader groups are selected as GROUP elements, not
                                                // as users. Only the ALL sending option addresses
                                                // them, using their GROUPID.
                                                objGroupIterator = objWFNavigator.Select("WORKFLOWPROCESS/" + userRole + "/GROUP");
                                                break;
                                            case "DELIVERABLEMANAGER":
                                                // The manager roles read from the manager chain that
                                                // every query includes, so they need no relationship
                                                // from the first pass. ACTINGPROJECTMANAGER has no
                                                // case here and is used only for its name attribute.
                                                objUserIterator = objWFNavigator.Select("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER/USER");
                                                break;
                                            case "PROJECTMANAGER":
                                                objUserIterator = objWFNavigator.Select("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER/USER");
                                                break;
                                            // Outside DISCUSSION and TRACKING the completion roles
                                            // behave the same way: the first one matched takes the
                                            // merged list, and the flag blocks every later one.
                                            case "PROCESSCOMPLETION_GROUP":
                                                if (!isProcessCompletionStampedToUser)
                                                {
                                                    objUserIterator = objUserContractURLNavigator.Select("USERCOLLECTION/USER");
                                                    isProcessCompletionStampedToUser = true;
                                                }
                                                break;

                                            case "PROCESSCOMPLETION_USER":
                                                if (!isProcessCompletionStampedToUser)
                                                {
                                                    objUserIterator = objUserContractURLNavigator.Select("USERCOLLECTION/USER");
                                                    isProcessCompletionStampedToUser = true;
                                                }
                                                break;
                                        }
                                    }
                                    // The first role in the list that yields any user or group is
                                    // the only one used for this USER_ROLE entry. Roles after it
                                    // are not looked at.
                                    if ((objUserIterator != null && objUserIterator.Count > 0) || (objGroupIterator != null && objGroupIterator.Count > 0))
                                    {
                                        // Leaving the loop here keeps the matched role's
                                        // iterators. Without the break, later roles in the list
                                        // would reset them.
                                        break;
                                    }
                                }
                                // Count does not move the iterator, so the MoveNext loops below
                                // still start at the first node. With no users and no groups, the
                                // entry sends nothing and the next USER_ROLE is read.
                                if ((objUserIterator != null && objUserIterator.Count > 0) || (objGroupIterator != null && objGroupIterator.Count > 0))
                                {
                                    // INDIVIDUAL sends a separate mail to each user and walks only
                                    // the user iterator. A reader group alone yields no iterator
                                    // here.
                                    if (strSendingOption.ToUpper() == "INDIVIDUAL")
                                    {
                                        // MoveNext advances the same iterator that was counted
                                        // above, so each user gets one mail and the iterator is
                                        // exhausted afterwards.
                                        while (objUserIterator.MoveNext())
                                        {
                                            // A new channel per user means each mail has exactly
                                            // that user as its only TO recipient.
                                            objEmailChannel = new EmailChannel(PriorityType.High, false);
                                            objUserNode = objUserIterator.Current;
                                            // Each selected USER must contain a USERID, which is
                                            // read without a null check. A missing one throws into
                                            // the catch block and ends the whole call.
                                            strReceiverId = objUserNode.SelectSingleNode("USERID").Value;
                                            objEmailChannel.AddRecipient("TO", strReceiverId, false);

                                            // The link mode depends on the role list text, not on
                                            // the role that matched. Readers and completion
                                            // recipients get READONLY and managers get
                                            // MANAGE_READONLY. If the list contains both kinds,
                                            // READONLY wins.
                                            if (objUserRoleNavigator.Value.Contains("READERS") || objUserRoleNavigator.Value.Contains("PROCESSCOMPLETION_GROUP") || objUserRoleNavigator.Value.Contains("PROCESSCOMPLETION_USER"))
                                            {
                                                // The link is computed inside the loop but depends
                                                // only on the entry's list text, so every user of
                                                // the entry gets the same link. The Contains checks
                                                // are case-sensitive. If neither matches, strPageURL
                                                // keeps its value from an earlier send, or stays
                                                // empty on the first.
                                                strPageURL = GetEmailScreenURL("MarketingWorkBench", str_WorkflowProcessID, "READONLY", null);
                                            }
                                            else if (objUserRoleNavigator.Value.Contains("TASKINITIATOR") || objUserRoleNavigator.Value.Contains("DELIVERABLEMANAGER") || objUserRoleNavigator.Value.Contains("PROJECTMANAGER"))
                                            {
                                                strPageURL = GetEmailScreenURL("MarketingWorkBench", str_WorkflowProcessID, "MANAGE_READONLY", null);
                                            }

                                            // strSender is passed by reference and may be changed.
                                            // A resolved sender id takes precedence over the ADMIN
                                            // fallback, and if neither applies, nothing is sent
                                            // for that recipient.
                                            GetNotificationSender(ref strSender, objWFNavigator, out strNotificationSender, out strNotificationSenderId);

                                            // With a resolved sender id, the message is the
                                            // current workflow XML as it stands, including any
                                            // review block appended after the subject. The
                                            // single-file PROCESSFILE element is added only on the
                                            // ADMIN path. A fresh builder per recipient keeps one
                                            // message from running into the next.
                                            if (!string.IsNullOrEmpty(strNotificationSenderId))
                                            {
                                                strMessageNotification = new StringBuilder(100);
                                                strMessageNotification.AppendFormat("<MESSAGE>{0}</MESSAGE>", objWFNavigator.InnerXml);
                                                strResult = StampNotification(strNotificationSenderId, strXsltID, strNotification.ToString(),
                                                    strMessageNotification.ToString(), "TaskScreenURL", strPageURL, objEmailChannel, str_ProcessDefID);
                                            }
                                            else if (strSender.ToUpper() == "ADMIN")
                                            {
                                                // The tenant configuration is fetched again for
                                                // every recipient. If fetching it fails, that mail
                                                // is skipped and the error stays in strResult.
                                                strResult = InfrastructureEngineClass.GetTenantXml(TenantName, ref strTenantDocument);
                                                if (strResult == null)
                                                {
                                                    objAdminTenantDocumnet = new XPathDocument(new System.IO.StringReader(strTenantDocument));
                                                    objNavigator = objAdminTenantDocumnet.CreateNavigator();
                                                    objEmailsetting = objNavigator.SelectSingleNode("/CONFIGURATION/CHANNELSETTINGS/CHANNEL[@NAME='EMAIL']/MAILBOXUSER");
                                                    strMessageNotification = new StringBuilder(100);
                                                    // The single-file events nest the workflow content
                                                    // in a WORKFLOWPROCESS element with PROCESSFILE
                                                    // added at its end. Example: for a collection
                                                    // holding one WORKFLOWPROCESS, the template reads
                                                    // MESSAGE/WORKFLOWPROCESS/PROCESSFILE/NAME. The
                                                    // fallback message has the same WORKFLOWPROCESS
                                                    // under MESSAGE but no PROCESSFILE.
                                                    if (str_Event.ToUpper() == "APPROVALTASK_CANCELLED_FILECONVERSIONFAILED" || str_Event.ToUpper() == "APPROVALTASK_ANNOTATIONMETHODCHANGED")
                                                    {
                                                        // The single file's name and description are added
                                                        // only when the file was found at 434. Otherwise the
                                                        // plain workflow XML is sent.
                                                        if (!string.IsNullOrEmpty(strReviewFileName))
                                                        {
                                                            // Only the first WORKFLOWPROCESS under the
                                                            // collection is copied into this message.
                                                            strMessageNotification.Append(@"<MESSAGE>
                                                                                    <WORKFLOWPROCESS>" + objWFNavigator.SelectSingleNode("WORKFLOWPROCESS").InnerXml + @"
                                                                                        <PROCESSFILE>
                                                                                            <NAME>" + strReviewFileName + @"</NAME>
                                                                                            <DESCRIPTION>" + strReviewFileDescription + @"</DESCRIPTION>
                                                                                        </PROCESSFILE>
                                                                                    </WORKFLOWPROCESS>
                                                                                </MESSAGE>");
                                                        }
                                                        else
                                                        {
                                                            strMessageNotification.AppendFormat("<MESSAGE>{0}</MESSAGE>", objWFNavigator.InnerXml);
                                                        }
                                                    }
                                                    else if (str_Event.ToUpper() == "MF_APPROVALTASK_FILEAPPROVALCANCELLED"
                                                        || str_Event.ToUpper() == "MF_APPROVALTASK_ANNOTATIONMETHODCHANGED" || str_Event.ToUpper() == "MF_APPROVALTASK_CANCELLED_ALLFILECONVERSIONFAILED")
                                                    {
                                                        if (strReviewDetailsXml.Length > 0)
                                                        {
                                                            // The content copied here is the first
                                                            // WORKFLOWPROCESS, which already holds the rebuilt
                                                            // review block appended after the subject, so each
                                                            // file's details appear once in the message.
                                                            strMessageNotification.Append(@"<MESSAGE>
                                                                                    <WORKFLOWPROCESS>" + objWFNavigator.SelectSingleNode("WORKFLOWPROCESS").InnerXml + @"
                                                                                    </WORKFLOWPROCESS>
                                                                                </MESSAGE>");
                                                        }
                                                        else
                                                        {
                                                            strMessageNotification.AppendFormat("<MESSAGE>{0}</MESSAGE>", objWFNavigator.InnerXml);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Every other event gets the collection's inner XML
                                                        // wrapped in MESSAGE, the same form used when a
                                                        // sender id is resolved.
                                                        strMessageNotification.AppendFormat("<MESSAGE>{0}</MESSAGE>", objWFNavigator.InnerXml);
                                                    }
                                                    // This fixed sender id is used whenever the
                                                    // configured sender is ADMIN and no sender id was
                                                    // resolved.
                                                    strResult = StampNotification("102", strXsltID, strNotification.ToString(),
                                                        strMessageNotification.ToString(), "TaskScreenURL", strPageURL, objEmailChannel, str_ProcessDefID);
                                                }
                                            }
                                        }
                                    }
                                    else if (strSendingOption.ToUpper() == "ALL")
                                    {
                                        // ALL sends one mail with every user and group of the
                                        // matched role as TO recipients.
                                        strMessageNotification = new StringBuilder(100);
                                        // One channel collects every recipient of the entry, so
                                        // all of them share a single mail with the same subject,
                                        // message and link.
                                        objEmailChannel = new EmailChannel(PriorityType.High, false);
                                        if (objUserIterator != null && objUserIterator.Count == 1)
                                        {
                                            XPathNodeIterator objFirstUserIterator = objUserIterator.Clone();
                                            objFirstUserIterator.MoveNext();
                                            objUserNode = objFirstUserIterator.Current;
                                        }
                                        // The role is resolved again here with the same rules as
                                        // at 587.
                                        foreach (string userRole in objUserRoleNavigator.Value.Split(','))
                                        {
                                            // The iterators are not cleared in this second
                                            // resolution, so they start with the values found
                                            // above. When a completion role matched, the flag is
                                            // already set, so that case now leaves objUserIterator
                                            // as it was. The same iterator, not yet advanced, is
                                            // then sent.
                                            if (!string.IsNullOrEmpty(str_WorkflowSubCategory) &&
                                                (str_WorkflowSubCategory == "DISCUSSION" || str_WorkflowSubCategory == "TRACKING"))
                                            {
                                                switch (userRole.ToUpper())
                                                {
                                                    case "PROCESSCOMPLETION_GROUP":
                                                    case "PROCESSCOMPLETION_USER":
                                                        if (!isProcessCompletionStampedToUser)
                                                        {
                                                            objUserIterator = objUserContractURLNavigator.Select("USERCOLLECTION/USER");
                                                            isProcessCompletionStampedToUser = true;
                                                        }
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                switch (userRole.ToUpper())
                                                {
                                                    case "TASKINITIATOR":
                                                        objUserIterator = objWFNavigator.Select("WORKFLOWPROCESS/" + userRole + "/USER");
                                                        break;
                                                    case "READERS":
                                                        objUserIterator = objWFNavigator.Select("WORKFLOWPROCESS/" + userRole + "/USER");
                                                        break;
                                                    case "PROCESSREADER_GROUPS":
                                                        objGroupIterator = objWFNavigator.Select("WORKFLOWPROCESS/" + userRole + "/GROUP");
                                                        break;
                                                    case "DELIVERABLEMANAGER":
                                                        objUserIterator = objWFNavigator.Select("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER/USER");
                                                        break;
                                                    case "PROJECTMANAGER":
                                                        objUserIterator = objWFNavigator.Select("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER/USER");
                                                        break;
                                                    case "PROCESSCOMPLETION_GROUP":
                                                        if (!isProcessCompletionStampedToUser)
                                                        {
                                                            objUserIterator = objUserContractURLNavigator.Select("USERCOLLECTION/USER");
                                                            isProcessCompletionStampedToUser = true;
                                                        }
                                                        break;

                                                    case "PROCESSCOMPLETION_USER":
                                                        if (!isProcessCompletionStampedToUser)
                                                        {
                                                            objUserIterator = objUserContractURLNavigator.Select("USERCOLLECTION/USER");
                                                            isProcessCompletionStampedToUser = true;
                                                        }
                                                        break;
                                                }
                                            }

                                            if ((objUserIterator != null && objUserIterator.Count > 0) || (objGroupIterator != null && objGroupIterator.Count > 0))
                                            {
                                                break;
                                            }
                                        }

                                        // Users are added first, then groups. Either iterator may
                                        // be null when only the other kind was matched.
                                        if (objUserIterator != null)
                                        {
                                            while (objUserIterator.MoveNext())
                                            {
                                                objUserNode = objUserIterator.Current;
                                                strReceiverId = objUserNode.SelectSingleNode("USERID").Value;
                                                // As in the INDIVIDUAL branch, a USER without a
                                                // USERID throws into the catch block.
                                                objEmailChannel.AddRecipient("TO", strReceiverId, false);
                                            }
                                        }

                                        if (objGroupIterator != null)
                                        {
                                            while (objGroupIterator.MoveNext())
                                            {
                                                // The true flag marks the recipient id as a group
                                                // id. In the user calls it is false.
                                                objEmailChannel.AddRecipient("TO", objGroupIterator.Current.SelectSingleNode("GROUPID").Value, true);
                                            }
                                        }

                                        // Unlike the INDIVIDUAL branch, PROCESSREADER_GROUPS also
                                        // gives READONLY here. The checks are case-sensitive, as
                                        // they are there.
                                        if (objUserRoleNavigator.Value.Contains("READERS") || objUserRoleNavigator.Value.Contains("PROCESSREADER_GROUPS") || objUserRoleNavigator.Value.Contains("PROCESSCOMPLETION_GROUP") || objUserRoleNavigator.Value.Contains("PROCESSCOMPLETION_USER"))
                                        {
                                            strPageURL = GetEmailScreenURL("MarketingWorkBench", str_WorkflowProcessID, "READONLY", null);
                                        }
                                        else if (objUserRoleNavigator.Value.Contains("TASKINITIATOR") || objUserRoleNavigator.Value.Contains("DELIVERABLEMANAGER") || objUserRoleNavigator.Value.Contains("PROJECTMANAGER"))
                                        {
                                            strPageURL = GetEmailScreenURL("MarketingWorkBench", str_WorkflowProcessID, "MANAGE_READONLY", null);
                                        }

                                        // Sender resolution works the same way as at 667, but
                                        // happens once for the whole recipient list.
                                        GetNotificationSender(ref strSender, objWFNavigator, out strNotificationSender, out strNotificationSenderId);
                                        // Sender resolution runs once for the whole list. As in
                                        // the INDIVIDUAL branch, an empty sender id combined with
                                        // a sender other than ADMIN sends nothing for this entry.
                                        if (!string.IsNullOrEmpty(strNotificationSenderId))
                                        {
                                            strMessageNotification.AppendFormat("<MESSAGE>{0}</MESSAGE>", objWFNavigator.InnerXml);
                                            strResult = StampNotification(strNotificationSenderId, strXsltID, strNotification.ToString(),
                                                strMessageNotification.ToString(), "TaskScreenURL", strPageURL, objEmailChannel, str_ProcessDefID);
                                        }
                                        else if (strSender.ToUpper() == "ADMIN")
                                        {
                                            // Here the tenant configuration is fetched once per
                                            // entry rather than once per user, because there is a
                                            // single send.
                                            strResult = InfrastructureEngineClass.GetTenantXml(TenantName, ref strTenantDocument);
                                            if (strResult == null)
                                            {
                                                objAdminTenantDocumnet = new XPathDocument(new System.IO.StringReader(strTenantDocument));
                                                objNavigator = objAdminTenantDocumnet.CreateNavigator();
                                                objEmailsetting = objNavigator.SelectSingleNode("/CONFIGURATION/CHANNELSETTINGS/CHANNEL[@NAME='EMAIL']/MAILBOXUSER");

                                                strMessageNotification = new StringBuilder(100);
                                                // On this path every event, the file events
                                                // included, gets the plain collection XML as its
                                                // message. The PROCESSFILE wrapping used for single
                                                // users is not applied.
                                                strMessageNotification.AppendFormat("<MESSAGE>{0}</MESSAGE>", objWFNavigator.InnerXml);
                                                strResult = StampNotification("102", strXsltID, strNotification.ToString(),
                                                    strMessageNotification.ToString(), "TaskScreenURL", strPageURL, objEmailChannel, str_ProcessDefID);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The caller gets the result of the last call made. When sending succeeds this is
                // that call's return value, and failures of earlier recipients can be overwritten
                // by later ones.
                return strResult;
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown. They are logged and returned as the engine's error
                // collection XML, so callers must check the returned string.
                ALEngineErrorObj.AppendError("MWBENGINE_PROCESS_SENDNOTIFICATIONFAILED",
                    this.GetType().ToString(), "SendNotificationForProcess", ex, null);
                #region Exception Logging
                //Exception Logging
                strResult = ALEngineError.PrepareExceptionXML(ex);
                // The detailed exception XML goes to the tenant's error trace, while the value
                // returned to the caller is the engine's error collection XML instead.
                Welbeza.Diagnostic.ExceptionTracing.LogError(this.TenantName, strResult);
                strResult = ALEngineErrorObj.ErrorCollectionXML;
                #endregion
                return strResult;
            }
        }
        #endregion
    }
}
