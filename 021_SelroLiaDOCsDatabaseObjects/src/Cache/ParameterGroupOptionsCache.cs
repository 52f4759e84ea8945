/*
 * Stores a string-to-string options dictionary per group id. Reads and writes take
 * ParameterGroupCache.LockGroups, while Remove and Clear rely on the caller holding it, as
 * ParameterGroupCache does.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class ParameterGroupOptionsCache
	{
		private static readonly Dictionary<int, Dictionary<string, string>> _groupsOptions = new Dictionary<int, Dictionary<string, string>>();

		public static Dictionary<string, string> FindOptions(int id)
		{
			Dictionary<string, string> options;
			using (new ReadLockSlimHelper(ParameterGroupCache.LockGroups))
				_groupsOptions.TryGetValue(id, out options);

			// Returns the stored dictionary instance itself, or null when the group has none.
			return options;
		}

		public static void Set(int groupId, Dictionary<string, string> value)
		{
			using (new WriteLockSlimHelper(ParameterGroupCache.LockGroups))
				_groupsOptions[groupId] = value;
		}

		public static void Set(IEnumerable<(int groupId, Dictionary<string, string> value)> values)
		{
			// All pairs are written under one write lock, and a repeated group id keeps its last
			// value.
			using (new WriteLockSlimHelper(ParameterGroupCache.LockGroups))
				foreach (var (groupId, value) in values)
					_groupsOptions[groupId] = value;
		}

		public static void Remove(int groupId)
		{
			_groupsOptions.Remove(groupId);
		}

		public static void Clear()
		{
			_groupsOptions.Clear();
		}
	}
}
