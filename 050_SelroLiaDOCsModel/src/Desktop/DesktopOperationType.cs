/*
 * Lists six desktop file operations, from check-out to deletion from the recycle bin.
 */
namespace SelroLia.DOCs.Model.Desktop
{
    public enum DesktopOperationType
    {
        CheckOut,
        CheckOutForDelete,
        CheckIn,
        UndoCheckOut,
        Restore,
        DeleteFromRecycleBin
    }
}
