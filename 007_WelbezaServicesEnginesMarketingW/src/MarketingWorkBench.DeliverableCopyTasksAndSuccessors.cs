/*
 * Reads workflow process data for a deliverable by building SEARCH request XML and sending it to
 * OMInterface.GetHierarchialData. getDeliverableTasks gets its request from getSearchXMLForTask
 * and passes the raw hierarchical result back through its out parameter. getDeliverableSuccessors
 * sends a smaller request that finds the process owning one activity. It then parses the reply
 * with XPath to get the process ID and the activities that directly follow that activity. Both
 * methods return null on success and error XML on failure, and embed the engine's SessionID,
 * Language, TenantName and UserID in each request's SESSIONINFO element.
 */
using System;
using Welbeza.Framework;
using System.Xml.XPath;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
namespace Welbeza.Services.Engines.MarketingWorkBenchEngine 
{
    /// <summary>
    /// Engine that provides a functionality of delegating ownership of a deliverable to a new user or a new group by
    /// adding the ownership across all steps within the deliverable.
    /// </summary>
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region Private Methods 
        /// <summary>
        /// This method returns all tasks of the passed list of steps
        /// </summary>
        /// <param name="ProcessIDList">list of process IDs whose tasks are read</param>
        private string getDeliverableTasks(string ProcessIDList, string str_AdditionalFacetsForSteps, out string TaskDetails)
        {
            // Holds the request XML so it can be inspected after getSearchXMLForTask returns.
            string str_GetTasks = null;
            OMInterface OMInterfaceObj = null;
            // Starts as null so that null can mean success; it is only set when GetHierarchialData
            // reports an error or an exception is caught.
            string strErrorXml = null;
            // An out parameter must be assigned before any return, including the one in the catch
            // block, so it is set before the try begins.
            TaskDetails = null;
            try
            {
                TaskDetails = null;
                // A new OMInterface is created on every call, bound to the engine's current user,
                // language and tenant, so the read runs in that user's context.
                OMInterfaceObj = new OMInterface(UserID, Language, TenantName);

                // The request is built inside the try, so an exception thrown by
                // getSearchXMLForTask or GetFieldCollectionForFacets reaches the catch below and
                // comes back as error XML, not as an exception.
                str_GetTasks = getSearchXMLForTask(ProcessIDList, str_AdditionalFacetsForSteps);
                // GetHierarchialData returns null on success and error XML on failure. The data
                // comes back through the ref parameter.
                strErrorXml = OMInterfaceObj.GetHierarchialData(str_GetTasks, ref TaskDetails);
                // A non-null value is the store's own error XML. It is added to the engine's
                // shared error collection under MWBENGINE_DELIVERABLE_READTASKS, and the whole
                // collection XML is returned, so the caller also sees errors collected earlier on
                // ALEngineErrorObj.
                if (strErrorXml != null)
                {
                    ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_READTASKS", GetType().ToString(), "GetDeliverableTask", null, strErrorXml);
                    strErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                }
                // Null here means success, and TaskDetails holds the WORKFLOWPROCESS hierarchy.
                // Callers must test the return value for null before they read TaskDetails.
                return strErrorXml;
            }
            catch (Exception ex)
            {
                // strErrorXml is still null if the exception came before or inside
                // GetHierarchialData. It holds the store's error XML only if the exception came
                // while that error was being appended.
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_READTASKS", GetType().ToString(), "GetDeliverableTask", ex, strErrorXml);
                strErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                // Exceptions are turned into a returned error string, so this method does not
                // throw to its caller in normal use.
                return strErrorXml;
            }
        }

