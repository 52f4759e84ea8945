/*
 * Writes original and parent references back to rows in bulk, copies or moves applicability
 * changes from one design context into another, and walks parent-child links between reference
 * rows. Each save method groups its items by the value to be written, so one row-locked UPDATE per
 * distinct value covers every matching row, and each UPDATE is retried on failure.
 * CopyMoveApplicabilityChanges runs in one database session. It loads the changes, checks that
 * their applicability objects are visible from the target context, removes conflicting changes
 * there, writes substitutes, deletes moved originals and then commits. The children helpers share
 * one query builder that selects rows by ParentId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class DesignContextsGateway : Gateway
    {
        #region Save Original

        /// <summary>
        /// Grouping by OriginalId gives one UPDATE per distinct original value. For example, five
        /// objects with originals 7, 7, 7, 9, 9 produce two statements: OriginalId=7 is set on
        /// three Ids and 9 on two. Each statement goes through RequestHandler.Retry with at most
        /// four attempts and a wait time of 4000. An empty set issues no query.
        /// </summary>
        private void SaveOriginal(HashSet<ReferenceDataObject> objects)
        {
            foreach (var group in objects.GroupBy(o => o.OriginalId))
            {
                var query = FluentApiOther.UpdateWithRowLock(
                        UpdateQueryBuilder.Create(ReferenceGroup, Database)
                            .SetQueryName("AD6A6617-704B-47F8-89E4-4909B6C6D458"))
                    .SetFieldValue(SystemFields.OriginalId, group.Key)
                    .WithOneOfTerm(SystemFields.Id, group.Select(o => o.Key.Id));
                ServerRequest.Execute(
                    () => query.ExecuteNonQuery(),
                    RequestHandler.Retry(Database, maxAttemps: 4, waitTime: 4000));
            }
        }

        /// <summary>
        /// Follows the same pattern for hierarchy links. It groups by SubstitutedLinkId, writes
        /// into HierarchyGroup and matches rows on LinkId instead of Id.
        /// </summary>
        private void SaveOriginal(HashSet<HierarchyLinkData> links)
        {
            foreach (var group in links.GroupBy(l => l.SubstitutedLinkId))
            {
                var query = FluentApiOther.UpdateWithRowLock(
                        UpdateQueryBuilder.Create(HierarchyGroup, Database)
                            .SetQueryName("51FFF93B-F33F-458E-8451-13EEDE651333"))
                    .SetFieldValue(SystemFields.OriginalId, group.Key)
                    .WithOneOfTerm(SystemFields.LinkId, group.Select(l => l.Id));
                ServerRequest.Execute(
                    () => query.ExecuteNonQuery(),
                    RequestHandler.Retry(Database, maxAttemps: 4, waitTime: 4000));
            }
        }

        #endregion

        #region Save Parent

        /// <summary>
        /// Follows the same per-value grouping as SaveOriginal, so objects that share a ParentId
        /// are re-parented by one retried, row-locked UPDATE.
        /// </summary>
        private void SaveParent(HashSet<ReferenceDataObject> objects)
        {
            foreach (var group in objects.GroupBy(o => o.ParentId))
            {
                var query = FluentApiOther.UpdateWithRowLock(
                        UpdateQueryBuilder.Create(ReferenceGroup, Database)
                            .SetQueryName("0D444FB4-0B51-4EFA-8CBD-37995E2C203C"))
                    .SetFieldValue(SystemFields.ParentId, group.Key)
                    .WithOneOfTerm(SystemFields.Id, group.Select(c => c.Key.Id));

                ServerRequest.Execute(
                    () => query.ExecuteNonQuery(),
                    RequestHandler.Retry(Database, maxAttemps: 4, waitTime: 4000));
            }
        }

        #endregion

        /// <summary>
        /// Each key of the dictionary is a change Id. A value of true keeps the original next to
        /// its new substitute (copy), and false deletes the original once the substitute is made
        /// (move). A null or empty dictionary returns before any session is opened.
        /// </summary>
        private void CopyMoveApplicabilityChanges(
            Dictionary<int, bool> copyMoveChangeActions,
            ObjectDesignContextId targetContext,
            DateTime date)
        {
            if (copyMoveChangeActions.IsNullOrEmpty())
            {
                return;
            }

            // Commit is reached only at the end. The early return for an unchanged context, and
            // any exception thrown by validation or writes, leave the session disposed without a
            // commit.
            using var session = new DatabaseSession(Database, nameof(CopyMoveApplicabilityChanges));
            var substitutes = new List<ReferenceDataObject>();
            var toDelete = new List<ReferenceDataObject>();

            // Records are loaded by the requested Ids and checked against those keys before the
            // first one is used.
            var changes = GetReferenceObjects(copyMoveChangeActions.Keys, false);
            ValidateChangesExist(changes, copyMoveChangeActions.Keys);

            // The source context is read from the first change only, so the whole batch is treated
            // as coming from one context. Copying into the same context does nothing.
            var sourceContext = ObjectDesignContextId.NewId(changes.First().DesignContextId);
            if (sourceContext == targetContext)
            {
                return;
            }

            ValidateAssociatedApplicabilityObjectIsAvailableInDesignContext(changes, targetContext);

            // Changes already present in the target for the same applicability objects and classes
            // are deleted before substitutes are written.
            var conflictedChanges = GetConflictedApplicabilityChanges(changes, targetContext);
            DeleteChanges(conflictedChanges);

            foreach (var original in changes)
            {
                // The substitute is built from the original but placed in the target context with
                // the given date.
                var substitute = CreateReferenceObjectForSubstitute(original, targetContext.Value, date);
                // в качестве оригинального объекта могут выступать только текущие объекты
                // если подменный объект пометить как подмененый объект, он останется объектом в другом версионном контексте
                // и будет участвовать в версионных проверках как это было в оригинале.
                // Это может привести к ошибкам, например, когда для параметра тип Ссылка на справочник(множественный)
                // запретить перемещения между группами. В том случае если состав справочного списка уже менялся, и связанные
                // с позицией актуальные объекты в разных группах. В ходе таких перемещений можно достич ситуации,
                // когда будет перемещен объект, который выступил в подмененном объекте оригиналом.
                substitute.OriginalId = 0;
                substitutes.Add(substitute);

                // A false flag means a move, so the original is queued for deletion.
                if (!copyMoveChangeActions[original.Key.Id])
                {
                    toDelete.Add(original);
                }
            }

            // Deletions run before the substitutes are saved, and both run inside the session
            // before Commit.
            DeleteChanges(toDelete);
            SaveChanges(substitutes);
            session.Commit();

            // Resets State to the enum default on every object before handing the batch to
            // ReferenceGateway.UpdateRecords.
            void SaveChanges(ICollection<ReferenceDataObject> objects)
            {
                if (objects.IsNullOrEmpty())
                {
                    return;
                }

                objects.ForEach(o => o.State = default(ReferenceDataObject.States));
                ReferenceGateway.UpdateRecords(new ReferenceDataObjectCollection(objects), true);
            }

            // Passes only the Ids to ReferenceGateway.DeleteRecords, and skips the call for an
            // empty collection.
            void DeleteChanges(ICollection<ReferenceDataObject> objects)
            {
                if (objects.IsNullOrEmpty())
                {
                    return;
                }

                ReferenceGateway.DeleteRecords(objects.Select(i => i.Key.Id).ToArray(), true);
            }
        }

        /// <summary>
        /// For each applicability reference group used by the changes, it finds the referenced
        /// applicability objects. It throws if any of them lives in a context outside the target's
        /// hierarchy, or if a substitute of one of them exists inside that hierarchy. Either case
        /// would make the object unavailable in the target.
        /// </summary>
        private void ValidateAssociatedApplicabilityObjectIsAvailableInDesignContext(
            ReferenceDataObjectCollection changes,
            ObjectDesignContextId targetContext)
        {
            // Looks up rows by UniqueId and returns pairs of Id and design context. It reads the
            // hierarchy group's LinkId when a hierarchy group is given, and the reference group's
            // Id otherwise.
            IReadOnlyCollection<Change> GetObjects(
                IEnumerable<Guid> objects,
                ParameterGroup referenceGroup,
                ParameterGroup hierarchyGroup,
                DatabaseEntityNameCreator gateway,
                int clientView)
            {
                var group = hierarchyGroup ?? referenceGroup;
                var primaryField = hierarchyGroup == null ? SystemFields.Id : SystemFields.LinkId;
                var alias = gateway.Alias(group);
                var query = SelectQueryBuilder.Create(group, alias, gateway.Database)
                    .WithNoLock()
                    .AddFields(primaryField, SystemFields.DesignContext)
                    .WithOneOfTerm(SystemFields.UniqueId, objects);
                // The property pattern is false for a null group, so actual-version terms are
                // added only for a non-null group that supports desktop.
                if (group is { SupportsDesktop: true })
                {
                    ReferenceTermsBuilder.AddActualVersionTerms(alias, query.Where, clientView);
                }

                return query.ExecuteReader(reader => new Change(reader.GetInt32(0), reader.GetInt32(1)));
            }

            // Finds rows whose OriginalId is one of the found ids and whose design context is in
            // the given set, using the same group and field choice as GetObjects.
            IReadOnlyCollection<Change> GetSubstitutes(
                IEnumerable<int> originals,
                IEnumerable<ObjectDesignContextId> designContexts,
                ParameterGroup referenceGroup,
                ParameterGroup hierarchyGroup,
                DatabaseEntityNameCreator gateway,
                int clientView)
            {
                var group = hierarchyGroup ?? referenceGroup;
                var primaryField = hierarchyGroup == null ? SystemFields.Id : SystemFields.LinkId;
                var alias = gateway.Alias(group);
                var query = SelectQueryBuilder.Create(group, alias, gateway.Database)
                    .WithNoLock()
                    .AddFields(primaryField, SystemFields.DesignContext)
                    .WithOneOfTerm(SystemFields.OriginalId, originals)
                    .WithOneOfTerm(SystemFields.DesignContext, designContexts.Select(ao => ao.Value));
                if (group is { SupportsDesktop: true })
                {
                    ReferenceTermsBuilder.AddActualVersionTerms(alias, query.Where, clientView);
                }

                return query.ExecuteReader(reader => new Change(reader.GetInt32(0), reader.GetInt32(1)));
            }

            // The main context id is the default from DesignContextsGroup. It lets an Empty target
            // be resolved inside GetContextHierarchy.
            var mainDesignContext = GetDesignContextObjectId(ObjectDesignContextId.Empty);
            // Stored as a set because both validation loops below test membership once per row.
            var contextHierarchy = GetContextHierarchy(targetContext, mainDesignContext).ToHashSet();
            foreach (var ga in changes.GroupBy(GetApplicabilityReferenceGuid))
            {
                // Changes with no applicability reference group have nothing to validate.
                if (!ga.Key.HasValue)
                {
                    continue;
                }

                // Null Guids are dropped and duplicates removed, so each applicability object is
                // queried once.
                var applicabilityObjects = ga
                    .Select(GetApplicabilityObjectGuid)
                    .Where(o => o.HasValue)
                    .Select(o => o.Value)
                    .Distinct()
                    .ToArray();

                var applicabilityReferenceGroupId = ga.Key.Value;
                var parameterGroupsGateway = new ParameterGroupsGateway(Database, Session);
                var referenceGroup = parameterGroupsGateway.GetParameterGroup(applicabilityReferenceGroupId, true);
                ParameterGroup hierarchyGroup = null;
                DatabaseEntityNameCreator gateway;
                // Complex hierarchies keep their rows in a separate hierarchy group and need their
                // own gateway. Other groups use a plain ReferenceGateway over the reference group.
                if (referenceGroup.HierarchyType == ParameterGroupHierarchyType.Complex)
                {
                    hierarchyGroup = parameterGroupsGateway.GetHierarchyGroup(referenceGroup.Key.Id);
                    gateway = new ComplexHierarchyReferenceGateway(referenceGroup, Database, Session);
                }
                else
                {
                    gateway = new ReferenceGateway(this, referenceGroup);
                }
                
                var changed = GetObjects(applicabilityObjects, referenceGroup, hierarchyGroup, gateway, ClientViewId);
                foreach (var change in changed)
                {
                    // An object whose context is not an ancestor of, or equal to, the target is
                    // not visible from the target.
                    if (!contextHierarchy.Contains(change.DesignContext))
                    {
                        throw Fault.Build(FaultType.AssociatedApplicabilityObjectIsNotAvailableInTargetDesignContext);
                    }
                }

                var substitutes = GetSubstitutes(
                    changed.Select(l => l.Id),
                    contextHierarchy,
                    referenceGroup,
                    hierarchyGroup,
                    gateway, 
                    ClientViewId);
                foreach (var substitute in substitutes)
                {
                    // A substitute inside the hierarchy replaces the original there, so the
                    // original is not available.
                    if (contextHierarchy.Contains(substitute.DesignContext))
                    {
                        throw Fault.Build(FaultType.AssociatedApplicabilityObjectIsNotAvailableInTargetDesignContext);
                    }
                }
            }
        }

        /// <summary>
        /// Empty is mapped to mainContext before the hierarchy lookup. Each returned id is
        /// converted back with the same main context.
        /// </summary>
        private List<ObjectDesignContextId> GetContextHierarchy(
            ObjectDesignContextId designContext,
            int mainContext)
        {
            return GetDesignContextHierarchy(GetDesignContextObjectId(designContext, mainContext))
                .Select(c => GetObjectDesignContextId(c, mainContext))
                .ToList();
        }

        /// <summary>
        /// Reads the distinct applicability object Guids linked to the change Ids. It then fetches
        /// the applicability objects with those Guids in the target context and keeps only those
        /// whose ClassId matches a class among the changes.
        /// </summary>
        private ReferenceDataObject[] GetConflictedApplicabilityChanges(
            ReferenceDataObjectCollection changes,
            ObjectDesignContextId targetDesignContext)
        {
            var classes = changes.Select(o => o.ClassId).Distinct();
            var applicabilityObjectIds = SelectQueryBuilder.Create(ApplicabilityGateway.ApplicabilityGroup, Database)
                .AddField(ApplicabilityGateway.ApplicabilityObjectGuidParameter)
                .WithOneOfTerm(SystemFields.Id, changes.Select(o => o.Key.Id))
                .Distinct()
                .ExecuteList<Guid>();

            return ApplicabilityGateway.GetApplicabilityObjects(applicabilityObjectIds, targetDesignContext.Value)
                .Where(o => classes.Contains(o.ClassId))
                .ToArray();
        }

        /// <summary>
        /// An object is a top parent when no object in the set is its parent within the same design
        /// context. For example, with A (Id 1, context 5), B (parent 1, context 5) and C (parent 1,
        /// context 6), the result is A and C. The check compares every pair, so the cost grows with
        /// the square of the count.
        /// </summary>
        private static HashSet<ReferenceDataObject> FindTopParents(ICollection<ReferenceDataObject> objects)
        {
            var topObjects = new HashSet<ReferenceDataObject>();
            foreach (var o in objects)
            {
                if (!objects.Any(o2 => o.ParentId == o2.Key.Id && o2.DesignContextId == o.DesignContextId))
                {
                    topObjects.Add(o);
                }
            }

            return topObjects;
        }

        /// <summary>
        /// Traverses level by level, with each pass selecting children of the previous level until
        /// a pass returns no rows. The result holds every descendant but not the starting ids.
        /// Context filtering happens only after the traversal, so descendants are still reached
        /// through rows in excluded contexts.
        /// </summary>
        private int[] GetChildrenRecursively(
            IEnumerable<int> objects,
            ICollection<ObjectDesignContextId> designContexts)
        {
            var listById = new List<Change>();
            var sourceIds = objects.ToArray();
            while (sourceIds.Length != 0)
            {
                var query = BuildSelectChildrenQuery(sourceIds);
                var changes = query.ExecuteReader(reader => new Change(reader.GetInt32(0), reader.GetInt32(1)));
                listById.AddRange(changes);
                sourceIds = changes.Select(c => c.Id).ToArray();
            }

            return listById
                .Where(d => designContexts.Contains(d.DesignContext))
                .Select(d => d.Id)
                .ToArray();
        }

        /// <summary>
        /// Returns one level of children with their design contexts.
        /// </summary>
        private IReadOnlyCollection<Change> GetChildren(
            int parent)
        {
            return BuildSelectChildrenQuery(new []{ parent })
                .ExecuteReader(reader => new Change(reader.GetInt32(0), reader.GetInt32(1)));
        }

        /// <summary>
        /// Returns the direct children of parent, keeping only the ids whose context is in the
        /// given collection.
        /// </summary>
        private int[] GetChildren(
            int parent,
            ICollection<ObjectDesignContextId> designContexts)
        {
            return GetChildren(parent)
                .Where(d => designContexts.Contains(d.DesignContext))
                .Select(d => d.Id)
                .ToArray();
        }

        /// <summary>
        /// Parent ids equal to 0 are removed from the term, so no rows are selected as children of
        /// 0. Actual-version terms are added when ReferenceGroup supports desktop.
        /// </summary>
        private SelectQueryBuilder BuildSelectChildrenQuery(
            IEnumerable<int> parents)
        {
            var alias = ReferenceGateway.Alias(ReferenceGroup);
            var query = SelectQueryBuilder.Create(ReferenceGroup, alias, Database)
                .AddFields(SystemFields.Id, SystemFields.DesignContext)
                .WithOneOfTerm(SystemFields.ParentId, parents.Where(p => p != 0));
            if (ReferenceGroup.SupportsDesktop)
            {
                ReferenceTermsBuilder.AddActualVersionTerms(alias, query.Where, ClientViewId);
            }

            return query;
        }

        /// <summary>
        /// Maps Empty to the caller's main context id and any other context to its own value.
        /// </summary>
        private static int GetDesignContextObjectId(ObjectDesignContextId designContext, int mainContext)
        {
            return designContext == ObjectDesignContextId.Empty ? mainContext : designContext.Value;
        }

        /// <summary>
        /// Maps Empty to the default context read from DesignContextsGroup instead of taking the id
        /// from the caller.
        /// </summary>
        private int GetDesignContextObjectId(ObjectDesignContextId designContext)
        {
            return designContext == ObjectDesignContextId.Empty
                ? GetDefaultDesignContextObjectId(DesignContextsGroup, Database)
                : designContext.Value;
        }
    }
}
