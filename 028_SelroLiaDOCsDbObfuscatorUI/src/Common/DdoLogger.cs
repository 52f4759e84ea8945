/*
 * Logging service that sets up NLog under a fixed application name when it is created, writes an
 * application start trace, and then forwards error, info, trace and warning messages to that
 * logger.
 */
using DevExpress.Mvvm.UI;
using NLog;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
    public class DdoLogger : ServiceBase, IDdoLogger
    {
        #region ctor
        /// <summary>
        /// Each new instance configures logging again and writes its own start trace.
        /// </summary>
        public DdoLogger()
        {
            var appLogger = new AppLogger("SelroLia.DOCs.DbObfuscatorUI", NLogHelper.Log);
            appLogger.ConfigureLogging();
            appLogger.TraceAppStart();

            Logger = appLogger.Log;
        }
        #endregion

        #region properties
        /// <summary>
        /// Exposed so callers can use logger features beyond the four forwarding methods.
        /// </summary>
        public ILogger Logger { get; }
        #endregion

        #region Methods
        public void Error(string message)
        {
            Logger.Error(message);
        }

        public void Info(string message)
        {
            Logger.Info(message);
        }

        public void Trace(string message)
        {
            Logger.Trace(message);
        }

        public void Warn(string message)
        {
            Logger.Warn(message);
        }
        #endregion
    }
}
