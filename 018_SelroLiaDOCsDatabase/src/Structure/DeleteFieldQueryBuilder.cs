/*
 * Drops one column from a table and picks the statement by server type. SQL Server guards the drop
 * with a sys.columns lookup, and PostgreSQL drops directly. Oracle checks that the column exists
 * at run time and runs the drop itself instead of producing text.
 */
using System;
using System.Data.Common;
using System.Text;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Structure
{
	/// <summary>
	/// Удаляет поле таблицы
	/// </summary>
	public class DeleteFieldQueryBuilder : StructureQuery
	{
		/// <summary>
		/// Оператор для удаления столбца из таблицы
		/// </summary>
		/// <param name="tableName">Имя таблицы</param>
		/// <param name="fieldName">Имя столбца</param>
		public DeleteFieldQueryBuilder(string tableName, string fieldName, DatabaseGateway database) : base(database)
		{
			TableName = tableName;
			FieldName = fieldName;
		}

		public string TableName { get; set; }
		public string FieldName { get; set; }

		public override void GetSqlText(StringBuilder builder)
		{
			DatabaseServerType dbType = Database.DatabaseServer;
			if (dbType == DatabaseServerType.SqlServer)
			{
				// Brackets are trimmed from the column name because sys.columns stores names
				// without them; the ALTER on the next script line runs only when the lookup finds
				// the column.
				builder.AppendFormat("IF EXISTS (SELECT [name] FROM sys.columns WHERE [object_id] = OBJECT_ID(N'{0}') AND [name] = N'{1}')", TableName, FieldName.Trim('[', ']'));
				builder.AppendLine();
				builder.AppendFormat("ALTER TABLE {0} DROP COLUMN {1}", TableName, FieldName);
			}
			else
				throw new NotSupportedException($"Database.DatabaseServer = {Database.DatabaseServer}");
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			builder.AppendFormat("ALTER TABLE {0} DROP COLUMN {1};", TableName, FieldName);
		}

		public override object ExecuteOracle(ExecuteType type)
		{
			// A missing column yields 0 and no DDL is run.
			if (!CheckOracleFieldExists(TableName, FieldName))
				return 0;

			return Database.ExecuteNonQuery($"ALTER TABLE {TableName} DROP COLUMN {FieldName}", -1);
		}

		public override void GetOracleText(StringBuilder builder)
		{
			// Oracle work goes through ExecuteOracle, so a text form is refused.
			throw new NotSupportedException();
		}
	}
}
