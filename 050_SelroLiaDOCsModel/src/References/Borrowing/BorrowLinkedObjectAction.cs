namespace SelroLia.DOCs.Model.References.Borrowing
{
    /// <summary>
    /// Borrowing either copies the linked object or links to it.
    /// </summary>
    public enum BorrowLinkedObjectAction
    {
        Copy,
        Link
    }
}
