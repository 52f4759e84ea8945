/*
 * Log record for checking an object out; the LogRecordBaseData constructor fills every field from
 * the description and context.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала захвата объекта
    /// </summary>
    internal class LogRecordCheckoutObject : LogRecordBaseData
    {
        public LogRecordCheckoutObject(Guid objectGuid, ObjectCheckoutXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
