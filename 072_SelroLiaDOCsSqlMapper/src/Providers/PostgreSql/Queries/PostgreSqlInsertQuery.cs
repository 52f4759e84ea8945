/*
 * Builds PostgreSQL INSERT SQL from the shared begin and end parts. It throws
 * NotSupportedException before writing any SQL if the query asks for fields to be returned.
 */
using System;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	internal sealed class PostgreSqlInsertQuery<TResult> : InsertQuery<TResult>
	{
		public PostgreSqlInsertQuery( Database database, string tableName ) : base( database, tableName )
		{

		}

		internal override void BuildSql( StringBuilder builder, SqlContext context )
		{
			if ( _returningFields.Count > 0 )
				throw new NotSupportedException( "RETURNING" );

			BuildSqlBegin( builder );

			BuildSqlEnd( builder, context );
		}
	}
}
