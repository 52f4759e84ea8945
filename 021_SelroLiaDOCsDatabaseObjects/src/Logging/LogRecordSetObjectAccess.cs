/*
 * A data-log record for setting access on an object. It adds nothing to LogRecordBaseData except
 * requiring a SetObjectAccessXmlDescription.
 */
using System;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class LogRecordSetObjectAccess : LogRecordBaseData
    {
        public LogRecordSetObjectAccess(Guid objectGuid, SetObjectAccessXmlDescription description, DataLogContext context)
            : base(objectGuid, description, context)
        {
        }
    }
}
