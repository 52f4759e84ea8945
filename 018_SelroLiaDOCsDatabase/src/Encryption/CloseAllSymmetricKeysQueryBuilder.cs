/*
 * Builds the SQL Server text that closes every symmetric key open in the session. Only GetSqlText
 * produces output.
 */
using System;
using System.Text;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Encryption
{
	using SelroLia.DOCs.Database.Structure;

	///<summary>
	/// Построитель sql-код для закрытия всех открытых симметричных ключей.
	///</summary>
	[DatabasePlatform( DatabaseEngine.MSSQL2008R2_Plus )]
	public class CloseAllSymmetricKeysQueryBuilder : StructureQuery
	{
		public CloseAllSymmetricKeysQueryBuilder( DatabaseGateway database )
			: base( database )
		{
		}

		public override void GetSqlText( StringBuilder builder )
		{
			BuildCloseKeysQuery( builder );
		}

		public override void GetPostgreSqlText( StringBuilder builder )
		{
			// Closing keys is generated for SQL Server only, so the PostgreSQL and Oracle paths
			// throw NotSupportedException instead of producing text.
			throw new NotSupportedException();
		}

		public override object ExecuteOracle( ExecuteType type )
		{
			throw new NotSupportedException();
		}

		public override void GetOracleText( StringBuilder builder )
		{
			throw new NotSupportedException();
		}

		protected internal virtual void BuildCloseKeysQuery( StringBuilder builder )
		{
			builder.Append( "/* CryptoSQL start */   " );
			builder.Append( "CLOSE ALL SYMMETRIC KEYS" );
			builder.Append( "   /* CryptoSQL end */" );
		}
	}
}
