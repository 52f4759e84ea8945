/*
 * Writes an Oracle UPDATE: the optional query name, the schema-qualified table name, a
 * comma-separated SET list, then the base WHERE block.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleUpdateQuery : UpdateQuery
	{
		public OracleUpdateQuery( Database database, string tableName )
			: base( database, tableName )
		{
		}

		internal override void BuildSql( StringBuilder builder, SqlContext context )
		{
			AppendQueryName( builder );

			builder.Append( "UPDATE " ).Append( Database.Naming.GetNameWithSchema( TableName ) ).AppendLine().
				Append( "    SET " );

			// Each field becomes "name = value". The value is escaped once with the context and
			// not once per row index.
			QueryConstructor.BuildFields( builder, _fields, f => builder.Append( f.Name ).Append( " = " ).Append( f.GetEscapedString( Database, context ) ) );

			BuildWhereBlock( builder, context );
		}
	}
}
