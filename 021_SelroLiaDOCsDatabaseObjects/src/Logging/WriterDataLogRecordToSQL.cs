/*
 * Writes log records as rows of a named log table. WriteLogRecord matches the record's runtime
 * type to one of eight record kinds and serializes that record's Description to XML without
 * namespaces. It then inserts a row with event time, user, host, action, Guid, name and the XML.
 * Any failure, including an unknown record type, is logged with the record's dump and rethrown.
 * WriteLogRecords calls WriteLogRecord for each record in list order.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	public class WriterDataLogRecordToSQL : IWriterDataLogRecord
	{
		/// <summary>
		/// Table name given at construction; every insert goes to this table.
		/// </summary>
		private readonly string _logTableName;

		public WriterDataLogRecordToSQL ( string logTableName )
		{
			_logTableName = logTableName;
		}

		public void WriteLogRecord ( LogRecordBaseData logRecord )
		{
			try
			{
				// Cases are checked top to bottom, and the first one the record's runtime type
				// matches wins.
				switch ( logRecord )
				{
					case LogRecordAddData logRecordAddData:
						WriteLogRecordAddData( logRecordAddData, _logTableName );
						break;

					case LogRecordUpdateData logRecordUpdateData:
						WriteLogRecordUpdateData( logRecordUpdateData, _logTableName );
						break;

					case LogRecordDeleteData logRecordDeleteData:
						WriteLogRecordDeleteData( logRecordDeleteData, _logTableName );
						break;

					case LogRecordMoveToRecycleBin logRecordMoveToRecycleBin:
						WriteLogRecordMoveToRecycleBin( logRecordMoveToRecycleBin, _logTableName );
						break;

					case LogRecordRestoreFromRecycleBin logRecordRestoreFromRecycleBin:
						WriteLogRecordRestoreFromRecycleBin( logRecordRestoreFromRecycleBin, _logTableName );
						break;

					case LogRecordCreateLink logRecordCreateLink:
						WriteLogRecordCreateLink( logRecordCreateLink, _logTableName );
						break;

					case LogRecordUpdateLink logRecordUpdateLink:
						WriteLogRecordUpdateLink( logRecordUpdateLink, _logTableName );
						break;

					case LogRecordDeleteLink logRecordDeleteLink:
						WriteLogRecordDeleteLink( logRecordDeleteLink, _logTableName );
						break;

					default:
						// Unknown record types land here; the exception carries the type name and
						// then passes through the catch below.
						throw new ArgumentOutOfRangeException(logRecord.GetType().Name);
				}
			}
			catch
			{
				// The record dump is logged before rethrowing so the failing record's contents
				// appear in the log; the bare throw keeps the original stack trace.
				var logRecordDump = logRecord.GetDump();
				var text          = string.Format ( "WriterDataLogRecordToSQL error: {0}", logRecordDump );
				NLogHelper.Log.Error(text);
				throw;
			}
		}

		public void WriteLogRecords ( IReadOnlyList<LogRecordBaseData> logRecords )
		{
			// Records are written one at a time; the first one that throws stops the loop, and
			// later records are not attempted.
			foreach ( var logRecord in logRecords )
				WriteLogRecord( logRecord );
		}

		private static void WriteLogRecordAddData ( LogRecordAddData logRecord, string logTableName )
		{
			// The Write methods differ only in the concrete Description type handed to the
			// serializer; all of them share the row layout in WriteLogRecordToDb.
			var xmlDesription = XmlHelper.SerializeWithoutNamespace(logRecord.Description);
			WriteLogRecordToDb( logRecord, xmlDesription, logTableName );
		}

		private static void WriteLogRecordUpdateData ( LogRecordUpdateData logRecord, string logTableName )
		{
			var xmlDesription = XmlHelper.SerializeWithoutNamespace(logRecord.Description);
			WriteLogRecordToDb( logRecord, xmlDesription, logTableName );
		}

		private static void WriteLogRecordDeleteData ( LogRecordDeleteData logRecord, string logTableName )
		{
			var xmlDesription = XmlHelper.SerializeWithoutNamespace(logRecord.Description);
			WriteLogRecordToDb ( logRecord, xmlDesription, logTableName );
		}

		private static void WriteLogRecordMoveToRecycleBin(LogRecordMoveToRecycleBin logRecord, string logTableName)
		{
			var xmlDesription = XmlHelper.SerializeWithoutNamespace(logRecord.Description);
			WriteLogRecordToDb( logRecord, xmlDesription, logTableName );
		}

		private static void WriteLogRecordRestoreFromRecycleBin(LogRecordRestoreFromRecycleBin logRecord, string logTableName)
		{
			var xmlDesription = XmlHelper.SerializeWithoutNamespace(logRecord.Description);
			WriteLogRecordToDb( logRecord, xmlDesription, logTableName );
		}

		private static void WriteLogRecordCreateLink(LogRecordCreateLink logRecordCreateLink, string logTableName)
		{
			var xmlDesription = XmlHelper.SerializeWithoutNamespace(logRecordCreateLink.Description);
			WriteLogRecordToDb( logRecordCreateLink, xmlDesription, logTableName );
		}

		private static void WriteLogRecordUpdateLink(LogRecordUpdateLink logRecordUpdateLink, string logTableName)
		{
			var xmlDesription = XmlHelper.SerializeWithoutNamespace(logRecordUpdateLink.Description);
			WriteLogRecordToDb( logRecordUpdateLink, xmlDesription, logTableName );
		}

		private static void WriteLogRecordDeleteLink(LogRecordDeleteLink logRecordDeleteLink, string logTableName)
		{
			var xmlDesription = XmlHelper.SerializeWithoutNamespace(logRecordDeleteLink.Description);
			WriteLogRecordToDb( logRecordDeleteLink, xmlDesription, logTableName );
		}

		/// <summary>
		/// Opens a gateway for each record with the transaction flag set to true, and disposes it
		/// once the insert has run.
		/// </summary>
		private static void WriteLogRecordToDb(LogRecordBaseData logRecord, string xmlDesription, string logTableName)
		{
			using ( var databaseGateway = DatabaseGateway.CreateDefaultGateway( true ) )
			{
				var insertQueryBuilder = InsertQueryBuilder.Create(logTableName, databaseGateway);
				// Column values come from the record's base fields; only Description is replaced
				// by the XML built by the caller.
				insertQueryBuilder.SetFieldValue( Fields.LogData.EventTime,   logRecord.EventTime );
				insertQueryBuilder.SetFieldValue( Fields.LogData.UserId,      logRecord.UserId );
				insertQueryBuilder.SetFieldValue( Fields.LogData.HostId,      logRecord.HostId );
				insertQueryBuilder.SetFieldValue( Fields.LogData.Action,      logRecord.Action );
				insertQueryBuilder.SetFieldValue( Fields.LogData.Guid,        logRecord.Guid );
				insertQueryBuilder.SetFieldValue( Fields.LogData.Name,        logRecord.Name );
				insertQueryBuilder.SetFieldValue( Fields.LogData.Description, xmlDesription );

				insertQueryBuilder.ExecuteNonQuery( false );
			}
		}
	}
}
