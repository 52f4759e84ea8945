/*
 * Builds SQL Server text that closes one symmetric key, named by KeyName, which the constructor
 * sets. GetSqlText delegates to BuildCloseKeyQuery.
 */
using System;
using System.Text;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Encryption
{
	using SelroLia.DOCs.Database.Structure;

	///<summary>
	/// Построитель sql-код для закрытия заданного симметричного ключа.
	///</summary>
	public class CloseSymmetricKeyQueryBuilder : StructureQuery
	{
		/// <summary>
		/// Получает или устанавливает имя ключа.
		/// </summary>
		public virtual string KeyName { get; set; }

		public CloseSymmetricKeyQueryBuilder( DatabaseGateway database, string keyName )
			: base( database )
		{
			KeyName = keyName;
		}

		public override void GetSqlText( StringBuilder builder )
		{
			BuildCloseKeyQuery( builder );
		}

		public override void GetPostgreSqlText( StringBuilder builder )
		{
			// PostgreSQL and Oracle are not supported, so their text builders and execution throw.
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

		protected internal virtual void BuildCloseKeyQuery( StringBuilder builder )
		{
			// A null, empty or whitespace name throws before anything is appended to the builder.
			if ( string.IsNullOrWhiteSpace( KeyName ) )
				throw new NotSupportedException();

			builder.Append( "/* CryptoSQL start */   " );
			// KeyName is inserted exactly as given, so any brackets must already be present.
			builder.AppendFormat( "CLOSE SYMMETRIC KEY {0}", KeyName );
			builder.Append( "   /* CryptoSQL end */" );
		}
	}
}
