/*
 * Creates marketing workbench tasks and builds the XML that the other engines consume. CreateTask
 * runs a fixed chain: it creates a workflow process with the process manager, links that process
 * to a parent deliverable through AssoTaskWithDeliverable, and saves the data through an object
 * manager operation queue. When asked, it then recalculates the timeline and the parent's percent
 * done, stopping at the first call that reports an error. Three builders produce SEARCH documents
 * for ACTIVITY entities chosen by an ID list. Each walks relationship chains down to resource
 * requests in DRAFT status, and two of them also reach the resource categories selected on
 * performer types. Other helpers pull the GRAPHICSINFO fragment out of activity XML, run the
 * rolled-up request status stored procedure and log any failure, and flatten a user's group
 * hierarchy into either an XPath predicate or a comma-separated list.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.XPath;	
using Welbeza.Framework;
using System.Web;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.MarketingWorkBenchEngine;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Services.Engines.NotificationEngine;
using System.IO.Compression;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        #region Private Methods

        /// <summary>
        /// Returns null or empty on success, otherwise error text. InputXML is in/out and can end
        /// in three states. If CreateProcess fails, it keeps the STARTDATE-stripped input and the
        /// method returns ALEngineErrorObj's collection XML. If any later step fails, or
        /// CalculateTimeLine is false, it holds the XML that CreateProcess wrote back. Only when
        /// the timeline and percent-done steps both succeed does it become the copy that
        /// AssoTaskWithDeliverable modified.
        /// </summary>
        private string CreateTask(string PackDefID, string ProcessDefID, string ParentDeliverableID, string ListOfPredecessors,string AdditionalInfo, bool CalculateTimeLine, ref string InputXML)
        {
			// This one process manager instance, built with the session, user, language and
			// tenant, serves CreateProcess, CalculateTimeLine_Ex and
			// CalculatePercentDoneForParent.
			Welbeza.Framework.ProcessManagerInterfaceClass PMInterface = null;
            XmlDocument doc = null;
            XmlNode StartDateNode = null;
            XmlNode RootNode = null;
            string strErr = null;
            string strErrXml = null;
            Operation Op = null;
            OperationQueue OpQue = null;
            string input = null;
            Welbeza.Framework.OMInterface Om = null;
            string strWorkflowProcessId = null;
            XmlDocument doc1 = null;
            // strInputXML_OUT is produced by AssoTaskWithDeliverable and later spliced into the
            // CREATEDATA parameter. List_Activities is the activity list handed to the timeline
            // calculation.
            string strInputXML_OUT = null;
            List<Welbeza.ActivityInfo> List_Activities = null;
            // Filled by AssoTaskWithDeliverable and used as the start date when the timeline is
            // calculated.
            DateTime PrdStartDate;
            ulong ulong_Out_PlannedDurationInDays = 0;
            // The calendar ID comes out of AssoTaskWithDeliverable. The default work unit and
            // calendar type below start as null and are passed by ref into CalculateTimeLine_Ex.
            string str_Out_CalendarID = null;
            string str_Out_DefaultWorkUnit = null;
            string str_Out_CalendarType = null;
            
            doc = new XmlDocument();
            // Constructed before the null check, so CreateProcess can still be called when no
            // input XML is supplied.
            PMInterface = new Welbeza.Framework.ProcessManagerInterfaceClass(SessionID, UserID, Language,TenantName);//For CreateProcess Function
            // A null InputXML skips the STARTDATE stripping and is passed to CreateProcess as null
            // by ref.
            if (InputXML != null)
			{
                // LoadXml throws XmlException on malformed input, and nothing here catches it, so
                // it reaches the caller.
                doc.LoadXml(InputXML);
                RootNode = doc.DocumentElement;
                // A relative path from the root element, so only a STARTDATE that is a direct
                // child of the root is found.
                StartDateNode = RootNode.SelectSingleNode("STARTDATE");
                
                // Only a STARTDATE with content is removed. For example,
                // <ROOT><STARTDATE>x</STARTDATE></ROOT> becomes <ROOT/>, while an empty
                // <STARTDATE/> has no child nodes and stays.
                if ((StartDateNode != null) && (StartDateNode.HasChildNodes))
                {
                    RootNode.RemoveChild(StartDateNode);
                }

                // The stripped XML is written back to the ref parameter, so CreateProcess and the
                // caller both see it.
                InputXML = doc.OuterXml;//update InputXML
            }

            //Create process, WorkflowProcess_ID is set to output ref parameter
            strErr = PMInterface.CreateProcess(PackDefID, ProcessDefID, true, false, "Marketing Workbench", ref InputXML);
            //If some error while creating Process
			if (strErr != null)
			{
                // Wraps the CreateProcess error under the MWBENGINE_TASK_CREATETASKFAILED code.
                // The caller receives the collected error XML, not the raw strErr.
                ALEngineErrorObj.AppendError("MWBENGINE_TASK_CREATETASKFAILED", this.GetType().ToString(), "CreateTask", null, strErr);
                strErrXml = ALEngineErrorObj.ErrorCollectionXML;
                return (strErrXml);//return at this point means we should not create task
            }

            // CreateProcess has replaced InputXML by ref. The new process ID is read from
            // WORKFLOWPROCESS/WORKFLOWPROCESSID. If that node is absent, SelectSingleNode returns
            // null and reading InnerText throws NullReferenceException.
            doc1 = new XmlDocument();
            doc1.LoadXml(InputXML);
            strWorkflowProcessId = doc1.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;

			// default(DateTime) is DateTime.MinValue. It is passed by ref to CalculateTimeLine_Ex,
			// and whatever is written back is not read again.
			DateTime dteNull = default(DateTime);

            // AssoTaskWithDeliverable edits this copy by ref. InputXML keeps the CreateProcess
            // output for the CREATEDATA operation and receives the edited copy only after the
            // whole chain succeeds.
            string p_InputXML=InputXML;

            //Update Activity Attributes
            //AssociateTask modifies ActInputXML to PackageContent and PlainItemContent comes out of it.
            strErr = AssoTaskWithDeliverable(ref p_InputXML, ParentDeliverableID, strWorkflowProcessId, ListOfPredecessors,AdditionalInfo, CalculateTimeLine, 
                out strInputXML_OUT, out List_Activities, out PrdStartDate, out ulong_Out_PlannedDurationInDays, out str_Out_CalendarID);
            // Null and empty both count as success here and in each later check. Any other text
            // skips every remaining step and is returned as is.
            if (string.IsNullOrEmpty(strErr))
            {
                //Insert Data
                Op = new Operation("ENTITY", "CREATEDATA");
                OpQue = new OperationQueue(true);
                // The parameter carries the CreateProcess output, not the copy that
                // AssoTaskWithDeliverable edited.
                Op.AddParameter("INPUTXML", InputXML);
                OpQue.AddOperation(Op);
                // After serialising the queue, strInputXML_OUT is inserted as raw text just before
                // the closing INPUTXML tag, so it never passes through AddParameter.
                // string.Replace affects every occurrence of that closing tag in the serialised
                // queue.
                input = OpQue.Xml;
                input = input.Replace("</INPUTXML>", strInputXML_OUT + "</INPUTXML>");
                // Unlike the process manager, the object manager is built without the session ID.
                Om = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);//Object Manager Interface
                // Passed by ref, so input may be overwritten by the call. It is not read
                // afterwards.
                strErr = Om.Execute(ref input);
                
				//if task creation is successful, calculate time line
                if (string.IsNullOrEmpty(strErr))
                {
                    // With CalculateTimeLine false, the method returns the Execute result and
                    // InputXML keeps the CreateProcess output.
                    if (CalculateTimeLine == true)
                    {
                        // The calendar ID, start date and activity list all come from the earlier
                        // AssoTaskWithDeliverable call, so this step only makes sense after that
                        // call has succeeded.
                        strErr = PMInterface.CalculateTimeLine_Ex(str_Out_CalendarID, PrdStartDate, List_Activities, ref str_Out_DefaultWorkUnit, ref str_Out_CalendarType, ref dteNull);
                        if (string.IsNullOrEmpty(strErr))
                        {
                            // Runs only after a successful timeline calculation, against the
                            // deliverable the new task was linked to.
                            strErr = PMInterface.CalculatePercentDoneForParent(ParentDeliverableID, false);
                            if (string.IsNullOrEmpty(strErr))
                            {
                                // This is the only place where the caller's InputXML receives the
                                // XML edited by AssoTaskWithDeliverable.
                                InputXML = p_InputXML;
                            }
                        }
                    }
                }                
            }
            // Holds the result of the last call that ran. The chain stops at the first non-empty
            // result, so this is the first error, or null or empty after full success.
            return (strErr);
        }

        /// <summary>
        /// Loads the whole string into an XPathDocument and returns the outer XML of the first
        /// GRAPHICSINFO node under ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION, including its
        /// own tags. Malformed input throws while loading.
        /// </summary>
        private string CheckForGraphicsInfo(string ActInputXML)
        {
            XPathDocument doc = new XPathDocument(new StringReader(ActInputXML));
            XPathNavigator nav = doc.CreateNavigator();
            // The two literals join into one path from the document root. Any further matches
            // after the first are ignored.
            XPathNavigator node = nav.SelectSingleNode("ACTIVITY/ACTIVITY_INFORMATION" + "/ACTIVITYINFORMATION/GRAPHICSINFO");
            if(node != null)
                return	node.OuterXml;

            // When no GRAPHICSINFO node exists, the result is an empty string rather than null.
            return string.Empty;
        }

        /// <summary>
        /// Builds a SEARCH for ACTIVITY entities whose ACTIVITYID is in IDList, requiring READ
        /// privilege. For each one it selects ACTIVITYID and, through ACTIVITY_RESOURCEREQUEST, the
        /// RESOURCEREQUESTID of requests whose STATUS equals DRAFT. IDList is placed verbatim
        /// inside parentheses, so "101,102" becomes (101,102). The caller must therefore pass a
        /// comma-separated list that the IN operator accepts.
        /// </summary>
        private string GetSearchXMLForActivity(string IDList)
        {
            // 500 is only the starting capacity. The builder grows to fit the single appended
            // literal.
            StringBuilder searchQuery = new StringBuilder(500);
            searchQuery.Append(@"<SEARCH>
                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                    <SESSIONINFO SessionID='" + this.SessionID + "' UserID='" + this.UserID + "' TenantName='" + this.TenantName + "' Language='" + this.Language + @"'/>
                                    <TARGETENTITY>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                <ALIAS>ACTIVITYID</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                <OPERATOR>IN</OPERATOR>
                                                <EXPRESSIONVALUE>(" + IDList + @")</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>RESOURCEREQUESTID</FIELDNAME>
                                                    <ALIAS>RESOURCEREQUESTID</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <FILTERID>1</FILTERID>
                                                    <EXPRESSION>STATUS</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>DRAFT</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                        </RELATIONSHIP>
                                      </TARGETENTITY>
                                   </SEARCH>");
            return searchQuery.ToString();
        }

        /// <summary>
        /// Builds the same outer search by ACTIVITYID IN IDList. It then climbs SUBFLOWACTIVITY
        /// bottom-up to the owning workflow process and comes back down through PROCESS_ACTIVITY,
        /// keeping activities whose STARTACTIVITY and ENDACTIVITY are both FALSE. For each such
        /// activity it returns draft resource requests. It also returns performer types filtered on
        /// ISSELECTED equal to 1 and TYPE equal to RESOURCECATEGORY, with the selected
        /// RESOURCECATID and its ISOBSOLETE flag.
        /// </summary>
        private string GetSearchXMLForTask(string IDList)
        {
            // IDList is placed verbatim into the IN filter, as in the activity search, e.g. "7,8"
            // gives (7,8).
            StringBuilder searchQuery = new StringBuilder(500);
            searchQuery.Append(@"<SEARCH>
                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                    <SESSIONINFO SessionID='" + this.SessionID + "' UserID='" + this.UserID + "' TenantName='" + this.TenantName + "' Language='" + this.Language + @"'/>
                                    <TARGETENTITY>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                <ALIAS>ACTIVITYID</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                <OPERATOR>IN</OPERATOR>
                                                <EXPRESSIONVALUE>(" + IDList + @")</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        <RELATIONSHIP NAME='SUBFLOWACTIVITY' HIERARCHY='BOTTOMUP'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                        <ALIAS>ACTIVITYID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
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
                                                <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>RESOURCEREQUESTID</FIELDNAME>
                                                            <ALIAS>RESOURCEREQUESTID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>STATUS</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>DRAFT</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='ACTIVITY_PERFORMERTYPE'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>PERFORMERTYPEID</FIELDNAME>
                                                                    <ALIAS>PERFORMERTYPEID</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>ISSELECTED</FIELDNAME>
                                                                    <ALIAS>ISSELECTED</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>TYPE</FIELDNAME>
                                                                    <ALIAS>TYPE</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='PERFORMERTYPE_SELECTEDRESCAT'>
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
                                                                <FILTERLIST>
                                                                    <FILTER>
                                                                        <FILTERID>1</FILTERID>
                                                                        <EXPRESSION>ISSELECTED</EXPRESSION>
                                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                                        <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                    </FILTER>
                                                                    <FILTER>
                                                                        <FILTERID>2</FILTERID>
                                                                        <EXPRESSION>TYPE</EXPRESSION>
                                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                                        <EXPRESSIONVALUE>RESOURCECATEGORY</EXPRESSIONVALUE>
                                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                    </FILTER>
                                                                </FILTERLIST>
                                                        </RELATIONSHIP>
                                            </RELATIONSHIP>
                                        </RELATIONSHIP>
                                      </TARGETENTITY>
                                   </SEARCH>");
            return searchQuery.ToString();
        }

        /// <summary>
        /// Matches the task search, but adds a DELIVERABLE_TASK level between SUBFLOWACTIVITY and
        /// PROCESS_ACTIVITY. The inner activities, with their draft resource requests and selected
        /// resource categories, are therefore those of the processes reached from each deliverable
        /// process rather than of the process itself.
        /// </summary>
        private string GetSearchXMLForDeliverable(string IDList)
        {
            // The session attributes and IDList are concatenated into the literal exactly as in
            // the other two builders.
            StringBuilder searchQuery = new StringBuilder(500);
            searchQuery.Append(@"<SEARCH>
                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                    <SESSIONINFO SessionID='" + this.SessionID + "' UserID='" + this.UserID + "' TenantName='" + this.TenantName + "' Language='" + this.Language + @"'/>
                                    <TARGETENTITY>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                <ALIAS>ACTIVITYID</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                <OPERATOR>IN</OPERATOR>
                                                <EXPRESSIONVALUE>(" + IDList + @")</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        <RELATIONSHIP NAME='SUBFLOWACTIVITY' HIERARCHY='BOTTOMUP'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='DELIVERABLE_TASK'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
	                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                            <ALIAS>ACTIVITYID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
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
                                                        <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>RESOURCEREQUESTID</FIELDNAME>
                                                                    <ALIAS>RESOURCEREQUESTID</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                            <FILTERLIST>
                                                                <FILTER>
                                                                    <FILTERID>1</FILTERID>
                                                                    <EXPRESSION>STATUS</EXPRESSION>
                                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                                    <EXPRESSIONVALUE>DRAFT</EXPRESSIONVALUE>
                                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                </FILTER>
                                                            </FILTERLIST>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='ACTIVITY_PERFORMERTYPE'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>PERFORMERTYPEID</FIELDNAME>
                                                                    <ALIAS>PERFORMERTYPEID</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>ISSELECTED</FIELDNAME>
                                                                    <ALIAS>ISSELECTED</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>TYPE</FIELDNAME>
                                                                    <ALIAS>TYPE</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='PERFORMERTYPE_SELECTEDRESCAT'>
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
                                                                <FILTERLIST>
                                                                    <FILTER>
                                                                        <FILTERID>1</FILTERID>
                                                                        <EXPRESSION>ISSELECTED</EXPRESSION>
                                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                                        <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                    </FILTER>
                                                                    <FILTER>
                                                                        <FILTERID>2</FILTERID>
                                                                        <EXPRESSION>TYPE</EXPRESSION>
                                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                                        <EXPRESSIONVALUE>RESOURCECATEGORY</EXPRESSIONVALUE>
                                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                    </FILTER>
                                                                </FILTERLIST>
                                                        </RELATIONSHIP>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                        </RELATIONSHIP>
                                      </TARGETENTITY>
                                   </SEARCH>");
            return searchQuery.ToString();
        }

        /// <summary>
        /// Runs the CALCULATE_ROLLEDUP_REQUESTSTATUS stored procedure with the process ID as a
        /// BIGINT parameter and the type as a STRING parameter. It returns nothing: errors and
        /// exceptions are only logged, so callers carry on whether or not the update worked.
        /// </summary>
        private void UpdateRolledupRequestStatus_Project(string WorkflowProcess_ID, string WorkflowProcess_Type)
        {		
            StringBuilder str_InputXML = null;
            WelbezaSearch objSearch = null;
            string returnxml = null;
            string str_AdditionalInfo = null;
            string str_ErrorCollectionXML = null;
            
            try
            {
                // Built with user, language and tenant only; no session ID is passed.
                objSearch = new WelbezaSearch(UserID, Language, TenantName);
                
                str_InputXML = new StringBuilder(100);
                // AppendFormat puts the ID into {0} and the type into {1}, so an ID of "123"
                // yields <VALUE>123</VALUE>. Because the ID is typed BIGINT, it must be numeric
                // text.
                str_InputXML.AppendFormat(@"<PARAMETERCOLLECTION>
                                                        <PARAMETER>
                                                            <NAME>WORKFLOWPROCESS_ID</NAME>
                                                            <TYPE>BIGINT</TYPE>
                                                            <VALUE>{0}</VALUE>
                                                        </PARAMETER>
                                                        <PARAMETER>
                                                            <NAME>TYPE</NAME>
                                                            <TYPE>STRING</TYPE>
                                                            <VALUE>{1}</VALUE>
                                                        </PARAMETER>
                                                     </PARAMETERCOLLECTION>", WorkflowProcess_ID, WorkflowProcess_Type);
                
                // Any text returned here is treated as an error. str_AdditionalInfo is passed by
                // ref but never read afterwards.
                returnxml = objSearch.GetDataUsingStoredProcedure("CALCULATE_ROLLEDUP_REQUESTSTATUS", str_InputXML.ToString(), ref str_AdditionalInfo);
                
                // Null or empty means the procedure succeeded. Anything else is logged together
                // with the parameter XML that was sent.
                if (!string.IsNullOrEmpty(returnxml))
                {                    
                    // Logging event for the error
                    str_ErrorCollectionXML = "<ADDITIONALINFORMATION>" + str_InputXML.ToString() + "</ADDITIONALINFORMATION>";
                    LogErrorEvent("UpdateRolledupRequestStatus_Project", returnxml, str_ErrorCollectionXML);
                }
            }
            catch (Exception e)
            {
                // The exception is appended without an error code, along with whatever returnxml
                // held, which is null if the throw came before the procedure returned.
                ALEngineErrorObj.AppendError(null, this.GetType().ToString(), "UpdateRolledupRequestStatus_Project", e, returnxml);
                // The collected error XML replaces returnxml so that LogErrorEvent receives the
                // full error collection.
                returnxml = ALEngineErrorObj.ErrorCollectionXML;
                
                // Logging event for the error
                str_ErrorCollectionXML = "<ADDITIONALINFORMATION>" + str_InputXML.ToString() + "<EXCEPTION_STACKTRACE>" + e.StackTrace + "</EXCEPTION_STACKTRACE></ADDITIONALINFORMATION>";
                // Unlike the non-exception path, this log entry also carries the exception stack
                // trace inside ADDITIONALINFORMATION.
                LogErrorEvent("UpdateRolledupRequestStatus_Project", returnxml, str_ErrorCollectionXML);
            }
        }
		
		/// <summary>
		/// Asks GroupEngine for the hierarchy of str_UserID and reads every
		/// GROUPCOLLECTION/GROUP/GROUPID value in document order. With bool_CommaSepratedList
		/// false, group IDs 5 and 9 give "GROUPID='5' or GROUPID='9'", an XPath predicate body.
		/// With it true, the same IDs give "5,9".
		/// </summary>
		private void getGroupHierarchyForUser(string str_UserID, bool bool_CommaSepratedList, out string str_GroupIdsXPath)
        {
            GroupEngine objGroupEngine = null;
            string str_OUTPUTXML = null;
            XPathDocument doc = null;
            XPathNodeIterator nav = null;
            StringBuilder str_XPath = null;

            // The out value stays null when the engine returns no XML or no GROUPID nodes, so
            // callers must handle null rather than an empty string.
            str_GroupIdsXPath = null;

            objGroupEngine = new GroupEngine(UserID, Language, TenantName);
            // Only the output XML from this call is used to build the result.
            objGroupEngine.GetHierarchyForUser(str_UserID, out str_OUTPUTXML);

            if (!string.IsNullOrEmpty(str_OUTPUTXML))
            {
                doc = new XPathDocument(new StringReader(str_OUTPUTXML));

                nav = doc.CreateNavigator().Select("GROUPCOLLECTION/GROUP/GROUPID");
                // Count runs the selection once up front. With no matches, no builder is created
                // and the out value stays null.
                if (nav.Count > 0)
                {
                    str_XPath = new StringBuilder(200);

                    while (nav.MoveNext())
                    {
                        if (!bool_CommaSepratedList)
                        {
                            // An empty builder marks the first ID, which gets no leading " or ".
                            // Every later ID is prefixed with it.
                            if (str_XPath.Length == 0)
                            {
                                // Each ID is wrapped in single quotes so the predicate compares
                                // GROUPID as a string.
                                str_XPath.Append("GROUPID='" + nav.Current.Value + "'");
                            }
                            else
                            {
                                str_XPath.Append(" or GROUPID='" + nav.Current.Value + "'");
                            }
                        }
                        else
                        {
                            // The comma form follows the same first-item rule but leaves the IDs
                            // unquoted.
                            if (str_XPath.Length == 0)
                            {
                                str_XPath.Append(nav.Current.Value);
                            }
                            else
                            {
                                str_XPath.Append("," + nav.Current.Value);
                            }
                        }
                    }
                    // Assigned only after at least one ID has been appended, so the result is
                    // never an empty string.
                    str_GroupIdsXPath = str_XPath.ToString();
                }
            }
        }
        #endregion
    }
}
