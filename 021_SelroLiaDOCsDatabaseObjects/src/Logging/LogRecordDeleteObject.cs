/*
 * Log record for the final deletion of an object; the LogRecordBaseData constructor fills every
 * field from description and context.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала окончательного удаления объекта
    /// </summary>
    internal class LogRecordDeleteObject : LogRecordBaseData
    {
        public LogRecordDeleteObject(Guid objectGuid, ObjectDeleteXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
