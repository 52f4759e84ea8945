namespace SelroLia.DOCs.Database.Interfaces
{
    /// <summary>
    /// Элемент запроса, имеющий родительский запрос
    /// </summary>
    public interface IQueryItemWithParent
    {
        /// <summary>
        /// TopParent is the root of the ParentQuery chain; ContainsParentQuery checks that chain
        /// for a query.
        /// </summary>
        Query ParentQuery { get; set; }

        Query TopParent { get; }

        bool ContainsParentQuery(Query query);
    }
}
