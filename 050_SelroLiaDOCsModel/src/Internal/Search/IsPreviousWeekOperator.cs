/*
 * Matches dates in the seven days before the date returned by GetThisWeekMonday, both locally and
 * in the server range.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	class IsPreviousWeekOperator : ComparisonDateTimeOperator
	{
		#region Constructors

		public IsPreviousWeekOperator()
		{
		}

		#endregion

		#region Base Members

		public override ComparisonOperatorType Type
		{
			get { return ComparisonOperatorType.IsPreviousWeek; }
		}

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				DateTime firstDateTime = (DateTime)firstOperand;
				DateTime weekMonday = GetThisWeekMonday();
				DateTime dateTime = firstDateTime.Date;

				// Dates are cut to whole days, so "greater than weekMonday minus 8" means "at
				// least weekMonday minus 7". Example: if GetThisWeekMonday returns the 10th, the
				// 3rd to the 9th match, the same days as the server range from the 3rd up to the
				// 10th.
				return (dateTime < weekMonday) && (dateTime > weekMonday.AddDays(-8));
			}

			return false;
		}

		public override bool SupportsSecondOperand
		{
			get { return false; }
		}

		public override string ToString()
		{
			return Texts.LastWeekOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			from.Second = ValueOperand.Create(GetThisWeekMonday().AddDays(-7));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			to.Second = ValueOperand.Create(GetThisWeekMonday());
		}

		#endregion
	}
}
