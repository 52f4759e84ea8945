/*
 * Writes an Oracle DELETE: the optional query name, the table name as given, then the base class
 * WHERE block built from the context.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleDeleteQuery : DeleteQuery
	{
		public OracleDeleteQuery( Database database, string tableName )
			: base( database, tableName )
		{
		}

		internal override void BuildSql( StringBuilder builder, SqlContext context )
		{
			AppendQueryName( builder );

			builder.Append( "DELETE FROM " ).Append( TableName );
			BuildWhereBlock( builder, context );
		}
	}
}
