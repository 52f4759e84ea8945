/*
 * Log record for signing a signature; the LogRecordBaseData constructor fills every field from the
 * description and context.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала подписывания подписи
    /// </summary>
    internal class LogRecordSetSignature : LogRecordBaseData
    {
        public LogRecordSetSignature(Guid objectGuid, SignatureSetXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
