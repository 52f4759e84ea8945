using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Logs moving objects to the recycle bin, deleting them from it and restoring them.
    /// </summary>
    internal interface IDataLoggerRecycleBin
    {
        void LogEventMoveToRecycleBin(IEnumerable<(DataLogContext context, ReferenceDataObject movedObject)> movedObjects);

        void LogEventDeleteFromRecycleBin(IEnumerable<(DataLogContext context, ReferenceDataObject deletedObject)> deletedObjects);

        void RestoreFromRecycleBin(IEnumerable<(DataLogContext context, ReferenceDataObject restoredObject)> restoredObjects);
    }
}
