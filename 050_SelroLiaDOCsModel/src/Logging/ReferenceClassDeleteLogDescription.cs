using System;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Запись журнала базы данных удаления класса справочника
/// </summary>
public class ReferenceClassDeleteLogDescription : StructureLogBaseLogDescription
{
    #region Выделение памяти под структуры данных

    private readonly ReferenceClassDeleteXmlDescription _referenceClassDeleteXmlDescription;

    private readonly Lazy<ReferenceClassPropertiesLog> _referenceClassProperties;

    #endregion

    #region methods

    /// <summary>
    /// Формирование записи в журнальной базе данных XML-описания удаления класса справочника
    /// </summary>
    /// <param name="referenceClassDeleteXmlDescription">Запись журнала удаления класса справочника</param>
    /// <exception cref="ArgumentNullException"></exception>
    internal ReferenceClassDeleteLogDescription(ReferenceClassDeleteXmlDescription referenceClassDeleteXmlDescription)
        : base(referenceClassDeleteXmlDescription)
    {
        // The base constructor runs first and already receives the same argument, so the null
        // check here happens after the base has seen it.
        _referenceClassDeleteXmlDescription = referenceClassDeleteXmlDescription ?? throw new ArgumentNullException(nameof(referenceClassDeleteXmlDescription));
        // The class properties are wrapped lazily. A missing element throws only when
        // ReferenceClassProperties is first read.
        _referenceClassProperties = new(CreateReferenceClassProperties);
    }

    #region Create

    /// <summary>
    /// Создание описания свойств удаляемого класса
    /// </summary>
    /// <returns>Запись класса</returns>
    private ReferenceClassPropertiesLog CreateReferenceClassProperties() => new(_referenceClassDeleteXmlDescription.ReferenceClassProperties);

    #endregion

    #endregion

    #region properties

    /// <summary>
    /// Описание свойств класса
    /// </summary>
    public ReferenceClassPropertiesLog ReferenceClassProperties => _referenceClassProperties.Value;

    #endregion
}
