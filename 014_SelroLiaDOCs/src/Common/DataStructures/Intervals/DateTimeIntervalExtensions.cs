namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	[System.CodeDom.Compiler.GeneratedCode("Common.Intervals.CodeGenerator", "17.5.0.641")]
	public static class DateTimeIntervalExtensions
	{
		public static void SetInterval(this IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> item, DateTime start, DateTime end)
		{
			IntervalExtensions.SetInterval<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(item, start, end);
		}

		public static void SetStart(this IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> item, DateTime start)
		{
			IntervalExtensions.SetStart<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(item, start);
		}

		public static void SetEnd(this IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> item, DateTime end)
		{
			IntervalExtensions.SetEnd<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(item, end);
		}

		public static void SetLenght(this IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> item, TimeSpan lenght)
		{
			IntervalExtensions.SetLenght<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(item, lenght);
		}

		public static void SetIntervalLimitEnd(this IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> item, DateTime start, DateTime end)
		{
			IntervalExtensions.SetIntervalLimitEnd<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(item, start, end);
		}

		public static void ExpandOnExtremeBoarders(this IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> item, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> from)
		{
			IntervalExtensions.ExpandOnExtremeBoarders<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(item, from);
		}

		public static void ExpandOnExtremeBoarders(this IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> item, DateTime from, bool include = true)
		{
			IntervalExtensions.ExpandOnExtremeBoarders<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(item, from, include);
		}

		public static void ExcludeFromLeft(this IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> item, DateTime from)
		{
			IntervalExtensions.ExcludeFromLeft<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(item, from);
		}

		public static void ExcludeFromRight(this IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> item, DateTime from)
		{
			IntervalExtensions.ExcludeFromRight<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IEditableIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(item, from);
		}

		public static bool IsIntersected(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> a, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> b)
		{
			return IntervalExtensions.IsIntersected<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(a, b);
		}

		public static bool IsIntersectedExcludingBorder(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> a, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> b)
		{
			return IntervalExtensions.IsIntersectedExcludingBorder<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(a, b);
		}

		public static bool IsLabelLess(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> interval, DateTime timeStamp)
		{
			return IntervalExtensions.IsLabelLess<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(interval, timeStamp);
		}

		public static bool IsLabelAbove(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> interval, DateTime timeStamp)
		{
			return IntervalExtensions.IsLabelAbove<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(interval, timeStamp);
		}

		public static bool IsAdjoinedFromLeftTo(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> a, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> b)
		{
			return IntervalExtensions.IsAdjoinedFromLeftTo<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(a, b);
		}

		public static bool IsAdjoinedFromRightTo(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> a, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> b)
		{
			return IntervalExtensions.IsAdjoinedFromRightTo<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(a, b);
		}

		public static bool IsAdjoinedTo(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> a, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> b)
		{
			return IntervalExtensions.IsAdjoinedTo<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(a, b);
		}

		public static bool IsEmpty(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> a)
		{
			return IntervalExtensions.IsEmpty<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>>(a);
		}

		public static T Shift<T>(this T item, TimeSpan offset)
			where T : IIntervalContainerWithCreation<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations, T>
		{
			return IntervalExtensions.Shift<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, T>(item, offset);
		}

		public static IEnumerable<T> Shift<T>(this IEnumerable<T> items, TimeSpan offset)
			where T : IIntervalContainerWithCreation<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations, T>
		{
			return IntervalExtensions.Shift<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, T>(items, offset);
		}

		public static IEnumerable<T> Union<T, T0>(this IEnumerable<IEnumerable<T>> items, Func<T, T0> intervalGetter, Func<T0, T, T, T> combine, Func<T, int> exInfoHashGetter, bool sorted = false, bool allBordersIncluded = false, bool notGroupByExHash = true)
			where T0 : struct, IInterval<DateTime, TimeSpan, T0, DateTimeInterval.DateTimeOperations>
		{
			return IntervalExtensions.Union<T, T0, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(items, intervalGetter, combine, exInfoHashGetter, sorted, allBordersIncluded, notGroupByExHash);
		}

		public static IEnumerable<T> Union<T, T0>(this IEnumerable<T> items, Func<T, T0> intervalGetter, Func<T0, T, T, T> combine, Func<T, int> exInfoHashGetter, bool sorted = false, bool allBordersIncluded = false, bool notGroupByExHash = true)
			where T0 : struct, IInterval<DateTime, TimeSpan, T0, DateTimeInterval.DateTimeOperations>
		{
			return IntervalExtensions.Union<T, T0, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(items, intervalGetter, combine, exInfoHashGetter, sorted, allBordersIncluded, notGroupByExHash);
		}

		public static IEnumerable<T> SplitInterval<T>(this T container, TimeSpan partSize, bool fromEnd = false)
			where T : IIntervalContainerWithCreation<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations, T>
		{
			return IntervalExtensions.SplitInterval<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, T>(container, partSize, fromEnd);
		}

		public static IEnumerable<(DateTimeInterval area, T[] items)> GetAllIntersections<T>(this IEnumerable<T> items)
			where T : IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>
		{
			return IntervalExtensions.GetAllIntersections<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, T>(items);
		}

		public static bool IsPartOf(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> interval, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> superSet)
		{
			return IntervalExtensions.IsPartOf<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(interval.Interval, superSet.Interval);
		}

		public static TimeSpan GetLength(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> interval)
		{
			return IntervalExtensions.GetLength<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(interval.Interval);
		}

		public static DateTime? GetMiddle(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> interval)
		{
			return IntervalExtensions.GetMiddle<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(interval.Interval);
		}

		public static string GetTextRepresentation(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> interval)
		{
			return IntervalExtensions.GetTextRepresentation<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(interval.Interval);
		}

		public static IEnumerable<T0> Except<T, T0>(this T0 a, IEnumerable<T> b)
			where T : IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>
			where T0 : IIntervalContainerWithCreation<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations, T0>
		{
			return IntervalExtensions.Except<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, T0>(a, b.Select(x => x.Interval));
		}

		public static IEnumerable<T0> Except<T0>(this T0 a, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> b)
			where T0 : IIntervalContainerWithCreation<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations, T0>
		{
			return IntervalExtensions.Except<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, T0>(a, b.Interval);
		}

		public static IEnumerable<DateTimeInterval> Union<T>(this IEnumerable<IEnumerable<T>> items, bool sorted = false, bool allBordersIncluded = false)
			where T : IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>
		{
			return IntervalExtensions.Union<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(items.Select(x => x.Select(y => y.Interval)), sorted, allBordersIncluded);
		}

		public static IEnumerable<DateTimeInterval> Union<T>(this IEnumerable<T> items, bool sorted = false, bool allBordersIncluded = false)
			where T : IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>
		{
			return IntervalExtensions.Union<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(items.Select(x => x.Interval), sorted, allBordersIncluded);
		}

		public static DateTimeInterval? Union(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> a, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> b, bool allBordersIncluded = false)
		{
			return IntervalExtensions.Union<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(a.Interval, b.Interval, allBordersIncluded);
		}

		public static bool IsSubSet(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> superSet, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> b)
		{
			return IntervalExtensions.IsSubSet<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(superSet.Interval, b.Interval);
		}

		public static IEnumerable<T> SubSets<T>(this IEnumerable<T> superSet, IEnumerable<T> set, bool isSuperSetSorted = false, bool isSetSorted = false)
			where T : IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>
		{
			return IntervalExtensions.SubSets<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations, T>(superSet.Select(x => x.Interval), set, isSuperSetSorted, isSetSorted);
		}

		public static IEnumerable<DateTimeInterval> Intersection<T>(this IEnumerable<IEnumerable<T>> sets, bool isSetsSorted = false)
			where T : IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>
		{
			return IntervalExtensions.Intersection<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(sets.Select(x => x.Select(y => y.Interval)), isSetsSorted);
		}

		public static IEnumerable<DateTimeInterval> Intersection<T>(this IEnumerable<T> firstSet, IEnumerable<T> secondSet, bool isFirstSetSorted = false, bool isSecondSetSorted = false)
			where T : IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>
		{
			return IntervalExtensions.Intersection<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(firstSet.Select(x => x.Interval), secondSet.Select(x => x.Interval), isFirstSetSorted, isSecondSetSorted);
		}

		public static IEnumerable<DateTimeInterval> Intersection<T>(this IEnumerable<T> items, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> a)
			where T : IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>
		{
			return IntervalExtensions.Intersection<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(items.Select(x => x.Interval), a.Interval);
		}

		public static bool Contains(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> a, DateTime point, bool allBordersIncluded = false)
		{
			return IntervalExtensions.Contains<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(a.Interval, point, allBordersIncluded);
		}

		public static DateTimeInterval? Intersection(this IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> a, IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations> b)
		{
			return IntervalExtensions.Intersection<DateTimeInterval, DateTime, TimeSpan, DateTimeInterval.DateTimeOperations>(a.Interval, b.Interval);
		}
	}
}
