using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways;

/// <summary>
/// Шлюз добавления/удаления параметров/групп параметров
/// и для двух последних &#151; хранителей версий.
/// </summary>
public partial class ParameterGroupsGateway : Gateway, IParameterGroupsGateway
{
    /// <summary>
    /// Builds the update that fills in the master and slave version ids of link rows that still
    /// hold 0, using the actual version of each linked object. Oracle gets a separate form, built
    /// below.
    /// </summary>
    private UpdateQueryBuilder BuildActualizeVersionsQuery(ParameterGroup group)
    {
        if (DatabaseServer == DatabaseServerType.Oracle)
            return BuildActualizeVersionsOracleQuery(group);

        string linkGroupAlias = Alias(group);
        string linkGroupAliasedName = Table(group, linkGroupAlias);

        // Both end groups must exist (the true argument is passed through as given). A link whose
        // master or slave group cannot be read throws instead of producing a query without its
        // joins.
        var masterGroup = GetParameterGroup(group.MasterGroupId, true) ?? throw new InvalidOperationException("GetParameterGroup");
        var slaveGroup = GetParameterGroup(group.SlaveGroupId, true) ?? throw new InvalidOperationException("GetParameterGroup");

        // This form uses master/slave-specific aliases. The two ends can be the same group, and in
        // that case plain group aliases would clash within one statement.
        string masterGroupAlias = AliasBuilder.BuildForMasterGroup(masterGroup);
        string slaveGroupAlias = AliasBuilder.BuildForSlaveGroup(slaveGroup);

        var query = UpdateQueryBuilder.Create(group, Database);
        query.FromTable = linkGroupAliasedName;

        // Rows already pointing to a version (non-zero id) are left alone, so running this again
        // only touches link rows that have not been filled yet.
        query
            .SetFieldValue(LinkSystemFields.MasterVersion, Field(masterGroupAlias, SystemFields.Id)).SetFieldValue(LinkSystemFields.SlaveVersion, Field(slaveGroupAlias, SystemFields.Id))
            .WithTerm(masterGroupAlias, SystemFields.Actuality, OperationType.Equal, 1, LogicalOperatorType.And)
            .WithTerm(slaveGroupAlias, SystemFields.Actuality, OperationType.Equal, 1, LogicalOperatorType.And)
            .WithTerm(linkGroupAlias, LinkSystemFields.MasterVersion, OperationType.Equal, 0, LogicalOperatorType.And)
            .WithTerm(linkGroupAlias, LinkSystemFields.SlaveVersion, OperationType.Equal, 0, LogicalOperatorType.And);

        // Inner joins: a link row whose master or slave object has no row with actuality 1 keeps
        // its 0 version ids.
        query.AddJoin(Table(masterGroup, masterGroupAlias), JoinType.Inner).JoinWithNoLock().On
            .AddTermEquals(linkGroupAlias, LinkSystemFields.MasterID, masterGroupAlias, SystemFields.ObjectId);
        query.AddJoin(Table(slaveGroup, slaveGroupAlias), JoinType.Inner).JoinWithNoLock().On
            .AddTermEquals(linkGroupAlias, LinkSystemFields.SlaveID, slaveGroupAlias, SystemFields.ObjectId);

        return query;
    }

