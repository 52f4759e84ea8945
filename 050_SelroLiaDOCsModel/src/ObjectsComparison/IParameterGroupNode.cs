using System.Collections.Generic;

namespace SelroLia.DOCs.Model.ObjectsComparison
{
    /// <summary>
    /// Интрефейс для группы параметров, используемый при сравнении объектов.
    /// </summary>
    public interface IParameterGroupNode : IObjectsComparisonNode
    {
        /// <summary>
        /// Adds a parameter to this group. GetParameters returns the group's parameters.
        /// </summary>
        void AddParameter(IParameterNode parameterNode);
        IEnumerable<IParameterNode> GetParameters();
    }
}
