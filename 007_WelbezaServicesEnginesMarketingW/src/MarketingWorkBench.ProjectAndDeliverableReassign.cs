/*
 * Reassigns a user's project-manager or acting-project-manager roles on projects, and
 * deliverable-manager roles on deliverables, from an XML collection of objects that each carry a
 * new user ID and a status. New or draft items are handled here: the code builds UPDATEDATA
 * relation operations for them and a summary XML. Active or on-hold items are gathered into a
 * comma-separated ID list and passed to ReassignRolesForActiveProjects or
 * ReassignRolesForActiveDeliverables, which hand back hour-commit operations and event XML through
 * out parameters. Both sets of operations run in one transactional OMInterface.Execute call, and
 * notification events are stamped only when nothing before them returned a non-empty result. For
 * deliverables, GetUpdateXMLForTrackingTask adds contributor swaps on tracking tasks, and
 * ToXPathStringLiteral quotes the old user ID for its XPath predicate.
 */
#region using

using System;
using System.Security;
using System.Text;
using System.Xml.XPath;
using System.IO;

using Welbeza.Framework;
using Welbeza.Services.Engines.InfrastructureEngine;

#endregion using

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {

        #region ReassignRolesForProject

        /// <summary>
        /// Expects str_ObjectSourceXML shaped as OBJECTCOLLECTION/OBJECT, and str_RoleType as PM,
        /// APM or BOTH in any case. Returns null or empty when every step succeeds. Otherwise it
        /// returns the first non-empty value from the active-project step or from Execute, and in
        /// all other cases the value of the last event stamp.
        /// </summary>
        private string ReassignRolesForProject(string str_ObjectSourceXML, string str_RoleType, string str_OldUserID)
        {
            string str_Result = null;
            XPathDocument xpth_Document = null;
            XPathNodeIterator xpth_NodeItr = null;
            string str_NewUserID = null;
            string str_PMOldID = null;
            string str_APMOldID = null;
            string str_ProcessStatus = null;
            string str_ProjectID = null;
            string str_ProcessDefinitionID = null;

            string str_EventRaisedAPMID = null;
            string str_EventRaisedPMID = null;

            string str_CommitList = null;
            string str_CommitPMAPMHours = null;
            string str_ProjectEvent = null;
            string str_NewUserUpdate = null;

            string str_Input = null;
            // Role markers appended after PM_APM_User in each PROJECT summary. They record which
            // role was reassigned, while PM_APM_User holds the current holder of the other role
            // (or the PM itself in the BOTH branches).
            string str_APMSplit = "<PM_APM>APM</PM_APM>";
            string str_PMSplit = "<PM_APM>PM</PM_APM>";

            // ActiveProjectList collects IDs of active or on-hold projects. RoleReassignRequired
            // collects OPERATION elements for new or draft projects. SummaryProjectInputXML
            // collects PROJECT elements that later become the event payload.
            StringBuilder strbdr_ActiveProjectList = null;
            StringBuilder strbdr_RoleReassignRequired = null;
            StringBuilder strbdr_SummaryProjectInputXML = null;

            OMInterface objOMInterface = null;

            strbdr_RoleReassignRequired = new StringBuilder(100);
            strbdr_ActiveProjectList = new StringBuilder(50);
            strbdr_SummaryProjectInputXML = new StringBuilder(100);

            // The parsed document is kept and passed to ReassignRolesForActiveProjects, so active
            // projects are read from the same source XML. A null string makes StringReader throw,
            // and malformed XML throws while parsing.
            xpth_Document = new XPathDocument(new StringReader(str_ObjectSourceXML));
            xpth_NodeItr = xpth_Document.CreateNavigator().Select("OBJECTCOLLECTION/OBJECT");

            foreach (XPathNavigator xpthNavi_Node in xpth_NodeItr)
            {
                // Every OBJECT must contain NEWUSERID, because a missing element makes
                // SelectSingleNode return null and reading Value throws.
                str_NewUserID = xpthNavi_Node.SelectSingleNode("NEWUSERID").Value;
                // The old-holder IDs are reset for each object so that a CURRENTPM or CURRENTAPM
                // read for the previous project cannot carry over into this one.
                str_PMOldID = null;
                str_APMOldID = null;

                // An object with an empty new user ID or the value "0" is skipped completely. It
                // gets no operation, no summary and no active-list entry.
                if ((!string.IsNullOrEmpty(str_NewUserID)) && (str_NewUserID != "0"))
                {
                    // OBJECTID, PROCESSDEFINITIONID and OBJECTSTATUS are required once a usable
                    // new user is present, for the same null-navigator reason as NEWUSERID.
                    str_ProjectID = xpthNavi_Node.SelectSingleNode("OBJECTID").Value;
                    str_ProcessDefinitionID = xpthNavi_Node.SelectSingleNode("PROCESSDEFINITIONID").Value;
                    str_ProcessStatus = xpthNavi_Node.SelectSingleNode("OBJECTSTATUS").Value;

                    // Status matching ignores case through ToUpper. A status other than NEW,
                    // DRAFT, ACTIVE or ONHOLD leaves the object unused.
                    if (!string.IsNullOrEmpty(str_ProcessStatus))
                    {
                        //For New and Draft Project
                        if ((str_ProcessStatus.ToUpper() == "NEW") || (str_ProcessStatus.ToUpper() == "DRAFT"))
                        {
                            // The PROJECT element is left open here and closed at the end of this
                            // block, so the role-specific PM_APM_User and PM_APM children land
                            // inside it.
                            strbdr_SummaryProjectInputXML.AppendFormat(
                                                                    @"<PROJECT>
                                                                    <PROJECTID>{0}</PROJECTID>
                                                                    <NEWUSERID>{1}</NEWUSERID>
                                                                    <PROCESSDEFINITIONID>{2}</PROCESSDEFINITIONID>
                                                                    <OLDUSERID>{3}</OLDUSERID>
                                                                    <ROLETYP>{4}</ROLETYP>",
                                                                    SecurityElement.Escape(str_ProjectID), SecurityElement.Escape(str_NewUserID), SecurityElement.Escape(str_ProcessDefinitionID), SecurityElement.Escape(str_OldUserID), SecurityElement.Escape(str_RoleType)
                                                                 );

                            // An empty or unrecognised role type matches no branch. The project
                            // then gets only its base summary fields and no OPERATION.
                            if ((!string.IsNullOrEmpty(str_RoleType)) && (str_RoleType.ToUpper() == "PM"))
                            {
                                // CURRENTAPM is optional. When it is absent str_APMOldID stays
                                // null, SecurityElement.Escape(null) returns null, and
                                // AppendFormat writes an empty PM_APM_User.
                                if (xpthNavi_Node.SelectSingleNode("CURRENTAPM") != null)
                                {
                                    str_APMOldID = xpthNavi_Node.SelectSingleNode("CURRENTAPM").Value;
                                }

                                // Builds one operation on the workflow process whose ID is the
                                // project ID. The operation removes the old user from the
                                // PROJECTMANAGER relation and associates the new user.
                                strbdr_RoleReassignRequired.AppendFormat(
                                                                        @"<OPERATION>
		                                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                    <METHOD>UPDATEDATA</METHOD>
		                                                                    <PARAM Name='INPUTXML'>
                                                                                <WORKFLOWPROCESS>
	                                                                            <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                <PROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</PROJECTMANAGER>
	                                                                            <PROJECTMANAGER TYPE='RELATION'>{2}</PROJECTMANAGER>
                                                                            </WORKFLOWPROCESS>
                                                                        </PARAM>
	                                                                    </OPERATION>",
                                                                             SecurityElement.Escape(str_ProjectID), SecurityElement.Escape(str_OldUserID), SecurityElement.Escape(str_NewUserID)
                                                                        );

                                //Update APM ID
                                strbdr_SummaryProjectInputXML.AppendFormat(
                                                                             "<PM_APM_User>{0}</PM_APM_User>", SecurityElement.Escape(str_APMOldID)
                                                                          );
                                // Marks this summary entry as a PM reassignment; the PM_APM_User
                                // written just before holds the current APM.
                                strbdr_SummaryProjectInputXML.Append(str_PMSplit);
                            }
                            else if ((!string.IsNullOrEmpty(str_RoleType)) && (str_RoleType.ToUpper() == "APM"))
                            {
                                // CURRENTPM is optional here in the same way CURRENTAPM is in the
                                // PM branch.
                                if (xpthNavi_Node.SelectSingleNode("CURRENTPM") != null)
                                {
                                    str_PMOldID = xpthNavi_Node.SelectSingleNode("CURRENTPM").Value;
                                }

                                // Same disassociate-then-associate pattern as the PM branch, but
                                // applied to the ACTINGPROJECTMANAGER relation.
                                strbdr_RoleReassignRequired.AppendFormat(
                                                                        @"<OPERATION>
		                                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                    <METHOD>UPDATEDATA</METHOD>
		                                                                    <PARAM Name='INPUTXML'>
                                                                                <WORKFLOWPROCESS>
	                                                                            <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                <ACTINGPROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</ACTINGPROJECTMANAGER>
	                                                                            <ACTINGPROJECTMANAGER TYPE='RELATION'>{2}</ACTINGPROJECTMANAGER>
                                                                            </WORKFLOWPROCESS>
                                                                        </PARAM>
	                                                                    </OPERATION>",
                                                                       SecurityElement.Escape(str_ProjectID), SecurityElement.Escape(str_OldUserID), SecurityElement.Escape(str_NewUserID)
                                                                        );

                                //Update PM ID
                                strbdr_SummaryProjectInputXML.AppendFormat(
                                                                             "<PM_APM_User>{0}</PM_APM_User>", SecurityElement.Escape(str_PMOldID)
                                                                          );
                                // Marks this summary entry as an APM reassignment; the PM_APM_User
                                // written just before holds the current PM.
                                strbdr_SummaryProjectInputXML.Append(str_APMSplit);
                            }
                            else if ((!string.IsNullOrEmpty(str_RoleType)) && (str_RoleType.ToUpper() == "BOTH"))
                            {
                                // BOTH reads both current holders and swaps only the roles the old
                                // user actually holds.
                                if (xpthNavi_Node.SelectSingleNode("CURRENTPM") != null)
                                {
                                    str_PMOldID = xpthNavi_Node.SelectSingleNode("CURRENTPM").Value;
                                }

                                if (xpthNavi_Node.SelectSingleNode("CURRENTAPM") != null)
                                {
                                    str_APMOldID = xpthNavi_Node.SelectSingleNode("CURRENTAPM").Value;
                                }

                                // Uses exact string equality. With old user 42, CURRENTPM 42 and
                                // CURRENTAPM 42, both relations are swapped in one operation. With
                                // CURRENTPM 42 and CURRENTAPM 17, only the PM is swapped. If
                                // neither matches, or both elements are missing (nulls are not
                                // equal to 42), no operation is added.
                                if ((str_PMOldID == str_OldUserID) && (str_APMOldID == str_OldUserID))
                                {
                                    strbdr_RoleReassignRequired.AppendFormat(
                                                                        @"<OPERATION>
		                                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                    <METHOD>UPDATEDATA</METHOD>
		                                                                    <PARAM Name='INPUTXML'>
                                                                                <WORKFLOWPROCESS>
	                                                                                <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                    <PROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</PROJECTMANAGER>
	                                                                                <PROJECTMANAGER TYPE='RELATION'>{2}</PROJECTMANAGER>
                                                                                    <ACTINGPROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</ACTINGPROJECTMANAGER>
	                                                                                <ACTINGPROJECTMANAGER TYPE='RELATION'>{2}</ACTINGPROJECTMANAGER>
                                                                                </WORKFLOWPROCESS>
                                                                            </PARAM>
	                                                                        </OPERATION>",
                                                                                SecurityElement.Escape(str_ProjectID), SecurityElement.Escape(str_OldUserID), SecurityElement.Escape(str_NewUserID)
                                                                            );

                                    //Update PM ID
                                    strbdr_SummaryProjectInputXML.AppendFormat(
                                                                                 "<PM_APM_User>{0}</PM_APM_User>", SecurityElement.Escape(str_PMOldID)
                                                                              );
                                    // Even when both roles are swapped, the summary records the PM
                                    // marker together with the PM holder.
                                    strbdr_SummaryProjectInputXML.Append(str_PMSplit);
                                }
                                else if ((str_PMOldID == str_OldUserID) && (str_APMOldID != str_OldUserID))
                                {
                                    strbdr_RoleReassignRequired.AppendFormat(
                                                                        @"<OPERATION>
		                                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                    <METHOD>UPDATEDATA</METHOD>
		                                                                    <PARAM Name='INPUTXML'>
                                                                                <WORKFLOWPROCESS>
	                                                                                <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                    <PROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</PROJECTMANAGER>
	                                                                                <PROJECTMANAGER TYPE='RELATION'>{2}</PROJECTMANAGER>
                                                                                </WORKFLOWPROCESS>
                                                                            </PARAM>
	                                                                        </OPERATION>",
                                                                             SecurityElement.Escape(str_ProjectID), SecurityElement.Escape(str_OldUserID), SecurityElement.Escape(str_NewUserID)
                                                                            );

                                    //Update PM ID
                                    strbdr_SummaryProjectInputXML.AppendFormat(
                                                                               "<PM_APM_User>{0}</PM_APM_User>", SecurityElement.Escape(str_PMOldID)
                                                                              );
                                    strbdr_SummaryProjectInputXML.Append(str_PMSplit);
                                }
                                else if ((str_PMOldID != str_OldUserID) && (str_APMOldID == str_OldUserID))
                                {
                                    strbdr_RoleReassignRequired.AppendFormat(
                                                                        @"<OPERATION>
		                                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                    <METHOD>UPDATEDATA</METHOD>
		                                                                    <PARAM Name='INPUTXML'>
                                                                                <WORKFLOWPROCESS>
	                                                                                <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                    <ACTINGPROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</ACTINGPROJECTMANAGER>
	                                                                                <ACTINGPROJECTMANAGER TYPE='RELATION'>{2}</ACTINGPROJECTMANAGER>
                                                                                </WORKFLOWPROCESS>
                                                                            </PARAM>
	                                                                        </OPERATION>",
                                                                             SecurityElement.Escape(str_ProjectID), SecurityElement.Escape(str_OldUserID), SecurityElement.Escape(str_NewUserID)
                                                                          );

                                    //Update APM ID
                                    strbdr_SummaryProjectInputXML.AppendFormat(
                                                                               "<PM_APM_User>{0}</PM_APM_User>", SecurityElement.Escape(str_APMOldID)
                                                                              );
                                    strbdr_SummaryProjectInputXML.Append(str_APMSplit);
                                }

                            }

                            // Closes every new or draft PROJECT element, including projects for
                            // which no role branch produced an operation.
                            strbdr_SummaryProjectInputXML.Append("</PROJECT>");

                            // New and draft projects are fully handled above, so the active-status
                            // check below is skipped for them.
                            continue;
                        }
                    }

                    if (!string.IsNullOrEmpty(str_ProcessStatus))
                    {
                        // For Active and OnHold Project
                        if ((str_ProcessStatus.ToUpper() == "ACTIVE") || (str_ProcessStatus.ToUpper() == "ONHOLD"))
                        {
                            // Each ID is followed by a comma, so the list looks like "11,12,"
                            // until it is trimmed after the loop.
                            strbdr_ActiveProjectList.Append(str_ProjectID);
                            strbdr_ActiveProjectList.Append(",");
                        }
                    }
                }
            }

            if (strbdr_ActiveProjectList.Length > 0)
            {
                str_CommitList = strbdr_ActiveProjectList.ToString();
                // Drops the trailing comma, turning "11,12," into "11,12". Length is known to be
                // at least one character here because of the check above.
                str_CommitList = str_CommitList.Remove(str_CommitList.Length - 1, 1);
                // Delegates active and on-hold projects. str_CommitPMAPMHours and str_ProjectEvent
                // come back as out values and stay null when this call is not made.
                str_Result = ReassignRolesForActiveProjects(xpth_Document, str_CommitList, str_RoleType, str_OldUserID, out str_CommitPMAPMHours, out str_ProjectEvent);
            }

            // A non-empty result from the active step stops the method before any operation is
            // executed or any event is raised.
            if (string.IsNullOrEmpty(str_Result))
            {

                // Chooses the transaction body. Rules: new or draft operations followed by active
                // hour commits; operations alone; or hour commits alone. When neither exists,
                // str_Input stays null and Execute is not called.
                if ((strbdr_RoleReassignRequired.Length > 0) && (!string.IsNullOrEmpty(str_CommitPMAPMHours)))
                {
                    str_Input = "<INPUTXML><TRANSACTION>True</TRANSACTION>" + strbdr_RoleReassignRequired.ToString() + str_CommitPMAPMHours + "</INPUTXML>";
                }
                else if ((strbdr_RoleReassignRequired.Length > 0) && (string.IsNullOrEmpty(str_CommitPMAPMHours)))
                {
                    str_Input = "<INPUTXML><TRANSACTION>True</TRANSACTION>" + strbdr_RoleReassignRequired.ToString() + "</INPUTXML>";
                }
                else if (!string.IsNullOrEmpty(str_CommitPMAPMHours))
                {
                    str_Input = "<INPUTXML><TRANSACTION>True</TRANSACTION>" + str_CommitPMAPMHours + "</INPUTXML>";
                }

                if (!string.IsNullOrEmpty(str_Input))
                {
                    // The OMInterface is created with the engine's current user, language and
                    // tenant, so the updates run under that context.
                    objOMInterface = new OMInterface(base.UserID, base.Language, base.TenantName);
                    // str_Input is passed by reference, and the same variable is later passed by
                    // reference to both StampEvent calls.
                    str_Result = objOMInterface.Execute(ref str_Input);
                }

                if (string.IsNullOrEmpty(str_Result))
                {
                    // Events are raised when there is summary or event XML, even if there was
                    // nothing to execute, for example when the only active project returned events
                    // but no hour commits.
                    if ((strbdr_SummaryProjectInputXML.Length > 0) ||
                            (!string.IsNullOrEmpty(str_ProjectEvent)))
                    {

                        if (!string.IsNullOrEmpty(str_ProjectEvent))
                        {
                            // Active-project event XML is appended after the new or draft PROJECT
                            // elements, so one PROJECTCOLLECTION carries both.
                            strbdr_SummaryProjectInputXML.Append(str_ProjectEvent);
                        }

                        str_NewUserUpdate = "<PROJECTCOLLECTION>" + strbdr_SummaryProjectInputXML.ToString() + "</PROJECTCOLLECTION>";

                        EventMessageEngine objEventMessageEngine = null;

                        // This Event will handle the PMAPM and ProjectRole Notifications
                        str_EventRaisedPMID = @"<EVENT TYPE='REASSIGNROLESNOTIFICATIONS'>
                                        <ACTION>NOTIFICATIONSFORPROJECT</ACTION>
                                    </EVENT>";

                        // The event engine also receives the session ID, which OMInterface above
                        // does not take.
                        objEventMessageEngine = new EventMessageEngine(base.SessionID,
                                                        base.UserID,
                                                        base.Language,
                                                        base.TenantName);

                        // First stamp, carrying action NOTIFICATIONSFORPROJECT under the name
                        // STAMPNOTIFICATIONFORPMAPM, with the combined project collection as
                        // payload.
                        str_Result = objEventMessageEngine.StampEvent("MarketingWorkBench", "STAMPNOTIFICATIONFORPMAPM",
                                                    str_EventRaisedPMID, str_NewUserUpdate, ref str_Input);

                        // Second event, carrying action UPDATETOPICINITIATORANDSENDNOTIFICATION,
                        // uses the same PROJECTCOLLECTION payload as the first.
                        str_EventRaisedAPMID = @"<EVENT TYPE='REASSIGNROLESNOTIFICATIONS'>
                                        <ACTION>UPDATETOPICINITIATORANDSENDNOTIFICATION</ACTION>
                                    </EVENT>";

                        objEventMessageEngine = new EventMessageEngine(base.SessionID,
                                                        base.UserID,
                                                        base.Language,
                                                        base.TenantName);

                        // This call's return value replaces the one from the first stamp, and it
                        // is what the method returns.
                        str_Result = objEventMessageEngine.StampEvent("MarketingWorkBench", "UPDATETOPICINITIATORANDSENDNOTIFICATION",
                                                    str_EventRaisedAPMID, str_NewUserUpdate, ref str_Input);
                    }
                }
            }

            return str_Result;
        }

        #endregion ReassignRolesForProject

        #region ReassignRolesForDeliverable

        /// <summary>
        /// Same flow as ReassignRolesForProject, applied to deliverables. For new or draft
        /// deliverables the DELIVERABLEMANAGER relation is swapped and tracking-task contributors
        /// are updated. str_RoleType is used only when active deliverables are delegated. Returns
        /// null or empty on success, otherwise the first non-empty downstream value, or the event
        /// stamp's value.
        /// </summary>
        private string ReassignRolesForDeliverable(string str_ObjectSourceXML, string str_RoleType, string str_OldUserID)
        {
            string str_Result = null;
            XPathDocument xpth_Document = null;
            XPathNodeIterator xpth_NodeItr = null;
            string str_NewUserID = null;

            string str_ProcessStatus = null;
            string str_DeliverableID = null;
            string str_ProcessDefinitionID = null;
            string str_APMOldID = null;
            string str_PMOldID = null;

            string str_CommitList = null;
            string str_CommitPMAPMHours = null;
            string str_DeliverableEvent = null;
            string str_DeliverableUserUpdate = null;

            string str_EventRaisedPMID = null;
            string str_Input = null;

            // ActiveDeliverableList holds comma-separated active or on-hold IDs.
            // PMAPMDeliverableInputXML holds the OPERATION elements. SummaryDeliverableInputXML
            // holds DELIVERABLE elements used as the notification payload.
            StringBuilder strbdr_ActiveDeliverableList = null;
            StringBuilder strbdr_PMAPMDeliverableInputXML = null;
            StringBuilder strbdr_SummaryDeliverableInputXML = null;

            OMInterface objOMInterface = null;

            strbdr_PMAPMDeliverableInputXML = new StringBuilder(100);
            strbdr_ActiveDeliverableList = new StringBuilder(50);
            strbdr_SummaryDeliverableInputXML = new StringBuilder(100);

            // The parsed document is reused by ReassignRolesForActiveDeliverables; null input or
            // malformed XML throws here.
            xpth_Document = new XPathDocument(new StringReader(str_ObjectSourceXML));
            xpth_NodeItr = xpth_Document.CreateNavigator().Select("OBJECTCOLLECTION/OBJECT");

            foreach (XPathNavigator xpthNavi_Node in xpth_NodeItr)
            {

                // NEWUSERID must exist on each OBJECT. The PM and APM holders are reset so that
                // values from the previous deliverable are not reused.
                str_NewUserID = xpthNavi_Node.SelectSingleNode("NEWUSERID").Value;
                str_PMOldID = null;
                str_APMOldID = null;

                // A new user ID that is empty or "0" skips the deliverable entirely.
                if ((!string.IsNullOrEmpty(str_NewUserID)) && (str_NewUserID != "0"))
                {
                    // OBJECTID, PROCESSDEFINITIONID and OBJECTSTATUS must exist once a usable new
                    // user is present; a missing one throws on Value.
                    str_DeliverableID = xpthNavi_Node.SelectSingleNode("OBJECTID").Value;
                    str_ProcessDefinitionID = xpthNavi_Node.SelectSingleNode("PROCESSDEFINITIONID").Value;
                    str_ProcessStatus = xpthNavi_Node.SelectSingleNode("OBJECTSTATUS").Value;

                    if (!string.IsNullOrEmpty(str_ProcessStatus))
                    {
                        if ((str_ProcessStatus.ToUpper() == "NEW") || (str_ProcessStatus.ToUpper() == "DRAFT"))
                        {
                            // Both current holders are read regardless of role type, and each is
                            // optional. A missing one stays null and is written as an empty PMID
                            // or APMID.
                            if (xpthNavi_Node.SelectSingleNode("CURRENTPM") != null)
                            {
                                str_PMOldID = xpthNavi_Node.SelectSingleNode("CURRENTPM").Value;
                            }
                            if (xpthNavi_Node.SelectSingleNode("CURRENTAPM") != null)
                            {
                                str_APMOldID = xpthNavi_Node.SelectSingleNode("CURRENTAPM").Value;
                            }

                            // Unlike the project summary, each DELIVERABLE element is complete and
                            // closed in a single append.
                            strbdr_SummaryDeliverableInputXML.AppendFormat(
                                                                    @"<DELIVERABLE>
                                                                    <DELIVERABLEID>{0}</DELIVERABLEID>
                                                                    <NEWUSERID>{1}</NEWUSERID>
                                                                    <OLDUSERID>{2}</OLDUSERID>
                                                                    <PMID>{3}</PMID>
                                                                    <APMID>{4}</APMID>
                                                                    <PROCESSDEFINITIONID>{5}</PROCESSDEFINITIONID>
                                                                </DELIVERABLE>",
                                                                    SecurityElement.Escape(str_DeliverableID), SecurityElement.Escape(str_NewUserID), SecurityElement.Escape(str_OldUserID), SecurityElement.Escape(str_PMOldID), SecurityElement.Escape(str_APMOldID), SecurityElement.Escape(str_ProcessDefinitionID)
                                                                   );

                            // The OPERATION is left open after the DELIVERABLEMANAGER swap so that
                            // tracking-task XML can be nested inside the same WORKFLOWPROCESS
                            // before it is closed below.
                            strbdr_PMAPMDeliverableInputXML.AppendFormat(
                                                                    @"<OPERATION>
		                                                            <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                            <METHOD>UPDATEDATA</METHOD>
		                                                            <PARAM Name='INPUTXML'>
                                                                        <WORKFLOWPROCESS>
	                                                                        <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                            <DELIVERABLEMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</DELIVERABLEMANAGER>
                                                                            <DELIVERABLEMANAGER TYPE='RELATION'>{2}</DELIVERABLEMANAGER>",
                                                                            SecurityElement.Escape(str_DeliverableID), SecurityElement.Escape(str_OldUserID), SecurityElement.Escape(str_NewUserID)
                                                                        );

                            // Condition to get Update string for Tracking Task
                            string str_GetUpdateForTask = GetUpdateXMLForTrackingTask(str_DeliverableID, str_OldUserID, str_NewUserID);

                            // A null or empty return means no tracking task listed the old user as
                            // a contributor, or the search did not succeed. In that case only the
                            // manager swap is sent.
                            if (!string.IsNullOrEmpty(str_GetUpdateForTask))
                            {
                                strbdr_PMAPMDeliverableInputXML.Append(str_GetUpdateForTask);
                            }

                            // Closes the WORKFLOWPROCESS, PARAM and OPERATION opened above. This
                            // must follow any tracking-task XML to keep the nesting valid.
                            strbdr_PMAPMDeliverableInputXML.Append(@"</WORKFLOWPROCESS>
                                                                    </PARAM>
	                                                                </OPERATION>");

                            // New and draft deliverables are fully handled above and never enter
                            // the active list.
                            continue;
                        }
                    }

                    if (!string.IsNullOrEmpty(str_ProcessStatus))
                    {
                        if ((str_ProcessStatus.ToUpper() == "ACTIVE") || (str_ProcessStatus.ToUpper() == "ONHOLD"))
                        {
                            // Builds "21,22," style text; the trailing comma is removed after the
                            // loop.
                            strbdr_ActiveDeliverableList.Append(str_DeliverableID);
                            strbdr_ActiveDeliverableList.Append(",");
                        }
                    }
                }
            }

            if (strbdr_ActiveDeliverableList.Length > 0)
            {
                str_CommitList = strbdr_ActiveDeliverableList.ToString();
                // Strips the final comma, turning "21,22," into "21,22", before handing the list
                // on.
                str_CommitList = str_CommitList.Remove(str_CommitList.Length - 1, 1);
                // The out values stay null when there are no active or on-hold deliverables.
                str_Result = ReassignRolesForActiveDeliverables(xpth_Document, str_CommitList, str_RoleType, str_OldUserID, out str_CommitPMAPMHours, out str_DeliverableEvent);
            }

            // A non-empty result from the active step skips execution and notification.
            if (string.IsNullOrEmpty(str_Result))
            {
                // Same body choice as for projects: operations plus hour commits, operations only,
                // or hour commits only. str_Input stays null when there is neither.
                if ((strbdr_PMAPMDeliverableInputXML.Length > 0) && (!string.IsNullOrEmpty(str_CommitPMAPMHours)))
                {
                    str_Input = "<INPUTXML><TRANSACTION>True</TRANSACTION>" + strbdr_PMAPMDeliverableInputXML.ToString() + str_CommitPMAPMHours + "</INPUTXML>";
                }
                else if ((strbdr_PMAPMDeliverableInputXML.Length > 0) && (string.IsNullOrEmpty(str_CommitPMAPMHours)))
                {
                    str_Input = "<INPUTXML><TRANSACTION>True</TRANSACTION>" + strbdr_PMAPMDeliverableInputXML.ToString() + "</INPUTXML>";
                }
                else if (!string.IsNullOrEmpty(str_CommitPMAPMHours))
                {
                    str_Input = "<INPUTXML><TRANSACTION>True</TRANSACTION>" + str_CommitPMAPMHours + "</INPUTXML>";
                }

                if (!string.IsNullOrEmpty(str_Input))
                {
                    objOMInterface = new OMInterface(base.UserID, base.Language, base.TenantName);
                    // Runs all deliverable operations as one transaction under the engine's user,
                    // language and tenant.
                    str_Result = objOMInterface.Execute(ref str_Input);
                }

                if (string.IsNullOrEmpty(str_Result))
                {

                    // Notification is raised when there are DELIVERABLE summaries or
                    // active-deliverable event XML, even if nothing was executed.
                    if ((strbdr_SummaryDeliverableInputXML.Length > 0) ||
                            (!string.IsNullOrEmpty(str_DeliverableEvent)))
                    {
                        if (!string.IsNullOrEmpty(str_DeliverableEvent))
                        {
                            // Active-deliverable events are appended after the new or draft
                            // DELIVERABLE elements inside one collection.
                            strbdr_SummaryDeliverableInputXML.Append(str_DeliverableEvent);
                        }

                        str_DeliverableUserUpdate = "<DELIVERABLECOLLECTION>" + strbdr_SummaryDeliverableInputXML.ToString() + "</DELIVERABLECOLLECTION>";

                        EventMessageEngine objEventMessageEngine = null;

                        str_EventRaisedPMID = @"<EVENT TYPE='REASSIGNROLESNOTIFICATIONS'>
                                            <ACTION>NOTIFICATIONSFORDELIVERABLE</ACTION>
                                        </EVENT>";

                        objEventMessageEngine = new EventMessageEngine(base.SessionID,
                                                        base.UserID,
                                                        base.Language,
                                                        base.TenantName);

                        // Only one stamp is made for deliverables, with action
                        // NOTIFICATIONSFORDELIVERABLE, and its return value becomes the method's
                        // result.
                        str_Result = objEventMessageEngine.StampEvent("MarketingWorkBench", "STAMPNOTIFICATIONFORPMAPM",
                                                    str_EventRaisedPMID, str_DeliverableUserUpdate, ref str_Input);
                    }
                }
            }

            return str_Result;
        }

        #endregion ReassignRolesForDeliverable

        #region GetUpdateXMLForTrackingTask

        /// <summary>
        /// 1) Method to Get the Tracking Tasks for the respective Deliverables.
        /// 2) Method to check whether the tracking tast have the old User ID as the contributors
        /// 3) Method to create the xml for the tracking task and change the Oldids to New ID
        /// 4) return the resultant XMl for the task
        /// </summary>
        /// <param name="str_DeliverableID">DeliverableID for which the task has to be got</param>
        /// <param name="str_OldUserID">The User who has to be removed</param>
        /// <param name="str_NewUserID">The User to be added</param>
        private string GetUpdateXMLForTrackingTask(string str_DeliverableID, string str_OldUserID, string str_NewUserID)
        {
            // strBldr_SearchCriteria holds the hierarchical search request. strBldr_InputToEngine
            // accumulates one modified WORKFLOWPROCESS element per task that needs a contributor
            // change.
            StringBuilder strBldr_SearchCriteria = null;
            StringBuilder strBldr_InputToEngine = null;
            string str_OutputXML = null;
            string strOutput = null;

            XPathDocument xpathdocSource = null;
            XPathNavigator xpathnavSource = null;
            XPathNavigator xpathnavActivity = null;
            XPathNavigator itrrXpathnav = null;
            XPathNavigator itrrXXpathnav = null;
            XPathNodeIterator xPathItrTask = null;
            string str_ActvityID = null;
            string str_PrimaryUserID = null;
            OMInterface objOMInterface = null;

            strBldr_SearchCriteria = new StringBuilder(100);
            strBldr_InputToEngine = new StringBuilder(250);

            // The search asks for the deliverable's workflow process by ID and follows
            // DELIVERABLE_TASK to tasks whose subcategory is TRACKING. It then follows
            // PROCESS_ACTIVITY to activities that are neither start nor end activities, selecting
            // each activity's contributor and primary-contributor user IDs.
            objOMInterface = new OMInterface(base.UserID, base.Language, base.TenantName);

            // To Get Tracking Tasks relation to the serching deliverable
            strBldr_SearchCriteria.AppendFormat(@"<SEARCH>
	                                        <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
	                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <TARGETENTITY>
		                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                        <FILTERLIST>
			                                        <FILTER>
				                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                        <FILTERID>1</FILTERID>
				                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>
		                                        <SELECTLIST>
			                                        <EXPRESSION>
				                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                        <ALIAS>DELID</ALIAS>
			                                        </EXPRESSION>
		                                        </SELECTLIST>
		                                        <RELATIONSHIP NAME='DELIVERABLE_TASK'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                        <ALIAS>TASKID</ALIAS>
				                                        </EXPRESSION>
			                                        </SELECTLIST>												
                                                        <FILTERLIST>
					                                        <FILTER>
						                                        <FILTERID>1</FILTERID>
						                                        <EXPRESSION>WORKFLOWSUBCATEGORY</EXPRESSION>
						                                        <OPERATOR>IN</OPERATOR>
						                                        <EXPRESSIONVALUE>('TRACKING')</EXPRESSIONVALUE>
						                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                <RELATIONSHIPNAME>WORKFLOWPROCESS_WORKFLOWINFORMATION</RELATIONSHIPNAME>
					                                        </FILTER>											
				                                        </FILTERLIST>                                                        
                                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                            <FILTERLIST>
	                                                            <FILTER>
		                                                            <FILTERID>1</FILTERID>
		                                                            <EXPRESSION>STARTACTIVITY</EXPRESSION>
		                                                            <OPERATOR>EQUALTO</OPERATOR>
		                                                            <EXPRESSIONVALUE>FALSE</EXPRESSIONVALUE>
		                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                            </FILTER>
	                                                            <FILTER>
		                                                            <FILTERID>2</FILTERID>
		                                                            <EXPRESSION>ENDACTIVITY</EXPRESSION>
		                                                            <OPERATOR>EQUALTO</OPERATOR>
		                                                            <EXPRESSIONVALUE>FALSE</EXPRESSIONVALUE>
		                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                            </FILTER>	                                                               
                                                            </FILTERLIST>
                                                            <SELECTLIST>
	                                                            <EXPRESSION>
		                                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
		                                                            <ALIAS>ACTIVITYID</ALIAS>
	                                                            </EXPRESSION>
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'>
																<SELECTLIST>
                                                                    <EXPRESSION>
						                                                <FIELDNAME>USERID</FIELDNAME>
						                                                <ALIAS>USERID</ALIAS>
                                                                    </EXPRESSION>
																</SELECTLIST>
															</RELATIONSHIP>
                                                            <RELATIONSHIP NAME='ACTIVITY_PRIMARYCONTRIBUTOR'>
																<SELECTLIST>
                                                                    <EXPRESSION>
						                                                <FIELDNAME>USERID</FIELDNAME>
						                                                <ALIAS>USERID</ALIAS>
                                                                    </EXPRESSION>
																</SELECTLIST>
															</RELATIONSHIP>                                                                
                                                        </RELATIONSHIP>	                                            
		                                        </RELATIONSHIP>
	                                        </TARGETENTITY>
                                        </SEARCH>",
                                         base.SessionID, base.UserID, base.TenantName, base.Language, SecurityElement.Escape(str_DeliverableID), SecurityElement.Escape(str_OldUserID));

            // Only a null return counts as success. Any other value skips parsing, and
            // str_OutputXML is returned as the call left it.
            strOutput = objOMInterface.GetHierarchialData(strBldr_SearchCriteria.ToString(), ref str_OutputXML);

            if (strOutput == null)
            {
                xpathdocSource = new XPathDocument(new StringReader(str_OutputXML));
                xpathnavSource = xpathdocSource.CreateNavigator();
                // Cleared after parsing because str_OutputXML becomes the method's return value.
                // It stays null unless at least one task produces an update.
                str_OutputXML = null;

                // Each selected node is one tracking task under the deliverable, as shaped by the
                // RELATIONSHIP nesting in the search request.
                xPathItrTask = xpathnavSource.Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS");
                if (xPathItrTask.Count > 0)
                {
                    while (xPathItrTask.MoveNext())
                    {
                        itrrXpathnav = xPathItrTask.Current;
                        // Picks the first non-start, non-end activity of the task whose
                        // contributors include the old user. Tasks without such an activity are
                        // skipped, and only one activity per task is changed.
                        itrrXXpathnav = itrrXpathnav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_CONTRIBUTOR/USER/USERID=" + ToXPathStringLiteral(str_OldUserID) + "]");
                        if (itrrXXpathnav != null)
                        {
                            // When the activity has no primary contributor, the old user is used
                            // as the primary to disassociate, so the DISASSOCIATE element is never
                            // left empty.
                            xpathnavActivity = itrrXXpathnav.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR/USER/USERID");
                            if (xpathnavActivity != null)
                            {
                                str_PrimaryUserID = xpathnavActivity.Value;
                            }
                            else
                            {
                                str_PrimaryUserID = str_OldUserID;
                            }

                            // TASKID comes from the alias set in the search's DELIVERABLE_TASK
                            // select list and must be present, or Value throws.
                            strBldr_InputToEngine.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
																	<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>", SecurityElement.Escape(itrrXpathnav.SelectSingleNode("TASKID").Value));

                            str_ActvityID = itrrXXpathnav.SelectSingleNode("ACTIVITYID").Value;

                            // Swaps both relations on the activity. Example: old 42, new 77,
                            // primary 15 gives: remove 42 as contributor and add 77; remove 15 as
                            // primary contributor and add 77.
                            strBldr_InputToEngine.AppendFormat(@"<PROCESS_ACTIVITY TYPE='RELATION'>
																	    <ACTIVITY MODIFIED='TRUE'>
																	    <ACTIVITYID>{0}</ACTIVITYID>    																					 
 																	    <ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</ACTIVITY_CONTRIBUTOR>
																	    <ACTIVITY_CONTRIBUTOR TYPE='RELATION'>{2}</ACTIVITY_CONTRIBUTOR>
                                                                        <ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>{3}</ACTIVITY_PRIMARYCONTRIBUTOR>
																	    <ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>{2}</ACTIVITY_PRIMARYCONTRIBUTOR>
																    </ACTIVITY>
														        </PROCESS_ACTIVITY>",
                            SecurityElement.Escape(str_ActvityID), SecurityElement.Escape(str_OldUserID), SecurityElement.Escape(str_NewUserID), SecurityElement.Escape(str_PrimaryUserID));

                            strBldr_InputToEngine.Append("</WORKFLOWPROCESS>");
                        }
                    }
                    if (strBldr_InputToEngine.Length > 0)
                    {
                        // Wrapped as a DELIVERABLE_TASK relation because the caller nests this
                        // text inside the deliverable's WORKFLOWPROCESS element.
                        str_OutputXML = "<DELIVERABLE_TASK TYPE='RELATION'>" + strBldr_InputToEngine.ToString() + "</DELIVERABLE_TASK>";
                    }
                }
            }

            return str_OutputXML;
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape character, so the delimiter is chosen to avoid
        /// the quotes in the value. Examples: abc becomes 'abc'; O'Neil becomes "O'Neil"; a'b"c
        /// becomes concat('a',"'",'b"c').
        /// </summary>
        private static string ToXPathStringLiteral(string str_Value)
        {
            if (str_Value == null)
            {
                // A null value becomes an empty literal, so the predicate compares USERID with an
                // empty string.
                return "''";
            }
            if (!str_Value.Contains("'"))
            {
                return "'" + str_Value + "'";
            }
            if (!str_Value.Contains("\""))
            {
                return "\"" + str_Value + "\"";
            }
            // Splits the value at each apostrophe and emits the apostrophe as a double-quoted
            // piece. All remaining pieces are single-quoted, so they can safely contain double
            // quotes.
            return "concat('" + str_Value.Replace("'", "',\"'\",'") + "')";
        }

        #endregion GetUpdateXMLForTrackingTask

    }
}
