using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorUI.Common;
using SelroLia.DOCs.DbObfuscatorUI.Extensions;
using SelroLia.DOCs.DbObfuscatorUI.Models;
using SelroLia.DOCs.DbObfuscatorUI.Properties;

namespace SelroLia.DOCs.DbObfuscatorUI.ViewModels
{
    using Resources = SelroLia.DOCs.DbObfuscatorUI.Properties.Resources;

    public class MainViewModel : DdoViewModel, IDisposable
    {
        /// <summary>
        /// This backs ExecutionInfo and is only ever appended to, so the text grows for the whole
        /// lifetime of the view model.
        /// </summary>
        private readonly StringBuilder _executionInfoBuilder = new StringBuilder();

        /// <summary>
        /// This exists only while Start is running. It is created at the start of a run and
        /// disposed and set to null in the finally block, which is why CancelProcess and Dispose
        /// use null-conditional calls.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Set in Initialize. LoadReferenceInfoCollection and AddForbiddenDataToDdoSettings both
        /// use it, so Initialize must run before either of them.
        /// </summary>
        private ForbiddenRepository _forbiddenRepository;
        private ObfuscationManager _obfuscationManager;

        public MainViewModel()
        {
            DatabasePropertiesViewModel = CreateChildViewModel<DatabasePropertiesViewModel>();
            ObfuscationPropertiesViewModel = CreateChildViewModel<ObfuscationPropertiesViewModel>();
            ReferencesTreeViewModel = CreateChildViewModel<ReferencesTreeViewModel>();

            // Dispose removes this subscription, so the child view models stop referring to each
            // other once the main view model is disposed.
            DatabasePropertiesViewModel.PropertyChanged += ObfuscationPropertiesViewModel.DatabasePlatformPropertyChanged;
        }

        public IMessageBoxService MessageBoxService => GetService<IMessageBoxService>();

        public ISaveFileDialogService SaveFileDialogService => GetService<ISaveFileDialogService>();

        public IOpenFileDialogService OpenFileDialogService => GetService<IOpenFileDialogService>();

        public IDdoLogger Logger => GetService<IDdoLogger>();

        public IDatabaseConnectionService DatabaseConnectionService => GetService<IDatabaseConnectionService>();

        public ISettingsManager SettingsManager => GetService<ISettingsManager>();

        public DatabasePropertiesViewModel DatabasePropertiesViewModel { get; }

        public ObfuscationPropertiesViewModel ObfuscationPropertiesViewModel { get; }

        public ReferencesTreeViewModel ReferencesTreeViewModel { get; }

        /// <summary>
        /// Created on first use and then reused. Its callback assigns each reported string to
        /// ExecutionInfo, which appends the string and notifies the view.
        /// </summary>
        private ObfuscationManager ObfuscationManager => _obfuscationManager ??
                                                         (_obfuscationManager = new ObfuscationManager(
                                                             @string => ExecutionInfo = @string,
                                                             Logger));

        public bool ProcessExecuting => WaitIndicatorIsVisible || ObfuscationProcessIsRunning;

        public bool ObfuscationSettingsIsEnabled => DatabaseIsConnected && !ObfuscationProcessIsRunning;

        /// <summary>
        /// Cancel can be used once per run. After CancelProcess sets the request flag, this stays
        /// false until the finally block in Start clears the flag.
        /// </summary>
        public bool ObfuscationCancelOperationIsEnabled => ObfuscationProcessIsRunning && !ObfuscationCancelOperationRequested;

        public bool WaitIndicatorIsVisible
        {
            get => GetValue<bool>();
            // SetValue stores the value by property name and runs the callback only when the value
            // actually changes, so dependent flags are raised only on real transitions.
            private set => SetValue(value, () => RaisePropertyChanged(nameof(ProcessExecuting)));
        }

        public bool ObfuscationProcessIsRunning
        {
            get => GetValue<bool>();
            private set => SetValue(value, () => RaisePropertiesChanged(
                nameof(ProcessExecuting),
                nameof(ObfuscationSettingsIsEnabled),
                nameof(ObfuscationCancelOperationIsEnabled)
            ));
        }

        public bool ObfuscationCancelOperationRequested
        {
            get => GetValue<bool>();
            private set => SetValue(value, () => RaisePropertyChanged(nameof(ObfuscationCancelOperationIsEnabled)));
        }

        public bool DatabaseIsConnected
        {
            get => GetValue<bool>();
            private set => SetValue(value, () => RaisePropertyChanged(nameof(ObfuscationSettingsIsEnabled)));
        }

