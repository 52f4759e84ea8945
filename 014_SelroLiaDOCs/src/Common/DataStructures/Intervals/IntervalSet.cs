using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
	/// <summary>
	/// Items with intervals that never overlap, ordered by start. An added item is cut against the
	/// items it overlaps: combine(piece, item, other) builds the item of each piece, other being null
	/// where only one item covers the piece; a null result drops the piece. Neighbours with the same
	/// extra-data hash are joined into one item when joinNeighbours is set.
	/// </summary>
	public abstract class IntervalSet<T, TInterval, TPoint, TDelta, TOps, TSet> : IEnumerable<T>
		where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TOps>
		where TPoint : IComparable<TPoint>, IEquatable<TPoint>
		where TOps : IIntervalOperations<TPoint, TDelta, TOps>
		where TSet : IntervalSet<T, TInterval, TPoint, TDelta, TOps, TSet>
	{
		private readonly Func<T, TInterval> _intervalGetter;
		private readonly TPoint _posInf;
		private readonly TPoint _negInf;
		private readonly TDelta _zero;
		private readonly Func<TInterval, T, T, T> _combine;
		private readonly Func<T, int> _exDataHashGetter;
		private readonly bool _joinNeighbours;
		private List<T> _items = new List<T>();

		protected IntervalSet(Func<T, TInterval> intervalGetter, TPoint posInf, TPoint negInf, TDelta zero, Func<TInterval, T, T, T> combine, Func<T, int> exDataHashGetter, bool joinNeighbours)
		{
			_intervalGetter = intervalGetter;
			_posInf = posInf;
			_negInf = negInf;
			_zero = zero;
			_combine = combine;
			_exDataHashGetter = exDataHashGetter;
			_joinNeighbours = joinNeighbours;
		}

		protected abstract TSet Create();

		public int Count => _items.Count;

		/// <summary> Start of the first item (positive infinity when the set is empty). </summary>
		public TPoint Start => _items.Count == 0 ? _posInf : _intervalGetter(_items[0]).Start;

		/// <summary> End of the last item (negative infinity when the set is empty). </summary>
		public TPoint End => _items.Count == 0 ? _negInf : _intervalGetter(_items[_items.Count - 1]).End;

		public void Clear() => _items.Clear();

		public void Add(T item)
		{
			var interval = _intervalGetter(item);
			var result = new List<T>(_items.Count + 2);
			var covered = new List<TInterval>();
			foreach (var existing in _items)
			{
				var existingInterval = _intervalGetter(existing);
				var common = IntervalExtensions.Intersection<TInterval, TPoint, TDelta, TOps>(existingInterval, interval);
				if (!common.HasValue)
				{
					result.Add(existing);
					continue;
				}

				covered.Add(existingInterval);
				foreach (var piece in IntervalExtensions.Except<TInterval, TPoint, TDelta, TOps, TInterval>(existingInterval, interval))
					AddPiece(result, piece, existing, default);
				AddPiece(result, common.Value, item, existing);
			}

			foreach (var piece in IntervalExtensions.Except<TInterval, TPoint, TDelta, TOps, TInterval>(interval, covered))
				AddPiece(result, piece, item, default);

			_items = Order(result);
		}

		public void AddRange(IEnumerable<T> items)
		{
			foreach (var item in items)
				Add(item);
		}

		/// <summary> Items that share at least one point with [start; end], whole. </summary>
		public IList<T> GetIntervals(TPoint start, TPoint end)
		{
			var request = default(TInterval).Create(start, end, true, true);
			return _items.Where(x => IntervalExtensions.Intersection<TInterval, TPoint, TDelta, TOps>(_intervalGetter(x), request).HasValue).ToList();
		}

		public IEnumerable<TResult> GetIntervals<TResult>(TPoint start, TPoint end, Func<T, bool> filter, Func<T, TResult> selector)
		{
			return GetIntervals(start, end).Where(filter).Select(selector);
		}

		/// <summary> Whether an item shares with the interval a piece longer than zero. </summary>
		public bool HaveNonZeroIntersection(TInterval interval)
		{
			var ops = default(TOps);
			return _items.Select(x => IntervalExtensions.Intersection<TInterval, TPoint, TDelta, TOps>(_intervalGetter(x), interval))
				.Any(x => x.HasValue && ops.ToDouble(IntervalExtensions.GetLength<TInterval, TPoint, TDelta, TOps>(x.Value)) > ops.ToDouble(_zero));
		}

		public TSet Clone()
		{
			var clone = Create();
			clone._items = _items.ToList();
			return clone;
		}

		public void SetFrom(TSet other)
		{
			_items = other._items.ToList();
		}

		public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		private void AddPiece(List<T> result, TInterval piece, T item, T other)
		{
			var combined = _combine(piece, item, other);
			if (combined != null)
				result.Add(combined);
		}

		private List<T> Order(List<T> items)
		{
			var comparer = Comparer<TPoint>.Default;
			var ordered = items.OrderBy(x => _intervalGetter(x).Start, comparer).ToList();
			if (!_joinNeighbours || ordered.Count < 2)
				return ordered;

			var result = new List<T> { ordered[0] };
			for (var i = 1; i < ordered.Count; i++)
			{
				var last = result[result.Count - 1];
				var next = ordered[i];
				var joined = _exDataHashGetter(last) == _exDataHashGetter(next)
					? IntervalExtensions.Union<TInterval, TPoint, TDelta, TOps>(_intervalGetter(last), _intervalGetter(next), true)
					: null;
				var item = joined.HasValue ? _combine(joined.Value, last, default) : default;
				if (item != null)
					result[result.Count - 1] = item;
				else
					result.Add(next);
			}

			return result;
		}
	}
}
