/*
 * Matches dates on the current day, with no second operand. Compare drops the time of day before
 * comparing with DateTime.Today. The server gets the half-open range from today's midnight up to
 * tomorrow's, which covers the same instants.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	class IsTodayOperator : ComparisonDateTimeOperator
	{
		#region Constructors

		public IsTodayOperator()
		{
		}

		#endregion

		#region Base Members

		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.IsToday; }
		}

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				DateTime value = (DateTime)firstOperand;

				// Example: 23:59 on today's date truncates to today's midnight and matches.
				return value.Date == DateTime.Today;
			}

			return false;
		}

		public override bool SupportsSecondOperand
		{
			get { return false; }
		}

		public override string ToString()
		{
			return Texts.TodayOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			from.Second = ValueOperand.Create(DateTime.Today);
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			to.Second = ValueOperand.Create(DateTime.Today.AddDays(1));
		}

		#endregion
	}
}
