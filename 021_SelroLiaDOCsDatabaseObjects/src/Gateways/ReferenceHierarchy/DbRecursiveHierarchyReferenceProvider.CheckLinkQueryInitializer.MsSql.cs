/*
 * Supplies the PostgreSQL text of the level-by-level walk built by the base initializer. The block
 * copies the seed results into the previous-iteration and first-iteration tables. It then repeats
 * the next-level insert while the last step added rows, each time moving the new rows into the
 * previous-iteration table and appending them to the results. ON COMMIT DROP removes these
 * temporary tables at transaction end.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
    internal class CheckLinkQueryInitializerPostgreSql : CheckLinkBaseQueryInitializer
	{
        protected override string ExtraSelectField
        {
            get
            {
                // The extra column carries the first-level object id through every later level;
                // without parents, the table has only the two id columns.
                if (Parents != null)
                    return ", \"NewParentId\" integer";

                return string.Empty;
            }
        }

		protected override string FastNonRecursiveQueryTemplateSql => @" /* %%QueryName%% */
BEGIN
    CREATE TEMPORARY TABLE {0} ON COMMIT DROP AS SELECT * FROM {1};
    GET DIAGNOSTICS {4} = ROW_COUNT;
    CREATE TEMPORARY TABLE {5} ON COMMIT DROP AS SELECT * FROM {1};
    CREATE TEMPORARY TABLE {2} (""s_ObjectID"" integer, ""s_ParentID"" integer {6}) ON COMMIT DROP;

    WHILE ({4} > 0) LOOP    
        {3}
        ;
        GET DIAGNOSTICS {4} = ROW_COUNT;
        
        TRUNCATE TABLE {0};
    	INSERT INTO {0} SELECT * FROM {2};
    	INSERT INTO {1} SELECT * FROM {2};
    	TRUNCATE TABLE {2};
    END LOOP;
END;
".Replace("%%QueryName%%", QueryName);

		public CheckLinkQueryInitializerPostgreSql(
			ComplexHierarchyReferenceGateway gateway,
			IReadOnlyCollection<int> parents,
			IReadOnlyCollection<int> children,
			int structureTypeId = default)
				: base(gateway, parents, children, structureTypeId) { }
	}
}
