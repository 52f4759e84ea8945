namespace SelroLia.DOCs.SqlMapper.Queries;
/// <summary>
/// Представляет тип результата запроса
/// </summary>
public sealed class RawResult
{
    /// <summary>
    /// Создание нового экземпляра класса
    /// </summary>
    private RawResult() { }
}
