/*
 * Runs SQL Server backup, restore, duplicate, create and drop operations through a
 * DatabaseGateway, and reads the file list stored in a backup. Each public operation first checks
 * that the gateway's server platform supports the method, then fills in defaults for empty names
 * and folders. It then fetches a named query template from Queries.Repository with the caller's
 * values and runs it. Most operations run on a disposable clone of the gateway inside its own
 * session. CreateDatabase and DropDatabase instead open a session on the master gateway passed in.
 * RestoreDatabase calls GetBackupItems first, so the backup's file list is read on a separate
 * connection before the restore runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Server.Common.Validators;

using SR = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public static class SqlServerDbToolkit
	{
		/// <summary>
		/// Base options for the backup template; BackupDatabase appends ", compression" to them
		/// when compression is requested.
		/// </summary>
		private const string _sqlServerBackupOptions = "checksum, noformat, init, skip, stats = 15";
		private const string _sqlServerRestoreOptions = "recovery, stats = 5";

		/// <summary>
		/// Reads one SqlServerBackupItem per row that the "GetBackupFilesList" query returns for
		/// the backup file, keeping the row order, on a clone of the gateway bound to the same
		/// database name. An empty result gives an empty list.
		/// </summary>
		[DatabasePlatformAttribute(DatabaseEngine.MSSQL)]
		public static List<SqlServerBackupItem> GetBackupItems(DatabaseGateway gateway, string backupFileName)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			string query = Queries.Repository.GetQuery(gateway.DatabaseServer, "Toolkit.BackupRestoreDrop.GetBackupFilesList", SqlValidatorMode.None, backupFileName);
			List<SqlServerBackupItem> backupItems = new List<SqlServerBackupItem>();

			// The clone and its session are disposed when the block ends, so the caller's gateway
			// connection is not used or left open.
			using (DatabaseGateway database = gateway.Clone(gateway.DatabaseName))
			using (database.CreateSession())
			{
				query = database.Preprocessor.PreprocessSql(query);
				using (DataTable databaseTable = database.ReadDataTable(query))
				{
					foreach (DataRow row in databaseTable.Rows)
					{
						SqlServerBackupItem item = new SqlServerBackupItem
						{
							LogicalName = ValuesHelper.GetStringValue(row, "LogicalName"),
							PhysicalName = ValuesHelper.GetStringValue(row, "PhysicalName"),
							Type = ValuesHelper.GetStringValue(row, "Type"),
							FileGroupName = ValuesHelper.GetStringValue(row, "FileGroupName"),
							Size = ValuesHelper.GetInt64Value(row, "Size"),
							MaxSize = ValuesHelper.GetInt64Value(row, "MaxSize"),
							FileId = ValuesHelper.GetInt64Value(row, "FileId"),
							UniqueId = ValuesHelper.GetStringValue(row, "UniqueId"),
							BackupSizeInBytes = ValuesHelper.GetInt64Value(row, "BackupSizeInBytes"),
							FileGroupId = ValuesHelper.GetInt64Value(row, "FileGroupId"),
							IsReadOnly = ValuesHelper.GetInt32Value(row, "IsReadOnly"),
							IsPresent = ValuesHelper.GetInt32Value(row, "IsPresent"),
						};
						backupItems.Add(item);
					}

				}
			}

			return backupItems;
		}

		/// <summary>
		/// Backs up databaseName, or the gateway's own database when empty, to backupFolder plus
		/// backupFileName. The folder defaults to the temp path, and the file name to
		/// "&lt;database&gt;.bak", e.g. "Sales" gives "Sales.bak".
		/// </summary>
		[DatabasePlatformAttribute(DatabaseEngine.MSSQL)]
		public static void BackupDatabase(DatabaseGateway gateway, string databaseName, string backupFolder, string backupFileName, string backupCompression = "")
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			if (String.IsNullOrEmpty(databaseName))
				databaseName = gateway.DatabaseName;

			if (String.IsNullOrEmpty(backupFolder))
				backupFolder = Path.GetTempPath();

			// The folder is created only when the server name is "localhost" or starts with this
			// machine's name, e.g. "MYPC\SQLEXPRESS" on MYPC. For any other server the folder is
			// passed on as given.
			if (gateway.ServerName.Equals("localhost", StringComparison.OrdinalIgnoreCase) || gateway.ServerName.StartsWith(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
				Directory.CreateDirectory(backupFolder);


			if (String.IsNullOrEmpty(backupFileName))
				backupFileName = databaseName + ".bak";

			// The folder is given a trailing backslash here, so the template receives the folder
			// and the file name as two separate values.
			backupFolder = PathHelper.PathAddBackslash(backupFolder);
			string options = _sqlServerBackupOptions;

			// Only the emptiness of backupCompression matters: any non-empty value adds
			// compression, and the text itself is never used.
			if (!String.IsNullOrEmpty(backupCompression))
				options = $"{_sqlServerBackupOptions}{", compression"}";

			string query = Queries.Repository.GetQuery(gateway.DatabaseServer, "Toolkit.BackupRestoreDrop.Backup", SqlValidatorMode.None, databaseName, backupFolder, backupFileName, options);

			using (DatabaseGateway database = gateway.Clone(gateway.DatabaseName))
			using (new FixValue<int>(database, "CommandTimeout", 36000, true))
			using (database.CreateSession())
			{
				query = database.Preprocessor.PreprocessSql(query);
				database.ExecuteNonQuery(query);
			}
		}


		/// <summary>
		/// Restores backupFileName into newDatabaseName, which defaults to the gateway's name plus
		/// "(COPY)", e.g. "Sales(COPY)". Every data and log file is relocated into databaseFolder.
		/// </summary>
		[DatabasePlatformAttribute(DatabaseEngine.MSSQL)]
		public static void RestoreDatabase(DatabaseGateway gateway, string newDatabaseName, string databaseFolder, string backupFileName)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			if (String.IsNullOrEmpty(newDatabaseName))
				newDatabaseName = gateway.DatabaseName + "(COPY)";

			if (String.IsNullOrEmpty(databaseFolder))
				databaseFolder = Path.GetTempPath();

			databaseFolder = PathHelper.PathAddBackslash(databaseFolder);

			// Builds one move clause per logical file, e.g. logical name "Data" with folder
			// "D:\Db\" gives move ''Data'' to ''D:\Db\Data''. The single quotes are doubled, which
			// is the SQL escape for a quote inside a string literal. The clauses are joined with
			// ", " into one template argument.
			List<string> backupItems = GetBackupItems(gateway, backupFileName)
				.ConvertAll(item => "move ''" + item.LogicalName + "'' to ''" + databaseFolder + item.LogicalName + "''");

			string query = Queries.Repository.GetQuery(gateway.DatabaseServer, "Toolkit.BackupRestoreDrop.Restore", SqlValidatorMode.None, newDatabaseName, backupFileName, _sqlServerRestoreOptions, backupItems.Join(", "));

			using (DatabaseGateway database = gateway.Clone(gateway.DatabaseName))
			using (new FixValue<int>(database, "CommandTimeout", 36000, true))
			using (database.CreateSession())
			{
				query = database.Preprocessor.PreprocessSql(query);
				database.ExecuteNonQuery(query);
			}
		}


		/// <summary>
		/// Runs the "DropBackup" template for the named file, using Timeouts.LongOperationTimeout
		/// for the clone's CommandTimeout.
		/// </summary>
		[DatabasePlatformAttribute(DatabaseEngine.MSSQL)]
		public static void DropBackupFile(DatabaseGateway gateway, string backupFileName)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			// A name that is only whitespace is rejected the same way as null or empty.
			if (String.IsNullOrWhiteSpace(backupFileName))
				throw new ArgumentNullException(nameof(backupFileName));

			string query = Queries.Repository.GetQuery(gateway.DatabaseServer, "Toolkit.BackupRestoreDrop.DropBackup", SqlValidatorMode.None, backupFileName);

			using (DatabaseGateway database = gateway.Clone(gateway.DatabaseName))
			using (new FixValue<int>(database, "CommandTimeout", Timeouts.LongOperationTimeout, true))
			using (database.CreateSession())
			{
				query = database.Preprocessor.PreprocessSql(query);
				database.ExecuteNonQuery(query);
			}
		}


		/// <summary>
		/// Copies the gateway's database to newDatabaseName in a single templated query, passing
		/// both names, both folders and the backup file name. Progress is logged to ToolkitLogger
		/// at every step.
		/// </summary>
		[DatabasePlatformAttribute(DatabaseEngine.MSSQL)]
		public static void DuplicateDatabase(DatabaseGateway gateway, string newDatabaseName, string backupFolder, string newDatabaseFolder, string backupFileName)
		{
			// The null check must come before the platform check, which reads
			// gateway.DatabaseServer.
			ArgumentsValidator.ThrowIfDatabaseIsNull(gateway, nameof(gateway));
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			if (String.IsNullOrEmpty(newDatabaseName))
				throw new ArgumentNullException(nameof(newDatabaseName));

			// The comparison ignores case, so "Sales" and "sales" count as the same name and
			// throw.
			if (String.Equals(gateway.DatabaseName, newDatabaseName, StringComparison.OrdinalIgnoreCase))
				throw new InvalidOperationException("DuplicateDatabase('" + gateway.DatabaseName + "', '" + newDatabaseName + "')");

			ToolkitLogger.NLog.Info($"[{nameof(DuplicateDatabase)}]");
			ToolkitLogger.NLog.Info($"{SR.Texts.ToolkitNewDatabaseName}: '{newDatabaseName}'");

			if (String.IsNullOrEmpty(backupFolder))
				backupFolder = Path.GetTempPath();

			if (String.IsNullOrEmpty(newDatabaseFolder))
				newDatabaseFolder = Path.GetTempPath();

			backupFolder = PathHelper.PathAddBackslash(backupFolder);
			newDatabaseFolder = PathHelper.PathAddBackslash(newDatabaseFolder);

			ToolkitLogger.NLog.Info($"{SR.Texts.ToolkitBackupFolder}: '{backupFolder}'");
			ToolkitLogger.NLog.Info($"{SR.Texts.ToolkitDatabaseFolder}: '{newDatabaseFolder}'");

			// Folders are created only when WindowsHelper treats the server as this computer. A
			// failure is logged and rethrown unchanged.
			if (WindowsHelper.IsComputerNameLocal(gateway.ServerName))
			{
				ToolkitLogger.NLog.Info(SR.Texts.ToolkitIsLocalComputer);

				try
				{
					ToolkitLogger.NLog.Info($"{SR.Texts.ToolkitTryCreateDirectory}: '{backupFolder}'");
					Directory.CreateDirectory(backupFolder);

					ToolkitLogger.NLog.Info($"{SR.Texts.ToolkitTryCreateDirectory}: '{newDatabaseFolder}'");
					Directory.CreateDirectory(newDatabaseFolder);
				}
				catch (Exception exc)
				{
					ToolkitLogger.NLog.Error(exc);
					throw;
				}
			}
			else
			{
				ToolkitLogger.NLog.Info(SR.Texts.ToolkitIsRemoteComputer);
			}

			// Unlike BackupDatabase, the default file name comes from the new database's name,
			// e.g. "SalesCopy.bak".
			if (String.IsNullOrWhiteSpace(backupFileName))
				backupFileName = newDatabaseName + ".bak";

			ToolkitLogger.NLog.Info($"{SR.Texts.ToolkitBackupFile}: '{backupFileName}'");

			string query = Queries.Repository.GetQuery(gateway.DatabaseServer, "Toolkit.BackupRestoreDrop.DuplicateDatabase", SqlValidatorMode.None, gateway.DatabaseName, newDatabaseName, backupFolder, newDatabaseFolder, backupFileName);

			using (DatabaseGateway database = gateway.Clone(gateway.DatabaseName))
			using (new FixValue<int>(database, "CommandTimeout", 72000, true))
			using (database.CreateSession())
			{
				query = database.Preprocessor.PreprocessSql(query);
				// The fully preprocessed query is logged at trace level before it runs.
				ToolkitLogger.NLog.Trace(query);
				database.ExecuteNonQuery(query);
			}
		}


		/// <summary>
		/// Creates databaseName in databaseFolder on the master gateway's own session, not on a
		/// clone. It always returns true when no exception is thrown.
		/// </summary>
		[DatabasePlatformAttribute(DatabaseEngine.MSSQL)]
		internal static bool CreateDatabase(DatabaseGateway masterDatabase, string databaseName, string databaseFolder)
		{
			// The folder is checked before the platform check runs, and then checked for
			// characters that Path.GetInvalidPathChars lists.
			if (String.IsNullOrEmpty(databaseFolder))
				throw new ArgumentNullException(nameof(databaseFolder));

			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(masterDatabase.DatabaseServer);

			char[] invalidChars = Path.GetInvalidPathChars();
			if (databaseFolder.Any(c => invalidChars.Contains(c)))
				throw new ArgumentException("Path contains forbidden chars", nameof(databaseFolder));

			using (new DatabaseSession(masterDatabase))
			{
				// Unlike the other methods, the trailing backslash is removed here, because the
				// template receives the folder and the server's DirectorySeparatorChar as separate
				// arguments.
				databaseFolder = PathHelper.PathRemoveBackslash(databaseFolder);

				if (WindowsHelper.IsComputerNameLocal(masterDatabase.ServerName) && !Directory.Exists(databaseFolder))
					Directory.CreateDirectory(databaseFolder);

				// Database variables are reloaded before the collation is read and before the
				// preprocessor variables are taken from Features.
				masterDatabase.Features.ReloadDatabaseVariables(masterDatabase.DatabaseName);
				string databaseCollation = GetDatabaseCollation(masterDatabase);
				ToolkitLogger.NLog.Info("Create database with collation={databaseCollation}", databaseCollation);

				string query = Queries.Repository.GetQuery(masterDatabase.DatabaseServer, "Setup.Database",
					SqlValidatorMode.None, StringsDatabaseHelper.PrepareString(databaseName),
					StringsDatabaseHelper.PrepareString(databaseFolder), masterDatabase.Features.SystemVariables.DirectorySeparatorChar, databaseCollation);

				// A separate Common.Preprocessor fills the template with Features' variables, with
				// DATABASE_NAME and USER_NAME set or overwritten for this database and the
				// gateway's user.
				using (Common.Preprocessor preprocessor = new Common.Preprocessor())
				{
					Dictionary<string, object> variables = masterDatabase.Features.GetPreprocessorVariables();
					variables["DATABASE_NAME"] = databaseName;
					variables["USER_NAME"] = masterDatabase.UserName;
					query = preprocessor.Preprocess(query, variables);

					masterDatabase.ExecuteScalar(query, 3600);
				}
			}


			// Waits five seconds after the session is disposed, before returning.
			System.Threading.Thread.Sleep(5 * 1000);
			return true;
		}


		/// <summary>
		/// Runs the "Drop" template in a session on the master gateway and returns true when its
		/// scalar result is zero or more.
		/// </summary>
		[DatabasePlatformAttribute(DatabaseEngine.MSSQL)]
		public static bool DropDatabase(DatabaseGateway masterDatabase, string databaseName)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(masterDatabase.DatabaseServer);

			if (String.IsNullOrWhiteSpace(databaseName))
				throw new ArgumentNullException(nameof(databaseName));

			string query = Queries.Repository.GetQuery(masterDatabase.DatabaseServer, "Toolkit.BackupRestoreDrop.Drop", SqlValidatorMode.None, databaseName);

			using (DatabaseSession session = masterDatabase.CreateSession())
			{
				query = masterDatabase.Preprocessor.PreprocessSql(query);
				// The (int) cast needs the scalar to be a boxed int; a null or any other type
				// throws here.
				int result = (int)masterDatabase.ExecuteScalar(query);
				return result >= 0;
			}
		}

		/// <summary>
		/// The server collation is always queried and logged, even when the language setting
		/// replaces it.
		/// </summary>
		[DatabasePlatformAttribute(DatabaseEngine.MSSQL)]
		private static string GetDatabaseCollation(DatabaseGateway masterDatabase)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(masterDatabase.DatabaseServer);

			string serverCollation = new RawQuery(masterDatabase, "select SERVERPROPERTY('collation')", true).ExecuteScalar<string>(false);
			ToolkitLogger.NLog.Info("SqlServer collation={serverCollation}", serverCollation);

			// append collation for all russian localized files
			if (ProductConfiguration.RegistryLanguageKeyName == "Rus")
				return "Cyrillic_General_CI_AS";

			// return server side collation otherwise
			return serverCollation;
		}
	}
}
