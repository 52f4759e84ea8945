/*
 * Builds the SQL Server OPEN SYMMETRIC KEY statement and picks the DECRYPTION BY clause from the
 * mechanism: an asymmetric key or certificate with a password, a symmetric key, or a bare
 * password. Other servers throw NotSupportedException.
 */
using System;
using System.Text;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.Database.Encryption
{
	/// <summary>
	/// Войти в режим работы с заданным ключом
	/// </summary>
	[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
	public class OpenSymmetricKeyQueryBuilder : StructureQuery
	{
		public string KeyName { get; set; }
		public string Password { get; set; }
		public string DecryptBy { get; set; }
		public KeyDecryptionMechanism DecryptionMechanism = KeyDecryptionMechanism.PASSWORD;
		public OpenSymmetricKeyQueryBuilder(DatabaseGateway database
				, string keyName, KeyDecryptionMechanism decryptionMechanism
				, string decryptBy, string password)
			: base(database)
		{
			KeyName = keyName;
			DecryptionMechanism = decryptionMechanism;
			DecryptBy = decryptBy;
			Password = password;
		}

		public override void GetSqlText(StringBuilder builder)
		{
			BuildOpenKeyQuery(builder);
		}
		public override object ExecuteOracle(ExecuteType type)
		{
			throw new NotSupportedException();
		}
		public override void GetPostgreSqlText(StringBuilder builder)
		{
			throw new NotSupportedException();
		}
		public override void GetOracleText(StringBuilder builder)
		{
			throw new NotSupportedException();
		}

		protected internal void BuildOpenKeyQuery(StringBuilder builder)
		{
			if(string.IsNullOrWhiteSpace(KeyName))
				throw new NotSupportedException();

			builder.Append("/* CryptoSQL start */   ");
			try
			{
				// Only the password has its quotes doubled; KeyName and DecryptBy are inserted
				// verbatim.
				builder.AppendFormat("OPEN SYMMETRIC KEY {0} DECRYPTION BY ", KeyName);

				if(DecryptionMechanism == KeyDecryptionMechanism.ASYMMETRIC_KEY)
				{
					// Key K, mechanism ASYMMETRIC_KEY, DecryptBy A and password p'q give OPEN
					// SYMMETRIC KEY K DECRYPTION BY ASYMMETRIC KEY A WITH PASSWORD = 'p''q'. A
					// null password formats as empty quotes.
					builder.AppendFormat("ASYMMETRIC KEY {0} WITH PASSWORD = '{1}'",
						DecryptBy,
						Password?.Replace("'", "''"));
				}
				else if(DecryptionMechanism == KeyDecryptionMechanism.SYMMETRIC_KEY)
				{
					builder.AppendFormat("SYMMETRIC KEY {0}",
						DecryptBy);
				}
				else if(DecryptionMechanism == KeyDecryptionMechanism.CERTIFICATE)
				{
					builder.AppendFormat("CERTIFICATE {0} WITH PASSWORD = '{1}'",
						DecryptBy,
						Password?.Replace("'", "''"));
				}
				else if(DecryptionMechanism == KeyDecryptionMechanism.PASSWORD)
				{
					builder.AppendFormat("PASSWORD = '{0}'",
						Password?.Replace("'", "''"));
				}
			}
			finally
			{
				// The end marker is appended in finally, so it follows whatever text was written
				// even if formatting throws.
				builder.Append("   /* CryptoSQL end */");
			}
		}
	}
}
