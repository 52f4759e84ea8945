/*
 * Logs adding, updating and deleting reference records, singly or in batches. Each record is
 * paired with a log context.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface IDataLoggerObjects
    {
        /// <summary>
        /// parentExists defaults to false when omitted.
        /// </summary>
        void LogEventAddRecord(DataLogContext context, ReferenceObjectDescription referenceObject, bool parentExists = false);

        void LogEventAddRecords(IEnumerable<(DataLogContext context, ReferenceObjectDescription addedObject)> addedObjects);

        void LogEventUpdateRecord(DataLogContext context, ReferenceObjectDescription prevObject, ReferenceObjectDescription currentObject,
            bool updateFromImport);

        /// <summary>
        /// Each batch item carries its own existingRecordHasParents flag, while updateFromImport
        /// applies to the whole batch.
        /// </summary>
        void LogEventUpdateRecords(IEnumerable<(DataLogContext context, ReferenceObjectDescription prevObject, ReferenceObjectDescription currentObject, bool existingRecordHasParents)> updatedObjects,
            bool updateFromImport);

        /// <summary>
        /// Deletion has two overloads: this one takes full data objects, the next takes object
        /// descriptions.
        /// </summary>
        void LogEventDeleteRecords(IEnumerable<(DataLogContext context, ReferenceDataObject deletedObject)> deletedObjects);

        void LogEventDeleteRecords(IEnumerable<(DataLogContext context, ReferenceObjectDescription deletedObject)> deletedObjects);
        /// <summary>
        /// Deleted versions are logged through a separate batch method, each item pairing a context
        /// with the version's description.
        /// </summary>
        void LogEventDeleteVersionRecords(IEnumerable<(DataLogContext context, ReferenceObjectDescription deletedVersionObject)> deletedVersionObjects);
    }
}
