/*
 * Which task field a text shows, from Empty (0) to CurrentCosts (9).
 */
namespace SelroLia.DOCs.Model.References.Projects
{
    public enum TaskText
    {
        Empty,

        StartTime,

        EndTime,

        Duration,

        Progress,

        TaskOwner,

        Name,

        Description,

        Costs,

        CurrentCosts
    }
}
