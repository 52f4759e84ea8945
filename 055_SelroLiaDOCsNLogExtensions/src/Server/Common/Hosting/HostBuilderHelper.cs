using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.Server.Common.Hosting
{
	/// <summary>
	/// Runs a server program's service on the generic host: as a Windows service when the service
	/// control manager started the process, otherwise as a console program that stops on Ctrl+C or
	/// when the process is ended.
	/// </summary>
	public static class HostBuilderHelper
	{
		/// <summary>
		/// Creates the service, starts it and waits until the host stops.
		/// </summary>
		/// <param name="createService">Creates the service when the host starts.</param>
		/// <param name="args">The program's command line.</param>
		public static async Task Run(Func<IServiceImplementation> createService, string[] args)
		{
			if (createService == null)
				throw new ArgumentNullException(nameof(createService));

			using (IHost host = Host.CreateDefaultBuilder(args ?? Array.Empty<string>())
				.UseWindowsService()
				.ConfigureServices(services => services.AddHostedService(_ => new ServiceHost(createService)))
				.Build())
			{
				await host.RunAsync().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Starts and stops the service with the host.
		/// </summary>
		private sealed class ServiceHost : IHostedService, IDisposable
		{
			private readonly Func<IServiceImplementation> _createService;
			private IServiceImplementation _service;
			private CancellationTokenSource _consoleKeys;

			public ServiceHost(Func<IServiceImplementation> createService)
			{
				_createService = createService;
			}

			public Task StartAsync(CancellationToken cancellationToken)
			{
				_service = _createService();

				if (IsInteractiveConsole())
				{
					try
					{
						Console.Title = _service.GetConsoleTitle();
					}
					catch (Exception e) when (e is PlatformNotSupportedException || e is NotSupportedException || e is System.IO.IOException)
					{
						NLogHelper.Log.Debug(e, "The console title could not be set");
					}
				}

				_service.Start();

				if (IsInteractiveConsole())
				{
					_consoleKeys = new CancellationTokenSource();
					Task.Run(() => WatchConsoleKeys(_consoleKeys.Token));
				}

				return Task.CompletedTask;
			}

			public Task StopAsync(CancellationToken cancellationToken)
			{
				_consoleKeys?.Cancel();
				_service?.Stop();
				return Task.CompletedTask;
			}

			public void Dispose()
			{
				_consoleKeys?.Dispose();
				_service?.Dispose();
				_service = null;
			}

			private static bool IsInteractiveConsole()
			{
				return Environment.UserInteractive && !Console.IsInputRedirected && !Console.IsOutputRedirected;
			}

			/// <summary>
			/// Ctrl+L clears the console window, as the console title says.
			/// </summary>
			private static void WatchConsoleKeys(CancellationToken token)
			{
				try
				{
					while (!token.IsCancellationRequested)
					{
						if (!Console.KeyAvailable)
						{
							Thread.Sleep(100);
							continue;
						}

						ConsoleKeyInfo key = Console.ReadKey(intercept: true);
						if (key.Key == ConsoleKey.L && (key.Modifiers & ConsoleModifiers.Control) != 0)
							Console.Clear();
					}
				}
				catch (Exception e) when (e is InvalidOperationException || e is System.IO.IOException)
				{
					// No console keyboard to read.
				}
			}
		}
	}
}
