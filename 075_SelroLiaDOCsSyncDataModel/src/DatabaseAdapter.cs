/*
 * Defines the common adapter contract and the factory that picks an implementation from a
 * connection string. Create strips the ProxyAdapter flag from the string. It wraps the result in a
 * CsvDatabaseAdapter when the data source is an existing csv or txt file or folder. Otherwise it
 * picks SyncDatabaseAdapter or ProxyDatabaseAdapter from the requested platform and the current
 * process bitness. Each adapter parses its connection parameters lazily and caches its schema, and
 * UpdateTableAsync and Clear drop that cache so the next GetSchemaAsync reads it again.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model.Service;
using ConnectionParameters = SelroLia.DOCs.SqlMapper.Databases.ConnectionParameters;

namespace SelroLia.DOCs.SyncData.Model
{
	internal abstract class DatabaseAdapter : IDisposable
	{
		private const String _proxyAdapterKey = "ProxyAdapter";
		private ConnectionParameters _databaseParameters;
		private DatabaseInfo _schema;

		public String ConnectionString { get; protected set; }

		public Boolean CreateNewDatabase { get; }

		public Boolean AdvancedLogging { get; }

		public Boolean IsOnClientSide { get; }

		public Boolean IsProxy { get; private set; }

		/// <summary>
		/// Parsed from ConnectionString on first access and reused after that.
		/// </summary>
		public ConnectionParameters DatabaseParameters => _databaseParameters ?? (_databaseParameters = ConnectionStringParameters.ParseConnectionParameters(ConnectionString));

		protected DatabaseAdapter (String connectionString, Boolean createNewDatabase, Boolean advancedLogging, Boolean isOnClientSide)
		{
			ConnectionString = connectionString;
			CreateNewDatabase = createNewDatabase;
			AdvancedLogging = advancedLogging;
			IsOnClientSide = isOnClientSide;
		}

		protected abstract ValueTask<DatabaseInfo> ReadSchemaAsync (CancellationToken token);

		/// <summary>
		/// Reads the schema once and caches it. For a new database nothing is read, and null comes
		/// back until SetSchema supplies a schema.
		/// </summary>
		public async ValueTask<DatabaseInfo> GetSchemaAsync (CancellationToken token)
		{
			return _schema ?? (_schema = (CreateNewDatabase ? null : await ReadSchemaAsync(token).ConfigureAwait(false)));
		}

		/// <summary>
		/// Allowed only once, only for a new database and only with a non-null schema; every other
		/// call throws.
		/// </summary>
		public void SetSchema (DatabaseInfo schema)
		{
			if (_schema != null || schema == null || !CreateNewDatabase)
			{
				throw new InvalidOperationException(nameof(schema));
			}
			_schema = schema;
		}

		protected Boolean CanAddFieldBrackets { get; set; }

		public abstract ValueTask ModifyTableAsync (Table table, Int32 timeout, CancellationToken token);

		/// <summary>
		/// The cache is cleared only after the change succeeds, so the next GetSchemaAsync reloads
		/// the modified structure. If ModifyTableAsync throws, the old cache stays.
		/// </summary>
		public async ValueTask UpdateTableAsync (Table table, Int32 timeout, CancellationToken token)
		{
			await ModifyTableAsync(table, timeout, token).ConfigureAwait(false);
			_schema = null;
		}

		public void Clear ()
		{
			_schema = null;
		}

		public abstract ValueTask<DynamicDataSet> ExecuteSelectQueryAsync (TableReadSettings settings, Int32 timeout, CancellationToken token);

		public abstract ValueTask ExecuteChunkSelectQueryAsync (TableReadSettings settings, Func<DynamicDataSet, ValueTask> onPartLoaded, Int32 packetSize, Int32 timeout, CancellationToken token);

		public abstract ValueTask<Int32> ExecuteSelectScalarQueryAsync (SelectQueryOptions option, String idColumnName, Int32 timeout, CancellationToken token);

		public abstract ValueTask<Int32> ExecuteSelectScalarQueryAsync (TableInfo tableInfo, SelectQueryOptions option, String idColumnName, Int32 timeout, CancellationToken token);

		public abstract ValueTask ExecuteModifyQueryAsync (DynamicDataSet data, Int32 timeout, CancellationToken token);

		public abstract ValueTask ExecuteDeleteQueryAsync (DynamicDataSet data, Int32 timeout, CancellationToken token);

		/// <summary>
		/// With no TableName the first table is used, and LINQ First throws on an empty schema. A
		/// named table that is missing throws with the not-found text.
		/// </summary>
		protected static TableInfo GetTable (DatabaseInfo schema, SelectQueryOptions option)
		{
			String tableName = option?.TableName;
			return tableName != null ? schema.FindTable(tableName) ?? throw new InvalidOperationException(String.Format(Texts.TableNotFoundFormat, tableName)) : schema.Tables.First();
		}

		/// <summary>
		/// createNewDatabase is true only when the connection string names a file data source that
		/// exists neither as a file nor as a folder. The CSV wrapper is built only for an existing
		/// source whose extension or provider is csv or txt. Its inner adapter is created from the
		/// same connection string, already stripped of the proxy key.
		/// </summary>
		public static DatabaseAdapter Create (CommunicationMode communication, DataSerializerAlgorithm dataSerializer, String connectionString, Boolean advancedLogging = false, Boolean isOnClientSide = true, Func<String, Dictionary<String, (DataTypes, Boolean)>> getFields = null)
		{
			Boolean createNewDatabase = false;
			var proxyAdapter = ExtractProxyAdapter(ref connectionString);
			var platform = ConnectionStringParameters.ParsePlatform(connectionString);
			String path = ConnectionStringParameters.GetFileDataSource(connectionString);
			if (path != null)
			{
				createNewDatabase = !(File.Exists(path) || Directory.Exists(path));
				if (!createNewDatabase && IsCsv(connectionString, path))
				{
					var databaseConnection = CreateCore(communication, dataSerializer, connectionString, advancedLogging, isOnClientSide, createNewDatabase, proxyAdapter, platform);
					return new CsvDatabaseAdapter(connectionString, createNewDatabase, advancedLogging, isOnClientSide, databaseConnection, getFields);
				}
			}
			return CreateCore(communication, dataSerializer, connectionString, advancedLogging, isOnClientSide, createNewDatabase, proxyAdapter, platform);
		}

		private static Boolean IsCsv (String connectionString, String filePath)
		{
			if (DatabaseAdapterHelper.IsTextDatabase(ConnectionStringParameters.GetFileExtension(filePath)))
			{
				return true;
			}
			var provider = ConnectionStringParameters.GetProvider(connectionString);
			return DatabaseAdapterHelper.IsTextDatabase(provider);
		}

		/// <summary>
		/// is64Bit comes from the pointer size. With the proxy flag the result is
		/// ProxyDatabaseAdapter, with AnyCPU resolved to the current bitness. Without it, AnyCPU
		/// gives SyncDatabaseAdapter, and x32 gives Proxy in a 64-bit process and Sync in a 32-bit
		/// one. x64 gives Sync in a 64-bit process, Proxy in a 32-bit process on a 64-bit OS, and
		/// throws on a 32-bit OS. Any other platform throws.
		/// </summary>
		private static DatabaseAdapter CreateCore (CommunicationMode communication, DataSerializerAlgorithm dataSerializer, String connectionString, Boolean advancedLogging, Boolean isOnClientSide, Boolean createNewDatabase, Boolean proxyAdapter, ProcessPlatforms platform)
		{
			var is64Bit = IntPtr.Size == 8;
			if (proxyAdapter)
			{
				if (platform == ProcessPlatforms.AnyCPU)
				{
					platform = is64Bit ? ProcessPlatforms.x64 : ProcessPlatforms.x32;
				}
				return new ProxyDatabaseAdapter(communication, dataSerializer, connectionString, platform, createNewDatabase, advancedLogging, isOnClientSide);
			}
			else
			{
				if (platform == ProcessPlatforms.AnyCPU)
				{
					return new SyncDatabaseAdapter(connectionString, createNewDatabase, advancedLogging, isOnClientSide);
				}
				else
				{
					switch (platform)
					{
						case ProcessPlatforms.x32:
							if (is64Bit)
							{
								return new ProxyDatabaseAdapter(communication, dataSerializer, connectionString, platform, createNewDatabase, advancedLogging, isOnClientSide);
							}
							else
							{
								return new SyncDatabaseAdapter(connectionString, createNewDatabase, advancedLogging, isOnClientSide);
							}
						case ProcessPlatforms.x64:
							if (is64Bit)
							{
								return new SyncDatabaseAdapter(connectionString, createNewDatabase, advancedLogging, isOnClientSide);
							}
							else
							{
								if (Environment.Is64BitOperatingSystem)
								{
									return new ProxyDatabaseAdapter(communication, dataSerializer, connectionString, platform, createNewDatabase, advancedLogging, isOnClientSide);
								}
								else
								{
									throw new NotSupportedException("Unable to run x64 process");
								}
							}
						default:
							throw new NotSupportedException(platform.EnumToString());
					}
				}
			}
		}

		/// <summary>
		/// Removes the ProxyAdapter key, which DbConnectionStringBuilder matches
		/// case-insensitively, so later parsing never sees it. Returns true only when the value is
		/// the text "true" in any letter case. Without the key the string is left untouched, and
		/// null or empty input throws.
		/// </summary>
		private static Boolean ExtractProxyAdapter (ref String connectionString)
		{
			if (String.IsNullOrEmpty(connectionString))
			{
				throw new ArgumentNullException(nameof(connectionString));
			}
			DbConnectionStringBuilder dbConnectionStringBuilder = new DbConnectionStringBuilder()
			{
				ConnectionString = connectionString
			};
			if (dbConnectionStringBuilder.TryGetValue(_proxyAdapterKey, out Object value))
			{
				dbConnectionStringBuilder.Remove(_proxyAdapterKey);
				connectionString = dbConnectionStringBuilder.ConnectionString;
				return value is String v && Boolean.TrueString.Equals(v, StringComparison.OrdinalIgnoreCase);
			}
			return false;
		}

		/// <summary>
		/// Builds an in-process SyncDatabaseAdapter flagged with IsProxy; within this class nothing
		/// else sets IsProxy.
		/// </summary>
		internal static DatabaseAdapter CreateProxy (String connectionString, Boolean createNewDatabase, Boolean advancedLogging, Boolean isOnClientSide)
		{
			return new SyncDatabaseAdapter(connectionString, createNewDatabase, advancedLogging, isOnClientSide) { IsProxy = true };
		}

		/// <summary>
		/// The base holds no resources and only suppresses finalization; overrides do their own
		/// cleanup and then call it.
		/// </summary>
		public virtual void Dispose ()
		{
			GC.SuppressFinalize(this);
		}
	}
}
