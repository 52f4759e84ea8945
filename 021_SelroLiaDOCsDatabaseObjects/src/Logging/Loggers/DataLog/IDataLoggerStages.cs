/*
 * Logs a stage change for several reference object descriptions in one call, under one log
 * context.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Loggers.DataLog
{
    internal interface IDataLoggerStages
    {
        void LogUpdateObjectsStage(DataLogContext context, Stage stage, IEnumerable<ReferenceObjectDescription> referenceObjects);
    }
}
