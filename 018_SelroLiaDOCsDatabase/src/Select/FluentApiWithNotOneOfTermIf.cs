/*
 * Conditionally adds a negated one-of term to a query builder's Where clause, as chainable
 * extension methods for any QueryBuilder subtype. The overloads come in pairs. The bool form wraps
 * its already computed value in a lambda and forwards to the Func<bool> form, which holds the real
 * logic. That logic checks its arguments and invokes the condition once. Only when the condition
 * returns true does it set the requested logical operator on the Where object, add a term through
 * the matching AddOneOfTerm overload and set Not on the returned term. The same builder instance
 * is returned either way, so a false condition leaves the builder as it was and chaining still
 * works.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
    /// <summary>
    /// The overloads differ only in how the field is named and where the values come from. A field
    /// can be a plain name, a table plus name, an enum member, a ParameterGroup or a ParameterInfo.
    /// Values can be an untyped sequence with a ParameterTypeId, an int, string or Guid sequence,
    /// or another QueryBuilder. Each overload calls the AddOneOfTerm overload with the matching
    /// shape.
    /// </summary>
    public static class FluentApiWithNotOneOfTermIf
    {
        /// <summary>
        /// The lambda only returns the captured bool, and the caller's expression was already
        /// evaluated to produce it. For example, passing false with values {1, 2} forwards to the
        /// overload below, the lambda returns false, and the builder comes back untouched.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, bool condition, string fieldName,
            System.Collections.IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
            => select.WithNotOneOfTermIf(() => condition, fieldName, values, type, whereOperator);
        /// <summary>
        /// This is the untyped-values overload keyed by a bare field name. It forwards the caller's
        /// ParameterTypeId unchanged, along with four fixed boolean arguments.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, System.Func<bool> condition, string fieldName,
            System.Collections.IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            // Validation runs before the condition is invoked, so it applies even to calls whose
            // condition would turn out false.
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            // The delegate is invoked exactly once per call. A delegate with side effects or
            // changing results is sampled only here, at the moment this method runs.
            if (condition())
            {
                // The operator is assigned to the Where object, not to the new term, and only on
                // the true branch. A false condition leaves whatever operator an earlier call set
                // in place.
                select.Where.LogicalOperator = whereOperator;
                // The four booleans are positional arguments of AddOneOfTerm. The table-qualified
                // untyped overload below passes none, so the two forms are not interchangeable
                // just by adding a table name. Setting Not on the returned term is what makes this
                // the negated version of the one-of test.
                select.Where.AddOneOfTerm(fieldName, values, type, false, false, true, false).Not = true;
            }

            // Returning the instance typed as T, rather than as QueryBuilder, keeps a derived
            // builder's own members reachable further along the chain.
            return select;
        }

        /// <summary>
        /// Same forwarding as the first pair, with a table name given ahead of the field name.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, bool condition, string tableName, string fieldName,
            System.Collections.IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
            => select.WithNotOneOfTermIf(() => condition, tableName, fieldName, values, type, whereOperator);
        /// <summary>
        /// Both names go straight to AddOneOfTerm, and only select and condition are validated
        /// first.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, System.Func<bool> condition, string tableName, string fieldName,
            System.Collections.IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                // No boolean flags are passed here, unlike the field-name-only untyped form above.
                select.Where.AddOneOfTerm(tableName, fieldName, values, type).Not = true;
            }

            return select;
        }

        /// <summary>
        /// ParameterInfo overloads take no ParameterTypeId. Only the field object and the values
        /// reach AddOneOfTerm.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, bool condition, ParameterInfo field,
            System.Collections.IEnumerable values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
            => select.WithNotOneOfTermIf(() => condition, field, values, whereOperator);
        /// <summary>
        /// The field object itself is not checked in this method; it is passed on exactly as
        /// received.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, System.Func<bool> condition, ParameterInfo field,
            System.Collections.IEnumerable values, LogicalOperatorType whereOperator = LogicalOperatorType.And) where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                // Same negation pattern: the returned term has Not set after AddOneOfTerm has
                // built it.
                select.Where.AddOneOfTerm(field, values).Not = true;
            }

            return select;
        }

        /// <summary>
        /// Typed-sequence overloads start here. An IEnumerable&lt;int&gt;,
        /// IEnumerable&lt;string&gt; or IEnumerable&lt;System.Guid&gt; argument without a
        /// ParameterTypeId resolves to one of these rather than to the untyped form, which requires
        /// that extra argument.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, bool condition, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            => select.WithNotOneOfTermIf(() => condition, fieldName, values, whereOperator);
        /// <summary>
        /// Example trace: a true condition with field "Status" and values {3, 7} sets the operator
        /// to And by default. It then adds a one-of term for "Status" over {3, 7}, marks it Not,
        /// and returns the same builder.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, System.Func<bool> condition, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                // These three trailing flags match the string-values overload below. The
                // enum-keyed and table-qualified int forms pass none.
                select.Where.AddOneOfTerm(fieldName, values, false, false, true).Not = true;
            }

            return select;
        }

        /// <summary>
        /// Same as the int pair, but for string values keyed by a plain field name.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, bool condition, string fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            => select.WithNotOneOfTermIf(() => condition, fieldName, values, whereOperator);
        /// <summary>
        /// A string sequence here is the values argument. It is kept distinct from the non-generic
        /// IEnumerable form by the missing ParameterTypeId.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, System.Func<bool> condition, string fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                // Passes the same three fixed flags as the int form above.
                select.Where.AddOneOfTerm(fieldName, values, false, false, true).Not = true;
            }

            return select;
        }

        /// <summary>
        /// TEnum is constrained to System.Enum, so an enum member names the field. AddOneOfTerm
        /// receives the enum value itself, not a string built from it.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
            => select.WithNotOneOfTermIf(() => condition, fieldName, values, whereOperator);
        /// <summary>
        /// The enum-keyed int form calls AddOneOfTerm with only the field and the values, with no
        /// extra flags.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, System.Func<bool> condition, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, values).Not = true;
            }

            return select;
        }

        /// <summary>
        /// Table-qualified int values with both names as strings.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, bool condition, string tableName, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            => select.WithNotOneOfTermIf(() => condition, tableName, fieldName, values, whereOperator);
        /// <summary>
        /// Only the string-name int form has extra flags; this table-qualified form relies on the
        /// three-argument AddOneOfTerm call alone.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, System.Func<bool> condition, string tableName, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(tableName, fieldName, values).Not = true;
            }

            return select;
        }

        /// <summary>
        /// Mixes a string table name with an enum field for int values.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
            => select.WithNotOneOfTermIf(() => condition, tableName, fieldName, values, whereOperator);
        /// <summary>
        /// The generic TEnum is inferred from the field argument, so callers normally write no type
        /// arguments.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, System.Func<bool> condition, string tableName, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(tableName, fieldName, values).Not = true;
            }

            return select;
        }

        /// <summary>
        /// A ParameterGroup identifies the table here instead of a string name.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, bool condition, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
            => select.WithNotOneOfTermIf(() => condition, table, fieldName, values, whereOperator);
        /// <summary>
        /// The table object is passed through without its own check; only select and condition are
        /// validated.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, System.Func<bool> condition, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(table, fieldName, values).Not = true;
            }

            return select;
        }

        /// <summary>
        /// Adds a second ParameterGroup, link, placed ahead of table. Both parameters have the same
        /// type, so swapping them compiles without error.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, bool condition, ParameterGroup link, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
            => select.WithNotOneOfTermIf(() => condition, link, table, fieldName, values, whereOperator);
        /// <summary>
        /// Forwards link, table, field and values to AddOneOfTerm in that same order.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, System.Func<bool> condition, ParameterGroup link, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(link, table, fieldName, values).Not = true;
            }

            return select;
        }

        /// <summary>
        /// Guid-valued overloads mirror the int ones: field name only, enum field, and table name
        /// plus enum field.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, bool condition, string fieldName, IEnumerable<System.Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            => select.WithNotOneOfTermIf(() => condition, fieldName, values, whereOperator);
        public static T WithNotOneOfTermIf<T>(this T select, System.Func<bool> condition, string fieldName, IEnumerable<System.Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                // Unlike the string-name int and string forms, the Guid form passes no boolean
                // flags.
                select.Where.AddOneOfTerm(fieldName, values).Not = true;
            }

            return select;
        }

        /// <summary>
        /// Enum-keyed field with Guid values.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, IEnumerable<System.Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
            => select.WithNotOneOfTermIf(() => condition, fieldName, values, whereOperator);
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, System.Func<bool> condition, TEnum fieldName, IEnumerable<System.Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, values).Not = true;
            }

            return select;
        }

        /// <summary>
        /// String table name with an enum field and Guid values.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, IEnumerable<System.Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
            => select.WithNotOneOfTermIf(() => condition, tableName, fieldName, values, whereOperator);
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, System.Func<bool> condition, string tableName, TEnum fieldName, IEnumerable<System.Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(tableName, fieldName, values).Not = true;
            }

            return select;
        }

        /// <summary>
        /// Enum-keyed field with string values. There is no ParameterGroup variant for strings or
        /// Guids in this set.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
            => select.WithNotOneOfTermIf(() => condition, fieldName, values, whereOperator);
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, System.Func<bool> condition, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, values).Not = true;
            }

            return select;
        }

        /// <summary>
        /// String table name with an enum field and string values.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
            => select.WithNotOneOfTermIf(() => condition, tableName, fieldName, values, whereOperator);
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, System.Func<bool> condition, string tableName, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(tableName, fieldName, values).Not = true;
            }

            return select;
        }

        /// <summary>
        /// Sub-query overloads take another QueryBuilder in place of an in-memory value sequence.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, bool condition, string fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            => select.WithNotOneOfTermIf(() => condition, fieldName, subSelect, whereOperator);
        /// <summary>
        /// The bool and Func forms for sub-queries follow the same pattern as the others, with one
        /// extra argument check.
        /// </summary>
        public static T WithNotOneOfTermIf<T>(this T select, System.Func<bool> condition, string fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);
            // subSelect is checked separately, also before the condition is invoked, so this check
            // applies whatever the condition returns.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(subSelect);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                // subSelect is handed to AddOneOfTerm as given; this method does nothing else with
                // it.
                select.Where.AddOneOfTerm(fieldName, subSelect).Not = true;
            }

            return select;
        }

        /// <summary>
        /// Enum-keyed field compared against a sub-query.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, bool condition, TEnum fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
            => select.WithNotOneOfTermIf(() => condition, fieldName, subSelect, whereOperator);
        /// <summary>
        /// Validation order matches the string-field form: select and condition first, then
        /// subSelect.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, System.Func<bool> condition, TEnum fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);
            FluentApiArgsValidator.ThrowsIfSelectIsNull(subSelect);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(fieldName, subSelect).Not = true;
            }

            return select;
        }

        /// <summary>
        /// String table name with an enum field and a sub-query.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
            => select.WithNotOneOfTermIf(() => condition, tableName, fieldName, subSelect, whereOperator);
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, System.Func<bool> condition, string tableName, TEnum fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);
            FluentApiArgsValidator.ThrowsIfSelectIsNull(subSelect);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                select.Where.AddOneOfTerm(tableName, fieldName, subSelect).Not = true;
            }

            return select;
        }

        /// <summary>
        /// ParameterGroup table with an enum field and a sub-query. This is the last overload, and
        /// there is no link variant for sub-queries.
        /// </summary>
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, bool condition, ParameterGroup table, TEnum fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
            => select.WithNotOneOfTermIf(() => condition, table, fieldName, subSelect, whereOperator);
        public static T WithNotOneOfTermIf<T, TEnum>(this T select, System.Func<bool> condition, ParameterGroup table, TEnum fieldName, QueryBuilder subSelect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder where TEnum : System.Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);
            FluentApiArgsValidator.ThrowsIfSelectIsNull(subSelect);

            if (condition())
            {
                select.Where.LogicalOperator = whereOperator;
                // As in every other overload, the operator is set before the term is added. Both
                // steps are skipped together when the condition is false.
                select.Where.AddOneOfTerm(table, fieldName, subSelect).Not = true;
            }

            return select;
        }
    }
}
