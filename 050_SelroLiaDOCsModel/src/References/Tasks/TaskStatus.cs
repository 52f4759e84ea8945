/*
 * Task status: in progress (0), completed (1) or cancelled (2).
 */
namespace SelroLia.DOCs.Model.References.Tasks
{
    public enum TaskStatus : int
    { 
        InProgress = 0, Completed = 1, Cancelled = 2
    }
}
