/*
 * Sorts the any-reference links carried by a batch of objects into two maps, both keyed by object
 * id: links to add and links to remove. Two public overloads adapt TempDataObject and
 * HierarchyLinkData to one generic core. Each overload passes delegates that pull out the object
 * id and the object's links for a given link group. References with a default GroupId or ObjectId
 * are skipped. A deleted reference goes to the remove map only when not adding, and any other
 * reference goes to the add map.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links
{
    internal static class AnyReferenceLinkActionMapBuilder
    {
        public static (Dictionary<int, List<AnyReferenceLink>> linksToAdd, Dictionary<int, List<AnyReferenceLink>> linksToRemove) BuildLinkMaps(ParameterGroup linkGroup, bool adding, List<TempDataObject> dataList)
        {
            return BuildLinkMapsCore(linkGroup, adding, dataList, data => data.DataObject.Key.Id, (data, linkGroupId) => data.DataObject.GetAnyReferenceLinks(linkGroupId));
        }

        public static (Dictionary<int, List<AnyReferenceLink>> linksToAdd, Dictionary<int, List<AnyReferenceLink>> linksToRemove) BuildLinkMaps(ParameterGroup linkGroup, bool adding, List<HierarchyLinkData> dataList)
        {
            return BuildLinkMapsCore(linkGroup, adding, dataList, link => link.Id, (link, linkGroupId) => link.GetAnyReferenceLinks(linkGroupId));
        }

        /// <summary>
        /// Makes one pass over dataList for both element types, with getObjectId and getLinks
        /// supplying the type-specific access; keys are created lazily, so an object appears in a
        /// map only if at least one of its references lands there.
        /// </summary>
        private static (Dictionary<int, List<AnyReferenceLink>> linksToAdd, Dictionary<int, List<AnyReferenceLink>> linksToRemove) BuildLinkMapsCore<T>(ParameterGroup linkGroup, bool adding, List<T> dataList,
            Func<T, int> getObjectId, Func<T, int, List<AnyReferenceLink>> getLinks)
        {
            var linksToAddDictionary = new Dictionary<int, List<AnyReferenceLink>>();
            var linksToRemoveDictionary = new Dictionary<int, List<AnyReferenceLink>>();
            int linkGroupId = linkGroup.Key.Id;

            foreach (var data in dataList)
            {
                int objectId = getObjectId(data);
                var links = getLinks(data, linkGroupId);
                // A null or empty link list contributes nothing, so that object gets no key in
                // either map.
                if (!links.IsNullOrEmpty())
                {
                    foreach (var reference in links)
                    {
                        // Incomplete references that lack a target group or a target object are
                        // ignored entirely, whether deleted or not.
                        if (reference.GroupId == default || reference.ObjectId == default)
                            continue;

                        if (reference.Deleted)
                        {
                            // In adding mode, deleted references are dropped rather than
                            // collected, so the remove map stays empty.
                            if (!adding)
                            {
                                if (!linksToRemoveDictionary.TryGetValue(objectId, out var referenceList))
                                {
                                    // The object's full link count is an upper bound for this
                                    // list, so the list never needs to grow.
                                    referenceList = new List<AnyReferenceLink>(links.Count);
                                    linksToRemoveDictionary.Add(objectId, referenceList);
                                }

                                referenceList.Add(reference);
                            }
                        }
                        else
                        {
                            if (!linksToAddDictionary.TryGetValue(objectId, out var referenceList))
                            {
                                referenceList = new List<AnyReferenceLink>(links.Count);
                                linksToAddDictionary.Add(objectId, referenceList);
                            }

                            referenceList.Add(reference);
                        }
                    }
                }
            }

            return (linksToAddDictionary, linksToRemoveDictionary);
        }
    }
}
