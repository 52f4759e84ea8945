/*
 * Runs an external program with a hidden window, working from the folder of the executing
 * assembly, and waits for it to exit. Start and wait errors raise Failed and are rethrown. A
 * non-zero exit code causes a failure only when the action is marked critical. When Process.Start
 * returns null, there is no exit code to check and the action completes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseToolkit.Properties;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
  public class SystemCommandAction : SetupAction
  {
      private const int ERROR_FILE_NOT_FOUND = 2;
      private const int ERROR_ACCESS_DENIED = 5;

      private string _fileName;
      private string _arguments;
      private bool _critical;

      public SystemCommandAction(string fileName, string arguments, string name, bool critical)
          : base(name)
      {
          _fileName = fileName;
          _arguments = arguments;
          _critical = critical;

          // Only the file name is expanded, and the match is case-sensitive. If windir is not set,
          // the %windir% token is removed rather than replaced.
          _fileName = _fileName.Replace("%windir%", Environment.GetEnvironmentVariable("windir"));
      }

      public override void Run()
      {
          OnRunning(new ActionEventArgs(this));

          try
          {
              ProcessStartInfo startInfo = new ProcessStartInfo();
              startInfo.FileName = _fileName;
              startInfo.Arguments = _arguments;
              startInfo.CreateNoWindow = true;
              startInfo.WindowStyle = ProcessWindowStyle.Hidden;
              startInfo.WorkingDirectory = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );

              ToolkitLogger.NLog.Trace( $"{nameof(SystemCommandAction)}" );
              ToolkitLogger.NLog.Trace( $"\"{startInfo.FileName}\" {startInfo.Arguments}" );

              using ( var process = Process.Start( startInfo ) )
              {
                  if ( process != null )
                  {
                      process.WaitForExit();

                      // For a critical action, the exception thrown here is caught just below, so
                      // Failed is raised before it propagates.
                      if ( _critical && process.ExitCode != 0 )
                          throw new Exception(string.Format(Properties.Resources.ErrorExecuting, Name, _fileName, _arguments));
                  }
              }
          }
          catch ( Exception )
          {
              OnFailed(new ActionEventArgs(this));
              throw;
          }

          OnCompleted(new ActionEventArgs(this));
      }
  }
}
