/*
 * Runs a query and returns its rows as a single dynamic data table cast to T, in three modes. It
 * can build the whole table, build only the rows between readOffset and readCount, or stream parts
 * of the table to a callback. Each method opens an executor session, creates a query log, executes
 * the reader with the prepared context and resolved timeout, and passes the reader to
 * DynamicDataSetReader's table builders. A finally block then disposes the reader and ends the
 * session, whether building succeeded or threw.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.ORM;

namespace SelroLia.DOCs.SqlMapper.Internal
{
	/// <summary>
	///     Предоставляет коллекцию объектов <see cref="SelroLia.DOCs.Data.DynamicDataTable"/>.
	/// </summary>
	/// <typeparam name="T">Тип результата.</typeparam>
	internal sealed class DynamicDataTableResultAction<T> : ResultAction<T>
	{
		/// <inheritdoc/>
		public override sealed T Get(Database database, string sql, SqlContext context, int timeout, string description, int pageSize)
		{
			// The == true form gives the same result as ?? false: a null context or false gives
			// SingleResult, and only true gives Default.
			CommandBehavior behavior = context?.MultipleResult == true ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader dbReader = null;
			try
			{
				database.Executor.BeginSession();

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = database.Executor.ExecuteReader(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, behavior);
				// The cast through object compiles for any T, so a T that differs from the built
				// table's type throws InvalidCastException only at run time.
				return (T)(object)DynamicDataSetReader.CreateDataTable(dbReader, database.Options, context, description);
			}
			finally
			{
				// Disposal comes before ending the session, and is skipped when execution never
				// produced a reader.
				dbReader?.Dispose();
				database.Executor.EndSession();
			}
		}

		/// <inheritdoc/>
		public override sealed async Task<T> GetAsync(Database database, string sql, SqlContext context, int timeout, string description, int pageSize, CancellationToken token)
		{
			CommandBehavior behavior = (context?.MultipleResult ?? false) ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader dbReader = null;
			try
			{
				// As in the other actions, the token reaches execution but not the session start.
				await database.Executor.BeginSessionAsync().ConfigureAwait(false);

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = await database.Executor.ExecuteReaderAsync(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, token, behavior).ConfigureAwait(false);
				return (T)(object)DynamicDataSetReader.CreateDataTable(dbReader, database.Options, context, description);
			}
			finally
			{
				dbReader?.Dispose();
				database.Executor.EndSession();
			}
		}

		/// <inheritdoc/>
		public override sealed T Get(Database database, string sql, int readOffset, int readCount, SqlContext context, int timeout, string description)
		{
			CommandBehavior behavior = context?.MultipleResult == true ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader dbReader = null;
			try
			{
				database.Executor.BeginSession();

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = database.Executor.ExecuteReader(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, behavior);
				// readOffset and readCount go to the builder as named arguments; the SQL itself is
				// sent unchanged.
				return (T)(object)DynamicDataSetReader.CreateDataTable(dbReader, database.Options, context, description, readOffset: readOffset, readCount: readCount);
			}
			finally
			{
				dbReader?.Dispose();
				database.Executor.EndSession();
			}
		}

		/// <inheritdoc/>
		public override sealed async Task<T> GetAsync(Database database, string sql, int readOffset, int readCount, SqlContext context, int timeout, string description, CancellationToken token)
		{
			CommandBehavior behavior = (context?.MultipleResult ?? false) ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader dbReader = null;
			try
			{
				await database.Executor.BeginSessionAsync().ConfigureAwait(false);

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = await database.Executor.ExecuteReaderAsync(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, token, behavior).ConfigureAwait(false);
				// The table is fully built before this returns, because the finally block disposes
				// the reader right after.
				return (T)(object)DynamicDataSetReader.CreateDataTable(dbReader, database.Options, context, description, readOffset: readOffset, readCount: readCount);
			}
			finally
			{
				dbReader?.Dispose();
				database.Executor.EndSession();
			}
		}

		/// <inheritdoc/>
		public override sealed void Read(Database database, Action<T> onPartLoaded, int packetSize, string sql, SqlContext context, int timeout, string description, int pageSize)
		{
			CommandBehavior behavior = context?.MultipleResult == true ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader dbReader = null;
			try
			{
				database.Executor.BeginSession();

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = database.Executor.ExecuteReader(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, behavior);
				// Each part is cast to T and handed to onPartLoaded while the reader is still
				// open, and packetSize is passed to the builder unchanged.
				DynamicDataSetReader.CreateDataTable(dbReader, database.Options, context, description, dataTable => onPartLoaded((T)(object)dataTable), packetSize);
			}
			finally
			{
				dbReader?.Dispose();
				// This runs even when the callback throws, since the callback is invoked inside
				// the try block.
				database.Executor.EndSession();
			}
		}

		/// <inheritdoc/>
		public override sealed async Task ReadAsync(Database database, Func<T, ValueTask> onPartLoaded, int packetSize, string sql, SqlContext context, int timeout, string description, int pageSize, CancellationToken token)
		{
			CommandBehavior behavior = (context?.MultipleResult ?? false) ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader dbReader = null;
			try
			{
				await database.Executor.BeginSessionAsync().ConfigureAwait(false);

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = await database.Executor.ExecuteReaderAsync(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, token, behavior).ConfigureAwait(false);
				// The lambda returns the callback's ValueTask, so the builder can await each part,
				// and the token is passed to the builder for the read.
				await DynamicDataSetReader.CreateDataTableAsync(dbReader, database.Options, context, description, dataTable => onPartLoaded((T)(object)dataTable), packetSize, token).ConfigureAwait(false);
			}
			finally
			{
				dbReader?.Dispose();
				// EndSession is synchronous here too, so no token applies to it.
				database.Executor.EndSession();
			}
		}
	}
}
