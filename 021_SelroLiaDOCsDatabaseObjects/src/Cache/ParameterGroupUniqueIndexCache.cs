/*
 * Caches, per gateway group id, a map from unique index id to the set of class ids it covers,
 * loading it from the gateway on first use under the shared ParameterGroupCache lock.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public class ParameterGroupUniqueIndexCache
	{
		public static int GetUniqueIndexId(ReferenceGateway gateway, int classId)
		{
			if (classId <= 0)
			{
				return 0;
			}

			// When no index contains the class, FirstOrDefault returns a default pair, whose Key
			// is 0.
			return GetUniqueIndexClasses(gateway).FirstOrDefault(i => i.Value.Contains(classId)).Key;
		}

		public static ICollection<int> GetUniqueIndexClasses(ReferenceGateway gateway, int indexId)
		{
			if (indexId <= 0)
			{
				return new int[0];
			}

			// The cached set itself is returned, not a copy.
			if (GetUniqueIndexClasses(gateway).TryGetValue(indexId, out HashSet<int> classes))
				return classes;

			return new int[0];
		}

		public static void Remove(int groupId)
		{
			_groupIndexes.Remove(groupId);
		}

		public static void Clear()
		{
			_groupIndexes.Clear();
		}

		private static Dictionary<int, HashSet<int>> GetUniqueIndexClasses(ReferenceGateway gateway)
		{
			int groupId = gateway.Group.Key.Id;
			Dictionary<int, HashSet<int>> result;
			using (new ReadLockSlimHelper(ParameterGroupCache.LockGroups, 60000))
			{
				if (_groupIndexes.TryGetValue(groupId, out result))
				{
					return result;
				}
			}

			// Loads under the write lock and stores the result, replacing any entry written since
			// the read check.
			using (new WriteLockSlimHelper(ParameterGroupCache.LockGroups, 60000))
			{
				result = gateway.GetUniqueIndexClasses();
				_groupIndexes[groupId] = result;
			}

			return result;
		}

		private static readonly Dictionary<int, Dictionary<int, HashSet<int>>> _groupIndexes = new Dictionary<int, Dictionary<int, HashSet<int>>>();
	}
}
