/*
 * Holds one database query for the server profiler: it copies a profiler QueryInfo with its SQL
 * text masked, and works out on demand whether the text is secret. The Text and ServerType setters
 * clear the cached secrecy flag, so IsSecret is recomputed from whichever pair is current. An
 * explicit IsSecret assignment wins until either of them is set again.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Profiler;

using dProfiler = SelroLia.DOCs.Database.Profiler;

namespace SelroLia.DOCs.ServerProfiler.Common.Contracts
{
    [Serializable]
    public sealed class DatabaseQueryInfo : IQueryInfo
    {
        public DatabaseQueryInfo()
        {
        }

        /// <summary>
        /// Null, secret or empty source data yields an instance with no text, so IsEmpty is true
        /// and SubQueriesCount keeps its default of 1.
        /// </summary>
        internal DatabaseQueryInfo(dProfiler.QueryInfo data)
        {
            if (data == null || data.IsSecret || data.IsEmpty)
            {
                return;
            }

            Text = Encryptor.MaskSQL(data.Text);

            ServerType = data.ServerType;

            // Must come after Text and ServerType, whose setters reset the cache; set earlier,
            // this false would be discarded and recomputed on the next read.
            IsSecret = false;

            #region Comparable

            StartTime = data.StartTime;
            EndTime = data.EndTime;
            ParametersCount = data.ParametersCount;
            SubQueriesCount = data.SubQueriesCount;
            CommandTimeout = data.CommandTimeout;
            LifeTimeSpan = data.LifeTimeSpan;
            ReadTimeSpan = data.ReadTimeSpan;
            #endregion Comparable
        }

        public bool IsEmpty => string.IsNullOrWhiteSpace(Text);

        private string text;
        public string Text
        {
            get => text;

            set
            {
                _isSecret = null;
                text = value;
            }
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int CommandTimeout { get; set; }

        /// <summary>
        /// Derived, not stored: a start of 10:00:00 and an end of 10:00:02.5 give 2.5 seconds, and
        /// an end earlier than the start gives a negative value.
        /// </summary>
        public TimeSpan Duration => EndTime - StartTime;

        public TimeSpan ReadTimeSpan { get; set; }

        public TimeSpan LifeTimeSpan { get; set; }

        public int SubQueriesCount { get; set; } = 1;

        public override string ToString()
        {
            return Text;
        }

        private bool? _isSecret = null;
        public bool IsSecret
        {
            get => _isSecret ?? (_isSecret = dProfiler.QueryInfo.IsQuerySecret(Text, ServerType)).Value;
            set
            {
                _isSecret = value;
            }
        }

        private DatabaseServerType _serverType;
        public DatabaseServerType ServerType
        {
            get => _serverType;

            set
            {
                _isSecret = null;
                _serverType = value;
            }
        }

        public int ParametersCount { get; set; }
    }
}
