/*
 * Helpers that decide whether search terms apply only at root level. A term counts when its third
 * path item is a load-option or configuration parameter item. A group counts when it and all its
 * owners use And, and each level holds one item or only such terms.
 */
using System.Linq;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.Configuration;
using SelroLia.DOCs.Model.Search.Path.LoadOptions;

namespace SelroLia.DOCs.Model.Search
{
	internal static class TermValidate
	{
		public static bool IsOnlyRootItem(ReferenceObjectTerm term)
		{
			// A path shorter than three items is never root-only, and only the third item is
			// inspected.
			return term.Path != null && term.Path.Count >= 3 && IsOnlyRootItem(term.Path[2]);
		}

		public static bool IsOnlyRootItem(PathItem pathItem)
		{
			return
				pathItem is LoadOptionsParameterPathItem ||
				pathItem is LoadOptionsRootObjectPathItem ||
				pathItem is LoadOptionsSortFieldPathItem ||
				pathItem is ConfigurationParameterPathItem;
		}

		public static bool IsRootTerm(TermGroup term)
		{
			// Example: an And group with two items under an And group with no owner is root-level
			// only if both items are root-only object terms. A single-item group passes on its
			// own, as long as every owner up the chain also passes.
			return term.LogicalOperator == LogicalOperator.And &&
				(term.Owner == null || (term.Count == 1 || term.All(i => i is ReferenceObjectTerm rot && IsOnlyRootItem(rot))) && IsRootTerm(term.Owner));
		}
	}
}
