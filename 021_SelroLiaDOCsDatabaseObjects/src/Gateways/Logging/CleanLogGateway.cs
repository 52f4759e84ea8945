/*
 * Deletes log rows whose timestamps fall inside a date range, and records each cleanup in the
 * clean-log history table. The public CleanLog method picks the target table from the log type. It
 * then queues a history insert and a delete query in one Batch and executes them together.
 * File-history and process logs use their own delete builders, which filter on different date
 * columns, and return early. Every other supported type shares the generic delete on the
 * event-time column. The history insert stamps the current session's user, its host and the
 * current UTC time.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using ProcessLog = SelroLia.DOCs.DatabaseObjects.Fields.ProcessLog;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
    public class CleanLogGateway : Gateway
    {
        public CleanLogGateway(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        /// <summary>
        /// Both exceptions raised in the switch, NotSupportedException and ArgumentException, are
        /// thrown before Execute is called, so on either error nothing is inserted or deleted.
        /// </summary>
        public void CleanLog(LogManagerType type, LogCleanSettings settings)
        {
            // This is the default table; each table-based case below overwrites it.
            var tableName = SystemTables.SystemLog.EnumToString();
            int? referenceId = default;

            var batch = new Batch(Database);
            switch (type)
            {
                case LogManagerType.Access:
                    tableName = SystemTables.AccessesLog.EnumToString();
                    break;

                case LogManagerType.Data:
                    if (settings is DataLogCleanSettings dataLogCleanSettings)
                    {
                        // Data logs are kept in a table belonging to a parameter group. The group
                        // is loaded by its reference ID to read LogDataTableName, and that ID is
                        // also kept so the history record shows which group was cleaned.
                        var parameterGroupsGateway = new ParameterGroupsGateway(this);
                        var parameterGroup = parameterGroupsGateway.GetParameterGroup(dataLogCleanSettings.ReferenceId, false, false, true) ??
                            throw new ArgumentException(string.Format(ServerResources.Strings.Texts.ReferenceNotFoundId, dataLogCleanSettings.ReferenceId));

                        tableName = parameterGroup.LogDataTableName;
                        referenceId = dataLogCleanSettings.ReferenceId;
                    }
                    break;

                case LogManagerType.FilesHistory:
                    // This case and the process case return early because their deletes filter on
                    // other columns than EventTime. The history insert is still queued ahead of
                    // the delete.
                    batch.AddQuery(WriteCleanLogRecord(type, settings.DateFrom, settings.DateTo));
                    batch.AddQuery(CleanFileHistory(settings.DateFrom, settings.DateTo));
                    batch.Execute();
                    return;

                case LogManagerType.Process:
                    batch.AddQuery(WriteCleanLogRecord(type, settings.DateFrom, settings.DateTo));
                    batch.AddQuery(CleanProcessLog(settings.DateFrom, settings.DateTo));
                    batch.Execute();
                    return;

                case LogManagerType.Session:
                    tableName = SystemTables.SessionsLog.EnumToString();
                    break;

                case LogManagerType.Stage:
                    tableName = SystemTables.StagesLog.EnumToString();
                    break;

                case LogManagerType.Structure:
                    tableName = SystemTables.ParameterGroupsLog.EnumToString();
                    break;

                case LogManagerType.Update:
                    tableName = SystemTables.UpdatesHistory.EnumToString();
                    break;

                case LogManagerType.SoapHistory:
                    tableName = SystemTables.WebServicesLog.EnumToString();
                    break;

                case LogManagerType.MasterServer:
                    tableName = SystemTables.MasterServerLog.EnumToString();
                    break;

                case LogManagerType.Synchronization:
                    tableName = SystemTables.SyncDataLog.EnumToString();
                    break;

                case LogManagerType.MacroRun:
                    tableName = SystemTables.MacroRunLog.EnumToString();
                    break;

                default:
                    // Any type without a case here is rejected, so a new LogManagerType value
                    // needs its own case before it can be cleaned.
                    throw new NotSupportedException(type.EnumToString());
            }

            // The history insert is queued before the delete, and both run in the single Execute
            // call.
            batch.AddQuery(WriteCleanLogRecord(type, settings.DateFrom, settings.DateTo, referenceId));
            batch.AddQuery(CleanLog(tableName, settings.DateFrom, settings.DateTo));
            batch.Execute();
        }

        /// <summary>
        /// Both bounds are inclusive. For a range from 10:00 to 12:00, a row stamped 12:00 is
        /// deleted but one stamped 12:01 is kept.
        /// </summary>
        private DeleteQueryBuilder CleanLog(string tableName, DateTime dateFrom, DateTime dateTo)
        {
            var query = DeleteQueryBuilder.Create(Database.Naming.GetTableName(tableName), Database);

            query.WithTerm<DeleteQueryBuilder, SystemLog>(SystemLog.EventTime, ">=", query.EscapeDateTimeWithOffsetInvariantCulture(dateFrom));
            query.WithTerm<DeleteQueryBuilder, SystemLog>(SystemLog.EventTime, "<=", query.EscapeDateTimeWithOffsetInvariantCulture(dateTo));
            
            return query;
        }

        /// <summary>
        /// Files history filters on its Timestamp column. Its bounds are escaped with
        /// EscapeDateTimeAsIs as DateTime values, not with the offset-aware escape used by the
        /// other deletes.
        /// </summary>
        private DeleteQueryBuilder CleanFileHistory(DateTime dateFrom, DateTime dateTo)
        {
            var query = DeleteQueryBuilder.Create(Database.Naming.GetTableName(SystemTables.FilesHistory.EnumToString()), Database);

            query.WithTerm<DeleteQueryBuilder, FilesHistory>(FilesHistory.Timestamp, ">=",
                query.EscapeDateTimeAsIs(dateFrom, ParameterTypeId.DateTime));
            query.WithTerm<DeleteQueryBuilder, FilesHistory>(FilesHistory.Timestamp, "<=",
                query.EscapeDateTimeAsIs(dateTo, ParameterTypeId.DateTime));
            
            return query;
        }

        /// <summary>
        /// A row is removed only when StartDate is at or after dateFrom and EndDate is at or before
        /// dateTo. A process that started inside the range but ended after dateTo is kept.
        /// </summary>
        private DeleteQueryBuilder CleanProcessLog(DateTime dateFrom, DateTime dateTo)
        {
            var query = DeleteQueryBuilder.Create(Database.Naming.GetTableName(SystemTables.ProcessLog.EnumToString()), Database);

            query.WithTerm<DeleteQueryBuilder, ProcessLog>(ProcessLog.StartDate, ">=", query.EscapeDateTimeWithOffsetInvariantCulture(dateFrom));
            query.WithTerm<DeleteQueryBuilder, ProcessLog>(ProcessLog.EndDate, "<=", query.EscapeDateTimeWithOffsetInvariantCulture(dateTo));

            return query;
        }

        /// <summary>
        /// ReferenceId is written only when a value is passed, which happens only for data logs.
        /// </summary>
        private InsertQueryBuilder WriteCleanLogRecord(LogManagerType type, DateTime dateFrom, DateTime dateTo, int? referenceId = default)
        {
            var query = InsertQueryBuilder.Create<SystemTables>(SystemTables.CleanLogHistory, Database)
                .SetFieldValue<CleanLogHistory>(CleanLogHistory.LogType, type)
                .SetFieldValue<CleanLogHistory>(CleanLogHistory.UserId, Session.UserId)
                .SetFieldValue<CleanLogHistory>(CleanLogHistory.HostId, Session.HostId)
                .SetFieldValue<CleanLogHistory>(CleanLogHistory.EventTime, DateTime.UtcNow);

            if (referenceId.HasValue)
            {
                query.SetFieldValue<CleanLogHistory>(CleanLogHistory.ReferenceId, referenceId);
            }

            // The range bounds are escaped the same way as in the generic delete.
            query.SetFieldValue<CleanLogHistory>(CleanLogHistory.DateTo, query.EscapeDateTimeWithOffsetInvariantCulture(dateTo));
            query.SetFieldValue<CleanLogHistory>(CleanLogHistory.DateFrom, query.EscapeDateTimeWithOffsetInvariantCulture(dateFrom));

            // QueryName labels this insert among the batch's queries.
            query.QueryName = nameof(WriteCleanLogRecord);

            // The cast returns the builder as its concrete InsertQueryBuilder type for
            // Batch.AddQuery.
            return (InsertQueryBuilder)query;
        }
    }
}
