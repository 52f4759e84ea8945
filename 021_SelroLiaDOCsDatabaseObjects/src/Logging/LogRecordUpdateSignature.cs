/*
 * Log record for changing a signature; the LogRecordBaseData constructor fills every field from
 * the description and context.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала изменения подписи
    /// </summary>
    internal class LogRecordUpdateSignature : LogRecordBaseData
    {
        public LogRecordUpdateSignature(Guid objectGuid, SignatureUpdateXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
