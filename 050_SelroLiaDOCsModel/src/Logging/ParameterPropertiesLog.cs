using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Запись описания свойств параметра
/// </summary>
public class ParameterPropertiesLog
{
    #region Выделение памяти под структуры данных

    /// <summary>
    /// This is the wrapped XML object; every property reads from it on each access.
    /// </summary>
    private readonly ParameterPropertiesXml _parameterPropertiesXml;

    /// <summary>
    /// The alias wrappers are built on first access to Aliases and then reused.
    /// </summary>
    private readonly Lazy<List<ParameterPropertiesAliasLog>> _aliases;

    #endregion

    #region methods

    /// <summary>
    /// Формирование записи в журнальной базе данных XML-описания свойств параметра
    /// </summary>
    /// <param name="parameterPropertiesXml">Запись свойства параметра</param>
    /// <exception cref="ArgumentNullException"></exception>
    internal ParameterPropertiesLog(ParameterPropertiesXml parameterPropertiesXml)
    {
        // A null source is rejected, so the properties can read it without checking for null.
        _parameterPropertiesXml = parameterPropertiesXml ?? throw new ArgumentNullException(nameof(parameterPropertiesXml));

        // Aliases are not converted at construction, so creating the log object costs nothing for
        // callers that never read them.
        _aliases = new Lazy<List<ParameterPropertiesAliasLog>>(CreateAliases);
    }

    #region Create

    /// <summary>
    /// Создание описания псевдонимов свойств параметра
    /// </summary>
    /// <returns>Записи описания псевдонимов свойств параметра</returns>
    private List<ParameterPropertiesAliasLog> CreateAliases() => _parameterPropertiesXml.Aliases.ConvertAll(x => new ParameterPropertiesAliasLog(x));

    #endregion

    #endregion

    #region properties

    /// <summary>
    /// Наименование свойств параметра
    /// </summary>
    public string? Name => _parameterPropertiesXml.Name;

    /// <summary>
    /// Имя колонки базы данных параметра
    /// </summary>
    public string? FieldName => _parameterPropertiesXml.FieldName;

    /// <summary>
    /// Идентификатор
    /// </summary>
    public int Id => _parameterPropertiesXml.Id;

    /// <summary>
    /// Идентификатор объекта SelroLia DOCs
    /// </summary>
    public Guid Guid => _parameterPropertiesXml.Guid;

    /// <summary>
    /// Тип данных значения
    /// </summary>
    public string? ParameterType => _parameterPropertiesXml.ParameterType;

    /// <summary>
    /// Значение по умолчанию
    /// </summary>
    public string? ParameterDefaultValue => _parameterPropertiesXml.ParameterDefaultValue;

    /// <summary>
    /// Описание псевдонимов свойств параметра
    /// </summary>
    public List<ParameterPropertiesAliasLog> Aliases => _aliases.Value;

    #endregion
}
