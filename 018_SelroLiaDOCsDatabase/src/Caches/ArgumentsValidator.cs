/*
 * Guard helpers that throw ArgumentNullException for a missing database, cache, table-name list,
 * table name or column name; each overload first runs the narrower overload it extends.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Database.Caches
{
    internal static class ArgumentsValidator
    {
        public static void CheckArguments(DatabaseGateway database)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }
        }

        public static void CheckArguments(DatabaseGateway database, TableExistCache cache)
        {
            CheckArguments(database);

            if (cache == null)
            {
                throw new ArgumentNullException(nameof(cache));
            }
        }

        /// <summary>
        /// Only the sequence reference is checked; null or empty names inside it pass.
        /// </summary>
        public static void CheckArguments(DatabaseGateway database, IEnumerable<string> tableNames)
        {
            CheckArguments(database);

            if (tableNames == null)
            {
                throw new ArgumentNullException(nameof(tableNames));
            }
        }

        public static void CheckArguments(DatabaseGateway database, string tableName)
        {
            CheckArguments(database);

            // An empty name counts as missing and also raises ArgumentNullException, named after
            // the offending parameter.
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException(nameof(tableName));
            }
        }

        public static void CheckArguments(DatabaseGateway database, string tableName, string columnName)
        {
            CheckArguments(database, tableName);

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException(nameof(columnName));
            }
        }
    }
}
