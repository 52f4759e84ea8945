namespace SelroLia.DOCs.UI.Utils.Controls.Boxes
{
    /// <summary>
    /// An item of a look-up box's grid or tree: its id, its parent's id (in a tree) and its name.
    /// </summary>
    public interface ILookUpViewItem
    {
        int Id { get; }

        int ParentId { get; }

        string Name { get; }
    }
}
