/*
 * Builds a query that counts the table entries with a given name in SQLite's sqlite_master
 * catalog, so a result above zero means the table exists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	[SuppressMessage(  "Potential Code Quality Issues",  "RECS0154:Parameter is never used", Justification = "<Ожидание>")]
	internal sealed class SQLiteExistsTableQuery : ExistsTableQuery
	{

		#region Constructors
		public SQLiteExistsTableQuery(Database database, String tableName) 
			: base(database, tableName)
		{
		}
		#endregion

		#region Query construction

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// TableName is expected to carry one quote character on each end, and Substring strips
			// them: "Users" becomes Users. Single quotes are doubled to keep the string literal
			// valid. A name shorter than two characters makes Substring throw.
			builder.Append("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='").Append(TableName.Substring(1, TableName.Length - 2).Replace("'", "''")).Append('\'');
		}
		#endregion
	}
}
