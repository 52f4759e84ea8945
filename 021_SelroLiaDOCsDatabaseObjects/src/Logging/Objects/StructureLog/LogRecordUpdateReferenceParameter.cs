/*
 * Holds a log record for updating a reference parameter; it accepts only a
 * ReferenceParameterUpdateXMLDescription and passes it with the context to the base.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.StructureLog;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog
{
    internal class LogRecordUpdateReferenceParameter : LogRecordBaseStructure
    {
        public LogRecordUpdateReferenceParameter(ReferenceParameterUpdateXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }
}
