/*
 * Builds an insert query that writes one UpdateHistoryRecord into the updates-history system
 * table, setting each of its fields. The event type field is set only when PrevDBVersion is "0" or
 * parses to at least 170003017.
 */
using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.FluentAPI;

namespace SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects.UpdateHistory
{
	public static class InsertUpdateHistoryRecordBuilder
	{
		public static InsertQueryBuilder BuildInsertQuery( DatabaseGateway databaseGateway, UpdateHistoryRecord historyRecord )
		{
			var result = InsertQueryBuilder.Create( SystemTables.UpdatesHistory, databaseGateway )
				.SetQueryName( "InsertUpdateHistoryRecordBuilder" )
				.WithSetFieldValue( Fields.UpdatesHistory.EventTime, historyRecord.EventTime )
				.WithSetFieldValue( Fields.UpdatesHistory.AppVersion, historyRecord.AppVersion )
				.WithSetFieldValue( Fields.UpdatesHistory.DBVersion, historyRecord.DBVersion )
				.WithSetFieldValue( Fields.UpdatesHistory.ContractVersion, historyRecord.ContractVersion )
				.WithSetFieldValue( Fields.UpdatesHistory.PrevDBVersion, historyRecord.PrevDBVersion )
				.WithSetFieldValue( Fields.UpdatesHistory.Result, historyRecord.Result )
				.WithSetFieldValue( Fields.UpdatesHistory.Comment, historyRecord.Comment );

			//API сервер версии 17.03 нативно не может отправить тип события записи в историю обновления, и отправляет результат исключения. 
			//Поэтому этот хак, обрабатывающий реиндекс на серверах старее чем 17.03.17
			if( historyRecord.PrevDBVersion == "0" ||
				Convert.ToInt32( historyRecord.PrevDBVersion ) >= 170_003_017)
			{
				// For example, "170003016" leaves the event type out and "180003000" includes it.
				// Convert.ToInt32 throws on text that is not numeric or does not fit in an int.
				result.WithSetFieldValue( Fields.UpdatesHistory.EventType, historyRecord.EventType );
			}

			return result;
		}
	}
}
