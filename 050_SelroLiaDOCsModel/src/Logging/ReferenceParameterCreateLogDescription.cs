using System;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Запись журнала базы данных создания нового параметра справочника
/// </summary>
public class ReferenceParameterCreateLogDescription : StructureLogBaseLogDescription
{
    #region Выделение памяти под структуры данных

    private readonly ReferenceParameterCreateXmlDescription _referenceParameterCreateXmlDescription;

    private readonly Lazy<ParameterPropertiesLog> _parameterProperties;

    #endregion

    #region methods

    /// <summary>
    /// Формирование записи в журнальной базе данных XML-описания создания нового параметра справочника
    /// </summary>
    /// <param name="referenceParameterCreateXmlDescription">Запись журнала создания нового параметра справочника</param>
    /// <exception cref="ArgumentNullException"></exception>
    internal ReferenceParameterCreateLogDescription(ReferenceParameterCreateXmlDescription referenceParameterCreateXmlDescription)
        : base(referenceParameterCreateXmlDescription)
    {
        // The base constructor runs first and already receives the same argument, so the null
        // check here happens after the base has seen it.
        _referenceParameterCreateXmlDescription = referenceParameterCreateXmlDescription ?? throw new ArgumentNullException(nameof(referenceParameterCreateXmlDescription));
        // The properties wrapper is built lazily. If the XML holds no ParameterProperties, the
        // wrapper constructor throws on first access, not here.
        _parameterProperties = new(CreateParameterProperties);
    }

    #region Create

    /// <summary>
    /// Создание описания свойств для нового параметра
    /// </summary>
    /// <returns>Запись параметра</returns>
    private ParameterPropertiesLog CreateParameterProperties() => new(_referenceParameterCreateXmlDescription.ParameterProperties);

    #endregion

    #endregion

    #region properties

    /// <summary>
    /// Описание свойств параметра
    /// </summary>
    public ParameterPropertiesLog ParameterProperties => _parameterProperties.Value;

    #endregion
}
