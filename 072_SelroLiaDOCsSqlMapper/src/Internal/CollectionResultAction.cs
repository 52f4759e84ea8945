/*
 * Runs a query and lets a derived class turn the whole reader into one result of type T. Get and
 * GetAsync both follow the same steps: open an executor session, create a query log from the
 * description, execute the reader with the prepared context and resolved timeout, and pass the
 * reader to Fill. A finally block then disposes the reader and ends the session. Both methods are
 * sealed, so derived classes supply only Fill and cannot change this order.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Internal
{
	/// <summary>
	///     Базовый класс для объектов <see cref="ResultAction{T}"/>, предоставляющих коллекцию объектов.
	/// </summary>
	/// <typeparam name="T">Тип загружаемых экземпляров.</typeparam>
	internal abstract partial class CollectionResultAction<T> : ResultAction<T>
	{
		/// <summary>
		///     Создает коллекцию объектов по считанным данным.
		/// </summary>
		/// <param name="reader">Источник данных.</param>
		/// <param name="context">Параметры выполнения запроса.</param>
		/// <returns>Сформированная коллекция.</returns>
		public abstract T Fill(DbDataReader reader, SqlContext context);

		/// <inheritdoc/>
		public sealed override T Get(Database database, string sql, SqlContext context, int timeout, string description, int pageSize)
		{
			// A null context or MultipleResult false gives SingleResult; only an explicit true
			// lets the reader move on to further result sets.
			CommandBehavior behavior = context?.MultipleResult == true ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader dbReader = null;
			try
			{
				database.Executor.BeginSession();

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = database.Executor.ExecuteReader(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, behavior);
				// Fill runs before the finally block disposes the reader, so it has to read every
				// row it needs here; a result that still reads from the reader later would find it
				// disposed.
				return Fill(dbReader, context);
			}
			finally
			{
				// dbReader stays null if execution throws, so only an opened reader is disposed,
				// and always before the session ends.
				dbReader?.Dispose();
				database.Executor.EndSession();
			}
		}

		/// <inheritdoc/>
		public sealed override async Task<T> GetAsync(Database database, string sql, SqlContext context, int timeout, string description, int pageSize, CancellationToken token)
		{
			CommandBehavior behavior = (context?.MultipleResult ?? false) ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader dbReader = null;
			try
			{
				await database.Executor.BeginSessionAsync().ConfigureAwait(false);

				QueryLog queryLog = database.Options.CreateLog(description);
				dbReader = await database.Executor.ExecuteReaderAsync(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), queryLog, token, behavior).ConfigureAwait(false);
				// Fill is synchronous even here, so rows are read with blocking reader calls after
				// the asynchronous execute returns.
				return Fill(dbReader, context);
			}
			finally
			{
				dbReader?.Dispose();
				database.Executor.EndSession();
			}
		}
	}
}
