/*
 * Runs the primary-key catalog queries and feeds each returned row into a TablePrimaryKeysCache. A
 * full load clears the cache first and then reads every table of the schema. A single-table load
 * adds that table's rows without clearing anything, then returns what the cache holds for that
 * table.
 */
using System.Data;

namespace SelroLia.DOCs.Database.Caches
{
	public class PrimaryKeysInfoReader
	{
		public virtual void LoadAllTablesPrimaryKeys(DatabaseGateway database, TablePrimaryKeysCache cache)
		{
			if (database == null)
				throw new System.ArgumentNullException(nameof(database));

			if (cache == null)
				throw new System.ArgumentNullException(nameof(cache));

			// Clearing comes first, so keys of tables dropped since the last load do not survive,
			// and a query that fails leaves the cache empty.
			cache.Clear();

			Query query = PrimaryKeysInfoQueryBuilders.BuildReadAllTablesPrimaryKeyColumnsQuery(database);
			LoadPrimaryKeysInfo(database, cache, query);
		}

		/// <exception cref="ArgumentNullException">
		///		<paramref name="database" />, <paramref name="tableName" />  или <paramref name="cache" /> является пустой ссылкой
		///</exception>
		public virtual TablePrimaryKeys LoadTablePrimaryKeys(DatabaseGateway database, TablePrimaryKeysCache cache, string tableName)
		{
			ArgumentsValidator.CheckArguments(database, tableName);

			if (cache == null)
				throw new System.ArgumentNullException(nameof(cache));

			// The table name is reduced to its bare form before the dialect query is built, and
			// the original name is used for the cache lookup afterwards.
			Query query = PrimaryKeysInfoQueryBuilders.BuildReadTablePrimaryKeyColumnsQuery(database, database.Naming.GetTableNameOnly(tableName));
			LoadPrimaryKeysInfo(database, cache, query);

			return cache.TryGetTablePrimaryKeys(database, tableName);
		}

		protected virtual void LoadPrimaryKeysInfo(DatabaseGateway database, TablePrimaryKeysCache cache, Query query)
		{
			// The session is opened before the reader and disposed after it. Columns are read by
			// position, so every dialect's query must return table, column and identity flag in
			// that order.
			using (database.CreateSession(null, true, IsolationLevel.Unspecified))
			using (var reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					string table = reader.GetString(0);
					string column = reader.GetString(1);
					int isIdentity = reader.GetInt32(2);
					cache.AddTablePrimaryKeyColumn(database, table, column, isIdentity);
				}
			}
		}
	}
}
