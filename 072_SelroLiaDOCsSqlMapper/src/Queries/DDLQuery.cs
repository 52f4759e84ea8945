/*
 * Runs a schema statement. BuildSql supplies the SQL and its context, and both go to the Database
 * with Description as the label.
 */
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	public abstract class DDLQuery : Query, ICommandQuery
	{
		protected DDLQuery(Database database, Query owner = null) : base(database, owner)
		{
		}

		public virtual void Run(int timeout = 0)
		{
			(string sql, SqlContext context) = BuildSql();
			Database.Run(sql, context, timeout, Description);
		}

		public virtual async Task RunAsync(int timeout = 0, CancellationToken token = default)
		{
			(string sql, SqlContext context) = BuildSql();
			// ConfigureAwait(false) continues without returning to the captured synchronization
			// context.
			await Database.RunAsync(sql, context, timeout, Description, token).ConfigureAwait(false);
		}

		public Task RunAsync(CancellationToken token = default)
		{
			return RunAsync(timeout: 0, token);
		}
	}
}
