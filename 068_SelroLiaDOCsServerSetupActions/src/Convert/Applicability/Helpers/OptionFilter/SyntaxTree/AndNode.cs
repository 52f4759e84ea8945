/*
 * Represents a conjunction in the parsed syntax tree. It prints as Left, the And symbol, Right,
 * with no brackets, and TransferToDNF normalizes it by distributing And over Or.
 */
namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree
{
    using System.Text;
    using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree.Base;

    internal class AndNode : LogicalNode
    {
        public AndNode(LogicalNode left, LogicalNode right)
        {
            Left = left;
            Right = right;
        }

        public override NodeTypes NodeType => NodeTypes.And;

        public override void Append(StringBuilder builder)
        {
            Left.Append(builder);
            builder.Append(OptionFilterParser.LogicalAndSymbol);
            Right.Append(builder);
        }

        /// <summary>
        /// Both children are normalized first. If either comes back as an Or, the And is pushed
        /// inside it, so (a|b)&amp;c becomes (a&amp;c)|(b&amp;c). Each new part is normalized again
        /// because it may still contain Ors.
        /// </summary>
        public override LogicalNode TransferToDNF()
        {
            var leftPart = Left.TransferToDNF();
            var rightPart = Right.TransferToDNF();

            if (leftPart.NodeType == NodeTypes.Or)
            {
                return new OrNode(
                    new AndNode(leftPart.Left, rightPart).TransferToDNF(),
                    new AndNode(leftPart.Right, rightPart).TransferToDNF()).TransferToDNF();
            }
            else if (rightPart.NodeType == NodeTypes.Or)
            {
                return new OrNode(
                    new AndNode(leftPart, rightPart.Left).TransferToDNF(),
                    new AndNode(leftPart, rightPart.Right).TransferToDNF()).TransferToDNF();
            }
            else
            {
                // When neither normalized side is an Or, the result is already a conjunction.
                return new AndNode(leftPart, rightPart);
            }
        }
    }
}
