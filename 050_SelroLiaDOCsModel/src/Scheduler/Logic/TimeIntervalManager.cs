/*
 * Keeps an ordered list of the time intervals already covered and merges new ones into it. Merge
 * widens the new interval by the increase interval on each side and joins it with every stored
 * interval it touches. It returns only the parts that no stored interval covered before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References.Projects;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	public class TimeIntervalManager
	{
		private List<TimeInterval> _intervals;
		private TimeSpan _increaseInterval;

		public TimeIntervalManager()
			: this(TimeSpan.Zero)
		{
		}

		public TimeIntervalManager(TimeSpan increaseInterval)
		{
			_increaseInterval = increaseInterval;
			_intervals = new List<TimeInterval>();
		}

		public IReadOnlyCollection<TimeInterval> Intervals => _intervals.AsReadOnly();

		public bool IsExists(TimeInterval newInterval)
		{
			return _intervals.Any(i => newInterval.StartTime >= i.StartTime && newInterval.EndTime <= i.EndTime);
		}

		public IEnumerable<TimeInterval> Merge(TimeInterval newInterval)
		{
			// A zero-length interval, or one lying inside a single stored interval, adds nothing
			// and returns an empty sequence. The first interval is stored without widening.
			if (newInterval.Duration == TimeSpan.Zero)
			{
				return Enumerable.Empty<TimeInterval>();
			}

			if (IsExists(newInterval))
			{
				return Enumerable.Empty<TimeInterval>();
			}

			if (_intervals.Count == 0)
			{
				_intervals.Add(newInterval);
				return new[] { newInterval };
			}

			var newStartUpdated = newInterval.StartTime.Add(-_increaseInterval);
			var newEndUpdated = newInterval.EndTime.Add(_increaseInterval);

			var intervals = new List<TimeInterval>();
			var found = false;
			DateTime? unionIntervalStart = null;
			var result = new List<TimeInterval>(_intervals.Count + 1);
			// Example with no widening: stored [10,12] and [13,15], new [11,14]. At [10,12] the
			// start snaps to 10, and since [13,15] meets [12,14] the union start is kept. At
			// [13,15] the gap [12,13] is returned, and [10,15] is stored.
			for (var i = 0; i < _intervals.Count; i++)
			{
				var interval = _intervals[i];

				if (!interval.IsTimeIntersects(newStartUpdated, newEndUpdated))
				{
					result.Add(interval);
					continue;
				}

				found = true;

				if (newStartUpdated < interval.StartTime)
				{
					intervals.Add(new TimeInterval(newStartUpdated, interval.StartTime));
				}
				else
				{
					newStartUpdated = interval.StartTime;
				}

				var start = unionIntervalStart ?? newStartUpdated;

				// The new end lies inside this interval, so the union ends here and the chain is
				// closed.
				if (newEndUpdated <= interval.EndTime)
				{
					result.Add(new TimeInterval(start, interval.EndTime));
					unionIntervalStart = null;
				}
				else
				{
					if (i < _intervals.Count - 1)
					{
						if (_intervals[i + 1].IsTimeIntersects(interval.EndTime, newEndUpdated))
						{
							unionIntervalStart ??= newStartUpdated;
							newStartUpdated = interval.EndTime;
							continue;
						}
					}

					// Nothing further overlaps, so the tail past this interval is new and the
					// union extends to the widened end.
					intervals.Add(new TimeInterval(interval.EndTime, newEndUpdated));

					result.Add(new TimeInterval(start, newEndUpdated));
					unionIntervalStart = null;
				}
			}

			if (found)
			{
				_intervals.Clear();
				_intervals.AddRange(result);

				return intervals;
			}

			// With no overlap, the widened interval is stored whole, placed before the first
			// interval that starts later, which keeps the list ordered by start.
			newInterval = new TimeInterval(newStartUpdated, newEndUpdated);

			var index = _intervals.FindIndex(i => i.StartTime > newStartUpdated);
			if (index != -1)
			{
				_intervals.Insert(index, newInterval);
			}
			else
			{
				_intervals.Add(newInterval);
			}

			return new[] { newInterval };
		}
	}
}
