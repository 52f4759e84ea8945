using System;
using System.Collections.Generic;
using System.Data.Common;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using DatabaseGateway = SelroLia.DOCs.Database.DatabaseGateway;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Encryption
{
    public static class Keys_Helper
    {
        /// <summary>
        /// Gets the ID of the keys specified in the sys.asymmetric_keys and sys.symmetric_keys system views.
        /// </summary>
        /// <param name="database">Gateway to the database containing the keys specified in the * _keys system views.</param>
        /// <param name="isAsymmetricKey">The key to search for is an asymmetric key (for the DBMS only).</param>
        /// <param name="keyName">Key name.</param>
        /// <returns>The ID of the key with the specified name, if the key is not found, returns 0.</returns>
        public static Int32 GetKeyID(DatabaseGateway database, String keyName, Boolean isAsymmetricKey = false)
        {
            // On any server other than SQL Server no key views exist, so 0 is returned as for a
            // missing key.
            if (database.DatabaseServer != DatabaseServerType.SqlServer) return 0;
            #region QueriesText

            // The name is embedded as a literal with single quotes doubled, so "O'Key" becomes
            // 'O''Key'. A null name formats as an empty literal. The marker comments wrap the
            // statement text.
            String MSS_QueryText1 = String.Format("{4}SELECT TOP(1) {0} FROM [sys].{1} WHERE {2} = '{3}'{5}",
                isAsymmetricKey ? database.GetFieldName(EncryptionViewFields.asymmetric_keys.asymmetric_key_id) : database.GetFieldName(EncryptionViewFields.symmetric_keys.symmetric_key_id),
                isAsymmetricKey ? database.GetFieldName(EncryptionViews.asymmetric_keys) : database.GetFieldName(EncryptionViews.symmetric_keys),
                isAsymmetricKey ? database.GetFieldName(EncryptionViewFields.asymmetric_keys.name) : database.GetFieldName(EncryptionViewFields.symmetric_keys.name),
                keyName == null ? null : keyName.Replace("'", "''"),
                "/* CryptoSQL start */   ", "   /* CryptoSQL end */");

            #endregion
            // The session label carries the UTC time and thread id only to tell concurrent
            // sessions apart.
            using (var session = new DatabaseSession(database, String.Format("GetKeyID ({0}, {1}", DateTime.UtcNow, System.Threading.Thread.CurrentThread.ManagedThreadId)))
            {
                // A missing key yields null from the scalar, which converts to 0; callers treat 0
                // as "not found".
                Object find = session.Database.ExecuteScalar(MSS_QueryText1, -1);
                //If the key with the name specified is not found, then return 0.
                return ValuesHelper.GetInt32Value(find, 0);
            }
        }

        /// <summary>
        ///Perform a regeneration of a key pair with the same name.
        /// </summary>
        /// <param name="database">Gateway to the database containing the keys specified in the * _keys system views.</param>
        /// <param name="keyName">Key name.</param>
        /// <param name="oldPassword">Current key password.</param>
        /// <param name="newPassword">The new key password.</param>
        public static void AlterAsymmetricKey(DatabaseGateway database, String keyName, String oldPassword, String newPassword)
        {
            if (database.DatabaseServer != DatabaseServerType.SqlServer) return;
            // The change is committed explicitly; leaving the block without the commit does not
            // keep the regeneration.
            using (var session = new DatabaseSession(database, String.Format("AlterAsymmetricKey ({0}, {1}", DateTime.UtcNow, System.Threading.Thread.CurrentThread.ManagedThreadId)))
            {
                //Regenerate the key.
                new AlterAsymmKeyQueryBuilder(database, keyName, oldPassword, newPassword).ExecuteNonQuery();
                //Commit the transaction.
                session.Commit();
            }
        }

        /// <summary>
        /// The key is checked for opening and closing by the specified keys (symmetric and asymmetric. Symmetric key is opened and closed.).
        /// </summary>
        /// <param name="database">Gateway to the database containing the keys specified in the * _keys system views.</param>
        /// <param name="symmkeyName">Name of the symmetric key.</param>
        /// <param name="asymmkeyName">Name of the asymmetric key.</param>
        /// <param name="asymmKeyPassword">Password of the asymmetric key.</param>
        public static Boolean OpenCloseSymmetricKey(DatabaseGateway database, String symmkeyName, String asymmkeyName, String asymmKeyPassword)
        {
            // Unlike the other members, this check throws rather than returning, so a false result
            // always means the open or close itself failed.
            if (database.DatabaseServer != DatabaseServerType.SqlServer) throw new NotSupportedException("Encryption keys are supported only in MSSQL");

            // Обработка исключений.
            try
            {
                using (var session = new DatabaseSession(database, String.Format("OpenCloseSymmetricKey ({0}, {1}", DateTime.UtcNow, System.Threading.Thread.CurrentThread.ManagedThreadId)))
                {
                    //Check the keys
                    new OpenSymmetricKeyQueryBuilder(database, symmkeyName, KeyDecryptionMechanism.ASYMMETRIC_KEY, asymmkeyName, asymmKeyPassword).ExecuteNonQuery();
                    // Closing right after opening means a successful check leaves no key open in
                    // the session.
                    new CloseSymmetricKeyQueryBuilder(database, symmkeyName).ExecuteNonQuery();
                }
            }
            //Error opening and closing the key
            catch
            {
                // Any failure, including a wrong password or missing key, is reported as false
                // rather than thrown.
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Create the asymmetric key.
        /// </summary>
        /// <param name="database">Gateway to the database containing the keys specified in the * _keys system views.</param>
        /// <param name="keyName">The name of the new key.</param>
        /// <param name="algorith">The algorithm used to generate the asymmetric key.</param>
        /// <param name="password">The password to generate the key.</param>
        /// <returns>The ID of the created asymmetric key.</returns>
        public static Int32 CreateAsymmetricKey(DatabaseGateway database, String keyName, AsymmEncryptionMethod algorith = AsymmEncryptionMethod.RSA_2048, String password = "")
        {
            // The ID is looked up by name after creation, so it is 0 if the create did not produce
            // a key with that name.
            if (database.DatabaseServer != DatabaseServerType.SqlServer) return 0;
            //Creating a key.
            new CreateAsymmKeyQueryBuilder(database, keyName, algorith.ToString(), password).ExecuteNonQuery();
            //Get the ID of a generated asymmetric key.
            return GetKeyID(database, keyName, true);
        }

        /// <summary>
        /// Delete the asymmetric key.
        /// </summary>
        /// <param name="database">Gateway to the database containing the keys specified in the * _keys system views.</param>
        /// <param name="keyName">The name of the key to delete.</param>
        public static void DeleteAsymmetricKey(DatabaseGateway database, String keyName)
        {
            // Dropping is silently skipped on servers other than SQL Server.
            if (database.DatabaseServer != DatabaseServerType.SqlServer) return;
            //Delete the specified key.
            new DropAsymmKeyQueryBuilder(database, keyName).ExecuteNonQuery();
        }

        /// <summary>
        ///Create the symmetric key.
        /// </summary>
        /// <param name="database">Gateway to the database containing the keys specified in the * _keys system views.</param>
        /// <param name="keyName">The name of the new key.</param>
        /// <param name="algorith">The algorithm used to generate the symmetric key.</param>
        /// <param name="password">The password to generate the key.</param>
        /// <param name="symmKey">The symmetric key, which is used to encrypt the generating key.</param>
        /// <param name="asymmKey">The asymmetric key, which is used to encrypt the generating key.</param>
        /// <param name="certificate">The certificate that is used to encrypt the generating key.</param>
        /// <param name="keySource"> The key value to generate.</param>
        /// <param name="identityValue">The identifier of the key being generated.</param>
        /// <returns>Возвращает ID созданного симметричного ключа.</returns>
        public static Int32 CreateSymmetricKey(DatabaseGateway database, String keyName, SymmEncryptionMethod algorith = SymmEncryptionMethod.TRIPLE_DES_3KEY, String password = "", String symmKey = "", String asymmKey = "", 
            String certificate = "", String keySource = "", String identityValue = "")
        {
            // The lookup uses the symmetric key view, matching the key just created.
            if (database.DatabaseServer != DatabaseServerType.SqlServer) return 0;
            //Generate a symmetric key.
            new CreateSymmKeyQueryBuilder(database, keyName, algorith.ToString(), password, symmKey, asymmKey, certificate, keySource, identityValue).ExecuteNonQuery();
            //We obtain the ID of the generated symmetric key.
            return GetKeyID(database, keyName);
        }

        /// <summary>
        /// Delete the symmetric key.
        /// </summary>
        /// <param name="database">Gateway to the database containing the keys specified in the * _keys system views.</param>
        /// <param name="keyName">The name of the key to delete.</param>
        public static void DeleteSymmetricKey(DatabaseGateway database, String keyName)
        {
            if (database.DatabaseServer != DatabaseServerType.SqlServer) return;
            //Delete the specified key.
            new DropSymmKeyQueryBuilder(database, keyName).ExecuteNonQuery();
        }

        /// <summary>
        /// Open the symmetric key on the server.
        /// </summary>
        /// <param name="database">Gateway to the database containing the keys specified in the * _keys system views.</param>
        /// <param name="symmkeyName">Name of the symmetric key.</param>
        /// <param name="asymmkeyName">Name of the asymmetric key.</param>
        /// <param name="asymmKeyPassword">Password of the asymmetric key.</param>
        private static void OpenSymmetricKey(DatabaseGateway database, String symmkeyName, String asymmkeyName, String asymmKeyPassword)
        {
            // Private helper; callers are expected to have checked the server type already, the
            // check here keeps it harmless otherwise.
            if (database.DatabaseServer != DatabaseServerType.SqlServer) return;
            //Open the symmetric key on the server.
            new OpenSymmetricKeyQueryBuilder(database, symmkeyName, KeyDecryptionMechanism.ASYMMETRIC_KEY, asymmkeyName, asymmKeyPassword).ExecuteNonQuery();
        }

        /// <summary>
        /// Close the symmetric key on the server.
        /// </summary>
        /// <param name="database">Gateway to the database containing the keys specified in the * _keys system views.</param>
        /// <param name="catchExceptions">Handle exceptions.</param>
        /// <param name="symmkeyName">Name of the symmetric key (If no symmetric keys are specified to close all keys).</param>
        public static void CloseSymmetricKey(DatabaseGateway database, Boolean catchExceptions, String symmkeyName = "")
        {
            // No statement is issued for any server type; catchExceptions and symmkeyName are not
            // used.
            switch (database.DatabaseServer)
            {
                case DatabaseServerType.SqlServer:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Open the symmetric keys on the client's certificate.
        /// </summary>
        /// <param name="database">Gateway to the database containing the keys specified in the * _keys system views.</param>
        /// <param name="certificates">A set of certificates on the client.</param>
        /// <param name="catchExceptions">Handle exception.</param>
        public static void OpenSymmetricKeys(DatabaseGateway database, CertificateSessionItemsCollection certificates, Boolean catchExceptions)
        {
            // Nothing to open without a gateway or certificates; this returns before touching the
            // server.
            if (database == null || certificates == null || certificates.Count == 0) return;
            if (database.DatabaseServer != DatabaseServerType.SqlServer) return;

            foreach (KeyValuePair<Guid, CertificateSessionItem> pair in certificates)
            {
                CertificateSessionItem item = pair.Value;
                // With catchExceptions set, a failure on one certificate moves on to the next;
                // otherwise the first failure stops the loop and rethrows.
                try
                {

                    // The certificate is unprotected with its own GUID text; a null result skips
                    // that certificate without an error.
                    CertificateSessionItem clientCertificate = item.Unprotect(item.CertificateGuid.ToString());
                    if (clientCertificate == null) continue;
                    // Both key names derive from the same certificate GUID, with the flag choosing
                    // the asymmetric name, and the certificate hash serves as the asymmetric key
                    // password.
                    OpenSymmetricKey(database, Encryptor.GetKeyName(item.CertificateGuid, false), Encryptor.GetKeyName(item.CertificateGuid, true), clientCertificate.Hash);

                }
                catch { if (catchExceptions) { continue; } else { throw; } }
            }
        }
    }
}
