using System;

namespace SelroLia.DOCs.Common.Comparers
{
	/// <summary>
	/// Comparisons of dates and times at a coarser precision than ticks.
	/// </summary>
	public static class DateTimeComparison
	{
		/// <summary>
		/// True when both values are the same up to the second (milliseconds and finer ticks are
		/// ignored).
		/// </summary>
		public static bool WithoutMilliseconds(DateTime first, DateTime second)
		{
			return first.Ticks / TimeSpan.TicksPerSecond == second.Ticks / TimeSpan.TicksPerSecond;
		}
	}
}
