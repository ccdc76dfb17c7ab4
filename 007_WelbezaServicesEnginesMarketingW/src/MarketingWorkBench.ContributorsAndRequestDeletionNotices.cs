/*
 * Builds XML search requests for workflow processes and users, runs them through a search engine,
 * and turns the results into update XML, resource-request lookups and deletion alerts for resource
 * category heads. GetComponentFacetDataForMergePDF queries the facets and component assets under
 * one workflow process for PDF merging. updateResponsePostedBy first calls GetContributorDetails
 * to fetch status and resource details for every primary contributor in a single search. It then
 * walks the same activities to emit POSTEDBY values and contributor disassociations.
 * getResourceRequests_FromProcessID fetches resource-request XML through a stored procedure, and
 * StampResReqDeletionNotificationToCategoryHead reads such request XML together with the deleted
 * processes' details to send one email alert per category head and artifact.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.Data.OleDb;
using Welbeza;
using Welbeza.Services.Engines;
using Welbeza.Diagnostic;
using System.Xml.Linq;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Welbeza.Services.Engines.NotificationEngine;
using System.Reflection.Emit;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        /// <summary>
        /// Function to Get Facet Data that are included in PDF Merging List
        /// </summary>
        /// <param name="str_WorkflowProcessID">Process id</param>
        /// <param name="str_RelationshipName">Facet Asset Relationship</param>
        /// <param name="str_ComponentAssetRShipName">Component Asset Relationship</param>
        /// <param name="str_FacetPrimaryKey">PrimaryKey Fieldname</param>
        /// <param name="strA_UniqueIdentifier">All Separator Fieldnames</param>
        /// <param name="bool_AddSeprator">for Redering Additional Seperator.</param>
        /// <param name="str_SelectedComponentIDs">Selected Component IDs</param>
        /// <param name="str_FilterList">Additional filter list for the component asset relationship</param>
        /// <param name="str_ReturnXML">Output parameter , will return Facet Delails through ref parametr.</param>
        /// <returns>returns Error.</returns>
        private string GetComponentFacetDataForMergePDF(string str_WorkflowProcessID,
                                                      string str_RelationshipName,
                                                      string str_ComponentAssetRShipName,
                                                      string str_FacetPrimaryKey,
                                                     string[] strA_UniqueIdentifier,
                                                     bool bool_AddSeprator,
                                                     string str_SelectedComponentIDs,
                                                     string str_FilterList,
                                                     ref string str_ReturnXML)
        {
            // Null stays the result on success; any failure replaces it with the engine's
            // error-collection XML.
            string str_Error = null;
            StringBuilder str_SearchRequest = null;
            WelbezaSearch objSearchEngine = null;
            int i_Counter = 0;
            try
            {
                // Clearing the output first means a caller never sees XML left over from an
                // earlier call when the request fails before the search runs.
                str_ReturnXML = null;
                str_SearchRequest = new StringBuilder(500);
                // The request starts at the workflow process whose ID equals
                // str_WorkflowProcessID, climbs DELIVERABLE_TASK bottom-up, then enters the
                // caller's facet relationship and selects its primary key. IDs, names and field
                // names are inserted as plain text, so they must contain no XML markup characters.
                str_SearchRequest.Append(@"<SEARCH>
	                                        <SESSIONINFO UserID='" + UserID + "' TenantName='" + TenantName + @"' Language='" + Language + @"'/><TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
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
                                                    <EXPRESSION>
				                                        <FIELDNAME>PROCESSFILE</FIELDNAME>
				                                        <ALIAS>PROCESSFILE</ALIAS>
			                                       </EXPRESSION>
		                                        </SELECTLIST>
                                                <FILTERLIST>
			                                        <FILTER>
				                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>" + str_WorkflowProcessID + @"</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>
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
			                                             </EXPRESSION>");
                // Separator fields join the select list only when rendering is requested and at
                // least one field name is given; a null or empty array adds nothing.
                if (bool_AddSeprator && strA_UniqueIdentifier != null && strA_UniqueIdentifier.Length > 0)
                {
                    // Each field name becomes one EXPRESSION whose FIELDNAME and ALIAS are the
                    // same, in array order; i_Counter indexes the array alongside the loop.
                    foreach (string str in strA_UniqueIdentifier)
                    {
                        str_SearchRequest.Append(@"<EXPRESSION>
				                                                    <FIELDNAME>" + strA_UniqueIdentifier[i_Counter] + @"</FIELDNAME>
				                                                    <ALIAS>" + strA_UniqueIdentifier[i_Counter] + @"</ALIAS>
			                                                     </EXPRESSION>");
                        i_Counter++;
                        if (i_Counter >= strA_UniqueIdentifier.Length)
                            break;
                    }
                }

                // The facet rows are restricted by an IN filter over the selected component IDs
                // wrapped in parentheses, e.g. "11,12" becomes "(11,12)"; an empty string yields
                // "()".
                str_SearchRequest.Append(@"</SELECTLIST>
                                                            <FILTERLIST>
			                                                    <FILTER>
				                                                    <EXPRESSION>" + str_FacetPrimaryKey + @"</EXPRESSION>
				                                                    <OPERATOR>IN</OPERATOR>
				                                                    <EXPRESSIONVALUE>(" + str_SelectedComponentIDs + @")</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
		                                                    </FILTERLIST>
                                                            <RELATIONSHIP NAME='" + str_ComponentAssetRShipName + "'>");

                // The caller's filter list is inserted raw right after the opening tag of the
                // component asset relationship, so it must be well-formed XML for that position.
                if (!(string.IsNullOrEmpty(str_FilterList)))
                {
                    str_SearchRequest.Append(str_FilterList);
                }
                // Every component asset is joined to its current preview rendition, and the
                // closing tags here close the component asset, facet and DELIVERABLE_TASK
                // relationships opened earlier, in that order.
                str_SearchRequest.Append(@"<RELATIONSHIP NAME='DIGITALASSET_CURRENTPREVIEWRENDITION'/></RELATIONSHIP>
                                                    </RELATIONSHIP>
                                              </RELATIONSHIP>
                                            </TARGETENTITY>
                                          </SEARCH>");

                // The search runs under the current user, language and tenant and fills
                // str_ReturnXML with the hierarchical result.
                objSearchEngine = new WelbezaSearch(UserID, Language, TenantName);
                str_Error = objSearchEngine.GetHierarchialData(str_SearchRequest.ToString(), ref str_ReturnXML);
                // A non-empty search error is added to the shared error collection, and the caller
                // receives the whole collection XML, not only this search's message.
                if (!string.IsNullOrEmpty(str_Error))
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETCOMPONENTFACETDATAFAILED", this.GetType().ToString(), "GetComponentFacetDataForMergePDF", null, str_Error);
                    str_Error = ALEngineErrorObj.ErrorCollectionXML;
                }
                return str_Error;
            }
            catch (Exception e)
            {
                // Exceptions are recorded twice: appended to the shared error collection and, as
                // exception XML, written to the tenant's trace log before the collection XML is
                // returned.
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_GETCOMPONENTFACETDATAFAILED", this.GetType().ToString(), "GetComponentFacetDataForMergePDF", e, null);
                str_Error = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, str_Error);
                str_Error = ALEngineErrorObj.ErrorCollectionXML;
                return str_Error;
            }
        }

        /// <summary>
        /// This method is responsible for pusing the ResponsePostedby after importing the Deliverable in MWB.It read the activity_contributor of the deliverable.
        /// </summary>
        /// <param name="TaskID">ProcessID</param>
        /// <param name="ProcessXML">ProcessDetails</param>
        /// <param name="ProcessOutputXML">Output details of the modified activities</param>
        private void updateResponsePostedBy(string TaskID, string ProcessXML, out string ProcessOutputXML)
        {
            // Accumulates ACTIVITY fragments; it stays null when no activity needs a change, which
            // leaves ProcessOutputXML null.
            string processOutputXML = null;
            XmlDocument oXmlDoc = null;
            XmlNodeList xnl_ProcessDetailsNodeList = null;
            XmlNode xn_activity_PrimaryContributor = null;
            XmlNode xn_ProcessDetails = null;
            XmlNode xn_performerType = null;
            string str_Activity_Contributor = null;
            XDocument xDoc = null;
            // The out parameter gets a value up front so it is defined even when nothing changes;
            // errors from LoadXml and from the lookups below are not caught here and reach the
            // caller.
            ProcessOutputXML = null;

            oXmlDoc = new XmlDocument();
            oXmlDoc.LoadXml(ProcessXML);
            xn_ProcessDetails = oXmlDoc.DocumentElement;

            if (xn_ProcessDetails != null)
            {
                // Only ACTIVITY children of PROCESS_ACTIVITY under the root are handled, and the
                // same node list feeds both the contributor lookup and the loop below.
                xnl_ProcessDetailsNodeList = xn_ProcessDetails.SelectNodes("PROCESS_ACTIVITY/ACTIVITY");

                // One search fetches status and resource details for all primary contributors at
                // once; when it returns nothing, xDoc stays null and the status-based
                // disassociation below is skipped.
                str_Activity_Contributor = GetContributorDetails(xnl_ProcessDetailsNodeList);
                if (!string.IsNullOrEmpty(str_Activity_Contributor))
                {
                    xDoc = XDocument.Parse(str_Activity_Contributor);
                }

                foreach (XmlNode xn_ActivityDetails in xnl_ProcessDetailsNodeList)
                {
                    // Activities with a response get POSTEDBY set on their first RESPONSE,
                    // preferring the primary contributor and falling back to ACTIVITY_CONTRIBUTOR.
                    // ACTIVITYID and RESPONSEID must exist, otherwise InnerText is read from a
                    // null node and throws.
                    if (((xn_ActivityDetails.SelectSingleNode("ACTIVITY_RESPONSE/RESPONSE")) != null))
                    {
                        xn_activity_PrimaryContributor = xn_ActivityDetails.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR");
                        if (xn_activity_PrimaryContributor != null)
                        {
                            // This fragment leaves ACTIVITY open because a primary contributor
                            // exists, so the block below always appends the closing tag.
                            processOutputXML = processOutputXML + "<ACTIVITY MODIFIED='TRUE'>"
                                        + "<ACTIVITYID>" + xn_ActivityDetails.SelectSingleNode("ACTIVITYID").InnerText + "</ACTIVITYID>"
                                        + "<ACTIVITY_RESPONSE TYPE='RELATION'>"
                                        + "<RESPONSE MODIFIED='TRUE'>"
                                        + "<RESPONSEID>" + xn_ActivityDetails.SelectSingleNode("ACTIVITY_RESPONSE/RESPONSE/RESPONSEID").InnerText + "</RESPONSEID>"
                                        + "<POSTEDBY TYPE='RELATION'>" + xn_activity_PrimaryContributor.InnerText + "</POSTEDBY>"
                                        + "</RESPONSE>"
                                        + "</ACTIVITY_RESPONSE>";
                        }
                        else if (xn_ActivityDetails.SelectSingleNode("ACTIVITY_CONTRIBUTOR") != null)
                        {
                            // Without a primary contributor the block below is skipped, so this
                            // fragment closes its own ACTIVITY element.
                            processOutputXML = processOutputXML + "<ACTIVITY MODIFIED='TRUE'>"
                                        + "<ACTIVITYID>" + xn_ActivityDetails.SelectSingleNode("ACTIVITYID").InnerText + "</ACTIVITYID>"
                                        + "<ACTIVITY_RESPONSE TYPE='RELATION'>"
                                        + "<RESPONSE MODIFIED='TRUE'>"
                                        + "<RESPONSEID>" + xn_ActivityDetails.SelectSingleNode("ACTIVITY_RESPONSE/RESPONSE/RESPONSEID").InnerText + "</RESPONSEID>"
                                        + "<POSTEDBY TYPE='RELATION'>" + xn_ActivityDetails.SelectSingleNode("ACTIVITY_CONTRIBUTOR").InnerText + "</POSTEDBY>"
                                        + "</RESPONSE>"
                                        + "</ACTIVITY_RESPONSE>"
                                        + "</ACTIVITY>";
                        }
                    }
                    else
                    {
                        // Activities without a response are opened here only when they have a
                        // primary contributor, and the block below adds content and closes them.
                        // Activities with neither a response nor a primary contributor add
                        // nothing.
                        xn_activity_PrimaryContributor = xn_ActivityDetails.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR");
                        if (xn_activity_PrimaryContributor != null)
                        {
                            processOutputXML = processOutputXML + "<ACTIVITY MODIFIED='TRUE'>"
                                        + "<ACTIVITYID>" + xn_ActivityDetails.SelectSingleNode("ACTIVITYID").InnerText + "</ACTIVITYID>";
                        }
                    }
                    // Every ACTIVITY opened while a primary contributor exists is closed by the
                    // final append of this block.
                    if ((xn_ActivityDetails.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR") != null))
                    {
                        // Looks for a selected performer type (ISSELECTED equal to '1') whose
                        // TYPE, upper-cased through translate so the match ignores case, is
                        // RESOURCECATEGORY; when found, the primary contributor is disassociated
                        // with no user lookup.
                        xn_performerType = xn_ActivityDetails.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text() = '1' and (translate(TYPE/text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') ='RESOURCECATEGORY')] ");
                        if (xn_performerType != null)
                        {
                            processOutputXML = processOutputXML + "<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='True'>" + xn_ActivityDetails.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR").InnerText + "</ACTIVITY_PRIMARYCONTRIBUTOR>";
                        }
                        else
                        {
                            // Otherwise a selected performer type of any other kind sends the
                            // primary contributor through the user-status checks, which need the
                            // user collection from GetContributorDetails.
                            xn_performerType = xn_ActivityDetails.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text() = '1' and (translate(TYPE/text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') !='RESOURCECATEGORY')] ");
                            if (xn_performerType != null && xDoc != null)
                            {
                                // Finds the USER whose USERID text equals the primary
                                // contributor's inner text; a user missing from the search result
                                // is left unchanged.
                                XElement contributer = xDoc.XPathSelectElement("USERCOLLECTION/USER[USERID/text() = '" + xn_ActivityDetails.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR").InnerText + "']");
                                if (contributer != null)
                                {
                                    // A STATUS of DISABLED or DELETED, compared
                                    // case-insensitively, removes the user both as primary
                                    // contributor and as contributor; the STATUS element must be
                                    // present.
                                    if (contributer.XPathSelectElement("STATUS").Value.ToUpper() == "DISABLED" || contributer.XPathSelectElement("STATUS").Value.ToUpper() == "DELETED")
                                    {
                                        //dissociate contributor
                                        processOutputXML = processOutputXML + "<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='True'>" + xn_ActivityDetails.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR").InnerText + "</ACTIVITY_PRIMARYCONTRIBUTOR>";
                                        processOutputXML = processOutputXML + "<ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='True'>" + xn_ActivityDetails.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR").InnerText + "</ACTIVITY_CONTRIBUTOR>";
                                    }
                                    else
                                    {
                                        // For other statuses the same two disassociations happen
                                        // when the user has a RESOURCEDEF_USER link whose
                                        // ISEXTERNAL is not YES and whose ISOBSOLETE is not "1".
                                        // External or obsolete resources, and users without the
                                        // link, stay associated; once the link exists both child
                                        // fields must exist too.
                                        if (contributer.XPathSelectElement("RESOURCEDEF_USER") != null
                                           && contributer.XPathSelectElement("RESOURCEDEF_USER/RESOURCEDEF/ISEXTERNAL").Value.ToUpper() != "YES"
                                           && contributer.XPathSelectElement("RESOURCEDEF_USER/RESOURCEDEF/ISOBSOLETE").Value != "1")
                                        {
                                            //dissociate contributor
                                            processOutputXML = processOutputXML + "<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='True'>" + xn_ActivityDetails.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR").InnerText + "</ACTIVITY_PRIMARYCONTRIBUTOR>";
                                            processOutputXML = processOutputXML + "<ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='True'>" + xn_ActivityDetails.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR").InnerText + "</ACTIVITY_CONTRIBUTOR>";
                                        }
                                    }
                                }
                            }

                        }
                        processOutputXML += "</ACTIVITY>";
                    }

                }
                if (!string.IsNullOrEmpty(processOutputXML))
                {
                    // Wraps all fragments in one WORKFLOWPROCESS update keyed by TaskID, e.g. one
                    // changed activity yields WORKFLOWPROCESSID followed by PROCESS_ACTIVITY
                    // holding that single ACTIVITY element.
                    ProcessOutputXML = "<WORKFLOWPROCESS>"
                                                + "<WORKFLOWPROCESSID>" + TaskID + "</WORKFLOWPROCESSID>"
                                                + "<PROCESS_ACTIVITY TYPE='RELATION'>" + processOutputXML + "</PROCESS_ACTIVITY>"
                                            + "</WORKFLOWPROCESS>";
                }

            }

        }



        /// <summary>
        /// This method will get all assigned contributor details and provide in string format.
        /// </summary>
        /// <param name="xmlnodelist_Activity">Activity nodes of the process</param>
        /// <returns>Return PrimaryContributor details in string</returns>
        public string GetContributorDetails(XmlNodeList xmlnodelist_Activity)
        {
            string str_Error = null;
            StringBuilder str_GetUserCollectionRequest = null;
            WelbezaSearch objSearchEngine = null;
            string str_GetUserCollection_OutputXML = null;
            


            // Collects primary contributor IDs as a comma-joined list; activities without
            // ACTIVITY_PRIMARYCONTRIBUTOR are skipped and repeated IDs are kept.
            string str_matchingUserIDs = null;
            foreach (XmlNode xn_ActivityDetails in xmlnodelist_Activity)
            {
                if ((xn_ActivityDetails.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR") != null))
                {
                    str_matchingUserIDs += xn_ActivityDetails.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR").InnerText + ",";
                }
            }

            // With no primary contributors no search runs and null is returned.
            if (!string.IsNullOrEmpty(str_matchingUserIDs))
            {
                // The trailing comma is removed, so "101,102," becomes "101,102", which the filter
                // below places in the IN value as "(101,102)".
                str_matchingUserIDs = str_matchingUserIDs.TrimEnd(',');
                str_GetUserCollectionRequest = new StringBuilder();
                // Requests USERID and STATUS per user, plus RESOURCEID, ISEXTERNAL and ISOBSOLETE
                // through RESOURCEDEF_USER, which are the fields updateResponsePostedBy checks
                // before disassociating a contributor.
                str_GetUserCollectionRequest.Append(@"<SEARCH>
                                                <SESSIONINFO UserID='" + UserID + @"' TenantName='" + TenantName + @"' Language='" + Language + @"'/>
	                                            <TARGETOBJECT>USER</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                            <SELECTLIST>			                                            
			                                            <EXPRESSION>
				                                            <FIELDNAME>USERID</FIELDNAME>
				                                            <ALIAS>USERID</ALIAS>
			                                            </EXPRESSION>
                                                        <EXPRESSION>
				                                            <FIELDNAME>STATUS</FIELDNAME>
				                                            <ALIAS>STATUS</ALIAS>
			                                            </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='RESOURCEDEF_USER'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>RESOURCEID</FIELDNAME>
					                                            <ALIAS>RESOURCEID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>ISEXTERNAL</FIELDNAME>
					                                            <ALIAS>ISEXTERNAL</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>ISOBSOLETE</FIELDNAME>
					                                            <ALIAS>ISOBSOLETE</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
		                                            </RELATIONSHIP>
                                                    <FILTERLIST>
		                                                <FILTER>
			                                                <EXPRESSION>USERID</EXPRESSION>
			                                                <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>(" + str_matchingUserIDs + @")</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                <FILTERID>1</FILTERID>
		                                                </FILTER>
	                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>");

                // The search runs under the current user, language and tenant, like the other
                // searches here.
                objSearchEngine = new WelbezaSearch(UserID, Language, TenantName);
                str_Error = objSearchEngine.GetHierarchialData(str_GetUserCollectionRequest.ToString(), ref str_GetUserCollection_OutputXML);
                // Both branches return the output as filled, so a search error shows up to callers
                // only as missing XML; str_Error itself is not passed on.
                if (string.IsNullOrEmpty(str_Error) && !string.IsNullOrEmpty(str_GetUserCollection_OutputXML))
                {
                    return str_GetUserCollection_OutputXML;
                }
                return str_GetUserCollection_OutputXML;
            }
            else
            {
                return str_GetUserCollection_OutputXML;
            }

        }

        /// <summary>
        /// Function to Log events into Event Viewer
        /// </summary>
        /// <param name="MethodName">Name of the function which calls thie function</param>
        /// <param name="ErrorDetails">Error message in XML</param>
        /// <param name="AdditionalInformation">Input Parameters or stack trace</param>
        private void LogErrorEvent(string MethodName, string ErrorDetails, string AdditionalInformation)
        {
            // Exceptions from opening or writing the event log are not caught here and reach the
            // caller, including from inside the callers' catch blocks.
            EventLog eventLog = null;
            eventLog = new EventLog("SAS MOM");
            eventLog.Source = "Marketing Workbench Engine";
            StringBuilder sb = new StringBuilder();
            // One line per item; the error line is omitted when ErrorDetails is empty, while the
            // additional-information line is always written, empty when the value is null.
            sb.AppendFormat("MethodName:- {0} \r\n", MethodName);
            if (!string.IsNullOrEmpty(ErrorDetails))
            {
                sb.AppendFormat("Error Details :- {0} \r\n", ErrorDetails);
            }
            sb.AppendFormat("Additional Information:- {0} \r\n", AdditionalInformation);
            eventLog.WriteEntry(sb.ToString(), EventLogEntryType.Error);
        }

        /// <summary>
        /// Function is to get ResourceRequest Details from ProcessID and Create TaskXML
        /// </summary>
        /// <param name="WorkflowProcess_ID">process id Project/File/Task</param>
        /// <param name="WorkflowProcess_Type">process type</param>
        /// <param name="ReturnXML">filled with the Taskxml</param>
        /// <returns>error if any</returns>
        private string getResourceRequests_FromProcessID(string WorkflowProcess_ID, string WorkflowProcess_Type, ref string ReturnXML)
        {          
            StringBuilder str_ParameterInput = null;
            WelbezaSearch objSearchEngine = null;
            string str_error = null;
            string str_AdditionalInfo = null;
            
            try
            {
                // ReturnXML is cleared first; on a stored-procedure error it keeps whatever the
                // call filled, and only the exception path resets it to null.
                ReturnXML = null;
                objSearchEngine = new WelbezaSearch(UserID, Language, TenantName);

                // Two string parameters are sent, the process ID value and the process type, both
                // inserted into the XML exactly as given.
                str_ParameterInput = new StringBuilder(100);
                str_ParameterInput.AppendFormat(@"<PARAMETERCOLLECTION>
                                                        <PARAMETER>
                                                            <NAME>WORKFLOWPROCESS_IDs</NAME>
                                                            <TYPE>STRING</TYPE>
                                                            <VALUE>{0}</VALUE>
                                                        </PARAMETER>
                                                        <PARAMETER>
                                                            <NAME>TYPE</NAME>
                                                            <TYPE>STRING</TYPE>
                                                            <VALUE>{1}</VALUE>
                                                        </PARAMETER>
                                                     </PARAMETERCOLLECTION>", WorkflowProcess_ID, WorkflowProcess_Type);

                // Runs the named stored procedure under the current user, language and tenant and
                // returns its result XML through ReturnXML.
                str_error = objSearchEngine.GetDataUsingStoredProcedure("GET_RESOURCEREQUESTS_FROM_PROCESSID", str_ParameterInput.ToString(), ref ReturnXML);
                // A returned error is logged with the parameter XML as context and passed straight
                // back, without being added to the shared error collection.
                if (!string.IsNullOrEmpty(str_error))
                {
                    str_AdditionalInfo = "<ADDITIONALINFORMATION>" + str_ParameterInput.ToString() + "</ADDITIONALINFORMATION>";
                    LogErrorEvent("getResourceRequests_FromProcessID", str_error, str_AdditionalInfo);
                }
                return str_error;
            }
            catch (Exception e)
            {
                // Exceptions go into the shared error collection, whose XML is both logged, with
                // the parameters and stack trace, and returned.
                ALEngineErrorObj.AppendError(null, this.GetType().ToString(), "getResourceRequests_FromProcessID", e, str_error);
                str_error = ALEngineErrorObj.ErrorCollectionXML;
                str_AdditionalInfo = "<ADDITIONALINFORMATION>" + str_ParameterInput.ToString()+ "<EXCEPTION_STACKTRACE>" + e.StackTrace + "</EXCEPTION_STACKTRACE>" +"</ADDITIONALINFORMATION>";
                LogErrorEvent("getResourceRequests_FromProcessID", str_error, str_AdditionalInfo);
                ReturnXML = null;
                return str_error;
            }
        }

        /// <summary>
        /// Function to Notify Resource Requests and Delivebales Assosiated with Project/Deliverables when Project/Deliverables are Deleted
        /// </summary>
        /// <param name="Type">Notification Type</param>
        /// <param name="StoredProcReturnXML">RR Details</param>
        /// <param name="WorkflowProcessDetails">Details of the deleted workflow processes</param>
        private void StampResReqDeletionNotificationToCategoryHead(string Type, string StoredProcReturnXML, string WorkflowProcessDetails)
        {
            string str_Error = null;
            XPathDocument oXmlDoc = null;
            XPathNavigator xpNav = null;
            string str_ParentID = null;
            NotificationHelper objNotificationHelper = null;
            string objectXML = null;
            NotificationEngine.NotificationEngine objNotificationEngine = null;
            EmailChannel objEmailChannel = null;
            StringBuilder messageXMLBuilder = null;
            StringBuilder messageNodeBuilder = null;
            string processName = null;
            string taskName = null;
            string ArtifactID = null;
            string activityName = null;
            string deliverableName = null;           
            string str_AdditionalInfo = null;
            string str_RequestDetails = null;
            string str_ActualWorkflowDetails = null;
            string str_ReqProjectTitle = null;
            
            string str_RCHeadIDs = null;
            string str_RCHeadKey = null;
            string str_RCHeadID = null;
            string str_ActingRCHeadRcID = null;
            XPathDocument oXmlDoc3 = null;
            XPathNavigator xpNav_Workflow = null;
            XmlDocument doc = null;
            XPathNodeIterator nodes = null;
            XPathNavigator nav = null;
            
            try
            {                
                // StoredProcReturnXML must hold ADDITIONALINFORMATION with one REQUESTINFORMATION
                // per resource request; WorkflowProcessDetails is read as one WORKFLOWPROCESS for
                // PROJECT and as a WORKFLOWPROCESSCOLLECTION otherwise.
                oXmlDoc = new XPathDocument(new StringReader(StoredProcReturnXML));
                xpNav = oXmlDoc.CreateNavigator();
                // The logged-in user's name, passed through the shared special-character helper,
                // becomes the Sender of every message built below.
                processName= ALCommon.TrimAndReplaceSpecialChars(getLogedInUserName());
                  
                oXmlDoc3 = new XPathDocument(new StringReader(WorkflowProcessDetails));
                // Type is compared case-sensitively; for PROJECT the parent ID and title come from
                // the deleted process itself.
                if (Type.Equals("PROJECT"))
                {                    
                    str_ParentID = ALCommon.GetInnerValue(ref WorkflowProcessDetails, "<WORKFLOWPROCESSUNIQUEID>", "</WORKFLOWPROCESSUNIQUEID>");
                    str_ReqProjectTitle = oXmlDoc3.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/PROCESSNAME").Value;                    
                }
                else               
                {
                     // For other types they come from the PROJECT attributes of the first
                     // REQUESTINFORMATION, so every request is treated as belonging to that one
                     // project.
                     str_ParentID = xpNav.SelectSingleNode("ADDITIONALINFORMATION/REQUESTINFORMATION/PROJECT").GetAttribute("PROJECTID","");
                     str_ReqProjectTitle = xpNav.SelectSingleNode("ADDITIONALINFORMATION/REQUESTINFORMATION/PROJECT").GetAttribute("PROJECTNAME",""); 
                }               
               
                // Each resource request is handled in turn, and its whole XML becomes the request
                // details of its message.
                foreach (XPathNavigator xpScNav1 in xpNav.Select("ADDITIONALINFORMATION/REQUESTINFORMATION"))
                {
                    str_RequestDetails = xpScNav1.OuterXml;
                    // The acting head is reset per request so a value from an earlier request
                    // never becomes a recipient of a later one.
                    str_ActingRCHeadRcID = null;
                    if (Type.Equals("PROJECT"))
                    {
                        // For PROJECT the RCHEAD sits directly under REQUESTINFORMATION and no
                        // artifact ID is read; DELIVERABLE and TASK read RCHEAD under PROJECT and
                        // also take the artifact's workflow ID.
                        str_RCHeadID = xpScNav1.SelectSingleNode("RCHEAD").GetAttribute("RESCATHEADID", "");
                        if (((xpScNav1.SelectSingleNode("RCHEAD/ACTINGRCHEAD")) != null) && !string.IsNullOrEmpty(xpScNav1.SelectSingleNode("RCHEAD/ACTINGRCHEAD").GetAttribute("ACTINGRESCATHEADID", "")))
                        {
                            str_ActingRCHeadRcID = xpScNav1.SelectSingleNode("RCHEAD/ACTINGRCHEAD").GetAttribute("ACTINGRESCATHEADID", "");
                        }
                    }
                    else if (Type.Equals("DELIVERABLE"))
                    {
                        str_RCHeadID = xpScNav1.SelectSingleNode("PROJECT/RCHEAD").GetAttribute("RESCATHEADID", "");
                        if (((xpScNav1.SelectSingleNode("PROJECT/RCHEAD/ACTINGRCHEAD")) != null) && !string.IsNullOrEmpty(xpScNav1.SelectSingleNode("PROJECT/RCHEAD/ACTINGRCHEAD").GetAttribute("ACTINGRESCATHEADID", "")))
                        {
                            str_ActingRCHeadRcID = xpScNav1.SelectSingleNode("PROJECT/RCHEAD/ACTINGRCHEAD").GetAttribute("ACTINGRESCATHEADID", "");
                        }
                        // The deliverable's workflow ID is read under ACTINGRCHEAD, so that
                        // element must exist even when it carries no acting head ID.
                        ArtifactID = xpScNav1.SelectSingleNode("PROJECT/RCHEAD/ACTINGRCHEAD/DELIVERABLE").GetAttribute("DEL_WORKFLOWID", "");
                    }
                    else
                    {
                        // Any Type other than PROJECT or DELIVERABLE is handled as a task.
                        str_RCHeadID = xpScNav1.SelectSingleNode("PROJECT/RCHEAD").GetAttribute("RESCATHEADID", "");
                        if (((xpScNav1.SelectSingleNode("PROJECT/RCHEAD/ACTINGRCHEAD")) != null) && !string.IsNullOrEmpty(xpScNav1.SelectSingleNode("PROJECT/RCHEAD/ACTINGRCHEAD").GetAttribute("ACTINGRESCATHEADID", "")))
                        {
                            str_ActingRCHeadRcID = xpScNav1.SelectSingleNode("PROJECT/RCHEAD/ACTINGRCHEAD").GetAttribute("ACTINGRESCATHEADID", "");
                        }
                        ArtifactID = xpScNav1.SelectSingleNode("PROJECT/RCHEAD/ACTINGRCHEAD/TASK").GetAttribute("TASK_WORKFLOWID", "");
                    }

                    // The key pairs a head with an artifact so each head gets one message per
                    // artifact; head 7 and artifact 12 give "7$12", and for PROJECT the artifact
                    // part stays empty, giving "7$".
                    str_RCHeadKey = str_RCHeadID + "$" + ArtifactID;
                   // str_RCHeadIDs grows as ",7$12,7$13"; appending a comma and searching for
                   // ",key," matches whole keys only, so "7$1" does not match "7$12", and repeated
                   // keys are skipped.
                   if (string.IsNullOrEmpty(str_RCHeadIDs) || !(str_RCHeadIDs + ",").Contains("," + str_RCHeadKey + ","))
                    {
                        str_RCHeadIDs = str_RCHeadIDs + "," + str_RCHeadKey;
                        // Each new key gets its own high-priority email channel and notification
                        // helper, initialised with the fixed notification code shown and the
                        // current user.
                        objEmailChannel = new EmailChannel(PriorityType.High, false);
                        objNotificationHelper = new NotificationHelper(UserID, SessionID, Language, TenantName);
                        objNotificationHelper.Init("5060", UserID.ToString());

                        // The category head is always a TO recipient; an acting head, when
                        // present, is added as a second one.
                        objEmailChannel.AddRecipient("TO", str_RCHeadID, false);
                        if (!string.IsNullOrEmpty(str_ActingRCHeadRcID))
                        {
                            objEmailChannel.AddRecipient("TO", str_ActingRCHeadRcID, false);
                        }
                        objNotificationHelper.AddChannel(objEmailChannel);

                        messageXMLBuilder = new StringBuilder();
                        if (Type.Equals("PROJECT"))
                        {
                            // A PROJECT message carries the whole process details; other types
                            // pick the WORKFLOWPROCESS whose ID equals the artifact ID, compared
                            // unquoted in the XPath, and that process must be present in the
                            // collection.
                            str_ActualWorkflowDetails = WorkflowProcessDetails;
                        }
                        else
                        {
                            xpNav_Workflow = oXmlDoc3.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS[WORKFLOWPROCESSID[.=" + ArtifactID + "]]");
                            str_ActualWorkflowDetails = xpNav_Workflow.OuterXml;                           
                        }                                             

                        messageXMLBuilder.AppendFormat("<MESSAGE Sender='{0}' Reciever='{1}'>", processName, "ALL"); //Alert appears for all recepients including sender.
                        messageNodeBuilder = new StringBuilder(1000);

                        // The path in the message grows with the type: the project title, then
                        // "title / deliverable", then "title / deliverable / task", with names
                        // taken from the matching process and, for tasks, the DELIVERABLENAME
                        // attribute.
                        if (Type.Equals("PROJECT"))
                        {
                            activityName = str_ReqProjectTitle;
                        }
                        else if (Type.Equals("DELIVERABLE"))
                        {
                            deliverableName = xpNav_Workflow.SelectSingleNode("PROCESSNAME").Value;
                            activityName = str_ReqProjectTitle + " / " + deliverableName;
                        }
                        else if (Type.Equals("TASK"))
                        {
                            deliverableName = xpScNav1.SelectSingleNode("PROJECT/RCHEAD/ACTINGRCHEAD/TASK/DELIVERABLE").GetAttribute("DELIVERABLENAME", "");
                            taskName = xpNav_Workflow.SelectSingleNode("PROCESSNAME").Value;
                            activityName = str_ReqProjectTitle + " / " + deliverableName + " / " + taskName;
                        }

                        //Remove additional Namespace string.
                        if (str_ActualWorkflowDetails.Contains(@"<WORKFLOWPROCESSCOLLECTION xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">"))
                        {
                            // Stripping the wrapper leaves WORKFLOWPROCESS as the root; the xsi
                            // declaration from the wrapper is moved onto WORKFLOWPROCESS so
                            // xsi-prefixed attributes still parse when loaded below.
                            str_ActualWorkflowDetails = str_ActualWorkflowDetails.Replace(@"<WORKFLOWPROCESSCOLLECTION xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">", "");
                            str_ActualWorkflowDetails = str_ActualWorkflowDetails.Replace("<WORKFLOWPROCESS>", @"<WORKFLOWPROCESS xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">");
                        }
                        else
                        {
                            str_ActualWorkflowDetails = str_ActualWorkflowDetails.Replace("<WORKFLOWPROCESSCOLLECTION>", "");
                        }

                        // The closing wrapper tag is removed in both cases.
                        str_ActualWorkflowDetails = str_ActualWorkflowDetails.Replace("</WORKFLOWPROCESSCOLLECTION>", "");

                        doc = new XmlDocument();
                        doc.LoadXml(str_ActualWorkflowDetails);
                        // Every FILESYSTEM element is removed from the process details before they
                        // go into the message.
                        nodes = doc.CreateNavigator().Select("descendant::FILESYSTEM");
                        // DeleteSelf leaves the running iterator unusable, so the selection is
                        // rebuilt after each deletion; the loop ends once no FILESYSTEM remains.
                        while (nodes.MoveNext())
                        {
                            nav = nodes.Current;
                            nav.DeleteSelf();

                            nodes = doc.CreateNavigator().Select("descendant::FILESYSTEM");
                        }
                        str_ActualWorkflowDetails = doc.OuterXml;
                        
                        // One MESSAGENODE carries the upper-cased type, the cleaned path, the
                        // parent project ID, the stripped process details and the raw request XML.
                        messageNodeBuilder.AppendFormat(
                        @"<MESSAGENODE>
                            <TYPE>{0}</TYPE>
                            <PATH>{1}</PATH>
                            <PROJECTID>{2}</PROJECTID>
                            <DETAILS><WORKFLOWPROCESSDETAILS>{3}</WORKFLOWPROCESSDETAILS>
                            <REQUESTDETAILS>{4}</REQUESTDETAILS></DETAILS></MESSAGENODE>", Type.ToUpper(), ALCommon.TrimAndReplaceSpecialChars(activityName), str_ParentID, str_ActualWorkflowDetails, str_RequestDetails);
                        messageXMLBuilder.Append(messageNodeBuilder.ToString() + "</MESSAGE>");                       
                                               
                        // Each call overwrites str_Error, so only the GetNotificationXML result
                        // decides whether the alert is stamped.
                        str_Error = objNotificationHelper.AddSubject("<SUBJECT><TYPE>" + Type.ToUpper() + "</TYPE></SUBJECT>");
                        str_Error = objNotificationHelper.AddMessage(messageXMLBuilder.ToString());
                        str_Error = objNotificationHelper.GetNotificationXML(ref objectXML); 

                        //Alert Stamping.
                        if (str_Error == null && objectXML != null)
                        {
                            // Stamping needs no error and a built notification XML; otherwise the
                            // failure is logged, with null additional information on this path,
                            // and the loop continues with the next request.
                            objNotificationEngine = new NotificationEngine.NotificationEngine(UserID, Language, TenantName);
                            str_Error = objNotificationEngine.StampNotification(objectXML);
                        }
                        else
                        {
                            //Log to eventviewer.
                            LogErrorEvent("StampResReqDeletionNotificationToCategoryHead", str_Error, str_AdditionalInfo);                              
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the whole loop, so requests after the failing one get no
                // alert; the collection XML and stack trace are logged and nothing is rethrown.
                ALEngineErrorObj.AppendError(null, this.GetType().ToString(), "StampResReqDeletionNotificationToCategoryHead", e, str_Error);
                str_Error = ALEngineErrorObj.ErrorCollectionXML;
                str_AdditionalInfo = "<ADDITIONALINFORMATION><EXCEPTION_STACKTRACE>" + e.StackTrace + "</EXCEPTION_STACKTRACE></ADDITIONALINFORMATION>";
                //Log to eventviewer.
                LogErrorEvent("StampResReqDeletionNotificationToCategoryHead", str_Error, str_AdditionalInfo); 
            }           
        }


    }
}
