/*
 * Extension methods that move a date forward or back by a number of working days, where a day
 * counts as working if the manager returns any working interval for it. The result is that day
 * placed at the earliest interval start or the latest interval end. Each search is capped at 1500
 * one-day steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    public static class WorkTimeManagerExt
    {
        /// <param name="startOfDay"> Крайний за днем объект считаем его началом ( 1.1 9:00 - 1.2 0:00)  </param>
        public static DateTime AddDaysToWorkDate(this WorkTimeManager workTimeManager, DateTime date, int days, bool startOfDay = true)
        {
            // A null manager or a non-positive day count returns the input unchanged.
            if (workTimeManager is null || days < 1)
                return date;

            var iterations = 0;
            var setDays = 0;
            var dt = date;

            List<IWorkingInterval> intervals = workTimeManager.GetWorkingIntervals(dt).ToList();

            // Example: from a Friday with days = 1 and an empty Saturday and Sunday, the loop
            // steps three times and stops on Monday with setDays = 1.
            while (iterations < 1500 && setDays < days)
            {
                iterations++;
                dt = dt.AddDays(1);
                intervals = workTimeManager.GetWorkingIntervals(dt).ToList();
                if (intervals.Count > 0)
                    setDays++;
            }

            // If the cap is hit while the last checked day is empty, the original date is
            // returned.
            if (!intervals.Any()) return date;
            return startOfDay ? dt.Date + intervals.Select(t => t.StartTime).Min().TimeOfDay : dt.Date + intervals.Select(t => t.EndTime).Max().TimeOfDay;
        }

        public static DateTime SubtractDaysFromWorkDate(this WorkTimeManager workTimeManager, DateTime date, int days, bool startOfDay = true)
        {
            if (workTimeManager is null || days < 1)
                return date;

            var iterations = 0;
            var setDays = 0;
            TimeSpan timeToWork = new TimeSpan(1, 0, 0, 0);
            // Unlike AddDaysToWorkDate, stepping starts from midnight of the input date; each step
            // subtracts one whole day.
            var dt = date.Date;

            List<IWorkingInterval> intervals = workTimeManager.GetWorkingIntervals(dt).ToList();

            while (iterations < 1500 && setDays < days)
            {
                iterations++;
                dt -= timeToWork;
                intervals = workTimeManager.GetWorkingIntervals(dt).ToList();
                if (intervals.Count > 0)
                    setDays++;
            }

            // If the cap is hit while the last checked day is empty, the original date is
            // returned.
            if (!intervals.Any()) return date;
            return startOfDay ? dt.Date + intervals.Select(t => t.StartTime).Min().TimeOfDay : dt.Date + intervals.Select(t => t.EndTime).Max().TimeOfDay;
        }
    }
}
