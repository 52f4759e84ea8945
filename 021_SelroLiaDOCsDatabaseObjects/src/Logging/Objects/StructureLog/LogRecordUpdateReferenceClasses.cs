/*
 * Holds a log record for updating a reference class; the constructor forwards a
 * ReferenceClassUpdateXMLDescription and the context to LogRecordBaseStructure.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog
{
    internal class LogRecordUpdateReferenceClass : LogRecordBaseStructure
    {
        public LogRecordUpdateReferenceClass(ReferenceClassUpdateXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }
}
