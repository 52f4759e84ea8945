/*
 * Represents logical negation in a filter-expression syntax tree. It prints itself in prefix form
 * and rewrites itself toward disjunctive normal form. Double negation is cancelled and negation is
 * pushed inward with De Morgan's laws, recursing into each rebuilt node.
 */
using System.Text;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree.Base;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Filters;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree
{
    /// <summary>
    /// Узел представляющий логическую операцию НЕ.
    /// </summary>
    internal class NotNode : LogicalNode
    {
        /// <summary>
        /// Создает экземпляр NotNode. 
        /// </summary>
        /// <param name="child">Операнд НЕ.</param>
        public NotNode(LogicalNode child)
        {
            Child = child;
        }

        /// <summary>
        /// Операнд НЕ.
        /// </summary>
        public LogicalNode Child { get; }

        /// <inheritdoc/>
        public override NodeTypes NodeType => NodeTypes.Not;

        /// <inheritdoc/>
        public override void Append(StringBuilder builder)
        {
            builder.Append(OptionFilterParser.LogicalNotSymbol);
            Child.Append(builder);
        }

        /// <inheritdoc/>
        public override LogicalNode TransferToDNF()
        {
            // NOT NOT x collapses to x, and x is then normalised itself.
            if (Child is NotNode notChild)
            {
                return notChild.Child.TransferToDNF();
            }

            var child = RemoveDoubleNegation(Child);
            if (child.NodeType is NodeTypes.And)
            {
                // De Morgan: NOT(a AND b) becomes NOT a OR NOT b. Each negated side is normalised
                // first, and then the new Or node is normalised too.
                var leftNot = new NotNode(child.Left).TransferToDNF();
                var rightNot = new NotNode(child.Right).TransferToDNF();
                return new OrNode(leftNot, rightNot).TransferToDNF();
            }

            if (child.NodeType is NodeTypes.Or)
            {
                // De Morgan: NOT(a OR b) becomes NOT a AND NOT b, normalised in the same order.
                var leftNot = new NotNode(child.Left).TransferToDNF();
                var rightNot = new NotNode(child.Right).TransferToDNF();
                return new AndNode(leftNot, rightNot).TransferToDNF();
            }

            // Any other operand keeps the negation directly on it, wrapped in a new node built
            // from the processed child.
            return new NotNode(child);
        }
    }
}
