/*
 * Removes successor dependencies from a workflow subflow and checks that a task's activities have
 * suitable contributors. getSuccessorTransitionsIDs searches a process, moves to the parent
 * process found under its SUBFLOWACTIVITY activity, and returns the IDs of the parent transitions
 * that leave that activity, joined by commas. removeSuccessorsForDeliverable turns such a list
 * into a WORKFLOWPROCESS update that disassociates those transitions and sends it through
 * UpdateProject. GetComponentFacetDataForMultiFileRoute and GetDocumentRequiredSetting build
 * search XML and run it through WelbezaSearch.GetHierarchialData. CheckIfContributorsAdded sets
 * flags from a task process element by task subcategory and ends by calling
 * CheckIfSelectedContributorIsValid, which gathers each activity's performer selection for
 * CheckUserGroupSelectionforActivity.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Net.Mail;
using System.Security;
using Welbeza.Diagnostic;
using Welbeza.ProcessManager;
namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
	/// <summary>                                                               
	/// <para>The major functions provided by the MarketingWorkBench Engine are:  </para>
	/// <para>a) Campaign processing                                              </para>
	/// <para>b) Project processing                                               </para>
	///   <para>c) Task processing</para>
	///  <para>d) Processing functions to handle multiple Content Handlers </para>
	/// <para>e) Processing functions to drive Notifications based on various events like when activities are completed etc. </para>
	/// </summary>
	public partial class MarketingWorkBench : ALBaseEngine
	{
		/// <summary>
		/// Searches WFProcessID and sets CurrentWFProcessNav to the returned WORKFLOWPROCESS and
		/// ParentProcessNav to the process under its SUBFLOWACTIVITY activity. It returns the IDs
		/// of the parent's transitions that start at that activity and whose target is neither a
		/// start nor an end activity, joined by commas. If the search XML is empty, the search
		/// reports errors or nothing matches, it returns an empty string and the ref navigators may
		/// keep their previous values.
		/// </summary>
		private string getSuccessorTransitionsIDs (string WFProcessID, ref XPathNavigator CurrentWFProcessNav,ref XPathNavigator ParentProcessNav )
		{
			string hierarchialSearchXML = null;
			string searchResultsXML = null;
			string ChildWFProcessID = null;
			string strParentProcessID = null;
			string  isStartActivity =null;
			string isEndActivity=null;
			StringBuilder transitionIDList = null;
			StringReader oReader = null;
			XPathDocument oXPathDocument = null;
			XPathNavigator oDocNavigator = null;
			XPathNavigator oTargetNavigator = null;
			XPathNavigator oActivityNavigator = null;
			XPathNavigator oParentactivityNavigator = null;
			XPathNodeIterator ProcessTransitionIterator = null;
			string errorXML = null;
			WelbezaSearch myWelbezaSearch = null;
			transitionIDList = new StringBuilder (25);
			// The search XML is built from WFProcessID. An empty result skips the search entirely,
			// so the method returns an empty list.
			hierarchialSearchXML = this.getSearchXMLForTransitions(WFProcessID);
			if(!string.IsNullOrEmpty(hierarchialSearchXML))
			{
				myWelbezaSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
				errorXML = myWelbezaSearch.GetHierarchialData (hierarchialSearchXML, ref searchResultsXML);
				if(string.IsNullOrEmpty(errorXML))
				{
					oReader = new StringReader(searchResultsXML);
					oXPathDocument = new XPathDocument(oReader);
					oDocNavigator = oXPathDocument.CreateNavigator();
					CurrentWFProcessNav = oDocNavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
					// The SUBFLOWACTIVITY activity holds the parent process under
					// PROCESS_ACTIVITY. Its ACTIVITYID is the value the parent's transitions use
					// to refer to it.
					oTargetNavigator = CurrentWFProcessNav.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY");
					if(oTargetNavigator != null && oTargetNavigator.HasChildren )
					{
						ChildWFProcessID = oTargetNavigator.SelectSingleNode("ACTIVITYID").Value;
						ParentProcessNav = oTargetNavigator.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
						if(ParentProcessNav != null && ParentProcessNav.HasChildren)
						{
							// The predicate compares the FROMACTIVITY ID with the subflow
							// activity's ID, so only transitions that leave that activity are
							// iterated. For example, with ID 41, a transition from 41 to 57
							// matches and one from 12 to 41 does not.
							ProcessTransitionIterator = ParentProcessNav.Select("PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID = '" + ChildWFProcessID + "']");
							while(ProcessTransitionIterator.MoveNext())
							{
								oTargetNavigator = ProcessTransitionIterator.Current;
								strParentProcessID = oTargetNavigator.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value;
								// The target is looked up among the parent's own activities. A
								// target that is not listed there is skipped and not collected.
								oActivityNavigator = ParentProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID = '" + strParentProcessID + "']");
							
								if(oActivityNavigator!=null)
								{
									isStartActivity = oActivityNavigator.SelectSingleNode("STARTACTIVITY").Value;
									isEndActivity = oActivityNavigator.SelectSingleNode("ENDACTIVITY").Value;
									// Start and end activities are compared with TRUE regardless
									// of case, so a transition into the parent's start or end
									// activity is never returned.
									if (isStartActivity.ToUpper () != "TRUE"&& isEndActivity.ToUpper () != "TRUE"  )
									{
										// Commas go only between IDs. For transitions 7 and 9 the
										// result is "7,9", with no leading or trailing comma.
										if (transitionIDList.Length > 0)
											transitionIDList.AppendFormat (",{0}", oTargetNavigator.SelectSingleNode ("TRANSITIONID").Value);
										else
											transitionIDList.Append (oTargetNavigator.SelectSingleNode ("TRANSITIONID").Value);
									}
								}
							}

						}
					}
				}
			}
		return transitionIDList.ToString();
		}

		private string removeSuccessorsForDeliverable(string SuccessorTransitionIDs, XPathNavigator WFProcessNavigator)
		{
			string[] arrTransitionID = null;
			StringBuilder oProcessSB = null;
			StringBuilder oTransitionSB = null;
			XPathNavigator oProcessActivityNav = null;
			XPathNavigator oProcessTransitionNav = null;
			XPathNavigator oTargetNavigator = null;
			string UpdateXML = null;
			string strOldData = null;
			string strTargetCommandXML = null;
			string returnErrorXML = null;
			string strFromActivityID = null;
			string strToActivityList = null;
			string[] arrToActivityID = null;
			
			// An empty input gives one empty ID. That ID matches no transition that has a
			// non-empty TRANSITIONID, so the update then carries only the process ID.
			arrTransitionID = SuccessorTransitionIDs.Split(',');

			if(arrTransitionID.Length < 1)
				return null;

			oTransitionSB = new StringBuilder(500);
			oProcessSB = new StringBuilder(1000);
			// The update document begins with the WORKFLOWPROCESSID of the navigator passed in, so
			// every relation change below applies to that process.
			oProcessSB.AppendFormat ("<WORKFLOWPROCESS>\r\n" 
										+ "                                                    <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>",
				WFProcessNavigator.SelectSingleNode ("WORKFLOWPROCESSID").Value);
    	 
			oProcessActivityNav = WFProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY");
			oProcessTransitionNav = WFProcessNavigator.SelectSingleNode("PROCESS_TRANSITION");
				
			foreach(string strTransitionID in arrTransitionID)
			{
				// IDs that are not found under PROCESS_TRANSITION are ignored. Each found
				// transition adds a DISASSOCIATE element, puts its target into the list and its
				// source into strFromActivityID.
				oTargetNavigator = oProcessTransitionNav.SelectSingleNode("TRANSITION[TRANSITIONID= '" + strTransitionID + "']");
				if(oTargetNavigator != null )
				{
					// Each match overwrites strFromActivityID, so only the source of the last
					// matched transition is checked below. Lists built by
					// getSuccessorTransitionsIDs all share one source activity, so for them this
					// is the same activity.
					strFromActivityID = oTargetNavigator.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").Value;
					// Each target ID is followed by a comma, for example "57,63,". The trailing
					// comma is removed before the list is split.
					strToActivityList =strToActivityList+oTargetNavigator.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value+",";
					oProcessSB.AppendFormat("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</PROCESS_TRANSITION>",
						oTargetNavigator.SelectSingleNode("TRANSITIONID").Value);
				}
			}//foreach(string strTransitionID in arrTransitionID)

			
			// This runs even when no transition matched, in which case strFromActivityID is null.
			// Any command XML it returns goes into the relation block.
			CheckForAtleastOneSucessor (oProcessTransitionNav, oProcessActivityNav, strFromActivityID,
				out strTargetCommandXML);

			if(! string .IsNullOrEmpty(strTargetCommandXML))
			{
				oTransitionSB.Append(strTargetCommandXML);
			}
			if(!string.IsNullOrEmpty(strToActivityList))
			{
				// The list is cut at the last comma: "57,63," becomes "57,63" and splits into 57
				// and 63, so no empty ID reaches the predecessor check.
				strToActivityList =strToActivityList.Substring(0,strToActivityList.LastIndexOf(","));
				arrToActivityID = strToActivityList.Split(',');

				foreach(string arrActivityID in arrToActivityID )
				{
					// Each target of a removed transition is checked for remaining predecessors.
					// Both the old data and the command XML it returns are appended, old data
					// first.
					CheckForAtleastOnePredecessor(oProcessTransitionNav, oProcessActivityNav, arrActivityID,
						out strOldData,out strTargetCommandXML);
				
					if(! string .IsNullOrEmpty(strOldData))
					{
						oTransitionSB.Append(strOldData);
					}
					if(! string .IsNullOrEmpty(strTargetCommandXML))
					{
						oTransitionSB.Append(strTargetCommandXML);
					}
				}
			}

			// The RELATION wrapper is added only when a check produced XML, so an update that only
			// disassociates transitions has no empty PROCESS_TRANSITION element.
			if (oTransitionSB.Length> 0)
			{
				oProcessSB.Append("<PROCESS_TRANSITION TYPE='RELATION'>");
				oProcessSB.Append(oTransitionSB.ToString());
				oProcessSB.Append("</PROCESS_TRANSITION>");
			}
			
			oProcessSB.Append("</WORKFLOWPROCESS>");

			UpdateXML = oProcessSB.ToString();
			// The finished document goes to UpdateProject by ref with the RemoveDependency
			// timeline event. Its error XML is returned unchanged.
			returnErrorXML = UpdateProject(true, MWB_TimeLineEvents.RemoveDependency,ref UpdateXML);

			return returnErrorXML;
		}

		//Changed for simultaneous based components on 27th March 2009
		//Added the functionality to include filter list
		private string GetComponentFacetDataForMultiFileRoute(string str_WorkflowProcessID, string str_RelationshipName,
			string str_ComponentAssetRShipName, string str_FacetPrimaryKey, string str_SelectedComponentIDs, string str_FilterList, ref string str_ReturnXML )
		{
			string strErrors					= null;
			StringBuilder sb_SearchXML		= null;
			WelbezaSearch oWelbezaSearch	= null;
			
			try
			{
				// The ref output is cleared first, so a call that fails before the search leaves
				// it null instead of holding an earlier value.
				str_ReturnXML		= null;
				sb_SearchXML		= new StringBuilder(500);

				// A null filter list becomes empty, so nothing is inserted between the component
				// asset RELATIONSHIP tag and its rendition relationships.
				if(string.IsNullOrEmpty(str_FilterList))
					str_FilterList = "";

				// These values are XML-escaped because they are placed into element text and
				// quoted attribute values. str_FilterList is not escaped, because it is inserted
				// as markup.
				str_WorkflowProcessID = SecurityElement.Escape(str_WorkflowProcessID);
				str_RelationshipName = SecurityElement.Escape(str_RelationshipName);
				str_ComponentAssetRShipName = SecurityElement.Escape(str_ComponentAssetRShipName);
				str_FacetPrimaryKey = SecurityElement.Escape(str_FacetPrimaryKey);
				str_SelectedComponentIDs = SecurityElement.Escape(str_SelectedComponentIDs);

				// The search selects the process by ID together with its annotation method and
				// climbs DELIVERABLE_TASK bottom-up. It then follows str_RelationshipName filtered
				// to the selected IDs, and finally the component asset relationship with the
				// preview and original renditions and their files. The IDs are wrapped in
				// parentheses for IN, so "101,102" becomes "(101,102)".
				sb_SearchXML.Append(@"<SEARCH>
	                                        <SESSIONINFO UserID='" + base.UserID.ToString() + "' TenantName='" + this.TenantName + "' Language='" + this.Language + "'/>"
										+ @"<TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <TARGETENTITY>
		                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                        <SELECTLIST>
			                                        <EXPRESSION>
				                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                        </EXPRESSION>
		                                        </SELECTLIST>
                                                <FILTERLIST>
			                                        <FILTER>
				                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>" + str_WorkflowProcessID + @"</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>
                                                <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                                    <SELECTLIST>                                                        
                                                        <EXPRESSION>
                                                            <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
                                                            <ALIAS>ANNOTATIONMETHOD</ALIAS>
                                                        </EXPRESSION>                                                            
                                                    </SELECTLIST>
                                                </RELATIONSHIP>     
                                                <RELATIONSHIP NAME='DELIVERABLE_TASK' HIERARCHY='BOTTOMUP'>
                                                    <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
                                                    <RELATIONSHIP NAME='" + str_RelationshipName + @"'><SELECTLIST>
			                                                 <EXPRESSION>
				                                                <FIELDNAME>" + str_FacetPrimaryKey + @"</FIELDNAME>
				                                                <ALIAS>" + str_FacetPrimaryKey + @"</ALIAS>
			                                                 </EXPRESSION>
                                                        </SELECTLIST>
                                                        <FILTERLIST>
		                                                    <FILTER>
			                                                    <EXPRESSION>" + str_FacetPrimaryKey + @"</EXPRESSION>
			                                                    <OPERATOR>IN</OPERATOR>
			                                                    <EXPRESSIONVALUE>(" + str_SelectedComponentIDs + @")</EXPRESSIONVALUE>
			                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                    </FILTER>
	                                                    </FILTERLIST>
                                                        <RELATIONSHIP NAME='" + str_ComponentAssetRShipName + @"'>" 
															+ str_FilterList + @"<RELATIONSHIP NAME='DIGITALASSET_CURRENTPREVIEWRENDITION'>
                                                                    <SELECTLIST>
                                                                        <EXPRESSION>
			                                                                <FIELDNAME>NAME</FIELDNAME>
			                                                                <ALIAS>NAME</ALIAS>
		                                                                </EXPRESSION>
                                                                        <EXPRESSION>
			                                                                <FIELDNAME>FILESIZE</FIELDNAME>
			                                                                <ALIAS>FILESIZE</ALIAS>
		                                                                </EXPRESSION>
                                                                        <EXPRESSION>
			                                                                <FIELDNAME FileRequired='YES'>ACTUALFILE</FIELDNAME>
			                                                                <ALIAS>ACTUALFILE</ALIAS>
		                                                                </EXPRESSION>
                                                                    </SELECTLIST>
                                                               </RELATIONSHIP>
                                                              <RELATIONSHIP NAME='DIGITALASSET_CURRENTORIGINALRENDITION'>
                                                                <SELECTLIST>
                                                                        <EXPRESSION>
			                                                                <FIELDNAME>NAME</FIELDNAME>
			                                                                <ALIAS>NAME</ALIAS>
		                                                                </EXPRESSION>
                                                                        <EXPRESSION>
			                                                                <FIELDNAME>FILESIZE</FIELDNAME>
			                                                                <ALIAS>FILESIZE</ALIAS>
		                                                                </EXPRESSION>
                                                                        <EXPRESSION>
			                                                                <FIELDNAME FileRequired='YES'>ACTUALFILE</FIELDNAME>
			                                                                <ALIAS>ACTUALFILE</ALIAS>
		                                                                </EXPRESSION>
                                                                    </SELECTLIST>
                                                               </RELATIONSHIP>
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                        </SEARCH>");		

				oWelbezaSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
				strErrors = oWelbezaSearch.GetHierarchialData(sb_SearchXML.ToString(), ref str_ReturnXML);

				// When the search reports errors, they are recorded on the engine error object.
				// The method then returns that object's whole error collection, not just this
				// search's errors.
				if(!String.IsNullOrEmpty(strErrors))
				{
					this.ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETCOMPONENTFACETDATAFAILED", this.GetType().ToString(),
						"GetComponentFacetDataForMultiFileRoute", null, strErrors);
					strErrors = this.ALEngineErrorObj.ErrorCollectionXML;
				}

				return strErrors;
			}
			catch(Exception processexception)
			{ 
				// Exceptions are recorded, logged for the tenant as exception XML, and reported
				// through the same error collection, so callers receive error XML rather than an
				// exception.
				this.ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETCOMPONENTFACETDATAFAILED", this.GetType().ToString(),
					"GetComponentFacetDataForMultiFileRoute", processexception, null);
				strErrors = ALEngineError.PrepareExceptionXML(processexception);
				ExceptionTracing.LogError (this.TenantName, strErrors);
				strErrors = this.ALEngineErrorObj.ErrorCollectionXML;
				return strErrors;
			}
		}
		//Gets the setting for DocumentRequired

		private void GetDocumentRequiredSetting(ref string str_DocumentRequired )
		{
			string str_DocumentRequiredparam = null ;
			string str_DocumentRequiredRetXML = null ;
			string  errorXML = null;
			WelbezaSearch myWelbezaSearch = null;
			myWelbezaSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);

			// Looks up the CONFIGURATION entry named DOCUMENTREQUIRED, selects only its
			// CONFIGVALUE, and turns authorization off in the request.
			str_DocumentRequiredparam = @"<SEARCH>
				                    <SESSIONINFO SessionID='" + this.SessionID + "' UserID='" + this.UserID +  "' TenantName='" + this.TenantName + "' Language='" + this.Language + "'/>"
									+@"
                                    <TARGETOBJECT>CONFIGURATION</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>CONFIGNAME</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>DOCUMENTREQUIRED</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>                                        
                                        </FILTERLIST>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>CONFIGVALUE</FIELDNAME>
                                                <ALIAS>CONFIGVALUE</ALIAS>
                                            </EXPRESSION>                                        
                                        </SELECTLIST>
                                    </TARGETENTITY>
                                </SEARCH>";

			errorXML = myWelbezaSearch .GetHierarchialData (str_DocumentRequiredparam,ref str_DocumentRequiredRetXML );

			// Only a null error result leads to parsing. An empty string or any error XML leaves
			// str_DocumentRequired as the caller set it.
			if (errorXML == null)
			{
				XElement oRoot = XElement.Load(XmlReader.Create(new StringReader (str_DocumentRequiredRetXML)));
				// The path is relative to the loaded root element. If no CONFIGURATION/CONFIGVALUE
				// is found there, the caller's value stays.
				XElement oWorkFlowProcessElement = oRoot.XPathSelectElement("CONFIGURATION/CONFIGVALUE");
				if (oWorkFlowProcessElement != null)
				{
					// The value is upper-cased, so "true" becomes "TRUE".
					str_DocumentRequired = oWorkFlowProcessElement.Value.ToUpper();
				}
			}
		}

		//This method is used to  Check for atleast one mandatory field is added to the Activity
		//updated on 02/010/08
		private void CheckIfContributorsAdded(XElement xElt_TaskProcess, ref bool b_ContributorsPresent, ref string str_TaskType,
			ref bool b_IsAllocationDefer, ref bool b_RequestInDraftOrRequestedState, ref string InValidErrorCode)
		{
			// strRouteMethod stays empty except for route tasks. There it becomes a suffix such as
			// "-SIMULTANEOUS", which is appended to the task type for the allocation date check.
			string strRouteMethod = "";
			XElement oPerfromerTypeElement = null;
			IEnumerable<XElement> oTargetAllocationsElementList = null;
			// These two flags are reset on every call. b_ContributorsPresent is assigned only
			// inside the switch, so it keeps the caller's value when the task type is empty or
			// when a route task's method is neither SIMULTANEOUS nor SEQUENTIAL.
			b_IsAllocationDefer = false;
			b_RequestInDraftOrRequestedState = false;

			// The task type comes from WORKFLOWSUBCATEGORY and is upper-cased. When that element
			// is missing, the caller's str_TaskType is used as given.
			oPerfromerTypeElement = xElt_TaskProcess.XPathSelectElement("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY");
			if(oPerfromerTypeElement != null)
			{
				str_TaskType = oPerfromerTypeElement.Value;
				str_TaskType = str_TaskType.ToUpper();
			}

			// With no task type nothing below runs, including the allocation check and the
			// contributor validity check.
			if(!string.IsNullOrEmpty(str_TaskType))
			{
				switch(str_TaskType)
				{
					// An assignment needs a primary contributor user on the activity with sequence
					// number 2. No other activity is examined.
					case "ASSIGNMENT":
						{
							//To get the NON-Start & End Activity
							oPerfromerTypeElement = xElt_TaskProcess.XPathSelectElement("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER/text() = '2']"); 
							if(oPerfromerTypeElement != null)
							{
								if(oPerfromerTypeElement.XPathSelectElement("ACTIVITY_PRIMARYCONTRIBUTOR/USER") == null)
									b_ContributorsPresent = false;
								else
									b_ContributorsPresent = true;
							}
							else
								b_ContributorsPresent = false;

							break;
						}

					// For gathering information, one primary contributor user on any activity is
					// enough.
					case "GATHERINFORMATION":
						{	
							//To get the NON-Start & End Activity
							oPerfromerTypeElement = xElt_TaskProcess.XPathSelectElement("PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_PRIMARYCONTRIBUTOR/USER"); 
							if(oPerfromerTypeElement == null)
								b_ContributorsPresent = false;
							else
								b_ContributorsPresent = true;

							break;
						}

					case "ROUTE":
					case "MULTI-FILEROUTE":
						{	
							// Route tasks branch on ROUTEMETHOD, compared regardless of case. A
							// missing or different value leaves the flag untouched, but the checks
							// after the switch still run.
							if(xElt_TaskProcess.XPathSelectElement("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD") != null && 
								xElt_TaskProcess.XPathSelectElement("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD").Value.ToUpper() == "SIMULTANEOUS")
							{
								strRouteMethod = "-SIMULTANEOUS";
								//To get the NON-Start & End Activity
								oPerfromerTypeElement = xElt_TaskProcess.XPathSelectElement("PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_PRIMARYCONTRIBUTOR/USER"); 
								if(oPerfromerTypeElement == null)
									b_ContributorsPresent = false;
								else
								{
									if(xElt_TaskProcess.XPathSelectElement("PROCESS_ACTIVITY/ACTIVITY") != null)
									{
										// Simultaneous routing also requires every activity to
										// have an ACTIVITY_PRIMARYCONTRIBUTOR element, so one
										// activity without it makes the flag false. Here the
										// element alone counts, whether or not it holds a USER.
										oTargetAllocationsElementList = xElt_TaskProcess.XPathSelectElements("PROCESS_ACTIVITY/ACTIVITY[not(ACTIVITY_PRIMARYCONTRIBUTOR)]");
										if(oTargetAllocationsElementList == null || oTargetAllocationsElementList.Count() > 0)
											b_ContributorsPresent = false;
										else
											b_ContributorsPresent = true;
									}
									else
										b_ContributorsPresent = false;
								}
									
							}
							else if(xElt_TaskProcess.XPathSelectElement("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD") != null && 
								xElt_TaskProcess.XPathSelectElement("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD").Value.ToUpper() == "SEQUENTIAL")
							{
								// Sequential routing needs some primary contributor user and also
								// one on the activity with sequence number 2. For example, users
								// only on sequence 3 fail the second test.
								strRouteMethod = "-SEQUENTIAL";
								oPerfromerTypeElement = xElt_TaskProcess.XPathSelectElement("PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_PRIMARYCONTRIBUTOR/USER"); 
								if(oPerfromerTypeElement == null)
								{
									b_ContributorsPresent = false;
									// This break leaves the switch, not the method, so the
									// resource request scan and the later checks still run.
									break;
								}
								//To get the NON-Start & End Activity
								oPerfromerTypeElement = xElt_TaskProcess.XPathSelectElement("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER/text() = '2']"); 
								if(oPerfromerTypeElement != null)
								{
									if(oPerfromerTypeElement.XPathSelectElement("ACTIVITY_PRIMARYCONTRIBUTOR/USER") != null)
										b_ContributorsPresent = true;
									else
										b_ContributorsPresent = false;
								}
								else
									b_ContributorsPresent = false;
							}
							break;
						}

					// A discussion needs at least one activity, and every activity must have an
					// ACTIVITY_PRIMARYCONTRIBUTOR element.
					case "DISCUSSION":
						{
							if(xElt_TaskProcess.XPathSelectElement("PROCESS_ACTIVITY/ACTIVITY") != null)
							{
								oTargetAllocationsElementList = xElt_TaskProcess.XPathSelectElements("PROCESS_ACTIVITY/ACTIVITY[not(ACTIVITY_PRIMARYCONTRIBUTOR)]");
								if(oTargetAllocationsElementList == null || oTargetAllocationsElementList.Count() > 0)
									b_ContributorsPresent = false;
								else
									b_ContributorsPresent = true;
							}
							else
								b_ContributorsPresent = false;
							
							break;
						}
					// Any other task type counts as having contributors.
					default:
						{
							b_ContributorsPresent = true;
							break;
						}
				}

				// This scans all activities, not only those checked above. For each activity the
				// first resource request STATUS decides, and a single DRAFT or REQUESTED status
				// sets the flag.
				oTargetAllocationsElementList = xElt_TaskProcess.XPathSelectElements("PROCESS_ACTIVITY/ACTIVITY");
				foreach(XElement oTargetAllocationsElement in oTargetAllocationsElementList)
				{
					if(oTargetAllocationsElement.XPathSelectElement("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS") != null)
					{
						if(oTargetAllocationsElement.XPathSelectElement("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS").Value.ToUpper() == "DRAFT"
							|| oTargetAllocationsElement.XPathSelectElement("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS").Value.ToUpper() == "REQUESTED")
						{
							b_RequestInDraftOrRequestedState = true;
						}
					}
				}

				// The check receives the type plus the route suffix, for example
				// "ROUTE-SEQUENTIAL", "MULTI-FILEROUTE-SIMULTANEOUS" or plain "ASSIGNMENT".
				b_IsAllocationDefer = this.CheckIfAllocationdatesmathchStepDate(xElt_TaskProcess, (str_TaskType + strRouteMethod));
				// InValidErrorCode is passed on by ref, so any code set during this check reaches
				// the caller.
				this.CheckIfSelectedContributorIsValid(xElt_TaskProcess, ref InValidErrorCode);
			}
		}

		/// <summary>
		/// Builds a table keyed by ACTIVITYID that describes each activity's selected performer
		/// type and its chosen users. The table is passed to CheckUserGroupSelectionforActivity
		/// only when it has at least one entry. Each value joins three parts with "$AL$": the
		/// performer type, the group or resource category ID, and the user IDs.
		/// </summary>
		private void CheckIfSelectedContributorIsValid(XElement xElt_TaskProcess, ref string InValidErrorCode)
		{
			IEnumerable<XElement> oActivityElementList = null;
			string sSelPerfTypeId				= null;
			string sSelectedUsers = null;
			XElement xElmntSelPerfType = null;
			Hashtable htSelUserDetails = new Hashtable();
			string sActivityId = null;

			oActivityElementList = xElt_TaskProcess.XPathSelectElements("PROCESS_ACTIVITY/ACTIVITY");
			foreach (XElement xElmntActivity in oActivityElementList)
			{
				// Both values are reset for each activity, so one activity's values never carry
				// into the next. xElmntSelPerfType is not reset, but without an ID no entry is
				// made.
				sSelPerfTypeId = null;
				sSelectedUsers = null;
				sActivityId = xElmntActivity.Element("ACTIVITYID").Value;

				XElement oPerformerTypeElement = xElmntActivity.XPathSelectElement("ACTIVITY_PERFORMERTYPE");
				if (oPerformerTypeElement != null)
				{
					// Only a performer type whose ISSELECTED text is exactly 1 is used. If several
					// are marked, the first one wins.
					xElmntSelPerfType = oPerformerTypeElement.XPathSelectElement("PERFORMERTYPE[ISSELECTED[text() = '1']]");
					if (xElmntSelPerfType != null)
					{
						if (xElmntSelPerfType.XPathSelectElement("TYPE").Value.ToUpper() == "USER"
							|| xElmntSelPerfType.XPathSelectElement("TYPE").Value.ToUpper() == "GROUP")
						{
							// For USER or GROUP, the ID is the selected group's GROUPID, or "*"
							// when no group is selected.
							if (xElmntSelPerfType.XPathSelectElement("PERFORMERTYPE_SELECTEDGROUP") != null)
							{
								sSelPerfTypeId = xElmntSelPerfType
									.XPathSelectElement("PERFORMERTYPE_SELECTEDGROUP/GROUP/GROUPID").Value;
							}
							else
								sSelPerfTypeId = "*";

							// An empty GROUPID or a missing primary contributor skips the
							// activity, so no entry is made for it.
							if (string.IsNullOrEmpty(sSelPerfTypeId))
								continue;
						
							XElement oPrimaryContributor = xElmntActivity.XPathSelectElement("ACTIVITY_PRIMARYCONTRIBUTOR");
							if (oPrimaryContributor == null)
								continue;

							// For user and group selections, only the primary contributor's USERID
							// is taken.
							sSelectedUsers = oPrimaryContributor.XPathSelectElement("USER/USERID").Value;
						}
					}

					// Resource categories use the selected category's ID and every
					// ACTIVITY_CONTRIBUTOR user, not the primary contributor.
					if (xElmntSelPerfType != null && xElmntSelPerfType.XPathSelectElement("TYPE").Value.ToUpper() == "RESOURCECATEGORY")
					{
						if (xElmntSelPerfType.XPathSelectElement("PERFORMERTYPE_SELECTEDRESCAT") != null)
						{
							sSelPerfTypeId = xElmntSelPerfType
								.XPathSelectElement("PERFORMERTYPE_SELECTEDRESCAT/RESOURCECAT/RESOURCECATID").Value;
						}

						if (!string.IsNullOrEmpty(sSelPerfTypeId))
						{
							IEnumerable<XElement> oContributorElement = xElmntActivity
								.XPathSelectElements("ACTIVITY_CONTRIBUTOR/USER");

							if (oContributorElement.Count() > 0)
							{
								foreach (XElement xEleContributers in oContributorElement)
								{
									// Each user ID is followed by a comma, for example "15,16,",
									// and the trailing comma is kept in the table value.
									sSelectedUsers = sSelectedUsers
										+ xEleContributers.XPathSelectElement("USERID").Value + ",";
								}
							}
						}
					}
				}

				// An activity is recorded only when it has both an ID and users. A repeated
				// ACTIVITYID keeps its first entry.
				if (!string.IsNullOrEmpty(sSelPerfTypeId) && !string.IsNullOrEmpty(sSelectedUsers) && !htSelUserDetails.Contains(sActivityId))
				{
					// Some worked values: no selected group with user 15 gives "*$AL$*$AL$15".
					// Group 7 of type GROUP with user 15 gives "GROUP$AL$7$AL$15". Category 3 with
					// users 15 and 16 gives "RESOURCECATEGORY$AL$3$AL$15,16,".
					if (sSelPerfTypeId == "*")
						htSelUserDetails.Add(sActivityId, (sSelPerfTypeId + "$AL$" + sSelPerfTypeId + "$AL$" + sSelectedUsers));
					else
						htSelUserDetails.Add(sActivityId, (xElmntSelPerfType.XPathSelectElement("TYPE").Value.ToUpper()
							+ "$AL$" + sSelPerfTypeId + "$AL$" + sSelectedUsers));
				}
			}

			// When no activity produced an entry, the group selection check is skipped and
			// InValidErrorCode is left as it was.
			if (htSelUserDetails.Count > 0)
			{
				this.CheckUserGroupSelectionforActivity(htSelUserDetails, ref InValidErrorCode);
			}
		}
	}
}
