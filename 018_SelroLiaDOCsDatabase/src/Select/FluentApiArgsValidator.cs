/*
 * Central null guards for the fluent builder extensions. Each method throws ArgumentNullException
 * when its argument is null and otherwise returns without effect. ThrowsIfArgsAreNull combines the
 * builder check and the condition check used by the conditional AddXxxIf helpers, and has a
 * separate overload typed for CTEQueryBuilder. The class is internal, so only its own assembly can
 * call these guards.
 */
using System;

namespace SelroLia.DOCs.Database.Select
{
    using SelroLia.DOCs.Database.ChangingData;

    internal static class FluentApiArgsValidator
    {
        #region Generic

        public static void ThrowsIfArgsAreNull<T>(this T select, Func<bool> condition)
            where T : QueryBuilder
        {
            // The builder is checked first. When both arguments are null, the exception names
            // select, not condition.
            ThrowsIfSelectIsNull(select);
            ThrowsIfConditionIsNull(condition);
        }
        /// <summary>
        /// This overload takes CTEQueryBuilder directly and routes to the CTEQueryBuilder-typed
        /// ThrowsIfSelectIsNull below.
        /// </summary>
        public static void ThrowsIfArgsAreNull(this CTEQueryBuilder select, Func<bool> condition)
        {
            ThrowsIfSelectIsNull(select);
            ThrowsIfConditionIsNull(condition);
        }

        #region ThrowsIfSelectIsNull

        public static void ThrowsIfSelectIsNull<T>(T select)
            where T : QueryBuilder
        {
            if (select is null)
            {
                // nameof gives this helper's own parameter name, so ParamName is always "select"
                // whatever the caller called its argument.
                throw new ArgumentNullException(nameof(select));
            }
        }

        public static void ThrowsIfInsertQueryIsNull<T>(T insertQuery)
            where T : InsertQueryBuilder
        {
            if (insertQuery is null)
            {
                throw new ArgumentNullException(nameof(insertQuery));
            }
        }

        public static void ThrowsIfDeleteQueryIsNull<T>(T deleteQuery)
            where T : DeleteQueryBuilder
        {
            if (deleteQuery is null)
            {
                throw new ArgumentNullException(nameof(deleteQuery));
            }
        }

        public static void ThrowsIfUpdateQueryIsNull<T>(T updateQuery)
            where T : UpdateQueryBuilder
        {
            if (updateQuery is null)
            {
                throw new ArgumentNullException(nameof(updateQuery));
            }
        }

        /// <summary>
        /// Same pattern for a Join: the exception's ParamName is "join".
        /// </summary>
        public static void ThrowsIfJoinIsNull<T>(T join)
            where T : Join
        {
            if (join is null)
            {
                throw new ArgumentNullException(nameof(join));
            }
        }

        public static void ThrowsIfSelectIsNull(CTEQueryBuilder select)
        {
            if (select is null)
            {
                throw new ArgumentNullException(nameof(select));
            }
        }

        #endregion

        #endregion

        internal static void ThrowsIfQueryIsNull<T>(T query)
           where T : Query
        {
            if (query is null)
            {
                throw new ArgumentNullException(nameof(query));
            }
        }

        internal static void ThrowsIfContextIsNull<T>(T context)
            where T : QueryContext
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
        }

        #region ThrowsIfConditionIsNull

        /// <summary>
        /// The bool overloads in the helpers always pass a non-null lambda, so this throws only
        /// when a Func&lt;bool&gt; overload is handed null directly.
        /// </summary>
        public static void ThrowsIfConditionIsNull(Func<bool> condition)
        {
            if (condition is null)
            {
                throw new ArgumentNullException(nameof(condition));
            }
        }

        #endregion
    }
}
