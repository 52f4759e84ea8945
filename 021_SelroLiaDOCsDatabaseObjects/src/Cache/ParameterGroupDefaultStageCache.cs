/*
 * Maps a pair of reference id and class id to a default stage id, guarded by
 * ParameterGroupCache.LockGroups; Get returns null for an unknown pair.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class ParameterGroupDefaultStageCache
	{
		private sealed class Key
		{
			public readonly int ReferenceId;

			public readonly int ClassId;

			/// <summary>
			/// Computed once in the constructor; Equals compares it first as a quick mismatch check
			/// before comparing the two ids.
			/// </summary>
			private readonly int _hashCode;

			public Key(int referenceId, int classId)
			{
				ReferenceId = referenceId;
				ClassId = classId;
				_hashCode = MathHelper.Combine(referenceId, classId);
			}

			public override int GetHashCode()
			{
				return _hashCode;
			}

			public override bool Equals(object obj)
			{
				return obj is Key key && key._hashCode == _hashCode
					&& key.ReferenceId == ReferenceId && key.ClassId == ClassId;
			}
		}

		private static readonly Dictionary<Key, int> _defaultObjectStages = new Dictionary<Key, int>();

		public static int? Get(int referenceId, int classId)
		{
			using (new ReadLockSlimHelper(ParameterGroupCache.LockGroups))
			{
				var key = new Key(referenceId, classId);

				if (_defaultObjectStages.TryGetValue(key, out int result))
					return result;

				return null;
			}
		}

		public static void Set(int referenceId, int classId, int stageId)
		{
			using (new WriteLockSlimHelper(ParameterGroupCache.LockGroups))
			{
				var key = new Key(referenceId, classId);
				_defaultObjectStages[key] = stageId;
			}
		}

		public static void Clear()
		{
			// Clear and Remove take no lock here; ParameterGroupCache calls them while holding the
			// write lock on LockGroups.
			_defaultObjectStages.Clear();
		}

		public static void Remove(int groupId)
		{
			// Matches on ReferenceId only, so every class for that group is removed. ToArray
			// copies the keys first because removing entries while enumerating the dictionary
			// would throw.
			foreach (var item in _defaultObjectStages.Keys.Where(x => x.ReferenceId == groupId).ToArray())
				_defaultObjectStages.Remove(item);
		}
	}
}
