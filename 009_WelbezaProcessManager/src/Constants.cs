/*
 * Holds the element and entity names of the process and activity XML as string constants, so code
 * builds and reads that XML without spelling the names inline. Because they are const, their
 * values are copied into each caller when the caller is compiled, so changing a value means
 * rebuilding every caller.
 */
namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Element names of the process and activity XML, each equal to its own name.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// ProcessManagerClass uses ACTIVITY, ACTIVITYID, WORKFLOWPROCESS and WORKFLOWPROCESSID in
        /// two ways: as entity type names passed to FindStoredRecord, and as element names in the
        /// update XML it builds.
        /// </summary>
        public const string ACTIVITY = "ACTIVITY";
        public const string ACTIVITYID = "ACTIVITYID";
        public const string ACTIVITYNAME = "ACTIVITYNAME";
        /// <summary>
        /// The names with an underscore are kept exactly as written. Each value equals its
        /// constant's name, so renaming one means changing both the name and the value.
        /// </summary>
        public const string ACTIVITY_PERFORMER = "ACTIVITY_PERFORMER";
        public const string ACTIVITY_PERFORMERTYPE = "ACTIVITY_PERFORMERTYPE";
        public const string ACTIVITY_SUBFLOWINFORMATION = "ACTIVITY_SUBFLOWINFORMATION";
        public const string ACTIVITY_TRANSITIONRESTRICTIONS = "ACTIVITY_TRANSITIONRESTRICTIONS";
        public const string COMMENTS = "COMMENTS";
        public const string GROUP = "GROUP";
        public const string HOURS = "HOURS";
        public const string ISSELECTED = "ISSELECTED";
        public const string JOIN = "JOIN";
        public const string PACKAGEREFID = "PACKAGEREFID";
        public const string PERFORMER = "PERFORMER";
        public const string PERFORMERID = "PERFORMERID";
        public const string PERFORMERTYPE = "PERFORMERTYPE";
        public const string PERFORMERTYPEID = "PERFORMERTYPEID";
        public const string PERFORMERTYPE_GROUP = "PERFORMERTYPE_GROUP";
        public const string PERFORMERTYPE_RESCAT = "PERFORMERTYPE_RESCAT";
        public const string PERFORMERTYPE_SELECTEDGROUP = "PERFORMERTYPE_SELECTEDGROUP";
        public const string PERFORMERTYPE_SELECTEDRESCAT = "PERFORMERTYPE_SELECTEDRESCAT";
        public const string PROCESSNAME = "PROCESSNAME";
        public const string PROCESSREFID = "PROCESSREFID";
        public const string RESOURCECATEGORY = "RESOURCECATEGORY";
        public const string SPLIT = "SPLIT";
        public const string STARTDATE = "STARTDATE";
        public const string SUBFLOWINFORMATION = "SUBFLOWINFORMATION";
        public const string TRANSITIONRESTRICTION = "TRANSITIONRESTRICTION";
        public const string TRANSITIONRESTRICTIONSFORACTIVITY = "TRANSITIONRESTRICTIONSFORACTIVITY";
        public const string TYPE = "TYPE";
        public const string USERID = "USERID";
        public const string WORKFLOWPROCESS = "WORKFLOWPROCESS";
        public const string WORKFLOWPROCESSID = "WORKFLOWPROCESSID";
    }
}
