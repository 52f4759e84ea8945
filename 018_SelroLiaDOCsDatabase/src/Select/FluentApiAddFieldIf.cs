/*
 * Adds optional columns to a SELECT builder in a fluent chain: each method either forwards its
 * arguments to the builder's AddField or AddFieldQuery call or returns the builder unchanged,
 * depending on a condition. The overloads come in pairs, one taking Func<bool> and one taking
 * bool. The bool form wraps its value in a lambda and calls the Func form, so the validation and
 * the branch exist once for each argument shape. The Func form passes the builder or subquery and
 * the condition to FluentApiArgsValidator.ThrowsIfArgsAreNull, then invokes the condition once,
 * right away. The result is cast back to T so that a chain started on a derived builder keeps its
 * type.
 */
using System;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Select.Tables;

namespace SelroLia.DOCs.Database.Select
{
    /// <summary>
    /// Declares no fields, so these methods keep no state of their own; any change happens inside
    /// the SelectQueryBuilder that is passed in.
    /// </summary>
    public static class FluentApiAddFieldIf
    {
        /// <summary>
        /// <br/>* "Добавляет" поле в выборку если condition = true.
		/// <br/>* В случае false, запрос не изменится.
        /// </summary>
        public static T AddFieldIf<T>(this T select, Func<bool> condition, string fieldName)
            where T : SelectQueryBuilder
        {
            // Only the builder and the delegate go to the validator. fieldName is not checked
            // here, so a null name passes without error when the condition is false, because
            // AddField is never reached.
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            // The delegate is invoked once, during this call, so a condition that reads changing
            // state is sampled now and not when the query is built later. On true, the (T) cast
            // turns AddField's result back into the caller's builder type, and it succeeds only if
            // that object is a T. On false, the same instance is returned with nothing changed.
            return condition.Invoke()
                ? (T)select.AddField(fieldName)
                : select;
        }
        /// <summary>
        /// <br/>* "Добавляет" поле в выборку если condition = true.
		/// <br/>* В случае false, запрос не изменится.
        /// </summary>
        public static T AddFieldIf<T>(this T select, bool condition, string fieldName)
            where T : SelectQueryBuilder
        {
            // The lambda is a Func<bool>, not a bool, so overload resolution picks the Func
            // overload above and this method does not call itself. An extension method can be
            // called on a null receiver, so a null select still reaches the validator there. The
            // wrapping lambda itself is never null.
            return select.AddFieldIf(() => condition, fieldName);
        }

        /// <summary>
        /// <br/>* "Добавляет" подзапрос в поле выборки, если condition = true.
		/// <br/>* В случае false, запрос не изменится.
        /// </summary>
        public static T AddFieldQueryIf<T>(this T query, T select, Func<bool> condition, string alias = null)
            where T : SelectQueryBuilder
        {
            // The values checked are the subquery select and the condition. alias is not checked
            // and is forwarded as given, which is null by default.
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            // On true, the subquery is attached through AddFieldQuery on query and the result is
            // cast back to T. On false, query is returned as it is and select is not used. Both
            // builders share the type parameter T, so the subquery must be a T as well.
            return condition.Invoke()
                ? (T)query.AddFieldQuery(select, alias)
                : query;
        }
        /// <summary>
        /// <br/>* "Добавляет" подзапрос в поле выборки, если condition = true.
		/// <br/>* В случае false, запрос не изменится.
        /// </summary>
        public static T AddFieldQueryIf<T>(this T query, T select, bool condition, string alias = null)
            where T : SelectQueryBuilder
        {
            // alias is forwarded unchanged, including the default null, so both forms treat an
            // omitted alias the same way.
            return query.AddFieldQueryIf(select, () => condition, alias);
        }

