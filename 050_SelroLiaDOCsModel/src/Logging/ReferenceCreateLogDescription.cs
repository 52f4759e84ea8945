/*
 * Read-side view of an object creation event. The base class exposes the shared event fields.
 * ReferenceProperties from the XML is wrapped in a ReferencePropertiesLog only when
 * ParameterProperties is first read, and that instance is returned from then on.
 */
#nullable enable

using System;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Описание создания объекта. Событие <see cref="StructureLogBaseLogDescription.Action"/> имеет значение
/// <see cref="SelroLia.DOCs.Data.Logging.StructureLog.CreateReference"/>.
/// </summary>
public class ReferenceCreateLogDescription : StructureLogBaseLogDescription
{
    private readonly ReferenceCreateXmlDescription _referenceCreateXmlDescription;
    private readonly Lazy<ReferencePropertiesLog> _referenceProperties;

    internal ReferenceCreateLogDescription(ReferenceCreateXmlDescription referenceCreateXmlDescription) :
        base(referenceCreateXmlDescription)
    {
        this._referenceCreateXmlDescription = referenceCreateXmlDescription
                                              ?? throw new ArgumentNullException(
                                                  nameof(referenceCreateXmlDescription));
        // The factory runs once under Lazy's default thread-safe mode. A null ReferenceProperties
        // makes it throw ArgumentNullException, which is then rethrown on each read.
        this._referenceProperties = new Lazy<ReferencePropertiesLog>(CreateReferenceProperties);
    }

    /// <summary>
    /// Свойства объекта.
    /// </summary>
    public ReferencePropertiesLog ParameterProperties
    {
        get { return this._referenceProperties.Value; }
    }

    private ReferencePropertiesLog CreateReferenceProperties()
    {
        return new ReferencePropertiesLog(this._referenceCreateXmlDescription.ReferenceProperties);
    }
}
