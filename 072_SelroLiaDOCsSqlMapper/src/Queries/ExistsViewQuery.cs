/*
 * Follows the table check, applied to a view. BuildSql supplies the statement, Database returns an
 * integer, and ProcessResult converts it to a boolean and stores it in ViewInfo.Exists when a
 * ViewInfo is attached.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос EXISTS для представления (VIEW).
	/// </summary>
	public abstract class ExistsViewQuery : Query, ICommandQuery
	{
		protected ExistsViewQuery(Database database, string viewName) : base(database)
		{
			ViewName = !string.IsNullOrWhiteSpace(viewName) ? viewName : throw new ArgumentNullException(nameof(viewName));
		}

		/// <summary>
		/// Имя представления.
		/// </summary>
		public string ViewName { get; }

		/// <summary>
		/// Краткое описание контекста выполнения SQL запроса.
		/// </summary>
		public sealed override string Description => "EXISTS VIEW " + ViewName;

		/// <summary>
		/// Информация о представлении.
		/// </summary>
		internal TableInfo ViewInfo { get; set; }

		/// <summary>
		/// Blocks on the synchronous Database.Get call, and an exception from it propagates with
		/// ViewInfo left unchanged.
		/// </summary>
		public virtual bool Run(int timeout = 0)
		{
			var (sql, context) = BuildSql();

			var queryResult = Database.Get<int>(sql, context, timeout, Description);

			return ProcessResult(queryResult);
		}

		public virtual async Task<bool> RunAsync(int timeout = 0, CancellationToken token = default(CancellationToken))
		{
			var (sql, context) = BuildSql();

			var queryResult = await Database.GetAsync<int>(sql, context, timeout, Description, 0, token).ConfigureAwait(false);

			return ProcessResult(queryResult);
		}

		/// <summary>
		/// Passes a zero timeout, matching the default of the other overloads.
		/// </summary>
		public Task<bool> RunAsync(CancellationToken token = default(CancellationToken))
		{
			return RunAsync(0, token);
		}

		/// <summary>
		/// Shared by both Run overloads, so the sync and async paths update ViewInfo identically.
		/// </summary>
		private bool ProcessResult(int result)
		{
			var tableExists = result > 0;

			if (ViewInfo != null)
			{
				ViewInfo.Exists = tableExists;
			}

			return tableExists;
		}
	}
}