    /// <summary>
    /// Oracle form of the version actualization. The link table is left-joined to a DISTINCT
    /// subquery that pairs each master/slave object id with the id of its actual version, and both
    /// version columns are set from that subquery's columns.
    /// </summary>
    private UpdateQueryBuilder BuildActualizeVersionsOracleQuery(ParameterGroup linkGroup)
    {
        string linkGroupAlias = Alias(linkGroup);
        string linkGroupAliasedName = Table(linkGroup, linkGroupAlias);

        var masterGroup = GetParameterGroup(linkGroup.MasterGroupId, true) ?? throw new InvalidOperationException("GetParameterGroup");
        var slaveGroup = GetParameterGroup(linkGroup.SlaveGroupId, true) ?? throw new InvalidOperationException("GetParameterGroup");

        string masterGroupAlias = AliasBuilder.BuildForMasterGroup(masterGroup);
        string slaveGroupAlias = AliasBuilder.BuildForSlaveGroup(slaveGroup);
        
        // These are the column aliases the subquery exposes for the two version ids. The outer SET
        // reads them through the subquery alias.
        string masterIdFieldAlias = DatabaseEntityNameCreator.Alias(masterGroupAlias, SystemFields.Id);
        string slaveIdFieldAlias = DatabaseEntityNameCreator.Alias(slaveGroupAlias, SystemFields.Id);

        // The subquery alias is the two group aliases joined together. For aliases "m" and "s" it
        // is "ms", so it does not repeat either alias inside the same statement.
        string subQueryAlias = masterGroupAlias + slaveGroupAlias;

        // DISTINCT keeps one row per master/slave object pair. This lets the join back to the link
        // table on those two ids match at most one subquery row per pair of actual versions.
        var subquery = SelectQueryBuilder.Create(linkGroup, linkGroupAlias, Database)
            .Distinct(true)
            .AddField(linkGroupAlias, LinkSystemFields.MasterID)
            .AddField(linkGroupAlias, LinkSystemFields.SlaveID)
            .AddValueField(SysFunc.IsNull(Field(masterGroupAlias, SystemFields.Id), 1), masterIdFieldAlias, false)
            .AddValueField(SysFunc.IsNull(Field(slaveGroupAlias, SystemFields.Id), 1), slaveIdFieldAlias, false)
            .WithTerm(masterGroupAlias, SystemFields.Actuality, OperationType.Equal, 1, LogicalOperatorType.And)
            .WithTerm(slaveGroupAlias, SystemFields.Actuality, OperationType.Equal, 1, LogicalOperatorType.And)
            .WithTerm(linkGroupAlias, LinkSystemFields.MasterVersion, OperationType.Equal, 0, LogicalOperatorType.And)
            .WithTerm(linkGroupAlias, LinkSystemFields.SlaveVersion, OperationType.Equal, 0, LogicalOperatorType.And);

        subquery.AddJoin(masterGroup, masterGroupAlias, JoinType.Inner).On.AddTermEquals(linkGroupAlias, LinkSystemFields.MasterID, masterGroupAlias, SystemFields.ObjectId);
        subquery.AddJoin(slaveGroup, slaveGroupAlias, JoinType.Inner).On.AddTermEquals(linkGroupAlias, LinkSystemFields.SlaveID, slaveGroupAlias, SystemFields.ObjectId);

        var query = UpdateQueryBuilder.Create(linkGroup, Database);
        query.FromTable = linkGroupAliasedName;
        // The update target and its FROM source share one alias, so the SET and join terms can
        // refer to the link table by that alias.
        query.FromTableAlias = query.TableAlias = linkGroupAlias;

        query
            .SetFieldValue(LinkSystemFields.MasterVersion, Field(subQueryAlias, masterIdFieldAlias)).SetFieldValue(LinkSystemFields.SlaveVersion, Field(subQueryAlias, slaveIdFieldAlias));

        // The subquery is matched on both object ids. Matching on one id alone would pair a link
        // row with versions that belong to other links.
        var joinTerms = query.AddJoinQuery(subquery, subQueryAlias, JoinType.LeftOuter).On;
        joinTerms.AddTermEquals(linkGroupAlias, LinkSystemFields.MasterID, subQueryAlias, LinkSystemFields.MasterID);
        joinTerms.AddTermEquals(linkGroupAlias, LinkSystemFields.SlaveID, subQueryAlias, LinkSystemFields.SlaveID);

        return query;
    }

    /// <summary>
    /// Virtual extended parameters have no stored record and are skipped. An id of 0 means the
    /// parameter has not been saved yet, so it is inserted. Any other id is updated, using the
    /// cached copy of that parameter as the previous state.
    /// </summary>
    private static void BuildUpsertExtendedParameterQuery(IParametersGateway extParametersGateway, ExtendedParameterInfo extParameter, Batch batch)
    {
        if (extParameter.IsVirtual)
        {
            return;
        }

        if (extParameter.Key.Id == 0)
        {
            var insert = ExtendedParametersWriterQueries.BuildInsertParameterInfoQuery(extParametersGateway, extParameter);
            batch.AddQuery(insert);
        }
        else
        {
            var cachedParameter = ParameterInfoCache.FindCachedExtendedParameter(extParameter.Key.Id);
            var update = ExtendedParametersWriterQueries.BuildUpdateParameterInfoQuery(extParametersGateway, extParameter, cachedParameter);
            batch.AddQuery(update);
        }
    }

    /// <summary>
    /// Only child and file groups get a foreign key to their master group; every other type returns
    /// here. The master group must be in the given collection and its table must already exist in
    /// the database, otherwise this throws rather than queue a key that has nothing to reference.
    /// </summary>
    private void BuildLinkForeignKey(ParameterGroupCollection groups, ParameterGroup group, Batch batch)
    {
        if (group.GroupType == ParameterGroupType.Link || !group.GroupType.OneOf(ParameterGroupType.TableOneToMany, ParameterGroupType.Table))
            return;

        var masterGroup = groups.Find(group.MasterGroupId) ?? throw new InvalidOperationException($"No parameter group found with ID={group.MasterGroupId}.");
        if (!_tablesCache.CheckTableExists(Database, masterGroup.TableName))
        {
            throw new InvalidOperationException("There is no '" + masterGroup.TableName + "' table in the database.");
        }
        ParameterGroupIndexesBuilder.BuildLinkForeingKey(Database, masterGroup, group, batch);
    }

