/*
 * Log record for undoing a checkout; the LogRecordBaseData constructor fills every field from
 * description and context.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class LogRecordCheckoutUndoObject : LogRecordBaseData
    {
        public LogRecordCheckoutUndoObject(Guid objectGuid, ObjectCheckoutUndoXMLDescription description, DataLogContext context): base(objectGuid, description, context)
        {
        }
    }
}
