/*
 * Named action that writes one event log record through a database gateway within a client
 * session.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.Loggers;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces
{
    internal interface ILogRecordWriteToDatabaseAction
    {
        string ActionName { get; }

        void Write(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord);
    }
}
