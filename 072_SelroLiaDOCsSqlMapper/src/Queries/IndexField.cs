namespace SelroLia.DOCs.SqlMapper.Queries;
using System;
using SelroLia.DOCs.SqlMapper.Databases;

/// <summary>
/// Представляет поле индекса
/// </summary>
public abstract class IndexField
{
    /// <summary>
    /// Создание нового экземпляра класса
    /// </summary>
    /// <param name="name">Имя</param>
    /// <param name="sortOrder">Порядок сортировки</param>
    /// <param name="nullsLast">Нулевые значения в конце</param>
    protected IndexField(string name, SortOrder sortOrder, bool nullsLast)
    {
        // Whitespace-only names are rejected like null. SortOrder and NullsLast are stored without
        // checks.
        Name = string.IsNullOrWhiteSpace(name) ? throw new ArgumentNullException(nameof(name)) : name;
        SortOrder = sortOrder;
        NullsLast = nullsLast;
    }

    /// <summary>
    /// Получить имя
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Получить порядок сортировки
    /// </summary>
    public SortOrder SortOrder { get; }

    /// <summary>
    /// Получить нулевые значения в конце
    /// </summary>
    public bool NullsLast { get; }

    /// <summary>
    /// Writes the index column: the name, the sort order unless it is unspecified, and NULLS LAST
    /// when set. Subclasses change how SortOrder and NullsLast appear.
    /// </summary>
    internal virtual void BuildSql(System.Text.StringBuilder builder)
    {
        builder.Append(Name);
        if (SortOrder != SortOrder.Unspecified)
            builder.Append(' ').Append(SortOrder.GetText());
        if (NullsLast)
            builder.Append(" NULLS LAST");
    }

    /// <summary>
    /// Получить имя
    /// </summary>
    public override string ToString() => Name;
}
