namespace SelroLia.DOCs.SqlMapper.Queries;

using System.Text;

/// <summary>
/// Представляет поле запроса типа SELECT
/// </summary>
public abstract class QueryField
{
    /// <summary>
    /// Создание нового экземпляра класса
    /// </summary>
    /// <param name="alias">Псевдоним</param>
    internal QueryField(string alias) => Alias = alias;

    /// <summary>
    /// Получить псевдоним
    /// </summary>
    public string Alias { get; }

    /// <summary>
    /// Subclasses write their own text first and then call this, so the alias always comes last. A
    /// null or empty Alias adds nothing, even when withAlias is true.
    /// </summary>
    internal virtual void BuildSql(StringBuilder builder, bool withAlias = false)
    {
        if(withAlias && !string.IsNullOrEmpty(Alias))
            _ = builder.Append(" AS ").Append(Alias);
    }
}
