using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала удаления версии объекта и всех предшествующих хронологически
    /// </summary>
    internal class LogRecordDeleteVersion : LogRecordBaseData
    {
        /// <summary>
        /// Internal constructor: version deletion records are created only inside this assembly.
        /// </summary>
        internal LogRecordDeleteVersion(Guid objectGuid, ObjectDeleteVersionXMLDescription description, DataLogContext context) : base(objectGuid, description, context)
        {
        }
    }
}
