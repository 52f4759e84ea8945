using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Diagnostics;
using Xunit;
using static SelroLia.DOCs.Tests.Part060.ServerStartTests;

namespace SelroLia.DOCs.Tests.Part050
{
    // The client model's connection calls, as a client program makes them, against the server
    // program started on the database the setup console made (over gRPC, the server's transport).
    public class ServerConnectionTests
    {
        const CommunicationMode Grpc = CommunicationMode.GRPC;
        const DataSerializerAlgorithm Serializer = DataSerializerAlgorithm.Default;
        const CompressionAlgorithm Compression = CompressionAlgorithm.None;

        // Before any login the client lists the configurations it may choose: the setup's base one.
        [Fact]
        public void GetConfigurationsListsTheBaseClientConfiguration()
        {
            WithProductDatabase((name, configuration) => WithServer(name, (port, log) =>
            {
                var configurations = ServerConnection.GetConfigurations("Administrator", string.Empty, "127.0.0.1:" + port, Grpc, Serializer, Compression);
                Assert.Contains(configurations, c => c.Key == configuration);
            }), "docs_sc050_");
        }

        // The administrator's login reaches the licence check and is refused with the licence
        // error (no protection key is present); a wrong password is refused as an authorization
        // error; an empty server name is refused by the address check before any call.
        [Fact]
        public void OpenIsRefusedForWantOfALicenceAndForAWrongPassword()
        {
            WithProductDatabase((name, configuration) => WithServer(name, (port, log) =>
            {
                string server = "127.0.0.1:" + port;
                Assert.Throws<LicenseException>(() => ServerConnection.Open("Administrator", string.Empty, server, configuration, Grpc, Serializer, Compression));
                Assert.Throws<AuthorizationErrorException>(() => ServerConnection.Open("Administrator", "wrong", server, configuration, Grpc, Serializer, Compression));
                Assert.Throws<ArgumentNullException>(() => ServerConnection.Open("Administrator", string.Empty, string.Empty, configuration, Grpc, Serializer, Compression));
            }), "docs_sc050_");
        }

        // A token the server issued for the administrator's password reaches the same licence
        // check; one it did not issue is refused.
        [Fact]
        public void OpenWithTokenTakesOnlyATokenTheServerIssued()
        {
            WithProductDatabase((name, configuration) => WithServer(name, (port, log) =>
            {
                string server = "127.0.0.1:" + port;
                var token = ServerConnection.GenerateToken("Administrator", string.Empty, server, "test", configuration, Grpc, Serializer, Compression);
                Assert.Throws<LicenseException>(() => ServerConnection.OpenWithToken(server, token.AccessToken, configuration, Grpc, Serializer, Compression, null));
                Assert.Throws<AuthorizationErrorException>(() => ServerConnection.OpenWithToken(server, token.AccessToken + "x", configuration, Grpc, Serializer, Compression, null));
            }), "docs_sc050_");
        }
    }
}
