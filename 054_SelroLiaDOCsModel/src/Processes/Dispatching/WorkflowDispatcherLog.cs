/*
 * Funnels process log messages of several kinds (exception wrappers, exceptions with a connection,
 * plain text and bare exceptions) into one formatted entry. On the client side the entry goes to a
 * local log file; on the server it goes to NLog.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
    static class WorkflowDispatcherLog
    {
        /// <summary>Запись сообщения об исключении, обёрнутого в класс ExceptionWrapper.</summary>
        public static void Write(ExceptionWrapper wrapper, bool isDiagnostic = false)
        {
            if (wrapper == null)
                return;

            // The wrapper's IsInfo flag decides whether the server logs at Info or Error level.
            Write(wrapper.ToString(), isDiagnostic, wrapper.IsInfo);
        }

        /// <summary>Запись сообщения об исключении.</summary>
        public static void Write(ServerConnection connection, Exception exception, bool isDiagnostic = false)
        {
            // A missing connection is an error, but a missing exception is quietly ignored.
            if (connection == null)
                throw new ArgumentNullException("connection");

            if (exception == null)
                return;

            var wrapper = new ExceptionWrapper(connection, exception);
            Write(wrapper, isDiagnostic);
        }

        /// <summary>Запись информационных сообщений.</summary>
        public static void Write(string message, bool isDiagnostic = false, bool isInfo = false)
        {
            var logMessage = ExceptionHelper.FormatLogMessage(GetMessageType(isDiagnostic), message, true);
            WriteInFile(logMessage, isInfo);
        }

        /// <summary>Запись исключений.</summary>
        public static void Write(Exception exception, string message = null, bool isDiagnostic = false)
        {
            var logMessage = ExceptionHelper.ExceptionToString(exception, GetMessageType(isDiagnostic), message, true, true, true);
            // Exceptions are always logged at Error level on the server, since isInfo stays false.
            WriteInFile(logMessage);
        }

        private static string GetMessageType(bool isDiagnostic)
        {
            // Selects the category written into the formatted message.
            return isDiagnostic ? "Process.Diagnostic" : "Processes";
        }

        private static void WriteInFile(string log, bool isInfo = false)
        {
            // Client-side writes ignore isInfo; the level only matters for NLog.
            if (DynamicMacro.ExecutionPlace.IsOnClientSide())
                LogWriterLight.Instance.WriteToLogFile(log);
            else
            {
                if (isInfo)
                    _logger.Info(log);
                else
                    _logger.Error(log);
            }
        }

        private static readonly global::NLog.Logger _logger = NLogHelper.Log;
    }
}
