using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Batches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.NLog.Extensions;

using static SelroLia.DOCs.NLog.Extensions.ServerLoggers;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Provides methods to execute queries group as a batch between times connect/disconnect to database.
    /// <br>Предоставляет методы для выполнения групп запросов как "package" между временем подключения/отключения от базы.</br>
    /// </summary>
    public class Batch : DatabaseEntityNameCreator, IList<BatchQuery>
    {
        /// <summary>
        /// The batch owns its queries; each is wrapped in a BatchQuery bound to this batch.
        /// </summary>
        public Batch(DatabaseGateway database) : base(database)
        {
        }

        /// <summary>
        /// Контекст данных выполнения запросов в пакете <see cref="Batch"/>.
        /// </summary>
        public BatchContext Context { get; private set; } = new BatchContext();

        /// <summary>
        /// Пуст ли пакет запросов.
        /// </summary>
        public bool IsEmpty => _queries.Count == 0;

        /// <summary>
        /// Описание пакета.
        /// </summary>
        public string Description { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $@"{GetType().FullName}: [Queries count: {_queries.Count}]";
        }

        /// <summary>
        /// Текст пакета для DEBUG.
        /// </summary>
        public string DebugText
        {
            get {
                string queriesSeparator = Environment.NewLine + Environment.NewLine
                                                                    + "--  query separator in batch --" + Environment.NewLine
                                                                    + Environment.NewLine;
                // Each query text ends with a semicolon and blocks are split by a marker line, for
                // debug output only.
                var debugStrings = _queries.Select(q => q.Query.DebugTextSafe + ";").ToList();
                return string.Join(queriesSeparator, debugStrings);
            }
        }

        /// <summary>
        /// Добавляет запрос в пакет.
        /// </summary>
        /// <param name="query">Запрос. Не может быть <c>null</c>.</param>
        public BatchQuery AddQuery(Query query)
        {
            var result = new BatchQuery(this, query);
            _queries.Add(result);
            return result;
        }

        /// <summary>
        /// Если <paramref name="query"/> не <c>null</c>, добавляет его в коллекцию запросов.
        /// </summary>
        /// <param name="query">Запрос. Может быть <c>null</c>.</param>
        /// <returns>Только что добавленный запрос или <c>null</c>, если <paramref name="query"/> равен <c>null</c>.</returns>
        public BatchQuery TryAddQuery(Query query)
        {
            // Null is skipped so callers can add optional queries without checks.
            return query == null ? null : AddQuery(query);
        }

        /// <summary>
        /// Добавляет к существующему пакету запросов запросы из другого пакета.
        /// </summary>
        /// <param name="source">Пакет запросов, который требуется добавить в текущий пакет.</param>
        public void AddBatch(Batch source)
        {
            if (source == null || source.Count == 0)
                return;

            // Self-add would enumerate the list while adding to it, so it is refused.
            if (this == source)
                throw new InvalidOperationException("Attempting to add a loop link");

            foreach (BatchQuery query in source)
                AddQuery(query.Query).SetZeroAffectedRows = query.SetZeroAffectedRows;
        }

        /// <summary>
        /// Добавляет к существующему пакету запросов запросы из другого пакета.
        /// </summary>
        /// <param name="batches">Пакет запросов, который требуется добавить в текущий пакет.</param>
        public void AddBatches(IEnumerable<Batch> batches)
        {
            if (batches == null)
                return;

            foreach (Batch query in batches)
                AddBatch(query);
        }

        /// <summary>
        /// Добавляет к пакету запросы из другого пакета.
        /// </summary>
        /// <param name="batches">Объекты <see cref="Batch"/> для добавления в к пакету.</param>
        public Batch AddBatches(params Batch[] batches)
        {
            if (batches.Length != 0)
            {
                foreach (var batch in batches)
                {
                    this.AddBatch(batch);
                }
            }

            return this;
        }

        /// <summary>
        /// Returns the next available query identifier.
        /// </summary>
        /// <returns>Next available query identifier.</returns>
        internal int GetNextQueryId()
        {
            // Ids start at 1 and are unique within this batch.
            return Interlocked.Increment(ref _nextQueryId);
        }

        /// <summary>
        /// Executes queries package.
        /// </summary>
        /// <param name="transactionName">Transaction name.</param>
        /// <param name="isolationLevel">The transaction's isolation level.</param>
        public int Execute(string transactionName = null, IsolationLevel isolationLevel = IsolationLevel.Unspecified)
        {
            // An empty batch opens no session and returns 0.
            if(this.IsEmpty)
                return 0;

            // A generated name makes every unnamed transaction distinct.
            if (string.IsNullOrEmpty(transactionName))
                transactionName = @"AUTOCOMMIT_" + Guid.NewGuid();

            using (var session = Database.CreateSession(transactionName, true, isolationLevel))
            {
                int result;

                var batchExecuteId = Interlocked.Increment(ref _batchExecuteId);

                // All checks run before any query executes, so a failing check stops the batch
                // before database work.
                foreach (var q in _queries) q.Query.FireChecksBeforeExecution();

                var batchExecuteStopwatch = Stopwatch.StartNew();

                // Set before dispatch because the SQL Server path reads the context.
                Context.BatchQueryName = transactionName;

                switch (Database.DatabaseServer)
                {
                    case DatabaseServerType.SqlServer:
                        // Only the SQL Server path receives the batch context.
                        result = BatchExecuteMssql.ExecuteSql(_queries, Context);
                        break;

                    case DatabaseServerType.Oracle:
                        result = BatchExecuteOracle.ExecuteOracle(_queries);
                        break;

                    case DatabaseServerType.PostgreSql:
                        result = BatchExecutePostgreSql.ExecutePostgreSql(_queries);
                        break;

                    default:
                        throw new NotSupportedException($@"DatabaseServer = {Database.DatabaseServer}");
                }

                batchExecuteStopwatch.Stop();

                if (_sqlExecuteIsDebugEnabled)
                {
                    var debugStrings = _queries.Select(query => query.Query.ShortDescription).ToList();
                    var batchDescription = string.Join(@"; ", debugStrings);
                    _sqlExecuteLogger.Debug(@"Batch executed: ID: {thisQueryId}; Duration = {executeTime}; Queries count: {queriesCount}; Description: {batchDesctiption}",
                        batchExecuteId, batchExecuteStopwatch.Elapsed, _queries.Count, batchDescription);
                }

                if (_sqlExecuteIsTraceEnabled)
                {
                    _sqlExecuteLogger.Trace("Batch queries:\r\n{queries}", DebugText);
                    // Forced collection runs only with trace logging enabled, and adds cost to
                    // every traced batch.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                // After-execution handlers run before commit, so a handler exception leaves the
                // transaction uncommitted.
                foreach (BatchQuery query in _queries)
                {
                    if (query.Query is InsertQueryBuilder insertQuery)
                        insertQuery.FireAfterExecution("batchQuery");
                    else
                        query.Query.FireAfterExecution();
                }

                session.Commit();
                // Cleared only after commit; on failure the context keeps its values.
                Context.Clear();
                return result;
            }
        }

        /// <inheritdoc cref="DatabaseEntityNameCreator.OnDatabaseChanging"/>
        public override void OnDatabaseChanging(DatabaseGateway database, DatabaseGateway prevDatabase)
        {
            base.OnDatabaseChanging(database, prevDatabase);
            // Every query follows the batch to the new database.
            _queries?.ForEach(query => query.Database = database);
        }
        #region IList

        /// <inheritdoc/>
        public int IndexOf(BatchQuery item)
        {
            return _queries.IndexOf(item);
        }

        /// <inheritdoc/>
        public BatchQuery this[int index] => _queries[index];
        /// <summary>
        /// Only appending through AddQuery is allowed, so positional inserts and writes throw.
        /// </summary>
        void IList<BatchQuery>.Insert(int index, BatchQuery item) => throw new NotSupportedException();
        void IList<BatchQuery>.RemoveAt(int index) => throw new NotSupportedException();
        BatchQuery IList<BatchQuery>.this[int index]
        {
            get => this[index];
            set => throw new NotSupportedException();
        }
        #endregion IList

        #region ICollection
        /// <inheritdoc/>
        public bool Contains(BatchQuery item)
        {
            return _queries.Contains(item);
        }

        /// <inheritdoc/>
        public void CopyTo(BatchQuery[] array, int arrayIndex)
        {
            _queries.CopyTo(array, arrayIndex);
        }

        /// <inheritdoc/>
        public int Count => _queries.Count;

        /// <summary>
        /// Reports read-only through the interface although AddQuery and Remove still change the
        /// list.
        /// </summary>
        bool ICollection<BatchQuery>.IsReadOnly => true;
        void ICollection<BatchQuery>.Add(BatchQuery item) => throw new NotSupportedException();
        void ICollection<BatchQuery>.Clear() => throw new NotSupportedException();
        #endregion ICollection

        /// <summary>
        /// Удаляет запрос и его обработчики из пакета.
        /// </summary>
        public bool Remove(BatchQuery batchQuery)
        {
            return _queries.Remove(batchQuery);
        }

        /// <inheritdoc/>
        public IEnumerator<BatchQuery> GetEnumerator()
        {
            return _queries.GetEnumerator();
        }

        /// <inheritdoc/>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Per-batch counter; the execute counter below is shared by all batches.
        /// </summary>
        private volatile int _nextQueryId;

        private readonly List<BatchQuery> _queries = new List<BatchQuery>();

        private static long _batchExecuteId;

        private static readonly SelroLiaLogger _selroliaSqlQueryExecuteLogger = SqlQueryExecuteLogger;
        private static readonly global::NLog.Logger _sqlExecuteLogger = _selroliaSqlQueryExecuteLogger.Logger;

        /// <summary>
        /// Both checks must pass: the server logger switch and the NLog level.
        /// </summary>
        private static bool _sqlExecuteIsDebugEnabled => _selroliaSqlQueryExecuteLogger.Enabled && _sqlExecuteLogger.IsDebugEnabled;
        private static bool _sqlExecuteIsTraceEnabled => _selroliaSqlQueryExecuteLogger.Enabled && _sqlExecuteLogger.IsTraceEnabled;
    }
}
