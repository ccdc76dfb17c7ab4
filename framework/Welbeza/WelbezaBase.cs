namespace Welbeza
{
    /// <summary>
    /// Base of the service classes: the caller's session, user, language and tenant, and new ids.
    /// </summary>
    public partial class WelbezaBase
    {
        public WelbezaBase()
        {
        }

        public WelbezaBase(ulong SessionID, ulong UserID, string CurrentLanguage, string TenantName)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.CurrentLanguage = CurrentLanguage;
            this.TenantName = TenantName;
        }

        public ulong SessionID { get; protected set; }
        public ulong UserID { get; protected set; }
        public string CurrentLanguage { get; protected set; }
        public string TenantName { get; protected set; }

        /// <summary>A new unique id as text (ALCommon.GenerateUniqueID).</summary>
        public string GetUniqueId()
        {
            ulong uniqueID = 0;
            ALCommon.GenerateUniqueID(ref uniqueID);
            return uniqueID.ToString();
        }
    }
}
