using System;

namespace SelroLia.DOCs.Database.DataRead
{
    /// <summary>
    /// Аргументы события <see cref="DocsDbDataReader.Closed"/>.
    /// </summary>
    public sealed class DbDataReaderClosedEventArgs : EventArgs
    {
        public DbDataReaderClosedEventArgs(DbDataReaderExecuteStatistics executeStatistics)
        {
            ExecuteStatistics = executeStatistics;
        }

		/// <summary>
		/// Статистика исполнения запроса в DocsDbDataReader
		/// </summary>
        public DbDataReaderExecuteStatistics ExecuteStatistics { get; }

		/// <summary>
		/// Конвертация статистики DocsDbDataReader в QueryExecuteEventArgs 
		/// (для событий запуска и окончания запросов в DatabaseGateway)
		/// </summary>
		/// <returns>QueryExecuteEventArgs</returns>
		public QueryExecuteEventArgs ToQueryEventArgs()
		{
			// The statistics text is wrapped in a SQL comment so it can be logged as query text.
			// No parameters are passed.
			return new QueryExecuteEventArgs($"/*{ExecuteStatistics}*/", Array.Empty<System.Data.Common.DbParameter>(),
				false, ExecuteStatistics.StartTime, ExecuteStatistics.FinishTime,
				ExecuteStatistics.ReadTimeSpan, ExecuteStatistics.LifeTimeSpan)
			{
				Id = ExecuteStatistics.QueryGuid
			};
		}
    }
}
