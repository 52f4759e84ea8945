/*
 * Checks in a packet of objects edited on a client's desktop. For each requested group it walks
 * the group's table and link subtree and runs per-group batches that make edited rows actual,
 * finalise link rows and record the rows under one shared changelist. It queues error-state
 * clearing and desktop-row deletion into two batches that run only after every group is done. When
 * nothing changed, the changelist is removed and the call returns an empty list or throws.
 * Afterwards it writes the data log, invalidates caches, repairs hierarchy links and
 * logical-object GUIDs, can check the objects out again, and raises events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Desktop;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.ServerEvents;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Runs a desktop check-in for one client session; the connection mode chosen at construction
	/// decides whether each phase of a check-in works on its own cloned connection.
	/// </summary>
	public sealed class DesktopCheckInGateway : DesktopBaseGateway
	{
		/// <summary>
		/// When true, each phase clones Database and disposes the clone in a finally block; when
		/// false, every phase reuses Database and nothing is disposed here. The public constructor
		/// passes true.
		/// </summary>
		private readonly bool _cloneConnection;

		/// <summary>Инициализирует новый экземпляр класса DesktopCheckInGateway</summary>
		/// <param name="database">Данные необходимые для работы с БД</param>
		/// <param name="session">Данные клиентской сессии</param>
		public DesktopCheckInGateway(DatabaseGateway database, ClientSessionData session)
			: this(database, session, true)
		{
		}

		/// <summary>
		/// Overload that chooses the connection mode; the public constructor always selects
		/// cloning.
		/// </summary>
		internal DesktopCheckInGateway(DatabaseGateway database, ClientSessionData session, bool cloneConnection)
			: base(database, session)
		{
			_cloneConnection = cloneConnection;
		}

		/// <summary>
		/// Wraps the comment in CheckInParameters and leaves every other setting, including
		/// KeepCheckedOut, at its default value.
		/// </summary>
		public List<GroupObjects<ReferenceDataObject>> CheckIn(PacketOperationInfo info, string comment)
		{
			return CheckIn(info, new CheckInParameters {CheckinComment = comment});
		}

		/// <summary>
		/// Returns the checked-in objects grouped by reference. With throwOnEmptyObjects false, a
		/// check-in that changes no rows yields an empty list instead of a CheckInError fault. The
		/// context only affects which objects get their hierarchy links re-evaluated.
		/// </summary>
		public List<GroupObjects<ReferenceDataObject>> CheckIn(
			PacketOperationInfo checkedInGroups,
			CheckInParameters checkInParameters,
			bool throwOnEmptyObjects = true,
			SelroLia.DOCs.DatabaseObjects.Import.ImportContext? context = null)
		{
			// Top-level group IDs named in the packet; an empty packet is rejected before any
			// connection is cloned or any changelist is created.
			var checkinGroupsIds = checkedInGroups.GetParameterGroups();
			if (checkinGroupsIds.IsEmpty())
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.ListOfReferenceIdsCannotBeEmpty);

			var groupsGateway = new ParameterGroupsGateway(this);

			// Per group, the object IDs whose desktop rows were confirmed as checked in;
			// CheckInParameterGroup fills it, and it later drives the data log and the returned
			// object list.
			var referenceObjectKeys = new ParameterGroupsWithIdentifiers<int>();
			// Cache invalidations gathered while groups are processed; they run near the end,
			// after the database work and after the optional re-checkout.
			var cacheValidateActions = new List<Action>(16);

			// Zero means no changelist exists yet; the first group processed creates one, and
			// every later group reuses it through the ref parameter.
			int changelistId = 0;
			// Summed from each group's main batch; at this stage it is used only to detect a
			// check-in that changed nothing.
			int affectedRowsCount = 0;

			DatabaseGateway clearErrorStateDatabase = null;
			DatabaseGateway desktopDeleteDatabase = null;
			DatabaseGateway changelistDatabase = null;
			try
			{
				// Three roles get separate connections: clearing error states, deleting desktop
				// rows, and removing an unused changelist. In shared mode all three refer to
				// Database, and the finally block leaves it open.
				if (_cloneConnection)
				{
					clearErrorStateDatabase = Database.Clone();
					desktopDeleteDatabase = Database.Clone();
					changelistDatabase = Database.Clone();
				}
				else
				{
					clearErrorStateDatabase = Database;
					desktopDeleteDatabase = Database;
					changelistDatabase = Database;
				}

				// These two batches are only filled inside the loop and executed after it, so
				// error states and desktop rows are touched only through queries that were
				// narrowed to confirmed object keys.
				var clearErrorStateBatch = new Batch(clearErrorStateDatabase);
				var desktopDeleteBatch = new Batch(desktopDeleteDatabase);

				var hasCheckedInData = false;
				// Each group is processed in full, with its own batches executed, before the next
				// group starts; all groups share the changelist ID, the row counter and the two
				// deferred batches.
				foreach (int checkinGroupId in checkinGroupsIds)
				{
					if (CheckInParameterGroup(
							groupsGateway,
							checkinGroupId,
							checkedInGroups,
							checkInParameters.CheckinComment,
							checkInParameters.KeepCheckedOut,
							clearErrorStateBatch,
							desktopDeleteBatch,
							ref changelistId,
							ref affectedRowsCount,
							referenceObjectKeys,
							cacheValidateActions,
							throwOnEmptyObjects)
						)
					{
						hasCheckedInData = true;
					}
				}

				// The changelist was committed in its own session when it was created, so it
				// persists even if no rows changed; it is deleted here before the empty result is
				// reported.
				if (changelistId != 0 && affectedRowsCount == 0)
				{
					DeleteQueryBuilder deleteChangelistQuery = DeleteQueryBuilder.Create<SystemTables>(SystemTables.Changelists, changelistDatabase)
						.WithTerm(Fields.Changelists.PK, OperationType.Equal, changelistId);

					ServerRequest.Execute(() => deleteChangelistQuery.ExecuteNonQuery(), RequestHandler.Retry(changelistDatabase, 4, 4000));
					return !throwOnEmptyObjects
						? new List<GroupObjects<ReferenceDataObject>>()
						: throw Fault.Build(FaultType.CheckInError);
				}

				if (!hasCheckedInData)
				{
					return !throwOnEmptyObjects
						? new List<GroupObjects<ReferenceDataObject>>()
						: throw Fault.Build(FaultType.CheckInError);
				}

				// The counter is reused: from here it counts only rows touched by the deferred
				// batches, and that count decides the final empty-result check.
				affectedRowsCount = 0;

				// Runs every queued error-state, handler-removal and access-reset query as one
				// batch named CheckIn, under a retry handler bound to that batch's connection.
				ServerRequest.Execute(() => { return affectedRowsCount = clearErrorStateBatch.Execute("CheckIn"); }, RequestHandler.Retry(clearErrorStateDatabase, 4, 4000));

				// Desktop deletions run one query at a time, each under its own retry handler, and
				// their row counts are added to the total.
				foreach (var batchQuery in desktopDeleteBatch)
				{
					int deletedRowsCount = 0;
					ServerRequest.Execute(
						() => { return deletedRowsCount = batchQuery.Query.ExecuteNonQuery(true); },
						RequestHandler.Retry(desktopDeleteDatabase, 4, 4000));
					affectedRowsCount += deletedRowsCount;
				}

				// A zero total here means no error state was cleared and no desktop row was
				// deleted, even if the per-group batches did change rows.
				if (affectedRowsCount == 0)
				{
					return !throwOnEmptyObjects
						? new List<GroupObjects<ReferenceDataObject>>()
						: throw Fault.Build(FaultType.CheckInError);
				}
			}
			finally
			{
				// Only clones are disposed; in shared mode the three variables refer to Database,
				// which the steps after this block still use.
				if (_cloneConnection)
				{
					clearErrorStateDatabase?.Dispose();
					desktopDeleteDatabase?.Dispose();
					changelistDatabase?.Dispose();
				}
			}

			// IDs of the groups that had at least one desktop row confirmed as checked in.
			var changelistObjects = referenceObjectKeys.ParameterGroupIds;
			var dataLogCheckinGateway = new DataLogWriteCheckinGateway(this);
			var dataLogCheckinParameters = new DataLogCheckinParameters(checkInParameters);
			dataLogCheckinGateway.LogPacketOperationInfo(checkedInGroups, changelistObjects, dataLogCheckinParameters);

			// Iterates over every group and object named in the packet, including those that
			// referenceObjectKeys did not record.
			foreach (int referenceId in checkedInGroups.GetParameterGroups())
			{
				var referenceObjects = checkedInGroups.GetGroupObjects(referenceId, true);

				// A foreach variable is a fresh variable in each iteration, so each queued lambda
				// removes the objects of its own group.
				cacheValidateActions.Add(() => ChildObjectsCache.RemoveObjectsFromCache(referenceId, referenceObjects, false));
				// The cached-object manager drops these objects at once, while the child-objects
				// cache removal waits in the deferred list.
				CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(Database, referenceId, referenceObjects);

				foreach (var referenceObjectId in referenceObjects)
				{
					// Sends one Changed notification per object, tagged with this client's view
					// ID; the object ID fills two argument positions.
					NotificationManager.Notify(NotificationType.Objects, referenceId, referenceObjectId, referenceObjectId, ChangeType.Changed, ClientViewId);
				}
			}

			// Builds the result from the recorded keys and the packet's load map; the two steps
			// that follow read this list, and the second one also writes to its objects.
			var updatedGroups = MakeObjectsList(referenceObjectKeys, checkedInGroups.LoadParametersMap);
			UpdateHierarchyLinksState(groupsGateway, updatedGroups, context);
			// Sets PrevLogicalObjectGuid on objects in updatedGroups before a re-checkout can
			// replace that list; with KeepCheckedOut, the list that is returned comes from the
			// checkout.
			ProcessLogicalObjectGuidChanging(groupsGateway, updatedGroups);

			// With KeepCheckedOut the same packet is checked out again with standard parameters,
			// and the checkout's result replaces updatedGroups.
			if (checkInParameters.KeepCheckedOut)
			{
				var checkOutGateway = new DesktopCheckOutGateway(this);
				var checkoutParameters = CheckOutParameters.CreateStandard(false);
				updatedGroups = checkOutGateway.CheckOut(checkedInGroups, checkoutParameters);
			}

			// The deferred cache removals run here, after all database work and after any
			// re-checkout.
			cacheValidateActions.ForEach((action) => action.Invoke());
			// Events carry each object's source version when the objects were checked out again,
			// and the checked-in version otherwise.
			RaiseServerEvents(updatedGroups, checkInParameters.KeepCheckedOut);

			// Gateway events are published per packet group, and only when the bus reports that it
			// can publish.
			if (GatewayEventBus.CanPublish())
			{
				PublishCheckedInEvents(checkedInGroups);
			}

			return updatedGroups;
		}

		/// <summary>
		/// Publishes one ObjectCheckedInEventArgs for each group in the packet; all of them share a
		/// single event context built from this gateway.
		/// </summary>
		private void PublishCheckedInEvents(PacketOperationInfo checkedInGroups)
		{
			var context = new GatewayEventContext(this);

			foreach (var groupIdWithObjects in checkedInGroups.Objects)
			{
				PublishCheckedInEvent(
					groupIdWithObjects.Key,
					groupIdWithObjects.Value,
					context
				);
			}
		}

		private static void PublishCheckedInEvent(
			int groupId,
			HashSet<int> objects,
			GatewayEventContext context
		)
		{
			GatewayEventBus.Publish(
				new ObjectCheckedInEventArgs(
					groupId,
					objects
				),
				context
			);
		}

		/// <summary>
		/// Processes one requested group and its subtree. Per-subgroup batches run immediately.
		/// Error-state and desktop-delete queries go into the shared batches and are later narrowed
		/// to object keys read back after the update, or dropped. The method returns true whenever
		/// it completes; failures surface as exceptions.
		/// </summary>
		private bool CheckInParameterGroup(
			ParameterGroupsGateway groupsGateway,
			int referenceId,
			PacketOperationInfo info,
			string comment,
			bool keepCheckedOut,
			Batch clearErrorStateBatch,
			Batch desktopDeleteBatch,
			ref int changelistId,
			ref int totalRowCount,
			ParameterGroupsWithIdentifiers<int> referenceObjectKeys,
			List<Action> childObjectCacheValidateActions,
			bool throwOnEmptyObjects
		)
		{
			int checkInRowsCount = 0;

			// MaxRowsPerInsert is the segment length for update and insert statements;
			// MaxInListItemsCount is the segment length for IN lists in reads and in remark
			// deletion.
			var databaseFeatures = Database.Features;
			int maxSegmentLength = databaseFeatures.MaxRowsPerInsert;
			int maxInnerSegmentLength = databaseFeatures.MaxInListItemsCount;

			// An unknown reference ID is rejected before this call creates a changelist.
			var group = groupsGateway.GetParameterGroupTree(referenceId, LoadChildParameterGroupsMode.All, false);
			if (group.IsEmpty())
				throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Texts.ReferenceNotFoundFormat, referenceId));

			// Narrows the tree to the groups that are relevant to the packet's objects; the loop
			// below walks the narrowed result.
			group = GetParameterGroupsForObjects(referenceId, info, groupsGateway, group);

			// The changelist is created once per check-in and committed in its own session, so its
			// ID is committed before any later batch refers to it, including batches on cloned
			// connections.
			if (changelistId == 0)
			{
				using (var session = new DatabaseSession(Database))
				{
					changelistId = BuildAddChangelistQuery(comment, groupsGateway).ExecuteInt();
					session.Commit();
				}
			}

			// Maps a group ID to the object IDs being checked in for that group. A child table
			// looks up its master group here, so the master must come earlier in the tree order or
			// the child finds nothing.
			var addedLinkParents = new Dictionary<int, HashSet<int>>();
			// Maps a group ID to object IDs whose other actual rows are reset further down; for
			// the root group both maps hold the very same HashSet instance.
			var notEditableLinkParents = new Dictionary<int, HashSet<int>>();

			// One entry per root-group segment: the queued clear-error query, the queued desktop
			// delete, and the term blocks used to narrow them. Entries are read back by their
			// position in segment order.
			var allDeletedQueriesInfo = new List<(BatchQuery clearErrorQuery, BatchQuery deleteQuery, List<(string, TermBlock)> privList)>();

			foreach (var parameterGroup in group)
			{
				// Inactive groups are skipped, as are groups that are neither tables nor links
				// other than search-query links.
				if (parameterGroup.ActivityStatus != GroupActivityStatus.Normal)
					continue;

				if (!(parameterGroup.IsTable || parameterGroup.IsLink && parameterGroup.LinkType != LinkType.SearchQuery))
					continue;

				// added holds object IDs and addedRowIds holds row keys. Only the root and
				// child-table branches fill them, so a link group always stops at the empty check
				// further down.
				var added = new HashSet<int>();
				var addedRowIds = new List<int>();
				var notEditable = new HashSet<int>();
				int masterGroupId = parameterGroup.MasterGroupId;
				int slaveGroupId = parameterGroup.SlaveGroupId;

				if (parameterGroup.Key.Id == referenceId)
				{
					// For the root group, the objects come straight from the packet and are
					// registered in both maps once.
					added = info.GetGroupObjects(referenceId, true);
					if (added.Count > 0 && addedLinkParents.ContainsKey(referenceId) == false)
					{
						// добавляем основные объекты
						addedLinkParents.Add(referenceId, added);
						notEditableLinkParents.Add(referenceId, added);

						// For a hierarchical reference with the child cache enabled, the parents
						// needed for restore are gathered together with the objects. They are
						// dropped from the cached-object manager now and from the child cache
						// later, through the deferred list.
						if (ChildObjectsCache.Enabled && parameterGroup.HierarchyType != ParameterGroupHierarchyType.None)
						{
							var referenceGateway = new ReferenceGateway(groupsGateway, parameterGroup);
							var allObjectIds = ObjectsCacheReader.GetParentIdsForRestore(referenceGateway, added, false);
							allObjectIds.AddRange(added);

							childObjectCacheValidateActions.Add(() => ChildObjectsCache.RemoveObjectsFromCache(referenceId, allObjectIds, false));
							CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(Database, referenceId, allObjectIds);
						}
					}
				}
				else if (parameterGroup.IsTable && parameterGroup.GroupType != ParameterGroupType.HierarchyTable)
				{
					var masterGroup = groupsGateway.GetParameterGroup(masterGroupId, true);
					if (masterGroup != null)
					{
						if (addedLinkParents.TryGetValue(masterGroup.Key.Id, out var masterLinkedObjectIds) && masterLinkedObjectIds.Count > 0)
						{
							// Reads, in IN-list sized parts, the distinct object IDs and row keys
							// of this table's rows that join master rows in the same client view
							// and version whose ActualVersion is non-zero. Link-type groups join
							// on MasterObjectID instead of ObjectID.
							foreach (IReadOnlyList<int> masterLinksIdPart in masterLinkedObjectIds.SplitBySegments(maxInnerSegmentLength))
							{
								SelectQueryBuilder select = SelectQueryBuilder.Create(masterGroup, Alias(masterGroup), Database)
									.SetQueryName("0FFC75EC-0018-4631-9018-79C38744B934")
									.AddField(parameterGroup, SystemFields.ObjectID)
									.AddField(parameterGroup, SystemFields.ObjectPK)
									.WithOneOfTerm(masterGroup, SystemFields.ObjectID, masterLinksIdPart)
									.WithTerm(masterGroup, SystemFields.ActualVersion, OperationType.NotEqual, 0);

								var tableJoin = select.AddJoin(parameterGroup, Alias(parameterGroup), JoinType.Inner);
								tableJoin.Type = JoinType.Inner;
								var masterObjectField = parameterGroup.GroupType == ParameterGroupType.Link
									? SystemFields.MasterObjectID
									: SystemFields.ObjectID;
								tableJoin.On.AddTerm(masterGroup, SystemFields.ObjectID, OperationType.Equal, parameterGroup, masterObjectField);
								tableJoin.On.AddTerm(masterGroup, SystemFields.ClientViewID, OperationType.Equal, parameterGroup, SystemFields.ClientViewID);
								tableJoin.On.AddTerm(masterGroup, SystemFields.Version, OperationType.Equal, parameterGroup, SystemFields.Version);
								select.Distinct = true;

								using (new DatabaseSession(Database))
								using (var reader = select.ExecuteReader())
								{
									while (reader.Read())
									{
										added.Add(reader.GetInt32(0));
										addedRowIds.Add(reader.GetInt32(1));
									}
								}
							}

							// Merges into any set already recorded for this group, so a group
							// reached more than once accumulates its IDs instead of replacing
							// them.
							if (addedLinkParents.TryGetValue(parameterGroup.Key.Id, out var parentsAdded))
							{
								parentsAdded.AddRange(added);
							}
							else if (added.Count > 0)
							{
								addedLinkParents.Add(parameterGroup.Key.Id, added);
							}
						}

						// Collects the object IDs in this group that have a non-zero ActualVersion
						// and whose master is among the master's not-editable IDs. Their rows that
						// are not among addedRowIds are set to ActualVersion 0 further down.
						if (notEditableLinkParents.TryGetValue(masterGroupId, out var notEditableMasterLinkedObjectIds) && notEditableMasterLinkedObjectIds.Count > 0)
						{
							foreach (var masterLinksIdPart in notEditableMasterLinkedObjectIds.SplitBySegments(maxInnerSegmentLength))
							{
								var notEditableLinksSelect = SelectQueryBuilder.Create(parameterGroup, Database)
									.SetQueryName("CC244F99-E4A8-4B2D-AFA3-F04B7191DDE1")
									.WithTerm(SystemFields.ActualVersion, OperationType.NotEqual, 0)
									.WithOneOfTerm(parameterGroup.GroupType == ParameterGroupType.Link ? SystemFields.MasterObjectID : SystemFields.ObjectID, masterLinksIdPart)
									.AddField(SystemFields.ObjectID);
								notEditableLinksSelect.Distinct = true;

								using (new DatabaseSession(Database))
								using (var reader = notEditableLinksSelect.ExecuteReader())
								{
									while (reader.Read())
									{
										notEditable.Add(reader.GetInt32(0));
									}
								}
							}

							if (notEditableLinkParents.TryGetValue(parameterGroup.Key.Id, out var parentsNotEditable))
							{
								parentsNotEditable.AddRange(notEditable);
							}
							else if (notEditable.Count > 0)
							{
								notEditableLinkParents.Add(parameterGroup.Key.Id, notEditable);
							}
						}
					}
				}
				else if (parameterGroup.IsLink)
				{
					// Link rows are finalised in a batch of their own, which runs before the
					// group's main batch; its row count is not added to the total.
					Batch checkInLinksBatch = new Batch(Database);

					// Both ends of the link are processed. A self-link yields a single entry, and
					// the Anywhere case below covers its second direction.
					List<int> linkGroupIds = new List<int> { masterGroupId };
					if (masterGroupId != slaveGroupId)
						linkGroupIds.Add(slaveGroupId);

					foreach (int linkGroupId in linkGroupIds)
					{
						if (linkGroupId == 0)
							continue;

						// True when the end being processed is the master end.
						bool linkAsIs = linkGroupId == masterGroupId;

						IEnumerable<int> linkAffectedObjectIdParts = null;

						// The IDs for this end come from both maps, and a union is taken only when
						// both maps hold IDs for it.
						if (addedLinkParents.TryGetValue(linkGroupId, out var addedLinkObjectIds))
						{
							linkAffectedObjectIdParts = addedLinkObjectIds;
						}

						if (notEditableLinkParents.TryGetValue(linkGroupId, out var notEditableLinkObjectIds))
						{
							linkAffectedObjectIdParts = linkAffectedObjectIdParts == null
								? notEditableLinkObjectIds
								: linkAffectedObjectIdParts.Union(notEditableLinkObjectIds).Distinct();
						}

						if (linkAffectedObjectIdParts != null)
						{
							IEnumerable<IReadOnlyList<int>> linkSegments = linkAffectedObjectIdParts.SplitBySegments(maxSegmentLength);

							foreach (var linkAffectedObjectIdPart in linkSegments)
							{
								// AnyReference links are stored in the shared CrossLinks table.
								// Rows added in this client view and not deleted get the
								// changelist as their creator; rows deleted in this client view
								// get it as their deleter. Both kinds leave the client view. Both
								// queries filter on the master side, whichever end is being
								// processed.
								if (parameterGroup.LinkType == LinkType.AnyReference)
								{
									var editCrossLinks = UpdateQueryBuilder.Create<SystemTables>(SystemTables.CrossLinks, Database)
										.SetQueryName("7FB7CBED-80D8-4AAE-BA90-04F3B97BF884")
										.SetFieldValue(Fields.CrossLinks.AddedClientViewID, 0)
										.SetFieldValue(Fields.CrossLinks.CreateChangeListID, changelistId)
										.SetFieldValue(Fields.CrossLinks.DeleteChangeListID, 0)
										.WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, parameterGroup.Key.Id)
										.WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, masterGroupId)
										.WithOneOfTerm(Fields.CrossLinks.MasterID, linkAffectedObjectIdPart)
										.WithTerm(Fields.CrossLinks.AddedClientViewID, OperationType.Equal, ClientViewId)
										.WithTerm(Fields.CrossLinks.DeletedClientViewID, OperationType.Equal, 0);
									checkInLinksBatch.AddQuery(editCrossLinks);

									var deleteCrossLinks = UpdateQueryBuilder.Create<SystemTables>(SystemTables.CrossLinks, Database)
										.SetQueryName("D0F87A15-65CF-4173-A47E-A22BADD62036")
										.SetFieldValue(Fields.CrossLinks.AddedClientViewID, 0)
										.SetFieldValue(Fields.CrossLinks.DeletedClientViewID, 0)
										.SetFieldValue(Fields.CrossLinks.DeleteChangeListID, changelistId)
										.WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, parameterGroup.Key.Id)
										.WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, masterGroupId)
										.WithOneOfTerm(Fields.CrossLinks.MasterID, linkAffectedObjectIdPart)
										.WithTerm(Fields.CrossLinks.DeletedClientViewID, OperationType.Equal, ClientViewId);
									checkInLinksBatch.AddQuery(deleteCrossLinks);
								}
								else
								{
									// For a link visible anywhere whose master and slave group are
									// the same, the opposite direction is appended first without
									// needCheckCreatedChangelist, and the own direction is
									// appended second with it.
									bool masterAndSlaveEquals = parameterGroup.LinkVisibility == LinkVisibility.Anywhere &&
										masterGroupId == parameterGroup.SlaveGroupId;

									if (masterAndSlaveEquals)
									{
										AppendActualLinkedObjects(parameterGroup, linkAffectedObjectIdPart, !linkAsIs, changelistId, checkInLinksBatch, linkGroupId);
									}
									AppendActualLinkedObjects(parameterGroup, linkAffectedObjectIdPart, linkAsIs, changelistId, checkInLinksBatch, linkGroupId, masterAndSlaveEquals);
								}
							}
						}
					}

					if (!checkInLinksBatch.IsEmpty)
					{
						checkInLinksBatch.Execute("CHECKIN_LINK");
					}
				}

				// Link groups, and tables with nothing to check in, end their work here.
				if (added.Count == 0 && notEditable.Count == 0)
					continue;

				// Remarks on the added objects are removed for plain tables only, in IN-list sized
				// parts, before the check-in batch runs.
				if (parameterGroup.IsTable && parameterGroup.GroupType == ParameterGroupType.Table)
				{
					foreach (var addedPart in added.SplitBySegments(maxInnerSegmentLength))
					{
						DeleteRemarksOfObjectsWriter.DeleteForObjectsWithSupportsDesktop(
							this,
							parameterGroup,
							Database,
							ClientViewId,
							addedPart.ToArray());
					}
				}

				var clearErrorStateBatchDatabase = clearErrorStateBatch.Database;
				var deleteBatchDatabase = desktopDeleteBatch.Database;

				checkInRowsCount = 0;

				// In cloning mode the group's batch gets its own connection, which the finally
				// block disposes.
				DatabaseGateway cloneDatabase = null;
				try
				{
					cloneDatabase = _cloneConnection
						? Database.Clone()
						: Database;
					var checkInGroupBatch = new Batch(cloneDatabase);

					// The lock-timeout statement is added first, ahead of every other statement of
					// the batch.
					checkInGroupBatch.TryAddQuery(
						ServerRequestHelper.CreateSetLockTimeoutQuery(cloneDatabase, 2000)
					);

					if (parameterGroup.Key.Id == referenceId)
					{
						// Non-administrators, and administrators when access checks apply to them,
						// act only on rows in their own client view; otherwise rows in any
						// non-zero client view are checked in.
						bool filterByClientViewId = !Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins;

						foreach (IReadOnlyList<int> objectIdsPart in added.SplitBySegments(maxSegmentLength))
						{
							var privList = new List<(string, TermBlock)>();

							// The check for existing desktop entries always uses a fresh clone,
							// even in shared mode, and runs outside the group's batch.
							using (var checkDatabase = Database.Clone())
							{
								// Looks for one desktop entry of this reference, joined on object
								// key and client view, for an object in this segment whose row has
								// an error state from ReferenceDataObject.ErrorStates. A hit
								// throws ObjectAlreadyPlacedInTheDesktop before this segment's
								// queries are queued.
								var desktopVersionsSelect = SelectQueryBuilder.Create(parameterGroup, Alias(parameterGroup), checkDatabase)
									.SetQueryName("7478FEC9-73A5-46E8-AAD5-BBB6C26B89D1")
									.SetTop(1)
									.AddField("d", Fields.Desktop.PacketGUID)
									.WithTermIf(filterByClientViewId, "d", Fields.Desktop.ClientViewID, OperationType.Equal, ClientViewId)
									.WithTerm("d", Fields.Desktop.GroupID, OperationType.Equal, referenceId)
									.WithOneOfTerm(parameterGroup, SystemFields.ObjectID, objectIdsPart)
									.WithOneOfTerm(parameterGroup, SystemFields.ErrorState, ReferenceDataObject.ErrorStates);
								var desktopJoin = desktopVersionsSelect.AddJoin<SystemTables>(SystemTables.Desktop, "d", JoinType.Inner, false);
								desktopJoin.On.AddTerm(parameterGroup, SystemFields.Key, OperationType.Equal, "d", Fields.Desktop.ObjectPK);
								desktopJoin.On.AddTerm(parameterGroup, SystemFields.ClientViewID, OperationType.Equal, "d", Fields.Desktop.ClientViewID);

								// In a session of its own on that connection.
								if (desktopVersionsSelect.ExecuteScalar(true) != null)
								{
									throw Fault.Build(FaultType.ObjectAlreadyPlacedInTheDesktop);
								}
							}

							// Moves the segment's rows out of the client view (ClientViewID 0),
							// changes IsActualVersion through SysFunc.SwapFlag, and sets
							// ErrorState flag 1. In the non-administrator path, the deferred
							// clear-error query removes that same flag from the confirmed rows.
							var updateCheckedInData = UpdateQueryBuilder.Create(parameterGroup, cloneDatabase)
								.SetQueryName("16572B04-B0F2-4F51-908C-7495ED3A2984")
								.SetFieldValue(SystemFields.IsActualVersion, SysFunc.SwapFlag(Field(SystemFields.IsActualVersion), "1"))
								.AddFieldFlag(SystemFields.ErrorState, 1)
							;
							if (filterByClientViewId)
							{
								updateCheckedInData.WithTerm(SystemFields.ClientViewID, OperationType.Equal, ClientViewId);
							}
							else
							{
								updateCheckedInData.WithTerm(SystemFields.ClientViewID, OperationType.NotEqual, 0);
							}
							updateCheckedInData.WithOneOfTerm(SystemFields.ObjectID, objectIdsPart).SetFieldValue(SystemFields.ClientViewID, 0);

							checkInGroupBatch.AddQuery(updateCheckedInData);

							if (parameterGroup.SupportsExtendedParameters)
							{
								Batch batch = ExtendedParametersDesktopGateway.BuildCheckInUnlockValuesVersionsBatch(cloneDatabase,
									this, parameterGroup, objectIdsPart, keepCheckedOut);
								if (!batch.IsNullOrEmpty())
									checkInGroupBatch.AddBatch(batch);
							}

							// With KeepCheckedOut, rows of the segment still in this client view
							// that are either not actual or deleted also leave the client view;
							// the added block joins those two conditions with OR.
							if (keepCheckedOut)
							{
								var updateCheckedOutData = UpdateQueryBuilder.Create(parameterGroup, cloneDatabase)
									.SetQueryName("C28DB98D-6A35-4C85-910F-98D3A7809618")
									.SetFieldValue(SystemFields.ClientViewID, 0)
									.WithTerm(SystemFields.ClientViewID, OperationType.Equal, ClientViewId)
									.WithOneOfTerm(SystemFields.ObjectID, objectIdsPart);

								var notActualBlock = updateCheckedOutData.Where.AddBlock(LogicalOperatorType.Or);
								notActualBlock.AddTerm(SystemFields.IsActualVersion, OperationType.Equal, 0);
								notActualBlock.AddTerm(SystemFields.IsDeleted, OperationType.NotEqual, 0);

								checkInGroupBatch.AddQuery(updateCheckedOutData);
							}

							if (parameterGroup.SupportsExtendedParameters && keepCheckedOut)
							{
								Batch batch = ExtendedParametersDesktopGateway.BuildCheckInUnlockValuesNotActualVersionsBatch(
									cloneDatabase,
									this, parameterGroup, objectIdsPart);
								if (!batch.IsNullOrEmpty())
									checkInGroupBatch.AddBatch(batch);
							}

							// Copies each actual row of the segment into ChangelistObjects under
							// the shared changelist, with its version, source version and deleted
							// flag; ProcessLogicalObjectGuidChanging later joins against these
							// entries.
							if (changelistId != 0)
							{
								InsertSelectQueryBuilder insertChangelistObjectsData =
									InsertSelectQueryBuilder.Create(Table<SystemTables>(SystemTables.ChangelistObjects),
											Table(parameterGroup), cloneDatabase)
										.SetQueryName("5DCA8EB1-79DD-4EC3-AF06-6EB1B6363281")
										.SetFieldValue(Fields.ChangelistObjects.ChangelistID, changelistId.ToString())
										.SetFieldValue(Fields.ChangelistObjects.GroupID, referenceId.ToString())
										.SetFieldValue(Fields.ChangelistObjects.ObjectID, SystemFields.ObjectID)
										.SetFieldValue(Fields.ChangelistObjects.ObjectVersion, SystemFields.Version)
										.SetFieldValue(Fields.ChangelistObjects.SourceVersion, SystemFields.SourceVersion)
										.SetFieldValue(Fields.ChangelistObjects.Deleted, SystemFields.IsDeleted);

								insertChangelistObjectsData.Select.WithNoLock()
									.WithOneOfTerm(SystemFields.ObjectID, objectIdsPart).WithTerm(SystemFields.IsActualVersion, OperationType.NotEqual, 0);

								checkInGroupBatch.AddQuery(insertChangelistObjectsData);
							}

							// For the macros group, event handlers of type 0 whose handler ID is
							// the GUID of a deleted macro in this segment are removed by the
							// deferred batch; the subquery is built on the same deferred
							// connection.
							if (Guid.Equals(parameterGroup.Key.Guid, SystemParameterGroups.Macros))
							{
								var eventsDeletedObjectIds = SelectQueryBuilder.Create(parameterGroup, clearErrorStateBatchDatabase)
									.AddField(SystemFields.Guid)
									.WithTerm(SystemFields.Deleted, OperationType.NotEqual, 0)
									.WithOneOfTerm(SystemFields.ObjectID, objectIdsPart);

								var removeEventsData = DeleteQueryBuilder.Create<SystemTables>(SystemTables.EventHandlers, clearErrorStateBatchDatabase)
									.SetQueryName("87F01C05-B853-409D-A218-B7C95CBBA170")
									.WithTerm(Fields.EventHandlers.Type, OperationType.Equal, 0)
									.WithOneOfTerm(Fields.EventHandlers.HandlerID, eventsDeletedObjectIds);

								clearErrorStateBatch.AddQuery(removeEventsData);
							}

							FieldValuesQueryBuilder query;
							TermBlock clearErrorState;
							// Administrators without access checks get a CASE update. Rows matched
							// by the block that later receives the confirmed keys take the GetFlag
							// value built with -2. Actual rows of the segment whose GetFlag value
							// equals 4 get 0. All other rows keep their ErrorState. The WHERE is
							// the OR of the two blocks.
							if (Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins)
							{
								query = UpdateQueryBuilder.Create(parameterGroup, clearErrorStateBatchDatabase);
								var termBlock = new TermBlock(query, String.Empty, String.Empty);

								string flagField = Field(SystemFields.ErrorState);
								string selectFlagWhen = SysFunc.GetFlag(flagField, (-2).ToString());

								var objectPkBlock = new TermBlock(query, String.Empty, String.Empty);
								objectPkBlock.AddTerm(selectFlagWhen, OperationType.Equal, 4);
								objectPkBlock.AddOneOfTerm(SystemFields.ObjectID, objectIdsPart);
								objectPkBlock.AddTerm(SystemFields.IsActualVersion, OperationType.NotEqual, 0);

								var fieldCaseWhen = CaseFieldBuilder.BuildTemplate(query, string.Empty)
									.When(termBlock, false).Then(selectFlagWhen, false)
									.When(objectPkBlock, false).Then(0, true)
									.Else(flagField, false);

								query.SetQueryName("F16A6463-47D1-414E-95F9-F04476CA6256")
									.SetFieldValue(SystemFields.ErrorState, fieldCaseWhen);

								var clearErrorStateBlock = query.Where.AddBlock(LogicalOperatorType.Or);
								clearErrorStateBlock.Add(termBlock);
								clearErrorStateBlock.Add(objectPkBlock);

								clearErrorState = termBlock;
							}
							else
							{
								// Everyone else gets an update that removes ErrorState flag 1; its
								// WHERE is the block that later receives the confirmed keys.
								query = UpdateQueryBuilder.Create(parameterGroup, clearErrorStateBatchDatabase)
									.SetQueryName("D13354F0-E429-4184-9D18-26516BFBFE8D")
									.RemoveFieldFlag(SystemFields.ErrorState, 1);
								clearErrorState = query.Where;
							}

							// Pairs each queued query's key column with the term block to extend;
							// after the group batch runs, the desktop object keys it finds are
							// added as an IN term to every pair.
							privList.Add((Field(SystemFields.Key), clearErrorState));

							var clearErrorStateBatchQuery = clearErrorStateBatch.AddQuery(query);

							// The access-reset query is built from all of the packet's objects for
							// this group and is queued once for each segment.
							if (info.Objects.TryGetValue(parameterGroup.Key.Id, out var objIds))
							{
								var unlockAdditionalPermissionQuery = AccessGatewayQueries.BuildResetAccessObjectIdQuery(clearErrorStateBatchDatabase, parameterGroup, null, objIds, false);

								clearErrorStateBatch.TryAddQuery(unlockAdditionalPermissionQuery);
							}

							// Deletes this reference's desktop entries, optionally only those in
							// this client view; the ObjectPK restriction is added later through
							// privList, or the query is removed.
							var deleteQuery = DeleteQueryBuilder.Create<SystemTables>(SystemTables.Desktop, deleteBatchDatabase)
								.SetQueryName("135EBD9E-CF72-448D-BB9A-5D93F2FBA84D")
								.WithTermIf(filterByClientViewId, Fields.Desktop.ClientViewID, OperationType.Equal,
									ClientViewId)
								.WithTerm(Fields.Desktop.GroupID, OperationType.Equal, referenceId);

							var deleteBatchQuery = desktopDeleteBatch.AddQuery(deleteQuery);

							privList.Add((deleteQuery.Field(Fields.Desktop.ObjectPK), deleteQuery.Where));
							allDeletedQueriesInfo.Add((clearErrorStateBatchQuery, deleteBatchQuery, privList));

							// Cached access rights are cleared after each segment is queued.
							AccessCache.Instance.ClearAccessRights();
						}
					}
					else if (!parameterGroup.IsLink)
					{
						if (parameterGroup.GroupType != ParameterGroupType.HierarchyTable)
						{
							// When both sets are non-empty, one joined UPDATE sets ActualVersion 1
							// on the added rows and 0 on the other actual rows of the not-editable
							// objects. Otherwise the separate updates below do the same work, and
							// a loop over an empty set adds nothing.
							if (notEditable.Count > 0 && addedRowIds.Count > 0)
							{
								BuildMultipleActualVersionUpdateQuery(parameterGroup, checkInGroupBatch, notEditable, addedRowIds);
							}
							else
							{
								foreach (var notEditablePart in notEditable.SplitBySegments(maxSegmentLength))
								{
									var removeChangedForAdded = UpdateQueryBuilder.Create(parameterGroup, cloneDatabase)
										.SetQueryName("6D7B7DB5-0858-47B6-92BE-72A077E98C82")
										.SetFieldValue(SystemFields.ActualVersion, 0)
										.WithTerm(SystemFields.ActualVersion, OperationType.NotEqual, 0) // Повышаем производительность проверкой на необходимость обновления
										.WithOneOfTerm(SystemFields.ObjectID, notEditablePart);

									checkInGroupBatch.AddQuery(removeChangedForAdded);
								}

								foreach (var addedRowIdsPart in addedRowIds.SplitBySegments(maxSegmentLength))
								{
									var setChangedForAdded = UpdateQueryBuilder.Create(parameterGroup, cloneDatabase)
										.SetQueryName("06826909-B596-41E8-87B8-7F623E704ADD")
										.SetFieldValue(SystemFields.ActualVersion, 1)
										.WithOneOfTerm(SystemFields.ObjectPK, addedRowIdsPart);

									checkInGroupBatch.AddQuery(setChangedForAdded);
								}
							}
						}
					}

					// For every table, the root included, cross-link rows that were deleted in
					// this client view and point to an added object as slave get the changelist as
					// their deleter and leave the client view.
					if (parameterGroup.IsTable)
					{
						foreach (var addedLinksPart in added.SplitBySegments(maxSegmentLength))
						{
							var updatelinks = UpdateQueryBuilder.Create<SystemTables>(SystemTables.CrossLinks, cloneDatabase)
								.SetQueryName("C1C18BBC-8262-41A2-B829-57C02D8620B6")
								.SetFieldValue(Fields.CrossLinks.AddedClientViewID, 0)
								.SetFieldValue(Fields.CrossLinks.DeletedClientViewID, 0)
								.SetFieldValue(Fields.CrossLinks.DeleteChangeListID, changelistId)
								.WithTerm(Fields.CrossLinks.SlaveGroupID, OperationType.Equal, parameterGroup.Key.Id)
								.WithOneOfTerm(Fields.CrossLinks.SlaveID, addedLinksPart)
								.WithTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0)
								.WithTerm(Fields.CrossLinks.DeletedClientViewID, OperationType.Equal, ClientViewId);

							checkInGroupBatch.AddQuery(updatelinks);
						}
					}

					string transactionName = $"CHECKIN_GROUP_{parameterGroup.Key.Id}";

					// The group batch runs as one named unit under a retry handler bound to its
					// connection; its row count feeds the check-in total and the confirmation step
					// below.
					ServerRequest.Execute(
						() => checkInRowsCount = checkInGroupBatch.Execute(transactionName),
						RequestHandler.Retry(cloneDatabase, 50, 2000)
					);

					totalRowCount += checkInRowsCount;

					// Instance processing reads the group's rows after its batch has executed.
					if (parameterGroup.SupportsObjectsInstances)
					{
						CheckLinkedInstances(parameterGroup, added);
					}

					// Walks the root's added objects again in the same segments used when the
					// deferred queries were queued, so the position counter matches the entries in
					// allDeletedQueriesInfo. The added set must stay unchanged between the two
					// walks.
					if (parameterGroup.Key.Id == referenceId)
					{
						int allDeletedQueriesInfoPosition = 0;
						foreach (var addedPart in added.SplitBySegments(maxSegmentLength))
						{
							var deleteQueryInfo = allDeletedQueriesInfo[allDeletedQueriesInfoPosition];
							var deleteClearErrorQuery = deleteQueryInfo.clearErrorQuery;
							var deleteDeleteQuery = deleteQueryInfo.deleteQuery;
							var deletePrivList = deleteQueryInfo.privList;
							bool doDeleteFromDesktop = false;

							// When the batch changed rows, the segment's actual keys that are
							// still in an error state are read back on the group's connection.
							// Those keys are recorded as checked in and added to both queued
							// queries.
							if (checkInRowsCount > 0)
							{
								var selectQuery = BuildDesktopObjectsSelect(cloneDatabase, parameterGroup, addedPart);
								var desktopObjIds = selectQuery.Get<List<int>>(true);

								if (desktopObjIds.Count > 0)
								{
									doDeleteFromDesktop = true;

									referenceObjectKeys.AddObjects(referenceId, desktopObjIds);
									foreach (var deletePriv in deletePrivList)
									{
										deletePriv.Item2.AddOneOfTerm(deletePriv.Item1, desktopObjIds, false, false, true);
									}
								}
							}

							// If the batch changed nothing, or no key was found, both queued
							// queries of the segment are dropped, so the deferred batches touch no
							// rows for it.
							if (!doDeleteFromDesktop)
							{
								deleteClearErrorQuery.Remove();
								desktopDeleteBatch.Remove(deleteDeleteQuery);
							}

							allDeletedQueriesInfoPosition++;
						}
					}
				}
				finally
				{
					if (_cloneConnection)
						cloneDatabase.Dispose();
				}
			}

			return true;
		}

		/// <summary>
		/// Sorts the checked-in objects of an instance-supporting table by state and hands each set
		/// to InstancesGateway. A UNION ALL returns each object ID with tag 1 for rows marked
		/// Deleted, and tag 2 for rows at version 1 with ActualVersion 1.
		/// </summary>
		private void CheckLinkedInstances(
			ParameterGroup parameterGroup,
			HashSet<int> objectIds)
		{
			var instancesSelect = SelectQueryBuilder.Create(parameterGroup, Database)
				.AddField(SystemFields.ObjectID)
				.AddValueField(1, string.Empty, false)
				.WithOneOfTerm(SystemFields.ObjectID, objectIds)
				.WithTerm(SystemFields.Deleted, OperationType.Equal, 1);

			var union = instancesSelect.AddUnion(true);
			union.All = true;

			var addedInstancesSelect = SelectQueryBuilder.Create(parameterGroup, Database)
				.AddField(SystemFields.ObjectID)
				.AddValueField(2, string.Empty, false)
				.WithOneOfTerm(SystemFields.ObjectID, objectIds)
				.WithTerm(SystemFields.Version, OperationType.Equal, 1)
				.WithTerm(SystemFields.ActualVersion, OperationType.Equal, 1);

			union.AddSelectQuery(addedInstancesSelect, true);

			List<int> objectIdsFromBin = new List<int>();
			List<int> objectIdsNotFromBin = new List<int>();

			using (new DatabaseSession(Database))
			using (var reader = instancesSelect.ExecuteReader())
			{
				while (reader.Read())
				{
					int index = 0;
					int objectId = reader.GetInt32(index++);
					int instanceState = reader.GetInt32(index++);

					switch (instanceState)
					{
						case (int)AfterCheckInInstanceObjectState.Deleted:
							objectIdsFromBin.Add(objectId);
							break;
						case (int)AfterCheckInInstanceObjectState.Added:
							objectIdsNotFromBin.Add(objectId);
							break;
					}
				}
			}

			// Objects that have no deleted row. Example: for objectIds {5, 6, 7} with 5 tagged 1
			// and 6 tagged 2, objectIdsFromBin is [5], objectIdsNotFromBin is [6], and
			// notMovedToBin is [6, 7].
			var notMovedToBin = objectIds.Except(objectIdsFromBin).ToArray();

			if (objectIdsFromBin.Count == 0 && objectIdsNotFromBin.Count == 0 && notMovedToBin.Length == 0)
				return;

			var instancesGateway = new InstancesGateway(parameterGroup, this);

			if (objectIdsFromBin.Count > 0)
			{
				instancesGateway.ProcessMoveObjectsToBin(objectIdsFromBin);
			}

			if (objectIdsNotFromBin.Count > 0)
			{
				instancesGateway.CheckAddedObjectsInstances(objectIdsNotFromBin);
			}

			if (notMovedToBin.Length == 0)
				return;

			// Among the objects not moved to the bin, those with ActualVersion 1 and
			// IsConfigurationProduct 0 are collected in IN-list sized parts and passed on as
			// standalone products; in the example only 6 or 7 can qualify.
			var disableStandaloneObjects = new HashSet<int>();
			foreach (var notMovedToBinPart in notMovedToBin.SplitBySegments(Database.Features.MaxInListItemsCount))
			{
				var standaloneObjects = SelectQueryBuilder.Create(parameterGroup, Database)
					.AddField(SystemFields.ObjectID)
					.WithTerm(SystemFields.IsConfigurationProduct, OperationType.Equal, 0)
					.WithTerm(SystemFields.ActualVersion, OperationType.Equal, 1)
					.WithOneOfTerm(SystemFields.ObjectID, notMovedToBinPart).Get<HashSet<int>>(true);

				if (!standaloneObjects.IsNullOrEmpty())
				{
					disableStandaloneObjects.AddRange(standaloneObjects);
				}
			}

			if (disableStandaloneObjects.IsNullOrEmpty())
				return;

			instancesGateway.ProcessDisableStandaloneProduct(disableStandaloneObjects);
		}

		/// <summary>
		/// Finalises one direction of a link table for a segment of objects, queuing every query
		/// into checkInLinksBatch. It finds objects with link rows added or deleted in this client
		/// view. It lets the limited-link builder add its queries when the link is limited and
		/// something was added. It confirms added rows under the changelist and passes the
		/// opposite-side IDs of deleted rows on for marking.
		/// </summary>
		private void AppendActualLinkedObjects(
			ParameterGroup parameterGroup,
			IReadOnlyList<int> linkedObjectIdsPart,
			bool isMaster,
			int changelistId,
			Batch checkInLinksBatch,
			int linkedGroupId,
			bool needCheckCreatedChangelist = false)
		{
			var affectedObjectIds = CreateAffectedObjectIdsByLinkQuery(parameterGroup, linkedObjectIdsPart, isMaster).Get<List<int>>();
			if (affectedObjectIds.Count == 0)
				return;

			// Only existence matters here: the query is limited to one row, so any non-null result
			// means at least one link row was added in this client view.
			object hasMarkedAsAdded = CreateHasMarkedAsAddedObjectsByLinkQuery(parameterGroup, affectedObjectIds, isMaster).ExecuteScalar();

			if (parameterGroup.IsLinkLimited && hasMarkedAsAdded != null)
			{
				var markedAsAddedSelect = CreateMarkedAsAddedObjectIdsByLinkQuery(parameterGroup, affectedObjectIds, isMaster);
				new DesktopLimitedLinksQueryBuilder(this, parameterGroup).BuildMakeDeletedExistentLimitedLinkQuery(
					changelistId,
					checkInLinksBatch,
					isMaster,
					affectedObjectIds,
					markedAsAddedSelect,
					needCheckCreatedChangelist);
			}

			var checkInAddedLinks = UpdateQueryBuilder.Create(parameterGroup, Database)
				.SetQueryName("4AFAE666-76EF-4EAE-B9E7-F4F28B97806C")
				.SetFieldValue(LinkSystemFields.AddedClientViewID, 0)
				.SetFieldValue(LinkSystemFields.CreatedChangelistID, changelistId)
				.SetFieldValue(LinkSystemFields.DeletedChangelistID, 0)
				.WithTerm(LinkSystemFields.AddedClientViewID, OperationType.Equal, ClientViewId)
				.WithTerm(LinkSystemFields.DeletedClientViewID, OperationType.Equal, 0);

			// Double-direction links match the objects on either side; other links match only the
			// side being processed.
			if (parameterGroup.DoubleDirectionLink)
			{
				var termBlock = checkInAddedLinks.Where.AddBlock(LogicalOperatorType.Or);
				termBlock.AddOneOfTerm(LinkSystemFields.MasterID, affectedObjectIds);
				termBlock.AddOneOfTerm(LinkSystemFields.SlaveID, affectedObjectIds);
			}
			else
			{
				checkInAddedLinks.WithOneOfTerm(isMaster ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID, affectedObjectIds);
			}

			// For asymmetric links, the master pass skips rows with Direction 2 and the slave pass
			// skips rows with Direction 1.
			if (parameterGroup.IsAsymmetricLink)
			{
				checkInAddedLinks.WithTerm(LinkSystemFields.Direction, OperationType.NotEqual, isMaster ? 2 : 1);
			}

			checkInLinksBatch.AddQuery(checkInAddedLinks);

			var deletedLinkedObjectIds = new List<int>();
			var markedAsDeletedSelect = CreateMarkedAsDeletedObjectIdsByLinkQuery(parameterGroup, affectedObjectIds, isMaster);
			// For one-to-one and any-reference links no deleted IDs are collected, so the
			// mark-deleted query is skipped unless the link is double-direction.
			switch (parameterGroup.LinkType)
			{
				case LinkType.OneToOne:
				case LinkType.AnyReference:
					break;
				default:
					deletedLinkedObjectIds.AddRange(markedAsDeletedSelect.Get<List<int>>());
					break;
			}

			BuildMarkLinkDeletedQuery(parameterGroup, linkedGroupId, isMaster, checkInLinksBatch, affectedObjectIds, deletedLinkedObjectIds, changelistId);
		}

		/// <summary>
		/// Existence probe that builds the same query as the list of added IDs, limited to its
		/// first row.
		/// </summary>
		private SelectQueryBuilder CreateHasMarkedAsAddedObjectsByLinkQuery(ParameterGroup linkGroup, ICollection<int> checkInObjectIds, bool linkAsIs)
		{
			return CreateMarkedAsAddedObjectIdsByLinkQuery(linkGroup, checkInObjectIds, linkAsIs, true);
		}

		private SelectQueryBuilder CreateMarkedAsAddedObjectIdsByLinkQuery(ParameterGroup linkGroup, ICollection<int> checkInObjectIds, bool linkAsIs, bool onlyFirst = false)
		{
			return CreateMarkedObjectIdsByLinkQuery(linkGroup, checkInObjectIds, true, linkAsIs, onlyFirst);
		}

		private SelectQueryBuilder CreateMarkedAsDeletedObjectIdsByLinkQuery(ParameterGroup linkGroup, ICollection<int> checkInObjectIds, bool linkAsIs)
		{
			return CreateMarkedObjectIdsByLinkQuery(linkGroup, checkInObjectIds, false, linkAsIs);
		}

		/// <summary>
		/// Filters link rows whose ID on the processed side (MasterID when linkAsIs) is in the
		/// given set, and returns the distinct IDs on the opposite side for rows added, or deleted,
		/// in this client view. Example: with linkAsIs true it reads SlaveID where MasterID is in
		/// the set.
		/// </summary>
		private SelectQueryBuilder CreateMarkedObjectIdsByLinkQuery(ParameterGroup linkGroup, ICollection<int> checkInObjectIds, bool forAdded, bool linkAsIs, bool onlyFirst = false)
		{
			LinkSystemFields linkSystemFieldLink = linkAsIs
				? LinkSystemFields.MasterID
				: LinkSystemFields.SlaveID;

			LinkSystemFields oppositeLinkSystemFieldLink = linkSystemFieldLink == LinkSystemFields.MasterID
				? LinkSystemFields.SlaveID
				: LinkSystemFields.MasterID;

			string queryName;
			SelectQueryBuilder select = SelectQueryBuilder.Create(linkGroup, Database)
				.AddField(oppositeLinkSystemFieldLink)
				.WithOneOfTerm(linkSystemFieldLink, checkInObjectIds);

			if (forAdded)
			{
				select.WithTerm(LinkSystemFields.AddedClientViewID, OperationType.Equal, ClientViewId);
				queryName = nameof(CreateMarkedAsAddedObjectIdsByLinkQuery);
			}
			else
			{
				select.WithTerm(LinkSystemFields.DeletedClientViewID, OperationType.Equal, ClientViewId);
				queryName = nameof(CreateMarkedAsDeletedObjectIdsByLinkQuery);
			}

			if (onlyFirst)
			{
				select.Top = 1;
			}

			select.QueryName = queryName;
			select.Distinct = true;

			return select;
		}

		/// <summary>
		/// Returns the distinct IDs on the processed side that have at least one link row added or
		/// deleted in this client view; the rows are read without locking.
		/// </summary>
		private SelectQueryBuilder CreateAffectedObjectIdsByLinkQuery(ParameterGroup linkGroup, IReadOnlyCollection<int> checkInObjectIds, bool linkAsIs)
		{
			LinkSystemFields firstLinkField = linkAsIs ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;

			SelectQueryBuilder select = SelectQueryBuilder.Create(linkGroup, Database)
				.SetQueryName(nameof(CreateAffectedObjectIdsByLinkQuery))
				.WithNoLock()
				.Distinct()
				.AddField(firstLinkField)
				.WithOneOfTerm(firstLinkField, checkInObjectIds);

			var acTermBlock = select.Where.AddBlock(LogicalOperatorType.Or);
			acTermBlock.AddTerm(LinkSystemFields.AddedClientViewID, OperationType.Equal, ClientViewId);
			acTermBlock.AddTerm(LinkSystemFields.DeletedClientViewID, OperationType.Equal, ClientViewId);

			return select;
		}

		/// <summary>
		/// Queues an update that confirms deletions: link rows deleted in this client view that
		/// have no delete changelist yet receive it and leave the client view. Nothing is queued
		/// when there are no IDs to match.
		/// </summary>
		private void BuildMarkLinkDeletedQuery(
			ParameterGroup parameterGroup,
			int linkedGroupId,
			bool isMaster,
			Batch checkInLinksBatch,
			List<int> linkedObjectIdsPart,
			List<int> childOrParentIds,
			int changelistId)
		{
			if (!(parameterGroup.DoubleDirectionLink ? linkedObjectIdsPart.Count > 0 : childOrParentIds.Count > 0))
				return;

			var updateDeleteLinks =
				UpdateQueryBuilder.Create(parameterGroup, Database)
					.SetQueryName("0E956224-94C3-4C28-A74E-9FC84E57DB45")
					.SetFieldValue(LinkSystemFields.AddedClientViewID, 0)
					.SetFieldValue(LinkSystemFields.DeletedClientViewID, 0)
					.SetFieldValue(LinkSystemFields.DeletedChangelistID, changelistId)
					.WithTerm(LinkSystemFields.DeletedClientViewID, OperationType.Equal, ClientViewId)
					.WithTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);

			if (parameterGroup.DoubleDirectionLink)
			{
				var termBlock = updateDeleteLinks.Where.AddBlock(LogicalOperatorType.Or);
				termBlock.AddOneOfTerm(LinkSystemFields.MasterID, linkedObjectIdsPart);
				termBlock.AddOneOfTerm(LinkSystemFields.SlaveID, linkedObjectIdsPart);
			}
			else
			{
				// Example: with master group 10 and slave group 20, the pass for end 10 reads
				// SlaveIDs, and because linkedGroupId equals the master it filters SlaveID. The
				// pass for end 20 reads MasterIDs and filters MasterID.
				int masterId = parameterGroup.MasterGroupId;
				LinkSystemFields linkSystemFields = linkedGroupId != masterId
					? LinkSystemFields.MasterID
					: LinkSystemFields.SlaveID;

				// For a self-link, linkedGroupId always equals the master, so SlaveID is picked;
				// on the reversed pass (isMaster false) the IDs read are MasterIDs, so the column
				// is swapped to MasterID.
				if (parameterGroup.LinkVisibility == LinkVisibility.Anywhere && masterId == parameterGroup.SlaveGroupId && !isMaster)
				{
					linkSystemFields = linkSystemFields == LinkSystemFields.SlaveID
						? LinkSystemFields.MasterID
						: LinkSystemFields.SlaveID;
				}

				updateDeleteLinks.Where.AddOneOfTerm(linkSystemFields, childOrParentIds);
			}

			checkInLinksBatch.AddQuery(updateDeleteLinks);
		}

		/// <summary>
		/// Builds one UPDATE that joins the table to a derived table of (row key, ActualVersion)
		/// pairs and copies that value onto each joined row.
		/// </summary>
		private static void BuildMultipleActualVersionUpdateQuery(
			ParameterGroup parameterGroup,
			Batch batch,
			HashSet<int> actualVersions,
			List<int> objectPks)
		{
			var db = batch.Database;
			var updateCheckedInActualData = UpdateQueryBuilder.Create(parameterGroup, db)
				.SetQueryName("8D48EE58-EB4A-4BC8-9D9C-8379DCCD43C0")
				.WithContext();

			// запрос на обновление
			string queryAlias = updateCheckedInActualData.Alias(parameterGroup);

			string updateQueryAlias = $"u_{queryAlias}";
			string tableAliasOrActualVersionsSelect = db.Naming.GetFieldName(updateQueryAlias);

			updateCheckedInActualData.TableAlias = updateCheckedInActualData.Field(queryAlias);
			updateCheckedInActualData.FromTable = updateCheckedInActualData.Table(parameterGroup, queryAlias);
			updateCheckedInActualData.SetFieldValue(SystemFields.ActualVersion,
				updateCheckedInActualData.Field(updateQueryAlias, SystemFields.ActualVersion));

			var actualVersionsJoin = updateCheckedInActualData.AddJoin(tableAliasOrActualVersionsSelect, JoinType.Inner);
			actualVersionsJoin.On.AddTerm(updateCheckedInActualData.Field(queryAlias, SystemFields.ObjectPK),
				OperationType.Equal, updateCheckedInActualData.Field(updateQueryAlias, SystemFields.ObjectPK));
			var selectValues = actualVersionsJoin.SelectValues =
				ConstantSelectQueryBuilder.Create(tableAliasOrActualVersionsSelect, db, objectPks.Count, true);
			selectValues.All = true;
			selectValues.ParentQuery = updateCheckedInActualData;

			// Each added row key becomes a (key, 1) row of the constant select.
			foreach (int id in objectPks)
			{
				selectValues.SetFieldValue(SystemFields.ObjectPK, id);
				selectValues.SetFieldValue(SystemFields.ActualVersion, 1);
			}

			// запрос поиска соответствий
			var otherAlias = UniqueNaming.GenerateGlobalUniqueAlias(queryAlias);

			// The union adds (key, 0) for every other actual row of the not-editable objects,
			// under a unique alias that cannot clash with the update's alias. Example: with
			// objectPks [101, 102], actualVersions {7}, and actual rows 100 and 101 for object 7,
			// rows 101 and 102 get 1 and row 100 gets 0.
			var selectAll = SelectQueryBuilder
				.Create(parameterGroup, otherAlias, db)
				.WithTerm(updateCheckedInActualData.Field(otherAlias, SystemFields.ActualVersion), OperationType.NotEqual, 0)
				.WithOneOfTerm(updateCheckedInActualData.Field(otherAlias, SystemFields.ObjectID), actualVersions)
				.WithNotOneOfTerm(updateCheckedInActualData.Field(otherAlias, SystemFields.ObjectPK), objectPks)
				.AddField(updateCheckedInActualData.Field(otherAlias, SystemFields.ObjectPK))
				.AddField("0");
			selectValues.AddUnion().AddSelectQuery(selectAll, false);

			batch.AddQuery(updateCheckedInActualData);
		}

		/// <summary>
		/// Selects the keys of actual rows of the given objects whose ErrorState is in
		/// ReferenceDataObject.ErrorStates; it confirms which rows the group batch checked in.
		/// </summary>
		private static SelectQueryBuilder BuildDesktopObjectsSelect(
			DatabaseGateway database,
			ParameterGroup parameterGroup,
			IReadOnlyCollection<int> objectIds)
		{
			return SelectQueryBuilder.Create(parameterGroup, database).SetQueryName("4488AF88-CEBE-4B46-9CA7-8991C29881BD").WithContext()
				.AddField(SystemFields.Key).WithOneOfTerm(SystemFields.ErrorState, ReferenceDataObject.ErrorStates)
				.WithOneOfTerm(SystemFields.ObjectID, objectIds).WithTerm(SystemFields.IsActualVersion, OperationType.NotEqual, 0);
		}

		/// <summary>
		/// For each result group that has a hierarchy group, marks the links of deleted objects as
		/// deleted, then re-evaluates the desktop state of the parent and child links of new
		/// objects.
		/// </summary>
		private void UpdateHierarchyLinksState(
			ParameterGroupsGateway groupsGateway,
			List<GroupObjects<ReferenceDataObject>> checkInResult,
			SelroLia.DOCs.DatabaseObjects.Import.ImportContext? context = null)
		{
			foreach (var groupObjects in checkInResult)
			{
				var parameterGroup = groupsGateway.GetHierarchyGroup(groupObjects.GroupId, false);

				if (parameterGroup is null)
					continue;

				// Установить отметку DELETE для удалённых объектов
				var removedObjectIds = groupObjects.Objects.Where(obj => obj.Deleted).Select(obj => obj.Key.Id).ToList();
				// Runs at once, outside any batch, and matches links by either the parent or the
				// object ID.
				if (removedObjectIds.Count > 0)
				{
					var markDeletedLinks = UpdateQueryBuilder.Create(parameterGroup, Database)
						.SetQueryName("E3E8C94E-4AF6-4ED3-9896-7150F1DF8292")
						.SetFieldValue(SystemFields.Deleted, 1);
					var removedLinksBlock = markDeletedLinks.Where.AddBlock(LogicalOperatorType.Or);
					removedLinksBlock.AddOneOfTerm(SystemFields.ParentObjectID, removedObjectIds);
					removedLinksBlock.AddOneOfTerm(SystemFields.ObjectID, removedObjectIds);
					markDeletedLinks.ExecuteNonQuery();
				}
				// Проверяем, есть ли новые объекты в пакете объектов
				var allObjectIds = (!context?.SendVersionAndDates ?? true)
					? groupObjects.Objects.Where(obj => obj.Version == 1).Select(obj => obj.Key.Id).ToList()
					: groupObjects.Objects.Select(obj => obj.Key.Id).ToList();
				if (allObjectIds.Any())
				{
					var group = groupsGateway.GetParameterGroup(groupObjects.GroupId, true)!;
					var hierarchy = new ComplexHierarchyReferenceGateway(this, group);

					ICollection<HierarchyLinkData> childLinks;
					// Each link lookup runs in a session of its own.
					using (var session = new DatabaseSession(Database))
						childLinks = hierarchy.GetLinks(allObjectIds, ComplexHierarchyReferenceGateway.LinksRelation.Children);
					ICollection<HierarchyLinkData> parentLinks;
					using (var session = new DatabaseSession(Database))
						parentLinks = hierarchy.GetLinks(allObjectIds, ComplexHierarchyReferenceGateway.LinksRelation.Parents);

					// Объединяем связи
					var allLinksToUpdate = childLinks.Union(parentLinks).ToList();
					if (allLinksToUpdate.Count > 0)
					{
						UpdateLinksDesktopState(hierarchy, allLinksToUpdate);
					}
				}
			}
		}
		/// <summary>
		/// Splits the links into GUIDs reported as just added and all the rest. Added links get
		/// ActualVersion 0 and the hierarchy gateway's client view; the rest get ActualVersion 1
		/// and client view 0. Both sets are updated in chunks of 1000 GUIDs, inside one batch.
		/// </summary>
		private void UpdateLinksDesktopState(ComplexHierarchyReferenceGateway hierarchyGateway, List<HierarchyLinkData> allLinksToUpdate)
		{
			HashSet<Guid> addedLinks;
			using (new DatabaseSession(Database))
				addedLinks = ExistingLinkChecker.GetAddedLinkGuids(hierarchyGateway, allLinksToUpdate);
			var guidsForDeleting = allLinksToUpdate.Where(link => !ExistingLinkChecker.IsAddedLink(addedLinks, link)).Select(l => l.Guid).ToHashSet();
			var batch = new Batch(Database);
			if (!addedLinks.IsNullOrEmpty())
			{
				// Устанавливаем ActualVersion = 0 и ClientViewID = текущий ClientViewId для только что добавленных связей
				foreach (var linkGuidPart in addedLinks.Batch(1000))
				{
					var query = UpdateQueryBuilder.Create(hierarchyGateway.HierarchyGroup, Database)
						.SetFieldValue(SystemFields.ActualVersion, 0)
						.SetFieldValue(SystemFields.ClientViewID, hierarchyGateway.ClientViewId)
						.WithOneOfTerm(SystemFields.Guid, linkGuidPart);
					batch.AddQuery(query);
				}
			}
			if (!guidsForDeleting.IsNullOrEmpty())
			{
				// Устанавливаем ActualVersion = 1 для связей, которые не были только что добавленными
				foreach (var linkGuidPart in guidsForDeleting.SplitBySegments(1000))
				{
					var query = UpdateQueryBuilder.Create(hierarchyGateway.HierarchyGroup, Database)
						.SetFieldValue(SystemFields.ActualVersion, 1)
						.SetFieldValue(SystemFields.ClientViewID, 0);
					query.Where.AddOneOfTerm(SystemFields.Guid, linkGuidPart);
					batch.AddQuery(query);
				}
			}
			batch.Execute(nameof(UpdateLinksDesktopState));
		}

		/// <summary>
		/// Изменяет PrevLogicalObjectGuid объектов отметка после checkin.
		/// </summary>
		private void ProcessLogicalObjectGuidChanging(ParameterGroupsGateway groupsGateway, List<GroupObjects<ReferenceDataObject>> checkInResult)
		{
			foreach (var groupObjects in checkInResult)
			{
				var parameterGroup = groupsGateway.GetParameterGroup(groupObjects.GroupId, true)!;

				// Only groups with revision and desktop support are handled, and only for objects
				// that are not deleted and are past version 1.
				if (parameterGroup.SupportsRevisions && parameterGroup.SupportsDesktop)
				{
					var objectsKeys = groupObjects.Objects.Where(obj => !obj.Deleted && obj.Version > 1).Select(obj => obj.Key.Id).ToList();

					if (objectsKeys.Count == 0)
						continue;

					// Pairs each row of an object ("actual") with an older row ("prev") whose
					// LogicalObjectGUID differs, and left-joins that older version's
					// ChangelistObjects entry. Example: object 8 at version 3, whose version 2 has
					// another GUID, yields the key of version 2, its GUID and its changelist entry
					// if there is one.
					var selectQuery = SelectQueryBuilder.Create(parameterGroup, "actual", Database)
						.AddField("prev", SystemFields.ObjectPK)
						.AddField("prev", SystemFields.ObjectID)
						.AddField("prev", SystemFields.LogicalObjectGUID)
						.AddField("changelist", Fields.ChangelistObjects.PK)
						.WithOneOfTerm(Database.Naming.GetFieldName("actual", SystemFields.ObjectID), objectsKeys)
						.WithTerm(Database.Naming.GetFieldName("actual", SystemFields.LogicalObjectGUID), OperationType.NotEqual, Database.Naming.GetFieldName("prev", SystemFields.LogicalObjectGUID));

					var join = selectQuery.AddJoin(parameterGroup, "prev", JoinType.Inner);
					join.On.AddTerm("actual", SystemFields.ObjectID, OperationType.Equal, "prev", SystemFields.ObjectID);
					join.On.AddTerm(selectQuery.Field("actual", SystemFields.Version), OperationType.GreaterThan, selectQuery.Field("prev", SystemFields.Version));

					var changelistJoin = selectQuery.AddJoin<SystemTables>(SystemTables.ChangelistObjects, "changelist", JoinType.LeftOuter, false);
					changelistJoin.On.AddTerm("changelist", Fields.ChangelistObjects.GroupID, OperationType.Equal, parameterGroup.Key.Id);
					changelistJoin.On.AddTerm("changelist", Fields.ChangelistObjects.ObjectID, OperationType.Equal, "prev", SystemFields.ObjectID);
					changelistJoin.On.AddTerm("changelist", Fields.ChangelistObjects.ObjectVersion, OperationType.Equal, "prev", SystemFields.Version);

					List<int> versionsForUpdate = new List<int>();
					List<int> changelistIdFromVersionForeignKey = new List<int>();
					using (new DatabaseSession(Database))
					using (var reader = selectQuery.ExecuteReader())
					{
						while (reader.Read())
						{
							versionsForUpdate.Add(reader.GetInt32(0));
							// Each row read sets PrevLogicalObjectGuid on the matching result
							// object; when several older versions match, the last one read wins.
							groupObjects.Objects.First(o => o.Key.Id == reader.GetInt32(1))
								.PrevLogicalObjectGuid = reader.GetGuid(2);
							if (!reader.IsDBNull(3))
							{
								changelistIdFromVersionForeignKey.Add(reader.GetInt32(3));
							}
						}
					}

					// The older version rows that were found are deleted, followed by their
					// ChangelistObjects entries.
					DeleteQueryBuilder.Create(parameterGroup, Database)
						.WithOneOfTerm(SystemFields.ObjectPK, versionsForUpdate)
						.ExecuteNonQuery();

					DeleteQueryBuilder.Create<SystemTables>(SystemTables.ChangelistObjects, Database)
						.WithOneOfTerm(Fields.ChangelistObjects.PK, changelistIdFromVersionForeignKey)
						.ExecuteNonQuery();
				}
			}
		}

		private static void RaiseServerEvents(List<GroupObjects<ReferenceDataObject>> groups, bool keepCheckedOut)
		{
			// Without a server events manager nothing is raised; otherwise one event is raised per
			// non-null object in each group that has a handler.
			if (ServerEventsManager.Instance is null)
				return;

			foreach (var obj in groups
						 .Where(g => ServerEventsManager.Instance.ContainsHandler(g.GroupId))
						 .SelectMany(g => g.Objects)
						 .Where(o => !(o is null)))
			{
				ServerEventsManager.Instance.ServerEventRaised(obj.GroupId, obj.Key.Id, keepCheckedOut ? obj.SourceVersion : obj.Version);
			}
		}

		/// <summary>
		/// The values match the tags written by the two selects in CheckLinkedInstances; its switch
		/// ignores any other tag.
		/// </summary>
		private enum AfterCheckInInstanceObjectState
		{
			Deleted = 1,
			Added = 2
		}
	}
}
