/*
 * Fetches one table's size in bytes: BuildSql supplies the text and context, Database.Get or
 * GetAsync returns a single value, and ToSize converts it. Both paths label the call with
 * Description, and the async path does not resume on the captured context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Размер таблицы на сервере в байтах (null - размер неизвестен); текст запроса пишет поставщик.
	/// </summary>
	public abstract class TableSizeQuery : Query, ICommandQuery
	{
		protected TableSizeQuery(Database database, string tableName) : base(database)
		{
			TableName = !string.IsNullOrEmpty(tableName) ? tableName : throw new ArgumentNullException(nameof(tableName));
		}

		public string TableName { get; }

		public override string Description => "TABLE SIZE " + TableName;

		public virtual long? Run(int timeout = 0)
		{
			var (sql, context) = BuildSql();
			return ToSize(Database.Get<object>(sql, context, timeout, Description));
		}

		public virtual async Task<long?> RunAsync(int timeout = 0, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			return ToSize(await Database.GetAsync<object>(sql, context, timeout, Description, 0, token).ConfigureAwait(false));
		}

		/// <summary>
		/// Null or DBNull gives null; anything else goes through Convert.ToInt64, so a decimal 2048
		/// becomes 2048L.
		/// </summary>
		private static long? ToSize(object value) => value == null || value is DBNull ? (long?)null : Convert.ToInt64(value);
	}
}
