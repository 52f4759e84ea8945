using System;
using System.Reflection;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Класс предоставляет таймауты для операций с сервером БД.
    /// </summary>
    public static class Timeouts
    {
        private const int _oneMinute = 60;

        private const int _oneHour = 60 * _oneMinute;

        /// <summary>
        /// Таймаут операции бэкапа базы данных на sql сервере
        /// </summary>
        public const int BackupTimeout = 10 * _oneHour;

        /// <summary>
        /// Таймаут операции восстановления базы данных на sql сервере
        /// </summary>
        public const int RestoreTimeout = 10 * _oneHour;

        /// <summary>
        /// Таймаут операции создания базы данных на sql сервере
        /// </summary>
        public const int CreateDatabaseTimeout = _oneHour;

        /// <summary>
        /// Таймаут операции удаления базы данных на sql сервере
        /// </summary>
        public const int DropDatabaseTimeout = _oneHour;

        /// <summary>
        /// Таймаут операции обезличивания базы данных
        /// </summary>
        public const int ObfuscateTimeout = 10 * _oneHour;

        /// <summary>
        /// Таймаут обработки операции, имеющей самое большое время исполнения
        /// </summary>
        public const int LongestOperationTimeout = 24 * _oneHour;

        /// <summary>
        /// Время жизни кэша по умолчанию в секундах
        /// </summary>
        public const int DefaultCacheLifeTime = 10 * _oneMinute;

        /// <summary>
        /// Таймаут ожидания завершения фоновой загрузки объекта в кэше в миллисекундах.
        /// </summary>
        public const int DefaultCacheLoadingTimeOut = _oneMinute * 1000; // 1 минута

        /// <summary>
        /// Таймаут sql команд на сервере
        /// </summary>
        private const int _defaultTimeout = 10 * _oneMinute;

        /// <summary>
        /// Таймаут длительных sql команд на сервере
        /// </summary>
        private const int _longOperationCommandTimeout = 30 * _oneMinute;

        /// <summary>
        /// Таймаут длительных sql команд установки на сервере
        /// </summary>
        private const int _longSetupCommandTimeout = 3 * _oneHour;

        /// <summary>
        /// This value is in milliseconds: 5 * 60 * 1000 = 300000, which is five minutes.
        /// </summary>
        private const int _applicabilityCacheLockMillisecondsTimeout = 5 * _oneMinute * 1000;

        /// <summary>
        /// Перезагрузка значений из конфигурационного файла
        /// </summary>
        public static void ReloadAppConfiguration(Assembly assembly = null)
        {
            // A null assembly is passed to the helper as is, and the helper decides which
            // configuration file that means.
            var configurationHelper = new SelroLia.DOCs.Common.Helpers.Configuration.ConfigurationManagerHelper(assembly);
            var defaultTimeout = configurationHelper.GetInt32Setting("SqlCommandTimeout", _defaultTimeout);
            var longOperationCommandTimeout = configurationHelper.GetInt32Setting("SqlLongOperationCommandTimeout", _longOperationCommandTimeout);
            var setupOperationCommandTimeout = configurationHelper.GetInt32Setting("SqlLongSetupCommandTimeout", _longSetupCommandTimeout);
            // The setting is read in seconds and stored in milliseconds. The default of 300000 ms
            // is passed in as 300.
            var applicabilityCacheTimeoutMs = configurationHelper.GetInt32Setting("ApplicabilityCacheLockTimeout", _applicabilityCacheLockMillisecondsTimeout / 1000) * 1000;

            // Each configured value is clamped to a fixed range in seconds: 200 to 6000, 180 to
            // 5400 and 1080 to 32400. The lock timeout is clamped to 60000 to 1500000 ms. For
            // example, a SqlCommandTimeout of 50 becomes 200.
            DefaultTimeout = Math.Min(Math.Max(200, defaultTimeout), 6000);
            LongOperationTimeout = Math.Min(Math.Max(180, longOperationCommandTimeout), 5400);
            LongSetupOperationTimeout = Math.Min(Math.Max(1080, setupOperationCommandTimeout), 32400);
            ApplicabilityCache.LockMillisecondsTimeout = Math.Min(Math.Max(DefaultCacheLoadingTimeOut, applicabilityCacheTimeoutMs), 25*60000);
        }

        /// <summary>
        /// Минимальный таймаут sql команд на сервере
        /// </summary>
        public static int MinimalTimeout = _oneMinute;

        /// <summary>
        /// Таймаут sql команд на сервере
        /// </summary>
        public static int DefaultTimeout = _defaultTimeout;

        /// <summary>
        /// Таймаут длительных sql команд на сервере
        /// </summary>
        public static int LongOperationTimeout = _oneHour;

        /// <summary>
        /// Таймаут длительных sql команд установки на сервере
        /// </summary>
        public static int LongSetupOperationTimeout = 6 * _oneHour;

        /// <summary>
        /// Таймауты кэша применимости
        /// </summary>
        public static class ApplicabilityCache
        {
            /// <summary>
            /// Таймаут ожидания блокировки кэша применимости.
            /// </summary>
            public static int LockMillisecondsTimeout = _applicabilityCacheLockMillisecondsTimeout;

            /// <summary>
            /// Таймаут ожидания фоновой загрузки кэша применимости.
            /// </summary>
            public static int WaitForLoadingMillisecondsTimeout = _oneMinute * 2 * 1000; // 2 минуты

            /// <summary>
            /// Таймаут устаревания кэша применимости в минутах.
            /// </summary>
            public static int CacheExpirationMinutesTimeout = _oneMinute / 12;
        }

        /// <summary>
        /// Таймауты, связаные с соединениями с сервером
        /// </summary>
        public static class Connections
        {
            /// <summary>
            /// KeepAlive сообщения между приложением и SQL-сервером, в секундах
            /// </summary>
            public const int KeepAlive = 2 * _oneMinute;

            /// <summary>
            /// Таймаут установки соединения с сервером, в секундах
            /// </summary>
            public const int Timeout = _defaultTimeout;

            /// <summary>
            /// Таймаут жизни соединения в секундах
            /// </summary>
            public const int Lifetime = 0;

            /// <summary>
            /// Таймаут жизни неактивного соединения в секундах
            /// </summary>
            public const int IdleLifetime = _defaultTimeout;

            /// <summary>
            /// Таймаут отмены операции в миллисекундах
            /// </summary>
            public const int CancellationTimeout = 10 * 1000;

            /// <summary>
            /// Таймаут установки соединения при операциях, связаных с созданием/удалением БД, в секундах
            /// </summary>
            public const int ServerSetupConnectionTimeout = 10;
        }

        /// <summary>
        /// Диапазон значений для отображения пользователю сообщения об извещении что операция выполняется
        /// </summary>
        public static class Diagnostics
        {
            /// <summary>
            /// Секунды выполнения операции, начиная с которых появится сообщение о том, что операция выполняется
            /// </summary>
            public const int InformAboutRunningSilenceTimeout = _oneMinute / 20;

            /// <summary>
            /// Интервал, используемый после появления сообщения, о том что операция выполняется (секунды)
            /// </summary>
            public const int InformAboutRunningRegularCheckInterval = _oneMinute / 30;

            /// <summary>
            /// Интервал, используемый если операция выполняется быстрее чем необходимо извещение о ее выполнении (секунды)
            /// </summary>
            public const int InformAboutRunningSmallCheckInterval = _oneMinute / 60;
        }

        /// <summary>
        /// Таймауты кэша глобального порядкового номера версии
        /// </summary>
        public static class InstancesSequenceNumberCache
        {
            /// <summary>
            /// Таймаут устаревания ссылочного кэша порядкового номера в минутах.
            /// </summary>
            public const int ReferenceCacheExpirationMinutesTimeout = _oneMinute / 4;

            /// <summary>
            /// Таймаут ожидания блокировки кэша порядкового номера версии при чтении.
            /// </summary>
            public const int LockReadingMillisecondsTimeout = _oneMinute * 1000; // 1 минуту

            /// <summary>
            /// Таймаут ожидания блокировки кэша порядкового номера версии при записи.
            /// </summary>
            public const int LockWritingMillisecondsTimeout = _oneMinute * 5 * 1000; // 5 минут
        }
    }
}
