/*
 * Builds an Oracle UPDATE that sets several columns at once from a tuple, in the form SET (target
 * columns) = (SELECT data columns FROM …). The subquery reads from an inline table of constant
 * rows: one SELECT … FROM DUAL per row, joined with UNION ALL inside a WITH named by DataAlias.
 * Block fields supply the subquery's WHERE, and the base WHERE block then limits which target rows
 * are updated.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleMultiUpdateQuery : MultiUpdateQuery
	{
		public OracleMultiUpdateQuery( Database database, string tableName )
			: base( database, tableName )
		{
		}

		protected override void BuildPackets( StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount )
		{
			// PrepareFields gets the target alias. Each entry in fields pairs a data-side name
			// (Key) with a target column (Value).
			var (fields, blockFields) = PrepareFields( Alias );

			AppendQueryName( builder );

			builder.Append( "UPDATE " ).Append( TableName ).Append( ' ' ).Append( Alias ).AppendLine().
				Append( "    SET (" );

			// Oracle matches the tuple by position. The target columns here must therefore come in
			// the same order as the data columns selected below.
			QueryConstructor.BuildFields( builder, fields, f => Naming.BuildRawNameWithAlias( builder, Alias, f.Value ) );

			builder.AppendLine().
				Append( ") = (" ).AppendLine().
				Append( "SELECT " );

			QueryConstructor.BuildFields( builder, fields, f => Naming.BuildRawNameWithAlias( builder, DataAlias, f.Key ) );

			builder.AppendLine().
				Append( " FROM ( WITH " ).Append( DataAlias ).Append( " AS (" ).AppendLine();

			int fieldMaxIndex = _fields.Count - 1;

			// Each row becomes a SELECT of escaped literals FROM DUAL. Byte array fields also get
			// the context.
			for( int i = 0; i < rowCount; i++ )
			{
				if( i > 0 )
					builder.Append( " UNION ALL " );

				builder.Append( "SELECT " );

				for( int f = 0; f <= fieldMaxIndex; f++ )
				{
					MultiValueField field = _fields[ f ];

					string value = field is ByteArrayMultiValueField ? field.GetEscapedString( Database, context, i ) : field.GetEscapedString( Database, i );

					builder.Append( value ).Append( " AS " ).Append( field.Name );
					if( f < fieldMaxIndex )
						builder.Append( ", " );
				}

				builder.AppendLine( " FROM DUAL" );
			}

			builder.AppendLine( ")" ).
				Append( " SELECT " );

			QueryConstructor.BuildFields( builder, _fields, f => Naming.BuildRawNameWithAlias( builder, DataAlias, f.Name ) );

			builder.Append( " FROM " ).Append( DataAlias ).Append( ") " ).
				Append( DataAlias );

			// This condition sits inside the closing parenthesis, so it filters the subquery rows
			// and not the updated table.
			blockFields.BuildSql( builder, context, "\r\nWHERE", null );

			builder.Append( "\r\n)" );

			// The outer WHERE chooses which rows of the target table are updated.
			BuildWhereBlock( builder, context );
		}
	}
}
