/*
 * Builds the structure-log record for enabling a reference: the reference becomes an XML
 * description, and the record is made from that description and the context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogEnableReference
    {
        #region Методы

        public static LogRecordEnableReference Build(Objects.StructureLogContext context, StructureLogReference logReference)
        {
            var xml = new ReferenceEnableXMLDescription(logReference);
            var logRecord = new LogRecordEnableReference(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
