using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree.Base;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Filters;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree
{
	/// <summary>
	/// Узел представляющий логическую операцию ИЛИ.
	/// </summary>
	internal class OrNode : LogicalNode
	{
		/// <summary>
		/// Создает экземпляр OrNode. 
		/// </summary>
		/// <param name="left">Левый операнд ИЛИ.</param>
		/// <param name="right">Правый операнд ИЛИ.</param>
		public OrNode(LogicalNode left, LogicalNode right)
		{
			Left = left;
			Right = right;
		}

		/// <inheritdoc/>
		public override NodeTypes NodeType => NodeTypes.Or;

		/// <inheritdoc/>
		public override void Append(StringBuilder builder)
		{
			Left.Append(builder);
			builder.Append(OptionFilterParser.LogicalOrSymbol);
			Right.Append(builder);
		}

		/// <inheritdoc/>
		public override LogicalNode TransferToDNF()
		{
			var left = Left.TransferToDNF();
			var right = Right.TransferToDNF();

			var conjunctions = new List<LogicalNode>();
			// Nested ORs on both sides are flattened into one list of conjunctions, in
			// left-to-right order.
			ExtractConjuctions(left, conjunctions);
			ExtractConjuctions(right, conjunctions);

			// The list is rebuilt as a left-deep chain. For example, "(a | b) | (c | d)" becomes
			// "((a | b) | c) | d".
			return UnionConjuctions(conjunctions);
		}

		/// <summary>
		/// Разбирает логическое выражение на элементарные конъюнкции.
		/// </summary>
		/// <param name="node">Логическое выражение.</param>
		/// <param name="conjunctions">Элементарные конъюнкции.</param>
		private static void ExtractConjuctions(LogicalNode node, List<LogicalNode> conjunctions)
		{
			// Only OR nodes are split. Any other node, including an AND, is added as a single
			// conjunction.
			if (node.NodeType is NodeTypes.Or)
			{
				ExtractConjuctions(node.Left, conjunctions);
				ExtractConjuctions(node.Right, conjunctions);
			}
			else
			{
				conjunctions.Add(node);
			}
		}

		/// <summary>
		/// Объединяет элементарные конъюнкции в одно логическое выражение.
		/// </summary>
		/// <param name="conjunctions">Конъюнкции</param>
		private static LogicalNode UnionConjuctions(List<LogicalNode> conjunctions)
		{
			// The list always has at least one entry when it is called from TransferToDNF, because
			// each side adds at least one node.
			if (conjunctions.Count is 0)
			{
				throw new InvalidOperationException(nameof(conjunctions));
			}
			if (conjunctions.Count is 1)
			{
				return conjunctions[0];
			}

			var result = conjunctions[0];
			for (int i = 1; i < conjunctions.Count; ++i)
			{
				result = new OrNode(result, conjunctions[i]);
			}
			return result;
		}
	}
}
