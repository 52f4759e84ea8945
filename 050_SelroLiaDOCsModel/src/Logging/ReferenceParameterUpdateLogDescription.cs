using System;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Запись журнала базы данных обновления параметра справочника
/// </summary>
public class ReferenceParameterUpdateLogDescription : StructureLogBaseLogDescription
{
    #region Выделение памяти под структуры данных

    private readonly ReferenceParameterUpdateXmlDescription _referenceParameterUpdateXmlDescription;

    private readonly Lazy<ParameterPropertiesLog> _previousParameterProperties;

    private readonly Lazy<ParameterPropertiesLog> _parameterProperties;

    #endregion

    #region methods

    /// <summary>
    /// Формирование записи в журнальной базе данных XML-описания обновления параметра справочника
    /// </summary>
    /// <param name="referenceParameterUpdateXmlDescription">Запись журнала обновления параметра справочника</param>
    /// <exception cref="ArgumentNullException"></exception>
    internal ReferenceParameterUpdateLogDescription(ReferenceParameterUpdateXmlDescription referenceParameterUpdateXmlDescription)
        : base(referenceParameterUpdateXmlDescription)
    {
        // The base constructor runs first and already receives the same argument, so the null
        // check here happens after the base has seen it.
        _referenceParameterUpdateXmlDescription = referenceParameterUpdateXmlDescription ?? throw new ArgumentNullException(nameof(referenceParameterUpdateXmlDescription));
        // The previous and new states are separate lazy values, so reading one does not build the
        // other.
        _previousParameterProperties = new(CreatePreviousParameterProperties);
        // A missing ParameterProperties element throws only when this property is first read.
        _parameterProperties = new(CreateParameterProperties);
    }

    #region Create

    /// <summary>
    /// Создание описания предыдущих свойств для параметра
    /// </summary>
    /// <returns>Запись параметра</returns>
    private ParameterPropertiesLog CreatePreviousParameterProperties() => new(_referenceParameterUpdateXmlDescription.PreviousParameterProperties);

    /// <summary>
    /// Создание описания свойств обновлённого параметра
    /// </summary>
    /// <returns>Запись параметра</returns>
    private ParameterPropertiesLog CreateParameterProperties() => new(_referenceParameterUpdateXmlDescription.ParameterProperties);

    #endregion

    #endregion

    #region properties

    /// <summary>
    /// Предыдущее описание свойств параметра
    /// </summary>
    public ParameterPropertiesLog PreviousParameterProperties => _previousParameterProperties.Value;

    /// <summary>
    /// Описание обновлённых свойств параметра
    /// </summary>
    public ParameterPropertiesLog ParameterProperties => _parameterProperties.Value;

    #endregion
}
