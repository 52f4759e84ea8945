/*
 * Publishes change records from a design context into its parent context.
 * ApplyReferenceObjectChanges does this for reference records and ApplyApplicabilityChanges does
 * it for applicability records. Both load the changes, find the destination with
 * GetParentDesignContext and close, delete or move records. They write everything inside one
 * DatabaseSession that is committed at the end. For each change, the reference path also redirects
 * the substitutes of the replaced record, retires its children in simple hierarchies and re-points
 * applicability references. It then runs the applicability changes of the surviving records
 * through a second gateway that shares the same Session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.DesignContexts.Events;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways;

public partial class DesignContextsGateway : Gateway
{
	/// <summary>
	/// Returns one event for each change that ends up in the destination context. Only the first
	/// change's DesignContextId is read as the source context, so all ids are expected to come from
	/// one context. An empty list returns an empty result before any session is opened.
	/// </summary>
	private List<DesignContextEvent> ApplyReferenceObjectChanges(List<int> changeIds, DateTime date)
	{
		var result = new List<DesignContextEvent>();
		if (changeIds.IsEmpty())
		{
			return result;
		}

		// Every read and write below belongs to this session. Commit is called only at the end,
		// and Rollback is called when the bulk UpdateRecords fails.
		using var session = new DatabaseSession(Database, nameof(ApplyReferenceObjectChanges), true, IsolationLevel.Unspecified);
		// The main context's object id lets GetObjectDesignContextId map a parent that is the main
		// context to ObjectDesignContextId.Empty.
		int mainDesignContext = GetDesignContextObjectId(ObjectDesignContextId.Empty);
		var changes = GetReferenceObjects(changeIds, false);
		ValidateChangesExist(changes, changeIds);
		ObjectDesignContextId sourceDesignContext = new ObjectDesignContextId(changes.First().DesignContextId);
		var destinationDesignContext = GetParentDesignContext(sourceDesignContext, mainDesignContext);
		// Loads the records the changes substitute, keyed by id. A change whose OriginalId is 0
		// finds no entry.
		var destinations = GetReferenceObjects(GetAllRecords(changes)).ToDictionary(r => r.Key.Id);
		var cache = new ReferenceDataObjectDictionary();
		var freshDestinations = new HashSet<ReferenceDataObject>();
		var conflictedDestinations = new HashSet<ReferenceDataObject>();
		var toConflictDestinations = new HashSet<ReferenceDataObject>();
		var updatedParents = new HashSet<ReferenceDataObject>();
		var recordsToCheckOut = new List<ReferenceDataObject>();
		var recordsToCheckIn = new List<ReferenceDataObject>();
		var recordsToDelete = new List<ReferenceDataObject>();
		var processedChanges = new Dictionary<int, ApplyOperation>();

		var destinationDescendants = GetDesignContextDescendants(destinationDesignContext, mainDesignContext);

		// Target is set only when the substituted record lives in the destination itself. Example:
		// change 10 with OriginalId 5; if record 5 is in the destination, Target=5 and
		// TargetOriginal is 5's own OriginalId; otherwise Target=0 and TargetOriginal=5.
		foreach (var source in changes)
		{
			var item = new ApplyOperation { Source = source.Key.Id };
			processedChanges.Add(source.Key.Id, item);
			if (destinations.TryGetValue(source.OriginalId, out var destination))
			{
				if (destinationDesignContext == ObjectDesignContextId.NewId(destination.DesignContextId))
				{
					item.Target = destination.Key.Id;
					item.TargetOriginal = destination.OriginalId;
				}
				else
				{
					item.TargetOriginal = destination.Key.Id;
				}

				// When publishing into the main context, the change takes over the author,
				// creation date and logical object guid of the record it replaces.
				if (destinationDesignContext == ObjectDesignContextId.Empty)
				{
					CopyMetadata(source, destination);
				}
			}
		}

		// The cache keeps one instance per id, so edits made through any path below land on the
		// same object that is later saved.
		foreach (var item in changes)
		{
			cache[item.Key.Id] = item;
		}

		foreach (var item in destinations.Values)
		{
			cache[item.Key.Id] = item;
		}

		// Collects the ids from GetSubstitutes for every source and for its Target, or its
		// TargetOriginal when Target is 0. These records are loaded so that their OriginalId and
		// conflict values can be rewritten.
		HashSet<int> keys = new HashSet<int>();
		foreach (var operation in processedChanges.Values)
		{
			ReferenceDataObject sourceRecord = cache[operation.Source];

			keys.AddRange(GetSubstitutes(sourceRecord.Key.Id));
			if (operation.Target != 0)
			{
				keys.AddRange(GetSubstitutes(operation.Target));
			}
			else if (operation.TargetOriginal != 0)
			{
				keys.AddRange(GetSubstitutes(operation.TargetOriginal));
			}
		}

		foreach (var item in GetReferenceObjects(keys, true))
		{
			cache[item.Key.Id] = item;
		}

		foreach (var change in changes)
		{
			var changeOp = processedChanges[change.Key.Id];
			// Every cached record whose OriginalId is the change itself is queued so its conflict
			// value is saved.
			foreach (var item in cache.Values.Where(o => o.OriginalId == changeOp.Source))
			{
				conflictedDestinations.Add(item);
			}

			// No record in the destination is replaced: the change is either new, or it
			// substitutes a record further up the chain.
			if (changeOp.Target == 0)
			{
				// A deletion published to the main context with nothing there to close marks the
				// change itself deleted. The change is physically deleted only when the group does
				// not support desktop.
				if (destinationDesignContext == ObjectDesignContextId.Empty && change.DeletedInDesignContext)
				{
					CheckOutIfNeed(change, recordsToCheckIn, true);
					change.Deleted = true;
					if (!ReferenceGroup.SupportsDesktop)
					{
						recordsToDelete.Add(change);
					}
				}
				else
				{
					// The change moves into the destination as a live record starting on the day
					// of date.
					CheckOutIfNeed(change, recordsToCheckOut, false);
					change.StartDate = date.Date;
					change.DesignContextId = destinationDesignContext.Value;
					freshDestinations.Add(change);
					result.Add(ToEvent(change));
					// Other records that substituted the same upper record now substitute the
					// change and are flagged Changed. Example: change 10 replaces 5, and record 20
					// with OriginalId 5 gets OriginalId 10.
					if (changeOp.TargetOriginal != 0)
					{
						var original = cache[changeOp.TargetOriginal];
						foreach (var item in cache.Values
							.Where(o => o.OriginalId == original.Key.Id && o.Key.Id != change.Key.Id))
						{
							item.OriginalId = changeOp.Source;
							item.ConflictWithOriginal = (int)ConflictWithOriginal.Changed;
							toConflictDestinations.Add(item);
							conflictedDestinations.Add(item);
						}
					}
				}
			}
			else
			{
				// The change replaces a record that lives in the destination context itself.
				ReferenceDataObject target = cache[changeOp.Target];
				int originalId = change.Key.Id;
				var conflictType = ConflictWithOriginal.Changed;
				// In the main context the replaced record is closed with an end date rather than
				// deleted. A published deletion then drops the change, so the target's substitutes
				// are left with OriginalId 0 and flagged Deleted.
				if (ObjectDesignContextId.NewId(target.DesignContextId) == ObjectDesignContextId.Empty)
				{
					MarkSupersededBy(target);
					CheckOutIfNeed(target, recordsToCheckOut, false);
					target.EndDate = date.Date;
					freshDestinations.Add(target);
					if (change.DeletedInDesignContext)
					{
						CheckOutIfNeed(change, recordsToCheckIn, true);
						change.Deleted = true;
						if (!ReferenceGroup.SupportsDesktop)
						{
							recordsToDelete.Add(change);
						}

						originalId = 0;
						conflictType = ConflictWithOriginal.Deleted;
					}
					else
					{
						CheckOutIfNeed(change, recordsToCheckOut, false);
						change.DesignContextId = destinationDesignContext.Value;
						change.StartDate = date.Date;
						// As a live main context record the change substitutes nothing, hence
						// OriginalId 0.
						change.OriginalId = 0;
						freshDestinations.Add(change);
						result.Add(ToEvent(change));
					}
				}
				else
				{
					// In an intermediate context the replaced record is deleted. The change
					// inherits its OriginalId, so it now substitutes whatever the target
					// substituted.
					MarkSupersededBy(target);
					CheckOutIfNeed(target, recordsToCheckIn, true);
					target.Deleted = true;
					if (!ReferenceGroup.SupportsDesktop)
					{
						recordsToDelete.Add(target);
					}

					CheckOutIfNeed(change, recordsToCheckOut, false);
					change.DesignContextId = destinationDesignContext.Value;
					change.StartDate = date.Date;
					change.OriginalId = target.OriginalId;
					freshDestinations.Add(change);
					result.Add(ToEvent(change));
				}

				// Records that substituted the target now point at the change, or at 0 after a
				// deletion, with the matching conflict type.
				foreach (var item in cache.Values.Where(o => o.OriginalId == changeOp.Target))
				{
					item.OriginalId = originalId;
					item.ConflictWithOriginal = (int)conflictType;
					toConflictDestinations.Add(item);
					conflictedDestinations.Add(item);
				}
			}
		}

		// UpdateAllDesignContextMetadata filters stored rows by OriginalId. The OriginalId
		// rewrites made above in the cache reach SaveOriginal only afterwards.
		if (destinationDesignContext == ObjectDesignContextId.Empty)
		{
			foreach (var change in changes)
			{
				if (!change.DeletedInDesignContext)
				{
					UpdateAllDesignContextMetadata(change);
				}
			}
		}

		// Only in simple hierarchies are the children of each replaced record retired and its
		// direct children re-parented to the source.
		if (ReferenceGroup.HierarchyType == ParameterGroupHierarchyType.Simple)
		{
			var mappedChildrenIds = new Dictionary<int, int[]>();
			keys = new HashSet<int>();
			foreach (var operation in processedChanges.Values)
			{
				int targetId = operation.Target == 0 ? operation.TargetOriginal : operation.Target;
				if (targetId != 0)
				{
					// Children of the replaced record are gathered from the destination, and
					// children in the destination's descendant contexts are gathered too. Only ids
					// missing from the cache are fetched, in one batch.
					var existingIds = GetChildrenRecursively(new[] { targetId }, new[] { destinationDesignContext });
					mappedChildrenIds[targetId] = existingIds;
					foreach (var item in existingIds)
					{
						if (!cache.ContainsKey(item))
						{
							keys.Add(item);
						}
					}

					foreach (var item in GetChildren(targetId, destinationDescendants))
					{
						if (!cache.ContainsKey(item))
						{
							keys.Add(item);
						}
					}
				}
			}

			foreach (var item in GetReferenceObjects(keys, true))
			{
				cache[item.Key.Id] = item;
			}

			foreach (var operation in processedChanges.Values)
			{
				int targetId = operation.Target == 0 ? operation.TargetOriginal : operation.Target;
				if (targetId != 0)
				{
					foreach (int childId in mappedChildrenIds[targetId])
					{
						ReferenceDataObject child = cache[childId];
						// In the main context, children are closed by end date and already closed
						// ones are skipped. Elsewhere they are deleted, and already deleted ones
						// are skipped.
						if (destinationDesignContext == ObjectDesignContextId.Empty)
						{
							if (child.EndDate is not null)
							{
								continue;
							}

							MarkSupersededBy(child);
							CheckOutIfNeed(child, recordsToCheckOut, false);
							child.EndDate = date.Date;
							freshDestinations.Add(child);
						}
						else
						{
							if (child.Deleted)
							{
								continue;
							}

							MarkSupersededBy(child);
							CheckOutIfNeed(child, recordsToCheckIn, true);
							child.Deleted = true;
							if (!ReferenceGroup.SupportsDesktop)
							{
								recordsToDelete.Add(child);
							}
						}

						// Substitutes of each retired child lose their original and are flagged
						// Deleted. Ones not yet cached are loaded per child.
						List<int> substitutes = GetSubstitutes(child.Key.Id);
						keys = new HashSet<int>();
						foreach (var item in substitutes)
						{
							if (!cache.ContainsKey(item))
							{
								keys.Add(item);
							}
						}

						foreach (var item in GetReferenceObjects(keys, true))
						{
							cache[item.Key.Id] = item;
						}

						foreach (var item in substitutes)
						{
							var substitute = cache[item];
							substitute.OriginalId = 0;
							substitute.ConflictWithOriginal = (int)ConflictWithOriginal.Deleted;
							toConflictDestinations.Add(substitute);
							conflictedDestinations.Add(substitute);
						}
					}

					// The source takes the replaced record's place as parent. Example: target 5
					// and source 10, so a record with ParentId 5 gets ParentId 10.
					foreach (var item in cache.Values.Where(o => o.ParentId == targetId))
					{
						item.ParentId = operation.Source;
						updatedParents.Add(item);
					}
				}
			}

			// The collected conflict values are replaced by ones raised to the top parent
			// substitutes.
			conflictedDestinations = RaiseConflictToParentSubstitute(conflictedDestinations, cache);
		}

		// Pairs each source guid with the guid of its Target, or of its TargetOriginal when Target
		// is 0. Changes without either are skipped.
		List<(Guid, Guid)> applyingChanges = new();
		foreach (var operation in processedChanges.Values)
		{
			var source = cache[operation.Source];
			ReferenceDataObject destination;
			if (operation.Target != 0)
			{
				destination = cache[operation.Target];
			}
			else if (operation.TargetOriginal != 0)
			{
				destination = cache[operation.TargetOriginal];
			}
			else
			{
				continue;
			}

			applyingChanges.Add((source.Key.Guid, destination.Key.Guid));
		}

		ReplaceApplicabilityObject(applyingChanges, destinationDesignContext, mainDesignContext);

		// Applicability changes run only for changes that are not physically deleted here. After
		// that come the physical deletes and the check-in and recycle bin handling of records
		// marked deleted, all before the bulk update.
		ApplyObjectApplicabilityChanges(changes.Except(recordsToDelete).Select(c => c.Key.Guid).ToArray(), date);
		ReferenceGateway.DeleteRecords(recordsToDelete.Select(c => c.Key.Id).ToArray(), true);
		CheckInIfNeed(recordsToCheckIn);
		DeleteFromRecycleBin(recordsToCheckIn);

		try
		{
			ReferenceGateway.UpdateRecords(new ReferenceDataObjectCollection(freshDestinations), true);
		}
		catch (Exception)
		{
			// After rollback, the access rights cache is refreshed for the changes before the
			// exception is rethrown.
			session.Rollback();
			RefreshAccessRightsCache(changes);
			throw;
		}

		// Once the bulk update succeeds, the updated records are checked in and the parent,
		// original and conflict values are saved before the commit.
		CheckInIfNeed(recordsToCheckOut);
		SaveParent(updatedParents);
		SaveOriginal(toConflictDestinations);
		SaveConflictWithOriginal(conflictedDestinations);

		session.Commit();
		return result;
	}

	/// <summary>
	/// For each top parent among the records with a nonzero conflict, the conflict moves to the
	/// record returned by GetTopParentSubstituteInDesignContext. If that is another record with the
	/// default conflict, it becomes Changed. The returned set keeps the records whose value is 0
	/// and adds the responsible records. The other records that had a nonzero value are dropped,
	/// and when several point at one responsible id the last one wins.
	/// </summary>
	private HashSet<ReferenceDataObject> RaiseConflictToParentSubstitute(HashSet<ReferenceDataObject> updatedConflictObjects, ReferenceDataObjectDictionary objects)
	{
		Dictionary<int, ConflictWithOriginal> conflictAssumtion = new Dictionary<int, ConflictWithOriginal>();
		HashSet<int> keys = new HashSet<int>();
		foreach (var updatedObject in FindTopParents(updatedConflictObjects.Where(o => o.ConflictWithOriginal != 0).ToArray()))
		{
			var (responsibleId, responsibleConflict) = GetTopParentSubstituteInDesignContext(updatedObject.Key.Id, new ObjectDesignContextId(updatedObject.DesignContextId), ReferenceGroup, Database);
			var conflictType = (ConflictWithOriginal)updatedObject.ConflictWithOriginal;
			if (updatedObject.Key.Id != responsibleId && responsibleConflict == default)
			{
				conflictType = ConflictWithOriginal.Changed;
			}

			conflictAssumtion[responsibleId] = conflictType;
			if (!objects.ContainsKey(responsibleId))
			{
				keys.Add(responsibleId);
			}
		}

		foreach (var item in GetReferenceObjects(keys, true))
		{
			objects[item.Key.Id] = item;
		}

		updatedConflictObjects = updatedConflictObjects.Where(o => o.ConflictWithOriginal == 0).ToHashSet();
		foreach (var item in conflictAssumtion)
		{
			objects[item.Key].ConflictWithOriginal = (int)item.Value;
			updatedConflictObjects.Add(objects[item.Key]);
		}

		return updatedConflictObjects;
	}

	/// <summary>
	/// Publishes applicability change records the same way as reference records. Existing
	/// applicability records for the same objects in the destination are closed by end date in the
	/// main context and deleted elsewhere. The changes then move into the destination, and a
	/// deletion published to the main context removes the change instead. An empty list returns
	/// before a session is opened.
	/// </summary>
	private void ApplyApplicabilityChanges(List<int> changeIds, DateTime date)
	{
		if (changeIds.IsEmpty())
		{
			return;
		}

		using var session = new DatabaseSession(Database, nameof(ApplyApplicabilityChanges), true, IsolationLevel.Unspecified);
		var changes = GetReferenceObjects(changeIds, false);
		ValidateChangesExist(changes, changeIds);
		ObjectDesignContextId sourceContext = new ObjectDesignContextId(changes.First().DesignContextId);
		int mainContext = GetDesignContextObjectId(ObjectDesignContextId.Empty);
		ObjectDesignContextId destinationContext = GetParentDesignContext(sourceContext, mainContext);
		List<ReferenceDataObject> recordsToCheckIn = new();
		List<ReferenceDataObject> recordsToDelete = new();

		if (destinationContext == ObjectDesignContextId.Empty)
		{
			// Access is validated only when publishing into the main context.
			ApplicabilityGateway.ValidateChangeObjectsAccess(changes);
		}

		IEnumerable<Guid> objectGuids = GetObjects(changes, ApplicabilityGateway.ApplicabilityObjectGuidParameter);
		ReferenceDataObjectCollection applicabilityObjects = ApplicabilityGateway.GetApplicabilityObjects(objectGuids, destinationContext.Value);

		if (destinationContext == ObjectDesignContextId.Empty)
		{
			foreach (var applicabilityObject in applicabilityObjects)
			{
				applicabilityObject.EndDate = date.Date;
				recordsToCheckIn.Add(applicabilityObject);
			}
		}
		else
		{
			recordsToDelete.AddRange(applicabilityObjects);
		}

		foreach (var applicabilityObject in changes)
		{
			if (destinationContext == ObjectDesignContextId.Empty && applicabilityObject.DeletedInDesignContext)
			{
				recordsToDelete.Add(applicabilityObject);
				continue;
			}

			applicabilityObject.DesignContextId = destinationContext.Value;
			applicabilityObject.StartDate = date.Date;
			recordsToCheckIn.Add(applicabilityObject);
		}

		// Deletes run before the update, so replaced records are gone before the moved changes are
		// written.
		ReferenceGateway.DeleteRecords(recordsToDelete.Select(c => c.Key.Id).ToArray(), true);

		try
		{
			ReferenceGateway.UpdateRecords(new ReferenceDataObjectCollection(recordsToCheckIn), true);
		}
		catch (Exception)
		{
			session.Rollback();
			RefreshAccessRightsCache(changes);
			throw;
		}

		session.Commit();
	}

	/// <summary>
	/// Single throws unless the context has exactly one parent. A parent that is the main context
	/// comes back as ObjectDesignContextId.Empty.
	/// </summary>
	private ObjectDesignContextId GetParentDesignContext(ObjectDesignContextId designContext, int mainDesignContext)
	{
		var singleParent = GetDesignContextParent(GetDesignContextObjectId(designContext)).Single();
		return GetObjectDesignContextId(singleParent, mainDesignContext);
	}

	/// <summary>
	/// Used after a rollback, with one RefreshObjects call per GroupId of the given records.
	/// </summary>
	private void RefreshAccessRightsCache(ReferenceDataObjectCollection objects)
	{
		foreach (var group in objects.GroupBy(o => o.GroupId))
		{
			// All records of each group are refreshed.
			IEnumerable<int> identifiers = group.Select(x => x.Key.Id);
			AccessRightsCacheGateway.RefreshObjects(Database, AccessCommandId.Any, group.Key, identifiers, Array.Empty<int>(), false, false);
		}
	}

	/// <summary>
	/// Looks up the applicability records for the given object guids and applies them through a
	/// gateway bound to the applicability group that shares this Session. Null, empty or no
	/// matching records does nothing.
	/// </summary>
	private void ApplyObjectApplicabilityChanges(Guid[] objects, DateTime date)
	{
		if (objects.IsNullOrEmpty())
		{
			return;
		}

		ReferenceDataObjectCollection changes = ApplicabilityGateway.GetApplicabilityObjects(objects);
		if (changes.IsNullOrEmpty())
		{
			return;
		}

		DesignContextsGateway gateway = new DesignContextsGateway(Database, ApplicabilityGateway.ApplicabilityGroup!.Key.Id, Session);
		gateway.ApplyChanges(changes.Select(o => o.Key.Id).ToList(), date);
	}

	/// <summary>
	/// The descendant context values of the target context are computed once. They are then passed
	/// with every guid pair to UpdateObjectGuid.
	/// </summary>
	private void ReplaceApplicabilityObject(List<(Guid, Guid)> applyingChanges, ObjectDesignContextId targetContext, int mainContext)
	{
		List<int> childDesignContexts = GetDesignContextDescendants(targetContext, mainContext).Select(c => c.Value).ToList();

		foreach (var change in applyingChanges)
		{
			Guid sourceGuid = change.Item1;
			Guid destinationGuid = change.Item2;
			ApplicabilityGateway.UpdateObjectGuid(sourceGuid, destinationGuid, childDesignContexts);
		}
	}

	/// <summary>
	/// Example: with main context object id 7, the value 7 gives Empty and 12 gives a new
	/// ObjectDesignContextId(12).
	/// </summary>
	private static ObjectDesignContextId GetObjectDesignContextId(int designContextObjectId, int mainContextObjectId)
	{
		return designContextObjectId == mainContextObjectId ? ObjectDesignContextId.Empty : new ObjectDesignContextId(designContextObjectId);
	}

	/// <summary>
	/// Ids of the records the given changes substitute (their OriginalId), each once; changes
	/// created in the design context substitute nothing and add no id.
	/// </summary>
	private static HashSet<int> GetAllRecords(ReferenceDataObjectCollection changes)
	{
		return changes.Select(c => c.OriginalId).Where(id => id != 0).ToHashSet();
	}

	/// <summary>
	/// The published change takes the place of the main context record it replaces, so it keeps
	/// that record's authorship and logical object identity.
	/// </summary>
	private static void CopyMetadata(ReferenceDataObject source, ReferenceDataObject destination)
	{
		source.AuthorId = destination.AuthorId;
		source.CreationDate = destination.CreationDate;
		source.LogicalObjectGuid = destination.LogicalObjectGuid;
	}

	/// <summary>
	/// A record retired by a published change (closed or deleted) no longer carries a conflict
	/// with its original.
	/// </summary>
	private static void MarkSupersededBy(ReferenceDataObject record)
	{
		record.ConflictWithOriginal = 0;
	}

	/// <summary>
	/// Writes the revision names of a change published into the main context to its substitutes
	/// in every design context (records whose OriginalId is the change), when the group has those
	/// columns.
	/// </summary>
	private void UpdateAllDesignContextMetadata(ReferenceDataObject change)
	{
		if (!CheckSystemFieldsAreExists(ReferenceGroup, SystemFields.RevisionName, SystemFields.SourceRevisionName, SystemFields.LastRevisionName))
		{
			return;
		}

		FieldValuesQueryBuilder query = UpdateQueryBuilder.Create(ReferenceGroup, Database)
			.SetQueryName(nameof(UpdateAllDesignContextMetadata))
			.UpdateWithRowLock()
			.WithTerm(SystemFields.OriginalId, OperationType.Equal, change.Key.Id);
		query.SetFieldValue(SystemFields.RevisionName, query.Escape(change.RevisionName));
		query.SetFieldValue(SystemFields.SourceRevisionName, query.Escape(change.SourceRevisionName));
		query.SetFieldValue(SystemFields.LastRevisionName, query.Escape(change.LastRevisionName));

		// The update runs under the retry handler built by RequestHandler.Retry for this database.
		ServerRequest.Execute(() => query.ExecuteNonQuery(), RequestHandler.Retry(Database, 4, 4000));
	}
}
