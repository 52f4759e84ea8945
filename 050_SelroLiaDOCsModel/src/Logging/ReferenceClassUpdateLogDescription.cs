/*
 * Read-side view of a class-update event. It passes the deserialized XML description to the base
 * class for the shared event fields and keeps it for itself. It builds a
 * PropertiesDiffLogDescription from ClassPropertiesDiff only when ParameterProperties is first
 * read. Later reads return that same instance.
 */
#nullable enable

using System;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Описание изменения класса объекта. Событие
/// <see cref="StructureLogBaseLogDescription.Action"/> имеет значение
/// <see cref="SelroLia.DOCs.Data.Logging.StructureLog.UpdateReferenceClass"/>
/// </summary>
public class ReferenceClassUpdateLogDescription : StructureLogBaseLogDescription
{
    private readonly ReferenceClassUpdateXmlDescription _referenceClassUpdateXmlDescription;
    private readonly Lazy<PropertiesDiffLogDescription> _classPropertiesDiff;

    internal ReferenceClassUpdateLogDescription(ReferenceClassUpdateXmlDescription referenceClassUpdateXmlDescription) :
        base(referenceClassUpdateXmlDescription)
    {
        this._referenceClassUpdateXmlDescription = referenceClassUpdateXmlDescription
                                                   ?? throw new ArgumentNullException(
                                                       nameof(referenceClassUpdateXmlDescription));
        // A Lazy<T> built from a factory uses thread-safe execution-and-publication mode, so
        // concurrent first reads run CreateClassPropertiesDiff once. An exception thrown by the
        // factory is cached and rethrown on every later read.
        this._classPropertiesDiff = new Lazy<PropertiesDiffLogDescription>(CreateClassPropertiesDiff);
    }

    /// <summary>
    /// Свойства класса объекта.
    /// </summary>
    public PropertiesDiffLogDescription ParameterProperties
    {
        get { return this._classPropertiesDiff.Value; }
    }

    private PropertiesDiffLogDescription CreateClassPropertiesDiff()
    {
        return new PropertiesDiffLogDescription(this._referenceClassUpdateXmlDescription.ClassPropertiesDiff);
    }
}
