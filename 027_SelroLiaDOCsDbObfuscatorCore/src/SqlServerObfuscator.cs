using System;
using System.IO;
using System.Runtime.ExceptionServices;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorCore.Classes;
using SelroLia.DOCs.DbObfuscatorCore.Properties;
using SelroLia.DOCs.DbObfuscatorCore.QueryBuilders;

namespace SelroLia.DOCs.DbObfuscatorCore
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DbObfuscatorCore.Properties.Resources;

    /// <summary>
    /// Класс обфускации баз данных SqlServer
    /// </summary>
    internal class SqlServerObfuscator : DatabaseObfuscator
    {
        #region Construction

        /// <summary>
        /// Создает новый объект обфускатора базы данных.
        /// </summary>
        /// <param name="databaseInfo">Информация о базе данных.</param>
        /// <param name="settings">Настройки обфускации.</param>
        /// <param name="logger">Адаптер протоколирования.</param>
        /// <param name="processMessageSender">Процесс отправки сообщений.</param>
        internal SqlServerObfuscator(DatabaseInfo databaseInfo, DdoSettings settings,
            ILogger logger, IProcessMessageSender processMessageSender) :
            base(databaseInfo, settings, logger, processMessageSender)
        {
        }
        #endregion

        #region Overrides of DatabaseObfuscator

        /// <summary>
        /// Действия выполняемые перед обфускацией базы данных.
        /// </summary>
        internal override void BeforeObfuscateActions()
        {
            // The base actions run first; the install script then runs on the copy.
            base.BeforeObfuscateActions();
            InstallAssembly();
        }

        /// <summary>
        /// Действия выполняемые после обфуссирования базы данных.
        /// </summary>
        internal override void AfterObfuscateActions()
        {
            // Logs are cleaned and the install script is undone on the copy before the base
            // actions run.
            CleanLogs();
            UninstallAssembly();
            base.AfterObfuscateActions();
        }

        /// <summary>
        /// Обфускация базы данных.
        /// </summary>
        internal override void ObfuscateDatabase()
        {
            Logger.Info(Resources.ReferenceLinksProcessing);
            using (var ddoDatabase = CloneDdoDatabaseConnection())
            {
                // index is sent as the current position, with ReferencesInfo.Count as the total.
                // It advances only on the two success paths below.
                var index = 0;
                // Only the most recent failed DELETE is kept here. Earlier failures are
                // overwritten and appear only in the log.
                Exception truncateError = null;
                foreach (var reference in ReferencesInfo)
                {
                    var logMessage = $" '{reference.Caption}' ([{reference.TableName}])";
                    ProcessMessageSender.SendActionProgress(index, ReferencesInfo.Count, logMessage);
                    try
                    {
                        Logger.Info(Resources.TableProcessing + $" '{reference.TableName}' ('{reference.Caption}')");
                        // One session per table; both branches commit it before leaving.
                        using (var session = ddoDatabase.CreateSession(reference.TableName, true))
                        {
                            if (reference.TruncateOnly)
                            {
                                ProcessMessageSender.SendInfoMessage(Resources.TableContentCleanup +
                                    $" '{reference.TableName}'('{reference.Caption}') " +
                                    Resources.TruncatePlaceHolder + " " + Resources.LeaveStructure);
                                // If TRUNCATE fails, for example on a table referenced by a
                                // foreign key, a DELETE is tried instead; failures of both are
                                // logged and fail the run once all tables are processed.
                                var result = false;
                                try
                                {
                                    // TRUNCATE is attempted first; result stays false if the query
                                    // cannot be built or run.
                                    var query = TruncateQueryBuilder.Create(reference.TableName, ddoDatabase);
                                    query.ExecuteNonQuery();
                                    result = true;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex);
                                }
                                if (!result)
                                {
                                    try
                                    {
                                        var query = DeleteQueryBuilder.Create(reference.TableName, ddoDatabase);
                                        query.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(ex);
                                        truncateError = ex;
                                    }
                                }
                                // The session is committed even when both TRUNCATE and DELETE
                                // failed.
                                session.Commit();
                                // This increment is needed because continue skips the one after
                                // the using block.
                                index++;
                                // continue still runs the finally block, so progress completion is
                                // sent for truncated tables too.
                                continue;
                            }

                            using (new FixValue<int>(ddoDatabase, "CommandTimeout", 36000))
                            {
                                var query = SqlServerQueryBuilders.BuildReferenceObfuscateQuery(ddoDatabase, reference);
                                query.ExecuteNonQuery();
                                session.Commit();
                            }
                        }
                        // Not reached when the query or commit throws, so the next table is
                        // reported at the same position.
                        index++;
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                    finally
                    {
                        ProcessMessageSender.SendActionProgressComplete();
                    }
                }
                // Rethrown only after every table has been tried, so one failing table does not
                // stop the rest.
                if (truncateError != null)
                {
                    // ExceptionDispatchInfo keeps the original stack trace of the stored
                    // exception. It is thrown inside the using block, so the cloned connection is
                    // still disposed.
                    ExceptionDispatchInfo.Capture(truncateError).Throw();
                }
            }
        }
        
        /// <summary>
        /// Копирует базу данных.
        /// </summary>
        internal override void DuplicateDatabase()
        {
            Logger.Info(Resources.DatabaseCopyCreate);
            SqlServerDbToolkit.DuplicateDatabase(DatabaseInfo.Database,
                Settings.DdoDatabaseName, Settings.BackupFolder, Settings.Database.DatabaseFolder,
                Settings.DdoDatabaseName + "." + Resources.SqlServerBackupExtension);
        }

        #endregion

        /// <summary>
        /// Создание бекапа.
        /// </summary>
        internal override void BackupObfuscatedDatabase()
        {
            // If DdoDatabaseName were "Demo" and the extension resource "bak", the file would be
            // "Demo.bak" in BackupFolder.
            var backupFileName = Settings.DdoDatabaseName + "." + Resources.SqlServerBackupExtension;
            var backupFilePath = Path.Combine(Settings.BackupFolder, backupFileName);
            // backupFilePath is used only for the log line; the toolkit receives the folder and
            // the file name separately.
            Logger.Info(Resources.CreateBackupFile + ": " + backupFilePath);
            SqlServerDbToolkit.BackupDatabase(DatabaseInfo.Database, Settings.DdoDatabaseName, 
                Settings.BackupFolder, backupFileName);
        }

        /// <summary>
        /// Удаление базы данных.
        /// </summary>
        internal override void DropObfuscatedDatabase()
        {
            Logger.Info(Resources.DropObfuscatedDatabase + $" '{Settings.DdoDatabaseName}'");
            SqlServerDbToolkit.DropDatabase(DatabaseInfo.Database, Settings.DdoDatabaseName);
        }

        /// <summary>
        /// Удаление бекапа.
        /// </summary>
        internal override void DropObfuscatedBackup()
        {
            var backupFilePath = Path.Combine(Settings.BackupFolder,
                Settings.DdoDatabaseName + "." + Resources.SqlServerBackupExtension);
            Logger.Info(Resources.DropBackupFile + $": '{backupFilePath}'");
            // DatabaseInfo.Database is passed along with the path, so the drop goes through the
            // toolkit rather than through local file calls here.
            SqlServerDbToolkit.DropBackupFile(DatabaseInfo.Database, backupFilePath);
        }

        #region Методы

        /// <summary>
        /// Метод очистки логов.
        /// </summary>
        internal void CleanLogs()
        {
            using (var databaseClone = CloneDdoDatabaseConnection())
            {
                // Log cleanup is skipped when the PK column of the ParameterGroups system table is
                // not found in the copy. The check goes through the shared TableColumnsExistCache
                // instance.
                if (!TableColumnsExistCache.Instance.CheckColumnExists<SystemTables, ParameterGroups>(
                    databaseClone, SystemTables.ParameterGroups, ParameterGroups.PK, true))
                {
                    return;
                }

                Logger.Info(Resources.CleaningUpDatabaseLogs + $" '{databaseClone.DatabaseName}'");
                var query = Repository.GetQuery(Repository.ResourcesFolderName + "CleanLogs",
                    Settings.SqlServerObfuscators);
                SqlHelper.ExecuteSqlScript(databaseClone, query);
            }
        }

        /// <summary>
        /// Метод установки обфускаторов
        /// </summary>
        internal void InstallAssembly()
        {
            // Paired with UninstallAssembly, which runs the matching resource through the same
            // helper.
            ExecuteInstallationAction("InstallAssembly", Resources.InstallSqlServerObfuscators);
        }

        /// <summary>
        /// Метод удаления обфускаторов
        /// </summary>
        internal void UninstallAssembly()
        {
            ExecuteInstallationAction("UninstallAssembly", Resources.UninstallSqlServerObfuscators);
        }

        /// <summary>
        /// Действия установки и удаления обфускаторов
        /// </summary>
        private void ExecuteInstallationAction(string resourceName, string message)
        {
            // Each install or uninstall opens its own cloned connection and disposes it after the
            // script runs.
            using (var databaseClone = CloneDdoDatabaseConnection())
            {
                Logger.Info(message + $" '{databaseClone.DatabaseName}'");
                // resourceName selects the script within the repository resources folder; message
                // is used only for the log line.
                var query = Repository.GetQuery(Repository.ResourcesFolderName + resourceName, Settings.SqlServerObfuscators);
                SqlHelper.ExecuteSqlScript(databaseClone, query);
            }
        }

        #endregion
    }
}
