/*
 * Reads sequence metadata from the database and stores it in SequencesCache, or returns it
 * directly for maintenance work. GetTableSequences is the main path. It returns the cached set for
 * a table when that set is initialized. Otherwise it asks the database for the table's sequence
 * names, and ReloadSequencesInfo reads each sequence's values, tables and primary-key flags into
 * the cache. Separate public helpers list every sequence name, list lagged sequences, and compute
 * the highest value used in each sequence's columns.
 */
namespace SelroLia.DOCs.Database.Sequences
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Linq;

	using Caches;

	using Common;
	using Common.Extensions;

	using Extensions;

	using NLog.Extensions;

	using Oracle;

	using Select;

	using Structure;

	public static class SequencesInfoReader
	{
		public static List<string> GetAllSequenceNames(DatabaseGateway database)
		{
			Query allSequenceNamesQuery = SequencesBuilder.BuildGetAllSequenceNamesQuery(database);
			return GetSequencesNames(allSequenceNamesQuery);
		}

		internal static Sequence GetTableSequence(DatabaseGateway database, string tableName, string columnName)
		{
			// Null when sequences are unsupported or the table has none that satisfies the
			// predicate.
			return InternalGetTableSequence(database, tableName, sequence => sequence.ContainsColumn(tableName, columnName));
		}

		internal static Sequence GetTablePrimaryKeySequence(DatabaseGateway database, string tableName)
		{
			return InternalGetTableSequence(database, tableName, sequence => sequence.ContainsTablePrimaryKey(tableName));
		}

		internal static TableSequences GetTableSequences(DatabaseGateway database, string tableName)
		{
			ArgumentsValidator.CheckArguments(database);

			// On platforms without sequences the answer is null, not an empty set, so callers must
			// handle null.
			if (!database.Features.IsSupported_Sequences)
			{
				return null;
			}

			if (SequencesCache.IsEmpty)
			{
				// For Oracle an empty cache is first filled in bulk; for other platforms the
				// per-table query below does all the loading.
				if (database.DatabaseServer == DatabaseServerType.Oracle)
				{
					SequencesOracleReader.OracleReadAllSequencesInfoToCache(database);
				}
			}

			TableSequences tableSequence = SequencesCache.TryGetSequences(database.Schema, database.DatabaseServer, tableName);
			// An uninitialized set, for example one created as a side effect of caching another
			// table's sequence, is not trusted and is reloaded below.
			if (tableSequence != null && tableSequence.IsInitialized)
			{
				return tableSequence;
			}

			// The reload runs on a clone with its own session, and the result is read back from
			// the cache using the clone's schema and platform.
			using (DatabaseGateway tempDatabaseGateway = database.Clone(database.DatabaseName))
			{
				using (tempDatabaseGateway.CreateSession())
				{
					Query getTableSequencesQuery = SequencesBuilder.BuildGetTableSequencesQuery(tempDatabaseGateway, tableName);
					HashSet<string> sequences = getTableSequencesQuery.ExecuteHashSet<string>(0);

					ReloadSequencesInfo(tempDatabaseGateway, sequences, tableName);

					return SequencesCache.TryGetSequences(tempDatabaseGateway.Schema, tempDatabaseGateway.DatabaseServer, tableName);
				}
			}
		}

		internal static Sequence ReadSequenceInfo(DatabaseGateway database, string sequenceName)
		{
			ArgumentsValidator.CheckArguments(database);

			Query readSequenceInfoQuery = SequencesBuilder.BuildReadSequenceInfoQuery(database, sequenceName);
			// One session covers all three steps. When the first query returns no row, null is
			// returned and the table and primary-key queries are skipped.
			using (database.CreateSession())
			{
				Sequence sequenceInfo = ReadSequenceInfo(readSequenceInfoQuery);
				if (sequenceInfo == null)
				{
					return null;
				}

				ReadSequenceTables(SequencesBuilder.BuildReadSequenceTablesQuery(database, sequenceName), sequenceInfo);
				ReadSequenceIsPrimaryKey(database, sequenceInfo);
				return sequenceInfo;
			}
		}

		/// <summary>
		/// Starts each sequence at its MinValue and raises it to the largest value found in any of
		/// its existing tables. A failed query is logged and counted as 0, and a result of 0 is
		/// ignored. With reset, each non-zero table maximum is increased by 1 before the
		/// comparison. Example: MinValue 1, tables with maxima 41 and 17, reset true: 42 and 18 are
		/// compared with 1, so MaxColumnValue becomes 42; without reset it becomes 41.
		/// </summary>
		public static void CalcMaxColumnValues(DatabaseGateway database, IEnumerable<SequenceInfo> sequences, bool reset = false)
		{
			ArgumentsValidator.CheckArguments(database);

			if (sequences == null)
			{
				throw new ArgumentNullException(nameof(sequences));
			}

			foreach (SequenceInfo sequenceInfo in sequences)
			{
				long maxColumnValue = sequenceInfo.MinValue;

				foreach (SequenceTable sequenceTable in sequenceInfo.Tables.Keys)
				{
					DatabaseNaming naming = database.Naming;
					string tableName = naming.GetTableName(sequenceTable.Name);
					// Tables that are not present in the current database are skipped instead of
					// failing the query.
					if (!TableExistCache.Instance.CheckTableExists(database, tableName))
					{
						continue;
					}

					SystemFunctions functions = database.SystemFunctions;
					SelectQueryBuilder selector =
						SelectQueryBuilder.Create(naming.GetTableName(naming.GetTableNameOnly(sequenceTable.Name)), database)
							.AddField(functions.IsNull(functions.Max(naming.GetFieldName(sequenceTable.Column)), "0"));

					long maxTableValue = 0L;

					try
					{
						maxTableValue = selector.ExecuteScalar<long>();
					}
					catch (Exception exception)
					{
						NLogHelper.Log.Error(exception);
					}

					if (maxTableValue != 0L)
					{
						if (reset)
						{
							maxTableValue++;
						}

						maxColumnValue = maxColumnValue > maxTableValue ? maxColumnValue : maxTableValue;
					}
				}

				sequenceInfo.MaxColumnValue = maxColumnValue;
			}
		}

		/// <summary>
		/// Uses the same query as GetLaggedSequencesNames but reads full rows instead of names.
		/// </summary>
		public static List<SequenceInfo> GetLaggedSequences(DatabaseGateway database)
		{
			Query getLaggedSequencesNames = SequencesBuilder.BuildGetLaggedSequenceNamesQuery(database);
			return GetSequences(getLaggedSequencesNames);
		}

		public static List<string> GetLaggedSequencesNames(DatabaseGateway database)
		{
			Query getLaggedSequencesNames = SequencesBuilder.BuildGetLaggedSequenceNamesQuery(database);
			return GetSequencesNames(getLaggedSequencesNames);
		}

		private static List<SequenceInfo> GetSequences(Query sequencesQuery)
		{
			if (sequencesQuery == null)
			{
				return new List<SequenceInfo>();
			}

			using (sequencesQuery.Database.CreateSession())
			{
				using (DbDataReader reader = sequencesQuery.ExecuteReader())
				{
					// ToList materializes every row while the reader and session are still open;
					// deferred enumeration would run after both are disposed.
					return reader.Cast<IDataRecord>()
						.Select<IDataRecord, SequenceInfo>(ReadMinimalSequenceInfo)
						.ToList();
				}
			}
		}

		private static List<string> GetSequencesNames(Query sequencesQuery)
		{
			if (sequencesQuery == null)
			{
				return new List<string>();
			}

			return sequencesQuery.Get<List<string>>();
		}

		private static SequenceTable ReadSequenceTable(DbDataReader reader)
		{
			string name = reader.GetString(0);
			string column = reader.GetString(1);

			return new SequenceTable(name, column, true);
		}

		/// <summary>
		/// Expects columns in the order name, table, column, min, max, increment, and a nullable
		/// current column maximum that becomes 0 when NULL.
		/// </summary>
		private static SequenceInfo ReadMinimalSequenceInfo(IDataRecord record)
		{
			string name = record.GetString(0);
			string tableName = record.GetString(1);
			string columnName = record.GetString(2);
			long minValue = record.GetInt64(3);
			long maxValue = record.GetInt64(4);
			long increment = record.GetInt64(5);
			long maxColumnValue = record.IsDBNull(6) ? 0L : record.GetInt64(6);

			return new Sequence(name, minValue, maxValue, increment, maxColumnValue, tableName, columnName, false);
		}

		/// <summary>
		/// Expects columns in the order name, min, max, increment, cache size, all read as Int64.
		/// </summary>
		private static Sequence ReadPartialSequenceInfo(DbDataReader reader)
		{
			string name = reader.GetString(0);
			long minValue = reader.GetInt64(1);
			long maxValue = reader.GetInt64(2);
			long increment = reader.GetInt64(3);
			long cacheSize = reader.GetInt64(4);

			return new Sequence(name, minValue, maxValue, increment, cacheSize);
		}

		/// <summary>
		/// Oracle returns these numbers as decimals, so each is converted through
		/// ValuesHelper.GetInt64Value, with 1 passed for min and increment and long.MaxValue for
		/// max and cache size.
		/// </summary>
		private static Sequence OracleReadPartialSequenceInfo(DbDataReader reader)
		{
			string name = reader.GetString(0);
			decimal minValue = reader.GetDecimal(1);
			decimal maxValue = reader.GetDecimal(2);
			decimal increment = reader.GetDecimal(3);
			decimal cacheSize = reader.GetDecimal(4);

			return new Sequence(
				name,
				ValuesHelper.GetInt64Value(minValue, 1L),
				ValuesHelper.GetInt64Value(maxValue, long.MaxValue),
				ValuesHelper.GetInt64Value(increment, 1L),
				ValuesHelper.GetInt64Value(cacheSize, long.MaxValue));
		}

		private static Sequence InternalGetTableSequence(DatabaseGateway database, string tableName, Func<Sequence, bool> predicate)
		{
			TableSequences tableSequences = GetTableSequences(database, tableName);

			return tableSequences?.GetFirstSequenceByCondition(predicate);
		}

		private static void ReloadSequencesInfo(DatabaseGateway database, HashSet<string> sequenceNames, string tableName)
		{
			// A table with no sequences is still cached, as an initialized empty set, so the
			// database is not queried again for it.
			if (sequenceNames.IsNullOrEmpty())
			{
				SequencesCache.AddEmptySequenceInfo(database.Schema, database.DatabaseServer, tableName, true);
				return;
			}

			foreach (string sequenceInfoName in sequenceNames)
			{
				Sequence sequence = !string.IsNullOrEmpty(sequenceInfoName)
					? ReadSequenceInfo(database, sequenceInfoName.Trim('\"', '\''))
					: null;

				if (sequence == null)
				{
					// A name that is empty or returns no row replaces the table's entry with an
					// empty initialized set.
					SequencesCache.AddEmptySequenceInfo(database.Schema, database.DatabaseServer, tableName, true);
				}
				else
				{
					SequencesCache.AddSequenceToCache(database.Schema, database.DatabaseServer, sequence);
				}
			}

			string normalizedTableName = CommonSqlExtensions.GetNormalizedTableName(database.Schema, database.DatabaseServer, tableName);
			TableSequences tableSequences = SequencesCache.GetOrAddTableSequences(database.Schema, database.DatabaseServer, normalizedTableName);
			// The set is marked initialized only when its count equals the number of names found.
			// Example: 3 names found but 2 stored leaves it uninitialized, so the next
			// GetTableSequences call queries the database again.
			tableSequences.SetInitialized(sequenceNames.Count == tableSequences.Count);
		}

		private static Sequence ReadSequenceInfo(Query sequenceInfoQuery)
		{
			using (DbDataReader reader = sequenceInfoQuery.ExecuteReader())
			{
				Sequence sequenceInfo = null;
				// Only the first row is read; a query with no rows yields null.
				if (reader.Read())
				{
					sequenceInfo = sequenceInfoQuery.Database.DatabaseServer != DatabaseServerType.Oracle
						? ReadPartialSequenceInfo(reader)
						: OracleReadPartialSequenceInfo(reader);
				}

				return sequenceInfo;
			}
		}

		private static void ReadSequenceTables(Query sequenceTablesQuery, Sequence sequenceInfo)
		{
			using (DbDataReader reader = sequenceTablesQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					SequenceTable sequenceTable = ReadSequenceTable(reader);
					sequenceInfo.AddTable(sequenceTable);
				}
			}
		}

		/// <summary>
		/// Each table's flag is true only when its sequence column is among that table's
		/// primary-key columns, which are loaded through TablePrimaryKeysCache. It is false when no
		/// key information is returned.
		/// </summary>
		private static void ReadSequenceIsPrimaryKey(DatabaseGateway database, Sequence sequenceInfo)
		{
			foreach (SequenceTable sequenceTable in sequenceInfo.GetSequenceTables())
			{
				TablePrimaryKeys tablePrimaryKeys = new PrimaryKeysInfoReader()
					.LoadTablePrimaryKeys(database, TablePrimaryKeysCache.Instance, sequenceTable.Name);

				sequenceTable.IsPrimaryKey = tablePrimaryKeys?.IsPrimaryKey(sequenceTable.Column) ?? false;
			}
		}
	}
}
