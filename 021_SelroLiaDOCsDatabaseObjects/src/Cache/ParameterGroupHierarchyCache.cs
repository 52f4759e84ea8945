/*
 * Maps a master group id to its hierarchy group id under its own reader-writer lock, separate from
 * LockGroups; Get returns null when no mapping is stored.
 */
using System.Collections.Generic;
using System.Threading;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class ParameterGroupHierarchyCache
	{
		private static readonly Dictionary<int, int> _masterToHierarchyMap = new Dictionary<int, int>();
		/// <summary>
		/// Created without recursion support, so a thread that already holds it cannot re-enter
		/// these members.
		/// </summary>
		private static readonly ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();

		public static int? Get(int masterGroupId)
		{
			using var _ = new ReadLockSlimHelper(_sync);

			if (_masterToHierarchyMap.TryGetValue(masterGroupId, out var hierarchyId))
				return hierarchyId;

			return null;
		}

		public static void Set(int masterGroupId, int hierarchyGroupId)
		{
			using var _ = new WriteLockSlimHelper(_sync);

			// Overwrites any earlier hierarchy id stored for the master group.
			_masterToHierarchyMap[masterGroupId] = hierarchyGroupId;
		}

		public static void Remove(int masterGroupId)
		{
			using var _ = new WriteLockSlimHelper(_sync);

			_masterToHierarchyMap.Remove(masterGroupId);
		}

		public static void Clear()
		{
			using var _ = new WriteLockSlimHelper(_sync);

			_masterToHierarchyMap.Clear();
		}
	}
}
