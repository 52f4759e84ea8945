using NLog;

using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorCore.Classes;
using SelroLia.DOCs.DbObfuscatorCore.Properties;

namespace SelroLia.DOCs.DbObfuscatorCore
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DbObfuscatorCore.Properties.Resources;

    /// <summary>
    /// Класс обфускации базы данных PostgreSql.
    /// </summary>
    internal class PostgreSqlObfuscator : DatabaseObfuscator
    {
        #region Constructors

        /// <summary>
        /// Создает новый объект обфускатора базы данных.
        /// </summary>
        /// <param name="databaseInfo">Информация о БД.</param>
        /// <param name="settings">Настройки обфускации.</param>
        /// <param name="logger">Адаптер протоколирования.</param>
        /// <param name="processMessageSender">Процесс отправки сообщений для передачи в форму.</param>
        internal PostgreSqlObfuscator(DatabaseInfo databaseInfo, DdoSettings settings,
            ILogger logger, IProcessMessageSender processMessageSender) :
            base(databaseInfo, settings, logger, processMessageSender)
        {
        }
        #endregion //Constructors
        
        #region Overrides of DatabaseObfuscator

        /// <summary>
        /// Only the target name is passed; the copy is made from the database the connection
        /// already points to.
        /// </summary>
        internal override void DuplicateDatabase()
        {
            Logger.Info(Resources.DatabaseCopyCreate);
            PostgreDbToolkit.DuplicateDatabase(DatabaseInfo.Database, Settings.DdoDatabaseName);
        }
        #endregion //Overrides of DatabaseObfuscator
    }
}
