using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SelroLia.DOCs.Common.Helpers.Linux
{
	/// <summary>
	/// systemd services: a service is a unit file "/etc/systemd/system/&lt;name&gt;.service",
	/// controlled through systemctl.
	/// </summary>
	public static class LinuxServicesHelper
	{
		public const string UnitFolder = "/etc/systemd/system";

		public static string GetUnitFilePath(string serviceName) => Path.Combine(UnitFolder, serviceName + ".service");

		public static bool IsServiceExists(string serviceName)
		{
			return File.Exists(GetUnitFilePath(serviceName));
		}

		/// <summary>
		/// The installed service, or null when its unit file is missing; errors go to
		/// <paramref name="onError"/>.
		/// </summary>
		public static ServiceDispatcher GetService(string serviceName, Action<Exception> onError)
		{
			try
			{
				return IsServiceExists(serviceName) ? new LinuxServiceDispatcher(serviceName) : null;
			}
			catch (Exception ex)
			{
				onError?.Invoke(ex);
				return null;
			}
		}

		/// <summary>
		/// Runs systemctl with the given arguments; returns its exit code and standard output.
		/// </summary>
		internal static int RunSystemctl(string arguments, out string output)
		{
			var startInfo = new ProcessStartInfo("systemctl", arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true,
			};
			using var process = Process.Start(startInfo);
			output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
			process.WaitForExit();
			return process.ExitCode;
		}

		private sealed class LinuxServiceDispatcher : ServiceDispatcher
		{
			public LinuxServiceDispatcher(string serviceName) : base(serviceName)
			{
			}

			public override bool IsRunning => RunSystemctl($"is-active \"{ServiceName}\"", out _) == 0;

			/// <summary>
			/// The program of the unit's ExecStart line (the first word, or the first word after
			/// "mono").
			/// </summary>
			public override string ExecutablePath
			{
				get
				{
					var execStart = File.ReadAllLines(GetUnitFilePath(ServiceName))
						.Select(l => l.Trim())
						.FirstOrDefault(l => l.StartsWith("ExecStart=", StringComparison.Ordinal));
					if (execStart == null)
						return null;
					var words = execStart.Substring("ExecStart=".Length).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(w => w.Trim('"')).ToArray();
					if (words.Length == 0)
						return null;
					return Path.GetFileNameWithoutExtension(words[0]) == "mono" && words.Length > 1 ? words[1] : words[0];
				}
			}

			public override void Start()
			{
				Trace($"Starting service '{ServiceName}'");
				int code = RunSystemctl($"start \"{ServiceName}\"", out string output);
				if (code != 0 || !IsRunning)
					throw new ServiceStartException(ServiceName, $"Service '{ServiceName}' did not start: {output.Trim()}");
			}

			public override void Stop()
			{
				Trace($"Stopping service '{ServiceName}'");
				int code = RunSystemctl($"stop \"{ServiceName}\"", out string output);
				if (code != 0)
					throw new InvalidOperationException($"Service '{ServiceName}' did not stop: {output.Trim()}");
			}
		}
	}
}
