namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
    using System;

    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Logging;
    using SelroLia.DOCs.Database;

    /// <summary> Класс, записывающий информацию в канал логирования. </summary>
    public static class LogWriter
    {
        /// <summary> Выполняет запись информации в канал логирования. </summary>
        /// <param name="type"> Тип канала логирования. </param>
        /// <param name="logs"> Информация для записи. </param>
        /// <param name="database"> Объект, предоставляющий расширенный программный интерфейс для работы с базой данных. </param>
        /// <param name="session"> Информация о сессии клиента. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="logs"/> равен <see langword="null" />. </exception>
        public static void Write(LogManagerType type, DynamicDataTable logs, DatabaseGateway database, ClientSessionData session)
        {
            if (logs == null)
            {
                throw new ArgumentNullException(nameof(logs));
            }

            // All writers share one database session that is released even when a writer throws.
            using (new DatabaseSession(database))
            {
                switch (type)
                {
                    case LogManagerType.Process:
                    {
                        // A table named UpdateLogs carries updates to process entries that already
                        // exist, so they are completed instead of inserted again.
                        if (logs.Name == "UpdateLogs")
                        {
                            new ProcessLogGateway(database, session).Complete(logs);
                        }
                        else
                        {
                            new ProcessLogGateway(database, session).Write(logs);
                        }

                        break;
                    }

                    case LogManagerType.SoapHistory:
                        new WebServicesLogGateway(database, session).Write(logs);
                        break;
                    case LogManagerType.MasterServer:
                        new MasterServerLogGateway(database, session).Write(logs);
                        break;
                    case LogManagerType.Synchronization:
                        new SyncDataLogGateway(database, session).Write(logs);
                        break;
                    // Import journal entries are not routed here; they are written through
                    // ImportDataLogGateway directly, and any type without a case throws.
                    default:
                        throw new NotSupportedException(type.EnumToString());
                }
            }
        }
    }
}
