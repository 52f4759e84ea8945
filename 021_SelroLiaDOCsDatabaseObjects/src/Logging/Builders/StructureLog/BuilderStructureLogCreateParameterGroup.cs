/*
 * Builds the structure-log record for creating a parameter group: the reference is wrapped in an
 * XML description, which is then combined with the context into a LogRecordCreateGroupReference.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogCreateParameterGroup
    {
        #region Методы

        public static LogRecordCreateGroupReference Build(Objects.StructureLogContext context, StructureLogReference logReference)
        {
            var xml = new ReferenceCreateGroupXMLDescription(logReference);
            var logRecord = new LogRecordCreateGroupReference(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
