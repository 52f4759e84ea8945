/*
 * Writes batches of master server log entries, held as rows of a dynamic data table, into the
 * master server log system table with one multi-row insert. Write looks up the table's columns by
 * name and lines them up with the insert's field list in the same order. It then turns each cell
 * into an escaped SQL literal chosen by column type, adds one insert row per table row and runs
 * the query once at the end. Null or empty input writes nothing.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects;
using MasterServerLog = SelroLia.DOCs.DatabaseObjects.Fields.MasterServerLog;
using ValuesToEscapedConverter = SelroLia.DOCs.Database.ValuesToEscapedConverter;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	public sealed class MasterServerLogGateway : Gateway
	{
		public MasterServerLogGateway( Database.DatabaseGateway database, ClientSessionData session ) : base( database, session )
		{

		}

		public MasterServerLogGateway( Gateway gateway ) : base( gateway )
		{

		}

		/// <summary>
		/// The table needs columns with the names looked up below, and the Receiver lookup may
		/// yield null, in which case the Source column is used in its place.
		/// </summary>
		public void Write( DynamicDataTable logs )
		{
			if( logs == null || logs.RowCount == 0 )
				return;

			// The eleven fields are added in the same order as the columns list below, because
			// each row's value array is matched to these fields by position.
			var query = new InsertMultipleRowsQueryBuilder( SystemTables.MasterServerLog, Database, 9, 4 );
			query.AddField<MasterServerLog>( MasterServerLog.EventTime );
			query.AddField<MasterServerLog>( MasterServerLog.Transaction );
			query.AddField<MasterServerLog>( MasterServerLog.EventType );
			query.AddField<MasterServerLog>( MasterServerLog.Description );
			query.AddField<MasterServerLog>( MasterServerLog.Source );
			query.AddField<MasterServerLog>( MasterServerLog.Receiver );
			query.AddField<MasterServerLog>( MasterServerLog.Reference );
			query.AddField<MasterServerLog>( MasterServerLog.MasterServer );
			query.AddField<MasterServerLog>( MasterServerLog.MasterDataBinding );
			query.AddField<MasterServerLog>( MasterServerLog.ExecutionPlace );
			query.AddField<MasterServerLog>( MasterServerLog.User );

			// Source is kept in a variable so it can fill two positions: for example, a table with
			// no Receiver column stores each row's source Guid as both source and receiver.
			var sources = logs.Find<Guid>( "Source" );
			var columns = new List<DynamicDataColumn>( 8 ) {
				logs.Find<DateTime>( "EventTime" ),
				logs.Find<Guid>( "Transaction" ),
				logs.Find<int>( "EventType" ),
				logs.Find<string>( "Description" ),
				sources,
				logs.Find<Guid>( "Receiver" ) ?? sources,
				logs.Find<Guid>( "Reference" ),
				logs.Find<Guid>( "MasterServer" ),
				logs.Find<Guid>( "MasterDataBinding" ),
				logs.Find<byte>( "ExecutionPlace" ),
				logs.Find<Guid>( "User" )
			};

			for( int i = 0; i < logs.RowCount; i++ )
			{
				var values = new object[columns.Count];
				for( int j = 0; j < columns.Count; j++ )
				{
					var column = columns[j];
					// Known types go through the query's converter; a column of any other type
					// falls back to its wrapped value without escaping.
					if( column.Type == DynamicDataType.String )
						values[j] = ValuesToEscapedConverter.EscapeString( query, column.GetStringValue( i ) );
					else if( column.Type == DynamicDataType.Guid )
						values[j] = ValuesToEscapedConverter.EscapeGuid( query, column.GetGuidValue( i ) );
					else if( column.Type == DynamicDataType.DateTime )
						values[j] = ValuesToEscapedConverter.EscapeDateTime( query, column.GetDateTimeValue( i ) );
					else if( column.Type == DynamicDataType.Byte )
						values[j] = ValuesToEscapedConverter.EscapeByte( query, column.GetByteValue( i ) );
					else if( column.Type == DynamicDataType.Int32 )
						values[j] = ValuesToEscapedConverter.EscapeInt( query, column.GetInt32Value( i ) );
					else
						values[j] = column.GetWrappedValue( i );
				}

				query.AddRow( values );
			}

			// All collected rows reach the database in this single call.
			query.ExecuteNonQuery();
		}
	}
}
