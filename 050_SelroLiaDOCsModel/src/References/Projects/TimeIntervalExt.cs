/*
 * Extension methods that turn a TimeInterval into a DateTimeInterval with the same start and end;
 * the second overload also passes whether each end is included.
 */
using SelroLia.DOCs.Common.DataStructures.Intervals;

namespace SelroLia.DOCs.Model.References.Projects
{
	public static class TimeIntervalExt
	{
		public static DateTimeInterval ToDateTimeInterval(this TimeInterval interval)
		{
			return new DateTimeInterval(interval.StartTime, interval.EndTime);
		}

		public static DateTimeInterval ToDateTimeInterval(this TimeInterval interval, bool includeStart, bool includeEnd)
		{
			return new DateTimeInterval(interval.StartTime, interval.EndTime, includeStart, includeEnd);
		}
	}
}
