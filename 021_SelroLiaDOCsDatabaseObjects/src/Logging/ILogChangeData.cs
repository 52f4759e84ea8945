/*
 * Contract for recording data-change log events on reference objects: adding, updating, deleting,
 * moving to and restoring from the recycle bin, and creating, updating and deleting links. Every
 * call takes a LogContext. The update methods receive both the previous and the current object or
 * link, and LogEventUpdateLink also receives the hierarchy ParameterGroup.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface ILogChangeData
    {
        void LogEventAddRecord(LogContext context, ReferenceDataObject createdObject, IReadOnlyCollection<LogLink> linkedObjects);

        void LogEventUpdateRecord(LogContext context, ReferenceDataObject prevObject, ReferenceDataObject currentObject, 
            IReadOnlyCollection<LogLink> prevLinkedObjects, IReadOnlyCollection<LogLink> currentLinkedObjects);

        void LogEventDeleteRecord(LogContext context, ReferenceDataObject deletedObject);

        void LogEventMoveToRecycleBin(LogContext context, ReferenceDataObject movedObject);

        void RestoreFromRecycleBin(LogContext context, ReferenceDataObject restoredObject);

        void LogEventCreateLink(LogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject);

        void LogEventUpdateLink(LogContext context, ParameterGroup hierarchyGroup, ReferenceDataObject parentObject, LinkInfo prevLink, LinkInfo currentLink);

        void LogEventDeleteLink(LogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject);
    }
}
