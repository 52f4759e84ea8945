namespace SelroLia.DOCs.Model.DataExchange
{
    /// <summary>
    /// Chooses whether an import creates a new instance or replaces existing data.
    /// </summary>
    public enum ImportMode
    {
        NewInstance,
        Replace
    }
}
