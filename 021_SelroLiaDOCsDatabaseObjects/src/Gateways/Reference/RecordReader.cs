/*
 * Loads reference records, singly or in batches, as ReferenceDataObject instances identified by
 * GuidKey. Keys that carry only a Guid first get their Id from the gateway, and that Id is written
 * back into the caller's key. When the group is a reference group and ReadObjects is requested,
 * read or edit rights are checked, and each denial is written to the accesses log before a Fault
 * is thrown. When locking is requested, the record is locked in its own committed session before
 * the select that ReferenceDataQueryBuilder builds is filled by DataObjectReader and its linked
 * data is loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.Data.Logging;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	internal static class RecordReader
	{
		public static ReferenceDataObject GetRecord(
			ReferenceGateway gateway, GuidKey objectKey, DataLoadSettings loadSettings, bool lockObject,
			AccessRightsMode checkAccess)
		{
			// An empty key returns null without touching the database.
			if (objectKey.IsEmpty)
				return null;

			bool idChecked = false;
			if (objectKey.Id == 0)
			{
				// The lookup is a query of its own, so it needs the database session the read below opens too.
				using (new DatabaseSession(gateway.Database))
					objectKey.Id = gateway.GetObjectIdByGuid(objectKey.Guid);
				// A Guid that resolves to no positive Id means no such record, so the result is
				// null rather than a fault.
				if (objectKey.Id <= 0)
					return null;

				// Marks that the record's existence is already proven by the Guid lookup, so
				// TryCheckAccess can skip its own existence query.
				idChecked = true;
			}

			int objectId = objectKey.Id;

			ParameterGroup group = gateway.Group;
			DatabaseGateway db = gateway.Database;

			// Rights are checked before the main session opens, so a denied edit request throws
			// before any lock is taken; a false result means the record does not exist.
			if (NeedCheckAccess(group, checkAccess) && !TryCheckAccess(gateway, objectKey, lockObject, idChecked))
				return null;

			ReferenceDataObject object1 = null;
			using (new DatabaseSession(db))
			{
				// Locking is skipped when the gateway supports desktop or the session is a system
				// session; the same condition guards the batch path.
				if (lockObject && !gateway.SupportsDesktop && !gateway.Session.IsSystem)
					LockObject(gateway, objectId);

				ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(gateway);
				ParameterGroupCollection groups = groupsGateway.GetParameterGroups(loadSettings);

				ReferenceLoadInfo loadInfo = new ReferenceLoadInfo();

				// By this point Id is non-zero, so this is true only when the key came without a
				// Guid; in that case the builder gets AccessRightsMode.None instead of
				// checkAccess.
				bool isObjectKeyEmpty = objectKey.Guid == Guid.Empty || objectKey.Id == 0;

				SelectQueryBuilder selectQueryBuilder = ReferenceDataQueryBuilder.Build(
					gateway, group, loadSettings, loadInfo, groups, 0,
					isObjectKeyEmpty ? AccessRightsMode.None : checkAccess);

				// Restricts the shared query to the one Id, and Top 1 keeps the result to a single
				// row.
				selectQueryBuilder.Where.AddTerm(group, SystemFields.Id, "=", objectId);
				selectQueryBuilder.Top = 1;
				ReferenceObjectsCollection referenceObjectsCollection = new ReferenceObjectsCollection(4);
				DataObjectReader.Fill(gateway, selectQueryBuilder, group, loadInfo, referenceObjectsCollection,
					loadSettings);
				if (referenceObjectsCollection.Count > 0)
				{
					// Linked data is fetched only when a row was found; otherwise the method
					// returns null.
					DataObjectReader.GetLinkedData(gateway, loadSettings, group, groups, referenceObjectsCollection);
					object1 = ((List<ReferenceDataObject>) referenceObjectsCollection.GetObjects())[0];
				}
			}

			return object1;
		}

		public static ReferenceObjectsCollection GetRecords(
			ReferenceGateway gateway, ICollection<GuidKey> objectKeys, DataLoadSettings loadSettings, bool lockObject,
			AccessRightsMode checkAccess)
		{
			// Always returns a collection, never null; empty or null input gives an empty one.
			ReferenceObjectsCollection referenceObjectsCollection = new ReferenceObjectsCollection(4);
			if (objectKeys.IsNullOrEmpty())
				return referenceObjectsCollection;

			// PrepareKeys runs here, resolves Ids in place and filters out denied keys; its
			// filtered result may be lazy, so it is enumerated again by Any and by the split
			// below.
			IEnumerable<int> enumerable =
				PrepareKeys(gateway, objectKeys, lockObject, checkAccess).Select(k => k.Id);
			if (!enumerable.Any())
				return referenceObjectsCollection;

			DatabaseGateway db = gateway.Database;
			ParameterGroup group = gateway.Group;
			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(gateway);
			ParameterGroupCollection groups = groupsGateway.GetParameterGroups(loadSettings);
			// Each segment is at most the database's maximum IN-list size and gets its own
			// session, query and lock pass.
			foreach (IReadOnlyList<int> objectKeySegment in enumerable.SplitBySegments(db.Features.MaxInListItemsCount))
			{
				ReferenceObjectsCollection record = new ReferenceObjectsCollection(4);

				using (new DatabaseSession(db))
				{
					if (lockObject && !gateway.SupportsDesktop && !gateway.Session.IsSystem)
					{
						// Every Id in the segment is locked before the select, and one failed lock
						// throws and stops the whole batch.
						foreach (int id in objectKeySegment)
							LockObject(gateway, id);
					}

					ReferenceLoadInfo loadInfo = new ReferenceLoadInfo();

					SelectQueryBuilder selectQueryBuilder = ReferenceDataQueryBuilder.Build(
						gateway, group, loadSettings, loadInfo, groups, 0, checkAccess);
					selectQueryBuilder.Where.AddOneOfTerm(
						group, SystemFields.Id, (IEnumerable<int>) objectKeySegment);
					DataObjectReader.Fill(
						gateway, selectQueryBuilder, group, loadInfo, record, loadSettings);
					DataObjectReader.GetLinkedData(
						gateway, loadSettings, group, groups, record);

                    List<ReferenceDataObject> objects = (List<ReferenceDataObject>) record.GetObjects();
					// The segment's objects are appended to the combined result, so output follows
					// segment order.
					objects.ForEach(referenceObjectsCollection.Add);
				}
			}

			return referenceObjectsCollection;
		}

		/**
			Ensures that each record has a ID and checks the permissions.
			Returns only those records for which the rights exist.
		*/
		private static IEnumerable<GuidKey> PrepareKeys(
			ReferenceGateway gateway, ICollection<GuidKey> objectKeys, bool lockObjects, AccessRightsMode checkAccess)
		{
			int objectCount = objectKeys.Count;

			bool checkRights = NeedCheckAccess(gateway.Group, checkAccess);

			// Collects Ids proven to exist by the Guid lookup; TryCheckAccess later skips them
			// when it counts existing rows.
			HashSet<int> checkedIds = new HashSet<int>(objectCount);

			// Пытаемся получить ID только для объектов ссылающихся на записи справочника только по их Guid
			List<Guid> guids = objectKeys.Where(obj => obj.Id == 0).Select(obj => obj.Guid).ToList();
			IDictionary<Guid, int> ids = null;
			if (guids.Count != 0)
			{
				ids = gateway.GetObjectIdsByGuid(guids);

				foreach (KeyValuePair<Guid, int> pair in ids)
				{
					int id = pair.Value;
					if (id > 0)
					{
						checkedIds.Add(id);
					}
				}
			}

			foreach (GuidKey guidKey in objectKeys)
			{
				int id;
				// Only keys whose Id is zero or less are changed; a Guid absent from the lookup
				// result leaves its key as it was.
				if (guidKey.Id <= 0 && ids != null && ids.TryGetValue(guidKey.Guid, out id))
					guidKey.Id = id;
			}

			// Without a rights check every key is returned, including ones whose Guid did not
			// resolve.
			if (!checkRights)
				return objectKeys;

			return TryCheckAccess(gateway, objectKeys, lockObjects, checkedIds);
		}

		/// <summary>
		/// True only for reference groups when checkAccess contains the ReadObjects flag; other
		/// flags alone do not trigger a check.
		/// </summary>
		private static bool NeedCheckAccess(ParameterGroup group, AccessRightsMode checkAccess) =>
			group.GroupType == ParameterGroupType.Reference && (checkAccess & AccessRightsMode.ReadObjects) == AccessRightsMode.ReadObjects;

		/// <returns>
		/// Is access provided
		/// </returns>
		private static bool TryCheckAccess(ReferenceGateway gateway, GuidKey objectKey, bool lockObject, bool idChecked)
		{
			// A locking request needs edit rights, while any other request needs read rights,
			// mirroring the lock condition used by the callers.
			if (lockObject && !gateway.SupportsDesktop)
			{
				AllowedObjectInfo allObject;
				if (!gateway.AccessGateway.IsCommandAllowed(
					    AccessCommandId.ObjectEdit, gateway.Group, objectKey.Id, out allObject))
				{
					AccessesLogRecord record = new AccessesLogRecord(
						AccessesLog.AccessesLogEventType.ChangeReferenceObjectDenied, gateway.Session.UserId, gateway.Session.HostId,
						gateway.Group.Key.Guid, objectKey.Id);
					WriterAccessesLogRecord writer = new WriterAccessesLogRecord();
					writer.WriteLogRecord(record);

					string message = string.Format(
						Strings.Texts.NoRightsToEditObject, objectKey.Id, gateway.Group.Caption);

					throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message);
				}
			}
			else if (!gateway.AccessGateway.IsCommandAllowed(
				         AccessCommandId.ObjectRead, gateway.Group, objectKey.Id, out _))
			{
				// When the Id did not come from a Guid lookup, a denied read is first checked
				// against record existence: a missing record returns false, so the caller returns
				// null instead of throwing.
				if (!idChecked)
				{
					SelectQueryBuilder selectSystemFunctions = SelectQueryBuilder.Create(
						gateway.Group, gateway.Database);
					selectSystemFunctions.EncryptionSupported = gateway.EncryptionSupported;
					selectSystemFunctions.Top = 1;
					selectSystemFunctions.AddField(SystemFields.PK);
					selectSystemFunctions.Where.AddTerm(SystemFields.Id, "=", objectKey.Id);
					using (new DatabaseSession(gateway.Database))
						if (selectSystemFunctions.ExecuteInt() <= 0)
							return false;
				}

				// A denied read of an existing record is logged and then faults.
				AccessesLogRecord record = new AccessesLogRecord(
					AccessesLog.AccessesLogEventType.ReadReferenceObjectDenied, gateway.Session.UserId, gateway.Session.HostId,
					gateway.Group.Key.Guid, objectKey.Id);
				WriterAccessesLogRecord writer = new WriterAccessesLogRecord();
				writer.WriteLogRecord(record);
				throw Fault.Build(FaultType.ReadReferenceObjectDeniedError);
			}

			return true;
		}

		private static IEnumerable<GuidKey> TryCheckAccess(ReferenceGateway gateway, ICollection<GuidKey> objectKeys, bool lockObjects, HashSet<int> checkedIds)
		{
			// Duplicate Ids collapse into one set, so each Id is checked once.
			ISet<int> ids = objectKeys.Select(key => key.Id).ToHashSet();
			AccessCommandId accessCommandId = lockObjects && !gateway.SupportsDesktop
				? AccessCommandId.ObjectEdit
				: AccessCommandId.ObjectRead;

			List<AllowedObjectInfo> allowedObjects;
			bool allowedForAll = gateway.AccessGateway.IsCommandAllowed(
				accessCommandId, gateway.Group, ids, out allowedObjects);

			ISet<int> allowedObjectsIds = allowedObjects.Select(ao => ao.ObjectId).ToHashSet();
			// Example: ids {5, 7, 9} with allowed {5, 9} gives 7; when all are allowed,
			// FirstOrDefault yields 0.
			int firstDeniedObjectId = ids.Except(allowedObjectsIds).FirstOrDefault();

			if (lockObjects && !gateway.SupportsDesktop)
			{
				// With edit rights required, any single denial faults the whole batch.
				if (!allowedForAll)
					LogAndFaultAccessDenied(gateway, firstDeniedObjectId,
						AccessesLog.AccessesLogEventType.ChangeReferenceObjectDenied,
						string.Format(Strings.Texts.NoRightsToEditObject, firstDeniedObjectId, gateway.Group.Caption),
						FaultType.ChangeReferenceObjectDeniedError);
			}
			else if (!allowedForAll)
			{
				// Example: ids {3, 8} with checkedIds {3} leaves {8}, which is counted against the
				// table to see whether it exists.
				IEnumerable<int> addCheckIds = ids.Except(checkedIds);
				if (addCheckIds.Any())
				{
					DatabaseGateway db = gateway.Database;

					SelectQueryBuilder selectSystemFunctions = SelectQueryBuilder.Create(gateway.Group, db);
					selectSystemFunctions.EncryptionSupported = gateway.EncryptionSupported;
					selectSystemFunctions.AddField(db.SystemFunctions.Count(selectSystemFunctions.Field(SystemFields.PK)))
										 .WithOneOfTerm(SystemFields.Id, addCheckIds);
					using (new DatabaseSession(gateway.Database))
						if (selectSystemFunctions.ExecuteInt() != addCheckIds.Count())
							return objectKeys.Where(key => allowedObjectsIds.Contains(key.Id));
				}

				// Every counted Id exists, so the denial is real and faults with the first denied
				// Id.
				LogAndFaultAccessDenied(gateway, firstDeniedObjectId, AccessesLog.AccessesLogEventType.ReadReferenceObjectDenied,
										string.Format(Strings.Texts.NoRightsToEditObject, firstDeniedObjectId,
													  gateway.Group.Caption),
										FaultType.ReadReferenceObjectDeniedError);
			}
			// Keys whose Id is not in the allowed set are dropped here.
			return objectKeys.Where(key => allowedObjectsIds.Contains(key.Id));
		}

		/// <exception cref="Fault">Thrown always</exception>
		private static void LogAndFaultAccessDenied(
			ReferenceGateway gateway, int firstDeniedObjectId, AccessesLog.AccessesLogEventType accessesLogEventType,
			string exceptionMessage, FaultType faultType)
		{
			AccessesLogRecord record = new AccessesLogRecord(
				accessesLogEventType, gateway.Session.UserId, gateway.Session.HostId,
				gateway.Group.Key.Guid, firstDeniedObjectId);
			WriterAccessesLogRecord writer = new WriterAccessesLogRecord();
			writer.WriteLogRecord(record);

			// An empty message gives a fault without custom text.
			if (string.IsNullOrEmpty(exceptionMessage))
				throw Fault.Build(faultType);
			else
				throw Fault.Build(faultType, exceptionMessage, exceptionMessage);
		}

		private static void LockObject(ReferenceGateway gateway, int objectId)
		{
			ParameterGroup group = gateway.Group;
			DatabaseGateway db = gateway.Database;
			int clientViewId = gateway.ClientViewId;
            // A named transaction is used only when the session uses transactions; every step
            // below is committed together at the end.
            using (DatabaseSession session = new DatabaseSession(db, gateway.Session.UseTransactions
				       ? nameof(LockObject)
				       : null, true, IsolationLevel.Unspecified))
			{
				UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(group, db);
				updateQueryBuilder.SetFieldValue(SystemFields.LockerId, clientViewId);
				updateQueryBuilder.Where.AddTerm(SystemFields.Id, "=", objectId);
				updateQueryBuilder.Where.AddTerm(SystemFields.IsActual, "=", 1);
				// The update succeeds only when the actual record is unlocked (LockerId 0) or
				// already locked by this client view, so relocking by the same view is allowed.
				updateQueryBuilder.Where.AddOneOfTerm(SystemFields.LockerId, new[] {0, clientViewId});
				// Zero affected rows means another view holds the lock or no actual record has
				// this Id, and the method throws.
				if (updateQueryBuilder.ExecuteNonQuery(false, IsolationLevel.Unspecified) == 0)
					throw Fault.Build(FaultType.LockReferenceObjectError);

				// Registers the locked record in the Desktop table by its primary key, with a new
				// packet Guid for this insert.
				InsertSelectQueryBuilder insertSelectQueryBuilder = InsertSelectQueryBuilder.Create(
					gateway.Table(SystemTables.Desktop), gateway.Table(group), db);

				insertSelectQueryBuilder.EncryptionSupported = gateway.EncryptionSupported;

				insertSelectQueryBuilder.Select.Top = 1;
				insertSelectQueryBuilder.SetFieldValue(Fields.Desktop.ClientViewID, clientViewId.ToString());
				insertSelectQueryBuilder.SetFieldValue(Fields.Desktop.GroupID, group.Key.Id.ToString());
				insertSelectQueryBuilder.SetFieldValue(Fields.Desktop.ObjectPK, gateway.Field(SystemFields.PK));
				insertSelectQueryBuilder.SetFieldValue(Fields.Desktop.PacketGUID, insertSelectQueryBuilder.Escape(Guid.NewGuid()));
				insertSelectQueryBuilder.Select.Where.AddTerm(SystemFields.Id, "=", objectId);
				insertSelectQueryBuilder.Select.Where.AddTerm(SystemFields.IsActual, "=", 1);

				// The insert is skipped when a Desktop row already ties this client view, group
				// and object to a record locked by the same view, so relocking adds no duplicate.
				insertSelectQueryBuilder.CheckNotExistsSelect = SelectQueryBuilder.Create<SystemTables>(SystemTables.Desktop, "d", db);
				insertSelectQueryBuilder.EncryptionSupported = gateway.EncryptionSupported;
                insertSelectQueryBuilder.CheckNotExistsSelect
										.AddField("d", Fields.Desktop.ObjectPK)
										.AddJoin(gateway.Table(group, addAlias: true), JoinType.Inner)
										.JoinWithNoLock()
										.On.AddTerm(
											"d", Fields.Desktop.ObjectPK, "=", gateway.Alias(group), SystemFields.PK);
				insertSelectQueryBuilder.CheckNotExistsSelect.Where.AddTerm("d", Fields.Desktop.ClientViewID, "=", clientViewId);
				insertSelectQueryBuilder.CheckNotExistsSelect.Where.AddTerm(group, SystemFields.LockerId, "=", clientViewId);
				insertSelectQueryBuilder.CheckNotExistsSelect.Where.AddTerm(
					"d", Fields.Desktop.GroupID, "=", group.Key.Id);
				insertSelectQueryBuilder.CheckNotExistsSelect.Where.AddTerm(group, SystemFields.Id, "=", objectId);
				insertSelectQueryBuilder.CheckNotExistsSelect.Where.AddTerm(group, SystemFields.IsActual, "=", 1);
				insertSelectQueryBuilder.ExecuteNonQuery();

				// Groups with extended parameters also lock those rows for this object; a null
				// batch means nothing needs to run.
				if (group.SupportsExtendedParameters)
				{
					Batch batch = LockObjectExtParametersQueryBuilder.Build(
						db, group, clientViewId, new List<int> {objectId});
					batch?.Execute();
				}

				session.Commit();
			}
		}
	}
}
