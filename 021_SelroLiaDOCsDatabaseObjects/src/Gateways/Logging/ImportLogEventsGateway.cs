/*
 * Imports log events from a file on the server into the database. The file is opened as a
 * read-only stream, an XML log-event reader parses it, and a records copier passes the records to
 * a database writer. All of this runs inside one database session that is committed at the end.
 */
using System;
using System.IO;
using SelroLia.DOCs.Data.Logging;

using SelroLia.DOCs.Database;

using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;
using SelroLia.DOCs.DatabaseObjects.LogSync.Writers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
    public class ImportLogEventsGateway : Gateway
    {
        public ImportLogEventsGateway(DatabaseGateway database, ClientSessionData session) : base(database, session) { }

        public void ImportEvents(ImportLogEventsSettings importLogSettings)
        {
            if (importLogSettings == null)
                throw new ArgumentNullException("importLogSettings");

            // Commit is reached only if copying finishes without an exception, and it runs after
            // the reader and writer have been disposed.
            using (DatabaseSession session = new DatabaseSession(Database))
            {
                using (var reader = new LogEventFromXMLReader(CreateImportStream(importLogSettings)))
                using (var writer = new LogEventToDatabaseWriter(Database, Session))
                {
                    var copier = new LogSync.LogRecordsCopier(reader, writer);
                    copier.CopyLogRecords();
                }

                session.Commit();
            }
        }

        private static Stream CreateImportStream(ImportLogEventsSettings importLogSettings)
        {
            // The check runs before the stream is opened, so a missing path surfaces as
            // FileNotFoundException carrying the file name.
            if (!File.Exists(importLogSettings.ServerFullFileName))
                throw new FileNotFoundException("Не найден файл с импортируемыми событиями", importLogSettings.ServerFullFileName);

            return new FileStream(importLogSettings.ServerFullFileName, FileMode.Open, FileAccess.Read);
        }
    }
}
