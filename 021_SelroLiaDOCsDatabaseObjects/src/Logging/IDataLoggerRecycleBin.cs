/*
 * Logs moving objects to the recycle bin, deleting them from it and restoring them. Each call
 * takes a batch of context and data object pairs.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface IDataLoggerRecycleBin
    {
        void LogEventMoveToRecycleBin(IEnumerable<(DataLogContext context, ReferenceDataObject referenceObject)> movedObjects);

        void LogEventDeleteFromRecycleBin(IEnumerable<(DataLogContext context, ReferenceDataObject referenceObject)> deletedObjects);

        void RestoreFromRecycleBin(IEnumerable<(DataLogContext context, ReferenceDataObject referenceObject)> restoredObjects);
    }
}
