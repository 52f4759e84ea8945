/*
 * Builds, for a batch of objects, the sets of links to add and to remove from each one in a given
 * link group. Two public overloads adapt either reference data objects or hierarchy links to one
 * generic core through delegates that read an object's id, its links and its deleted links. The
 * core sorts each nonzero link id into a bucket keyed by a version flag, then by object id, and
 * gates each object with the add and remove access checks below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links
{
    internal static class LinkActionMapBuilder
    {
        /// <summary>
        /// The owner group is the gateway's Group, and the id and links are read from each item's
        /// DataObject.
        /// </summary>
        public static (Dictionary<bool, Dictionary<int, List<int>>> linksToAdd, Dictionary<bool, Dictionary<int, List<int>>> linksToRemove) BuildLinkMaps(ReferenceGateway gateway, int mainGroupId, ParameterGroup linkGroup, bool adding, List<TempDataObject> dataList)
        {
            return BuildLinkMapsCore(gateway.AccessGateway, gateway.Group, mainGroupId, linkGroup, adding, dataList, data => data.DataObject.Key.Id, (data, linkGroupId) => data.DataObject.GetLinks(linkGroupId), (data, linkGroupId) => data.DataObject.GetDeletedLinks(linkGroupId));
        }

        /// <summary>
        /// Here the owner group is the gateway's HierarchyGroup, and the id and links come from the
        /// link item itself.
        /// </summary>
        public static (Dictionary<bool, Dictionary<int, List<int>>> linksToAdd, Dictionary<bool, Dictionary<int, List<int>>> linksToRemove) BuildLinkMaps(ComplexHierarchyReferenceGateway gateway, int mainGroupId, ParameterGroup linkGroup, bool adding, List<HierarchyLinkData> links)
        {
            return BuildLinkMapsCore(gateway.AccessGateway, gateway.HierarchyGroup, mainGroupId, linkGroup, adding, links, link => link.Id, (link, linkGroupId) => link.GetLinks(linkGroupId), (link, linkGroupId) => link.GetDeletedLinks(linkGroupId));
        }

        /// <summary>
        /// Returns two maps shaped as flag to (object id to absolute link ids). An outer key exists
        /// only if at least one link landed in it, so callers may find a flag missing.
        /// </summary>
        private static (Dictionary<bool, Dictionary<int, List<int>>> linksToAdd, Dictionary<bool, Dictionary<int, List<int>>> linksToRemove) BuildLinkMapsCore<T>(AccessGateway gateway, ParameterGroup ownerGroup,
            int mainGroupId, ParameterGroup linkGroup, bool adding, List<T> dataList, Func<T, int> getObjectIdFunc, Func<T, int, List<int>> getLinksFunc, Func<T, int, List<int>> getDeletedLinksFunc)
        {
            var linksToAddDictionary = new Dictionary<bool, Dictionary<int, List<int>>>();
            var linksToRemoveDictionary = new Dictionary<bool, Dictionary<int, List<int>>>();
            int linkGroupId = linkGroup.Key.Id;

            foreach (var data in dataList)
            {
                int objectId = getObjectIdFunc(data);

                var links = getLinksFunc(data, linkGroupId);
                if (links != null)
                {
                    // Access is checked once per object, so a denied object has all its links
                    // skipped without error.
                    if (!links.IsNullOrEmpty() && CheckAddAccess(gateway, ownerGroup, linkGroup, mainGroupId, adding, objectId))
                    {

                        // A zero id is skipped.
                        foreach (int id in links.Where(id => id != default))
                        {
                            // The flag is true when the link group's master is not the main group,
                            // or when the id is negative. For example, with MasterGroupId equal to
                            // mainGroupId, -7 is stored as 7 under true, while 7 is stored as 7
                            // under false.
                            bool linkWithVersion = linkGroup.MasterGroupId != mainGroupId || id < 0;

                            if (!linksToAddDictionary.TryGetValue(linkWithVersion, out var linksToAdd))
                            {
                                // The item count and the link count only size the new collections
                                // up front.
                                linksToAdd = new Dictionary<int, List<int>>(dataList.Count);

                                linksToAddDictionary.Add(linkWithVersion, linksToAdd);
                            }

                            if (!linksToAdd.TryGetValue(objectId, out var masterIdList))
                            {
                                masterIdList = new List<int>(links.Count);

                                linksToAdd.Add(objectId, masterIdList);
                            }

                            // The sign has already chosen the bucket, so only the magnitude is
                            // kept.
                            masterIdList.Add(Math.Abs(id));
                        }
                    }
                }

                // Removals are gathered only when adding is false, so deleted links are ignored in
                // adding mode.
                if (!adding)
                {
                    var deletedLinks = getDeletedLinksFunc(data, linkGroupId);
                    if (deletedLinks != null)
                    {
                        // Unlike the add check, this check has no bypass for adding.
                        if (!deletedLinks.IsNullOrEmpty() && CheckRemoveAccess(gateway, ownerGroup, linkGroup, mainGroupId, objectId))
                        {
                            foreach (int id in deletedLinks.Where(id => id != default))
                            {
                                bool linkWithVersion = linkGroup.MasterGroupId != mainGroupId || id < 0;

                                if (!linksToRemoveDictionary.TryGetValue(linkWithVersion, out var linksToRemove))
                                {
                                    linksToRemove = new Dictionary<int, List<int>>(dataList.Count);

                                    linksToRemoveDictionary.Add(linkWithVersion, linksToRemove);
                                }

                                if (!linksToRemove.TryGetValue(objectId, out var masterIdList))
                                {
                                    masterIdList = new List<int>(deletedLinks.Count);

                                    linksToRemove.Add(objectId, masterIdList);
                                }

                                masterIdList.Add(Math.Abs(id));
                            }
                        }
                    }
                }
            }

            return (linksToAddDictionary, linksToRemoveDictionary);
        }

        /// <summary>
        /// Passes without asking the gateway when adding is true, when the owner group is not the
        /// main group, or when access is disabled for the link group. Only otherwise is LinkAdd
        /// permission queried for this object and link group.
        /// </summary>
        public static bool CheckAddAccess(AccessGateway gateway, ParameterGroup ownerGroup, ParameterGroup linkGroup, int mainGroupId, bool adding, int objectId)
        {
            return adding || ownerGroup.Key.Id != mainGroupId || linkGroup.IsAccessDisabled() ||
                gateway.IsCommandAllowed(AccessCommandId.LinkAdd, ownerGroup, objectId, linkGroup.Key.Id, out _);
        }

        /// <summary>
        /// Uses the same short-circuit order as the add check, but without the adding bypass, and
        /// asks for LinkRemove.
        /// </summary>
        public static bool CheckRemoveAccess(AccessGateway gateway, ParameterGroup ownerGroup, ParameterGroup linkGroup, int mainGroupId, int objectId)
        {
            return ownerGroup.Key.Id != mainGroupId || linkGroup.IsAccessDisabled() ||
                   gateway.IsCommandAllowed(AccessCommandId.LinkRemove, ownerGroup, objectId, linkGroup.Key.Id, out _);
        }
    }
}
