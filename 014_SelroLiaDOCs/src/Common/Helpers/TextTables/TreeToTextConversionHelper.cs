using System;
using System.Collections.Generic;
using System.Text;

namespace SelroLia.DOCs.Common.Helpers.TextTables
{
	/// <summary>
	/// Draws a tree as text, one node a line, each child under its parent and indented one level
	/// further, e.g.
	/// <code>
	/// root
	/// ├─ a
	/// │  └─ a1
	/// └─ b
	/// </code>
	/// </summary>
	public static class TreeToTextConversionHelper<T>
	{
		/// <param name="root">The tree's root node.</param>
		/// <param name="getChildren">A node's children (null or empty for a leaf).</param>
		/// <param name="getText">A node's text.</param>
		/// <param name="drawLines">Joins the nodes with tree lines; otherwise levels are indented by spaces only.</param>
		/// <param name="includeRoot">Writes the root's own line; otherwise its children start the tree.</param>
		public static string TreeToText(T root, Func<T, IEnumerable<T>> getChildren, Func<T, string> getText, bool drawLines, bool includeRoot = true)
		{
			if (getChildren == null)
				throw new ArgumentNullException(nameof(getChildren));
			if (getText == null)
				throw new ArgumentNullException(nameof(getText));

			var builder = new StringBuilder();
			if (includeRoot)
				builder.AppendLine(getText(root));

			AppendChildren(builder, root, getChildren, getText, drawLines, string.Empty);

			return builder.ToString();
		}

		private static void AppendChildren(StringBuilder builder, T node, Func<T, IEnumerable<T>> getChildren, Func<T, string> getText, bool drawLines, string indent)
		{
			var children = new List<T>(getChildren(node) ?? Array.Empty<T>());
			for (int i = 0; i < children.Count; i++)
			{
				bool last = i == children.Count - 1;
				string branch = drawLines ? (last ? "└─ " : "├─ ") : "   ";
				builder.Append(indent).Append(branch).AppendLine(getText(children[i]));

				string childIndent = indent + (drawLines && !last ? "│  " : "   ");
				AppendChildren(builder, children[i], getChildren, getText, drawLines, childIndent);
			}
		}
	}
}
