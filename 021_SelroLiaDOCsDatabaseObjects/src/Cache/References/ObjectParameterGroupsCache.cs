/*
 * Caches parameter-group collections per object or hierarchy-link Guid, and shares one collection
 * among all keys whose group-id sets are equal. Each public lookup gets a set of group ids, from
 * the provider or from the link's FillGroups. The private generic method then caches the result by
 * Guid in a concurrent dictionary. On a miss it looks for a set-equal match in a locked list and
 * queries the gateway only when none is found.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Cache.References
{
    public sealed class ObjectParameterGroupsCache
    {
        internal ObjectParameterGroupsCache(IObjectParameterGroupsProvider provider)
        {
            // A null provider falls back to the default provider instance.
            _provider = provider ?? DefaultObjectParameterGroupsProvider.Instance;
        }

        public ParameterGroupCollectionData GetOrAddData(ParameterGroupsGateway gateway, ReferenceDataObject dataObject)
        {
            return GetOrAddData(gateway, dataObject.Key.Guid, dataObject, _provider.GetGroupIds);
        }

        public ParameterGroupCollection GetOrAdd(ParameterGroupsGateway gateway, ReferenceDataObject dataObject)
        {
            return GetOrAddData(gateway, dataObject).Groups;
        }

        public ParameterGroupCollectionData GetOrAddData(ParameterGroupsGateway gateway, HierarchyLinkData link)
        {
            return GetOrAddData(gateway, link.Guid, link, (ParameterGroupsGateway g, HierarchyLinkData l) =>
            {
                HashSet<Int32> groupIds = new HashSet<Int32>();
                l.FillGroups(groupIds);
                return groupIds;
            });
        }

        public ParameterGroupCollection GetOrAdd(ParameterGroupsGateway gateway, HierarchyLinkData link)
        {
            return GetOrAddData(gateway, link).Groups;
        }

        private ParameterGroupCollectionData GetOrAddData<TObject>(ParameterGroupsGateway gateway, Guid key, TObject dataObject, Func<ParameterGroupsGateway, TObject, HashSet<Int32>> getGroupIds)
        {
            // ConcurrentDictionary.GetOrAdd does not lock the factory, so it can run more than
            // once for one Guid; the lock below still hands racing callers the same shared
            // collection.
            return _values.GetOrAdd(key, objectGuid =>
            {
                HashSet<Int32> groupIds = getGroupIds(gateway, dataObject);

                lock (_groups)
                {
                    // SetEquals ignores order, so ids {3, 1} reuse the entry stored for {1, 3};
                    // with no match the default tuple gives a null Item2.
                    ParameterGroupCollectionData groups = _groups.FirstOrDefault(p => p.Item1.SetEquals(groupIds)).Item2;
                    if (groups == default)
                    {
                        ParameterGroupCollection parameterGroups = gateway.GetParameterGroups(groupIds, true, true, true, false);

                        groups = new ParameterGroupCollectionData(gateway.DatabaseServer, parameterGroups);
                        _groups.Add((groupIds, groups));
                    }
                    return groups;
                }
            });
        }

        public void Clear()
        {
            _values.Clear();
            lock (_groups)
            {
                _groups.Clear();
            }
        }

        private readonly IObjectParameterGroupsProvider _provider;
        private readonly ConcurrentDictionary<Guid, ParameterGroupCollectionData> _values = new ConcurrentDictionary<Guid, ParameterGroupCollectionData>();
        /// <summary>
        /// Each id set is paired with its shared collection and found by a linear scan under lock.
        /// </summary>
        private readonly List<(HashSet<Int32>, ParameterGroupCollectionData)> _groups = new List<(HashSet<Int32>, ParameterGroupCollectionData)>();
    }
}
