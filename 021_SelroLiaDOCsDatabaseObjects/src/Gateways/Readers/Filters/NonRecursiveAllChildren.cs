/*
 * Builds the queries for a filter that starts from the rows in the appropriate-objects temporary
 * table and keeps adding their parent objects from the hierarchy table until no new rows appear,
 * then selects the objects gathered this way. The outer class passes each preparation step, by
 * MainQuery.Database.DatabaseServer, to the nested SqlServer or PostgreSql class, which formats a
 * raw looping SQL block and adds it to FilterResult.NonRecursiveSearchQuery. Every step shares
 * FilterResult and its TemporaryQueryBlockNames, so the names set there tie together the loop
 * block, the drop queries and the final select. The loop block fills the table that
 * BuildFilteredObjectsQuery reads, and the finalization drops remove the loop's working tables, so
 * both are meant to follow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters
{
    /// <summary>
    /// Does its hierarchy walk as a loop block over temporary tables; only SQL Server and
    /// PostgreSQL are handled, and every other server type throws PlatformNotSupportedException.
    /// </summary>
    internal sealed class NonRecursiveAllChildren : NonRecursiveFilter
    {
        public NonRecursiveAllChildren(RecursiveFilterResult filterResult, SearchFieldParameterContext context)
            : base(filterResult, context)
        {
        }

        /// <summary>
        /// Sets the shared filter properties first, then lets the server class register its results
        /// temporary table under the "ResultsTempTable" key.
        /// </summary>
        public override void PrepareFilterProperties()
        {
            PrepareCommonFilterProperties();

            DatabaseServerType databaseServerType = MainQuery.Database.DatabaseServer;
            switch (databaseServerType)
            {
                case DatabaseServerType.SqlServer:
                    SqlServer.PrepareFilterProperties(FilterResult, MainQuery, Context);
                    break;
                case DatabaseServerType.PostgreSql:
                    PostgreSql.PrepareFilterProperties(FilterResult, MainQuery, Context);
                    break;
                default:
                    // EnumToString supplies the server type as the exception message.
                    throw new PlatformNotSupportedException(databaseServerType.EnumToString());
            }
        }

        /// <summary>
        /// Adds the server's loop block, and on PostgreSQL its counter declaration, before calling
        /// the base implementation, so these come ahead of whatever the base adds.
        /// </summary>
        public override void PrepareCoreQueries()
        {
            DatabaseServerType databaseServerType = MainQuery.Database.DatabaseServer;
            switch (databaseServerType)
            {
                case DatabaseServerType.SqlServer:
                    SqlServer.PrepareInitializationQueries(FilterResult, MainQuery, Context);
                    break;
                case DatabaseServerType.PostgreSql:
                    PostgreSql.PrepareInitializationQueries(FilterResult, MainQuery, Context);
                    break;
                default:
                    throw new PlatformNotSupportedException(databaseServerType.EnumToString());
            }

            base.PrepareCoreQueries();
        }

        /// <summary>
        /// Queues drops of the two per-iteration tables that the loop uses; the appropriate-objects
        /// table is left in place because the final select reads from it.
        /// </summary>
        private void PrepareCommonFinalizationQueries()
        {
            DatabaseGateway database = MainQuery.Database;
            TemporaryQueryBlockNames names = FilterResult.Names;

            List<Query> dropQueries = new List<Query>
            {
                new SelroLia.DOCs.Database.Structure.DropTableQueryBuilder(names.CurrentIterationTempTable, database, true),
                new SelroLia.DOCs.Database.Structure.DropTableQueryBuilder(names.PreviousIterationTempTable, database, true),
            };

            dropQueries.ForEach(query => FilterResult.NonRecursiveSearchQuery.AddBlockQuery(query));
        }

        /// <summary>
        /// The shared drops are queued before the server step; that step adds nothing for either
        /// server.
        /// </summary>
        public void PrepareFinalizationQueries()
        {
            PrepareCommonFinalizationQueries();

            DatabaseServerType databaseServerType = MainQuery.Database.DatabaseServer;
            switch (databaseServerType)
            {
                case DatabaseServerType.SqlServer:
                    SqlServer.PrepareFinalizationQueries(FilterResult, MainQuery, Context);
                    break;
                case DatabaseServerType.PostgreSql:
                    PostgreSql.PrepareFinalizationQueries(FilterResult, MainQuery, Context);
                    break;
                default:
                    throw new PlatformNotSupportedException(databaseServerType.EnumToString());
            }
        }

        /// <summary>
        /// Builds the final select: distinct rows of the appropriate-objects table (alias AO),
        /// inner-joined to the main parameter group and, when present, to its hierarchy group, then
        /// added as the recursive union part of a query over the configured-objects table.
        /// </summary>
        public void BuildFilteredObjectsQuery()
        {
            ParameterGroup mainGroup = FilterResult.MainGroup;
            ParameterGroup mainHierarchyGroup = FilterResult.MainGroupHierarchy;

            string mainGroupAlias = FilterResult.MainGroupAlias;
            string mainHierarchyGroupAlias = FilterResult.MainGroupHierarchyAlias;

            TemporaryQueryBlockNames names = FilterResult.Names;

            DatabaseGateway database = MainQuery.Database;

            // Both joins below are registered with TryAddJoinMapping against the mapping enabled
            // for alias AO.
            SelectQueryBuilder filteringAppropriateObjectsByChildrenCountQuery = SelectQueryBuilder.Create(MainQuery.Table(names.AppropriateObjectsTempTable, "AO", true), database)
                .Distinct(true)
                .EnableJoinsMapping("AO");

            var joinByMain = filteringAppropriateObjectsByChildrenCountQuery
                .AddJoin(mainGroup, mainGroupAlias, JoinType.Inner)
                .JoinWithNoLock();

            // Only AO rows whose object exists in the main group table survive this inner join.
            joinByMain.On.AddTerm(MainQuery.Field(mainGroupAlias, SystemFields.ObjectId),
                OperationType.Equal,
                MainQuery.Field("AO", "Ref_s_ObjectID"));

            filteringAppropriateObjectsByChildrenCountQuery.TryAddJoinMapping(joinByMain, mainGroup, mainGroupAlias);

            // Without a hierarchy group only the object-id join is made.
            if (mainHierarchyGroup is not null)
            {
                var joinByMainHierarchy = filteringAppropriateObjectsByChildrenCountQuery
                    .AddJoin(mainHierarchyGroup, mainHierarchyGroupAlias, JoinType.Inner)
                    .JoinWithNoLock();

                joinByMainHierarchy.On.AddTerm(MainQuery.Field(mainHierarchyGroupAlias, SystemFields.ObjectId),
                    OperationType.Equal,
                    MainQuery.Field("AO", "Ref_s_ObjectID"));

                // Matching on the hierarchy link as well keeps one row per link that AO actually
                // holds, instead of pairing each AO row with every hierarchy row of the same
                // object.
                joinByMainHierarchy.On.AddTerm(MainQuery.Field(mainHierarchyGroupAlias, SystemFields.HierarchyLinkId),
                    OperationType.Equal,
                    MainQuery.Field("AO", "Ref_s_HierarchyLinkID"));

                filteringAppropriateObjectsByChildrenCountQuery.TryAddJoinMapping(joinByMainHierarchy, mainHierarchyGroup, mainHierarchyGroupAlias);
            }

            // Adds the join for next-level objects and returns the object-id and hierarchy-link
            // column names that SetFieldsForQuery needs below.
            FilterResult.AddJoinForNextLevelObjects(filteringAppropriateObjectsByChildrenCountQuery, out string objectIdColumnName, out string hierarchyLinkColumnName);

            var recursiveQuery = MainQuery.CreateRecursiveQuery(names.ConfiguredObjectsTable);

            var additionalUnion = recursiveQuery.RecursiveUnion;
            // With All turned off the union is a plain UNION, which drops duplicate rows.
            additionalUnion.All = false;

            // Maps the DistinctFullAppropriateObjectsTable name to the recursive query's table, so
            // later uses of that name resolve to this query.
            names.SetAdditionalName(FilterResult.DistinctFullAppropriateObjectsTable, recursiveQuery.Table);

            additionalUnion.AddSelectQuery(filteringAppropriateObjectsByChildrenCountQuery, true);

            CommonQueriesBuilder.SetFieldsForQuery(recursiveQuery, filteringAppropriateObjectsByChildrenCountQuery, objectIdColumnName, hierarchyLinkColumnName, Context.FilterByHierarchyTable);
        }

        /// <summary>
        /// PostgreSQL side: the temporary tables are created ON COMMIT DROP, and the row counter is
        /// a declared bigint variable set by GET DIAGNOSTICS.
        /// </summary>
        public static class PostgreSql
        {
            #region Шаблоны SQL

            /// <summary>
            /// Placeholders: {0} current-iteration table, {1} previous-iteration table, {2}
            /// appropriate-objects table (seed and accumulator), {3} counter, {4} hierarchy table,
            /// {5} digital join, {6} digital term, {7} level object id. Each pass inserts the
            /// hierarchy rows of every parent of the previous pass's rows, except the level object
            /// and rows already in {2}. Those rows become the next pass's input and are appended to
            /// {2}. Example with level 1 and chain 10→3→1: seed 10 adds 3, the next pass finds 1
            /// but excludes it, so the count is 0 and the loop ends. EXCEPT also makes a cycle
            /// stop.
            /// </summary>
            private const string _postgreSqlFastNonRecursiveQueryTemplate = @"
/* All children */
BEGIN
	CREATE TEMPORARY TABLE {1} ON COMMIT DROP AS SELECT * FROM {2};	
	GET DIAGNOSTICS {3} = ROW_COUNT;
	CREATE TEMPORARY TABLE {0} (""Ref_s_ObjectID"" integer, ""s_HierarchyLinkID"" integer) ON COMMIT DROP;
	WHILE ({3} > 0) LOOP
		INSERT INTO {0} 

			SELECT DISTINCT hier.""s_ObjectID"", hier.""s_HierarchyLinkID""
				FROM {4} hier
                {5}

	    		WHERE hier.""s_ObjectID"" <> {7}
                AND
                hier.""s_ObjectID"" IN 
    			(
    			SELECT DISTINCT hier.""s_ParentID""
    			FROM {4} hier
    			INNER JOIN {1} previousIteration
    			    ON previousIteration.""Ref_s_ObjectID"" = hier.""s_ObjectID"" AND previousIteration.""Ref_s_HierarchyLinkID"" = hier.""s_HierarchyLinkID""
    			)
                {6}

                EXCEPT SELECT * FROM {2};

		GET DIAGNOSTICS {3} = ROW_COUNT;
		TRUNCATE TABLE {1};
		INSERT INTO {1} SELECT * FROM {0};
		INSERT INTO {2} SELECT * FROM {0};
		TRUNCATE TABLE {0};
	END LOOP;
