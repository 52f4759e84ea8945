/*
 * A data-log record for clearing access on an object. It adds nothing to LogRecordBaseData except
 * requiring a ClearObjectAccessXmlDescription.
 */
using System;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class LogRecordClearObjectAccess : LogRecordBaseData
    {
        public LogRecordClearObjectAccess(Guid objectGuid, ClearObjectAccessXmlDescription description, DataLogContext context)
            : base(objectGuid, description, context)
        {
        }
    }
}
