using System;

namespace SelroLia.DOCs.Database.Select
{
	/// <summary>
	/// Marks a query node class with the brackets that enclose its text when it stands inside
	/// another query (a UNION is written as "( ... )").
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class NodeObjectNameAttribute : Attribute
	{
		/// <summary>
		/// Opening bracket of a nested query.
		/// </summary>
		public const string QueryStartBracket = "(";

		/// <summary>
		/// Closing bracket of a nested query.
		/// </summary>
		public const string QueryEndBracket = ")";

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeObjectNameAttribute"/> class.
		/// </summary>
		/// <param name="inBrackets">Whether the node text is enclosed in brackets.</param>
		/// <param name="startBracket">Opening bracket.</param>
		/// <param name="endBracket">Closing bracket.</param>
		public NodeObjectNameAttribute(bool inBrackets, string startBracket, string endBracket)
		{
			this.InBrackets = inBrackets;
			this.StartBracket = startBracket;
			this.EndBracket = endBracket;
		}

		/// <summary>
		/// Whether the node text is enclosed in brackets.
		/// </summary>
		public readonly bool InBrackets;

		/// <summary>
		/// Opening bracket.
		/// </summary>
		public readonly string StartBracket;

		/// <summary>
		/// Closing bracket.
		/// </summary>
		public readonly string EndBracket;
	}
}
