/*
 * Builds the structure-log record for updating a reference parameter. The description receives the
 * owning reference, then the previous parameter, then the current one, and the record pairs that
 * description with the context.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogUpdateReferenceParameter
    {
        #region Методы

        public static LogRecordUpdateReferenceParameter Build(Objects.StructureLogContext context, StructureLogReference logReference, StructureLogParameter prevLogParameter, StructureLogParameter logParameter)
        {
            var description = new ReferenceParameterUpdateXMLDescription(logReference, prevLogParameter, logParameter);
            var record = new LogRecordUpdateReferenceParameter(description, context);
            return record;
        }

        #endregion Методы
    }
}
