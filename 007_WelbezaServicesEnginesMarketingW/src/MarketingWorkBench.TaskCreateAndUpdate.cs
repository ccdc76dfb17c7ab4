/*
 * Wraps process-manager calls that create, read and update tasks, update steps and calculate
 * timelines. Each method turns failures into the accumulated ALEngineErrorObj collection XML, and
 * null means success. Every method builds its own ProcessManagerInterfaceClass from the session,
 * user, language and tenant. UpdateTask carries most of the logic and calls GetTask. It strips
 * base dates from the request and compares the requested status with the stored one. When a task
 * becomes ACTIVE while its enclosing process levels are still NEW or DRAFT, it adjusts start modes
 * and dates through OMInterface, recalculates the timeline, changes the enclosing states and rolls
 * up request status.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Framework;
using System.Collections.Generic;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine {
	public partial class MarketingWorkBench {

		/// <summary>
		/// 
		///     <MWBENGINE_TASK_CREATETASKFAILED/>
		/// 
		/// </summary>
		public string CreateTask(string InputXML,string PackageDefID,string ProcessDefID,string ParentDeliverableID,string ListOfPredecessors,ref string OutPutXML)
		{ 
			string strExceptionXML = null;
			string retVal = null;
			
			try {
				XmlDocument objXMLDoc = new XmlDocument();
				ProcessManagerInterfaceClass objProcessManager = new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
				// Delegates to the CreateTask overload, passing an empty string and true for its
				// two extra arguments. InputXML goes by reference, so whatever that overload
				// writes back is what reaches OutPutXML on success. A non-null result from the
				// overload counts as failure.
				retVal = CreateTask(PackageDefID, ProcessDefID, ParentDeliverableID, ListOfPredecessors, string.Empty, true, ref InputXML);
				if (retVal != null) {
					// On failure, the overload's text becomes the detail of a
					// MWBENGINE_TASK_CREATETASKFAILED entry. The whole accumulated collection is
					// returned, and OutPutXML keeps the value the caller passed.
					ALEngineErrorObj.AppendError("MWBENGINE_TASK_CREATETASKFAILED", this.GetType().ToString(), "CreateTask", null, retVal);
					retVal = ALEngineErrorObj.ErrorCollectionXML;
					return retVal;
				}
				OutPutXML = InputXML;
				return retVal;
				
			}
			catch (Exception ex) {
				// Exceptions are recorded twice: as an entry in ALEngineErrorObj and as prepared
				// exception XML in the tenant's trace log. The caller receives only the collection
				// XML.
				ALEngineErrorObj.AppendError("MWBENGINE_TASK_CREATETASKFAILED",this.GetType().ToString(),"CreateTask", ex, null);
				strExceptionXML = ALEngineError.PrepareExceptionXML(ex);
				ExceptionTracing.LogError(TenantName, strExceptionXML);
				retVal = ALEngineErrorObj.ErrorCollectionXML;
				return retVal;
			}
		}

		/// <summary>
		/// string GetTask
		///     <MWBENGINE_TASK_GETTASKFAILED/>
		/// </summary>
		public string GetTask(string TaskID,string AttributesXML,string AssociationXML, out string OutputXML)
		{ 
			string retVal = null;
			string strExceptionXML = null;
			ProcessManagerInterfaceClass objProcessManager = null;
			
			try {
				// OutputXML is an out parameter, so it is cleared before anything can throw. The
				// catch clears it again because C# requires it to be assigned on every return
				// path.
				OutputXML = null;
				objProcessManager = new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
				// TaskID must parse as an unsigned 64-bit number, otherwise Convert throws and the
				// catch handles it. The association XML is passed before the attributes XML, the
				// reverse of this method's parameter order.
				retVal = objProcessManager.GetProcess(Convert.ToUInt64(TaskID), AssociationXML, AttributesXML, ref OutputXML);
				if (retVal != null) {
					ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETTASKFAILED", this.GetType().ToString(), "GetTask",
						null, retVal);
					strExceptionXML = ALEngineErrorObj.ErrorCollectionXML;
				}
				// Returns null when GetProcess succeeded. UpdateTask tests for null to decide
				// whether OutputXML can be parsed.
				return strExceptionXML;
				
			}
			catch (Exception ex) {
				ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETTASKFAILED",this.GetType().ToString(), "GetTask", ex, null);
				strExceptionXML = ALEngineError.PrepareExceptionXML(ex);
				ExceptionTracing.LogError(TenantName, strExceptionXML);
				strExceptionXML = ALEngineErrorObj.ErrorCollectionXML;
				OutputXML = null;
				return strExceptionXML;
			}
		}


		/// <summary>
		/// string UpdateTask
		///     <MWBENGINE_TASK_UPDATETASKFAILED/> 
		/// </summary>
		public string UpdateTask(string TaskID, bool CalculateTimeLineFlag, MWB_TimeLineEvents TimeLineEvent, bool Check_IsSubmissionValid, ref string InputXML)
		{
			string retVal = null;
			string strExceptionXML = null;
			ProcessManagerInterfaceClass objPMInterface = null;
			string taskAssociationXML = null;
			string taskOutputXML = null;
			string packageProcessID = null;
			string packageProcessState = null;
			string packageProcessStateToUpdate = null;
			string deliverableProcessID = null;
			string deliverableProcessState = null;
			string deliverableProcessStateToUpdate = null;
			string deliverableActivityID = null;
			string packageDeliverableActivityID = null;
			string pkgActivityID = null;
			string deliverableStartModeState = null;
			string taskStatus = null;
			System.Text.StringBuilder strBuilder = null;
			// packageFound and deliverableFound mark that the outermost and middle enclosing
			// processes are NEW or DRAFT and must be activated. anyProcessStateChanged marks that
			// the request asked for ACTIVE on a task whose stored status differs.
			bool packageFound = false;
			bool deliverableFound = false;
			bool anyProcessStateChanged = false;
			System.Text.StringBuilder activityXML = null;
			System.IO.StringReader stringReader = null;
			System.Xml.XPath.XPathDocument xPathDoc = null;
			System.Xml.XmlDocument taskXMLDoc = null;
			System.Xml.XPath.XPathNavigator inputXPathNav = null;
			System.Xml.XPath.XPathNavigator outputXPathNav = null;
			System.Xml.XPath.XPathNavigator tmpNav1 = null;
			System.Xml.XPath.XPathNavigator tmpNav3 = null;
			System.Xml.XPath.XPathNavigator subflowactivityStartDate = null;
			System.Xml.XPath.XPathNavigator activityNavigator = null;
			System.Xml.XPath.XPathNavigator deliverableActStatStartDate = null;
			System.Xml.XPath.XPathNavigator taskStatusNav = null;
			System.Xml.XPath.XPathNavigator hardStartDate = null;
			string subflowactivityStartMode = null;
			List<ActivityInfo> activityRollUpList = null;
			ActivityInfo activityInfo = null;
			DateTime activityNavigatorStartDate = new DateTime();
			DateTime sfActivityNavStartDate = System.DateTime.Today;
			// These two start dates default to today, and later code reads "still today" as "no
			// stored start date". A stored start equal to today is therefore treated like no start
			// at all.
			DateTime deliverableActStatStartDateValue = System.DateTime.Today;
			DateTime subflowActivityPrevStartDateValue = System.DateTime.Today;
			// Year 1, January 1 is the "no date" value for the locked start date and for the start
			// date handed to CalculateTimeLine_Ex.
			DateTime hardStartStartDateValue = new DateTime(1,1,1); 
			OMInterface objOMInterface = null;
			string operationXML = null;
			string removeStartDateOperationXML = null;
			bool packChangedToActivate = false;
			bool removeStartDate = false;
			System.Xml.XmlNode workflowProcessNode;
			string isDayHardValue = null;
			string hardStartChecked = null;
			string deliverableActStatStartModeValue = null;
			string totalProcessDuration = null;

			try {
				objPMInterface = new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
				objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
				strBuilder = new System.Text.StringBuilder();
				taskXMLDoc = new System.Xml.XmlDocument();
				activityXML = new System.Text.StringBuilder();
				subflowActivityPrevStartDateValue = System.DateTime.Today;
				deliverableActStatStartDateValue = System.DateTime.Today;
				hardStartStartDateValue = new DateTime(1,1,1);
				activityNavigatorStartDate = new DateTime(1,1,1);
				// With empty InputXML, nothing is read and UpdateProcess is skipped. The later
				// steps then run with every flag false and every ID null, so roll-up falls back to
				// TaskID.
				if (!string.IsNullOrEmpty(InputXML))
				{
					taskXMLDoc.LoadXml(InputXML);
					inputXPathNav = taskXMLDoc.CreateNavigator();
					tmpNav1 = inputXPathNav.SelectSingleNode("WORKFLOWPROCESS");
					// Input without a WORKFLOWPROCESS root leaves tmpNav1 null and throws here
					// into the catch. A case-insensitive TRUE in UPDATESTARTMODE sets
					// removeStartDate, which later suppresses UpdateParentActivityStartMode.
					deliverableStartModeState =  tmpNav1.GetAttribute("UPDATESTARTMODE", "");
					if (!string.IsNullOrEmpty(deliverableStartModeState) && deliverableStartModeState.ToUpper() == "TRUE")
					{
						removeStartDate = true;
					}
					workflowProcessNode = null;
					// BASESTARTDATE and BASEENDDATE are dropped and InputXML is rewritten, so
					// UpdateProcess never receives them.
					workflowProcessNode = taskXMLDoc.SelectSingleNode("WORKFLOWPROCESS");
					if (workflowProcessNode.SelectSingleNode("BASESTARTDATE") != null)
						workflowProcessNode.RemoveChild(workflowProcessNode.SelectSingleNode("BASESTARTDATE"));
					if (workflowProcessNode.SelectSingleNode("BASEENDDATE") != null)
						workflowProcessNode.RemoveChild(workflowProcessNode.SelectSingleNode("BASEENDDATE"));
					InputXML = taskXMLDoc.OuterXml;
					taskStatusNav = inputXPathNav.SelectSingleNode("WORKFLOWPROCESS/STATUS");
					if(tmpNav1.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED") != null)
					{
						// hardStartChecked keeps the raw text; later, only exactly "1" counts as a
						// locked start.
						hardStartChecked = tmpNav1.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED").Value;
					}
					hardStartDate = tmpNav1.SelectSingleNode("STARTDATE");
					if(hardStartDate != null && hardStartDate.HasChildren)
					{
						// STARTDATE is parsed only when it has child elements. YEAR, MONTH and DAY
						// must then all exist and form a valid date, otherwise the conversion or
						// the DateTime constructor throws.
						hardStartStartDateValue = new System.DateTime(Convert.ToInt32(hardStartDate.SelectSingleNode("YEAR").Value), Convert.ToInt32(hardStartDate.SelectSingleNode("MONTH").Value), Convert.ToInt32(hardStartDate.SelectSingleNode("DAY").Value));
					}
					// Status handling runs only when the request carries a non-empty STATUS.
					// Otherwise the request reaches UpdateProcess changed only by the removed base
					// dates.
					if (taskStatusNav != null && !string.IsNullOrEmpty(taskStatusNav.Value))
					{
						taskStatus = taskStatusNav.Value;
						taskAssociationXML = GetAssociationXMLForTask();
						// Asks GetTask for just the task's ID and status. The enclosing levels are
						// read from the returned tree below.
						strBuilder.Append("<WORKFLOWPROCESS>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<WORKFLOWPROCESSID/>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<STATUS/>\r\n\t\t\t\t\t\t\t\t\t\t\t  </WORKFLOWPROCESS>");
						retVal = GetTask(TaskID, strBuilder.ToString(), taskAssociationXML, out taskOutputXML);
						if (retVal == null)
						{
							stringReader = new System.IO.StringReader(taskOutputXML);
							xPathDoc = new System.Xml.XPath.XPathDocument(stringReader);
							outputXPathNav = xPathDoc.CreateNavigator();
							// packageProcessState first holds the task's own stored status. It is
							// overwritten with the outermost level's status only when that level
							// exists.
							packageProcessState = outputXPathNav.SelectSingleNode("WORKFLOWPROCESS/STATUS").Value;
							// The comparison is case-insensitive, so "Active" against "ACTIVE"
							// counts as unchanged and takes the else branch.
							if (taskStatus.ToUpper() != packageProcessState.ToUpper())
							{
								// The returned tree nests the levels. The task WORKFLOWPROCESS
								// comes first, then
								// SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS for
								// the middle level (tmpNav1), and the same path again below that
								// for the outermost level (tmpNav3). pkgActivityID is the ACTIVITY
								// under the task root.
								tmpNav1 = outputXPathNav.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");
								if (tmpNav1 != null && tmpNav1.HasChildren)
								{
									pkgActivityID = outputXPathNav.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;
									if(outputXPathNav.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE") != null)
									{										
										subflowactivityStartMode = outputXPathNav.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE").Value;
									}
									// deliverableActivityID and, further down,
									// packageDeliverableActivityID are read from the same path
									// under tmpNav1. They hold the same ID whenever the outermost
									// level exists.
									deliverableActivityID = tmpNav1.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;
									deliverableProcessID = tmpNav1.SelectSingleNode("WORKFLOWPROCESSID").Value;
									deliverableProcessState = tmpNav1.SelectSingleNode("STATUS").Value;
									subflowactivityStartDate = tmpNav1.SelectSingleNode("STARTDATE");
									isDayHardValue = tmpNav1.SelectSingleNode("descendant::WORKFLOWPROCESSINFOID").Value;
									if (subflowactivityStartDate != null)
									{
										subflowActivityPrevStartDateValue = new System.DateTime(Convert.ToInt32(subflowactivityStartDate.SelectSingleNode("YEAR").Value), Convert.ToInt32(subflowactivityStartDate.SelectSingleNode("MONTH").Value), Convert.ToInt32(subflowactivityStartDate.SelectSingleNode("DAY").Value));
									}
									tmpNav3 = tmpNav1.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");
									// State decisions are made only when both enclosing levels
									// exist. With only the middle level, IDs are read but every
									// flag stays false.
									if (tmpNav3 != null)
									{
										packageDeliverableActivityID = tmpNav1.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;
										packageProcessID = tmpNav3.SelectSingleNode("WORKFLOWPROCESSID").Value;
										packageProcessState = tmpNav3.SelectSingleNode("STATUS").Value;
										deliverableActStatStartDate = tmpNav3.SelectSingleNode("STARTDATE");
										if (deliverableActStatStartDate != null)
										{
											deliverableActStatStartDateValue = new System.DateTime(Convert.ToInt32(deliverableActStatStartDate.SelectSingleNode("YEAR").Value), Convert.ToInt32(deliverableActStatStartDate.SelectSingleNode("MONTH").Value), Convert.ToInt32(deliverableActStatStartDate.SelectSingleNode("DAY").Value));
										}
										// Example: request ACTIVE, outermost DRAFT and middle NEW
										// set both ToUpdate values to "Active" and both flags to
										// true. Outermost ACTIVE and middle NEW set only
										// deliverableFound. Any other stored state leaves its flag
										// false and its ToUpdate value null.
										switch (taskStatus.ToUpper())
										{
											case "ACTIVE":
												switch (packageProcessState.ToUpper())
												{
													case "NEW":
														packageProcessStateToUpdate = "Active";
														packageFound = true;
														break;
													case "DRAFT":
														packageProcessStateToUpdate = "Active";
														packageFound = true;
														break;
													case "ACTIVE":
														packageFound = false;
														break;
												}
												switch (deliverableProcessState.ToUpper())
												{
													case "NEW":
														deliverableProcessStateToUpdate = "Active";
														deliverableFound = true;
														break;
													case "DRAFT":
														deliverableProcessStateToUpdate = "Active";
														deliverableFound = true;
														break;
													case "ACTIVE":
														deliverableFound = false;
														break;
												}
												anyProcessStateChanged = true;
												// STATUS is removed so the status is not sent to
												// UpdateProcess. The state change is made later
												// through ChangeProcessState or ChangeActivityState.
												taskStatusNav.DeleteSelf();
												InputXML = taskXMLDoc.OuterXml;
												break;
											case "COMPLETED":
											// COMPLETED and CANCELLED, like any unlisted status,
											// keep the STATUS node, so UpdateProcess receives the
											// new status directly.
											case "CANCELLED":
												packageFound = false;
												deliverableFound = false;
												break;
											default:
												break;
										}
									}
								}
							}
							else
							{
								// An unchanged status is removed too, so UpdateProcess is not
								// asked to set it again.
								taskStatusNav.DeleteSelf();
								InputXML = taskXMLDoc.OuterXml;
							}
						}
						else
						{
							// GetTask has already added its own entry, and this adds a second one
							// naming UpdateTask. The update below still runs.
							ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETTASKFAILED",this.GetType().ToString(), "UpdateTask", null, retVal);
							strExceptionXML = ALEngineErrorObj.ErrorCollectionXML;
						}
					}
					// retVal from GetTask is replaced here. A failure from UpdateProcess is
					// recorded in strExceptionXML but does not stop the later steps.
					retVal = objPMInterface.UpdateProcess(false, Check_IsSubmissionValid, ref InputXML);
					if (retVal != null)
					{
						ALEngineErrorObj.AppendError("MWBENGINE_TASK_UPDATETASKFAILED",this.GetType().ToString(), "UpdateTask", null, retVal);
						strExceptionXML = ALEngineErrorObj.ErrorCollectionXML;
					}
				}
				
				// In case of deliverable status change
				if (packageFound == true) 
				{
					if (deliverableFound == true)
					{
						// When both flags are true, both ToUpdate values are "Active" by
						// construction, so this test passes whenever the flags do.
						if (!string.IsNullOrEmpty(packageProcessStateToUpdate) && !string.IsNullOrEmpty(deliverableProcessStateToUpdate) && packageProcessStateToUpdate.ToUpper() == "ACTIVE" && deliverableProcessStateToUpdate.ToUpper() == "ACTIVE")
						{
							activityNavigator =  outputXPathNav.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY");
							// A stored outermost start other than today adds a date change of the
							// outermost process to now. It also sets packChangedToActivate, so the
							// PackageEnd timeline later uses that time and an empty roll-up list.
							if (deliverableActStatStartDateValue != System.DateTime.Today) 
							{
								removeStartDateOperationXML = getOperationXMLToChangeStartModeAndLock(activityNavigator, true);
								operationXML = getOperationXMLtoChangeDate(false, string.Empty, packageProcessID, System.DateTime.Now);
								activityNavigatorStartDate = System.DateTime.Now;
								packChangedToActivate = true;
							}
							else
							{
								removeStartDateOperationXML = getOperationXMLToChangeStartModeAndLock(activityNavigator, true);
							}
							// One INPUTXML document carries three parts in order. First the
							// start-mode operation for the activity under the middle level, then
							// the optional date change, then a start-mode operation for the
							// task-root activity. The wrapper makes operationXML non-empty, so
							// Execute always runs.
							strBuilder.Remove(0,strBuilder.Length);
							strBuilder.Append("<INPUTXML>");
							if (!string.IsNullOrEmpty(removeStartDateOperationXML))
							{
								strBuilder.Append(removeStartDateOperationXML);
							}
							if (!string.IsNullOrEmpty(operationXML))
							{
								strBuilder.Append(operationXML);
							}
							activityNavigator = outputXPathNav.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY");
							removeStartDateOperationXML = getOperationXMLToChangeStartModeAndLock(activityNavigator, true);
							if (!string.IsNullOrEmpty(removeStartDateOperationXML))
							{
								strBuilder.Append(removeStartDateOperationXML);
							}
							strBuilder.Append("</INPUTXML>");
							operationXML = strBuilder.ToString();
							if (!string.IsNullOrEmpty(operationXML))
							{
								retVal = objOMInterface.Execute(ref operationXML);
							}
							if (retVal != null)
							{
								// An Execute error is returned raw, not wrapped in the error
								// collection, and the timeline and state changes are skipped.
								return retVal;
							}
						}
					}
				}
				if (!packageFound)
				{
					// Only the middle level needs activating here. This builds a start-mode
					// operation for the task-root activity. When the middle level has a stored
					// start other than today, it adds a date change to now for the middle process
					// and its activity.
					if (deliverableFound && !string.IsNullOrEmpty(deliverableProcessStateToUpdate) && deliverableProcessStateToUpdate.ToUpper() == "ACTIVE")
					{
						activityNavigator =  outputXPathNav.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY");
						if (subflowActivityPrevStartDateValue != System.DateTime.Today)
						{
							removeStartDateOperationXML = getOperationXMLToChangeStartModeAndLock(activityNavigator, true);
							operationXML = getOperationXMLtoChangeDate(true, deliverableActivityID, deliverableProcessID, System.DateTime.Now);
						}
						else
						{
							removeStartDateOperationXML = getOperationXMLToChangeStartModeAndLock(activityNavigator, true);
						}
						strBuilder.Remove(0,strBuilder.Length);
						strBuilder.Append("<INPUTXML>");
						if (!string.IsNullOrEmpty(removeStartDateOperationXML))
						{
							strBuilder.Append(removeStartDateOperationXML);
						}
						if (!string.IsNullOrEmpty(operationXML))
						{
							strBuilder.Append(operationXML);
						}
						strBuilder.Append("</INPUTXML>");
						operationXML = strBuilder.ToString();
						if (!string.IsNullOrEmpty(operationXML))
						{
							// This Execute result is not checked here. It stays in retVal and
							// stops the method at the check after the timeline, unless a timeline
							// call overwrites it first.
							retVal = objOMInterface.Execute(ref operationXML);
						}
					}
				}
				
				// calculate timeline
				if(CalculateTimeLineFlag == true)
				{
					// IDs are fetched again only when the status step did not read them, for
					// example with no STATUS in the request, an unchanged status or no enclosing
					// level. The second fetch asks only for the ID.
					if (string.IsNullOrEmpty(pkgActivityID) && string.IsNullOrEmpty(packageDeliverableActivityID)) 
					{
						taskAssociationXML = GetAssociationXMLForTask();
						activityXML.Remove(0,activityXML.Length);
						activityXML.Append("<WORKFLOWPROCESS>\r\n                                            <WORKFLOWPROCESSID/>\r\n                                          </WORKFLOWPROCESS>");
						retVal = GetTask(TaskID, activityXML.ToString(), taskAssociationXML, out taskOutputXML);
						if (retVal == null)
						{
							stringReader = new System.IO.StringReader(taskOutputXML);
							xPathDoc = new System.Xml.XPath.XPathDocument(stringReader);
							outputXPathNav = xPathDoc.CreateNavigator();
							tmpNav1 = outputXPathNav.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");
							if (tmpNav1 != null && tmpNav1.HasChildren)
							{
								pkgActivityID = outputXPathNav.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;
								tmpNav3 = tmpNav1.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");
								if (tmpNav3 != null)
								{
									packageDeliverableActivityID = tmpNav1.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;
									packageProcessID = tmpNav3.SelectSingleNode("WORKFLOWPROCESSID").Value;
								}
							}
						}
					}
					// If no enclosing level was found, packageProcessID and both activity IDs are
					// null and are passed on as null.
					switch (TimeLineEvent) {
						case Welbeza.MWB_TimeLineEvents.PackageStart:
							activityRollUpList = new List<ActivityInfo>();
							// The roll-up list names the middle-level activity first, tagged "1",
							// and the task-root activity second, tagged "2".
							activityInfo = new ActivityInfo(packageDeliverableActivityID,"1");
							activityRollUpList.Add(activityInfo);
							activityInfo = new ActivityInfo(pkgActivityID,"2");
							activityRollUpList.Add(activityInfo);
							
							activityNavigatorStartDate = new System.DateTime(1, 1, 1);
							// PackageStart recalculates the outermost process timeline from year
							// 1.
							retVal = objPMInterface.CalculateTimeLine_Ex(packageProcessID, activityNavigatorStartDate, activityRollUpList, ref deliverableActStatStartModeValue, ref totalProcessDuration, ref sfActivityNavStartDate);
							break;
						case Welbeza.MWB_TimeLineEvents.PackageEnd:
							activityRollUpList = new List<ActivityInfo>();
							// If the outermost process was re-dated earlier in this call, the list
							// stays empty and activityNavigatorStartDate carries the current time
							// instead of year 1.
							if (!packChangedToActivate)
							{
								activityInfo = new ActivityInfo(packageDeliverableActivityID,"1");
								activityRollUpList.Add(activityInfo);
								
								activityInfo = new ActivityInfo(pkgActivityID,"2");
								if (!string.IsNullOrEmpty(taskStatus) && taskStatus.ToUpper() == "ACTIVE")
								{
									// A locked start applies only when the request asked for
									// ACTIVE and STARTDATELOCKED read exactly "1". The task-root
									// entry then carries the STARTDATE parsed from the request, or
									// year 1 if that element had no children.
									if (!string.IsNullOrEmpty(hardStartChecked) && hardStartChecked == "1")
									{
										activityInfo = new ActivityInfo(pkgActivityID,"2", hardStartStartDateValue);
									}
									else
									{
										activityInfo = new ActivityInfo(pkgActivityID,"2");
									}
								}
								else
								{
									activityInfo = new ActivityInfo(pkgActivityID,"2");
								}
								activityRollUpList.Add(activityInfo);
							}
							
							retVal = objPMInterface.CalculateTimeLine_Ex(packageProcessID, activityNavigatorStartDate, activityRollUpList, ref deliverableActStatStartModeValue, ref totalProcessDuration, ref sfActivityNavStartDate);
							// Percent done for the parent is recalculated only when the timeline
							// call returned null or empty.
							if (string.IsNullOrEmpty(retVal))
							{
								//Call rollup percent done calculation
								retVal = objPMInterface.CalculatePercentDoneForParent(TaskID, false);
							}
							break;
						case Welbeza.MWB_TimeLineEvents.PackageActivate:
							activityRollUpList = new List<ActivityInfo>();
							activityInfo = new ActivityInfo(packageDeliverableActivityID,"1");
							activityRollUpList.Add(activityInfo);
							activityInfo = new ActivityInfo(pkgActivityID,"2");
							activityRollUpList.Add(activityInfo);
							activityNavigatorStartDate = new System.DateTime(1, 1, 1);
							// PackageActivate recalculates the outermost process timeline from
							// year 1 with a null roll-up list.
							retVal = objPMInterface.CalculateTimeLine_Ex(packageProcessID, activityNavigatorStartDate, null, ref deliverableActStatStartModeValue, ref totalProcessDuration, ref sfActivityNavStartDate);
							break;
						case Welbeza.MWB_TimeLineEvents.DeliverableEnd:
							activityNavigatorStartDate = new System.DateTime(1, 1, 1);
							// DeliverableEnd also recalculates the outermost process, not the
							// middle one, then rolls up percent done the same way as PackageEnd.
							retVal = objPMInterface.CalculateTimeLine_Ex(packageProcessID, activityNavigatorStartDate, null, ref deliverableActStatStartModeValue, ref totalProcessDuration, ref sfActivityNavStartDate);
							if (string.IsNullOrEmpty(retVal))
							{
								//Call rollup percent done calculation
								retVal = objPMInterface.CalculatePercentDoneForParent(TaskID, false);
							}
							break;
						// Any other event leaves retVal as the earlier steps set it.
						default:
							break;
					}
				}
				// A non-null retVal left by UpdateProcess, Execute, the second fetch or a timeline
				// call ends the method here. It is returned raw, and no state change or roll-up
				// happens.
				if (retVal == null)
				{
					strBuilder.Remove(0,strBuilder.Length);
				}
				else
				{
					return retVal;
				}
				if (packageFound == true) 
				{
					if (deliverableFound == true)
					{
						if (!string.IsNullOrEmpty(packageProcessStateToUpdate) && !string.IsNullOrEmpty(deliverableProcessStateToUpdate) && packageProcessStateToUpdate.ToUpper() == "ACTIVE" && deliverableProcessStateToUpdate.ToUpper() == "ACTIVE")
						{
							// Only the outermost process is moved to Active in this branch; the
							// middle level is not changed separately.
							retVal = objPMInterface.ChangeProcessState(Convert.ToUInt64(packageProcessID), packageProcessStateToUpdate, Check_IsSubmissionValid, false);
							if (retVal != null)
							{
								return retVal;
							}
						}
					}
				}
				// If only the outermost level qualified (outermost NEW or DRAFT, middle already
				// ACTIVE), none of these branches applies and no state changes.
				if (!packageFound && deliverableFound == true)
				{
					if (!string.IsNullOrEmpty(deliverableProcessStateToUpdate) && deliverableProcessStateToUpdate.ToUpper() == "ACTIVE")
					{
						// The middle level is activated through the activity that holds it, not
						// through its process ID.
						retVal = objPMInterface.ChangeActivityState(Convert.ToUInt64(deliverableActivityID), deliverableProcessStateToUpdate, Check_IsSubmissionValid, false);
						if (retVal != null)
						{
							return retVal;
						}
					}
				}
				else if (!packageFound && !deliverableFound)
				{
					// With neither level to activate, the task itself is set to Active only if the
					// request asked for ACTIVE while both levels existed. COMPLETED and CANCELLED
					// never reach this call.
					if (anyProcessStateChanged == true)
					{
						retVal = objPMInterface.ChangeProcessState(Convert.ToUInt64(TaskID), "Active", Check_IsSubmissionValid, false);
						if (retVal != null)
						{
							return retVal;
						}
					}
				}	
				// Skipped when UPDATESTARTMODE was TRUE. The ACTIVITYINFORMATION read here comes
				// from the first fetched tree, because anyProcessStateChanged implies the second
				// fetch was skipped.
				if (anyProcessStateChanged == true && !removeStartDate) 
				{
					activityNavigator = outputXPathNav.SelectSingleNode("WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
					if (activityNavigator != null)
					{
						retVal = UpdateParentActivityStartMode(activityNavigator, packageFound, deliverableFound);
					}
				}
				// Roll-up targets the outermost level whose ID was read: the outermost process,
				// else the middle one, else the task. Its result is ignored.
				if (!string.IsNullOrEmpty(packageProcessID))
				{
					UpdateRolledupRequestStatus_Project(packageProcessID, "PROJECT");
				}
				else if (!string.IsNullOrEmpty(deliverableProcessID))
				{
					UpdateRolledupRequestStatus_Project(deliverableProcessID, "DELIVERABLE");
				}
				else
				{
					UpdateRolledupRequestStatus_Project(TaskID, "TASK");
				}
				// On success this returns null, or any error collected from GetTask or
				// UpdateProcess. An error from UpdateParentActivityStartMode that is set into
				// retVal after the early returns is not returned.
				return strExceptionXML;
			}
			catch (Exception ex)  {
				// Any exception, including a missing node or a bad number in the fetched tree,
				// ends here with the MWBENGINE_TASK_UPDATETASKFAILED entry and a trace-log record.
				ALEngineErrorObj.AppendError("MWBENGINE_TASK_UPDATETASKFAILED",this.GetType().ToString(), "UpdateTask", ex, null);
				strExceptionXML = ALEngineError.PrepareExceptionXML(ex);
				ExceptionTracing.LogError(TenantName, strExceptionXML);
				strExceptionXML = ALEngineErrorObj.ErrorCollectionXML;
				return strExceptionXML;
			}
		}

		public string UpdateStep(bool CalculateTimeLine, bool Check_IsSubmissionValid, bool CalculatePercentDone,  ref string StepXML) {
			ProcessManagerInterfaceClass objPMInterface = null;
			string retVal = null;
			string strExceptionXML = null;
			try {
				objPMInterface = new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
				// Passes all three flags and StepXML straight to UpdateActivity. StepXML goes by
				// reference, so any change UpdateActivity makes reaches the caller.
				retVal = objPMInterface.UpdateActivity(CalculateTimeLine, Check_IsSubmissionValid, CalculatePercentDone, ref StepXML);
				if (retVal != null) {
					// The failure entry uses the code MWBENGINE_STEP_UPDATESTEPFAILED, with
					// UpdateActivity's text as detail.
					ALEngineErrorObj.AppendError("MWBENGINE_STEP_UPDATESTEPFAILED",this.GetType().ToString(), "UpdateStep", null, retVal);
					strExceptionXML = ALEngineErrorObj.ErrorCollectionXML;
				}
				return strExceptionXML;
			}
			catch (Exception ex) {
				ALEngineErrorObj.AppendError("MWBENGINE_STEP_UPDATESTEPFAILED",this.GetType().ToString(), "UpdateStep", ex, null);
				strExceptionXML = ALEngineError.PrepareExceptionXML(ex);
				ExceptionTracing.LogError(TenantName, strExceptionXML);
				strExceptionXML = ALEngineErrorObj.ErrorCollectionXML;
				return strExceptionXML;
			}
		}
		/// <summary>
		/// string CalculateTimeLine(string ProcessID,DateTime StartDate,out string ReturnXML,out string TotalProcessDuration,out DateTime ProcessDueDate);
		///     <CALCULATETIMELINE_CALCULATETIMELINEFAILED/>
		/// </summary>
		public string CalculateTimeLine(string ProcessID,System.DateTime StartDate, out string ReturnXML, out string TotalProcessDuration, out System.DateTime ProcessDueDate)
		{			
			string retVal = null;
			string strExceptionXML = null;
			ProcessManagerInterfaceClass objPMInterface =null;

			try {
				// ReturnXML is set to null here and not assigned again in this method.
				ReturnXML = null;
				objPMInterface = new ProcessManagerInterfaceClass(base.SessionID, base.UserID, base.Language, base.TenantName);
				// The duration and due date come straight from NewCalculateTimeLine's out
				// parameters, and a non-null result means failure.
				retVal = objPMInterface.NewCalculateTimeLine(ProcessID, StartDate, out TotalProcessDuration, out ProcessDueDate);
				if (retVal != null) {
					ALEngineErrorObj.AppendError("MWBENGINE_CALCULATETIMELINE_CALCULATETIMELINEFAILED", this.GetType().ToString(),
						"CalculateTimeLine", null, retVal);
					strExceptionXML = ALEngineErrorObj.ErrorCollectionXML;
				}
				return strExceptionXML;
			}
			catch (Exception ex) {
				ALEngineErrorObj.AppendError("MWBENGINE_CALCULATETIMELINE_CALCULATETIMELINEFAILED",this.GetType().ToString(), "CalculateTimeLine", ex, null);
				strExceptionXML = ALEngineError.PrepareExceptionXML(ex);
				ExceptionTracing.LogError(TenantName, strExceptionXML);
				strExceptionXML = ALEngineErrorObj.ErrorCollectionXML;
				// Out parameters must be assigned on every path, and an exception may occur before
				// NewCalculateTimeLine sets them. The catch therefore supplies null and year 1.
				ReturnXML = null;
				TotalProcessDuration = null;
				ProcessDueDate = new System.DateTime(1, 1, 1);
				return strExceptionXML;
			}
		}
	}
}