        public string DialogInitialDirectory => SettingsManager.DefaultInitialDirectory;

        public string ExecutionInfo
        {
            // Each read builds the full accumulated text again.
            get => _executionInfoBuilder.ToString();
            // Assigning appends instead of replacing. Assigning "a" and then "b" makes
            // ExecutionInfo read "ab".
            private set
            {
                _executionInfoBuilder.Append(value);
                RaisePropertyChanged(nameof(ExecutionInfo));
            }
        }

        [Command]
        public void ScrollTextBoxToEnd(TextBox textBox)
        {
            textBox?.ScrollToEnd();
        }

        [Command]
        public override void Initialize()
        {
            // The forbidden lists and DdoSettings are both replaced before base.Initialize runs.
            _forbiddenRepository = SettingsManager.LoadForbiddenParameters();

            DdoSettings = SettingsManager.LoadDdoSettings();

            base.Initialize();
        }

        [Command]
        public void Exit(CancelEventArgs e)
        {
            var result = MessageBoxService.ShowMessage(Resources.AppCloseQuestion, Resources.Exit, MessageButton.YesNoCancel,
                MessageIcon.Question);

            // Only Yes lets the window close.
            e.Cancel = result != MessageResult.Yes;
        }

        [Command]
        public void ApplicationExit(Window window)
        {
            window.Close();
        }

        [Command]
        public void SaveSettings()
        {
            // This saves to the default settings path. ExecuteAction catches any exception and
            // reports it instead of letting it reach the command.
            ExecuteAction(() => SaveSettingsCore(SettingsManager.SettingsFilePath));
        }

        [Command]
        public void SaveSettingsAs()
        {
            ExecuteAction(SaveSettingsAsCore);
        }

        [Command]
        public void LoadSettings()
        {
            ExecuteAction(LoadSettingsCore);
        }

        [AsyncCommand(CanExecuteMethodName = nameof(CanConnectDatabase))]
        public async Task LoadReferences()
        {
            // LoadReferenceInfoCollection runs as a separate task. ConfigureAwait(true) resumes on
            // the captured context, so clearing the indicator and any error dialog happen back on
            // the calling thread. The indicator is cleared on both the success path and the
            // failure path.
            WaitIndicatorIsVisible = true;

            try
            {
                await Task.Factory.StartNew(LoadReferenceInfoCollection).ConfigureAwait(true);
                WaitIndicatorIsVisible = false;
            }
            catch (Exception exception)
            {
                WaitIndicatorIsVisible = false;
                ErrorHandling(exception);
            }
        }

        [Command(CanExecuteMethodName = nameof(ObfuscationIsEnabled))]
        public void DisconnectDatabase()
        {
            DatabaseIsConnected = false;
            ReferencesTreeViewModel.ReferenceInfoCollection = null;
        }

        [AsyncCommand(CanExecuteMethodName = nameof(ObfuscationIsEnabled))]
        public async Task Start()
        {
            ObfuscationProcessIsRunning = true;
            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                var token = _cancellationTokenSource.Token;

                Action action = () => RunDbObfuscationCore(token);

                await Task.Factory.StartNew(action, token).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                ObfuscationCanceledHandling();
            }
            catch (Exception exception)
            {
                ErrorHandling(exception);
            }
            finally
            {
                // Every outcome resets the token and both flags, so Start becomes available again
                // and Cancel stays off until the next run.
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                ObfuscationProcessIsRunning = false;
                ObfuscationCancelOperationRequested = false;
            }
        }

        [Command(CanExecuteMethodName = nameof(CanCancelObfuscationProcess))]
        public void CancelProcess()
        {
            // The dialog's default result is No, so dismissing it without choosing leaves the run
            // going.
            var messageResult = MessageBoxService.ShowMessage(Resources.AbortObfuscationQuestion, Resources.Cancel,
                MessageButton.YesNoCancel, MessageIcon.Question, MessageResult.No);

            if (messageResult == MessageResult.Yes)
            {
                // This only signals the token. The task stops at its next check, and until then
                // the run keeps going.
                _cancellationTokenSource?.Cancel();

                ObfuscationCancelOperationRequested = true;
            }
        }

        /// <summary>
        /// These methods wrap the derived flags so the command attributes can name them as
        /// CanExecute methods.
        /// </summary>
        public bool ObfuscationIsEnabled()
        {
            return ObfuscationSettingsIsEnabled;
        }

        public bool CanConnectDatabase()
        {
            return !DatabaseIsConnected;
        }

        public bool CanCancelObfuscationProcess()
        {
            return ObfuscationCancelOperationIsEnabled;
        }

