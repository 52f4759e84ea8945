/*
 * Decides whether a date-time falls in the hour before now. Compare works on the time of day
 * alone. The server range covers the hour that ends at the current second.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class IsDuringPreviousHourOperator : ComparisonDateTimeOperator
	{
		public IsDuringPreviousHourOperator()
		{
		}

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsDuringPreviousHour;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				var firstDateTime = (DateTime)firstOperand;
				// The date is ignored. E.g. now 10:20 and value 9:40 gives 40 minutes, positive
				// with Hours 0, so it matches; a value of exactly 9:20 gives Hours 1, so it does
				// not.
				var different = DateTime.Now.TimeOfDay - firstDateTime.TimeOfDay;

				return different.Ticks > 0 && different.Hours == 0;
			}

			return false;
		}

		public override bool SupportsSecondOperand => false;

		public override string ToString()
		{
			return Texts.LastHourOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			var now = DateTime.Now;

			from.Operation = OperationType.GreaterThanOrEqual;
			// Rebuilding the time from its parts drops milliseconds, so at 10:20:15.700 the
			// inclusive lower bound is 9:20:15.
			from.Second = ValueOperand.Create(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second).AddHours(-1));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			var now = DateTime.Now;

			to.Operation = OperationType.LessThan;
			// The exclusive upper bound is the current whole second, so a value stamped within the
			// current second falls outside.
			to.Second = ValueOperand.Create(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second));
		}
	}
}
