/*
 * Matches dates in the seven calendar days before today, both when comparing a value directly and
 * when building a from/to pair of search terms.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class IsDuringPreviousSevenDaysOperator : ComparisonDateTimeOperator
	{
		public IsDuringPreviousSevenDaysOperator()
		{
		}

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsDuringPreviousSevenDays;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				var firstDateTime = (DateTime) firstOperand;
				var firstDate = firstDateTime.Date;

				// Time of day is dropped, so with today the 10th, the 3rd through the 9th match
				// and today never does.
				return firstDate < DateTime.Today && firstDate > DateTime.Today.AddDays(-8);
			}
			return false;
		}

		public override bool SupportsSecondOperand => false;

		public override string ToString()
		{
			return Texts.SevenDaysBeforeOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			// Together with the "less than today" bound, this gives the same range as Compare.
			from.Second = ValueOperand.Create(DateTime.Today.AddDays(-7));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			to.Second = ValueOperand.Create(DateTime.Today);
		}
	}
}
