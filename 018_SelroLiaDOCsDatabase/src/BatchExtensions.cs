/*
 * Runs one or more Batch objects against a shared database gateway and logs trace messages around
 * each run. Both Execute overloads take the gateway from the (first) batch and optionally replace
 * it with a clone. Each batch is temporarily pointed at that gateway, with its command timeout
 * raised, for the duration of its own Batch.Execute call. Batches run in sequence; each
 * Batch.Execute opens and commits its own session. The first failure is logged and rethrown, so
 * later batches do not run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.NLog.Extensions;
using static SelroLia.DOCs.NLog.Extensions.ServerLoggers;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Provides methods for executing batch instances.
    /// <br>Предоставляет методы для выполнения экземпляров <see cref="Batch"/>.</br>
    /// </summary>
    public static class BatchExtensions
    {
        /// <summary>
        /// Выполняет запросы из группы <see cref="Batch"/> в одной транзакции.
        /// </summary>
        /// <param name="batches">Группа <see cref="Batch"/>.</param>
        /// <param name="useDatabaseClone">Сопутствующие запросы используют другое подключение.</param>
        public static void Execute(this IEnumerable<Batch> batches, bool useDatabaseClone = true)
        {
            // The null check throws before anything else runs; an empty sequence returns before
            // any clone is made.
            if (batches == null)
                throw new ArgumentNullException(nameof(batches));

            if (!batches.Any())
                return;

            var sw = Stopwatch.StartNew();

            // The first batch's gateway serves every batch in the sequence; the clone, if made, is
            // disposed when the using block ends, while a null resource is simply skipped.
            var db = batches.First().Database;
            using (var database = useDatabaseClone ? db.Clone() : null)
            {
                if (database != null)
                    db = database;

                int batchNumber = 0;
                foreach (var batch in batches)
                {
                    // A batch without a Description is named by position, for example the third
                    // batch becomes "Batch #2".
                    var batchDescription = GetBatchDescription(batch, batchNumber);

                    _sqlQueriesLogger.Trace(@"{Execute} started with '{BatchDescription}'", nameof(Execute), batchDescription);
                    // The command timeout is fixed at 24 * 3600 = 86400 for the inner scope, and
                    // the batch's Database is switched to the chosen gateway only around its
                    // Execute call.
                    using (new FixValue<int>(db, nameof(DatabaseGateway.CommandTimeout), 24 * 3600, true))
                    {
                        using (new FixValue<DatabaseGateway>(batch, nameof(Batch.Database), db, true))
                        {
                            try
                            {
                                batch.Execute();
                            }
                            catch (Exception exception)
                            {
                                // The error is logged here and rethrown, which ends the loop, so
                                // later batches are not executed.
                                sw.Stop();
                                NLogHelper.Log.Error(exception);
                                throw;
                            }
                        }
                    }

                    sw.Stop();
                    _sqlQueriesLogger.Trace(@"{Execute} finished, duration (ms) is {executeTime}", nameof(Execute), sw.Elapsed);
                    batchNumber++;
                }
            }
        }

        /// <summary>
        /// Выполняет данный пакет.
        /// </summary>
        public static void Execute(Batch batch, bool useDatabaseClone = true)
        {
            // Single-batch form of the overload above, called as BatchExtensions.Execute(batch)
            // rather than as an extension; an undescribed batch is logged as "Batch #0".
            if (batch == null)
                throw new ArgumentNullException(nameof(batch));

            var sw = Stopwatch.StartNew();

            var db = batch.Database;
            using (var database = useDatabaseClone ? db.Clone() : null)
            {
                if (database != null)
                    db = database;

                var batchDescription = GetBatchDescription(batch, 0);

                _sqlQueriesLogger.Trace(@"{Execute} started with '{BatchDescription}'", nameof(Execute), batchDescription);
                using (new FixValue<int>(db, nameof(DatabaseGateway.CommandTimeout), 24 * 3600, true))
                {
                    using (new FixValue<DatabaseGateway>(batch, nameof(Batch.Database), db, true))
                    {
                        try { batch.Execute(); } catch (Exception exception) { sw.Stop(); NLogHelper.Log.Error(exception); throw; }
                    }
                }

                sw.Stop();
                _sqlQueriesLogger.Trace(@"{Execute} finished, duration (ms) is {executeTime}", nameof(Execute), sw.Elapsed);
            }
        }

        /// <summary>
        /// Prefers the batch's own Description and falls back to the positional name.
        /// </summary>
        private static string GetBatchDescription(Batch batch, int batchNumber)
        {
            return batch.Description ?? $@"Batch #{batchNumber}";
        }

        static readonly global::NLog.Logger _sqlQueriesLogger = SqlQueryExecuteLogger.Logger;
    }
}
