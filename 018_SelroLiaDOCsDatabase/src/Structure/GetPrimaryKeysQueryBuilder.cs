/*
 * Looks up a table's primary key in the catalog views: INFORMATION_SCHEMA on SQL Server and
 * PostgreSQL, ALL_CONSTRAINTS and ALL_CONS_COLUMNS on Oracle, with the text chosen by server type.
 * The bare schema and table names are escaped into the text. The rows are read inside a
 * DatabaseSession. The first row's constraint name and every row's column name build a PrimaryKey.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Structure
{
	/// <summary>
	/// Reads a table's primary key (constraint name and columns in key order) from the server's
	/// catalog. The schema and table name go to the server as query parameters.
	/// </summary>
	public static class GetPrimaryKeysQueryBuilder
	{
		private const string _sqlServerAndPostgreSql =
			"SELECT tc.CONSTRAINT_NAME, kcu.COLUMN_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc " +
			"JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE kcu ON kcu.CONSTRAINT_NAME = tc.CONSTRAINT_NAME " +
			"AND kcu.CONSTRAINT_SCHEMA = tc.CONSTRAINT_SCHEMA AND kcu.TABLE_NAME = tc.TABLE_NAME " +
			"WHERE tc.CONSTRAINT_TYPE = 'PRIMARY KEY' AND tc.TABLE_SCHEMA = {0} AND tc.TABLE_NAME = {1} " +
			"ORDER BY kcu.ORDINAL_POSITION";

		private const string _oracle =
			"SELECT c.CONSTRAINT_NAME, cc.COLUMN_NAME FROM ALL_CONSTRAINTS c " +
			"JOIN ALL_CONS_COLUMNS cc ON cc.OWNER = c.OWNER AND cc.CONSTRAINT_NAME = c.CONSTRAINT_NAME " +
			"WHERE c.CONSTRAINT_TYPE = 'P' AND c.OWNER = {0} AND c.TABLE_NAME = {1} ORDER BY cc.POSITION";

		/// <summary>
		/// The table's primary key, or null when the table has none.
		/// </summary>
		public static PrimaryKey GetPrimaryKey(DatabaseGateway database, string tableName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));
			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			// Brackets and double quotes are stripped from both ends so the names can be compared
			// with the bare names in the catalog; for example, [dbo] becomes dbo.
			string schema = database.Schema.Trim('[', ']', '"');
			string tableNameOnly = database.Naming.GetTableNameOnly(tableName).Trim('[', ']', '"');
			string text;

			switch (database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
				case DatabaseServerType.PostgreSql:
					text = _sqlServerAndPostgreSql;
					break;
				case DatabaseServerType.Oracle:
					text = _oracle;
					// Oracle's catalog stores unquoted identifiers in upper case, so both names
					// are upper-cased with the invariant culture.
					schema = schema.ToUpper(CultureInfo.InvariantCulture);
					tableNameOnly = tableNameOnly.ToUpper(CultureInfo.InvariantCulture);
					break;
				default:
					throw new PlatformNotSupportedException($"{database.DatabaseServer}");
			}

			var query = new RawQuery(database, string.Empty, true);
			query.RawSql = string.Format(text, (string)query.Escape(schema), (string)query.Escape(tableNameOnly));

			string keyName = null;
			var fields = new List<string>();
			using (new DatabaseSession(database))
			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					// All rows belong to the one primary key, so the name is taken once. A key on
					// DocId and Version gives two rows and the fields DocId, Version, in the order
					// the query sorts them.
					keyName = keyName ?? reader.GetString(0);
					fields.Add(reader.GetString(1));
				}
			}

			// No rows means no primary key constraint matched, and the method returns null.
			return keyName == null ? null : new PrimaryKey(tableName, keyName, fields.ToArray());
		}
	}
}
