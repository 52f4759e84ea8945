/*
 * Emits an Oracle DROP VIEW statement for the name held in TableName. Unlike the other queries
 * here, this class is not sealed.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal class OracleDropViewQuery : DropViewQuery
	{
		#region Конструкторы и деструкторы

		public OracleDropViewQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		#endregion

		#region Переопределённые методы

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// The name is appended as stored, without the GetClearName step used by the existence
			// queries.
			builder.Append("DROP VIEW ").Append(TableName).Append(" CASCADE CONSTRAINTS");
		}

		#endregion
	}
}
