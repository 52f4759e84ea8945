/*
 * Keeps a process-wide set of Oracle table names, read from the user_tables view and stored
 * uppercased, so table-existence checks don't query the database each time. TableExistsInDB
 * reloads the set when it is older than ten minutes and then looks up the uppercased name. Add and
 * remove calls adjust the set between reloads. Clear empties it and resets the timestamp, so the
 * next check queries again.
 */
using System;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database
{
	public static class OracleTableNamesCache
	{
		internal static bool TableExistsInDB(OracleDatabaseGateway oracleDatabaseGateway, string tableName)
		{
			LoadTablesList(oracleDatabaseGateway);

			return _tableNames.Contains(tableName.ToUpper());
		}

		public static void Clear()
		{
			_tableNames.Clear();
			_lastReadTableNames = DateTime.MinValue;
		}

		internal static void AddTableNameToCache(string tableName)
		{
			_tableNames.Add(tableName.ToUpper());
		}

		internal static void RemoveTableNameFromCache(string tableName)
		{
			_tableNames.Remove(tableName.ToUpper());
		}

		private static void LoadTablesList(OracleDatabaseGateway oracleDatabaseGateway)
		{
			// This first check avoids taking the lock while the cache is fresh. The check inside
			// the lock stops callers that waited on the lock from reloading a list another thread
			// just read.
			if (DateTime.Now - _lastReadTableNames < _cacheLifeTime)
				return;

			lock (_loadSync)
			{
				if (DateTime.Now - _lastReadTableNames < _cacheLifeTime)
					return;

				using (DbDataReader reader = oracleDatabaseGateway.ExecuteReader("SELECT table_name FROM user_tables", -1, ""))
				{
					// The set is cleared only once the reader is open, so if ExecuteReader throws,
					// the old names stay.
					_tableNames.Clear();

					while (reader.Read())
					{
						var tableName = reader.GetString(0).ToUpper();
						_tableNames.Add(tableName);
					}
				}

				// The timestamp is set only after every row is read, so a failed read leaves it
				// stale and the next call retries.
				_lastReadTableNames = DateTime.Now;
			}
		}

		#region Properties and variables

		private static readonly ConcurrentHashSet<string> _tableNames = new ConcurrentHashSet<string>();
		private static DateTime _lastReadTableNames = DateTime.MinValue;
		private static readonly TimeSpan _cacheLifeTime = TimeSpan.FromMinutes(10);
		private static readonly object _loadSync = new object();

		#endregion
	}
}
