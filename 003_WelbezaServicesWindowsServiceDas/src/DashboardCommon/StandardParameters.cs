namespace Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon
{
    /// <summary>
    /// The session values every channel request carries: who asks, for which tenant, in which language.
    /// </summary>
    public class StandardParameters
    {
        public string SessionID;
        public string UserID;
        public string TenantName;
        public string Language;

        public StandardParameters(string SessionID, string UserID, string TenantName, string Language)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.TenantName = TenantName;
            this.Language = Language;
        }
    }
}
