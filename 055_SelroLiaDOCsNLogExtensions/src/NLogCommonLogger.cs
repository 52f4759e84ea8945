/*
 * Adapts an NLog logger to ICommonLogger with one write level fixed at construction, so every
 * WriteMessage goes out at that level.
 */
using System;
using NLog;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.NLog.Extensions
{
    /// <summary>
    /// Конечный логер, использующий NLog
    /// </summary>
    public sealed class NLogCommonLogger : ICommonLogger
    {
        private readonly global::NLog.Logger _nlogLogger;
        private readonly LogLevel _writeLevel;
        /// <summary>
        /// A fixed value, identical for every instance of this class.
        /// </summary>
        public Guid   UniqueGuid { get; } = new Guid("573D82D4-6705-4677-B2C2-13F36F78338B");

        public NLogCommonLogger(LogLevel writeLevel, global::NLog.Logger nlogLogger)
        {
            _writeLevel = writeLevel;
            // A null NLog logger is rejected at construction, so WriteMessage never has to check
            // it.
            _nlogLogger = nlogLogger ?? throw new NullReferenceException(nameof(nlogLogger));
        }

        public void WriteMessage(string message)
        {
            // Levels are compared one by one; Off writes nothing, and any level outside the six
            // named ones writes two Error entries, the level text first and then the message.
            if (_writeLevel == LogLevel.Trace)
                _nlogLogger.Trace(message);
            else if (_writeLevel == LogLevel.Debug)
                _nlogLogger.Debug(message);
            else if (_writeLevel == LogLevel.Info)
                _nlogLogger.Info(message);
            else if (_writeLevel == LogLevel.Warn)
                _nlogLogger.Warn(message);
            else if (_writeLevel == LogLevel.Error)
                _nlogLogger.Error(message);
            else if (_writeLevel == LogLevel.Fatal)
                _nlogLogger.Fatal(message);
            else if (_writeLevel != LogLevel.Off)
            {
                string debugMessage = $"writeLevel = {_writeLevel}";
                _nlogLogger.Error(debugMessage);
                _nlogLogger.Error(message);
            }
        }
    }
}
