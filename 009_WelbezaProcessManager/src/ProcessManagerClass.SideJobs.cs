/*
 * Runs side jobs on stored processes and activities, all in the same way. Each public method first
 * clears m_ReadCache, then reads records with FindStoredRecord and builds an XML update string,
 * which it hands to ExecuteEntityOperation("UPDATEDATA"). Every method returns null on success or
 * an error string from PrepareErrorXML; exceptions are caught and turned into such strings.
 * GetAssetLinks is the shared helper that finds document links. GetTransitions rows are read as
 * from-activity, to-activity and transition ID. DeleteActivitiesFromProcess updates relations
 * first and deletes records afterwards, stopping at the first error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Services.MediaProcessor;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// The jobs around a process's life: submit checks, the data and documents handed on when a process or
    /// activity starts, the media processor jobs, copying and removing activities. Documents are the DIGITALASSET
    /// records that a process or activity links.
    /// </summary>
    public partial class ProcessManagerClass
    {
        /// <summary>
        /// This entity type name is compared with the result of GuessRelatedType, and is also
        /// passed to FindStoredRecord and LinkXML to read and link documents.
        /// </summary>
        private const string DIGITALASSET = "DIGITALASSET";

        // The (relation name, asset ID) pairs of the record's links to DIGITALASSET records.
        private List<KeyValuePair<string, string>> GetAssetLinks(XmlElement Record)
        {
            List<KeyValuePair<string, string>> links = new List<KeyValuePair<string, string>>();
            // A null record gives an empty list. This lets callers pass the result of
            // FindStoredRecord for a missing activity without checking it first.
            if (Record == null)
            {
                return links;
            }
            // Only direct relation children are examined. Each link element holds one asset ID.
            // The same asset under two relation names gives two pairs, for example (A_DOC, 7) and
            // (B_DOC, 7).
            foreach (XmlElement link in Record.ChildNodes.OfType<XmlElement>().Where(c => IsRelation(c)))
            {
                if (GuessRelatedType(link, link.Name, null) == DIGITALASSET && link.InnerText.Trim().Length > 0)
                {
                    links.Add(new KeyValuePair<string, string>(link.Name, link.InnerText.Trim()));
                }
            }
            return links;
        }

        #region Submit checks

        /// <summary>
        /// A task process (WORKFLOWCATEGORY Task) can be submitted when it is Active and every activity before its end
        /// activities is done; a deliverable or project when it is Active and no process that its activities run as their
        /// sub-flow is still open (the workbench completes a deliverable once its tasks are done).
        /// </summary>
        public bool IsSubmitValid(string TaskProcessID)
        {
            // IsSubmitValid reads the stored state from scratch, so a stale read cannot pass the
            // submit check.
            m_ReadCache = null;
            XmlElement process = FindStoredRecord(Constants.WORKFLOWPROCESS, TaskProcessID);
            // A missing process, or any status other than Active, refuses the submit at once.
            if (process == null || !IsStatus(GetText(process, "STATUS"), STATUS_ACTIVE))
            {
                return false;
            }
            // The process counts as a task process if any one of its WORKFLOWINFORMATION links has
            // category Task.
            bool isTask = GetLinks(process, "WORKFLOWPROCESS_WORKFLOWINFORMATION")
                .Any(id => IsStatus(GetText(FindStoredRecord("WORKFLOWINFORMATION", id), "WORKFLOWCATEGORY"), "Task"));
            foreach (string activityID in GetLinks(process, "PROCESS_ACTIVITY"))
            {
                XmlElement activity = FindStoredRecord(Constants.ACTIVITY, activityID);
                // For a task process, an activity blocks the submit when it is neither done nor
                // marked as an end activity; ENDACTIVITY must equal "True" exactly. For any other
                // process, an activity blocks when any of its sub-flow processes is not done.
                // Activities with no stored record are skipped, and a process with no activities
                // can always be submitted.
                if (activity != null && (isTask ? GetText(activity, "ENDACTIVITY") != "True" && !IsDone(GetText(activity, "STATUS"))
                    : GetLinks(activity, "SUBFLOWACTIVITY").Any(id => !IsDone(GetText(FindStoredRecord(Constants.WORKFLOWPROCESS, id), "STATUS")))))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gathers the documents of the task's activities onto the task process (WORKFLOWPROCESS_DIGITALASSET).
        /// </summary>
        public string ConsolidateDocument(string TaskID)
        {
            try
            {
                m_ReadCache = null;
                XmlElement process = FindStoredRecord(Constants.WORKFLOWPROCESS, TaskID);
                StringBuilder xml = new StringBuilder();
                List<string> assetIDs;

                if (process == null)
                {
                    return PrepareErrorXML("PROCESS_NOT_FOUND", "Process " + TaskID + " is not there.");
                }
                // Distinct works on the asset ID alone. A document linked by two activities, or
                // under two relation names, therefore gets a single WORKFLOWPROCESS_DIGITALASSET
                // link.
                assetIDs = GetLinks(process, "PROCESS_ACTIVITY").SelectMany(id => GetAssetLinks(FindStoredRecord(Constants.ACTIVITY, id)))
                    .Select(link => link.Value).Distinct().ToList();
                foreach (string assetID in assetIDs)
                {
                    xml.Append(LinkXML("WORKFLOWPROCESS_DIGITALASSET", DIGITALASSET, assetID));
                }
                // When no activity has documents, nothing is written and null is returned.
                if (xml.Length == 0)
                {
                    return null;
                }
                // The update carries only the process ID and the new relation elements, so the
                // process's other values are left as they are.
                string text = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + TaskID + "</WORKFLOWPROCESSID>" + xml + "</WORKFLOWPROCESS>";
                return ExecuteEntityOperation("UPDATEDATA", ref text);
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_CONSOLIDATEDOCUMENT_FAILED", ex.Message);
            }
        }

        #endregion

        #region On initialisation

        /// <summary>
        /// When the activity becomes Active and has a sub-flow: the sub-flow's process data
        /// (PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS) takes the values of the parent process's data
        /// fields of the same name that it lacks or holds empty.
        /// </summary>
        public string TransferDataOnProcessInitialisation(string ActivityID, string Status)
        {
            try
            {
                m_ReadCache = null;
                XmlElement activity = FindStoredRecord(Constants.ACTIVITY, ActivityID);
                XmlElement parentFields;
                string parentProcessID;

                // The missing-activity error comes before the status test, so it is reported even
                // when Status is not Active.
                if (activity == null)
                {
                    return PrepareErrorXML("ACTIVITY_NOT_FOUND", "Activity " + ActivityID + " is not there.");
                }
                parentProcessID = GetProcessIDOfActivity(ActivityID);
                // Any status other than Active, or an activity that belongs to no process, ends
                // the call quietly with null.
                if (!IsStatus(Status, STATUS_ACTIVE) || parentProcessID == null)
                {
                    return null;
                }
                // A parent process without an information record, or without RELEVANTDATAFIELDS,
                // has nothing to hand on.
                parentFields = GetProcessInformation(parentProcessID, out _)?.SelectSingleNode("RELEVANTDATAFIELDS") as XmlElement;
                if (parentFields == null)
                {
                    return null;
                }
                foreach (string subFlowID in GetLinks(activity, "SUBFLOWACTIVITY"))
                {
                    string informationID;
                    XmlElement information = GetProcessInformation(subFlowID, out informationID);
                    XmlDocument fields = new XmlDocument();
                    string xml;
                    string error;

                    // A sub-flow without its own information record is skipped, and the loop moves
                    // on to the next one.
                    if (information == null)
                    {
                        continue;
                    }
                    // The merge is built in a separate document, starting from the sub-flow's own
                    // fields so its values survive.
                    fields.AppendChild(fields.CreateElement("RELEVANTDATAFIELDS"));
                    if (information.SelectSingleNode("RELEVANTDATAFIELDS") != null)
                    {
                        fields.DocumentElement.InnerXml = information.SelectSingleNode("RELEVANTDATAFIELDS").InnerXml;
                    }
                    // Only the top-level fields are merged, and by name. If the parent has A=1 and
                    // B=2 and the sub-flow has A empty and B=5, the result is A=1 and B=5. A field
                    // the sub-flow lacks is imported whole. Where names repeat, only the first
                    // same-named field is considered.
                    foreach (XmlElement field in parentFields.ChildNodes.OfType<XmlElement>())
                    {
                        XmlNode own = fields.DocumentElement.SelectSingleNode(field.Name);
                        if (own == null)
                        {
                            fields.DocumentElement.AppendChild(fields.ImportNode(field, true));
                        }
                        else if (own.InnerText.Trim().Length == 0)
                        {
                            own.InnerXml = field.InnerXml;
                        }
                    }
                    // fields.OuterXml includes the RELEVANTDATAFIELDS wrapper, so the whole block
                    // of fields is written back.
                    xml = "<WORKFLOWPROCESSINFO><WORKFLOWPROCESSINFOID>" + informationID + "</WORKFLOWPROCESSINFOID>" + fields.OuterXml + "</WORKFLOWPROCESSINFO>";
                    error = ExecuteEntityOperation("UPDATEDATA", ref xml);
                    // The first failing sub-flow stops the loop. Sub-flows updated before it keep
                    // their changes.
                    if (error != null)
                    {
                        return error;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_TRANSFERDATA_FAILED", ex.Message);
            }
        }

        // The process's WORKFLOWPROCESSINFO record (through PROCESS_INFORMATION), or null.
        private XmlElement GetProcessInformation(string ProcessID, out string InformationID)
        {
            XmlElement process = FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID);
            // Only the first PROCESS_INFORMATION link is used. InformationID stays set even when
            // its record is not found, and the method then returns null.
            InformationID = process == null ? null : GetLinks(process, "PROCESS_INFORMATION").FirstOrDefault();
            return InformationID == null ? null : FindStoredRecord("WORKFLOWPROCESSINFO", InformationID);
        }

        /// <summary>
        /// When the activity becomes Active: the documents of its done predecessors are linked to it, under the same
        /// relation names.
        /// </summary>
        public string TransferAssetsOnInitialisation(string ActivityID, string Status)
        {
            try
            {
                m_ReadCache = null;
                XmlElement activity = FindStoredRecord(Constants.ACTIVITY, ActivityID);
                List<KeyValuePair<string, string>> own;
                StringBuilder xml = new StringBuilder();
                string processID;

                if (activity == null)
                {
                    return PrepareErrorXML("ACTIVITY_NOT_FOUND", "Activity " + ActivityID + " is not there.");
                }
                processID = GetProcessIDOfActivity(ActivityID);
                if (!IsStatus(Status, STATUS_ACTIVE) || processID == null)
                {
                    return null;
                }
                // The activity's existing links seed the list, so a document it already has is not
                // linked again.
                own = GetAssetLinks(activity);
                // The predecessors are the from-activities of the transitions that end at this
                // activity, each taken once.
                foreach (string predecessorID in GetTransitions(processID).Where(t => t[1] == ActivityID).Select(t => t[0]).Distinct())
                {
                    XmlElement predecessor = FindStoredRecord(Constants.ACTIVITY, predecessorID);
                    // Predecessors that are not done contribute nothing.
                    if (!IsDone(GetText(predecessor, "STATUS")))
                    {
                        continue;
                    }
                    foreach (KeyValuePair<string, string> link in GetAssetLinks(predecessor))
                    {
                        // Contains compares both the relation name and the asset ID. The same
                        // asset under another relation name is added again. Adding each pair to
                        // own also stops two predecessors from adding the same pair twice.
                        if (!own.Contains(link))
                        {
                            own.Add(link);
                            xml.Append(LinkXML(link.Key, DIGITALASSET, link.Value));
                        }
                    }
                }
                // When no new links were found, no update is sent.
                if (xml.Length == 0)
                {
                    return null;
                }
                string text = "<ACTIVITY><ACTIVITYID>" + ActivityID + "</ACTIVITYID>" + xml + "</ACTIVITY>";
                return ExecuteEntityOperation("UPDATEDATA", ref text);
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_TRANSFERASSETS_FAILED", ex.Message);
            }
        }

        #endregion

        #region Media processor

        /// <summary>
        /// Hands the media processor a rendition job for the media documents (ALCommon.IsMediaFile) of the process and
        /// its activities. Nothing is sent when there are none.
        /// </summary>
        public string CreateMediaProcessorJob(string ProcessID)
        {
            // Passing null in place of the asset ID list takes every media document.
            return SendMediaJob(ProcessID, "RENDITION", null);
        }

        /// <summary>
        /// Hands the media processor a job that makes FLV previews of the media documents of the process and its
        /// activities; DigitalAssetIDs (comma separated) picks some of them, null all.
        /// </summary>
        public string GenerateFLVs(string ProcessID, string DigitalAssetIDs)
        {
            return SendMediaJob(ProcessID, "FLV", DigitalAssetIDs);
        }

        private string SendMediaJob(string ProcessID, string JobType, string DigitalAssetIDs)
        {
            try
            {
                m_ReadCache = null;
                XmlElement process = FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID);
                // The IDs are split on commas and trimmed, so "a, b" becomes a and b. An empty
                // string gives one blank ID that matches nothing, so no job is sent.
                List<string> picked = DigitalAssetIDs == null ? null : DigitalAssetIDs.Split(',').Select(id => id.Trim()).ToList();
                StringBuilder job = new StringBuilder();
                List<string> assetIDs;
                int count = 0;

                if (process == null)
                {
                    return PrepareErrorXML("PROCESS_NOT_FOUND", "Process " + ProcessID + " is not there.");
                }
                // The process's own documents come first, then those of its activities, each asset
                // ID taken once.
                assetIDs = GetAssetLinks(process).Concat(GetLinks(process, "PROCESS_ACTIVITY").SelectMany(id => GetAssetLinks(FindStoredRecord(Constants.ACTIVITY, id))))
                    .Select(link => link.Value).Distinct().ToList();
                // The tenant name and the file names are escaped for XML. The IDs are inserted as
                // they are.
                job.Append("<MEDIAPROCESSORJOB><JOBTYPE>" + JobType + "</JOBTYPE><TENANTNAME>" + System.Security.SecurityElement.Escape(this.TenantName)
                    + "</TENANTNAME><WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID><DIGITALASSETCOLLECTION>");
                foreach (string assetID in assetIDs)
                {
                    XmlElement asset = FindStoredRecord(DIGITALASSET, assetID);
                    // When GetText gives null for FILENAME, the asset's NAME is used instead.
                    string fileName = GetText(asset, "FILENAME") ?? GetText(asset, "NAME");
                    string annotationMethod = null;
                    bool isMedia = false;

                    // Missing assets, and assets outside the picked list, are skipped.
                    if (asset == null || (picked != null && !picked.Contains(assetID)))
                    {
                        continue;
                    }
                    // IsMediaFile reports through isMedia; the annotationMethod value it may set
                    // is not used here.
                    ALCommon.IsMediaFile(this.TenantName, fileName, null, ref annotationMethod, ref isMedia);
                    if (isMedia)
                    {
                        job.Append("<DIGITALASSET><DIGITALASSETID>" + assetID + "</DIGITALASSETID><FILENAME>" + System.Security.SecurityElement.Escape(fileName) + "</FILENAME></DIGITALASSET>");
                        count++;
                    }
                }
                // With no media document the job is dropped and null is returned, so the queue is
                // never touched.
                if (count == 0)
                {
                    return null;
                }
                job.Append("</DIGITALASSETCOLLECTION></MEDIAPROCESSORJOB>");
                // The job goes to the tenant's MediaProcessor folder under the installation
                // directory. Whatever SubmitJob returns is handed back as the result.
                return new MediaProcessorQueue(ALCommon.GetInstallationDir() + this.TenantName + "\\MediaProcessor\\").SubmitJob(job.ToString());
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_MEDIAJOB_FAILED", ex.Message);
            }
        }

        #endregion

        #region Copy and remove

        /// <summary>
        /// Gives in Message the copy of the process, for the caller to store (ENTITY CREATEDATA): a WORKFLOWPROCESS with
        /// its activities, performers and transitions, under new IDs (NewProcessID the process's), all New and 0 percent
        /// done; InputXML (a WORKFLOWPROCESS, may be empty) gives values for the copy. The other links that
        /// AssociationXML names (&lt;ASSOCIATION&gt;&lt;R Type='RELATION'/&gt;...) are copied too, the links to documents only
        /// with CopyAttachments. Sub-flows are not copied.
        /// </summary>
        public string CopyProcess(string ProcessID, string AssociationXML, string InputXML, bool CopyAttachments, out string NewProcessID, out string Message)
        {
            // Both out values are set before the try, so they are defined on every exit. On the
            // not-found path both stay null.
            NewProcessID = null;
            Message = null;
            try
            {
                m_ReadCache = null;
                XmlElement source = FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID);
                XmlDocument copy = new XmlDocument();
                XmlElement process;
                List<string> copiedRelations = new List<string>();
                Dictionary<string, string> activityIDs = new Dictionary<string, string>();
                StringBuilder transitions = new StringBuilder();
                XmlElement activities;

                if (source == null)
                {
                    return PrepareErrorXML("PROCESS_NOT_FOUND", "Process " + ProcessID + " is not there.");
                }
                if (!string.IsNullOrEmpty(AssociationXML))
                {
                    // Only the element names of AssociationXML count. For example, <ASSOCIATION><R
                    // Type='RELATION'/></ASSOCIATION> gives the single name R.
                    copiedRelations = LoadXmlElement(AssociationXML).ChildNodes.OfType<XmlElement>().Select(r => r.Name).ToList();
                }
                process = CopyRecord(copy, source, Constants.WORKFLOWPROCESS, copiedRelations, CopyAttachments);
                copy.AppendChild(process);
                if (!string.IsNullOrEmpty(InputXML))
                {
                    // Each input element replaces all children of the same name and is then
                    // appended. If the input repeats a name, the next pass removes the earlier
                    // import, so the last one wins. Any WORKFLOWPROCESSID in the input is ignored,
                    // because a new ID is set afterwards.
                    foreach (XmlElement value in LoadXmlElement(InputXML).ChildNodes.OfType<XmlElement>().Where(v => v.Name != Constants.WORKFLOWPROCESSID))
                    {
                        foreach (XmlNode old in process.SelectNodes(value.Name))
                        {
                            process.RemoveChild(old);
                        }
                        process.AppendChild(copy.ImportNode(value, true));
                    }
                }
                // The new ID is set after the input values are applied, so InputXML cannot
                // override it.
                NewProcessID = GetUniqueId();
                SetText(process, Constants.WORKFLOWPROCESSID, NewProcessID);
                // CopyRecord dropped the original PROCESS_ACTIVITY, so a new relation is built
                // that holds copies of the activities nested inside it.
                activities = (XmlElement)process.AppendChild(copy.CreateElement("PROCESS_ACTIVITY"));
                activities.SetAttribute("TYPE", "RELATION");
                foreach (string activityID in GetLinks(source, "PROCESS_ACTIVITY"))
                {
                    // Old activity IDs are mapped to new ones so the transitions can be rebuilt. A
                    // listed activity with no stored record makes CopyRecord throw, which ends in
                    // the COPYPROCESS_FAILED error.
                    activityIDs[activityID] = GetUniqueId();
                    SetText((XmlElement)activities.AppendChild(CopyRecord(copy, FindStoredRecord(Constants.ACTIVITY, activityID), Constants.ACTIVITY, copiedRelations, CopyAttachments)),
                        Constants.ACTIVITYID, activityIDs[activityID]);
                }
                // Every transition is rebuilt between the new activity IDs. An endpoint that is
                // not listed under PROCESS_ACTIVITY throws KeyNotFoundException, which also ends
                // in the error.
                foreach (string[] transition in GetTransitions(ProcessID))
                {
                    transitions.Append("<TRANSITION>" + LinkXML("FROMACTIVITY", Constants.ACTIVITY, activityIDs[transition[0]])
                        + LinkXML("TOACTIVITY", Constants.ACTIVITY, activityIDs[transition[1]]) + "</TRANSITION>");
                }
                // The PROCESS_TRANSITION relation is added only when the source has transitions.
                if (transitions.Length > 0)
                {
                    XmlElement relation = (XmlElement)process.AppendChild(copy.CreateElement("PROCESS_TRANSITION"));
                    relation.SetAttribute("TYPE", "RELATION");
                    relation.InnerXml = transitions.ToString();
                }
                // Nothing is stored here. The caller receives the XML in Message, and a null
                // return means success.
                Message = process.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_COPYPROCESS_FAILED", ex.Message);
            }
        }

        // A new record with the values of Source (no ID, New, 0 percent done, no actual dates), its owned records
        // copied likewise, the links named in CopiedRelations kept, the document links only with CopyAttachments.
        private XmlElement CopyRecord(XmlDocument Document, XmlElement Source, string EntityType, List<string> CopiedRelations, bool CopyAttachments)
        {
            XmlElement copy = Document.CreateElement(EntityType);
            foreach (XmlElement child in Source.ChildNodes.OfType<XmlElement>())
            {
                // The record's own ID (EntityType plus "ID", for example ACTIVITYID), the actual
                // dates, the process structure and the sub-flow links are never copied.
                // CopyProcess rebuilds the structure itself.
                if (child.Name == EntityType + "ID" || child.Name == "ACTUALSTARTDATE" || child.Name == "ACTUALENDDATE"
                    || child.Name == "PROCESS_ACTIVITY" || child.Name == "PROCESS_TRANSITION" || child.Name == "SUBFLOWACTIVITY")
                {
                    continue;
                }
                // Plain values are copied as they are.
                if (!IsRelation(child))
                {
                    copy.AppendChild(Document.ImportNode(child, true));
                    continue;
                }
                string relatedType = GuessRelatedType(child, child.Name, null);
                XmlElement related = FindStoredRecord(relatedType, child.InnerText.Trim());
                // An owned relation whose target exists becomes a nested copy, made by recursion,
                // and that copy has no ID element. If the target is missing, the relation falls
                // through to the tests below.
                if (OwnedRelations.Contains(child.Name) && related != null)
                {
                    XmlElement relation = Document.CreateElement(child.Name);
                    relation.SetAttribute("TYPE", "RELATION");
                    relation.AppendChild(CopyRecord(Document, related, relatedType, CopiedRelations, CopyAttachments));
                    copy.AppendChild(relation);
                }
                else if (relatedType == DIGITALASSET ? CopyAttachments : CopiedRelations.Contains(child.Name))
                {
                    copy.AppendChild(Document.ImportNode(child, true));
                }
            }
            // STATUS and PERCENTDONE are reset only when the record has them; they are never
            // added. Nested copies get the same reset through the recursion.
            if (copy.SelectSingleNode("STATUS") != null)
            {
                SetText(copy, "STATUS", STATUS_NEW);
            }
            if (copy.SelectSingleNode("PERCENTDONE") != null)
            {
                SetText(copy, "PERCENTDONE", "0");
            }
            return copy;
        }

        /// <summary>
        /// Removes the activities ActivityIDs (comma separated) from the process: their transitions and their sub-flow
        /// processes go, each predecessor is joined to each successor, the start and end marks follow. With
        /// CalculateTimeLine the activities that followed them are scheduled again (as CalculateTimeLine_Ex). SelectionTime
        /// is the caller's view time; the store keeps no versions to compare it with.
        /// </summary>
        public string DeleteActivitiesFromProcess(string ProcessID, string ActivityIDs, bool CalculateTimeLine, string SelectionTime)
        {
            try
            {
                m_ReadCache = null;
                XmlElement process = FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID);
                List<string> removed;
                List<string[]> transitions;
                StringBuilder xml = new StringBuilder();
                string error;

                if (process == null)
                {
                    return PrepareErrorXML("PROCESS_NOT_FOUND", "Process " + ProcessID + " is not there.");
                }
                // Only IDs linked to the process are kept, so blank and unknown IDs drop out. A
                // null list becomes one blank ID, which removes nothing.
                removed = (ActivityIDs ?? "").Split(',').Select(id => id.Trim()).Where(id => GetLinks(process, "PROCESS_ACTIVITY").Contains(id)).ToList();
                transitions = GetTransitions(ProcessID);
                // The kept transitions are those that touch no removed activity. They are used to
                // avoid adding joins that already exist.
                List<string[]> kept = transitions.Where(t => !removed.Contains(t[0]) && !removed.Contains(t[1])).ToList();
                List<string[]> joined = new List<string[]>();
                List<ActivityInfo> successors = new List<ActivityInfo>();
                string totalDuration = null;
                DateTime dueDate = default(DateTime);
                foreach (string activityID in removed)
                {
                    // The removed activity's neighbours, looking through other removed activities.
                    List<string> after = Neighbours(transitions, activityID, removed, 1);
                    // Each surviving successor is listed once per removed activity it follows.
                    // This list is what the timeline is recalculated from.
                    successors.AddRange(after.Select(id => new ActivityInfo(id, "2")));
                    foreach (string predecessor in Neighbours(transitions, activityID, removed, 0))
                    {
                        // Every predecessor is joined to every successor. For A→B→C→D with B and C
                        // removed: for B, the predecessors are A and the successors, looking past
                        // C, are D, so A→D is joined. C then finds the same A→D pair and adds
                        // nothing.
                        foreach (string successor in after)
                        {
                            if (!kept.Any(t => t[0] == predecessor && t[1] == successor) && !joined.Any(t => t[0] == predecessor && t[1] == successor))
                            {
                                joined.Add(new[] { predecessor, successor });
                            }
                        }
                    }
                }
                // A single update detaches the removed activities and every transition that
                // touches them (t[2] holds the transition's ID), and adds the joined transitions
                // as new TRANSITION records.
                xml.Append("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID>");
                foreach (string activityID in removed)
                {
                    xml.Append("<PROCESS_ACTIVITY TYPE='RELATION' DISASSOCIATE='TRUE'>" + activityID + "</PROCESS_ACTIVITY>");
                }
                foreach (string[] transition in transitions.Where(t => removed.Contains(t[0]) || removed.Contains(t[1])))
                {
                    xml.Append("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + transition[2] + "</PROCESS_TRANSITION>");
                }
                if (joined.Count > 0)
                {
                    xml.Append("<PROCESS_TRANSITION TYPE='RELATION'>");
                    foreach (string[] transition in joined)
                    {
                        xml.Append("<TRANSITION>" + LinkXML("FROMACTIVITY", Constants.ACTIVITY, transition[0]) + LinkXML("TOACTIVITY", Constants.ACTIVITY, transition[1]) + "</TRANSITION>");
                    }
                    xml.Append("</PROCESS_TRANSITION>");
                }
                string text = xml.Append("</WORKFLOWPROCESS>").ToString();
                error = ExecuteEntityOperation("UPDATEDATA", ref text);
                // Records are deleted only after the relations are detached. Each step runs only
                // while error is still null, so the first failure skips every delete after it.
                foreach (string activityID in removed)
                {
                    // The sub-flow IDs are read before the activity is deleted, while its record
                    // can still be found.
                    List<string> subFlows = GetLinks(FindStoredRecord(Constants.ACTIVITY, activityID), "SUBFLOWACTIVITY");
                    foreach (string[] transition in transitions.Where(t => t[0] == activityID || t[1] == activityID))
                    {
                        error = error ?? DeleteEntity("TRANSITION", transition[2]);
                    }
                    error = error ?? DeleteEntity(Constants.ACTIVITY, activityID);
                    foreach (string subFlowID in subFlows)
                    {
                        error = error ?? DeleteProcessRecords(subFlowID);
                    }
                }
                // The start and end marks are worked out again only once the removal is complete.
                error = error ?? MarkStartAndEndActivities(ProcessID);
                // The timeline runs only without an error and with CalculateTimeLine set. Default
                // dates are passed in, and the totalDuration and dueDate it gives back are
                // discarded.
                return error == null && CalculateTimeLine ? this.CalculateTimeLine(ProcessID, default(DateTime), default(DateTime), successors, null, ref totalDuration, ref dueDate) : error;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_DELETEACTIVITIES_FAILED", ex.Message);
            }
        }

        // The activities before (Side 0) or after (Side 1) ActivityID that are not removed, passing through removed ones.
        private static List<string> Neighbours(List<string[]> Transitions, string ActivityID, List<string> Removed, int Side)
        {
            List<string> found = new List<string>();
            // This is a breadth-first search from ActivityID. With Side 0 it matches t[1] and
            // takes t[0] (predecessors); with Side 1 it matches t[0] and takes t[1] (successors).
            Queue<string> pending = new Queue<string>(new[] { ActivityID });
            HashSet<string> seen = new HashSet<string>(pending);
            while (pending.Count > 0)
            {
                string current = pending.Dequeue();
                foreach (string next in Transitions.Where(t => t[1 - Side] == current).Select(t => t[Side]))
                {
                    // The seen set keeps cycles from looping and keeps each neighbour from being
                    // found twice.
                    if (!seen.Add(next))
                    {
                        continue;
                    }
                    // Removed activities are searched further, past them. Kept activities are
                    // collected but not searched further.
                    if (Removed.Contains(next))
                    {
                        pending.Enqueue(next);
                    }
                    else
                    {
                        found.Add(next);
                    }
                }
            }
            return found;
        }

        // Deletes a process with its activities, transitions and their sub-flows.
        private string DeleteProcessRecords(string ProcessID)
        {
            XmlElement process = FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID);
            string error = null;
            if (process == null)
            {
                // A missing process counts as already deleted, and null is returned.
                return null;
            }
            // Transitions go first, then the activities with their sub-flows found depth first,
            // and the process itself last.
            foreach (string transitionID in GetLinks(process, "PROCESS_TRANSITION"))
            {
                error = error ?? DeleteEntity("TRANSITION", transitionID);
            }
            foreach (string activityID in GetLinks(process, "PROCESS_ACTIVITY"))
            {
                // A missing activity record is replaced by an empty element, so GetLinks finds no
                // sub-flows rather than getting null.
                List<string> subFlows = GetLinks(FindStoredRecord(Constants.ACTIVITY, activityID) ?? process.OwnerDocument.CreateElement("NONE"), "SUBFLOWACTIVITY");
                error = error ?? DeleteEntity(Constants.ACTIVITY, activityID);
                foreach (string subFlowID in subFlows)
                {
                    error = error ?? DeleteProcessRecords(subFlowID);
                }
            }
            // The process record is deleted only if every earlier delete succeeded.
            return error ?? DeleteEntity(Constants.WORKFLOWPROCESS, ProcessID);
        }

        /// <summary>
        /// Creates, for the stored process ProcessID, the activities and transitions of the definition
        /// ProcessDefinition (GetProcessDefinitionByID), the requests for them taken from Attributes
        /// (WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY), and schedules them from StartDate. NoOfDays gives the working
        /// days of the process, OutputXML the process as stored. The process keeps SolutionName as SOLUTIONNAME.
        /// </summary>
        public string CreateActivitiesAndTransitionsForProcess(string ProcessDefinitionID, string PackageDefinitionID, string ProcessID, DateTime StartDate,
            XPathNavigator ProcessDefinition, XPathDocument Attributes, string SolutionName, ref int NoOfDays, ref string OutputXML)
        {
            try
            {
                m_ReadCache = null;
                // The definition root is the first WORKFLOWPROCESS at or below ProcessDefinition.
                // If none exists, SelectSingleNode gives null and the call ends in the
                // CREATEACTIVITIES_FAILED error.
                XmlElement definition = LoadXmlElement(ProcessDefinition.SelectSingleNode("descendant-or-self::WORKFLOWPROCESS").OuterXml);
                // Without Attributes, no request values are passed on.
                XPathNavigator request = Attributes == null ? null : Attributes.CreateNavigator().SelectSingleNode("descendant-or-self::WORKFLOWPROCESS");
                string totalDuration;
                DateTime dueDate;
                string error;
                string xml;

                if (FindStoredRecord(Constants.WORKFLOWPROCESS, ProcessID) == null)
                {
                    return PrepareErrorXML("PROCESS_NOT_FOUND", "Process " + ProcessID + " is not there.");
                }
                // The process first takes the definition IDs and SolutionName, escaped for XML; a
                // null SolutionName is stored as an empty value. The activities are created only
                // after this update succeeds.
                xml = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID><PROCESSDEFINITIONID>" + System.Security.SecurityElement.Escape(ProcessDefinitionID)
                    + "</PROCESSDEFINITIONID><PACKAGEDEFINITIONID>" + System.Security.SecurityElement.Escape(PackageDefinitionID) + "</PACKAGEDEFINITIONID><SOLUTIONNAME>"
                    + System.Security.SecurityElement.Escape(SolutionName ?? "") + "</SOLUTIONNAME></WORKFLOWPROCESS>";
                error = ExecuteEntityOperation("UPDATEDATA", ref xml);
                if (error != null)
                {
                    return error;
                }
                error = CreateActivitiesAndTransitions(definition, ProcessID, request == null ? null : LoadXmlElement(request.OuterXml), StartDate, true, SolutionName);
                if (error != null)
                {
                    return error;
                }
                // The schedule runs from StartDate and gives the total duration in working
                // minutes, as text.
                error = NewCalculateTimeLine(ProcessID, StartDate, out totalDuration, out dueDate);
                if (error != null)
                {
                    return error;
                }
                // The day count is rounded up. For example, with 480 working minutes a day, 1000
                // minutes give 3 days. A null duration converts to 0.
                NoOfDays = (int)Math.Ceiling(Convert.ToDouble(totalDuration) / WorkingMinutesPerDay);
                // The process is read again after scheduling, so OutputXML holds the new
                // activities and dates. NoOfDays and OutputXML change only on success.
                OutputXML = ReadEntity(new XmlDocument(), Constants.WORKFLOWPROCESS, ProcessID, null).OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("PROCESSMANAGER_CREATEACTIVITIES_FAILED", ex.Message);
            }
        }

        /// <summary>
        /// The relevant data fields of a process (PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS) with a new
        /// ID in every primary key (a &lt;NAME&gt;ID child of a NAME element), for a copy of the process.
        /// </summary>
        public string GetRDFXMLWithUpdatedPrimaryKeyValues(XmlNode ProcessNode)
        {
            // The path is taken relative to ProcessNode. With no data fields, an empty string is
            // returned.
            XmlNode fields = ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
            if (fields == null)
            {
                return string.Empty;
            }
            // The work is done on a clone, so the caller's node is left unchanged.
            fields = fields.CloneNode(true);
            // A list is taken of all descendants. For each one, the first child named after it
            // plus ID gets a new ID, so <ORDER><ORDERID>1</ORDERID></ORDER> gets a new ORDERID.
            foreach (XmlElement element in fields.SelectNodes("descendant::*").OfType<XmlElement>().ToList())
            {
                XmlNode key = element.SelectSingleNode(element.Name + "ID");
                if (key != null)
                {
                    key.InnerText = GetUniqueId();
                }
            }
            // InnerXml gives the fields without the RELEVANTDATAFIELDS wrapper.
            return fields.InnerXml;
        }

        #endregion
    }
}
