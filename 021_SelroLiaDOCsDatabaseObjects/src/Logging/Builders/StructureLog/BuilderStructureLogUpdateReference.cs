/*
 * Builds the structure-log record for updating a reference. The previous and the current state are
 * both passed into one XML description, previous first, and the record pairs it with the context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogUpdateReference
    {
        #region Методы

        public static LogRecordUpdateReference Build(Objects.StructureLogContext context, StructureLogReference previousLogReference, StructureLogReference logReference)
        {
            var xml = new ReferenceUpdateXMLDescription(previousLogReference, logReference);
            var logRecord = new LogRecordUpdateReference(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
