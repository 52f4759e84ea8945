/*
 * Builds the SQL Server statement that creates a password-protected asymmetric key, optionally
 * preceded by an existence guard. The PostgreSQL and Oracle paths throw NotSupportedException.
 * BuildCreateQuery is virtual so that a derived builder can emit a different CREATE body.
 */
using System;
using System.Text;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.Database.Encryption
{
	/// <summary>
	/// Структура ключа (EKm).
	/// CREATE ASYMMETRIC KEY Asymmetric_Key_Sample
	///    WITH ALGORITHM = AlgorithmName { 2048 | 1024 | 512 } [ ,]
	///     | ENCRYPTION BY PASSWORD = 'strongpassword'
	///    ( PROVIDER = EKM_PROVIDER_NAME
	///    , CREATING_CREDENTIAL = CREDENTIAL_NAME
	/// ===================
	/// Варианты использования системной функции шифрования.
	/// CREATE ASYMMETRIC KEY MyNewAsymKeyPasswd
	///    WITH ALGORITHM = RSA_2048
	///    ENCRYPTION BY PASSWORD = 'pGFD4bb925DGvbd2439587y';
	/// </summary>
	public class CreateAsymmKeyQueryBuilder : StructureQuery
	{
		public virtual string KeyName { get; set; }
		public virtual string Algorithm { get; set; }
		public virtual string EncryptionByPassword { get; set; }
		/// <summary>
		/// Defaults to false, so no IF NOT EXISTS guard is emitted unless the caller sets it.
		/// </summary>
		public virtual bool CheckExistence { get; set; }

		public CreateAsymmKeyQueryBuilder(DatabaseGateway database, string keyName
				, string algorithm = "RSA_2048", string password = "")
			: base(database)
		{
			KeyName = keyName;
			Algorithm = algorithm;
			EncryptionByPassword = password;
		}

		public override void GetSqlText(StringBuilder builder)
		{
			if(CheckExistence && !string.IsNullOrEmpty(KeyName))
			{
				// Brackets are trimmed only for the catalog lookup. A KeyName of [K] is compared
				// as 'K' but created as [K].
				builder.AppendFormat(
					"IF NOT EXISTS(SELECT [asymmetric_key_id] FROM [sys].[asymmetric_keys] WHERE [name] = '{0}')",
					KeyName.Trim('[', ']').Replace("'", "''"));
				builder.AppendLine();
			}
			BuildCreateQuery(builder);
		}
		public override void GetPostgreSqlText(StringBuilder builder)
		{
			throw new NotSupportedException();
		}
		public override object ExecuteOracle(ExecuteType type)
		{
			throw new NotSupportedException();
		}
		public override void GetOracleText(StringBuilder builder)
		{
			throw new NotSupportedException();
		}

		protected internal virtual void BuildCreateQuery(StringBuilder builder)
		{
			// A blank key name is rejected before anything is appended.
			if(string.IsNullOrWhiteSpace(KeyName))
				throw new NotSupportedException();

			builder.Append("/* CryptoSQL start */   ");
			builder.Append("CREATE ASYMMETRIC KEY ");
			builder.Append(KeyName);
			builder.Append(" ");

			builder.Append("WITH ALGORITHM = ");
			// A given algorithm is upper-cased, and a blank one falls back to RSA_2048.
			if(!string.IsNullOrWhiteSpace(Algorithm))
				builder.Append(Algorithm.ToUpperInvariant());
			else
				builder.Append("RSA_2048 ");
			int delimetrCount = 0;
			if(!string.IsNullOrWhiteSpace(EncryptionByPassword))
			{
				if(delimetrCount > 0)
					builder.Append(", ");
				builder.Append(string.Format(" ENCRYPTION BY PASSWORD = '{0}'", EncryptionByPassword.Replace("'", "''")));

				delimetrCount++;
			}

			builder.Append("   /* CryptoSQL end */");
			// Without a password the method throws NotSupportedException after the end marker is
			// written. Key K with password x yields CREATE ASYMMETRIC KEY K WITH ALGORITHM =
			// RSA_2048 ENCRYPTION BY PASSWORD = 'x' between the markers.
			if(delimetrCount == 0)
				throw new NotSupportedException();
		}
	}
}
