/*
 * Matches exactly one calendar day built from the stored year, month and day values.
 */
using System;

namespace SelroLia.DOCs.References.WorkTime
{
	public class DateWorkingTime : WorkTimeReferenceObject
	{
		public override bool ContainsDate(DateTime date)
		{
			return date.Year == YearValue && date.Month == MonthValue && date.Day == DayOfMonthValue;
		}

		protected override DateTime GetStartDate()
		{
			// Throws if the stored values do not form a valid date.
			return new DateTime(YearValue, MonthValue, DayOfMonthValue);
		}

		internal DateWorkingTime(WorkTimeReference reference)
			: base(reference)
		{
		}
	}
}
