namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

/// <summary>
/// Представляет поле первичного ключа
/// </summary>
public abstract class PrimaryKeyField
{
    /// <summary>
    /// Создание нового экземпляра класса
    /// </summary>
    /// <param name="keyName">Имя ключа</param>
    /// <param name="fields">Поля ключа</param>
    protected PrimaryKeyField(string keyName, string[] fields)
    {
        // Only the key name is checked. The fields array may be null or empty.
        KeyName = string.IsNullOrWhiteSpace(keyName) ? throw new ArgumentNullException(nameof(keyName)) : keyName;
        // Stores the caller's array itself, so later changes to it are visible through Fields.
        Fields = fields;
    }

    /// <summary>
    /// Получить имя ключа
    /// </summary>
    public string KeyName { get; }

    /// <summary>
    /// Получить поля ключа
    /// </summary>
    public string[] Fields { get; }

    /// <summary>
    /// Writes the key as a named table constraint: CONSTRAINT name PRIMARY KEY (fields).
    /// </summary>
    internal virtual void BuildSql(System.Text.StringBuilder builder)
    {
        builder.Append("\r\n    CONSTRAINT ").Append(KeyName).Append(" PRIMARY KEY (").Append(string.Join(", ", Fields ?? Array.Empty<string>())).Append(')');
    }

    /// <summary>
    /// Получить имя поля первичного ключа
    /// </summary>
    public override string ToString() => KeyName;
}
