/*
 * Implements interval algebra once for every point type, working on IInterval structs and on
 * containers that expose one through Interval. Points are compared with IComparable, while
 * arithmetic and the infinity sentinels come from the ops struct that each interval returns
 * through Operations. New intervals are made with Create, so the caller's type carries through.
 * Set operations first normalize their input with the list Union, which drops empty intervals,
 * sorts by CompareStarts and merges neighbours; intersection, Except and GetAllIntersections build
 * on that and on the emptiness test. Editing methods compute a new interval and hand it back
 * through IEditableIntervalContainer.SetInterval.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    /// <summary>
    /// Interval algebra shared by every point type (the generated Int/Long/Double/DateTime/
    /// TimeSpan extensions call it). Ends may be open or closed; an end equal to the operations'
    /// NegInf/PosInf sentinel is infinite.
    /// </summary>
    public static class IntervalExtensions
    {
        #region Points

        private static int Cmp<TPoint>( TPoint a, TPoint b ) where TPoint : IComparable<TPoint> => a.CompareTo(b);

        /// <summary>
        /// Start of a before start of b, an included start coming first.
        /// </summary>
        private static int CompareStarts<TInterval, TPoint, TDelta, TOps>( TInterval a, TInterval b )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // Ties on the point are broken by inclusion, so [3;… sorts before (3;…. This ordering
            // lets Union take its first interval's start as the merged start.
            int c = Cmp(a.Start, b.Start);
            return c != 0 ? c : a.IncludeStart == b.IncludeStart ? 0 : a.IncludeStart ? -1 : 1;
        }

        #endregion

        #region Single interval

        public static bool IsEmpty<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer a )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            // In the container form only the wrapped interval matters.
            return IsEmpty<TInterval, TPoint, TDelta, TOps>(a.Interval);
        }

        private static bool IsEmpty<TInterval, TPoint, TDelta, TOps>( TInterval i )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // An interval is empty when Start is after End, or when the two are equal and either
            // end is open: [2;2] holds one point, while [2;2) holds none.
            int c = Cmp(i.Start, i.End);
            return c > 0 || c == 0 && !(i.IncludeStart && i.IncludeEnd);
        }

        public static bool Contains<TInterval, TPoint, TDelta, TOps>( this TInterval a, TPoint point, bool allBordersIncluded = false )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // Both allBordersIncluded and a sentinel end make a border point count as inside even
            // when its flag is open, so (1;5) contains 5 only with allBordersIncluded.
            int s = Cmp(point, a.Start), e = Cmp(point, a.End);
            return (s > 0 || s == 0 && (a.IncludeStart || allBordersIncluded || a.IsStartInfinite))
                && (e < 0 || e == 0 && (a.IncludeEnd || allBordersIncluded || a.IsEndInfinite));
        }

        public static TDelta GetLength<TInterval, TPoint, TDelta, TOps>( this TInterval a )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // Lengths ignore the inclusion flags; an infinite end returns DeltaPosInf before
            // Subtraction is reached.
            if ( a.IsStartInfinite || a.IsEndInfinite )
                return a.Operations.DeltaPosInf;
            // Start at or after End, which covers empty and one-point intervals, gives DeltaZero;
            // [1;5) gives 4.
            return Cmp(a.Start, a.End) >= 0 ? a.Operations.DeltaZero : a.Operations.Subtraction(a.End, a.Start);
        }

        /// <summary>
        /// The point halfway between Start and End; null for an interval with an infinite end.
        /// </summary>
        public static TPoint? GetMiddle<TInterval, TPoint, TDelta, TOps>( this TInterval a )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : struct, IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            if ( a.IsStartInfinite || a.IsEndInfinite )
                return null;
            var ops = a.Operations;
            // Half the length goes through double and back with the ops' rounding. For ints, [0;5)
            // gives 2 because Math.Round(2.5) rounds to even; a one-hour DateTime interval gives
            // its start plus 30 minutes.
            return ops.Addition(a.Start, ops.FromDouble(ops.ToDouble(ops.Subtraction(a.End, a.Start)) / 2));
        }

        /// <summary>
        /// "[1;5)" style text; infinite ends print as "-∞"/"∞" with square brackets.
        /// </summary>
        public static string GetTextRepresentation<TInterval, TPoint, TDelta, TOps>( this TInterval a )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            string start = a.IsStartInfinite ? "-∞" : a.Start.ToString();
            string end = a.IsEndInfinite ? "∞" : a.End.ToString();
            // A sentinel end always gets a square bracket, so an int interval built as
            // [0;Int32.MaxValue) prints as [0;∞].
            return (a.IncludeStart || a.IsStartInfinite ? "[" : "(") + start + ";" + end + (a.IncludeEnd || a.IsEndInfinite ? "]" : ")");
        }

        public static bool IsLabelLess<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer interval, TPoint timeStamp )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            // The whole interval lies before the label.
            var i = interval.Interval;
            // An open end equal to the label still lies before it: [1;5) is less than 5, but [1;5]
            // is not.
            int c = Cmp(i.End, timeStamp);
            return c < 0 || c == 0 && !i.IncludeEnd;
        }

        public static bool IsLabelAbove<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer interval, TPoint timeStamp )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            // The whole interval lies after the label.
            var i = interval.Interval;
            // Mirrors IsLabelLess: (5;8) is above 5, but [5;8) is not.
            int c = Cmp(i.Start, timeStamp);
            return c > 0 || c == 0 && !i.IncludeStart;
        }

        #endregion

        #region Two intervals

        public static TInterval? Intersection<TInterval, TPoint, TDelta, TOps>( this TInterval a, TInterval b )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // The result starts at the later start and ends at the earlier end; on a tie, a border
            // is included only if both intervals include it.
            int s = Cmp(a.Start, b.Start), e = Cmp(a.End, b.End);
            TPoint start = s >= 0 ? a.Start : b.Start;
            bool includeStart = s > 0 ? a.IncludeStart : s < 0 ? b.IncludeStart : a.IncludeStart && b.IncludeStart;
            TPoint end = e <= 0 ? a.End : b.End;
            bool includeEnd = e < 0 ? a.IncludeEnd : e > 0 ? b.IncludeEnd : a.IncludeEnd && b.IncludeEnd;

            // The candidate is tested for emptiness. For example, [1;5) and [5;8) give [5;5),
            // which is empty, so null is returned.
            var result = a.Create(start, end, includeStart, includeEnd);
            return IsEmpty<TInterval, TPoint, TDelta, TOps>(result) ? (TInterval?)null : result;
        }

        public static bool IsIntersected<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer a, TContainer b )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            // True when at least one point is shared, with border points counted according to
            // their flags.
            return Intersection<TInterval, TPoint, TDelta, TOps>(a.Interval, b.Interval).HasValue;
        }

        public static bool IsIntersectedExcludingBorder<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer a, TContainer b )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            var x = a.Interval;
            var y = b.Interval;
            // Inclusion flags are ignored and the comparisons are strict, so [1;5] and [5;8] do
            // not intersect here even though they share 5.
            return Cmp(x.Start, y.End) < 0 && Cmp(y.Start, x.End) < 0;
        }

        public static bool IsAdjoinedFromLeftTo<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer a, TContainer b )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            // a ends exactly where b starts, and the shared point belongs to one of them at most.
            var x = a.Interval;
            var y = b.Interval;
            // When the touch points are equal, the pair adjoins unless both include that point.
            // [1;5) and [5;8) adjoin, [1;5] and [5;8] overlap instead, and (1;5) and (5;8) also
            // count as adjoined even though 5 belongs to neither.
            return Cmp(x.End, y.Start) == 0 && !(x.IncludeEnd && y.IncludeStart);
        }

        public static bool IsAdjoinedFromRightTo<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer a, TContainer b )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            // The arguments are swapped, so this asks whether b ends where a starts.
            return IsAdjoinedFromLeftTo<TInterval, TPoint, TDelta, TOps, TContainer>(b, a);
        }

        public static bool IsAdjoinedTo<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer a, TContainer b )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            // True for a touch in either order.
            return IsAdjoinedFromLeftTo<TInterval, TPoint, TDelta, TOps, TContainer>(a, b) || IsAdjoinedFromLeftTo<TInterval, TPoint, TDelta, TOps, TContainer>(b, a);
        }

        /// <summary>
        /// b lies inside superSet.
        /// </summary>
        public static bool IsSubSet<TInterval, TPoint, TDelta, TOps>( this TInterval superSet, TInterval b )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // An empty b fits inside any superSet, even an empty one.
            if ( IsEmpty<TInterval, TPoint, TDelta, TOps>(b) )
                return true;
            // Equal borders pass when superSet includes the point or b leaves it out: [1;5) is
            // inside [1;5], but [1;5] is not inside [1;5).
            int s = Cmp(b.Start, superSet.Start), e = Cmp(b.End, superSet.End);
            return (s > 0 || s == 0 && (superSet.IncludeStart || !b.IncludeStart))
                && (e < 0 || e == 0 && (superSet.IncludeEnd || !b.IncludeEnd));
        }

        public static bool IsPartOf<TInterval, TPoint, TDelta, TOps>( this TInterval interval, TInterval superSet )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // The same test with the roles stated from the smaller interval.
            return IsSubSet<TInterval, TPoint, TDelta, TOps>(superSet, interval);
        }

        /// <summary>
        /// The single interval covering a and b when they overlap or touch (touching counts only
        /// when the shared point belongs to one of them, or with allBordersIncluded); else null.
        /// </summary>
        public static TInterval? Union<TInterval, TPoint, TDelta, TOps>( this TInterval a, TInterval b, bool allBordersIncluded = false )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // After the swap, a starts first by CompareStarts, so a.Start and a.IncludeStart
            // become the merged start.
            if ( CompareStarts<TInterval, TPoint, TDelta, TOps>(a, b) > 0 )
            {
                var t = a;
                a = b;
                b = t;
            }

            // Overlap, or a touch point held by either interval, joins them. [1;5) and [5;8) give
            // [1;8), while (1;5) and (5;8) give null unless allBordersIncluded is set, which
            // yields (1;8).
            int c = Cmp(a.End, b.Start);
            bool joined = c > 0 || c == 0 && (a.IncludeEnd || b.IncludeStart || allBordersIncluded);
            if ( !joined )
                return null;

            // The later end wins, and on an equal end the merged end is closed if either was; when
            // a contains b, a's end is kept.
            int e = Cmp(a.End, b.End);
            return a.Create(a.Start, e >= 0 ? a.End : b.End, a.IncludeStart, e > 0 ? a.IncludeEnd : e < 0 ? b.IncludeEnd : a.IncludeEnd || b.IncludeEnd);
        }

        #endregion

        #region Sets of intervals

        /// <summary>
        /// Merges overlapping or touching intervals; the result is sorted by start.
        /// </summary>
        public static IEnumerable<TInterval> Union<TInterval, TPoint, TDelta, TOps>( this IEnumerable<TInterval> items, bool sorted = false, bool allBordersIncluded = false )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // Empty intervals are dropped before sorting; OrderBy is stable, so intervals with
            // equal starts keep their input order.
            var list = items.Where(i => !IsEmpty<TInterval, TPoint, TDelta, TOps>(i));
            // sorted is a promise by the caller: the sweep compares each item only with the
            // running merge, so unsorted input passed as sorted can leave overlaps in the result.
            if ( !sorted )
                list = list.OrderBy(i => i, Comparer<TInterval>.Create(CompareStarts<TInterval, TPoint, TDelta, TOps>));

            var result = new List<TInterval>();
            TInterval? current = null;
            // The sweep grows current while the next item joins it and flushes it when a gap
            // appears. For example, [5;8), [1;3), [2;6) sort to [1;3), [2;6), [5;8), then merge to
            // [1;6) and then to [1;8), giving one result.
            foreach ( var item in list )
            {
                if ( current == null )
                {
                    current = item;
                    continue;
                }

                var merged = Union<TInterval, TPoint, TDelta, TOps>(current.Value, item, allBordersIncluded);
                if ( merged.HasValue )
                {
                    current = merged;
                }
                else
                {
                    result.Add(current.Value);
                    current = item;
                }
            }
            // This flushes the last run; empty or all-empty input returns an empty list.
            if ( current != null )
                result.Add(current.Value);
            return result;
        }

        public static IEnumerable<TInterval> Union<TInterval, TPoint, TDelta, TOps>( this IEnumerable<IEnumerable<TInterval>> items, bool sorted = false, bool allBordersIncluded = false )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // Sorting is always forced here, because sets that are each sorted are not sorted once
            // concatenated.
            return Union<TInterval, TPoint, TDelta, TOps>(items.SelectMany(x => x), false, allBordersIncluded);
        }

        /// <summary>
        /// Merges items whose intervals overlap or touch: combine(mergedInterval, a, b) builds the
        /// merged item. Unless notGroupByExHash, only items with the same exInfoHashGetter value
        /// are merged.
        /// </summary>
        public static IEnumerable<T> Union<T, TInterval, TPoint, TDelta, TOps>( this IEnumerable<T> items, Func<T, TInterval> intervalGetter, Func<TInterval, T, T, T> combine, Func<T, int> exInfoHashGetter, bool sorted = false, bool allBordersIncluded = false, bool notGroupByExHash = true )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // With notGroupByExHash, which is the default, all items form one group. Otherwise
            // items are grouped by equal exInfoHashGetter results and each group is merged on its
            // own, so output comes group by group and is not sorted as a whole. Empty intervals
            // are not filtered out here.
            var groups = notGroupByExHash ? new[] { items } : items.GroupBy(exInfoHashGetter).Select(g => (IEnumerable<T>)g);
            var comparer = Comparer<TInterval>.Create(CompareStarts<TInterval, TPoint, TDelta, TOps>);
            foreach ( var group in groups )
            {
                var list = sorted ? group : group.OrderBy(intervalGetter, comparer);
                bool has = false;
                T current = default;
                foreach ( var item in list )
                {
                    if ( !has )
                    {
                        current = item;
                        has = true;
                        continue;
                    }

                    // The next test reads intervalGetter of the combined item, so combine must
                    // return an item whose interval is the merged one for merging to continue
                    // correctly.
                    var merged = Union<TInterval, TPoint, TDelta, TOps>(intervalGetter(current), intervalGetter(item), allBordersIncluded);
                    if ( merged.HasValue )
                    {
                        current = combine(merged.Value, current, item);
                    }
                    else
                    {
                        // This is an iterator, so the grouping, sorting and merging start only
                        // when enumeration begins and run again on each enumeration.
                        yield return current;
                        current = item;
                    }
                }
                if ( has )
                    yield return current;
            }
        }

        public static IEnumerable<T> Union<T, TInterval, TPoint, TDelta, TOps>( this IEnumerable<IEnumerable<T>> items, Func<T, TInterval> intervalGetter, Func<TInterval, T, T, T> combine, Func<T, int> exInfoHashGetter, bool sorted = false, bool allBordersIncluded = false, bool notGroupByExHash = true )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // The flattened sequence is not sorted as a whole, so sorting is forced.
            return Union<T, TInterval, TPoint, TDelta, TOps>(items.SelectMany(x => x), intervalGetter, combine, exInfoHashGetter, false, allBordersIncluded, notGroupByExHash);
        }

        public static IEnumerable<TInterval> Intersection<TInterval, TPoint, TDelta, TOps>( this IEnumerable<TInterval> items, TInterval a )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // Lazy and order-keeping; items that do not meet a, or meet it only in an empty piece,
            // are skipped.
            foreach ( var item in items )
            {
                var i = Intersection<TInterval, TPoint, TDelta, TOps>(item, a);
                if ( i.HasValue )
                    yield return i.Value;
            }
        }

        /// <summary>
        /// The points that lie in both sets, as merged intervals sorted by start.
        /// </summary>
        public static IEnumerable<TInterval> Intersection<TInterval, TPoint, TDelta, TOps>( this IEnumerable<TInterval> firstSet, IEnumerable<TInterval> secondSet, bool isFirstSetSorted = false, bool isSecondSetSorted = false )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            // Both sets are normalized first, so each is sorted and free of overlaps. Each piece
            // of the first set is then cut against every piece of the second, costing first ×
            // second intersection tests.
            var first = Union<TInterval, TPoint, TDelta, TOps>(firstSet, isFirstSetSorted).ToList();
            var second = Union<TInterval, TPoint, TDelta, TOps>(secondSet, isSecondSetSorted).ToList();
            var result = new List<TInterval>();
            foreach ( var a in first )
                result.AddRange(Intersection<TInterval, TPoint, TDelta, TOps>(second, a));
            // The final Union sorts and merges the collected pieces. For example, {[1;5)} and
            // {[0;2), [3;9)} give [1;2) and [3;5).
            return Union<TInterval, TPoint, TDelta, TOps>(result);
        }

        public static IEnumerable<TInterval> Intersection<TInterval, TPoint, TDelta, TOps>( this IEnumerable<IEnumerable<TInterval>> sets, bool isSetsSorted = false )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            IEnumerable<TInterval> result = null;
            // The first set is only normalized, and each later set is intersected with the running
            // result. That result is already sorted Union output, which is why the first flag is
            // true. An empty sequence of sets gives an empty result, not an infinite one.
            foreach ( var set in sets )
                result = result == null ? Union<TInterval, TPoint, TDelta, TOps>(set, isSetsSorted).ToList() : Intersection<TInterval, TPoint, TDelta, TOps>(result, set, true, isSetsSorted).ToList();
            return result ?? Enumerable.Empty<TInterval>();
        }

        /// <summary>
        /// The items of set that lie inside one interval of superSet.
        /// </summary>
        public static IEnumerable<T> SubSets<TInterval, TPoint, TDelta, TOps, T>( this IEnumerable<TInterval> superSet, IEnumerable<T> set, bool isSuperSetSorted = false, bool isSetSorted = false )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where T : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            var supers = superSet.ToList();
            // superSet is read once into a list, and set is filtered lazily. An item must fit
            // wholly inside a single interval of superSet, so an item spanning both [1;3) and
            // [3;5) is left out; empty items are always kept.
            return set.Where(x => supers.Any(s => IsSubSet<TInterval, TPoint, TDelta, TOps>(s, x.Interval)));
        }

        /// <summary>
        /// Pieces of a that none of b covers, each built with a's Create.
        /// </summary>
        public static IEnumerable<T0> Except<TInterval, TPoint, TDelta, TOps, T0>( this T0 a, IEnumerable<TInterval> b )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where T0 : IIntervalContainerWithCreation<TPoint, TDelta, TInterval, TOps, T0>
        {
            // rest holds the pieces not yet cut, starting with a's interval alone. b is merged
            // first, so the cuts are disjoint and sorted.
            var rest = new List<TInterval> { a.Interval };
            foreach ( var cut in Union<TInterval, TPoint, TDelta, TOps>(b) )
            {
                var next = new List<TInterval>();
                foreach ( var piece in rest )
                {
                    // Pieces that the cut does not touch pass on unchanged.
                    if ( !Intersection<TInterval, TPoint, TDelta, TOps>(piece, cut).HasValue )
                    {
                        next.Add(piece);
                        continue;
                    }

                    // The left remainder ends where the cut starts and includes that point only if
                    // the cut leaves it out; the right remainder mirrors this. [1;10) minus [3;5)
                    // gives [1;3) and [5;10), while minus [3;5] the right part is (5;10).
                    var left = piece.Create(piece.Start, cut.Start, piece.IncludeStart, !cut.IncludeStart);
                    // Each remainder is kept only if it is non-empty and stays within the piece.
                    if ( !IsEmpty<TInterval, TPoint, TDelta, TOps>(left) && Cmp(left.End, piece.End) <= 0 )
                        next.Add(left);
                    var right = piece.Create(cut.End, piece.End, !cut.IncludeEnd, piece.IncludeEnd);
                    if ( !IsEmpty<TInterval, TPoint, TDelta, TOps>(right) && Cmp(right.Start, piece.Start) >= 0 )
                        next.Add(right);
                }
                rest = next;
            }

            // Every surviving piece is rebuilt with a's Create, so wrapper data such as a weight
            // or value is copied onto it. With nothing to cut, a single copy of a is returned. The
            // list is built at call time.
            return rest.Select(i => a.Create(i.Start, i.End, i.IncludeStart, i.IncludeEnd)).ToList();
        }

        public static IEnumerable<T0> Except<TInterval, TPoint, TDelta, TOps, T0>( this T0 a, TInterval b )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where T0 : IIntervalContainerWithCreation<TPoint, TDelta, TInterval, TOps, T0>
        {
            // Single-cut form of the method above.
            return Except<TInterval, TPoint, TDelta, TOps, T0>(a, new[] { b });
        }

        /// <summary>
        /// Elementary intervals where the set of covering items does not change, with those items
        /// (places no item covers are left out).
        /// </summary>
        public static IEnumerable<ValueTuple<TInterval, T[]>> GetAllIntersections<TInterval, TPoint, TDelta, TOps, T>( this IEnumerable<T> items )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where T : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            // Empty items are dropped; if none are left, nothing is yielded.
            var list = items.Where(x => !IsEmpty<TInterval, TPoint, TDelta, TOps>(x.Interval)).ToList();
            if ( list.Count == 0 )
                yield break;

            // Collects every distinct border point, sorted with Cmp; Distinct uses TPoint's
            // default equality.
            var points = list.SelectMany(x => new[] { x.Interval.Start, x.Interval.End }).Distinct().OrderBy(p => p, Comparer<TPoint>.Create(Cmp)).ToList();
            var sample = list[0].Interval;
            var pieces = new List<TInterval>();
            // Elementary pieces alternate between a closed point [p;p] and the open gap (p;q) to
            // the next point, so every point from the first border to the last falls in exactly
            // one piece.
            for ( int i = 0; i < points.Count; i++ )
            {
                pieces.Add(sample.Create(points[i], points[i], true, true));
                if ( i + 1 < points.Count )
                    pieces.Add(sample.Create(points[i], points[i + 1], false, false));
            }

            TInterval? open = null;
            T[] openItems = null;
            foreach ( var piece in pieces )
            {
                // An item covers a piece when the piece lies wholly inside it. Each piece scans
                // all items, so the cost grows with items × border points.
                var covering = list.Where(x => IsSubSet<TInterval, TPoint, TDelta, TOps>(x.Interval, piece)).ToArray();
                // Covering sets are compared by count and by Except with default equality, so
                // class items match by reference.
                bool same = openItems != null && covering.Length == openItems.Length && !covering.Except(openItems).Any();
                if ( same )
                {
                    // An unchanged covering set extends the open run to the end of this piece.
                    open = open.Value.Create(open.Value.Start, piece.End, open.Value.IncludeStart, piece.IncludeEnd);
                    continue;
                }

                // Runs covered by no item are not yielded. For example, A = [1;5) and B = [3;8)
                // give [1;3) with A, [3;5) with A and B, and [5;8) with B; the point [8;8] is
                // dropped.
                if ( open.HasValue && openItems.Length > 0 )
                    yield return (open.Value, openItems);
                open = piece;
                openItems = covering;
            }
            if ( open.HasValue && openItems.Length > 0 )
                yield return (open.Value, openItems);
        }

        #endregion

        #region Creating and editing

        public static T Shift<TInterval, TPoint, TDelta, TOps, T>( this T item, TDelta offset )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where T : IIntervalContainerWithCreation<TPoint, TDelta, TInterval, TOps, T>
        {
            var i = item.Interval;
            var ops = i.Operations;
            // An infinite offset is rejected before any addition is made.
            if ( EqualityComparer<TDelta>.Default.Equals(offset, ops.DeltaNegInf) || EqualityComparer<TDelta>.Default.Equals(offset, ops.DeltaPosInf) )
                throw new ArgumentException("An interval cannot be shifted by an infinite offset.", nameof(offset));

            // Infinite ends stay where they are and the flags are kept; finite ends move through
            // the ops' Addition, which for DateTime clamps at the sentinels. [1;5) shifted by 2
            // gives [3;7).
            return item.Create(i.IsStartInfinite ? i.Start : ops.Addition(i.Start, offset), i.IsEndInfinite ? i.End : ops.Addition(i.End, offset), i.IncludeStart, i.IncludeEnd);
        }

        public static IEnumerable<T> Shift<TInterval, TPoint, TDelta, TOps, T>( this IEnumerable<T> items, TDelta offset )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where T : IIntervalContainerWithCreation<TPoint, TDelta, TInterval, TOps, T>
        {
            // Lazy: each item is shifted, and an infinite offset throws, only when the result is
            // enumerated.
            return items.Select(x => Shift<TInterval, TPoint, TDelta, TOps, T>(x, offset));
        }

        /// <summary>
        /// Consecutive parts partSize long (the last one may be shorter), counted from Start, or
        /// from End with fromEnd.
        /// </summary>
        public static IEnumerable<T> SplitInterval<TInterval, TPoint, TDelta, TOps, T>( this T container, TDelta partSize, bool fromEnd = false )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where T : IIntervalContainerWithCreation<TPoint, TDelta, TInterval, TOps, T>
        {
            var i = container.Interval;
            var ops = i.Operations;
            if ( ops.ToDouble(partSize) <= 0 || i.IsStartInfinite || i.IsEndInfinite )
                throw new ArgumentException("The part size must be positive and the interval finite.", nameof(partSize));

            var parts = new List<T>();
            if ( !fromEnd )
            {
                // In the forward split, the first part keeps the interval's start flag, inner
                // parts are [start;start+size), and the last part takes the interval's end and end
                // flag. [0;10) split by 4 gives [0;4), [4;8), [8;10), while [0;8) split by 4 gives
                // just two parts.
                var start = i.Start;
                bool includeStart = i.IncludeStart;
                while ( true )
                {
                    var end = ops.Addition(start, partSize);
                    if ( Cmp(end, i.End) >= 0 )
                    {
                        parts.Add(container.Create(start, i.End, includeStart, i.IncludeEnd));
                        break;
                    }
                    parts.Add(container.Create(start, end, includeStart, false));
                    start = end;
                    includeStart = true;
                }
            }
            else
            {
                // The backward split mirrors this from End, and its parts come out in descending
                // order: [0;10) split by 4 gives [6;10), [2;6), [0;2). Inner parts include their
                // start and leave out their end.
                var end = i.End;
                bool includeEnd = i.IncludeEnd;
                while ( true )
                {
                    var start = ops.Addition(end, ops.Invert(partSize));
                    if ( Cmp(start, i.Start) <= 0 )
                    {
                        parts.Add(container.Create(i.Start, end, i.IncludeStart, includeEnd));
                        break;
                    }
                    parts.Add(container.Create(start, end, true, includeEnd));
                    end = start;
                    includeEnd = false;
                }
            }
            return parts;
        }

        /// <summary>
        /// Replaces both points and keeps the inclusion flags. There is no order check, so a start
        /// after the end gives an empty interval.
        /// </summary>
        private static TInterval With<TInterval, TPoint, TDelta, TOps>( TInterval i, TPoint start, TPoint end )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
        {
            return i.Create(start, end, i.IncludeStart, i.IncludeEnd);
        }

        public static void SetInterval<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer item, TPoint start, TPoint end )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IEditableIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            item.SetInterval(With<TInterval, TPoint, TDelta, TOps>(item.Interval, start, end));
        }

        public static void SetStart<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer item, TPoint start )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IEditableIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            // Only Start changes; End and both flags are kept.
            item.SetInterval(With<TInterval, TPoint, TDelta, TOps>(item.Interval, start, item.Interval.End));
        }

        public static void SetEnd<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer item, TPoint end )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IEditableIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            // Only End changes; Start and both flags are kept.
            item.SetInterval(With<TInterval, TPoint, TDelta, TOps>(item.Interval, item.Interval.Start, end));
        }

        /// <summary>
        /// Keeps Start and moves End to Start + lenght.
        /// </summary>
        public static void SetLenght<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer item, TDelta lenght )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IEditableIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            var i = item.Interval;
            // End is computed with the ops' Addition from Start, so [2;5) with length 10 becomes
            // [2;12); the flags are kept.
            item.SetInterval(With<TInterval, TPoint, TDelta, TOps>(i, i.Start, i.Operations.Addition(i.Start, lenght)));
        }

        /// <summary>
        /// Moves the interval to start, keeping its length, but never past end.
        /// </summary>
        public static void SetIntervalLimitEnd<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer item, TPoint start, TPoint end )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IEditableIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            var i = item.Interval;
            // An interval with an infinite end has no finite length to keep, so it simply runs up
            // to end.
            var newEnd = i.IsEndInfinite || i.IsStartInfinite ? end : i.Operations.Addition(start, i.Operations.Subtraction(i.End, i.Start));
            // The moved end is capped at end: [0;10) moved to start 5 with a limit of 12 becomes
            // [5;12), since 15 is past the limit.
            item.SetInterval(With<TInterval, TPoint, TDelta, TOps>(i, start, Cmp(newEnd, end) > 0 ? end : newEnd));
        }

        /// <summary>
        /// Widens the interval so that it also covers from.
        /// </summary>
        public static void ExpandOnExtremeBoarders<TInterval, TPoint, TDelta, TOps, TContainer, TFrom>( this TContainer item, TFrom from )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IEditableIntervalContainer<TPoint, TDelta, TInterval, TOps>
            where TFrom : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            var i = item.Interval;
            var f = from.Interval;
            // The start comes from CompareStarts, so on an equal point an included start wins. The
            // end is the later one, closed on a tie if either is. The two need not overlap: [1;2)
            // and [5;6) give [1;6), covering the gap as well.
            int s = CompareStarts<TInterval, TPoint, TDelta, TOps>(i, f), e = Cmp(i.End, f.End);
            item.SetInterval(i.Create(s <= 0 ? i.Start : f.Start, e >= 0 ? i.End : f.End, s <= 0 ? i.IncludeStart : f.IncludeStart,
                e > 0 ? i.IncludeEnd : e < 0 ? f.IncludeEnd : i.IncludeEnd || f.IncludeEnd));
        }

        /// <summary>
        /// Widens the interval so that it reaches from (including it when include is set).
        /// </summary>
        public static void ExpandOnExtremeBoarders<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer item, TPoint from, bool include = true )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IEditableIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            var i = item.Interval;
            // A point before Start, or at an open Start when include is set, becomes the new start
            // with include as its flag; otherwise the same test runs on the end side. [3;5) with 7
            // gives [3;7], and with 5 gives [3;5]; a point inside changes nothing.
            if ( Cmp(from, i.Start) < 0 || Cmp(from, i.Start) == 0 && include && !i.IncludeStart )
                item.SetInterval(i.Create(from, i.End, include, i.IncludeEnd));
            else if ( Cmp(from, i.End) > 0 || Cmp(from, i.End) == 0 && include && !i.IncludeEnd )
                item.SetInterval(i.Create(i.Start, from, i.IncludeStart, include));
        }

        /// <summary>
        /// Cuts away the part before from.
        /// </summary>
        public static void ExcludeFromLeft<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer item, TPoint from )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IEditableIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            var i = item.Interval;
            // Only a point after Start moves it, keeping the old start flag. A point past End
            // moves End too, and the interval collapses to one point that is empty unless both
            // flags are closed: [1;5) from 3 gives [3;5), while from 7 gives [7;7).
            if ( Cmp(from, i.Start) > 0 )
                item.SetInterval(i.Create(from, Cmp(from, i.End) > 0 ? from : i.End, i.IncludeStart, i.IncludeEnd));
        }

        /// <summary>
        /// Cuts away the part after from.
        /// </summary>
        public static void ExcludeFromRight<TInterval, TPoint, TDelta, TOps, TContainer>( this TContainer item, TPoint from )
            where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
            where TPoint : IComparable<TPoint>, IEquatable<TPoint>
            where TOps : IIntervalOperations<TPoint, TDelta, TOps>
            where TContainer : IEditableIntervalContainer<TPoint, TDelta, TInterval, TOps>
        {
            var i = item.Interval;
            // Mirrors ExcludeFromLeft: [1;5) from 3 gives [1;3), while from 0 gives the empty
            // [0;0).
            if ( Cmp(from, i.End) < 0 )
                item.SetInterval(i.Create(Cmp(from, i.Start) < 0 ? from : i.Start, from, i.IncludeStart, i.IncludeEnd));
        }

        #endregion
    }
}
