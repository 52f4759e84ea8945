/*
 * Checks whether a named schema item of a given kind exists. Run and RunAsync build SQL through
 * BuildSql, read a single integer from Database, and report true when it is positive.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос EXISTS для объекта схемы данных в целом.
	/// </summary>
	public abstract class ExistsSchemaItemQuery : Query, ICommandQuery
	{
		protected ExistsSchemaItemQuery(Database database, SchemaItems type, string name) : base(database)
		{
			Type = type;
			// A whitespace-only name is rejected with ArgumentNullException as well as null.
			Name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentNullException(nameof(name));
		}

		public SchemaItems Type { get; }

		public string Name { get; }

		/// <summary>
		/// Краткое описание контекста выполнения SQL запроса.
		/// </summary>
		public sealed override string Description => "EXISTS " + Type.EnumToString().ToUpper() + " " + Name + " IN SCHEMA";

		public bool Run(int timeout = 0)
		{
			var (sql, context) = BuildSql();

			// Any value above zero means present, so zero or a negative result yields false.
			return Database.Get<int>(sql, context, timeout, Description) > 0;
		}

		public async Task<bool> RunAsync(int timeout = 0, CancellationToken token = default(CancellationToken))
		{
			var (sql, context) = BuildSql();

			return await Database.GetAsync<int>(sql, context, timeout, Description, 0, token).ConfigureAwait(false) > 0;
		}

		/// <summary>
		/// Delegates with timeout 0, the same default the other overloads use.
		/// </summary>
		public Task<bool> RunAsync(CancellationToken token = default(CancellationToken))
		{
			return RunAsync(0, token);
		}
	}
}
