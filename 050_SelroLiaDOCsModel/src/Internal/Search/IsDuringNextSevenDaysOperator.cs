/*
 * Matches dates in the seven days after today, leaving today out. Locally it compares dates. On
 * the server it uses the range from tomorrow's midnight, inclusive, to eight days ahead,
 * exclusive.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class IsDuringNextSevenDaysOperator : ComparisonDateTimeOperator
	{
		public IsDuringNextSevenDaysOperator()
		{
		}

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsDuringNextSevenDays;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				var firstDateTime = (DateTime) firstOperand;
				var firstDate = firstDateTime.Date;

				// Both comparisons are strict and use dates only; e.g. on day 10, days 11 to 17
				// match, while days 10 and 18 do not.
				return firstDate > DateTime.Today && firstDate < DateTime.Today.AddDays(8);
			}

			return false;
		}

		public override bool SupportsSecondOperand => false;

		public override string ToString()
		{
			return Texts.SevenDaysAfterOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			from.Second = ValueOperand.Create(DateTime.Today.AddDays(1));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			// Midnight eight days ahead, used as an exclusive bound, keeps all of the seventh day
			// inside the range.
			to.Second = ValueOperand.Create(DateTime.Today.AddDays(8));
		}
	}
}
