/*
 * Adds HAVING-clause conditions to a select query builder through a fluent family of extension
 * overloads, each of which forwards to the matching HavingWithTermIf overload with true as its
 * condition. The overloads differ only in how each side of the comparison is named: a plain
 * string, an enum member, a ParameterInfo, or a table given as a string or ParameterGroup,
 * optionally preceded by a link group. Overloads that compare against a value wrap it in a lambda
 * before forwarding. Column-to-column overloads pass the second table and field straight through.
 * No state is kept here, and every effect lands on the builder passed in.
 */
namespace SelroLia.DOCs.Database.Select
{
    using System;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Database.Terms;

    /// <summary>
    /// Every method is generic in T, constrained to SelectQueryBuilder, and returns that same T. A
    /// chain started on a derived builder therefore keeps its derived type and can still reach
    /// members that SelectQueryBuilder lacks.
    /// </summary>
    public static class FluentApiHavingWithTerm
    {
        /// <summary>
        /// Compares a left-hand string with a value. whereOperator defaults to
        /// LogicalOperatorType.And when the caller omits it, as it does in every overload here.
        /// </summary>
        public static T HavingWithTerm<T>(this
            T select,
            string first,
            string logicalOperator,
            object second,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
        {
            // second has already been evaluated at the call site, so the lambda only returns the
            // captured object. Wrapping it lets this overload reuse the delegate-taking
            // HavingWithTermIf instead of needing a separate eager variant.
            return select.HavingWithTermIf(true, first, logicalOperator, () => second, whereOperator);
        }

        /// <summary>
        /// Names the field with an enum member instead of a string. The TEnum : Enum constraint
        /// rejects non-enum types at compile time, and turning the member into a field name is left
        /// to HavingWithTermIf.
        /// </summary>
        public static T HavingWithTerm<T, TEnum>(this
            T select,
            TEnum fieldName,
            string logicalOperator,
            object value,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.HavingWithTermIf(true, fieldName, logicalOperator, () => value, whereOperator);
        }

        /// <summary>
        /// Describes the field with a ParameterInfo instead of a name, and forwards the value
        /// unchanged inside a lambda.
        /// </summary>
        public static T HavingWithTerm<T>(this
            T select,
            ParameterInfo field,
            string logicalOperator,
            object value,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
        {
            return select.HavingWithTermIf(true, field, logicalOperator, () => value, whereOperator);
        }

        /// <summary>
        /// Compares a table-qualified field with a value. A string given as value still travels
        /// through the value lambda, not as a column reference, so comparing with another column
        /// needs one of the overloads that take tableName2 and a second field.
        /// </summary>
        public static T HavingWithTerm<T>(this
            T select,
            string tableName,
            string fieldName,
            string logicalOperator,
            object value,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
        {
            return select.HavingWithTermIf(true, tableName, fieldName, logicalOperator, () => value, whereOperator);
        }

        public static T HavingWithTerm<T, TEnum>(this
            T select,
            string tableName,
            TEnum fieldName,
            string logicalOperator,
            object value,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.HavingWithTermIf(true, tableName, fieldName, logicalOperator, () => value, whereOperator);
        }

        public static T HavingWithTerm<T>(this
            T select,
            string tableName,
            ParameterInfo field,
            string logicalOperator,
            object value,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
        {
            return select.HavingWithTermIf(true, tableName, field, logicalOperator, () => value, whereOperator);
        }

        /// <summary>
        /// Column-to-column form, where both sides are table-qualified fields. Nothing is wrapped
        /// in a lambda because the right side is a table and field pair rather than a value. For
        /// example, ("Orders", "Total", "&gt;", "Limits", "Max") passes Orders and Total as the
        /// left side and Limits and Max as the right.
        /// </summary>
        public static T HavingWithTerm<T>(this
            T select,
            string tableName1,
            string fieldName1,
            string logicalOperator,
            string tableName2,
            string fieldName2,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
        {
            return select.HavingWithTermIf(true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2,
                whereOperator);
        }

        /// <summary>
        /// Takes a string field on the left and an enum field on the right. The overload below
        /// mirrors it, and the next one uses enums on both sides with separate type parameters, so
        /// each side may use its own enum type.
        /// </summary>
        public static T HavingWithTerm<T, TEnum>(this
            T select,
            string tableName1,
            string fieldName1,
            string logicalOperator,
            string tableName2,
            TEnum fieldName2,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.HavingWithTermIf(true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2,
                whereOperator);
        }

        public static T HavingWithTerm<T, TEnum>(this
            T select,
            string tableName1,
            TEnum fieldName1,
            string logicalOperator,
            string tableName2,
            string fieldName2,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.HavingWithTermIf(true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2,
                whereOperator);
        }

        public static T HavingWithTerm<T, TEnum1, TEnum2>(this
            T select,
            string tableName1,
            TEnum1 fieldName1,
            string logicalOperator,
            string tableName2,
            TEnum2 fieldName2,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return select.HavingWithTermIf(true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2,
                whereOperator);
        }

        /// <summary>
        /// Compares an enum field on the left with a ParameterInfo field on the right, each
        /// qualified by a table name string.
        /// </summary>
        public static T HavingWithTerm<T, TEnum>(this
            T select,
            string tableName1,
            TEnum fieldName1,
            string logicalOperator,
            string tableName2,
            ParameterInfo field2,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.HavingWithTermIf(true, tableName1, fieldName1, logicalOperator, tableName2, field2,
                whereOperator);
        }

        /// <summary>
        /// Describes both sides with ParameterInfo, and forwards the table name strings alongside
        /// them.
        /// </summary>
        public static T HavingWithTerm<T>(this
            T select,
            string tableName1,
            ParameterInfo field1,
            string logicalOperator,
            string tableName2,
            ParameterInfo field2,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
        {
            return select.HavingWithTermIf(true, tableName1, field1, logicalOperator, tableName2, field2,
                whereOperator);
        }

        /// <summary>
        /// Gives the right-hand table as a ParameterGroup object instead of a name string, with
        /// enum fields on both sides. The two overloads that follow place the ParameterGroup on the
        /// left instead.
        /// </summary>
        public static T HavingWithTerm<T, TEnum1, TEnum2>(this
            T select,
            string tableName1,
            TEnum1 fieldName1,
            string logicalOperator,
            ParameterGroup table2,
            TEnum2 fieldName2,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return select.HavingWithTermIf(true, tableName1, fieldName1, logicalOperator, table2, fieldName2,
                whereOperator);
        }

        public static T HavingWithTerm<T, TEnum>(this
            T select,
            ParameterGroup table1,
            TEnum fieldName1,
            string logicalOperator,
            string tableName2,
            string fieldName2,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.HavingWithTermIf(true, table1, fieldName1, logicalOperator, tableName2, fieldName2,
                whereOperator);
        }

        public static T HavingWithTerm<T, TEnum1, TEnum2>(this
            T select,
            ParameterGroup table1,
            TEnum1 fieldName1,
            string logicalOperator,
            string tableName2,
            TEnum2 fieldName2,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return select.HavingWithTermIf(true, table1, fieldName1, logicalOperator, tableName2, fieldName2,
                whereOperator);
        }

        /// <summary>
        /// Compares a field of a ParameterGroup table with a value, again through a lambda that
        /// returns the captured object.
        /// </summary>
        public static T HavingWithTerm<T>(this
            T select,
            ParameterGroup table,
            string fieldName,
            string logicalOperator,
            object value,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
        {
            return select.HavingWithTermIf(true, table, fieldName, logicalOperator, () => value, whereOperator);
        }

        /// <summary>
        /// Same as the previous overload, but names the field with an enum member instead of a
        /// string.
        /// </summary>
        public static T HavingWithTerm<T, TEnum>(this
            T select,
            ParameterGroup table,
            TEnum fieldName,
            string logicalOperator,
            object value,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.HavingWithTermIf(true, table, fieldName, logicalOperator, () => value, whereOperator);
        }

        /// <summary>
        /// Gives both tables as ParameterGroup objects, with independent enum types for their
        /// fields.
        /// </summary>
        public static T HavingWithTerm<T, TEnum1, TEnum2>(this
            T select,
            ParameterGroup table1,
            TEnum1 fieldName1,
            string logicalOperator,
            ParameterGroup table2,
            TEnum2 fieldName2,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            return select.HavingWithTermIf(true, table1, fieldName1, logicalOperator, table2, fieldName2,
                whereOperator);
        }

        /// <summary>
        /// Puts a link ParameterGroup ahead of the table on the value side, and forwards link,
        /// table and field in that order.
        /// </summary>
        public static T HavingWithTerm<T>(this
            T select,
            ParameterGroup link,
            ParameterGroup table,
            string fieldName,
            string logicalOperator,
            object value,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
        {
            return select.HavingWithTermIf(true, link, table, fieldName, logicalOperator, () => value, whereOperator);
        }

        /// <summary>
        /// Linked column-to-column form: each side is a link, a table and an enum field, and TEnum1
        /// and TEnum2 may differ.
        /// </summary>
        public static T HavingWithTerm<T, TEnum1, TEnum2>(this
            T select,
            ParameterGroup link1,
            ParameterGroup table1,
            TEnum1 fieldName1,
            string logicalOperator,
            ParameterGroup link2,
            ParameterGroup table2,
            TEnum2 fieldName2,
            LogicalOperatorType whereOperator = (LogicalOperatorType.And))
            where T : SelectQueryBuilder
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            // Arguments are forwarded positionally in declaration order. Link and table on either
            // side both have the type ParameterGroup, so swapping them still compiles but hands
            // HavingWithTermIf different groups.
            return select.HavingWithTermIf(true, link1, table1, fieldName1, logicalOperator, link2, table2, fieldName2,
                whereOperator);
        }
    }
}
