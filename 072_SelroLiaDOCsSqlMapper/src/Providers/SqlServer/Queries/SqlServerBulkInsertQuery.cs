/*
 * Bulk-loads rows into a SQL Server table with SqlBulkCopy. The synchronous and asynchronous paths
 * take the same steps. First they build a map from each field's clear name to its position in
 * _fields. That map is then used twice: it adds one column mapping per name to the bulk copy, and
 * it lets SqlServerBulkDataReader serve the requested number of rows. The copy runs on the
 * executor's connection and joins its current transaction when there is one.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerBulkInsertQuery : BulkInsertQuery
    {
        public SqlServerBulkInsertQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        protected override void Execute(int rowCount, int timeout)
        {
            Dictionary<string, int> fieldOrdinalMap = CreateFieldOrdinalMap();

            using (SqlBulkCopy bulkCopy = CreateBulkCopy(fieldOrdinalMap, timeout))
            using (var reader = new SqlServerBulkDataReader(_fields, fieldOrdinalMap, rowCount))
            {
                bulkCopy.WriteToServer(reader);
            }
        }

        protected override async Task ExecuteAsync(int rowCount, int timeout, CancellationToken token)
        {
            Dictionary<string, int> fieldOrdinalMap = CreateFieldOrdinalMap();

            using (SqlBulkCopy bulkCopy = CreateBulkCopy(fieldOrdinalMap, timeout))
            using (var reader = new SqlServerBulkDataReader(_fields, fieldOrdinalMap, rowCount))
            {
                await bulkCopy.WriteToServerAsync(reader, token).ConfigureAwait(false);
            }
        }

        private Dictionary<string, int> CreateFieldOrdinalMap()
        {
            var fieldOrdinalMap = new Dictionary<string, int>(_fields.Count);

            for (int index = 0; index < _fields.Count; index++)
            {
                MultiValueField multiValueField = _fields[index];
                string escapedName = Database.Naming.GetClearName(multiValueField.Name);
                // This assigns through the indexer rather than calling Add, so two fields with the
                // same clear name do not throw: the later index wins and only one column mapping
                // is produced.
                fieldOrdinalMap[escapedName] = index;
            }

            return fieldOrdinalMap;
        }

        private SqlBulkCopy CreateBulkCopy(Dictionary<string, int> fieldOrdinalMap, int timeout)
        {
            var conn = (SqlConnection)Database.Executor.Connection;
            // With no current transaction, the null-conditional call yields null and SqlBulkCopy
            // gets no external transaction.
            var transaction = (SqlTransaction)Database.Executor.GetCurrentTransaction()?.GetTransaction();

            // BatchSize comes from MaxRowsPerChanging, so a large load is sent to the server in
            // chunks of that many rows.
            var bulkCopy = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, transaction)
            {
                DestinationTableName = TableName,
                BatchSize = Database.Details.MaxRowsPerChanging,
                BulkCopyTimeout = timeout
            };

            foreach (string escapedName in fieldOrdinalMap.Keys)
            {
                bulkCopy.ColumnMappings.Add(escapedName, escapedName);
            }

            return bulkCopy;
        }
    }
}
