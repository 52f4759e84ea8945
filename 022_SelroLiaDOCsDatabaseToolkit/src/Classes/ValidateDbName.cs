/*
 * Checks a proposed database name in three steps and reports the first problem found, either by
 * throwing InvalidOperationException or by returning the message text. A blank name is rejected
 * first. Next comes a name the target server type forbids, a check delegated per server type. Last
 * comes any name containing a character outside a fixed set, which the static constructor builds
 * once. An empty return string means the name passed every check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseToolkit.Classes
{
    public static class ValidateDbName
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards, so each character check
        /// is a single set lookup.
        /// </summary>
        private static readonly HashSet<char> _allowedCharsForName;

        static ValidateDbName()
        {
            _allowedCharsForName = new HashSet<char>();
            InitAllowedChars();
        }

        /// <summary>
        /// On success this returns string.Empty, so with throwException false a caller must treat
        /// any non-empty result as the error text. IsNullOrWhiteSpace also rejects names made only
        /// of spaces. "Sales_2024" passes the character check, while "Sales 2024" fails it because
        /// of the space.
        /// </summary>
        public static string ValidateDatabaseName(DatabaseServerType databaseServerType, string dbName, bool throwException)
        {
            if (string.IsNullOrWhiteSpace(dbName))
            {
                if (throwException)
                {
                    throw new InvalidOperationException(Strings.Texts.ForbidEmptyDBName);
                }
                return Strings.Texts.ForbidEmptyDBName;
            }

            // Runs before the character check, so a reserved name made only of allowed characters
            // still gets the forbidden-name message.
            if (IsForbiddenDatabaseName(databaseServerType, dbName))
            {
                var forbiddenNameMessage = string.Format(Strings.Texts.ForbiddenDBName, dbName);
                if (throwException)
                {
                    throw new InvalidOperationException(forbiddenNameMessage);
                }
                return forbiddenNameMessage;
            }

            // A single character outside the set, such as a space or a dot, rejects the whole
            // name.
            if (dbName.Any(ch => !_allowedCharsForName.Contains(ch)))
            {
                var forbiddenNameMessage = string.Format(Strings.Texts.DBNameContainForbiddenChars, dbName);
                if (throwException)
                {
                    throw new InvalidOperationException(forbiddenNameMessage);
                }
                return forbiddenNameMessage;
            }

            return string.Empty;
        }

        private static bool IsForbiddenDatabaseName(DatabaseServerType databaseServerType, string dbName)
        {
            switch (databaseServerType)
            {
                case DatabaseServerType.SqlServer:
                    return SqlDatabaseInfo.IsForbiddenDatabaseName(dbName);

                case DatabaseServerType.Oracle:
                    return OracleDatabaseInfo.IsForbiddenDatabaseName(dbName);

                case DatabaseServerType.PostgreSql:
                    return PostgreSqlDatabaseInfo.IsForbiddenDatabaseName(dbName);

                default:
                    // Server types other than the three handled here throw, whatever
                    // throwException says.
                    throw new PlatformNotSupportedException(databaseServerType.EnumToString());
            }
        }

        private static void InitAllowedChars()
        {
            if (_allowedCharsForName.Count > 0)
            {
                return;
            }

            // The allowed set is Latin a–z and A–Z, the 64 basic Cyrillic letters cast from
            // 1040–1103, the digits 0–9, and the four punctuation marks added below.
            for (var numberChar = 97; numberChar <= 122; numberChar++)
            {
                _allowedCharsForName.Add((char)numberChar);
            }

            for (var numberChar = 65; numberChar <= 90; numberChar++)
            {
                _allowedCharsForName.Add((char)numberChar);
            }

            for (var numberChar = 1072; numberChar <= 1103; numberChar++)
            {
                _allowedCharsForName.Add((char)numberChar);
            }

            for (var numberChar = 1040; numberChar <= 1071; numberChar++)
            {
                _allowedCharsForName.Add((char)numberChar);
            }

            for (var numberChar = 48; numberChar <= 57; numberChar++)
            {
                _allowedCharsForName.Add((char)numberChar);
            }

            _allowedCharsForName.Add('_');
            _allowedCharsForName.Add('-');
            _allowedCharsForName.Add('(');
            _allowedCharsForName.Add(')');
        }
    }
}
