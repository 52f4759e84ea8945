/*
 * Matches dates in the Monday-to-Sunday week that contains today. The shared Monday helper serves
 * both the local check and the server range, which runs from this Monday to next Monday,
 * exclusive.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class IsCurrentWeekOperator : ComparisonDateTimeOperator
	{
		public IsCurrentWeekOperator()
		{
		}

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsCurrentWeek;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				var firstDateTime = (DateTime) firstOperand;
				var monday = GetThisWeekMonday();
				// Only the date part is compared, so any time on Sunday still matches, while next
				// Monday at midnight does not.
				var firstDate = firstDateTime.Date;

				return firstDate >= monday && firstDate < monday.AddDays(7);
			}

			return false;
		}

		public override bool SupportsSecondOperand => false;

		public override string ToString()
		{
			return Texts.CurrentWeekOperationText;
		}

		protected override void FillFromTerm(SearchTerm from)
		{
			from.Operation = OperationType.GreaterThanOrEqual;
			from.Second = ValueOperand.Create(GetThisWeekMonday());
		}

		protected override void FillToTerm(SearchTerm to)
		{
			to.Operation = OperationType.LessThan;
			// An exclusive bound seven days after Monday keeps the whole of Sunday inside the
			// range.
			to.Second = ValueOperand.Create(GetThisWeekMonday().AddDays(7));
		}
	}
}
