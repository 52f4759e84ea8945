/*
 * Builds an Oracle query that adds up the bytes of the table's segments in dba_segments. It
 * filters on the database's schema name as owner, on segment type TABLE, and on the table name as
 * returned by the naming's GetClearName.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleTableSizeQuery : TableSizeQuery
	{
		public OracleTableSizeQuery( Database database, string tableName )
			: base( database, tableName )
		{
		}

		internal override void BuildSql( StringBuilder builder, SqlContext context )
		{
			builder.Append( "SELECT SUM(bytes) FROM dba_segments " ).
				Append( "WHERE owner='" ).Append( Database.Details.SchemaName ).Append( '\'' ).
				Append( " AND segment_type = 'TABLE'" ).
				Append( " AND segment_name='" ).Append( Database.Naming.GetClearName( TableName ) ).Append( '\'' );
		}
	}
}
