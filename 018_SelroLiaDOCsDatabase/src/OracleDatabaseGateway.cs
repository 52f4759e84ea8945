/*
 * Provides the Oracle version of the database gateway: it builds ODP.NET connections, commands,
 * readers and transactions, and wires Oracle-specific features, SQL function builders, query
 * execution and value handling into the shared gateway model. The constructor creates those
 * helpers in dependency order and sets a provisional naming object. The first OpenConnection then
 * reads the real server version and rebuilds the naming object. The detected version is held in a
 * static field, so every gateway in the process shares it. Clone copies the loaded database
 * variables into a new gateway so it can skip that reload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Oracle.ManagedDataAccess.Client;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Oracle;

namespace SelroLia.DOCs.Database
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0054:Упрощение присваивания с помощью составного присваивания")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0079:Удалить ненужную подавление", Justification = "<Ожидание>")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0042:Разложение деконструкции", Justification = "<Ожидание>")]
	[DebuggerDisplay("OracleDatabaseGateway: Server={ServerName}; UserName={UserName}")]
	public class OracleDatabaseGateway : DatabaseGateway
	{
		#region ============================================ STATIC ============================================

		/// <summary>
		/// Oracle hint text for the ORDERED hint, built once by the shared helper and reused
		/// wherever join order must follow the FROM clause.
		/// </summary>
		public static readonly string HintOrdered = CommonSqlExtensions.BuildHintsString(DatabaseServerType.Oracle, OracleConsts.Hints.ORDERED);

		#endregion

		#region ======================================= CONSTANTS /INIT ========================================

		/// <summary>
		/// The default port 1521 and the connection timeout of 600 are passed to the base gateway.
		/// The Oracle schema is the connecting user.
		/// </summary>
		public OracleDatabaseGateway(string server, string user, string password, Int32 port = 1521, int connectionTimeout = 600)
			: base(server, null, user, password, port, connectionTimeout)
		{
			Schema = user;

			// Features must exist before SystemFunctions, which receives it, and before the
			// executors, which get the gateway itself.
			Features = new OracleFeatures(this);

			SystemFunctions = new OracleSystemFunctions(Features);

			QueryExecutor = new OracleQueryExecutor(this);
			NamePickup = new OracleNamePickup(this);
			ValuesManager = new OracleValuesManager(this);

			// Until a connection reveals the server version, naming is built for 11g R1, or for
			// whatever version an earlier gateway has already detected.
			if (Naming == null || !String.Equals(Schema, Naming.Schema, StringComparison.OrdinalIgnoreCase))
				Naming = CreateDatabaseNaming(Schema, _serverVersion ?? DatabaseVersions.Oracle.V11GR1);
		}

		/// <summary>
		/// A null name or password keeps the source gateway's value, so Clone() reproduces the same
		/// login.
		/// </summary>
		private OracleDatabaseGateway(OracleDatabaseGateway other, string databaseName, string databasePassword)
			: this(other.ServerName, databaseName ?? other.UserName, databasePassword ?? other.Password, other.Port, other.ConnectionTimeout)
		{ }

		#endregion

		#region ====================================== PROPERTIES  =========================================

		public override DatabaseServerType DatabaseServer => DatabaseServerType.Oracle;

		public override string UserName
		{
			get => base.UserName;
			// Oracle stores unquoted identifiers in upper case, so the user is upper-cased before
			// it also becomes the schema. Null or empty input throws instead of producing a blank
			// schema.
			protected set
			{
				string upperCase;

				if (!string.IsNullOrEmpty(value))
					upperCase = value!.ToUpper();
				else
					throw new InvalidOperationException(@"Invalid user (schema) value");

				base.UserName = upperCase;
				Schema = base.UserName;

				// ReSharper disable once InvertIf
				if (Naming == null || !String.Equals(Schema, Naming.Schema, StringComparison.OrdinalIgnoreCase))
				{
					Naming = CreateDatabaseNaming(Schema, _serverVersion ?? DatabaseVersions.Oracle.V11GR1);
				}
			}
		}

		#endregion

		#region ======================================== METHODS ===========================================

		[SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities")]
		protected internal override DbConnection CreateConnection()
		{
			// A server written as host:port/service, for example "db1:1521/ORCL", splits into
			// ["db1", "1521", "ORCL"] and becomes a full TCP descriptor. Any other form is handed
			// to ODP.NET unchanged as the data source.
			if (ServerName.Contains(':') && ServerName.Contains('/'))
			{
				string[] serverParts = ServerName.Split(':', '/');

				if (serverParts.Length >= 3)
				{
					string host = serverParts[0];
					string port = serverParts[1];
					string serviceName = serverParts[2];

					string connectionString = "Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST=" + host + ")(PORT=" + port + ")))(CONNECT_DATA=(SERVICE_NAME=" + serviceName + ")));";

					connectionString += "User Id=" + UserName + ";Password=" + Password + ";";

					// Connecting as SYS requires the SYSDBA privilege, so it is added only for
					// that user name.
					if (UserName.Equals(SysUserName, StringComparison.InvariantCultureIgnoreCase))
					{
						connectionString += "DBA Privilege=" + SysDbaRoleName + ";";
					}

					if (UsePooling)
					{
						connectionString += String.Format(
							"Min Pool Size={0};Max Pool Size={1};" +
							"Incr Pool Size=5;Decr Pool Size=2;" +
							"Connection Lifetime={2};Connection Timeout={3};",
							MinPoolSize, MaxPoolSize, ConnectionLifetime, ConnectionIdleLifetime);
					}

					return new OracleConnection(connectionString);
				}
			}

			// Fallback path used when the server name is not in host:port/service form, such as a
			// TNS alias.
			return new OracleConnection(new OracleConnectionStringBuilder
			{
				DataSource = ServerName,
				UserID = UserName,
				Password = Password,
				Pooling = UsePooling,
				MinPoolSize = MinPoolSize,
				MaxPoolSize = MaxPoolSize,
				ConnectionTimeout = 600
			}.ConnectionString);
		}

		protected override void OpenConnection()
		{
			base.OpenConnection();

			// Database variables are reloaded on every open so that the system variables hold the
			// server version read below.
			Features!.ReloadDatabaseVariables(Schema);

			if (_serverVersion == null)
			{
				// Runs only while no version is known yet. Later opens reuse the stored version
				// and rebuild naming only if it is incompatible or belongs to another schema.
				_serverVersion = Version.Parse(((OracleSystemVariables)Features.SystemVariables)!.ServerVersion);
				Naming = CreateDatabaseNaming(Schema, _serverVersion);
			}
			else if (!Naming!.CompatibleWith(_serverVersion) || !String.Equals(Schema, Naming.Schema, StringComparison.OrdinalIgnoreCase))
				Naming = CreateDatabaseNaming(Schema, _serverVersion);
		}

		protected internal override DatabaseNaming CreateDatabaseNaming(string schema, Version serverVersion)
		{
			return new OracleNaming(schema, serverVersion);
		}

		/// <summary>
		/// Prefers the version text reported by the server and falls back to the naming object's
		/// platform version.
		/// </summary>
		public override string ServerVersionString => (Features.SystemVariables as OracleSystemVariables)?.ServerVersion ?? Naming.PlatformVersion.ToString();

		protected override DbDataAdapter CreateDataAdapter(DbCommand command)
		{
			return new OracleDataAdapter((OracleCommand)command);
		}

		protected internal override DbCommand CreateCommand(string query, DbParameter[] parameters, CommandType commandType)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));

			OracleCommand command = new OracleCommand(query, (OracleConnection)Connection)
			{
				CommandTimeout = CommandTimeout,
				CommandType = commandType
			};

			if (parameters != null && parameters.Length > 0)
			{
				command.Parameters.AddRange(parameters);
				// ODP.NET binds parameters by position by default. Binding by name lets the same
				// named parameter appear in any order or more than once in the SQL.
				command.BindByName = true;
			}

			return command;
		}

		public override string GetOperation(OperationType operation, ParameterTypeId type, bool? caseInsensitive = null)
		{
			switch (operation)
			{
				case OperationType.Equal:
					// For string types, Equal and NotEqual return the generic operator directly.
					// Other types reach the same generic call at the end of the method.
					if (SelroLia.DOCs.Data.ParameterTypeInfo.IsString(type))
						return OperationType.Equal.GetOperation();

					break;

				case OperationType.NotEqual:
					if (SelroLia.DOCs.Data.ParameterTypeInfo.IsString(type))
						return OperationType.NotEqual.GetOperation();

					break;

				case OperationType.MatchMask:
					return "REGEXP_LIKE";
				case OperationType.NotMatchMask:
					// Produces "NOT REGEXP_LIKE" by reusing the MatchMask case.
					return "NOT " + GetOperation(OperationType.MatchMask, type);
			}

			return operation.GetOperation();
		}

		public override Transaction CreateTransaction()
		{
			return new OracleDatabaseTransaction(this);
		}

		public override DatabaseGateway Clone()
		{
			return Clone(UserName, Password);
		}

		public override DatabaseGateway Clone(string databaseName, string databasePassword)
		{
			OracleDatabaseGateway newGateway = new OracleDatabaseGateway(this, databaseName, databasePassword);
			// Copying the current variables means the clone does not have to query them again.
			newGateway.Features.CopyDatabaseVariables(this);

			return newGateway;
		}

		public override void ClearAllPools()
		{
			OracleConnection.ClearAllPools();
		}

		public override object Execute(ExecuteType type, Query query)
		{
			return query.ExecuteOracle(type);
		}

		protected override object ExecuteScalar(DbCommand command)
		{
			object result = base.ExecuteScalar(command);

			// String scalars pass through OracleValuesManager.FromEmptyString. Any other result is
			// returned unchanged.
			return (result is string text) ? OracleValuesManager.FromEmptyString(text) : result;
		}

		protected override DbDataReader ExecuteReader(DbCommand command)
		{
			OracleCommand oracleCommand = (OracleCommand)command;
			// A value of -1 makes ODP.NET fetch complete LOB contents together with each row
			// rather than fetching them separately.
			oracleCommand.InitialLOBFetchSize = -1;
			return new DocsOracleDataReader(oracleCommand.ExecuteReader());
		}

		#endregion

		public override ParameterTypeId DefaultStringType => ParameterTypeId.NChar;

		#region ============================================ STATIC ============================================

		public static DatabaseErrorType GetErrorType(Exception exception)
		{
			// Walks the whole inner-exception chain, so an OracleException wrapped by other
			// exceptions is still recognised. Anything other than the deadlock number gives
			// Missing.
			for (; exception != null; exception = exception.InnerException)
				if (exception is OracleException oracleException)
					switch (oracleException.Number)
					{
						case _deadlockNumber:
							return DatabaseErrorType.Deadlock;
					}

			return DatabaseErrorType.Missing;
		}

		#endregion

		#region ======================================= CONSTANTS /INIT ========================================

		public const string SysUserName = "SYS";
		public const string SysDbaRoleName = "SYSDBA";

		public const string SystemDatabaseName = "system";
		public const string DefaultSchema = "SYSTEM";

		public const char EscapeSymbol = '!';

		#endregion

		#region ============================================ STATIC ============================================

		/// <summary>
		/// Static, so the first detected version is shared by every gateway and every schema in the
		/// process.
		/// </summary>
		private static Version _serverVersion;
		private const int _deadlockNumber = 60;

		#endregion
	}
}
