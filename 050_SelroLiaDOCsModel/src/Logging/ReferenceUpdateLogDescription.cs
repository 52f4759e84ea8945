/*
 * Read-side view of an object update event. The base class reads the shared event fields. The
 * ReferencePropertiesDiff part of the XML, which lists each changed property with its new and
 * previous values, is wrapped in a PropertiesDiffLogDescription only on the first
 * ParameterProperties read.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Описание изменения объекта. Событие <see cref="StructureLogBaseLogDescription.Action"/> имеет значение
    /// <see cref="SelroLia.DOCs.Data.Logging.StructureLog.UpdateReference"/>.
    /// </summary>
    public class ReferenceUpdateLogDescription : StructureLogBaseLogDescription
    {
        private readonly ReferenceUpdateXmlDescription _referenceUpdateXmlDescription;
        private readonly Lazy<PropertiesDiffLogDescription> _referencePropertiesDiff;

        internal ReferenceUpdateLogDescription(ReferenceUpdateXmlDescription referenceUpdateXmlDescription) : base(referenceUpdateXmlDescription)
        {
            _referenceUpdateXmlDescription = referenceUpdateXmlDescription ?? throw new ArgumentNullException(nameof(referenceUpdateXmlDescription));
            // Lazy's default thread-safe mode means concurrent first reads share one diff object.
            // If the factory throws, the exception is cached and rethrown on each later read.
            _referencePropertiesDiff = new Lazy<PropertiesDiffLogDescription>(CreateReferencePropertiesDiff);
        }

        /// <summary>
        /// Изменения в свойствах объекта.
        /// </summary>
        public PropertiesDiffLogDescription ParameterProperties
        {
            get { return _referencePropertiesDiff.Value; }
        }

        private PropertiesDiffLogDescription CreateReferencePropertiesDiff()
        {
            // Only the diff section of the XML is passed on; the base fields stay with the base
            // class.
            return new PropertiesDiffLogDescription(_referenceUpdateXmlDescription.ReferencePropertiesDiff);
        }
    }
}
