/*
 * Read-side view of an object deletion event. It exposes the deleted object's properties as
 * recorded in the log. The base class reads the shared event fields from the same XML description.
 * The properties are wrapped in a ReferencePropertiesLog lazily on the first ParameterProperties
 * read, and the same wrapper is returned afterwards.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Описание удаления объекта. Событие <see cref="StructureLogBaseLogDescription.Action"/> имеет значение
    /// <see cref="SelroLia.DOCs.Data.Logging.StructureLog.DeleteReference"/>.
    /// </summary>
    public class ReferenceDeleteLogDescription : StructureLogBaseLogDescription
    {
        private readonly ReferenceDeleteXmlDescription _referenceDeleteXmlDescription;
        private readonly Lazy<ReferencePropertiesLog> _referenceProperties;

        internal ReferenceDeleteLogDescription(ReferenceDeleteXmlDescription referenceDeleteXmlDescription) : base(referenceDeleteXmlDescription)
        {
            _referenceDeleteXmlDescription = referenceDeleteXmlDescription ?? throw new ArgumentNullException(nameof(referenceDeleteXmlDescription));
            // The Lazy runs CreateReferenceProperties at most once, even across threads. If the
            // XML lacks ReferenceProperties, the ArgumentNullException from ReferencePropertiesLog
            // is cached and rethrown on each read.
            _referenceProperties = new Lazy<ReferencePropertiesLog>(CreateReferenceProperties);
        }

        /// <summary>
        /// Свойства объекта.
        /// </summary>
        public ReferencePropertiesLog ParameterProperties
        {
            get { return _referenceProperties.Value; }
        }

        private ReferencePropertiesLog CreateReferenceProperties()
        {
            return new ReferencePropertiesLog(_referenceDeleteXmlDescription.ReferenceProperties);
        }
    }
}
