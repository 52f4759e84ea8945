/*
 * Decides whether a date-time falls in the coming hour. Compare works on the time of day alone.
 * The server range is built from the current time cut down to the full hour.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class IsDuringNextHourOperator : ComparisonDateTimeOperator
	{
		public IsDuringNextHourOperator()
		{
		}

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsDuringNextHour;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				var firstDateTime = (DateTime)firstOperand;
				// Only TimeOfDay values are subtracted, so the date is ignored. E.g. now 10:20 and
				// value 10:50 gives 30 minutes, a positive value with Hours 0, so it matches;
				// value 11:30 gives Hours 1, so it does not.
				var different = firstDateTime.TimeOfDay - DateTime.Now.TimeOfDay;

				return different.Ticks > 0 && different.Hours == 0;
			}

			return false;
		}

		public override bool SupportsSecondOperand => false;

		public override string ToString()
		{
			return Texts.NextHourOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			var now = DateTime.Now;

			from.Operation = OperationType.GreaterThanOrEqual;
			// Minutes and seconds are dropped before adding, so at 10:20 the inclusive lower bound
			// is 11:00.
			from.Second = ValueOperand.Create(new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddHours(1));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			var now = DateTime.Now;

			to.Operation = OperationType.LessThan;
			// Uses the same truncation plus two hours, so at 10:20 the exclusive upper bound is
			// 12:00.
			to.Second = ValueOperand.Create(new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddHours(2));
		}
	}
}
