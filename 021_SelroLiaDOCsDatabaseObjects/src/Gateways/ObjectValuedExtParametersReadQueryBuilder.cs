/*
 * Builds one SQL union that lists which objects and versions hold values for the extended
 * parameters of a parameter group. Build checks its arguments, keeps only the group's extended
 * parameters, and narrows them to the requested parameter ids. It then groups them by value table,
 * so that each table contributes one select through BuildValuesTableQuery. Every select reads the
 * table that belongs to the group's storage, or to the default storage, and is filtered by group
 * id and parameter ids, plus object ids when some are given. When no parameters remain, the result
 * is null rather than an empty union.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Data;
    using static SelroLia.DOCs.Data.ExtendedParameters;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.Data.Search;
    using ValueFields = SelroLia.DOCs.DatabaseObjects.Fields.Values;

    /// <summary>
    /// Построитель запроса чтения значений расширенных параметров объектов
    /// </summary>
    internal partial class ObjectValuedExtParametersReadQueryBuilder
    {
        /// <summary>
        /// Построить
        /// </summary>
        /// <param name="database">База данных</param>
        /// <param name="parameterGroup">Группа параметров</param>
        /// <param name="objectIds">Фильтр по id объектов</param>
        /// <param name="parameterIds">Фильтр по id параметров</param>
        public static Union Build(
            DatabaseGateway database,
            ParameterGroup parameterGroup,
            IEnumerable<int> objectIds = null,
            IEnumerable<int> parameterIds = null,
            Action<SelectQueryBuilder> modifySelectQueryAction = null)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (parameterGroup == null)
            {
                throw new ArgumentNullException(nameof(parameterGroup));
            }

            // Groups that do not support extended parameters are rejected, and the exception
            // message is only the property name.
            if (!parameterGroup.SupportsExtendedParameters)
            {
                throw new InvalidOperationException(
                    nameof(parameterGroup.SupportsExtendedParameters));
            }

            // Parameters of any other type in the group are ignored here.
            IEnumerable<ExtendedParameterInfo> valuedExtParameters = 
                parameterGroup.Parameters.OfType<ExtendedParameterInfo>();

            // Callers must handle a null result, which means the group has no extended parameters
            // at all.
            if (valuedExtParameters.IsNullOrEmpty())
            {
                return null;
            }

            // A null or empty parameterIds means no filtering. For example, parameters 1, 2 and 3
            // with parameterIds {2, 5} leave only parameter 2.
            if (!parameterIds.IsNullOrEmpty())
            {
                valuedExtParameters = valuedExtParameters.Where(x => parameterIds.Contains(x.Key.Id));
            }

            // The id filter can remove every parameter, and then there is nothing to query.
            if (valuedExtParameters.IsNullOrEmpty())
            {
                return null;
            }

            // For example, two parameters stored in table A and one in table B produce two selects
            // in the union.
            IEnumerable<IGrouping<ExtendedParameters.ValueTables, ExtendedParameterInfo>> parametersByTables =
                valuedExtParameters.GroupBy(parameter => parameter.Table);

            // The default storage is used when the group has no storage or the storage has no key.
            int storageId = parameterGroup.ExtendedParametersStorage?.Key?.Id 
                ?? ExtendedParametersStorage.DefaultValuesStorage.Key.Id;

            Union query = new Union(database);

            foreach (IGrouping<ExtendedParameters.ValueTables, ExtendedParameterInfo> group in parametersByTables)
            {
                query.AddSelectQuery(
                    BuildValuesTableQuery(
                        database,
                        group.Key,
                        storageId,
                        parameterGroup.Key.Id,
                        objectIds,
                        group.Select(x => x.Key.Id),
                        modifySelectQueryAction),
                    true);
            }
            return query;
        }

        /// <summary>
        /// The select of one value table of the storage: object id, object version, client view and
        /// parameter id (the order the reader takes them in) of the group's rows for the given
        /// parameters, limited to objectIds when any are given.
        /// </summary>
        private static SelectQueryBuilder BuildValuesTableQuery(
            DatabaseGateway database,
            ValueTables table,
            int storageId,
            int groupId,
            IEnumerable<int> objectIds,
            IEnumerable<int> parameterIds,
            Action<SelectQueryBuilder> modifySelectQueryAction)
        {
            // The physical table name depends on both the value table kind and the storage id, so
            // different storages read different tables.
            string tableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table, storageId);

            // The ReferenceId term keeps only the rows that belong to this parameter group.
            SelectQueryBuilder select = SelectQueryBuilder.Create(database.Naming.GetTableName(tableName), database)
                .AddField(ValueFields.ObjectId)
                .AddField(ValueFields.ObjectVersion)
                .AddField(ValueFields.ClientViewId)
                .AddField(ValueFields.ParameterId)
                .WithTerm(ValueFields.ReferenceId, OperationType.Equal, groupId)
                .WithOneOfTerm(ValueFields.ParameterId, parameterIds);

            // With no object ids, every object's values in the group are read.
            if (!objectIds.IsNullOrEmpty())
            {
                select.WithOneOfTerm(ValueFields.ObjectId, objectIds);
            }

            // The callback runs last, once per value-table select, so it sees the fields and terms
            // already added.
            modifySelectQueryAction?.Invoke(select);
            return select;
        }
    }
}
