/*
 * Checks whether an automatic activity of a task process may be started, then either starts the
 * process or sends a notification to the deliverable manager. IsActivityInitiationValid first
 * transfers process data for the activity. It then reads the activity and, if the activity's start
 * date is not today, moves it to today and recalculates the timeline. Next it loads the owning
 * task process with its files, review records, activities, contributors, resource requests and
 * deliverable manager, and for routed processes aligns annotation methods and creates review
 * records for files waiting for approval. Every check result is added as a flag to a notification
 * copy of the process; any failed check sends that copy by email, otherwise the process is moved
 * to the Active state. Errors from the data transfer, the two searches and the updates end the
 * method at once and are returned as error XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;
using Welbeza;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{	
	///<summary>
	///The Class that handles the Marketing WorkBench Functionality.
	///</summary>
	public partial class MarketingWorkBench : ALBaseEngine
	{
		#region IsActivityInitiationValid
		/// <summary>
		/// This method initiates the activity which have been set with auto initiate option
		/// </summary>
		/// <param name="str_ActivityID">ActivityID of the AutoInitiate supported automatic activity</param>
		/// <returns>Error in case invalid activity is there for auto initiation.</returns>
		public string IsActivityInitiationValid(string str_ActivityID)
		{
			// Read from the WORKFLOWPROCESS of the second search, and then used in every update
			// XML, in the notification link and in the error details.
			string str_WorkFlowProcessId = null;
			string str_SearchXML = null;
			string str_SearchResultXML = null;
			string str_ErrorXML = null;
			WelbezaSearch obj_deliverableSearch = null;
			XElement obj_Receivedxml1 = null;
			XElement obj_XMLDoc = null;
			XElement xmlelmt_wfp = null;
			string str_ProcessContributors = null;
			// Starts true and is overwritten by CheckIfContributorsAdded. When it is false, the
			// multi-file route creates no review records, and the process is reported in a
			// notification instead of being started.
			bool bol_HasConstributor = true;
			bool bol_Has_RaisedMsgBeenRaised = false;
			bool bol_HasResReqAllocationIssues = false;
			// Stays true unless a route check below finds that the required process file is
			// missing, or that there are no approval files and no review records. The value is
			// written to DOCUMENTPRESENT and is part of the final pass/fail test.
			bool bol_IsDocumentPresent = true;
			string str_DocumentRequired = null;
			string str_RecipientID = null;
			StringBuilder strURL = null;
			StringBuilder strURL2 = null;
			StringBuilder strURL1 = null;
			StringBuilder url = null;
			string protocol_scheme = null;
			string application_ip = null;
			EmailChannel obj_email = null;
			// Stays true while no check has failed and is set to false only by the final pass/fail
			// test. If it is still true at the end and a process was found, the process is made
			// Active; if it is false, the notification is sent instead.
			bool bol_IsSomethingMissingInProcess = true;
			XElement XMLActivity = null;
			XElement XMLWorkFlowProcess = null;
			XElement XMLActivityStartDate = null;
			DateTime DTActivityStartDate;
			// Maps the activity ID to true. It is created only when the first search returns data,
			// and the same table is passed to both the start date update and the timeline
			// recalculation.
			Hashtable obj_ActivityStartDate = null;
			ProcessManagerInterfaceClass obj_PMInterfaceClass = null;
			XElement xmlelmt_DeliverableManager = null;
			// Becomes false only when the second search returns no WORKFLOWPROCESS. In that case
			// none of the checks, the notification or the state change runs.
			bool bol_IsProcessFound = true;
			StringDictionary sDictionaryObj1 = null;
			bool bol_IsFilesForApprovalExists = false;
			string str_AnnotationMethod = null;
			string str_FileAnnotationMethod = null;
			Operation oprtn = null;
			OperationQueue oprtnQueue = null;
			OMInterface omInterface = null;
			StringBuilder newbuilder = null;
			string documentUpdationInputXML = null;
			// Holds the annotation method that files fall back to. In a single-file route it is
			// filled from the PDFPROCESSOR tenant setting. In a multi-file route it comes from the
			// process annotation method or, when that is WEBDAV, from the same tenant setting.
			string str_AnnotationAllow = null;
			string str_ContributorIssues = null;
			string str_ProjectID = null;
			// Set only in the multi-file route, when the process annotation method is WEBDAV. It
			// triggers the later update that replaces WEBDAV on the process and on its existing
			// review records.
			bool bolWebdavSingleFile = false;
			// The culture is set from Language and TenantName before any other call in this
			// method.
			Localization.SetCultureForPage(Language, TenantName);
			// This one process manager instance is used for the data transfer, the start date
			// update, the timeline recalculation and the final state change, all with the same
			// session, user, language and tenant.
			obj_PMInterfaceClass = new ProcessManagerInterfaceClass(SessionID, UserID, Language, TenantName);
			// Calling the function to set the Data viewed on Process Initiation
			str_ErrorXML = obj_PMInterfaceClass.TransferDataOnProcessInitialisation(str_ActivityID, "Active");
			// A failed data transfer stops initiation before any search runs. The backend error
			// XML is placed inside a PROCESS_DATA_TRANSFER_FAILED error that names the activity,
			// so the caller receives both.
			if (str_ErrorXML != null)
			{
				// This dictionary holds the details of the appended error: the activity ID under
				// SUBFLOWACTIVITYID and a free-text reason under MOREINFO.
				sDictionaryObj1 = new StringDictionary();
				sDictionaryObj1.Add("SUBFLOWACTIVITYID",str_ActivityID);
				sDictionaryObj1.Add("MOREINFO","Error while transfering data before auto initiating the activity.");
				ALEngineErrorObj = new ALEngineError();
				ALEngineErrorObj.AppendError("PROCESS_DATA_TRANSFER_FAILED", this.GetType().ToString(), "IsActivityInitiationValid()", null, sDictionaryObj1,null, str_ErrorXML);
				// ErrorCollectionXML replaces the raw backend error, so only the wrapped
				// collection is returned.
				str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
				return str_ErrorXML;
			}
			
			// Initialize search
			obj_deliverableSearch = new WelbezaSearch(UserID, Language, TenantName);
			
			// Framing input search xml for Activity start date
			str_SearchXML = @"<SEARCH>
				        <SESSIONINFO SessionID='" + SessionID + "' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + Language + @"'/>
                        <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                        <TARGETENTITY>
                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                            <FILTERLIST>                                                       
                                <FILTER>                                                                                                    
                                    <FILTERID>1</FILTERID>
                                    <EXPRESSION>ACTIVITYID</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>" + str_ActivityID + @"</EXPRESSIONVALUE>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                </FILTER>                                                
                            </FILTERLIST>
                            <SELECTLIST>
                                <EXPRESSION>
                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
                                    <ALIAS>ACTIVITYID</ALIAS>
                                </EXPRESSION>
                                <EXPRESSION>
                                    <FIELDNAME>STARTDATE</FIELDNAME>
                                    <ALIAS>STARTDATE</ALIAS>
                                </EXPRESSION>
                            </SELECTLIST>
                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                <SELECTLIST>
                                    <EXPRESSION>
                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                    </EXPRESSION>
                                </SELECTLIST> 
                            </RELATIONSHIP>
                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
                                <FILTERLIST>                                                       
                                    <FILTER>                                                                                                    
                                        <FILTERID>1</FILTERID>
                                        <EXPRESSION>WORKFLOWCATEGORY</EXPRESSION>
                                        <OPERATOR>EQUALTO</OPERATOR>
                                        <EXPRESSIONVALUE>TASK</EXPRESSIONVALUE>
                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        <RELATIONSHIPNAME>WORKFLOWPROCESS_WORKFLOWINFORMATION</RELATIONSHIPNAME>
                                    </FILTER>                                                
                                </FILTERLIST>
                            </RELATIONSHIP>
                        </TARGETENTITY>
                    </SEARCH>";
			
			//Search input xml framed		

			// Calling GetHierarchialData Method to execute the search based on the Input xml of marketingworkbench
			str_ErrorXML = obj_deliverableSearch.GetHierarchialData(str_SearchXML, ref str_SearchResultXML);
			
			// Checking for error
			if (str_ErrorXML != null)
			{
                // The search error is returned as it came back, not wrapped like the transfer
                // error above.
                return str_ErrorXML;
			}
			
			// If the first result is empty, the date handling is skipped and str_ProjectID stays
			// null. Concatenating null in C# gives an empty string, so the process search below
			// then runs with an empty WORKFLOWPROCESSID filter value.
			if (!String.IsNullOrEmpty(str_SearchResultXML))
			{
				// Loading the xml in Xelement object
				obj_XMLDoc = XElement.Load(XmlReader.Create(new StringReader(str_SearchResultXML)));
				// Collecting Workflowprocess element of xml in Xelement object
				xmlelmt_wfp = obj_XMLDoc.XPathSelectElement("ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS");
				// The ID is taken from the SUBFLOWACTIVITY path, which the first search limits to
				// TASK processes. It becomes the filter value of the second search.
				str_ProjectID = (xmlelmt_wfp.XPathSelectElement("WORKFLOWPROCESSID")).Value;
				obj_ActivityStartDate = new Hashtable();
				// STARTDATE comes back as an element with YEAR, MONTH and DAY children, not as a
				// date string. The next lines rebuild a DateTime from these three parts.
				XMLActivityStartDate = obj_XMLDoc.XPathSelectElement("ACTIVITY/STARTDATE");

                // Check if Activity start date is set to today or not. If there is any past date, change it to today's date.
                if (XMLActivityStartDate != null)
                {
                    // Each of the three children is parsed with Convert.ToInt32. The resulting
                    // DateTime is midnight of that day, so it equals DateTime.Today only when the
                    // start date is the current day.
                    DTActivityStartDate = new DateTime(Convert.ToInt32(XMLActivityStartDate.Element("YEAR").Value), Convert.ToInt32(XMLActivityStartDate.Element("MONTH").Value), Convert.ToInt32(XMLActivityStartDate.Element("DAY").Value));
                    // The test is inequality, so a start date later than today is also moved to
                    // today, not only a date in the past.
                    if (DTActivityStartDate != DateTime.Today)
                    {
                        // This entry marks the activity for a new start date. The same one-entry
                        // table is passed to both process manager calls below.
                        obj_ActivityStartDate.Add(str_ActivityID, true);
                        // This path returns the owning process ID from PROCESS_ACTIVITY. The ID is
                        // placed in a new WORKFLOWPROCESS element, whose navigator is passed to
                        // the timeline recalculation.
                        XMLActivity = obj_XMLDoc.XPathSelectElement("ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");
                        if (XMLActivity != null)
                        {
                            XMLWorkFlowProcess = new XElement("WORKFLOWPROCESS", XMLActivity);
                        }

                        // On changing the start date Update Process
                        str_ErrorXML = obj_PMInterfaceClass.UpdateActivityStartDates(obj_ActivityStartDate);
                        // If the new start date cannot be saved, the timeline is not recalculated
                        // and the error is returned.
                        if (str_ErrorXML != null)
                        {
                            return str_ErrorXML;
                        }
                        // This line is reached only with a null error, because a failure has
                        // already returned above. The recalculation therefore runs only after the
                        // new start date is stored.
                        if (str_ErrorXML == null)
                        {
                            // Recalculate the process based on new activity start date
                            str_ErrorXML = obj_PMInterfaceClass.CalculateTimeLineForAutomaticActivity(obj_ActivityStartDate, XMLWorkFlowProcess.CreateNavigator());
                            // A recalculation error is returned as it came back. The start date
                            // update made just before is not undone here.
                            if (str_ErrorXML != null)
                            {
                                return str_ErrorXML;
                            }
                        }
                    }
                }
			}
			
			
			// Framing input XML for Process and process information and document check.
			str_SearchXML = @"<SEARCH>
                                      <SESSIONINFO SessionID='" + SessionID + "' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + Language + @"'/>
                                      <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                      <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                      <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                      <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                          <FILTER>
                                            <FILTERID>1</FILTERID>
                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>" + str_ProjectID + @"</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                          </FILTER>
                                          <FILTER>
                                            <FILTERID>2</FILTERID>
                                            <EXPRESSION>WORKFLOWCATEGORY</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>TASK</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            <RELATIONSHIPNAME>WORKFLOWPROCESS_WORKFLOWINFORMATION</RELATIONSHIPNAME>
                                          </FILTER>
                                        </FILTERLIST>
                                        <SELECTLIST>
                                          <EXPRESSION>
                                            <FIELDNAME>PROCESSNAME</FIELDNAME>
                                            <ALIAS>PROCESSNAME</ALIAS>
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
                                            <FIELDNAME>PROCESSFILE</FIELDNAME>
                                            <ALIAS>PROCESSFILE</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME>DESCRIPTION</FIELDNAME>
                                            <ALIAS>DESCRIPTION</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME FileRequired='Yes'>FILESFORAPPROVAL</FIELDNAME>
                                            <ALIAS>FILESFORAPPROVAL</ALIAS>
                                          </EXPRESSION>
                                        </SELECTLIST>
                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_PROCESSREVIEWDETAILS'>
                                          <SELECTLIST>
                                            <EXPRESSION>
                                              <FIELDNAME>REVIEWFILEID</FIELDNAME>
                                              <ALIAS>REVIEWFILEID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
                                              <ALIAS>ANNOTATIONMETHOD</ALIAS>
                                            </EXPRESSION>
                                          </SELECTLIST>
                                        </RELATIONSHIP>
                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                          <SELECTLIST>
                                            <EXPRESSION>
                                              <FIELDNAME>WORKFLOWINFORMATIONID</FIELDNAME>
                                              <ALIAS>WORKFLOWINFORMATIONID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
                                              <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
                                              <ALIAS>ANNOTATIONMETHOD</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>ROUTEMETHOD</FIELDNAME>
                                              <ALIAS>ROUTEMETHOD</ALIAS>
                                            </EXPRESSION>
                                          </SELECTLIST>
                                        </RELATIONSHIP>
                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                          <FILTERLIST>
                                            <FILTER>
                                              <FILTERID>1</FILTERID>
                                              <EXPRESSION>ENDACTIVITY</EXPRESSION>
                                              <OPERATOR>EQUALTO</OPERATOR>
                                              <EXPRESSIONVALUE>" + "FALSE" + @"</EXPRESSIONVALUE>
                                              <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                            <FILTER>
                                              <FILTERID>2</FILTERID>
                                              <EXPRESSION>STARTACTIVITY</EXPRESSION>
                                              <OPERATOR>EQUALTO</OPERATOR>
                                              <EXPRESSIONVALUE>" + "FALSE" + @"</EXPRESSIONVALUE>
                                              <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                            <FILTER>
                                              <FILTERID>3</FILTERID>
                                              <EXPRESSION>TYPE</EXPRESSION>
                                              <OPERATOR>NOTEQUALTO</OPERATOR>
                                              <EXPRESSIONVALUE>DEFAULT</EXPRESSIONVALUE>
                                              <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                              <RELATIONSHIPNAME>ACTIVITY_PERFORMERTYPE</RELATIONSHIPNAME>
                                            </FILTER>
                                          </FILTERLIST>
                                          <SELECTLIST>
                                            <EXPRESSION>
                                              <FIELDNAME>ACTIVITYID</FIELDNAME>
                                              <ALIAS>ACTIVITYID</ALIAS>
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
                                              <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
                                              <ALIAS>SEQUENCENUMBER</ALIAS>
                                            </EXPRESSION>
                                          </SELECTLIST>
                                          <RELATIONSHIP NAME='ACTIVITY_PERFORMERTYPE'>
                                            <SELECTLIST>
                                              <EXPRESSION>
                                                <FIELDNAME>PERFORMERTYPEID</FIELDNAME>
                                                <ALIAS>PERFORMERTYPEID</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>TYPE</FIELDNAME>
                                                <ALIAS>TYPE</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>ISSELECTED</FIELDNAME>
                                                <ALIAS>ISSELECTED</ALIAS>
                                              </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='PERFORMERTYPE_SELECTEDGROUP'>
                                              <SELECTLIST>
                                                <EXPRESSION>
                                                  <FIELDNAME>GROUPID</FIELDNAME>
                                                  <ALIAS>GROUPID</ALIAS>
                                                </EXPRESSION>
                                              </SELECTLIST>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='PERFORMERTYPE_SELECTEDRESCAT'>
                                              <SELECTLIST>
                                                <EXPRESSION>
                                                  <FIELDNAME>RESOURCECATID</FIELDNAME>
                                                  <ALIAS>RESOURCECATID</ALIAS>
                                                </EXPRESSION>
                                              </SELECTLIST>
                                            </RELATIONSHIP>
                                          </RELATIONSHIP>
                                          <RELATIONSHIP NAME='ACTIVITY_PRIMARYCONTRIBUTOR'>
                                            <SELECTLIST>
                                              <EXPRESSION>
                                                <FIELDNAME>USERID</FIELDNAME>
                                                <ALIAS>USERID</ALIAS>
                                              </EXPRESSION>
                                            </SELECTLIST>
                                          </RELATIONSHIP>
                                          <RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'>
                                            <SELECTLIST>
                                              <EXPRESSION>
                                                <FIELDNAME>USERID</FIELDNAME>
                                                <ALIAS>USERID</ALIAS>
                                              </EXPRESSION>
                                            </SELECTLIST>
                                          </RELATIONSHIP>
                                          <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
                                            <SELECTLIST>
                                              <EXPRESSION>
                                                <FIELDNAME>RESOURCEREQUESTID</FIELDNAME>
                                                <ALIAS>RESOURCEREQUESTID</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>FROMDATE</FIELDNAME>
                                                <ALIAS>FROMDATE</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>TODATE</FIELDNAME>
                                                <ALIAS>TODATE</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>STATUS</FIELDNAME>
                                                <ALIAS>STATUS</ALIAS>
                                              </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='RESREQUEST_ALLOCATION'>
                                              <SELECTLIST>
                                                <EXPRESSION>
                                                  <FIELDNAME>ALLOCATIONID</FIELDNAME>
                                                  <ALIAS>ALLOCATIONID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>FROMDATE</FIELDNAME>
                                                  <ALIAS>FROMDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>TODATE</FIELDNAME>
                                                  <ALIAS>TODATE</ALIAS>
                                                </EXPRESSION>
                                              </SELECTLIST>
                                            </RELATIONSHIP>
                                          </RELATIONSHIP>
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
                                          
                                          <RELATIONSHIP NAME='DELIVERABLEMANAGER'>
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
                                          <RELATIONSHIP NAME='PROJECT_DELIVERABLE' HIERARCHY='BOTTOMUP'>
                                            <SELECTLIST>
                                              <EXPRESSION>
                                                <FIELDNAME>PROCESSNAME</FIELDNAME>
                                                <ALIAS>PROCESSNAME</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>WORKFLOWPROCESSUNIQUEID</FIELDNAME>
                                                <ALIAS>PROJECTID</ALIAS>
                                              </EXPRESSION>
                                            </SELECTLIST>
                                          </RELATIONSHIP>
                                        </RELATIONSHIP>    
                                      </TARGETENTITY>
                                    </SEARCH>";
			//Search input xml frammed
			
			// Calling GetHierarchialData method to execute the search with process search input XML.
			str_ErrorXML = obj_deliverableSearch.GetHierarchialData(str_SearchXML, ref str_SearchResultXML);
			
			// The second search writes its result into str_SearchResultXML by reference. On
			// success the variable holds the process result, which replaces the earlier activity
			// result.
			if (str_ErrorXML != null)
			{
				return str_ErrorXML;
			}
			// str_DocumentRequired is used only in the single-file route. There, only the exact
			// value "YES" makes the process file mandatory.
			GetDocumentRequiredSetting(ref str_DocumentRequired);

			// Loading the search xml into a XElement (XML Object) to search for data more efficiently.
			obj_Receivedxml1 = XElement.Load(XmlReader.Create(new StringReader(str_SearchResultXML)));

			// Child element (Workflowprocess) of the Whole Searched xml.
			xmlelmt_wfp = obj_Receivedxml1.XPathSelectElement("WORKFLOWPROCESS");
			// If the result has no WORKFLOWPROCESS, no TASK process matched the ID. All checks are
			// then skipped, and because xmlelmt_wfp stays null, the state change at the end is
			// skipped too. The method returns the null error of the search.
			if (xmlelmt_wfp == null)
			{
				bol_IsSomethingMissingInProcess = true; bol_IsProcessFound = false;
			}
			// Everything in this block works on the found process and adds check results to the
			// notification XML.
			if (bol_IsProcessFound == true)
			{
				// xmlelmt_wfp already has a parent, so the XElement constructor adds a copy of it.
				// Flags added to obj_XMLDoc and the later FILESYSTEM removal change only this
				// copy; xmlelmt_wfp keeps its FILESYSTEM data for the file checks below.
				obj_XMLDoc = new XElement("PROCESSFORNOTIFICATION", xmlelmt_wfp);
				str_WorkFlowProcessId = xmlelmt_wfp.Element("WORKFLOWPROCESSID").Value;
				// Five values come back by reference: bol_HasConstributor,
				// str_ProcessContributors, bol_Has_RaisedMsgBeenRaised,
				// bol_HasResReqAllocationIssues and str_ContributorIssues. str_ProcessContributors
				// is compared with ROUTE and MULTI-FILEROUTE below, and the tokens in
				// str_ContributorIssues are matched by substring.
				CheckIfContributorsAdded(xmlelmt_wfp, ref bol_HasConstributor, ref str_ProcessContributors, ref bol_Has_RaisedMsgBeenRaised, ref bol_HasResReqAllocationIssues, ref str_ContributorIssues);

				// bool.ToString gives "True" or "False", so after ToUpper the element holds "TRUE"
				// or "FALSE". The other flags built with this pattern use the same form.
				obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("CONTRIBUTORSPRESENT", bol_HasConstributor.ToString().ToUpper()));

				// Contains matches any value that includes ROUTE, so both ROUTE and
				// MULTI-FILEROUTE get the _APPROVER form of the flag. Any other value gets plain
				// ALLOCATIONDEFER.
				if (!str_ProcessContributors.ToUpper().Contains("ROUTE"))
				{
					obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("ALLOCATIONDEFER", bol_Has_RaisedMsgBeenRaised.ToString().ToUpper()));
				}
				else
				{
					obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("ALLOCATIONDEFER_APPROVER", bol_Has_RaisedMsgBeenRaised.ToString().ToUpper()));
				}


				// Records the resource request allocation result in the same TRUE/FALSE form,
				// whatever the route kind.
				obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("RESREQUESTNOTALLOCATED", bol_HasResReqAllocationIssues.ToString().ToUpper()));

				// Each issue token is found by substring search, so a string with several tokens
				// produces several flags. A null or empty issue string adds none of them.
				if (!String.IsNullOrEmpty(str_ContributorIssues))
				{
					// Route processes get flag names ending in _APPROVER. Other processes get the
					// contributor names in the else branch. The group and category flags after
					// this branch are the same for both.
					if (str_ProcessContributors.ToUpper().Contains("ROUTE"))
					{
						if (str_ContributorIssues.Contains("USERDELETED"))
						{
							// A flag created with a bool value is written by LINQ to XML as
							// lowercase "true". This differs from the uppercase "TRUE"/"FALSE"
							// flags added above.
							obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("DELETEDAPPROVERSELECTEDFORSTEP_APPROVER", true));
						}
						if (str_ContributorIssues.Contains("USERDISABLED"))
						{
							obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("DISABLEDAPPROVERSELECTEDFORSTEP_APPROVER", true));
						}
						if (str_ContributorIssues.Contains("USERNOTINGROUP"))
						{
							obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("NOTINGROUPAPPROVERSELECTEDFORSTEP_APPROVER", true));
						}
						if (str_ContributorIssues.Contains("RESOURCEOBSOLETE"))
						{
							obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("RESOURCEOBSOLETE_APPROVER", true));
						}
						// The RESOURCENOTBELONGINGTOCATEGORY token is reported under the shorter
						// element name RESOURCENOTINCATEGORY_APPROVER.
						if (str_ContributorIssues.Contains("RESOURCENOTBELONGINGTOCATEGORY"))
						{
							obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("RESOURCENOTINCATEGORY_APPROVER", true));
						}
					}
					else
					{
						// The non-route branch checks the same five tokens. Its element names have
						// no _APPROVER suffix, and the first three use CONTRIBUTOR where the route
						// branch uses APPROVER.
						if (str_ContributorIssues.Contains("USERDELETED"))
						{
							obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("DELETEDCONTRIBUTORSELECTEDFORSTEP", true));
						}
						if (str_ContributorIssues.Contains("USERDISABLED"))
						{
							obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("DISABLEDCONTRIBUTORSELECTEDFORSTEP", true));
						}
						if (str_ContributorIssues.Contains("USERNOTINGROUP"))
						{
							obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("NOTINGROUPCONTRIBUTORSELECTEDFORSTEP", true));
						}
						if (str_ContributorIssues.Contains("RESOURCEOBSOLETE"))
						{
							obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("RESOURCEOBSOLETE", true));
						}
						if (str_ContributorIssues.Contains("RESOURCENOTBELONGINGTOCATEGORY"))
						{
							obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("RESOURCENOTINCATEGORY", true));
						}
					}
					// GROUPDELETED and RESOURCECATEGORYOBSOLETE are added for both route and
					// non-route processes.
					if (str_ContributorIssues.Contains("GROUPDELETED"))
					{
						obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("GROUPDELETED", true));
					}

					if (str_ContributorIssues.Contains("RESOURCECATEGORYOBSOLETE"))
					{
						obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("RESOURCECATEGORYOBSOLETE", true));
					}
				}

				// If the process is routed, check its documents and, for a multi-file route, add the FILESFORAPPROVAL files as PROCESSREVIEWDETAILS.
				if (str_ProcessContributors == "ROUTE" || str_ProcessContributors == "MULTI-FILEROUTE")
				{
					// The test above needs an exact match. A value that only contains ROUTE gets
					// the _APPROVER flags but enters neither case here, so its document stays
					// counted as present.
					switch (str_ProcessContributors)
					{
						case ("ROUTE"):
							// Equals is case-sensitive, so a setting of "Yes" does not make the
							// process file mandatory.
							if (str_DocumentRequired.Equals("YES"))
							{
								// A FILESYSTEM/FILE entry whose FIELDNAME is PROCESSFILE is
								// required. Without one, the document is marked missing and the
								// break exits the whole switch, which skips the annotation
								// alignment.
								if (xmlelmt_wfp.XPathSelectElements("FILESYSTEM/FILE").Where(i => i.Element("FIELDNAME").Value == "PROCESSFILE").FirstOrDefault() == null)
								{
									bol_IsDocumentPresent = false;
									break;
								}
							}
							// Single file route: align the annotation method of the process with the one supported for the process file.
							ALCommon site_url = new ALCommon();
							// allAnnotations receives the annotation method that IsMediaFile
							// reports for the process file. processAnnotationMethod holds the
							// method currently stored on the process.
							string allAnnotations = null;
							string processFile;
							string fileName;
							string processAnnotationMethod;
							bool isDocmsMediaFile = false;
							// Read before the file lookup. It is compared with allAnnotations
							// below and left unchanged if either value is empty.
							processAnnotationMethod = xmlelmt_wfp.XPathSelectElement("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD").Value;
							// This reads the PROCESSFILE entry under FILESYSTEM. Without one, there
							// is nothing to align.
							XElement processFileElmt = xmlelmt_wfp.XPathSelectElements("FILESYSTEM/FILE").Where(i => i.Element("FIELDNAME").Value == "PROCESSFILE").FirstOrDefault();
							// Reached with null only when the document is not required and the
							// file is missing. The document then stays counted as present and
							// nothing is updated.
							if (processFileElmt == null)
							{
								break;
							}
							// The file element is turned into a string, and the text between
							// <NAME> and </NAME> is taken as the file name.
							processFile = processFileElmt.ToString();
							fileName = ALCommon.GetInnerValue(ref processFile, "<NAME>", "</NAME>");
							// The PDFPROCESSOR tenant setting is read into str_AnnotationAllow. It
							// is passed with the file name to IsMediaFile, which fills
							// allAnnotations and isDocmsMediaFile.
							site_url.GetTenantSetting(TenantName, "CONFIGURATION/APPROVALSETTINGS/PDFPROCESSOR", ref str_AnnotationAllow);
							ALCommon.IsMediaFile(TenantName, fileName, str_AnnotationAllow, ref allAnnotations, ref isDocmsMediaFile);
							// An update is sent only when both values are non-empty and differ
							// after ToUpper. For example, "abc" on the process and "ABC" for the
							// file compare equal, so no update is sent.
							if ((!String.IsNullOrEmpty(allAnnotations)) && (!String.IsNullOrEmpty(processAnnotationMethod)) && (processAnnotationMethod.ToUpper().CompareTo((allAnnotations.ToUpper())) != 0))
							{
								newbuilder = new StringBuilder();
								// The request contains only the process ID, the workflow
								// information ID marked MODIFIED='TRUE', and the new
								// ANNOTATIONMETHOD set to allAnnotations.
								newbuilder.Append(@"<WORKFLOWPROCESS>
                                                                <WORKFLOWPROCESSID>" + str_WorkFlowProcessId + @"</WORKFLOWPROCESSID>
                                                                <WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'>
                                                                    <WORKFLOWINFORMATION MODIFIED='TRUE'>
                                                                        <WORKFLOWINFORMATIONID>" + xmlelmt_wfp.XPathSelectElement("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWINFORMATIONID").Value + @"</WORKFLOWINFORMATIONID>
                                                                        <ANNOTATIONMETHOD>" + allAnnotations + @"</ANNOTATIONMETHOD>
                                                                    </WORKFLOWINFORMATION>
                                                                </WORKFLOWPROCESS_WORKFLOWINFORMATION>
                                                               </WORKFLOWPROCESS>");
								documentUpdationInputXML = newbuilder.ToString();

								// Every update in this method follows the same steps: an ENTITY
								// UPDATEDATA operation takes the XML as INPUTXML, a new
								// OperationQueue holds it, the queue's Xml replaces the input
								// string, and OMInterface.Execute runs it by reference.
								oprtn = new Operation("ENTITY", "UPDATEDATA");
								oprtnQueue = new OperationQueue(true);
								omInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

								oprtn.AddParameter("INPUTXML", documentUpdationInputXML);
								oprtnQueue.AddOperation(oprtn);
								documentUpdationInputXML = oprtnQueue.Xml;
								str_ErrorXML = omInterface.Execute(ref documentUpdationInputXML);
								// On failure the backend error is wrapped in
								// ERR_MWB_FailedToUpdateProcess with the process ID, and the
								// method returns. Start date changes made earlier are kept.
								if (str_ErrorXML != null)
								{
									sDictionaryObj1 = new StringDictionary();
									sDictionaryObj1.Add("WORKFLOWPROCESSID", str_WorkFlowProcessId);
									sDictionaryObj1.Add("MOREINFO", "Error while updating annotation method for single file route.");
									ALEngineErrorObj = new ALEngineError();
									ALEngineErrorObj.AppendError("ERR_MWB_FailedToUpdateProcess", this.GetType().ToString(), "IsActivityInitiationValid()", null, sDictionaryObj1, null, str_ErrorXML);
									str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
									return str_ErrorXML;
								}
							}
							// When the alignment succeeds or is not needed, bol_IsDocumentPresent
							// stays true for the single-file route.
							break;
						case ("MULTI-FILEROUTE"):
							// The process annotation method replaces str_AnnotationAllow only when
							// it exists and is non-empty. Otherwise str_AnnotationAllow keeps its
							// initial null, because the single-file case did not run.
							if ((xmlelmt_wfp.XPathSelectElement("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD") != null) && (!string.IsNullOrEmpty(xmlelmt_wfp.XPathSelectElement("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD").Value)))
							{
								str_AnnotationAllow = xmlelmt_wfp.XPathSelectElement("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD").Value;
							}
							// A WEBDAV annotation method is replaced by the tenant's PDF processor setting.
							if (!string.IsNullOrEmpty(str_AnnotationAllow) && string.Compare(str_AnnotationAllow.ToUpper(), "WEBDAV") == 0)
							{
								string tenantsetting = null;
								XmlNode xnode1 = null;
								// The WEBDAV case is recorded here for the update further down,
								// even if the tenant setting turns out to be missing.
								bolWebdavSingleFile = true;
								// If there is no PDFPROCESSOR node, tenantsetting stays null and
								// so does str_AnnotationAllow. Files without their own method, and
								// the WEBDAV update, then get an empty ANNOTATIONMETHOD.
								ALCommon.GetTenantSettingNode(TenantName, "CONFIGURATION/APPROVALSETTINGS/PDFPROCESSOR", ref xnode1);
								if (xnode1 != null)
								{
									tenantsetting = xnode1.InnerText;
								}
								str_AnnotationAllow = tenantsetting;
							}
							// The FILESFORAPPROVAL binder is found among FILESYSTEM/BINDER entries
							// by its FIELDNAME child. The search requested its files with
							// FileRequired='Yes'.
							XElement filesForApprovalElmt = (xmlelmt_wfp.XPathSelectElements("FILESYSTEM/BINDER").Where(i => i.Element("FIELDNAME").Value == "FILESFORAPPROVAL")).FirstOrDefault();
							// Any child element counts here. Once bol_IsFilesForApprovalExists is
							// true, the document stays counted as present even when no records are
							// created because contributors are missing.
							if (filesForApprovalElmt != null && (filesForApprovalElmt.Elements().Count() > 0))
							{
								bol_IsFilesForApprovalExists = true;
								newbuilder = new StringBuilder(100);

								// For every FILE in the FILESFORAPPROVAL element.
								if (bol_HasConstributor == true)
								{
									// Each FILE gets its own annotation method from IsMediaFile,
									// or str_AnnotationAllow when none is returned.
									// str_AnnotationMethod and isDocmsMediaFile are reset for
									// every file, so one file's result does not carry over to the
									// next.
									foreach (XElement subnode in filesForApprovalElmt.XPathSelectElements("FILE"))
									{
										str_AnnotationMethod = null;
										isDocmsMediaFile = false;
										ALCommon.IsMediaFile(TenantName, subnode.Element("NAME").Value, str_AnnotationAllow, ref str_AnnotationMethod, ref isDocmsMediaFile);
										if (String.IsNullOrEmpty(str_AnnotationMethod))
										{
											str_AnnotationMethod = str_AnnotationAllow;
										}
										// Path, display name and name pass through
										// TrimAndReplaceSpecialChars. The description passes
										// through SecurityElement.Escape, which turns &, <, >,
										// quotes and apostrophes into entities. Sequence order and
										// size are inserted as read, and each new record gets
										// STATUS New.
										newbuilder.Append(@"<PROCESSREVIEWDETAILS>
                                                                    <FILESYSTEM>
                                                                            <FILE Operation='CREATE'>
                                                                            <FIELDNAME>" + "FILEFORAPPROVAL" + @"</FIELDNAME>
                                                                            <SEQUENCEORDER>" + subnode.Element("SEQUENCEORDER").Value + @"</SEQUENCEORDER>
                                                                            <PATH>" + (ALSpecialCharHandling.TrimAndReplaceSpecialChars(subnode.Element("PATH").Value)) + @"</PATH>
                                                                            <DISPLAYNAME>" + (ALSpecialCharHandling.TrimAndReplaceSpecialChars(subnode.Element("DISPLAYNAME").Value)) + @"</DISPLAYNAME>
                                                                            <NAME>" + (ALSpecialCharHandling.TrimAndReplaceSpecialChars(subnode.Element("NAME").Value)) + @"</NAME>
                                                                            <FILESIZE>" + subnode.Element("FILESIZE").Value + @"</FILESIZE>
                                                                            <DESCRIPTION>" + System.Security.SecurityElement.Escape(subnode.Element("DESCRIPTION").Value) + @"</DESCRIPTION>
                                                                        </FILE>   
                                                                    </FILESYSTEM>                                                                           
                                                                    <STATUS>New</STATUS>
                                                                    <ANNOTATIONMETHOD>" + str_AnnotationMethod + @"</ANNOTATIONMETHOD>
                                                                </PROCESSREVIEWDETAILS>");
									}
									// All new records are sent in one UPDATEDATA request under
									// WORKFLOWPROCESS_PROCESSREVIEWDETAILS. Each record's FILE
									// element carries Operation='CREATE'.
									documentUpdationInputXML = @"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                                            <WORKFLOWPROCESSID>" + str_WorkFlowProcessId + @"</WORKFLOWPROCESSID>
                                                            <WORKFLOWPROCESS_PROCESSREVIEWDETAILS TYPE='RELATION'>" + newbuilder.ToString() + @"</WORKFLOWPROCESS_PROCESSREVIEWDETAILS>
                                                        </WORKFLOWPROCESS>";
									oprtn = new Operation("ENTITY", "UPDATEDATA");
									oprtnQueue = new OperationQueue(true);
									omInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

									oprtn.AddParameter("INPUTXML", documentUpdationInputXML);
									oprtnQueue.AddOperation(oprtn);
									documentUpdationInputXML = oprtnQueue.Xml;
									str_ErrorXML = omInterface.Execute(ref documentUpdationInputXML);
									// A failure is wrapped in ERR_MWB_FailedToUpdateProcess with a
									// reason about the PROCESSREVIEWDETAILS facet, and the method
									// returns before the WEBDAV update runs.
									if (str_ErrorXML != null)
									{
										sDictionaryObj1 = new StringDictionary();
										sDictionaryObj1.Add("WORKFLOWPROCESSID", str_WorkFlowProcessId);
										sDictionaryObj1.Add("MOREINFO", "Error while creating files in PROCESSREVIEWDETAILS facet.");
										ALEngineErrorObj = new ALEngineError();
										ALEngineErrorObj.AppendError("ERR_MWB_FailedToUpdateProcess", this.GetType().ToString(), "IsActivityInitiationValid()", null, sDictionaryObj1, null, str_ErrorXML);
										str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
										return str_ErrorXML;
									}
								}
							}

							// If the annotation method was WEBDAV, update the annotation methods of the process and of its WEBDAV review files.
							if (bolWebdavSingleFile)
							{
								// Only review records loaded by the second search are scanned.
								// Records just created for the approval files are not in
								// xmlelmt_wfp and are not revisited.
								newbuilder = new StringBuilder(100);
								foreach (XElement inode in xmlelmt_wfp.XPathSelectElements("WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS"))
								{
									// Records whose method is WEBDAV, ignoring case, get the
									// tenant value held in str_AnnotationAllow. All other records
									// are left out of the update.
									str_FileAnnotationMethod = inode.Element("ANNOTATIONMETHOD").Value;
									if (!string.IsNullOrEmpty(str_FileAnnotationMethod) && string.Compare(str_FileAnnotationMethod.ToUpper(), "WEBDAV") == 0)
									{
										str_FileAnnotationMethod = str_AnnotationAllow;
										newbuilder.Append(@"<PROCESSREVIEWDETAILS MODIFIED='TRUE'>
                                                                    <REVIEWFILEID>" + inode.Element("REVIEWFILEID").Value + @"</REVIEWFILEID>
                                                                    <ANNOTATIONMETHOD>" + str_FileAnnotationMethod + @"</ANNOTATIONMETHOD>
                                                                </PROCESSREVIEWDETAILS>");
									}
								}
								// The workflow information annotation method is always set to
								// str_AnnotationAllow here. The review relation is added only when
								// at least one record matched, so an empty relation is never sent.
								documentUpdationInputXML = @"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                                        <WORKFLOWPROCESSID>" + str_WorkFlowProcessId + @"</WORKFLOWPROCESSID>
                                                        <WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'>
                                                            <WORKFLOWINFORMATION MODIFIED='TRUE'>
                                                                <WORKFLOWINFORMATIONID>" + xmlelmt_wfp.XPathSelectElement("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWINFORMATIONID").Value + @"</WORKFLOWINFORMATIONID>
                                                                <ANNOTATIONMETHOD>" + str_AnnotationAllow + @"</ANNOTATIONMETHOD>
                                                            </WORKFLOWINFORMATION>
                                                        </WORKFLOWPROCESS_WORKFLOWINFORMATION>";
								if (newbuilder.Length > 0)
								{
									documentUpdationInputXML = documentUpdationInputXML + @"<WORKFLOWPROCESS_PROCESSREVIEWDETAILS TYPE='RELATION'>" + newbuilder.ToString() + @"</WORKFLOWPROCESS_PROCESSREVIEWDETAILS>";
								}
								documentUpdationInputXML = documentUpdationInputXML + @"</WORKFLOWPROCESS>";

								// Runs as a separate UPDATEDATA request, after the record creation
								// above has succeeded.
								oprtn = new Operation("ENTITY", "UPDATEDATA");
								oprtnQueue = new OperationQueue(true);
								omInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

								oprtn.AddParameter("INPUTXML", documentUpdationInputXML);
								oprtnQueue.AddOperation(oprtn);
								documentUpdationInputXML = oprtnQueue.Xml;
								str_ErrorXML = omInterface.Execute(ref documentUpdationInputXML);
								if (str_ErrorXML != null)
								{
									sDictionaryObj1 = new StringDictionary();
									sDictionaryObj1.Add("WORKFLOWPROCESSID", str_WorkFlowProcessId);
									sDictionaryObj1.Add("MOREINFO", "Error while updating annotation method of files in PROCESSREVIEWDETAILS facet.");
									ALEngineErrorObj = new ALEngineError();
									ALEngineErrorObj.AppendError("ERR_MWB_FailedToUpdateProcess", this.GetType().ToString(), "IsActivityInitiationValid()", null, sDictionaryObj1, null, str_ErrorXML);
									str_ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
									return str_ErrorXML;
								}
							}

							// If the process doesn't have any reviewfileids or files for approval, then mark the document as not present.
							if (!bol_IsFilesForApprovalExists && (xmlelmt_wfp.XPathSelectElement("WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS/REVIEWFILEID") == null))
							{
								// For example, a multi-file route with no approval files and no
								// stored REVIEWFILEID ends with DOCUMENTPRESENT FALSE. One
								// approval file or one existing review record keeps it TRUE.
								bol_IsDocumentPresent = false;
							}
							break;
					}
				}
				// Adding DocumentPresent Node to xml depending on the earlier if condition check.
				obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("DOCUMENTPRESENT", bol_IsDocumentPresent.ToString().ToUpper()));

				// Adding DEPENDENCIES Node to the XML
				obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("DEPENDENCIES", "TRUE"));

				// Adding FROMWORKBENCHENGINE Node to the XML
				obj_XMLDoc.Element("WORKFLOWPROCESS").Add(new XElement("FROMWORKBENCHENGINE", "TRUE"));

				// If any of the above notification raising conditions are fulfilled the do not proceed to initiate process.
				if (!(bol_IsDocumentPresent && bol_HasConstributor == true && !bol_Has_RaisedMsgBeenRaised && !bol_HasResReqAllocationIssues && String.IsNullOrEmpty(str_ContributorIssues)))
				{
					// The process passes only when the document is present, contributors exist,
					// both the raised-message and allocation flags are false, and the issue string
					// is empty. If any one of these fails, the notification is sent instead of
					// starting the process.
					bol_IsSomethingMissingInProcess = false;
				}

				// If any of the above notification raising conditions are fulfilled the do not proceed to initiate process.
				if (bol_IsSomethingMissingInProcess == false)
				{
					// The recipient is the deliverable manager, found bottom-up through
					// DELIVERABLE_TASK. If there is none, str_RecipientID stays null and is still
					// passed on as the recipient.
					xmlelmt_DeliverableManager = xmlelmt_wfp.XPathSelectElement("DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER/USER");
					if (xmlelmt_DeliverableManager != null)
					{
						str_RecipientID = xmlelmt_DeliverableManager.Element("USERID").Value;
					}
					// Build the URL.
					protocol_scheme = ALCommon.GetCommunicationProtocol();
					// The link points to the tenant's default.aspx page, with
					// WorkBenchLinkHandler.ashx under the MarketingWorkbench path as SolutionPage
					// and the process parameters encrypted in Param.
					application_ip = ALCommon.GetInternetAddress();
					strURL1 = new StringBuilder(50);
					strURL1.AppendFormat("{0}{1}/{2}/{3}/ASPX/WorkBenchLinkHandler.ashx", protocol_scheme, application_ip, TenantName, "MarketingWorkbench");
					strURL2 = new StringBuilder(50);
					// The inner query opens the process in MANAGE mode as a TASK with DASHBOARD as
					// the previous screen. It is encrypted as one string before being placed in
					// Param.
					strURL2.AppendFormat("Mode=MANAGE&SourceID={0}&SourceType=TASK&PrevScreen=DASHBOARD", str_WorkFlowProcessId);
					strURL = new StringBuilder(50);
					strURL.AppendFormat("Language={0}&Mode={1}&SolutionPage={2}&Param={3}", Language, "EMAIL", strURL1, ALCommon.Encrypt(strURL2.ToString()));
					url = new StringBuilder(100);
					url.AppendFormat("{0}{1}/{2}/default.aspx?{3}", protocol_scheme, application_ip, TenantName, strURL.ToString());
					// Every & in the full URL is replaced with %26, including those between
					// Language, Mode, SolutionPage and Param. For example,
					// "default.aspx?Language=X&Mode=EMAIL" becomes
					// "default.aspx?Language=X%26Mode=EMAIL".
					url = url.Replace("&", "%26");
					// Remove the XML elements that are not required for Notification.
					foreach (XElement XMLnode in obj_XMLDoc.XPathSelectElements("descendant::FILESYSTEM"))
					{
						// Removing the FILESYSTEM descendants changes only the notification copy.
						// xmlelmt_wfp was copied earlier and keeps its files.
						XMLnode.Remove();
					}
					// Construct Email bulk recepient.
					obj_email = new EmailChannel(PriorityType.Default_Priority, false);
					// The email channel gets the deliverable manager ID as its only To recipient.
					// The same XML copy then becomes both the subject and the message of the
					// notification.
					obj_email.AddRecipient("To", str_RecipientID, false);
					// Wrap the notification xml as subject and message of the notification.
					str_ErrorXML = StampNotification(str_RecipientID, "5048", String.Concat("<SUBJECT>", obj_XMLDoc.ToString(), "</SUBJECT>"), String.Concat("<MESSAGE>", obj_XMLDoc.ToString(), "</MESSAGE>"), "TaskUrl", url.ToString(), obj_email, null);
				}
			}
			// Reached both after a passed check and when no process was found. The xmlelmt_wfp
			// test skips the state change when there is no process. After a failed check,
			// bol_IsSomethingMissingInProcess is false, so the notification result is returned
			// instead.
			if (bol_IsSomethingMissingInProcess && (xmlelmt_wfp != null))// Change state of process to active
			{				
				// The process ID is parsed as an unsigned 64-bit number, and the process is moved
				// to Active with both remaining options false. The result of this call becomes the
				// return value.
				str_ErrorXML = obj_PMInterfaceClass.ChangeProcessState (Convert.ToUInt64 (xmlelmt_wfp.Element("WORKFLOWPROCESSID").Value), "Active", false, false);
			}
			// Returns null when no process was found and all earlier calls succeeded. Otherwise it
			// returns the result of StampNotification or of ChangeProcessState.
			return str_ErrorXML;
		}		
		#endregion		
	}
}
