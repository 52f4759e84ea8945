/*
 * Builds the same all-parents template without the non-recursive helper, running the three
 * AllParentsBaseFilter stages on one shared result object.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters
{
	internal static class AllParentsTreeFilter
	{
		public static AllParentsFilterResult BuildQueryTemplate( SearchFieldParameterContext context )
		{
			// Выбрасываем исключения по аргументам
			if ( context is null )
			{
				throw new ArgumentNullException( nameof( context ) );
			}

			// Настройка результата фильтра и самого фильтра
			AllParentsFilterResult filterBuildResult = new AllParentsFilterResult
			{
				Context = context,
			};

			AllParentsBaseFilter.BuildAppropriateObjectsQuery( filterBuildResult );
			// With no helper, this stage always builds the recursive level-down CTE that the last
			// stage reads.
			AllParentsBaseFilter.BuildLevelDownObjectsQuery( filterBuildResult );
			AllParentsBaseFilter.BuildFilteredObjectsQuery( filterBuildResult );
			return filterBuildResult;
		}
	}
}
