/*
 * Builds the structure-log record for creating a link reference: the reference is wrapped in an
 * XML description first, and the record is made from that description and the context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogCreateLinkReference
    {
        #region Методы

        public static LogRecordCreateLinkReference Build(Objects.StructureLogContext context, StructureLogReference logReference)
        {
            var xml = new ReferenceCreateLinkXMLDescription(logReference);
            var logRecord = new LogRecordCreateLinkReference(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
