/*
 * Keeps items in one list sorted by interval start and finds those touching a closed range of
 * points. Add and Get share the binary search FindFirstStartAfter: Add inserts where it points,
 * and Get tests each item before that index, since ends are unordered and no earlier item can be
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    /// <summary>
    /// Items with intervals, searched by a range of points. Items are kept ordered by start, so a
    /// search stops at the first item that starts after the range.
    /// </summary>
    public class IntervalMap<T, TInterval, TPoint, TDelta, TOps>
        where T : IIntervalContainer<TPoint, TDelta, TInterval, TOps>
        where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
        where TPoint : IComparable<TPoint>, IEquatable<TPoint>
        where TOps : IIntervalOperations<TPoint, TDelta, TOps>
    {
        private readonly List<T> _items = new List<T>();
        private readonly TPoint _posInf;
        private readonly TPoint _negInf;
        private readonly TDelta _zero;

        public IntervalMap( TPoint posInf, TPoint negInf, TDelta zero )
        {
            _posInf = posInf;
            _negInf = negInf;
            _zero = zero;
        }

        public int Count => _items.Count;

        public void Add( T item )
        {
            // Inserting before the first greater start keeps items with equal starts in the order
            // they were added.
            int index = FindFirstStartAfter(item.Interval.Start);
            _items.Insert(index, item);
        }

        public bool Remove( T item )
        {
            return _items.Remove(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Items whose intervals share at least one point with [start; end].
        /// </summary>
        public IEnumerable<T> Get( TPoint start, TPoint end )
        {
            int last = FindFirstStartAfter(end);
            for ( int i = 0; i < last; i++ )
            {
                var interval = _items[i].Interval;
                int c = interval.End.CompareTo(start);
                // An end equal to the range start counts only when that end is included or
                // infinite; the start test below mirrors this at the range end.
                if ( c > 0 || c == 0 && (interval.IncludeEnd || interval.IsEndInfinite) )
                {
                    int s = interval.Start.CompareTo(end);
                    if ( s < 0 || s == 0 && (interval.IncludeStart || interval.IsStartInfinite) )
                        yield return _items[i];
                }
            }
        }

        public IEnumerable<T> GetAll() => _items.ToList();

        /// <summary>
        /// Returns how many items start at or before point. With starts 1, 3, 5, 7 and point 5: mid
        /// 2 (start 5) moves lo to 3, mid 3 (start 7) moves hi to 3, so 3 is returned.
        /// </summary>
        private int FindFirstStartAfter( TPoint point )
        {
            int lo = 0, hi = _items.Count;
            while ( lo < hi )
            {
                int mid = (lo + hi) / 2;
                if ( _items[mid].Interval.Start.CompareTo(point) <= 0 )
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }
    }
}
