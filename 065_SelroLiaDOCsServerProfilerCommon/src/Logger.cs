/*
 * Static logging facade: one logger is fetched from the DOCsIoC container on first use of the
 * class, each Log method hands its message template and arguments to it, and Configure sets up the
 * registered NLogger for an application type.
 */
using Microsoft.Extensions.Logging;
using System;
using SelroLia.DOCs.IoC;
using SelroLia.DOCs.NLog.Extensions;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace SelroLia.DOCs.ServerProfiler.Common
{
    public static class Logger
    {
        private static ILogger _logger;

        static Logger()
        {
             // A null result throws here, so every later use of this class fails with a
             // TypeInitializationException.
             _logger = DOCsIoC.GetRequired<Microsoft.Extensions.Logging.ILogger>() ?? throw new InvalidOperationException(nameof(Microsoft.Extensions.Logging.ILogger));
        }
        public static void Configure(Type appType)
        {
            // The cast throws InvalidCastException when the registered logger is not an NLogger.
            var _server_logger = (NLogger)DOCsIoC.GetRequired<ILogger>();
            _server_logger.ConfigureLogging("SelroLia DOCs Server Profiler", "ServerProfiler", appType, false, null, null, "ServerProfiler", true);
        }

        public static void LogError(string message = "", params object[] args)
        {
            // Placeholders in the message are filled from args in order.
            _logger.LogError(message, args);
        }

        public static void LogError(Exception exception, string message = "", params object[] args)
        {
            _logger.LogError(exception, message, args);
        }

        public static void LogCritical(string message = "", params object[] args)
        {
            _logger.LogCritical(message, args);
        }

        public static void LogInformation(string message = "", params object[] args)
        {
            _logger.LogInformation(message, args);
        }
    }
}
