using System;
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters;

/// <summary>
/// Построитель фильтра поиска дочерних объектов по свойствам объектов и связям между ними.
/// </summary>
internal static class AllChildrenTreeFilter
{
	/// <summary>
	/// Построить шаблон запроса для фильтра.
	/// </summary>
	/// <exception cref="System.ArgumentNullException"></exception>
	public static AllChildrenFilterResult BuildQueryTemplate(SearchFieldParameterContext context)
	{
		if (context is null)
		{
			throw new ArgumentNullException(nameof(context));
		}

		var filterBuildResult = new AllChildrenFilterResult
		{
			Context = context
		};

		// Same three steps as the recursive hierarchy filter, in the same required order.
		Filters.AllChildrenBaseFilter.BuildAppropriateObjectsQuery(filterBuildResult);
		Filters.AllChildrenBaseFilter.BuildAppropriateChildObjectsUpQuery(filterBuildResult);
		Filters.AllChildrenBaseFilter.BuildFilteredObjectsQuery(filterBuildResult);

		return filterBuildResult;
	}
}
