/*
 * Builds the structure-log record for deleting a link reference: the reference is wrapped in an
 * XML description first, and the record is made from that description and the context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogDeleteLinkReference
    {
        #region Методы

        public static LogRecordDeleteLinkReference Build(Objects.StructureLogContext context, StructureLogReference logReference)
        {
            var xml = new ReferenceDeleteLinkXMLDescription(logReference);
            var logRecord = new LogRecordDeleteLinkReference(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