        public void Dispose()
        {
            _cancellationTokenSource?.Dispose();

            DatabasePropertiesViewModel.PropertyChanged -= ObfuscationPropertiesViewModel.DatabasePlatformPropertyChanged;
        }

        private void LoadReferenceInfoCollection()
        {
            // The settings are checked before any connection attempt. An exception from here or
            // from ConnectToDb reaches the catch in LoadReferences.
            ChecksHelper.CheckDatabaseConnectionSettings(DdoSettings.Database);

            // databaseInfo is disposed when this block ends. DatabaseIsConnected therefore records
            // that loading succeeded, not that an object is kept open.
            using (var databaseInfo = DatabaseConnectionService.ConnectToDb(DdoSettings))
            {
                // Reading ExecutionInfo back returns all the accumulated text, not only this
                // description.
                ExecutionInfo = DatabaseInfoExtensions.GetDatabaseDescription(databaseInfo);
                Logger.Info(ExecutionInfo);

                ReferencesTreeViewModel.ReferenceInfoCollection =
                    ReferenceInfoLoader.GetReferences(databaseInfo, DdoSettings, _forbiddenRepository);

                // Set only after the references have loaded. An exception earlier in the block
                // leaves the flag false.
                DatabaseIsConnected = true;

                ObfuscationPropertiesViewModel.UpdateProperties();
            }
        }

        private void RunDbObfuscationCore(CancellationToken cancellationToken)
        {
            ChecksHelper.CheckDatabaseObfuscationSettings(DdoSettings);

            // The tree selections are written into DdoSettings before the run, just as
            // SaveSettingsCore does before saving.
            ReferencesTreeViewModel.UpdateDdoSettings();

            // The forbidden references and parameters loaded in Initialize are added to the
            // exclusion lists of the live DdoSettings.
            AddForbiddenDataToDdoSettings();

            cancellationToken.ThrowIfCancellationRequested();

            var databaseInfo = DatabaseConnectionService.ConnectToDb(DdoSettings);

            cancellationToken.ThrowIfCancellationRequested();

            ObfuscationManager.Obfuscate(databaseInfo, DdoSettings, cancellationToken);
        }

        private void ObfuscationCanceledHandling()
        {
            var message = Resources.OperationAbortedByUser;

            // The leading newline separates this message from the progress text before it.
            ExecutionInfo = Environment.NewLine + message;

            Logger.Info(message);

            MessageBoxService.ShowMessage(message, Resources.Cancel, MessageButton.OK, MessageIcon.Warning);
        }

        private void LoadSettingsCore()
        {
            // If the open dialog is cancelled, the current DdoSettings stays unchanged.
            OpenFileDialogService.Filter = Resources.XmlFileDialogFilter;

            if (!OpenFileDialogService.ShowDialog())
            {
                return;
            }

            // The loaded file replaces DdoSettings as a whole object.
            DdoSettings = SettingsManager.LoadDdoSettings(OpenFileDialogService.File.GetFullName());
        }

        private void SaveSettingsAsCore()
        {
            var result = SaveFileDialogService.ShowDialog();

            if (result)
            {
                // If the save dialog is cancelled, nothing is written and no message is shown.
                SaveSettingsCore(SaveFileDialogService.File.GetFullName());
            }
        }

        private void SaveSettingsCore(string settingsFilePath)
        {
            // The tree state is copied into DdoSettings first, so the saved file matches what the
            // tree shows.
            ReferencesTreeViewModel.UpdateDdoSettings();

            SettingsManager.SaveDdoSettings(DdoSettings, settingsFilePath);

            MessageBoxService.ShowMessage(Resources.SettingsSaved, Resources.Message, MessageButton.OK, MessageIcon.Information);
        }

        private void AddForbiddenDataToDdoSettings()
        {
            DdoSettings.ExcludedReferences.AddRange(_forbiddenRepository.ForbiddenReferences);
            DdoSettings.ExcludedParameters.AddRange(_forbiddenRepository.ForbiddenParameters);
        }

        private void ExecuteAction(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception exception)
            {
                ErrorHandling(exception);
            }
        }

        private void ErrorHandling(Exception exception)
        {
            // For example, the message reads Resources.OperationFailed, then ".", then a newline,
            // then the exception's own message. The same text goes to both the message box and the
            // log.
            var message = Resources.OperationFailed + "." + Environment.NewLine + exception.Message;

            MessageBoxService.ShowMessage(message, Resources.Error, MessageButton.OK, MessageIcon.Error);

            Logger.Error(message);
        }
    }
}
