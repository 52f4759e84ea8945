/*
 * Builds the query blocks for an all-children search and keeps their shared state on the
 * AllChildrenFilterResult passed to each method. BuildAppropriateObjectsQuery runs first. It
 * builds a query for objects that match the property terms, records the main group, the hierarchy
 * group and their aliases on the result, and wraps that query in a recursive CTE or a temp table.
 * BuildAppropriateChildObjectsUpQuery then reads those recorded groups and table names. It builds
 * the traversed-objects CTE, which starts from the matched objects and, when the group has a
 * hierarchy, repeatedly follows ParentId to parent rows. BuildFilteredObjectsQuery joins the
 * traversed rows back to the main group and the next-level objects to form a distinct result CTE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters;

/// <summary>
/// Фильтр поиска всех дочерних объектов по свойствам объектов и связям между ними.
/// </summary>
internal static class AllChildrenBaseFilter
{
	#region Область запроса по значению указанного свойства.

	/// <summary>
	/// Сформировать запрос, который предоставит список объектов, которые включают в себя критерии поиска.
	/// </summary>
	internal static void BuildAppropriateObjectsQuery(AllChildrenFilterResult filterBuildResult, NonRecursiveAllChildren? nonRecursiveAllChildren = null)
	{
        var context = filterBuildResult.Context ?? throw new InvalidOperationException("Context");
        var nonRecursiveSearch = nonRecursiveAllChildren is not null;
        var owner = context.Owner;
        var mainQuery = context.Args.MainQuery;
        // The level defaults to 0 and is replaced only when the main query's context holds an int
        // under QueryLevel. The value is stored on the result near the end of the method.
        var levelObject = 0;

        if (mainQuery.GetContextItem(QueryContextKeys.QueryLevel) is int v)
        {
            levelObject = v;
        }
        // In non-recursive mode the helper prepares its filter properties before the finder query
        // is built. In recursive mode fresh names are created and bound to the main query instead.
        if (nonRecursiveSearch)
        {
            nonRecursiveAllChildren!.PrepareFilterProperties();
        }
        else
        {
            filterBuildResult.Names = new(null, mainQuery);
        }

        var findObjectsQuery = RecursiveFilterResult.BuildAppropriateObjectsQuery(context, filterBuildResult);
        var findObjectsQueryMap = findObjectsQuery.JoinsMapping ?? throw new InvalidOperationException("JoinsMapping");
        var mainGroup = findObjectsQueryMap.MainGroup!;
        var mainGroupAlias = findObjectsQueryMap.MainGroupAlias;
        var hierarchyGroup = findObjectsQueryMap.HierarchyGroup;
        var hierarchyGroupAlias = findObjectsQueryMap.HierarchyGroupAlias;

        filterBuildResult.MainGroup = mainGroup;
        filterBuildResult.MainGroupAlias = mainGroupAlias;
        filterBuildResult.MainGroupHierarchy = hierarchyGroup;
        // The hierarchy alias is stored as an empty string when there is no hierarchy group, so
        // later code can branch on the group rather than on the alias.
        filterBuildResult.MainGroupHierarchyAlias = hierarchyGroup is not null ? hierarchyGroupAlias : string.Empty;

        bool isComplexHierarchy = mainGroup.HierarchyType == ParameterGroupHierarchyType.Complex;
        // With a complex hierarchy the returned object ids come from the hierarchy group's rows.
        // Otherwise they come from the main group's rows.
        var resultAlias = isComplexHierarchy ? hierarchyGroupAlias : mainGroupAlias;

        var names = filterBuildResult.Names;
        var appropriateObjectsTempTable = names.AppropriateObjectsTempTable;
        var appropriateObjectsTable = names.AppropriateObjectsTable;
        // If no appropriate-objects query was recorded earlier, the CTE is attached to the main
        // query.
        var appropriateObjectsQuery = filterBuildResult.AppropriateObjectsQuery ?? mainQuery;

        var join = !string.IsNullOrEmpty(hierarchyGroupAlias) ? findObjectsQuery.GetJoinByAlias(hierarchyGroupAlias) : null;
        // A found hierarchy join becomes a left outer join, so matching main-group rows stay in
        // the result even without a hierarchy row. Without the join, a complex hierarchy cannot be
        // resolved and throws. In the plain case, rows are limited to those whose ParentId is not
        // 0.
        if (join != null)
        {
            join.Type = JoinType.LeftOuter;
        }
        else
        {
            if (isComplexHierarchy)
            {
                throw new InvalidOperationException(nameof(isComplexHierarchy));
            }
            findObjectsQuery.WithTerm(mainGroupAlias, SystemFields.ParentId, OperationType.NotEqual, 0);
        }

        // Adds the owner's search terms for the main group to the finder query's WHERE clause.
        owner.AddTerms(mainGroup, mainGroupAlias, findObjectsQuery, findObjectsQuery.Where, false, false, null);

        if (nonRecursiveSearch)
        {
            // Parameter adding is switched off on the finder query before the non-recursive helper
            // prepares its core queries and the digital-structure queries are attached.
            findObjectsQuery.DisabledToAddParameters = true;
            nonRecursiveAllChildren!.PrepareCoreQueries();

            NonRecursiveFilter.AddDigitalStructureQueries(appropriateObjectsQuery, owner, findObjectsQueryMap, mainGroup.Key.Id, hierarchyGroup?.Key.Id, false);
        }

        CreateAppropriateObjectsCTEQuery(findObjectsQuery, appropriateObjectsQuery, context, resultAlias, appropriateObjectsTable, nonRecursiveSearch, appropriateObjectsTempTable);
        // The finder query's context is cleared only after the CTE wrapping it has been built.
        findObjectsQuery.Context = null;

        filterBuildResult.LevelObject = levelObject;
        filterBuildResult.FindObjectsQueryMap = findObjectsQueryMap;
        filterBuildResult.AppropriateObjectsQuery = findObjectsQuery;
        // Recursive mode records the CTE name as the appropriate-objects table, and non-recursive
        // mode records the temp table name. Later methods read this value.
        filterBuildResult.AppropriateObjectsTable = nonRecursiveSearch ? appropriateObjectsTempTable : appropriateObjectsTable;

        if (nonRecursiveSearch)
        {
            nonRecursiveAllChildren!.PrepareFinalizationQueries();
        }
	}

    /// <summary>
    /// Рекурсивный запрос, который получает список объектов, которые удовлетворяют параметрам фильтрации свойств.
    /// </summary>
    private static CTEQueryBuilder CreateAppropriateObjectsCTEQuery(
        SelectQueryBuilder appropriateObjectsQuery,
        SelectQueryBuilder appropriateObjectsQueryOwner,
        SearchFieldParameterContext context,
        string resultHierarchyAlias,
        string appropriateObjectsCteName,
        bool nonRecursiveSearch,
        string appropriateObjectsTempTable)
    {
        var owner = context.Owner;
        string? resultTable;
        // Each row holds the object id plus one link column. In temp-table mode that column is the
        // parent primary key, exposed as Ref_s_HierarchyLinkID. In CTE mode it is the primary key,
        // aliased Hier_s_PK, which BuildAppropriateChildObjectsUpQuery later joins on.
        var resultFields = new List<string>(2) { "Ref_s_ObjectID" };
        var fields = new List<string>(2) { owner.Field(resultHierarchyAlias, SystemFields.Id) };
        if (nonRecursiveSearch)
        {
            resultTable = appropriateObjectsTempTable;
            resultFields.Add("Ref_s_HierarchyLinkID");
            fields.Add(owner.Field(resultHierarchyAlias, SystemFields.ParentPrimaryKey));
        }
        else
        {
            resultTable = null;
            resultFields.Add("Hier_s_PK");
            fields.Add(owner.Field(resultHierarchyAlias, SystemFields.PrimaryKey, "Hier_s_PK"));
        }
        // A null result table means the CTE is not written to a temp table. The finder query is
        // the only select added to the union.
        var result = appropriateObjectsQueryOwner.CreateRecursiveQuery(appropriateObjectsCteName, resultTable)
            .AddFields(resultFields.ToArray());
        appropriateObjectsQuery.AddFields(string.Empty, fields.ToArray());
        result.RecursiveUnion.AddSelectQuery(appropriateObjectsQuery);
        return result;
    }

    #endregion Область запроса по значению указанного свойства.

    #region Область образования запроса по подчиненным объектам.

    /// <summary>
    /// Сформировать запрос, который предоставит список объектов, которые имеют связи с найденными по критериям поиска объектами.
    /// </summary>
    internal static void BuildAppropriateChildObjectsUpQuery(AllChildrenFilterResult filterBuildResult)
    {
        var context = filterBuildResult.Context;

        if (context is null)
        {
            throw new InvalidOperationException("Context");
        }

        var owner = context.Owner;
        var database = owner.Database;
        var mainQuery = context.Args.MainQuery;
        var complexHierarchyParentId = owner.ComplexHierarchyParentId;
        var mainGroup = filterBuildResult.MainGroup ?? throw new InvalidOperationException("MainGroup");
        var hierarchyGroup = filterBuildResult.MainGroupHierarchy;
        if (mainGroup is null && hierarchyGroup is null)
        {
            throw new InvalidOperationException("parameterGroup and hierarchy are null");
        }

        var appropriateObjectsTable = filterBuildResult.Names.AppropriateObjectsTable;
        var traversedObjectsTable = filterBuildResult.Names.TraversedObjectsTable;

        //Организация начала рекурсивного запроса.
        var hierarchyAlias = hierarchyGroup is not null
            ? filterBuildResult.MainGroupHierarchyAlias
            : filterBuildResult.MainGroup.HierarchyType != ParameterGroupHierarchyType.Complex
                ? filterBuildResult.MainGroupAlias
                : mainQuery.Table("%%AutoAlias%%");

        // The traversed-objects CTE exposes object id, hierarchy primary key and ParentId. Both
        // union members below must select columns in this order.
        var cteQuery = mainQuery.CreateRecursiveQuery(traversedObjectsTable)
            .AddField("Ref_s_ObjectID")
            .AddField("Hier_s_PK").AddField(SystemFields.ParentId);

        //Быстрый алиас FROM.
        var apprObjectsTableInQuotes = mainQuery.Table(appropriateObjectsTable);
        // The anchor member reads distinct rows from the appropriate-objects table.
        var query = SelectQueryBuilder.Create(apprObjectsTableInQuotes, database)
            .WithContext()
            .Distinct(true)
            .EnableJoinsMapping(apprObjectsTableInQuotes);

        cteQuery.RecursiveUnion.AddSelectQuery(query);

        // Without a hierarchy, the anchor fills ParentId with the constant 0. The method then
        // returns before adding a recursive member, so only matched objects are returned.
        if (mainGroup.HierarchyType == ParameterGroupHierarchyType.None)
        {
            query.AddField(appropriateObjectsTable, "Ref_s_ObjectID").AddField(appropriateObjectsTable, "Hier_s_PK")
                .AddValueField(0, mainQuery.Field(SystemFields.ParentId));
        }
        else
        {
            // The hierarchy row is joined on its primary key equal to Hier_s_PK to get each
            // matched object's ParentId. The alias is re-read from the join because the join sets
            // the alias that later references use.
            var join = query.AddJoin(hierarchyGroup ?? mainGroup, hierarchyAlias, JoinType.Inner).JoinWithNoLock();
            hierarchyAlias = join.Alias;
            join.On.AddTermEquals(hierarchyAlias, SystemFields.PrimaryKey, appropriateObjectsTable, "Hier_s_PK");

            query.AddField(appropriateObjectsTable, "Ref_s_ObjectID").AddField(appropriateObjectsTable, "Hier_s_PK")
                .AddField(hierarchyAlias, SystemFields.ParentId)
                .TryAddJoinMapping(join, hierarchyGroup ?? mainGroup, string.Empty);
        }

        if (mainGroup.HierarchyType == ParameterGroupHierarchyType.None)
        {
            return;
        }

        //Проверка на то, что условие распространяется на -> Иерархическую связь.
        var hierarchy = mainGroup.HierarchyType == ParameterGroupHierarchyType.Complex
            ? filterBuildResult.MainGroupHierarchy
            : filterBuildResult.MainGroup;

        if (hierarchy is null)
        {
            throw new InvalidOperationException(nameof(hierarchy));
        }

        //Реализация связи для образования рекурсивного запроса по иерархии.
        var newQuery = SelectQueryBuilder.Create(owner.Field(traversedObjectsTable), string.Empty, database, false, true)
            .WithContext()
            .EnableJoinsMapping(traversedObjectsTable)
            .AddField(hierarchyAlias, SystemFields.Id).AddField(hierarchyAlias, SystemFields.PrimaryKey)
            .AddField(hierarchyAlias, SystemFields.ParentId);

        cteQuery.RecursiveUnion.AddSelectQuery(newQuery);

        //Запрос на основании объектов, переведенных в сквозном запросе в ключи иерархии.
        var recursionJoin = newQuery.AddJoin(hierarchy, hierarchyAlias, JoinType.Inner).JoinWithNoLock();
        recursionJoin.On.AddTermEquals(hierarchyAlias, SystemFields.Id, traversedObjectsTable, SystemFields.ParentId);

        newQuery.TryAddJoinMapping(recursionJoin, hierarchy, string.Empty);

        // When a positive complex-hierarchy parent id is set, rows whose ParentId equals it are
        // not expanded, so the walk stops below that parent.
        if (complexHierarchyParentId > 0)
        {
            recursionJoin.On.AddTerm(traversedObjectsTable, SystemFields.ParentId, OperationType.NotEqual, complexHierarchyParentId);
        }

        // The hierarchy terms are applied to every recursive step, so only rows that pass the
        // filter are walked further.
        owner.AddTerms(hierarchy, hierarchyAlias, newQuery, newQuery.Where, false, false, null);
	}

	#endregion Область образования запроса по подчиненным объектам.

	#region Область отбора объектов.

	internal static void BuildFilteredObjectsQuery(AllChildrenFilterResult filterBuildResult)
	{
		if (filterBuildResult.Context is null)
		{
			throw new InvalidOperationException("Context");
		}
		var database = filterBuildResult.Context.Owner.Database;
		var mainQuery = filterBuildResult.Context.Args.MainQuery;
		var names = filterBuildResult.Names;
		var traversedObjectsTable = names.TraversedObjectsTable;

		//Быстрый алиас FROM.
		var query = SelectQueryBuilder.Create(traversedObjectsTable, database)
			.Distinct(true)
			.EnableJoinsMapping(traversedObjectsTable);
		// Each traversed row is left-joined to the main group on Id equal to Ref_s_ObjectID, so
		// traversed ids with no main-group row still reach the next step.
		var join = query.AddJoin(filterBuildResult.MainGroup, filterBuildResult.MainGroupAlias, JoinType.LeftOuter).JoinWithNoLock();
		join.On.AddTerm(mainQuery.Field(filterBuildResult.MainGroupAlias, SystemFields.Id), OperationType.Equal, mainQuery.Field(traversedObjectsTable, "Ref_s_ObjectID"));
		query.TryAddJoinMapping(join, filterBuildResult.MainGroup, filterBuildResult.MainGroupAlias);

		// The next-level joins are driven by the traversed row's ParentId. The aliases they return
		// are then used to choose the CTE fields.
		filterBuildResult.AddJoinForNextLevelObjects(query, out var parentalJoinAlias, out var parentalHierarchyJoinAlias,
			query.Field(traversedObjectsTable, SystemFields.ParentId));
		// Registers the distinct result block under an auto-aliased name, marked for conversion to
		// a temp table.
		var cteQueryAlias = names.SetAdditionalName(filterBuildResult.DistinctFullAppropriateObjectsTable, "AC_DistApprChildObjectsUp_%%AutoAlias%%",
			TemporaryQueryBlockNames.AdditionalValueConversion.AsTempTable);

		var cteQuery = mainQuery.CreateRecursiveQuery(cteQueryAlias);
		var union = cteQuery.RecursiveUnion;
		// Setting All to false makes the union drop duplicate rows.
		union.All = false;
		union.AddSelectQuery(query);
		CommonQueriesBuilder.SetFieldsForQuery(cteQuery, query, parentalJoinAlias, parentalHierarchyJoinAlias, filterBuildResult.Context.FilterByHierarchyTable);
	}

    #endregion Область отбора объектов.
}
