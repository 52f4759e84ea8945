/*
 * Keeps a thread-safe two-way index between resources-used ids and their project resource groups:
 * _groups maps each id to its group object, and _groupToRuIdMap maps a group id back to the set of
 * ids in it. Group objects pass through the shared ReferencesStorage before they are stored. Each
 * write also records which resource manager used the id, so Clear can later drop the ids released
 * for one manager and prune both maps together.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    internal sealed class GroupsStorageShared
    {
        private readonly ReferencesStorage _referenceCache;

        public GroupsStorageShared(ReferencesStorage referenceCache)
        {
            _referenceCache = referenceCache;
        }

        /// <summary>
        /// Forward map from resources-used id to its group, kept in step with _groupToRuIdMap by
        /// SetGroup, TryAdd and Clear.
        /// </summary>
        private readonly Dictionary<int, ProjectResourcesReferenceObject> _groups =
            new Dictionary<int, ProjectResourcesReferenceObject>();

        /// <summary>
        /// Reverse index keyed by group id; SetGroup and Clear remove a set once it is empty, and a
        /// null group is filed under key -1.
        /// </summary>
        private readonly Dictionary<int, HashSet<int>> _groupToRuIdMap = new Dictionary<int, HashSet<int>>();

        private readonly SharedStateClearHelper _sharedStateClearHelper = new SharedStateClearHelper();

        private readonly object _locker = new object();

        internal bool TryGetGroup(int ruId, out ProjectResourcesReferenceObject group)
        {
            lock (_locker)
            {
                return _groups.TryGetValue(ruId, out group);
            }
        }

        internal List<int> GetRuIdByGroup(ProjectResourcesReferenceObject group)
        {
            lock (_locker)
            {
                // Returns a copy, so the caller's list does not change with later writes; the
                // result is null when the group has no ids.
                return _groupToRuIdMap.GetDictValueOrDefault(group.SystemFields.Id)?.ToList();
            }
        }

        internal void SetGroup(ResourcesUsedReferenceObject resourceUsed, ReferenceObject newGroup, int resourceManagerId)
        {
            // The reference cache is called outside the lock; only the maps and the usage helper
            // are guarded.
            var grp = _referenceCache.Append(newGroup as ProjectResourcesReferenceObject);
            var id = resourceUsed.SystemFields.Id;
            lock (_locker)
            {
                _sharedStateClearHelper.AddUsage(id, resourceManagerId);
                // The id is removed from the previous group's set before it is added to the new one.
                if (_groups.TryGetValue(id, out var oldGroup))
                {
                    var oldKey = oldGroup?.SystemFields.Id ?? -1;
                    var oldSet = _groupToRuIdMap.GetDictValueOrDefault(oldKey);
                    if (oldSet != null && oldSet.Remove(id) && oldSet.Count == 0)
                        _groupToRuIdMap.Remove(oldKey);
                }
                _groups[id] = grp;

                _groupToRuIdMap.GetOrAdd(newGroup?.SystemFields.Id ?? -1, () => new HashSet<int>()).Add(id);
            }
        }
        
        internal void AddUsage(IEnumerable<int> ids, int resourceManagerId)
        {
            lock (_locker)
            {
                _sharedStateClearHelper.AddUsage(ids, resourceManagerId);
            }
        }
      
        internal bool TryAdd(int id, ProjectResourcesReferenceObject ro, int resourceManagerId)
        {
            ro = _referenceCache.Append(ro);
            lock (_locker)
            {
                _sharedStateClearHelper.AddUsage(id, resourceManagerId);
                // Returns false when the id already has a group, and the stored group is then left
                // unchanged.
                var result = _groups.TryAdd(id, ro);
                _groupToRuIdMap.GetOrAdd(ro.SystemFields.Id, () => new HashSet<int>()).Add(id);
                return result;
            }
        }

        internal bool Contains(int ruId)
        {
            lock (_locker)
            {
                return _groups.ContainsKey(ruId);
            }
        }
      
        internal void Clear(int resourceManagerId)
        {
            lock (_locker)
            {
                var ruArray = _sharedStateClearHelper.ClearRm(resourceManagerId);
                // Group ids are collected before the ids are removed from _groups, because after
                // removal this lookup would find nothing.
                var groups = ruArray.Select(x => _groups.GetDictValueOrDefault(x))
                    .SkipNulls()
                    .Select(x => x.SystemFields.Id)
                    .Distinct()
                    .ToArray();
                ruArray.ForEach(x => _groups.Remove(x));
                // Example: releasing ids 5 and 7 from group 3 whose set is {5,7,9} leaves {9}; if
                // the set was {5,7}, the key for group 3 is removed.
                groups.Select(x => new
                    {
                        group = x,
                        ruId = _groupToRuIdMap.GetDictValueOrDefault(x)
                    }).Where(x => x.ruId != null)
                    .Do(x => ruArray.ForEach(y => x.ruId.Remove(y)))
                    .Where(x => x.ruId.Count == 0)
                    .ForEach(x => _groupToRuIdMap.Remove(x.group));
            }
        }
    }
}
