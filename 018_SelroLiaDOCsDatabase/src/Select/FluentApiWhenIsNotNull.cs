/*
 * Adds a "field is not null" condition to a query's where clause, as extension methods that work
 * on any QueryBuilder subtype. Each overload calls WithTermIf with the condition fixed to true,
 * the cached operator string for OperationType.IsNot, and a lambda that yields the database's null
 * value string. The overloads differ only in how the field is named: a plain name, an enum member,
 * a ParameterInfo, or any of these qualified by a table name or ParameterGroup. whereOperator sets
 * how the term joins earlier terms and defaults to And. Each returns the same builder, typed as T,
 * for chaining.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
    public static class FluentApiWhenIsNotNull
    {
        /// <summary>
        /// Resolved once, when the class is first used, and shared by every overload, so
        /// GetOperation is not called again for each query.
        /// </summary>
        private static readonly string _isNotOperator = OperationType.IsNot.GetOperation();

        /// <summary>
        /// Passing true as the condition makes WithTermIf add the term unconditionally. The null
        /// literal is passed as a lambda that reads NullValueString from the database of the
        /// builder captured in select.
        /// </summary>
        public static T WhenIsNotNull<T>(this T select, string first, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, first, _isNotOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNotNull<T, TEnum>(this T select, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            return select.WithTermIf(true, fieldName, _isNotOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNotNull<T>(this T select, ParameterInfo field, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, field, _isNotOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        /// <summary>
        /// The table-qualified overloads use the WithTermIf forms that take a table name or
        /// ParameterGroup ahead of the field.
        /// </summary>
        public static T WhenIsNotNull<T>(this T select, string tableName, string fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, tableName, fieldName, _isNotOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNotNull<T, TEnum>(this T select, string tableName, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            return select.WithTermIf(true, tableName, fieldName, _isNotOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNotNull<T>(this T select, string tableName, ParameterInfo field, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, tableName, field, _isNotOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNotNull<T, TEnum>(this T select, ParameterGroup table, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            return select.WithTermIf(true, table, fieldName, _isNotOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNotNull<T>(this T select, ParameterGroup table, string fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, table, fieldName, _isNotOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }
    }
}
