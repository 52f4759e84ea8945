/*
 * Wraps PostgreSQL administration: it creates, drops and duplicates databases by running SQL
 * scripts fetched from Repository, and it backs databases up or restores them by launching
 * pg_dump, psql and pg_restore as child processes. Backup and restore each fetch a command script
 * whose lines alternate between an executable path and its argument string. Each pair runs in
 * turn, its output goes to the logger collection, and a nonzero exit code aborts with an
 * exception. After a backup, a hidden 16-byte version file is written beside it; a restore reads
 * that file back so tool lookup can prefer a binary with the same major version. Only backup,
 * restore, drop and version reading use the instance's loggers; every other method is static.
 */
namespace SelroLia.DOCs.DatabaseToolkit
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Text.RegularExpressions;
	using System.Threading.Tasks;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Common.Helpers;
	using SelroLia.DOCs.Common.Log;
	using SelroLia.DOCs.Database;
	using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
	using SelroLia.DOCs.DatabaseObjects.Gateways;
	using SelroLia.DOCs.Queries;
	using SelroLia.DOCs.ServerResources.Strings;
	using Select = SelroLia.DOCs.Database.Select;
	using Repository = SelroLia.DOCs.Queries.Repository;
	using Strings = SelroLia.DOCs.ServerResources.Strings;

	public sealed class PostgreDbToolkit
	{
		/// <summary>
		/// Starts as an empty collection so that every logging call has a target, even when the
		/// constructor gets null.
		/// </summary>
		private readonly CommonLoggerCollection _executeProcessLoggers = CommonLoggerCollection.CreateEmpty();

		/// <summary>
		/// Formatted into a name|password pair and passed to CreateProcess. PostgreSQL client tools
		/// read their password from PGPASSWORD, and the -w option keeps them from prompting for
		/// one.
		/// </summary>
		private const string _pgPasswordPattern = "PGPASSWORD|{0}";
		private const string _dotExePattern = "{0}.exe";
		private const string _psqlString = "psql";
		private const string _pgDumpString = "pg_dump";
		private const string _pgRestoreString = "pg_restore";

		/// <summary>
		/// Marks chunk boundaries inside repository SQL scripts. Each chunk between separators is
		/// run as its own statement batch.
		/// </summary>
		public const string SqlSeparator = "-- ###";

		/// <summary>
		/// Name of the backup file inside the per-backup folder that PrepareBackupParameters
		/// creates; the format's extension is appended to it.
		/// </summary>
		private const string _commonBackupName = "data";
		/// <summary>
		/// Hidden file beside the backup that holds the version of the tool that made it.
		/// </summary>
		private const string _backupVersionFileName = "bak.ver";
		private const string _backupScriptFileName = "Administrative.BackupDatabase.txt";
		private const string _restoreScriptFileName = "Administrative.RestoreDatabase.txt";
		private const string _restoreNotPlainBackupFileName = "Administrative.RestoreDatabase.NotPlain.txt";
		private const string _getOpenedConnectionsScriptName = "Utilities.GetOpenedConnections";
		private const string _closeAllConnectionsScriptName = "Administrative.CloseAllConnections";
		private const string _backupTypePlainText = "p";
		private const string _backupFileExtensionPlainText = ".sql";

		/// <summary>
		/// Four 4-byte ints (major, minor, build, private) fill exactly the 16 bytes of the version
		/// file.
		/// </summary>
		private const int _versionPartsCount = 4;
		private const int _versionByteArrayLength = 16;

		/// <summary>
		/// ON_ERROR_STOP makes psql stop at the first failing statement and exit with a nonzero
		/// code, which the exit-code check in RestoreDatabase turns into an exception.
		/// </summary>
		private const string _restoreOptions = @"--set ON_ERROR_STOP=on -w -q -F p";

		/// <summary>
		/// {0} is filled with the backup format letter. The other switches tell pg_dump to include
		/// CREATE DATABASE and clean commands, to use UTF8 encoding, to include large objects and
		/// never to prompt for a password.
		/// </summary>
		private const string _backupOptions = @"-F {0} -C --clean -E UTF8 -b -w";

		public PostgreDbToolkit(CommonLoggerCollection executeProcessLoggers = null)
		{
			// A null argument keeps the empty default collection instead of clearing the field.
			if (executeProcessLoggers != null)
			{
				_executeProcessLoggers = executeProcessLoggers;
			}
		}

		#region Database methods

		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		public static bool CreateDatabase(DatabaseGateway postgresDatabase, string databaseName)
		{
			DatabaseServerType databaseServer = postgresDatabase.DatabaseServer;
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(databaseServer);

			bool createCaseInsensitiveCollation = true;

			// Each separator-delimited chunk of Setup.Database runs in a fresh session. The chunk
			// that contains CREATE DATABASE is skipped when a database with this name already
			// exists, ignoring case.
			foreach (string item in Repository.GetQuery(databaseServer, "Setup.Database", args: new[] { databaseName, postgresDatabase.Schema }).Split(SqlSeparator, StringSplitOptions.RemoveEmptyEntries))
			{
				using (var session = new DatabaseSession(postgresDatabase))
				{
					if (item.Contains("CREATE DATABASE") && DatabaseExists(databaseName, session.Database))
					{
						// Remembers that the database was already present, so the collation step
						// and the true return value are kept for databases this call created.
						createCaseInsensitiveCollation = false;
						continue;
					}

					string preprocessedSql = session.Database.
						Preprocessor.PreprocessSql(item);

					session.Database.ExecuteNonQuery(preprocessedSql, 300);
				}
			}

			// The follow-up script runs against a clone of the gateway pointed at the new
			// database, not at the one used to create it.
			string sql = Repository.GetQuery(databaseServer, "Setup.DatabaseAfterCreate", args: new[] { databaseName, postgresDatabase.Schema, postgresDatabase.Password });

			using (DatabaseGateway gateway = postgresDatabase.Clone(databaseName))
			{
				SqlHelper.ExecuteSqlScript(gateway, sql);

				if (createCaseInsensitiveCollation)
				{
					using (var session = new DatabaseSession(gateway))
					{
						CreateCaseInsensitiveCollation(gateway);
					}
				}

				using (var session = new DatabaseSession(gateway))
				{
					// Both extensions use IF NOT EXISTS, so they run for existing databases too
					// without failing on a repeat call.
					CreatePgCryptoExtension(gateway);
					CreateTableFuncExtension(gateway);
				}
			}

			// Returns false only when a CREATE DATABASE chunk was skipped because the database
			// existed. A script with no such chunk returns true.
			return createCaseInsensitiveCollation;
		}

		/// <summary>
		/// Updates the given BackupParameters in place by copying its four fields through the ref
		/// overload and writing the results back.
		/// </summary>
		public static void PrepareBackupParameters(DatabaseGateway gateway, BackupParameters backupParameters)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(gateway);
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			if (backupParameters == null)
			{
				throw new ArgumentNullException(nameof(backupParameters));
			}

			string databaseName = backupParameters.DatabaseName;
			string backupFolder = backupParameters.Path;
			string backupFormat = backupParameters.BackupFormat;
			string backupName = backupParameters.Name;

			PrepareBackupParameters(gateway, ref databaseName, ref backupFolder, ref backupName, ref backupFormat);

			backupParameters.DatabaseName = databaseName;
			backupParameters.Path = backupFolder;
			backupParameters.BackupFormat = backupFormat;
			backupParameters.Name = backupName;
		}

		public static void PrepareBackupParameters(DatabaseGateway gateway, ref string databaseName,
			ref string backupFolder, ref string backupName, ref string backupFormat)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(gateway);
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			// Defaults: plain format, the gateway's own database, and the system temp folder.
			if (string.IsNullOrEmpty(backupFormat))
			{
				backupFormat = _backupTypePlainText;
			}

			if (string.IsNullOrEmpty(databaseName))
			{
				databaseName = gateway.DatabaseName;
			}

			if (string.IsNullOrEmpty(backupFolder))
			{
				backupFolder = Path.GetTempPath();
			}

			// When a backup name is given, each backup gets its own folder. For example, folder
			// C:\Backups, name nightly.sql and format c give folder C:\Backups\nightly and name
			// C:\Backups\nightly\data.custom.
			if (!string.IsNullOrEmpty(backupName))
			{
				string path = Path.GetFileNameWithoutExtension(backupName);

				// On a failed parse, backupType holds the enum's zero value, so which branch runs
				// depends on how PostgreSqlBackupType is numbered. Any value outside p, c, d and t
				// throws.
				Enum.TryParse(backupFormat, out PostgreSqlBackupType backupType);

				string backupFormatExtension;
				switch (backupType)
				{
					case PostgreSqlBackupType.p:
						backupFormatExtension = _backupFileExtensionPlainText;
						break;
					case PostgreSqlBackupType.c:
						backupFormatExtension = ".custom";
						break;
					case PostgreSqlBackupType.d:
						// Directory-format output is a folder, so it gets no extension.
						backupFormatExtension = string.Empty;
						break;
					case PostgreSqlBackupType.t:
						backupFormatExtension = ".tar";
						break;
					default:
						throw new InvalidOperationException("backupType is invalid");
				}

				backupFolder = Path.Combine(backupFolder, path);

				if (!Directory.Exists(backupFolder))
				{
					Directory.CreateDirectory(backupFolder);
				}


				backupName = Path.Combine(backupFolder, _commonBackupName + backupFormatExtension);
			}

			// Runs whether or not a name was given, so callers always get a folder path that ends
			// in a separator.
			backupFolder = PathHelper.PathAddBackslash(backupFolder);
		}

		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		public void BackupDatabase(DatabaseGateway gateway, string databaseName, string homeFolder,
			string toolsFolder, string backupFolder, string backupFileName, string backupTypeAsString = _backupTypePlainText)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			_ = Enum.TryParse(backupTypeAsString, out PostgreSqlBackupType backupType);

			// The server's version string picks a pg_dump with a matching major version from the
			// home or tools folder.
			string pgDumpFullName = GetPgDumpFullPath(homeFolder, toolsFolder, gateway.ServerVersionString);
			string[] parameters = Repository.GetFile(gateway.DatabaseServer, _backupScriptFileName,
				pgDumpFullName, gateway.ServerName, gateway.Port, gateway.UserName,
				string.Format(_backupOptions, backupTypeAsString),
                "\"" + Path.Combine(backupFolder, backupFileName) + "\"",
				databaseName).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

			if (parameters.Length < 2)
			{
				throw new InvalidOperationException(string.Format(Strings.Texts.PostgreBackupRestoreScriptFileHasInvalidFormat, _backupScriptFileName));
			}

			string filename = parameters[0];
			string arguments = parameters[1];

			_executeProcessLoggers.WriteMessageToLoggers(Strings.Texts.BackupDatabase + ": " + filename + " " + arguments);

			bool processStarted = false;
			int processExitCode = 0;
			// Carries the password to the child process instead of putting it on the logged
			// command line.
			string pgPassword = string.Format(_pgPasswordPattern, gateway.Password);
			using (Process backupProcess = ProcessStartExtensions.CreateProcess(filename, arguments, true, ProcessWindowStyle.Normal, true, true, false, pgPassword))
			{
				// The process runs on a pool thread while this thread blocks on Wait. An exception
				// thrown inside is logged and then rethrown, surfacing from Wait wrapped in an
				// AggregateException.
				Task.Run(() =>
				{
					try
					{
						backupProcess.OutputDataReceived += _executeProcessLoggers.ProcessOutputHandler;
						backupProcess.ErrorDataReceived += _executeProcessLoggers.ProcessOutputHandler;

						// processStarted and processExitCode are captured by the lambda and read
						// only after Wait returns.
						processStarted = backupProcess.Start();

						backupProcess.BeginOutputReadLine();
						backupProcess.BeginErrorReadLine();

						backupProcess.WaitForExit();
						processExitCode = backupProcess.ExitCode;
					}
					catch (Exception exc)
					{
						_executeProcessLoggers.WriteMessageToLoggers(exc.ToString());
						throw;
					}
					finally
					{
						// Detaching in finally keeps the shared logger handlers from staying
						// attached to a disposed process.
						backupProcess.OutputDataReceived -= _executeProcessLoggers.ProcessOutputHandler;
						backupProcess.ErrorDataReceived -= _executeProcessLoggers.ProcessOutputHandler;
					}

				}).Wait();
			}

			// A process that did not start, or any nonzero exit code, counts as failure, and then
			// no version file is written.
			if (!processStarted || processExitCode != 0)
			{
				throw new BackupProcessException(string.Format(Strings.Texts.ExecuteProcessError, filename + " " + arguments, processExitCode));
			}

			//Создаём файл-флаг, с информацией о версии PostgreSQL-сервера, с помощью которого создаётся резервная копия
			WriteBackupVersion(backupFileName, backupType, filename, gateway.ServerVersion);
		}

		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		public void RestoreDatabase(DatabaseGateway gateway, string databaseName, string homeFolder, string toolsFolder,
			 string backupFileName, string backupTypeAsString = _backupTypePlainText)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(gateway);
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			if (!Directory.Exists(toolsFolder))
			{
				throw new InvalidOperationException("RestoreDatabase: toolsFolder not exist");
			}

			_ = Enum.TryParse(backupTypeAsString, out PostgreSqlBackupType backupType);

			// Plain backups restore through the psql script and every other format through the
			// not-plain script; scriptName is used only in the format error message.
			string scriptName = backupType == PostgreSqlBackupType.p ? _restoreScriptFileName : _restoreNotPlainBackupFileName;

			// Number of script lines to run as filename/argument pairs. The not-plain script needs
			// six lines, which is three commands run in order.
			int length = 2;

			// Pooled connections are released before the external tools work on the database.
			gateway.ClearAllPools();

			string absoluteFileName = '"' + backupFileName + '"';

			// An empty version, when the version file is missing or unreadable, makes the tool
			// lookup accept the server's binaries without a version check.
			string backupVersion = GetBackupVersion(backupFileName, backupType);
			string psqlFullName = GetPsqlFullPath(homeFolder, toolsFolder, backupVersion);
			string pgRestoreFullName = GetPgRestoreFullPath(homeFolder, toolsFolder, backupVersion);

			string[] parameters;

			if (backupType != PostgreSqlBackupType.p)
			{
				parameters = Repository.GetFile(DatabaseServerType.PostgreSql, _restoreNotPlainBackupFileName,
					psqlFullName, gateway.ServerName, gateway.Port, pgRestoreFullName,
					databaseName, backupTypeAsString, absoluteFileName)
					.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

				length = 6;
			}
			else
			{
				parameters = Repository.GetFile(DatabaseServerType.PostgreSql, _restoreScriptFileName,
					psqlFullName, gateway.ServerName, gateway.Port, gateway.UserName, _restoreOptions, absoluteFileName)
					.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			}

			if (parameters.Length < length)
			{
				throw new InvalidOperationException(string.Format(Strings.Texts.PostgreBackupRestoreScriptFileHasInvalidFormat, scriptName));
			}

			// Steps by two over the first length lines. Each pair runs to completion before the
			// next, and the first failure stops the sequence.
			for (int i = 0; i < length; i += 2)
			{
				var filename = parameters[i];
				var arguments = parameters[i + 1];

				_executeProcessLoggers.WriteMessageToLoggers(Strings.Texts.RestoringDatabaseBackup + ": " + filename + " " + arguments);

				bool processStarted = false;
				int processExitCode = 0;
				string pgPassword = string.Format(_pgPasswordPattern, gateway.Password);
				using (Process backupProcess = ProcessStartExtensions.CreateProcess(filename, arguments, true, ProcessWindowStyle.Normal, true, true, false, pgPassword))
				{
					Task.Run(() =>
					{
						try
						{
							backupProcess.OutputDataReceived += _executeProcessLoggers.ProcessOutputHandler;
							backupProcess.ErrorDataReceived += _executeProcessLoggers.ProcessOutputHandler;

							processStarted = backupProcess.Start();

							backupProcess.BeginOutputReadLine();
							backupProcess.BeginErrorReadLine();

							backupProcess.WaitForExit();
							processExitCode = backupProcess.ExitCode;
						}
						catch (Exception exc)
						{
							_executeProcessLoggers.WriteMessageToLoggers(exc.ToString());
							throw;
						}
						finally
						{
							backupProcess.OutputDataReceived -= _executeProcessLoggers.ProcessOutputHandler;
							backupProcess.ErrorDataReceived -= _executeProcessLoggers.ProcessOutputHandler;
						}

					}).Wait();
				}

				if (!processStarted || processExitCode != 0)
				{
					// Unlike a failed backup, a failed restore step throws
					// InvalidOperationException.
					throw new InvalidOperationException(string.Format(Strings.Texts.ExecuteProcessError, filename + " " + arguments, processExitCode));
				}
			}
		}

		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		public bool DropDatabase(DatabaseGateway postgresDatabase, string databaseName)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(postgresDatabase.DatabaseServer);

			if (string.IsNullOrWhiteSpace(databaseName))
			{
				throw new ArgumentNullException(nameof(databaseName));
			}

			_executeProcessLoggers.WriteMessageToLoggers(string.Format(Strings.Texts.DropDatabase, databaseName));

			// The existence check runs in its own short session. An absent database counts as
			// success, and the drop script is not fetched.
			using (postgresDatabase.CreateSession())
			{
				if (!DatabaseExists(databaseName, postgresDatabase))
				{
					return true;
				}
			}

			// Each chunk of Setup.DropDatabase runs in a separate session with the long-operation
			// timeout. Every path that returns gives true; failures surface as exceptions.
			foreach (string item in Repository.GetQuery(postgresDatabase.DatabaseServer, "Setup.DropDatabase", args: databaseName).Split(SqlSeparator, StringSplitOptions.RemoveEmptyEntries))
			{
				using (postgresDatabase.CreateSession())
				{
					string preprocessedSql = postgresDatabase.Preprocessor.PreprocessSql(item);

					postgresDatabase.ExecuteNonQuery(preprocessedSql, Timeouts.LongOperationTimeout);
				}
			}

			return true;
		}

		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		public static void DuplicateDatabase(DatabaseGateway gateway, string newDatabaseName)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(gateway, nameof(gateway));
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			if (string.IsNullOrEmpty(newDatabaseName))
			{
				throw new ArgumentNullException(nameof(newDatabaseName));
			}

			// A copy under the same name, compared case-insensitively, would drop the source
			// itself in the DROP step below.
			if (string.Equals(gateway.DatabaseName, newDatabaseName, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException($"{nameof(DuplicateDatabase)}('{gateway.DatabaseName}', '{newDatabaseName}')");
			}

			// Doubling embedded double quotes lets the names sit inside quoted identifiers.
			string quotedNewDatabaseName = newDatabaseName.Replace("\"", "\"\"");
			string quotedTemplateName = gateway.DatabaseName?.Replace("\"", "\"\"");

			// Works through a clone connected to the postgres database, with CommandTimeout fixed
			// at 72000 for the block, because neither the source nor the target can be the current
			// database here.
			using (var superGateway = gateway.Clone("postgres"))
			using (new FixValue<int>(superGateway, nameof(superGateway.CommandTimeout), 72000))
			using (superGateway.CreateSession())
			{
				// CREATE DATABASE WITH TEMPLATE fails while other sessions are connected to the
				// template, so connections to the source are closed first. Any existing target is
				// then dropped and replaced.
				superGateway.ExecuteNonQuery(GetCloseAllConnectionsScript(gateway.DatabaseName));
				superGateway.ExecuteNonQuery("DROP DATABASE IF EXISTS \"" + quotedNewDatabaseName + "\"");
				superGateway.ExecuteNonQuery("CREATE DATABASE \"" + quotedNewDatabaseName + "\" WITH TEMPLATE \"" + quotedTemplateName + "\";");
			}
		}

		public static bool DatabaseExists(string databaseName, DatabaseGateway databaseGateway)
		{
			// Matches by lower() on both sides, so MyDb finds mydb. Single quotes in the name are
			// doubled to keep the literal intact.
			string sql = "select datname from pg_database where lower(datname) = lower('" + databaseName?.Replace("'", "''") + "')";
			object findedDbName = databaseGateway.ExecuteScalar(sql);

			// True when a matching row exists.
			return findedDbName != null;
		}

		public static string GetPgDumpFullPath(string serverHomeFolder, string toolsFolder,
			string backupVersion, bool throwException = true)
		{
			// On Unix the tool name is bare; elsewhere .exe is appended. All three path getters
			// share GetPgFileActualPath.
			return GetPgFileActualPath(serverHomeFolder, toolsFolder,
				(Environment.OSVersion.Platform == PlatformID.Unix ? _pgDumpString : string.Format(_dotExePattern, _pgDumpString)),
				backupVersion, throwException);
		}

		public static string GetPsqlFullPath(string serverHomeFolder, string toolsFolder,
			string backupVersion, bool throwException = true)
		{
			return GetPgFileActualPath(serverHomeFolder, toolsFolder,
				(Environment.OSVersion.Platform == PlatformID.Unix ? _psqlString : string.Format(_dotExePattern, _psqlString)),
				backupVersion, throwException);
		}

		public static string GetPgRestoreFullPath(string serverHomeFolder, string toolsFolder,
			string backupVersion, bool throwException = true)
		{
			return GetPgFileActualPath(serverHomeFolder, toolsFolder,
				(Environment.OSVersion.Platform == PlatformID.Unix ? _pgRestoreString : string.Format(_dotExePattern, _pgRestoreString)),
				backupVersion, throwException);
		}

		public static IEnumerable<OpenedConnectionsInfo> GetOpenedConnections(string server, int port, string password, string databaseName)
		{
			List<OpenedConnectionsInfo> openedConnectionsInfos = new List<OpenedConnectionsInfo>();

			// Connects with the fixed name postgres in both string arguments, regardless of the
			// database being inspected.
			using (DatabaseGateway database = DatabaseGateway.Create(DatabaseServerType.PostgreSql, server, "postgres", password, "postgres", port))
			{
				string sql = Repository.GetQuery(DatabaseServerType.PostgreSql, _getOpenedConnectionsScriptName, args: databaseName);
				using (database.CreateSession())
				using (System.Data.Common.DbDataReader reader = database.ExecuteReader(sql))
				{
					// Each row must supply three strings, a boolean and an int, in that column
					// order. The list is filled before returning, so the reader and connection are
					// closed by then.
					while (reader.Read())
					{
						openedConnectionsInfos.Add(new OpenedConnectionsInfo(
							ValuesHelper.GetStringValue(reader[0]), ValuesHelper.GetStringValue(reader[1]),
						    ValuesHelper.GetStringValue(reader[2]), ValuesHelper.GetBooleanValue(reader[3]),
						    ValuesHelper.GetInt32Value(reader[4])));
					}
				}
			}

			return openedConnectionsInfos;
		}

		public static void CloseAllConnections(string server, int port, string password, string databaseName)
		{
			using (DatabaseGateway database = DatabaseGateway.Create(DatabaseServerType.PostgreSql, server, "postgres", password, "postgres", port))
			{
				using (database.CreateSession())
				{
					database.ExecuteNonQuery(GetCloseAllConnectionsScript(databaseName));
				}
			}
		}

		private static string GetCloseAllConnectionsScript(string databaseName)
		{
			return Repository.GetQuery(DatabaseServerType.PostgreSql, _closeAllConnectionsScriptName, args: databaseName);
		}

		/// <summary>
		/// Resolves a client tool from the server folder first and then the tools folder. The
		/// server copy wins outright when no backup version is known or its major version matches.
		/// </summary>
		private static string GetPgFileActualPath(string serverHomeFolder, string toolsFolder,
			string fileName, string backupVersion, bool throwException = true)
		{
			string serverPath = GetPgFilePath(serverHomeFolder, fileName);

			if (!serverPath.IsEmpty())
			{
				if (backupVersion.IsEmpty() || IsVersionsEqual(serverPath, backupVersion))
				{
					return serverPath;
				}
			}

			string toolsPath = GetPgFilePath(toolsFolder, fileName);

			// Only when neither folder has the tool does this throw; a server tool with a
			// mismatched version is used only when the tools folder has no copy.
			if (toolsPath.IsEmpty() && !serverPath.IsEmpty())
			{
				return serverPath;
			}

			// With throwException false and no copy found anywhere, the empty toolsPath is
			// returned.
			if ((serverPath.IsEmpty() && toolsPath.IsEmpty()) && throwException)
			{
				if (CurrentOperatingSystem.IsLinux())
				{
					throw new ArgumentException(string.Format(Strings.Texts.UtilityNotFoundOnLinux, fileName));
				}
				else
				{
					throw new FileNotFoundException("'" + Path.Combine(serverHomeFolder, fileName) + " " + Environment.NewLine + " " +
															Path.Combine(toolsFolder, fileName) + "' not found");
				}
			}

			return toolsPath;
		}

		/// <summary>
		/// Runs the tool with --version and compares the first run of digits ending in a dot. For
		/// example, output "psql (PostgreSQL) 12.4" and backup version "12.4" both give "12.", so
		/// they are equal.
		/// </summary>
		private static bool IsVersionsEqual(string fileName, string backupVersion)
		{
			if (fileName.IsEmpty() || backupVersion.IsEmpty())
			{
				return false;
			}

			using (Process cmd = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					FileName = fileName,
					Arguments = "--version",
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Normal
				}
			})
			{
				cmd.Start();

				// Standard output is read to its end before WaitForExit, so the wait cannot block
				// on a full output pipe.
				string output = cmd.StandardOutput.ReadToEnd();

				cmd.WaitForExit();

				Regex regex = new Regex("[0-9]+\\.");
				var matchFile = regex.Match(output);
				var matchBackup = regex.Match(backupVersion);
				if (matchFile.Success && matchBackup.Success)
				{
					return matchFile.Value == matchBackup.Value;
				}

				return false;
			}
		}

		/// <summary>
		/// A folder is searched first in its bin subfolder, then at its top level. An empty folder
		/// means the application's base directory, with no bin lookup. A missing file returns an
		/// empty string.
		/// </summary>
		private static string GetPgFilePath(string folderName, string fileName)
		{
			string fullFileName;

			if (string.IsNullOrEmpty(folderName))
			{
				fullFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
			}
			else
			{
				fullFileName = Path.Combine(folderName, "bin", fileName);
				if (!File.Exists(fullFileName))
				{
					fullFileName = Path.Combine(folderName, fileName);
				}
			}

			if (!File.Exists(fullFileName))
			{
				return string.Empty;
			}

			return fullFileName;
		}

		private string GetBackupVersion(string backupFileFullName, PostgreSqlBackupType backupType)
		{
			// The version file is expected in the same directory as the backup file.
			string backupVersionFileName = Path.Combine(Path.GetDirectoryName(backupFileFullName), _backupVersionFileName);

			try
			{
				int[] backupParts = new int[_versionPartsCount];

				using (var backupInfoFile = File.Open(backupVersionFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				{
					// The first 16 bytes are copied into the four ints in the machine's byte
					// order, mirroring WriteBackupVersion.
					Buffer.BlockCopy(backupInfoFile.ReadExactly(_versionByteArrayLength), 0, backupParts, 0, _versionByteArrayLength);
				}

				// Only major and minor are returned; for example, stored parts {12, 4, 0, 0} give
				// "12.4".
				return $"{backupParts[0]}.{backupParts[1]}";
			}
			catch (Exception)
			{
				// Any failure, including a missing version file, is logged rather than thrown, and
				// the method returns an empty version.
				_executeProcessLoggers.WriteMessageToLoggers(Strings.Texts.PostgreBackupVersionError);
			}

			return string.Empty;
		}

		private static void WriteBackupVersion(string backupFileFullName, PostgreSqlBackupType backupType, string pgDumpFullName, System.Version databaseServerVersion)
		{
			int[] backupParts;

			FileVersionInfo backupToolInfo = FileVersionInfo.GetVersionInfo(pgDumpFullName);

			// Prefers the product version from the tool's version resource, then the file version,
			// then the database server's version. When the tool carries no version resource, both
			// major parts are zero.
			if (backupToolInfo.ProductMajorPart != 0)
			{
				backupParts = new int[_versionPartsCount]
				{
					backupToolInfo.ProductMajorPart,
					backupToolInfo.ProductMinorPart,
					backupToolInfo.ProductBuildPart,
					backupToolInfo.ProductPrivatePart
				};
			}
			else if (backupToolInfo.FileMajorPart != 0)
			{
				backupParts = new int[_versionPartsCount]
				{
					backupToolInfo.FileMajorPart,
					backupToolInfo.FileMinorPart,
					backupToolInfo.FileBuildPart,
					backupToolInfo.FilePrivatePart
				};
			}
			else
			{
				// System.Version reports -1 for Build and Revision when they are undefined; only
				// parts 0 and 1 are read back.
				backupParts = new int[_versionPartsCount] { databaseServerVersion.Major, databaseServerVersion.Minor, databaseServerVersion.Build, databaseServerVersion.Revision };
			}

			byte[] bytes = new byte[_versionByteArrayLength];
			Buffer.BlockCopy(backupParts, 0, bytes, 0, _versionByteArrayLength);

			string backupVersionFileName = Path.Combine(Path.GetDirectoryName(backupFileFullName), _backupVersionFileName);
			// Opening a hidden file with FileMode.Create fails on Windows, so an earlier version
			// file is made normal before being overwritten.
			if (File.Exists(backupVersionFileName))
			{
				File.SetAttributes(backupVersionFileName, FileAttributes.Normal);
			}

			using (var stream = File.Open(backupVersionFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
			{
				stream.Write(bytes, 0, bytes.Length);
			}

			// The file is re-hidden after each write.
			File.SetAttributes(backupVersionFileName, FileAttributes.Hidden);
		}
		#endregion

		#region TDOCsDatabaseCommonMethods

		/// <summary>
		/// Создать пользовательскую нечувствительную к регистру сверку в базе данных
		/// </summary>
		public static void CreateCaseInsensitiveCollation(DatabaseGateway database)
		{
			DatabaseServerType databaseServer = database.DatabaseServer;

			if (databaseServer != DatabaseServerType.PostgreSql)
			{
				throw new InvalidOperationException(databaseServer.EnumToString());
			}

			// Servers without this feature get no collation and no error.
			if (!database.Features.IsSupported_CaseInsensitiveCollation)
			{
				return;
			}

			// An ICU nondeterministic collation at primary strength, which compares strings while
			// ignoring case and accents.
			string rawSql = "CREATE COLLATION dbo.CASE_INSENSITIVE_COLLATION (provider = icu, deterministic = false, locale = 'und-u-ks-level1')";

			// Uses the Try variant and discards its result, unlike the extension methods below,
			// which call ExecuteNonQuery.
			_ = new Select.RawQuery(database, rawSql, true).TryExecuteNonQuery();
		}

		private static void CreatePgCryptoExtension(DatabaseGateway database)
		{
			// PGCRYPTO - https://www.postgresql.org/docs/12/pgcrypto.html
			string sql = "CREATE EXTENSION IF NOT EXISTS PGCRYPTO SCHEMA " + database.Schema.RemoveParentheses();

			_ = new Select.RawQuery(database, sql, true).ExecuteNonQuery();
		}

		private static void CreateTableFuncExtension(DatabaseGateway database)
		{
			// TABLEFUNC - https://www.postgresql.org/docs/12/tablefunc.html
			string sql = "CREATE EXTENSION IF NOT EXISTS TABLEFUNC SCHEMA " + database.Schema.RemoveParentheses();

			_ = new Select.RawQuery(database, sql, true).ExecuteNonQuery();
		}

		#endregion
	}
}
