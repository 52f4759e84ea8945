/*
 * Stores profiled server requests in a SQLite file across three tables keyed by RequestName:
 * tracerequest holds timings and counts, tracequeries holds the JSON-serialized query list, and
 * tracedetails holds reference metadata. Instances come from CreateAsync, which creates or
 * recreates the file and then applies migrations; reaching version 3 triggers a back-fill of
 * DurationTicks. Each insert queues three parameterized commands in three caches, and the caches
 * are written as one batch once 200 requests are queued and no Backup is running. Reads build SQL
 * from shared predicate and sort state, which stays in effect for GetFilterCount, GetItem and
 * GetList until it is changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Data.Common;
using System.Data.SQLite;

using Newtonsoft.Json;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing
{
    public class TraceDatabase : IDisposable
    {
        private const string _param                     = "@param";

        private const string _requestTableName          = "tracerequest";
        private const string _queriesTableName          = "tracequeries";

        private const string _referenceTableName        = "tracedetails";

        private const string _queryCount                = "select count(1) from tracerequest";
        private const string _queryIndex                = "select rowid from tracerequest where RequestName = @param0";

        private const string _queryData                 = "select Queries from tracequeries where RequestName = @param0";

        private const string _queryFieldValues          = "select {0} from tracerequest";
        private const string _queryDistinct             = "select distinct {0} from tracerequest";

        private const string _queryWarmup               = "select count(*) from tracerequest limit 1;";

        /// <summary>
        /// Placeholders 0 to 9 take positions 0 to 9 of the array built by CreateInsertStatement.
        /// </summary>
        private const string _queryInsertRequest        =
        """
        insert into tracerequest (
            RequestName,
            ClientViewName,
            Description,
            DurationTicks,
            SqlExecuteDuration,
            SqlReadDuration,
            StartTime,
            EndTime,
            QueryCount,
            Added
        ) values (@param0, @param1, @param2, @param3, @param4, @param5, @param6, @param7, @param8, @param9);
        """;

        /// <summary>
        /// Numbering continues from the request insert, so one 20-value array can feed all three
        /// statements without renumbering.
        /// </summary>
        private const string _queryInsertQueries        = "insert into tracequeries (RequestName, Queries) values (@param10, @param11);";

        /// <summary>
        /// Placeholders 12 to 19 take the last eight positions of the same array.
        /// </summary>
        private const string _queryInsertReference      =
        """
        insert into tracedetails (
            RequestName,
            ReferenceId,
            ReferenceName,
            ParameterGroupId,
            ParameterGroupName,
            Parameters,
            Columns,
            Filter
        ) values (@param12, @param13, @param14, @param15, @param16, @param17, @param18, @param19);
        """;

        private bool _readonly                          = false;

        private bool _disposedValue                     = false;
        /// <summary>
        /// Backup sets this to false while it runs, so InsertAsync keeps queuing commands instead
        /// of writing during the copy.
        /// </summary>
        private bool _noBackupRunning                   = true;

        private string _sortDirection;

        private readonly Migration _migrations;
        private readonly QueryExecutor _queryExecutor;

        private readonly JsonSerializerSettings _jsonSettings = new() { StringEscapeHandling = StringEscapeHandling.EscapeHtml };
        /// <summary>
        /// The three caches grow in step, one command each per InsertAsync call, and FlushAsync
        /// clears them together.
        /// </summary>
        private readonly List<SQLiteCommand> _insertRequestCache = [];
        private readonly List<SQLiteCommand> _insertQueriesCache = [];
        private readonly List<SQLiteCommand> _insertReferenceCache = [];

        private string[] _sortFields                    = [];

        /// <summary>
        /// Holds at most one predicate per PredicateType, because AddPredicate removes any
        /// predicate of the same type first.
        /// </summary>
        internal readonly List<Predicate> _predicates = new();

        /// <summary>
        /// The migration object shares the query executor, and the handler is subscribed here so
        /// that it is already attached when CreateDatabaseAsync calls Apply.
        /// </summary>
        private TraceDatabase(TraceOptions options, CancellationToken cancellationToken)
        {
            _queryExecutor = new(options);
            _migrations = new(_queryExecutor);

            _migrations.MigrationApplied += OnMigrationApplied;
        }

        /// <summary>
        /// The object initializer sets _readonly before CreateDatabaseAsync reads it, so the
        /// warm-up query depends on the option.
        /// </summary>
        internal static async ValueTask<TraceDatabase> CreateAsync(TraceOptions options, CancellationToken cancellationToken)
        {
            var instance = new TraceDatabase(options, cancellationToken)
            {
                _readonly = options.ReadOnly
            };

            await instance.CreateDatabaseAsync(options.RecreateDatabase).ConfigureAwait(false);
            return instance;
        }

        /// <summary>
        /// Replaces any earlier sort. The fields are joined with commas and the direction is
        /// appended once after the last field, so in SQL it applies to that field.
        /// </summary>
        internal void AddSorting(string direction, params string[] fields)
        {
            _sortFields = fields;
            _sortDirection = direction;
        }

        internal void AddPredicate(Predicate predicate)
        {
            // Removing first makes a new predicate replace the existing one of the same type
            // instead of stacking a second condition.
            RemovePredicate(predicate);
            _predicates.Add(predicate);
        }

        internal void RemovePredicate(Predicate predicate)
        {
            var foundPredicate = _predicates.FirstOrDefault(x => x.PredicateType == predicate.PredicateType);
            if (foundPredicate != null)
            {
                _predicates.Remove(foundPredicate);
            }
        }

        /// <summary>
        /// Leaves the query unchanged when there are no predicates; otherwise it appends " where"
        /// and each predicate's Build text joined with " and ".
        /// </summary>
        internal void BuildPredicate(StringBuilder query)
        {
            if (_predicates.Count == 0)
            {
                return;
            }

            query.Append(" where");
            query.Append(string.Join(" and ", _predicates.Select(x => x.Build())));
        }

        internal ValueTask<int> GetIndex(string requestName)
        {
            try
            {
                // The catch only sees exceptions thrown while the call starts; a fault carried by
                // the returned ValueTask reaches the awaiting caller without being logged here.
                return _queryExecutor.ExecuteScalarAsync<int>(_queryIndex, requestName);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, nameof(GetIndex));
                throw;
            }
        }

        /// <summary>
        /// Counts every stored request and ignores predicates.
        /// </summary>
        internal ValueTask<int> GetFullCount()
        {
            return _queryExecutor.ExecuteScalarAsync<int>(_queryCount);
        }

        internal ValueTask<int> GetFilterCount()
        {
            var query = new StringBuilder(_queryCount);
            // The join with tracedetails matches the row set used by GetList, so the count covers
            // the rows that listing can return.
            query.Append($" join {_referenceTableName} on {_requestTableName}.RequestName = {_referenceTableName}.RequestName");

            // tracequeries is joined only when a predicate targets it, so its Queries column is
            // available to that predicate's condition.
            if (_predicates.Any(x => x.Table == _queriesTableName))
            {
                query.Append($" join {_queriesTableName} on {_requestTableName}.RequestName = {_queriesTableName}.RequestName");
            }

            BuildPredicate(query);
            return _queryExecutor.ExecuteScalarAsync<int>(query.ToString());
        }

        /// <summary>
        /// Uses the same joins, filter and order as GetList and then picks one row. For example,
        /// index 5 appends "limit 1 offset 5" and returns the sixth row, or null when fewer rows
        /// match.
        /// </summary>
        internal T GetItem<T>(int index)
            where T : class
        {
            var query = new StringBuilder($"select {_requestTableName}.*, {_referenceTableName}.*");

            query.Append($" from {_requestTableName}");
            query.Append($" join {_referenceTableName} on {_requestTableName}.RequestName = {_referenceTableName}.RequestName");

            if (_predicates.Any(x => x.Table == _queriesTableName))
            {
                query.Append($" join {_queriesTableName} on {_requestTableName}.RequestName = {_queriesTableName}.RequestName");
            }

            BuildPredicate(query);

            // The cast selects the collection overload of IsNullOrEmpty, and the order by clause
            // is left out when no sort fields are set.
            if (!((ICollection<string>)_sortFields).IsNullOrEmpty())
            {
                query.Append(" order by " + string.Join(", ", _sortFields) + " " + (_sortDirection ?? string.Empty));
            }

            query.Append($" limit 1 offset {index}");

            return _queryExecutor.ExecuteReader<int, List<T>>(query.ToString(), (dr, state) => CreateEntityList<T>(dr, state), index).FirstOrDefault();
        }

        /// <summary>
        /// Paging is applied only when both skip and take differ from -1; otherwise every matching
        /// row is read. For example, skip 40 and take 20 append "limit 20 offset 40" and return
        /// rows 41 to 60.
        /// </summary>
        internal List<T> GetList<T>(int skip = -1, int take = -1)
            where T : class
        {
            var query = new StringBuilder($"select {_requestTableName}.*, {_referenceTableName}.*");

            query.Append($" from {_requestTableName}");
            query.Append($" join {_referenceTableName} on {_requestTableName}.RequestName = {_referenceTableName}.RequestName");

            if (_predicates.Any(x => x.Table == _queriesTableName))
            {
                query.Append($" join {_queriesTableName} on {_requestTableName}.RequestName = {_queriesTableName}.RequestName");
            }

            BuildPredicate(query);

            if (!((ICollection<string>)_sortFields).IsNullOrEmpty())
            {
                query.Append(" order by " + string.Join(", ", _sortFields) + " " + (_sortDirection ?? string.Empty));
            }

            if (skip != -1 && take != -1)
            {
                query.Append($" limit {take} offset {skip}");
            }

            return _queryExecutor.ExecuteReader<int, List<T>>(query.ToString(), (dr, state) => CreateEntityList<T>(dr, state));
        }

        /// <summary>
        /// The field name is placed into the SQL text by formatting rather than bound as a
        /// parameter. Each row's first column is cast directly to T, so T must match the stored
        /// value type.
        /// </summary>
        internal List<T> GetValuesList<T>(string fieldName)
        {
            return _queryExecutor.ExecuteReader<int, List<T>>(_queryFieldValues.FormatWith(fieldName), (dr, state) => CreateValuesList<T>(dr, state));
        }

        internal List<T> GetDistinctList<T>(string fieldName)
            where T : class
        {
            // Same as GetValuesList, except that duplicate values are removed by the select
            // distinct.
            return _queryExecutor.ExecuteReader<int, List<T>>(_queryDistinct.FormatWith(fieldName), (dr, state) => CreateValuesList<T>(dr, state));
        }

        internal async ValueTask<ServerRequestInfo> GetDataAsync(ServerRequestInfo serverRequest)
        {
            // Reads the stored JSON for this request and sets the deserialized collection on the
            // same object that is returned.
            var str = await _queryExecutor.ExecuteScalarAsync<string>(_queryData, serverRequest).ConfigureAwait(false);
            serverRequest.Queries = JsonConvert.DeserializeObject<QueriesInfoCollection<DatabaseQueryInfo>>(str);

            return serverRequest;
        }

        internal async ValueTask InsertAsync(ServerRequestInfo serverRequest, int flushCount)
        {
            // The 20 values are built once and split by index range, so each statement receives
            // only its own placeholders.
            var parameters = CreateInsertStatement(serverRequest);

            _insertRequestCache.Add(PrepareInsertStatement(_queryInsertRequest, 0, 9, parameters));
            _insertQueriesCache.Add(PrepareInsertStatement(_queryInsertQueries, 10, 11, parameters));
            _insertReferenceCache.Add(PrepareInsertStatement(_queryInsertReference, 12, 19, parameters));

            try
            {
                // While a backup is running, the new commands stay queued, and the first insert
                // after the backup ends flushes them.
                if (_noBackupRunning)
                {
                    await FlushAsync(200).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, nameof(InsertAsync));
                throw;
            }
        }

        internal async ValueTask FlushAsync(int limit, bool force = false, params ServerRequestInfo[] items)
        {
            // Returns early unless force is set or the request cache has reached the limit. For
            // example, with limit 200, the 199th queued request writes nothing and the 200th
            // triggers the batch.
            if (!force && _insertRequestCache.Count < limit) { return; }

            var list = new List<SQLiteCommand>();

            // Request rows come first, then the queries rows and then the reference rows, all
            // within one batch.
            list.AddRange(_insertRequestCache);
            list.AddRange(_insertQueriesCache);
            list.AddRange(_insertReferenceCache);

            if (list.Count == 0)
            {
                return;
            }

            await _queryExecutor.ExecuteBatch(list).ConfigureAwait(false);

            // The caches are cleared only after ExecuteBatch completes, so if the batch throws,
            // the queued commands remain for the next flush.
            _insertRequestCache.Clear();
            _insertQueriesCache.Clear();
            _insertReferenceCache.Clear();
        }

        /// <summary>
        /// Copies the whole database to path with the SQLite online backup; a page count of -1
        /// copies every page in one step.
        /// </summary>
        internal void Backup(string path)
        {
            using var connection = _queryExecutor.NewConnection;
            using var destination = new SQLiteConnection("Data Source=" + path + "; Version=3;");

            try
            {
                _noBackupRunning = false;
                connection.Open();
                destination.Open();
                connection.BackupDatabase(destination, TraceOptions.DatabaseName, TraceOptions.DatabaseName, -1, null, TraceOptions.BackupLockWaitTimeout);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, nameof(Backup));
                throw;
            }
            finally
            {
                // Runs even when the backup fails, so InsertAsync resumes flushing afterwards.
                _noBackupRunning = true;
            }
        }

        /// <summary>
        /// Writes every tracerequest row to a text file at path, ignoring predicates and sorting.
        /// An empty path writes nothing.
        /// </summary>
        internal void Export<T>(string path)
            where T : class
        {
            var query = new StringBuilder(@"select * from tracerequest");
            _queryExecutor.ExecuteReader<string, T>(query.ToString(), (dr, state) => ExportData<T>(dr, state), path);
        }

        private void OnMigrationApplied(IVersionDescription version)
        {
            // Only version 3 triggers work: it reads each request's start and end times and stores
            // their difference as DurationTicks.
            if (version.Version == 3)
            {
                // The async handler is waited on synchronously inside the reader callback, so all
                // updates finish while the reader is still open.
                _queryExecutor.ExecuteReader<int, Task<List<int>>>("select RequestName, StartTime, EndTime from tracerequest", (dr, idx) => Task.FromResult(Version3Handler<int>(dr, idx).GetAwaiter().GetResult()));
            }
        }

        /// <summary>
        /// Runs the updates on the executor's shared connection in transactions of 10,000 rows. For
        /// example, 25,000 rows commit at 10,000 and at 20,000, and the last 5,000 commit after the
        /// loop.
        /// </summary>
        internal async Task<List<int>> Version3Handler<T>(DbDataReader reader, int index)
        {
            var connection = _queryExecutor.Connection;
            var preparedCommand = new SQLiteCommand("update tracerequest set DurationTicks = @param0 where RequestName = @param1", connection);

            var count = 0;
            SQLiteTransaction transaction = null;
            try
            {
                while (reader.Read())
                {
                    // A transaction is opened at the first row and again after each commit, when
                    // count has returned to zero.
                    if (count == 0)
                    {
                        transaction = connection.BeginTransaction();
                        preparedCommand.Transaction = transaction;
                    }

                    var requestName = reader["RequestName"].ToString();
                    var startTime = DateTime.Parse(reader["StartTime"].ToString());
                    var endTime = DateTime.Parse(reader["EndTime"].ToString());

                    // For example, a start time of 10:00:00 and an end time of 10:00:02.5 give
                    // 25,000,000 ticks.
                    var duration = endTime - startTime;

                    preparedCommand.Parameters.Clear();
                    preparedCommand.Parameters.Add(new SQLiteParameter("@param0", duration.Ticks));
                    preparedCommand.Parameters.Add(new SQLiteParameter("@param1", requestName));
                    await preparedCommand.ExecuteNonQueryAsync().ConfigureAwait(false);

                    count++;

                    if (count == 10_000)
                    {
                        transaction.Commit();
                        transaction.Dispose();

                        transaction = null;
                        count = 0;
                    }
                }

                if (transaction != null)
                {
                    transaction.Commit();
                    transaction.Dispose();

                    transaction = null;
                }
            }
            catch (Exception)
            {
                throw;
            }

            preparedCommand.Dispose();

            // The shared connection is disposed only when pooling is enabled.
            if (_queryExecutor.Options.Pooling)
            {
                connection.Dispose();
            }

            return null;
        }

        /// <summary>
        /// Builds the 20 insert values and, as a side effect, recomputes SqlExecuteDuration and
        /// SqlReadDuration on the request passed in.
        /// </summary>
        private string[] CreateInsertStatement(ServerRequestInfo serverRequest)
        {
            var addedCount = 0;
            var queryStr = JsonConvert.SerializeObject(serverRequest.Queries, _jsonSettings);

            var columns = serverRequest.ReferenceInfo is null ? null : JsonConvert.SerializeObject(serverRequest.ReferenceInfo.Columns, _jsonSettings);
            var parameters = serverRequest.ReferenceInfo is null ? null : JsonConvert.SerializeObject(serverRequest.ReferenceInfo.Parameters, _jsonSettings);

            // Both totals are reset first so that the loop below sums from zero.
            serverRequest.SqlExecuteDuration = serverRequest.SqlReadDuration = TimeSpan.Zero;

            for (var i = 0; i < serverRequest.Queries.Count; i++)
            {
                var queryInfo = serverRequest.Queries[i];

                // An entry whose CommandTimeout is Int32.MinValue adds only its ReadTimeSpan to
                // the read total and is left out of the execute total and the query count.
                if (queryInfo.CommandTimeout == Int32.MinValue)
                {
                    serverRequest.SqlReadDuration += queryInfo.ReadTimeSpan;
                    continue;
                }

                serverRequest.SqlExecuteDuration += queryInfo.Duration;

                if (!queryInfo.IsEmpty)
                {
                    // Each non-empty query counts its subqueries, and at least one. For example,
                    // two non-empty queries with 0 and 3 subqueries give 1 + 3 = 4.
                    addedCount += Math.Max(queryInfo.SubQueriesCount, 1);
                }
            }

            // Positions 0 to 9, 10 to 11 and 12 to 19 match the ranges given to
            // PrepareInsertStatement. Times use the round-trip "o" format, and parameter group ids
            // and names are joined with '#', so ids 4 and 7 become "4#7".
            return new string[20]
            {
                serverRequest.RequestName,
                serverRequest.ClientViewName,
                serverRequest.Description,
                serverRequest.Duration.Ticks.ToString(),
                serverRequest.SqlExecuteDuration.ToString(),
                serverRequest.SqlReadDuration.ToString(),
                serverRequest.StartTime.ToString("o", CultureInfo.InvariantCulture),
                serverRequest.EndTime.ToString("o", CultureInfo.InvariantCulture),
                addedCount.ToString(),
                DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),

                serverRequest.RequestName,
                queryStr,

                serverRequest.RequestName,
                serverRequest.ReferenceInfo?.Id.ToString(),
                serverRequest.ReferenceInfo?.Name,
                string.Join("#", serverRequest.ReferenceInfo?.ParameterGroups?.Select(x => x.Id.ToString()) ?? []),
                string.Join("#", serverRequest.ReferenceInfo?.ParameterGroups?.Select(x => x.Name) ?? []),
                parameters,
                columns,
                serverRequest.ReferenceInfo?.Filter
            };
        }

        /// <summary>
        /// The range is inclusive on both ends, and the command is created without a connection.
        /// </summary>
        private static SQLiteCommand PrepareInsertStatement(string query, int startParameter, int lastParameter, params string[] parameters)
        {
            var cmd = new SQLiteCommand(query);

            for (var i = startParameter; i <= lastParameter; i++)
            {
                cmd.Parameters.Add(new SQLiteParameter($"{_param}{i}", parameters[i]));
            }

            return cmd;
        }

        /// <summary>
        /// Deletes and recreates the file only when it exists and recreate is set, and applies
        /// migrations in every case. Errors are logged and not rethrown, so CreateAsync still
        /// returns an instance when setup fails.
        /// </summary>
        private async ValueTask CreateDatabaseAsync(bool recreate)
        {
            var exists = File.Exists(_queryExecutor.FilePath);
            try
            {
                if (!exists || (exists & recreate))
                {
                    if (exists)
                    {
                        File.Delete(_queryExecutor.FilePath);
                    }

                    SQLiteConnection.CreateFile(_queryExecutor.FilePath);

                    // The warm-up query runs only for a read-only instance whose file was just
                    // created.
                    if (_readonly)
                    {
                        await _queryExecutor.ExecuteNonQueryAsync(_queryWarmup).ConfigureAwait(false);
                    }
                }

                await _migrations.Apply();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, nameof(CreateDatabaseAsync));
            }
        }

        /// <summary>
        /// Each row becomes a ServerRequestInfo added through "as T", so T is meant to be
        /// ServerRequestInfo or a type it derives from. The entity is added before its fields are
        /// filled, which is fine because the list holds the reference.
        /// </summary>
        private List<T> CreateEntityList<T>(DbDataReader reader, int index) where T : class
        {
            var result = new List<T>();

            while (reader.Read())
            {
                var entity = new ServerRequestInfo();
                result.Add(entity as T);

                entity.RequestName = reader["RequestName"].ToString();
                entity.ClientViewName = reader["ClientViewName"].ToString();
                entity.Description = reader["Description"].ToString();

                entity.QueryCount = Convert.ToInt32(reader["QueryCount"]);

                entity.StartTime = DateTime.Parse(reader["StartTime"].ToString());
                entity.EndTime = DateTime.Parse(reader["EndTime"].ToString());

                entity.SqlExecuteDuration = TimeSpan.Parse(reader["SqlExecuteDuration"].ToString());
                entity.SqlReadDuration = TimeSpan.Parse(reader["SqlReadDuration"].ToString());

                entity.ReferenceInfo = new ServerReferenceInfo
                {
                    Name = reader["ReferenceName"].ToString(),

                    Parameters = JsonConvert.DeserializeObject<List<ServerItemInfo>>(reader["Parameters"].ToString()),
                    Columns = JsonConvert.DeserializeObject<List<ServerItemInfo>>(reader["Columns"].ToString()),
                    Filter = reader["Filter"].ToString()
                };

                // JSON columns that deserialize to null are replaced with empty collections.
                entity.ReferenceInfo.Columns ??= [];
                entity.ReferenceInfo.Parameters ??= [];
                entity.ReferenceInfo.ParameterGroups ??= [];

                // ReferenceId is stored as text and may be empty, so Id is set only when it parses
                // as an integer.
                if (int.TryParse(reader["ReferenceId"].ToString(), out var id))
                {
                    entity.ReferenceInfo.Id = id;
                }

                // Splits the '#'-joined ids back into items, then assigns names by position. For
                // example, "4#7" with "Main#Extra" gives id 4 named Main and id 7 named Extra.
                var parameterGroups = reader["ParameterGroupId"].ToString();
                if (!string.IsNullOrEmpty(parameterGroups))
                {
                    entity.ReferenceInfo.ParameterGroups = parameterGroups
                        .ToString()
                        .Split('#')
                        .Select(x => new ServerItemInfo(int.Parse(x)))
                        .ToArray();

                    if (!string.IsNullOrEmpty(reader["ParameterGroupName"].ToString()))
                    {
                        var parameterGroupNames = reader["ParameterGroupName"].ToString().Split('#');
                        for (var i = 0; i < entity.ReferenceInfo.ParameterGroups.Length; i++)
                        {
                            entity.ReferenceInfo.ParameterGroups[i].Name = parameterGroupNames[i];
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads only the first column of each row and casts it to T without conversion.
        /// </summary>
        private List<T> CreateValuesList<T>(DbDataReader reader, int index)
        {
            var result = new List<T>();

            while (reader.Read())
            {
                result.Add((T)reader[0]);
            }

            return result;
        }

        /// <summary>
        /// Overwrites the file at path with one semicolon-separated UTF-8 line per request. Dates
        /// and durations are parsed and written back with their default ToString format.
        /// </summary>
        private static T ExportData<T>(DbDataReader reader, string path)
            where T : class
        {
            if (string.IsNullOrEmpty(path))
            {
                return default;
            }

            using var writer = new StreamWriter(path, false, Encoding.UTF8);
            while (reader.Read())
            {
                writer.WriteLine(string.Join(";",
                    reader["RequestName"].ToString(),
                    reader["ClientViewName"].ToString(),
                    reader["Description"].ToString(),

                    Convert.ToInt32(reader["QueryCount"]),

                    DateTime.Parse(reader["StartTime"].ToString()),
                    DateTime.Parse(reader["EndTime"].ToString()),

                    TimeSpan.Parse(reader["SqlExecuteDuration"].ToString()),
                    TimeSpan.Parse(reader["SqlReadDuration"].ToString())
                ));
            }

            return default;
        }

        /// <summary>
        /// The flag makes a second call return at once, so the query executor is disposed at most
        /// once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposedValue)
            {
                return;
            }

            if (disposing)
            {
                _queryExecutor.Dispose();
            }

            _disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
