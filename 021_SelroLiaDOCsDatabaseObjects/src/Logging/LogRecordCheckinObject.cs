/*
 * Log record for checking an object in; the LogRecordBaseData constructor fills every field from
 * the description and context.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала освобождения объекта
    /// </summary>
    internal class LogRecordCheckinObject : LogRecordBaseData
    {
        public LogRecordCheckinObject(Guid objectGuid, ObjectCheckinXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
