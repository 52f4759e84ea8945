/*
 * Matches dates within the start/end range on one weekday, compared by DayOfWeek's integer value,
 * where Sunday is 0 and Saturday is 6.
 */
using System;

namespace SelroLia.DOCs.References.WorkTime
{
	public class WeeklyObject : WorkTimeReferenceObject
	{
		public override bool ContainsDate(DateTime date)
		{
			return date.Date >= StartDateValue && (!IsEndDateSetValue || date.Date <= EndDateValue) &&
				((int)date.DayOfWeek == DayOfWeekValue);
		}

		internal WeeklyObject(WorkTimeReference reference)
			: base(reference)
		{
		}
	}
}