        /// <summary>
        /// Enum-keyed version of the single-field form. The TEnum : Enum constraint lets callers
        /// name a column with an enum member, which is passed to AddField as it is. A string
        /// argument cannot bind here, because string is not an Enum.
        /// </summary>
        public static T AddFieldIf<T, TEnum>(this T select, Func<bool> condition, TEnum fieldName)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(fieldName)
                : select;
        }
        /// <summary>
        /// T is inferred from select and TEnum from fieldName, so callers usually write no type
        /// arguments.
        /// </summary>
        public static T AddFieldIf<T, TEnum>(this T select, bool condition, TEnum fieldName)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.AddFieldIf(() => condition, fieldName);
        }

        /// <summary>
        /// The field object is forwarded to AddField without a null check here. AddField sees a
        /// null field only when the condition is true.
        /// </summary>
        public static T AddFieldIf<T>(this T select, Func<bool> condition, SelroLia.DOCs.Data.ParameterInfo field)
            where T : SelectQueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(field)
                : select;
        }
        /// <summary>
        /// The lambda captures the bool value at the moment of this call, so the outcome is fixed
        /// before the Func overload runs.
        /// </summary>
        public static T AddFieldIf<T>(this T select, bool condition, SelroLia.DOCs.Data.ParameterInfo field)
            where T : SelectQueryBuilder
        {
            return select.AddFieldIf(() => condition, field);
        }

        /// <summary>
        /// tableName and fieldName are passed to AddField in that order. Both are strings, so a
        /// call with the two swapped still compiles.
        /// </summary>
        public static T AddFieldIf<T>(this T select, Func<bool> condition, string tableName, string fieldName)
            where T : SelectQueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(tableName, fieldName)
                : select;
        }
        public static T AddFieldIf<T>(this T select, bool condition, string tableName, string fieldName)
            where T : SelectQueryBuilder
        {
            return select.AddFieldIf(() => condition, tableName, fieldName);
        }

        /// <summary>
        /// Takes a string table with an enum column, one of several table and field type pairings
        /// offered by the overloads in this group.
        /// </summary>
        public static T AddFieldIf<T, TEnum>(this T select, Func<bool> condition, string tableName, TEnum fieldName)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(tableName, fieldName)
                : select;
        }
        public static T AddFieldIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.AddFieldIf(() => condition, tableName, fieldName);
        }

        /// <summary>
        /// Here the ParameterInfo field is paired with a plain string table name, unlike the
        /// ParameterGroup overloads further down.
        /// </summary>
        public static T AddFieldIf<T>(this T select, Func<bool> condition, string tableName, SelroLia.DOCs.Data.ParameterInfo field)
            where T : SelectQueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(tableName, field)
                : select;
        }
        public static T AddFieldIf<T>(this T select, bool condition, string tableName, SelroLia.DOCs.Data.ParameterInfo field)
            where T : SelectQueryBuilder
        {
            return select.AddFieldIf(() => condition, tableName, field);
        }

        /// <summary>
        /// The enum is the table and the string is the column, the reverse of the mixed overload
        /// above. A call with a string first and an enum second binds to that overload instead of
        /// this one.
        /// </summary>
        public static T AddFieldIf<T, TEnum>(this T select, Func<bool> condition, TEnum tableName, string fieldName)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(tableName, fieldName)
                : select;
        }
        public static T AddFieldIf<T, TEnum>(this T select, bool condition, TEnum tableName, string fieldName)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.AddFieldIf(() => condition, tableName, fieldName);
        }

        /// <summary>
        /// Both type parameters use struct, IComparable, IFormattable, IConvertible instead of
        /// Enum. Any struct that implements those three interfaces, int included, therefore meets
        /// the constraint. Both values are passed to AddField unchanged.
        /// </summary>
        public static T AddFieldIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, TEnum1 tableName, TEnum2 fieldName)
            where T : SelectQueryBuilder
            where TEnum1 : struct, IComparable, IFormattable, IConvertible
            where TEnum2 : struct, IComparable, IFormattable, IConvertible
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(tableName, fieldName)
                : select;
        }
        /// <summary>
        /// TEnum1 and TEnum2 are inferred separately from the two arguments, so the table and the
        /// column may come from different enum types.
        /// </summary>
        public static T AddFieldIf<T, TEnum1, TEnum2>(this T select, bool condition, TEnum1 tableName, TEnum2 fieldName)
            where T : SelectQueryBuilder
            where TEnum1 : struct, IComparable, IFormattable, IConvertible
            where TEnum2 : struct, IComparable, IFormattable, IConvertible
        {
            return select.AddFieldIf(() => condition, tableName, fieldName);
        }

        /// <summary>
        /// The ParameterGroup table is not validated here. A null group therefore reaches AddField
        /// when the condition is true.
        /// </summary>
        public static T AddFieldIf<T, TEnum>(this T select, Func<bool> condition, SelroLia.DOCs.Data.ParameterGroup table, TEnum fieldName)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(table, fieldName)
                : select;
        }
        public static T AddFieldIf<T, TEnum>(this T select, bool condition, SelroLia.DOCs.Data.ParameterGroup table, TEnum fieldName)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.AddFieldIf(() => condition, table, fieldName);
        }

        public static T AddFieldIf<T>(this T select, Func<bool> condition, SelroLia.DOCs.Data.ParameterGroup table, SelroLia.DOCs.Data.ParameterInfo field)
            where T : SelectQueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(table, field)
                : select;
        }
        public static T AddFieldIf<T>(this T select, bool condition, SelroLia.DOCs.Data.ParameterGroup table, SelroLia.DOCs.Data.ParameterInfo field)
            where T : SelectQueryBuilder
        {
            return select.AddFieldIf(() => condition, table, field);
        }

        /// <summary>
        /// addAlias is a bool flag forwarded to AddField. The string-alias overload below takes a
        /// name instead, and a null literal as the last argument binds there, because null does not
        /// convert to bool.
        /// </summary>
        public static T AddFieldIf<T, TEnum>(this T select, Func<bool> condition, string tableName, TEnum fieldName, bool addAlias)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(tableName, fieldName, addAlias)
                : select;
        }
        public static T AddFieldIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, bool addAlias)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.AddFieldIf(() => condition, tableName, fieldName, addAlias);
        }

        /// <summary>
        /// Pairs a ParameterGroup table with an enum column and the addAlias flag. The flag is
        /// passed through and is not read here.
        /// </summary>
        public static T AddFieldIf<T, TEnum>(this T select, Func<bool> condition, SelroLia.DOCs.Data.ParameterGroup table, TEnum fieldName, bool addAlias)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(table, fieldName, addAlias)
                : select;
        }
        public static T AddFieldIf<T, TEnum>(this T select, bool condition, SelroLia.DOCs.Data.ParameterGroup table, TEnum fieldName, bool addAlias)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.AddFieldIf(() => condition, table, fieldName, addAlias);
        }

        /// <summary>
        /// Same shape with a ParameterInfo field. table, field and addAlias are forwarded as given,
        /// and only select and condition are checked first.
        /// </summary>
        public static T AddFieldIf<T>(this T select, Func<bool> condition, SelroLia.DOCs.Data.ParameterGroup table, SelroLia.DOCs.Data.ParameterInfo field, bool addAlias)
            where T : SelectQueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(table, field, addAlias)
                : select;
        }
        public static T AddFieldIf<T>(this T select, bool condition, SelroLia.DOCs.Data.ParameterGroup table, SelroLia.DOCs.Data.ParameterInfo field, bool addAlias)
            where T : SelectQueryBuilder
        {
            return select.AddFieldIf(() => condition, table, field, addAlias);
        }

        /// <summary>
        /// The alias string is forwarded to AddField without being checked, so this method leaves a
        /// null alias for AddField to handle.
        /// </summary>
        public static T AddFieldIf<T>(this T select, Func<bool> condition, string tableName, string fieldName, string alias)
            where T : SelectQueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(tableName, fieldName, alias)
                : select;
        }
        public static T AddFieldIf<T>(this T select, bool condition, string tableName, string fieldName, string alias)
            where T : SelectQueryBuilder
        {
            return select.AddFieldIf(() => condition, tableName, fieldName, alias);
        }

        public static T AddFieldIf<T, TEnum>(this T select, Func<bool> condition, string tableName, TEnum fieldName, string alias)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(tableName, fieldName, alias)
                : select;
        }
        public static T AddFieldIf<T, TEnum>(this T select, bool condition, string tableName, TEnum fieldName, string alias)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.AddFieldIf(() => condition, tableName, fieldName, alias);
        }

        /// <summary>
        /// Takes an enum table, a string column and an alias, the reverse of the string-table
        /// version just above.
        /// </summary>
        public static T AddFieldIf<T, TEnum>(this T select, Func<bool> condition, TEnum tableName, string fieldName, string alias)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(tableName, fieldName, alias)
                : select;
        }
        public static T AddFieldIf<T, TEnum>(this T select, bool condition, TEnum tableName, string fieldName, string alias)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.AddFieldIf(() => condition, tableName, fieldName, alias);
        }

        /// <summary>
        /// Uses the same loose struct constraint as the two-enum form without an alias. A call that
        /// passes an enum table and a string column cannot bind here, because string is not a
        /// struct.
        /// </summary>
        public static T AddFieldIf<T, TEnum1, TEnum2>(this T select, Func<bool> condition, TEnum1 tableName, TEnum2 fieldName, string alias)
            where T : SelectQueryBuilder
            where TEnum1 : struct, IComparable, IFormattable, IConvertible
            where TEnum2 : struct, IComparable, IFormattable, IConvertible
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(tableName, fieldName, alias)
                : select;
        }
        public static T AddFieldIf<T, TEnum1, TEnum2>(this T select, bool condition, TEnum1 tableName, TEnum2 fieldName, string alias)
            where T : SelectQueryBuilder
            where TEnum1 : struct, IComparable, IFormattable, IConvertible
            where TEnum2 : struct, IComparable, IFormattable, IConvertible
        {
            return select.AddFieldIf(() => condition, tableName, fieldName, alias);
        }

        /// <summary>
        /// The two ParameterGroup arguments, link and then table, are forwarded to AddField in that
        /// order. Both have the same type, so passing them swapped still compiles.
        /// </summary>
        public static T AddFieldIf<T, TEnum>(this T select, Func<bool> condition, SelroLia.DOCs.Data.ParameterGroup link, SelroLia.DOCs.Data.ParameterGroup table, TEnum fieldName)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(link, table, fieldName)
                : select;
        }
        public static T AddFieldIf<T, TEnum>(this T select, bool condition, SelroLia.DOCs.Data.ParameterGroup link, SelroLia.DOCs.Data.ParameterGroup table, TEnum fieldName)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.AddFieldIf(() => condition, link, table, fieldName);
        }

        /// <summary>
        /// Same link and table pair with a ParameterInfo field. On false, none of link, table or
        /// field is used.
        /// </summary>
        public static T AddFieldIf<T>(this T select, Func<bool> condition, SelroLia.DOCs.Data.ParameterGroup link, SelroLia.DOCs.Data.ParameterGroup table, SelroLia.DOCs.Data.ParameterInfo field)
            where T : SelectQueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(link, table, field)
                : select;
        }
        public static T AddFieldIf<T>(this T select, bool condition, SelroLia.DOCs.Data.ParameterGroup link, SelroLia.DOCs.Data.ParameterGroup table, SelroLia.DOCs.Data.ParameterInfo field)
            where T : SelectQueryBuilder
        {
            return select.AddFieldIf(() => condition, link, table, field);
        }

        /// <summary>
        /// Adds the addAlias flag to the link and table shape. Like the others in this group, it
        /// checks only select and condition before branching.
        /// </summary>
        public static T AddFieldIf<T, TEnum>(this T select, Func<bool> condition, SelroLia.DOCs.Data.ParameterGroup link, SelroLia.DOCs.Data.ParameterGroup table, TEnum fieldName, bool addAlias)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(link, table, fieldName, addAlias)
                : select;
        }
        public static T AddFieldIf<T, TEnum>(this T select, bool condition, SelroLia.DOCs.Data.ParameterGroup link, SelroLia.DOCs.Data.ParameterGroup table, TEnum fieldName, bool addAlias)
            where T : SelectQueryBuilder
            where TEnum : Enum
        {
            return select.AddFieldIf(() => condition, link, table, fieldName, addAlias);
        }

        /// <summary>
        /// This is the longest Func shape. All four values after the condition go to AddField in
        /// their declared order.
        /// </summary>
        public static T AddFieldIf<T>(this T select, Func<bool> condition, SelroLia.DOCs.Data.ParameterGroup link, SelroLia.DOCs.Data.ParameterGroup table, SelroLia.DOCs.Data.ParameterInfo field, bool addAlias)
            where T : SelectQueryBuilder
        {
            FluentApiArgsValidator.ThrowsIfArgsAreNull(select, condition);

            return condition.Invoke()
                ? (T)select.AddField(link, table, field, addAlias)
                : select;
        }
        public static T AddFieldIf<T>(this T select, bool condition, SelroLia.DOCs.Data.ParameterGroup link, SelroLia.DOCs.Data.ParameterGroup table, SelroLia.DOCs.Data.ParameterInfo field, bool addAlias)
            where T : SelectQueryBuilder
        {
            // The last bool wrapper. As with the rest, a false value returns select without using
            // link, table, field or addAlias.
            return select.AddFieldIf(() => condition, link, table, field, addAlias);
        }
    }
}
