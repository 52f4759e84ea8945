using System;
using Autofac;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Database.Setup;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;

namespace ConsoleCommons.Helpers
{
    /// <summary>
    /// Connects to the configured database and ends the app through ChecksHelper if it is
    /// unreachable.
    /// </summary>
    public class ConnectionHepler
    {
        /// <summary>
        /// Выполняет подключение к базе и проверку доступности базы
        /// </summary>
        /// <param name="database">База данных</param>
        /// <param name="checkIsDocsDatabase">Проверять, является ли база данных базой SelroLiaDOCs</param>
        /// <returns>Класс-обертка для подключения к базе данных</returns>
        /// <exception cref="ArgumentNullException">Database is null</exception>
        public virtual DatabaseInfo Connect(SetupDatabaseInfo database, bool checkIsDocsDatabase = true)
        {
            // Data sources are initialized before creating the database info, on every call.
            SqlDataSources.Initialize();
            DatabaseInfo databaseInfo = null;
            try
            {
                databaseInfo = database.CreateDatabaseInfo();
                // Only MS SQL is reconnected with a 600 timeout and has parameters read; other
                // platforms use the info as created.
                if (database.Platform == DatabaseServerType.SqlServer)
                {
                    databaseInfo.Database.Reconnect(database.Server, database.User, database.DatabasePassword, database.DatabaseName, database.Port, 600);
                    databaseInfo.ReadParametersFromDB();
                }
            }
            catch (InvalidOperationException)
            { }
            DI.Container.Resolve<ChecksHelper>().CheckDatabaseInfo(databaseInfo, checkIsDocsDatabase);
            return databaseInfo;
        }
    }
}
