/*
 * Holds a log record for deleting a reference class; it accepts only a
 * ReferenceClassDeleteXMLDescription and hands it with the context to LogRecordBaseStructure.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog
{
    internal class LogRecordDeleteReferenceClass : LogRecordBaseStructure
    {
        public LogRecordDeleteReferenceClass(ReferenceClassDeleteXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }
}