        /// <summary>
        /// Builds one SEARCH request for every WORKFLOWPROCESS whose WORKFLOWPROCESSID is IN
        /// ProcessIDList. ProcessIDList is pasted verbatim into EXPRESSIONVALUE, so the caller must
        /// pass it already in the IN form this format uses. The STATUS filter further down shows
        /// that form as a parenthesised, quoted list such as ('ACTIVE','LOCKED').
        /// str_AdditionalFacetsForSteps only decides which extra activity fields
        /// GetFieldCollectionForFacets adds to the request.
        /// </summary>
        private string getSearchXMLForTask(string ProcessIDList, string str_AdditionalFacetsForSteps)
        {
            StringBuilder StrBld_Search = null;
            string str_Search = null;
            try
            {
                // The capacity of 20 is only a starting size. The StringBuilder grows to fit the
                // large literal appended next.
                StrBld_Search = new StringBuilder(20);
                // For each process the request asks for asset references, then its activities with
                // their fields. Each activity brings its performer types with groups and resource
                // categories, information and web service data, any facet fields, resource
                // requests, contributors and the WSDL ID. The process also brings its transitions
                // with from and to activity IDs, its readers, reader groups, completion users and
                // groups, and claims. Contributors are limited to STATUS ACTIVE or LOCKED. Their
                // users must be both non-obsolete and non-external, as FILTERCOMBINATION ((1) AND
                // (2)) requires. Their groups are followed BOTTOMUP and must not be deleted.
                // Readers and completion users must be ACTIVE.
                StrBld_Search.Append(@"<SEARCH>
	                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                        <SESSIONINFO SessionID='" + SessionID.ToString() + "' Language='" + Language + "' TenantName='" + TenantName + "' UserID='" + UserID.ToString() + "'/>" +
                                       @"<TARGETENTITY>
                                             <SELECTLIST>
			                                    <EXPRESSION>
				                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                    </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                            <FILTER>
                                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                <OPERATOR>IN</OPERATOR>
                                                <EXPRESSIONVALUE>" + ProcessIDList + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                            </FILTERLIST>
                                            <RELATIONSHIP NAME='PROCESS_ASSETREFERENCES'>
                                                <SLECTLIST>
                                                    <EXPRESSION><FIELDNAME>DIGITALASSETID</FIELDNAME></EXPRESSION>
                                                </SLECTLIST>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                <SELECTLIST>
		                                                <EXPRESSION>
			                                                <FIELDNAME>ACTIVITYNAME</FIELDNAME>
			                                                <ALIAS>ACTIVITYNAME</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>DESCRIPTION</FIELDNAME>
			                                                <ALIAS>DESCRIPTION</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>STARTACTIVITY</FIELDNAME>
			                                                <ALIAS>STARTACTIVITY</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>ENDACTIVITY</FIELDNAME>
			                                                <ALIAS>ENDACTIVITY</ALIAS>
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
			                                                <FIELDNAME>ACTIVITYTYPE</FIELDNAME>
			                                                <ALIAS>ACTIVITYTYPE</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>
			                                                <ALIAS>IMPLEMENTATIONTYPE</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
			                                                <ALIAS>SEQUENCENUMBER</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>STATUS</FIELDNAME>
			                                                <ALIAS>STATUS</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>INSTRUCTIONS</FIELDNAME>
			                                                <ALIAS>INSTRUCTIONS</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>TASKTYPE</FIELDNAME>
			                                                <ALIAS>TASKTYPE</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>REVIEWSTATUS</FIELDNAME>
			                                                <ALIAS>REVIEWSTATUS</ALIAS>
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
						                                        <FIELDNAME>COMMENTS</FIELDNAME>
						                                        <ALIAS>COMMENTS</ALIAS>
					                                        </EXPRESSION>
					                                        <EXPRESSION>
						                                        <FIELDNAME>HOURS</FIELDNAME>
						                                        <ALIAS>HOURS</ALIAS>
					                                        </EXPRESSION>
					                                        <EXPRESSION>
						                                        <FIELDNAME>ISSELECTED</FIELDNAME>
						                                        <ALIAS>ISSELECTED</ALIAS>
					                                        </EXPRESSION>
					                                        <EXPRESSION>
						                                        <FIELDNAME>ALLOWEDTYPE</FIELDNAME>
						                                        <ALIAS>ALLOWEDTYPE</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
				                                        <RELATIONSHIP NAME='PERFORMERTYPE_GROUP'>
					                                        <SELECTLIST>
						                                        <EXPRESSION>
							                                        <FIELDNAME>GROUPID</FIELDNAME>
							                                        <ALIAS>GROUPID</ALIAS>
						                                        </EXPRESSION>
                                                                <EXPRESSION>
							                                        <FIELDNAME>ISDELETED</FIELDNAME>
							                                        <ALIAS>ISDELETED</ALIAS>
						                                        </EXPRESSION>
					                                        </SELECTLIST>
				                                        </RELATIONSHIP>
				                                        <RELATIONSHIP NAME='PERFORMERTYPE_RESCAT'>
					                                        <SELECTLIST>
						                                        <EXPRESSION>
							                                        <FIELDNAME>RESOURCECATID</FIELDNAME>
							                                        <ALIAS>RESOURCECATID</ALIAS>
						                                        </EXPRESSION>
                                                                <EXPRESSION>
							                                        <FIELDNAME>ISOBSOLETE</FIELDNAME>
							                                        <ALIAS>ISOBSOLETE</ALIAS>
						                                        </EXPRESSION>
					                                        </SELECTLIST>
				                                        </RELATIONSHIP>
			                                        </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='ACTIVITY_INFORMATION'/>
                                                    <RELATIONSHIP NAME='ACTIVITY_WEBSERVICE'/>" +
                                                    GetFieldCollectionForFacets(str_AdditionalFacetsForSteps, "ACTIVITY", "ENTITY") +
                                                   @"<RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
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
						                                <FIELDNAME>ALLOCATION</FIELDNAME>
						                                <ALIAS>ALLOCATION</ALIAS>
					                                </EXPRESSION>
					                                <EXPRESSION>
						                                <FIELDNAME>COMMENTS</FIELDNAME>
						                                <ALIAS>COMMENTS</ALIAS>
					                                </EXPRESSION>
					                                <EXPRESSION>
						                                <FIELDNAME>STATUS</FIELDNAME>
						                                <ALIAS>STATUS</ALIAS>
					                                </EXPRESSION>
                                                    <EXPRESSION>
							                            <FIELDNAME>REQUESTTYPE</FIELDNAME>
							                            <ALIAS>REQUESTTYPE</ALIAS>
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
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <FILTERID>1</FILTERID>
                                                                <EXPRESSION>ISOBSOLETE</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                            </FILTER>
                                                            <FILTER>
                                                                <FILTERID>2</FILTERID>
                                                                <EXPRESSION>ISEXTERNAL</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>NO</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                            </FILTER>
                                                            <FILTERCOMBINATION>((1) AND (2))</FILTERCOMBINATION>
                                                        </FILTERLIST>
		                                            </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='GROUP_MEMBERUSER' HIERARCHY='BOTTOMUP'>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>GROUPID</FIELDNAME>
					                                            <ALIAS>GROUPID</ALIAS>
				                                            </EXPRESSION>                                                           
			                                            </SELECTLIST>
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>ISDELETED</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                            </FILTER>
                                                        </FILTERLIST>
                                                    </RELATIONSHIP>
                                                    <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>STATUS</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>('ACTIVE','LOCKED')</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                    </FILTER>
                                                </FILTERLIST>
			                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='ACTIVITY_WSDL'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>REGISTEREDWSDLID</FIELDNAME>
				                                            <ALIAS>REGISTEREDWSDLID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='PROCESS_TRANSITION'>
		                                            <RELATIONSHIP NAME='FROMACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
		                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='TOACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
		                                            </RELATIONSHIP>
	                                            </RELATIONSHIP>
                                                <RELATIONSHIP NAME='READERS'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>USERID</FIELDNAME>
					                                            <ALIAS>USERID</ALIAS>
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
	                                            </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESSREADER_GROUPS'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>GROUPID</FIELDNAME>
				                                            <ALIAS>GROUPID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
	                                            </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESSCOMPLETION_USER'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>USERID</FIELDNAME>
					                                            <ALIAS>USERID</ALIAS>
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
	                                            </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESSCOMPLETION_GROUP'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>GROUPID</FIELDNAME>
					                                            <ALIAS>GROUPID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
	                                            </RELATIONSHIP>
                                                <RELATIONSHIP NAME='WORKFLOWPROCESS_CLAIMS'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>CLAIMID</FIELDNAME>
					                                            <ALIAS>CLAIMID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
	                                            </RELATIONSHIP>
                                            </TARGETENTITY></SEARCH>");              
                // The facet fragment is spliced in inside the PROCESS_ACTIVITY relationship,
                // between ACTIVITY_WEBSERVICE and ACTIVITY_RESOURCEREQUEST. Its XML must therefore
                // be valid at that nesting depth, or the whole request becomes malformed.
                str_Search = StrBld_Search.ToString();
            }
            catch(Exception ex)
            {
                // Failures are passed up to the caller, and getDeliverableTasks turns them into
                // error XML in its own catch block.
                throw ex;
            }

            // On the normal path this is the complete request and is never null, since
            // StringBuilder.ToString always returns a string.
            return str_Search;
        }
        /// <summary>
        /// This method returns all successor of the passed list of steps
        /// </summary>
        /// <param name="str_DelActID">Deliverable Activity ID that needs tobe get all Successors</param>
        private string getDeliverableSuccessors(string str_DelActID,  out string ProjectID, out List<ActivityInfo> ActivityInfoList)
        {
            StringBuilder StrBld_Search = null;
            OMInterface OMInterfaceObj = null;
            // Receives the hierarchical reply that the XPath code below parses.
            string str_GetSuccessor = null;
            // Stays null when the read succeeds, which is what this method returns to signal
            // success.
            string strErrorXml = null;
            // Holds the parsed, read-only form of the reply. The navigators and iterator below all
            // come from it.
            XPathDocument XPathDocumentObj = null;
            // First points at the document root and is then moved to the single WORKFLOWPROCESS
            // element, so later XPath expressions are relative to that process.
            XPathNavigator XPathNavigatorProcess = null;
            XPathNavigator XPathNavigatorActivityId = null;
            XPathNodeIterator NodeIteratorActivityId = null;
            // Reused on every loop pass; each pass creates a new instance before adding it to the
            // list.
            ActivityInfo activityInfoInfoInstance=null;
            try 
            {
                // ProjectID is given a value at once, so it is an empty string, not null, if
                // GetHierarchialData reports an error. Only the catch block sets it to null.
                ProjectID = string.Empty;
                // The capacity of 100 is only a starting size for the formatted request.
                StrBld_Search = new StringBuilder(100);
                // Finds the process that owns activity str_DelActID by filtering ACTIVITYID
                // through the PROCESS_ACTIVITY relationship. It selects that process's name and ID
                // and every transition with its from and to activity IDs. AppendFormat fills {0}
                // to {4}. The template has no other braces, so a literal brace added to it later
                // must be doubled or formatting will throw.
                StrBld_Search.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
			                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                <SESSIONINFO SessionID='{0}' Language='{1}' TenantName='{2}' UserID='{3}' />
                                                <TARGETENTITY>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
			                                            <ALIAS>PROCESSNAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>PROCESS_ACTIVITY</RELATIONSHIPNAME>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <RELATIONSHIP NAME='PROCESS_TRANSITION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>TRANSITIONID</FIELDNAME>
			                                                <ALIAS>TRANSITIONID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='FROMACTIVITY'>
                                                        <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
			                                                <ALIAS>ACTIVITYID</ALIAS>
                                                        </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='TOACTIVITY'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
			                                                    <ALIAS>ACTIVITYID</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                        </SEARCH>", SessionID, Language, TenantName, UserID, str_DelActID);

                OMInterfaceObj = new OMInterface(UserID, Language, TenantName);
                // The reply is written into str_GetSuccessor through the ref parameter. Like the
                // read in getDeliverableTasks, a null return means the data is there.
                strErrorXml = OMInterfaceObj.GetHierarchialData(StrBld_Search.ToString(), ref str_GetSuccessor);
                // The list is created before the error check, so callers get an empty list, not
                // null, when the store reports an error. Null only comes from the catch block.
                ActivityInfoList = new List<ActivityInfo>();
                // On a reported error the store's error XML is returned as it is, without being
                // added to ALEngineErrorObj. ProjectID stays empty and the list stays empty.
                if (strErrorXml == null)
                {
                    // Parsing happens only on success. Malformed reply XML throws here and is
                    // handled by the catch block.
                    XPathDocumentObj = new XPathDocument(new StringReader(str_GetSuccessor));
                    XPathNavigatorProcess = XPathDocumentObj.CreateNavigator();
                    // Only the first WORKFLOWPROCESS is used. If the reply has none,
                    // SelectSingleNode returns null and the next line throws
                    // NullReferenceException, which the catch block turns into error XML.
                    XPathNavigatorProcess = XPathNavigatorProcess.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    // The owning process's WORKFLOWPROCESSID is handed back as ProjectID.
                    ProjectID = XPathNavigatorProcess.SelectSingleNode("WORKFLOWPROCESSID").Value;

                    // Keeps only transitions whose source is the given activity, so just direct
                    // successors are collected. For example, with transitions A to B, A to C and B
                    // to D and str_DelActID A, the loop yields B and C but not D. The ID sits
                    // inside single quotes in the XPath, so it must not contain a single quote
                    // itself.
                    NodeIteratorActivityId = XPathNavigatorProcess.Select("PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + str_DelActID + "']");
                    // An activity with no outgoing transitions leaves the loop without a pass, and
                    // the method returns null with an empty list.
                    while (NodeIteratorActivityId.MoveNext())
                    {
                        // A matching transition without TOACTIVITY/ACTIVITY/ACTIVITYID gives a
                        // null navigator, so reading Value on the next line throws and the catch
                        // block handles it.
                        XPathNavigatorActivityId = NodeIteratorActivityId.Current.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID");
                        // Every successor gets the same fixed second argument "1". Entries follow
                        // document order, and two transitions to the same target produce two
                        // entries.
                        activityInfoInfoInstance = new ActivityInfo(XPathNavigatorActivityId.Value, "1");
                        ActivityInfoList.Add(activityInfoInfoInstance);
                    }
                }
                // Null here means success, with ProjectID and ActivityInfoList filled.
                return strErrorXml;
            }
            catch (Exception ex)
            {
                // Both out parameters must be assigned on this path too. Null lets callers tell an
                // exception apart from an empty result.
                ActivityInfoList = null;
                ProjectID = null;
                // A fresh ALEngineError replaces the shared one. The returned XML therefore holds
                // only this failure, and errors collected earlier on ALEngineErrorObj are no
                // longer in it.
                ALEngineErrorObj = new ALEngineError();
                // strErrorXml carries the store's error XML only if the exception came after
                // GetHierarchialData returned one. Otherwise it is null.
                ALEngineErrorObj.AppendError("MWBENGINE_DELIVERABLE_READ_SUCCESSOR_FAILED", GetType().ToString(), "getDeliverableSuccessors", ex, strErrorXml);
                strErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                // As in getDeliverableTasks, exceptions come back as error XML and are not thrown.
                return strErrorXml;
            }
        }
        #endregion
    }
}
