/*
 * Loads stored access rights for a list of user, object and stage requests and folds them into a
 * compact result. ReadAccessRights converts the caller's load flags into the gateway's own flags.
 * It then queries AccessGateway once per request entry with the rights cache off and passes each
 * answer to TryMergeAccessRights. That method either appends the answer or merges its objects and
 * groups into an earlier entry that covers the same reference and object. Entries left with
 * neither objects nor groups are dropped before returning. SimpleAccessRights is the request item,
 * compared by value over all seven of its properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	internal static class AccessRightsReader
	{
		public static List<Data.AccessRights> ReadAccessRights(ClientSessionData sessionData, DatabaseGateway database, List<SimpleAccessRights> acl, AccessRightsManager.AccessRightsLoadOptions loadOptions = AccessRightsManager.AccessRightsLoadOptions.None)
		{
			ArgumentsValidator.ThrowIfSessionDataIsNull(sessionData, "sessionData");
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfCollectionIsNull(acl, "acl");
			var accessGateway = new AccessGateway(database, sessionData);
			var result = new List<Data.AccessRights>(acl.Count);
			// Holds the ids passed as the user-or-group filter. Slot 0 is rewritten with each
			// entry's UserId. Without UseAccessDirection a second slot holds 0, so UserId 15 gives
			// [15, 0]; with the flag it gives just [15].
			var userGroupsCut = new int[loadOptions.HasFlag(AccessRightsManager.AccessRightsLoadOptions.UseAccessDirection) ? 1 : 2];
			if (!loadOptions.HasFlag(AccessRightsManager.AccessRightsLoadOptions.UseAccessDirection))
				userGroupsCut[userGroupsCut.Length - 1] = 0;
			// Only these three flags are carried over into the gateway's option type; other flags
			// in loadOptions have no effect here.
			var accessRightsLoadOptions = (loadOptions.HasFlag(AccessRightsManager.AccessRightsLoadOptions.UseAccessDirection) ? AccessRightsLoadOptions.UseAccessDirection : AccessRightsLoadOptions.None) |
				(loadOptions.HasFlag(AccessRightsManager.AccessRightsLoadOptions.DeleteRestrictionDirection) ? AccessRightsLoadOptions.DeleteRestrictionDirection : AccessRightsLoadOptions.None) |
				(loadOptions.HasFlag(AccessRightsManager.AccessRightsLoadOptions.ConsiderUserGroupsObjectRestrictionState) ? AccessRightsLoadOptions.ConsiderUserGroupsObjectRestrictionState : AccessRightsLoadOptions.None);
			foreach (var simlpeAccess in acl)
			{
				userGroupsCut[0] = simlpeAccess.UserId;
				// The same userGroupsCut array is reused for every entry, so its slot 0 must be
				// set before this call.
				var accessRight = accessGateway.GetAccess(simlpeAccess.ReferenceId, simlpeAccess.ObjectId, simlpeAccess.StageId, (AccessTypeID)simlpeAccess.AccessTypeID, currentUser: false, getParentObjectId: false, options: accessRightsLoadOptions, userOrGroupIds: userGroupsCut, useAccessRightsCache: false);
				TryMergeAccessRights(result, accessRight, simlpeAccess);
			}
			// Drops entries that have no objects and no groups, including one added first while
			// the list was empty.
			return result.FindAll(x => x.Objects.Count > 0 || x.Groups.Count > 0);
		}

		private static void TryMergeAccessRights(List<Data.AccessRights> accessRights, Data.AccessRights access, SimpleAccessRights simlpeAccess)
		{
			// A null answer from GetAccess is skipped, so that request leaves no entry.
			if (access == null)
				return;
			if (accessRights.Count == 0)
			{
				accessRights.Add(access);
				return;
			}
			// Matching uses the request's ReferenceId and ObjectId, not ids read from access, so
			// the answer merges into whichever earlier entry already lists that object.
			var accessRight = accessRights.FirstOrDefault(acr =>
				acr.Objects.Exists(acrObj => acrObj.ReferenceID == simlpeAccess.ReferenceId && acrObj.ObjectID == simlpeAccess.ObjectId));
			if (accessRight != null)
			{
				// Only objects and groups whose keys are absent from the existing entry are
				// appended, so repeated requests for one object add no duplicate rows.
				var newObjectKeys = access.Objects.Select(acrObj => acrObj.PrimaryKey).Except(accessRight.Objects.Select(acrObj => acrObj.PrimaryKey));
				var newGroupKeys = access.Groups.Select(group => group.Key.Id).Except(accessRight.Groups.Select(group => group.Key.Id));
				accessRight.Objects.AddRange(access.Objects.Where(obj => newObjectKeys.Contains(obj.PrimaryKey)));
				accessRight.Groups.AddRange(access.Groups.Where(group => newGroupKeys.Contains(group.Key.Id)));
			}
			else
				accessRights.Add(access);
		}

		public class SimpleAccessRights
		{
			public SimpleAccessRights()
			{
			}

			public SimpleAccessRights(int referenceId, int objectId, AccessTypeID accessTypeId, bool enableCalculateParentAccessObjectId = false)
			{
				ReferenceId = referenceId;
				ObjectId = objectId;
				AccessTypeID = (int)accessTypeId;
				EnableCalculateParentAccessObjectId = enableCalculateParentAccessObjectId;
			}

			/// <summary>
			/// Builds a stage-only request: ReferenceId, ObjectId and UserId stay 0.
			/// </summary>
			public SimpleAccessRights(int stageId, AccessTypeID accessTypeId)
			{
				StageId = stageId;
				AccessTypeID = (int)accessTypeId;
			}

			public int ReferenceId { get; set; }
			public int UserId { get; set; }
			public int AccessTypeID { get; set; }
			public int AccessDirection { get; set; }
			public int ObjectId { get; set; }
			public int StageId { get; set; }
			internal bool EnableCalculateParentAccessObjectId { get; }

			public override int GetHashCode()
			{
				// Mixes every field that Equals compares, each shifted to its own bit offset
				// before XOR, so equal instances always give the same hash.
				return UserId.GetHashCode() << 26 ^
						ReferenceId.GetHashCode() << 20 ^
						ObjectId.GetHashCode() << 14 ^
						StageId.GetHashCode() << 8 ^
						AccessDirection.GetHashCode() << 4 ^
						AccessTypeID.GetHashCode() << 2 ^
						EnableCalculateParentAccessObjectId.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				return obj is SimpleAccessRights srl && srl.UserId == UserId && srl.ReferenceId == ReferenceId && srl.ObjectId == ObjectId && srl.StageId == StageId && srl.AccessDirection == AccessDirection && srl.AccessTypeID == AccessTypeID && srl.EnableCalculateParentAccessObjectId == EnableCalculateParentAccessObjectId;
			}

			public override string ToString()
			{
				return $"[{EnableCalculateParentAccessObjectId.AsCheckable()}] [{UserId}] {ReferenceId}.{ObjectId} ({StageId}) / {AccessTypeID}.{AccessDirection}";
			}
		}
	}
}
