/*
 * Builds one batch that creates the value tables of extended parameters for a given storage id.
 * Build walks every value of ExtendedParameters.ValueTables and reads each table's description
 * through GetValuesTableInfo, which renames the table and suffixes its key, constraint and index
 * names with the storage id. It then asks CreateValuesTableBatch for a creation batch, which is
 * skipped when the table already exists. On Firebird a query from BuildBiuTriggerQuery follows
 * each created table, and the result is null when no table needs creating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseToolkit.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.ServerSetup.Actions.Maintenance
{
    /// <summary>
    /// Класс для сборки батчей, создающих отсутствующие таблицы-значения расширеннных параметров.
    /// </summary>
    public static class CreateExtParametersValueTablesBatchBuilder
    {
        public static Batch Build(DatabaseGateway database, int storageId, bool checkExistence = true)
        {
            // Negative ids are rejected up front; zero is allowed and produces unsuffixed names in
            // GetValuesTableInfo.
            if (storageId < 0)
            {
                throw new InvalidOperationException($"storageId ({storageId}) < 0");
            }

            bool isDatabaseFirebird = database.DatabaseServer == DatabaseServerType.Firebird;

            var batch = new Batch(database);

            foreach (var valuesTable in GetValuesTables())
            {
                var tableInfo = GetValuesTableInfo(database, storageId, valuesTable);
                var tableBatch = CreateValuesTableBatch(database, tableInfo, checkExistence);

                if (tableBatch is not null)
                {
                    batch.AddBatch(tableBatch);

                    // The Firebird query is added right after its table's batch, so it runs once
                    // that table has been created; it is built only for tables that got a creation
                    // batch.
                    if (isDatabaseFirebird)
                    {
                        var query = BuildBiuTriggerQuery(database, tableInfo.Name);
                        batch.AddQuery(query);
                    }
                }
            }

            // Callers receive null rather than an empty batch when every table already exists, so
            // they must check for null.
            return batch.IsEmpty
                   ? null
                   : batch;
        }

        internal static Query BuildBiuTriggerQuery(DatabaseGateway database, string tableName)
        {
            // Only Firebird is handled; other servers throw, which is why Build guards the call
            // with the same server check.
            if (database.DatabaseServer != DatabaseServerType.Firebird)
            {
                throw new PlatformNotSupportedException($"{database.DatabaseServer.EnumToString()}");
            }

            var commandText = RepositoryQueries.GetQuery(database, "ExtendedValuesSetupObjectKey", SqlValidatorMode.None, new object[] { tableName });
            return new RawQuery(database, commandText, false);
        }

        internal static TableInfo GetValuesTableInfo(DatabaseGateway database, int storageId, ExtendedParameters.ValueTables table)
        {
            var categoryName = TableCategoryReader.GetTableCategoryName(table);
            var tableInfo = TableInfoReader.Read(database, table, categoryName);

            if (tableInfo is null)
            {
                throw new InvalidOperationException($"Resource file '{table}' not found");
            }

            tableInfo.Name = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(table, storageId);

            // For storageId 3 the suffix is "_3", so a primary key named PK becomes PK_3; for
            // storageId 0 the names stay as read. This keeps each storage's constraint and index
            // names distinct within one database.
            string storageIdSuffix = storageId != 0 ? "_" + storageId : string.Empty;

            if (!string.IsNullOrEmpty(tableInfo.PrimaryKey))
            {
                tableInfo.PrimaryKey += storageIdSuffix;
            }

            // Fields without a default constraint are skipped, so an empty name never turns into a
            // bare suffix; null collections are left untouched.
            tableInfo.Fields?.Where(field => !string.IsNullOrEmpty(field.DefaultConstraint))
                             .ForEach(field => field.DefaultConstraint += storageIdSuffix);
            tableInfo.Indexes?.ForEach(index => index.Name += storageIdSuffix);
            tableInfo.ForeignKeys?.ForEach(key => key.Name += storageIdSuffix);

            return tableInfo;
        }

        private static Batch CreateValuesTableBatch(DatabaseGateway database, TableInfo tableInfo, bool checkExistence)
        {
            // With checkExistence on, an existing table produces no batch; the same flag is also
            // passed on to BuildCreateTableBatch.
            if (checkExistence && TableExistCache.Instance.CheckTableExists(database, tableInfo.Name))
            {
                return null;
            }

            return tableInfo.BuildCreateTableBatch(database, TableInfoCreateOptions.CreateTable | TableInfoCreateOptions.CreateIndexes | TableInfoCreateOptions.CreateForeignKeys, checkExistence, true, null);
        }

        #region - Static methods -

        private static IEnumerable<ExtendedParameters.ValueTables> GetValuesTables()
        {
            return AdvancedEnumsExtensions.EnumHelper<ExtendedParameters.ValueTables>.AllValues;
        }

        #endregion
    }
}
