/*
 * Lists timeline events as an enum whose 19 members take the values 0 to 18 in declaration order.
 * Inserting a member shifts the number of every later member.
 */
namespace Welbeza
{
    /// <summary>
    /// The events after which the workbench recalculates a timeline.
    /// </summary>
    public enum MWB_TimeLineEvents
    {
        ACTUAL_END,
        ACTUAL_START,
        AddFirstAfterTransition,
        AddParallelTransition,
        AddPredecessor,
        CompletionMarkedAutomatically,
        DeliverableEnd,
        EVT_TL_COMPLETE_TRACKINGTASK,
        EVT_TL_FINISH_TRACKINGTASK,
        Modified,
        NoTimeline,
        PackageActivate,
        PackageEnd,
        PackageStart,
        PredecessorRemoved,
        RemoveDependency,
        Reschedule,
        TASK_START,
        TASK_START_END
    }
}
