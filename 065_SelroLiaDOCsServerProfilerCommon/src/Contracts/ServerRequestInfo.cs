/*
 * Holds one profiled server request for display: its name, timing, client view, database queries
 * and reference parameters, plus preformatted text values for grid columns. FillRequestInfo builds
 * the query list and times from a RequestInfo and resolves client view data through
 * ServerProfilerService, and FillReferenceInfo then resolves parameter, group and column captions
 * through the same service. After formatter deserialization, OnDeserializedMethod recomputes the
 * SQL read and execute totals and the query count from the stored queries. Expand splits a request
 * into one child per executed query. FragmentationMethod and DefragmentationMethod cut a large
 * list into pieces and join them back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Profiler;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.ServerProfiler.Common.Knowledgebase;
using SelroLia.DOCs.ServerProfiler.Common.Services;

namespace SelroLia.DOCs.ServerProfiler.Common.Contracts
{
    [Serializable]
    public sealed class ServerRequestInfo
    {
        /// <summary>
        /// Starts as an empty collection so Queries and the loop in OnDeserializedMethod have a
        /// list even before FillRequestInfo runs.
        /// </summary>
        private QueriesInfoCollection<DatabaseQueryInfo> _queries = new QueriesInfoCollection<DatabaseQueryInfo>();
        private TimeSpan _sqlReadDuration;
        private TimeSpan _sqlExecuteDuration;
        /// <summary>
        /// The grid strings are cached by the duration setters rather than computed on read, so
        /// assigning the backing TimeSpan fields directly would leave them stale.
        /// </summary>
        private string _sqlReadDurationGridValue;
        private string _sqlExecuteDurationGridValue;

        public ServerRequestInfo()
        {
            // IsEnabled is XmlIgnore, so after XML deserialization, which uses this constructor,
            // it always reads true.
            IsEnabled = true;
            RequestName = string.Empty;
        }

        internal ServerRequestInfo(RequestInfo data)
            : this()
        {
            RequestName = data.Name;
            RequestId = data.RequestId;
            MethodName = data.MethodName;
            DatabaseServerType = data.DatabaseServerType;
        }

        public string RequestName { get; set; }
        public string RequestId { get; set; }
        public string MethodName { get; set; }

        public string ClientViewName { get; set; }
        public ClientViewInfo ClientViewInfo { get; set; }
        /// <summary>
        /// Not stored; derived on each read from the part of ClientViewName marked by " #",
        /// converted by GetInt32Value.
        /// </summary>
        [XmlIgnore]
        public int ClientViewID
        {
            get { return StringsHelper.ExtractFrom(ClientViewName, " #", "").GetInt32Value(); }
        }

        public int QueryCount { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Computed on each read, so it follows later changes to StartTime or EndTime;
        /// FillRequestInfo may have stretched EndTime past the request's own end.
        /// </summary>
        public TimeSpan Duration
        {
            get { return EndTime - StartTime; }
        }

        public TimeSpan SqlReadDuration
        {
            get => _sqlReadDuration;
            set
            {
                _sqlReadDuration = value;
                // Setting the value also refreshes the cached grid text, for example 1.5 seconds
                // becomes "1.50000" with the current culture's decimal separator.
                _sqlReadDurationGridValue = ConvertTimeSpan(value, "F5");
            }
        }

        public TimeSpan SqlExecuteDuration
        {
            get => _sqlExecuteDuration;
            set
            {
                _sqlExecuteDuration = value;
                _sqlExecuteDurationGridValue = ConvertTimeSpan(value, "F5");
            }
        }

        public DatabaseServerType DatabaseServerType { get; set; }

        public QueriesInfoCollection<DatabaseQueryInfo> Queries
        {
            get { return _queries; }
            set { _queries = value; }
        }

        public ServerReferenceInfo ReferenceInfo { get; set; }
        public bool Error { get; set; }
        public string ErrorMessage { get; set; }
        [XmlIgnore]
        public bool IsEnabled { get; set; }

        public override string ToString()
        {
            return RequestName;
        }

        public string Description { get; set; }
        public string StartTimeGridValue => ConvertDateTime(StartTime);
        public string EndTimeGridValue => ConvertDateTime(EndTime);
        public string DurationGridValue => ConvertTimeSpan(Duration, "F5");
        public string SqlReadDurationGridValue => _sqlReadDurationGridValue;
        public string SqlExecuteDurationGridValue => _sqlExecuteDurationGridValue;

        public List<List<string>> UsedTables { get; set; }

        public void FillRequestInfo(ServerProfilerService profiler, RequestInfo data)
        {
            // Replaces the query list in every case instead of appending, so calling this twice
            // does not duplicate queries.
            if (data.Queries == null)
            {
                _queries = new QueriesInfoCollection<DatabaseQueryInfo>();
            }
            else
            {
                var queries = new QueriesInfoCollection<DatabaseQueryInfo>();
                foreach (DatabaseQueryInfo query in data.Queries.Select(q => new DatabaseQueryInfo(q)))
                    queries.Add(query);
                _queries = queries;
            }

            StartTime = data.StartTime;
            // EndTime is widened to cover the last query, for example request end 10:00:01 with a
            // query ending 10:00:02 gives 10:00:02; with no queries MinValue is used and the
            // request's own end is kept.
            DateTime queriesMaxEndTime = _queries.Count > 0
                ? _queries.Max(q => q.EndTime)
                : DateTime.MinValue;
            EndTime = data.EndTime < queriesMaxEndTime ? queriesMaxEndTime : data.EndTime;
            ClientViewInfo = profiler.GetClientViewInfo(data.ClientViewId);
            // A name from GetClientViewName takes priority, then the ClientViewInfo name, then an
            // empty string, so ClientViewName is never null here.
            ClientViewName = profiler.GetClientViewName(data.ClientViewId) ?? ClientViewInfo?.Name ?? string.Empty;

            // Only non-empty queries whose CommandTimeout is not int.MinValue count; each adds its
            // SubQueriesCount but at least 1, so subquery counts 0, 3 and 1 give 5. A null query
            // list gives 0.
            QueryCount = data.Queries?
                .Where(q => !q.IsEmpty && q.CommandTimeout != int.MinValue)
                .Sum(q => Math.Max(q.SubQueriesCount, 1)) ?? 0;

            Description = SqlParser.CreateShortDescription(Methods.FindMethod(data.MethodName));
            ReferenceInfo = (ServerReferenceInfo)data.ReferenceInfo.Clone();
        }

        public void FillReferenceInfo(ServerProfilerService profiler)
        {
            // Without reference info there is nothing to resolve.
            if (ReferenceInfo == null)
                return;

            SimpleParameterGroup parameterGroup = profiler.GetParameterGroup(ReferenceInfo.Id);
            if (parameterGroup != null)
                ReferenceInfo.Name = parameterGroup.Caption ?? string.Empty;

            if (ReferenceInfo.ParameterGroups != null && ReferenceInfo.ParameterGroups.Length > 0)
                foreach (var parameterGroupInfo in ReferenceInfo.ParameterGroups)
                {
                    var parameterGroupValue = profiler.GetParameterGroup(parameterGroupInfo.Id);
                    parameterGroupInfo.Name = parameterGroupValue?.Caption;
                }

            // Parameter groups are rebuilt as the existing groups followed by the groups of
            // resolved parameters, each group Id appearing once.
            var parameterGroups = new List<ServerItemInfo>();
            if (ReferenceInfo.ParameterGroups != null && ReferenceInfo.ParameterGroups.Length > 0)
                parameterGroups.AddRange(ReferenceInfo.ParameterGroups);

            foreach (var parameterInfo in ReferenceInfo.Parameters)
            {
                var parameterValue = profiler.GetParameter(parameterInfo.Id);
                if (parameterValue != null)
                {
                    parameterInfo.Name = parameterValue.Caption;

                    var valueParameterGroup = profiler.GetParameterGroup(parameterValue.GroupID);
                    // The Id check keeps a group from being added twice when several parameters
                    // share it or it was already listed.
                    if (valueParameterGroup != null && !parameterGroups.Any(x => x.Id == valueParameterGroup.Id))
                    {
                        parameterGroups.Add(new ServerItemInfo { Id = valueParameterGroup.Id, Name = valueParameterGroup.Caption });
                    }
                }
            }
            ReferenceInfo.ParameterGroups = parameterGroups.ToArray();

            // Columns are resolved through GetParameter, so a column Id is looked up as a
            // parameter; unresolved columns keep their current name.
            foreach (ServerItemInfo columnInfo in ReferenceInfo.Columns)
            {
                var columnValue = profiler.GetParameter(columnInfo.Id);
                if (columnValue != null)
                    columnInfo.Name = columnValue.Caption;
            }
        }

        /// <summary>
        /// Runs only for formatter-based deserialization such as binary or data contract, not for
        /// XmlSerializer.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (ClientViewInfo == null)
            {
                // A missing ClientViewInfo is replaced by one carrying only the stored name, so
                // code reading ClientViewInfo gets a non-null object.
                var unknownClientView = new ClientViewInfo { Name = ClientViewName };
                ClientViewInfo = unknownClientView;
            }

            // The totals go through the setters, so the grid strings are rebuilt along with the
            // sums.
            SqlExecuteDuration = SqlReadDuration = TimeSpan.Zero;
            QueryCount = 0;
            for (int queryInd = 0; queryInd < _queries.Count; queryInd++)
            {
                DatabaseQueryInfo query = _queries[queryInd];
                // A CommandTimeout of int.MinValue marks a query as a read: its duration goes to
                // the read total, and it is never counted in QueryCount.
                if (query.CommandTimeout == int.MinValue)
                {
                    SqlReadDuration += query.Duration;
                    continue;
                }

                SqlExecuteDuration += query.Duration;
                // Matches the counting in FillRequestInfo: an executed empty query adds to execute
                // time but not to QueryCount.
                if (!query.IsEmpty)
                    QueryCount += Math.Max(query.SubQueriesCount, 1);
            }
        }

        private static readonly ObservableCollection<ServerRequestInfo> _emptyList =
            new ObservableCollection<ServerRequestInfo>();

        /// <summary>
        /// Returns one child request per executed, non-empty query, each named after the parent
        /// with a 1-based suffix such as "Load.1", "Load.2".
        /// </summary>
        public static ObservableCollection<ServerRequestInfo> Expand(ServerRequestInfo serverRequest)
        {
            if (serverRequest == null)
                throw new ArgumentNullException(nameof(serverRequest));

            // Requests with fewer than two queries are not split; the same static empty collection
            // is returned every time.
            if (serverRequest.QueryCount < 2)
                return _emptyList;

            var clientView = serverRequest.ClientViewInfo;
            string clientViewName = serverRequest.ClientViewName;
            DatabaseServerType databaseType = serverRequest.DatabaseServerType;

            string requestName = serverRequest.RequestName;
            bool isEnabled = serverRequest.IsEnabled;
            int requestIndex = 0;

            var result = new ObservableCollection<ServerRequestInfo>();
            foreach (DatabaseQueryInfo query in serverRequest.Queries.Where(q => !q.IsEmpty && q.CommandTimeout != int.MinValue))
            {
                // Children share the parent's ClientViewInfo object but get a fresh empty
                // ServerReferenceInfo, and their times come from the single query they hold.
                var sr = new ServerRequestInfo
                {
                    ReferenceInfo = new ServerReferenceInfo(),
                    ClientViewInfo = clientView,
                    ClientViewName = clientViewName,
                    DatabaseServerType = databaseType,
                    RequestName = $"{requestName}.{++requestIndex}",
                    StartTime = query.StartTime,
                    EndTime = query.EndTime,
                    IsEnabled = isEnabled,
                    Queries = new QueriesInfoCollection<DatabaseQueryInfo> { query },
                    QueryCount = 1
                };
                result.Add(sr);
            }

            return result;
        }

        /// <summary>
        /// Returns a piece of at most 100000 items starting at start, for example with 250000 items
        /// and start 200000 the piece holds 50000. A start at or past the end gives a size of zero
        /// or less, so it returns false with part null.
        /// </summary>
        public static bool FragmentationMethod(ObservableCollection<ServerRequestInfo> data, int start, out ObservableCollection<ServerRequestInfo> part, out int partSize)
        {
            part = null;
            const int maxPartSize = 100000;
            partSize = start + maxPartSize <= data.Count ? maxPartSize : data.Count - start;
            if (partSize <= 0)
                return false;
            part = new ObservableCollection<ServerRequestInfo>(data.GetRange(start, partSize));
            return true;
        }

        /// <summary>
        /// With no collection yet, a new one is built from the first piece; after that, pieces are
        /// appended to data in place and the same instance is returned.
        /// </summary>
        public static ObservableCollection<ServerRequestInfo> DefragmentationMethod(ObservableCollection<ServerRequestInfo> data, ObservableCollection<ServerRequestInfo> part)
        {
            if (data == null)
            {
                var result = new ObservableCollection<ServerRequestInfo>();
                foreach (ServerRequestInfo x in part)
                    result.Add(x);
                return result;
            }

            part.ForEach(x => data.Add(x));
            return data;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string ConvertTimeSpan(TimeSpan value, string format = "F5")
        {
            // Formats total seconds, not the TimeSpan's clock form, so 90 seconds is "90.00000"
            // rather than "00:01:30".
            return value.TotalSeconds.ToString(format);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string ConvertDateTime(DateTime value)
        {
            // Uses a 24-hour clock with milliseconds and drops the date, so times on different
            // days can look the same.
            return value.ToString("HH:mm:ss.fff");
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            var other = obj as ServerRequestInfo;
            if (other == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Equality rests only on RequestName with string.Equals; two different instances with
            // null names are not equal, and both hash to 0.
            return RequestName?.Equals(other.RequestName) ?? false;
        }

        public override int GetHashCode()
        {
            return RequestName?.GetHashCode() ?? 0;
        }
    }
}
