/*
 * Matches dates in the calendar year before the current one. Locally only the year is compared. On
 * the server the term becomes the half-open range from 1 January of last year up to 1 January of
 * this year, so the last moments of 31 December still match.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	class IsPreviousYearOperator : ComparisonDateTimeOperator
	{
		#region Constructors

		public IsPreviousYearOperator()
		{
		}

		#endregion

		#region Base Members

		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.IsPreviousYear; }
		}

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				DateTime value = (DateTime)firstOperand;

				// Non-DateTime operands, including null, never match.
				return value.Year == DateTime.Today.Year - 1;
			}

			return false;
		}

		public override bool SupportsSecondOperand
		{
			get { return false; }
		}

		public override string ToString()
		{
			return Texts.LastYearOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			from.Second = ValueOperand.Create(new DateTime(DateTime.Today.Year - 1, 1, 1));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			to.Second = ValueOperand.Create(new DateTime(DateTime.Today.Year, 1, 1));
		}

		#endregion
	}
}
