/*
 * Builds batches of schema changes that add or remove a normalized form of table-stored
 * parameters, where the normalized value is the source column with null replaced by the
 * empty-string value, then trimmed and upper-cased. With virtual column support, normalizing adds
 * a computed column and an index on it. With only expression indexes, an index on the expression
 * itself is created instead. A parameter is normalized only if it belongs to a unique index of its
 * group; otherwise its stored NormalizedFieldName is cleared. Denormalizing drops indexes, SQL
 * Server statistics and computed columns, trying both generated name variants. Existence checks go
 * through shared static caches, and lookups such as the unique-index test run immediately while
 * the schema batches are only built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// All database access goes through the Database and session held by the Gateway base class;
    /// new ParameterGroupsGateway instances are created from this one when group metadata is
    /// needed.
    /// </summary>
    internal class NormalizedParametersGateway : Gateway
    {
        public NormalizedParametersGateway(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        /// <summary>
        /// Used below as new ParameterGroupsGateway(this), so helper gateways work through the same
        /// Database as the caller.
        /// </summary>
        public NormalizedParametersGateway(Gateway gateway)
            : base(gateway)
        {
        }

        /// <summary>
        /// Each existing normalizable parameter takes one of three paths. If it is in a unique
        /// index and its normalized column already exists, only its index is rebuilt. If it is in a
        /// unique index but has no such column, the full normalization batch is added. If it is in
        /// no unique index, its stored name is cleared. Queries accumulate in one batch in
        /// iteration order.
        /// </summary>
        public Batch GetNormalizeAllGroupsParametersBatch()
        {
            var batch = new Batch(Database);

            foreach (var parameterDescription in GetExistentNormalizableParameters())
            {
                var group = parameterDescription.group;
                var parameter = parameterDescription.parameter;

                var groupId = group.Key.Id;
                var parameterId = parameter.Key.Id;
                var tableName = group.TableName;

                // This executes a SELECT for every parameter right away, so building the batch
                // already touches the database once per parameter.
                if (CheckParameterIsInUniqueIndex(groupId, parameterId))
                {
                    var normalizedFieldName = parameter.NormalizedFieldName;
                    if (!string.IsNullOrEmpty(normalizedFieldName) &&
                        _columnsCache.CheckColumnExists(Database, tableName, normalizedFieldName))
                    {
                        // Если код, заполняющий нормализованные поля ещё не был испольнен,
                        // то могут оказаться записанные в нормализованное поле некорректные значения,
                        // поэтому мы пересоздаем индекс, добавляя в начало "гарантирующий" набор
                        var indexName = parameter.GetNormalizedIndexName(true);
                        // The drop has to come before the create. The create is built with
                        // SkipCreateIfIndexExists, so without the drop an existing index would be
                        // kept unchanged.
                        batch.AddQuery(new DropIndexQueryBuilder(tableName, indexName, false, Database));
                        batch.AddQuery(BuildAddNormalizedParameterIndexQuery(group, parameter));
                    }
                    else
                    {
                        // Going through the id overload re-reads the parameter from
                        // ParameterInfoCache and checks the source column again before anything is
                        // added.
                        batch.AddBatch(BuildNormalizeParameterBatch(groupId, parameterId));
                    }
                }
                else
                {
                    AddClearNormalizedFieldNameQuery(batch, parameter);
                }
            }

            return batch;
        }

        /// <summary>
        /// Достаём с сервера все существующие параметры, для которых можно провести нормализацию.
        /// Нормализуемыми параметрами считаем те параметры, которые имеются в пользовательских таблицах (т.е. не Constraints и не Servant),
        /// у которых тип простой, которые имеются на сервере (т.е. имеются у существующих в пользовательских таблицах колонок),
        /// и к типу которых можно применять вычисляемые колонки (например, тип Constant к вычисляемым колонкам применять нельзя).
        /// </summary>
        private List<(ParameterGroup group, ParameterInfo parameter)> GetExistentNormalizableParameters()
        {
            var parametersGateway = new ParameterGroupsGateway(this);
            // A group passes only if it is of type Table or TableOneToMany and has at least one
            // parameter. The ?? true treats a null Parameters list as empty, so such groups are
            // excluded.
            var normalizableParameterGroups = parametersGateway.GetAllParameterGroups(true, false, true).Where(x =>
            {
                var groupType = x.GroupType;
                var groupSupported = groupType == ParameterGroupType.Table || groupType == ParameterGroupType.TableOneToMany;
                return groupSupported && !(x.Parameters?.IsNullOrEmpty() ?? true);
            });


            List<(ParameterGroup group, ParameterInfo parameter)> result = new();

            foreach (var group in normalizableParameterGroups)
            {
                string tableName = group.TableName;
                // Groups whose table is missing on the server contribute nothing, even if their
                // metadata lists normalizable parameters.
                if (!_tables.CheckTableExists(Database, tableName))
                    continue;

                // Existence is tested on FieldName, the source column, not on the normalized
                // column. A parameter whose own column is absent is never returned.
                group.Parameters.Where(x => x.CanBeNormalized && _columnsCache.CheckColumnExists(Database, tableName, x.FieldName)).
                    Select(x => (group: group, parameter: x)).
                    ForEach(result.Add);
            }


            return result;
        }

        /// <summary>
        /// Does nothing when no name is stored, so only parameters that still carry a
        /// NormalizedFieldName produce an UPDATE. The update matches on both the primary key and
        /// the group id.
        /// </summary>
        private void AddClearNormalizedFieldNameQuery(Batch batch, ParameterInfo parameter)
        {
            if (string.IsNullOrEmpty(parameter.NormalizedFieldName))
            {
                return;
            }

            // Если мы не можем кооректно создать нормализованный параметр, мы должны обнулить NormalizedFieldName.
            // Иначе, мы пропустим этот параметр в тот момент, когда будем пытаться нормализовать связанные параметры.
            var updateQuery = UpdateQueryBuilder.Create<SystemTables>(SystemTables.Parameters, Database)
                .SetFieldValue(Fields.Parameters.NormalizedFieldName, null)
                .WithTerm(Fields.Parameters.PK, OperationType.Equal, parameter.Key.Id)
                .WithTerm(Fields.Parameters.GroupID, OperationType.Equal, parameter.GroupId);
            batch.AddQuery(updateQuery);
        }

        /// <summary>
        /// All three public checks funnel into InternalNormalizationAllowed. The flag selects the
        /// normalize (true) or denormalize (false) rule, and cloneConnection is forwarded only to
        /// the column-existence checks.
        /// </summary>
        public bool CanNormalizeParameter(int groupId, int parameterId, bool cloneConnection)
        {
            return InternalNormalizationAllowed(groupId, parameterId, true, cloneConnection);
        }

        public bool CanDenormalizeParameter(int groupId, int parameterId, bool cloneConnection)
        {
            return InternalNormalizationAllowed(groupId, parameterId, false, cloneConnection);
        }


        public bool CanDenormalizeParameter(ParameterInfo parameterInfo, bool cloneConnection)
        {
            return InternalNormalizationAllowed(parameterInfo, false, cloneConnection);
        }

        /// <summary>
        /// A zero group id or a non-positive parameter id yields false without a cache lookup.
        /// Beyond this check groupId is not used: the group is later taken from
        /// parameterInfo.GroupId.
        /// </summary>
        private bool InternalNormalizationAllowed(int groupId, int parameterId, bool checkNormalization, bool cloneConnection)
        {
            if (groupId == 0 || parameterId <= 0)
            {
                return false;
            }

            var parameterInfo = ParameterInfoCache.Find(parameterId);
            return InternalNormalizationAllowed(parameterInfo, checkNormalization, cloneConnection);
        }

        /// <summary>
        /// Rejections happen in a fixed order: unsupported feature, unknown parameter, a non-empty
        /// CertificateGuid or a non-Standard type, then a missing group. Each of these returns
        /// false before any column is checked.
        /// </summary>
        private bool InternalNormalizationAllowed(ParameterInfo parameterInfo, bool checkNormalization, bool cloneConnection)
        {
            var features = Database.Features;

            if (!features.SupportsFieldNormalization)
            {
                return false;
            }

            if (parameterInfo == null)
            {
                return false;
            }

            if (parameterInfo.CertificateGuid != Guid.Empty || parameterInfo.ParameterInfoType != ParameterInfoType.Standard)
            {
                return false;
            }

            var parametersGateway = new ParameterGroupsGateway(this);
            var groupInfo = parametersGateway.GetParameterGroup(parameterInfo.GroupId, false, true, true);
            if (groupInfo == null)
            {
                return false;
            }

            var parameterCanBeNormalized = parameterInfo.CanBeNormalized;
            var columnExists = _columnsCache.CheckColumnExists(Database, groupInfo.TableName, parameterInfo.FieldName, cloneConnection);

            // For normalization the answer is just CanBeNormalized combined with the existence of
            // the source column.
            if (checkNormalization)
            {
                return parameterCanBeNormalized && columnExists;
            }

            // For denormalization on servers without virtual columns, the answer depends only on
            // expression-index support. Parameter flags and columns are not consulted in that
            // case.
            if (!features.IsSupported_VirtualColumns)
            {
                return features.IsSupported_IndexesOnExpressions;
            }

            var normalizedFieldName = parameterInfo.GetNormalizedFieldName(false);
            var oldNormalizedFieldName = parameterInfo.GetNormalizedFieldName(true);
            var tableName = groupInfo.TableName;

            // With virtual columns, the result is true only if the parameter is normalizable, its
            // source column exists, and a normalized column exists. That column is the stored
            // NormalizedFieldName, else GetNormalizedFieldName(false), else
            // GetNormalizedFieldName(true). Example: no stored name, the false-variant column
            // absent and the true-variant column present gives true.
            if (parameterCanBeNormalized && columnExists)
            {
                if (string.IsNullOrEmpty(parameterInfo.NormalizedFieldName) ||
                    !_columnsCache.CheckColumnExists(Database, groupInfo.TableName, parameterInfo.NormalizedFieldName, cloneConnection))
                {
                    if (!_columnsCache.CheckColumnExists(Database, tableName, normalizedFieldName, cloneConnection))
                    {
                        return _columnsCache.CheckColumnExists(Database, tableName, oldNormalizedFieldName, cloneConnection);
                    }
                }

                return true;
            }
            return false; 
        }

        /// <summary> Проверяем, что параметр есть в наборе для уникальности
        /// </summary>
        /// <param name="groupId">Идентификатор группы параметров</param>
        /// <param name="parameterId">Идентификатор параметра</param>
        public bool CheckParameterIsInUniqueIndex(int groupId, int parameterId)
        {
            // The query selects the matching ParameterID itself, so with positive parameter ids a
            // found row makes the result greater than zero.
            return BuildCheckParameterIsInUniqueIndexQuery(groupId, parameterId).ExecuteInt() > 0;
        }

        /// <summary>
        /// Строим выражение для получения нормализованного параметра
        /// </summary>
        public static string BuildNormalizedParameterExpression(DatabaseGateway database, ParameterInfo parameterInfo)
        {
            // The parameter's FieldName is first mapped through Database.Naming, so the expression
            // refers to the column as the server names it.
            return BuildNormalizedValueExpression(database, database.Naming.GetFieldName(parameterInfo.FieldName));
        }

        /// <summary>
        /// Строим выражение для получения нормализованного значения
        /// </summary>
        public static string BuildNormalizedValueExpression(DatabaseGateway database, string value)
        {
            // The functions wrap one another in this order, giving Upper(Trim(IsNull(value,
            // empty))) in the server's own syntax. Replacing null first means Trim and Upper never
            // receive null. For example, ' abc ' becomes 'ABC'.
            SystemFunctions sf = database.SystemFunctions;
            var result = sf.IsNull(value, database.ValuesManager.EmptyStringValue); // предотвращаем ошибку, когда value == null
            result = sf.Trim(result);
            result = sf.Upper(result);
            return result;
        }

        /// <summary>
        /// Сгенерировать запрос создания нормализованных индексов для группы параметров
        /// </summary>
        public Batch BuildNormalizeGroupParametersBatch(ParameterGroup parameterGroup)
        {
            #region Проверка

            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
            Batch batch = new Batch(Database);
            var groupType = parameterGroup.GroupType;
            // One-to-many groups are skipped here; they are handled only below as instance groups
            // of their master, where the unique-index check uses the master's id.
            if (groupType == ParameterGroupType.TableOneToMany)
            {
                return batch;
            }

            var databaseFeatures = Database.Features;
            if (!databaseFeatures.SupportsFieldNormalization)
            {
                return batch;
            }
            #endregion

            BuildNormalizeGroupParametersBatchCore(batch, parameterGroup);

            var parametersGateway = new ParameterGroupsGateway(this);
            // Instance groups are looked up by type TableOneToMany and the master group's id, and
            // each one is normalized against its own table.
            var instanceGroups = parametersGateway.GetParameterGroups(ParameterGroupType.TableOneToMany, parameterGroup.Key.Id, false, true).Cast<ParameterGroup>();
            foreach (var instanceGroup in instanceGroups)
            {
                BuildNormalizeGroupParametersBatchCore(batch, instanceGroup, parameterGroup);
            }

            return batch;
        }

        /// <summary>
        /// When masterGroup is given, uniqueness is checked against the master group's indexes,
        /// while the normalization batch is built for the instance group's own id and table.
        /// </summary>
        private void BuildNormalizeGroupParametersBatchCore(Batch batch, ParameterGroup parameterGroup, ParameterGroup masterGroup = null)
        {
            var normalizableParameters = parameterGroup.Parameters?.Where(x => x.CanBeNormalized);
            if (normalizableParameters.IsNullOrEmpty())
            {
                return;
            }
            foreach (var parameter in normalizableParameters)
            {
                var groupId = parameterGroup.Key.Id;
                var parameterId = parameter.Key.Id;
                // The id passed for the uniqueness test switches to the master's id, because
                // instance groups are checked against the indexes defined on their master.
                if (CheckParameterIsInUniqueIndex(masterGroup == null ? groupId : masterGroup.Key.Id, parameterId))
                {
                    batch.AddBatch(BuildNormalizeParameterBatch(groupId, parameterId));
                }
                else
                {
                    AddClearNormalizedFieldNameQuery(batch, parameter);
                }
            }
        }

        /// <summary>
        /// Unlike the normalize counterpart, this does not skip one-to-many groups. It also picks
        /// parameters that are not normalizable but have computed columns built on their field.
        /// </summary>
        public Batch BuildDenormalizeGroupParametersBatch(ParameterGroup parameterGroup)
        {
            #region Проверка

            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
            Batch batch = new Batch(Database);
            var databaseFeatures = Database.Features;
            if (!databaseFeatures.SupportsFieldNormalization)
            {
                return batch;
            }
            #endregion

            // Computed columns are read once per table and shared by every parameter's batch. The
            // map goes from a source column name to the names of the computed columns that use it.
            var computedColumns = FindComputedColumns(parameterGroup.TableName);

            foreach (var parameter in parameterGroup.Parameters.Where(parameter => parameter.CanBeNormalized || computedColumns.ContainsKey(parameter.FieldName)))
            {
                batch.AddBatch(BuildDenormalizeParameterBatch(parameterGroup.Key.Id, parameter.Key.Id, computedColumns));
            }

            return batch;
        }

        public Batch BuildNormalizeParameterBatch(int groupId, int parameterId)
        {
            var parameterInfo = ParameterInfoCache.Find(parameterId);
            return BuildNormalizeParameterBatch(groupId, parameterInfo, true);
        }

        /// <summary>
        /// With checkExistence false only the table must exist, not the source column. A group that
        /// cannot be loaded throws InvalidOperationException rather than returning an empty batch.
        /// </summary>
        public Batch BuildNormalizeParameterBatch(int groupId, ParameterInfo parameterInfo, bool checkExistence = true)
        {
            #region Проверка

            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
            Batch batch = new Batch(Database);
            var databaseFeatures = Database.Features;
            if (!databaseFeatures.SupportsFieldNormalization || !parameterInfo.CanBeNormalized)
            {
                return batch;
            }
            #endregion

            var parameterGroup = new ParameterGroupsGateway(this).GetParameterGroup(groupId, true, true, true) ??
                throw new InvalidOperationException("GetParameterGroup");
            string tableName = parameterGroup.TableName;
            bool tableExists = _tables.CheckTableExists(Database, tableName);

            if (!tableExists ||
                checkExistence && !_columnsCache.CheckColumnExists(Database, tableName, parameterInfo.FieldName))
            {
                return batch;
            }

            // Генерируем имя, на случай, если оно ещё не было сгенерировано
            parameterInfo.NormalizedFieldName = parameterInfo.GetNormalizedFieldName(true);


            // Both builders read the NormalizedFieldName assigned just above, so that assignment
            // must stay before them.
            var createIndexQuery = BuildAddNormalizedParameterIndexQuery(parameterGroup, parameterInfo);
            var alterFieldQuery = BuildAddNormalizedParameterQuery(parameterGroup, parameterInfo);

            // сначала создаём, если это возможно колонку и после индексируем её, если это возможно
            if (alterFieldQuery != null)
            {
                // The column must exist before the index that covers it, so the ALTER is queued
                // first.
                batch.AddQuery(alterFieldQuery);
                if (createIndexQuery != null)
                {
                    batch.AddQuery(createIndexQuery);
                }
            }
            else
            {
                // пытаемся обойтись без колонки, используя выражение в индексе
                batch.AddQuery(createIndexQuery);
            }

            if (!batch.IsEmpty)
            {
                // The generated name is written back to the system Parameters table only when
                // virtual columns are supported, that is, when a real column was created. In
                // expression-index mode the stored value is left unchanged.
                if (databaseFeatures.IsSupported_VirtualColumns)
                {
                    batch.AddQuery(BuildUpdateNormalizedFieldNameQuery(parameterInfo.Key.Id, parameterInfo.NormalizedFieldName));
                }
            }

            return batch;
        }

        /// <summary>
        /// Unlike the clear query, this update matches only on the parameter's primary key. The
        /// name is passed through Escape before being set.
        /// </summary>
        private UpdateQueryBuilder BuildUpdateNormalizedFieldNameQuery(int parameterId, string normalizedFieldName)
        {
            var updateQueryBuilder = UpdateQueryBuilder.Create<SystemTables>(SystemTables.Parameters, Database)
                .WithTerm(Fields.Parameters.PK, OperationType.Equal, parameterId);
            updateQueryBuilder.SetFieldValue(Fields.Parameters.NormalizedFieldName, updateQueryBuilder.Escape(normalizedFieldName));
            return updateQueryBuilder;
        }

        /// <summary>
        /// Returns null on servers without virtual columns, which sends
        /// BuildNormalizeParameterBatch into its index-only branch. The computed column takes the
        /// parameter's RealParameterType.
        /// </summary>
        private AlterFieldQueryBuilder? BuildAddNormalizedParameterQuery(ParameterGroup parameterGroup, ParameterInfo parameterInfo)
        {
            if (Database.Features.IsSupported_VirtualColumns)
            {
                string? expression = BuildNormalizedParameterExpression(Database, parameterInfo);
                if (expression != null)
                    return new AlterFieldQueryBuilder(parameterGroup.TableName, parameterInfo.NormalizedFieldName, parameterInfo.RealParameterType, Database, expression);
            }
            return null;
        }

        private CreateIndexQueryBuilder BuildAddNormalizedParameterIndexQuery(ParameterGroup parameterGroup, ParameterInfo parameterInfo)
        {
            var features = Database.Features;
            // The expression form is chosen only when expressions are supported and virtual
            // columns are not. Otherwise the index is built over the normalized column by name.
            if (features.IsSupported_IndexesOnExpressions && !features.IsSupported_VirtualColumns)
            {
                return BuildAddExpressionIndexQuery(parameterGroup, parameterInfo);
            }

            // SkipCreateIfIndexExists makes re-running the batch harmless for an existing index.
            // SetShowIndexExistsAssert(false) suppresses the assertion for that case.
            return CreateIndexQueryBuilder.Create(parameterInfo.GetNormalizedIndexName(true), parameterGroup.TableName, Database)
                .SetSkipCreateIfIndexExists(true)
                .SetShowIndexExistsAssert(false)
                .AddField(Database.Naming.GetFieldName(parameterInfo.NormalizedFieldName), "ASC", true, true);
        }

        private CreateIndexQueryBuilder BuildAddExpressionIndexQuery(ParameterGroup parameterGroup, ParameterInfo parameterInfo)
        {
            // Uses the same true-variant index name as the column-based index, so denormalization
            // finds either kind under one name.
            var indexName = parameterInfo.GetNormalizedIndexName(true);
            var expression = BuildNormalizedParameterExpression(Database, parameterInfo);
            return CreateIndexQueryBuilder.Create(indexName, parameterGroup.TableName, expression, Database)
                .SetSkipCreateIfIndexExists(true)
                .SetShowIndexExistsAssert(false);
        }

        public Batch BuildDenormalizeParameterBatch(int groupId, int parameterId, Dictionary<string, HashSet<string>> computedColumns = null)
        {
            var parameterInfo = ParameterInfoCache.Find(parameterId);
            return BuildDenormalizeParameterBatch(parameterInfo, computedColumns);
        }

        /// <summary>
        /// Returns null rather than an empty batch when normalization is unsupported.
        /// BuildDenormalizeGroupParametersBatch checks the same feature first and never reaches
        /// this case.
        /// </summary>
        public Batch BuildDenormalizeParameterBatch(ParameterInfo parameterInfo, Dictionary<string, HashSet<string>> computedColumns = null)
        {
            if (!Database.Features.SupportsFieldNormalization)
            {
                return null;
            }

            #region Проверка

            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
            var parametersGateway = new ParameterGroupsGateway(this);
            var parameterGroup = parametersGateway.GetParameterGroup(parameterInfo.GroupId, true, true, true);
            // The group is read by the parameter's own GroupId; a missing group throws here
            // instead of producing a batch.
            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);

            #endregion

            Batch batch = new Batch(Database);

            Batch deleteIndexBatch = BuildDeleteNormalizedParameterIndexBatch(parameterGroup, parameterInfo, computedColumns);
            Batch deleteColumnBatch = BuildDeleteNormalizedParameterBatch(parameterGroup.TableName, parameterInfo, computedColumns);

            // Index drops are placed before column drops, because the indexes depend on the
            // columns being removed.
            return batch.AddBatches(deleteIndexBatch, deleteColumnBatch);
        }

        /// <summary>
        /// Returns null when the table is missing. Otherwise it looks for the true-variant
        /// normalized name first, then the false variant, and returns an empty batch if neither
        /// column exists.
        /// </summary>
        private Batch BuildDeleteNormalizedParameterBatch(string tableName, ParameterInfo parameterInfo, Dictionary<string, HashSet<string>> computedColumns = null)
        {
            // Поскольку, из-за ошибок при нормализации могут оказаться столбцы, имя которых не соответствует
            // текущей версии программы, мы проверяем оба варианта имени нормализованного столбца

            #region Проверка

            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

            #endregion

            if (!_tables.CheckTableExists(Database, tableName))
            {
                return null;
            }


            Batch batch = new Batch(Database);

            var normalizedFieldName = parameterInfo.GetNormalizedFieldName(true);
            if (!_columnsCache.CheckColumnExists(Database, tableName, normalizedFieldName))
            {
                normalizedFieldName = parameterInfo.GetNormalizedFieldName(false);
                if (!_columnsCache.CheckColumnExists(Database, tableName, normalizedFieldName))
                {
                    return batch;
                }
            }

            // The in-memory NormalizedFieldName is overwritten with the name actually found, using
            // a case-sensitive comparison, so the drop below targets the existing column.
            if (string.IsNullOrEmpty(parameterInfo.NormalizedFieldName) || !string.Equals(parameterInfo.NormalizedFieldName, normalizedFieldName))
            {
                parameterInfo.NormalizedFieldName = normalizedFieldName;
            }

            if (Database.DatabaseServer == DatabaseServerType.SqlServer)
            {
                // On SQL Server, user-created statistics on the source column FieldName are
                // dropped first. The builder returns null when there are none, hence TryAddQuery.
                batch.TryAddQuery(BuildDropSqlServerColumnStatisticsQuery(Database, Database.Naming.GetTableName(tableName), parameterInfo.FieldName));
            }

            batch.AddQuery(new DropFieldQueryBuilder(tableName, parameterInfo.NormalizedFieldName, Database));

            // Any other computed columns built on the same source column are dropped as well. The
            // one just dropped is skipped by a case-insensitive name comparison.
            if (computedColumns != null && computedColumns.TryGetValue(parameterInfo.FieldName, out var columns))
            {
                foreach (var normalField in columns)
                {
                    if (!string.Equals(parameterInfo.NormalizedFieldName, normalField, StringComparison.OrdinalIgnoreCase))
                    {
                        batch.AddQuery(new DropFieldQueryBuilder(tableName, normalField, Database));
                    }
                }
            }

            return batch;
        }

        #region Шутка 

        /// <summary>
        /// Empty names add nothing. On every server except Oracle, the DropColumnObjects procedure
        /// is queued with escaped table and column names before the column itself is dropped.
        /// </summary>
        private void AddDropColumn(Batch batch, string tableName, string columnName)
        {
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(columnName))
            {
                return;
            }
            if (Database.DatabaseServer != DatabaseServerType.Oracle)
            {
                var drop = new StoredProcedureBuilder(StoredProcedures.DropColumnObjects, Database);
                drop.SetParameters(drop.Escape(tableName), drop.Escape(columnName));
                batch.AddQuery(drop);
            }

            batch.AddQuery(new DropFieldQueryBuilder(tableName, columnName, Database));
        }
        private void AddDropIndex(Batch batch, string tableName, string indexName)
        {
            if (!string.IsNullOrEmpty(indexName))
            {
                batch.AddQuery(new DropIndexQueryBuilder(tableName, indexName, false, Database));
            }
        }
        /// <summary>
        /// Drops every index the reader reports for the column, except one named exactly like the
        /// column (ignoring case). Only indexes the existence cache confirms are dropped.
        /// </summary>
        private void AddDropIndexes(Batch batch, string tableName, string columnName)
        {
            if (!string.IsNullOrEmpty(columnName))
            {
                foreach (var indexName in SelroLia.DOCs.Database.DatabaseObjects.TableColumnIndexesReader.GetColumnIndexes(Database, tableName, columnName))
                {
                    if (string.Compare(indexName, columnName, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        if (TableIndexExistsCache.Instance.CheckIndexExists(Database, tableName, indexName, true))
                            AddDropIndex(batch, tableName, indexName);
                    }
                }
            }
        }
        /// <summary>
        /// Tries the true-variant index name under both cache flags, then the false variant under
        /// flag true only. It then drops indexes and the column for NormalizedFieldName and for
        /// each computed column. Index drops are added even when the table is missing, while column
        /// drops require the table.
        /// </summary>
        private Batch BuildDeleteNormalizedParameterIndexBatch(ParameterGroup parameterGroup, ParameterInfo parameterInfo, Dictionary<string, HashSet<string>> computedColumns = null)
        {
            Batch batch = new Batch(Database);

            string tableName = parameterGroup.TableName;

            bool tableExists = _tables.CheckTableExists(Database, tableName);

            var indexesExistence = TableIndexExistsCache.Instance;

            string indexName = parameterInfo.GetNormalizedIndexName(true);
            if (indexesExistence.CheckIndexExists(Database, tableName, indexName, true))
            {
                AddDropIndex(batch, tableName, indexName);
            }
            else if (indexesExistence.CheckIndexExists(Database, tableName, indexName, false))
            {
                AddDropIndex(batch, tableName, indexName);
            }

            indexName = parameterInfo.GetNormalizedIndexName(false);
            if (indexesExistence.CheckIndexExists(Database, tableName, indexName, true))
            {
                AddDropIndex(batch, tableName, indexName);
            }


            AddDropIndexes(batch, tableName, parameterInfo.NormalizedFieldName);
            if (tableExists)
            {
                AddDropColumn(batch, tableName, parameterInfo.NormalizedFieldName);
            }
            if (computedColumns != null && computedColumns.TryGetValue(parameterInfo.FieldName, out var columns))
            {
                foreach (var normalFieldname in columns)
                {
                    AddDropIndexes(batch, tableName, normalFieldname);
                    if (tableExists)
                    {
                        AddDropColumn(batch, tableName, normalFieldname);
                    }
                }
            }

            return batch;
        } 
        #endregion
        /// <summary>
        /// Equivalent to SELECT idp.ParameterID FROM IndexParameters idp INNER JOIN Indexes idx ON
        /// idx.PK = idp.IndexID, filtered by parameter id and idx.GroupID. A zero group id throws
        /// before the query is built.
        /// </summary>
        private SelectQueryBuilder BuildCheckParameterIsInUniqueIndexQuery(int groupId, int parameterId)
        {
            #region Проверка

            ArgumentsValidator.ThrowIfGroupIdIsZero(groupId);

            #endregion

            var query = SelectQueryBuilder.Create<SystemTables>(SystemTables.IndexParameters, _indexParametersAlias, Database)
                .AddField(_indexParametersAlias, Fields.IndexParameters.ParameterID)
                .WithTerm(_indexParametersAlias, Fields.IndexParameters.ParameterID, OperationType.Equal, parameterId)
                .WithTerm(_indexesAlias, Fields.Indexes.GroupID, OperationType.Equal, groupId);

            query.AddJoin<SystemTables>(SystemTables.Indexes, _indexesAlias, JoinType.Inner)
                .On
                .AddTerm(_indexesAlias, Fields.Indexes.PK, OperationType.Equal, _indexParametersAlias, Fields.IndexParameters.IndexID);

            return query;
        }

        private Dictionary<string, HashSet<string>> FindComputedColumns(string tableName)
        {
            // SQL Server without STRING_SPLIT support is routed to the legacy reader, which parses
            // column definitions itself.
            if (Database.Features is SelroLia.DOCs.Database.SqlServer.SqlServerFeatures sqlFeatures && !sqlFeatures.IsSupported_StringSplit)
            {
                return FindComputedColumnsLegacySqlServer(tableName);
            }

            // The repository query gets the bare table name. Each result row maps a source column
            // to a comma-separated list of computed columns.
            string query = RepositoryQueries.GetQuery(Database, "FindComputedColumns", SqlValidatorMode.None, Database.Naming.GetTableNameOnly(Database.Naming.GetTableName(tableName)));
            var rawQuery = new RawQuery(Database, query);
            var explored = rawQuery.ExecuteDictionary<string, string>();
            if (explored.Count == 0)
            {
                // The shared static empty dictionary is returned, so callers must only read the
                // result.
                return _emptyComputedColumns;
            }

            var result = new Dictionary<string, HashSet<string>>(explored.Count) { };
            foreach (var item in explored)
            {
                var hashSet = new HashSet<string>();
                // Each list is split on commas without trimming. For example, the row ("Name",
                // "Name_A,Name_B") becomes {"Name": {"Name_A", "Name_B"}}.
                foreach (var splitItem in item.Value.Split(','))
                {
                    hashSet.Add(splitItem);
                }
                result[item.Key] = hashSet;
            }

            return result;
        }

        /// <summary>
        /// Here each row's key is filed under every bracketed name found in its value, inverting
        /// the mapping into source column to keys. For example, key "C" with value "upper([Name])"
        /// yields {"Name": {"C"}}.
        /// </summary>
        private Dictionary<string, HashSet<string>> FindComputedColumnsLegacySqlServer(string tableName)
        {
            if (Database.DatabaseServer != DatabaseServerType.SqlServer)
            {
                return _emptyComputedColumns;
            }

            string query = RepositoryQueries.GetQuery(Database, "FindComputedColumnsDefinition", SqlValidatorMode.None, Database.Naming.GetTableNameOnly(Database.Naming.GetTableName(tableName)));
            var rawQuery = new RawQuery(Database, query);
            var explored = rawQuery.ExecuteDictionary<string, string>();
            if (explored.Count == 0)
            {
                return _emptyComputedColumns;
            }

            // A key whose value names several bracketed columns lands in several sets, so the
            // result may have more entries than rows; the capacity is only an initial size.
            var result = new Dictionary<string, HashSet<string>>(explored.Count * 2);
            foreach (var item in explored)
            {
                var matches = Regex.Matches(item.Value, _fromBracketsPattern);
                foreach (Match match in matches)
                {
                    result.GetOrAdd(match.Groups[1].Value, () => new HashSet<string>()).Add(item.Key);
                }
            }

            return result;
        }

        private static RawQuery? BuildDropSqlServerColumnStatisticsQuery(DatabaseGateway database, string tableName, string columnName)
        {
            // Each returned name is already prefixed with the table name and a dot by the SQL, so
            // all of them go into a single DROP STATISTICS statement.
            var statisticsNames = ReadSqlServerColumnStatistics(database, tableName, columnName);
            if (statisticsNames.Count == 0)
            {
                return null;
            }
            return new RawQuery(database, "DROP STATISTICS " + statisticsNames.JoinCollection(item => item), false);
        }

        private static HashSet<string> ReadSqlServerColumnStatistics(DatabaseGateway database, string tableName, string columnName)
        {
            // The lookup runs on a cloned gateway with its own session, both disposed when the
            // method returns. Single quotes are doubled before the names are placed into the SQL
            // string literals.
            using var databaseClone = database.Clone();
            using var session = databaseClone.CreateSession();
            return new RawQuery(databaseClone, string.Format(_sqlServerGetColumnStatistics, tableName?.Replace("'", "''"), columnName?.Replace("'", "''"))).ExecuteHashSet<string>();
        }

        /// <summary>
        /// Alias for the Indexes table in the unique-index query; it must match the alias used in
        /// its join and terms.
        /// </summary>
        private const string _indexesAlias = "idx";

        private const string _indexParametersAlias = "idp";

        /// <summary>
        /// A single shared instance handed out whenever no computed columns are found.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> _emptyComputedColumns = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// The lazy match captures each bracketed identifier separately, so "[A]+[B]" yields A and
        /// B rather than one span.
        /// </summary>
        private const string _fromBracketsPattern = @"\[(.*?)\]";

        /// <summary>
        /// The query selects only statistics on user tables (type 'U') flagged IsStatistics for the
        /// given column, and excludes auto-created ones. Each row is returned as 'table.name'.
        /// </summary>
        private const string _sqlServerGetColumnStatistics = @"SELECT '{0}.' + [Stats].[NAME] " +
                                                            @" FROM SYS.OBJECTS [Objects] " +
                                                            @"INNER JOIN SYS.STATS [Stats] " +
                                                            @" ON [Objects].[OBJECT_ID] = [Stats].[OBJECT_ID] " +
                                                            @"INNER JOIN SYS.STATS_COLUMNS [StatsColumns] " +
                                                            @" ON [StatsColumns].[OBJECT_ID] = [Stats].[OBJECT_ID] AND [Stats].[STATS_ID] = [StatsColumns].[STATS_ID] " +
                                                            @"WHERE ([Objects].[OBJECT_ID] = OBJECT_ID('{0}')) " +
                                                            @"AND ([Objects].TYPE = 'U') " +
                                                            @"AND (INDEXPROPERTY([Stats].[OBJECT_ID], [Stats].[NAME], 'IsStatistics') = 1) " +
                                                            @"AND (COL_NAME([StatsColumns].[OBJECT_ID], [StatsColumns].[COLUMN_ID]) = '{1}') " // DOCS-35775 исключить те stats, для которых установлен флаг auto created
                                                            + @" AND [Stats].[Auto_Created] <> 1";



        /// <summary>
        /// These are process-wide singletons shared by every instance, so existence answers for
        /// tables and columns come from the same caches across gateways.
        /// </summary>
        private readonly static TableExistCache _tables = TableExistCache.Instance;
        private readonly static TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;
    }
}
