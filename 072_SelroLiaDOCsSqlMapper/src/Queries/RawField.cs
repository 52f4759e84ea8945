namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

/// <summary>
/// Представляет сырое поле запроса типа SELECT
/// </summary>
public sealed class RawField : QueryField
{
    /// <summary>
    /// Создание нового экземпляра класса
    /// </summary>
    /// <param name="name">Сырое имя поля</param>
    /// <param name="alias">Псевдоним</param>
    internal RawField(string name, string alias) : base(alias) => Name = string.IsNullOrWhiteSpace(name) ? throw new ArgumentNullException(nameof(name)) : name;

    /// <summary>
    /// Получить сырое поле
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Name is written exactly as given, with no table prefix. For example, "COUNT(*)" with alias N
    /// gives "COUNT(*) AS N".
    /// </summary>
    internal override void BuildSql(System.Text.StringBuilder builder, bool withAlias = false)
    {
        _ = builder.Append(Name);

        base.BuildSql(builder, withAlias);
    }

    /// <summary>
    /// Получить имя поля
    /// </summary>
    public override string ToString() => Name;
}
