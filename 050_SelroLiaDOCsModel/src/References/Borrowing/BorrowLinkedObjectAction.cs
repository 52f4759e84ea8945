namespace SelroLia.DOCs.Model.References.Borrowing
{
    /// <summary>
    /// Borrowing copies the linked object, links to it, or leaves the link alone (None).
    /// </summary>
    public enum BorrowLinkedObjectAction
    {
        Copy,
        Link,
        None
    }
}
