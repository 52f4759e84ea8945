/*
 * Returns the names of the indexes on one column of a table. It validates the arguments, fills in
 * the server-specific "GetTableColumnIndexes" query from the repository, and runs it as a raw
 * query that yields a list of strings.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Resources;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.Database.DatabaseObjects
{
	public static class TableColumnIndexesReader
	{
		public static IEnumerable<string> GetColumnIndexes(DatabaseGateway database, string tableName, string columnName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			if (string.IsNullOrEmpty(columnName))
				throw new ArgumentNullException(nameof(columnName));

			var sql = GetColumnIndexesSql(database, tableName, columnName);

			return new RawQuery(database, sql).Get<List<string>>(true);
		}

		private static string GetColumnIndexesSql(DatabaseGateway database, string tableName, string columnName)
		{
			var naming = database.Naming;
			var maxIndexNameLen = database.GetSystemObjectNameMaxLenUnsafe();

			string tableNameOnly = naming.GetTableNameOnly(tableName);

			// The table name is cut to the server's maximum system object name length. For
			// example, with a limit of 30, a 40-character name is reduced to its first 30
			// characters.
			if (tableNameOnly.Length > maxIndexNameLen)
				tableNameOnly = tableNameOnly.Substring(0, maxIndexNameLen);

			string columnNameOnly = naming.GetTableNameOnly(columnName);

			// The schema is passed with parentheses removed, and only the column name goes through
			// database.Escape.
			return QueriesRepository.GetQuery(database, "GetTableColumnIndexes", SqlValidatorMode.None, null, database.Schema.RemoveParentheses(), tableNameOnly, database.Escape(columnNameOnly));
		}
	}
}
