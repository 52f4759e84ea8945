/*
 * Matches dates on the day after today. Compare checks the date part against DateTime.Today plus
 * one day. The server range runs from tomorrow's midnight up to, but not including, the midnight a
 * day later.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	class IsTomorrowOperator : ComparisonDateTimeOperator
	{
		#region Constructors

		public IsTomorrowOperator()
		{
		}

		#endregion

		#region Base Members

		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.IsTomorrow; }
		}

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				DateTime value = (DateTime)firstOperand;

				// The time of day is discarded, so every moment of tomorrow matches. A
				// non-DateTime operand gives false.
				return value.Date == DateTime.Today.AddDays(1);
			}

			return false;
		}

		public override bool SupportsSecondOperand
		{
			get { return false; }
		}

		public override string ToString()
		{
			return Texts.TommorowOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			from.Second = ValueOperand.Create(DateTime.Today.AddDays(1));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			to.Second = ValueOperand.Create(DateTime.Today.AddDays(2));
		}

		#endregion
	}
}
