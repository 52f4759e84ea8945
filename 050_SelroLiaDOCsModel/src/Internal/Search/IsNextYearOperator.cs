/*
 * Matches dates in the calendar year after the current one. Compare checks only the year.
 * FillFromTerm and FillToTerm give the server a half-open range, from 1 January of next year up to
 * but not including 1 January of the year after.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	class IsNextYearOperator : ComparisonDateTimeOperator
	{
		#region Constructors

		public IsNextYearOperator()
		{
		}

		#endregion

		#region Base Members

		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.IsNextYear; }
		}

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				DateTime value = (DateTime)firstOperand;

				// Any time on any date in that year matches. Non-DateTime operands give false.
				return value.Year == DateTime.Today.Year + 1;
			}

			return false;
		}

		public override bool SupportsSecondOperand
		{
			get { return false; }
		}

		public override string ToString()
		{
			return Texts.NextYearOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			from.Second = ValueOperand.Create(new DateTime(DateTime.Today.Year + 1, 1, 1));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			to.Second = ValueOperand.Create(new DateTime(DateTime.Today.Year + 2, 1, 1));
		}

		#endregion
	}
}
