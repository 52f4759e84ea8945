/*
 * Matches dates within the start/end range whose day of the month equals the stored value; a value
 * of 31 matches only 31-day months.
 */
using System;

namespace SelroLia.DOCs.References.WorkTime
{
	public class MonthelyObject : WorkTimeReferenceObject
	{
		public override bool ContainsDate(DateTime date)
		{
			return date.Date >= StartDateValue && (!IsEndDateSetValue || date.Date <= EndDateValue) &&
				date.Day == DayOfMonthValue;
		}

		internal MonthelyObject(WorkTimeReference reference)
			: base(reference)
		{
		}
	}
}
