/*
 * Builds one select per data-log table for the references named in the export settings. It first
 * reads the table descriptions and keeps the tables that exist. It then checks that every
 * requested reference has such a table, and throws if any does not. For each table it selects the
 * log columns under the shared aliases. It adds the reference Guid and name as constant columns,
 * and applies an optional inclusive time window converted to UTC.
 */
namespace SelroLia.DOCs.DatabaseObjects.LogSync.Builders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Logging;
    using SelroLia.DOCs.DatabaseObjects.Logging;

    internal static partial class SelectLogEventsQueryBuilder
    {
        /// <summary>
        /// Table lookup and validation run first, so a missing log table fails before any query is
        /// built.
        /// </summary>
        private static IReadOnlyCollection<Query> CreateSelectDataLogQueries(ExportLogEventsSettings exportLogSettings, DatabaseGateway databaseGateway)
        {
            return GetDataLogTables(exportLogSettings.ReferenceGuids, databaseGateway)
                .Select(dataLogTable =>
                {
                    return GetDataTableEventsQuery(dataLogTable, exportLogSettings, databaseGateway);
                })
                .ToList();
        }
        
        private static SelectQueryBuilder GetDataTableEventsQuery(
            DataLogTableDescription dataLogTable,
            ExportLogEventsSettings exportLogSettings,
            DatabaseGateway _databaseGateway)
        {
            if (exportLogSettings is null) { throw new ArgumentNullException(nameof(exportLogSettings)); }

            // The alias is unique per reference; for example, ReferencePk 42 gives "dataLog_42".
            var dataTableAlias = $"dataLog_{dataLogTable.ReferencePk}";
            // Doubling single quotes keeps the name a valid SQL literal; for example, O'Brien
            // becomes 'O''Brien'. A null name yields an empty literal ''.
            var queryReferenceName = $@"'{dataLogTable.ReferenceName?.Replace("'", "''")}'";

            var selectLogQuery = SelectQueryBuilder.Create(
                dataLogTable.DataLogTableName,
                dataTableAlias,
                _databaseGateway,
                keepAliasAsIs: false, isTemporaryTable: false);

            // The reference Guid and name are the same on every row from this table, so they are
            // emitted as constant columns rather than read from the table.
            selectLogQuery.AddValueField(
                value: _databaseGateway.Escape(dataLogTable.ReferenceGuid),
                alias: AliasReferenceGuid, false);

            selectLogQuery.AddValueField(
                value: queryReferenceName,
                AliasReferenceName);

            selectLogQuery.AddField(dataTableAlias, Fields.DataLog.EventTime, AliasEventTime);
            selectLogQuery.AddField(dataTableAlias, Fields.DataLog.EventGuid, AliasEventGuid);
            selectLogQuery.AddField(dataTableAlias, Fields.DataLog.UserId, AliasUserGuid);
            selectLogQuery.AddField(dataTableAlias, Fields.DataLog.HostId, AliasHostId);
            selectLogQuery.AddField(dataTableAlias, Fields.DataLog.EventType, AliasEventType);
            selectLogQuery.AddField(dataTableAlias, Fields.DataLog.Guid, AliasObjectGuid);
            selectLogQuery.AddField(dataTableAlias, Fields.DataLog.Description, AliasDescription);

            selectLogQuery.QueryName = $@"Select DataLog events from RefPk={dataLogTable.ReferencePk}";

            // Both bounds are inclusive, and either one can be absent. Values are converted to UTC
            // before escaping; a DateTime of unspecified kind is treated as local time by
            // ToUniversalTime.
            if (exportLogSettings.DateTimeFrom.HasValue)
            {
                var dateUtc = exportLogSettings.DateTimeFrom.Value.ToUniversalTime();
                var escapedDate = _databaseGateway.Escape(dateUtc);
                selectLogQuery.Where
                    .AddTerm(dataTableAlias, Fields.DataLog.EventTime, ">=", escapedDate);
            }

            if (exportLogSettings.DateTimeTo.HasValue)
            {
                var dateUtc = exportLogSettings.DateTimeTo.Value.ToUniversalTime();
                var escapedDate = _databaseGateway.Escape(dateUtc);
                selectLogQuery.Where
                    .AddTerm(dataTableAlias, Fields.DataLog.EventTime, "<=", escapedDate);
            }

            return selectLogQuery;
        }

        /// <summary>
        /// A session stays open while the table descriptions are read and is disposed on return or
        /// throw.
        /// </summary>
        private static IReadOnlyCollection<DataLogTableDescription> GetDataLogTables(
            IReadOnlyCollection<Guid> referenceGuids,
            DatabaseGateway _databaseGateway)
        {
            using var session = new DatabaseSession(_databaseGateway);
            var dataLogTablesTest = DataLogTableDescriptionReader.GetTableDescriptions(_databaseGateway, false)
                .Where(logTable => logTable.DataLogTableExists)
                .ToList();

            var dataLogTablesReal = dataLogTablesTest
                .Where(logTable =>
                {
                    return referenceGuids.Contains(logTable.ReferenceGuid);
                })
                .ToList();

            // Counts are compared rather than sets. If A and B are requested and only A has an
            // existing log table, the error lists B. A Guid requested twice also fails the count,
            // but Except drops it, so the message can list no Guid.
            if (dataLogTablesReal.Count != referenceGuids.Count)
            {
                var referencesWithLog = dataLogTablesTest
                    .Select(logTable => logTable.ReferenceGuid);
                var errorGuids = referenceGuids
                    .Except(referencesWithLog);
                var errorText = string.Join("; ", errorGuids);

                throw new InvalidOperationException($"Нет справочника(ов) с поддержкой 'Журнала данных'. GUID={errorText}");
            }

            return dataLogTablesReal;
        }

    }
}
