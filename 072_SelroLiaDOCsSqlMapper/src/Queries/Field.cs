namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

/// <summary>
/// Представляет поле таблицы
/// </summary>
public sealed class Field : QueryField
{
    /// <summary>
    /// Создание нового экземпляра класса
    /// </summary>
    /// <param name="tableName">Имя таблицы</param>
    /// <param name="name">Имя поля</param>
    /// <param name="alias">Псевдоним</param>
    internal Field(string tableName, string name, string alias) : base(alias)
    {
        // TableName may be null. BuildSql then writes the bare field name with no prefix.
        TableName = tableName;
        Name = string.IsNullOrWhiteSpace(name) ? throw new ArgumentNullException(nameof(name)) : name;
    }

    /// <summary>
    /// Получить имя таблицы
    /// </summary>
    public string TableName { get; }

    /// <summary>
    /// Получить имя поля
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Writes the qualified name, then the alias from the base. For example, table T1, name ID and
    /// alias X give "T1.ID AS X" when withAlias is true.
    /// </summary>
    internal override void BuildSql(System.Text.StringBuilder builder, bool withAlias = false)
    {
        // Only null skips the prefix. Any other TableName is written followed by a dot.
        if (TableName != null)
            builder.Append(TableName).Append('.');
        builder.Append(Name);

        base.BuildSql(builder, withAlias);
    }

    /// <summary>
    /// Получить имя поля
    /// </summary>
    public override string ToString() => Name;
}
