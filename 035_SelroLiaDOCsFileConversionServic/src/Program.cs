/*
 * Starts the file conversion service by setting the thread culture and logging, loading the
 * service configuration and three numeric App.config settings, and packing them into a
 * ServiceConfig. It then hands a factory for Service to HostBuilderHelper.Run and awaits it.
 * Cancellation is rethrown untouched. Any other exception goes to NativeLogger.HandleException
 * first and is then rethrown, so startup failures are logged before the process fails.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server.Common.Hosting;
using SelroLia.DOCs.Server.Common.Logging;
using SelroLia.DOCs.FileConversionService.Services;
using SelroLia.DOCs.FileConversionServiceConfig;

namespace SelroLia.DOCs.FileConversionService
{
    internal static class Program
    {
        private static async Task Main(string[] args)
        {
            try
            {
                ProductConfiguration.SetCurrentThreadCulture();

                NLogConfigure.Configure(NLogConstants.EventLogSources.FileConversionService, "FileConversionService", false);
                // The transport of the connection to the application server (App.config's
                // CommunicationMode), as the event service reads it.
                DataFormatterSettings.InitializeClientAppSettings(Assembly.GetExecutingAssembly());

                var config = new FileConversionServiceConfiguration();
                config.Load();

                var settings = ConfigurationManager.AppSettings;
                // A missing or non-numeric ConversionTasksPortionSize gives -1, and
                // TimerIntervalSeconds falls back to 0 the same way. A parsed value, including
                // zero or a negative one, passes through unchanged.
                var portionValue = int.TryParse(settings["ConversionTasksPortionSize"], out var value) ? value : -1;
                var timerInterval = int.TryParse(settings["TimerIntervalSeconds"], out value) ? value : 0;
                // IdleTimeoutMinutes must parse and be at least 1, otherwise 5 is used: "0" or
                // "abc" gives 5, while "3" gives 3.
                var idle = (int.TryParse(settings["IdleTimeoutMinutes"], out value) && value >= 1) ? value : 5;

                var serverDocs = config.ServerDocs;
                var serverInfo = config.User;
                var password = config.Password;
                var user = config.User;

                var serviceConfig = new Services.ServiceConfig(
                    serverDocs,
                    serverInfo,
                    password,
                    FileConversionServiceConfiguration.ServiceName,
                    user,
                    portionValue,
                    timerInterval,
                    idle
                );

                // A factory is passed rather than an instance, so constructing Service is left to
                // HostBuilderHelper.Run.
                await HostBuilderHelper.Run(() => new Service(serviceConfig), args).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // This clause comes before the general catch so that cancellation skips the
                // failure logging.
                throw;
            }
            catch (Exception ex)
            {
                NativeLogger.HandleException(ex, "FileConversionService");
                throw;
            }
        }
    }
}
