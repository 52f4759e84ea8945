/*
 * Splits a time span into consecutive calendar buckets (minutes, hours, days, Monday-based weeks,
 * months, quarters or years) and returns them as a list of TimeInterval values. Each collection
 * overload first reduces its input to one span, from the earliest StartTime to the latest EndTime.
 * That span is then bucketed either by the single-interval overload or inline, so gaps between the
 * inputs are still covered. The start is floored to its bucket boundary. An end lying exactly on a
 * boundary closes the last bucket there, unless it equals the start, in which case the bucket
 * containing that instant is still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References.Projects;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    public static class TimeMerger
    {
        /// <summary>
        /// One-day step. The day, week, month and quarter code adds it to a midnight to reach the
        /// following midnight.
        /// </summary>
        private static readonly TimeSpan Day = new TimeSpan(1, 0, 0, 0);

        public static IEnumerable<TimeInterval> GetIntervalsInMinutes(TimeInterval interval)
        {
            var tempIntervals = new List<TimeInterval>();

            var start = interval.StartTime;
            var finish = interval.EndTime;
            var finishAtMinuteStart = new DateTime(finish.Year, finish.Month, finish.Day, finish.Hour, finish.Minute, 0);

            var minute = new TimeSpan(0, 0, 1, 0);
            // This value comes from the (days, hours, minutes, seconds) constructor, so it is one
            // second long. Each minute bucket therefore runs from hh:mm:00 to hh:mm:59, and the
            // next bucket starts one second later.
            var millisecond = new TimeSpan(0, 0, 0, 1);

            var start1 = new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, 0);
            // Example: start 10:00:30 and finish 10:02:00 give finish1 10:02:00 and two buckets,
            // 10:00 and 10:01. A finish of 10:02:15 gives finish1 10:02:59 and adds a third bucket
            // for 10:02.
            var finish1 = start != finish && finish == finishAtMinuteStart ? finish : finishAtMinuteStart + minute - millisecond;

            var st = start1;
            var fin = start1 + minute - millisecond;

            while (fin <= finish1)
            {
                tempIntervals.Add(new TimeInterval(st, fin));
                st += minute;
                fin += minute;
            }

            return tempIntervals;
        }

        public static IEnumerable<TimeInterval> GetIntervalsInHours(IEnumerable<TimeInterval> timeIntervals)
        {
            // Materialises the input once so that Any, Min and Max do not each re-enumerate a lazy
            // sequence. An empty input returns an empty array.
            var intervals = timeIntervals as IList<TimeInterval> ?? timeIntervals.ToList();

            if (!intervals.Any())
            {
                return Array.Empty<TimeInterval>();
            }

            var start = intervals.Select(i => i.StartTime).Min();
            var end = intervals.Select(i => i.EndTime).Max();

            return GetIntervalsInHours(new TimeInterval(start, end));
        }

        public static IEnumerable<TimeInterval> GetIntervalsInHours(TimeInterval interval)
        {
            var tempIntervals = new List<TimeInterval>();

            var start = interval.StartTime;
            var finish = interval.EndTime;
            var finishAtHourStart = new DateTime(finish.Year, finish.Month, finish.Day, finish.Hour, 0, 0);

            var hour = new TimeSpan(0, 1, 0, 0);

            var start1 = new DateTime(start.Year, start.Month, start.Day, start.Hour, 0, 0);
            // Example: start 9:15 and finish 11:00 yield 9–10 and 10–11. A finish of 11:20 moves
            // finish1 to 12:00 and adds 11–12. A zero-length span at 9:00 yields the single bucket
            // 9–10.
            var finish1 = start != finish && finish == finishAtHourStart ? finish : finishAtHourStart + hour;

            var st = start1;
            var fin = start1 + hour;

            while (fin <= finish1)
            {
                tempIntervals.Add(new TimeInterval(st, fin));
                st += hour;
                fin += hour;
            }

            return tempIntervals;
        }

        public static IEnumerable<TimeInterval> GetIntervalsInDays(IEnumerable<TimeInterval> timeIntervals)
        {
            DateTime start;
            DateTime end;

            var intervals = timeIntervals as IList<TimeInterval> ?? timeIntervals?.ToList();

            // Unlike the other collection overloads, this one tolerates null. The null-conditional
            // ToList leaves intervals null, and the null test short-circuits before Any runs. Null
            // or empty input falls back to the current local day, giving one bucket.
            if (timeIntervals != null && intervals.Any())
            {
                start = intervals.Select(i => i.StartTime).Min();
                end = intervals.Select(i => i.EndTime).Max();
            }
            else
            {
                start = DateTime.Now.Date;
                end = start + Day;
            }

            return GetIntervalsInDays(new TimeInterval(start, end));
        }

        public static IEnumerable<TimeInterval> GetIntervalsInDays(TimeInterval interval)
        {
            var start = interval.StartTime;
            var finish = interval.EndTime;
            var tempIntervals = new List<TimeInterval>();

            var startDate = start.Date;
            // Exclusive limit: the end itself when it is exactly midnight and differs from start,
            // otherwise the next midnight. Example: 15:00 on one day to midnight two days later
            // gives two day buckets; one minute later gives three.
            var finishDate = start != finish && finish == finish.Date ? finish : finish.Date + Day;

            var st = startDate;
            var fin = startDate + Day;

            while (fin.Date <= finishDate.Date)
            {
                tempIntervals.Add(new TimeInterval(st, fin));
                st += Day;
                fin += Day;
            }

            return tempIntervals;
        }

        public static IEnumerable<TimeInterval> GetIntervalsInWeeks(IEnumerable<TimeInterval> timeIntervals)
        {
            var intervals = timeIntervals as IList<TimeInterval> ?? timeIntervals.ToList();

            if (!intervals.Any())
            {
                return Enumerable.Empty<TimeInterval>();
            }

            var start = intervals.Select(i => i.StartTime).Min();
            var finish = intervals.Select(i => i.EndTime).Max();

            return GetIntervalsInWeeks(new TimeInterval(start, finish));
        }

        public static IEnumerable<TimeInterval> GetIntervalsInWeeks(TimeInterval interval)
        {
            var tempIntervals = new List<TimeInterval>();

            var start = interval.StartTime;
            var finish = interval.EndTime;

            // Steps back to the Monday on or before start. DayOfWeek numbers Sunday as 0, so (dow
            // + 6) % 7 goes back 1 day from Tuesday and 6 days from Sunday.
            var startWeek = start.Date - TimeSpan.FromDays(start.DayOfWeek != DayOfWeek.Monday ? ((int)start.DayOfWeek + 6) % 7 : 0);
            // Otherwise the limit is the Monday after the end's week. A Wednesday end adds 4 days
            // to reach Sunday plus one Day, a Sunday end adds 0 + 1, and a Monday after midnight
            // adds 6 + 1.
            var finishWeek = start != finish && finish.DayOfWeek == DayOfWeek.Monday && finish == finish.Date
                ? finish
                : finish.Date
                  + TimeSpan.FromDays((int)finish.DayOfWeek > 0
                                          ? 7 - (int)finish.DayOfWeek
                                          : 0)
                  + Day;

            var week = new TimeSpan(7, 0, 0, 0);

            var st = startWeek;
            var fin = startWeek + week;

            while (fin <= finishWeek)
            {
                tempIntervals.Add(new TimeInterval(st, fin));
                st += week;
                fin += week;
            }

            return tempIntervals;
        }

        public static IEnumerable<TimeInterval> GetIntervalsInMounths(IEnumerable<TimeInterval> timeIntervals)
        {
            var tempIntervals = new List<TimeInterval>();
            var intervals = timeIntervals as IList<TimeInterval> ?? timeIntervals.ToList();

            if (!intervals.Any())
            {
                return tempIntervals;
            }

            var start = intervals.Select(i => i.StartTime).Min();
            var end = intervals.Select(i => i.EndTime).Max();

            var start1 = new DateTime(start.Year, start.Month, 1);
            var tempFinish = new DateTime(end.Year, end.Month, DateTime.DaysInMonth(end.Year, end.Month), 0, 0, 0)
                             + Day;
            // tempFinish is midnight on the first of the month after end's month, built as its
            // last day plus one Day. It is replaced by end itself when end is exactly midnight on
            // a first and differs from start.
            var finish1 = start != end && end == new DateTime(end.Year, end.Month, 1) ? end : tempFinish;

            var st = start1;

            var fin = new DateTime(st.Year, st.Month, DateTime.DaysInMonth(st.Year, st.Month), 0, 0, 0) + Day;

            var year = st.Year;
            var month = st.Month;

            while (fin <= finish1)
            {
                tempIntervals.Add(new TimeInterval(st, fin));

                // Month and year are tracked separately, so a December bucket rolls over to
                // January of the next year before the next bounds are rebuilt.
                if (month == 12)
                {
                    year++;
                    month = 1;
                }
                else
                {
                    month++;
                }

                st = new DateTime(year, month, 1);
                fin = new DateTime(year, month, DateTime.DaysInMonth(year, month), 0, 0, 0) + Day;
            }

            return tempIntervals;
        }

        public static IEnumerable<TimeInterval> GetIntervalsInQuarters(IEnumerable<TimeInterval> timeIntervals)
        {
            var tempIntervals = new List<TimeInterval>();
            var intervals = timeIntervals as IList<TimeInterval> ?? timeIntervals.ToList();

            if (!intervals.Any())
            {
                return tempIntervals;
            }

            var start = intervals.Select(i => i.StartTime).Min();
            var end = intervals.Select(i => i.EndTime).Max();

            var startQuarter = GetQuarterInterval(start);
            var finishQuarter = GetQuarterInterval(end);

            // An end exactly at a quarter's first instant, and after start, belongs to no bucket.
            // The last bucket therefore becomes the preceding quarter, wrapping from quarter 1
            // back to quarter 4 of the previous year.
            if (start != end && finishQuarter.StartTime == end)
            {
                var prevYear = end.Year;
                var prevQtr = GetQuarter(end) - 1;
                if (prevQtr < 1)
                {
                    prevYear--;
                    prevQtr = 4;
                }

                finishQuarter = GetQuarterInterval(prevYear, prevQtr);
            }

            var st = startQuarter.StartTime;
            var fin = startQuarter.EndTime;

            var year = st.Year;
            var month = st.Month;

            while (st < finishQuarter.EndTime)
            {
                tempIntervals.Add(new TimeInterval(st, fin));

                // Quarter starts are months 1, 4, 7 and 10. Only 10 + 3 = 13 passes the >= 12
                // test, which resets to January of the next year.
                month += 3;

                if (month >= 12)
                {
                    year++;
                    month = 1;
                }

                st = new DateTime(year, month, 1);
                fin = GetQuarterInterval(st).EndTime;
            }

            return tempIntervals;
        }

        /// <summary>
        /// Months 1–3, 4–6 and 7–9 map to quarters 1–3; every other month keeps the default 4.
        /// </summary>
        private static int GetQuarter(DateTime date)
        {
            var quarter = 4;

            var month = date.Month;

            if (month >= 1 && month <= 3)
            {
                quarter = 1;
            }
            else if (month >= 4 && month <= 6)
            {
                quarter = 2;
            }
            else if (month >= 7 && month <= 9)
            {
                quarter = 3;
            }

            return quarter;
        }

        private static TimeInterval GetQuarterInterval(DateTime date)
        {
            var quarter = GetQuarter(date);

            return GetQuarterInterval(date.Year, quarter);
        }

        /// <summary>
        /// Example: quarter 3 gives firstMonth (3 - 1) * 3 + 1 = 7 and lastMonth 9, ending at
        /// midnight on the first of month 10. Quarter 4 ends on January 1 of year + 1 through the
        /// added Day.
        /// </summary>
        private static TimeInterval GetQuarterInterval(int year, int quarter)
        {
            var firstMonth = (quarter - 1) * 3 + 1;
            var lastMonth = firstMonth + 2;

            var st = new DateTime(year, firstMonth, 1);

            var lastDay = DateTime.DaysInMonth(year, lastMonth);
            var fin = new DateTime(year, lastMonth, lastDay, 0, 0, 0) + Day;

            return new TimeInterval(st, fin);
        }

        public static IEnumerable<TimeInterval> GetIntervalsInYears(IEnumerable<TimeInterval> timeIntervals)
        {
            var tempIntervals = new List<TimeInterval>();
            var intervals = timeIntervals as IList<TimeInterval> ?? timeIntervals.ToList();

            if (!intervals.Any())
            {
                return tempIntervals;
            }

            var start = intervals.Select(i => i.StartTime).Min();
            var end = intervals.Select(i => i.EndTime).Max();

            var start1 = new DateTime(start.Year, 1, 1);
            // The limit is the end's own January 1 when end is exactly that instant and differs
            // from start; otherwise it is the next January 1, so a mid-year end covers its whole
            // year.
            var finish1 = start != end && end == new DateTime(end.Year, 1, 1)
                ? new DateTime(end.Year, 1, 1)
                : new DateTime(end.Year + 1, 1, 1, 0, 0, 0);

            var st = start1;
            var fin = new DateTime(st.Year + 1, 1, 1, 0, 0, 0);

            var year = st.Year;

            while (fin <= finish1)
            {
                tempIntervals.Add(new TimeInterval(st, fin));

                year++;

                st = new DateTime(year, 1, 1);
                fin = new DateTime(year + 1, 1, 1, 0, 0, 0);
            }

            return tempIntervals;
        }
    }
}
