using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// An installed operating-system service: its state, start and stop, and whether its program
	/// file is the version of the running setup. Got from <see cref="WinServicesHelper"/> or
	/// <see cref="Helpers.Linux.LinuxServicesHelper"/>.
	/// </summary>
	public abstract class ServiceDispatcher
	{
		/// <summary>
		/// How long Start and Stop wait for the service to reach the requested state.
		/// </summary>
		protected static readonly TimeSpan _stateTimeout = TimeSpan.FromMinutes(2);

		protected ServiceDispatcher(string serviceName)
		{
			ServiceName = serviceName;
		}

		public string ServiceName { get; }

		/// <summary>
		/// Receives the dispatcher's trace lines; may be null.
		/// </summary>
		public Action<string> TraceLogger { get; set; }

		public abstract bool IsRunning { get; }

		/// <summary>
		/// Full path of the service's program file, or null when it cannot be read.
		/// </summary>
		public abstract string ExecutablePath { get; }

		/// <summary>
		/// Starts the service and waits until it runs; throws <see cref="ServiceStartException"/>
		/// when it does not.
		/// </summary>
		public abstract void Start();

		/// <summary>
		/// Stops the service and waits until it is stopped.
		/// </summary>
		public abstract void Stop();

		/// <summary>
		/// True when the service's program file exists and has the version of the running setup
		/// program.
		/// </summary>
		public bool IsCurrentVersion()
		{
			string path = ExecutablePath;
			Trace($"Service '{ServiceName}' program: '{path}'");
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return false;

			var serviceVersion = FileVersionInfo.GetVersionInfo(path).FileVersion;
			var setupAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
			var setupVersion = FileVersionInfo.GetVersionInfo(setupAssembly.Location).FileVersion;
			Trace($"Service '{ServiceName}' version: {serviceVersion}, setup version: {setupVersion}");
			return string.Equals(serviceVersion, setupVersion, StringComparison.Ordinal);
		}

		protected void Trace(string text)
		{
			TraceLogger?.Invoke(text);
		}
	}
}
