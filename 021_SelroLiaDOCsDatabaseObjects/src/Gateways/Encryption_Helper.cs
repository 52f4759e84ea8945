using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Encryption;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Содержит методы для работы с шифрованием данных в БД.
	/// </summary>
	public static class Encryption_Helper
	{
		#region Public methods

		/// <summary>
		/// Проверяет, может ли храниться информация о шифровании для переданной базы.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <returns>Всегда true.</returns>
		public static bool IsEncryptionSupported(DatabaseGateway database)
		{
			// Callers may rely on this check, but it currently ignores the database and never
			// returns false.
			return true;
		}

		/// <summary>
		/// Создаёт пару ключей: один - для симметричного шифрования, второй - для асимметричного.
		/// Асимметричный ключ защищается хешем переданного пароля.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="certificateGuid">Алиас объекта, с которым связаны ключи.</param>
		/// <param name="passwordHash">Хеш парольной фразы асимметричного ключа.</param>
		/// <param name="asymmMethod">Метод асимметричного шифрования.</param>
		/// <param name="symmMethod">Метод симметричного шифрования.</param>
		/// <returns>Кортеж, в котором первый элемент - имя симметричного ключа, а второй - асимметричного.</returns>
		public static Tuple<string, string> CreateKeysPair(DatabaseGateway database, Guid certificateGuid, string passwordHash,
			AsymmEncryptionMethod asymmMethod = AsymmEncryptionMethod.RSA_2048, SymmEncryptionMethod symmMethod = SymmEncryptionMethod.TRIPLE_DES)
		{
			Tuple<string, string> resultPair = new Tuple<string, string>(string.Empty, string.Empty);

			// An empty alias cannot name keys, so an empty pair of names is returned and nothing
			// is created.
			if (database == null || certificateGuid.Equals(Guid.Empty))
				return resultPair;

			// Открываем сессию
			using (DatabaseSession session = new DatabaseSession(database, "CreateKeysPair (" + DateTime.UtcNow + ", " + System.Threading.Thread.CurrentThread.ManagedThreadId + ")", false))
			{
				// Справочник сертификатов может отсутствовать. Это будет означать, что БД не поддерживает шифрование
				if (new ParameterGroupsGateway(database, null).GetParameterGroup(SystemParameterGroups.Certificates, true, true) == null)
					return resultPair;

				// 1. Создаём имена для ключей.
				string asymmName = Encryptor.GetKeyName(certificateGuid, true);
				// Names derive only from the alias, so repeated calls for the same object find the
				// same keys and reuse them instead of duplicating.
				string symmName = Encryptor.GetKeyName(certificateGuid, false);

				// 1а. Получаем хеш пароля для асимметричного ключа.
				string asymmPasswordHash = Encryptor.GetPasswordHash(passwordHash, 9);
				Encryptor.GetPasswordHash(passwordHash + asymmPasswordHash, 5);

				// 2. Проверяем существование пар ключей. Они могут быть разбиты: например, закрытый ключ есть, а открытого нет.
				int asymmKeyID = Keys_Helper.GetKeyID(database, asymmName, true);
				// Each key is looked up separately because a pair may be half present; only the
				// missing half is created below.
				int symmKeyID = Keys_Helper.GetKeyID(database, symmName, false);

				// 3. Если ключи не существуют - создаём их: сначала асимметричный, затем симметричный, защищённый асимметричным.
				if (asymmKeyID == 0)
					asymmKeyID = Keys_Helper.CreateAsymmetricKey(database, asymmName, asymmMethod, asymmPasswordHash);

				// The symmetric key is protected by the asymmetric one, so without it nothing
				// further is attempted and the session is left uncommitted.
				if (asymmKeyID == 0)
					return resultPair;

				if (symmKeyID == 0)
					symmKeyID = Keys_Helper.CreateSymmetricKey(database, symmName, symmMethod, string.Empty, string.Empty, asymmName, string.Empty,
						Encryptor.GetPasswordHash(passwordHash, 3) + asymmName + symmMethod.ToString() + symmName + asymmMethod.ToString() + certificateGuid.ToString(),
						certificateGuid.ToString());

				// Returning before Commit means the session is disposed without committing any
				// asymmetric key made above.
				if (symmKeyID == 0)
					return resultPair;

				// Commit comes only after both keys exist, so the caller either receives both
				// names or empty strings.
				session.Commit();

				return new Tuple<string, string>(symmName, asymmName);
			}
		}

		/// <summary>
		/// Удаляет асимметричный и симметричный ключи, связанные с указанным объектом.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="certificateGuid">Алиас объекта, с которым связаны ключи.</param>
		public static void DropKeysPair(DatabaseGateway database, Guid certificateGuid)
		{
			if (database == null || certificateGuid.Equals(Guid.Empty))
				return;

			// Открываем сессию
			using (DatabaseSession session = new DatabaseSession(database, "DropKeysPair (" + DateTime.UtcNow + ", " + System.Threading.Thread.CurrentThread.ManagedThreadId + ")", false))
			{
				// Справочник сертификатов может отсутствовать. Это будет означать, что БД не поддерживает шифрование
				if (new ParameterGroupsGateway(database, null).GetParameterGroup(SystemParameterGroups.Certificates, true, true) == null)
					return;

				// 1. Создаём имена для ключей.
				string asymmName = Encryptor.GetKeyName(certificateGuid, true);
				string symmName = Encryptor.GetKeyName(certificateGuid, false);

				// 2. Проверяем существование пар ключей. Они могут быть разбиты: например, закрытый ключ есть, а открытого нет.
				int asymmKeyID = Keys_Helper.GetKeyID(database, asymmName, true);
				// Either key may be missing; each is deleted only if found, so a half-removed pair
				// can be cleaned up by calling again.
				int symmKeyID = Keys_Helper.GetKeyID(database, symmName, false);

				// 3. Если ключи существуют - удаляем их.
				if (symmKeyID != 0)
					Keys_Helper.DeleteSymmetricKey(database, symmName);

				// The symmetric key goes first because it is protected by the asymmetric key.
				if (asymmKeyID != 0)
					Keys_Helper.DeleteAsymmetricKey(database, asymmName);

				session.Commit();
			}
		}
		#endregion
	}
}
