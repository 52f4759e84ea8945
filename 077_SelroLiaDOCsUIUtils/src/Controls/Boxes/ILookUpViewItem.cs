namespace SelroLia.DOCs.UI.Utils.Controls.Boxes
{
    /// <summary>
    /// An item of a look-up box's grid or tree: its id, its parent's id (in a tree), its name and whether it is still loading.
    /// </summary>
    public interface ILookUpViewItem
    {
        int Id { get; }

        int ParentId { get; }

        string Name { get; }

        /// <summary>
        /// While true, the item's children are still being loaded (a tree filter leaves it as it is).
        /// </summary>
        bool IsDataLoading { get; }
    }
}
