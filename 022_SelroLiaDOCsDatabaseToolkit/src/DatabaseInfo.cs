/*
 * Describes a database server connection and the database on it, and builds the SQL Server,
 * PostgreSQL or Oracle subclass that matches a gateway's server type. Subclasses supply the
 * platform-specific parts: creating, backing up, restoring, dropping and shrinking a database, and
 * browsing folders on the server. The base class runs the shared reads through its gateway:
 * database names, file storages, installed configurations and index rebuilds. ReadDatabaseInfoRow
 * fills DatabaseVersion, ProgramVersion and MachineName from one info row, and these values drive
 * IsDOCsDatabase, Exists and IsServerLocal. IsServerLocal then decides whether each directory and
 * drive method uses System.IO on this machine or the abstract server-side loaders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Enums;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public abstract class DatabaseInfo : DatabaseEntityNameCreator, IDisposable
	{
		/// <summary>
		/// Starts as this machine's name and is replaced by the server's name in
		/// ReadDatabaseInfoRow, so IsServerLocal is only meaningful after the info row has been
		/// read.
		/// </summary>
		public virtual string MachineName { get; internal set; } = Environment.MachineName;

		public virtual Version ProgramVersion { get; internal set; } = new ("0.0.0.0");

		#region Implementation

		/// <summary>
		/// Stores the connection settings and then builds a gateway. The kind of gateway is chosen
		/// by the Platform value that the subclass overrides.
		/// </summary>
		protected DatabaseInfo(string server, string user, string password, string databaseName = null, int port = 5432, int connectionTimeout = 600)
		{
			DatabaseName = databaseName;
			Port = port;
			ConnectionTimeout = connectionTimeout;
			Database = DatabaseGateway.Create(Platform, server, user, password, databaseName, port, connectionTimeout);
		}

		/// <summary>
		/// The base class receives a clone, so the gateway the caller passed in is not the object
		/// this instance holds.
		/// </summary>
		protected DatabaseInfo(DatabaseGateway gateway) : base(gateway.Clone())
		{
		}

		/// <summary>
		/// Rejects a null gateway first. A server type other than the three handled here throws
		/// PlatformNotSupportedException with the enum's name as its message.
		/// </summary>
		public static DatabaseInfo CreateDatabaseInfo(DatabaseGateway database)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			switch (database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					return new SqlDatabaseInfo(database);
				case DatabaseServerType.PostgreSql:
					return new PostgreSqlDatabaseInfo(database);
				case DatabaseServerType.Oracle:
					return new OracleDatabaseInfo(database);
				default:
					throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
			}
		}

		public abstract bool CreateDatabase(string folder = null);

		public abstract void BackupDatabase(BackupParameters backup, SelroLia.DOCs.Common.Log.CommonLoggerCollection executeProcessLoggers);

		public abstract void RestoreDatabase(BackupParameters backup, SelroLia.DOCs.Common.Log.CommonLoggerCollection executeProcessLoggers);

		public abstract bool DropDatabase(SelroLia.DOCs.Common.Log.CommonLoggerCollection executeProcessLoggers);

		/// <summary>
		/// Сократить размер базы до минимально возможного
		/// </summary>
		public abstract void ShrinkDatabase(string databaseName);

		public abstract DatabaseGateway CreateDatabaseGateway();

		public abstract string BackupExtension { get; }

		public abstract DatabaseServerType Platform { get; }

		/// <summary>
		/// Нужно ли перед восстановлением закрывать открытые соединения к базе
		/// </summary>
		public virtual bool NeedToCloseOpenedConnectionsBeforeRestore => false;

		public virtual string DatabaseName { get; set; }

		#region methods for network browsing

		protected abstract bool ServerDirectoryExists(string path);

		protected abstract bool CreateServerDirectory(string path);

		protected abstract void LoadServerDrives(List<string> result);

		protected abstract void LoadServerDirectories(string path, List<string> result);

		#endregion

		public virtual DatabaseGateway ServerConnection => Database;

		public virtual int Port { get; set; }

		public int ConnectionTimeout { get; set; }

		public virtual int DatabaseVersion { get; internal set; }

		/// <summary>
		/// Получить размер базы данных
		/// </summary>
		public abstract long GetDatabaseSize(string databaseName);

		/// <summary>
		/// Uses the held gateway when there is one. Otherwise it falls back to ServerConnection,
		/// which by default also returns Database, so the fallback only yields a value where a
		/// subclass overrides ServerConnection.
		/// </summary>
		public virtual string Server => Database != null ? Database.ServerName : ServerConnection?.ServerName;

		public virtual string User => Database != null ? Database.UserName : ServerConnection?.UserName;

		public virtual string Password => Database != null ? Database.Password : ServerConnection?.Password;

		/// <summary>
		/// Version 0 means neither a DOCs database nor an existing one. A negative version counts
		/// as existing but not DOCs, because Exists tests != 0 while this tests &gt; 0.
		/// </summary>
		public virtual bool IsDOCsDatabase => DatabaseVersion > 0;

		public virtual bool Exists => DatabaseVersion != 0;

		public virtual bool IsServerLocal => WindowsHelper.IsComputerNameLocal(MachineName);

		public abstract string ServerDetails { get; }

		public virtual bool IsBackupRestoreSupported => false;

		public virtual bool IsBackupRestoreProgressSupported => false;

		/// <summary>
		/// Получение информации о поддержке базой данных разных возможностей
		/// Свойства отражены в разделе Setup/Database
		/// </summary>
		public virtual string DatabaseDetails
		{
			// Opens a session, writes one line for each of the three feature flags, and returns
			// null on any exception. In that case ToString prints the heading with nothing under
			// it.
			get
			{
				try
				{
					using (new DatabaseSession(Database))
					{
						return new StringBuilder()
							.AppendLine(string.Format(Strings.Texts.DatabaseSupportingIncludeInIndexes, Database.Features.IsSupported_IncludeInIndexes.AsCheckable()))
							.AppendLine(string.Format(Strings.Texts.DatabaseSupportingAlterIfExists, Database.Features.IsSupported_AlterIfExists.AsCheckable()))
							.AppendLine(string.Format(Strings.Texts.DatabaseSupportingDropIfExists, Database.Features.IsSupported_DropIfExists.AsCheckable()))
							.ToString();
					}
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// If the gateway is still held, it reconnects in place. If not, for example after Dispose,
		/// it builds a new gateway from Server, User and Password with a fixed timeout of 600
		/// rather than the ConnectionTimeout property.
		/// </summary>
		public virtual void Reconnect()
		{
			if (Database != null)
			{
				Database.Reconnect();
			}
			else
			{
				Database = DatabaseGateway.Create(Platform, Server, User, Password, DatabaseName, Port, 600);
			}
		}

		/// <summary>
		/// DatabaseName and Port are updated only after the reconnect or create call returns. If
		/// that call throws, they keep their old values.
		/// </summary>
		public virtual void Reconnect(string server, string user, string password, string databaseName, int port = 5432)
		{
			if (Database != null)
			{
				Database.Reconnect(server, user, password, databaseName, port, 600);
			}
			else
			{
				Database = DatabaseGateway.Create(Platform, server, user, password, databaseName, port, 600);
			}
			DatabaseName = databaseName;
			Port = port;
		}

		/// <summary>
		/// Reads only the first row. If the query returns no rows, every property keeps its
		/// previous value.
		/// </summary>
		protected void ReadDatabaseInfo(DatabaseGateway database, string getInfoQuery)
		{
			using (DbDataReader reader = database.ExecuteReader(getInfoQuery))
			{
				if (reader.Read())
				{
					ReadDatabaseInfoRow(reader);
				}
			}
		}

		protected virtual void ReadDatabaseInfoRow(DbDataReader reader)
		{
			DatabaseVersion = Convert.ToInt32(reader.GetValue(0));
			if (DatabaseVersion > 0)
			{
				ProgramVersion = new Version(reader.GetString(1));
			}

			MachineName = reader.GetString(2);
		}

		public abstract void ReadParametersFromDB();

		protected abstract bool IsServerSupported();

		protected virtual void ValidateServerVersion()
		{
			if (!IsServerSupported())
			{
				throw new NotSupportedException(Strings.Texts.UnsupportedVersionOfTheDatabaseServer);
			}
		}

		public virtual int GetBackupRestoreProgress(BackupParameters backup, bool forBackup)
		{
			return 0;
		}

		public virtual List<string> GetDatabaseNames()
		{
			// Loads the query text from the repository under the current Platform and runs it on
			// ServerConnection, not on Database.
			var query = new RawQuery(ServerConnection, Queries.Repository.GetQuery(Platform, "Setup.GetDOCsDatabases"), true);
			return query.Get<List<string>>();
		}

		public virtual List<FileReferenceStorage> GetFileStorages()
		{
			// On Oracle the read goes through a new gateway from CreateDatabaseGateway; other
			// platforms reuse the held one.
			var database = DatabaseServer == DatabaseServerType.Oracle
				? CreateDatabaseGateway()
				: Database;

			var query = SelectQueryBuilder.Create(new ParameterGroupsGateway(database).GetParameterGroup(SystemParameterGroups.FileServers, true), database)
				.AddField(FileServers.Name)
				.AddField(FileServers.ServerAddress)
				.AddField(FileServers.Storage)
				.AddField(FileServers.DefaultServer)
				.AddField(SystemFields.Id);

			using (new DatabaseSession(database))
			{
				List<FileReferenceStorage> list = new();

				using (DbDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						// Columns are read by position in the order of the AddField calls above
						// (name, address, storage, default flag, Id), so reordering those calls
						// breaks this mapping.
						list.Add(new FileReferenceStorage
						{
							Name = reader.GetString(0),
							FileServerAddress = reader.GetString(1),
							FileServerStorage = reader.GetString(2),
							IsDefault = reader.GetBoolean(3),
							Id = reader.GetInt32(4),
						});
					}
				}

				return list;
			}
		}

		public List<string> GetInstalledConfigurations()
		{
			// Picks the gateway the same way as GetFileStorages: a new one on Oracle, the held one
			// elsewhere.
			var db = DatabaseServer == DatabaseServerType.Oracle
				? CreateDatabaseGateway()
				: Database;

			var selectQuery = SelectQueryBuilder.Create(SystemTables.InstalledConfigurations, db)
				.AddField(InstalledConfigurations.Name);

			// Read in its own session, as the other readers here: callers hold none.
			return selectQuery.Get<List<string>>(inSeparateSession: true);
		}

		public void RefreshAccesses() => AccessRightsCacheGateway.RefreshCache(Database);

		public void RebuildIndexes()
		{
			// Works on its own gateway, which is disposed when the method ends. Each table's
			// rebuild runs in a separate session, and an exception on one table stops the loop
			// before the remaining tables.
			using var database = CreateDatabaseGateway();
			var tables = DatabaseTablesToolkit.ReadTablesList(database, ReadTablesOptions.Default);
			foreach (var tableName in tables)
			{
				var query = RebuildTableIndexesQueryBuilder.Create(tableName.RemoveParentheses(), database);
				query.ExecuteNonQuery(inSeparateSession: true);
			}
		}

		public bool DirectoryExists(string path, bool createDirectory = false)
		{
			var result = IsServerLocal
				? Directory.Exists(path)
				: ServerDirectoryExists(path);

			// Both operands are bools, so the non-short-circuit & gives the same result as &&. The
			// folder is created only when it is missing and createDirectory is set.
			if (!result & createDirectory)
			{
				return CreateDirectory(path);
			}

			return result;
		}

		public bool CreateDirectory(string path)
		{
			// On the local machine this returns true whether the folder already existed or was
			// just created.
			if (IsServerLocal)
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}

				return true;
			}
			else
			{
				return CreateServerDirectory(path);
			}
		}

		public IEnumerable<string> GetDrives()
		{
			// Only fixed drives are listed, by their root names such as "C:\"; removable and
			// network drives are skipped.
			if (IsServerLocal)
				return DriveInfo.GetDrives()
					 .Where(drive => drive.DriveType == DriveType.Fixed)
					 .Select(drive => drive.Name);
			else
			{
				var list = new List<string>(2);
				LoadServerDrives(list);
				return list;
			}
		}

		public IEnumerable<string> GetDirectories(string path)
		{
			// Returns bare folder names, not full paths: "D:\Backups\Daily" becomes "Daily".
			if (IsServerLocal)
				return Directory.GetDirectories(path)
					.Select(dir => Path.GetFileName(dir));
			else
			{
				var list = new List<string>(2);
				LoadServerDirectories(path, list);
				return list;
			}
		}

		/// <summary>
		/// Результат выполнения запроса SqlServerQueries.ServerDrives для SQL Server
		/// </summary>
		public virtual IReadOnlyCollection<ServerDriveInfo> GetServerDrives()
		{
			// Only a local server reports its drives; for a remote server the base returns an
			// empty collection.
			if (IsServerLocal)
			{
				return LocalVolumesHelper.GetServerDrives();
			}
			else
			{
				return Array.Empty<ServerDriveInfo>();
			}
		}

		/// <summary>
		/// Возвращает список открытых соединений
		/// </summary>
		public virtual IEnumerable<OpenedConnectionsInfo> GetOpenedConnections()
		{
			// Both this and CloseAllConnections do nothing in the base class, which matches
			// NeedToCloseOpenedConnectionsBeforeRestore defaulting to false.
			return Array.Empty<OpenedConnectionsInfo>();
		}

		/// <summary>
		/// Закрывает открытые соединения к базе
		/// </summary>
		public virtual void CloseAllConnections()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clears Database after disposing it, so a later Reconnect() goes down its create branch
		/// instead of calling into a disposed gateway.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Database?.Dispose();
				Database = null;
			}
		}

		public override string ToString()
		{
			// Builds a multi-line diagnostic text. Reading DatabaseDetails here opens a database
			// session.
			return new StringBuilder()
				.AppendLine()
				.AppendLine($"Platform: {Platform}")
				.AppendLine("ServerDetails:\r\n" + ServerDetails)
				.AppendLine("DatabaseDetails:\r\n" + DatabaseDetails)
				.AppendLine($"DatabaseVersion:\r\n{DatabaseVersion}")
				.ToString();
		}

		public abstract bool GatherStatistics(BackupParameters backup);

		#endregion

		/// <summary>
		/// Определяет, можно ли создать резервную копию данных базы,
		/// с учетом свойств базы и модели данных
		/// </summary>
		/// <param name="backup">Параметры резервного копирования</param>
		/// <param name="reason">В случае, если резервную копию создавать не поддерживается, содержит причину</param>
		/// <returns>Признак того, можно ли создать резервную копию данных</returns>
		public abstract bool CanCreateBackup(BackupParameters backup, out string reason);
	}
}
