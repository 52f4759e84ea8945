/*
 * Sends a record deletion to the right remark cleanup based on the gateway's group. Dependency
 * records need nothing. For remarks, access is checked and then dependencies are removed. For any
 * other group, the remarks attached to its objects are removed.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	public static class DeleteRemarkWriter
	{
		public static void Delete(ReferenceGateway gateway, IReadOnlyList<int> referenceObjects, bool checkEditingRemarkAccess)
		{
			if (gateway.Group.Key.Guid == Remarks.RemarkReferenceGuids.DependencyReference)
				return;

			if (gateway.Group.Key.Guid == Remarks.RemarkReferenceGuids.RemarkReference)
			{
				if (checkEditingRemarkAccess)
				{
					foreach (int objectId in referenceObjects)
						Remarks.RemarkAccessRightsValidator.IsUpdateAccessAllowed(gateway, objectId);
				}

				DeleteRemarkDependencyWriter.Delete(gateway, referenceObjects);
			}
			else
			{
				// Remarks are force-deleted only when the owning group has no recycle bin.
				DeleteRemarksOfObjectsWriter.Delete(gateway, referenceObjects, forceDelete: !gateway.Group.SupportsRecycleBin);
			}
		}
	}
}
