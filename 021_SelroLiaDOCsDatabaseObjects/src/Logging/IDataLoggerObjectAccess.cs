/*
 * Logs access changes on reference object descriptions: clearing access, setting a collection of
 * access descriptions, and changing the owner.
 */
using System.Collections.Generic;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface IDataLoggerObjectAccess
    {
        void LogEventClearAccess(DataLogContext context, ReferenceObjectDescription referenceObject);
        void LogEventSetReferenceObjectAccess(DataLogContext context, ReferenceObjectDescription referenceObject, IReadOnlyCollection<AccessObjectXmlDescription> AccessObjects);
        /// <summary>
        /// Takes several objects but a single owner, shared by every item in the batch.
        /// </summary>
        void LogEventChangeOwner(IEnumerable<(DataLogContext context, ReferenceObjectDescription referenceObject)> referenceObjects,Objects.LogUser owner);
    }
}
