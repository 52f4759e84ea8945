/*
 * Read-side view of a linked-object creation event. The base class exposes the shared event
 * fields. The object's properties are wrapped in a ReferencePropertiesLog only on the first read
 * of ParameterProperties, and that instance is reused afterwards.
 */
#nullable enable

using System;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Описание создания связанного объекта. Событие
/// <see cref="StructureLogBaseLogDescription.Action"/> имеет значение
/// <see cref="SelroLia.DOCs.Data.Logging.StructureLog.CreateLinkedReference"/>.
/// </summary>
public class ReferenceCreateLinkLogDescription : StructureLogBaseLogDescription
{
    private readonly ReferenceCreateLinkXmlDescription _referenceCreateLinkXmlDescription;
    private readonly Lazy<ReferencePropertiesLog> _referenceProperties;

    internal ReferenceCreateLinkLogDescription(ReferenceCreateLinkXmlDescription referenceCreateLinkXmlDescription) :
        base(referenceCreateLinkXmlDescription)
    {
        this._referenceCreateLinkXmlDescription = referenceCreateLinkXmlDescription ??
                                                  throw new ArgumentNullException(nameof(referenceCreateLinkXmlDescription));
        // Lazy defers the wrap. If ReferenceProperties is null, ReferencePropertiesLog throws
        // ArgumentNullException on the first read, and Lazy caches that exception for every later
        // read.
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
        return new ReferencePropertiesLog(this._referenceCreateLinkXmlDescription.ReferenceProperties);
    }
}
