/*
 * Removes design-context changes from a reference and keeps substitute objects and links
 * consistent afterwards. Object removal widens tree selections through a recursive query, drops
 * and redoes check-outs, deletes the changed objects, then rewires substitutes in descendant
 * design contexts and marks their conflict as Deleted. A static entry point clears everything tied
 * to deleted design contexts: it deletes links for complex hierarchies and objects otherwise, and
 * throws when rows are found but the reference's activity status is not normal. Conflict updates
 * find substitutes of given originals and set their conflict status, with separate paths for list
 * and tree references. Multi-step changes run inside a DatabaseSession whose commit is its last
 * step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class DesignContextsGateway : Gateway
    {
        #region
        /// <summary>
        /// Does nothing unless the reference is the nomenclature group and a product-category link
        /// group exists; otherwise deletes, in one statement, every row of that group whose SlaveID
        /// is in linkIds.
        /// </summary>
        private void RemoveProductCategoriesLinks(List<int> linkIds)
        {
            if (ReferenceGroup.Key.Guid != SystemParameterGroups.Nomenclature)
                return;

            if (ProductCategoriesLinkGroup == null)
                return;

            DeleteQueryBuilder.Create(ProductCategoriesLinkGroup, Database)
                .WithOneOfTerm(LinkSystemFields.SlaveID, linkIds)
                .ExecuteNonQuery();
        }
        #endregion
        #region Удаление объектов с контекстами проектирования

        /// <summary>
        /// Removes the design-context changes of the given objects inside one session, committed
        /// only after every step below has run.
        /// </summary>
        private void DeleteReferenceObjectChanges(List<int> objectIds)
        {
            using (DatabaseSession session = new DatabaseSession(Database, nameof(DeleteReferenceObjectChanges)))
            {
                // For simple trees the selection is widened to descendants that share their
                // parent's design context, so child changes made in that context are removed with
                // the parent.
                if (ReferenceGroup.HierarchyType == ParameterGroupHierarchyType.Simple)
                    objectIds = GetChildrenHierarchyInParentObjectContext(objectIds);

                // Objects whose DesignContextId is not above zero are dropped here, and nothing
                // below touches them.
                List<ReferenceDataObject> objects = GetReferenceObjects(objectIds, true)
                    .Where(o => o.DesignContextId > 0)
                    .ToList();

                List<int> physicallyDeletedIds = new List<int>(objectIds.Count);
                List<ReferenceDataObject> trashedObjects = new List<ReferenceDataObject>(objectIds.Count);

                // Check-outs are undone before the objects are checked out again; CheckOutIfNeed
                // receives trashedObjects, and that same list is later passed to CheckInIfNeed and
                // DeleteFromRecycleBin.
                UndoCheckOutIfNeed(objects);
                CheckOutIfNeed(objects, trashedObjects, true);

                // Without desktop support every remaining object is deleted physically; with it,
                // this list stays empty and DeleteRecords gets no ids.
                if (!ReferenceGroup.SupportsDesktop)
                {
                    physicallyDeletedIds.AddRange(objects.Select(o => o.Key.Id));
                }

                ReferenceGateway.DeleteRecords(physicallyDeletedIds, true);

                CheckInIfNeed(trashedObjects);
                DeleteFromRecycleBin(trashedObjects);

                // Objects with a nonzero OriginalId replaced another record; their substitutes in
                // descendant contexts are rewired before the commit.
                ReferenceDataObject[] originals = objects
                    .Where(o => o.OriginalId != 0)
                    .ToArray();
                if (originals.Any())
                    UpdateSubstituteObjects(originals);

                session.Commit();
            }
        }

        /// <summary>
        /// For each link, finds the design contexts below its own and, when there are any, calls
        /// ReplaceOriginal with the link's Id, its SubstitutedLinkId and the Deleted conflict type.
        /// The object id of the empty design context is fetched once and shared by every lookup.
        /// </summary>
        private void UpdateSubstituteLinks(IEnumerable<HierarchyLinkData> originals)
        {
            int objectDesignContextId = GetDesignContextObjectId(ObjectDesignContextId.Empty);

            foreach (HierarchyLinkData original in originals)
            {
                List<ObjectDesignContextId> subDesignContextIds =
                    GetDesignContextDescendants(new ObjectDesignContextId(original.DesignContextId), objectDesignContextId);

                if (!subDesignContextIds.IsNullOrEmpty())
                    ReplaceOriginal(original.Id, original.SubstitutedLinkId, subDesignContextIds,
                        ConflictWithOriginal.Deleted);
            }
        }

        /// <summary>
        /// First marks the substitutes of the removed objects with the Deleted conflict, then, for
        /// each object, calls ReplaceOriginal with its id and OriginalId across all of its
        /// descendant design contexts.
        /// </summary>
        private void UpdateSubstituteObjects(ReferenceDataObject[] originals)
        {
            UpdateConflictsForSubstitutedObjects(originals.Select(o => o.Key.Id), ConflictWithOriginal.Deleted);

            int objectDesignContextId = GetDesignContextObjectId(ObjectDesignContextId.Empty);

            foreach (ReferenceDataObject original in originals)
            {
                List<ObjectDesignContextId> subDesignContextIds =
                    GetDesignContextDescendants(new ObjectDesignContextId(original.DesignContextId), objectDesignContextId);

                if (!subDesignContextIds.IsNullOrEmpty())
                {
                    ReplaceOriginal(original.Key.Id, original.OriginalId, subDesignContextIds);

                    // In simple trees, the move below runs when the record at OriginalId has a
                    // nonzero parent that differs from the removed object's parent. Children of
                    // the removed object's parent within the descendant contexts are then moved
                    // under the original's parent. Example: removed object's parent is 20 and the
                    // original's parent is 30, so children of 20 in the sub contexts get parent
                    // 30. A missing original record or matching parents skip the move.
                    if (ReferenceGroup.HierarchyType == ParameterGroupHierarchyType.Simple)
                    {
                        DataLoadSettings settings = new DataLoadSettings(ReferenceGroup);
                        ReferenceDataObject originalRef = ReferenceGateway.GetRecord(original.OriginalId, settings);
                        if (originalRef != null && originalRef.ParentId != 0 && originalRef.ParentId != original.ParentId)
                        {
                            IEnumerable<ReferenceDataObject> substituteChildren =
                                GetChildrenInDesignContexts(original.ParentId, subDesignContextIds);

                            UpdateParent(
                                substituteChildren.Select(o => o.Key.Id).ToArray(),
                                originalRef.ParentId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Получает идентификаторы указанных объектов и их потомков в дереве,
        /// находящихся в том же контексте проектирования, что и родительский объект.
        /// </summary>
        /// <param name="objects">Идентификаторы исходных объектов</param>
        private List<int> GetChildrenHierarchyInParentObjectContext(IEnumerable<int> objects)
        {
            // The temporary-table name is used both as the name of the recursive CTE and as the
            // alias in the join below.
            string childrenTableName = Database.Naming.GetTableName("ChildrenHierarchyInParentObjectContext", true);

            ParameterGroup referenceGroup = ReferenceGroup;
            string referenceGroupAlias = ReferenceGateway.Alias(referenceGroup);

            SelectQueryBuilder idsQueryBuilder = SelectQueryBuilder
                .Create(childrenTableName, string.Empty, Database, false, true)
                .Distinct()
                .AddField(SystemFields.Id);

            // Anchor query: the requested rows themselves, so each input id that is found appears
            // in the result, filtered to actual versions when desktops are supported.
            SelectQueryBuilder childrenOriginalQueryBuilder = SelectQueryBuilder.Create(referenceGroup, referenceGroupAlias, Database)
                .WithNoLock()
                .AddFields(SystemFields.Id, SystemFields.ParentId, SystemFields.DesignContextId)
                .WithOneOfTerm(SystemFields.Id, objects);

            if (ReferenceGroup.SupportsDesktop)
            {
                ReferenceTermsBuilder.AddActualVersionTerms(referenceGroupAlias, childrenOriginalQueryBuilder.Where, ClientViewId);
            }

            // Recursive query: rows whose ParentId is an id already in the CTE and whose
            // DesignContextId equals that row's, matched by the two join terms below.
            SelectQueryBuilder childrenSubstitutesQueryBuilder = SelectQueryBuilder.Create(referenceGroup, referenceGroupAlias, Database)
                .WithNoLock()
                .AddFields(SystemFields.Id, SystemFields.ParentId, SystemFields.DesignContextId);

            if (ReferenceGroup.SupportsDesktop)
            {
                ReferenceTermsBuilder.AddActualVersionTerms(referenceGroupAlias, childrenSubstitutesQueryBuilder.Where, ClientViewId);
            }

            TermBlock termBlock = childrenSubstitutesQueryBuilder
                .AddTemporaryTableJoin(childrenTableName, childrenTableName, JoinType.Inner).On
                .AddBlock(LogicalOperatorType.And);

            termBlock.AddTermEquals(childrenTableName, SystemFields.Id, referenceGroupAlias, SystemFields.ParentId);
            termBlock.AddTermEquals(childrenTableName, SystemFields.DesignContextId, referenceGroupAlias, SystemFields.DesignContextId);

            // Both queries are unioned into the CTE and the distinct Id values are read from it.
            // Example: object 10 in context 5 has children 11 in context 5 and 12 in context 7,
            // and 13 sits under 11 in context 5; the result is 10, 11 and 13, while 12 and
            // everything beneath it drop out.
            CTEQueryBuilder idsCTEQueryBuilder = idsQueryBuilder.CreateRecursiveQuery(childrenTableName)
                .AddFields(SystemFields.Id, SystemFields.ParentId, SystemFields.DesignContextId);

            Union idsUnion = idsCTEQueryBuilder.RecursiveUnion;
            idsUnion.AddSelectQuery(childrenOriginalQueryBuilder);
            idsUnion.AddSelectQuery(childrenSubstitutesQueryBuilder);

            return idsQueryBuilder.Get<List<int>>(true);
        }

        /// <summary>
        /// Получение словаря соответствий контекстов проектирования для ссылок
        /// </summary>
        private Dictionary<int, int> GetLinksDesignContexts(IEnumerable<int> linkIds)
        {
            // Maps LinkId to DesignContextId for the given links, reading column 0 as the key and
            // column 1 as the value; the query carries a fixed name.
            return SelectQueryBuilder
                .Create(HierarchyGroup, Database)
                .SetQueryName("7FED4BA6-3B2E-4AA0-81B8-AE3A3F3F1757")
                .AddField(SystemFields.LinkId)
                .AddField(SystemFields.DesignContextId)
                .WithOneOfTerm(SystemFields.LinkId, linkIds)
                .ExecuteDictionary<int, int>(0, 1, true, true);
        }

        /// <summary>
        /// Получение словаря соответствий контекстов проектирования для объектов
        /// </summary>
        private Dictionary<int, int> GetObjectsDesignContexts(IEnumerable<int> objectIds)
        {
            // Maps object Id to DesignContextId for the given objects, with the same column layout
            // as the link version.
            return SelectQueryBuilder
                .Create(ReferenceGroup, Database)
                .AddField(SystemFields.Id)
                .AddField(SystemFields.DesignContextId)
                .WithOneOfTerm(SystemFields.Id, objectIds)
                .ExecuteDictionary<int, int>(0, 1, true, false);
        }

        #endregion // Удаление объектов с контекстами проектирования

        #region Очистка пакетов по удаленным контекстам проектирования
        /// <summary>
        /// Returns at once when the reference's table does not exist; otherwise builds a gateway
        /// for that reference on the caller's database and session.
        /// </summary>
        public static void DeleteDesignContextChanges(Gateway gateway, ParameterGroup reference, IReadOnlyCollection<int> deletedDesignContexts)
        {
            if (!TableExistCache.Instance.CheckTableExists(gateway.Database, reference.TableName))
                return;

            DesignContextsGateway referenceGateway = new DesignContextsGateway(gateway.Database,
                reference.Key.Id, gateway.Session, true);

            // Complex hierarchies hold design-context data on links, so links are deleted; every
            // other hierarchy type deletes objects.
            if (reference.HierarchyType == ParameterGroupHierarchyType.Complex)
                referenceGateway.DeleteDesignContextLinks(deletedDesignContexts);
            else
                referenceGateway.DeleteDesignContextObjects(deletedDesignContexts);
        }

        /// <summary>
        /// Удаление ссылок из пакетов
        /// </summary>
        public void DeleteDesignContextLinks(IReadOnlyCollection<int> designContexts)
        {
            // Filters on the DesignContextId field; the internal overload lets callers name
            // another field that holds design-context ids.
            DeleteDesignContextLinks(designContexts, SystemFields.DesignContextId.EnumToString());
        }

        internal void DeleteDesignContextLinks(IReadOnlyCollection<int> designContexts,
            string designContextFieldName)
        {
            List<int> linkIds = SelectQueryBuilder.Create(HierarchyGroup, Database)
                .AddField(SystemFields.LinkId)
                .WithOneOfTerm(designContextFieldName, designContexts)
                .Get<List<int>>(true);

            // The fault is raised only when matching links exist, so a reference whose status is
            // not normal can still be cleaned of contexts in which it has no links.
            if ((linkIds.Count > 0) && ReferenceGroup.ActivityStatus != GroupActivityStatus.Normal)
                throw Fault.Build(FaultType.ChangesetCompletedForReference, ReferenceGroup.Caption);

            // Links are loaded, flagged Deleted and saved back, so removal goes through SaveLinks
            // rather than a direct delete.
            List<HierarchyLinkData> links =
                ComplexHierarchyReferenceGateway.GetLinks(linkIds.Select(id => new HierarchyLinkData { Id = id }).ToList(), false);
            links.ForEach(l => l.Deleted = true);

            ComplexHierarchyReferenceGateway.SaveLinks(links, false, true, null, null);
        }

        /// <summary>
        /// Удаление объектов
        /// </summary>
        public void DeleteDesignContextObjects(IReadOnlyCollection<int> designContexts)
        {
            List<int> objectIds =
                SelectQueryBuilder.Create(ReferenceGroup, Database)
                    .AddField(SystemFields.Id)
                    .WithOneOfTerm(SystemFields.DesignContextId, designContexts)
                    .Get<List<int>>(true);

            // As with links, the status check applies only when matching objects were found.
            if ((objectIds.Count > 0) && ReferenceGroup.ActivityStatus != GroupActivityStatus.Normal)
                throw Fault.Build(FaultType.ChangesetCompletedForReference, ReferenceGroup.Caption);

            ReferenceGateway.DeleteRecords(objectIds, false);
        }
        #endregion // Очистка пакетов по удаленным контекстам проектирования

        #region Конфликты с исходными объектами (объектами-заменителями)
        /// <summary>
        /// Обновляет конфликты для ссылок, являющихся объетками-замещающими.
        /// </summary>
        internal void UpdateConflictsForSubstitutedLinks(IEnumerable<int> linkIds, ConflictWithOriginal conflictType)
        {
            // Skips hierarchy groups that lack the Original or LinkId field.
            if (!CheckSystemFieldsAreExists(HierarchyGroup, SystemFields.Original, SystemFields.LinkId))
                return;
            
            // Substitutes are links whose Original field points to one of the given links; their
            // conflict is set only when at least one is found.
            List<int> substituteIds = SelectQueryBuilder.Create(HierarchyGroup, Database)
                .AddField(SystemFields.LinkId)
                .WithOneOfTerm(SystemFields.Original, linkIds)
                .ExecuteList<int>(0);

            if (substituteIds.Count > 0)
                SetConflictWithLinks(substituteIds, conflictType, false);
        }

        /// <summary>
        /// Обновляет конфликты для объектов, являющихся объетками-замещающими.
        /// </summary>
        internal void UpdateConflictsForSubstitutedObjects(IEnumerable<int> objectIds, ConflictWithOriginal conflictType)
        {
            // Returns without change unless Original and ConflictWithOriginal exist, design
            // contexts are supported and the hierarchy is not complex.
            if (!CheckSystemFieldsAreExists(ReferenceGroup, SystemFields.Original, SystemFields.ConflictWithOriginal))
                return;

            if (!ReferenceGroup.SupportsDesignContexts || ReferenceGroup.HierarchyType == ParameterGroupHierarchyType.Complex)
                return;

            using (DatabaseSession session = new DatabaseSession(Database, nameof(UpdateConflictsForSubstitutedObjects)))
            {
                // Simple trees take the tree path, which reads each original's parent and design
                // context for a helper; list references update their substitutes directly.
                if (ReferenceGroup.HierarchyType == ParameterGroupHierarchyType.Simple)
                {
                    UpdateConflictForTreeObjects(objectIds, conflictType, ReferenceGroup, Database, Session);
                }
                else
                {
                    UpdateConflictForListObjects(objectIds, conflictType);
                }

                session.Commit();
            }
        }

        private void UpdateConflictForListObjects(IEnumerable<int> originals, ConflictWithOriginal conflictType)
        {
            // Nothing is updated when GetSubstitutes returns no ids.
            var substitutes = GetSubstitutes(originals);

            if (substitutes.Count == 0)
                return;

            // Stores the numeric value of conflictType in ConflictWithOriginal on those
            // substitutes.
            UpdateQueryBuilder.Create(ReferenceGroup, Database)
                .SetFieldValue(SystemFields.ConflictWithOriginal, (int)conflictType)
                .WithOneOfTerm(SystemFields.Id, substitutes)
                .WithTerm(SystemFields.DesignContextId, OperationType.Equal, ObjectDesignContextId.Empty.Value) //находящиеся в основном контексте
                .ExecuteNonQuery();
        }

        private static void UpdateConflictForTreeObjects(IEnumerable<int> ids, ConflictWithOriginal conflictType, 
            ParameterGroup parameterGroup, DatabaseGateway database, ClientSessionData sessionData)
        {
            // An empty id set returns before any query is built.
            if (ids.IsNullOrEmpty())
            {
                return;
            }

            QueryBuilder queryBuilder = SelectQueryBuilder.Create(parameterGroup, "originals", database)
                .AddField("originals", SystemFields.Id)
                .AddField("originals", SystemFields.ParentId)
                .AddField("originals", SystemFields.DesignContextId)
                .WithOneOfTerm("originals", SystemFields.Id, ids);

            if (parameterGroup.SupportsDesktop)
            {
                // Without session data the client view id falls back to 0 for the actual-version
                // terms.
                int clientViewId = sessionData?.ClientViewId ?? 0;
                ReferenceTermsBuilder.AddActualVersionTerms("originals", queryBuilder.Where, clientViewId);
            }

            // Each tuple holds one original's Id, ParentId and DesignContextId in field order, and
            // the list goes to the substitute update for simple hierarchies.
            var objectsList = queryBuilder.ExecuteListTuple<int, int, int>();
            UpdateConflictInSubstitutesWithSimpleHierarchy(objectsList, conflictType, parameterGroup, 
                database, sessionData);
        }

        #endregion // Конфликты с исходными объектами (объектами-заменителями)
    }
}
