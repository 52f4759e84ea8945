/*
 * Manages one lazily created database connection: the first BeginSession creates and opens it,
 * nested sessions only raise a counter, and the EndSession that brings the counter back to zero
 * closes it. Alongside it keeps a stack of DatabaseTransaction objects whose top is the current
 * transaction. CreateCommand builds each command, attaches converted parameters, enlists it in
 * that transaction and starts the query log. The Execute methods wrap this in
 * BeginSession/EndSession, finish the log with success or the exception, and dispose the command.
 * Subclasses supply the connection string, the connection, parameter conversion and database
 * details.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Internal
{
	using System.Data;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.SqlMapper.Databases;
	using SelroLia.DOCs.SqlMapper.Exceptions;

	internal abstract class QueryExecutor : IDisposable
	{
		#region Fields

		/// <summary>
		/// The top is the current transaction; OnTransactionStarted pushes and OnTransactionEnded
		/// pops only when the given transaction is on top, so transactions must end in reverse
		/// order of starting.
		/// </summary>
		private readonly Stack<DatabaseTransaction> _transactions = new Stack<DatabaseTransaction>();
		private string _connectionString;
		private DbConnection _connection;
		/// <summary>
		/// Number of BeginSession calls not yet matched by EndSession, plus one for each prepared
		/// session; the connection opens when this leaves zero and closes when it returns to zero.
		/// </summary>
		private volatile int _sessionCount;
		/// <summary>
		/// Sessions queued by PrepareBeginSession and consumed by the next BeginSession; null when
		/// nothing is queued.
		/// </summary>
		private List<ConnectionSession> _prepareSessions;

		#endregion

		#region Properties

		public ConnectionParameters Parameters { get; }
		
		public string ConnectionString
		{
			get
			{
				// Built once and cached; a null result from BuildConnectionString would be rebuilt
				// on every read.
				if (_connectionString == null)
					_connectionString = BuildConnectionString();

				return _connectionString;
			}
		}

		public DbConnection Connection
		{
			// Throws both before the first session has created a connection and after Clear has
			// dropped it.
			get { return _connection ?? throw new ObjectDisposedException(GetType().Name); }
		}

		#endregion

		#region Constructors

		public QueryExecutor(ConnectionParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			Parameters = parameters;
		}
		
		#endregion
		
		#region Methods

		#region Abstract Methods

		protected abstract string BuildConnectionString();

		protected abstract DbConnection CreateConnection();

		protected abstract DbParameter CreateParameter(SqlParameter parameter);
		public abstract DatabaseDetails GetDetails();

		#endregion

		#region Transactions

		/// <summary>
		/// Nothing is opened here; the queued session takes effect only at the next BeginSession or
		/// BeginSessionAsync.
		/// </summary>
		public void PrepareBeginSession(ConnectionSession transactionSession)
		{
			(_prepareSessions ?? (_prepareSessions = new List<ConnectionSession>())).Add(transactionSession);
		}

		#endregion

		public void BeginSession()
		{
			// Only the outermost session creates (once) and opens the connection; nested sessions
			// just count.
			if (_sessionCount == 0)
			{
				var connection = _connection ?? (_connection = CreateConnection());
				try
				{
					connection.Open();
				}
				catch (Exception e)
				{
					// Open failures are wrapped in one exception type, and the counter is not
					// incremented, so the session is not counted.
					throw new OpenDatabaseConnectionException(e);
				}
			}

			_sessionCount++;
			// Prepared sessions are handled only after the connection is open, because opening
			// their transactions needs a live connection.
			if (_prepareSessions != null)
				OpenTransactions();
		}

		public async Task BeginSessionAsync()
		{
			if (_sessionCount == 0)
			{
				var connection = _connection ?? (_connection = CreateConnection());
				try
				{
					await connection.OpenAsync().ConfigureAwait(false);
				}
				catch (Exception e)
				{
					throw new OpenDatabaseConnectionException(e);
				}
			}

			_sessionCount++;
			if (_prepareSessions != null)
				OpenTransactions();
		}

		public void EndSession()
		{
			// The guard stops the counter going negative; a call at zero still closes the
			// connection.
			if (_sessionCount > 0)
				_sessionCount--;

			if (_sessionCount == 0)
				Connection.Close();
		}

		private void OpenTransactions()
		{
			// Each prepared session holds one session count, e.g. one BeginSession with two
			// prepared sessions leaves the count at 3, so the connection stays open until three
			// EndSession calls; sessions without a TransactionName still count but open no
			// transaction.
			_sessionCount += _prepareSessions.Count;
			foreach (var session in _prepareSessions)
			{
				if (session.TransactionName == null)
					continue;

				session.GetTransaction().Open();
			}

			// Cleared so a later BeginSession does not reopen the same transactions.
			_prepareSessions = null;
		}

		public DbTransaction BeginTransaction()
		{
			// Only one transaction at a time is allowed per connection; the returned DbTransaction
			// is not pushed here, the caller reports it through OnTransactionStarted.
			if (GetCurrentTransaction() != null)
				throw new InvalidOperationException("There's already an open transaction");

			return Connection.BeginTransaction();
		}

		public void OnTransactionStarted(DatabaseTransaction transaction)
		{
			_transactions.Push(transaction);
		}

		public void OnTransactionEnded(DatabaseTransaction transaction)
		{
			// Stack.Peek throws InvalidOperationException on an empty stack, so ending a
			// transaction when none is tracked also fails.
			if (!ReferenceEquals(_transactions.Peek(), transaction))
				throw new InvalidOperationException();

			_transactions.Pop();
		}

		public bool HasTransactions()
		{
			return _transactions.Count > 0;
		}

		public int GetTransactionCount()
		{
			return _transactions.Count;
		}

		public DatabaseTransaction GetCurrentTransaction()
		{
			return _transactions.Count != 0 ? _transactions.Peek() : null;
		}

		public bool ContainsTransaction(string name)
		{
			// Searches the whole stack, not just the current transaction, comparing names without
			// regard to case.
			return _transactions.Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		#region Commands

		public DbCommand CreateCommand(string sql, ref SqlContext context, int timeout, QueryLog log)
		{
			// 268435456 is 2^28 characters; longer text is rejected before any command is created.
			if (sql.Length > 268435456)
				throw new ArgumentException("Query length is greater than limit", "sql");

			// Because context is passed by ref, the caller receives this default context too.
			if (context == null)
			{
				context = new SqlContext(false);
			}

			var command = CreateCommandCore();
			command.CommandText = sql;
			if (timeout > 0)
				command.CommandTimeout = timeout;

			if (!context.Parameters.IsNullOrEmpty())
			{
				// More than 2090 parameters are rejected before any is added to the command.
				if (context.Parameters.Count > 2090)
					throw new ArgumentException("Query parameter count is greater than limit", "Parameters");

				foreach (var parameter in context.Parameters)
					command.Parameters.Add(CreateParameter(parameter));
			}
			// The command joins the current transaction so it runs inside it rather than on the
			// bare connection.
			GetCurrentTransaction()?.OnCreateCommand(command);
			log?.Start(sql, context, timeout);
			return command;
		}

		/// <summary>
		/// Creates a command with no text, parameters or logging; the caller fills it in.
		/// </summary>
		public DbCommand CreateCommand(int timeout)
		{
			var command = CreateCommandCore();
			if (timeout > 0)
				command.CommandTimeout = timeout;

			GetCurrentTransaction()?.OnCreateCommand(command);
			return command;
		}

		protected virtual DbCommand CreateCommandCore()
		{
			return Connection.CreateCommand();
		}

		/// <summary>
		/// Dispatches on mode; in Reader mode the returned object is an open DbDataReader the
		/// caller must dispose.
		/// </summary>
		public object Execute(string sql, SqlContext context, int timeout, QueryLog log, CommandExecuteMode mode, CommandBehavior behavior = CommandBehavior.Default)
		{
			switch (mode)
			{
				case CommandExecuteMode.NonQuery:
					return ExecuteNonQuery(sql, context, timeout, log);

				case CommandExecuteMode.Reader:
					return ExecuteReader(sql, context, timeout, log, behavior);

				case CommandExecuteMode.Scalar:
					return ExecuteScalar(sql, context, timeout, log);

				default:
					throw new NotSupportedException(mode.EnumToString());
			}
		}

		public async Task<object> ExecuteAsync(string sql, SqlContext context, int timeout, QueryLog log, CommandExecuteMode mode, CancellationToken token, CommandBehavior behavior = CommandBehavior.Default)
		{
			switch (mode)
			{
				case CommandExecuteMode.NonQuery:
					return await ExecuteNonQueryAsync(sql, context, timeout, log, token).ConfigureAwait(false);

				case CommandExecuteMode.Reader:
					return await ExecuteReaderAsync(sql, context, timeout, log, token, behavior).ConfigureAwait(false);

				case CommandExecuteMode.Scalar:
					return await ExecuteScalarAsync(sql, context, timeout, log, token).ConfigureAwait(false);

				default:
					throw new NotSupportedException(mode.EnumToString());
			}
		}

		public int ExecuteNonQuery(string sql, SqlContext context, int timeout, QueryLog log)
		{
			// Empty text returns 0 without opening a session.
			if (string.IsNullOrEmpty(sql))
				return 0;

			DbCommand command = null;
			try
			{
				BeginSession();

				command = CreateCommand(sql, ref context, timeout, log);

				var recordCount = command.ExecuteNonQuery();

				log?.Finish(null);

				return recordCount;
			}
			catch (Exception e)
			{
				log?.Finish(e);
				throw;
			}
			finally
			{
				// Runs on success and failure alike, so the session opened above is always
				// released.
				EndSession();

				command?.Dispose();
			}
		}

		public async Task<int> ExecuteNonQueryAsync(string sql, SqlContext context, int timeout, QueryLog log, CancellationToken token)
		{
			if (string.IsNullOrEmpty(sql))
				return 0;

			DbCommand command = null;
			try
			{
				await BeginSessionAsync().ConfigureAwait(false);

				command = CreateCommand(sql, ref context, timeout, log);

				var recordCount = await command.ExecuteNonQueryAsync(token).ConfigureAwait(false);

				log?.Finish(null);

				return recordCount;
			}
			catch (Exception e)
			{
				log?.Finish(e);
				throw;
			}
			finally
			{
				EndSession();

				command?.Dispose();
			}
		}

		public DbDataReader ExecuteReader(string sql, SqlContext context, int timeout, QueryLog log, CommandBehavior behavior = CommandBehavior.Default)
		{
			// Empty text returns the shared empty reader without touching the connection.
			if (string.IsNullOrEmpty(sql))
				return EmptyDataReader.Instance;

			try
			{
				// Unlike the other execute methods this one does not call BeginSession, so the
				// connection must already be open through a session the caller holds.
				using (var command = CreateCommand(sql, ref context, timeout, log))
				{
					var reader = ExecuteReader(context, command, behavior);

					log?.Finish(null);

					return reader;
				}
			}
			catch (Exception e)
			{
				log?.Finish(e);
				throw;
			}
		}

		public async Task<DbDataReader> ExecuteReaderAsync(string sql, SqlContext context, int timeout, QueryLog log, CancellationToken token, CommandBehavior behavior = CommandBehavior.Default)
		{
			if (string.IsNullOrEmpty(sql))
				return EmptyDataReader.Instance;

			try
			{
				using (var command = CreateCommand(sql, ref context, timeout, log))
				{
					var reader = await ExecuteReaderAsync(context, command, behavior, token).ConfigureAwait(false);

					log?.Finish(null);

					return reader;
				}
			}
			catch (Exception e)
			{
				log?.Finish(e);
				throw;
			}
		}

		protected virtual DbDataReader ExecuteReader(SqlContext context, DbCommand command, CommandBehavior behavior)
		{
			var reader = command.ExecuteReader(behavior);
			// When the context asks for row errors, the provider reader is wrapped in
			// ErrorDataReader.
			if (context.ReadRowErrors)
				reader = new ErrorDataReader(reader);

			return reader;
		}

		protected virtual async Task<DbDataReader> ExecuteReaderAsync(SqlContext context, DbCommand command, CommandBehavior behavior, CancellationToken token)
		{
			var reader = await command.ExecuteReaderAsync(behavior, token).ConfigureAwait(false);
			if (context.ReadRowErrors)
				reader = new ErrorDataReader(reader);

			return reader;
		}

		public object ExecuteScalar(string sql, SqlContext context, int timeout, QueryLog log)
		{
			if (string.IsNullOrEmpty(sql))
				return null;

			DbCommand command = null;
			try
			{
				BeginSession();

				command = CreateCommand(sql, ref context, timeout, log);

				var result = command.ExecuteScalar();

				log?.Finish(null);

				// The log is finished with the raw value; only the returned value passes through
				// PrepareScalarResult.
				return PrepareScalarResult(result);
			}
			catch (Exception e)
			{
				log?.Finish(e);
				throw;
			}
			finally
			{
				EndSession();

				command?.Dispose();
			}
		}

		public async Task<object> ExecuteScalarAsync(string sql, SqlContext context, int timeout, QueryLog log, CancellationToken token)
		{
			if (string.IsNullOrEmpty(sql))
				return null;

			DbCommand command = null;
			try
			{
				await BeginSessionAsync().ConfigureAwait(false);

				command = CreateCommand(sql, ref context, timeout, log);

				var result = await command.ExecuteScalarAsync(token).ConfigureAwait(false);

				log?.Finish(null);

				return PrepareScalarResult(result);
			}
			catch (Exception e)
			{
				log?.Finish(e);
				throw;
			}
			finally
			{
				EndSession();

				command?.Dispose();
			}
		}

		/// <summary>
		/// DBNull becomes null so callers test a single empty case; subclasses can override further
		/// conversion.
		/// </summary>
		protected virtual object PrepareScalarResult(object result)
		{
			return result is DBNull ? null : result;
		}

		#endregion

		/// <summary>
		/// Runs caller code inside a session with log timing; the action receives the timeout and
		/// its int result is passed through.
		/// </summary>
		public int Execute(Func<int, int> action, int timeout, QueryLog log)
		{
			try
			{
				BeginSession();
				log?.Start();

				var result = action(timeout);

				log?.Finish(null);

				return result;
			}
			catch (Exception e)
			{
				log?.Finish(e);
				throw;
			}
			finally
			{
				EndSession();
			}
		}

		public async Task<int> ExecuteAsync(Func<int, CancellationToken, Task<int>> action, int timeout, QueryLog log, CancellationToken token)
		{
			try
			{
				await BeginSessionAsync().ConfigureAwait(false);
				log?.Start();

				var result = await action(timeout, token).ConfigureAwait(false);

				log?.Finish(null);

				return result;
			}
			catch (Exception e)
			{
				log?.Finish(e);
				throw;
			}
			finally
			{
				EndSession();
			}
		}

		public DataTable GetSchema(string collectionName)
		{
			try
			{
				BeginSession();

				// _connection is non-null here because BeginSession has created it.
				return _connection.GetSchema(collectionName);
			}
			finally
			{
				EndSession();
			}
		}

		/// <summary>
		/// Disposes and forgets the connection; the next BeginSession builds a new one through
		/// CreateConnection, and Connection throws until then. The session counter and transaction
		/// stack are left as they are.
		/// </summary>
		public virtual void Clear()
		{
			_connection?.Dispose();
			_connection = null;
		}

		/// <summary>
		/// Disposal is the same as Clear, so a disposed executor can still create a new connection
		/// on its next session.
		/// </summary>
		public void Dispose()
		{
			Clear();
		}

		#endregion
	}
}
