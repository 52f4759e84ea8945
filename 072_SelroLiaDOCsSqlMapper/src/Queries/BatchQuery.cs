/*
 * Collects queries of one database and runs them as a single command. BuildSql joins each query's
 * text with ";" and blank lines in the order added, passing the same SqlContext to every query, so
 * the parameters of all of them land in one set. Run and RunAsync build that text once and hand it
 * to the database.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Пакет запросов, выполняемых одной командой: тексты запросов через ";", параметры - общие.
	/// </summary>
	public sealed class BatchQuery : Query, ICommandQuery
	{
		private readonly List<Query> _queries = new List<Query>();

		internal BatchQuery(Database database) : base(database)
		{
		}

		public override string Description => "BATCH (" + _queries.Count + ")";

		public IReadOnlyList<Query> Queries => _queries;

		public BatchQuery AddQuery(Query query)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));
			// Queries from another Database instance are refused, because the batch runs through
			// this Database with one shared context.
			if (!ReferenceEquals(query.Database, Database))
				throw new InvalidOperationException("Query belongs to another database");

			_queries.Add(query);
			return this;
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// An empty batch throws while its text is built, which Run and RunAsync reach before
			// anything is sent.
			if (_queries.Count == 0)
				throw new InvalidOperationException("Empty batch");

			AppendQueryName(builder);
			for (int i = 0; i < _queries.Count; i++)
			{
				if (i > 0)
					builder.Append(";\r\n\r\n");
				_queries[i].BuildSql(builder, context);
			}
		}

		public int Run(int timeout = 0)
		{
			var (sql, context) = BuildSql();
			return Database.Run(sql, context, timeout, Description);
		}

		public Task<int> RunAsync(int timeout = 0, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			return Database.RunAsync(sql, context, timeout, Description, token);
		}
	}
}
