/*
 * Drops a named foreign key constraint from a table, with one statement form for each server.
 */
using System.Text;

namespace SelroLia.DOCs.Database.Structure
{
	/// <summary>
	/// Удаляет внешний ключ
	/// </summary>
	public class DeleteForeignKeyQueryBuilder : StructureQuery
	{
		/// <summary>
		/// Оператор для удаления внешнего ключа
		/// </summary>
		/// <param name="tableName">Имя таблицы</param>
		/// <param name="fkName">Имя внешнего ключа</param>
		public DeleteForeignKeyQueryBuilder(string tableName, string fkName, DatabaseGateway database) : base(database)
		{
			TableName = tableName;
			ForeignKeyName = fkName;
		}

		public string TableName { get; set; }
		public string ForeignKeyName { get; set; }

		public override void GetSqlText(StringBuilder builder)
		{
			// OBJECT_ID with type 'F' checks that the constraint exists first; GetTableNameOnly
			// gives the bare table name so it can be bracketed under dbo.
			builder.AppendFormat("IF (OBJECT_ID('[{1}]', 'F') IS NOT NULL) ALTER TABLE [dbo].[{0}] DROP CONSTRAINT [{1}]", Database.GetTableNameOnly(TableName), ForeignKeyName);
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			// IF EXISTS makes a missing constraint a no-op, and CASCADE also drops objects that
			// depend on it.
			builder.AppendFormat("ALTER TABLE {0} DROP CONSTRAINT IF EXISTS {1} CASCADE;", TableName, ForeignKeyName);
		}

		public override void GetOracleText(StringBuilder builder)
		{
			builder.AppendFormat("ALTER TABLE {0} DROP CONSTRAINT {1}", TableName, ForeignKeyName);
		}
	}
}
