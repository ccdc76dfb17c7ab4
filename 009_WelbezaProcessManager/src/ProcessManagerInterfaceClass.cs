/*
 * Passes every process and activity operation unchanged to one private ProcessManagerClass
 * instance. The operations cover creating, reading, updating, changing state, copying, timeline
 * and due-date calculation, percent-done roll-up and data or asset transfer. The constructor
 * builds that instance, so every later call on this object runs under the identity it was given.
 * Arguments, ref and out parameters and return values pass straight through, and whatever the
 * inner call writes into a ref or out parameter is what the caller gets back. The only state held
 * here is the inner instance, plus the flag the write-only property hands to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Welbeza.ProcessManager;

namespace Welbeza.Framework
{
    /// <summary>
    /// The process manager's face to the engines: every call is handed on to ProcessManagerClass for the caller's
    /// session, user, language and tenant. Calls return null on success, else error XML.
    /// </summary>
    public partial class ProcessManagerInterfaceClass
    {
        /// <summary>
        /// The one inner instance every member delegates to; it holds the identity values given to
        /// the constructor.
        /// </summary>
        private ProcessManagerClass m_ProcessManager;

        /// <summary>
        /// Builds the inner manager at once and performs no checks on the values, so acting for
        /// another session, user, language or tenant needs a new interface object.
        /// </summary>
        public ProcessManagerInterfaceClass(ulong SessionID, ulong UserID, string Language, string TenantName)
        {
            m_ProcessManager = new ProcessManagerClass(SessionID, UserID, Language, TenantName);
        }

        /// <summary>
        /// Write-only: with no getter the flag cannot be read back through this class, and setting
        /// it changes the inner manager's setting for every later call on this object.
        /// </summary>
        public bool SetBaseForCreateDeliverable
        {
            set { m_ProcessManager.SetBaseForCreateDeliverable = value; }
        }

        /// <summary>
        /// This overload takes a StartProcess flag and returns data only through InputXML; the
        /// overload below has no StartProcess flag and also fills a process information document
        /// and its XML.
        /// </summary>
        public string CreateProcess(string PackageDefinitionID, string ProcessDefinitionID, bool ChildInstantiation, bool StartProcess, string Source, ref string InputXML)
        {
            return m_ProcessManager.CreateProcess(PackageDefinitionID, ProcessDefinitionID, ChildInstantiation, StartProcess, Source, ref InputXML);
        }

        /// <summary>
        /// All three trailing parameters are ref, so the inner call can replace the caller's
        /// XmlDocument reference as well as both strings.
        /// </summary>
        public string CreateProcess(string PackageDefinitionID, string ProcessDefinitionID, bool ChildInstantiation, string Source,
            ref XmlDocument ProcessInformationDocument, ref string InputXML, ref string ProcessInformationXML)
        {
            return m_ProcessManager.CreateProcess(PackageDefinitionID, ProcessDefinitionID, ChildInstantiation, Source, ref ProcessInformationDocument, ref InputXML, ref ProcessInformationXML);
        }

        /// <summary>
        /// OutputXML is ref, not out as in GetActivity, so the caller must assign it before the
        /// call, for example to an empty string.
        /// </summary>
        public string GetProcess(ulong ProcessID, string AssociationXML, string AttributesXML, ref string OutputXML)
        {
            return m_ProcessManager.GetProcess(ProcessID, AssociationXML, AttributesXML, ref OutputXML);
        }

        public string GetActivity(ulong ActivityID, string AssociationXML, string AttributesXML, out string OutputXML)
        {
            return m_ProcessManager.GetActivity(ActivityID, AssociationXML, AttributesXML, out OutputXML);
        }

        /// <summary>
        /// The package definition ID is a ulong here, while CreateProcess takes it as a string.
        /// </summary>
        public string GetProcessDefinitionByID(ulong PackageDefinitionID, string ProcessDefinitionID, out string ProcessDefinitionXML)
        {
            return m_ProcessManager.GetProcessDefinitionByID(PackageDefinitionID, ProcessDefinitionID, out ProcessDefinitionXML);
        }

        public string GetPackageDefinitionByName(string PackageDefinitionName, ref string PackageDefinitionXML)
        {
            return m_ProcessManager.GetPackageDefinitionByName(PackageDefinitionName, ref PackageDefinitionXML);
        }

        /// <summary>
        /// The caller's own XPathNavigator object is handed on; no clone is made here.
        /// </summary>
        public string GetActivityGraphicInformationNode(XPathNavigator ActivityNode, bool IsStartActivity, bool IsEndActivity)
        {
            return m_ProcessManager.GetActivityGraphicInformationNode(ActivityNode, IsStartActivity, IsEndActivity);
        }

        public string UpdateProcess(bool CalculateTimeLine, bool CheckSubmitValid, ref string InputXML)
        {
            return m_ProcessManager.UpdateProcess(CalculateTimeLine, CheckSubmitValid, ref InputXML);
        }

        public string UpdateActivity(bool CalculateTimeLine, bool CheckSubmitValid, bool CalculatePercentDone, ref string InputXML)
        {
            return m_ProcessManager.UpdateActivity(CalculateTimeLine, CheckSubmitValid, CalculatePercentDone, ref InputXML);
        }

        public string UpdateTransitions(ref string InputXML)
        {
            return m_ProcessManager.UpdateTransitions(ref InputXML);
        }

        /// <summary>
        /// The caller's Hashtable object itself is passed on; this class makes no copy of it.
        /// </summary>
        public string UpdateActivityStatus(Hashtable Activities, string Status, string Source, string TaskID)
        {
            return m_ProcessManager.UpdateActivityStatus(Activities, Status, Source, TaskID);
        }

        public string UpdateActivityStartDates(Hashtable Activities)
        {
            return m_ProcessManager.UpdateActivityStartDates(Activities);
        }

        public string ChangeProcessState(ulong ProcessID, string State, bool CheckSubmitValid, bool ApplyToSubFlows)
        {
            return m_ProcessManager.ChangeProcessState(ProcessID, State, CheckSubmitValid, ApplyToSubFlows);
        }

        public string ChangeActivityState(ulong ActivityID, string State, bool CheckSubmitValid, bool ApplyToSubFlows)
        {
            return m_ProcessManager.ChangeActivityState(ActivityID, State, CheckSubmitValid, ApplyToSubFlows);
        }

        /// <summary>
        /// Process and activity IDs arrive as strings here, while ChangeProcessState and
        /// ChangeActivityState take ulong IDs.
        /// </summary>
        public string DeleteActivitiesFromProcess(string ProcessID, string ActivityIDs, bool CalculateTimeLine, string SelectionTime)
        {
            return m_ProcessManager.DeleteActivitiesFromProcess(ProcessID, ActivityIDs, CalculateTimeLine, SelectionTime);
        }

        /// <summary>
        /// Both the new process ID and the message are out parameters, so the caller need not
        /// initialise them.
        /// </summary>
        public string CopyProcess(string ProcessID, string AssociationXML, string InputXML, bool CopyAttachments, out string NewProcessID, out string Message)
        {
            return m_ProcessManager.CopyProcess(ProcessID, AssociationXML, InputXML, CopyAttachments, out NewProcessID, out Message);
        }

        /// <summary>
        /// NoOfDays is ref, so the value the caller passes in can be replaced by the inner call
        /// together with OutputXML.
        /// </summary>
        public string CreateActivitiesAndTransitionsForProcess(string ProcessDefinitionID, string PackageDefinitionID, string ProcessID, DateTime StartDate,
            XPathNavigator ProcessDefinition, XPathDocument Attributes, string SolutionName, ref int NoOfDays, ref string OutputXML)
        {
            return m_ProcessManager.CreateActivitiesAndTransitionsForProcess(ProcessDefinitionID, PackageDefinitionID, ProcessID, StartDate, ProcessDefinition, Attributes, SolutionName, ref NoOfDays, ref OutputXML);
        }

        public string GetRDFXMLWithUpdatedPrimaryKeyValues(XmlNode ProcessNode)
        {
            return m_ProcessManager.GetRDFXMLWithUpdatedPrimaryKeyValues(ProcessNode);
        }

        /// <summary>
        /// The same List instance the caller holds is handed on; no copy is made here.
        /// </summary>
        public string CalculateTimeLine_Ex(string ProcessID, DateTime FromDate, List<ActivityInfo> Activities, ref string TimeLineXML, ref string TotalDuration, ref DateTime ProcessDueDate)
        {
            return m_ProcessManager.CalculateTimeLine_Ex(ProcessID, FromDate, Activities, ref TimeLineXML, ref TotalDuration, ref ProcessDueDate);
        }

        public string CalculateTimeLine_Ex_ForCreateDeliverable(string ProcessID, DateTime FromDate, List<ActivityInfo> Activities, XPathNavigator ConcurrentActivities,
            ref string TimeLineXML, ref string TotalDuration, ref DateTime ProcessDueDate)
        {
            return m_ProcessManager.CalculateTimeLine_Ex_ForCreateDeliverable(ProcessID, FromDate, Activities, ConcurrentActivities, ref TimeLineXML, ref TotalDuration, ref ProcessDueDate);
        }

        /// <summary>
        /// Total duration and due date come back through out parameters rather than ref, so no
        /// start values are needed.
        /// </summary>
        public string NewCalculateTimeLine(string ProcessID, DateTime StartDate, out string TotalProcessDuration, out DateTime ProcessDueDate)
        {
            return m_ProcessManager.NewCalculateTimeLine(ProcessID, StartDate, out TotalProcessDuration, out ProcessDueDate);
        }

        /// <summary>
        /// Five of the six parameters are ref, so the deliverable XML, duration, start date and
        /// updated-date XML can all be replaced by the call.
        /// </summary>
        public string CalculateReverseTimeLine(ref string DeliverableXML, string Mode, DateTime ProcessDueDate, ref double ProcessDuration, ref DateTime ProcessStartdate, ref string UpdatedDateXML)
        {
            return m_ProcessManager.CalculateReverseTimeLine(ref DeliverableXML, Mode, ProcessDueDate, ref ProcessDuration, ref ProcessStartdate, ref UpdatedDateXML);
        }

        public string CalculateTimeLineForAutomaticActivity(Hashtable Activities, XPathNavigator WorkflowProcess)
        {
            return m_ProcessManager.CalculateTimeLineForAutomaticActivity(Activities, WorkflowProcess);
        }

        public string CalculatePercentDoneForParent(string ProcessID, bool RollUp)
        {
            return m_ProcessManager.CalculatePercentDoneForParent(ProcessID, RollUp);
        }

        /// <summary>
        /// Returns the inner result as a long directly, not as a status string like most members.
        /// </summary>
        public long ConvertDaysToMinutes(long Days)
        {
            return m_ProcessManager.ConvertDaysToMinutes(Days);
        }

        /// <summary>
        /// The duration is passed as a string of minutes and the due date comes back through the
        /// ref parameter.
        /// </summary>
        public string GetDueDate(DateTime StartDate, string DurationInMinutes, ref DateTime DueDate)
        {
            return m_ProcessManager.GetDueDate(StartDate, DurationInMinutes, ref DueDate);
        }

        /// <summary>
        /// Returns a bool from the inner manager instead of a status string.
        /// </summary>
        public bool IsSubmitValid(string TaskProcessID)
        {
            return m_ProcessManager.IsSubmitValid(TaskProcessID);
        }

        public string ConsolidateDocument(string TaskID)
        {
            return m_ProcessManager.ConsolidateDocument(TaskID);
        }

        public string TransferDataOnProcessInitialisation(string ActivityID, string Status)
        {
            return m_ProcessManager.TransferDataOnProcessInitialisation(ActivityID, Status);
        }

        public string TransferAssetsOnInitialisation(string ActivityID, string Status)
        {
            return m_ProcessManager.TransferAssetsOnInitialisation(ActivityID, Status);
        }

        public string CreateMediaProcessorJob(string ProcessID)
        {
            return m_ProcessManager.CreateMediaProcessorJob(ProcessID);
        }

        public string GenerateFLVs(string ProcessID, string DigitalAssetIDs)
        {
            return m_ProcessManager.GenerateFLVs(ProcessID, DigitalAssetIDs);
        }
    }
}
