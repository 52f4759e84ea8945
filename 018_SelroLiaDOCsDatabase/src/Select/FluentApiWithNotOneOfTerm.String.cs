/*
 * Holds the enum-named overloads that add a negated one-of term over string values. They add the
 * term through Where and flip its Not flag, just like the other value types.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
    public static partial class FluentApiWithNotOneOfTerm
    {
        /// <summary>
        /// Unlike the string-named overload for strings in the main part of the class, these call
        /// the plain AddOneOfTerm form with no extra flag arguments.
        /// </summary>
        public static T WithNotOneOfTerm<T, TEnum>(this T select, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, values).Not = true;

            return select;
        }

        public static T WithNotOneOfTerm<T, TEnum>(this T select, string tableName, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(tableName, fieldName, values).Not = true;

            return select;
        }
    }
}
