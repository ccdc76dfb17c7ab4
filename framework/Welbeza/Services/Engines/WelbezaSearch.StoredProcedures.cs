// The stored procedures of the workbench, computed from the entity store (EntityStore.cs describes the files).
// GetDataUsingStoredProcedure(name, <PARAMETERCOLLECTION><PARAMETER><NAME/><TYPE/><VALUE/></PARAMETER>...</PARAMETERCOLLECTION>, ref output):
//   The IDs name processes for a PROJECT; for a DELIVERABLE or TASK they name its node in the parent's graph (the activity
//   whose SUBFLOWACTIVITY it is), as the workbench's delete jobs pass them.
//   GET_ACTIVITY_ALLOCATIONLIST (ProjectList = comma-separated IDs, FETCHFOR): the activities of the processes
//     and of their sub-flow processes (ACTIVITY SUBFLOWACTIVITY) that hold allocations (ACTIVITY_ALLOCATION), each as
//     the UPDATEDATA input that frees them:
//     <ACTIVITYCOLLECTION><ACTIVITY MODIFIED='TRUE'><ACTIVITYID/><ACTIVITY_ALLOCATION TYPE='RELATION' DISASSOCIATE='TRUE'>id</ACTIVITY_ALLOCATION>...</ACTIVITY>...</ACTIVITYCOLLECTION>
//   GET_RESOURCEREQUESTS_FROM_PROCESSID (WORKFLOWPROCESS_IDs, TYPE = PROJECT | DELIVERABLE | TASK): one REQUESTINFORMATION per
//     resource request (ACTIVITY_RESOURCEREQUEST) of the processes' activities (sub-flows included). The category head is
//     RESOURCEREQUEST RESCAT_RESREQUEST -> RESOURCECAT RESOURCECATHEAD -> USER, the acting head RESOURCECAT ACTINGRESOURCECATHEAD.
//     PROJECT: <ADDITIONALINFORMATION><REQUESTINFORMATION RESOURCEREQUESTID=''><RCHEAD RESCATHEADID=''><ACTINGRCHEAD ACTINGRESCATHEADID=''/></RCHEAD></REQUESTINFORMATION>...
//     DELIVERABLE / TASK: REQUESTINFORMATION/PROJECT[@PROJECTID, @PROJECTNAME]/RCHEAD[@RESCATHEADID]/ACTINGRCHEAD[@ACTINGRESCATHEADID]
//       /DELIVERABLE[@DEL_WORKFLOWID] or /TASK[@TASK_WORKFLOWID]/DELIVERABLE[@DELIVERABLENAME]. The project and deliverable of a
//       process are found upwards: the process whose activity has it as SUBFLOWACTIVITY. Without a request the output is empty.
//   CALCULATE_ROLLEDUP_REQUESTSTATUS (WORKFLOWPROCESS_ID, TYPE): rolls the STATUS of the resource requests of the process (sub-flows
//     included) up into its ROLLEDUPREQUESTSTATUS field through the object manager: no request leaves it alone, one common status is
//     taken as it is, a mix with an allocation is PARTIALLY ALLOCATED, any other mix is REQUESTED. The output stays empty.
// Returns null on success, else <ERROR><ERRORCODE/><MESSAGE/></ERROR>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Welbeza.Framework;

