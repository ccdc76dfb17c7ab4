/*
 * Builds notification and access checks for workflow instances by querying the object model and
 * reading the result as XML. NotifyOnError fetches a workflow process with its category, task
 * initiator and the managers of its parent deliverable and project in one hierarchical query. For
 * a task, it stamps each person's display name onto their node, picks one recipient and passes the
 * whole process XML to StampNotification as both subject and message. UpdateReassignRoles routes a
 * reassignment to a helper chosen by object kind, and isUserFromProjectCompleteAccessUserGroup
 * grants access by a direct user match or, failing that, by group membership.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text;
using Welbeza.Framework;
using System.Linq;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region Notify On Error

        /// <summary>
        /// Returns null or empty when the query succeeds, whether or not a notification is stamped;
        /// otherwise it returns the first non-empty result from GetHierarchialData or
        /// StampNotification. Nothing is sent unless the instance's workflow category is TASK.
        /// </summary>
        private string NotifyOnError(string InstanceID)
        {
            string retVal = null;
            OMInterface clsOMInterface = null;
            string strOutXMLFinal = null;
            XmlDocument objWorkflowProcessInfoXmlDoc = null;

            XmlNode WorkInfoXmlNode = null;
            XmlNode WorkflowProcessNode = null;
            string work_category = null;
            string strToUserID = null;
            XmlNode strToNameNode = null;
            EmailChannel email = null;
            string MBScreenURL = null;

            // The capacity of 100 is only a starting size; the builder grows to hold the full
            // search document below.
            StringBuilder sbWorkInfoSource = new StringBuilder(100);

            // Placeholders {0} to {3} fill the session attributes from the engine's tenant,
            // language, user and session, and {4} puts InstanceID into the single
            // WORKFLOWPROCESSID filter, so at most the one matching process is expected. The
            // nesting of the RELATIONSHIP blocks sets the XML paths read later: PROJECTMANAGER and
            // ACTINGPROJECTMANAGER sit under PROJECT_DELIVERABLE, which sits under
            // DELIVERABLE_TASK, while DELIVERABLEMANAGER and TASKINITIATOR sit one level and zero
            // levels below the task.
            sbWorkInfoSource.AppendFormat(@"<SEARCH><TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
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
                                                <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                                    <SELECTLIST>
		                                                <EXPRESSION>
			                                                <FIELDNAME>WORKFLOWINFORMATIONID</FIELDNAME>
			                                                <ALIAS>WORKFLOWINFORMATIONID</ALIAS>
		                                                </EXPRESSION>
                                                        <EXPRESSION>        
			                                                <FIELDNAME>WORKFLOWCATEGORY</FIELDNAME>
			                                                <ALIAS>WORKFLOWCATEGORY</ALIAS>
		                                                </EXPRESSION>
	                                                </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='TASKINITIATOR'>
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
                                                <RELATIONSHIP NAME='DELIVERABLE_TASK' HIERARCHY='BOTTOMUP'>
                                                    <SELECTLIST>
		                                                <EXPRESSION>
			                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                                </EXPRESSION>
                                                        <EXPRESSION>
			                                                <FIELDNAME>PROCESSNAME</FIELDNAME>
			                                                <ALIAS>PROCESSNAME</ALIAS>
		                                                </EXPRESSION>
	                                                </SELECTLIST>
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
                                            </TARGETENTITY>
                                        </SEARCH>", TenantName, Language, UserID, SessionID, InstanceID);

            // The object-model client is built from the same tenant, language and user that were
            // written into SESSIONINFO.
            clsOMInterface = new OMInterface(UserID, Language, TenantName);
            // The email channel is created before the query runs, so it exists even on paths where
            // no recipient is added and nothing is stamped.
            email = new EmailChannel(PriorityType.Normal, false);
            // On success the output XML comes back through the ref parameter and retVal is null or
            // empty; any other value is treated as an error and returned unchanged.
            retVal = clsOMInterface.GetHierarchialData(sbWorkInfoSource.ToString(), ref strOutXMLFinal);
            if ((string.IsNullOrEmpty(retVal)))
            {
                objWorkflowProcessInfoXmlDoc = new XmlDocument();
                // LoadXml throws if the returned text is not well-formed XML, and that exception
                // leaves this method.
                objWorkflowProcessInfoXmlDoc.LoadXml(strOutXMLFinal);

                // The paths here are relative to the document, so the result must have
                // WORKFLOWPROCESSCOLLECTION as its root element with the process directly beneath
                // it.
                WorkflowProcessNode = objWorkflowProcessInfoXmlDoc.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                // A process without a linked workflow information record skips every notification
                // step and the method returns the empty query result.
                WorkInfoXmlNode = WorkflowProcessNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION");
                if (WorkInfoXmlNode != null)
                {
                    // The comparison on the next line upper-cases the category, so values such as
                    // "task" or "Task" also count as a task.
                    work_category = WorkInfoXmlNode.SelectSingleNode("WORKFLOWCATEGORY").InnerText;
                    if (work_category.ToUpper() == "TASK")
                    {

                        // Each SetAttribute below writes a display name onto the relationship
                        // element itself. This has to happen before OuterXml is read further down,
                        // so the names travel inside the subject and message XML.
                        strToNameNode = WorkflowProcessNode.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                        if (strToNameNode != null)
                        {
                            ((XmlElement)strToNameNode).SetAttribute("ProjectManager", GetUserName(strToNameNode.SelectSingleNode("USER").CreateNavigator()));
                        }
                        // Clearing the variable before each lookup keeps a node found by one
                        // lookup from being reused when the next lookup finds nothing.
                        strToNameNode = null;
                        strToNameNode = WorkflowProcessNode.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                        if (strToNameNode != null)
                        {
                            ((XmlElement)strToNameNode).SetAttribute("ActingProjectManager", GetUserName(strToNameNode.SelectSingleNode("USER").CreateNavigator()));
                        }
                        strToNameNode = null;
                        // The deliverable manager sits directly under the task's parent
                        // deliverable, one level above the project's managers.
                        strToNameNode = WorkflowProcessNode.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                        if (strToNameNode != null)
                        {
                            ((XmlElement)strToNameNode).SetAttribute("DeliverableManager", GetUserName(strToNameNode.SelectSingleNode("USER").CreateNavigator()));
                            // The recipient is first set to the deliverable manager's USERID. It
                            // may be replaced by the task initiator on the lookup below.
                            strToUserID = strToNameNode.SelectSingleNode("USER/USERID").InnerText;
                        }
                        strToNameNode = null;

                        // This path has no parent steps because the task initiator relationship
                        // hangs directly off the process node.
                        strToNameNode = WorkflowProcessNode.SelectSingleNode("TASKINITIATOR");
                        if (strToNameNode != null)
                        {
                            ((XmlElement)strToNameNode).SetAttribute("TaskInitiator", GetUserName(strToNameNode.SelectSingleNode("USER").CreateNavigator()));
                            // Because this assignment runs last, the task initiator wins whenever
                            // both nodes exist. For example, with a deliverable manager and an
                            // initiator both present, only the initiator's USERID reaches
                            // AddRecipient. If neither node exists, strToUserID is still null when
                            // it is passed on.
                            strToUserID = strToNameNode.SelectSingleNode("USER/USERID").InnerText;
                        }

                        // The subject and the message both wrap the same process OuterXml,
                        // including the display-name attributes added above, in different root
                        // elements.
                        StringBuilder sbSource = new StringBuilder(100);
                        sbSource.AppendFormat("<SUBJECT>{0}</SUBJECT>", WorkflowProcessNode.OuterXml);

                        StringBuilder sbMessage = new StringBuilder(100);
                        sbMessage.AppendFormat("<MESSAGE>{0}</MESSAGE>", WorkflowProcessNode.OuterXml);

                        // Only one TO recipient is added, so the managers who were given name
                        // attributes but not chosen receive nothing.
                        email.AddRecipient("TO", strToUserID, false);

                        // The link points at the MarketingWorkBench screen for this same instance,
                        // in the MANAGE_READONLY mode.
                        MBScreenURL = GetEmailScreenURL("MarketingWorkBench", InstanceID, "MANAGE_READONLY", null);

                        // The result of stamping replaces the empty query result, so any value
                        // StampNotification returns becomes this method's return value.
                        retVal = StampNotification("102", "5056", sbSource.ToString(), sbMessage.ToString(), "TaskScreenURL", MBScreenURL, email, "0");

                    }
                }
            }
            // If the category is anything other than TASK, this still holds the value from
            // GetHierarchialData.
            return retVal;
        }

        #endregion Notify On Error

        #region Reassign Roles
        /// <summary>
        /// Reassign Roles for Tasks, Briefs and Projects/Deliverables.
        /// </summary>
        public string UpdateReassignRoles(string str_ObjectSourceXML, string str_RoleType, string str_ReplaceFor, string str_OldUserID)
        {
            // Stays null when str_ReplaceFor matches none of the four cases, so callers get null,
            // not an exception, for an unknown kind.
            string retVal = null;
            try
            {

                // The match ignores case, so "project" and "Project" both reach the project
                // helper. A null str_ReplaceFor makes ToUpper throw, and the catch below passes
                // that exception on.
                switch (str_ReplaceFor.ToUpper())
                {
                    // Each branch hands over the source XML, role type and old user ID unchanged,
                    // and returns whatever string its helper returns.
                    case "PROJECT":
                        retVal = ReassignRolesForProject(str_ObjectSourceXML, str_RoleType, str_OldUserID);
                        break;
                    case "DELIVERABLE":
                        retVal = ReassignRolesForDeliverable(str_ObjectSourceXML, str_RoleType, str_OldUserID);
                        break;
                    case "BRIEF":
                        retVal = ReassignRolesForBriefsPM(str_ObjectSourceXML, str_RoleType, str_OldUserID);
                        break;
                    case "TASK":
                        retVal = ReassignRolesForTasks(str_ObjectSourceXML, str_RoleType, str_OldUserID);
                        break;
                }

                // Only one helper runs per call, because every case ends with break.
                return retVal;
            }
            catch (Exception ex)
            {
                // Exceptions are caught and thrown again, so callers see any failure from the
                // helpers or from the switch.
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Returns true if the user is listed directly among the process's complete-access users or
        /// belongs to a listed complete-access group. It returns false when neither check matches
        /// and throws if str_Process is not valid XML.
        /// </summary>
        public bool isUserFromProjectCompleteAccessUserGroup(string str_UserID, string str_Process)
        {
            string strUserGroupXML = null;  //holds the user and group info  
            XPathNavigator xnAccessUserNavigator = null;    //navigator for ProjectCompleteAccessUser
            XPathNavigator xnAccessGroupNavigator = null;   //navigator for ProjectCompleteAccessGroup
            XPathNavigator xnProcessNavigator = null;       //navigator for process
            XPathDocument xpdProcessXmlDoc = null;          //process xml

            try
            {
                // The process XML is parsed from the string into a read-only XPathDocument, and
                // all lookups below use a navigator over it.
                xpdProcessXmlDoc = new XPathDocument(new StringReader(str_Process));
                xnProcessNavigator = xpdProcessXmlDoc.CreateNavigator();
                // Only the first PROCESSCOMPLETEACCESS_USER element in document order is searched,
                // at any depth; later ones with the same name are not checked.
                xnAccessUserNavigator = xnProcessNavigator.SelectSingleNode("descendant::PROCESSCOMPLETEACCESS_USER");

                //If one of the project complete access user is the same as the current user
                if (xnAccessUserNavigator != null)
                {
                    // Every USER/USERID child of that element is compared, and the first match
                    // ends the method at once.
                    foreach (XPathNavigator xnUserIDNavigator in xnAccessUserNavigator.Select("USER/USERID"))
                    {
                        // The comparison is ordinal and so case-sensitive: "abc" does not match
                        // "ABC". A null user ID is compared as an empty string, so it matches only
                        // a USERID element with no text.
                        if (string.Equals(xnUserIDNavigator.Value, str_UserID ?? string.Empty, StringComparison.Ordinal))
                        {
                            return true;
                        }
                    }
                }

                //Otherwise check each one of the project complete access group
                xnAccessGroupNavigator = xnProcessNavigator.SelectSingleNode("descendant::PROCESSCOMPLETEACCESS_GROUP");
                // The group hierarchy is fetched only when a group element exists, which avoids
                // the call for processes that grant access by user alone.
                if (xnAccessGroupNavigator != null)
                {
                    // The returned string is placed between the brackets of an XPath predicate on
                    // GROUP, so it must be a valid predicate expression. If it is null or empty,
                    // the group check is skipped and the method returns false. A malformed
                    // predicate makes Select throw, and that exception goes to the catch.
                    getGroupHierarchyForUser(str_UserID, false, out strUserGroupXML);

                    //Getting only the groups from the xml- strUserGroupXML            
                    if (!string.IsNullOrEmpty(strUserGroupXML) && xnAccessGroupNavigator.Select("GROUP[" + strUserGroupXML + "]").Count > 0)
                    {
                        return true;
                    }
                }
                // This point is reached when no user ID matched and either no group element exists
                // or no GROUP satisfied the predicate.
                return false;
            }
            catch (Exception ex)
            {
                // Parse errors and XPath errors are thrown again to the caller, not turned into a
                // false result.
                throw ex;
            }
        }

    }
}
