/*
 * Gathers the active work tied to given projects or deliverables so that a user's roles can be
 * reassigned, and sends the notices that follow a reassignment. Each lookup method fills a
 * hierarchical SEARCH template for WORKFLOWPROCESS records with the caller's ID list and old user
 * ID, then runs it through OMInterface.GetHierarchialData and hands back the result XML. A project
 * lookup walks down from project to deliverables, tasks and activities, while a deliverable lookup
 * also climbs up to the parent project. The notice methods walk the PROJECT or DELIVERABLE entries
 * of an event's EXTRAINFORMATION XML and stamp one notification per entry, logging each failure
 * and going on with the rest.
 */
using System.Data;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text;
using System.Data.SqlClient;

using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.AuditsEngine;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public partial class MarketingWorkBench : ALBaseEngine
    {
        /// <summary>
        /// str_ProjectIDs is written as it stands inside the IN ( ) of the first filter, so it must
        /// already be a comma-separated list the search accepts. str_OldUserID becomes the value
        /// the task initiator is compared with. Example: with 101,102 and 7 the target filter reads
        /// WORKFLOWPROCESSID IN (101,102), and the task filter keeps only tasks whose TASKINITIATOR
        /// user equals 7.
        /// </summary>
        private string GetActiveProejctsForReassignRoles(string str_ProjectIDs, string str_OldUserID, out string str_ResultXML)
        {
            // Stays null unless GetHierarchialData reports an error, so null is this method's
            // success value.
            string strReturn = null;
            StringBuilder sbSearchString = null;
            OMInterface objOMInterface = null;
            string strResult = null;
            // An out parameter must be assigned on every path; setting it to null first means a
            // failed search leaves the caller with null rather than an unassigned value.
            str_ResultXML = null;

            sbSearchString = new StringBuilder(500);
            // A new OMInterface is built for each lookup from this engine's user, language and
            // tenant; the instance is local and is dropped when the method returns.
            objOMInterface = new OMInterface(this.UserID, Language, this.TenantName);
            // AppendFormat fills {0} to {3} with the session fields and {4} and {5} with the
            // arguments. Any literal brace added to this template must be doubled, or the call
            // throws FormatException. The request selects the projects by ID, their Active
            // complete-access users and undeleted complete-access groups, and their ACTIVE
            // deliverables with each deliverable's manager. Under each deliverable it selects the
            // tasks that are ACTIVE or ONHOLD and were initiated by the old user. Each of those
            // tasks comes with its subcategory and its non-start, non-end activities, each with
            // contributors and primary contributors.
            sbSearchString.AppendFormat(@"<SEARCH>
                                            <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
	                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
	                                            <FILTERLIST>
		                                            <FILTER>
			                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
			                                            <OPERATOR>IN</OPERATOR>
			                                            <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
			                                            <FILTERID>1</FILTERID>
			                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                            </FILTER>
	                                            </FILTERLIST>
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                            </EXPRESSION>
	                                            </SELECTLIST>
                                            
                                                <RELATIONSHIP NAME ='PROCESSCOMPLETEACCESS_USER'>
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
                                                            <EXPRESSIONVALUE>Active</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                </RELATIONSHIP>    
                                                <RELATIONSHIP NAME ='PROCESSCOMPLETEACCESS_GROUP'>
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
	                                            <RELATIONSHIP NAME='PROJECT_DELIVERABLE'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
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
		                                            <RELATIONSHIP NAME='DELIVERABLEMANAGER'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>USERID</FIELDNAME>
					                                            <ALIAS>USERID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
		                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='DELIVERABLE_TASK'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
						                                            <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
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
			                                            <FILTERLIST>
				                                            <FILTER>
					                                            <FILTERID>1</FILTERID>
					                                            <EXPRESSION>STATUS</EXPRESSION>
					                                            <OPERATOR>IN</OPERATOR>
					                                            <EXPRESSIONVALUE>('ACTIVE', 'ONHOLD')</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
				                                            <FILTER>
					                                            <FILTERID>2</FILTERID>
					                                            <EXPRESSION>USERID</EXPRESSION>
					                                            <OPERATOR>EQUALTO</OPERATOR>
					                                            <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
					                                            <RELATIONSHIPNAME>TASKINITIATOR</RELATIONSHIPNAME>
				                                            </FILTER>
			                                            </FILTERLIST>
		                                            </RELATIONSHIP>
	                                            </RELATIONSHIP>
                                            </TARGETENTITY>
                                        </SEARCH>",
                                                        SessionID,
                                                        this.UserID,
                                                        this.TenantName,
                                                        Language,
                                                        str_ProjectIDs, str_OldUserID);
            // Only a null return counts as success. strResult is copied out only then, so on
            // failure the caller gets the error string together with a null str_ResultXML.
            strReturn = objOMInterface.GetHierarchialData(sbSearchString.ToString(), ref strResult);
            if (strReturn == null)
            {
                str_ResultXML = strResult;
            }
            return strReturn;
        }

        /// <summary>
        /// Has the same contract as the project lookup: it returns null with the result in
        /// str_ResultXML, or the GetHierarchialData error. Here str_DeliverableIDs holds
        /// deliverable process IDs, written as they stand into IN ( ), for example 205,206. The
        /// output uses distinct aliases (DELID, PROID, TASKID, TASKCAT) so the deliverable, its
        /// project and its tasks can be told apart, and it also returns task and activity STATUS
        /// values.
        /// </summary>
        private string GetActiveDeliverablesForReassignRoles(string str_DeliverableIDs, string str_OldUserID, out string str_ResultXML)
        {
            string strReturn = null;
            StringBuilder sbSearchString = null;
            OMInterface objOMInterface = null;
            string strResult = null;
            // Assigned up front for the same reason as in the project lookup: the out value must
            // be set even when the search fails.
            str_ResultXML = null;

            sbSearchString = new StringBuilder(500);
            objOMInterface = new OMInterface(this.UserID, Language, this.TenantName);
            // PROJECT_DELIVERABLE is walked BOTTOMUP here to reach each deliverable's parent
            // project, and from it that project's Active complete-access users and undeleted
            // groups. Downward, DELIVERABLE_TASK keeps only ACTIVE or ONHOLD tasks whose
            // TASKINITIATOR is the old user, and its FILTERLIST sits after the TASKINITIATOR
            // relationship inside DELIVERABLE_TASK. Each task lists its initiator, its subcategory
            // and its non-start, non-end activities with their status and contributors.
            // SEARCHALLFACETS False is sent here but not in the project lookup. Literal braces
            // would have to be doubled, as in the other template.
            sbSearchString.AppendFormat(@"<SEARCH>
	                                            <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
	                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>False</SEARCHALLFACETS>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                            <FILTERLIST>
			                                            <FILTER>
				                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                            <OPERATOR>IN</OPERATOR>
				                                            <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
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
                                                    <RELATIONSHIP NAME='PROJECT_DELIVERABLE' HIERARCHY='BOTTOMUP'>
					                                    <SELECTLIST>
						                                    <EXPRESSION>
							                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
							                                    <ALIAS>PROID</ALIAS>
						                                    </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME ='PROCESSCOMPLETEACCESS_USER'>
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
                                                                    <EXPRESSIONVALUE>Active</EXPRESSIONVALUE>
                                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                </FILTER>
                                                            </FILTERLIST>
                                                        </RELATIONSHIP>    
                                                        <RELATIONSHIP NAME ='PROCESSCOMPLETEACCESS_GROUP'>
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
                                                    </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='DELIVERABLE_TASK'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                            <ALIAS>TASKID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>STATUS</FIELDNAME>
					                                            <ALIAS>STATUS</ALIAS>
				                                            </EXPRESSION>                                                           
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
						                                            <ALIAS>TASKCAT</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>                                                       
			                                            </RELATIONSHIP>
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
                                                                <EXPRESSION>
						                                            <FIELDNAME>STATUS</FIELDNAME>
						                                            <ALIAS>STATUS</ALIAS>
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
                                                    <RELATIONSHIP NAME='TASKINITIATOR'>
				                                        <SELECTLIST>
					                                        <EXPRESSION>
						                                        <FIELDNAME>USERID</FIELDNAME>
						                                        <ALIAS>USERID</ALIAS>
					                                        </EXPRESSION>
				                                        </SELECTLIST>
			                                        </RELATIONSHIP>
                                                    <FILTERLIST>
                                                        <FILTER>
	                                                        <FILTERID>1</FILTERID>
	                                                        <EXPRESSION>STATUS</EXPRESSION>
	                                                        <OPERATOR>IN</OPERATOR>
	                                                        <EXPRESSIONVALUE>('ACTIVE', 'ONHOLD')</EXPRESSIONVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER> 
                                                        <FILTER>
					                                        <FILTERID>2</FILTERID>
					                                        <EXPRESSION>USERID</EXPRESSION>
					                                        <OPERATOR>EQUALTO</OPERATOR>
					                                        <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
					                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
					                                        <RELATIONSHIPNAME>TASKINITIATOR</RELATIONSHIPNAME>
				                                        </FILTER>                                                       
                                                    </FILTERLIST>
			                                    </RELATIONSHIP>			                                            
	                                         </TARGETENTITY>
                                            </SEARCH>",
                                                        SessionID,
                                                        this.UserID,
                                                        this.TenantName,
                                                        Language,
                                                        str_DeliverableIDs, str_OldUserID);
            // A non-null return is passed straight back as the error; str_ResultXML is set only
            // when the search succeeds.
            strReturn = objOMInterface.GetHierarchialData(sbSearchString.ToString(), ref strResult);
            if (strReturn == null)
            {
                str_ResultXML = strResult;
            }
            return strReturn;
        }

        /// <summary>
        /// Expects EventDetailsXML with a root EXTRAINFORMATION element holding
        /// PROJECTCOLLECTION/PROJECT entries. Each entry should have PROJECTID, NEWUSERID,
        /// PROCESSDEFINITIONID and PM_APM children. Text that is not well-formed XML makes the
        /// XPathDocument constructor throw, and that exception leaves this method. Nothing is
        /// returned: each failed stamp is added to ALEngineErrorObj and written to the tenant's
        /// error log, and the loop goes on with the next project.
        /// </summary>
        private void SendReassignRolesNotificationsForProject(string EventDetailsXML)
        {
            XPathDocument objXPathDocument = null;
            XPathNodeIterator objXPathNI = null;
            string strProjectID = null;
            string strProcessDefID = null;
            string strNewUserID = null;
            string strPMAPM = null;
            string strErrorCode = null;

            // The whole string is parsed before any project is examined, so a parse error stops
            // every notice for this event, not just one.
            objXPathDocument = new XPathDocument(new System.IO.StringReader(EventDetailsXML));
            // The path starts at the document root, so a PROJECTCOLLECTION that is not directly
            // under a root EXTRAINFORMATION element is never found, and the loop then does
            // nothing.
            objXPathNI = objXPathDocument.CreateNavigator().Select("EXTRAINFORMATION/PROJECTCOLLECTION/PROJECT");

            foreach (XPathNavigator objProject in objXPathNI)
            {
                // Clearing all four values for each entry stops a field of the previous project
                // from being reused when the current entry lacks that element.
                strProjectID = strNewUserID = strProcessDefID = strPMAPM = null;
                if (objProject.SelectSingleNode("PROJECTID") != null)
                {
                    // Value is the element's full text content, so surrounding whitespace is kept
                    // and a present but empty element yields an empty string; the check below
                    // treats that like a missing element.
                    strProjectID = objProject.SelectSingleNode("PROJECTID").Value;
                }
                if (objProject.SelectSingleNode("NEWUSERID") != null)
                {
                    strNewUserID = objProject.SelectSingleNode("NEWUSERID").Value;
                }
                if (objProject.SelectSingleNode("PROCESSDEFINITIONID") != null)
                {
                    strProcessDefID = objProject.SelectSingleNode("PROCESSDEFINITIONID").Value;
                }
                if (objProject.SelectSingleNode("PM_APM") != null)
                {
                    // PM_APM is passed unchanged to StampNotificationForProject_PM_APM; this
                    // method only requires it to be non-empty and leaves its meaning to that call.
                    strPMAPM = objProject.SelectSingleNode("PM_APM").Value;
                }

                // A project is stamped only when all four values are non-empty. An entry missing
                // any of them, such as one without PM_APM, is skipped without recording any error.
                if (!string.IsNullOrEmpty(strProjectID) && !string.IsNullOrEmpty(strNewUserID) && !string.IsNullOrEmpty(strProcessDefID) && !string.IsNullOrEmpty(strPMAPM))
                {
                    // A non-empty return is the failure signal; null or empty means the
                    // notification was stamped.
                    strErrorCode = StampNotificationForProject_PM_APM(strProjectID, strProcessDefID, strNewUserID, strPMAPM);
                    if (!string.IsNullOrEmpty(strErrorCode))
                    {
                        // The error code goes into the engine's error collection first. It is then
                        // wrapped as error XML and logged under the tenant, so one failing project
                        // is recorded without stopping the remaining ones.
                        ALEngineErrorObj.AppendError("ERR_WHILESTAMPINGNOTIFICATIONFORPROJECT", this.GetType().ToString(), "SendReassignRolesNotificationsForProject", null, strErrorCode);
                        strErrorCode = ALEngineError.PrepareErrorXML(strErrorCode);
                        ExceptionTracing.LogError(this.TenantName, strErrorCode);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the same event shape as the project version, but from
        /// DELIVERABLECOLLECTION/DELIVERABLE entries that carry DELIVERABLEID, NEWUSERID,
        /// OLDUSERID, PMID, APMID and PROCESSDEFINITIONID. Malformed XML throws from the
        /// XPathDocument constructor. Stamping errors are collected and logged per deliverable and
        /// never end the loop.
        /// </summary>
        private void SendReassignRolesNotificationsForDeliverable(string EventDetailsXML)
        {
            XPathDocument objXPathDocument = null;
            XPathNodeIterator objXPathNI = null;
            string strDeliverableID = null;
            string strProcessDefID = null;
            string strNewUserID = null;
            string strOldUserID = null;
            string strPMID = null;
            string strAPMID = null;
            string strErrorCode = null;

            objXPathDocument = new XPathDocument(new System.IO.StringReader(EventDetailsXML));
            // As with projects, the path starts at the document root, so DELIVERABLECOLLECTION
            // must sit directly under a root EXTRAINFORMATION element.
            objXPathNI = objXPathDocument.CreateNavigator().Select("EXTRAINFORMATION/DELIVERABLECOLLECTION/DELIVERABLE");

            foreach (XPathNavigator objDeliverable in objXPathNI)
            {
                // Every field is reset for each deliverable, so a value read for the previous
                // entry is never passed on for the current one.
                strDeliverableID = strNewUserID = strOldUserID = strPMID = strAPMID = strProcessDefID = null;
                if (objDeliverable.SelectSingleNode("DELIVERABLEID") != null)
                {
                    // Only the first DELIVERABLEID child is read. An empty element gives an empty
                    // string, which is passed on as it is rather than as null.
                    strDeliverableID = objDeliverable.SelectSingleNode("DELIVERABLEID").Value;
                }
                if (objDeliverable.SelectSingleNode("NEWUSERID") != null)
                {
                    strNewUserID = objDeliverable.SelectSingleNode("NEWUSERID").Value;
                }
                if (objDeliverable.SelectSingleNode("OLDUSERID") != null)
                {
                    strOldUserID = objDeliverable.SelectSingleNode("OLDUSERID").Value;
                }
                if (objDeliverable.SelectSingleNode("PMID") != null)
                {
                    strPMID = objDeliverable.SelectSingleNode("PMID").Value;
                }
                if (objDeliverable.SelectSingleNode("APMID") != null)
                {
                    strAPMID = objDeliverable.SelectSingleNode("APMID").Value;
                }
                if (objDeliverable.SelectSingleNode("PROCESSDEFINITIONID") != null)
                {
                    strProcessDefID = objDeliverable.SelectSingleNode("PROCESSDEFINITIONID").Value;
                }

                // Unlike the project path, there is no emptiness check here. Every deliverable
                // entry reaches StampNotificationForDeliverable_DM, each missing element arrives
                // as null, and that method decides how to handle incomplete entries.
                strErrorCode = StampNotificationForDeliverable_DM(strDeliverableID, strProcessDefID, strPMID, strAPMID, strNewUserID, strOldUserID);
                if (!string.IsNullOrEmpty(strErrorCode))
                {
                    // The failure is recorded with this method's name so the entry points to the
                    // deliverable path. The raw code is then wrapped by PrepareErrorXML and logged
                    // for the tenant before the next deliverable is handled.
                    ALEngineErrorObj.AppendError("ERR_WHILESTAMPINGNOTIFICATIONFORPROJECT", this.GetType().ToString(), "SendReassignRolesNotificationsForDeliverable", null, strErrorCode);
                    strErrorCode = ALEngineError.PrepareErrorXML(strErrorCode);
                    ExceptionTracing.LogError(this.TenantName, strErrorCode);
                }
            }
        }
    }
}
