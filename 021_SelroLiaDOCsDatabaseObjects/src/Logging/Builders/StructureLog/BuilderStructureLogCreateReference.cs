/*
 * Builds the structure-log record for creating a reference: the reference becomes an XML
 * description, and the record is made from that description and the shared context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogCreateReference
    {
        #region Методы

        public static LogRecordCreateReference Build(Objects.StructureLogContext context, StructureLogReference logReference)
        {
            var xml = new ReferenceCreateXMLDescription(logReference);
            var logRecord = new LogRecordCreateReference(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
