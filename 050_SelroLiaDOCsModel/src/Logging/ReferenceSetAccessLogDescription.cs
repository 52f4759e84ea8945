using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data.Logging.StructureLog;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Описание установки прав на объект. Событие <see cref="StructureLogBaseLogDescription.Action"/> имеет значение
    /// <see cref="StructureLogEventType.SetAccess"/>.
    /// </summary>
    public class ReferenceSetAccessLogDescription : StructureLogBaseLogDescription
    {
        private readonly ReferenceSetAccessXmlDescription _referenceSetAccessXmlDescription;
        /// <summary>
        /// The conversion runs on first access and the list is then cached, so callers that modify
        /// it change what later reads return.
        /// </summary>
        private readonly Lazy<List<AccessObjectLogDescription>> _accessObjects;

        internal ReferenceSetAccessLogDescription(ReferenceSetAccessXmlDescription referenceSetAccessXmlDescription) : base(referenceSetAccessXmlDescription)
        {
            _referenceSetAccessXmlDescription = referenceSetAccessXmlDescription ?? throw new ArgumentNullException(nameof(referenceSetAccessXmlDescription));
            // The factory treats a record without AccessObjects as having an empty list when
            // ParameterProperties is first read.
            _accessObjects = new Lazy<List<AccessObjectLogDescription>>(CreateAccessObjects);
        }

        /// <summary>
        /// Объекты с установленными правами доступа на объект.
        /// </summary>
        public List<AccessObjectLogDescription> ParameterProperties
        {
            get { return _accessObjects.Value; }
        }

        private List<AccessObjectLogDescription> CreateAccessObjects()
        {
            // ConvertAll keeps the order and count of the XML list, one description per entry.
            return _referenceSetAccessXmlDescription.AccessObjects?.ConvertAll(x => new AccessObjectLogDescription(x)) ?? new List<AccessObjectLogDescription>();
        }
    }
}
