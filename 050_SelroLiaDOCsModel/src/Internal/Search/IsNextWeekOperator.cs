/*
 * Matches dates in the Monday-to-Sunday week after the current one, working from the Sunday that
 * ends this week. Locally, dates after that Sunday and before Sunday plus eight days match. The
 * server range runs from the next Monday, inclusive, to the Monday after that, exclusive.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class IsNextWeekOperator : ComparisonDateTimeOperator
	{
		public IsNextWeekOperator()
		{
		}

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsNextWeek;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				var firstDateTime = (DateTime) firstOperand;
				var next = GetThisWeekSunday();
				var firstDate = firstDateTime.Date;

				// E.g. if this Sunday is day 14, days 15 through 21 match; day 22 is excluded by
				// the strict bound.
				return firstDate > next && firstDate < next.AddDays(8);
			}

			return false;
		}

		private static DateTime GetThisWeekSunday()
		{
			var today = DateTime.Today;

			// Sunday is 0, so a Sunday is already the end of its week; any other day moves forward
			// 7 minus its number, e.g. Wednesday (3) gives AddDays(4).
			if (today.DayOfWeek != DayOfWeek.Sunday)
			{
				today = today.AddDays(7 - (int) today.DayOfWeek);
			}

			return today;
		}

		public override bool SupportsSecondOperand => false;

		public override string ToString()
		{
			return Texts.NextWeekOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			from.Second = ValueOperand.Create(GetThisWeekSunday().AddDays(1));
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			// Sunday plus eight days is the Monday after next, used as the exclusive end of next
			// week.
			to.Second = ValueOperand.Create(GetThisWeekSunday().AddDays(8));
		}
	}
}
