/*
 * Finds the date at which a given amount of work starts or ends on a resource's working calendar.
 * For a group resource, the working time is first built from a hierarchy of weighted links. Leaf
 * entries that carry a work-time manager are rewritten so each distinct manager becomes its own
 * leaf node. The hierarchy is then topologically sorted and flattened into per-manager intervals
 * whose weights are multiplied along each link. WorkTimeSourceInfo combines those intervals with
 * the managers' calendars and supplies weighted working intervals to TimeFillCalculator. If that
 * calculation returns null, the input time is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Optimization;
using SelroLia.DOCs.Model.Optimization.Common;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	public static class DateByResourceCalculator
	{
		public static DateTime CalcGroupResourceDateTime(
			List<ResourceHierarchyLinksInfo> resourceHierarchyLinksInfo,
			Guid groupGuid,
			DateTime time,
			TimeSpan timeUsage,
			bool calcEnd,
			TimeFillStatisticStorage fillStatistic)
		{
			// Manager leaves must be turned into separate nodes before flattening, because
			// FlattenResourceHierarchy reads WorkTimeManager only on entries without children.
			var processed = ProcessWmManagerDependency(resourceHierarchyLinksInfo);
			var worktime = new WorkTimeSourceInfo(FlattenResourceHierarchy(processed, groupGuid));
			return CalcResourceDateTime(time, worktime.Total, timeUsage, calcEnd, fillStatistic, worktime.Get);
		}

		public static DateTime CalcResourceDateTime(
			DateTime time,
			Calendar calendar,
			TimeSpan timeUsage,
			bool calcEnd,
			TimeFillStatisticStorage fillStatistic)
		{
			return CalcResourceDateTime(time, calendar, timeUsage, calcEnd, fillStatistic, null);
		}

		static DateTime CalcResourceDateTime(
			DateTime time,
			Calendar calendar,
			TimeSpan timeUsage,
			bool calcEnd,
			TimeFillStatisticStorage fillStatistic,
			Func<DateTimeInterval, IEnumerable<WeightedDateTimeInterval>> worktimeWeightGetter)
		{
			// With calcEnd set, GetEndTime is called with Past rounding; otherwise GetStartTime is
			// called with Future rounding. The public overload passes a null weight getter, so
			// only the calendar is used.
			return (calcEnd
				? TimeFillCalculator.GetEndTime(time, WorkTimeRoundMode.Past, calendar, timeUsage, fillStatistic, TimeFillOptions.Default, worktimeWeightGetter)
				: TimeFillCalculator.GetStartTime(time, WorkTimeRoundMode.Future, calendar, timeUsage, fillStatistic, TimeFillOptions.Default, worktimeWeightGetter))
				?? time;
		}

		/// <summary>
		/// Entries with children pass through unchanged, and entries with neither children nor a
		/// manager are dropped. Each manager leaf becomes a group node that links to a Guid created
		/// once per distinct manager through managersGuid.
		/// </summary>
		static List<ResourceHierarchyLinksInfo> ProcessWmManagerDependency(List<ResourceHierarchyLinksInfo> info)
		{
			var managersGuid = new Dictionary<WorkTimeManager, Guid>();
			var res = new List<ResourceHierarchyLinksInfo>();
			foreach (var x in info)
			{
				if (x.ChildrenHierarchyLinkParameters != null)
				{
					res.Add(x);
				}
				else if (x.WorkTimeManager != null)
				{
					var workGuid = managersGuid.GetOrAdd(x.WorkTimeManager, Guid.NewGuid);
					switch (x.WorkTimeManager)
					{
						case XWorkTimeManager xW when xW.BaseManager != null:
							var baseGuid = managersGuid.GetOrAdd(xW.BaseManager, Guid.NewGuid);
							// The base manager covers everything outside LocalApplicability, and
							// the manager itself covers the inside, both with weight 1. For
							// example, if LocalApplicability is the single interval [Jan 1, Feb
							// 1], the base manager gets the two infinite remainders around it.
							var @params = DateTimeInterval.Infinite.Except(xW.LocalApplicability).ToArray()
								.Select(i => new HierarchyLinkParameters(baseGuid, i.Start, i.End, 1))
								.Concat(xW.LocalApplicability.Select(i => new HierarchyLinkParameters(workGuid, i.Start, i.End, 1)));
							var rs = new ResourceHierarchyLinksInfo(x.Guid, @params.ToList());
							res.Add(rs);
							break;
						default:
							// Any other manager covers the whole DateTime range with weight 1.
							res.Add(new ResourceHierarchyLinksInfo(x.Guid, new List<HierarchyLinkParameters> {new HierarchyLinkParameters(workGuid, DateTime.MinValue, DateTime.MaxValue, 1)}));
							break;
					}
				}
			}

			// One leaf per collected manager is appended after the loop, so base managers reached
			// only through XWorkTimeManager get nodes too.
			managersGuid.Select(x => new ResourceHierarchyLinksInfo(x.Value, x.Key)).ForEach(res.Add);
			return res;
		}

		class WorkTimeSourceInfo
		{
			/// <summary>
			/// Each flattened interval is stored with its weight and with an index into _calendars.
			/// </summary>
			private readonly DateTimeIntervalMap<DateTimeIntervalMit<(double Weight, int Manager)>> _map;
			private readonly Calendar[] _calendars;

			public Calendar Total
			{
				get;
			}

			public WorkTimeSourceInfo(List<WorkTimeWeightInfo> infos)
			{
				_map = new DateTimeIntervalMap<DateTimeIntervalMit<(double, int)>>();
				{
					// Indices follow the order in which managers first appear. Sorting by index
					// below keeps _calendars[i] matched to manager i.
					var managers = infos.Select(x => x.Manager)
						.Distinct()
						.Select((x, i) => (Manager: x, Index: i))
						.ToDictionary(x => x.Manager, x => x.Index);
					_calendars = managers
						.OrderBy(x => x.Value)
						.Select(x => (Calendar: OptimizationModelConverter.ConvertCalendar(string.Empty, x.Key), x.Value))
						.Select(x => x.Calendar)
						.ToArray();
					infos.Select(x => new DateTimeIntervalMit<(double, int)>(x.Interval, (x.Weight, managers[x.Manager]))).ForEach(_map.Add);
				}

				// Total is the union of every manager's calendar and is the calendar passed to the
				// fill calculation.
				Total = Calendar.Union("Total", _calendars);
			}

			public IEnumerable<WeightedDateTimeInterval> Get(DateTimeInterval interval)
			{
				// Each stored interval that overlaps the request is clipped to it. That manager's
				// working times inside the clipped span are then taken and given the stored
				// weight.
				var dates = _map.Get(interval.Start, interval.End)
					.Select(x => (Interval: x.Interval.Intersection(interval), x.Value))
					.Where(x => x.Interval != null && x.Interval.Value.Length != TimeSpan.Zero)
					.SelectMany(x => _calendars[x.Value.Manager].GetWorkingTimes(x.Interval.Value.Start, x.Interval.Value.End, true)
						.Select(y => new WeightedDateTimeInterval(y, x.Value.Weight)));
				var res = dates.ToArray();
				if (res.Length <= 1)
					return res;
				// Overlapping pieces are merged with summed weights, and the parts that do not
				// overlap are appended. For example, [8,12] with weight 1 and [10,14] with weight
				// 0.5 give [10,12] with weight 1.5 plus the remainders, ordered by start.
				var intersec = res.GetAllIntersections()
					.Select(x => new WeightedDateTimeInterval(x.Item1, x.Item2.Sum(y => y.Weight)))
					.ToArray();
				var except = res.Except(intersec).Where(x => x.Length != TimeSpan.Zero).ToArray();
				return intersec.Concat(except)
					.OrderBy(x => x.Start);
			}
		}

		class WorkTimeWeightInfo
		{
			public readonly DateTimeInterval Interval;
			public readonly WorkTimeManager Manager;
			public readonly double Weight;

			public WorkTimeWeightInfo(DateTimeInterval interval, WorkTimeManager manager, double weight)
			{
				Interval = interval;
				Manager = manager;
				Weight = weight;
			}
		}

		static List<WorkTimeWeightInfo> FlattenResourceHierarchy(List<ResourceHierarchyLinksInfo> resourceHierarchyLinksInfo, Guid rootGuid)
		{
			var map = resourceHierarchyLinksInfo.ToDictionary(x => x.Guid);
			var links = (resourceHierarchyLinksInfo.Select(x => x.Guid), resourceHierarchyLinksInfo.Where(x => x.ChildrenHierarchyLinkParameters != null)
				.SelectMany(x => x.ChildrenHierarchyLinkParameters.Select(y => (y.Guid, x.Guid))));
			// Edges run from child to parent, so every child is processed before any group that
			// links to it. A null sort makes the method return null.
			var sort = GraphAlgorithms.TopologicalSort(links.Item1, links.Item2);
			if (sort == null)
				return null;
			var sorted = sort.Select(x => map[x])
				.ToArray();
			var res = new Dictionary<Guid, WorkTimeWeightInfo[]>();
			foreach (var x in sorted)
			{
				if (res.ContainsKey(x.Guid))
					continue;
				// A leaf contributes its manager over an infinite interval with weight 1.
				if (x.ChildrenHierarchyLinkParameters == null)
					res.Add(x.Guid, new[] {new WorkTimeWeightInfo(DateTimeInterval.Infinite, x.WorkTimeManager, 1)});
				else
				{
					IEnumerable<WorkTimeWeightInfo> GetWorkTimeWeightInfos(HierarchyLinkParameters link)
					{
						// The child's entry is already in res because of the sort order. Each
						// child interval is clipped to the link's interval, and its weight is
						// multiplied by Incoming, so weight 1 through Incoming 0.5 gives 0.5.
						var ch = res[link.Guid];
						foreach (var c in ch)
						{
							var interval = link.Interval.Intersection(c.Interval);
							if (interval == null || interval.Value.Length == TimeSpan.Zero)
								continue;
							yield return new WorkTimeWeightInfo(interval.Value, c.Manager, c.Weight * link.Incoming);
						}
					}

					static IEnumerable<WorkTimeWeightInfo> ProcessIntervals(WorkTimeWeightInfo[] infos)
					{
						// Overlaps within one manager are summed and given closed bounds, and the
						// non-overlapping rest keeps its own weight.
						if (infos.Length == 1)
						{
							yield return infos[0];
						}
						else
						{
							var weighted = infos.Select(x => new WeightedDateTimeInterval(x.Interval, x.Weight))
								.ToArray();
							var intersections = weighted.GetAllIntersections()
								.Where(x => x.Item1.Length != TimeSpan.Zero)
								.ToArray();
							var intersectionIntervals = intersections.Select(x => x.Item1)
								.ToList();
							foreach (var i in intersections)
							{
								yield return new WorkTimeWeightInfo(new DateTimeInterval(i.Item1.Start, i.Item1.End, true, true), infos[0].Manager, i.Item2.Sum(x => x.Weight));
							}

							foreach (var i in weighted.SelectMany(x => x.Except(intersectionIntervals)))
							{
								yield return new WorkTimeWeightInfo(new DateTimeInterval(i.Start, i.End, true, true), infos[0].Manager, i.Weight);
							}
						}
					}

					// Grouping by manager means weights are summed only for intervals that share a
					// calendar. Empty intervals are then discarded.
					var children = x.ChildrenHierarchyLinkParameters.SelectMany(GetWorkTimeWeightInfos)
						.GroupBy(x => x.Manager)
						.Select(x => x.ToArray())
						.ToArray()
						.SelectMany(ProcessIntervals)
						.Where(x => x.Interval.Length != TimeSpan.Zero)
						.ToArray();
					res.Add(x.Guid, children);
				}
			}

			// rootGuid must be one of the node Guids, or the dictionary lookup fails.
			return res[rootGuid].OrderBy(x => x.Interval.Start).ToList();
		}

		/// <summary>
		/// A node is either a leaf holding a manager or a group holding child links. Each
		/// constructor sets exactly one of the two and leaves the other null.
		/// </summary>
		public class ResourceHierarchyLinksInfo
		{
			public ResourceHierarchyLinksInfo(Guid guid, WorkTimeManager workTimeManager)
			{
				Guid = guid;
				ChildrenHierarchyLinkParameters = null;
				WorkTimeManager = workTimeManager;
			}

			public ResourceHierarchyLinksInfo(Guid guid, List<HierarchyLinkParameters> hierarchyLinkParameters)
			{
				Guid = guid;
				ChildrenHierarchyLinkParameters = hierarchyLinkParameters;
				WorkTimeManager = null;
			}

			public Guid Guid { get; }

			public WorkTimeManager WorkTimeManager { get; }

			public List<HierarchyLinkParameters> ChildrenHierarchyLinkParameters { get; }
		}

		/// <summary>
		/// A weighted link to a child node over a closed interval. Incoming multiplies the child's
		/// weights.
		/// </summary>
		public class HierarchyLinkParameters
		{
			public HierarchyLinkParameters(Guid guid, DateTime start, DateTime end, double incoming)
			{
				Guid = guid;
				Interval = new DateTimeInterval(start, end, true, true);
				Incoming = incoming;
			}

			public DateTimeInterval Interval { get; }

			public Guid Guid { get; }

			public double Incoming { get; }
		}
	}
}
