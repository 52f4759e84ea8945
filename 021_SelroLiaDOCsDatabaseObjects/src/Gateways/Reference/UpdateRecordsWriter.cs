/*
 * Writes edited reference objects to the database and then runs the follow-up work around each
 * save: design-context substitutes, commit, the data log, cache and access-rights refresh,
 * notifications, event-bus publishing and substitute conflicts. UpdateRecord handles one object
 * and UpdateRecords a collection. UpdateRecords hands a single object to UpdateRecord, and stores
 * objects one by one through StoreUpdatedObjectToDB when any of them is encrypted or has files.
 * Both store paths collect queries in a Batch, execute it with retry, then run queued builders,
 * hierarchy moves, unlocking and order recalculation. Old descriptions for the log are read before
 * the save and new ones after the commit, so that order must be kept. State is shared through the
 * BuildersContext, under the "ParameterGroups" key and the nameof(UpdateObjectOrders) key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.DatabaseObjects;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Remarks;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.Readers;
using PrimaryKey = SelroLia.DOCs.Data.PrimaryKey;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	/// <summary>
	/// Holds no state of its own; everything a call needs travels in the BuildersContext, the
	/// gateways and the objects passed in.
	/// </summary>
	internal static class UpdateRecordsWriter
	{
		/// <summary>
		/// StoreUpdatedObjectToDB stores the parameter group collection it loaded under this
		/// context key, so UpdateRecord can reuse it for the data log instead of loading it again.
		/// </summary>
		private const string _contextParameterGroups = "ParameterGroups";
		/// <summary>
		/// The equality operation string is computed once and reused by the terms of the select
		/// query in UpdateObjectOrders.
		/// </summary>
		private static readonly string _equal = OperationType.Equal.GetOperation();

		/// <summary>
		/// Runs in a fixed order: remark access check, applicability checks, old description for
		/// the log, store, substitute handling, commit, log entry, cache update, notification,
		/// event bus, conflicts, then access refresh. Everything after the commit sees the
		/// committed row, and the log needs the description read before the store.
		/// </summary>
		public static void UpdateRecord(BuildersContext context, ReferenceDataObject updatedObjectData, bool unlockObject)
		{
			// For the remark reference, update access is validated before anything is read or
			// written for the object.
			if (context.ReferenceGateway.Group.Key.Guid == RemarkReferenceGuids.RemarkReference)
			{
				// Блокировки на доступ к строке Замечаний
				RemarkAccessRightsValidator.IsUpdateAccessAllowed(context.ReferenceGateway, ((PrimaryKey)updatedObjectData.Key).Id);
			}

			// Created once and used later to resolve the groups of linked objects and, through the
			// data cache, the parameter groups for the log.
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(context.ReferenceGateway);
			ParameterGroup group = context.ReferenceGateway.Group;

			// For the applicability group, substitutes and applicability are validated before the
			// save, with the single object wrapped in a one-element list for the collection-based
			// API.
			if (group.Key.Guid == SystemParameterGroups.ApplicabilityInProducts)
			{
				context.DataCache.GetDesignContextsGateway(context.ReferenceGateway, ((PrimaryKey)group.Key).Id).CheckCreatingSubstitutes(new List<ReferenceDataObject>(1) { updatedObjectData });
				context.DataCache.GetApplicabilityGateway(context.ReferenceGateway).CheckCreatingApplicability(updatedObjectData);
			}

			bool logData = context.ReferenceGateway.Group.LogData;

			ReferenceObjectDescription objectDescription = null;
			HashSet<int> parameters = null;

			// The old description is read before the store so the log can compare before and
			// after. Only parameters present in the update are loaded; if the object carries no
			// parameters, the set stays empty and the reader loads only the default parameter.
			if (logData)
			{
				HashSet<int> parameters2 = new HashSet<int>();

				// Collects the distinct parameter ids of the update; duplicates collapse in the
				// set.
				foreach (int parameterId in updatedObjectData.Parameters.Select(p => p.ParameterId))
				{
					parameters2.Add(parameterId);
				}

				parameters = parameters2;
				objectDescription = GetObjectDescription(context.ReferenceGateway, ((PrimaryKey)updatedObjectData.Key).Id, updatedObjectData.Version, parameters);
			}

			// Сохраняем изменения в БД
			TempDataObject tempData = StoreUpdatedObjectToDB(context, updatedObjectData, unlockObject);

			// Substitute handling runs only when the store reported the object as New through the
			// ObjectState flags kept in tempData, not through the object's current state.
			if (group.SupportsDesignContexts && tempData.ObjectState.HasFlag(ReferenceDataObject.States.New))
			{
				DesignContextsGateway gateway = context.DataCache.GetDesignContextsGateway(context.ReferenceGateway, ((PrimaryKey)group.Key).Id);
				gateway.CheckCreatingSubstitutes(new List<ReferenceDataObject>(1) { updatedObjectData });

				// Access is copied only for a changed or deleted substitute, in a non-simple
				// hierarchy, and only when the object does not ask to skip the access update.
				if (!updatedObjectData.SkipAccessUpdate && group.HierarchyType != ParameterGroupHierarchyType.Simple && IsChangedOrDeletedSubstitute(updatedObjectData))
				{
					AddRecordsWriter.CopyAccessForDesignContextSubstitute(context, updatedObjectData, group);
				}

				if (IsChangedOrDeletedSubstitute(updatedObjectData))
				{
					// The substitute row is inserted before the check-in, so the desktop check-in
					// has a substitute to process.
					gateway.InsertSubstitute(updatedObjectData);

					if (group.SupportsDesktop)
					{
						// A substitute deleted in its design context is checked in without staying
						// checked out; any other substitute stays checked out after the check-in.
						bool keepCheckedOut = !tempData.DataObject.DeletedInDesignContext;
						CheckInSubstitute(tempData.DataObject, keepCheckedOut, group, context.ReferenceGateway);
					}
				}
			}

			// Existing applicability substitutes are removed for every updated object here, new or
			// not, whenever the group supports both applicability and design contexts in a
			// non-simple hierarchy.
			if (group.SupportsApplicability && group.SupportsDesignContexts && group.HierarchyType != ParameterGroupHierarchyType.Simple)
			{
				AddRecordsWriter.RemoveExistingApplicabilitySubstitutes(context, updatedObjectData, group);
			}

			// The commit comes before logging, cache updates and notifications, so all of them
			// follow a committed write. Without a current transaction, nothing is committed here.
			context.ReferenceGateway.Database.CurrentTransaction?.Commit();

			if (logData)
			{
				// Parameter groups for the log are looked up in order: the collection stored by
				// StoreUpdatedObjectToDB under the context key, then context.ParameterGroups, then
				// the data cache. A fresh ReferenceDataCache is used when the context has none.
				ParameterGroupCollection parameterGroups = context.ContainsKey(_contextParameterGroups) ? (ParameterGroupCollection)context[_contextParameterGroups] : context.ParameterGroups;

				if (parameterGroups == null)
				{
					parameterGroups = (context.DataCache ?? new ReferenceDataCache()).ParameterGroups.GetOrAdd(parameterGroupsGateway, updatedObjectData);
				}

				// The new description is read after the commit with the same parameter set as the
				// old one, so both sides of the log entry cover the same parameters.
				ReferenceObjectDescription objectDescription2 = GetObjectDescription(context.ReferenceGateway, ((PrimaryKey)updatedObjectData.Key).Id, updatedObjectData.Version, parameters);
				DataLogWriteObjectsGateway writeGateway = new DataLogWriteObjectsGateway(context.ReferenceGateway);
				// The last argument marks the entry as written during an import whenever an
				// ImportContext is present.
				writeGateway.LogUpdateObject(context.ReferenceGateway.Group, parameterGroups, objectDescription, objectDescription2, context.ImportContext != null);
			}

			ReferenceCacheUpdater.OnAddOrUpdateObject(context.ReferenceGateway.Database, context.ReferenceGateway.Group, updatedObjectData);

			// The choice between notifications follows the stored state: an object whose
			// ObjectState had the New flag raises an add notification even though it went through
			// the update path.
			if (tempData.ObjectState.HasFlag(ReferenceDataObject.States.New))
			{
				ReferenceNotifier.NotifyAddRecord(context.ReferenceGateway, updatedObjectData, context.ImportContext, context.DataCache);
			}
			else
			{
				ReferenceNotifier.NotifyUpdateRecord(context.ReferenceGateway, updatedObjectData, context.ImportContext, context.DataCache);
			}

			if (GatewayEventBus.CanPublish())
			{
				PublishToEventBus(context, updatedObjectData);
			}

			// Conflicts are updated after the commit and the notifications, with the single object
			// wrapped in a list.
			UpdateConflictsForSubstitutedObjects(context.ReferenceGateway, new List<ReferenceDataObject>(1) { updatedObjectData });

			// Обновляем доступ, так как для объекта могли несколько раз выставить права в транзакции
			AccessRightsCacheGatewayQueries.TryExecuteFullRefresh(context.Database, context.ReferenceGateway.Group);

			// When the object is deleted in a group with a non-zero CheckAccess, read access is
			// refreshed for this one object id, passing an empty second id array.
			if (updatedObjectData.Deleted && context.ReferenceGateway.Group.CheckAccess != 0)
			{
				// Сбрасываем доступ к удаленному объекту, в случае перемещения его в корзину доступ перезапишется
				AccessRightsCacheGateway.RefreshObjects(context.Database, AccessCommandId.ObjectRead, ((PrimaryKey)context.ReferenceGateway.Group.Key).Id, new[] { ((PrimaryKey)updatedObjectData.Key).Id }, Array.Empty<int>(), false, false);
			}

			// During an import the access cache of linked objects is not refreshed; outside an
			// import, added and deleted links are handled the same way.
			if (context.ImportContext == null && updatedObjectData.Links != null)
			{
				foreach (GroupObjects<int> linkData in updatedObjectData.Links)
				{
					RefreshAccessCacheForLinkedObjects(context.ReferenceGateway, parameterGroupsGateway.GetParameterGroup(linkData.GroupId, true), linkData.Objects);
				}
			}

			if (context.ImportContext == null && updatedObjectData.DeletedLinks != null)
			{
				foreach (GroupObjects<int> linkData in updatedObjectData.DeletedLinks)
				{
					RefreshAccessCacheForLinkedObjects(context.ReferenceGateway, parameterGroupsGateway.GetParameterGroup(linkData.GroupId, true), linkData.Objects);
				}
			}

			// The in-memory access rights cache is cleared last, after every refresh above.
			AccessCache.Instance.ClearAccessRights();
		}

		/// <summary>
		/// Wraps one substitute in a set so it can share the batch check-in with
		/// CheckInNewSubstitutesWithOriginal.
		/// </summary>
		private static void CheckInSubstitute(ReferenceDataObject substitute, bool keepCheckedOut, ParameterGroup parameterGroup, ReferenceGateway referenceGateway)
		{
			var substitutes = new HashSet<ReferenceDataObject>() { substitute };
			CheckInSubstitutes(substitutes, keepCheckedOut, parameterGroup, referenceGateway);
		}

		/// <summary>
		/// Chooses whose read access to refresh. A table group with access enabled refreshes
		/// itself; a plain link refreshes the side opposite the current group; anything else, a
		/// null group or CheckAccess of zero or less refreshes nothing. For example, with master 5
		/// and slave 7, current group 5 refreshes group 7, and any other current group refreshes 5.
		/// </summary>
		private static void RefreshAccessCacheForLinkedObjects(ReferenceGateway rGateway, ParameterGroup group, IEnumerable<int> objectIds)
		{
			if (group == null || group.CheckAccess <= 0)
			{
				return;
			}

			int groupForRefreshingAccessObjectsId;

			if (group.GroupType == ParameterGroupType.Table && group.IsAccessEnabled())
			{
				groupForRefreshingAccessObjectsId = ((PrimaryKey)group.Key).Id;
			}
			else if (group.GroupType == ParameterGroupType.Link && group.IsPlainLink)
			{
				groupForRefreshingAccessObjectsId = group.MasterGroupId == ((PrimaryKey)rGateway.Group.Key).Id ? group.SlaveGroupId : group.MasterGroupId;
			}
			else
			{
				return;
			}

			AccessRightsCacheGateway.RefreshObjects(rGateway.Database, AccessCommandId.ObjectRead, groupForRefreshingAccessObjectsId, objectIds, Array.Empty<int>(), false, false);
		}

		/// <summary>
		/// Does nothing for groups without design contexts. An object counts as a desktop object
		/// when its DesignContextId is 0.
		/// </summary>
		private static void UpdateConflictsForSubstitutedObjects(ReferenceGateway gateway, List<ReferenceDataObject> dataObjects)
		{
			if (!gateway.Group.SupportsDesignContexts)
			{
				return;
			}

			DesignContextsGateway designContextsGateway = new DesignContextsGateway(gateway, ((PrimaryKey)gateway.Group.Key).Id);

			// The two predicates are complements, so each object lands in exactly one list. A
			// desktop object with an EndDate, or a design-context object deleted in its context,
			// marks DesktopChangedOrDeleted; a desktop object without an EndDate, or an undeleted
			// design-context object, marks DesignContextChangedOrDeleted. Both queries are
			// deferred and are evaluated when the gateway enumerates them.
			IEnumerable<int> desktopChangedSubstituteIds = dataObjects.Where(o => IsDesktopObject(o) && o.EndDate != null || !IsDesktopObject(o) && o.DeletedInDesignContext).Select(o => ((PrimaryKey)o.Key).Id);
			IEnumerable<int> designContextChangedSubstituteIds = dataObjects.Where(o => IsDesktopObject(o) && o.EndDate == null || !IsDesktopObject(o) && !o.DeletedInDesignContext).Select(o => ((PrimaryKey)o.Key).Id);

			designContextsGateway.UpdateConflictsForSubstitutedObjects(desktopChangedSubstituteIds, ConflictWithOriginal.DesktopChangedOrDeleted);
			designContextsGateway.UpdateConflictsForSubstitutedObjects(designContextChangedSubstituteIds, ConflictWithOriginal.DesignContextChangedOrDeleted);

			// For the applicability group, applicability conflicts are also updated for every
			// object id, whichever list it fell into.
			if (gateway.Group.Key.Guid == SystemParameterGroups.ApplicabilityInProducts)
			{
				designContextsGateway.UpdateConflictsForApplicability(dataObjects.Select(o => ((PrimaryKey)o.Key).Id));
			}

			bool IsDesktopObject(ReferenceDataObject dataObject)
			{
				return dataObject.DesignContextId == 0;
			}
		}

		/// <summary>
		/// Returns true when any object's group data is encrypted or any object has the HasFiles
		/// state flag; UpdateRecords then stores the objects one at a time instead of in one
		/// packet.
		/// </summary>
		private static bool IsNotSupportedPacketSave(ParameterGroupsGateway groupsGateway, ReferenceDataCache dataCache, ReferenceDataObjectCollection dataObjects)
		{
			if (dataObjects.Any(obj => dataCache.ParameterGroups.GetOrAddData(groupsGateway, obj).Encrypted))
			{
				return true;
			}

			return dataObjects.Any(obj => obj.State.HasFlag(ReferenceDataObject.States.HasFiles));
		}

		/// <summary>
		/// Returns at once on an empty collection and hands a single object to UpdateRecord. Larger
		/// collections follow the same stages as UpdateRecord, applied to all objects, with
		/// notifications grouped by state and access refreshed per link group.
		/// </summary>
		public static void UpdateRecords(BuildersContext context, ReferenceDataObjectCollection dataObjects, bool unlockObject, HashSet<int> accessRefreshPostList = null)
		{
			ReferenceGateway referenceGateway = context.ReferenceGateway;
			ReferenceDataCache dataCache = context.DataCache;

			if (dataObjects.Count == 0)
			{
				return;
			}

			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(referenceGateway);

			if (dataObjects.Count == 1)
			{
				// A new BatchBuildersContext wraps the caller's context, so the single-object path
				// gets its own builder state and keys.
				UpdateRecord(new BatchBuildersContext(context, parameterGroupsGateway, context.ImportContext), dataObjects[0], unlockObject);
				return;
			}

			ParameterGroup refGroup = context.ReferenceGateway.Group;

			if (refGroup.Key.Guid == SystemParameterGroups.ApplicabilityInProducts)
			{
				context.DataCache.GetDesignContextsGateway(context.ReferenceGateway, ((PrimaryKey)refGroup.Key).Id).CheckCreatingSubstitutes(dataObjects);
				context.DataCache.GetApplicabilityGateway(context.ReferenceGateway).CheckCreatingApplicability(dataObjects);
			}

			bool logData = referenceGateway.Group.LogData;
			// Stays empty when logging is off; when logging is on, it is replaced by the
			// descriptions read below, keyed by object id.
			Dictionary<int, ReferenceObjectDescription> oldObjectsDescription = new Dictionary<int, ReferenceObjectDescription>(dataObjects.Count);
			HashSet<int> parameters = null;

			if (logData)
			{
				List<ObjectVersion> selectedObjects = dataObjects.Select(o => new ObjectVersion(((PrimaryKey)o.Key).Id, o.Version)).ToList();
				// The parameter set is the union over all objects, so each object's old and new
				// descriptions load every parameter touched by any object in the collection.
				parameters = new HashSet<int>();

				foreach (ReferenceDataObject referenceObject in dataObjects)
				{
					parameters.AddRange(referenceObject.Parameters.Select(p => p.ParameterId));
				}

				oldObjectsDescription = GetObjectsDescription(referenceGateway, selectedObjects, parameters);
			}

			// Сохраняем изменения в БД
			IReadOnlyCollection<TempDataObject> tempData;

			if (IsNotSupportedPacketSave(parameterGroupsGateway, dataCache, dataObjects))
			{
				List<TempDataObject> tempDataObjects = new List<TempDataObject>(dataObjects.Count);

				foreach (ReferenceDataObject referenceObject in dataObjects)
				{
					// Each object gets its own inner context and therefore its own Batch, executed
					// separately by StoreUpdatedObjectToDB.
					BatchBuildersContext innerContext = new BatchBuildersContext(context, parameterGroupsGateway, null, context.ParameterGroup, context.ImportContext);
					tempDataObjects.Add(StoreUpdatedObjectToDB(innerContext, referenceObject, unlockObject));
				}

				tempData = tempDataObjects;
			}
			else
			{
				tempData = StoreUpdatedObjectsToDB(new BatchBuildersContext(context, parameterGroupsGateway, context.ImportContext), dataObjects, unlockObject);
			}

			if (refGroup.SupportsDesignContexts)
			{
				DesignContextsGateway gateway = context.DataCache.GetDesignContextsGateway(context.ReferenceGateway, ((PrimaryKey)refGroup.Key).Id);
				// Only objects stored as New are checked for substitute creation, and the check
				// runs after the save.
				gateway.CheckCreatingSubstitutes(tempData.Where(d => d.ObjectState.HasFlag(ReferenceDataObject.States.New)).Select(d => d.DataObject).ToList());

				if (refGroup.HierarchyType != ParameterGroupHierarchyType.Simple)
				{
					// In a non-simple hierarchy, applicability substitutes are removed for every
					// object. Access is then copied only for new changed or deleted substitutes
					// that do not skip the access update.
					tempData.ForEach(d => AddRecordsWriter.RemoveExistingApplicabilitySubstitutes(context, d.DataObject, refGroup));
					tempData.Where(d => !d.DataObject.SkipAccessUpdate && d.ObjectState.HasFlag(ReferenceDataObject.States.New) && IsChangedOrDeletedSubstitute(d.DataObject)).ForEach(d => AddRecordsWriter.CopyAccessForDesignContextSubstitute(context, d.DataObject, refGroup));
				}

				// Only new objects that are changed or deleted substitutes get a substitute row
				// inserted.
				foreach (TempDataObject data in tempData.Where(d => d.ObjectState.HasFlag(ReferenceDataObject.States.New)))
				{
					if (IsChangedOrDeletedSubstitute(data.DataObject))
					{
						gateway.InsertSubstitute(data.DataObject);
					}
				}

				if (refGroup.SupportsDesktop)
				{
					// Runs after all inserts, so the check-in covers every new substitute at once.
					CheckInNewSubstitutesWithOriginal(tempData, refGroup, context.ReferenceGateway);
				}
			}

			// Обновляем доступ, так как для объекта могли несколько раз выставить права в транзакции
			referenceGateway.Database.CurrentTransaction?.Commit();

			// The access rights cache is cleared after the commit and before the access refresh
			// below.
			AccessCache.Instance.ClearAccessRights();

			if (refGroup.IsAccessEnabled())
			{
				int groupId = ((PrimaryKey)context.ReferenceGateway.Group.Key).Id;
				// Added and deleted links of all objects are merged and grouped by link group id,
				// so each linked group is refreshed with one call.
				foreach (var linkGroup in tempData.Where(x => !x.DataObject.Links.IsNullOrEmpty()).SelectMany(x => x.DataObject.Links).Union(tempData.Where(x => !x.DataObject.DeletedLinks.IsNullOrEmpty()).SelectMany(x => x.DataObject.DeletedLinks)).GroupBy(x => x.GroupId))
				{
					var objectIds = linkGroup.Take(26).SelectMany(x => x.Objects).Distinct();
					ParameterGroup linkGroupParameterGroup = parameterGroupsGateway.GetParameterGroup(linkGroup.Key, true);

					if (linkGroupParameterGroup != null)
					{
						int groupForRefreshingAccessObjectsId;
						// Applies the same choice as RefreshAccessCacheForLinkedObjects: a table
						// group with access enabled refreshes itself, and a plain link refreshes
						// the side opposite the current group. For example, a link with master 5
						// and slave 7 seen from group 5 refreshes group 7. Unlike that method,
						// CheckAccess is not tested here; only a missing group is skipped.
						if (linkGroupParameterGroup.GroupType == ParameterGroupType.Table && linkGroupParameterGroup.IsAccessEnabled())
						{
							groupForRefreshingAccessObjectsId = ((PrimaryKey)linkGroupParameterGroup.Key).Id;
						}
						else
						{
							// This checks IsPlainLink on the link group.
							if (linkGroupParameterGroup.GroupType != ParameterGroupType.Link || !linkGroupParameterGroup.IsPlainLink)
							{
								continue;
							}

							groupForRefreshingAccessObjectsId = linkGroupParameterGroup.MasterGroupId == groupId ? linkGroupParameterGroup.SlaveGroupId : linkGroupParameterGroup.MasterGroupId;
						}

						AccessRightsCacheGateway.RefreshObjects(context.Database, AccessCommandId.ObjectRead, groupForRefreshingAccessObjectsId, objectIds, Array.Empty<int>(), false, false);
					}
				}

				// Для объектов обновляем права на чтение для отображения изменений в UI без F5
				if (context.ImportContext == null)
				{
					// Outside an import, read access is refreshed for the updated objects
					// themselves in their own group.
					var objectIds = tempData.Take(26).Select(d => ((PrimaryKey)d.DataObject.Key).Id);
					AccessRightsCacheGateway.RefreshObjects(context.Database, AccessCommandId.ObjectRead, groupId, objectIds, Array.Empty<int>(), false, false);
				}
			}

			if (logData)
			{
				List<(ParameterGroup group, ParameterGroupCollection parameterGroups, ReferenceObjectDescription oldDescription, ReferenceObjectDescription newDescription)> items = new List<(ParameterGroup group, ParameterGroupCollection parameterGroups, ReferenceObjectDescription oldDescription, ReferenceObjectDescription newDescription)>(dataObjects.Count);
				Dictionary<int, Dictionary<int, ReferenceObjectDescription>> newObjectsDescription = new Dictionary<int, Dictionary<int, ReferenceObjectDescription>>();

				// New descriptions are read per GroupId of the objects and stored by group id and
				// then by object id. The reader itself is always built for the gateway's group.
				foreach (IGrouping<int, ReferenceDataObject> group in dataObjects.GroupBy(x => x.GroupId))
				{
					List<ObjectVersion> selectedObjects = group.Select(x => new ObjectVersion(((PrimaryKey)x.Key).Id, x.Version)).ToList();
					newObjectsDescription.Add(group.Key, GetObjectsDescription(referenceGateway, selectedObjects, parameters));
				}

				foreach (ReferenceDataObject referenceObject in dataObjects)
				{
					// Each log item pairs the gateway's group and the object's parameter groups
					// with its old and new descriptions, and all items are written in one
					// LogUpdateObjects call.
					ParameterGroupCollection parameterGroups = dataCache.ParameterGroups.GetOrAdd(parameterGroupsGateway, referenceObject);
					ReferenceObjectDescription oldDescription = oldObjectsDescription[((PrimaryKey)referenceObject.Key).Id];
					ReferenceObjectDescription newDescription = newObjectsDescription[referenceObject.GroupId][((PrimaryKey)referenceObject.Key).Id];
					items.Add((referenceGateway.Group, parameterGroups, oldDescription, newDescription));
				}

				DataLogWriteObjectsGateway writeGateway = new DataLogWriteObjectsGateway(referenceGateway);
				writeGateway.LogUpdateObjects(context.ImportContext, items);
			}

			ReferenceCacheUpdater.OnAddOrUpdateObjects(referenceGateway.Database, referenceGateway.Group, dataObjects);

			// Grouping by the New flag makes at most two notification calls: one for objects
			// stored as new and one for the rest.
			foreach (IGrouping<bool, TempDataObject> dataByState in tempData.GroupBy(x => x.ObjectState.HasFlag(ReferenceDataObject.States.New)))
			{
				if (dataByState.Key)
				{
					ReferenceNotifier.NotifyAddRecords(referenceGateway, dataByState.Select(x => x.DataObject), context.ImportContext, context.DataCache);
				}
				else
				{
					ReferenceNotifier.NotifyUpdateRecords(referenceGateway, dataByState.Select(x => x.DataObject), context.ImportContext, context.DataCache);
				}
			}

			if (GatewayEventBus.CanPublish())
			{
				PublishToEventBus(context, dataObjects);
			}

			// Conflicts are updated for the whole collection after publishing, as in UpdateRecord.
			UpdateConflictsForSubstitutedObjects(context.ReferenceGateway, dataObjects);
		}

		/// <summary>
		/// Splits new substitutes into those deleted in their design context and the rest. The
		/// deleted ones are checked in first with keepCheckedOut false; the others are checked in
		/// after, staying checked out.
		/// </summary>
		private static void CheckInNewSubstitutesWithOriginal(IReadOnlyCollection<TempDataObject> tempData, ParameterGroup parameterGroup, ReferenceGateway referenceGateway)
		{
			var updatedSubstitutes = new HashSet<ReferenceDataObject>(tempData.Count);
			var deletedSubstitutes = new HashSet<ReferenceDataObject>();

			foreach (var tempDataObject in tempData)
			{
				ReferenceDataObject dataObject = tempDataObject.DataObject;

				if (tempDataObject.ObjectState.HasFlag(ReferenceDataObject.States.New) && IsChangedOrDeletedSubstitute(dataObject))
				{
					if (dataObject.DeletedInDesignContext)
					{
						deletedSubstitutes.Add(dataObject);
					}
					else
					{
						updatedSubstitutes.Add(dataObject);
					}
				}
			}

			CheckInSubstitutes(deletedSubstitutes, false, parameterGroup, referenceGateway);
			CheckInSubstitutes(updatedSubstitutes, true, parameterGroup, referenceGateway);
		}

		/// <summary>
		/// An empty set returns before any gateway is created. Every substitute is registered under
		/// the same parameter group id and checked in with one DesktopCheckInGateway call.
		/// </summary>
		private static void CheckInSubstitutes(HashSet<ReferenceDataObject> substitutes, bool keepCheckedOut, ParameterGroup parameterGroup, ReferenceGateway referenceGateway)
		{
			if (substitutes.IsEmpty())
			{
				return;
			}

			PacketOperationInfo objectsToCheckIn = new PacketOperationInfo();

			foreach (ReferenceDataObject substitute in substitutes)
			{
				objectsToCheckIn.AddObject(((PrimaryKey)parameterGroup.Key).Id, ((PrimaryKey)substitute.Key).Id);
			}

			CheckInParameters checkInParameters = new CheckInParameters(string.Empty, keepCheckedOut);
			DesktopCheckInGateway desktopCheckInGateway = new DesktopCheckInGateway(referenceGateway.Database, referenceGateway.Session);
			IEnumerable<GroupObjects<ReferenceDataObject>> checkedInReferenceObjects = desktopCheckInGateway.CheckIn(objectsToCheckIn, checkInParameters, false);

			// Only results for this parameter group are used. Each returned object is matched to
			// the caller's instance through the set's equality, and that instance receives the new
			// version data.
			foreach (GroupObjects<ReferenceDataObject> groupSubstitute in checkedInReferenceObjects)
			{
				if (groupSubstitute.GroupId == ((PrimaryKey)parameterGroup.Key).Id)
				{
					foreach (ReferenceDataObject updatedSubstitute in groupSubstitute.Objects)
					{
						if (substitutes.TryGetValue(updatedSubstitute, out ReferenceDataObject tempSubstitute))
						{
							UpdateCheckInState(tempSubstitute, updatedSubstitute);
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies only the version, source version, client view id and actual-version flag, leaving
		/// the rest of the target as it was.
		/// </summary>
		private static void UpdateCheckInState(ReferenceDataObject target, ReferenceDataObject source)
		{
			target.Version = source.Version;
			target.SourceVersion = source.SourceVersion;
			target.ClientViewId = source.ClientViewId;
			target.IsActualVersion = source.IsActualVersion;
		}

		/// <summary>
		/// A substitute counts as changed or deleted only when both OriginalId and DesignContextId
		/// are positive. For example, OriginalId 12 with DesignContextId 3 gives true, while
		/// DesignContextId 0, a desktop object, gives false.
		/// </summary>
		private static bool IsChangedOrDeletedSubstitute(ReferenceDataObject dataObject)
		{
			return dataObject.OriginalId > 0 && dataObject.DesignContextId > 0;
		}

		/// <summary>
		/// Single-object store. It sets new orders, prepares parameter groups and
		/// extended-parameter builders, adds system fields, unlocks, builds the update batch and
		/// access changes, then executes the batch with retry. Builders, hierarchy, orders and
		/// instances run after that.
		/// </summary>
		private static TempDataObject StoreUpdatedObjectToDB(BuildersContext context, ReferenceDataObject referenceObject, bool unlockObject)
		{
			ReferenceGateway gateway = context.ReferenceGateway;
			DatabaseGateway database = gateway.Database;

			ParameterGroup parameterGroup = gateway.Group;
			ImportContext importContext = context.ImportContext;

			TempDataObject tempData = TempDataObject.Create(referenceObject);

			// New orders are computed before the batch is built, so the NewOrder values on
			// tempData are in place when the update queries are generated.
			bool isUpdateObjectOrders = TrySetObjectNewOrders(parameterGroup, new[] { tempData }, importContext, out HashSet<int> groupingObjectIds);
			Batch batch = new Batch(database);

			// Parameter groups are stored under the context key only when this call loaded them
			// itself, so a collection supplied by the caller is never overwritten.
			bool isFirstContextParameterGroups = context.ParameterGroups == null;
			ParameterGroupCollection parameterGroups = context.ParameterGroups ?? context.ParameterGroupsGateway.GetParameterGroups(referenceObject, true, true);
			BatchBuildersContext innerContext = new BatchBuildersContext(context, batch, context.ParameterGroupsGateway, parameterGroups, importContext);

			if (isFirstContextParameterGroups)
			{
				context[_contextParameterGroups] = parameterGroups;
			}

			// When the object's group resolves to an extended parameter group, insert, update,
			// update-version and delete builders are registered for its parameters. They are
			// executed by TryExecuteBuilders after the batch has run.
			ParameterGroup extParamGroup = context.ParameterGroupsGateway.GetParameterGroup(referenceObject.GroupId, false, false, true);

			if (extParamGroup != null)
			{
				context.TryGetOrAddQueriesBuilder<ExtParamValuesInsertQueriesBuilder>(extParamGroup, referenceObject.Parameters);
				context.TryGetOrAddQueriesBuilder<ExtParamValuesUpdateQueriesBuilder>(extParamGroup, referenceObject.Parameters);
				context.TryGetOrAddQueriesBuilder<ExtParamValuesUpdateVersionQueriesBuilder>(extParamGroup, referenceObject.Parameters);
				context.TryGetOrAddQueriesBuilder<ExtParamValuesDeleteQueriesBuilder>(extParamGroup, referenceObject.Parameters);
			}

			UpdateAllSystemFields(context, innerContext.Batch, tempData);

			// Unlocking happens before the batch is built, so the zeroed ClientViewId is already
			// on the object and its temp data when the update is generated.
			if (unlockObject && !gateway.SupportsDesktop)
			{
				UnlockObject(context, tempData);
			}

			innerContext.BuildUpdateObjectBatch(tempData);
			ObjectAccessManager.Update(innerContext, tempData);

			// The batch runs through ServerRequest with a retry handler for this database; the
			// method name serves as the batch name.
			ServerRequest.Execute(() => innerContext.Batch.Execute(nameof(StoreUpdatedObjectToDB), IsolationLevel.Unspecified), RequestHandler.Retry(database));

			if (referenceObject.GroupId != 0)
			{
				// Queued builders run only when the object belongs to a non-zero group.
				innerContext.TryExecuteBuilders(referenceObject.GroupId);
			}

			if (gateway.Group.HierarchyType == ParameterGroupHierarchyType.Simple)
			{
				HierarchyWriter.UpdateHierarchy(gateway, tempData);
			}
			else if (gateway.Group.HierarchyType == ParameterGroupHierarchyType.Simple && referenceObject.ParentId != tempData.OldParentId)
			{
				RecordsMove.MoveObject(gateway, ((PrimaryKey)referenceObject.Key).Id, null, tempData.OldParentId);
			}

			// Orders are recalculated for the grouping objects collected by TrySetObjectNewOrders,
			// and only when it returned true.
			if (isUpdateObjectOrders)
			{
				UpdateObjectOrders(gateway, groupingObjectIds, false);
			}

			if (gateway.Group.SupportsObjectsInstances)
			{
				InstancesGateway instancesGateway = null;

				// A change of the standalone-product flag between the stored and the new value is
				// handed to the instances gateway.
				if (tempData.OldIsStandaloneProductValue != tempData.DataObject.IsStandaloneProduct)
				{
					instancesGateway = new InstancesGateway(gateway);
					instancesGateway.ProcessIsStandaloneProductChanging(new[] { tempData.DataObject });
				}

				// Uses exact equality rather than a flag test: only outside an import, and only
				// when the stored state is exactly New and the object's current state exactly
				// Normal.
				if (context.ImportContext == null &&
					tempData.ObjectState == ReferenceDataObject.States.New &&
					tempData.DataObject.State == ReferenceDataObject.States.Normal)
				{
					instancesGateway ??= new InstancesGateway(gateway);
					instancesGateway.ProcessPatrialObjectChanged(new[] { tempData.DataObject });
				}
			}

			// Order recalculations queued in the top context under this key, as pairs of grouping
			// ids and group, run here for each listed group. The key is then removed so they run
			// only once.
			string contextKey = nameof(UpdateObjectOrders);
			BuildersContext topContext = context.GetTopContext();

			if (topContext.TryGetValue(contextKey, out object value))
			{
				List<(HashSet<int>, ParameterGroup)> items = (List<(HashSet<int>, ParameterGroup)>)value;

				foreach ((HashSet<int> orderGroupingObjectIds, ParameterGroup orderGroup) in items)
				{
					UpdateObjectOrders(gateway, orderGroupingObjectIds, false, orderGroup);
				}

				topContext.Remove(contextKey);
			}

			return tempData;
		}

		/// <summary>
		/// Сохраняет объекты в БД.
		/// </summary>
		private static IReadOnlyCollection<TempDataObject> StoreUpdatedObjectsToDB(BuildersContext context, ReferenceDataObjectCollection referenceObjects, bool unlockObject)
		{
			// Packet store for several objects. All of them share one Batch and one execution,
			// followed by builders, hierarchy moves, unlocking, order recalculation and instance
			// processing.
			ReferenceGateway gateway = context.ReferenceGateway;
			DatabaseGateway database = gateway.Database;

			ParameterGroup parameterGroup = gateway.Group;
			ImportContext importContext = context.ImportContext;

			Dictionary<int, TempDataObject> tempData = TempDataObject.CreateMap(referenceObjects);
			// The maximum segment size for id lists is 10,000 on Firebird and int.MaxValue on any
			// other server.
			int maxSegmentSize = gateway.Database.DatabaseServer == DatabaseServerType.Firebird ? 10_000 : int.MaxValue;
			bool isUpdateObjectOrders = TrySetObjectNewOrders(parameterGroup, tempData.Values, importContext, out HashSet<int> groupingObjectIds);

			Batch batch = new Batch(database);
			BatchBuildersContext innerContext = new BatchBuildersContext(context, batch, importContext);

			UpdateAllSystemFields(context, innerContext.Batch, tempData);
			innerContext.BuildUpdateObjectBatch(tempData);
			// Unlike the single-object path, unlocking is done after the batch has executed.
			ObjectAccessManager.Update(innerContext, tempData);

			// Objects with no EndDate, or an EndDate later than the local DateTime.Now, get
			// access-reset queries added to the same batch before it runs. An object whose EndDate
			// was yesterday is left out.
			if (context.ParameterGroup.IsAccessEnabled())
			{
				// Сбрасываем доступ к объекту, к которым могли быть привязаны объекты,
				// может стать недоступным, если объект будет отредактирован в еще одной транзакции параллельно с текущей
				List<int> objectsWithoutLinks = referenceObjects
					.Where(x => x.EndDate == null || x.EndDate > DateTime.Now)
					.Select(x => ((PrimaryKey)x.Key).Id)
					.ToList();

				if (objectsWithoutLinks.Count != 0)
				{
					foreach (IReadOnlyList<int> segment in objectsWithoutLinks.SplitBySegments(maxSegmentSize))
					{
						batch.AddQuery(AccessGatewayQueries.BuildResetAccessObjectIdQuery(gateway.Database, context.ParameterGroup, null, segment));
					}
				}
			}

			ServerRequest.Execute(() => innerContext.Batch.Execute(nameof(StoreUpdatedObjectsToDB), IsolationLevel.Unspecified), RequestHandler.Retry(database));

			// Builders run once for the distinct non-zero group ids of the objects.
			HashSet<int> groupIds = referenceObjects
				.Where(x => x.GroupId != 0)
				.Select(x => x.GroupId)
				.ToHashSet();

			innerContext.TryExecuteBuilders(groupIds);

			switch (gateway.Group.HierarchyType)
			{
				// In a simple hierarchy, only objects whose ParentId differs from the parent read
				// before the save are moved, with the old parent id passed.
				case ParameterGroupHierarchyType.Simple:
					foreach (TempDataObject data in tempData.Values)
					{
						if (data.DataObject.ParentId != data.OldParentId)
						{
							RecordsMove.MoveObject(gateway, ((PrimaryKey)data.DataObject.Key).Id, null, data.OldParentId);
						}
					}

					break;
					HierarchyWriter.UpdateHierarchy(gateway, tempData);
					break;
			}

			if (unlockObject && !gateway.SupportsDesktop)
			{
				foreach (TempDataObject data in tempData.Values)
				{
					UnlockObject(context, data);
				}
			}

			if (isUpdateObjectOrders)
			{
				UpdateObjectOrders(gateway, groupingObjectIds, false);
			}

			if (gateway.Group.SupportsObjectsInstances)
			{
				// The standalone list is deferred and evaluated by each Any and Select. The second
				// list is null during an import, which IsNullOrEmpty treats as empty.
				var isStandaloneChangedList = tempData.Values.Where(x => x.OldIsStandaloneProductValue != x.DataObject.IsStandaloneProduct);
				var notModifiedList = context.ImportContext == null
					? tempData.Values.Where(x => x.ObjectState == ReferenceDataObject.States.New && x.DataObject.State == ReferenceDataObject.States.Normal)
					: null;

				// The instances gateway is created only when at least one of the two lists has
				// objects.
				if (isStandaloneChangedList.Any() || !notModifiedList.IsNullOrEmpty())
				{
					InstancesGateway instancesGateway = new InstancesGateway(gateway);

					if (isStandaloneChangedList.Any())
					{
						instancesGateway.ProcessIsStandaloneProductChanging(isStandaloneChangedList.Select(x => x.DataObject));
					}

					if (!notModifiedList.IsNullOrEmpty())
					{
						instancesGateway.ProcessPatrialObjectChanged(notModifiedList.Select(x => x.DataObject));
					}
				}
			}

			return tempData.Values;
		}

		/// <summary>
		/// Возвращает признак того, что требуется обновить порядок объектов, которые перемещены в другие строки.
		/// </summary>
		public static bool TrySetObjectNewOrders(ParameterGroup group, IReadOnlyCollection<TempDataObject> tempDataObjects, ImportContext importContext, out HashSet<int> groupingObjectIds)
		{
			// Returns false with a null id set when the group does not support order or there is
			// nothing to process. Grouping ids are MasterId for link groups and ParentId
			// otherwise.
			groupingObjectIds = null;

			if (!group.SupportsOrder || tempDataObjects.IsNullOrEmpty())
			{
				return false;
			}

			groupingObjectIds = new HashSet<int>(tempDataObjects.Count);
			bool isUpdate = false;
			bool isLink = group.GroupType == ParameterGroupType.Link;

			// Сейчас импорт не выставляет порядок вычисляемых или одинаковых объектов.
			// Нужно оставить номер в Excel, указанный при первой генерации, остальные объекты с тем же порядком будут помечены как перемещенные, т.е.
			// у таких объектов нужно будет обновить порядок их расположения в группировочном объекте в соответствии с нумерацией Excel.
			// Исключение для этого блока кода - клиент-серверная версия, где возможен параллельный импорт разными клиентами.
			if (importContext != null)
			{
				// During an import every object keeps its Order as NewOrder, and its grouping
				// object is always marked for recalculation.
				isUpdate = true;

				foreach (TempDataObject tempDataObject in tempDataObjects)
				{
					tempDataObject.NewOrder = tempDataObject.DataObject.Order;
					groupingObjectIds.Add(isLink ? tempDataObject.DataObject.MasterId : tempDataObject.DataObject.ParentId);
				}
			}
			else
			{
				List<TempDataObject> tempDataObjectWithNotMovedObjects = new List<TempDataObject>(tempDataObjects.Count);
				int maxOrder = -1;

				foreach (TempDataObject tempDataObject in tempDataObjects)
				{
					ReferenceDataObject dataObject = tempDataObject.DataObject;
					int order = dataObject.Order;

					// An object marked Reorder gets NewOrder one below its Order and marks its
					// grouping object. The highest such Order is kept as the start for unmoved
					// objects. Grouping objects of unmoved objects are not added.
					if (dataObject.Reorder)
					{
						// обновляем порядок объекта, если явно указано, что он перемещен в другую строку
						isUpdate = true;
						tempDataObject.NewOrder = order - 1;
						groupingObjectIds.Add(isLink ? dataObject.MasterId : dataObject.ParentId);

						if (order > maxOrder)
						{
							maxOrder = order;
						}
					}
					else
					{
						// для объекта нужен перерасчет порядка, если вышла новая версия объекта, так как в новой версии будет 0
						tempDataObjectWithNotMovedObjects.Add(tempDataObject);
						tempDataObject.NewOrder = order;
					}
				}

				// если среди вычисляемых объектов возникли перемещенные объекты, то требуется перерасчет порядка и всех других вычисляемых объектов;
				// так как порядок вычисляемых объектов неуникальный, то объекты с одинаковым порядком имеют неопределенное отображение,
				// которое заказчик будет трактовать как ошибку отображения, поэтому для параллельного импорта нужно отдельно обходить этот алгоритм
				// и выставлять порядок вычисляемых объектов в соответствии с данными Excel
				if (isUpdate && !tempDataObjectWithNotMovedObjects.IsNullOrEmpty())
				{
					int order = maxOrder;

					foreach (TempDataObject tempDataObject in tempDataObjectWithNotMovedObjects.OrderBy(x => ((PrimaryKey)x.DataObject.Key).Id))
					{
						tempDataObject.NewOrder = order++;
						tempDataObject.DataObject.Order = order;
					}
				}
			}

			return isUpdate;
		}

		/// <summary>
		/// The database unlock is issued only when the object had a positive ClientViewId, but both
		/// client view ids are set to zero in every case.
		/// </summary>
		private static void UnlockObject(BuildersContext context, TempDataObject data)
		{
			if (data.ClientViewId > 0)
			{
				context.ReferenceGateway.UnlockRecord(((PrimaryKey)data.DataObject.Key).Id);
			}

			data.ClientViewId = 0;
			data.DataObject.ClientViewId = 0;
		}

		private static ReferenceObjectDescription GetObjectDescription(ReferenceGateway gateway, int objectId, int loadVersion, HashSet<int> parametersToLoad = null)
		{
			ReferenceObjectDescriptionReader reader = CreateObjectDescriptionReader(gateway, parametersToLoad);
			return reader.GetReferenceObject(objectId, loadVersion);
		}

		private static Dictionary<int, ReferenceObjectDescription> GetObjectsDescription(ReferenceGateway gateway, IReadOnlyList<ObjectVersion> objectKeys, HashSet<int> parametersToLoad = null)
		{
			ReferenceObjectDescriptionReader reader = CreateObjectDescriptionReader(gateway, parametersToLoad);
			return reader.GetReferenceObjects(objectKeys);
		}

		/// <summary>
		/// The reader skips objects that no longer exist. A null parameter set leaves its default
		/// loading, an empty set loads only the default parameter, and a non-empty set restricts
		/// loading to those parameters.
		/// </summary>
		private static ReferenceObjectDescriptionReader CreateObjectDescriptionReader(ReferenceGateway gateway, HashSet<int> parametersToLoad)
		{
			ReferenceObjectDescriptionReader reader = new ReferenceObjectDescriptionReader(gateway.Database, gateway.Session, ((PrimaryKey)gateway.Group.Key).Id)
			{
				IgnoreNotExists = true
			};

			if (parametersToLoad != null)
			{
				if (parametersToLoad.Count == 0)
				{
					reader.LoadOnlyDefaultParameter = true;
				}
				else
				{
					reader.ParametersToLoad = parametersToLoad;
				}
			}

			return reader;
		}

		/// <summary>
		/// Does nothing unless the gateway updates all system fields. Version data is read in its
		/// own DatabaseSession; after that, a non-zero old parent has its cached children and
		/// cached actions dropped before the access check and signature queries.
		/// </summary>
		private static void UpdateAllSystemFields(BuildersContext context, Batch batch, TempDataObject data)
		{
			ReferenceGateway gateway = context.ReferenceGateway;

			if (gateway.UpdateSystemFieldsMode != UpdateSystemFieldsMode.All)
			{
				return;
			}

			// The version data has to be read before the access check and the signature writer,
			// which both use what the read filled in.
			using (new DatabaseSession(gateway.Database))
			{
				ObjectVersionReader.ReadObjectVersionData(gateway, data);
			}

			if (data.OldParentId != 0)
			{
				ChildObjectsCache.RemoveObjectsFromCache(((PrimaryKey)gateway.Group.Key).Id, new[] { data.OldParentId });
				CachedObjectActionsManager.Instance.ReferenceObjectDeleted(gateway.Database, ((PrimaryKey)gateway.Group.Key).Id, data.OldParentId);
			}

			ObjectAccessManager.CheckAccess(context, data, true);
			SetNotActualSignatureWriter.Save(gateway, batch, data);
		}

		/// <summary>
		/// Collection form: version data for all objects is read in one session, and cached
		/// children and actions are dropped for each object's old parent id in a single call.
		/// </summary>
		private static void UpdateAllSystemFields(BuildersContext context, Batch batch, Dictionary<int, TempDataObject> tempData)
		{
			ReferenceGateway gateway = context.ReferenceGateway;

			if (gateway.UpdateSystemFieldsMode != UpdateSystemFieldsMode.All)
			{
				return;
			}

			using (new DatabaseSession(gateway.Database))
			{
				ObjectVersionReader.ReadObjectVersionData(gateway, tempData);
			}

			int[] referenceIds = tempData.Values.Select(d => d.OldParentId).ToArray();
			ChildObjectsCache.RemoveObjectsFromCache(((PrimaryKey)gateway.Group.Key).Id, referenceIds);
			CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(gateway.Database, ((PrimaryKey)gateway.Group.Key).Id, referenceIds);

			ObjectAccessManager.CheckAccess(context, tempData, true);
			SetNotActualSignatureWriter.Save(gateway, batch, tempData);
		}

		/// <summary>
		/// Publishes one update event for the object, with a gateway event context built from the
		/// current reference gateway.
		/// </summary>
		private static void PublishToEventBus(BuildersContext context, ReferenceDataObject updatedObjectData)
		{
			ObjectUpdatedEventArgs args = ObjectUpdatedEventArgs.CreateFrom(updatedObjectData);
			GatewayEventBus.Publish(args, new ReferenceGatewayEventContext(context.ReferenceGateway));
		}

		/// <summary>
		/// Publishes one event per object, each with its own event context, in collection order.
		/// </summary>
		private static void PublishToEventBus(BuildersContext context, ReferenceDataObjectCollection dataObjects)
		{
			foreach (ReferenceDataObject updatedObjectData in dataObjects)
			{
				ObjectUpdatedEventArgs args = ObjectUpdatedEventArgs.CreateFrom(updatedObjectData);
				GatewayEventBus.Publish(args, new ReferenceGatewayEventContext(context.ReferenceGateway));
			}
		}

		/// <summary>
		/// Обновляет порядок объектов и возвращает список объектов, у которых обновился порядок.
		/// </summary>
		/// <param name="gateway">Ссылка на шлюз к текущему справочнику.</param>
		/// <param name="groupingObjectIds">Список группировочных объектов для которых требуется обновить порядок.</param>
		/// <param name="isPrototype">Если равно true, обновляем порядок у прототипов.</param>
		/// <param name="targetGroup">Группа, в которой требуется обновить порядок. Если не задано, порядок обновляется в текущей группе.</param>
		/// <returns>Возвращает список изменившихся объектов.</returns>
		public static List<NewObjectOrder> UpdateObjectOrders(ReferenceGateway gateway, IReadOnlyCollection<int> groupingObjectIds, bool isPrototype, ParameterGroup targetGroup = null)
		{
			// Returns an empty list without querying when the target group has no order support,
			// supports the desktop, or has a Simple hierarchy. The target group defaults to the
			// gateway's group.
			ParameterGroup parameterGroup = gateway.Group;
			ParameterGroup realParameterGroup = targetGroup ?? parameterGroup;

			if (!realParameterGroup.SupportsOrder || realParameterGroup.SupportsDesktop || realParameterGroup.HierarchyType == ParameterGroupHierarchyType.Simple)
			{
				return new List<NewObjectOrder>();
			}

			DatabaseGateway database = gateway.Database;
			SystemFunctions system = gateway.SysFunc;
			string groupName = realParameterGroup.TableName;
			int paramGroupId = ((PrimaryKey)realParameterGroup.Key).Id;
			// The value compared with CurrentPrototypeEdition is 2 when prototypes are renumbered
			// and 0 otherwise.
			int mask = isPrototype ? 2 : 0;

			bool isTree = realParameterGroup.HierarchyType == ParameterGroupHierarchyType.Simple;
			bool isLink = realParameterGroup.GroupType == ParameterGroupType.Link;

			string alias = gateway.Alias(realParameterGroup);

			string objectId = gateway.Field(SystemFields.Id);
			string fieldOrder = gateway.Field("c_" + SystemFields.PreOrder.EnumToString());
			// Rows are numbered by PreOrder and then by Id, so rows with equal PreOrder keep a
			// stable order through their ids. The computed number is exposed under the c_-prefixed
			// PreOrder alias.
			string orderColumns = gateway.Field(SystemFields.PreOrder) + "," + objectId;

			bool isGroupingObjects = isTree || isLink;
			string groupingObjectId = null;

			if (isTree)
			{
				groupingObjectId = gateway.Field(SystemFields.ParentId);
			}
			else if (isLink)
			{
				groupingObjectId = gateway.Field(SystemFields.MasterId);
			}

			// The base query selects id, stored order and, when present, the grouping column. It
			// is filtered by prototype edition and, when the group has a recycle bin, by rows that
			// are not deleted.
			SelectQueryBuilder allObjectsQuery = SelectQueryBuilder.
				Create(realParameterGroup, alias, database).
				SetQueryName("F3242D9E-F1F2-4D6B-B1D6-A7AECBCB8F0B").
				AddField(SystemFields.Id).
				AddField(SystemFields.PreOrder).
				AddFieldIf(isGroupingObjects, groupingObjectId).
				WithTerm(alias, SystemFields.CurrentPrototypeEdition, _equal, mask).
				WithTermIf(realParameterGroup.SupportsRecycleBin, alias, SystemFields.Deleted, _equal, 0);

			allObjectsQuery.EncryptionSupported = gateway.EncryptionSupported;

			TermBlock where = allObjectsQuery.Where;
			TermBlockItem groupingObjectTerm = null;

			if (isLink && parameterGroup.SupportsDesktop)
			{
				// Для рабочей таблицы связей отсекаем зарезервированные для импорта строки.
				// Для режима "Базовый" импорта отложенных заполнений, выставляется порядковый номер равный одному, а в рабочей таблице он равен 2.
				// Такие объекты из алгоритма обновления порядка нужно исключить.
				TermBlock restrictingRowTerm = where.AddBlock(LogicalOperatorType.And);
				restrictingRowTerm.AddTerm(alias, SystemFields.IsDesktopObject, OperationType.Equal, 0);
				restrictingRowTerm.AddTerm(alias, SystemFields.ClientViewId, OperationType.Equal, gateway.ClientViewId);
			}

			// With grouping objects, the row-number expression also receives the grouping column,
			// and only rows of the requested grouping objects are selected. The child and action
			// caches of those grouping objects are invalidated before any order changes.
			if (isGroupingObjects)
			{
				allObjectsQuery.AddValueField(system.RowNumber(orderColumns, groupingObjectId), fieldOrder);
				groupingObjectTerm = new TermBlock(allObjectsQuery).AddOneOfTerm(alias, groupingObjectId, groupingObjectIds);
				where.Add(groupingObjectTerm);

				ChildObjectsCache.RemoveObjectsFromCache(paramGroupId, groupingObjectIds);
				CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(database, paramGroupId, groupingObjectIds);
			}
			else
			{
				allObjectsQuery.AddValueField(system.RowNumber(orderColumns), fieldOrder);
			}

			// The base query becomes a subquery under the alias u_ plus the table alias. Despite
			// its name, this selects the minimum computed order among rows whose stored PreOrder
			// differs from it, which is the first position that needs renumbering. For example,
			// stored orders 1, 2, 5 and 6 number as 1 to 4, so the result is 3.
			string fieldMaxOrder = $"u_{alias}";

			SelectQueryBuilder maxOrderQuery = SelectQueryBuilder.
				Create(allObjectsQuery, fieldMaxOrder, database, false).
				SetQueryName("060C8316-3E2C-49D7-AA13-A0AC6E7A8A1C").
				AddValueField(system.Min(fieldOrder), fieldOrder, false).
				WithTerm(fieldMaxOrder, SystemFields.PreOrder, OperationType.NotEqual, fieldMaxOrder, fieldOrder);

			long maxOrderForAllObjects = 0;
			List<(int groupingObjectId, long maxOrder)> maxOrderForGroupingObjects = null;
			bool doesExistObjects;

			if (isGroupingObjects)
			{
				// With grouping objects, the minimum is taken per grouping object. The reader
				// returns the order in column 0 and the grouping id in column 1, and HasRows tells
				// whether any grouping object needs work.
				maxOrderQuery.AddField(groupingObjectId).AddGroup(groupingObjectId);
				maxOrderForGroupingObjects = new List<(int groupingObjectId, long maxOrder)>();

				using (DatabaseSession session = new DatabaseSession(database))
				using (DbDataReader reader = maxOrderQuery.ExecuteReader())
				{
					doesExistObjects = reader.HasRows;

					if (doesExistObjects)
					{
						while (reader.Read())
						{
							maxOrderForGroupingObjects.Add((reader.GetInt32(1), reader.GetInt64(0)));
						}
					}
				}
			}
			else
			{
				// Without grouping, a single scalar is read, and a result of 0 or less is treated
				// as nothing to renumber.
				maxOrderForAllObjects = maxOrderQuery.ExecuteScalar<long>(true);
				doesExistObjects = maxOrderForAllObjects > 0;
			}

			if (!doesExistObjects)
			{
				return new List<NewObjectOrder>();
			}

			List<NewObjectOrder> result = new List<NewObjectOrder>();
			// Indexes on the PreOrder column are disabled for the update and re-enabled in the
			// finally block, even when the update throws.
			IEnumerable<string> indexNames = TableColumnIndexesReader.GetColumnIndexes(database, groupName, SystemFields.PreOrder.EnumToString());

			void SetIndexesDisabled(bool disable)
			{
				indexNames.ForEach(x => DisableTableIndexesQueryBuilder.Create(groupName, x, disable, database).ExecuteNonQuery(true, IsolationLevel.Unspecified));
			}

			SetIndexesDisabled(true);

			try
			{
				// The same subquery is reused with its fields and groups cleared, now selecting
				// the id and computed order of every mismatched row; the update joins it by id.
				maxOrderQuery.
					SetQueryName("5F438A38-924F-4BF3-B443-63CD7CCB2013").
					ClearFields().
					ClearGroups().
					AddField(SystemFields.Id).
					AddField(fieldOrder);

				UpdateQueryBuilder updateQuery = BuildUpdateOrderQuery(maxOrderQuery, gateway, realParameterGroup, alias, fieldMaxOrder, fieldOrder);
				ServerRequest.Execute(() => updateQuery.ExecuteNonQuery(true, IsolationLevel.Unspecified), RequestHandler.Retry(database));
			}
			finally
			{
				SetIndexesDisabled(false);
			}

			// After the update, the base query is reused to return the ids and new orders of the
			// renumbered rows, sorted by PreOrder.
			allObjectsQuery.
				SetQueryName("57C99D2C-0294-44DF-A64E-83D405E8A436").
				ClearFields().
				AddField(SystemFields.ObjectId).
				AddField(SystemFields.PreOrder).
				AddOrder(SystemFields.PreOrder);

			if (isGroupingObjects)
			{
				string tableName = gateway.Field("ORDERS");

				// The per-grouping-object minimums become a constant table that replaces the
				// earlier list filter on grouping ids. A row is returned when its grouping object
				// matches and its PreOrder is at least that object's minimum.
				FieldValuesQueryBuilder constantTable = ConstantSelectQueryBuilder.Create(tableName, database, 4)
					.SetFieldValues(groupingObjectId, maxOrderForGroupingObjects.Select(x => x.groupingObjectId))
					.SetFieldValues(fieldOrder, maxOrderForGroupingObjects.Select(x => (object)x.maxOrder));

				where.Remove(groupingObjectTerm);
				TermBlock on = allObjectsQuery.AddJoinQuery(constantTable, tableName).On;
				on.AddTermEquals(tableName, groupingObjectId, alias, groupingObjectId);
				on.AddTerm(tableName, fieldOrder, OperationType.LessThanOrEqual, alias, SystemFields.PreOrder);
			}
			else
			{
				// Without grouping, every row from the first renumbered position upward is
				// returned; in the 1, 2, 5, 6 example these are the rows now ordered 3 and 4.
				allObjectsQuery.WithTerm(SystemFields.PreOrder, OperationType.GreaterThanOrEqual, maxOrderForAllObjects);
			}

			using (DatabaseSession session = new DatabaseSession(database))
			using (DbDataReader reader = allObjectsQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					// Both columns are read as 32-bit integers, in the order they were added:
					// object id first, then order.
					result.Add(new NewObjectOrder(reader.GetInt32(0), reader.GetInt32(1)));
				}
			}

			return result;
		}

		/// <summary>
		/// Формирует запрос обновления порядка объектов.
		/// </summary>
		/// <param name="selectQuery">Запрос на выборку новых значений порядка объектов.</param>
		/// <param name="gateway">Шлюз объекта, которому обновляется порядок.</param>
		/// <param name="group">Группа объектов.</param>
		/// <param name="groupAlias">Псевдоним рабочей таблицы, в которой обновляется порядок.</param>
		/// <param name="selectAlias">Псевдоним выборки новых значений порядка объектов.</param>
		/// <param name="preparedOrderField">Поле выборки, содержащее новый порядок объектов.</param>
		/// <returns>Запрос на обновление порядка объектов.</returns>
		public static UpdateQueryBuilder BuildUpdateOrderQuery(SelectQueryBuilder selectQuery, ReferenceGateway gateway, ParameterGroup group, string groupAlias, string selectAlias, string preparedOrderField)
		{
			// The update targets the group table under groupAlias and sets PreOrder from the
			// joined selection's prepared field. The join matches on Id, and only rows whose
			// stored PreOrder differs are written. For example, a row stored as 5 whose prepared
			// order is 3 is set to 3, while a row already at 3 is left alone.
			UpdateQueryBuilder updateQuery = UpdateQueryBuilder.
				Create(group, selectQuery.Database).
				SetQueryName("23FBCD52-2F18-4C3D-B7A4-0BCFC7909EB2");

			updateQuery.TableAlias = gateway.Field(groupAlias);
			updateQuery.FromTable = gateway.Table(group, groupAlias);
			updateQuery.
				SetFieldValue(SystemFields.PreOrder, gateway.Field(selectAlias, preparedOrderField)).
				WithTerm(groupAlias, SystemFields.PreOrder, OperationType.NotEqual, selectAlias, preparedOrderField);

			updateQuery.AddJoinQuery(selectQuery, selectAlias).On.AddTermEquals(groupAlias, SystemFields.Id, selectAlias, SystemFields.Id);

			return updateQuery;
		}
	}
}
