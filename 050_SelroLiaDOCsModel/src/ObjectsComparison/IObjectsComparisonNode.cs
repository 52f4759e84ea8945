namespace SelroLia.DOCs.Model.ObjectsComparison
{
    /// <summary>
    /// Интрефейс для узла, используемый при сравнении объектов.
    /// </summary>
    public interface IObjectsComparisonNode
    {
        /// <summary>
        /// Identity used to match the same item in both compared objects.
        /// </summary>
        string UniqueId { get; }
        string Name { get; }
        /// <summary>
        /// Settable, so comparison code can mark the item Added, Deleted or Changed.
        /// </summary>
        State State { get; set; }
    }
}
