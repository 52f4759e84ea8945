/*
 * Applies a batch of hierarchy link changes from a design context to its parent context inside one
 * database session. It loads the changes and the links they substitute, then records for each
 * change an ApplyOperation that names the link it replaces in the target context or the original
 * it stands for. It then gathers the substitutes of those links, moves, end-dates or deletes
 * links, and repoints the substitutes with a conflict mark. Applicability is carried over before
 * anything is saved, deletions are written before moves, and one commit closes the session. A
 * helper reads a design context's parent from the design contexts reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Класс для выполнения операций, связанных с контекстами совместной разработки.
    /// </summary>
    public partial class DesignContextsGateway : Gateway
    {
        /// <summary>
        /// Every id must name an existing link. The context of the first loaded change is taken as
        /// the source context for the whole batch, so the changes are expected to share one
        /// context. Start and end dates use only the day part of date.
        /// </summary>
        private void ApplyHierarchyLinkChanges(List<int> changeIds, DateTime date)
        {
            // An empty list opens no session and writes nothing.
            if (changeIds.IsEmpty())
                return;

            using (var session = new DatabaseSession(Database, nameof(ApplyHierarchyLinkChanges)))
            {
                // Applicability of the applied links is carried over below (ReplaceApplicabilityObject,
                // ApplyObjectApplicabilityChanges); these write the repointed originals and conflicts.
                void SaveOriginal(IReadOnlyCollection<HierarchyLinkData> objects)
                {
                    this.SaveOriginal(objects.ToHashSet());
                }
                void SaveConflictWithOriginal(IReadOnlyCollection<HierarchyLinkData> objects)
                {
                    this.SaveConflictWithOriginal(objects.ToHashSet());
                }

                // Object id of the empty design context, passed to the parent and descendant
                // lookups.
                int designContextEmpty = GetDesignContextObjectId(ObjectDesignContextId.Empty);

                List<HierarchyLinkData> changes = GetLinkData(changeIds);

                // This throws before any work if an id has no link. It also means changes is
                // non-empty when First() is read below.
                ValidateChangesExist(changes, changeIds);

                var changesDesignContext = new ObjectDesignContextId(changes.First().DesignContextId);

                // Changes are applied one level up, into the parent of their context. That parent
                // may be the empty context, which the branches below test to choose between
                // deleting and end-dating.
                var targetContext = GetParentDesignContext(changesDesignContext, designContextEmpty);
                // Keyed by id so each change can find the link it substitutes. A change whose
                // SubstitutedLinkId is 0, or whose link is not loaded, gets neither Target nor
                // TargetOriginal and is treated as a new link.
                var targetSubstitutes = GetTargetSubstitutes(changes)
                    .ToDictionary(o => o.Id);

                Dictionary<int, HierarchyLinkData> affectedLinks = new Dictionary<int, HierarchyLinkData>(); //Затрагиваемые объекты
                List<HierarchyLinkData> objectsToSave = new List<HierarchyLinkData>();
                HashSet<HierarchyLinkData> modifiedOriginals = new HashSet<HierarchyLinkData>();
                HashSet<HierarchyLinkData> allModifiedObjects = new HashSet<HierarchyLinkData>();

                List<HierarchyLinkData> substitutesToDelete = new List<HierarchyLinkData>();

                Dictionary<int, ApplyOperation> operations = new Dictionary<int, ApplyOperation>();

                var targetContextDescendants = GetDesignContextDescendants(targetContext, designContextEmpty);

                foreach (HierarchyLinkData change in changes)
                {
                    ApplyOperation operation = new ApplyOperation { Source = change.Id };
                    operations.Add(change.Id, operation);

                    HierarchyLinkData substitutedTargetLink = targetSubstitutes.TryGetValue(change.SubstitutedLinkId, out HierarchyLinkData substitute) ? substitute : null;

                    if (substitutedTargetLink != null)
                    {
                        var substituteDesignContext = ObjectDesignContextId.NewId(substitutedTargetLink.DesignContextId);

                        // Example: change 10 substitutes link 5. If link 5 already lives in the
                        // target context, it is the link to replace, so Target is 5 and
                        // TargetOriginal is what 5 substitutes (say 2). If link 5 lives elsewhere,
                        // Target stays 0 and TargetOriginal is 5, so change 10 becomes a
                        // substitute of 5.
                        if (targetContext == substituteDesignContext)
                        {
                            operation.Target = substitutedTargetLink.Id;
                            operation.TargetOriginal = substitutedTargetLink.SubstitutedLinkId;
                        }
                        else
                        {
                            operation.TargetOriginal = substitutedTargetLink.Id;
                        }
                    }
                }

                // affectedLinks is the single id lookup used below; a later load for the same id
                // replaces the earlier entry.
                foreach (HierarchyLinkData change in changes)
                    affectedLinks[change.Id] = change;

                foreach (HierarchyLinkData substitute in targetSubstitutes.Values)
                    affectedLinks[substitute.Id] = substitute;

                HashSet<int> substitutesToFind = new HashSet<int>();

                // Collects the substitutes of the change and of the link it replaces (Target if
                // set, otherwise TargetOriginal) so they can be repointed later.
                foreach (ApplyOperation operation in operations.Values)
                {
                    var change = affectedLinks[operation.Source];

                    substitutesToFind.AddRange(GetSubstitutes(change.Id));
                    if (operation.Target != 0)
                    {
                        substitutesToFind.AddRange(GetSubstitutes(operation.Target));
                    }
                    else if (operation.TargetOriginal != 0)
                    {
                        substitutesToFind.AddRange(GetSubstitutes(operation.TargetOriginal));
                    }
                }

                // One load covers all collected ids, and the set drops ids shared between
                // operations.
                foreach (HierarchyLinkData substitute in GetLinkData(substitutesToFind))
                {
                    affectedLinks[substitute.Id] = substitute;
                }

                foreach (HierarchyLinkData change in changes)
                {
                    ApplyOperation operation = operations[change.Id];

                    // The conflict state of the change's own substitutes is rewritten whichever
                    // branch follows.
                    foreach (var substitute in affectedLinks.Values.Where(s => s.IsChangeSubstitute(change.Id)))
                    {
                        allModifiedObjects.Add(substitute);
                    }

                    if (operation.Target == 0)
                    {
                        // With no link to replace, a change deleted in its context is dropped only
                        // when applied to the empty context. Otherwise it is moved up with a new
                        // start date.
                        if (targetContext == ObjectDesignContextId.Empty && change.DeletedInDesignContext)
                        {
                            change.Deleted = true;

                            substitutesToDelete.Add(change);
                        }
                        else
                        {
                            change.StartDate = date.Date;
                            change.DesignContextId = targetContext.Value;

                            objectsToSave.Add(change);

                            // The change now stands for the original in the target context, so the
                            // links that substituted that original are repointed to the change and
                            // marked with an ObjectRelation conflict.
                            if (operation.TargetOriginal != 0)
                            {
                                HierarchyLinkData original = affectedLinks[operation.TargetOriginal];

                                foreach (HierarchyLinkData substitute in affectedLinks.Values.Where(s => s.IsForOriginal(original)))
                                {
                                    substitute.SubstitutedLinkId = change.Id;
                                    substitute.ConflictWithSubstitutedLink = (int)ConflictWithOriginal.ObjectRelation;

                                    modifiedOriginals.Add(substitute);
                                    allModifiedObjects.Add(substitute);
                                }
                            }
                        }
                    }
                    else
                    {
                        HierarchyLinkData target = affectedLinks[operation.Target];

                        int substituteId = change.Id;
                        var originalConflict = ConflictWithOriginal.ObjectRelation;

                        // target lives in targetContext, so this tests whether the target context
                        // is the empty context. There the replaced link is kept with an end date.
                        // In any other context it is deleted and the change takes over its
                        // SubstitutedLinkId.
                        if (ObjectDesignContextId.NewId(target.DesignContextId) == ObjectDesignContextId.Empty)
                        {
                            target.EndDate = date.Date;

                            objectsToSave.Add(target);

                            if (change.DeletedInDesignContext)
                            {
                                change.Deleted = true;
                                substitutesToDelete.Add(change);

                                // A deleted change leaves no successor, so the target's
                                // substitutes get SubstitutedLinkId 0 and a RelationshipType
                                // conflict instead of ObjectRelation.
                                substituteId = 0;
                                originalConflict = ConflictWithOriginal.RelationshipType;
                            }
                            else
                            {
                                change.DesignContextId = targetContext.Value;
                                change.StartDate = date.Date;
                                // In the empty context the change becomes a link that substitutes
                                // nothing.
                                change.SubstitutedLinkId = 0;

                                objectsToSave.Add(change);
                            }
                        }
                        else
                        {
                            target.Deleted = true;

                            substitutesToDelete.Add(target);

                            change.DesignContextId = targetContext.Value;
                            change.StartDate = date.Date;
                            change.SubstitutedLinkId = target.SubstitutedLinkId;

                            objectsToSave.Add(change);
                        }

                        #region Обновление заместителей

                        // The replaced target's substitutes are repointed to substituteId, which
                        // is the change or 0, and carry the conflict kind chosen above.
                        IEnumerable<HierarchyLinkData> substitutesOfTarget = affectedLinks.Values.Where(s => s.IsForSubstitute(target));

                        foreach (HierarchyLinkData substitute in substitutesOfTarget)
                        {
                            substitute.SubstitutedLinkId = substituteId;
                            substitute.ConflictWithSubstitutedLink = (int)originalConflict;

                            modifiedOriginals.Add(substitute);
                            allModifiedObjects.Add(substitute);
                        }

                        #endregion
                    }
                }

                // Pairs each source with the link it replaces or stands for, by Guid, for the
                // applicability replacement in the target context. Operations with neither Target
                // nor TargetOriginal are skipped.
                var replacementInfo = new List<(Guid source, Guid target)>();
                foreach (ApplyOperation operation in operations.Values)
                {
                    HierarchyLinkData source = affectedLinks[operation.Source];
                    HierarchyLinkData target;

                    if (operation.Target != 0)
                    {
                        target = affectedLinks[operation.Target];
                    }
                    else if (operation.TargetOriginal != 0)
                    {
                        target = affectedLinks[operation.TargetOriginal];
                    }
                    else
                    {
                        continue;
                    }
                    replacementInfo.Add((source.Guid, target.Guid));
                }
                ReplaceApplicabilityObject(replacementInfo, targetContext, designContextEmpty);

                // Applicability changes are applied only for changes not marked deleted.
                ApplyObjectApplicabilityChanges(changes.Except(substitutesToDelete)
                    .Select(o => o.Guid)
                    .ToArray(),
                    date);

                // Deleted links are written before moved and end-dated ones, and all writes go
                // through this session up to the commit.
                SaveHierarchyLinks(substitutesToDelete);
                SaveHierarchyLinks(objectsToSave);

                // modifiedOriginals holds only repointed substitutes. allModifiedObjects also
                // holds every substitute of a change, so conflict marks are saved for a wider set
                // than substitution links.
                SaveOriginal(modifiedOriginals);
                SaveConflictWithOriginal(allModifiedObjects);

                session.Commit();
            }
        }

        /// <summary>
        /// Only the first missing id is named in the fault, even when several are missing.
        /// </summary>
        /// <summary>
        /// Loads the links that the given changes substitute (their SubstitutedLinkId), each once.
        /// </summary>
        private List<HierarchyLinkData> GetTargetSubstitutes(IEnumerable<HierarchyLinkData> changes)
        {
            // A zero id means the change substitutes nothing, so it is dropped.
            var substitutedLinkIds = changes.Select(c => c.SubstitutedLinkId).Where(id => id != 0).ToHashSet();
            // With no ids left, no query is run.
            return substitutedLinkIds.Count == 0 ? new List<HierarchyLinkData>() : GetLinkData(substitutedLinkIds);
        }

        private void ValidateChangesExist(IEnumerable<HierarchyLinkData> changes, IEnumerable<int> changeIds)
        {
            // Compares by id, so the order of changeIds does not matter; a requested id that is
            // absent from the loaded links counts as missing.
            var existingChanges = changes.Select(c => c.Id).ToHashSet();
            int[] notFoundChangeIds = changeIds.Where(c => !existingChanges.Contains(c)).ToArray();

            if (notFoundChangeIds.IsEmpty())
                return;

            var changeId = notFoundChangeIds[0];
            var referenceName = HierarchyGroup.Caption;

            // The fault carries the group caption and the id both in its message and as separate
            // arguments.
            throw Fault.Build(FaultType.InternalServerError, $"'{referenceName}':'{changeId}'", new[] { referenceName, changeId.ToString() });
        }

        private List<int> GetDesignContextParent(int designContext)
        {
            string designContextsGroupAlias = ReferenceGateway.Alias(DesignContextsGroup);

            // Reads the ParentObject field of the rows whose ObjectId equals designContext,
            // without taking locks.
            Query query = SelectQueryBuilder.Create(DesignContextsGroup, designContextsGroupAlias, Database)
                .WithNoLock()
                .AddField(SystemFields.ParentObject)
                .WithTerm(SystemFields.ObjectId, OperationType.Equal, designContext);

            return query.Get<List<int>>(true);
        }
    }
}
