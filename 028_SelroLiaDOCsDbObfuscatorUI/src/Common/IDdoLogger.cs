namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
    using global::NLog;

    /// <summary>Логгер.</summary>
    public interface IDdoLogger
    {
        /// <summary>Логгер для записи ошибок.</summary>
        void Error(string message);

        /// <summary>Логгер для записи информационных сообщений.</summary>
        void Info(string message);

        /// <summary>Прямой доступ к NLog.ILogger.</summary>
        ILogger Logger { get; }

        /// <summary>Логгер для записи трассировочных сообщений.</summary>
        void Trace(string message);

        /// <summary>Логгер для записи предупреждений.</summary>
        void Warn(string message);
    }
}
