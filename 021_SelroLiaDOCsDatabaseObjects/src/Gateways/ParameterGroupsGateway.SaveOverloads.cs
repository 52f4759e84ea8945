/*
 * Removes columns from a parameter group's table by queuing queries into a caller-supplied batch,
 * deactivates a reference catalog's table groups, checks whether a group's table still holds live
 * objects, maps group GUIDs to ids, and saves parameter groups. The drop methods update
 * _columnsCache at once and register an after-rollback action that removes the column entry from
 * TableColumnsExistCache. The public SaveParameterGroup overloads without a GuidKey all lead to
 * the private overload with the out isAdded parameter. That overload and the GuidKey overload
 * share one sequence: reject an AccessDenied hierarchy group, call SaveParameterGroupToDB with
 * createNewGroup by ref, then send an Added notice for a newly created hierarchy table.
 */
using System.Collections.Generic;
using System.Data;
using System;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Model.Structure;
using GroupActivityStatus = SelroLia.DOCs.Data.GroupActivityStatus;
using SelroLia.DOCs.RPC;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class ParameterGroupsGateway : Gateway, IParameterGroupsGateway
    {
        /// <summary>
        /// Returns false and leaves the batch untouched when the cache does not record the column
        /// as existing. Otherwise the DropColumnObjects procedure call is queued ahead of the
        /// drop-field query, with the table and column names escaped as its parameters.
        /// </summary>
        public bool AppendDeleteSystemFieldQueriesToBatch(SystemFields field, ParameterGroup group, Batch batch)
        {
            if (!_columnsCache.CheckColumnExists(Database, group.TableName, field))
                return false;

            var storedProcedureBuilder = new StoredProcedureBuilder(StoredProcedures.DropColumnObjects, Database);
            storedProcedureBuilder.SetParameters(storedProcedureBuilder.Escape(group.TableName), storedProcedureBuilder.Escape(field.ToString()));

            // On PostgreSql only the drop-field query goes into the batch.
            if (DatabaseServer != DatabaseServerType.PostgreSql)
                batch.AddQuery(storedProcedureBuilder);

            batch.AddQuery(new DropFieldQueryBuilder(Table(group), Field(field), Database));

            // The cache is marked before the batch runs. If the transaction rolls back, the
            // registered action removes the column entry from the shared TableColumnsExistCache
            // instance, so the stale "missing" flag is not kept.
            _columnsCache.SetColumnExists(Database, group.TableName, field.EnumToString(), false);
            Database.AddAfterRollbackAction(() => TableColumnsExistCache.Instance.RemoveColumn(Database, group.TableName, field.EnumToString()));

            return true;
        }

        /// <summary>
        /// Same steps as the SystemFields overload, but the column is given by its name and that
        /// string is used as is for the escape, the drop and both cache calls.
        /// </summary>
        public bool AppendDeleteSystemFieldQueriesToBatch(string fieldName, ParameterGroup group, Batch batch)
        {
            if (!_columnsCache.CheckColumnExists(Database, group.TableName, fieldName))
                return false;

            var storedProcedureBuilder = new StoredProcedureBuilder(StoredProcedures.DropColumnObjects, Database);
            storedProcedureBuilder.SetParameters(storedProcedureBuilder.Escape(group.TableName), storedProcedureBuilder.Escape(fieldName));

            if (DatabaseServer != DatabaseServerType.PostgreSql)
                batch.AddQuery(storedProcedureBuilder);

            batch.AddQuery(new DropFieldQueryBuilder(Table(group), Field(fieldName), Database));

            _columnsCache.SetColumnExists(Database, group.TableName, fieldName, false);
            Database.AddAfterRollbackAction(() => TableColumnsExistCache.Instance.RemoveColumn(Database, group.TableName, fieldName));

            return true;
        }

        /// <summary>
        /// Loads the group's whole tree with all child groups and collects the ids of table groups
        /// whose status is Normal. It then switches all of them to NeedRegenerate with one update
        /// over the id list and finally sends a Deleted notice for the reference catalog.
        /// </summary>
        private void DeactivateReference(int groupId)
        {
            var tree = GetParameterGroupTree(new GuidKey(groupId), LoadChildParameterGroupsMode.All, true);

            var tableGroupsToDeactivateIds = new List<int>();

            foreach (var group in tree)
            {
                if (group.IsTable && group.ActivityStatus == Data.GroupActivityStatus.Normal)
                    tableGroupsToDeactivateIds.Add(group.Key.Id);

                // Every group in the tree is evicted from ParameterGroupCache, table or not, so
                // later reads pick up the changed status from the database.
                ParameterGroupCache.Remove(group.Key.Id);
            }
            if (tableGroupsToDeactivateIds.Count > 0) // если старое значение - активен, то все скрываем
            {
                var queryUpdate = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database);
                queryUpdate.SetFieldValue(Fields.ParameterGroups.ActivityStatus, (int)GroupActivityStatus.NeedRegenerate);
                queryUpdate.Where.AddOneOfTerm(Fields.ParameterGroups.PK, tableGroupsToDeactivateIds);
                // A zero row count means none of the collected groups could be updated; this is
                // raised as ParameterGroupNotFound instead of silently sending the change notice.
                if (queryUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified) == 0)
                    throw Fault.Build(FaultType.ParameterGroupNotFound, null);
            }
            // Sent even when no table group was collected and no update ran.
            NotificationManager.Notify(NotificationType.ReferenceCatalog, groupId, ChangeType.Deleted, ClientViewId);
        }

        /// <summary>
        /// Returns false when the group is not found or its table does not exist in the tables
        /// cache, so a missing table counts as not in use.
        /// </summary>
        public bool IsGroupObjectsInUse(int groupId)
        {
            var group = GetParameterGroup(groupId, true);

            if (group == null || !_tablesCache.CheckTableExists(Database, group.TableName))
                return false;

            // Reads ActualLastVersion from at most one row whose ActualLastVersion is non-zero and
            // whose State is one of ReferenceDataObject.NormalStates. For example, one such row
            // with ActualLastVersion 5 gives 5, which makes the method return true.
            var anyExistingObjectExist = SelectQueryBuilder.Create(group, Database)
                .SetTop(1)
                .AddField(SystemFields.ActualLastVersion)
                .WithTerm(SystemFields.ActualLastVersion, OperationType.NotEqual, 0)
                .WithOneOfTerm(SystemFields.State, ReferenceDataObject.NormalStates, LogicalOperatorType.And);

            return anyExistingObjectExist.ExecuteInt(true) > 0;
        }

        /// <summary>
        /// Сохраняет группу параметров.
        /// </summary>
        /// <param name="group">Группа параметров.</param>
        /// <param name="classId">ИД типового представителя.</param>
        /// <param name="catalogFolderId">ИД созданного связанного справочника.</param>
        /// <param name="importContext">Контекст импорта.</param>
        public int SaveParameterGroup(ParameterGroup group, int? classId = null, int? catalogFolderId = null, ImportContext importContext = null)
        {
            // renameTableIfExists follows whether an import context is given: an import renames a
            // clashing table, and an ordinary save passes false.
            return SaveParameterGroup(group, classId, catalogFolderId, importContext, importContext != null);
        }

        /// <summary>
        /// Сохраняет группу параметров.
        /// </summary>
        /// <param name="group">Группа параметров.</param>
        /// <param name="classId">ИД типового представителя.</param>
        /// <param name="catalogFolderId">ИД созданного связанного справочника.</param>
        /// <param name="importContext">Контекст импорта.</param>
        /// <param name="isAdded">True, если группа была создана.</param>
        public int SaveParameterGroup(ParameterGroup group, int? classId, int? catalogFolderId, ImportContext importContext, out bool isAdded)
        {
            return SaveParameterGroup(group, classId, catalogFolderId, importContext, importContext != null, out isAdded);
        }

        /// <summary>
        /// Column 0 of the result is Guid and column 1 is PK, in the AddFields order. GUIDs with no
        /// matching group are simply absent from the dictionary.
        /// </summary>
        public Dictionary<Guid, int> GetParameterGroupsIds(IEnumerable<Guid> guids)
        {
            return SelectQueryBuilder
                .Create(SystemTables.ParameterGroups, Database)
                .AddFields(Fields.ParameterGroups.Guid, Fields.ParameterGroups.PK)
                .WithOneOfTerm(Fields.ParameterGroups.Guid, guids)
                .ExecuteDictionary<Guid, int>(0, 1, true);
        }

        public int SaveParameterGroup(ParameterGroup group, int? classId, int? catalogFolderId, ImportContext importContext, bool renameTableIfExists)
        {
            bool createNewGroup;
            // Whether the group was created is computed but dropped; callers who need it use the
            // overload with out isAdded.
            return SaveParameterGroup(group, classId, catalogFolderId, importContext, renameTableIfExists, out createNewGroup);
        }

        /// <summary>
        /// createNewGroup starts as true only for an empty key. SaveParameterGroupToDB gets it by
        /// ref and may change it, and isAdded reports the value after the save. A missing classId
        /// becomes a null GuidKey.
        /// </summary>
        private int SaveParameterGroup(ParameterGroup group, int? classId, int? catalogFolderId, ImportContext importContext, bool renameTableIfExists,
            out bool isAdded)
        {
            // The rejection happens before any database work, so nothing is written for such a
            // group.
            if (group.GroupType == ParameterGroupType.HierarchyTable && group.ActivityStatus == GroupActivityStatus.AccessDenied) // для иерархии - только несуществующая
                throw Fault.Build(FaultType.DataObjectGroupCanNotBeUsed, null);

            bool createNewGroup = group.Key.IsEmpty;
            SaveParameterGroupToDB(group, classId.HasValue ? new GuidKey(classId.Value) : null, catalogFolderId, importContext, renameTableIfExists, ref createNewGroup);

            // The Added notice needs all three conditions: a hierarchy table, a positive id
            // assigned by the save, and creation rather than update.
            if (group.GroupType == ParameterGroupType.HierarchyTable && group.Key.Id > 0 && createNewGroup)
                NotificationManager.Notify(NotificationType.ReferenceCatalog, group.Key.Id, ChangeType.Added, ClientViewId);

            isAdded = createNewGroup;
            return group.Key.Id;
        }

        /// <summary>
        /// Сохраняет группу параметров.
        /// </summary>
        /// <param name="group">Группа параметров.</param>
        /// <param name="classGuidKey">Глобальный ключ типового представителя.</param>
        /// <param name="catalogFolderId">ИД созданного связанного справочника.</param>
        /// <param name="importContext">Контекст импорта.</param>
        /// <param name="renameTableIfExists">True, если при создании таблицы создается уникальное имя таблицы на случай, если имя таблицы уже занято.</param>
        /// <param name="createNewGroup">True, если нужно создать новую группу.</param>
        public int SaveParameterGroup(ParameterGroup group, GuidKey classGuidKey, int? catalogFolderId, ImportContext importContext, bool renameTableIfExists,
            bool createNewGroup)
        {
            // Unlike the other overloads, the caller chooses createNewGroup instead of having it
            // derived from the key. The value left by SaveParameterGroupToDB only gates the notice
            // below and is not returned.
            if (group.GroupType == ParameterGroupType.HierarchyTable && group.ActivityStatus == GroupActivityStatus.AccessDenied) // для иерархии - только несуществующая
                throw Fault.Build(FaultType.DataObjectGroupCanNotBeUsed, null);

            SaveParameterGroupToDB(group, classGuidKey, catalogFolderId, importContext, renameTableIfExists, ref createNewGroup);

            if (group.GroupType == ParameterGroupType.HierarchyTable && group.Key.Id > 0 && createNewGroup)
                NotificationManager.Notify(NotificationType.ReferenceCatalog, group.Key.Id, ChangeType.Added, ClientViewId);

            return group.Key.Id;
        }
    }
}
