/*
 * Builds an Oracle query that counts the rows of the all_views dictionary view for the database's
 * schema and the view name, so a count of 0 means the view does not exist.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleExistsViewQuery : ExistsViewQuery
	{
		#region Конструкторы и деструкторы

		public OracleExistsViewQuery(Database database, string viewName) : base(database, viewName)
		{
		}

		#endregion

		#region Переопределённые методы

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// The view name goes through the same GetClearName step as in the table existence
			// query.
			builder
				.Append("SELECT COUNT(1) FROM all_views v WHERE v.owner = '")
				.Append(Database.Details.SchemaName)
				.Append("' AND v.view_name = '")
				.Append(Database.Naming.GetClearName(ViewName))
				.Append('\'');
		}

		#endregion
	}
}
