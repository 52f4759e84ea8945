/*
 * How an assignment is accepted: by all executors, the first one, or automatically.
 */
namespace SelroLia.DOCs.Model.References.Assignments
{
    public enum AssignmentAcceptType
    {
        AllExecutors,

        FirstExecutor,

        Auto
    }
}
