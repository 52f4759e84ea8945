/*
 * Loads reference objects by group, builds changelist inserts, clears desktop objects in error
 * state, removes hierarchy links on undo, and collects the parameter groups that objects' classes
 * reach. MakeObjectsList resolves all requested groups in one call and then queries each eligible
 * group in id chunks sized by the database's in-list limit. ClearErrorDesktopObjects splits ids
 * into access-checked segments and builds and executes one batch per segment.
 * GetParameterGroupsForObjects reads the objects' distinct class ids, walks each class, its base
 * classes and the classes of contained link groups, and returns the matched groups ordered by
 * depth. Client-view id queries share one template and differ only in the user filter.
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
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public abstract class DesktopBaseGateway : Gateway
    {
        protected DesktopBaseGateway(SelroLia.DOCs.Database.DatabaseGateway database, ClientSessionData session) : 
            base(database, session)
        {
        }

        protected DesktopBaseGateway(Gateway parentGateway) : 
            base(parentGateway)
        {
        }

        /// <summary>
        /// Instance shortcut that uses this gateway as owner, skips deleted rows, matches ids on
        /// the Key field and passes no fixed parameter list, so each group's parameters come from
        /// loadParametersMap or from the whole group.
        /// </summary>
        protected List<GroupObjects<ReferenceDataObject>> MakeObjectsList(ParameterGroupsWithIdentifiers<int> groupObjectKeys, 
        Dictionary<int, HashSet<int>> loadParametersMap = null)
        {
            return MakeObjectsList(this, groupObjectKeys, DeletedLoadSettings.NotLoad, false, null, loadParametersMap);
        }
        /// <summary>
        /// Returns one GroupObjects per input group that passes the filters, in input order. A
        /// group with no ids, an id not found, a type other than Reference or Link, or a non-normal
        /// activity status is left out of the result entirely rather than added with an empty list.
        /// </summary>
        public static List<GroupObjects<ReferenceDataObject>> MakeObjectsList(Gateway ownerGateway, ParameterGroupsWithIdentifiers<int> groupObjectKeys, DeletedLoadSettings readDeletedSetting = DeletedLoadSettings.NotLoad,
          bool loadByObjectId = false, List<int> loadParameters = null, 
          Dictionary<int, HashSet<int>> loadParametersMap = null)
        {
            var result = new List<GroupObjects<ReferenceDataObject>>();
            // Empty input returns an empty list before any parameter group gateway is created or
            // any query runs.
            if (groupObjectKeys.Groups.Count == 0)
                return result;

            var parameterGroupsGateway = new ParameterGroupsGateway(ownerGateway);
            // All requested group ids are resolved in a single call, and each group below is then
            // looked up in that collection with Find.
            var parameterGroups = parameterGroupsGateway.GetParameterGroups(groupObjectKeys.ParameterGroupIds, true);

            foreach (var groupObjects in groupObjectKeys.Groups)
            {
                if (!groupObjects.Objects.Any())
                    continue;
                var parameterGroup = parameterGroups.Find(groupObjects.GroupId);
                if (parameterGroup == null)
                    continue;
                if (parameterGroup.GroupType != ParameterGroupType.Reference && parameterGroup.GroupType != ParameterGroupType.Link)
                    continue;
                if (parameterGroup.ActivityStatus != GroupActivityStatus.Normal)
                    continue;

                // One reference gateway and one settings object are reused for every id chunk of
                // this group; only SearchTerms is replaced between chunks.
                var referenceGateway = new ReferenceGateway(ownerGateway, parameterGroup) { SupportsDesktop = false };
                var loadSettings = new DataLoadSettings
                {
                    LoadChildrenCount = true,
                    States = new List<ReferenceDataObject.States>(2) { ReferenceDataObject.States.Normal, ReferenceDataObject.States.Normal },
                    Deleted = readDeletedSetting
                };
                // Priority of parameter selection: an explicit loadParameters list applies to
                // every group; otherwise the map entry for this group id is copied to a list;
                // otherwise all parameters of the group itself load. Example: loadParameters null
                // and map {5: {10, 11}} load parameters 10 and 11 for group 5, while group 6 loads
                // its own group's parameters.
                if (loadParameters != null)
                {
                    loadSettings.LoadParameters.Parameters = loadParameters;
                }
                else if (loadParametersMap != null && loadParametersMap.TryGetValue(groupObjects.GroupId, out var loadedParameters))
                {
                    loadSettings.LoadParameters.Parameters = loadedParameters.ToList();
                }
                else
                {
                    loadSettings.LoadParameters.Groups.Add(parameterGroup.Key.Id);
                }

                var groupResultObjects = new GroupObjects<ReferenceDataObject>(groupObjects.GroupId)
                {
                    Objects = new List<ReferenceDataObject>(groupObjects.Objects.Count)
                };

                // The ids are matched against ObjectId or the rows' own Key depending on the caller.
                var idField = loadByObjectId ? SystemFields.ObjectId : SystemFields.Key;

                // Chunks keep each IsOneOf term within the database's in-list limit. For example,
                // 2500 ids with a limit of 1000 give three queries of 1000, 1000 and 500 ids, and
                // their results are appended in chunk order.
                foreach (var partOfObjectIds in groupObjects.Objects.SplitBySegments(ownerGateway.Database.Features.MaxInListItemsCount))
                {
                    // A fresh TermGroup per chunk replaces the previous chunk's id term, so terms
                    // do not pile up across queries.
                    loadSettings.SearchTerms = new TermGroup();
                    loadSettings.SearchTerms.AddTerm(parameterGroup.Key.Id, idField, OperationType.IsOneOf, partOfObjectIds);

                    var referenceObjects = referenceGateway.GetReferenceData(loadSettings);
                    groupResultObjects.Objects.AddRange(referenceObjects);
                }

                result.Add(groupResultObjects);
            }
            return result;
        }

        /// <summary>
        /// Builds, without executing, an insert-select into the changelists table. It reads the
        /// client view row for the current ClientViewId, joined to the users group on the view's
        /// user id, with TOP 1. The user name is taken from the user row's FullName, the host id
        /// from the client view and the user id from this gateway. ReturnIdentity asks for the new
        /// row's identity.
        /// </summary>
        protected InsertSelectQueryBuilder BuildAddChangelistQuery(string comment, ParameterGroupsGateway parameterGroupsGateway, string label = null)
        {
            var userParameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, true);

            if (userParameterGroup == null)
                throw Fault.Build(FaultType.ParameterGroupNotFound, null);

            var query = InsertSelectQueryBuilder.Create(Table<SystemTables>(SystemTables.Changelists), Table<SystemTables>(SystemTables.ClientViews, "cv"),
                Database);
            query.ReturnIdentity = true;
            query.Select.Top = 1;
            query.Select.WithNoLock().WithTerm("cv", Fields.ClientViews.s_ClientViewID, _equal, ClientViewId).AddJoin(userParameterGroup, "u")
                .On.AddTerm("u", SystemFields.ObjectId, _equal, "cv", Fields.ClientViews.UserID);

            // Comment and label are plain text and pass through query.Escape, while the name and
            // host values are field references into the selected rows. The label column is set
            // only when a label is given.
            query.SetFieldValue(Fields.Changelists.UserID, UserId.ToString())
                .SetFieldValue(Fields.Changelists.UserName, Field("u", "FullName"))
                .SetFieldValue(Fields.Changelists.HostID, Field("cv", Fields.ClientViews.HostID))
                .SetFieldValue(Fields.Changelists.Comment, query.Escape(comment));

            if (label != null)
            {
                query.SetFieldValue(Fields.Changelists.Label, query.Escape(label));
            }
            return query;
        }


        /// <summary>
        /// Processes only Reference groups with normal activity status that are listed in info.
        /// Returns true when the batches executed for all segments report at least one modified row
        /// in total.
        /// </summary>
        public bool ClearErrorDesktopObjects(PacketOperationInfo info)
        {
            int modifiedRowsCount = 0;

            var parameterGroupsGateway = new ParameterGroupsGateway(this);
            var accessGateway = new AccessGateway(this);

            // Read once for all groups: only error rows whose ClientViewID belongs to the current
            // user's client views are cleared. This uses the user filter without the administrator
            // exception.
            var accessibleClientView = GetAvailableClientViewIds().Get<HashSet<int>>(true);
            foreach (var groupId in info.GetParameterGroups())
            {
                var parameterGroup = parameterGroupsGateway.GetParameterGroup(groupId, true);

                if (parameterGroup == null || parameterGroup.GroupType != ParameterGroupType.Reference ||
                    parameterGroup.ActivityStatus != GroupActivityStatus.Normal)
                    continue;

                var objectIds = info.GetGroupObjects(groupId, true);
                // Each segment of ids is first filtered to the objects the user may edit, and
                // segments with no editable objects are skipped without building a batch.
                foreach (var ids in objectIds.SplitBySegments(Database.Features.MaxRowsPerInsert))
                {
                    var allowedObjects = accessGateway.GetAllowedObjects(AccessCommandId.ObjectEdit, parameterGroup,
                                                                         ids);
                    if (allowedObjects.Count == 0)
                        continue;

                    // Each segment gets its own batch, which is executed at the end of that
                    // segment rather than once for all groups.
                    var localBatch = new Batch(Database);

                    // сбрасываем стоящую на редактировании версию значений экстраполей
                    var objectToProcessIds = allowedObjects.Select(allowedObject => allowedObject.ObjectId);
                    if (parameterGroup.SupportsExtendedParameters)
                    {
                        var clearVersionsBatch = ExtendedParametersDesktopGateway.BuildUnlockActualValuesVersionsBatch(this, parameterGroup, objectToProcessIds);
                        if (clearVersionsBatch != null && !clearVersionsBatch.IsEmpty) {
                            localBatch.AddBatch(clearVersionsBatch);
                        }
                    }

                    // удаляем объекты из таблицы пакета при очистке ошибок
                    var objectsToClear = SelectQueryBuilder.Create(parameterGroup, Database)
                        .AddField(SystemFields.Key)
                        .WithOneOfTerm(SystemFields.ErrorState, ReferenceDataObject.ErrorStates)
                        .WithOneOfTerm(SystemFields.ObjectId, objectToProcessIds)
                        .WithOneOfTerm(SystemFields.ClientViewID, accessibleClientView)
                        .Get<List<int>>(true);

                    // The keys selected above are error-state rows of editable objects in the
                    // user's client views, and the three queries below all act on exactly these
                    // keys.
                    if (objectsToClear.Count > 0) {
                        // Removes the desktop entries of this group that point at the selected row
                        // keys.
                        var deleteFromDesktopQuery = DeleteQueryBuilder.Create(SystemTables.Desktop, Database)
                            .WithTerm(Fields.Desktop.GroupID, _equal, groupId)
                            .WithOneOfTerm(Fields.Desktop.ObjectPK, objectsToClear);
                        localBatch.AddQuery(deleteFromDesktopQuery);

                        // The LinkId terms split the selected keys into two disjoint sets. Rows
                        // with a nonzero LinkId are kept, with ClientViewID reset to 0, and rows
                        // with LinkId 0 are deleted by the next query, so every selected row is
                        // either updated or deleted.
                        var clearStatusQuery = UpdateQueryBuilder.Create(parameterGroup, Database)
                            .SetFieldValue(SystemFields.ClientViewID, 0)
                            .WithTerm(SystemFields.LinkId, _notEqual, 0)
                            .WithOneOfTerm(SystemFields.Key,
                                objectsToClear);
                        localBatch.AddQuery(clearStatusQuery);

                        // The selected record rows without a link are then removed from the
                        // group table.
                        var deleteMovedObjectsQuery = DeleteQueryBuilder.Create(parameterGroup, Database)
                            .WithTerm(SystemFields.LinkId, _equal, 0)
                            .WithOneOfTerm(SystemFields.Key, objectsToClear);
                        localBatch.AddQuery(deleteMovedObjectsQuery);
                    }

                    // The batch is executed even when it holds only the extended-parameter unlock,
                    // and its reported row count adds to the total behind the return value.
                    modifiedRowsCount += localBatch.Execute("CLEAR_ERROR_OBJ");
                }
            }
            return modifiedRowsCount > 0;
        }



        /// <summary>
        /// Appends to the caller's batch the deletion of the linksToDelete keys within the
        /// hierarchy group, allowing all groups in its child tree. The dictionary values (Guids)
        /// are used only for applicability intervals, and the keys are also used for structure type
        /// removal.
        /// </summary>
        protected void BuildQueryUndoCheckOutHierarchyGroup(Batch batch, ParameterGroup hierarchyGroup, Dictionary<int, Guid> linksToDelete,
                                                            ParameterGroupsGateway parameterGroupsGateway, int revertedParameterGroupId)
        {
            var allowedParameterGroups = parameterGroupsGateway.GetParameterGroupTree(hierarchyGroup.Key, LoadChildParameterGroupsMode.All, false, true);

            var linkQueriesBuilder = new SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links.LinkQueriesBuilder(Database, Session, hierarchyGroup, 0, EncryptionSupported);
            linkQueriesBuilder.BuildDeleteLinksQueries(batch, hierarchyGroup.Key.Id, linksToDelete.Keys, allowedParameterGroups, false, true);

            if (hierarchyGroup.SupportsApplicability)
            {
                var complexReferenceHierarchyGateway = new ComplexHierarchyReferenceGateway(revertedParameterGroupId, hierarchyGroup.Key.Id, Database, Session);
                // Applicability interval deletion is called directly for each segment of at most
                // MaxRowsPerDelete Guids, rather than being added to the batch.
                foreach (var partLinkIds in linksToDelete.Values.SplitBySegments(Database.Features.MaxRowsPerDelete))
                {
                    DeleteApplicabilityIntervalsWriter.Delete(complexReferenceHierarchyGateway, partLinkIds);
                }
            }

            // Only the nomenclature hierarchy also clears the structure type records of the keys,
            // added to the batch in segments of MaxRowsPerDelete.
            if (hierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
            {
                var structureTypesGateway = new StructureTypesGateway(this);
                foreach (var partChildIds in linksToDelete.Keys.SplitBySegments(Database.Features.MaxRowsPerDelete))
                {
                    var clearTypeStructureQuery = structureTypesGateway.CreateDeleteStructureTypesQuery(partChildIds);
                    batch.AddQuery(clearTypeStructureQuery);
                }
            }
        }

        /// <summary>
        /// Returns the distinct ClassId values of the group's rows whose ObjectId is in objectIds.
        /// QueryTermsManager.AddUpdateTerms adds further terms, taken from a reference gateway on
        /// the same group and alias.
        /// </summary>
        private HashSet<int> GetClassIds(ParameterGroup referenceGroup, HashSet<int> objectIds, ParameterGroupsGateway parameterGroupsGateway)
        {
            var preReferenceGateway = new ReferenceGateway(parameterGroupsGateway, referenceGroup);
            var alias = Alias(referenceGroup);
            var query = SelectQueryBuilder.Create(referenceGroup, alias, Database)
                                         .AddField(SystemFields.ClassId)
                                         .Distinct()
                                         .WithOneOfTerm(SystemFields.ObjectId, objectIds);
            QueryTermsManager.AddUpdateTerms(preReferenceGateway, true, query, alias);
            var result = query.Get<HashSet<int>>(true);
            return result;
        }




        protected ParameterGroupCollection GetParameterGroupsForObjects(int referenceId, PacketOperationInfo info, ParameterGroupsGateway groupsGateway, ParameterGroupCollection parameterGroups)
        {
            var referenceGroup = groupsGateway.GetParameterGroup(referenceId, true);
            var objectIds = info.GetGroupObjects(referenceId, true);
            return GetParameterGroupsForObjects(referenceGroup, objectIds, groupsGateway, parameterGroups);
        }

        /// <summary>
        /// The result holds only groups from the given parameterGroups collection whose ids were
        /// collected, always including referenceGroup's own id. They are sorted by GetLevel, so
        /// masters come before their children and link groups come last. ToDictionary throws if
        /// parameterGroups repeats a Guid.
        /// </summary>
        protected ParameterGroupCollection GetParameterGroupsForObjects(ParameterGroup referenceGroup, HashSet<int> objectIds, ParameterGroupsGateway groupsGateway, ParameterGroupCollection parameterGroups)
        {
            var parameterGroupMap = parameterGroups.ToDictionary(g => g.Key.Guid);
            var classIds = GetClassIds(referenceGroup, objectIds, groupsGateway);

            var classesGateway = new ClassesGateway(this);
            var descriptionDictionary = classesGateway.GetReferenceClasses(referenceGroup.Key.Id).Classes.ToDictionary(c => c.Key.Id);

            var parameterGroupIds = new HashSet<int>() { referenceGroup.Key.Id };
            // Shared across all walks, so each class is expanded at most once; this also ends
            // loops in base-class chains.
            var processedClassIds = new HashSet<int>(classIds.Count);
            foreach (var classId in classIds)
            {
                SearchGroupsInClass(classId, processedClassIds, descriptionDictionary,
                    parameterGroupIds, parameterGroupMap, classesGateway);
            }
            var result = new ParameterGroupCollection();
            foreach (var group in parameterGroups.Where(g => parameterGroupIds.Contains(g.Key.Id)).OrderBy(g => GetLevel(g, parameterGroups)))
            {
                result.Add(group);
            }
            return result;
        }

        /// <summary>
        /// Depth is the number of MasterGroupId steps until a group has no master, its master is
        /// not in the collection, or it points to itself. Example: A with master 0, B with master A
        /// and C with master B give levels 0, 1 and 2. A group whose master is missing still gets
        /// 1. Link groups get int.MaxValue and sort last.
        /// </summary>
        private static int GetLevel(ParameterGroup group, ParameterGroupCollection parameterGroups)
        {
            if (group.IsLink)
                return int.MaxValue;
            var level = 0;
            ParameterGroup parentGroup;
            while (group.MasterGroupId > 0)
            {
                level++;
                parentGroup = parameterGroups.Find(group.MasterGroupId);
                if (parentGroup == null || group.Key.Id == parentGroup.Key.Id)
                    break;
                group = parentGroup;
            }
            return level;
        }
        private static void SearchGroupsInClass(int classId, HashSet<int> processedClassIds, Dictionary<int, ClassObject> classesMap,
                                                 HashSet<int> parameterGroupIds, Dictionary<Guid, ParameterGroup> parameterGroupMap, ClassesGateway classesGateway)
        {
            // A class already seen is skipped. A class missing from classesMap is still marked
            // processed and is not expanded.
            if (!processedClassIds.Add(classId) || !classesMap.TryGetValue(classId, out var classObject))
                return;
            SearchGroupsInClassCore(classObject, processedClassIds, classesMap, parameterGroupIds, parameterGroupMap, classesGateway);
        }
        private static void SearchGroupsInClassCore(ClassObject classObject, HashSet<int> processedClassIds, Dictionary<int, ClassObject> classesMap,
                                                     HashSet<int> parameterGroupIds, Dictionary<Guid, ParameterGroup> parameterGroupMap, ClassesGateway classesGateway)
        {
            // The class lists its parameter groups by Guid; Guids with no match in the given
            // collection are ignored.
            foreach (var parameterGroupId in classObject.ParameterGroups)
            {
                if (!parameterGroupMap.TryGetValue(parameterGroupId, out var parameterGroup))
                    continue;

                parameterGroupIds.Add(parameterGroup.Key.Id);
                if (parameterGroup.GroupType == ParameterGroupType.Link)
                {
                    // For a link group, the classes of that group are walked too, so the groups
                    // used by objects in the list are collected.
                    SearchGroupsInClassForObjectList(parameterGroup, processedClassIds, parameterGroupIds, parameterGroupMap, classesGateway);
                }
            }
            var baseClassId = classObject.BaseClassId;
            // The base class is looked up in the classesMap passed in; for classes reached through
            // a link group this is that group's class map, so a base class outside it is not
            // followed.
            if (baseClassId > 0)
            {
                SearchGroupsInClass(baseClassId, processedClassIds, classesMap, parameterGroupIds, parameterGroupMap, classesGateway);
            }
        }
        private static void SearchGroupsInClassForObjectList(ParameterGroup objectListGroup, HashSet<int> processedClassIds,
            HashSet<int> parameterGroupIds, Dictionary<Guid, ParameterGroup> parameterGroupMap, ClassesGateway classesGateway)
        {
            // Classes of the link group are fetched from the gateway on every call, even if the
            // same link group is reached again.
            var childClasses = classesGateway.GetReferenceClasses(objectListGroup.Key.Id).Classes;
            var childClassesMap = childClasses.ToDictionary(c => c.Key.Id);
            foreach (var classObject in childClasses)
            {
                // Marking the class as processed before walking it stops repeated or cyclic
                // expansion through nested link groups.
                if (!processedClassIds.Add(classObject.Key.Id))
                    continue;
                SearchGroupsInClassCore(classObject, processedClassIds, childClassesMap, parameterGroupIds, parameterGroupMap, classesGateway);
            }
        }

        /// <summary>
        /// Shared template that selects client view ids from the client views table without
        /// locking; callers add the user filter.
        /// </summary>
        private SelectQueryBuilder BuildGetAvailableClientViewIdQueryTemplate()
        {
            return SelectQueryBuilder.Create(SystemTables.ClientViews, Database)
                .SetQueryName("GetAvailableClientViewIdWithAccessCheck")
                .WithNoLock()
                .AddField(Fields.ClientViews.s_ClientViewID);
        }

        /// <summary>
        /// Always restricted to the current user's client views.
        /// </summary>
        internal SelectQueryBuilder GetAvailableClientViewIds()
        {
            return BuildGetAvailableClientViewIdQueryTemplate()
                .WithTerm(Fields.ClientViews.UserID, _equal, UserId)
                ;
        }

        /// <summary>
        /// The user filter is added only for non-administrators, or when
        /// AccessGateway.AccessRightsChecksAdmins is set; otherwise an administrator gets every
        /// client view id.
        /// </summary>
        internal SelectQueryBuilder GetAvailableClientViewIdWithAccessCheck()
        {
            return BuildGetAvailableClientViewIdQueryTemplate()
                .WithTermIf(!Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins, Fields.ClientViews.UserID, _equal, UserId);
        }

        /// <summary>
        /// Operator strings are computed once and shared by all query terms in this class.
        /// </summary>
        private static readonly string _equal = OperationType.Equal.GetOperation();
        private static readonly string _notEqual = OperationType.NotEqual.GetOperation();
    }
}
