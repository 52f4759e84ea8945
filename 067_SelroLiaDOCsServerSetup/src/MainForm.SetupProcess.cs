/*
 * Runs the server setup from the progress page of the wizard: it saves the page settings, builds
 * the setup action group, and runs it on a background thread while the UI thread shows progress
 * and output. Worker-thread code reaches the form only through Invoke or InvokeAction, and the
 * progress bar and output list are always updated on the UI thread. If the run fails, the worker
 * decides how to recover: it restores the backup, drops a newly created database, or writes a
 * failure record to the update history. Cancelling is a handshake between the Cancel button
 * handler and the worker through _paused, _cancelEvent and _userCancelSetup. The flags _finished,
 * _setupActionsStarted and _exceptionOccurred decide whether Cancel or Next may close the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraWizard;
using JetBrains.Annotations;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data.Logging;
using UpdatesLog = SelroLia.DOCs.Data.Logging.UpdatesLog;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects.UpdateHistory;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;
using SelroLia.DOCs.ShellExtension;

// ReSharper disable CheckNamespace

namespace SelroLia.DOCs.ServerSetup
{
    public sealed partial class MainForm
    {
        #region Обработчики событий
        #region WizardControl
        private void _wizardControl_SelectedPageChanged(object sender, WizardPageChangedEventArgs e)
        {
            // Only entering the progress page starts the setup, so moving between the other pages
            // does nothing here.
            if (e.Page != _wpProcess)
            {
                return;
            }

            try
            {
                // Page values are copied into Settings before the actions are built, because
                // ActionsFactory reads them from Settings.
                SaveConfigSettings(Settings);

                // Settings go to the registry only when no settings file was named, so a run
                // driven by a file leaves the stored registry values alone.
                if (string.IsNullOrEmpty(SettingsFileName))
                {
                    SaveRegistrySettings();
                }

                // The access rights cache is turned off for the whole run, and the connection held
                // by the database server page is closed before the actions open their own.
                AccessRightsCacheGateway.Enabled = false;

                ((DatabaseEntityNameCreator)_pages.DatabaseServer.DatabaseInfo)?.Database?.Disconnect();

                // Stays null when the database is not being set up, and is passed to the factory
                // that way.
                DatabaseInfo includeDatabaseInfo = null;

                if (Settings.Switches.SetupDatabase)
                {
                    includeDatabaseInfo = Settings.Database.CreateDatabaseInfo();

                    SetDefaultConnectionParameters(includeDatabaseInfo);
                }

                // This switch is forced off for every run, whatever value was loaded from the
                // pages or the file.
                Settings.Switches.OverrideUserDefinedAccesses = false;

                var actions = ActionsFactory.CreateActions(Settings, includeDatabaseInfo, _usedCommonLoggers);
                // Full-text search actions are added to the same group, so they share its events,
                // progress weight and failure handling.
                SystemLogicActionsFactory.CreateFullTextSearchActions(actions, Settings, OriginalFileStorages);

                actions.Running += OnActionRunning;
                actions.Completed += OnActionCompleted;
                actions.Failed += OnActionFailed;

                // The bar is measured in action weights rather than action counts. For example,
                // two actions weighing 3 and 5 give a maximum of 8, and OnActionCompleted moves
                // the bar to 3 after the first one finishes.
                _pProgress.Position = _position = 0;
                _pProgress.Properties.Maximum = actions.Weight;

                // From here on, the Cancel button uses the pause and confirm handshake instead of
                // simply closing the form.
                _setupActionsStarted = true;

                // Process runs on a separate thread so the wizard keeps handling messages while
                // the actions run.
                var thread = new Thread(Process);
                thread.Start(actions);
            }
            catch (Exception ex)
            {
                // This catch covers only failures that happen while the run is being prepared;
                // Process handles failures that happen during the run.
                LogException(ex);
                Finished(ex);
            }
        }
        #endregion

        /// <summary>
        /// Sets the gateway-wide default connection only once per process, based on the first
        /// DatabaseInfo that arrives before the defaults are initialized.
        /// </summary>
        private static void SetDefaultConnectionParameters(DatabaseInfo databaseInfo)
        {
            if (DatabaseGateway.DefaultParametersInitialized)
            {
                return;
            }

            var oracleDatabaseInfo = databaseInfo as OracleDatabaseInfo;

            // For Oracle, DatabaseUserPassword and DatabaseUser are passed in place of Password
            // and DatabaseName; every other platform passes Password and DatabaseName.
            var hostAlternative = databaseInfo.User;
            var passwordAlternative = oracleDatabaseInfo == null ? databaseInfo.Password : oracleDatabaseInfo.DatabaseUserPassword;
            var databaseSearchAlternative = oracleDatabaseInfo == null ? databaseInfo.DatabaseName : oracleDatabaseInfo.DatabaseUser;

            DatabaseGateway.SetDefaultConnectionParameters(databaseInfo.Platform, databaseInfo.Server, hostAlternative, passwordAlternative, databaseSearchAlternative, databaseInfo.Port);
        }

        /// <summary>
        /// Loads each page from the ServerSetup settings key found under the given key. If that key
        /// cannot be opened, nothing is loaded and the pages keep their current values.
        /// </summary>
        private void LoadRegistrySettings([CanBeNull] RegistryKey key = null)
        {
            var settingsKey = RegistrySettingsHelper.OpenSettingsKey(key, "ServerSetup", false);

            if (settingsKey == null)
            {
                return;
            }

            // The opened key is disposed once every page has read from it.
            using (settingsKey)
            {
                _pages.ForEach(page => page.LoadSettings(settingsKey));
            }
        }

        private void SaveRegistrySettings()
        {
            // CreateSubKey opens the ServerSetup key under HKEY_LOCAL_MACHINE, creating it if
            // needed, so the process needs write access to that hive.
            using (var settingsKey = Registry.LocalMachine.CreateSubKey(ProductConfiguration.LocalMachineRegistryKey + @"\ServerSetup"))
            {
                _pages.ForEach(page => page.SaveSettings(settingsKey));
            }
        }

        /// <summary>
        /// Lets each page fill itself from the configuration object; a null configuration leaves
        /// the pages unchanged.
        /// </summary>
        private void LoadConfigSettings([CanBeNull] SetupConfiguration settings)
        {
            if (settings == null)
            {
                return;
            }

            _pages.ForEach(page =>
            {
                page.LoadSettings(settings);
            });
        }

        /// <summary>
        /// Each page writes its values into the configuration object. The object is saved to disk
        /// only in editor-only mode, and only then.
        /// </summary>
        private void SaveConfigSettings([CanBeNull] SetupConfiguration settings)
        {
            if (settings == null)
            {
                return;
            }

            _pages.ForEach(page =>
            {
                page.SaveSettings(settings);
            });

            if (!EditorModeOnly)
            {
                return;
            }

            // Without an explicit file name, the configuration is saved under
            // DatabaseSetup.DefaultSettingsFileName.
            if (string.IsNullOrEmpty(SettingsFileName))
            {
                SetupConfigurationFactory.Save(settings, DatabaseSetup.DefaultSettingsFileName, false);
            }
            else
            {
                SetupConfigurationFactory.Save(settings, this.SettingsFileName, false);
            }
        }

        /// <summary>
        /// Builds a warning that names the database and lists each open connection between two
        /// "***" lines, with a blank line after each connection. Returns OK or Cancel.
        /// </summary>
        private DialogResult OpenDialogAboutCloseOpenedDatabaseConnections(IEnumerable<OpenedConnectionsInfo> connections)
        {
            var databaseInfo = _pages.DatabaseServer.DatabaseInfo;
            var message = new StringBuilder();

            message
                .AppendLine(string.Format(Properties.Resources.WarningThereAreOpenedDatabaseConnections, databaseInfo.DatabaseName))
                .AppendLine()
                .AppendLine("***")
                .AppendLine();

            connections.ForEach(x => message.AppendLine(x.ToString()).AppendLine());

            message
                .AppendLine("***")
                .AppendLine()
                .AppendLine(Properties.Resources.WarningThereAreOpenedDatabaseConnectionsIfYes)
                .AppendLine(Properties.Resources.WarningThereAreOpenedDatabaseConnectionsIfCancel);

            return XtraMessageBox.Show(this, message.ToString(), Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Worker-thread body. It runs every action, then reports to the UI thread. On failure it
        /// picks one recovery path, reports the error, and signals _cancelEvent.
        /// </summary>
        private void Process(object param)
        {
            var actions = (SetupActionGroup) param;
            try
            {
                // Sets the culture the product expects on this new thread before any action runs.
                ProductConfiguration.SetCurrentThreadCulture();
                actions.Run();
                // Finished runs on the UI thread with a null exception, which shows the success
                // output and changes Next to Finish.
                this.InvokeAction<Exception, bool>(Finished, null, false);
            }
            catch (Exception ex)
            {
                // When the user cancelled, the OperationCanceledException is neither logged nor
                // printed as an error.
                if (!_userCancelSetup)
                {
                    LogException(ex);
                    this.InvokeAction(OutputException, ex);
                }

                // A restore is attempted only when the restore option is checked and a backup is
                // configured, and not when the failure came from starting a service or from the
                // backup step itself.
                if (_dbRestoreDatabaseCheck.Checked &&
                    !Settings.IsEmptyBackup() &&
                    !(ex is ServiceStartException) && !(ex is BackupProcessException))
                {
                    var databaseInfo = _pages.DatabaseServer.DatabaseInfo;

                    if (databaseInfo.NeedToCloseOpenedConnectionsBeforeRestore)
                    {
                        var connections = databaseInfo.GetOpenedConnections();

                        if (connections.Any())
                        {
                            var dialogResult = DialogResult.None;

                            // The dialog has to be shown on the UI thread. The lambda writes the
                            // answer into the captured local, which Invoke fills in before
                            // returning.
                            if (InvokeRequired)
                            {
                                Invoke(new Func<DialogResult>(() => dialogResult = OpenDialogAboutCloseOpenedDatabaseConnections(connections)));
                            }
                            else
                            {
                                dialogResult = OpenDialogAboutCloseOpenedDatabaseConnections(connections);
                            }

                            // If the user chooses Cancel, the connections are left open and the
                            // restore is still attempted.
                            if (dialogResult == DialogResult.OK)
                            {
                                databaseInfo.CloseAllConnections();
                            }
                        }
                    }

                    RestoreDatabase(actions, ex);
                }
                else if (UpdateHistoryRecord.InitilalVersion != null && string.Equals(UpdateHistoryRecord.InitilalVersion.PrevDBVersion, "0"))
                {
                    DropDatabase(actions);
                }
                else
                {
                    // Only a failure record is written in this case. A failure while writing it is
                    // logged and does not replace the original exception.
                    try
                    {
                        AddUpdateHistoryError(ex);
                    }
                    catch (Exception historyEx)
                    {
                        SetupLogger.NLog.Error(historyEx);
                    }
                }

                // If the form has no created handle, the error is shown in a message box instead
                // of the wizard output.
                if (Created)
                {
                    this.InvokeAction<Exception, bool>(Finished, ex, false);
                }
                else
                {
                    this.InvokeAction(AsyncError, ex);
                }

                // Releases the Cancel handler if it is waiting for the worker to reach a pause
                // point.
                _cancelEvent.Set();
            }
            finally
            {
                // The group's connection is closed on every path, including after a restore or
                // drop.
                actions.CloseConnection();
            }
        }

        /// <summary>
        /// Drops the database with a one-action group. The progress bar is reset to the number of
        /// actions in the failed group, and Next is disabled until the drop ends.
        /// </summary>
        private void DropDatabase(SetupActionGroup actions)
        {
            _finished = false;
            SetProgressPosition(0);
            SetMaxProgress(actions.Count());
            SetNextButton(false);
            try
            {
                // The earlier cancellation is cleared so that it does not carry over into the
                // recovery step.
                _userCancelSetup = false;

                var databaseInfo = _pages.DatabaseServer.DatabaseInfo;
                var action =
                    new SetupActionGroup(string.Empty)
                    {
                        new DropDatabaseAction(databaseInfo, _usedCommonLoggers)
                    };
                action.Run();
            }
            catch (Exception ex)
            {
                // Drop errors are only reported here. Next is enabled again and _finished is set
                // whether or not the drop succeeds.
                if (Created)
                {
                    SetupLogger.NLog.Error(ex);
                    Output(string.Empty);
                    Output(ex.Message);
                }
                else
                {
                    this.InvokeAction(AsyncError, ex);
                }
            }

            SetNextButton(true);
            _finished = true;
        }

        /// <summary>
        /// Builds a recovery group that restores the database and, when it applies, its files, then
        /// records the failure in the update history. The group is appended to the failed action
        /// group and that group is run.
        /// </summary>
        private void RestoreDatabase(SetupActionGroup actions, Exception exc)
        {
            _finished = false;
            SetProgressPosition(0);
            SetMaxProgress(actions.Count());
            SetNextButton(false);
            try
            {
                _userCancelSetup = false;

                var databaseInfo = _pages.DatabaseServer.DatabaseInfo;
                var action =
                    new SetupActionGroup(string.Empty)
                    {
                        new RestoreDatabaseAction(Settings.Backup, databaseInfo, _usedCommonLoggers),
                    };

                // Files are restored only when the backup lists servers and the database server is
                // on this machine.
                if (Settings.Backup.ServerList.Count > 0 && databaseInfo.IsServerLocal)
                {
                    action.Add(new RestoreFilesAction(Settings.Backup));
                }

                // The history record is a clone, so the shared InitilalVersion record is left as
                // it was.
                var record = UpdateHistoryRecord.InitilalVersion.Clone();

                // A database that started at version "0" is logged as an uninstall because the
                // restore removes what was installed; any other case is logged as an install
                // failure.
                if (Equals(record.PrevDBVersion, "0"))
                {
                    record.EventType = UpdatesLog.UpdatesLogEventType.Uninstall;
                }
                else
                {
                    record.EventType = UpdatesLog.UpdatesLogEventType.InstallFailure;
                }

                record.EventTime = DateTime.UtcNow;
                // The record stores -1 as the result and the failing exception's message as the
                // comment.
                record.Result = -1;
                record.Comment = exc.Message;

                action.Add(new AddUpdateHistoryErrorAction(record));
                actions.Add(action);
                actions.Run();
                // The success message is printed only when the whole group runs without throwing.
                OutputRestoreDatabaseIsSuccessfullyCompleted();
            }
            catch (Exception ex)
            {
                // A failed restore is reported without throwing again, so Process still goes on to
                // call Finished.
                if (Created)
                {
                    SetupLogger.NLog.Error(ex);
                    Output(string.Empty);
                    Output(ex.Message);
                }
                else
                {
                    this.InvokeAction(AsyncError, ex);
                }
            }

            SetNextButton(true);
            _finished = true;
        }

        /// <summary>
        /// Writes an InstallFailure record to the update history through the default gateway. It
        /// does nothing when the database is not being set up, or when the history table does not
        /// exist yet.
        /// </summary>
        private void AddUpdateHistoryError(Exception exc)
        {
            if (!Settings.Switches.SetupDatabase)
            {
                return;
            }

            using (var gateway = DatabaseGateway.CreateDefaultGateway(false))
            using (var session = new DatabaseSession(gateway))
            {
                // When the table does not exist, the method returns before Commit, so nothing is
                // written.
                if (!TableExistCache.Instance.CheckTableExists(gateway, SystemTables.UpdatesHistory))
                {
                    return;
                }

                var record = UpdateHistoryRecord.InitilalVersion.Clone();

                record.EventType = UpdatesLog.UpdatesLogEventType.InstallFailure;
                record.EventTime = DateTime.UtcNow;
                record.Result = -1;
                record.Comment = exc.Message;

                Query query = InsertUpdateHistoryRecordBuilder.BuildInsertQuery(gateway, record);
                query.ExecuteNonQuery(false, IsolationLevel.Unspecified);

                // The insert becomes permanent only through this Commit on the session that wraps
                // the gateway.
                session.Commit();
            }
        }

        /// <summary>
        /// Sets _exceptionOccurred, which lets Cancel close the wizard without a confirmation
        /// before the actions have started.
        /// </summary>
        private void LogException(Exception ex, bool outputSeeAlso = false)
        {
            SetupLogger.NLog.Error(ex.ToStringCustom());

            if (outputSeeAlso)
            {
                OutputSeeAlso();
            }

            _exceptionOccurred = true;
        }

        private void OutputSeeAlso()
        {
            // Points the user to the server logs folder and adds a blank line after it.
            Output(string.Format(Properties.Resources.SeeAlso, NLogHelper.ServerLogsFolder));
            Output(string.Empty);
        }

        private void OutputRestoreDatabaseIsSuccessfullyCompleted()
        {
            var message = Properties.Resources.RestoreDatabaseIsSuccessfullyCompleted;
            Output(message);
            SetupLogger.NLog.Info(message);
        }

        #region Связь с классами Action
        /// <summary>
        /// Only actions marked Visible print an error line, made of the action text, a tab and the
        /// error suffix.
        /// </summary>
        private void OnActionFailed(ActionEventArgs args)
        {
            if (args.Action.Visible)
            {
                Output(args.Action + "\t" + Properties.Resources.ErrorSuffix);
            }
        }

        private void OnActionCompleted(ActionEventArgs args)
        {
            // Moves the bar by the finished action's own weight, so the running total stays within
            // the maximum set from actions.Weight.
            _position += args.Action.SelfWeight;
            SetProgressPosition(_position);
        }
        #endregion

        /// <summary>
        /// Pause point for the worker. While a pause is requested, it signals _cancelEvent so the
        /// Cancel handler can ask the user, then polls every 100 ms until the pause ends. If the
        /// user then confirmed cancel, it throws OperationCanceledException.
        /// </summary>
        private void CheckCanceled()
        {
            if (_paused)
            {
                _cancelEvent.Set();

                while (_paused)
                {
                    Thread.Sleep(100);
                }
            }

            if (_userCancelSetup)
            {
                throw new OperationCanceledException(Properties.Resources.InterruptedByUser);
            }
        }

        /// <summary>
        /// Can be called from any thread; calls from the worker are passed to the UI thread.
        /// </summary>
        private void SetProgressPosition(int position)
        {
            if (InvokeRequired)
            {
                this.InvokeAction(SetProgressPosition, position);
            }
            else
            {
                _pProgress.Position = position;
            }
        }

        /// <summary>
        /// Used when the form has no handle to write output to. The error is logged and shown in a
        /// modal message box.
        /// </summary>
        private void AsyncError(Exception ex)
        {
            SetupLogger.NLog.Error("AsyncError");
            SetupLogger.NLog.Error(ex);

            XtraMessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Puts the wizard into its final state on the UI thread: the bar fills, Next is enabled,
        /// Cancel is disabled, and _finished is set. Without an exception, Next becomes Finish and
        /// closes the form.
        /// </summary>
        private void Finished([CanBeNull] Exception ex, bool outputException = true)
        {
            _pProgress.Properties.ShowTitle = false;
            _pProgress.Position = _pProgress.Properties.Maximum;

            if (ex == null)
            {
                SetOutputFinishedSuccefull();
                _wizardControl.NextText = Properties.Resources.Finish;
                // The handler closes the form only once _finished is true, so a click during a
                // later recovery run does nothing.
                _wizardControl.NextClick += (sender, e) =>
                {
                    if (_finished)
                    {
                        e.Handled = true;
                        Close();
                    }
                };
            }
            else
            {
                SetOutputFinishedWithException(ex, outputException);
            }

            // Scrolls to the last output line whatever the outcome.
            if (_pOutput.Items.Count > 0)
            {
                _pOutput.MakeItemVisible(_pOutput.Items.Count - 1);
            }

            _wpProcess.AllowNext = true;
            _wpProcess.AllowCancel = false;

            _wpFinish.AllowCancel = false;
            _wizardControl.FinishText = Properties.Resources.Close;

            _finished = true;

            // Writes the field name cache counters of CommonSqlExtensions to the debug log.
            SetupLogger.NLog.Debug(Environment.NewLine);
            SetupLogger.NLog.Debug("GatewayExtensions Field names cache");
            SetupLogger.NLog.Debug($"GatewayExtensions.CacheHitCount:   {CommonSqlExtensions.CacheHitCount}");
            SetupLogger.NLog.Debug($"GatewayExtensions.CacheMissCount:  {CommonSqlExtensions.CacheMissCount}");
            SetupLogger.NLog.Debug($"GatewayExtensions.CacheResetCount: {CommonSqlExtensions.CacheResetCount}");
            SetupLogger.NLog.Debug(Environment.NewLine);
            SetupLogger.NLog.Info("Finished");
        }

        private void SetOutputFinishedSuccefull()
        {
            // A blank line separates the success message from earlier output only when there is
            // earlier output.
            if (_pOutput.Items.Count > 0)
            {
                Output(string.Empty);
            }

            Output(Properties.Resources.SetupFinished);
            Output(string.Empty);

            // Flashes the window so the user notices that the setup has finished.
            FlashWindow.FlashWindowEx(Handle);
        }

        /// <summary>
        /// When outputException is false, the caller has already printed the error, so only the
        /// error look is applied.
        /// </summary>
        private void SetOutputFinishedWithException(Exception ex, bool outputException = true)
        {
            if (outputException)
            {
                OutputException(ex);
            }

            SetServerSetupAsError();
        }

        /// <summary>
        /// Prints an exception as indented lines. A ServiceDetailException prints its Error text
        /// instead of Message. Each line is trimmed and prefixed with _exceptionPrefix.
        /// </summary>
        private void OutputException(Exception ex)
        {
            _wizardControl.Refresh();

            // Adds a blank separator only when the last output line is not already empty, which
            // avoids two blank lines in a row.
            if (_pOutput.Items.Count > 0)
            {
                var lastText = _pOutput.Items[_pOutput.Items.Count - 1].ToString();

                if (!string.IsNullOrEmpty(lastText))
                {
                    Output(string.Empty);
                }
            }

            string text;

            var detailException = ex as ServiceDetailException;

            if (detailException != null)
            {
                text = detailException.Error.ToString();
            }
            else
            {
                text = ex.Message;
            }

            var texts = text.SplitByNewLine().Select(x => _exceptionPrefix + x.Trim()).ToArray();

            Output(texts, false);
            Output(string.Empty);
            OutputSeeAlso();
            SetServerSetupAsError();
        }

        /// <summary>
        /// Switches the label, progress bar and taskbar button to the error look. The _isSetAsError
        /// flag makes later calls return immediately.
        /// </summary>
        private void SetServerSetupAsError()
        {
            if (_isSetAsError)
            {
                return;
            }

            _fMessageLabel.Text = Properties.Resources.SetupError;

            _pProgress.Properties.StartColor = Color.Red;
            _pProgress.Properties.EndColor = Color.Red;
            _pProgress.Properties.ProgressViewStyle = ProgressViewStyle.Broken;
            _pProgress.Properties.LookAndFeel.Style = LookAndFeelStyle.Style3D;
            _pProgress.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
            _pProgress.Invalidate();

            TaskbarProgress.SetState(Handle, TaskbarProgress.TaskbarStates.Error);
            // The taskbar shows the current position against the same maximum as the bar.
            TaskbarProgress.SetValue(Handle, _pProgress.Position, _pProgress.Properties.Maximum);

            _isSetAsError = true;
        }
        #endregion

        #region Вывод текста
        internal void Output(string message)
        {
            Output(new[] { message }, false);
        }

        private void Output(string message, bool mark)
        {
            Output(new[] { message }, mark);
        }

        /// <summary>
        /// Appends lines to the output list, skipping null entries, and marshals to the UI thread
        /// when needed. With mark set, lines that are not empty and not indented get a "&gt; "
        /// prefix. The markers on earlier lines are removed first, so usually only the newest
        /// top-level step carries one.
        /// </summary>
        private void Output(string[] messages, bool mark)
        {
            if (messages == null)
            {
                return;
            }

            messages = messages.Where(m => m != null).ToArray();

            if (messages.Length == 0)
            {
                return;
            }

            if (InvokeRequired)
            {
                this.InvokeAction(Output, messages, mark);
            }
            else
            {
                var rec = _pOutput.Items.Count == 0 ? Rectangle.Empty : _pOutput.GetItemRectangle(_pOutput.Items.Count - 1);
                var clientRect = _pOutput.ClientRectangle;
                // The view follows new lines only when the list was empty or its last item was
                // fully in view, so a user who has scrolled up is not pulled back down.
                var autoScroll = _pOutput.Items.Count == 0 || (!rec.IsEmpty && clientRect.Top <= rec.Top && clientRect.Bottom >= rec.Bottom);

                // Markers are kept when a marked call contains only lines indented with a space,
                // so detail lines stay under the step that is still marked.
                if (!(mark && messages.FirstOrDefault(m => !m.StartsWith(" ")) == null))
                {
                    // Walks back from the end, removing "> " from marked lines and passing over
                    // indented ones, until the first unmarked line that is not indented. For
                    // example, with "A", "> B", "  x" and a new marked "C", the list becomes "A",
                    // "B", "  x", "> C".
                    for (var i = _pOutput.Items.Count - 1; i != -1; i--)
                    {
                        var s = _pOutput.Items[i].ToString();

                        if (s.StartsWith("> "))
                        {
                            _pOutput.Items[i] = s.Substring(2);
                        }
                        else if (!s.StartsWith(" "))
                        {
                            break;
                        }
                    }
                }

                _pOutput.Items.AddRange(messages.Select(m => mark && m.Length > 0 && !m.StartsWith(" ") ? "> " + m : m).ToArray());

                if (autoScroll)
                {
                    _pOutput.MakeItemVisible(_pOutput.Items.Count - 1);
                }
            }
        }
        #endregion

        private void _poMenuCopyItem_Click(object sender, EventArgs e)
        {
            CopyLogToClipboard();
        }

        private void _poMenuOpenLogsFolderItem_Click(object sender, EventArgs e)
        {
            OpenLogsFolder();
        }

        private void CustomButtonOnClick(object sender, EventArgs e)
        {
            OpenLogsFolder();
        }

        private static void OpenLogsFolder()
        {
            // The path ends in ServerSetup and a year-month subfolder in yyyy-MM format, built
            // from the local clock.
            var path = Path.Combine(NLogHelper.ServerLogsFolder, $"{nameof(ServerSetup)}\\{DateTime.Now:yyyy-MM}");
            path.OpenFolder();
        }

        private void _dsSqlLoginType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The user and password editors are enabled only while the second login type entry is
            // selected.
            _dsUserEdit.Enabled = _dsSqlLoginType.SelectedIndex == 1;
            _dsPasswordEdit.Enabled = _dsSqlLoginType.SelectedIndex == 1;
        }

        #region Вкладка БД

        private void _dbDatabasePathEdit_EditValueChanged(object sender, EventArgs e)
        {
            // Next on the database page is allowed only while the database path is not empty.
            _wpDatabase.AllowNext = _dbDatabasePathEdit.Text.Length > 0;
        }

        private void _dbDatabasePathEdit_ButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            // The folder browser is given the database server page's DatabaseInfo, and the edit's
            // current text is used as the starting folder.
            using (var serverFolderBrowserDialog = new ServerFolderBrowserDialog(_pages.DatabaseServer.DatabaseInfo))
            {
                serverFolderBrowserDialog.ShowNewFolderButton = true;
                serverFolderBrowserDialog.SelectedPath = _dbDatabasePathEdit.Text;

                if (serverFolderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    _dbDatabasePathEdit.Text = serverFolderBrowserDialog.SelectedPath;
                }
            }
        }

        private void _workingFolderBtnEdit_EditValueChanged(object sender, EventArgs e)
        {
            // Next on the event server page is allowed only while the working folder is not empty.
            _wpEventServer.AllowNext = _workingFolderBtnEdit.Text.Length > 0;
        }

        private void _workingFolderBtnEdit_ButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            using (var folderBrowserDialog = new FolderBrowserDialog { ShowNewFolderButton = true, SelectedPath = _workingFolderBtnEdit.Text })
            {
                switch (folderBrowserDialog.ShowDialog())
                {
                    case DialogResult.OK:
                        _workingFolderBtnEdit.Text = folderBrowserDialog.SelectedPath;
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Before the actions start, Cancel asks for confirmation and closes the form, or closes
        /// without asking if an exception has already been logged. During the run, it pauses the
        /// worker, asks the user, and then resumes it.
        /// </summary>
        private void _wizardControl_CancelClick(object sender, CancelEventArgs e)
        {
            e.Cancel = false;

            if (!_setupActionsStarted)
            {
                // Returns with e.Cancel still false and without asking for confirmation.
                if (_exceptionOccurred)
                {
                    return;
                }

                // The default button is No, so pressing Enter keeps the setup open.
                if (XtraMessageBox.Show(this, Properties.Resources.CancelSetup, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }

                _finished = true;
                Close();
                return;
            }

            // Once the run has finished, Cancel is allowed through; while it is running, the
            // wizard's own cancel is blocked and the handshake below runs.
            e.Cancel = !_finished;

            if (!_finished)
            {
                _wpProcess.AllowCancel = false;
                _paused = true;

                // Pumps messages every 100 ms until the worker signals _cancelEvent, either at a
                // pause point or after it fails, so the form stays responsive while waiting.
                while (!_cancelEvent.WaitOne(100))
                {
                    Application.DoEvents();
                }

                _userCancelSetup = XtraMessageBox.Show(this, Properties.Resources.CancelSetup, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
                // If the user confirms, Cancel stays disabled and the worker throws at its next
                // pause point; otherwise the run continues.
                _wpProcess.AllowCancel = !_userCancelSetup;
                // The event is reset before unpausing, so the next Cancel click waits for a new
                // signal.
                _cancelEvent.Reset();
                _paused = false;
            }
        }

        private void _dsServerSelect_QueryPopUp(object sender, CancelEventArgs e)
        {
            // The server list is filled once, and only while the Microsoft SQL Server platform is
            // selected; _serversFiled prevents adding the same servers again on later popups.
            if (!_serversFiled && _dsPlatformSelect.SelectedItem != null && _dsPlatformSelect.SelectedItem.ToString() == "Microsoft SQL Server")
            {
                _dsServerSelect.Properties.Items.AddRange(SqlDataSources.Sources);
                _serversFiled = true;
            }

            e.Cancel = false;
        }
    }
}
