/*
 * Attaches a QueryContext to a query fluently and returns the same query. Both overloads keep any
 * context it already has, and the second sets the context's owner only if it has none.
 */
namespace SelroLia.DOCs.Database
{
	public static class QueryWithContext
	{
		public static T WithContext<T>(this T query)
			where T : Query
		{
			Select.FluentApiArgsValidator.ThrowsIfQueryIsNull(query);
			query.Context ??= new QueryContext(query);

			return query;
		}

		public static T WithContext<T>(this T query, QueryContext context)
			where T : Query
		{
			Select.FluentApiArgsValidator.ThrowsIfQueryIsNull(query);
			Select.FluentApiArgsValidator.ThrowsIfContextIsNull(context);

			query.Context ??= context;
			context.Owner ??= query;

			return query;
		}
	}
}
