using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Borrowing
{
    /// <summary>
    /// Status of a borrowed object: new, locked or already existing; an object whose unique key is
    /// already taken is AlreadyExist, or ExistButNotActual in a complex hierarchy.
    /// </summary>
    public enum BorrowObjectStatus
    {
        New, Locked, Exist, ExistButNotActual, AlreadyExist
    }
}
