namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

using SelroLia.DOCs.SqlMapper.Databases;

/// <summary>
/// Представляет поле значения
/// </summary>
public abstract class ValueField
{
    /// <summary>
    /// Создание нового экземпляра класса
    /// </summary>
    /// <param name="name">Имя поля</param>
    protected ValueField(string name)
    {
        // Whitespace-only names are rejected the same way as null, so every value field has a
        // usable Name.
        Name = string.IsNullOrWhiteSpace(name) ? throw new ArgumentNullException(nameof(name)) : name;
    }

    /// <summary>
    /// Получить имя поля
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Each subclass calls the ParameterProcessing method that matches its stored value type.
    /// </summary>
    internal abstract string GetEscapedString(Database database, SqlContext context);
}
