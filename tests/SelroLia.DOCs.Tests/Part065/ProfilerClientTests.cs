using System;
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using SelroLia.DOCs.ServerProfiler.Common.Tracing;
using SelroLia.DOCs.Tests.Part060;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part065
{
    // The profiler's client (065's ServerProfilerService) on the application server program (060)
    // over gRPC, on the database the setup console makes: it registers as the administrator, reads
    // the client views, the parameter groups and the database statistics, and traces the requests
    // the server serves.
    public class ProfilerClientTests
    {
        [Fact]
        public void ReadsTheServersProfilerDataAndTracesItsRequests()
        {
            ServerStartTests.WithProductDatabase((name, configuration) =>
            {
                // Clients send the MD5 hash of the password they are given (Md5Helper), the form
                // the users reference keeps it in; the setup's package gives the administrator an
                // empty text, which no hash equals, so it is stored here as the empty password's
                // hash.
                Execute(ServerConnectionString + ";Database=" + name,
                    "UPDATE dbo.\"UserParameters\" SET \"Password\" = md5('') WHERE \"Login\" = 'Administrator'");
                ServerStartTests.WithServer(name, (port, log) =>
            {
                using (var profiler = new ServerProfilerService("127.0.0.1:" + port, "Administrator", string.Empty,
                    CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None))
                {
                    Assert.NotNull(profiler.GetClientViews());
                    var users = profiler.GetParameterGroup("Users");
                    Assert.Contains(profiler.GetParameters(parameter => parameter.GroupID == users.Id), parameter => parameter.FieldName == "FullName");
                    profiler.LoadServerStatistics();
                    Assert.NotNull(profiler.ServerStatistics);

                    var traced = new List<ServerRequestInfo>();
                    var processor = new TraceProcessor(profiler, true, true);
                    processor.RequestComplete += request => { lock (traced) traced.Add(request); };

                    // A request the server serves (a client lists the configurations).
                    var client = ServiceManager.Create<ConfigurationClient>(new ClientSettings("127.0.0.1:" + port,
                        CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None));
                    try
                    {
                        client.GetConfigurations(new ConnectionParameters
                        {
                            ContractVersion = FormatVersion.Server, Login = "Administrator", Password = SelroLia.DOCs.Common.Helpers.Md5Helper.GetMD5Hash(string.Empty), Host = "test",
                        });
                    }
                    finally
                    {
                        ((IDisposable)client).Dispose();
                    }

                    var until = DateTime.Now.AddSeconds(30);
                    while (DateTime.Now < until && traced.Count == 0)
                        Thread.Sleep(200);
                    // The request comes with the database queries the server ran for it and the
                    // method's description from the profiler's knowledge base.
                    lock (traced)
                        Assert.Contains(traced, request => request.Queries.Count > 0 && !request.Error && request.Description == "Получение списка конфигураций");
                }
            });
            }, "t22_prof_");
        }
    }
}
