using System.Collections.Generic;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.DatabaseObjects.Gateways;

using System;

using System.Collections.Concurrent;


namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	internal static class UniqueIdentifiersReader
	{
		private static readonly ConcurrentDictionary<string, Sequence> _tableColumnSequences =
			new ConcurrentDictionary<string, Sequence>();

		/// <summary>
		/// Generates a range of sequential unique identifiers of table column values.
		/// For the method to work, there must be a valid sequence created for the column,
		/// that identifiers are unique and retained.
		/// </summary>
		/// <param name="database">Source database for reading data.</param>
		/// <param name="tableName">Table name.</param>
		/// <param name="columnName">Column name.</param>
		/// <param name="itemsToGenerate">Number of items generated at a time.</param>
		/// <returns>A range of sequential unique identifiers of table column values.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="database"/>
		/// equals <see langword="null"/>.</exception>
		/// <exception cref="NotSupportedException">An attempt to generate identifiers
		/// in a database that does not support sequences.</exception>
		/// <exception cref="ArgumentOutOfRangeException">The <paramref name="itemsToGenerate"/>
		/// parameter is less than 1 or is larger than the maximum number of identifiers
		/// supported by the server at a time.</exception>
		public static IEnumerable<long> GenerateUniqueIdsRange(DatabaseGateway database,
			string tableName, string columnName, int itemsToGenerate)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			if (!database.Features.IsSupported_Sequences)
				throw new NotSupportedException(Texts.SequencesNotSupported);

			// The upper bound is the server's MaxRecursion; for example with a limit of 100, a
			// request for 101 ids throws.
			if (itemsToGenerate < 1 || itemsToGenerate > database.Features.MaxRecursion)
				throw new ArgumentOutOfRangeException($"{nameof(itemsToGenerate)} is out of range (1 .. {database.Features.MaxRecursion})");

			var sequence = GetTableColumnSequence(database, tableName, columnName);
			return Sequences.GetSequenceValuesRange(database, sequence.Name, itemsToGenerate);
		}

		/// <summary>
		/// Generates a unique identifier of the table column value.
		/// For the method to work, there must be a valid sequence created for the column,
		/// that identifiers are unique and retained.
		/// </summary>
		/// <param name="database">Source database for reading data.</param>
		/// <param name="tableName">Table name.</param>
		/// <param name="columnName">Column name.</param>
		/// <returns>
		/// Unique identifier of the table column value.
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="database"/>
		/// equals <see langword="null"/>.</exception>
		public static long GenerateUniqueId(DatabaseGateway database, string tableName, string columnName)
		{
			// Unlike the range method, this skips the sequence support check and relies on the
			// lookup to fail.
			var sequence = GetTableColumnSequence(database, tableName, columnName);
			return Sequences.GetNextSequenceValue(database, sequence.Name);
		}

		private static Sequence GetTableColumnSequence(DatabaseGateway database,
			string tableName, string columnName)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(tableName, nameof(tableName));
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(columnName, nameof(columnName));

			// The key joins the normalized table and column names with a dot, so differently
			// written names for one column share one cache entry.
			var sequenceKey = database.Schema.GetNormalizedTableName(database.DatabaseServer, tableName) + "." +
				database.Schema.GetNormalizedTableName(database.DatabaseServer, columnName);
			Sequence sequence;
			// Two threads missing at once may both read the sequence; the last write wins, which
			// is harmless since both read the same sequence.
			if (!_tableColumnSequences.TryGetValue(sequenceKey, out sequence))
			{
				sequence = SequencesInfoReader.GetTableSequence(database, tableName, columnName);
				// A missing sequence throws and is not cached, so a sequence created later is
				// found on the next call.
				if (sequence == null)
					throw new InvalidOperationException(string.Format(Texts.TableSequenceNotFound, tableName));
				_tableColumnSequences[sequenceKey] = sequence;
			}

			return sequence;
		}

		/// <summary>
		/// Forgets every cached sequence, so each table's sequence is looked up again on next use.
		/// </summary>
		public static void Clear()
		{
			_tableColumnSequences.Clear();
		}
	}
}