END

;";


            /// <summary>
            /// Level 0 variant: {7} is the main group table. Candidate parents come from it,
            /// left-joined to the hierarchy, so an object with no hierarchy row still enters with
            /// link 0 through COALESCE, and no object is excluded by id.
            /// </summary>
            private const string _postgreSqlFastNonRecursiveQueryTemplateWithRoot = @"
/* All children */
BEGIN
	CREATE TEMPORARY TABLE {1} ON COMMIT DROP AS SELECT * FROM {2};	
	GET DIAGNOSTICS {3} = ROW_COUNT;
	CREATE TEMPORARY TABLE {0} (""Ref_s_ObjectID"" integer, ""s_HierarchyLinkID"" integer) ON COMMIT DROP;
	WHILE ({3} > 0) LOOP
		INSERT INTO {0} 

			SELECT DISTINCT ref.""s_ObjectID"", COALESCE(hier.""s_HierarchyLinkID"", 0) 
				FROM {7} ref

			LEFT OUTER JOIN {4} hier
                ON hier.""s_ObjectID"" = ref.""s_ObjectID""

                {5}

    		WHERE ref.""s_ObjectID"" IN 
			(
			SELECT DISTINCT hier.""s_ParentID""
			FROM {4} hier
			INNER JOIN {1} previousIteration
			 ON previousIteration.""Ref_s_ObjectID"" = hier.""s_ObjectID"" AND previousIteration.""Ref_s_HierarchyLinkID"" = hier.""s_HierarchyLinkID""
			)
            {6}

            EXCEPT SELECT * FROM {2};

		GET DIAGNOSTICS {3} = ROW_COUNT;
		TRUNCATE TABLE {1};
		INSERT INTO {1} SELECT * FROM {0};
		INSERT INTO {2} SELECT * FROM {0};
		TRUNCATE TABLE {0};
	END LOOP;
