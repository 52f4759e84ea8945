/*
 * Wraps one SQLite database file for the tracing migrations. The constructor turns
 * ConnectionOptions into a file-URI connection string. The Connection property hands out either a
 * fresh pooled connection or one shared cached connection, and the Execute methods run
 * parameterised SQL over it. Write methods run inside a transaction that is committed after
 * success, while ExecuteReader runs without one and passes the open reader to a handler. Disposing
 * clears every SQLite pool, closes the cached connection and deletes the database file unless the
 * options mark it read-only.
 */
namespace SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations
{
	using System;
	using System.Data.Common;
	using System.Data.SQLite;
	using System.Threading.Tasks;
	using System.Collections.Generic;
    using System.IO;

    internal class QueryExecutor : IDisposable
    {
        private bool _disposedValue;
        private readonly string _filePath;
        private readonly string _connectionString;
        private readonly ConnectionOptions _options;
        /// <summary>
        /// Opened lazily by Connection and shared by every call when pooling is off; it stays null
        /// when pooling is on.
        /// </summary>
        private SQLiteConnection _cachedConnection;

        public ConnectionOptions Options => _options;

        public QueryExecutor(ConnectionOptions options)
        {
            // Writes the chosen name back into the caller's options object. With RecreateDatabase,
            // the name is built from the ConnectionOptions prefix, pattern and extension
            // constants, and any given FileName is ignored; otherwise a null FileName becomes
            // empty, so the path is just the directory.
            options.FileName = options.RecreateDatabase ? $"{ConnectionOptions.FileNamePrefix}-{ConnectionOptions.FileNamePattern}{ConnectionOptions.FileExtension}" : options.FileName ?? "";

            string filePath = Path.Combine(options.FilePath, options.FileName);

            Uri uri = new Uri(filePath);

            string uriString = Uri.UnescapeDataString(uri.AbsoluteUri);

            if (uri.IsUnc)
            {
                uriString = uriString.Replace("file://", "file:////");
            }

            // Synchronous writes and the rollback journal are both switched off, which trades
            // durability for speed.
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder
            {
                Version = 3,
                SyncMode = SynchronizationModes.Off,
                JournalMode = SQLiteJournalModeEnum.Off,
                Pooling = options.Pooling,
                CacheSize = options.CacheSize,
                FullUri = uriString
            };

            this._options = options;
            this._filePath = filePath;
            this._connectionString = builder.ConnectionString;
        }

        public string FilePath => _filePath;
        public SQLiteConnection NewConnection => new SQLiteConnection(this._connectionString);
        public SQLiteConnection Connection
        {
            get
            {

                // With pooling, each access opens a new connection that the caller owns and must
                // dispose, which returns it to the pool.
                if (_options.Pooling)
                {
                    SQLiteConnection pooledConnection = NewConnection;
                    pooledConnection.Open();
                    return pooledConnection;
                }

                // Without pooling, one connection is opened on first use and returned to every
                // later caller, who must not dispose it.
                if (_cachedConnection is null)
                {
                    _cachedConnection = new SQLiteConnection(_connectionString);
                    _cachedConnection.Open();

                    if (Options.TempStoreInMemory)
                    {
                        using (SQLiteCommand storeCommand = this._cachedConnection.CreateCommand())
                        {
                            storeCommand.CommandText = "pragma temp_store = memory;";
                            storeCommand.ExecuteNonQuery();
                        }
                    }
                }

                return _cachedConnection;
            }
        }

