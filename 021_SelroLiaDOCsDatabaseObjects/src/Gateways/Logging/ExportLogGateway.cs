/*
 * Records the outcome of an export in the ExportLog system table, tagged with the session's host
 * and user. LogSuccess writes one row per group of exported objects in a single multi-row insert
 * and skips the database when nothing was exported. LogError writes one row holding the
 * exception's message and stack trace.
 */
using System;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Data.Logging.Export;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	class ExportLogGateway
	{
		private readonly ClientSessionData _session;
		private readonly DatabaseGateway _database;

		public ExportLogGateway( ClientSessionData session, DatabaseGateway database )
		{
			_session = session;
			_database = database;
		}

		public void LogSuccess( global::SelroLia.DOCs.DatabaseObjects.Gateways.Logging.ExportLog.ExportLogContext context )
		{
			// Read once so every row inserted by this call shares the same event time; successFlag
			// is 1 and is written into the EventType column.
			var now = DateTime.UtcNow;
			var successFlag = Convert.ToInt32( true );

			// With no exported objects no query is built or run.
			if ( context.ExportedObjects.Count == 0 )
				return;

			var insertQuery = new InsertMultipleRowsQueryBuilder( SystemTables.ExportLog, _database, 9, 4 )
			{
				QueryName = "Insert ExportLog records"
			};

			// These seven fields set the column order; each AddRow below must pass its values in
			// exactly this order.
			insertQuery.AddField( Fields.ExportLog.EventTime );
			insertQuery.AddField( Fields.ExportLog.EventType );
			insertQuery.AddField( Fields.ExportLog.HostId );
			insertQuery.AddField( Fields.ExportLog.UserId );
			insertQuery.AddField( Fields.ExportLog.FileName );
			insertQuery.AddField( Fields.ExportLog.GroupID );
			insertQuery.AddField( Fields.ExportLog.ExportedObjects );

			// Each entry's key becomes GroupID; its value, a collection of keyed-item collections,
			// is reduced to lists of item keys and turned into the text stored in ExportedObjects.
			foreach ( var objectRelations in context.ExportedObjects )
			{
				var exportedObjectsBuilder = new DataExchangeDescriptionFieldLog(
					objectRelations.Value.Select( i => i.Select( j => j.Key ).ToList() ).ToList(), null )
				 .GetDescription();

				// Date and string values are escaped for this query through
				// ValuesToEscapedConverter; the integer values are passed as they are.
				insertQuery.AddRow(
					ValuesToEscapedConverter.EscapeDateTime( insertQuery, now ),
					successFlag,
					_session.HostId,
					_session.UserId,
					ValuesToEscapedConverter.EscapeString( insertQuery, context.FileName ),
					objectRelations.Key,
					ValuesToEscapedConverter.EscapeString( insertQuery, exportedObjectsBuilder )
				);
			}

			insertQuery.ExecuteNonQuery();
		}

		/// <summary>
		/// Unlike LogSuccess, writes a single row with no empty check, sets no GroupID or
		/// ExportedObjects, and stores ErrorText and ErrorStack instead.
		/// </summary>
		public void LogError( Exception exception, global::SelroLia.DOCs.DatabaseObjects.Gateways.Logging.ExportLog.ExportLogContext context )
		{
			var insertQuery = InsertQueryBuilder.Create( SystemTables.ExportLog, _database );
			insertQuery.QueryName = "Insert ExportLog error record";
			insertQuery.SetFieldValue( Fields.ExportLog.EventTime, DateTime.UtcNow );
			insertQuery.SetFieldValue( Fields.ExportLog.EventType, ExportLogEventType.ExportError );
			insertQuery.SetFieldValue( Fields.ExportLog.HostId, _session.HostId );
			insertQuery.SetFieldValue( Fields.ExportLog.UserId, _session.UserId );
			insertQuery.SetFieldValue( Fields.ExportLog.FileName, context.FileName );
			insertQuery.SetFieldValue( Fields.ExportLog.ErrorText, exception.Message );
			insertQuery.SetFieldValue( Fields.ExportLog.ErrorStack, exception.StackTrace );
			insertQuery.ExecuteNonQuery();
		}
	}
}
