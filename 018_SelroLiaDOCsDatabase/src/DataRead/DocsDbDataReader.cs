/*
 * Wraps a provider DbDataReader so that reading goes through one object that counts rows and times
 * Read calls. Build makes the wrapper and registers it with
 * DocsDbDataReaderStatisticsProcessor.StartExecuteStatistics. The first Close that finds the inner
 * reader open stops the lifetime clock and hands the wrapper to WriteExecuteStatistics once.
 * Column access, schema and NextResult pass straight to the wrapped reader; only Read, Close,
 * Dispose, GetString and GetEnumerator add behaviour of their own.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics;

namespace SelroLia.DOCs.Database.DataRead
{
	/// <summary>
	/// Обертка читателя данных сервера: передает чтение исходному читателю, считает прочитанные
	/// строки и время чтения и при закрытии сообщает статистику шлюзу базы данных
	/// (<see cref="DatabaseGateway.DbDataReaderClosed"/>).
	/// </summary>
	public sealed class DocsDbDataReader : DbDataReader
	{
		private readonly DbDataReader _reader;
		private readonly Stopwatch _lifeTime;
		private readonly Stopwatch _readTime = new Stopwatch();
		/// <summary>
		/// Set on the first report so that WriteStatistics passes the wrapper to the statistics
		/// processor at most once.
		/// </summary>
		private bool _statisticsWritten;

		private DocsDbDataReader(DbDataReader nativeReader, DatabaseGateway database, Guid guid)
		{
			_reader = nativeReader ?? throw new ArgumentNullException(nameof(nativeReader));
			DatabaseGateway = database ?? throw new ArgumentNullException(nameof(database));
			// Build defaults guid to Guid.Empty, so a caller that gives no id still gets a fresh
			// non-empty QueryGuid for this wrapper.
			QueryGuid = guid == Guid.Empty ? Guid.NewGuid() : guid;
			StartTime = DateTime.Now;
			// The lifetime clock starts here and stops only in Close, so it covers
			// execution-to-close, not just reading.
			_lifeTime = Stopwatch.StartNew();
		}

		/// <summary>
		/// Оборачивает читатель; уже обернутый читатель возвращается как есть.
		/// </summary>
		public static DocsDbDataReader Build(DbDataReader nativeReader, DatabaseGateway database, Guid guid = default)
		{
			// An existing wrapper is returned unchanged: wrapping it again would count its rows
			// twice and report its statistics twice.
			if (nativeReader is DocsDbDataReader docsReader)
				return docsReader;

			var result = new DocsDbDataReader(nativeReader, database, guid);
			// Only a newly made wrapper is registered, so each query is registered once.
			DocsDbDataReaderStatisticsProcessor.StartExecuteStatistics(result);
			return result;
		}

		public DatabaseGateway DatabaseGateway { get; }

		public Guid QueryGuid { get; }

		/// <summary>
		/// Запрос, результат которого читается (если известен).
		/// </summary>
		public object SourceQuery { get; set; }

		public int ReadRows { get; private set; }

		public DateTime StartTime { get; }

		/// <summary>
		/// Время жизни читателя в тиках (100 нс).
		/// </summary>
		public long LifeTimeTicks => TimeSpan.FromMilliseconds(_lifeTime.Elapsed.TotalMilliseconds).Ticks;

		/// <summary>
		/// Суммарное время вызовов <see cref="Read"/>.
		/// </summary>
		public TimeSpan ReadTimeSpan => _readTime.Elapsed;

		public override bool Read()
		{
			// The stopwatch accumulates over all calls; the finally block stops it even when the
			// provider throws, so a failed read still adds its time.
			_readTime.Start();
			try
			{
				bool result = _reader.Read();
				// The last call, which returns false, adds nothing: three rows take four Read
				// calls and leave ReadRows at 3.
				if (result)
					ReadRows++;
				return result;
			}
			finally
			{
				_readTime.Stop();
			}
		}

		public override void Close()
		{
			// A reader that is already closed is left alone, so a second Close, or a Dispose after
			// Close, neither stops the clock again nor reports again.
			if (_reader.IsClosed)
				return;

			_lifeTime.Stop();
			// статистика снимается до закрытия, пока FieldCount еще доступен
			WriteStatistics();
			_reader.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Dispose goes through Close first, so a reader that is only disposed still
				// reports its statistics.
				Close();
				_reader.Dispose();
			}
			base.Dispose(disposing);
		}

		private void WriteStatistics()
		{
			if (_statisticsWritten)
				return;

			_statisticsWritten = true;
			DocsDbDataReaderStatisticsProcessor.WriteExecuteStatistics(this);
		}

		public override object this[int ordinal] => _reader[ordinal];
		public override object this[string name] => _reader[name];
		public override int Depth => _reader.Depth;
		public override int FieldCount => _reader.FieldCount;
		public override bool HasRows => _reader.HasRows;
		public override bool IsClosed => _reader.IsClosed;
		public override int RecordsAffected => _reader.RecordsAffected;
		public override int VisibleFieldCount => _reader.VisibleFieldCount;

		public override bool GetBoolean(int ordinal) => _reader.GetBoolean(ordinal);
		public override byte GetByte(int ordinal) => _reader.GetByte(ordinal);
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		public override char GetChar(int ordinal) => _reader.GetChar(ordinal);
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		public override string GetDataTypeName(int ordinal) => _reader.GetDataTypeName(ordinal);
		public override DateTime GetDateTime(int ordinal) => _reader.GetDateTime(ordinal);
		public override decimal GetDecimal(int ordinal) => _reader.GetDecimal(ordinal);
		public override double GetDouble(int ordinal) => _reader.GetDouble(ordinal);
		/// <summary>
		/// The enumerator is built over this wrapper rather than the inner reader, so enumerating
		/// goes through this Read and its row count; false keeps the reader open when enumeration
		/// ends.
		/// </summary>
		public override IEnumerator GetEnumerator() => new DbEnumerator(this, false);
		public override Type GetFieldType(int ordinal) => _reader.GetFieldType(ordinal);
		public override float GetFloat(int ordinal) => _reader.GetFloat(ordinal);
		public override Guid GetGuid(int ordinal) => _reader.GetGuid(ordinal);
		public override short GetInt16(int ordinal) => _reader.GetInt16(ordinal);
		public override int GetInt32(int ordinal) => _reader.GetInt32(ordinal);
		public override long GetInt64(int ordinal) => _reader.GetInt64(ordinal);
		public override string GetName(int ordinal) => _reader.GetName(ordinal);
		public override int GetOrdinal(string name) => _reader.GetOrdinal(name);
		public override DataTable GetSchemaTable() => _reader.GetSchemaTable();
		// A NULL text column reads as null: the server reads nullable text columns (Classes.Attributes,
		// ObjectFormat...) with GetString.
		public override string GetString(int ordinal) => _reader.IsDBNull(ordinal) ? null : _reader.GetString(ordinal);
		/// <summary>
		/// GetValue and GetValues keep the provider's DBNull.Value for NULL columns; only GetString
		/// turns NULL into null.
		/// </summary>
		public override object GetValue(int ordinal) => _reader.GetValue(ordinal);
		// Typed reads go to the provider's reader: PostgreSQL's timestamptz reads as DateTimeOffset there
		// (GetDateTimeWithTz), where the base class would cast the value GetValue gives.
		public override T GetFieldValue<T>(int ordinal) => _reader.GetFieldValue<T>(ordinal);
		public override int GetValues(object[] values) => _reader.GetValues(values);
		public override bool IsDBNull(int ordinal) => _reader.IsDBNull(ordinal);
		/// <summary>
		/// ReadRows is not reset here, so with several result sets the count is their total.
		/// </summary>
		public override bool NextResult() => _reader.NextResult();
		public override Type GetProviderSpecificFieldType(int ordinal) => _reader.GetProviderSpecificFieldType(ordinal);
		public override object GetProviderSpecificValue(int ordinal) => _reader.GetProviderSpecificValue(ordinal);
		public override int GetProviderSpecificValues(object[] values) => _reader.GetProviderSpecificValues(values);
	}
}
