namespace SelroLia.DOCs.Database.Terms
{
    /// <summary>
    /// Represents a query item that belongs to a parent query.
    /// </summary>
    public interface IQueryItemWithParent
    {
        /// <summary>
        /// Gets or sets the query this item belongs to.
        /// </summary>
        Query ParentQuery { get; set; }
    }
}
