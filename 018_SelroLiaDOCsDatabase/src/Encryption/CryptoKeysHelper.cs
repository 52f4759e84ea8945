using System;
using System.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;

namespace SelroLia.DOCs.Database.Encryption
{
	/// <summary>
	/// Хелпер для работы с ключами шифрования MSSQL
	/// </summary>
	public static class CryptoKeysHelper
	{
		/// <summary>
		/// Returns 0 when the server is not SQL Server, and the same 0 fallback when the scalar
		/// cannot be read as an int, so callers cannot tell "no such key" from "not supported" by
		/// the value alone.
		/// </summary>
		public static int GetKeyID(DatabaseGateway database, string keyName, bool isAsymmetricKey = false)
		{
			if (database.DatabaseServer != DatabaseServerType.SqlServer)
				return 0;
			// Single quotes in the key name are doubled so the name stays inside the string
			// literal. The CryptoSQL start/end comments wrap the statement the same way the key
			// query builders do.
			var queryString = string.Format(
				"{4}SELECT TOP(1) {0} FROM [sys].{1} WHERE {2} = '{3}'{5}",
				isAsymmetricKey ? database.Naming.GetFieldName(EncryptionViewFields.asymmetric_keys.asymmetric_key_id): database.Naming.GetFieldName(EncryptionViewFields.symmetric_keys.symmetric_key_id),
				isAsymmetricKey ? database.Naming.GetFieldName(EncryptionViews.asymmetric_keys) : database.Naming.GetFieldName(EncryptionViews.symmetric_keys),
				isAsymmetricKey ? database.Naming.GetFieldName(EncryptionViewFields.asymmetric_keys.name) : database.Naming.GetFieldName(EncryptionViewFields.symmetric_keys.name),
				keyName?.Replace("'", "''"),
				"/* CryptoSQL start */   ",
				"   /* CryptoSQL end */");
			// The session name carries the UTC time and the managed thread id to tell concurrent
			// lookups apart. The lookup runs in its own session with an unspecified isolation
			// level.
			using (var session = new DatabaseSession(database
				, string.Format("GetKeyID ({0}, {1}", DateTime.UtcNow, Environment.CurrentManagedThreadId), true, IsolationLevel.Unspecified))
			{
				// The -1 passed to ExecuteScalar is handed on unchanged. When the view has no row
				// for the name, the result falls back to 0 through GetInt32Value.
				return SelroLia.DOCs.Common.ValuesHelper.GetInt32Value(session.Database.ExecuteScalar(queryString, -1), 0);
			}
		}

		/// <summary>
		/// Изменение пароля для заданного асимметричного ключа
		/// Требуется указание пароля для старого и нового ключа - при их совпадении будет выполняться перезаписывание
		/// Указанный ключ не должен быть привязан к списку учетных записей
		/// </summary>
		/// <param name="keyName">Имя ключа</param>
		/// <param name="oldPassword">Старый пароль (требуется в случае использоания ключа)</param>
		/// <param name="newPassword">Новый пароль</param>
		public static void AlterAsymmetricKey(DatabaseGateway database, string keyName, string oldPassword, string newPassword)
		{
			// Other servers are skipped silently, not rejected. Only OpenCloseSymmetricKey throws
			// for them.
			if (database.DatabaseServer != DatabaseServerType.SqlServer)
				return;
			using (var session = new DatabaseSession(database
				, $"AlterAsymmetricKey ({DateTime.UtcNow}, {Environment.CurrentManagedThreadId}", true))
			{
				// The ALTER runs inside the session and is committed only after it returns. An
				// exception leaves the session uncommitted when it is disposed.
				new AlterAsymmKeyQueryBuilder(database, keyName, oldPassword, newPassword)
					.ExecuteNonQuery();
				session.Commit();
			}
		}

