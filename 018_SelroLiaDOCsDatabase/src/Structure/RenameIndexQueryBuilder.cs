/*
 * Produces an index rename for each server from names that Create validates; Create is the only
 * way to construct the builder. RenameFieldQueryBuilder.Unquote removes any quoting, and each
 * server's text then adds the quoting it needs.
 */
using System;
using System.Text;

namespace SelroLia.DOCs.Database.Structure
{
	/// <summary>
	/// Renames an index of a table.
	/// </summary>
	public class RenameIndexQueryBuilder : StructureQuery
	{
		private RenameIndexQueryBuilder(string tableName, string indexName, string newIndexName, DatabaseGateway database) : base(database)
		{
			TableName = tableName;
			IndexName = indexName;
			NewIndexName = newIndexName;
		}

		public static RenameIndexQueryBuilder Create(string tableName, string indexName, string newIndexName, DatabaseGateway database)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));
			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));
			if (string.IsNullOrEmpty(indexName))
				throw new ArgumentNullException(nameof(indexName));
			if (string.IsNullOrEmpty(newIndexName))
				throw new ArgumentNullException(nameof(newIndexName));

			return new RenameIndexQueryBuilder(tableName, indexName, newIndexName, database);
		}

		public string TableName { get; }

		public string IndexName { get; }

		public string NewIndexName { get; }

		public override void GetSqlText(StringBuilder builder)
		{
			// On SQL Server the index is addressed through its table, so the path is schema, table
			// and index, with the object type INDEX.
			builder.AppendFormat("EXEC sp_rename N'[{0}].[{1}].[{2}]', N'{3}', N'INDEX'",
				RenameFieldQueryBuilder.Unquote(Database.Schema), RenameFieldQueryBuilder.Unquote(Database.GetTableNameOnly(TableName)),
				RenameFieldQueryBuilder.Unquote(IndexName), RenameFieldQueryBuilder.Unquote(NewIndexName));
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			// PostgreSQL qualifies the index with Database.Schema as stored, and the double-quoted
			// names keep their case.
			builder.AppendFormat("ALTER INDEX {0}.\"{1}\" RENAME TO \"{2}\"",
				Database.Schema, RenameFieldQueryBuilder.Unquote(IndexName), RenameFieldQueryBuilder.Unquote(NewIndexName));
		}

		public override void GetOracleText(StringBuilder builder)
		{
			// The Oracle statement names the index without a schema or table, and the double
			// quotes keep the names case-sensitive.
			builder.AppendFormat("ALTER INDEX \"{0}\" RENAME TO \"{1}\"",
				RenameFieldQueryBuilder.Unquote(IndexName), RenameFieldQueryBuilder.Unquote(NewIndexName));
		}
	}
}
