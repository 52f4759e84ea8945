/*
 * Checks access rights and builds database queries for reference objects, working from a
 * ReferenceGateway and its parameter group. EncryptionManager reports whether SQL Server parameter
 * groups hold encrypted parameters. MainGroupWriter turns temporary object data into multi-row
 * update queries and adds them to a batch. ObjectAccessManager resolves access-object ids from the
 * data cache or the database and queues queries that reset or move an object's access object when
 * its parent changes. It also checks create, edit, move and design-context rights; on denial it
 * writes an accesses log record and throws a built fault.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.Database.Terms;
    using SelroLia.DOCs.DatabaseObjects.Cache;
    using SelroLia.DOCs.DatabaseObjects.Cache.References;
    using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Remarks;
    using SelroLia.DOCs.DatabaseObjects.Logging;
    using SelroLia.DOCs.DatabaseObjects.Import;
    using ServerResources = SelroLia.DOCs.ServerResources;

    internal static class EncryptionManager
    {
        /// <summary>
        /// Returns true only for SQL Server, and only when at least one parameter in any of the
        /// groups is flagged Encrypted; every other platform gives false whatever the groups hold.
        /// </summary>
        public static bool ContainsEncryptionParameters(DatabaseServerType platform, ParameterGroupCollection groups)
        {
            if (platform == DatabaseServerType.SqlServer)
            {
                return groups.Any(g => g.Parameters.Count > 0 && g.Parameters.Any(p => p.Encrypted));
            }

            return false;
        }
    }

    internal static class MainGroupWriter
    {
        /// <summary>
        /// Data is first grouped by ParametersBatchBuilder, then each group is split into segments
        /// sized by the database's MaxRowsPerInsert feature. Each segment becomes one multi-row
        /// update query added to the batch.
        /// </summary>
        public static void AppendUpdateQueries(BatchBuildersContext context, IEnumerable<TempDataObject> tempData)
        {
            // сначала разбиваем данные по параметрам, чтобы заполнить только те, для которых нужно
            IEnumerable<List<TempDataObject>> batchWithList = ParametersBatchBuilder.BatchByParameters(context.ParameterGroup, tempData);

            foreach (List<TempDataObject> batchWith in batchWithList)
            {
                foreach (IReadOnlyList<TempDataObject> segment in batchWith.SplitBySegments(context.Database.Features.MaxRowsPerInsert))
                {
                    // Passing false selects the AddUpdateTerms overload that takes no import
                    // context; every segment query gets the same fixed query name.
                    UpdateQueryBuilder query = BuildUpdateQuery(context, segment, false)
                        .SetQueryName("E419D944-790A-466E-B617-B39E77009731");

                    context.Batch.AddQuery(query);
                }
            }
        }

        /// <summary>
        /// Builds one update query for all rows in dataList against the group's table alias. With
        /// the default useImportContext the update terms come from the context's ImportContext.
        /// Field values are filled last through SetFieldValues.
        /// </summary>
        public static UpdateQueryBuilder BuildUpdateQuery(BuildersContext context,
            IReadOnlyList<TempDataObject> dataList, bool useImportContext = true)
        {
            ReferenceGateway gateway = context.ReferenceGateway;
            string dbAlias = gateway.Alias(context.ParameterGroup);

            UpdateQueryBuilder query = UpdateQueryBuilder.Create(context.ParameterGroup, gateway.Database);
            query.TableAlias = gateway.Field(dbAlias);

            // Multiple-row mode is sized to the row count, and rows are matched to table rows on
            // the ObjectId system field. The data table alias is the table alias prefixed with
            // "u_", so alias "r5" gives "u_r5".
            query.UseMultipleOptions(dataList.Count);
            query.MultipleOptions.DataTableAlias = "u_" + dbAlias;
            query.MultipleOptions.AddUpdateOnField(SystemFields.ObjectId);

            if (useImportContext)
            {
                QueryTermsManager.AddUpdateTerms(gateway, context.ImportContext, query, dbAlias);
            }
            else
            {
                QueryTermsManager.AddUpdateTerms(gateway, query, dbAlias);
            }

            SetFieldValues(context, query, dataList);

            return query;
        }

        /// <summary>
        /// Fills the query in a fixed order: primary key values, then ObjectId values, then
        /// ordinary field values. Both MainGroupWriter paths and any other caller share this order.
        /// </summary>
        public static void SetFieldValues(BuildersContext context, FieldValuesQueryBuilder query,
            IReadOnlyCollection<TempDataObject> dataList)
        {
            QueryFieldValuesManager.CreatePrimaryKeyValues(context, query, dataList);
            QueryFieldValuesManager.SetObjectIdValues(context, query, dataList);
            QueryFieldValuesManager.SetFieldValues(context, query, dataList);
        }
    }

    internal static class ObjectAccessManager
    {
        /// <summary>
        /// Single-object path. It does nothing unless the group has access enabled and no hierarchy
        /// type, and it ignores objects that are not the actual version.
        /// </summary>
        public static void Update(BatchBuildersContext context, TempDataObject data)
        {
            if (!CheckGroupAccess(context.ReferenceGateway.Group))
            {
                return;
            }

            if (!data.DataObject.IsActualVersion)
            {
                return;
            }

            // A reset query is queued in ExcludingVersionAndEdit mode for every object. In All
            // mode it is queued only when the parent changed and the object's access object is not
            // the object itself. Any other mode queues nothing.
            if ((context.ReferenceGateway.UpdateSystemFieldsMode == UpdateSystemFieldsMode.All
                 && data.DataObject.ParentId != data.OldParentId
                 && data.AccessObjectId != data.DataObject.Key.Id)
                || context.ReferenceGateway.UpdateSystemFieldsMode == UpdateSystemFieldsMode.ExcludingVersionAndEdit)
            {
                context.Batch.TryAddQuery(
                    AccessGatewayQueries.BuildResetAccessObjectIdQuery(context.ReferenceGateway.AccessGateway.Database,
                        context.ReferenceGateway.Group, null, new[] { data.DataObject.Key.Id }, false));
            }
        }

        /// <summary>
        /// Batch path with the same group guard but no actual-version filter.
        /// ExcludingVersionAndEdit processes every object, All processes only moved objects whose
        /// access object is not themselves, and other modes do nothing.
        /// </summary>
        public static void Update(BatchBuildersContext context, Dictionary<int, TempDataObject> tempData)
        {
            if (!CheckGroupAccess(context.ReferenceGateway.Group))
            {
                return;
            }

            if (context.ReferenceGateway.UpdateSystemFieldsMode == UpdateSystemFieldsMode.ExcludingVersionAndEdit)
            {
                UpdateCore(context, tempData.Values);
            }
            else if (context.ReferenceGateway.UpdateSystemFieldsMode == UpdateSystemFieldsMode.All)
            {
                UpdateCore(context, tempData.Values.Where(d => d.DataObject.ParentId != d.OldParentId
                                                                && d.AccessObjectId != d.DataObject.Key.Id));
            }
        }

        /// <summary>
        /// Loads the access-object id of each distinct new parent in one lookup, then compares it
        /// per object. For example, if parent 10 resolves to 7 and the object holds 3, a batch
        /// moving the object from access object 3 to 7 is appended.
        /// </summary>
        private static void UpdateCore(BatchBuildersContext context, IEnumerable<TempDataObject> dataList)
        {
            IEnumerable<int> parentIds = dataList.Select(d => d.DataObject.ParentId).Distinct();
            Dictionary<int, int> accessObjectIds = GetAccessObjectIds(context, parentIds);

            foreach (TempDataObject data in dataList)
            {
                // An absent parent key leaves accessObjectId at 0, which still passes the >= 0
                // test below, so such objects are compared against 0.
                accessObjectIds.TryGetValue(data.DataObject.ParentId, out int accessObjectId);

                if (accessObjectId >= 0 && accessObjectId != data.AccessObjectId)
                {
                    Batch resetBatch = AccessGatewayQueries.BuildAccessObjectUpdateBatch(
                        context.ReferenceGateway.AccessGateway, context.ReferenceGateway.Group,
                        null, data.DataObject.Key.Id, data.AccessObjectId, accessObjectId);

                    context.Batch.AddBatch(resetBatch);
                }
            }
        }

        /// <summary>
        /// Returns -1 for non-positive ids without touching the cache or database. Otherwise it
        /// tries the group's ObjectAccesses cache, then reads AccessObjectId of the single row with
        /// that ObjectId.
        /// </summary>
        public static int GetAccessObjectId(BuildersContext context, int objectId)
        {
            if (objectId <= 0)
            {
                return -1;
            }

            if (context.DataCache != null &&
                context.DataCache.ObjectAccesses.TryGet(context.ReferenceGateway.Group.Key.Id, objectId, out int result))
            {
                return result;
            }

            ReferenceGateway gateway = context.ReferenceGateway;
            DatabaseGateway database = gateway.Database;

            SelectQueryBuilder query = SelectQueryBuilder.Create(gateway.Group, database);
            query.EncryptionSupported = gateway.EncryptionSupported;
            query.Top = 1;
            query.AddField(SystemFields.AccessObjectId);

            query.Where.AddTerm(SystemFields.ObjectId, "=", objectId);

            // The reader runs inside a DatabaseSession scope on the gateway's database. A missing
            // row yields -1.
            using (new DatabaseSession(database))
            {
                using (DbDataReader reader = query.ExecuteReader())
                {
                    result = reader.Read() ? reader.GetInt32(0) : -1;
                }
            }

            // The result is cached even when it is -1, keyed by group id and object id.
            if (context.DataCache != null)
            {
                context.DataCache.ObjectAccesses.Add(context.ReferenceGateway.Group.Key.Id, objectId, result);
            }

            return result;
        }

        /// <summary>
        /// Builds a map from object id to access-object id. Non-positive ids are left out of the
        /// result. A value of 0 from the cache, or 0 because no cache exists, marks the id for
        /// loading. The HashSet collapses duplicate ids into one query term.
        /// </summary>
        public static Dictionary<int, int> GetAccessObjectIds(BuildersContext context, IEnumerable<int> objectIds)
        {
            if (objectIds == null)
            {
                throw new ArgumentNullException(nameof(objectIds));
            }

            Dictionary<int, int> result = new Dictionary<int, int>();

            ObjectAccessesCache cache = context.DataCache?.ObjectAccesses;
            int groupId = context.ReferenceGateway.Group.Key.Id;

            HashSet<int> objectIdsForLoad = new HashSet<int>();

            foreach (int objectId in objectIds)
            {
                if (objectId <= 0)
                {
                    continue;
                }

                int accessObjectId = cache?.Get(groupId, objectId) ?? 0;
                result[objectId] = accessObjectId;

                if (accessObjectId == 0)
                {
                    objectIdsForLoad.Add(objectId);
                }
            }

            // All ids still at 0 are loaded with one select using a one-of term on ObjectId. Rows
            // found overwrite the 0 in the result and are added to the cache. Ids with no row stay
            // at 0.
            if (objectIdsForLoad.Count > 0)
            {
                ReferenceGateway gateway = context.ReferenceGateway;
                DatabaseGateway database = gateway.Database;

                SelectQueryBuilder query = SelectQueryBuilder.Create(gateway.Group, database);
                query.AddFields(SystemFields.ObjectId, SystemFields.AccessObjectId);
                query.WithOneOfTerm(SystemFields.ObjectId, objectIdsForLoad);
                query.EncryptionSupported = gateway.EncryptionSupported;

                using (new DatabaseSession(database))
                {
                    using (DbDataReader reader = query.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int objectId = reader.GetInt32(0);
                            int accessObjectId = reader.GetInt32(1);

                            result[objectId] = accessObjectId;

                            if (cache != null)
                            {
                                cache.Add(groupId, objectId, accessObjectId);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Access-object maintenance applies only to access-enabled groups with hierarchy type
        /// None.
        /// </summary>
        private static bool CheckGroupAccess(ParameterGroup group)
        {
            return group.IsAccessEnabled() && group.HierarchyType == ParameterGroupHierarchyType.None;
        }

        /// <summary>
        /// Checks each object in turn; the first denial throws, so later objects are not checked.
        /// </summary>
        public static void CheckAccess(BuildersContext context, Dictionary<int, TempDataObject> tempData, bool applyCredentialsAccess)
        {
            foreach (TempDataObject data in tempData.Values)
            {
                CheckAccess(context, data, applyCredentialsAccess);
            }
        }

        public static void CheckAccess(BuildersContext context, TempDataObject data, bool applyCredentialsAccess)
        {
            ReferenceGateway gateway = context.ReferenceGateway;

            // The create branch is entered when the temporary data carries ToBeMoved but the data
            // object's own State does not. When both carry it, no check is made at all.
            if (data.ObjectState.HasFlag(ReferenceDataObject.States.ToBeMoved))
            {
                if (!data.DataObject.State.HasFlag(ReferenceDataObject.States.ToBeMoved))
                {
                    // Nomenclature objects are checked through their complex hierarchy links when
                    // any exist, and otherwise against create-children rights under ParentId.
                    if (gateway.Group.Key.Guid == SystemParameterGroups.Nomenclature)
                    {
                        if (!data.DataObject.ComplexHierarchyLinks.IsNullOrEmpty())
                        {
                            HierarchyLinkData structHierarchyLinkData = data.DataObject.ComplexHierarchyLinks[0];

                            // Only the first link is tested for a product structure. A positive
                            // structure id requires edit rights on that structure object and
                            // create-children rights at the group root, object id 0. The denial is
                            // logged and reported under the structures group.
                            if (structHierarchyLinkData.ProductStructure > 0)
                            {
                                // Если объект создан в "Номенклатура" по "Структуре" (а не "Список"),
                                // то необходимо проверить, что у пользователя есть право на редактирование "Структуры"
                                // и есть право на создание объектов в "Список"

                                ParameterGroup structGroup =
                                    context.ParameterGroupsGateway.GetParameterGroup(
                                        SystemParameterGroups.ProductsStructures, true);

                                if (!gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit,
                                        structGroup, structHierarchyLinkData.ProductStructure, out _)
                                    || !gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectCreateChildren,
                                        gateway.Group, 0, out _))
                                {
                                    LogCreateReferenceObjectDenied(gateway.Session.UserId, gateway.Session.HostId,
                                        structGroup.Key.Guid);

                                    string message = String.Format(ServerResources.Strings.Texts.NoRightsToCreateObject,
                                        structGroup.Caption);

                                    throw Fault.Build(FaultType.CreateReferenceObjectDeniedError, message, message, null, false);
                                }
                            }

                            // Если есть связи, без связей "Список", то также проверяем право на создание
                            foreach (HierarchyLinkData link in data.DataObject.ComplexHierarchyLinks.Where(l =>
                                         l.ProductStructure == 0 && l.DesignContextId == 0))
                            {
                                if (!gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectCreateChildren,
                                        gateway.Group, link.ParentId, out _))
                                {
                                    LogCreateReferenceObjectDenied(gateway.Session.UserId, gateway.Session.HostId,
                                        gateway.Group.Key.Guid);

                                    string message = String.Format(ServerResources.Strings.Texts.NoRightsToCreateObject,
                                        gateway.Group.Caption);

                                    throw Fault.Build(FaultType.CreateReferenceObjectDeniedError, message, message, null, false);
                                }
                            }
                        }
                        else if (!gateway.AccessGateway.IsCommandAllowed(
                                AccessCommandId.ObjectCreateChildren,
                                gateway.Group, data.DataObject.ParentId, out _))
                        {
                            LogCreateReferenceObjectDenied(gateway.Session.UserId, gateway.Session.HostId,
                                gateway.Group.Key.Guid);

                            string message = String.Format(ServerResources.Strings.Texts.NoRightsToCreateObject,
                                gateway.Group.Caption);

                            throw Fault.Build(FaultType.CreateReferenceObjectDeniedError, message, message, null, false);
                        }
                    }
                    else
                    {
                        // Groups other than Nomenclature use the general create check, with no
                        // import context.
                        CheckAccessForCreateObject(gateway, data.DataObject, null, applyCredentialsAccess);
                    }
                }
            }
            else
            {
                // при обновлении с конструктора проверяем права на редактирование контекста
                if (data.DataObject.DesignContextId > 0)
                {
                    ValidateDesignContextAccess(gateway, data.DataObject.Key.Id,
                        data.DataObject.DesignContextId);
                    return;
                }

                bool canEdit = gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit, gateway.Group,
                    data.DataObject.Key.Id, out AllowedObjectInfo credentialAllowedObjectInfo);

                // Evaluates to false whenever the parent is unchanged, and the rights call is then
                // not made; it is only read below when the parent changed.
                bool canChangeParent = data.DataObject.ParentId != data.OldParentId
                    && gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectCreateChildren, gateway.Group,
                        data.DataObject.ParentId, out _);

                // Edit rights are skipped only when all three hold: the gateway supports desktop,
                // the version is at most 1, and ClientViewId is non-zero. For example, desktop
                // support with Version 1 and view 5 skips the check, while Version 2 enforces it.
                if (!gateway.SupportsDesktop
                    || data.Version > 1
                    || data.ClientViewId == 0)
                {
                    if (!canEdit)
                    {
                        LogChangeReferenceObjectDenied(gateway.Session.UserId, gateway.Session.HostId,
                            gateway.Group.Key.Guid, data.DataObject.Key.Id);

                        string message = String.Format(ServerResources.Strings.Texts.NoRightsToEditObject,
                            data.DataObject.Key.Id, gateway.Group.Caption);

                        throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message, null, false);
                    }
                }

                // A move needs create-children rights on the new parent. The denial is logged with
                // the new parent id in the object id slot.
                if (data.DataObject.ParentId != data.OldParentId && !canChangeParent)
                {
                    LogChangeReferenceObjectDenied(gateway.Session.UserId, gateway.Session.HostId,
                        gateway.Group.Key.Guid, data.DataObject.ParentId);

                    string message = String.Format(ServerResources.Strings.Texts.NoRightsToCreateObjectInParent,
                        data.DataObject.ParentId, gateway.Group.Caption);

                    throw Fault.Build(FaultType.CreateReferenceObjectDeniedError, message, message, null, false);
                }

                // Credential details from the edit check are copied only when requested, edit was
                // allowed and the access gateway returned info.
                if (applyCredentialsAccess && canEdit && credentialAllowedObjectInfo != null)
                {
                    data.DataObject.OnBehalfOf = credentialAllowedObjectInfo.OnBehalfOf;
                    data.DataObject.CredentialId = credentialAllowedObjectInfo.CredentialId;
                }
            }
        }

        public static void CheckAccessForCreateObject(ReferenceGateway referenceGateway,
            ReferenceDataObject newObjectData, ImportContext importContext, bool applyCredentialsAccess)
        {
            // Setup and convert import modes bypass every check in this method.
            if (importContext != null)
            {
                // Разрешены любые действия с объектами
                if (importContext.IsSetupMode || importContext.IsConvertMode)
                {
                    return;
                }
            }

            if (referenceGateway.Group.Key.Guid == RemarkReferenceGuids.DependencyReference)
            {
                // Dependency remark objects go through the remark validator before the general
                // checks.
                RemarkAccessRightsValidator.IsCreateAccessAllowed(referenceGateway, newObjectData);
            }

            // For a Simple hierarchy the design context comes from the first complex link, or 0
            // with no links. Other hierarchy types use the object's own DesignContextId.
            int designContextId = referenceGateway.Group.HierarchyType != ParameterGroupHierarchyType.Simple
                ? newObjectData.DesignContextId
                : newObjectData.ComplexHierarchyLinks?.FirstOrDefault()?.DesignContextId ?? 0;

            // при создании объекта с конструктора проверяем права на контекст
            if (designContextId > 0)
            {
                ValidateDesignContextAccess(referenceGateway, newObjectData.Key.Id, newObjectData.DesignContextId);
                return;
            }

            // Exactly one complex link supplies the parent id. No links, a null list or several
            // links fall back to the object's ParentId.
            int parentObjectId = newObjectData.ComplexHierarchyLinks?.Count == 1
                ? newObjectData.ComplexHierarchyLinks.First().ParentId
                : newObjectData.ParentId;

            (bool result, AllowedObjectInfo credentialAllowedObjectInfo) = CanObjectCreate(referenceGateway,
                newObjectData, parentObjectId, importContext);

            if (result)
            {
                if (applyCredentialsAccess && credentialAllowedObjectInfo != null)
                {
                    newObjectData.CredentialId = credentialAllowedObjectInfo.CredentialId;
                    // OnBehalfOf is kept only when a non-zero CredentialId was granted; otherwise
                    // it is forced to 0.
                    newObjectData.OnBehalfOf = newObjectData.CredentialId != 0 ? credentialAllowedObjectInfo.OnBehalfOf : 0;
                }
            }
            else
            {
                CreateReferenceObjectDeniedError(referenceGateway);
            }
        }

        /// <summary>
        /// Batch form of the create check. Objects sharing the same parent id and state share one
        /// rights call, so 50 new objects under parent 12 with equal state trigger one
        /// IsCommandAllowed call.
        /// </summary>
        public static void CheckAccessForCreateObjects(ReferenceGateway referenceGateway,
            ReferenceDataObjectCollection newObjectsData, ImportContext importContext, bool applyCredentialsAccess)
        {
            if (importContext != null)
            {
                // Разрешены любые действия с объектами
                if (importContext.IsSetupMode || importContext.IsConvertMode)
                {
                    return;
                }
            }

            if (referenceGateway.Group.Key.Guid == RemarkReferenceGuids.DependencyReference)
            {
                foreach (ReferenceDataObject objectData in newObjectsData)
                {
                    RemarkAccessRightsValidator.IsCreateAccessAllowed(referenceGateway, objectData);
                }
            }

            Dictionary<(int parentObjectId, int state), (bool accessAllowed, AllowedObjectInfo credentialAllowedObjectInfo)> accessDictionary =
                new Dictionary<(int parentObjectId, int state), (bool accessAllowed, AllowedObjectInfo credentialAllowedObjectInfo)>();

            foreach (ReferenceDataObject newObjectData in newObjectsData)
            {
                // при создании объекта с конструктора проверяем права на контекст
                if (newObjectData.DesignContextId > 0)
                {
                    ValidateDesignContextAccess(referenceGateway, newObjectData.Key.Id, newObjectData.DesignContextId);
                    continue;
                }

                int parentObjectId = newObjectData.ComplexHierarchyLinks?.Count == 1
                    ? newObjectData.ComplexHierarchyLinks.First().ParentId
                    : newObjectData.ParentId;

                (int parentObjectId, int state) fingerprint = (parentObjectId, (int)newObjectData.State); // убирает дублированные проверки разрешений при создании

                if (!accessDictionary.TryGetValue(fingerprint, out var accessInfo))
                {
                    accessInfo = CanObjectCreate(referenceGateway, newObjectData,
                        parentObjectId, importContext);
                    accessDictionary.Add(fingerprint, accessInfo);
                }

                (bool result, AllowedObjectInfo credentialAllowedObjectInfo) = accessInfo;

                if (result)
                {
                    if (applyCredentialsAccess && credentialAllowedObjectInfo != null)
                    {
                        newObjectData.CredentialId = credentialAllowedObjectInfo.CredentialId;
                        newObjectData.OnBehalfOf = newObjectData.CredentialId != 0 ? credentialAllowedObjectInfo.OnBehalfOf : 0;
                    }
                }
                else
                {
                    // The first denied object throws. Objects processed earlier in the loop keep
                    // the credentials already assigned to them.
                    CreateReferenceObjectDeniedError(referenceGateway);
                }
            }
        }

        /// <summary>
        /// Returns (allowed, credential info). Without an import context, an object whose State
        /// carries ToBeMoved is allowed with null info and no rights call. Otherwise the result
        /// comes from IsCommandAllowed on the parent.
        /// </summary>
        private static (bool, AllowedObjectInfo) CanObjectCreate(ReferenceGateway referenceGateway,
            ReferenceDataObject newObjectData, int parentObjectId, ImportContext importContext)
        {
            AllowedObjectInfo credentialAllowedObjectInfo = null;

            bool compareAddCommand = importContext != null
                                     || !newObjectData.State.HasFlag(ReferenceDataObject.States.ToBeMoved);

            // Both branches of the condition give ObjectCreateChildren, so the command checked
            // does not depend on hierarchy type or parent id.
            AccessCommandId operationStatus = referenceGateway.Group.HierarchyType ==
                                              ParameterGroupHierarchyType.Simple && parentObjectId > 0
                ? AccessCommandId.ObjectCreateChildren
                : AccessCommandId.ObjectCreateChildren;

            bool result = compareAddCommand
                          && referenceGateway.AccessGateway.IsCommandAllowed(operationStatus, referenceGateway.Group,
                              parentObjectId,
                              out credentialAllowedObjectInfo);

            // Truth table: a skipped check gives true, and a performed check gives the rights
            // result. For example, ToBeMoved with no import context yields (true, null).
            return (!compareAddCommand || result, credentialAllowedObjectInfo);
        }

        /// <summary>
        /// Logs a create-denied record and throws, so it never returns normally; callers rely on
        /// that to stop processing.
        /// </summary>
        private static void CreateReferenceObjectDeniedError(ReferenceGateway referenceGateway)
        {
            ParameterGroup group = referenceGateway.Group;

            LogCreateReferenceObjectDenied(referenceGateway.Session.UserId, referenceGateway.Session.HostId,
                group.Key.Guid);

            string message = String.Format(ServerResources.Strings.Texts.NoRightsToCreateObject,
                group.Caption);

            throw Fault.Build(FaultType.CreateReferenceObjectDeniedError, message, message, null, false);
        }

        /// <summary>
        /// Проверка прав на редактирование объекта в который или из которого переносим.
        /// </summary>
        public static void ValidateDesignContextAccess(ReferenceGateway gateway, int referenceObjectId, int designContextId = 0)
        {
            // Для администратора запускаем проверку только в случае выставленного ограничения AccessRightsChecksAdmins
            if (gateway.Session.Access.IsAdministrator
                && !AccessGateway.AccessRightsChecksAdmins)
            {
                // Administrators are exempt unless the global AccessRightsChecksAdmins flag is
                // set.
                return;
            }

            // Для иерархии родителя контекстов нет
            if (gateway.Group.HierarchyType == ParameterGroupHierarchyType.Simple
                || !gateway.Group.SupportsDesignContexts)
            {
                // Simple hierarchies and groups without design-context support need no context
                // check.
                return;
            }

            if (designContextId == 0)
            {
                // A caller-supplied id of 0 is resolved from the object through
                // DesignContextsGateway. If it is still 0 the check ends without error.
                designContextId = DesignContextsGateway.GetContextId(gateway, referenceObjectId);
            }

            if (designContextId == 0)
            {
                // Контекст не определен
                // проверка прав не требуется
                return;
            }

            // далее проверяем права на справочник

            ParameterGroup designContextsGroup =
                ParameterGroupCache.Get(SystemParameterGroups.DesignContexts);

            // The right checked is edit on the context object in the DesignContexts group, not on
            // the reference object. A denial is logged as a change with the context id.
            if (!gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit,
                    designContextsGroup.Key.Id, designContextId,
                    out _))
            {
                LogReferenceObjectException(FaultType.ChangeReferenceObjectDeniedError,
                    gateway.Session.UserId,
                    gateway.Session.HostId, designContextsGroup.Key.Guid, designContextId);

                string message = String.Format(ServerResources.Strings.Texts.NoRightsToEditObject,
                    designContextId, designContextsGroup.Caption);

                throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message, null, false);
            }
        }

        /// <summary>
        /// Проверяет право на изменения Главного сервера.
        /// </summary>
        public static void ValidateChangeMasterServer(ReferenceGateway gateway, Func<ReferenceDataObject> getDataObject)
        {
            // The right tested here does not depend on a group or object. The data object factory
            // runs only on denial, just to supply the id for the log and message.
            if (gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectChangeMasterServer))
            {
                return;
            }

            ReferenceDataObject dataObject = getDataObject();

            LogReferenceObjectException(FaultType.ChangeReferenceObjectDeniedError, gateway.Session.UserId,
                gateway.Session.HostId, gateway.Group.Key.Guid, dataObject.Key.Id);

            string message = String.Format(ServerResources.Strings.Texts.NoRightsToEditObject,
                dataObject.Key.Id, gateway.Group.Caption);

            throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message, null, false);
        }

        /// <summary>
        /// Routes a fault type to its log writer. Fault types other than create-denied and
        /// change-denied write nothing.
        /// </summary>
        private static void LogReferenceObjectException(FaultType fault, int userId, int hostId,
            Guid groupId, int objectId = 0)
        {
            switch (fault)
            {
                case FaultType.CreateReferenceObjectDeniedError:
                    LogCreateReferenceObjectDenied(userId, hostId, groupId);
                    break;
                // для объекта создается новая версия - значит это изменение объекта
                case FaultType.ChangeReferenceObjectDeniedError:
                    LogChangeReferenceObjectDenied(userId, hostId, groupId, objectId);
                    break;
            }
        }

        /// <summary>
        /// Create-denied records always carry object id 0, since the object does not exist yet.
        /// </summary>
        private static void LogCreateReferenceObjectDenied(int userId, int hostId, Guid groupId)
        {
            WriteToLog(new AccessesLogRecord(Data.Logging.AccessesLog.AccessesLogEventType.CreateReferenceObjectDenied,
                userId, hostId, groupId, 0));
        }

        private static void LogChangeReferenceObjectDenied(int userId, int hostId, Guid groupId, int objectId)
        {
            WriteToLog(
                new AccessesLogRecord(Data.Logging.AccessesLog.AccessesLogEventType.ChangeReferenceObjectDenied,
                    userId, hostId, groupId, objectId));
        }

        private static void WriteToLog(AccessesLogRecord logRecord)
        {
            // A new writer is created for every record written.
            WriterAccessesLogRecord writer = new WriterAccessesLogRecord();
            writer.WriteLogRecord(logRecord);
        }
    }
}
