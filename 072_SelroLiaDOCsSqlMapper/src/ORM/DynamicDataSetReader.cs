/*
 * Turns the rows of an open DbDataReader into DynamicDataSet or DynamicDataTable results, either
 * returned whole or handed to a callback in packets of a fixed row count. Every method follows the
 * same sequence: start a read log from the options, build one post-action from the reader, pass
 * rows through a DataRowReadAction into the current table, run the post-action on each finished
 * table, then finish the log. Further result sets are read only when the SqlContext asks for
 * multiple results. The set variants give each result set its own table, named RESULT1, RESULT2
 * and so on, while the table variants merge them into one. Paging splits a result set across
 * several tables, and the offset and count variants skip and cap rows across all result sets.
 */
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Extensions;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.ORM
{
    /// <summary>
    /// Stateless helper: every method works only on its arguments and locals, and none of them
    /// closes or disposes the reader it is given.
    /// </summary>
    internal static class DynamicDataSetReader
    {
        /// <summary>
        /// Reads the whole reader into one set, giving each result set its own table, so three
        /// result sets become RESULT1 to RESULT3. When the context is null or MultipleResult is
        /// off, only the first result set is read and any later ones stay on the reader.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DynamicDataSet CreateDataSet(DbDataReader reader, DatabaseOptions options, SqlContext context, string description)
        {
            // The log may be null, which turns logging off; every later log call is
            // null-conditional for that reason.
            QueryLog log = options.CreateReadLog(description);
            log?.Start();
            // Built once from the reader before any row is read and reused for every table; a null
            // result means tables are left exactly as read.
            DataTablePostAction postAction = DataTablePostAction.Create(reader, options);
            bool multipleResult = context?.MultipleResult == true;
            DynamicDataSet ds = new DynamicDataSet("RESULT");
            int resultNumber = 0;
            do
            {
                // A table is added before the first Read, so a query with no rows still yields an
                // empty RESULT1.
                DynamicDataTable table = ds.AddTable("RESULT" + (++resultNumber), 4);
                DataRowReadAction readAction = new DataRowReadAction(table, reader);
                while (reader.Read())
                    readAction.Read();

                postAction?.Run(table);
            }
            while (multipleResult && reader.NextResult());

            log?.Finish(null);

            return ds;
        }

        /// <summary>
        /// Like the plain set reader, but a result set longer than pageSize is split into several
        /// tables of at most pageSize rows, with numbering continuing across result sets. For
        /// example, 10 rows with pageSize 4 give RESULT1 and RESULT2 with four rows each and
        /// RESULT3 with two.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DynamicDataSet CreateDataSet(DbDataReader reader, DatabaseOptions options, SqlContext context, string description, int pageSize)
        {
            QueryLog log = options.CreateReadLog(description);
            log?.Start();
            DataTablePostAction postAction = DataTablePostAction.Create(reader, options);
            bool multipleResult = context?.MultipleResult == true;
            DynamicDataSet ds = new DynamicDataSet("RESULT");
            int resultNumber = 0;
            bool read = true;
            // When a result set ends, read is false until NextResult finds another result set,
            // which sets it again so that set adds its own tables.
            do
            {
                while (read)
                {
                    DynamicDataTable table = ds.AddTable("RESULT" + (++resultNumber), 4);
                    DataRowReadAction readAction = new DataRowReadAction(table, reader);
                    // read keeps the last Read result. True after a page break sends the outer
                    // loop round for another table on the same result set, and false ends that
                    // result set. When the rows fill the last page exactly, the next pass adds a
                    // table that gets no rows, so 8 rows with pageSize 4 give RESULT1, RESULT2 and
                    // an empty RESULT3.
                    while (read = reader.Read())
                    {
                        readAction.Read();
                        // Checked only after a row has been taken, so a pageSize below one never
                        // matches and the whole result set lands in one table.
                        if (pageSize == table.RowCount)
                            break;
                    }

                    postAction?.Run(table);
                }
            }
            while (multipleResult && (read = reader.NextResult()));

            log?.Finish(null);

            return ds;
        }

        /// <summary>
        /// Streams the result as a series of sets of at most packetSize rows, calling onPartLoaded
        /// for each full packet and once more for any remainder. The row count runs across tables
        /// and result sets, so one packet can hold the tail of one result set and the start of the
        /// next, each in its own table.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CreateDataSet(DbDataReader reader, DatabaseOptions options, SqlContext context, string description, Action<DynamicDataSet> onPartLoaded, int packetSize)
        {
            int packetNumber = 0;
            // packetNumber is passed by reference so the log factory can read and update it for
            // each new packet log.
            QueryLog log = options.CreateReadLog(description, ref packetNumber);
            log?.Start();
            DataTablePostAction postAction = DataTablePostAction.Create(reader, options);
            bool multipleResult = context?.MultipleResult == true;
            DynamicDataSet ds = new DynamicDataSet("RESULT");
            int resultNumber = 0;

            int rowCount = 0;
            do
            {
                DynamicDataTable table = ds.AddTable("RESULT" + (++resultNumber), 4);
                DataRowReadAction readAction = new DataRowReadAction(table, reader);
                while (reader.Read())
                {
                    readAction.Read();

                    rowCount++;
                    // rowCount is at least one here, so a packetSize of zero or less never flushes
                    // and every row arrives in the final callback.
                    if (rowCount == packetSize)
                    {
                        // The table is post-processed and the log closed before the consumer runs,
                        // so the delivered set is complete and the consumer's work falls outside
                        // that log.
                        postAction?.Run(table);
                        log?.Finish(null);

                        // After this call the method never touches the delivered set again,
                        // because ds and table are replaced next, so the callback may keep it.
                        onPartLoaded(ds);

                        log = options.CreateReadLog(description, ref packetNumber);
                        log?.Start();

                        ds = new DynamicDataSet("RESULT");
                        // Numbering restarts so that every packet's first table is RESULT1. The
                        // reader stays on the same result set, and the new table keeps receiving
                        // its rows.
                        resultNumber = 0;
                        rowCount = 0;

                        table = ds.AddTable("RESULT" + (++resultNumber), 4);
                        readAction = new DataRowReadAction(table, reader);
                    }
                }

                // After a flush, this can run on a fresh table that received no rows.
                postAction?.Run(table);
            }
            while (multipleResult && reader.NextResult());

            log?.Finish(null);

            // When the last row exactly filled a packet, rowCount is zero and the empty trailing
            // set is not delivered, though its log was still started and finished.
            if (rowCount > 0)
                onPartLoaded(ds);
        }

        /// <summary>
        /// Asynchronous form of the packet reader. The flow is the same, but each callback is
        /// awaited before reading resumes, so the consumer sets the pace; rows are still fetched
        /// with the synchronous Read and NextResult calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async ValueTask CreateDataSetAsync(DbDataReader reader, DatabaseOptions options, SqlContext context, string description, Func<DynamicDataSet, ValueTask> onPartLoaded, int packetSize, CancellationToken token)
        {
            int packetNumber = 0;
            QueryLog log = options.CreateReadLog(description, ref packetNumber);
            log?.Start();
            DataTablePostAction postAction = DataTablePostAction.Create(reader, options);
            bool multipleResult = context?.MultipleResult == true;
            DynamicDataSet ds = new DynamicDataSet("RESULT");
            int resultNumber = 0;

            int rowCount = 0;
            do
            {
                DynamicDataTable table = ds.AddTable("RESULT" + (++resultNumber), 4);
                DataRowReadAction readAction = new DataRowReadAction(table, reader);
                while (reader.Read())
                {
                    readAction.Read();

                    rowCount++;
                    if (rowCount == packetSize)
                    {
                        postAction?.Run(table);
                        log?.Finish(null);

                        // With ConfigureAwait(false), reading can resume on any thread instead of
                        // the captured context. The next packet's log and set are created only
                        // after the consumer finishes.
                        await onPartLoaded(ds).ConfigureAwait(false);

                        log = options.CreateReadLog(description, ref packetNumber);
                        log?.Start();

                        ds = new DynamicDataSet("RESULT");
                        resultNumber = 0;
                        rowCount = 0;

                        table = ds.AddTable("RESULT" + (++resultNumber), 4);
                        readAction = new DataRowReadAction(table, reader);
                    }
                }

                postAction?.Run(table);
            }
            while (multipleResult && reader.NextResult());

            log?.Finish(null);

            if (rowCount > 0)
                await onPartLoaded(ds).ConfigureAwait(false);
        }

        /// <summary>
        /// Combines packets and pages, judging the two limits separately: rowCount spans the whole
        /// packet, while table.RowCount covers only the current table.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CreateDataSet(DbDataReader reader, DatabaseOptions options, SqlContext context, string description, Action<DynamicDataSet> onPartLoaded, int packetSize, int pageSize)
        {
            int packetNumber = 0;
            QueryLog log = options.CreateReadLog(description, ref packetNumber);
            log?.Start();
            DataTablePostAction postAction = DataTablePostAction.Create(reader, options);
            bool multipleResult = context?.MultipleResult == true;
            DynamicDataSet ds = new DynamicDataSet("RESULT");
            int resultNumber = 0;

            bool read = true;
            int rowCount = 0;
            do
            {
                while (read)
                {
                    DynamicDataTable table = ds.AddTable("RESULT" + (++resultNumber), 4);
                    DataRowReadAction readAction = new DataRowReadAction(table, reader);
                    while (read = reader.Read())
                    {
                        readAction.Read();

                        rowCount++;
                        if (rowCount == packetSize)
                        {
                            postAction?.Run(table);
                            log?.Finish(null);

                            onPartLoaded(ds);

                            log = options.CreateReadLog(description, ref packetNumber);
                            log?.Start();

                            ds = new DynamicDataSet("RESULT");
                            resultNumber = 0;
                            rowCount = 0;

                            table = ds.AddTable("RESULT" + (++resultNumber), 4);
                            readAction = new DataRowReadAction(table, reader);
                        }

                        // This check uses whichever table is current after any flush, and a fresh
                        // table holds no rows, so a flush on the same row never also breaks the
                        // page. With packetSize 5 and pageSize 3, a 7-row set gives a first packet
                        // of RESULT1 with 3 rows and RESULT2 with 2, then a second packet whose
                        // RESULT1 holds the last 2.
                        if (pageSize == table.RowCount)
                            break;
                    }

                    postAction?.Run(table);
                }
            }
            while (multipleResult && (read = reader.NextResult()));

            log?.Finish(null);

            if (rowCount > 0)
                onPartLoaded(ds);
        }

        /// <summary>
        /// Awaited counterpart of the packet-and-page reader. The flow and table numbering are the
        /// same, and each packet's callback is awaited before reading resumes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async ValueTask CreateDataSetAsync(DbDataReader reader, DatabaseOptions options, SqlContext context, string description, Func<DynamicDataSet, ValueTask> onPartLoaded, int packetSize, int pageSize, CancellationToken token)
        {
            int packetNumber = 0;
            QueryLog log = options.CreateReadLog(description, ref packetNumber);
            log?.Start();
            DataTablePostAction postAction = DataTablePostAction.Create(reader, options);
            bool multipleResult = context?.MultipleResult == true;
            DynamicDataSet ds = new DynamicDataSet("RESULT");
            int resultNumber = 0;

            bool read = true;
            int rowCount = 0;
            do
            {
                while (read)
                {
                    DynamicDataTable table = ds.AddTable("RESULT" + (++resultNumber), 4);
                    DataRowReadAction readAction = new DataRowReadAction(table, reader);
                    while (read = reader.Read())
                    {
                        readAction.Read();

                        rowCount++;
                        if (rowCount == packetSize)
                        {
                            postAction?.Run(table);
                            log?.Finish(null);

                            await onPartLoaded(ds).ConfigureAwait(false);

                            log = options.CreateReadLog(description, ref packetNumber);
                            log?.Start();

                            ds = new DynamicDataSet("RESULT");
                            resultNumber = 0;
                            rowCount = 0;

                            table = ds.AddTable("RESULT" + (++resultNumber), 4);
                            readAction = new DataRowReadAction(table, reader);
                        }

                        if (pageSize == table.RowCount)
                            break;
                    }

                    postAction?.Run(table);
                }
            }
            while (multipleResult && (read = reader.NextResult()));

            log?.Finish(null);

            if (rowCount > 0)
                await onPartLoaded(ds).ConfigureAwait(false);
        }

        /// <summary>
        /// Skips readOffset rows, then keeps at most readCount rows; a readCount of zero or less
        /// keeps every row after the offset. Both counters run across result sets, so with
        /// readOffset 3, readCount 2 and a first set of 2 rows, that set is skipped whole and one
        /// row of the next set is skipped too.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DynamicDataSet CreateDataSet(DbDataReader reader, DatabaseOptions options, SqlContext context, string description, int readOffset, int readCount)
        {
            QueryLog log = options.CreateReadLog(description);
            log?.Start();
            DataTablePostAction postAction = DataTablePostAction.Create(reader, options);
            bool readAll = readCount <= 0;
            bool multipleResult = context?.MultipleResult == true;
            DynamicDataSet ds = new DynamicDataSet("RESULT");
            int resultNumber = 0;
            bool read = true;
            do
            {
                while (read)
                {
                    DynamicDataTable table = ds.AddTable("RESULT" + (++resultNumber), 4);
                    DataRowReadAction readAction = new DataRowReadAction(table, reader);
                    // Skipped rows are still read from the reader; only the row read action is
                    // left out for them.
                    while (read = reader.Read())
                    {
                        if (readOffset > 0)
                        {
                            readOffset--;
                            continue;
                        }

                        if (readAll)
                        {
                            readAction.Read();
                            continue;
                        }

                        // Reached after the row has already been read, so the row that finds the
                        // limit used up is consumed from the reader and dropped.
                        if (readCount <= 0)
                            break;

                        readCount--;
                        readAction.Read();
                    }

                    postAction?.Run(table);

                    // Only a table that is not the first can be removed, so RESULT1 stays even
                    // when every row was skipped. A removed table's number is not reused, so names
                    // can jump, for example RESULT1 then RESULT3.
                    if (table.RowCount == 0 && ds.Tables.Count > 1)
                    {
                        ds.Tables.Remove(table);
                    }

                    // Leaves the page loop once the limit is met; NextResult can still run, but
                    // the used-up count keeps any more rows from being taken.
                    if (!readAll && readCount <= 0)
                        break;
                }
            }
            while (multipleResult && (read = reader.NextResult()));

            log?.Finish(null);

            return ds;
        }

        /// <summary>
        /// Merges every row of every read result set into one table named RESULT. A single
        /// DataRowReadAction, created before the first row, serves all result sets, and the
        /// post-action runs once at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DynamicDataTable CreateDataTable(DbDataReader reader, DatabaseOptions options, SqlContext context, string description)
        {
            QueryLog log = options.CreateReadLog(description);
            log?.Start();
            DataTablePostAction postAction = DataTablePostAction.Create(reader, options);
            bool multipleResult = context?.MultipleResult == true;
            DynamicDataTable dt = new DynamicDataTable("RESULT");
            DataRowReadAction readAction = new DataRowReadAction(dt, reader);
            do
            {
                while (reader.Read())
                    readAction.Read();
            }
            while (multipleResult && reader.NextResult());

            postAction?.Run(dt);

            log?.Finish(null);

            return dt;
        }

        /// <summary>
        /// Applies the same offset and limit rules as the offset set reader, but into one table.
        /// Once the limit is used up, each later result set still has one row read and dropped
        /// before its loop breaks and moves on.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DynamicDataTable CreateDataTable(DbDataReader reader, DatabaseOptions options, SqlContext context, string description, int readOffset, int readCount)
        {
            QueryLog log = options.CreateReadLog(description);
            log?.Start();
            DataTablePostAction postAction = DataTablePostAction.Create(reader, options);
            bool readAll = readCount <= 0;
            bool multipleResult = context?.MultipleResult == true;
            DynamicDataTable dt = new DynamicDataTable("RESULT");
            DataRowReadAction readAction = new DataRowReadAction(dt, reader);
            do
            {
                while (reader.Read())
                {
                    if (readOffset > 0)
                    {
                        readOffset--;
                        continue;
                    }

                    if (readAll)
                    {
                        readAction.Read();
                        continue;
                    }

                    if (readCount <= 0)
                        break;

                    readCount--;
                    readAction.Read();
                }
            }
            while (multipleResult && reader.NextResult());

            postAction?.Run(dt);

            log?.Finish(null);

            return dt;
        }

        /// <summary>
        /// Delivers rows in tables of exactly packetSize rows, merged across result sets, plus a
        /// final smaller table for any remainder.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CreateDataTable(DbDataReader reader, DatabaseOptions options, SqlContext context, string description, Action<DynamicDataTable> onPartLoaded, int packetSize)
        {
            int packetNumber = 0;
            QueryLog log = options.CreateReadLog(description, ref packetNumber);
            log?.Start();
            DataTablePostAction postAction = DataTablePostAction.Create(reader, options);
            bool multipleResult = context?.MultipleResult == true;

            DynamicDataTable dt = new DynamicDataTable("RESULT");
            DataRowReadAction readAction = new DataRowReadAction(dt, reader);
            int rowCount = 0;
            do
            {
                while (reader.Read())
                {
                    readAction.Read();

                    rowCount++;
                    if (rowCount == packetSize)
                    {
                        postAction?.Run(dt);
                        log?.Finish(null);

                        onPartLoaded(dt);

                        log = options.CreateReadLog(description, ref packetNumber);
                        log?.Start();

                        // A new table and read action replace the delivered ones, so the callback
                        // owns the table it received; the new action is created with the reader at
                        // its current position.
                        dt = new DynamicDataTable("RESULT");
                        readAction = new DataRowReadAction(dt, reader);
                        rowCount = 0;
                    }
                }
            }
            while (multipleResult && reader.NextResult());

            log?.Finish(null);

            // When no rows are left over, the method returns after finishing the log, skipping
            // both the post-action and the last callback.
            if (rowCount == 0)
                return;

            postAction?.Run(dt);

            onPartLoaded(dt);
        }

        /// <summary>
        /// Awaited form of the packet table reader. On the final part it runs the post-action
        /// before finishing the log, then awaits the callback.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async ValueTask CreateDataTableAsync(DbDataReader reader, DatabaseOptions options, SqlContext context, string description, Func<DynamicDataTable, ValueTask> onPartLoaded, int packetSize, CancellationToken token)
        {
            int packetNumber = 0;
            QueryLog log = options.CreateReadLog(description, ref packetNumber);
            log?.Start();
            DataTablePostAction postAction = DataTablePostAction.Create(reader, options);
            bool multipleResult = context?.MultipleResult == true;

            DynamicDataTable dt = new DynamicDataTable("RESULT");
            DataRowReadAction readAction = new DataRowReadAction(dt, reader);
            int rowCount = 0;
            do
            {
                while (reader.Read())
                {
                    readAction.Read();

                    rowCount++;
                    if (rowCount == packetSize)
                    {
                        postAction?.Run(dt);
                        log?.Finish(null);

                        await onPartLoaded(dt).ConfigureAwait(false);

                        log = options.CreateReadLog(description, ref packetNumber);
                        log?.Start();

                        dt = new DynamicDataTable("RESULT");
                        readAction = new DataRowReadAction(dt, reader);
                        rowCount = 0;
                    }
                }
            }
            while (multipleResult && reader.NextResult());

            // Empty remainder: the open log is finished and nothing more is delivered.
            if (rowCount == 0)
            {
                log?.Finish(null);
                return;
            }

            postAction?.Run(dt);

            log?.Finish(null);

            await onPartLoaded(dt).ConfigureAwait(false);
        }
    }
}
