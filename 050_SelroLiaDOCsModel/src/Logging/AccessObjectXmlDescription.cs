using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Хранит информацию о правах доступа объекта данных.
    /// </summary>
    [XmlRoot("AccessObject")]
    public class AccessObjectXmlDescription
    {
        /// <summary>
        /// Идентификатор типа.
        /// </summary>
        public string AccessTypeID
        {
            // AccessTypeID and AccessDirection stay as the raw strings from the XML. They are not
            // parsed or checked here.
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор группы пользователей.
        /// </summary>
        public Guid AccessGroupGuid
        {
            // A GUID element that is absent from the XML leaves Guid.Empty, which is the default
            // value. Callers cannot tell an absent element from a stored empty GUID.
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор пользователя.
        /// </summary>
        public Guid UserGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор информационного объекта (папки).
        /// </summary>
        public Guid ReferenceGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор элемента данных.
        /// </summary>
        public Guid ObjectGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор стадии жизненного цикла.
        /// </summary>
        public Guid StageGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор типа связи.
        /// </summary>
        public Guid LinkTypeGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор связи.
        /// </summary>
        public Guid LinkGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Идентификатор стороны связи для доступа.
        /// </summary>
        public string AccessDirection
        {
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор группы из параметров объекта.
        /// </summary>
        public Guid xAuthorGuid
        {
            // The x-prefixed GUIDs describe where an access entry was derived from. They follow
            // the same rule: an absent element gives Guid.Empty.
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор информационного объекта-источника для прав доступа.
        /// </summary>
        public Guid xReferenceGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор элемента данных-источника для прав доступа.
        /// </summary>
        public Guid xObjectGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор записи доступа-источника.
        /// </summary>
        public Guid xAccessObjectGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Глобальный идентификатор группы из атрибутов папки.
        /// </summary>
        public Guid xReferenceAuthorGroupGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Признак того, что запись о правах доступа помечена на удаление.
        /// </summary>
        public bool Delete
        {
            // An absent Delete element reads as false, so an entry counts as not marked for
            // deletion unless the XML says otherwise.
            get;
            set;
        }

        /// <summary>
        /// Наследуется от.
        /// </summary>
        public string InheritedFrom
        {
            // A free string as stored. It is not resolved to any object here.
            get;
            set;
        }
    }
}
