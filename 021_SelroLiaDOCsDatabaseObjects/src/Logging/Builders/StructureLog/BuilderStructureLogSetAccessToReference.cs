/*
 * Builds the structure-log record for setting access on a reference. The reference and the
 * read-only collection of access objects are passed together into one XML description, and the
 * record is then made from that description and the context.
 */
using System.Collections.Generic;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.StructureLog
{
    internal static class BuilderStructureLogSetAccessToReference
    {
        #region Методы

        public static LogRecordSetAccessToReference Build(Objects.StructureLogContext context, StructureLogReference logReference, IReadOnlyCollection<AccessObjectXmlDescription> accessObjects)
        {
            var xml = new ReferenceSetAccessXMLDescription(logReference, accessObjects);
            var logRecord = new LogRecordSetAccessToReference(xml, context);
            return logRecord;
        }

        #endregion Методы
    }
}
