/*
 * Round-trips data log events through the XML export and import classes. LogRecordsCopier pulls
 * records from an ILogRecordsReader and hands them to an ILogRecordsWriter. The export pairs
 * ListReader, which walks an in-memory list, with LogEventToXmlWriter over a MemoryStream. The
 * import pairs LogEventFromXMLReader over those bytes with CollectingWriter, which keeps what it
 * receives. The second test checks that a file written from no events reads back empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.Data.Logging.DataLog;
using SelroLia.DOCs.DatabaseObjects.LogSync;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;
using SelroLia.DOCs.DatabaseObjects.LogSync.Writers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// Transfer of data log events between servers: the export writes the events into an XML
    /// file, the import reads them back from it in file order and hands them to its writer.
    /// </summary>
    public class LogEventsFileTransferTests
    {
        /// <summary>
        /// Keeps every record in arrival order and flags Close, so the test can check that the
        /// copier closes its writer; Dispose has nothing to release.
        /// </summary>
        private sealed class CollectingWriter : ILogRecordsWriter
        {
            public readonly List<EventLogRecord> Records = new List<EventLogRecord>();
            public bool Closed;

            public void WriteLogRecord(EventLogRecord logRecord) => Records.Add(logRecord);
            public void Close() => Closed = true;
            public void Dispose() { }
        }

        private sealed class ListReader : ILogRecordsReader
        {
            private readonly IEnumerator<EventLogRecord> _records;

            public ListReader(IEnumerable<EventLogRecord> records) => _records = records.GetEnumerator();

            /// <summary>
            /// LogRecord reads the enumerator's Current, so it holds a record only after
            /// ReadNextRecord has returned true.
            /// </summary>
            public EventLogRecord LogRecord => _records.Current;
            public bool ReadNextRecord() => _records.MoveNext();
        }

        [Fact]
        public void ImportReadsTheExportedEventsInFileOrder()
        {
            var first = new EventLogRecord
            {
                ReferenceGuid = Guid.NewGuid(), ReferenceName = "Documents", EventTime = new DateTime(2024, 3, 1, 10, 0, 0),
                EventGuid = Guid.NewGuid(), UserGuid = Guid.NewGuid(), HostId = 3, EventType = DataLogEventType.Create,
                ObjectGuid = Guid.NewGuid(), Description = "created"
            };
            // The second record sets no UserGuid or Description, which checks that missing values
            // come back as defaults; UserGuid reads back as Guid.Empty.
            var second = new EventLogRecord
            {
                ReferenceGuid = first.ReferenceGuid, ReferenceName = "Documents", EventTime = new DateTime(2024, 3, 1, 10, 5, 0),
                EventGuid = Guid.NewGuid(), HostId = 3, EventType = DataLogEventType.Delete, ObjectGuid = first.ObjectGuid
            };

            byte[] file;
            using (var stream = new MemoryStream())
            {
                // The XML writer's using block ends before ToArray, so everything it wrote is in
                // the stream when the bytes are taken.
                using (var xmlWriter = new LogEventToXmlWriter(stream))
                    new LogRecordsCopier(new ListReader(new[] { first, second }), xmlWriter).CopyLogRecords();
                file = stream.ToArray();
            }

            var imported = new CollectingWriter();
            using (var reader = new LogEventFromXMLReader(new MemoryStream(file)))
                new LogRecordsCopier(reader, imported).CopyLogRecords();

            Assert.True(imported.Closed);
            Assert.Equal(2, imported.Records.Count);
            // Neither source record sets RecordNumber; the imported ones carry 1 and 2 in file
            // order.
            Assert.Equal(new[] { 1, 2 }, new[] { imported.Records[0].RecordNumber, imported.Records[1].RecordNumber });
            Assert.Equal(first.EventGuid, imported.Records[0].EventGuid);
            Assert.Equal(first.UserGuid, imported.Records[0].UserGuid);
            Assert.Equal(first.EventTime, imported.Records[0].EventTime);
            Assert.Equal("created", imported.Records[0].Description);
            Assert.Equal(DataLogEventType.Delete, imported.Records[1].EventType);
            Assert.Equal(first.ObjectGuid, imported.Records[1].ObjectGuid);
            Assert.Equal(Guid.Empty, imported.Records[1].UserGuid);
        }

        [Fact]
        public void AFileWithoutEventsImportsNothing()
        {
            byte[] file;
            using (var stream = new MemoryStream())
            {
                // Even with no records the export still writes a file, and reading that file gives
                // false on the first ReadNextRecord.
                using (var xmlWriter = new LogEventToXmlWriter(stream))
                    new LogRecordsCopier(new ListReader(new EventLogRecord[0]), xmlWriter).CopyLogRecords();
                file = stream.ToArray();
            }

            using (var reader = new LogEventFromXMLReader(new MemoryStream(file)))
                Assert.False(reader.ReadNextRecord());
        }
    }
}
