/*
 * Supplies the logger used for column-read errors through two singletons. The factory's GetLogger
 * always hands back the one NLogColumnReadErrorLogging instance. That instance's Error passes the
 * exception and message to the shared NLogHelper logger at error level.
 */
using NLog;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    internal sealed class ColumnReadErrorLoggingFactory
    {
        public static readonly ColumnReadErrorLoggingFactory Instance = new ColumnReadErrorLoggingFactory();

        private ColumnReadErrorLoggingFactory()
        { }

        public IColumnReadErrorLogging GetLogger()
        {
            return NLogColumnReadErrorLogging.Instance;
        }
    }

    internal sealed class NLogColumnReadErrorLogging : IColumnReadErrorLogging
    {
        public static readonly NLogColumnReadErrorLogging Instance = new NLogColumnReadErrorLogging();

        private NLogColumnReadErrorLogging()
        { }

        public void Error(string message, System.Exception exception)
        {
            NLogHelper.Log.Error(exception, message);
        }
    }
}
