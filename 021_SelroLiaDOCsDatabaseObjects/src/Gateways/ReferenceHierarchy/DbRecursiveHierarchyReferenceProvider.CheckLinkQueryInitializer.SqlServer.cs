/*
 * SQL Server variant of the iterative check-link query. It supplies the T-SQL template and column
 * type. It also appends DROP TABLE close-block queries for the two per-iteration temporary tables,
 * which this template creates with SELECT INTO and CREATE TABLE instead of the PostgreSQL ON
 * COMMIT DROP tables.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
    internal class CheckLinkQueryInitializerSqlServer : CheckLinkBaseQueryInitializer
	{
        public CheckLinkQueryInitializerSqlServer(
            ComplexHierarchyReferenceGateway gateway,
            IReadOnlyCollection<int> parents,
            IReadOnlyCollection<int> children,
            int structureTypeId = default) :
            base(gateway, parents, children, structureTypeId)
        { }

        public override void BuildCloseBlockQueries(NonRecursiveCompositeQueryBuilder query)
        {
            BaseNonRecursiveQueryExtensions.SqlServer.BuildCloseBlockQueriesBase(query);
        }

        protected override Query BuildFastNonRecursiveQuery(NonRecursiveCompositeQueryBuilder query)
        {
            var queryNames = query.Names;
            // Resolved the same way as in the base class, so the drops name the tables that its
            // template filled.
            var names = queryNames.First ?? queryNames.CreateQueryBlockNames();

            var result = base.BuildFastNonRecursiveQuery(query) as AnonymousBlockQueryBuilder;

            result.AddCloseBlockQuery(new DropTableQueryBuilder(names.PreviousIterationTempTable, Database, true, false), true);
            result.AddCloseBlockQuery(new DropTableQueryBuilder(names.CurrentIterationTempTable, Database, true, false), true);

            return result;
        }

        protected override string ExtraSelectField
        {
            get
            {
                if (Parents != null)
                    return ", [NewParentId] INT";

                return string.Empty;
            }
        }

        protected override string FastNonRecursiveQueryTemplateSql => @" /* %%QueryName%% */
BEGIN
    SELECT * INTO {0} FROM {1};
    DECLARE @{4} INT = @@ROWCOUNT;
    SELECT * INTO {5} FROM {1};
    CREATE TABLE {2} ([s_ObjectID] int, [s_ParentID] int {6});
    
    WHILE (@{4} > 0)
    BEGIN    
        {3}
        
        SET @{4} = @@ROWCOUNT;
        
        TRUNCATE TABLE {0};        
        INSERT INTO {0} SELECT * FROM {2};        
        INSERT INTO {1} SELECT * FROM {2};        
        TRUNCATE TABLE {2};
    END;
END;
".Replace("%%QueryName%%", QueryName);
	}
}
