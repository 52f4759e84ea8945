/*
 * Specialises ConsoleOutputHelper for these tools. The about text uses Consts.AppName, the
 * arguments help only optionally exits, and taskbar progress is set for the main window of the
 * current process.
 */
using System.Diagnostics;
using Autofac;
using SelroLia.DOCs.Common.Helpers;
using static SelroLia.DOCs.Common.Helpers.TaskbarProgress;
using SelroLia.DOCs.Server.Common;

namespace ConsoleCommons.Helpers
{
    public class OutputHelper : ConsoleOutputHelper
    {
        /// <summary>
        /// The handle is read once, when the type is first used, so all later progress calls target
        /// that handle.
        /// </summary>
        private static readonly nint MainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;

        public override void WriteAboutInfo(string consoleAppName = "")
        {
            base.WriteAboutInfo(Consts.AppName ?? "");
        }

        public override void WriteArgumentsInfo(bool closeApp)
        {
            // Nothing is written here. True ends the run with code 0 after a key press; false
            // returns at once.
            if (closeApp)
            {
                DI.Container.Resolve<AppTerminateHelper>().Quit(0);
            }
        }

        public virtual void SetState(TaskbarStates taskbarState)
        {
            lock (_lockConsoleMethodsSync)
            {
                TaskbarProgress.SetState(MainWindowHandle, taskbarState);
            }
        }

        public virtual void SetValue(long progressValue, long progressMax)
        {
            lock (_lockConsoleMethodsSync)
            {
                TaskbarProgress.SetValue(MainWindowHandle, progressValue, progressMax);
            }
        }
    }
}
