/*
 * Saves one parameter group definition to the database within a single database session. First it
 * reconciles the incoming group with its stored version: hierarchy type, ordering, instance-table
 * support and structure types. It then fills in generated table, caption and log-table names. Next
 * it collects into one batch either an insert of the group row or an update with owner-rights
 * rewrite, table rename and index renames. The batch must run before anything that needs the saved
 * Id: catalog placement, signature types, default accesses, class creation, cache eviction,
 * hierarchy-table sync, instance data and unique index rebuilds. Last comes the structure log
 * event, which compares against the version and tree read before the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.GlobalParameters;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.DatabaseObjects.Queries;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    partial class ParameterGroupsGateway
    {
        /// <summary>
        /// The ref flag is an input and an output: on the existing-group path it is recomputed from
        /// the stored Id, so a caller that passed false may get true back when no stored row
        /// matches the Guid.
        /// </summary>
        private void SaveParameterGroupToDB(
            ParameterGroup group, GuidKey classGuidKey, int? catalogFolderId, ImportContext importContext, bool renameTableIfExists, ref bool isSavingNewGroup)
        {
            // Both stay null on the new-group path; on the existing path they hold the pre-save
            // state that the flags below and the final structure log compare against.
            ParameterGroup oldVersionGroup = null;
            ParameterGroupCollection relatedTreeGroups = null;
            ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

            // The session wraps every read, the batch and the follow-up updates, so all of them
            // run through the same session.
            using (new DatabaseSession(Database))
            {
                // These flags record decisions made while comparing old and new versions; they are
                // acted on only after the batch runs, because index rebuilds, removal of context
                // changes and instance data need the saved row.
                bool treeReloadingNeeded = false;
                bool uniqueIndexesMustBeUpdated = false;
                bool uniqueContextsIndexesMustBeUpdated = false;
                bool designContextsChangesMustBeRemoved = false;
                bool addTablesInstanceSupport = false;
                bool removeTablesInstanceSupport = false;

                if (isSavingNewGroup)
                {
                    if (group.Key.IsEmpty)
                    {
                        // A new group with an empty key gets a fresh Guid so the insert has a Guid
                        // to write and import registration can use it later.
                        group.Key.Guid = Guid.NewGuid();
                    }

                    // For a new group, instance support is added whenever requested; there is no
                    // previous state to compare with.
                    addTablesInstanceSupport = group.SupportsObjectsInstances;
                }
                else
                {
                    // Looked up by Guid; it may be null when nothing is stored under that Guid,
                    // which the null-conditional checks below tolerate.
                    oldVersionGroup = GetParameterGroup(group.Key.Guid);

                    //Если у существующего справочника изменился HierarchyType - генерируем ошибку
                    if (oldVersionGroup?.CanChangeHierarchyType(group.HierarchyType) == false)
                    {
                        // Outside import a disallowed hierarchy-type change aborts before anything
                        // is written; during import the stored type silently wins.
                        if (importContext == null)
                        {
                            throw new NotSupportedException(SelroLia.DOCs.Resources.Strings.Messages.CannotChangeHierarchyType);
                        }
                        // при импорте просто игнорируем попытку изменить HierarchyType 
                        group.HierarchyType = oldVersionGroup.HierarchyType;
                    }

                    // Нельзя создавать иерархические справочники с поддержкой упорядочивания объектов
                    if (group.HierarchyType == ParameterGroupHierarchyType.Simple && group.SupportsOrder)
                        group.SupportsOrder = false;

                    // Read before the save so the structure log at the end can compare the old
                    // tree with the new one.
                    relatedTreeGroups = GetParameterGroupTree(group.Key, LoadChildParameterGroupsMode.All, true);
                    // The stored Id overrides any Id the caller set; with no stored version it
                    // becomes 0.
                    group.Key.Id = oldVersionGroup?.Key.Id ?? 0;

                    // Example: the caller passes false, but the Guid has no stored row, so Id is
                    // 0, the flag becomes true and the insert branch runs instead of the update.
                    isSavingNewGroup = group.Key.Id < 1;

                    // Only with the structure log enabled, a reference group and an existing old
                    // version; otherwise all three flags stay false and no unique indexes are
                    // rebuilt.
                    if (StructureLogContext.EnableStructureLog && group.GroupType == ParameterGroupType.Reference && oldVersionGroup != null)
                    {
                        // Any change of revision support, either direction, triggers
                        // UpdateRevisionsUniqueIndexes after the save.
                        uniqueIndexesMustBeUpdated = oldVersionGroup.SupportsRevisions != group.SupportsRevisions;
                        // Context indexes matter only for non-Simple hierarchies; example: a tree
                        // reference switching design contexts on sets this flag.
                        uniqueContextsIndexesMustBeUpdated = group.HierarchyType != ParameterGroupHierarchyType.Simple && oldVersionGroup.SupportsDesignContexts != group.SupportsDesignContexts;
                        // Context changes are removed only when support is being switched off,
                        // that is the indexes change and the new value is false.
                        designContextsChangesMustBeRemoved = !group.SupportsDesignContexts & uniqueContextsIndexesMustBeUpdated;
                    }

                    var supportTablesInstance = group.SupportsObjectsInstances;
                    // Comparing with true turns a missing old version into false.
                    var oldVersionGroupSupportTablesInstance = oldVersionGroup?.SupportsObjectsInstances == true;

                    // импорт может только включать поддержку. Отключить поддержку может только дизайнер
                    if (importContext == null)
                    {
                        // Without an import context both transitions are computed; at most one of
                        // add and remove can be true.
                        addTablesInstanceSupport = supportTablesInstance && !oldVersionGroupSupportTablesInstance;

                        removeTablesInstanceSupport = !supportTablesInstance && oldVersionGroupSupportTablesInstance;
                        if (removeTablesInstanceSupport)
                        {
                            var globalParametersGateway = new GlobalParametersGateway(this);
                            // Disabling requires the global boolean AllowDisableInstanceSupport to
                            // be exactly true; false or no value throws.
                            if (globalParametersGateway.GetBooleanParameterValue(@"AllowDisableInstanceSupport") != true)
                            {
                                throw Fault.Build(FaultType.CannotDisableInstancesSupportError);
                            }

                            ArgumentsValidator.ThrowIfParameterGroupIsNull(oldVersionGroup);
                            // The instances data is loaded onto the old version so the reference
                            // group holding the instances can be deleted.
                            LoadObjectsInstancesData(oldVersionGroup);
                            if (oldVersionGroup.ObjectsInstancesData != null)
                            {
                                DeleteParameterGroup(oldVersionGroup.ObjectsInstancesData.InstancesReferenceID, false);
                            }
                        }
                        else if (supportTablesInstance && !addTablesInstanceSupport)
                        {
                            // поддержка классификаторов может менять только администратор базы данных. Синхронизируем поддержку с таблицей хранения экземпляров
                            var supportStructures = group.SupportsStructureTypes;
                            var oldSupportStructure = oldVersionGroup?.SupportsStructureTypes;
                            // Reached only when support stays on and was already on;
                            // structure-type support is compared as nullable values.
                            if (supportStructures != oldSupportStructure)
                            {
                                LoadObjectsInstancesData(oldVersionGroup);
                                if (group.ObjectsInstancesData != null)
                                {
                                    var instancesGroup = GetParameterGroup(group.ObjectsInstancesData.InstancesReferenceID);
                                    // Switching structure types on creates the mapping link for
                                    // the instances group, switching off removes it; with a null
                                    // old version neither comparison holds, so nothing changes.
                                    if (group.SupportsStructureTypes == true && oldVersionGroup?.SupportsStructureTypes == false)
                                    {
                                        InstancesGateway.CreateInstancesMappingLinkData(this, instancesGroup, null);
                                    }
                                    else if (group.SupportsStructureTypes == false && oldVersionGroup?.SupportsStructureTypes == true)
                                    {
                                        InstancesGateway.RemoveInstancesMappingLink(this, instancesGroup);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //Если при импорте отключили, добавили и снова отключили - то нужно учесть, что оно было включено
                        if (oldVersionGroupSupportTablesInstance && !supportTablesInstance)
                        {
                            // Import may only add support, so an import that arrives with support
                            // off while the stored group has it on restores it to true.
                            group.SupportsObjectsInstances = true;
                        }
                    }
                }

                // The table name is generated only when empty, and TableNameGenerated records that
                // it was.
                if (string.IsNullOrEmpty(group.TableName))
                {
                    group.TableName = ObjectNameGenerator.GetParameterGroupTableName(group, Database);
                    group.TableNameGenerated = true;
                }

                if (string.IsNullOrEmpty(group.Caption))
                {
                    // The caption falls back to the table name, so an empty caption is never
                    // written.
                    group.Caption = group.TableName;
                }

                // Runs after name generation so a generated name goes through the same check, with
                // renameTableIfExists deciding the outcome on a clash.
                CheckupTableName(group, renameTableIfExists, isSavingNewGroup);

                if (group.IsObjectsInstancesImpl)
                {
                    // Groups that implement object instances have their non-editable properties
                    // reset before the values are written.
                    InstancesGateway.ResetInstancesGroupNotEditableProperties(this, group, importContext);
                }

                if (group.MasterGroupId == 0 && string.IsNullOrEmpty(group.LogDataTableName))
                {
                    // Assigned only for groups with MasterGroupId 0 that have no log table name
                    // yet; for a new group this runs before the insert, so Key.Id is whatever it
                    // held beforehand.
                    group.LogDataTableName = TableNameGenerator.GetAvaliableTableName(LogEventSource.Meta, group.Key.Id, group.TableName, Database);
                }

                // The batch collects queries run together at Execute. The access-rights insert is
                // built here because both branches use it: the update branch fills and batches it,
                // while the new branch fills and runs it only after the batch, once the Id exists.
                var batch = new Batch(Database);
                var insertAccessRightsQuery = InsertQueryBuilder.Create(SystemTables.xAccessRights, Database)
                    .SetQueryName("B0DE7A49-1B6C-43CA-B19B-F57E02E67EB9");

                if (isSavingNewGroup)
                {
                    if (group.GroupType != ParameterGroupType.Reference)
                    {
                        // Non-reference groups hang under a master group; creating one under a
                        // master with AccessDenied status is refused.
                        var masterGroup = GetMasterGroup(group, importContext);

                        if (masterGroup?.ActivityStatus == GroupActivityStatus.AccessDenied)
                        {
                            throw Fault.Build(FaultType.CanNotCreateChildObjectForReadOnlyMasterGroup);
                        }

                        if (group.GroupType == ParameterGroupType.HierarchyTable)
                        {
                            // Hierarchy tables take their options from the master group.
                            FillHierarchyGroupOptions(group, masterGroup);
                        }
                    }

                    CheckSaveParameterGroupAccess(group, AccessCommandId.SystemCreateReference);
                    var q = InsertQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                        .SetQueryName("9D5998D4-AE3A-414C-A91E-E33D80816584");

                    // When the database can generate a sequenced key, the Id is assigned before
                    // the insert; otherwise ReturnIdentity is relied on to obtain it on execution.
                    if (PrimaryKeysGenerator.CanGenerateSequencedPrimaryKey(Database, SystemTables.ParameterGroups))
                    {
                        group.Key.Id = q.CreatePrimaryKeyValue<SystemTables, Fields.ParameterGroups>(SystemTables.ParameterGroups, Fields.ParameterGroups.PK);
                    }

                    q.ReturnIdentity = true;
                    // A missing extended parameters storage falls back to the Id of
                    // ExtendedParametersStorage.DefaultValuesStorage.
                    q.SetFieldValue(Fields.ParameterGroups.Guid, q.Escape(group.Key.Guid))
                        .SetFieldValue(Fields.ParameterGroups.SupportsClasses, group.SupportsClasses ? 1 : 0)
                        .SetFieldValue(Fields.ParameterGroups.TableName, q.Escape(group.TableName, 255))
                        .SetFieldValue(Fields.ParameterGroups.ExtendedParametersStorage, q.Escape(group.ExtendedParametersStorage?.Key?.Id ?? ExtendedParametersStorage.DefaultValuesStorage.Key.Id));
                    SetQueryValues(group, q);
                    // The insert is registered with group.Key as its key; if the Id is still 0
                    // after the batch, the check after Execute throws.
                    batch.AddQuery(q).Key = group.Key;
                }
                else
                {
                    // The update branch is reached only when a stored version with a positive Id
                    // was found, so the old version is present here.
                    ArgumentsValidator.ThrowIfParameterGroupIsNull(oldVersionGroup);
                    // Stored table groups other than references with AccessDenied status are
                    // read-only and cannot be modified.
                    if (oldVersionGroup.IsTable && oldVersionGroup.GroupType != ParameterGroupType.Reference
                        && oldVersionGroup.ActivityStatus == GroupActivityStatus.AccessDenied)
                    {
                        throw Fault.Build(FaultType.CanNotModifyReadOnlyGroup);
                    }

                    if (group.IsLink)
                    {
                        // In setup-mode import the incoming link visibility is recalculated
                        // against the stored one instead of replacing it.
                        if (importContext?.IsSetupMode == true)
                        {
                            group.LinkVisibility = LinkVisibilityCalculator.RecalcLinkVisibility(group.LinkVisibility, oldVersionGroup.LinkVisibility);
                        }
                    }

                    // Switching desktop support off on a reference is either cancelled silently
                    // when SkipDesktopDisable is set, or refused when the group's objects are in
                    // use.
                    if (group.SupportsDesktop == false 
                        && oldVersionGroup.SupportsDesktop == true 
                        && group.GroupType == ParameterGroupType.Reference)
                    {
                        if (SkipDesktopDisable)
                        {
                            group.SupportsDesktop = true;
                        }
                        else if (IsGroupObjectsInUse(oldVersionGroup.Key.Id))
                        {
                            // When importing external data the message also names the import file.
                            string message = importContext != null && importContext.ExternalData != null ?
                                String.Format(SelroLia.DOCs.ServerResources.Strings.Texts.ImportedRegerenceHaveLockedObjects, oldVersionGroup.Caption, importContext.ExternalData.ImportFileName) :
                                String.Format(SelroLia.DOCs.ServerResources.Strings.Texts.ReferenceHaveLockedObjects, oldVersionGroup.Caption);

                            throw Fault.Build(FaultType.ReferenceContainsLockedObjects, message);
                        }
                    }

                    CheckSaveParameterGroupAccess(group, AccessCommandId.ReferenceChangeStructure);

                    var updateQuery = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                        .SetQueryName("86250484-0E73-4010-B2DB-224FF9AE189F")
                        .WithTerm(Fields.ParameterGroups.PK, OperationType.Equal, group.Key.Id);

                    // Deletes the group's owner rows except those of the author's access group;
                    // the insert added after it in the batch then writes the rights that
                    // SetQueryValues puts into it.
                    var deleteAclQuery = DeleteQueryBuilder.Create(SystemTables.xAccessRights, Database)
                        .SetQueryName("87B08538-C303-49E8-825B-EF157DBE28C3")
                        .DeleteWithRowLock()
                        .WithTerm(Fields.xAccessRights.AccessTypeID, OperationType.Equal, (int)AccessTypeID.Owner)
                        .WithTerm(Fields.xAccessRights.ReferenceID, OperationType.Equal, group.Key.Id)
                        .WithTerm(Fields.xAccessRights.AccessGroupID, OperationType.NotEqual, group.AuthorAccessGroupId);

                    // One call fills both the group update and the access-rights insert from the
                    // group.
                    SetQueryValues(group, updateQuery, insertAccessRightsQuery);

                    batch.AddQuery(updateQuery);
                    batch.AddQuery(deleteAclQuery);
                    batch.AddQuery(insertAccessRightsQuery);

                    var newName = group.TableName;
                    var oldName = oldVersionGroup.TableName;

                    // A DateTime link always goes through the rename query; otherwise the names
                    // are compared ignoring case, so Parts to PARTS renames nothing while Parts to
                    // Items does.
                    if (group.LinkType == LinkType.DateTime || (!string.IsNullOrEmpty(newName) && !string.Equals(newName, oldName, StringComparison.OrdinalIgnoreCase)))
                    {
                        var renameQuery = new RenameParameterGroupTableQuery(group, oldName, this)
                            .SetQueryName("695E3982-2E0C-4D21-8754-A5E7A53804BC");
                        batch.AddQuery(renameQuery);

                        // SQLite не поддерживает ренейм индекса, поэтому перед ренеймом создаем новый.
                        // Уже созданный по умолчанию в методе RenameParameterGroupTableQuery.UpdateColumnNamesData
                        if (DatabaseServer != DatabaseServerType.Sqlite)
                        {
                            // SQLite хранит в базе SQL-запрос создания таблицы. В нем имя индекса уже заменено. 
                            // Переименование приводит к ошибке, т.к. SQLite проверяет, что новое имя не существует в базе данных.
                            // По этой причине пришлось вставлять переименование только для индексов за исключением ненужного дефолтного.
                            var indexes = IndexesInfoQueryBuilder.Create(oldName, true, Database)
                                .SetQueryName("D134EA71-8248-4B6C-BB45-9114BB5B33BE")
                                .Get<List<string>>(true);
                            // Only indexes whose names contain the old table name are renamed;
                            // example: IX_Parts_Name on table Parts renamed to Items becomes
                            // IX_Items_Name, while an index without Parts in its name is skipped.
                            foreach (var indexName in indexes)
                            {
                                var newIndexName = indexName;
                                if (!StringsHelper.TryReplace(ref newIndexName, oldName, newName))
                                {
                                    continue;
                                }

                                var renameIndexQuery = RenameIndexQueryBuilder.Create(newName, indexName, newIndexName, Database)
                                    .SetQueryName("30630EDE-01EA-4467-A56C-F901853DA872");

                                // Wrapped in an ActionQuery so each index rename runs in batch
                                // order, after the table rename added above, through
                                // TryExecuteNonQuery.
                                batch.AddQuery(new ActionQuery(Database, () => renameIndexQuery.TryExecuteNonQuery(false)));
                            }
                        }
                    }

                    // Turning stage support off on a reference resets the scheme and default stage
                    // of all its classes to 0 in the same batch.
                    if (group.GroupType == ParameterGroupType.Reference && !group.SupportsStages && oldVersionGroup.SupportsStages)
                    {
                        var updateClassesQuery = UpdateQueryBuilder.Create(SystemTables.Classes, Database)
                            .SetFieldValue(Fields.Classes.SchemeID, 0)
                            .SetFieldValue(Fields.Classes.DefaultStageID, 0)
                            .WithTerm(Fields.Classes.GroupID, OperationType.Equal, group.Key.Id);
                        batch.AddQuery(updateClassesQuery);
                    }
                }

                if (designContextsChangesMustBeRemoved)
                {
                    // The removal queries join the same batch, so they run together with the group
                    // update.
                    RemoveDesignContextsChanges(group, batch);
                }

                batch.Execute("SaveParameterGroup");
                // An Id still 0 after execution means the group row was not saved, and the rest of
                // the steps are not run.
                if (group.Key.Id == 0)
                {
                    throw Fault.Build(FaultType.ParameterGroupNotSaved);
                }

                PlaceNewParameterGroupIntoCatalog(group, isSavingNewGroup, catalogFolderId, ref treeReloadingNeeded);

                SignatureTypeGateway signaturetypeGateway = new SignatureTypeGateway(this);
                // Signature types are saved after the batch because they refer to the saved group.
                signaturetypeGateway.SetParameterGroupSignatureTypes(group);

                // Since && binds tighter than ||: references other than the Users system group, or
                // links with access enabled, get default accesses.
                if (group.GroupType == ParameterGroupType.Reference && group.Key.Guid != SystemParameterGroups.Users
                    || group.IsLink && group.IsAccessEnabled())
                {
                    SaveDefaultAccesses(importContext, group);
                }

                if (isSavingNewGroup)
                {
                    // For a new group the access-rights insert is filled only now, when the Id
                    // exists, and is executed directly rather than through the batch.
                    SetQueryValues(group, null, insertAccessRightsQuery);
                    insertAccessRightsQuery.ExecuteNonQuery(false);

                    if (importContext == null)
                    {
                        var classesGateway = new ClassesGateway(this);

                        bool isHierarchyGroup = group.GroupType == ParameterGroupType.HierarchyTable;
                        // A class key counts as given only when it is non-null with a positive Id.
                        bool classGuidKeyIsNotEmpty = classGuidKey != null && classGuidKey.Id > 0;

                        if (group.GroupType == ParameterGroupType.Reference || isHierarchyGroup)
                        {
                            // Reference and hierarchy-table groups get a class of their own, named
                            // after the group caption and allowed in the root.
                            var classObject = new ClassObject
                            {
                                GroupId = group.Key.Id,
                                Name = group.Caption,
                                CanCreateInRoot = true
                            };

                            var classObjectChanges = new ClassObjectChanges();

                            bool classGuidKeyIsNotNull = false;
                            // For references with a non-empty class key the new class takes that
                            // Guid, and the flag passed to SaveClassObject records it.
                            if (group.GroupType == ParameterGroupType.Reference && !classGuidKey.IsEmpty())
                            {
                                classObject.Key = new GuidKey(classGuidKey.Guid);
                                classGuidKeyIsNotNull = true;
                            }

                            // For a hierarchy table with a class key, the class does not inherit
                            // master object classes; instead the class tree of that key within the
                            // master group is added to it explicitly as master object classes.
                            if (isHierarchyGroup && classGuidKeyIsNotEmpty)
                            {
                                classObject.InheritMasterObjectClasses = false;

                                var parentClassKey = classesGateway.GetClassesKeys(new List<int>() { classGuidKey.Id }).FirstOrDefault();
                                if (parentClassKey != null && !parentClassKey.IsEmpty)
                                {
                                    var parentClassIds = classesGateway.GetClassTree(parentClassKey, group.MasterGroupId);
                                    var parentClassKeys = classesGateway.GetClassesKeys(parentClassIds);

                                    classObjectChanges.AddedMasterObjectClasses.AddRange(parentClassKeys.Select(x => x.Guid));
                                }
                            }

                            classesGateway.SaveClassObject(classObject, classObjectChanges, classGuidKeyIsNotNull, null, false);
                        }

                        // For all other group types a given class key means the new group is added
                        // to that existing class.
                        if (classGuidKeyIsNotEmpty)
                        {
                            switch (group.GroupType)
                            {
                                case ParameterGroupType.Reference:
                                case ParameterGroupType.HierarchyTable:
                                    break;
                                default:
                                    var changes = new ClassObjectChanges();
                                    changes.AddedParameterGroups.Add(group.Key.Guid);
                                    classesGateway.SaveClassObjectChanges(new ClassObject { Key = classGuidKey }, changes);
                                    break;
                            }
                        }
                    }

                    if (group.MasterGroupId != 0)
                    {
                        // A new child group evicts its master from the cache; an existing group
                        // evicts its own entry.
                        ParameterGroupCache.Remove(group.MasterGroupId);
                    }
                }
                else
                {
                    ParameterGroupCache.Remove(group.Key.Id);
                }

                if (importContext != null && group.Key.Id != 0)
                {
                    // Imported groups are registered with both Id and Guid.
                    var groupKey = new GuidKey(group.Key.Id, group.Key.Guid);
                    importContext.RegisterNewImportedObject(groupKey, ImportedObjectType.ParameterGroup);
                }

                if (importContext == null && group.IsTable && group.HierarchyType == ParameterGroupHierarchyType.Simple)
                {
                    // For simple table groups outside import, the hierarchy-table group whose
                    // master is this group is looked up by master Id and type.
                    int groupId = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                        .AddField(Fields.ParameterGroups.PK)
                        .WithTerm(Fields.ParameterGroups.MasterGroupID, OperationType.Equal, group.Key.Id)
                        .WithTerm(Fields.ParameterGroups.Type, OperationType.Equal, (int)ParameterGroupType.HierarchyTable)
                        .ExecuteInt(false);

                    // When such a group is found, its flags are synced with this group; otherwise
                    // a hierarchy table is created.
                    if (groupId > 1)
                    {
                        ParameterGroupCache.Remove(groupId);
                        var updateQuery = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database);

                        // Each column is written only if it exists in the ParameterGroups table,
                        // so schemas lacking a column skip it.
                        if (_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroups, Fields.ParameterGroups.DoubleDirectionLink))
                        {
                            updateQuery.SetFieldValue(Fields.ParameterGroups.DoubleDirectionLink, group.DoubleDirectionLink ? 1 : 0);
                        }

                        if (_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroups, Fields.ParameterGroups.SupportsRevisions))
                        {
                            updateQuery.SetFieldValue(Fields.ParameterGroups.SupportsRevisions, group.SupportsRevisions ? 1 : 0);
                        }

                        if (_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroups, Fields.ParameterGroups.SupportsConfigurationSettings))
                        {
                            updateQuery.SetFieldValue(Fields.ParameterGroups.SupportsConfigurationSettings, group.SupportsConfigurationSettings ? 1 : 0);
                        }

                        if (_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroups, Fields.ParameterGroups.SupportsDesignContexts))
                        {
                            updateQuery.SetFieldValue(Fields.ParameterGroups.SupportsDesignContexts, group.SupportsDesignContexts ? 1 : 0);
                        }

                        if (_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroups, Fields.ParameterGroups.SupportsActivityDates))
                        {
                            updateQuery.SetFieldValue(Fields.ParameterGroups.SupportsActivityDates, group.SupportsActivityDates ? 1 : 0);
                        }

                        if (_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroups, Fields.ParameterGroups.SupportsApplicability))
                        {
                            updateQuery.SetFieldValue(Fields.ParameterGroups.SupportsApplicability, group.SupportsApplicability ? 1 : 0);
                        }

                        if (_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroups, Fields.ParameterGroups.SupportsStructureTypes))
                        {
                            updateQuery.SetFieldValue(Fields.ParameterGroups.SupportsStructureTypes, group.SupportsStructureTypes ? 1 : 0);
                        }

                        updateQuery.WithTerm(Fields.ParameterGroups.PK, OperationType.Equal, groupId)
                            .ExecuteNonQuery(false);
                    }
                    else
                    {
                        CreateHierarchyGroup(group, importContext);
                    }

                    // When instance support is on and neither added nor removed in this save, its
                    // settings are copied to the instances reference group.
                    if (!removeTablesInstanceSupport && !addTablesInstanceSupport && group.SupportsObjectsInstances)
                    {
                        LoadObjectsInstancesData(oldVersionGroup);
                        if (group.ObjectsInstancesData != null)
                        {
                            var updateInstanceGroup = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database);
                            // A missing instances group throws InvalidOperationException.
                            var instanceGroup = GetParameterGroup(group.ObjectsInstancesData.InstancesReferenceID, true) ?? throw new InvalidOperationException(nameof(GetParameterGroup));
                            if (_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroups, Fields.ParameterGroups.SupportsConfigurationSettings))
                            {
                                updateInstanceGroup.SetFieldValue(Fields.ParameterGroups.SupportsConfigurationSettings, group.SupportsConfigurationSettings ? 1 : 0);
                                instanceGroup.SupportsConfigurationSettings = group.SupportsConfigurationSettings;
                            }

                            if (_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroups, Fields.ParameterGroups.ConfiguratorGuid))
                            {
                                updateInstanceGroup.SetFieldValue(Fields.ParameterGroups.ConfiguratorGuid, updateInstanceGroup.Escape(group.ConfiguratorGuid));
                                instanceGroup.ConfiguratorGuid = group.ConfiguratorGuid;
                            }

                            if (_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroups, Fields.ParameterGroups.SupportsStructureTypes))
                            {
                                updateInstanceGroup.SetFieldValue(Fields.ParameterGroups.SupportsStructureTypes, group.SupportsStructureTypes ? 1 : 0);
                                instanceGroup.SupportsStructureTypes = group.SupportsStructureTypes;
                            }

                            updateInstanceGroup.WithTerm(Fields.ParameterGroups.PK, OperationType.Equal, group.ObjectsInstancesData.InstancesReferenceID)
                                .ExecuteNonQuery(false);

                            // The cache receives the instances group object with the copied values
                            // applied in memory.
                            ParameterGroupCache.Add(instanceGroup);
                        }
                    }

                    if (addTablesInstanceSupport)
                    {
                        var instancesGateway = new InstancesGateway(group, this);
                        // Adding instance support needs a catalog folder; a null catalogFolderId
                        // throws.
                        instancesGateway.GenerateObjectsInstancesData(catalogFolderId ?? throw new InvalidOperationException(nameof(catalogFolderId)));
                    }
                }

                if (uniqueIndexesMustBeUpdated)
                {
                    // Run after the save so the rebuilt indexes follow the newly stored settings.
                    UpdateRevisionsUniqueIndexes(group);
                }

                if (uniqueContextsIndexesMustBeUpdated)
                {
                    UpdateContextsUniqueIndexes(group);
                }

                // The group-classes cache is cleared on every save, since classes may have been
                // created or changed above.
                GroupClassesCache.Clear();

                // Receives the pre-save version and tree, and the final new-group flag, to log
                // what changed.
                WriteStructureLogEventSaveReference(group, oldVersionGroup, relatedTreeGroups, isSavingNewGroup);
            }
        }
    }
}
