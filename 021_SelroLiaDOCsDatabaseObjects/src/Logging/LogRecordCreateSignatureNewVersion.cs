/*
 * Log record for creating a signature on a new version; the LogRecordBaseData constructor fills
 * every field from description and context.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала создания подписи новой версии
    /// </summary>
    internal class LogRecordCreateSignatureNewVersion : LogRecordBaseData
    {
        public LogRecordCreateSignatureNewVersion(Guid objectGuid, SignatureCreateNewVersionXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
