/*
 * Reads an event-details XML string and, for each PROJECT under
 * EXTRAINFORMATION/PROJECTCOLLECTION, collects six child values and passes them to
 * UpdateTopicsInitiator when every one is non-empty. A non-empty string returned from that call is
 * treated as an error: it is appended to the engine error object, wrapped as error XML and logged
 * for the tenant, and the loop continues. The rest are static XElement predicates and selectors
 * that test a workflow subcategory, task status or field name, or return an element or its
 * TASKPROCESSID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.XPath;
using System.Net.Sockets;
using System.IO;
using System.Xml.Xsl;
using System.Xml.Linq;

using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    /// <summary>
    /// MarketingWorkBench Engine
    /// </summary>
    public partial class MarketingWorkBench : ALBaseEngine {

        /// <summary>
        /// Errors from one project are logged, not thrown, so later projects are still processed.
        /// </summary>
        private void UpdateTopicInitiatorAndSendNotification(string EventDetailsXML) {
            XPathDocument xpDocEventDetailsXML = null;
            XPathNodeIterator xpObjRoot = null;

            string strProjectId = null;
            string strNewUserId = null;
            string strOldUserId = null;
            string strProcessDefinitionId = null;

            string strNotificationError = null;
            string strRole = null;
            string strMarketingMgrId = null;

            xpDocEventDetailsXML = new XPathDocument(new StringReader(EventDetailsXML));
            // The path is relative to the document root, so a root other than EXTRAINFORMATION
            // yields no iterations.
            xpObjRoot = xpDocEventDetailsXML.CreateNavigator().Select("EXTRAINFORMATION/PROJECTCOLLECTION/PROJECT");

            // The six values are declared outside the loop and cleared at the start of each
            // PROJECT, so a PROJECT missing one of these elements is not processed.
            foreach (XPathNavigator xpNav in xpObjRoot) {
                strProjectId = strNewUserId = strOldUserId = strProcessDefinitionId = strRole = strMarketingMgrId = null;
                // Value is the element's text, so an empty element gives an empty string and fails
                // the check below just as a missing one does.
                if (xpNav.SelectSingleNode("PROJECTID") != null) {
                    strProjectId = xpNav.SelectSingleNode("PROJECTID").Value;
                }
                if (xpNav.SelectSingleNode("NEWUSERID") != null) {
                    strNewUserId = xpNav.SelectSingleNode("NEWUSERID").Value;
                }
                if (xpNav.SelectSingleNode("OLDUSERID") != null) {
                    strOldUserId = xpNav.SelectSingleNode("OLDUSERID").Value;
                }
                if (xpNav.SelectSingleNode("PROCESSDEFINITIONID") != null) {
                    strProcessDefinitionId = xpNav.SelectSingleNode("PROCESSDEFINITIONID").Value;
                }
                if (xpNav.SelectSingleNode("ROLETYP") != null) {
                    strRole = xpNav.SelectSingleNode("ROLETYP").Value;
                }
                if (xpNav.SelectSingleNode("PM_APM_User") != null) {
					strMarketingMgrId = xpNav.SelectSingleNode("PM_APM_User").Value;
                }
                // A project lacking any value, for example no ROLETYP, is skipped silently with
                // nothing logged.
                if (!string.IsNullOrEmpty(strProjectId) && !string.IsNullOrEmpty(strNewUserId) &&
                    !string.IsNullOrEmpty(strRole) && !string.IsNullOrEmpty(strOldUserId) && !string.IsNullOrEmpty(strProcessDefinitionId) && !string.IsNullOrEmpty(strMarketingMgrId)) {

                    // The arguments are ordered old user, new user, project, process definition,
                    // manager, role, which differs from the order they are read.
                    strNotificationError = UpdateTopicsInitiator(strOldUserId, strNewUserId, strProjectId, strProcessDefinitionId, strMarketingMgrId, strRole);
                    if (!string.IsNullOrEmpty(strNotificationError)) {
                        // The raw message goes to the error object first; only afterwards is the
                        // string replaced by its XML-wrapped form for logging.
                        ALEngineErrorObj.AppendError("ERR_WHILEUPDATINGTOPICAUTHOR",
                                        this.GetType().ToString(), "ReassignRolesUpdateTopicInitiator", null, strNotificationError);
                        strNotificationError = ALEngineError.PrepareErrorXML(strNotificationError);
                        ExceptionTracing.LogError(TenantName, strNotificationError);
                    }
                }
            }
        }

        static bool FilterTaskTopicType(XElement Activities) {
            // Upper-casing makes "Discussion" and "discussion" match; a missing
            // WORKFLOWSUBCATEGORY throws here.
            return Activities.Element("WORKFLOWSUBCATEGORY").Value.ToUpper() == "DISCUSSION";
        }

        static string SelectTaskTopicTypeProcessIds(XElement Activities) {
            return Activities.Element("TASKPROCESSID").Value;
        }

        static XElement SelectTopics(XElement x) {
            return x;
        }

        static bool RemoveCompletedOrCancelledTasks(XElement x) {
            // Casting a missing STATUS to string gives null, so the result is false; the match is
            // case-sensitive, so "completed" also gives false.
            return ((string)x.Element("STATUS") == "Completed" || (string)x.Element("STATUS") == "Cancelled");
        }

        static XElement SelectTaskTypeTopics(XElement x) {
            return x;
        }

        static bool RemoveCompletedOrCancelledTasksA(XElement x) {
            return ((string)x.Element("STATUS") == "Completed" || (string)x.Element("STATUS") == "Cancelled");
        }

        static bool RemoveMemosFromPostEvents(XElement i) {
            // A missing FIELDNAME throws; only an exact-case "PROCESSFILE" returns true.
            return i.Element("FIELDNAME").Value == "PROCESSFILE";
        }

        static bool RemovingMemos(XElement i) {
            return i.Element("FIELDNAME").Value == "FILESFORAPPROVAL";
        }
    }
}
