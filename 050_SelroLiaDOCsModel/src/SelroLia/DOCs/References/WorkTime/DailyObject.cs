/*
 * Matches every date from the start date to the end date, with the end bound applied only when one
 * is set.
 */
using System;

namespace SelroLia.DOCs.References.WorkTime
{
	public class DailyObject : WorkTimeReferenceObject
	{
		public override bool ContainsDate(DateTime date)
		{
			return date.Date >= StartDateValue && (!IsEndDateSetValue || date.Date <= EndDateValue);
		}

		internal DailyObject(WorkTimeReference reference)
			: base(reference)
		{
		}
	}
}
