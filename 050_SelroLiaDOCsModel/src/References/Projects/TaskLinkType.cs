/*
 * Dependency types between project tasks, from finish-to-start (0) to start-to-finish (3).
 */
namespace SelroLia.DOCs.Model.References.Projects
{
    public enum TaskLinkType
    {
        FinishToStart = 0,

        FinishToFinish = 1,

        StartToStart = 2,

        StartToFinish = 3
    }
}
