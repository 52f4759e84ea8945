/*
 * Writes log records into the database by sending each one to a write action chosen from its event
 * type. DataLogActionNames.FromLoggedEventType maps the event type to an action name. The name is
 * matched against the upper-cased keys of a per-instance dictionary, and the action found runs
 * with the writer's gateway and session. Each import is logged before and after it runs, and any
 * failure is logged and rethrown to the caller. The constructor clears the shared data-log table
 * cache so that duplicate checks see the current tables. Dispose and Close do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NLog;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.LogSync.Exceptions;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog;
using SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Link;
using SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Object;
using SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.RecycleBin;
using SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Signature;
using SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Stage;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Writers
{
	internal class LogEventToDatabaseWriter : ILogRecordsWriter
	{
		private readonly DatabaseGateway _databaseGateway;
		private readonly ClientSessionData _session;

		/// <summary>
		/// ToDictionary throws ArgumentException at construction if two actions have the same name
		/// after upper-casing.
		/// </summary>
		private readonly IDictionary<string, ILogRecordWriteToDatabaseAction> _writeToDatabaseActions = new ILogRecordWriteToDatabaseAction[]
		{
			new CreateObjectWriteAction()
		  , new UpdateObjectWriteAction()
		  , new DeleteObjectWriteAction()
		  , new CreateLinkWriteAction()
		  , new UpdateLinkWriteAction()
		  , new DeleteLinkWriteAction()

		  , new CheckinObjectWriteAction()
		  , new CheckoutObjectWriteAction()
		  , new CheckoutUndoObjectWriteAction()

		  , new MoveToRecycleBinWriteAction()
		  , new RestoreFromRecycleBinWriteAction()
		  , new DeleteFromRecycleBinWriteAction()

		  , new AddSignatureWriteAction()
		  , new UpdateSignatureWriteAction()
		  , new SetSignatureWriteAction()
		  , new DeleteSignatureWriteAction()
		  , new UpdateObjectStageWriteAction()
		}.ToDictionary( key => key.ActionName.ToUpper() );

		public LogEventToDatabaseWriter( DatabaseGateway databaseGateway, ClientSessionData session )
		{
			_databaseGateway = databaseGateway ?? throw new ArgumentNullException( nameof(databaseGateway) );
			_session = session ?? throw new ArgumentNullException( nameof(session) );

			// Without this reset, a cache filled by an earlier writer could hide data-log tables
			// that were enabled since.
			DataLogBaseWriteActions.ResetLogTablesCache();
		}

		public void Dispose()
		{

		}

		public void WriteLogRecord( EventLogRecord logRecord )
		{
			var logger = NLogHelper.Log;
			
			try
			{
				logger.Info( "Начало импорта события: {logRecord}", logRecord.ToInfoString() );
				// An unmapped action name throws WriterNotFoundException, which the catch block
				// below logs and rethrows.
				GetWriteAction( DataLogActionNames.FromLoggedEventType( logRecord.EventType ) ).Write( _databaseGateway, _session, logRecord );
				logger.Info( "Импорт события выполнен: {logRecord}", logRecord.ToShortString() );
			}
			catch( Exception exception )
			{
				logger.Error( exception, "Ошибка импорт события: {logRecord}", logRecord.ToShortString() );
				// The bare throw keeps the original stack trace. The exception leaves
				// WriteLogRecord and ends the caller's loop.
				throw;
			}
		}

		/// <summary>
		/// For example, "AddSignature" becomes "ADDSIGNATURE" and matches its key, because both
		/// sides are upper-cased the same way.
		/// </summary>
		private ILogRecordWriteToDatabaseAction GetWriteAction( string actionName )
		{
			if( !_writeToDatabaseActions.TryGetValue( actionName.ToUpper(), out var logRecordWriter ) )
				throw new WriterNotFoundException( "Не найден обработчик для события '" + actionName + "'", actionName );
			return logRecordWriter;
		}

		public void Close()
		{
			
		}
	}
}
