using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала удаления объекта из корзины
    /// </summary>
    internal class LogRecordDeleteFromRecycleBin : LogRecordBaseData
    {
        /// <summary>
        /// Record of removal from the recycle bin; it adds nothing to the base record.
        /// </summary>
        public LogRecordDeleteFromRecycleBin(Guid objectGuid, ObjectDeleteFromRecycleBinXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
