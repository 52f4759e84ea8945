/*
 * Holds a log record for creating a reference parameter; the constructor takes only a
 * ReferenceParameterCreateXMLDescription and forwards it and the structure log context to
 * LogRecordBaseStructure.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.StructureLog;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog
{
    internal class LogRecordCreateReferenceParameter : LogRecordBaseStructure
    {
        public LogRecordCreateReferenceParameter(ReferenceParameterCreateXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }

    }
}
