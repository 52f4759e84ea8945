using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DatabaseToolkit.Services;
using SelroLia.DOCs.Data.NetworkDiagnostics;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.EventServer;
using SelroLia.DOCs.Server.NetworkDiagnostics;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.Server.Profiler
{
    internal sealed class ProfilerServerImpl : SelroLia.DOCs.DatabaseToolkit.Services.ProfilerServer
    {
        #region Static Fields

        private static readonly Dictionary<Guid, NotifyWriter<RequestInfo>> _profilers = new Dictionary<Guid, NotifyWriter<RequestInfo>>();
        private static readonly Queue<RequestInfo> _requests = new Queue<RequestInfo>();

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

        private readonly Guid _guid = Guid.NewGuid();

        private byte[] _speedTestData;

        #endregion Private Fields

        #region Public Methods

        public static void Push(RequestInfo info)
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
                _sendEvent.Set();
            }
        }

        #endregion Public Methods

        #region Private Methods

        private static void SendThread(object state)
        {
            while (true)
            {
                NotifyWriter<RequestInfo>[] profilers;

                lock (_profilers)
                {
                    if (_profilers.Count == 0)
                        break;

                    profilers = _profilers.Values.ToArray();
                }

                RequestInfo info = null;

                lock (_requests)
                {
                    if (_requests.Count > 0)
                        info = _requests.Dequeue();

                    if (info == null)
                        _sendEvent.Reset();
                }

                if (info == null)
                    _sendEvent.WaitOne(TimeSpan.FromMinutes(1));
                else
                {
                    foreach (NotifyWriter<RequestInfo> writer in profilers)
                    {
                        try
                        {
                            if (!writer.IsOpened())
                                continue;

                            writer.Write(info);
                        }
                        catch (ObjectDisposedException exception)
                        {
                            NLogHelper.Log.Error(exception, Strings.Texts.ChannelClosedError);
                        }
                    }
                }
            }
        }

        private static async void CheckAliveThread(object state)
        {
            while (true)
            {
                KeyValuePair<Guid, NotifyWriter<RequestInfo>>[] profilers;

                lock (_profilers)
                {
                    if (_profilers.Count == 0)
                        break;

                    profilers = _profilers.ToArray();
                }

                foreach (KeyValuePair<Guid, NotifyWriter<RequestInfo>> pair in profilers)
                {
                    try
                    {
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

                await System.Threading.Tasks.Task.Delay(TimeSpan.FromMinutes(1)).ConfigureAwait(false);
            }
        }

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

        public override System.Threading.Tasks.ValueTask Unregister(ServerCallContext context)
        {
            lock (_profilers)
                _profilers.Remove(_guid);

            return default;
        }

        public override System.Threading.Tasks.ValueTask<ToolkitDatabaseInformation> GetServerStatistics(ServerCallContext context)
        {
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
                    if (options == null)
                        throw Fault.Build(FaultType.Unknown, "options == null");

                    if (options.ContractVersion != 15000)
                        throw Fault.Build(FaultType.DatabaseVersionInvalid, 15000.ToString(), GetVersionErrorDetails(options, context), checkAccess: false);

                    List<FileServerDescription> fileServers = new FileServersGateway(session.Database).GetServers();

                    DiagnosticsResult result = new DiagnosticsResult
                    {
                        Services = new List<ServiceDiagnosticsInfo>(),
                    };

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
                return new System.Threading.Tasks.ValueTask<DiagnosticsResult>((DiagnosticsResult)null);
            }
        }

        public override System.Threading.Tasks.ValueTask SpeedTestInitialize(int size, ServerCallContext context)
        {
            if (_speedTestData == null || _speedTestData.Length != size)
            {
                Random random = new Random(DateTime.Now.Millisecond);

                _speedTestData = new byte[size];
                random.NextBytes(_speedTestData);
            }

            return default;
        }

        public override System.Threading.Tasks.ValueTask<byte[]> DownloadTest(ServerCallContext context) => new System.Threading.Tasks.ValueTask<byte[]>(_speedTestData);

        public override System.Threading.Tasks.ValueTask UploadTest(byte[] data, ServerCallContext context)
        {
            return default;
        }

        #endregion Public Methods
    }
}
