/*
 * Computes work-time durations for time ranges by combining this manager's own work times, inside
 * the local applicability ranges, with a base manager's durations outside them. Results are
 * memoized twice: once per exact start/end pair, and once as a map of interval pieces with known
 * durations. When a request is only partly covered by cached pieces, only the uncovered parts are
 * computed. Cached pieces that cross the request boundary are split, and one part's value is
 * derived by subtraction, until the request is fully covered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    public class XWorkTimeManager : WorkTimeManager
    {
        /// <summary>
        /// Makes cache keys equal when their start and end times match, and hashes them by XOR of
        /// both hashes.
        /// </summary>
        internal class TimeIntervalComparer : IEqualityComparer<TimeInterval>
        {
            #region IEqualityComparer<TimeInterval> members

            public bool Equals(TimeInterval x, TimeInterval y) => x.StartTime == y.StartTime && x.EndTime == y.EndTime;
            public int GetHashCode(TimeInterval obj) => obj.StartTime.GetHashCode() ^ obj.EndTime.GetHashCode();

            #endregion
        }

        private readonly WorkTimeManager _baseManager;
        private readonly DateTimeInterval[] _localApplicability;
        /// <summary>
        /// Memo of final results, keyed by the exact requested start and end.
        /// </summary>
        private readonly ConcurrentDictionary<TimeInterval, TimeSpan> _valuesCache = new ConcurrentDictionary<TimeInterval, TimeSpan>(new TimeIntervalComparer());
        /// <summary>
        /// Pieces of the timeline with known durations, which later requests reuse; it is read and
        /// changed only under _locker.
        /// </summary>
        private readonly DateTimeIntervalMap<DateTimeIntervalMit<TimeSpan>> _cache = new DateTimeIntervalMap<DateTimeIntervalMit<TimeSpan>>();
        private readonly object _locker = new object();
        private bool _isEmpty;

        public XWorkTimeManager(Func<IEnumerable<IWorkTimeObject>> workTimesReceiver, Action refreshWorkTimes = null, WorkTimeManager baseManager = null, DateTimeInterval[] localApplicability = null) : base(workTimesReceiver, refreshWorkTimes)
        {
            _baseManager = baseManager;
            // Without a base manager or explicit ranges, the whole timeline counts as local, so
            // the base manager is never asked for a duration.
            _localApplicability = _baseManager == null || localApplicability == null ? new[] { DateTimeInterval.Infinite } : localApplicability;
            // Captured once here; later changes to the base value are not reflected.
            _isEmpty = base.IsEmpty;
        }

        public WorkTimeManager BaseManager => _baseManager;
        public DateTimeInterval[] LocalApplicability => _localApplicability;
        public override Boolean IsEmpty => _isEmpty;

        /// <summary>
        /// Repeated requests for the same range return the memoized value; under contention the
        /// factory may run more than once before one value is stored.
        /// </summary>
        public override TimeSpan CalcTaskDuration(DateTime startTime, DateTime endTime) => _valuesCache.GetOrAdd(new TimeInterval(startTime, endTime), key => GetTaskDuration(key.StartTime, key.EndTime));

        private TimeSpan GetTaskDuration(DateTime startTime, DateTime endTime)
        {
            var request = new DateTimeInterval(startTime, endTime, true, true);

            // True when a cached piece strictly contains the request start or end, that is, it
            // straddles a boundary of the request instead of merely touching it.
            bool Intersected(DateTimeInterval interval) =>
                interval.Start != startTime && interval.End != startTime && interval.Contains(startTime, false) ||
                interval.Start != endTime && interval.End != endTime && interval.Contains(endTime, false);

            // Cached pieces that overlap the request with positive length, ordered by start.
            DateTimeIntervalMit<TimeSpan>[] GetCachedData() =>
                _cache.Get(startTime, endTime).Where(x => x.Intersection(request)?.Length > TimeSpan.Zero).OrderBy(x => x.Interval.Start).ToArray();

            while (true)
            {
                DateTimeInterval[] cachedFree;
                lock (_locker)
                {
                    var cachedData = GetCachedData();
                    // Pieces lying wholly inside the request can be summed directly.
                    var cachedIntersections = cachedData.Where(x => !Intersected(x.Interval)).ToArray();
                    cachedFree = request.Except(cachedIntersections.Select(x => x.Interval)).Where(x => x.Length != TimeSpan.Zero).OrderBy(x => x.Interval.Start).ToArray();
                    // Fully covered, so the result is the sum of the inner pieces.
                    if (cachedFree.Length == 0) return cachedIntersections.Select(x => x.Value).Aggregate(TimeSpan.Zero, (x, y) => x + y);
                    // Straddling pieces are split against the uncovered parts so their inner and
                    // outer portions can be separated.
                    var nearest = cachedData.Where(x => Intersected(x.Interval)).ToArray();
                    if (nearest.Length > 0)
                    {
                        cachedFree = SplitIntervals(cachedFree, nearest.OfType<IDateTimeIntervalContainer>()).Where(x => x.Length != TimeSpan.Zero).ToArray();
                        foreach (var interEx in nearest)
                        {
                            var intera = cachedFree.Single(x => x.Intersection(interEx.Interval).HasValue);
                            var excluded = interEx.Interval.Except(intera).Where(x => x.Length != TimeSpan.Zero).ToArray();
                            if (excluded.Length == 1)
                            {
                                // Computes the shorter side. For example, for a cached piece 08–16
                                // worth 8h and a request starting at 10, the outer part 08–10 (2h)
                                // is computed in place of 10–16. The cache then derives 10–16 as
                                // 8h−2h.
                                if (excluded[0].Length <= intera.Length)
                                {
                                    cachedFree = cachedFree.Except(intera).Concat(excluded).OrderBy(x => x.Start).ToArray();
                                }
                            }
                            else if (excluded.Length == 2)
                            {
                                // For a piece straddling both ends, the two shortest of the three
                                // parts are computed, and the third is left to subtraction.
                                var combinations = excluded.Concat(intera).OrderBy(x => x.Length).Take(2).ToArray();
                                cachedFree = cachedFree.Except(intera).Concat(combinations).OrderBy(x => x.Start).ToArray();
                            }
                        }
                    }
                }
                // Durations are computed outside the lock, so the cache may change meanwhile; the
                // second locked block reconciles against its current state.
                var newData = cachedFree.Select(x => new DateTimeIntervalMit<TimeSpan>(x, CalcTaskDurationCore(x))).ToArray();

                lock (_locker)
                {
                    var rLClearing = GetCachedData().Select(x => (x, overlapping: newData.Where(y => y.Interval.Intersection(x.Interval)?.Length > TimeSpan.Zero).ToArray())).Where(x => x.overlapping.Length != 0).ToArray();
                    // New pieces that overlap no cached piece are added as they are.
                    newData.Except(rLClearing.SelectMany(x => x.overlapping)).ForEach(_cache.Add);
                    // When one new piece overlaps several cached pieces, the loop starts again
                    // instead of splitting them here.
                    if (rLClearing.SelectMany(x => x.overlapping).Duplicates(x => x).Any())
                        continue;

                    foreach (var item in rLClearing)
                    {
                        var outFromDataRemoving = item.Item1;
                        var overlapping = item.overlapping;
                        // Replaces a cached piece by its part outside the new results; that part's
                        // duration is the old value minus the durations of the overlapping parts,
                        // e.g. 8h minus 3h gives 5h.
                        var intervals = outFromDataRemoving.Interval.Except(overlapping.Select(x => x.Interval)).ToArray();
                        _cache.Remove(outFromDataRemoving);
                        // Only a single remaining part keeps a derived value; otherwise the old
                        // piece is just dropped and replaced by the new ones.
                        if (intervals.Length == 1)
                        {
                            var rem = overlapping.Aggregate(TimeSpan.Zero, (x, y) => x + CalcTaskDurationCore(y.Interval.Intersection(outFromDataRemoving.Interval).Value));
                            var repToMap = new DateTimeIntervalMit<TimeSpan>(intervals[0], outFromDataRemoving.Value - rem);
                            _cache.Add(repToMap);
                        }

                        // Once all updates are made, the next loop pass finds the new and derived
                        // pieces and either returns or computes what is still missing.
                        overlapping.ForEach(_cache.Add);
                    }
                }
            }
        }

        /// <summary>
        /// Both sequences are walked once, in start order, and the border enumerator is never
        /// rewound. Each source interval is yielded whole unless the current border overlaps it. In
        /// that case it yields the parts outside the border and the overlap itself, ordered by
        /// start.
        /// </summary>
        private IEnumerable<DateTimeInterval> SplitIntervals(IEnumerable<DateTimeInterval> source, IEnumerable<IDateTimeIntervalContainer> borders)
        {
            var temp_enum = borders.GetEnumerator();
            var borders_valid = temp_enum.MoveNext();
            foreach (var interval in source)
            {
                if (!borders_valid)
                {
                    yield return interval;
                    continue;
                }
                if (temp_enum.Current == null || interval.End <= temp_enum.Current.Interval.Start) // not overlapped by current border
                {
                    yield return interval;
                    continue;
                }

                // Skips borders ending before this interval begins.
                while (borders_valid && temp_enum.Current != null && (temp_enum.Current.Interval.End < interval.Start)) // current border before interval 
                {
                    borders_valid = temp_enum.MoveNext();
                }

                if (!borders_valid || temp_enum.Current == null)
                {
                    yield return interval;
                    continue;
                }
                else
                {
                    var intersection = interval.Intersection(temp_enum.Current);
                    if (!intersection.HasValue)
                    {
                        yield return interval;
                    }
                    else
                    {
                        var reminders = interval.Except(intersection.Value).Concat(intersection.Value);
                        foreach (var item in reminders.OrderBy(x => x.Start))
                        {
                            yield return item;
                        }
                    }
                }
            }
        }

        private TimeSpan CalcTaskDurationCore(DateTimeInterval requestInterval)
        {
            // Parts of the request inside the local applicability ranges use this manager's own
            // work times through the base class.
            var basicRegion = requestInterval.AsEnumerable().Intersection(_localApplicability, false, false).ToArray();
            // Parts outside the local ranges are delegated to the base manager.
            var remRegion = requestInterval.Except(_localApplicability).ToArray();
            var values = basicRegion.Select(x => base.CalcTaskDuration(x.Start, x.End)).ToArray();
            var valuesExt = remRegion.Select(x => _baseManager.CalcTaskDuration(x.Start, x.End)).ToArray();
            // The total is the sum over both regions.
            return values.Concat(valuesExt).Aggregate((x, y) => x + y);
        }
    }
}
