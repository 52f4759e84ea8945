/*
 * Holds a log record for deleting a reference parameter; the constructor forwards its
 * ReferenceParameterDeleteXMLDescription and the context to LogRecordBaseStructure unchanged.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.StructureLog;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog
{
    internal class LogRecordDeleteReferenceParameter : LogRecordBaseStructure
    {
        public LogRecordDeleteReferenceParameter(ReferenceParameterDeleteXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }
}
