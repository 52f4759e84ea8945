/*
 * Base of the option filter syntax tree, in which each node can be rewritten in disjunctive normal
 * form and written out as text.
 */
using System.Text;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree.Base;

internal abstract class LogicalNode
{
    public abstract NodeTypes NodeType { get; }
    public LogicalNode? Left { get; protected set; }
    public LogicalNode? Right { get; protected set; }

    public abstract LogicalNode TransferToDNF();

    /// <summary>
    /// Only a Not that directly wraps another Not is collapsed, to its inner child in normal form.
    /// Any other node comes back unchanged and unconverted.
    /// </summary>
    protected LogicalNode RemoveDoubleNegation(LogicalNode node)
    {
        if (node is NotNode { Child: NotNode outerNotNode })
        {
            return outerNotNode.Child.TransferToDNF();
        }

        return node;
    }

    public abstract void Append(StringBuilder builder);
}
