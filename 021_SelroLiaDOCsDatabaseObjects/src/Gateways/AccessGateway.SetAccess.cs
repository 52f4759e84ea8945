/*
 * Writes a new set of access rights for one object, or for a list of objects of one reference,
 * together with optional access groups, inside one database session. Each public entry point first
 * checks the reference's parameter group and the caller's right to change access. It then saves
 * the groups, so that new group ids can be resolved, and collects the inserts, updates and deletes
 * of access rights rows into one batch. A cleanup of unused temporary groups goes last in that
 * batch, which runs once. After the batch, the users of the edited existing rows go to
 * DisableBrokenCredentials, the access caches are cleared and refreshed, and a log event is
 * written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Logging;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class AccessGateway : Gateway
	{
		/// <summary>
		/// Single-object entry point. It returns the keys of the saved groups in input order, or an
		/// empty list when an objects-instances reference is skipped in import mode. The force flag
		/// bypasses both the instances check and the change-access check.
		/// </summary>
		public List<GuidKey> SetAccess(
			Int32                referenceId,
			Int32                objectId,
			Int32                stageId,
			IReadOnlyList<AccessObject> accessObjects,
			AccessGroup[]        accessGroups,
			Boolean              force      = false,
			Boolean              importMode = false)
		{
			var savedGroupGuids = new List<GuidKey>();

			var parameterGroup = new ParameterGroupsGateway(this).GetParameterGroup(referenceId, false, false, true);

			// References whose parameter group has IsObjectsInstancesImpl set can only have access
			// changed with force. A null group falls through to the normal path.
			if (parameterGroup?.IsObjectsInstancesImpl == true && force == false)
			{
				if (importMode == false)
					throw Fault.Build(FaultType.ChangeAccessDeniedError);

				return savedGroupGuids;
			}

			var cacheDeleted = false;

			using (new DatabaseSession(Database))
			{
				// Snapshot of the rows about to be edited, read before the batch changes them, so
				// that the log write at the end receives the old state.
				var existingAccessRights = GetAccessRights(Database, accessObjects.Where(x => x.PrimaryKey > 0).Select(x => x.PrimaryKey));

				// Read before the batch, because it looks up the users of existing rows that the
				// batch may change or delete. Import mode skips both this read and
				// DisableBrokenCredentials.
				var accessRightsUserIds = importMode ? null : GetAccessRightsUserIds(accessObjects);

				var allowedObjectInfo = GetChangeAccessAllowedObjectInfo(referenceId, objectId);

				// A null info counts as denied. OnAccessDenied always throws, so nothing below
				// runs for a denied caller.
				if (force == false && allowedObjectInfo?.IsAllowed != true)
					OnAccessDenied(referenceId, objectId);

				// When the map has no entry for the object, the object alone is used for the
				// rights table update and the cache refresh.
				var dependedObjectsInfo = GetAccessDependedObjectsMap(this, parameterGroup, [objectId]);

				if (dependedObjectsInfo.TryGetValue(objectId, out var accessDependedObjects) == false)
					accessDependedObjects = [objectId];

				var batch = new Batch(Database);

				// Groups are saved here, outside the batch, before any access object query is
				// built. Access objects with GroupId 0 look up their group id by Guid in
				// savedGroupGuids, so this order is required.
				SaveAccessGroups(objectId, accessGroups, savedGroupGuids, ref cacheDeleted);

				BuildQueriesSaveAccessObjects(referenceId, objectId, stageId, accessObjects, savedGroupGuids, batch);

				BuildQueriesUpdateAccessRightsTable(referenceId, objectId, accessDependedObjects, batch);

				// The cleanup query is queued after the row queries, so it runs after them.
				batch.AddQuery(AccessGatewayQueries.BuildGetDeleteUnusedTemporaryGroupsQuery(Database));

				// All queued inserts, updates and deletes run in this single call.
				batch.Execute("SetAccess");

				if (importMode == false)
					DisableBrokenCredentials(Database, accessRightsUserIds);

				// The whole access rights cache is cleared before the targeted refreshes below.
				AccessCache.Instance.ClearAccessRights();

				RefreshStagesAccessRightsCache(stageId);

				if (importMode == false)
					RefreshReferencesAccessRightsCache(referenceId, accessDependedObjects, cacheDeleted);

				// Links are taken from the access objects and from the groups' Links, with zero or
				// negative ids dropped. Distinct keeps each link to one refresh: access object
				// links [3, 0, 3] and group links [3, 8] refresh 3 and 8.
				IEnumerable<Int32> linkIds = accessObjects.Select(x => x.LinkId).Where(x => x > 0);

				if (accessGroups.IsNullOrEmpty() == false)
					linkIds = linkIds.Concat(accessGroups.SelectMany(x => x.Links ?? []).Where(x => x > 0));

				linkIds.Distinct().ForEach(linkId =>
				{
					AccessRightsCacheGateway.RefreshLink(Database, AccessCommandId.Any, linkId, [], false);
				});

				// existingAccessRights carries the pre-batch state of the edited rows to the log.
				WriteSetAccessEventToLog(referenceId, objectId, stageId, accessObjects, existingAccessRights);
			}

			return savedGroupGuids;
		}

		/// <summary>
		/// Multi-object entry point. It follows the single-object flow, applying each access object
		/// to every id in objectIds. A null or empty list returns an empty list before anything is
		/// read.
		/// </summary>
		public List<GuidKey> SetAccess(
			Int32                referenceId,
			IReadOnlyList<Int32> objectIds,
			Int32                stageId,
			IReadOnlyList<AccessObject> accessObjects,
			AccessGroup[]        accessGroups,
			Boolean              force      = false,
			Boolean              importMode = false)
		{
			if (objectIds.IsNullOrEmptyReadOnlyCollection())
				return [];

			var parameterGroup = new ParameterGroupsGateway(this).GetParameterGroup(referenceId, false, false, true);

			var savedGroupGuids = new List<GuidKey>();

			if (parameterGroup?.IsObjectsInstancesImpl == true && force == false)
			{
				if (importMode == false)
					throw Fault.Build(FaultType.ChangeAccessDeniedError);

				return savedGroupGuids;
			}

			// Every id must be positive. One bad id aborts the whole call before the session
			// opens, though only after the instances check above.
			foreach (var objId in objectIds)
			{
				if (objId <= 0)
					throw new InvalidOperationException("objectIds");
			}

			using (new DatabaseSession(Database))
			{
				var accessRightsUserIds = importMode ? null : GetAccessRightsUserIds(accessObjects);

				// Denied ids are collected so that each is logged and a single fault is thrown. A
				// null info entry is recorded as id 0.
				var allowedObjectsInfo = GetChangeAccessAllowedObjectInfo(referenceId, objectIds);

				if (!force)
				{
                    var deniedObjectIds = new List<Int32>();

					foreach (var allowedObjectInfo in allowedObjectsInfo)
					{
						if (allowedObjectInfo?.IsAllowed != true)
							deniedObjectIds.Add(allowedObjectInfo?.ObjectId ?? 0);
					}

					if (deniedObjectIds.Count > 0)
						OnAccessDenied(referenceId, deniedObjectIds);
				}

				var batch = new Batch(Database);

				// This overload saves groups without tracking temporary object groups.
				SaveAccessGroups(accessGroups, savedGroupGuids);

				BuildQueriesSaveAccessObjects(referenceId, objectIds, stageId, accessObjects, savedGroupGuids, batch);

				// The object ids are used as given; no dependent-object map is built here.
				BuildQueriesUpdateAccessRightsTable(referenceId, objectIds, batch);

				batch.AddQuery(AccessGatewayQueries.BuildGetDeleteUnusedTemporaryGroupsQuery(Database));

				batch.Execute("SetAccess");

				if (importMode == false)
					DisableBrokenCredentials(Database, accessRightsUserIds);

				AccessCache.Instance.ClearAccessRights();

				RefreshStagesAccessRightsCache(stageId);

				RefreshReferencesAccessRightsCache(referenceId, objectIds);

				WriteSetAccessEventToLog(referenceId, objectIds, stageId, accessObjects);
			}

			return savedGroupGuids;
		}

		/// <summary>
		/// Returns the user ids of the existing rows named by the access objects' positive primary
		/// keys. When there are none, the empty key set itself is returned and no query runs.
		/// </summary>
		private IReadOnlyCollection<Int32> GetAccessRightsUserIds(IReadOnlyList<AccessObject> accessObjects)
		{
			var accessRightsIds = GetPrimaryKeys(accessObjects);

			if (accessRightsIds.Count == 0)
				return accessRightsIds;

			var userIds = AccessGatewayQueries.BuildGetAccessRightsUserIdsQuery(Database, accessRightsIds).Get<List<Int32>>(false);

			return userIds;
		}

		/// <summary>
		/// Collects distinct positive keys: [5, 0, 5, -1, 7] gives {5, 7}. New rows, with a key of
		/// 0 or less, are left out.
		/// </summary>
		private static IReadOnlyCollection<Int32> GetPrimaryKeys(IReadOnlyList<AccessObject> accessObjects)
		{
			if (accessObjects.Count == 0)
				return [];

			var accessRightsIds = new HashSet<Int32>(accessObjects.Count);

			foreach (var accessObject in accessObjects)
			{
				if (accessObject.PrimaryKey > 0)
					accessRightsIds.Add(accessObject.PrimaryKey);
			}

			return accessRightsIds;
		}

		private void OnAccessDenied(Int32 referenceId, Int32 objectId)
		{
			OnAccessDenied(referenceId, [objectId]);
		}

		/// <summary>
		/// Writes one denial record per object id under the reference's group Guid, then always
		/// throws AccessDenied. With an empty list nothing is logged and the null group check is
		/// skipped.
		/// </summary>
		private void OnAccessDenied(Int32 referenceId, List<Int32> objectIds)
		{
			var pg = new ParameterGroupsGateway(Database, Session);
			var pgr = pg.GetParameterGroup(referenceId, false, false, true);

			// The pgr! dereference below relies on this check. A missing group with ids to log is
			// reported as a bad reference id.
			if (objectIds.IsNullOrEmpty() == false && pgr == null)
				throw new ArgumentException("referenceId");

			var logWriter = new WriterAccessesLogRecord();

			foreach (var objectId in objectIds)
			{
				logWriter.WriteLogRecord(new AccessesLogRecord(AccessesLog.AccessesLogEventType.ChangeReferenceObjectAccessDenied, Session.UserId, Session.HostId, pgr!.Key.Guid, objectId));
			}

			throw Fault.Build(FaultType.AccessDenied);
		}

		private void SaveAccessGroups(AccessGroup[] accessGroups, List<GuidKey> savedGroupGuids)
		{
			if (accessGroups == null)
				return;

			foreach (var accessGroup in accessGroups)
			{
				savedGroupGuids.Add(SaveGroup(accessGroup, true));
			}
		}

		/// <summary>
		/// Also sets cacheDeleted when a temporary group of object type is saved for object id 0.
		/// The flag is later passed to RefreshReferencesAccessRightsCache.
		/// </summary>
		private void SaveAccessGroups(Int32 objectId, AccessGroup[] accessGroups, List<GuidKey> savedGroupGuids, ref Boolean cacheDeleted)
		{
			if (accessGroups == null)
				return;

			foreach (var accessGroup in accessGroups)
			{
				savedGroupGuids.Add(SaveGroup(accessGroup, true));
				
				if (accessGroup.Temporary && accessGroup.TypeId == (Int32)AccessTypeID.Object && objectId == 0)
					cacheDeleted = true;
			}
		}

		/// <summary>
		/// Each access object becomes a delete or a save query, depending on its Delete flag.
		/// Queries enter the batch in list order.
		/// </summary>
		private void BuildQueriesSaveAccessObjects(Int32 referenceId, Int32 objectId, Int32 stageId, IReadOnlyList<AccessObject> accessObjects, List<GuidKey> savedGroupGuids, Batch batch)
		{
			foreach (var accessObject in accessObjects)
			{
				if (accessObject.Delete)
					AddDeleteAccessObjectQuery(referenceId, objectId, stageId, accessObject, batch);
				else
					AddSaveAccessObjectQuery(referenceId, objectId, stageId, accessObject, savedGroupGuids, batch);
			}
		}

		private void BuildQueriesSaveAccessObjects(Int32 referenceId, IReadOnlyList<Int32> objectIds, Int32 stageId, IReadOnlyList<AccessObject> accessObjects, List<GuidKey> savedGroupGuids, Batch batch)
		{
			foreach (var accessObject in accessObjects)
			{
				if (accessObject.Delete)
					AddDeleteAccessObjectQuery(referenceId, objectIds, stageId, accessObject, batch);
				else
					AddSaveAccessObjectQuery(referenceId, objectIds, stageId, accessObject, savedGroupGuids, batch);
			}
		}

		private void AddDeleteAccessObjectQuery(Int32 referenceId, Int32 objectId, Int32 stageId, AccessObject accessObject, Batch batch)
		{
			batch.TryAddQuery(AccessGatewayQueries.BuildQueryDeleteAccessObject(Database, referenceId, objectId, stageId, accessObject));
		}

		/// <summary>
		/// Queues one delete query per object id for the same access object.
		/// </summary>
		private void AddDeleteAccessObjectQuery(Int32 referenceId, IReadOnlyList<Int32> objectIds, Int32 stageId, AccessObject accessObject, Batch batch)
		{
			foreach (var objectId in objectIds)
			{
				batch.TryAddQuery(AccessGatewayQueries.BuildQueryDeleteAccessObject(Database, referenceId, objectId, stageId, accessObject));
			}
		}

		/// <summary>
		/// Builds one insert or one update of xAccessRights for the access object and queues it. It
		/// writes GroupId and PrimaryKey back onto the passed access object.
		/// </summary>
		private void AddSaveAccessObjectQuery(Int32 referenceId, Int32 objectId, Int32 stageId, AccessObject accessObject, List<GuidKey> savedGroupGuids, Batch batch)
		{
			// GroupId 0 means the group was saved in this call, so its id comes from the matching
			// Guid in savedGroupGuids. If nothing matches, or the match has id 0, no query is
			// queued for this access object.
			if (accessObject.GroupId == 0)
			{
				var savedGroupGuid = savedGroupGuids.FirstOrDefault(k => k.Guid == accessObject.GroupGuid);

				if (savedGroupGuid == null || savedGroupGuid.Id == 0)
					return;

				accessObject.GroupId = savedGroupGuid.Id;
			}

			// A row carrying the default owner key is written as a new row instead of an update.
			if (accessObject.PrimaryKey == _defaultOwnerPrimaryKey)
				accessObject.PrimaryKey = 0;

			// Exactly one builder is created: a key above 0 updates that row, and a key of 0 or
			// less inserts. So fieldsValues is never null.
			var updateQueryBuilder = (accessObject.PrimaryKey > 0) ? UpdateQueryBuilder.Create(SystemTables.xAccessRights, Database) : null;
			var insertQueryBuilder = (accessObject.PrimaryKey <= 0) ? InsertQueryBuilder.Create(SystemTables.xAccessRights, Database) : null;

			FieldValuesQueryBuilder fieldsValues = (FieldValuesQueryBuilder)updateQueryBuilder ?? insertQueryBuilder;
    
			// The access type is worked out once and used both in the duplicate checks and in the
			// written values.
			var accessTypeId = GetAccessTypeId(referenceId, objectId, stageId, accessObject);
    
			if (updateQueryBuilder != null)
			{
				updateQueryBuilder.Where.AddTerm(Fields.xAccessRights.PrimaryKey, OperationType.Equal, accessObject.PrimaryKey);
        
				// With duplicate checks on, SQL Server gets a CheckNotExistsSelect matching all
				// nine new column values, including LinkTypeID.
				if (AccessRightsDuplicateChecks)
				{
					if (Database.DatabaseServer == DatabaseServerType.SqlServer)
					{
						updateQueryBuilder.CheckNotExistsSelect = SelectQueryBuilder.Create(SystemTables.xAccessRights, Database)
							.AddField(Fields.xAccessRights.PrimaryKey)
							.WithTerm(Fields.xAccessRights.AccessTypeID, OperationType.Equal, (Int32)accessTypeId)
							.WithTerm(Fields.xAccessRights.AccessGroupID, OperationType.Equal, accessObject.GroupId)
							.WithTerm(Fields.xAccessRights.UserID, OperationType.Equal, accessObject.UserId)
							.WithTerm(Fields.xAccessRights.ReferenceID, OperationType.Equal, referenceId)
							.WithTerm(Fields.xAccessRights.ObjectID, OperationType.Equal, objectId)
							.WithTerm(Fields.xAccessRights.StageID, OperationType.Equal, stageId)
							.WithTerm(Fields.xAccessRights.LinkTypeID, OperationType.Equal, accessObject.LinkTypeID)
							.WithTerm(Fields.xAccessRights.LinkID, OperationType.Equal, accessObject.LinkId)
							.WithTerm(Fields.xAccessRights.AccessDirection, OperationType.Equal, (Int32)accessObject.AccessDirection);
					}
					else
					{
						// Other servers get no not-exists select. The check is added as a named
						// OR block of NotEqual terms on the update's own WHERE.
						var whereBlock = updateQueryBuilder.Where.AddBlock(LogicalOperatorType.Or, "CheckNotExists");
            
						// Combined with the key term, the row matches only when at least one of
						// these columns differs from its new value.
						whereBlock.AddTerm(Fields.xAccessRights.AccessTypeID, OperationType.NotEqual, (Int32)accessTypeId);
						whereBlock.AddTerm(Fields.xAccessRights.AccessGroupID, OperationType.NotEqual, accessObject.GroupId);
						whereBlock.AddTerm(Fields.xAccessRights.UserID, OperationType.NotEqual, accessObject.UserId);
						whereBlock.AddTerm(Fields.xAccessRights.ReferenceID, OperationType.NotEqual, referenceId);
						whereBlock.AddTerm(Fields.xAccessRights.ObjectID, OperationType.NotEqual, objectId);
						whereBlock.AddTerm(Fields.xAccessRights.StageID, OperationType.NotEqual, stageId);
						whereBlock.AddTerm(Fields.xAccessRights.LinkTypeID, OperationType.NotEqual, accessObject.LinkTypeID);
						whereBlock.AddTerm(Fields.xAccessRights.LinkID, OperationType.NotEqual, accessObject.LinkId);
						whereBlock.AddTerm(Fields.xAccessRights.AccessDirection, OperationType.NotEqual, (Int32)accessObject.AccessDirection);
					}
				}
			}
    
			if (insertQueryBuilder != null)
			{
				// The insert is guarded by a select for a row with the same type, direction,
				// reference, object, user, stage and link.
				insertQueryBuilder.CheckNotExistsSelect = SelectQueryBuilder.Create(SystemTables.xAccessRights, Database);
				insertQueryBuilder.CheckNotExistsSelect.AddField(Fields.xAccessRights.AccessTypeID);

				insertQueryBuilder.CheckNotExistsSelect.Where.AddTerm(Fields.xAccessRights.AccessTypeID,    OperationType.Equal, (Int32)accessTypeId);
				insertQueryBuilder.CheckNotExistsSelect.Where.AddTerm(Fields.xAccessRights.AccessDirection, OperationType.Equal, (Int32)accessObject.AccessDirection);
				insertQueryBuilder.CheckNotExistsSelect.Where.AddTerm(Fields.xAccessRights.ReferenceID,     OperationType.Equal, referenceId);
				insertQueryBuilder.CheckNotExistsSelect.Where.AddTerm(Fields.xAccessRights.ObjectID,        OperationType.Equal, objectId);
				insertQueryBuilder.CheckNotExistsSelect.Where.AddTerm(Fields.xAccessRights.UserID,          OperationType.Equal, accessObject.UserId);

				// For owner rows the group is left out, so an existing owner row for the same
				// user, object, stage and link blocks the insert whatever its group.
				if (accessTypeId != AccessTypeID.Owner)
				{
					insertQueryBuilder.CheckNotExistsSelect.Where.AddTerm(Fields.xAccessRights.AccessGroupID, OperationType.Equal, accessObject.GroupId);
				}

				insertQueryBuilder.CheckNotExistsSelect.Where.AddTerm(Fields.xAccessRights.StageID,         OperationType.Equal, stageId);
				insertQueryBuilder.CheckNotExistsSelect.Where.AddTerm(Fields.xAccessRights.LinkID,          OperationType.Equal, accessObject.LinkId);
			}
    
			fieldsValues.SetFieldValue(Fields.xAccessRights.AccessTypeID,    (Int32)accessTypeId);
			fieldsValues.SetFieldValue(Fields.xAccessRights.AccessDirection, (Int32)accessObject.AccessDirection);
			fieldsValues.SetFieldValue(Fields.xAccessRights.ReferenceID,     referenceId);
			fieldsValues.SetFieldValue(Fields.xAccessRights.ObjectID,        objectId);
			fieldsValues.SetFieldValue(Fields.xAccessRights.UserID,          accessObject.UserId);
			fieldsValues.SetFieldValue(Fields.xAccessRights.AccessGroupID,   accessObject.GroupId);
			fieldsValues.SetFieldValue(Fields.xAccessRights.StageID,         stageId);
			fieldsValues.SetFieldValue(Fields.xAccessRights.LinkID,          accessObject.LinkId);
        
			// A missing start or end date becomes the server's minimum or maximum date value, so a
			// right with no limits is stored as the full range.
			var startDate = (accessObject.StartDate == null)
				? DatabaseValuesManager.GetDateTimeMinValue(DatabaseServer)
				: (String)Database.Escape(accessObject.StartDate);
				
			var endDate = (accessObject.EndDate == null)
				? DatabaseValuesManager.GetDateTimeMaxValue(DatabaseServer)
				: (String)Database.Escape(accessObject.EndDate);
        
			fieldsValues.SetFieldValue(Fields.xAccessRights.StartDate, startDate);
			fieldsValues.SetFieldValue(Fields.xAccessRights.EndDate, endDate);

			// On MySQL the now function is wrapped in parentheses; other servers get it bare.
			var dbFunctionNowValue = (Database.DatabaseServer == DatabaseServerType.MySql) ? "(" + SysFunc.Now() + ")" : SysFunc.Now();
        
			// Author and creation date are set only on insert, so updates keep the original
			// values. Editor and edit date are set in both cases.
			if (insertQueryBuilder != null)
			{
				fieldsValues.SetFieldValue(Fields.xAccessRights.AuthorID,     Session.UserId);
				fieldsValues.SetFieldValue(Fields.xAccessRights.CreationDate, dbFunctionNowValue, ParameterTypeId.DateTime);
			}
			
			fieldsValues.SetFieldValue(Fields.xAccessRights.EditorID, Session.UserId);
			fieldsValues.SetFieldValue(Fields.xAccessRights.EditDate, dbFunctionNowValue, ParameterTypeId.DateTime);

			batch.AddQuery(fieldsValues);
		}
	}
}