        public async ValueTask<int> ExecuteNonQueryAsync(string query, params object[] parameters)
        {
            try
            {
                SQLiteConnection connection = this.Connection;

                // A using over null is allowed and disposes nothing, so only a pooled connection
                // is released here while the cached one stays open. If the command throws, Commit
                // is skipped and disposing the transaction rolls the work back.
                using (_options.Pooling ? connection : null)
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand(query, connection, transaction))
                    {
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            // Arguments bind by position: the first value fills @param0 and the
                            // second fills @param1, so the query text must use those names.
                            command.Parameters.Add(new SQLiteParameter($"@param{i}", parameters[i]));
                        }

                        int result = await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                        transaction.Commit();
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, nameof(ExecuteNonQueryAsync));
                throw;
            }
        }

        public async ValueTask<T> ExecuteScalarAsync<T>(string query, params object[] parameters)
        {
            try
            {
                var connection = this.Connection;

                using (_options.Pooling ? connection : null)
                using (var transaction = connection.BeginTransaction())
                using (var command = new SQLiteCommand(query, connection, transaction))
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        command.Parameters.Add(new SQLiteParameter($"@param{i}", parameters[i]));
                    }

                    object value = await command.ExecuteScalarAsync().ConfigureAwait(false);
                    transaction.Commit();

                    // The raw scalar goes through ConvertResult, so a null result becomes
                    // default(T).
                    return ConvertResult<T>(value);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, nameof(ExecuteScalarAsync));
                throw;
            }
        }

        public async ValueTask<int> ExecuteBatch(List<SQLiteCommand> commands)
        {
            // After Dispose the batch is skipped and reports zero commands; the other Execute
            // methods do not check this flag.
            if (_disposedValue)
            {
                return 0;
            }

            try
            {

                SQLiteConnection connection = this.Connection;
                using (_options.Pooling ? connection : null)
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    foreach (var command in commands)
                    {
                        // Each command is rebound to this call's connection and transaction,
                        // replacing whatever it carried before, so all of them commit or roll back
                        // together.
                        command.Connection = connection;
                        command.Transaction = transaction;
                        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                    transaction.Commit();

                    // The count is the number of commands, e.g. 3 for a three-command list, not
                    // the number of rows they changed.
                    int count = commands.Count;
                    // Every command is reset and disposed after the commit, so the caller's list
                    // then holds commands that must not be run again.
                    foreach (var command in commands)
                    {
                        command.Reset();
                        command.Dispose();
                    }

                    return count;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, nameof(ExecuteBatch));
                throw;
            }
        }

        public Result ExecuteReader<Parameter, Result>(string query, Func<DbDataReader, Parameter, Result> handler, params Parameter[] parameters) where Result : class
        {
            bool isParametersNotEmpty = parameters != null && parameters.Length > 0;
            try
            {
                var connection = this.Connection;

                using (_options.Pooling ? connection : null)
                using (var command = new SQLiteCommand(query, connection))
                {
                    if (isParametersNotEmpty)
                    {
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            command.Parameters.Add(new SQLiteParameter($"@param{i}", parameters[i]));
                        }
                    }

                    // The reader is disposed as soon as the handler returns, so the handler must
                    // read everything it needs first. The handler's second argument is the first
                    // query parameter, or default when none were given.
                    using (var reader = command.ExecuteReader())
                        return handler(reader, isParametersNotEmpty ? parameters[0] : default);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, nameof(ExecuteReader));
                throw;
            }
        }

        private static T ConvertResult<T>(object value)
        {
            if (value == null)
            {
                return default;
            }

            // An exact type match, such as a string asked for as string, is returned without
            // conversion.
            if (value is T typed)
            {
                return typed;
            }

            try
            {
                // Other values go through Convert.ChangeType, e.g. a 64-bit 42L asked for as int
                // becomes 42. Only InvalidCastException falls back to default; an
                // OverflowException, such as from a long above int.MaxValue, still propagates.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (InvalidCastException)
            {
                return default(T);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // ClearAllPools empties every SQLite connection pool in the process, not only this
                // file's.
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    SQLiteConnection.ClearAllPools();

                    if (this._cachedConnection != null && _cachedConnection.State == System.Data.ConnectionState.Open)
                    {

                        _cachedConnection.Close();

                        // The cached connection is disposed only when pooling is off, which is
                        // also the only case in which it gets created.
                        if (!_options.Pooling)
                        {
                            _cachedConnection?.Dispose();
                        }
                    }

                    // Unless the options are read-only, the database file is deleted on dispose,
                    // so its data does not outlive this executor.
                    if (!_options.ReadOnly &&
                        System.IO.File.Exists(_filePath))
                    {
                        System.IO.File.Delete(_filePath);
                    }
                }
                // The flag makes repeated Dispose calls do nothing.
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Не изменяйте этот код. Разместите код очистки в методе "Dispose(bool disposing)".
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
