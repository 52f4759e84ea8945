/*
 * Generates primary keys for tables whose primary key is fed by a database sequence.
 * CanGenerateSequencedPrimaryKey stores its yes-or-no answer per normalized table name in two
 * static sets. A separate dictionary caches the resolved Sequence object per table.
 * GeneratePrimaryKey does not call CanGenerateSequencedPrimaryKey: it resolves the sequence itself
 * and throws InvalidOperationException when the table has none. Clear resets all three caches
 * together.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using System;
	using System.Collections.Concurrent;
	using SelroLia.DOCs.Common.Collections;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Database.Sequences;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.ServerResources.Strings;

	public static class PrimaryKeysGenerator
	{
		/// <summary>
		/// Resolved primary-key sequences, keyed by normalized full table name and filled lazily by
		/// GetTablePrimaryKeySequence.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Sequence> _tablePrimaryKeysSequences = new ConcurrentDictionary<string, Sequence>();
		private static readonly ConcurrentHashSet<string> _tablesWithSequencedPrimaryKey = new ConcurrentHashSet<string>();
		private static readonly ConcurrentHashSet<string> _tablesWithoutSequencedPrimaryKey = new ConcurrentHashSet<string>();

		/// <summary>
		/// Enum overload: the table name comes from EnumToString, and the rest of the work goes
		/// through the string overload.
		/// </summary>
		public static bool CanGenerateSequencedPrimaryKey<TEnum>(DatabaseGateway database, TEnum table)
			where TEnum : Enum
		{
			var tableName = table.EnumToString();

			return CanGenerateSequencedPrimaryKey(database, tableName);
		}

		public static bool CanGenerateSequencedPrimaryKey(DatabaseGateway database, string tableName)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(tableName, nameof(tableName));

			// Without sequence support the method answers false without touching either set.
			if (!database.Features.IsSupported_Sequences)
			{
				return false;
			}

			var normalizedFullTableName = database.Schema.GetNormalizedTableName(database.DatabaseServer, tableName);

			if (_tablesWithSequencedPrimaryKey.Contains(normalizedFullTableName))
			{
				return true;
			}

			if (_tablesWithoutSequencedPrimaryKey.Contains(normalizedFullTableName))
			{
				return false;
			}

			// The metadata lookup takes the bare table name from Naming.GetTableNameOnly, while
			// the cache key is the normalized full name.
			var hasseqTableId = SequencesInfoReader.GetTablePrimaryKeySequence(database, database.Naming.GetTableNameOnly(tableName)) != null;

			if (hasseqTableId)
			{
				_tablesWithSequencedPrimaryKey.Add(normalizedFullTableName);
				return hasseqTableId;
			}

			_tablesWithoutSequencedPrimaryKey.Add(normalizedFullTableName);
			return hasseqTableId;
		}

		public static int GeneratePrimaryKey(DatabaseGateway database, string tableName)
		{
			var tableSequence = GetTablePrimaryKeySequence(database, tableName);

			// The key is the next value of the resolved sequence, cast to int.
			var primaryKey = (int)Sequences.GetNextSequenceValue(database, tableSequence.Name);
			return primaryKey;
		}

		private static Sequence GetTablePrimaryKeySequence(DatabaseGateway database, string tableName)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(tableName, nameof(tableName));

			var normalizedFullTableName = database.Schema.GetNormalizedTableName(database.DatabaseServer, tableName);

			// On a miss the sequence is read from the database metadata.
			if (!_tablePrimaryKeysSequences.TryGetValue(normalizedFullTableName, out var value))
			{
				value = SequencesInfoReader.GetTablePrimaryKeySequence(database, database.Naming.GetTableNameOnly(tableName));

				// A missing sequence throws without caching anything, so a later call looks it up
				// again.
				if (value == null)
				{
					throw new InvalidOperationException(string.Format(Texts.TableSequenceNotFound, tableName));
				}

				// Indexer assignment lets a concurrent miss overwrite an entry with an equal
				// lookup result instead of failing.
				_tablePrimaryKeysSequences[normalizedFullTableName] = value;
			}

			return value;
		}

		public static void Clear()
		{
			_tablePrimaryKeysSequences.Clear();
			_tablesWithSequencedPrimaryKey.Clear();
			_tablesWithoutSequencedPrimaryKey.Clear();
		}
	}
}
