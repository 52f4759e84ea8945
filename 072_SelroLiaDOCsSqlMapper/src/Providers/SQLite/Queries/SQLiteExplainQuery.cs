/*
 * Wraps another query so that SQLite returns its query plan instead of executing it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	[SuppressMessage( "Potential Code Quality Issues",   "RECS0154:Parameter is never used",    Justification = "<Ожидание>")]
	internal sealed class SQLiteExplainQuery : ExplainQuery
	{
		public SQLiteExplainQuery(Database database, Query owner) : base(database, owner)
		{

		}
		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			builder.Append(@"EXPLAIN QUERY PLAN ");
			// The owner writes its SQL into the same builder and context, so whatever it adds to
			// the context belongs to this statement.
			Owner.BuildSql(builder, context);
		}
	}
}
