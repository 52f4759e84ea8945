using System;
using System.Globalization;

namespace SelroLia.DOCs.Common.Helpers.TextFormatters
{
	public static class TimeFormatter
	{
		/// <summary>
		/// A span as hours and minutes ("h:mm", seconds added when present), the whole hours counted
		/// past 24; a negative span gets a leading minus.
		/// </summary>
		public static string FormatTime(TimeSpan time)
		{
			var sign = time < TimeSpan.Zero ? "-" : string.Empty;
			var value = time.Duration();
			var hours = ((long)value.TotalHours).ToString(CultureInfo.InvariantCulture);

			return value.Seconds == 0
				? string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:00}", sign, hours, value.Minutes)
				: string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:00}:{3:00}", sign, hours, value.Minutes, value.Seconds);
		}
	}
}
