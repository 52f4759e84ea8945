/*
 * Builds DELETE statements that remove the stored values of extended parameters; none of this code
 * executes them, and each result is returned to the caller. The batch builder gathers the
 * parameter's own id and the ids of its aliases. For every value storage id that
 * ParameterInfoCache reports, it builds one query through the private builder and adds it to a
 * Batch. Each query targets the values table resolved from the table kind and storage id and
 * matches rows by ParameterID. It narrows to ObjectID only when group ids are supplied.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using System;
    using System.Collections.Generic;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.DatabaseObjects.Cache;

    using EPTables = SelroLia.DOCs.Data.ExtendedParameterTypeTables;

    using ValueFields = SelroLia.DOCs.Data.ExtendedParameters.Fields.Values;
    using ValuesTables = SelroLia.DOCs.Data.ExtendedParameters.ValueTables;

    internal static class ExtendedParameterValuesDeleteQueries
    {
        internal static Batch BuildDeleteParameterValuesBatch(
            DatabaseGateway database,
            ExtendedParameterInfo parameterInfo,
            IReadOnlyCollection<Int32> groupIds = null)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

            // Alias values are deleted together with the parameter's own. For example, parameter
            // id 5 with aliases 7 and 9 gives the list 5, 7, 9, so every query matches ParameterID
            // in (5, 7, 9).
            var parametersIds = new List<Int32>
            {
                parameterInfo.Key.Id
            };

            if (parameterInfo.HasAnyAlias)
            {
                parameterInfo.Aliases.ForEach(
                    referenceLink =>
                    {
                        parametersIds.Add(referenceLink.Key.Id);
                    });
            }

            var batch = new Batch(database);

            // The loop builds one query per value storage id, since the storage id is part of the
            // table name. With storage ids 1 and 2 the batch holds two queries, and if the cache
            // reports none the batch is returned empty.
            foreach (var valuesStorageId in ParameterInfoCache.GetValueStoragesIds())
            {
                DeleteQueryBuilder query = BuildDeleteParametersValuesQuery(
                    database, 
                    parameterInfo.Table,
                    valuesStorageId,
                    parametersIds,
                    groupIds);

                batch.AddQuery(query);
            }

            return batch;
        }

        /// <summary>
        /// Builds the same query as the private builder, but accepts any enumerable of ids and only
        /// checks it for null. Its parameter order also differs: ids come before the table kind and
        /// storage id.
        /// </summary>
        internal static DeleteQueryBuilder BuildDeleteParameterValuesQuery(
            DatabaseGateway database, 
            IEnumerable<Int32> parameterIds, 
            ValuesTables valuesTable,
            Int32 valuesStorageId,
            IReadOnlyCollection<Int32> groupIds = null)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfCollectionIsNull(parameterIds);

            // The enum name and storage id form a table name key, which database.Naming resolves
            // to the actual table name.
            var tableNameKey = EPTables.GetExtendedParameterValuesTableName(valuesTable.EnumToString(), valuesStorageId);

            DeleteQueryBuilder query = DeleteQueryBuilder.Create(
                    database.Naming.GetTableName(tableNameKey),
                    database)
                .WithOneOfTerm(ValueFields.ParameterID, parameterIds)
                .WithOneOfTermIf(
                    groupIds.IsNullOrEmpty() == false,
                    ValueFields.ObjectID,
                    groupIds);

            return query;
        }

        /// <summary>
        /// Used only by the batch builder, which always passes a list holding at least the
        /// parameter's own id. Here the id list goes through the null-or-empty collection check.
        /// </summary>
        private static DeleteQueryBuilder BuildDeleteParametersValuesQuery(
            DatabaseGateway database,
            ValuesTables valuesTable,
            Int32 valuesStorageId,
            IReadOnlyCollection<Int32> parameterIds,
            IReadOnlyCollection<Int32> groupIds = null)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(parameterIds);

            var tableNameKey = EPTables.GetExtendedParameterValuesTableName(valuesTable.EnumToString(), valuesStorageId);

            DeleteQueryBuilder query = DeleteQueryBuilder.Create(
                    database.Naming.GetTableName(tableNameKey),
                    database)
                .WithOneOfTerm(ValueFields.ParameterID, parameterIds)
                .WithOneOfTermIf(
                    groupIds != null && groupIds.Count > 0,
                    ValueFields.ObjectID,
                    groupIds);

            return query;
        }
    }
}
