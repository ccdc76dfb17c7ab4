/*
 * Builds batched UPDATEDATA operation XML that moves relations from an old user to a new user on
 * active projects and deliverables. The relations are project manager, acting project manager,
 * deliverable manager, task initiator and tracking-activity contributor. Each method first asks a
 * helper for the active items and their reassignment details; if the helper returns a non-empty
 * string, that string is returned as is and nothing is built. Otherwise each item in the details
 * XML is matched to an OBJECT in the caller's source document, which supplies its new user and
 * process definition. The operations and a parallel summary XML build up in string builders, which
 * are copied to the out parameters after every matched item.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Xml.Linq;
using Welbeza.Services;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.DAMEngine;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
	public partial class MarketingWorkBench : ALBaseEngine
	{
		/// <summary>
		/// Returns whatever string GetActiveProejctsForReassignRoles returns. The generated
		/// operations come back through str_UpdateXMLForActive, and one PROJECT summary per matched
		/// project comes back through str_AdditionalInfoXML. str_ProjectIDs goes to that helper
		/// unchanged. str_RoleType picks which manager relations are swapped (PM, APM or BOTH) and
		/// is compared without regard to case.
		/// </summary>
		private string ReassignRolesForActiveProjects(XPathDocument xp_ObjectSourceXML, string str_ProjectIDs, string str_RoleType, string str_OldUserID, out string str_UpdateXMLForActive, out string str_AdditionalInfoXML)
		{
			string str_UpdateXML = null;
			string str_ReassignInfoXML = null;
			string str_ProjectID = null;
			string str_PMID = null;
			string str_APMID = null;
			string str_DeliverableID = null;
			string str_DeliverableMgrID = null;
			string str_WorkflowCategory = null;
			string str_NewUserID = null;
			string str_PMAPM = null;
			string str_ActivityID = null;
			string str_ProcessDefinitionID = null;
			string str_PrimaryContributorID = null;
			bool blnIsCompleteAccessUserGroupAssociated = false;
			// Set again for each deliverable that has tasks. It becomes true only when the old
			// user is not the other manager checked for the current mode, not the deliverable
			// manager, and not in the project's complete-access user group.
			bool blnRemoveKeys = false;
			StringBuilder sbUpdateXML = null;
			StringBuilder sbTemp = null;
			StringBuilder sbAdditionalInfo = null;
			XPathDocument xpReassignInfo = null;
			XPathNodeIterator xpIterXMLChildNodes = null;
			XPathNodeIterator xpDeliverableTaskIter = null;
			XPathNodeIterator xpDeliverableIter = null;
			XPathNavigator xpDeliverableTaskNavigator = null;
			XPathNavigator xpDeliverableNavigator = null;
			XPathNavigator xpTemp = null;
			XPathNavigator xpActivityNavigator = null;
			try
			{
				str_AdditionalInfoXML = null;
				str_UpdateXMLForActive = null;
				// Both builders live for the whole call, so every matched project's operation and
				// summary are appended one after another.
				sbUpdateXML = new StringBuilder(500);
				sbTemp = new StringBuilder(100);
				sbAdditionalInfo = new StringBuilder(100);
				// A non-empty result means the helper gave its own answer. The condition below
				// then skips all building, and this text is returned with both out parameters
				// still null.
				str_UpdateXML = GetActiveProejctsForReassignRoles(str_ProjectIDs, str_OldUserID, out str_ReassignInfoXML);
				// Building also needs the reassignment details. When str_ReassignInfoXML is null
				// or empty, the method returns str_UpdateXML with nothing appended.
				if (string.IsNullOrEmpty(str_UpdateXML) && !string.IsNullOrEmpty(str_ReassignInfoXML))
				{
					xpReassignInfo = new XPathDocument(new StringReader(str_ReassignInfoXML));
					// Each WORKFLOWPROCESS child here is one active project, with its deliverables
					// under PROJECT_DELIVERABLE and their tasks under DELIVERABLE_TASK.
					xpIterXMLChildNodes = xpReassignInfo.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
					foreach (XPathNavigator xpChildNavigator in xpIterXMLChildNodes)
					{
						// Emptied at the top of each project, so sbTemp only ever holds the
						// current project's deliverable updates and none from the previous
						// project.
						sbTemp.Remove(0, sbTemp.Length);
						str_ProjectID = xpChildNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value;
						// The project ID is inserted unquoted into the predicate. A project with
						// no matching OBJECT is skipped entirely: it adds no operation, adds no
						// summary and leaves the out parameters as they were.
						XPathNavigator xpProjectNavigator = xp_ObjectSourceXML.CreateNavigator().SelectSingleNode("OBJECTCOLLECTION/OBJECT[OBJECTID=" + str_ProjectID + "]");
						if (xpProjectNavigator != null)
						{
							// PROCESSDEFINITIONID and NEWUSERID are read without null checks, so
							// every matching OBJECT must carry both. If one is missing, Value is
							// called on null and a NullReferenceException leaves the method.
							str_ProcessDefinitionID = xpProjectNavigator.SelectSingleNode("PROCESSDEFINITIONID").Value;
							str_NewUserID = xpProjectNavigator.SelectSingleNode("NEWUSERID").Value;
							// CURRENTPM and CURRENTAPM are optional. When a node is absent,
							// str_PMID or str_APMID stays null for this project.
							str_PMID = null;
							str_APMID = null;
							if (xpProjectNavigator.SelectSingleNode("CURRENTPM") != null)
							{
								str_PMID = xpProjectNavigator.SelectSingleNode("CURRENTPM").Value;
							}
							if (xpProjectNavigator.SelectSingleNode("CURRENTAPM") != null)
							{
								str_APMID = xpProjectNavigator.SelectSingleNode("CURRENTAPM").Value;
							}
							// The PROJECT element is left open here. A PM_APM child may follow
							// from the role branch, and the element is closed only after the
							// deliverable work.
							sbAdditionalInfo.AppendFormat(@"<PROJECT>
                                                                    <PROJECTID>{0}</PROJECTID>
                                                                    <NEWUSERID>{1}</NEWUSERID>
                                                                    <PROCESSDEFINITIONID>{2}</PROCESSDEFINITIONID>", str_ProjectID, str_NewUserID, str_ProcessDefinitionID);
							// Plain PM mode swaps the PROJECTMANAGER relation without looking at
							// CURRENTPM, so the operation is written even when CURRENTPM names
							// someone else.
							if (!string.IsNullOrEmpty(str_RoleType) && str_RoleType.ToUpper() == "PM")
							{
								sbUpdateXML.AppendFormat(@"<OPERATION>
		                                                                <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                <METHOD>UPDATEDATA</METHOD>
		                                                                <PARAM Name='INPUTXML'>
                                                                            <WORKFLOWPROCESS>
	                                                                            <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                <PROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</PROJECTMANAGER>
	                                                                            <PROJECTMANAGER TYPE='RELATION'>{2}</PROJECTMANAGER>", str_ProjectID, str_OldUserID, str_NewUserID);
								str_PMAPM = "PM";
								// The summary's PM_APM records which relation was swapped and is
								// appended inside the still-open PROJECT element.
								sbAdditionalInfo.Append("<PM_APM>PM</PM_APM>");
							}
							else if (!string.IsNullOrEmpty(str_RoleType) && str_RoleType.ToUpper() == "APM")
							{
								sbUpdateXML.AppendFormat(@"<OPERATION>
		                                                                <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                <METHOD>UPDATEDATA</METHOD>
		                                                                <PARAM Name='INPUTXML'>
                                                                            <WORKFLOWPROCESS>
	                                                                            <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                <ACTINGPROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</ACTINGPROJECTMANAGER>
	                                                                            <ACTINGPROJECTMANAGER TYPE='RELATION'>{2}</ACTINGPROJECTMANAGER>", str_ProjectID, str_OldUserID, str_NewUserID);
								str_PMAPM = "APM";
								sbAdditionalInfo.Append("<PM_APM>APM</PM_APM>");
							}
							else if (!string.IsNullOrEmpty(str_RoleType) && str_RoleType.ToUpper() == "BOTH")
							{
								// BOTH mode compares CURRENTPM and CURRENTAPM with the old user
								// and swaps only the relations the old user holds. The neither
								// case below keeps this PM value, so its deliverable checks follow
								// the PM rule.
								str_PMAPM = "PM";
								// Example: CURRENTPM and CURRENTAPM both equal the old user. Both
								// relations are swapped in one operation and str_PMAPM becomes
								// BOTH, while the summary still records PM.
								if (str_PMID == str_OldUserID && str_APMID == str_OldUserID)
								{
									sbUpdateXML.AppendFormat(@"<OPERATION>
		                                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                    <METHOD>UPDATEDATA</METHOD>
		                                                                    <PARAM Name='INPUTXML'>
                                                                                <WORKFLOWPROCESS>
	                                                                                <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                    <PROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</PROJECTMANAGER>
	                                                                                <PROJECTMANAGER TYPE='RELATION'>{2}</PROJECTMANAGER>
                                                                                    <ACTINGPROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</ACTINGPROJECTMANAGER>
	                                                                                <ACTINGPROJECTMANAGER TYPE='RELATION'>{2}</ACTINGPROJECTMANAGER>", str_ProjectID, str_OldUserID, str_NewUserID);
									str_PMAPM = "BOTH";
									sbAdditionalInfo.Append("<PM_APM>PM</PM_APM>");
								}
								else if (str_PMID == str_OldUserID && str_APMID != str_OldUserID)
								{
									sbUpdateXML.AppendFormat(@"<OPERATION>
		                                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                    <METHOD>UPDATEDATA</METHOD>
		                                                                    <PARAM Name='INPUTXML'>
                                                                                <WORKFLOWPROCESS>
	                                                                                <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                    <PROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</PROJECTMANAGER>
	                                                                                <PROJECTMANAGER TYPE='RELATION'>{2}</PROJECTMANAGER>", str_ProjectID, str_OldUserID, str_NewUserID);
									str_PMAPM = "PM";
									sbAdditionalInfo.Append("<PM_APM>PM</PM_APM>");
								}
								else if (str_PMID != str_OldUserID && str_APMID == str_OldUserID)
								{
									sbUpdateXML.AppendFormat(@"<OPERATION>
		                                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                    <METHOD>UPDATEDATA</METHOD>
		                                                                    <PARAM Name='INPUTXML'>
                                                                                <WORKFLOWPROCESS>
	                                                                                <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                    <ACTINGPROJECTMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</ACTINGPROJECTMANAGER>
	                                                                                <ACTINGPROJECTMANAGER TYPE='RELATION'>{2}</ACTINGPROJECTMANAGER>", str_ProjectID, str_OldUserID, str_NewUserID);
									str_PMAPM = "APM";
									sbAdditionalInfo.Append("<PM_APM>APM</PM_APM>");
								}
								else
								{
									// The old user holds neither role, so the project keeps its
									// managers and its operation carries only the task updates.
									sbUpdateXML.AppendFormat(@"<OPERATION>
		                                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                    <METHOD>UPDATEDATA</METHOD>
		                                                                    <PARAM Name='INPUTXML'>
                                                                                <WORKFLOWPROCESS>
	                                                                                <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>", str_ProjectID);
								}
							}
							xpDeliverableIter = xpChildNavigator.Select("PROJECT_DELIVERABLE/WORKFLOWPROCESS");
							xpDeliverableTaskIter = xpChildNavigator.Select("PROJECT_DELIVERABLE/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS");
							// The first select counts deliverables and the second counts tasks
							// across all of the project's deliverables. Both counts must be
							// non-zero before any deliverable is examined.
							if (xpDeliverableIter.Count > 0 && xpDeliverableTaskIter.Count > 0)
							{
								while (xpDeliverableIter.MoveNext())
								{
									xpDeliverableNavigator = xpDeliverableIter.Current;
									// Narrowed to this deliverable's own tasks, so a deliverable
									// without tasks is passed over even when other deliverables of
									// the project have tasks.
									xpDeliverableTaskIter = xpDeliverableNavigator.Select("DELIVERABLE_TASK/WORKFLOWPROCESS");
									if (xpDeliverableTaskIter.Count > 0)
									{
										str_DeliverableID = xpDeliverableNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value;
										// DELIVERABLEMANAGER/USER/USERID must exist on every
										// deliverable that has tasks, or Value throws.
										str_DeliverableMgrID = xpDeliverableNavigator.SelectSingleNode("DELIVERABLEMANAGER/USER/USERID").Value;
										// The check receives the whole project element's XML, so
										// it gives the same answer for every deliverable of this
										// project.
										blnIsCompleteAccessUserGroupAssociated = isUserFromProjectCompleteAccessUserGroup(str_OldUserID, xpChildNavigator.OuterXml);
										blnRemoveKeys = false;
										// The rule depends on which manager relation was swapped.
										// Example in PM mode: if the old user is also CURRENTAPM,
										// blnRemoveKeys stays false and no task of this
										// deliverable is touched. If the old user is neither APM
										// nor deliverable manager nor in the complete-access
										// group, every task of the deliverable is rewritten.
										if (str_PMAPM.ToUpper() == "PM")
										{
											if (str_OldUserID != str_APMID && str_OldUserID != str_DeliverableMgrID && !blnIsCompleteAccessUserGroupAssociated)
											{
												blnRemoveKeys = true;
											}
										}
										else if (str_PMAPM.ToUpper() == "APM")
										{
											if (str_OldUserID != str_PMID && str_OldUserID != str_DeliverableMgrID && !blnIsCompleteAccessUserGroupAssociated)
											{
												blnRemoveKeys = true;
											}
										}
										else if (str_PMAPM.ToUpper() == "BOTH")
										{
											// In BOTH mode both manager relations are swapped, so
											// only the deliverable-manager and complete-access
											// checks remain.
											if (str_OldUserID != str_DeliverableMgrID && !blnIsCompleteAccessUserGroupAssociated)
											{
												blnRemoveKeys = true;
											}
										}
										if (blnRemoveKeys)
										{
											// Opens one modified deliverable with a
											// DELIVERABLE_TASK relation list. Each task below adds
											// its own WORKFLOWPROCESS, and the list and the
											// deliverable are closed after the loop.
											sbTemp.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
																										<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                            <DELIVERABLE_TASK TYPE='RELATION'>", str_DeliverableID);
											while (xpDeliverableTaskIter.MoveNext())
											{
												xpDeliverableTaskNavigator = xpDeliverableTaskIter.Current;
												// The category comes from the first
												// WORKFLOWSUBCATEGORY anywhere beneath the task, and
												// it must be present.
												str_WorkflowCategory = xpDeliverableTaskNavigator.SelectSingleNode("descendant::WORKFLOWSUBCATEGORY").Value;
												// Compared in upper case, so the category's casing
												// does not matter. Discussion tasks and every
												// unlisted category get the same TASKINITIATOR swap;
												// only tracking tasks also change an activity.
												switch (str_WorkflowCategory.ToUpper())
												{
													case "DISCUSSION":
														sbTemp.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
																																	<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
																																	<TASKINITIATOR TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</TASKINITIATOR>
																																	<TASKINITIATOR TYPE='RELATION'>{2}</TASKINITIATOR>", xpDeliverableTaskNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value, str_OldUserID, str_NewUserID);
														sbTemp.AppendFormat(@"</WORKFLOWPROCESS>");
														break;
													case "TRACKING":
														// Picks the first activity whose contributors
														// include the old user, whose ID is quoted in the
														// predicate. Only that one activity is rewritten,
														// even if the old user contributes to several.
														xpActivityNavigator = xpDeliverableTaskNavigator.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_CONTRIBUTOR/USER/USERID='" + str_OldUserID + "']");
														sbTemp.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
																																	<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
																																	<TASKINITIATOR TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</TASKINITIATOR>
																																	<TASKINITIATOR TYPE='RELATION'>{2}</TASKINITIATOR>", xpDeliverableTaskNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value, str_OldUserID, str_NewUserID);
														if (xpActivityNavigator != null)
														{
															// The primary contributor is read from the matched
															// activity. If there is none, the old user is
															// used, so the disassociate element always names a
															// user.
															xpTemp = xpActivityNavigator.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR/USER/USERID");
															if (xpTemp != null)
															{
																str_PrimaryContributorID = xpTemp.Value;
															}
															else
															{
																str_PrimaryContributorID = str_OldUserID;
															}
															// The activity's contributor moves to the new user.
															// The primary-contributor relation is dropped for
															// the value found above and then set to the new
															// user, so the new user becomes primary contributor
															// whoever held it before.
															str_ActivityID = xpActivityNavigator.SelectSingleNode("ACTIVITYID").Value;
															sbTemp.AppendFormat(@"<PROCESS_ACTIVITY TYPE='RELATION'>
																										    <ACTIVITY MODIFIED='TRUE'>
																									<ACTIVITYID>{0}</ACTIVITYID>
																									<ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</ACTIVITY_CONTRIBUTOR>
																									<ACTIVITY_CONTRIBUTOR TYPE='RELATION'>{2}</ACTIVITY_CONTRIBUTOR>
																									<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>{3}</ACTIVITY_PRIMARYCONTRIBUTOR>
																									<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>{2}</ACTIVITY_PRIMARYCONTRIBUTOR>
																									</ACTIVITY>
																								</PROCESS_ACTIVITY>", str_ActivityID, str_OldUserID, str_NewUserID, str_PrimaryContributorID);
														}
														sbTemp.AppendFormat(@"</WORKFLOWPROCESS>");
														break;
													// Any category other than DISCUSSION or TRACKING,
													// including an empty one, gets only the initiator
													// swap.
													default:
														sbTemp.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                                                                    <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                    <TASKINITIATOR TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</TASKINITIATOR>
                                                                                    <TASKINITIATOR TYPE='RELATION'>{2}</TASKINITIATOR>
                                                                                    </WORKFLOWPROCESS>", xpDeliverableTaskNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value, str_OldUserID, str_NewUserID);
														break;
												}
											}
											// Closes the task list and the deliverable opened
											// before the loop. A deliverable whose keys are kept
											// adds nothing to sbTemp.
											sbTemp.AppendFormat(@"</DELIVERABLE_TASK>
                                                                            </WORKFLOWPROCESS>");
										}
									}
								}
								// sbTemp stays empty when no deliverable qualified, and then no
								// PROJECT_DELIVERABLE relation is written. The operation is left
								// with only the manager swap or, in the BOTH neither case, just
								// the project ID.
								if (sbTemp.Length > 0)
								{
									sbUpdateXML.AppendFormat("<PROJECT_DELIVERABLE TYPE='RELATION'>{0}</PROJECT_DELIVERABLE>", sbTemp.ToString());
								}
							}
							// Closes the WORKFLOWPROCESS, PARAM and OPERATION opened by the role
							// branch, so each matched project adds one complete OPERATION.
							sbUpdateXML.Append(@"</WORKFLOWPROCESS>
                                                        </PARAM>
	                                                  </OPERATION>");
							sbAdditionalInfo.Append("</PROJECT>");
							// Overwritten after every matched project with the full accumulated
							// text. After the loop the out parameters hold the operations and
							// summaries for all matched projects in details order; with no match
							// they stay null.
							str_UpdateXMLForActive = sbUpdateXML.ToString();
							str_AdditionalInfoXML = sbAdditionalInfo.ToString();
						}
					}
				}
				// In the building path str_UpdateXML is null or empty, and the results reach the
				// caller only through the out parameters.
				return str_UpdateXML;
			}
			finally
			{
			}
		}
		/// <summary>
		/// Deliverable counterpart of ReassignRolesForActiveProjects. It always swaps the
		/// DELIVERABLEMANAGER relation of each matched deliverable. It rewrites task relations only
		/// when the old user is not the current PM, not the current APM and not in the project's
		/// complete-access group.
		/// </summary>
		private string ReassignRolesForActiveDeliverables(XPathDocument xp_ObjectSourceXML, string str_DeliverableIDs, string str_RoleType, string str_OldUserID, out string str_UpdateXMLForActive, out string str_AdditionalInfoXML)
		{
			string str_UpdateXML = null;
			string str_ReassignInfoXML = null;
			string str_DeliverableID = null;
			string str_PMID = null;
			string str_APMID = null;
			string str_DeliverableTaskID = null;
			string str_ActivityID = null;
			string str_WorkflowCategory = null;
			string str_TaskStatus = null;
			string str_NewUserID = null;
			string str_TaskInitiatorID = null;
			string str_ProcessDefinitionID = null;
			string str_PrimaryContributorID = null;
			bool blnIsCompletAccessUserGroupAssociated = false;
			bool blnRemoveKeys = false;
			StringBuilder sbUpdateXML = null;
			StringBuilder sbInnerTemp = null;
			StringBuilder sbAdditionalInfo = null;
			XPathDocument xpReassignInfo = null;
			XPathNodeIterator xpIterXMLChildNodes = null;
			XPathNodeIterator xpIterDeliverableTaskCollAssigned = null;
			XPathNavigator xpNavProjectAssigned = null;
			XPathNavigator xptActivityNavigator = null;
			XPathNavigator xptPrimaryContributorNavigator = null;
			try
			{
				str_AdditionalInfoXML = null;
				str_UpdateXMLForActive = null;
				sbUpdateXML = new StringBuilder(500);
				sbAdditionalInfo = new StringBuilder(100);
				// As with projects, a non-empty string from the helper is returned unchanged.
				// Building happens only when that string is empty and details were returned.
				str_UpdateXML = GetActiveDeliverablesForReassignRoles(str_DeliverableIDs, str_OldUserID, out str_ReassignInfoXML);
				if (string.IsNullOrEmpty(str_UpdateXML) && !string.IsNullOrEmpty(str_ReassignInfoXML))
				{
					xpReassignInfo = new XPathDocument(new StringReader(str_ReassignInfoXML));
					xpIterXMLChildNodes = xpReassignInfo.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
					foreach (XPathNavigator xpChildNavigator in xpIterXMLChildNodes)
					{
						// A fresh builder for each deliverable keeps one deliverable's task
						// updates out of the next deliverable's operation.
						sbInnerTemp = new StringBuilder(100);
						str_DeliverableID = xpChildNavigator.SelectSingleNode("DELID").Value;
						// The deliverable ID is inserted unquoted into the predicate. A
						// deliverable without a matching OBJECT adds nothing to either output.
						XPathNavigator xpDeliverableNavigator = xp_ObjectSourceXML.CreateNavigator().SelectSingleNode("OBJECTCOLLECTION/OBJECT[OBJECTID=" + str_DeliverableID + "]");
						if (xpDeliverableNavigator != null)
						{
							str_ProcessDefinitionID = xpDeliverableNavigator.SelectSingleNode("PROCESSDEFINITIONID").Value;
							str_NewUserID = xpDeliverableNavigator.SelectSingleNode("NEWUSERID").Value;
							str_PMID = null;
							str_APMID = null;
							if (xpDeliverableNavigator.SelectSingleNode("CURRENTPM") != null)
							{
								str_PMID = xpDeliverableNavigator.SelectSingleNode("CURRENTPM").Value;
							}
							if (xpDeliverableNavigator.SelectSingleNode("CURRENTAPM") != null)
							{
								str_APMID = xpDeliverableNavigator.SelectSingleNode("CURRENTAPM").Value;
							}
							// Unlike the project summary, each DELIVERABLE element is complete
							// here and records both user IDs and the current PM and APM. A null
							// CURRENTPM or CURRENTAPM becomes an empty element, because
							// String.Format writes null arguments as empty text.
							sbAdditionalInfo.AppendFormat(@"<DELIVERABLE>
                                                                    <DELIVERABLEID>{0}</DELIVERABLEID>
                                                                    <NEWUSERID>{1}</NEWUSERID>
                                                                    <OLDUSERID>{2}</OLDUSERID>
                                                                    <PMID>{3}</PMID>
                                                                    <APMID>{4}</APMID>
                                                                    <PROCESSDEFINITIONID>{5}</PROCESSDEFINITIONID>
                                                                </DELIVERABLE>", str_DeliverableID, str_NewUserID, str_OldUserID, str_PMID, str_APMID, str_ProcessDefinitionID);
							// Every matched deliverable gets this deliverable-manager swap,
							// whether or not any of its tasks are rewritten below.
							sbUpdateXML.AppendFormat(@"<OPERATION>
		                                                                <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                                <METHOD>UPDATEDATA</METHOD>
		                                                                <PARAM Name='INPUTXML'>
                                                                            <WORKFLOWPROCESS>
	                                                                            <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                                <DELIVERABLEMANAGER TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</DELIVERABLEMANAGER>
                                                                                <DELIVERABLEMANAGER TYPE='RELATION'>{2}</DELIVERABLEMANAGER>", str_DeliverableID, str_OldUserID, str_NewUserID);
							// The deliverable's parent project is read once and used for the
							// complete-access check on every task. It must exist whenever the
							// deliverable has tasks, because OuterXml is read from it.
							xpNavProjectAssigned = xpChildNavigator.SelectSingleNode("PROJECT_DELIVERABLE/WORKFLOWPROCESS");
							xpIterDeliverableTaskCollAssigned = xpChildNavigator.Select("DELIVERABLE_TASK/WORKFLOWPROCESS");
							while (xpIterDeliverableTaskCollAssigned.MoveNext())
							{
								// TASKID, STATUS, TASKCAT and TASKINITIATOR/USER/USERID are all
								// read through Value, so every task in the details must contain
								// all four.
								str_DeliverableTaskID = xpIterDeliverableTaskCollAssigned.Current.SelectSingleNode("TASKID").Value;
								str_TaskStatus = xpIterDeliverableTaskCollAssigned.Current.SelectSingleNode("STATUS").Value;
								str_WorkflowCategory = xpIterDeliverableTaskCollAssigned.Current.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/TASKCAT").Value;
								str_TaskInitiatorID = xpIterDeliverableTaskCollAssigned.Current.SelectSingleNode("TASKINITIATOR/USER/USERID").Value;
								// The same project XML is checked for every task, so this result
								// never varies within one deliverable.
								blnIsCompletAccessUserGroupAssociated = isUserFromProjectCompleteAccessUserGroup(str_OldUserID, xpNavProjectAssigned.OuterXml);
								blnRemoveKeys = false;
								// Example: if the old user is CURRENTAPM, blnRemoveKeys stays
								// false and no task changes, though the deliverable manager is
								// still swapped. With no CURRENTPM or CURRENTAPM node the ID is
								// null and cannot equal the old user, so only the group check
								// decides.
								if (!blnIsCompletAccessUserGroupAssociated && str_OldUserID != str_PMID && str_OldUserID != str_APMID)
								{
									blnRemoveKeys = true;
								}
								if (blnRemoveKeys)
								{
									// The category comes from TASKCAT here, not from
									// WORKFLOWSUBCATEGORY as in the project method. DISCUSSION and
									// unlisted categories get the same initiator swap.
									switch (str_WorkflowCategory.ToUpper())
									{
										case "DISCUSSION":
											sbInnerTemp.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
																	<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
																	<TASKINITIATOR TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</TASKINITIATOR>
																	<TASKINITIATOR TYPE='RELATION'>{2}</TASKINITIATOR>
                                                                        </WORKFLOWPROCESS>", str_DeliverableTaskID, str_OldUserID, str_NewUserID);
											break;
										case "TRACKING":
											// Only the first activity that lists the old user as a
											// contributor is rewritten, with the same contributor
											// and primary-contributor swap as in the project
											// method.
											xptActivityNavigator = xpIterDeliverableTaskCollAssigned.Current.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_CONTRIBUTOR/USER/USERID='" + str_OldUserID + "']");
											sbInnerTemp.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
																					<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
																					<TASKINITIATOR TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</TASKINITIATOR>
																					<TASKINITIATOR TYPE='RELATION'>{2}</TASKINITIATOR>", str_DeliverableTaskID, str_OldUserID, str_NewUserID);
											if (xptActivityNavigator != null)
											{
												// The primary contributor comes from the matched
												// activity. If there is none, it
												// falls back to the old user so the disassociate
												// element is never empty.
												xptPrimaryContributorNavigator = xptActivityNavigator.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR/USER/USERID");
												if (xptPrimaryContributorNavigator != null)
												{
													str_PrimaryContributorID = xptPrimaryContributorNavigator.Value;
												}
												else
												{
													str_PrimaryContributorID = str_OldUserID;
												}
												str_ActivityID = xptActivityNavigator.SelectSingleNode("ACTIVITYID").Value;
												sbInnerTemp.AppendFormat(@"<PROCESS_ACTIVITY TYPE='RELATION'>
																						<ACTIVITY MODIFIED='TRUE'>
																							<ACTIVITYID>{0}</ACTIVITYID>
																							<ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</ACTIVITY_CONTRIBUTOR>
																							<ACTIVITY_CONTRIBUTOR TYPE='RELATION'>{2}</ACTIVITY_CONTRIBUTOR>
																							<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>{3}</ACTIVITY_PRIMARYCONTRIBUTOR>
																							<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>{2}</ACTIVITY_PRIMARYCONTRIBUTOR>
																							</ACTIVITY>
																						</PROCESS_ACTIVITY>", str_ActivityID, str_OldUserID, str_NewUserID, str_PrimaryContributorID);
											}
											sbInnerTemp.AppendFormat(@"</WORKFLOWPROCESS>");
											break;
										default:
											sbInnerTemp.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
			                                                                <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
			                                                                <TASKINITIATOR TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</TASKINITIATOR>
			                                                                <TASKINITIATOR TYPE='RELATION'>{2}</TASKINITIATOR>
			                                                                </WORKFLOWPROCESS>", str_DeliverableTaskID, str_OldUserID, str_NewUserID);
											break;
									}
								}
							}
							// With no qualifying task the DELIVERABLE_TASK relation is left out,
							// and the operation carries only the deliverable-manager swap.
							if (sbInnerTemp.Length > 0)
							{
								sbUpdateXML.AppendFormat("<DELIVERABLE_TASK TYPE='RELATION'>{0}</DELIVERABLE_TASK>", sbInnerTemp.ToString());
							}
							sbUpdateXML.Append(@"</WORKFLOWPROCESS>
                                                        </PARAM>
	                                                  </OPERATION>");
							// Overwritten after each matched deliverable with the full accumulated
							// text, so the final values cover every matched deliverable.
							str_UpdateXMLForActive = sbUpdateXML.ToString();
							str_AdditionalInfoXML = sbAdditionalInfo.ToString();
						}
					}
				}
				// Null or empty in the building path; the generated XML reaches the caller only
				// through the out parameters.
				return str_UpdateXML;
			}
			finally
			{
			}
		}
	}
}
