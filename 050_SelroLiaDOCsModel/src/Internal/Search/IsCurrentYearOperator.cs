/*
 * Matches dates in today's year. Locally it compares the Year property. On the server it uses the
 * range from 1 January of this year, inclusive, to 1 January of next year, exclusive.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class IsCurrentYearOperator : ComparisonDateTimeOperator
	{
		public IsCurrentYearOperator()
		{
		}

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsCurrentYear;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				var firstDateTime = (DateTime) firstOperand;

				// Only Year is read, so the time of day plays no part; non-DateTime operands yield
				// false.
				return firstDateTime.Year == DateTime.Today.Year;
			}

			return false;
		}

		public override bool SupportsSecondOperand => false;

		public override string ToString()
		{
			return Texts.CurrentYearOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			from.Second = ValueOperand.Create(new DateTime(DateTime.Today.Year, 1, 1));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			// Using next year's 1 January as an exclusive bound covers all of 31 December,
			// including its last seconds.
			to.Second = ValueOperand.Create(new DateTime(DateTime.Today.Year + 1, 1, 1));
		}
	}
}
