/*
 * Answers working-calendar questions for task planning: which parts of a date range are working
 * time, how much working time lies between dates, and where a task of a given length starts or
 * ends. The work-time objects come from a delegate that is invoked again on each query. Most
 * methods rest on the single-day GetWorkingIntervals lookup and walk the calendar one day at a
 * time. The change-collection overloads let per-day overrides replace the regular schedule.
 * Holiday and unworking gaps are kept in growing range caches, and sorted per-date interval lists
 * sit in a lock-guarded SortedList; Refresh clears both and then invokes the optional refresh
 * callback.
 */
namespace SelroLia.DOCs.References.WorkTime
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SelroLia.DOCs.Model.References.Projects;
	using System.Threading;
	using SelroLia.DOCs.Common.DataStructures.Intervals;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.ComponentModel;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Resources.Strings;

	public class WorkTimeManager
	{
		#region Internal types

		/// <summary>
		/// Memoizes the interval list for one covered range and grows that range outward on later
		/// requests, computing only the uncovered edges and joining them onto the stored list. When
		/// a request lies wholly inside the covered range, the whole stored list comes back, not
		/// just the part inside the request.
		/// </summary>
		private class IntervalsListCache
		{
			/// <summary>
			/// The merged result for CachedInterval; GetIntervals returns this list object itself,
			/// so callers share it with the cache.
			/// </summary>
			private List<TimeInterval> Intervals { get; set; } = new List<TimeInterval>();
			/// <summary>
			/// Null means nothing is cached yet, and the first request is stored exactly as given.
			/// </summary>
			private TimeInterval? CachedInterval { get; set; }

			/// <summary>
			/// Computes intervals for an uncovered range; the manager supplies CalcHolydayIntervals
			/// or CalcUnworkingIntervals.
			/// </summary>
			private readonly Func<TimeInterval, List<TimeInterval>> CalcInterval;

			public IntervalsListCache(Func<TimeInterval, List<TimeInterval>> intervalsCalculator)
			{
				CalcInterval = intervalsCalculator;
			}

			public void Clear()
			{
				Intervals.Clear();
				CachedInterval = null;
			}

			public List<TimeInterval> GetIntervals(TimeInterval interval)
			{
				if (!CachedInterval.HasValue)
				{
					CachedInterval = interval;
					return Intervals = CalcInterval(interval);
				}

				// Extends to the left. Example: covered Jan 10–Jan 20 and a request for Jan 5–Jan
				// 25 computes Jan 5–Jan 10 here and Jan 20–Jan 25 below. Because the test is >=,
				// an equal start still computes a zero-length span.
				if (CachedInterval.Value.StartTime >= interval.StartTime)
				{
					Intervals = Concat(CalcInterval(new TimeInterval(interval.StartTime, CachedInterval.Value.StartTime)), Intervals);
					CachedInterval = new TimeInterval(interval.StartTime, CachedInterval.Value.EndTime);
				}
				// Compared against CachedInterval as already widened by the left step, so both
				// steps can run for one request.
				if (CachedInterval.Value.EndTime <= interval.EndTime)
				{
					Intervals = Concat(Intervals, CalcInterval(new TimeInterval(CachedInterval.Value.EndTime, interval.EndTime)));
					CachedInterval = new TimeInterval(CachedInterval.Value.StartTime, interval.EndTime);
				}

				return Intervals;
			}

			/// <summary>
			/// Joins two lists that each end and begin at the seam, fusing the last interval of
			/// start with the first of end when they touch or overlap. Example: [8:00–12:00] and
			/// [12:00–17:00] become [8:00–17:00]. Both input lists are modified before the new list
			/// is built.
			/// </summary>
			private List<TimeInterval> Concat(List<TimeInterval> start, List<TimeInterval> end)
			{
				if (!start.Any() || !end.Any())
				{
					return start.Concat(end).ToList();
				}

				TimeInterval sLast = start.Last();
				TimeInterval eFirst = end.First();
				if (sLast.EndTime >= eFirst.StartTime)
				{
					start.RemoveAt(start.Count - 1);
					end.RemoveAt(0);
					start.Add(new TimeInterval(sLast.StartTime, eFirst.EndTime));
				}

				return start.Concat(end).ToList();
			}
		}

		/// <summary>
		/// Mutable working interval used only by FromWorkingInterval to normalise an interval's end
		/// before it is cut to one day.
		/// </summary>
		private class WI : IWorkingInterval
		{
			public TimeSpan Duration
			{
				get { return this.EndTime - this.StartTime; }
			}

			public DateTime EndTime
			{
				get;
				private set;
			}

			public DateTime StartTime
			{
				get;
				private set;
			}

			public TimeSpan StartSpan
			{
				get { return this.StartTime.TimeOfDay; }
			}

			/// <summary>
			/// Measured from midnight of the start date, so an end on the following day gives more
			/// than 24 hours. Example: 22:00 to 02:00 the next day gives 26:00.
			/// </summary>
			public TimeSpan EndSpan
			{
				get { return this.EndTime - this.StartTime.Date; }
			}

			/// <summary>
			/// An end that is not after the start and falls exactly at midnight becomes the
			/// midnight after the start's date. Any other end is kept unchanged. Example: start D
			/// 20:00 and end D 00:00 give end D+1 00:00, so EndSpan is 24:00.
			/// </summary>
			public void SetDate(DateTime start, DateTime end)
			{
				this.StartTime = start;
				if (start == end || start > end)
				{
					if (end.TimeOfDay == TimeSpan.Zero)
					{
						this.EndTime = start.Date.AddDays(1);
						return;
					}
				}

				this.EndTime = end;
			}
		}

		#endregion

		/// <summary>
		/// Guards only _workingIntervals; the two range caches are read and cleared without it.
		/// </summary>
		private readonly ReaderWriterLock _lock;
		/// <summary>
		/// Per-date sorted interval lists used by PlanTask through GetDateIntervals. The key is the
		/// exact DateTime passed in, time of day included.
		/// </summary>
		private readonly SortedList<DateTime, List<IWorkingInterval>> _workingIntervals = new SortedList<DateTime, List<IWorkingInterval>>();

		public WorkTimeManager(Func<IEnumerable<IWorkTimeObject>> workTimesReceiver, Action refreshWorkTimes = null)
		{
			GetWorkTimes = workTimesReceiver;
			RefreshWorkTimes = refreshWorkTimes;
			this._cachedHolydayIntervals = new IntervalsListCache(CalcHolydayIntervals);
			this._cachedUnworkingIntervals = new IntervalsListCache(CalcUnworkingIntervals);

			_lock = new ReaderWriterLock();
		}

		/// <summary>
		/// Clears the range caches and the per-date cache before the callback runs, so later
		/// queries recompute from whatever the receiver then returns.
		/// </summary>
		public void Refresh()
		{
			this._cachedHolydayIntervals.Clear();
			this._cachedUnworkingIntervals.Clear();

			using (WriterLock.Lock(this._lock))
			{
				this._workingIntervals.Clear();
			}
			RefreshWorkTimes?.Invoke();
		}

		private Func<IEnumerable<IWorkTimeObject>> GetWorkTimes { get; set; }
		private Action RefreshWorkTimes { get; set; }

		/// <summary>
		/// True when there is no receiver, when it returns null, or when no non-null work-time
		/// object has any interval.
		/// </summary>
		public virtual bool IsEmpty
		{
			get => this.GetWorkTimes?.Invoke()?.FirstOrDefault(workTime => workTime != null && workTime.WorkTimeIntervals.Any()) == null;
		}

		/// <summary>
		/// Flattens intervals of every work-time object without filtering null objects or checking
		/// dates.
		/// </summary>
		public IEnumerable<IWorkingInterval> GetAllIntervals()
		{
			return this.GetWorkTimes == null ? Enumerable.Empty<IWorkingInterval>() : this.GetWorkTimes().SelectMany(w => w.WorkTimeIntervals);
		}

		/// <summary>
		/// With planInDays, any interval on the day counts. Otherwise the time of day must fall
		/// within some interval, with both ends inclusive.
		/// </summary>
		public bool IsIncludedInWorkingInterval(DateTime dateTime, bool planInDays = false)
		{
			if (planInDays)
			{
				return this.GetWorkingIntervals(dateTime).Any();
			}

			TimeSpan timeOfDay = dateTime.TimeOfDay;
			return this.GetWorkingIntervals(dateTime).Any(interval => interval.StartTime.TimeOfDay <= timeOfDay && interval.EndTime.TimeOfDay >= timeOfDay);
		}

		/// <summary>
		/// Only the first non-null object that starts on or before date's day and has a
		/// positive-length interval decides the answer. A DateWorkingTime answers by whether its
		/// own date is earlier than date, and any other kind answers true. Example: a
		/// DateWorkingTime for Mar 5 against Mar 5 00:00 gives false, but against Mar 5 10:00 it
		/// gives true.
		/// </summary>
		public bool ExistWorkDaysLessThan(DateTime date)
		{
			if (this.GetWorkTimes == null)
			{
				return false;
			}
			foreach (IWorkTimeObject obj in this.GetWorkTimes())
			{
				if (obj != null && obj.StartDate <= date.Date && obj.WorkTimeIntervals.Any(x => x.Duration.Ticks > 0))
				{
					return obj is DateWorkingTime workTime ? new DateTime(workTime.YearValue, workTime.MonthValue, workTime.DayOfMonthValue) < date : true;
				}
			}
			return false;
		}

		/// <summary>
		/// Like ExistWorkDaysLessThan but without the start-date filter; a DateWorkingTime must lie
		/// after date.
		/// </summary>
		public bool ExistWorkDaysMoreThan(DateTime date)
		{
			if (this.GetWorkTimes == null)
			{
				return false;
			}
			foreach (IWorkTimeObject obj in this.GetWorkTimes())
			{
				if (obj != null && obj.WorkTimeIntervals.Any(x => x.Duration.Ticks > 0))
				{
					return obj is DateWorkingTime workTime ? new DateTime(workTime.YearValue, workTime.MonthValue, workTime.DayOfMonthValue) > date : true;
				}
			}
			return false;
		}

		/// <summary>
		/// Takes the first object whose ContainsDate accepts the date, in receiver order, with no
		/// priority or override handling.
		/// </summary>
		public IEnumerable<IWorkingInterval> GetWorkingIntervals(DateTime date)
		{
			IWorkTimeObject workTime = this.GetWorkTimes().FirstOrDefault(t => t.ContainsDate(date));
			return workTime == null ? Enumerable.Empty<IWorkingInterval>() : workTime.WorkTimeIntervals;
		}

		/// <summary>
		/// Resolution order: a non-working override for the day gives an empty list, then a working
		/// override supplies its own intervals, then the regular objects are resolved by priority.
		/// An object with no intervals that covers the date wins over the best object with
		/// intervals when its priority is equal or higher. Example: an empty holiday object with
		/// priority 5 against a weekly schedule with priority 3 gives no working time.
		/// </summary>
		public IEnumerable<IWorkingInterval> GetWorkingIntervals(DateTime date, IWorkTimeChangeCollection changeCollection)
		{
			if (changeCollection != null)
			{
				if (changeCollection.Where(c => !c.IsWorkDay).Any(c => c.Date == date.Date))
				{
					return new List<IWorkingInterval>();
				}
				IWorkTimeChange change = changeCollection.Where(c => c.IsWorkDay).FirstOrDefault(c => c.Date == date.Date);
				if (change != null)
				{
					return change.WorkTimeIntervals;
				}
			}
			List<IWorkTimeObject> times = this.GetWorkTimes().ToList();
			// -1 only for an empty list, in which case nothing differs and the list stays as it
			// is.
			int firstPriority = times.FirstOrDefault()?.PriorityValue ?? -1;
			List<IWorkTimeObject> sorted = times.Any(x => x.PriorityValue != firstPriority)
				? times.OrderByDescending(x => x.PriorityValue).ToList() : times;
			IWorkTimeObject priorityEmptyWt = sorted.FirstOrDefault(x => !x.WorkTimeIntervals.Any() && x.ContainsDate(date));
			IWorkTimeObject priorityWt = sorted.FirstOrDefault(t => t.WorkTimeIntervals.Any() && t.ContainsDate(date));
			if (priorityEmptyWt != null && (priorityWt == null || priorityWt.PriorityValue <= priorityEmptyWt.PriorityValue))
			{
				return new List<IWorkingInterval>();
			}
			return priorityWt == null ? new List<IWorkingInterval>() : priorityWt.WorkTimeIntervals;
		}

		/// <summary>
		/// Collects every touched calendar day's intervals, each placed on that day, then
		/// intersects them with the requested range. Example: start Mon 10:00 and end Wed 00:00
		/// visit Mon and Tue only, because the loop stops once startTime reaches endTime.
		/// </summary>
		public List<TimeInterval> GetWorkingIntervals(DateTime startTime, DateTime endTime, IWorkTimeChangeCollection changeCollection = null)
		{
			var interval = new DateTimeInterval(startTime, endTime);
			var intervals = new List<DateTimeInterval>();

			while (startTime < endTime)
			{
				GetDayIntervals(startTime, intervals, changeCollection);
				// After the first pass startTime is always a midnight, so only the first day is
				// entered with the caller's time of day.
				startTime = startTime.Date.AddDays(1);
			}

			return intervals.Intersection(interval).ToArray().Select(x => new TimeInterval(x.Start, x.End)).ToList();
		}

		/// <summary>
		/// Sorts by start and moves dt to each counted interval's end, so overlapping parts count
		/// once. Example: 9–13 and 12–15 at 10:00 give 3h, then 15−13 = 2h, 5h in total. An
		/// interval lying wholly inside an earlier one is skipped.
		/// </summary>
		public TimeSpan GetRemainingTime(DateTime date)
		{
			TimeSpan result = new TimeSpan();
			List<IWorkingInterval> intervals = this.GetWorkingIntervals(date).ToList();
			intervals.Sort((l, r) => l.StartTime.CompareTo(r.StartTime));

			TimeSpan dt = date.TimeOfDay;
			foreach (var i in intervals)
			{
				if (i.EndTime.TimeOfDay < dt)
					continue;

				TimeSpan maxStartTime = (i.StartTime.TimeOfDay < dt) ? dt : i.StartTime.TimeOfDay;
				result += i.EndTime.TimeOfDay - maxStartTime;
				dt = i.EndTime.TimeOfDay;
			}
			return result;
		}

		/// <summary>
		/// Returns date itself when it lies inside an interval of its day, or the start of the
		/// first later interval that day. Failing that, it returns the earliest start on the first
		/// working day within the next 365 days, or else date unchanged. Example: 9–13 and 14–18 at
		/// 13:30 give 14:00.
		/// </summary>
		public DateTime GetNextWorkTime(DateTime date)
		{
			List<IWorkingInterval> intervals = this.GetWorkingIntervals(date).ToList();
			intervals.Sort((l, r) => l.StartTime.CompareTo(r.StartTime));

			foreach (var i in intervals)
			{
				if (i.EndTime.TimeOfDay > date.TimeOfDay)
				{
					return i.StartTime.TimeOfDay >= date.TimeOfDay ? date.Date + i.StartTime.TimeOfDay : date;
				}
			}
			DateTime pdate = date.Date.AddDays(1);
			for (int i = 0; i < 365; i++)
			{
				intervals = this.GetWorkingIntervals(pdate).ToList();
				if (intervals.Count > 0)
				{
					intervals.Sort((l, r) => l.StartTime.CompareTo(r.StartTime));
					return pdate.Date + intervals.First().StartTime.TimeOfDay;
				}
				pdate = pdate.AddDays(1);
			}
			return date;
		}

		private readonly IntervalsListCache _cachedHolydayIntervals;
		public List<TimeInterval> GetHolydayIntervals(TimeInterval interval)
		{
			return this._cachedHolydayIntervals.GetIntervals(interval);
		}

		/// <summary>
		/// Scans each calendar day from the start date through the end date and groups consecutive
		/// days without working time into runs. Each run runs from its first free day to the first
		/// working day after it. A run still open at the end closes at midnight after EndTime's
		/// date. Example: free Sat and Sun before a working Mon give [Sat 00:00, Mon 00:00].
		/// </summary>
		public List<TimeInterval> CalcHolydayIntervals(TimeInterval interval)
		{
			var intervals = new List<TimeInterval>();
			DateTime? intervalStart = null;
			for (DateTime day = interval.StartTime.Date; day <= interval.EndTime.Date; day = day.AddDays(1))
			{
				if (!this.GetWorkingIntervals(day).Any())
				{
					if (!intervalStart.HasValue)
					{
						intervalStart = day;
					}
				}
				else if (intervalStart.HasValue)
				{
					intervals.Add(new TimeInterval(intervalStart.Value, day));
					intervalStart = null;
				}

				// Stops before AddDays(1), which would throw ArgumentOutOfRangeException past
				// DateTime.MaxValue.
				if (day == DateTime.MaxValue.Date)
					break;
			}

			if (intervalStart.HasValue)
				intervals.Add(new TimeInterval(intervalStart.Value, interval.EndTime.Date.AddDays(1)));

			return intervals;
		}

		private readonly IntervalsListCache _cachedUnworkingIntervals;
		public List<TimeInterval> GetUnworkingIntervals(TimeInterval interval)
		{
			return this._cachedUnworkingIntervals.GetIntervals(interval);
		}

		/// <summary>
		/// Builds the gaps around the working intervals inside resultInterval: one gap before each
		/// working interval, then the tail. Example: a whole day with work 9–13 and 14–18 gives
		/// [0–9], [13–14] and [18–24]. Touching bounds give zero-length gaps, and the list is never
		/// empty.
		/// </summary>
		public List<TimeInterval> CalcUnworkingIntervals(TimeInterval resultInterval)
		{
			var intervals = new List<TimeInterval>();
			DateTime start = resultInterval.StartTime;
			foreach (TimeInterval interval in this.GetWorkingIntervals(resultInterval.StartTime, resultInterval.EndTime))
			{
				intervals.Add(new TimeInterval(start, interval.StartTime));
				start = interval.EndTime;
			}
			intervals.Add(new TimeInterval(start, resultInterval.EndTime));

			return intervals;
		}

		/// <summary>
		/// Same complement as the other overload but built from override-aware working intervals;
		/// this overload is not used by the unworking cache.
		/// </summary>
		public List<TimeInterval> CalcUnworkingIntervals(TimeInterval resultInterval, IWorkTimeChangeCollection changeCollection)
		{
			if (changeCollection == null)
				return this.CalcUnworkingIntervals(resultInterval);

			var intervals = new List<TimeInterval>();
			DateTime start = resultInterval.StartTime;
			foreach (TimeInterval interval in this.GetWorkingIntervals(resultInterval.StartTime, resultInterval.EndTime, changeCollection))
			{
				intervals.Add(new TimeInterval(start, interval.StartTime));
				start = interval.EndTime;
			}
			intervals.Add(new TimeInterval(start, resultInterval.EndTime));

			return intervals;
		}

		/// <summary>
		/// Reads under the reader lock, builds the list outside any lock so the receiver is never
		/// called while locked, then stores it under the writer lock. Two threads missing at once
		/// may both compute, and the later write replaces the earlier entry. Callers get the cached
		/// list instance.
		/// </summary>
		private List<IWorkingInterval> GetDateIntervals(DateTime date)
		{
			List<IWorkingInterval> result;
			using (ReaderLock.Lock(this._lock))
			{
				if (this._workingIntervals.TryGetValue(date, out result))
				{
					return result;
				}
			}
			result = this.GetWorkingIntervals(date).ToList();
			result.Sort((l, r) => l.StartTime.CompareTo(r.StartTime));

			using (WriterLock.Lock(this._lock))
			{
				this._workingIntervals[date] = result;
			}
			return result;
		}

		/// <summary>
		/// Fills result with the working time on startTime's day from its time of day onward and
		/// returns the duration still unplanned. GetIntervalTimes joins overlapping intervals into
		/// runs, and AddNextInterval writes each finished run. Example: 9–13 and 14–18 from 10:00
		/// with 5h gives 10–13, then 14–16, and returns zero.
		/// </summary>
		private TimeSpan PlanTaskForDay(DateTime startTime, TimeSpan duration, List<TimeInterval> result)
		{
			var timeOfDay = startTime.TimeOfDay;
			// At midnight every interval of the day is used; otherwise only those ending after the
			// start time.
			IEnumerable<IWorkingInterval> intervals = timeOfDay.TotalHours == 0d
				? this.GetDateIntervals(startTime) : this.GetDateIntervals(startTime).Where(i => i.EndTime.TimeOfDay > startTime.TimeOfDay);

			var startTimeSet = false;
			// Both bounds start at the start time, so the first run can begin no earlier than
			// startTime.
			TimeSpan maxStartTime = startTime.TimeOfDay;
			TimeSpan maxEndTime = startTime.TimeOfDay;
			foreach (IWorkingInterval i in intervals)
			{
				if (!GetIntervalTimes(i, ref startTimeSet, ref maxStartTime, ref maxEndTime))
					continue;

				AddNextInterval(startTime.Date, maxStartTime, maxEndTime, ref duration, result);
				if (duration == TimeSpan.Zero)
				{
					return duration;
				}
				maxStartTime = i.StartTime.TimeOfDay;
				maxEndTime = i.EndTime.TimeOfDay;
			}

			// Writes the run still open when the intervals run out.
			AddNextInterval(startTime.Date, maxStartTime, maxEndTime, ref duration, result);
			return duration;
		}

		/// <summary>
		/// Writes the run, or only its first duration when it is longer, and subtracts what was
		/// written. An empty run is ignored. Example: run 10–13 with 5h left writes 10–13 and
		/// leaves 2h.
		/// </summary>
		private static void AddNextInterval(DateTime date, TimeSpan startTime, TimeSpan endTime, ref TimeSpan duration, List<TimeInterval> result)
		{
			if (startTime == endTime)
			{
				return;
			}

			if (endTime - startTime >= duration)
			{
				result.Add(new TimeInterval(date + startTime, date + startTime + duration));
				duration = TimeSpan.Zero;
			}
			else
			{
				result.Add(new TimeInterval(date + startTime, date + (endTime - startTime >= duration ? startTime + duration : endTime)));
				duration = duration - (endTime - startTime);
			}
		}

		/// <summary>
		/// Returns true only when the interval begins after the current run has ended, telling the
		/// caller to write that run first. An interval ending before the run's end is ignored, and
		/// one that touches or overlaps extends the run's end. The first interval taken can move
		/// the run's start forward to its own start, and it always returns false.
		/// </summary>
		private bool GetIntervalTimes(IWorkingInterval interval, ref bool startTimeSet, ref TimeSpan maxStartTime, ref TimeSpan maxEndTime)
		{
			if (interval.EndSpan < maxEndTime)
			{
				return false;
			}

			if (!startTimeSet)
			{
				if (interval.StartSpan > maxStartTime)
				{
					maxStartTime = maxEndTime = interval.StartSpan;
				}
				startTimeSet = true;
			}

			if (interval.StartSpan <= maxEndTime)
			{
				maxEndTime = interval.EndSpan;
				return false;
			}

			return maxStartTime != maxEndTime;
		}

		/// <summary>
		/// Runs passes of up to 365 days. After the first day each day is planned from midnight.
		/// The outer loop repeats only while the last pass shortened the duration. When nothing is
		/// left to plan in a whole pass, the remaining duration is appended as one calendar span
		/// from startTime. A zero duration skips the loop and yields [startTime, startTime].
		/// </summary>
		public List<TimeInterval> PlanTask(DateTime startTime, TimeSpan duration)
		{
			var result = new List<TimeInterval>();

			// Предотвращаем зацикливания. Нет свободных слотов.
			TimeSpan lastDuration = new TimeSpan();
			DateTime date = startTime;
			while (lastDuration != duration)
			{
				lastDuration = duration;
				for (int i = 0; i < 365; ++i)
				{
					duration = this.PlanTaskForDay(date, duration, result);
					if (duration.Ticks == 0)
					{
						return result;
					}

					date = date.Date.AddDays(1);
				}
			}
			result.Add(new TimeInterval(startTime, startTime + duration));

			return result;
		}

		/// <summary>
		/// With no schedule or no working day at or before endTime, plain calendar days are
		/// subtracted. Otherwise working days are counted backward starting with endTime's own day.
		/// The walk then steps to the nearest working day at or before the day reached, keeping
		/// endTime's time of day. Example: Mon–Fri work, end Fri and duration 1 give Thu. Running
		/// past DateTime.MinValue surfaces as InvalidOperationException.
		/// </summary>
		public DateTime CalcTaskStartTime(DateTime endTime, int duration)
		{
			if (this.IsEmpty || !this.ExistWorkDaysLessThan(endTime))
				return endTime.AddDays(-duration);

			if (duration < 0)
				return this.CalcTaskEndTime(endTime, -duration);

			try
			{
				DateTime calcDate = endTime;
				for (; duration > 0; calcDate = calcDate.AddDays(-1))
				{
					if (this.GetWorkingIntervals(calcDate).Any())
						--duration;
				}

				for (; !this.GetWorkingIntervals(calcDate).Any(); calcDate = calcDate.AddDays(-1))
				{
				}

				return calcDate;
			}
			catch (ArgumentOutOfRangeException e)
			{
				throw new InvalidOperationException(Messages.WorkTimeIsOverError, e);
			}
		}

		/// <summary>
		/// Рассчитывает дату начала для дня.
		/// </summary>
		/// <param name="endTime">Дата окончания</param>
		/// <param name="duration">Длительность</param>
		/// <returns>Если не попало в рабочие интервалы. Вернет дату начала дня.</returns>
		private DateTime CalculateStartTimeForOneDay(DateTime endTime, ref TimeSpan duration)
		{
			DateTime result = endTime;
			if (this.IsEmpty)
				return result;

			// ToArray fixes the filter with the original result before the loop moves result.
			var workingIntervals = this.GetWorkingIntervals(result).Where(i => result.TimeOfDay > i.StartTime.TimeOfDay).ToArray();
			if (workingIntervals.Any())
			{
				// Walks intervals from the latest end backward, first moving result down to the
				// interval's end and then consuming time back toward its start. Example: 9–13 and
				// 14–18, result 17:00 and 5h: 17→14 uses 3h, then 13:00 minus 2h gives 11:00.
				foreach (IWorkingInterval i in workingIntervals.OrderByDescending(i => i.EndTime))
				{
					// Проверяем, попадает ли предполагаемая дата начала выполнения задачи в рабочий интервал, беря во внимание его конец
					if (result.TimeOfDay > i.EndTime.TimeOfDay)
					{
						result = result.Date + i.EndTime.TimeOfDay;
					}

					TimeSpan d = result.TimeOfDay - i.StartTime.TimeOfDay;
					if (d > duration)
					{
						result = result.Subtract(duration);
						duration = TimeSpan.Zero;
					}
					else
					{
						result = result.Date + i.StartTime.TimeOfDay;
						duration -= d;
					}

					if (duration == TimeSpan.Zero)
					{
						break;
					}
				}
			}

			// Данный день или период содержит в себе выходный, не рабочий день, значит присваиваем результату дату вне диапазона
			if (duration > TimeSpan.Zero)
			{
				// текущий день не попал в рабочие дни
				result = result.Date;
			}

			return result;
		}

		public DateTime CalculateTaskStartTime(DateTime endTime, TimeSpan duration)
		{
			//если рабочих интервалов нет.
			DateTime newResult = endTime;
			if (this.IsEmpty)
				return newResult;

			// Each round handles one day; an unfinished day moves one tick before its midnight so
			// the next round takes the whole previous day. It stops once the duration is used up
			// or no earlier working day exists.
			while (this.ExistWorkDaysLessThan(newResult))
			{
				newResult = this.CalculateStartTimeForOneDay(newResult, ref duration);

				if (duration > TimeSpan.Zero)
				{
					// вычитаем один тик чтобы пойти далее к рассчету по дню и перенести на последний рабочий день.
					newResult = newResult.Subtract(new TimeSpan(1));
				}
				else
				{
					break;
				}
			}

			return newResult;
		}

		/// <summary>
		/// Получает ближайший к выбранной дате рабочий день
		/// </summary>
		/// <param name="dateTime">Дата, от которой ищем рабочий день</param>
		/// <returns>Дата</returns>
		public DateTime GetValidEndDate(DateTime dateTime)
		{
			if (this.IsEmpty)
				return dateTime;

			// Looks at the intervals in reverse of their supplied order. When the first one
			// starting before dateTime's time has already ended, its end on the same day is
			// returned. Example: 9–13 and 14–18 at 19:00 give 18:00. Otherwise it goes on to the
			// last tick of the previous day while earlier working days exist.
			while (this.ExistWorkDaysLessThan(dateTime))
			{
				foreach (IWorkingInterval i in this.GetWorkingIntervals(dateTime).Reverse())
				{
					if (dateTime.TimeOfDay > i.StartTime.TimeOfDay)
					{
						if (dateTime.TimeOfDay < i.EndTime.TimeOfDay)
						{
							break;
						}
						return dateTime.Date.Add(i.EndTime.TimeOfDay);
					}
				}
				dateTime = dateTime.Date.Subtract(new TimeSpan(1));
			}

			return dateTime;
		}

		private void GetDayIntervals(DateTime startTime, List<DateTimeInterval> result, IWorkTimeChangeCollection changeCollection = null)
		{
			var intersectionIntervals = this.GetWorkingIntervals(startTime, changeCollection).ToList();

			result.AddRange(intersectionIntervals.Select(candidate => FromWorkingInterval(startTime, candidate)));
		}

		/// <summary>
		/// Normalises the end through WI and turns the interval into offsets from midnight of its
		/// own start date. It clips them to [0, 24h] and puts them on startTime's date, keeping the
		/// inclusive-end flags. Example: 22:00 to 02:00 the next day gives offsets 22h–26h, clipped
		/// to 22h–24h, so it becomes D 22:00 to D+1 00:00. The cast relies on Intersection
		/// returning a TimeSpanInterval.
		/// </summary>
		public static DateTimeInterval FromWorkingInterval(DateTime startTime, IWorkingInterval wInterval)
		{
			var wi = new WI();
			wi.SetDate(wInterval.StartTime, wInterval.EndTime);

			var interval1 = new TimeSpanInterval(wi.StartSpan, wi.EndSpan);
			var interval2 = new TimeSpanInterval(TimeSpan.Zero, TimeSpan.FromDays(1));

			interval1 = (TimeSpanInterval)interval1.Intersection(interval2);

			DateTime start = startTime.Date + interval1.Start;
			DateTime end = startTime.Date + interval1.End;

			return new DateTimeInterval(start, end, interval1.IncludeStart, interval1.IncludeEnd);
		}

		/// <summary>
		/// A single manager is returned as the same instance. Otherwise a new manager merges all
		/// work-time objects, drops duplicates by default equality, and refreshes each inner
		/// manager when it is refreshed itself. The merged manager keeps its own caches.
		/// </summary>
		public static WorkTimeManager Union(params WorkTimeManager[] workTimeManagers)
		{
			if (workTimeManagers.Length == 1)
			{
				return workTimeManagers[0];
			}

			return new WorkTimeManager(
				() => workTimeManagers.SelectMany(x => x.GetWorkTimes()).Distinct().ToList(),
				() => workTimeManagers.ForEach(x => x.Refresh()));
		}

		/// <summary>
		/// Sums working time over the next days working days, starting at startDate's time of day.
		/// A day counts only when it adds time, and calcDate moves forward within the day so
		/// overlaps count once. Example: 9–13 and 14–18 from Mon 15:00 over 2 days give 3h + 8h =
		/// 11h. After more than 365 empty days in a row, the sum so far is returned.
		/// </summary>
		public TimeSpan ConvertDaysToTimeSpan(DateTime startDate, int days)
		{
			int daysToAdd = days;
			DateTime calcDate = startDate;
			TimeSpan lastTimeSpan = TimeSpan.Zero;
			TimeSpan timeSpan = TimeSpan.Zero;

			if (this.IsEmpty || days == 0)
				return timeSpan;

			int attempts = 0;
			while (daysToAdd > 0)
			{
				foreach (var interval in this.GetWorkingIntervals(calcDate).OrderBy(i => i.EndTime.TimeOfDay))
				{
					if (calcDate.TimeOfDay < interval.StartTime.TimeOfDay)
						calcDate = calcDate.Date.Add(interval.StartTime.TimeOfDay);
					if (calcDate.TimeOfDay < interval.EndTime.TimeOfDay)
					{
						timeSpan += interval.EndTime.TimeOfDay - calcDate.TimeOfDay;
						calcDate = calcDate.Date.Add(interval.EndTime.TimeOfDay);
					}
				}
				calcDate = calcDate.Date.AddDays(1);

				if (timeSpan != lastTimeSpan)
				{
					--daysToAdd;
					lastTimeSpan = timeSpan;
					attempts = 0; //Если дни добавились, то обнуляем счетчик поиска дня в рабочем времени
				}
				else
				{
					++attempts;
					// Если не удается определить рабочий интервал в течении года, то выходим
					if (attempts > 365)
						break;
				}
			}

			return timeSpan;
		}

		/// <summary>
		/// The first day counts from startDate's time of day, as in ConvertDaysToTimeSpan. Later
		/// days subtract the full Duration of each of their intervals, and a partly used last day
		/// counts as a whole day. Example: 9–13 and 14–18 from Mon 15:00 with 11h give Mon (8h
		/// left) and Tue (0 left), so 2. With 12h Wed is needed too, giving 3.
		/// </summary>
		public int ConvertTimeSpanToDays(DateTime startDate, TimeSpan timeSpan)
		{
			DateTime calcDate = startDate;
			TimeSpan leftTimeSpan = timeSpan;
			TimeSpan lastTimeSpan = timeSpan;
			int addDays = 0;

			if (this.IsEmpty || timeSpan == TimeSpan.Zero)
				return addDays;

			foreach (var interval in this.GetWorkingIntervals(calcDate).OrderBy(i => i.EndTime.TimeOfDay))
			{
				if (calcDate.TimeOfDay < interval.StartTime.TimeOfDay)
					calcDate = calcDate.Date.Add(interval.StartTime.TimeOfDay);
				if (calcDate.TimeOfDay < interval.EndTime.TimeOfDay)
				{
					leftTimeSpan -= interval.EndTime.TimeOfDay - calcDate.TimeOfDay;
					calcDate = calcDate.Date.Add(interval.EndTime.TimeOfDay);
				}
			}
			if (leftTimeSpan < lastTimeSpan)
				++addDays;

			int attempts = 0;
			while (leftTimeSpan > TimeSpan.Zero)
			{
				lastTimeSpan = leftTimeSpan;

				calcDate = calcDate.Date.AddDays(1);

				leftTimeSpan = this.GetWorkingIntervals(calcDate).Aggregate(leftTimeSpan,
					(r, next) => r = r - next.Duration);

				if (lastTimeSpan > leftTimeSpan)
				{
					++addDays;
					attempts = 0; //Если дни добавились, то обнуляем счетчик поиска дня в рабочем времени
				}
				else
				{
					++attempts;
					// Если не удается определить рабочий интервал в течении года, то выходим
					if (attempts > 365)
						break;
				}
			}

			return addDays;
		}

		/// <summary>
		/// Negative durations are planned backward from startTime; otherwise the answer is the end
		/// of PlanTask's last piece.
		/// </summary>
		public DateTime CalcTaskEndTime(DateTime startTime, TimeSpan duration)
		{
			// Учтем случай продолжительностей меньше нуля.
			if (duration < TimeSpan.Zero)
				return this.CalculateTaskStartTime(startTime, -duration);

			List<TimeInterval> intervals = this.PlanTask(startTime, duration);
			if (!intervals.Any())
				return startTime + duration;

			return intervals.Last().EndTime;
		}

		/// <summary>
		/// Рассчитывает дату окончания, при заданной длительности в днях
		/// </summary>
		/// <param name="startTime">Дата начала</param>
		/// <param name="duration">Длительность в днях</param>
		/// <returns></returns>
		public DateTime CalcTaskEndTime(DateTime startTime, int duration)
		{
			// Mirror of CalcTaskStartTime(int): counting includes startTime's own day, so Mon with
			// duration 1 on a Mon–Fri schedule gives Tue. The guard checks for working days at or
			// before startTime, not after it.
			if (this.IsEmpty || !this.ExistWorkDaysLessThan(startTime))
				return startTime.AddDays(duration);

			if (duration < 0)
				return this.CalcTaskStartTime(startTime, -duration);

			try
			{
				DateTime calcDate = startTime;
				for (; duration > 0; calcDate = calcDate.AddDays(1))
				{
					if (this.GetWorkingIntervals(calcDate).Any())
						--duration;
				}

				for (; !this.GetWorkingIntervals(calcDate).Any(); calcDate = calcDate.AddDays(1))
				{
				}

				return calcDate;
			}
			catch (ArgumentOutOfRangeException e)
			{
				throw new InvalidOperationException(Messages.WorkTimeIsOverError, e);
			}
		}

		/// <summary>
		/// Рассчитывает дату окончания, при заданной длительности в днях с учетом перезаписей интервалов рабочих дней
		/// </summary>
		/// <param name="startDate">Дата начала</param>
		/// <param name="duration">Длительность</param>
		/// <param name="changeCollection">Коллекция перезаписей</param>
		/// <returns></returns>
		public DateTime CalcTaskEndTime(DateTime startDate, TimeSpan duration, IWorkTimeChangeCollection changeCollection)
		{
			if (changeCollection == null)
				return this.CalcTaskEndTime(startDate, duration);

			if (duration == TimeSpan.Zero)
				return startDate;

			IWorkTimeChange change = null;

			// Works in stretches split at override days. It first plans the stretch plainly from
			// startDate, and an end before the next override day is final. Otherwise the plain
			// working time up to that day is subtracted, a working override's intervals are used
			// in end order, and the walk resumes the day after it. Example: start Mon 9:00 for 16h
			// with 9–17 work and a non-working override on Tue. The plain end is Tue 17:00, Mon's
			// 8h are subtracted, and Wed is planned next, giving Wed 17:00 if no further override
			// is returned.
			while (duration.Ticks > 0)
			{
				DateTime endTime = this.CalcTaskEndTime(startDate, duration);
				// A plain plan that does not move past startDate is treated as having no end.
				if (endTime == startDate)
				{
					endTime = DateTime.MaxValue;
				}

				DateTime changeEndTime = DateTime.MaxValue;
				change = changeCollection.GetNearestChangeDay(startDate);
				if (change != null)
					changeEndTime = change.Date.Date;

				if (changeEndTime == DateTime.MaxValue && endTime == DateTime.MaxValue)
				{
					return DateTime.MaxValue;
				}

				if (changeEndTime > endTime)
					return endTime;

				if (changeEndTime > startDate.Date)
					duration -= this.CalcTaskDuration(startDate, changeEndTime.AddTicks(-1));

				if (change != null && change.IsWorkDay)
				{
					long timeSpanChange = change.WorkTimeIntervals.Sum(i => i.Duration.Ticks);

					if (duration.Ticks > timeSpanChange)
					{
						duration -= TimeSpan.FromTicks(timeSpanChange);
					}
					else
					{
						foreach (IWorkingInterval interval in change.WorkTimeIntervals.OrderBy(i => i.EndTime))
						{
							if (duration > interval.Duration)
							{
								duration -= interval.Duration;
							}
							else
							{
								// The remainder is added to the interval's start and put on the
								// override's date.
								TimeSpan changeTimeOfDay = interval.StartTime.Add(duration).TimeOfDay;
								return change.Date.Add(changeTimeOfDay);
							}
						}
					}
				}

				startDate = changeEndTime.Date.AddDays(1);
			}

			return DateTime.MaxValue;
		}

		/// <summary>
		/// Получает количество рабочих дней между датами.
		/// </summary>
		/// <param name="startTime">Дата начала.</param>
		/// <param name="endTime">Дата окончания.</param>
		/// <returns>Количество рабочих дней.</returns>
		public int CalcDurationInDays(DateTime startTime, DateTime endTime)
		{
			if (this.IsEmpty)
				return 0;

			List<TimeInterval> intervals = this.GetWorkingIntervals(startTime, endTime);
			if (intervals.IsNullOrEmpty())
				return 0;

			// Counts distinct calendar dates that have non-empty working time clipped to the
			// range, without overrides.
			return intervals
			       .Where(o => o.Duration != TimeSpan.Zero)
			       .Select(o => o.StartTime.Date)
			       .Distinct().Count();
		}

		/// <summary>
		/// Получает продолжительность задачи между 2 датами
		/// </summary>
		/// <param name="startTime">Дата начала.</param>
		/// <param name="endTime">Дата окончания.</param>
		/// <returns>Продолжительность задачи.</returns>
		public virtual TimeSpan CalcTaskDuration(DateTime startTime, DateTime endTime)
		{
			if (this.IsEmpty)
				return default(TimeSpan);

			List<TimeInterval> intervals = this.GetWorkingIntervals(startTime, endTime);
			if (intervals.IsNullOrEmpty())
				return default(TimeSpan);

			if (!intervals.Any())
				return default(TimeSpan);

			// Adds the durations of the working intervals clipped to the range.
			return intervals.Select(o => o.Duration).Aggregate((sum, next) => sum = sum + next);
		}

		public TimeSpan CalcTaskDuration(DateTime startDate, DateTime endDate, IWorkTimeChangeCollection changeCollection)
		{
			if (changeCollection == null)
				return this.CalcTaskDuration(startDate, endDate);

			DateTime timeSpanChanges = startDate;
			long result = 0;

			IWorkTimeChange changeCurrent = null;
			// Splits the range at override days. Plain working time is counted up to the last tick
			// before each override. A working override adds its full working time when the range
			// goes past that day, or only the part before endDate's time when it ends that day.
			// Example: Mon 9:00 to Wed 12:00 with 9–17 work and a working override Tue 10–14 gives
			// 8h + 4h + 3h = 15h if no later override is returned. A null override ends the loop
			// through the plain branch.
			while (timeSpanChanges < endDate)
			{
				DateTime timeSpanChange = DateTime.MaxValue;
				changeCurrent = changeCollection.GetNearestChangeDay(timeSpanChanges);
				if (changeCurrent != null)
					timeSpanChange = changeCurrent.Date;

				if (endDate.Date < timeSpanChange)
				{
					result += this.CalcTaskDuration(timeSpanChanges, endDate).Ticks;
					return TimeSpan.FromTicks(result);
				}

				if (timeSpanChanges.Date < timeSpanChange)
				{
					result += this.CalcTaskDuration(timeSpanChanges, timeSpanChange.AddTicks(-1)).Ticks;
				}

				if (changeCurrent != null && changeCurrent.IsWorkDay)
				{
					if (endDate.Date > timeSpanChange)
					{
						result += changeCurrent.WorkTimeIntervals.Sum(i => i.Duration.Ticks);
					}
					else
					{
						// Whole intervals ending before endDate's time count in full, the one
						// containing it counts up to that time, and the sum is returned.
						foreach (IWorkingInterval interval in changeCurrent.WorkTimeIntervals.OrderBy(i => i.EndTime))
						{
							if (endDate.TimeOfDay > interval.EndTime.TimeOfDay)
							{
								result += interval.Duration.Ticks;
							}
							else
							{
								if (endDate.TimeOfDay > interval.StartTime.TimeOfDay)
								{
									result += endDate.TimeOfDay.Ticks - interval.StartTime.TimeOfDay.Ticks;
								}
								return TimeSpan.FromTicks(result);
							}
						}
					}
				}

				timeSpanChanges = timeSpanChange.AddDays(1);
			}

			return TimeSpan.FromTicks(result);
		}

		/// <summary>
		/// Получает рабочее время, к которому относится дата.
		/// </summary>
		/// <param name="date">Дата.</param>
		/// <returns>Рабочее время.</returns>
		public IWorkTimeObject GetWorkTimeObject(DateTime date)
		{
			// Uses the same first-match rule as GetWorkingIntervals(date), without priorities.
			return this.GetWorkTimes().FirstOrDefault(t => t.ContainsDate(date));
		}

		/// <summary>
		/// Получить начало следующего рабочего дня
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public DateTime GetNextWorkDayStart(DateTime date)
		{
			// Starts from the next day and returns the earliest interval start on the first
			// working day within 365 days, or date unchanged.
			DateTime startTime = date.Date.AddDays(1);
			for (int i = 0; i < 365; i++)
			{
				var intervals = this.GetWorkingIntervals(startTime).ToList();
				if (intervals.Count > 0)
				{
					return startTime.Date + intervals.Select(t => t.StartTime).Min().TimeOfDay;
				}
				startTime = startTime.AddDays(1);
			}
			return date;
		}

		/// <summary>
		/// Получить начало следующего рабочего дня
		/// </summary>
		/// <param name="date">Дата</param>
		/// <param name="changeCollection">Коллекция перезаписей</param>
		/// <returns></returns>
		public DateTime GetNextWorkDayStart(DateTime date, IWorkTimeChangeCollection changeCollection)
		{
			// Only a non-zero millisecond component moves the search to the next day. Example:
			// 10:00:00.000 searches from the same day, while 10:00:00.500 starts from the next
			// one.
			DateTime startTime = date.Millisecond > 0 ? date.Date.AddDays(1) : date.Date;
			for (int i = 0; i < 365; i++)
			{
				var intervals = this.GetWorkingIntervals(startTime, changeCollection).ToList();
				if (intervals.Count > 0)
				{
					return startTime.Date + intervals.Select(t => t.StartTime).Min().TimeOfDay;
				}
				startTime = startTime.AddDays(1);
			}
			return date;
		}

		/// <summary>
		/// Получить начало рабочего времени
		/// </summary>
		/// <param name="date">Дата</param>
		/// <returns></returns>
		public DateTime GetWorkDayStart(DateTime date)
		{
			// Includes date's own day, so on a working day the day's first start comes back even
			// when date is later that day.
			DateTime startTime = date.Date;
			for (int i = 0; i < 365; i++)
			{
				var intervals = this.GetWorkingIntervals(startTime).ToList();
				if (intervals.Count > 0)
				{
					return startTime.Date + intervals.Select(t => t.StartTime).Min().TimeOfDay;
				}
				startTime = startTime.AddDays(1);
			}
			return date;
		}

		/// <summary>
		/// Получить конец предыдущего рабочего дня
		/// </summary>
		/// <param name="date">Дата</param>
		/// <returns></returns>
		public DateTime GetPreviousWorkDayEnd(DateTime date)
		{
			// Вычисляем предыдущий день
			TimeSpan timeSpan = new TimeSpan(1, 0, 0, 0);
			// Searches backward from the previous day and returns the latest interval end time on
			// the first working day found within 365 days.
			DateTime startTime = date.Date - timeSpan;
			for (int i = 0; i < 365; i++)
			{
				var intervals = this.GetWorkingIntervals(startTime).ToList();
				if (intervals.Count > 0)
				{
					return startTime.Date + intervals.Select(t => t.EndTime).Max().TimeOfDay;
				}
				startTime = startTime - timeSpan;
			}
			return date;
		}

		/// <summary>
		/// Получить конец предыдущего рабочего дня
		/// </summary>
		/// <param name="date">Дата</param>
		/// <param name="changeCollection">Коллекция перезаписей</param>
		/// <returns></returns>
		public DateTime GetPreviousWorkDayEnd(DateTime date, IWorkTimeChangeCollection changeCollection)
		{
			// Вычисляем предыдущий день
			TimeSpan timeSpan = new TimeSpan(1, 0, 0, 0);
			DateTime startTime = date.Date - timeSpan;
			for (int i = 0; i < 365; i++)
			{
				var intervals = this.GetWorkingIntervals(startTime, changeCollection).ToList();
				if (intervals.Count > 0)
				{
					return startTime.Date + intervals.Select(t => t.EndTime).Max().TimeOfDay;
				}
				startTime = startTime - timeSpan;
			}
			return date;
		}

		/// <summary>
		/// Получить конец предыдущего рабочего времени
		/// </summary>
		/// <param name="date">Дата</param>
		/// <returns></returns>
		public DateTime GetPreviousWorkTimeEnd(DateTime date)
		{
			TimeSpan timeSpan = new TimeSpan(1, 0, 0, 0);
			// The day of date is checked first. Example: 9–13 and 14–18 at Tue 15:00 give Tue
			// 13:00, and at Tue 08:00 they give Mon 18:00.
			DateTime startTime = date.Date;
			for (int i = 0; i < 365; i++)
			{
				var intervals = this.GetWorkingIntervals(startTime).ToList();
				if (intervals.Count > 0)
				{
					// Only interval ends earlier than date count, and they are compared after being
					// placed on the day being checked.
					var ends = intervals.Select(t => startTime.Date + t.EndTime.TimeOfDay).Where(e => e < date).ToList();
					if (ends.Count > 0)
					{
						return ends.Max();
					}
				}
				startTime = startTime - timeSpan;
			}
			return date;
		}

		/// <summary>
		/// Получить конец рабочего времени
		/// </summary>
		/// <param name="date">Дата</param>
		/// <returns></returns>
		public DateTime GetWorkDayEnd(DateTime date)
		{
			TimeSpan timeSpan = new TimeSpan(1, 0, 0, 0);
			// Starts at date's own day and walks backward, so on a working day that day's latest
			// end comes back even when date is later.
			DateTime startTime = date.Date;
			for (int i = 0; i < 365; i++)
			{
				var intervals = this.GetWorkingIntervals(startTime).ToList();
				if (intervals.Count > 0)
				{
					return startTime.Date + intervals.Select(t => t.EndTime).Max().TimeOfDay;
				}
				startTime = startTime - timeSpan;
			}
			return date;
		}
	}
}
