using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Select.Tables;

namespace SelroLia.DOCs.Database.Select
{
    /// <summary>
    /// This class holds conditional sort helpers. A false condition leaves the ORDER BY list
    /// unchanged.
    /// </summary>
    public static class FluentAPIAddOrderIf
    {
        public static T AddOrderIf<T>(this T selectQuery, Func<bool> condition, string fieldName, SortOrder sortOrder = SortOrder.Unspecified)
            where T : SelectQueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(selectQuery, condition);

            // The -1 and null arguments are fixed for every call, so callers cannot set them
            // through this helper. The sortOrder default is SortOrder.Unspecified.
            return condition.Invoke()
                ? (T)selectQuery.AddOrder(fieldName, sortOrder, -1, null)
                : selectQuery;
        }
        public static T AddOrderIf<T>(this T selectQuery, bool condition, string fieldName, SortOrder sortOrder = SortOrder.Unspecified)
            where T : SelectQueryBuilder
        {
            return selectQuery.AddOrderIf(() => condition, fieldName, sortOrder);
        }
    }
}
