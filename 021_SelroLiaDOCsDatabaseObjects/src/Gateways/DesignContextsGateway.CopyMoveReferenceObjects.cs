/*
 * Copies or moves a batch of reference objects from their design context into another design
 * context, and stores conflict markers. The main method builds one CopyMoveOperation per source
 * object, deciding whether its copy replaces a substitute in the target chain or goes in front of
 * the source's own substitute chain. It loads every related object into one shared dictionary and
 * creates one copy per source. It then re-points the OriginalId and ConflictWithOriginal of
 * dependent objects and marks replaced or moved objects deleted. For Simple hierarchies it also
 * rebuilds parent links, and it saves everything in a fixed order inside one session that is
 * committed last. The two SaveConflictWithOriginal overloads write conflict values, one for
 * reference objects and one for hierarchy links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.DesignContexts.Events;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class DesignContextsGateway : Gateway
	{
		#region Methods

		/// <summary>
		/// Each key is an object id; a true value means copy and false means move. Returns one
		/// event per source object. A null or empty input, or a target equal to the source context,
		/// returns an empty list and makes no changes.
		/// </summary>
		private List<DesignContextEvent> CopyMoveReferenceObjectChanges(Dictionary<int, bool> copyMoveChangeActions, ObjectDesignContextId targetContext, DateTime date)
		{
			List<DesignContextEvent> designContextEvents = new List<DesignContextEvent>();

			if (copyMoveChangeActions.IsNullOrEmpty())
				return designContextEvents;

			using DatabaseSession session = new DatabaseSession(Database, nameof(CopyMoveReferenceObjectChanges));

			// Holds every loaded or created object by id. Later steps look objects up here, so
			// they only see what earlier batches have loaded.
			var dictionary = new ReferenceDataObjectDictionary();
			var copyObjects = new HashSet<ReferenceDataObject>();
			// Objects whose OriginalId was changed; SaveOriginal persists them near the end.
			var originalToUpdateAfterHierarchy = new HashSet<ReferenceDataObject>();
			var conflictWithOriginalToUpdate = new HashSet<ReferenceDataObject>();
			var parentToUpdateAfterHierarchy = new HashSet<ReferenceDataObject>();
			var objectsToDelete = new List<ReferenceDataObject>();
			var checkOutedObjects = new List<ReferenceDataObject>();
			// Maps each source Guid to its copy's Guid for the applicability copy.
			var substituteConnections = new Dictionary<Guid, Guid>();

			var referenceObjects = GetReferenceObjects(copyMoveChangeActions.Keys, false);

			ValidateChangesExist(referenceObjects, copyMoveChangeActions.Keys);

			// The whole batch is treated as living in the first object's context.
			var sourceContext = ObjectDesignContextId.NewId(referenceObjects.First().DesignContextId);
			if (sourceContext == targetContext)
				return designContextEvents;

			var empty = GetDesignContextObjectId(ObjectDesignContextId.Empty);
			var sourceContextHierarchy = GetContextHierarchy(sourceContext, empty);
			var targetContextHierarchy = GetContextHierarchy(targetContext, empty);
			var targetContextDescendants = GetDesignContextDescendants(targetContext, empty).ToHashSet();

			var copyMoveOps = new Dictionary<int, CopyMoveOperation>();

			foreach (var ro in referenceObjects)
			{
				// A true value in the input selects Copy and a false value selects Move.
				var copyMoveOperation = new CopyMoveOperation
				{
					Type = copyMoveChangeActions[ro.Key.Id] ? CopyMoveOperationType.Copy : CopyMoveOperationType.Move,
					Source = ro.Key.Id,
				};
				copyMoveOps.Add(ro.Key.Id, copyMoveOperation);

				// The original chain is reversed and the object itself is appended, so the list
				// ends with the source object.
				var sourceHierarchy = GetOriginalHierarchy(ro.Key.Id).Reverse().ToList();
				sourceHierarchy.Add(new Change(ro.Key.Id, ro.DesignContextId));

				// A non-empty result means part of the source chain is seen by the target
				// hierarchy, so the copy is inserted into the target's substitute chain.
				var changes = FilterChangesByContexts(sourceHierarchy, targetContextHierarchy);

				if (changes.Any())
				{
					var copyTargetSubstituteHierarchy = changes.ToList();
					copyTargetSubstituteHierarchy.AddRange(GetSubstituteHierarchy(changes.Last().Id, targetContextHierarchy));

					// The first entry that is neither a new folder nor a new variant becomes the
					// target that the copy replaces. For example, with the chain [A(new folder),
					// B, C], B is chosen, the list becomes [A, C] and TargetOriginal is C.
					var targetSubstitute = copyTargetSubstituteHierarchy.FirstOrDefault(c => !c.ChangeTypes.HasFlag(ChangeType.NewFolders) && !c.ChangeTypes.HasFlag(ChangeType.NewVariants));

					copyMoveOperation.InsertIntoTargetSubstituteHierarchy = true;
					// Target is 0 when every entry is a new folder or a new variant; the
					// TargetOriginal path below then handles the operation.
					copyMoveOperation.Target = targetSubstitute?.Id ?? 0;
					if (targetSubstitute is not null)
					{
						copyTargetSubstituteHierarchy.Remove(targetSubstitute);
					}
					copyMoveOperation.TargetOriginal = copyTargetSubstituteHierarchy.LastOrDefault()?.Id ?? 0;
				}
				else if (sourceHierarchy.Any() && sourceContextHierarchy.Contains(targetContext))
				{
					// The target context lies above the source context, so the copy is placed in
					// front of the chain that starts at SourceHierarchyOriginal.
					copyMoveOperation.PrependToSourceSubstituteHierarchy = true;
					copyMoveOperation.SourceHierarchyOriginal = sourceHierarchy.First().Id;
				}
			}

			foreach (var referenceObject in referenceObjects)
			{
				dictionary[referenceObject.Key.Id] = referenceObject;
			}

			// Collects ids that the rewiring loop needs in the dictionary: the substitutes of
			// moved sources, each target with its substitutes, and each source-chain original.
			// They are then loaded in one call.
			var substitutesParents = new HashSet<int>();

			foreach (var copyMoveOperation in copyMoveOps.Values)
			{
				var source = dictionary[copyMoveOperation.Source];

				if (copyMoveOperation.Type == CopyMoveOperationType.Move)
				{
					substitutesParents.AddRange(GetSubstitutes(source.Key.Id));
				}

				if (copyMoveOperation.Target != 0)
				{
					substitutesParents.Add(copyMoveOperation.Target);
					substitutesParents.AddRange(GetSubstitutes(copyMoveOperation.Target));
				}

				if (copyMoveOperation.SourceHierarchyOriginal != 0)
				{
					substitutesParents.Add(copyMoveOperation.SourceHierarchyOriginal);
				}
			}

			foreach (var referenceObject in GetReferenceObjects(substitutesParents, true))
			{
				dictionary[referenceObject.Key.Id] = referenceObject;
			}

			foreach (var referenceObject in referenceObjects)
			{
				var copyMoveOperation = copyMoveOps[referenceObject.Key.Id];

				// The copy starts with no original and keeps the source's parent. It is put in the
				// dictionary so that later OriginalId searches can include it.
				var copyChange = CreateReferenceObjectForSubstitute(referenceObject, targetContext.Value, date);
				copyChange.OriginalId = 0;
				copyChange.ParentId = referenceObject.ParentId;
				dictionary[copyChange.Key.Id] = copyChange;
				copyObjects.Add(copyChange);

				designContextEvents.Add(CreateEvent(copyMoveOperation, copyChange, referenceObject));

				copyMoveOperation.SourceCopy = copyChange.Key.Id;
				substituteConnections.Add(referenceObject.Key.Guid, copyChange.Key.Guid);

				if (copyMoveOperation.InsertIntoTargetSubstituteHierarchy)
				{
					if (copyMoveOperation.Target != 0)
					{
						var target = dictionary[copyMoveOperation.Target];

						// The replaced target is checked out and flagged deleted. When the group
						// does not support desktop, it is also queued for DeleteCreated.
						CheckOutIfNeed(target, checkOutedObjects, true);
						target.Deleted = true;
						if (!ReferenceGroup.SupportsDesktop)
						{
							objectsToDelete.Add(target);
						}

						// устанавливаем конфликт и изменяем ссылку удалённых объектов под удалённой подстановкой
						foreach (var deletedSubstitute in dictionary.Values.Where(o => o.OriginalId == target.Key.Id && o.Deleted).ToArray())
						{
							// Deleted objects that pointed at the replaced target now point at the
							// copy and get conflict 2.
							deletedSubstitute.OriginalId = copyChange.Key.Id;
							deletedSubstitute.ConflictWithOriginal = 2;
							originalToUpdateAfterHierarchy.Add(deletedSubstitute);
							conflictWithOriginalToUpdate.Add(deletedSubstitute);
						}
					}
					else if (copyMoveOperation.TargetOriginal != 0)
					{
						foreach (var substitutedFromThisObjectSubstitute in dictionary.Values.Where(o => o.OriginalId == copyMoveOperation.TargetOriginal).ToArray())
						{
							substitutedFromThisObjectSubstitute.OriginalId = copyChange.Key.Id;
							substitutedFromThisObjectSubstitute.ConflictWithOriginal = 2;
							originalToUpdateAfterHierarchy.Add(substitutedFromThisObjectSubstitute);
							conflictWithOriginalToUpdate.Add(substitutedFromThisObjectSubstitute);
						}
					}
					// Set after the loops above, so the copy itself is not matched by the
					// TargetOriginal search.
					copyChange.OriginalId = copyMoveOperation.TargetOriginal;
				}
				else if (copyMoveOperation.PrependToSourceSubstituteHierarchy)
				{
					// вставка в подстановку объекта источника
					foreach (var substituteSubstitute in dictionary.Values.Where(o => o.OriginalId == copyMoveOperation.SourceHierarchyOriginal).ToArray())
					{
						substituteSubstitute.OriginalId = copyChange.Key.Id;
						substituteSubstitute.ConflictWithOriginal = 2;
						originalToUpdateAfterHierarchy.Add(substituteSubstitute);
						conflictWithOriginalToUpdate.Add(substituteSubstitute);
					}
				}

				if (copyChange.DeletedInDesignContext)
				{
					// устанавливаем конфликт удаления объектов под удалённым объектом
					foreach (var deletedInDesignContext in dictionary.Values.Where(o => o.OriginalId == copyChange.Key.Id && o.Deleted).ToArray())
					{
						// Conflict 1 is used here for deletions under a deleted copy, while
						// conflict 2 marks objects that were re-pointed to a new original.
						deletedInDesignContext.ConflictWithOriginal = 1;
						conflictWithOriginalToUpdate.Add(deletedInDesignContext);
					}
				}

				// для операций перемещения исходные элементы нужно удалить
				if (copyMoveOperation.Type == CopyMoveOperationType.Move)
				{
					var source = dictionary[copyMoveOperation.Source];

					CheckOutIfNeed(source, checkOutedObjects, true);
					source.Deleted = true;
					if (!ReferenceGroup.SupportsDesktop)
					{
						objectsToDelete.Add(source);
					}

					// устанавливаем конфликт и изменяем ссылку удалённых объектов которые ссылались на нас
					foreach (var deletedSubstitute in dictionary.Values.Where(o => o.OriginalId == source.Key.Id).ToArray())
					{
						// Objects pointing at the moved source now point at its original. If the
						// copy matches, its OriginalId is rewritten but it gets no conflict.
						// Others get 1 when the source had no original and 2 otherwise.
						deletedSubstitute.OriginalId = source.OriginalId;
						if (deletedSubstitute.Key.Id != copyChange.Key.Id)
						{
							deletedSubstitute.ConflictWithOriginal = source.OriginalId == 0 ? 1 : 2;
							originalToUpdateAfterHierarchy.Add(deletedSubstitute);
							conflictWithOriginalToUpdate.Add(deletedSubstitute);
						}
					}
				}
			}

			// выстраиваем родителей для копий
			if (ReferenceGroup.HierarchyType == ParameterGroupHierarchyType.Simple)
			{
				// A copy whose source parent is also in the batch is re-parented to that parent's
				// copy. For example, sources 10 (parent 5) and 11 (parent 10) give a copy of 11
				// under the copy of 10.
				foreach (var copyMoveOperation in copyMoveOps.Values)
				{
					var copy = dictionary[copyMoveOperation.SourceCopy];
					var parentOperation = copyMoveOps.Values.FirstOrDefault(o => o.Source == copy.ParentId);
					if (parentOperation != null)
					{
						copy.ParentId = parentOperation.SourceCopy;
					}
				}

				// Single below throws unless each returned object matches exactly one operation's
				// SourceCopy.
				var parents = FindTopParents(copyObjects);

				substitutesParents = new HashSet<int>();
				foreach (var parent in parents)
				{
					var copyMoveOperation = copyMoveOps.Values.Single(o => o.SourceCopy == parent.Key.Id);
					// Only operations without a target substitute need their TargetOriginal loaded
					// to read its parent.
					if (copyMoveOperation.Target == 0 && copyMoveOperation.TargetOriginal != 0)
						substitutesParents.Add(copyMoveOperation.TargetOriginal);
				}

				foreach (var referenceObject in GetReferenceObjects(substitutesParents, true))
				{
					dictionary[referenceObject.Key.Id] = referenceObject;
				}

				// всем копиям проставляем родительские объекты
				foreach (var parent in parents)
				{
					var copyMoveOperation = copyMoveOps.Values.Single(o => o.SourceCopy == parent.Key.Id);
					// A top copy takes the parent of the replaced target, otherwise the parent of
					// the target's original, otherwise 0.
					if (dictionary.TryGetValue(copyMoveOperation.Target, out var target))
					{
						parent.ParentId = target.ParentId;
					}
					else if (dictionary.TryGetValue(copyMoveOperation.TargetOriginal, out var targetAnalogue))
					{
						parent.ParentId = targetAnalogue.ParentId;
					}
					else
					{
						parent.ParentId = 0;
					}
				}

				substitutesParents = new HashSet<int>();
				foreach (var copyMoveOperation in copyMoveOps.Values)
				{
					if (copyMoveOperation.Target != 0 || copyMoveOperation.TargetOriginal != 0)
					{
						var oldParent = copyMoveOperation.Target == 0 ? copyMoveOperation.TargetOriginal : copyMoveOperation.Target;
						// Children of the old target or original, excluding new folders and
						// variants, are loaded if they are missing so they can be re-parented.
						var childrenIds = GetChildren(oldParent).Where(c => !c.ChangeTypes.HasFlag(ChangeType.NewFolders) && !c.ChangeTypes.HasFlag(ChangeType.NewVariants)).Select(c => c.Id).ToArray();

						foreach (var childId in childrenIds)
						{
							if (!dictionary.ContainsKey(childId))
								substitutesParents.Add(childId);
						}
					}
				}

				foreach (var referenceObject in GetReferenceObjects(substitutesParents, true))
				{
					dictionary[referenceObject.Key.Id] = referenceObject;
				}

				foreach (var copyMoveOperation in copyMoveOps.Values)
				{
					if (copyMoveOperation.Target != 0 || copyMoveOperation.TargetOriginal != 0)
					{
						var oldParent = copyMoveOperation.Target == 0 ? copyMoveOperation.TargetOriginal : copyMoveOperation.Target;
						// Only children whose context is the target context or one of its
						// descendants move under the copy.
						foreach (var child in dictionary.Values.Where(o => o.ParentId == oldParent && targetContextDescendants.Contains(ObjectDesignContextId.NewId(o.DesignContextId))))
						{
							child.ParentId = copyMoveOperation.SourceCopy;
							parentToUpdateAfterHierarchy.Add(child);
						}
					}
				}

				foreach (var copyMoveOperation in copyMoveOps.Values)
				{
					var source = dictionary[copyMoveOperation.Source];
					// For a moved substitute, children of the deleted source fall back to the
					// source's original.
					if (source.OriginalId != 0 && copyMoveOperation.Type != CopyMoveOperationType.Copy)
					{
						foreach (var child in dictionary.Values.Where(o => o.ParentId == source.Key.Id))
						{
							child.ParentId = source.OriginalId;
							parentToUpdateAfterHierarchy.Add(child);
						}
					}
				}

				substitutesParents = new HashSet<int>();
				foreach (var copyMoveOperation in copyMoveOps.Values)
				{
					if (copyMoveOperation.Target == 0 && copyMoveOperation.TargetOriginal != 0)
					{
						// Moves whose source context is in the target hierarchy take all
						// non-folder, non-variant children of TargetOriginal. Other operations
						// take only children in the target context.
						var substitutesIds = (copyMoveOperation.Type == CopyMoveOperationType.Move && targetContextHierarchy.Contains(sourceContext))
							? GetChildren(copyMoveOperation.TargetOriginal).Where(c => !c.ChangeTypes.HasFlag(ChangeType.NewFolders) && !c.ChangeTypes.HasFlag(ChangeType.NewVariants)).Select(c => c.Id).ToArray()
							: GetChildren(copyMoveOperation.TargetOriginal, new[] { targetContext });

						foreach (var subsId in substitutesIds)
						{
							if (!dictionary.ContainsKey(subsId))
								substitutesParents.Add(subsId);
						}
					}
				}

				foreach (var referenceObject in GetReferenceObjects(substitutesParents, true))
				{
					dictionary[referenceObject.Key.Id] = referenceObject;
				}

				foreach (var copyMoveOperation in copyMoveOps.Values)
				{
					if (copyMoveOperation.Target == 0 && copyMoveOperation.TargetOriginal != 0)
					{
						IEnumerable<ReferenceDataObject> substitutes;
						if (copyMoveOperation.Type == CopyMoveOperationType.Move && targetContextHierarchy.Contains(sourceContext))
						{
							// Existing live substitutes of the same original are checked out and
							// marked deleted, like the replaced target above.
							substitutes = dictionary.Values.Where(o => o.OriginalId != 0 && o.OriginalId == copyMoveOperation.TargetOriginal && !(o.DeletedInDesignContext || o.Deleted));
						}
						else
						{
							substitutes = dictionary.Values.Where(o => o.OriginalId != 0 && o.OriginalId == copyMoveOperation.TargetOriginal && o.DesignContextId == targetContext.Value);
						}

						foreach (var target in substitutes)
						{
							CheckOutIfNeed(target, checkOutedObjects, true);
							target.Deleted = true;
							if (!ReferenceGroup.SupportsDesktop)
							{
								objectsToDelete.Add(target);
							}
						}
					}
				}

				// The returned set replaces the collected one and is what SaveConflictWithOriginal
				// writes.
				conflictWithOriginalToUpdate = RaiseConflictToParentSubstitute(conflictWithOriginalToUpdate, dictionary);
			}

			// Runs for every hierarchy type, using the map from source Guid to copy Guid.
			ApplicabilityGateway.CopyProductsApplicability(substituteConnections, sourceContext.Value, targetContext.Value);

			DeleteCreated(objectsToDelete);

			// The checked-out targets and sources are checked in and then removed from the recycle
			// bin.
			CheckInIfNeed(checkOutedObjects);
			DeleteFromRecycleBin(checkOutedObjects);

			// The copies are saved and checked in before the rows that now point at them through
			// ParentId or OriginalId are saved.
			SaveChangedObjects(copyObjects);

			CheckInIfNeed(copyObjects);

			SaveParent(parentToUpdateAfterHierarchy);

			SaveOriginal(originalToUpdateAfterHierarchy);

			SaveConflictWithOriginal(conflictWithOriginalToUpdate);

			// The only commit; the early returns above leave the session without committing.
			session.Commit();

			return designContextEvents;
		}

		/// <summary>
		/// Sends one row-locked UPDATE per distinct ConflictWithOriginal value, matching rows by
		/// UID and retrying through RequestHandler.Retry. For example, objects with values 2, 2 and
		/// 1 produce two queries.
		/// </summary>
		private void SaveConflictWithOriginal(HashSet<ReferenceDataObject> objects)
		{
			// An empty set produces no groups and so sends no query.
			var groupsByConflictWithOriginal = objects.GroupBy(o => o.ConflictWithOriginal);

			foreach (var group in groupsByConflictWithOriginal)
			{
				var query = UpdateQueryBuilder
					.Create(ReferenceGroup, Database)
					.SetQueryName("84D62E78-29E1-4E19-BF7C-482E85B5D9F0")
					.UpdateWithRowLock()
					.SetFieldValue(SystemFields.ConflictWithOriginal, group.Key)
					.WithOneOfTerm(SystemFields.UID, group.Select(o => o.Key.Id));

				ServerRequest.Execute(() => query.ExecuteNonQuery(), RequestHandler.Retry(Database));
			}
		}

		/// <summary>
		/// Writes each link's ConflictWithSubstitutedLink into the ConflictWithOriginal field of
		/// the hierarchy group, matching by ID, with one query per distinct value.
		/// </summary>
		private void SaveConflictWithOriginal(HashSet<HierarchyLinkData> links)
		{
			var groupsByConflictWithSubstitutedLink = links.GroupBy(l => l.ConflictWithSubstitutedLink);

			foreach (var group in groupsByConflictWithSubstitutedLink)
			{
				var query = UpdateQueryBuilder
					.Create(HierarchyGroup, Database)
					.SetQueryName("A0397860-AB6A-4E02-B804-E6B593771028")
					.UpdateWithRowLock()
					.SetFieldValue(SystemFields.ConflictWithOriginal, group.Key)
					.WithOneOfTerm(SystemFields.ID, group.Select(l => l.Id));

				ServerRequest.Execute(() => query.ExecuteNonQuery(), RequestHandler.Retry(Database));
			}
		}
		#endregion
	}
}
