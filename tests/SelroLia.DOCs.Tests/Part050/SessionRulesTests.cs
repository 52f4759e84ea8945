using System;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Tests.Helpers;
using SelroLia.DOCs.Tests.Part060;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // Rules of the client model that need a session: the system user's, opened through 050's
    // ServerConnection as the event service opens it (its token checked with the event service's
    // ServerExchange service the test hosts), on a server started on the setup's database.
    public class SessionRulesTests : IClassFixture<SessionRulesTests.SystemSession>
    {
        readonly ServerConnection _connection;

        public SessionRulesTests(SystemSession session) => _connection = session.Connection;

        // A path names its reference (found in the session's reference catalog) and then items
        // under it: "$Children" goes down the users' hierarchy to its child users, then a
        // parameter of theirs. Written out by Guids with its root, it reads back as the same path.
        [Fact]
        public void ASearchPathResolvesThroughTheCatalogAndReadsBackFromItsGuids()
        {
            var users = _connection.ReferenceCatalog.Find(SpecialReference.Users);
            var fullName = users.Description.Parameters.First(p => p.Name == "Full name");

            var path = ReferencePath.Parse("[" + users.Name + "].[$Children].[" + fullName.Name + "]", _connection);
            Assert.Same(users.Description, path.MasterGroup);
            Assert.Equal(new[] { PathItemType.Group, PathItemType.ChildObjects, PathItemType.Parameter }, path.Select(i => i.Type).ToArray());
            Assert.Same(fullName, ((ParameterPathItem)path.CurrentItem).Parameter);

            Assert.True(ReferencePath.TryParse(path.Serialize(), _connection, out var again));
            Assert.Equal(path, again);
        }

        // A name the reference does not hold leaves the path unresolved: TryParse says false, and
        // Parse of a reference the catalog does not hold gives the catalog's error.
        [Fact]
        public void APathNamingWhatTheDatabaseDoesNotHoldDoesNotResolve()
        {
            var users = _connection.ReferenceCatalog.Find(SpecialReference.Users);
            Assert.False(ReferencePath.TryParse("[" + users.Name + "].[No such parameter]", _connection, out _));
            var error = Assert.Throws<ArgumentException>(() => ReferencePath.Parse("[No such reference].[Name]", _connection));
            Assert.Equal("masterGroup", error.ParamName);
            Assert.Contains("No such reference", error.Message);
        }

        // One server on one setup database and one system session for the class's tests.
        public sealed class SystemSession : IDisposable
        {
            readonly ManualResetEventSlim _opened = new ManualResetEventSlim(), _done = new ManualResetEventSlim();
            readonly IDisposable _exchange;
            readonly Thread _server;
            Exception _error;

            public ServerConnection Connection { get; private set; }

            public SystemSession()
            {
                int exchangePort = ConsoleProgram.GetFreePort();
                EventServiceExchange.Token = exchangePort.ToString();
                _exchange = new ServerSettings(typeof(EventServiceExchange), CommunicationMode.HttpNet,
                    new[] { DataSerializerAlgorithm.MessagePack }, new[] { CompressionAlgorithm.LZ4 }, exchangePort).Run();
                _server = new Thread(() =>
                {
                    try
                    {
                        ServerStartTests.WithProductDatabase((name, configuration) => ServerStartTests.WithServer(name, (port, log) =>
                        {
                            Connection = ServerConnection.OpenAsync("$System", new MD5HashString(EventServiceExchange.Token, false), "127.0.0.1:" + port, null,
                                CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None).GetAwaiter().GetResult();
                            _opened.Set();
                            _done.Wait();
                            Connection.Close();
                        }), "docs_sr050_");
                    }
                    catch (Exception e)
                    {
                        _error = e;
                    }
                    finally
                    {
                        _opened.Set();
                    }
                });
                _server.Start();
                _opened.Wait();
                if (_error != null)
                {
                    Dispose();
                    throw new InvalidOperationException("The system session did not open", _error);
                }
            }

            public void Dispose()
            {
                _done.Set();
                _server.Join();
                _exchange.Dispose();
                // The tokens the server asked about are left to no other test.
                while (EventServiceExchange.Asked.TryDequeue(out _))
                {
                }
            }
        }
    }
}
