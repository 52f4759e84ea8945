/*
 * Log record for creating an object. Before saving, it strips empty links from its description.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала создания объекта
    /// </summary>
    internal class LogRecordCreateObject : LogRecordBaseData
    {
        public LogRecordCreateObject(Guid objectGuid, ObjectCreateXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }

        public override void PrepareToSave()
        {
            // The base step runs first, then empty links are removed from the description before
            // it is stored.
            base.PrepareToSave();

            ((ObjectCreateXMLDescription)Description).RemoveEmptyLinks();
        }
    }
}
