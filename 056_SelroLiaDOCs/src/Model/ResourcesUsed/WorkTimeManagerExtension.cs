using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    /// <summary>
    /// Расширение класса WorkTimeManager.
    /// </summary>
    public static class WorkTimeManagerExtension
    {
        #region Методы

        /// <summary>
        /// Добавить к дате определенное количество рабочих дней.
        /// </summary>
        /// <param name="workTimeManager">Менеджер рабочего графика.</param>
        /// <param name="date">Значение, к которому необходимо прибавить рабочие дни.</param>
        /// <param name="days">Количество рабочих дней.</param>
        /// <param name="startOfDay">Флаг. True, если формат представление рабочего времени начаоло дня, иначе конец дня.</param>
        public static DateTime AddDaysToWorkDate(this WorkTimeManager workTimeManager, DateTime date, int days, bool startOfDay = true)
        {
            // A null manager, or zero or negative days, returns the date unchanged.
            if (workTimeManager == null || days < 1)
            {
                return date;
            }

            int counterLoop = 0;
            int counterWorkDay = 0;

            DateTime workDate = date;
            List<IWorkingInterval> intervals = workTimeManager.GetWorkingIntervals(workDate).ToList();

            // The loop stops after 1500 calendar days, so a calendar with too few working days
            // cannot loop forever. In that case the date reached may hold fewer working days than
            // requested.
            while (counterLoop < 1500 && counterWorkDay < days)
            {
                counterLoop++;

                // Устанавливаем следующий день.
                workDate = workDate.AddDays(1);
                intervals = workTimeManager.GetWorkingIntervals(workDate).ToList();

                if (intervals.Count > 0)
                    counterWorkDay++;
            }

            // If the last day examined has no intervals, the original date is returned. This
            // happens only when the loop limit is hit.
            if (!intervals.Any())
                return date;

            if(!startOfDay)
                return workDate.Date + intervals.Select(t => t.EndTime).Max().TimeOfDay;

            return workDate.Date + intervals.Select(t => t.StartTime).Min().TimeOfDay;                      
        }

        /// <summary>
        /// Вычесть из даты определенное количество рабочих дней.
        /// </summary>
        /// <param name="workTimeManager">Менеджер рабочего графика.</param>
        /// <param name="date">Значение, из которого вычитают рабочие дни.</param>
        /// <param name="days">Количество рабочих дней.</param>
        /// <param name="startOfDay">Флаг. True, если формат представление рабочего времени начаоло дня, иначе конец дня.</param>
        public static DateTime SubtractDaysFromWorkDate(this WorkTimeManager workTimeManager, DateTime date, int days, bool startOfDay = true)
        {
            if (workTimeManager == null || days < 1)
            {
                return date;
            }

            int counterLoop = 0;
            int counterWorkDay = 0;

            TimeSpan nextDay = new TimeSpan(1, 0, 0, 0);

            // Unlike the adding method, this method drops the time before stepping back. The
            // result always takes its time from the calendar's intervals.
            DateTime workDate = date.Date;

            List<IWorkingInterval> intervals = workTimeManager.GetWorkingIntervals(workDate).ToList();

            while (counterLoop < 1500 && counterWorkDay < days)
            {
                counterLoop++;
                
                // The loop steps back one calendar day at a time. The start day is not counted, so
                // 1 working day back from Monday gives Friday in a five-day week.
                workDate -= nextDay;
                intervals = workTimeManager.GetWorkingIntervals(workDate).ToList();

                if (intervals.Count > 0)
                    counterWorkDay++;
            }

            // The original date, with its time intact, is returned only when the loop limit is
            // hit.
            if (!intervals.Any())
                return date;

            if (!startOfDay)
                return workDate.Date + intervals.Select(t => t.EndTime).Max().TimeOfDay;

            return workDate.Date + intervals.Select(t => t.StartTime).Min().TimeOfDay;            
        }

        #endregion
    }
}
