namespace Welbeza
{
    /// <summary>
    /// Base of the engines: the caller's session, user, language and tenant.
    /// </summary>
    public abstract partial class ALBaseEngine
    {
        private string m_SolutionName;

        protected ALBaseEngine(ulong SessionID, ulong UserID, string Language, string TenantName)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.Language = Language;
            this.TenantName = TenantName;
        }

        public ulong SessionID { get; protected set; }
        public ulong UserID { get; protected set; }
        public string Language { get; protected set; }
        public string TenantName { get; protected set; }

        /// <summary>
        /// The solution of the engine, whose configuration it reads
        /// (&lt;Tenant&gt;\&lt;SolutionName&gt;\Configuration\XML\): the engine class name unless set.
        /// </summary>
        public string SolutionName
        {
            get { return m_SolutionName ?? GetType().Name; }
            protected set { m_SolutionName = value; }
        }

        /// <summary>The value XML-escaped, for use inside search or operation XML.</summary>
        protected string EncodeSpecialChars(string Value)
        {
            return ALSpecialCharHandling.TrimAndReplaceSpecialChars(Value);
        }
    }
}
