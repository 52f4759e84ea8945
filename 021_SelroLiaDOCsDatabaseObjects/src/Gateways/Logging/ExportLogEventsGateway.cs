/*
 * Exports log events chosen by the export settings from the database to an XML file on the server.
 * ExportEvents opens a database session and feeds records from a query-backed reader through a
 * copier into an XML writer over a file stream. It commits only after the reader, writer and
 * stream have all been disposed.
 */
using System;
using System.IO;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.LogSync;
using SelroLia.DOCs.DatabaseObjects.LogSync.Builders;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;
using SelroLia.DOCs.DatabaseObjects.LogSync.Writers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	public class ExportLogEventsGateway : Gateway
	{
		public ExportLogEventsGateway(DatabaseGateway database, ClientSessionData session) :
			base(database, session)
		{ }

		public void ExportEvents(ExportLogEventsSettings exportLogSettings)
		{
			if (exportLogSettings == null)
				throw new ArgumentNullException(nameof(exportLogSettings));

			using (DatabaseSession session = new DatabaseSession(Database))
			{
				using (LogEventFromDatabaseReader sourceLogRecordsReader = new LogEventFromDatabaseReader(
					   SelectLogEventsQueryBuilder.CreateSelectEventsQuery(exportLogSettings, Database)))
				{
					using (Stream outputStream = CreateExportStream(exportLogSettings))
					{
						using (LogEventToXmlWriter xmlWriter = new LogEventToXmlWriter(outputStream))
						{
							LogRecordsCopier copier = new LogRecordsCopier(sourceLogRecordsReader, xmlWriter);
							copier.CopyLogRecords();
						}
					}
				}

				// This runs only after the writer and file stream are disposed, and any exception
				// while copying skips the commit.
				session.Commit();
			}
		}

		private static Stream CreateExportStream(ExportLogEventsSettings exportLogSettings)
		{
			string directory = Path.GetDirectoryName(exportLogSettings.ServerFullFileName);
			// Missing parent folders are created first, so opening the FileStream below does not
			// fail on a new path.
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			// FileMode.Create overwrites any existing file at this path instead of appending to
			// it.
			return new FileStream(exportLogSettings.ServerFullFileName, FileMode.Create);
		}
	}
}
