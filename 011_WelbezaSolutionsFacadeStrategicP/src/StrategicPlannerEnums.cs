namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// What SyncCache does with the persistent cache entry.
    /// </summary>
    public enum SPCacheOperations
    {
        Get,
        OverWrite,
        Append
    }

    /// <summary>
    /// Outcome of CheckForActivityDeleteAccess.
    /// </summary>
    public enum ActivityDeleteConditions
    {
        DELETEOK,
        ACCESSDENIED,
        PLANLOCKED,
        MARKETINGACTIVITY_SUBMITTEDFORAPPROVAL,
        MARKETINGACTIVITY_UNDERREVIEW,
        SUBACTIVITIESPRESENT,
        ESTIMATESPRESENT,
        COMMITMENTSPRESENT,
        INVOICESPRESENT,
        UNKNOWNERROR
    }
}
