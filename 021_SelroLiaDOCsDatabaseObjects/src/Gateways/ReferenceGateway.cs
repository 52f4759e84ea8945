/*
 * Binds a client session to one parameter group (a reference or a group beneath one), resolved
 * when the gateway is built, and offers reading, writing, deleting, unlocking, uniqueness checks,
 * copying, ordering and link operations on that group's records. Most public methods pass this
 * gateway to static helpers (ReferenceDataReader, RecordReader, AddRecordsWriter,
 * UpdateRecordsWriter, DeleteRecordsWriter, RecordsMove and others), so those helpers share its
 * Group, Database, Session, EncryptionSupported and SupportsDesktop. Methods written out here
 * build SQL through the query builders, and several of them queue many statements in a Batch that
 * runs once at the end. A constructor must set Group, SupportsDesktop and AccessGateway before any
 * other member is called. GetPrivateFolder uses a static lock, so its find-or-create step runs one
 * call at a time across all instances.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Globalization;
	using System.Linq;
	using System.Threading.Tasks;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Errors;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Logging;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Caches;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.DatabaseObjects.Cache;
	using SelroLia.DOCs.DatabaseObjects.Cache.References;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Logging.DataLog;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.ReadWrite;
	using SelroLia.DOCs.DatabaseObjects.Import;
	using SelroLia.DOCs.DatabaseObjects.Logging;
	using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;
	using SelroLia.DOCs.ServerResources;
	using Strings = SelroLia.DOCs.ServerResources.Strings;
	using SelroLia.DOCs.ShellExtension;
	using AccessRightsMode = SelroLia.DOCs.DatabaseObjects.AccessRightsMode;

	/// <summary>
	/// Gateway over the records of one parameter group. Group is fixed by the constructor, and
	/// every query below is built against its table or the tables of its linked and child groups.
	/// </summary>
	public class ReferenceGateway : Gateway
	{
		/// <summary>
		/// Static, so one lock object serves every ReferenceGateway in the process:
		/// GetPrivateFolder calls are serialized for all groups and all users, not only for one
		/// group.
		/// </summary>
		private static readonly object _privateFolderSync = new object();

		/// <summary>
		/// Defaults to true. It is copied onto each SelectQueryBuilder created in this class and
		/// passed to RecordsIdReader, so changing it affects every query this gateway builds
		/// afterwards.
		/// </summary>
		public override bool EncryptionSupported { get; set; } = true;

		/// <summary>
		/// Loads the group by id through a new ParameterGroupsGateway bound to this gateway. It
		/// throws ParameterGroupNotFound when the lookup returns null, and
		/// ReferenceIsNotActiveError when the status is not Normal. The only exception is a group
		/// whose IsObjectsInstancesImpl is set, which is accepted whatever its status.
		/// </summary>
		public ReferenceGateway(DatabaseGateway database, ClientSessionData session, int groupId)
			: base(database, session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(this);
			this.Group = parameterGroupsGateway.GetParameterGroup(groupId, true, true, true);

			if (this.Group == null)
				throw Fault.Build(FaultType.ParameterGroupNotFound);

			if (this.Group.ActivityStatus != GroupActivityStatus.Normal && !this.Group.IsObjectsInstancesImpl)
				throw Fault.Build(FaultType.ReferenceIsNotActiveError, this.Group.Caption);

			// SupportsDesktop must be set before AccessGateway is created and before any record
			// method runs, because BuildUnlockQueryMap and GetGuidKeys read it.
			this.SetSupportsDesktop(this.Group, parameterGroupsGateway);

			this.AccessGateway = new AccessGateway(this);
			// Both constructors start with UpdateSystemFieldsMode.All; callers who want less must
			// lower it after construction.
			this.UpdateSystemFieldsMode = UpdateSystemFieldsMode.All;
		}

		/// <summary>
		/// Builds on an existing gateway with a group the caller has already loaded. It checks only
		/// for null and skips the activity check of the other constructor, so an inactive group is
		/// accepted here.
		/// </summary>
		public ReferenceGateway(Gateway gateway, ParameterGroup group)
		: base(gateway)
		{
			if (group == null)
				throw new ArgumentNullException("group");

			this.Group = group;

			this.SetSupportsDesktop(this.Group, new ParameterGroupsGateway(this));
			this.AccessGateway = new AccessGateway(this);
			this.UpdateSystemFieldsMode = UpdateSystemFieldsMode.All;
		}

		#region Основные поля

		/// <summary>
		/// Created by both constructors for this gateway. GetChildObjectsForRecycleBin uses it to
		/// ask which children may be deleted; the unlock and owner checks create their own
		/// AccessGateway from Database and Session.
		/// </summary>
		protected internal AccessGateway AccessGateway { get; set; }

		public UpdateSystemFieldsMode UpdateSystemFieldsMode { get; set; }

		public bool IgnoreLinks { get; set; }

		public ParameterGroup Group { get; protected set; }

		/// <summary>
		/// Set by SetSupportsDesktop from the nearest Reference-type group. When true, UnlockRecord
		/// and UnlockRecords throw, and GetGuidKeys passes the flag to AddAdditionalTerms.
		/// </summary>
		public bool SupportsDesktop { get; set; }

		public bool UpdateActualVersion { get; set; }

		#endregion Основные поля

		/// <summary>
		/// Walks up the MasterGroupId chain until it reaches a group of type Reference and copies
		/// that group's SupportsDesktop flag. For example, a table group whose master is a link
		/// whose master is a reference recurses twice and takes the reference's flag. If the chain
		/// stops first (MasterGroupId not positive, or a parent lookup returns null), the property
		/// keeps its earlier value.
		/// </summary>
		protected void SetSupportsDesktop(ParameterGroup group, ParameterGroupsGateway gateway)
		{
			if (group == null)
				return;

			if (group.GroupType == ParameterGroupType.Reference)
			{
				this.SupportsDesktop = group.SupportsDesktop;
			}
			else if (group.MasterGroupId > 0)
			{
				var parent = gateway.GetParameterGroup(group.MasterGroupId, true);
				this.SetSupportsDesktop(parent, gateway);
			}
		}

		/// <summary>
		/// Forwards to QueryTermsManager, which adds to the given where block the conditions chosen
		/// by the arguments: desktop support, access checking, how deleted rows are treated,
		/// allowed states and load version. GetChildObjectIds and both GetGuidKeys overloads call
		/// it so that their raw selects filter the same way as the shared readers.
		/// </summary>
		public void AddAdditionalTerms(ParameterGroup mainGroup, string tableAlias, SelectQueryBuilder rootQuery, TermBlock where, bool supportsDesktop, AccessRightsMode checkAccess = AccessRightsMode.None, DeletedLoadSettings deleted = DeletedLoadSettings.NotLoad, List<ReferenceDataObject.States> states = null, int loadVersion = 0)
			=> QueryTermsManager.AddAdditionalTerms(this, mainGroup, tableAlias, rootQuery, where, supportsDesktop, checkAccess, deleted, states, loadVersion);

		/// <summary>
		/// This method and the following reading methods up to GetHierarchyParameterValues forward
		/// to reader classes with this gateway as context. Their defaults, such as parentRecordId
		/// -1, pass through unchanged and are interpreted by the reader.
		/// </summary>
		public ComplexHierarchyLinkData GetComplexHierarchyData(DataLoadSettings loadSettings, int parentRecordId, int inheritanceLevel)
			=> ReferenceDataReader.GetComplexHierarchyData(this, loadSettings, parentRecordId, inheritanceLevel);

		public bool HasReferenceData(DataLoadSettings loadSettings, Action<SelectQueryBuilder> queryModifier)
			=> ReferenceDataReader.HasReferenceData(this, loadSettings, queryModifier);

		public int GetReferenceDataCount(DataLoadSettings loadSettings, Action<SelectQueryBuilder> queryModifier)
			=> ReferenceDataReader.GetReferenceDataCount(this, loadSettings, queryModifier);

		public ReferenceDataObjectCollection GetReferenceData(DataLoadSettings loadSettings, int parentRecordId = -1, int inheritanceLevel = 0, bool importProcess = false)
			=> ReferenceDataReader.GetReferenceData(this, loadSettings, parentRecordId, inheritanceLevel, importProcess);

		public HashSet<int> GetReferenceDataIds(DataLoadSettings loadSettings, int parentRecordId = -1, int inheritanceLevel = 0, bool importProcess = false)
			=> ReferenceDataReader.GetReferenceDataIds(this, loadSettings, parentRecordId, inheritanceLevel, importProcess);

		/// <summary>
		/// Results arrive through onPartLoaded in parts whose size is governed by packetSize,
		/// instead of as one collection.
		/// </summary>
		public void LoadReferenceData(DataLoadSettings loadSettings, Action<ReferenceDataObjectCollection> onPartLoaded, int packetSize, int parentRecordId = -1, int inheritanceLevel = 0, bool importProcess = false)
			=> ReferenceDataReader.LoadReferenceData(this, loadSettings, onPartLoaded, packetSize, parentRecordId, inheritanceLevel, importProcess);

		/// <summary>
		/// Returns the reader's Task directly, so the caller's await covers loading and every
		/// onPartLoaded callback the reader awaits.
		/// </summary>
		public Task LoadReferenceDataAsync(DataLoadSettings loadSettings, Func<ReferenceDataObjectCollection, Task> onPartLoaded, int packetSize, int parentRecordId = -1, int inheritanceLevel = 0, bool importProcess = false)
			=> ReferenceDataReader.LoadReferenceDataAsync(this, loadSettings, onPartLoaded, packetSize, parentRecordId, inheritanceLevel, importProcess);

		/// <summary>
		/// Overload for several parents at once. It always passes false for the import flag that
		/// the single-parent overloads expose.
		/// </summary>
		public ReferenceDataObjectCollection GetReferenceData(DataLoadSettings loadSettings, ICollection<int> parentRecordIds, int inheritanceLevel = 0)
			=> ReferenceDataReader.GetReferenceData(this, loadSettings, parentRecordIds, inheritanceLevel, false);

		public List<ReferenceDataObject> GetReferenceData(DataLoadSettings loadSettings, Action<SelectQueryBuilder> queryModifier)
			=> ReferenceDataReader.GetReferenceData(this, loadSettings, queryModifier);

		public ReferenceDataObjectCollection GetLinkReferenceData(DataLoadSettings loadSettings, int linkGroupId, int masterRecordId, SessionContext sessionContext)
			=> LinkReferenceDataReader.GetLinkReferenceData(this, loadSettings, linkGroupId, masterRecordId, sessionContext);

		/// <summary>
		/// Wraps the Guid in a GuidKey and goes on to the GuidKey overload. The int overload below
		/// does the same with an id, so every GetRecord call ends in RecordReader.GetRecord.
		/// </summary>
		public ReferenceDataObject GetRecord(Guid objectGuid, DataLoadSettings loadSettings, bool lockObject = false, AccessRightsMode checkAccess = AccessRightsMode.CheckRights)
			=> this.GetRecord(new GuidKey(objectGuid), loadSettings, lockObject, checkAccess);

		public ReferenceDataObject GetRecord(int objectPk, DataLoadSettings loadSettings, bool lockObject = false, AccessRightsMode checkAccess = AccessRightsMode.CheckRights)
			=> this.GetRecord(new GuidKey(objectPk), loadSettings, lockObject, checkAccess);

		public ReferenceDataObject GetRecord(GuidKey objectKey, DataLoadSettings loadSettings, bool lockObject = false, AccessRightsMode checkAccess = AccessRightsMode.CheckRights, SessionContext sessionContext = null)
			=> RecordReader.GetRecord(this, objectKey, loadSettings, lockObject, checkAccess);

		/// <summary>
		/// Converts each Guid into a GuidKey and calls the key-collection overload, so all three
		/// GetRecords overloads share one RecordReader path.
		/// </summary>
		public ReferenceObjectsCollection GetRecords(ICollection<Guid> objectGuids, DataLoadSettings loadSettings, bool lockObject = false, AccessRightsMode checkAccess = AccessRightsMode.CheckRights)
		{
			GuidKey[] objectKeys = objectGuids.Select(objectGuid => new GuidKey(objectGuid)).ToArray();
			return this.GetRecords(objectKeys, loadSettings, lockObject, checkAccess);
		}

		/// <summary>
		/// Same conversion as the Guid overload, from integer ids.
		/// </summary>
		public ReferenceObjectsCollection GetRecords(IReadOnlyCollection<int> objectIds, DataLoadSettings loadSettings, bool lockObject = false, AccessRightsMode checkAccess = AccessRightsMode.CheckRights)
		{
			GuidKey[] objectKeys = objectIds.Select(objectId => new GuidKey(objectId)).ToArray();
			return this.GetRecords(objectKeys, loadSettings, lockObject, checkAccess);
		}

		public ReferenceObjectsCollection GetRecords(ICollection<GuidKey> objectKeys, DataLoadSettings loadSettings, bool lockObject = false, AccessRightsMode checkAccess = AccessRightsMode.CheckRights)
			=> RecordReader.GetRecords(this, objectKeys, loadSettings, lockObject, checkAccess);

		/// <summary>
		/// Reads one parameter of one object at the given load version. The plural form reads
		/// several parameter ids in one call and returns them keyed by id.
		/// </summary>
		public DynamicData GetParameterValue(int objectId, int loadVersion, int parameterId)
			=> ParameterValueReader.GetParameterValue(this, objectId, loadVersion, parameterId);

		public Dictionary<int, DynamicData> GetParameterValues(int objectId, int loadVersion, int[] parameterIds)
			=> ParameterValueReader.GetParameterValues(this, objectId, loadVersion, parameterIds);

		/// <summary>
		/// Like GetParameterValue, but the values are looked up by a hierarchy link id instead of
		/// an object id and version.
		/// </summary>
		public DynamicData GetHierarchyParameterValue(int hierarchyLinkId, int parameterId)
			=> HierarchyParameterValueReader.GetParameterValue(this, hierarchyLinkId, parameterId);

		public Dictionary<int, DynamicData> GetHierarchyParameterValues(int hierarchyLinkId, int[] parameterIds)
			=> HierarchyParameterValueReader.GetParameterValues(this, hierarchyLinkId, parameterIds);

		/// <summary>
		/// When checkInstancesReference is set, it first calls CheckObjectsInstanceReferences for
		/// the new object's own GroupId with adding true, which throws before anything is written
		/// if that group is an objects-instances reference. It then builds a BuildersContext and
		/// lets AddRecordsWriter insert the object and return its key.
		/// </summary>
		public GuidKey AddRecord(ReferenceDataObject newObjectData, ParameterGroupCollection groups = null, ImportContext importContext = null, ReferenceDataCache dataCache = null, bool checkAccess = true, bool checkInstancesReference = false)
		{
			if (checkInstancesReference)
				ReferenceGateway.CheckObjectsInstanceReferences(Database, this.Session, new[] { newObjectData.GroupId }, adding: true);

			BuildersContext context = this.CreateBuildersContext(dataCache, groups, importContext);
			return AddRecordsWriter.AddRecord(context, newObjectData, checkAccess);
		}

		/// <summary>
		/// Batch counterpart of AddRecord. It runs no objects-instances check and passes no group
		/// collection to the context.
		/// </summary>
		public void AddRecords(ReferenceDataObjectCollection newObjectsData, ImportContext importContext = null, ReferenceDataCache dataCache = null, bool checkByGuid = true)
		{
			BuildersContext context = this.CreateBuildersContext(dataCache, null, importContext);
			AddRecordsWriter.AddRecords(context, newObjectsData, checkByGuid);
		}

		/// <summary>
		/// Stores a binary context on the link row between masterId and slaveId for the current
		/// client view. It returns false, without committing, when the link or either end group is
		/// missing, when the link is a search-query link, when a desktop-enabled end has no working
		/// copy in this view, or when the link rows are not in an expected state. When only a
		/// shared row exists, this view gets its own copy of it; otherwise this view's row is
		/// updated.
		/// </summary>
		public bool SetLinkContext(int linkId, int masterId, int slaveId, byte[] context)
		{
			// A named session is passed only when the client session uses transactions. Each early
			// return leaves the using block without Commit, so whatever the session opened is not
			// committed.
			using (var session = new DatabaseSession(this.Database, this.Session.UseTransactions ? "SetLinkContext" : null))
			{
				var gateway = new ParameterGroupsGateway(this);

				var link = gateway.GetParameterGroup(linkId, true);
				if (link == null || !link.IsLink || link.LinkType == LinkType.SearchQuery)
					return false;

				var masterGroup = gateway.GetParameterGroup(link.MasterGroupId, true);
				if (masterGroup == null)
					return false;

				var slaveGroup = gateway.GetParameterGroup(link.SlaveGroupId, true);
				if (slaveGroup == null)
					return false;

				SelectQueryBuilder query = null;

				// Probe for the master end: one row of the master object that is a working copy
				// (LastVersion 0) held by this client view.
				if (masterGroup.SupportsDesktop)
				{
					query = SelectQueryBuilder
						.Create(masterGroup, this.Database)
						.SetTop(1)
						.AddValueField(1)
						.WithTerm(SystemFields.ObjectId, OperationType.Equal, masterId)
						.WithTerm(SystemFields.LastVersion, OperationType.Equal, 0)
						.WithTerm(SystemFields.ClientViewId, OperationType.Equal, this.ClientViewId);
				}

				if (slaveGroup.SupportsDesktop)
				{
					var q = SelectQueryBuilder
						.Create(slaveGroup, this.Database)
						.SetTop(1)
						.AddValueField(1)
						.WithTerm(SystemFields.ObjectId, OperationType.Equal, slaveId)
						.WithTerm(SystemFields.LastVersion, OperationType.Equal, 0)
						.WithTerm(SystemFields.ClientViewId, OperationType.Equal, this.ClientViewId);

					// When both ends support desktop, the master probe runs here before query is
					// replaced by the slave probe, which the check below then runs.
					if (query != null && query.ExecuteInt(false) != 1)
						return false;

					query = q;
				}

				// Each desktop-enabled side must have a working copy (LastVersion 0) held by this
				// client view. The scalar read for each side must come out as 1, or the link
				// context is left alone.
				if (query != null && query.ExecuteInt(false) != 1)
					return false;

				// From here query is reused for the link table itself; the probe builders are no
				// longer needed.
				query = SelectQueryBuilder.Create(link, this.Database);

				query.EncryptionSupported = EncryptionSupported;
				query.Top = 1;

				// Candidate rows are limited below to AddedClientViewID 0 or this view's id, so
				// the maximum shows which rows exist. For example, with ClientViewId 7 and rows
				// added by views 0 and 7, the result is 7 and the update branch runs; with only
				// the view-0 row, the result is 0 and a view-specific copy is created.
				query.AddField(this.SysFunc.Max(this.Field(LinkSystemFields.AddedClientViewID)));

				query.Where.AddTerm(LinkSystemFields.MasterID, OperationType.Equal, masterId);
				query.Where.AddTerm(LinkSystemFields.SlaveID, OperationType.Equal, slaveId);
				// Only live rows count: DeletedChangelistID must equal the integer value of
				// States.Normal, and DeletedClientViewID must be 0 so that rows hidden from some
				// view are skipped.
				query.Where.AddTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, (int)ReferenceDataObject.States.Normal);
				query.Where.AddOneOfTerm(LinkSystemFields.AddedClientViewID, new[] { 0, this.ClientViewId });
				query.Where.AddTerm(LinkSystemFields.DeletedClientViewID, OperationType.Equal, 0);

				int version = query.ExecuteInt(false);
				// A negative result means no matching link row, so nothing is written.
				if (version < 0)
					return false;

				// Only the shared row exists. It is hidden from this view by setting
				// DeletedClientViewID, and a new row owned by this view is inserted with the new
				// context.
				if (version == 0)
				{
					var q = UpdateQueryBuilder.Create(link, this.Database);
					q.SetFieldValue(LinkSystemFields.DeletedClientViewID, this.ClientViewId);

					q.Where.AddTerm(LinkSystemFields.MasterID, OperationType.Equal, masterId);
					q.Where.AddTerm(LinkSystemFields.SlaveID, OperationType.Equal, slaveId);
					q.Where.AddTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, (int)ReferenceDataObject.States.Normal);
					q.Where.AddTerm(LinkSystemFields.AddedClientViewID, OperationType.Equal, 0);
					q.Where.AddTerm(LinkSystemFields.DeletedClientViewID, OperationType.Equal, 0);

					// If no shared row was hidden, for instance because it changed after the read
					// above, no copy is inserted and false is returned.
					if (q.ExecuteNonQuery(false, IsolationLevel.Unspecified) == 0)
						return false;

					var insert = InsertQueryBuilder.Create(link, this.Database);

					insert.SetFieldValue(LinkSystemFields.MasterID, masterId);
					insert.SetFieldValue(LinkSystemFields.SlaveID, slaveId);
					insert.SetFieldValue(LinkSystemFields.AddedClientViewID, this.ClientViewId);
					// The context bytes go through the builder's Escape, like the other values
					// written here.
					insert.SetFieldValue(LinkSystemFields.Context, insert.Escape(context));

					insert.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				}
				else
				{
					// This view already has its own row, so only its Context is replaced; the
					// shared row is left unchanged.
					var update = UpdateQueryBuilder.Create(link, this.Database);
					update.SetFieldValue(LinkSystemFields.Context, update.Escape(context));

					update.Where.AddTerm(LinkSystemFields.MasterID, OperationType.Equal, masterId);
					update.Where.AddTerm(LinkSystemFields.SlaveID, OperationType.Equal, slaveId);
					update.Where.AddTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, (int)ReferenceDataObject.States.Normal);
					update.Where.AddTerm(LinkSystemFields.AddedClientViewID, OperationType.Equal, this.ClientViewId);
					update.Where.AddTerm(LinkSystemFields.DeletedClientViewID, OperationType.Equal, 0);

					update.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				}

				// Reached only on the success path; the changes are committed before true is
				// returned.
				session.Commit();
				return true;
			}
		}

		/// <summary>
		/// A null dataCache is replaced by a new empty ReferenceDataCache, so callers may pass
		/// null. Each call also creates a new ParameterGroupsGateway, so group lookups are not
		/// shared between two contexts built by separate calls.
		/// </summary>
		internal BuildersContext CreateBuildersContext(ReferenceDataCache dataCache, ParameterGroupCollection groups = null, ImportContext importContext = null)
		{
			if (dataCache == null)
				dataCache = new ReferenceDataCache();

			var parameterGroupsGateway = new ParameterGroupsGateway(this);

			return new BuildersContext(
				this.Database,
				dataCache,
				this,
				parameterGroupsGateway,
				groups,
				this.Group,
				importContext,
				null);
		}

		/// <summary>
		/// Writes one changed object through UpdateRecordsWriter. By default unlockObject is true,
		/// which the writer receives so the object can be released after saving.
		/// </summary>
		public void UpdateRecord(ReferenceDataObject updatedObjectData, ParameterGroupCollection groups = null, bool unlockObject = true, ImportContext importContext = null, ReferenceDataCache dataCache = null)
		{
			BuildersContext context = this.CreateBuildersContext(dataCache, groups, importContext);
			UpdateRecordsWriter.UpdateRecord(context, updatedObjectData, unlockObject);
		}

		/// <summary>
		/// Batch form of UpdateRecord. It takes no group collection, so the context receives null
		/// for groups.
		/// </summary>
		public void UpdateRecords(ReferenceDataObjectCollection dataObjects, bool unlockObject = true, ImportContext importContext = null, ReferenceDataCache dataCache = null)
		{
			BuildersContext context = this.CreateBuildersContext(dataCache, null, importContext);
			UpdateRecordsWriter.UpdateRecords(context, dataObjects, unlockObject);
		}

		/// <summary>
		/// This method and the other id and Guid lookups below use the passed group when it is not
		/// null and this gateway's Group otherwise, and pass EncryptionSupported along to
		/// RecordsIdReader.
		/// </summary>
		public int GetObjectIdActualByGuid(Guid objectGuid, ParameterGroup group = null)
			=> RecordsIdReader.GetObjectIdActualByGuid(this.Database, group ?? Group, EncryptionSupported, objectGuid);

		public int GetObjectIdByGuid(Guid objectGuid, ParameterGroup group = null)
			=> RecordsIdReader.GetObjectIdByGuid(this.Database, group ?? Group, EncryptionSupported, objectGuid);

		public IDictionary<Guid, int> GetObjectIdsByGuid(IList<Guid> objectGuids, ParameterGroup group = null)
			=> RecordsIdReader.GetObjectIdsByGuid(this.Database, group ?? Group, EncryptionSupported, objectGuids);

		public Guid GetObjectGuidById(int objectId, ParameterGroup group = null)
			=> RecordsIdReader.GetObjectGuidById(this.Database, group ?? Group, EncryptionSupported, objectId);

		public int GetObjectPk(int objectId, int objectVersion, ParameterGroup group = null)
			=> RecordsIdReader.GetObjectPk(this.Database, group ?? Group, EncryptionSupported, objectId, objectVersion);

		public IDictionary<int, Guid> GetObjectGuids(IList<int> objectIds, ParameterGroup group = null)
			=> RecordsIdReader.GetObjectGuids(this.Database, group ?? Group, EncryptionSupported, objectIds);

		/// <summary>
		/// Puts the unlock statements into a new Batch and runs them under the batch name
		/// "UnlockRecord". UnlockRecords does the same for many ids, using the same batch name.
		/// </summary>
		public void UnlockRecord(int objectId)
		{
			var batch = new Batch(this.Database);
			this.BuildUnlockQueryMap(new[] { objectId }, batch);
			batch.Execute("UnlockRecord", IsolationLevel.Unspecified);
		}

		public void UnlockRecords(int[] objectIds)
		{
			var batch = new Batch(this.Database);
			this.BuildUnlockQueryMap(objectIds, batch);
			batch.Execute("UnlockRecord", IsolationLevel.Unspecified);
		}

		/// <summary>
		/// Queues statements that release locks on the given objects: it clears ClientViewId,
		/// removes the objects' Desktop rows and resets extended-parameter locks. For
		/// administrators not subject to checks, it also returns Error-state rows to Normal.
		/// Without the ObjectUnlockReferenceObject right, only locks held by the caller's own
		/// client views are released; with it, locks held by any view are released.
		/// </summary>
		private void BuildUnlockQueryMap(int[] objectIds, Batch batch)
		{
			// Groups with desktop support are not handled by this unlock path and throw.
			if (this.SupportsDesktop)
				throw new InvalidOperationException("Can't unlock object in reference with desktop");

			SelectQueryBuilder query = null;

			// Administrators skip the right check unless AccessRightsChecksAdmins is set, so for
			// them query stays null and every lock is in scope.
			if (!this.Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
			{
				var accessGateway = new AccessGateway(this.Database, this.Session);

				// Only the yes or no answer is needed here, so the out information is discarded.
				if (!accessGateway.IsCommandAllowed(AccessCommandId.ObjectUnlockReferenceObject, this.Group.Key.Id, 0, out _))
				{
					// Subquery with the ids of every client view belonging to this user. It limits
					// both the unlock update and the Desktop deletion to locks this user holds.
					query = SelectQueryBuilder.Create(SystemTables.ClientViews, this.Database);
					query.EncryptionSupported = this.EncryptionSupported;
					query.AddField(Fields.ClientViews.s_ClientViewID);
					query.Where.AddTerm(Fields.ClientViews.UserID, OperationType.Equal, this.UserId);
				}
			}

			// Exactly one of the two conditional terms applies. With no subquery, any row whose
			// ClientViewId is not 0 is unlocked; with a subquery, only rows locked by one of the
			// user's views are unlocked.
			var queryUnlock = UpdateQueryBuilder.Create(this.Group, this.Database)
				.WithOneOfTerm(SystemFields.ObjectId, objectIds)
				.WithTermIf(query == null, SystemFields.ClientViewId, OperationType.NotEqual, 0)
				.WithOneOfTermIf(query != null, SystemFields.ClientViewId, query)
				.SetFieldValue(SystemFields.ClientViewId, 0);

			batch.AddQuery(queryUnlock);

			// Subquery with the ObjectPk of every row carrying one of the given ObjectIds. The
			// Desktop table is keyed by primary key, so these keys select the entries to delete.
			var queryDesktop = SelectQueryBuilder.Create(this.Group, this.Database);
			queryDesktop.EncryptionSupported = this.EncryptionSupported;
			queryDesktop.AddField(SystemFields.ObjectPk)
				.WithOneOfTerm(SystemFields.ObjectId, objectIds);

			// Deletes this group's Desktop entries for those keys, within the same client-view
			// scope as the unlock update.
			var removeDesktop = DeleteQueryBuilder.Create(SystemTables.Desktop, this.Database)
				.WithTerm(Fields.Desktop.GroupID, OperationType.Equal, this.Group.Key.Id)
				.WithTermIf(query == null, Fields.Desktop.ClientViewID, OperationType.NotEqual, 0)
				.WithOneOfTermIf(query != null, Fields.Desktop.ClientViewID, query)
				.WithOneOfTerm(Fields.Desktop.ObjectPK, queryDesktop);

			batch.AddQuery(removeDesktop);

			// Extended parameters are kept apart from the main table and carry their own locks, so
			// their statements come from LockObjectExtParametersQueryBuilder and are merged into
			// the same batch.
			if (this.Group.SupportsExtendedParameters)
			{
				Batch extBatch = LockObjectExtParametersQueryBuilder.Build(this.Database, this.Group, 0, objectIds);
				batch.AddBatch(extBatch);
			}

			// Administrators exempt from checks also repair rows that are unlocked (ClientViewId
			// 0) but in Error state: the state goes back to Normal and LastVersion becomes 1. This
			// statement is queued after the unlock update, so when the batch runs in that order it
			// also matches rows that update has just released.
			if (this.Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins)
			{
				var unlockAsAdmin = UpdateQueryBuilder.Create(this.Group, this.Database)
					.WithOneOfTerm(SystemFields.ObjectId, objectIds)
					.WithTerm(SystemFields.ClientViewId, OperationType.Equal, 0)
					.WithTerm(SystemFields.State, OperationType.Equal, (int)ReferenceDataObject.States.Error)
					.SetFieldValue(SystemFields.State, (int)ReferenceDataObject.States.Normal)
					.SetFieldValue(SystemFields.LastVersion, 1);

				batch.AddQuery(unlockAsAdmin);
			}
		}

		/// <summary>
		/// The objects-instances check is run for this gateway's own Group with adding false,
		/// before DeleteRecordsWriter removes or marks the record as forceDelete directs.
		/// </summary>
		public DeleteOperationResult DeleteRecord(int objectId, bool forceDelete = false, bool checkInstancesReference = false)
		{
			if (checkInstancesReference)
				ReferenceGateway.CheckObjectsInstanceReferences(Database, this.Session, new[] { this.Group.Key.Id }, adding: false);

			return DeleteRecordsWriter.DeleteRecord(this, objectId, forceDelete);
		}

		/// <summary>
		/// Batch delete. Unlike DeleteRecord it runs no objects-instances check.
		/// </summary>
		public DeleteOperationResult DeleteRecords(IReadOnlyCollection<int> objectIds, bool forceDelete = false)
			=> DeleteRecordsWriter.DeleteRecords(this, objectIds, forceDelete);

		/// <summary>
		/// Collects every non-deleted descendant of the given objects and, when the group checks
		/// rights, confirms the user may delete each one. An empty set is returned at once. If some
		/// child is denied, it writes one DeleteReferenceObjectDenied access-log record per denied
		/// id and throws, so nothing reaches the recycle bin.
		/// </summary>
		internal HashSet<int> GetChildObjectsForRecycleBin(IReadOnlyCollection<int> objectIds)
		{
			HashSet<int> childObjects = this.GetRecursionChildObjectIds(this.Group, objectIds, DeletedLoadSettings.NotLoad);

			if (childObjects.Count == 0)
				return childObjects;

			// CheckAccess is a bit mask; only the CheckRights bit decides whether per-object
			// delete rights are checked.
			if ((this.Group.CheckAccess & (int)AccessRightsMode.CheckRights) == (int)AccessRightsMode.CheckRights)
			{
				List<AllowedObjectInfo> allowedObjects = this.AccessGateway.GetAllowedObjects(AccessCommandId.ObjectDelete, this.Group, childObjects, 0, AccessTypeID.Object, false);
				IEnumerable<int> allowedObjectIds = allowedObjects.Select(allowedObject => allowedObject.ObjectId);

				// A difference between the allowed count and the child count is treated as at
				// least one denied child. The denied ids are then found with Except.
				if (allowedObjects.Count != childObjects.Count)
				{
					List<int> denyIds = childObjects.Except(allowedObjectIds).ToList();
					foreach (int id in denyIds)
					{
						var logRecord = new AccessesLogRecord(AccessesLog.AccessesLogEventType.DeleteReferenceObjectDenied, this.Session.UserId, this.Session.HostId, this.Group.Key.Guid, id);

						var writer = new WriterAccessesLogRecord();
						writer.WriteLogRecord(logRecord);
					}
					// With exactly one denied child, its id goes into the message; with more, only
					// the group caption does. For example, 5 children with 3 allowed give two log
					// records and the list message.
					var message = denyIds.Count > 1
						? string.Format(Strings.Texts.NoRightsToDeleteObjectList, this.Group.Caption)
						: string.Format(Strings.Texts.NoRightsToDeleteSingleObject, denyIds[0], this.Group.Caption);

					// The same text is passed twice to Fault.Build.
					throw Fault.Build(FaultType.DeleteReferenceObjectDeniedError, message, message);
				}
			}

			return childObjects;
		}

		/// <summary>
		/// Marks the descendants as deleted by setting DeleteVersion to 1 and recording the changer
		/// and time. It touches only rows with LastVersion 1 and DeleteVersion 0, so earlier
		/// versions and rows already deleted keep their values. The parents are not updated here;
		/// their ids only go to the child-object cache eviction and the deletion notification.
		/// </summary>
		internal void MoveObjectsToRecycleBin(IReadOnlyCollection<int> parentObjectIds, IEnumerable<int> childObjectIds, DateTime now)
		{
			// The id list is split into segments of at most MaxInListItemsCount, so each IN list
			// stays within the database limit. For example, 2500 ids with a limit of 1000 run
			// three updates.
			foreach (IReadOnlyList<int> childObjectIdsPart in childObjectIds.SplitBySegments(this.Database.Features.MaxInListItemsCount))
			{
				var updateChildQuery = UpdateQueryBuilder.Create(this.Group, this.Database)
					.SetQueryName("69487EBE-FD68-4E28-A8D8-B0B30814F733")
					.SetFieldValue(SystemFields.DeleteVersion, 1)
					.SetFieldValue(SystemFields.ChangerId, this.UserId)
					.SetFieldValue(SystemFields.ChangeTime, this.Database.Escape(now))
					.WithOneOfTerm(SystemFields.ObjectId, childObjectIdsPart)
					.WithTerm(SystemFields.LastVersion, OperationType.Equal, 1)
					.WithTerm(SystemFields.DeleteVersion, OperationType.Equal, 0);

				updateChildQuery.ExecuteNonQuery(true, IsolationLevel.Unspecified);
			}

			// Cache eviction and notification happen only after every segment has been updated,
			// and they are keyed by the parent ids, not by the children.
			ChildObjectsCache.RemoveObjectsFromCache(this.Group.Key.Id, parentObjectIds, false);

			CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(this.Database, this.Group.Key.Id, parentObjectIds);
		}

		/// <summary>
		/// Returns only the direct children (one level) of the given objects, reading each segment
		/// in its own DatabaseSession. notDeleted true excludes deleted children; false returns
		/// only deleted ones (DeletedOnly), not all children.
		/// </summary>
		internal List<int> GetChildObjectIds(IReadOnlyCollection<int> objectIds, bool notDeleted)
		{
			var childObjectIds = new List<int>();

			foreach (IReadOnlyList<int> objectIdsPart in objectIds.SplitBySegments(this.Database.Features.MaxInListItemsCount))
			{
				var queryChilds = SelectQueryBuilder.Create(this.Group, this.Database)
					.AddField(SystemFields.ObjectId)
					.WithOneOfTerm(SystemFields.ParentObjectId, objectIdsPart);

				queryChilds.EncryptionSupported = this.EncryptionSupported;

				// Access rights are not checked here (AccessRightsMode.None); desktop filtering
				// follows the group's own SupportsDesktop flag, not this gateway's property.
				this.AddAdditionalTerms(this.Group, null, queryChilds, queryChilds.Where, this.Group.SupportsDesktop, AccessRightsMode.None, notDeleted ? DeletedLoadSettings.NotLoad : DeletedLoadSettings.DeletedOnly, null);

				using (new DatabaseSession(this.Database))
				using (DbDataReader reader = queryChilds.ExecuteReader())
				{
					while (reader.Read())
					{
						childObjectIds.Add(reader.GetInt32(0));
					}
				}
			}

			return childObjectIds;
		}

		/// <summary>
		/// Reads the GetClassUniqueIndexes table function for this group and builds a map from
		/// unique index id to the set of class ids it applies to. Rows with an index id of 0 or
		/// less are skipped. For example, rows (3,10), (3,11) and (0,12) give {3: {10, 11}}.
		/// Duplicate class ids collapse in the HashSet.
		/// </summary>
		internal Dictionary<int, HashSet<int>> GetUniqueIndexClasses()
		{
			var classesUniqueIndexes = new Dictionary<int, HashSet<int>>();

			using (DbDataReader reader = SelectQueryBuilder.Create(this.TabFunc(Functions.GetClassUniqueIndexes, null, this.Group.Key.Id), this.Database)
				.AddField(Fields.GetClassUniqueIndexes.UniqueIndexID)
				.AddField(Fields.GetClassUniqueIndexes.ClassID)
				.ExecuteReader())
			{
				while (reader.Read())
				{
					var uniqueIndexId = reader.GetInt32(0);
					var classId = reader.GetInt32(1);

					if (uniqueIndexId > 0)
					{
						if (!classesUniqueIndexes.TryGetValue(uniqueIndexId, out var classes))
						{
							classes = new HashSet<int>();
							classesUniqueIndexes.Add(uniqueIndexId, classes);
						}
						classes.Add(classId);
					}
				}
			}

			return classesUniqueIndexes;
		}

		/// <summary>
		/// Проверяет, удовлетворяет ли объект уникальным индексам для группы.
		/// </summary>
		/// <param name="data">Объект с данными, которые требуется проверить.</param>
		/// <param name="indexId">Уникальный индекс для проверки.</param>
		/// <returns>Индекс, с которым объект не удовлетворяет уникальности (или null, если объект удовлетворяет всем уникальным индексам).</returns>
		public UniqueIndexCheckError CheckUnique(ReferenceDataObject data, int indexId = 0)
		{
			// Nothing is checked when the object has no class, when the group is neither a
			// Reference nor a Link, or when the group has no indexes. All three cases return null,
			// the same as a passing object.
			if (data.ClassId == 0 ||
				(this.Group.GroupType != ParameterGroupType.Reference && this.Group.GroupType != ParameterGroupType.Link) ||
				this.Group.Indexes.IsNullOrEmpty())
			{
				return null;
			}

			// Prototypes are exempt from uniqueness, except in the system Files group.
			if (data.IsPrototype && this.Group.Key.Guid != SystemParameterGroups.Files)
			{
				return null;
			}

			using (new DatabaseSession(this.Database))
			{
				// A zero indexId means the caller left the choice open; the index is then taken
				// from ParameterGroupUniqueIndexCache for the object's class.
				if (indexId == 0)
				{
					indexId = ParameterGroupUniqueIndexCache.GetUniqueIndexId(this, data.ClassId);
				}

				// A class with no unique index has nothing to violate.
				if (indexId == 0)
				{
					return null;
				}

				// Only the first error is returned; a null result list also yields null.
				List<UniqueIndexCheckError> errors = RecordsCheckUnique.CheckUniqueData(this, indexId, false, data);
				return errors?.FirstOrDefault();
			}
		}

		/// <summary>
		/// Проверяет, удовлетворяют ли объекты уникальным индексам для группы.
		/// </summary>
		/// <param name="objectsData">Объекты с данными, которые требуется проверить.</param>
		/// <returns>Список ошибок нарушения уникальности, если таковые обнаружены.</returns>
		public List<UniqueIndexCheckError> CheckUnique(ICollection<ReferenceDataObject> objectsData)
			=> RecordsCheckUnique.CheckUnique(this, objectsData);

		/// <summary>
		/// Copying is done entirely by RecordsCopy. CreatePrivateFolder relies on its
		/// NewToOldObjectMap and CopiedObjectsByReference results.
		/// </summary>
		public CopyObjectsResult CreateCopy(CopyObjectsParameters parameters)
			=> RecordsCopy.CreateCopy(this, parameters);

		/// <summary>
		/// Возвращает личную папку.
		/// Если личной папки не существует, создает ее.
		/// Если не удалось создать личную папку или у группы нет прототипа личной папки, возвращает null
		/// </summary>
		/// <param name="userId">Идентификатор пользователя, для которого нужно получить личную папку.</param>
		/// <param name="loadSettings">Информация о загружаемых параметрах.</param>
		/// <returns>Найденная или созданная личная папка или null.</returns>
		public ReferenceDataObject GetPrivateFolder(int userId, DataLoadSettings loadSettings)
		{
			// Private folders exist only for groups with a positive PrivateFolderPrototypeId and
			// Simple hierarchy; any other group returns null without touching the database.
			if (this.Group.PrivateFolderPrototypeId <= 0 || this.Group.HierarchyType != ParameterGroupHierarchyType.Simple)
				return null;

			ReferenceDataObject folder = null;

			// The lookup and the creation both run under the lock, so two concurrent calls for the
			// same user cannot both miss the folder and both create one.
			lock (_privateFolderSync)
			{
				using (new DatabaseSession(this.Database))
				{
					var parameterGroupsGateway = new ParameterGroupsGateway(this);
					ParameterGroupCollection allParameterGroups = parameterGroupsGateway.GetParameterGroups(loadSettings);

					var loader = new ReferenceLoadInfo();

					// The caller's DataLoadSettings object is changed: its States list is
					// replaced, so only PrivateFolder-state rows are read, and it stays that way
					// after the call.
					loadSettings.States = new List<ReferenceDataObject.States> { ReferenceDataObject.States.PrivateFolder };
					// The folder is the root-level (ParentObjectId 0) PrivateFolder row owned by
					// userId, read with access checks; Top 1 keeps at most one row.
					SelectQueryBuilder query = ReferenceDataQueryBuilder.Build(this, this.Group, loadSettings, loader, allParameterGroups, 0, AccessRightsMode.CheckRights, true)
						.WithTerm(this.Group, SystemFields.PrivateFolderOwnerId, OperationType.Equal, userId)
						.WithTerm(this.Group, SystemFields.ParentObjectId, OperationType.Equal, 0);
					query.Top = 1;

					var objects = new ReferenceObjectsCollection(4);
					DataObjectReader.Fill(this, query, this.Group, loader, objects, loadSettings, false);

					if (objects.Count > 0)
					{
						// Linked data is loaded only when a folder was found, and the first object
						// read is returned.
						DataObjectReader.GetLinkedData(this, loadSettings, this.Group, allParameterGroups, objects);
						folder = ((List<ReferenceDataObject>)objects.GetObjects())[0];
					}
				}

				if (folder == null)
				{
					// Runs outside the DatabaseSession block but still inside the lock, so
					// creation is serialized as well.
					folder = this.CreatePrivateFolder(userId);
				}
			}

			return folder;
		}

		/// <summary>
		/// Создаёт копию прототипа личной папки.
		/// </summary>
		/// <param name="userId">Идентификатор пользователя, для которого создается личная папка.</param>
		/// <returns>Автообъект с данными созданной личной папки или null, если копирование не удалось.</returns>
		private ReferenceDataObject CreatePrivateFolder(int userId)
		{
			// Copies the prototype with its children but without linked objects, as checked in,
			// with copy settings applied for userId. The root of the copy becomes the folder.
			var parameters = new CopyObjectsParameters
			{
				Mode = CopyObjectsMode.CreateFromPrototype,
				CopyChildren = true,
				CopyLinkedObjects = false,
				ReferenceId = this.Group.Key.Id,
				Objects = new List<int>(1) { this.Group.PrivateFolderPrototypeId },
				CheckedIn = true,
				CopySettingsUserId = userId
			};
			CopyObjectsResult result = this.CreateCopy(parameters);
			// Finds the new object whose source is the prototype. If no such entry exists, or the
			// result has no copies for this group, null is returned.
			KeyValuePair<Guid, int> objectGuid = result.NewToOldObjectMap.FirstOrDefault(key => key.Value == this.Group.PrivateFolderPrototypeId);
			if (objectGuid.Key != Guid.Empty && result.CopiedObjectsByReference.TryGetValue(this.Group.Key.Id, out ReferenceDataObjectCollection copy))
			{
				ReferenceDataObject folder = copy.FirstOrDefault(ro => ro.Key.Guid == objectGuid.Key);
				if (folder != null)
				{
					// All changes after the copy go into one batch: ownership and state for every
					// copied object, the folder state for the root, and system type clearing.
					var batch = new Batch(this.Database);

					UpdateQueryBuilder update = UpdateQueryBuilder.Create(this.Group, this.Database);
					// Editor and changer are rewritten only when the folder is made for someone
					// other than the current user.
					if (userId != this.UserId)
					{
						update.SetFieldValue(SystemFields.EditorId, userId);
						update.SetFieldValue(SystemFields.ChangerId, userId);
					}

					update.SetFieldValue(SystemFields.PrivateFolderOwnerId, userId);
					update.SetFieldValue(SystemFields.ClientViewId, 0);
					update.SetFieldValue(SystemFields.State, (int)ReferenceDataObject.States.Normal);
					// Applies to every object copied into this group, children included: each gets
					// the new owner, is released (ClientViewId 0) and set to Normal state.
					update.WithOneOfTerm(SystemFields.ObjectId, copy.Select(o => o.Key.Id));

					batch.AddQuery(update);

					// Queued after the update above, which set Normal on all copies, so that only
					// the root ends in PrivateFolder state when the batch runs in order.
					update = UpdateQueryBuilder.Create(this.Group, this.Database);
					update.SetFieldValue(SystemFields.State, (int)ReferenceDataObject.States.PrivateFolder);
					update.WithTerm(SystemFields.ObjectId, OperationType.Equal, folder.Key.Id);

					batch.AddQuery(update);

					// Copies that inherited a system type from the prototype tree get it cleared,
					// so the user's folder contains no system objects.
					foreach (ReferenceDataObject ro in copy.Where(ro => ro.SystemType != SystemObjectType.None))
					{
						update = UpdateQueryBuilder.Create(this.Group, this.Database);
						update.SetFieldValue(SystemFields.SystemType, 0);
						update.WithTerm(SystemFields.ObjectId, OperationType.Equal, ro.Key.Id);

						batch.AddQuery(update);
					}

					batch.Execute("CreatePrivateFolder", IsolationLevel.Unspecified);

					// The returned object is patched in memory to match the owner, state and
					// system type written to the database; AuthorId is also set to userId here.
					folder.PrivateFolderOwnerId = folder.AuthorId = folder.EditorId = userId;
					folder.State = ReferenceDataObject.States.PrivateFolder;
					folder.SystemType = SystemObjectType.None;
					return folder;
				}
			}
			return null;
		}

		/// <summary>
		/// Writes parameter values straight into the object's rows, with no version or client-view
		/// filter. Values of this group go to its own table. Values of a TableOneToMany group
		/// directly under this group go to that table, after an insert-select has created any
		/// missing row. Values of any other group are skipped. For example, A in the main group
		/// plus B and C in table T queue: update main (A), insert into T, update T (B, C).
		/// </summary>
		public void SetGlobalValues(int objectId, List<Parameter> values)
		{
			using (new DatabaseSession(this.Database))
			{
				var parameterGroupsGateway = new ParameterGroupsGateway(this);
				var parametersGateway = new ParametersGateway(this);

				Batch batch = new Batch(this.Database);

				Dictionary<int, InsertSelectQueryBuilder> groupsAdded = new Dictionary<int, InsertSelectQueryBuilder>();

				Dictionary<int, UpdateQueryBuilder> queries = new Dictionary<int, UpdateQueryBuilder>();
				foreach (Parameter parameter in values)
				{
					var paramInfo = parametersGateway.GetParameter(parameter.ParameterId);

					ParameterGroup group = this.Group;
					if (paramInfo.GroupId != group.Key.Id)
					{
						group = parameterGroupsGateway.GetParameterGroup(paramInfo.GroupId, true);
						// A parameter whose group is missing, has another master or is not a
						// one-to-many table is dropped without an error.
						if (group == null || group.MasterGroupId != this.Group.Key.Id || group.GroupType != ParameterGroupType.TableOneToMany)
							continue;

						if (!groupsAdded.ContainsKey(paramInfo.GroupId))
						{
							// Built once per table group: it copies ObjectId, ClientViewId,
							// LoadVersion and LastVersion from this object's main rows into that
							// table.
							var insertSelectData = InsertSelectQueryBuilder.Create(this.Table(group), this.Table(this.Group, true), this.Database);
							insertSelectData.EncryptionSupported = this.EncryptionSupported;
							insertSelectData.SetFieldValue(SystemFields.ObjectId, this.Field(this.Group, SystemFields.ObjectId));
							insertSelectData.SetFieldValue(SystemFields.ClientViewId, this.Field(this.Group, SystemFields.ClientViewId));
							insertSelectData.SetFieldValue(SystemFields.LoadVersion, this.Field(this.Group, SystemFields.LoadVersion));
							insertSelectData.SetFieldValue(SystemFields.LastVersion, this.Field(this.Group, SystemFields.LastVersion));

							// The left join with the null test on the table's ObjectId keeps only
							// main rows with no matching table row, so rows that already exist are
							// not duplicated.
							Join join = insertSelectData.Select.AddJoin(this.Table(group, true), JoinType.LeftOuter).JoinWithNoLock();
							join.On.AddTerm(this.Group, SystemFields.ObjectId, OperationType.Equal, group, SystemFields.ObjectId);
							join.On.AddTerm(this.Group, SystemFields.ClientViewId, OperationType.Equal, group, SystemFields.ClientViewId);
							join.On.AddTerm(this.Group, SystemFields.LoadVersion, OperationType.Equal, group, SystemFields.LoadVersion);

							insertSelectData.Select.Where.AddTerm(this.Group, SystemFields.ObjectId, OperationType.Equal, objectId);
							insertSelectData.Select.WhenIsNull(group, SystemFields.ObjectId);

							groupsAdded.Add(paramInfo.GroupId, insertSelectData);

							batch.AddQuery(insertSelectData);
						}
					}

					// One UpdateQueryBuilder per group collects every value for that group. Its
					// position in the batch comes after the group's insert-select, because both
					// are queued in the same pass.
					if (!queries.TryGetValue(paramInfo.GroupId, out var q))
					{
						q = UpdateQueryBuilder.Create(group, this.Database);
						queries.Add(paramInfo.GroupId, q);

						// Filters by ObjectId alone, so every row of the object in that table is
						// updated, whatever its version or client view.
						q.WithTerm(SystemFields.ObjectId, OperationType.Equal, objectId);
						batch.AddQuery(q);
					}

					// Each value is escaped according to its parameter's metadata before it
					// becomes a SET clause.
					q.SetFieldValue(paramInfo, q.Escape(parameter.Value, paramInfo, true, false, false));
				}

				batch.Execute("SetGlobalValues", IsolationLevel.Unspecified);
			}
		}

		/// <summary>
		/// Maps ids to GuidKey pairs, with access rights checked and deleted rows excluded. Ids
		/// that are filtered out or missing are absent from the result, so it may be shorter than
		/// the input and carries no marker for dropped ids.
		/// </summary>
		internal List<GuidKey> GetGuidKeys(ICollection<int> objectIds)
		{
			using (new DatabaseSession(this.Database))
			{
				// The group's table name serves as the explicit alias for both the fields and the
				// extra terms.
				string refTableAlias = this.Group.TableName;

				SelectQueryBuilder query = SelectQueryBuilder.Create(this.Group, refTableAlias, this.Database)
					.AddField(refTableAlias, SystemFields.ObjectId)
					.AddField(refTableAlias, SystemFields.ObjectGuid)
					.WithOneOfTerm(refTableAlias, SystemFields.ObjectId, objectIds);

				query.EncryptionSupported = EncryptionSupported;

				this.AddAdditionalTerms(this.Group, refTableAlias, query, query.Where, this.SupportsDesktop, AccessRightsMode.CheckRights, DeletedLoadSettings.NotLoad, null);

				var result = new List<GuidKey>(objectIds.Count);

				using (DbDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new GuidKey
						{
							Id = reader.GetInt32(0),
							Guid = reader.GetGuid(1)
						});
					}

					return result;
				}
			}
		}

		/// <summary>
		/// Same lookup keyed by Guid. An empty input returns a new empty list without querying.
		/// </summary>
		internal List<GuidKey> GetGuidKeys(ICollection<Guid> objectIds)
		{
			if (objectIds.Count == 0)
				return new List<GuidKey>();

			using (new DatabaseSession(this.Database))
			{
				SelectQueryBuilder query = SelectQueryBuilder.Create(this.Group, this.Database)
					.AddField(SystemFields.ObjectId)
					.AddField(SystemFields.ObjectGuid)
					.WithOneOfTerm(SystemFields.ObjectGuid, objectIds);

				query.EncryptionSupported = EncryptionSupported;

				this.AddAdditionalTerms(this.Group, null, query, query.Where, this.SupportsDesktop, AccessRightsMode.CheckRights, DeletedLoadSettings.NotLoad, null);

				var result = new List<GuidKey>(objectIds.Count);

				using (DbDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new GuidKey
						{
							Id = reader.GetInt32(0),
							Guid = reader.GetGuid(1)
						});
					}

					return result;
				}
			}
		}

		/// <summary>
		/// Adds to mainQuery a recursive CTE and returns a query that selects primary keys from it.
		/// The anchor takes rows of the reference matched by innerTerm; each recursive step adds
		/// the row whose ObjectId is the ParentObjectId of a row already in the CTE, so the CTE
		/// holds the matches and all their ancestors. The returned query keeps those whose
		/// ParentObjectId equals parentObjectID. The result is the items directly under that parent
		/// which are matches or contain matches below them.
		/// </summary>
		public static SelectQueryBuilder BuildSearchChildsQuery(DatabaseGateway database, ClientSessionData session, int referenceID,
			SelectQueryBuilder mainQuery, object innerTerm, int parentObjectID = -1)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(database, session);
			ParameterGroup referenceGroup = parameterGroupsGateway.GetParameterGroup(referenceID, true);

			// A missing reference or main query throws; a reference without Simple hierarchy
			// returns null, and callers must handle that.
			if (referenceGroup == null || mainQuery == null)
				throw new InvalidOperationException();

			if (referenceGroup.HierarchyType != ParameterGroupHierarchyType.Simple)
				return null;

			// Связь для рекурсивного запроса сервреной группы, исключённая из основного запроса
			Join serverGroupLink = null;

			// Поиск по иерархии объектов
			if (parentObjectID < 0)
			{
				// Without an explicit parent, the first id stored in mainQuery's ParentObjectId
				// context item is used, or 0 when there is none.
				IList<int> contextGroup = mainQuery.GetContextItem(SystemFields.ParentObjectId.ToString()) as IList<int>;
				parentObjectID = contextGroup != null && contextGroup.Count > 0 ? contextGroup[0] : 0;
			}

			var levelQuery = mainQuery.FindRecursiveQuery(mainQuery.Table("LevelObjects", true));
			serverGroupLink = mainQuery.GetJoinByAlias("LevelObjectsJoin");

			// если есть табличная функция и она должна работать для серверной группы
			if (levelQuery != null && serverGroupLink != null)
			{
				// исключаем связь с серверной группой
				serverGroupLink.Enabled = false;
			}

			// Without a session the client view is taken as 0, and the view conditions below
			// compare against 0.
			int clientViewId = session != null ? session.ClientViewId : 0;
			var execQuery = SelectQueryBuilder.Create("%%AutoAlias%%", database);

			// The alias assigned to execQuery is read back and reused as the CTE name, so the
			// outer select, the CTE and the recursive join all refer to the same name.
			var levelObjectsRefAlias = execQuery.TableName;

			// выборка объектов первого уровня
			execQuery
				.AddField(execQuery.Field(levelObjectsRefAlias, SystemFields.ObjectPk))
				.WithTerm(execQuery.Field(SystemFields.ParentObjectId), OperationType.Equal, execQuery.Escape(parentObjectID));

			// The CTE is registered on mainQuery, which must therefore emit it; the returned
			// execQuery only reads from it.
			var recursiveQuery = new CTEQueryBuilder(levelObjectsRefAlias, execQuery);
			mainQuery.AddRecursiveQuery(recursiveQuery);

			recursiveQuery
				.AddField(SystemFields.ObjectPk)
				.AddField(SystemFields.ParentObjectId)
				.AddField(SystemFields.State)
				.AddField(SystemFields.DeleteVersion)
				.AddField(SystemFields.ClientViewId)
				.AddField(SystemFields.LastVersion);

			// выборка первого уровня для рекурсивного запроса
			SelectQueryBuilder firstSelect = recursiveQuery.RecursiveUnion.AddSelect(referenceGroup, "ref");
			// Second member of the recursive union: the reference read as "parent", joined below
			// to CTE rows as "child".
			SelectQueryBuilder recursiveSelect = recursiveQuery.RecursiveUnion.AddSelect(referenceGroup, "parent");

			// выборка потомков для рекурсивного запроса
			recursiveSelect.AddJoin(string.Format(CultureInfo.InvariantCulture, "{0} {1}", levelObjectsRefAlias, "child"), JoinType.Inner)
				.On.AddTerm(recursiveSelect.Field("child", SystemFields.ParentObjectId), OperationType.Equal, recursiveSelect.Field("parent", SystemFields.ObjectId));

			// Формируем поля для выборки в рекурсивном запросе: 1 уровень
			firstSelect
				.AddField("ref", SystemFields.ObjectPk, SystemFields.ObjectPk.ToString())
				.AddField("ref", SystemFields.ParentObjectId, SystemFields.ParentObjectId.ToString())
				.AddField("ref", SystemFields.State, SystemFields.State.ToString())
				.AddField("ref", SystemFields.DeleteVersion, SystemFields.DeleteVersion.ToString())
				.AddField("ref", SystemFields.ClientViewId, SystemFields.ClientViewId.ToString())
				.AddField("ref", SystemFields.LastVersion, SystemFields.LastVersion.ToString());

			// Если можно использовать ограничения, то используем те, которые были переданы
			if (innerTerm is SelectQueryBuilder query)
				firstSelect.Where.AddOneOfTerm("ref", SystemFields.ObjectPk, query);
			else if (innerTerm is IEnumerable<int> item)
				firstSelect.Where.AddOneOfTerm("ref", SystemFields.ObjectPk, item);

			// Условия для последующих объектов
			firstSelect.Where.AddTerm(firstSelect.Field("ref", SystemFields.State), OperationType.Equal, firstSelect.Escape(0));

			// Условия на первый уровень рекурсивного запроса
			TermBlock block1Level = firstSelect.Where.AddBlock(LogicalOperatorType.Or);

			// объекты могут быть экстернальными тогда, когда они используются в быстрых ссылках справочника (ссылки на одноименный в других БД)
			// если это ссылка на такой объект, то не проверяем ни один из системных атрибутов, только глобальный идентификатор
			TermBlock blockExternalTypesTerms = block1Level.AddBlock(LogicalOperatorType.And);

			// For example, with clientViewId 5: a row with LastVersion 1, ClientViewId 0 and
			// DeleteVersion 0 passes this block; a row with LastVersion 0 and ClientViewId 5
			// passes the next one; a row with LastVersion 0 held by view 3 passes neither.
			blockExternalTypesTerms.AddTerm(firstSelect.Field("ref", SystemFields.LastVersion), OperationType.Equal, firstSelect.Escape(1));
			blockExternalTypesTerms.AddTerm(firstSelect.Field("ref", SystemFields.ClientViewId), OperationType.NotEqual, firstSelect.Escape(clientViewId));
			blockExternalTypesTerms.AddTerm(firstSelect.Field("ref", SystemFields.DeleteVersion), OperationType.Equal, firstSelect.Escape(0));

			TermBlock blockNormalTypesTerms = block1Level.AddBlock(LogicalOperatorType.And);
			// Working copies count only when they belong to the current client view.
			blockNormalTypesTerms.AddTerm(firstSelect.Field("ref", SystemFields.LastVersion), OperationType.Equal, firstSelect.Escape(0));
			blockNormalTypesTerms.AddTerm(firstSelect.Field("ref", SystemFields.ClientViewId), OperationType.Equal, firstSelect.Escape(clientViewId));

			// выборка потомков для рекурсивного запроса
			// Формируем поля для выборки в рекурсивном запросе: $bX$ уровень
			recursiveSelect
				.AddField("parent", SystemFields.ObjectPk, SystemFields.ObjectPk.ToString())
				.AddField("parent", SystemFields.ParentObjectId, SystemFields.ParentObjectId.ToString())
				.AddField("parent", SystemFields.State, SystemFields.State.ToString())
				.AddField("parent", SystemFields.DeleteVersion, SystemFields.DeleteVersion.ToString())
				.AddField("parent", SystemFields.ClientViewId, SystemFields.ClientViewId.ToString())
				.AddField("parent", SystemFields.LastVersion, SystemFields.LastVersion.ToString());

			// Условия на каждый уровень рекурсивного запрса: не удаленные && последняя версия
			TermBlock blockRecursiveTerms = recursiveSelect.Where.AddBlock(LogicalOperatorType.Or);

			// объекты могут быть экстернальными тогда, когда они используются в быстрых ссылках справочника (ссылки на одноименный в других БД)
			// если это ссылка на такой объект, то не проверяем ни один из системных атрибутов, только глобальный идентификатор
			TermBlock blockRecursiveExternalTypesTerms = blockRecursiveTerms.AddBlock(LogicalOperatorType.And);

			// The recursive step applies the same two version and view blocks to each ancestor,
			// but not the State test used in the anchor.
			blockRecursiveExternalTypesTerms.AddTerm(recursiveSelect.Field("parent", SystemFields.LastVersion), OperationType.Equal, recursiveSelect.Escape(1));
			blockRecursiveExternalTypesTerms.AddTerm(recursiveSelect.Field("parent", SystemFields.ClientViewId), OperationType.NotEqual, recursiveSelect.Escape(clientViewId));
			blockRecursiveExternalTypesTerms.AddTerm(recursiveSelect.Field("parent", SystemFields.DeleteVersion), OperationType.Equal, recursiveSelect.Escape(0));

			TermBlock blockRecursiveNormalTypesTerms = blockRecursiveTerms.AddBlock(LogicalOperatorType.And);
			blockRecursiveNormalTypesTerms.AddTerm(recursiveSelect.Field("parent", SystemFields.LastVersion), OperationType.Equal, recursiveSelect.Escape(0));
			blockRecursiveNormalTypesTerms.AddTerm(recursiveSelect.Field("parent", SystemFields.ClientViewId), OperationType.Equal, recursiveSelect.Escape(clientViewId));

			// Результат поиска по её объекту
			return execQuery;
		}

		/// <summary>
		/// Same query with the parent fixed at 0, so the result is the root-level items that are
		/// matches or ancestors of matches.
		/// </summary>
		public static SelectQueryBuilder BuildSearchParentsQuery(DatabaseGateway database, ClientSessionData session, int referenceID,
			SelectQueryBuilder mainQuery, object innerTerm)
				=> BuildSearchChildsQuery(database, session, referenceID, mainQuery, innerTerm, 0);

		/// <summary>
		/// Resolves the relation Guids to groups, keeps only the links among them, and checks by
		/// their ids.
		/// </summary>
		public bool ObjectHasLinkGuid(int objectID, bool loadDeleted, IEnumerable<Guid> relations)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(this);
			ParameterGroupCollection allGroups = parameterGroupsGateway.GetParameterGroups(relations, false, false, true, true, false);
			return this.ObjectHasLink(objectID, loadDeleted, allGroups.GetLinks().ConvertAll(l => l.Key.Id));
		}

		/// <summary>
		/// Asks the database's ObjectHasLink routine whether the object has any link among the
		/// given relation ids, for this group, this client view and the deleted-rows choice. Each
		/// supported server takes the id list in its own way; other servers throw
		/// NotSupportedException.
		/// </summary>
		public bool ObjectHasLink(int objectID, bool loadDeleted, IEnumerable<int> relations)
		{
			Query query = null;

			if (this.Database.DatabaseServer == DatabaseServerType.Oracle)
			{
				// Oracle calls the routine as a function in a SELECT, with the ids written as an
				// array literal whose type name carries the database user name.
				string arrayStatement = OracleExtensions.GetAsArray(relations, this.Database.UserName, "T_TableNumbers");

				query = SelectQueryBuilder.Create(this.Database)
					.AddField(this.Database.Naming.GetFunction(StoredProcedures.ObjectHasLink, this.Group.Key.Id, objectID, this.ClientViewId, loadDeleted ? 1 : 0, arrayStatement));
			}
			else if (this.Database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				DbParameter parameter = null;

				// SQL Server runs it as a stored procedure, with the ids passed as a table-valued
				// parameter of type xRefsIntArrayTable.
				DataTable xrefsIntArray = LinkInheritedAccessHelper.CreateXrefsIntArrayTable(relations);

				parameter = this.Database.ValuesManager.CreateParameter(
					ParameterTypeId.Array, -1, xrefsIntArray, false, ParameterTypeId.Array, false, typeof(SystemTypes.SqlServer.xRefsIntArrayTable).Name);

				query = new RawQuery(
					this.Database,
					this.Database.Naming.GetProcedure(StoredProcedures.ObjectHasLink, this.Group.Key.Id, objectID, this.ClientViewId, loadDeleted ? 1 : 0, parameter.ParameterName));

				query.Parameters.Add(parameter);
			}
			else if (this.Database.DatabaseServer == DatabaseServerType.PostgreSql)
			{
				// PostgreSQL calls the function in a SELECT, with the ids written as an int array
				// literal.
				string arrayStatement = PostgreSqlExtensions.GetAsArray(relations, "int");

				query = SelectQueryBuilder.Create(this.Database)
					.AddField(this.Database.Naming.GetFunction(StoredProcedures.ObjectHasLink, this.Group.Key.Id, objectID, this.ClientViewId, loadDeleted ? 1 : 0, arrayStatement));
			}
			else
			{
				throw new NotSupportedException("ObjectHasLink");
			}

			// Any positive result counts as having a link.
			return query.ExecuteInt(true) > 0;
		}

		/// <summary>
		/// Ordering changes are done by RecordsMove; each returns the new orders it produced.
		/// </summary>
		public List<NewObjectOrder> MoveObject(int objectId, bool? up, int oldParentId = 0)
			=> RecordsMove.MoveObject(this, objectId, up, oldParentId);

		public List<NewObjectOrder> SwapObjectOrders(int firstObjectId, int secondObjectId)
			=> RecordsMove.SwapObjectOrders(this, firstObjectId, secondObjectId);

		public List<NewObjectOrder> MoveObjects(IList<int> objectIds, int order)
			=> RecordsMove.MoveObjects(this, objectIds, order);

		/// <summary>
		/// Gives the listed objects a new owner. Users other than administrators, and
		/// administrators when AccessRightsChecksAdmins is set, need the ObjectChangeOwner right
		/// and get a ChangeObjectOwnerDeniedError without it. Previous owners are read before
		/// anything changes; all updates run in one batch after the access cache is cleared; then
		/// DisableBrokenCredentials receives the previous owner ids.
		/// </summary>
		public void SetObjectsOwner(int[] objects, int user)
		{
			// Stays null for administrators who skip the check, so the employee and credential
			// updates below are not queued for them.
			List<AllowedObjectInfo> allowedObjectInfos = null;

			if (!this.Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
			{
				var accessGateway = new AccessGateway(this.Database, this.Session);

				if (!accessGateway.IsCommandAllowed(AccessCommandId.ObjectChangeOwner, this.Group, objects, out allowedObjectInfos))
				{
					var message = string.Format(Strings.Texts.SetObjectsOwnerDenied, this.Group.Caption);

					throw Fault.Build(FaultType.ChangeObjectOwnerDeniedError, message, message);
				}
			}

			var logChangeOwnerGateway = new DataLogWriteAccessGateway(this);
			var batch = new Batch(this.Database);

			// Holds the distinct previous owner ids. They are read inside the session before the
			// batch runs, so they reflect values from before the change.
			var broken = new HashSet<int>();

			using (this.Database.CreateSession())
			{//обрабатываем объекты группами по 100
				// Parts of 100 ids: for example, 250 objects give parts of 100, 100 and 50, each
				// with one owner read, one update and one log call.
				foreach (var part in objects.SplitBySegments(100))
				{
					broken.AddRange(
						SelectQueryBuilder.Create(this.Group, this.Database)
							.Distinct()
							.AddField(SystemFields.OwnerId)
							.WithOneOfTerm(SystemFields.ObjectId, part)
							.Get<List<int>>());

					FieldValuesQueryBuilder query = UpdateQueryBuilder.Create(this.Group, this.Database)
						.WithOneOfTerm(SystemFields.ObjectId, part)
						.SetFieldValue(SystemFields.OwnerId, user);

					batch.AddQuery(query);
					// Employee and credential are written only when the table has an EmployeeId
					// column and the access check returned entries with a positive CredentialId
					// and OnBehalfOf that belong to this part.
					if (!allowedObjectInfos.IsNullOrEmpty() && TableColumnsExistCache.Instance.CheckColumnExists(this.Database, this.Group.TableName, SystemFields.EmployeeId, true))
					{
						foreach (AllowedObjectInfo allowedObject in allowedObjectInfos.Where(allowedObject => allowedObject.CredentialId > 0 && allowedObject.OnBehalfOf > 0 && part.Contains(allowedObject.ObjectId)))
						{
							query = UpdateQueryBuilder.Create(this.Group, this.Database)
								.WithTerm(SystemFields.ObjectId, OperationType.Equal, allowedObject.ObjectId)
								.SetFieldValue(SystemFields.EmployeeId, allowedObject.OnBehalfOf)
								.SetFieldValue(SystemFields.CredentialId, allowedObject.CredentialId);

							batch.AddQuery(query);
						}
					}

					// The owner change is logged per part while the queries are still only queued;
					// the batch runs after the loop.
					logChangeOwnerGateway.LogChangeOwner(this.Group.Key.Id, part, user);
				}
			}

			// Cached access rights are cleared before the batch runs.
			AccessCache.Instance.ClearAccessRights();

			batch.Execute(null, IsolationLevel.Unspecified);

			// Runs after the batch, using the owners read before the change.
			AccessGateway.DisableBrokenCredentials(this.Database, broken);
		}

		/// <summary>
		/// Проверяет объекты, на ссылки, с типом объекта "Объект-экземпляр".
		/// Создает исключение в случае ссылок на объекты этого типа.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="session">Сессия клиента.</param>
		/// <param name="groupsIds">Группы, объекты которых необходимо проверить.</param>
		public static void CheckObjectsInstanceReferences(DatabaseGateway database, ClientSessionData session, IEnumerable<int> groupsIds, bool adding)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(database, session);
			var issues = parameterGroupsGateway.GetParameterGroups(groupsIds, false, true, true, false)
				.Where(x => x.IsObjectsInstancesImpl)
				.Select(x => x.Caption);
			// issues is a deferred query over the fetched groups; Any, Count and Join each run it
			// again over the same collection.
			if (issues.Any())
			{
				string message = issues.Count() == 1
					? (adding ? Strings.Texts.CannotAddObjectsToSingleObjectInstanceReferenceErrorMessage : Strings.Texts.CannotDeleteObjectsFromSingleObjectInstanceReferenceErrorMessage)
					: (adding ? Strings.Texts.CannotAddObjectsToMultipleObjectInstanceReferenceErrorMessage : Strings.Texts.CannotDeleteObjectsFromMultipleObjectInstanceReferenceErrorMessage);
				throw new SelroLia.DOCs.RPC.Exceptions.ServiceDetailException(
					FaultType.ObjectInstancesReferenceError.EnumToString(),
					new StringErrorData(string.Format(message, string.Join(", ", issues))));
			}
		}

		/// <summary>
		/// Delegates to RecordClassReader with this gateway.
		/// </summary>
		public IReadOnlyCollection<IGrouping<int, int>> GetRecordsClassesIds(IReadOnlyCollection<int> recordsIds)
			=> RecordClassReader.GetRecordsClassesIds(this, recordsIds);

		/// <summary>
		/// Shows the group in debugger views and logs.
		/// </summary>
		public override string ToString()
			=> $"ReferenceGateway: {this.Group}";
	}
}
