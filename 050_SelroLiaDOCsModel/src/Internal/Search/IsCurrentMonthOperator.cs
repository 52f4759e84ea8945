/*
 * Matches dates in the current calendar month. Compare checks the year and month against today.
 * The server range runs from the first of this month, inclusive, to the first of next month,
 * exclusive.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class IsCurrentMonthOperator : ComparisonDateTimeOperator
	{
		public IsCurrentMonthOperator()
		{
		}

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsCurrentMonth;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				var firstDateTime = (DateTime) firstOperand;

				// The year is checked as well, so the same month of another year does not match;
				// non-DateTime operands never match.
				if(firstDateTime.Year == DateTime.Today.Year)
				{
					return firstDateTime.Month == DateTime.Today.Month;
				}
			}

			return false;
		}

		public override bool SupportsSecondOperand => false;

		public override string ToString()
		{
			return Texts.CurrentMonthOperation;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			// Today minus (Day - 1) days is the first of the month; e.g. day 17 gives
			// AddDays(-16).
			from.Second = ValueOperand.Create(DateTime.Today.AddDays(1 - DateTime.Today.Day));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			// Starting from day 1, AddMonths(1) lands on the first of the next month, and the year
			// rolls over after the twelfth month.
			to.Second = ValueOperand.Create(DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(1));
		}
	}
}
