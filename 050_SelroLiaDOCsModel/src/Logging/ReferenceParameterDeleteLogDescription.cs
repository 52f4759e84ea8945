using System;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Запись журнала базы данных удаления параметра справочника
/// </summary>
public class ReferenceParameterDeleteLogDescription : StructureLogBaseLogDescription
{
    #region Выделение памяти под структуры данных

    private readonly ReferenceParameterDeleteXmlDescription _referenceParameterDeleteXmlDescription;

    private readonly Lazy<ParameterPropertiesLog> _parameterProperties;

    #endregion

    #region methods

    /// <summary>
    /// Формирование записи в журнальной базе данных XML-описания удаления параметра справочника
    /// </summary>
    /// <param name="referenceParameterDeleteXmlDescription">Запись журнала удаления параметра справочника</param>
    /// <exception cref="ArgumentNullException"></exception>
    internal ReferenceParameterDeleteLogDescription(ReferenceParameterDeleteXmlDescription referenceParameterDeleteXmlDescription)
        : base(referenceParameterDeleteXmlDescription)
    {
        // The base constructor runs first and already receives the same argument, so the null
        // check here happens after the base has seen it.
        _referenceParameterDeleteXmlDescription = referenceParameterDeleteXmlDescription ?? throw new ArgumentNullException(nameof(referenceParameterDeleteXmlDescription));
        // The properties wrapper is built lazily. If the XML holds no ParameterProperties, the
        // wrapper constructor throws on first access, not here.
        _parameterProperties = new(CreateParameterProperties);
    }

    #region Create

    /// <summary>
    /// Создание описания свойств удаляемого параметра
    /// </summary>
    /// <returns>Запись параметра</returns>
    private ParameterPropertiesLog CreateParameterProperties() => new(_referenceParameterDeleteXmlDescription.ParameterProperties);

    #endregion

    #endregion

    #region properties

    /// <summary>
    /// Описание свойств параметра
    /// </summary>
    public ParameterPropertiesLog ParameterProperties => _parameterProperties.Value;

    #endregion
}
