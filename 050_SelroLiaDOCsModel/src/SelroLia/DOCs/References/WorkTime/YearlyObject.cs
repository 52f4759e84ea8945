/*
 * Yearly work time entry that matches the same month and day each year between its start date and,
 * if set, its end date.
 */
using System;

namespace SelroLia.DOCs.References.WorkTime
{
    public class YearlyObject : WorkTimeReferenceObject
    {
        public override bool ContainsDate(DateTime date) =>
            StartDateValue <= date.Date && (!IsEndDateSetValue || date.Date <= EndDateValue)
            && date.Month == MonthValue && date.Day == DayOfMonthValue;

        internal YearlyObject(WorkTimeReference reference) : base(reference) 
        {
        }
    }
}
