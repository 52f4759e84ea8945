/*
 * On cancellation, either cancel every dependent assignment or remove their links.
 */
namespace SelroLia.DOCs.Model.References.Assignments
{
    public enum CancellationActionOnDependentAssignments
    {
        CancelAll,
        RemoveLinkDependentAssignments
    }
}
