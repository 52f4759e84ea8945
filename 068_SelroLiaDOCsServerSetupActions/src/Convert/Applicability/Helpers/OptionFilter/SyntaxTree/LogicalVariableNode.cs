/*
 * A leaf of the syntax tree holding one value name. It prints the name unchanged and is already in
 * normal form, so TransferToDNF returns the same instance.
 */
namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree
{
    using System.Text;
    using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree.Base;

    internal class LogicalVariableNode : LogicalNode
    {
        public LogicalVariableNode(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override NodeTypes NodeType => NodeTypes.Variable;

        public override void Append(StringBuilder builder)
        {
            builder.Append(Name);
        }

        public override LogicalNode TransferToDNF()
        {
            return this;
        }
    }
}
