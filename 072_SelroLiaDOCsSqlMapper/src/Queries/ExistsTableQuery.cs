/*
 * Checks whether a table exists and, when an internal TableInfo is attached, records the answer on
 * it. Both Run paths build SQL, fetch an integer and pass it to ProcessResult, which turns it into
 * a boolean and writes it to TableInfo.Exists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос EXISTS для таблицы.
	/// </summary>
	public abstract class ExistsTableQuery : Query, ICommandQuery
	{
		protected ExistsTableQuery(Database database, string tableName) : base(database)
		{
			TableName = !string.IsNullOrWhiteSpace(tableName) ? tableName : throw new ArgumentNullException(nameof(tableName));
		}

		/// <summary>
		/// Имя таблицы.
		/// </summary>
		public string TableName { get; }

		/// <summary>
		/// Краткое описание контекста выполнения SQL запроса.
		/// </summary>
		public sealed override string Description => "EXISTS TABLE " + TableName;

		/// <summary>
		/// Optional: while it is null the check only returns its result, and when it is set its
		/// Exists stays null until a Run call completes.
		/// </summary>
		internal TableInfo TableInfo { get; set; }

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

		public Task<bool> RunAsync(CancellationToken token = default(CancellationToken))
		{
			return RunAsync(0, token);
		}

		private bool ProcessResult(int result)
		{
			// A positive value means found, so 1 gives true and 0 gives false.
			var tableExists = result > 0;

			if (TableInfo != null)
			{
				TableInfo.Exists = tableExists;
			}

			return tableExists;
		}
	}
}
