/*
 * Matches dates from tomorrow onward. Locally it compares the date part with tomorrow. On the
 * server it sends one term: value greater than or equal to tomorrow's midnight.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class IsLaterThanTodayOperator : ComparisonOperator
	{
		public IsLaterThanTodayOperator()
		{
		}

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsLaterThanToday;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				var firstDateTime = (DateTime) firstOperand;

				// Any time later today fails because its date equals today; e.g. on day 10, 23:59
				// that day does not match, while 00:00 on day 11 does.
				return firstDateTime.Date >= DateTime.Today.AddDays(1);
			}

			return false;
		}

		public override bool SupportsSecondOperand => false;

		public override string ToString()
		{
			return Texts.LaterThanToday;
		}

		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			var extSearchTerm = source.CreateSearchTerm();

			// The operation is set here rather than taken from ServerOperationType, which throws.
			extSearchTerm.Operation = OperationType.GreaterThanOrEqual;
			extSearchTerm.Second = ValueOperand.Create(DateTime.Today.AddDays(1));

			return extSearchTerm;
		}

		internal override OperationType ServerOperationType => throw new NotImplementedException();
	}
}
