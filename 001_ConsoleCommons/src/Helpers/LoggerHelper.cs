/*
 * Routes the tools' log calls to one of two loggers chosen on first use. It uses a
 * Microsoft.Extensions.Logging logger from DOCsIoC if that resolves, and otherwise an NLog logger
 * from the Autofac container.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using NLog;
using SelroLia.DOCs.IoC;
using SelroLia.DOCs.Server.Common;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace ConsoleCommons.Helpers
{
    internal static class LoggerHelper
    {
        /// <summary>
        /// Null until DiscoverLogger has run; true selects _nLogger and false selects _nLogLogger.
        /// </summary>
        private static bool? _useNLogger;
        private static NLog.ILogger _nLogLogger;
        private static ILogger _nLogger;

        private static void DiscoverLogger()
        {
            // Once made, the choice is kept for all later calls.
            if (_useNLogger.HasValue)
                return;

            // Any failure while resolving from DOCsIoC is swallowed, so the NLog fallback below is
            // tried.
            try
            {
                _nLogger = DOCsIoC.GetRequired<ILogger>();               
                _useNLogger = true;
            }
            catch {}

            if (_nLogger == null)
            {
                _nLogLogger = DI.Container.Resolve<NLog.ILogger>();
                _useNLogger = false;
            }
        }

        public static void LogInformation(string message, params object[] args)
        {
            // Each public method first makes sure the logger is chosen, then forwards the template
            // and arguments unchanged.
            DiscoverLogger();
            if (_useNLogger.Value)
                _nLogger.LogInformation(message, args);
            else
                _nLogLogger.Info(message, args);
        }

        public static void LogError(string message, params object[] args)
        {
            DiscoverLogger();
            if (_useNLogger.Value)
                _nLogger.LogError(message, args);
            else 
                _nLogLogger.Error(message, args);
        }

        public static void LogWarning(string message, params object[] args)
        {
            DiscoverLogger();
            if (_useNLogger.Value)
                _nLogger.LogWarning(message, args);
            else   
                _nLogLogger.Warn(message, args);
        }
    }
}
