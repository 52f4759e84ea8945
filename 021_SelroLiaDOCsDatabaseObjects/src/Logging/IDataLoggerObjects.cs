using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Logs object creation, changes and deletion, singly or in batches.
    /// </summary>
    internal interface IDataLoggerObjects
    {
        /// <summary>
        /// parentExists defaults to false when the caller does not pass it.
        /// </summary>
        void LogEventAddRecord(DataLogContext context, ReferenceObjectDescription referenceObject, bool parentExists = false);

        void LogEventAddRecords(IEnumerable<(DataLogContext context, ReferenceObjectDescription referenceObject)> addedObjects);

        void LogEventUpdateRecord(DataLogContext context, ReferenceObjectDescription prevObject, ReferenceObjectDescription currentObject,
            bool updateFromImport);

        /// <summary>
        /// updateFromImport appears both in each item and for the whole batch.
        /// </summary>
        void LogEventUpdateRecords(IEnumerable<(DataLogContext context, ReferenceObjectDescription prevObject, ReferenceObjectDescription currentObject, bool updateFromImport)> updatedObjects,
            bool updateFromImport);

        /// <summary>
        /// Two overloads: one takes full data objects, the other object descriptions.
        /// </summary>
        void LogEventDeleteRecords(IEnumerable<(DataLogContext context, ReferenceDataObject deletedObject)> deletedObjects);

        void LogEventDeleteRecords(IEnumerable<(DataLogContext context, ReferenceObjectDescription referenceObject)> deletedObjects);
        void LogEventDeleteVersionRecords(IEnumerable<(DataLogContext context, ReferenceObjectDescription referenceObject)> deletedVersionObjects);
    }
}
