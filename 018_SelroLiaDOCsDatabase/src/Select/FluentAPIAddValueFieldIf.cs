/*
 * Conditionally adds a constant-value field or a field built by AddBoolCaseField to a select
 * builder, and leaves the builder untouched when the condition is false. Each bool overload wraps
 * its flag in a lambda and forwards to the matching Func<bool> overload. That overload checks for
 * nulls, invokes the condition once and calls the builder's own method. The builder is changed in
 * place and the same instance is returned, so chaining keeps the caller's derived type T.
 */
using System;
using SelroLia.DOCs.Database.Select.Fields;

namespace SelroLia.DOCs.Database.Select
{
    public static class FluentApiAddValueFieldIf
    {
        public static T AddValueFieldIf<T>(this T select, bool condition, object value, string alias, bool escapeValue = true)
            where T : SelectQueryBuilder
        {
            // The flag was already evaluated by the caller, and the lambda only replays it; since
            // the lambda is never null, the downstream null check can fail only on select.
            return select.AddValueFieldIf(() => condition, value, alias, escapeValue);
        }
        public static T AddValueFieldIf<T>(this T select, Func<bool> condition, object value, string alias, bool escapeValue = true)
            where T : SelectQueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition.Invoke())
            {
                // AddValueField's return value is discarded, so chaining relies on select itself
                // having been modified.
                select.AddValueField(value, alias, escapeValue);
            }

            return select;
        }

        public static T AddBoolCaseFieldIf<T>(this T select, bool condition, string fieldName, BoolCaseFieldUsedType usedType, string termBlockPrefix = "termCase_")
            where T : SelectQueryBuilder
        {
            return select.AddBoolCaseFieldIf(() => condition, fieldName, usedType, termBlockPrefix);
        }
        public static T AddBoolCaseFieldIf<T>(this T select, Func<bool> condition, string fieldName, BoolCaseFieldUsedType usedType, string termBlockPrefix = "termCase_")
            where T : SelectQueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition.Invoke())
            {
                // termBlockPrefix defaults to "termCase_" in both overloads and is passed through
                // unchanged.
                select.AddBoolCaseField(fieldName, usedType, termBlockPrefix);
            }

            return select;
        }
    }
}
