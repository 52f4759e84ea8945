/*
 * Holds every loaded ParameterGroup in two maps, one by numeric id and one by Guid, which Add,
 * Remove and Clear keep in step under the single LockGroups lock. LockGroups is public and is also
 * taken by the default-stage and options caches. While Remove and Clear hold its write lock, they
 * also drop the group's entries from the related caches in the same step.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class ParameterGroupCache
	{
		private static readonly Dictionary<int, ParameterGroup> _idToGroupMap = new Dictionary<int, ParameterGroup>(1024);
		private static readonly Dictionary<Guid, ParameterGroup> _guidToGroupMap = new Dictionary<Guid, ParameterGroup>(1024);

		/// <summary>
		/// Recursion is allowed, so a thread that already holds this lock may enter members that
		/// take it again.
		/// </summary>
		public static ReaderWriterLockSlim LockGroups { get; } = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		private static Dictionary<int, ParameterGroup> IdToGroupMap => _idToGroupMap;

		private static Dictionary<Guid, ParameterGroup> GuidToGroupMap => _guidToGroupMap;

		public static ParameterGroup Get(int id)
		{
			using (var _ = new ReadLockSlimHelper(LockGroups, 60 * 1000))
			{
				IdToGroupMap.TryGetValue(id, out var group);
				return group;
			}
		}

		public static ParameterGroupCollection Get(IEnumerable<int> ids)
		{
			// Capacity comes from the count when ids is a read-only collection and is 8 otherwise.
			// Unknown ids are skipped, so the result may be shorter than ids.
			var result = new ParameterGroupCollection(ids is IReadOnlyCollection<int> col ? col.Count : 8);

			using (var _ = new ReadLockSlimHelper(LockGroups, 60 * 1000))
				foreach (var id in ids)
					if (IdToGroupMap.TryGetValue(id, out var group))
						result.Add(group);

			return result;
		}

		public static ParameterGroup Get(Guid guid)
		{
			using (var _ = new ReadLockSlimHelper(LockGroups, 60 * 1000))
			{
				GuidToGroupMap.TryGetValue(guid, out var group);
				return group;
			}
		}

		public static ParameterGroupCollection Get(IEnumerable<Guid> guids)
		{
			var result = new ParameterGroupCollection(guids is IReadOnlyCollection<Guid> col ? col.Count : 8);

			using (var _ = new ReadLockSlimHelper(LockGroups, 60 * 1000))
				foreach (var guid in guids)
					if (GuidToGroupMap.TryGetValue(guid, out var group))
						result.Add(group);

			return result;
		}

		public static ParameterGroupCollection GetAll()
		{
			var result = new ParameterGroupCollection(IdToGroupMap.Count);

			using (var _ = new ReadLockSlimHelper(LockGroups, 60 * 1000))
				result.AddRange(IdToGroupMap.Values);

			return result;
		}

		public static void Add(ParameterGroup group)
		{
			using (var _ = new WriteLockSlimHelper(LockGroups, 60 * 1000))
			{
				// An existing entry with the same id or the same Guid is replaced.
				IdToGroupMap[group.Key.Id] = group;
				GuidToGroupMap[group.Key.Guid] = group;
			}
		}

		public static void Add(IEnumerable<ParameterGroup> groups)
		{
			using (var _ = new WriteLockSlimHelper(LockGroups, 60 * 1000))
			{
				foreach (var group in groups)
				{
					IdToGroupMap[group.Key.Id] = group;
					GuidToGroupMap[group.Key.Guid] = group;
				}
			}
		}

		public static ParameterGroup Remove(int id)
		{
			// The group is looked up under the read lock first so that its Guid is known for
			// removal from the second map. An unknown id returns null without ever taking the
			// write lock.
			var group = Get(id);

			if (group == null)
				return null;

			using (var _ = new WriteLockSlimHelper(LockGroups, 60 * 1000))
			{
				IdToGroupMap.Remove(id);
				GuidToGroupMap.Remove(group.Key.Guid);

				// Entries keyed by this group id in the dependent caches are dropped while the
				// write lock is still held. The Remove methods of the default-stage and options
				// caches take no lock of their own and rely on this one.
				ParameterGroupTreeCache.Remove(id);
				ParameterGroupUniqueIndexCache.Remove(id);
				ParameterGroupDefaultStageCache.Remove(id);
				ParameterGroupOptionsCache.Remove(id);
				ParameterGroupHierarchyCache.Remove(id);

				if (group.Parameters != null)
					ParameterInfoCache.Remove(group.Parameters.GetIDs());
			}

			return group;
		}

		public static void Clear()
		{
			using (var _ = new WriteLockSlimHelper(LockGroups, 60 * 1000))
			{
				IdToGroupMap.Clear();
				GuidToGroupMap.Clear();
				ParameterInfoCache.Clear();

				ParameterGroupTreeCache.Clear();
				ParameterGroupUniqueIndexCache.Clear();
				ParameterGroupDefaultStageCache.Clear();
				ParameterGroupOptionsCache.Clear();
				ParameterGroupHierarchyCache.Clear();
			}
		}
	}
}
