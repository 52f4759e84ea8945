/*
 * Keeps a path block's text as bracketed, dot-joined segments, ready for PathParser to bind later.
 */
using System;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal abstract class StringPathCodeBlock : PathCodeBlock
	{
		protected StringPathCodeBlock(in ReadOnlySpan<char> path)
		{
			// Bare text gets brackets, so Name becomes [Name], while [Name] and an empty path are
			// kept as given.
			StringPath = path.Length > 0 && path[0] != '[' ? '[' + path.ToString() + ']' : path.ToString();
		}

		protected StringPathCodeBlock(StringPathCodeBlock previous, in ReadOnlySpan<char> path)
		{
			// Appends one segment with a dot, so previous [A] plus B gives [A].[B]. AddPath
			// extends this block in the same way.
			StringPath = path.Length > 0 && path[0] != '[' ? previous.StringPath + ".[" + path.ToString() + ']' : previous.StringPath + '.' + path.ToString();
		}

		public string StringPath
		{
			get;
			private set;
		}

		public void AddPath(in ReadOnlySpan<char> path)
		{
			StringPath = path.Length > 0 && path[0] != '[' ? StringPath + ".[" + path.ToString() + ']' : StringPath + '.' + path.ToString();
		}

	}
}
