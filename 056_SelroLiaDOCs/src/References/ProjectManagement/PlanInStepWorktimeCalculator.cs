/*
 * Converts between calendar dates and counts of planning steps, whose length comes from a unit and
 * falls back to one day, using the working intervals of a WorkTimeManager and, in some overloads,
 * per-day overrides from a change collection. Round and its four wrappers align a date to step
 * boundaries counted from the Monday of the ISO first week of the date's year. RoundStartDate and
 * RoundEndDate turn a date into the closed window of its step, and GetWorkingIntervalsEx yields
 * the manager's intervals that overlap that window. Task start, end and duration methods count
 * steps holding any working time, while the span conversions add up the lengths of those overlaps.
 * Search loops stop after 365 steps without working time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.References.ProjectManagement
{
    public static class PlanInStepWorktimeCalculator
    {
        /// <summary>
        /// Walks forward one step at a time from the step holding date and returns the earliest
        /// start among the working intervals overlapping the first step that has any. The start is
        /// that of the whole interval, not clipped to the step. After 365 empty steps the unchanged
        /// date is returned.
        /// </summary>
        public static DateTime GetWorkStepStart(WorkTimeManager manager, DateTime date, Unit planStepUnit)
        {
            var start = date.Floor(planStepUnit);
            for (int i = 0; i < 365; i++)
            {
                // ToList runs the lazy sequence once for both the Count test and Min.
                var intervals = GetWorkingIntervalsEx(manager, start, planStepUnit, false).ToList();
                if (intervals.Count > 0)
                    return intervals.Min(x => x.intersectionInterval.Start);

                start = start.Add(1.FromSteps(planStepUnit));
            }

            return date;
        }

        /// <summary>
        /// Mirror of GetWorkStepStart: walks backward step by step and returns the latest end of
        /// the whole working intervals in the first step that has any, or date after 365 empty
        /// steps.
        /// </summary>
        public static DateTime GetWorkStepEnd(WorkTimeManager manager, DateTime date, Unit planStepUnit)
        {
            var start = date.Floor(planStepUnit);
            for (int i = 0; i < 365; i++)
            {
                var intervals = GetWorkingIntervalsEx(manager, start, planStepUnit, false).ToList();
                if (intervals.Count > 0)
                    return intervals.Max(x => x.intersectionInterval.End);

                start -= 1.FromSteps(planStepUnit);
            }

            return date;
        }

        /// <summary>
        /// Counts duration working steps backward from endTime, then keeps stepping back to the
        /// nearest earlier working step and returns it. With daily steps, a working endTime and
        /// duration 1, endTime's step is counted, so the result is the working step before it, at
        /// the same time of day.
        /// </summary>
        public static DateTime CalcTaskStartTime(WorkTimeManager manager, DateTime endTime, int duration, Unit planStepUnit)
        {
            // With no work time, or none before endTime, the result is plain step arithmetic with
            // no calendar applied.
            if (manager.IsEmpty || !manager.ExistWorkDaysLessThan(endTime))
                return endTime.Add((-duration).FromSteps(planStepUnit));

            // A negative duration is handled by counting forward instead. The two methods call
            // each other only with a positive duration, so they do not recurse further.
            if (duration < 0)
                return CalcTaskEndTime(manager, endTime, -duration, planStepUnit);

            try
            {
                var start = endTime;

                while (duration > 0)
                {
                    if (GetWorkingIntersections(manager, start, planStepUnit).Any())
                        --duration;

                    start = start.Add((-1).FromSteps(planStepUnit));
                }

                // This second loop leaves the result on a working step even when the steps just
                // before the counted ones have no working time.
                while (!GetWorkingIntersections(manager, start, planStepUnit).Any())
                {
                    start = start.Add((-1).FromSteps(planStepUnit));
                }

                return start;
            }
            catch (ArgumentOutOfRangeException e)
            {
                // Stepping past DateTime.MinValue or MaxValue throws ArgumentOutOfRangeException,
                // which is reported as running out of work time.
                throw new InvalidOperationException(Resources.Strings.Messages.WorkTimeIsOverError, e);
            }
        }

        /// <summary>
        /// Counts duration working steps forward from startTime and then skips ahead to the next
        /// working step. With daily steps and no working time on Saturday or Sunday, a Friday start
        /// with duration 1 counts Friday, steps to Saturday, then skips to Monday, which is
        /// returned.
        /// </summary>
        public static DateTime CalcTaskEndTime(WorkTimeManager manager, DateTime startTime, int duration, Unit planStepUnit)
        {
            if (manager.IsEmpty || !manager.ExistWorkDaysMoreThan(startTime))
            {
                return startTime.Add(duration.FromSteps(planStepUnit));
            }

            if (duration < 0)
                return CalcTaskStartTime(manager, startTime, -duration, planStepUnit);

            try
            {
                var endTime = startTime;

                while (duration > 0)
                {
                    if (GetWorkingIntersections(manager, endTime, planStepUnit).Any())
                        --duration;

                    endTime = endTime.Add(1.FromSteps(planStepUnit));
                }
                while (!GetWorkingIntersections(manager, endTime, planStepUnit).Any())
                {
                    endTime = endTime.Add(1.FromSteps(planStepUnit));
                }

                return endTime;
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new InvalidOperationException(Resources.Strings.Messages.WorkTimeIsOverError, e);
            }
        }

        /// <summary>
        /// Change-aware end date. In each round it computes the plain end from startDate and
        /// compares it with the nearest change day. If the change comes later, the plain end
        /// stands. Otherwise the working steps before the change and the change day itself are
        /// deducted, and counting resumes one step after the change.
        /// </summary>
        public static DateTime CalcTaskEndTime(WorkTimeManager manager, DateTime startDate, int duration, Unit planStepUnit, IWorkTimeChangeCollection changeCollection)
        {
            if (changeCollection is null)
            {
                return CalcTaskEndTime(manager, startDate, duration, planStepUnit);
            }

            startDate = startDate.Floor(planStepUnit);
            IWorkTimeChange nextChange = null;
            if (duration == 0)
            {
                return startDate;
            }

            while (duration > 0)
            {
                // A plain result equal to startDate means nothing could be counted, so it is
                // treated as no result.
                var minCalculateEndDate = CalcTaskEndTime(manager, startDate, duration, planStepUnit);
                if (minCalculateEndDate == startDate)
                {
                    minCalculateEndDate = DateTime.MaxValue;
                }

                var minChangeDate = DateTime.MaxValue;
                nextChange = changeCollection.GetNearestChangeDay(startDate);

                if (nextChange is not null)
                {
                    minChangeDate = nextChange.Date.Floor(planStepUnit);
                }

                // With neither a computable end nor a change ahead, there is no end date.
                if (minChangeDate == DateTime.MaxValue && minCalculateEndDate == DateTime.MaxValue)
                {
                    return DateTime.MaxValue;
                }

                // The change lies beyond the plain end, so it cannot affect the result.
                if (minChangeDate > minCalculateEndDate)
                {
                    return minCalculateEndDate;
                }

                if (minChangeDate > startDate)
                {
                    // Working steps up to the last tick before the change day are deducted, so the
                    // change day itself is not counted twice.
                    duration -= CalcDurationInDays(manager, startDate, minChangeDate.AddTicks(-1), planStepUnit);
                }

                // A change day marked as a workday counts as exactly one step, whatever its
                // intervals.
                if (nextChange is not null && nextChange.IsWorkDay)
                {
                    duration -= 1;
                }

                // When the budget runs out on a change day, the end is that day at the latest end
                // time of its intervals.
                if (nextChange is not null && duration == 0)
                {
                    var endTime = nextChange.WorkTimeIntervals.Max(i => i.EndTime).TimeOfDay;
                    return nextChange.Date.Add(endTime);
                }

                // Resumes one step after the change day's midnight.
                startDate = minChangeDate.Date.Add(1.FromSteps(planStepUnit));
            }

            return DateTime.MaxValue;
        }

        /// <summary>
        /// Counts working steps from startDate to endDate. Each change day counts as one if it is a
        /// workday and zero if not, and the plain count covers the stretches between change days.
        /// </summary>
        public static int CalcDurationInDays(WorkTimeManager manager, DateTime startDate, DateTime endDate, Unit planStepUnit, IWorkTimeChangeCollection changeCollection)
        {
            if (changeCollection is null)
            {
                return CalcDurationInDays(manager, startDate, endDate, planStepUnit);
            }

            int workDayDuration = 0;
            while (startDate < endDate)
            {
                var minChangeDate = DateTime.MaxValue;
                var nextChange = changeCollection.GetNearestChangeDay(startDate);
                if (nextChange is not null)
                {
                    minChangeDate = nextChange.Date.Floor(planStepUnit);
                }

                // No change falls on or before endDate's day, so the plain count covers the rest.
                if (endDate.Date < minChangeDate)
                {
                    workDayDuration += CalcDurationInDays(manager, startDate, endDate, planStepUnit);
                    return workDayDuration;
                }

                if (startDate.Date < minChangeDate)
                {
                    // The stretch before the change ends one tick before it, which keeps the
                    // change day out of the plain count.
                    workDayDuration += CalcDurationInDays(manager, startDate, minChangeDate.AddTicks(-1), planStepUnit);
                }

                if (nextChange is not null && nextChange.IsWorkDay)
                {
                    workDayDuration++;
                }

                // Stops once the change is on endDate's day, since nothing after it is in range.
                if (minChangeDate == endDate.Date)
                {
                    return workDayDuration;
                }

                startDate = minChangeDate.Add(1.FromSteps(planStepUnit));
            }

            return workDayDuration;
        }

        public static int CalcDurationInDays(WorkTimeManager manager, DateTime startTime, DateTime endTime, Unit planStepUnit)
            => CalcDurationInDays(manager, startTime, endTime, planStepUnit, false);

        /// <summary>
        /// Counts working steps between startTime and endTime. Sub-day steps round the summed
        /// working time, whole-day steps count the distinct steps touched. isFloor rounds down and
        /// widens endTime by one tick, and the default rounds up.
        /// </summary>
        internal static int CalcDurationInDays(WorkTimeManager manager, DateTime startTime, DateTime endTime, Unit planStepUnit, bool isFloor)
        {
            if (manager.IsEmpty)
                return 0;

            var workingIntervals = manager.GetWorkingIntervals(startTime, isFloor ? endTime.AddTicks(1) : endTime, null);
            if (workingIntervals.IsNullOrEmpty())
                return 0;

            var ids = workingIntervals.Where(o => o.Duration != TimeSpan.Zero);
            if (ids.IsNullOrEmpty())
                return 0;

            // A step shorter than a day is measured by time, a step of a day or longer by calendar
            // steps.
            if (1.FromSteps(planStepUnit).Days == 0)
            {
                // Kahan summation limits rounding drift. With hourly steps and intervals of 3h and
                // 4.5h the sum is 7.5, which gives 8 by default or 7 with isFloor.
                var sumMinutes = ids.Select(x => ToSteps(x.Duration, planStepUnit)).KahanSum();
                return isFloor ? (int)Math.Floor(sumMinutes) : (int)Math.Ceiling(sumMinutes);
            }

            // Daily example: intervals on Monday, two on Tuesday and Wednesday floor to 3 distinct
            // steps, or 2 with isFloor.
            return ids.Select(o => o.StartTime.Floor(planStepUnit)).Distinct().Count() - (isFloor ? 1 : 0);
        }


        /// <summary>
        /// Finds how many working steps are needed, starting at startDate, to cover timeSpan of
        /// working time. Each step that consumes time counts once, so the result is rounded up: 10h
        /// at 8h per step leaves 2h after the first step and goes below zero on the second, giving
        /// 2.
        /// </summary>
        public static int ConvertTimeSpanToDays(WorkTimeManager manager, DateTime startDate, TimeSpan timeSpan, Unit planStepUnit)
        {
            var currrentDate = startDate;
            var currentTimeSpan = timeSpan;
            var days = 0;

            if (manager.IsEmpty || timeSpan == TimeSpan.Zero)
                return days;

            var continueCount = 0;
            while (currentTimeSpan > TimeSpan.Zero)
            {
                var prevTimeSpan = currentTimeSpan;

                // With limitFromStart, the first step only counts working time from startDate
                // onward. Later steps begin on step boundaries and are counted whole.
                var intervals = GetWorkingIntervalsEx(manager, currrentDate, planStepUnit, true);
                // The lambda's compound assignment only returns r minus the length, so this is a
                // running subtraction.
                currentTimeSpan = intervals.Aggregate(currentTimeSpan, (r, next) => r -= next.intersectionInterval.Length);

                if (prevTimeSpan > currentTimeSpan)
                {
                    days++;
                    continueCount = 0;
                }
                else
                {
                    continueCount++;
                    // Gives up after more than 365 consecutive steps without working time,
                    // returning the steps counted so far.
                    if (continueCount > 365)
                    {
                        break;
                    }
                }

                currrentDate = currrentDate.Floor(planStepUnit).Add(1.FromSteps(planStepUnit));
            }

            return days;
        }

        /// <summary>
        /// Adds up the working time of the next days working steps from startDate, with the first
        /// step counted from startDate itself. Steps without working time are not counted, and a
        /// zero or negative days returns zero. Two steps of 8h each give 16h.
        /// </summary>
        public static TimeSpan ConvertDaysToTimeSpan(WorkTimeManager manager, DateTime startDate, int days, Unit planStepUnit)
        {
            var currentDays = days;
            var currrentDate = startDate;
            var prevTimeSpan = TimeSpan.Zero;
            var timeSpan = TimeSpan.Zero;

            if (manager.IsEmpty || days == 0)
                return timeSpan;

            var continueCount = 0;
            while (currentDays > 0)
            {
                var intervals = GetWorkingIntervalsEx(manager, currrentDate, planStepUnit, true);
                timeSpan += intervals.Select(x => x.intersectionInterval.Length).Aggregate(TimeSpan.Zero, (x, y) => x + y);

                currrentDate = currrentDate.Floor(planStepUnit).Add(1.FromSteps(planStepUnit));

                // A step counts only if it added working time. The loop stops after more than 365
                // consecutive empty steps.
                if (timeSpan != prevTimeSpan)
                {
                    currentDays--;
                    prevTimeSpan = timeSpan;
                    continueCount = 0;
                }
                else
                {
                    continueCount++;
                    if (continueCount > 365)
                    {
                        break;
                    }
                }
            }

            return timeSpan;
        }

        /// <summary>
        /// With planInDays, true if the step holding dateTime has any working time. Otherwise, true
        /// if some interval returned for dateTime spans its time of day, both ends inclusive,
        /// comparing times of day only.
        /// </summary>
        public static bool IsIncludedInWorkingInterval(WorkTimeManager manager, DateTime dateTime, bool planInDays = false, Unit planStepUnit = null)
        {
            if (planInDays)
                return GetWorkingIntersections(manager, dateTime, planStepUnit).Any();

            var timeOfDay = dateTime.TimeOfDay;
            return manager.GetWorkingIntervals(dateTime).Any(interval => interval.StartTime.TimeOfDay <= timeOfDay &&
                                                                               interval.EndTime.TimeOfDay >= timeOfDay);
        }

        public static bool IsIncludedInWorkingInterval(WorkTimeManager manager, DateTime dateTime, IWorkTimeChangeCollection changeCollection, bool planInDays = false, Unit planStepUnit = null)
        {
            if (changeCollection is null)
            {
                return IsIncludedInWorkingInterval(manager, dateTime, planInDays, planStepUnit);
            }

            // Here the check uses intervals clipped to the step holding dateTime rather than the
            // manager's raw intervals.
            var intervals = PlanInStepWorktimeCalculator.GetWorkingIntersections(manager, dateTime, planStepUnit);

            if (planInDays)
            {
                return intervals.Any();
            }

            var timeOfDay = dateTime.TimeOfDay;

            return intervals.Any(interval => interval.Start.TimeOfDay <= timeOfDay && interval.End.TimeOfDay >= timeOfDay);
        }

        /// <summary>
        /// Working time inside the full step window holding date, clipped to the window, with
        /// zero-length pieces dropped.
        /// </summary>
        static IEnumerable<DateTimeInterval> GetWorkingIntersections(WorkTimeManager manager, DateTime date, Unit planStepUnit)
        {
            return GetWorkingIntervalsEx(manager, date, planStepUnit, false, true)
                .Select(x => x.intersectionInterval)
                .Where(x => x.Length != TimeSpan.Zero);
        }

        static IEnumerable<(IWorkingInterval interval, DateTimeInterval intersectionInterval)> GetWorkingIntervalsEx(WorkTimeManager manager, DateTime date, Unit planStepUnit, bool limitFromStart)
        {
            return GetWorkingIntervalsEx(manager, date, planStepUnit, limitFromStart, limitFromStart);
        }

        /// <summary>
        /// For daily steps, where tick divisibility and the ISO origin agree, both branches give
        /// the midnight that starts the step holding startDate.
        /// </summary>
        internal static DateTime RoundStartDate(DateTime startDate, Unit planStepUnit)
        {
            var step = 1.FromSteps(planStepUnit);
            // DateTime ticks are never negative, so this holds only when startDate is an exact
            // multiple of the step.
            if (startDate.Ticks % step.Ticks <= 0)
            {
                return startDate.CeilingWithoutStep(planStepUnit);
            }

            return startDate.Floor(planStepUnit);
        }

        /// <summary>
        /// Gives the last millisecond of the step holding endDate. An aligned date is ceiled to
        /// itself and has a step added, and an unaligned one is floored and has a step added. For
        /// daily steps, 10:30 on any day becomes 23:59:59.999 of that day.
        /// </summary>
        internal static DateTime RoundEndDate(DateTime endDate, Unit planStepUnit)
        {
            var step = 1.FromSteps(planStepUnit);
            if (endDate.Ticks % step.Ticks <= 0)
            {
                return endDate.Ceiling(planStepUnit);
            }

            return endDate.FloorDateWithStep(planStepUnit);
        }

        /// <summary>
        /// Builds the closed window of date's step, or from date itself to the step's end when
        /// limitFromStart is set. It visits each calendar day from the window's first day and
        /// yields every manager interval for that day that overlaps the window, either clipped or
        /// whole. The sequence is lazy, so every enumeration queries the manager again.
        /// </summary>
        static IEnumerable<(IWorkingInterval interval, DateTimeInterval intersectionInterval)> GetWorkingIntervalsEx(WorkTimeManager manager, DateTime date, Unit planStepUnit, bool limitFromStart, bool useIntersectionInterval)
        {
            var dateStart = !limitFromStart
                ? RoundStartDate(date, planStepUnit)
                : date;
            var dateEnd = RoundEndDate(date, planStepUnit);
            var interval = new DateTimeInterval(dateStart, dateEnd, true, true);

            var start = dateStart.Date;
            while (start < dateEnd)
            {
                foreach (var item in manager.GetWorkingIntervals(start))
                {
                    // Working intervals are placed on the day being visited before they are
                    // intersected with the window.
                    var workingInteval = WorkTimeManager.FromWorkingInterval(start, item);
                    var intersectionInterval = workingInteval.Intersection(interval);
                    if (intersectionInterval is null)
                        continue;

                    yield return (item, useIntersectionInterval ? intersectionInterval.Value : workingInteval);
                }

                start = start.AddDays(1);
            }
        }

        /// <summary>
        /// Converts a time span to a fractional number of steps of unit. A null or unrecognised
        /// unit gives whole days, truncated, so 36h gives 1.
        /// </summary>
        public static double ToSteps(TimeSpan time, Unit unit)
        {
            if (unit is null)
                return (int)time.TotalDays;

            var classStepGuid = new Guid("ae2936ac-63f5-498b-a541-93b9e93a5c50");

            if (!unit.Class.IsInherit(classStepGuid))
                return (int)time.TotalDays;

            var baseUnit = unit.Class.GetBaseUnit();
            if (baseUnit?.SystemFields.Guid != new Guid("0c411156-c8f9-4d38-be5f-d3dba8750dad"))
                return (int)time.TotalDays;

            // Passes the span's total seconds as a value in the base unit and converts it into
            // unit.
            return UnitReference.Convert(time.TotalSeconds, baseUnit, unit);
        }

        public static TimeSpan FromSteps(this int steps, Unit unit)
        {
            // A null unit counts each step as one day; an unrecognised unit always yields one day,
            // whatever the step count.
            if (unit is null)
                return TimeSpan.FromDays(steps);

            var classStepGuid = new Guid("ae2936ac-63f5-498b-a541-93b9e93a5c50");

            if (!unit.Class.IsInherit(classStepGuid))
                return TimeSpan.FromDays(1);

            var baseUnit = unit.Class.GetBaseUnit();
            if (baseUnit?.SystemFields.Guid != new Guid("0c411156-c8f9-4d38-be5f-d3dba8750dad"))
                return TimeSpan.FromDays(1);

            // Converts steps from unit into the base unit and reads the result as seconds.
            return TimeSpan.FromSeconds(UnitReference.Convert(steps, unit, baseUnit));
        }

        public static DateTime Floor(this DateTime date, Unit planStepUnit)
        {
            return Round(date, planStepUnit, false, false);
        }

        internal static DateTime FloorDateWithStep(this DateTime date, Unit planStepUnit)
        {
            return Round(date, planStepUnit, false, true);
        }

        public static DateTime Ceiling(this DateTime date, Unit planStepUnit)
        {
            return Round(date, planStepUnit, true, true);
        }

        internal static DateTime CeilingWithoutStep(this DateTime date, Unit planStepUnit)
        {
            return Round(date, planStepUnit, true, false);
        }

        /// <summary>
        /// Snaps date to a multiple of one step counted from the ISO week-year origin, down or up.
        /// With addStep it then moves to the last millisecond of the step that starts there, so
        /// Ceiling of an unaligned date lands at the end of the following step.
        /// </summary>
        static DateTime Round(DateTime date, Unit planStepUnit, bool isCeiling, bool addStep)
        {
            // Dates in early January can fall before this origin, which gives negative ticks.
            // Math.Floor and Math.Ceiling still round those toward the correct step.
            var begining = DateTimeHelper.Iso8601.GetMondayOfFirstWeekOfYear(date.Year).Date;

            var step = 1.FromSteps(planStepUnit);
            var ticks = (date - begining).Ticks;
            var stepTicks = step.Ticks;
            var stepsCount = ticks / (double)stepTicks;
            var roundedTicks = (long)(isCeiling ? Math.Ceiling(stepsCount) : Math.Floor(stepsCount)) * stepTicks;

            var rounded = begining.AddTicks(roundedTicks);
            if (addStep)
            {
                // Subtracting a millisecond keeps the result inside the step instead of on the
                // next boundary.
                rounded = rounded.Add(step).AddMilliseconds(-1);
            }

            return rounded;
        }
    }
}
