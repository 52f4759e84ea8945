/*
 * Caches whether an access command is allowed, grouped by master parameter group, then root
 * object, then command, and maps each requested object to the answer for its root.
 * GetCommandAccesses resolves the master group of the gateway's group and gets or creates that
 * group's inner dictionary. For each object it checks a per-call dictionary by root id, then the
 * shared cache under a lock, and only then asks the access gateway. A denied command is stored as
 * an AllowedObjectInfo with zeros and false, so it is not asked again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Cache.References
{
    public sealed class ObjectAccessCommandsCache
    {
        /// <summary>
        /// Holds the command from the most recent GetCommandAccesses call on this instance, not one
        /// per cached entry.
        /// </summary>
        public AccessCommandId AccessCommandId
        {
            get;
            private set;
        }

        public Dictionary<Int32, AllowedObjectInfo> GetCommandAccesses(ReferenceGateway gateway, ParameterGroupsGateway groupsGateway, AccessCommandId access, ICollection<ReferenceDataObject> dataObjects)
        {
            AccessCommandId = access;

            Dictionary<Int32, AllowedObjectInfo> result = new Dictionary<Int32, AllowedObjectInfo>(dataObjects.Count);
            // Per-call memo keyed by root id: if objects 5 and 7 both have root 3, the shared
            // cache and gateway are consulted once and both results point to the same info.
            Dictionary<Int32, AllowedObjectInfo> dictionary = new Dictionary<Int32, AllowedObjectInfo>(dataObjects.Count);

            ParameterGroup masterGroup = groupsGateway.GetMasterGroup(gateway.Group);
            Int32 groupId = masterGroup.Key.Id;

            Dictionary<Int32, Dictionary<AccessCommandId, AllowedObjectInfo>> values = _values.GetOrAdd(groupId, (Int32 id) => new Dictionary<Int32, Dictionary<AccessCommandId, AllowedObjectInfo>>());

            foreach (var dataObject in dataObjects)
            {
                Int32 objectId = dataObject.Key.Id;
                // A RootId of 0 means the object is its own root, so object 12 with RootId 0 is
                // looked up as 12.
                Int32 rootId = dataObject.RootId == 0 ? objectId : dataObject.RootId;

                AllowedObjectInfo allowedObject;
                if (!dictionary.TryGetValue(rootId, out allowedObject))
                {
                    // The inner dictionaries are plain Dictionary instances shared between calls,
                    // so reads and writes to them happen under this lock; the concurrent outer
                    // dictionary only guards the group level.
                    lock (values)
                    {
                        Dictionary<AccessCommandId, AllowedObjectInfo> accessCommandObjects;
                        if (!values.TryGetValue(rootId, out accessCommandObjects))
                        {
                            accessCommandObjects = new Dictionary<AccessCommandId, AllowedObjectInfo>();
                            values.Add(rootId, accessCommandObjects);
                        }
                        if (!accessCommandObjects.TryGetValue(access, out allowedObject))
                        {
                            Boolean allowed = gateway.AccessGateway.IsCommandAllowed(access, masterGroup, rootId, out AllowedObjectInfo allowedObjectInfo);

                            allowedObject = allowed ? allowedObjectInfo : new AllowedObjectInfo(rootId, 0, 0, false);
                            accessCommandObjects[access] = allowedObject;
                        }
                    }
                    dictionary[rootId] = allowedObject;
                }

                result[objectId] = allowedObject;
            }

            return result;
        }

        /// <summary>
        /// Group id, then root object id, then access command, mapped to the cached answer.
        /// </summary>
        private readonly ConcurrentDictionary<Int32, Dictionary<Int32, Dictionary<AccessCommandId, AllowedObjectInfo>>> _values = new ConcurrentDictionary<Int32, Dictionary<Int32, Dictionary<AccessCommandId, AllowedObjectInfo>>>();
    }
}
