using System;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorCore.Classes;
using SelroLia.DOCs.DbObfuscatorCore.Helpers;

namespace SelroLia.DOCs.DbObfuscatorCore
{
    /// <summary>
    /// Класс создания подходящего экземпляра обфускатора БД.
    /// </summary>
    internal static class DatabaseObfuscatorFactory
    {
        /// <summary>
        /// Метод создания подходящего экземпляра обфускатора БД.
        /// </summary>
        /// <param name="databaseInfo">Информация о БД.</param>
        /// <param name="settings">Настройки обфуссирования.</param>
        /// <param name="logger">Адаптер протоколирования.</param>
        /// <param name="processMessageSender">Процесс отправки сообщений обфусцирования.</param>
        internal static DatabaseObfuscator Create(DatabaseInfo databaseInfo, DdoSettings settings, 
            ILogger logger, IProcessMessageSender processMessageSender)
        {
            DdoChecksHelper.CheckSettings(settings);
            // This check reads settings.AllowNoDocsDatabase, so it must run after CheckSettings.
            // The flag is inverted here: allowing non-DOCs databases passes false to the
            // database-info check.
            DdoChecksHelper.CheckDatabaseInfo(databaseInfo, !settings.AllowNoDocsDatabase);

            // The subclass is chosen from the platform in the settings, not from databaseInfo.
            switch (settings.Database.Platform)
            {
                case DatabaseServerType.SqlServer:
                    return new SqlServerObfuscator(databaseInfo, settings, logger, processMessageSender);
                case DatabaseServerType.Oracle:
                    return new OracleObfuscator(databaseInfo, settings, logger, processMessageSender);
                case DatabaseServerType.PostgreSql:
                    return new PostgreSqlObfuscator(databaseInfo, settings, logger, processMessageSender);
                default:
                    // Any platform other than the three above ends here, and the exception text is
                    // the databaseInfo server type turned into a string.
                    throw new PlatformNotSupportedException(databaseInfo.DatabaseServer.EnumToString());
            }
        }
    }
}
