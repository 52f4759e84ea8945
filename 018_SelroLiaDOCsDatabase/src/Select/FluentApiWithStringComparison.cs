/*
 * Adds a string comparison term to a query builder's Where part unconditionally and returns the
 * same builder typed as T for chaining.
 */
using System.Linq.Expressions;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
    public static class FluentApiWithStringComparison
    {
        /// <summary>
        /// Only select is checked; first, operation and second reach AddStringComparison as
        /// received, with no check on operation here.
        /// </summary>
        public static T WithStringComparison<T>(this T select, string first, string operation, string second)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            select.Where.AddStringComparison(first, operation, second);
            return select;
        }

        /// <summary>
        /// Table-qualified form: tableName and fieldName together take the place of first.
        /// </summary>
        public static T WithStringComparison<T>(this T select, string tableName, string fieldName, string operation, string second)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            select.Where.AddStringComparison(tableName, fieldName, operation, second);
            return select;
        }

        /// <summary>
        /// Same as the table-qualified form, with the field given as a ParameterInfo; no condition
        /// or LogicalOperator is involved.
        /// </summary>
        public static T WithStringComparison<T>(this T select, string tableName, ParameterInfo parameterInfo, string operation, string second)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            select.Where.AddStringComparison(tableName, parameterInfo, operation, second);
            return select;
        }
    }
}
