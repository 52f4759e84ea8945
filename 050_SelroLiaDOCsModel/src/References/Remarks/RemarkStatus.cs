/*
 * Status of a remark, with explicit values from New (0) to Rejected (4).
 */
namespace SelroLia.DOCs.Model.References.Remarks
{
    public enum RemarkStatus
    {
        New = 0,
        Accepted = 1,
        Completed = 2,
        Cancel = 3,
        Rejected = 4
    }
}
