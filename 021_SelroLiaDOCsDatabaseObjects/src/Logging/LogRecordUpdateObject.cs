/*
 * Log record for changes to an object's attributes. It can report whether the update changed
 * anything and removes empty links from its description before it is saved.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала изменения атрибутов объекта
    /// </summary>
    internal class LogRecordUpdateObject : LogRecordBaseData
    {
        public LogRecordUpdateObject(DataLogContext context, Guid objectGuid, ObjectUpdateXMLDescription description) : base(objectGuid, description, context)
        {
        }

        /// <summary>
        /// Обновление поля не вызвало физического изменения данных
        /// </summary>
        public bool IsEmpty
        {
            // Parameters?.Count == 0 is false when a list is null, so the record counts as empty
            // only when both lists exist and both have no items.
            get
            {
                ObjectUpdateXMLDescription description = (ObjectUpdateXMLDescription)Description;
                return description.Parameters?.Count == 0 && description.Links?.Count == 0;
            }
        }

        public override void PrepareToSave()
        {
            // The base step runs before empty links are removed.
            base.PrepareToSave();

            ((ObjectUpdateXMLDescription)Description).RemoveEmptyLinks();
        }
    }
}
