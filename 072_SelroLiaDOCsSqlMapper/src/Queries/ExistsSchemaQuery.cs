/*
 * Tests whether a database schema exists by running the SQL from BuildSql and treating a positive
 * integer result as existence. The synchronous and asynchronous paths do the same work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос EXISTS для схемы данных в целом.
	/// </summary>
	public abstract class ExistsSchemaQuery : Query, ICommandQuery
	{
		protected ExistsSchemaQuery(Database database, string schemaName) : base(database)
		{
			// Blank or whitespace-only names throw ArgumentNullException before anything is sent
			// to the database.
			SchemaName = !string.IsNullOrWhiteSpace(schemaName) ? schemaName : throw new ArgumentNullException(nameof(schemaName));
		}

		/// <summary>
		/// Имя схемы.
		/// </summary>
		public string SchemaName { get; }

		/// <summary>
		/// Краткое описание контекста выполнения SQL запроса.
		/// </summary>
		public sealed override string Description => "EXISTS SCHEMA " + SchemaName;

		public virtual bool Run(int timeout = 0)
		{
			var (sql, context) = BuildSql();

			return Database.Get<int>(sql, context, timeout, Description) > 0;
		}

		public virtual async Task<bool> RunAsync(int timeout = 0, CancellationToken token = default(CancellationToken))
		{
			var (sql, context) = BuildSql();

			// ConfigureAwait(false) keeps the continuation off any captured synchronization
			// context, and the comparison applies once the awaited integer arrives.
			return await Database.GetAsync<int>(sql, context, timeout, Description, 0, token).ConfigureAwait(false) > 0;
		}

		public Task<bool> RunAsync(CancellationToken token = default(CancellationToken))
		{
			return RunAsync(0, token);
		}
	}
}
