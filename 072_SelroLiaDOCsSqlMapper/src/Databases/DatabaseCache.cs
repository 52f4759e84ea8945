/*
 * Keeps database details in a process-wide concurrent map keyed by connection string and schema
 * name, and supports clearing either everything or a single connection.
 */
using System;
using System.Collections.Concurrent;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	internal static class DatabaseCache
	{
		private static readonly ConcurrentDictionary<string, DatabaseDetails> _cache = new ConcurrentDictionary<string, DatabaseDetails>();

		public static DatabaseDetails GetDetails(QueryExecutor executor)
		{
			// Example: connection string "A" with schema "dbo" gives key "A^dbo", which Clear("A")
			// removes through the "A^" prefix.
			var key = executor.ConnectionString + "^" + executor.Parameters.SchemaName;
			return _cache.GetOrAdd(key, static (_, e) => e.GetDetails(), executor);
		}

		public static void Clear(string connectionString)
		{
			var prefix = connectionString + "^";
			foreach (var key in _cache.Keys)
			{
				if (key.StartsWith(prefix, StringComparison.Ordinal))
					_cache.TryRemove(key, out _);
			}
		}

		public static void Clear()
		{
			_cache.Clear();
		}
	}
}
