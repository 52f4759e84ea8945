/*
 * Starts the desktop profiler: the static constructor sets the thread culture, then startup
 * registers a UI-thread exception handler, sets formatting, theme, a DI-registered logger and
 * logging, and scans command-line arguments. A "nogrid" argument sets TraceOptions.NoGrid, and the
 * first existing file with a trace extension opens directly in a ProfilerWindow; without one, the
 * AuthorizationWindow is shown instead. Unhandled dispatcher exceptions are logged and shown
 * rather than ending the process.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using DevExpress.Xpf.Core;
using Microsoft.Extensions.DependencyInjection;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.IoC;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server.ServerProfiler.UI;
using SelroLia.DOCs.ServerProfiler.Common;
using SelroLia.DOCs.ServerProfiler.Common.Extensions;
using SelroLia.DOCs.ServerProfiler.Common.Tracing;

namespace SelroLia.DOCs.Server.ServerProfiler
{
	public partial class App
	{
		private readonly string _noGridArg = "nogrid";

		static App()
		{
			ProductConfiguration.SetCurrentThreadCulture();
		}

		private void App_OnStartup(object sender, StartupEventArgs e)
		{
			Dispatcher.UnhandledException += Dispatcher_UnhandledException;

			DataFormatterSettings.InitializeClientAppSettings(Assembly.GetExecutingAssembly());

			ApplicationThemeHelper.ApplicationThemeName = SelroLia.DOCs.UI.Utils.Helpers.DevExpressAvailableThemeManager.DefaultThemeName;

			var serviceCollection = new ServiceCollection();
			serviceCollection.AddSingleton<Microsoft.Extensions.Logging.ILogger, NLogger>();

			DOCsIoC.ConfigureServices(serviceCollection.BuildServiceProvider());

			Logger.Configure(typeof(ProfilerWindow));

			string traceFilePath = "";
			var traceFileExtensions = TraceFileExtension.ToList();
			// The loop breaks at the first matching trace file, so a "nogrid" after it is never
			// read: for arguments "x.ext nogrid" where the extension matches case-insensitively,
			// NoGrid stays false.
			foreach (var arg in e.Args)
			{
				if (arg == _noGridArg)
				{
					TraceOptions.NoGrid = true;
				}
				else if (File.Exists(arg))
				{
					var fileExtension = Path.GetExtension(arg);
					if (traceFileExtensions.Any(extension => String.Equals(fileExtension, extension, StringComparison.OrdinalIgnoreCase)))
					{
						traceFilePath = arg;
						break;
					}
				}
			}

			if (string.IsNullOrEmpty(traceFilePath))
			{
				using (var authWindow = new AuthorizationWindow())
				{
					authWindow.Show();
				}
			}
			else
			{
				var profilerWindow = new ProfilerWindow();
				profilerWindow.OpenTraceFile(traceFilePath);
				profilerWindow.Show();
			}
		}

		private static void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			var exception = ExceptionHelper.ToStringCustom(e.Exception);
			Logger.LogError(exception);
			DXMessageBox.Show(exception, ServerProfiler.Properties.Resources.Error);
			// Marking the exception handled keeps the application running after the message box
			// closes.
			e.Handled = true;
		}
	}
}
