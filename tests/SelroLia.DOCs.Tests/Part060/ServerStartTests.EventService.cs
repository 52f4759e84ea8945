using System;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.EventService.Contract;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part060
{
    public partial class ServerStartTests
    {
        // The system login is the event service's: the server asks the event service whether the
        // token is its own, over its ServerExchange service on the loopback port the token names
        // (HttpNet, MessagePack, LZ4). The service is hosted here as the event service hosts it,
        // through 059's server builder; a token naming its port that is not its own is refused,
        // and its own opens the system session.
        [Fact]
        public void TheSystemLoginIsLetInWhenTheEventServiceOwnsTheToken()
        {
            int exchangePort = ConsoleProgram.GetFreePort();
            EventServiceExchange.Token = exchangePort.ToString();
            while (EventServiceExchange.Asked.TryDequeue(out _)) { } // left by other classes' system logins
            using (new ServerSettings(typeof(EventServiceExchange), CommunicationMode.HttpNet,
                new[] { DataSerializerAlgorithm.MessagePack }, new[] { CompressionAlgorithm.LZ4 }, exchangePort).Run())
            {
                WithProductDatabase((name, configuration) => WithServer(name, (port, log) =>
                {
                    var client = ServiceManager.Create<AppClient>(new ClientSettings("127.0.0.1:" + port,
                        CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None));
                    try
                    {
                        ConnectionParameters SystemLogin(string token) => new ConnectionParameters
                        {
                            ContractVersion = FormatVersion.Server, Login = "$System", Password = token, Host = "test",
                        };

                        var refused = Assert.Throws<ServiceDetailException>(() => client.Connect(SystemLogin("0" + exchangePort)));
                        Assert.Equal(nameof(FaultType.WrongLogin), refused.Type);
                        Assert.Equal(new[] { "0" + exchangePort }, EventServiceExchange.Asked.ToArray());

                        // The system user's own configuration, the base client configuration.
                        var session = client.Connect(SystemLogin(EventServiceExchange.Token));
                        Assert.NotEqual(Guid.Empty, session.SessionId);
                        Assert.Equal(configuration, session.Configuration.Guid);
                        Assert.Contains(EventServiceExchange.Token, EventServiceExchange.Asked);

                        // The session serves the client's later calls: its own client view.
                        Assert.NotNull(client.GetClientView());
                    }
                    finally
                    {
                        ((IDisposable)client).Dispose();
                    }
                }), "t19l_");
            }
        }
    }

    // The event service's ServerExchange service as the test hosts it: its token is the port it
    // listens on, and it answers the server's token check; it records the tokens it was asked about.
    public sealed class EventServiceExchange : ServerExchangeServer
    {
        public static string Token;

        public static readonly System.Collections.Concurrent.ConcurrentQueue<string> Asked = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public override ValueTask<bool> IsConnecting(string token, ServerCallContext context)
        {
            Asked.Enqueue(token);
            return new ValueTask<bool>(token == Token);
        }

        public override ValueTask<bool> GetUseTransactions(ServerCallContext context) => new ValueTask<bool>(false);

        public override ValueTask NotifyTaskChanged(ServerTask data, ServerCallContext context) => default;

        public override ValueTask NotifyTaskDeleted(int[] ids, ServerCallContext context) => default;

        public override ValueTask OnStageChanged(int id, ChangeType changeType, ServerCallContext context) => default;

        public override ValueTask OnSignatureTypeChanged(int id, ChangeType changeType, ServerCallContext context) => default;

        public override ValueTask OnAccessGroupChanged(int id, ChangeType changeType, ServerCallContext context) => default;

        public override ValueTask RefreshReferenceCatalog(int referenceId, ChangeType changeType, ServerCallContext context) => default;

        public override ValueTask OnReferenceChanged(int referenceId, ServerCallContext context) => default;

        public override ValueTask UpdateServerEventHandlers(ServerCallContext context) => default;

        public override ValueTask OnServerEventRaised(ServerCallContext context) => default;

        public override ValueTask UpdateProjectManagementTaskQueue(ServerCallContext context) => default;
    }
}
