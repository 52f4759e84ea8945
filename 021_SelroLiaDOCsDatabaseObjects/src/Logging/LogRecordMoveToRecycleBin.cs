using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала перемещения объекта в корзину
    /// </summary>
    internal class LogRecordMoveToRecycleBin : LogRecordBaseData
    {
        /// <summary>
        /// Record of moving an object to the recycle bin; it adds nothing to the base record.
        /// </summary>
        public LogRecordMoveToRecycleBin(Guid objectGuid, ObjectMoveToRecycleBinXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
