/*
 * Adds conditions to a QueryBuilder through a family of extension overloads, each of which ends in
 * a matching WithTermIf overload with the condition fixed to true. Overloads come in pairs: the
 * string-operator form forwards to WithTermIf, and the OperationType form turns the operator into
 * text and calls its string twin, so most calls reach WithTermIf through the string form. Fields
 * may be given as strings, enum members or ParameterInfo, optionally with a table name,
 * ParameterGroup table or link. The right-hand side is either a constant, wrapped in a lambda, or
 * a second table and field for a column-to-column comparison. Being generic over T with a
 * QueryBuilder constraint, each call returns the caller's own builder type, so chained calls keep
 * access to members of a derived builder.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Database.Select
{
    /// <summary>
    /// Holds only static extension methods and keeps no state of its own, so the order of terms is
    /// decided solely by the order in which the caller chains these calls on the same builder.
    /// </summary>
    public static class FluentApiWithTerm
    {
        //=====================
        // Параметр в виде строки
        //=====================

        public static T WithTerm<T>(this T select, string first, string logicalOperator, object second, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            // Passing true makes the term unconditional, which is the only difference from calling
            // WithTermIf directly; the value is wrapped as () => second because WithTermIf takes a
            // value delegate here, and the lambda returns the very object passed in.
            // whereOperator, And by default, tells how this term joins the terms already added.
            return select.WithTermIf(true, first, logicalOperator, () => second, whereOperator);
        }

        public static T WithTerm<T>(this T select, string first, OperationType logicalOperator, object second, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            // The OperationType is converted with GetOperation to operator text, and that string
            // then selects the overload above, so both forms end in the same WithTermIf call with
            // the same defaults.
            return select.WithTerm(first, logicalOperator.GetOperation(), second, whereOperator);
        }

        //===================
        // Enum в виде поля
        //===================
        public static T WithTerm<T, TEnum>(this T select, TEnum fieldName, string logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            // The enum member itself is passed on as the field; turning it into a field name is
            // left to the WithTermIf overload that takes a TEnum.
            return select.WithTermIf(true, fieldName, logicalOperator, () => value, whereOperator);
        }

        public static T WithTerm<T, TEnum>(this T select, TEnum fieldName, OperationType logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            // This is the target of the short equality form at the end of the class, so changes
            // here affect every WithTerm(field, value) call.
            return select.WithTerm(fieldName, logicalOperator.GetOperation(), value, whereOperator);
        }

        //=====================
        // ParameterInfo в виде поля
        //=====================
        public static T WithTerm<T>(this T select, ParameterInfo field, string logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            // The ParameterInfo is passed through unchanged, so whatever field description it
            // carries is interpreted by WithTermIf, not here.
            return select.WithTermIf(true, field, logicalOperator, () => value, whereOperator);
        }

        public static T WithTerm<T>(this T select, ParameterInfo field, OperationType logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTerm(field, logicalOperator.GetOperation(), value, whereOperator);
        }

        //====================
        // Table и Параметр в виде строки
        //====================

        public static T WithTerm<T>(this T select, string tableName, string fieldName, string logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            // Same as the unqualified string form, but with the table name passed in front of the
            // field so the condition can name a column of a specific table.
            return select.WithTermIf(true, tableName, fieldName, logicalOperator, () => value, whereOperator);
        }

        public static T WithTerm<T>(this T select, string tableName, string fieldName, OperationType logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTerm(tableName, fieldName, logicalOperator.GetOperation(), value, whereOperator);
        }

        // Table string, поле enum -----------------------
        public static T WithTerm<T, TEnum>(this T select, string tableName, TEnum fieldName, string logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            // Also reached from the type-aware OperationType overload below once it has chosen its
            // operator text.
            return select.WithTermIf(true, tableName, fieldName, logicalOperator, () => value, whereOperator);
        }

        public static T WithTerm<T, TTable, TField>(this T select, TTable tableName, TField fieldName, OperationType logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TTable : Enum where TField : Enum
        {
            // The enum table is first resolved through select.Table, and the call then dispatches
            // on the type of that result; the OperationType is passed on unchanged, so operator
            // conversion happens in whichever overload it lands on rather than here.
            return select.WithTerm(select.Table(tableName), fieldName, logicalOperator, value, whereOperator);
        }

        public static T WithTerm<T, TEnum>(this T select, string tableName, TEnum fieldName, OperationType logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            // GetFieldDataType yields a nullable data type for the enum field; a null result means
            // no type is known for that field.
            var type = fieldName.GetFieldDataType();
            // When a type is known, select.Database.GetOperation picks the operator text from both
            // the OperationType and the field's type, so one OperationType can become different
            // text per type; when it is null, the generic GetOperation is used, as in every other
            // OperationType overload. This is the only overload in the class that consults the
            // field type or select.Database, so the result reaches the string overload above
            // already converted.
            return select.WithTerm(tableName, fieldName, type != null ? select.Database.GetOperation(logicalOperator, type.Value) : logicalOperator.GetOperation(), value, whereOperator);
        }

        public static T WithTerm<T>(this T select, string tableName, ParameterInfo field, string logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTermIf(true, tableName, field, logicalOperator, () => value, whereOperator);
        }

        public static T WithTerm<T>(this T select, string tableName, ParameterInfo field, OperationType logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            // Table-qualified ParameterInfo variant; the operator is converted the generic way,
            // without looking at any field type.
            return select.WithTerm(tableName, field, logicalOperator.GetOperation(), value, whereOperator);
        }

        //================================
        // Operation,Operation
        //================================
        public static T WithTerm<T>(this T select, string tableName1, string fieldName1, string logicalOperator, string tableName2, string fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            // Column-to-column comparison: the right side is a second table and field rather than
            // a value, so there is no lambda, and both pairs are passed in left-then-right order,
            // which WithTermIf relies on to build the comparison.
            return select.WithTermIf(true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
        }

        public static T WithTerm<T>(this T select, string tableName1, string fieldName1, OperationType logicalOperator, string tableName2, string fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            // Converts the operator and reuses the string overload above, keeping a single route
            // into WithTermIf for plain string columns.
            return select.WithTerm(tableName1, fieldName1, logicalOperator.GetOperation(), tableName2, fieldName2, whereOperator);
        }

        // -----------------------
        public static T WithTerm<T, TEnum>(this T select, string tableName1, string fieldName1, string logicalOperator, string tableName2, TEnum fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            // Mixed form with a string field on the left and an enum field on the right; each side
            // keeps its own kind when handed to WithTermIf, so the matching WithTermIf overload
            // must accept this exact mix.
            return select.WithTermIf(true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
        }

        public static T WithTerm<T, TEnum>(this T select, string tableName1, string fieldName1, OperationType logicalOperator, string tableName2, TEnum fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            return select.WithTerm(tableName1, fieldName1, logicalOperator.GetOperation(), tableName2, fieldName2, whereOperator);
        }

        // -----------------------
        public static T WithTerm<T, TEnum>(this T select, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            // Mirror of the overload above, with the enum field on the left side instead of the
            // right.
            return select.WithTermIf(true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
        }

        public static T WithTerm<T, TEnum>(this T select, string tableName1, TEnum fieldName1, OperationType logicalOperator, string tableName2, string fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            return select.WithTerm(tableName1, fieldName1, logicalOperator.GetOperation(), tableName2, fieldName2, whereOperator);
        }

        // -----------------------
        public static T WithTerm<T, TEnum1, TEnum2>(this T select, string tableName1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum1 : Enum where TEnum2 : Enum
        {
            // Both fields are enum members, possibly of two different enum types, hence the
            // separate TEnum1 and TEnum2 parameters.
            return select.WithTermIf(true, tableName1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
        }

        public static T WithTerm<T, TEnum1, TEnum2>(this T select, string tableName1, TEnum1 fieldName1, OperationType logicalOperator, string tableName2, TEnum2 fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum1 : Enum where TEnum2 : Enum
        {
            return select.WithTerm(tableName1, fieldName1, logicalOperator.GetOperation(), tableName2, fieldName2, whereOperator);
        }

        // ------------------
        public static T WithTerm<T, TEnum>(this T select, string tableName1, TEnum fieldName1, string logicalOperator, string tableName2, ParameterInfo field2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            // Enum field on the left compared with a field described by ParameterInfo on the
            // right, each under its own table name.
            return select.WithTermIf(true, tableName1, fieldName1, logicalOperator, tableName2, field2, whereOperator);
        }

        public static T WithTerm<T, TEnum>(this T select, string tableName1, TEnum fieldName1, OperationType logicalOperator, string tableName2, ParameterInfo field2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            return select.WithTerm(tableName1, fieldName1, logicalOperator.GetOperation(), tableName2, field2, whereOperator);
        }

        // ------------------
        public static T WithTerm<T>(this T select, string tableName1, ParameterInfo field1, string logicalOperator, string tableName2, ParameterInfo field2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            // Both sides described by ParameterInfo, each paired with its own table name.
            return select.WithTermIf(true, tableName1, field1, logicalOperator, tableName2, field2, whereOperator);
        }

        public static T WithTerm<T>(this T select, string tableName1, ParameterInfo field1, OperationType logicalOperator, string tableName2, ParameterInfo field2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTerm(tableName1, field1, logicalOperator.GetOperation(), tableName2, field2, whereOperator);
        }

        // ------------------
        public static T WithTerm<T, TEnum1, TEnum2>(this T select, string tableName1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum1 : Enum where TEnum2 : Enum
        {
            // The right table is a ParameterGroup instead of a name, so this form can compare
            // against a table held as an object while the left side stays name-based.
            return select.WithTermIf(true, tableName1, fieldName1, logicalOperator, table2, fieldName2, whereOperator);
        }

        public static T WithTerm<T, TEnum1, TEnum2>(this T select, string tableName1, TEnum1 fieldName1, OperationType logicalOperator, ParameterGroup table2, TEnum2 fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum1 : Enum where TEnum2 : Enum
        {
            return select.WithTerm(tableName1, fieldName1, logicalOperator.GetOperation(), table2, fieldName2, whereOperator);
        }

        // ------------------
        public static T WithTerm<T, TEnum>(this T select, ParameterGroup table1, TEnum fieldName1, string logicalOperator, string tableName2, string fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            // Mirror of the previous form: the ParameterGroup table is on the left and the right
            // side is a plain table and field name.
            return select.WithTermIf(true, table1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
        }

        public static T WithTerm<T, TEnum>(this T select, ParameterGroup table1, TEnum fieldName1, OperationType logicalOperator, string tableName2, string fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            return select.WithTerm(table1, fieldName1, logicalOperator.GetOperation(), tableName2, fieldName2, whereOperator);
        }

        // ------------------
        public static T WithTerm<T, TEnum1, TEnum2>(this T select, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, string tableName2, TEnum2 fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum1 : Enum where TEnum2 : Enum
        {
            // ParameterGroup table with enum field on the left, string table with enum field on
            // the right; argument order must match the WithTermIf overload it calls.
            return select.WithTermIf(true, table1, fieldName1, logicalOperator, tableName2, fieldName2, whereOperator);
        }

        public static T WithTerm<T, TEnum1, TEnum2>(this T select, ParameterGroup table1, TEnum1 fieldName1, OperationType logicalOperator, string tableName2, TEnum2 fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum1 : Enum where TEnum2 : Enum
        {
            return select.WithTerm(table1, fieldName1, logicalOperator.GetOperation(), tableName2, fieldName2, whereOperator);
        }

        // ------------------
        public static T WithTerm<T>(this T select, ParameterGroup table, string fieldName, string logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            // Value comparison against a field of a ParameterGroup table; the value is wrapped in
            // a lambda like the other constant-value forms.
            return select.WithTermIf(true, table, fieldName, logicalOperator, () => value, whereOperator);
        }

        public static T WithTerm<T>(this T select, ParameterGroup table, string fieldName, OperationType logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTerm(table, fieldName, logicalOperator.GetOperation(), value, whereOperator);
        }

        // ------------------
        public static T WithTerm<T, TEnum>(this T select, ParameterGroup table, TEnum fieldName, string logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            // Same as the previous form, but the field is an enum member instead of a string name.
            return select.WithTermIf(true, table, fieldName, logicalOperator, () => value, whereOperator);
        }

        public static T WithTerm<T, TEnum>(this T select, ParameterGroup table, TEnum fieldName, OperationType logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum : Enum
        {
            return select.WithTerm(table, fieldName, logicalOperator.GetOperation(), value, whereOperator);
        }

        // ------------------
        public static T WithTerm<T, TEnum1, TEnum2>(this T select, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup table2, TEnum2 fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum1 : Enum where TEnum2 : Enum
        {
            // Both sides are ParameterGroup tables with enum fields, again with separate enum
            // types allowed for each side.
            return select.WithTermIf(true, table1, fieldName1, logicalOperator, table2, fieldName2, whereOperator);
        }

        public static T WithTerm<T, TEnum1, TEnum2>(this T select, ParameterGroup table1, TEnum1 fieldName1, OperationType logicalOperator, ParameterGroup table2, TEnum2 fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum1 : Enum where TEnum2 : Enum
        {
            return select.WithTerm(table1, fieldName1, logicalOperator.GetOperation(), table2, fieldName2, whereOperator);
        }

        // ------------------
        public static T WithTerm<T>(this T select, ParameterGroup link, ParameterGroup table, string fieldName, string logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            // Adds a link group in front of the table, so the field is addressed as link, then
            // table, then field; swapping link and table would pass them to WithTermIf in the
            // wrong roles since both are ParameterGroup.
            return select.WithTermIf(true, link, table, fieldName, logicalOperator, () => value, whereOperator);
        }

        public static T WithTerm<T>(this T select, ParameterGroup link, ParameterGroup table, string fieldName, OperationType logicalOperator, object value, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder
        {
            return select.WithTerm(link, table, fieldName, logicalOperator.GetOperation(), value, whereOperator);
        }

        // ------------------
        public static T WithTerm<T, TEnum1, TEnum2>(this T select, ParameterGroup link1, ParameterGroup table1, TEnum1 fieldName1, string logicalOperator, ParameterGroup link2, ParameterGroup table2, TEnum2 fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum1 : Enum where TEnum2 : Enum
        {
            // Each side is addressed as link, table and field; because the four groups share one
            // type, the compiler cannot catch a swapped argument, so the order must be kept
            // exactly as here.
            return select.WithTermIf(true, link1, table1, fieldName1, logicalOperator, link2, table2, fieldName2, whereOperator);
        }

        public static T WithTerm<T, TEnum1, TEnum2>(this T select, ParameterGroup link1, ParameterGroup table1, TEnum1 fieldName1, OperationType logicalOperator, ParameterGroup link2, ParameterGroup table2, TEnum2 fieldName2, Terms.LogicalOperatorType whereOperator = Terms.LogicalOperatorType.And) where T : QueryBuilder where TEnum1 : Enum where TEnum2 : Enum
        {
            // Widest form: converts the OperationType and calls the string overload above, which
            // forwards all seven operands to WithTermIf.
            return select.WithTerm(link1, table1, fieldName1, logicalOperator.GetOperation(), link2, table2, fieldName2, whereOperator);
        }

        /// <summary>
        /// Short form of an equality condition: the field equals the value.
        /// </summary>
        public static T WithTerm<T, TEnum>(this T select, TEnum fieldName, object value) where T : QueryBuilder where TEnum : Enum
        {
            // Traced call: OperationType.Equal with an enum field selects the TEnum and
            // OperationType overload, which converts Equal through GetOperation and calls the
            // TEnum string overload, which calls WithTermIf(true, field, text, () => value, And).
            // No whereOperator parameter is offered, so this form always joins with And.
            return select.WithTerm(fieldName, OperationType.Equal, value);
        }
    }
}
