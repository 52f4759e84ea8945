/*
 * Drops a table if it exists. SQL Server and PostgreSQL get guarded DROP TABLE text. Oracle runs a
 * series of statements instead: an existence check, a drop for each trigger, the table drop with
 * its constraints, and then removal of the table's SQ_ sequence.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Structure
{
	/// <summary>
	/// Удаление таблицы
	/// </summary>
	public class DeleteTableQueryBuilder : StructureQuery
	{
		/// <summary>
		/// Инициализация команды для удаления объекта.
		/// </summary>
		public DeleteTableQueryBuilder(string tableName, DatabaseGateway database) : base(database)
		{
			TableName = tableName;
		}

		public string TableName { get; set; }

		/// <summary>
		/// Возвращает текст команды
		/// </summary>
		public override void GetSqlText(StringBuilder builder)
		{
			// OBJECT_ID with type 'U' limits the check to user tables; the DROP on the next script
			// line runs only when it finds one.
			builder.AppendFormat("IF OBJECT_ID(N'{0}', N'U') IS NOT NULL", TableName);
			builder.AppendLine();
			builder.Append("DROP TABLE ");
			builder.Append(TableName);
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			builder.AppendFormat("DROP TABLE IF EXISTS {0} CASCADE", TableName);
		}

		public override object ExecuteOracle(ExecuteType type)
		{
			if (!CheckOracleTableExists(TableName))
				return 0;

			List<string> triggers = new List<string>();
			string query = $"SELECT DISTINCT TRIGGER_NAME FROM USER_TRIGGER_COLS WHERE TABLE_NAME = '{TableName.Trim('"')}'";
			// Trigger names are buffered and the reader is disposed before any DROP runs, so no
			// command is issued while the reader is open.
			using (DbDataReader reader = Database.ExecuteReader(query, -1))
			{
				while (reader.Read())
					triggers.Add(reader.GetString(0));
			}
			foreach (var trigger in triggers)
				Database.ExecuteNonQuery($@"DROP TRIGGER ""{trigger}""", -1);
			int result = Database.ExecuteNonQuery($"DROP TABLE {TableName} CASCADE CONSTRAINTS", -1);

			// The sequence name is SQ_ plus the unquoted table name, e.g. "DOCS" gives SQ_DOCS; it
			// is dropped only when SEQ lists it.
			query = $"SELECT COUNT(*) FROM SEQ WHERE SEQUENCE_NAME = 'SQ_{TableName.Trim('"')}'";
			if (Convert.ToInt32(Database.ExecuteScalar(query, -1)) > 0)
				Database.ExecuteNonQuery($@"DROP SEQUENCE ""SQ_{TableName.Trim('"')}""", -1);

			// Returns the result of DROP TABLE; the trigger and sequence drops do not change it.
			return result;
		}

		public override void GetOracleText(StringBuilder builder)
		{
			throw new NotSupportedException();
		}
	}
}
