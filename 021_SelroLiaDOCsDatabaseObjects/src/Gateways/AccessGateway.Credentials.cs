/*
 * Works out which objects a user may act on through access rights and credentials, and keeps
 * credentials in line with the access rights they point to. GetAllowedObjectsForUser and the
 * single-object GetAccess both go through the list overload of GetAccess; the single-object
 * GetAccess puts the shared AccessCache in front of it. DisableBrokenCredentials reads credential
 * rows through GetCredentialsInfo, which first checks the database layout with
 * IsCredentialReferencesExists, then compares each row with the owner's current rights. Two static
 * fields keep the CredentialTargets group and the positive layout check across calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.AccessRights;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class AccessGateway : Gateway
	{
		/// <summary>
		/// Objects with no access answer, with any group the command disables, or with no group the
		/// command enables get no entry at all, so the list holds only allowed objects and is not
		/// one row per id. Duplicate ids in objectIds give duplicate entries.
		/// </summary>
		public List<AllowedObjectInfo> GetAllowedObjectsForUser(AccessCommandId command, int referenceId, IEnumerable<int> objectIds, int userId, AccessTypeID accessType = AccessTypeID.Object)
		{
			// A referenceId or userId of 0 and a null objectIds throw before any query runs.
			ArgumentsValidator.ThrowIfDefaultValue(referenceId, nameof(referenceId));
			ArgumentsValidator.ThrowIfCollectionIsNull(objectIds, nameof(objectIds));
			ArgumentsValidator.ThrowIfDefaultValue(userId, nameof(userId));

			List<AccessInfoRequest> requests = objectIds.Select(objId => new AccessInfoRequest(referenceId, objId, accessType, false)).ToList();
			// Rights are asked for this one user only, not for the current session user.
			var getAccessResponse = GetAccess(requests, false, AccessRightsLoadOptions.None, new int[] { userId });
			List<int> enabledGroups = AccessCache.Instance.GetCommandEnabledGroups((int)command);
			List<int> disabledGroups = AccessCache.Instance.GetCommandDisabledGroups((int)command);
			List<AllowedObjectInfo> result = new List<AllowedObjectInfo>();
			foreach (var objectId in objectIds)
			{
				var info = getAccessResponse.FirstOrDefault(x => x.ReferenceId == referenceId && x.ObjectId == objectId);
				if (info != null)
				{
					var groupIds = info.AccessRights.Groups.Select(x => x.Key.Id).ToList();
					// A disabled group outweighs any enabled one: groups {3, 9} with disabled {9}
					// and enabled {3} still deny the object.
					if (!disabledGroups.Intersect(groupIds).Any())
					{
						// With groups {3, 5} and enabled {5, 7}, selectedGroups is {5}.
						var selectedGroups = enabledGroups.Intersect(groupIds);
						if (selectedGroups.Any())
						{
							// A right held directly (CredentialID 0) comes before one held through
							// a credential. The exception is only reached if no rights object
							// carries a selected group, although the group itself was found among
							// the rights.
							var target = info.AccessRights.Objects.FirstOrDefault(accessObject => selectedGroups.Contains(accessObject.GroupId) && accessObject.CredentialID == 0) ??
								info.AccessRights.Objects.FirstOrDefault(accessObject => selectedGroups.Contains(accessObject.GroupId)) ??
								throw new InvalidOperationException();
							result.Add(new AllowedObjectInfo(objectId, target.OnBehalfOf, target.CredentialID, true));
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Handles objects whose design context decides access and moves them out of objectIds. The
		/// caller's list is changed in place, so afterwards it holds only the objects that still
		/// need the normal check.
		/// </summary>
		private void ValidateAccessForDesignContextChanges(AccessCommandId command, ParameterGroup parameterGroup, List<int> objectIds, List<AllowedObjectInfo> result)
		{
			if (objectIds.IsNullOrEmpty())
			{
				return;
			}

			// Only hierarchical parameter groups with design contexts are handled; for any other
			// group both lists stay as they are.
			if (parameterGroup.SupportsDesignContexts && parameterGroup.HierarchyType != ParameterGroupHierarchyType.None)
			{
				ReferenceGateway referenceGateway = new ReferenceGateway(this, parameterGroup);
				ParameterGroup parameterGroupDesignContext = ParameterGroupCache.Get(SystemParameterGroups.DesignContexts);
				var contextIdsByObjectId = DesignContextsGateway.GetContextIds(referenceGateway, objectIds);
				// Read stays read; every other command is checked as edit on the design context.
				var newCommand = command == AccessCommandId.ObjectRead ? AccessCommandId.ObjectRead : AccessCommandId.ObjectEdit;
				foreach (var pair in contextIdsByObjectId)
				{
					var objectId = pair.Key;
					var contextId = pair.Value;
					if (contextId > 0)
					{
						if (IsCommandAllowed(
							newCommand,
							parameterGroupDesignContext.Key.Id,
							contextId,
							out var allowedObjectInfo))
						{
							result.Add(new AllowedObjectInfo(objectId, allowedObjectInfo.OnBehalfOf, allowedObjectInfo.CredentialId, true));
						}
						// The object is removed whether or not the context allowed it, so a denied
						// object ends up neither in result nor in objectIds.
						objectIds.Remove(objectId);
					}
				}
			}
		}

		/// <summary>
		/// Admin access needs no credential: on-behalf-of and credential id are both 0.
		/// </summary>
		internal static AllowedObjectInfo GetAllowedByAdminObject(int objectId)
		{
			return new AllowedObjectInfo(objectId, 0, 0, true);
		}

		internal static List<AllowedObjectInfo> GetAllowedByAdminObjects(IEnumerable<int> objectIds)
		{
			return objectIds.Select(id => new AllowedObjectInfo(id, 0, 0, true)).ToList();
		}

		/// <summary>
		/// Turns off credential targets whose stored access right no longer matches the owner's
		/// rights. Work runs under an administrator session, and the access cache is cleared only
		/// when at least one target was turned off.
		/// </summary>
		public static void DisableBrokenCredentials(DatabaseGateway database, IReadOnlyCollection<int> userIds = null)
		{
			using (var clientSession = ClientSessionData.CreateAdministratorSession(database))
			using (database.CreateSession())
			{
				var parameterGroupsGateway = new ParameterGroupsGateway(database, clientSession);
				var accessGateway = new AccessGateway(database, clientSession);
				var usersGateway = new UsersGateway(database, clientSession);

				// The CredentialTargets group is loaded once and kept in a static field for later
				// calls.
				if (_parameterGroupCredentialTargets == null)
				{
					_parameterGroupCredentialTargets = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.CredentialTargets, true);
				}

				if (_parameterGroupCredentialTargets == null)
				{
					return;
				}

				// A null or empty userIds passes an empty set to the query. Otherwise the ids are
				// widened with the users and groups the query finds for them, plus the given ids.
				HashSet<int> dependedUsersAndGroups = userIds.IsNullOrEmpty()
					? new HashSet<int>()
					: UsersGatewayQueryBuilder.BuildGetDependedUserCroups(database, userIds)
						.ExecuteList<int>()
						.Union(userIds)
						.ToHashSet();

				var credentials = GetCredentialsInfo(database, dependedUsersAndGroups, _parameterGroupCredentialTargets.Key.Id);

				foreach (var groupedByUser in credentials.GroupBy(x => x.CredentialOwnerId))
				{
					// Rights are checked against the owner's groups, so each owner needs one
					// access query for all of its credentials.
					var userGroups = usersGateway.GetUserGroups(groupedByUser.Key);

					var references = groupedByUser.Select(x => (x.ReferenceId, x.ObjectId)).Distinct().Select(x =>
						new AccessInfoRequest(x.ReferenceId, x.ObjectId, AccessTypeID.Object, false)).ToList();

					// Reference-level credentials (ObjectId 0) also get a Reference
					// request; the lookup below merges the objects from both answers for the same
					// pair.
					references.AddRange(groupedByUser.Where(x => x.ObjectId == 0).Select(x => (x.ReferenceId, x.ObjectId)).Distinct().Select(x =>
						new AccessInfoRequest(x.ReferenceId, x.ObjectId, AccessTypeID.Reference, false)));

					var getAccessResponse = accessGateway.GetAccess(requestedObjects: references,
						currentUser: false,
						options: AccessRightsLoadOptions.IncludeHiddenAccessRights,
						userOrGroupIds: userGroups);

					foreach (var credential in groupedByUser)
					{
						var objects = getAccessResponse.Where(x => x.ReferenceId == credential.ReferenceId && x.ObjectId == credential.ObjectId)
							.SelectMany(x => x.AccessRights.Objects)
							.ToList();

						// A credential is broken in three cases: the owner has no rights objects
						// for its reference and object, none of them has the stored primary key,
						// or the matching one is now in a different group.
						if (objects.Count == 0)
						{
							credential.HasError = true;
							continue;
						}

						var target = objects.FirstOrDefault(x => x.PrimaryKey == credential.AccessRightPK);

						if (target == null)
						{
							credential.HasError = true;
							continue;
						}

						if (credential.AccessGroupId != target.GroupId)
						{
							credential.HasError = true;
						}
					}
				}

				var brokenCredentials = credentials.Where(x => x.HasError);
				if (brokenCredentials.Any())
				{
					// Targets are turned off by setting enabled to false.
					CredentialAccessReferencesQueryBuilders.BuildSetCredentialTargetsEnabledByTargetIdQuery(database, brokenCredentials.Select(x => x.CredentialTargetId), false).ExecuteNonQuery();
					// The cache is cleared so rights loaded through the disabled credentials are
					// not served again.
					AccessCache.Instance.ClearAccessRights();
				}
			}
		}

		/// <summary>
		/// Reads one CredentialInfo per row, with columns in a fixed order: target id, owner, user,
		/// reference, table name, object, access group and access right key. HasError starts false
		/// for the later check.
		/// </summary>
		private static List<Gateways.AccessRights.CredentialAccessRightsManager.CredentialInfo> GetCredentialsInfo(DatabaseGateway database, HashSet<int> dependedUsers, int credentialTargetsReferenceId)
		{
			List<Gateways.AccessRights.CredentialAccessRightsManager.CredentialInfo> credentialInfoCollection = new List<Gateways.AccessRights.CredentialAccessRightsManager.CredentialInfo>();

			// When the CredentialTargets fields are missing, an empty list comes back and no query
			// is built.
			if (!IsCredentialReferencesExists(database))
			{
				return credentialInfoCollection;
			}

			using (var reader = CredentialAccessReferencesQueryBuilders.GetBaseCredentialInfoQuery(database, credentialTargetsReferenceId, dependedUsers).ExecuteReader())
			{
				while (reader.Read())
				{
					var credentialInfo = new Gateways.AccessRights.CredentialAccessRightsManager.CredentialInfo
					{
						CredentialTargetId = reader.GetInt32(0),
						CredentialOwnerId = reader.GetInt32(1),
						UserId = reader.GetInt32(2),
						ReferenceId = reader.GetInt32(3),
						ReferenceTableName = reader.GetString(4),
						ObjectId = reader.GetInt32(5),
						AccessGroupId = reader.GetInt32(6),
						AccessRightPK = reader.GetInt32(7),
						HasError = false
					};
					credentialInfoCollection.Add(credentialInfo);
				}
				return credentialInfoCollection;
			}
		}

		/// <summary>
		/// Checks that the CredentialTargets group has both the CredentialOwner and the
		/// AccessRightPK fields, ignoring case. Only a positive answer is kept in the static field,
		/// so a missing layout is checked again on every call.
		/// </summary>
		private static bool IsCredentialReferencesExists(DatabaseGateway database)
		{
			if (_isCredentialReferencesExists)
			{
				return true;
			}

			string credentialOwnerFieldName = Fields.CredentialTargets.CredentialOwner.EnumToString();
			string accessRightPKFieldName = Fields.CredentialTargets.AccessRightPK.EnumToString();

			var ident = new ParameterGroupsGateway(database, (ClientSessionData)null).GetParameterGroup(SystemParameterGroups.CredentialTargets, true, true, true, true);
			if (ident?.Parameters == null ||
				!ident.Parameters.Any(x => string.Equals(x.FieldName, credentialOwnerFieldName, StringComparison.OrdinalIgnoreCase)) ||
				!ident.Parameters.Any(x => string.Equals(x.FieldName, accessRightPKFieldName, StringComparison.OrdinalIgnoreCase)))
			{
				return false;
			}
			_isCredentialReferencesExists = true;
			return _isCredentialReferencesExists;
		}

		/// <summary>
		/// Copies every credential of the old object to the new object and names each copy after
		/// its owner group. Each owner read from the database must be the id of one of
		/// accessGroups, or the dictionary lookup throws. Duplicate group ids make ToDictionary
		/// throw.
		/// </summary>
		public static void CopyObjectContextCredentials(DatabaseGateway database, AccessGroup[] accessGroups, ReferenceDataObject newDataObject, ParameterGroup referenceGroup, int oldObjectId = -1)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(database, (ClientSessionData)null);

			var targetsIdent = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.CredentialTargets, true, true, true, true);
			var targetsLinkIdent = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.CredentialTargetsObjectsLink, true);

			// Any negative oldObjectId means the new object's OriginalId is used; 0 is taken as
			// given.
			if (oldObjectId < 0)
			{
				oldObjectId = newDataObject.OriginalId;
			}
			int parameterGroupId = referenceGroup.Key.Id;
			int referenceId = newDataObject.Key.Id;
			// A missing Name field or value gives an empty name.
			string newObjectName = newDataObject.Parameters.Find(x => x.ParameterId == referenceGroup.Parameters?.Find(Fields.Groups.Name)?.Key.Id)?.Value?.ToString() ?? string.Empty;
			// For group "Editors", caption "Projects" and name "Alpha" the owner name is "Editors
			// - Projects Alpha".
			var groupOwners = accessGroups.ToDictionary(x => x.Key.Id, x => x.Name + " - " + referenceGroup.Caption + " " + newObjectName);

			var selectQuery = CredentialAccessReferencesQueryBuilders.BuildGetCredentialsForCopyQuery(database, parameterGroupId, oldObjectId, referenceId);

			List<(int targetId, int targetObjectId, int credentialOwner)> credentials = new List<(int targetId, int targetObjectId, int credentialOwner)>();

			using (DatabaseSession session = new DatabaseSession(database))
			{
				// All rows are read into the list first and the reader is closed, so no other
				// command runs while it is open.
				using (var dbReader = selectQuery.ExecuteReader())
				{
					while (dbReader.Read())
					{
						int credentialTargetId = dbReader.GetInt32(0);
						int credentialTargetObjectId = dbReader.GetInt32(1);
						int credentialOwner = dbReader.GetInt32(2);
						credentials.Add((credentialTargetId, credentialTargetObjectId, credentialOwner));
					}
				}

				foreach (var credential in credentials)
				{
					int credentialTargetId = credential.targetId;
					int credentialTargetObjectId = credential.targetObjectId;
					int credentialOwner = credential.credentialOwner;
					string credentialOwnerName = groupOwners[credentialOwner];

					var getCredentialsForCopyQuery = CredentialAccessReferencesQueryBuilders.BuildCreateCredentialFromCredentialQuery(database, credentialTargetId, credentialTargetObjectId, credentialOwnerName);
					// ExecuteInt returns the id of the new credential, and that credential is then
					// linked to the new object.
					var addObjectIntoCredentialQuery = CredentialAccessReferencesQueryBuilders.BuildAddObjectIntoCredentialQuery(database, targetsLinkIdent, targetsIdent, getCredentialsForCopyQuery.ExecuteInt(), parameterGroupId, referenceId);

					addObjectIntoCredentialQuery.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Looks in one of six AccessCache slots and falls back to the list overload on a miss. The
		/// result is stored in that slot unless useAccessRightsCache is false. Each slot is keyed
		/// by session, currentUser, userOrGroupIds and options as well as the ids.
		/// </summary>
		public Data.AccessRights GetAccess(int referenceId, int objectId, int stageId, AccessTypeID accessTypeID, bool currentUser, bool getParentObjectId, AccessRightsLoadOptions options = AccessRightsLoadOptions.None, IEnumerable<int> userOrGroupIds = null, bool useAccessRightsCache = true)
		{
			Data.AccessRights result = null;

			// System rights are cached only for System with reference and object both 0 and
			// no stage.
			bool useCacheOfObject = accessTypeID == AccessTypeID.System && objectId == 0 && referenceId == objectId && !(stageId > 0);
			// This stage case ignores accessTypeID and needs stageId above 0.
			bool useCacheOfSystem = objectId == 0 && referenceId == objectId && stageId > 0;
			bool useCacheAllReferenceObjects = accessTypeID == AccessTypeID.All && objectId == 0 && referenceId != 0 && !(stageId > 0);
			bool useCacheByReferenceObject = accessTypeID == AccessTypeID.Reference && objectId == 0 && referenceId != 0 && !(stageId > 0);
			// For example, Object access with reference 12, object 0 and no stage picks the
			// reference-objects slot.
			bool useCacheByReferenceCommandObjects = accessTypeID == AccessTypeID.Object && objectId == 0 && referenceId != 0 && !(stageId > 0);
			// At most one of the six flags is used, since the else-if chain stops at the first
			// true one. A call with a stage and a non-zero reference matches no slot and always
			// queries.
			bool useCacheByReferenceCommandObject = accessTypeID == AccessTypeID.Object && objectId != 0 && referenceId != 0 && !(stageId > 0);
			// Without the cache the rights are neither looked up in it nor stored in it.
			if (!useAccessRightsCache)
			{
			}
			else if (useCacheOfObject)
			{
				var accessRightsOfObject = AccessCache.Instance.GetSystemAccessRights(Session, currentUser, userOrGroupIds, options);
				if (accessRightsOfObject != null)
				{
					return accessRightsOfObject;
				}
			}
			else if (useCacheOfSystem)
			{
				var accessRightsOfSystem = AccessCache.Instance.GetStageAccessRights(stageId, Session, currentUser, userOrGroupIds, options);
				if (accessRightsOfSystem != null)
				{
					return accessRightsOfSystem;
				}
			}
			else if (useCacheAllReferenceObjects)
			{
				var allReferenceAccessRights = AccessCache.Instance.GetAllReferenceAccessRights(referenceId, Session, currentUser, userOrGroupIds, options);
				if (allReferenceAccessRights != null)
				{
					return allReferenceAccessRights;
				}
			}
			else if (useCacheByReferenceObject)
			{
				var accessRightsOfObject = AccessCache.Instance.GetReferenceAccessRights(referenceId, Session, currentUser, userOrGroupIds, options);
				if (accessRightsOfObject != null)
				{
					return accessRightsOfObject;
				}
			}
			else if (useCacheByReferenceCommandObjects)
			{
				var accessRightsOfReference = AccessCache.Instance.GetReferenceObjectsAccessRights(referenceId, Session, currentUser, userOrGroupIds, options);
				if (accessRightsOfReference != null)
				{
					return accessRightsOfReference;
				}
			}
			else if (useCacheByReferenceCommandObject)
			{
				var objectRights = AccessCache.Instance.GetReferenceObjectAccessRights(referenceId, objectId, Session, currentUser, userOrGroupIds, options);
				if (objectRights != null)
				{
					return objectRights;
				}
			}

			List<AccessInfoRequest> requests = new List<AccessInfoRequest>();
			// A stage request is built from stageId alone; the match below still looks for
			// reference 0 and object 0.
			if (useCacheOfSystem)
			{
				requests.Add(new AccessInfoRequest(stageId, accessTypeID));
			}
			else
			{
				requests.Add(new AccessInfoRequest(referenceId, objectId, accessTypeID, getParentObjectId));
			}
			// No matching answer leaves result null, and that null is still passed to the cache
			// below.
			result = GetAccess(requests, currentUser, options, userOrGroupIds).FirstOrDefault(x => x.ReferenceId == referenceId && x.ObjectId == objectId)?.AccessRights;
			if (!useAccessRightsCache)
			{
			}
			else if (useCacheOfObject)
			{
				AccessCache.Instance.AddOrReplaceSystemAccessRights(Session, currentUser, userOrGroupIds, options, result);
			}
			else if (useCacheOfSystem)
			{
				AccessCache.Instance.AddOrReplaceStageAccessRights(stageId, Session, currentUser, userOrGroupIds, options, result);
			}
			else if (useCacheAllReferenceObjects)
			{
				AccessCache.Instance.AddOrReplaceAllReferenceAccessRights(referenceId, Session, currentUser, userOrGroupIds, options, result);
			}
			else if (useCacheByReferenceObject)
			{
				AccessCache.Instance.AddOrReplaceReferenceAccessRights(referenceId, Session, currentUser, userOrGroupIds, options, result);
			}
			else if (useCacheByReferenceCommandObjects)
			{
				AccessCache.Instance.AddOrReplaceReferenceObjectsAccessRights(referenceId, Session, currentUser, userOrGroupIds, options, result);
			}
			else if (useCacheByReferenceCommandObject)
			{
				AccessCache.Instance.AddOrReplaceReferenceObjectAccessRights(referenceId, objectId, Session, currentUser, userOrGroupIds, options, result);
			}
			return result;
		}
	}
}
