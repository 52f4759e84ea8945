/*
 * Builds the structure-log record for deleting a class from a reference; both the reference and
 * the removed class go into one XML description, which the record then pairs with the context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogDeleteReferenceClass
    {
        #region Методы

        public static LogRecordDeleteReferenceClass Build(Objects.StructureLogContext context, StructureLogReference logReference, StructureLogReferenceClass referenceClass)
        {
            var xml = new ReferenceClassDeleteXMLDescription(logReference, referenceClass);
            var logRecord = new LogRecordDeleteReferenceClass(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
