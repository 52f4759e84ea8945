/*
 * A data-log record for an owner change on an object. It adds nothing to LogRecordBaseData except
 * requiring an ObjectChangeOwnerXmlDescription.
 */
using System;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class LogRecordChangeOwner : LogRecordBaseData
    {
        public LogRecordChangeOwner(Guid objectGuid, ObjectChangeOwnerXmlDescription description, DataLogContext context)
            : base(objectGuid, description, context)
        {
        }
    }
}
