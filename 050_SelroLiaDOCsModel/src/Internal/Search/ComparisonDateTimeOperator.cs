/*
 * Base for date operators that take no second operand and reach the server as a range.
 * GetServerItem builds an AND group of two search terms created from the source term. Each
 * subclass sets the lower bound in FillFromTerm and the upper bound in FillToTerm.
 * GetThisWeekMonday gives subclasses the Monday that starts the current week.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;
using LogicalOperator = SelroLia.DOCs.Data.Search.LogicalOperator;
using TermGroup = SelroLia.DOCs.Data.Search.TermGroup;
using TermGroupItemType = SelroLia.DOCs.Data.Search.TermGroupItemType;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal abstract class ComparisonDateTimeOperator : ComparisonOperator
	{
		protected abstract void FillFromTerm(SearchTerm from);
		protected abstract void FillToTerm(SearchTerm to);

		public override bool SupportsSecondOperand => false;

		/// <summary>
		/// GetServerItem below sets no operation from this property; each Fill method sets its
		/// term's operation itself.
		/// </summary>
		internal override OperationType ServerOperationType => throw new NotImplementedException();

		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			TermGroup extTermGroup = new TermGroup(TermGroupItemType.Default)
			{
				Operator = LogicalOperator.AND,
				Items = new List<TermGroupItem>(2),
			};

			var fromTerm = source.CreateSearchTerm();
			FillFromTerm(fromTerm);
			extTermGroup.Items.Add(fromTerm);

			var toTerm = source.CreateSearchTerm();
			FillToTerm(toTerm);
			extTermGroup.Items.Add(toTerm);

			return extTermGroup;
		}

		protected static DateTime GetThisWeekMonday()
		{
			var today = DateTime.Today;

			// DayOfWeek numbers Sunday as 0, so Sunday steps back six days to reach its Monday;
			// any other day steps back DayOfWeek minus 1, e.g. Wednesday (3) gives AddDays(-2).
			if (today.DayOfWeek == DayOfWeek.Sunday)
			{
				today = today.AddDays(-6);
			}
			else
			{
				today = today.AddDays(1 - (int) today.DayOfWeek);
			}

			return today;
		}
	}
}
