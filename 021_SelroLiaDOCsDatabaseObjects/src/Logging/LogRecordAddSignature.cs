/*
 * Log record for adding a signature; the LogRecordBaseData constructor fills every field from the
 * description and context.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала добавления подписи
    /// </summary>
    internal class LogRecordAddSignature : LogRecordBaseData
    {
        public LogRecordAddSignature(Guid objectGuid, SignatureAddXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
