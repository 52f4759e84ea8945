/*
 * Builds a query that counts the view entries with a given name in SQLite's sqlite_master catalog,
 * so a result above zero means the view exists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;
namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	[SuppressMessage(  "Potential Code Quality Issues",  "RECS0154:Parameter is never used", Justification = "<Ожидание>")]
	internal sealed class SQLiteExistsViewQuery : ExistsViewQuery
	{

		#region Constructors		
		public SQLiteExistsViewQuery(Database database, String viewName) 
			: base(database, viewName)
		{
		}
		#endregion

		#region Query construction

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// The stored view name loses its first and last characters, which are assumed to be
			// quotes, and its single quotes are doubled. A name shorter than two characters makes
			// Substring throw.
			builder.Append("SELECT COUNT(*) FROM sqlite_master AS v WHERE v.type = 'view' AND v.name = '").Append(ViewName.Substring(1, ViewName.Length - 2).Replace("'", "''")).Append('\'');
		}
		#endregion
	}
}
