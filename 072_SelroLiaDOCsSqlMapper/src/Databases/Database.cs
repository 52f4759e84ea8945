/*
 * Provides the provider-neutral entry point to one database: derived providers supply the schema,
 * executor, escaping, naming and query builders, and this class routes table names, timeouts, logs
 * and contexts through them. Query builder methods first resolve the table name through Naming and
 * then call the matching abstract `...Core` factory, so each provider decides the concrete query
 * class. Execution methods create a log and a prepared context through Options and hand the SQL to
 * the shared Executor. Reader-based reads bracket the work with Executor.BeginSession and
 * EndSession, and they dispose the reader before the session ends. Details are fetched lazily from
 * a cache shared by every instance with the same connection string and schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.ORM;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public abstract class Database : IDisposable
	{
		/// <summary>
		/// Holds the details once read, so each instance queries DatabaseCache at most once;
		/// clearing the cache later does not reset this field.
		/// </summary>
		private DatabaseDetails _details;

		public ConnectionParameters Parameters => Executor.Parameters;
		public DatabaseSchema Schema { get; }
		/// <summary>
		/// The cache key is the executor's connection string plus the schema name, so two instances
		/// pointing at the same database and schema receive the same details object.
		/// </summary>
		public DatabaseDetails Details => _details ?? (_details = DatabaseCache.GetDetails(Executor));
		public DatabaseOptions Options { get; }
		public ValueEscapeConverter Escaping { get; }

		public abstract DatabaseProviders Provider { get; }
		public abstract DatabaseFunctions Functions { get; }
		public abstract Naming Naming { get; }
		internal abstract ParameterNaming ParameterNaming { get; }
		internal abstract DataTypesConverter DataTypes { get; }
		/// <summary>
		/// This object is created once in the constructor and released by Dispose; every Run, Get,
		/// Append, Read and GetReader call goes through it.
		/// </summary>
		internal QueryExecutor Executor { get; }

		public static Database CreateGateway(string connectionString) => DatabaseFactory.CreateGateway(connectionString);
		public static Database CreateGateway(ConnectionParameters parameters) => DatabaseFactory.CreateGateway(parameters);

		internal abstract QueryExecutor CreateExecutor(ConnectionParameters parameters);
		protected abstract DatabaseSchema CreateSchema();
		protected abstract ValueEscapeConverter CreateEscaping();

		protected abstract SelectQuery<TResult> SelectQueryCore<TResult>(string tableName, string alias);
		protected abstract ConstSelectQuery ConstSelectQueryCore(string tableName);
		protected abstract InsertQuery<TResult> InsertQueryCore<TResult>(string tableName);
		protected abstract MultiInsertQuery<TResult> MultiInsertQueryCore<TResult>(string tableName);
		protected abstract BulkInsertQuery BulkInsertQueryCore(string tableName);
		protected abstract UpdateQuery UpdateQueryCore(string tableName);
		protected abstract MultiUpdateQuery MultiUpdateQueryCore(string tableName);
		protected abstract DeleteQuery DeleteQueryCore(string tableName);
		protected abstract MultiDeleteQuery MultiDeleteQueryCore(string tableName);

		internal abstract ExplainQuery CreateExplainQuery(Query owner);
		internal abstract Join CreateJoin(Query owner, string tableName, string alias);

		/// <summary>
		/// Calls the abstract factories from the base constructor, so derived overrides run before
		/// the derived constructor body and cannot rely on fields it sets. Options is built last
		/// because it receives this fully wired instance.
		/// </summary>
		protected Database(ConnectionParameters parameters)
		{
			Schema = CreateSchema();
			Executor = CreateExecutor(parameters);
			Escaping = CreateEscaping();
			Options = new DatabaseOptions(this);
		}

		#region Queries

		/// <summary>
		/// A null alias stays null rather than being passed through Naming.GetName, so the builder
		/// can tell that no alias was given; the table name always gains schema qualification.
		/// </summary>
		public SelectQuery SelectQuery(string tableName, string alias = null) => SelectQueryCore<RawResult>(Naming.GetNameWithSchema(tableName), alias == null ? null : Naming.GetName(alias));
		public SelectQuery SelectQuery<TEnum>(TEnum tableName, string alias = null) where TEnum : Enum => SelectQueryCore<RawResult>(Naming.GetNameWithSchema(tableName), alias == null ? null : Naming.GetName(alias));
		public SelectQuery<TResult> SelectQuery<TResult>(string tableName, string alias = null) => SelectQueryCore<TResult>(Naming.GetNameWithSchema(tableName), alias == null ? null : Naming.GetName(alias));
		public SelectQuery<TResult> SelectQuery<TResult, TEnum>(TEnum tableName, string alias = null) where TEnum : Enum => SelectQueryCore<TResult>(Naming.GetNameWithSchema(tableName), alias == null ? null : Naming.GetName(alias));

		/// <summary>
		/// Wraps an existing select as a subquery. fromQuery.TableName is reused as is, because it
		/// already went through Naming when the inner query was built, and FromSelect is set after
		/// construction so the provider builder sees the inner query.
		/// </summary>
		public SelectQuery SelectQuery(SelectQuery fromQuery, string alias = null)
		{
			if (fromQuery == null) throw new ArgumentNullException(nameof(fromQuery));
			var query = SelectQueryCore<RawResult>(fromQuery.TableName, alias == null ? null : Naming.GetName(alias));
			query.FromSelect = fromQuery;
			return query;
		}

		public SelectQuery<TResult> SelectQuery<TResult>(SelectQuery fromQuery, string alias = null)
		{
			if (fromQuery == null) throw new ArgumentNullException(nameof(fromQuery));
			var query = SelectQueryCore<TResult>(fromQuery.TableName, alias == null ? null : Naming.GetName(alias));
			query.FromSelect = fromQuery;
			return query;
		}

		/// <summary>
		/// Constant selects resolve the table name with Naming.GetName only, without the schema
		/// qualification that the other builders apply.
		/// </summary>
		public ConstSelectQuery ConstSelectQuery(string tableName) => ConstSelectQueryCore(Naming.GetName(tableName));
		public ConstSelectQuery ConstSelectQuery<TEnum>(TEnum tableName) where TEnum : Enum => ConstSelectQueryCore(Naming.GetName(tableName));

		/// <summary>
		/// Adds one field per data table column, passing the row count so that each field knows how
		/// many rows it holds. With columnNames null every column is added; otherwise only the
		/// listed names are added, and they are matched exactly through Contains.
		/// </summary>
		public ConstSelectQuery ConstSelectQuery(string tableName, DynamicDataTable dataTable, IEnumerable<string> columnNames = null)
		{
			if (dataTable == null) throw new ArgumentNullException(nameof(dataTable));
			var query = ConstSelectQuery(tableName);
			foreach (DynamicDataColumn column in dataTable.Columns)
			{
				if (columnNames == null || columnNames.Contains(column.Name))
					query.AddField(column, dataTable.RowCount);
			}
			return query;
		}

		public ConstSelectQuery ConstSelectQuery<TEnum>(TEnum tableName, DynamicDataTable dataTable, IEnumerable<string> columnNames = null) where TEnum : Enum
		{
			if (dataTable == null) throw new ArgumentNullException(nameof(dataTable));
			var query = ConstSelectQuery(tableName);
			foreach (DynamicDataColumn column in dataTable.Columns)
			{
				if (columnNames == null || columnNames.Contains(column.Name))
					query.AddField(column, dataTable.RowCount);
			}
			return query;
		}

		public InsertQuery InsertQuery(string tableName) => InsertQueryCore<RawResult>(Naming.GetNameWithSchema(tableName));
		public InsertQuery InsertQuery<TEnum>(TEnum tableName) where TEnum : Enum => InsertQueryCore<RawResult>(Naming.GetNameWithSchema(tableName));
		public InsertQuery<TResult> InsertQuery<TResult>(string tableName) => InsertQueryCore<TResult>(Naming.GetNameWithSchema(tableName));
		public InsertQuery<TResult> InsertQuery<TResult, TEnum>(TEnum tableName) where TEnum : Enum => InsertQueryCore<TResult>(Naming.GetNameWithSchema(tableName));

		public MultiInsertQuery MultiInsertQuery(string tableName) => MultiInsertQueryCore<RawResult>(Naming.GetNameWithSchema(tableName));
		public MultiInsertQuery MultiInsertQuery<TEnum>(TEnum tableName) where TEnum : Enum => MultiInsertQueryCore<RawResult>(Naming.GetNameWithSchema(tableName));
		public MultiInsertQuery<TResult> MultiInsertQuery<TResult>(string tableName) => MultiInsertQueryCore<TResult>(Naming.GetNameWithSchema(tableName));
		public MultiInsertQuery<TResult> MultiInsertQuery<TResult, TEnum>(TEnum tableName) where TEnum : Enum => MultiInsertQueryCore<TResult>(Naming.GetNameWithSchema(tableName));

		public BulkInsertQuery BulkInsertQuery(string tableName) => BulkInsertQueryCore(Naming.GetNameWithSchema(tableName));
		public BulkInsertQuery BulkInsertQuery<TEnum>(TEnum tableName) where TEnum : Enum => BulkInsertQueryCore(Naming.GetNameWithSchema(tableName));

		/// <summary>
		/// dataTable.Name takes priority over the tableName argument. For example, a table named
		/// "Orders" with tableName "Archive" targets "Orders"; the argument is used only when the
		/// data table has no name. The values come from the row at rowIndex.
		/// </summary>
		public InsertQuery InsertQuery(DynamicDataTable dataTable, int rowIndex, string tableName = null)
		{
			if (dataTable == null) throw new ArgumentNullException(nameof(dataTable));
			var query = InsertQueryCore<RawResult>(Naming.GetNameWithSchema(dataTable.Name ?? tableName));
			query.AddFields(dataTable, rowIndex);
			return query;
		}

		/// <summary>
		/// Passes the TableInfo to AddFields as well, so column handling can use the table
		/// description; the name falls back to table.Name only when dataTable.Name is null.
		/// </summary>
		public InsertQuery InsertQuery(DynamicDataTable dataTable, int rowIndex, TableInfo table)
		{
			if (dataTable == null) throw new ArgumentNullException(nameof(dataTable));
			var query = InsertQueryCore<RawResult>(Naming.GetNameWithSchema(dataTable.Name ?? table?.Name));
			query.AddFields(dataTable, rowIndex, table);
			return query;
		}

		/// <summary>
		/// Same naming rule as the single-row insert: dataTable.Name first, then tableName. All
		/// rows of the data table are added rather than one row index.
		/// </summary>
		public MultiInsertQuery MultiInsertQuery(DynamicDataTable dataTable, string tableName = null)
		{
			var query = MultiInsertQueryCore<RawResult>(Naming.GetNameWithSchema(dataTable.Name ?? tableName));
			query.AddFields(dataTable);
			return query;
		}

		public MultiInsertQuery MultiInsertQuery(DynamicDataTable dataTable, TableInfo table)
		{
			var query = MultiInsertQueryCore<RawResult>(Naming.GetNameWithSchema(dataTable.Name ?? table?.Name));
			query.AddFields(dataTable, table);
			return query;
		}

		public BulkInsertQuery BulkInsertQuery(DynamicDataTable dataTable, string tableName = null)
		{
			var query = BulkInsertQueryCore(Naming.GetNameWithSchema(dataTable.Name ?? tableName));
			query.AddFields(dataTable);
			return query;
		}

		public BulkInsertQuery BulkInsertQuery(DynamicDataTable dataTable, TableInfo table)
		{
			var query = BulkInsertQueryCore(Naming.GetNameWithSchema(dataTable.Name ?? table?.Name));
			query.AddFields(dataTable, table);
			return query;
		}

		public UpdateQuery UpdateQuery(string tableName) => UpdateQueryCore(Naming.GetNameWithSchema(tableName));
		public UpdateQuery UpdateQuery<TEnum>(TEnum tableName) where TEnum : Enum => UpdateQueryCore(Naming.GetNameWithSchema(tableName));

		public MultiUpdateQuery MultiUpdateQuery(string tableName) => MultiUpdateQueryCore(Naming.GetNameWithSchema(tableName));
		public MultiUpdateQuery MultiUpdateQuery<TEnum>(TEnum tableName) where TEnum : Enum => MultiUpdateQueryCore(Naming.GetNameWithSchema(tableName));

		public DeleteQuery DeleteQuery(string tableName) => DeleteQueryCore(Naming.GetNameWithSchema(tableName));
		public DeleteQuery DeleteQuery<TEnum>(TEnum tableName) where TEnum : Enum => DeleteQueryCore(Naming.GetNameWithSchema(tableName));

		public MultiDeleteQuery MultiDeleteQuery(string tableName) => MultiDeleteQueryCore(Naming.GetNameWithSchema(tableName));
		public MultiDeleteQuery MultiDeleteQuery<TEnum>(TEnum tableName) where TEnum : Enum => MultiDeleteQueryCore(Naming.GetNameWithSchema(tableName));

		#endregion

		/// <summary>
		/// Raw and batch queries bind to this instance directly and skip Naming, so the SQL text is
		/// used exactly as given.
		/// </summary>
		public RawQuery CreateRaw(string sql, SqlContext context = null) => new RawQuery(this, sql, context);
		public BatchQuery CreateBatch() => new BatchQuery(this);

		/// <summary>
		/// The base class supports no special queries and throws with the enum value's text; a
		/// provider overrides this for the kinds it implements.
		/// </summary>
		public virtual RawQuery CreateSpecial(SpecialQuery specialQuery) => throw new NotSupportedException(specialQuery.EnumToString());

		/// <summary>
		/// Virtual so that a provider can return its own transaction type; the name is forwarded
		/// unchanged.
		/// </summary>
		internal virtual DatabaseTransaction CreateTransaction(string transactionName) => new DatabaseTransaction(this, transactionName);

		#region Execution

		/// <summary>
		/// The timeout argument is not passed to the executor directly: Options.GetQueryTimeout
		/// picks the effective value, and PrepareContext adjusts the context before the command
		/// runs. The return value is whatever count ExecuteNonQuery reports.
		/// </summary>
		public int Run(string sql, SqlContext context = null, int timeout = 0, string description = null)
		{
			var log = Options.CreateLog(description);
			return Executor.ExecuteNonQuery(sql, Options.PrepareContext(context), Options.GetQueryTimeout(timeout), log);
		}

		public Task<int> RunAsync(string sql, SqlContext context = null, int timeout = 0, string description = null, CancellationToken token = default)
		{
			var log = Options.CreateLog(description);
			return Executor.ExecuteNonQueryAsync(sql, Options.PrepareContext(context), Options.GetQueryTimeout(timeout), log, token);
		}

		/// <summary>
		/// Runs caller-supplied work instead of SQL text. The executor hands the resolved timeout
		/// to the action as its int argument and returns the action's result.
		/// </summary>
		internal int Run(Func<int, int> action, int timeout = 0, string description = null)
		{
			var log = Options.CreateLog(description);
			return Executor.Execute(action, Options.GetQueryTimeout(timeout), log);
		}

		internal Task<int> RunAsync(Func<int, CancellationToken, Task<int>> action, int timeout = 0, string description = null, CancellationToken token = default)
		{
			var log = Options.CreateLog(description);
			return Executor.ExecuteAsync(action, Options.GetQueryTimeout(timeout), log, token);
		}

		#endregion

		#region Get

		/// <summary>
		/// Result shaping depends on T and is delegated to the cached ResultAction&lt;T&gt;
		/// instance; pageSize is passed through to it.
		/// </summary>
		public T Get<T>(string sql, SqlContext context = null, int timeout = 0, string description = null, int pageSize = 0) => ResultAction<T>.Instance.Get(this, sql, context, timeout, description, pageSize);
		public Task<T> GetAsync<T>(string sql, SqlContext context = null, int timeout = 0, string description = null, int pageSize = 0, CancellationToken token = default) => ResultAction<T>.Instance.GetAsync(this, sql, context, timeout, description, pageSize, token);

		/// <summary>
		/// Passes readOffset and readCount to ResultAction&lt;T&gt;, which uses them to read a
		/// window of the result rows.
		/// </summary>
		public T Get<T>(string sql, int readOffset, int readCount, SqlContext context = null, int timeout = 0, string description = null) => ResultAction<T>.Instance.Get(this, sql, readOffset, readCount, context, timeout, description);
		public Task<T> GetAsync<T>(string sql, int readOffset, int readCount, SqlContext context = null, int timeout = 0, string description = null, CancellationToken token = default) => ResultAction<T>.Instance.GetAsync(this, sql, readOffset, readCount, context, timeout, description, token);

		/// <summary>
		/// Requests SingleResult unless the context asks for multiple results, so the provider may
		/// skip later result sets. readAction must finish with the reader before it returns,
		/// because the finally block disposes the reader and then ends the session.
		/// </summary>
		public T Get<T>(string sql, Func<DbDataReader, T> readAction, SqlContext context = null, int timeout = 0, string description = null)
		{
			if (readAction == null) throw new ArgumentNullException(nameof(readAction));
			var behavior = context?.MultipleResult == true ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader reader = null;
			try
			{
				Executor.BeginSession();
				var log = Options.CreateLog(description);
				// If ExecuteReader throws, reader stays null; the finally block still ends the
				// session that was begun just above.
				reader = Executor.ExecuteReader(sql, Options.PrepareContext(context), Options.GetQueryTimeout(timeout), log, behavior);
				return readAction(reader);
			}
			finally
			{
				reader?.Dispose();
				Executor.EndSession();
			}
		}

		/// <summary>
		/// Follows the same order as the synchronous version, with the session begun and the reader
		/// obtained asynchronously. readAction itself runs synchronously on the open reader.
		/// </summary>
		public async Task<T> GetAsync<T>(string sql, Func<DbDataReader, T> readAction, SqlContext context = null, int timeout = 0, string description = null, CancellationToken token = default)
		{
			if (readAction == null) throw new ArgumentNullException(nameof(readAction));
			var behavior = context?.MultipleResult == true ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader reader = null;
			try
			{
				await Executor.BeginSessionAsync().ConfigureAwait(false);
				var log = Options.CreateLog(description);
				reader = await Executor.ExecuteReaderAsync(sql, Options.PrepareContext(context), Options.GetQueryTimeout(timeout), log, token, behavior).ConfigureAwait(false);
				return readAction(reader);
			}
			finally
			{
				reader?.Dispose();
				Executor.EndSession();
			}
		}

		#endregion

		#region Append

		/// <summary>
		/// Reads the query result into the caller's collection through ListDataReader.Append
		/// instead of returning a new one, so rows are added to whatever the collection already
		/// holds. The context is passed on so that mapping can use it.
		/// </summary>
		public void Append<T>(
			ICollection<T> source,
			string sql,
			SqlContext context = null,
			int timeout = 0,
			string description = null)
		{
			var behavior = context?.MultipleResult == true ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader reader = null;
			try
			{
				Executor.BeginSession();
				var log = Options.CreateLog(description);
				reader = Executor.ExecuteReader(sql, Options.PrepareContext(context), Options.GetQueryTimeout(timeout), log, behavior);
				ListDataReader.Append(source, reader, context);
			}
			finally
			{
				reader?.Dispose();
				Executor.EndSession();
			}
		}

		/// <summary>
		/// Same flow as Append, awaiting session start and reader creation. The appending itself
		/// runs synchronously once the reader is open.
		/// </summary>
		public async Task AppendAsync<T>(
			ICollection<T> source,
			string sql,
			SqlContext context = null,
			int timeout = 0,
			string description = null,
			CancellationToken token = default)
		{
			var behavior = context?.MultipleResult == true ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader reader = null;
			try
			{
				await Executor.BeginSessionAsync().ConfigureAwait(false);
				var log = Options.CreateLog(description);
				reader = await Executor.ExecuteReaderAsync(sql, Options.PrepareContext(context), Options.GetQueryTimeout(timeout), log, token, behavior).ConfigureAwait(false);
				ListDataReader.Append(source, reader, context);
			}
			finally
			{
				reader?.Dispose();
				Executor.EndSession();
			}
		}

		/// <summary>
		/// Non-generic variant for sources known only as IEnumerable; the rows are written through
		/// ListDataReader.AppendNonGeneric.
		/// </summary>
		public void Append(
			System.Collections.IEnumerable source,
			string sql,
			SqlContext context = null,
			int timeout = 0,
			string description = null)
		{
			var behavior = context?.MultipleResult == true ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader reader = null;
			try
			{
				Executor.BeginSession();
				var log = Options.CreateLog(description);
				reader = Executor.ExecuteReader(sql, Options.PrepareContext(context), Options.GetQueryTimeout(timeout), log, behavior);
				ListDataReader.AppendNonGeneric(source, reader, context);
			}
			finally
			{
				reader?.Dispose();
				Executor.EndSession();
			}
		}

		/// <summary>
		/// Asynchronous counterpart of the non-generic Append, with the same session and disposal
		/// order.
		/// </summary>
		public async Task AppendAsync(
			System.Collections.IEnumerable source,
			string sql,
			SqlContext context = null,
			int timeout = 0,
			string description = null,
			CancellationToken token = default)
		{
			var behavior = context?.MultipleResult == true ? CommandBehavior.Default : CommandBehavior.SingleResult;
			DbDataReader reader = null;
			try
			{
				await Executor.BeginSessionAsync().ConfigureAwait(false);
				var log = Options.CreateLog(description);
				reader = await Executor.ExecuteReaderAsync(sql, Options.PrepareContext(context), Options.GetQueryTimeout(timeout), log, token, behavior).ConfigureAwait(false);
				ListDataReader.AppendNonGeneric(source, reader, context);
			}
			finally
			{
				reader?.Dispose();
				Executor.EndSession();
			}
		}

		#endregion

		#region Get by parts

		/// <summary>
		/// Streams the result in parts: ResultAction&lt;T&gt; calls onPartLoaded once for each
		/// packet of up to packetSize rows.
		/// </summary>
		public void Read<T>(Action<T> onPartLoaded, int packetSize, string sql, SqlContext context = null, int timeout = 0, string description = null, int pageSize = 0) => ResultAction<T>.Instance.Read(this, onPartLoaded, packetSize, sql, context, timeout, description, pageSize);
		/// <summary>
		/// The async callback returns a ValueTask, which lets each part be handled asynchronously
		/// before reading continues.
		/// </summary>
		public Task ReadAsync<T>(Func<T, ValueTask> onPartLoaded, int packetSize, string sql, SqlContext context = null, int timeout = 0, string description = null, int pageSize = 0, CancellationToken token = default) => ResultAction<T>.Instance.ReadAsync(this, onPartLoaded, packetSize, sql, context, timeout, description, pageSize, token);

		#endregion

		#region Reader

		/// <summary>
		/// Unlike Get and Append, no session is begun or ended here and the reader is returned
		/// open, so the caller owns it and must dispose it. The default behavior allows multiple
		/// result sets.
		/// </summary>
		public DbDataReader GetReader(
			string sql,
			SqlContext context = null,
			int timeout = 0,
			string description = null,
			CommandBehavior behavior = CommandBehavior.Default)
		{
			var log = Options.CreateLog(description);
			// The context is prepared and the timeout chosen by Options before reaching the executor.
			return Executor.ExecuteReader(sql, Options.PrepareContext(context), Options.GetQueryTimeout(timeout), log, behavior);
		}

		/// <summary>
		/// The caller owns the returned reader, as in GetReader; no session bracketing is applied.
		/// </summary>
		public Task<DbDataReader> GetReaderAsync(
			string sql,
			SqlContext context = null,
			int timeout = 0,
			string description = null,
			CommandBehavior behavior = CommandBehavior.Default,
			CancellationToken token = default)
		{
			var log = Options.CreateLog(description);
			return Executor.ExecuteReaderAsync(sql, Options.PrepareContext(context), Options.GetQueryTimeout(timeout), log, token, behavior);
		}

		#endregion

		#region ClearAllPools

		/// <summary>
		/// Despite the name, this clears only the shared DatabaseCache of details; instances that
		/// already loaded details keep them in their own field.
		/// </summary>
		public virtual void ClearAllPools() => DatabaseCache.Clear();

		#endregion

		public override string ToString() => Parameters.ToString();

		/// <summary>
		/// Disposes only the executor; Schema, Options and Escaping are not disposed here.
		/// </summary>
		public void Dispose()
		{
			Executor.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
