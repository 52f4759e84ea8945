/*
 * Reads a group's objects through a separate hierarchy table. It checks that the hierarchy belongs
 * to the main group, and it loads the link fields into a links table next to the objects. When the
 * level-by-level flags allow it and the base type is AllLevelDown or AllLevelUp, the reader
 * reports LevelDown or LevelUp instead, so each query returns a single level. ProcessPage collects
 * the ids each page returns into ObjectIds, and ExecuteNextQuery asks for another query while
 * unseen ids keep coming. AfterReadPage restores the caller's ids afterwards. Initialize must run
 * before reading, and BeforeCreateReader arms the backup that the first processed page takes.
 */
#pragma warning disable RSTN002 // Свойство должно быть закрытым или защищённым
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    public class ComplexHierarchyReader : ReferenceObjectReader
    {
        private Int32 _hierarchyGroupId;
        /// <summary>
        /// Stays 1 until Initialize replaces it.
        /// </summary>
        private Int32 _inheritanceLevel = 1;

        internal HierarchyReadActionGroup HierarchyReadActionGroup { get; private set; }
        #region Level By Level Search

        #region Variables

        private const Int32 _allObjectIdsCapacity = 50000;
        /// <summary>
        /// Every id seen during one level-by-level read. An id already in this set is not queued
        /// again, so a row that appears twice is only followed once.
        /// </summary>
        private HashSet<Int32> _allObjectIds;
        /// <summary>
        /// Set before the first page and cleared by the first ProcessPage, so the caller's ids are
        /// saved exactly once per read.
        /// </summary>
        private Boolean _needBackupObjectIds;
        private IList<Int32> _objectIdsBackup;

        #endregion Variables
        #endregion Level By Level Search

        public ComplexHierarchyReader(Int32 groupId, ObjectLoadSettings settings, SessionContext sessionContext)
            : base(groupId, settings, sessionContext)
        {
        }

        #region Properties

        internal protected sealed override Boolean AllowLevelObjectsQuery => true;
        internal protected override Boolean SupportsRevisionSelection => true;

        /// <summary>
        /// While level-by-level reading replaces ObjectIds with the ids it has found, the parent
        /// still comes from the first id the caller gave.
        /// </summary>
        internal protected override Int32 ComplexHierarchyParentId => (_objectIdsBackup ?? ObjectIds)[0];

        internal protected override Int32 ComplexHierarchyInheritanceLevel => _inheritanceLevel;

        /// <summary>
        /// Turning AllLevelDown into LevelDown (and AllLevelUp into LevelUp) makes the query
        /// builder fetch one level at a time. This reader then repeats queries to cover the deeper
        /// levels.
        /// </summary>
        internal protected sealed override ComplexHierarchyLevelObjectsType ComplexHierarchyLevelObjectsType
        {
            get
            {
                var levelObjectsType = base.ComplexHierarchyLevelObjectsType;

                if (UseLevelByLevelNotRecursionMode.HasFlag(UseLevelByLevelNotRecursionModeType.LevelDownObjects) && levelObjectsType == ComplexHierarchyLevelObjectsType.AllLevelDown)
                    return ComplexHierarchyLevelObjectsType.LevelDown;

                if (UseLevelByLevelNotRecursionMode.HasFlag(UseLevelByLevelNotRecursionModeType.LevelUpObjects) && levelObjectsType == ComplexHierarchyLevelObjectsType.AllLevelUp)
                    return ComplexHierarchyLevelObjectsType.LevelUp;

                return levelObjectsType;
            }
        }

        #endregion  Properties

        #region Methods

        /// <summary>
        /// Throws on a null session or a zero group id, and throws InvalidOperationException when
        /// the group has no hierarchy group. It passes 0 as the only object id and as the
        /// inheritance level.
        /// </summary>
        public static ReferenceObjectReader BuildForRecursiveSearch(Int32 masterGroupId, ObjectLoadSettings settings, SessionContext sessionContext)
        {
            if (sessionContext == null)
                throw new ArgumentNullException(nameof(sessionContext));

            ArgumentsValidator.ThrowIfGroupIdIsZero(masterGroupId, nameof(masterGroupId));

            var gateway = new ParameterGroupsGateway(sessionContext.Database, sessionContext.SessionData);

            var hierarchyGroup = gateway.GetHierarchyGroup(masterGroupId, false) ?? throw new InvalidOperationException("GetHierarchyGroup");

            var reader = new ComplexHierarchyReader(masterGroupId, settings, sessionContext);
            reader.Initialize(hierarchyGroup.Key.Id, new List<Int32> { 0 }, 0);
            return reader;
        }

        /// <summary>
        /// A null or empty list throws ArgumentNullException, because later code reads
        /// ObjectIds[0].
        /// </summary>
        public void Initialize(Int32 hierarchyGroupId, List<Int32> objectIds, Int32 inheritanceLevel)
        {
            if (objectIds.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(objectIds));

            _hierarchyGroupId = hierarchyGroupId;
            _inheritanceLevel = inheritanceLevel;

            ObjectIds = objectIds;
        }

        /// <summary>
        /// The mode check runs after the base setup, so the backup flag reflects the settings in
        /// effect for this read.
        /// </summary>
        protected sealed override void BeforeCreateReader()
        {
            base.BeforeCreateReader();

            if (CanApplyLevelByLevelNotRecursionMode())
                _needBackupObjectIds = true;
        }

        /// <summary>
        /// In level-by-level mode, another query runs when the base asks for one or when the pages
        /// since the backup queued any id. Before the first page, the flag is still set and this
        /// adds nothing.
        /// </summary>
        internal override Boolean ExecuteNextQuery()
        {
            var executeNextQuery = base.ExecuteNextQuery();

            if (CanApplyLevelByLevelNotRecursionMode())
                executeNextQuery |= !_needBackupObjectIds && ObjectIds.Count > 0;

            return executeNextQuery;
        }

        /// <summary>
        /// Only a DynamicDataSet is handled, and only in level-by-level mode; any other collection
        /// passes through untouched.
        /// </summary>
        protected sealed override void ProcessPage<T>(T collection)
        {
            if (CanApplyLevelByLevelNotRecursionMode() == false)
                return;

            if (collection is DynamicDataSet dataSet)
            {
                var dataTableName = MainGroupDataTableName ?? throw new InvalidOperationException("MainGroupDataTableName");
                var mainGroupDataTable = dataSet.Tables.Find(x => String.Equals(x.Name, dataTableName));
                if (mainGroupDataTable != null)
                {
                    // The main table's first column is read as Int32 object ids; a column of
                    // another type makes this cast throw.
                    var firstColumn = (Int32DynamicDataColumn)mainGroupDataTable.Columns[0];
                    var loadedRowCount = firstColumn.GetRowCount();
                    if (_needBackupObjectIds)
                    {
                        if (_objectIdsBackup == null)
                            _objectIdsBackup = ObjectIds;

                        _needBackupObjectIds = false;

                        if (_allObjectIds == null)
                            _allObjectIds = new HashSet<Int32>(_allObjectIdsCapacity);

                        var oldAllObjectIdsCount = _allObjectIds.Count;
                        // For example, with 120 rows loaded and an empty set, the new list gets
                        // room for 120. With 10 rows and 400 ids already seen, it gets room for
                        // 200.
                        var newAllObjectIdsCount = loadedRowCount > oldAllObjectIdsCount ? loadedRowCount : oldAllObjectIdsCount / 2;

                        ObjectIds = new List<Int32>(newAllObjectIdsCount);
                    }

                    // Only ids the set accepts as new are queued, so each id is queued at most
                    // once per read.
                    for (var row = 0; row < loadedRowCount; row++)
                    {
                        var id = firstColumn.GetInt32Value(row);
                        if (_allObjectIds.Add(id))
                            ObjectIds.Add(id);
                    }
                }
                else
                {
                    throw new InvalidOperationException("dataTable");
                }
            }
        }

        protected sealed override void AfterReadPage()
        {
            // Puts the caller's ids back after the read and clears the seen-id set so the reader
            // can be used again.
            if (CanApplyLevelByLevelNotRecursionMode() == false || _objectIdsBackup == null)
                return;

            ObjectIds = _objectIdsBackup;
            // Clearing the backup lets the next read's first page save the ids the caller has
            // given by then.
            _objectIdsBackup = null;
            _needBackupObjectIds = false;
            _allObjectIds?.Clear();
        }

        /// <summary>
        /// Checks the base type, not the overridden property, because the override would already
        /// report LevelDown or LevelUp and this test would never match.
        /// </summary>
        private Boolean CanApplyLevelByLevelNotRecursionMode()
        {
            return (UseLevelByLevelNotRecursionMode.HasFlag(UseLevelByLevelNotRecursionModeType.LevelDownObjects) && base.ComplexHierarchyLevelObjectsType == ComplexHierarchyLevelObjectsType.AllLevelDown) ||
              (UseLevelByLevelNotRecursionMode.HasFlag(UseLevelByLevelNotRecursionModeType.LevelUpObjects) && base.ComplexHierarchyLevelObjectsType == ComplexHierarchyLevelObjectsType.AllLevelUp);
        }

        /// <summary>
        /// The hierarchy group must belong to the main group and be a hierarchy table. Either
        /// failure throws before any query is built.
        /// </summary>
        protected override void OnBuildingSelectQuery(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, Boolean appendFields = true)
        {
            var hierarchyGroup = GroupsGateway.GetParameterGroup(_hierarchyGroupId, true, true, true) ?? throw new InvalidOperationException($"Hierarchy `{_hierarchyGroupId}` not found");

            if (hierarchyGroup.MasterGroupId != mainGroup.Key.Id)
                throw new InvalidOperationException($"The hierarchy `{hierarchyGroup.Caption}` does not belong to the required group `{mainGroup.Caption}`");

            if (hierarchyGroup.GroupType != ParameterGroupType.HierarchyTable)
                throw new InvalidOperationException($"The group `{hierarchyGroup.Caption}` is not a hierarchy");

            base.OnBuildingSelectQuery(query, mainGroup, groups, appendFields);
        }

        protected override void AddHierarchyFields(SelectQueryBuilder query, ParameterGroup hierarchyGroup)
        {
            var dataTable = AddTable(SystemDataSetTables.LinksTable, hierarchyGroup.Parameters.Count + 9);
            // The group starts at the query's current field count, so its actions line up with the
            // columns added after this point.
            HierarchyReadActionGroup = new HierarchyReadActionGroup(query.FieldCount, DataSet, _readActions.Table, dataTable, hierarchyGroup, query);

            // The link's own fields that the client reads, from the columns the hierarchy table keeps them in.
            foreach (var (field, column) in _linkFields)
            {
                // Each action records query.FieldCount before its field is added, so it reads
                // exactly the column added on the next line. Id is read as the primary key from
                // the ObjectId column.
                HierarchyReadActionGroup.Actions.Add(field == SystemFields.Id
                    ? FieldReadAction.CreatePK(query.FieldCount, dataTable)
                    : FieldReadAction.CreateSystemField(field, query.FieldCount, dataTable));
                query.AddField(hierarchyGroup, column, true);
            }

            // STAMP is the only system parameter left out; every other system parameter of the
            // hierarchy gets a column and a read action.
            foreach (SystemFields field in hierarchyGroup.SystemParameters)
            {
                if (field != SystemFields.STAMP)
                    AddHierarchyParameter(field, hierarchyGroup, query, HierarchyReadActionGroup);
            }

            // Regular and extended parameters are filtered through CanLoadHierarchy, and the
            // finished group is registered last.
            hierarchyGroup.AddGroupParameters(query, HierarchyReadActionGroup, null, null, parameter => CanLoadHierarchy(hierarchyGroup, parameter), null);
            hierarchyGroup.AddGroupExtendedParameters(query, HierarchyReadActionGroup, null, parameter => CanLoadHierarchy(hierarchyGroup, parameter), null);
            _readActions.Actions.Add(HierarchyReadActionGroup);
        }

        /// <summary>
        /// Pairs of the field the client sees and the hierarchy column it comes from; Id comes from
        /// ObjectId and IsDeleted comes from Deleted.
        /// </summary>
        private static readonly (SystemFields Field, SystemFields Column)[] _linkFields =
        {
            (SystemFields.Guid, SystemFields.Guid), (SystemFields.ParentId, SystemFields.ParentId), (SystemFields.Id, SystemFields.ObjectId),
            (SystemFields.IsDeleted, SystemFields.Deleted), (SystemFields.AuthorId, SystemFields.AuthorId), (SystemFields.CreationDate, SystemFields.CreationDate),
            (SystemFields.EditorId, SystemFields.EditorId), (SystemFields.EditDate, SystemFields.EditDate),
        };

        /// <summary>
        /// With no HierarchyParameters list, every parameter loads. Otherwise a parameter has to
        /// pass CanLoad and be either in the list or an extended parameter that the filter uses.
        /// </summary>
        private Boolean CanLoadHierarchy(ParameterGroup hierarchyGroup, ParameterInfo parameter)
        {
            if (Settings.HierarchyParameters == null)
                return true;

            if (CanLoad(parameter) == false)
                return false;

            if (Settings.HierarchyParameters.Contains(parameter.Key.Id))
                return true;

            // Если есть фильтрация по параметру мы обязаны загрузить этот параметр состава
            if (parameter.IsExtended && Settings.Filter?.Terms.FindParameterTerm(parameter.Key.Id) != null)
                return true;

            return false;
        }

        #endregion  Methods

        #region Level By Level Search

        /// <summary>
        /// Returns true only when every condition holds: not a digital structure filter, filtering
        /// by the hierarchy table, the reported type is Root, not filtering child objects, the
        /// field is not a recursive type, and the args are not in the given context key.
        /// </summary>
        internal override Boolean NeedSkipAddingFilterTerm(SearchFieldParameterContext context)
        {
            var args = context.Args;
            return !args.IsDigitalStructureFilter && context.FilterByHierarchyTable && ComplexHierarchyLevelObjectsType == ComplexHierarchyLevelObjectsType.Root && !context.IsFilterChildObjects
              && !context.Field.IsAnyOfRecursiveTypes() && !args.IsInContext((QueryContextKeys)10);
        }

        #endregion Level By Level Search
    }
}
#pragma warning restore RSTN002 // Свойство должно быть закрытым или защищённым
