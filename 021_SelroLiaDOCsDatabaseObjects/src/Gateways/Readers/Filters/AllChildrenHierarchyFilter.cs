/*
 * Creates an AllChildrenFilterResult for the given context and runs the AllChildrenBaseFilter
 * build steps on it in the order each mode needs, then returns the filled result.
 */
using System;
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters;

/// <summary>
/// Построитель фильтра поиска дочерних объектов по свойствам объектов и связям между ними.
/// </summary>
internal static class AllChildrenHierarchyFilter
{
	/// <summary>
	/// Построить шаблон запроса для фильтра.
	/// </summary>
	/// <exception cref="System.ArgumentNullException"></exception>
	public static AllChildrenFilterResult BuildQueryTemplate(SearchFieldParameterContext context, bool nonRecursiveSearch)
	{
		if (context is null)
		{
			throw new ArgumentNullException(nameof(context));
		}

		var filterBuildResult = new AllChildrenFilterResult
		{
			Context = context
		};

		// Non-recursive mode hands a NonRecursiveAllChildren helper to the first step and lets it
		// build the filtered query; recursive mode runs all three base steps in order.
		if (nonRecursiveSearch)
		{
            var nonRecursiveAllChildren = new NonRecursiveAllChildren(filterBuildResult, context);
			Filters.AllChildrenBaseFilter.BuildAppropriateObjectsQuery(filterBuildResult, nonRecursiveAllChildren);
            nonRecursiveAllChildren.BuildFilteredObjectsQuery();
        }
		else
		{
			Filters.AllChildrenBaseFilter.BuildAppropriateObjectsQuery(filterBuildResult);
			Filters.AllChildrenBaseFilter.BuildAppropriateChildObjectsUpQuery(filterBuildResult);
			Filters.AllChildrenBaseFilter.BuildFilteredObjectsQuery(filterBuildResult);
		}

		return filterBuildResult;
	}
}
