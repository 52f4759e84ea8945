/*
 * Inserts many rows into an SQLite table by building one INSERT statement and executing it once
 * per row. BuildSql returns the text and a context whose parameters are matched to the fields by
 * index. Both Execute methods copy each row's field values into those parameters and rerun the
 * same command. The synchronous and asynchronous paths do identical work.
 */
using System.Data.Common;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;


namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	internal sealed class SQLiteBulkInsertQuery : BulkInsertQuery
	{
		public SQLiteBulkInsertQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		/// <summary>
		/// With rowCount 3 and two fields, this makes six parameter assignments and three
		/// executions. A rowCount of zero executes nothing.
		/// </summary>
		protected override void Execute(int rowCount, int timeout)
		{
			(string sql, SqlContext context) = BuildSql();

			using var command = this.Database.Executor.CreateCommand(timeout);

			command.CommandText = sql;

			int paramCount = context.Parameters.Count;
			for (int row = 0; row < rowCount; row++)
			{
				for (int param = 0; param < paramCount; param++)
				{
					// Parameter i is filled from field i, overwriting the previous row's value, so
					// the two lists must stay in the same order.
					context.Parameters[param].Value = _fields[param].GetWrappedValue(row);
				}
				command.ExecuteNonQuery();
			}
		}

		protected override async Task ExecuteAsync(int rowCount, int timeout, CancellationToken token)
		{			
			(string sql, SqlContext context) = BuildSql();

			using var command = this.Database.Executor.CreateCommand(timeout);

			command.CommandText = sql;

			int paramCount = context.Parameters.Count;
			for (int row = 0; row < rowCount; row++)
			{
				for (int param = 0; param < paramCount; param++)
				{
					context.Parameters[param].Value = _fields[param].GetWrappedValue(row);
				}
				// Each row is awaited before the next one starts, so rows reach the database in
				// order, and the token can cancel any execution.
				await command.ExecuteNonQueryAsync(token).ConfigureAwait(false);
			}
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			AppendQueryName(builder);
			builder.Append("INSERT INTO ").Append(TableName).Append(" VALUES (");
			// i is the last index, so commas go only between items: fields a, b, c give "a, b, c".
			// With no fields, i is -1 and the parentheses stay empty.
			int i = _fields.Count - 1;
			for (int j = 0; j <= i; j++)
			{
				// Row 0 is used only while building the statement. Execute reassigns every
				// parameter for each row, including row 0.
				string escapedString = _fields[j].GetEscapedString(Database, context, 0);
				builder.Append(escapedString);
				if (j < i)
				{
					builder.Append(", ");
				}
			}
			builder.Append(')');
		}
	}
}