END

;";

            #region SQL для цифровой структуры

            /// <summary>
            /// Complex hierarchy at a non-zero level: only rows whose hierarchy link is in the
            /// digital-structure table pass the join.
            /// </summary>
            private const string _sqlWithDigitalContextByHierarchyLink = @"
        INNER JOIN {0} digitalStructureHierarchy
         ON (hier.""s_HierarchyLinkID"" = digitalStructureHierarchy.""Ref_s_HierarchyLinkID"")
";

            /// <summary>
            /// Complex hierarchy at level 0: a left join, so the join by itself does not drop rows
            /// that have no digital-structure link.
            /// </summary>
            private const string _sqlWithDigitalContextByHierarchyLinkWithRoot = @"
        LEFT OUTER JOIN {0} digitalStructureHierarchy
         ON (hier.""s_HierarchyLinkID"" = digitalStructureHierarchy.""Ref_s_HierarchyLinkID"")
";

            /// <summary>
            /// Non-complex groups match the digital structure by object id instead of hierarchy
            /// link.
            /// </summary>
            private const string _sqlWithDigitalContextByObjectId = @"
        INNER JOIN {0} digitalStructureHierarchy
         ON (hier.""s_ObjectID"" = digitalStructureHierarchy.""Ref_s_ObjectID"")
