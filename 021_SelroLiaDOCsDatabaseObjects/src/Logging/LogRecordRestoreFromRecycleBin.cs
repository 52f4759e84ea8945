/*
 * Log record for restoring an object from the recycle bin; the LogRecordBaseData constructor fills
 * every field from description and context.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала Восстановление объекта из корзины
    /// </summary>
    internal class LogRecordRestoreFromRecycleBin : LogRecordBaseData
    {
        public LogRecordRestoreFromRecycleBin(Guid objectGuid, ObjectRestoreFromRecycleBinXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
