using System;

namespace ServerSetup.Console.Helpers
{
    public static class ExceptionsHelper
    {
        /// <summary>
        /// Writes the exception with its inner exceptions and stack traces to the setup log.
        /// </summary>
        public static void LogException(Exception exception)
        {
            SetupLogger.NLog.Error(exception, exception.Message);
        }
    }
}
