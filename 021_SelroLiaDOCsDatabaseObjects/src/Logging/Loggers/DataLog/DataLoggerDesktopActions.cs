/*
 * Writes data-log records for check-in, check-out and undo of check-out performed on several
 * objects at once. Each method groups its input by the log table name of the entry's parameter
 * group and builds one record per entry with the matching builder. It then writes each group
 * through its own WriterDataLogRecord, so records reach only the table of their own group.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Loggers.DataLog
{
    internal class DataLoggerDesktopActions : IDataLoggerDesktopActions
    {
        public void LogEventCheckinObjects(IEnumerable<(DataLogContext Context, ReferenceObjectDescription NewObject, DataLogCheckinParameters Parameters)> checkInObjects)
        {
            // A null sequence is a no-op; an empty one yields no groups and writes nothing.
            if (checkInObjects == null)
            {
                return;
            }

            // Grouping gives one writer and one write call per table; for example, five entries
            // mapped to tables A, A, B, A, B produce two writes, one of three records and one of
            // two.
            foreach (var parameterGroupRecords in checkInObjects.GroupBy(o => o.Context.ParameterGroup.LogDataTableName))
            {
                // Count only sizes the list; the group is enumerated again by the loop below.
                var logRecords = new List<LogRecordBaseData>(parameterGroupRecords.Count());
                foreach (var parameters in parameterGroupRecords)
                {
                    logRecords.Add(BuilderDataLogCheckinObject.Build(parameters.Context, parameters.NewObject, parameters.Parameters));
                }

                var writer = new WriterDataLogRecord(parameterGroupRecords.Key);
                writer.WriteLogRecords(logRecords);
            }
        }

        /// <summary>
        /// Uses the same per-table grouping as check-in, with records built from the object's
        /// previous state and the check-out parameters.
        /// </summary>
        public void LogEventCheckoutObjects(IEnumerable<(DataLogContext Context, ReferenceObjectDescription PrevObject, DatalogCheckOutParameters Parameters)> checkOutObjects)
        {
            if (checkOutObjects == null)
            {
                return;
            }

            foreach (var parameterGroupRecords in checkOutObjects.GroupBy(o => o.Context.ParameterGroup.LogDataTableName))
            {
                var logRecords = new List<LogRecordBaseData>(parameterGroupRecords.Count());
                foreach (var parameters in parameterGroupRecords)
                {
                    logRecords.Add(BuilderDataLogCheckoutObject.Build(parameters.Context, parameters.PrevObject, parameters.Parameters));
                }

                var writer = new WriterDataLogRecord(parameterGroupRecords.Key);
                writer.WriteLogRecords(logRecords);
            }
        }

        /// <summary>
        /// Undo records need only the context and the previous object state.
        /// </summary>
        public void LogEventCheckoutUndoObjects(IEnumerable<(DataLogContext Context, ReferenceObjectDescription PrevObject)> checkOutUndoObjects)
        {
            if (checkOutUndoObjects == null)
            {
                return;
            }

            foreach (var parameterGroupRecords in checkOutUndoObjects.GroupBy(o => o.Context.ParameterGroup.LogDataTableName))
            {
                var logRecords = new List<LogRecordBaseData>(parameterGroupRecords.Count());
                foreach (var parameters in parameterGroupRecords)
                {
                    logRecords.Add(BuilderDataLogCheckoutUndoObject.Build(parameters.Context, parameters.PrevObject));
                }

                var writer = new WriterDataLogRecord(parameterGroupRecords.Key);
                writer.WriteLogRecords(logRecords);
            }
        }
    }
}