namespace Welbeza.Services.Engines
{
    public partial class WelbezaSearch
    {
        public string GetDataUsingStoredProcedure(string ProcedureName, string ParameterXML, ref string OutputXML)
        {
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                XmlDocument parameterDocument = new XmlDocument();
                parameterDocument.LoadXml(ParameterXML);
                foreach (XmlNode parameter in parameterDocument.DocumentElement.SelectNodes("PARAMETER"))
                {
                    parameters[parameter.SelectSingleNode("NAME").InnerText.Trim()] = parameter.SelectSingleNode("VALUE") == null ? "" : parameter.SelectSingleNode("VALUE").InnerText.Trim();
                }
                m_Store = new EntityStore(m_TenantName);
                m_LoadedTypes = new Dictionary<string, XmlDocument>();
                switch ((ProcedureName ?? "").ToUpperInvariant())
                {
                    case "GET_ACTIVITY_ALLOCATIONLIST":
                        OutputXML = GetActivityAllocationList(ProcessIDs(SplitIDs(Parameter(parameters, "ProjectList")), Parameter(parameters, "FETCHFOR")));
                        return null;
                    case "GET_RESOURCEREQUESTS_FROM_PROCESSID":
                        OutputXML = GetResourceRequests(ProcessIDs(SplitIDs(Parameter(parameters, "WORKFLOWPROCESS_IDs")), Parameter(parameters, "TYPE")), Parameter(parameters, "TYPE").ToUpperInvariant());
                        return null;
                    case "CALCULATE_ROLLEDUP_REQUESTSTATUS":
                        return CalculateRolledUpRequestStatus(Parameter(parameters, "WORKFLOWPROCESS_ID"));
                    default:
                        return ProcedureError("SEARCH_STOREDPROCEDURE_NOT_FOUND", ProcedureName);
                }
            }
            catch (Exception exception)
            {
                return ProcedureError("SEARCH_STOREDPROCEDURE_FAILED", exception.Message);
            }
        }

        private static string ProcedureError(string ErrorCode, string Message)
        {
            return "<ERROR><ERRORCODE>" + ErrorCode + "</ERRORCODE><MESSAGE>" + SecurityElement.Escape(Message ?? "") + "</MESSAGE></ERROR>";
        }

        private static string Parameter(Dictionary<string, string> Parameters, string Name)
        {
            string value;
            return Parameters.TryGetValue(Name, out value) ? value : "";
        }

        private static List<string> SplitIDs(string IDs)
        {
            return IDs.Split(',').Select(id => id.Trim()).Where(id => id.Length > 0).Distinct().ToList();
        }

        // A project is named by its process ID; deliverables and tasks by their node in the parent's graph, the
        // activity that holds the process as its sub-flow.
        private List<string> ProcessIDs(List<string> IDs, string Type)
        {
            return Type.ToUpperInvariant() == "PROJECT" ? IDs
                : IDs.SelectMany(id => Links(Record("ACTIVITY", id), "ACTIVITY", "SUBFLOWACTIVITY", "WORKFLOWPROCESS")).Distinct().ToList();
        }

        private XmlElement Record(string EntityType, string ID)
        {
            return EntityStore.FindRecord(LoadType(EntityType), EntityType, ID);
        }

        // The IDs of the RelatedType records that the relationship joins to the record, whichever of the two holds the
        // link (the parent, or the child with PARENTID='TRUE'): the record's own link elements, and the records of
        // RelatedType that point at it. The relationships asked for here join two different types.
        private List<string> Links(XmlElement Record, string EntityType, string Relationship, string RelatedType)
        {
            List<string> ids = new List<string>();
            if (Record == null)
            {
                return ids;
            }
            foreach (XmlElement link in Record.SelectNodes(Relationship))
            {
                if (link.SelectSingleNode("*") == null && link.InnerText.Trim().Length > 0)
                {
                    ids.Add(link.InnerText.Trim());
                }
            }
            string ownID = Record.SelectSingleNode(EntityType + "ID").InnerText.Trim();
            foreach (XmlElement related in LoadType(RelatedType).DocumentElement.SelectNodes(RelatedType))
            {
                foreach (XmlElement link in related.SelectNodes(Relationship))
                {
                    if (link.InnerText.Trim() == ownID)
                    {
                        ids.Add(related.SelectSingleNode(RelatedType + "ID").InnerText.Trim());
                    }
                }
            }
            return ids.Distinct().ToList();
        }

        private string Text(XmlElement Record, string Field)
        {
            XmlNode node = Record == null ? null : Record.SelectSingleNode(Field);
            return node == null ? "" : node.InnerText.Trim();
        }

