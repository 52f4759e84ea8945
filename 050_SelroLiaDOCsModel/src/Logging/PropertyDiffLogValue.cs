using System;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Запись журнала базы данных с описанием обновлённых значений объекта в базе данных
/// </summary>
public class PropertyDiffLogValue
{
    /// <summary>
    /// Запись журнала обновлённых значении объекта в базе данных
    /// </summary>
    private readonly PropertyDiffXmlValue _propertyDiffXmlValue;

    /// <summary>
    /// Формирование записи в журнальной базе данных XML-описания обновлённых значений объекта в базе данных
    /// </summary>
    /// <param name="propertyDiffXmlValue">Запись журнала обновлённых значений объекта в базе данных</param>
    /// <exception cref="ArgumentNullException"></exception>
    internal PropertyDiffLogValue(PropertyDiffXmlValue propertyDiffXmlValue)
    {
        // A null source is rejected, so the properties can read it without checking for null.
        _propertyDiffXmlValue = propertyDiffXmlValue ?? throw new ArgumentNullException(nameof(propertyDiffXmlValue));
    }

    #region properties

    /// <summary>
    /// Наименование свойства
    /// </summary>
    public string? Name => _propertyDiffXmlValue.Name;

    /// <summary>
    /// Значение свойства
    /// </summary>
    public string? Value => _propertyDiffXmlValue.Value;

    /// <summary>
    /// Предыдущее значение свойства
    /// </summary>
    public string? ValuePrevious => _propertyDiffXmlValue.ValuePrevious;

    #endregion
}
