/*
 * Holds a log record for creating a reference class; it accepts only a
 * ReferenceClassCreateXMLDescription and passes it with the context to LogRecordBaseStructure
 * unchanged.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog
{
    internal class LogRecordCreateReferenceClass : LogRecordBaseStructure
    {
        public LogRecordCreateReferenceClass(ReferenceClassCreateXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }

    }
}
