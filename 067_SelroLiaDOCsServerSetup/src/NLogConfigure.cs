/*
 * Configures NLog for the setup tool once per process. It sets the event-log source name and the
 * log folder, then loads NLog.ServerSetup.config from the directory of the executing assembly.
 * After that it sets the per-server log folder and the event-log target source. Later calls return
 * at once unless reconfigure is true.
 */
using System.IO;
using System.Reflection;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.ServerSetup
{
    internal static class NLogConfigure
    {
        private static bool _NLogConfigured;

        private static void ConfigureNLogServerNameFolder()
        {
            NLogHelper.ConfigureNLogServerNameFolder(ProductConfiguration.ProductKey);
        }

        internal static void Configure(bool reconfigure = false)
        {
            if (_NLogConfigured && !reconfigure)
                return;

            NLogConstants.EventLogSources.SourceName = "SelroLia DOCs Server Setup";
            NLogHelper.AppNamelogFolder = "ServerSetup";
            string nlogConfigFileName = Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName, "NLog.ServerSetup.config");
            try
            {
                // If loading the file throws for any reason, the exception is swallowed and the
                // remaining steps still run on whatever configuration NLog already has.
                global::NLog.LogManager.Configuration = new global::NLog.Config.XmlLoggingConfiguration(nlogConfigFileName);
            }
            catch
            {
                nlogConfigFileName = $"[run-time created] instead '{nlogConfigFileName}'";
            }
            ConfigureNLogServerNameFolder();
            NLogHelper.SetEventLogTargetSource("systemLog", "SelroLia DOCs Server Setup");
            // The flag is set only after every step finishes, so an exception from the last two
            // calls leaves it false and the next call tries again.
            _NLogConfigured = true;
        }
    }
}
