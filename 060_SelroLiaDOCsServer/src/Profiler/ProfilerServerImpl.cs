/*
 * Serves profiler clients and keeps a static registry of their notify writers, keyed by each
 * instance's own Guid. Register signs the caller in and checks that they are an administrator. It
 * then returns client views and the parameter catalog and adds the instance to the registry. Push
 * queues a request only while some profiler is registered. SendThread drains that queue to every
 * open writer, and CheckAliveThread drops closed writers each minute. Both workers end once the
 * registry is empty and start again with the next first registration. Statistics, diagnostics and
 * speed-test calls work from the caller's session and from per-instance fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Profiler;
using DbProfiler = SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DatabaseToolkit.Services;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.NetworkDiagnostics;
using SelroLia.DOCs.DatabaseObjects.Gateways.Authorization;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.EventServer;
using SelroLia.DOCs.Server.NetworkDiagnostics;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Server.Profiler
{
    internal sealed class ProfilerServerImpl : SelroLia.DOCs.DatabaseToolkit.Services.ProfilerServer
    {
        #region Static Fields

        /// <summary>
        /// Registry of connected profilers. Every access locks this dictionary, and its count
        /// decides whether Push queues anything and whether the two workers keep looping.
        /// </summary>
        private static readonly Dictionary<Guid, NotifyWriter<DbProfiler.RequestInfo>> _profilers = new Dictionary<Guid, NotifyWriter<DbProfiler.RequestInfo>>();
        /// <summary>
        /// Requests waiting for SendThread, guarded by a lock on the queue itself. Entries still
        /// here when the last profiler leaves stay until a later SendThread dequeues them.
        /// </summary>
        private static readonly Queue<DbProfiler.RequestInfo> _requests = new Queue<DbProfiler.RequestInfo>();

        /// <summary>
        /// Manual-reset signal: Push sets it with each enqueue, and SendThread resets it only under
        /// the queue lock after finding the queue empty. A Push that lands between that reset and
        /// the wait therefore leaves it set, and the wait returns at once.
        /// </summary>
        private static readonly ManualResetEvent _sendEvent = new ManualResetEvent(false);

        #endregion Static Fields

        #region Static Properties

        public static bool HasConnectedProfilers
        {
            get
            {
                lock (_profilers)
                    return _profilers.Count > 0;
            }
        }

        #endregion Static Properties

        #region Private Fields

        /// <summary>
        /// Names this instance's entry in _profilers. A second Register on the same instance
        /// overwrites its entry instead of adding another.
        /// </summary>
        private readonly Guid _guid = Guid.NewGuid();

        /// <summary>
        /// Payload built by SpeedTestInitialize; while it is still null, DownloadTest returns null.
        /// </summary>
        private byte[] _speedTestData;

        /// <summary>
        /// Set once Register has confirmed this session's user is an administrator.
        /// </summary>
        private volatile bool _isAdministrator;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Null info is dropped. With no profiler registered the request is discarded, so the queue
        /// does not grow while no worker drains it.
        /// </summary>
        public static void Push(DbProfiler.RequestInfo info)
        {
            if (info == null)
                return;

            lock (_profilers)
            {
                if (_profilers.Count == 0)
                    return;
            }

            lock (_requests)
            {
                _requests.Enqueue(info);
                // Set inside the queue lock so it cannot interleave with SendThread's
                // check-then-reset of the event.
                _sendEvent.Set();
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Handles one request per pass. It snapshots the writers under the registry lock so the
        /// writes run outside it, then dequeues at most one request, and waits when there is none.
        /// </summary>
        private static void SendThread(object state)
        {
            while (true)
            {
                NotifyWriter<DbProfiler.RequestInfo>[] profilers;

                lock (_profilers)
                {
                    // No profiler left: the worker ends, and Register queues a new one for the
                    // next first profiler.
                    if (_profilers.Count == 0)
                        break;

                    profilers = _profilers.Values.ToArray();
                }

                DbProfiler.RequestInfo info = null;

                lock (_requests)
                {
                    if (_requests.Count > 0)
                        info = _requests.Dequeue();

                    if (info == null)
                        _sendEvent.Reset();
                }

                // The one-minute timeout makes the loop re-check the registry, so the worker ends
                // after the last profiler leaves even if no further request arrives.
                if (info == null)
                    _sendEvent.WaitOne(TimeSpan.FromMinutes(1));
                else
                {
                    foreach (NotifyWriter<DbProfiler.RequestInfo> writer in profilers)
                    {
                        try
                        {
                            // Closed writers are skipped here, and CheckAliveThread removes them
                            // from the registry.
                            if (!writer.IsOpened())
                                continue;

                            writer.Write(info);
                        }
                        catch (ObjectDisposedException exception)
                        {
                            // A writer disposed between the IsOpened check and Write is logged,
                            // and delivery to the remaining writers goes on.
                            NLogHelper.Log.Error(exception, Strings.Texts.ChannelClosedError);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Once a minute removes entries whose writer reports closed or throws on IsOpened, and
        /// ends when the registry is empty. Entries are copied to an array first, so removing from
        /// the dictionary does not disturb the enumeration.
        /// </summary>
        private static async void CheckAliveThread(object state)
        {
            while (true)
            {
                KeyValuePair<Guid, NotifyWriter<DbProfiler.RequestInfo>>[] profilers;

                lock (_profilers)
                {
                    if (_profilers.Count == 0)
                        break;

                    profilers = _profilers.ToArray();
                }

                foreach (KeyValuePair<Guid, NotifyWriter<DbProfiler.RequestInfo>> pair in profilers)
                {
                    try
                    {
                        // An open writer is kept. A closed one, or one whose check throws, falls
                        // through to removal.
                        if (pair.Value.IsOpened())
                            continue;
                    }
                    catch
                    {
                        // ignored: remove profiler
                    }

                    lock (_profilers)
                        _profilers.Remove(pair.Key);
                }

                // ConfigureAwait(false) resumes the loop on a pool thread instead of the caller's
                // context.
                await System.Threading.Tasks.Task.Delay(TimeSpan.FromMinutes(1)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Details attached to a VersionError fault: the host named in the options and the caller's
        /// address.
        /// </summary>
        public static string[] GetVersionErrorDetails(DiagnosticsOptions options, ServerCallContext context)
        {
            return new string[]
            {
                $"HostName: {options.Host}",
                $"Address: {context.GetClientAddress()}",
            };
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Signs the profiler in: only an administrator is registered. The first registered
        /// profiler starts the send and check-alive workers, which exit when the last one is gone.
        /// </summary>
        public override System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Profiler.RegisterResult> Register(string login, string password, string sid, string host, ServerCallContext context)
        {
            ConnectionParameters parameters = new ConnectionParameters
            {
                Login = login,
                Password = password,
                Sid = sid,
                Host = host,
                // A null login selects Windows authentication.
                WindowsAuthentication = login == null,
            };

            var result = new SelroLia.DOCs.Data.Profiler.RegisterResult();

            // The connection and session are disposed on every exit, including both early returns.
            using (DatabaseGateway database = ApplicationServerService.CreateDatabaseConnection())
            using (new DatabaseSession(database))
            {
                // A failed login returns AuthorizationError, and nothing is registered.
                LoginResult loginResult = new LoginGateway(database, null, EventServerConnection.Instance).PerformLogin(parameters);
                if (!loginResult.Successful)
                {
                    result.Status = SelroLia.DOCs.Data.Profiler.RegisterStatus.AuthorizationError;
                    return new System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Profiler.RegisterResult>(result);
                }

                ClientSessionData sessionData = new ClientSessionData(loginResult.UserId, loginResult.HostId, loginResult.ClientViewId, database);
                // A non-administrator gets NotAdministrator, and _isAdministrator stays false for
                // this instance.
                if (!sessionData.Access.IsAdministrator)
                {
                    result.Status = SelroLia.DOCs.Data.Profiler.RegisterStatus.NotAdministrator;
                    return new System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Profiler.RegisterResult>(result);
                }

                result.Status = SelroLia.DOCs.Data.Profiler.RegisterStatus.Registered;
                // Lets GetServerStatistics run on this instance from now on.
                _isAdministrator = true;
                result.ClientViewId = sessionData.ClientViewId;
                // Each view is reduced to its key id, name, last visit and visit count.
                result.ClientViewNames = new ClientViewsGateway(database, sessionData).GetClientViews(null, false)
                    .Select(view => new SelroLia.DOCs.Data.Profiler.ClientViewInfo { ClientViewId = view.Key.Id, Name = view.Name, LastVisit = view.LastVisit, Visits = view.Visits })
                    .ToList();
                // Groups are ordered by table name. The parameter list below is flattened from the
                // same cache: groups with null Parameters are skipped, and only the first entry
                // per parameter Id is kept. A parameter listed in two groups therefore appears
                // once, with the GroupID of the first.
                result.ParameterGroups = SelroLia.DOCs.DatabaseObjects.Cache.ParameterGroupCache.GetAll()
                    .OrderBy(group => group.TableName)
                    .Select(group => new SelroLia.DOCs.Data.Profiler.SimpleParameterGroup
                    {
                        Id = group.Id,
                        Guid = group.Key.Guid,
                        TableName = group.TableName,
                        Caption = group.Caption,
                        MasterGroupId = group.MasterGroupId,
                        SlaveGroupId = group.SlaveGroupId,
                        GroupType = group.GroupType,
                        Description = group.Description,
                    })
                    .ToList();
                // The parameters of those groups, which the profiler names in the requests it shows.
                result.Parameters = SelroLia.DOCs.DatabaseObjects.Cache.ParameterGroupCache.GetAll()
                    .Where(group => group.Parameters != null)
                    .SelectMany(group => group.Parameters)
                    .Select(parameter => new SelroLia.DOCs.Data.Profiler.SimpleParameter
                    {
                        Id = parameter.Key.Id,
                        Guid = parameter.Key.Guid,
                        FieldName = parameter.FieldName,
                        Caption = parameter.Caption,
                        GroupID = parameter.GroupId,
                    })
                    .GroupBy(parameter => parameter.Id)
                    .Select(parameters => parameters.First())
                    .ToList();

                lock (_profilers)
                {
                    // The workers exit when no profiler is left, so they are started again only
                    // for the first one.
                    bool first = _profilers.Count == 0;
                    // The indexer replaces any earlier entry for this _guid instead of throwing on
                    // a duplicate key.
                    _profilers[_guid] = OnRequestComplete;

                    if (first)
                    {
                        // Both workers run on thread-pool threads; SendThread holds its thread
                        // while it waits on the event.
                        ThreadPool.QueueUserWorkItem(SendThread);
                        ThreadPool.QueueUserWorkItem(CheckAliveThread);
                    }
                }
            }

            return new System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Profiler.RegisterResult>(result);
        }

        /// <summary>
        /// Removes only this instance. The workers notice an empty registry on their next pass, and
        /// _isAdministrator is left as it was.
        /// </summary>
        public override System.Threading.Tasks.ValueTask Unregister(ServerCallContext context)
        {
            lock (_profilers)
                _profilers.Remove(_guid);

            return default;
        }

        public override System.Threading.Tasks.ValueTask<ToolkitDatabaseInformation> GetServerStatistics(ServerCallContext context)
        {
            // AccessDenied unless Register succeeded on this same instance.
            if (!_isAdministrator)
                throw Fault.Build(FaultType.AccessDenied);

            // Statistics describe the database that the new connection reports in DatabaseName.
            using (DatabaseGateway db = ApplicationServerService.CreateDatabaseConnection())
            using (new DatabaseSession(db))
                return new System.Threading.Tasks.ValueTask<ToolkitDatabaseInformation>(DatabaseStatisticsCollector.CollectDatabaseStatistics(db, db.DatabaseName));
        }

        public override System.Threading.Tasks.ValueTask<DiagnosticsResult> GetDiagnosticsInfo(DiagnosticsOptions options, ServerCallContext context)
        {
            try
            {
                using (DatabaseClientMethodSession clientSession = new DatabaseClientMethodSession(context))
                using (DatabaseSession session = new DatabaseSession(clientSession.Database))
                {
                    // The session is opened before options are checked, so a null options still
                    // needs a valid client session.
                    if (options == null)
                        throw Fault.Build(FaultType.Unknown, "options == null");

                    // The contract version must equal 15000 exactly. The fault carries the
                    // expected version as text plus the host and caller address.
                    if (options.ContractVersion != 15000)
                        throw Fault.Build(FaultType.VersionError, 15000.ToString(), GetVersionErrorDetails(options, context));

                    List<FileServerDescription> fileServers = new FileServersGateway(session.Database, null).GetServers();

                    DiagnosticsResult result = new DiagnosticsResult
                    {
                        Services = new List<ServiceDiagnosticsInfo>(),
                    };

                    // The event service always comes first, followed by one entry per configured
                    // file server.
                    ServiceDiagnosticsInfo eventService = new ServiceDiagnosticsInfo
                    {
                        Name = "EventService",
                        IsAlive = EventServerConnection.IsAlive()
                    };

                    result.Services.Add(eventService);

                    foreach (FileServerDescription description in fileServers)
                    {
                        ServiceDiagnosticsInfo fileServerInfo = new ServiceDiagnosticsInfo
                        {
                            Name = "FileServer - " + description.Name,
                            IsAlive = NetworkDiagnosticsManager.Check(description.Address),
                            Address = description.Address
                        };

                        result.Services.Add(fileServerInfo);
                    }

                    return new System.Threading.Tasks.ValueTask<DiagnosticsResult>(result);
                }
            }
            catch
            {
                // Rethrows unchanged, so the faults built above reach the caller as thrown.
                throw;
            }
        }

        public override System.Threading.Tasks.ValueTask SpeedTestInitialize(int size, ServerCallContext context)
        {
            // The buffer is rebuilt only when the size changes. Initialize(1024) twice keeps the
            // same bytes, and a later Initialize(2048) builds new ones. A size of 0 gives an empty
            // array that is then kept, and a negative size throws.
            if (_speedTestData == null || _speedTestData.Length != size)
            {
                // Random filler seeded from the current time's millisecond part, 0 to 999.
                Random random = new Random(DateTime.Now.Millisecond);

                _speedTestData = new byte[size];
                random.NextBytes(_speedTestData);
            }

            return default;
        }

        /// <summary>
        /// Returns the same array on every call until SpeedTestInitialize replaces it.
        /// </summary>
        public override System.Threading.Tasks.ValueTask<byte[]> DownloadTest(ServerCallContext context) => new System.Threading.Tasks.ValueTask<byte[]>(_speedTestData);

        /// <summary>
        /// The uploaded bytes are discarded; the call only completes.
        /// </summary>
        public override System.Threading.Tasks.ValueTask UploadTest(byte[] data, ServerCallContext context)
        {
            return default;
        }

        #endregion Public Methods
    }
}
