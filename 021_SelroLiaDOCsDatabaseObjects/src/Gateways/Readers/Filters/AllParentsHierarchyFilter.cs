/*
 * Builds the query template for the all-parents hierarchy filter. AllParentsFilterResult supplies
 * the join step that climbs from each found object to its parents. BuildQueryTemplate runs the
 * three AllParentsBaseFilter stages in a fixed order on one shared result object. Each stage reads
 * what the previous one stored there (context, maps, tables), so the calls cannot be reordered.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters
{
	internal class AllParentsFilterResult : RecursiveFilterResult
	{
		public override void AddJoinForNextLevelObjects( SelectQueryBuilder filteredObjectsQuery, out string childJoinAlias, out string childHierarchyJoinAlias, string objectIdFieldFullName = null )
		{
			// Проверка аргументов
			if ( String.IsNullOrEmpty( objectIdFieldFullName ) )
			{
				// BuildFilteredObjectsQuery passes the id field of the traversed objects table
				// here, so an empty value means there is no field to join parents on.
				throw new ArgumentNullException( nameof( objectIdFieldFullName ) );
			}

			// Добавляем фильтры родителей
			AddChildJoins( filteredObjectsQuery, Context, MainGroup, MainGroupHierarchy, objectIdFieldFullName, out childJoinAlias, out childHierarchyJoinAlias );
		}
	}

	internal static class AllParentsHierarchyFilter
	{
		public static AllParentsFilterResult BuildQueryTemplate( SearchFieldParameterContext context, bool nonRecursiveSearch = false )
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
			// With a helper present, the level-down stage skips its recursive CTE and reuses the
			// appropriate objects table.
			NonRecursiveAllParents? nonRecursiveAllParents = nonRecursiveSearch ? new NonRecursiveAllParents( filterBuildResult, context ) : null;
			// Настраиваем фильтр 
			AllParentsBaseFilter.BuildAppropriateObjectsQuery( filterBuildResult, nonRecursiveAllParents );
			AllParentsBaseFilter.BuildLevelDownObjectsQuery( filterBuildResult, nonRecursiveAllParents );
			AllParentsBaseFilter.BuildFilteredObjectsQuery( filterBuildResult, nonRecursiveAllParents );
			return filterBuildResult;
		}
	}
}
