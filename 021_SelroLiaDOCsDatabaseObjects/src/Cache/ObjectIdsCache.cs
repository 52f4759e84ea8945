using System.Collections.Concurrent;
using SelroLia.DOCs.DatabaseObjects.Gateways;


namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	/// <summary>
	/// A cache of object identifiers in a parameter table.
	/// The cache retrieves the largest object identifier once
	/// and then uses it to create object identifiers. In the process of creating
	/// identifiers, the cached largest identifier is incremented by one.
	/// In essence, the cached largest identifier is a counter that makes it
	/// unnecessary to access the database to receive the object identifier.
	/// </summary>
	internal static class ObjectIdsCache
	{
		/// <summary>
		/// A dictionary of a parameter table identifier and a cache object identifier.
		/// </summary>
		private static readonly ConcurrentDictionary<int, int> _groupNewObjectIds = new ConcurrentDictionary<int, int>(concurrencyLevel: 4, capacity: 256);

		public static void Clear()
		{
			_groupNewObjectIds.Clear();
		}

		/// <summary>
		/// Retrieves the largest object identifier stored in the cache.
		/// </summary>
		/// <param name="parameterGroupId">Parameter table identifier.</param>
		/// <returns>Value of the cached largest object identifier.</returns>
		public static int TryGetCachedMaxObjectId(int parameterGroupId)
		{
			// Zero is returned for a table with nothing cached yet; callers must read the maximum
			// from the database in that case.
			int objectId;
			if (!_groupNewObjectIds.TryGetValue(parameterGroupId, out objectId))
				return 0;
			return objectId;
		}

		/// <summary>
		/// Initializes the largest object identifier in the cache.
		/// </summary>
		/// <param name="parameterGroupId">Parameter table identifier.</param>
		/// <param name="cachedObjectId">Value of the largest identifier stored in the database.</param>
		internal static int SetCachedMaxObjectId(int parameterGroupId, int cachedObjectId)
		{
			// A zero group id or a default object id throws before anything is stored, so zero is
			// never cached and TryGetCachedMaxObjectId can use zero to mean "not cached".
			ArgumentsValidator.ThrowIfGroupIdIsZero(parameterGroupId, nameof(parameterGroupId));
			ArgumentsValidator.ThrowIfDefaultValue(cachedObjectId, nameof(cachedObjectId));

			// The stored value is one past the given maximum, while the method returns the maximum
			// itself; a later read yields the next free id, not the maximum.
			_groupNewObjectIds[parameterGroupId] = cachedObjectId + 1;
			return cachedObjectId;
		}
	}
}
