/*
 * Creates process instances from their package definitions, then reads them, changes them and
 * moves them and their activities through the states New, Active, Completed and Cancelled. Every
 * write goes to the entity store as WORKFLOWPROCESS or ACTIVITY XML through
 * ExecuteEntityOperation, and every read comes back through FindStoredRecord, GetLinks and
 * ReadEntity. Each public operation sets m_ReadCache to null before its first read. CreateProcess
 * follows a fixed order: it stores the process to get its ID, then adds each activity, then the
 * transitions (whose stored activity IDs are only known by then), then the derived duration, and
 * last, if asked, the Active state. A state change spreads through mutual recursion:
 * ChangeActivityState calls StartSuccessors, which calls ChangeActivityState for the next
 * activities, and both state methods call ChangeProcessState for sub-flow processes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Process instances: created from their definition, read, changed and moved through their states
    /// (New, Active, Completed, Cancelled). Each public operation returns null on success, else error XML
    /// &lt;ERROR&gt;&lt;ERRORCODE/&gt;&lt;MESSAGE/&gt;&lt;/ERROR&gt;.
    /// An instance is kept in the entity store as records: WORKFLOWPROCESS (STATUS, PERCENTDONE, STARTDATE, DUEDATE,
    /// DURATION) linking its WORKFLOWPROCESSINFO (PROCESSDEFINITIONID, PACKAGEDEFINITIONID, DURATION, STARTDATELOCKED: 0
    /// unless the definition or the request sets it, and the definition's settings) through PROCESS_INFORMATION, its
    /// ACTIVITY records through PROCESS_ACTIVITY and
    /// its TRANSITION records (FROMACTIVITY, TOACTIVITY) through PROCESS_TRANSITION; an ACTIVITY (DURATION in working
    /// minutes, STATUS, PERCENTDONE, STARTACTIVITY, ENDACTIVITY, SEQUENCENUMBER) links its ACTIVITYINFORMATION
    /// (ACTIVITYDEFINITIONID) through ACTIVITY_INFORMATION, its performers (ACTIVITY_PERFORMERTYPE), contributors and
    /// its sub-flow process (SUBFLOWACTIVITY).
    /// </summary>
    public partial class ProcessManagerClass
    {
        /// <summary>
        /// Status values are written exactly as these constants spell them. Reads compare them
        /// through IsStatus, so stored text that differs in case or surrounding spaces still
        /// matches.
        /// </summary>
        private const string STATUS_NEW = "New";
        private const string STATUS_ACTIVE = "Active";
        private const string STATUS_COMPLETED = "Completed";
        private const string STATUS_CANCELLED = "Cancelled";

        /// <summary>
        /// The tenant name passed here sets the folder where LoadPackageDefinitions looks for the
        /// definition files.
        /// </summary>
        public ProcessManagerClass(ulong SessionID, ulong UserID, string CurrentLanguage, string TenantName)
            : base(SessionID, UserID, CurrentLanguage, TenantName)
        {
        }

        /// <summary>
        /// A null status becomes "" and is trimmed before an ordinal case-insensitive compare. So "
        /// completed " matches STATUS_COMPLETED, while null or empty matches none of the four
        /// constants.
        /// </summary>
        private static bool IsStatus(string Status, string Expected)
        {
            return string.Equals((Status ?? "").Trim(), Expected, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Completed and Cancelled both count as finished. StartSuccessors relies on this for its
        /// Join check and for completing the process, so a cancelled predecessor releases its
        /// successors just as a completed one does.
        /// </summary>
        private static bool IsDone(string Status)
        {
            return IsStatus(Status, STATUS_COMPLETED) || IsStatus(Status, STATUS_CANCELLED);
        }

        #region Create

        /// <summary>
        /// Creates an instance of the process ProcessDefinitionID of package PackageDefinitionID. InputXML (a
        /// WORKFLOWPROCESS, may be empty) gives the values of the instance; its PROCESS_ACTIVITY/ACTIVITY entries are
        /// the requests for the definition's activities (matched by ACTIVITYDEFINITIONID, else ACTIVITYNAME); their values and
        /// those of their ACTIVITY_INFORMATION/ACTIVITYINFORMATION hold over the definition's. Source is
        /// kept as its SOLUTIONNAME unless InputXML names one. With ChildInstantiation the sub-flows of the activities are
        /// created too; with StartProcess the new process is made Active. On success InputXML is the stored instance with
        /// its new IDs, its activities' sub-flow processes nested in them (SUBFLOWACTIVITY/WORKFLOWPROCESS).
        /// </summary>
        public string CreateProcess(string PackageDefinitionID, string ProcessDefinitionID, bool ChildInstantiation, bool StartProcess, string Source, ref string InputXML)
        {
            XmlElement definition;
            XmlDocument request = new XmlDocument();
            XmlElement process;
            XmlElement information;
            DateTime startDate;
            string processXML;
            string processID;
            string error;

            try
            {
                // The definition is read from the tenant's files. From here on every read of a
                // stored record starts without the cache.
                m_ReadCache = null;
                // Both IDs are trimmed and null is treated as "". The first package and process
                // whose IDs match win.
                definition = FindProcessDefinition(PackageDefinitionID, ProcessDefinitionID);
                if (definition == null)
                {
                    return PrepareErrorXML("PROCESSDEFINITION_NOT_FOUND", "Package " + PackageDefinitionID + " has no process " + ProcessDefinitionID + ".");
                }
                // An empty or null InputXML becomes a bare WORKFLOWPROCESS element, so requests
                // with and without values go through the same code.
                request.LoadXml(string.IsNullOrEmpty(InputXML) ? "<" + Constants.WORKFLOWPROCESS + "/>" : InputXML);
                // The clone is edited and stored as the process record. request.DocumentElement
                // keeps its PROCESS_ACTIVITY entries, because FindActivityRequest reads them later
                // for each activity.
                process = (XmlElement)request.DocumentElement.CloneNode(true);
                // Activities and transitions are not stored with the process record. They are
                // built from the definition afterwards, and the request's entries only add values
                // to them.
                foreach (XmlNode detail in process.SelectNodes("PROCESS_ACTIVITY | PROCESS_TRANSITION"))
                {
                    process.RemoveChild(detail);
                }
                // The request's PROCESSNAME wins; a missing or empty one takes the definition's
                // name.
                if (string.IsNullOrEmpty(GetText(process, Constants.PROCESSNAME)))
                {
                    SetText(process, Constants.PROCESSNAME, GetText(definition, Constants.PROCESSNAME));
                }
                // Only a missing SOLUTIONNAME element is filled from Source. An element that is
                // present but empty stays empty.
                if (process.SelectSingleNode("SOLUTIONNAME") == null)
                {
                    SetText(process, "SOLUTIONNAME", Source);
                }
                // STATUS and PERCENTDONE from the request are always overwritten. A new instance
                // starts as New at 0, and StartProcess activates it only after all its parts
                // exist.
                SetText(process, "STATUS", STATUS_NEW);
                SetText(process, "PERCENTDONE", "0");
                // The start date that was read or set here is also handed to every activity and
                // sub-flow created below.
                if (!TryReadDate(process.SelectSingleNode(Constants.STARTDATE), out startDate))
                {
                    startDate = DateTime.Now;
                    // Drops seconds and smaller units by removing the ticks past the last whole
                    // minute. For example, 10:15:42.5 becomes 10:15:00.
                    startDate = startDate.AddTicks(-(startDate.Ticks % TimeSpan.TicksPerMinute));
                    // SetText gives back the element. Its InnerXml is set to the text that
                    // DateToXml produces.
                    SetText(process, Constants.STARTDATE, "").InnerXml = DateToXml(startDate);
                }
                // The process information: the request's, else the definition's, with the definition IDs.
                information = process.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO") as XmlElement;
                // A WORKFLOWPROCESSINFO in the request is used as it stands. Otherwise a new
                // PROCESS_INFORMATION relation holds a copy of the definition's information, or an
                // empty WORKFLOWPROCESSINFO when the definition has none.
                if (information == null)
                {
                    information = (XmlElement)process.AppendChild(request.CreateElement("PROCESS_INFORMATION"));
                    information.SetAttribute("TYPE", "RELATION");
                    information = (XmlElement)information.AppendChild(definition.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO") == null
                        ? request.CreateElement("WORKFLOWPROCESSINFO") : request.ImportNode(definition.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO"), true));
                }
                // The definition IDs are always the arguments of this call, even when the
                // request's information names others.
                SetText(information, "PROCESSDEFINITIONID", ProcessDefinitionID);
                SetText(information, "PACKAGEDEFINITIONID", PackageDefinitionID);
                // STARTDATELOCKED falls back to 0 only when neither the request nor the
                // definition's information has the element.
                if (information.SelectSingleNode("STARTDATELOCKED") == null)
                {
                    SetText(information, "STARTDATELOCKED", "0");
                }

                processXML = process.OuterXml;
                // CREATEDATA gives processXML back as stored, and the new WORKFLOWPROCESSID is
                // read from that returned text.
                error = ExecuteEntityOperation("CREATEDATA", ref processXML);
                if (error != null)
                {
                    return error;
                }
                processID = GetText(LoadXmlElement(processXML), Constants.WORKFLOWPROCESSID);

                // The original request element is passed on, so each definition activity can still
                // find its requested values. If this fails, the process record stored above is not
                // removed here.
                error = CreateActivitiesAndTransitions(definition, processID, request.DocumentElement, startDate, ChildInstantiation, Source);
                if (error != null)
                {
                    return error;
                }
                // Without a DURATION of its own the process lasts as long as its longest chain of activities.
                if (string.IsNullOrEmpty(GetText(information, "DURATION")))
                {
                    // The information record is addressed by the WORKFLOWPROCESSINFOID that the
                    // create returned. Its DURATION is the longest chain of the activities just
                    // stored; with A(30) followed by B(60), for example, it is 90.
                    string informationXML = "<WORKFLOWPROCESSINFO><WORKFLOWPROCESSINFOID>" + GetText(LoadXmlElement(processXML), "PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID")
                        + "</WORKFLOWPROCESSINFOID><DURATION>" + GetLongestPathDuration(processID) + "</DURATION></WORKFLOWPROCESSINFO>";
                    error = ExecuteEntityOperation("UPDATEDATA", ref informationXML);
                    if (error != null)
                    {
                        return error;
                    }
                }
                // Activation comes last, so that ChangeProcessState finds the start activities and
                // marks them Active.
                if (StartProcess)
                {
                    error = ChangeProcessState(Convert.ToUInt64(processID), STATUS_ACTIVE, false, false);
                    if (error != null)
                    {
                        return error;
                    }
                }
                // A read with no template gives back the whole stored instance, including the new
                // IDs and the records added by the later updates.
                InputXML = ReadEntity(new XmlDocument(), Constants.WORKFLOWPROCESS, processID, null).OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_CREATEPROCESS_FAILED", ex.Message);
            }
        }

        /// <summary>
        /// CreateProcess that also gives the stored instance as a document (ProcessInformationDocument) and as
        /// text (ProcessInformationXML).
        /// </summary>
        public string CreateProcess(string PackageDefinitionID, string ProcessDefinitionID, bool ChildInstantiation, string Source,
            ref XmlDocument ProcessInformationDocument, ref string InputXML, ref string ProcessInformationXML)
        {
            // This overload never starts the process; it only returns the result in two more
            // forms.
            string error = CreateProcess(PackageDefinitionID, ProcessDefinitionID, ChildInstantiation, false, Source, ref InputXML);
            if (error == null)
            {
                // Both outputs are filled only on success. On failure, the document and text
                // passed in stay as they were.
                ProcessInformationXML = InputXML;
                ProcessInformationDocument = new XmlDocument();
                ProcessInformationDocument.LoadXml(InputXML);
            }
            return error;
        }

        /// <summary>
        /// Each call parses into a new XmlDocument, and the element returned belongs to that
        /// document.
        /// </summary>
        private static XmlElement LoadXmlElement(string Xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(Xml);
            return document.DocumentElement;
        }

        // The request for a definition activity: PROCESS_ACTIVITY/ACTIVITY of Request with its ACTIVITYDEFINITIONID (element,
        // or the workbench's ActivityDefinitionID attribute), else with its ACTIVITYNAME.
        private static XmlElement FindActivityRequest(XmlElement Request, XmlElement ActivityDefinition)
        {
            // A definition activity with no ACTIVITYID gives null here. It then matches only
            // requests that also have no definition ID and carry the same name.
            string definitionID = GetText(ActivityDefinition, Constants.ACTIVITYID);
            string name = GetText(ActivityDefinition, Constants.ACTIVITYNAME);
            List<XmlElement> requests = Request == null ? new List<XmlElement>() : Request.SelectNodes("PROCESS_ACTIVITY/ACTIVITY").OfType<XmlElement>().ToList();

            // A match by definition ID always wins. The name is used only for requests that give
            // no definition ID at all, so a request naming ID 7 is never matched by name to
            // definition activity 5. When several requests match, only the first counts.
            return requests.FirstOrDefault(r => GetText(r, "ACTIVITYDEFINITIONID | @ActivityDefinitionID") == definitionID)
                ?? requests.FirstOrDefault(r => GetText(r, "ACTIVITYDEFINITIONID | @ActivityDefinitionID") == null && GetText(r, Constants.ACTIVITYNAME) == name);
        }

        /// <summary>
        /// Creates, for the stored process ProcessID, the activities and transitions of its definition, each activity
        /// with its performers, contributors, resource requests, sub-flow and Join/Split restrictions.
        /// </summary>
        private string CreateActivitiesAndTransitions(XmlElement Definition, string ProcessID, XmlElement Request, DateTime StartDate,
            bool ChildInstantiation, string Source)
        {
            // Maps each definition ACTIVITYID to the ACTIVITYID the store gave the created
            // activity. The transitions are rewritten through this map.
            Dictionary<string, string> activityIDs = new Dictionary<string, string>();
            List<XmlElement> transitions = Definition.SelectNodes("PROCESS_TRANSITION/TRANSITION").OfType<XmlElement>().ToList();
            // Sequence numbers follow the order of the definition's activities, starting at 1.
            int sequence = 0;
            string error;
            StringBuilder transitionXML;

            foreach (XmlElement activityDefinition in Definition.SelectNodes("PROCESS_ACTIVITY/ACTIVITY"))
            {
                string definitionID = GetText(activityDefinition, Constants.ACTIVITYID);
                string activityID;
                sequence++;
                // An activity is a start when no transition leads to it, and an end when none
                // leaves it. For A→B and B→C, A is the start, C is the end, and B is neither. An
                // activity with no transitions is both, and a self-loop A→A makes A neither.
                error = CreateActivity(ProcessID, activityDefinition, FindActivityRequest(Request, activityDefinition), sequence,
                    !transitions.Any(t => GetText(t, "TOACTIVITY") == definitionID),
                    !transitions.Any(t => GetText(t, "FROMACTIVITY") == definitionID),
                    StartDate, ChildInstantiation, Source, out activityID);
                // The first activity that fails stops the loop. Activities created before it are
                // not removed here.
                if (error != null)
                {
                    return error;
                }
                // If the definition repeats an ACTIVITYID, the later activity takes over the
                // mapping.
                activityIDs[definitionID] = activityID;
            }
            // A definition without transitions needs no second update.
            if (transitions.Count == 0)
            {
                return null;
            }
            // All transitions go into one UPDATEDATA of the process, inside a single
            // PROCESS_TRANSITION relation.
            transitionXML = new StringBuilder("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID><PROCESS_TRANSITION TYPE='RELATION'>");
            foreach (XmlElement transition in transitions)
            {
                string from, to;
                // Both ends must map to an activity created above. A missing or unknown
                // FROMACTIVITY or TOACTIVITY fails the whole transition update, and no transition
                // is written.
                if (!activityIDs.TryGetValue(GetText(transition, "FROMACTIVITY") ?? "", out from) || !activityIDs.TryGetValue(GetText(transition, "TOACTIVITY") ?? "", out to))
                {
                    return PrepareErrorXML("PROCESSDEFINITION_INVALID", "A transition of process " + GetText(Definition, Constants.WORKFLOWPROCESSID) + " names an activity that the process does not have.");
                }
                // The ends are written as links to the stored ACTIVITY records, not as definition
                // IDs.
                transitionXML.Append("<TRANSITION>" + LinkXML("FROMACTIVITY", Constants.ACTIVITY, from) + LinkXML("TOACTIVITY", Constants.ACTIVITY, to) + "</TRANSITION>");
            }
            string xml = transitionXML.Append("</PROCESS_TRANSITION></WORKFLOWPROCESS>").ToString();
            return ExecuteEntityOperation("UPDATEDATA", ref xml);
        }

        // The working minutes of the longest chain of activities of the stored process.
        private long GetLongestPathDuration(string ProcessID)
        {
            // A longest-path pass in dependency order. An activity is taken once every predecessor
            // other than itself has a finish time. Its finish is the latest predecessor finish
            // plus its own duration. For example, with A(30)→B(60), A→C(10), B→D(20) and C→D:
            // A=30, B=90, C=40, D=110, so the result is 110.
            List<string[]> transitions = GetTransitions(ProcessID);
            List<string> remaining = GetLinks(FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID), "PROCESS_ACTIVITY");
            Dictionary<string, long> finishes = new Dictionary<string, long>();

            while (remaining.Count > 0)
            {
                // A self-loop is ignored. An activity on a cycle, or one whose predecessor never
                // gets a finish time, is never picked.
                string next = remaining.FirstOrDefault(id => transitions.Where(t => t[1] == id && t[0] != id).All(t => finishes.ContainsKey(t[0])));
                if (next == null)
                {
                    // When nothing more can be picked, the pass stops. Activities still waiting
                    // add nothing to the result.
                    break;
                }
                finishes[next] = transitions.Where(t => t[1] == next && t[0] != next).Select(t => finishes[t[0]]).DefaultIfEmpty(0).Max()
                    + GetDuration(FindStoredRecord(Constants.ACTIVITY, next));
                remaining.Remove(next);
            }
            // A process without activities lasts 0.
            return finishes.Values.DefaultIfEmpty(0).Max();
        }

        // A relation element that links the record EntityType/ID (written as the record, so that the link knows its type).
        private static string LinkXML(string RelationName, string EntityType, string ID)
        {
            // For example, ("SUBFLOWACTIVITY", "WORKFLOWPROCESS", "42") gives <SUBFLOWACTIVITY
            // TYPE='RELATION'><WORKFLOWPROCESS><WORKFLOWPROCESSID>42</WORKFLOWPROCESSID></WORKFLOWPROCESS></SUBFLOWACTIVITY>.
            return "<" + RelationName + " TYPE='RELATION'><" + EntityType + "><" + EntityType + "ID>" + ID + "</" + EntityType + "ID></" + EntityType + "></" + RelationName + ">";
        }

        /// <summary>
        /// Stores one activity under the process first, which gives it an ID. Then, each in its own
        /// update, it adds the performers, the contributors, the resource request, the sub-flow
        /// process, the transition restrictions, and the response and other facets of the request.
        /// The first error stops it, and the earlier updates stay.
        /// </summary>
        private string CreateActivity(string ProcessID, XmlElement ActivityDefinition, XmlElement ActivityRequest, int SequenceNumber, bool IsStart, bool IsEnd,
            DateTime StartDate, bool ChildInstantiation, string Source, out string ActivityID)
        {
            XmlDocument document = new XmlDocument();
            XmlElement activity = document.CreateElement(Constants.ACTIVITY);
            XmlDocument requestDocument = new XmlDocument();
            XPathNavigator requestNavigator = null;
            XPathNavigator definitionNavigator = ActivityDefinition.CreateNavigator();
            XPathNavigator contributorNavigator;
            string taskInformation, contributorInformation, resourceRequestInformation, performerXML, additionalFacets;
            string error;
            string xml;
            bool isParentID = false;

            // Stays null when the first store fails, so the caller gets no ID.
            ActivityID = null;
            document.AppendChild(activity);
            if (ActivityRequest != null)
            {
                // The request is copied into its own document. Nodes that the navigators delete
                // below are then removed from this copy only, never from the caller's request.
                requestDocument.AppendChild(requestDocument.ImportNode(ActivityRequest, true));
                requestNavigator = requestDocument.DocumentElement.CreateNavigator();
            }
            // The activity's own values: the definition's plain values, then the request's.
            foreach (XmlElement source in new[] { ActivityDefinition, requestDocument.DocumentElement })
            {
                // The definition is copied first and the request second, so a request field with
                // the same name replaces the definition's value.
                if (source == null)
                {
                    continue;
                }
                foreach (XmlElement field in source.ChildNodes.OfType<XmlElement>())
                {
                    // Copies fields that have at most one level of child elements. Relations are
                    // skipped, and so are deeper structures, the definition's ACTIVITYID (the
                    // store gives a new one) and ACTIVITY_PERFORMER (handled through
                    // GetPerformerInformation).
                    if (!IsRelation(field) && !field.ChildNodes.OfType<XmlElement>().Any(c => c.ChildNodes.OfType<XmlElement>().Any())
                        && field.Name != Constants.ACTIVITYID && field.Name != "ACTIVITY_PERFORMER")
                    {
                        SetText(activity, field.Name, "").InnerXml = field.InnerXml;
                    }
                }
            }
            // These are set after the copy, so neither the definition nor the request can change
            // an activity's initial status, progress, sequence or start and end marks.
            SetText(activity, "STATUS", STATUS_NEW);
            SetText(activity, "PERCENTDONE", "0");
            SetText(activity, "SEQUENCENUMBER", SequenceNumber.ToString());
            SetText(activity, "STARTACTIVITY", IsStart ? "True" : "False");
            SetText(activity, "ENDACTIVITY", IsEnd ? "True" : "False");
            // An activity without a duration lasts 0 minutes, for GetLongestPathDuration and the
            // workbench alike.
            if (string.IsNullOrEmpty(GetText(activity, "DURATION")))
            {
                SetText(activity, "DURATION", "0");
            }
            // The activity's information record names its definition: ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYDEFINITIONID;
            // it keeps the activity's DURATION too, where the workbench reads and changes it. The request's values of it
            // hold over the definition's.
            XmlElement information = (XmlElement)activity.AppendChild(ActivityDefinition.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION") != null
                ? document.ImportNode(ActivityDefinition.SelectSingleNode("ACTIVITY_INFORMATION"), true) : document.CreateElement("ACTIVITY_INFORMATION"));
            // Marked as a relation whether it was copied from the definition or made new.
            information.SetAttribute("TYPE", "RELATION");
            // Makes sure an ACTIVITYINFORMATION exists and points back to the definition activity
            // through ACTIVITYDEFINITIONID.
            SetText((XmlElement)information.SelectSingleNode("ACTIVITYINFORMATION") ?? (XmlElement)information.AppendChild(document.CreateElement("ACTIVITYINFORMATION")),
                "ACTIVITYDEFINITIONID", GetText(ActivityDefinition, Constants.ACTIVITYID));
            // The request's information fields replace the definition's, except the two ID fields,
            // which it can never change.
            foreach (XmlElement field in ActivityRequest == null ? new XmlElement[0]
                : ActivityRequest.SelectNodes("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/*[not(self::ACTIVITYINFORMATIONID or self::ACTIVITYDEFINITIONID)]").OfType<XmlElement>())
            {
                SetText((XmlElement)information.SelectSingleNode("ACTIVITYINFORMATION"), field.Name, "").InnerXml = field.InnerXml;
            }
            // When neither information carries a DURATION, it takes the activity's own value, for
            // example 120 from DURATION 120, or 0 from the default above.
            if (string.IsNullOrEmpty(GetText(information, "ACTIVITYINFORMATION/DURATION")))
            {
                SetText((XmlElement)information.SelectSingleNode("ACTIVITYINFORMATION"), "DURATION", GetText(activity, "DURATION"));
            }

            // The activity is created by linking it into the process's PROCESS_ACTIVITY relation,
            // and the reply carries its new ACTIVITYID.
            xml = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID><PROCESS_ACTIVITY TYPE='RELATION'>" + activity.OuterXml + "</PROCESS_ACTIVITY></WORKFLOWPROCESS>";
            error = ExecuteEntityOperation("UPDATEDATA", ref xml);
            if (error != null)
            {
                return error;
            }
            ActivityID = GetText(LoadXmlElement(xml), "PROCESS_ACTIVITY/ACTIVITY/ACTIVITYID");

            // Performers, and with a single performer its contributor or its draft resource request.
            GetPerformerInformation(definitionNavigator, ref requestNavigator, out taskInformation, out contributorInformation, out resourceRequestInformation);
            // requestNavigator is passed by ref, so the performer reading may replace it. The
            // contributor and response steps below use whatever it holds afterwards.
            if (!string.IsNullOrEmpty(taskInformation))
            {
                // The task's performer entries are wrapped in one ACTIVITY_PERFORMERTYPE relation
                // for the new activity.
                error = CreateResources("<" + Constants.ACTIVITY_PERFORMERTYPE + " TYPE='RELATION'>" + taskInformation + "</" + Constants.ACTIVITY_PERFORMERTYPE + ">", ActivityID, out performerXML);
                if (error != null)
                {
                    return error;
                }
            }
            // Contributors in the request take precedence over those from the performer
            // information, which are only used when the request names none.
            contributorNavigator = requestNavigator == null ? null : requestNavigator.SelectSingleNode("ACTIVITY_CONTRIBUTOR");
            if (contributorNavigator != null)
            {
                // The result is checked together with the loop below. The facet is then removed
                // from the request copy, so UpdateAdditionalFacets does not receive it again.
                error = UpdateActivityContributor(ActivityID, contributorNavigator.Clone());
                contributorNavigator.DeleteSelf();
            }
            else if (!string.IsNullOrEmpty(contributorInformation))
            {
                // Each contributor element is sent on its own, and the first failure stops the
                // loop.
                foreach (XmlElement contributor in LoadXmlElement("<CONTRIBUTORS>" + contributorInformation + "</CONTRIBUTORS>").ChildNodes.OfType<XmlElement>())
                {
                    error = UpdateActivityContributor(ActivityID, contributor.CreateNavigator());
                    if (error != null)
                    {
                        break;
                    }
                }
            }
            if (error != null)
            {
                return error;
            }
            if (!string.IsNullOrEmpty(resourceRequestInformation))
            {
                xml = "<" + Constants.ACTIVITY + "><" + Constants.ACTIVITYID + ">" + ActivityID + "</" + Constants.ACTIVITYID + ">" + resourceRequestInformation + "</" + Constants.ACTIVITY + ">";
                // Only writes the facet. Status, timeline and percent done are not touched while
                // the process is still being built.
                error = UpdateActivity(ref xml, true, false, false, false);
                if (error != null)
                {
                    return error;
                }
            }

            // The sub-flow process of the activity.
            if (ChildInstantiation && ActivityDefinition.SelectSingleNode(Constants.ACTIVITY_SUBFLOWINFORMATION + "/" + Constants.SUBFLOWINFORMATION) != null)
            {
                // A sub-flow is only made when ChildInstantiation is set and the definition
                // activity has SUBFLOWINFORMATION.
                string subFlowPackageDefinitionID, subFlowProcessDefinitionID, subFlowProcess;
                GetSubFlowInformation(definitionNavigator, requestNavigator, DateToXml(StartDate), out subFlowPackageDefinitionID, out subFlowProcessDefinitionID, out subFlowProcess);
                // Recursive: the sub-flow is created with ChildInstantiation, so its own sub-flows
                // follow, but it is not started. On success subFlowProcess holds the stored
                // instance, whose ID is linked to this activity.
                error = CreateProcess(subFlowPackageDefinitionID, subFlowProcessDefinitionID, true, false, Source, ref subFlowProcess);
                if (error != null)
                {
                    return error;
                }
                xml = "<" + Constants.ACTIVITY + "><" + Constants.ACTIVITYID + ">" + ActivityID + "</" + Constants.ACTIVITYID + ">"
                    + LinkXML("SUBFLOWACTIVITY", Constants.WORKFLOWPROCESS, GetText(LoadXmlElement(subFlowProcess), Constants.WORKFLOWPROCESSID)) + "</" + Constants.ACTIVITY + ">";
                error = UpdateActivity(ref xml, true, false, false, false);
                if (error != null)
                {
                    return error;
                }
            }

            // The Join and Split restrictions.
            string transitionRestriction;
            // The Join and Split restrictions come from the definition and the request. A Join
            // type written here is what GetJoinType later reads when successors are started.
            GetTransitionRestriction(definitionNavigator, requestNavigator, out transitionRestriction, ref isParentID);
            if (!string.IsNullOrEmpty(transitionRestriction))
            {
                xml = "<" + Constants.ACTIVITY + "><" + Constants.ACTIVITYID + ">" + ActivityID + "</" + Constants.ACTIVITYID + "><" + Constants.TRANSITIONRESTRICTIONSFORACTIVITY
                    + " TYPE='RELATION'>" + transitionRestriction + "</" + Constants.TRANSITIONRESTRICTIONSFORACTIVITY + "></" + Constants.ACTIVITY + ">";
                error = UpdateActivity(ref xml, true, false, false, false);
                if (error != null)
                {
                    return error;
                }
            }

            // The response and the other facets that the request brings.
            if (requestNavigator != null)
            {
                // Like the contributor, the response is written through its own method and then
                // removed from the request copy.
                XPathNavigator response = requestNavigator.SelectSingleNode("ACTIVITY_RESPONSE");
                if (response != null)
                {
                    error = UpdateActivityResponse(ActivityID, response.Clone());
                    response.DeleteSelf();
                    if (error != null)
                    {
                        return error;
                    }
                }
                // The request's remaining facets are handed on once all handled ones have been
                // removed.
                error = UpdateAdditionalFacets(ActivityID, requestNavigator, out additionalFacets);
                if (error != null)
                {
                    return error;
                }
            }
            return null;
        }

        #endregion

        #region Read

        // The template of a read: the attributes element with the association's relations added.
        private static XmlElement BuildTemplate(string AttributesXML, string AssociationXML)
        {
            // Returns null when both inputs are empty, which makes ReadEntity read the whole
            // record. For example, attributes <WORKFLOWPROCESS><STARTDATE/></WORKFLOWPROCESS> with
            // an association holding PROCESS_ACTIVITY give
            // <WORKFLOWPROCESS><STARTDATE/><PROCESS_ACTIVITY .../></WORKFLOWPROCESS>.
            XmlDocument document = new XmlDocument();
            XmlElement template = null;

            if (!string.IsNullOrEmpty(AttributesXML))
            {
                document.LoadXml(AttributesXML);
                template = document.DocumentElement;
            }
            if (!string.IsNullOrEmpty(AssociationXML))
            {
                XmlElement association = LoadXmlElement(AssociationXML);
                if (template == null)
                {
                    // With only an association given, a TEMPLATE element holds the relations.
                    template = (XmlElement)document.AppendChild(document.CreateElement("TEMPLATE"));
                }
                foreach (XmlElement relation in association.ChildNodes.OfType<XmlElement>())
                {
                    // Only the association's child elements are copied, not the association
                    // element itself.
                    template.AppendChild(document.ImportNode(relation, true));
                }
            }
            return template;
        }

        /// <summary>
        /// The process with the fields that AttributesXML names (e.g. &lt;WORKFLOWPROCESS&gt;&lt;STARTDATE/&gt;&lt;/WORKFLOWPROCESS&gt;,
        /// empty: all), the relations that AssociationXML names (&lt;ASSOCIATION&gt;&lt;PROCESS_ACTIVITY Type='RELATION'&gt;&lt;ACTIVITYID/&gt;...)
        /// and always its PROCESS_INFORMATION/WORKFLOWPROCESSINFO.
        /// An unknown process gives the error PROCESS_NOT_FOUND.
        /// </summary>
        public string GetProcess(ulong ProcessID, string AssociationXML, string AttributesXML, ref string OutputXML)
        {
            // Reads the process through the shared GetEntity, which adds PROCESS_INFORMATION to
            // any non-null template.
            return GetEntity(Constants.WORKFLOWPROCESS, ProcessID, AssociationXML, AttributesXML, "PROCESS_NOT_FOUND", ref OutputXML);
        }

        /// <summary>
        /// The activity, read as GetProcess reads a process. An unknown activity gives ACTIVITY_NOT_FOUND.
        /// </summary>
        public string GetActivity(ulong ActivityID, string AssociationXML, string AttributesXML, out string OutputXML)
        {
            // OutputXML is cleared first, so a failed read leaves it null.
            OutputXML = null;
            return GetEntity(Constants.ACTIVITY, ActivityID, AssociationXML, AttributesXML, "ACTIVITY_NOT_FOUND", ref OutputXML);
        }

        private string GetEntity(string EntityType, ulong ID, string AssociationXML, string AttributesXML, string NotFoundCode, ref string OutputXML)
        {
            try
            {
                m_ReadCache = null;
                XmlElement template = BuildTemplate(AttributesXML, AssociationXML);
                // A process always comes with its information (definition IDs, duration, settings): the workbench reads it unasked.
                if (template != null && EntityType == Constants.WORKFLOWPROCESS && template.SelectSingleNode("PROCESS_INFORMATION") == null)
                {
                    ((XmlElement)template.AppendChild(template.OwnerDocument.CreateElement("PROCESS_INFORMATION"))).SetAttribute("TYPE", "RELATION");
                }
                // A null template here means the full record was requested. PROCESS_INFORMATION is
                // only added to templates that were actually built.
                XmlElement entity = ReadEntity(new XmlDocument(), EntityType, ID.ToString(), template);
                if (entity == null)
                {
                    // An unknown ID is reported with the not-found code the caller supplied.
                    return PrepareErrorXML(NotFoundCode, EntityType + " " + ID + " is not there.");
                }
                OutputXML = entity.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                // The error code is built from EntityType, so each entity type gets its own
                // failure code.
                return PrepareErrorXML("PROCESSMANAGER_GET" + EntityType + "_FAILED", ex.Message);
            }
        }

        // The process that holds the activity (through PROCESS_ACTIVITY), or null.
        private string GetProcessIDOfActivity(string ActivityID)
        {
            // Scans every stored process and returns the first one whose PROCESS_ACTIVITY links
            // the activity.
            foreach (XmlElement process in LoadRecords(Constants.WORKFLOWPROCESS).DocumentElement.SelectNodes(Constants.WORKFLOWPROCESS))
            {
                if (GetLinks(process, "PROCESS_ACTIVITY").Contains(ActivityID))
                {
                    return GetText(process, Constants.WORKFLOWPROCESSID);
                }
            }
            return null;
        }

        // The activity whose sub-flow the process is, or null.
        private string GetParentActivityID(string ProcessID)
        {
            // Scans every stored activity and returns the first one whose SUBFLOWACTIVITY links
            // the process.
            foreach (XmlElement activity in LoadRecords(Constants.ACTIVITY).DocumentElement.SelectNodes(Constants.ACTIVITY))
            {
                if (GetLinks(activity, "SUBFLOWACTIVITY").Contains(ProcessID))
                {
                    return GetText(activity, Constants.ACTIVITYID);
                }
            }
            return null;
        }

        // The transitions of the process as (from activity, to activity, transition id).
        private List<string[]> GetTransitions(string ProcessID)
        {
            // Each entry is { FROMACTIVITY, TOACTIVITY, transition ID }. An unknown process gives
            // an empty list.
            List<string[]> transitions = new List<string[]>();
            XmlElement process = FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID);
            if (process == null)
            {
                return transitions;
            }
            foreach (string transitionID in GetLinks(process, "PROCESS_TRANSITION"))
            {
                XmlElement transition = FindStoredRecord("TRANSITION", transitionID);
                // Transitions that are missing, or that lack either end, are left out, so every
                // entry has both activity IDs.
                if (transition != null && GetText(transition, "FROMACTIVITY") != null && GetText(transition, "TOACTIVITY") != null)
                {
                    transitions.Add(new[] { GetText(transition, "FROMACTIVITY"), GetText(transition, "TOACTIVITY"), transitionID });
                }
            }
            return transitions;
        }

        #endregion

        #region Update

        /// <summary>
        /// Writes the changes of a process (WORKFLOWPROCESS with its WORKFLOWPROCESSID). Changed transitions
        /// (PROCESS_TRANSITION) mark the start and end activities again, as UpdateTransitions does. A changed STATUS goes
        /// through ChangeProcessState (with the submit check when CheckSubmitValid); with CalculateTimeLine the process is
        /// scheduled again from its start date.
        /// </summary>
        public string UpdateProcess(bool CalculateTimeLine, bool CheckSubmitValid, ref string InputXML)
        {
            try
            {
                m_ReadCache = null;
                XmlElement process = LoadXmlElement(InputXML);
                string processID = GetText(process, Constants.WORKFLOWPROCESSID);
                XmlNode status = process.SelectSingleNode("STATUS");
                string error;
                string xml;

                // The process must exist before anything is written.
                if (FindStoredRecord(Constants.WORKFLOWPROCESS, processID) == null)
                {
                    return PrepareErrorXML("PROCESS_NOT_FOUND", "Process " + processID + " is not there.");
                }
                if (status != null)
                {
                    // STATUS is removed from the plain update. A changed state is applied below
                    // through ChangeProcessState, which also starts, cancels and rolls up.
                    process.RemoveChild(status);
                }
                xml = process.OuterXml;
                error = ExecuteEntityOperation("UPDATEDATA", ref xml);
                if (error != null)
                {
                    return error;
                }
                InputXML = xml;
                // The start and end marks are recomputed only when the request touched
                // PROCESS_TRANSITION.
                error = process.SelectSingleNode("PROCESS_TRANSITION") == null ? null : MarkStartAndEndActivities(processID);
                if (error != null)
                {
                    return error;
                }
                // The stored status is compared with the requested one; for example, stored
                // "Active" and requested "active" mean no state change. The requested text is
                // otherwise passed on as given.
                if (status != null && !IsStatus(GetText(FindStoredRecord(Constants.WORKFLOWPROCESS, processID), "STATUS"), status.InnerText.Trim()))
                {
                    error = ChangeProcessState(Convert.ToUInt64(processID), status.InnerText.Trim(), CheckSubmitValid, false);
                    if (error != null)
                    {
                        return error;
                    }
                }
                if (CalculateTimeLine)
                {
                    // Reschedules the whole process from its own start date, and the two outputs
                    // are discarded.
                    return NewCalculateTimeLine(processID, default(DateTime), out _, out _);
                }
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_UPDATEPROCESS_FAILED", ex.Message);
            }
        }

        /// <summary>
        /// Writes the changes of an activity, as UpdateActivity(ref InputXML, true, CalculateTimeLine, CheckSubmitValid, CalculatePercentDone).
        /// </summary>
        public string UpdateActivity(bool CalculateTimeLine, bool CheckSubmitValid, bool CalculatePercentDone, ref string InputXML)
        {
            // Always gives ActivityXML back as written.
            return UpdateActivity(ref InputXML, true, CalculateTimeLine, CheckSubmitValid, CalculatePercentDone);
        }

        /// <summary>
        /// Writes the changes of an activity (ACTIVITY with its ACTIVITYID; relation facets with TYPE='RELATION' link,
        /// or create and link, their records). With ReturnUpdatedXML, ActivityXML comes back as written, with the IDs
        /// of the records it created. A changed STATUS goes through ChangeActivityState; with CalculateTimeLine the
        /// activity's process is scheduled again from this activity; with CalculatePercentDone its percent done is
        /// rolled up.
        /// </summary>
        public string UpdateActivity(ref string ActivityXML, bool ReturnUpdatedXML, bool CalculateTimeLine, bool CheckSubmitValid, bool CalculatePercentDone)
        {
            try
            {
                m_ReadCache = null;
                XmlElement activity = LoadXmlElement(ActivityXML);
                string activityID = GetText(activity, Constants.ACTIVITYID);
                XmlNode status = activity.SelectSingleNode("STATUS");
                string processID;
                string error;
                string xml;

                // The activity must exist before anything is written.
                if (FindStoredRecord(Constants.ACTIVITY, activityID) == null)
                {
                    return PrepareErrorXML("ACTIVITY_NOT_FOUND", "Activity " + activityID + " is not there.");
                }
                if (status != null)
                {
                    // As with processes, the status is held back and applied only through
                    // ChangeActivityState.
                    activity.RemoveChild(status);
                }
                xml = activity.OuterXml;
                error = ExecuteEntityOperation("UPDATEDATA", ref xml);
                if (error != null)
                {
                    return error;
                }
                if (ReturnUpdatedXML)
                {
                    // Without ReturnUpdatedXML the caller's XML is left as it was sent.
                    ActivityXML = xml;
                }
                // The state changes only when the stored status differs from the requested one,
                // ignoring case and spaces.
                if (status != null && !IsStatus(GetText(FindStoredRecord(Constants.ACTIVITY, activityID), "STATUS"), status.InnerText.Trim()))
                {
                    error = ChangeActivityState(Convert.ToUInt64(activityID), status.InnerText.Trim(), CheckSubmitValid, false);
                    if (error != null)
                    {
                        return error;
                    }
                }
                // Looked up after the state change. An activity that belongs to no process skips
                // both the timeline and the roll-up.
                processID = GetProcessIDOfActivity(activityID);
                if (CalculateTimeLine && processID != null)
                {
                    string timeLineXML = null, totalDuration = null;
                    DateTime dueDate = default(DateTime);
                    // Reschedules the process starting from this activity, handed over as a single
                    // ActivityInfo of set "2" with no start date of its own.
                    error = CalculateTimeLine_Ex(processID, default(DateTime), new List<ActivityInfo> { new ActivityInfo(activityID, "2") }, ref timeLineXML, ref totalDuration, ref dueDate);
                    if (error != null)
                    {
                        return error;
                    }
                }
                if (CalculatePercentDone && processID != null)
                {
                    // Rolls up the percent done from the activity's process.
                    return CalculatePercentDoneForParent(processID, true);
                }
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_UPDATEACTIVITY_FAILED", ex.Message);
            }
        }

        /// <summary>
        /// Writes the transitions of a process: WORKFLOWPROCESS (WORKFLOWPROCESSID) with PROCESS_TRANSITION relations
        /// holding TRANSITION records (FROMACTIVITY, TOACTIVITY), DISASSOCIATE='TRUE' removing one. The start and end
        /// marks of the activities follow the new transitions. InputXML comes back with the new IDs.
        /// </summary>
        public string UpdateTransitions(ref string InputXML)
        {
            try
            {
                m_ReadCache = null;
                XmlElement process = LoadXmlElement(InputXML);
                string processID = GetText(process, Constants.WORKFLOWPROCESSID);
                string xml = InputXML;
                string error;

                // The root must be WORKFLOWPROCESS and the process must exist. Otherwise
                // PROCESS_NOT_FOUND is returned and nothing is written.
                if (process.Name != Constants.WORKFLOWPROCESS || FindStoredRecord(Constants.WORKFLOWPROCESS, processID) == null)
                {
                    return PrepareErrorXML("PROCESS_NOT_FOUND", "Process " + processID + " is not there.");
                }
                error = ExecuteEntityOperation("UPDATEDATA", ref xml);
                if (error != null)
                {
                    return error;
                }
                InputXML = xml;
                // After any change of transitions, every activity's start and end mark is set
                // again from the stored transitions.
                return MarkStartAndEndActivities(processID);
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_UPDATETRANSITIONS_FAILED", ex.Message);
            }
        }

        // Sets STARTACTIVITY (no transition leads to it) and ENDACTIVITY (none leaves it) on the process's activities.
        private string MarkStartAndEndActivities(string ProcessID)
        {
            // For A→B: A gets STARTACTIVITY True and ENDACTIVITY False, and B the reverse. An
            // activity without transitions gets True for both, and a self-loop sets both marks
            // False.
            List<string[]> transitions = GetTransitions(ProcessID);
            StringBuilder xml = new StringBuilder();
            string text;

            foreach (string activityID in GetLinks(FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID), "PROCESS_ACTIVITY"))
            {
                xml.Append("<ACTIVITY><ACTIVITYID>" + activityID + "</ACTIVITYID><STARTACTIVITY>" + (transitions.Any(t => t[1] == activityID) ? "False" : "True")
                    + "</STARTACTIVITY><ENDACTIVITY>" + (transitions.Any(t => t[0] == activityID) ? "False" : "True") + "</ENDACTIVITY></ACTIVITY>");
            }
            // A process without activities needs no write.
            if (xml.Length == 0)
            {
                return null;
            }
            text = xml.ToString();
            // One update carries an ACTIVITY element for each activity of the process.
            return ExecuteEntityOperation("UPDATEDATA", ref text);
        }

        /// <summary>
        /// Gives every activity named by a key of Activities the state Status (through ChangeActivityState).
        /// </summary>
        public string UpdateActivityStatus(Hashtable Activities, string Status, string Source, string TaskID)
        {
            // Only the keys are read. Each key is converted to an unsigned number, and the first
            // failing activity stops the loop, leaving earlier changes in place.
            foreach (object activityID in Activities.Keys)
            {
                string error = ChangeActivityState(Convert.ToUInt64(activityID), Status, false, false);
                if (error != null)
                {
                    return error;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the start of every activity named by a key of Activities (whose value is true) to today, keeping
        /// its time of day.
        /// </summary>
        public string UpdateActivityStartDates(Hashtable Activities)
        {
            try
            {
                m_ReadCache = null;
                StringBuilder xml = new StringBuilder();
                foreach (DictionaryEntry entry in Activities)
                {
                    XmlElement activity = FindStoredRecord(Constants.ACTIVITY, entry.Key.ToString());
                    DateTime startDate;
                    // Entries whose value is false are skipped before the record is looked up, so
                    // an unknown activity with a false value is not an error.
                    if (!Convert.ToBoolean(entry.Value))
                    {
                        continue;
                    }
                    if (activity == null)
                    {
                        return PrepareErrorXML("ACTIVITY_NOT_FOUND", "Activity " + entry.Key + " is not there.");
                    }
                    if (!TryReadDate(activity.SelectSingleNode(Constants.STARTDATE), out startDate))
                    {
                        // An activity without a readable start date starts today at
                        // WorkingDayStartHour.
                        startDate = DateTime.Today.AddHours(WorkingDayStartHour);
                    }
                    // Keeps the time of day and replaces the day. A start on an earlier day at
                    // 14:30, for example, becomes today at 14:30.
                    xml.Append("<ACTIVITY><ACTIVITYID>" + entry.Key + "</ACTIVITYID><STARTDATE>" + DateToXml(DateTime.Today + startDate.TimeOfDay) + "</STARTDATE></ACTIVITY>");
                }
                string text = xml.ToString();
                // With nothing to move, nothing is written.
                return text.Length == 0 ? null : ExecuteEntityOperation("UPDATEDATA", ref text);
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_UPDATEACTIVITYSTARTDATES_FAILED", ex.Message);
            }
        }

        #endregion

        #region States

        /// <summary>
        /// Gives the process the state State. Active starts its start activities that are still New; Completed sets
        /// its percent done to 100 (with CheckSubmitValid only when IsSubmitValid holds); Cancelled cancels its
        /// activities that are not done. With ApplyToSubFlows the sub-flows of its activities get the state too.
        /// Percent done is then rolled up to the parents.
        /// </summary>
        public string ChangeProcessState(ulong ProcessID, string State, bool CheckSubmitValid, bool ApplyToSubFlows)
        {
            try
            {
                m_ReadCache = null;
                string processID = ProcessID.ToString();
                XmlElement process = FindStoredRecord(Constants.WORKFLOWPROCESS, processID);
                StringBuilder xml = new StringBuilder();
                string error;
                string text;

                if (process == null)
                {
                    return PrepareErrorXML("PROCESS_NOT_FOUND", "Process " + processID + " is not there.");
                }
                // The submit check applies only when completing with CheckSubmitValid. A failed
                // check writes nothing.
                if (CheckSubmitValid && IsStatus(State, STATUS_COMPLETED) && !IsSubmitValid(processID))
                {
                    return PrepareErrorXML("PROCESS_SUBMIT_NOT_VALID", "Process " + processID + " can not be submitted now.");
                }
                xml.Append("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + processID + "</WORKFLOWPROCESSID><STATUS>" + State + "</STATUS>");
                // The actual start is recorded only the first time the process becomes Active,
                // based on whether the element exists.
                if (IsStatus(State, STATUS_ACTIVE) && process.SelectSingleNode("ACTUALSTARTDATE") == null)
                {
                    xml.Append("<ACTUALSTARTDATE>" + DateToXml(DateTime.Now) + "</ACTUALSTARTDATE>");
                }
                if (IsStatus(State, STATUS_COMPLETED))
                {
                    // Completing sets the percent done in the information record to 100 and
                    // records the actual end. The activities themselves keep their status.
                    xml.Append(PercentDoneXML(process, "PROCESS_INFORMATION", "WORKFLOWPROCESSINFO", 100) + "<ACTUALENDDATE>" + DateToXml(DateTime.Now) + "</ACTUALENDDATE>");
                }
                text = xml.Append("</WORKFLOWPROCESS>").ToString();
                error = ExecuteEntityOperation("UPDATEDATA", ref text);
                if (error != null)
                {
                    return error;
                }
                // The process is read again after the update, and its activities are handled one
                // by one.
                foreach (string activityID in GetLinks(FindStoredRecord(Constants.WORKFLOWPROCESS, processID), "PROCESS_ACTIVITY"))
                {
                    XmlElement activity = FindStoredRecord(Constants.ACTIVITY, activityID);
                    string status = GetText(activity, "STATUS");
                    error = null;
                    // Activation only starts activities that are New and marked as start. Their
                    // successors follow later, as each one finishes.
                    if (IsStatus(State, STATUS_ACTIVE) && IsStatus(status, STATUS_NEW) && GetText(activity, "STARTACTIVITY") == "True")
                    {
                        error = ChangeActivityState(Convert.ToUInt64(activityID), STATUS_ACTIVE, false, ApplyToSubFlows);
                    }
                    else if (IsStatus(State, STATUS_CANCELLED) && !IsDone(status))
                    {
                        // Cancelling writes the status directly instead of going through
                        // ChangeActivityState. This sets no actual dates and starts no successors.
                        error = SetActivityStatus(activityID, STATUS_CANCELLED, null);
                    }
                    // With ApplyToSubFlows each linked sub-flow process gets the same state. Once
                    // an error occurs, the ?? skips the remaining calls.
                    if (error == null && ApplyToSubFlows)
                    {
                        foreach (string subFlowID in GetLinks(FindStoredRecord(Constants.ACTIVITY, activityID), "SUBFLOWACTIVITY"))
                        {
                            error = error ?? ChangeProcessState(Convert.ToUInt64(subFlowID), State, false, true);
                        }
                    }
                    if (error != null)
                    {
                        return error;
                    }
                }
                // Percent done is rolled up after all activities have been handled.
                return CalculatePercentDoneForParent(processID, true);
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_CHANGEPROCESSSTATE_FAILED", ex.Message);
            }
        }

        private string SetActivityStatus(string ActivityID, string Status, string MoreXML)
        {
            // A null MoreXML adds nothing, because string concatenation treats null as empty.
            string xml = "<ACTIVITY><ACTIVITYID>" + ActivityID + "</ACTIVITYID><STATUS>" + Status + "</STATUS>" + MoreXML + "</ACTIVITY>";
            return ExecuteEntityOperation("UPDATEDATA", ref xml);
        }

        /// <summary>
        /// Gives the activity the state State. Active makes a New process Active; Completed (with CheckSubmitValid, for an end
        /// activity, only when the process's IsSubmitValid holds) sets percent done to 100, starts the successors whose Join
        /// restriction is met (AND, the default: all predecessors done; OR/XOR: this one) and completes the process
        /// when all its activities are done; Cancelled lets the successors go on the same way. An activity that becomes
        /// Active starts its New sub-flow process (and that its start activities); with ApplyToSubFlows the activity's
        /// sub-flow gets any state. Percent done is then rolled up.
        /// </summary>
        public string ChangeActivityState(ulong ActivityID, string State, bool CheckSubmitValid, bool ApplyToSubFlows)
        {
            try
            {
                m_ReadCache = null;
                string activityID = ActivityID.ToString();
                XmlElement activity = FindStoredRecord(Constants.ACTIVITY, activityID);
                string processID;
                string error;
                string moreXML = "";

                if (activity == null)
                {
                    return PrepareErrorXML("ACTIVITY_NOT_FOUND", "Activity " + activityID + " is not there.");
                }
                processID = GetProcessIDOfActivity(activityID);
                // The submit check applies only when completing an end activity of a process and
                // CheckSubmitValid is set.
                if (CheckSubmitValid && IsStatus(State, STATUS_COMPLETED) && processID != null && GetText(activity, "ENDACTIVITY") == "True" && !IsSubmitValid(processID))
                {
                    return PrepareErrorXML("PROCESS_SUBMIT_NOT_VALID", "Process " + processID + " can not be submitted now.");
                }
                // As with processes, the actual start is recorded only when the activity has none
                // yet.
                if (IsStatus(State, STATUS_ACTIVE) && activity.SelectSingleNode("ACTUALSTARTDATE") == null)
                {
                    moreXML = "<ACTUALSTARTDATE>" + DateToXml(DateTime.Now) + "</ACTUALSTARTDATE>";
                }
                // Completing sets the activity information's percent done to 100 and records the
                // actual end.
                if (IsStatus(State, STATUS_COMPLETED))
                {
                    moreXML = PercentDoneXML(activity, "ACTIVITY_INFORMATION", "ACTIVITYINFORMATION", 100) + "<ACTUALENDDATE>" + DateToXml(DateTime.Now) + "</ACTUALENDDATE>";
                }
                // An error from this write is not returned at once. The ?? below skips the later
                // calls, and the error is returned when the sub-flow loop ends.
                error = SetActivityStatus(activityID, State, moreXML);
                foreach (string subFlowID in GetLinks(FindStoredRecord(Constants.ACTIVITY, activityID), "SUBFLOWACTIVITY"))
                {
                    // A sub-flow always follows when the activity becomes Active while the
                    // sub-flow is still New. For any other state it follows only with
                    // ApplyToSubFlows.
                    if (ApplyToSubFlows || (IsStatus(State, STATUS_ACTIVE) && IsStatus(GetText(FindStoredRecord(Constants.WORKFLOWPROCESS, subFlowID), "STATUS"), STATUS_NEW)))
                    {
                        error = error ?? ChangeProcessState(Convert.ToUInt64(subFlowID), State, false, ApplyToSubFlows);
                    }
                }
                // An activity that belongs to no process stops here, after its own status and
                // sub-flows.
                if (error != null || processID == null)
                {
                    return error;
                }
                // Activating any activity of a New process makes the process Active too, with its
                // actual start.
                if (IsStatus(State, STATUS_ACTIVE) && IsStatus(GetText(FindStoredRecord(Constants.WORKFLOWPROCESS, processID), "STATUS"), STATUS_NEW))
                {
                    string xml = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + processID + "</WORKFLOWPROCESSID><STATUS>" + STATUS_ACTIVE + "</STATUS><ACTUALSTARTDATE>"
                        + DateToXml(DateTime.Now) + "</ACTUALSTARTDATE></WORKFLOWPROCESS>";
                    error = ExecuteEntityOperation("UPDATEDATA", ref xml);
                }
                // Both Completed and Cancelled release the successors.
                if (error == null && IsDone(State))
                {
                    error = StartSuccessors(processID, activityID);
                }
                // Percent done is rolled up only when every earlier step succeeded.
                return error ?? CalculatePercentDoneForParent(processID, true);
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_CHANGEACTIVITYSTATE_FAILED", ex.Message);
            }
        }

        // After ActivityID is done: starts its successors whose Join restriction is met, and completes the process
        // when every activity is done.
        private string StartSuccessors(string ProcessID, string ActivityID)
        {
            // Each successor is handled once, even when several transitions lead to it.
            List<string[]> transitions = GetTransitions(ProcessID);
            List<string> activityIDs = GetLinks(FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID), "PROCESS_ACTIVITY");
            string error = null;

            foreach (string successorID in transitions.Where(t => t[0] == ActivityID).Select(t => t[1]).Distinct())
            {
                XmlElement successor = FindStoredRecord(Constants.ACTIVITY, successorID);
                // Only successors still New are started, so one already Active or done is never
                // restarted.
                if (!IsStatus(GetText(successor, "STATUS"), STATUS_NEW))
                {
                    continue;
                }
                string join = GetJoinType(successor);
                // With A→C and B→C, finishing A while B is Active starts C only if C's Join type
                // is OR or XOR. Under AND, C starts when B finishes too. Any other type is treated
                // like AND.
                bool allDone = transitions.Where(t => t[1] == successorID).All(t => IsDone(GetText(FindStoredRecord(Constants.ACTIVITY, t[0]), "STATUS")));
                if (allDone || join == "OR" || join == "XOR")
                {
                    // Recursive: activating the successor may start its sub-flow and make the
                    // process Active.
                    error = ChangeActivityState(Convert.ToUInt64(successorID), STATUS_ACTIVE, false, false);
                    if (error != null)
                    {
                        return error;
                    }
                }
            }
            // The process is completed once every activity is done and the process itself is not.
            // A process without activities passes the first test.
            if (activityIDs.All(id => IsDone(GetText(FindStoredRecord(Constants.ACTIVITY, id), "STATUS")))
                && !IsDone(GetText(FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID), "STATUS")))
            {
                // This completion writes only the status and actual end, and does not set the
                // percent done to 100 as ChangeProcessState does.
                string xml = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID><STATUS>" + STATUS_COMPLETED
                    + "</STATUS><ACTUALENDDATE>" + DateToXml(DateTime.Now) + "</ACTUALENDDATE></WORKFLOWPROCESS>";
                error = ExecuteEntityOperation("UPDATEDATA", ref xml);
            }
            return error;
        }

        // The Join restriction type of the activity (AND when it has none).
        private string GetJoinType(XmlElement Activity)
        {
            // Returns the type of the first Join restriction that has one, upper-cased so that
            // "or" becomes "OR". Split restrictions, and Join restrictions without a type, are
            // ignored.
            foreach (string restrictionID in GetLinks(Activity, Constants.TRANSITIONRESTRICTIONSFORACTIVITY))
            {
                XmlElement restriction = FindStoredRecord(Constants.TRANSITIONRESTRICTION, restrictionID);
                if (GetText(restriction, "TRANSITIONRESTRICTIONTYPENAME") == "Join" && !string.IsNullOrEmpty(GetText(restriction, "TRANSITIONRESTRICTIONTYPE")))
                {
                    return GetText(restriction, "TRANSITIONRESTRICTIONTYPE").ToUpperInvariant();
                }
            }
            return "AND";
        }

        #endregion
    }
}
