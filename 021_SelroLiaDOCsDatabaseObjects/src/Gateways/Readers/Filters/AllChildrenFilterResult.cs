using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters;

/// <summary>
/// Результат построения фильтра поиска всех дочерних объектов.
/// </summary>
internal class AllChildrenFilterResult : RecursiveFilterResult
{
    /// <summary>
    /// Таблица с дистинкт найденными парами дочерних и родительских объект, которые удовлетворяют условиям после применения фильтра поиска.
    /// </summary>
    /// <value>
    /// The distinct full appropriate objects table.
    /// </value>
    public override string DistinctFullAppropriateObjectsTable
    {
        // A fixed name shared by all instances of this result type.
        get
        {
            return "DistinctApprChildObjectsComplexUpTable";
        }
    }

    /// <summary>
    /// Добавляет соединение для следующего уровня объектов.
    /// </summary>
    public override void AddJoinForNextLevelObjects(
        SelectQueryBuilder filteredObjectsQuery,
        out string? parentalJoinAlias,
        out string? parentalHierarchyJoinAlias,
        string? objectIdFieldFullName = null)
    {
        string? objectIdFieldFullName2 = null;

        // A caller-supplied field wins; otherwise the parent id of the hierarchy group, or of the
        // main group when there is none, is used.
        if (string.IsNullOrEmpty(objectIdFieldFullName))
        {
            if (MainGroupHierarchy is not null)
            {
                objectIdFieldFullName2 = filteredObjectsQuery.Field(MainGroupHierarchyAlias!, SystemFields.ParentId);
            }
            else
            {
                objectIdFieldFullName2 = filteredObjectsQuery.Field(MainGroupAlias!, SystemFields.ParentId);
            }
        }

        AddParentalJoins(
            filteredObjectsQuery,
            Context!,
            MainGroup!,
            MainGroupHierarchy,
            objectIdFieldFullName2 ?? objectIdFieldFullName,
            out parentalJoinAlias,
            out parentalHierarchyJoinAlias);
    }
}
