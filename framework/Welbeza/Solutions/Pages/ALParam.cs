namespace Welbeza.Solutions.Pages
{
    /// <summary>
    /// The standard parameters of a page request (filled by ALSolutionCommon.InitALParam).
    /// </summary>
    public partial class ALParam
    {
        public string SessionID { get; set; }
        public string UserID { get; set; }
        public string TenantName { get; set; }
        public string Language { get; set; }
    }
}
