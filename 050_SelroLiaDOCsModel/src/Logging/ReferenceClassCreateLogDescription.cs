using System;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Запись журнала базы данных создания нового класса справочника
/// </summary>
public class ReferenceClassCreateLogDescription : StructureLogBaseLogDescription
{
    #region Выделение памяти под структуры данных

    private readonly ReferenceClassCreateXmlDescription _referenceClassCreateXmlDescription;

    private readonly Lazy<ReferenceClassPropertiesLog> _referenceClassProperties;

    #endregion

    #region methods

    /// <summary>
    /// Формирование записи в журнальной базе данных XML-описания создания нового класса справочника
    /// </summary>
    /// <param name="referenceClassCreateXmlDescription">Запись журнала создания нового класса справочника</param>
    /// <exception cref="ArgumentNullException"></exception>
    internal ReferenceClassCreateLogDescription(ReferenceClassCreateXmlDescription referenceClassCreateXmlDescription)
        : base(referenceClassCreateXmlDescription)
    {
        // The base constructor runs first and already receives the same argument, so the null
        // check here happens after the base has seen it.
        _referenceClassCreateXmlDescription = referenceClassCreateXmlDescription ?? throw new ArgumentNullException(nameof(referenceClassCreateXmlDescription));
        // The class properties are wrapped lazily. A missing element throws only when
        // ParameterProperties is first read.
        _referenceClassProperties = new(CreateReferenceClassProperties);
    }

    #region Create

    /// <summary>
    /// Создание описания свойств для нового класса
    /// </summary>
    /// <returns>Запись класса</returns>
    private ReferenceClassPropertiesLog CreateReferenceClassProperties() => new(_referenceClassCreateXmlDescription.ReferenceClassProperties);

    #endregion

    #endregion

    #region properties

    /// <summary>
    /// Описание свойств класса
    /// </summary>
    public ReferenceClassPropertiesLog ParameterProperties => _referenceClassProperties.Value;

    #endregion
}
