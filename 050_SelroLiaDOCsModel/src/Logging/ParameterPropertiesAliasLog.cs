using System;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Запись описания псевдонима свойств параметра
/// </summary>
public class ParameterPropertiesAliasLog
{
    /// <summary>
    /// Описание псевдонима свойств параметра
    /// </summary>
    private readonly ParameterPropertiesAliasXml _parameterPropertiesAliasXml;

    /// <summary>
    /// Формирование записи описания псевдонима свойств параметра
    /// </summary>
    /// <param name="parameterPropertiesAliasXml">Описание псевдонима свойств параметра</param>
    /// <exception cref="ArgumentNullException"></exception>
    internal ParameterPropertiesAliasLog(ParameterPropertiesAliasXml parameterPropertiesAliasXml)
    {
        // A null source is rejected, so every property below can read the wrapped XML object
        // without checking for null.
        _parameterPropertiesAliasXml = parameterPropertiesAliasXml ?? throw new ArgumentNullException(nameof(parameterPropertiesAliasXml));
    }

    #region properties

    /// <summary>
    /// Псевдоним (макрос)
    /// </summary>
    public string? Alias => _parameterPropertiesAliasXml.Alias;

    /// <summary>
    /// Ключ псевдонима
    /// </summary>
    public GuidKeyElement? Key => _parameterPropertiesAliasXml.Key;

    /// <summary>
    /// Ключ параметра
    /// </summary>
    public GuidKeyElement? ParameterKey => _parameterPropertiesAliasXml.ParameterKey;

    /// <summary>
    /// Ключ группы
    /// </summary>
    public GuidKeyElement? GroupKey => _parameterPropertiesAliasXml.GroupKey;

    /// <summary>
    /// Ключ класса
    /// </summary>
    public GuidKeyElement? ClassKey => _parameterPropertiesAliasXml.ClassKey;

    /// <summary>
    /// Комментарий
    /// </summary>
    public string? Comment => _parameterPropertiesAliasXml.Comment;

    #endregion
}
