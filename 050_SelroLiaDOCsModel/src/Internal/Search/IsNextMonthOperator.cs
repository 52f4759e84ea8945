/*
 * Matches dates in the calendar month after the current one. Compare moves both the value and
 * today to the first of their month. The server range runs from the first of next month,
 * inclusive, to the first of the month after that, exclusive.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class IsNextMonthOperator : ComparisonDateTimeOperator
	{
		public IsNextMonthOperator()
		{
		}

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsNextMonth;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
                var firstDateTime = (DateTime)firstOperand;
                var firstDate = firstDateTime.Date;

                // Moving both sides to day 1 means AddMonths never has to clamp a day such as 31,
                // and the year rolls over when the current month is the twelfth.
                var firstDay = new DateTime(firstDate.Year, firstDate.Month, 1);
                var secondDay = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);

                return firstDay.Equals(secondDay);
			}

			return false;
		}

		public override bool SupportsSecondOperand => false;

		public override string ToString()
		{
			return Texts.NextMonthOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			// Same first-of-month step as the current-month operator, moved one month ahead.
			from.Second = ValueOperand.Create(DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(1));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			// AddMonths(2) from the first gives the exclusive end of next month.
			to.Second = ValueOperand.Create(DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(2));
		}
	}
}
