/*
 * Builds the structure-log record for deleting a parameter group: the reference is wrapped in an
 * XML description, which is then combined with the context into a LogRecordDeleteGroupReference.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogDeleteParameterGroup
    {
        #region Методы

        public static LogRecordDeleteGroupReference Build(Objects.StructureLogContext context, StructureLogReference logReference)
        {
            var xml = new ReferenceDeleteGroupXMLDescription(logReference);
            var logRecord = new LogRecordDeleteGroupReference(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
