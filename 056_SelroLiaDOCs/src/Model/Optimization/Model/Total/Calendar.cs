/*
 * Models a work calendar as a set of delegates that return working intervals for a time window,
 * and builds new calendars from existing ones by renaming, intersecting, uniting, caching, mapping
 * or shifting them. Each derived calendar captures its sources in closures, so a query walks down
 * the chain of source calendars to the ones made by the public constructor. Checking for work and
 * searching for the nearest work interval fall back to defaults built on GetWorkingTimes unless a
 * delegate is supplied. Each calendar also records its operation and parent calendars in a tree
 * node, which GetDebug renders as text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.TextTables;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace SelroLia.DOCs.Model.Optimization.Model.Total
{
	[SuppressMessage("ReSharper", "SpecifyACultureInStringConversionExplicitly", Justification = "Отладочные сообщения")]
	public sealed class Calendar
	{
		#region CalendarTreeNode

		/// <summary>
		/// Records how a calendar was built: the operation, its parent calendars, and either a
		/// shift offset or a name. It is used only by GetDebug.
		/// </summary>
		private class CalendarTreeNode
		{
			public readonly Calendar[] Parents;
			public readonly OperationType Operation;
			public readonly string OperationName;
			public readonly TimeSpan Shift;

			public CalendarTreeNode(OperationType operation, TimeSpan shift, params Calendar[] parents)
				: this(operation, parents)
			{
				Shift = shift;
			}

			public CalendarTreeNode(OperationType operation, string operationName, params Calendar[] parents)
				: this(operation, parents)
			{
				OperationName = operationName;
			}

			public CalendarTreeNode(OperationType operation, params Calendar[] parents)
			{
				Parents = parents;
				Operation = operation;
			}

			public enum OperationType
			{
				Create,
				ChangeName,
				Intersect,
				Cache,
				Map,
				Shift,
				Union
			}
		}

		#endregion

		/// <summary>
		/// With Before and After the search returns the nearest work interval, including one that
		/// contains the point. With Next and Previous an interval containing the point is skipped.
		/// </summary>
		public enum SearchDirection
		{
			Before,
			After,
			Next,
			Previous
		}

		#region CachedWorkTimes

		/// <summary>
		/// Memoises a source calendar's working times. _cachedRanges holds the windows already
		/// fetched, and _cache holds the intervals fetched for them.
		/// </summary>
		private class CachedWorkTimes
		{
			private readonly Calendar _source;
			private readonly DateTimeIntervalSet _cache = new DateTimeIntervalSet();
			private readonly DateTimeIntervalCSet _cachedRanges = new DateTimeIntervalCSet();

			public CachedWorkTimes(Calendar source)
			{
				_source = source;
			}

			/// <summary>
			/// The cached answer is used only when one fetched window covers the whole interval.
			/// Otherwise fetching the interval also caches it.
			/// </summary>
			public bool HaveWorkTimes(DateTimeInterval interval)
			{
				if (_cachedRanges.GetIntervals(interval.Start, interval.End).SingleOrDefault(x => x.Contains(interval.Start, false) && x.Contains(interval.End, false)) != null)
					return _cache.HaveNonZeroIntersection(interval);

				return GetItemsFromCache(interval.Start, interval.End, true).Any(x => x.Length > TimeSpan.Zero);
			}

			/// <summary>
			/// With strongLimits only the first and last items are clipped to the request, since
			/// the items between them already lie inside it. For example, cached 8–12, 13–17 and
			/// 18–22 requested for 10–20 give 10–12, 13–17 and 18–20.
			/// </summary>
			public IList<DateTimeInterval> GetItemsFromCache(DateTime start, DateTime end, bool strongLimits)
			{
				var interval = new DateTimeInterval(start, end, true, true);

				var cache = GetItemsFromCacheBase(interval);

				if (!strongLimits)
					return cache;

				const int nonTrackedCount = 1;
				if (cache.Count <= nonTrackedCount * 2)
					return cache.Intersection(interval).ToList();

				var result = new List<DateTimeInterval>(cache.Count);
				int end_by = cache.Count - 1 - nonTrackedCount;
				for (int i = 0; i < cache.Count; i++)
				{
					if (i < nonTrackedCount || i > end_by)
					{
						var intersection = cache[i].Intersection(interval);
						if (intersection.HasValue)
							result.Add(intersection.Value);
					}
					else
					{
						result.Add(cache[i]);
					}
				}
				return result;
			}

			/// <summary>
			/// On a miss the source is queried without strong limits, so the stored intervals are
			/// whole and the same items can be clipped later for other requests. The requested
			/// window is then marked as covered.
			/// </summary>
			private IList<DateTimeInterval> GetItemsFromCacheBase(DateTimeInterval interval)
			{
				if (_cachedRanges.GetIntervals(interval.Start, interval.End).SingleOrDefault(x => x.Contains(interval.Start, false) && x.Contains(interval.End, false)) != null)
				{
					return _cache.GetIntervals(interval.Start, interval.End);
				}
				
				var items = _source.GetWorkingTimes(interval.Start, interval.End, false).ToArray();
				_cache.AddRange(items);
				_cachedRanges.Add((DateTimeIntervalC)interval);
				return items;
			}
		}

		#endregion

		private readonly CalendarTreeNode _treeNode;
		public readonly Guid Guid;
		public readonly string Name;
		private readonly Func<DateTime, DateTime, bool, IList<DateTimeInterval>> _workTimesGetter;
		private readonly Func<DateTimeInterval, bool> _haveWorkTimes;
		private readonly Func<DateTime, TimeSpan, SearchDirection, bool, DateTimeIntervalC> _findWorkInterval;

		public Calendar(
			Guid guid,
			string name,
			Func<DateTime, DateTime, bool, IList<DateTimeInterval>> workTimesGetter,
			Func<DateTimeInterval, bool> haveWorkTimes = null,
			Func<DateTime, TimeSpan, SearchDirection, bool, DateTimeIntervalC> findWorkInterval = null)
			: this(new CalendarTreeNode(CalendarTreeNode.OperationType.Create), guid, name, workTimesGetter, haveWorkTimes, findWorkInterval)
		{
		}

		private Calendar(
			CalendarTreeNode treeNode,
			Guid guid,
			string name,
			Func<DateTime, DateTime, bool, IList<DateTimeInterval>> workTimesGetter,
			Func<DateTimeInterval, bool> haveWorkTimes = null,
			Func<DateTime, TimeSpan, SearchDirection, bool, DateTimeIntervalC> findWorkInterval = null)
		{
			_treeNode = treeNode;
			Guid = guid;
			Name = name;
			_workTimesGetter = workTimesGetter;
			// The defaults work through this calendar's own GetWorkingTimes, so they reflect any
			// composition or caching.
			_findWorkInterval = findWorkInterval ?? FindWorkIntervalDefault;
			_haveWorkTimes = haveWorkTimes ?? HaveWorkTimesDefault;
		}

		public string DebugView => GetDebug();

		public IList<DateTimeInterval> GetWorkingTimes(DateTime start, DateTime end, bool strongLimits = true)
		{
			ValidatePoint(start);
			ValidatePoint(end);

			return _workTimesGetter(start, end, strongLimits);
		}

		public bool HaveWorkingTimes(DateTimeInterval interval)
		{
			ValidatePoint(interval.Start);
			ValidatePoint(interval.End);

			return _haveWorkTimes(interval);
		}

		public DateTimeIntervalC FindWorkInterval(DateTime point, TimeSpan maxDelta, SearchDirection direction, bool strongLimits)
		{
			ValidatePoint(point);
			// maxDelta of zero is allowed. TimeSpan.MaxValue means the search has no limit.
			if (maxDelta < TimeSpan.Zero)
				throw new ArgumentException(nameof(maxDelta));

			return _findWorkInterval(point, maxDelta, direction, strongLimits);
		}

		private bool HaveWorkTimesDefault(DateTimeInterval x)
		{
			return GetWorkingTimes(x.Start, x.End, true).Any(y => y.Length > TimeSpan.Zero);
		}

		/// <summary>
		/// The search returns whole intervals. With strongLimits the result is clipped to the
		/// searched span, point − maxDelta..point or point..point + maxDelta, and the DateTime
		/// bounds are used when maxDelta is unbounded.
		/// </summary>
		private DateTimeIntervalC FindWorkIntervalDefault(DateTime point, TimeSpan maxDelta, SearchDirection direction, bool strongLimits)
		{
			var find = FindWorkIntervalDefaultImpl(point, maxDelta, direction);
			if (find != null && strongLimits)
			{
				DateTimeInterval limits;
				switch (direction)
				{
					case SearchDirection.Before:
					case SearchDirection.Previous:
						limits = new DateTimeInterval(maxDelta == TimeSpan.MaxValue ? DateTime.MinValue : point - maxDelta, point, true, true);
						break;
					case SearchDirection.After:
					case SearchDirection.Next:
						limits = new DateTimeInterval(point, maxDelta == TimeSpan.MaxValue ? DateTime.MaxValue : point + maxDelta, true, true);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
				}
				find = (DateTimeIntervalC)find.Intersection(limits);
			}

			return find;
		}

		/// <summary>
		/// Searches windows that double in size. The first window is the point itself. Later
		/// windows have lengths of 1, 2, 4… days and each adjoins the previous one, so the search
		/// covers point − 1d, then −3d..−1d, then −7d..−3d. Source queries run without strong
		/// limits, so a result can reach past its window.
		/// </summary>
		private DateTimeIntervalC FindWorkIntervalDefaultImpl(DateTime point, TimeSpan maxDelta, SearchDirection direction)
		{
			TimeSpan searchDelta = TimeSpan.FromDays(1);
			bool limitedByMaxDelta = false;
			IList<DateTimeInterval> times;

			switch (direction)
			{
				case SearchDirection.Before:
					DateTime prev = point;
					DateTime start = prev;
					for (times = GetWorkingTimes(start, prev, false); times.Count == 0; times = GetWorkingTimes(start, prev, false))
					{
						if (limitedByMaxDelta || start == DateTime.MinValue.AddTicks(1))
							return null;

						prev = start;
						if (start - DateTime.MinValue > searchDelta)
							start -= searchDelta;
						else
							start = DateTime.MinValue.AddTicks(1);

						// Once the window would pass maxDelta it is clamped to point − maxDelta
						// and gets one last query. For example, with maxDelta of 2 days the second
						// step searches p − 2d..p − 1d, and if that is empty the search returns
						// null.
						if (point - start > maxDelta)
						{
							limitedByMaxDelta = true;
							start = point - maxDelta;
						}

						searchDelta = TimeSpan.FromTicks(2 * searchDelta.Ticks);
					}

					// This is the latest interval in the window, which is the one closest to the
					// point.
					return (DateTimeIntervalC)times.Last();
				case SearchDirection.After:
					DateTime end = point;
					DateTime next = end;
					for (times = GetWorkingTimes(next, end, false); times.Count == 0; times = GetWorkingTimes(next, end, false))
					{
						if (limitedByMaxDelta || end == DateTime.MaxValue.AddTicks(-1))
							return null;

						next = end;
						if (DateTime.MaxValue - end > searchDelta)
							end += searchDelta;
						else
							end = DateTime.MaxValue.AddTicks(-1);

						if (end - point > maxDelta)
						{
							limitedByMaxDelta = true;
							end = point + maxDelta;
						}

						searchDelta = TimeSpan.FromTicks(2 * searchDelta.Ticks);
					}

					// This is the earliest interval in the window, which is the one closest to the
					// point.
					return (DateTimeIntervalC)times.First();
				case SearchDirection.Next:
					var find1 = FindWorkIntervalDefaultImpl(point, maxDelta, SearchDirection.After);
					if (find1 == null)
						return null;

					// The interval containing the point is skipped by searching again from one
					// tick after its end, with the remaining budget. For example, point 10:00,
					// maxDelta 5h and interval 9–12 give a new search from 12:00 plus one tick
					// over about 3h.
					if (!find1.Contains(point, true))
						return find1;

					var start1 = find1.End.AddTicks(1);
					var delta = maxDelta == TimeSpan.MaxValue ? maxDelta : point + maxDelta - start1;
					if (delta <= TimeSpan.Zero)
						return null;

					return FindWorkIntervalDefaultImpl(start1, delta, SearchDirection.After);

				case SearchDirection.Previous:
					var find2 = FindWorkIntervalDefaultImpl(point, maxDelta, SearchDirection.Before);
					if (find2 == null)
						return null;

					// This mirrors Next: the search restarts one tick before the start of the
					// interval that contains the point.
					if (!find2.Contains(point, true))
						return find2;

					var end2 = find2.Start.AddTicks(-1);
					delta = maxDelta == TimeSpan.MaxValue ? maxDelta : end2 - (point - maxDelta);
					if (delta <= TimeSpan.Zero)
						return null;

					return FindWorkIntervalDefaultImpl(end2, delta, SearchDirection.Before);

				default:
					throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
			}
		}

		private void ValidatePoint(DateTime point)
		{
			// Infinite sentinel points are rejected here, because the search arithmetic would
			// overflow on them.
			if (point == DateTimeInterval.PositiveInfinite || point == DateTimeInterval.NegativeInfinite)
				throw new Exception();
		}

		/// <summary>
		/// Every request returns itself as one closed interval, and any interval counts as working.
		/// </summary>
		public static readonly Calendar AlwaysWork = new Calendar(
			Guid.NewGuid(),
			"AlwaysWork",
			(x, y, _) => new List<DateTimeInterval> { new DateTimeInterval(x, y, true, true) },
			_ => true);

		/// <summary>
		/// The renamed calendar keeps the Guid and forwards every call through this calendar's
		/// public methods, so this calendar's custom search and checks still apply.
		/// </summary>
		public Calendar ChangeName(string newName)
		{
			return new Calendar(
				new CalendarTreeNode(CalendarTreeNode.OperationType.ChangeName, newName, this),
				Guid,
				newName,
				GetWorkingTimes,
				HaveWorkingTimes,
				FindWorkInterval);
		}

		public static Calendar Intersect(string name, params Calendar[] calendars)
		{
			// Duplicates are detected by Guid, so a renamed or cached copy of a calendar counts as
			// the same calendar. A single remaining calendar is returned as is, and the given name
			// is dropped.
			calendars = calendars.Distinct(x => x.Guid).ToArray();

			if (calendars.Length == 1)
				return calendars[0];

			// The tree node takes the name before a null name is replaced with an empty string.
			var treeNode = new CalendarTreeNode(CalendarTreeNode.OperationType.Intersect, name, calendars);

			if (name == null)
				name = string.Empty;
			return new Calendar(
				treeNode,
				Guid.NewGuid(),
				name,
				(start, end, sl) => // Workaround, иначе строки не видно в отладчике:
				{
					var ranges = new List<IList<DateTimeInterval>>();
					foreach (Calendar t in calendars)
						ranges.Add(t.GetWorkingTimes(start, end, sl));
					// The filter keeps intervals of positive length and points that include an
					// endpoint, and drops empty open intersections.
					return ranges
						.Intersection(true)
						.Where(x => x.Length > TimeSpan.Zero || x.IncludeStart || x.IncludeEnd)
						.ToList();
				});
		}

		public static Calendar Union(string name, params Calendar[] calendars)
		{
			calendars = calendars.Distinct(x => x.Guid).ToArray();

			if (calendars.Length == 1)
				return calendars[0];

			var treeNode = new CalendarTreeNode(CalendarTreeNode.OperationType.Union, name, calendars);

			if (name == null)
				name = string.Empty;

			return new Calendar(
				treeNode,
				Guid.NewGuid(),
				name,
				(start, end, sl) => // Workaround, иначе строки не видно в отладчике:
				{
					var ranges = new List<IList<DateTimeInterval>>();
					foreach (Calendar t in calendars)
						ranges.Add(t.GetWorkingTimes(start, end, sl));
					return ranges
						.Union(false, true)
						.ToList();
				});
		}

		/// <summary>
		/// Each call makes a separate cache. The returned calendar keeps this calendar's Guid and
		/// Name, so Intersect and Union treat the two as duplicates.
		/// </summary>
		public Calendar Cache()
		{
			var cachedData = new CachedWorkTimes(this);
			var treeNode = new CalendarTreeNode(CalendarTreeNode.OperationType.Cache, this);
			return new Calendar(
				treeNode,
				Guid,
				Name,
				cachedData.GetItemsFromCache,
				cachedData.HaveWorkTimes);
		}

		/// <summary>
		/// reverseMapper turns the requested window into source time, and mapper turns each source
		/// interval back. The name goes only into the debug tree, and the calendar's own Name is
		/// empty.
		/// </summary>
		public Calendar Map([NotNull] string name,
							[NotNull] Func<DateTimeIntervalC, DateTimeIntervalC> mapper,
							[NotNull] Func<DateTimeIntervalC, DateTimeIntervalC> reverseMapper)
		{
			var treeNode = new CalendarTreeNode(CalendarTreeNode.OperationType.Map, name, this);
			return new Calendar(
				treeNode,
				System.Guid.NewGuid(),
				string.Empty,
				(s, e, sl) => // Workaround, иначе строки не видно в отладчике:
				{
					var requestIntervalSource = new DateTimeIntervalC(s, e, false, false);
					var requestInterval = reverseMapper(requestIntervalSource);
					// A request that has no source-time equivalent yields no working time.
					if (requestInterval == null)
						return new List<DateTimeInterval>();
					// Mapped intervals that fall outside the open request window, or that map to
					// null, are dropped. The rest are merged.
					return GetWorkingTimes(requestInterval.Start, requestInterval.End, sl)
						.Select(x => (DateTimeIntervalC)x)
						.Select(mapper)
						.SkipNulls()
						.Where(x => x.IsIntersected(requestIntervalSource))
						.Union(false, false)
						.ToList();
				});
		}

		/// <summary>
		/// For example, with an offset of +1h a request for 10–12 queries the source at 9–11, and a
		/// source interval of 9:30–10:30 comes back as 10:30–11:30.
		/// </summary>
		public Calendar Shift([NotNull] TimeSpan offset)
		{
			if (offset == TimeSpan.Zero)
				return this;

			var treeNode = new CalendarTreeNode(CalendarTreeNode.OperationType.Shift, offset, this);
			return new Calendar(
				treeNode,
				Guid.NewGuid(),
				string.Empty,
				(start, end, sl) => // Workaround, иначе строки не видно в отладчике:
					GetWorkingTimes(start - offset, end - offset, sl).Select(x => x.Shift(offset)).ToList());
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Renders the build tree from this calendar down through Parents, labelling each node by
		/// its operation.
		/// </summary>
		public string GetDebug()
		{
			return TreeToTextConversionHelper<Calendar>.TreeToText(
				this,
				x => x._treeNode.Parents,
				x =>
				{
					switch (x._treeNode.Operation)
					{
						case CalendarTreeNode.OperationType.Create:
							return x.Name;
						case CalendarTreeNode.OperationType.ChangeName:
							return "Rename " + x._treeNode.Parents[0].Name + " -> " + x.Name;
						case CalendarTreeNode.OperationType.Intersect:
							return "Intersection " + x._treeNode.OperationName;
						case CalendarTreeNode.OperationType.Cache:
							return "Cache";
						case CalendarTreeNode.OperationType.Map:
							return "Map " + x._treeNode.OperationName;
						case CalendarTreeNode.OperationType.Shift:
							return $"Shift {x._treeNode.Shift}";
						case CalendarTreeNode.OperationType.Union:
							return "Union " + x._treeNode.OperationName;
						default:
							throw new ArgumentOutOfRangeException();
					}
				},
				true);
		}
	}
}
