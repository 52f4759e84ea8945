using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала изменения даты подписывания подписи
    /// </summary>
    internal class LogRecordSignatureUpdateDate : LogRecordBaseData
    {
        /// <summary>
        /// Record of changing a signing date; all data comes from the base constructor.
        /// </summary>
        public LogRecordSignatureUpdateDate(Guid objectGuid, SignatureUpdateDateXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
