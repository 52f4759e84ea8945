/*
 * Takes a one-time snapshot of a DocsDbDataReader's counters and timings into read-only values and
 * renders them as one log line. The closed-event arguments wrap this snapshot.
 */
using System;

namespace SelroLia.DOCs.Database.DataRead
{
    public sealed class DbDataReaderExecuteStatistics
    {
        public DbDataReaderExecuteStatistics(DocsDbDataReader sourceReader)
        {
            if (sourceReader == null)
                throw new ArgumentNullException(nameof(sourceReader));

            QueryGuid = sourceReader.QueryGuid;
            ReadRows = sourceReader.ReadRows;
            // Field count is recorded as 0 once the reader is closed, instead of being read from
            // the closed reader.
            FieldCount = sourceReader.IsClosed ? 0 : sourceReader.FieldCount;
            LifeTimeSpan = new TimeSpan(sourceReader.LifeTimeTicks);
            ReadTimeSpan = sourceReader.ReadTimeSpan;
            StartTime = sourceReader.StartTime;
            // Finish time is derived, not measured. A start of 10:00:00.000 plus 25,000,000
            // lifetime ticks (2.5 s) gives 10:00:02.500.
            FinishTime = sourceReader.StartTime.AddMilliseconds(LifeTimeSpan.TotalMilliseconds);
        }

        public Guid QueryGuid { get; }
        public int ReadRows { get; }
        public int FieldCount { get; }
        public TimeSpan LifeTimeSpan { get; }
        public TimeSpan ReadTimeSpan { get; }
        public DateTime StartTime { get; }
        public DateTime FinishTime { get; }

        public override string ToString()
        {
            return $"DocsDbDataReader closed. " +
                   $"StartTime={StartTime:HH:mm:ss.fff}; " +
                   $"FinishTime={FinishTime:HH:mm:ss.fff}; " +
                   $"Lifetime={LifeTimeSpan} msec; " +
                   $"Read time={ReadTimeSpan} msec; " +
                   $"Field count={FieldCount}; " +
                   $"Read rows={ReadRows}";
        }
    }
}
