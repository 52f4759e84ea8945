using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers {
    internal static class PathItemsConverter {
        /// <summary>
        /// Collapses consecutive repeats of the same group id (sign ignored) into one entry. When a
        /// repeated group is a hierarchy reference or cross table and addHierarchyTableId is set,
        /// the repeat is replaced by the hierarchy or cross-table id so the step is kept. Lists
        /// shorter than two come back as the same instance, not a copy.
        /// </summary>
        internal static List<int> NormalizePathItems(
            ParameterGroupsGateway parameterGroups,
            List<int> pathItems,
            bool addHierarchyTableId) {
            ArgumentsValidator.ThrowIfParameterGroupsGatewayIsNull(parameterGroups, null);
            ArgumentsValidator.ThrowIfCollectionIsNull(pathItems, nameof (pathItems));
            if (pathItems.Count < 2)
                return pathItems;
            // Work on a copy so the caller's list is not changed; num1 tracks the last kept value.
            List<int> intList = new List<int>((IEnumerable<int>) pathItems);
            int num1 = Math.Abs(pathItems[0]);
            for (int index = 1; index < pathItems.Count; ++index) {
                int num2 = Math.Abs(pathItems[index]);
                if (num2 == num1) {
                    ParameterGroup parameterGroup1 = parameterGroups.GetParameterGroup(num2, false, true, true);
                    ParameterGroup parameterGroup2 = (ParameterGroup) null;
                    if (parameterGroup1 != null) {
                        if (parameterGroup1.HierarchyType == ParameterGroupHierarchyType.Complex)
                            parameterGroup2 = parameterGroups.GetHierarchyGroup(num2, false);
                        else if (parameterGroup1.GroupType == ParameterGroupType.Link)
                            parameterGroup2 = parameterGroup1;
                    }
                    if (parameterGroup2 != null && addHierarchyTableId)
                        intList[index] = parameterGroup2.Key.Id;
                }
                // Duplicates are marked with zero and removed afterwards, so indexes stay stable
                // during the loop. Example: 5, -5, 7 becomes 5, 0, 7, then 5, 7 when the repeat is
                // not replaced.
                if (Math.Abs(intList[index]) == num1)
                    intList[index] = 0;
                else
                    num1 = Math.Abs(intList[index]);
            }
            // Any zero id in the input is also dropped here.
            intList.RemoveAll((Predicate<int>) (item => item == 0));
            return intList;
        }
        /// <summary>
        /// Builds the normalized path and finds where a recursive step and the first link fall in
        /// it. Every branch finishes through ParseLastReferencePathItems.
        /// </summary>
        internal static PathItemsInfo ExtractPathItemsInfo(
            ParameterGroupsGateway groupsGateway,
            List<int> pathItems,
            bool addHierarchyTable) {
            if (groupsGateway == null)
                throw new ArgumentNullException(nameof (groupsGateway));
            if (pathItems == null)
                throw new ArgumentNullException(nameof (pathItems));
            PathItemsInfo pathItems1 = new PathItemsInfo() {
                PreparedPathItems = PathItemsConverter.NormalizePathItems(groupsGateway, pathItems, addHierarchyTable)
            };
            List<int> list = pathItems1.PreparedPathItems.Select<int, int>((Func<int, int>) (id => Math.Abs(id))).ToList<int>();
            PathItemsInfo pathItemsInfo = pathItems1;
            ParameterGroupCollection groupCollection = groupsGateway.GetParameterGroups(list, false, false, true, false);
            pathItemsInfo.PreparedParameterGroups = groupCollection;
            if (pathItems.Count < 2)
                return PathItemsConverter.ParseLastReferencePathItems(groupsGateway, pathItems1);
            int num1 = -1;
            // Scans the raw, not normalized, path for a pair of equal ids on a recursive reference
            // group; the pair is skipped as one step, so the last such pair wins. Find must return
            // a group for each id or this throws.
            for (int index = 0; index < pathItems.Count - 1; ++index) {
                int num2 = Math.Abs(pathItems[index]);
                if (num2 == Math.Abs(pathItems[index + 1]) && groupCollection.Find(num2).GroupType == ParameterGroupType.HierarchyTable) {
                    num1 = index;
                    ++index;
                }
            }
            pathItems1.RecursiveFilterPathIndex = num1;
            if (num1 == -1)
                return PathItemsConverter.ParseLastReferencePathItems(groupsGateway, pathItems1);
            // A recursive step that normalizes down to a single group cannot also hold a link.
            if (list.Count < 2)
                return PathItemsConverter.ParseLastReferencePathItems(groupsGateway, pathItems1);
            pathItems1.PreparedParameterGroups = groupsGateway.GetParameterGroups((IEnumerable<int>) list, false, false, true, false);
            // LinkPathIndex is the position of the first link group within the normalized list.
            pathItems1.LinkPathIndex = pathItems1.PreparedParameterGroups.FindIndex((Predicate<ParameterGroup>) (group => group.IsLink));
            if (pathItems1.LinkPathIndex < 0) {
                // With no link, a recursive step at position zero counts as WithoutLink, and one
                // further along as LinkedObject.
                pathItems1.RecursiveFilterLocation = num1 <= 0 ? RecursiveFilterLocation.WithoutLink : RecursiveFilterLocation.LinkedObject;
                return PathItemsConverter.ParseLastReferencePathItems(groupsGateway, pathItems1);
            }
            pathItems1.RecursiveFilterLocation = pathItems1.RecursiveFilterPathIndex < pathItems1.LinkPathIndex ? RecursiveFilterLocation.BeforeLink : RecursiveFilterLocation.AfterLink;
            return PathItemsConverter.ParseLastReferencePathItems(groupsGateway, pathItems1);
        }

        /// <summary>
        /// Narrows the last reference to the group that ends the path, or the group just before the
        /// link when the recursive step comes before it. A cross table expands to its master and
        /// itself; a hierarchy reference expands to itself and its hierarchy group.
        /// </summary>
        private static PathItemsInfo ParseLastReferencePathItems(
            ParameterGroupsGateway parameterGroups,
            PathItemsInfo pathItemsInfo) {
            List<int> idList = pathItemsInfo.PreparedPathItems;
            if (idList == null)
                return pathItemsInfo;
            pathItemsInfo.LastReferencePathItems = idList;
            pathItemsInfo.LastReferenceParameterGroups = parameterGroups.GetParameterGroups((IEnumerable<int>) pathItemsInfo.LastReferencePathItems, false, false, true, false);
            int num = idList.Count;
            if (num < 2)
                return pathItemsInfo;
            int linkPathIndex = pathItemsInfo.LinkPathIndex;
            if (pathItemsInfo.RecursiveFilterLocation == RecursiveFilterLocation.BeforeLink)
                num = linkPathIndex;
            if (pathItemsInfo.RecursiveFilterLocation == RecursiveFilterLocation.AfterLink)
                pathItemsInfo.AfterLinkPreparedPathItems = idList.GetRange(linkPathIndex + 1, idList.Count - linkPathIndex - 1);
            ParameterGroup parameterGroup1 = parameterGroups.GetParameterGroup(Math.Abs(idList[num - 1]), true);
            if (parameterGroup1.GroupType == ParameterGroupType.Link) {
                ParameterGroup masterGroup = parameterGroups.GetMasterGroup(parameterGroup1);
                pathItemsInfo.LastReferencePathItems = new List<int>(2) {
                    masterGroup.Key.Id,
                    parameterGroup1.Key.Id
                };
                pathItemsInfo.LastReferenceParameterGroups = parameterGroups.GetParameterGroups((IEnumerable<int>) pathItemsInfo.LastReferencePathItems, false, false, true, false);
            } else if (parameterGroup1.GroupType == ParameterGroupType.HierarchyTable) {
                if (parameterGroup1.HierarchyType == ParameterGroupHierarchyType.Complex) {
                    ParameterGroup parameterGroup2 = parameterGroups.GetHierarchyGroup(parameterGroup1.Key.Id, false);
                    pathItemsInfo.LastReferencePathItems = new List<int>(2) {
                        parameterGroup1.Key.Id,
                        parameterGroup2.Key.Id
                    };
                    pathItemsInfo.LastReferenceParameterGroups = parameterGroups.GetParameterGroups((IEnumerable<int>) pathItemsInfo.LastReferencePathItems, false, false, true, false);
                } else {
                    pathItemsInfo.LastReferencePathItems = new List<int>(1) {
                        parameterGroup1.Key.Id
                    };
                    pathItemsInfo.LastReferenceParameterGroups = parameterGroups.GetParameterGroups((IEnumerable<int>) pathItemsInfo.LastReferencePathItems, false, false, true, false);
                }
            }
            return pathItemsInfo;
        }
        /// <summary>
        /// Picks which side of the link the join uses. linkIndex must be at least one and must have
        /// a next item, because pathItems[linkIndex + 1] is read.
        /// </summary>
        public static LinkSystemFields FindOutLinkJoinOnField(ParameterGroupsGateway groupsGateway, List<int> pathItems, int linkIndex, bool forLinkedReference = false) {
            if (linkIndex <= 0)
                throw new ArgumentException(nameof (linkIndex));
            ArgumentsValidator.ThrowIfParameterGroupsGatewayIsNull(groupsGateway, null);
            ArgumentsValidator.ThrowIfCollectionIsNullOrOutOfRange(pathItems, linkIndex, nameof (pathItems));
            int parameterTypeId = pathItems[linkIndex];
            int id = Math.Abs(parameterTypeId);
            ParameterGroup group = groupsGateway.GetParameterGroup(id, false, false, true) ?? throw new InvalidOperationException();
            int masterGroupId = group.MasterGroupId;
            int slaveGroupId = group.SlaveGroupId;
            LinkSystemFields linkSystemFields;
            bool flag1 = true;
            // For a link to itself only the sign of the id shows direction; otherwise direction
            // comes from whether the next item is the master.
            bool flag2 = masterGroupId == slaveGroupId;
            bool flag3 = masterGroupId == Math.Abs(pathItems[linkIndex + 1]);
            if (parameterTypeId < 0 & flag2 || flag3 && !flag2)
                flag1 = false;
            if (flag1)
                linkSystemFields = forLinkedReference ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID;
            else
                linkSystemFields = forLinkedReference ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;
            // A swapped group flips the choice once more, after forLinkedReference has been
            // applied.
            if (group.Swapped)
                linkSystemFields = linkSystemFields != LinkSystemFields.MasterID ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;
            return linkSystemFields;
        }
    }
}
