/*
 * Drops a table's primary key constraint by name, with one statement form for each server.
 */
using System.Text;

namespace SelroLia.DOCs.Database.Structure
{
	/// <summary>
	/// Удаляет первичный ключ
	/// </summary>
	public class DeletePrimaryKeyQueryBuilder : StructureQuery
	{
		/// <summary>
		/// Оператор для удаления первичного ключа
		/// </summary>
		/// <param name="tableName">Имя таблицы</param>
		/// <param name="pkName">Имя первичного ключа</param>
		public DeletePrimaryKeyQueryBuilder(string tableName, string pkName, DatabaseGateway database) : base(database)
		{
			TableName = tableName;
			PrimaryKey = pkName;
		}

		public string TableName { get; set; }
		public string PrimaryKey { get; set; }

		public override void GetSqlText(StringBuilder builder)
		{
			// OBJECT_ID with type 'PK' guards the drop, and the table is bracketed under dbo using
			// its bare name.
			builder.AppendFormat("IF (OBJECT_ID('[{1}]', 'PK') IS NOT NULL) ALTER TABLE [dbo].[{0}] DROP CONSTRAINT [{1}]", Database.GetTableNameOnly(TableName), PrimaryKey);
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			// The two IF EXISTS clauses make a missing table or key a no-op; CASCADE also removes
			// dependent objects, such as foreign keys that reference the key.
			builder.AppendFormat("ALTER TABLE IF EXISTS {0} DROP CONSTRAINT IF EXISTS {1} CASCADE;", TableName, PrimaryKey);
		}

		public override void GetOracleText(StringBuilder builder)
		{
			builder.AppendFormat("ALTER TABLE {0} DROP CONSTRAINT {1}", TableName, PrimaryKey);
		}
	}
}
