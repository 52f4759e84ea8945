using System;
using System.Reflection;
using SelroLia.DOCs.Common.Helpers.Configuration;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects
{
    /// <summary>
    /// Контекст структурного лога
    /// </summary>
    internal sealed class StructureLogContext
    {
        /// <summary>
        /// Признак записи структурного лога
        /// </summary>
        public static Boolean EnableStructureLog { get; private set; }

        /// <summary>
        /// The session is fixed at construction and cannot be replaced afterwards.
        /// </summary>
        public StructureLogContext( LogSession session )
        {
            Session = session;
        }

        /// <summary>
        /// Сессия структурного лога
        /// </summary>
        public LogSession Session { get; }

        /// <summary>
        /// Загружает настройки из конфигурационного файла
        /// </summary>
        /// <param name="assembly"></param>
        public static void LoadAppConfiguration( Assembly assembly )
        {
            // The setting is process-wide because the property is static. A missing key gives
            // false, so structure logging is off unless it is configured. Until this method runs,
            // the flag holds its default value of false.
            StructureLogContext.EnableStructureLog = new ConfigurationManagerHelper( assembly ).GetBoolSetting( "EnableStructureLog", false );
        }
    }
}
