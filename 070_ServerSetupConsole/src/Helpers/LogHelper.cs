/*
 * Marks a setup run's start and end in the setup log; the start mark also records the program
 * version, the settings source and, when present, the target database.
 */
using System.Reflection;
using SelroLia.DOCs.ServerSetup.Actions;

namespace ServerSetup.Console.Helpers
{
    /// <summary>
    /// Start and end marks of a setup run in the setup log.
    /// </summary>
    public static class LogHelper
    {
        public static void TraceAppStart(SetupConfiguration settings)
        {
            // GetEntryAssembly can return null under an unmanaged host, hence the fallback to this
            // assembly.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

            SetupLogger.NLog.Info($"===== {assembly.GetName().Name} {assembly.GetName().Version} started =====");
            // A settings file path wins; the registry key shows only when that path is null.
            SetupLogger.NLog.Info($" Settings: {ServerSetupApplication.SetupConfigurationFilePath ?? ServerSetupApplication.RegistryKey}");

            if (settings?.Database != null)
            {
                SetupLogger.NLog.Info($" Database: {settings.Database.Platform} {settings.Database.Server}:{settings.Database.Port} '{settings.Database.DatabaseName}'");
            }
        }

        public static void TraceAppFinished()
        {
            SetupLogger.NLog.Info("===== finished =====");
        }
    }
}
