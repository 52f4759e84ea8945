/*
 * Holds a mutable list of GraphOrderPath entries for one graph node.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Objects.Procedure
{
    sealed class GraphNode
    {
        public List<GraphOrderPath> Paths { get; } = new List<GraphOrderPath>();
    }
}
