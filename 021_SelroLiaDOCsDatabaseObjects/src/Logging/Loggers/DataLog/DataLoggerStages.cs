/*
 * Logs a stage change for a set of reference objects as one batch written to the data-log table of
 * the context's parameter group.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog.Stage;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Loggers.DataLog
{
    internal class DataLoggerStages : IDataLoggerStages
    {
        public void LogUpdateObjectsStage(DataLogContext context, Stage stage, IEnumerable<ReferenceObjectDescription> referenceObjects)
        {
            if (referenceObjects == null)
            {
                return;
            }

            // All objects share one context and stage, so one table and one write are enough; a
            // null sequence writes nothing, while an empty one still reaches the writer as an
            // empty list.
            var logRecords = new List<LogRecordBaseData>(referenceObjects.Count());
            foreach (var referenceObject in referenceObjects)
            {
                logRecords.Add(BuilderDataLogUpdateObjectStage.Build(context, stage, referenceObject));
            }

            var writer = new WriterDataLogRecord(context.ParameterGroup.LogDataTableName);
            writer.WriteLogRecords(logRecords);
        }
    }
}
