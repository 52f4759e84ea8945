/*
 * Purges the recycle-bin entries of remarks and dependency records linked to deleted objects of an
 * ordinary group. It does nothing when the group is the remark or dependency group itself, or when
 * any of the three remark-related groups is missing. The deleted links are read in one pass. Their
 * dependency ids are then purged from the dependency group, followed by their remark ids from the
 * remark group.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	internal static class DeleteRemarksOfObjectsFromRecycleBin
	{
		public static void Delete(DesktopGateway desktopGateway, ParameterGroupsGateway parameterGroupsGateway,
			ParameterGroup parameterGroup, IReadOnlyList<int> referenceObjects)
		{
			ArgumentsValidator.ThrowIfParameterGroupsGatewayIsNull(parameterGroupsGateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfCollectionIsNull(referenceObjects, nameof(referenceObjects));

			// Remark and dependency groups are the targets of this cleanup, not owners of remarks,
			// so they are skipped.
			if (parameterGroup.Key.Guid == Remarks.RemarkReferenceGuids.RemarkReference ||
				parameterGroup.Key.Guid == Remarks.RemarkReferenceGuids.DependencyReference)
			{
				return;
			}

			var dependencyParameterGroup = parameterGroupsGateway
				.GetParameterGroup(Remarks.RemarkReferenceGuids.DependencyReference,
					true, true, true, true);
			if (dependencyParameterGroup == null)
				return;

			var linkToRemarkParameterGroup = parameterGroupsGateway
				.GetParameterGroup(Remarks.RemarkReferenceGuids.LinkToRemark, true);
			if (linkToRemarkParameterGroup == null)
				return;

			var remarkParameterGroup = parameterGroupsGateway
				.GetParameterGroup(Remarks.RemarkReferenceGuids.RemarkReference, true);
			if (remarkParameterGroup == null)
				return;

			// The reader pairs each deleted object's remark id with its dependency id, and both
			// purges below are built from that single list.
			var linkToRemarkList = Remarks.RemarksOfObjectReader
				.GetDeletedObjectLinksToRemarks(parameterGroup, parameterGroupsGateway.Database, dependencyParameterGroup,
					linkToRemarkParameterGroup, referenceObjects);
			if (linkToRemarkList.Count == 0)
				return;

			// A hash set removes duplicates when several links share a dependency object.
			var objectIdsOfParameterGroup = linkToRemarkList
				.Select(l => l.DependencyObjectId)
				.ToHashSet();
			EmptyRecycleBin(desktopGateway, dependencyParameterGroup.Key.Id, objectIdsOfParameterGroup);

			var objectIdsOfRemarkParameterGroup = linkToRemarkList
				.Select(l => l.RemarkObjectId)
				.ToHashSet();
			// Remarks are purged after their dependency records.
			EmptyRecycleBin(desktopGateway, remarkParameterGroup.Key.Id, objectIdsOfRemarkParameterGroup);
		}

		private static void EmptyRecycleBin(DesktopGateway desktopGateway, int groupId,
			HashSet<int> objectIds)
		{
			// The packet maps one group id to its object ids, so each call purges exactly one
			// group.
			var packetOperationInfo = new PacketOperationInfo();
			packetOperationInfo.Objects.Add(groupId, objectIds);
			desktopGateway.EmptyRecycleBin(packetOperationInfo);
		}
	}
}
