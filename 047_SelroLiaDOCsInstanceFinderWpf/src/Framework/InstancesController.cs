using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.InstanceFinder.Wpf.ViewModel;
using SelroLia.DOCs.Model.InstanceFinder;

namespace SelroLia.DOCs.InstanceFinder.Wpf.Framework
{
	/// <summary>
	/// Fills the main view model: the clients and servers tabs from the installed instances (052's
	/// reading of the registry, the services and the listening processes), the commands of the
	/// window and of the rows, and the periodic refresh while it is enabled.
	/// </summary>
	internal sealed class InstancesController : IDisposable
	{
		// The programs the server commands start, from the server's program folder.
		private const string ServerProfilerExeName = "ServerProfiler.exe";
		private const string ServerSetupExeName = "ServerSetup.exe";

		private static readonly TimeSpan AutoRefreshPeriod = TimeSpan.FromSeconds(5);

		private readonly IFifoActionExecutor _wpfExecutor;
		private readonly IFifoActionExecutor _backgroundExecutor = new FifoActionExecutor("InstanceFinder.Refresh");
		private readonly SingleRunPerTimeOnExecutor _refreshExecutor;
		private readonly Dictionary<ServerRowViewModel, ServerConfigurationInfo> _servers = new Dictionary<ServerRowViewModel, ServerConfigurationInfo>();
		private readonly Dictionary<ClientRowViewModel, ClientConfigurationInfo> _clients = new Dictionary<ClientRowViewModel, ClientConfigurationInfo>();
		private readonly DelegateCommand _startService;
		private readonly DelegateCommand _stopService;
		private readonly DelegateCommand _runClient;
		private Timer _timer;

		public InstancesController(IFifoActionExecutor wpfExecutor)
		{
			_wpfExecutor = wpfExecutor;
			_refreshExecutor = new SingleRunPerTimeOnExecutor(_backgroundExecutor);

			Main = new MainViewModel(wpfExecutor)
			{
				Clients = new ClientTabViewModel(wpfExecutor),
				Servers = new ServerTabViewModel(wpfExecutor)
			};

			Main.Tabs.Add(new TabViewModel(wpfExecutor) { Caption = Properties.Resources.ClientsTabCaption, Content = Main.Clients });
			Main.Tabs.Add(new TabViewModel(wpfExecutor) { Caption = Properties.Resources.ServersTabCaption, Content = Main.Servers });

			_startService = new DelegateCommand(row => ControlService((ServerRowViewModel)row, start: true), () => true);
			_stopService = new DelegateCommand(row => ControlService((ServerRowViewModel)row, start: false), () => true);
			_runClient = new DelegateCommand(row => Start(_clients[(ClientRowViewModel)row].ExePath), () => true);

			// A manual refresh also lifts the lock a failed refresh set on the automatic one.
			Main.RefreshAll = new DelegateCommand(() =>
			{
				Main.RefreshLockedByError = false;
				RefreshInBackground();
			}, () => true);
			Main.Elevate = new DelegateCommand(() => ElevationHelper.TryElevate(askUser: false), () => true);
			Main.RunServerProfiler = new DelegateCommand(() => RunServerProgram(Main.Servers.SelectedItem, ServerProfilerExeName), () => Main.Servers.SelectedItem != null);
			Main.RunServerSetup = new DelegateCommand(() => RunServerProgram(Main.Servers.SelectedItem, ServerSetupExeName), () => Main.Servers.SelectedItem != null);
			Main.MakeFullBackup = new DelegateCommand(() => MakeFullBackup(Main.Servers.SelectedItem), () => Main.Servers.SelectedItem != null);

			Main.SelectedTab = Main.Tabs[0];
		}

		public MainViewModel Main { get; }

		/// <summary>
		/// Reads the instances now, then again every few seconds while automatic refresh is on and
		/// no refresh failed.
		/// </summary>
		public void Start()
		{
			RefreshInBackground();
			_timer = new Timer(_ =>
			{
				if (Main.AutoRefreshEnabled == true && !Main.RefreshLockedByError)
				{
					RefreshInBackground();
				}
			}, null, AutoRefreshPeriod, AutoRefreshPeriod);
		}

		private void RefreshInBackground() => _refreshExecutor.Execute(() =>
		{
			try
			{
				Refresh();
			}
			catch (Exception e)
			{
				Main.RefreshLockedByError = true;
				_wpfExecutor.Add(() => MessageBox.Show(e.Message, e.GetType().Name, MessageBoxButton.OK, MessageBoxImage.Error));
			}
		});

		/// <summary>
		/// Replaces the rows of both tabs with the instances installed now; the selected server is
		/// kept when it is still there.
		/// </summary>
		public void Refresh()
		{
			DOCsInstanceInformationProvider.GetInfos(out var clients, out var servers);
			Fill(clients, servers);
		}

