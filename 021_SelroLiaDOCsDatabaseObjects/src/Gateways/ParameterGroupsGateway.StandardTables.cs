/*
 * Builds the schema-change queries for a parameter group's data table, its links table and its
 * data-log table, inside the ParameterGroupsGateway partial class. Most methods add queries to a
 * Batch that the caller passes in, so the caller decides when they run.
 * InitializeEmptyOwnerFields, InitializeEmptyRevisionsFields, the unique-index updaters and
 * TryFixOracleSequenceTriggers take no batch and act through their own builders, gateways or
 * managers. ActivateReferenceGroupStandardTable creates or updates a group table and then always
 * calls CreateOrModifyLoggingTable. Existence checks for tables and columns go through the shared
 * _tablesCache and _columnsCache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Queries;
using Index = SelroLia.DOCs.Data.Index;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class ParameterGroupsGateway : Gateway, IParameterGroupsGateway
    {
        #region Private Methods

        /// <summary>
        /// Takes the create branch or the update branch depending on tableExists, and then ensures
        /// the logging table in both cases. A new Reference group whose master table still has a
        /// BaseRevisionGuid column also gets the master's rows copied into the new table. The same
        /// column is then dropped from the master. The batches list is handed on unchanged to the
        /// create and update builders.
        /// </summary>
        private void ActivateReferenceGroupStandardTable(ImportContext importContext, ParameterGroup group, ParameterGroupCollection groups, Batch batch, bool tableExists, List<Batch> batches)
        {
            if (!tableExists)
            {
                // The create queries are added before the insert, index and foreign-key queries
                // below, so those queries come after the table's creation in the batch.
                BuildCreateGroupTableQueries(group, batch, batches);

                if (!tableExists && group.GroupType == ParameterGroupType.Reference)
                {
                    // Проверяем на существование таблицу - версия
                    ParameterGroup masterGroup = GetMasterGroup(group);
                    // The check is made on the master group's table, not on the new group's table,
                    // because the rows are copied from the master.
                    if (_columnsCache.CheckColumnExists(Database, masterGroup.TableName, SystemFields.BaseRevisionGuid))
                    {
                        // Добавляем ссылку на свою собственную версию
                        InsertSelectQueryBuilder builder = InsertSelectQueryBuilder.Create(masterGroup, group, Database);

                        // Each insert field pairs with the select field in the same position. Guid
                        // gets a new value from SysFunc.NewGuid, and both ParentIterationId and
                        // IterationId take the master's IterationId. BaseRevisionGuid, owner,
                        // author and both dates are copied. Version, LastVersion and ActualVersion
                        // are all set to 1. The term copies only master rows whose
                        // BaseRevisionGuid is at least 0.
                        builder.SetQueryName("5AD2D50B-6CA2-443B-9B84-76EBFAED8375")
                            .AddInsertField(Field(SystemFields.Guid))
                            .AddInsertField(Field(SystemFields.ParentIterationId))
                            .AddInsertField(Field(SystemFields.BaseRevisionGuid))
                            .AddInsertField(Field(SystemFields.IterationId))
                            .AddInsertField(Field(SystemFields.Version))
                            .AddInsertField(Field(SystemFields.LastVersion))
                            .AddInsertField(Field(SystemFields.ActualVersion))
                            .AddInsertField(Field(SystemFields.OwnerID))
                            .AddInsertField(Field(SystemFields.AuthorID))
                            .AddInsertField(Field(SystemFields.CreationDate))
                            .AddInsertField(Field(SystemFields.EditDate))
                            .Select.AddValueField(SysFunc.NewGuid(), string.Empty, false)
                                   .AddField(SystemFields.IterationId)
                                   .AddField(SystemFields.BaseRevisionGuid)
                                   .AddField(SystemFields.IterationId)
                                   .AddValueField(1)
                                   .AddValueField(1)
                                   .AddValueField(1)
                                   .AddField(SystemFields.OwnerID)
                                   .AddField(SystemFields.AuthorID)
                                   .AddField(SystemFields.CreationDate)
                                   .AddField(SystemFields.EditDate)
                                   .WithTerm(SystemFields.BaseRevisionGuid, OperationType.GreaterThanOrEqual, 0);

                        // The optional system columns join the copy only when the group's matching
                        // Supports flag is set. Each block is independent, so a group with only
                        // activity dates adds just ActionStartTime and ActionFinishTime.
                        if (group.SupportsDesignContexts)
                        {
                            builder.SetFieldValue(SystemFields.DesignIteration)
                                    .SetFieldValue(SystemFields.DesignPlan)
                                    .SetFieldValue(SystemFields.DesignConfiguration)
                                    .SetFieldValue(SystemFields.DesignContextPath);
                        }

                        if (group.SupportsActivityDates)
                        {
                            builder.SetFieldValue(SystemFields.ActionStartTime)
                                    .SetFieldValue(SystemFields.ActionFinishTime);
                        }

                        if (group.SupportsStructureTypes)
                        {
                            builder.SetFieldValue(SystemFields.StructureTypeId);
                        }

                        // The insert is queued before the column drop below, so the copy comes
                        // ahead of the removal of BaseRevisionGuid from the master in the batch.
                        batch.AddQuery(builder);

                        AppendDeleteSystemFieldQueriesToBatch(SystemFields.BaseRevisionGuid, masterGroup, batch);
                    }
                }

                // System indexes and the link foreign key are built only for a newly created
                // table. The existing-table branch adds neither of them here.
                ParameterGroupIndexesBuilder.BuildSystemIndexes(Database, group, batch);
                BuildLinkForeignKey(groups, group, batch);
            }
            else
            {
                // This is the only path that uses importContext.
                BuildUpdateGroupTableQueries(group, batch, batches, importContext);
            }

            // This runs after either branch. Its own guards decide whether a logging query is
            // queued at all.
            CreateOrModifyLoggingTable(group, batch);
        }

        /// <summary>
        /// Returns without queuing anything for groups marked NeedRegenerate or groups with LogData
        /// off. For an existing log table, the only possible change is adding a nullable Guid
        /// LinkGuid column. That happens only when dates are supported and the column is missing. A
        /// missing log table is created, with date support chosen by the hierarchy type.
        /// </summary>
        private void CreateOrModifyLoggingTable(ParameterGroup group, Batch batch)
        {
            if (group.ActivityStatus == GroupActivityStatus.NeedRegenerate)
            {
                return;
            }

            if (group.LogData)
            {
                // Only the Complex hierarchy type gives true. Every other value, through the
                // default arm, gives false.
                var supportsDates = group.HierarchyType switch
                {
                    ParameterGroupHierarchyType.Complex => true,
                    _ => false,
                };

                var tableExists = _tablesCache.CheckTableExists(Database, group.LogDataTableName);
                if (tableExists)
                {
                    var columnExists = _columnsCache.CheckColumnExists(Database, group.LogDataTableName, Fields.DataLog.LinkGuid);
                    // Example: an existing log table of a non-Complex group without LinkGuid gets
                    // no query, because supportsDates is false.
                    if (supportsDates && !columnExists)
                    {
                        // The column is nullable, so rows already in the log table need no value
                        // for it.
                        var logDataFieldInfo = new FieldInfo
                        {
                            Name = Fields.DataLog.LinkGuid.EnumToString(),
                            Type = ParameterTypeId.Guid,
                            Nullable = true,
                        };

                        batch.AddQuery(new AlterFieldQueryBuilder(group.LogDataTableName, logDataFieldInfo, Database));
                    }
                }
                else
                {
                    // A new log table is created with LogEventSource.Tenant as its source and with
                    // the same supportsDates flag used above.
                    var logDataTable = CreateLogTables.CreateLogTable(LogEventSource.Tenant, group.LogDataTableName, supportsDates, Database);
                    batch.AddQuery(logDataTable);
                }
            }
        }

        /// <summary>
        /// The value to match is parsed from the string default of ParameterTypeId.Int. If that
        /// default were not a numeric string, int.Parse would throw before any query was built.
        /// </summary>
        private void InitializeEmptyOwnerFields(ParameterGroup group)
        {
            // Rows whose OwnerID still holds the integer default get their AuthorID copied into
            // it. This runs directly, outside any batch.
            UpdateQueryBuilder.Create(group, Database)
                .WithTerm(SystemFields.OwnerID, OperationType.Equal, int.Parse(ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Int)))
                .SetFieldValue(SystemFields.OwnerID, Field(SystemFields.AuthorID))
                .ExecuteNonQuery();
        }

        /// <summary>
        /// Reads the default structure type id through a new StructureTypesGateway that shares this
        /// Database and Session. It then queues a non-indexed int StructureTypeId column, passing
        /// the id as the value string; for example, id 3 is passed as "3".
        /// </summary>
        internal void AddStructureTypeField(ParameterGroup group, Batch batch)
        {
            int structureTypeId = new StructureTypesGateway(Database, Session).GetDefaultStructureTypeId();
            AppendCreateSystemIntNotIndexedFieldQueriesToBatch(SystemFields.StructureTypeId, group, batch, structureTypeId.ToString());
        }

        /// <summary>
        /// Queues two queries. The first drops the objects tied to the column, and the second drops
        /// the column itself. The objects query is added first, so the dependent objects come
        /// before the column in the batch.
        /// </summary>
        private void RemoveSystemField(ParameterGroup group, SystemFields field, Batch batch)
        {
            DropColumnObjectsQuery dropColumnObjectQuery = new DropColumnObjectsQuery(group.TableName, field.EnumToString(), Database);
            dropColumnObjectQuery.SetQueryName("C73B0492-6214-4485-8E65-C2DCA5D9972C");
            batch.AddQuery(dropColumnObjectQuery);

            DropFieldQueryBuilder dropFieldBuilder = new DropFieldQueryBuilder(group.TableName, Field(field), Database);
            batch.AddQuery(dropFieldBuilder);
        }

        /// <summary>
        /// Builds one update for each reference class of the group. Each update sets MasterGuid to
        /// the row's own Guid. It sets MasterVersion to the class's first revision name when
        /// RevisionId is at least 1, and to the empty-string value otherwise. All updates go into a
        /// local batch that is executed at the end, so nothing is added to a caller's batch. With
        /// no classes, the batch is still executed but holds no queries.
        /// </summary>
        private void InitializeEmptyRevisionsFields(ParameterGroup group)
        {
            Batch batch = new Batch(Database);
            var classesGateway = new ClassesGateway(this);
            var allClasses = classesGateway.GetReferenceClasses(group.Key.Id, false, false);

            foreach (ClassObject domainClass in allClasses.Classes)
            {
                string initialValuesRevisionName = RevisionsGateway.GetFirstRevisionName(domainClass);

                var updateQuery = UpdateQueryBuilder.Create(group, Database)
                    .SetFieldValue(SystemFields.MasterGuid, Field(SystemFields.Guid));

                // The revision name is a literal, so it is escaped (true). The Else branch uses
                // the database's empty-string value.
                CaseField revisionTemplate = BuildCaseField(updateQuery, initialValuesRevisionName, true, Database.ValuesManager.EmptyStringValue);

                updateQuery.SetFieldValue(SystemFields.MasterVersion, revisionTemplate);

                // Only the Nomenclature group also rewrites its object parameter. If the parameter
                // found through _objectField is missing, that step is skipped.
                if (group.Key.Guid == SystemParameterGroups.Nomenclature)
                {
                    var objectParameter = group.Parameters.Find(_objectField);

                    if (!(objectParameter is null))
                    {
                        string objectValue = GetObjectParameterValueWithRevision(objectParameter, initialValuesRevisionName);
                        // escapeThenValue is false because objectValue is already an SQL
                        // expression with its literals escaped. The Else branch writes the column
                        // back to itself, so rows with RevisionId below 1 keep their value.
                        CaseField objectTemplate = BuildCaseField(updateQuery, objectValue, false, updateQuery.Field(objectParameter));

                        updateQuery.SetFieldValue(objectParameter, objectTemplate);
                    }
                }

                // Each update is limited to rows of one class, with the WhenIsNull condition on
                // MasterVersion added as well.
                updateQuery.WithTerm(SystemFields.ClassGuid, OperationType.Equal, domainClass.Key.Id)
                    .WhenIsNull(SystemFields.MasterVersion);

                batch.AddQuery(updateQuery);
            }

            batch.Execute();

            // Local helper that builds CASE WHEN RevisionId >= 1 THEN thenValue ELSE elseValue on
            // the given query. escapeThenValue chooses whether thenValue is escaped as a literal
            // or passed through as an expression.
            CaseField BuildCaseField(FieldValuesQueryBuilder updateQuery, string thenValue, bool escapeThenValue, string elseValue)
            {
                var caseField = CaseFieldBuilder.BuildTemplate(updateQuery);

                caseField.When(new Term(updateQuery.Field(SystemFields.RevisionId),
                        OperationType.GreaterThanOrEqual, 1)).Then(thenValue, escapeThenValue)
                    .Else(elseValue);

                return caseField;
            }
        }

        /// <summary>
        /// Joins three parts with SysFunc.Concat: the parameter's column, the escaped
        /// _objectFieldSeparator and the escaped revision name. Only the column reference is left
        /// unescaped, so the result is an expression that depends on each row's value.
        /// </summary>
        private string GetObjectParameterValueWithRevision(ParameterInfo objectParameter, string revisionName)
        {
            return SysFunc.Concat(new string[] {
                                    Field(objectParameter),
                                    (string)Database.Escape(_objectFieldSeparator),
                                    (string)Database.Escape(revisionName) });
        }

        /// <summary>
        /// Loads only the group's unique indexes. It adds the id held in revisionIdParameterId when
        /// SupportsRevisions is set, and removes it otherwise. An index is saved only when it
        /// actually changed, so running again with the same flag saves nothing. Added entries have
        /// CheckDefaultValue set to true.
        /// </summary>
        private void UpdateRevisionsUniqueIndexes(ParameterGroup group)
        {
            IndexesGateway indexesGateway = new IndexesGateway(this);

            List<Index> indexes = indexesGateway.GetGroupIndexes(group.Key.Id).Where(i => i.UniqueKey).ToList();

            int revisionIdParameterId = -31;
            
            foreach (Index index in indexes)
            {
                bool indexUpdated = group.SupportsRevisions
                    ? AddFieldToUniqueIndex(index, revisionIdParameterId, true)
                    : DropFieldFromUniqueIndex(index, revisionIdParameterId);

                if (indexUpdated)
                {
                    indexesGateway.SaveIndex(index, null);
                }
            }
        }

        /// <summary>
        /// Works the same way as the revision variant, using the id held in
        /// designIterationParameterId and the SupportsDesignContexts flag. Added entries have
        /// CheckDefaultValue set to false.
        /// </summary>
        private void UpdateContextsUniqueIndexes(ParameterGroup group)
        {
            IndexesGateway indexesGateway = new IndexesGateway(this);

            List<Index> indexes = indexesGateway.GetGroupIndexes(group.Key.Id).Where(i => i.UniqueKey).ToList();

            int designIterationParameterId = -41;

            foreach (Index index in indexes)
            {
                bool indexUpdated = group.SupportsDesignContexts
                    ? AddFieldToUniqueIndex(index, designIterationParameterId, false)
                    : DropFieldFromUniqueIndex(index, designIterationParameterId);

                if (indexUpdated)
                {
                    indexesGateway.SaveIndex(index, null);
                }
            }
        }

        /// <summary>
        /// Queues deletes for rows whose DesignIteration is not 0. One delete targets the group's
        /// table. A second targets the ApplicabilityInProducts rows whose ReferenceGuid equals this
        /// group's Guid. Nothing is queued when the table is missing, no hierarchy group is found,
        /// or the DesignIteration column is absent.
        /// </summary>
        private void RemoveDesignContextsChanges(ParameterGroup group, Batch batch)
        {
            if (!_tablesCache.CheckTableExists(Database, group.TableName))
            {
                return;
            }

            // For Complex groups, the code switches to the group returned by GetHierarchyGroup.
            // The table check above used the original group's table, while the checks and deletes
            // below use the replacement's table and Guid.
            if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
            {
                group = GetHierarchyGroup(group.Key.Id, false);
            }

            if (group is null)
            {
                return;
            }

            if (!_columnsCache.CheckColumnExists(Database, group.TableName, SystemFields.DesignIteration))
            {
                return;
            }

            batch.AddQuery(DeleteQueryBuilder.Create(Table(group.TableName), Database)
                .WithTerm(SystemFields.DesignIteration, OperationType.NotEqual, 0));

            // Through the null-conditional, a missing ApplicabilityInProducts group or a missing
            // ReferenceGuid parameter leaves infoParameter null, and the second delete is then
            // skipped.
            var applicabilityInProductGroup = GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts, true, true, true, true);
            var infoParameter = applicabilityInProductGroup?.Parameters.Find("ReferenceGuid");

            if (!(infoParameter is null))
            {
                batch.AddQuery(DeleteQueryBuilder.Create(applicabilityInProductGroup, Database)
                .WithTerm(infoParameter, OperationType.Equal, Database.Escape(group.Key.Guid))
                .WithTerm(SystemFields.DesignIteration, OperationType.NotEqual, 0));
            }
        }

        /// <summary>
        /// Returns false without changing anything when the id is already in the index, so no
        /// duplicate entries are added. Otherwise it appends a new entry and returns true, which
        /// tells the caller to save.
        /// </summary>
        private static bool AddFieldToUniqueIndex(Index index, int parameterId, bool checkDefaultValue)
        {
            if (index.Parameters.Any(p => p.ParameterId == parameterId))
            {
                return false;
            }

            var revisionIdParameter = new IndexParameter
            {
                ParameterId = parameterId,
                CheckDefaultValue = checkDefaultValue
            };

            index.Parameters.Add(revisionIdParameter);

            return true;
        }

        /// <summary>
        /// Returns true only when an entry with the id was found and Remove succeeded. Only the
        /// first matching entry is removed.
        /// </summary>
        private static bool DropFieldFromUniqueIndex(Index index, int parameterId)
        {
            var revisionIdParameter = index.Parameters.FirstOrDefault(p => p.ParameterId == parameterId);

            return !(revisionIdParameter is null) && index.Parameters.Remove(revisionIdParameter);
        }

        #endregion Private Methods

        #region Internal Methods

        /// <summary>
        /// The caller decides through tableExists whether the table is created, because the table
        /// is not looked up here. A new table gets int link columns that are non-null with default
        /// 0, and a nullable NVarChar Context. An existing table is only altered for the flagged
        /// column sets; if neither flag is set, nothing is queued.
        /// </summary>
        internal void ActivateReferenceGroupStandardLinksTable(ParameterGroup group, Batch batch, bool tableExists, bool initializeDesktopFields, bool initializeDirectionFields)
        {
            if (!tableExists)
            {
                // Создаем таблицу
                CreateTableQueryBuilder table = new CreateTableQueryBuilder(Table(group), Database);

                table.AddField(LinkSystemFields.MasterID, ParameterTypeId.Int, -1, false, "0");
                table.AddField(LinkSystemFields.MasterVersion, ParameterTypeId.Int, -1, false, "0");
                table.AddField(LinkSystemFields.SlaveID, ParameterTypeId.Int, -1, false, "0");
                table.AddField(LinkSystemFields.SlaveVersion, ParameterTypeId.Int, -1, false, "0");
                table.AddField(LinkSystemFields.QuantityDescriptor, ParameterTypeId.Int, -1, false, "0");
                table.AddField(LinkSystemFields.LinkDescriptor, ParameterTypeId.Int, -1, false, "0");
                table.AddField(LinkSystemFields.Context, ParameterTypeId.NVarChar, -1, true);

                // The link readers' terms name the client-view and changelist columns on every link table.
                table.AddField(LinkSystemFields.AddedClientViewID, ParameterTypeId.Int, -1, false, "0");
                table.AddField(LinkSystemFields.DeletedClientViewID, ParameterTypeId.Int, -1, false, "0");
                table.AddField(LinkSystemFields.CreatedChangelistID, ParameterTypeId.Int, -1, false, "0");
                table.AddField(LinkSystemFields.DeletedChangelistID, ParameterTypeId.Int, -1, false, "0");

                if (group.IsAsymmetricLink)
                {
                    table.AddField(LinkSystemFields.Direction, ParameterTypeId.Int, -1, false, "0");
                }

                // The key always holds the six base link columns. Desktop groups add both
                // client-view ids, and asymmetric links add Direction. Example: an asymmetric
                // group without desktop support gets seven key columns. Context and the changelist
                // columns are never part of the key.
                List<Enum> fields = new List<Enum>()
                {
                    LinkSystemFields.MasterID, LinkSystemFields.MasterVersion,
                    LinkSystemFields.SlaveID, LinkSystemFields.SlaveVersion,
                    LinkSystemFields.QuantityDescriptor, LinkSystemFields.LinkDescriptor
                };

                if (group.SupportsDesktop)
                {
                    fields.Add(LinkSystemFields.AddedClientViewID);
                    fields.Add(LinkSystemFields.DeletedClientViewID);
                }

                if (group.IsAsymmetricLink)
                {
                    fields.Add(LinkSystemFields.Direction);
                }

                // The constraint name comes from the server type, the server version, the table
                // name, the group id and the "PK_" prefix.
                string primaryKeyConstraintName = DbSystemObjectsNameFactory.PrimaryKey(DatabaseServer, Database.ServerVersion,
                    group.TableName, group.Key.Id, "PK_");

                table.SetPrimaryKey(Constraint(primaryKeyConstraintName), fields.ToArray());

                batch.AddQuery(table);
            }
            else if (initializeDirectionFields | initializeDesktopFields)
            {
                // For an existing table, each flagged column gets an AlterFieldQueryBuilder with
                // int type and default "0", added in the order the flags are checked here.
                if (initializeDesktopFields)
                {
                    AlterFieldQueryBuilder alterMasterField = new AlterFieldQueryBuilder(group.TableName, LinkSystemFields.AddedClientViewID, ParameterTypeId.Int, Database)
                    {
                        DefaultValue = "0",
                        QueryName = "ActivateReferenceGroupStandardLinksTable_AlterMasterVersion"
                    };

                    batch.AddQuery(alterMasterField);

                    AlterFieldQueryBuilder alterSlaveField = new AlterFieldQueryBuilder(group.TableName, LinkSystemFields.DeletedClientViewID, ParameterTypeId.Int, Database)
                    {
                        DefaultValue = "0",
                        QueryName = "ActivateReferenceGroupStandardLinksTable_AlterSlaveVersion"
                    };

                    batch.AddQuery(alterSlaveField);
                }

                if (initializeDirectionFields)
                {
                    AlterFieldQueryBuilder alterDirectionField = new AlterFieldQueryBuilder(group.TableName, LinkSystemFields.Direction, ParameterTypeId.Int, Database)
                    {
                        DefaultValue = "0",
                        QueryName = "ActivateReferenceGroupStandardLinksTable_AlterDirection"
                    };

                    batch.AddQuery(alterDirectionField);
                }
            }
        }

        /// <summary>
        /// Returns false unless the server is Oracle, the group is a table and the table exists. A
        /// caller that already knows whether the table exists can pass tableExist and skip the
        /// cache; a null value falls back to _tablesCache. When it succeeds, it recreates the
        /// triggers for Id with the "SQ_" prefix and for IterationId with the "SQI_" prefix, and
        /// returns true.
        /// </summary>
        internal bool TryFixOracleSequenceTriggers(ParameterGroup group, bool? tableExist = default)
        {
            string tableName = group.TableName;
            if (DatabaseServer != DatabaseServerType.Oracle || !group.IsTable)
            {
                return false;
            }

            if (tableExist.HasValue)
            {
                if (!tableExist.Value)
                {
                    return false;
                }
            }
            else if (!_tablesCache.CheckTableExists(Database, tableName))
            {
                return false;
            }

            SequencesManager.RecreateOracleSequenceTrigger(Database, tableName, Field(SystemFields.Id), true, "SQ_", false);
            SequencesManager.RecreateOracleSequenceTrigger(Database, tableName, Field(SystemFields.IterationId), false, "SQI_", false);

            return true;
        }
        #endregion Internal Methods
    }
}
