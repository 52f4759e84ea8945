/*
 * Adds a one-of term to a query builder's Where part only when a condition holds, so optional
 * filters can be chained without surrounding if statements. Each overload comes as a pair. The
 * bool form wraps the flag in a lambda and forwards to the Func<bool> form. That form validates
 * the builder and delegate and evaluates the condition once. On true it sets Where.LogicalOperator
 * and passes the field, table and value arguments unchanged to the matching Where.AddOneOfTerm
 * overload. The same builder comes back typed as T, so calls keep chaining.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
    /// <summary>
    /// The overloads differ in how the field is named: a string, an enum value or a ParameterInfo,
    /// optionally preceded by a table name or ParameterGroup objects. They also differ in how the
    /// values come: an untyped IEnumerable plus a ParameterTypeId, a typed int, string or Guid
    /// sequence, or a Query subselect.
    /// </summary>
    public static class FluentApiWithOneOfTermIf
    {
        /// <summary>
        /// The flag is already evaluated by the caller; wrapping it in () =&gt; condition lets this
        /// form reuse the Func&lt;bool&gt; implementation, so the null check and the branch exist
        /// once per overload shape. Example: passing false with "Id" and a value list returns the
        /// builder with its Where part untouched.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, bool condition, string fieldName, IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            return WithOneOfTermIf(select, () => condition, fieldName, values, type, whereOperator);
        }

        /// <summary>
        /// Arguments are validated before condition() runs, and condition() is invoked exactly once
        /// per call; fieldName, values and type are not checked here and reach AddOneOfTerm as
        /// received.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, Func<bool> condition, string fieldName, IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            // Only select and condition are handed to the validator; a null values sequence is not
            // rejected at this level.
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            // On false nothing is written, so any LogicalOperator left on Where by an earlier call
            // stays as it was.
            if (condition())
            {
                // LogicalOperator is a single property on the shared Where object, not an argument
                // of the add call, so every applied call overwrites whatever the previous applied
                // call set; omitting whereOperator writes And.
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, values, type);
            }

            // The same instance is returned, typed as the caller's T rather than QueryBuilder, so
            // members of a QueryBuilder subclass stay reachable further down the chain.
            return select;
        }

        /// <summary>
        /// Table-qualified counterpart of the untyped-sequence form; the bool is captured the same
        /// way and forwarded.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, bool condition, string tableName, string fieldName, IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            return WithOneOfTermIf(select, () => condition, tableName, fieldName, values, type, whereOperator);
        }

        /// <summary>
        /// Same flow as the field-only form, but tableName is passed ahead of fieldName to the
        /// three-name AddOneOfTerm overload along with values and type.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, Func<bool> condition, string tableName, string fieldName, IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(tableName, fieldName, values, type);
            }

            return select;
        }

        /// <summary>
        /// The field is given as a ParameterInfo, and no ParameterTypeId is taken alongside the
        /// untyped sequence.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, bool condition, ParameterInfo field, IEnumerable values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            return WithOneOfTermIf(select, () => condition, field, values, whereOperator);
        }

        /// <summary>
        /// Validation and branching match the other Func forms; only the field and values go on to
        /// AddOneOfTerm.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, Func<bool> condition, ParameterInfo field, IEnumerable values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                // Two arguments only: unlike the string-named untyped form, no separate type is
                // passed with the values.
                select.Where.AddOneOfTerm(field, values);
            }

            return select;
        }

        /// <summary>
        /// Typed int sequence; the element type is known from the parameter, so no ParameterTypeId
        /// is required.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, bool condition, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            return WithOneOfTermIf(select, () => condition, fieldName, values, whereOperator);
        }

        /// <summary>
        /// Example: a delegate returning true with "Id" and {1, 2} sets Where.LogicalOperator to
        /// And and adds one term for Id with both values.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, Func<bool> condition, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                // The int sequence is passed on without being enumerated or copied here.
                select.Where.AddOneOfTerm(fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// String-valued counterpart of the int form; C# picks between them by the static type of
        /// the values argument.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, bool condition, string fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            return WithOneOfTermIf(select, () => condition, fieldName, values, whereOperator);
        }

        /// <summary>
        /// The delegate is invoked inside this call, not stored, so it is evaluated at
        /// chain-building time.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, Func<bool> condition, string fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// TEnum is constrained to Enum, so any enum type can name the field; the enum value is
        /// passed on without conversion here.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            return WithOneOfTermIf(select, () => condition, fieldName, values, whereOperator);
        }

        /// <summary>
        /// Enum-named field with int values; the check, branch and return match the string-named
        /// form.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, Func<bool> condition, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// String table plus string field with int values, forwarded to the Func form below.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, bool condition, string tableName, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            return WithOneOfTermIf(select, () => condition, tableName, fieldName, values, whereOperator);
        }

        /// <summary>
        /// tableName and fieldName go to AddOneOfTerm in that order, ahead of the values.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, Func<bool> condition, string tableName, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(tableName, fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// Mixes a string table name with an enum field name.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            return WithOneOfTermIf(select, () => condition, tableName, fieldName, values, whereOperator);
        }

        /// <summary>
        /// Same single evaluation of condition before the three-argument AddOneOfTerm call.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(tableName, fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// The table is a ParameterGroup object rather than a name.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, bool condition, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            return WithOneOfTermIf(select, () => condition, table, fieldName, values, whereOperator);
        }

        /// <summary>
        /// The ParameterGroup and enum field are forwarded unchanged; neither is checked for null
        /// here.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, Func<bool> condition, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(table, fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// Takes two ParameterGroup arguments, link and table, before the enum field.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, bool condition, ParameterGroup link, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            return WithOneOfTermIf(select, () => condition, link, table, fieldName, values, whereOperator);
        }

        /// <summary>
        /// All four term arguments are forwarded in the order link, table, field, values; swapping
        /// link and table compiles because they share a type.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, Func<bool> condition, ParameterGroup link, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                // Four-argument AddOneOfTerm overload, used only by this pair.
                select.Where.AddOneOfTerm(link, table, fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// Guid values with a string field name.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, bool condition, string fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            return WithOneOfTermIf(select, () => condition, fieldName, values, whereOperator);
        }

        /// <summary>
        /// Identical flow to the int and string forms; only the element type of values selects a
        /// different AddOneOfTerm overload.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, Func<bool> condition, string fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// Enum-named field with Guid values.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            return WithOneOfTermIf(select, () => condition, fieldName, values, whereOperator);
        }

        /// <summary>
        /// Forwarded to the Guid AddOneOfTerm overload that takes an enum field.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, Func<bool> condition, TEnum fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// String table with an enum field and Guid values.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            return WithOneOfTermIf(select, () => condition, tableName, fieldName, values, whereOperator);
        }

        /// <summary>
        /// tableName precedes the enum field in the forwarded call, as in the int variant.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName, TEnum fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(tableName, fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// Enum-named field with string values.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            return WithOneOfTermIf(select, () => condition, fieldName, values, whereOperator);
        }

        /// <summary>
        /// Same validation, single evaluation and operator write as the other Func forms.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, Func<bool> condition, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// String table with an enum field and string values.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            return WithOneOfTermIf(select, () => condition, tableName, fieldName, values, whereOperator);
        }

        /// <summary>
        /// Forwards tableName, fieldName and values to AddOneOfTerm only when condition() returns
        /// true.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(tableName, fieldName, values);
            }

            return select;
        }

        /// <summary>
        /// The value list is replaced by a Query object, passed to AddOneOfTerm as the set to match
        /// against.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, bool condition, string fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            return WithOneOfTermIf(select, () => condition, fieldName, subselect, whereOperator);
        }

        /// <summary>
        /// subselect is not validated and is not run here; it is passed on as received.
        /// </summary>
        public static T WithOneOfTermIf<T>(this T select, Func<bool> condition, string fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, subselect);
            }

            return select;
        }

        /// <summary>
        /// Enum-named field matched against a Query.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            return WithOneOfTermIf(select, () => condition, fieldName, subselect, whereOperator);
        }

        /// <summary>
        /// The enum field and subselect go to the two-argument AddOneOfTerm overload.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, Func<bool> condition, TEnum fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, subselect);
            }

            return select;
        }

        /// <summary>
        /// String table and enum field matched against a Query.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
            where TEnum : Enum
        {
            return WithOneOfTermIf(select, () => condition, tableName, fieldName, subselect, whereOperator);
        }

        /// <summary>
        /// Same pattern with tableName forwarded first.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, Func<bool> condition, string tableName, TEnum fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(tableName, fieldName, subselect);
            }

            return select;
        }

        /// <summary>
        /// ParameterGroup table and enum field matched against a Query.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, bool condition, ParameterGroup table, TEnum fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
            where TEnum : Enum
        {
            return WithOneOfTermIf(select, () => condition, table, fieldName, subselect, whereOperator);
        }

        /// <summary>
        /// Like the other Func forms, a false condition leaves both the term list and
        /// LogicalOperator unchanged.
        /// </summary>
        public static T WithOneOfTermIf<T, TEnum>(this T select, Func<bool> condition, ParameterGroup table, TEnum fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                // Forwards table, field and subselect in that order.
                select.Where.AddOneOfTerm(table, fieldName, subselect);
            }

            return select;
        }
    }
}
