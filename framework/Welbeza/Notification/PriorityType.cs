namespace Welbeza
{
    /// <summary>
    /// Priority of a notice channel. The parts spell the levels several ways; each spelling is kept.
    /// </summary>
    public enum PriorityType
    {
        Normal = 0,
        Low,
        Medium,
        High,
        Default,
        FollowPriority,
        NORMAL = Normal,
        HIGH = High,
        Default_Priority = Default
    }
}
