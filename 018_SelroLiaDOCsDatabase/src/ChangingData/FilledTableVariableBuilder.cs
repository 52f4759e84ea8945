/*
 * Builds a two-query batch that creates a single-column table named tableName and fills it with
 * the given values, one row per value. Only SQL Server and PostgreSQL are accepted; any other
 * platform throws before anything is built.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.Database.ChangingData
{
    public static class FilledTableVariableBuilder
    {
        public const string SingleColumnName = "value";

        public static Batch GenerateSingleColumnTable(DatabaseGateway database, string tableName, ParameterTypeId columnType, int size, bool enablePrimaryKey, IEnumerable<object> values)
        {
            DatabaseServerType platform = database.DatabaseServer;

            if (platform != DatabaseServerType.SqlServer
                && platform != DatabaseServerType.PostgreSql)
            {
                throw new PlatformNotSupportedException(platform.EnumToString());
            }

            Batch queryBatch = new Batch(database);

            CreateTableVarQueryBuilder createTableQuery = new CreateTableVarQueryBuilder(tableName, database)
            {
                EnablePrimaryKey = enablePrimaryKey,
            };
            // The lone column is always named "value", and the insert builder below must use that
            // same name.
            createTableQuery.AddField(SingleColumnName, columnType, size, false, null);

            InsertMultipleRowsQueryBuilder insertRowsQuery = new InsertMultipleRowsQueryBuilder(tableName, database, 9, 4, true);
            insertRowsQuery.AddField(SingleColumnName);
            insertRowsQuery.AddValues(values);

            // The create query is added first so the table exists by the time the batch reaches
            // the insert.
            queryBatch.AddQuery(createTableQuery);
            queryBatch.AddQuery(insertRowsQuery);
            return queryBatch;
        }
    }
}