		internal void Fill(List<ClientConfigurationInfo> clients, List<ServerConfigurationInfo> servers)
		{
			lock (_servers)
			{
				_clients.Clear();
				_servers.Clear();

				var clientRows = clients.Select(CreateClientRow).ToList();
				var serverRows = servers.Select(CreateServerRow).ToList();

				var selected = Main.Servers.SelectedItem;
				Main.Clients.Items = clientRows;
				Main.Servers.Items = serverRows;
				Main.Servers.SelectedItem = selected == null ? null
					: serverRows.FirstOrDefault(x => x.ServiceName == selected.ServiceName && x.InstanceName == selected.InstanceName && x.Port == selected.Port);
			}
		}

		private ClientRowViewModel CreateClientRow(ClientConfigurationInfo info)
		{
			var version = CreateVersionInfo(info.Key.Version, info.ExeVersion);
			var row = new ClientRowViewModel(info.Key.ProductName, info.Key.Language, info.Key.SetupDirectory, version, _runClient, _wpfExecutor, info.Key.InstanceName);
			_clients.Add(row, info);
			return row;
		}

		private ServerRowViewModel CreateServerRow(ServerConfigurationInfo info)
		{
			var process = info.Process;
			var setupDirectory = info.Key?.SetupDirectory;
			var exePath = process?.ServiceExePath;

			var row = new ServerRowViewModel(CreateVersionInfo(info.Key?.Version, process?.ExeVersion), _wpfExecutor,
				_startService, _stopService, Main.RunServerProfiler, Main.RunServerSetup, Main.MakeFullBackup)
			{
				ProductName = info.Key?.ProductName,
				InstanceName = info.Key?.InstanceName,
				Language = info.Key?.Language,
				SetupDirectory = setupDirectory,
				Port = string.Join(", ", info.AllPorts),
				SqlServer = info.SqlServer,
				Database = info.Database,
				ServiceName = info.ServiceInfo?.ServiceName,
				ServiceExePath = exePath,
				ServiceState = process?.State ?? ServiceState.None,
				// A service can be started or stopped; a process with no service behind it can not.
				CanStart = info.ServiceInfo?.ServiceName != null && info.ServiceInfo.State == ServiceState.Stopped,
				CanStop = info.ServiceInfo?.ServiceName != null && info.ServiceInfo.State == ServiceState.Running,
				IsExternal = info.ServiceInfo == null,
				HasExited = process == null || process.Pid == 0 ? (bool?)null : !IsRunning(process.Pid),
				IsDependency = info.IsLinkedService,
				IsSetupPathExist = !string.IsNullOrEmpty(setupDirectory) && Directory.Exists(setupDirectory),
				IsServiceExePathExist = !string.IsNullOrEmpty(exePath) && File.Exists(exePath),
				IsServicePathInSetupDirectory = !string.IsNullOrEmpty(exePath) && !string.IsNullOrEmpty(setupDirectory)
					&& Path.GetFullPath(exePath).StartsWith(Path.GetFullPath(setupDirectory), StringComparison.OrdinalIgnoreCase)
			};

			_servers.Add(row, info);
			return row;
		}

		/// <summary>
		/// The installed version against the executable's file version: equal when the file's
		/// version starts with the installed one; unknown (null) when either is missing.
		/// </summary>
		private VersionInfoViewModel CreateVersionInfo(string installedVersion, string fileVersion) => new VersionInfoViewModel(_wpfExecutor)
		{
			InstalledVersion = installedVersion,
			FileVersion = fileVersion,
			IsVersionOk = string.IsNullOrEmpty(installedVersion) || string.IsNullOrEmpty(fileVersion)
				? (bool?)null
				: fileVersion.StartsWith(installedVersion, StringComparison.Ordinal)
		};

		private static bool IsRunning(int pid)
		{
			try
			{
				using (var process = Process.GetProcessById(pid))
				{
					return !process.HasExited;
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		private void ControlService(ServerRowViewModel row, bool start)
		{
			// Services are started and stopped by an administrator only.
			if (!ElevationHelper.TryElevate())
			{
				return;
			}

			_backgroundExecutor.Add(() =>
			{
				using (var controller = new ServiceController(row.ServiceName))
				{
					if (start)
					{
						controller.Start();
					}
					else
					{
						controller.Stop();
					}
				}
			});
			RefreshInBackground();
		}

		private static void RunServerProgram(ServerRowViewModel row, string exeName)
		{
			// The server's programs are installed beside its service, else in its setup folder.
			var folder = !string.IsNullOrEmpty(row.ServiceExePath) ? Path.GetDirectoryName(row.ServiceExePath) : row.SetupDirectory;
			Start(Path.Combine(folder ?? string.Empty, exeName));
		}

		private void MakeFullBackup(ServerRowViewModel row)
		{
			var key = _servers.TryGetValue(row, out var info) ? info.Key : null;
			if (key == null)
			{
				return;
			}

			_backgroundExecutor.Add(() => new FullBackupEngine().MakeFullBackup(key));
		}

		private static void Start(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				MessageBox.Show(path, Properties.Resources.ProgramNotFound, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			Process.Start(new ProcessStartInfo(path) { WorkingDirectory = Path.GetDirectoryName(path) })?.Dispose();
		}

		public void Dispose()
		{
			_timer?.Dispose();
			_backgroundExecutor.Dispose();
		}
	}
}