		/// <summary>
		/// Открыть/закрыть симметричный ключ
		/// </summary>
		/// <param name="symmkeyName">Симметричный ключ</param>
		/// <param name="asymmkeyName">Ключ пользователя</param>
		/// <param name="asymmKeyPassword">Пароль ключа пользователя</param>
		public static bool OpenCloseSymmetricKey(DatabaseGateway database, string symmkeyName, string asymmkeyName, string asymmKeyPassword)
		{
			// This method throws for non-SQL servers, while the other helpers return quietly, so
			// callers must check the server first.
			if (database.DatabaseServer != DatabaseServerType.SqlServer)
				throw new NotSupportedException("Encryption keys are supported only in MSSQL");
			// Any failure, whether a wrong password, a missing key or a connection error, is
			// reported only as false.
			try
			{
				using (var session = new DatabaseSession(database
					, $"OpenCloseSymmetricKey ({DateTime.UtcNow}, {Environment.CurrentManagedThreadId}", true))
				{
					OpenSymmetricKeyQueryBuilder query = new OpenSymmetricKeyQueryBuilder(database, symmkeyName,
						KeyDecryptionMechanism.ASYMMETRIC_KEY, asymmkeyName, asymmKeyPassword);
					// Opening and then closing the key in one session checks that the password
					// decrypts it without leaving the key open afterwards.
					query.ExecuteNonQuery();
					CloseSymmetricKeyQueryBuilder closeQuery = new CloseSymmetricKeyQueryBuilder(database, symmkeyName);
					closeQuery.ExecuteNonQuery();
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Создание ассиметричного ключа
		/// </summary>
		/// <param name="keyName">Имя ключа</param>
		/// <param name="algorith">Алгоритм</param>
		/// <param name="password">Пароль от ключа</param>
		/// <returns>идентификатор ключа</returns>
		public static int CreateAsymmetricKey(DatabaseGateway database, string keyName
				, AsymmEncryptionMethod algorith = AsymmEncryptionMethod.RSA_2048, string password = "")
		{
			// Returns 0 on other servers, which is also what GetKeyID returns for an unknown name.
			if (database.DatabaseServer != DatabaseServerType.SqlServer)
				return 0;
			CreateAsymmKeyQueryBuilder query = new CreateAsymmKeyQueryBuilder(database, keyName, algorith.ToString(), password);
			// The key id is read back by name after creation. That read happens in a separate
			// session from the CREATE.
			query.ExecuteNonQuery();
			return GetKeyID(database, keyName, true);
		}

	    /// <summary>
	    /// Удалить ключ ассиметричного шифрования
	    /// Ключ не должен быть привязан к учетной записи и/или другим ключам
	    /// </summary>
	    /// <param name="keyName">Имя ключа</param>
	    public static void DeleteAsymmetricKey(DatabaseGateway database, string keyName)
		{
			// DROP is guarded by the builder's existence check, which defaults to on, so a missing
			// name does not raise an error.
			if (database.DatabaseServer != DatabaseServerType.SqlServer)
				return;
			DropAsymmKeyQueryBuilder query = new DropAsymmKeyQueryBuilder(database, keyName);
			query.ExecuteNonQuery();
		}

        /// <summary>
        /// Создать симметричный ключ
        /// </summary>
        /// <param name="keyName">Имя ключа</param>
        /// <param name="algorith">Алгоритм</param>
        /// <param name="password">Пароль для шифрования ключа</param>
        /// <param name="symmKey">СИммертичный ключ шифрования ключа</param>
        /// <param name="asymmKey">Ключ шифрования ключа</param>
        /// <param name="certificate">Сертификат шифрования ключа</param>
        /// <param name="keySource">Ключ для шифрования?</param>
        /// <param name="identityValue">Одно из значений: Id - цепочка или имя учетной записи</param>
        public static int CreateSymmetricKey(DatabaseGateway database, string keyName
				, SymmEncryptionMethod algorith = SymmEncryptionMethod.AES_256
				, string password = ""
				, string symmKey = "", string asymmKey = "", string certificate = ""
				, string keySource = "", string identityValue = "")
		{
			// Any empty argument means that clause is left out of the statement. At least one
			// ENCRYPTION BY source must be given, or the builder throws.
			if (database.DatabaseServer != DatabaseServerType.SqlServer)
				return 0;
			var query = new CreateSymmKeyQueryBuilder(database, keyName, algorith.ToString(), password
				, symmKey, asymmKey, certificate, keySource, identityValue);
			query.ExecuteNonQuery();
			return GetKeyID(database, keyName, false);
		}

		/// <summary>
		/// Удалить ключ симмметричного шифрования
		/// Ключ не должен быть привязан к учетной записи и/или другим ключам
		/// </summary>
		/// <param name="keyName">Имя ключа</param>
		public static void DeleteSymmetricKey(DatabaseGateway database, string keyName)
		{
			if (database.DatabaseServer != DatabaseServerType.SqlServer)
				return;
			var query = new DropSymmKeyQueryBuilder(database, keyName);
			query.ExecuteNonQuery();
		}

		/// <summary>
		/// Открыть ключ симметричного шифрования
		/// Ключ должен быть зарегестрирован в списке учетных записей
		/// Возможно указывать как готовое зашифрованное значение, так и открытый пароль
		/// </summary>
		/// <param name="symmkeyName">Имя ключа симmметричного</param>
		/// <param name="asymmkeyName">Имя ключа ассиметричного</param>
		/// <param name="asymmKeyPassword">Пароль</param>
		private static void OpenSymmetricKey(DatabaseGateway database, string symmkeyName, string asymmkeyName, string asymmKeyPassword)
		{
			// Private helper with no session of its own. The key stays open on whatever connection
			// ExecuteNonQuery uses.
			if (database.DatabaseServer != DatabaseServerType.SqlServer)
				return;
			var query = new OpenSymmetricKeyQueryBuilder(database, symmkeyName
				, KeyDecryptionMechanism.ASYMMETRIC_KEY, asymmkeyName, asymmKeyPassword);
			query.ExecuteNonQuery();
		}

        /// <summary>
        /// Открыть симметричные ключи по сертификату
        /// </summary>
        public static void OpenSymmetricKeys(DatabaseGateway database, CertificateSessionItemsCollection certificates, bool catchExceptions)
		{
			// A null database, null collection or empty collection is a no-op.
			if (database == null || certificates == null || certificates.Count == 0)
				return;
			if (database.DatabaseServer != DatabaseServerType.SqlServer)
				return;
			foreach (var certificateItem in certificates)
			{
				var certificateSessionItem = certificateItem.Value;
				try
				{
					// The certificate GUID string is the argument to Unprotect. A null result
					// skips that certificate without raising an error.
					var item = certificateSessionItem.Unprotect(certificateSessionItem.CertificateGuid.ToString());
					if (item == null)
						continue;
					// The symmetric and asymmetric key names are both derived from the same
					// certificate GUID; the bool picks which one.
					OpenSymmetricKey(database,
						Encryptor.GetKeyName(certificateSessionItem.CertificateGuid, false),
						Encryptor.GetKeyName(certificateSessionItem.CertificateGuid, true),
						item.Hash);
				}
				catch
				{
					// When catchExceptions is true, a failing certificate is skipped and the
					// remaining ones are still opened. Otherwise the first failure stops the loop.
					if (catchExceptions)
						continue;
					else
						throw;
				}
			}
		}
    }
}
