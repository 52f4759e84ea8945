/*
 * Log record for deleting a signature; the LogRecordBaseData constructor fills every field from
 * the description and context.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала удаления подписи
    /// </summary>
    internal class LogRecordDeleteSignature : LogRecordBaseData
    {
        public LogRecordDeleteSignature(Guid objectGuid, SignatureDeleteXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
