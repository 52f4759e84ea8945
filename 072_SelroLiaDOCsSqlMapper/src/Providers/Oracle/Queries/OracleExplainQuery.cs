/*
 * Puts EXPLAIN PLAN FOR in front of the owner query's statement. The owner's SQL is written into
 * the same builder with the same context.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleExplainQuery : ExplainQuery
	{
		public OracleExplainQuery( Database database, Query owner )
			: base( database, owner )
		{
		}

		internal override void BuildSql( StringBuilder builder, SqlContext context )
		{
			builder.Append( "EXPLAIN PLAN FOR " );
			Owner.BuildSql( builder, context );
		}
	}
}
