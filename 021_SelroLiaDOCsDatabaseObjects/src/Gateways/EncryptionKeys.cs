#region declarations

using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Encryption;

#endregion

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	// при использовании этого класса убеждаться, что 
	// - параметры контейнера учетных данных установлены
	// - права на использование асимм. ключей соответствуют режиму использования
	// - активирован режим использования ассиметричных ключей в зависимости от способа авторизации: Ntlm = Nat, пароли = FromPassword

	/// <summary>
	/// Класс описывает работу с ключами шифрования
	/// </summary>
	public static class EncryptionKeys
	{
		#region public static methods
		/// <summary>
		/// Создание ключей шифрования
		/// </summary>
		/// <param name="database">Подключение к БД</param>
		/// <param name="certificateGuid">Идентификатор сертификата</param>
		/// <param name="passwordHash">Символы пароля</param>
		public static Tuple<string, string> CreateKeysPair
			(
			DatabaseGateway database, Guid certificateGuid, string passwordHash,
			AsymmEncryptionMethod asymmMethod = AsymmEncryptionMethod.RSA_2048, 
			SymmEncryptionMethod symmMethod = SymmEncryptionMethod.AES_128 
			)
		{
			// Default result for every failure path: both names empty.
			Tuple<string, string> pair = new Tuple<string, string>(string.Empty, string.Empty);

			// A null gateway or empty certificate id yields the pair of empty strings; callers
			// treat empty names as failure.
			if ((database == null) || (certificateGuid.Equals(Guid.Empty)))
				return pair;

			// The cookie tags the session with the operation name, UTC time and thread id.
			string cookie = string.Format("{0} ({1}, {2})", nameof(CreateKeysPair), DateTime.UtcNow, Environment.CurrentManagedThreadId);

			using (DatabaseSession session = new DatabaseSession(database, cookie, true, System.Data.IsolationLevel.Unspecified))
			{
				ParameterGroupsGateway groupGateway = new ParameterGroupsGateway(database, null);

				// Without the certificates parameter group no keys are created or dropped.
				ParameterGroup serverCertificateGroup = groupGateway.GetParameterGroup(SystemParameterGroups.Certificates, true, true, true, true);

				if (serverCertificateGroup == null)
					return pair;

				// формируем названия для ключей
				string asymKeyName = Encryptor.GetKeyName(certificateGuid, true);
				string symKeyName = Encryptor.GetKeyName(certificateGuid, false);

				// формируем пароль
				string rawPasswordSHA512 = Encryptor.GetPasswordHash(passwordHash, 9);

				// ищем асимметричный ключ
				int asymId = CryptoKeysHelper.GetKeyID(database, asymKeyName, true);
				// ищем симметричный ключ
				int symId = CryptoKeysHelper.GetKeyID(database, symKeyName, false);

				// если асимметричного ключа не существует, то создаем его
				if (asymId == 0)
					asymId = CryptoKeysHelper.CreateAsymmetricKey(database, asymKeyName, asymmMethod, rawPasswordSHA512);

				// The symmetric key is protected by the asymmetric key, so it cannot be created
				// without one.
				if (asymId == 0)
					return pair;

				// если симметричный ключ не существует, создаем его
				if (symId == 0)
				{
					// The symmetric key uses a different hash round count than the asymmetric key
					// password, so the two secrets differ even for one password.
					string rawPasswordAESSHA512 = Encryptor.GetPasswordHash(passwordHash, 3);

					// The key source concatenates the password hash, both names, both methods and
					// the certificate id; changing any of them or their order yields a different
					// symmetric key for the same password.
					string secretUID = string.Concat(rawPasswordAESSHA512, asymKeyName, symmMethod, symKeyName, asymmMethod, certificateGuid); // строка для формирования ключа
					symId = CryptoKeysHelper.CreateSymmetricKey(database, symKeyName, symmMethod, string.Empty, string.Empty, asymKeyName, string.Empty, secretUID, certificateGuid.ToString());   // id симметричного ключа					
				}

				// Returning without Commit lets the session's dispose end the transaction
				// uncommitted, so an asymmetric key created above is not kept on its own.
				if (symId == 0)
					return pair;

				// Commit only after both keys exist, so an existing or new pair is persisted
				// together.
				session.Commit();

				// The symmetric key name comes first in the tuple, then the asymmetric one.
				return new Tuple<string, string>(symKeyName, asymKeyName);
			}
		}

		/// <summary>
		/// Удаление ключей шифрования
		/// </summary>
		/// <param name="database">Подключение к БД</param>
		/// <param name="certificateGuid">Идентификатор сертификата</param>
		public static void DropKeysPair(DatabaseGateway database, Guid certificateGuid)
		{
			if ((database == null) || (certificateGuid.Equals(Guid.Empty)))
				return;

			string cookie = string.Format("{0} ({1}, {2})", nameof(DropKeysPair), DateTime.UtcNow, Environment.CurrentManagedThreadId);

			using (DatabaseSession session = new DatabaseSession(database, cookie, true, System.Data.IsolationLevel.Unspecified))
			{
				ParameterGroupsGateway groupGateway = new ParameterGroupsGateway(database, null);

				ParameterGroup serverCertificateGroup = groupGateway.GetParameterGroup(SystemParameterGroups.Certificates, true, true, true, true);

				if (serverCertificateGroup == null)
					return;

				// формируем названия для ключей
				string asymKeyName = Encryptor.GetKeyName(certificateGuid, true);
				string symKeyName = Encryptor.GetKeyName(certificateGuid, false);

				// ищем асимметричный ключ
				int asymId = CryptoKeysHelper.GetKeyID(database, asymKeyName, true);
				// ищем симметричный ключ
				int symId = CryptoKeysHelper.GetKeyID(database, symKeyName, false);

				// если симметричный ключ существует, удаляем его
				if (symId != 0)
					CryptoKeysHelper.DeleteSymmetricKey(database, symKeyName);

				// если асимметричный ключ существует, удаляем его
				if (asymId != 0)
					CryptoKeysHelper.DeleteAsymmetricKey(database, asymKeyName);

				session.Commit();
			}
		}
		#endregion
	}
}
