/*
 * Wraps a work-time object so that it reports a raised priority. Dates, intervals and ContainsDate
 * pass straight through to the wrapped object; only PriorityValue adds the extra amount given at
 * construction.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.Model.References.WorkTime
{
	public class WorkTimeReferenceObjectChange : IWorkTimeObject
	{
		private readonly WorkTimeReferenceObject _workTimeReferenceObject;
		private readonly int _additionalPriority;

		public WorkTimeReferenceObjectChange( WorkTimeReferenceObject workTimeReferenceObject, int additionalPriority )
		{
			_workTimeReferenceObject = workTimeReferenceObject;
			_additionalPriority = additionalPriority;
		}

		public DateTime StartDate => _workTimeReferenceObject.StartDate;

		public IEnumerable<IWorkingInterval> WorkTimeIntervals => _workTimeReferenceObject.WorkTimeIntervals;

		/// <summary>
		/// Adds the fixed extra amount to the integer value of the wrapped object's Priority; a
		/// priority of 10 with an extra 5 gives 15.
		/// </summary>
		public int PriorityValue => _workTimeReferenceObject.Priority.GetInt32() + _additionalPriority;

		public bool ContainsDate( DateTime date )
		{
			return _workTimeReferenceObject.ContainsDate( date );
		}
	}
}
