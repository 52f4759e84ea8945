using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelroLia.DOCs.Common.Helpers.TextTables
{
	/// <summary>
	/// Writes a directed graph as text for debugging: a line per node, then a line per edge under
	/// it, e.g. "  -> b (StartToStart 01:00:00)".
	/// </summary>
	public static class GraphToTextConversionHelper
	{
		public enum EdgeType
		{
			Forward,
			Direct,
			GreaterThan,
		}

		public static string GraphToText<TKey, TNode>(Func<TNode, IEnumerable<(TNode Target, EdgeType Type, string Text)>> getEdges, Func<TNode, string> getText, Func<TNode, TKey> getKey, TNode[] nodes)
		{
			var builder = new StringBuilder();
			foreach (var node in nodes.OrderBy(x => getText(x)))
			{
				builder.AppendLine($"{getText(node)} [{getKey(node)}]");
				foreach (var edge in getEdges(node) ?? Enumerable.Empty<(TNode, EdgeType, string)>())
					builder.AppendLine($"  {GetArrow(edge.Type)} {getText(edge.Target)} ({edge.Text})");
			}

			return builder.ToString();
		}

		private static string GetArrow(EdgeType type)
		{
			switch (type)
			{
				case EdgeType.GreaterThan:
					return ">=";
				case EdgeType.Direct:
					return "=>";
				default:
					return "->";
			}
		}
	}
}
