/*
 * Fills a TableIndexExistsCache from the schema-wide index query, and answers single index checks
 * directly from the database. A full load clears the cache, opens a session and marks each
 * returned table and index pair as existing. ReadTableIndexExistsInfo bypasses the cache and
 * neither reads nor writes it.
 */
using System.Data;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.Database.Caches
{
	public class TableIndexExistsReader
	{
		public void LoadAllTablesIndexes(DatabaseGateway database, TableIndexExistsCache cache)
		{
			if (database == null)
				throw new System.ArgumentNullException(nameof(database));

			if (cache == null)
				throw new System.ArgumentNullException(nameof(cache));

			// Clearing comes first, so indexes dropped since the previous load are forgotten
			// instead of still being reported as present.
			cache.Clear();

			Query query = TableIndexExistsQueryBuilders.BuildReadAllIndexesNamesQuery(database);
			LoadIndexesInfo(database, cache, query);
		}

		/// <exception cref="ArgumentNullException">
		///		<paramref name="database" />, <paramref name="tableName" /> или <paramref name="indexName" /> является пустой ссылкой
		///</exception>
		public bool ReadTableIndexExistsInfo(DatabaseGateway database, string tableName, string indexName)
		{
			ArgumentsValidator.CheckArguments(database, tableName, indexName);

			var namingConvention = database.Naming;
			tableName = namingConvention.GetTableNameOnly(tableName);
			// The index name is reduced with the same naming function that is used for table
			// names.
			indexName = namingConvention.GetTableNameOnly(indexName);

			return DatabaseObjectExistQueries.CheckIndexExistsQuery(database, tableName, indexName);
		}

		private static void LoadIndexesInfo(DatabaseGateway database, TableIndexExistsCache cache, Query query)
		{
			// Columns are read by position, table and then index name, which matches the column
			// order of every dialect's template.
			using (database.CreateSession(null, true, IsolationLevel.Unspecified))
			using (var reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					string table = reader.GetString(0);
					string indexName = reader.GetString(1);
					cache.SetIndexExists(database, table, indexName, true);
				}
			}
		}
	}
}
