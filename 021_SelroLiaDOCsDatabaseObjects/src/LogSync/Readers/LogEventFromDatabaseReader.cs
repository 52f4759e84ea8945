using System;
using System.Data.Common;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using DataLog = SelroLia.DOCs.Data.Logging.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Readers
{
	/// <summary>
	/// Reads event log records from the rows of the query built by
	/// <see cref="Builders.SelectLogEventsQueryBuilder.CreateSelectEventsQuery"/>, in its column
	/// order: reference guid, reference name, event time, event guid, user guid, host id, event
	/// type, object guid, description. The query runs on the first read.
	/// </summary>
	internal sealed class LogEventFromDatabaseReader : ILogRecordsReader, IDisposable
	{
		private readonly Query _query;
		private DbDataReader _reader;
		private int _recordNumber;

		public LogEventFromDatabaseReader(Query query)
		{
			_query = query ?? throw new ArgumentNullException(nameof(query));
		}

		public EventLogRecord LogRecord { get; private set; }

		public bool ReadNextRecord()
		{
			if (_reader == null)
				_reader = _query.ExecuteReader();

			if (!_reader.Read())
			{
				LogRecord = null;
				return false;
			}

			LogRecord = new EventLogRecord
			{
				RecordNumber = ++_recordNumber,
				ReferenceGuid = ReadGuid(0),
				ReferenceName = _reader.IsDBNull(1) ? null : Convert.ToString(_reader.GetValue(1)),
				EventTime = _reader.GetDateTime(2),
				EventGuid = ReadGuid(3),
				// The user is left-joined: an event of a removed user has no user guid.
				UserGuid = ReadGuid(4),
				HostId = _reader.IsDBNull(5) ? 0 : Convert.ToInt32(_reader.GetValue(5)),
				EventType = (DataLog.DataLogEventType)Convert.ToInt32(_reader.GetValue(6)),
				ObjectGuid = ReadGuid(7),
				Description = _reader.IsDBNull(8) ? null : Convert.ToString(_reader.GetValue(8))
			};

			return true;
		}

		/// <summary>
		/// A guid column may come back as a guid or, for the escaped constant, as its text.
		/// </summary>
		private Guid ReadGuid(int ordinal)
		{
			if (_reader.IsDBNull(ordinal))
				return Guid.Empty;

			object value = _reader.GetValue(ordinal);
			return value is Guid guid ? guid : Guid.Parse(Convert.ToString(value));
		}

		public void Dispose()
		{
			_reader?.Dispose();
			_reader = null;
		}
	}
}
