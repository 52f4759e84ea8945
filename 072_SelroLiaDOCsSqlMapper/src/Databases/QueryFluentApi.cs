/*
 * Chainable setters for a query's name, row-error reading and hint flags, plus a conditional step;
 * each one changes the query in place and returns the same instance typed as the caller's query
 * type, so later calls keep the derived type.
 */
using System;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
    public static class QueryFluentApi
    {
        public static TQuery SetQueryName<TQuery>(this TQuery query, string queryName)
            where TQuery : Query
        {
            query.QueryName = queryName;
            return query;
        }

        public static TQuery SetReadRowErrors<TQuery>(this TQuery query, bool value = true)
            where TQuery : Query
        {
            query.ReadRowErrors = value;
            return query;
        }

        public static TQuery If<TQuery>(this TQuery query, Func<bool> condition, Func<TQuery, TQuery> action)
            where TQuery : Query
        {
            // The condition is evaluated once, when If is called; the action's return value is
            // ignored, so the action must change the given query rather than build a new one.
            if (condition())
                action(query);
            return query;
        }

        public static TQuery AddHint<TQuery>(this TQuery query, Hints hint) where TQuery : TableDMLQuery
        {
            query.Hints |= hint;
            return query;
        }

        public static TQuery RemoveHint<TQuery>(this TQuery query, Hints hint) where TQuery : TableDMLQuery
        {
            // Clears only the bits of the given hint: with two flags set, removing one of them
            // leaves the other in place.
            query.Hints &= ~hint;
            return query;
        }

        public static TQuery ClearHints<TQuery>(this TQuery query) where TQuery : TableDMLQuery
        {
            query.Hints = Hints.None;
            return query;
        }
    }
}
