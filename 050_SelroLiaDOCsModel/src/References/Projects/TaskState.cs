/*
 * Task state; Plan is -1, below Default at 0, then Started to AutoSendStarted at 4.
 */
namespace SelroLia.DOCs.Model.References.Projects
{
    public enum TaskState
    {
        Plan = -1,

        Default = 0,

        Started = 1,

        Paused = 2,

        Finished = 3,

        AutoSendStarted = 4
    }
}
