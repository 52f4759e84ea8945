/*
 * Loads many rows into a table with PostgreSQL binary COPY. BuildSql produces the COPY statement
 * with the column list. Execute or ExecuteAsync opens a binary importer on the database's current
 * Npgsql connection, writes rowCount rows field by field and completes the import.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Npgsql;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	/// <summary>
	/// Массовая вставка PostgreSQL: COPY ... FROM STDIN (FORMAT BINARY) через соединение Npgsql;
	/// значения пишутся по строкам (<see cref="PostgreSqlBulkRowWriter"/>).
	/// </summary>
	internal sealed class PostgreSqlBulkInsertQuery : BulkInsertQuery
	{
		public PostgreSqlBulkInsertQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			builder.Append("COPY ").Append(TableName).Append(" (");
			QueryConstructor.BuildFields(builder, _fields, f => f.Name);
			builder.Append(") FROM STDIN (FORMAT BINARY)");
		}

		protected override void Execute(int rowCount, int timeout)
		{
			// The context returned with the SQL is discarded because the COPY text carries no
			// parameters; the values travel through the importer.
			var (sql, _) = BuildSql();
			// The cast throws InvalidCastException when the executor's connection is not an
			// NpgsqlConnection.
			var connection = (NpgsqlConnection)Database.Executor.Connection;
			using (var importer = connection.BeginBinaryImport(sql))
			{
				// A timeout of zero or less leaves the importer's own default in place.
				if (timeout > 0)
					importer.Timeout = TimeSpan.FromSeconds(timeout);

				// Writers are created in _fields order, the same order as the COPY column list, so
				// each value lands in its column; Write(row) writes that field's value at the
				// given row index.
				var writers = _fields.Select(f => PostgreSqlBulkRowWriter.Create(importer, f)).ToArray();
				for (int row = 0; row < rowCount; row++)
				{
					importer.StartRow();
					foreach (var writer in writers)
						writer.Write(row);
				}

				// If Complete is not reached, disposing the importer cancels the COPY, and none of
				// the rows are kept.
				importer.Complete();
			}
		}

		protected override async Task ExecuteAsync(int rowCount, int timeout, CancellationToken token)
		{
			var (sql, _) = BuildSql();
			var connection = (NpgsqlConnection)Database.Executor.Connection;
			using (var importer = await connection.BeginBinaryImportAsync(sql, token).ConfigureAwait(false))
			{
				if (timeout > 0)
					importer.Timeout = TimeSpan.FromSeconds(timeout);

				var writers = _fields.Select(f => PostgreSqlBulkRowWriter.Create(importer, f)).ToArray();
				for (int row = 0; row < rowCount; row++)
				{
					await importer.StartRowAsync(token).ConfigureAwait(false);
					foreach (var writer in writers)
						writer.Write(row);
				}

				await importer.CompleteAsync(token).ConfigureAwait(false);
			}
		}
	}
}
