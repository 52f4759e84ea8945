/*
 * Walks a term tree to find whether any search field's path needs filtering through a hierarchy
 * table. The decision for each path is left to ReferenceFillContext.HasFilterByHierarchyTable with
 * the given groups gateway.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers;


using SelroLia.DOCs.Data.Search;

static class SearchTermsExtensions
{
	public static bool HasAnyComplexHierarchySearchField(this TermGroupItem item, ParameterGroupsGateway parameterGroups)
	{
		if (item is TermGroup group)
		{
			if (group.Items != null)
			{
				// Subquery items are skipped, so fields inside them never count. A group with null
				// Items gives false.
				return group.Items.Exists(groupItem => !groupItem.IsSubquery && HasAnyComplexHierarchySearchField(groupItem, parameterGroups));
			}

			return false;
		}

		if (item is SearchTerm term)
		{
			if (term.First is SearchField fieldFirst && HasAnyComplexHierarchySearchField(fieldFirst, parameterGroups))
				return true;

			if (term.Second is SearchField fieldSecond && HasAnyComplexHierarchySearchField(fieldSecond, parameterGroups))
				return true;

			return false;
		}

		return false;
	}

	public static bool HasAnyComplexHierarchySearchField(this SearchField searchField, ParameterGroupsGateway parameterGroups)
	{
		return ReferenceFillContext.HasFilterByHierarchyTable(parameterGroups, searchField.PathToParameter);
	}
}
