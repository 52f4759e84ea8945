namespace SelroLia.DOCs.Database.ChangingData
{
    /// <summary>
    /// Represents a set of values for the OUTPUT option of those changing requests that support it.
    /// </summary>
    public enum OutputReturnType
    {
        /// <summary>
        /// When using INSERT, UPDATE or MERGE statements, returns records added or updated in a table.
        /// </summary>
        Inserted,
        /// <summary>
        /// When using UPDATE, DELETE or MERGE statements, returns records deleted or updated from a table.
        /// </summary>
        Deleted
    }
}
