/*
 * Conditionally adds fields to a CTEQueryBuilder and leaves it untouched when the condition is
 * false. Each bool overload wraps its flag in a lambda and forwards to the Func<bool> overload.
 * That overload validates select and condition, invokes the condition once, and on true calls the
 * builder's AddField or AddFields. It ignores that call's return value and returns the same select
 * instance, so the result type stays CTEQueryBuilder. The overloads cover a field by string or
 * enum, a field with a ParameterTypeId and optional primary-key flag, and batches through params
 * arrays.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Select.Tables;

namespace SelroLia.DOCs.Database.Select
{
    public static class FluentApiCteAddFieldIf
    {
        /// <summary>
        /// <br/>* "Добавляет" поле в выборку если condition = true.
		/// <br/>* В случае false, запрос не изменится.
        /// </summary>
        public static CTEQueryBuilder AddFieldIf(this CTEQueryBuilder select, bool condition, string fieldName)
        {
            return select.AddFieldIf(() => condition, fieldName);
        }
        /// <summary>
        /// <br/>* "Добавляет" поле в выборку если condition = true.
		/// <br/>* В случае false, запрос не изменится.
        /// </summary>
        public static CTEQueryBuilder AddFieldIf(this CTEQueryBuilder select, Func<bool> condition, string fieldName)
        {
            // This binds to the CTEQueryBuilder-typed validator overload, so the null check on
            // select uses that type's own helper.
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition.Invoke())
            {
                // The builder is modified in place. Any object AddField returns is discarded, and
                // the original select is what the chain continues with.
                select.AddField(fieldName);
            }

            return select;
        }

        public static CTEQueryBuilder AddFieldIf<TEnum>(this CTEQueryBuilder select, bool condition, TEnum fieldName)
             where TEnum : Enum
        {
            return select.AddFieldIf(() => condition, fieldName);
        }
        public static CTEQueryBuilder AddFieldIf<TEnum>(this CTEQueryBuilder select, Func<bool> condition, TEnum fieldName)
             where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition.Invoke())
            {
                select.AddField(fieldName);
            }

            return select;
        }

        public static CTEQueryBuilder AddFieldIf<TEnum>(this CTEQueryBuilder select, bool condition, string fieldName, ParameterTypeId type)
        {
            // TEnum cannot be inferred from these arguments, so it must be given explicitly here,
            // and callers must also name it when calling this overload.
            return select.AddFieldIf<TEnum>(() => condition, fieldName, type);
        }
        public static CTEQueryBuilder AddFieldIf<TEnum>(this CTEQueryBuilder select, Func<bool> condition, string fieldName, ParameterTypeId type)
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition.Invoke())
            {
                select.AddField(fieldName, type);
            }

            return select;
        }

        public static CTEQueryBuilder AddFieldIf(this CTEQueryBuilder select, bool condition, string fieldName, ParameterTypeId type, bool isPrimaryKey)
        {
            return select.AddFieldIf(() => condition, fieldName, type, isPrimaryKey);
        }
        public static CTEQueryBuilder AddFieldIf(this CTEQueryBuilder select, Func<bool> condition, string fieldName, ParameterTypeId type, bool isPrimaryKey)
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition.Invoke())
            {
                // isPrimaryKey is forwarded as given; both the type and the key flag are decided
                // by the caller, not by this helper.
                select.AddField(fieldName, type, isPrimaryKey);
            }

            return select;
        }

        /// <summary>
        /// With params, AddFieldsIf(true) and no names passes an empty array, and AddFields is
        /// still called with it when the condition is true.
        /// </summary>
        public static CTEQueryBuilder AddFieldsIf(this CTEQueryBuilder select, bool condition, params string[] fieldNames)
        {
            return select.AddFieldsIf(() => condition, fieldNames);
        }
        public static CTEQueryBuilder AddFieldsIf(this CTEQueryBuilder select, Func<bool> condition, params string[] fieldNames)
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition.Invoke())
            {
                select.AddFields(fieldNames);
            }

            return select;
        }

        public static CTEQueryBuilder AddFieldsIf<TEnum>(this CTEQueryBuilder select, bool condition, params TEnum[] fieldNames)
               where TEnum : Enum
        {
            // TEnum is inferred from the array type, so the generic Func overload below is chosen.
            return select.AddFieldsIf(() => condition, fieldNames);
        }
        public static CTEQueryBuilder AddFieldsIf<TEnum>(this CTEQueryBuilder select, Func<bool> condition, params TEnum[] fieldNames)
              where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            if (condition.Invoke())
            {
                // The explicit <TEnum> makes sure the enum-array AddFields overload is used rather
                // than one chosen by conversion.
                select.AddFields<TEnum>(fieldNames);
            }

            return select;
        }
    }
}
