/*
 * Logs check-in, check-out and undo of check-out in batches. Each item pairs a log context with an
 * object description. Check-in and check-out items also carry parameters, while undo items carry
 * only the previous object.
 */
using System.Collections.Generic;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface IDataLoggerDesktopActions
    {
        void LogEventCheckinObjects(IEnumerable<(DataLogContext Context, ReferenceObjectDescription NewObject, DataLogCheckinParameters Parameters)> checkInObjects);
        void LogEventCheckoutObjects(IEnumerable<(DataLogContext Context, ReferenceObjectDescription PrevObject, DatalogCheckOutParameters Parameters)> checkOutObjects);
        void LogEventCheckoutUndoObjects(IEnumerable<(DataLogContext Context, ReferenceObjectDescription PrevObject)> checkOutUndoObjects);
    }
}
