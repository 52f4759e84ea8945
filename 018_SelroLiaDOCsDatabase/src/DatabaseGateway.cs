/*
 * Wraps one ADO.NET connection to SQL Server, Oracle or PostgreSQL behind a common base, with
 * static factories that pick the subclass and keep process-wide default connection settings. Text
 * queries go from ExecuteNonQuery, ExecuteScalar and ExecuteReader into Execute, which builds the
 * command and hands it to Run; Run times the call, raises the query events, logs, disposes the
 * command and wraps failures in QueryExecuteException. ReadDataTable raises the same events itself
 * around a data adapter fill. A session counter opens the connection on the first BeginSession and
 * closes it when EndSession brings the count back to zero. One stack tracks nested Transaction
 * objects in push order, and another saves schema and naming so SwitchToSchema can be undone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.NLog.Extensions;

using global::Oracle.ManagedDataAccess.Client;

using Npgsql;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Encryption;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.DataRead;

namespace SelroLia.DOCs.Database
{
	public abstract partial class DatabaseGateway : IDisposable, ICloneable
	{
		public int ConnectionTimeout { get; private set; } = 600;
		public DatabaseGatewayCertificates Certificates { get; } = new DatabaseGatewayCertificates();

		/// <summary>
		/// Innermost transaction on top. Pushed by OnTransactionStarted, popped by
		/// OnTransactionEnded or by RollbackUncommitedTransactions.
		/// </summary>
		private readonly Stack<Transaction> _transactions = new Stack<Transaction>();

		private static DatabaseServerType _defaultDatabaseServerType;
		/// <summary>
		/// Shared by every gateway instance and only changed through Interlocked.Increment, so each
		/// executed query gets an id unique across the process.
		/// </summary>
		private static long _queryExecuteId;
		private static string _defaultServer;
		private static string _defaultSchema;
		private static string _defaultUser;
		private static string _defaultPassword;
		private static string _defaultDatabase;
		private static int _defaultPort;
		private static string _banner;
		private DbConnection _connection;
		/// <summary>
		/// Number of BeginSession calls not yet matched by EndSession. The connection stays open
		/// while it is above zero.
		/// </summary>
		private int _sessionCount;

		/// <summary>
		/// The preprocessor and logging helpers are built before Reconnect, because Reconnect calls
		/// the abstract CreateConnection during base construction. That override therefore runs
		/// before the subclass constructor body.
		/// </summary>
		protected DatabaseGateway(string server, string database, string user, string password, int port = 1433, int connectionTimeout = 600)
		{
			Preprocessor = new DatabasePreprocessor(this);
			QueryExecuteLogging = new DatabaseQueryExecuteLogging(this);
			// Reconnect takes user before database, unlike this constructor's parameter order.
			Reconnect(server, user, password, database, port, connectionTimeout);
		}

		public string ServerName { get; private set; }
		public virtual string Schema { get; protected internal set; }
		public virtual string DatabaseName { get; private set; }
		public virtual string UserName { get; protected set; }
		public string Password { get; private set; }
		public int Port { get; private set; }
		public static bool DefaultParametersInitialized { get; private set; }
		public virtual int SessionCount
		{
			get
			{
				return _sessionCount;
			}
		}
		public virtual int CommandTimeout { get; set; }
		public static int DefaultCommandTimeout { get; set; } = Timeouts.DefaultTimeout;
		public virtual DbConnection Connection
		{
			get
			{
				// After Disconnect the field is null, so any use of Connection past that point
				// throws ObjectDisposedException rather than NullReferenceException.
				if (_connection == null)
					throw new ObjectDisposedException(GetType().Name);
				return _connection;
			}
			private set
			{
				_connection = value;
			}
		}
		public virtual string ConnectionString
		{
			get
			{
				// Returns an empty string instead of throwing when disconnected, unlike
				// Connection.
				return _connection?.ConnectionString ?? string.Empty;
			}
		}
		public virtual bool Disconnected
		{
			get
			{
				return _connection == null;
			}
		}
		public virtual string ServerVersionString
		{
			get
			{
				if (_connection?.State == ConnectionState.Open)
					return _connection.ServerVersion;
				// A null transaction name makes CreateSession use the single-argument
				// DatabaseSession constructor, so the transaction flag and isolation level passed
				// here have no effect.
				using (CreateSession(null, true, IsolationLevel.Unspecified))
				{
					return _connection.ServerVersion;
				}
			}
		}
		public virtual Version ServerVersion
		{
			get
			{
				string serverVersionString = ServerVersionString;
				if (string.IsNullOrEmpty(serverVersionString))
					return Naming.PlatformVersion;
				// Separators are normalised to dots and only integer tokens are kept, up to four.
				// For example, "PostgreSQL 13.4 on x86_64" gives the tokens 13 and 4, which yields
				// Version 13.4. Fewer than two numeric tokens makes the Version constructor throw.
				var nums = serverVersionString.Replace(" ", ".").Replace(",", ".").Replace("-", ".").Split('.').Where(x =>
				 {
					 int res;
					 return int.TryParse(x, out res);
				 }).Take(4);
				return new Version(string.Join(".", nums));
			}
		}
		public virtual ParameterTypeId DefaultStringType
		{
			get
			{
				return ParameterTypeId.VarChar;
			}
		}
		public virtual bool UsePooling
		{
			get
			{
				return ConnectionPoolingOptions.UsePooling;
			}
		}
		public virtual int MinPoolSize
		{
			get
			{
				return ConnectionPoolingOptions.MinPoolSize;
			}
		}
		public virtual int MaxPoolSize
		{
			get
			{
				return ConnectionPoolingOptions.MaxPoolSize;
			}
		}
		public virtual int ConnectionLifetime
		{
			get
			{
				return 0;
			}
		}
		public virtual int ConnectionIdleLifetime
		{
			get
			{
				return 600;
			}
		}
		public DatabaseFeatures Features { get; internal set; }
		public DatabaseQueryExecutor QueryExecutor { get; internal set; }
		public DatabaseNamePickup NamePickup { get; internal set; }
		public SystemFunctions SystemFunctions { get; internal set; }
		public virtual DatabaseNaming Naming { get; protected set; }
		public DatabaseValuesManager ValuesManager { get; internal set; }
		public DatabasePreprocessor Preprocessor { get; }

		internal DatabaseQueryExecuteLogging QueryExecuteLogging { get; }

		public static string Banner
		{
			get
			{
				return _banner ?? "<empty>";
			}
		}

		/// <summary>
		/// The port argument, defaulting to 5432, is forwarded unchanged whatever the server type.
		/// A SQL Server or Oracle caller therefore has to supply the port it needs.
		/// </summary>
		public static DatabaseGateway Create(DatabaseServerType databaseServerType, string server, string user, string password, string database = null, int port = 5432, int connectionTimeout = 600)
		{
			switch (databaseServerType)
			{
				case DatabaseServerType.SqlServer:
					return CreateSqlGateway(server, database, user, password, port, connectionTimeout);
				case DatabaseServerType.Oracle:
					return CreateOracleGateway(server, user, password, port, connectionTimeout);
				case DatabaseServerType.PostgreSql:
					return CreatePostgreSqlGateway(server, database, user, password, port, connectionTimeout);
				default:
					throw new PlatformNotSupportedException(databaseServerType.EnumToString());
			}
		}

		public static void SetDefaultConnectionParameters(DatabaseServerType databaseServerType, string server, string user, string password, string database, int port)
		{
			// All of these are static, so the last call wins for every later CreateDefaultGateway
			// in the process.
			DefaultParametersInitialized = true;
			_defaultDatabaseServerType = databaseServerType;
			_defaultServer = server;
			// Also assigns _defaultSchema as a side effect inside GetDefaultDatabaseSchema. The
			// result is stored again here.
			_defaultSchema = GetDefaultDatabaseSchema(databaseServerType, user, database);
			_defaultUser = user;
			_defaultPassword = password;
			_defaultDatabase = database;
			_defaultPort = port;
			// The banner is a block comment naming the default database and server. It stays
			// "<empty>" until this method runs.
			_banner = "/*" + Environment.NewLine +
					  $" T-FLEX DOCs 18 v18.0.3.0 (Database: {_defaultDatabase} v180003000," +
					  " Contract: 180003000, Profiler: 15000)" + Environment.NewLine +
					  $"{_defaultServer}{Environment.NewLine}" +
					  "*/" + Environment.NewLine;
		}
		/// <summary>
		/// Oracle uses the user name as the schema, falling back to the database name when user is
		/// null. The other two servers use a fixed dbo schema, bracketed for SQL Server. Every call
		/// overwrites the static default schema.
		/// </summary>
		public static string GetDefaultDatabaseSchema(DatabaseServerType databaseServerType, string user, string database)
		{
			switch (databaseServerType)
			{
				case DatabaseServerType.Oracle:
					return _defaultSchema = user ?? database;
				case DatabaseServerType.PostgreSql:
					return _defaultSchema = "dbo";
				case DatabaseServerType.SqlServer:
					return _defaultSchema = "[dbo]";
				default:
					throw new PlatformNotSupportedException(databaseServerType.EnumToString());
			}
		}

		public static DatabaseGateway CreateDefaultGateway(bool openConnection = true)
		{
			if (!DefaultParametersInitialized)
				throw new InvalidOperationException("Connection settings not initialized");
			// The saved default port is passed explicitly, so Create's own port default does not
			// apply here.
			var gateway = Create(_defaultDatabaseServerType, _defaultServer, _defaultUser, _defaultPassword, _defaultDatabase, _defaultPort);
			if (openConnection)
			{
				// The connection is opened directly rather than through BeginSession, so
				// SessionCount stays 0. A later EndSession will close the connection at once.
				gateway.Connection.Open();
				gateway.Features.ReloadDatabaseVariables(_defaultDatabase);
				// Switches schema only after the database variables are loaded, because
				// SwitchToSchema builds naming from ServerVersion on the open connection.
				gateway.SwitchToSchema(_defaultSchema);
			}
			return gateway;
		}
		public static SqlDatabaseGateway CreateSqlGateway(string server, string database, string user = null, string password = null, int port = 1433, int timeout = 600)
		{
			return new SqlDatabaseGateway(server, database, user, password, port, timeout);
		}
		public static OracleDatabaseGateway CreateOracleGateway(string server, string user, string password, int port = 1521, int timeout = 600)
		{
			return new OracleDatabaseGateway(server, user, password, port, timeout);
		}
		public static PostgreSqlDatabaseGateway CreatePostgreSqlGateway(string server, string database, string user, string password, int port = 5432, int timeout = 600)
		{
			return new PostgreSqlDatabaseGateway(server, database, user, password, port, timeout);
		}
		public static DatabaseErrorType GetErrorType(DatabaseServerType databaseServerType, Exception exception)
		{
			switch (databaseServerType)
			{
				case DatabaseServerType.SqlServer:
					return SqlDatabaseGateway.GetErrorType(exception);
				case DatabaseServerType.Oracle:
					return OracleDatabaseGateway.GetErrorType(exception);
				case DatabaseServerType.PostgreSql:
					return PostgreSqlDatabaseGateway.GetErrorType(exception);
				default:
					throw new PlatformNotSupportedException(databaseServerType.EnumToString());
			}
		}

		/// <summary>
		/// Symmetric keys are opened only when a session is already counted. The first BeginSession
		/// calls this while the count is still 0, so on that path keys are not opened.
		/// </summary>
		protected virtual void OpenConnection()
		{
			Connection.Open();
			if (_sessionCount > 0)
			{
				CryptoKeysHelper.OpenSymmetricKeys(this, Certificates.UsedCertificates, true);
			}
		}
		/// <summary>
		/// Rebuilds the connection from the stored server settings but leaves the session count,
		/// transaction stack and timeouts untouched. The new connection is not opened.
		/// </summary>
		public virtual void Reconnect()
		{
			if (_connection != null)
			{
				_connection.Close();
				_connection.Dispose();
			}
			_connection = CreateConnection();
		}
		public void Reconnect(string server, string user, string password, string database = null, int port = 5432, int connectionTimeout = 600)
		{
			if (_connection != null)
			{
				_connection.Close();
				_connection.Dispose();
			}
			ServerName = server;
			DatabaseName = database;
			UserName = user;
			Password = password;
			Port = port;
			ConnectionTimeout = connectionTimeout;
			// Resets any CommandTimeout set earlier.
			CommandTimeout = Timeouts.DefaultTimeout;
			_connection = CreateConnection();
		}
		/// <summary>
		/// Order matters: open transactions are rolled back while the connection still exists.
		/// After that, one session is released and the connection is closed and dropped. Only one
		/// level of session count is removed.
		/// </summary>
		public virtual void Disconnect()
		{
			RollbackUncommitedTransactions();
			EndSession();
			if (_connection != null)
			{
				_connection.Close();
				_connection.Dispose();
			}
			_connection = null;
		}
		public virtual DatabaseSession CreateSession(string transactionName = null, bool useTransaction = true, IsolationLevel isolationLevel = IsolationLevel.Unspecified)
		{
			return (string.IsNullOrWhiteSpace(transactionName)) ? new DatabaseSession(this) : new DatabaseSession(this, transactionName, useTransaction, isolationLevel);
		}
		public virtual void BeginSession()
		{
			if (_sessionCount == 0)
			{
				OpenConnection();
			}
			_sessionCount++;
		}
		public virtual void EndSession()
		{
			// Never goes below zero, so an unmatched EndSession just closes the connection when
			// the count is already 0.
			if (_sessionCount > 0)
			{
				_sessionCount--;
			}
			if (_sessionCount == 0)
			{
				_connection?.Close();
			}
		}
		public virtual int ExecuteNonQuery(string query, int timeout = -1, string shortDescription = "")
		{
			// A blank query returns 0 without touching the database, so no command is created and
			// no event is raised.
			if (string.IsNullOrWhiteSpace(query))
			{
				return 0;
			}
			return (int)Execute(ExecuteType.NonQuery, query, null, CommandType.Text, timeout, shortDescription);
		}
		public virtual object ExecuteScalar(string query, int timeout = -1, string shortDescription = "")
		{
			if (string.IsNullOrWhiteSpace(query))
			{
				return null;
			}
			return Execute(ExecuteType.Scalar, query, null, CommandType.Text, timeout, shortDescription);
		}
		public virtual DbDataReader ExecuteReader(string query, int timeout = -1, string shortDescription = "")
		{
			return DocsDbDataReader.Build((DbDataReader)Execute(ExecuteType.Reader, query, null, CommandType.Text, timeout, shortDescription), this);
		}
		/// <summary>
		/// Return type depends on executeType: an int row count, a DocsDbDataReader, or a scalar
		/// with DBNull mapped to null.
		/// </summary>
		public virtual object Execute(ExecuteType executeType, string query, DbParameter[] parameters = null, CommandType commandType = CommandType.Text, int timeout = -1, string shortDescription = "", int subQueriesCount = 1)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			DateTime startTime = DateTime.Now;
			DbCommand command = CreateCommand(query, parameters, commandType);
			// A negative timeout or one equal to Timeouts.DefaultTimeout leaves whatever timeout
			// CreateCommand set. For example, passing 30 overrides it, while passing -1 does not.
			if (timeout >= 0 && timeout != Timeouts.DefaultTimeout)
			{
				command.CommandTimeout = timeout;
			}
			// Lets the innermost tracked transaction attach itself to the command before it runs.
			CurrentTransaction?.OnCommandExecuting(command);
			QueryExecuteEventArgs args = new QueryExecuteEventArgs(query, parameters, commandType == CommandType.StoredProcedure, startTime, DateTime.MinValue, command.CommandTimeout,
				subQueriesCount, shortDescription, executeType);
			return Run(args, stopwatch, delegate
			{
				object result = null;
				switch (executeType)
				{
					case ExecuteType.NonQuery:
						result = command.ExecuteNonQuery();
						break;
					case ExecuteType.Reader:
						result = DocsDbDataReader.Build(ExecuteReader(command), this);
						break;
					case ExecuteType.Scalar:
						result = ExecuteScalar(command);
						break;
					default:
						throw new NotSupportedException(executeType.EnumToString());
				}
				return result;
			}, command);
		}
		/// <summary>
		/// Runs arbitrary code with the same timing, events and logging as a query. The
		/// pseudo-query text "-- name" reads as an SQL comment in logs. Because no command is
		/// passed to Run, no query-text trace or slow-query entry is written.
		/// </summary>
		public T Execute<T>(Func<T> action, string name, int commandTimeout, CommandType commandType = CommandType.Text, int timeout = -1, string shortDescription = "", int subQueriesCount = 1)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			DateTime startTime = DateTime.Now;
			QueryExecuteEventArgs args = new QueryExecuteEventArgs("-- " + name, new DbParameter[0], commandType == CommandType.StoredProcedure, startTime, DateTime.MinValue, timeout, subQueriesCount, shortDescription, ExecuteType.NonQuery);
			return (T)Run(args, stopwatch, () => action(), null);
		}
		protected virtual object ExecuteScalar(DbCommand command)
		{
			object result = command.ExecuteScalar();
			// Callers see null both for an empty result and for a database NULL.
			return (!(result is DBNull)) ? result : null;
		}
		/// <summary>
		/// Measures two spans. stopwatchTotal runs from the caller's start, including command
		/// creation, while stopwatchExecute covers only the action.
		/// </summary>
		private object Run(QueryExecuteEventArgs args, Stopwatch stopwatchTotal, Func<object> action, DbCommand command = null)
		{
			object result = null;
			bool errorOccured = false;
			string originalQueryText = null;
			var beginTime = args.StartTime;
			var stopwatchExecute = new Stopwatch();
			// Taken before tracing so the trace, error and debug lines for one call share the same
			// ID.
			var executeId = Interlocked.Increment(ref _queryExecuteId);
			if (command != null && DatabaseQueryExecuteLogging.SqlExecuteIsTraceEnabled)
			{
				// The text is masked first, then parameter values are substituted into it, so the
				// trace shows the masked query with its parameter values inlined.
				var maskedQuery = SelroLia.DOCs.Common.Encryption.Encryptor.MaskSQL(args.Query);
				originalQueryText = ValuesManager.ReplaceParameters(maskedQuery, args.Parameters, args.Procedure, true);
				DatabaseQueryExecuteLogging.SqlExecuteLogger.Trace("Execute query: ID={executeId}; Type={executeType}; Query text=" + Environment.NewLine + "{queryText}",
					executeId, args.ExecuteType, originalQueryText);
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
			stopwatchExecute.Start();
			var startTime = DateTime.Now;
			var logger = DatabaseQueryExecuteLogging.SqlExecuteLogger;
			OnQueryExecutingStarted(args);
			try
			{
				result = action();
				stopwatchExecute.Stop();
				stopwatchTotal.Stop();
				// QueryExecuting subscribers see the execution-only window. For example, a start
				// of 10:00:00.100 plus 40 ms elapsed gives an EndTime of 10:00:00.140.
				args.StartTime = startTime;
				args.EndTime = startTime + stopwatchExecute.Elapsed;
				OnQueryExecuting(args);
				// The args are then rewritten to the total window from the caller's start time
				// before QueryExecuted fires. Subscribers to the two events therefore see
				// different times on the same object.
				args.StartTime = beginTime;
				args.EndTime = args.StartTime + stopwatchTotal.Elapsed;
				OnQueryExecuted(args);
			}
			catch (Exception e)
			{
				if (stopwatchExecute.IsRunning)
				{
					stopwatchExecute.Stop();
					stopwatchTotal.Stop();
				}
				// On failure QueryExecuting still fires, but with the times unchanged: the
				// caller's start time and EndTime still DateTime.MinValue.
				OnQueryExecuting(args);
				errorOccured = true;
				args.Exception = e;
				OnExecutionErrorOccured(args);
				if (DatabaseQueryExecuteLogging.SqlExecuteIsTraceEnabled)
				{
					var elapsed = stopwatchTotal.ElapsedMilliseconds;
					logger.Trace("Query executed with error: ID={executeId}; Duration={executeDuration}; Error message: {errorMessage}", executeId, elapsed, e.Message);
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
				// The exception carries the masked, parameter-filled text only when tracing was
				// on. Otherwise it carries the masked args.Query.
				throw new QueryExecuteException(DatabaseServer, originalQueryText ?? SelroLia.DOCs.Common.Encryption.Encryptor.MaskSQL(args.Query), e);
			}
			finally
			{
				if (command != null)
				{
					// Parameters are cleared before disposal. The slow-query log uses total
					// elapsed time and runs on both success and failure, but only for real
					// commands.
					command.Parameters?.Clear();
					command.Dispose();
					QueryExecuteLogging.LogSlowQuery(executeId, stopwatchTotal.Elapsed, args.Query, args.Parameters, args.ShortDescription, args.Procedure);
				}
				// Debug timing is logged only for successful calls. Failures are already traced in
				// the catch block.
				if (!errorOccured && DatabaseQueryExecuteLogging.SqlExecuteIsIsDebugEnabled)
				{
					if (string.IsNullOrEmpty(args.ShortDescription))
					{
						logger.Debug("Query executed: ID={executeId}; Duration={executeDuration}", executeId, stopwatchTotal.Elapsed);
					}
					else
					{
						logger.Debug("Query executed: ID={executeId}; Duration={executeDuration}; Description: {shortDescription}", executeId, stopwatchTotal.Elapsed,
							args.ShortDescription);
					}
				}
			}
			return result;
		}
		protected virtual DbDataReader ExecuteReader(DbCommand command)
		{
			return command.ExecuteReader();
		}
		private void OnQueryExecutingStarted(QueryExecuteEventArgs e)
		{
			QueryExecutingStarted?.Invoke(e);
		}
		private void OnQueryExecuting(QueryExecuteEventArgs e)
		{
			QueryExecuting?.Invoke(e);
		}
		private void OnQueryExecuted(QueryExecuteEventArgs e)
		{
			QueryExecuted?.Invoke(e);
		}
		private void OnExecutionErrorOccured(QueryExecuteEventArgs e)
		{
			// Subscribers receive a clone, so changes they make do not reach the args used by the
			// rest of Run.
			ErrorOccured?.Invoke(e.Clone(true));
		}

		public event QueryBuilderEvent QueryExecutingStarted;
		public event QueryBuilderEvent QueryExecuting;
		public event QueryBuilderTimeEvent QueryExecuted;
		public event QueryBuilderErrorEvent ErrorOccured;
		public event DbDataReaderClosedEvent DbDataReaderClosed;

		/// <summary>
		/// Any exception is swallowed and turned into -1. ADO.NET also returns -1 for statements
		/// without a row count, so callers cannot tell these cases apart by the value alone.
		/// </summary>
		public virtual int TryExecuteNonQuery(string query, int timeout = -1, string shortDescription = "")
		{
			if (string.IsNullOrWhiteSpace(query))
			{
				return 0;
			}
			try
			{
				return (int)Execute(ExecuteType.NonQuery, query, null, CommandType.Text, timeout, shortDescription);
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public virtual int TransactionCount
		{
			get
			{
				return _transactions.Count;
			}
		}
		public virtual Transaction CurrentTransaction
		{
			get
			{
				return (_transactions.Count != 0) ? _transactions.Peek() : null;
			}
		}
		/// <summary>
		/// Only refuses when a tracked Transaction exists. The DbTransaction returned here is not
		/// pushed onto the stack; tracking happens only through OnTransactionStarted.
		/// </summary>
		public virtual DbTransaction BeginTransaction(IsolationLevel isolationLevel = IsolationLevel.Unspecified)
		{
			if (CurrentTransaction != null)
			{
				throw new InvalidOperationException("There's already an open transaction.");
			}
			return Connection.BeginTransaction(isolationLevel);
		}
		internal void OnTransactionStarted(Transaction transaction)
		{
			_transactions.Push(transaction);
		}
		/// <summary>
		/// Transactions must end in reverse order of starting. Ending any but the innermost throws
		/// and leaves the stack unchanged.
		/// </summary>
		internal void OnTransactionEnded(Transaction transaction)
		{
			if (_transactions.Peek() != transaction)
			{
				throw new InvalidOperationException();
			}
			_transactions.Pop();
		}
		public virtual bool ContainsTransaction(string name)
		{
			// Searches every level of nesting, not just the current transaction, and ignores case
			// in the name.
			return _transactions.Any((x) =>
			{
				return string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase);
			});
		}
		/// <summary>
		/// With no current transaction the action is dropped and never runs.
		/// </summary>
		public void AddAfterCommitAction(Action afterCommitAction)
		{
			CurrentTransaction?.AddAfterCommitAction(afterCommitAction);
		}
		public void AddAfterRollbackAction(Action afterRollbackAction)
		{
			CurrentTransaction?.AddAfterRollbackAction(afterRollbackAction);
		}
		private void RollbackUncommitedTransactions()
		{
			try
			{
				// Each transaction is popped before its rollback. If one rollback throws, the
				// error is logged and the loop stops, leaving any outer transactions on the stack.
				while (_transactions.Count > 0)
				{
					_transactions.Pop().Rollback();
				}
			}
			catch (Exception exception)
			{
				NLogHelper.Log.Error(exception);
			}
		}

		/// <summary>
		/// Events are raised here directly rather than through Run, so no execute ID, trace,
		/// slow-query log or QueryExecutingStarted event is produced.
		/// </summary>
		public virtual DataTable ReadDataTable(string query, DbParameter[] parameters = null, int startRecord = 0, int maxRecords = 0)
		{
			DateTime now = DateTime.Now;
			DbCommand dbCommand = CreateCommand(query, parameters, CommandType.Text);
			CurrentTransaction?.OnCommandExecuting(dbCommand);
			QueryExecuteEventArgs args = new QueryExecuteEventArgs(query, parameters, false, now, DateTime.Now, dbCommand.CommandTimeout, 1, "", ExecuteType.NonQuery);
			OnQueryExecuting(args);
			DataTable dataTable = new DataTable();
			using (DbDataAdapter dataAdapter = CreateDataAdapter(dbCommand))
			{
				try
				{
					// With maxRecords above zero a page is read. For example, a startRecord of 20
					// and a maxRecords of 10 skip 20 rows and return up to 10. With 0, every row
					// is read and startRecord is ignored.
					if (maxRecords > 0)
					{
						dataAdapter.Fill(startRecord, maxRecords, dataTable);
					}
					else
					{
						dataAdapter.Fill(dataTable);
					}
					args.EndTime = DateTime.Now;
					OnQueryExecuted(args);
					return dataTable;
				}
				catch (Exception e)
				{
					args.Exception = e;
					// The query is masked on args before the error event, so subscribers never see
					// the unmasked text. The exception message also gets parameter values
					// substituted.
					args.Query = SelroLia.DOCs.Common.Encryption.Encryptor.MaskSQL(query);
					OnExecutionErrorOccured(args);
					throw new QueryExecuteException(DatabaseServer, ValuesManager.ReplaceParameters(SelroLia.DOCs.Common.Encryption.Encryptor.MaskSQL(query), parameters, false, true), e);
				}
			}
		}

		internal void OnDbDataReaderStartedEvent(QueryExecuteEventArgs e)
		{
			// Readers report their start through the same QueryExecutingStarted event as Run, so
			// subscribers cannot tell the two sources apart.
			QueryExecutingStarted?.Invoke(e);
		}
		internal void OnDbDataReaderClosedEvent(DbDataReaderClosedEventArgs e)
		{
			DbDataReaderClosed?.Invoke(e);
		}

		public bool TryParseDefaultValue(ParameterInfo parameter, Func<string> getDateOffsetValue, out EscapedValue result)
		{
			return ValuesManager.TryParseDefaultValue(parameter, getDateOffsetValue, out result);
		}
		public virtual string GetOperation(OperationType operation, ParameterTypeId type, bool? caseInsensitive = null)
		{
			return operation.GetOperation();
		}
		internal virtual bool IsCaseInsensitiveOperation(string operation)
		{
			return false;
		}
		public virtual string GetXmlOperation(OperationType operation, ParameterTypeId type)
		{
			return GetOperation(operation, type);
		}
		public EscapedValue Escape(object value)
		{
			return ValuesManager.Escape(value);
		}
		public string PrepareTableName(string tableName, string suffix)
		{
			// Reading ServerVersion may open a short session when the connection is closed. Table
			// and field names are prepared the same way.
			return DbSystemObjectsNameFactory.PrepareDatabaseEntityNameWithSuffix(DatabaseServer, ServerVersion, tableName, suffix);
		}
		public string PrepareFieldName(string fieldName, string suffix)
		{
			return DbSystemObjectsNameFactory.PrepareDatabaseEntityNameWithSuffix(DatabaseServer, ServerVersion, fieldName, suffix);
		}

		protected internal class SavedSchemaNaming
		{
			public string Schema { get; set; }

			public DatabaseNaming Naming { get; set; }
		}

		private Stack<SavedSchemaNaming> _schemaSettingsStack = new Stack<SavedSchemaNaming>();
		/// <summary>
		/// Returns false and pushes nothing when both Schema and the current naming already match,
		/// ignoring case. Only a true result needs a matching RestorePreviousSchema call.
		/// </summary>
		public bool SwitchToSchema(string schema)
		{
			if (string.Equals(Schema, schema, StringComparison.OrdinalIgnoreCase) &&
				Naming != null && string.Equals(Naming.Schema, schema, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			if (_schemaSettingsStack == null)
				_schemaSettingsStack = new Stack<SavedSchemaNaming>(4);

			// The pair saved together is restored together, so Schema and Naming cannot drift
			// apart after a restore.
			_schemaSettingsStack.Push(new SavedSchemaNaming { Schema = Schema, Naming = Naming });
			Schema = schema;
			// Naming is rebuilt for the server version, which may open a session to read it.
			Naming = CreateDatabaseNaming(schema, ServerVersion);

			return true;
		}
		public bool RestorePreviousSchema()
		{
			// Returns false when no switch is pending, so extra restore calls are harmless.
			if (_schemaSettingsStack.IsNullOrEmpty())
				return false;

			var savedSchemaNaming = _schemaSettingsStack.Pop();
			Schema = savedSchemaNaming.Schema;
			Naming = savedSchemaNaming.Naming;

			return true;
		}

		public virtual string GetDecryptionSelectFieldName(string fullFieldName, string fieldAlias, SelroLia.DOCs.Data.ParameterInfo fieldInfo, string authenticator, bool checkAuth = false)
		{
			// The base gateway stores fields unencrypted, so the column name is selected as is.
			// Subclasses can override this.
			return fullFieldName;
		}
		public virtual string GetEncryptionFieldValue(string fieldName, SelroLia.DOCs.Data.ParameterInfo fieldInfo, string authenticator, object value)
		{
			// Formats the value with interpolation, so null becomes an empty string.
			return $"{value}";
		}
		object ICloneable.Clone()
		{
			return Clone();
		}
		public virtual DatabaseGateway Clone()
		{
			// Both overloads reuse the current password, and this one also keeps the current
			// database.
			return Clone(DatabaseName, Password);
		}
		public virtual DatabaseGateway Clone(string databaseName)
		{
			return Clone(databaseName, Password);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disconnect rolls back open transactions, closes the connection and sets it to
				// null.
				Disconnect();
				_connection?.Dispose();
			}
		}
	
		protected internal abstract DbConnection CreateConnection();
		public abstract void ClearAllPools();
		protected internal abstract DbCommand CreateCommand(string query, DbParameter[] parameters, CommandType commandType);
		protected abstract DbDataAdapter CreateDataAdapter(DbCommand command);
		public abstract object Execute(ExecuteType type, Query query);
		public abstract Transaction CreateTransaction();
	
		protected internal abstract DatabaseNaming CreateDatabaseNaming(string schema, Version serverVersion);
		public abstract DatabaseGateway Clone(string databaseName, string databasePassword);
	
		public abstract DatabaseServerType DatabaseServer { get; }
	}
}
