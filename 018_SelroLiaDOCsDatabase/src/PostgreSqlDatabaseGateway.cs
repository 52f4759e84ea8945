/*
 * Opens PostgreSQL connections through Npgsql for the shared gateway base and prepares commands
 * for them. The constructor wires the PostgreSQL feature, function, executor, naming and value
 * helpers, and the naming is rebuilt whenever the schema or server version no longer matches.
 * Commands get schema-qualified names and inlined table-valued parameters. Each opened connection
 * reloads database variables, realigns naming and turns standard_conforming_strings on when
 * needed. The file also maps search operations to PostgreSQL operators, classifies deadlocks and
 * builds SET/RESET statements, and adds a transaction type that uses Npgsql savepoints.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using NLog;
using Npgsql;
using NpgsqlTypes;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.PostgreSQL;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Tables;

namespace SelroLia.DOCs.Database
{
	[DebuggerDisplay("PostgreSqlDatabaseGateway: Server={ServerName}; DatabaseName={DatabaseName}")]
	public class PostgreSqlDatabaseGateway : DatabaseGateway
	{
		public const string SystemDatabaseName = "postgres";
		public const string EvreTroName = "postgres";
		public const string DefaultSchema = "dbo";
		public const char EscapeSymbol = '!';

		public PostgreSqlDatabaseGateway(string server, string database, string user, string password, int port = 5432, int connectionTimeout = 600)
			: base(server, database, user, password, port, connectionTimeout)
		{
			// Schema must be set before the naming check below, which compares it with the shared
			// naming instance's schema.
			Schema = DefaultSchema;

			Features = new PostgreSqlFeatures(this);
			SystemFunctions = new PostgreSqlSystemFunctions(Features);
			QueryExecutor = new PostgreSqlQueryExecutor(this);
			Naming = PostgreSqlNaming.Instance;
			NamePickup = new PostgreSqlNamePickup(this);
			ValuesManager = new PostgreSqlValuesManager(this);

			// The shared naming instance is reused only when its schema matches; otherwise a new
			// naming is built with the shared instance's platform version.
			if (Naming == null || !String.Equals(Schema, Naming.Schema, StringComparison.OrdinalIgnoreCase))
			{
				Naming = CreateDatabaseNaming(Schema, Naming?.PlatformVersion ?? PostgreSqlNaming.Instance.PlatformVersion);
			}
		}

        /// <summary>
        /// Process-wide switch: pooling is enabled only when both this flag and the instance's
        /// UsePooling are true.
        /// </summary>
        public static bool AllowUsePooling { get; set; } = true;
        public override DatabaseServerType DatabaseServer => DatabaseServerType.PostgreSql;
		protected internal override DbConnection CreateConnection()
		{
			NpgsqlConnectionStringBuilder connectionString = new NpgsqlConnectionStringBuilder
			{
				ApplicationName = ProductConfiguration.GetApplicationServerServiceName(),
			};
			// With no database name the connection goes to the system database.
			connectionString.Database = DatabaseName ?? SystemDatabaseName;
			connectionString.Host = ServerName;
			connectionString.Port = Port;
			connectionString.Username = UserName;
			connectionString.Password = Password;
			connectionString.Pooling = AllowUsePooling && UsePooling;
			connectionString.MinPoolSize = MinPoolSize;
			connectionString.MaxPoolSize = MaxPoolSize;
			connectionString.Encoding = "UTF8";
			connectionString.ClientEncoding = "UTF8";
			connectionString.KeepAlive = 120;
			connectionString.Timeout = ConnectionTimeout;
			connectionString.CommandTimeout = Timeouts.DefaultTimeout;
			// A lifetime of 0 leaves pooled connections without an age limit; idle ones are pruned
			// after 600 seconds.
			connectionString.ConnectionLifetime = 0;
			connectionString.ConnectionIdleLifetime = 600;
			connectionString.CancellationTimeout = 10000;
			// This is a process-wide setting and affects every HTTP request the process makes, not
			// just this connection.
			ServicePointManager.Expect100Continue = false;

			return new NpgsqlConnection(connectionString.ToString());
		}

		protected override void OpenConnection()
		{
			// The steps below run against the open connection: database variables are reloaded
			// first, then naming is checked against the server version.
			base.OpenConnection();

			Features.ReloadDatabaseVariables(DatabaseName);

			if (!Naming.CompatibleWith(ServerVersion) || !String.Equals(Schema, Naming.Schema, StringComparison.OrdinalIgnoreCase))
			{
				Naming = CreateDatabaseNaming(Schema, ServerVersion);
			}

			SetAdvancedConnectionParameters();
		}

		/// <summary>
		/// Called from the constructor and from OpenConnection whenever the schema or server
		/// version no longer matches the current naming.
		/// </summary>
		protected internal override DatabaseNaming CreateDatabaseNaming(string schema, Version serverVersion)
		{
			return new PostgreSqlNaming(schema, serverVersion);
		}
		protected override DbDataAdapter CreateDataAdapter(DbCommand command)
		{
			return new NpgsqlDataAdapter(command as NpgsqlCommand);
		}
		protected internal override DbCommand CreateCommand(string query, DbParameter[] parameters, CommandType commandType)
		{
			if (query == null)
			{
				throw new ArgumentNullException(nameof(query));
			}

			// The length is checked before the tilde rewrite and before any table parameter is
			// inlined, so the final text can exceed the limit.
			if (query.Length > Features.MaxQueryTextLength)
			{
				throw new ArgumentException("Query length is greater than limit", nameof(query));
			}

			// Every ~name~ marker is replaced with the default schema, not the instance's Schema;
			// for example "select * from ~Docs~" becomes "select * from dbo.Docs".
			query = Regex.Replace(query, "~(.*?)~", DefaultSchema + ".$1");

			var command = new NpgsqlCommand(query, (NpgsqlConnection) Connection)
			{
				CommandTimeout = CommandTimeout,
				CommandType = commandType,
			};

			if (parameters != null && parameters.Length > 0)
			{
				// The count limit is checked on the input array, which still includes table
				// parameters that are inlined rather than sent.
				if (parameters.Length > Features.MaxQueryParameters)
				{
					throw new ArgumentException("Query parameter count is greater than limit", nameof(parameters));
				}

				List<DbParameter> tableParameters = new List<DbParameter>(parameters.Length);
				List<DbParameter> commandParameters = new List<DbParameter>(parameters.Length);

				for (int i = 0; i < parameters.Length; i++)
				{
					DbParameter parameter = parameters[i];
					// Table parameters are never sent as command parameters; their values are
					// written into the query text, and a repeat of one already seen passes the
					// earlier match to the values manager.
					if (DbParameterHelper.IsTableParameter(parameter))
					{
						DbParameter tableParameter = DbParameterHelper.FindTableParameter(tableParameters, parameter);
						if (tableParameter == null)
						{
							tableParameters.Add(parameter);
						}

						query = ValuesManager.ObjectParameterToString(query, parameter, tableParameter);
					}
					else
					{
						// Some parameters cannot be moved to another command (they already have parent collection).
						// So we just copy old paramater to new one
						if (parameter is NpgsqlParameter oldParameter)
						{
							var newParameter = new NpgsqlParameter(oldParameter.ParameterName, oldParameter.NpgsqlDbType, oldParameter.Size, oldParameter.SourceColumn,
								oldParameter.Direction, oldParameter.IsNullable, oldParameter.Precision, oldParameter.Scale, oldParameter.SourceVersion, oldParameter.Value);
							commandParameters.Add(newParameter);
						}
						else
						{
							commandParameters.Add(parameter);
						}
					}
				}

				// The text is reassigned because inlining may have changed it; with no parameters,
				// the constructor already received the rewritten text.
				command.CommandText = query;
				command.Parameters.AddRange(commandParameters.ToArray());
			}
			return command;
		}

		public override string GetOperation(OperationType operation, ParameterTypeId type, bool? caseInsensitive = null)
		{
			return GetOperationCore(operation, type, caseInsensitive);
		}

		/// <summary>
		/// For a case-insensitive request, it first resolves the ordinary operator recursively and
		/// then looks up its replacement. Operations without an entry fall back to the ordinary
		/// operator.
		/// </summary>
		private static string GetOperationCore(OperationType operation, ParameterTypeId type, bool? caseInsensitive = null)
		{
			if (caseInsensitive != null && caseInsensitive.Value)
			{
				if (_caseInsensitiveOperationsMap.TryGetValue(GetOperationCore(operation, type), out var insensitiveOperation))
				{
					return insensitiveOperation;
				}
			}

			switch (operation)
			{
				case OperationType.MatchMask:
					return _similarToOperation;
				case OperationType.NotMatchMask:
					return _notSimilarToOperation;
				default:
					return operation.GetOperation();
			}
		}

		private static readonly string _likeOperation = OperationType.Like.GetOperation();
		private static readonly string _notLikeOperation = OperationType.NotLike.GetOperation();
		private static readonly string _isOperation = OperationType.Is.GetOperation();
		private static readonly string _isNotOperation = OperationType.IsNot.GetOperation();
		private static readonly string _isOneOfOperation = OperationType.IsOneOf.GetOperation();
		private static readonly string _isNotOneOfOperation = OperationType.IsNotOneOf.GetOperation();
		private static readonly string _likeOperationCaseInsensitive = "I" + _likeOperation;
		private static readonly string _notLikeOperationCaseInsensitive = "NOT " + _likeOperationCaseInsensitive;
		private const string _similarToOperation = "SIMILAR TO";
		/// <summary>
		/// Filled during static initialization by the map initializer below, which is how
		/// NotMatchMask gets "NOT SIMILAR TO".
		/// </summary>
		private static string _notSimilarToOperation;

		private static string GetNotSimilarToOperation()
		{
			if (_notSimilarToOperation == null)
			{
				_notSimilarToOperation = "NOT " + GetOperationCore(OperationType.MatchMask, ParameterTypeId.VarChar);
			}

			return _notSimilarToOperation;
		}

		private static readonly Dictionary<string, string> _caseInsensitiveOperationsMap = new Dictionary<string, string>
		{
			{ _likeOperation, _likeOperationCaseInsensitive },
			{ _notLikeOperation, _notLikeOperationCaseInsensitive },
			{ _isOperation, _isOperation },
			{ _isNotOperation, _isNotOperation },
			{ _isOneOfOperation, _isOneOfOperation },
			{ _isNotOneOfOperation, _isNotOneOfOperation },
			{ _similarToOperation, _likeOperationCaseInsensitive },
			{ GetNotSimilarToOperation(), _notLikeOperationCaseInsensitive },
		};

		/// <summary>
		/// Checks the map's values, so the IS and IS ONE OF operators also count as
		/// case-insensitive because they map to themselves.
		/// </summary>
		internal override bool IsCaseInsensitiveOperation(string operation)
		{
			return _caseInsensitiveOperationsMap.ContainsValue(operation);
		}

		public override Transaction CreateTransaction()
		{
			return new PostgreSqlDatabaseTransaction(this);
		}
		public override DatabaseGateway Clone(string databaseName, string databasePassword)
		{
			PostgreSqlDatabaseGateway gateway = new PostgreSqlDatabaseGateway(ServerName, databaseName, UserName, databasePassword, Port, ConnectionTimeout);
			// The new gateway starts on the default schema, so it is switched only when this one
			// uses another schema; database variables are copied from this gateway.
			if (gateway.Schema != Schema)
			{
				gateway.SwitchToSchema(Schema);
			}
			gateway.Features.CopyDatabaseVariables(this);
			return gateway;
		}

		public override void ClearAllPools()
		{
			NpgsqlConnection.ClearAllPools();
		}
		public override Object Execute(ExecuteType type, Query query)
		{
			return query.ExecutePostgreSql(type);
		}

		private const string _deadlockNumber = "40P01";

		public static DatabaseErrorType GetErrorType(Exception exception)
		{
			// Walks the whole inner-exception chain, so a PostgreSQL deadlock wrapped in other
			// exceptions is still found.
			for (var e = exception; e != null; e = e.InnerException)
			{
				// SQLSTATE 40P01 is PostgreSQL's deadlock_detected code.
				if (e is PostgresException postgresException
					&& _deadlockNumber.Equals(postgresException.SqlState, StringComparison.OrdinalIgnoreCase))
				{
					return DatabaseErrorType.Deadlock;
				}
			}

			return DatabaseErrorType.Missing;
		}


		/// <summary>
		/// A double is formatted with en-US culture so the decimal separator is a dot, a null value
		/// becomes DEFAULT, and set=false yields RESET; for example ("RANDOM_PAGE_COST", 1.1) gives
		/// "SET RANDOM_PAGE_COST = 1.1;".
		/// </summary>
		public static RawQuery BuildSettingQuery(DatabaseGateway database, string setting, object value = null, bool set = true)
		{
			string stringValue = string.Empty;
			if (set)
			{
				if (value is double doubleValue)
					stringValue = doubleValue.ToString(CultureInfo.GetCultureInfo("en-Us"));
				else
					stringValue = value?.ToString() ?? "DEFAULT";
			}
			return new RawQuery(database, set ? $"SET {setting} = {stringValue};" : $"RESET {setting};");
		}


		#region Advanced Connection Parameters

		public const string SettingRandomPageCost = "RANDOM_PAGE_COST";

		#region StandardConformingString

		enum StandardConformingStringState { Undefined, Off, On }
		/// <summary>
		/// Static, so the server setting is queried once per process, on the first opened
		/// connection, and the result is shared by every gateway.
		/// </summary>
		static StandardConformingStringState _standardConformingStringState;

		#endregion StandardConformingString

		private void SetAdvancedConnectionParameters()
		{
			if (_standardConformingStringState == StandardConformingStringState.Undefined)
			{
				_standardConformingStringState = String.Equals(new RawQuery(this, "show standard_conforming_strings").ExecuteScalar<string>(), "on",
					StringComparison.OrdinalIgnoreCase) ? StandardConformingStringState.On : StandardConformingStringState.Off;
			}

			// When the server default is off, every opened connection issues the SET, because the
			// setting applies only to that session.
			if (_standardConformingStringState == StandardConformingStringState.Off)
			{
				new RawQuery(this, "set standard_conforming_strings = on").ExecuteNonQuery();
			}
		}

		#endregion Advanced Connection Parameters
	}

	public class PostgreSqlDatabaseTransaction : Transaction
	{
		public PostgreSqlDatabaseTransaction(PostgreSqlDatabaseGateway database)
			: base(database)
		{
		}
		protected override void CreateSavepoint(string name)
		{
			((NpgsqlTransaction) _transaction).Save(name);
		}
		/// <summary>
		/// Rolls back to the savepoint named Name, and does nothing once the transaction no longer
		/// has a connection.
		/// </summary>
		protected override void RollbackSavepoint()
		{
			if (_transaction.Connection != null)
			{
				((NpgsqlTransaction) _transaction).Rollback(Name);
			}
		}
		protected override int MaxSavepointNameLength => 32;
	}
}
