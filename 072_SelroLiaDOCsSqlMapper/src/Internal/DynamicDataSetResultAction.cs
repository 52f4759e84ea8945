/*
 * Runs a query and returns its rows as a dynamic data set cast to T, in three modes. The first
 * builds the whole result, paged when pageSize is above zero. The second builds only the window
 * given by readOffset and readCount. The third streams parts to a callback. Each of the six
 * methods opens an executor session, creates a query log, executes the reader with the prepared
 * context and resolved timeout, and hands the reader to DynamicDataSetReader. A finally block then
 * disposes the reader and ends the session. The async variants pass the token to execution and,
 * when streaming, to the builder.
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
	///		Предоставляет коллекцию объектов <see cref="SelroLia.DOCs.Data.DynamicDataSet"/>.
	/// </summary>
	/// <typeparam name="T">Тип результата.</typeparam>
	internal sealed class DynamicDataSetResultAction<T> : ResultAction<T>
	{
		/// <inheritdoc/>
		public override sealed T Get(Database database, string sql, SqlContext context, int timeout, string description, int pageSize)
		{
			// A null context counts as MultipleResult false and gives SingleResult, so later
			// result sets are read only when the context asks for them.
			CommandBehavior behavior = (context?.MultipleResult ?? false) ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader dbReader = null;
			try
			{
				database.Executor.BeginSession();

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = database.Executor.ExecuteReader(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, behavior);
				// A pageSize above zero takes the paged overload; for example, 100 passes
				// pageSize: 100, while 0 or -1 takes the overload without it. The cast through
				// object compiles for any T, so a T that differs from the built set's type fails
				// only at run time with InvalidCastException.
				return (pageSize > 0)
					? (T)(object)DynamicDataSetReader.CreateDataSet(dbReader, database.Options, context, description, pageSize: pageSize)
					: (T)(object)DynamicDataSetReader.CreateDataSet(dbReader, database.Options, context, description);
			}
			finally
			{
				// The reader is disposed before the session ends; it stays null, and is skipped,
				// if the session start or execution threw.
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
				// The token is not given to the session start, only to execution.
				await database.Executor.BeginSessionAsync().ConfigureAwait(false);

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = await database.Executor.ExecuteReaderAsync(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, token, behavior).ConfigureAwait(false);
				// The set has to be fully built at this point, because the finally block disposes
				// the reader as soon as this returns.
				return (pageSize > 0)
					? (T)(object)DynamicDataSetReader.CreateDataSet(dbReader, database.Options, context, description, pageSize: pageSize)
					: (T)(object)DynamicDataSetReader.CreateDataSet(dbReader, database.Options, context, description);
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
			CommandBehavior behavior = (context?.MultipleResult ?? false) ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader dbReader = null;
			try
			{
				database.Executor.BeginSession();

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = database.Executor.ExecuteReader(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, behavior);
				// readOffset and readCount reach only the builder, as named arguments; the SQL
				// goes to the executor unchanged, so any skipping and limiting happens while the
				// builder reads.
				return (T)(object)DynamicDataSetReader.CreateDataSet(dbReader, database.Options, context, description, readOffset: readOffset, readCount: readCount);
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
				// Same window handling as the synchronous overload, after the execution has been
				// awaited.
				return (T)(object)DynamicDataSetReader.CreateDataSet(dbReader, database.Options, context, description, readOffset: readOffset, readCount: readCount);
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
			CommandBehavior behavior = (context?.MultipleResult ?? false) ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader dbReader = null;
			try
			{
				database.Executor.BeginSession();

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = database.Executor.ExecuteReader(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, behavior);
				// Each part the builder produces is cast to T and passed to onPartLoaded, and
				// packetSize goes to the builder unchanged. A pageSize above zero again picks the
				// paged overload.
				if (pageSize > 0)
				{
					DynamicDataSetReader.CreateDataSet(dbReader, database.Options, context, description, dataTable => onPartLoaded((T)(object)dataTable), packetSize, pageSize);
				}
				else
				{
					DynamicDataSetReader.CreateDataSet(dbReader, database.Options, context, description, dataTable => onPartLoaded((T)(object)dataTable), packetSize);
				}
			}
			finally
			{
				// The callback runs inside the try block, so if it throws, the reader is still
				// disposed and the session still ended.
				dbReader?.Dispose();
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
				if (pageSize > 0)
				{
					// The lambda returns the ValueTask from onPartLoaded, which lets the builder
					// await each callback before it continues; the token goes to the builder as
					// well.
					await DynamicDataSetReader.CreateDataSetAsync(dbReader, database.Options, context, description, dataTable => onPartLoaded((T)(object)dataTable), packetSize, pageSize, token).ConfigureAwait(false);
				}
				else
				{
					await DynamicDataSetReader.CreateDataSetAsync(dbReader, database.Options, context, description, dataTable => onPartLoaded((T)(object)dataTable), packetSize, token).ConfigureAwait(false);
				}
			}
			finally
			{
				dbReader?.Dispose();
				// Ending the session is a synchronous call even in this async path.
				database.Executor.EndSession();
			}
		}
	}
}
