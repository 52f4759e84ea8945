/*
 * Matches dates inside the start/end range that fall a whole number of periods after the start
 * date. For a start of 1 January and a period of 3, 4 January matches (3 days) and 5 January does
 * not (4 days). The period value is cached and dropped on reload or when the Period parameter
 * changes.
 */
using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.References.WorkTime
{
	public class Periodical : WorkTimeReferenceObject
	{
		private int? _period;
		
		public int PeriodValue
		{
			get { return (_period ?? (_period = (int)Period)).Value; }
		}

		protected override void OnReloadObject(bool throwOnError, bool lockObject)
		{
			_period = null;

			base.OnReloadObject(throwOnError, lockObject);
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			if (p != null && p.ParameterInfo.Guid == FieldKeys.Period)
				_period = null;

			base.OnParameterChanged(p, oldValue);
		}

		public override bool ContainsDate(DateTime date)
		{
			var diff = (int)(date - StartDateValue).Days;

			// PeriodValue is tested first, so a zero period returns false before the modulo can
			// divide by zero.
			return PeriodValue != 0 && (date.Date >= StartDateValue) && (!IsEndDateSetValue || date.Date <= EndDateValue) &&
				(diff % PeriodValue == 0);
		}

		internal Periodical(WorkTimeReference reference)
			: base(reference)
		{
		}

		public Int32Parameter Period
		{
			get { return (Int32Parameter)this[FieldKeys.Period]; }
		}
	}
}
