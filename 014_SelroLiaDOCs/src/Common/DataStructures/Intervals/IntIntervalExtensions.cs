using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;


namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
	
	[GeneratedCode("Common.Intervals.CodeGenerator", "17.5.0.641")]
	public static class IntIntervalExtensions
	{
		public static void SetInterval(this IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> item, Int32 start, Int32 end)
		{
			IntervalExtensions.SetInterval<IntInterval, Int32, Int32, IntInterval.IntOperations, IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(item, start, end);
		}
		
		public static void SetStart(this IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> item, Int32 start)
		{
			IntervalExtensions.SetStart<IntInterval, Int32, Int32, IntInterval.IntOperations, IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(item, start);
		}
		
		public static void SetEnd(this IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> item, Int32 end)
		{
			IntervalExtensions.SetEnd<IntInterval, Int32, Int32, IntInterval.IntOperations, IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(item, end);
		}
		
		public static void SetLenght(this IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> item, Int32 lenght)
		{
			IntervalExtensions.SetLenght<IntInterval, Int32, Int32, IntInterval.IntOperations, IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(item, lenght);
		}
		
		public static void SetIntervalLimitEnd(this IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> item, Int32 start, Int32 end)
		{
			IntervalExtensions.SetIntervalLimitEnd<IntInterval, Int32, Int32, IntInterval.IntOperations, IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(item, start, end);
		}
		
		public static void ExpandOnExtremeBoarders(this IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> item, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> from)
		{
			IntervalExtensions.ExpandOnExtremeBoarders<IntInterval, Int32, Int32, IntInterval.IntOperations, IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(item, from);
		}
		
		public static void ExpandOnExtremeBoarders(this IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> item, Int32 from, Boolean include = true)
		{
			IntervalExtensions.ExpandOnExtremeBoarders<IntInterval, Int32, Int32, IntInterval.IntOperations, IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(item, from, include);
		}
		
		public static void ExcludeFromLeft(this IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> item, Int32 from)
		{
			IntervalExtensions.ExcludeFromLeft<IntInterval, Int32, Int32, IntInterval.IntOperations, IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(item, from);
		}
		
		public static void ExcludeFromRight(this IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> item, Int32 from)
		{
			IntervalExtensions.ExcludeFromRight<IntInterval, Int32, Int32, IntInterval.IntOperations, IEditableIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(item, from);
		}
		
		public static Boolean IsIntersected(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> a, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> b)
		{
			return IntervalExtensions.IsIntersected<IntInterval, Int32, Int32, IntInterval.IntOperations, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(a, b);
		}
		
		public static Boolean IsIntersectedExcludingBorder(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> a, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> b)
		{
			return IntervalExtensions.IsIntersectedExcludingBorder<IntInterval, Int32, Int32, IntInterval.IntOperations, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(a, b);
		}
		
		public static Boolean IsLabelLess(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> interval, Int32 timeStamp)
		{
			return IntervalExtensions.IsLabelLess<IntInterval, Int32, Int32, IntInterval.IntOperations, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(interval, timeStamp);
		}
		
		public static Boolean IsLabelAbove(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> interval, Int32 timeStamp)
		{
			return IntervalExtensions.IsLabelAbove<IntInterval, Int32, Int32, IntInterval.IntOperations, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(interval, timeStamp);
		}
		
		public static Boolean IsAdjoinedFromLeftTo(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> a, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> b)
		{
			return IntervalExtensions.IsAdjoinedFromLeftTo<IntInterval, Int32, Int32, IntInterval.IntOperations, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(a, b);
		}
		
		public static Boolean IsAdjoinedFromRightTo(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> a, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> b)
		{
			return IntervalExtensions.IsAdjoinedFromRightTo<IntInterval, Int32, Int32, IntInterval.IntOperations, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(a, b);
		}
		
		public static Boolean IsAdjoinedTo(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> a, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> b)
		{
			return IntervalExtensions.IsAdjoinedTo<IntInterval, Int32, Int32, IntInterval.IntOperations, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(a, b);
		}
		
		public static Boolean IsEmpty(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> a)
		{
			return IntervalExtensions.IsEmpty<IntInterval, Int32, Int32, IntInterval.IntOperations, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>>(a);
		}
		
		public static T Shift<T>(this T item, Int32 offset) where T : IIntervalContainerWithCreation<Int32, Int32, IntInterval, IntInterval.IntOperations, T>
		{
			return IntervalExtensions.Shift<IntInterval, Int32, Int32, IntInterval.IntOperations, T>(item, offset);
		}
		
		public static IEnumerable<T> Shift<T>(this IEnumerable<T> items, Int32 offset) where T : IIntervalContainerWithCreation<Int32, Int32, IntInterval, IntInterval.IntOperations, T>
		{
			return IntervalExtensions.Shift<IntInterval, Int32, Int32, IntInterval.IntOperations, T>(items, offset);
		}
		
		public static IEnumerable<T> Union<T, T0>(this IEnumerable<IEnumerable<T>> items, Func<T, T0> intervalGetter, Func<T0, T, T, T> combine, Func<T, Int32> exInfoHashGetter, Boolean sorted = false, Boolean allBordersIncluded = false, Boolean notGroupByExHash = true) where T0 : struct, IInterval<Int32, Int32, T0, IntInterval.IntOperations>
		{
			return IntervalExtensions.Union<T, T0, Int32, Int32, IntInterval.IntOperations>(items, intervalGetter, combine, exInfoHashGetter, sorted, allBordersIncluded, notGroupByExHash);
		}
		
		public static IEnumerable<T> Union<T, T0>(this IEnumerable<T> items, Func<T, T0> intervalGetter, Func<T0, T, T, T> combine, Func<T, Int32> exInfoHashGetter, Boolean sorted = false, Boolean allBordersIncluded = false, Boolean notGroupByExHash = true) where T0 : struct, IInterval<Int32, Int32, T0, IntInterval.IntOperations>
		{
			return IntervalExtensions.Union<T, T0, Int32, Int32, IntInterval.IntOperations>(items, intervalGetter, combine, exInfoHashGetter, sorted, allBordersIncluded, notGroupByExHash);
		}
		
		public static IEnumerable<T> SplitInterval<T>(this T container, Int32 partSize, Boolean fromEnd = false) where T : IIntervalContainerWithCreation<Int32, Int32, IntInterval, IntInterval.IntOperations, T>
		{
			return IntervalExtensions.SplitInterval<IntInterval, Int32, Int32, IntInterval.IntOperations, T>(container, partSize, fromEnd);
		}
		
		public static IEnumerable<ValueTuple<IntInterval,T[]>> GetAllIntersections<T>(this IEnumerable<T> items) where T : IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>
		{
			return IntervalExtensions.GetAllIntersections<IntInterval, Int32, Int32, IntInterval.IntOperations, T>(items);
		}
		
		public static Boolean IsPartOf(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> interval, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> superSet)
		{
			return IntervalExtensions.IsPartOf<IntInterval, Int32, Int32, IntInterval.IntOperations>(interval.Interval, superSet.Interval);
		}
		
		public static Int32 GetLength(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> interval)
		{
			return IntervalExtensions.GetLength<IntInterval, Int32, Int32, IntInterval.IntOperations>(interval.Interval);
		}
		
		public static Int32? GetMiddle(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> interval)
		{
			return IntervalExtensions.GetMiddle<IntInterval, Int32, Int32, IntInterval.IntOperations>(interval.Interval);
		}
		
		public static String GetTextRepresentation(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> interval)
		{
			return IntervalExtensions.GetTextRepresentation<IntInterval, Int32, Int32, IntInterval.IntOperations>(interval.Interval);
		}
		
		public static IEnumerable<T0> Except<T, T0>(this T0 a, IEnumerable<T> b) where T : IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> where T0 : IIntervalContainerWithCreation<Int32, Int32, IntInterval, IntInterval.IntOperations, T0>
		{
			return IntervalExtensions.Except<IntInterval, Int32, Int32, IntInterval.IntOperations, T0>(a, Enumerable.Select<T, IntInterval>(b, (T x) => x.Interval));
		}
		
		public static IEnumerable<T0> Except<T0>(this T0 a, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> b) where T0 : IIntervalContainerWithCreation<Int32, Int32, IntInterval, IntInterval.IntOperations, T0>
		{
			return IntervalExtensions.Except<IntInterval, Int32, Int32, IntInterval.IntOperations, T0>(a, b.Interval);
		}
		
		public static IEnumerable<IntInterval> Union<T>(this IEnumerable<IEnumerable<T>> items, Boolean sorted = false, Boolean allBordersIncluded = false) where T : IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>
		{
			return IntervalExtensions.Union<IntInterval, Int32, Int32, IntInterval.IntOperations>(Enumerable.Select<IEnumerable<T>, IEnumerable<IntInterval>>(items, (IEnumerable<T> x) => Enumerable.Select<T, IntInterval>(x, (T y) => y.Interval)), sorted, allBordersIncluded);
		}
		
		public static IEnumerable<IntInterval> Union<T>(this IEnumerable<T> items, Boolean sorted = false, Boolean allBordersIncluded = false) where T : IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>
		{
			return IntervalExtensions.Union<IntInterval, Int32, Int32, IntInterval.IntOperations>(Enumerable.Select<T, IntInterval>(items, (T x) => x.Interval), sorted, allBordersIncluded);
		}
		
		public static IntInterval? Union(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> a, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> b, Boolean allBordersIncluded = false)
		{
			return IntervalExtensions.Union<IntInterval, Int32, Int32, IntInterval.IntOperations>(a.Interval, b.Interval, allBordersIncluded);
		}
		
		public static Boolean IsSubSet(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> superSet, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> b)
		{
			return IntervalExtensions.IsSubSet<IntInterval, Int32, Int32, IntInterval.IntOperations>(superSet.Interval, b.Interval);
		}
		
		public static IEnumerable<T> SubSets<T>(this IEnumerable<T> superSet, IEnumerable<T> set, Boolean isSuperSetSorted = false, Boolean isSetSorted = false) where T : IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>
		{
			return IntervalExtensions.SubSets<IntInterval, Int32, Int32, IntInterval.IntOperations, T>(Enumerable.Select<T, IntInterval>(superSet, (T x) => x.Interval), set, isSuperSetSorted, isSetSorted);
		}
		
		public static IEnumerable<IntInterval> Intersection<T>(this IEnumerable<IEnumerable<T>> sets, Boolean isSetsSorted = false) where T : IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>
		{
			return IntervalExtensions.Intersection<IntInterval, Int32, Int32, IntInterval.IntOperations>(Enumerable.Select<IEnumerable<T>, IEnumerable<IntInterval>>(sets, (IEnumerable<T> x) => Enumerable.Select<T, IntInterval>(x, (T y) => y.Interval)), isSetsSorted);
		}
		
		public static IEnumerable<IntInterval> Intersection<T>(this IEnumerable<T> firstSet, IEnumerable<T> secondSet, Boolean isFirstSetSorted = false, Boolean isSecondSetSorted = false) where T : IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>
		{
			return IntervalExtensions.Intersection<IntInterval, Int32, Int32, IntInterval.IntOperations>(Enumerable.Select<T, IntInterval>(firstSet, (T x) => x.Interval), Enumerable.Select<T, IntInterval>(secondSet, (T x) => x.Interval), isFirstSetSorted, isSecondSetSorted);
		}
		
		public static IEnumerable<IntInterval> Intersection<T>(this IEnumerable<T> items, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> a) where T : IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>
		{
			return IntervalExtensions.Intersection<IntInterval, Int32, Int32, IntInterval.IntOperations>(Enumerable.Select<T, IntInterval>(items, (T x) => x.Interval), a.Interval);
		}
		
		public static Boolean Contains(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> a, Int32 point, Boolean allBordersIncluded = false)
		{
			return IntervalExtensions.Contains<IntInterval, Int32, Int32, IntInterval.IntOperations>(a.Interval, point, allBordersIncluded);
		}
		
		public static IntInterval? Intersection(this IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> a, IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations> b)
		{
			return IntervalExtensions.Intersection<IntInterval, Int32, Int32, IntInterval.IntOperations>(a.Interval, b.Interval);
		}
	}
}
