/*
 * Builds the structure-log record for deleting a reference: the reference becomes an XML
 * description, and the record is made from that description and the shared context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogDeleteReference
    {
        #region Методы

        public static LogRecordDeleteReference Build(Objects.StructureLogContext context, StructureLogReference logReference)
        {
            var xml = new ReferenceDeleteXMLDescription(logReference);
            var logRecord = new LogRecordDeleteReference(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
