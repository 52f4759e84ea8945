/*
 * An Or node of the option filter tree, whose normal form is a flat chain of Or nodes over the
 * conjunctions of both sides.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree.Base;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree;

internal class OrNode : LogicalNode
{
    public OrNode(LogicalNode left, LogicalNode right)
    {
        Left = left;
        Right = right;
    }

    public override NodeTypes NodeType => NodeTypes.Or;

    /// <summary>
    /// Writes the left side, the Or symbol and then the right side, adding no parentheses.
    /// </summary>
    public override void Append(StringBuilder builder)
    {
        Left.Append(builder);
        builder.Append(OptionFilterParser.LogicalOrSymbol);
        Right.Append(builder);
    }
    /// <summary>
    /// Converts both children first, so each side is already a chain of Or nodes over conjunctions,
    /// then collects their items left to right and rejoins them. Example with variables a, b and c:
    /// a|(b|c) gives the list a, b, c and comes back as the left-leaning chain (a|b)|c.
    /// </summary>
    public override LogicalNode TransferToDNF()
    {
        var leftDnf = Left.TransferToDNF();
        var rightDnf = Right.TransferToDNF();

        var mergedConjunctions = new List<LogicalNode>();
        ExtractConjuctions(leftDnf, mergedConjunctions);
        ExtractConjuctions(rightDnf, mergedConjunctions);

        return UnionConjuctions(mergedConjunctions);
    }

    private static void ExtractConjuctions(LogicalNode node, List<LogicalNode> conjunctions)
    {
        // Descends through the Or nodes of a normal form and keeps each conjunction (an And
        // node, a variable or a negated variable) whole as one item of the list.
        if (node.NodeType == NodeTypes.Or)
        {
            ExtractConjuctions(node.Left!, conjunctions);
            ExtractConjuctions(node.Right!, conjunctions);
        }
        else
        {
            conjunctions.Add(node);
        }
    }

    /// <summary>
    /// Wraps the items left to right into new Or nodes, so the result leans left. A single item is
    /// returned as it is, and an empty list throws.
    /// </summary>
    private static LogicalNode UnionConjuctions(List<LogicalNode> conjunctions)
    {
        if (conjunctions.Count == 0)
        {
            throw new InvalidOperationException(nameof(conjunctions));
        }

        if (conjunctions.Count == 1)
        {
            return conjunctions[0];
        }

        var res = conjunctions[0];
        for (var i = 1; i < conjunctions.Count; i++)
        {
            res = new OrNode(res, conjunctions[i]);
        }

        return res;
    }
}
