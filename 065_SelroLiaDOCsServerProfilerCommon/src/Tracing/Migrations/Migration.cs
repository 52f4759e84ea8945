using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations
{
    internal class Migration
    {
        #region Fields

        private int _currentVersion;
        private const string _currentVersionQuery = "pragma user_version;";
        private const string _newVersionQuery = "pragma user_version = {0};";
        private readonly QueryExecutor _executor;
        private readonly List<IVersionDescription> _versions = new List<IVersionDescription>();

        #endregion

        #region ctor

        public Migration(QueryExecutor executor)
        {
            _executor = executor;
            _versions.Add(new Version1());
            _versions.Add(new Version2());
            _versions.Add(new Version3());
        }

        #endregion

        #region Events

        public event MigrationAppliedDelegate MigrationApplied;

        #endregion

        #region Methods

        public async ValueTask Apply()
        {
            var last = _versions.Last();
            var version = await _executor.ExecuteScalarAsync<int>(_currentVersionQuery);

            // Already at the last description's version: nothing runs, the marker is not rewritten
            // and no event fires.
            if (version == last.Version)
            {
                return;
            }

            if (version == 0)
            {
                // A fresh database opened read-only gets only descriptions numbered above 2;
                // otherwise every description runs from the start.
                if (_executor.Options.ReadOnly)
                {
                    version = await ApplyMigation(_versions.Where(x => x.Version > 2).ToList());
                }
                else
                {
                    version = await ApplyMigation(_versions);
                }
            }
            else
            {
                // Copied so the filter lambda does not capture version, which this same statement
                // reassigns.
                var storedVersion = version;
                version = await ApplyMigation(_versions.Where(x => x.Version > storedVersion).ToList());
            }

            //Write current version
            await _executor.ExecuteNonQueryAsync(string.Format(_newVersionQuery, version));

            _currentVersion = version;
            MigrationApplied?.Invoke(last);
        }

        private async ValueTask<int> ApplyMigation(List<IVersionDescription> versions)
        {
            // Returns the number of the last description processed, or 0 when the list is empty;
            // queries with any Action other than NonQuery are passed over.
            var ret = 0;
            foreach (var version in versions)
            {
                foreach (var migration in version.Queries)
                {
                    if (migration.Action == MigrationAction.NonQuery)
                    {
                        await _executor.ExecuteNonQueryAsync(migration.Query);
                    }
                }

                ret = version.Version;
            }

            return ret;
        }

        #endregion
    }
}
