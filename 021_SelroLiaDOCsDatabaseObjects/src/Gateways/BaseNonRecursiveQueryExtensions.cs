/*
 * Shared helpers for non-recursive composite query builders, split by database platform. The SQL
 * Server helper queues drop-table statements for the builder's temporary tables as close-block
 * queries. The PostgreSQL helper declares the previous-count variable as a bigint.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	internal static class BaseNonRecursiveQueryExtensions
	{
		public static class SqlServer
		{
			public static void BuildCloseBlockQueriesBase(NonRecursiveCompositeQueryBuilder query)
			{
				ArgumentsValidator.ThrowIfQueryIsNull(query);

				var database = query.Database;

				query.Names.ForEach(block => 
				{
					// Each insert goes to position 0, so the last one inserted comes first:
					// digital structure, level objects, then the blocks in reverse order, each
					// with its appropriate-objects table before its first-iteration table.
					query.InsertCloseBlockQuery(0, new DropTableQueryBuilder(block.FirstIterationTempTable, database, true, false), true);
					query.InsertCloseBlockQuery(0, new DropTableQueryBuilder(block.AppropriateObjectsTempTable, database, true, false), true);
				});

				query.InsertCloseBlockQuery(0, new DropTableQueryBuilder(query.Names.LevelObjectsTempTable, database, true, false), true);
				query.InsertCloseBlockQuery(0, new DropTableQueryBuilder(query.Names.DigitalStructureTempTable, database, true, false), true);
			}
		}

		public static class PostgreSql
		{
			public static void DeclareVariablesBase(NonRecursiveCompositeQueryBuilder query)
			{
				ArgumentsValidator.ThrowIfQueryIsNull(query);

				var previousCountVariable = BuildPreviousCountVariableText(query);

				query.DeclareVariable(previousCountVariable, true);
			}

			/// <summary>
			/// Uses the first block's names, or calls CreateQueryBlockNames when First is null.
			/// </summary>
			private static string BuildPreviousCountVariableText(NonRecursiveCompositeQueryBuilder query) => 
				(query.Names.First ?? query.Names.CreateQueryBlockNames()).PreviousCountVariable + " bigint";
		}
	}
}
