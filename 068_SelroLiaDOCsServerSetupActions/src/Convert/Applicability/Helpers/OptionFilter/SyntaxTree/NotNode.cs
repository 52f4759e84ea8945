/*
 * Represents a negation in the syntax tree. It prints the Not symbol before its child, and
 * TransferToDNF pushes negation inward with De Morgan's laws.
 */
namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree
{
    using System.Text;
    using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree.Base;

    internal class NotNode : LogicalNode
    {
        public NotNode(LogicalNode child)
        {
            Child = child;
        }

        public LogicalNode Child { get; }

        public override NodeTypes NodeType => NodeTypes.Not;

        public override void Append(StringBuilder builder)
        {
            builder.Append(OptionFilterParser.LogicalNotSymbol);
            Child.Append(builder);
        }

        public override LogicalNode TransferToDNF()
        {
            // Negation is pushed through the target's operator. !(a|b) becomes !a&!b and !(a&b)
            // becomes !a|!b, and each result is normalized again.
            var target = RemoveDoubleNegation(Child);

            if (target.NodeType == NodeTypes.Or)
            {
                return new AndNode(
                    new NotNode(target.Left).TransferToDNF(),
                    new NotNode(target.Right).TransferToDNF()).TransferToDNF();
            }
            else if (target.NodeType == NodeTypes.And)
            {
                return new OrNode(
                    new NotNode(target.Left).TransferToDNF(),
                    new NotNode(target.Right).TransferToDNF()).TransferToDNF();
            }
            else
            {
                // Any other target is wrapped in a new NotNode and printed as the Not symbol
                // followed by the name.
                return new NotNode(target);
            }
        }
    }
}
