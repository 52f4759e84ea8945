namespace SelroLia.DOCs.InstanceFinder.Wpf.View
{
	using System.Windows;

	using SelroLia.DOCs.InstanceFinder.Wpf.ViewModel;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.InstanceFinder;
	using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
	using DevExpress.Xpf.Core;

	/// <summary>
	/// Окно настроек процесса создания полного образа базы данных и файлового хранилища.
	/// </summary>
	public partial class FullBackupSettingsWindow : ThemedWindow
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="FullBackupSettingsWindow"/>.
		/// </summary>
		public FullBackupSettingsWindow()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Отображает модальное окно.
		/// </summary>
		/// <param name="databaseServerType">Тип работы базы данных.</param>
		/// <param name="serverType">Тип сервера.</param>
		/// <param name="server">Сервер недоступный по сети.</param>
		/// <param name="needMakeDatabaseBackup">Необходимость создания резервной копии базы данных.</param>
		/// <param name="needRequestNetworkCredentials">Значение, указывающее, вводится ли имя пользователя и пароль для доступа к серверу по сети.</param>
		/// <param name="fullBackupFileName">Имя файла полного образа БД и файлового хранилища.</param>
		/// <param name="databaseBackupFormat">Формат резервной копии базы данных.</param>
		/// <param name="makeDatabaseBackupCompression">Значение, указывающее, установлен ли флаг использования сжатия при создании резервной копии базы данных.</param>
		/// <param name="login">Имя пользователя для доступа к удаленному серверу.</param>
		/// <param name="password">Пароль пользователя для доступа к удаленному серверу.</param>
		/// <param name="physicalPath">Путь к резервной копии файлового хранилища на удаленном сервере.</param>
		/// <param name="networkPath">Путь для доступа по сети к каталогу с резервной копией файлового хранилища.</param>
		/// <param name="oracleHome">Путь к каталогу установки клиента Oracle.</param>
		public static bool ShowDialog(
			DatabaseServerType databaseServerType,
			ServerConfigurationTypes serverType,
			string server,
			bool needMakeDatabaseBackup,
			bool needRequestNetworkCredentials,
			ref string fullBackupFileName,
			out string databaseBackupFormat,
			out bool makeDatabaseBackupCompression,
			out string login,
			out string password,
			out string physicalPath,
			out string networkPath,
			out string oracleHome)
		{
			// C# requires every out parameter to be assigned on all paths, so these defaults are
			// what the caller receives when the dialog is cancelled.
			databaseBackupFormat = null;
			makeDatabaseBackupCompression = false;
			login = null;
			password = null;
			physicalPath = null;
			networkPath = null;
			oracleHome = null;

			// The view model is not created here; it is taken from the DataContext the window sets
			// up while initializing, so the cast fails if that DataContext is not a
			// FullBackupSettingsViewModel.
			var window = new FullBackupSettingsWindow();
			FullBackupSettingsViewModel viewModel = (FullBackupSettingsViewModel)window.DataContext;

			// Initialization must happen before ShowDialog, because ShowDialog blocks until the
			// window closes and the bindings read these values on first display.
			viewModel.CustomInitialize(
				databaseServerType,
				server,
				fullBackupFileName,
				needMakeDatabaseBackup,
				needRequestNetworkCredentials);

			// The bool? result of Window.ShowDialog is ignored; cancellation is decided only by
			// the view model's IsCanceled flag.
			window.ShowDialog();

			// fullBackupFileName is passed by ref, so on cancel the caller keeps its original
			// value, while all out values stay at the defaults above.
			if (!viewModel.IsCanceled)
			{
				fullBackupFileName = viewModel.FullBackupFileName;
				databaseBackupFormat = viewModel.DatabaseBackupFormat;
				makeDatabaseBackupCompression = viewModel.MakeDatabaseBackupCompression;
				login = viewModel.Login;
				password = viewModel.Password;
				physicalPath = viewModel.RemotePhysicalPath;
				networkPath = viewModel.NetworkPath;
				oracleHome = viewModel.OracleHome;
			}

			// Returns true only when the dialog was confirmed, which is the same condition under
			// which the outputs were copied from the view model.
			return !viewModel.IsCanceled;
		}
	}

}
