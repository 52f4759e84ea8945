/*
 * Builds an Oracle query that counts the rows of the ALL_TABLES dictionary view that match the
 * database's schema and the table name, so a result of 0 means the table is absent.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleExistsTableQuery : ExistsTableQuery
	{
		#region Конструкторы и деструкторы

		public OracleExistsTableQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		#endregion

		#region Переопределённые методы

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// Both values are written straight into quoted literals inside the query text.
			builder
				.Append("SELECT COUNT(1) FROM ALL_TABLES WHERE OWNER = '")
				.Append(Database.Details.SchemaName)
				.Append("'\r\n    AND TABLE_NAME = '")
				.Append(Database.Naming.GetClearName(TableName))
				.Append('\'');
		}

		#endregion
	}
}
