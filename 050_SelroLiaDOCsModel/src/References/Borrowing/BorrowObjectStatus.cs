using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Borrowing
{
    /// <summary>
    /// Status of a borrowed object: new, locked or already existing.
    /// </summary>
    public enum BorrowObjectStatus
    {
        New, Locked, Exist
    }
}