";

            /// <summary>
            /// Placed after the IN condition as {6}, so it keeps only rows whose digital-structure
            /// hierarchy link is greater than zero.
            /// </summary>
            private const string _sqlDigitalStructureTerm = @"AND digitalStructureHierarchy.""Ref_s_HierarchyLinkID"" > 0";

            #endregion

            #endregion

            public static void PrepareFilterProperties(RecursiveFilterResult filterBuildResult, SelectQueryBuilder mainQuery, SearchFieldParameterContext context)
            {
                // AsTempTable sets how the results table name is converted when it is registered.
                filterBuildResult.Names.SetAdditionalName("ResultsTempTable", ObjectReadersConsts.ComplexHierarchy.Tables.PostgreSql.TempTableResults, TemporaryQueryBlockNames.AdditionalValueConversion.AsTempTable);
            }

            /// <summary>
            /// The template only assigns the counter, so the variable is declared in the search
            /// query first and the loop block is added after it.
            /// </summary>
            public static void PrepareInitializationQueries(RecursiveFilterResult filterBuildResult, SelectQueryBuilder mainQuery, SearchFieldParameterContext context)
            {
                // The database comes from the top-level composite builder; any other top parent
                // gives InvalidOperationException.
                DatabaseGateway database = mainQuery.TopParent is NonRecursiveCompositeQueryBuilder topBuilder
                    ? topBuilder.Database
                    : throw new InvalidOperationException(nameof(Query.TopParent));

                TemporaryQueryBlockNames names = filterBuildResult.Names;

                filterBuildResult.NonRecursiveSearchQuery.DeclareVariable($" {names.PreviousCountVariable} bigint;{Environment.NewLine}", false);
                Query fastTreeUpQuery = BuildFastTreeUpQuery(filterBuildResult, database, mainQuery);
                filterBuildResult.NonRecursiveSearchQuery.AddBlockQuery(fastTreeUpQuery);
            }

            /// <summary>
            /// Nothing is added for PostgreSQL; the shared drops already cover the iteration
            /// tables.
            /// </summary>
            public static void PrepareFinalizationQueries(RecursiveFilterResult filterBuildResult, SelectQueryBuilder mainQuery, SearchFieldParameterContext context)
            {
            }

            /// <summary>
            /// Chooses the template by LevelObject, builds the optional digital-structure fragments
            /// and fills every placeholder.
            /// </summary>
            private static Query BuildFastTreeUpQuery(RecursiveFilterResult filterBuildResult, DatabaseGateway database, SelectQueryBuilder mainQuery)
            {
                // The PostgreSQL syntax is only emitted for a PostgreSQL database.
                if (database.DatabaseServer != DatabaseServerType.PostgreSql)
                {
                    throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
                }

                int levelObject = filterBuildResult.LevelObject;

                string digitalCondition = string.Empty;
                string digitalConditionTerm = string.Empty;

                if (mainQuery.TopParent is not NonRecursiveCompositeQueryBuilder topBuilder)
                {
                    throw new InvalidOperationException(nameof(Query.TopParent));
                }

                // Digital fragments are filled only when the top builder has a digital-structure
                // CTE; otherwise {5} and {6} stay empty and the walk is not restricted.
                if (topBuilder.DigitalStructureCte is not null)
                {
                    // Complex hierarchy with a non-zero level joins by link with an inner join;
                    // complex at level 0 uses the left join; any other hierarchy type joins by
                    // object id.
                    digitalCondition = filterBuildResult.MainGroup.HierarchyType == ParameterGroupHierarchyType.Complex
                        ? levelObject != 0 
                            ? string.Format(_sqlWithDigitalContextByHierarchyLink, topBuilder.Names.DigitalStructureTempTable)
                            : string.Format(_sqlWithDigitalContextByHierarchyLinkWithRoot, topBuilder.Names.DigitalStructureTempTable)
                        : string.Format(_sqlWithDigitalContextByObjectId, topBuilder.Names.DigitalStructureTempTable);

                    digitalConditionTerm = _sqlDigitalStructureTerm;
                }

                // The main table name is used only by the level 0 template; the hierarchy table is
                // used by both.
                string tableName = mainQuery.Table(filterBuildResult.MainGroup);
                string hierarchyTableName = mainQuery.Table(filterBuildResult.MainGroupHierarchy);

                // For example, LevelObject 5 fills the first template with 5 as {7}, giving "<>
                // 5"; LevelObject 0 uses the root template with the main table name as {7}.
                string sqlQuery = levelObject != 0
                    ? string.Format(_postgreSqlFastNonRecursiveQueryTemplate,
                        filterBuildResult.Names.CurrentIterationTempTable,
                        filterBuildResult.Names.PreviousIterationTempTable,
                        filterBuildResult.Names.AppropriateObjectsTempTable,
                        filterBuildResult.Names.PreviousCountVariable,
                        hierarchyTableName,
                        digitalCondition,
                        digitalConditionTerm,
                        levelObject)
                    : string.Format(_postgreSqlFastNonRecursiveQueryTemplateWithRoot,
                        filterBuildResult.Names.CurrentIterationTempTable,
                        filterBuildResult.Names.PreviousIterationTempTable,
                        filterBuildResult.Names.AppropriateObjectsTempTable,
                        filterBuildResult.Names.PreviousCountVariable,
                        hierarchyTableName,
                        digitalCondition,
                        digitalConditionTerm,
                        tableName);

                // The text is handed over as a raw query without further processing.
                return new RawQuery(database, sqlQuery);
            }
        }

        public static class SqlServer
        {
            private const string _sqlServerFastNonRecursiveQueryTemplate = @"/* All children */
BEGIN
    SELECT * INTO {1} FROM {2};
    DECLARE @{3} int = @@ROWCOUNT;
    CREATE TABLE {0} (Ref_s_ObjectID int, s_HierarchyLinkID int);
    WHILE (@{3} > 0)
    BEGIN
        INSERT INTO {0} 
            SELECT DISTINCT [hier].[s_ObjectID], [hier].[s_HierarchyLinkID] 
             FROM {4} [hier] WITH(NOLOCK)
            {5}

			WHERE [hier].[s_ObjectID] <> {7}
            AND
            [hier].[s_ObjectID] IN 
			(
			SELECT DISTINCT [hier].[s_ParentID]
			FROM {4} [hier] WITH (NOLOCK)
			INNER JOIN {1} [PreviousIteration]
			    ON [PreviousIteration].[Ref_s_ObjectID] = [hier].[s_ObjectID] AND [PreviousIteration].[Ref_s_HierarchyLinkID] = [hier].[s_HierarchyLinkID]
			)
            {6}

            EXCEPT SELECT * FROM {2};
    	SET @{3} = @@ROWCOUNT;
        TRUNCATE TABLE {1};
    	INSERT INTO {1} SELECT * FROM {0};
    	INSERT INTO {2} SELECT * FROM {0};
    	TRUNCATE TABLE {0};
    END;
END

;";

            /// <summary>
            /// Level 0 variant, built the same way as its PostgreSQL counterpart: main table as
            /// {7}, link 0 for objects with no hierarchy row, and no exclusion by id.
            /// </summary>
            private const string _sqlServerFastNonRecursiveQueryTemplateWithRoot = @"/* All children (root level) */
BEGIN
    SELECT * INTO {1} FROM {2};
    DECLARE @{3} int = @@ROWCOUNT;
    CREATE TABLE {0} (Ref_s_ObjectID int, s_HierarchyLinkID int);
    WHILE (@{3} > 0)
    BEGIN
        INSERT INTO {0} 
            SELECT DISTINCT [ref].[s_ObjectID], COALESCE([hier].[s_HierarchyLinkID], 0) 
             FROM {7} [ref] WITH(NOLOCK)

            LEFT OUTER JOIN {4} [hier] WITH (NOLOCK)
             ON [hier].[s_ObjectID] = [ref].[s_ObjectID]

            {5}

			WHERE [ref].[s_ObjectID] IN 
			(
			SELECT DISTINCT [hier].[s_ParentID]
			FROM {4} [hier] WITH (NOLOCK)
			INNER JOIN {1} [PreviousIteration]
			 ON [PreviousIteration].[Ref_s_ObjectID] = [hier].[s_ObjectID] AND [PreviousIteration].[Ref_s_HierarchyLinkID] = [hier].[s_HierarchyLinkID]
			)
            {6}

            EXCEPT SELECT * FROM {2};
    	SET @{3} = @@ROWCOUNT;
        TRUNCATE TABLE {1};
    	INSERT INTO {1} SELECT * FROM {0};
    	INSERT INTO {2} SELECT * FROM {0};
    	TRUNCATE TABLE {0};
    END;
END

;";

            #region SQL для цифровой структуры

            /// <summary>
            /// Same digital-structure fragments as on PostgreSQL, written in T-SQL with NOLOCK
            /// hints.
            /// </summary>
            private const string _sqlWithDigitalContextByHierarchyLink = @"
        INNER JOIN {0} [DigitalStructureHierarchy] WITH(NOLOCK)
         ON ([hier].[s_HierarchyLinkID] = [DigitalStructureHierarchy].[Ref_s_HierarchyLinkID])
";

            private const string _sqlWithDigitalContextByHierarchyLinkWithRoot = @"
        LEFT OUTER JOIN {0} [DigitalStructureHierarchy] WITH(NOLOCK)
         ON ([hier].[s_HierarchyLinkID] = [DigitalStructureHierarchy].[Ref_s_HierarchyLinkID])
";

            private const string _sqlWithDigitalContextByObjectId = @"
        INNER JOIN {0} [DigitalStructureHierarchy] WITH(NOLOCK)
         ON ([hier].[s_ObjectID] = [DigitalStructureHierarchy].[Ref_s_ObjectID])
";

            /// <summary>
            /// Keeps only rows whose digital-structure hierarchy link is greater than zero.
            /// </summary>
            private const string _sqlDigitalStructureTerm = @"AND [DigitalStructureHierarchy].[Ref_s_HierarchyLinkID] > 0";

            #endregion

            public static void PrepareFilterProperties(RecursiveFilterResult filterBuildResult, SelectQueryBuilder mainQuery, SearchFieldParameterContext context)
            {
                // Registers the SQL Server results table constant under the same
                // "ResultsTempTable" key.
                filterBuildResult.Names.SetAdditionalName("ResultsTempTable", ObjectReadersConsts.ComplexHierarchy.Tables.SqlServer.TempTableResults, TemporaryQueryBlockNames.AdditionalValueConversion.AsTempTable);
            }

            /// <summary>
            /// No variable declaration is added here, because the template declares its own
            /// counter.
            /// </summary>
            public static void PrepareInitializationQueries(RecursiveFilterResult filterBuildResult, SelectQueryBuilder mainQuery, SearchFieldParameterContext context)
            {
                // Throws InvalidOperationException unless the top parent is a
                // NonRecursiveCompositeQueryBuilder, whose database is then used.
                Query fastTreeUpQuery = mainQuery.TopParent is NonRecursiveCompositeQueryBuilder topBuilder
                    ? BuildFastTreeUpQuery(filterBuildResult, topBuilder.Database, mainQuery)
                    : throw new InvalidOperationException(nameof(Query.TopParent));

                filterBuildResult.NonRecursiveSearchQuery.AddBlockQuery(fastTreeUpQuery);
            }

            /// <summary>
            /// Nothing is added for SQL Server; the shared drops cover the iteration tables.
            /// </summary>
            public static void PrepareFinalizationQueries(RecursiveFilterResult filterBuildResult, SelectQueryBuilder mainQuery, SearchFieldParameterContext context)
            {
            }

            /// <summary>
            /// Mirrors the PostgreSQL builder, with the same template choice and fragment rules,
            /// but emits T-SQL.
            /// </summary>
            private static Query BuildFastTreeUpQuery(RecursiveFilterResult filterBuildResult, DatabaseGateway database, SelectQueryBuilder mainQuery)
            {
                // The T-SQL text is only emitted for a SQL Server database.
                if (database.DatabaseServer != DatabaseServerType.SqlServer)
                {
                    throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
                }

                int levelObject = filterBuildResult.LevelObject;

                string digitalCondition = string.Empty;
                string digitalConditionTerm = string.Empty;

                if (mainQuery.TopParent is not NonRecursiveCompositeQueryBuilder topBuilder)
                {
                    throw new InvalidOperationException(nameof(Query.TopParent));
                }

                // Without a digital-structure CTE, {5} and {6} stay empty strings.
                if (topBuilder.DigitalStructureCte is not null)
                {
                    digitalCondition = filterBuildResult.MainGroup.HierarchyType == ParameterGroupHierarchyType.Complex
                        ? levelObject != 0
                            ? string.Format(_sqlWithDigitalContextByHierarchyLink, topBuilder.Names.DigitalStructureTempTable)
                            : string.Format(_sqlWithDigitalContextByHierarchyLinkWithRoot, topBuilder.Names.DigitalStructureTempTable)
                        : string.Format(_sqlWithDigitalContextByObjectId, topBuilder.Names.DigitalStructureTempTable);

                    digitalConditionTerm = _sqlDigitalStructureTerm;
                }

                string tableName = mainQuery.Table(filterBuildResult.MainGroup);
                string hierarchyTableName = mainQuery.Table(filterBuildResult.MainGroupHierarchy);

                // A non-zero LevelObject goes into "<> {7}"; 0 selects the root template, which
                // takes the main table name as {7}.
                string sqlQuery = levelObject != 0
                    ? string.Format(_sqlServerFastNonRecursiveQueryTemplate,
                        filterBuildResult.Names.CurrentIterationTempTable,
                        filterBuildResult.Names.PreviousIterationTempTable,
                        filterBuildResult.Names.AppropriateObjectsTempTable,
                        filterBuildResult.Names.PreviousCountVariable,
                        hierarchyTableName,
                        digitalCondition,
                        digitalConditionTerm,
                        levelObject)
                    : string.Format(_sqlServerFastNonRecursiveQueryTemplateWithRoot,
                        filterBuildResult.Names.CurrentIterationTempTable,
                        filterBuildResult.Names.PreviousIterationTempTable,
                        filterBuildResult.Names.AppropriateObjectsTempTable,
                        filterBuildResult.Names.PreviousCountVariable,
                        hierarchyTableName,
                        digitalCondition,
                        digitalConditionTerm,
                        tableName);

                return new RawQuery(database, sqlQuery);
            }
        }
    }
}
