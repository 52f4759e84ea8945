/*
 * Builds the structure-log record for creating a class in a reference; both the reference and the
 * new class go into one XML description, which the record then pairs with the context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogCreateReferenceClass
    {
        #region Методы

        public static LogRecordCreateReferenceClass Build(Objects.StructureLogContext context, StructureLogReference logReference, StructureLogReferenceClass referenceClass)
        {
            var xml = new ReferenceClassCreateXMLDescription(logReference, referenceClass);
            var logRecord = new LogRecordCreateReferenceClass(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
