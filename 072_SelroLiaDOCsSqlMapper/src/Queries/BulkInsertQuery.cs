/*
 * Runs a provider-specific bulk insert inside a ConnectionSession opened under a transaction name,
 * which defaults to "BULK_INSERT". Run and RunAsync hand the private Execute methods to
 * Database.Run or RunAsync. Those count the rows held in the fields, and only a positive count
 * reaches the abstract overloads that derived classes implement. The session is committed after
 * the run returns, and the row count is returned.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	public abstract class BulkInsertQuery : DataMultiValueFieldsDMLQuery
	{
		public sealed override string Description => "BULK INSERT INTO " + TableName;

		public sealed override int Run(int timeout = 0) => Run(timeout, null);

		public int Run(int timeout = 0, string transactionName = null)
		{
			// The session is disposed at the end of the method by using. Commit below is reached
			// only when the run returns without throwing, so a failed insert leaves the session
			// uncommitted when it is disposed.
			using var session = ConnectionSession.Open(Database, transactionName ?? "BULK_INSERT");
			var result = Database.Run(Execute, timeout, Description);
			session.Commit();
			return result;
		}

		public sealed override Task<int> RunAsync(int timeout = 0, CancellationToken token = default) => RunAsync(timeout, null, token);

		public async Task<int> RunAsync(int timeout = 0, string transactionName = null, CancellationToken token = default)
		{
			using var session = ConnectionSession.Open(Database, transactionName ?? "BULK_INSERT");
			var result = await Database.RunAsync(ExecuteAsync, timeout, Description, token).ConfigureAwait(false);
			session.Commit();
			return result;
		}

		private int Execute(int timeout)
		{
			var rowCount = GetAndCheckRowCountInFields();
			// With zero rows the provider overload is never called, and 0 is still returned as the
			// affected count.
			if (rowCount > 0) Execute(rowCount, timeout);
			return rowCount;
		}

		private async Task<int> ExecuteAsync(int timeout, CancellationToken token)
		{
			var rowCount = GetAndCheckRowCountInFields();
			if (rowCount > 0) await ExecuteAsync(rowCount, timeout, token).ConfigureAwait(false);
			return rowCount;
		}

		/// <summary>
		/// Derived classes write rowCount rows here. The count comes from
		/// GetAndCheckRowCountInFields and is always greater than zero when this is called.
		/// </summary>
		protected abstract void Execute(int rowCount, int timeout);
		protected abstract Task ExecuteAsync(int rowCount, int timeout, CancellationToken token);

		protected BulkInsertQuery(Databases.Database database, string tableName)
			: base(database, tableName)
		{ }
	}
}