    /// <summary>
    /// Brings the group's table in line with its settings. Parameter columns are handled first,
    /// then each system column is added or dropped according to the group type and its Supports*
    /// flags. Most statements are only queued into the batch.
    /// </summary>
    private void BuildUpdateGroupTableQueries(ParameterGroup group, Batch batch, List<Batch> batches, ImportContext importContext = null)
    {
        new ParametersGateway(this).BuildUpdateParametersQuery(group, batch, importContext, batches);

        string nowFuncName;
        // On Oracle the current-time expression is wrapped in parentheses before it is used as a
        // column default.
        if (DatabaseServer == DatabaseServerType.Oracle)
            nowFuncName = "(" + SysFunc.Now() + ")";
        else
            nowFuncName = SysFunc.Now();

        // s_OrderId
        if (group.GroupType != ParameterGroupType.Link)
        {

            if (group.HierarchyType == ParameterGroupHierarchyType.None)
            {
                // The order column is created in its own batch that runs at once, so the column
                // already exists for any later statements. When order is not supported, the same
                // column is still only queued into the main batch.
                if (group.SupportsOrder)
                {
                    var order = new Batch(Database);
                    if (AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.OrderId, group, order))
                        order.Execute();
                }
                else
                {
                    AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.OrderId, group, batch);
                }
            }
            else if (group.HierarchyType != ParameterGroupHierarchyType.Complex)
            {
                AppendDeleteSystemFieldQueriesToBatch(SystemFields.OrderId, group, batch);
            }
        }

        // [s_]TypeId
        if (group.GroupType == ParameterGroupType.Reference || group.GroupType == ParameterGroupType.Table || group.GroupType == ParameterGroupType.TableOneToMany || group.GroupType == ParameterGroupType.Link)
        {
            AppendCreateSystemFieldQueriesToBatch(SystemFields.TypeId, ParameterTypeId.Int, "'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Int) + "'", false, false, group, batch);
            AppendCreateSystemFieldQueriesToBatch(SystemFields.ClassTypeId, ParameterTypeId.Int, "'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Int) + "'", false, false, group, batch);
        }

        if (group.GroupType == ParameterGroupType.Reference || group.GroupType == ParameterGroupType.TableOneToMany)
        {
            if (group.SupportsOrder)
            {
                var order = new Batch(Database);
                // The hierarchical order column is fill-initialized only when it was just created.
                // It has to exist before the fill query queued next can run.
                if (AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.HierarchicalOrderId, group, order))
                {
                    order.Execute();
                    AppendFillOrderFieldQueryToBatch(group, batch);
                }
            }
            else
            {
                AppendDeleteSystemFieldQueriesToBatch(SystemFields.HierarchicalOrderId, group, batch);
            }

            if (group.SupportsSystemObjects)
            {
                AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.SpecificationPositionNumber, group, batch);
            }
            else
            {
                AppendDeleteSystemFieldQueriesToBatch(SystemFields.SpecificationPositionNumber, group, batch);
            }

            if (group.CheckAccess != 0)
            {
                AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.SystemObjectId, group, batch);
            }
            else
            {
                AppendDeleteSystemFieldQueriesToBatch(SystemFields.SystemObjectId, group, batch);
            }

            if (group.SupportsClasses)
            {
                AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.SpecificationPositionFlagId, group, batch);
            }
            else
            {
                AppendDeleteSystemFieldQueriesToBatch(SystemFields.SpecificationPositionFlagId, group, batch);
            }
        }

        // s_TemplateId
        if (group.GroupType == ParameterGroupType.Reference)
        {
            AppendCreateSystemFieldQueriesToBatch(SystemFields.TemplateId, ParameterTypeId.Int, "'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Int) + "'", false, false, group, batch);

            if (group.PrivateFolderPrototypeId != 0)
            {
                AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.PrivateFolderSign, group, batch);
            }
            else
            {
                AppendDeleteSystemFieldQueriesToBatch(SystemFields.PrivateFolderSign, group, batch);
            }

            if (group.SupportsRevisions)
            {
                // The index on the logical object guid is added only when the column is created in
                // this pass. An existing column keeps whatever indexes it already has.
                bool isLogicalObjectGuid = AppendCreateSystemFieldQueriesToBatch(SystemFields.LogicalObjectGuid, ParameterTypeId.Guid, "'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Guid) + "'", false, false, group, batch);
                // The revision and modify dates are stored as text columns of size 400.
                AppendCreateSystemFieldQueriesToBatch(SystemFields.RevisionUtcDate, ParameterTypeId.Text, Database.ValuesManager.EmptyStringValue, false, false, group, batch, 400);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.ModifyUtcDate, ParameterTypeId.Text, Database.ValuesManager.NullValueString, true, false, group, batch, 400);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.RevisionActuality, ParameterTypeId.Int, "1", false, false, group, batch);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.LifeCycleStateGuid, ParameterTypeId.Text, Database.ValuesManager.NullValueString, true, false, group, batch, 400);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.IsActual, ParameterTypeId.Int, "0", false, false, group, batch);

                if (isLogicalObjectGuid)
                    ParameterGroupIndexesBuilder.AddLogicalObjectGuidIndex(Database, group, batch);
            }

            // s_AccessLevelId
            if (group.SupportsMandatoryAccess)
            {
                AppendCreateSystemFieldQueriesToBatch(SystemFields.AccessLevelId, ParameterTypeId.Int, "'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Int) + "'", false, true, group, batch);
            }
            else
            {
                AppendDeleteSystemFieldQueriesToBatch("s_AccessLevelId", group, batch);
            }

            if (group.SupportsOwner)
            {
                AppendCreateSystemFieldQueriesToBatch(SystemFields.AuthorId, ParameterTypeId.Int, "'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Int) + "'", false, false, group, batch);
            }

            // External-key hierarchies never get the timestamp or activity-date columns.
            if (group.SupportsDesignContexts && group.HierarchyType != ParameterGroupHierarchyType.Complex)
            {
                // Timestamps
                AppendCreateSystemFieldQueriesToBatch(SystemFields.SetupDate, ParameterTypeId.Int, "0", false, false, group, batch);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.LastUpdateDate, ParameterTypeId.Int, "0", false, false, group, batch);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.ModifyDate, ParameterTypeId.Int, "0", false, false, group, batch);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.ExecuteDate, ParameterTypeId.Int, "0", false, false, group, batch);
            }

            if (group.SupportsActivityDates && group.HierarchyType != ParameterGroupHierarchyType.Complex)
            {
                AppendCreateSystemFieldQueriesToBatch(SystemFields.EndDate, ParameterTypeId.Date, Database.ValuesManager.DateTimeMinValue, false, false, group, batch);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.ValidityDate, ParameterTypeId.Date, Database.ValuesManager.DateTimeMaxValue, false, false, group, batch);
            }
        }

        if (group.GroupType == ParameterGroupType.Link)
        {
            // The setup user column defaults to a newly generated guid for each row.
            AppendCreateSystemFieldQueriesToBatch(SystemFields.SetupUserId, ParameterTypeId.Guid, SysFunc.NewGuid(), false, true, group, batch);

            if (group.SupportsRevisions && group.SupportsConfigurationSettings)
            {
                AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.ConfigurationDate, group, batch);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.LogicalObjectGuid, ParameterTypeId.Guid, "'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Guid) + "'", false, false, group, batch);
            }

            // Only the built-in nomenclature hierarchy link gets the nested-set columns s_L, s_R
            // and a nullable s_ParentL.
            if (group.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
            {
                // s_L, s_R, s_ParentL
                AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.Left, group, batch);
                AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.Right, group, batch);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.ParentL, ParameterTypeId.Int, Database.ValuesManager.NullValueString, true, true, group, batch);
            }

            if (group.SupportsConfigurationSettings)
            {
                // Settings
                AppendCreateSystemFieldQueriesToBatch(SystemFields.SetupDate, ParameterTypeId.Int, "0", false, false, group, batch);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.LastUpdateDate, ParameterTypeId.Int, "0", false, false, group, batch);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.ModifyDate, ParameterTypeId.Int, "0", false, false, group, batch);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.ExecuteDate, ParameterTypeId.Int, "0", false, false, group, batch);
            }

            if (group.SupportsActivityDates)
            {
                AppendCreateSystemFieldQueriesToBatch(SystemFields.EndDate, ParameterTypeId.Date, Database.ValuesManager.DateTimeMinValue, false, false, group, batch);
                AppendCreateSystemFieldQueriesToBatch(SystemFields.ValidityDate, ParameterTypeId.Date, Database.ValuesManager.DateTimeMaxValue, false, false, group, batch);
            }
        }


        if (group.GroupType == ParameterGroupType.Reference)
        {
            if (group.SupportsStages)
            {
                AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.CurrentStageId, group, batch);
                // The stage date defaults to the current time. On creation it is also filled from
                // the creation date, in AppendCreateSystemFieldQueriesToBatch.
                AppendCreateSystemFieldQueriesToBatch(SystemFields.CurrentStageDate, ParameterTypeId.DateTime, nowFuncName, false, false, group, batch);
            }
            else
            {
                AppendDeleteSystemFieldQueriesToBatch(SystemFields.CurrentStageId, group, batch);
                AppendDeleteSystemFieldQueriesToBatch(SystemFields.CurrentStageDate, group, batch);
            }
        }

        // s_Hash
        if (group.Key.Guid == SystemParameterGroups.Nomenclature)
        {
            AppendCreateSystemFieldQueriesToBatch(SystemFields.Hash, ParameterTypeId.Int, "0", false, true, group, batch);
            AppendCreateSystemFieldQueriesToBatch(SystemFields.HashView, ParameterTypeId.Int, "0", false, true, group, batch);
        }
    }

    /// <summary>
    /// Создает запросы на создание индексированного, некклассифицируемого, числового,
    /// неNULL-овского системного поля. Отнесение поля к группам осуществляется по его типу и настройкам группы.
    /// </summary>
    /// <param name="field">Идентификатор поля.</param>
    /// <param name="group">Группа параметра <paramref name="group"/>.</param>
    /// <param name="batch">Пакет, в который будут добавлены запросы.</param>
    /// <returns>true, если поле было создано; false - в противном случае.</returns>
    public bool AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields field, ParameterGroup group, Batch batch)
    {
        return AppendCreateSystemFieldQueriesToBatch(field, ParameterTypeId.Int, "0", false, true, group, batch);
    }

    /// <summary>
    /// Создает запросы на создание неиндексированного, некклассифицируемого, числового,
    /// неNULL-овского системного поля. Отнесение поля к группам осуществляется по его типу и настройкам группы.
    /// </summary>
    /// <param name="field">Идентификатор поля.</param>
    /// <param name="group">Группа параметра <paramref name="group"/>.</param>
    /// <param name="batch">Пакет, в который будут добавлены запросы.</param>
    /// <param name="defaultValue">Значение, которое будет задано при создании.</param>
    /// <returns>true, если поле было создано; false - в противном случае.</returns>
    public bool AppendCreateSystemIntNotIndexedFieldQueriesToBatch(SystemFields field, ParameterGroup group, Batch batch, string defaultValue = "0")
    {
        return AppendCreateSystemFieldQueriesToBatch(field, ParameterTypeId.Int, defaultValue, false, false, group, batch);
    }

    /// <summary>
    /// Создает запросы на создание системного поля.
    /// </summary>
    /// <param name="field">Идентификатор поля.</param>
    /// <param name="type">Тип поля.</param>
    /// <param name="defaultValue">Значение, которое будет задано при создании.</param>
    /// <param name="nullable">
    /// true, если необходимо разрешить значения NULL; false - в противном случае.
    /// Значение <paramref name="defaultValue"> может содержать значение NULL.</paramref>
    /// </param>
    /// <param name="createIndex">
    /// true, если необходимо создать индекс; false - в противном случае.
    /// </param>
    /// <param name="group">Группа параметра <paramref name="group"/>.</param>
    /// <param name="batch">Пакет, в который будут добавлены запросы.</param>
    /// <param name="size">Размер поля. -1 означает "без указания размера".</param>
    public bool AppendCreateSystemFieldQueriesToBatch(SystemFields field, ParameterTypeId type, string defaultValue, bool nullable, bool createIndex, ParameterGroup group, Batch batch, int size = -1)
    {
        // Returns false without queuing anything when the column already exists, so no index or
        // initialization is added a second time. Callers use this result to decide on follow-up
        // work that depends on the column being new.
        if (_columnsCache.CheckColumnExists(Database, group.TableName, field, true))
        {
            return false;
        }

        string tableName = Table(group);
        string fieldName = Field(field);

        // Adds the column with the given type, nullability, default and size. A size of -1 means
        // no size is given.
        var query = new AlterFieldQueryBuilder(tableName, fieldName, type, Database) { Add = true, Nullable = nullable, DefaultValue = defaultValue, Size = size };
        batch.AddQuery(query);

        // A new stage-date column is filled from the creation date in the same batch, straight
        // after it is added.
        if (field == SystemFields.CurrentStageDate)
        {
            batch.AddQuery(BuildInitFieldFromOtherField(tableName, fieldName, Field(SystemFields.CreationDate)));
        }
        
        if (createIndex)
        {
            ParameterGroupIndexesBuilder.BuildSystemParameterIndex(Database, group, field, batch);
        }

        return true;
    }

    /// <summary>
    /// Builds an UPDATE that copies one column into another across the whole table.
    /// </summary>
    private UpdateQueryBuilder BuildInitFieldFromOtherField(string tableName, string sourceFieldName, string destinationFieldName)
    {
        var update = UpdateQueryBuilder.Create(tableName, Database);
        update.SetFieldValue(sourceFieldName, destinationFieldName);

        // On MSSQL the update runs through an execute command.
        if (DatabaseServer == DatabaseServerType.SqlServer)
        {
            // здесь может быть неверный UPDATE очень больших таблиц, который при этом еще постоянно вызывает
            // отправку BatchBeginEvent событий
            update.UseExecuteCommand = true;
        }

        return update;
    }

    /// <summary>
    /// The system parameters of a group's records (its <see cref="ParameterGroup.SystemParameters"/>),
    /// which the record writer fills and the readers select: those of the system columns that the
    /// table builder below makes by group type, hierarchy type and Supports* flags. The builder
    /// makes a column for every one of them. A reference's records start with their id and Guid,
    /// the first two columns the record reader (DataObjectReader) takes.
    /// </summary>
    internal static List<SystemFields> GetSystemParameters(ParameterGroup group)
    {
        var fields = new List<SystemFields>();
        bool isLink = group.GroupType == ParameterGroupType.Link;
        bool isComplex = group.HierarchyType == ParameterGroupHierarchyType.Complex;

        if (group.GroupType == ParameterGroupType.Reference)
        {
            fields.AddRange(new[] { SystemFields.Id, SystemFields.ObjectGuid, SystemFields.AuthorId, SystemFields.OwnerId, SystemFields.CreationDate, SystemFields.EditDate, SystemFields.State });
            if (group.SupportsStructureTypes)
                fields.Add(SystemFields.StructureTypeId);
            // A desktop's records: the version, the one a check-out's copy was taken from, the
            // client view holding the row, its actual flag and its deletion mark, which a client's
            // check-out state and its file versions are read from.
            if (group.SupportsDesktop)
                fields.AddRange(new[] { SystemFields.Version, SystemFields.SourceVersion, SystemFields.ClientViewId, SystemFields.IsActualVersion, SystemFields.IsDeleted });
        }

        // A list entry is an object of its own, found by its Guid and stamped with its author and
        // dates as a reference's objects are.
        if (group.GroupType == ParameterGroupType.TableOneToMany)
            fields.AddRange(new[] { SystemFields.ObjectGuid, SystemFields.AuthorId, SystemFields.CreationDate, SystemFields.EditDate });

        if (group.SupportsClasses || isComplex)
            fields.Add(SystemFields.ClassId);

        // A simple hierarchy keeps each object's parent in its own table.
        if (isComplex || isLink || group.HierarchyType == ParameterGroupHierarchyType.Simple)
            fields.Add(SystemFields.ParentId);

        // An ordered group without a hierarchy keeps its objects' order in the order column.
        if (group.SupportsOrder && !isLink && group.HierarchyType == ParameterGroupHierarchyType.None)
            fields.Add(SystemFields.Order);

        return fields;
    }

    /// <summary>
    /// The column that tells a group's rows apart, its table's identity: a reference's own Key (a
    /// desktop's table holds several rows of one object), the Id of other groups' rows.
    /// </summary>
    internal static SystemFields RowKey(ParameterGroup group) =>
        group.GroupType == ParameterGroupType.Reference ? SystemFields.Key : SystemFields.Id;

    /// <summary>
    /// Creates a new group's table: the identity key, the object, version and view columns every
    /// record carries and the system columns its group type needs (the ones the system indexes,
    /// the master foreign key and the version copy queued after it name); then queues, as for an
    /// existing table, the parameter columns and the columns the Supports* flags add.
    /// </summary>
    private void BuildCreateGroupTableQueries(ParameterGroup group, Batch batch, List<Batch> batches)
    {
        // On Oracle the current-time expression is wrapped in parentheses when used as a default.
        string now = DatabaseServer == DatabaseServerType.Oracle ? "(" + SysFunc.Now() + ")" : SysFunc.Now();
        var table = new CreateTableQueryBuilder(Table(group), Database);

        // A reference's records carry their own key (the record writer's primary key, which the
        // delete and the desktop name) beside the object's id, which the lists' rows refer to. A
        // desktop's table holds several rows of an object (its versions and a check-out's copy), so
        // its key is the records' own.
        SystemFields key = RowKey(group);
        table.AddIndentityField(key);
        table.SetPrimaryKey(Constraint(DbSystemObjectsNameFactory.PrimaryKey(DatabaseServer, Database.ServerVersion, group.TableName, group.Key.Id, "PK_")), group.SupportsDesktop ? key : SystemFields.Id);

        var intFields = new List<SystemFields>
        {
            SystemFields.ObjectID, SystemFields.ObjectVersion, SystemFields.ObjectViewID, SystemFields.ObjectDeleted, SystemFields.ObjectLastEditor,
            SystemFields.Version, SystemFields.ClientViewId, SystemFields.IsActualVersion,
        };
        var dateFields = new List<SystemFields> { SystemFields.ObjectCreationTime };
        bool isLink = group.GroupType == ParameterGroupType.Link;
        bool isHierarchyTable = group.GroupType == ParameterGroupType.HierarchyTable;
        bool isComplex = group.HierarchyType == ParameterGroupHierarchyType.Complex;

        if (!isHierarchyTable)
            intFields.Add(SystemFields.ObjectType);

        if (isHierarchyTable || isLink)
        {
            intFields.AddRange(new[] { SystemFields.ObjectLastAuthor, SystemFields.ObjectIteration, SystemFields.ObjectState });
            dateFields.Add(SystemFields.ObjectLastChange);
            if (group.SupportsOrder)
                intFields.Add(SystemFields.ObjectOrder);
            if (group.SupportsSystemObjects)
                intFields.Add(SystemFields.ObjectView);
            if (group.IsAccessEnabled())
                intFields.Add(SystemFields.ObjectAccessID);
        }

        if (group.SupportsClasses || isComplex)
            intFields.Add(SystemFields.ClassId);

        if (isComplex || isLink)
            intFields.Add(SystemFields.ParentId);

        if (isLink)
        {
            intFields.AddRange(new[] { SystemFields.Master, SystemFields.ObjectChangeset });
            if (group.SupportsConfigurationSettings)
                intFields.Add(SystemFields.ChangesetId);
        }

        if (isComplex || isHierarchyTable)
            intFields.Add(SystemFields.ObjectPrototypeID);

        if (isHierarchyTable)
        {
            table.AddField(SystemFields.ObjectClassificationCode, ParameterTypeId.NVarChar, 255, true);
            // The link columns the hierarchy link writer, readers and primary-link builder name
            // (ComplexHierarchyReferenceGateway.DefaultSystemFields and the flags' extra columns).
            table.AddField(SystemFields.Guid, ParameterTypeId.Guid, -1, false, SysFunc.NewGuid());
            intFields.AddRange(new[] { SystemFields.ParentId, SystemFields.Deleted, SystemFields.Local, SystemFields.IsMain, SystemFields.FirstUse, SystemFields.AuthorId, SystemFields.EditorId });
            dateFields.AddRange(new[] { SystemFields.CreationDate, SystemFields.EditDate });
            if (group.SupportsStructureTypes)
                intFields.Add(SystemFields.StructureType);
            if (group.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
                intFields.AddRange(new[] { SystemFields.ObjectStructure, SystemFields.InsertedObjectStructure, SystemFields.StructureTranslator });
            if (group.SupportsRevisions && group.SupportsConfigurationSettings)
                intFields.Add(SystemFields.AutoSelectRevision);
            if (group.SupportsDesignContexts)
                intFields.AddRange(new[] { SystemFields.DesignContextId, SystemFields.SubstitutedLinkId, SystemFields.DeletedInDesignContext, SystemFields.ConflictWithSubstitutedLink });
            if (group.SupportsActivityDates)
                dateFields.AddRange(new[] { SystemFields.StartDate, SystemFields.EndDate });
            if (group.PrivateFolderPrototypeId != 0)
                intFields.Add(SystemFields.LocationInFolder);
            if (group.SupportsStages)
                intFields.AddRange(new[] { SystemFields.ObjectStage, SystemFields.FileStage });
            if (group.SupportsRevisions)
            {
                table.AddField(SystemFields.LogicalObjectGuid, ParameterTypeId.Guid, -1, false, "'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Guid) + "'");
                intFields.Add(SystemFields.MasterObjectID);
            }
        }

        if (group.GroupType == ParameterGroupType.Reference)
        {
            intFields.AddRange(new[] { SystemFields.Group, SystemFields.Master });

            // The version rows copied in from the master table right after creation
            // (ActivateReferenceGroupStandardTable) fill these columns.
            table.AddField(SystemFields.Guid, ParameterTypeId.Guid, -1, false, SysFunc.NewGuid());
            // The object's own Guid, which the record writer fills (its ObjectGuid system
            // parameter) and the readers look objects up by.
            table.AddField(SystemFields.ObjectGuid, ParameterTypeId.Guid, -1, false, SysFunc.NewGuid());
            intFields.AddRange(new[]
            {
                SystemFields.ParentIterationId, SystemFields.BaseRevisionGuid, SystemFields.IterationId, SystemFields.LastVersion,
                SystemFields.ActualVersion, SystemFields.OwnerID, SystemFields.AuthorID, SystemFields.State, SystemFields.IsDeleted,
            });
            dateFields.AddRange(new[] { SystemFields.CreationDate, SystemFields.EditDate });

            if (group.SupportsDesignContexts)
            {
                intFields.AddRange(new[] { SystemFields.DesignIteration, SystemFields.DesignPlan, SystemFields.DesignConfiguration });
                table.AddField(SystemFields.DesignContextPath, ParameterTypeId.NVarChar, 400, true);
            }

            if (group.SupportsActivityDates)
            {
                table.AddField(SystemFields.ActionStartTime, ParameterTypeId.DateTime, -1, true);
                table.AddField(SystemFields.ActionFinishTime, ParameterTypeId.DateTime, -1, true);
            }

            if (group.SupportsStructureTypes)
                intFields.Add(SystemFields.StructureTypeId);

            // The access object of a record, which the access gateway reads and sets (0: none).
            intFields.Add(SystemFields.AccessId);

            // The columns the delete reads (DeleteRecordsWriter.SeparateObjects): the recycle-bin
            // flag, the client view of the row (0: shared) and its relevance (1: the row an object
            // has here).
            intFields.AddRange(new[] { SystemFields.ForRecycleBin, SystemFields.VersionId });
            table.AddField(SystemFields.RelevanceId, ParameterTypeId.Int, -1, false, "1");

            // A desktop's rows: the error flags and the source version the check-in reads and writes.
            if (group.SupportsDesktop)
                intFields.AddRange(new[] { SystemFields.ErrorState, SystemFields.SourceVersion });
        }

        // An objects list's rows: the master record the record writer ties each to, the state and
        // deletion flag the list reader's terms name, and the entry's Guid (ObjectGuid).
        if (group.GroupType == ParameterGroupType.TableOneToMany)
        {
            intFields.AddRange(new[] { SystemFields.MasterID, SystemFields.State, SystemFields.IsDeleted });
            table.AddField(SystemFields.ObjectGuid, ParameterTypeId.Guid, -1, false, SysFunc.NewGuid());
        }

        // A one-to-one table's rows: the master group and object the record writer links them to,
        // and the deletion flag the record reader joins them on.
        if (group.GroupType == ParameterGroupType.CommonTableOneToOne)
            intFields.AddRange(new[] { SystemFields.LinkedParameterGroupId, SystemFields.LinkedInstanceId, SystemFields.IsDeleted });

        // The access-group settings of user accounts, on which the access-rights cache joins the
        // users table to their parameters (AccessRightsCacheGatewayQueries), and the users' flag the
        // client configurations' user lists filter on (ClientConfigurationsGateway).
        if (group.Key.Guid == SystemParameterGroups.Users || group.Key.Guid == SystemParameterGroups.UserParameters)
            intFields.AddRange(new[] { SystemFields.UseAccessGroupID, SystemFields.AccessGroupConjuction });
        if (group.Key.Guid == SystemParameterGroups.Users)
            intFields.Add(SystemFields.IsIPAddress);

        // The system parameters the group's records carry, which the record writer fills
        // (QueryFieldValuesManager), typed as it writes them.
        var guidFields = new List<SystemFields>();
        var textFields = new List<SystemFields>();
        group.SystemParameters = group.SystemParameters ?? GetSystemParameters(group);
        foreach (SystemFields field in group.SystemParameters)
        {
            switch (field)
            {
                case SystemFields.ObjectGuid:
                case SystemFields.LogicalObjectGuid:
                case SystemFields.InstanceGroupGuid:
                    guidFields.Add(field);
                    break;
                case SystemFields.CreationDate:
                case SystemFields.EditDate:
                case SystemFields.StartDate:
                case SystemFields.EndDate:
                case SystemFields.StageEditDate:
                    dateFields.Add(field);
                    break;
                case SystemFields.RevisionName:
                case SystemFields.SourceRevisionName:
                case SystemFields.LastRevisionName:
                case SystemFields.InstanceSequenceNumbers:
                    textFields.Add(field);
                    break;
                default:
                    if (!field.IsIdentity() && field != key)
                        intFields.Add(field);
                    break;
            }
        }

        // Guid and text columns added above are not added twice.
        var added = new HashSet<SystemFields> { key, SystemFields.Guid, SystemFields.ObjectGuid, SystemFields.ObjectClassificationCode, SystemFields.DesignContextPath,
            SystemFields.ActionStartTime, SystemFields.ActionFinishTime };
        if (isHierarchyTable && group.SupportsRevisions)
            added.Add(SystemFields.LogicalObjectGuid);

        foreach (SystemFields field in guidFields.Where(added.Add))
            table.AddField(field, ParameterTypeId.Guid, -1, false, "'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Guid) + "'");

        foreach (SystemFields field in textFields.Where(added.Add))
            table.AddField(field, ParameterTypeId.NVarChar, 255, true);

        foreach (SystemFields field in intFields.Where(added.Add))
            table.AddField(field, ParameterTypeId.Int, -1, field.IsNullable(), "0");

        foreach (SystemFields field in dateFields.Where(added.Add))
            table.AddField(field, ParameterTypeId.DateTime, -1, field.IsNullable(), now);

        // The table is created at once: the update path below runs some of its column batches
        // straight away and checks which columns exist.
        var create = new Batch(Database);
        create.AddQuery(table);
        create.Execute();
        _tablesCache.SetTableExists(Database, group.TableName, true);
        _columnsCache.RemoveTable(Database, group.TableName);

        // Parameter columns (the parameters are marked active) and the system columns that the
        // group type and its Supports* flags add, as for an existing table.
        BuildUpdateGroupTableQueries(group, batch, batches);
    }
}
