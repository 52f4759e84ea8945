using System;

namespace SelroLia.DOCs.SqlMapper.Internal
{
	/// <summary>
	/// Span members that newer frameworks have and System.Memory for .NET Framework lacks.
	/// </summary>
	internal static class SpanExtensions
	{
		public static bool Contains(this ReadOnlySpan<char> span, char value) => span.IndexOf(value) >= 0;
	}
}
