using System;

namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// Elapsed time for progress messages: "hh:mm:ss", with days in front when there are any
		/// ("1.02:03:04") and milliseconds after a dot when asked for ("00:00:05.250").
		/// </summary>
		public static string GetTimeSpanString(this TimeSpan timeSpan, bool withMilliseconds)
		{
			string text = timeSpan.Days > 0
				? $"{timeSpan.Days}.{timeSpan.Hours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}"
				: $"{timeSpan.Hours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";

			return withMilliseconds ? $"{text}.{timeSpan.Milliseconds:000}" : text;
		}
	}
}
