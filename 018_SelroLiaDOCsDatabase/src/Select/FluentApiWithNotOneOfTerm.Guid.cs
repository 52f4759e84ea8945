/*
 * Adds exclusion terms for Guid value sequences to a query's where clause. Each overload checks
 * that select is not null, writes the join operator to Where, adds a one-of term and sets that
 * term's Not flag to negate it. It then returns the same builder for chaining.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
    public static partial class FluentApiWithNotOneOfTerm
    {
        /// <summary>
        /// A null select makes the validator throw before Where is touched. The operator written to
        /// Where.LogicalOperator stays set on that shared object after the call, so the next term
        /// added reads the same value unless it is changed.
        /// </summary>
        public static T WithNotOneOfTerm<T>(this T select, string fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, values).Not = true;

            return select;
        }

        public static T WithNotOneOfTerm<T, TEnum>(this T select, TEnum fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, values).Not = true;

            return select;
        }

        public static T WithNotOneOfTerm<T, TEnum>(this T select, string tableName, TEnum fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(tableName, fieldName, values).Not = true;

            return select;
        }
    }
}
