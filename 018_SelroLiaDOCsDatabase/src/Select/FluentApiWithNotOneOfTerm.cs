/*
 * Holds the core overloads of the extension class that add "value not in list" terms to a query's
 * where clause. They accept untyped sequences with an explicit ParameterTypeId, ParameterInfo
 * fields, or int and string sequences. The field can be named by a string, an enum member, a table
 * name plus field, a ParameterGroup, or a link and table group pair. Each overload throws through
 * FluentApiArgsValidator when select is null, assigns whereOperator to Where.LogicalOperator, adds
 * the term and sets its Not flag. It returns the same builder for chaining.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
    public static partial class FluentApiWithNotOneOfTerm
    {
        /// <summary>
        /// An untyped IEnumerable carries no element type, so the caller supplies it as
        /// ParameterTypeId. This overload also passes fixed flags false, false, true, false to
        /// AddOneOfTerm, while the table-qualified one below passes only the type.
        /// </summary>
        public static T WithNotOneOfTerm<T>(this T select, string fieldName, IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, values, type, false, false, true, false).Not = true;

            return select;
        }

        /// <summary>
        /// Same shape as the overload above, except the field is qualified by tableName and
        /// AddOneOfTerm gets no extra flag arguments.
        /// </summary>
        public static T WithNotOneOfTerm<T>(this T select, string tableName, string fieldName, IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(tableName, fieldName, values, type).Not = true;

            return select;
        }

        /// <summary>
        /// No type argument is needed here, because the field is described by a ParameterInfo
        /// rather than a bare name.
        /// </summary>
        public static T WithNotOneOfTerm<T>(this T select, ParameterInfo field, IEnumerable values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(field, values).Not = true;

            return select;
        }

        /// <summary>
        /// The string-named int and string overloads both pass the fixed flags false, false, true
        /// to AddOneOfTerm, matching the pattern of the untyped overload above.
        /// </summary>
        public static T WithNotOneOfTerm<T>(this T select, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, values, false, false, true).Not = true;

            return select;
        }

        public static T WithNotOneOfTerm<T>(this T select, string fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, values, false, false, true).Not = true;

            return select;
        }

        /// <summary>
        /// The enum-named and table-qualified int overloads that follow call AddOneOfTerm without
        /// flag arguments.
        /// </summary>
        public static T WithNotOneOfTerm<T, TEnum>(this T select, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, values).Not = true;

            return select;
        }

        public static T WithNotOneOfTerm<T>(this T select, string tableName, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(tableName, fieldName, values).Not = true;

            return select;
        }

        public static T WithNotOneOfTerm<T, TEnum>(this T select, string tableName, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(tableName, fieldName, values).Not = true;

            return select;
        }

        public static T WithNotOneOfTerm<T, TEnum>(this T select, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(table, fieldName, values).Not = true;

            return select;
        }

        /// <summary>
        /// Takes both a link group and a table group for the field and passes both, in that order,
        /// to AddOneOfTerm.
        /// </summary>
        public static T WithNotOneOfTerm<T, TEnum>(this T select, ParameterGroup link, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfSelectIsNull<T>(select);

            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(link, table, fieldName, values).Not = true;

            return select;
        }
    }
}
