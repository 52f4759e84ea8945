/*
 * Matches dates on the day before today. Compare checks the date part against DateTime.Today minus
 * one day, and the server gets the half-open range from yesterday's midnight to today's.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	class IsYesterdayOperator : ComparisonDateTimeOperator
	{
		#region Constructors

		public IsYesterdayOperator()
		{
		}

		#endregion

		#region Base Members

		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.IsYesterday; }
		}

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				DateTime value = (DateTime)firstOperand;

				return value.Date == DateTime.Today.AddDays(-1);
			}

			return false;
		}

		public override string ToString()
		{
			return Texts.YesterdayOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			from.Second = ValueOperand.Create(DateTime.Today.AddDays(-1));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			// The upper bound is exclusive, so a value at exactly today's midnight is left out,
			// just as Compare rejects it.
			to.Second = ValueOperand.Create(DateTime.Today);
		}

		#endregion
	}
}
