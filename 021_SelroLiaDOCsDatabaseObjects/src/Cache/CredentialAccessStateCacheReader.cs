/*
 * Executes a prepared credential query inside a database session and turns each row into an entry
 * of a per-user cache held by CredentialAccessStatesCache. Before reading, it either clears all
 * caches or prunes expired ones. Columns are read strictly by position, matching the outer select
 * built by CredentialAccessStateCacheQueryBuilder.
 */
namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    using Common;
    using Database;
    using Gateways;
    using System;
    using System.Data.Common;

    internal static class CredentialAccessStateCacheReader
    {
        /// <summary>
        /// Base lifetime passed to GetOrAddUserCache. The real lifetime is 600 plus a random value
        /// drawn with bounds 0 and 1800.
        /// </summary>
        private const int _cacheLifeTimeSeconds = 600;

        public static void ReadCredentialAccessStateCaches(Query query, bool clearCaches, int userOrGroupId = 0)
        {
            ArgumentsValidator.ThrowIfQueryIsNull(query);

            if (clearCaches)
            {
                CredentialAccessStatesCache.Clear();
            }
            else
            {
                CredentialAccessStatesCache.RemoveNotActual();
            }

            using (query.Database.CreateSession())
            {
                using (var reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ReadCredentialAccessStateCache(reader);
                    }

                    // When a specific user was requested, a cache entry is created even if no rows
                    // came back. A user with no active credentials then gets an empty cache rather
                    // than none.
                    if (userOrGroupId != 0)
                    {
                        CredentialAccessStatesCache.GetOrAddUserCache(userOrGroupId, _cacheLifeTimeSeconds);
                    }
                }
            }
        }

        public static UserCredentialAccessStateCache ReadCredentialAccessStateCache(DbDataReader reader)
        {
            // Column 0 is the user or group id. A null cache means caching is disabled, and the
            // row is skipped.
            var cache = CredentialAccessStatesCache.GetOrAddUserCache(reader.GetInt32(0), _cacheLifeTimeSeconds);
            if (cache == null)
            {
                return cache;
            }

            var stateKey = ReadCredentialAccessStateKey(reader);
            var stateVal = ReadCredentialAccessStateValue(reader);

            cache.SetCredentialAccessStateValue(stateKey, stateVal);

            return cache;
        }

        public static CredentialAccessStateKey ReadCredentialAccessStateKey(DbDataReader reader)
        {
            // Columns 1 and 2 hold the command id and target type, cast to their enums.
            return new CredentialAccessStateKey((AccessCommandId)reader.GetInt32(1), (CredentialTargetTypes)reader.GetInt32(2));
        }

        public static CredentialAccessStateValue ReadCredentialAccessStateValue(DbDataReader reader)
        {
            // Columns 3 to 7 hold integer ids, and a null column 8 becomes DateTime.MaxValue,
            // meaning no end date.
            return new CredentialAccessStateValue(reader.GetInt32(3), reader.GetInt32(4), reader.GetInt32(5), reader.GetInt32(6), reader.GetInt32(7),
                reader.IsDBNull(8) ? DateTime.MaxValue : reader.GetDateTime(8));
        }
    }
}
