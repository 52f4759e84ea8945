/*
 * Opens a system session with the app client, then connects a mail client into that same session
 * and checks that its accounts call succeeds. The EventServiceExchange host confirms the system
 * token for the server. The server and the product database are run by the helpers of the partial
 * class, and both clients are disposed in the finally block.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail.Services;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part060
{
    public partial class ServerStartTests
    {
        // The mail service serves a client's mail calls in the session the client opened: its mail
        // connection joins that session (by its id, with the same credentials) and reads the
        // session user's mail accounts, as the client model's Mail.DOCsAccount does.
        [Fact]
        public void MailCallsAreServedInTheSessionTheirConnectionJoined()
        {
            int exchangePort = ConsoleProgram.GetFreePort();
            // The exchange accepts only a token equal to this static value, so it is set before
            // any system login. Here the value is the exchange's own port.
            EventServiceExchange.Token = exchangePort.ToString();
            using (new ServerSettings(typeof(EventServiceExchange), CommunicationMode.HttpNet,
                new[] { DataSerializerAlgorithm.MessagePack }, new[] { CompressionAlgorithm.LZ4 }, exchangePort).Run())
            {
                WithProductDatabase((name, configuration) => WithServer(name, (port, log) =>
                {
                    ClientSettings Settings() => new ClientSettings("127.0.0.1:" + port, CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None);
                    var client = ServiceManager.Create<AppClient>(Settings());
                    var mail = ServiceManager.Create<AppMailClient>(Settings());
                    try
                    {
                        // The first connection passes Guid.Empty and receives a session. The mail
                        // connection then passes that session's id, with the same login and token.
                        ConnectionParameters SystemLogin(Guid session) => new ConnectionParameters
                        {
                            ContractVersion = FormatVersion.Server, Login = "$System", Password = EventServiceExchange.Token, Host = "test", SessionId = session,
                        };
                        var session = client.Connect(SystemLogin(Guid.Empty));


                        // The mail connection reports the id it was given, so it joined the
                        // existing session instead of opening another one.
                        Assert.Equal(session.SessionId, mail.ConnectMailServer(SystemLogin(session.SessionId)).SessionId);
                        var accounts = mail.GetAccounts();
                        // A null Error with non-null Objects shows the call ran under the joined
                        // session. The list's contents are not checked and may be empty.
                        Assert.Null(accounts.Error);
                        Assert.NotNull(accounts.Objects);
                    }
                    finally
                    {
                        ((IDisposable)mail).Dispose();
                        ((IDisposable)client).Dispose();
                    }
                }), "t19m_");
            }
        }
    }
}
