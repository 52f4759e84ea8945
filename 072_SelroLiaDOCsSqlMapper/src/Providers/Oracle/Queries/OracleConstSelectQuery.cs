/*
 * Builds an Oracle SELECT that returns a set of constant rows as a table. Each row is written as a
 * SELECT of literal values FROM DUAL, and the rows are joined with UNION ALL inside a WITH clause
 * named by the packet table name. An outer SELECT then lists every field, qualified by that name,
 * from the WITH result.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleConstSelectQuery : ConstSelectQuery
	{
		public OracleConstSelectQuery( Database database, string tableName )
			: base( database, tableName )
		{
		}

		protected override void BuildPackets( StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount )
		{
			string tableName = GetPacketTableName();

			builder.
				Append( "SELECT *" ).AppendLine().
				Append( " FROM (" ).AppendLine().
				Append( " WITH " ).Append( tableName ).Append( " AS (" );

			int fieldMaxIndex = _fields.Count - 1;

			if( rowCount >= 10 )
				builder.Append( string.Format( " /* count: {0} */", rowCount ) );

			builder.AppendLine();

			for( int i = 0; i < rowCount; i++ )
			{
				// Every row after the first starts with UNION ALL, so 3 rows give SELECT … UNION
				// ALL SELECT … UNION ALL SELECT ….
				if( i > 0 )
					builder.Append( " UNION ALL " );

				builder.Append( "SELECT " );

				for( int f = 0; f <= fieldMaxIndex; f++ )
				{
					MultiValueField field = _fields[ f ];

					// Byte array fields are escaped with the context as well. All other fields are
					// escaped from the database and the row index only.
					string value = field is ByteArrayMultiValueField ? field.GetEscapedString( Database, context, i ) : field.GetEscapedString( Database, i );

					builder.Append( value ).Append( " AS " ).Append( field.Name );
					// The comma goes only between fields, never after the last one.
					if( f < fieldMaxIndex )
						builder.Append( ", " );
				}

				// Oracle needs a FROM clause, so DUAL lets a SELECT of plain literals run.
				builder.AppendLine( " FROM DUAL" );
			}

			builder.AppendLine( ")" ).
				Append( " SELECT " );

			QueryConstructor.BuildFields( builder, _fields, f => Naming.BuildRawNameWithAlias( builder, tableName, f.Name ) );

			// The derived table gets the same alias as the WITH name, so the field qualifiers
			// built above also work outside it.
			builder.Append( " FROM " ).Append( tableName ).Append( ") " ).
				Append( tableName ).AppendLine();
		}

		protected override void BuildBlock( StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName )
		{
		}

		protected override void BuildPacketBlock( StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount, string tableName )
		{
		}
	}
}
