/*
 * Builds a SQL Server statement that re-protects an existing asymmetric key's private key with a
 * new password, optionally guarded by an existence check. The constructor hands the old password
 * to the base class as EncryptionByPassword and turns CheckExistence on. GetSqlText then writes
 * the IF EXISTS line, which governs only the single statement that follows, and BuildAlterQuery
 * appends the ALTER statement.
 */
using System;
using System.Text;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Encryption
{
	public class AlterAsymmKeyQueryBuilder : CreateAsymmKeyQueryBuilder
	{
		#region Properties

		public virtual string NewPassword { get; set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Инициализирует объект построителя запросов с заданными именем базы данных и новым ключем.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="keyName">Имя ключа.</param>
		/// <param name="oldPassword">Старый пароль ключа.</param>
		/// <param name="newPassword">Новый пароль ключа.</param>
		public AlterAsymmKeyQueryBuilder( DatabaseGateway database, string keyName, string oldPassword = "", string newPassword = "" )
			: base( database, keyName, "RSA_2048", oldPassword )
		{
			NewPassword = newPassword;
			CheckExistence = true;
		}
		#endregion Constructors

		#region Methods

		public override void GetSqlText( StringBuilder builder )
		{
			if ( CheckExistence && !string.IsNullOrEmpty( KeyName ) )
			{
				// Brackets are trimmed and single quotes doubled so the name fits inside a string
				// literal; for example [my'key] becomes my''key.
				builder.AppendFormat( "IF EXISTS(SELECT [asymmetric_key_id] FROM [sys].[asymmetric_keys] WHERE [name] = '{0}')", KeyName.Trim( '[', ']' ).Replace( "'", "''" ) );
				builder.AppendLine();
			}
			BuildAlterQuery( builder );
		}

		protected internal void BuildAlterQuery( StringBuilder builder )
		{
			if ( string.IsNullOrWhiteSpace( KeyName ) )
				throw new NotSupportedException();

			builder.Append( "/* CryptoSQL start */   " );
			builder.Append( "ALTER ASYMMETRIC KEY " );
			builder.Append( KeyName );
			builder.Append( " WITH PRIVATE KEY " );
			builder.Append( " ( " );
			// The old password decrypts the private key and the new one re-encrypts it. A null
			// password renders as an empty literal.
			builder.Append( string.Format( " DECRYPTION BY PASSWORD = '{0}', ", EncryptionByPassword?.Replace( "'", "''" ) ) );
			builder.Append( string.Format( " ENCRYPTION BY PASSWORD = '{0}'", NewPassword?.Replace( "'", "''" ) ) );
			builder.Append( " ) " );
			builder.Append( "   /* CryptoSQL end */" );
		}

		#endregion Methods
	}
}
