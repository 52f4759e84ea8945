/*
 * Pending state of an executor candidate: existing, being added, deleted or detached.
 */
namespace SelroLia.DOCs.Model.References.Assignments
{
    public enum ExecutorCandidateStatus
    {
        Existing,
        Adding,
        Deleting,
        Detaching
    }
}
