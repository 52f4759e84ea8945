using System;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Calendar dates by rules of date standards.
	/// </summary>
	public static class DateTimeHelper
	{
		/// <summary>
		/// Weeks of ISO 8601: a week starts on Monday, and the first week of a year is the one that holds January 4.
		/// </summary>
		public static class Iso8601
		{
			public static DateTime GetMondayOfFirstWeekOfYear( int year )
			{
				var january4 = new DateTime( year, 1, 4 );
				int daysFromMonday = ( ( int )january4.DayOfWeek + 6 ) % 7;
				return january4.AddDays( -daysFromMonday );
			}
		}
	}
}
