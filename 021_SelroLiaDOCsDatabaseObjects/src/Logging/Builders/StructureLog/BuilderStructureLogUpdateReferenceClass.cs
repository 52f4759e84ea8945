/*
 * Builds the structure-log record for updating a reference class. The description receives the
 * owning reference, then the previous class, then the current class, and the record pairs that
 * description with the context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogUpdateReferenceClass
    {
        #region Методы

        public static LogRecordUpdateReferenceClass Build(Objects.StructureLogContext context, StructureLogReference logReference, StructureLogReferenceClass previousReferenceClass, StructureLogReferenceClass referenceClass)
        {
            var xml = new ReferenceClassUpdateXMLDescription(logReference, previousReferenceClass, referenceClass);
            var logRecord = new LogRecordUpdateReferenceClass(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
