/*
 * Represents a logical AND in the syntax tree of an option filter. Append writes the left operand,
 * the parser's AND symbol and the right operand, with no brackets. TransferToDNF distributes AND
 * over OR, so the result is an OR of AND terms.
 */
using System.Linq;
using System.Text;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree.Base;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Filters;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree
{
    /// <summary>
    /// Узел представляющий логическую операцию И.
    /// </summary>
    internal class AndNode : LogicalNode
    {
        /// <summary>
        /// Создает экземпляр AndNode. 
        /// </summary>
        /// <param name="left">Левый операнд И.</param>
        /// <param name="right">Правый операнд И.</param>
        public AndNode(LogicalNode left, LogicalNode right)
        {
            Left = left;
            Right = right;
        }

        /// <inheritdoc/>
        public override NodeTypes NodeType => NodeTypes.And;

        /// <inheritdoc/>
        public override void Append(StringBuilder builder)
        {
            Left.Append(builder);
            builder.Append(OptionFilterParser.LogicalAndSymbol);
            Right.Append(builder);
        }

        /// <inheritdoc/>
        public override LogicalNode TransferToDNF()
        {
            // Both operands are normalised first, so any OR inside them has already been lifted to
            // their top.
            var left = Left.TransferToDNF();
            var right = Right.TransferToDNF();

            // Distributes over a left OR: (a|b)&c becomes (a&c)|(b&c). Each new AND is normalised
            // again because c may itself be an OR; for (a|b)&(c|d) this yields a&c, a&d, b&c and
            // b&d joined by OR.
            if (left.NodeType is NodeTypes.Or)
            {
                var leftAndRight = new AndNode(left.Left, right).TransferToDNF();
                var rightAndRight = new AndNode(left.Right, right).TransferToDNF();
                return new OrNode(leftAndRight, rightAndRight).TransferToDNF();
            }

            if (right.NodeType is NodeTypes.Or)
            {
                // Same for a right OR: a&(b|c) becomes (a&b)|(a&c).
                return new OrNode(new AndNode(left, right.Left).TransferToDNF(), new AndNode(left, right.Right).TransferToDNF()).TransferToDNF();
            }

            // Neither side is an OR, so the AND of the normalised operands is already a
            // conjunction.
            return new AndNode(left, right);
        }
    }
}
