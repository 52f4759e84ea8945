/*
 * Importance of an assignment, from Low (0) to High (2).
 */
namespace SelroLia.DOCs.Model.References.Assignments
{
    public enum AssignmentImportance
    {
        Low, Average, High
    }
}
