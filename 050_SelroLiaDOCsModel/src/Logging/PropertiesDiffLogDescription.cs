using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Запись журнала базы данных с описанием обновлённых свойств объекта в базе данных
/// </summary>
public class PropertiesDiffLogDescription
{
    #region Выделение памяти под структуры данных

    private readonly PropertiesDiffXmlDescription _propertiesDiffXmlDescription;

    private readonly Lazy<List<PropertyDiffLogValue>> _values;

    #endregion

    #region methods

    /// <summary>
    /// Формирование записи в журнальной базе данных XML-описания обновлённых свойств объекта в базе данных
    /// </summary>
    /// <param name="propertiesDiffXmlDescription">Запись журнала обновлённых свойств объекта в базе данных</param>
    /// <exception cref="ArgumentNullException"></exception>
    internal PropertiesDiffLogDescription(PropertiesDiffXmlDescription propertiesDiffXmlDescription)
    {
        // A null source is rejected, so the lazy value can read it without checking for null.
        _propertiesDiffXmlDescription = propertiesDiffXmlDescription ?? throw new ArgumentNullException(nameof(propertiesDiffXmlDescription));
        // The value wrappers are built on first access to ChildObject and then reused.
        _values = new(CreateValues);
    }

    #region Create

    /// <summary>
    /// Создание описания обновлённых значений
    /// </summary>
    /// <returns>Записи обновлённых значений</returns>
    private List<PropertyDiffLogValue> CreateValues() => _propertiesDiffXmlDescription.Values?.ConvertAll(x => new PropertyDiffLogValue(x)) ?? new List<PropertyDiffLogValue>();

    #endregion

    #endregion

    #region properties

    /// <summary>
    /// Описание обновлённых значений
    /// </summary>
    public List<PropertyDiffLogValue> ChildObject => _values.Value;

    #endregion
}
