/*
 * Matches dates before today. Locally it compares the date part with DateTime.Today. On the server
 * it sends a single term: value less than today's midnight.
 */
using System;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal class IsEarlierThanTodayOperator : ComparisonOperator
	{

        public IsEarlierThanTodayOperator()
		{
		}

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsEarlierThanToday;

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is DateTime)
			{
				// Only the date part is compared, so any time today, even 00:00, does not match;
				// non-DateTime operands give false.
				return ((DateTime) firstOperand).Date < DateTime.Today;
			}

			return false;
		}

		public override bool SupportsSecondOperand => false;

		public override string ToString()
		{
			return Texts.BeforeTodayOperationText;
		}

		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			// There is only an upper bound, so a single term is enough and no AND group is built.
			var term = source.CreateSearchTerm();

			term.Operation = OperationType.LessThan;
			term.Second = ValueOperand.Create(DateTime.Today);

			return term;
		}

		/// <summary>
		/// GetServerItem sets the operation directly, so it does not read this property.
		/// </summary>
		internal override OperationType ServerOperationType => throw new NotImplementedException();
	}
}
