/*
 * Adds a negated one-of term whose candidate values come from another query builder rather than a
 * literal list. This lets a query exclude rows that match the results of a sub-select. Each
 * overload validates both builders, sets the join operator on Where, adds the term through the
 * sub-select form of AddOneOfTerm and sets the term's Not flag. The outer builder is returned
 * unchanged in type.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
    public static partial class FluentApiWithNotOneOfTerm
    {
        /// <summary>
        /// Both builders are checked with the same validator, select first, so a null outer builder
        /// is reported before a null subSelect. Where is changed only when both checks pass.
        /// </summary>
        public static T WithNotOneOfTerm<T>(this T select, string fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);
            FluentApiArgsValidator.ThrowsIfSelectIsNull<QueryBuilder>(subSelect);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, subSelect).Not = true;

            return select;
        }

        public static T WithNotOneOfTerm<T, TEnum>(this T select, TEnum fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);
            FluentApiArgsValidator.ThrowsIfSelectIsNull<QueryBuilder>(subSelect);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, subSelect).Not = true;

            return select;
        }

        public static T WithNotOneOfTerm<T, TEnum>(this T select, string tableName, TEnum fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);
            FluentApiArgsValidator.ThrowsIfSelectIsNull<QueryBuilder>(subSelect);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(tableName, fieldName, subSelect).Not = true;

            return select;
        }

        /// <summary>
        /// This overload hands the ParameterGroup itself, rather than a table name string, to
        /// AddOneOfTerm.
        /// </summary>
        public static T WithNotOneOfTerm<T, TEnum>(this T select, ParameterGroup table, TEnum fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);
            FluentApiArgsValidator.ThrowsIfSelectIsNull<QueryBuilder>(subSelect);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(table, fieldName, subSelect).Not = true;

            return select;
        }
    }
}
