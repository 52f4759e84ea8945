/*
 * Emits an Oracle DROP TABLE statement for the stored table name.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleDropTableQuery : DropTableQuery
	{
		#region Конструкторы и деструкторы

		public OracleDropTableQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		#endregion

		#region Переопределённые методы

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// CASCADE CONSTRAINTS also removes foreign keys in other tables that point at this
			// table, so those keys do not block the drop.
			builder.Append("DROP TABLE ").Append(TableName).Append(" CASCADE CONSTRAINTS");
		}

		#endregion
	}
}
