/*
 * Hands out integer object ids for rows of a parameter group's table, either from a database
 * sequence on the ObjectId system field or by advancing a cached per-group maximum.
 * CanGenerateSequencedObjectId chooses the path: it needs sequence support in the database and a
 * sequence on the table, and it remembers the answer per normalized table name in two static sets
 * until Clear empties them. GenerateObjectId and GenerateObjectIdsRange both ask it first, then
 * yield one id or a contiguous block. The maximum-based paths share ObjectIdsCache state keyed by
 * parameter group id, where a value of zero means nothing is cached and the maximum is reread from
 * the database.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SelroLia.DOCs.Common.Collections;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Sequences;
	using SelroLia.DOCs.DatabaseObjects.Cache;

	public static class ObjectIdsGenerator
	{
		/// <summary>
		/// Normalized full table names already found to have an ObjectId sequence; with the next
		/// set it lets each table be probed only once per process until Clear.
		/// </summary>
		private static readonly ConcurrentHashSet<string> _tablesWithSequencedObjectId = new ConcurrentHashSet<string>();
		private static readonly ConcurrentHashSet<string> _tablesWithoutSequencedObjectId = new ConcurrentHashSet<string>();
		/// <summary>
		/// Column name of the ObjectId system field, used both to look up the table's sequence and
		/// to draw values from it.
		/// </summary>
		private static readonly string _objectIdField = SystemFields.ObjectId.EnumToString();
		/// <summary>
		/// Serializes the read, advance and write of the cached maximum in
		/// GenerateMaxObjectIdsRange, so two concurrent range requests there are not handed
		/// overlapping blocks.
		/// </summary>
		private static readonly object _maxObjectIdsRangeLock = new object();

		public static bool CanGenerateSequencedObjectId(DatabaseGateway database, string tableName)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(tableName, nameof(tableName));

			// Without sequence support the answer is false at once and nothing is cached for the
			// table.
			if (!database.Features.IsSupported_Sequences)
			{
				return false;
			}

			// The cache key is the server-normalized name, so different spellings of one table
			// share an entry; the sequence lookup below still receives the raw name.
			var normalizedFullTableName = database.Schema.GetNormalizedTableName(database.DatabaseServer, tableName);

			if (_tablesWithSequencedObjectId.Contains(normalizedFullTableName))
			{
				return true;
			}

			if (_tablesWithoutSequencedObjectId.Contains(normalizedFullTableName))
			{
				return false;
			}

			// Reached only on a cache miss; the result is then stored in exactly one of the two
			// sets.
			var hasSequenceObjectId = SequencesInfoReader.GetTableSequence(database, tableName, _objectIdField) != null;

			if (hasSequenceObjectId)
			{
				_tablesWithSequencedObjectId.Add(normalizedFullTableName);
				return hasSequenceObjectId;
			}

			_tablesWithoutSequencedObjectId.Add(normalizedFullTableName);
			return hasSequenceObjectId;
		}

		public static int GenerateObjectId(ParameterGroup parameterGroup, DatabaseGateway database)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			if (!CanGenerateSequencedObjectId(database, parameterGroup.TableName))
			{
				return GenerateCachedMaxObjectId(parameterGroup, database);
			}

			return GenerateNoncachedSequencedObjectId(parameterGroup, database);
		}

		private static int GenerateCachedMaxObjectId(ParameterGroup parameterGroup, DatabaseGateway database)
		{
			var parameterGroupId = parameterGroup.Key.Id;

			var objectIdValue = ObjectIdsCache.TryGetCachedMaxObjectId(parameterGroupId);
			// Zero is treated as not cached, so the group's current maximum is read from the
			// database.
			if (objectIdValue == default)
			{
				objectIdValue = ObjectIdsCacheReader.ReadGroupMaxObjectId(database, parameterGroup);
			}

			var objectId = ObjectIdsCache.SetCachedMaxObjectId(parameterGroupId, objectIdValue);
			return objectId;
		}

		private static int GenerateNoncachedSequencedObjectId(ParameterGroup parameterGroup, DatabaseGateway database)
		{
			// The sequence value is explicitly cast to int.
			return (int)UniqueIdentifiersReader.GenerateUniqueId(database, parameterGroup.TableName, _objectIdField);
		}

		internal static IEnumerable<int> GenerateObjectIdsRange(ParameterGroup parameterGroup, DatabaseGateway database, int count)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			if (CanGenerateSequencedObjectId(database, parameterGroup.TableName))
			{
				return GenerateSequencedObjectIdsRange(parameterGroup, database, count);
			}

			return GenerateMaxObjectIdsRange(parameterGroup, database, count);
		}

		private static IEnumerable<int> GenerateMaxObjectIdsRange(ParameterGroup parameterGroup, DatabaseGateway database, int count)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			// Valid counts are 1 to MaxRecursion inclusive; zero and anything above the limit
			// throw before any cache state is touched.
			if (count == 0 || count > database.Features.MaxRecursion)
			{
				throw new ArgumentOutOfRangeException(string.Format("{0} is out of range (1 .. {1})", nameof(count), database.Features.MaxRecursion));
			}

			var parameterGroupId = parameterGroup.Key.Id;

			lock (_maxObjectIdsRangeLock)
			{
				var objectIdValue = ObjectIdsCache.TryGetCachedMaxObjectId(parameterGroupId);
				if (objectIdValue == default)
				{
					objectIdValue = ObjectIdsCacheReader.ReadGroupMaxObjectId(database, parameterGroup);
				}

				// Example: a cached maximum of 100 with count 5 stores 106 and returns 100, 101,
				// 102, 103 and 104.
				var updatedObjectIdValue = objectIdValue + count + 1;

				ObjectIdsCache.SetCachedMaxObjectId(parameterGroupId, updatedObjectIdValue);

				// The start value is captured now, so the lazily produced range does not depend on
				// later cache changes.
				var objectIds = Enumerable.Range(objectIdValue, count);
				return objectIds;
			}
		}

		private static IEnumerable<int> GenerateSequencedObjectIdsRange(ParameterGroup parameterGroup, DatabaseGateway database, int count)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			if (count == 0 || count > database.Features.MaxRecursion)
			{
				throw new ArgumentOutOfRangeException(string.Format("{0} is out of range (1 .. {1})", nameof(count), database.Features.MaxRecursion));
			}

			// Each sequence value is cast to int lazily, as the result is enumerated.
			return UniqueIdentifiersReader
				.GenerateUniqueIdsRange(database, parameterGroup.TableName, _objectIdField, count)
				.Select(x => (int)x);
		}

		/// <summary>
		/// Forgets only which tables have sequences, forcing a fresh probe on next use; the
		/// per-group maxima in ObjectIdsCache are left as they are.
		/// </summary>
		public static void Clear()
		{
			_tablesWithSequencedObjectId.Clear();
			_tablesWithoutSequencedObjectId.Clear();
		}
	}
}
