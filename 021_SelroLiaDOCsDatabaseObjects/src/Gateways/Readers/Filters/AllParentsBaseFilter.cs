using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters
{
	/// <summary>
	/// Builds the three stages of the all-parents filter: the objects that match the terms, the
	/// walk down from them through the hierarchy, and the distinct result table. The stages must
	/// run in this order, because each one reads what the previous one stored in the filter result.
	/// </summary>
	internal static class AllParentsBaseFilter
	{
		/// <summary>
		/// Picks one of three modes. The special pre/post engine mode writes the anchor objects
		/// into a temp table. The non-recursive form is used only when a NonRecursiveAllParents is
		/// passed and the special mode is off. Otherwise it builds a recursive CTE over the main
		/// query.
		/// </summary>
		internal static void BuildAppropriateObjectsQuery( AllParentsFilterResult filterBuildResult, NonRecursiveAllParents nonRecursiveAllParents = null )
		{
			// Параметры запросов
			SearchFieldParameterContext context = filterBuildResult.Context ?? throw new InvalidOperationException( "Context" );
			BaseReferenceDataReader owner = context.Owner;
			ReferenceReaderQueryData queryData = owner.QueryData;
			// Информация о запросах из PrePostReaderQueriesEngine
			PrePostReaderQueriesEngine prePostReaderQueriesEngine = queryData.PrePostReaderQueriesEngine;
			bool useSpecialModeOfPrePostReaderQueriesEngine = queryData.CanUsePrePostReaderQueriesEngineForSpecialCases( context.Term );
			// The special mode wins over the non-recursive form, so passing a
			// NonRecursiveAllParents has no effect when the engine handles this term.
			bool useMobileVersion = nonRecursiveAllParents != null && !useSpecialModeOfPrePostReaderQueriesEngine;
			// Настройки для работы с БД
			DatabaseGateway database = owner.Database;
			ParameterGroupsGateway parameterGroupsGateway = owner.GroupsGateway;
			// Главный запрос
			SelectQueryBuilder mainQuery = context.Args.MainQuery;

			// Создаем имена временных блоков
			if (!useSpecialModeOfPrePostReaderQueriesEngine)
			{
				if (useMobileVersion)
				{
					// Sets the block names and the AppropriateObjectsQuery on the result. The CTE
					// name and the final table below read them, so this has to run before they are
					// built.
					nonRecursiveAllParents.PrepareFilterProperties();
				}
				else
				{
					// The recursive form needs block names too, because the CTE name is taken from
					// Names.AppropriateObjectsTable further down.
					filterBuildResult.Names = new TemporaryQueryBlockNames(null, mainQuery);
				}
			}

			// Базовая информация для рекурсивного фильтра по всем родителям
			SelectQueryBuilder filteredObjectsQuery = RecursiveFilterResult.BuildAppropriateObjectsQuery( context, filterBuildResult );

			// Получаем настройки фильтра в нужных для его построения объектах
			SelectQueryBuilderJoinsMap filteredObjectsQueryMap = filteredObjectsQuery.JoinsMapping ?? throw new InvalidOperationException( "JoinsMapping" );
			// The joins map is read before the hierarchy join may be added below, so the values
			// saved in the result reflect the map as RecursiveFilterResult built it.
			ParameterGroup mainGroup = filteredObjectsQueryMap.MainGroup;
			string mainGroupJoin = filteredObjectsQueryMap.MainGroupAlias;
			ParameterGroup mainGroupHierarchy = filteredObjectsQueryMap.HierarchyGroup;
			string mainGroupHierarchyJoin = filteredObjectsQueryMap.HierarchyGroupAlias;

			// Добавляем поля по которым мы потом будем соединять таблички для следующих уровней
			filteredObjectsQuery.AddField( mainGroupJoin, SystemFields.Id, filterBuildResult.AppropriateObjectIdAlias );

			// Сохраняем информацию о основной иерархии в результат фильтра
			filterBuildResult.MainGroup = mainGroup;
			filterBuildResult.MainGroupAlias = mainGroupJoin;
			filterBuildResult.MainGroupHierarchy = mainGroupHierarchy;
			// An empty alias, not a stale one, marks the case where the main group has no
			// hierarchy join.
			filterBuildResult.MainGroupHierarchyAlias = mainGroupHierarchy is null ? String.Empty : mainGroupHierarchyJoin;

			// Если мы фильтруемся по иерархической группе, для которой нет соединения иерархической группы, то автоматически добавляем его
			if ( mainGroup.HierarchyType == ParameterGroupHierarchyType.Simple && mainGroupHierarchy is null )  
			{
				// A hierarchical group queried without its hierarchy join gets that join here.
				// Without it, the digital structure queries and the anchor table would have no
				// hierarchy to follow.
				mainGroupHierarchy = parameterGroupsGateway.GetHierarchyGroup( mainGroup.Key.Id );
				mainGroupHierarchyJoin = AliasBuilder.BuildForGroup( mainGroupHierarchy );
				filteredObjectsQueryMap.SetHierarchyGroup( mainGroupHierarchy, mainGroupHierarchyJoin );
			}

			// Подготовка запросов 
			string appropriateObjectsTableForCTE = useSpecialModeOfPrePostReaderQueriesEngine
				? $"NR_AnchorObjects_{prePostReaderQueriesEngine.EngineUniqueKey}"
				: filterBuildResult.Names.AppropriateObjectsTable;
			// Falls back to the main query when no non-recursive block was prepared, which is
			// always the case in the recursive form.
			SelectQueryBuilder appropriateObjectsQuery = filterBuildResult.AppropriateObjectsQuery ?? mainQuery;
			// The search terms are applied to the main group only, so this query yields the
			// starting objects before any parent walk.
			owner.AddTerms( mainGroup, mainGroupJoin, filteredObjectsQuery, filteredObjectsQuery.Where );

			// Статичный запрос для оптимизированной иерархии по всем родителям
			if ( useMobileVersion || useSpecialModeOfPrePostReaderQueriesEngine )
			{
				if ( useSpecialModeOfPrePostReaderQueriesEngine )
				{
					filteredObjectsQuery
						.AddValueField( database.SystemFunctions.IsNull( owner.Field<SystemFields>( mainGroupHierarchyJoin, SystemFields.PK ), "0" ), "Hier_s_PK" );
					string appropriateObjectsTempTableName = database.GetTempTableName( appropriateObjectsTableForCTE );
					NonRecursiveQueriesHelper.AddAnchorObjectsTempTableQuery( owner, appropriateObjectsTempTableName, filteredObjectsQuery );
					// The unique key on the engine keeps the temp table name from colliding with
					// other filters in the same batch.
					NonRecursiveQueriesHelper.AddNonRecursiveScript( owner, appropriateObjectsTempTableName, false, false, false, 0, "NonRecursiveAllParents" );
					filterBuildResult.AppropriateObjectsTable = appropriateObjectsTempTableName;
				}
				else
				{
					nonRecursiveAllParents.PrepareCoreQueries();
				}
				// Digital structures of other joined groups are added here. The main group and its
				// hierarchy group are excluded, because the level-down query joins the main
				// group's structure itself.
				NonRecursiveFilter.AddDigitalStructureQueries( appropriateObjectsQuery, owner, filteredObjectsQueryMap, mainGroup.Key.Id, mainGroupHierarchy?.Key.Id );
			}


			// Базовый рекурсивный запрос для оптимизированной иерархии по всем родителям
			if ( !useSpecialModeOfPrePostReaderQueriesEngine )
			{
				// In the non-recursive form the CTE still wraps the filtered query, but the later
				// stages read the temp table instead of the CTE.
				CTEQueryBuilder recursiveQuery = appropriateObjectsQuery
					.CreateRecursiveQuery( appropriateObjectsTableForCTE )
					.AddField( SystemFields.Id );
				recursiveQuery.RecursiveUnion.AddSelectQuery( filteredObjectsQuery );
				if ( useMobileVersion )
				{
					filterBuildResult.AppropriateObjectsTable = filterBuildResult.Names.AppropriateObjectsTempTable;
				}
				else
				{
					filterBuildResult.AppropriateObjectsTable = recursiveQuery.Table;
				}
			}

			// Сохраняем настройки запросов в результат фильтра
			filterBuildResult.FindObjectsQueryMap = filteredObjectsQueryMap;
			filterBuildResult.AppropriateObjectsQuery = filteredObjectsQuery;
		}
		
		/// <summary>
		/// Walks from every matching object down through ParentId links. The non-recursive form
		/// skips this, because its temp table is already used as the traversed set.
		/// </summary>
		internal static void BuildLevelDownObjectsQuery( AllParentsFilterResult filterBuildResult, NonRecursiveAllParents nonRecursiveAllParents = null )
		{
			if ( nonRecursiveAllParents is not null )
			{
				filterBuildResult.TraversedObjectsTable = filterBuildResult.AppropriateObjectsTable!;
				return;
			}

			// Параметры запросов
			SearchFieldParameterContext context = filterBuildResult.Context ?? throw new InvalidOperationException( "Context" );
			SelectQueryBuilderJoinsMap filteredObjectsQueryMap = filterBuildResult.FindObjectsQueryMap ?? throw new InvalidOperationException( "FindObjectsQueryMap" );
			ParameterGroup mainGroup = filteredObjectsQueryMap.MainGroup ?? throw new InvalidOperationException( "MainGroup" );
			BaseReferenceDataReader owner = context.Owner;
			// Настройки для работы с БД
			DatabaseGateway database = owner.Database;
			// Главный запрос
			SelectQueryBuilder mainQuery = context.Args.MainQuery;

			// Создаем имена временных блоков 
			ParameterGroup mainGroupHierarchy = filteredObjectsQueryMap.HierarchyGroup;
			bool hasExtraGroup = mainGroupHierarchy is not null;
			// With no separate hierarchy group, the main group is joined to itself by ParentId, so
			// children are found in the same table.
			ParameterGroup groupForForXJoin = hasExtraGroup ? mainGroupHierarchy : mainGroup;
			string mainGroupHierarchyAlias = hasExtraGroup
				? filteredObjectsQueryMap.HierarchyGroupAlias
				: mainQuery.Table( "%%AutoAlias%%", true );
			// Цикличный подзапрос 
			string levelDownObjectsCTEName = mainQuery.Table( $"NR_LevelDownObjects_{UniqueNaming.GenerateGlobalUniqueValue()}", true );
			CTEQueryBuilder traversedObjectsQuery = mainQuery
				.CreateRecursiveQuery( levelDownObjectsCTEName )
				.AddField( SystemFields.Id );

			// Информация этого уровня
			SelectQueryBuilder thisLevelObjectsQuery = SelectQueryBuilder.Create( mainQuery.Table( filterBuildResult.AppropriateObjectsTable, true ), database )
				.AddField( SystemFields.Id )
				.WithContext();

			// Следующий уровень
			SelectQueryBuilder levelDownObjectsQuery = SelectQueryBuilder.Create( levelDownObjectsCTEName, levelDownObjectsCTEName, database, false, true )
				.AddField( mainGroupHierarchyAlias, SystemFields.Id )
				.WithContext();
			levelDownObjectsQuery
				.AddJoin( groupForForXJoin, mainGroupHierarchyAlias ) // В зависимости если есть иерархия - просто присоединяем ее к временному результату прошлого уровня, иначе берем группу основного общего запроса и присоединяем её к прошлому временному результату
				.On.AddTermEquals( mainGroupHierarchyAlias, SystemFields.ParentId, levelDownObjectsCTEName, SystemFields.Id );

			// Если в результатах есть объекты, которые принадлежат к группе по которой мы сейчас фильтруем, то нам не нужно дополнительное условие фильтра, данная ссылка принадлежит к группе и этого достаточно, т.к. в итоговом результате пользователю нужен объект входящий в группу не более. И так как ссылка принадлежит группе, то и к иерархии у нас данная ссылка принадлежит через группу.
			// А если ссылка иерархии в итоговом результате пользователю, то она не принадлежит фильтру, т.к. мы ищем по группе, к которой данная ссылка не принадлежит (если она принадлежит, то сработает первый вариант т.к. мы используем операторы к группам) и тут в воздействие вступает иерархия: если мы найдем ссылки тех группы, к которой мы фильтруемся, но которые по иерархии связаны с нашей ссылкой, то мы получим в результат обе связанные ссылки решения, т.е. и иерархию и группу.
			owner.AddTerms( groupForForXJoin, mainGroupHierarchyAlias, levelDownObjectsQuery, levelDownObjectsQuery.Where );

			// Если у группы есть цифровая структура - будем соединять с результатом рекурсии. Если цикл по объектам иерархии, то цифровая структура добавится уже в следующем запросе.
			string? digitalStructureName = owner.GetDigitalStructureName( mainGroup.Key.Id );
			// Only the main group's structure is joined here. Other groups were added in the first
			// stage.
			if ( !String.IsNullOrEmpty( digitalStructureName ) )
			{
				CommonQueriesBuilder.CreateDigitalStructureHierarchyJoin( levelDownObjectsQuery, mainGroup, mainGroupHierarchyAlias, context, digitalStructureName );
			}

			// Подготовка запросов под цикл
			Union union = traversedObjectsQuery.RecursiveUnion;
			// The anchor level comes first as the CTE seed, and the level-down query is the
			// recursive member that repeats until no more children match.
			union.AddSelectQuery( thisLevelObjectsQuery );
			union.AddSelectQuery( levelDownObjectsQuery );
			filterBuildResult.TraversedObjectsTable = traversedObjectsQuery.Table;
		}
		
		/// <summary>
		/// Collapses the traversed rows to distinct object ids, then joins the parent levels
		/// through AddJoinForNextLevelObjects.
		/// </summary>
		internal static void BuildFilteredObjectsQuery( AllParentsFilterResult filterBuildResult, NonRecursiveAllParents nonRecursiveAllParents = null )
		{
			// Параметры запросов
			SearchFieldParameterContext? context = filterBuildResult.Context;
			if (context == null)
			{
				throw new InvalidOperationException( "Context" );
			}

			SelectQueryBuilder mainQuery = context.Args.MainQuery;
			// Настройки для работы с БД
			DatabaseGateway database = context.Owner.Database;
			DatabaseNaming naming = database.Naming;

			// Создаем имена временных блоков
			string filteredObjectsTableCTEName = $"NR_FilteredObjects_{UniqueNaming.GenerateGlobalUniqueValue()}";
			CTEQueryBuilder selectResultsQuery = mainQuery.CreateRecursiveQuery( naming.GetAlias( filteredObjectsTableCTEName ) );

			// Конечный запрос по таблице с результатами
			string appropriateObjectIdAlias = filterBuildResult.AppropriateObjectIdAlias;
			string sourceFilteredObjectsTable = filterBuildResult.TraversedObjectsTable!;
			string sourceFilteredObjectsTableOnlyName = naming.GetTableNameOnly( sourceFilteredObjectsTable );
			// Distinct is applied both inside and outside, so objects reached along several paths
			// appear only once.
			SelectQueryBuilder filteredObjectsQuery = SelectQueryBuilder.Create( sourceFilteredObjectsTable, database )
				.AddField( appropriateObjectIdAlias )
				.Distinct();
			filteredObjectsQuery = SelectQueryBuilder.Create( filteredObjectsQuery, sourceFilteredObjectsTableOnlyName, database, false )
				.Distinct();

			// Добавляем информацию о родителях, чтобы этот запрос работал для всех родителей и результат был такой же как и нужно (каждый следующий уровень получает и полностью заполняет результат родителей. Сначало понимает что есть родители, затем заполняет то что сразу получил из таблички, после чего ищет родителей данной таблички, и добавляет дополнительные ссылки и продолжает поиск родителей для этих результатов и т.д., т.е. пока родители не закончатся)
			string targetGroupHierarchyJoin;
			string targetSourceIdField;
			filterBuildResult.AddJoinForNextLevelObjects( filteredObjectsQuery, out targetGroupHierarchyJoin, out targetSourceIdField, mainQuery.Field( sourceFilteredObjectsTableOnlyName, appropriateObjectIdAlias ) ); // Присоединяем к запросу присоединения родителей с каждой итерацией цикла присоединения родителей данного уровня в таблички, а также получаем эти поля для формирования строки запроса и их структуру

			// Формирование и подготовка запросов
			CommonQueriesBuilder.SetFieldsForQuery( selectResultsQuery, filteredObjectsQuery, targetGroupHierarchyJoin, targetSourceIdField, context.FilterByHierarchyTable );
			selectResultsQuery.RecursiveUnion.AddSelectQuery( filteredObjectsQuery );
			filterBuildResult.DistinctObjectsTable = selectResultsQuery.Table;
		}
	}
}
