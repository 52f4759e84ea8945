/*
 * Matches dates in the calendar month before the current one. Compare does this by comparing first
 * days of months, and the server gets a half-open range from the first of last month to the first
 * of this month.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	class IsPreviousMonthOperator : ComparisonDateTimeOperator
	{
		#region Constructors

		public IsPreviousMonthOperator()
		{

		}

		#endregion

		#region Base Members

		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.IsPreviousMonth; }
		}

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				DateTime value = (DateTime)firstOperand;
				var dateValue = value.Date;
				// Both dates are moved back to day 1 of their month. Example: if today is the
				// 15th, AddDays(1 - 15) gives the 1st, and AddMonths(-1) gives the 1st of last
				// month. A value on the 20th of that month also maps to its 1st and matches, and
				// in January the previous month falls in the year before.
				var firstDay = dateValue.AddDays(1 - dateValue.Day);
				var nowMonth = DateTime.Today;
				nowMonth = nowMonth.AddDays(1 - DateTime.Today.Day);
				return firstDay == nowMonth.AddMonths(-1);
			}

			return false;
		}

		public override bool SupportsSecondOperand
		{
			get { return false; }
		}

		public override string ToString()
		{
			return Texts.LastMonthOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			var nowMonth = DateTime.Today;
			nowMonth = nowMonth.AddDays(1 - DateTime.Today.Day);
			from.Second = ValueOperand.Create(nowMonth.AddMonths(-1));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			var nowMonth = DateTime.Today;
			to.Second = ValueOperand.Create(nowMonth.AddDays(1 - DateTime.Today.Day));
		}

		#endregion
	}

}
