/*
 * Leaf result node for one parameter. It holds the compared value, its State, a Diff text and a
 * link to the group node that contains it.
 */
namespace SelroLia.DOCs.Model.ObjectsComparison
{
    internal class ParameterNode : IParameterNode
    {
        public ParameterNode(object value, string name, string uniqueId)
        {
            Value = value;
            Name = name;
            UniqueId = uniqueId;
        }

        public IParameterGroupNode ParameterGroup { get; set; }

        public string UniqueId { get; }
        public string Name { get; }
        public State State { get; set; }

        public object Value { get; set; }

        public string Diff { get; set; }
    }
}
