using SelroLia.DOCs.Database.ReadExtensions;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Provides extension methods to read the result of a SQL query.
	/// </summary>
	public static class QueryReadExtensions
	{
		/// <summary>
		/// Executes a SQL <see cref="Query"/> and returns a result of its execution.
		/// </summary>
		/// <typeparam name="T">The type which will be read from the results of the SQL expression.</typeparam>
		/// <param name="query">A SQL Query to be executed.</param>
		/// <param name="inSeparateSession">
		/// Whether the request should be executed outside any transaction and
		/// with transaction isolation level <see cref="System.Data.IsolationLevel.ReadUncommitted"/> used to increase performance for long SELECT queries.
		/// This option should be disabled if the query causes INSERT, UPDATE, or DELETE operations.
		/// </param>
		/// <returns>
		/// Returns the value of the first column of the first row in the result set of a <see cref="Query"/>.
		/// </returns>
		public static T Get<T>(this Query query, bool inSeparateSession = false) => QueryReadAction<T>.Instance.Get(query, inSeparateSession);
	}
}
