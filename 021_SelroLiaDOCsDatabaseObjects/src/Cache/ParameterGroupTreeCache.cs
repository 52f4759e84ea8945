/*
 * Caches parameter group trees keyed by the reference group id and by a settings key built from
 * the child-loading mode and the parameters flag. A lookup first checks the cache under the read
 * lock of ParameterGroupCache.LockGroups. On a miss, or when parameters are wanted and some cached
 * group lacks them, it loads the tree from the gateway under the write lock and stores it. Every
 * result is copied into a new collection, and icons are stripped from clones when readIcons is
 * false. Removing a group drops the tree rooted at it and every tree that contains it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public class ParameterGroupTreeCache
	{
		public static ParameterGroupCollection GetParameterGroupTree(ParameterGroupsGateway gateway, int referenceId,
			LoadChildParameterGroupsMode includeSlaveLinks, bool parameters, bool readIcons = true)
		{
			ParameterGroupCollection result;
			GroupTreeSettingsMap settingsMap;
			int treeSettingsKey = GetParameterGroupTreeSettingsKey(includeSlaveLinks, parameters);
			using (new ReadLockSlimHelper(ParameterGroupCache.LockGroups, 60000))
			{
				if (_groupTreeMap.TryGetValue(referenceId, out settingsMap))
				{
					if (settingsMap.TryGetValue(treeSettingsKey, out result))
					{
						// Lazily evaluated; with parameters false it is always empty and the
						// cached tree is used as is.
						IEnumerable<int> idsForNestedParameters = result
							.Where(x => parameters && x.Parameters == null)
							.Select(x => x.Key.Id);
						// A tree with groups lacking parameters is reloaded whole below under the
						// write lock.
						if (!idsForNestedParameters.Any())
						{
							return GetGroups(result, readIcons);
						}
					}
				}
			}

			// Another thread may have filled the entry between the two locks, but the tree is
			// fetched again regardless and the stored value is overwritten.
			using (new WriteLockSlimHelper(ParameterGroupCache.LockGroups, 60000))
			{
				if (!_groupTreeMap.TryGetValue(referenceId, out settingsMap))
				{
					settingsMap = new GroupTreeSettingsMap();
					_groupTreeMap.Add(referenceId, settingsMap);
				}

				result = gateway.GetParameterGroupTreeCore(referenceId, includeSlaveLinks, parameters);
				// The indexer setter also records every group id of the tree, which lets
				// DropDependentGroupTrees find trees that contain a given group.
				settingsMap[treeSettingsKey] = result;
			}

			return GetGroups(result, readIcons);
		}

		public static ParameterGroupCollection GetParameterGroupTree(ParameterGroupsGateway gateway, Guid referenceGuid,
			LoadChildParameterGroupsMode includeSlaveLinks, bool parameters, bool readIcons = true)
		{
			// An unknown guid resolves to id 0 and yields an empty collection that is not cached.
			int referenceId = gateway.GetParameterGroup(referenceGuid, false)?.Key.Id ?? 0;

			if (referenceId == 0)
			{
				return new ParameterGroupCollection();
			}

			return GetParameterGroupTree(gateway, referenceId, includeSlaveLinks, parameters, readIcons);
		}

		public static ParameterGroupCollection GetParameterGroupTree(ParameterGroupsGateway gateway, GuidKey referenceKey,
			LoadChildParameterGroupsMode includeSlaveLinks, bool parameters, bool readIcons)
		{
			if (referenceKey == null)
				throw new ArgumentNullException(nameof(referenceKey));
			if (referenceKey.IsEmpty)
				throw new ArgumentException(nameof(referenceKey));

			// A non-positive Id means the key carries only a guid, so the id is looked up through
			// the gateway first.
			if (referenceKey.Id <= 0)
			{
				return GetParameterGroupTree(gateway, referenceKey.Guid, includeSlaveLinks, parameters, readIcons);
			}
			else
			{
				return GetParameterGroupTree(gateway, referenceKey.Id, includeSlaveLinks, parameters, readIcons);
			}
		}

		private static int GetParameterGroupTreeSettingsKey(LoadChildParameterGroupsMode includeSlaveLinks, bool parameters)
		{
			// Since bool hashes to 1 or 0, mode value 2 gives 794 ^ 1 = 795 with parameters and
			// 794 without; 397 is odd, so the two flags never share a key for one mode.
			return (int)includeSlaveLinks * 397 ^ parameters.GetHashCode();
		}

		private static ParameterGroupCollection GetGroups(IEnumerable<ParameterGroup> groups, bool readIcons)
		{
			if (!readIcons)
			{
				// Select is lazy and clones each group, so the cached groups keep their icons.
				groups = groups.Select(x =>
				{
					ParameterGroup parameterGroup = (ParameterGroup)x.Clone();
					parameterGroup.Icon = null;
					return parameterGroup;
				});
			}

			// Callers get a fresh collection rather than the cached one, though with readIcons
			// true the group objects themselves are shared.
			ParameterGroupCollection result = new ParameterGroupCollection();
			foreach (ParameterGroup group in groups)
			{
				result.Add(group);
			}

			return result;
		}

		private static void DropDependentGroupTrees(int groupId)
		{
			ParameterGroupTreeCache._groupTreeMap.Remove(groupId);
			// ToArray collects the keys first, because removing from a Dictionary while
			// enumerating it throws.
			foreach (int key in ParameterGroupTreeCache._groupTreeMap.Where(x => x.Value.ContainsGroup(groupId)).Select(x => x.Key)
				.ToArray())
			{
				ParameterGroupTreeCache._groupTreeMap.Remove(key);
			}
		}

		public static void Clear()
		{
			_groupTreeMap.Clear();
		}

		public static void Remove(int id)
		{
			DropDependentGroupTrees(id);
		}

		public static void RemoveUsingTypeGroups(int signatureTypeId)
		{
			// Groups that use all signature types, or list this one, are removed through
			// ParameterGroupCache.
			IEnumerable<int> updatableIds = ParameterGroupCache.GetAll()
				?.Where(x => x.UseAllSignatureTypes || (x.SignatureTypeIds != null && x.SignatureTypeIds.Contains(signatureTypeId)))
				?.Select(x => x.Key.Id);

			if (updatableIds != null)
			{
				foreach (int groupId in updatableIds)
				{
					ParameterGroupCache.Remove(groupId);
				}
			}
		}

		/// <summary>
		/// Maps a reference group id to its trees, one per settings key.
		/// </summary>
		private static readonly Dictionary<int, GroupTreeSettingsMap> _groupTreeMap = new Dictionary<int, GroupTreeSettingsMap>();

		private class GroupTreeSettingsMap
		{
			public ParameterGroupCollection this[int key]
			{
				set
				{
					_storage[key] = value;
					OnStoreValue(value);
				}
			}

			public bool TryGetValue(int key, out ParameterGroupCollection value)
			{
				return _storage.TryGetValue(key, out value);
			}

			public bool ContainsGroup(int groupId)
			{
				return _allGroups.Contains(groupId);
			}

			private void OnStoreValue(ParameterGroupCollection value)
			{
				value.ForEach(x => _allGroups.Add(x.Key.Id));
			}

			private readonly Dictionary<int, ParameterGroupCollection> _storage = new Dictionary<int, ParameterGroupCollection>();

			/// <summary>
			/// Ids of the groups in every tree ever stored in this map; it only grows, even when a
			/// key is overwritten.
			/// </summary>
			private readonly HashSet<int> _allGroups = new HashSet<int>();
		}
	}
}
