using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.ExceptionServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbConverter.Commons;
using SelroLia.DOCs.DbObfuscatorCore.Classes;
using SelroLia.DOCs.DbObfuscatorCore.Enums;
using SelroLia.DOCs.DbObfuscatorCore.Helpers;
using SelroLia.DOCs.DbObfuscatorCore.QueryBuilders;
using SelroLia.DOCs.DbObfuscatorCore.ValuesObfuscators;
using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.DbObfuscatorCore
{
    /// <summary>
    /// Абстрактный класс, описывающий обфусцирование БД
    /// </summary>
    internal abstract class DatabaseObfuscator : IDisposable
    {
        /// <summary>
        /// Скопировать БД
        /// </summary>
        internal abstract void DuplicateDatabase();

        /// <summary>
        /// Удалить обфусцированную БД
        /// </summary>
        internal virtual void DropObfuscatedDatabase()
        {
            // The base version only logs a warning and changes nothing, so the pipeline continues;
            // a subclass that can drop the database overrides this.
            Logger.Warn(Properties.Resources.DropObfuscatedDatabase + " " + Properties.Resources.NotsupportedForCurrentPlatform);
        }

        /// <summary>
        /// Удалить резервную копию обфусцированной БД
        /// </summary>
        internal virtual void DropObfuscatedBackup()
        {
            // Like the drop above, the base version only warns, and the step still reports as
            // finished because no exception is thrown.
            Logger.Warn(Properties.Resources.DropObfuscateDatabaseBackup + " " + Properties.Resources.NotsupportedForCurrentPlatform);
        }

        /// <summary>
        /// Создать резервную копию обфусцированной БД
        /// </summary>
        internal virtual void BackupObfuscatedDatabase()
        {
            // The base version makes no backup and only warns; subclasses that can make one
            // override this.
            Logger.Warn(Properties.Resources.CreateObfuscateDatabaseBackup + " " + Properties.Resources.NotsupportedForCurrentPlatform);
        }

        /// <summary>
        /// Логгер
        /// </summary>
        protected global::NLog.ILogger Logger { get; private set; }

        /// <summary>
        /// Отправитель сообщений о ходе обфусцирования в клиентский процесс.
        /// </summary>
        protected IProcessMessageSender ProcessMessageSender { get; private set; }

        /// <summary>
        /// Список ссылок на объекты в БД, которые способны хранить в себе или обращаться к защищенной информации
        /// </summary>
        internal List<ReferenceInfo> ReferencesInfo { get; set; }

        /// <summary>
        /// Информация о БД
        /// </summary>
        internal DatabaseInfo DatabaseInfo { get; private set; }

        /// <summary>
        /// Настройки обфусцирования БД
        /// </summary>
        internal DdoSettings Settings { get; private set; }

        /// <summary>
        /// Обфусцирующие преобразователи над текстом
        /// </summary>
        internal RawValuesObfuscator ValuesObfuscator { get; } = new RawValuesObfuscator();

        /// <summary>
        /// All four arguments are required and each null is rejected with ArgumentNullException.
        /// ReferencesInfo stays unset until LoadReferencesInfo runs.
        /// </summary>
        internal DatabaseObfuscator(DatabaseInfo databaseInfo, DdoSettings settings, global::NLog.ILogger logger, IProcessMessageSender processMessageSender)
        {
            if (databaseInfo == null)
            {
                throw new ArgumentNullException("databaseInfo");
            }

            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            if (processMessageSender == null)
            {
                throw new ArgumentNullException("processMessageSender");
            }

            DatabaseInfo = databaseInfo;
            Settings = settings;
            Logger = logger;
            ProcessMessageSender = processMessageSender;
        }

        /// <summary>
        /// Обфусцирует копию БД
        /// </summary>
        internal virtual void ObfuscateDatabase()
        {
            // ReferencesInfo must already be loaded; a null list makes the foreach below throw
            // before any table is touched, because the loop itself is outside the per-table try.
            Logger.Info(Properties.Resources.ReferenceLinksProcessing);

            // One connection to the copy is used for the whole run and for reading every table; it
            // is disposed after the last table.
            using (DatabaseGateway ddoDatabase = CloneDdoDatabaseConnection())
            {
                // Used for progress only. It advances when a table finishes normally or on the
                // truncate path, but not when an exception reaches the per-table catch.
                int tableIndex = 0;
                // Only the last table whose truncate and delete both failed is kept here; it is
                // rethrown after all tables so one such table does not stop the others.
                Exception truncateError = null;
                // Цикл по таблицам/полям
                foreach (ReferenceInfo reference in ReferencesInfo)
                {
                    // For a reference with caption Clients and table CLIENTS this gives "
                    // 'Clients' ([CLIENTS])".
                    var tableReport = " '" + reference.Caption + "' ([" + reference.TableName + "])";
                    // The index is sent before the table is processed, so the third of ten tables
                    // reports 2 of 10.
                    ProcessMessageSender.SendActionProgress(tableIndex, ReferencesInfo.Count, tableReport);
                    string tableName = reference.TableName;
                    // Any other exception for this table is logged in the catch below and the loop
                    // moves on; the finally always closes the progress action for the table.
                    try
                    {
                        ProcessMessageSender.SendInfoMessage(Properties.Resources.TableProcessing + " '" + tableName + "' ('" + reference.Caption + "')");

                        // Открываем сессию, транзакция должна быть одна на все строки в таблице
                        using (DatabaseSession session = ddoDatabase.CreateSession())
                        {
                            // Иначе при обфусцировании больших баз команды на 1000+ строк будут обрываться по таймаут-ошибке
                            using (new FixValue<int>(ddoDatabase, "CommandTimeout", (int)TimeSpan.FromHours(10).TotalSeconds))
                            {
                                // On Oracle and PostgreSQL (whose connection runs one command at
                                // a time) a second connection is opened for every write
                                // (truncate, delete, sequence reset, row updates), while the
                                // reader below always stays on ddoDatabase. On SQL Server this
                                // is null, and every `?? ddoDatabase` sends the writes through the
                                // same connection as the reader.
                                using (DatabaseGateway servicingDdoDatabase = ddoDatabase.DatabaseServer != DatabaseServerType.SqlServer ? CloneDdoDatabaseConnection() : null)
                                {
                                    if (reference.TruncateOnly)
                                    {
                                        var logMsg = Properties.Resources.TableContentCleanup + "'" + tableName + "' ('" + reference.Caption + "') " + Properties.Resources.TruncatePlaceHolder + " " + Properties.Resources.LeaveStructure;
                                        Logger.Info(logMsg);

                                        // On SQL Server there is no second connection, so the
                                        // table session is reused for the writes.
                                        using (DatabaseSession servicingSession = (servicingDdoDatabase?.CreateSession()) ?? session)
                                        {
                                            bool truncateSuccess = false;
                                            try
                                            {
                                                // Truncate is tried first; if it throws, the error
                                                // is logged and the rows are deleted instead.
                                                var tb = TruncateQueryBuilder.Create(tableName, servicingDdoDatabase ?? ddoDatabase);
                                                tb.ExecuteNonQuery();
                                                truncateSuccess = true;
                                            }
                                            catch (Exception ex)
                                            {
                                                // Отчищать не удалось, пробуем удалить записи
                                                Logger.Error(logMsg);
                                                Logger.Error(ex);
                                            }

                                            if (!truncateSuccess)
                                            {
                                                try
                                                {
                                                    // Fallback when truncate failed. If the delete also
                                                    // throws, the error is logged and kept for the
                                                    // rethrow after the loop.
                                                    var db = DeleteQueryBuilder.Create(tableName, servicingDdoDatabase ?? ddoDatabase);
                                                    db.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Error(logMsg);
                                                    Logger.Error(ex);
                                                    truncateError = ex;
                                                }
                                            }

                                            // The table session is committed whatever the outcome
                                            // of truncate or delete. A failure of both is logged
                                            // and fails the run once all tables are processed.
                                            if (servicingSession != session)
                                            {
                                                // The servicing session is committed on its own only
                                                // when it is a separate one; when it is the table
                                                // session, the commit on the next line covers it.
                                                servicingSession.Commit();
                                            }
                                            session.Commit();
                                            // The continue skips the increment at the end of the
                                            // normal path, so the index is advanced here.
                                            tableIndex++;
                                            continue;
                                        }
                                    }

                                    // The table's sequence is reset before its rows are rewritten,
                                    // on the write connection.
                                    if (Settings.RebuildSequences)
                                    {
                                        // необходимо сбросить основной секвенер таблицы, иначе тестовые БД получают пост-миграционные номера больше 1000 и вводят новые записи с номерами в 2000+
                                        Logger.Info(Properties.Resources.RebuildTableSequence + " '" + tableName + "' ('" + reference.Caption + "')");
                                        SequencesManager.ResetTableSequence(servicingDdoDatabase ?? ddoDatabase, tableName, false);
                                    }

                                    // Селект для чтения строк таблицы
                                    SelectQueryBuilder selectBuilder = CommonQueryBuilders.BuildSelectObfuscatedFieldsQuery(ddoDatabase, reference);
                                    // Апдейт для записи изменений в таблице
                                    DbCommand updateBuilder = CommonQueryBuilders.BuildUpdateObfuscatedFieldsCommand(servicingDdoDatabase ?? ddoDatabase, reference);

                                    // The table structure and both queries are written only at
                                    // Trace level, which allows checking what will be read and
                                    // written without changing any data.
                                    var dashLine = new String('*', 20);

                                    Logger.Trace(dashLine);
                                    Logger.Trace(Properties.Resources.ObfuscatingTableStructure + " '" + tableName + "':");
                                    if (reference.IdentityField != null)
                                    {
                                        Logger.Trace(" - " + Properties.Resources.PrimaryKey + ": '" + reference.IdentityFieldName + "' " + String.Format("({0}, {1} {2})", reference.IdentityField.Type.EnumToString(), Properties.Resources.Size, reference.IdentityField.Length));
                                    }
                                    reference.Parameters.ForEach(delegate (ParameterInfo parameter)
                                    {
                                        Logger.Trace(" - '" + parameter.Caption + "' ('" + parameter.FieldName + "', " + String.Format("{0}, {1} {2}, {3}", parameter.ParameterType.EnumToString(), Properties.Resources.Size, parameter.Length, parameter.SystemType.EnumToString()));
                                    });
                                    Logger.Trace(dashLine);
                                    Logger.Trace(Properties.Resources.ReadTableQuery + " '" + tableName + "'");
                                    Logger.Trace(selectBuilder.ToString());
                                    Logger.Trace(dashLine);
                                    Logger.Trace(Properties.Resources.WriteToTableQuery + " '" + tableName + "'");
                                    Logger.Trace(updateBuilder.CommandText);
                                    Logger.Trace(dashLine);

                                    // Количество обфусцированных значений
                                    long rowsCount = 0;
                                    // A single row whose prepare and update take longer than 10
                                    // seconds forces a commit, whatever the row count is.
                                    TimeSpan maxCheckTimeDif = TimeSpan.FromMilliseconds(10000);


                                    // On Oracle and PostgreSQL the commits go through a session on
                                    // the write connection, so they never touch the connection
                                    // holding the open reader. On SQL Server this is the table
                                    // session itself.
                                    using (DatabaseSession obfuscaterSession = servicingDdoDatabase != null ? servicingDdoDatabase.CreateSession() : session)
                                    {
                                        // The reader stays open while every update runs, so each
                                        // row's update is executed during the read.
                                        using (DbDataReader rows = ddoDatabase.ExecuteReader(selectBuilder.ToString()))
                                        {
                                            DateTime checkTime = DateTime.Now;
                                            while (rows.Read())
                                            {
                                                // Taken per row, so the span below measures only
                                                // this row's prepare and update, not the time since
                                                // the last commit.
                                                DateTime currentCkeckTime = DateTime.Now;

                                                bool exceptionOccured = false;
                                                try
                                                {
                                                    // Производим обфусцирование
                                                    CommonQueryBuilders.PrepareObfuscateFieldsUpdateCommand(DatabaseInfo.Database, reference, rows, updateBuilder, ValuesObfuscator);
                                                    updateBuilder.ExecuteNonQuery();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A row whose prepare or update throws is logged
                                                    // and skipped. It is not counted in rowsCount
                                                    // and cannot trigger a commit.
                                                    Logger.Error(ex);
                                                    exceptionOccured = true;
                                                }

                                                if (!exceptionOccured)
                                                {
                                                    TimeSpan span = DateTime.Now - currentCkeckTime;
                                                    // The counter only grows for rows that succeeded.
                                                    // Commits happen at 5000, 10000 and so on. If row
                                                    // 4999 takes 12 seconds, a commit happens at 4999
                                                    // and the next one still at 5000, because the
                                                    // counter is not reset.
                                                    if ((++rowsCount % 5000) == 0 || span > maxCheckTimeDif)
                                                    {
                                                        // Перетранзакционируем каждые 5000 строк (или больше времени, если процесс обфусцирования сам стал уделять этой задаче больше 10 секунд)
                                                        obfuscaterSession.CommitAndOpen();
                                                        // The running count goes to the client at each
                                                        // intermediate commit.
                                                        ProcessMessageSender.SendInfoMessage(String.Format("\t{0}: '{1}'", Properties.Resources.ProcessedStringsCount, rowsCount));

                                                        checkTime = DateTime.Now;
                                                    }
                                                }
                                            }

                                            // The reader is closed before the final commit, which
                                            // on SQL Server goes through the same connection the
                                            // reader used.
                                            rows.Close();

                                            // При обфусцировании БД на транзакциях слетали/переобфусцировывались поля ссылок - туть помогло: напрочь убрать use transaction для final-транзации
                                            obfuscaterSession.CommitAndOpen();
                                        }
                                    }

                                    // The total excludes rows whose update threw.
                                    ProcessMessageSender.SendInfoMessage(String.Format("\t{0}: '{1}'", Properties.Resources.ProcessedStringsTotalCount, rowsCount));
                                }

                            }

                            // Reached only when the table was read and rewritten without an
                            // exception escaping.
                            tableIndex++;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure here affects only this table; the rows committed before it
                        // stay committed.
                        Logger.Error(e);
                    }
                    finally
                    {
                        ProcessMessageSender.SendActionProgressComplete();
                    }
                }
                // The rethrow keeps the original stack trace, so ExecuteStepAction reports the
                // step as failed and the run stops after all tables were tried.
                if (truncateError != null)
                {
                    ExceptionDispatchInfo.Capture(truncateError).Throw();
                }
            }
        }

        #region IDisposable

        /// <summary>
        /// Standard dispose pattern. The finalizer is suppressed because cleanup was done
        /// explicitly.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Pools are cleared while DatabaseInfo is still set. After disposal DatabaseInfo
                // and Settings are null, so the instance cannot run any further steps.
                DatabaseInfo.Database.ClearAllPools();

                this.DatabaseInfo?.Dispose();
                this.DatabaseInfo = null;

                this.Settings = null;
            }
        }

        #endregion // IDisposable

        /// <summary>
        /// In Disabled mode only the copy is made and reported. Otherwise the steps run in the
        /// order below, and an exception from any step ends the run before the final success
        /// report.
        /// </summary>
        internal virtual void PerformDatabaseObfuscation()
        {
            // Скопировать БД в БД обфусцирования
            ExecuteDuplicateDatabaseStep();

            // Если только копировать БД...
            if (Settings.ObfuscateMode == ObfuscateMode.Disabled)
            {
                ReportDatabaseIsCloned();

                return;
            }

            if (Settings.ObfuscateMode!= ObfuscateMode.Disabled)
            {
                // Привести БД к обфусцируемому виду
                ExecuteBeforeObfuscateActionsStep();

                // Загрузить список ссылок на объекты БД, которые способны хранить в себе или обращаться к защищенной информации
                ExecuteLoadingReferenceInfosStep();

                // Обфусцировать данные в БД
                ExecuteDatabaseObfuscationStep();
            }

            // Привести обфусцированную БД в порядок после обфусцирования
            ExecuteAfterObfuscateActionsStep();

            // Перестроить счетчики ключей обфусцированной БД
            ExecuteRebuidSequencesStep();

            // Создать резервную копию обфусцированной БД
            ExecuteBackupObfuscatedDatabaseStep();

            // Удалить обфусцированную БД
            ExecuteDropObfuscatedDatabaseStep();

            // Удалить резервную копию обфусцированной БД
            ExecuteDropObfuscatedBackupStep();

            ReportAllActionsAreCompleted();
        }

        /// <summary>
        /// Cancellation is checked only between steps. A step that has started runs to its end, and
        /// a request made during the last step is not seen before the success report. A cancelled
        /// run throws OperationCanceledException.
        /// </summary>
        internal virtual void PerformDatabaseObfuscation(System.Threading.CancellationToken cancellationToken)
        {
            // The check runs before the copy, so a token that is already cancelled prevents any
            // work.
            cancellationToken.ThrowIfCancellationRequested();

            // Скопировать БД в БД обфусцирования
            ExecuteDuplicateDatabaseStep();

            // Если только копировать БД...
            if (Settings.ObfuscateMode == ObfuscateMode.Disabled)
            {
                cancellationToken.ThrowIfCancellationRequested();

                ReportDatabaseIsCloned();
                return;
            }

            if (Settings.ObfuscateMode != ObfuscateMode.Disabled)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Привести БД к обфусцируемому виду
                ExecuteBeforeObfuscateActionsStep();

                cancellationToken.ThrowIfCancellationRequested();

                // Загрузить список ссылок на объекты БД, которые способны хранить в себе или обращаться к защищенной информации
                ExecuteLoadingReferenceInfosStep();

                cancellationToken.ThrowIfCancellationRequested();

                // Обфусцировать данные в БД
                ExecuteDatabaseObfuscationStep();
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Привести обфусцированную БД в порядок после обфусцирования
            ExecuteAfterObfuscateActionsStep();

            cancellationToken.ThrowIfCancellationRequested();

            // Перестроить счетчики ключей обфусцированной БД
            ExecuteRebuidSequencesStep();

            cancellationToken.ThrowIfCancellationRequested();

            // Создать резервную копию обфусцированной БД
            ExecuteBackupObfuscatedDatabaseStep();

            cancellationToken.ThrowIfCancellationRequested();

            // Удалить обфусцированную БД
            ExecuteDropObfuscatedDatabaseStep();

            cancellationToken.ThrowIfCancellationRequested();

            // Удалить резервную копию обфусцированной БД
            ExecuteDropObfuscatedBackupStep();

            ReportAllActionsAreCompleted();
        }

        /// <summary>
        /// In DirectMode no copy is made and the step is reported to the client as inactive rather
        /// than run.
        /// </summary>
        private void ExecuteDuplicateDatabaseStep()
        {
            string logMsg;

            if (Settings.DirectMode)
            {
                logMsg = Properties.Resources.DatabaseClone + " '" + Settings.Database.DatabaseName + "' " + Properties.Resources.NotRequired;
                ProcessMessageSender.SendActionInactiveMessage(logMsg);
                Logger.Info(logMsg);
            }
            else
            {
                logMsg = Properties.Resources.DatabaseClone + " '" + Settings.Database.DatabaseName + "' " + Properties.Resources.RightArrow + " '" + Settings.DdoDatabaseName + "'";
                Logger.Info(logMsg);

                // DuplicateDatabase is the abstract copy supplied by the platform subclass.
                ExecuteStepAction(DuplicateDatabase, logMsg);
            }
        }
        private void ReportDatabaseIsCloned()
        {
            var msg = Properties.Resources.DatabaseClone + " '" + Settings.DdoDatabaseName + "' " + Properties.Resources.SuccessfullyCompleted;
            ProcessMessageSender.SendSuccessMessage(msg);
            Logger.Info(msg);
        }

        private void ExecuteBeforeObfuscateActionsStep()
        {
            var logMsg = Properties.Resources.DatabasePreparation + " '" + Settings.DdoDatabaseName + "' " + Properties.Resources.ToObfuscation;
            Logger.Info(logMsg);

            ExecuteStepAction(BeforeObfuscateActions, logMsg);
        }

        private void ExecuteLoadingReferenceInfosStep()
        {
            var logMsg = Properties.Resources.ReferencesLinksDescriptionsLoading + " '" + Settings.DdoDatabaseName + "'";
            Logger.Info(logMsg);

            ExecuteStepAction(LoadReferencesInfo, logMsg);
        }

        private void ExecuteDatabaseObfuscationStep()
        {
            var logMsg = Properties.Resources.DatabaseObfuscation + " '" + Settings.DdoDatabaseName + "'";
            Logger.Info(logMsg);

            ExecuteStepAction(ObfuscateDatabase, logMsg);
        }

        /// <summary>
        /// The whole step, including its start message, is skipped unless maintenance is enabled in
        /// the settings.
        /// </summary>
        private void ExecuteAfterObfuscateActionsStep()
        {
            if (Settings.PerformMaintenanceActions)
            {
                var logMsg = Properties.Resources.DatabaseAdditionalProcessing + " '" + Settings.DdoDatabaseName + "' " + Properties.Resources.AfterObfuscation;
                Logger.Info(logMsg);

                ExecuteStepAction(AfterObfuscateActions, logMsg);
            }
        }

        private void ExecuteRebuidSequencesStep()
        {
            if (Settings.RebuildSequences && Settings.ObfuscateMode == ObfuscateMode.Disabled)
            {
                var logMsg = Properties.Resources.DatabaseRebuildSequences + " " + Settings.DdoDatabaseName + "'";
                Logger.Info(logMsg);

                ExecuteStepAction(RebuildSequences, logMsg);
            }
        }

        private void ExecuteBackupObfuscatedDatabaseStep()
        {
            string logMsg;

            // When DropBackup is set, no backup is made even if CreateBackup is also set.
            if (!Settings.CreateBackup || Settings.DropBackup)
            {
                logMsg = Properties.Resources.CreateDatabaseBackup + " '" + Settings.DdoDatabaseName + "' " + Properties.Resources.NotRequired;

                Logger.Info(logMsg);
                ProcessMessageSender.SendActionInactiveMessage(logMsg);
                return;
            }

            logMsg = Properties.Resources.CreateDatabaseBackup + " '" + Settings.DdoDatabaseName + "'";
            Logger.Info(logMsg);

            ExecuteStepAction(BackupObfuscatedDatabase, logMsg);
        }

        private void ExecuteDropObfuscatedDatabaseStep()
        {
            string logMsg;

            // In DirectMode the database is never dropped, even when DropDdoDatabase is set.
            if (!Settings.DropDdoDatabase || Settings.DirectMode)
            {
                logMsg = Properties.Resources.DropDatabase + " '" + Settings.DdoDatabaseName + "' " + Properties.Resources.NotRequired;

                Logger.Info(logMsg);
                ProcessMessageSender.SendActionInactiveMessage(logMsg);

                return;
            }

            logMsg = Properties.Resources.DropDatabase + " '" + Settings.DdoDatabaseName + "'";
            Logger.Info(logMsg);

            ExecuteStepAction(DropObfuscatedDatabase, logMsg);
        }

        private void ExecuteDropObfuscatedBackupStep()
        {
            string logMsg;

            // The drop-backup step depends only on DropBackup, so it runs even when the backup
            // step above made no backup.
            if (!Settings.DropBackup)
            {
                logMsg = Properties.Resources.DropDatabaseBackup + " '" + Settings.DdoDatabaseName + "' " + Properties.Resources.NotRequired;

                Logger.Info(logMsg);
                ProcessMessageSender.SendActionInactiveMessage(logMsg);

                return;
            }

            logMsg = Properties.Resources.DropDatabaseBackup + " '" + Settings.DdoDatabaseName + "'";
            Logger.Info(logMsg);

            ExecuteStepAction(DropObfuscatedBackup, logMsg);
        }

        private void ReportAllActionsAreCompleted()
        {
            // The leading newline separates the final message from the step output before it.
            string successMessage = Environment.NewLine + Properties.Resources.RequiredActionsCompletedSuccessfully;
            this.ProcessMessageSender.SendSuccessMessage(successMessage);
            Logger.Info(successMessage);
        }

        /// <summary>
        /// Выполняет указанное действие
        /// </summary>
        protected virtual void ExecuteStepAction(Action action, string message)
        {
            ProcessMessageSender.SendActionStartedMessage(message);

            try
            {
                action();
                ProcessMessageSender.SendActionFinishedMessage();
            }
            catch
            {
                ProcessMessageSender.SendActionFailedMessage();
                throw;
            }
        }

        /// <summary>
        /// Выполняет указанные действия
        /// </summary>
        protected virtual void ExecuteSetupActions(SetupActionGroup actions, DatabaseGateway database)
        {
            // Both this flag and the PostgreSQL pooling flag below are static and are not restored
            // here, so they stay changed for the rest of the process.
            AccessRightsCacheGateway.Enabled = false;

            /////////// WORKAROUND: pg driver vs npgsql
            PostgreSqlDatabaseGateway.AllowUsePooling = false;
            ///////////

            actions.Running += OnActionRunning;
            actions.Completed += OnActionCompleted;
            actions.Failed += OnActionFailed;
            try
            {
                // The product culture is set on the current thread before the actions run.
                ProductConfiguration.SetCurrentThreadCulture();
                actions.Run();
            }
            catch (Exception e)
            {
                // Errors from the setup actions are logged and not rethrown, so a failing
                // maintenance action does not mark the step as failed.
                Logger.Error(e);
            }
            finally
            {
                // Closes the connection the action group holds, which PerformMaintenanceActions
                // created as a separate clone.
                actions.CloseConnection();
                actions.Running -= OnActionRunning;
                actions.Completed -= OnActionCompleted;
                actions.Failed -= OnActionFailed;
            }
        }
        /// <summary>
        /// Failures of hidden actions are not logged at all.
        /// </summary>
        protected virtual void OnActionFailed(ActionEventArgs args)
        {
            if (args.Action.Visible)
            {
                Logger.Error(String.Format("\t{0}: {1}", Properties.Resources.Error, args.Action));
            }
        }
        /// <summary>
        /// Completions are logged whether or not the action is visible, as long as its text is not
        /// empty.
        /// </summary>
        protected virtual void OnActionCompleted(ActionEventArgs args)
        {
            string message = args.Action.ToString();
            if (!String.IsNullOrEmpty(message))
            {
                Logger.Info(message);
            }
        }
        /// <summary>
        /// Visible actions are logged at Info when their text is not empty; hidden ones always go
        /// to Trace. Any extra messages attached to the event are logged at Info, indented by a
        /// tab.
        /// </summary>
        protected virtual void OnActionRunning(ActionEventArgs args)
        {
            string message = args.Action.ToString();
            if (args.Action.Visible)
            {
                if (!String.IsNullOrEmpty(message))
                {
                    Logger.Info(message);
                }
            }
            else
            {
                Logger.Trace(message);
            }
            if (args.Messages != null && args.Messages.Length > 0)
            {
                EnumerableExtensions.ForEach(args.Messages, m => { Logger.Info("\t" + m); });
            }
        }

        #region Действия

        /// <summary>
        /// Действия, выполняемые перед обфусцированием
        /// </summary>
        internal virtual void BeforeObfuscateActions()
        {
        }

        /// <summary>
        /// Действия, выполняемые после обфусцирования
        /// </summary>
        internal virtual void AfterObfuscateActions()
        {

            // Привести обфусцированую БД к целостному состоянию
            using (DatabaseGateway obfuscatedDdoDatabase = CloneDdoDatabaseConnection())
            {
                // TimeSpan.FromHours(10).TotalSeconds is 36000, so commands on this connection can
                // run up to 36000 seconds while the block lasts.
                using (new FixValue<int>(obfuscatedDdoDatabase, "CommandTimeout", (int)TimeSpan.FromHours(10).TotalSeconds))
                {
                    using (DatabaseSession session = obfuscatedDdoDatabase.CreateSession())
                    {
                        // The maintenance work runs on this connection, while the action group
                        // gets its own clone of it.
                        this.PerformMaintenanceActions(obfuscatedDdoDatabase);
                    }
                }
            }
        }

        /// <summary>
        /// Создает новое подключение для запуска обфусцированной БД
        /// </summary>
        internal virtual DatabaseGateway CloneDdoDatabaseConnection()
        {
            // The checks run before every clone, so invalid settings fail the step that asked for
            // a connection. Each call returns a new gateway that the caller must dispose. The copy
            // is opened by the DDO name with the source database password.
            DdoChecksHelper.CheckDatabaseInfo(DatabaseInfo, !Settings.AllowNoDocsDatabase);
            DdoChecksHelper.CheckSettings(Settings);
            return DatabaseInfo.Database.Clone(Settings.DdoDatabaseName, Settings.Database.DatabasePassword);
        }

        /// <summary>
        /// Загружает описание ссылок на поля, пригодные для обфусцирования
        /// </summary>
        internal virtual void LoadReferencesInfo()
        {
            using (DatabaseGateway obfuscatedDdoDatabase = CloneDdoDatabaseConnection())
            {
                var msg = Properties.Resources.ReferencesLinksDescriptionsLoading;
                Logger.Info(msg);

                ProcessMessageSender.SendActionProgress(msg);
                try
                {
                    // ReferencesInfo is replaced, not merged. The progress action is closed even
                    // when reading throws.
                    ReferencesInfo = ReferencesInfoReader.GetReferences(DatabaseInfo, Settings, Logger);
                }
                finally
                {
                    ProcessMessageSender.SendActionProgressComplete();
                }
            }
        }

        /// <summary>
        /// Обслужить БД после внесенных изменений при обфусцировании
        /// </summary>
        internal virtual void PerformMaintenanceActions(DatabaseGateway database)
        {
            Logger.Info(Properties.Resources.ObfuscateDatabaseMaintenance);

            using (database.CreateSession())
            {
                SetupConfiguration config = ConvertersFactory.CreateConfiguration(database);
                // The group gets its own clone of the connection, which ExecuteSetupActions closes
                // when the actions end.
                SetupActionGroup actions = new SetupActionGroup(Properties.Resources.CreateSystemObjects) { Database = database.Clone() };

                // Обфусцирование клонированием не может обходиться без некоторых других действий
                if (Settings.ObfuscateMode != Enums.ObfuscateMode.Disabled)
                {
                    MaintenanceActionsFactory.AddRequiredMaintenanceActions(config, actions);
                }

                actions.Add(new RebuildExtParametersViewsAction());
                actions.Add(new SetPdmObjectNameAction());

                // Failures inside the actions are logged by ExecuteSetupActions and do not reach
                // the caller.
                ExecuteSetupActions(actions, database);
            }
        }

        /// <summary>
        /// Перестраивает счетчики БД
        /// </summary>
        internal virtual void RebuildSequences()
        {
            using (DatabaseGateway database = CloneDdoDatabaseConnection())
            {
                using (new FixValue<int>(database, "CommandTimeout", (int)TimeSpan.FromHours(10).TotalSeconds))
                {
                    using (DatabaseSession session = database.CreateSession())
                    {
                        // Sequences are reset only when the server supports both sequences and
                        // resetting them; otherwise this step only commits an empty session.
                        if (database.Features.IsSupported_Sequences && database.Features.IsSupported_SequencesReset)
                        {
                            try
                            {
                                // Every sequence in the database is reset one by one. If a reset
                                // throws, the rest are skipped and the error is logged, while the
                                // resets already done stay in the session.
                                var sequenceNames = SequencesInfoReader.GetAllSequenceNames(database);
                                for (int i = 0; i < sequenceNames.Count; i++)
                                {
                                    var sequenceName = sequenceNames[i];

                                    SequencesManager.ResetSequence(database, sequenceName);
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e);
                            }
                        }

                        // The commit runs whether the resets succeeded, failed partway or were not
                        // supported.
                        session.Commit();
                    }
                }
            }
        }

        #endregion
    }
}
