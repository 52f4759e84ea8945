/*
 * Combines child path filters with And or Or, optionally negating the combined result.
 */
using System;
using System.Linq;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter
{
	public class PropertyPathCompositeFilter : IPropertyPathFilter
	{
		public enum OpType
		{
			And,
			Or
		}

		public readonly bool IsInverse;
		public readonly OpType Op;
		public readonly IPropertyPathFilter[] Filters;

		public PropertyPathCompositeFilter(bool isInverse, OpType op, params IPropertyPathFilter[] filters)
		{
			this.IsInverse = isInverse;
			this.Op = op;
			this.Filters = filters;
		}

		/// <inheritdoc />
		public bool IsMatch(PropertyPath path)
		{
			bool res;

			switch (Op)
			{
			case OpType.And:
				// With no filters, And yields true and Or yields false; All and Any stop at the
				// first deciding child, so later filters are not asked.
				res = Filters.Select(x => x.IsMatch(path)).All(x => x);
				break;
			case OpType.Or:
				res = Filters.Select(x => x.IsMatch(path)).Any(x => x);
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}

			// Example: Or over child results false and true gives true, and IsInverse turns that
			// into false.
			return this.IsInverse ? !res : res;
		}
	}
}
