using System;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Базовый класс для описания событий журнала структуры.
    /// </summary>
    public class StructureLogBaseLogDescription
    {
        /// <summary>
        /// Holds the shared fields that every event-specific description reads through.
        /// </summary>
        private readonly StructureLogBaseXmlDescription _structureLogBaseXmlDescription;

        internal StructureLogBaseLogDescription(StructureLogBaseXmlDescription structureLogBaseXmlDescription)
        {
            // Every derived description passes its XML record through here, so null is rejected
            // once for all event types.
            _structureLogBaseXmlDescription = structureLogBaseXmlDescription ?? throw new ArgumentNullException(nameof(structureLogBaseXmlDescription));
        }

        /// <summary>
        /// Действие, выполненное со структурой объекта. Параметры действий описаны в
        /// <see cref="SelroLia.DOCs.Data.Logging.StructureLog.StructureLogEventType"/>.
        /// </summary>
        public string Action
        {
            // A raw string from the XML, not parsed into StructureLogEventType, so unknown actions
            // still load.
            get { return _structureLogBaseXmlDescription.Action; }
        }

        /// <summary>
        /// Уникальный идентификатор объекта.
        /// </summary>
        public Guid ReferenceGuid
        {
            get { return _structureLogBaseXmlDescription.ReferenceGuid; }
        }

        /// <summary>
        /// Наименование объекта.
        /// </summary>
        public string ReferenceCaption
        {
            get { return _structureLogBaseXmlDescription.ReferenceCaption; }
        }

        /// <summary>
        /// Имя таблицы объекта.
        /// </summary>
        public string TableName
        {
            get { return _structureLogBaseXmlDescription.TableName; }
        }
    }
}
