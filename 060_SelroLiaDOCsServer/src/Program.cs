/*
 * Entry point of the server process. It sets the thread culture, turns on the Npgsql legacy
 * timestamp switch, configures NLog and reloads application settings, then runs
 * ApplicationServerService through HostBuilderHelper until the host stops. Exceptions other than
 * cancellation are logged through NativeLogger and rethrown, and FilesManager is closed on every
 * exit path.
 */
using SelroLia.DOCs.Server.Common.Hosting;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Server.Common.Logging;
using SelroLia.DOCs.Server.Sessions;
using SelroLia.DOCs.ServerConfig;

namespace SelroLia.DOCs.Server;

internal static class Program
{
    private static async Task Main(string[] args)
    {
        try
        {
            ProductConfiguration.SetCurrentThreadCulture();

            /* Для того, чтобы не возникало предупреждения при работе с типом TIMESTAMP и Npgsql версии 7,
             * следует включить "устаревшее" поведение.
             * О проблеме: https://github.com/npgsql/doc/blob/main/conceptual/Npgsql/types/datetime.md
             */
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

            // Logging is configured before the settings reloads and host start, so those later
            // steps run with logging already set up.
            NLogConfigure.Configure("SelroLia DOCs Server", "Server", false);

            // Загрузка настроек приложения
            SessionManager.ReloadAppConfiguration(typeof(Program).Assembly);
            AppConfigSettings.ReloadSettings(typeof(Program).Assembly);

            // The service is passed as a factory lambda, so it is constructed inside
            // HostBuilderHelper after all setup above has completed.
            await HostBuilderHelper.Run(() => new ApplicationServerService(ServerConfiguration.ServiceName), args)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception filter excludes OperationCanceledException, so a cancelled run
            // propagates without being logged here.
            NativeLogger.HandleException(ex, "Server");
            // A bare throw rethrows with the original stack trace intact.
            throw;
        }
        finally
        {
            // Runs after success, failure and cancellation alike.
            FilesManager.Close();
        }
    }
}
