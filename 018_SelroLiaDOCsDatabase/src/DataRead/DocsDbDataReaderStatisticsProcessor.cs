/*
 * Connects a reader's lifecycle to its gateway's events. The start call raises a started event
 * stamped with local time. The write call copies the reader's current state into statistics and
 * raises the closed event with them.
 */
using System;

namespace SelroLia.DOCs.Database.DataRead
{
    public static class DocsDbDataReaderStatisticsProcessor
    {
        public static void StartExecuteStatistics(DocsDbDataReader dataReader)
        {
            dataReader.DatabaseGateway
                .OnDbDataReaderStartedEvent(new QueryExecuteEventArgs { Id = dataReader.QueryGuid, Name = nameof(DocsDbDataReader), StartTime = DateTime.Now });
        }

        public static void WriteExecuteStatistics(DocsDbDataReader dataReader)
        {
            if (dataReader == null)
                throw new ArgumentNullException(nameof(dataReader));

            var closedEventArgs = new DbDataReaderClosedEventArgs(new DbDataReaderExecuteStatistics(dataReader));
            dataReader.DatabaseGateway.OnDbDataReaderClosedEvent(closedEventArgs);
        }
    }
}
