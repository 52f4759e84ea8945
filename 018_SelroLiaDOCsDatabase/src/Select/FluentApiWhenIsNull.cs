/*
 * Adds a "field is null" condition to a query's where clause, as extension methods that work on
 * any QueryBuilder subtype. Each overload calls WithTermIf with the condition fixed to true, the
 * cached operator string for OperationType.Is, and a lambda that yields the database's null value
 * string. The field can be named by a string, an enum member or a ParameterInfo, optionally
 * qualified by a table name or ParameterGroup, or by both a link and a table group. whereOperator
 * defaults to And. The builder is returned as T, so calls chain.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
    public static class FluentApiWhenIsNull
    {
        /// <summary>
        /// Computed once, when the class is first used, and shared by all overloads, so the
        /// operation text is not looked up again for each call.
        /// </summary>
        private static readonly string _isOperator = OperationType.Is.GetOperation();

        /// <summary>
        /// The condition passed to WithTermIf is always true, so the term is always added. The null
        /// value is supplied as a lambda over the captured select, so it comes from that builder's
        /// own database values manager.
        /// </summary>
        public static T WhenIsNull<T>(this T select, string first, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, first, _isOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNull<T, TEnum>(this T select, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            return select.WithTermIf(true, fieldName, _isOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNull<T>(this T select, ParameterInfo field, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, field, _isOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNull<T>(this T select, string tableName, string fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, tableName, fieldName, _isOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNull<T, TEnum>(this T select, string tableName, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            return select.WithTermIf(true, tableName, fieldName, _isOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNull<T>(this T select, string tableName, ParameterInfo field, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, tableName, field, _isOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNull<T, TEnum>(this T select, ParameterGroup table, TEnum fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder where TEnum : System.Enum
        {
            return select.WithTermIf(true, table, fieldName, _isOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        public static T WhenIsNull<T>(this T select, ParameterGroup table, string fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, table, fieldName, _isOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }

        /// <summary>
        /// This is the only overload here that takes a link group. Both link and table are handed
        /// on with the field name, and WhenIsNotNull has no matching overload.
        /// </summary>
        public static T WhenIsNull<T>(this T select, ParameterGroup link, ParameterGroup table, string fieldName, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, link, table, fieldName, _isOperator, () => select.Database.ValuesManager.NullValueString, whereOperator);
        }
    }
}
