/*
 * Turns a path of parameter group ids into a PathItemsInfo; ids are compared by absolute value,
 * and a repeated id marks a second step through the same group. NormalizePathItems collapses
 * repeats first. ExtractPathItemsInfo then loads the groups, looks for a repeated hierarchy-table
 * step and a link, and records where that recursion sits relative to the link. Each of its returns
 * passes the result through ParseLastReferencePathItems, which narrows the path to its final
 * reference. FindOutLinkJoinOnField separately picks which system field of a link a join should
 * use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers {
    internal static class PathItemsConverter {
        /// <summary>
        /// Drops each item whose absolute id equals the last kept id. When addHierarchyTableId is
        /// set, a repeated complex hierarchy group is replaced by its hierarchy group's id, and a
        /// repeated link group by its own key id. Example: [5, -5, 7] with 5 a complex hierarchy
        /// whose hierarchy group is 9 gives [5, 9, 7] with the flag and [5, 7] without it.
        /// </summary>
        internal static List<int> NormalizePathItems(
            ParameterGroupsGateway parameterGroups,
            List<int> pathItems,
            bool addHierarchyTableId) {
            ArgumentsValidator.ThrowIfParameterGroupsGatewayIsNull(parameterGroups, null);
            ArgumentsValidator.ThrowIfCollectionIsNull(pathItems, nameof (pathItems));
            // With zero or one item there is nothing to collapse, so the caller's own list comes
            // back rather than a copy.
            if (pathItems.Count < 2)
                return pathItems;
            // Work on a copy so the caller's list is not changed; lastKeptId tracks the last kept value.
            List<int> normalizedItems = new List<int>(pathItems);
            int lastKeptId = Math.Abs(pathItems[0]);
            for (int index = 1; index < pathItems.Count; ++index) {
                int groupId = Math.Abs(pathItems[index]);
                if (groupId == lastKeptId) {
                    // The group is looked up only for a repeat; non-repeated items never reach the
                    // gateway here.
                    ParameterGroup pathGroup = parameterGroups.GetParameterGroup(groupId, false, true, true);
                    ParameterGroup replacementGroup = null;
                    if (pathGroup != null) {
                        if (pathGroup.HierarchyType == ParameterGroupHierarchyType.Complex)
                            replacementGroup = parameterGroups.GetHierarchyGroup(groupId, false);
                        else if (pathGroup.GroupType == ParameterGroupType.Link)
                            replacementGroup = pathGroup;
                    }
                    // The replacement id is written positive, so the original sign is lost;
                    // without the flag the repeat is left as is and zeroed just below.
                    if (replacementGroup != null && addHierarchyTableId)
                        normalizedItems[index] = replacementGroup.Key.Id;
                }
                // Zero is the removal marker. Because the check runs after replacement, a
                // replacement equal to the last kept id is still dropped, and a kept replacement
                // becomes the new comparison point.
                if (Math.Abs(normalizedItems[index]) == lastKeptId)
                    normalizedItems[index] = 0;
                else
                    lastKeptId = Math.Abs(normalizedItems[index]);
            }
            // This also removes any zero that was already present in the input.
            normalizedItems.RemoveAll(item => item == 0);
            return normalizedItems;
        }
        internal static PathItemsInfo ExtractPathItemsInfo(
            ParameterGroupsGateway groupsGateway,
            List<int> pathItems,
            bool addHierarchyTable) {
            if (groupsGateway == null)
                throw new ArgumentNullException(nameof (groupsGateway));
            if (pathItems == null)
                throw new ArgumentNullException(nameof (pathItems));
            PathItemsInfo pathItemsInfo = new PathItemsInfo() {
                PreparedPathItems = PathItemsConverter.NormalizePathItems(groupsGateway, pathItems, addHierarchyTable)
            };
            // Signs are stripped before loading the groups for the normalized path.
            List<int> absoluteIds = pathItemsInfo.PreparedPathItems.Select<int, int>(id => Math.Abs(id)).ToList<int>();
            ParameterGroupCollection groupCollection = groupsGateway.GetParameterGroups(absoluteIds, false, false, true, false);
            pathItemsInfo.PreparedParameterGroups = groupCollection;
            // The count checked here is the original path's, not the normalized one's.
            if (pathItems.Count < 2)
                return PathItemsConverter.ParseLastReferencePathItems(groupsGateway, pathItemsInfo);
            int recursivePathIndex = -1;
            // Scans the original path for an id repeated at the next position whose group is a
            // hierarchy table. The index then skips past the pair, and if several pairs exist the
            // last one wins; -1 means none was found.
            for (int index = 0; index < pathItems.Count - 1; ++index) {
                int groupId = Math.Abs(pathItems[index]);
                if (groupId == Math.Abs(pathItems[index + 1]) && groupCollection.Find(groupId).GroupType == ParameterGroupType.HierarchyTable) {
                    recursivePathIndex = index;
                    ++index;
                }
            }
            pathItemsInfo.RecursiveFilterPathIndex = recursivePathIndex;
            if (recursivePathIndex == -1)
                return PathItemsConverter.ParseLastReferencePathItems(groupsGateway, pathItemsInfo);
            if (absoluteIds.Count < 2)
                return PathItemsConverter.ParseLastReferencePathItems(groupsGateway, pathItemsInfo);
            pathItemsInfo.PreparedParameterGroups = groupsGateway.GetParameterGroups(absoluteIds, false, false, true, false);
            // LinkPathIndex is a position in the normalized group list, while
            // RecursiveFilterPathIndex is a position in the original path.
            pathItemsInfo.LinkPathIndex = pathItemsInfo.PreparedParameterGroups.FindIndex(group => group.IsLink);
            if (pathItemsInfo.LinkPathIndex < 0) {
                // With no link, a recursion at the very start is WithoutLink and any later one is
                // LinkedObject.
                pathItemsInfo.RecursiveFilterLocation = recursivePathIndex <= 0 ? RecursiveFilterLocation.WithoutLink : RecursiveFilterLocation.LinkedObject;
                return PathItemsConverter.ParseLastReferencePathItems(groupsGateway, pathItemsInfo);
            }
            // With a link, the recursion is BeforeLink when its index is lower than the link's,
            // otherwise AfterLink.
            pathItemsInfo.RecursiveFilterLocation = pathItemsInfo.RecursiveFilterPathIndex < pathItemsInfo.LinkPathIndex ? RecursiveFilterLocation.BeforeLink : RecursiveFilterLocation.AfterLink;
            return PathItemsConverter.ParseLastReferencePathItems(groupsGateway, pathItemsInfo);
        }

        /// <summary>
        /// Starts with the whole normalized path as the last reference, then replaces it when the
        /// group ending that reference is a link or a hierarchy table. The last group's groups
        /// collection is reloaded whenever the list changes.
        /// </summary>
        private static PathItemsInfo ParseLastReferencePathItems(
            ParameterGroupsGateway parameterGroups,
            PathItemsInfo pathItemsInfo) {
            List<int> idList = pathItemsInfo.PreparedPathItems;
            if (idList == null)
                return pathItemsInfo;
            pathItemsInfo.LastReferencePathItems = idList;
            pathItemsInfo.LastReferenceParameterGroups = parameterGroups.GetParameterGroups(pathItemsInfo.LastReferencePathItems, false, false, true, false);
            int lastReferenceEnd = idList.Count;
            if (lastReferenceEnd < 2)
                return pathItemsInfo;
            int linkPathIndex = pathItemsInfo.LinkPathIndex;
            // For BeforeLink the reference ends just before the link. The recursion index is at
            // least 0 and below the link index, so the link index is at least 1 and the end stays
            // at least 1.
            if (pathItemsInfo.RecursiveFilterLocation == RecursiveFilterLocation.BeforeLink)
                lastReferenceEnd = linkPathIndex;
            // For AfterLink the items after the link are kept separately, while the last reference
            // still ends at the path's end.
            if (pathItemsInfo.RecursiveFilterLocation == RecursiveFilterLocation.AfterLink)
                pathItemsInfo.AfterLinkPreparedPathItems = idList.GetRange(linkPathIndex + 1, idList.Count - linkPathIndex - 1);
            ParameterGroup lastGroup = parameterGroups.GetParameterGroup(Math.Abs(idList[lastReferenceEnd - 1]), true);
            // A final link becomes the pair [master id, link id].
            if (lastGroup.GroupType == ParameterGroupType.Link) {
                ParameterGroup masterGroup = parameterGroups.GetMasterGroup(lastGroup);
                pathItemsInfo.LastReferencePathItems = new List<int>(2) {
                    masterGroup.Key.Id,
                    lastGroup.Key.Id
                };
                pathItemsInfo.LastReferenceParameterGroups = parameterGroups.GetParameterGroups(pathItemsInfo.LastReferencePathItems, false, false, true, false);
            } else if (lastGroup.GroupType == ParameterGroupType.HierarchyTable) {
                if (lastGroup.HierarchyType == ParameterGroupHierarchyType.Complex) {
                    ParameterGroup hierarchyGroup = parameterGroups.GetHierarchyGroup(lastGroup.Key.Id, false);
                    pathItemsInfo.LastReferencePathItems = new List<int>(2) {
                        lastGroup.Key.Id,
                        hierarchyGroup.Key.Id
                    };
                    pathItemsInfo.LastReferenceParameterGroups = parameterGroups.GetParameterGroups(pathItemsInfo.LastReferencePathItems, false, false, true, false);
                } else {
                    pathItemsInfo.LastReferencePathItems = new List<int>(1) {
                        lastGroup.Key.Id
                    };
                    pathItemsInfo.LastReferenceParameterGroups = parameterGroups.GetParameterGroups(pathItemsInfo.LastReferencePathItems, false, false, true, false);
                }
            }
            return pathItemsInfo;
        }
        /// <summary>
        /// Picks MasterID or SlaveID for the link at linkIndex from the link's direction in the
        /// path, whether the result is for the linked side, and the group's Swapped flag. Example:
        /// link 12 with master 3 and slave 4, path [4, 12, 3]: the next item is the master, so it
        /// runs backward and gives SlaveID, or MasterID when forLinkedReference is set.
        /// </summary>
        public static LinkSystemFields FindOutLinkJoinOnField(ParameterGroupsGateway groupsGateway, List<int> pathItems, int linkIndex, bool forLinkedReference = false) {
            if (linkIndex <= 0)
                throw new ArgumentException(nameof (linkIndex));
            ArgumentsValidator.ThrowIfParameterGroupsGatewayIsNull(groupsGateway, null);
            ArgumentsValidator.ThrowIfCollectionIsNullOrOutOfRange(pathItems, linkIndex, nameof (pathItems));
            int signedLinkId = pathItems[linkIndex];
            int id = Math.Abs(signedLinkId);
            ParameterGroup group = groupsGateway.GetParameterGroup(id, false, false, true) ?? throw new InvalidOperationException();
            int masterGroupId = group.MasterGroupId;
            int slaveGroupId = group.SlaveGroupId;
            LinkSystemFields linkSystemFields;
            bool isForward = true;
            bool isLinkToItself = masterGroupId == slaveGroupId;
            // Reads the item after the link, so the path must continue past linkIndex.
            bool nextIsMaster = masterGroupId == Math.Abs(pathItems[linkIndex + 1]);
            // & binds tighter than ||. A self-link runs backward only when its id is negative; any
            // other link runs backward when the next item is its master.
            if (signedLinkId < 0 & isLinkToItself || nextIsMaster && !isLinkToItself)
                isForward = false;
            if (isForward)
                linkSystemFields = forLinkedReference ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID;
            else
                linkSystemFields = forLinkedReference ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;
            // Swapped flips the chosen field.
            if (group.Swapped)
                linkSystemFields = linkSystemFields != LinkSystemFields.MasterID ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;
            return linkSystemFields;
        }
    }
}
