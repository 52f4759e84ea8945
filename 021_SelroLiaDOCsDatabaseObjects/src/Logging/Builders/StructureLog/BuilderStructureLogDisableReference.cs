/*
 * Builds the structure-log record for disabling a reference: the reference becomes an XML
 * description, and the record is made from that description and the context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogDisableReference
    {
        #region Методы

        public static LogRecordDisableReference Build(Objects.StructureLogContext context, StructureLogReference logReference)
        {
            var xml = new ReferenceDisableXMLDescription(logReference);
            var logRecord = new LogRecordDisableReference(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
