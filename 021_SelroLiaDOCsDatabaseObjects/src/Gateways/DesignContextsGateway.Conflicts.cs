/*
 * Sets the ConflictWithOriginal system field on substitute objects, hierarchy links and
 * applicability records stored per design context, along with the access checks and batch queries
 * around those updates. Substitute updates find rows whose SubstitutedObjectId points at changed
 * originals, climb each one to its top parent in the same design context and mark that parent.
 * Applicability updates build a parent-to-children map of design contexts, walk it breadth-first
 * from the changed record's context and mark only the nearest descendant contexts that hold the
 * same applicability object. The applicability and SetConflictWith paths open a DatabaseSession
 * and commit it only at the end, so an exception or early return skips the commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.ServerResources.Strings;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class DesignContextsGateway : Gateway
    {
        #region Substitute Conflicts
        /// <summary>
        /// Marks substitutes of the given originals, but only in a group that supports design
        /// contexts and has Simple hierarchy type; a null or empty list or any other group does
        /// nothing. The conflict value is written not on the substitute row itself but on its
        /// topmost parent within the same design context, which may be the row itself.
        /// </summary>
        internal static void UpdateConflictInSubstitutesWithSimpleHierarchy(List<(int objectId, int designContextId,
            int substitutedObjectId)> originals, ConflictWithOriginal conflictType, ParameterGroup parameterGroup,
            DatabaseGateway database, ClientSessionData sessionData)
        {
            if (originals.IsNullOrEmpty() || parameterGroup.SupportsDesignContexts == false ||
                parameterGroup.HierarchyType != ParameterGroupHierarchyType.Simple)
                return;


            // First pass: every row whose SubstitutedObjectId equals one of the originals'
            // objectId values, read as (Id, DesignContextId) pairs.
            var updatedSubstitutes = SelectQueryBuilder.Create(parameterGroup, database)
                .AddField(SystemFields.Id)
                .AddField(SystemFields.DesignContextId)
                .WithOneOfTerm(SystemFields.SubstitutedObjectId, originals.Select(o => o.objectId))
                .ReadAll(r => new ObjectInDesignContext<int, ObjectDesignContextId>(r.GetInt32(0), new ObjectDesignContextId(r.GetInt32(1))))
                .ToList();

            // The fallback search through design context trees runs only when the direct lookup
            // found nothing; a non-empty first pass skips it entirely.
            if (updatedSubstitutes.Count == 0)
            {
                var empty = GetDesignContextObjectId(ObjectDesignContextId.Empty, database, sessionData);
                var treeByContext = new Dictionary<ObjectDesignContextId, List<ObjectDesignContextId>>();

                foreach (var tuple in originals)
                {
                    // Originals with designContextId 0 are skipped by the fallback.
                    if (tuple.designContextId == 0) continue;

                    var objectDesignContext = new ObjectDesignContextId(tuple.substitutedObjectId);
                    // The tree holds the descendants of the context built from substitutedObjectId
                    // plus that context itself, and is cached so that originals sharing a
                    // substitutedObjectId load their descendants only once.
                    if (!treeByContext.TryGetValue(objectDesignContext, out var tree))
                    {
                        tree = GetDesignContextDescendants(objectDesignContext, empty, database);
                        tree.Add(objectDesignContext);
                        treeByContext[objectDesignContext] = tree;
                    }

                    // Rows substituting tuple.designContextId whose own design context lies
                    // anywhere in that tree; results from every original are appended, so a row
                    // matched by two originals appears twice.
                    var updatedObjects = SelectQueryBuilder.Create(parameterGroup, database)
                        .AddField(SystemFields.Id)
                        .AddField(SystemFields.DesignContextId)
                        .WithTerm(SystemFields.SubstitutedObjectId, OperationType.Equal, tuple.designContextId)
                        .WithOneOfTerm(SystemFields.DesignContextId, tree.Select(c => c.Value))
                        .ReadAll(r => new ObjectInDesignContext<int, ObjectDesignContextId>(r.GetInt32(0), new ObjectDesignContextId(r.GetInt32(1))));
                    updatedSubstitutes.AddRange(updatedObjects);
                }
            }

            foreach (var tuple in updatedSubstitutes)
            {
                var designContext = GetTopParentSubstituteInDesignContext(
                    tuple.ObjectId, tuple.DesignContext, parameterGroup, database);

                // Updates the top parent's row; the NotEqual term leaves any row whose design
                // context id is the empty one unchanged.
                UpdateQueryBuilder.Create(parameterGroup, database)
                    .SetFieldValue(SystemFields.ConflictWithOriginal, (int)conflictType)
                    .WithTerm(SystemFields.Id, OperationType.Equal, designContext.topParentId)
                    .WithTerm(SystemFields.DesignContextId, OperationType.NotEqual, ObjectDesignContextId.Empty.Value)
                    .ExecuteNonQuery();
            }
        }

        #endregion
        #region Applicabilities Conflicts

        /// <summary>
        /// For each changed applicability record, writes an ApplicabilityChanged mark on the same
        /// applicability object in the nearest descendant design contexts that hold it, all inside
        /// one session that is committed after the loop.
        /// </summary>
        internal void UpdateConflictsForApplicability(IEnumerable<int> changedApplicabilityIds)
        {
            var app = ApplicabilityGateway;
            // The id for the empty design context, passed as mainContext to the id conversions in
            // BuildDesignContextTree.
            var empty = GetDesignContextObjectId(ObjectDesignContextId.Empty, Database, Session);
            using var databaseSession =
                new DatabaseSession(Database, nameof(UpdateConflictsForApplicability), true);
            
            foreach (var applicability in GetApplicabilityWithDesignContext(changedApplicabilityIds, app, Database))
            {
                var designContext = applicability.applicabilityDesignContextId;
                var applicabilityObject = applicability.applicabilityObject;

                // Every design context that has any record for this applicability object,
                // including the changed record's own context.
                var applicabilityDesignContexts =
                    FindDesignContextsWithApplicability(applicabilityObject, app, Database);
                var designContextTree =
                    BuildDesignContextTree(designContext, empty, Database);
                var designContextsWithApplicability =
                    FindFirstDesignContextsWithApplicability(designContext, applicabilityDesignContexts, designContextTree);
                
                if (designContextsWithApplicability.Any())
                {
                    SetApplicabilityConflictOriginalChanged(designContextsWithApplicability, applicabilityObject, app, Database);
                }
            }
            // Reached only if no query threw; an exception skips this commit.
            databaseSession.Commit();
        }

        /// <summary>
        /// Converts the given context to its design context object id, reads the tree under it as
        /// (child, parent) pairs and turns them into a map from each parent ObjectDesignContextId
        /// to its children. Contexts without children never become keys, so lookups use
        /// TryGetValue.
        /// </summary>
        private static Dictionary<DesignContextsGateway.ObjectDesignContextId, List<DesignContextsGateway.ObjectDesignContextId>> BuildDesignContextTree(
                DesignContextsGateway.ObjectDesignContextId designContext, int mainContext, DatabaseGateway database)
        {
            var designContexts = GetDesignContextTree(GetDesignContextObjectId(designContext, mainContext), database);
            var designContextTree = new Dictionary<ObjectDesignContextId, List<ObjectDesignContextId>>();
                
            foreach (var designContextTuple in designContexts)
            {
                var designContextId = designContextTuple.designContextId;
                var parentDesignContextId = designContextTuple.parentDesignContextId;
                var childDesignContext = GetObjectDesignContextId(designContextId, mainContext);
                var parentDesignContext = GetObjectDesignContextId(parentDesignContextId, mainContext);
                    
                if (!designContextTree.ContainsKey(parentDesignContext))
                {
                    designContextTree[parentDesignContext] = new List<ObjectDesignContextId>();
                }
                designContextTree[parentDesignContext].Add(childDesignContext);
            }

            return designContextTree;
        }

        /// <summary>
        /// Breadth-first search below parentDesignContext that returns the contexts in
        /// designContextsWithApplicability closest to it: a hit is recorded and its subtree is not
        /// searched, so deeper contexts holding the same applicability are left alone, and the
        /// start context itself is never tested. Example: A has children B and C, C has child D,
        /// and B and D hold the applicability; the queue yields B (hit), C (miss, enqueue D), D
        /// (hit), giving [B, D].
        /// </summary>
        private static List<ObjectDesignContextId> FindFirstDesignContextsWithApplicability(
            ObjectDesignContextId parentDesignContext, HashSet<ObjectDesignContextId> designContextsWithApplicability,
            Dictionary<ObjectDesignContextId, List<ObjectDesignContextId>> designContextTree)
        {
            var result = new List<ObjectDesignContextId>();
            var stack = new Queue<ObjectDesignContextId>();

            // A start context with no children in the map yields an empty result.
            var parent = designContextTree.TryGetValue(parentDesignContext, out var designContexts);

            if (parent)
                foreach (var designContext in designContexts)
                    stack.Enqueue(designContext);

            while (stack.Count > 0)
            {
                var top = stack.Dequeue();
                if (designContextsWithApplicability.Contains(top))
                {
                    result.Add(top);
                    continue;
                }

                if (designContextTree.TryGetValue(top, out var children))
                {
                    foreach (var child in children)
                        stack.Enqueue(child);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Reads the design context and the applicability object (ObjectGuid) of each given
        /// applicability record.
        /// </summary>
        private static List<(ObjectDesignContextId applicabilityDesignContextId, Guid applicabilityObject)> GetApplicabilityWithDesignContext(
            IEnumerable<int> applicabilityIds, ApplicabilityGateway applicabilityGateway, DatabaseGateway database)
        {
            return SelectQueryBuilder.Create(applicabilityGateway.ApplicabilityGroup, database)
                .AddField(SystemFields.DesignContextId)
                .AddField(applicabilityGateway.ApplicabilityObjectGuidParameter)
                .WithOneOfTerm(SystemFields.Id, applicabilityIds)
                .ReadAll(r => (new ObjectDesignContextId(r.GetInt32(0)), r.GetGuidNullableAsEmpty(1)))
                .ToList();
        }

        /// <summary>
        /// Distinct design context ids of every applicability row for this object, kept as a
        /// HashSet because the search tests membership once per visited context.
        /// </summary>
        private static HashSet<ObjectDesignContextId> FindDesignContextsWithApplicability(Guid applicabilityObject,
            ApplicabilityGateway applicabilityGateway, DatabaseGateway database)
        {
            return SelectQueryBuilder.Create(applicabilityGateway.ApplicabilityGroup, database).Distinct(true)
                .AddField(SystemFields.DesignContextId)
                .WithTerm(
                    applicabilityGateway.ApplicabilityObjectGuidParameter,
                    OperationType.Equal,
                    database.Escape(applicabilityObject))
                .ReadAll(r => new ObjectDesignContextId(r.GetInt32(0))).ToHashSet();
        }

        /// <summary>
        /// Only rows for this applicability object in the listed contexts get the mark; the changed
        /// record's own context is never among them.
        /// </summary>
        private void SetApplicabilityConflictOriginalChanged(List<ObjectDesignContextId> designContexts,
            Guid applicabilityObject, ApplicabilityGateway applicabilityGateway, DatabaseGateway database)
        {
            UpdateQueryBuilder.Create(applicabilityGateway.ApplicabilityGroup, database)
                .SetFieldValue(SystemFields.ConflictWithOriginal, (int)ConflictWithOriginal.ApplicabilityChanged)
                .WithTerm(applicabilityGateway.ApplicabilityObjectGuidParameter, OperationType.Equal,
                    database.Escape(applicabilityObject))
                .WithOneOfTerm(SystemFields.DesignContextId, designContexts.Select(@as => @as.Value))
                .ExecuteNonQuery();
        }
        #endregion

        #region Conflicts with original

        /// <summary>
        /// Follows ParentId links from objectId within one design context and returns the Id and
        /// ConflictWithOriginal of the last row read. Example: if 12 has parent 7 and 7 has parent
        /// 0, reading 12 and then 7 returns 7; if objectId itself reads back Id 0 the result is (0,
        /// default).
        /// </summary>
        private static (int topParentId, ConflictWithOriginal conflictType) GetTopParentSubstituteInDesignContext(int objectId,
            ObjectDesignContextId designContext, ParameterGroup parameterGroup, DatabaseGateway database)
        {
            (int topParentId, int nextId, ConflictWithOriginal conflictType) current = default;
            do
            {
                (int topParentId, int nextId, ConflictWithOriginal conflictType) result = SelectQueryBuilder.Create(parameterGroup, database)
                    .AddField(SystemFields.Id)
                    .AddField(SystemFields.ParentId)
                    .AddField(SystemFields.ConflictWithOriginal)
                    .WithTerm(SystemFields.Id, OperationType.Equal, objectId)
                    .WithTerm(SystemFields.DesignContextId, OperationType.Equal, designContext.Value)
                    .ExecuteTuple<int, int, ConflictWithOriginal>();
                // A read Id of 0 ends the climb and returns the previous row.
                if (result.topParentId == 0)
                {
                    return (current.topParentId, current.conflictType);
                }

                current = result;
                objectId = result.nextId;
            } while (objectId > 0);

            return (current.topParentId, current.conflictType);
        }

        /// <summary>
        /// Routes to the link variant when the gateway has a hierarchy group and to the
        /// reference-object variant otherwise.
        /// </summary>
        public void SetConflictWithSubstitutedObjects(List<int> objectIds, ConflictWithOriginal conflictType,
            bool resetSubstitutedLinkId = false)
        {
            if (HierarchyGroup is not null)
                SetConflictWithLinks(objectIds, conflictType, resetSubstitutedLinkId);
            else 
                SetConflictWithObjects(objectIds, conflictType, resetSubstitutedLinkId);
        }

        private void SetConflictWithLinks(List<int> linkIds, ConflictWithOriginal conflictType,
            bool resetSubstitutedLinkId = false)
        {
            using var databaseSession =
                new DatabaseSession(Database, nameof(SetConflictWithLinks), true);
            
            // Only ModifiedObjectFromParent requires edit rights, checked once per distinct design
            // context of the links before any row changes; a denial throws and nothing is
            // committed.
            if (conflictType == ConflictWithOriginal.ModifiedObjectFromParent)
            {
                var designContextIds = GetLinksDesignContexts(linkIds).Values.Distinct();
                ValidateDesignContextsAccess(designContextIds);
            }


            // If the hierarchy group lacks any of the three fields, the method returns without
            // updating or committing, though the access check above has already run.
            if (!CheckSystemFieldsAreExists(HierarchyGroup,
                    SystemFields.ConflictWithOriginal, SystemFields.SubstitutedLinkId, SystemFields.ProjectObjectId))
                return;

            // The reset runs before the conflict update because it selects rows by their current
            // ConflictWithOriginal value of 1; after the next update every matched row would hold
            // conflictType instead.
            if (resetSubstitutedLinkId)
            {
                UpdateQueryBuilder.Create(HierarchyGroup, Database)
                    .SetFieldValue(SystemFields.SubstitutedLinkId, 0)
                    .WithTerm(SystemFields.ConflictWithOriginal, _equal, 1)
                    .WithOneOfTerm(SystemFields.ProjectObjectId, linkIds)
                    .ExecuteNonQuery();
            }

            // Links are matched by ProjectObjectId, not by their own Id.
            UpdateQueryBuilder.Create(HierarchyGroup, Database)
                .SetFieldValue(SystemFields.ConflictWithOriginal, (int)conflictType)
                .WithOneOfTerm(SystemFields.ProjectObjectId, linkIds)
                .ExecuteNonQuery();

            databaseSession.Commit();
        }

        /// <summary>
        /// Same sequence as SetConflictWithLinks, applied to ReferenceGroup rows matched by Id and
        /// clearing SubstitutedObjectId; there is no check that the system fields exist.
        /// </summary>
        private void SetConflictWithObjects(List<int> refObjectIds, ConflictWithOriginal conflictType,
            bool resetSubstitutedObjectId = false)
        {
            using var databaseSession =
                new DatabaseSession(Database, nameof(SetConflictWithObjects), true);
            if (conflictType == ConflictWithOriginal.ModifiedObjectFromParent)
            {
                var designContextIds = GetObjectsDesignContexts(refObjectIds).Values.Distinct();
                ValidateDesignContextsAccess(designContextIds);
            }

            if(resetSubstitutedObjectId)
            {
                UpdateQueryBuilder.Create(ReferenceGroup, Database)
                    .SetFieldValue(SystemFields.SubstitutedObjectId, 0)
                    .WithTerm(SystemFields.ConflictWithOriginal, _equal, 1)
                    .WithOneOfTerm(SystemFields.Id, refObjectIds)
                    .ExecuteNonQuery();
            }

            UpdateQueryBuilder.Create(ReferenceGroup, Database)
                .SetFieldValue(SystemFields.ConflictWithOriginal, (int)conflictType)
                .WithOneOfTerm(SystemFields.Id, refObjectIds)
                .ExecuteNonQuery();

            databaseSession.Commit();
        }

        #endregion

        #region Private methods
        
        /// <summary>
        /// Checks ObjectEdit rights for each design context in order and stops at the first denied
        /// one: it writes a ChangeReferenceObjectDenied access log record and throws a
        /// ChangeReferenceObjectDeniedError fault whose message names the context id and the group
        /// caption. An empty sequence passes.
        /// </summary>
        void ValidateDesignContextsAccess(IEnumerable<int> designContextIds)
        {
            foreach (var designContextId in designContextIds)
            {
                if (!ReferenceGateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit,
                        DesignContextsGroup.Key.Id, designContextId, out _))
                {
                    WriteToLog(new AccessesLogRecord(AccessesLog.AccessesLogEventType.ChangeReferenceObjectDenied, Session.UserId,
                        Session.HostId,
                        DesignContextsGroup.Key.Guid, designContextId));

                    var message = string.Format(Strings.Texts.NoRightsToEditObject, designContextId,
                        DesignContextsGroup.Caption);

                    throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message);
                }
            }
        }

        /// <summary>
        /// Read-rights counterpart of ValidateDesignContextsAccess: it logs
        /// ReadReferenceObjectDenied and throws an AccessDenied fault at the first context the user
        /// cannot read.
        /// </summary>
        void ValidateReadAccessInDesignContexts(IEnumerable<int> designContexts)
        {
            foreach (var designContextId in designContexts)
            {
                if (!ReferenceGateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectRead,
                        DesignContextsGroup.Key.Id, designContextId, out _))
                {
                    WriteToLog(new AccessesLogRecord(AccessesLog.AccessesLogEventType.ReadReferenceObjectDenied, Session.UserId,
                        Session.HostId, DesignContextsGroup.Key.Guid, designContextId));

                    var message = string.Format(Strings.Texts.NoRightsToReadObject, designContextId,
                        DesignContextsGroup.Caption);
                    throw Fault.Build(FaultType.AccessDenied, message, message);
                }
            }
        }

        /// <summary>
        /// A new writer is created for every record.
        /// </summary>
        static void WriteToLog(AccessesLogRecord logRecord)
        {
            var writerAccessesLogRecord = new WriterAccessesLogRecord();
            writerAccessesLogRecord.WriteLogRecord(logRecord);
        }

        /// <summary>
        /// Only queues the update in the batch, and nothing runs until the caller executes it. The
        /// update clears SubstitutedLinkId on every hierarchy row that points at one of the given
        /// links.
        /// </summary>
        internal void BuildClearSubstitutedLinkIdQuery(Batch batch, List<HierarchyLinkData> links)
        {
            batch.AddQuery(UpdateQueryBuilder.Create(HierarchyGroup, Database)
                .SetFieldValue(SystemFields.SubstitutedLinkId, 0)
                .WithOneOfTerm(SystemFields.SubstitutedLinkId, links.Select(l => l.Id)));
        }

        /// <summary>
        /// Получить ContextId по ссылке через ссылочный параметр родительского состава.
        /// Бросает исключение, если передать состав иерархический.
        /// </summary>
        internal static int GetContextId(ReferenceGateway gateway, int referenceObjectId)
        {
            // Groups with Simple hierarchy type are rejected here with NotSupportedException.
            if (gateway.Group.HierarchyType == ParameterGroupHierarchyType.Simple)
                throw new NotSupportedException();

            using var databaseSession = new DatabaseSession(gateway.Database, nameof(GetContextId), true);

            var pgg = new ParameterGroupsGateway(gateway);

            // Because Simple groups were rejected above, the condition is false here, and the
            // query reads DesignContextId from gateway.Group for the row whose Id is
            // referenceObjectId.
            var id = SelectQueryBuilder.Create(
                         gateway.Group.HierarchyType == ParameterGroupHierarchyType.Simple
                             ? pgg.GetHierarchyGroup(gateway.Group.Key.Id, true)
                             : gateway.Group, gateway.Database)
                     .AddField(SystemFields.DesignContextId)
                     .WithTerm(SystemFields.Id, _equal, referenceObjectId)
                     .ExecuteInt();

            // The session is committed before the read value is returned.
            databaseSession.Commit();
            return id;
        }
        #endregion
    }
}
