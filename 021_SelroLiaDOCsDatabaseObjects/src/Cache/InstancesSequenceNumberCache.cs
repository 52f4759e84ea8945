/*
 * Hands out the next instance sequence number for a parameter group: a plain number for root
 * instances (parentId 0) or "parentSequence.N" for children. Each group has a dictionary, keyed by
 * parent id, stored in a MemoryCache under the group id. A cache hit advances the stored counter
 * in place. A miss reads the current maximum from the database through
 * InstancesSequenceNumberCacheReader and seeds the entry. OnServerStarted must run first, and
 * lookups, seeding and Clear all run under the same write lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Text;
using System.Threading;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	internal static class InstancesSequenceNumberCache
	{
		private static readonly Logger _logger = NLogHelper.Log;

		/// <summary>
		/// Guards both the cache reference swapped by Clear and the per-group Dictionary objects,
		/// which are not thread-safe and are mutated in place.
		/// </summary>
		private static readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		private const string _cacheName = "InstancesSequenceNumberCache";

		private static MemoryCache _groupInstancesSequenceNumberCache;

		/// <summary>
		/// This is a value type, so a copy read from the dictionary must be written back after it
		/// is changed.
		/// </summary>
		private struct InstancesSequenceNumberCacheData
		{
			public string InstanceSequenceNumber { get; set; }

			public int MaxObjectNumber { get; set; }
		}

		/// <summary>
		/// Creates the cache instance; until this runs, every other member dereferences a null
		/// field and throws NullReferenceException.
		/// </summary>
		public static void OnServerStarted()
		{
			_groupInstancesSequenceNumberCache = new MemoryCache(_cacheName);
		}

		public static void Clear()
		{
			_logger.Info("InstancesSequenceNumberCache: Clear started");
			using (var _ = new WriteLockSlimHelper(_lock))
			{
				// Dropping every entry means the next request for each group and parent reloads
				// its maximum from the database.
				_groupInstancesSequenceNumberCache.Dispose();
				_groupInstancesSequenceNumberCache = new MemoryCache(_cacheName);
			}

			_logger.Info("InstancesSequenceNumberCache: Clear completed");
		}

		public static string GetMaxInstancesSequenceNumber(ParameterGroup parameterGroup, DatabaseGateway database, int parentId)
		{
			int parameterGroupId = parameterGroup.Key.Id;
			// The read path also increments the counter, so it takes the write lock to keep
			// concurrent callers from changing the same dictionary entry together.
			using (var _ = new WriteLockSlimHelper(_lock))
				if (TryGetCachedMaxSequenceNumber(parameterGroupId, parentId, out var insSeqNumber))
					return insSeqNumber;

			// Checks again because another caller may have seeded the entry between the two lock
			// scopes; this keeps the database read and seeding from running twice for the same
			// entry.
			using (var _ = new WriteLockSlimHelper(_lock, 300 * 1000))
			{
				if (TryGetCachedMaxSequenceNumber(parameterGroupId, parentId, out var insSeqNumberCached))
					return insSeqNumberCached;

				(int maxSequence, string parentSequence) = InstancesSequenceNumberCacheReader.ReadParentInstanceSequenceData(database, parameterGroup, parentId);
				return SetCachedMaxSequenceNumber(parameterGroupId, parentId, maxSequence, parentSequence);
			}
		}

		private static bool TryGetCachedMaxSequenceNumber(int parameterGroupId, int parentId, out string objectSequenceNumber)
		{
			objectSequenceNumber = null;

			// The key is the group id as a string; a missing or expired group entry counts as a
			// miss.
			if (!(_groupInstancesSequenceNumberCache.Get(parameterGroupId.ToString()) is Dictionary<int, InstancesSequenceNumberCacheData> sequenceNumbersCache))
				return false;

			if (!sequenceNumbersCache.TryGetValue(parentId, out var cacheData))
				return false;

			// Roots step by 1, children by 10. For example, a root counter at 7 returns "8", and a
			// child of parent "3" whose counter is 20 returns "3.30".
			if (parentId == 0)
			{
				cacheData.MaxObjectNumber++;
				objectSequenceNumber = $"{cacheData.MaxObjectNumber}";
			}
			else
			{
				cacheData.MaxObjectNumber += 10;
				objectSequenceNumber = $"{cacheData.InstanceSequenceNumber}.{cacheData.MaxObjectNumber}";
			}

			// Writes the incremented struct copy back; without this the counter would never
			// advance and callers would receive duplicate numbers.
			sequenceNumbersCache[parentId] = cacheData;
			return true;
		}

		private static string SetCachedMaxSequenceNumber(int parameterGroupId, int parentId, int maxSequenceNumber, string parentSequenceNumber)
		{
			// Group id zero is rejected before it can become a cache key.
			ArgumentsValidator.ThrowIfGroupIdIsZero(parameterGroupId, nameof(parameterGroupId));

			var sequenceNumbersCache = _groupInstancesSequenceNumberCache.Get(parameterGroupId.ToString()) as Dictionary<int, InstancesSequenceNumberCacheData>;

			if (sequenceNumbersCache == null)
			{
				sequenceNumbersCache = new Dictionary<int, InstancesSequenceNumberCacheData>();
				// With sliding expiration, a group dictionary left unread for 15 minutes is
				// evicted and later rebuilt from the database.
				_groupInstancesSequenceNumberCache.Set(parameterGroupId.ToString(), sequenceNumbersCache, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(15) });
			}

			if (!sequenceNumbersCache.TryGetValue(parentId, out var cacheData))
				cacheData = new InstancesSequenceNumberCacheData();

			bool isRootInstance = parentId == 0;
			// The database maximum is advanced here, so the returned number is already new. If the
			// database maximum for a child of "2.10" is 40, this returns "2.10.50", and the next
			// cache hit gives "2.10.60".
			int maxObjectNumber = isRootInstance ? maxSequenceNumber + 1 : maxSequenceNumber + 10;

			cacheData.InstanceSequenceNumber = parentSequenceNumber;
			cacheData.MaxObjectNumber = maxObjectNumber;

			sequenceNumbersCache[parentId] = cacheData;

			return isRootInstance
				? $"{maxObjectNumber}"
				: $"{parentSequenceNumber}.{maxObjectNumber}";
		}
	}

	internal static class InstancesSequenceNumberCacheReader
	{
		private const string _parentSequenceAlias = "ParentSequence";

		private const string _maxChildrenSequenceAlias = "MaxChildrenSequence";

		/// <summary>
		/// Returns the highest trailing number among existing instances plus the parent's own
		/// sequence string. For roots the parent sequence is always empty.
		/// </summary>
		internal static (int MaxSequence, string Sequence) ReadParentInstanceSequenceData(DatabaseGateway database, ParameterGroup parameterGroup, int parentId)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);

			bool isRootInstance = parentId == 0;

			using (database.CreateSession())
			{
				var query = isRootInstance
					 ? BuilReadRootInstanceSequenceData(database, parameterGroup)
					 : BuilReadNotRootParentInstanceSequenceData(database, parameterGroup, parentId);

				if (isRootInstance)
				{
					var maxSequence = query.ExecuteInt();
					// A result of -1 from ExecuteInt is treated as 0, so the first root becomes
					// "1".
					return (maxSequence == -1 ? 0 : maxSequence, string.Empty);
				}

				using (var reader = query.ExecuteReader())
				{
					// If no row comes back for the parent, the result is 0 with an empty parent
					// sequence.
					if (!reader.Read())
						return (0, string.Empty);
					var parentInstanceSequenceNumber = reader.GetNullableStringAsEmpty(0);
					var maxChildrenSequenceNumber = reader.GetInt32NullableAsZero(1);
					return (maxChildrenSequenceNumber, parentInstanceSequenceNumber);
				}
			}
		}

		/// <summary>
		/// Selects the parent row by id and joins the group to itself, matching children by
		/// ParentId. It groups by the parent's sequence so that one row carries that sequence and
		/// the maximum trailing number among the children.
		/// </summary>
		private static SelectQueryBuilder BuilReadNotRootParentInstanceSequenceData(DatabaseGateway database, ParameterGroup parameterGroup, int parentId)
		{
			string groupAlias = AliasBuilder.BuildForGroup(parameterGroup);
			string parentGroupAlias = $"Inner_{groupAlias}";

			var query = SelectQueryBuilder
				.Create(parameterGroup, groupAlias, database)
					.AddField(groupAlias, SystemFields.InstanceSequenceNumber, _parentSequenceAlias)
				.WithTerm(groupAlias, SystemFields.Id, OperationType.Equal, parentId)
					.AddGroup(database.Naming.GetFieldName(groupAlias, SystemFields.InstanceSequenceNumber));
			query.AddJoin(parameterGroup, parentGroupAlias).On
					.AddTerm(groupAlias, SystemFields.Id, OperationType.Equal, parentGroupAlias, SystemFields.ParentId);

			var clearChildrenSequenceField = database.Naming.GetFieldName(parentGroupAlias, SystemFields.InstanceSequenceNumber);
			var maxChildrenSequenceField = GetMaxChildrenSequenceField(query, database, clearChildrenSequenceField);
			query.AddValueField(maxChildrenSequenceField, _maxChildrenSequenceAlias, false);

			return query;
		}

		private static SelectQueryBuilder BuilReadRootInstanceSequenceData(DatabaseGateway database, ParameterGroup parameterGroup)
		{
			string groupAlias = AliasBuilder.BuildForGroup(parameterGroup);

			var query = SelectQueryBuilder
				.Create(parameterGroup, groupAlias, database)
				.WithTerm(groupAlias, SystemFields.ParentId, OperationType.Equal, 0);

			var maxChildrenSequenceField = GetMaxChildrenSequenceField(query, database, database.Naming.GetFieldName(groupAlias, SystemFields.InstanceSequenceNumber));

			query.AddValueField(maxChildrenSequenceField, _maxChildrenSequenceAlias, false);

			return query;
		}

		/// <summary>
		/// Builds an SQL expression that takes the segment after the last '.' of each sequence,
		/// casts it to int and wraps it in MAX.
		/// </summary>
		private static string GetMaxChildrenSequenceField(SelectQueryBuilder query, DatabaseGateway database, string fieldName)
		{
			var func = database.SystemFunctions;
			string sequenceNumberField;

			if (database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				// On SQL Server, REVERSE and CHARINDEX find the last dot. For "3.20", the reversed
				// text "02.3" has its dot at 3, and RIGHT("3.20", 3 - 1) gives "20". A value
				// without a dot is cast whole.
				CaseField caseField = CaseFieldBuilder.BuildTemplate(query, string.Empty);
				caseField
					.When(new Term(func.CharIndex("'.'", func.Reverse(fieldName)), OperationType.NotEqual, 0), false)
					.Then(func.CastToInt32(func.Right(fieldName, func.CharIndex("'.'", func.Reverse(fieldName)) + " - 1")), false)
					.Else(func.CastToInt32(fieldName), false);

				StringBuilder strBuilder = new StringBuilder();
				caseField.GetSqlText(strBuilder);
				sequenceNumberField = strBuilder.ToString();
			}
			else
			{
				string emptyStringValue = database.ValuesManager.EmptyStringValue;
				// The greedy pattern strips everything up to the last dot, turning "3.20" into
				// "20". NULLIF turns an empty remainder into NULL, which MAX ignores.
				string regExp = (string)database.Escape(@"^.*\.");

				string clearNumber = func.RegexpReplace(fieldName, regExp, "''");

				if (database.DatabaseServer == DatabaseServerType.PostgreSql)
				{
					// On PostgreSQL both operands are cast to string before NULLIF compares them.
					clearNumber = func.CastToString(clearNumber);
					emptyStringValue = func.CastToString(emptyStringValue);
				}

				sequenceNumberField = func.CastToInt32(func.NullIf(clearNumber, emptyStringValue));
			}

			return func.Max(sequenceNumberField);
		}
	}
}
