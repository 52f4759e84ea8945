using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Readers
{
	/// <summary>
	/// Reads the event log records of a file written by
	/// <see cref="Writers.LogEventToXmlWriter"/>: EventLogRecord elements under one EventLog root,
	/// in file order. Disposing closes the stream.
	/// </summary>
	internal sealed class LogEventFromXMLReader : ILogRecordsReader, IDisposable
	{
		private const string RecordElementName = "EventLogRecord";

		private static readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(EventLogRecord));

		private readonly Stream _stream;
		private readonly XmlReader _xmlReader;
		private int _recordNumber;

		public LogEventFromXMLReader(Stream importStream)
		{
			_stream = importStream ?? throw new ArgumentNullException(nameof(importStream));
			XmlReaderSettings settings = XmlHelper.CreateReaderSettings();
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			_xmlReader = XmlReader.Create(importStream, settings);
		}

		public EventLogRecord LogRecord { get; private set; }

		public bool ReadNextRecord()
		{
			// Deserialize leaves the reader after the end of the element it read, which may
			// already be the next record.
			while (_xmlReader.NodeType != XmlNodeType.Element || _xmlReader.LocalName != RecordElementName)
			{
				if (!_xmlReader.Read())
				{
					LogRecord = null;
					return false;
				}
			}

			LogRecord = (EventLogRecord)_xmlSerializer.Deserialize(_xmlReader);
			// The number counts records in file order.
			LogRecord.RecordNumber = ++_recordNumber;
			return true;
		}

		public void Dispose()
		{
			_xmlReader.Dispose();
			_stream.Dispose();
		}
	}
}
