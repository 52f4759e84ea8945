using System;

using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;

namespace SelroLia.DOCs.DatabaseObjects.LogSync
{
	/// <summary>
	/// Представляет собой процесс копирования записей журнала из одного формата в другой, используя
	/// реализации <see cref="ILogRecordsReader"/> и <see cref="ILogRecordsWriter"/>
	/// </summary>
	internal sealed class LogRecordsCopier
	{
		private readonly ILogRecordsReader _reader;
		private readonly ILogRecordsWriter _writer;

		public LogRecordsCopier( ILogRecordsReader reader, ILogRecordsWriter writer )
		{
			if( reader == null )
				throw new ArgumentNullException( nameof( reader ) );

			if( writer == null )
				throw new ArgumentNullException( nameof( writer ) );

			_reader = reader;
			_writer = writer;
		}

		/// <summary>
		/// Выполняет копирование записей журнала из файла в базу данных.
		/// </summary>
		public void CopyLogRecords()
		{
			// Records are written strictly in reader order; replaying later events before earlier
			// ones could apply object changes out of sequence.
			while( _reader.ReadNextRecord() )
			{
				var logRecord = _reader.LogRecord;

				_writer.WriteLogRecord( logRecord );
			}

			// Close runs only if every record was written; an exception from the reader or writer
			// skips it, so the XML writer's closing element is never emitted on failure.
			_writer.Close();
		}
	}
}
