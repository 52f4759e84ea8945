using System.Collections.Generic;

namespace SelroLia.DOCs.Model.ObjectsComparison
{
    /// <summary>
    /// Интрефейс для связи, используемый при сравнении объектов.
    /// </summary>
    public interface IRelationNode : IObjectsComparisonNode
    {
        /// <summary>
        /// Objects reached through this relation. AddRelationObject appends to them.
        /// </summary>
        IEnumerable<IObjectNode> GetObjects();
        void AddRelationObject(IObjectNode node);
    }
}
