/*
 * Keeps an in-memory map from parameter-group id to an estimated row count for that group's table.
 * On SQL Server the reader fills it from partition statistics instead of counting rows. The cache
 * is a process-wide singleton. The reader clears it first and then bulk-loads the query result
 * through SetReferencesObjectsCount. On any other server type it is left empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    public class EstimatedObjectsCountCache
    {
        public static EstimatedObjectsCountCache Instance { get; } = new EstimatedObjectsCountCache();

        public Boolean IsEmpty => _objectsCountCache.IsEmpty;
        
        /// <summary>
        /// Concurrency level 16 with an initial capacity of 256 buckets; keys are parameter-group
        /// ids.
        /// </summary>
        private readonly ConcurrentDictionary<Int32, Int32> _objectsCountCache = new ConcurrentDictionary<Int32, Int32>(16, 256);

        private EstimatedObjectsCountCache()
        {
        }

        public Int32 TryGetReferenceObjectsCount(Int32 referenceId)
        {
            // A missing group returns -1, which callers can tell apart from a real count of 0.
            return _objectsCountCache.TryGetValue(referenceId, out var objectsCount) ? objectsCount : -1;
        }

        public void SetReferenceObjectsCount(Int32 referenceId, Int32 objectsCount)
        {
            _objectsCountCache.AddOrUpdate(referenceId, objectsCount, (key, value) => objectsCount);
        }

        /// <summary>
        /// Replaces the whole content: entries for groups not present in the dictionary are gone
        /// afterwards.
        /// </summary>
        public void SetReferencesObjectsCount(Dictionary<Int32, Int32> items)
        {
            _objectsCountCache.Clear();
            foreach (var item in items)
            {
                _objectsCountCache.AddOrUpdate(item.Key, item.Value, (key, value) => item.Value);
            }
        }

        public Boolean CanReloadCache(DatabaseGateway database)
        {
            return EstimatedObjectsCountCacheReader.CanReloadCache(database);
        }

        public void ReloadCache(DatabaseGateway database)
        {
            EstimatedObjectsCountCacheReader.ReloadCache(database, this);
        }

        public void Clear()
        {
            _objectsCountCache.Clear();
        }
    }

    internal static class EstimatedObjectsCountCacheQueryBuilder
    {
        /// <summary>
        /// index_id &lt; 2 keeps only the heap (0) or clustered index (1) rows, so each table is
        /// counted once, summed over its partitions. Only non-system user tables in the dbo schema
        /// are included. The join maps each table name back to its parameter group's PK.
        /// </summary>
        private const String _tablesRowsCountQuerySqlServer =
@"
SELECT pg.PK, t.row_count
FROM sys.objects o
JOIN (
    SELECT p.[object_id], row_count = SUM(p.row_count)
    FROM sys.dm_db_partition_stats p
    WHERE p.index_id < 2
    GROUP BY p.[object_id]
) t ON t.[object_id] = o.[object_id]
JOIN ParameterGroups pg ON pg.TableName = o.name
WHERE SCHEMA_NAME(o.[schema_id]) = 'dbo'
    AND o.[type] = 'U'
    AND o.is_ms_shipped = 0

";

        /// <summary>
        /// Returns null for a null database or any non-SQL Server database; callers treat null as
        /// nothing to load.
        /// </summary>
        public static Query BuildTablesRowsCountQuery(DatabaseGateway database)
        {
            if (database?.DatabaseServer == DatabaseServerType.SqlServer)
            {
                return BuildTablesRowsCountQuerySqlServer(database);
            }

            return null;
        }

        private static Query BuildTablesRowsCountQuerySqlServer(DatabaseGateway database)
        {
            return new SelroLia.DOCs.Database.Select.RawQuery(database, _tablesRowsCountQuerySqlServer, true);
        }
    }

    public static class EstimatedObjectsCountCacheReader
    {
        public static Boolean CanReloadCache(DatabaseGateway database)
        {
            return database?.DatabaseServer == DatabaseServerType.SqlServer;
        }

        public static void ReloadCache(DatabaseGateway database, EstimatedObjectsCountCache instance)
        {
            Gateways.ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // Cleared before the server check, so a reload on an unsupported server leaves the
            // cache empty rather than stale.
            instance.Clear();

            var query = EstimatedObjectsCountCacheQueryBuilder.BuildTablesRowsCountQuery(database);
            if (query == null)
            {
                return;
            }

            using (query.Database.CreateSession())
            {
                // Column 0 (group PK) becomes the key and column 1 (row count) the value.
                var referencesObjectsCount = query.ExecuteDictionary<Int32, Int32>(0, 1, inSeparateSession: true);
                instance.SetReferencesObjectsCount(referencesObjectsCount);
            }
        }
    }
}
