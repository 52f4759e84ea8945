using SelroLia.DOCs.Data.Search;
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters;

/// <summary>
/// Результат построения фильтра поиска всех дочерних объектов по связям.
/// </summary>
internal sealed class AllChildrenByLinkFilterResult : AllChildrenFilterResult
{
    /// <summary>
    /// Таблица с дистинкт дочерних объектов для множественных связей.
    /// </summary>
    public string? DisctinctAppropriateObjectsChildsTable { get; set; }
}
