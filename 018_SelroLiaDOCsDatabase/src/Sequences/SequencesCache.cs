/*
 * Keeps two process-wide in-memory maps of database sequences: one keyed by the sequence's
 * normalized name, one from a normalized table name to the TableSequences set for that table. The
 * reader code fills them per table, or per sequence, through AddSequenceToCache and
 * AddEmptySequenceInfo, and then reads them through TryGetSequences and TryGetSequence. Table keys
 * always pass through CommonSqlExtensions.GetNormalizedTableName with the same schema and
 * platform, so a lookup must use the schema and platform that were used to store the entry. Clear
 * resets both maps together.
 */
namespace SelroLia.DOCs.Database.Sequences
{
	using System;
	using System.Collections.Concurrent;
	using System.Globalization;
	using System.Linq;

	using Common;
	using Common.Extensions;

	public static class SequencesCache
	{
		private static readonly ConcurrentDictionary<string, Sequence> _sequences = new ConcurrentDictionary<string, Sequence>();
		private static readonly ConcurrentDictionary<string, TableSequences> _tablesSequences = new ConcurrentDictionary<string, TableSequences>();

		/// <summary>
		/// The cache counts as empty unless at least one stored key starts with "SQ_"; keys are
		/// upper-cased, so a name such as "sq_x" also counts.
		/// </summary>
		internal static bool IsEmpty => _sequences.IsEmpty || !_sequences.Any(sequence => sequence.Key.StartsWith("SQ_"));

		public static void Clear()
		{
			_sequences.Clear();
			_tablesSequences.Clear();
		}

		/// <summary>
		/// Assigns through the indexer, so an existing entry for the table is replaced by a new set
		/// that holds no sequences, carrying only the given initialized flag.
		/// </summary>
		internal static TableSequences AddEmptySequenceInfo(string schema, DatabaseServerType platform, string tableName, bool isInitialized)
		{
			if (string.IsNullOrWhiteSpace(tableName))
			{
				throw new ArgumentNullException(nameof(tableName));
			}

			string tableNormalizedName = CommonSqlExtensions.GetNormalizedTableName(schema, platform, tableName);

			TableSequences tableSequences = new TableSequences(tableNormalizedName);
			tableSequences.SetInitialized(isInitialized);

			return _tablesSequences[tableNormalizedName] = tableSequences;
		}

		internal static void AddSequenceToCache(string schema, DatabaseServerType platform, Sequence sequence)
		{
			if (sequence == null)
			{
				throw new ArgumentNullException(nameof(sequence));
			}

			// A sequence with no tables has nothing to index by table, so neither map is touched.
			if (sequence.EmptyTables)
			{
				return;
			}

			bool isPrimaryKey = false;
			// The primary-key flag is taken from each table in turn.
			foreach (SequenceTable sequenceTable in sequence.GetSequenceTables())
			{
				isPrimaryKey = sequenceTable.IsPrimaryKey;

				string tableNormalizedName = CommonSqlExtensions.GetNormalizedTableName(schema, platform, sequenceTable.Name);

				// Looks up the table's set, or creates an uninitialized one when none is stored,
				// and adds the sequence to that set with the flag of the current table.
				_tablesSequences.GetOrAdd(
					tableNormalizedName,
					() => AddEmptySequenceInfo(schema, platform, tableNormalizedName, false)).Add(sequence, isPrimaryKey);

				// The name-keyed entry is rewritten on each pass with the same key and value, so
				// the result is the same for one table or many.
				_sequences[sequence.Name.GetSequencesCacheKey()] = sequence;
			}
		}

		internal static void RemoveSequenceFromCache(string schema, DatabaseServerType platform, Sequence sequence)
		{
			if (sequence == null)
			{
				throw new ArgumentNullException(nameof(sequence));
			}

			if (sequence.EmptyTables)
			{
				return;
			}

			foreach (SequenceTable sequenceTable in sequence.GetSequenceTables())
			{
				string tableNormalizedName = CommonSqlExtensions.GetNormalizedTableName(schema, platform, sequenceTable.Name);

				if (_tablesSequences.TryGetValue(tableNormalizedName, out TableSequences tableSequences))
				{
					// The table set is matched by the raw sequence name, while the name map below
					// uses the normalized cache key.
					tableSequences?.Remove(sequence.Name);
				}

				_sequences.TryRemove(sequence.Name.GetSequencesCacheKey(), out Sequence _);
			}
		}

		/// <summary>
		/// Throws for null or empty names; a missing entry gives null rather than an exception.
		/// </summary>
		internal static Sequence TryGetSequence(string sequenceName)
		{
			if (string.IsNullOrEmpty(sequenceName))
			{
				throw new ArgumentNullException(nameof(sequenceName));
			}

			if (!_sequences.TryGetValue(sequenceName.GetSequencesCacheKey(), out Sequence sequenceInfo))
			{
				return null;
			}

			return sequenceInfo;
		}

		internal static TableSequences TryGetSequences(string schema, DatabaseServerType platform, string tableName)
		{
			if (string.IsNullOrEmpty(tableName))
			{
				throw new ArgumentNullException(nameof(tableName));
			}

			if (!_tablesSequences.TryGetValue(CommonSqlExtensions.GetNormalizedTableName(schema, platform, tableName), out TableSequences sequences))
			{
				return null;
			}

			return sequences;
		}

		internal static TableSequences GetOrAddTableSequences(string schema, DatabaseServerType platform, string tableName)
		{
			string tableNormalizedName = CommonSqlExtensions.GetNormalizedTableName(schema, platform, tableName);
			return _tablesSequences.GetOrAdd(
				tableNormalizedName,
				() => AddEmptySequenceInfo(schema, platform, tableNormalizedName, false));
		}

		/// <summary>
		/// Returns true, with the sequence in the out parameter, only when an existing sequence of
		/// the set accepts the column under CanAddTableColumn and has the table added; otherwise
		/// the out value is null.
		/// </summary>
		internal static bool TryAddTableSequence(TableSequences sequences, string tableName, string columnName, bool isPrimaryKey, out Sequence sequence)
		{
			if (sequences == null)
			{
				throw new ArgumentNullException(nameof(sequences));
			}

			Sequence existSequence = sequences.GetSequencesAsArray()
				.Where(x => x.GetSequenceTables().Where(y => string.Compare(y.Name, tableName, StringComparison.OrdinalIgnoreCase) == 0) != null)
				.FirstOrDefault();

			sequence = null;
			if ((existSequence != null) && existSequence.CanAddTableColumn(columnName, isPrimaryKey))
			{
				existSequence.AddTable(tableName, columnName, isPrimaryKey);
				sequence = existSequence;
			}

			return sequence != null;
		}

		/// <summary>
		/// Strips spaces, double quotes and single quotes from both ends and upper-cases the result
		/// in the current culture, so "\"sq_orders\" " and "SQ_ORDERS" give the same key.
		/// </summary>
		internal static string GetSequencesCacheKey(this string sequenceName) => sequenceName.Trim(' ', '\"', '\'').ToUpper(CultureInfo.CurrentCulture);
	}
}
