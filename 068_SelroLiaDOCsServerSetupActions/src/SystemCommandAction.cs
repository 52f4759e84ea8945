/*
 * Starts an external program in the executing assembly's folder with no window and all three
 * standard streams redirected. Standard output lines are logged at Info level and standard error
 * lines at Error level while it waits for the program to exit. A non-zero exit code, or any
 * failure to start, raises Failed and rethrows; otherwise Completed is raised.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class SystemCommandAction : SetupAction
	{
		private readonly string _fileName;
		private readonly string _arguments;

		public SystemCommandAction(string fileName, string arguments, string name) : base(name)
		{
			_fileName = fileName;
			_arguments = arguments;
		}

		public override void Run()
		{
			OnRunning(new ActionEventArgs(this));
			try
			{
				ProcessStartInfo processStartInfo = new ProcessStartInfo
				{
					FileName = _fileName,
					Arguments = _arguments,
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					RedirectStandardInput = true,
					UseShellExecute = false,
					WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
				};
				ActionLogger.Trace("SystemCommandAction");
				ActionLogger.Trace($"\"{processStartInfo.FileName}\" {processStartInfo.Arguments}");

				using (Process process = Process.Start(processStartInfo))
				{
					// A chcp command is written to the program's input; it only takes effect if
					// the program reads commands from standard input.
					process.StandardInput.WriteLine("Chcp 1251");
					process.OutputDataReceived += (s, e) =>
					{
						if (!string.IsNullOrEmpty(e.Data))
						{
							ActionLogger.Info(e.Data);
						}
					};
					process.ErrorDataReceived += (s, e) =>
					{
						if (!string.IsNullOrEmpty(e.Data))
						{
							ActionLogger.Error(e.Data);
						}
					};
					// Asynchronous reading starts before WaitForExit so that full output pipes
					// cannot stall the child process.
					process.BeginOutputReadLine();
					process.BeginErrorReadLine();
					process.WaitForExit();

					if (process.ExitCode != 0)
					{
						// The message template receives the action name, the file and the
						// arguments.
						throw new Exception(string.Format(Strings.Texts.ErrorExecuting, Name, _fileName, _arguments));
					}
				}
			}
			catch
			{
				OnFailed(new ActionEventArgs(this));
				throw;
			}
			OnCompleted(new ActionEventArgs(this));
		}
	}
}
