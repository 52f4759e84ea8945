/*
 * Builds the structure-log record for deleting a reference parameter; the owning reference and the
 * parameter are described together in XML, and the record is made from that description and the
 * context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogDeleteReferenceParameter
    {
        #region Методы

        public static LogRecordDeleteReferenceParameter Build(Objects.StructureLogContext context, StructureLogReference logReference, StructureLogParameter logParameter)
        {
            var description = new ReferenceParameterDeleteXMLDescription(logReference, logParameter);
            var record = new LogRecordDeleteReferenceParameter(description, context);
            return record;
        }

        #endregion Методы
    }
}
