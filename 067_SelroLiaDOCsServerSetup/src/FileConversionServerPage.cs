/*
 * Shows and saves the wizard page for the file conversion service: the server address, the account
 * used by the service and its authorization settings. Properties map straight onto MainForm
 * controls. Initialize fills them from the stored configuration, with defaults for an empty
 * address or user. SaveSettings chooses install, uninstall and start flags from the switches and
 * from the state of any existing Windows service, then writes the page values back. Unlike the
 * event page, visibility depends only on the welcome page selection, so the page also appears in
 * custom setup.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraWizard;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.FileConversionServiceConfig;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.ServerSetup
{
	public sealed partial class MainForm
	{
		#region Класс FileConversionServerPage

		private class FileConversionServerPage : SetupWizardPage
		{
			#region Конструктор

			public FileConversionServerPage(MainForm owner) : base(owner)
			{
			}

			#endregion

			#region Свойства

			public String ServerDocs {get {return MainForm._fcsServerTextEdit.Text;} set {MainForm._fcsServerTextEdit.Text = value;}}
			public String Password {get {return MainForm._fcsUserPasswordEdit.Text;} set {MainForm._fcsUserPasswordEdit.Text = value;}}
			public String User {get {return MainForm._fcsUserTextEdit.Text;} set {MainForm._fcsUserTextEdit.Text = value;}}
			public override BaseWizardPage Page {get {return MainForm._wpFileConversionServer;}}
			public override PageType Type {get {return PageType.FileConversionServer;}}
			public override Boolean Visible {get {return Pages.Welcome.SetupFileConversionServer;}}

			#endregion

			#region Методы

			public override void Initialize()
			{
				// An empty stored address becomes localhost with the configured server port, for
				// example "localhost:8080" when the port is 8080.
				ServerDocs = String.IsNullOrEmpty(FileConversionServerConfig.ServerDocs) ? String.Format("localhost:{0}", ServerConfig.Port) : FileConversionServerConfig.ServerDocs;
				User = FileConversionServerConfig.User;
				Password = FileConversionServerConfig.Password;

				// Without a stored user, a localized default account name is put in.
				if (String.IsNullOrEmpty(User))
				{
					User = Texts.FileConversionService;
				}

                MainForm._fcsAuthorizationSettings.SetSettings(FileConversionServerConfig.AuthorizationSettings);
            }

			public override void LoadSettings(SetupConfiguration settings)
			{
			}

			public override void SaveSettings(SetupConfiguration settings)
			{
				SetupLogger.NLog.Info(" * Сохранение настроек сервера конвертации файлов");

				// Defaults for a machine without the service: install if selected, start only if
				// services are started as well, never uninstall.
				settings.FileConversionServiceConfig.StartServer = settings.Switches.StartServices && settings.Switches.SetupFileConversionService;
				settings.FileConversionServiceConfig.InstallServer = settings.Switches.SetupFileConversionService;
				settings.FileConversionServiceConfig.UninstallServer = false;

				// Lookup errors are only logged; when no service object comes back, the defaults
				// above are kept.
				var serviceDispatcher = WinServicesHelper.GetService(FileConversionServiceConfiguration.ServiceName, (exception) =>
				{
					SetupLogger.NLog.Error(exception);
				});

				if (serviceDispatcher != null)
				{
					serviceDispatcher.TraceLogger = text => SetupLogger.NLog.Trace(text);
					SetupLogger.NLog.Info($"  - Сервис '{FileConversionServiceConfiguration.ServiceName}' найден");
					SetupLogger.NLog.Info($"  - настройка сервиса конвертации файлов:     {settings.Switches.SetupFileConversionService.AsReadable()}");

					// An existing service is removed when it is deselected, out of date, or its
					// authorization settings were changed on the page.
					settings.FileConversionServiceConfig.UninstallServer = !settings.Switches.SetupFileConversionService || !serviceDispatcher.IsCurrentVersion() || 
						MainForm._fcsAuthorizationSettings.IsModified(settings.FileConversionServiceConfig.AuthorizationSettings);

					// If the service can stay, installing it again is skipped outside editor mode
					// and the service is just started.
					if (!settings.FileConversionServiceConfig.UninstallServer)
					{
						if (!MainForm.EditorModeOnly)
							// если запускается не из редактора, то сервис не нужно переустанавливать
							settings.FileConversionServiceConfig.InstallServer = false;

						settings.FileConversionServiceConfig.StartServer = true;
					}
				}

				SetupLogger.NLog.Info($"  - установка сервиса:            {settings.FileConversionServiceConfig.InstallServer.AsReadable()}");
				SetupLogger.NLog.Info($"  - удаление сервиса:             {settings.FileConversionServiceConfig.UninstallServer.AsReadable()}");
				SetupLogger.NLog.Info($"  - запуск сервиса:               {settings.FileConversionServiceConfig.StartServer.AsReadable()}");

				settings.FileConversionServiceConfig.ServerDocs = ServerDocs;
				settings.FileConversionServiceConfig.User = User;
				// A new MD5HashString is built only when the field differs from the stored value,
				// so a value loaded unchanged by Initialize is kept as it is.
				if (!settings.FileConversionServiceConfig.Password.Equals(Password))
					settings.FileConversionServiceConfig.Password = new MD5HashString(Password);

                // Comes after IsModified above, so that check compared the page with the old
                // values.
                MainForm._fcsAuthorizationSettings.FillSettings(settings.FileConversionServiceConfig.AuthorizationSettings);
            }

			public override Boolean AfterShow()
			{
				return MainForm._fcsAuthorizationSettings.ValidateUsername();
			}

			#endregion
		}

		#endregion
	}
}
