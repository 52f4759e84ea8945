/*
 * Shows and saves the wizard page for the event (notification) service. Each property reads or
 * writes a MainForm control, so the page keeps no state of its own. Initialize fills the controls
 * from the stored event service configuration. SaveSettings then decides whether the Windows
 * service must be installed, uninstalled or started, and copies the page values into the setup
 * configuration. AfterShow blocks leaving the page until the authorization user name validates.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraWizard;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.ServerSetup
{
    public sealed partial class MainForm
    {
		#region Класс EventServerPage

		private class EventServerPage : SetupWizardPage
		{		
			#region Конструктор

			public EventServerPage(MainForm owner) : base(owner)
			{
			}

			#endregion

			#region Свойства

			public override BaseWizardPage Page {get{return MainForm._wpEventServer;}}
			public override PageType Type {get {return PageType.EventServer;}}
			public String Instance {get {return MainForm._esInstanceEdit.Text;} set {MainForm._esInstanceEdit.Text = value;}}
			public Boolean DefaultInstance {get {return MainForm._esDefaultInstanceCheck.Checked;} set {MainForm._esDefaultInstanceCheck.Checked = value;}}
			public ServiceStartMode StartMode {get {return GetStartMode(MainForm._esStartModeSelect.SelectedIndex);} set {MainForm._esStartModeSelect.SelectedIndex = GetSelectedIndex(value);}}
			/// <summary>
			/// Text that does not parse as an integer is read as 0 minutes rather than raising an
			/// error.
			/// </summary>
			public Int32 Delay {get {Int32 result; return Int32.TryParse(MainForm._esDelayEdit.Text, out result) ? result : 0;} set {MainForm._esDelayEdit.Text = value.ToString();}}
			/// <summary>
			/// Unparsable text falls back to 1, so at least one task thread is reported.
			/// </summary>
			public Int32 TaskThreadCount {get {Int32 result; return Int32.TryParse(MainForm._esTaskThreadCountEdit.Text, out result) ? result : 1;} set {MainForm._esTaskThreadCountEdit.Text = value.ToString();}}
			public Boolean UseTransactions {get {return MainForm._esUseTransactionsCheck.Checked;} set {MainForm._esUseTransactionsCheck.Checked = value;}}
			/// <summary>
			/// The page is skipped in custom setup and whenever the welcome page did not select the
			/// event service.
			/// </summary>
			public override Boolean Visible {get {return !MainForm.CustomSetup && Pages.Welcome.SetupEventService;}}
            public String SystemWorkingFolderPath { get { return MainForm._workingFolderBtnEdit.Text; } set { MainForm._workingFolderBtnEdit.Text = value; } }

            #endregion

            #region Методы

            public override void Initialize()
			{
				Instance = EventServiceConfiguration.InstanceName;
				// An empty stored instance name means the default instance is in use.
				DefaultInstance = EventServiceConfiguration.InstanceName.Length == 0;
				Delay = EventServiceConfig.DelayMinutes;
				TaskThreadCount = EventServiceConfig.TaskThreadCount;
				UseTransactions = EventServiceConfig.UseTransactions;
				StartMode = EventServiceConfig.StartMode;

                // When no working folder is stored, it defaults to an EventServiceFiles folder
                // under the common application data folder, named by the product key.
                if (String.IsNullOrEmpty(EventServiceConfig.SystemWorkingFolderPath))
                {
                    SystemWorkingFolderPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        ProductConfiguration.ProductKey,
                        "EventServiceFiles"
                    );
                }
                else
                {
                    SystemWorkingFolderPath = EventServiceConfig.SystemWorkingFolderPath;
                }

                MainForm._esAuthorizationSettings.SetSettings(EventServiceConfig.AuthorizationSettings);

				// Instance name and default-instance choice are shown but locked, so a user cannot
				// change the service identity on this page.
				MainForm._esInstanceEdit.Enabled = MainForm._esDefaultInstanceCheck.Enabled = false;
			}

			public override void LoadSettings(SetupConfiguration settings)
			{
			}

			public override void SaveSettings(SetupConfiguration settings)
			{
				SetupLogger.NLog.Info(" * Сохранение настроек службы уведомлений");

				Boolean setupApplicationServer = settings.Switches.SetupApplicationServer;
				// The event service is installed only when the application server is also being
				// set up; with that switch off, the event service switch is ignored.
				Boolean setupEventService      = settings.Switches.SetupEventService && setupApplicationServer;

				// These are the defaults for a machine where the service does not exist yet:
				// install if selected, start only if services are to be started, never uninstall.
				settings.EventServerConfig.StartServer   = settings.Switches.StartServices && setupEventService;
				settings.EventServerConfig.InstallServer = setupEventService;
				settings.EventServerConfig.UninstallServer = false;

				// Errors while looking up the service are only logged; when the lookup returns
				// null, the defaults above stand.
				var serviceDispatcher = WinServicesHelper.GetService(EventServiceConfiguration.ServiceName, (exception) =>
				{
					SetupLogger.NLog.Error(exception);
				});

				if (serviceDispatcher != null)
				{
					serviceDispatcher.TraceLogger = text => SetupLogger.NLog.Trace(text);
					SetupLogger.NLog.Info($"  - Сервис '{EventServiceConfiguration.ServiceName}' найден");
					SetupLogger.NLog.Info($"  - настройка сервиса файлов:     {settings.Switches.SetupEventService.AsReadable()}");
					SetupLogger.NLog.Info($"  - текущее имя сервиса:          '{Instance}'");
					SetupLogger.NLog.Info($"  - текущий режим запуска:        {StartMode}");
					SetupLogger.NLog.Info($"  - предыдущее имя сервиса:       '{EventServiceConfiguration.InstanceName}'");
					SetupLogger.NLog.Info($"  - предыдущий режим запуска:     {settings.EventServerConfig.StartMode}");

					// An existing service is removed when the service is deselected, its instance
					// name or start mode differs, its binaries are not the current version, or the
					// authorization settings were edited. The start mode here is compared with the
					// value still held in settings, which is overwritten later in this method, so
					// this check must run first.
					settings.EventServerConfig.UninstallServer = !settings.Switches.SetupEventService || EventServiceConfiguration.InstanceName != Instance || settings.EventServerConfig.StartMode != StartMode ||
						!serviceDispatcher.IsCurrentVersion() || MainForm._esAuthorizationSettings.IsModified(settings.EventServerConfig.AuthorizationSettings);

					// When nothing forces removal, the installed service is reused and only needs
					// starting, unless the wizard runs in editor mode, where it is still
					// reinstalled.
					if (!settings.EventServerConfig.UninstallServer)
					{
						if (!MainForm.EditorModeOnly)
							// если запускается не из редактора, то сервис не нужно переустанавливать
							settings.EventServerConfig.InstallServer = false;

						settings.EventServerConfig.StartServer = true;
					}
				}

				SetupLogger.NLog.Info($"  - установка сервиса:            {settings.EventServerConfig.InstallServer.AsReadable()}");
				SetupLogger.NLog.Info($"  - удаление сервиса:             {settings.EventServerConfig.UninstallServer.AsReadable()}");
				SetupLogger.NLog.Info($"  - запуск сервиса:               {settings.EventServerConfig.StartServer.AsReadable()}");

				// Page values are copied only after the install and uninstall decision, because
				// that decision compared the old StartMode and authorization values with the page.
				settings.EventServerConfig.DelayMinutes    = Delay;
				settings.EventServerConfig.TaskThreadCount = TaskThreadCount;
				settings.EventServerConfig.UseTransactions = UseTransactions;
				settings.EventServerConfig.StartMode       = StartMode;

                settings.EventServerConfig.SystemWorkingFolderPath = SystemWorkingFolderPath;

                // The event service is pointed at the same port as the application server.
                settings.EventServerConfig.ServerPort = settings.AppServerConfig.Port;

                // Filled last, after IsModified has compared the control against the old
                // authorization values.
                MainForm._esAuthorizationSettings.FillSettings(settings.EventServerConfig.AuthorizationSettings);
        	}

            public override Boolean BeforeShow()
            {
                return true;
            }

            public override Boolean AfterShow()
			{
				return MainForm._esAuthorizationSettings.ValidateUsername();
			}			
			
			#endregion
		}

		#endregion
	}
}
