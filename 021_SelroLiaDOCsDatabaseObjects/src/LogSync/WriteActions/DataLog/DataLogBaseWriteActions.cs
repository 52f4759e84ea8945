/*
 * Shared base for the actions that replay imported data-log events into the database. Before
 * writing, a subclass calls LogRecordAlreadyImported. That call finds the data-log table for the
 * record's group and looks for a row with the same event GUID, so a replayed event is skipped with
 * a warning. The list of existing data-log tables is kept in a static cache that is filled on
 * first use and shared by every subclass, and ResetLogTablesCache clears it. CheckoutObject and
 * CheckinObject perform desktop check-out and check-in only for groups that support them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog
{
	internal abstract class DataLogBaseWriteActions
	{
		/// <summary>
		/// Null until the first check and after each reset; it then holds the tables read at that
		/// moment.
		/// </summary>
		private static IReadOnlyCollection<DataLogTableDescription> _existsDataLogTables;

		protected static bool LogRecordAlreadyImported( int groupId, EventLogRecord logRecord, DatabaseGateway databaseGateway )
		{
			var recordAlreadyImported = CheckEventExistsInDB( groupId, logRecord.EventGuid, databaseGateway );

			if( recordAlreadyImported )
			{
				NLogHelper.Log.Warn( string.Format( Texts.EventAlreadyExists, logRecord.EventType, logRecord.EventGuid ) );
			}

			return recordAlreadyImported;
		}

		/// <summary>
		/// Throws when the group has no data-log table; the message names the group's caption and
		/// key and asks for the data log to be enabled there.
		/// </summary>
		public static bool CheckEventExistsInDB( int groupId, Guid eventGuid, DatabaseGateway databaseGateway )
		{
			InitExistsDataLogTables( databaseGateway );

			// SingleOrDefault throws if two cached tables have the same ReferencePk.
			var logTableDescription = _existsDataLogTables.SingleOrDefault( logTable => logTable.ReferencePk == groupId );

			if( logTableDescription == null )
			{
				var parameterGroup = Readers.DatabaseObjectsReader.GetParameterGroup( groupId, databaseGateway );
				throw new Exception( $"Для импорта событий необходимо включить 'Журнал данных' в справочнике '{parameterGroup.Caption}'(Id:{parameterGroup.Key})" );
			}

			// Selects at most one PK whose EventGuid matches, so any result greater than zero
			// means the event is already stored.
			var query = SelectQueryBuilder.Create( databaseGateway.Naming.GetTableName( logTableDescription.DataLogTableName ), databaseGateway )
				.SetTop( 1 )
				.AddField( Fields.DataLog.PK )
				.WithTerm( Fields.DataLog.EventGuid, "=", eventGuid );

			var count = query.ExecuteInt();

			return count > 0;
		}

		/// <summary>
		/// Returns the objectId unchanged when the group does not support desktop; otherwise it
		/// returns the id of the first object in the first check-out result.
		/// </summary>
		protected int CheckoutObject( int groupId, int objectId, DatabaseGateway databaseGateway, ClientSessionData session )
		{
			if( !Readers.DatabaseObjectsReader.GetParameterGroup( groupId, databaseGateway ).SupportsDesktop )
				return objectId;

			var checkOutGateway = new DesktopCheckOutGateway( databaseGateway, session );
			var packetOperation = BuildPacketOperation( groupId, objectId );
			var parameters = CheckOutParameters.CreateStandard( false, false );

			// The [0] indexing needs at least one result containing at least one object; an empty
			// result throws.
			return checkOutGateway.CheckOut( packetOperation, parameters )[0].Objects[0].Key.Id;
		}

		protected void CheckinObject( int groupId, int objectId, DatabaseGateway databaseGateway, ClientSessionData session )
		{
			if( !Readers.DatabaseObjectsReader.GetParameterGroup( groupId, databaseGateway ).SupportsDesktop )
				return;

			var checkInGateway = new DesktopCheckInGateway( databaseGateway, session );
			// The check-in comment carries the current UTC time in default string form.
			var checkInComment = $"Check-in object @{DateTime.UtcNow}";
			var packetOperation = BuildPacketOperation( groupId, objectId );
			
			checkInGateway.CheckIn( packetOperation, new CheckInParameters( checkInComment ), true, null );
		}

		/// <summary>
		/// For groupId 5 and objectId 12, Objects maps 5 to the set {12}.
		/// </summary>
		protected static PacketOperationInfo BuildPacketOperation( int groupId, int objectId ) => new PacketOperationInfo
		{
			Objects =
			{
				{ groupId, new HashSet<int>{ objectId } }
			}
		};

		/// <summary>
		/// Fills the cache only once, and later calls reuse it even if tables change until
		/// ResetLogTablesCache runs.
		/// </summary>
		private static void InitExistsDataLogTables( DatabaseGateway databaseGateway )
		{
			if( _existsDataLogTables != null )
				return;
		
			_existsDataLogTables = DataLogTableDescriptionReader.GetExistsTableDescriptions( databaseGateway, false );
		}

		/// <summary>
		/// The database writer's constructor calls this, so each new writer reads the current table
		/// list again.
		/// </summary>
		internal static void ResetLogTablesCache()
		{
			_existsDataLogTables = null;
		}
	}
}
