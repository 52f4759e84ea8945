using System;
using System.Text;

namespace SelroLia.DOCs.Database.Encryption
{
	/// <summary>
	/// Структура:
	/// CREATE SYMMETRIC KEY Symmetric_Key_Sample
	///     [ AUTHORIZATION ([ database_user ]) ]
	///     WITH 
	///         [ KEY_SOURCE = ‘pass_phrase’, ]
	///         [ ALGORITHM = algorithm_name, ]
	///         [ { IDENTITY_VALUE = ‘identity_phrase’ 
	///               | ( PROVIDER_KEY_NAME = ‘key_name’,
	///                   CREATION_DISPOSITION = 
	//                      { CREATE_NEW | OPEN_EXISTING } ) } ]
	///    { hardware_specific_clauses }
	///    [ ,ENCRYPTION BY 
	///         { symmetric_key | asymmetric_key | password | 
	///                certificate} [,…n] ]
	/// Пример с указанием имени:
	/// CREATE SYMMETRIC KEY MySymKeyFour
	///     WITH ALGORITHM = DES
	///     ENCRYPTION BY PASSWORD = 'Toford pmoc ignimirp';
	/// ==============
	/// Варианты использования простой функции шифрования: 
	/// 1) Ключ + Пароль (если не указан ЭЦП ключ):
	/// CREATE SYMMETRIC KEY MyNewSymKeyPasswd
	///    WITH ALGORITHM = AES_256
	///    ENCRYPTION BY PASSWORD = 'pg2fGHsks98gdfyg53Fkbg38%hj0'
	/// 2) Ключ + ЭЦП ключ (True/False) + Пароль:
	///	CREATE SYMMETRIC KEY MyNewSymKeyAsymm
	///       WITH ALGORITHM = AES_256
	///         ENCRYPTION BY PASSWORD = 'pg2fGHsks98gdfyg53Fkbg38%hj0',
	///           ASYMMETRIC KEY MyNewAsymKey;	
	/// 3) Ключ + ЭЦП (у кого свойство True/False = true)
	/// CREATE SYMMETRIC KEY MyNewSymKeyAsym
	///     WITH ALGORITHM = AES_256
	///     ENCRYPTION BY ASYMMETRIC KEY MyNewAsymKey; 
	/// </summary>
	public class CreateSymmKeyQueryBuilder : CreateAsymmKeyQueryBuilder
	{
		public virtual string EncryptionBySymmetricKey { get; set; }
		public virtual string EncryptionByAsymmetricKey { get; set; }
		public virtual string EncryptionByCertificate { get; set; }
		public virtual string KeySource { get; set; }
		public virtual string IdentityValue { get; set; }

		public CreateSymmKeyQueryBuilder(DatabaseGateway database, string keyName
				, string algorithm = "AES_256", string password = ""
				, string symmKey = "", string asymmKey = "", string certificate = ""
				, string keySource = "", string identityValue = "")
			: base(database, keyName, algorithm, password)
		{
			EncryptionBySymmetricKey = symmKey;
			EncryptionByAsymmetricKey = asymmKey;
			EncryptionByCertificate = certificate;
			KeySource = keySource;
			IdentityValue = identityValue;
		}

		public override void GetSqlText(StringBuilder builder)
		{
			// Same guard as the base class, but checked against sys.symmetric_keys.
			if(CheckExistence && !string.IsNullOrEmpty(KeyName))
			{
				builder.AppendFormat(
					"IF NOT EXISTS(SELECT [symmetric_key_id] FROM [sys].[symmetric_keys] WHERE [name] = '{0}')",
					KeyName.Trim('[', ']').Replace("'", "''"));
				builder.AppendLine();
			}
			BuildCreateQuery(builder);
		}

		protected internal override void BuildCreateQuery(StringBuilder builder)
		{
			if(string.IsNullOrWhiteSpace(KeyName))
				throw new NotSupportedException();

			builder.Append("/* CryptoSQL start */   ");
			builder.Append("CREATE SYMMETRIC KEY ");
			builder.Append(KeyName);
			builder.Append(" ");

			int delimetrCount = 0;
			builder.Append("WITH ALGORITHM = ");
			if(!string.IsNullOrWhiteSpace(Algorithm))
				builder.Append(Algorithm.ToUpperInvariant());
			else
				builder.Append("AES_256 ");
			// The algorithm clause counts as the first WITH item. The counter is reset before
			// ENCRYPTION BY.
			delimetrCount++;

			// KEY_SOURCE, IDENTITY_VALUE
			if(!string.IsNullOrWhiteSpace(KeySource) || !string.IsNullOrWhiteSpace(IdentityValue))
			{
				// KEY_SOURCE and IDENTITY_VALUE follow the algorithm, separated by commas, and
				// both are quoted with their quotes doubled.
				builder.Append(", ");
				if(!string.IsNullOrWhiteSpace(KeySource))
				{
					builder.Append(string.Format(" KEY_SOURCE = '{0}'", KeySource.Replace("'", "''")));
					delimetrCount++;
				}
				if(!string.IsNullOrWhiteSpace(IdentityValue))
				{
					if(!string.IsNullOrWhiteSpace(KeySource))
						builder.Append(", ");
					builder.Append(string.Format(" IDENTITY_VALUE = '{0}'", IdentityValue.Replace("'", "''")));
				}
			}

			// ENCRYPTION BY
			builder.Append(" ENCRYPTION BY ");
			// From here the counter counts only encryption sources. If it ends at 0, ENCRYPTION BY
			// would be empty, so the builder throws.
			delimetrCount = 0;
			// The order is certificate, asymmetric key, symmetric key, password. Each one after
			// the first is preceded by a comma. Names are inserted unquoted.
			if(!string.IsNullOrWhiteSpace(EncryptionByCertificate))
			{
				builder.Append(" CERTIFICATE ");
				builder.Append(EncryptionByCertificate);
				delimetrCount++;
			}
			if(!string.IsNullOrWhiteSpace(EncryptionByAsymmetricKey))
			{
				if(delimetrCount > 0)
					builder.Append(", ");
				builder.Append(" ASYMMETRIC KEY ");
				builder.Append(EncryptionByAsymmetricKey);
				delimetrCount++;
			}
			if(!string.IsNullOrWhiteSpace(EncryptionBySymmetricKey))
			{
				if(delimetrCount > 0)
					builder.Append(", ");
				builder.Append(" SYMMETRIC KEY ");
				builder.Append(EncryptionBySymmetricKey);
				delimetrCount++;
			}
			if(!string.IsNullOrWhiteSpace(EncryptionByPassword))
			{
				if(delimetrCount > 0)
					builder.Append(", ");
				builder.Append(string.Format(" PASSWORD = '{0}'", EncryptionByPassword.Replace("'", "''")));
				delimetrCount++;
			}

			builder.Append("   /* CryptoSQL end */");
			if(delimetrCount == 0)
				throw new NotSupportedException();
		}
	}
}
