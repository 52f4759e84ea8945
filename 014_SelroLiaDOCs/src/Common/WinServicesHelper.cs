/*
 * Wraps Windows services for the rest of the program. GetService returns a ServiceDispatcher only
 * for an installed service. Each member of that dispatcher opens its own ServiceController or
 * registry key, so every call reads the current state. Start and Stop send the command unless the
 * service is already in or moving to the wanted state, then wait up to _stateTimeout for it.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Windows services through the Service Control Manager.
	/// </summary>
	public static class WinServicesHelper
	{
		/// <summary>
		/// The trailing backslash lets the service name be appended directly to form the key path.
		/// </summary>
		private const string _servicesRegistryKey = @"SYSTEM\CurrentControlSet\Services\";

		public static bool IsServiceExists(string serviceName)
		{
			try
			{
				// Names are compared ignoring case; a failure to list the services counts as "not
				// installed".
				return ServiceController.GetServices().Any(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The installed service, or null when it is missing or cannot be read; read errors go to
		/// <paramref name="onError"/>.
		/// </summary>
		public static ServiceDispatcher GetService(string serviceName, Action<Exception> onError)
		{
			try
			{
				if (!IsServiceExists(serviceName))
					return null;
				// The dispatcher holds only the name, and each member looks the service up again.
				return new WinServiceDispatcher(serviceName);
			}
			catch (Exception ex)
			{
				onError?.Invoke(ex);
				return null;
			}
		}

		private sealed class WinServiceDispatcher : ServiceDispatcher
		{
			public WinServiceDispatcher(string serviceName) : base(serviceName)
			{
			}

			public override bool IsRunning
			{
				get
				{
					using var controller = new ServiceController(ServiceName);
					return controller.Status == ServiceControllerStatus.Running;
				}
			}

			/// <summary>
			/// The program part of the service's ImagePath (quoted or up to the first ".exe").
			/// </summary>
			public override string ExecutablePath
			{
				get
				{
					using var key = Registry.LocalMachine.OpenSubKey(_servicesRegistryKey + ServiceName);
					// A missing key or value gives an empty string, and environment variables in
					// the path are expanded.
					var imagePath = Environment.ExpandEnvironmentVariables(key?.GetValue("ImagePath") as string ?? string.Empty).Trim();
					if (imagePath.StartsWith("\""))
					{
						int end = imagePath.IndexOf('"', 1);
						// For example, a quoted "C:\Svc Dir\svc.exe" followed by arguments gives
						// C:\Svc Dir\svc.exe. With no closing quote, the whole value is returned
						// with its quotes trimmed.
						return end > 0 ? imagePath.Substring(1, end - 1) : imagePath.Trim('"');
					}
					int exe = imagePath.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
					// An unquoted C:\Svc\svc.exe -k gives C:\Svc\svc.exe (index of ".exe" plus its
					// 4 characters); a path without ".exe" is returned whole.
					return exe > 0 ? imagePath.Substring(0, exe + 4) : imagePath;
				}
			}

			public override void Start()
			{
				using var controller = new ServiceController(ServiceName);
				Trace($"Starting service '{ServiceName}' ({controller.Status})");
				try
				{
					if (controller.Status != ServiceControllerStatus.Running)
					{
						// A service that is already starting is not started again, only waited
						// for.
						if (controller.Status != ServiceControllerStatus.StartPending)
							controller.Start();
						controller.WaitForStatus(ServiceControllerStatus.Running, _stateTimeout);
					}
				}
				catch (Exception ex)
				{
					// Both a failed start command and a wait that runs out are reported as
					// ServiceStartException, with the original error kept as the inner one.
					throw new ServiceStartException(ServiceName, $"Service '{ServiceName}' did not start: {ex.Message}", ex);
				}
			}

			public override void Stop()
			{
				using var controller = new ServiceController(ServiceName);
				Trace($"Stopping service '{ServiceName}' ({controller.Status})");
				if (controller.Status == ServiceControllerStatus.Stopped)
					return;
				if (controller.Status != ServiceControllerStatus.StopPending)
					controller.Stop();
				// Unlike Start, errors here, a timeout included, reach the caller unwrapped.
				controller.WaitForStatus(ServiceControllerStatus.Stopped, _stateTimeout);
			}
		}
	}
}