        // The activities of the process and of its sub-flow processes, each with the process that holds it.
        private List<KeyValuePair<string, XmlElement>> ActivitiesOf(string ProcessID, HashSet<string> Seen)
        {
            List<KeyValuePair<string, XmlElement>> activities = new List<KeyValuePair<string, XmlElement>>();
            if (!Seen.Add(ProcessID))
            {
                return activities;
            }
            foreach (string activityID in Links(Record("WORKFLOWPROCESS", ProcessID), "WORKFLOWPROCESS", "PROCESS_ACTIVITY", "ACTIVITY"))
            {
                XmlElement activity = Record("ACTIVITY", activityID);
                if (activity == null)
                {
                    continue;
                }
                activities.Add(new KeyValuePair<string, XmlElement>(ProcessID, activity));
                foreach (string subFlowID in Links(activity, "ACTIVITY", "SUBFLOWACTIVITY", "WORKFLOWPROCESS"))
                {
                    activities.AddRange(ActivitiesOf(subFlowID, Seen));
                }
            }
            return activities;
        }

        // The process whose activity has ProcessID as its sub-flow, or null.
        private XmlElement ParentProcess(string ProcessID)
        {
            foreach (XmlElement activity in LoadType("ACTIVITY").DocumentElement.SelectNodes("ACTIVITY"))
            {
                if (Links(activity, "ACTIVITY", "SUBFLOWACTIVITY", "WORKFLOWPROCESS").Contains(ProcessID))
                {
                    string activityID = Text(activity, "ACTIVITYID");
                    foreach (XmlElement process in LoadType("WORKFLOWPROCESS").DocumentElement.SelectNodes("WORKFLOWPROCESS"))
                    {
                        if (Links(process, "WORKFLOWPROCESS", "PROCESS_ACTIVITY", "ACTIVITY").Contains(activityID))
                        {
                            return process;
                        }
                    }
                }
            }
            return null;
        }

