using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper
{
	/// <summary>
	/// Chained helper that controls whether the schema query also loads index information.
	/// </summary>
	public static class SchemaInfoFluentApi
	{
		/// <summary>
		/// Inclusion of information about indexes in the SELECT query for information about the data table.
		/// </summary>
		public static TQuery WithIndexes<TQuery>(this TQuery query, bool value = true)
			where TQuery : SchemaInfoQuery
		{
			query.LoadIndexes = value;
			return query;
		}
	}
}
