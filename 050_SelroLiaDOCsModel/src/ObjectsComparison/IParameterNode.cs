namespace SelroLia.DOCs.Model.ObjectsComparison
{
    /// <summary>
    /// Интрефейс для параметра, используемый при сравнении объектов.
    /// </summary>
    public interface IParameterNode : IObjectsComparisonNode
    {
        IParameterGroupNode ParameterGroup { get; set; }
        object Value { get; set; }
        /// <summary>
        /// Text describing how the value differs between the compared objects.
        /// </summary>
        string Diff { get; set; }
    }
}