        private string GetActivityAllocationList(List<string> ProcessIDs)
        {
            StringBuilder result = new StringBuilder("<ACTIVITYCOLLECTION>");
            HashSet<string> seen = new HashSet<string>();
            foreach (string processID in ProcessIDs)
            {
                foreach (KeyValuePair<string, XmlElement> activity in ActivitiesOf(processID, seen))
                {
                    List<string> allocations = Links(activity.Value, "ACTIVITY", "ACTIVITY_ALLOCATION", "ALLOCATION");
                    if (allocations.Count == 0)
                    {
                        continue;
                    }
                    result.Append("<ACTIVITY MODIFIED='TRUE'><ACTIVITYID>" + Text(activity.Value, "ACTIVITYID") + "</ACTIVITYID>");
                    foreach (string allocationID in allocations)
                    {
                        result.Append("<ACTIVITY_ALLOCATION TYPE='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(allocationID) + "</ACTIVITY_ALLOCATION>");
                    }
                    result.Append("</ACTIVITY>");
                }
            }
            return result.Append("</ACTIVITYCOLLECTION>").ToString();
        }

        private string GetResourceRequests(List<string> ProcessIDs, string Type)
        {
            StringBuilder result = new StringBuilder("<ADDITIONALINFORMATION>");
            HashSet<string> seen = new HashSet<string>();
            foreach (string processID in ProcessIDs)
            {
                XmlElement deliverable = Type == "TASK" ? ParentProcess(processID) : Record("WORKFLOWPROCESS", processID);
                XmlElement project = Type == "PROJECT" ? Record("WORKFLOWPROCESS", processID) : ParentProcess(Text(deliverable, "WORKFLOWPROCESSID"));
                foreach (KeyValuePair<string, XmlElement> activity in ActivitiesOf(processID, seen))
                {
                    foreach (string requestID in Links(activity.Value, "ACTIVITY", "ACTIVITY_RESOURCEREQUEST", "RESOURCEREQUEST"))
                    {
                        XmlElement category = null;
                        foreach (string categoryID in Links(Record("RESOURCEREQUEST", requestID), "RESOURCEREQUEST", "RESCAT_RESREQUEST", "RESOURCECAT"))
                        {
                            category = Record("RESOURCECAT", categoryID);
                        }
                        string head = category == null ? "" : string.Join(",", Links(category, "RESOURCECAT", "RESOURCECATHEAD", "USER"));
                        string actingHead = category == null ? "" : string.Join(",", Links(category, "RESOURCECAT", "ACTINGRESOURCECATHEAD", "USER"));
                        string heads = "<RCHEAD RESCATHEADID='" + SecurityElement.Escape(head) + "'><ACTINGRCHEAD ACTINGRESCATHEADID='" + SecurityElement.Escape(actingHead) + "'>";
                        result.Append("<REQUESTINFORMATION RESOURCEREQUESTID='" + SecurityElement.Escape(requestID) + "'>");
                        if (Type == "PROJECT")
                        {
                            result.Append(heads + "</ACTINGRCHEAD></RCHEAD>");
                        }
                        else
                        {
                            result.Append("<PROJECT PROJECTID='" + SecurityElement.Escape(Text(project, "WORKFLOWPROCESSID")) + "' PROJECTNAME='" + SecurityElement.Escape(Text(project, "PROCESSNAME")) + "'>" + heads);
                            if (Type == "TASK")
                            {
                                result.Append("<TASK TASK_WORKFLOWID='" + SecurityElement.Escape(processID) + "'><DELIVERABLE DELIVERABLENAME='" + SecurityElement.Escape(Text(deliverable, "PROCESSNAME")) + "'/></TASK>");
                            }
                            else
                            {
                                result.Append("<DELIVERABLE DEL_WORKFLOWID='" + SecurityElement.Escape(processID) + "'/>");
                            }
                            result.Append("</ACTINGRCHEAD></RCHEAD></PROJECT>");
                        }
                        result.Append("</REQUESTINFORMATION>");
                    }
                }
            }
            return result.ToString().EndsWith("<ADDITIONALINFORMATION>") ? "" : result.Append("</ADDITIONALINFORMATION>").ToString();
        }

        private string CalculateRolledUpRequestStatus(string ProcessID)
        {
            if (Record("WORKFLOWPROCESS", ProcessID) == null)
            {
                return ProcedureError("PROCESS_NOT_FOUND", ProcessID);
            }
            List<string> statuses = new List<string>();
            foreach (KeyValuePair<string, XmlElement> activity in ActivitiesOf(ProcessID, new HashSet<string>()))
            {
                foreach (string requestID in Links(activity.Value, "ACTIVITY", "ACTIVITY_RESOURCEREQUEST", "RESOURCEREQUEST"))
                {
                    statuses.Add(Text(Record("RESOURCEREQUEST", requestID), "STATUS").ToUpperInvariant());
                }
            }
            if (statuses.Count == 0)
            {
                return null;
            }
            string rolledUp;
            if (statuses.Distinct().Count() == 1)
            {
                rolledUp = statuses[0];
            }
            else if (statuses.Any(status => status == "ALLOCATED" || status == "PARTIALLY ALLOCATED"))
            {
                rolledUp = "PARTIALLY ALLOCATED";
            }
            else
            {
                rolledUp = "REQUESTED";
            }
            string queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>UPDATEDATA</METHOD><PARAM Name='INPUTXML'><WORKFLOWPROCESS><WORKFLOWPROCESSID>"
                           + SecurityElement.Escape(ProcessID) + "</WORKFLOWPROCESSID><ROLLEDUPREQUESTSTATUS>" + SecurityElement.Escape(rolledUp)
                           + "</ROLLEDUPREQUESTSTATUS></WORKFLOWPROCESS></PARAM></OPERATION><TRANSACTION>TRUE</TRANSACTION></INPUTXML>";
            return new OMInterface(m_UserID, m_Language, m_TenantName).Execute(ref queue);
        }
    }
}
