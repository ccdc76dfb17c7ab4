/*
 * Attaches a child workflow process to a parent process as a SubFlow activity and returns the
 * parent update as an ENTITY/UPDATEDATA operation. AssociateProcess reads the parent through
 * ProcessManagerInterfaceClass and the child's definition from InputXML. It builds a replacement
 * WORKFLOWPROCESS fragment in a scratch document: the new activity, reworked transitions and the
 * parent's finish activity with a new sequence number. Transition wiring is handed to
 * RemoveTransitionFromStartAndEnd and then to either AppendActivityToPredecessors or
 * AppendActivityBetweenStartandEnd. GetNextSequenceNumber supplies the sequence number. The return
 * value is null unless a step reported a failure, in which case it is that step's message or the
 * engine's error collection XML.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using System.Text;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using System.IO;

using System.Xml.XPath;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
		/// <summary>
		/// Associate_Task_Deliverable is compared upper-cased against "DELIVERABLE" and "TASK", so
		/// any casing selects the same path. InputXML is rewritten through ref only on the TASK
		/// path. ActivityID always receives the new activity's id once it is chosen.
		/// ActivityInfoList, ProcessStartDate and ProjectID are filled only when CalculateTimeLine
		/// is true.
		/// </summary>
		string AssociateProcess(ref string InputXML, string ParentProcessID,string ProcessID,string ListOfPredecessors,string Associate_Task_Deliverable, bool CalculateTimeLine,string AdditionalInfo, out string DefaultActivityOperationXML, out List<ActivityInfo> ActivityInfoList, out DateTime ProcessStartDate, out ulong ActivityID, out string ProjectID)
        {
            
			ProcessManagerInterfaceClass objProcessMgr = null;
			string Output = null;
            string ErrMsg = null;
            XmlDocument LookUpInputDoc = null;
            XmlDocument ProcessDefDoc = null;
            XmlDocument TransDoc = null;
			XmlDocument objTempXMLDoc = null;
            XmlNode LookUpDataNode = null;
            XmlNode ProcessQualifierNode = null;
            XmlNode ActivityIdNode = null;
            XmlElement ActivityNameNode = null;
            XmlNode FinishModeNode = null;
            XmlNode ActivityImplNode = null;
            XmlElement ActivityInfoNode = null;           
            XmlNode PackageIdNode = null;
            XmlNode TransAssociationNode = null;
            XmlNode tmpParentProcessNode = null;
            XmlElement tmpSubFlowIDNode = null;
            XmlElement objInformationNode = null;
            XmlNode objParentProcessNode = null;
            XmlNode objWorkFlowProParentNode = null;
            XmlElement objActivityNode = null;
            XmlNode objSubFlowActInfoNode = null;
			XmlNode objParentActivityNode = null;
			XmlNode objSubFlowIDNode = null;
			XmlNodeList objTransNodeList = null;
            XmlNode Date = null;
            String LookUpStr = null;
            String strProcessQualifier = null;
            String strTransXML = null;
            string StrTransIdxml = null;
            string ProcesssName = null;
            StringBuilder strLookUpXml = null;
            StringBuilder strProParent = null;
            XmlNode finishActivityNode = null;
            string strAscProcess = null;
            ActivityInfo objActInfo = null;
            int day;
            int month;
            int year;
            bool startDateLocked = false;
            XPathDocument xRoot = null;
            XPathNavigator xRootNav = null;
            XPathNavigator xActivity = null;
            XPathNavigator xActualParameters = null;
            StringBuilder objActualParam = null;
            string objPackDoc = null;
            // The three definition ids stay "0" when the package lookup fails or finds no matching
            // definition, and they are still written into ACTIVITYINFORMATION in that form.
            string PackageDefinitionID = "0";
            string ProcessDefinitionID = "0";
            string ActivityDefinitionID = "0";
            XmlNode objActualParametersNode = null;
            string strProDefId = null;
            string Process_Def_ID = null;

            string strGraphicsInfo = null;
            // Each out parameter is assigned before the try block so that every early return,
            // including the error returns, leaves it defined; ProcessStartDate starts as
            // DateTime.MinValue.
            DefaultActivityOperationXML = null;
            ActivityInfoList = null;
            ProcessStartDate = new System.DateTime();
            ActivityID = 0;
            ProjectID = null;


			ALCommon objApplCommon = null;
            string GetValues = null;
			// owner is filled only on the TASK path, from the parent's deliverable manager, and is
			// handed to CreateDefaultActivity.
			string owner = String.Empty;
			XmlNode outerGraNode = null;

            try
            {
                LookUpInputDoc = new XmlDocument();
                ProcessDefDoc = new XmlDocument();              
				objTempXMLDoc = new XmlDocument();
                TransDoc = new XmlDocument();                
                strLookUpXml = new StringBuilder();
                strProParent = new StringBuilder(); 
                objProcessMgr = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
				owner = string.Empty;
                //1. Get Parent Process def
                if (Associate_Task_Deliverable.ToUpper() == "DELIVERABLE")
                {
                    // For a deliverable, the lookup template asks only for the parent's
                    // activities: ids, names, start and end flags, sequence numbers and graphics
                    // info.
                    strLookUpXml.Append(@"<ASSOCIATION>
													<PROCESS_ACTIVITY Type='RELATION'>
														<ACTIVITYID/>
														<ACTIVITYNAME/>
														<STARTACTIVITY/>
														<ENDACTIVITY/>
														<SEQUENCENUMBER/>
                                                        <ACTIVITY_INFORMATION Type='RELATION'>
                                                            <GRAPHICSINFO/>	
                                                        </ACTIVITY_INFORMATION>										
													</PROCESS_ACTIVITY>									
												</ASSOCIATION>");
                }
                else
                {
                    // Any other value, TASK included, also requests the deliverable manager's
                    // USERID and the parent's transitions. It further requests the parent's own
                    // SUBFLOWACTIVITY, meaning the activity id, start date and enclosing process
                    // under which the parent itself runs.
                    strLookUpXml.Append(@"<ASSOCIATION>
													<PROCESS_ACTIVITY Type='RELATION'>
														<ACTIVITYID/>
														<ACTIVITYNAME/>
														<STARTACTIVITY/>
														<ENDACTIVITY/>
														<SEQUENCENUMBER/>
                                                        <ACTIVITY_INFORMATION Type='RELATION'>
                                                            <GRAPHICSINFO/>	
                                                        </ACTIVITY_INFORMATION>			
													</PROCESS_ACTIVITY>
                                                <DELIVERABLEMANAGER Type='RELATION'>
                                                    <USERID/>
                                                </DELIVERABLEMANAGER>
														<SUBFLOWACTIVITY Type='RELATION'>
															<ACTIVITYID/>
															<ACTIVITYNAME/>
															<STARTDATE/>
															<PROCESS_ACTIVITY Type='RELATION'>
																<PROCESSNAME/>
																<WORKFLOWPROCESSID/>																
															</PROCESS_ACTIVITY>
														</SUBFLOWACTIVITY>
                                                <PROCESS_TRANSITION Type='RELATION'>
                                                    <TRANSITIONID/>
                                                    <FROMACTIVITY Type='RELATION'>
                                                        <ACTIVITYID/>
                                                    </FROMACTIVITY>
                                                    <TOACTIVITY Type='RELATION'>
                                                        <ACTIVITYID/>
                                                    </TOACTIVITY>
                                                </PROCESS_TRANSITION>
											</ASSOCIATION>");
                }
                // Process-level fields fetched with the association are the parent's id and its
                // STARTDATE; the DELIVERABLE timeline branch reads that STARTDATE.
                strProParent.Append(@"<WORKFLOWPROCESS>
											<WORKFLOWPROCESSID/>
											<STARTDATE/>
										</WORKFLOWPROCESS>");
                // GetProcess fills LookUpStr and returns null on success. A non-numeric
                // ParentProcessID makes Convert.ToUInt64 throw into the catch block before the
                // call is made.
                Output = objProcessMgr.GetProcess(Convert.ToUInt64(ParentProcessID), strLookUpXml.ToString(), strProParent.ToString(), ref LookUpStr);
                if (Output != null)
                {
                    // Only "TASK" maps to the parent-deliverable error code; every other value is
                    // reported as a failure to read the parent project.
                    if (Associate_Task_Deliverable.ToUpper() == "TASK")
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETPARENTDELIVERABLEFAILED", this.GetType().ToString(), "AssociateProcess", null, Output);
                        return ErrMsg = ALEngineErrorObj.ErrorCollectionXML;
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_GETPARENTPROJECTFAILED", this.GetType().ToString(), "AssociateProcess", null, Output);
                        return ErrMsg = ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                LookUpInputDoc = null ; 
				LookUpInputDoc = new XmlDocument();

                // The lookup result must have a WORKFLOWPROCESS root; otherwise LookUpDataNode is
                // null and the next SelectSingleNode throws into the catch block.
                LookUpInputDoc.LoadXml(LookUpStr);
                LookUpDataNode = LookUpInputDoc.SelectSingleNode("WORKFLOWPROCESS");

				// The match is on the text being exactly 'True', so a value such as 'true' is not
				// found. The node found here is re-emitted later with a new sequence number.
				finishActivityNode = LookUpDataNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text() = 'True']");

                // InputXML supplies the new activity's values from the child process: name,
                // description, status, dates, lock flag, finish mode, duration and cost.
                ProcessDefDoc.LoadXml(InputXML);
               	ProcessQualifierNode = ProcessDefDoc.SelectSingleNode("WORKFLOWPROCESS");

				// This node exists only when the parent itself runs as a sub-flow of another
				// process. objSubFlowIDNode then gives the parent's own activity id for the
				// timeline, and tmpParentProcessNode gives the enclosing process used for
				// ProjectID.
				if(LookUpDataNode.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY") != null)
				{
					objSubFlowIDNode = LookUpDataNode.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY");
					tmpParentProcessNode = objSubFlowIDNode.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
				}

                // objTempXMLDoc gathers the whole update for the parent: a WORKFLOWPROCESS keyed
                // by ParentProcessID, with the relation element, the PROCESS_ACTIVITY block,
                // transitions and actual parameters appended below.
                objParentProcessNode = objTempXMLDoc.CreateElement("WORKFLOWPROCESS");
                objTempXMLDoc.AppendChild(objParentProcessNode);
				
				// Only the exact text "1" counts as locked. Any other text, or a missing node,
				// leaves startDateLocked false, which is written back as "0".
				XmlNode startDateLockedNode = ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED");				
				if(startDateLockedNode != null)
				{
					startDateLocked = startDateLockedNode.InnerText == "1" ? true : false;
				}

				// The parent's PROCESSDEFINITIONID is required, and a missing node throws here.
				// The child's Process_Def_ID is optional and may stay null.
				strProDefId = LookUpDataNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;
				if(ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID") != null)
				{
					Process_Def_ID = ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;
				}
                objWorkFlowProParentNode = objTempXMLDoc.CreateElement("WORKFLOWPROCESSID");
                objWorkFlowProParentNode.InnerText = ParentProcessID;
                objParentProcessNode.AppendChild(objWorkFlowProParentNode);
                // On the DELIVERABLE path the child's WORKFLOWPROCESSID is required. On the other
                // path the task falls back to ProcessID, and if both are missing the element is
                // appended empty.
                if (Associate_Task_Deliverable.ToUpper() == "DELIVERABLE")
                {
					XmlElement ProjectDeliverableNode = objTempXMLDoc.CreateElement("PROJECT_DELIVERABLE");
					ProjectDeliverableNode.SetAttribute("TYPE", "RELATION");
					ProjectDeliverableNode.InnerText = ProcessQualifierNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
					objParentProcessNode.AppendChild(ProjectDeliverableNode);
				}
				else
				{
					XmlElement ProjectTaskNode = objTempXMLDoc.CreateElement("DELIVERABLE_TASK");
					ProjectTaskNode.SetAttribute("TYPE", "RELATION");
					if(ProcessQualifierNode.SelectSingleNode("WORKFLOWPROCESSID") !=null)
					{
						ProjectTaskNode.InnerText = ProcessQualifierNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
					}
					else if (!string.IsNullOrEmpty(ProcessID))
					{
						ProjectTaskNode.InnerText = ProcessID;
					}
					objParentProcessNode.AppendChild(ProjectTaskNode);
                }

                // Read the package definition to find the definition ids and actual parameters of the sub flow
                if (Associate_Task_Deliverable.ToUpper() == "DELIVERABLE")
                {
                    objActualParam = new StringBuilder();
                    Output = objProcessMgr.GetPackageDefinitionByName("PROJECT PACKAGE", ref objPackDoc);
                    // No error is raised when the package lookup fails. The ids stay "0",
                    // xActivity stays null so the later values fall back to their defaults, and
                    // the failure string remains in Output.
                    if (Output == null)
                    {
                        xRoot = new XPathDocument(new StringReader(objPackDoc));
                        xRootNav = xRoot.CreateNavigator();
                        PackageDefinitionID = xRootNav.SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGEDEFINITIONID").Value;
                        xRootNav = xRootNav.SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + strProDefId + "']");
                        if (xRootNav != null)
                        {
                            ProcessDefinitionID = strProDefId;
                            // On the deliverable path the activity search is skipped when the
                            // child has no definition id, so ActivityDefinitionID stays "0".
                            if (!string.IsNullOrEmpty(Process_Def_ID))
                            {
                                xActivity = xRootNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PROCESSREFID='" + Process_Def_ID + "']");
                                if (xActivity != null)
                                {
                                    ActivityDefinitionID = xActivity.SelectSingleNode("ACTIVITYID").Value;
                                    xActualParameters = xActivity.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/ACTUALPARAMETERS");
                                    if (xActualParameters != null)
                                    {
                                        objActualParam.Append(xActualParameters.OuterXml);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (Associate_Task_Deliverable.ToUpper() == "TASK")
                {
                    objActualParam = new StringBuilder();
                    Output = objProcessMgr.GetPackageDefinitionByName("DELIVERABLE PACKAGE", ref objPackDoc);
                    if (Output == null)
                    {
                        xRoot = new XPathDocument(new StringReader(objPackDoc));
                        xRootNav = xRoot.CreateNavigator();
                        PackageDefinitionID = xRootNav.SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGEDEFINITIONID").Value;
                        xRootNav = xRootNav.SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + strProDefId + "']");
                        if (xRootNav != null)
                        {
                            ProcessDefinitionID = strProDefId;
                            // On the task path the search runs even when Process_Def_ID is null;
                            // the concatenation then compares PROCESSREFID with an empty string.
                            xActivity = xRootNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PROCESSREFID='" + Process_Def_ID + "']");
                            if (xActivity != null)
                            {
                                ActivityDefinitionID = xActivity.SelectSingleNode("ACTIVITYID").Value;
                                xActualParameters = xActivity.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/ACTUALPARAMETERS");
                                if (xActualParameters != null)
                                {
                                    objActualParam.Append(xActualParameters.OuterXml);
                                }
                            }
                        }
                    }
                    // If the parent has no DELIVERABLEMANAGER/USER/USERID, SelectSingleNode
                    // returns null and this line throws into the catch block.
                    owner = LookUpDataNode.SelectSingleNode("DELIVERABLEMANAGER/USER/USERID").InnerText;
                }

                //2. Build Parent Process Information in ProcessDef doc
                objActivityNode = objTempXMLDoc.CreateElement("PROCESS_ACTIVITY");
                // This PROCESS_ACTIVITY relation holds the new sub-flow ACTIVITY and, further
                // down, the modified finish activity.
                objActivityNode.SetAttribute("TYPE", "RELATION"); 
                objParentProcessNode.AppendChild(objActivityNode);

                objSubFlowActInfoNode = objTempXMLDoc.CreateElement("ACTIVITY");
                objActivityNode.AppendChild(objSubFlowActInfoNode);

                //Use the activity id passed in the additional info when that tag exists
                if (!String.IsNullOrEmpty(AdditionalInfo))
                {
                    // Convert.ToUInt64 throws on text that is not numeric, which sends control to
                    // the catch block. An empty tag, a missing tag, or a null or empty
                    // AdditionalInfo all fall back to UniqueID.Read.
                    string GetActivityID = ALCommon.GetInnerValue(ref AdditionalInfo, "<ACTIVITYID>", "</ACTIVITYID>");
                    if (!string.IsNullOrEmpty(GetActivityID))
                    {
                        ActivityID = Convert.ToUInt64(GetActivityID);
                    }
                    else
                    {
                        UniqueID.Read(ref ActivityID);
                    }
                }
                else
                {
                    UniqueID.Read(ref ActivityID);
                }

                ActivityIdNode = objTempXMLDoc.CreateElement("ACTIVITYID");
                ActivityIdNode.InnerText = ActivityID.ToString();
                objSubFlowActInfoNode.AppendChild(ActivityIdNode);

                // Name, description and status are copied only when present and non-empty.
                // Otherwise ProcesssName stays null and is passed that way to the transition
                // helpers.
                if ((ProcessQualifierNode.SelectSingleNode("PROCESSNAME") != null) && (ProcessQualifierNode.SelectSingleNode("PROCESSNAME").InnerText != ""))
                {
                    ActivityNameNode = objTempXMLDoc.CreateElement("ACTIVITYNAME");
                    ActivityNameNode.InnerText = ProcessQualifierNode.SelectSingleNode("PROCESSNAME").InnerText;     
					ProcesssName =  ProcessQualifierNode.SelectSingleNode("PROCESSNAME").InnerText;              
                    objSubFlowActInfoNode.AppendChild(ActivityNameNode);
                }
                if ((ProcessQualifierNode.SelectSingleNode("DESCRIPTION") != null) && (ProcessQualifierNode.SelectSingleNode("DESCRIPTION").InnerText != ""))
                {
                    ActivityNameNode = objTempXMLDoc.CreateElement("DESCRIPTION");
                    ActivityNameNode.InnerText = ProcessQualifierNode.SelectSingleNode("DESCRIPTION").InnerText;
                    objSubFlowActInfoNode.AppendChild(ActivityNameNode);
                }
                if ((ProcessQualifierNode.SelectSingleNode("STATUS") != null) && (ProcessQualifierNode.SelectSingleNode("STATUS").InnerText != ""))
                {
                    ActivityNameNode = objTempXMLDoc.CreateElement("STATUS");
                    ActivityNameNode.InnerText = ProcessQualifierNode.SelectSingleNode("STATUS").InnerText;
                    objSubFlowActInfoNode.AppendChild(ActivityNameNode);
                }
                // The sub-flow is never flagged as a start or end activity, so those roles stay
                // with the parent's existing activities.
                ActivityNameNode = objTempXMLDoc.CreateElement("STARTACTIVITY");
                ActivityNameNode.InnerText = "False";
                objSubFlowActInfoNode.AppendChild(ActivityNameNode);

                ActivityNameNode = objTempXMLDoc.CreateElement("ENDACTIVITY");
                ActivityNameNode.InnerText = "False";
                objSubFlowActInfoNode.AppendChild(ActivityNameNode);

                // A date is copied whole, with its child elements, only when it has content; an
                // empty STARTDATE or DUEDATE is left out.
                if ((ProcessQualifierNode.SelectSingleNode("STARTDATE") != null) && (ProcessQualifierNode.SelectSingleNode("STARTDATE").HasChildNodes))
                {
                    objSubFlowActInfoNode.AppendChild(objTempXMLDoc.ImportNode(ProcessQualifierNode.SelectSingleNode("STARTDATE"), true));
                }

                if ((ProcessQualifierNode.SelectSingleNode("DUEDATE") != null) && (ProcessQualifierNode.SelectSingleNode("DUEDATE").HasChildNodes))
                {
                    objSubFlowActInfoNode.AppendChild(objTempXMLDoc.ImportNode(ProcessQualifierNode.SelectSingleNode("DUEDATE"), true));
                }

                // These two fixed markers are what make the activity run the child process as a
                // sub-flow rather than as a plain step.
                ActivityImplNode = objTempXMLDoc.CreateElement("ACTIVITYTYPE");
                ActivityImplNode.InnerText = "Implementation";
                objSubFlowActInfoNode.AppendChild(ActivityImplNode);

                ActivityImplNode = objTempXMLDoc.CreateElement("IMPLEMENTATIONTYPE");
                ActivityImplNode.InnerText = "SubFlow";
                objSubFlowActInfoNode.AppendChild(ActivityImplNode);

				// The helper reads the transitions fetched for the parent. The children of its
				// result's root element are imported one by one into the update, and a null or
				// empty result adds nothing.
				RemoveTransitionFromStartAndEnd(LookUpDataNode, out StrTransIdxml);
				if (StrTransIdxml != null && StrTransIdxml != "")
                {
                    TransDoc.LoadXml(StrTransIdxml) ;
                    TransAssociationNode = TransDoc.DocumentElement;
                    objTransNodeList = TransAssociationNode.ChildNodes;
                    foreach (XmlNode tmpTransNode in objTransNodeList)
                    {
                        objParentProcessNode.AppendChild(objTempXMLDoc.ImportNode(tmpTransNode, true));
                    }
                }

                // ACTIVITYINFORMATION collects the scheduling settings: start mode, lock flag,
                // finish mode, duration, zeroed progress fields, definition ids, cost and
                // graphics.
                objInformationNode = objTempXMLDoc.CreateElement("ACTIVITY_INFORMATION");
                objInformationNode.SetAttribute("TYPE", "RELATION"); 
                objSubFlowActInfoNode.AppendChild(objInformationNode);

                objParentActivityNode = objTempXMLDoc.CreateElement("ACTIVITYINFORMATION");
                objInformationNode.AppendChild(objParentActivityNode);

                PackageIdNode = objTempXMLDoc.CreateElement("STARTMODE");
                // Start mode comes from the matched activity definition and falls back to "Manual"
                // when no definition was matched or it has no STARTMODE.
                if (xActivity != null && xActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE") != null)
                {
                    PackageIdNode.InnerText = xActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE").Value;
                }
                else
                {
                    PackageIdNode.InnerText = "Manual";
                }
                objParentActivityNode.AppendChild(PackageIdNode);

                XmlNode objStartDateLockedNode = objTempXMLDoc.CreateElement("STARTDATELOCKED");
                if (startDateLocked == true)
                {
                    objStartDateLockedNode.InnerText = "1";
                }
                else
                {
                    objStartDateLockedNode.InnerText = "0";
                }
                objParentActivityNode.AppendChild(objStartDateLockedNode);


                // A non-empty FINISHMODE on the child wins, then the matched definition's value,
                // then "Manual". FINISHMODE and COST are read under WORKFLOWPROCESSINFORMATION,
                // whereas STARTDATELOCKED and DURATION come from WORKFLOWPROCESSINFO.
                if ((ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFORMATION/FINISHMODE") != null) && (ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFORMATION/FINISHMODE").InnerText != ""))
                {
                    FinishModeNode = objTempXMLDoc.CreateElement("FINISHMODE");
                    FinishModeNode.InnerText = ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFORMATION/FINISHMODE").InnerText;
                    objParentActivityNode.AppendChild(FinishModeNode);
                }
                else
                {
                   
                    FinishModeNode = objTempXMLDoc.CreateElement("FINISHMODE");
                    if (xActivity != null && xActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/FINISHMODE") != null)
                    {
						FinishModeNode.InnerText = xActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/FINISHMODE").Value;
                    }
                    else
                    {
                        FinishModeNode.InnerText = "Manual";
                    }
                    objParentActivityNode.AppendChild(FinishModeNode);
                }

                objApplCommon = new ALCommon();
                // The tenant's default step duration is fetched every time but used only when the
                // child has no DURATION. A null setting converts to 0 days, and text that is not
                // numeric throws into the catch block.
                objApplCommon.GetTenantSetting(TenantName, "CONFIGURATION/DATECALCULATION/DEFAULTSTEPDURATION", ref GetValues);
                if ((ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION") != null) && (ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").InnerText != ""))
                {
                    ActivityInfoNode = objTempXMLDoc.CreateElement("DURATION");
                    // The child's DURATION text is copied unchanged, whereas the tenant default is
                    // in days and goes through ConvertDaysToMinutes.
                    ActivityInfoNode.InnerText = ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").InnerText;
                    objParentActivityNode.AppendChild(ActivityInfoNode);
                }
                else
                {
                    long GetMinutes = 0; 
                    GetMinutes = objProcessMgr.ConvertDaysToMinutes(Convert.ToInt64(GetValues));
                    ActivityInfoNode = objTempXMLDoc.CreateElement("DURATION");
                    ActivityInfoNode.InnerText = GetMinutes.ToString();
                    objParentActivityNode.AppendChild(ActivityInfoNode);                    
                }
                // A newly attached sub-flow starts with zero slack, zero completed duration and
                // zero percent done.
                ActivityInfoNode = objTempXMLDoc.CreateElement("SLACKTIME");
                ActivityInfoNode.InnerText = "0";
                objParentActivityNode.AppendChild(ActivityInfoNode);
                ActivityInfoNode = objTempXMLDoc.CreateElement("COMPLETEDDURATION");
                ActivityInfoNode.InnerText = "0";
                objParentActivityNode.AppendChild(ActivityInfoNode);
                ActivityInfoNode = objTempXMLDoc.CreateElement("PERCENTDONE");
                ActivityInfoNode.InnerText = "0";
                objParentActivityNode.AppendChild(ActivityInfoNode);
                // Adding to InnerXml serializes the existing children and re-parses them together
                // with the three definition-id elements, so the earlier elements keep their order
                // and content.
                objParentActivityNode.InnerXml += @"<PACKAGEDEFINITIONID>" + PackageDefinitionID + @"</PACKAGEDEFINITIONID>
                                                 <PROCESSDEFINITIONID>" + ProcessDefinitionID + @"</PROCESSDEFINITIONID>
                                                 <ACTIVITYDEFINITIONID>" + ActivityDefinitionID + @"</ACTIVITYDEFINITIONID>";
                if ((ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFORMATION/COST") != null) && (ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFORMATION/COST").HasChildNodes))
                {
                    objParentActivityNode.AppendChild(objTempXMLDoc.ImportNode(ProcessQualifierNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFORMATION/COST"), true));
                }

                // With AdditionalInfo, CheckForGraphicsInfo takes the graphics from that text.
                // Without it, the graphics are built from the matched activity definition, and
                // xActivity may be null there.
                if (!String.IsNullOrEmpty(AdditionalInfo))
                {
                    strGraphicsInfo = CheckForGraphicsInfo(AdditionalInfo);
                }
                else
                {
                    strGraphicsInfo = objProcessMgr.GetActivityGraphicInformationNode(xActivity, false, false);
                }
				// Stripping the GRAPHICSINFO tags and rewrapping the markup leaves exactly one
				// wrapper, whichever source supplied it. A null result from either source throws
				// here.
				strGraphicsInfo = strGraphicsInfo.Replace("<GRAPHICSINFO>", "");
                strGraphicsInfo = strGraphicsInfo.Replace("</GRAPHICSINFO>", "");
                outerGraNode = objTempXMLDoc.CreateElement("GRAPHICSINFO");
                outerGraNode.InnerXml = strGraphicsInfo;

                // This same GRAPHICSINFO node is handed to the transition helpers below.
                objParentActivityNode.AppendChild(outerGraNode);

                // SUBFLOWACTIVITY names the child process the activity runs, using the same
                // fallback order as the relation element: WORKFLOWPROCESSID first, then ProcessID.
                tmpSubFlowIDNode = objTempXMLDoc.CreateElement("SUBFLOWACTIVITY");
                tmpSubFlowIDNode.SetAttribute("TYPE", "RELATION"); 
                if (ProcessQualifierNode.SelectSingleNode("WORKFLOWPROCESSID") != null)
                {
                    tmpSubFlowIDNode.InnerText = ProcessQualifierNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
                }
                else if (!string.IsNullOrEmpty(ProcessID))
                {
                    tmpSubFlowIDNode.InnerText = ProcessID;
                }
                objSubFlowActInfoNode.AppendChild(tmpSubFlowIDNode);

                // Only a null list selects placement between the parent's start and end, so an
                // empty string still takes the predecessor path. Either helper returns its
                // transition markup through strTransXML.
                if (ListOfPredecessors != null)
                {
                    AppendActivityToPredecessors(ListOfPredecessors, LookUpDataNode, ActivityID, ProcesssName, outerGraNode, ref strTransXML);
                }
                else
                {
                    AppendActivityBetweenStartandEnd(LookUpDataNode, ActivityID, ProcesssName, outerGraNode, ref strTransXML);
                }


                // The new transitions go into one PROCESS_TRANSITION relation, added after any
                // transitions imported from RemoveTransitionFromStartAndEnd.
                if (strTransXML != null && strTransXML != "")
                {
                    ActivityInfoNode = objTempXMLDoc.CreateElement("PROCESS_TRANSITION");
                    ActivityInfoNode.SetAttribute("TYPE", "RELATION");   
                    ActivityInfoNode.InnerXml = strTransXML;
                    objParentProcessNode.AppendChild(ActivityInfoNode);
                }

                // GetNextSequenceNumber takes the finish node by ref, and its result gives the new
                // activity its SEQUENCENUMBER; ErrMsg here holds that number, not an error. The
                // finish activity is then re-emitted marked MODIFIED with the content it has after
                // that call. Without a finish activity, no sequence number is written.
                if (finishActivityNode != null && finishActivityNode.HasChildNodes)
                {
                    ErrMsg = GetNextSequenceNumber(ref finishActivityNode);

                    ActivityInfoNode = objTempXMLDoc.CreateElement("SEQUENCENUMBER");
                    ActivityInfoNode.InnerText = ErrMsg;
                    objSubFlowActInfoNode.AppendChild(ActivityInfoNode);


                    ActivityNameNode = objTempXMLDoc.CreateElement("ACTIVITY");
                    ActivityNameNode.SetAttribute("MODIFIED", "TRUE");
                    ActivityNameNode.InnerXml = finishActivityNode.InnerXml;
                    objActivityNode.AppendChild(ActivityNameNode);
                }

				// If Associate_Task_Deliverable is neither DELIVERABLE nor TASK, objActualParam is
				// still null and this call throws into the catch block. Otherwise ACTUALPARAMETERS
				// is added only when the package lookup found them.
				if(!string.IsNullOrEmpty(objActualParam.ToString()))
				{
					objActualParametersNode = objTempXMLDoc.CreateElement("ACTUALPARAMETERS");
					objActualParametersNode.InnerXml = objActualParam.ToString();
					objParentActivityNode.AppendChild(objActualParametersNode);
				}
				// The parent update is serialized once at this point, so later changes to
				// objTempXMLDoc do not reach the operation XML.
				strProcessQualifier = objTempXMLDoc.OuterXml;

				if (Associate_Task_Deliverable.ToUpper() == "TASK")
				{
                    // For a task, the child process also receives a SUBFLOWACTIVITY copy of the
                    // new activity, and InputXML is replaced with that modified process.
                    ActivityInfoNode = ProcessDefDoc.CreateElement("SUBFLOWACTIVITY");
                    ActivityInfoNode.SetAttribute("TYPE", "RELATION"); 

                    ActivityInfoNode.InnerXml = objSubFlowActInfoNode.OuterXml;
                    ProcessQualifierNode.AppendChild(ActivityInfoNode);
                    InputXML = ProcessQualifierNode.OuterXml;
                    // WORKFLOWSUBCATEGORY is required on the child, and a missing node throws.
                    // TRACKING and DISCUSSION, in any case, get a default activity created for
                    // owner.
                    strAscProcess = ProcessQualifierNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").InnerText;
                    if ((strAscProcess.ToUpper() == "TRACKING") || (strAscProcess.ToUpper() == "DISCUSSION"))
                    {
                        Output = CreateDefaultActivity(ProcessQualifierNode, owner, out DefaultActivityOperationXML);
                        if (Output != null)
                        {
                            // A failure from CreateDefaultActivity is returned as is, and
                            // DefaultActivityOperationXML keeps whatever that call set.
                            return Output;
                        }
                        else
                        {
                            // The parent update is placed first in the batch, ahead of the default
                            // activity operations.
                            DefaultActivityOperationXML = "<OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>UPDATEDATA</METHOD><PARAM Name='INPUTXML'>" + strProcessQualifier + "</PARAM></OPERATION>" + DefaultActivityOperationXML;
                        }
                        
                    }
                    else
                    {

                        // Other subcategories emit only the single UPDATEDATA operation for the
                        // parent.
                        DefaultActivityOperationXML = "<OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>UPDATEDATA</METHOD><PARAM Name='INPUTXML'>" + strProcessQualifier + "</PARAM></OPERATION>";
                    }
                }
                else
                {
                    DefaultActivityOperationXML = "<OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>UPDATEDATA</METHOD><PARAM Name='INPUTXML'>" + strProcessQualifier + "</PARAM></OPERATION>";
                }

				//check for calculate timeline
				if (CalculateTimeLine)
				{
                    // For a deliverable, the start date is the parent's STARTDATE or, when it is
                    // empty, today. The list holds just the new activity, with the marker "1".
                    if (Associate_Task_Deliverable.ToUpper() == "DELIVERABLE")
                    {
                        Date = LookUpDataNode.SelectSingleNode("STARTDATE");
                        if (Date != null && Date.HasChildNodes)
                        {
                            // Each part must parse as an integer and together they must form a
                            // valid calendar date. Otherwise Convert.ToInt32 or the DateTime
                            // constructor throws, and the association is reported as failed.
                            day = Convert.ToInt32(Date.SelectSingleNode("DAY").InnerText);
                            month = Convert.ToInt32(Date.SelectSingleNode("MONTH").InnerText);
                            year = Convert.ToInt32(Date.SelectSingleNode("YEAR").InnerText);

                            ProcessStartDate = new DateTime(year, month, day);
                        }
                        else
                        {
                            ProcessStartDate = System.DateTime.Today;
                        }
                        ActivityInfoList = new List<ActivityInfo>();
                        objActInfo = new Welbeza.ActivityInfo(ActivityID.ToString(), "1", ProcessStartDate);
                        ActivityInfoList.Add(objActInfo);
                    }
                    else if (Associate_Task_Deliverable.ToUpper() == "TASK")
                    {

                        // For a task, the parent's own sub-flow activity, when it exists, is
                        // listed first with "1", and the new activity is listed with "2". The
                        // start date comes from the parent's sub-flow activity, or today.
                        ActivityInfoList = new List<ActivityInfo>();
                        if (objSubFlowIDNode != null)
                        {
                            objActInfo = new Welbeza.ActivityInfo(objSubFlowIDNode.SelectSingleNode("ACTIVITYID").InnerText, "1");
                            ActivityInfoList.Add(objActInfo);
                        }
                        Date = LookUpDataNode.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/STARTDATE");
                        if (Date != null && Date.HasChildNodes)
                        {
                            day = Convert.ToInt32(Date.SelectSingleNode("DAY").InnerText);
                            month = Convert.ToInt32(Date.SelectSingleNode("MONTH").InnerText);
                            year = Convert.ToInt32(Date.SelectSingleNode("YEAR").InnerText);
                            ProcessStartDate = new DateTime(year, month, day);
                        }
                        else
                        {
                            ProcessStartDate = System.DateTime.Today;
                        }

                        objActInfo = new Welbeza.ActivityInfo(ActivityID.ToString(), "2");
                        ActivityInfoList.Add(objActInfo);

                        // tmpParentProcessNode is set only when the deliverable sits under a
                        // project. Otherwise the deliverable itself is the process to re-time.
                        ProjectID = tmpParentProcessNode != null ? tmpParentProcessNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText : ParentProcessID;
                    }
				}   
                // Output still holds the result of the last call that set it; after a successful
                // package lookup that is null.
                return Output;
            }
            catch (Exception objException)
            {
                // Any exception is logged for the tenant and appended to the engine error
                // collection, whose XML is returned. This covers bad XML, missing required nodes,
                // numbers that are not numeric and invalid dates. Out parameters keep whatever
                // they held when the exception occurred.
                if (Associate_Task_Deliverable.ToUpper() == "TASK")
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_TASK_TASKASSOCIATIONWITHDELIVERABLEFAILED", this.GetType().ToString(), "AssociateProcess", objException, null);
                    // PrepareExceptionXML output is used only for the log entry; the caller
                    // receives the error collection XML instead.
                    ErrMsg = ALEngineError.PrepareExceptionXML(objException);
                    ExceptionTracing.LogError(TenantName,ErrMsg);
                    ErrMsg = ALEngineErrorObj.ErrorCollectionXML;
					owner = string.Empty;
                    return ErrMsg;
                }
                else
                {
                    // Every value other than "TASK" is reported under the deliverable-to-project
                    // code.
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_DELIVERABLEASSOCIATIONWITHPROJECTFAILED", this.GetType().ToString(), "AssociateProcess", objException, null);
                    ErrMsg = ALEngineError.PrepareExceptionXML(objException);
                    ExceptionTracing.LogError(TenantName, ErrMsg);
                    ErrMsg = ALEngineErrorObj.ErrorCollectionXML;
					owner = string.Empty;
                    return ErrMsg;
                }
            }
        }
    }

}
