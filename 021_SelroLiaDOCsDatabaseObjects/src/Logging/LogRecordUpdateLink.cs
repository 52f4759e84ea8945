using System;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Запись журнала обновления значения связи на родительском объекте
    /// </summary>
    internal class LogRecordUpdateLink : LogRecordBaseData
    {
        /// <summary>
        /// Record of a link value changed on the parent object. The caller passes the link
        /// identifier explicitly.
        /// </summary>
        public LogRecordUpdateLink(
            Guid objectGuid, 
            Guid linkGuid,
            ObjectUpdateLinkXMLDescription description, 
            DataLogContext context) : base(objectGuid, description, context)
        {
            LinkGuid = linkGuid;
        }

        /// <summary>
        /// Глобальный идентификатор изменённой связи
        /// </summary>
        public Guid LinkGuid { get; }

        /// <summary>
        /// Обновление поля не вызвало физического изменения данных
        /// </summary>
        public bool IsEmpty => ((ObjectUpdateLinkXMLDescription)Description).Parameters?.Count == 0;
    }
}
